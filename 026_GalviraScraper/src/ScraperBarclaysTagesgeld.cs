using System;

using Galvira.Sepa;
using Galvira.Csv;
using Galvira.Interweb;

namespace Galvira.Scraper
{
	/**
	 * <summary>
	 * Scraper for BarclaysTagesgeld.
	 * </summary>
	 */
	public class ScraperBarclaysTagesgeld : Galvira.Scraper.Scraper
	{
		// Attribute fields
		//
		internal static readonly string NAME			 = Txt.Get("ScraperBarclaysTagesgeld_Name");
		internal static readonly string PRODUCTNAME	      = Txt.Get("ScraperContactBarclaysTagesgeld_ProductName");

		// Constants
		//
		internal	const string COUNTRYCODE			 = "DE";
		internal	const string BANKCODE				    = "20130600";
		internal	const string INTERNET				    = "https://tagesgeld.easybank.de/";

		// Constructor
		//

		/**
		 * <summary>
		 * Construct the static object of this class.  Search engines will construct an instance of 
		 * this object to invoke its instance methods.
		 * </summary>
		 */
		public ScraperBarclaysTagesgeld() : base (NAME, SCRAPERPRIORITY_NORMAL)
		{
			AddBankAccountProduct(PRODUCTNAME, "EasyBank",
			                                INTERNET, COUNTRYCODE, BANKCODE);
		}

		#region Overriden Methods

		/**
		 * <summary>Create a ScraperContact by matching the data in a SepaAccount.</summary>
		 */
		public override IScraperContact OnCreateScraperContact(SepaAccount aAcct)
		{
			// No null check on aAcct. Without an IBAN this falls back to GermanBankCode, unlike
			// ScraperAdvanziaTagesgeld, which uses BankCode.
			string sBankCode;
			SepaIBAN iban = aAcct.IBAN;
			if (iban.IsNull)
			   sBankCode = aAcct.GermanBankCode;
			else
			   sBankCode = iban.BankCode;
			
			// The contact carries the bank code taken from the IBAN when one exists.
			return new ScraperContactBarclaysTagesgeld() {BankCode=sBankCode};
		}

		#endregion Overriden Methods
	}
}
