/*
 * Holds a signed amount with an ISO 4217 currency code for a qualified 19A field, and turns it
 * into field content and back. The base SecuritiesGenericField calls OnValidate before
 * OnGenerateFieldContent. Its ProcessField clears the field and then runs OnParseFieldContent,
 * turning any exception into a SwiftException. The value is nullable, so an explicit zero can be
 * told apart from an amount that was never set.
 */
using System;
using Galvira.Sepa;

namespace Galvira.Swift.SecuritiesMarkets
{
    /// <summary>
    /// Represents field type 19a - Amount.
    /// </summary>
    public class SecuritiesAmountField : SecuritiesGenericField
    {
        private string m_sCurrencyCode;
        /// <summary>
        /// Null means not set. The Value getter reports 0 in that case, so IsEmpty and OnValidate
        /// test HasValue instead.
        /// </summary>
        private decimal? m_nValue;

        /// <summary>
        /// Instantiates a new SecuritiesAmountField.
        /// </summary>
        public SecuritiesAmountField(string sTag, string sQualifier)
            : base(sTag ?? "19A", sQualifier)
        {
        }

        /// <summary>
        /// Gets or sets the ISO 4217 currency code. Set to null if unused.
        /// </summary>
        /// <exception cref="ArgumentException">The value is not a valid ISO 4217 currency code.</exception>
        public string CurrencyCode
        {
            get { return m_sCurrencyCode; }
            set
            {
                // Null is allowed so the code can be cleared; any other value must pass the
                // currency check.
                if (value != null && !SepaUtil.IsValidCurrencyCode(value))
                {
                    throw new System.ArgumentException(value, "CurrencyCode");
                }
                m_sCurrencyCode = value;
            }
        }

        /// <summary>
        /// Gets or sets the financial instrument amount.
        /// </summary>
        public decimal Value
        {
            get { return m_nValue.GetValueOrDefault(); }
            set { m_nValue = value; }
        }

        /// <summary>
        /// Indicates if this field is completely empty.
        /// </summary>
        public override bool IsEmpty
        {
            get
            {
                return !m_nValue.HasValue && String.IsNullOrEmpty(m_sCurrencyCode);
            }
        }

        protected override string OnValidate()
        {
            if (!m_nValue.HasValue)
            {
                return "Amount value not set.";
            }

            if (String.IsNullOrEmpty(m_sCurrencyCode))
            {
                return "Amount currency not set.";
            }

            if (!SepaUtil.IsValidCurrencyCode(m_sCurrencyCode))
            {
                return "Amoount currency code " + m_sCurrencyCode + " is not valid.";
            }

            return null;
        }

        protected override void OnClear()
        {
            m_sCurrencyCode = null;
            m_nValue = null;
        }

        protected override string OnGenerateFieldContent(string sTag, string sQualifier)
        {
            string sContent = String.Empty;     

            decimal nValue = this.Value;
            // A negative amount is written as an N prefix, then the currency code, then the
            // magnitude, so -12 in USD becomes N, USD and then SwiftAmt.Format(12).
            if (nValue < 0.0m)
            {
                sContent += "N";
                nValue = -nValue;
            }

            sContent += m_sCurrencyCode + SwiftAmt.Format(nValue);

            return sContent;
        }

        protected override void OnParseFieldContent(SwiftField aField)
        {
            string sContent = aField.Content;

            // Find the ISO currency code. It may be prefixed by our sign code char.
            // Stop when we reach the first digit.
            int nCurrencyIndex = 0;
            // Everything before the first digit is the currency code, optionally preceded by N.
            // Content without any digit is rejected.
            for (; nCurrencyIndex < sContent.Length; ++nCurrencyIndex)
            {
                if (sContent[nCurrencyIndex] >= '0' && sContent[nCurrencyIndex] <= '9')
                    break;
            }

            if (nCurrencyIndex == sContent.Length)
            {
                throw new SwiftException(SwiftExceptionCode.MalformedFieldContent, aField);
            }

            decimal nValue;
            try
            {
                nValue = SwiftAmt.Parse(sContent.Substring(nCurrencyIndex));
            }
            catch (Exception)
            {
                throw new SwiftException(SwiftExceptionCode.MalformedFieldContent, aField);
            }

            string sCurrencyCode;
            // The prefix length selects the case. A length of 3 is a bare code; 4 must start with
            // N and negates the amount, so NUSD12 gives USD and minus the parsed 12. Any other
            // length is malformed.
            switch (nCurrencyIndex)
            {
                case 3:
                    sCurrencyCode = sContent.Substring(0, 3);
                    break;

                case 4:
                    if (sContent[0] != 'N')
                    {
                        throw new SwiftException(SwiftExceptionCode.MalformedFieldContent, aField);
                    }

                    sCurrencyCode = sContent.Substring(1, 3);
                    nValue = -nValue;
                    break;

                default:
                    throw new SwiftException(SwiftExceptionCode.MalformedFieldContent, aField);
            }

            // The parsed code bypasses the CurrencyCode setter check, so OnValidate reports an
            // invalid code when the field is next generated.
            m_sCurrencyCode = sCurrencyCode;
            m_nValue = nValue;
        }
    }
}
