/*
 * Describes a credit-card contact preset with a bank code, product name and login address, and
 * keeps four pieces of session state: a refresh token, an access token with its expiry time, and a
 * user id. OnLoad and OnSave move these between the contact and its JSON form under keys named
 * after the fields, alongside the base keys. The session it creates is a
 * ScraperSessionAdacSolaris.
 */
using System;
using System.Runtime.Serialization.Json;
using Galvira.Json;
using Galvira.Sepa;

namespace Galvira.Scraper
{
    public class ScraperContactAdacSolaris : ScraperContact
    {
        private string  m_sRefreshToken;
        private string  m_sSrpUserId;
        private string  m_sAccessToken;
        private DateTime m_tAccessTokenExpires;

        public ScraperContactAdacSolaris()
            : base
            (
                ScraperAdacSolaris.NAME,
                ScraperAccountServiceTypes.CreditCard,
                ScraperAuthentication.UserPassword,
                ScraperCapabilities.ImplementsBalance | ScraperCapabilities.ImplementsStatement | ScraperCapabilities.ImplementsDocuments
            )
        {
            // These setters run after the base constructor has already marked the contact dirty,
            // so a new contact stays dirty until it is loaded or saved.
            this.BankCode = "11010101";
            this.ProductName = ScraperAdacSolaris.CARDNAME_ADAC;
            this.LoginURL = "https://banking.adac-kreditkarte.de/login/";
        }
        
        public override void OnLoad(JsonObject js)
		{
            m_sRefreshToken = js.GetIfNotEmpty("m_sRefreshToken");
            m_sSrpUserId = js.GetIfNotEmpty("m_sSrpUserId");
            m_sAccessToken = js.GetIfNotEmpty("m_sAccessToken");
            // Fields are assigned directly, bypassing the setters that would call SetDirty.
            m_tAccessTokenExpires = js.GetDateIfNotEmpty("m_tAccessTokenExpires");
		}

		public override void OnSave(JsonObject js)
		{
            js.SetIfNotEmpty("m_sRefreshToken", m_sRefreshToken);
            js.SetIfNotEmpty("m_sSrpUserId", m_sSrpUserId);
            js.SetIfNotEmpty("m_sAccessToken", m_sAccessToken);
            // The expiry is turned into a string with JsonDate before storing; OnLoad reads it
            // back with GetDateIfNotEmpty.
            js.SetIfNotEmpty("m_tAccessTokenExpires", JsonDate.ToDateTimeString(m_tAccessTokenExpires));
        }

        /// <summary>
        /// The token setters below call SetDirty, so a change to them marks the contact dirty.
        /// </summary>
        public string RefreshToken
        {
            get { return m_sRefreshToken; }
            // Unlike the base setters there is no equality check, so assigning the same token
            // again still marks the contact dirty.
            set { m_sRefreshToken = value; SetDirty(); }
        }

        public string AccessToken
        {
            get { return m_sAccessToken; }
            set { m_sAccessToken = value; SetDirty(); }
        }

        public DateTime AccessTokenExpires
        {
            get { return m_tAccessTokenExpires; }
            set { m_tAccessTokenExpires = value; SetDirty(); }
        }

        public string SrpUserId
        {
            get { return m_sSrpUserId; }
            set { m_sSrpUserId = value; SetDirty(); }
        }

        public override JsonObject Profile
        {
            get
            {
                var js = new JsonObject()
                {
                    ["UserIDLabel"] = Txt.Get("ScraperContactAdacSolaris_UserIDLabel"),
                    ["PasswordLabel"] = Txt.Get("ScraperContactAdacSolaris_PasswordLabel"),
                };
                return js;
            }
        }

        public override ScraperSession OnCreateSession()
        {
            return new ScraperSessionAdacSolaris();
        }
    }
}
