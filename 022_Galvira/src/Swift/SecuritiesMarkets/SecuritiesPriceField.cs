/*
 * Holds a price made of a four-character type code, an optional currency and a non-negative
 * amount. With no currency the price counts as a percentage and is written under 90A as
 * type/amount. With a currency it is written under 90B as type/currency followed directly by the
 * amount. Parsing reads the same layout back, and validation needs the amount and the type code.
 */
using System;
using System.Text;
using Galvira.Sepa;

namespace Galvira.Swift.SecuritiesMarkets
{
	public class SecuritiesPriceField : SecuritiesGenericField
	{
		public SecuritiesPriceField(string sTag, string sQualifier) : base(sTag ?? "90a", sQualifier) { }
		public string TypeCode
		{
			get { return m_sTypeCode; }
			set { if (value != null && (value.Length != 4 || !SwiftCharset.IsAlphaNumeric(value))) throw new ArgumentException(value, "TypeCode"); m_sTypeCode = value; }
		}

		public string CurrencyCode
		{
			get { return m_sCurrencyCode; }
			set { if (value != null && !SepaUtil.IsValidCurrencyCode(value)) throw new ArgumentException(value, "CurrencyCode"); m_sCurrencyCode = value; }
		}

		public decimal Amount
		{
			// Reads 0 when unset. The nullable backing field lets IsEmpty and OnValidate tell
			// unset apart from zero.
			get { return m_nAmount ?? 0; }
			// Negative amounts throw, while zero is accepted and counts as set.
			set { if (value < decimal.Zero) throw new ArgumentException("Amount"); m_nAmount = value; }
		}

		public bool IsPercentage
		{
			// Depends only on the currency being null, so setting CurrencyCode to null turns the
			// price into a percentage and switches the tag to 90A.
			get { return (m_sCurrencyCode == null); }
		}
		#region Public Abstract Methods
		public override bool IsEmpty
		{
			// The field is empty only when both the amount and the type code are unset; a currency
			// alone does not make it non-empty.
			get {return (!m_nAmount.HasValue && string.IsNullOrEmpty(m_sTypeCode));}
		}
		#endregion
		#region Protected Abstract Methods
		protected override string OnValidate()
		{
			if (!m_nAmount.HasValue) return "SecuritiesPriceField.Amount not set.";
			if (string.IsNullOrEmpty(m_sTypeCode)) return "SecuritiesPriceField.TypeCode not set.";
			if (m_sTypeCode.Length != 4 || !SwiftCharset.IsAlphaNumeric(m_sTypeCode)) return "SecuritiesPriceField.TypeCode " + m_sTypeCode + " not valid.";
			if (m_sCurrencyCode != null && !SepaUtil.IsValidCurrencyCode(m_sCurrencyCode)) return "SecuritiesPriceField.CurrencyCode " + m_sCurrencyCode + " not valid.";
			return null;
		}

		protected override string OnChooseFieldTag()
		{
			// Use 90B (monetary amount) if currency code, 90A (percentage) otherwise
			//
			if (IsPercentage)
			{
				return "90A";
			}

			return "90B";
		}

		protected override void OnClear()
		{
			m_sTypeCode = null;
			m_sCurrencyCode = null;
			m_nAmount = null;
		}

		protected override string OnGenerateFieldContent(string sTag, string sQualifier)
		{
			StringBuilder sContent = new StringBuilder();
			sContent.Append(m_sTypeCode);
			sContent.Append("/");
			if (sTag == "90B")
			{
				// The currency sits between the slash and the amount with no separator. For
				// example, type ABCD, currency USD and amount 101.5 give "ABCD/USD" followed by
				// SwiftAmt.Format(101.5).
				sContent.Append(m_sCurrencyCode);
			}
			sContent.Append(SwiftAmt.Format(Amount));
			return sContent.ToString();
		}

		protected override void OnParseFieldContent(SwiftField aField)
		{
			string sTypeCode;
			string sCurrencyCode = null;

			sTypeCode = aField.ExtractSubfield(4, SwiftCharsets.AlphaNumeric, SwiftSubfieldFlags.FixedLength);
			// The currency is read only for 90B. For any other tag it stays null, so the parsed
			// price is a percentage.
			if (aField.Tag == "90B")
			{
				sCurrencyCode = aField.ExtractCode(3, SwiftCharsets.Alpha | SwiftCharsets.LowerAlpha, true);
				// A 90B field that carries no currency code is given EUR.
				if (string.IsNullOrEmpty(sCurrencyCode))
				{
					sCurrencyCode = "EUR";
				}
			}

			string sAmount = aField.ExtractSubfield(15, SwiftCharsets.Numeric | SwiftCharsets.Comma | SwiftCharsets.Blank, SwiftSubfieldFlags.None);
		    // The amount subfield allows blanks, so it is trimmed before SwiftAmt.Parse. The
		    // null-conditional keeps a null subfield null.
		    sAmount = sAmount?.Trim();

			m_sTypeCode = sTypeCode;
			m_sCurrencyCode = sCurrencyCode;
			m_nAmount = SwiftAmt.Parse(sAmount);
		}

		#endregion
		#region Private Variables
		private string m_sTypeCode;
		private string m_sCurrencyCode;
		private decimal? m_nAmount;
		#endregion
	}
}
