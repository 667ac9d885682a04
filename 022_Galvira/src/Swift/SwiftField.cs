/*
 * Holds one tagged field of a SWIFT message and parses its content. Setters validate the tag,
 * qualifier and data source scheme, and setting a qualifier or scheme switches FieldType between
 * generic and non-generic. Content is read either by position with the two Subfield overloads, or
 * in order with ExtractSubfield and ExtractCode, which share one cursor that ExtractRestart puts
 * back at the start. ToString renders the field in colon-tag form, and SplitLines breaks
 * multi-line content apart.
 */
using System;
using System.Text;

namespace Galvira.Swift
{
    public class SwiftField
    {
        SwiftFieldType m_nFieldType;
        string m_sTag;
        string m_sQualifier;
        string m_sDataSourceScheme;
        string m_sContent;
        int m_nLine;
        /// <summary>
        /// Cursor into m_sContent shared by ExtractSubfield and ExtractCode; it only moves forward
        /// until ExtractRestart resets it.
        /// </summary>
        int m_nExtractOffset = 0;

        public SwiftField()
        {
        }

        public SwiftField(SwiftFieldType nFieldType)
        {
            this.FieldType = nFieldType;
        }

        public SwiftField(string sTag, string sContent)
        {
            if (sTag == null || sContent == null)
                throw new ArgumentNullException();

            this.FieldType = SwiftFieldType.NonGenericField;
            this.Tag = sTag;
            this.Content = sContent;
        }

        public SwiftField(string sTag, string sQualifier, string sContent)
        {
            if (sTag == null || sQualifier == null || sContent == null)
                throw new ArgumentNullException();

            this.FieldType = SwiftFieldType.GenericField;
            this.Tag = sTag;
            this.Qualifier = sQualifier;
            this.Content = sContent;
        }

        public SwiftField(string sTag, SwiftBalance aBalance)
        {
            if (sTag == null)
                throw new ArgumentNullException();

            this.FieldType = SwiftFieldType.NonGenericField;
            this.Tag = sTag;
            this.Content = aBalance.ToString();
        }

        public SwiftFieldType FieldType
        {
            get
            {
                return m_nFieldType;
            }

            set
            {
                m_nFieldType = value;
            }
        }

        public string Tag
        {
            get
            {
                return m_sTag;
            }

            // A null tag is stored as is. Otherwise it must have 2 or 3 characters, and apart from
            // "NS" and "OS" the first two must pass IsNumeric and a third must pass IsAlpha, so
            // "20" and "28C" are accepted while "2" or "2AB" throw.
            set
            {
                if (value != null)
                {
                    if (value.Length != 2 && value.Length != 3)
                        throw new ArgumentOutOfRangeException();

                    if (value != "NS" && value != "OS")
                    {
                        if (!SwiftCharset.IsNumeric(value[0]) || !SwiftCharset.IsNumeric(value[1]))
                            throw new ArgumentOutOfRangeException();

                        if (value.Length == 3 && !SwiftCharset.IsAlpha(value[2]))
                            throw new ArgumentOutOfRangeException();
                    }
                }

                m_sTag = value;
            }
        }

        public string Qualifier
        {
            get
            {
                return m_sQualifier;
            }

            // A non-null qualifier must be exactly four characters passing IsAlphaNumeric and
            // makes the field generic. Null makes it non-generic and clears the data source
            // scheme, which ToString only renders in the generic form.
            set
            {
                if (value != null)
                {
                    if (value.Length != 4 || !SwiftCharset.IsAlphaNumeric(value))
                        throw new ArgumentOutOfRangeException();

                    this.FieldType = SwiftFieldType.GenericField;
                }
                else
                {
                    this.FieldType = SwiftFieldType.NonGenericField;
                    this.DataSourceScheme = null;
                }

                m_sQualifier = value;
            }
        }

