/*
 * Registers one TORVETO bank account product and supplies the contact used to log into it. The
 * constructor adds the product, and OnCreateScraperContact builds a ScraperContactBankingTORVETO
 * that sets the name, bank code and login address and creates a ScraperSessionNewTORVETO. The
 * credit card contact in ScraperNewTORVETO uses the same session class but passes false where this
 * one passes true.
 */
using Galvira.Json;
using Galvira.Sepa;

namespace Galvira.Scraper
{
    internal class ScraperBankingTORVETO : Scraper
    {
        internal static readonly string SCRAPERNAME = Txt.Get("ScraperBankingTORVETO_Name");
        internal static readonly string BANKACCOUNT = Txt.Get("ScraperBankingTORVETO_BankAccount");
        internal const string INTERNET = "https://banking.torveto.de";
        internal const string COUNTRYCODE = "DE";
        internal const string BANKCODE = "12030000";
        internal const string BIC = "BYLADEM1001";

        /// <summary>
        /// Passes 10 to the base constructor, where ScraperNewTORVETO passes 100 for its credit card
        /// products.
        /// </summary>
        public ScraperBankingTORVETO() : base(ScraperBankingTORVETO.SCRAPERNAME, SCRAPERPRIORITY_LOW)
        {
            // The bank code array holds one entry, the same 12030000 that ScraperNewTORVETO uses
            // for its card contact.
            AddBankAccountProduct(ScraperBankingTORVETO.BANKACCOUNT, "Torveto", ScraperBankingTORVETO.INTERNET, ScraperBankingTORVETO.COUNTRYCODE, new string[] { ScraperBankingTORVETO.BANKCODE });
        }

        /// <summary>
        /// The account argument is not read, so every account gets an identical contact.
        /// </summary>
        public override IScraperContact OnCreateScraperContact(SepaAccount aAcct)
        {
            return new ScraperContactBankingTORVETO();
        }
    }

    internal class ScraperContactBankingTORVETO : ScraperContact
    {
        /// <summary>
        /// Unlike the credit card contact, this one uses the Bank service type and also declares
        /// SupportsLoginDecoupledPolling.
        /// </summary>
        public ScraperContactBankingTORVETO() : base(ScraperBankingTORVETO.SCRAPERNAME, ScraperAccountServiceTypes.Bank,
            ScraperAuthentication.UserPassword, ScraperCapabilities.ImplementsBalance
            | ScraperCapabilities.ImplementsStatement | ScraperCapabilities.ImplementsDocuments | ScraperCapabilities.SupportsLoginDecoupledPolling)
        {
            ProductName = ScraperBankingTORVETO.BANKACCOUNT;
            BankCode = ScraperBankingTORVETO.BANKCODE;
            LoginURL = ScraperBankingTORVETO.INTERNET;
        }

        public override JsonObject Profile 
        {
            get
            {
                // A new object is built on each get, so changes to a returned profile do not carry
                // over.
                return new JsonObject
                {
                    ["UserIDLabel"] = Txt.Get("ScraperContactBankingTORVETO_UserIDLabel"),
                    ["PasswordLabel"] = Txt.Get("ScraperContactBankingTORVETO_PasswordLabel"),
                };
            }
        }

        public override ScraperSession OnCreateSession()
        {
            return new ScraperSessionNewTORVETO(true);
        }
    }
}
