using System;
using System.Collections.Generic;
using Galvira.Sepa;

namespace Galvira.Scraper
{
    /// <summary>
    /// Inclusive numeric range of card numbers, compared as whole unsigned integers.
    /// </summary>
    internal class ScraperCardNumberRange
    {
        private UInt64 m_nFromCardNo;
        private UInt64 m_nToCardNo;

        public ScraperCardNumberRange(UInt64 nFromCardNo, UInt64 nToCardNo)
        {
            // A reversed range is rejected, so every stored range has From <= To.
            if (nFromCardNo > nToCardNo) throw new ArgumentException();

            m_nFromCardNo = nFromCardNo;
            m_nToCardNo = nToCardNo;
        }

        public UInt64 FromCardNo
        {
            get { return m_nFromCardNo; }
        }

        public UInt64 ToCardNo
        {
            get { return m_nToCardNo; }
        }
    }

    /// <summary>
    /// Holds the BINs a product accepts, either as plain string prefixes or as numeric ranges.
    /// </summary>
    public class ScraperCardNumberRanges
    {
        private string[] m_vsBinPrefixes;
        private ScraperCardNumberRange[] m_vNumericRanges;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="vsBinRanges">Credit card BIN prefixes or BIN ranges in the form "AAAAAA" or "AAAAAA-BBBBBB" (BIN = Bank Identification Number, typically the first 6 digits of a credit card number)</param>
        public ScraperCardNumberRanges(params string[] vsBinRanges)
        {
            List<string> tPrefixes = new List<string>();
            List<ScraperCardNumberRange> tNumericRanges = new List<ScraperCardNumberRange>();

            foreach (string sBinRange in vsBinRanges)
            {
                // "AAAAAA-BBBBBB" splits into two parts and becomes a numeric range. Anything
                // else, including text with two or more dashes, is kept as a literal prefix. A
                // part that is not a number throws at construction.
                string[] vsMinMax = sBinRange.Split('-');
                if (vsMinMax.Length == 2)
                {
                    var tRange = new ScraperCardNumberRange(UInt64.Parse(vsMinMax[0]), UInt64.Parse(vsMinMax[1]));
                    tNumericRanges.Add(tRange);
                }
                else
                {
                    tPrefixes.Add(sBinRange);
                }
            }

            m_vsBinPrefixes = tPrefixes.ToArray();
            m_vNumericRanges = tNumericRanges.ToArray();
        }

        public bool ContainsCard(string sCreditCardNo)
        {
            if (m_vsBinPrefixes == null || m_vNumericRanges == null) return false;
            if (String.IsNullOrEmpty(sCreditCardNo)) return false;

            foreach (string sBinPrefix in m_vsBinPrefixes)
            {
                // Prefix match first: "523224" matches any number starting with those digits,
                // whatever its length.
                if (sCreditCardNo.StartsWith(sBinPrefix))
                    return true;
            }

            // Ranges compare the leading digits of the card number, as many as the upper bound
            // has, so a 6-digit bound matches the BIN of a 16-digit number.
            if (m_vNumericRanges.Length > 0 && SepaUtil.IsNumeric(sCreditCardNo))
            {
                foreach (ScraperCardNumberRange tRange in m_vNumericRanges)
                {
                    int nDigits = tRange.ToCardNo.ToString().Length;
                    string sHead = sCreditCardNo.Length > nDigits ? sCreditCardNo.Substring(0, nDigits) : sCreditCardNo;
                    // A number longer than UInt64 allows, about 20 digits, makes this Parse throw.
                    UInt64 nValue = UInt64.Parse(sHead);

                    if (nValue >= tRange.FromCardNo && nValue <= tRange.ToCardNo) return true;
                }
            }

            // An empty or null card number, or one matching neither list, is rejected.
            return false;
        }
    }
}