        public string DataSourceScheme
        {
            get
            {
                return m_sDataSourceScheme;
            }

            // A non-null scheme needs 1 to 8 characters passing IsAlphaNumeric and makes the field
            // generic; null clears it without changing FieldType.
            set
            {
                if (value != null)
                {
                    if (value.Length == 0 || value.Length > 8 || !SwiftCharset.IsAlphaNumeric(value))
                        throw new ArgumentOutOfRangeException();

                    m_nFieldType = SwiftFieldType.GenericField;
                }

                m_sDataSourceScheme = value;
            }
        }

        public string Content
        {
            get
            {
                return m_sContent;
            }

            set
            {
                m_sContent = value;
            }
        }

        public int ContentLength
        {
            get
            {
                if (m_sContent == null)
                    return 0;

                return m_sContent.Length;
            }
        }

        public int Line
        {
            get
            {
                return m_nLine;
            }

            // Negative values throw; 0 is what SwiftException treats as no line and replaces with
            // the field's line.
            set
            {
                if (value < 0)
                    throw new ArgumentOutOfRangeException();

                m_nLine = value;
            }
        }

        /// <summary>
        /// Returns the slash-separated part at nIndex: null for null content, and an empty string
        /// when the index runs past the last slash or lands at the very end. For "ABC/DE/F", index
        /// 1 moves past the slash at 3, stops at the slash at 6 and returns "DE"; index 3 finds no
        /// third slash and returns "".
        /// </summary>
        public string Subfield(int nIndex)
        {
            if (nIndex < 0)
                throw new ArgumentOutOfRangeException();

            if (m_sContent == null)
                return null;

            int nStart = 0;
            int nContentLen = m_sContent.Length;

            while ((nIndex--) > 0)
            {
                nStart = m_sContent.IndexOf('/', nStart);

                if (nStart < 0)
                    return string.Empty;

                nStart++;

                if (nStart >= nContentLen)
                    return string.Empty;
            }

            int nEnd = m_sContent.IndexOf('/', nStart);
            if (nEnd < 0)
                return m_sContent.Substring(nStart);

            return m_sContent.Substring(nStart, nEnd - nStart);
        }

        /// <summary>
        /// Reads at most nLength characters from nIndex, stopping early at a character outside
        /// nCharset or at a slash, double slash or LF when the matching flag is set. nIndex is left
        /// on the stopping character, so successive calls walk the content. An empty result gives
        /// null, or throws unless Optional is set; with FixedLength a non-empty result of another
        /// length throws.
        /// </summary>
        public string Subfield(ref int nIndex, int nLength, SwiftCharsets nCharset, SwiftSubfieldFlags nFlags)
        {
            if (nIndex < 0 || nLength <= 0)
                throw new ArgumentOutOfRangeException();

            StringBuilder aSubfield;
            int nEnd;

            // Kept apart so nIndex + nLength is never computed, as it would overflow for any
            // nIndex above 0.
            if (nLength == int.MaxValue)
            {
                aSubfield = new StringBuilder(m_sContent.Length - nIndex);
                nEnd = m_sContent.Length;
            }
            else
            {
                aSubfield = new StringBuilder(nLength);
                nEnd = Math.Min(nIndex + nLength, m_sContent.Length);
            }

            while (nIndex < nEnd)
            {
                char ch = m_sContent[nIndex];

                // A slash that does not end the subfield must still pass the charset check below
                // to be kept.
                if (ch == '/')
                {
                    if ((nFlags & SwiftSubfieldFlags.EndsAtSlash) != 0)
                    {
                        break;
                    }
                    else if ((nFlags & SwiftSubfieldFlags.EndsAtDoubleSlash) != 0
                        && (nIndex + 1) < nEnd && m_sContent[nIndex + 1] == '/')
                    {
                        break;
                    }
                }
                else if (ch == 0x0A)
                {
                    if ((nFlags & SwiftSubfieldFlags.EndsAtCrLf) != 0)
                    {
                        break;
                    }
                }

                if (!SwiftCharset.IsInCharset(ch, nCharset))
                {
                    break;
                }

                aSubfield.Append(ch);
                nIndex++;
            }

            int nSubfieldLength = aSubfield.Length;

            if ((nFlags & SwiftSubfieldFlags.FixedLength) != 0 && nSubfieldLength != nLength && nSubfieldLength != 0)
                throw new SwiftException(SwiftExceptionCode.MalformedFieldContent, this);

            if ((nFlags & SwiftSubfieldFlags.Optional) == 0 && nSubfieldLength == 0)
                throw new SwiftException(SwiftExceptionCode.MalformedFieldContent, this);

            return nSubfieldLength > 0 ? aSubfield.ToString() : null;
        }

