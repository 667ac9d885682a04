using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace Galvira.Sepa
{
	/// <summary>
	/// Helpers of the SEPA classes: trimming and checking texts against the SEPA character set,
	/// identifiers, country and currency codes, amounts and dates, and small XML read and write
	/// steps.
	/// </summary>
	public static class SepaUtil
	{
		// SEPA Latin character set (EPC): a-z A-Z 0-9 / - ? : ( ) . , ' + space
		private const string SEPA_CHARS = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789/-?:().,'+ ";
		private const string GERMAN_CHARS = "ÄÖÜäöüß&*$%";

		//--------------------------------------------------------------------------------------
		// Texts

		/// <summary>Trims the text; an empty text gives null.</summary>
		public static string Trim(string sText)
		{
			if (sText == null)
				return null;
			sText = sText.Trim();
			return sText.Length == 0 ? null : sText;
		}

		/// <summary>Trims the text and cuts it to the given length; an empty text gives null.</summary>
		public static string Trim(string sText, int nMaxLength)
		{
			sText = Trim(sText);
			if (sText != null && sText.Length > nMaxLength)
				sText = sText.Substring(0, nMaxLength).TrimEnd();
			return sText;
		}

		public static string NullTrim(string sText) => Trim(sText);

		/// <summary>A reference as read from a statement: trimmed, null when empty.</summary>
		public static string TrimReference(string sText) => Trim(sText);

		/// <summary>Trims the text and throws when it is longer than allowed.</summary>
		public static string ValidateMaxText(string sText, int nMaxLength, string sName)
		{
			sText = Trim(sText);
			if (sText != null && sText.Length > nMaxLength)
				throw new ArgumentException(sName + " must not be longer than " + nMaxLength + " characters.", sName);
			return sText;
		}

		public static string ValidateCountryCode(string sCountryCode, string sName)
		{
			sCountryCode = Trim(sCountryCode);
			if (sCountryCode != null && !IsValidCountryCode(sCountryCode))
				throw new ArgumentException(sName + " is no valid country code.", sName);
			return sCountryCode;
		}

		/// <summary>Splits a text into pieces of at most the given length.</summary>
		public static List<string> SplitString(string sText, int nMaxLength)
		{
			List<string> vs = new List<string>();
			sText = Trim(sText);
			if (sText == null)
				return vs;
			for (int i = 0; i < sText.Length; i += nMaxLength)
				vs.Add(sText.Substring(i, Math.Min(nMaxLength, sText.Length - i)));
			return vs;
		}

		/// <summary>
		/// Splits "12345 Town" into post code and town: the first word is the post code when it
		/// holds a digit.
		/// </summary>
		public static (string, string) SplitPostCodeAndTownName(string sText)
		{
			sText = Trim(sText);
			if (sText == null)
				return (null, null);
			int nBlank = sText.IndexOf(' ');
			string sFirst = nBlank < 0 ? sText : sText.Substring(0, nBlank);
			bool fHasDigit = false;
			foreach (char ch in sFirst)
				if (Char.IsDigit(ch))
					fHasDigit = true;
			if (!fHasDigit)
				return (null, Trim(sText, 35));
			return (Trim(sFirst, 16), nBlank < 0 ? null : Trim(sText.Substring(nBlank + 1), 35));
		}

		public static string FormatInGroupsOfFour(string sText)
		{
			if (sText == null)
				return null;
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < sText.Length; i++)
			{
				if (i > 0 && i % 4 == 0)
					sb.Append(' ');
				sb.Append(sText[i]);
			}
			return sb.ToString();
		}

		/// <summary>Keeps only the letters and digits of the text (as upper case).</summary>
		public static string CaptureAlphaNum(string sText)
		{
			if (sText == null)
				return null;
			StringBuilder sb = new StringBuilder();
			foreach (char ch in sText)
				if ((ch >= '0' && ch <= '9') || (ch >= 'A' && ch <= 'Z') || (ch >= 'a' && ch <= 'z'))
					sb.Append(Char.ToUpperInvariant(ch));
			return sb.ToString();
		}

		//--------------------------------------------------------------------------------------
		// Character classes

		public static bool IsNumeric(char ch) => ch >= '0' && ch <= '9';

		public static bool IsNumeric(string sText)
		{
			if (String.IsNullOrEmpty(sText))
				return false;
			foreach (char ch in sText)
				if (!IsNumeric(ch))
					return false;
			return true;
		}

		public static bool IsAlpha(string sText)
		{
			if (String.IsNullOrEmpty(sText))
				return false;
			foreach (char ch in sText)
				if (!((ch >= 'A' && ch <= 'Z') || (ch >= 'a' && ch <= 'z')))
					return false;
			return true;
		}

		public static bool IsAlphaNumeric(string sText)
		{
			if (String.IsNullOrEmpty(sText))
				return false;
			foreach (char ch in sText)
				if (!((ch >= 'A' && ch <= 'Z') || (ch >= 'a' && ch <= 'z') || IsNumeric(ch)))
					return false;
			return true;
		}

		public static bool IsAlphaNumeric(string sText, int nLength)
		{
			return sText != null && sText.Length == nLength && IsAlphaNumeric(sText);
		}

		public static bool IsValidCountryCode(string sCode)
		{
			return sCode != null && sCode.Length == 2 && sCode[0] >= 'A' && sCode[0] <= 'Z' && sCode[1] >= 'A' && sCode[1] <= 'Z';
		}

		public static bool IsValidCurrencyCode(string sCode)
		{
			if (sCode == null || sCode.Length != 3)
				return false;
			foreach (char ch in sCode)
				if (ch < 'A' || ch > 'Z')
					return false;
			return true;
		}

		/// <summary>True when every character is of the SEPA character set.</summary>
		public static bool CheckCharset(string sText)
		{
			if (sText == null)
				return true;
			foreach (char ch in sText)
				if (SEPA_CHARS.IndexOf(ch) < 0)
					return false;
			return true;
		}

		/// <summary>
		/// SEPA identifier (e.g. EndToEndId, MsgId, mandate): 1 to 35 characters of the SEPA set
		/// without blanks, not starting or ending with '/' and holding no "//".
		/// </summary>
		public static bool CheckIdentification(string sId)
		{
			if (String.IsNullOrEmpty(sId) || sId.Length > 35)
				return false;
			if (sId.IndexOf(' ') >= 0 || sId.StartsWith("/") || sId.EndsWith("/") || sId.Contains("//"))
				return false;
			return CheckCharset(sId);
		}

		/// <summary>An identifier of letters, digits and the SEPA signs, at most 35 characters.</summary>
		public static bool IsValidID(string sId)
		{
			return !String.IsNullOrEmpty(sId) && sId.Length <= 35 && CheckCharset(sId);
		}

		//--------------------------------------------------------------------------------------
		// Enforcing the character set

		/// <summary>
		/// Replaces what the SEPA character set lacks: German umlauts and ß are written out,
		/// '&amp;' becomes '+', other characters become chReplace.
		/// </summary>
		public static string EnforceCharset(string sText, char chReplace)
		{
			return _Enforce(sText, chReplace, false);
		}

		/// <summary>Like EnforceCharset, but keeps the German umlauts, ß, '&amp;' and '*', '$', '%'.</summary>
		public static string EnforceGermanCharset(string sText, char chReplace)
		{
			return _Enforce(sText, chReplace, true);
		}

		public static string EnforceName(string sName)
		{
			return Trim(EnforceCharset(sName, ' '), 70);
		}

		public static string EnforceName(string sName, string sDefault)
		{
			return EnforceName(sName) ?? sDefault;
		}

		public static string EnforceGermanName(string sName)
		{
			return Trim(EnforceGermanCharset(sName, ' '), 70);
		}

		/// <summary>Makes an identifier of the text: SEPA characters, no blanks, at most 35; null when nothing is left.</summary>
		public static string EnforceIdentification(string sId)
		{
			string s = Trim(EnforceCharset(sId, '.'));
			if (s == null)
				return null;
			s = s.Replace(' ', '.');
			while (s.Contains("//"))
				s = s.Replace("//", "/");
			s = s.Trim('/');
			if (s.Length > 35)
				s = s.Substring(0, 35).TrimEnd('/');
			return s.Length == 0 ? null : s;
		}

		public static string EnforceIdentification(string sId, string sDefault)
		{
			return EnforceIdentification(sId) ?? sDefault;
		}

		/// <summary>A new unique identifier: prefix, time stamp and a random part, at most 35.</summary>
		public static string GenerateIdentification(string sPrefix)
		{
			string sId = (sPrefix ?? "") + DateTime.Now.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture)
				+ Guid.NewGuid().ToString("N").Substring(0, 12).ToUpperInvariant();
			return sId.Length > 35 ? sId.Substring(0, 35) : sId;
		}

		/// <summary>Prefix and number as one identifier (at most 35 characters).</summary>
		public static string BuildID(string sPrefix, string sNumber)
		{
			return EnforceIdentification((sPrefix ?? "") + (sNumber ?? ""));
		}

		private static string _Enforce(string sText, char chReplace, bool fGerman)
		{
			if (sText == null)
				return null;
			StringBuilder sb = new StringBuilder(sText.Length);
			foreach (char ch in sText)
			{
				if (SEPA_CHARS.IndexOf(ch) >= 0 || (fGerman && GERMAN_CHARS.IndexOf(ch) >= 0))
				{
					sb.Append(ch);
					continue;
				}
				switch (ch)
				{
					case 'Ä': sb.Append("Ae"); break;
					case 'Ö': sb.Append("Oe"); break;
					case 'Ü': sb.Append("Ue"); break;
					case 'ä': sb.Append("ae"); break;
					case 'ö': sb.Append("oe"); break;
					case 'ü': sb.Append("ue"); break;
					case 'ß': sb.Append("ss"); break;
					case '&': sb.Append('+'); break;
					case '\t': case '\r': case '\n': sb.Append(' '); break;
					default:
						// Letters with accents lose them: é -> e.
						string sBase = ch.ToString().Normalize(NormalizationForm.FormD);
						if (sBase.Length > 1 && SEPA_CHARS.IndexOf(sBase[0]) >= 0)
							sb.Append(sBase[0]);
						else
							sb.Append(chReplace);
						break;
				}
			}
			return sb.ToString();
		}

		//--------------------------------------------------------------------------------------
		// Amounts and dates

		/// <summary>The amount as XML decimal text with the given number of decimals ("1234.50").</summary>
		public static string ConvertAmount(decimal nAmount, int nDecimals)
		{
			return Math.Round(nAmount, nDecimals, MidpointRounding.AwayFromZero).ToString("F" + nDecimals, CultureInfo.InvariantCulture);
		}

		public static string FormatDate(DateTime tDate) => tDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

		public static string FormatDateTime(DateTime tDateTime) => tDateTime.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);

		public static DateTime ParseDate(string sText)
		{
			sText = Trim(sText);
			if (sText == null)
				return DateTime.MinValue;
			if (sText.Length > 10)
				return XmlConvert.ToDateTime(sText, XmlDateTimeSerializationMode.Unspecified);
			return DateTime.ParseExact(sText, "yyyy-MM-dd", CultureInfo.InvariantCulture);
		}

		public static decimal ParseAmount(string sText)
		{
			sText = Trim(sText);
			return sText == null ? 0m : Decimal.Parse(sText, NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
		}

		//--------------------------------------------------------------------------------------
		// XML

		/// <summary>Writes the element when the value is not empty.</summary>
		public static void WriteElementString(XmlWriter aXmlWriter, string sTag, string sValue)
		{
			if (!String.IsNullOrEmpty(sValue))
				aXmlWriter.WriteElementString(sTag, sValue);
		}

		/// <summary>Reads the element's text when the reader stands on it; else null.</summary>
		public static string ReadElementString(XmlReader aXmlReader, string sTag, string sNamespace)
		{
			if (!aXmlReader.IsStartElement(sTag, sNamespace))
				return null;
			return aXmlReader.ReadElementContentAsString();
		}

		/// <summary>Enters the element when the reader stands on it.</summary>
		public static bool ReadStartElement(XmlReader aXmlReader, string sTag, string sNamespace)
		{
			if (!aXmlReader.IsStartElement(sTag, sNamespace))
				return false;
			aXmlReader.ReadStartElement();
			return true;
		}

		/// <summary>Skips the element (each repetition) when the reader stands on it.</summary>
		public static void SkipElement(XmlReader aXmlReader, string sTag, string sNamespace)
		{
			while (aXmlReader.IsStartElement(sTag, sNamespace))
				aXmlReader.Skip();
		}

		public static void WriteDtXml(XmlWriter aXmlWriter, string sTag, DateTime tDate)
		{
			if (tDate != DateTime.MinValue)
				aXmlWriter.WriteElementString(sTag, FormatDate(tDate));
		}

		public static DateTime ReadDtXml(XmlReader aXmlReader, SepaMessageInfo aMessageInfo, string sTag)
		{
			return ParseDate(ReadElementString(aXmlReader, sTag, aMessageInfo.XmlNamespace));
		}

		/// <summary>Writes a date/time element ("DtTm") or a date element ("Dt") as the choice asks.</summary>
		public static void WriteDtTmXml(XmlWriter aXmlWriter, string sTag, DateTime tDateTime)
		{
			if (tDateTime != DateTime.MinValue)
				aXmlWriter.WriteElementString(sTag, FormatDateTime(tDateTime));
		}

		/// <summary>Reads &lt;Tag&gt;&lt;Dt&gt;..&lt;/Dt&gt;&lt;/Tag&gt; or &lt;Tag&gt;&lt;DtTm&gt;..&lt;/DtTm&gt;&lt;/Tag&gt;.</summary>
		public static DateTime ReadDateAndDateTimeChoice(XmlReader aXmlReader, string sTag, string sNamespace)
		{
			if (!ReadStartElement(aXmlReader, sTag, sNamespace))
				return DateTime.MinValue;
			DateTime t = DateTime.MinValue;
			string s = ReadElementString(aXmlReader, "Dt", sNamespace) ?? ReadElementString(aXmlReader, "DtTm", sNamespace);
			if (s != null)
				t = ParseDate(s);
			aXmlReader.ReadEndElement();
			return t;
		}
	}
}
