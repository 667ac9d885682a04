using System;

using Galvira.Sepa;
using Galvira.Csv;
using Galvira.Crypto;
using Galvira.Interweb;

namespace Galvira.Scraper
{
	/**
	 * <summary>
	 * Scraper for Advanzia Tagesgeld.
	 * </summary>
	 */
	public class ScraperAdvanziaTagesgeld : Galvira.Scraper.Scraper
	{
		// Attribute fields
		//
		internal static readonly string NAME			   	= Galvira.Scraper.Txt.Get("ScraperAdvanziaTagesgeld_Name");
		internal static readonly string PRODUCTNAME		    = Txt.Get("ScraperContactAdvanziaTagesgeld_ProductName");

		// Constants
		//
		internal const string COUNTRYCODE				= "LU";
		/// <summary>
		/// Same country and bank code pair as TAGESGELD_COUNTRYCODE/TAGESGELD_BANKCODE in
		/// ScraperAdvanzia, so both scrapers register the same deposit account.
		/// </summary>
		internal const string BANKCODE					= "344";

		internal	const string INTERNET				   	= "https://mein.advanziakonto.com/";

		internal const string DEPOSIT					= "https://mein.advanziakonto.com/advanzia-deposit/deposit/";
		internal const string CAPTCHA					= "https://mein.advanziakonto.com/advanzia-deposit/jcaptcha.jpg";

		internal const string DEPOSIT_NOCACHE			= "https://mein.advanziakonto.com/advanzia-deposit/deposit/deposit.nocache.js";

		internal const string DEPOSIT_SERVICE			= "https://mein.advanziakonto.com/advanzia-deposit/deposit/depositService";
		internal const string CAPTCHA_SERVICE			= "https://mein.advanziakonto.com/advanzia-deposit/deposit/captchaService";

		internal const string DEPOSIT_SERVLET			= "https://mein.advanziakonto.com/advanzia-deposit/depositServlet?action=doc&id=";

		internal const string DEPOSIT_POLICY			= "$moduleBase,'depositService'"; 
		internal const string CAPTCHA_POLICY			= "$moduleBase,'captchaService'";

		// Markers of the values in the deposit.nocache.js script.
		internal static readonly string[] DEPOSIT_NOCACHE_NAMES = {"',ac='", "',bc='", "',cc='", "',dc='", "',ec='", "',fc='", "',gc='", "',hc='", "',ic='", "',jc='"};
		/// <summary>
		/// German month names in calendar order, so index 0 is January and index 11 is December.
		/// </summary>
		internal static readonly string[] MONTHS_NAMES = {"Januar", "Februar", "März", "April", "Mai", "Juni", "Juli", "August", "September", "Oktober", "November", "Dezember"};

		// Constructor
		//

		/**
		 * <summary>
		 * Construct the static object of this class.  Search engines will construct an instance of 
		 * this object to invoke its instance methods.
		 * </summary>
		 */
		public ScraperAdvanziaTagesgeld() : base (NAME, SCRAPERPRIORITY_LOW)
		{
			// The account is matched by IBAN country and bank code, LU/344.
			AddBankAccountProduct(PRODUCTNAME, "Advanzia",
			                                INTERNET, COUNTRYCODE, BANKCODE);
		}

		#region Overriden Methods

		/**
		 * <summary>Create a ScraperContact by matching the data in a SepaAccount.</summary>
		 */
		public override IScraperContact OnCreateScraperContact(SepaAccount aAcct)
		{
			// aAcct is not null-checked here, so callers must pass an account. Without an IBAN the
			// account's own BankCode is used.
			string sBankCode;
			SepaIBAN iban = aAcct.IBAN;
			if (iban.IsNull)
			   sBankCode = aAcct.BankCode;
			else
			   sBankCode = iban.BankCode;
			
			return new ScraperContactAdvanziaTagesgeld() {BankCode=sBankCode};
		}

		#endregion Overriden Methods
	}
}
