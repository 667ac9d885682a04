using System;
using System.Text;

namespace Galvira.Sepa
{
	/// <summary>
	/// An International Bank Account Number (ISO 13616): country code, two check digits (mod 97)
	/// and the national account part. A default value (NullIBAN) holds no IBAN.
	/// </summary>
	public struct SepaIBAN : IEquatable<SepaIBAN>
	{
		private readonly string m_sIBAN;

		public static readonly SepaIBAN NullIBAN = new SepaIBAN();

		/// <summary>
		/// An IBAN from text (blanks and case ignored); null or empty text gives NullIBAN.
		/// </summary>
		/// <exception cref="SepaException">The text is no valid IBAN.</exception>
		public SepaIBAN(string sIBAN)
		{
			string s = Capture(sIBAN);
			if (String.IsNullOrEmpty(s))
			{
				m_sIBAN = null;
				return;
			}
			if (!IsValid(s))
				throw new SepaException(SepaExceptionCode.InvalidIBAN, "Invalid IBAN: " + sIBAN);
			m_sIBAN = s;
		}

		/// <summary>The German IBAN of bank code and account number (the account number is padded to 10 digits).</summary>
		public SepaIBAN(string sCountryCode, string sBankCode, string sAcctNo)
			: this(Build(sCountryCode, sBankCode, sAcctNo))
		{
		}

		public string IBAN => m_sIBAN;
		public bool IsNull => m_sIBAN == null;
		public string CountryCode => GetCountryCode(m_sIBAN);
		/// <summary>National bank code part (by the country's IBAN layout).</summary>
		public string BankCode => _Part(m_sIBAN, true);
		/// <summary>National account number part (by the country's IBAN layout).</summary>
		public string AcctNo => _Part(m_sIBAN, false);

		public override string ToString() => m_sIBAN ?? String.Empty;
		public bool Equals(SepaIBAN o) => m_sIBAN == o.m_sIBAN;
		public override bool Equals(object obj) => obj is SepaIBAN o && Equals(o);
		public override int GetHashCode() => m_sIBAN?.GetHashCode() ?? 0;
		public static bool operator ==(SepaIBAN a, SepaIBAN b) => a.Equals(b);
		public static bool operator !=(SepaIBAN a, SepaIBAN b) => !a.Equals(b);

		//--------------------------------------------------------------------------------------

		/// <summary>The text without blanks and separators, in upper case; null for null.</summary>
		public static string Capture(string sText)
		{
			if (sText == null)
				return null;
			StringBuilder sb = new StringBuilder(sText.Length);
			foreach (char ch in sText)
			{
				if (Char.IsWhiteSpace(ch) || ch == '-' || ch == '.' || ch == '\u00A0')
					continue;
				sb.Append(Char.ToUpperInvariant(ch));
			}
			return sb.ToString();
		}

		/// <summary>The IBAN of the text, or NullIBAN when it holds no valid IBAN.</summary>
		public static SepaIBAN TryCapture(string sText)
		{
			string s = Capture(sText);
			return IsValid(s) ? new SepaIBAN(s) : NullIBAN;
		}

		/// <summary>
		/// True for a valid IBAN: 15 to 34 letters and digits, a country code, the length of the
		/// country's layout where known, and check digits that give 1 modulo 97.
		/// </summary>
		public static bool IsValid(string sIBAN)
		{
			if (sIBAN == null || sIBAN.Length < 15 || sIBAN.Length > 34)
				return false;
			if (!SepaUtil.IsValidCountryCode(sIBAN.Substring(0, 2)) || !SepaUtil.IsNumeric(sIBAN.Substring(2, 2)))
				return false;
			foreach (char ch in sIBAN)
				if (!((ch >= '0' && ch <= '9') || (ch >= 'A' && ch <= 'Z')))
					return false;
			SepaIBANSpec aSpec = SepaIBANSpec.Find(sIBAN.Substring(0, 2));
			if (aSpec != null && aSpec.Length != sIBAN.Length)
				return false;
			return Mod97(sIBAN.Substring(4) + sIBAN.Substring(0, 4)) == 1;
		}

		/// <summary>The IBAN in groups of four ("DE89 3704 0044 ..."); null when it is no valid IBAN.</summary>
		public static string Format(string sIBAN)
		{
			string s = Capture(sIBAN);
			return IsValid(s) ? SepaUtil.FormatInGroupsOfFour(s) : null;
		}

		public static string GetCountryCode(string sIBAN)
		{
			return (sIBAN != null && sIBAN.Length >= 2 && SepaUtil.IsValidCountryCode(sIBAN.Substring(0, 2))) ? sIBAN.Substring(0, 2) : null;
		}

		/// <summary>The bank code (Bankleitzahl) of a German IBAN; else null.</summary>
		public static string GetGermanBankCode(string sIBAN)
		{
			sIBAN = Capture(sIBAN);
			return (sIBAN != null && sIBAN.Length == 22 && sIBAN.StartsWith("DE")) ? sIBAN.Substring(4, 8) : null;
		}

		/// <summary>The account number of a German IBAN without leading zeros; else null.</summary>
		public static string GetGermanAcctNo(string sIBAN)
		{
			sIBAN = Capture(sIBAN);
			if (sIBAN == null || sIBAN.Length != 22 || !sIBAN.StartsWith("DE"))
				return null;
			string s = sIBAN.Substring(12).TrimStart('0');
			return s.Length == 0 ? "0" : s;
		}

		/// <summary>Country code, check digits and the national part (bank code and account number, padded).</summary>
		public static string Build(string sCountryCode, string sBankCode, string sAcctNo)
		{
			if (sCountryCode == null || sBankCode == null || sAcctNo == null)
				throw new ArgumentNullException();
			SepaIBANSpec aSpec = SepaIBANSpec.Find(sCountryCode);
			string sBban = aSpec != null
				? sBankCode.PadLeft(aSpec.BankCodeLength, '0') + sAcctNo.PadLeft(aSpec.AcctNoLength, '0')
				: sBankCode + sAcctNo;
			int nCheck = 98 - Mod97(sBban + sCountryCode + "00");
			return sCountryCode + nCheck.ToString("00") + sBban;
		}

		private static string _Part(string sIBAN, bool fBankCode)
		{
			if (sIBAN == null)
				return null;
			SepaIBANSpec aSpec = SepaIBANSpec.Find(GetCountryCode(sIBAN));
			if (aSpec == null)
				return null;
			return fBankCode ? sIBAN.Substring(4, aSpec.BankCodeLength) : sIBAN.Substring(4 + aSpec.BankCodeLength);
		}

		/// <summary>The remainder modulo 97 of the number that the text gives with A=10 ... Z=35.</summary>
		internal static int Mod97(string s)
		{
			int nRest = 0;
			foreach (char ch in s)
			{
				if (ch >= '0' && ch <= '9')
					nRest = (nRest * 10 + (ch - '0')) % 97;
				else if (ch >= 'A' && ch <= 'Z')
					nRest = (nRest * 100 + (ch - 'A' + 10)) % 97;
				else
					return -1;
			}
			return nRest;
		}
	}
}
