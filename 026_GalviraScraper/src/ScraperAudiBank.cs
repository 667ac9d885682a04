using System;

using Galvira.Sepa;
using Galvira.Interweb;

namespace Galvira.Scraper
{
	/**
	 * <summary>
	 * Scraper for AudiBank.
	 * </summary>
	 */
	public class ScraperAudiBank : Galvira.Scraper.Scraper
	{
		#region Attribute fields

		internal static readonly string SCRAPERNAME = Txt.Get("ScraperAudiBank_ScraperName");
		internal static readonly string DISPLAYNAME = Txt.Get("ScraperAudiBank_DisplayName");

		#endregion Attribute fields

		// Constants
		//
		internal	const string COUNTRYCODE			    = "DE";
		internal	const string BANKCODE				    = "27020001";
		internal	const string BIC					       = "AUDFDE21XXX";
		internal	const string LOGINURL				    = "https://banking.vwfs.de/";

		// Constructor
		//

		/**
		 * <summary>
		 * Construct the static object of this class.  Search engines will construct an instance of 
		 * this object to invoke its instance methods.
		 * </summary>
		 */
		public ScraperAudiBank() : base (SCRAPERNAME, SCRAPERPRIORITY_NORMAL)
		{
			AddBankAccountProduct(Txt.Get("ScraperAudiBank_DisplayName_Acct"), "VWBank",
				                                            LOGINURL, COUNTRYCODE, BANKCODE);
		}

		#region Overriden Methods

		/**
		 * <summary>Create a ScraperContact by matching the data in a SepaAccount.</summary>
		 */
		public override IScraperContact	OnCreateScraperContact		(SepaAccount aAcct)
		{
			// A null account yields no contact.
			if (aAcct==null)
			   return null;
			
			// GermanBankCode is used even when an IBAN is present; the contact only carries this
			// bank code.
			string sProductCode = aAcct.GermanBankCode;
			return new ScraperContactAudiBank() {BankCode=sProductCode };
		}

		#endregion Overriden Methods
	}
}
