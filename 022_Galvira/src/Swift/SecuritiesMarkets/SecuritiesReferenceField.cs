/*
 * Holds a reference of at most 16 characters. It is written as the whole field content under the
 * default tag 20C and read back from the content as is.
 */
using System;

namespace Galvira.Swift.SecuritiesMarkets
{
	public class SecuritiesReferenceField : SecuritiesGenericField
	{
		public SecuritiesReferenceField(string sTag, string sQualifier) : base(sTag ?? "20C", sQualifier) { }

		public string Reference
		{
			get { return m_sReference; }
			// Only the length is checked here, and null unsets the reference.
			set { if (value != null && value.Length > 16) throw new ArgumentException(value, "Reference"); m_sReference = value; }
		}
		#region Public Abstract Methods
		public override bool IsEmpty
		{
			// An empty string counts as empty here, but it passes OnValidate, which rejects only
			// null and values over 16 characters.
			get {return (string.IsNullOrEmpty(m_sReference));}
		}
		#endregion
		#region Protected Abstract Methods
		protected override string OnValidate()
		{
			if (m_sReference == null) return "SecuritiesReferenceField.Reference not set.";
			if (m_sReference.Length > 16) return "SecuritiesReferenceField.Reference " + m_sReference + " not valid.";
			return null;
		}

		protected override void OnClear()
		{
			m_sReference = null;
		}

		protected override string OnGenerateFieldContent(string sTag, string sQualifier)
		{
			return m_sReference;
		}

		protected override void OnParseFieldContent(SwiftField aField)
		{
			// Assigned directly, so the 16-character limit is checked only later, in OnValidate.
			m_sReference = aField.Content;
		}
		#endregion
		#region Private Variables
		private string m_sReference;
		#endregion
	}
}
