namespace Galvira.Swift.SecuritiesMarkets
{
    /// <summary>
    /// Represents a Securities Statement of Transactions (MT536).
    /// </summary>
    public class SecuritiesStatementOfTransactions : SecuritiesMessage
    {
        /// <summary>
        /// Initializes a new instance of the SecuritiesStatementOfTransactions class.
        /// </summary>
        public SecuritiesStatementOfTransactions() : base(536)
        {
            m_aGeneral = new SecuritiesTransactionsGeneralBlock(this);
            m_vTransactions = new SecuritiesTransactionsFinancialInstruments();

            // General is mandatory, so a message with an empty General block is invalid; the
            // transactions may be absent.
            AddBlock(m_aGeneral, true);
            AddRepetitiveBlock(m_vTransactions, false);
        }

        /// <summary>
        /// Returns the General Sequence.
        /// </summary>
        public SecuritiesTransactionsGeneralBlock General
        {
            get
            {
                return m_aGeneral;
            }
        }

        /// <summary>
        /// Returns the Transactions Sequence (Repetitive).
        /// </summary>
        public SecuritiesTransactionsFinancialInstruments Transactions
        {
            get
            {
                return m_vTransactions;
            }
        }


        #region Private objects

        // =========================== PRIVATE ===========================

        private SecuritiesTransactionsGeneralBlock m_aGeneral;
        private SecuritiesTransactionsFinancialInstruments m_vTransactions;

        #endregion Private objects
    }
}
