/*
 * Splits purpose text into SEPA tag/value pairs by finding known tag names ending in '+' and
 * cutting the text at each one. SplitSepaTags collects the text after each tag up to the next tag
 * and passes it to _AddTag. Text before the first tag goes to _AddPaymtPurpose, which also
 * extracts mandate and creditor-ID values from free text. Pairs are kept in insertion order and
 * returned that way by the enumerator.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text.RegularExpressions;

namespace Galvira.Swift
{
    /// <summary>
    /// Splits payment purpose texts into SEPA tags (e.g. EREF+, MREF+, CRED+, SVWZ+) and their values.
    /// Text without a tag is collected under an empty tag name.
    /// </summary>
    public class SwiftSepaTags : IEnumerable<KeyValuePair<string,string>>
    {
        public static bool ContainsSepaTags(string sPurposeText)
        {
            return _FindSepaTag(sPurposeText, 0) >= 0;
        }

        public static SwiftSepaTags SplitSepaTags(SwiftTextLines vPurposeTextLines)
        {
            // If any line holds a tag that does not start the line, all lines are joined without
            // separators, so a tag broken over two lines is found whole; otherwise line breaks
            // stay between the pieces.
            bool bAllInitial = true;
            foreach (string sLine in vPurposeTextLines)
            {
                if (_FindSepaTag(sLine, 1) > 0)
                {
                    bAllInitial = false;
                    break;
                }
            }
            if (!bAllInitial)
                vPurposeTextLines = new SwiftTextLines(vPurposeTextLines.Join(""));
            var aSepaTags = new SwiftSepaTags();
            string sCurrentTagName = null;
            var vCurrentTagValue = new SwiftTextLines();
            void __AddTag()
            {
                if (sCurrentTagName == null)
                    aSepaTags._AddPaymtPurpose(vCurrentTagValue);
                else
                    aSepaTags._AddTag(sCurrentTagName, vCurrentTagValue);
                sCurrentTagName = null;
                vCurrentTagValue.Clear();
            }
            foreach (string sLine in vPurposeTextLines)
            {
                // For "EREF+123 SVWZ+Rent", the tag at 0 flushes an empty purpose, "123 " is
                // collected up to SVWZ+ at 9, EREF+ becomes "123", and "Rent" goes to SVWZ+ at the
                // final flush.
                int i = 0;
                while (i < sLine.Length)
                {
                    int iNextTagPos = _FindSepaTag(sLine, i);
                    if (iNextTagPos < 0)
                    {
                        string s = sLine.Substring(i);
                        vCurrentTagValue.AddLine(s);
                        break;
                    }
                    else
                    {
                        string s = sLine.Substring(i, iNextTagPos - i);
                        if (!string.IsNullOrEmpty(s)) // dont add empty strings
                        {
                            vCurrentTagValue.AddLine(s);
                        }
                        // Flushes what was gathered under the previous tag, or as purpose text
                        // before the first tag; an empty value adds nothing.
                        __AddTag();
                        sCurrentTagName = _GetSepaTag(sLine, iNextTagPos);
                        // Scanning resumes right after the tag name, which includes its '+'.
                        i = iNextTagPos + sCurrentTagName.Length;
                    }
                }
            }
            // Flushes the value of the last tag, or all of the text when no tag was found.
            __AddTag();
            return aSepaTags;
        }
        public static SwiftSepaTags SplitSepaTags(string sPurposeText)
        {
            return SplitSepaTags(new SwiftTextLines(sPurposeText, true));
        }

        private List<KeyValuePair<string, string>> m_vTags = new List<KeyValuePair<string, string>>();

        public SwiftSepaTags() { }

        private void _AddPaymtPurpose(SwiftTextLines vPaymtPurpose)
        {
            if (vPaymtPurpose.IsEmpty())
                return;
            var sPayPurpose = vPaymtPurpose.Pack(Math.Max(27, vPaymtPurpose.MaxChars));
            // In the packed text, " Mandat " or " Einreicher-ID " followed by a value becomes an
            // MREF+ or CRED+ entry, and the match is replaced by one space. Because the
            // surrounding spaces are required, a phrase at the very start or end does not match.
            // The rest, with spaces coalesced, is added under the empty name after these entries.
            Regex aRegexMREF = new Regex(" Mandat ([^ ]{1,35}) ");
            Regex aRegexCRED = new Regex(" Einreicher-ID ([A-Z]{2}\\d{2}[^ ]{6,31}) ");

            var aMatch = aRegexMREF.Match(sPayPurpose);
            if (aMatch != null && aMatch.Success)
            {
                var sTagValue = aMatch.Groups[1].Value;
                sPayPurpose = sPayPurpose.Substring(0, aMatch.Index) + " " + sPayPurpose.Substring(aMatch.Index + aMatch.Length);
                this._AddTag("MREF+", sTagValue);
            }
            aMatch = aRegexCRED.Match(sPayPurpose);
            if (aMatch != null && aMatch.Success)
            {
                var sTagValue = aMatch.Groups[1].Value;
                sPayPurpose = sPayPurpose.Substring(0, aMatch.Index) + " " + sPayPurpose.Substring(aMatch.Index + aMatch.Length);
                this._AddTag("CRED+", sTagValue);
            }
            sPayPurpose = SwiftUtil.CoalesceSpaces(sPayPurpose);
            if (!string.IsNullOrEmpty(sPayPurpose))
                m_vTags.Add(new KeyValuePair<string, string>(String.Empty, sPayPurpose));
        }
        private void _AddTag(string sTagName, string sTagValue)
        {
            sTagValue = sTagValue.Trim();
            // Values are trimmed, and empty values or the placeholders NOTPROVIDED and NONREF are
            // dropped.
            if (!string.IsNullOrEmpty(sTagValue) && sTagValue != "NOTPROVIDED" && sTagValue != "NONREF")
                m_vTags.Add(new KeyValuePair<string, string>(sTagName, sTagValue));
        }
        private void _AddTag(string sTagName, SwiftTextLines vTagValue)
        {
            if (!vTagValue.IsEmpty())
                this._AddTag(sTagName, vTagValue.Join(""));
        }
        private static string _GetSepaTag(string s, int nOffset)
        {
            s = s.Substring(nOffset);
            foreach (string sTag in g_vsSepaTags)
                if (s.StartsWith(sTag))
                    return sTag;
            return null;
        }

        private static int _FindSepaTag(string s, int nStartOffset)
        {
            int iFrom = nStartOffset;
            int nLen = s.Length;
            while (iFrom < nLen)
            {
                // For each '+', every tag is tested for ending exactly at it, using an ordinal,
                // case-sensitive comparison. The tag's start must not lie before nStartOffset,
                // which lets an offset of 1 find only tags that do not start the string.
                int iPos = s.IndexOf('+', iFrom);
                if (iPos < 0)
                    break;
                foreach (string sTag in g_vsSepaTags)
                {
                    int iTagPos = iPos - sTag.Length + 1;
                    if (iTagPos >= nStartOffset && String.Compare(s, iTagPos, sTag, 0, sTag.Length, StringComparison.Ordinal) == 0)
                        return iTagPos;
                }
                iFrom = iPos + 1;
            }
            return -1;
        }
        /// <summary>
        /// Tag names include their trailing '+' and must match exactly in case.
        /// </summary>
        private static string[] g_vsSepaTags = { "EREF+", "KREF+", "MREF+", "CRED+", "DEBT+", "COAM+", "OAMT+", "SVWZ+", "ABWA+", "ABWE+",
            "PURP+", "IBAN+", "BIC+", "MDAT+", "SQTP+", "ORCR+", "ORMR+", "CTAT+", "DDAT+", "MSGID+", "CREDATE+", "NBOFTX+" };

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return m_vTags.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_vTags.GetEnumerator();
        }
    }
}
