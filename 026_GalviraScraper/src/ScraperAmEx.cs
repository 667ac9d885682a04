using System;

using Galvira.Sepa;
using Galvira.Crypto;
using Galvira.Interweb;

namespace Galvira.Scraper
{
	/**
	 * <summary>
	 * Scraper for AmEx.
	 * </summary>
	 */
	public class ScraperAmEx : Galvira.Scraper.Scraper
	{
		// Attribute fields
		//
		internal static readonly string NAME			 = Galvira.Scraper.Txt.Get("ScraperAmEx_Name");
		internal static readonly string PRODUCTNAME		= Galvira.Scraper.Txt.Get("ScraperAmEx_ProductNameDefault");

		// Constants
		//
		internal	const string BANKCODE			= "99375099";
		internal	const string INTERNET			= "https://www.americanexpress.com/de-de/account/login";

		// Some PAYBACK and Corporate products use the 34 or 37 ISSUERCODE.
		private	const string ISSUERCODE_34				= "34";
		private	const string ISSUERCODE_37				= "37";

		private	const string ISSUERCODE_PAYBACK_374663	= "374663"; // PAYBACK American Express® Card Platinum
		private	const string ISSUERCODE_PAYBACK_375001	= "375001"; // PAYBACK American Express® Card Gold
		private	const string ISSUERCODE_PAYBACK_375003	= "375003"; // PAYBACK American Express® Card Platinum
		private	const string ISSUERCODE_PAYBACK_375005	= "375005"; // PAYBACK American Express® Card Membership kostenfrei
		private	const string ISSUERCODE_PAYBACK_375019	= "375019"; // PAYBACK American Express® Card Student
		private	const string ISSUERCODE_PAYBACK_375049	= "375049"; // PAYBACK American Express® Card Student gratis Punkte
		private	const string ISSUERCODE_PAYBACK_375046	= "375046"; // PAYBACK American Express® Card Platinum gratis Punkte
		private	const string ISSUERCODE_PAYBACK_371766	= "371766"; // PAYBACK American Express® Card Gold gratis Punkte
		private	const string ISSUERCODE_GOLD_371767		= "371767"; // Gold American Express® Card
		private	const string ISSUERCODE_BMW_374660		= "374660"; // BMW American Express® Card Gold

		private	const string ISSUERCODE_CORPORATE_375092	= "375092"; // Business Gold American Express® Card
		private	const string ISSUERCODE_CORPORATE_375094	= "375094"; // Business Platinum American Express® Card
	 	private	const string ISSUERCODE_CORPORATE_375095	= "375095"; // Business Platinum American Express® Card pts
	 	private	const string ISSUERCODE_CORPORATE_375097	= "375097"; // Corporate Platinum Gratis u dopplt promotion

		// Constructor
		//

		/**
		 * <summary>Construct the static object of this class.  Search engines will construct an
		 * instance of this object to invoke its instance methods.</summary>
		 */
		public ScraperAmEx() : base (NAME, SCRAPERPRIORITY_NORMAL)
		{
			// All products share one login address; they differ only in display name and group
			// label.
			AddCreditCardProduct(Txt.Get("ScraperAmEx_ProductNamePayback"), "Payback",
				INTERNET,
			                   ISSUERCODE_PAYBACK_371766,
			                   ISSUERCODE_PAYBACK_374663,
			                   ISSUERCODE_PAYBACK_375001,
			                   ISSUERCODE_PAYBACK_375003,
			                   ISSUERCODE_PAYBACK_375005,
			                   ISSUERCODE_PAYBACK_375046,
			                   ISSUERCODE_PAYBACK_375049
			                   );

			AddCreditCardProduct(Txt.Get("ScraperAmEx_ProductNameBMW"), "BMW",
				INTERNET,
			     ISSUERCODE_BMW_374660
			                   );

			AddCreditCardProduct(Txt.Get("ScraperAmEx_ProductNameCorporate"), "AmEx",
				INTERNET,
			                   ISSUERCODE_CORPORATE_375092,
			                   ISSUERCODE_CORPORATE_375094,
			                   ISSUERCODE_CORPORATE_375095,
			                   ISSUERCODE_CORPORATE_375097
			                   );

			// Catch-all product for 34/37 prefixes not named by the more specific six-digit codes
			// above.
			AddCreditCardProduct(PRODUCTNAME, "AmExNew",
				INTERNET, ISSUERCODE_34, ISSUERCODE_37);
		}

		#region Overriden Methods
		
		/**
		 * <summary>Create a ScraperContact by matching the data in a SepaAccount.</summary>
		 */
		public override IScraperContact OnCreateScraperContact(SepaAccount aAcct)
		{
			// Every account, null included, gets the same contact with no product distinction.
			return new ScraperContactAmEx();
		}

		#endregion Overriden Methods
	}
}
