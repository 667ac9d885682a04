/*
 * Describes a bank contact with balance, statement, document and decoupled login polling support,
 * preset with a product name, a four-digit bank code and a login address, and storing nothing
 * beyond the base fields.
 */
using System.Runtime.Serialization.Json;
using Galvira.Json;

namespace Galvira.Scraper
{
	public class ScraperContactBankNorwegian : ScraperContact
    {
        public ScraperContactBankNorwegian() : base(
            ScraperBankNorwegian.SCRAPERNAME,
            ScraperAccountServiceTypes.Bank,
            ScraperAuthentication.UserPassword,
            ScraperCapabilities.ImplementsBalance | ScraperCapabilities.ImplementsStatement | ScraperCapabilities.ImplementsDocuments | ScraperCapabilities.SupportsLoginDecoupledPolling)
        {
            this.ProductName = ScraperBankNorwegian.PRODUCTNAME;

            this.BankCode = "9357";
            this.LoginURL = "https://www.banknorwegian.de/login/";
        }

        public override JsonObject Profile
        {
            get
            {
                // Besides the user-id and password labels, this profile adds an advice text under
                // the key AdviceText, also looked up by key.
                var js = new JsonObject()
                {
                    ["UserIDLabel"] = Txt.Get("ScraperContactBankNorwegian_UserIDLabel"),
                    ["PasswordLabel"] = Txt.Get("ScraperContactBankNorwegian_PasswordLabel"),
                    ["AdviceText"] = Txt.Get("ScraperContactBankNorwegian_AdviceText"),
                };
                return js;
            }
        }

        public override ScraperSession OnCreateSession()
        {
            // Each call returns a new session, which CreateSession links back to this contact.
            return new ScraperSessionBankNorwegian();
        }
    }
}
