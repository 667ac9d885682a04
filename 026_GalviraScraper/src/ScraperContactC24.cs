/*
 * Registers a bank contact that logs in through OAuth2 and has balance and statement capabilities.
 * Its profile carries only an advice text, with no user or password labels, and each session is a
 * new ScraperSessionC24.
 */
namespace Galvira.Scraper
{
	public class ScraperContactC24 : ScraperContact
	{
        public ScraperContactC24() : base(ScraperC24.NAME, ScraperAccountServiceTypes.Bank, ScraperAuthentication.OAuth2, ScraperCapabilities.ImplementsBalance | ScraperCapabilities.ImplementsStatement)
		{
			this.BankCode    = "50024024";
			this.ProductName = ScraperC24.PRODUCTNAME;
			this.LoginURL    = "https://www.c24.de/";
		}

		public override Json.JsonObject Profile
		{
			get
			{
				Json.JsonObject js = new Json.JsonObject();
				js["AdviceText"] = Txt.Get("ScraperContactC24_AdviceText");
				return js;
			}
		}

		public override ScraperSession OnCreateSession()
		{
			return new ScraperSessionC24();
		}
	}
}
