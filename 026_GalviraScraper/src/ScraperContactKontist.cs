/*
 * Registers a bank contact with user/password login and keeps a refresh token across runs. OnLoad
 * reads the token into memory and the RefreshToken property updates it. OnSave writes it back only
 * when it is non-empty, so a null or empty token leaves no entry in the saved JSON.
 */
using Galvira.Json;

namespace Galvira.Scraper
{
	public class ScraperContactKontist : ScraperContact
	{
		public ScraperContactKontist() : base(ScraperKontist.NAME, ScraperAccountServiceTypes.Bank, ScraperAuthentication.UserPassword, ScraperCapabilities.ImplementsBalance | ScraperCapabilities.ImplementsStatement)
		{
			this.ProductName = ScraperKontist.PRODUCTNAME;
			this.LoginURL    = "https://app.kontist.com/login";
            this.BankCode    = "11010100";
        }

		public override void OnLoad(Json.JsonObject js)
		{
			m_sRefreshToken = js.GetIfNotEmpty("m_sRefreshToken");
		}

		public override void OnSave(Json.JsonObject js)
		{
			js.SetIfNotEmpty("m_sRefreshToken", m_sRefreshToken);
		}

		/// <summary>
		/// Like the other stored values, setting the refresh token calls SetDirty, so a
		/// new token is persisted.
		/// </summary>
		public string RefreshToken
		{
			get
			{
				return m_sRefreshToken;
			}
			set
			{
				// There is no equality check here, so assigning the current token again still
				// calls SetDirty.
				m_sRefreshToken = value;
				SetDirty();
			}
		}
		
		public override Json.JsonObject Profile
		{
			get
			{
				Json.JsonObject js = new Json.JsonObject();
				js["UserIDLabel"] = Txt.Get("ScraperContactKontist_UserIDLabel");
				js["PasswordLabel"] = Txt.Get("ScraperContactKontist_PasswordLabel");
				return js;
			}
		}

		public override ScraperSession OnCreateSession()
		{
			return new ScraperSessionKontist();
		}

		private string m_sRefreshToken;
	}
}
