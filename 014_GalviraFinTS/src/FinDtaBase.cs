using System;

namespace Galvira.FinTS
{
    /// <summary>
    /// Base class for DTA format building.
    /// </summary>
    public class FinDtaBase
    {
        private string m_sInitiatorName;

        /// <summary>
        /// Running totals over all added transactions; subclasses reset them with ResetCount before
        /// starting a new file.
        /// </summary>
        private decimal m_dTotalValue;
        private long m_nAcctNoSum;
        private long m_nBankCodeSum;
        private int m_nTotalCount;

        /// <summary>
        /// Type of DTA file.
        /// </summary>
        public enum DtausType
        {
            /// <summary>
            /// Not set.
            /// </summary>
            Null = 0,
            /// <summary>
            /// Customer credits
            /// </summary>
            CustomerCredit = 1,
            /// <summary>
            /// Customer debits
            /// </summary>
            CustomerDebit = 2,
            /// <summary>
            /// Bank credits
            /// </summary>
            BankCredit = 3,
            /// <summary>
            /// Bank debits
            /// </summary>
            BankDebit = 4
        }


        /// <summary>
        /// Date format for DTA file
        /// </summary>
        public enum DateFormat
        {
            /// <summary>
            /// Date format for DTA file: YYMMDD
            /// </summary>
            YYMMDD = 0,
            /// <summary>
            /// Date format for DTA file: DDMMYY
            /// </summary>
            DDMMYY = 1,
            /// <summary>
            /// Date format for DTA file: DDMMYYYY
            /// </summary>
            DDMMYYYY = 2
        }


        /// <summary>
        /// Returns/sets the value to be used as initiator name, up to 27 character.
        /// </summary>
        public string InitiatorName
        {
            get { return m_sInitiatorName; }
            set { m_sInitiatorName = value; }
        }


        /// <summary>
        /// Returns the total value of all transactions.
        /// </summary>
        public decimal TotalValue
        {
            get { return m_dTotalValue; }
        }


        /// <summary>
        /// Returns the total number of transactions added.
        /// </summary>
        public int TotalCount
        {
            get { return m_nTotalCount; }
        }


        /// <summary>
        /// Returns the sum of all account numbers.
        /// </summary>
        public long AcctNoSum
        {
            get { return m_nAcctNoSum; }
        }


        /// <summary>
        /// Returns the sum of all bank codes.
        /// </summary>
        public long BankCodeSum
        {
            get { return m_nBankCodeSum; }
        }


        /// <summary>
        /// Resets all totals and the transaction count.
        /// </summary>
        protected void ResetCount()
        {
            // Clears all four totals together so the sums and the count always describe the same
            // set of transactions.
            m_dTotalValue = 0;
            m_nAcctNoSum = 0;
            m_nBankCodeSum = 0;
            m_nTotalCount = 0;
        }


        /// <summary>
        /// Adds a transaction to the totals.
        /// </summary>
        /// <param name="dValue">Transaction value.</param>
        /// <param name="nAcctNo">Account number.</param>
        /// <param name="nBankCode">Bank code.</param>
        protected void AddCount(decimal dValue, long nAcctNo, long nBankCode)
        {
            m_dTotalValue += dValue;
            // Account numbers and bank codes are summed as plain numbers, e.g. 1234 and 5678 give
            // 6912; the long sums do not check for overflow.
            m_nAcctNoSum += nAcctNo;
            m_nBankCodeSum += nBankCode;
            // The count goes up by one per call, whatever the value, including zero or negative
            // values.
            m_nTotalCount++;
        }


        /// <summary>
        /// Constructor.
        /// </summary>
        public FinDtaBase()
        {
        }
    }
}
