/*
 * Describes a bank contact supporting balance, statements and documents, preset with a product
 * name, login address and bank code, with nothing persisted beyond the base fields.
 */
using System.Runtime.Serialization.Json;
using Galvira.Json;

namespace Galvira.Scraper
{
    public class ScraperContactBarclaysTagesgeld : ScraperContact
    {
        public ScraperContactBarclaysTagesgeld() : base(
            ScraperBarclaysTagesgeld.NAME,
            ScraperAccountServiceTypes.Bank,
            ScraperAuthentication.UserPassword,
            ScraperCapabilities.ImplementsBalance | ScraperCapabilities.ImplementsStatement | ScraperCapabilities.ImplementsDocuments)
        {
            this.ProductName = ScraperBarclaysTagesgeld.PRODUCTNAME;
            this.LoginURL = "https://tagesgeld.easybank.de/";
            // Without OnLoad or OnSave overrides, Save writes only the product name, bank code and
            // login address.
            this.BankCode = "20130600";
        }

        public override JsonObject Profile
        {
            get
            {
                var js = new JsonObject()
                {
                    ["UserIDLabel"] = Txt.Get("ScraperContactBarclaysTagesgeld_UserIDLabel"),
                    ["PasswordLabel"] = Txt.Get("ScraperContactBarclaysTagesgeld_PasswordLabel"),
                };
                return js;
            }
        }

        public override ScraperSession OnCreateSession()
        {
            // Each call creates a new session, which CreateSession then links back to this
            // contact.
            return new ScraperSessionBarclaysTagesgeld();
        }
    }
}
