/*
 * Registers a contact that covers both bank and credit-card accounts, with user/password login,
 * document download and decoupled login polling. The constructor sets no bank code. The profile
 * supplies user, password and advice texts, and each OnCreateSession call returns a fresh session
 * with no contact data handed over.
 */
namespace Galvira.Scraper
{
	public class ScraperContactCommerzbank : ScraperContact
	{
		public ScraperContactCommerzbank() : base(ScraperCommerzbank.SCRAPERNAME, ScraperAccountServiceTypes.Bank | ScraperAccountServiceTypes.CreditCard, ScraperAuthentication.UserPassword, ScraperCapabilities.ImplementsBalance | ScraperCapabilities.ImplementsStatement | ScraperCapabilities.ImplementsDocuments | ScraperCapabilities.SupportsLoginDecoupledPolling)
		{
			this.ProductName = Txt.Get("ScraperContactCommerzbank_DisplayName");
			this.LoginURL    = "https://kunden.commerzbank.de/lp/login/";
		}

		public override Json.JsonObject Profile
		{
			get
			{
				Json.JsonObject js = new Json.JsonObject();
				js["UserIDLabel"]  = Txt.Get("ScraperContactCommerzbank_UserIDLabel");
				js["PasswordLabel"] = Txt.Get("ScraperContactCommerzbank_PasswordLabel");
				js["AdviceText"]    = Txt.Get("ScraperContactCommerzbank_AdviceText");
				return js;
			}
		}

		public override ScraperSession OnCreateSession()
		{
			return new ScraperSessionCommerzbank();
		}
	}
}
