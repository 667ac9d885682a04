using System;
using System.Collections.Generic;
using System.IO;

using Galvira.Swift;

namespace Galvira.FinModel
{
    /// <summary>
    /// An instrument that represents a stock that can be bought or sold.
    /// </summary>
    public class StockInstrument : ModelObject
    {
        private string m_sISIN;
        private string m_sName;
        private string m_sPriceCurrencyCode;
        private StockSplit[] m_vSplits;
        private StockPrices m_vPrices;

        //---------------- constructor -------------------

        /// <summary>
        /// Construct an instance for the specified model.
        /// </summary>
        /// <param name="aModel"></param>
        public StockInstrument(Model aModel) : base(aModel)
        {
        }

        /// <summary>
        /// Construct an instance from persisted object data.
        /// </summary>
        /// <param name="aModel"></param>
        /// <param name="aBinData"></param>
        internal StockInstrument(Model aModel, PersistBinData aBinData) : base(aModel, aBinData)
        {
            m_sISIN              = aBinData.ReadString();
            m_sName              = aBinData.ReadString();
            // Field order and widths must match WriteBin exactly; the currency is read as a fixed
            // three-character code.
            m_sPriceCurrencyCode = aBinData.ReadCode(3);
            string sSplits       = aBinData.ReadString();
            // A null or empty split string yields null splits, so Splits falls back to the known
            // splits for the ISIN.
            m_vSplits            = _GetSplitArray(sSplits);
        }

        //---------------- WriteBin -------------------

        /// <summary>
        /// Write the receiver to binary persistent storage.
        /// </summary>
        /// <param name="aBinData"></param>
        internal override void WriteBin(PersistBinData aBinData)
        {
            // Written in the same order the persistence constructor reads; changing either side
            // breaks stored data.
            base.WriteBin(aBinData);
            aBinData.WriteString(m_sISIN);
            aBinData.WriteString(m_sName);
            aBinData.WriteCode(m_sPriceCurrencyCode, 3);
            string sSplits = _GetSplitString(m_vSplits);
            aBinData.WriteString(sSplits);
        }

        //------------------ ISIN ---------------------

        /// <summary>
        /// Gets or sets the ISIN (international securities identification number)
        /// of the instrument.
        /// For a stock, this is normally the unique combination of the issuing
        /// country and stock number.
        /// </summary>
        public string ISIN
        {
            get {
                return m_sISIN;
            }
            set {
                if (value != m_sISIN) {
                    m_sISIN = value;
                    // Every setter here passes false to SetDirty, unlike StockPrice.Date.
                    SetDirty(false);
                }
            }
        }

        //------------------ Name ---------------------

        /// <summary>
        /// Gets or sets the name of the instrument.
        /// </summary>
        public string Name
        {
            get {
                return m_sName;
            }
            set {
                // Trimmed before comparing, so a value differing only in surrounding whitespace
                // does not mark the object dirty.
                string sNewName = Model.Trim(value);
                if (sNewName != m_sName) {
                    m_sName = sNewName;
                    SetDirty(false);
                }
            }
        }

        //------------------ PriceCurrencyCode ---------------------

        /// <summary>
        /// Gets or sets the currency code that stock prices are based on.
        /// </summary>
        public string PriceCurrencyCode
        {
            get {
                return m_sPriceCurrencyCode;
            }
            set {
                if (value != m_sPriceCurrencyCode) {
                    m_sPriceCurrencyCode = value;
                    SetDirty(false);
                }
            }
        }

        //------------------ Prices ---------------------

        /// <summary>
        /// Gets the collection of historic stock prices.
        /// </summary>
        public StockPrices Prices
        {
            get {
                if (m_vPrices == null) {
                    m_vPrices = new StockPrices(Model, this);
                    // Loaded lazily from a per-stock subfolder on first access.
                    m_vPrices.Load(_ContentFilePath("StockPrices"));
                }
                return m_vPrices;
            }
        }

        //------------------ Splits ---------------------

