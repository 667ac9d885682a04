/*
 * Registers four credit-card products for one bank code, each with its own display text, short
 * label and login address, and creates a default contact for every account.
 */
using System.Runtime.Serialization.Json;
using Galvira.Json;

namespace Galvira.Scraper
{
    public class ScraperBWBank : Scraper
	{
        internal static readonly string NAME = Txt.Get("ScraperBWBank_Name");

		internal const string BANKCODE = "60050101";

		internal const string LOGIN_PAYBACK = "https://kso.bw-bank.de/KSOClient/payback/login";
		internal const string LOGIN_BWBANK = "https://kso.bw-bank.de/KSOClient/bwbank/login";

        internal const string KSO_MANDANT_PAYBACK = "ksopb";
        internal const string KSO_MANDANT_BWBANK = "ksobwb";

        //=== CTOR ==============================================================

        public ScraperBWBank()
            : base(NAME, SCRAPERPRIORITY_NORMAL)
		{
			// The first product uses the first login address and the other three share the second;
			// the last two also share the same short label.
			AddCreditCardProduct(Txt.Get("ScraperBWBank_DisplayNamePaybackVisa"), "Payback", LOGIN_PAYBACK, "424201");
			AddCreditCardProduct(Txt.Get("ScraperBWBank_DisplayNameMercedes"), "Mercedes", LOGIN_BWBANK, "427208");
			AddCreditCardProduct(Txt.Get("ScraperBWBank_DisplayNameBWBankSpecial"), "BwBk", LOGIN_BWBANK, "554267");
            AddCreditCardProduct(Txt.Get("ScraperBWBank_DisplayNameVDE"), "BwBk", LOGIN_BWBANK, "427316");
        }

		//=== OVERRIDES ========================================================

		public override IScraperContact OnCreateScraperContact(Galvira.Sepa.SepaAccount aAcct)
		{
			// Returns a contact with its defaults only; the account argument is not read.
			return new ScraperContactBWBank();
		}
    }
}
