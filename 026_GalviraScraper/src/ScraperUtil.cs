using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Galvira.Sepa;
using Galvira.Swift;

namespace Galvira.Scraper
{
    /// <summary>
    /// A static utility class with commonly needed helper methods.
    /// </summary>
    public static class ScraperUtil
    {
        /// <summary>
        /// Strips currency symbols and whitespace, then parses with the given format or, for
        /// Unknown, with a format guessed from the last separator. Example: "1.234,56 €" becomes
        /// "1.234,56" and parses as 1234.56 under the German format.
        /// </summary>
        public static decimal ParseValue(string sValue, ScraperDecimalFormat nFormat = ScraperDecimalFormat.Unknown)
        {
            if (sValue == null)
                throw new ArgumentNullException();

            // Removing whitespace here also drops spaces used as group separators, so "1 234,56"
            // reaches the parser as "1234,56".
            sValue = Regex.Replace(sValue, @"[\p{Sc}\s]", string.Empty); // remove currency symbols and whitespace
            if (string.IsNullOrEmpty(sValue))
                throw new FormatException(Txt.Get("ScraperUtil_FormatExceptionEmptyValue"));

            decimal dec;
            switch (nFormat)
            {
                case ScraperDecimalFormat.German:
                    dec = decimal.Parse(sValue, NumberStyles.Currency, g_aGermanNumberFormat);
                    break;
                case ScraperDecimalFormat.US:
                    dec = decimal.Parse(sValue, NumberStyles.Currency, NumberFormatInfo.InvariantInfo);
                    break;
                // Detection can fail; a null provider is turned into a FormatException rather than
                // passed to decimal.Parse.
                case ScraperDecimalFormat.Unknown: // automatic format detection
                    IFormatProvider aFormat = _DetectFormat(sValue);
                    if (aFormat == null)
                        throw new FormatException(Txt.Format("ScraperUtil_FormatExceptionUnknownDecimalFormat", sValue));
                    dec = decimal.Parse(sValue, NumberStyles.Currency, aFormat);
                    break;
                default:
                    throw new ArgumentException("nFormat");
            }
            return dec;
        }

        /// <summary>
        /// ParseValue with German ("1.234,56") or US ("1,234.56") notation.
        /// </summary>
        public static decimal ParseValue(string sValue, bool fGermanFormat)
        {
            return ParseValue(sValue, fGermanFormat ? ScraperDecimalFormat.German : ScraperDecimalFormat.US);
        }

        enum CapsState
        {
            Null,
            Letter,
            WhiteSpace,
            Other
        }

        /// <summary>
        /// Comma decimal and dot grouping in groups of three, so "1.234,56" reads as 1234.56.
        /// </summary>
        private static NumberFormatInfo g_aGermanNumberFormat = new NumberFormatInfo()
        {
            NumberDecimalDigits = 2,
            CurrencyDecimalDigits = 2,
            NumberDecimalSeparator = ",",
            CurrencyDecimalSeparator = ",",
            NumberGroupSeparator = ".",
            CurrencyGroupSeparator = ".",
            NumberGroupSizes = new int[] { 3 },
            CurrencyGroupSizes = new int[] { 3 },
            NegativeSign = "-",
            PositiveSign = "+",
            CurrencySymbol = "€"
        };

        /// <summary>
        /// Same as the German format except the group separator is an apostrophe, so "1'234,56"
        /// reads as 1234.56.
        /// </summary>
        private static NumberFormatInfo g_aSwissNumberFormat = new NumberFormatInfo()
        {
            NumberDecimalDigits = 2,
            CurrencyDecimalDigits = 2,
            NumberDecimalSeparator = ",",
            CurrencyDecimalSeparator = ",",
            NumberGroupSeparator = "'",
            CurrencyGroupSeparator = "'",
            NumberGroupSizes = new int[] { 3 },
            CurrencyGroupSizes = new int[] { 3 },
            NegativeSign = "-",
            PositiveSign = "+",
            CurrencySymbol = "CHF"
        };

