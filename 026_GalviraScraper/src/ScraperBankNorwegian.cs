using System;

using Galvira.Sepa;
using Galvira.Csv;
using Galvira.Crypto;
using Galvira.Interweb;

namespace Galvira.Scraper
{
	/**
	 * <summary>
	 * Scraper for BankNorwegian.
	 * </summary>
	 */
	public class ScraperBankNorwegian : Galvira.Scraper.Scraper
	{
		#region Attribute fields

		internal static readonly string SCRAPERNAME = Txt.Get("ScraperBankNorwegian_ScraperName");
		internal static readonly string PRODUCTNAME = Txt.Get("ScraperBankNorwegian_ProductName");

		#endregion Attribute fields

		// Constants
		//
		public	const string INTERNET	= "https://www.banknorwegian.de/login/";

		public	const string COUNTRYCODE		= "NO";
		public	const string BANKCODE			= "9357";
		public	const string BIC				= "NORWNOK1";

		internal const string CURRENCYCODE = "EUR";
		internal const string ISSUERCODE = "434692";

		// Constructor
		//

		/**
		 * <summary>
		 * Construct the static object of this class.  Search engines will construct an instance of 
		 * this object to invoke its instance methods.
		 * </summary>
		 */
		public ScraperBankNorwegian() : base (SCRAPERNAME, SCRAPERPRIORITY_NORMAL)
		{
			AddBankAccountProduct(PRODUCTNAME, "BankNorwegian",
				INTERNET, COUNTRYCODE, BANKCODE);
			// The card is registered by IBAN with the same country and bank code as the account
			// product, so both resolve to the same contact.
			AddCreditCardWithIbanProduct(Txt.Get("ScraperBankNorwegian_CreditCard"), "BankNorwegian",
				INTERNET, COUNTRYCODE, BANKCODE);
		}

		#region Overriden Methods

		/**
		 * <summary>Create a ScraperContact by matching the data in a SepaAccount.</summary>
		 */
		public override IScraperContact OnCreateScraperContact(SepaAccount aAcct)
		{
			// Every non-null account gets the same contact; no IBAN or bank code is checked here.
			if (aAcct==null)
			   return null;

			// No need to look at the Ibans to see if we support this account,
			// because BankNorwegian doesn't have multiple products.  Instead
			// just return a contact object.
			return new ScraperContactBankNorwegian();
		}

		#endregion Overriden Methods
	}
}
