using System;
using System.Text;

namespace Galvira.Swift
{
    /// <summary>
    /// One field of a message: tag, optional qualifier and data source scheme, and the raw content
    /// text.
    /// </summary>
    public class SwiftField
    {
        private SwiftFieldType m_nFieldType;
        private string m_sTag;
        private string m_sQualifier;
        private string m_sDataSourceScheme;
        private string m_sContent;
        private int m_nLine;

        public SwiftField() { }
        public SwiftField(SwiftFieldType nFieldType) { this.FieldType = nFieldType; }

        public SwiftField(string sTag, string sContent)
        {
            if ((sTag == null) || (sContent == null))
                throw (new ArgumentNullException());

            this.FieldType = SwiftFieldType.NonGenericField;
            this.Tag = sTag;     
            this.Content = sContent;
        }

        public SwiftField(string sTag, string sQualifier, string sContent)
        {
            if ((sTag == null) || (sQualifier == null) || (sContent == null))
                throw (new ArgumentNullException());

            this.FieldType = SwiftFieldType.GenericField;
            this.Tag = sTag;     
            this.Qualifier = sQualifier;     
            this.Content = sContent;
        }

        public SwiftField(string sTag, SwiftBalance aBalance)
        {
            if (sTag == null)
                throw (new ArgumentNullException());

            this.FieldType = SwiftFieldType.NonGenericField;
            this.Tag = sTag;     

            // The type is set to non-generic, and Qualifier stays null.
            this.Content = aBalance.ToString();
        }

        public SwiftFieldType FieldType 
        {
            get { return(m_nFieldType); } 
            set {m_nFieldType = value; }
        }

        public string Tag 
        { 
            get { return(m_sTag); } 
            set
            { 
                if (value != null)
                {
                    // A tag is two digits, optionally followed by one letter, for example "20" or
                    // "98A". Null is accepted and clears the tag.
                    if ((value.Length != 2) && (value.Length != 3))
                        throw (new ArgumentOutOfRangeException());
                    
                    // The special tags NS and OS are accepted without further checks
                    if ((value != "NS") && (value != "OS"))
                    {
                        if (!SwiftCharset.IsNumeric(value[0]) || 
                            !SwiftCharset.IsNumeric(value[1]))
                            throw (new ArgumentOutOfRangeException());

                        if ((value.Length == 3) && 
                            !SwiftCharset.IsAlpha(value[2]))
                            throw (new ArgumentOutOfRangeException());
                    }
                }

                m_sTag = value; 
            }
        }

        public string Qualifier 
        { 
            get { return(m_sQualifier); } 
            set 
            {
                if (value != null)
                {
                    // A qualifier must be exactly four alphanumerics. Setting one makes the field
                    // generic.
                    if ((value.Length != 4) || !SwiftCharset.IsAlphaNumeric(value))
                        throw (new ArgumentOutOfRangeException());

                    m_nFieldType = SwiftFieldType.GenericField;
                }
                else
                {
                    m_nFieldType = SwiftFieldType.NonGenericField;
                    // Clearing the qualifier also drops the scheme, because ToString writes the
                    // scheme only for generic fields.
                    m_sDataSourceScheme = null;
                }

                m_sQualifier = value; 
            }
        }

        public string DataSourceScheme 
        { 
            get { return(m_sDataSourceScheme); } 
            set 
            {
                if (value != null)
                {
                    // A scheme must be 1 to 8 alphanumerics. Setting one also makes the field
                    // generic.
                    if ((value.Length == 0) || (value.Length > 8) || !SwiftCharset.IsAlphaNumeric(value))
                        throw (new ArgumentOutOfRangeException());

                    m_nFieldType = SwiftFieldType.GenericField;
                }

                m_sDataSourceScheme = value; 
            }
        }

        public string Content 
        { 
            get { return(m_sContent); } 
            set {m_sContent = value; }
        }

        public int ContentLength 
        { 
            get 
            { 
                if (m_sContent == null)
                    return(0);

                return(m_sContent.Length); 
            } 
        }

