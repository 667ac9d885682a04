/*
 * Supplies portfolio items from an AcctPortfView to a model table. ReloadCache, called from the
 * constructor, snapshots the view's objects into an array that backs the row count, object lookup
 * and cell values. Cells are either icons built by a helper or the item's own table value. Space
 * and double-click open the first selected item read-only, and double-click also requires exactly
 * one selected row.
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
    internal class ModelPortfolioTableSource : BaseModelTableSource, IContextMenuTableActions
    {
        readonly AcctPortfView m_aAcctPortfView;
        /// <summary>
        /// Indexed directly by row number; it must be refreshed through ReloadCache when the view's
        /// contents change.
        /// </summary>
        AcctPortfItem[] m_vPortfItems;

        public ModelPortfolioTableSource(AcctPortfView aAcctPortfView)
            : base(aAcctPortfView)
        {
            m_aAcctPortfView = aAcctPortfView;

            ReloadCache();
        }

        public override int RowHeightInTextLines()
        {
            return 2;
        }

        public override void ReloadCache()
        {
            m_vPortfItems = m_aAcctPortfView.GetObjects();
        }

        public override bool CanUserResizeColumn(string sColumnIdentifier)
        {
            return sColumnIdentifier != "Icon";
        }

        public override ModelObject GetObject(int nRow)
        {
            return m_vPortfItems[nRow];
        }

        public override ModelObject[] GetAllObjects()
        {
            return m_vPortfItems;
        }

        public override object GetValue(ModelTableView tableView, string sColumnIdentifier, int fRow)
        {
            var vItem = m_vPortfItems[fRow];
            // There are no clickable cells here: icon columns go to the helper and all others
            // return the raw table value.
            if (TableCellHelpers.IsIcon(sColumnIdentifier) == true)
            {
                return TableCellHelpers.GetIcon(sColumnIdentifier, vItem);
            }

            return vItem.GetTableValue(sColumnIdentifier);
        }

        public override int GetRowCount()
        {
            return m_vPortfItems.Length;
        }

        public override string GetStatusValueColumnTag()
        {
            return "Value";
        }

        public override void SpaceBarPressed(ModelTableView aTable)
        {
            AcctPortfItem aPortfItem = aTable.GetFirstSelectedObject() as AcctPortfItem;
            // Returns quietly when the selection holds no AcctPortfItem, so ShowPortfItem is never
            // called with null.
            if (aPortfItem == null)
            {
                return;
            }

            Payments.ShowPortfItem(aPortfItem, FormMode.Readonly);
        }

        public override void DoubleClick(ModelTableView aTable)
        {
            // Double-click ignores multiple selections, while the space bar opens the first
            // selected item regardless of how many rows are selected.
            if (aTable.SelectedRowCount != 1)
            {
                return;
            }

            AcctPortfItem aPortfItem = aTable.GetFirstSelectedObject() as AcctPortfItem;
            if (aPortfItem == null)
            {
                return;
            }

            Payments.ShowPortfItem(aPortfItem, FormMode.Readonly);
        }
    }
}
