/*
 * Holds the shared state and persistence of a scraper contact: a scraper name, account type,
 * authentication kind and capability set fixed at construction, plus a product name, bank code and
 * login address that can change. The base setters mark the contact dirty on a real change, while
 * Load and Save both clear the flag, so IsDirty reports edits since the last load or save.
 * Subtypes add their own fields through OnLoad and OnSave, describe their input form through
 * Profile, and supply sessions through OnCreateSession, which CreateSession wraps.
 */
using System;
using System.Runtime.Serialization.Json;
using Galvira.Json;

namespace Galvira.Scraper
{
    public abstract class ScraperContact : IScraperContact, IScraperPersist
    {
        #region Fields

        private string m_sScraperName;
        private ScraperAccountServiceTypes m_nAccountType;
        private ScraperAuthentication m_nAuthentication;
        private ScraperCapabilities m_nCapabilities;

        private string m_sProductName;
        private string m_sBankCode;
        private string m_sLoginURL;

        private bool m_fIsDirty;

        #endregion

        #region Constructor

        public ScraperContact(string sScraperName, ScraperAccountServiceTypes nAccountType, ScraperAuthentication nAuthentication, ScraperCapabilities nCapabilities)
        {
            // A null name gets ArgumentNullException before the broader check; an empty name or
            // any of the three flag values equal to zero gets ArgumentException.
            if (sScraperName == null) throw new ArgumentNullException();
            if (String.IsNullOrEmpty(sScraperName) ||
				nAccountType == 0 ||
                nAuthentication == 0 ||
                nCapabilities == 0)
            {
                throw new ArgumentException();
            }

            m_sScraperName = sScraperName;
            m_nAccountType = nAccountType;
            m_nAuthentication = nAuthentication;
            m_nCapabilities = nCapabilities;

            // default is IsDirty when it's created new
            m_fIsDirty = true;
        }

        #endregion

        #region Implementation of IJsonSerializable

        /// <summary>
        /// Load this object from a JSON representation. Or inialize a new, default object.
        /// </summary>
        /// <param name="js">the JSON representation of the object</param>
        public void Load(JsonObject js)
        {
            // These setters mark the contact dirty, which is why the flag is cleared only after
            // OnLoad has run.
            ProductName = js.GetIfNotEmpty("ProductName");
            BankCode =    js.GetIfNotEmpty("BankCode");
            LoginURL =    js.GetIfNotEmpty("LoginURL");

            OnLoad(js);
            m_fIsDirty = false;
        }

        /// <summary>
        /// Saves the object into a JSON representation.
        /// </summary>
        /// <returns>The JSON representation of the object</returns>
        public JsonObject Save()
        {
            JsonObject js = new JsonObject();

            js.SetIfNotEmpty("ProductName", ProductName);
            js.SetIfNotEmpty("BankCode", BankCode);
            js.SetIfNotEmpty("LoginURL", LoginURL);

            OnSave(js);

            // Saving counts as persisting, so the flag is cleared; the returned object holds the
            // base keys plus whatever OnSave added.
            m_fIsDirty = false;
            return js;
        }

        public abstract JsonObject Profile { get; }

        #endregion

        #region Public methods

        public bool IsDirty { get { return m_fIsDirty; } }

        public string ScraperName
        {
            get { return m_sScraperName; }
        }

		public ScraperAccountServiceTypes AccountServiceTypes
		{
			get { return m_nAccountType; }
		}

		public ScraperAuthentication Authentication
        {
            get { return m_nAuthentication; }
        }
        public ScraperCapabilities Capabilities
        {
            get { return m_nCapabilities; }
        }
        public virtual string ProductName
        {
            get { return m_sProductName; }
            set
            {
                // Assigning the value already held returns early, so re-setting a field (for
                // example null over null) leaves IsDirty unchanged.
                if (value == m_sProductName) return;
                m_sProductName = value;
                m_fIsDirty = true;
            }
        }
        public virtual string BankCode
        {
            get { return m_sBankCode; }
            set
            {
                if (value == m_sBankCode) return;
                m_sBankCode = value;
                m_fIsDirty = true;
            }
        }

        public virtual string LoginURL
        {
            get { return m_sLoginURL; }
            set
            {
                if (value == m_sLoginURL) return;
                m_sLoginURL = value;
                m_fIsDirty = true;
            }
        }

        public virtual string BuildOAuthUrl(string sRedirectionEndpoint)
        {
            // Contacts that do not override this reject the call with NotSupportedException.
            throw new NotSupportedException();
        }
        
        public IScraperSession CreateSession()
        {
            // A null session from the subtype is passed back as is; only a real session is linked
            // to this contact.
            ScraperSession tSess = OnCreateSession();
            if (tSess != null) 
                tSess.SetContact(this);
            return tSess;
        }

        #endregion

        #region Subtype extension methods

        /// <summary>
        /// Lets subtypes report changes to their own fields through IsDirty.
        /// </summary>
        protected void SetDirty() { m_fIsDirty = true; }

        public virtual void OnLoad(JsonObject js) { }

        public virtual void OnSave(JsonObject js) { }

        public abstract ScraperSession OnCreateSession();
        #endregion
    }
}
