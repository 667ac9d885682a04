/*
 * Registers a scraper for one bank that logs in with user ID and password. Its constructor adds a
 * single bank-account product with login URL, country code and bank code, and each call to
 * OnCreateScraperContact returns a new contact. The contact repeats those values, declares balance
 * and statement support, supplies localized field labels and creates the bank's sessions.
 */
using Galvira.Interweb;
using Galvira.Json;
using Galvira.Sepa;

namespace Galvira.Scraper
{
    public class ScraperBMWBank : Scraper
    {
        /// <summary>
        /// Looked up once, when the type is initialized, and shared with the contact class so both
        /// report the same name.
        /// </summary>
        internal static readonly string SCRAPERNAME = Txt.Get("ScraperBMWBank_ScraperName");
        internal static readonly string PRODUCTNAME_GENERIC = Txt.Get("ScraperBMWBank_ProductNameGeneric");
        internal static readonly string PRODUCTNAME_TAGESGELD = Txt.Get("ScraperBMWBank_ProductNameTagesgeld");

        internal const string LOGINURL = "https://banking.bmwbank.de/";
        internal const string COUNTRYCODE = "DE";
        internal const string BANKCODE = "70220300";

        public ScraperBMWBank()
            : base(SCRAPERNAME,
                           100)
        {
            AddBankAccountProduct(PRODUCTNAME_GENERIC, "BMW", LOGINURL, COUNTRYCODE, new string[] { BANKCODE });
        }

        public override IScraperContact OnCreateScraperContact(SepaAccount aAcct)
        {
            return new ScraperContactBMWBank();
        }
    }

    public class ScraperContactBMWBank : ScraperContact
    {
        public ScraperContactBMWBank()
            : base(ScraperBMWBank.SCRAPERNAME,
                ScraperAccountServiceTypes.Bank,
                ScraperAuthentication.UserPassword,
                ScraperCapabilities.ImplementsBalance
                | ScraperCapabilities.ImplementsStatement
                )
        {
            // Reuses the scraper's constants so the contact matches the product registered by
            // ScraperBMWBank.
            ProductName = ScraperBMWBank.PRODUCTNAME_GENERIC;
            BankCode = ScraperBMWBank.BANKCODE;
            LoginURL = ScraperBMWBank.LOGINURL;
        }

        public override JsonObject Profile
        {
            get
            {
                // A new object is built on every read, with the labels looked up at that time.
                return new JsonObject() {
                        ["UserIDLabel"] = Txt.Get("ScraperContactBMWBank_UserIDLabel"),
                        ["PasswordLabel"] = Txt.Get("ScraperContactBMWBank_PasswordLabel"),
                };
            }
        }

        public override ScraperSession OnCreateSession()
        {
            return new ScraperSessionBMWBank();
        }
    }
}
