using System;

using Galvira.Json;
using Galvira.Sepa;

namespace Galvira.Scraper
{
    /// <summary>
    /// TORVETO New code, allow multiple credit card products
    /// </summary>
    public class ScraperNewTORVETO : Scraper
    {
        /// <summary>
        /// The new modifier hides a NAME member inherited from Scraper; code reading NAME through a
        /// Scraper reference sees the base value, not this text.
        /// </summary>
        internal new static readonly string NAME = Txt.Get("ScraperNewTORVETO_Name");
        public const string INTERNET_TORVETO      = "https://banking.torveto.de";
        public const string INTERNET_HILTON   = "https://hilton.torveto.de";
        public const string INTERNET_MILES    = "https://www.miles-and-more.kartenabrechnung.de";
        public const string INTERNET_PORSCHE  = "https://www.porsche.kartenabrechnung.de";
        public const string BANKCODE_TORVETO      = "12030000";
        /// <summary>
        /// Hilton, Porsche and TORVETO share bank code 12030000; only Miles and More uses a different
        /// one.
        /// </summary>
        public const string BANKCODE_HILTON   = "12030000";
        public const string BANKCODE_MILES    = "99931401";
        public const string BANKCODE_PORSCHE  = "12030000";
        internal const string ISSUERCODE_TORVETO_VISA_499897 = "499897";
        internal const string ISSUERCODE_TORVETO_VISA_474843 = "474843";
        internal const string ISSUERCODE_TORVETO_VISA_493000 = "493000";
        internal const string ISSUERCODE_TORVETO_BUSINESS_499898 = "499898";
        internal const string ISSUERCODE_TORVETO_MASTERCARD_540850 = "540850";
        internal const string ISSUERCODE_TORVETO_DEBIT = "422174";
        /// <summary>
        /// These nine-digit prefixes begin with 499897, which also appears in the TORVETO Visa list, so
        /// a Hilton card number matches both prefixes.
        /// </summary>
        internal const string ISSUERCODE_HILTON_499897070 = "499897070";
        internal const string ISSUERCODE_HILTON_499897071 = "499897071";
        internal const string ISSUERCODE_MILES = "523400";
        internal const string ISSUERCODE_MILES_GOLD = "531000";
        internal const string ISSUERCODE_MILES_SENATOR = "531001";
        internal const string ISSUERCODE_MILES_FREQUENTTRAVELLER = "531002";
        internal const string ISSUERCODE_MILES_HON = "531003";
        internal const string ISSUERCODE_MILES_RC = "510059";
        /// <summary>
        /// Porsche prefixes are eight digits and begin with 531000, the Miles and More Gold prefix,
        /// so these cards match both products too.
        /// </summary>
        internal const string ISSUERCODE_PORSCHE_53100081 = "53100081";
        internal const string ISSUERCODE_PORSCHE_53100083 = "53100083";

        /// <summary>
        /// Products are added most specific first: Hilton and Porsche, with their longer prefixes,
        /// come before the TORVETO Visa and Miles and More lists whose shorter prefixes they extend.
        /// </summary>
        public ScraperNewTORVETO() : base(ScraperNewTORVETO.NAME, SCRAPERPRIORITY_NORMAL)
        {
            AddCreditCardProduct(Txt.Get("ScraperNewTORVETO_DisplayName_HiltonVisa"), "Hilton", ScraperNewTORVETO.INTERNET_HILTON,
                new string[] { ScraperNewTORVETO.ISSUERCODE_HILTON_499897070, ScraperNewTORVETO.ISSUERCODE_HILTON_499897071 });

            AddCreditCardProduct(Txt.Get("ScraperNewTORVETO_DisplayName_PorscheCardS"), "Porsche", ScraperNewTORVETO.INTERNET_PORSCHE,
                new String[] { ScraperNewTORVETO.ISSUERCODE_PORSCHE_53100081, ScraperNewTORVETO.ISSUERCODE_PORSCHE_53100083 });
            
            // The three TORVETO card products share the key "TorvetoCc" and the banking login address and
            // differ only in display name and prefixes.
            AddCreditCardProduct(Txt.Get("ScraperNewTORVETO_DisplayName_TORVETOVisa"), "TorvetoCc", ScraperNewTORVETO.INTERNET_TORVETO,
                new String[] { ScraperNewTORVETO.ISSUERCODE_TORVETO_VISA_499897, ScraperNewTORVETO.ISSUERCODE_TORVETO_VISA_474843, ScraperNewTORVETO.ISSUERCODE_TORVETO_VISA_493000 });
            
            AddCreditCardProduct(Txt.Get("ScraperNewTORVETO_DisplayName_TORVETOBusinessVisa"), "TorvetoCc", ScraperNewTORVETO.INTERNET_TORVETO,
                new String[] { ScraperNewTORVETO.ISSUERCODE_TORVETO_BUSINESS_499898 });
            
            AddCreditCardProduct(Txt.Get("ScraperNewTORVETO_DisplayName_TORVETOMasterCardGold"), "TorvetoCc", ScraperNewTORVETO.INTERNET_TORVETO,
                new String[] { ScraperNewTORVETO.ISSUERCODE_TORVETO_MASTERCARD_540850 });

            AddCreditCardProduct(Txt.Get("ScraperNewTORVETO_DisplayName_MilesAndMore"), "Lufthansa", ScraperNewTORVETO.INTERNET_MILES,
                new String[] {
                    ScraperNewTORVETO.ISSUERCODE_MILES, 
                    ScraperNewTORVETO.ISSUERCODE_MILES_GOLD, 
                    ScraperNewTORVETO.ISSUERCODE_MILES_SENATOR, 
                    ScraperNewTORVETO.ISSUERCODE_MILES_FREQUENTTRAVELLER, 
                    ScraperNewTORVETO.ISSUERCODE_MILES_HON, 
                    ScraperNewTORVETO.ISSUERCODE_MILES_RC 
                });
        }

        /// <summary>
        /// Every credit card product, including Miles and More, gets the same contact, whose bank
        /// code and login address are always the TORVETO ones.
        /// </summary>
        public override IScraperContact OnCreateScraperContact(SepaAccount aAcct)
        {
            return new ScraperContactNewTORVETO();
        }
    }

    public class ScraperContactNewTORVETO : ScraperContact
    {
        public ScraperContactNewTORVETO() : base(ScraperNewTORVETO.NAME, ScraperAccountServiceTypes.CreditCard,
            ScraperAuthentication.UserPassword, ScraperCapabilities.ImplementsBalance
            | ScraperCapabilities.ImplementsStatement | ScraperCapabilities.ImplementsDocuments)
        {
            // The product name is the scraper name, not the display name of the matched card
            // product.
            ProductName = ScraperNewTORVETO.NAME;
            BankCode = ScraperNewTORVETO.BANKCODE_TORVETO;
            LoginURL = ScraperNewTORVETO.INTERNET_TORVETO;
        }

        public override JsonObject Profile 
        {
            get
            { 
                return new JsonObject
                {
                    ["UserIDLabel"] = Txt.Get("ScraperContactNewTORVETO_UserIDLabel"),
                    ["PasswordLabel"] = Txt.Get("ScraperContactNewTORVETO_PasswordLabel"),
                };  
            }
        }


        public override ScraperSession OnCreateSession()
        {
            return new ScraperSessionNewTORVETO(false);
        }

    }
}
