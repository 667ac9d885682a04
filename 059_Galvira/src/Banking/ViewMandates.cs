/*
 * Shows the direct-debit mandates of the model in a grid, with a status line below it and three
 * filter check boxes in the tool bar. A MandatesView built from the model in the constructor
 * supplies the rows, the status text and the filter flags, and the check boxes write their state
 * straight into it. While the grid is active, the view's Changed event calls RefreshView.
 * Double-click and Enter open a mandate read-only, while F2 and the context menu open it for
 * editing. The context menu can also hide or show all selected mandates at once.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Telvolix;

namespace Galvira.Banking
	{
	/// <summary>
	/// Zeigt die Liste der Lastschriftmandate an.
	/// </summary>
	internal sealed class ViewMandates : ViewGridBase
		{
		/// <summary>
		/// Owned by this view: created in the constructor and disposed in Dispose. It is both the
		/// grid's data source and the holder of the three filter flags.
		/// </summary>
		private MandatesView m_aMandatesView;
		
		private ToolStripMenuItem m_aEditMandateMenuItem;
		private ToolStripMenuItem m_aHideMandateMenuItem;
		private ToolStripMenuItem m_aShowMandateMenuItem;

		/// <summary>
		/// Placed one 16-pixel row above the bottom. For an 800x400 view the label spans x 24 to
		/// 640 and the value box spans x 656 to 776, both within y 312 to 328. The label stretches
		/// with the width and the value box stays pinned to the right.
		/// </summary>
		private Label m_aStatusLabel;
		private TextBox m_aStatusValue;

		/// <summary>
		/// OnInitializeComponent copies the view's current flags into these boxes before hooking
		/// CheckedChanged, so the initial sync does not write the same values back into the view.
		/// </summary>
		private TelvolixCheckBoxButton m_aShowHiddenButton;
		private TelvolixCheckBoxButton m_aShowOutdatedButton;
		private TelvolixCheckBoxButton m_aShowSingleButton;

		//---------------------------------------------------------------------

		internal ViewMandates( MainForm aMainForm ) : base( aMainForm, ViewID.Mandates, false )
			{
			m_aMandatesView = new MandatesView( aMainForm.Model );
			}

		protected override void Dispose( bool fDisposing )
			{
			if( fDisposing )
				{
				// Nulled after disposing so that a repeated Dispose call skips it.
				if( m_aMandatesView != null )
					{
					m_aMandatesView.Dispose();
					m_aMandatesView = null;
					}
				}

			base.Dispose( fDisposing );
			}

		//---------------------------------------------------------------------

		protected override void OnInitializeComponent( int nViewWidth, int nViewHeight )
			{
			// Mandates grid:

			GridInitialize( 1, true, null );

			m_aEditMandateMenuItem = ContextMenuAddMenuItem( Txt.Get("ViewMandates_EditMandateMenuItem") );
			m_aEditMandateMenuItem.Click += new EventHandler( EditMandateMenuItem_Click );

			m_aHideMandateMenuItem = ContextMenuAddMenuItem( Txt.Get("ViewMandates_HideMandateMenuItem") );
			m_aHideMandateMenuItem.Click += new EventHandler( HideMandateMenuItem_Click );

			m_aShowMandateMenuItem = ContextMenuAddMenuItem( Txt.Get("ViewMandates_ShowMandateMenuItem") );
			m_aShowMandateMenuItem.Click += new EventHandler( ShowMandateMenuItem_Click );

			ContextMenuAddSeparator();

			ContextMenuAddCategorySelectionItem( PseudoCategories.Replace );
			ContextMenuAddStandardItems( false );

			// Status label:

			int nStatusY = nViewHeight-56;
			int nStatusHeight = nStatusY-16-16;
			int nStatusX = 24;
			int nStatusWidth = nViewWidth - 48 - 120 - 16;

			int nStatusValueX = 24 + nStatusWidth + 16;

			m_aStatusLabel = new Label();
			m_aStatusLabel.Font = Windows.Forms.Theme.LabelBoldFont;
			m_aStatusLabel.ForeColor = MainForm.ShinyTheme.ShinyColorTextSecondary;
			m_aStatusLabel.TextAlign = ContentAlignment.MiddleRight;
			m_aStatusLabel.Text = "X";
			m_aStatusLabel.Bounds = new Rectangle( nStatusX, nStatusHeight+(16-m_aStatusLabel.PreferredHeight)/2, nStatusWidth, m_aStatusLabel.PreferredHeight );
			m_aStatusLabel.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;

			m_aStatusValue = new TextBox();
			m_aStatusValue.Font = Windows.Forms.Theme.ControlBoldFont;
			m_aStatusValue.ForeColor = MainForm.ShinyTheme.ShinyColorTextPrimary;
			m_aStatusValue.BackColor = MainForm.ShinyTheme.ShinyColorBackground;
			m_aStatusValue.BorderStyle = BorderStyle.None;
			m_aStatusValue.ReadOnly = true;
			m_aStatusValue.TextAlign = HorizontalAlignment.Right;
			m_aStatusValue.Bounds = new Rectangle( nStatusValueX, nStatusHeight+(16-m_aStatusValue.PreferredHeight)/2, 120, m_aStatusValue.PreferredHeight );
			m_aStatusValue.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;

			m_aStatusLabel.Parent = this;
			m_aStatusValue.Parent = this;

			// Tool bar:

			ViewToolBar aToolBar = AddToolBar();
			AddToolPrint();

			m_aShowHiddenButton = MainForm.CreateThemedCheckBox();
			m_aShowHiddenButton.Text = Txt.Get("ViewMandates_ShowHidden");
			m_aShowHiddenButton.Alignment = HorizontalAlignment.Left;
			m_aShowHiddenButton.Size = new Size( 160, 24 );
			aToolBar.AddTool( m_aShowHiddenButton, 1 );

			m_aShowOutdatedButton = MainForm.CreateThemedCheckBox();
			m_aShowOutdatedButton.Text = Txt.Get("ViewMandates_ShowOutdated");
			m_aShowOutdatedButton.Alignment = HorizontalAlignment.Left;
			m_aShowOutdatedButton.Size = new Size( 160, 24 );
			aToolBar.AddTool( m_aShowOutdatedButton, 1 );

			m_aShowSingleButton = MainForm.CreateThemedCheckBox();
			m_aShowSingleButton.Text = Txt.Get("ViewMandates_ShowSingle");
			m_aShowSingleButton.Alignment = HorizontalAlignment.Left;
			m_aShowSingleButton.Size = new Size( 160, 24 );
			aToolBar.AddTool( m_aShowSingleButton, 16 );

			m_aShowHiddenButton.Checked = m_aMandatesView.ShowHidden;
			m_aShowOutdatedButton.Checked = m_aMandatesView.ShowOutdated;
			m_aShowSingleButton.Checked = m_aMandatesView.ShowSingle;

			m_aShowHiddenButton.CheckedChanged += new EventHandler( ShowHiddenButton_CheckedChanged );
			m_aShowOutdatedButton.CheckedChanged += new EventHandler( ShowOutdatedButton_CheckedChanged );
			m_aShowSingleButton.CheckedChanged += new EventHandler( ShowSingleButton_CheckedChanged );
			}

		//---------------------------------------------------------------------

		protected override IModelObjectView OnGridActivate()
			{
			// Subscribed only while the grid is active. OnGridDeactivate removes an equal delegate
			// for the same method and instance, so an inactive view does not refresh on changes.
			m_aMandatesView.Changed += new EventHandler( MandatesView_Changed );
			return m_aMandatesView;
			}

		protected override void OnGridDeactivate()
			{
			m_aMandatesView.Changed -= new EventHandler( MandatesView_Changed );
			}

		//---------------------------------------------------------------------

		protected override ModelObject[] OnRefillGrid()
			{
			// The status text is rewritten on every refill, ahead of the rows and from the same
			// view; the colon is appended here.
			m_aStatusLabel.Text = m_aMandatesView.StatusLabel + ":";
			m_aStatusValue.Text = m_aMandatesView.StatusValueDisplayString;

			ModelObject[] avObjects = m_aMandatesView.GetObjects();
			return avObjects;
			}

		protected override void OnLayout( int nWidth, int nHeight )
			{
			// Margins of 24 on the left, right and top. For example, 800x400 gives a 752x328 grid
			// running from y 24 to 352.
			int nGridWidth = nWidth - 48;
			int nGridHeight = nHeight - 24 - 16 - 16 - 16;
			GridSetBounds( 24, 24, nGridWidth, nGridHeight );
			}

		//---------------------------------------------------------------------

		protected override void OnDoubleClick( ModelObject aObject, string sColumnTag )
			{
			// A row that is not a Mandate would throw on this cast; a null row passes and is
			// ignored by _ShowMandate.
			_ShowMandate( (Mandate) aObject );
			}

		protected override bool OnKeyDownEnter( ModelObject aObject )
			{
			_ShowMandate( (Mandate) aObject );
			return true;
			}

		protected override bool OnKeyDownF2( ModelObject aObject )
			{
			_EditMandate( (Mandate) aObject );
			return true;
			}
		
		protected override bool OnContextMenuOpening( ModelObjectList vSelection )
			{
			// Zeile mit rechte Maus-Taste geklickt: Kontextmenu konfigurieren.

			// Editieren

			m_aEditMandateMenuItem.Enabled = vSelection.Count == 1;

			// Verbergen / anzeigen

			bool fHidePossible = false;
			bool fShowPossible = false;

			// A mixed selection enables both Hide and Show, and an empty selection leaves both
			// disabled.
			foreach( Mandate aMandate in vSelection )
				{
				if( aMandate.Hidden == false )
					fHidePossible = true;

				if( aMandate.Hidden == true )
					fShowPossible = true;
				}

			m_aHideMandateMenuItem.Enabled = fHidePossible;
			m_aShowMandateMenuItem.Enabled = fShowPossible;
			
			// Standard-Menü anzeigen.

			return false;
			}

		//---------------------------------------------------------------------

		private void MandatesView_Changed( object sender, EventArgs e )
			{
			this.RefreshView();
			}

		//---------------------------------------------------------------------

		private void EditMandateMenuItem_Click( object sender, EventArgs e )
			{
			// Uses as, so a missing or non-mandate selection does nothing.
			Mandate aMandate = GridGetSingleSelection() as Mandate;

			if( aMandate != null )
				_EditMandate( aMandate );
			}
		
		//---------------------------------------------------------------------

		private void HideMandateMenuItem_Click( object sender, EventArgs e )
			{
			// Alle ausgewählten Lastschriftmandate ausblenden.

			// Der Begin-/EndUpdate-Aufruf flickert weniger.

			Model.Mandates.BeginUpdate();
			
			// Every selected mandate is set, including those already hidden.
			foreach( Mandate aMandate in GridGetSelection() )
				{
				aMandate.Hidden = true;
				}

			Model.Mandates.EndUpdate();
			}

		//---------------------------------------------------------------------

		private void ShowMandateMenuItem_Click( object sender, EventArgs e )
			{
			// Alle ausgewählten Lastschriftmandate anzeigen.

			// Der Begin-/EndUpdate-Aufruf flickert weniger.

			Model.Mandates.BeginUpdate();
			
			foreach( Mandate aMandate in GridGetSelection() )
				{
				aMandate.Hidden = false;
				}

			Model.Mandates.EndUpdate();
			}

		//---------------------------------------------------------------------

		private void ShowHiddenButton_CheckedChanged( object sender, System.EventArgs e )
			{
			// This handler only sets the flag on the view and does not refresh the grid itself.
			m_aMandatesView.ShowHidden = m_aShowHiddenButton.Checked;
			}
		
		//---------------------------------------------------------------------

		private void ShowOutdatedButton_CheckedChanged( object sender, System.EventArgs e )
			{
			m_aMandatesView.ShowOutdated = m_aShowOutdatedButton.Checked;
			}
		
		//---------------------------------------------------------------------

		private void ShowSingleButton_CheckedChanged( object sender, System.EventArgs e )
			{
			m_aMandatesView.ShowSingle = m_aShowSingleButton.Checked;
			}
		
		//---------------------------------------------------------------------

		private void _EditMandate( Mandate aMandate )
			{
			if( aMandate != null )
				{
				// The opened mandate becomes the grid's current row first. The form then opens in
				// Edit mode, whereas _ShowMandate opens it ReadOnly.
				GridSetCurrentCell( aMandate.OID, null );

				MainForm.Payments.ShowMandate( aMandate, FormMode.Edit );
				}
			}
		
		//---------------------------------------------------------------------

		private void _ShowMandate( Mandate aMandate )
			{
			if( aMandate != null )
				{
				GridSetCurrentCell( aMandate.OID, null );

				MainForm.Payments.ShowMandate( aMandate, FormMode.ReadOnly );
				}
			}
		}
	} // namespace
