namespace Galvira.Swift.SecuritiesMarkets
{
    /// <summary>
    /// A Securities block container for additional characteristics of the security.
    /// </summary>
    public class SecuritiesFinancialInstrumentAttributes : SecuritiesBlock
    {
        public const string BLOCKNAME = "FIA";

        private SecuritiesCurrencyField m_aDenominationCurrency = new SecuritiesCurrencyField("11A", "DENO");
        
        /// <summary>
        /// Instantiates a new SecuritiesFinancialInstrumentAttributes.
        /// </summary>
        public SecuritiesFinancialInstrumentAttributes()
            : base(BLOCKNAME)
        {
            // Optional: the block writes nothing for this field while no currency is set.
            this.AddField(m_aDenominationCurrency, false);
        }

        /// <summary>
        /// Get or set the security denomination ISO 4217 currency code.
        /// </summary> 
        public string DenominationCurrencyCode
        {
            // The property forwards to the field, so the setter's ISO 4217 check still applies.
            get { return m_aDenominationCurrency.CurrencyCode; }
            set { m_aDenominationCurrency.CurrencyCode = value; }
        }
    }
}
