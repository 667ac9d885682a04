using Galvira.Sepa;

namespace Galvira.Scraper
{
	/// <summary>
	/// A Scraper for N26 German and Spanish bank accounts
	/// </summary>
	public class ScraperN26: Scraper
	{
		internal const string INTERNET = "https://api.tech26.de/";
		internal const string INTERNET_LOGIN = "https://api.tech26.de";
		internal const string INTERNET_APP = "https://app.n26.com/";

		internal const string COUNTRYCODE_DE = "DE";
		internal const string BANKCODE_DE = "10011001";
		internal const string BIC_DE = "NTSBDEB1";

		internal const string COUNTRYCODE_ES = "ES";
		internal const string BANKCODE_ES = "1563";
		internal const string BIC_ES = "GMSSESM1";
		internal const string BIC_GB = "NTSBGB21";

		internal static readonly string NAME = Txt.Get("ScraperN26_Name");
		internal static readonly string PRODUCTNAME = Txt.Get("ScraperContactN26_DisplayName");

		/// <summary>
		/// Constructs a Scraper for N26.
		/// </summary>
		public ScraperN26(): base(NAME, SCRAPERPRIORITY_NORMAL)
		{
			// N26 is registered once per country, because the match needs both the country code
			// and the bank code.
			AddBankAccountProduct(PRODUCTNAME, "N26", "https://app.n26.com/login", COUNTRYCODE_DE, new string[] { BANKCODE_DE });
			AddBankAccountProduct(PRODUCTNAME, "N26", "https://app.n26.com/login", COUNTRYCODE_ES, new string[] { BANKCODE_ES });
			// Don't define as a credit card product, because the bank numbers don't match N26...
		}

		/// <summary>
		/// Create a ScraperContactN26 object for fetching bank account statements. Given an account
		/// object of one of the associated bank accounts, the connection contact to the account is returned.
		/// </summary>
		public override IScraperContact OnCreateScraperContact(Sepa.SepaAccount aAcct)
		{
			// The IBAN's bank code is preferred, which also works for the Spanish code. If there
			// is no IBAN, the German bank code is used instead.
			string sBankCode;
			SepaIBAN iban = aAcct.IBAN;
			if (iban.IsNull)
			{
				sBankCode = aAcct.GermanBankCode;
			}
			else
			{
				sBankCode = iban.BankCode;
			}

			ScraperContactN26 aContact = new ScraperContactN26();
			aContact.BankCode = sBankCode;

			return aContact;
		}

	}
}