        /// <summary>
        /// Expects a 'C' or 'D' mark, a six-digit YYMMDD date, a three-letter currency and up to 15
        /// Decimal characters of amount; 10 characters or fewer leave no room for an amount and
        /// give null. A 'D' negates the amount. FormatException from the parsers is wrapped with it
        /// as inner exception, while SwiftExceptions from Subfield pass through unchanged.
        /// </summary>
        public SwiftBalance ParseBalance()
        {
            int nIndex = 0;

            if (m_sContent.Length <= 10)
                return null;

            char chCreditDebit;
            SwiftDate aDate;
            string sCurrency;
            decimal dAmount;

            try
            {
                chCreditDebit = m_sContent[nIndex++];
                if (chCreditDebit != 'C' && chCreditDebit != 'D')
                    throw new SwiftException(SwiftExceptionCode.MalformedFieldContent, this);

                aDate = SwiftDate.Parse(Subfield(ref nIndex, 6, SwiftCharsets.Numeric, SwiftSubfieldFlags.FixedLength), SwiftDateFormat.SwiftDateYYMMDD);
                sCurrency = Subfield(ref nIndex, 3, SwiftCharsets.Alpha, SwiftSubfieldFlags.FixedLength);
                dAmount = SwiftAmt.Parse(Subfield(ref nIndex, 15, SwiftCharsets.Decimal, SwiftSubfieldFlags.None));

                if (chCreditDebit == 'D')
                    dAmount = -dAmount;
            }
            catch (FormatException ex)
            {
                throw new SwiftException(SwiftExceptionCode.MalformedFieldContent, this, 0, ex);
            }

            return new SwiftBalance(dAmount, sCurrency, aDate);
        }

        public void ExtractRestart()
        {
            m_nExtractOffset = 0;
        }

        /// <summary>
        /// Reads from the shared cursor up to the next slash, which is consumed so the next call
        /// starts after it; unlike Subfield, a character outside nCharset throws. For "ABC/12", an
        /// Alpha call returns "ABC" with the cursor at 4, a Numeric call then returns "12", and a
        /// further Optional call returns null.
        /// </summary>
        public string ExtractSubfield(int nLength, SwiftCharsets nCharset, SwiftSubfieldFlags nFlags = SwiftSubfieldFlags.None)
        {
            if (nLength < 1)
                throw new ArgumentException();

            StringBuilder aSubfield = new StringBuilder(m_sContent.Length);

            if (m_nExtractOffset == m_sContent.Length)
            {
                if (!nFlags.HasFlag(SwiftSubfieldFlags.Optional))
                    throw new SwiftException(SwiftExceptionCode.MalformedFieldContent, this);

                return null;
            }

            while (m_nExtractOffset < m_sContent.Length)
            {
                char ch = m_sContent[m_nExtractOffset++];
                if (ch == '/')
                    break;

                if (!SwiftCharset.IsInCharset(ch, nCharset))
                    throw new SwiftException(SwiftExceptionCode.MalformedFieldContent, this);

                aSubfield.Append(ch);
            }

            int nSubfieldLength = aSubfield.Length;
            if (nSubfieldLength > nLength)
                throw new SwiftException(SwiftExceptionCode.MalformedFieldContent, this);
            // An empty subfield, as between two adjacent slashes, gets here; with Optional it
            // returns an empty string rather than the null used for end of content.
            if (!nFlags.HasFlag(SwiftSubfieldFlags.Optional) && nSubfieldLength == 0)
                throw new SwiftException(SwiftExceptionCode.MalformedFieldContent, this);
            if (nFlags.HasFlag(SwiftSubfieldFlags.FixedLength) && nSubfieldLength != 0 && nSubfieldLength != nLength)
                throw new SwiftException(SwiftExceptionCode.MalformedFieldContent, this);

            return aSubfield.ToString();
        }

