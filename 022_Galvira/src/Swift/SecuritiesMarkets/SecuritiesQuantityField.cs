/*
 * Holds a quantity as a SwiftQuantityType plus a non-negative amount. It is written as the type's
 * token, a slash and the formatted amount, and parsed back from a four-character token and a
 * decimal. The field is empty only when both parts are unset, and validation needs both.
 */
namespace Galvira.Swift.SecuritiesMarkets
{
	public class SecuritiesQuantityField : SecuritiesGenericField
	{
		/// <summary>
		/// A null tag falls back to "36B". SecuritiesOrderDetails passes a null qualifier and
		/// assigns Qualifier afterwards.
		/// </summary>
		public SecuritiesQuantityField(string sTag, string sQualifier) : base(sTag ?? "36B", sQualifier) { }
		public SwiftQuantityType QuantityType
		{
			get { return m_nQuantityType; }
			set { m_nQuantityType = value; }
		}

		public decimal Amount
		{
			// Reads 0 when unset. Negative values are rejected by the setter.
			get { return m_nAmount ?? 0; }
			set { if (value < decimal.Zero) throw new System.ArgumentException("Amount"); m_nAmount = value; }
		}
		#region Public Abstract Methods
		public override bool IsEmpty
		{
			// Undefined is the unset state of the type. A field with only a type or only an amount
			// is not empty, but it fails OnValidate.
			get {return (!m_nAmount.HasValue && m_nQuantityType == SwiftQuantityType.Undefined);}
		}
		#endregion
		#region Protected Abstract Methods
		protected override string OnValidate()
		{
			if (!m_nAmount.HasValue) return "SecuritiesQuantityField.Amount not set.";
			if (m_nQuantityType == SwiftQuantityType.Undefined) return "SecuritiesQuantityField.QuantityType not set.";
			return null;
		}

		protected override void OnClear()
		{
			m_nQuantityType = SwiftQuantityType.Undefined;
			// Clearing resets the amount to unset, so a cleared field is empty.
			m_nAmount = null;
		}

		protected override string OnGenerateFieldContent(string sTag, string sQualifier)
		{
			// For example, a type whose token is ABCD with amount 100 gives "ABCD/" followed by
			// SwiftAmt.Format(100). An unset amount is written as zero.
			return m_nQuantityType.ToToken() + "/" + SwiftAmt.Format(Amount);
		}

		protected override void OnParseFieldContent(SwiftField aField)
		{
			string sQuantityType = aField.ExtractSubfield(4, SwiftCharsets.AlphaNumeric, SwiftSubfieldFlags.FixedLength);
            string sAmount = aField.ExtractSubfield(15, SwiftCharsets.Decimal, SwiftSubfieldFlags.None);

			// The four-character token is turned back into the enum, and the amount is assigned
			// directly, bypassing the setter's sign check.
			m_nQuantityType = SwiftQuantityTypeExtensions.FromToken(sQuantityType);
			m_nAmount = SwiftAmt.Parse(sAmount);
		}
		#endregion
		#region Private Variables
		private SwiftQuantityType m_nQuantityType;
		private decimal? m_nAmount;
		#endregion
	}
}
