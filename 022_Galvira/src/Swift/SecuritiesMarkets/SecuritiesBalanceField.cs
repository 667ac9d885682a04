/*
 * Holds a signed quantity balance for a 93B or 93C field: a quantity type, an optional balance
 * type and a nullable value. With the default 93a wildcard, OnChooseFieldTag picks the option from
 * whether a balance type is set. Both generation and parsing insert the balance type subfield only
 * for 93C. The base class validates before generating and clears the field around parsing, so a
 * failed parse leaves it empty.
 */
using System;

namespace Galvira.Swift.SecuritiesMarkets
{
    /// <summary>
    /// Represents field type 93a - Balance.
    /// </summary>
    public class SecuritiesBalanceField : SecuritiesGenericField
    {
        private SwiftQuantityType m_nQuantityType;
        private SecuritiesBalanceType m_nBalanceType;
        /// <summary>
        /// Null means not set. Value reads it as 0, while IsEmpty and OnValidate check HasValue.
        /// </summary>
        private decimal? m_nValue;

        /// <summary>
        /// Instantiates a new SecuritiesBalanceField.
        /// </summary>
        public SecuritiesBalanceField(string sTag, string sQualifier)
            : base(sTag ?? "93a", sQualifier)
        {
        }

        /// <summary>
        /// Gets or sets the balance quantity type. Must be set to a valid value prior to field access.
        /// </summary>
        public SwiftQuantityType QuantityType
        {
            get { return m_nQuantityType; }
            set { m_nQuantityType = value; }
        }

        /// <summary>
        /// Gets or sets the quantity balance type. Must be set to a valid value if and only if <see cref="SecuritiesGenericField.Tag"/> is "93C".
        /// </summary>
        public SecuritiesBalanceType BalanceType
        {
            get { return m_nBalanceType; }
            set { m_nBalanceType = value; }
        }

        /// <summary>
        /// Gets or sets the financial instrument quantity. 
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
                return !m_nValue.HasValue && m_nQuantityType == SwiftQuantityType.Undefined && m_nBalanceType == SecuritiesBalanceType.None;
            }
        }

        protected override string OnValidate()
        {
            if (!m_nValue.HasValue)
                return "Balance value not set.";

            // A balance type is not required here because it only steers the tag choice.
            if (m_nQuantityType == SwiftQuantityType.Undefined)
                return "Balance QuantityType not set.";

            return null;
        }

        /// <summary>
        /// The base class consults this only while Tag is null, for example after Clear with the
        /// wildcard provision. A Tag set by ProcessField takes precedence.
        /// </summary>
        protected override string OnChooseFieldTag()
        {
            // If a balance type is set, use 93C.
            if (m_nBalanceType != SecuritiesBalanceType.None)
                return "93C";

            return "93B";
        }

        protected override void OnClear()
        {
            m_nQuantityType = SwiftQuantityType.Undefined;
            m_nBalanceType = SecuritiesBalanceType.None;
            m_nValue = null;
        }

        protected override string OnGenerateFieldContent(string sTag, string sQualifier)
        {
            string sContent = m_nQuantityType.ToToken() + "/";
            // Content is the quantity type token and a slash, then for 93C the balance type token
            // and a slash, then N for a negative value, then the magnitude. A value of -7 becomes
            // token, slash, N and SwiftAmt.Format(7).
            if (sTag == "93C")
            {
                sContent += m_nBalanceType.ToToken() + "/";
            }

            decimal nValue = this.Value;
            if (nValue < 0.0m)
            {
                sContent += "N";
                nValue = -nValue;
            }

            sContent += SwiftAmt.Format(nValue);

            return sContent;
        }

        protected override void OnParseFieldContent(SwiftField aField)
        {
            string sQuantityType = null;
            string sBalanceType = null;
            bool fNegativeValue = false;

            // Subfields are read in the order they are written: a fixed four-character quantity
            // type, then for 93C a fixed four-character balance type.
            sQuantityType = aField.ExtractSubfield(4, SwiftCharsets.AlphaNumeric, SwiftSubfieldFlags.FixedLength);

            if (aField.Tag == "93C")
            {
                sBalanceType = aField.ExtractSubfield(4, SwiftCharsets.AlphaNumeric, SwiftSubfieldFlags.FixedLength);
            }

            // The sign code may be absent, as the empty check allows. When present it must be N,
            // and anything else is malformed.
            string sNegSign = aField.ExtractCode(1, SwiftCharsets.Alpha, true);
            if (!String.IsNullOrEmpty(sNegSign))
            {
                if (sNegSign == "N")
                {
                    fNegativeValue = true;
                }
                else
                {
                    throw new SwiftException(SwiftExceptionCode.MalformedFieldContent, aField);
                }
            }

            decimal nValue = 0.0m;
            // The amount subfield is optional, up to 15 decimal characters. When it is absent the
            // value stays 0.
            string sValue = aField.ExtractSubfield(15, SwiftCharsets.Decimal, SwiftSubfieldFlags.Optional);
            if (!String.IsNullOrEmpty(sValue))
            {
                nValue = SwiftAmt.Parse(sValue);
            }

            if (fNegativeValue)
                nValue = -nValue;


            // Fields are assigned only after every subfield has been read. For 93B sBalanceType
            // stays null, which FromToken maps to None.
            m_nQuantityType = SwiftQuantityTypeExtensions.FromToken(sQuantityType);
            m_nBalanceType = SecuritiesBalanceTypeExtensions.FromToken(sBalanceType);
            m_nValue = nValue;
        }
    }
}
