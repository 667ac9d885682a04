/*
 * Registers a bank contact with user/password login, portfolio support and decoupled login
 * polling, and keeps one IBAN string across runs. OnLoad reads the IBAN, and OnSave writes it only
 * when it is non-empty. The IBAN property is virtual, so a derived contact can override how the
 * value is read or set. OnCreateSession hands no contact data to the new session.
 */
using Galvira.Json;

namespace Galvira.Scraper
{
	public class ScraperContactTradeRepublic : ScraperContact
	{
		public ScraperContactTradeRepublic() : base(ScraperTradeRepublic.SCRAPERNAME, ScraperAccountServiceTypes.Bank, ScraperAuthentication.UserPassword, ScraperCapabilities.ImplementsBalance | ScraperCapabilities.ImplementsStatement | ScraperCapabilities.ImplementsPortfolio | ScraperCapabilities.SupportsLoginDecoupledPolling)
		{
            		this.ProductName = ScraperTradeRepublic.PRODUCTNAME_GENERIC;
			this.BankCode    = "10012345";
			this.LoginURL    = "https://api.traderepublic.com/api/v1/";
		}

		public override void OnLoad(JsonObject js)
		{
			m_sIBAN = js.GetIfNotEmpty("m_sIBAN");
		}

		public override void OnSave(JsonObject js)
		{
			js.SetIfNotEmpty("m_sIBAN", m_sIBAN);
		}

		public virtual string IBAN
		{
			get { return m_sIBAN; }
			set
			{
				if (value != m_sIBAN)
				{
					m_sIBAN = value;
				}
			}
		}
		
		public override JsonObject Profile
		{
			get
			{
				JsonObject js = new JsonObject();
				js["UserIDLabel"] = Txt.Get("ScraperContactTradeRepublic_UserIDLabel");
				js["PasswordLabel"] = Txt.Get("ScraperContactTradeRepublic_PasswordLabel");
				js["AdviceText"] = Txt.Get("ScraperContactTradeRepublic_AdviceText");
				return js;
			}
		}

		public override ScraperSession OnCreateSession()
		{
			return new ScraperSessionTradeRepublic();
		}

		private string m_sIBAN;
	}
}
