/*
 * Registers a bank contact with user/password login, balance, statement and document capabilities,
 * and decoupled login polling. It keeps no stored state and its profile offers user and password
 * labels. OnCreateSession returns a new session each time without passing any contact data.
 */
namespace Galvira.Scraper
{
	public class ScraperContactVWBank : ScraperContact
	{
		public ScraperContactVWBank() : base(ScraperVWBank.SCRAPERNAME, ScraperAccountServiceTypes.Bank, ScraperAuthentication.UserPassword, ScraperCapabilities.ImplementsBalance | ScraperCapabilities.ImplementsStatement | ScraperCapabilities.ImplementsDocuments | ScraperCapabilities.SupportsLoginDecoupledPolling)
		{
			this.ProductName = ScraperVWBank.DISPLAYNAME;
			this.LoginURL = "https://banking.vwfs.de/";
			this.BankCode = "27020000";
		}
		
		public override Json.JsonObject Profile
		{
			get
			{
				Json.JsonObject js = new Json.JsonObject();
				js["UserIDLabel"] = Txt.Get("ScraperContactVWBank_UserIDLabel");
				js["PasswordLabel"] = Txt.Get("ScraperContactVWBank_PasswordLabel");
				return js;
			}
		}
		
		public override ScraperSession OnCreateSession()
		{
			return new ScraperSessionVWBank();
		}
	}
}
