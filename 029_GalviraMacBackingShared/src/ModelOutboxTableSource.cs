/*
 * Feeds an outbox table, two lines per row, from an OutboxView. Unlike the other sources, it
 * accepts a null view: both the constructor and ReloadCache then cache an empty array, so the
 * table shows zero rows. Double-click and space open the first selected order through
 * Payments.ShowOutboxOrder.
 */
using AppKit;
using Foundation;
using CoreGraphics;

using Galvira.MacForms;
using Galvira.BankingForms;
using Galvira.BankingViews;
using Galvira.FinModel;

using Galvira.Forms;


namespace Galvira.MacBackingShared
{
    class ModelOutboxTableSource : BaseModelTableSource, IContextMenuTableActions
    {
        #region Private Data

        /// <summary>
        /// Cached orders; this array is empty rather than null when there is no view.
        /// </summary>
        OutboxOrder[] m_aOutboxOrders;
        OutboxView m_aOutboxView;

        #endregion

        #region Construction

        public ModelOutboxTableSource(OutboxView aOutboxView) : base (aOutboxView)
        {
            m_aOutboxView = aOutboxView;

            // With no view, an empty array makes GetRowCount return 0, so no row is ever indexed.
            if (m_aOutboxView == null) {
                m_aOutboxOrders = new OutboxOrder[0];
                return;
            }

            // Loads the cache directly instead of calling ReloadCache, so both places must keep
            // the same null handling.
            m_aOutboxOrders = m_aOutboxView.GetObjects();
        }

        #endregion

        #region Overrides

        public override int RowHeightInTextLines()
        {
            return 2;
        }

        public override void ReloadCache()
        {
            // Same null guard as the constructor, keeping the cache non-null on every reload.
            if (m_aOutboxView == null) {
                m_aOutboxOrders = new OutboxOrder[0];
                return;
            }

            m_aOutboxOrders = m_aOutboxView.GetObjects();
        }

        public override ModelObject GetObject(int nRow)
        {
            return m_aOutboxOrders [nRow];
        }

        public override ModelObject [] GetAllObjects()
        {
            return m_aOutboxOrders;
        }

        public override object GetValue(ModelTableView tableView, string sColumnIdentifier, int fRow)
        {
            // fRow must be within the cached array.
            var aOutboxOrder = m_aOutboxOrders [fRow];
            if (TableCellHelpers.IsIcon (sColumnIdentifier)) {
                return TableCellHelpers.GetIcon (sColumnIdentifier, aOutboxOrder);
            }

            return aOutboxOrder.GetTableValue (sColumnIdentifier);
        }

        public override int GetRowCount ()
        {
            return m_aOutboxOrders.Length;
        }


        public override string GetStatusValueColumnTag ()
        {
            return "Value";
        }
        #endregion

        #region TableCustomActions

        public override void DoubleClick (ModelTableView sortableTableView)
        {
            ShowFormForSelectedRow (sortableTableView);
        }
        public override void SpaceBarPressed(ModelTableView aTable)
        {
            ShowFormForSelectedRow (aTable);
        }

        void ShowFormForSelectedRow (ModelTableView sortableTableView)
        {
            // A selection that is not an OutboxOrder opens nothing.
            var aSelectedOrder = sortableTableView.GetFirstSelectedObject () as OutboxOrder;
            if (aSelectedOrder != null) {
                Payments.ShowOutboxOrder (aSelectedOrder);
            }
        }

        #endregion

    }

}
