namespace Galvira.Swift.SecuritiesMarkets
{
    /// <summary>
    /// A Securities block container for the additional details about the parties to the 
    /// settlement transaction, if any, beyond the issuer and account owner which are mandatory.
    /// </summary>
    public class SecuritiesConfirmationParty : SecuritiesBlock
    {
        public const string BLOCKNAME = "CONFPRTY"; 

        /// <summary>
        /// Only the investor party is mandatory (see the constructor); the accounts and the
        /// narrative are written only when set.
        /// </summary>
        private SecuritiesPartyField m_aInvestorParty = new SecuritiesPartyField("95a", "INVE");
        private SecuritiesAccountField m_aSafekeepingAccount = new SecuritiesAccountField("97A", "SAFE");
        private SecuritiesAccountField m_aCashAccount = new SecuritiesAccountField("97A", "CASH");
        private SecuritiesNarrativeField m_aDeclarationDetailsNarrative = new SecuritiesNarrativeField("70E", "DECL");

        /// <summary>
        /// Instantiates a new SecuritiesConfirmationParty.
        /// </summary>
        public SecuritiesConfirmationParty()
            : base(BLOCKNAME)
        {
            // The AddField order sets the field order within CONFPRTY.
            this.AddField(m_aInvestorParty, true);
            this.AddField(m_aSafekeepingAccount, false);
            this.AddField(m_aCashAccount, false);
            this.AddField(m_aDeclarationDetailsNarrative, false);
        }

        /// <summary>
        /// Gets the Confirmation Party for the investor.
        /// </summary>
        public SecuritiesPartyField InvestorParty
        {
            get { return m_aInvestorParty; }
        }

        /// <summary>
        /// Gets the Safekeeping Account for the investor.
        /// </summary>
        public SecuritiesAccountField SafekeepingAccount
        {
            get { return m_aSafekeepingAccount; }
        }

        /// <summary>
        /// Gets the Cash Account for the investor.
        /// </summary>
        public SecuritiesAccountField CashAccount
        {
            get { return m_aCashAccount; }
        }

        /// <summary>
        /// Gets the declaration details.
        /// </summary>
        public SecuritiesNarrativeField DeclarationDetailsNarrative
        {
            get { return m_aDeclarationDetailsNarrative; }
        }
    }
}
