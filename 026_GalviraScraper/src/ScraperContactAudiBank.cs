/*
 * Describes a bank contact preset with a product name, login address and bank code, whose
 * capabilities add decoupled login polling to balance, statement and document support.
 */
using System.Runtime.Serialization.Json;
using Galvira.Json;

namespace Galvira.Scraper
{
    public class ScraperContactAudiBank : ScraperContact
    {
        public ScraperContactAudiBank() : base(
            ScraperAudiBank.SCRAPERNAME,
            ScraperAccountServiceTypes.Bank,
            ScraperAuthentication.UserPassword,
            ScraperCapabilities.ImplementsBalance | ScraperCapabilities.ImplementsStatement | ScraperCapabilities.ImplementsDocuments | ScraperCapabilities.SupportsLoginDecoupledPolling)
        {
            this.ProductName = ScraperAudiBank.DISPLAYNAME;
            this.LoginURL = "https://banking.vwfs.de/";
            // With no OnLoad or OnSave override, only the base fields are persisted.
            this.BankCode = "27020001";
        }

        public override JsonObject Profile
        {
            get
            {
                var js = new JsonObject()
                {
                    ["UserIDLabel"] = Txt.Get("ScraperContactAudiBank_UserIDLabel"),
                    ["PasswordLabel"] = Txt.Get("ScraperContactAudiBank_PasswordLabel"),
                };
                return js;
            }
        }

        public override ScraperSession OnCreateSession()
        {
            // Sessions for this contact are ScraperSessionVWBank instances, which CreateSession
            // links back to this contact.
            return new ScraperSessionVWBank();
        }
    }
}
