/*
 * Describes a credit-card contact preset with a product name and login address, and persists one
 * extra value, a domain string, under the key m_sDomain next to the base keys.
 */
using System.Runtime.Serialization.Json;
using Galvira.Json;

namespace Galvira.Scraper
{
    public class ScraperContactAdvanzia : ScraperContact
    {
        private string m_sDomain;

        public ScraperContactAdvanzia()
            : base
            (
                ScraperAdvanzia.NAME,
                ScraperAccountServiceTypes.CreditCard,
                ScraperAuthentication.UserPassword,
                ScraperCapabilities.ImplementsBalance | ScraperCapabilities.ImplementsStatement | ScraperCapabilities.ImplementsDocuments
            )
        {
            // No bank code is set here, so BankCode stays null until it is loaded or assigned.
            this.ProductName = ScraperAdvanzia.PRODUCTNAME;
            this.LoginURL = "https://mein.gebuhrenfrei.com/";
        }

        public override void OnLoad(JsonObject js)
        {
            m_sDomain = js.GetIfNotEmpty("m_sDomain");
        }

        public override void OnSave(JsonObject js)
        {
            js.SetIfNotEmpty("m_sDomain", m_sDomain);
        }

        public override JsonObject Profile
        {
            get
            {
                // A fresh object is built on each read, holding the user-id and password labels
                // looked up by key.
                var js = new JsonObject()
                {
                    ["UserIDLabel"] = Txt.Get("ScraperContactAdvanzia_UserIDLabel"),
                    ["PasswordLabel"] = Txt.Get("ScraperContactAdvanzia_PasswordLabel"),
                };
                return js;
            }
        }

        public string Domain
        {
            get { return m_sDomain; }
            set
            {
                // As with the base setters, an unchanged value returns early and leaves IsDirty as
                // it is.
                if (value == m_sDomain) return;
                m_sDomain = value;
                this.SetDirty();
            }
        }

        public override ScraperSession OnCreateSession()
        {
            return new ScraperSessionAdvanzia();
        }
    }
}