        public int Line { get { return(m_nLine); } set {
                if (value < 0)
                    throw (new ArgumentOutOfRangeException());
                m_nLine = value; 
            }}

        /// <summary>
        /// Zero-based slash-separated subfield. Example: for "A/B/C", index 1 gives "B" and index 5
        /// gives an empty string. Null content gives null.
        /// </summary>
        public string Subfield(int nIndex)
        {
            if (nIndex < 0)  
                throw (new ArgumentOutOfRangeException());

            if (m_sContent == null)
                return(null);

            int nStartIndex = 0;
            int nContentLen = m_sContent.Length;

            // Advance to indexed subfield
            while ((nIndex--) > 0)
            {
                nStartIndex = m_sContent.IndexOf('/', nStartIndex);
                if (nStartIndex < 0)    // Exact end of string in current field before reaching indexed subfield.
                    return(string.Empty);

                nStartIndex++;          // Skip / of current subfield.
                if (nStartIndex >= nContentLen)
                    return(string.Empty);
            }

            // Find end of subfield
            int nEndIndex = m_sContent.IndexOf('/', nStartIndex);
            if (nEndIndex < 0)          // No more separator characters, rest of it is last subfield
            {
                return (m_sContent.Substring(nStartIndex));
            }
            else
            {
                return (m_sContent.Substring(nStartIndex, nEndIndex - nStartIndex));
            }
        }

        /// <summary>
        /// Reads from nIndex and leaves nIndex on the first character not consumed, so successive
        /// calls walk the content. Reading stops at a character outside the charset, at a slash or
        /// double slash, or at a line feed, depending on the flags. The stop character itself is
        /// not consumed.
        /// </summary>
        public string Subfield(ref int nIndex, int nLength, SwiftCharsets nCharset, SwiftSubfieldFlags nFlags)
        {
            if (nIndex < 0 || nLength <= 0)
                throw (new ArgumentOutOfRangeException());

            StringBuilder sb;
            int nContentLen;

            // A length of int.MaxValue means read to the end of the content
            if (nLength == int.MaxValue)
            {
                // allocate max length (less current index)
                sb = new StringBuilder(m_sContent.Length - nIndex);
                nContentLen = m_sContent.Length;
            }
            else
            {
                // get fixed length if exists, which should be nLength max
                sb = new StringBuilder(nLength);
                // The read never runs past the end of the content, even when nLength is larger
                // than what remains.
                nContentLen = Math.Min(nIndex + nLength, m_sContent.Length);
            }

            for (; nIndex < nContentLen; nIndex++)
            {
                char c = m_sContent[nIndex];

                // Check stopping patterns, but only if they are allowed
                if (c == '/')
                {
                    if ((nFlags & SwiftSubfieldFlags.EndsAtSlash) != 0)
                        break;
                    else if ((nFlags & SwiftSubfieldFlags.EndsAtDoubleSlash) != 0)
                    {
                        if (((nIndex + 1) < nContentLen) && (m_sContent[nIndex + 1] == '/'))
                            break;
                    }
                }
                else if (c == '\n')
                {
                    if ((nFlags & SwiftSubfieldFlags.EndsAtCrLf) != 0)
                        break;
                }

                // Check against expected charset, the data must conform.
                if (!SwiftCharset.IsInCharset(c, nCharset))
                    break;

                sb.Append(c);
            }

            int nActualLength = sb.Length;

            // Check lengths if required and valid
            if ((nFlags & SwiftSubfieldFlags.FixedLength) != 0)
                if (nActualLength != nLength && nActualLength != 0)
                    throw (new SwiftException(SwiftExceptionCode.MalformedFieldContent, this));

            if ((nFlags & SwiftSubfieldFlags.Optional) == 0)
                if (nActualLength == 0)
                    throw (new SwiftException(SwiftExceptionCode.MalformedFieldContent, this));

            // Return subfield if it is not empty
            if (nActualLength > 0)
                return (sb.ToString());
            else
                return (null);
        }

