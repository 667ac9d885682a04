/*
 * Registers the same product twice, once with a Dutch and once with a German country and bank
 * code, both with one login address, and creates default contacts.
 */
using System.Runtime.Serialization.Json;
using Galvira.Json;
using Galvira.Sepa;

namespace Galvira.Scraper
{
    public class ScraperBunq : Scraper
    {
        internal static readonly string SCRAPERNAME = Txt.Get("ScraperBunq_ScraperName");
        internal static readonly string PRODUCTNAME = Txt.Get("ScraperBunq_ProductName");
        internal static readonly string SANDBOXNAME = Txt.Get("ScraperBunq_SandboxName");

        internal const string LOGINURL = "https://web.bunq.com/";
        internal const string COUNTRYCODE_NL = "NL";
        internal const string BANKCODE_NL = "BUNQ";
        internal const string BIC_NL = "BUNQNL2A";

        internal const string COUNTRYCODE_DE = "DE";
        internal const string BANKCODE_DE = "37019000";
        internal const string BIC_DE = "BUNQDE82";

        public ScraperBunq() : base(SCRAPERNAME, SCRAPERPRIORITY_NORMAL)
        {
            // The two calls differ only in country and bank code, so one product name and login
            // address are registered for both countries.
            AddBankAccountProduct(PRODUCTNAME, "Bunq", LOGINURL, COUNTRYCODE_NL, BANKCODE_NL);
            AddBankAccountProduct(PRODUCTNAME, "Bunq", LOGINURL, COUNTRYCODE_DE, BANKCODE_DE);
        }

        public override IScraperContact OnCreateScraperContact(SepaAccount aAcct)
        {
            // Returns a new contact without reading the account.
            return new ScraperContactBunq();
        }
    }
}
