/*
 * Lists payments of every type that match a search term or amount held by a SearchView, shows
 * matching cells in bold, and shows a status line under the grid. UpdateSearch passes new terms to
 * the SearchView, and Reload runs the stored term again at once. While the grid is active,
 * SearchView Changed calls RefreshView, and OnRefillGrid then sets the status texts and returns
 * the rows. Show and edit go through Payments, and deletion asks for confirmation, removes each
 * selected payment and refreshes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Galvira.AppBase;
using Galvira.Telvolix;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.BankingForms;
using Galvira.Windows.Forms;

namespace Galvira.Banking
{
	internal sealed class ViewSearchResult : ViewGridBase
	{
		private Payments m_aPayments;
		private SearchView m_aSearchView;

		private ToolStripMenuItem m_aEditMenuItem;
		private ToolStripMenuItem m_aDeleteMenuItem;

		private Label m_aStatusLabel;
		private TextBox m_aStatusValue;

		internal ViewSearchResult(MainForm aMainForm) : base(aMainForm, ViewID.Search, false)
		{
			m_aPayments = aMainForm.Payments;


			// FILTER_ALL makes the search cover every payment type.
			m_aSearchView = new SearchView(aMainForm.Model, PaymtType.FILTER_ALL);
		}

		protected override void Dispose(bool fDisposing)
		{
			if (fDisposing)
			{
				if (m_aSearchView != null)
				{
					m_aSearchView.Dispose();
					m_aSearchView = null;
				}
			}
			base.Dispose(fDisposing);
		}

		/// <summary>
		/// The status controls get no bounds here; OnLayout places them below the grid on every
		/// layout pass.
		/// </summary>
		protected override void OnInitializeComponent(int nViewWidth, int nViewHeight)
		{
			GridInitialize(2, true, "Value");

			m_aEditMenuItem = ContextMenuAddMenuItem(Txt.Get("Edit"));
			m_aDeleteMenuItem = new ToolStripMenuItem();

			ContextMenuAddSeparator();
			ContextMenuAddPaymentsMenu();
			ContextMenuAddCategorySelectionItem(PseudoCategories.All);
			ContextMenuAddStandardItems(false);

			// Status bar

			m_aStatusLabel = new Label();
			m_aStatusValue = new TextBox();

			m_aStatusLabel.Font = Theme.LabelBoldFont;
			m_aStatusLabel.ForeColor = MainForm.ShinyTheme.ShinyColorTextSecondary;
			m_aStatusLabel.TextAlign = ContentAlignment.MiddleRight;
			m_aStatusLabel.Text = "X";

			m_aStatusValue.Font = Theme.ControlBoldFont;
			m_aStatusValue.ForeColor = MainForm.ShinyTheme.ShinyColorTextPrimary;
			m_aStatusValue.BackColor = MainForm.ShinyTheme.ShinyColorBackground;
			m_aStatusValue.BorderStyle = BorderStyle.None;
			m_aStatusValue.ReadOnly = true;
			m_aStatusValue.TextAlign = HorizontalAlignment.Right;

			m_aStatusLabel.Parent = this;
			m_aStatusValue.Parent = this;

			// Context menu events

			m_aEditMenuItem.Click += new EventHandler(EditMenuItem_Click);
			m_aDeleteMenuItem.Click += new EventHandler(DeleteMenuItem_Click);

			// Commands

			AddToolBar();
			AddToolPrint();
		}

		public void UpdateSearch(string sSearchTerm, bool fImmediately)
		{
			m_aSearchView.UpdateSearch(sSearchTerm, fImmediately);
		}

		public override void Reload()
		{
			// Runs the stored SearchTerm again with fImmediately set to true.
			m_aSearchView.UpdateSearch(m_aSearchView.SearchTerm, true);
		}

		// Implement ViewGridBase

		protected override IModelObjectView OnGridActivate()
		{
			m_aSearchView.Changed += new EventHandler(SearchView_Changed);
			return m_aSearchView;
		}

		protected override void OnGridDeactivate()
		{
			m_aSearchView.Changed -= new EventHandler(SearchView_Changed);
		}

		protected override Galvira.FinModel.ModelObject[] OnRefillGrid()
		{
			// Update status bar

			m_aStatusLabel.Text = m_aSearchView.StatusLabel;
			m_aStatusValue.Text = m_aSearchView.StatusValueDisplayString;
			// Only negative totals get the minus colour; zero and positive totals use the primary
			// text colour.
			m_aStatusValue.ForeColor = (m_aSearchView.StatusValue < 0.00m) ? MainForm.ShinyTheme.ShinyColorTextMinusAmount : MainForm.ShinyTheme.ShinyColorTextPrimary;

			return (m_aSearchView.GetObjects());
		}

		protected override void OnCellFormatting(DataGridViewCellFormattingEventArgs e, TableColumn tc, ModelObject aModelObject, bool fSelected)
		{
			if (e.Value != null)
			{
				if (!String.IsNullOrEmpty(m_aSearchView.SearchTerm))
				{
					string sValue = e.Value as string;
					if (sValue != null)
					{
						// The cell text is lowercased before the check, but SearchTerm is used
						// exactly as the SearchView stores it.
						if (sValue.ToLower().Contains(m_aSearchView.SearchTerm))
						{
							e.CellStyle.Font = Theme.ControlBoldFont;
							// A text match sets bold and returns, so the amount check is skipped
							// for that cell.
							return; // No need to check values
						}
					}
				}

				// decimal.MinValue means no amount is being searched. Both signs match, so a
				// search for 50 bolds both 50 and -50.
				if (m_aSearchView.SearchAmount != decimal.MinValue)
				{
					if (e.Value is decimal)
					{
						decimal dValue = (decimal)e.Value;
						if (dValue == m_aSearchView.SearchAmount || dValue == -m_aSearchView.SearchAmount)
						{
							e.CellStyle.Font = Theme.ControlBoldFont;
						}
					}
				}
			}
		}

		protected override void OnSelectDefaultControl()
		{
			// Leaves focus where it is instead of moving it into the grid.
			return; // Don't focus this grid
		}

		protected override void OnLayout(int nWidth, int nHeight)
		{
			// Grid

			int nGridWidth = nWidth - (LayoutMargin * 2);
			// The grid leaves room for two margins, a small gap and one label row; nY then moves
			// just below the grid for the status row.
			int nGridHeight = nHeight - (LayoutMargin * 2) - LayoutMarginSmall - LabelHeight;
			int nY = LayoutMargin;

			GridSetBounds(LayoutMargin, nY, nGridWidth, nGridHeight);

			nY += nGridHeight + LayoutMarginSmall;

			// Update status bar

			int nLabelX = LayoutMargin;
			// For example, with nWidth 600, LayoutMargin 10, LayoutValueWidth 120 and
			// LayoutMarginSmall 4, the label is 600-20-120-4 = 456 wide and the box starts at
			// 10+456+4 = 470, so it ends at 590, one margin from the edge.
			int nLabelWidth = nWidth - LayoutMargin * 2 - LayoutValueWidth - LayoutMarginSmall;
			int nTextBoxX = LayoutMargin + nLabelWidth + LayoutMarginSmall;

			m_aStatusLabel.Bounds = new Rectangle(nLabelX, nY, nLabelWidth, LabelHeight);
			m_aStatusValue.Bounds = new Rectangle(nTextBoxX, nY, LayoutValueWidth, LabelHeight);
		}

		protected override void OnDoubleClick(ModelObject aObject, string sColumnTag)
		{
			_Show((Paymt)aObject);
		}

		protected override bool OnKeyDownEnter(ModelObject aObject)
		{
			_Show((Paymt)aObject);
			return (true);
		}

		protected override bool OnKeyDownF2(ModelObject aObject)
		{
			_Edit((Paymt)aObject);
			return (true);
		}

		protected override bool OnKeyDownDelete(ModelObjectList vSelection)
		{
			// The Delete key does nothing in this view.
			return (false);
		}

		protected override bool OnContextMenuOpening(ModelObjectList vSelection)
		{
			int nSelected = vSelection.Count;
			if (nSelected == 0)
			{
				m_aEditMenuItem.Enabled = false;
				m_aDeleteMenuItem.Enabled = false;
			}
			else if (nSelected == 1)
			{
				Paymt aPaymt = (Paymt)vSelection[0];
				// Edit is enabled only for a single payment that Payments allows editing; Delete
				// is enabled for any non-empty selection.
				m_aEditMenuItem.Enabled = _CanEdit(aPaymt);
				m_aDeleteMenuItem.Enabled = true;
			}
			else
			{
				m_aEditMenuItem.Enabled = false;
				m_aDeleteMenuItem.Enabled = true;
			}
			return (false);
		}

		// Handle m_aSearchView changes

		private void SearchView_Changed(object sender, EventArgs e)
		{
			RefreshView();
		}

		// Private methods

		private void EditMenuItem_Click(object sender, EventArgs e)
		{
			_Edit(_GetPaymt());
		}

		private void DeleteMenuItem_Click(object sender, EventArgs e)
		{
			_Delete(GridGetSelection());
		}

		private Paymt _GetPaymt()
		{
			// The cast yields null when the single selection is not a Paymt.
			return (GridGetSingleSelection() as Paymt);
		}

		private void _Show(Paymt aPaymt)
		{
			m_aPayments.ShowPaymt(aPaymt);
		}

		private void _Edit(Paymt aPaymt)
		{
			m_aPayments.EditPaymt(aPaymt);
		}

		private bool _CanEdit(Paymt aPaymt)
		{
			return (m_aPayments.CanEditPaymt(aPaymt));
		}

		private bool _Delete(ModelObjectList vSelection)
		{
			// Returns false for a missing or empty selection, and also when the confirmation is
			// declined.
			if ((vSelection == null) || (vSelection.Count == 0))
			{
				return (false);
			}

			if (!Txt.ShowWarning("ViewSearchResult_ConfirmDelete"))
			{
				return (false);
			}

			foreach (Paymt aPaymt in vSelection)
			{
				aPaymt.Remove();
			}
			// Refreshes after all removals so the grid no longer lists the deleted payments.
			RefreshView();
			return (true);
		}
	}
}
