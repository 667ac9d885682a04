/*
 * Holds a signed whole-number count from -999 to 999. It is written as three digits with an 'N'
 * prefix when negative, and that form is read back. The value stays unset, and the field empty,
 * until it is assigned or parsed, and Clear returns it to unset.
 */
using System;

namespace Galvira.Swift.SecuritiesMarkets
{
	public class SecuritiesNumberCountField : SecuritiesGenericField
	{
		/// <summary>
		/// A null tag falls back to "99A".
		/// </summary>
		public SecuritiesNumberCountField(string sTag, string sQualifier) : base(sTag ?? "99A", sQualifier) { }
		public int NumberCount
		{
			// Reads 0 when unset, so use IsEmpty to tell unset apart from a real zero.
			get { return m_nNumberCount ?? 0; }
			set { if (value < -999 || value > 999) throw new ArgumentException(value.ToString(), "NumberCount"); else m_nNumberCount = value; }
		}

		#region Public Abstract Methods
		public override bool IsEmpty
		{
			get { return (!m_nNumberCount.HasValue); }
		}
		#endregion
		#region Protected Abstract Methods
		protected override string OnValidate()
		{
			if (!m_nNumberCount.HasValue) return "SecuritiesNumberCountField.NumberCount not set.";
			return null;
		}

		protected override void OnClear()
		{
			m_nNumberCount = null;
		}

		protected override string OnGenerateFieldContent(string sTag, string sQualifier)
		{
			string sContent;

			// .Value throws InvalidOperationException if the count is unset.
			int nNumberCount = m_nNumberCount.Value;
			if (nNumberCount < 0)
			{
				// For example, -5 becomes "N005" and 42 becomes "042".
				sContent = "N" + (-nNumberCount).ToString("D3");
			}
			else
			{
				sContent = nNumberCount.ToString("D3");
			}

			return sContent;
		}

		protected override void OnParseFieldContent(SwiftField aField)
		{
			string sContent = aField.Content;
			if (string.IsNullOrEmpty(sContent)) throw new SwiftException(SwiftExceptionCode.MalformedFieldContent, aField);

			bool bNegative = false;
			// A leading 'N' marks a negative count and is stripped before the digits are parsed.
			if (sContent[0] == 'N')
			{
				bNegative = true;
				sContent = sContent.Substring(1);
			}

			// int.Parse throws FormatException on content with no digits, such as a lone "N".
			int nNumberCount = int.Parse(sContent);

			m_nNumberCount = bNegative ? -nNumberCount : nNumberCount;
		}
		#endregion
		#region Private Variables
		private int? m_nNumberCount;
		#endregion
	}
}
