/*
 * Presents standing orders from an AcctStosView in a model table. ReloadCache, run from the
 * constructor, snapshots the view's objects, and the row count, object lookup and cell values
 * index that snapshot. The sorted column and the window-resizable columns are read from the view's
 * sort state and table layout. GetValue builds category buttons that select the row and open the
 * category picker, hands icon columns to a helper, and otherwise returns raw table values.
 * Double-click and space show the first selected object through the payment viewer.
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
    internal class ModelStandingOrdersTableSource : BaseModelTableSource, IContextMenuTableActions
    {
        private AcctStosView m_aAcctStosView;
        /// <summary>
        /// Indexed by row number; it stays stale until ReloadCache runs again.
        /// </summary>
        private AcctSto[]    m_vStos;

        public ModelStandingOrdersTableSource(AcctStosView aAcctStosView)
            : base(aAcctStosView)
        {
            m_aAcctStosView = aAcctStosView;

            ReloadCache();
        }

        public override int RowHeightInTextLines()
        {
            return 2;
        }

        public override void ReloadCache()
        {
            m_vStos = m_aAcctStosView.GetObjects();
        }

        public override string GetTableSortedColumnIdentifer()
        {
            // Sort state comes from the view, so the table's sorted column follows whatever the
            // view reports.
            return m_aAcctStosView.SortColumn;
        }

        public override bool CanUserResizeColumn(string sColumnIdentifier)
        {
            return sColumnIdentifier != "Icon";
        }

        public override bool CanWindowResizeColumn(string sColumnIdentifier)
        {
            // A column resizes with the window only if the layout finds it and its DisplayStyle
            // has the WindowResize bit set; an unknown identifier gives false.
            TableColumn aTableColumn = m_aAcctStosView.TableLayout.FindColumn(sColumnIdentifier);
            if (aTableColumn != null && (aTableColumn.DisplayStyle & TableColumnDisplayStyle.WindowResize) != 0)
            {
                return true;
            }

            return false;
        }

        public override string GetStatusValueColumnTag()
        {
            return "Value";
        }

        public override ModelObject GetObject(int nRow)
        {
            return m_vStos[nRow];
        }
        
        public override ModelObject[] GetAllObjects()
        {
            return m_vStos;
        }

        public override object GetValue(ModelTableView tableView, string sColumnIdentifier, int fRow)
        {
            AcctSto aAcctSto = m_vStos[fRow];
            // Category and CategoryIcon are matched before the icon helper is consulted, so those
            // identifiers never reach IsIcon.
            if (sColumnIdentifier == "Category")
            {
                string sCategory = Categories.FormatCategoryForGrid((string)aAcctSto.GetTableValue(sColumnIdentifier));
                CategoryTableCellControl aButton = TableCellHelpers.GetTableCategoryButton(sCategory);
                aButton.Clicked += (sender, e) =>
                {
                    tableView.SelectRow(fRow, false);
                    SelectCategory(aButton, new ModelObjectList { aAcctSto });
                };
                return aButton;

            }
            else if (sColumnIdentifier == "CategoryIcon")
            {
                string sUserCategoryIconName = aAcctSto.GetUserCategoryIconName();
                NSButton aCatgoryIconButton = TableCellHelpers.GetCategoryIconButton(sUserCategoryIconName, aAcctSto.GetUserCategoryToolTip());
                aCatgoryIconButton.Activated += (sender, e) =>
                {
                    // Selection here uses the base class's Table property rather than the
                    // tableView argument.
                    Table.SelectRow(fRow, false);
                    SelectCategory(aCatgoryIconButton, new ModelObjectList { aAcctSto });
                };
                return aCatgoryIconButton;
            }
            else if (TableCellHelpers.IsIcon(sColumnIdentifier) == true)
            {
                return TableCellHelpers.GetIcon(sColumnIdentifier, aAcctSto);
            }

            // Any other column returns the standing order's raw table value.
            return aAcctSto.GetTableValue(sColumnIdentifier);
        }

        public override int GetRowCount()
        {
            return m_vStos.Length;
        }

        public override void DoubleClick(ModelTableView sortableTableView)
        {
            ShowFormForSelectedRow(sortableTableView);
        }

        public override void SpaceBarPressed(ModelTableView aTable)
        {
            ShowFormForSelectedRow(aTable);
        }

        /// <summary>
        /// fEdit defaults to false and both callers omit it, so only ShowPaymt runs from these
        /// handlers.
        /// </summary>
        void ShowFormForSelectedRow(ModelTableView sortableTableView, bool fEdit = false)
        {
            // The as-cast yields null when the first selected object is not a Paymt, and that null
            // is passed on unchanged.
            Paymt aPaymt = sortableTableView.GetFirstSelectedObject() as Paymt;
            if (fEdit == true)
            {
                Payments.EditPaymt(aPaymt);
            }
            else
            {
                Payments.ShowPaymt(aPaymt);
            }
        }
    }
}
