/*
 * Describes a credit-card contact preset with a product name, login address and bank code, and
 * persists a device identifier under the key m_sDeviceID next to the base keys, exposed through
 * DeviceID.
 */
using System.Runtime.Serialization.Json;
using Galvira.Json;

namespace Galvira.Scraper
{
    public class ScraperContactAmEx : ScraperContact
    {
        private string m_sDeviceID;

        public ScraperContactAmEx() : base(
            ScraperAmEx.NAME,
            ScraperAccountServiceTypes.CreditCard,
            ScraperAuthentication.UserPassword,
            ScraperCapabilities.ImplementsBalance | ScraperCapabilities.ImplementsStatement | ScraperCapabilities.ImplementsDocuments)
        {
            this.ProductName = ScraperAmEx.PRODUCTNAME;
            this.LoginURL = "https://www.americanexpress.com/de-de/account/login";
            this.BankCode = "99375099";
        }

        public override void OnLoad(JsonObject js)
        {
            // The field is written directly; the base Load clears the dirty flag after this call
            // in any case.
            m_sDeviceID = js.GetIfNotEmpty("m_sDeviceID");
        }

        public override void OnSave(JsonObject js)
        {
            js.SetIfNotEmpty("m_sDeviceID", m_sDeviceID);
        }

        public override JsonObject Profile
        {
            get
            {
                var js = new JsonObject()
                {
                    ["UserIDLabel"] = Txt.Get("ScraperContactAmEx_UserIDLabel"),
                    ["PasswordLabel"] = Txt.Get("ScraperContactAmEx_PasswordLabel"),
                };
                return js;
            }
        }

        public string DeviceID
        {
            get { return m_sDeviceID; }
            set
            {
                // Skipping identical values keeps a repeated assignment from marking the contact
                // dirty.
                if (value == m_sDeviceID) 
                    return;
                
                m_sDeviceID = value;
                this.SetDirty();
            }
        }

        public override ScraperSession OnCreateSession()
        {
            // Each call makes a new session; the base CreateSession then links it to this contact.
            return new ScraperSessionAmEx();
        }
    }
}
