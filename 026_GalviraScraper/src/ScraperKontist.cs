
namespace Galvira.Scraper
{
	/// <summary>
	/// A Scraper for Kontist German bank accounts with sort codes 11010100 and 11010101
	/// </summary>
	public class ScraperKontist: Scraper
	{
		internal const string INTERNET = "https://app.kontist.com/login";
		internal const string COUNTRYCODE = "DE";
		internal const string BANKCODE1 = "11010100";
		internal const string BANKCODE2 = "11010101";
		internal const string BIC1 = "SOBKDEBBXXX"; // DE
		internal const string BIC2 = "SOBKDEB2XXX"; // DE

		internal static readonly string NAME = Txt.Get("ScraperKontist_Name");
		internal static readonly string PRODUCTNAME = Txt.Get("ScraperContactKontist_DisplayName");
		static readonly string[] BANKCODES = { BANKCODE1, BANKCODE2 };

		/// <summary>
		/// Constructs a Scraper for Kontist.
		/// </summary>
		public ScraperKontist(): base(NAME, SCRAPERPRIORITY_NORMAL)
		{
			// The same product covers both Kontist bank codes.
			AddBankAccountProduct(PRODUCTNAME, "Kontist", INTERNET, COUNTRYCODE, BANKCODES);
			// Don't define as a credit card product, because the bank sort doesn't match Kontist...
		}

		/// <summary>
		/// Create a ScraperContactKontist object for fetching bank account statements. Given an account
		/// object of one of the associated bank accounts, the connection contact to the account is returned.
		/// </summary>
		public override IScraperContact OnCreateScraperContact(Sepa.SepaAccount aAcct)
		{
			if (aAcct == null) return null;

			// The contact keeps the German bank code, so it can tell the two Kontist codes apart.
			string sBankCode = aAcct.GermanBankCode;

			ScraperContactKontist aContact = new ScraperContactKontist();
			aContact.BankCode = sBankCode;

			return aContact;
		}

	}
}
