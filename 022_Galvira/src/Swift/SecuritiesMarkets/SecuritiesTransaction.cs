using Galvira.Swift;

namespace Galvira.Swift.SecuritiesMarkets
{
    /// <summary>
    /// Represents a Securities Transaction (TRAN).
    /// </summary>
    public class SecuritiesTransaction : SecuritiesBlock
    {
        /// <summary>
        /// The constant name for this Block.
        /// </summary>
        public const string BLOCKNAME = "TRAN";

        /// <summary>
        /// Initializes a new instance of the SecuritiesTransaction class.
        /// </summary>
        public SecuritiesTransaction() : base(BLOCKNAME)
        {
            // Linkages are mandatory, so a transaction is invalid without them; details are
            // optional.
            AddBlock(m_aLinkages, true);
            AddBlock(m_aTransactionDetails, false);
        }

        /// <summary>
        /// Returns the Linkages (LINK).
        /// </summary>
        public SecuritiesLinkages Linkages
        {
            get
            {
                return m_aLinkages;
            }
        }

        /// <summary>
        /// Returns the Transaction Details (TRANSDET).
        /// </summary>
        public SecuritiesTransactionDetails TransactionDetails
        {
            get
            {
                return m_aTransactionDetails;
            }
        }


        #region Private objects

        // =========================== PRIVATE ===========================

        private SecuritiesLinkages m_aLinkages = new SecuritiesLinkages();
        private SecuritiesTransactionDetails m_aTransactionDetails = new SecuritiesTransactionDetails();

        #endregion Private objects
    }
}
