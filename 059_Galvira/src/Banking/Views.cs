/*
 * Two grid views over the banking model: one lists accounts, the other lists the assets held in
 * accounts. Each creates a model view object in its constructor and disposes it with the control.
 * When the grid activates it receives that view and subscribes to its Changed event, which calls
 * RefreshView; OnRefillGrid then updates the status row under the grid and supplies the rows.
 * Clicks, keys and context-menu items on accounts go to MainForm editors. Asset actions are
 * handled in the class and are blocked for online accounts.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Resources;

using Galvira;
using Galvira.FinModel;
using Galvira.AppBase;
using Galvira.Forms;
using Galvira.Printing;
using Galvira.Windows;
using Galvira.Windows.Forms;

namespace Galvira.Banking
{
	// ViewAccts
	//
	sealed class ViewAccts : ViewGridBase
	{
		/// <summary>
		/// The model view is created here because OnInitializeComponent asks it for the reload
		/// command, so it must already exist.
		/// </summary>
		internal ViewAccts (MainForm aMainForm) : base(aMainForm, ViewID.Accts, false)
		{
			m_aAcctsView = new AcctsView(aMainForm.Model);
		}

		protected override void Dispose (bool fDisposing)
		{
			// The null check and reset make a second Dispose call do nothing.
			if (fDisposing && m_aAcctsView != null)
			{
				m_aAcctsView.Dispose();
				m_aAcctsView = null;
			}

			base.Dispose(fDisposing);
		}

		protected override void OnInitializeComponent (int nViewWidth, int nViewHeight)
		{
			GridInitialize(1, true, "BookBalanceValue");

			// The fields keep the items so OnContextMenuOpening can enable or disable them for the
			// current selection.
			m_aEditBalanceMenuItem = ContextMenuAddMenuItem(Txt.Get("ViewAccts_EditBalanceMenuItem"));
			m_aEditDetailsMenuItem = ContextMenuAddMenuItem(Txt.Get("ViewAccts_EditDetailsMenuItem"));
			m_aEditSettingsMenuItem = ContextMenuAddMenuItem(Txt.Get("ViewAccts_EditSettingsMenuItem"));
			ContextMenuAddSeparator();
			m_aHideAcctMenuItem = ContextMenuAddMenuItem(Txt.Get("ViewAccts_HideAcctMenuItem"));
			m_aDeleteAcctMenuItem = ContextMenuAddMenuItem(Txt.Get("ViewAccts_DeleteMenuItem"));
			ContextMenuAddStandardItems(false);

			m_aEditBalanceMenuItem.Click += EditBalanceMenuItem_Click;
			m_aEditDetailsMenuItem.Click += EditDetailsMenuItem_Click;
			m_aEditSettingsMenuItem.Click += EditSettingsMenuItem_Click;
			m_aHideAcctMenuItem.Click += HideAcctMenuItem_Click;
			m_aDeleteAcctMenuItem.Click += DeleteAcctMenuItem_Click;

			// The status row is 16 pixels high, starting 88 pixels above the bottom. The label
			// fills the width left after 24-pixel side margins, the 120-pixel value box and a
			// 16-pixel gap. With a view width of 600, nLabelW is 600-48-120-16 = 416 and the value
			// box starts at 24+416+16 = 456, so it ends at 576, 24 pixels from the edge.
			int		nStatusTop = nViewHeight - 56;
			int		nRowY = nStatusTop - 16 - 16;
			int		nLabelX = 24;
			int		nLabelW = nViewWidth - 48 - 120 - 16;
			int		nStatusValueX = 24 + nLabelW + 16;

			m_aStatusLabel = new Label();
			m_aStatusLabel.Font = Theme.LabelBoldFont;
			m_aStatusLabel.ForeColor = MainForm.ShinyTheme.ShinyColorTextSecondary;
			m_aStatusLabel.TextAlign = ContentAlignment.MiddleRight;
			// This placeholder is replaced by the real label in OnRefillGrid.
			m_aStatusLabel.Text = "X";
			// The label is centred vertically in the 16-pixel row. With a preferred height of 12
			// the offset is (16-12)/2 = 2.
			m_aStatusLabel.Bounds = new Rectangle(nLabelX, nRowY + (16 - m_aStatusLabel.PreferredHeight) / 2, nLabelW, m_aStatusLabel.PreferredHeight);
			// The label stretches with the view width and stays at the bottom, while the value box
			// keeps its 120 pixels at the right edge.
			m_aStatusLabel.Anchor = (AnchorStyles)(AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom);
			m_aStatusLabel.Parent = this;
			
			m_aStatusValue = new TextBox();
			m_aStatusValue.Font = Theme.ControlBoldFont;
			m_aStatusValue.ForeColor = MainForm.ShinyTheme.ShinyColorTextPrimary;
			m_aStatusValue.BackColor = MainForm.ShinyTheme.ShinyColorBackground;
			m_aStatusValue.BorderStyle = BorderStyle.None;
			m_aStatusValue.ReadOnly = true;
			m_aStatusValue.TextAlign = HorizontalAlignment.Right;
			m_aStatusValue.Bounds = new Rectangle(nStatusValueX, nRowY + (16 - m_aStatusValue.PreferredHeight) / 2, 120, m_aStatusValue.PreferredHeight);
			m_aStatusValue.Anchor = (AnchorStyles)(AnchorStyles.Right | AnchorStyles.Bottom);
			m_aStatusValue.Parent = this;

			AddToolBar();
			AddToolNew();
			// The reload button runs the send/receive command that the model view builds for the
			// main form's online banking.
			AddToolReload(m_aAcctsView.GetSendReceiveCommand(MainForm.OnlineBanking)); 
			AddToolPrint();
		}
		
		protected override IModelObjectView OnGridActivate ()
		{
			// The handler is removed in OnGridDeactivate, so an inactive view does not refresh.
			// The two calls must stay paired, or the handler would run more than once per change.
			m_aAcctsView.Changed += AcctsView_Changed;

			return m_aAcctsView;
		}
		
		protected override void OnGridDeactivate ()
		{
			m_aAcctsView.Changed -= AcctsView_Changed;
		}

		protected override ModelObject[] OnRefillGrid ()
		{
			// A colon is added here; ViewAssets shows its status label as is.
			m_aStatusLabel.Text = m_aAcctsView.StatusLabel + ":";
			m_aStatusValue.Text = m_aAcctsView.StatusValueDisplayString;
			// Negative totals are drawn in the minus-amount colour and all other values in the
			// primary colour.
			m_aStatusValue.ForeColor = (m_aAcctsView.StatusValue < 0 ? 
				MainForm.ShinyTheme.ShinyColorTextMinusAmount : MainForm.ShinyTheme.ShinyColorTextPrimary);

			return m_aAcctsView.GetObjects();
		}

		protected override void OnLayout (int nWidth, int nHeight)
		{
			// The grid is inset 24 pixels on the left, right and top.
			int		nGridWidth	= nWidth - 48;
			int		nGridHeight = nHeight - 24 - 16 - 16 - 16;
			
			GridSetBounds(24, 24, nGridWidth, nGridHeight);
		}

		protected override void OnDoubleClick (ModelObject aObject, string sColumnTag)
		{
			// Casting null gives null, so the check handles a double-click that is not on a row.
			Acct aAcct = (Acct)aObject;
			if (aAcct != null)
			{
				// Balance, date, available and currency columns open the balance editor. Any other
				// column opens the account details in view mode.
				switch (sColumnTag)
				{
					case "OnlineBalanceValue":
					case "OnlineBalanceDate":
					case "StmtBalanceValue":
					case "StmtBalanceDate":
					case "BookBalanceValue":
					case "BookBalanceDate":
					case "AvailableValue":
						MainForm.EditAcctBalance((Acct)aObject);
						break;

					case "CurrencyCode":
						MainForm.EditAcctBalance((Acct)aObject);
						break;

					default:
						MainForm.EditAcctDetails((Acct)aObject, FormMode.View);
						break;
				}
			}
		}

		protected override bool OnKeyDownEnter (ModelObject aObject)
		{
			Acct	aAcct = (Acct)aObject;
			// BeginInvoke posts the call, so the details form opens after the key handling has
			// finished rather than inside it.
			BeginInvoke(new Action( () => { MainForm.EditAcctDetails(aAcct, FormMode.View); }));

			return true;
		}

		protected override bool OnKeyDownF2 (ModelObject aObject)
		{
			Acct	aAcct = (Acct)aObject;
			BeginInvoke(new Action( () => { MainForm.EditAcctDetails(aAcct, FormMode.Edit); }));

			return true;
		}

		protected override bool OnKeyDownDelete (ModelObjectList vSelection)
		{
			// An empty or null selection does nothing but still returns true.
			if (vSelection != null && vSelection.Count > 0)
			{
				MainForm.DeleteAccts(vSelection, true);
			}
			return true;
		}

		protected override bool OnContextMenuOpening (ModelObjectList vSelection)
		{
			// The edit and hide items need exactly one selected account; delete works on any
			// non-empty selection.
			int		nCount = vSelection.Count;
			
			Acct	aAcct = null;
			if (nCount == 1)
			{
				aAcct = (Acct)vSelection[0];
			}

			m_aEditBalanceMenuItem.Enabled = (aAcct != null);
			m_aEditDetailsMenuItem.Enabled = (aAcct != null);
			m_aEditSettingsMenuItem.Enabled = (aAcct != null);
			m_aHideAcctMenuItem.Enabled = (aAcct != null);
			m_aDeleteAcctMenuItem.Enabled = (nCount > 0);

			return false;
		}

		protected override void OnNew ()
		{
			MainForm.NewAcctWizard();
		}
		
		/// <summary>
		/// Any change reported by the model view refills the grid through RefreshView.
		/// </summary>
		private void AcctsView_Changed (object sender, EventArgs e)
		{
			RefreshView();
		}
		
		private void EditBalanceMenuItem_Click (object sender, EventArgs e)
		{
			// The null check keeps the menu item from acting when no single account is returned.
			Acct	aAcct = (Acct)GridGetSingleSelection();
			if (aAcct != null)
			{
				MainForm.EditAcctBalance(aAcct);
			}
		}

		private void EditDetailsMenuItem_Click (object sender, EventArgs e)
		{
			Acct	aAcct = (Acct)GridGetSingleSelection();
			if (aAcct != null)
			{
				MainForm.EditAcctDetails(aAcct, FormMode.Edit);
			}
		}

		private void EditSettingsMenuItem_Click (object sender, EventArgs e)
		{
			Acct	aAcct = (Acct)GridGetSingleSelection();
			if (aAcct != null)
			{
				MainForm.EditAcctSettings(aAcct);
			}
		}

		private void HideAcctMenuItem_Click (object sender, EventArgs e)
		{
			Acct	aAcct = (Acct)GridGetSingleSelection();
			if (aAcct != null)
			{
				MainForm.HideAcct(aAcct);
			}
		}

		private void DeleteAcctMenuItem_Click (object sender, EventArgs e)
		{
			// Delete acts on the whole selection with the same arguments as the Delete key.
			ModelObjectList	aSel = GridGetSelection();
			if (aSel != null && aSel.Count > 0)
			{
				MainForm.DeleteAccts(aSel, true);
			}
		}

		/// <summary>
		/// This view is owned by the control and released in Dispose.
		/// </summary>
		AcctsView			m_aAcctsView;
		ToolStripMenuItem	m_aEditBalanceMenuItem;
		ToolStripMenuItem	m_aEditDetailsMenuItem;
		ToolStripMenuItem	m_aEditSettingsMenuItem;
		ToolStripMenuItem	m_aHideAcctMenuItem;
		ToolStripMenuItem	m_aDeleteAcctMenuItem;

		Label				m_aStatusLabel;
		TextBox				m_aStatusValue;
	}

	// ViewAssets
	//
	sealed class ViewAssets : ViewGridBase
	{
		internal ViewAssets (MainForm aMainForm) : base(aMainForm, ViewID.Assets, true)
		{
			// The model view must exist before OnInitializeComponent, which takes the reload
			// command from it.
			m_aAssetsView = new AcctAssetsView(aMainForm.Model);
		}

		protected override void Dispose (bool fDisposing)
		{
			if (fDisposing && m_aAssetsView != null)
			{
				m_aAssetsView.Dispose();
				m_aAssetsView = null;
			}

			base.Dispose(fDisposing);
		}
		
		protected override void OnInitializeComponent (int nViewWidth, int nViewHeight)
		{
			GridInitialize(1, true, "Value");

			m_aEditMenuItem = ContextMenuAddMenuItem(Txt.Get("ViewAssets_EditMenuItem"));
			m_aDeleteMenuItem = ContextMenuAddMenuItem(Txt.Get("ViewAssets_DeleteMenuItem"));
			ContextMenuAddStandardItems(false);

			m_aEditMenuItem.Click += EditMenuItem_Click;
			m_aDeleteMenuItem.Click += DeleteMenuItem_Click;

			int		nStatusTop = nViewHeight - 56;
			int		nRowY = nStatusTop - 16 - 16;
			int		nLabelX = 24;
			int		nLabelW = nViewWidth - 48 - 120 - 16;
			int		nStatusValueX = 24 + nLabelW + 16;

			m_aStatusLabel = new Label();
			m_aStatusLabel.Font = Theme.LabelBoldFont;
			m_aStatusLabel.ForeColor = MainForm.ShinyTheme.ShinyColorTextSecondary;
			m_aStatusLabel.TextAlign = ContentAlignment.MiddleRight;
			m_aStatusLabel.Text = "X";
			m_aStatusLabel.Bounds = new Rectangle(nLabelX, nRowY + (16 - m_aStatusLabel.PreferredHeight) / 2, nLabelW, m_aStatusLabel.PreferredHeight);
			m_aStatusLabel.Anchor = (AnchorStyles)(AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom);
			m_aStatusLabel.Parent = this;
			
			m_aStatusValue = new TextBox();
			m_aStatusValue.Font = Theme.ControlBoldFont;
			m_aStatusValue.ForeColor = MainForm.ShinyTheme.ShinyColorTextPrimary;
			m_aStatusValue.BackColor = MainForm.ShinyTheme.ShinyColorBackground;
			m_aStatusValue.BorderStyle = BorderStyle.None;
			m_aStatusValue.ReadOnly = true;
			m_aStatusValue.TextAlign = HorizontalAlignment.Right;
			m_aStatusValue.Bounds = new Rectangle(nStatusValueX, nRowY + (16 - m_aStatusValue.PreferredHeight) / 2, 120, m_aStatusValue.PreferredHeight);
			m_aStatusValue.Anchor = (AnchorStyles)(AnchorStyles.Right | AnchorStyles.Bottom);
			m_aStatusValue.Parent = this;
			
			AddToolBar();
			// The New button is kept so OnRefillGrid can enable it only while the model view
			// reports offline accounts.
			m_aNewButton = AddToolNew();
			AddToolReload(m_aAssetsView.GetSendReceiveCommand(MainForm.OnlineBanking)); 
			AddToolPrint();
		}

		protected override IModelObjectView OnGridActivate ()
		{
			m_aAssetsView.Changed += AssetsView_Changed;

			return m_aAssetsView;
		}

		protected override void OnGridDeactivate ()
		{
			m_aAssetsView.Changed -= AssetsView_Changed;
		}

		protected override ModelObject[] OnRefillGrid ()
		{
			// The button state is recomputed on every refill, so it follows changes to the
			// accounts.
			m_aNewButton.Enabled = m_aAssetsView.HaveOfflineAccts;
			m_aStatusLabel.Text = m_aAssetsView.StatusLabel;
			m_aStatusValue.Text = m_aAssetsView.StatusValueDisplayString;
			m_aStatusValue.ForeColor = (m_aAssetsView.StatusValue < 0 ? 
				MainForm.ShinyTheme.ShinyColorTextMinusAmount : MainForm.ShinyTheme.ShinyColorTextPrimary);

			return m_aAssetsView.GetObjects();
		}

		protected override void OnLayout (int nWidth, int nHeight)
		{
			int		nGridWidth	= nWidth - 48;
			int		nGridHeight = nHeight - 24 - 16 - 16 - 16;
			
			GridSetBounds(24, 24, nGridWidth, nGridHeight);
		}

		protected override void OnDoubleClick (ModelObject aObject, string sColumnTag)
		{
			// A null object from a double-click off any row is ignored by _ShowAsset.
			_ShowAsset((AcctAsset)aObject);
		}

		protected override bool OnKeyDownEnter (ModelObject aObject)
		{
			_ShowAsset((AcctAsset)aObject);

			return true;
		}

		/// <summary>
		/// F2 goes through _EditAsset, which ignores assets of online accounts.
		/// </summary>
		protected override bool OnKeyDownF2 (ModelObject aObject)
		{
			_EditAsset((AcctAsset)aObject);

			return true;
		}

		protected override bool OnKeyDownDelete (ModelObjectList vSelection)
		{
			return _DeleteAssets(vSelection);
		}

		protected override bool OnContextMenuOpening (ModelObjectList vSelection)
		{
			// If any selected asset belongs to an online account, both items are disabled and the
			// method returns early. For example, two offline assets plus one online asset disables
			// delete. Otherwise edit needs exactly one asset and delete needs at least one.
			foreach (AcctAsset aAsset in vSelection)
			{
				if (aAsset.Acct.IsOnlineAccount)
				{
					m_aEditMenuItem.Enabled = false;
					m_aDeleteMenuItem.Enabled = false;
					return false;
				}
			}
			m_aEditMenuItem.Enabled = vSelection.Count == 1;
			m_aDeleteMenuItem.Enabled = vSelection.Count > 0;

			return false;
		}

		/// <summary>
		/// This reports the same condition that enables the New button in OnRefillGrid.
		/// </summary>
		protected override bool Newable
		{
			get
			{
				return m_aAssetsView.HaveOfflineAccts;
			}
		}

		protected override void OnNew ()
		{
			_NewAsset();
		}

		private void AssetsView_Changed (object sender, EventArgs e)
		{
			RefreshView();
		}

		private void EditMenuItem_Click (object sender, EventArgs e)
		{
			_EditAsset(_GetSelectedAsset());
		}

		private void DeleteMenuItem_Click (object sender, EventArgs e)
		{
			_DeleteAssets(GridGetSelection());
		}

		private AcctAsset _GetSelectedAsset ()
		{
			return (AcctAsset)GridGetSingleSelection();
		}

		private void _ShowAsset (AcctAsset aAsset)
		{
			if (aAsset == null)
			{
				return;
			}

			MainForm.Payments.ShowAsset(aAsset, FormMode.View);
		}
		
		private void _EditAsset (AcctAsset aAsset)
		{
			// Assets of online accounts are not opened for editing.
			if (aAsset != null && !aAsset.Acct.IsOnlineAccount)
			{
				MainForm.Payments.ShowAsset(aAsset, FormMode.Edit);
			}
		}
		
		private void _NewAsset ()
		{
			// If NewAsset returns null nothing opens; otherwise the new asset is shown in view
			// mode.
			AcctAsset aAsset = m_aAssetsView.NewAsset();
			if (aAsset != null)
			{
				MainForm.Payments.ShowAsset(aAsset, FormMode.View);
			}
		}

		private bool _DeleteAssets (ModelObjectList vSelection)
		{
			// The method returns false for an empty selection or a declined confirmation. It
			// returns true even if every selected asset belonged to an online account and nothing
			// was removed.
			if (vSelection == null || vSelection.Count == 0)
			{
				return false;
			}

			if (!Txt.ShowWarning("ViewAssets_ConfirmDelete"))
			{
				return false;
			}

			// Each removal is preceded by BeginUpdate on that asset's account collection. An
			// account with three selected assets therefore gets three BeginUpdate calls.
			foreach (AcctAsset aAsset in vSelection)
			{
				if (aAsset.Acct.IsOfflineAccount)
				{
					aAsset.Acct.Assets.BeginUpdate();
					aAsset.Remove();
				}
			}

			// The second loop applies the same offline test, so each BeginUpdate gets exactly one
			// EndUpdate, and no EndUpdate runs until every removal is done.
			foreach (AcctAsset aAsset in vSelection)
			{
				if (aAsset.Acct.IsOfflineAccount)
				{
					aAsset.Acct.Assets.EndUpdate();
				}
			}

			return true;
		}

		AcctAssetsView	m_aAssetsView;

		ToolStripMenuItem	m_aEditMenuItem;
		ToolStripMenuItem	m_aDeleteMenuItem;

		/// <summary>
		/// This holds the button returned by AddToolNew, so its Enabled state can change with each
		/// refill.
		/// </summary>
		Control				m_aNewButton;
		Label				m_aStatusLabel;
		TextBox				m_aStatusValue;
	}
}
