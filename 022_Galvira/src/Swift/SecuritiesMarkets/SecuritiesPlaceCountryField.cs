/*
 * Holds a country code checked with SepaUtil.IsValidCountryCode and writes it as the whole field
 * content, under the default tag 94C. Parsing copies the content back as is without going through
 * the setter, so OnValidate repeats the check.
 */
using System;
using Galvira.Sepa;

namespace Galvira.Swift.SecuritiesMarkets
{
	public class SecuritiesPlaceCountryField : SecuritiesGenericField
	{
		/// <summary>
		/// A null tag falls back to "94C".
		/// </summary>
		public SecuritiesPlaceCountryField(string sTag, string sQualifier) : base(sTag ?? "94C", sQualifier) { }
		public string CountryCode
		{
			get { return m_sCountryCode; }
			// Null unsets the code and makes the field empty. A non-null code that fails the
			// country-code check throws ArgumentException.
			set { if (value != null && !SepaUtil.IsValidCountryCode(value)) throw new ArgumentException(value, "CountryCode"); m_sCountryCode = value; }
		}
		#region Public Abstract Methods
		public override bool IsEmpty
		{
			get { return m_sCountryCode == null; }
		}
		#endregion
		#region Protected Abstract Methods

		protected override string OnValidate()
		{
			if (m_sCountryCode == null) return "SecuritiesPlaceCountryField CountryCode not set.";
			if (!SepaUtil.IsValidCountryCode(m_sCountryCode)) return "SecuritiesPlaceCountryField CountryCode " + m_sCountryCode + " not valid.";
			return null;
		}

		protected override void OnClear()
		{
			m_sCountryCode = null;
		}

		protected override string OnGenerateFieldContent(string sTag, string sQualifier)
		{
			return m_sCountryCode;
		}

		protected override void OnParseFieldContent(SwiftField aField)
		{
			// Assigned directly, so the country-code check runs only later, in OnValidate.
			m_sCountryCode = aField.Content;
		}
		#endregion
		#region Private Variables
		private string m_sCountryCode;
		#endregion
	}
}
