/*
 * Sets up one bank's scraper. The constructor registers a bank account product and a credit card
 * product with the base Scraper, and both share LOGINURL. OnCreateScraperContact builds the
 * contact object for a given account and copies that account's German bank code into it.
 * SCRAPERNAME and DISPLAYNAME are read from Txt once, when the class is first initialized.
 */
using Galvira.Interweb;
using Galvira.Sepa;

namespace Galvira.Scraper
{
    /// <summary>
    /// This scraper is dedicated to VW Bank.
    /// </summary>
    public class ScraperVWBank : Scraper
    {
        internal static readonly string SCRAPERNAME = Txt.Get("ScraperVWBank_ScraperName");
        internal static readonly string DISPLAYNAME = Txt.Get("ScraperVWBank_DisplayName");

        internal const string COUNTRYCODE = "DE";
        internal const string BANKCODE = "27020000";
        internal const string BIC = "VOWADE2BXXX";
        internal const string LOGINURL = "https://banking.vwfs.de/";

        public ScraperVWBank()
              : base(SCRAPERNAME, SCRAPERPRIORITY_NORMAL)
        {
            this.AddBankAccountProduct(Txt.Get("ScraperVWBank_DisplayName_Acct"),
                                       "VWBank",
                                       LOGINURL,
                                       COUNTRYCODE,
                                       BANKCODE);

            this.AddCreditCardProduct(Txt.Get("ScraperVWBank_DisplayName_Visa"),
                                      "VWBank",
                                      LOGINURL,
                                      ISSUERCODE_VW_VISA_STANDARD);
        }

        internal const string ISSUERCODE_VW_VISA_STANDARD = "487100";

        /// <summary>
        /// A null account gives a null contact. Otherwise BankCode is the account's GermanBankCode
        /// exactly as given, with no fallback to BANKCODE when it is missing.
        /// </summary>
        public override IScraperContact OnCreateScraperContact(SepaAccount aAcct)
        {
            if (aAcct == null)
                return null;

            string sBankCode  = aAcct.GermanBankCode;
            return new ScraperContactVWBank() { BankCode = sBankCode };
        }
    }
}
