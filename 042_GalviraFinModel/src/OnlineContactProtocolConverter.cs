/*
 * Maps each online contact protocol to a fixed tag string and to a localized display name, both
 * chosen by a switch over the protocol value.
 */
namespace Galvira.FinModel
{
    public static class OnlineContactProtocolConverter
    {
        /// <summary>
        /// ScreenScraping maps to the tag XS2A, and any protocol the switch does not list returns
        /// null.
        /// </summary>
        public static string    GetTagName(OnlineContactProtocol nProtocol)
        {
            string  sTagName = null;

            switch (nProtocol)
            {
                case OnlineContactProtocol.FinTS: sTagName = "FinTS"; break;
                case OnlineContactProtocol.EBICS: sTagName = "EBICS"; break;
                case OnlineContactProtocol.ScreenScraping: sTagName = "XS2A"; break;
                case OnlineContactProtocol.PayPal: sTagName = "PayPal"; break;
                case OnlineContactProtocol.SpoolerFolder: sTagName = "Spooler"; break;
            }

            return sTagName;
        }

        public static string    GetName(OnlineContactProtocol nProtocol)
        {
            // Starts from the localized unknown-protocol text, which stays for any value the
            // switch does not list.
            string  sName = Txt.Get("OnlineContactProtocol_Unknown");

            switch (nProtocol)
            {
                case OnlineContactProtocol.FinTS: sName = Txt.Get("OnlineContactProtocol_FinTS"); break;
                case OnlineContactProtocol.EBICS: sName = Txt.Get("OnlineContactProtocol_EBICS"); break;
                case OnlineContactProtocol.ScreenScraping: sName = Txt.Get("OnlineContactProtocol_XS2A"); break;
                case OnlineContactProtocol.PayPal: sName = Txt.Get("OnlineContactProtocol_PayPal"); break;
                case OnlineContactProtocol.SpoolerFolder: sName = Txt.Get("OnlineContactProtocol_SpoolerFolder"); break;
            }

            return sName;
        }
    }
}
