/*
 * Describes a bank contact that reports balances only, preset with a product name, login address
 * and a three-digit bank code, and storing no fields beyond those of the base.
 */
using System.Runtime.Serialization.Json;
using Galvira.Json;

namespace Galvira.Scraper
{
    public class ScraperContactAdvanziaTagesgeld : ScraperContact
    {
        public ScraperContactAdvanziaTagesgeld() : base(
            ScraperAdvanziaTagesgeld.NAME,
            ScraperAccountServiceTypes.Bank,
            ScraperAuthentication.UserPassword,
            ScraperCapabilities.ImplementsBalance
            )
        {
            // Having no OnLoad or OnSave override, this contact persists only the base product
            // name, bank code and login address.
            this.ProductName = ScraperAdvanziaTagesgeld.PRODUCTNAME;
            this.LoginURL = "https://mein.advanziakonto.com/";
            this.BankCode = "344";
        }

        public override JsonObject Profile
        {
            get
            {
                var js = new JsonObject()
                {
                    ["UserIDLabel"] = Txt.Get("ScraperContactAdvanziaTagesgeld_UserIDLabel"),
                    ["PasswordLabel"] = Txt.Get("ScraperContactAdvanziaTagesgeld_PasswordLabel"),
                };
                return js;
            }
        }

        public override ScraperSession OnCreateSession()
        {
            return new ScraperSessionAdvanziaTagesgeld();
        }
    }
}
