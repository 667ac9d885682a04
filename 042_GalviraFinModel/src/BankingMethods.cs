using System;


namespace Galvira.FinModel
{
#if BANKINGMETHODS_V1 // the older enum; BankingMethods.Flags.cs is the one built, this file gives its converter

    /// <summary>
    /// Banking Methods
    /// </summary>
    /// 
    public enum BankingMethods
    {
        /// <summary>
        /// Offline Banking.
        /// </summary>
        Offline,

        /// <summary>
        /// HTML Screen-Scraping.
        /// </summary>
        Scraper,

        /// <summary>
        /// Paypal NVP API.
        /// </summary>
        PayPalNVP,


        /// <summary>
        /// Proprietary protocol, probably based on HTML Screen-Scraping.
        /// </summary>
        SecretProtocol,


        /// <summary>
        /// FinTS3/HBCI+ with TAN Generator (serverless TAN processes).
        /// </summary>
        FinTSTan,

        /// <summary>
        /// FinTS3/HBCI+ with PIN/TAN Generator (connect TAN generator by optical PhotoTAN interface or HHD-USB).
        /// </summary>
        FinTSKeys,

        /// <summary>
        /// FinTS3/HBCI+ with encrypted FinTS3/HBCI+ Keys (*.fbk/*.hbci).
        /// </summary>
        FinTSKeyFile,

        /// <summary>
        /// FinTS3/HBCI+ with FinTS3/HBCI+ Keys stored on smart card (HBCI card from DDV).
        /// </summary>
        FinTSSmartCard,

        /// <summary>
        /// EBICS with keys.
        /// </summary>
        EbicsKeys,

        /// <summary>
        /// EBICS with keys stored in local file.
        /// </summary>
        EbicsKeyFile,

        /// <summary>
        /// EBICS with keys stored in smart card.
        /// </summary>
        EbicsSmartCard,
    }
#endif

    /// <summary>
    /// Converter for banking methods.
    /// </summary>
    /// 
    public static class BankingMethodsConverter
    {
        /// <summary>
        /// Returns a textual name for a given banking methods.
        /// </summary>
        ///
        public static string GetName(BankingMethods nMethod)
        {
            string sTxt = null;

            // SecretProtocol has no case here, so it yields null.
            switch (nMethod)
            {
                case BankingMethods.Offline: sTxt = Txt.Get("BankingMethods_Offline"); break;
                case BankingMethods.Scraper: sTxt = Txt.Get("BankingMethods_Scraper"); break;
                case BankingMethods.PayPalNVP: sTxt = Txt.Get("BankingMethods_PayPalNVP"); break;
                case BankingMethods.FinTSTan: sTxt = Txt.Get("BankingMethods_FinTSTan"); break;
                case BankingMethods.FinTSKeys: sTxt = Txt.Get("BankingMethods_FinTSKeys"); break;
                case BankingMethods.FinTSKeyFile: sTxt = Txt.Get("BankingMethods_FinTSKeyFile"); break;
                case BankingMethods.FinTSSmartCard: sTxt = Txt.Get("BankingMethods_FinTSSmartCard"); break;
                case BankingMethods.EbicsKeys: sTxt = Txt.Get("BankingMethods_EbicsKeys"); break;
                case BankingMethods.EbicsKeyFile: sTxt = Txt.Get("BankingMethods_EbicsKeyFile"); break;
                case BankingMethods.EbicsSmartCard: sTxt = Txt.Get("BankingMethods_EbicsSmartCard"); break;
                case BankingMethods.CSV: sTxt = Txt.Get("BankingMethods_CSV"); break;
                case BankingMethods.OFX: sTxt = Txt.Get("BankingMethods_OFX"); break;
            }

            return sTxt;
        }

        /// <summary>
        /// Returns a new description for a given banking methods.
        /// </summary>
        ///
        public static string GetNewDescription(BankingMethods nMethod)
        {
            string sTxt = null;

            // Same as GetName, SecretProtocol yields null.
            switch (nMethod)
            {
                case BankingMethods.Offline: sTxt = Txt.Get("BankingMethods_New_Offline"); break;
                case BankingMethods.Scraper: sTxt = Txt.Get("BankingMethods_New_Scraper"); break;
                case BankingMethods.PayPalNVP: sTxt = Txt.Get("BankingMethods_New_PayPalNVP"); break;
                case BankingMethods.FinTSTan: sTxt = Txt.Get("BankingMethods_New_FinTSTan"); break;
                case BankingMethods.FinTSKeys: sTxt = Txt.Get("BankingMethods_New_FinTSKeys"); break;
                case BankingMethods.FinTSKeyFile: sTxt = Txt.Get("BankingMethods_New_FinTSKeyFile"); break;
                case BankingMethods.FinTSSmartCard: sTxt = Txt.Get("BankingMethods_New_FinTSSmartCard"); break;
                case BankingMethods.EbicsKeys: sTxt = Txt.Get("BankingMethods_New_EbicsKeys"); break;
                case BankingMethods.EbicsKeyFile: sTxt = Txt.Get("BankingMethods_New_EbicsKeyFile"); break;
                case BankingMethods.EbicsSmartCard: sTxt = Txt.Get("BankingMethods_New_EbicsSmartCard"); break;
                case BankingMethods.CSV: sTxt = Txt.Get("BankingMethods_New_CSV"); break;
                case BankingMethods.OFX: sTxt = Txt.Get("BankingMethods_New_OFX"); break;
            }

            return sTxt;
        }
    }
}
