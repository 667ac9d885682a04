/*
 * Registers one bank-account product with the base Scraper under localized names, tied to a login
 * URL, a country code and a single bank code. For any account of that product it creates a
 * ScraperContactSuresseDirektBank that does not depend on the given account.
 */
using Galvira.Sepa;

namespace Galvira.Scraper
{
    /// <summary>
    /// Scraper for Suresse Banques fuer Direktbank.
    /// </summary>
    public class ScraperSuresseDirektBank : Scraper
    {
        #region Constants

        /// <summary>
        /// Both names are looked up through Txt once, when the type is initialized, not per
        /// instance.
        /// </summary>
        internal static readonly string SCRAPERNAME = Txt.Get("ScraperSuresseDirektBank_ScraperName");
        internal static readonly string TAGESGELDNAME = Txt.Get("ScraperSuresseDirektBank_Tagesgeld");

        internal const string LOGINURL    = "https://secure.suressedirektbank.de/mdib-de/session";

        internal const string COUNTRYCODE = "BE";
        internal const string BANKCODE    = "176";
        internal const string BIC         = "BSCHBEBBRET";

        #endregion
        
        //--------------------------------------- ScraperSuresseDirektBank --------------------------------------

        /// <summary>
        /// Constructor
        /// </summary>
        public ScraperSuresseDirektBank() : base(SCRAPERNAME, SCRAPERPRIORITY_NORMAL)
        {
            // Accounts are matched to this product by COUNTRYCODE plus the single BANKCODE listed.
            AddBankAccountProduct(TAGESGELDNAME, "SuresseDirektBank", LOGINURL, COUNTRYCODE, new string[] { BANKCODE });
        }

        //--------------------------------------- Scraper --------------------------------------

        public override IScraperContact OnCreateScraperContact(SepaAccount aAcct)
        {
            return new ScraperContactSuresseDirektBank();
        }
    }

}
