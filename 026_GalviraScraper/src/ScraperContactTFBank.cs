/*
 * Registers a bank contact with user/password login and with balance, statement and document
 * capabilities, and takes its product name from ScraperTFBank.TAGESGELDNAME. It stores nothing of
 * its own. The profile carries user, password and advice texts, and every OnCreateSession call
 * returns a new session object.
 */
namespace Galvira.Scraper
{
	public class ScraperContactTFBank : ScraperContact
	{
		public ScraperContactTFBank()
			: base(
				ScraperTFBank.SCRAPERNAME,
				    ScraperAccountServiceTypes.Bank,
				    ScraperAuthentication.UserPassword,
			    ScraperCapabilities.ImplementsBalance | ScraperCapabilities.ImplementsStatement | ScraperCapabilities.ImplementsDocuments
			)
		{
			this.ProductName = ScraperTFBank.TAGESGELDNAME;
			this.BankCode = "20220800";
			this.LoginURL = "https://meine.tfbank.de/login";
		}

		public override Json.JsonObject Profile
		{
			get
			{
				Json.JsonObject js = new Json.JsonObject();
				js["UserIDLabel"] = Txt.Get("ScraperContactTFBank_UserIDLabel");
				js["PasswordLabel"] = Txt.Get("ScraperContactTFBank_PasswordLabel");
				js["AdviceText"] = Txt.Get("ScraperContactTFBank_AdviceText");
				return js;
			}
		}
		
		public override ScraperSession OnCreateSession()
		{
			return new ScraperSessionTFBank();
		}
	}
}
