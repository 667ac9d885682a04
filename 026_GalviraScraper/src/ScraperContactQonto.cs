/*
 * Registers a bank contact with user/password login and only balance and statement capabilities,
 * without documents or polling. It stores nothing itself, its profile gives the user and password
 * labels, and every OnCreateSession call returns a new session.
 */
namespace Galvira.Scraper
{
	public class ScraperContactQonto : ScraperContact
	{
		public ScraperContactQonto() : base(ScraperQonto.NAME, ScraperAccountServiceTypes.Bank, ScraperAuthentication.UserPassword, ScraperCapabilities.ImplementsBalance | ScraperCapabilities.ImplementsStatement)
		{
			this.ProductName = ScraperQonto.PRODUCTNAME;
			this.LoginURL    = "https://thirdparty.qonto.com";
			this.BankCode    = "10010123";
		}
		
		public override Json.JsonObject Profile
		{
			get
			{
				Json.JsonObject js = new Json.JsonObject();
				js["UserIDLabel"] = Txt.Get("ScraperContactQonto_UserIDLabel");
				js["PasswordLabel"] = Txt.Get("ScraperContactQonto_PasswordLabel");
				return js;
			}
		}

		public override ScraperSession OnCreateSession()
		{
			return new ScraperSessionQonto();
		}
	}
}
