/*
 * Registers a bank contact with user/password login, balance, statement and document capabilities,
 * and decoupled login polling. It keeps no state of its own: OnLoad and OnSave are overridden with
 * empty bodies, so this class reads and writes no JSON properties.
 */
namespace Galvira.Scraper
{
	public class ScraperContactINGBusiness : ScraperContact
	{
        public ScraperContactINGBusiness() : base(ScraperINGBusiness.NAME, ScraperAccountServiceTypes.Bank, ScraperAuthentication.UserPassword, ScraperCapabilities.ImplementsBalance | ScraperCapabilities.ImplementsStatement | ScraperCapabilities.ImplementsDocuments | ScraperCapabilities.SupportsLoginDecoupledPolling)
		{
            this.BankCode    = "50010517";
			this.ProductName = ScraperINGBusiness.PRODUCTNAME;
			this.LoginURL    = "https://business.ing.de/login/";
		}

		public override void OnLoad(Json.JsonObject js)
		{
		}

		public override void OnSave(Json.JsonObject js)
		{
		}
		
		public override Json.JsonObject Profile
		{
			get
			{
				// A new object is built on every read, so a caller can change the returned profile
				// without affecting later reads.
				Json.JsonObject js = new Json.JsonObject();
				js["UserIDLabel"] = Txt.Get("ScraperContactINGBusiness_UserIDLabel");
				js["PasswordLabel"] = Txt.Get("ScraperContactINGBusiness_PasswordLabel");
				return js;
			}
		}

		public override ScraperSession OnCreateSession()
		{
			return new ScraperSessionINGBusiness();
		}
	}
}
