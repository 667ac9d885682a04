/*
 * Feeds an accounts table from an AcctsView. The constructor copies the view's account array into
 * a cache, and every later row count, object lookup and cell value reads that cache rather than
 * the view. The sort column and the scroll position are read from the view each time they are
 * requested. Double-click and space both open the first selected account read-only through
 * Payments.ShowAcctDetails. ReloadCache must run again after the view's contents change; otherwise
 * row indices and counts still describe the old array.
 */
using AppKit;
using Foundation;
using CoreGraphics;

using Galvira.MacForms;
using Galvira.BankingForms;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.BankingViews;
using Galvira.AppTheme;

namespace Galvira.MacBackingShared
{
    public class ModelAcctsTableSource : BaseModelTableSource
    {
        #region Private Fields

        private AcctsView m_aAcctsView;
        /// <summary>
        /// Cached copy of the view's accounts, filled only by ReloadCache; all row-based members
        /// index into it.
        /// </summary>
        Acct[] m_vAcct;

        #endregion

        #region Construction

        public ModelAcctsTableSource (AcctsView aAcctsView) : base (aAcctsView)
        {

            m_aAcctsView = aAcctsView;
            // Loading here ensures the cache is non-null before the table first asks for
            // GetRowCount or GetValue.
            ReloadCache();
        }

        #endregion

        #region Overrides

        public override int RowHeightInTextLines()
        {
            return 1;
        }

        public override string GetTableSortedColumnIdentifer ()
        {
            return m_aAcctsView.SortColumn;
        }

        public override void ReloadCache()
        {
            m_vAcct = m_aAcctsView.GetObjects();
        }

        public override TableScrollPosition GetScrollPosition()
        {
            return m_aAcctsView.DefaultScrollPosition;
        }


        public override bool CanUserResizeColumn(string sColumnIdentifier)
        {
            return true;
        }

        public override bool CanWindowResizeColumn(string sColumnIdentifier)
        {
            // An unknown identifier returns null and falls through to false. A known column is
            // window-resizable only if its style flags include WindowResize; for example,
            // WindowResize combined with other flags still masks to non-None and gives true.
            TableColumn aColumn = m_aAcctsView.TableLayout.FindColumn(sColumnIdentifier);
            if (aColumn != null)
            {
                if ((aColumn.DisplayStyle & TableColumnStyles.WindowResize) != TableColumnStyles.None)
                    return true;
            }

            return false;
        }


        public override bool IsColumnDefaultAscending(string sColumnIdentifier)
        {
            return false;
        }

        public override object GetValue (ModelTableView tableView, string sIdentifer, int fRow)
        {

            // fRow indexes the cache directly, so it must lie between 0 and GetRowCount() minus
            // one for the current cache.
            Acct aAcct = m_vAcct [fRow];

            // Icon columns are resolved by the shared helper first; every other identifier falls
            // back to the account's own table value.
            if (TableCellHelpers.IsIcon (sIdentifer)) {
                return TableCellHelpers.GetIcon (sIdentifer, aAcct);
            }

            return aAcct.GetTableValue (sIdentifer);
        }

        public override ModelObject GetObject(int nRow)
        {
            return m_vAcct [nRow];
        }

        public override ModelObject [] GetAllObjects()
        {
            return m_vAcct;
        }

        
        public override int GetRowCount()
        {
            return m_vAcct.Length;
        }

        public override string GetStatusValueColumnTag ()
        {
            return "BookBalanceValue";
        }


        public override void DoubleClick(ModelTableView aTableView)
        {
            // Only the first selected account is opened, even when several rows are selected.
            Acct aAcct = (Acct)aTableView.GetFirstSelectedObject ();
            _ShowAccountDetails(aAcct);
        }

        public override void SpaceBarPressed(ModelTableView aTable)
        {
            Acct aAcct = (Acct)aTable.GetFirstSelectedObject ();
            _ShowAccountDetails(aAcct);
        }

        void _ShowAccountDetails (Acct aAcct)
        {
            Payments.ShowAcctDetails(aAcct, FormMode.ReadOnly);
        }
        #endregion
    }
}
