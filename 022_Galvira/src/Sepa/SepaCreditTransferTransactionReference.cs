/*
 * Bundles a payment initiation, a payment information block, a transaction information entry and
 * three integer positions into one object that exposes them through getters only, so its values
 * are fixed once the constructor has run.
 */
#pragma warning disable 1591 // Missing XML doc comments


namespace Galvira.Sepa
{
	public class SepaCreditTransferTransactionReference
	{
        private SepaCreditTransferPaymentInitiation m_aPain;
		private SepaCreditTransferPaymentInformation m_aPmtInf;
		private SepaCreditTransferTransactionInformation m_aTxnInf;
		/// <summary>
		/// These three indices are stored as given; nothing here checks their range or that they
		/// agree with the referenced objects.
		/// </summary>
		private int m_nPmtInfIndex;
		private int m_nTxnInfIndex;
		private int m_nTxnIndex;

        public SepaCreditTransferPaymentInitiation PaymentInitiation { get { return m_aPain; } }
        public SepaCreditTransferPaymentInformation PaymentInformation { get { return m_aPmtInf; } }
		public int PaymentInformationIndex { get { return m_nPmtInfIndex; } }
		public SepaCreditTransferTransactionInformation TransactionInformation { get { return m_aTxnInf; } }
		public int TransactionInformationIndex { get { return m_nTxnInfIndex; } }
		public int TransactionIndex { get { return m_nTxnIndex; } }

        /// <summary>
        /// Internal, so only code in this assembly can create references; each argument, null
        /// included, is stored unchanged.
        /// </summary>
        internal SepaCreditTransferTransactionReference(
			SepaCreditTransferPaymentInitiation aPain,
			SepaCreditTransferPaymentInformation aPmtInf,
			SepaCreditTransferTransactionInformation aTxnInf,
			int nPmtInfIndex,
			int nTxnInfIndex,
			int nTxnIndex)
		{
            m_aPain = aPain;
            m_aPmtInf = aPmtInf;
			m_aTxnInf = aTxnInf;
			m_nPmtInfIndex = nPmtInfIndex;
			m_nTxnInfIndex = nTxnInfIndex;
			m_nTxnIndex = nTxnIndex;
        }

	}
}
