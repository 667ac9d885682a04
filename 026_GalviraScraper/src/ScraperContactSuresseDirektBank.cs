/*
 * Registers a bank contact with user/password login and only balance and statement capabilities,
 * and takes its product name from ScraperSuresseDirektBank.TAGESGELDNAME. It keeps no stored
 * state. The profile gives user and password labels, and each OnCreateSession call returns a new
 * session.
 */
namespace Galvira.Scraper
{
	public class ScraperContactSuresseDirektBank : ScraperContact
	{
		public ScraperContactSuresseDirektBank()
			: base(
				ScraperSuresseDirektBank.SCRAPERNAME,
				    ScraperAccountServiceTypes.Bank,
				    ScraperAuthentication.UserPassword,
			    ScraperCapabilities.ImplementsBalance | ScraperCapabilities.ImplementsStatement
			)
		{
			this.ProductName = ScraperSuresseDirektBank.TAGESGELDNAME;
			this.BankCode    = "176";
			this.LoginURL    = "https://secure.suressedirektbank.de/mdib-de/session";
		}

		public override Json.JsonObject Profile
		{
			get
			{
				Json.JsonObject js = new Json.JsonObject();
				js["UserIDLabel"] = Txt.Get("ScraperContactSuresseDirektBank_UserIDLabel");
				js["PasswordLabel"] = Txt.Get("ScraperContactSuresseDirektBank_PasswordLabel");
				return js;
			}  
		}

		public override ScraperSession OnCreateSession()
		{
			return new ScraperSessionSuresseDirektBank();
		}
	}
}
