/*
 * Feeds an assets table, two text lines per row, from an AcctAssetsView. The view's array is
 * cached at construction and again on each ReloadCache, and all lookups and cell values come from
 * that cache. Cells are resolved through the shared icon helper or through the asset's own table
 * value. Double-click, space and the Edit menu item all go to ShowAsset, which picks the form mode
 * and opens the asset through Payments.ShowAsset.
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
    public class ModelAssetTableSource : BaseModelTableSource, IContextMenuTableActions
    {
        #region Private Fields

        private AcctAssetsView m_aAcctAssetsView;
        /// <summary>
        /// Cached assets, replaced wholesale on each ReloadCache.
        /// </summary>
        AcctAsset[] m_vAcctAsset;

        #endregion

        #region Construction

        public ModelAssetTableSource(AcctAssetsView aAcctAssetsView) : base (aAcctAssetsView)
        {
            m_aAcctAssetsView = aAcctAssetsView;
            // Fills the cache so that the row count and row lookups work from the moment the
            // source exists.
            ReloadCache();

        }

        #endregion

        #region Overrides

        public override int RowHeightInTextLines()
        {
            return 2;
        }

        public override void ReloadCache()
        {
            m_vAcctAsset = m_aAcctAssetsView.GetObjects();
        }

        public override object GetValue (ModelTableView tableView, string sIdentifer, int fRow)
        {

            // fRow must fall within the cached array; a stale cache after the view changes gives
            // the wrong asset or an out-of-range index.
            AcctAsset aAsset = m_vAcctAsset [fRow];

            if (TableCellHelpers.IsIcon (sIdentifer)) {
                return TableCellHelpers.GetIcon (sIdentifer, aAsset);
            }

            return aAsset.GetTableValue (sIdentifer);
        }

        public override ModelObject GetObject(int nRow)
        {
            return m_vAcctAsset [nRow];
        }

        public override ModelObject [] GetAllObjects()
        {
            return m_vAcctAsset;
        }
        
        public override int GetRowCount()
        {
            return m_vAcctAsset.Length;
        }

        public override string GetStatusValueColumnTag ()
        {
            return "Value";
        }

        #endregion

        #region IContextMenuTableActions

        public override void DoubleClick(ModelTableView sortableTableView)
        {
            // The as-cast yields null for an empty selection or one that is not an asset, and
            // ShowAsset then opens nothing.
            AcctAsset aSelectedAsset = sortableTableView.GetFirstSelectedObject() as AcctAsset;
            ShowAsset(aSelectedAsset);
        }

        public override void SpaceBarPressed(ModelTableView aTable)
        {
            AcctAsset aSelectedAsset = aTable.GetFirstSelectedObject () as AcctAsset;
            ShowAsset (aSelectedAsset);
        }

        public void EditMenuItem_Click (ModelTableView sortableTableView)
        {
            AcctAsset aSelectedAsset = sortableTableView.GetFirstSelectedObject() as AcctAsset;
            ShowAsset(aSelectedAsset, true);
        }

        /// <summary>
        /// fEdit chooses Edit over ReadOnly, but an asset whose account is online always opens in
        /// Monitor. For example, using the Edit menu on an online account's asset still gives
        /// Monitor.
        /// </summary>
        private void ShowAsset (AcctAsset aAsset, bool fEdit = false)
        {
            if (aAsset != null) {

                FormMode nMode = fEdit ? FormMode.Edit : FormMode.ReadOnly;
                if (aAsset.Acct.IsOnlineAccount) {
                    nMode = FormMode.Monitor;
                }
                Payments.ShowAsset (aAsset, nMode);
            }
        }

        #endregion
    }
}
