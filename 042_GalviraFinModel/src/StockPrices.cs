using System;
using System.Collections.Generic;

using Galvira.Swift;

namespace Galvira.FinModel
{
    /// <summary>
    /// A collection of historic prices for a stock.
    /// </summary>
    public class StockPrices : ModelCollection
    {
        private StockInstrument m_aStockInstrument;

        //------------------ constructor ---------------------

        /// <summary>
        /// Construct an instance for the specified model.
        /// </summary>
        /// <param name="aModel"></param>
        internal StockPrices(Model aModel, StockInstrument aStockInstrument) : base(aModel, aStockInstrument)
        {
            m_aStockInstrument = aStockInstrument;
        }

        //------------------ OnLoadObject ---------------------

        /// <summary>
        /// Returns a new instance of the ModelObject class from the given PersistBinData.
        /// </summary>
        /// <param name="aBinData"></param>
        /// <returns></returns>
        protected override ModelObject OnLoadObject(PersistBinData aBinData)
        {
            return new StockPrice(Model, aBinData);
        }

        //------------------ InsertOrUpdatePrice ---------------------

        /// <summary>
        /// Inserts or updates a price tuple in a sorted array of historic stock prices.
        /// </summary>
        /// <param name="aPrice"></param>
        public void InsertOrUpdatePrice(StockPrice aPrice)
        {
            this.BeginUpdate();

            // Relies on the collection being sorted by date; a match means the same date already
            // exists.
            int nIndex = BinarySearchObject(aPrice);
            if (nIndex >= 0) {
                // Found one with the same date, update it.
                StockPrice aOldPrice = PriceAt(nIndex);
                // Only the values are copied into the existing entry; the passed object is not
                // inserted.
                aOldPrice.Date = aPrice.Date;
                aOldPrice.Price = aPrice.Price;
            }
            else {
                InsertObject(aPrice);
            }

            this.EndUpdate();
        }

        //------------------ PriceAt ---------------------

        /// <summary>
        /// Returns the price at the specified array index.
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public StockPrice PriceAt(int i)
        {
            if ((i >= 0) && (i < this.Count)) {
                return (StockPrice)this.ObjectAt(i);
            }
            // Out-of-range indexes return null instead of throwing.
            return null;
        }

        /// <summary>
        /// Gets an array of prices in the specified date range.
        /// </summary>
        /// <param name="tStart"></param>
        /// <param name="tEnd"></param>
        /// <returns></returns>
        public StockPrice[] GetPrices(System.DateTime tStart, System.DateTime tEnd)
        {
            SwiftDate tSwiftStart = new SwiftDate(tStart);
            SwiftDate tSwiftEnd   = new SwiftDate(tEnd);
            List<StockPrice> vPrices = new List<StockPrice>();
            foreach (StockPrice aPrice in this) {
                // Both ends are inclusive; iterates every price rather than searching.
                if ((aPrice.Date >= tSwiftStart) && (aPrice.Date <= tSwiftEnd)) {
                    vPrices.Add(aPrice);
                }
            }
            return vPrices.ToArray();
        }

        /// <summary>
        /// Gets the split-adjusted price on the specified date.
        /// </summary>
        /// <param name="tDate"></param>
        /// <returns></returns>
        public decimal GetSplitAdjustedPrice(DateTime tDate)
        {
            if (this.Count == 0) {
                // No prices gives zero rather than an error.
                return decimal.Zero;
            }
            StockPrice aPrice = new StockPrice(Model);
            aPrice.Date = new SwiftDate(tDate);
            int nIndex = this.BinarySearchObject(aPrice);
            if (nIndex < 0) {
                // The complement gives the insertion point; stepping back picks the nearest
                // earlier price. Example: prices on 1st and 10th, query 5th, insertion point 1,
                // used index 0. A date before all prices keeps index 0, so the earliest price is
                // used.
                nIndex = ~nIndex;
                if (nIndex > 0) {
                    nIndex--;
                }
            }

            // Get the price just before that date.
            StockPrice aOldPrice = this.PriceAt(nIndex);
            decimal nPrice = aOldPrice.Price;
            DateTime tPriceDate = aOldPrice.Date.ToDateTime();

            // Adjust if splits have occurred.
            nPrice = m_aStockInstrument.GetSplitAdjustedPrice(tPriceDate, nPrice);
            return nPrice;
        }

        /// <summary>
        /// Gets the latest known price.
        /// </summary>
        /// <returns></returns>
        public StockPrice GetLatestPrice()
        {
            StockPrice aPrice = null;

            if (this.Count > 0) {
                // The collection is sorted by date, so the last entry is the latest.
                aPrice = PriceAt(this.Count - 1);
            }

            return aPrice;
        }
    }
}
