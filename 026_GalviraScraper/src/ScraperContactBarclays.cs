/*
 * Describes a credit-card contact preset with a product name looked up by key, a login address and
 * a bank code, and persists a browser tracking token under the key m_sBrowserTrackingToken next to
 * the base keys.
 */
using System.Runtime.Serialization.Json;
using Galvira.Json;

namespace Galvira.Scraper
{
    public class ScraperContactBarclays : ScraperContact
    {
        // For ScraperBarclays;
        private string m_sBrowserTrackingToken;

        public ScraperContactBarclays() : base(
            ScraperBarclays.NAME,
            ScraperAccountServiceTypes.CreditCard,
            ScraperAuthentication.UserPassword,
            ScraperCapabilities.ImplementsBalance | ScraperCapabilities.ImplementsStatement | ScraperCapabilities.ImplementsDocuments)
        {
            // The product name comes from a text lookup here rather than from a constant on the
            // scraper class.
            this.ProductName = Txt.Get("ScraperContactBarclays_ProductName_NewVisa");
            this.LoginURL = "https://banking.easybank.de";
            this.BankCode = "99490638";
        }

        public override void OnLoad(JsonObject js)
        {
            // Read straight into the field; the base Load resets IsDirty after OnLoad returns, so
            // loading leaves the contact clean.
            m_sBrowserTrackingToken = js.GetIfNotEmpty("m_sBrowserTrackingToken");
        }

        public override void OnSave(JsonObject js)
        {
            js.SetIfNotEmpty("m_sBrowserTrackingToken", m_sBrowserTrackingToken);
        }

        public string BrowserTrackingToken
        {
            get { return m_sBrowserTrackingToken; }
            set {
                // An unchanged token returns early, so only a real change marks the contact dirty.
                if (value == m_sBrowserTrackingToken) return;
                m_sBrowserTrackingToken = value;
                this.SetDirty();
            }
        }

        public override JsonObject Profile
        {
            get
            {
                var js = new JsonObject()
                {
                    ["UserIDLabel"] = Txt.Get("ScraperContactBarclays_UserIDLabel"),
                    ["PasswordLabel"] = Txt.Get("ScraperContactBarclays_PasswordLabel"),
                };
                return js;
            }
        }

        public override ScraperSession OnCreateSession()
        {
            return new ScraperSessionBarclays();
        }
    }
}
