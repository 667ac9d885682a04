/*
 * Holds a party identifier of up to 35 characters from the SWIFT character set. It is always
 * written under tag 95Q, and parsing reads the field content back unchanged.
 */
using System;

namespace Galvira.Swift.SecuritiesMarkets
{
	public class SecuritiesPartyField : SecuritiesGenericField
	{
		/// <summary>
		/// A null tag falls back to "95a".
		/// </summary>
		public SecuritiesPartyField(string sTag, string sQualifier) : base(sTag ?? "95a", sQualifier) { }
		public string Party
		{
			get { return m_sParty; }
			// Null is allowed and makes the field empty. Any other value longer than 35 characters
			// or outside the SwiftCharset set throws.
			set { if (value != null && (value.Length > 35 || !SwiftCharset.IsSwift(value))) throw new ArgumentException(value, "Party"); m_sParty = value; }
		}

		#region Public Abstract Methods
		public override bool IsEmpty
		{
			get {return (m_sParty == null);}
		}
		#endregion
		#region Protected Abstract Methods
		protected override string OnValidate()
		{
			if (m_sParty == null) return "SecuritiesPartyField.Party not set.";
			// The setter's checks are repeated here because parsing assigns m_sParty directly,
			// bypassing the setter.
			if (m_sParty.Length > 35 || !SwiftCharset.IsSwift(m_sParty)) return "SecuritiesPartyField.Party " + m_sParty + " not valid.";
			return null;
		}

		protected override string OnChooseFieldTag()
		{
			// Returns 95Q whatever the value, unlike the fields that pick a tag from their
			// content.
			return "95Q";
		}

		protected override void OnClear()
		{
			m_sParty = null;
		}

		protected override string OnGenerateFieldContent(string sTag, string sQualifier)
		{
			return m_sParty;
		}

		protected override void OnParseFieldContent(SwiftField aField)
		{
			m_sParty = aField.Content;
		}
		#endregion
		#region Private Variables
		private string m_sParty;
		#endregion
	}
}
