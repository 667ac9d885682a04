namespace Galvira.Swift.SecuritiesMarkets
{
    /// <summary>
    /// Contains a repetitive set of Securities Transactions Financial Instruments
    /// (FIN / STAT).
    /// </summary>
    public class SecuritiesTransactionsFinancialInstruments : SecuritiesBlocks<SecuritiesTransactionsFinancialInstrument>
    {
        /// <summary>
        /// Initializes a new instance of the SecuritiesTransactionsFinancialInstruments
        /// class.
        /// </summary>
        public SecuritiesTransactionsFinancialInstruments() : base("FIN")
        {
        }
    }
}
