using System;
using System.Runtime.Serialization.Json;
using Galvira.Json;

namespace Galvira.Scraper
{
    /// <summary>
    /// Scraper for Commerzbank
    /// </summary>
    public class ScraperCommerzbank : Scraper
	{
        internal static readonly string SCRAPERNAME = Txt.Get("ScraperCommerzbank_ScraperName");

        internal const string INTERNET = "https://kunden.commerzbank.de/lp/login/";
        internal const string COUNTRYCODE = "DE";

        //=== CTOR ==============================================================

        public ScraperCommerzbank() : base(SCRAPERNAME, SCRAPERPRIORITY_NORMAL)
		{
			// BankCode is checked independently

			AddBankAccountProduct(
				Txt.Get("ScraperCommerzbank_ProductName_BankAccount"),
				"CoBa",
				INTERNET,
				_MatchCommerzbankIBAN
			);

			// Prefixes may differ in length; "55200090" narrows the match to eight digits.
			AddCreditCardProduct(Txt.Get("ScraperCommerzbank_ProductName_MasterCard"), "CoBa", INTERNET, "523224", "55200090");
			AddCreditCardProduct(Txt.Get("ScraperCommerzbank_ProductName_BusinessCard"), "CoBa", INTERNET, "512625", "552757");
			AddCreditCardProduct(Txt.Get("ScraperCommerzbank_ProductName_CorporateCard"), "CoBa", INTERNET, "552756");
		}

		//=== OVERRIDES ========================================================

		public override IScraperContact OnCreateScraperContact(Galvira.Sepa.SepaAccount aAcct)
		{
			// aAcct is dereferenced with no null check, unlike the C24 scraper.
			return new ScraperContactCommerzbank() { BankCode = aAcct.GermanBankCode };
		}

		//=== PRIVATE STATIC ===================================================

		private static bool _MatchCommerzbankIBAN(Sepa.SepaIBAN tIBAN)
		{
			// Commerzbank bank account check

			if (tIBAN.CountryCode != COUNTRYCODE) 
                return false;	// no German bank account IBAN

			// Accepted only if the bank code is exactly eight numeric digits.
			string sBankCode = tIBAN.BankCode;
			if (String.IsNullOrEmpty(sBankCode) || sBankCode.Length != 8 || !Galvira.Sepa.SepaUtil.IsNumeric(sBankCode)) 
                return false; // invalid bank code

			// A leading 0 or 9, or the 88888888 placeholder, is excluded before the branch check.
			if (sBankCode[0] == '0' || sBankCode[0] == '9' || sBankCode == "88888888") 
                return false; // Not for public use (very likely)

			// Example: 76040061 has '4' in the fourth position and "400" as its branch digits, so
			// it passes.
			if (sBankCode[3] != '4' && sBankCode[3] != '8') 
                return false;  // Filiale Code is 4 or 8 for Commerzbank	(immer 4xx oder 8xx)
			// Branch code 411 is rejected even though its fourth digit is 4.
			if (sBankCode.Substring(3, 3) == "411") 
                return false; // 411 is Commerzbank "central access" code

			return true;
		}
	}
}
