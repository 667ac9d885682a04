
/*
 * Registers one bank account product for country code DE and the single bank code below, and
 * supplies a contact object for accounts through OnCreateScraperContact.
 */
namespace Galvira.Scraper
{
	/// <summary>
	/// A Scraper for the ING business banking, i.e. "ING-DiBa Geschäftskunden"
	/// </summary>
	public class ScraperINGBusiness: Scraper
	{
		public ScraperINGBusiness(): base(NAME, SCRAPERPRIORITY_NORMAL)
		{
			AddBankAccountProduct(PRODUCTNAME, "DiBa", DEFAULT_INTERNET, COUNTRYCODE_DE, new string[] { BANKCODE });
		}

		internal static readonly string NAME = Txt.Get("ScraperINGBusiness_Name");
		internal static readonly string PRODUCTNAME = Txt.Get("ScraperINGBusiness_DisplayName");

		internal const string COUNTRYCODE_DE = "DE";
		internal const string DEFAULT_INTERNET = "https://business.ing.de/login/";
		internal const string BANKCODE = "50010517";

		/// <summary>
		/// The account is never inspected, so each call returns a new contact with nothing taken
		/// from the account.
		/// </summary>
		public override IScraperContact OnCreateScraperContact(Sepa.SepaAccount aAcct)
		{
			return new ScraperContactINGBusiness();
		}
	}
}
