namespace Galvira.Swift.SecuritiesMarkets
{
    /// <summary>
    /// Represents the General Information Sequence in a Securities
    /// Statement of Transactions (MT536).
    /// </summary>
    /// <remarks>
    /// The General Information Sequence (Sequence A) contains a set of mandatory fields
    /// which are sufficient by themselves for identifying the beneficial owner
    /// (e.g. safekeeping account), or specifying a sub-account reference.
    /// </remarks>
    public class SecuritiesTransactionsGeneralBlock : SecuritiesGeneralBlock
    {
        /// <summary>
        /// Initializes a new instance of the SecuritiesTransactionsGeneralBlock class.
        /// </summary>
        /// <param name="aMessage">A Securities Statement of Transactions.</param>
        public SecuritiesTransactionsGeneralBlock(SecuritiesStatementOfTransactions aMessage)
        {
            // Only these fields are parsed. 28E, 20C, 23G and 17B are produced in WriteSequence
            // and not read back.
            AddField(PreparationDate,    false);
            AddField(m_aStatementPeriod, true);
            AddField(SafekeepingAccount, true);

            m_aMessage = aMessage;
        }

        /// <summary>
        /// Returns or sets the Page Number (Tag 28E).
        /// </summary>
        public int PageNumber
        {
            get
            {
                return m_nPageNumber;
            }

            set
            {
                m_nPageNumber = value;
            }
        }

        /// <summary>
        /// Returns or sets the Continuation Indicator (Tag 28E).
        /// </summary>
        public SwiftStatementOfHoldingsContinuationIndicator ContinuationIndicator
        {
            get
            {
                return m_nContinuationIndicator;
            }

            set
            {
                m_nContinuationIndicator = value;
            }
        }

        /// <summary>
        /// Returns the Statement Period (Tag 69a).
        /// </summary>
        public SecuritiesPeriodField StatementPeriod
        {
            get
            {
                return m_aStatementPeriod;
            }
        }

        /// <summary></summary>
        /// <remarks>Documented in the base class.</remarks>
        public override void WriteSequence(SwiftWriter aWriter)
        {
            aWriter.WriteStartOfBlock(BlockName);

            aWriter.WriteField(_GenerateField28E());
            aWriter.WriteField("20C", "SEME", "NONREF");
            aWriter.WriteField("23G", "NEWM");
            aWriter.WriteField(PreparationDate, false);
            aWriter.WriteField(m_aStatementPeriod, true);
            aWriter.WriteField(SafekeepingAccount, true);
            // ACTI is derived from the message: "Y" when at least one transaction entry exists,
            // otherwise "N".
            aWriter.WriteField("17B", "ACTI", (m_aMessage.Transactions.Count > 0) ? "Y" : "N");

            aWriter.WriteEndOfBlock(BlockName);
        }

        private SwiftField _GenerateField28E()
        {
            // For example, page 1 with a single page gives "1/" followed by that indicator's
            // string.
            return new SwiftField("28E", m_nPageNumber.ToString() + "/" + m_nContinuationIndicator.GetContinuationIndicatorString());
        }


        #region Private objects

        // =========================== PRIVATE ===========================

        private SecuritiesStatementOfTransactions m_aMessage;
        private int m_nPageNumber = 1;
        private SwiftStatementOfHoldingsContinuationIndicator m_nContinuationIndicator = SwiftStatementOfHoldingsContinuationIndicator.SinglePage;
        private SecuritiesPeriodField m_aStatementPeriod = new SecuritiesPeriodField("69a", "STAT");

        #endregion Private objects
    }
}