        /// <summary>
        /// Takes exactly nLength characters at the cursor, with no slash handling, and moves the
        /// cursor only on success. When optional, null means nothing remains and an empty string
        /// means characters remain but are too few or outside nCharset, so a caller can try another
        /// code at the same place.
        /// </summary>
        public string ExtractCode(int nLength, SwiftCharsets nCharset, bool fOptional)
        {
            if (nLength < 1)
                throw new ArgumentException();

            int nRemaining = m_sContent.Length - m_nExtractOffset;
            if (nRemaining < nLength)
            {
                if (fOptional)
                {
                    return nRemaining > 0 ? string.Empty : null;
                }

                throw new SwiftException(SwiftExceptionCode.MalformedFieldContent, this);
            }

            for (int nOffset = m_nExtractOffset; nOffset < m_nExtractOffset + nLength; ++nOffset)
            {
                if (!SwiftCharset.IsInCharset(m_sContent[nOffset], nCharset))
                {
                    if (fOptional)
                        return string.Empty;

                    throw new SwiftException(SwiftExceptionCode.MalformedFieldContent, this);
                }
            }

            string sResult = m_sContent.Substring(m_nExtractOffset, nLength);

            m_nExtractOffset += nLength;

            return sResult;
        }

        /// <summary>
        /// EndOfText renders as "-" and an unset FieldType of 0 as "null". Other fields render as
        /// ":tag:" then content, with generic fields adding ":qualifier/scheme/" between, so tag
        /// "98A", qualifier "PREP", no scheme and content "X" give ":98A::PREP//X".
        /// </summary>
        public override string ToString()
        {
            StringBuilder aOutput = new StringBuilder();

            if (m_nFieldType == SwiftFieldType.EndOfText)
            {
                aOutput.Append('-');
            }
            else if (m_nFieldType == 0)
            {
                aOutput.Append("null");
            }
            else
            {
                aOutput.Append(':');
                aOutput.Append(m_sTag);
                aOutput.Append(':');

                if (m_nFieldType == SwiftFieldType.GenericField)
                {
                    aOutput.Append(':');
                    aOutput.Append(m_sQualifier);
                    aOutput.Append('/');
                    aOutput.Append(m_sDataSourceScheme);
                    aOutput.Append('/');
                }

                aOutput.Append(m_sContent);
            }

            return aOutput.ToString();
        }

        /// <summary>
        /// Splits on LF only, so CR characters stay at line ends. With fewer than 10 lines, if each
        /// line starts with its own 1-based digit, that digit is stripped: "1AB\n2CD" becomes "AB"
        /// and "CD". Any empty line, including one after a trailing LF, turns stripping off for all
        /// lines.
        /// </summary>
        internal string[] SplitLines()
        {
            if (m_sContent == null)
                return null;

            string[] sLines = m_sContent.Split(new char[] { '\x0A' });

            int nLength = sLines.Length;
            if (nLength < 10)
            {
                // Does this field contain line numbers?
                bool fHasLineNumbers = true;

                for (int i = 0; i < nLength; i++)
                {
                    var sLine = sLines[i];
                    if (sLine.Length < 1 || sLine[0] != (1 + i + '0'))
                    {
                        fHasLineNumbers = false;
                        break;
                    }
                }

                if (fHasLineNumbers)
                {
                    // Strip the line numbers
                    for (int i = 0; i < nLength; i++)
                        sLines[i] = sLines[i].Substring(1);
                }
            }

            return sLines;
        }
    }
}
