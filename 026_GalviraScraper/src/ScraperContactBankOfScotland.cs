/*
 * Describes a bank contact supporting balance and statements, preset with a product name, login
 * address and bank code, with no persisted fields of its own.
 */
using System.Runtime.Serialization.Json;
using Galvira.Json;

namespace Galvira.Scraper
{
    public class ScraperContactBankOfScotland : ScraperContact
    {
        public ScraperContactBankOfScotland() : base(
            ScraperBankOfScotland.NAME,
            ScraperAccountServiceTypes.Bank,
            ScraperAuthentication.UserPassword,
            ScraperCapabilities.ImplementsBalance | ScraperCapabilities.ImplementsStatement)
        {
            this.ProductName = ScraperBankOfScotland.PRODUCTNAME;
            this.LoginURL = "https://banking.bankofscotland.de/";
            this.BankCode = "50220500";
        }

        public override JsonObject Profile
        {
            get
            {
                // A fresh object is built on every read, so a caller can change it without
                // affecting later reads.
                var js = new JsonObject()
                {
                    ["UserIDLabel"] = Txt.Get("ScraperContactBankOfScotland_UserIDLabel"),
                    ["PasswordLabel"] = Txt.Get("ScraperContactBankOfScotland_PasswordLabel"),
                };
                return js;
            }
        }

        public override ScraperSession OnCreateSession()
        {
            // Returns a new session for CreateSession to link to this contact.
            return new ScraperSessionBankOfScotland();
        }
    }
}
