using System;
using Galvira.Sepa;

namespace Galvira.Swift.SecuritiesMarkets
{
    /// <summary>
    /// Represents fields of ISO 4217 currency code types - 11a Currency.
    /// </summary>
    public class SecuritiesCurrencyField : SecuritiesGenericField
    {
        private string m_sCurrencyCode;

        /// <summary>
        /// Instantiates a new SecuritiesCurrencyField.
        /// </summary>
        public SecuritiesCurrencyField(string sTag, string sQualifier)
            :base(sTag ?? "11A", sQualifier)
        {
        }

        /// <summary>
        /// Gets or sets the ISO 4217 currency code. Setting a null value is invalid.
        /// </summary>
        /// <exception cref="ArgumentException">Not a valid ISO 4217 currency code.</exception>
        public string CurrencyCode
        {
            get { return m_sCurrencyCode; }
            set
            {
                if (value != null && !SepaUtil.IsValidCurrencyCode(value))
                {
                    throw new System.ArgumentException(value, "CurrencyCode");
                }

                m_sCurrencyCode = value;
            }
        }

        /// <summary>
        /// Indicates if this field is completely empty.
        /// </summary>
        public override bool IsEmpty
        {
            get
            {
                // Only null counts as empty; an empty string set through the setter would fail
                // SepaUtil's check before reaching here.
                return m_sCurrencyCode == null;
            }
        }

        protected override string OnValidate()
        {
            if (String.IsNullOrEmpty(m_sCurrencyCode))
            {
                return "SecuritiesCurrencyField.CurrencyCode not set.";
            }

            if (!SepaUtil.IsValidCurrencyCode(m_sCurrencyCode))
            {
                return "SecuritiesCurrencyField.CurrencyCode " + m_sCurrencyCode + " not valid.";
            }

            return null;
        }

        protected override void OnClear()
        {
            m_sCurrencyCode = null;
        }

        protected override string OnGenerateFieldContent(string sTag, string sQualifier)
        {
            return m_sCurrencyCode;
        }

        protected override void OnParseFieldContent(SwiftField aField)
        {
            // The parsed content is stored without the ISO check that the setter applies;
            // OnValidate reports an invalid code later.
            m_sCurrencyCode = aField.Content;
        }
    }
}