        /// <summary>
        /// Returns null when the last non-digit character gives no usable hint, for example a space
        /// or a separator with more than three trailing digits.
        /// </summary>
        private static IFormatProvider _DetectFormat(string sAmount)
        {
            sAmount = sAmount.Trim(); // remove leading and trailing white space
            // A lone sign is kept so that a one-character string is not reduced to empty.
            if (sAmount.Length >= 2)
            {
                if (sAmount[0] == '+' || sAmount[0] == '-') // skip leading sign
                    sAmount = sAmount.Substring(1).Trim();
            }

            // Work from the end of the amount string, toward the front. The first non-digit
            // character encountered should provide a strong hint for the number format.
            int nDecimalDigits = 0; // how many digits after the suspected decimal separator?
            char chSeparator = '\0';

            // Scans from the end: the trailing digits after the rightmost non-digit decide whether
            // that character is a decimal or a group separator.
            for (int i = sAmount.Length - 1; i >= 0; i--)
            {
                char ch = sAmount[i];
                if (ch < '0' || ch > '9') // not a digit
                {
                    chSeparator = ch;
                    nDecimalDigits = sAmount.Length - i - 1;
                    break;
                }
            }

            // Only digits remain, so any format parses it; the invariant format is used.
            if (chSeparator == '\0') // no separator
                return NumberFormatInfo.InvariantInfo;

            // Zero to two trailing digits is taken as a decimal part: "12,5" is German and "12.50"
            // is invariant. An apostrophe here falls through to null.
            if (nDecimalDigits <= 2) // probably the decimals should be there!
            {
                switch (chSeparator)
                {
                    case ',': return g_aGermanNumberFormat;
                    case '.': return NumberFormatInfo.InvariantInfo;
                }
            }
            else if (nDecimalDigits == 3) // probably a thousands separator
            {
                switch (chSeparator)
                {
                    case ',': return NumberFormatInfo.InvariantInfo;
                    case '.': return g_aGermanNumberFormat;
                    case '\'': return g_aSwissNumberFormat;
                }
            }

            return null;
        }

        /// <summary>
        /// sOrder must be a three-letter string containing D, M and Y, and it gives the field
        /// order, e.g. "DMY" for "31.12.2023". Empty input returns DateTime.MinValue.
        /// </summary>
        public static DateTime ParseDate(string sDate, string sOrder = "DMY")
        {
            // Validate sOrder
            if (sOrder == null)
                throw new ArgumentNullException();
            if (sOrder.Length != 3)
                throw new ArgumentException();
            int nPosD = sOrder.IndexOf('D');
            int nPosM = sOrder.IndexOf('M');
            int nPosY = sOrder.IndexOf('Y');
            if (nPosD < 0 || nPosM < 0 || nPosY < 0)
                throw new ArgumentException();

            sDate = Trim(sDate);
            if (string.IsNullOrEmpty(sDate))
                return DateTime.MinValue;

            // Automatically detect ISO date format
            Regex aIso = new Regex(@"^\d{4}-\d{2}-\d{2}$");
            // Strict yyyy-MM-dd input overrides sOrder, so ISO dates parse whatever order the
            // caller passed.
            if (aIso.IsMatch(sDate))
            {
                sOrder = "YMD";
                nPosY = 0;
                nPosM = 1;
                nPosD = 2;
            }

            // The separator is matched by '.', so any character is accepted between fields, and
            // trailing text such as a time is ignored.
            Regex      aParse = new Regex(@"^(\d{1,4}).(\d{1,4}).(\d{1,4})");
            Match      aMatch = aParse.Match(sDate);
            if (!aMatch.Success)
                throw new FormatException(Txt.Format("ScraperUtil_FormatExceptionDate", sDate));

            int nDay   = int.Parse(aMatch.Groups[1 + nPosD].Value);
            int nMonth = int.Parse(aMatch.Groups[1 + nPosM].Value);
            int nYear  = int.Parse(aMatch.Groups[1 + nPosY].Value);

            // An all-zero date stands for an unknown date
            if (nDay == 0 && nMonth == 0 && nYear == 0)
                return DateTime.MinValue;

            // Two-digit years pivot at 80: "05" becomes 2005 and "85" becomes 1985. Values of 100
            // and above are kept as given and then must fall in 1000..9999.
            if (nYear < 80) // two-digit years: anything below 80 is 21st century
                nYear += 2000;
            else if (nYear >= 80 && nYear < 100)
                nYear += 1900;

            // Check for valid year, month and day ranges
            if (nDay < 1 || nDay > 31 || nMonth < 1 || nMonth > 12 || nYear < 1000 || nYear > 9999)
                throw new FormatException(Txt.Format("ScraperUtil_FormatExceptionDate", sDate));

            // Avoid erroneous exception if day is too large, e.g. Feb 31st
            if (nDay > 28)
            {
                // Clamps to the month end, so 31.02.2023 becomes 28.02.2023 and 30.02.2024 becomes
                // 29.02.2024.
                int nDaysInMonth = DateTime.DaysInMonth(nYear, nMonth);
                if (nDay > nDaysInMonth)
                    nDay = nDaysInMonth;
            }

            return new DateTime(nYear, nMonth, nDay);
        }

