/*
 * Feeds an exchange-rates table from an ExchangeRatesView. The view's array is cached in the
 * constructor and in ReloadCache, and row counts, objects and cell values are all answered from
 * that cache. This source returns no status value column tag. Double-click and space both go to
 * one helper that opens the first selected rate through Payments.ShowExchangeRate.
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
    public class ModelExchangeRatesTableSource : BaseModelTableSource, IContextMenuTableActions
    {
        #region Private Fields

        private ExchangeRatesView m_aExchangeRatesView;
        /// <summary>
        /// Cached rates; GetRowCount and every row index refer to this array, not to the view.
        /// </summary>
        ExchangeRate[] m_vExchangeRate;

        #endregion

        #region Construction

        public ModelExchangeRatesTableSource (ExchangeRatesView aExchangeRatesView) : base (aExchangeRatesView)
        {
            m_aExchangeRatesView = aExchangeRatesView;
            // Loads the cache at once so the table can query rows without a separate setup call.
            ReloadCache();
        }

        #endregion

        #region Overrides

        public override void ReloadCache ()
        {
            m_vExchangeRate = m_aExchangeRatesView.GetObjects();
        }

        public override object GetValue (ModelTableView tableView, string sIdentifer, int fRow)
        {

            // fRow must lie within the current cached array.
            ExchangeRate aExchangeRate = m_vExchangeRate [fRow];

            if (TableCellHelpers.IsIcon (sIdentifer)) {
                return TableCellHelpers.GetIcon (sIdentifer, aExchangeRate);
            }

            return aExchangeRate.GetTableValue (sIdentifer);
        }

        public override ModelObject GetObject(int nRow)
        {
            return m_vExchangeRate [nRow];
        }

        public override ModelObject [] GetAllObjects()
        {
            return m_vExchangeRate;
        }

        
        public override int GetRowCount()
        {
            return m_vExchangeRate.Length;
        }


        public override string GetStatusValueColumnTag ()
        {
            return null;
        }
        #endregion

        #region TableCustomActions

        public override void DoubleClick(ModelTableView aTableView)
        {
            ShowExchangeRateDetailForSelectedItem(aTableView);
        }



        public override void SpaceBarPressed(ModelTableView aTable)
        {
            ShowExchangeRateDetailForSelectedItem(aTable);
        }

        /// <summary>
        /// The mode starts as ReadOnly or Edit depending on the flag, and a fixed rate switches to
        /// Monitor. A selection that is not an ExchangeRate opens nothing.
        /// </summary>
        private void ShowExchangeRateDetailForSelectedItem (ModelTableView aTable, bool fEdit = false)
        {
            FormMode nMode = fEdit ? FormMode.Edit : FormMode.ReadOnly;
            ExchangeRate aExchangeRate = aTable.GetFirstSelectedObject () as ExchangeRate;
            if (aExchangeRate != null) {
                if (aExchangeRate.Fixed) {
                    nMode = FormMode.Monitor;
                }
                Payments.ShowExchangeRate (aExchangeRate, nMode);
            }
        }
        #endregion
    }
}
