/*
 * Registers a bank contact with user/password login, balance, statement and document capabilities,
 * and decoupled login polling. It holds no stored state of its own. The profile supplies user and
 * password labels, and each OnCreateSession call returns a new session object.
 */
namespace Galvira.Scraper
{
	public class ScraperContactN26 : ScraperContact
	{
		public ScraperContactN26() : base(ScraperN26.NAME, ScraperAccountServiceTypes.Bank, ScraperAuthentication.UserPassword, ScraperCapabilities.ImplementsBalance | ScraperCapabilities.ImplementsStatement | ScraperCapabilities.ImplementsDocuments | ScraperCapabilities.SupportsLoginDecoupledPolling)
		{
			this.ProductName = ScraperN26.PRODUCTNAME;
			this.LoginURL    = "https://api.tech26.de/";
			this.BankCode    = "10011001";
		}
		
		public override Json.JsonObject Profile
		{
			get
			{
				Json.JsonObject js = new Json.JsonObject();
				js["UserIDLabel"] = Txt.Get("ScraperContactN26_UserIDLabel");
				js["PasswordLabel"] = Txt.Get("ScraperContactN26_PasswordLabel");
				return js;
			}
		}
		
		public override ScraperSession OnCreateSession()
		{
			return new ScraperSessionN26();
		}
	}
}
