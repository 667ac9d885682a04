/*
 * Registers one bank account product for country code DE and the single bank code below, and
 * creates contacts that carry the account's bank code.
 */
using Galvira.Sepa;

namespace Galvira.Scraper
{
	public class ScraperQonto: Scraper
	{
		internal const string COUNTRYCODE = "DE";
		internal const string BANKCODE = "10010123";
		internal const string INTERNET = "https://thirdparty.qonto.com";

		internal static readonly string NAME = Txt.Get("ScraperQonto_Name");
		internal static readonly string PRODUCTNAME = Txt.Get("ScraperQonto_ProductName");

		public ScraperQonto(): base(NAME, SCRAPERPRIORITY_NORMAL)
		{
			AddBankAccountProduct(PRODUCTNAME, "Qonto", INTERNET, COUNTRYCODE, new string[] { BANKCODE });
			// No credit card
		}

		/// <summary>
		/// The bank code is taken from the IBAN when one is set. When the IBAN is null, it falls
		/// back to the account's German bank code field.
		/// </summary>
		public override IScraperContact OnCreateScraperContact(Sepa.SepaAccount aAcct)
		{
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

			ScraperContactQonto aContact = new ScraperContactQonto();
			aContact.BankCode = sBankCode;

			return aContact;
		}

	}
}
