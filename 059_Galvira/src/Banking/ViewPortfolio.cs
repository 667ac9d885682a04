/*
 * Shows the portfolio items of an AcctPortfView in the grid from ViewGridBase, with a two-row
 * totals area under the grid. OnGridActivate attaches PortfView_Changed and hands the view to the
 * grid, and OnGridDeactivate detaches it; any Changed event then calls RefreshView. OnRefillGrid
 * runs on each refresh: it updates the New button, fills the totals and their colour, and returns
 * the rows. Double-click and Enter open an item read-only, F2 and the edit menu open it for
 * editing, and Delete or the delete menu remove the selection after a confirmation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ThreadingTimer = System.Threading.Timer;
using Galvira.AppBase;
using Galvira.Forms;
using Galvira.FinModel;
using Galvira.Telvolix;
using Galvira.BankingForms;
using Galvira.Windows.Forms;

namespace Galvira.Banking
{
	internal sealed class ViewPortfolio : ViewGridBase
	{
		/// <summary>
		/// Created in the constructor and owned by this view; Dispose disposes it and sets it to
		/// null so a second Dispose call does nothing.
		/// </summary>
		private AcctPortfView m_aPortfView;

		private ToolStripMenuItem m_aEditMenuItem;
		private ToolStripMenuItem m_aDeleteMenuItem;
		private Control m_aNewButton;
		private Label m_aTotalChangeLabel;
		private TextBox m_aTotalChangeTextBox;
		private Label m_aTotalValueLabel;
		private TextBox m_aTotalValueTextBox;

		internal ViewPortfolio(MainForm aMainForm) : base(aMainForm, ViewID.Accounts, true)
		{
			m_aPortfView = new AcctPortfView(aMainForm.Model);
		}

		protected override void Dispose(bool fDisposing)
		{
			if (fDisposing)
			{
				if (m_aPortfView != null)
				{
					m_aPortfView.Dispose();
					m_aPortfView = null;
				}
			}
			base.Dispose(fDisposing);
		}

		/// <summary>
		/// The totals rows are placed from the bottom: nY starts a margin, two 32-pixel blocks and
		/// a small gap above the view height, the same room that OnLayout leaves below the grid;
		/// each label takes the width left of a LayoutValueWidth box on the right.
		/// </summary>
		protected override void OnInitializeComponent(int nViewWidth, int nViewHeight)
		{
			GridInitialize(2, true, "Value");

			m_aEditMenuItem = ContextMenuAddMenuItem(Txt.Get("ViewPortfolio_EditMenuItem"));
			m_aEditMenuItem.Click += new EventHandler(EditMenuItem_Click);

			m_aDeleteMenuItem = ContextMenuAddMenuItem(Txt.Get("ViewPortfolio_DeleteMenuItem"));
			m_aDeleteMenuItem.Click += new EventHandler(DeleteMenuItem_Click);

			ContextMenuAddStandardItems(false);

			// Layout status bar

			int nLabelX = LayoutMargin;
			int nLabelWidth = nViewWidth - LayoutMargin * 2 - LayoutValueWidth - LayoutMarginSmall;
			int nTextBoxX = LayoutMargin + nLabelWidth + LayoutMarginSmall;

			int nY = nViewHeight - (LayoutMargin + 32) - LayoutMarginSmall - 32;

			m_aTotalChangeLabel = new Label();
			m_aTotalChangeLabel.Font = Theme.LabelFont;
			m_aTotalChangeLabel.ForeColor = MainForm.ShinyTheme.ShinyColorTextSecondary;
			m_aTotalChangeLabel.TextAlign = ContentAlignment.MiddleRight;
			m_aTotalChangeLabel.Text = "X";
			m_aTotalChangeLabel.Bounds = new Rectangle(nLabelX, nY, nLabelWidth, LabelHeight);
			m_aTotalChangeLabel.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;

			m_aTotalChangeTextBox = new TextBox();
			m_aTotalChangeTextBox.Font = Theme.ControlFont;
			m_aTotalChangeTextBox.ForeColor = MainForm.ShinyTheme.ShinyColorTextPrimary;
			m_aTotalChangeTextBox.BackColor = MainForm.ShinyTheme.ShinyColorBackground;
			m_aTotalChangeTextBox.BorderStyle = BorderStyle.None;
			m_aTotalChangeTextBox.ReadOnly = true;
			m_aTotalChangeTextBox.TextAlign = HorizontalAlignment.Right;
			m_aTotalChangeTextBox.Bounds = new Rectangle(nTextBoxX, nY, LayoutValueWidth, LabelHeight);
			m_aTotalChangeTextBox.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;

			nY += LabelHeight;

			m_aTotalValueLabel = new Label();
			m_aTotalValueLabel.Font = Theme.LabelBoldFont;
			m_aTotalValueLabel.ForeColor = MainForm.ShinyTheme.ShinyColorTextSecondary;
			m_aTotalValueLabel.TextAlign = ContentAlignment.MiddleRight;
			m_aTotalValueLabel.Text = "X";
			m_aTotalValueLabel.Bounds = new Rectangle(nLabelX, nY, nLabelWidth, LabelHeight);
			m_aTotalValueLabel.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;

			m_aTotalValueTextBox = new TextBox();
			m_aTotalValueTextBox.Font = Theme.ControlBoldFont;
			m_aTotalValueTextBox.ForeColor = MainForm.ShinyTheme.ShinyColorTextPrimary;
			m_aTotalValueTextBox.BackColor = MainForm.ShinyTheme.ShinyColorBackground;
			m_aTotalValueTextBox.BorderStyle = BorderStyle.None;
			m_aTotalValueTextBox.ReadOnly = true;
			m_aTotalValueTextBox.TextAlign = HorizontalAlignment.Right;
			m_aTotalValueTextBox.Bounds = new Rectangle(nTextBoxX, nY, LayoutValueWidth, LabelHeight);
			m_aTotalValueTextBox.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;

			m_aTotalChangeLabel.Parent = this;
			m_aTotalChangeTextBox.Parent = this;

			m_aTotalValueLabel.Parent = this;
			m_aTotalValueTextBox.Parent = this;

			// Setup standard buttons

			AddToolBar();
			m_aNewButton = AddToolNew();
			AddToolReload(m_aPortfView.GetSendReceiveCommand(MainForm.OnlineBanking));
			AddToolPrint();
		}

		// Implement ViewGridBase

		protected override Galvira.FinModel.IModelObjectView OnGridActivate()
		{
			// Detaching in OnGridDeactivate with a new delegate works because delegates compare
			// equal by target and method.
			m_aPortfView.Changed += new EventHandler(PortfView_Changed);

			return m_aPortfView;
		}

		protected override void OnGridDeactivate()
		{
			m_aPortfView.Changed -= new EventHandler(PortfView_Changed);
		}

		/// <summary>
		/// New is enabled only when offline accounts exist, the same test that Newable uses.
		/// </summary>
		protected override Galvira.FinModel.ModelObject[] OnRefillGrid()
		{
			// Update view commands

			m_aNewButton.Enabled = m_aPortfView.HaveOfflineAccts;

			// Update status bar

			m_aTotalChangeLabel.Text = m_aPortfView.TotalSuccessLabel;
			m_aTotalChangeTextBox.Text = m_aPortfView.TotalSuccessString;

			decimal dRevenue = m_aPortfView.TotalRevenueValue;
			// A zero total counts as a gain and gets the plus colour.
			if (dRevenue >= 0m)
			{
				m_aTotalChangeTextBox.ForeColor = MainForm.ShinyTheme.ShinyColorTextPlusAmount;
			}
			else
			{
				m_aTotalChangeTextBox.ForeColor = MainForm.ShinyTheme.ShinyColorTextMinusAmount;

			}

			m_aTotalValueLabel.Text = m_aPortfView.StatusLabel;
			m_aTotalValueTextBox.Text = m_aPortfView.StatusValueDisplayString;

			// Get objects

			return (m_aPortfView.GetObjects());
		}

		protected override void OnCellFormatting(DataGridViewCellFormattingEventArgs e, TableColumn tc, ModelObject aModelObject, bool fSelected)
		{
			AcctPortfItem aPortfItem = (AcctPortfItem)aModelObject;

			string sTag = tc.Tag;
			switch (sTag)
			{
			case "PriceChange":
			case "PriceChangePercent":
			case "ValueChange":
			case "Change":
			case "PriceCurrent":
			case "ValueCurrent":
			case "ValueEuroCurrent":
			case "Current":
				// Only price and value columns are coloured, and only for items whose revenue can
				// be calculated; every other cell keeps the grid's default style.
				if (aPortfItem.CanCalculateRevenue())
				{
					e.CellStyle.ForeColor = (aPortfItem.Revenue >= 0m) ? MainForm.ShinyTheme.ShinyColorTextPlusAmount : MainForm.ShinyTheme.ShinyColorTextMinusAmount;
				}
				break;
			}
		}

		protected override void OnLayout(int nWidth, int nHeight)
		{
			// Grid

			int nGridWidth = nWidth - (LayoutMargin * 2);
			// Leaves one margin and two 32-pixel rows below the grid for the totals placed in
			// OnInitializeComponent.
			int nGridHeight = nHeight - LayoutMargin - 32 - 32;

			GridSetBounds(LayoutMargin, LayoutMargin, nGridWidth, nGridHeight);
		}

		protected override void OnDoubleClick(ModelObject aObject, string sColumnTag)
		{
			_ShowPortfItem((AcctPortfItem)aObject);
		}

		protected override bool OnKeyDownEnter(ModelObject aObject)
		{
			_ShowPortfItem((AcctPortfItem)aObject);
			return (true);
		}

		protected override bool OnKeyDownF2(ModelObject aObject)
		{
			_EditPortfItem((AcctPortfItem)aObject);
			return (true);
		}

		protected override bool OnKeyDownDelete(ModelObjectList vSelection)
		{
			_DeletePortfItems(vSelection);
			return (true);
		}

		protected override bool OnContextMenuOpening(ModelObjectList vSelection)
		{
			int nSelected = vSelection.Count;
			if (nSelected > 0)
			{
				// Editing needs exactly one item, while deleting works on any non-empty selection.
				m_aEditMenuItem.Enabled = (nSelected == 1);
				m_aDeleteMenuItem.Enabled = true;
			}
			else
			{
				m_aEditMenuItem.Enabled = false;
				m_aDeleteMenuItem.Enabled = false;
			}
			return (false);
		}

		protected override bool Newable
		{
			get
			{
				return (m_aPortfView.HaveOfflineAccts);
			}
		}

		protected override void OnNew()
		{
			_NewPortfItem();
		}

		// Handle m_aPortfView changes

		private void PortfView_Changed(object sender, EventArgs e)
		{
			RefreshView();
		}

		// Private methods

		private void DeleteMenuItem_Click(object sender, EventArgs e)
		{
			ModelObjectList vSelection = GridGetSelection();
			if ((vSelection != null) && (vSelection.Count > 0))
			{
				_DeletePortfItems(vSelection);
			}
		}

		private void EditMenuItem_Click(object sender, EventArgs e)
		{
			AcctPortfItem aPortfItem = (AcctPortfItem)GridGetSingleSelection();
			if (aPortfItem != null)
			{
				_EditPortfItem(aPortfItem);
			}
		}

		private void _DeletePortfItems(ModelObjectList vSelection)
		{
			// If the warning is declined nothing is removed; otherwise each selected item is
			// removed one at a time.
			if (Txt.ShowWarning("ViewPortfolio_ConfirmDelete"))
			{
				foreach (AcctPortfItem aPortfItem in vSelection)
				{
					aPortfItem.Remove();
				}
			}
		}

		private void _NewPortfItem()
		{
			// NewPortfItem may return null, and then no form is opened.
			AcctPortfItem aPortfItem = m_aPortfView.NewPortfItem();
			if (aPortfItem != null)
			{
				MainForm.Payments.ShowPortfItem(aPortfItem, FormMode.New);
			}
		}

		private void _ShowPortfItem(AcctPortfItem aPortfItem)
		{
			// Show opens the item in show mode; only F2 and the edit menu use edit mode.
			MainForm.Payments.ShowPortfItem(aPortfItem, FormMode.Show);
		}

		private void _EditPortfItem(AcctPortfItem aPortfItem)
		{
			MainForm.Payments.ShowPortfItem(aPortfItem, FormMode.Edit);
		}
	}
}
