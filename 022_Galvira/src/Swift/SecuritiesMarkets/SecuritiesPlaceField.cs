/*
 * Holds a place as a four-character alphanumeric code plus an optional narrative of up to 30 SWIFT
 * characters. It is written as the code alone or as code/narrative, and parsed back into the two
 * parts. The field is empty only when both parts are null, and validation requires the code.
 */
using System;
using System.Text;

namespace Galvira.Swift.SecuritiesMarkets
{
	public class SecuritiesPlaceField : SecuritiesGenericField
	{
		public SecuritiesPlaceField(string sTag, string sQualifier) : base(sTag ?? "94B", sQualifier) { }
		public string Code
		{
			get { return m_sCode; }
			// Null is allowed, but any other value must be exactly four alphanumeric characters.
			set { if (value != null && (value.Length != 4 || !SwiftCharset.IsAlphaNumeric(value))) throw new ArgumentException(value, "Code"); m_sCode = value; }
		}

		public string Narrative
		{
			get { return m_sNarrative; }
			set { if (value != null && (value.Length > 30 || !SwiftCharset.IsSwift(value))) throw new ArgumentException(value, "Narrative"); m_sNarrative = value; }
		}
		#region Public Abstract Methods
		public override bool IsEmpty
		{
			// A narrative with no code is not empty, yet it fails OnValidate, which requires the
			// code.
			get { return m_sCode == null && m_sNarrative == null; }
		}
		#endregion
		#region Protected Abstract Methods

		protected override string OnValidate()
		{
			if (m_sCode == null) return "Place code not set.";
			if (m_sCode.Length != 4 || !SwiftCharset.IsAlphaNumeric(m_sCode)) return "Place code " + m_sCode + " is invalid.";
			return null;
		}

		protected override void OnClear()
		{
			m_sCode = null;
			m_sNarrative = null;
		}

		protected override string OnGenerateFieldContent(string sTag, string sQualifier)
		{
			StringBuilder sContent = new StringBuilder();
			sContent.Append(m_sCode);
			// An empty narrative is treated like null, so no trailing slash is written. For
			// example, code ABCD with narrative xyz gives "ABCD/xyz", and without a narrative just
			// "ABCD".
			if (!string.IsNullOrEmpty(m_sNarrative))
			{
				sContent.Append("/");
				sContent.Append(m_sNarrative);
			}

			return sContent.ToString();
		}

		protected override void OnParseFieldContent(SwiftField aField)
		{
			string sCode = aField.ExtractSubfield(4, SwiftCharsets.AlphaNumeric, SwiftSubfieldFlags.FixedLength);
			// Read after the fixed four-character code with the broader SwiftCharsets.All set.
			// Both parts are then assigned directly, bypassing the setters.
			string sNarrative = aField.ExtractSubfield(30, SwiftCharsets.All, SwiftSubfieldFlags.Optional);

			m_sCode = sCode;
			m_sNarrative = sNarrative;
		}

		#endregion
		#region Private Variables
		private string m_sCode;
		private string m_sNarrative;
		#endregion
	}
}
