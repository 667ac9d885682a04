/*
 * Registers one bank-account product under a fixed German country and bank code, and builds
 * contacts whose bank code is taken from the account being added.
 */
using System.Runtime.Serialization.Json;
using Galvira.Json;
using Galvira.Sepa;

namespace Galvira.Scraper
{
    public class ScraperBBVA : Scraper
    {
        internal static readonly string NAME = Txt.Get("ScraperBBVA_Name");
        internal static readonly string PRODUCTNAME = Txt.Get("ScraperBBVA_DisplayName");
        internal const string INTERNET_LOGIN = "https://mobile.bbva.de/";
        internal const string COUNTRYCODE_DE = "DE";
        internal const string BANKCODE_DE = "50031900";

        public ScraperBBVA()
            : base(NAME, SCRAPERPRIORITY_NORMAL)
        {
            AddBankAccountProduct(PRODUCTNAME, "BBVA", INTERNET_LOGIN, COUNTRYCODE_DE, BANKCODE_DE);
        }

        public override IScraperContact OnCreateScraperContact(SepaAccount aAcct)
        {
            string sBankCode;

            SepaIBAN tIBAN = aAcct.IBAN;
            // When the account has no IBAN, the German bank code stored on the account is used;
            // otherwise the bank code is read from the IBAN.
            if (tIBAN.IsNull)
                sBankCode = aAcct.GermanBankCode;
            else
                sBankCode = tIBAN.BankCode;

            return new ScraperContactBBVA() { BankCode = sBankCode };
        }
    }
}
