/*
 * Registers one German bank-account product and creates contacts that copy the bank code from the
 * account's German bank code.
 */
using System.Runtime.Serialization.Json;
using Galvira.Json;
using Galvira.Sepa;

namespace Galvira.Scraper
{
	public class ScraperC24 : Scraper
	{
        internal static readonly string NAME = Txt.Get("ScraperC24_Name");
        internal static readonly string PRODUCTNAME = Txt.Get("ScraperContactC24_DisplayName");

        internal const string INTERNET = "https://www.c24.de/";
		internal const string INTERNET_LOGIN = "https://banking.c24.de/login";

        internal const string COUNTRYCODE = "DE";
        internal const string BANKCODE = "50024024";
        internal const string BIC = "DEFFDEFFXXX";

        //=== CTOR ==============================================================

        public ScraperC24() : base(NAME, SCRAPERPRIORITY_NORMAL)
		{
			AddBankAccountProduct(PRODUCTNAME, "C24", INTERNET_LOGIN, COUNTRYCODE, BANKCODE);
		}

		//=== OVERRIDES ========================================================

		public override IScraperContact OnCreateScraperContact(Galvira.Sepa.SepaAccount aAcct)
		{
			// A null account yields a null contact instead of an exception, so callers must handle
			// a null result.
			if (aAcct == null)
				return null;

			// The bank code comes straight from the account's German bank code; the IBAN is not
			// consulted here.
			string sBankCode = aAcct.GermanBankCode;

			return new ScraperContactC24() { BankCode = sBankCode };
		}
	}
}