        /// <summary>
        /// Gets or sets the stock split definition.
        /// </summary>
        public StockSplit[] Splits
        {
            get {
                // An explicit split list, even one that differs from the known one, always wins;
                // null means use the known splits.
                return m_vSplits ?? StockSplits.GetKnownStockSplits(m_sISIN);
            }
            set {
                // Compared by serialized form, so assigning an equal array does not mark dirty. An
                // empty array serializes to null, same as null.
                string sOldSplits = _GetSplitString(m_vSplits);
                string sNewSplits = _GetSplitString(value);
                if (sOldSplits != sNewSplits) {
                    m_vSplits = value;
                    SetDirty(false);
                }
            }
        }

        /// <summary>
        /// Gets the split-adjusted price at the specified date.
        /// </summary>
        /// <param name="tDate"></param>
        /// <param name="nPrice"></param>
        /// <returns></returns>
        public decimal GetSplitAdjustedPrice(DateTime tDate, decimal nPrice)
        {
            StockSplit[] vSplits = this.Splits;
            if (vSplits != null) {
                foreach (StockSplit aSplit in vSplits) {
                    // Only splits after the price date apply. Example: a 2:1 split with factor 2
                    // turns 100 into 50; reverse with factor 2 turns 100 into 200. Several later
                    // splits compound.
                    if (tDate < aSplit.SplitDate) {
                        // Split-adjust this price to the current stock share count.
                        if (aSplit.SplitReverse) {
                            nPrice *= (decimal)aSplit.SplitFactor;
                        } else {
                            nPrice /= (decimal)aSplit.SplitFactor;
                        }
                    }
                }
            }
            return nPrice;
        }

        //-------------------- DeleteContent ---------------------

        /// <summary>
        /// Deletes the additional stock file from the current model.
        /// </summary>
        internal void DeleteContent()
        {
            // Deletes the "Stock" plus OID entry, the same folder name that holds the price file.
            string sOID = "Stock" + this.OID.ToString();
            Model.DeleteFile(sOID);
        }

        //------------------ Caption ---------------------

        /// <summary>
        /// Gets a caption describing the object.
        /// </summary>
        public override string Caption
        {
            get {
                return Txt.Get("StockSecurity_Caption");
            }
        }

        //------------------ ListPrimaryText ---------------------

        /// <summary>
        /// Gets the primary text of the object for list display.
        /// </summary>
        public override string ListPrimaryText
        {
            get {
                return m_sISIN;
            }
        }

        //------------------ _GetSplitString ---------------------

        /// <summary>
        /// Convert a StockSplit array to string representation.
        /// </summary>
        /// <param name="vSplits"></param>
        /// <returns></returns>
        private static string _GetSplitString(IEnumerable<StockSplit> vSplits)
        {
            string sSplits = null;

            if (vSplits != null) {
                List<string> vSplitStrings = new List<string>();
                foreach (StockSplit aSplit in vSplits) {
                    vSplitStrings.Add(aSplit.ToTokens());
                }
                if (vSplitStrings.Count > 0) {
                    // Tokens are joined with newlines, and _GetSplitArray splits on the same
                    // character, so a token must not contain one.
                    sSplits = string.Join("\n", vSplitStrings);
                }
            }

            return sSplits;
        }

        //------------------- _GetSplitArray ---------------------

        /// <summary>
        /// Convert a string representation to a StockSplit array.
        /// </summary>
        /// <param name="sSplits"></param>
        /// <returns></returns>
        private static StockSplit[] _GetSplitArray(string sSplits)
        {
            StockSplit[] vSplits = null;

            if (sSplits != null) {
                List<StockSplit> vSplitList = new List<StockSplit>();
                string[] vSplitStrings = sSplits.Split('\n');
                foreach (string sSplitString in vSplitStrings) {
                    // Each line is parsed independently; a trailing newline would produce a
                    // StockSplit from an empty string.
                    vSplitList.Add(new StockSplit(sSplitString));
                }
                if (vSplitList.Count > 0) {
                    vSplits = vSplitList.ToArray();
                }
            }

            return vSplits;
        }

        //------------------ _ContentFilePath ---------------------

        /// <summary>
        /// Gets the persistent content file path for the specified content file name.
        /// </summary>
        /// <param name="sContentFileName"></param>
        /// <returns></returns>
        private string _ContentFilePath(string sContentFileName)
        {
            return "Stock" + this.OID + Path.DirectorySeparatorChar + sContentFileName;
        }
    }
}
