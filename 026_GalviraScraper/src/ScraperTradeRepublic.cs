/*
 * Registers the same product name twice with the base Scraper, once for each country code and bank
 * code pair, so accounts from either country reach this scraper. The contact it creates carries
 * the account's IBAN string.
 */
using Galvira.Sepa;

namespace Galvira.Scraper
{
    public class ScraperTradeRepublic : Scraper
    {
        internal static readonly string SCRAPERNAME           = Txt.Get("ScraperTradeRepublic_ScraperName");
        internal static readonly string PRODUCTNAME_GENERIC   = Txt.Get("ScraperTradeRepublic_ProductNameGeneric");

        internal const string LOGINURL          = "https://api.traderepublic.com/api/v1/";

        internal const string COUNTRYCODE       = "DE";
        internal const string BANKCODE          = "10012345";

        internal const string COUNTRYCODE_AT    = "AT";
        internal const string BANKCODE_AT       = "19001";
        
        internal const string BIC_AT            = "TRBKATW2XXX";

        //--------------------------------------- ScraperTradeRepublic --------------------------------------

        /// <summary>
        /// Constructor
        /// </summary>
        public ScraperTradeRepublic() : base(SCRAPERNAME, SCRAPERPRIORITY_NORMAL)
        {
            // The two registrations differ only in country code and bank code.
            AddBankAccountProduct(PRODUCTNAME_GENERIC, "TradeRepublic", LOGINURL, COUNTRYCODE, new string[] { BANKCODE });
            AddBankAccountProduct(PRODUCTNAME_GENERIC, "TradeRepublic", LOGINURL, COUNTRYCODE_AT, new string[] { BANKCODE_AT });
        }

        //--------------------------------------- Scraper --------------------------------------

        public override IScraperContact OnCreateScraperContact(SepaAccount aAcct)
        {
            ScraperContactTradeRepublic contact = new ScraperContactTradeRepublic();
            // Only the IBAN text is copied to the contact; nothing else from the account is passed
            // on.
            contact.IBAN = aAcct.IBAN.IBAN;
            return contact;
        }
    }

}
