/*
 * Represents a security identifier as read from a SWIFT field, tagged with a SwiftISINKind: a
 * checked 12-character ISIN, a national number in the form "/CC/number", a "/TS/" ticker symbol or
 * a "/XX/" bilateral code. The public constructor accepts only strings that pass IsValid. Parse
 * and FromGermanWKN build values through the private constructor, which skips that check. A German
 * WKN is stored as "/DE/" plus its six characters, and the ISIN and GermanWKN getters convert
 * between that form and a DE ISIN.
 */
using System;

using Galvira.Sepa;

namespace Galvira.Swift
{
    /// <summary>
    /// ISIN - 12 Zeichen für international einheitliche Wertpapierkennnummern.
    /// </summary>
    public struct SwiftISIN
    {
        /// <summary>
        /// ISIN-Länge.
        /// </summary>
        public const int LENGTH = 12;

        /// <summary>
        /// Default value of the struct: its text is null, so IsNull is true, ToString gives an
        /// empty string and the ISIN, CountryCode and GermanWKN getters give null.
        /// </summary>
        public static readonly SwiftISIN NullISIN;

        public SwiftISIN(string sISIN)
        {
            if (sISIN == null)
            {
                throw new ArgumentNullException();
            }

            // Only a full ISIN with a valid check digit passes here; national, ticker and
            // bilateral forms can only be built through Parse or FromGermanWKN.
            if (!IsValid(sISIN))
            {
                throw new ArgumentException();
            }

            m_sISIN = sISIN;
            m_nKind = SwiftISINKind.ISIN;
        }

        private SwiftISIN(string sISIN, SwiftISINKind nKind)
        {
            m_sISIN = sISIN;
            m_nKind = nKind;
        }

        /// <summary>
        /// Wandelt eine deutsche Wertpapierkennnummer in eine ISIN um.
        /// </summary>
        /// <param name="sWKN">Wertpapierkennnummer.</param>
        /// <returns>ISIN. null, falls ungültig.</returns>
        public static SwiftISIN FromGermanWKN(string sWKN)
        {
            if (sWKN == null)
            {
                throw new ArgumentNullException("sWKN");
            }

            if (!IsGermanWKN(sWKN))
            {
                throw new ArgumentException(sWKN, "sWKN");
            }

            // Keeping the six characters behind "/DE/" gives the ten-character National form that
            // the ISIN getter recognises and converts.
            return new SwiftISIN("/DE/" + sWKN, SwiftISINKind.National);
        }

        /// <summary>
        /// Parse SWIFT-ISIN-Feld
        /// </summary>
        public static SwiftISIN Parse(string sInput)
        {
            // Blank input maps to NullISIN rather than an exception, so an absent field parses
            // without error.
            sInput = Txt.Trim(sInput);
            if (string.IsNullOrEmpty(sInput))
            {
                return NullISIN;
            }

            if (sInput.StartsWith("ISIN "))
            {
                sInput = sInput.Substring(5);
            }

            // The ISIN test runs before the prefix tests, so a 12-character string that passes
            // IsValid is taken as an ISIN; a bare six-character WKN can never match here.
            if (IsValid(sInput))
            {
                return new SwiftISIN(sInput, SwiftISINKind.ISIN);
            }

            // After "WKN " or "WKNR " the remainder is taken as it is, without a length or
            // character check; only the bare form below goes through IsGermanWKN.
            if (sInput.StartsWith("WKN "))
            {
                sInput = "/DE/" + sInput.Substring(4);
                return new SwiftISIN(sInput, SwiftISINKind.National);
            }
            else if (sInput.StartsWith("WKNR "))
            {
                sInput = "/DE/" + sInput.Substring(5);
                return new SwiftISIN(sInput, SwiftISINKind.National);
            }
            else if (IsGermanWKN(sInput))
            {
                sInput = "/DE/" + sInput;
                return new SwiftISIN(sInput, SwiftISINKind.National);
            }
            else if (sInput.StartsWith("/TS/"))
            {
                return new SwiftISIN(sInput, SwiftISINKind.TickerSymbol);
            }
            else if (sInput.StartsWith("/XX/"))
            {
                return new SwiftISIN(sInput, SwiftISINKind.Bilateral);
            }
            else if (sInput.Length > 4 && sInput[0] == '/' && sInput[3] == '/' && SepaUtil.IsValidCountryCode(sInput.Substring(1, 2)))
            {
                return new SwiftISIN(sInput, SwiftISINKind.National);
            }

            return NullISIN;
        }

        /// <summary>
        /// Nullreferenz?
        /// </summary>
        public bool IsNull { get { return this.m_sISIN == null; } }

