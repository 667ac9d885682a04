/*
 * Registers a credit-card contact with user/password login and with balance and statement
 * capabilities, and keeps a device UUID across runs. The class has no access modifier, so it is
 * internal to its assembly. OnLoad loads the UUID and OnSave writes it only when it is non-empty.
 * It is updated through DeviceUUID, which calls SetDirty only when the value changes, and the
 * session is created without it.
 */
using Galvira.Json;
using Galvira.Crypto;

namespace Galvira.Scraper
{
	class ScraperContactZinia : ScraperContact
	{
		public ScraperContactZinia()
			: base(
				ScraperZinia.SCRAPERNAME,
				ScraperAccountServiceTypes.CreditCard,
				    ScraperAuthentication.UserPassword,
				    ScraperCapabilities.ImplementsBalance | ScraperCapabilities.ImplementsStatement
			)
		{
			this.ProductName = ScraperZinia.PRODUCTNAME;
			this.BankCode = "50034200";
			this.LoginURL = "https://kunden.openbankpay.com/amazon/login";
		}

		public override void OnLoad(JsonObject js)
		{
			m_sDeviceUUID = js.GetIfNotEmpty("m_sDeviceUUID");
		}

		public override void OnSave(JsonObject js)
		{
			js.SetIfNotEmpty("m_sDeviceUUID", m_sDeviceUUID);
		}

		public override JsonObject Profile
		{
			get
			{
				JsonObject js = new JsonObject();
				js["UserIDLabel"] = Txt.Get("ScraperContactZinia_UserIDLabel");
				js["PasswordLabel"] = Txt.Get("ScraperContactZinia_PasswordLabel");
				return js;
			}
		}

		public string DeviceUUID
		{
			get { return m_sDeviceUUID; }
			set
			{
				if (value != m_sDeviceUUID)
				{
					m_sDeviceUUID = value;
					SetDirty();
				}
			}
		}
		
		public override ScraperSession OnCreateSession()
		{
			return new ScraperSessionZinia();
		}

		private string m_sDeviceUUID;
	}
}
