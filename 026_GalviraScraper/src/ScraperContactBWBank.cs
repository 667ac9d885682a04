/*
 * Registers a credit-card contact with user/password login and with balance, statement and
 * document capabilities, and creates its sessions. The constructor fixes the login address.
 * OnCreateSession maps that address to the session's KsoMandant value, so the address set here
 * decides which KsoMandant value every new session gets.
 */
namespace Galvira.Scraper
{
	public class ScraperContactBWBank : ScraperContact
	{
		public ScraperContactBWBank() : base(ScraperBWBank.NAME, ScraperAccountServiceTypes.CreditCard, ScraperAuthentication.UserPassword, ScraperCapabilities.ImplementsBalance | ScraperCapabilities.ImplementsStatement | ScraperCapabilities.ImplementsDocuments)
		{
			this.ProductName = Txt.Get("ScraperContactBWBank_DisplayName");
			this.BankCode    = "60050101";
			this.LoginURL    = "https://kso.bw-bank.de/KSOClient/payback/login";
		}

		public override Json.JsonObject Profile
		{
			get
			{
				Json.JsonObject js = new Json.JsonObject();
				js["UserIDLabel"]  = Txt.Get("ScraperContactBWBank_UserIDLabel");
				js["PasswordLabel"] = Txt.Get("ScraperContactBWBank_PasswordLabel");
				return js;
			}
		}

		public override ScraperSession OnCreateSession()
		{
			ScraperSessionBWBank session = new ScraperSessionBWBank();
			// Only the two known addresses set KsoMandant; any other LoginURL leaves the session's
			// own default value in place.
			switch (this.LoginURL)
			{
				case "https://kso.bw-bank.de/KSOClient/payback/login":
					session.KsoMandant = "ksopb";
					break;
				case "https://kso.bw-bank.de/KSOClient/bwbank/login":
					session.KsoMandant = "ksobwb";
					break;
			}
			return session;
		}
	}
}
