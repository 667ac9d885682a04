/*
 * Feeds a pay-checks table, three text lines per row, from an AcctPayChecksView. It caches the
 * view's array and reads the scroll position and sort column from the view. Each row has a
 * category icon cell that, when activated, selects its row and opens the category picker for that
 * pay check. Double-click and space both pass the first selected pay check to
 * Payments.ShowPayCheck.
 */
using AppKit;
using Foundation;
using CoreGraphics;

using Galvira.MacForms;
using Galvira.BankingForms;
using Galvira.BankingViews;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.AppTheme;

namespace Galvira.MacBackingShared
{
    class ModelPayCheckTableSource : BaseModelTableSource, IContextMenuTableActions
    {
        #region Private Data

        AcctPayChecksView m_aPayChecksView;
        /// <summary>
        /// Cached pay checks, refreshed only by ReloadCache.
        /// </summary>
        AcctPayCheck[] m_vPayChecks;

        public ModelPayCheckTableSource(AcctPayChecksView aPayChecksView) : base (aPayChecksView)
        {
            m_aPayChecksView = aPayChecksView;
            // Fills the cache so the table can query rows immediately.
            ReloadCache();
        }

        #endregion

        #region Overrides

        public override int RowHeightInTextLines()
        {
            return 3;
        }

        public override void ReloadCache()
        {
            m_vPayChecks = m_aPayChecksView.GetObjects();
        }

        /// <summary>
        /// The scroll position is read from the view on every call and is not cached.
        /// </summary>
        public override TableScrollPosition GetScrollPosition()
        {
            return m_aPayChecksView.DefaultScrollPosition;
        }
        
        public override string GetTableSortedColumnIdentifer ()
        {
            return m_aPayChecksView.SortColumn;
        }

        public override ModelObject GetObject(int nRow)
        {
            return m_vPayChecks [nRow];
        }

        public override ModelObject [] GetAllObjects()
        {
            return m_vPayChecks;
        }

        public override object GetValue(ModelTableView tableView, string sColumnIdentifier, int fRow)
        {
            // fRow must be within the cached array.
            var aPayCheck = m_vPayChecks [fRow];
            if (TableCellHelpers.IsIcon (sColumnIdentifier)) {
                return TableCellHelpers.GetIcon (sColumnIdentifier, aPayCheck);
            }

            // Only the icon form of the category gets a button here; every other non-icon column
            // falls to the pay check's table value.
            if (sColumnIdentifier == "CategoryIcon") {

                var sImageName = aPayCheck.GetUserCategoryIconName ();
                var aCatgoryIconButton = TableCellHelpers.GetCategoryIconButton (sImageName, aPayCheck.GetUserCategoryToolTip ());
                // Each call builds a new button whose handler captures this row and this pay
                // check, selecting the row before the picker opens for it alone.
                aCatgoryIconButton.Activated += delegate {
                    tableView.SelectRow(fRow, false);
                    SelectCategory(aCatgoryIconButton, new ModelObjectList (){aPayCheck});
                };
                return aCatgoryIconButton;
            }

            return aPayCheck.GetTableValue (sColumnIdentifier);
        }

        public override int GetRowCount ()
        {
            return m_vPayChecks.Length;
        }

        public override string GetStatusValueColumnTag ()
        {
            return null;
        }

        #endregion

        #region IContextMenuTableActions

        public override void DoubleClick (ModelTableView sortableTableView)
        {
            // The as-cast gives null for an empty selection or one that is not a pay check, and
            // that value is passed on unchanged.
            var aSelectedPayCheck = sortableTableView.GetFirstSelectedObject () as AcctPayCheck;
            _ShowPayCheck(FormMode.Create, aSelectedPayCheck);
        }

        public override void SpaceBarPressed(ModelTableView aTable)
        {
            var aSelectedPayCheck = aTable.GetFirstSelectedObject() as AcctPayCheck;
            _ShowPayCheck(FormMode.Edit, aSelectedPayCheck);
        }

        void _ShowPayCheck(FormMode nMode, AcctPayCheck aAcctPayCheck)
        {
            Payments.ShowPayCheck(aAcctPayCheck);
        }

        #endregion
    }

}