        public static string Trim(string s, int nMaxLength = int.MaxValue)
        {
            return Txt.Trim(s, nMaxLength);
        }

        public static string NullTrim(string s, int nMaxLength = int.MaxValue)
        {
            return Txt.NullTrim(s, nMaxLength);
        }

        public static string Squeeze(string s)
        {
            return Txt.Squeeze(s);
        }

        /// <summary>
        /// Collapses each run of whitespace into one space after trimming. Example: "a \t\n b"
        /// becomes "a b". Null or empty input is returned unchanged.
        /// </summary>
        public static string CoalesceSpaces(string sText)
        {
            sText = Trim(sText);
            if (string.IsNullOrEmpty(sText))
                return sText;

            int nLength = sText.Length;
            StringBuilder aBuilder = new StringBuilder(nLength);

            CapsState eState = CapsState.Null;

            for (int i = 0; i < nLength; i++)
            {
                char ch = sText[i];
                if (char.IsWhiteSpace(ch))
                {
                    // Only the first whitespace character of a run is written, and it is
                    // normalised to a plain space.
                    if (eState == CapsState.WhiteSpace) // ignore repetition before adding to buffer
                        continue;

                    eState = CapsState.WhiteSpace;
                    ch = ' ';
                }
                else
                {
                    eState = CapsState.Other;
                }

                aBuilder.Append(ch);
            }

            return aBuilder.ToString();
        }

        /// <summary>
        /// Checks UTF-8 data for validity, including overlong sequences
        /// </summary>
        /// <param name="vbData">buffer with UTF8 content to be checked</param>
        /// <param name="nOffset">index with potential start of UTF-8 sequence</param>
        /// <param name="nLength">maximum number of bytes to check</param>
        public static bool IsValidUTF8(byte[] vbData, int nOffset, int nLength)
        {
            int  nNumAdditionalBytes = 0; // number of additional continuation bytes needed
            bool bIsValidUTF8        = true;

            // The caller must keep nOffset + nLength within vbData; no bounds check is made here.
            for (int i = nOffset; i < nOffset + nLength; i++)
            {
                byte b = vbData[i];

                if (nNumAdditionalBytes > 0) // a previous byte indicated number of additional bytes
                {
                    if (b < 0x80 || b >= 0xC0) // not a continuation byte
                    {
                        bIsValidUTF8 = false;
                        break;
                    }

                    nNumAdditionalBytes--; // good continuation byte, keep going
                    continue;
                }

                // Lead bytes C0 and C1 (overlong two-byte forms) and F5..FF are rejected. Overlong
                // three- and four-byte forms and surrogate code points are not checked.
                if (b >= 0x80) // check validity of UTF-8 leading byte
                {
                    if (b >= 0xc2 && b <= 0xf4)
                    {
                        if (b < 0xe0)
                            nNumAdditionalBytes = 1;
                        else if (b < 0xf0)
                            nNumAdditionalBytes = 2;
                        else
                            nNumAdditionalBytes = 3;
                    }
                    else // not valid as leader byte
                    {
                        bIsValidUTF8 = false;
                        break;
                    }
                }
            }

            // A multi-byte sequence cut off by the end of the range counts as invalid.
            if (nNumAdditionalBytes > 0)
                bIsValidUTF8 = false;

            return bIsValidUTF8;
        }

