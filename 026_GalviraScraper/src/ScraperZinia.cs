/*
 * Sets up a scraper with a single credit card product, tied to ISSUERCODE_434719 and LOGINURL. It
 * also creates a contact object for a given account, whose bank code falls back to this class's
 * BANKCODE.
 */
using System.Net.Http;
using System.Web;
using Galvira.Json;
using Galvira.Interweb;
using Galvira.Sepa;

namespace Galvira.Scraper
{
    /// <summary>
    /// Scraper for Amazon acceptance domiciled in BLZ 50034200 (Zinia).
    /// </summary>
    internal class ScraperZinia : Scraper
    {
        internal static readonly string SCRAPERNAME = Txt.Get("ScraperZinia_ScraperName");
        internal static readonly string PRODUCTNAME = Txt.Get("ScraperZinia_ProductName_Default");

        const string ISSUERCODE_434719 = "434719"; // ISSUERCODE for Amazon Visa

        internal const string COUNTRYCODE = "DE";
        internal const string BANKCODE = "50034200";
        internal const string BIC = "OPENDEFFXXX";
        internal const string LOGINURL = "https://kunden.openbankpay.com/amazon/login";

        public ScraperZinia()
              : base(SCRAPERNAME, SCRAPERPRIORITY_NORMAL)
        {
            this.AddCreditCardProduct(Txt.Get("ScraperZinia_ProductName_AmazonVisa"),
                                      "Amazon",
                                      LOGINURL,
                                      ISSUERCODE_434719);
        }

        /// <summary>
        /// BankCode is the account's GermanBankCode, or BANKCODE when that property is null. An
        /// empty string is kept as it is, because ?? replaces only null.
        /// </summary>
        public override IScraperContact OnCreateScraperContact(SepaAccount aAcct)
        {
            return new ScraperContactZinia()
            {
                BankCode = aAcct.GermanBankCode ?? BANKCODE
            };
        }
    }
}
