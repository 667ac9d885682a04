/*
 * Registers a credit-card contact with user/password login, documents and decoupled login polling,
 * and keeps one device token across runs. OnLoad reads the token and OnSave writes it only when it
 * is non-empty. OnCreateSession doesn't pass the token to the new session.
 */
using Galvira.Crypto;
using Galvira.Json;

namespace Galvira.Scraper
{
	public class ScraperContactHanseaticBank : ScraperContact
	{
		public ScraperContactHanseaticBank()
			: base(
				ScraperHanseaticBank.NAME,
				ScraperAccountServiceTypes.CreditCard,
				ScraperAuthentication.UserPassword,
				ScraperCapabilities.ImplementsBalance | ScraperCapabilities.ImplementsStatement | ScraperCapabilities.ImplementsDocuments | ScraperCapabilities.SupportsLoginDecoupledPolling
			)
		{
			this.BankCode = "20120700";
			this.ProductName = ScraperHanseaticBank.NAME;
			this.LoginURL = "https://meine.hanseaticbank.de/de/register/sign-in";
		}

		public override void OnLoad(JsonObject js)
		{
			m_sHanseaticDeviceToken = js.GetIfNotEmpty("m_sHanseaticDeviceToken");
		}

		public override void OnSave(JsonObject js)
		{
			js.SetIfNotEmpty("m_sHanseaticDeviceToken", m_sHanseaticDeviceToken);
		}

		public override JsonObject Profile
		{
			get
			{
				JsonObject js = new JsonObject();
				js["UserIDLabel"] = Txt.Get("ScraperContactHanseaticBank_UserIDLabel");
				js["PasswordLabel"] = Txt.Get("ScraperContactHanseaticBank_PasswordLabel");
				return js;
			}
		}

		public string HanseaticDeviceToken
		{
			get { return m_sHanseaticDeviceToken; }
			set
			{
				// Only a changed value calls SetDirty; assigning the same token again leaves the
				// contact as it was.
				if (value != m_sHanseaticDeviceToken)
				{
					m_sHanseaticDeviceToken = value;
					SetDirty();
				}
			}
		}

		public override ScraperSession OnCreateSession()
		{
			return new ScraperSessionHanseaticBank();
		}

		private string m_sHanseaticDeviceToken;
	}
}
