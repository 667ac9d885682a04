/*
 * Decides which dates are bank business days and steps forward or back over them, converts
 * DateTime values between UTC, local time and a custom Central European zone, and parses ISO dates
 * from SEPA XML text. IsBankBusinessDay is the single test for a business day, and every stepping
 * method calls it. All time-zone work goes through one TimeZoneInfo built in the static
 * constructor, together with a fixed list of Easter holidays. DateTime.MinValue passes through the
 * stepping methods unchanged and stands for "no date".
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Text.RegularExpressions;

namespace Galvira.Sepa
	{

	public static class SepaDateUtil
		{
		/// <summary>
		/// A date is a business day unless it falls on a weekend, on one of four fixed holidays, or
		/// on Good Friday or Easter Monday; only the time of day is ignored.
		/// </summary>
		public static bool IsBankBusinessDay(DateTime tDate)
			{
			if (tDate.DayOfWeek == DayOfWeek.Saturday ||
				tDate.DayOfWeek == DayOfWeek.Sunday)
				{
				return false;
				}
			else if (
				tDate.Day == 1 && tDate.Month == 1 || // Neujahr
				tDate.Day == 1 && tDate.Month == 5 || // Tag der Arbeit
				tDate.Day == 25 && tDate.Month == 12 || // 1. Weihnachtstag
				tDate.Day == 26 && tDate.Month == 12 || // 2. Weihnachtstag
				g_vEasterHolidays.Contains(tDate.Date) // Karfreitag und Ostermontag
				)
				{
				return false;
				}
			else
				{
				return true;
				}
			}


		public static DateTime GetPreviousBankBusinessDay(DateTime tDate)
			{
			return GetPreviousBankBusinessDay(tDate, 1);
			}

		/// <summary>
		/// nDays of 0 returns tDate itself if it is a business day, otherwise the last business day
		/// before it.
		/// </summary>
		public static DateTime GetPreviousBankBusinessDay(DateTime tDate, int nDays)
			{
			if (nDays < 0 || nDays > 365)
				{
				throw new ArgumentOutOfRangeException(nameof(nDays));
				}

			if (tDate == DateTime.MinValue)
				{
				return tDate;
				}

			// Each pass steps back one day, then keeps stepping past non-business days. Example:
			// Monday with nDays 1 goes to Sunday, then Saturday, and returns Friday.
			do
				{
				if (nDays > 0)
					{
					tDate = tDate.AddDays(-1);
					nDays--;
					}

				while (!IsBankBusinessDay(tDate))
					{
					tDate = tDate.AddDays(-1);
					}
				}
			while (nDays > 0);

			return tDate;
			}


		public static DateTime GetNextBankBusinessDay()
			{
			return GetNextBankBusinessDay(DateTime.Today);
			}

		public static DateTime GetNextBankBusinessDay(DateTime tDate)
			{
			if (tDate == DateTime.MinValue)
				{
				return tDate;
				}

			// The result is always at least one day later, so a Friday gives Saturday, Sunday and
			// then returns Monday.
			DateTime tResult = tDate.AddDays(1);
			while (!IsBankBusinessDay(tResult))
				{
				tResult = tResult.AddDays(1);
				}

			return tResult;
			}


		/// <summary>
		/// nDays of 0 returns tDate unchanged, even when it is not a business day.
		/// </summary>
		public static DateTime GetFutureBankBusinessDay(DateTime tDate, int nDays)
			{
			if (nDays < 0)
				{
				throw new ArgumentException("Parameter must not be negative.", nameof(nDays));
				}

			if (tDate == DateTime.MinValue)
				{
				return tDate;
				}

			while (nDays > 0)
				{
				tDate = GetNextBankBusinessDay(tDate);
				nDays--;
				}

			return tDate;
			}


		/// <summary>
		/// Returns the current Central European date.
		/// </summary>
		public static DateTime CetToday => CetNow.Date;


		/// <summary>
		/// Returns the current Central European time, which is one hour
		/// ahead of UTC (Coordinated Universal Time, also known as GMT).
		/// <para>Local clock times may be one hour ahead of CET.</para>
		/// </summary>
		public static DateTime CetNow => ConvertToCet(DateTime.UtcNow);


		public static string GetCetTimezoneName(DateTime tCetDate)
			{
			// In this zone's summer time this gives "MESZ", otherwise "MEZ".
			if (g_aCetTimeZoneInfo.IsDaylightSavingTime(tCetDate))
				{
				return g_aCetTimeZoneInfo.DaylightName;
				}
			else
				{
				return g_aCetTimeZoneInfo.StandardName;
				}
			}


		/// <summary>
		/// HasSameRules compares the base offset and the adjustment rules, not the zone names.
		/// </summary>
		public static bool IsCentralEuropeanTime =>
			TimeZoneInfo.Local.HasSameRules(g_aCetTimeZoneInfo);


		/// <summary>
		/// Returns the specified date in Central European time.
		/// <para>The returned value's <c>Kind</c> is unspecified unless the local timezone
		/// is identical to Central European time or the specified value was null.</para>
		/// </summary>
		public static DateTime ConvertToCet(DateTime tDateTime)
			{
			// MinValue and MaxValue are returned unchanged, so an unset date stays unset and never
			// overflows during conversion.
			if (tDateTime != DateTime.MinValue && tDateTime != DateTime.MaxValue)
				{
				bool bIsCetTimeZone = IsCentralEuropeanTime;

				// Unspecified values are taken as already being CET. Converting to the custom zone
				// yields an Unspecified Kind.
				switch (tDateTime.Kind)
					{
					case DateTimeKind.Local:
						if (!bIsCetTimeZone)
							{
							tDateTime = TimeZoneInfo.ConvertTime(tDateTime, g_aCetTimeZoneInfo);
							}

						break;
					case DateTimeKind.Utc:
						tDateTime = TimeZoneInfo.ConvertTime(tDateTime, g_aCetTimeZoneInfo);
						break;
					}

				// When the machine runs on CET, the result is marked Local so that later
				// conversions treat it as local time.
				if (bIsCetTimeZone && tDateTime.Kind == DateTimeKind.Unspecified)
					{
					tDateTime = DateTime.SpecifyKind(tDateTime, DateTimeKind.Local);
					}
				}

			return tDateTime;
			}


		public static DateTime ConvertToLocal(DateTime tDateTime)
			{
			if (tDateTime != DateTime.MinValue && tDateTime != DateTime.MaxValue)
				{
				bool bIsCetTimeZone = IsCentralEuropeanTime;

				switch (tDateTime.Kind)
					{
					// Unspecified input is read as CET time. Without this branch, a machine
					// outside CET would show CET clock times as if they were local.
					case DateTimeKind.Unspecified:
						if (!bIsCetTimeZone)
							{
							tDateTime = TimeZoneInfo.ConvertTime(tDateTime, g_aCetTimeZoneInfo, TimeZoneInfo.Local);
							}

						break;
					case DateTimeKind.Utc:
						tDateTime = TimeZoneInfo.ConvertTime(tDateTime, TimeZoneInfo.Local);
						break;
					}

				if (bIsCetTimeZone && tDateTime.Kind == DateTimeKind.Unspecified)
					{
					tDateTime = DateTime.SpecifyKind(tDateTime, DateTimeKind.Local);
					}
				}

			return tDateTime;
			}


		public static DateTime ConvertToUtc(DateTime tDateTime)
			{
			if (tDateTime != DateTime.MinValue && tDateTime != DateTime.MaxValue)
				{
				switch (tDateTime.Kind)
					{
					// Unspecified is read as CET here as well. Utc values fall through unchanged.
					case DateTimeKind.Unspecified:
						tDateTime = TimeZoneInfo.ConvertTimeToUtc(tDateTime, g_aCetTimeZoneInfo);
						break;
					case DateTimeKind.Local:
						tDateTime = TimeZoneInfo.ConvertTimeToUtc(tDateTime);
						break;
					}
				}

			return tDateTime;
			}


		// This function accepts nonsensical dates such as "2000-02-31" without
		// error by clamping the day to the last day of the month.
		internal static DateTime ParseDateTime(string sDateTime, string sNodePath)
			{
			if (sDateTime == null || sDateTime.Length == 0)
				{
				return DateTime.MinValue;
				}

			// The pattern only checks the first ten characters, so a time or offset may follow and
			// is left to XmlConvert.
			Regex tRegex = new Regex(@"^\d{4}-\d{2}-\d{2}");
			Match tMatch = tRegex.Match(sDateTime);

			// Check if the date given is compliant with the ISO standard ("YYYY-MM-DD").
			if (!tMatch.Success)
				{
				string sError;
				if (string.IsNullOrEmpty(sNodePath))
					{
					sError = Txt.Format("SepaDateUtil_InvalidDate", sDateTime);
					}
				else
					{
					sError = Txt.Format("SepaDateUtil_InvalidDateWithNode", sDateTime, sNodePath);
					}
				throw new FormatException(sError);
				}
			// day is set to max day value if it is invalid
			int y = int.Parse(sDateTime.Substring(0, 4));
			int M = int.Parse(sDateTime.Substring(5, 2));
			int d = int.Parse(sDateTime.Substring(8, 2));

			// if day, month or year is zero, DateTime is not set
			if (y == 0 || M == 0 || d == 0)
				{
				return DateTime.MinValue;
				}

			int nMaxDaysInYearMonth = DateTime.DaysInMonth(y, M);
			if (d > nMaxDaysInYearMonth)
				{
				// Example: "2023-02-30" has d 30 above 28 and becomes "2023-02-28". The maximum is
				// always two digits, so the string keeps its length.
				sDateTime = sDateTime.Substring(0, 8) + nMaxDaysInYearMonth + sDateTime.Substring(10);
				}

			// allow date time completion values, ie hh = 24
			if (sDateTime.IndexOf("T24:00:00") == 10)
				{
				sDateTime = sDateTime.Substring(0, 10) + "T23:59:59" + sDateTime.Substring(19);
				}

			// RoundtripKind sets Kind from the suffix: Utc for "Z", Local for an offset, and
			// Unspecified when there is none.
			return XmlConvert.ToDateTime(sDateTime, XmlDateTimeSerializationMode.RoundtripKind);
			}


		#region Static Construction

		private static readonly TimeZoneInfo g_aCetTimeZoneInfo;
		private static readonly List<DateTime> g_vEasterHolidays;

		static SepaDateUtil()
			{
			// The zone must be built before any member uses it, and the static constructor
			// guarantees that.
			g_aCetTimeZoneInfo = _CreateCentralEuropeanTimeZoneInfo();

			g_vEasterHolidays = new List<DateTime>();

			// Each call adds Good Friday (two days before) and Easter Monday (one day after) for
			// the given Easter Sunday.
			void __AddEasterWeekend(DateTime tEasterSunday)
				{
				g_vEasterHolidays.Add(tEasterSunday.AddDays(-2));
				g_vEasterHolidays.Add(tEasterSunday.AddDays(+1));
				}

			__AddEasterWeekend(new DateTime(2020, 04, 12));
			__AddEasterWeekend(new DateTime(2021, 04, 04));
			__AddEasterWeekend(new DateTime(2022, 04, 17));
			__AddEasterWeekend(new DateTime(2023, 04, 09));
			__AddEasterWeekend(new DateTime(2024, 03, 31));
			__AddEasterWeekend(new DateTime(2025, 04, 20));
			__AddEasterWeekend(new DateTime(2026, 04, 05));
			__AddEasterWeekend(new DateTime(2027, 03, 28));
			__AddEasterWeekend(new DateTime(2028, 04, 16));
			__AddEasterWeekend(new DateTime(2029, 04, 01));
			__AddEasterWeekend(new DateTime(2030, 04, 21));
			__AddEasterWeekend(new DateTime(2031, 04, 13));
			__AddEasterWeekend(new DateTime(2032, 03, 28));
			__AddEasterWeekend(new DateTime(2033, 04, 17));
			__AddEasterWeekend(new DateTime(2034, 04, 09));
			__AddEasterWeekend(new DateTime(2035, 03, 25));
			__AddEasterWeekend(new DateTime(2036, 04, 13));
			__AddEasterWeekend(new DateTime(2037, 04, 05));
			__AddEasterWeekend(new DateTime(2038, 04, 25));
			__AddEasterWeekend(new DateTime(2039, 04, 10));
			__AddEasterWeekend(new DateTime(2040, 04, 01));
			}

		// https://msdn.microsoft.com/en-us/library/MQw67td3(v=vs.110).aspx
		private static TimeZoneInfo _CreateCentralEuropeanTimeZoneInfo()
			{
			// Week 5 means the last such weekday of the month, so summer time ends on the last
			// Sunday of October at 03:00.
			TimeZoneInfo.TransitionTime tDstEnd = TimeZoneInfo.TransitionTime.CreateFloatingDateRule(
				new DateTime(1, 1, 1, 3, 0, 0),
				10, // October
				5, // last
				DayOfWeek.Sunday);

			// Summer time starts on the last Sunday of March at 02:00.
			TimeZoneInfo.TransitionTime tDstStart = TimeZoneInfo.TransitionTime.CreateFloatingDateRule(
				new DateTime(1, 1, 1, 2, 0, 0),
				3, // March
				5, // last
				DayOfWeek.Sunday);

			// The rule covers every year from DateTime.MinValue to MaxValue, so no date falls
			// outside it.
			TimeZoneInfo.AdjustmentRule tAdjustmentRule = TimeZoneInfo.AdjustmentRule.CreateAdjustmentRule(
				new DateTime(DateTime.MinValue.Year, 1, 1).Date,
				new DateTime(DateTime.MaxValue.Year, 12, 31).Date,
				new TimeSpan(1, 0, 0), // Shifts DST by one hour.
				tDstStart, // Specifies when DST begins.
				tDstEnd); // Specifies when DST ends.

			// The base offset is UTC+1, and summer time adds one more hour, giving UTC+2.
			TimeZoneInfo tCETTimeZoneInfo = TimeZoneInfo.CreateCustomTimeZone(
				"W. Europe Standard Time",
				new TimeSpan(1, 0, 0), // Offset from UTC
				"W. Europe Standard Time",
				"MEZ",
				"MESZ",
				new TimeZoneInfo.AdjustmentRule[] { tAdjustmentRule });

			return tCETTimeZoneInfo;
			}

		#endregion
		}
	}
