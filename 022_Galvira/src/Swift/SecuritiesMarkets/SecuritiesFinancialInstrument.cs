/*
 * Abstract named block FIN that owns a security field, a price field, its source and its quotation
 * date field, and exposes each through a read-only property.
 */
namespace Galvira.Swift.SecuritiesMarkets
{
    /// <summary>
    /// Securities - Financial Instrument (FIN) - 
    /// base class used to describe the security covered by the confirmation.
    /// </summary>
    public abstract class SecuritiesFinancialInstrument : SecuritiesBlock
    {
        public const string BLOCKNAME = "FIN";

        /// <summary>
        /// None of these fields is registered through AddField here, unlike the constructors of the
        /// other blocks.
        /// </summary>
        private SecuritiesSecurityField m_aSecurity = new SecuritiesSecurityField();
        /// <summary>
        /// The price field has no qualifier provision, so Qualifier must be set before generating.
        /// GenerateField throws CannotGenerate while it is null.
        /// </summary>
        private SecuritiesPriceField m_aPrice = new SecuritiesPriceField("90a", null);
        private SecuritiesPlaceField m_aSourceOfPrice = new SecuritiesPlaceField("94B", "PRIC");
        private SecuritiesDateTimeField m_aPriceQuotationDate = new SecuritiesDateTimeField("98a", "PRIC");


        /// <summary>
        /// Instantiates a new SecuritiesFinancialInstrument.
        /// </summary>
        public SecuritiesFinancialInstrument()
            : base(BLOCKNAME)
        {
        }
        
        public SecuritiesSecurityField Security
        {
            get { return m_aSecurity; }
        }

        public SecuritiesPriceField Price
        {
            get { return m_aPrice; }
        }

        public SecuritiesPlaceField SourceOfPrice
        {
            get { return m_aSourceOfPrice; }
        }

        public SecuritiesDateTimeField PriceQuotationDate
        {
            get { return m_aPriceQuotationDate; }
        }
    }
}
