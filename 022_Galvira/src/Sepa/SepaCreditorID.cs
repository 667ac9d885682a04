using System;

namespace Galvira.Sepa
{
	/// <summary>
	/// A SEPA creditor identifier (e.g. "DE98ZZZ09999999999"): country code, two check digits,
	/// a three-character business code and the national identifier. The check digits are
	/// ISO 7064 mod 97-10 over national identifier and country code; the business code is not
	/// part of them. A default value (Null) holds none.
	/// </summary>
	public struct SepaCreditorID : IEquatable<SepaCreditorID>
	{
		private readonly string m_sCreditorID;

		public static readonly SepaCreditorID Null = new SepaCreditorID();

		/// <exception cref="ArgumentException">The text is no valid creditor identifier.</exception>
		public SepaCreditorID(string sCreditorID)
		{
			string s = Capture(sCreditorID);
			if (!IsValid(s))
				throw new ArgumentException("Invalid creditor identifier: " + sCreditorID, nameof(sCreditorID));
			m_sCreditorID = s;
		}

		public string CreditorID => m_sCreditorID;
		public bool IsNull => m_sCreditorID == null;
		public string CountryCode => m_sCreditorID?.Substring(0, 2);

		public override string ToString() => m_sCreditorID ?? String.Empty;
		public bool Equals(SepaCreditorID o) => m_sCreditorID == o.m_sCreditorID;
		public override bool Equals(object obj) => obj is SepaCreditorID o && Equals(o);
		public override int GetHashCode() => m_sCreditorID?.GetHashCode() ?? 0;

		/// <summary>The text without blanks, in upper case; null for null or blank text.</summary>
		public static string Capture(string sText)
		{
			if (sText == null)
				return null;
			string s = sText.Replace(" ", "").Replace("\u00A0", "").Trim().ToUpperInvariant();
			return s.Length == 0 ? null : s;
		}

		/// <summary>True for 9 to 35 letters and digits whose check digits fit.</summary>
		public static bool IsValid(string sCreditorID)
		{
			if (sCreditorID == null || sCreditorID.Length < 9 || sCreditorID.Length > 35)
				return false;
			if (!SepaUtil.IsValidCountryCode(sCreditorID.Substring(0, 2)) || !SepaUtil.IsNumeric(sCreditorID.Substring(2, 2)))
				return false;
			foreach (char ch in sCreditorID)
				if (!((ch >= '0' && ch <= '9') || (ch >= 'A' && ch <= 'Z')))
					return false;
			return SepaIBAN.Mod97(sCreditorID.Substring(7) + sCreditorID.Substring(0, 4)) == 1;
		}

		/// <summary>The identifier for display (captured, upper case); text that holds none is given back as it is.</summary>
		public static string Format(string sCreditorID)
		{
			string s = Capture(sCreditorID);
			return IsValid(s) ? s : sCreditorID;
		}

		/// <summary>True when both name the same creditor: equal but for the business code.</summary>
		public static bool SameCreditor(string sCreditorID1, string sCreditorID2)
		{
			string s1 = Capture(sCreditorID1), s2 = Capture(sCreditorID2);
			if (s1 == null || s2 == null || s1.Length < 7 || s2.Length < 7)
				return s1 == s2;
			return s1.Substring(0, 4) == s2.Substring(0, 4) && s1.Substring(7) == s2.Substring(7);
		}
	}
}
