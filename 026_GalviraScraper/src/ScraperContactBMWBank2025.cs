/*
 * Describes a bank contact with balance, statement and decoupled login polling support, preset
 * with the generic product name and the same bank code and login address that ScraperBMWBank2025
 * registers.
 */
using System.Runtime.Serialization.Json;
using Galvira.Json;

namespace Galvira.Scraper
{
    public class ScraperContactBMWBank2025 : ScraperContact
    {
        public ScraperContactBMWBank2025() : base(
            ScraperBMWBank2025.SCRAPERNAME,
            ScraperAccountServiceTypes.Bank,
            ScraperAuthentication.UserPassword,
            ScraperCapabilities.ImplementsBalance | ScraperCapabilities.ImplementsStatement | ScraperCapabilities.SupportsLoginDecoupledPolling)
        {
            this.ProductName = ScraperBMWBank2025.PRODUCTNAME_GENERIC;

            // These literals equal ScraperBMWBank2025.BANKCODE and LOGINURL; the scraper passes no
            // values when it creates this contact, so these are the only source of both.
            this.BankCode = "70220300";
            this.LoginURL = "https://ebanking.bmwbank.de/";
        }

        public override JsonObject Profile
        {
            get
            {
                var js = new JsonObject()
                {
                    ["UserIDLabel"] = Txt.Get("ScraperContactBMWBank2025_UserIDLabel"),
                    ["PasswordLabel"] = Txt.Get("ScraperContactBMWBank2025_PasswordLabel"),
                };
                return js;
            }
        }

        public override ScraperSession OnCreateSession()
        {
            return new ScraperSessionBMWBank2025();
        }
    }
}
