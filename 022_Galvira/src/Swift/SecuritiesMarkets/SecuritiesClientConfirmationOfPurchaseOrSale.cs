namespace Galvira.Swift.SecuritiesMarkets
{
    /// <summary>
    /// Securities - SWIFT message type 515 - Client Confirmation Of Purchase Or Sale (CLAS) - 
    /// from investor to custodian to communicate all the details of the securities 
    /// component of a transaction that has been executed or traded, usually in response 
    /// to a trade advice.
    /// </summary>
    public class SecuritiesClientConfirmationOfPurchaseOrSale : SecuritiesMessage
    {
        private SecuritiesConfirmationGeneralBlock m_aGeneral;
        private SecuritiesPartialFills m_vPartialFills;
        private SecuritiesOrderDetails m_aConfirmationDetails;
        private SecuritiesSettlementDetails m_aSettlementDetails;

        /// <summary>
        /// Instantiates a new SecuritiesClientConfirmationOfPurchaseOrSale.
        /// </summary>
        public SecuritiesClientConfirmationOfPurchaseOrSale()
            : base(515)
        {
            m_aGeneral = new SecuritiesConfirmationGeneralBlock();
            m_vPartialFills = new SecuritiesPartialFills();
            m_aConfirmationDetails = new SecuritiesOrderDetails("CONFDET");
            m_aSettlementDetails = new SecuritiesSettlementDetails();

            // The registration order here is the order the message blocks are written and expected
            // in.
            this.AddBlock(m_aGeneral, true);
            // Partial fills may repeat any number of times, zero included, between the general
            // block and the confirmation details.
            this.AddRepetitiveBlock(m_vPartialFills, false);
            this.AddBlock(m_aConfirmationDetails, true);
            this.AddBlock(m_aSettlementDetails, false);
        }


        /// <summary>
        /// Gets the Confirmation General Block.
        /// </summary>
        public SecuritiesConfirmationGeneralBlock General
        {
            get { return m_aGeneral; }
        }

        /// <summary>
        /// Gets the repetitive Partial Fills block.
        /// </summary>
        public SecuritiesPartialFills PartialFills
        {
            get { return m_vPartialFills; }
        }

        /// <summary>
        /// Gets the Confirmation Details block.
        /// </summary>
        public SecuritiesOrderDetails ConfirmationDetails
        {
            get { return m_aConfirmationDetails; }
        }

        /// <summary>
        /// Gets the Settlement Details block.
        /// </summary>
        public SecuritiesSettlementDetails SettlementDetails
        {
            get { return m_aSettlementDetails; }
        }
    }
}
