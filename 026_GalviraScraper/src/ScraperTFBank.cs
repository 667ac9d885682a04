/*
 * Registers two products with the base Scraper: a bank-account product matched by the predicate
 * _IsTagesgeldAcct, and a credit-card product matched by two issuer codes. Both share the same
 * internet URL. Every account of either product gets a plain ScraperContactTFBank; the account
 * passed in is not used.
 */
using Galvira.Interweb;
using Galvira.Sepa;

namespace Galvira.Scraper
{
    /// <summary>
    /// Scraper for TFBank Tagesgeld und Creditcard.
    /// </summary>
    public class ScraperTFBank : Scraper
    {
        #region Constants

        /// <summary>
        /// Names come from Txt once, at type initialization.
        /// </summary>
        internal static readonly string SCRAPERNAME    = Txt.Get("ScraperTFBank_ScraperName");
        internal static readonly string TAGESGELDNAME  = Txt.Get("ScraperTFBank_Tagesgeld");
        internal static readonly string CREDITCARDNAME = Txt.Get("ScraperTFBank_CreditCard");
        internal static readonly string BANKNAME       = Txt.Get("ScraperTFBank_BankName");

        internal const string INTERNET = "https://meine.tfbank.de/login";

        /// <summary>
        /// Public, and the only IBAN the bank-account product accepts.
        /// </summary>
        public const string IBAN = "DE06202208000000024118";
        
        internal const string COUNTRYCODE = "DE";
        internal const string BANKCODE    = "20220800";
        internal const string ACCTNO      = "24118";
        internal const string BIC         = "SXPYDEHH";

        internal const string ISSUERCODE_517625 = "517625";
        internal const string ISSUERCODE_512111 = "512111";
        
        #endregion
        
        //--------------------------------------- ScraperTFBank --------------------------------------

        /// <summary>
        /// Constructor
        /// </summary>
        public ScraperTFBank() : base(SCRAPERNAME, SCRAPERPRIORITY_NORMAL)
        {
            // Unlike the other products, this one is selected by a predicate instead of a country
            // code and bank code list.
            AddBankAccountProduct(TAGESGELDNAME, "TFBank", INTERNET, _IsTagesgeldAcct);
            AddCreditCardProduct(CREDITCARDNAME, "TFBank", INTERNET, new string[] { ISSUERCODE_517625, ISSUERCODE_512111 });
        }

        //--------------------------------------- Scraper --------------------------------------

        public override IScraperContact OnCreateScraperContact(SepaAccount aAcct)
        {
            return new ScraperContactTFBank();
        }

        /// <summary>
        /// Exact string comparison, so only an account whose IBAN text equals the constant matches;
        /// any other IBAN is rejected by this product.
        /// </summary>
        private static bool _IsTagesgeldAcct(SepaIBAN tIBAN)
        {
            return tIBAN.IBAN == IBAN;
        }
        
    }
}
