/*
 * Registers one generic bank-account product under a fixed German country and bank code, and hands
 * out contacts that carry their own defaults.
 */
using System.Runtime.Serialization.Json;
using Galvira.Json;
using Galvira.Sepa;

namespace Galvira.Scraper
{
public class ScraperBMWBank2025 : Scraper
    {
        internal static readonly string SCRAPERNAME = Txt.Get("ScraperBMWBank2025_ScraperName");
        internal static readonly string PRODUCTNAME_GENERIC = Txt.Get("ScraperBMWBank2025_ProductNameGeneric");
        internal static readonly string PRODUCTNAME_TAGESGELD = Txt.Get("ScraperBMWBank2025_ProductNameTagesgeld");

        internal const string LOGINURL = "https://ebanking.bmwbank.de/";
        internal const string COUNTRYCODE = "DE";
        internal const string BANKCODE = "70220300";

        public ScraperBMWBank2025() : base(SCRAPERNAME, SCRAPERPRIORITY_NORMAL)
        {
            AddBankAccountProduct(PRODUCTNAME_GENERIC, "BMW", LOGINURL, COUNTRYCODE, BANKCODE);
        }

        public override IScraperContact OnCreateScraperContact(SepaAccount aAcct)
        {
            // The account is not read; the new contact sets its product name, bank code and login
            // address in its own constructor.
            return new ScraperContactBMWBank2025();
        }
    }
}
