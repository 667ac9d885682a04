/*
 * Passes one bank account product, keyed by a German country and bank code, with a fixed login
 * address. For any non-null account it builds a contact that carries the account's German bank
 * code.
 */
using System;

using Galvira.Sepa;
using Galvira.Interweb;

namespace Galvira.Scraper
{
	/** <summary>Scraper for BankOfScotland.</summary> */
	public class ScraperBankOfScotland : Galvira.Scraper.Scraper
	{
		#region Attribute fields

		internal static readonly string NAME = Txt.Get("ScraperBankOfScotland_Name");
		internal static readonly string PRODUCTNAME = Txt.Get("ScraperContactBankOfScotland_DisplayName");

		#endregion Attribute fields

		// Constants
		//
		internal	const string INTERNET = "https://banking.bankofscotland.de/";

		internal	const string COUNTRYCODE		 = "DE";
		internal	const string BANKCODE1			 = "50220500";
		internal	const string BIC				    = "BOFSDEF1XXX";

		// Constructor
		//

		/** <summary>Construct an instance of this class.</summary> */
		public ScraperBankOfScotland() : base (NAME, SCRAPERPRIORITY_NORMAL)
		{
			AddBankAccountProduct(PRODUCTNAME, "BoS", INTERNET, COUNTRYCODE, BANKCODE1);
		}

		#region Overriden Methods

		/** <summary>
		 * Create a ScraperContact by matching the data in a SepaAccount.
		 * </summary>
		 */
		public override IScraperContact	OnCreateScraperContact		(SepaAccount aAcct)
		{
			if (aAcct==null)
			   return null;
			
			// The code is not compared with BANKCODE1; whatever GermanBankCode holds, including
			// null, goes into the contact.
			string sProductCode = aAcct.GermanBankCode;
			return new ScraperContactBankOfScotland() { BankCode=sProductCode };
		}

		#endregion Overriden Methods
	}
}