        /// <summary>
        /// Leading zeros are ignored, so "0001234" equals "1234". A null on either side gives
        /// false, even when both are null.
        /// </summary>
        public static bool AcctNoCompare(string sAcctNo1, string sAcctNo2)
        {
            if (sAcctNo1 == null || sAcctNo2 == null)
                return false;
            sAcctNo1 = sAcctNo1.TrimStart('0');
            sAcctNo2 = sAcctNo2.TrimStart('0');
            return sAcctNo1 == sAcctNo2;
        }

        /// <summary>
        /// Valid German account numbers are left-padded with zeros to ten digits, e.g. "1234567"
        /// becomes "0001234567"; other values are only squeezed.
        /// </summary>
        public static string FormatAcctNo(string sAcctNo)
        {
            sAcctNo = Squeeze(sAcctNo);
            if (IsValidGermanAcctNo(sAcctNo))
            {
                // German account numbers need to be harmonized to length 10
                sAcctNo = sAcctNo.TrimStart('0');
                return new string('0', MAXGERMANACCTNOLENGTH - sAcctNo.Length) + sAcctNo;
            }
            return sAcctNo;
        }

        public const int MAXGERMANACCTNOLENGTH = 10;

        /// <summary>
        /// Length is checked after stripping leading zeros, so a value may be longer than ten
        /// characters if the extra characters are zeros. At least two significant digits are
        /// required.
        /// </summary>
        public static bool IsValidGermanAcctNo(string sAcctNo)
        {
            if (string.IsNullOrEmpty(sAcctNo))
                return false;
            sAcctNo = sAcctNo.TrimStart('0');
            if (sAcctNo.Length < 2 || sAcctNo.Length > MAXGERMANACCTNOLENGTH || !Galvira.Sepa.SepaUtil.IsNumeric(sAcctNo))
                return false;
            return true;
        }

        public static bool IsValidGermanBankCode(string sBankCode)
        {
            if (string.IsNullOrEmpty(sBankCode))
                return false;
            if (sBankCode.Length != 8 || !Galvira.Sepa.SepaUtil.IsNumeric(sBankCode))
                return false;
            return true;
        }