        /// <summary>
        /// Parses a balance of the form C/D mark, date (YYMMDD), currency (3 letters)
        /// and amount. A debit mark makes the amount negative.
        /// </summary>
        /// <returns>The parsed balance.</returns>
        public SwiftBalance ParseBalance()
        {
            // Expected layout: 'C' or 'D', six digits (YYMMDD), three letters, then up to 15
            // characters of amount. Only FormatException is translated; the date and currency
            // subfields are not optional, so an empty one already throws SwiftException.
            int nIndex = 0;
            char cMark;
            SwiftDate aDate;
            string sCurrency;
            decimal decSum;

            try
            {
                // Sign
                cMark = m_sContent[nIndex++];			
                if ((cMark != 'C') && (cMark != 'D'))
                {
                    throw (new SwiftException(SwiftExceptionCode.MalformedFieldContent, this));
                }

                // Date
                aDate = SwiftDate.Parse(Subfield(ref nIndex, 6,SwiftCharsets.Numeric, SwiftSubfieldFlags.FixedLength),SwiftDateFormat.SwiftDateYYMMDD);

                // Currency
                sCurrency = Subfield(ref nIndex, 3,SwiftCharsets.Alpha, SwiftSubfieldFlags.FixedLength);

                // Decimal sum
                decSum = SwiftAmt.Parse(Subfield(ref nIndex, 15,SwiftCharsets.Decimal, SwiftSubfieldFlags.None));
                if (cMark != 'C')
                    decSum = -decSum;
            }
            catch (FormatException)
            {
                throw (new SwiftException(SwiftExceptionCode.MalformedFieldContent, this));
            }

            return (new SwiftBalance(decSum, sCurrency, aDate));
        }

        /// <summary>
        /// Outputs the field as a complete line including tag (TTT:). If the 
        /// field is actually an end of text (-) then only a dash is returned.
        /// </summary>
        /// <returns>The field string</returns>
        public override string ToString()
        {
            StringBuilder aBuffer = new StringBuilder();

            // Generic fields are written as ":TAG::QUAL/SCHEME/content". Example: tag "98A" with
            // qualifier "SETT" and no scheme gives ":98A::SETT//" followed by the content.
            if (m_nFieldType == SwiftFieldType.EndOfText) // Closing bracket
                aBuffer.Append('-');
            else if (m_nFieldType == SwiftFieldType.Null)
                aBuffer.Append("null");
            else
            {
                aBuffer.Append(':');

                // Output the field's tag
                aBuffer.Append(m_sTag); 
                aBuffer.Append(':');

                // And for generic fields its qualifier and datasource scheme also
                if (m_nFieldType == SwiftFieldType.GenericField)
                {
                    aBuffer.Append(':');
                    aBuffer.Append(m_sQualifier);
                    aBuffer.Append('/');
                    aBuffer.Append(m_sDataSourceScheme);
                    aBuffer.Append('/');
                }

                // And append everything
                aBuffer.Append(m_sContent); 
            }

            return(aBuffer.ToString());
        }

        /// <summary>
        /// Splits the field contents into lines. If there are fewer than ten lines and each
        /// line starts with its consecutive line number (1, 2, ...), this number is removed
        /// from each line.
        /// </summary>
        /// <returns>An array of strings containing individual lines.</returns>
        internal string[] SplitLines()
        {
            // Lines are numbered only if line i starts with the digit i+1. With fewer than ten
            // lines, one digit is enough. Example: "1abc\n2def" becomes "abc" and "def". Empty
            // content gives one empty line, which counts as unnumbered.
            if (m_sContent == null)
                return (null);
            
            string[] vsLines = m_sContent.Split('\n');
            int nLines = vsLines.Length;
            if (nLines < 10)
            {
                bool fNumbering = true;
                for (int i=0;i<nLines;i++)
                {
                    string sLine = vsLines[i];
                    if (sLine.Length < 1 || sLine[0] != (char)('1'+i))
                    {
                        fNumbering = false;
                        break;
                    }
                }
                // Remove line numbering
                if (fNumbering)
                {
                    for (int i=0;i<nLines;i++)
                        vsLines[i] = vsLines[i].Substring(1);
                }
            }

            return vsLines;
        }
    }
}
