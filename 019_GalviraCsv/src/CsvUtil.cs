using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace Galvira.Csv
{
	/// <summary>
	/// Provides generic helper methods for parsing and serializing CSV files.
	/// </summary>
	public static class CsvUtil
	{
		#region - - - - - - Nested Class: Month - - - - - -

		private class Month
		{
			public string MonthName;
			public string MonthNumber;
		}

		#endregion

		#region - - - - - - Static Fields: g_vMonthNames - - - - - -

		private static List<Month>	g_vMonthNames;

		#endregion

		#region - - - - - - Static Constructor - - - - - -

		/// <summary>
		/// Initializes the month names in all DateTimeFormats that shall be supported, such as
		/// de-DE and InvariantCulture.
		/// </summary>
		/// <remarks>
		/// Note that we want to include month names and abbreviations from ALL date/time formats
		/// that we support! For example, "Mar" becomes "03", but "Mär" (MonthName from "de-DE")
		/// becomes "03" as well. Both are translated to the same numeric "commonal denominator".
		/// </remarks>
		static CsvUtil()
		{
			void __AddMonthNames(string[] vsMonthNames)
			{
				// Only the first twelve entries are read. MonthNames arrays carry a thirteenth
				// slot for calendars with thirteen months.
				for ( Int32 nMonth = 0; nMonth < 12; nMonth++ )
				{
					if ( String.IsNullOrEmpty(vsMonthNames[nMonth]) )
						continue; // No month name for the current month.
					// Map e.g. "Mar" -> "03." and "Mär" -> "03."
					Month vMonth = new Month
					{	MonthName   = vsMonthNames[nMonth]
					,	MonthNumber = (nMonth + 1).ToString("D2") + "."
					};
					g_vMonthNames.Add(vMonth);
				}
			}

			// Each culture adds full names before abbreviations. A month that has no name in a
			// culture is skipped, so the list holds only non-empty names.
			g_vMonthNames = new List<Month>();
			// Iterate over all CultureInfos we wish to support:
			CultureInfo[] vCultureInfos = new CultureInfo[]
			{	new CultureInfo("de-DE", useUserOverride: false) // de-DE = German Standard, fixed and independent from user override.
			,	CultureInfo.InvariantCulture // English month names.
			};
			foreach ( CultureInfo vInfo in vCultureInfos )
			{
				__AddMonthNames(vInfo.DateTimeFormat.MonthNames);
				__AddMonthNames(vInfo.DateTimeFormat.AbbreviatedMonthNames);
			}
		}

		#endregion

		#region - - - - - - Static Methods - - - - - -

		/// <summary>
		/// Produces the Excel column name for the specified column (0-701).
		/// </summary>
		/// <param name="nColumn">0-701</param>
		/// <returns>A, B, C, ..., Z, AA, AB, ..., ZZ</returns>
		/// <exception cref="ArgumentOutOfRangeException">Parameter 'nColumn' was not between 0 and 701.</exception>
		public static String ProduceColumnName(Int32 nColumn)
		{
			if ( nColumn < 0 || nColumn >= 702 )
				throw new ArgumentOutOfRangeException("nColumn");
			String sName = String.Empty;
			// Column 0 gives "A", 25 gives "Z", 26 gives "AA" (26/26=1, 26%26=0) and 701 gives
			// "ZZ" (701/26=27-1 → 'Z', 701%26=25 → 'Z'). At most two letters are produced, hence
			// the limit of 702.
			Int32 nLetters = nColumn / 26;
			if ( nLetters > 0 )
			{
				sName += (Char)((Int32)'A' + nLetters - 1);
				nColumn %= 26;
			}
			sName += (Char)((Int32)'A' + nColumn);
			return sName;
		}

		/// <summary>
		/// Converts the specified text to a decimal number. Allows for
		/// a number of shortcuts and non-standard input formats.
		/// </summary>
		/// <remarks>
		/// <para>
		/// Cannot use "regular" number parsing, as many CSVs don't match the regional
		/// settings of the local machine.
		/// </para>
		/// <para>
		/// Currency symbols and whitespace are removed before parsing, so formats such as
		/// -0.123, - 11.11, -3,15, +7.89 or CHF 1234.56 are accepted.
		/// Exponential notation is not supported.
		/// </para>
		/// </remarks>
		public static Decimal ParseDecimal(String sValue, Char chDecimalPoint, Char chGroupSeparator = '\0')
		{
			if ( chDecimalPoint == '\0' )
				throw new ArgumentException(); // No decimal/radix point character given.
			if ( String.IsNullOrEmpty(sValue) )
				return 0;
			// Derive the group separator from the decimal point:
			if ( chGroupSeparator == '\0' )
			{	// Period and comma swap roles:
				// '.' (46) + ',' (44) = 90, so subtracting the decimal point yields the other
				// character. A decimal point of '.' gives a group separator of ',', and ',' gives
				// '.'. Any other decimal point leaves the group separator as NUL.
				if ( chDecimalPoint == '.' || chDecimalPoint == ',' )
					chGroupSeparator = (Char)(((Int32)('.' + ',')) - chDecimalPoint); // 46+44-46
			}
			// First, expell all currency symbols and whitespace:
			sValue = Regex.Replace(sValue, @"[\p{Sc}\s]", String.Empty);
			// Now setup parser table:
			NumberFormatInfo FMT = new NumberFormatInfo();
			// Decimal.Parse ignores NumberDecimalDigits, so parsing keeps every digit given.
			FMT.NumberDecimalDigits = 2;
			FMT.NumberDecimalSeparator = chDecimalPoint.ToString();
			FMT.NumberGroupSeparator   = chGroupSeparator.ToString();
			FMT.NumberGroupSizes = new Int32[] { 3 };
			FMT.NegativeSign = "-";
			FMT.PositiveSign = "+";
			// Leading and trailing signs are both allowed, so "12.50-" parses as -12.50. Text
			// without digits, or with letters left after the cleanup, makes Decimal.Parse throw a
			// FormatException.
			return Decimal.Parse(sValue, (NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign | NumberStyles.AllowThousands | NumberStyles.AllowTrailingSign), FMT);
		}

		/// <summary>
		/// Converts the specified decimal to text (string).
		/// At least the specified minimum number of decimals will be formatted with
		/// up to a maximum number of decimals, dropping any trailing zeros.
		/// </summary>
		/// <remarks>
		/// Cannot use standard formatting, as regional setups may use comma as
		/// decimal point, interfering with the comma in the CSV as column delimiter.
		/// </remarks>
		public static String FormatDecimal(Decimal nValue, Char chDecimalPoint, Int32 nMinDecimals = 2, Int32 nMaxDecimals = 8)
		{
			if ( chDecimalPoint == '\0' )
				throw new ArgumentException("DecimalPoint must not be NUL.");
			if ( nMinDecimals < 0 )
				throw new ArgumentException("MinDecimals must be zero or positive.");
			if ( nMaxDecimals < 0 )
				throw new ArgumentException("MaxDecimals must be zero or positive.");
			if ( nMaxDecimals < nMinDecimals )
				throw new ArgumentException("MaxDecimals must be greater or equal than MinDecimals.");
			// Setup formatter:
			NumberFormatInfo FMT = new NumberFormatInfo();
			FMT.NumberDecimalSeparator = chDecimalPoint.ToString();
			FMT.NegativeSign = "-";
			// Produce the format string:
			String sFormat = "#0"; // At least one digit before decimal point.
			// With min 2 and max 8 the format is "#0.00######", so 1.5 gives "1.50" and
			// 1.123456789 is rounded to "1.12345679". With both limits at 0, no separator is
			// written.
			if ( nMinDecimals > 0 || nMaxDecimals > 0 )
			{	// Some decimals wanted. Produce: "#0.00#####"
				sFormat += ".";
				if ( nMinDecimals > 0 )
					sFormat += new String('0', nMinDecimals);
				if ( nMaxDecimals > nMinDecimals )
					sFormat += new String('#', nMaxDecimals - nMinDecimals);
			}
			// Return decimal as text:
			return nValue.ToString(sFormat, FMT);
		}

		/// <summary>
		/// Tries to determine the file Encoding of the specified data by analyzing
		/// the contained "Magick Numbers" (Byte-Order Marks or "BOM").
		/// </summary>
		/// <returns>
		/// UTF-16 (Little endian or Big endian) when recognized in the first two or four bytes.
		/// UTF-8 when its BOM is found in the first three bytes.
		/// Windows-1252 (Western European [Windows]) when invalid UTF-8 sequences are found.
		/// Otherwise UTF-8 without BOM.
		/// </returns>
		public static Encoding DetectEncoding(Byte[] vbData, Int32 nOffset, Int32 nLength)
		{
			// Byte-order marks are checked before the BOM-less patterns, so FF FE or FE FF at the
			// start always decides the encoding.
			if ( nLength >= 2 )
			{	// Checking the first two bytes here: Text files with BOM:
				if ( vbData[nOffset] == 0xFE && vbData[nOffset + 1] == 0xFF )
					return Encoding.BigEndianUnicode; // UTF-16 (FE FF)
				if ( vbData[nOffset] == 0xFF && vbData[nOffset + 1] == 0xFE )
					return Encoding.Unicode; // UTF-16LE (FF FE)
			}
			if ( nLength >= 3 && vbData[nOffset] == 0xEF && vbData[nOffset + 1] == 0xBB && vbData[nOffset + 2] == 0xBF )
				return Encoding.UTF8; // UTF-8 (EF BB BF)
			if ( nLength >= 4 )
			{	// Check for UTF-16 without BOM:
				// Without a BOM, ASCII text in UTF-16 shows a zero byte in every other position. A
				// zero in the even positions means big endian, and a zero in the odd positions
				// means little endian.
				if ( vbData[nOffset] == 0x00 && vbData[nOffset + 1] != 0x00 && vbData[nOffset + 2] == 0x00 && vbData[nOffset + 3] != 0x00 )
					return new UnicodeEncoding(true, false); // UTF-16 (00 xx 00 xx)
				if ( vbData[nOffset] != 0x00 && vbData[nOffset + 1] == 0x00 && vbData[nOffset + 2] != 0x00 && vbData[nOffset + 3] == 0x00 )
					return Encoding.Unicode; // UTF-16LE (xx 00 xx 00)
			}
			// Check for invalid UTF-8 sequences to determine the "typical" Windows encoding:
			if ( !IsValidUTF8(vbData, nOffset, nLength) )
				return Encoding.GetEncoding(1252); // Western European (Windows).
			// Return a "normal" UTF-8 (without "magick numbers"):
			return new UTF8Encoding(false); // No BOM .
		}

		/// <summary>
		/// Examines the given block of data for invalid UTF-8 sequences.
		/// Used for detecting original Western European Windows-1252 CSVs anno 1990.
		/// </summary>
		/// <remarks>
		/// Bytes 0x00-0x7F are accepted as they are.
		/// A lead byte 0xC2-0xDF must be followed by one continuation byte,
		/// 0xE0-0xEF by two and 0xF0-0xF4 by three continuation bytes (0x80-0xBF).
		/// Any other byte of 0x80 or higher, a missing continuation byte or a
		/// truncated character at the end makes the data invalid UTF-8.
		/// </remarks>
		public static Boolean IsValidUTF8(Byte[] vbData, Int32 nOffset, Int32 nLength)
		{
			Int32 nCharCount = 0; // Start out with no multibyte char.
	   		Boolean bUTF8 = true; // Start out with valid UTF-8.
			for ( Int32 i = nOffset; i < nOffset + nLength; i++ )
			{
				Byte b = vbData[i];
				// A byte is examined as a continuation byte while earlier lead bytes still expect
				// continuations. Otherwise a byte of 0x80 or higher must be a lead byte.
				if ( nCharCount > 0 ) // Expecting intermediate byte 80-BF:
				{
					if ( b >= 0x80 && b < 0xC0 ) // Intermediate byte: 10yyyyyy ?
						--nCharCount; // Accept it.
					else
					{	// Found a sequence that is invalid UTF-8 (https://en.wikipedia.org/wiki/UTF-8):
						bUTF8 = false; // Not legit UTF-8: Invalid sequence found!
						break;
					}
				}
				else if ( b >= 0x80 )
				{	// Analyzing up to a maximum of four bytes that can form a UTF-8 character:
					// C0 and C1 can only start overlong encodings, and F5-FF lie beyond the
					// Unicode range, so these bytes count as invalid lead bytes.
					if ( b >= 0xC2 && b <= 0xF4 )
					{
						if ( b < 0xE0 )
							nCharCount = 1; // One additional intermediate byte left to observe.
						else if ( b < 0xF0 )
							nCharCount = 2; // Two additional intermediate bytes left to observe.
						else // F0-F4
							nCharCount = 3; // Three additional intermediate bytes left to observe.
					}
					else
					{	// Found a sequence that is invalid UTF-8 (https://en.wikipedia.org/wiki/UTF-8):
						bUTF8 = false; // Not legit UTF-8: Invalid sequence found!
						break;
					}
				}
			}
			// Did we have an valid UTF-8 character left at the end?
			if ( nCharCount > 0 )
				bUTF8 = false; // Not legit UTF-8: Truncated character at end of stream found!
			return bUTF8;
		}

		/// <summary>
		/// Parses the given date value into a DateTime object with the given date order.
		/// A day beyond the end of the month is clamped to the last day of the month.
		/// </summary>
		/// <returns>
		/// If null, empty string or "0000-00-00" was given, DateTime.MinValue is returned.
		/// On format or range errors, a FormatException or ArgumentOutOfRangeException is thrown.
		/// </returns>
		public static DateTime ParseDate(String sDate, String sOrder)
		{
			if ( sOrder == null )
				throw new ArgumentNullException();
			if ( sOrder.Length != 3 )
				throw new ArgumentException();
			// sOrder must contain 'D', 'M' and 'Y' at three distinct positions, e.g. "DMY" or
			// "YMD". Their indexes select the regex capture groups below.
			Int32 i_DD = sOrder.IndexOf('D');
			Int32 i_MM = sOrder.IndexOf('M');
			Int32 i_YY = sOrder.IndexOf('Y');
			if ( i_DD < 0 || i_MM < 0 || i_YY < 0 )
				throw new ArgumentException();
			if ( String.IsNullOrEmpty(sDate) )
				return DateTime.MinValue;
			// Replace month names by their numbers ("März" -> ".03."):
			foreach ( Month vMonthName in g_vMonthNames )
			{	// Replace only whole words, and ignore case: E.g. "march" -> ".03."
				// Word boundaries keep "Mar" from matching inside other words, and the dots around
				// the number turn "15 März 2024" into "15 .03. 2024", which squeezes to
				// "15.03.2024".
				String sPattern = @"\b" + Regex.Escape(vMonthName.MonthName) + @"\b"; // "\bMar\b"
				sDate = Regex.Replace(sDate, sPattern, "." + vMonthName.MonthNumber, RegexOptions.IgnoreCase);
			}
			// Eat all (groups of) whitespaces in the first 8 characters of the string.
			sDate = _SqueezeDate(sDate);
			if ( String.IsNullOrEmpty(sDate) )
				return DateTime.MinValue; // Bail out.
			MatchCollection vMatches = null;
			// Exactly eight digits with no separators (e.g. "20240315" for YMD) are split by fixed
			// widths, because there is no delimiter to find the parts. The four-digit group sits
			// wherever the year is in sOrder.
			if ( sDate.Length == 8 && _OnlyDigits(sDate) )
			{	// 8 Digit Dates:
				switch ( i_YY )
				{	case 0: vMatches = new Regex(@"^(\d{4})(\d{2})(\d{2})").Matches(sDate);
						break;
					case 1: vMatches = new Regex(@"^(\d{2})(\d{4})(\d{2})").Matches(sDate);
						break;
					default: vMatches = new Regex(@"^(\d{2})(\d{2})(\d{4})").Matches(sDate);
						break;
				}
			}
			else
			{	// ISO or delimited with space/dot/slash/dash:
				// A yyyy-mm-dd string overrides the given order, so "2024-03-15" still parses
				// under "DMY".
				if ( new Regex(@"^\d{4}-\d{2}-\d{2}$").IsMatch(sDate) )
				{	// Strictly follow ISO 8601:
					sOrder = "YMD";
					i_YY = 0;
					i_MM = 1;
					i_DD = 2;
				}
				// The "\D{1,2}" between groups matches one or two non-digit characters, so dot,
				// slash, dash or another delimiter all split the three numbers, e.g. "15.03.2024"
				// or "15/03/24". A leading dot from a replaced month name is skipped.
				vMatches = new Regex(@"^\.?(\d{1,4})\D{1,2}(\d{1,4})\D{1,2}(\d{1,4})").Matches(sDate);
			}
			if ( vMatches.Count != 1 )
				throw new FormatException("Invalid " + sOrder + " date format: " + sDate);
			// Group 0 is the whole match, so a position from sOrder maps to capture group position
			// + 1.
			Int32 nDay   = Int32.Parse(vMatches[0].Groups[i_DD + 1].Value);
			Int32 nMonth = Int32.Parse(vMatches[0].Groups[i_MM + 1].Value);
			Int32 nYear  = Int32.Parse(vMatches[0].Groups[i_YY + 1].Value);
			// Check for zero date string in Day, Month and Year:
			if ( nDay == 0 && nMonth == 0 && nYear == 0 )
				return DateTime.MinValue;
			// Two-digit years pivot at 80: 79 becomes 2079 and 80 becomes 1980. Years 100-999 are
			// left as they are and rejected by the range check below.
			if ( nYear < 80 )
				nYear += 2000; // Two-digit year 00-79 to four-digit 2000-2079.
			else if ( nYear >= 80 && nYear < 100 )
				nYear += 1900; // Two-digit year 80-99 to four-digit 1980-1999.
			if ( nDay < 1 || nDay > 31 || nMonth < 1 || nMonth > 12 || nYear < 1000 || nYear > 9999 )
				throw new FormatException( "Invalid date format: \"" + sDate + "\". Expected date order: " + sOrder );
			// Day 31 always passes the 1-31 check, so days 29-31 are clamped here instead of
			// failing in the DateTime constructor, e.g. 31.02.2023 becomes 28.02.2023.
			if ( nDay > 28 )
			{
				Int32 nMaxDayOfMonth = DateTime.DaysInMonth(nYear, nMonth);
				if ( nDay > nMaxDayOfMonth )
					nDay = nMaxDayOfMonth;
			}
			return new DateTime( nYear, nMonth, nDay );
		}

		/// <summary>
		/// Returns TRUE iff the specified string contains only digits 0-9.
		/// </summary>
		private static Boolean _OnlyDigits(String s)
		{
			if ( s == null ) return false;
			foreach ( Char ch in s )
			{
				if ( ch < '0' || ch > '9' )
					return false; // Not a digit.
			}
			return true;
		}

		/// <summary>
		/// Removes all whitespace from the given date, stopping at the first whitespace
		/// found after eight characters were collected.
		/// </summary>
		/// <returns>
		/// Pre-processed version of the date string for further processing.
		/// </returns>
		private static String _SqueezeDate(String s)
		{
			// Whitespace is dropped until eight characters are collected. The first whitespace
			// after that ends the date, so "15032024 12:00" yields "15032024".
			if ( s == null )
				return null; // Error.
			StringBuilder sbTarget = new StringBuilder(s.Length);
			for ( Int32 i = 0; i < s.Length; i++ )
			{	// Eat the white space:
				Char ch = s[i];
				if ( !Char.IsWhiteSpace(ch) )
					sbTarget.Append(ch);
				else if ( sbTarget.Length >= 8 )
					break; // Stop at whitespace once eight characters were collected.
			}
			return sbTarget.ToString();
		}

		#endregion
	}
}
