/*
 * Describes a bank contact whose defaults come from the constants of ScraperBBVA, so the product
 * name, login address and German bank code match what that scraper registers. It persists three
 * extra strings, a device id, a token and a user id, under keys named after their fields, and each
 * of their setters marks the contact dirty only when the value changes.
 */
using System.Runtime.Serialization.Json;
using Galvira.Json;

namespace Galvira.Scraper
{
    public class ScraperContactBBVA : ScraperContact
    {
        #region Constructor

        public ScraperContactBBVA() : base(
            ScraperBBVA.NAME,
            ScraperAccountServiceTypes.Bank,
            ScraperAuthentication.UserPassword,
            ScraperCapabilities.ImplementsBalance | ScraperCapabilities.ImplementsStatement
            )
        {
            this.ProductName = ScraperBBVA.PRODUCTNAME;
            this.LoginURL = ScraperBBVA.INTERNET_LOGIN;
            // ScraperBBVA.OnCreateScraperContact assigns BankCode again after construction,
            // replacing this default with the IBAN's bank code or the account's German bank code.
            this.BankCode = ScraperBBVA.BANKCODE_DE;
        }

        #endregion

        public override JsonObject Profile
        {
            get
            {
                JsonObject js = new JsonObject()
                {
                    ["UserIDLabel"] = Txt.Get("ScraperContactBBVA_UserIDLabel"),
                    ["PasswordLabel"] = Txt.Get("ScraperContactBBVA_PasswordLabel"),
                };
                return js;
            }
        }

        #region Private

        private string m_sDeviceID;

        private string m_sTSecToken;

        private string m_sUserID;
        #endregion

        #region Implementation of IJsonSerializable

        /// <summary>
        /// Load this object from a JSON representation. Or inialize a new, default object.
        /// </summary>
        /// <param name="js">the JSON representation of the object</param>
        public override void  OnLoad(JsonObject js)
        {
            // These keys match the field names and must stay in step with OnSave, or stored values
            // will not be found on the next load.
            m_sDeviceID = js.GetIfNotEmpty("m_sDeviceID");
            m_sTSecToken = js.GetIfNotEmpty("m_sTSecToken");
            m_sUserID = js.GetIfNotEmpty("m_sUserID");
        }

        /// <summary>
        /// Saves the object into a JSON representation.
        /// </summary>
        /// <returns>The JSON representation of the object</returns>
        public override void OnSave(JsonObject js)
        {
            js.SetIfNotEmpty("m_sDeviceID", m_sDeviceID);
            js.SetIfNotEmpty("m_sTSecToken", m_sTSecToken);
            js.SetIfNotEmpty("m_sUserID", m_sUserID);
        }
        #endregion
        #region Public methods
        public string DeviceID
        {
            get { return m_sDeviceID; }
            set
            {
                // An identical value returns early, so IsDirty changes only on a real change.
                if (value == m_sDeviceID) return;
                m_sDeviceID = value;
                this.SetDirty();
            }
        }
        public string TSecToken
        {
            get { return m_sTSecToken; }
            set
            {
                if (value == m_sTSecToken) return;
                m_sTSecToken = value;
                this.SetDirty();
            }
        }
        public string UserID
        {
            get { return m_sUserID; }
            set
            {
                // Same early-return rule as DeviceID and TSecToken.
                if (value == m_sUserID) return;
                m_sUserID = value;
                this.SetDirty();
            }
        }

        public override ScraperSession OnCreateSession()
        {
            // Returns a new ScraperSessionBBVA on each call; CreateSession links it to this
            // contact.
            return new ScraperSessionBBVA();
        }

        #endregion
    }
}
