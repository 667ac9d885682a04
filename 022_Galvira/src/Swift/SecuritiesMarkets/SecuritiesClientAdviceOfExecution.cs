namespace Galvira.Swift.SecuritiesMarkets
{
    /// <summary>
    /// Securities - SWIFT message type 513 - Client Advice Of Execution (CLAQ) - 
    /// from investor to custodian to communicate the details of the securities 
    /// component of a securities settlement transaction that is pending settlement.
    /// </summary>
    public class SecuritiesClientAdviceOfExecution : SecuritiesMessage
    {
        private SecuritiesConfirmationGeneralBlock m_aGeneral;
        private SecuritiesRecapDetails m_aRecapDetails;
        private SecuritiesOrderDetails m_aOrderDetails;

        /// <summary>
        /// Instantiates a new SecuritiesClientAdviceOfExecution.
        /// </summary>
        public SecuritiesClientAdviceOfExecution()
            :base(513)
        {
            m_aGeneral = new SecuritiesConfirmationGeneralBlock();
            m_aRecapDetails = new SecuritiesRecapDetails();
            // The same order-details type is reused with a different block name ("ORDRDET" here,
            // "CONFDET" in message type 515).
            m_aOrderDetails = new SecuritiesOrderDetails("ORDRDET");

            // The order of AddBlock calls sets the block order in the message; the second argument
            // marks the block as mandatory.
            this.AddBlock(m_aGeneral, true);
            this.AddBlock(m_aRecapDetails, false);
            this.AddBlock(m_aOrderDetails, true);
        }


        /// <summary>
        /// Gets the Confirmation General Block.
        /// </summary>
        public SecuritiesConfirmationGeneralBlock General
        {
            get { return m_aGeneral; }
        }

        /// <summary>
        /// Gets the Recap Details block.
        /// </summary>
        public SecuritiesRecapDetails RecapDetails
        {
            get { return m_aRecapDetails; }
        }

        /// <summary>
        /// Gets the Order Details block.
        /// </summary>
        public SecuritiesOrderDetails OrderDetails
        {
            get { return m_aOrderDetails; }
        }
    }
}