        /// <summary>
        /// Credit card numbers are sometimes masked, e.g. "234500*******1234". In such cases, only the
        /// first 6 and last 4 digits are visible.
        /// </summary>
        public static bool IsMaskedCreditCardNo(string sCreditCardNo, string sMaskedCreditCardNo, char chMaskChar = '*')
        {
            // Lengths must match exactly, and a mask character matches any digit.
            if (string.IsNullOrEmpty(sCreditCardNo) || string.IsNullOrEmpty(sMaskedCreditCardNo))
                return false;
            int nLength = sCreditCardNo.Length;
            if (nLength != sMaskedCreditCardNo.Length)
                return false;
            for (int i = 0; i < nLength; i++)
            {
                if (sMaskedCreditCardNo[i] != chMaskChar && sMaskedCreditCardNo[i] != sCreditCardNo[i])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Credit card numbers are sometimes masked, e.g. "234500*******1234".
        /// </summary>
        /// <param name="sMaskedCreditCardNo">credit card number as string, with mask character instead of unknown digits</param>
        /// <param name="chMaskChar">the character that is used to replace unknown digits</param>
        public static string CreateFakeCreditCardNo(string sMaskedCreditCardNo, char chMaskChar = '*')
        {
            if (sMaskedCreditCardNo == null)
                throw new ArgumentNullException(nameof(sMaskedCreditCardNo));
            int nLength = sMaskedCreditCardNo.Length;
            // Only lengths 12..16 are accepted, and every non-mask character must be a digit.
            if (nLength < 12 || nLength > 16)
                throw new ArgumentException();
            int nMaskPos = -1;
            for (int i = 0; i < nLength; i++)
            {
                char ch = sMaskedCreditCardNo[i];
                if (ch == chMaskChar)
                    nMaskPos = i;
                else if (ch < '0' || ch > '9')
                    throw new ArgumentException();
            }
            string sCreditCardNo = sMaskedCreditCardNo.Replace(chMaskChar, '0');
            // Only one position is varied; since exactly one digit there satisfies Luhn, the loop
            // always finds it.
            if (nMaskPos >= 0)
            {
                for (char ch = '0'; ch <= '9'; ch++)
                {
                    string s = sCreditCardNo.Substring(0, nMaskPos) + ch + sCreditCardNo.Substring(nMaskPos + 1);
                    if (SwiftUtil.LuhnCheck(s))
                    {
                        sCreditCardNo = s;
                        break;
                    }
                }
            }
            return sCreditCardNo;
        }

        /// <summary>
        /// Appends the given string to the RemittanceInformationLines. Truncates the string to length 140.
        /// </summary>
        /// <param name="aTxn">the SepaTransactionDetails to which to append</param>
        /// <param name="sRmtInfLine">the string to append, will be truncated to length 140</param>
        /// <exception cref="ArgumentNullException">thrown when aTxn is null</exception>
        public static void AppendRemittanceInformationLine(this SepaTransactionDetails aTxn, string sRmtInfLine)
        {
            if (aTxn == null)
                throw new ArgumentNullException(nameof(aTxn));

            // Lines are trimmed and cut to 140 characters. An empty result is not appended.
            sRmtInfLine = Trim(sRmtInfLine, 140);
            if (!string.IsNullOrEmpty(sRmtInfLine))
            {
                // The array is copied and replaced rather than resized in place; a null list
                // starts out empty.
                var aList = new System.Collections.Generic.List<string>(aTxn.RemittanceInformationLines ?? new string[0]);
                aList.Add(sRmtInfLine);
                aTxn.RemittanceInformationLines = aList.ToArray();
            }
        }

        /// <summary>
        /// Appends the given text to the RemittanceInformationLines by word-wrapping. Truncates the lines to 140 characters.
        /// </summary>
        /// <param name="aTxn">the SepaTransactionDetails to which to append</param>
        /// <param name="sRmtInfText">the lines of text to append, possibly concatenated with newline characters; will be truncated to length 140</param>
        /// <exception cref="ArgumentNullException">thrown when aTxn is null</exception>
        public static void AppendRemittanceInformationText(this SepaTransactionDetails aTxn, string sRmtInfText)
        {
            if (aTxn == null)
                throw new ArgumentNullException(nameof(aTxn));

            if (!string.IsNullOrEmpty(sRmtInfText))
            {
                // Splits the text into lines of at most 140 characters; each line then goes
                // through the single-line append.
                SwiftTextLines aTextLines = new SwiftTextLines(sRmtInfText, 140, true, false);
                foreach (string sRmtInfLine in aTextLines)
                    AppendRemittanceInformationLine(aTxn, sRmtInfLine);
            }
        }
    }
}
