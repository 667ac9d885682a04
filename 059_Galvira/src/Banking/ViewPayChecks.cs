/*
 * Shows pay checks in a grid fed by an AcctPayChecksView, with a total status line below and Sign
 * and Cancel buttons in the tool bar. The buttons and the matching context-menu items share the
 * same click handlers, and both act only on the single selected pay check while it is still a
 * draft. _EnableButtons re-evaluates the buttons on every selection change, and the view's Changed
 * event refreshes the grid while it is active. Signing and cancelling both go through
 * Payments.SignPayCheck and differ only in the outbox order type passed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Galvira.AppBase;
using Galvira.BankingForms;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Telvolix;
using Galvira.SuperWallet;

namespace Galvira.Banking
	{
	/// <summary>
	/// Zeigt die Liste der erstellten Zahlungsanweisungen an.
	/// </summary>
	internal class ViewPayChecks : ViewGridBase
		{
		private ToolStripMenuItem m_aSignMenuItem;
		private ToolStripMenuItem m_aCancelMenuItem;

		/// <summary>
		/// Sits at y = height - 88, for example 312 in a 400-high view, with a 120-pixel read-only
		/// value box pinned to the right.
		/// </summary>
		private Label m_aTotalStatusLabel;
		private TextBox m_aTotalStatusValue;

		/// <summary>
		/// These share their click handlers with the context-menu items, so both paths end in the
		/// same draft check.
		/// </summary>
		private TelvolixButton m_aSignButton;
		private TelvolixButton m_aCancelButton;

		private Payments m_aPayments;
		private AcctPayChecksView m_aPayChecksView;

		//---------------------------------------------------------------------
	
		public ViewPayChecks( MainForm aMainForm ) : base( aMainForm, ViewID.PayChecks, true )
			{
			m_aPayments = aMainForm.Payments;
			m_aPayChecksView = new AcctPayChecksView( aMainForm.Model );
			}

		protected override void Dispose( bool fDisposing )
			{
			if( fDisposing )
				{
				if( m_aPayChecksView != null )
					{
					m_aPayChecksView.Dispose();
					m_aPayChecksView = null;
					}
				}

			base.Dispose( fDisposing );
			}

		//---------------------------------------------------------------------

		protected override void OnInitializeComponent( int nViewWidth, int nViewHeight )
			{
			GridInitialize( 3, false, "Value" );

			m_aSignMenuItem = ContextMenuAddMenuItem( Txt.Get("ViewPayChecks_SignMenuItem") );
			m_aCancelMenuItem = ContextMenuAddMenuItem( Txt.Get("ViewPayChecks_CancelMenuItem") );
			ContextMenuAddStandardItems( false );

			// Status label:

			int nStatusY = nViewHeight-56;
			int nStatusHeight = nStatusY-16-16;
			int nStatusX = 24;
			int nStatusWidth = nViewWidth - 48 - 120 - 16;
			int nStatusValueX = 24 + nStatusWidth + 16;

			m_aTotalStatusLabel = new Label();
			m_aTotalStatusLabel.Font = Windows.Forms.Theme.LabelBoldFont;
			m_aTotalStatusLabel.ForeColor = MainForm.ShinyTheme.ShinyColorTextSecondary;
			m_aTotalStatusLabel.TextAlign = ContentAlignment.MiddleRight;
			m_aTotalStatusLabel.Text = "X";
			m_aTotalStatusLabel.Bounds = new Rectangle( nStatusX, nStatusHeight+(16-m_aTotalStatusLabel.PreferredHeight)/2, nStatusWidth, m_aTotalStatusLabel.PreferredHeight );
			m_aTotalStatusLabel.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;

			m_aTotalStatusValue = new TextBox();
			m_aTotalStatusValue.Font = Windows.Forms.Theme.ControlBoldFont;
			m_aTotalStatusValue.ForeColor = MainForm.ShinyTheme.ShinyColorTextPrimary;
			m_aTotalStatusValue.BackColor = MainForm.ShinyTheme.ShinyColorBackground;
			m_aTotalStatusValue.BorderStyle = BorderStyle.None;
			m_aTotalStatusValue.ReadOnly = true;
			m_aTotalStatusValue.TextAlign = HorizontalAlignment.Right;
			m_aTotalStatusValue.Bounds = new Rectangle( nStatusValueX, nStatusHeight+(16-m_aTotalStatusValue.PreferredHeight)/2, 120, m_aTotalStatusValue.PreferredHeight );
			m_aTotalStatusValue.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;

			m_aTotalStatusLabel.Parent = this;
			m_aTotalStatusValue.Parent = this;

			// Tool bar:

			ViewToolBar aToolBar = AddToolBar();
			AddToolReload( m_aPayChecksView.GetSendReceiveCommand(MainForm.OnlineBanking) );
			AddToolPrint();

			m_aSignButton = MainForm.CreateThemedButton();
			m_aSignButton.Text = Txt.Get("ViewPayChecks_SignButton");
			m_aSignButton.Size = ViewToolBar.ButtonSize;
			aToolBar.AddTool( m_aSignButton, 16 );

			m_aCancelButton = MainForm.CreateThemedButton();
			m_aCancelButton.Text = Txt.Get("ViewPayChecks_CancelButton");
			m_aCancelButton.Size = ViewToolBar.ButtonSize;
			aToolBar.AddTool( m_aCancelButton, 16 );

			_EnableButtons();

			// Integration:

			m_aSignMenuItem.Click += new EventHandler( SignMenuItem_Click );
			m_aCancelMenuItem.Click += new EventHandler( CancelMenuItem_Click );

			m_aSignButton.Click += new EventHandler( SignMenuItem_Click );
			m_aCancelButton.Click += new EventHandler( CancelMenuItem_Click );
			}

		//---------------------------------------------------------------------

		protected override IModelObjectView OnGridActivate()
			{
			m_aPayChecksView.Changed += new EventHandler( PayChecksView_Changed );
			return m_aPayChecksView;
			}

		protected override void OnGridDeactivate()
			{
			m_aPayChecksView.Changed -= new EventHandler( PayChecksView_Changed );
			}

		//---------------------------------------------------------------------

		protected override ModelObject[] OnRefillGrid()
			{
			// The total line is rewritten on every refill.
			m_aTotalStatusLabel.Text = m_aPayChecksView.StatusLabel + ":";
			m_aTotalStatusValue.Text = m_aPayChecksView.StatusValueDisplayString;

			ModelObject[] avObjects = m_aPayChecksView.GetObjects();
			return avObjects;
			}

		protected override void OnSelectionChanged()
			{
			// The buttons follow the selection before the base class handles the change.
			_EnableButtons();
			base.OnSelectionChanged();
			}

		protected override void OnLayout( int nWidth, int nHeight )
			{
			int nGridWidth = nWidth - 48;
			int nGridHeight = nHeight - 24 - 16 - 16 - 16;
			GridSetBounds( 24, 24, nGridWidth, nGridHeight );
			}
		
		//---------------------------------------------------------------------

		protected override void OnDoubleClick( ModelObject aObject, string sColumnTag )
			{
			AcctPayCheck aPayCheck = (AcctPayCheck) aObject;
			_ShowPayCheck( aPayCheck );
			}

		protected override bool OnKeyDownEnter( ModelObject aObject )
			{
			AcctPayCheck aPayCheck = (AcctPayCheck) aObject;
			_ShowPayCheck( aPayCheck );
			return true;
			}

		protected override bool OnContextMenuOpening( ModelObjectList vSelection )
			{
			// Both items start disabled, so an empty selection leaves them off. Otherwise only the
			// first selected pay check decides, and the click handlers check the single selection
			// again.
			m_aSignMenuItem.Enabled = false;
			m_aCancelMenuItem.Enabled = false;

			if( vSelection == null || vSelection.Count == 0 )
				return false;

			AcctPayCheck aPayCheck = (AcctPayCheck) vSelection[0];
			bool fDraft = aPayCheck.State == AcctPayCheckState.Draft;
			m_aSignMenuItem.Enabled = fDraft;
			m_aCancelMenuItem.Enabled = fDraft;
			
			return false;
			}

		//---------------------------------------------------------------------

		private void SignMenuItem_Click( object sender, EventArgs e )
			{
			// The cast accepts null, so having no selection simply skips. The draft state is
			// checked again at click time rather than relying on the enabled state.
			AcctPayCheck aPayCheck = (AcctPayCheck) GridGetSingleSelection();

			if( aPayCheck != null && aPayCheck.State == AcctPayCheckState.Draft )
				{
				_SignPayCheck( aPayCheck );
				}
			}
	
		//---------------------------------------------------------------------

		private void CancelMenuItem_Click( object sender, EventArgs e )
			{
			AcctPayCheck aPayCheck = (AcctPayCheck) GridGetSingleSelection();

			if( aPayCheck != null && aPayCheck.State == AcctPayCheckState.Draft )
				{
				_CancelPayCheck( aPayCheck );
				}
			}

		//---------------------------------------------------------------------

		private void PayChecksView_Changed( object sender, EventArgs e )
			{
			this.RefreshView();
			}

		//---------------------------------------------------------------------

		private void _EnableButtons()
			{
			AcctPayCheck aPayCheck = (AcctPayCheck) GridGetSingleSelection();
			// True only for a selected draft, so any other state or no selection disables both
			// buttons.
			bool fDraft = aPayCheck != null && aPayCheck.State == AcctPayCheckState.Draft;
			m_aSignButton.Enabled = fDraft;
			m_aCancelButton.Enabled = fDraft;
			}

		//---------------------------------------------------------------------

		private void _ShowPayCheck( AcctPayCheck aPayCheck )
			{
			MainForm.Payments.ShowPayCheck( aPayCheck );
			}

		//---------------------------------------------------------------------

		private void _SignPayCheck( AcctPayCheck aPayCheck )
			{
			MainForm.Payments.SignPayCheck( aPayCheck, OutboxOrderType.PayCheckTransfer );
			}

		//---------------------------------------------------------------------

		private void _CancelPayCheck( AcctPayCheck aPayCheck )
			{
			// Cancelling is also submitted through SignPayCheck, with the cancel order type
			// instead of the transfer type.
			MainForm.Payments.SignPayCheck( aPayCheck, OutboxOrderType.PayCheckCancel );
			}
		}
	} // namespace
