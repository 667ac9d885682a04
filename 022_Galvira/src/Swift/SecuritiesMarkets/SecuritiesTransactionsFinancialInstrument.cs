namespace Galvira.Swift.SecuritiesMarkets
{
    /// <summary>
    /// Contains Financial Instrument details and a set of Transaction Details
    /// (STAT / FIN for Securities Statement of Transactions).
    /// </summary>
    public class SecuritiesTransactionsFinancialInstrument : SecuritiesFinancialInstrument
    {
        /// <summary>
        /// Initializes a new instance of the SecuritiesTransactionsFinancialInstrument
        /// class.
        /// </summary>
        public SecuritiesTransactionsFinancialInstrument()
        {
            AddField(Security, true);
            AddField(Price, false);
            AddField(SourceOfPrice, false);
            AddField(PriceQuotationDate, false);
            AddField(m_aOpeningBalance, false);
            AddField(m_aClosingBalance, false);
            // The transaction block is mandatory, so every instrument entry must carry one.
            AddBlock(m_aTransaction, true);

            // Setting the Transaction Reference to NONREF as a convenience rule:
            m_aTransaction.Linkages.RelatedReference.Reference = "NONREF";
        }


        /// <summary>
        /// Returns the Opening Balance (93B::FIOP).
        /// </summary>
        public SecuritiesBalanceField OpeningBalance
        {
            get
            {
                return m_aOpeningBalance;
            }
        }

        /// <summary>
        /// Returns the Closing Balance (93a::FICL).
        /// </summary>
        public SecuritiesBalanceField ClosingBalance
        {
            get
            {
                return m_aClosingBalance;
            }
        }

        /// <summary>
        /// Returns the Transaction (TRAN).
        /// </summary>
        public SecuritiesTransaction Transaction
        {
            get
            {
                return m_aTransaction;
            }
        }


        /// <summary></summary>
        /// <remarks>Documented in the base class.</remarks>
        public override void ProcessField(SwiftField aField)
        {
            // Treat 93B Fields as a special case because the same tag is used
            // for both the opening and the closing balance.

            if (aField.Tag == "93B")
            {
                _ProcessBalance(aField);

                return;
            }

            base.ProcessField(aField);
        }

        private void _ProcessBalance(SwiftField aField93)
        {
            string sQualifier = aField93.Qualifier;

            switch (sQualifier)
            {
                case "FIOP":
                // The FIOP and INOP qualifiers map to the opening balance, FICL and INCL to the
                // closing one; any other 93B qualifier is silently dropped.
                case "INOP": m_aOpeningBalance.ProcessField(aField93); break;
                case "FICL":
                case "INCL": m_aClosingBalance.ProcessField(aField93); break;
            }
        }


        #region Private objects

        // =========================== PRIVATE ===========================

        private SecuritiesBalanceField m_aOpeningBalance = new SecuritiesBalanceField("93B", null);
        private SecuritiesBalanceField m_aClosingBalance = new SecuritiesBalanceField("93B", null);
        private SecuritiesTransaction m_aTransaction = new SecuritiesTransaction();

        #endregion Private objects
    }
}
