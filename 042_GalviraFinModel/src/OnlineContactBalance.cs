namespace Galvira.FinModel {
    //##################################################################################
    /// <summary>An OnlineContactBalance holds balance information for online contacts.
    /// </summary>
    public class OnlineContactBalance {
        private Swift.SwiftBalance m_aCurrentBalance;
        private Swift.SwiftAmt m_tOverdraftLimit;
        private Swift.SwiftAmt m_tAvailableFunds;

        /// <summary>Gets or sets the current balance of the OnlineContact Account.</summary>
        public Swift.SwiftBalance CurrentBalance {
            get { return m_aCurrentBalance; }
            set { m_aCurrentBalance = value; }
        }

        /// <summary>Gets or sets the overdraft limit of the Account.</summary>
        public Swift.SwiftAmt OverdraftLimit {
            get { return m_tOverdraftLimit; }
            set { m_tOverdraftLimit = value; }
        }

        /// <summary>Gets or sets the available funds of the Account.</summary>
        public Swift.SwiftAmt AvailableFunds {
            get { return m_tAvailableFunds; }
            set { m_tAvailableFunds = value; }
        }
    }
}
