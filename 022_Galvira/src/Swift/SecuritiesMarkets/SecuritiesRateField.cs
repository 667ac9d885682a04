/*
 * Holds a rate quoted between two currency codes. It is written as first/second/rate under the
 * default tag 92B and parsed back from two three-letter codes and a decimal. Each part starts
 * unset, and the field is empty only when all three are unset. Validation checks the parts in a
 * fixed order and returns the first problem it finds.
 */
using System;
using Galvira.Sepa;

namespace Galvira.Swift.SecuritiesMarkets
{
	public class SecuritiesRateField : SecuritiesGenericField
	{
		public SecuritiesRateField(string sTag, string sQualifier) : base(sTag ?? "92B", sQualifier) { }
		public string FirstCurrencyCode
		{
			get { return m_sFirstCurrencyCode; }
			// Null unsets the code. A non-null code must pass SepaUtil.IsValidCurrencyCode, or the
			// setter throws.
			set { if (value != null && !SepaUtil.IsValidCurrencyCode(value)) throw new ArgumentException(value, "FirstCurrencyCode"); m_sFirstCurrencyCode = value; }
		}

		public string SecondCurrencyCode
		{
			get { return m_sSecondCurrencyCode; }
			set { if (value != null && !SepaUtil.IsValidCurrencyCode(value)) throw new ArgumentException(value, "SecondCurrencyCode"); m_sSecondCurrencyCode = value; }
		}

		public decimal Rate
		{
			get { return m_nRate ?? 0; }
			// Negative rates throw. Zero is accepted and stored as set, even though Rate also
			// reads 0 when unset.
			set { if (value < decimal.Zero) throw new ArgumentException("Rate"); m_nRate = value; }
		}

		#region Public Abstract Methods
		public override bool IsEmpty
		{
			// Any one part being set makes the field non-empty, so partial input is reported by
			// OnValidate instead.
			get {return (m_sFirstCurrencyCode == null && m_sSecondCurrencyCode == null && !m_nRate.HasValue);}
		}
		#endregion
		#region Protected Abstract Methods
		protected override string OnValidate()
		{
			// Checks run in the order first currency, second currency, then rate, so a field
			// missing several parts reports only the first one.
			if (m_sFirstCurrencyCode == null) return "SecuritiesRateField.FirstCurrencyCode not set.";
			if (!SepaUtil.IsValidCurrencyCode(m_sFirstCurrencyCode)) return "SecuritiesRateField.FirstCurrencyCode " + m_sFirstCurrencyCode + " not valid.";
			if (m_sSecondCurrencyCode == null) return "SecuritiesRateField.SecondCurrencyCode not set.";
			if (!SepaUtil.IsValidCurrencyCode(m_sSecondCurrencyCode)) return "SecuritiesRateField.SecondCurrencyCode " + m_sSecondCurrencyCode + " not valid.";
			if (!m_nRate.HasValue) return "SecuritiesRateField.Rate not set.";

			return null;
		}

		protected override void OnClear()
		{
			m_sFirstCurrencyCode = null;
			m_sSecondCurrencyCode = null;
			m_nRate = null;
		}

		protected override string OnGenerateFieldContent(string sTag, string sQualifier)
		{
			// The ?? 0 fallback writes zero when the rate is unset. For example, EUR and USD with
			// rate 1.25 give "EUR/USD/" followed by SwiftAmt.Format(1.25).
			return m_sFirstCurrencyCode + "/" + m_sSecondCurrencyCode + "/" + SwiftAmt.Format(m_nRate ?? 0);
		}

		protected override void OnParseFieldContent(SwiftField aField)
		{
			// The two calls read the first and then the second code. Both are assigned directly,
			// skipping the setters' currency-code check.
			m_sFirstCurrencyCode = aField.ExtractSubfield(3, SwiftCharsets.Alpha, SwiftSubfieldFlags.FixedLength);
			m_sSecondCurrencyCode = aField.ExtractSubfield(3, SwiftCharsets.Alpha, SwiftSubfieldFlags.FixedLength);
			m_nRate = SwiftAmt.Parse(aField.ExtractSubfield(15, SwiftCharsets.Decimal, SwiftSubfieldFlags.None));
		}
		#endregion
		#region Private Variables
		private string m_sFirstCurrencyCode;
		private string m_sSecondCurrencyCode;
		private decimal? m_nRate;
		#endregion
	}
}
