/*
 * Converts between DateTime and JSON forms: date strings, ISO round-trip strings, and milliseconds
 * since the Unix epoch held in g_tBaseDate. DateTime.MinValue stands for an empty date, so it maps
 * to null or 0, and null, empty or 0 map back to it.
 */
using System;
using System.Globalization;
using System.Xml;

namespace Galvira.Json
{

	public static class JsonDate
	{
		public static string ToDateString(DateTime tDate)
		{
			if (tDate == DateTime.MinValue) {
				return null;
			}
			return tDate.ToString("yyyy-MM-dd", DateTimeFormatInfo.InvariantInfo);
		}

		public static string ToDateTimeString(DateTime tDate)
		{
			if (tDate == DateTime.MinValue) {
				return null;
			}
			// If time is all zeros, just return the date.
			if (tDate.TimeOfDay.Ticks == 0) {
				return tDate.ToString("yyyy-MM-dd", DateTimeFormatInfo.InvariantInfo);
			}
			return tDate.ToString("yyyy-MM-ddTHH:mm:ss", DateTimeFormatInfo.InvariantInfo);
		}

		public static string ToISOString(DateTime tDate)
		{
			if (tDate == DateTime.MinValue) {
				return null;
			}
			// Converting to UTC first makes the round-trip pattern end in Z.
			tDate = tDate.ToUniversalTime();
			return tDate.ToString("O", DateTimeFormatInfo.InvariantInfo); // Use O for round-trip date/time pattern.
		}

		public static DateTime Parse(string sDate)
		{
			if (string.IsNullOrEmpty(sDate)) {
				return DateTime.MinValue;
			}
			DateTime tDate = DateTime.MinValue;
			try {
				// RoundtripKind keeps a Z or an offset as Utc or Local kind; unparsable text
				// leaves MinValue instead of throwing.
				tDate = XmlConvert.ToDateTime(sDate, XmlDateTimeSerializationMode.RoundtripKind);
			} catch {
			}
			return tDate;
		}

		public static DateTime Parse(string sDate, DateTimeKind nDateTimeKindDefault)
		{
			DateTime tDate = Parse(sDate);
			if (tDate.Kind == DateTimeKind.Unspecified) {
				tDate = DateTime.SpecifyKind(tDate, nDateTimeKindDefault);
			}
			return tDate;
		}

		public static DateTime SetTime(double nMilliseconds)
		{
			if (nMilliseconds == 0) {
				return DateTime.MinValue;
			}
			// Example: 1000 ms gives one second past the epoch in UTC, then returned as local
			// time.
			DateTime t = g_tBaseDate.AddMilliseconds(nMilliseconds);
			return t.ToLocalTime();
		}

		public static DateTime SetTimeUtc(double nMilliseconds)
		{
			if (nMilliseconds == 0) {
				return DateTime.MinValue;
			}
			return g_tBaseDate.AddMilliseconds(nMilliseconds);
		}

		public static double GetTime(DateTime tDate)
		{
			if (tDate == DateTime.MinValue) {
				return 0;
			}
			// ConvertTimeToUtc treats Unspecified values as local time before the epoch is
			// subtracted.
			tDate = TimeZoneInfo.ConvertTimeToUtc(tDate);
			return Math.Round((tDate - g_tBaseDate).TotalMilliseconds);
		}

		public static double Now
		{
			get { return GetTime(DateTime.UtcNow); }
		}

		private static readonly DateTime g_tBaseDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
	}

} // Galvira.Json
