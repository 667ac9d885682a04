/*
 * Classifies characters and strings against SwiftCharsets flag combinations, and transliterates
 * text before a SEPA charset step. The per-kind helpers all delegate to IsInCharset(char, ...),
 * and the string overload applies that check to every character.
 */
using System;
using Galvira.Sepa;

namespace Galvira.Swift
{
    public static class SwiftCharset
    {
        public static bool IsNumeric(char ch)
        {
            return IsInCharset(ch, SwiftCharsets.Numeric);
        }

        public static bool IsNumeric(string s)
        {
            return IsInCharset(s, SwiftCharsets.Numeric);
        }

        public static bool IsAlpha(char ch)
        {
            return IsInCharset(ch, SwiftCharsets.Alpha);
        }

        public static bool IsAlpha(string s)
        {
            return IsInCharset(s, SwiftCharsets.Alpha);
        }

        public static bool IsAlphaNumeric(char ch)
        {
            return IsInCharset(ch, SwiftCharsets.AlphaNumeric);
        }

        public static bool IsAlphaNumeric(string s)
        {
            return IsInCharset(s, SwiftCharsets.AlphaNumeric);
        }

        public static bool IsDecimal(char ch)
        {
            return IsInCharset(ch, SwiftCharsets.Decimal);
        }

        public static bool IsDecimal(string s)
        {
            return IsInCharset(s, SwiftCharsets.Decimal);
        }

        public static bool IsSwift(char ch)
        {
            return IsInCharset(ch, SwiftCharsets.All);
        }

        public static bool IsSwift(string s)
        {
            return IsInCharset(s, SwiftCharsets.All);
        }

        /// <summary>
        /// Returns true only if every character passes, so an empty string passes and callers that
        /// need content must check its length themselves.
        /// </summary>
        public static bool IsInCharset(string s, SwiftCharsets nCharset)
        {
            foreach (char ch in s)
            {
                if (!IsInCharset(ch, nCharset))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Equality with All is tested first and accepts CR, LF and 0x20 through 0xFE. Any other
        /// value is treated as flags, and a character passes if it falls in the range of any flag
        /// set among Numeric, Alpha, Comma, Blank and LowerAlpha; flags not tested here accept
        /// nothing.
        /// </summary>
        public static bool IsInCharset(char ch, SwiftCharsets nCharset)
        {
            if (nCharset == SwiftCharsets.All)
                return ch == 0xD || ch == 0xA || (ch >= 0x20 && ch < 0xFF);

            if (((nCharset & SwiftCharsets.Numeric) != 0) && ch >= '0' && ch <= '9')
                return true;

            if (((nCharset & SwiftCharsets.Alpha) != 0) && ch >= 'A' && ch <= 'Z')
                return true;

            if (((nCharset & SwiftCharsets.Comma) != 0) && ch == ',')
                return true;

            if (((nCharset & SwiftCharsets.Blank) != 0) && ch == ' ')
                return true;

            if (((nCharset & SwiftCharsets.LowerAlpha) != 0) && ch >= 'a' && ch <= 'z')
                return true;

            return false;
        }

        /// <summary>
        /// Null or empty text is returned as given. German umlauts and sharp s are turned into
        /// two-letter forms first, so those letters reach SepaUtil.EnforceCharset already replaced
        /// and are not left to that call; "Grüße" becomes "Gruesse" before it.
        /// </summary>
        internal static string Enforce(string sText)
        {
            if (String.IsNullOrEmpty(sText))
                return sText;

            sText = sText.Replace("ä", "ae");
            sText = sText.Replace("ö", "oe");
            sText = sText.Replace("ü", "ue");
            sText = sText.Replace("ß", "ss");
            sText = sText.Replace("Ä", "AE");
            sText = sText.Replace("Ö", "OE");
            sText = sText.Replace("Ü", "UE");
            sText = sText.Replace("ẞ", "SS");

            sText = SepaUtil.EnforceCharset(sText, '.');

            return sText;
        }
    }
}