        /// <summary>
        /// Löste die ISIN auf, falls es sich um eine ISIN handelt.
        /// </summary>
        public string ISIN
        {
            get
            {
                if (string.IsNullOrEmpty(m_sISIN))
                {
                    return null;
                }

                if (this.m_nKind == SwiftISINKind.ISIN)
                {
                    return m_sISIN;
                }
                else if (this.m_nKind == SwiftISINKind.National && m_sISIN.Length == 10 && m_sISIN[1] == 'D' && m_sISIN[2] == 'E')
                {
                    // Only a ten-character National value with DE at indexes 1 and 2 gets here,
                    // i.e. "/DE/" plus six characters. "DE000" plus the WKN makes eleven
                    // characters and AppendLuhn adds the twelfth, so "/DE/123456" becomes
                    // "DE000123456" followed by its check digit.
                    return SwiftUtil.AppendLuhn("DE000" + m_sISIN.Substring(4)); // deutsche ISIN aus WKN erzeugen.
                }

                return null;
            }
        }

        /// <summary>
        /// Wertpapierkennnummer-Typ.
        /// </summary>
        public SwiftISINKind Kind { get { return m_nKind; } }

        /// <summary>
        /// Löste den zweistelligen Ländercode auf, falls möglich.
        /// </summary>
        public string CountryCode
        {
            get
            {
                if (string.IsNullOrEmpty(m_sISIN))
                {
                    return null;
                }

                // An ISIN starts with its country letters, while the National form has them after
                // the leading slash, hence offset 0 versus offset 1; ticker and bilateral values
                // give null.
                switch (this.m_nKind)
                {
                    case SwiftISINKind.ISIN:
                        return this.m_sISIN.Substring(0, 2);
                    case SwiftISINKind.National:
                        return this.m_sISIN.Substring(1, 2);
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Löst die Deutsche Wertpapierkennnummer auf.
        /// </summary>
        /// <returns>WKN. null, falls nicht möglich</returns>
        public string GermanWKN
        {
            get
            {
                if (string.IsNullOrEmpty(m_sISIN))
                {
                    return null;
                }

                switch (this.m_nKind)
                {
                    case SwiftISINKind.ISIN:
                        // Substring(5, 6) skips the first five characters and the trailing check
                        // digit, so "DE000123456" plus its check digit yields "123456"; characters
                        // 2 to 4 are not tested.
                        if (this.m_sISIN[0] == 'D' && this.m_sISIN[1] == 'E')
                        {
                            return this.m_sISIN.Substring(5, 6);
                        }

                        break;
                    case SwiftISINKind.National:
                        if (this.m_sISIN[1] == 'D' && this.m_sISIN[2] == 'E')
                        {
                            // Everything after "/DE/" is returned, which is not six characters
                            // long when Parse took the value from a "WKN " or "WKNR " prefix with
                            // a different length.
                            return this.m_sISIN.Substring(4);
                        }
                        break;
                }

                return null;
            }
        }

        /// <summary>
        /// Testet, ob die Zeichenkette eine deutsche WKN sein kann.
        /// </summary>
        /// <returns>true falls ja. false falls nein.</returns>
        /// <param name="sWKN">WKN.</param>
        public static bool IsGermanWKN(string sWKN)
        {
            return sWKN != null
                && sWKN.Length == 6
                && SwiftCharset.IsAlphaNumeric(sWKN);
        }

        /// <summary>
        /// Testet, ob die Zeichenkette eine gültige ISIN ist.
        /// </summary>
        /// <param name="sISIN">Zeichenkette.</param>
        /// <returns>true falls ja. false falls nein.</returns>
        public static bool IsValid(string sISIN)
        {
            if (sISIN == null)
            {
                return false;
            }

            if (sISIN.Length != LENGTH)
            {
                return false;
            }

            // A null or wrong-length string fails before the character tests. After those tests
            // come two letters, nine alphanumerics at indexes 2 to 10 and a digit at index 11. The
            // whole string then has to pass SwiftUtil.LuhnCheck.
            if (!SwiftCharset.IsAlpha(sISIN.Substring(0, 2)))
            {
                return false;
            }

            if (!SwiftCharset.IsAlphaNumeric(sISIN.Substring(2, 9)))
            {
                return false;
            }

            if (!SwiftCharset.IsNumeric(sISIN[11]))
            {
                return false;
            }

            return SwiftUtil.LuhnCheck(sISIN);
        }

        /// <summary>
        /// Stringrepräsentation.
        /// </summary>
        public override string ToString()
        {
            // Returns the stored text, e.g. "/DE/123456" for a German National value, so ToString
            // and Parse use the same forms.
            return m_sISIN ?? string.Empty;
        }

        private string m_sISIN;
        private SwiftISINKind m_nKind;
    }
}
