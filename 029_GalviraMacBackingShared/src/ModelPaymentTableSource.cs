/*
 * Feeds a model table with payment rows from an AcctPaymtsView. The constructor fills a cached
 * array through ReloadCache, and every row lookup, row count and cell value reads that array by
 * index until ReloadCache runs again. GetValue builds clickable cells for the chevron and category
 * columns, and their handlers select the row before they expand or collapse a batch or open the
 * category picker. Left and right arrows collapse or expand a single selected batch master before
 * deferring to the base class, and double-click or space shows the selected payment read-only.
 */
using AppKit;
using Foundation;
using Galvira.BankingForms;
using Galvira.BankingViews;
using Galvira.Forms;
using Galvira.FinModel;
using Galvira.FinModel.Xml;

namespace Galvira.MacBackingShared
{
    internal class ModelPaymentTableSource : BaseModelTableSource, IContextMenuTableActions
    {
        AcctPaymtsView m_aAcctPaymtsView;
        /// <summary>
        /// Snapshot indexed directly by table row numbers; it goes stale when the view's objects
        /// change until ReloadCache is called again.
        /// </summary>
        AcctPaymt[] m_vPayments;

        public ModelPaymentTableSource(AcctPaymtsView aAcctPaymtsView)
            : base(aAcctPaymtsView)
        {
            m_aAcctPaymtsView = aAcctPaymtsView;

            // Fills the cache so GetRowCount and GetValue have data before the table first queries
            // them.
            ReloadCache();
        }

        public override int RowHeightInTextLines()
        {
            return 2;
        }

        public override void ReloadCache()
        {
            m_vPayments = m_aAcctPaymtsView.GetObjects();
        }

        public override bool CanUserResizeColumn(string sColumnIdentifier)
        {
            // Every column except the one identified "Icon" can be resized by the user.
            return sColumnIdentifier != "Icon";
        }

        public override ModelObject GetObject(int nRow)
        {
            return m_vPayments[nRow];
        }

        public override ModelObject[] GetAllObjects()
        {
            return m_vPayments;
        }

        public override object GetValue(ModelTableView aTableView, string sColumnIdentifier, int fRow)
        {
            // fRow is a row index despite its prefix; it indexes the cached array directly.
            AcctPaymt aPaymt = m_vPayments[fRow];
            if (sColumnIdentifier == "Chevron")
            {
                ModelChevronType nChevronType = aPaymt.ChevronType;
                NSButton aChevronButton = TableCellHelpers.GetChevronButton(nChevronType);
                // A button is returned only when the helper yields one and the payment has a
                // chevron other than None; otherwise control falls through to the raw table value
                // at the end.
                if (aChevronButton != null && nChevronType != ModelChevronType.None)
                {
                    // The handler captures this row's payment and index at the time the cell is
                    // built.
                    aChevronButton.Activated += (sender, e) =>
                    {
                        // Only batch masters react: an expanded batch collapses and a collapsed
                        // one expands, and the clicked row is selected first if it isn't already.
                        if (aPaymt != null && aPaymt.IsBatchMaster)
                        {
                            if (aPaymt.IsBatchExpanded)
                            {
                                if (aTableView.SelectedRow != fRow)
                                {
                                    aTableView.SelectRow(fRow, false);
                                }
                                aPaymt.Expand(false);
                                return;
                            }
                            if (aTableView.SelectedRow != fRow)
                            {
                                aTableView.SelectRow(fRow, false);
                            }
                            aPaymt.Expand(true);
                        }
                    };
                    return aChevronButton;
                }
            }
            else if (sColumnIdentifier == "Category")
            {
                // The raw category value is cast to string before it is formatted for the grid
                // label.
                string sCategory = Categories.FormatCategoryForGrid((string)aPaymt.GetTableValue(sColumnIdentifier));
                CategoryTableCellControl aButton = TableCellHelpers.GetTableCategoryButton(sCategory);
                aButton.Clicked += (sender, e) =>
                {
                    aTableView.SelectRow(fRow, false);
                    SelectCategory(aButton, new ModelObjectList { aPaymt });
                };
                return aButton;
            }
            else if (sColumnIdentifier == "CategoryIcon")
            {
                string sUserCategoryIconName = aPaymt.GetUserCategoryIconName();
                NSButton aCatgoryIconButton = TableCellHelpers.GetCategoryIconButton(sUserCategoryIconName, aPaymt.GetUserCategoryToolTip());
                aCatgoryIconButton.Activated += (sender, e) =>
                {
                    // Selection here goes through the base class's Table property rather than the
                    // aTableView argument used in the Category branch.
                    Table.SelectRow(fRow, false);
                    SelectCategory(aCatgoryIconButton, new ModelObjectList { aPaymt });
                };
                return aCatgoryIconButton;
            }
            else if (TableCellHelpers.IsIcon(sColumnIdentifier) == true)
            {
                // Category, CategoryIcon and Chevron are tested first, so those identifiers never
                // reach the icon helper.
                return TableCellHelpers.GetIcon(sColumnIdentifier, aPaymt);
            }

            // Any other column, and a chevron row that got no button, returns the model's raw
            // table value.
            return aPaymt.GetTableValue(sColumnIdentifier);
        }

        public override bool LeftArrowPressed()
        {
            // Acts only when exactly one row is selected; with several rows selected, the key is
            // left to the base class.
            if (Table.SelectedRowCount == 1)
            {
                AcctPaymt aPaymt = m_vPayments[Table.SelectedRow];
                // Collapses an expanded batch master and returns true to report the key handled;
                // any other row goes to the base implementation.
                if (aPaymt != null && aPaymt.IsBatchMaster && aPaymt.IsBatchExpanded)
                {
                    aPaymt.Expand(false);
                    return true;
                }
            }

            return base.LeftArrowPressed();
        }

        public override bool RightArrowPressed()
        {
            if (Table.SelectedRowCount == 1)
            {
                AcctPaymt aPaymt = m_vPayments[Table.SelectedRow];
                // Mirror of the left arrow: a collapsed batch master is expanded instead.
                if (aPaymt != null && aPaymt.IsBatchMaster && !aPaymt.IsBatchExpanded)
                {
                    aPaymt.Expand(true);
                    return true;
                }
            }

            return base.RightArrowPressed();
        }

        public override int GetRowCount()
        {
            return m_vPayments.Length;
        }

        public override string GetStatusValueColumnTag()
        {
            return "Value";
        }

        public override void DoubleClick(ModelTableView aTable)
        {
            // Both double-click and space pass true, so these handlers take only the read-only
            // ShowPaymt path.
            ShowFormForSelectedRow(aTable, true);
        }

        public override void SpaceBarPressed(ModelTableView aTable)
        {
            ShowFormForSelectedRow(aTable, true);
        }

        void ShowFormForSelectedRow(ModelTableView sortableTableView, bool fReadonly)
        {
            // The as-cast yields null when the first selected object is not a Paymt, and that null
            // is passed on unchanged.
            Paymt aPaymt = sortableTableView.GetFirstSelectedObject() as Paymt;
            if (fReadonly == true)
            {
                Payments.ShowPaymt(aPaymt);
            }
            else
            {
                Payments.EditPaymt(aPaymt);
            }
        }
    }
}
