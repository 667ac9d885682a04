/*
 * Turns each statement-filter period into a text, a stable code and a concrete date range worked
 * out from today's date. GetMinDate and GetMaxDate build the range for each period. GetTotalDays
 * gives a day count, either a fixed length or the gap between those two bounds. GetDescription
 * fills its text with the month name, quarter or year that GetMonth, GetQuarter and GetYear derive
 * by the same today-based rules. The private quarter helpers map a month to quarter 1 to 4 and
 * back to the first or last day of that quarter. The class holds no state, so every date result
 * depends on the clock at the moment of the call.
 */
using System;
using System.Globalization;
using Galvira.Swift;

namespace Galvira.FinModel
{
   public static class AcctStmtFilterPeriodConverter
   {
      /// <summary>
      /// Returns the text looked up through Txt by a key built from the period's name. The current
      /// and previous calendar periods also pass a value from GetMonthName, GetQuarter or GetYear,
      /// so their text changes as today moves. A value not listed in the switch leaves the result
      /// null.
      /// </summary>
      public static string GetDescription(AcctStmtFilterPeriod nPeriod)
      {
         string sResult = null;
         switch (nPeriod)
         {
            case AcctStmtFilterPeriod.Null:
               sResult = Txt.Get("AcctStmtFilterPeriod_Null");
               break;

            case AcctStmtFilterPeriod.Specified:
               sResult = Txt.Get("AcctStmtFilterPeriod_Specified");
               break;

            case AcctStmtFilterPeriod.LastMonth:
               sResult = Txt.Get("AcctStmtFilterPeriod_LastMonth");
               break;

            case AcctStmtFilterPeriod.LastQuarter:
               sResult = Txt.Get("AcctStmtFilterPeriod_LastQuarter");
               break;

            case AcctStmtFilterPeriod.LastHalfYear:
               sResult = Txt.Get("AcctStmtFilterPeriod_LastHalfYear");
               break;

            case AcctStmtFilterPeriod.LastYear:
               sResult = Txt.Get("AcctStmtFilterPeriod_LastYear");
               break;

            case AcctStmtFilterPeriod.LastTwoYears:
               sResult = Txt.Get("AcctStmtFilterPeriod_LastTwoYears");
               break;

            case AcctStmtFilterPeriod.CurrentMonth:
               sResult = Txt.Format("AcctStmtFilterPeriod_CurrentMonth", GetMonthName(nPeriod));
               break;

            case AcctStmtFilterPeriod.CurrentQuarter:
               sResult = Txt.Format("AcctStmtFilterPeriod_CurrentQuarter", GetQuarter(nPeriod));
               break;

            case AcctStmtFilterPeriod.CurrentYear:
               sResult = Txt.Format("AcctStmtFilterPeriod_CurrentYear", GetYear(nPeriod));
               break;

            case AcctStmtFilterPeriod.PreviousMonth:
               sResult = Txt.Format("AcctStmtFilterPeriod_PreviousMonth", GetMonthName(nPeriod));
               break;

            case AcctStmtFilterPeriod.PreviousQuarter:
               sResult = Txt.Format("AcctStmtFilterPeriod_PreviousQuarter", GetQuarter(nPeriod));
               break;

            case AcctStmtFilterPeriod.PreviousYear:
               sResult = Txt.Format("AcctStmtFilterPeriod_PreviousYear", GetYear(nPeriod));
               break;
         }
         return sResult;
      }

      /// <summary>
      /// Returns the enum member name, e.g. "LastQuarter"; for a numeric value with no named member
      /// Enum.GetName returns null.
      /// </summary>
      public static string ToCode(AcctStmtFilterPeriod nPeriod)
      {
         return Enum.GetName(typeof(AcctStmtFilterPeriod), nPeriod);
      }

      /// <summary>
      /// Lists the periods in a fixed order; GetAllDescriptions walks this same array, so index i
      /// in both results refers to the same period.
      /// </summary>
      public static AcctStmtFilterPeriod[] GetAllValues()
      {
         return new AcctStmtFilterPeriod[] {
            AcctStmtFilterPeriod.Null,
            AcctStmtFilterPeriod.Specified,
            AcctStmtFilterPeriod.LastMonth,
            AcctStmtFilterPeriod.LastQuarter,
            AcctStmtFilterPeriod.LastHalfYear,
            AcctStmtFilterPeriod.LastYear,
            AcctStmtFilterPeriod.LastTwoYears,
            AcctStmtFilterPeriod.CurrentMonth,
            AcctStmtFilterPeriod.CurrentQuarter,
            AcctStmtFilterPeriod.CurrentYear,
            AcctStmtFilterPeriod.PreviousMonth,
            AcctStmtFilterPeriod.PreviousQuarter,
            AcctStmtFilterPeriod.PreviousYear
         };
      }

      /// <summary>
      /// Only the rolling periods, which end today and reach back a fixed number of days.
      /// </summary>
      public static AcctStmtFilterPeriod[] GetAllHistoryValues()
      {
         return new AcctStmtFilterPeriod[] {
            AcctStmtFilterPeriod.LastMonth,
            AcctStmtFilterPeriod.LastQuarter,
            AcctStmtFilterPeriod.LastHalfYear,
            AcctStmtFilterPeriod.LastYear,
            AcctStmtFilterPeriod.LastTwoYears
         };
      }

      /// <summary>
      /// Every period except Null and Specified; AcctStmtFilters builds one preset filter for each,
      /// in this order.
      /// </summary>
      public static AcctStmtFilterPeriod[] GetAllPresetFilterValues()
      {
         return new AcctStmtFilterPeriod[] {
            AcctStmtFilterPeriod.LastMonth,
            AcctStmtFilterPeriod.LastQuarter,
            AcctStmtFilterPeriod.LastHalfYear,
            AcctStmtFilterPeriod.LastYear,
            AcctStmtFilterPeriod.LastTwoYears,
            AcctStmtFilterPeriod.CurrentMonth,
            AcctStmtFilterPeriod.CurrentQuarter,
            AcctStmtFilterPeriod.CurrentYear,
            AcctStmtFilterPeriod.PreviousMonth,
            AcctStmtFilterPeriod.PreviousQuarter,
            AcctStmtFilterPeriod.PreviousYear
         };
      }

      /// <summary>
      /// Builds the texts in the order of GetAllValues, so a selected index maps back to a period
      /// through that array.
      /// </summary>
      public static string[] GetAllDescriptions()
      {
         AcctStmtFilterPeriod[] vValues = GetAllValues();
         string[] vItems = new string[vValues.Length];
         for (int i = 0; i < vValues.Length; i++)
         {
            vItems[i] = GetDescription(vValues[i]);
         }
         return vItems;
      }

      /// <summary>
      /// Passes open bounds, so Specified gets a minimum of DateTime.MinValue and yields 0 days;
      /// the other periods ignore these arguments.
      /// </summary>
      public static int GetTotalDays(AcctStmtFilterPeriod nPeriod)
      {
         return GetTotalDays(nPeriod, DateTime.MinValue, DateTime.MaxValue);
      }

      /// <summary>
      /// The rolling periods return their fixed length directly, matching the offsets used in
      /// GetMinDate. The other periods take the difference between GetMinDate and GetMaxDate,
      /// counted only when both ends are bounded; otherwise the result stays 0, as it does for
      /// Null.
      /// </summary>
      public static int GetTotalDays(AcctStmtFilterPeriod nPeriod, DateTime tSpecifiedMinDate, DateTime tSpecifiedMaxDate)
      {
         int nDays = 0;
         switch (nPeriod)
         {
            case AcctStmtFilterPeriod.LastMonth:
               nDays = 30;
               break;

            case AcctStmtFilterPeriod.LastQuarter:
               nDays = 90;
               break;

            case AcctStmtFilterPeriod.LastHalfYear:
               nDays = 180;
               break;

            case AcctStmtFilterPeriod.LastYear:
               nDays = 365;
               break;

            case AcctStmtFilterPeriod.LastTwoYears:
               nDays = 365+365;
               break;

            case AcctStmtFilterPeriod.Null:
               break;

            // Example: CurrentMonth in a 31-day month gives the 1st and the 31st, so the result is
            // 30, the gap between the two dates. Specified with an unset end keeps
            // DateTime.MaxValue from GetMaxDate and returns 0.
            default:
               DateTime tMinDate = GetMinDate(nPeriod, tSpecifiedMinDate);
               DateTime tMaxDate = GetMaxDate(nPeriod, tSpecifiedMaxDate);
               if ((tMinDate > DateTime.MinValue)  &&  (tMaxDate < DateTime.MaxValue))
               {
                  // Both bounds sit at midnight, so TotalDays is a whole number and the cast drops
                  // nothing.
                  nDays = (int)(tMaxDate - tMinDate).TotalDays;
               }
               break;
         }
         return nDays;
      }

      /// <summary>
      /// Returns the first day of the period at midnight, or DateTime.MinValue for Null and for any
      /// value not in the switch, which GetTotalDays reads as no lower bound.
      /// </summary>
      public static DateTime GetMinDate(AcctStmtFilterPeriod nPeriod, DateTime tSpecifiedMinDate)
      {
         // Today's date without a time part; every relative bound below is computed from it.
         DateTime tDate0 = DateTime.Today;
         DateTime tMinDate = DateTime.MinValue;

         switch (nPeriod)
         {
            case AcctStmtFilterPeriod.Specified:
               // Date strips any time part so the bound starts at midnight.
               tMinDate = tSpecifiedMinDate.Date;
               break;

            case AcctStmtFilterPeriod.LastMonth:
               tMinDate = tDate0.AddDays(-30);
               break;

            case AcctStmtFilterPeriod.LastQuarter:
               tMinDate = tDate0.AddDays(-90);
               break;

            case AcctStmtFilterPeriod.LastHalfYear:
               tMinDate = tDate0.AddDays(-180);
               break;

            case AcctStmtFilterPeriod.LastYear:
               tMinDate = tDate0.AddDays(-365);
               break;

            case AcctStmtFilterPeriod.LastTwoYears:
               tMinDate = tDate0.AddDays(-365*2);
               break;

            case AcctStmtFilterPeriod.CurrentMonth:
               tMinDate = new DateTime(tDate0.Year, tDate0.Month, 1);
               break;

            case AcctStmtFilterPeriod.CurrentQuarter:
               // Example: in August the month gives quarter 3, whose first month is 7, so the
               // bound is July 1 of this year.
               tMinDate = _GetFirstOfQuarter(_GetQuarter(tDate0), tDate0.Year);
               break;

            case AcctStmtFilterPeriod.CurrentYear:
               tMinDate = new DateTime(tDate0.Year, 1, 1);
               break;

            case AcctStmtFilterPeriod.PreviousMonth:
               // Stepping back one month first lets January land in December of the previous year.
               // AddMonths clamps the day (March 31 becomes the last day of February), but only
               // the year and month are used.
               DateTime tDate1 = tDate0.AddMonths(-1);
               tMinDate = new DateTime(tDate1.Year, tDate1.Month, 1);
               break;

            case AcctStmtFilterPeriod.PreviousQuarter:
               // Three months back always lands in the previous quarter; e.g. in February it lands
               // in November of last year, quarter 4, which gives October 1 of that year.
               DateTime tDate3 = tDate0.AddMonths(-3);
               tMinDate = _GetFirstOfQuarter(_GetQuarter(tDate3), tDate3.Year);
               break;

            case AcctStmtFilterPeriod.PreviousYear:
               tMinDate = new DateTime(tDate0.Year - 1, 1, 1);
               break;

            case AcctStmtFilterPeriod.Null:
               break;
         }

         return tMinDate;
      }

      /// <summary>
      /// Returns the last day of the period at midnight, or DateTime.MaxValue when there is no
      /// upper bound: Null, any unlisted value, and Specified with an unset end.
      /// </summary>
      public static DateTime GetMaxDate(AcctStmtFilterPeriod nPeriod, DateTime tSpecifiedMaxDate)
      {
         DateTime tDate0 = DateTime.Today;
         DateTime tMaxDate = DateTime.MaxValue;

         switch (nPeriod)
         {
            case AcctStmtFilterPeriod.Specified:
               // An end equal to DateTime.MinValue counts as unset, so the range stays open at the
               // top.
               if (tSpecifiedMaxDate > DateTime.MinValue)
               {
                  tMaxDate = tSpecifiedMaxDate.Date;
               }
               break;

            case AcctStmtFilterPeriod.LastMonth:
               // The rolling periods end today, so together with GetMinDate they span exactly the
               // day counts used in GetTotalDays.
               tMaxDate = tDate0;
               break;

            case AcctStmtFilterPeriod.LastQuarter:
               tMaxDate = tDate0;
               break;

            case AcctStmtFilterPeriod.LastHalfYear:
               tMaxDate = tDate0;
               break;

            case AcctStmtFilterPeriod.LastYear:
               tMaxDate = tDate0;
               break;

            case AcctStmtFilterPeriod.LastTwoYears:
               tMaxDate = tDate0;
               break;

            case AcctStmtFilterPeriod.CurrentMonth:
               // DaysInMonth covers 28 to 31 days, including February in leap years.
               tMaxDate = new DateTime(tDate0.Year, tDate0.Month, DateTime.DaysInMonth(tDate0.Year, tDate0.Month));
               break;

            case AcctStmtFilterPeriod.CurrentQuarter:
               tMaxDate = _GetLastOfQuarter(_GetQuarter(tDate0), tDate0.Year);
               break;

            case AcctStmtFilterPeriod.CurrentYear:
               tMaxDate = new DateTime(tDate0.Year, 12, 31);
               break;

            case AcctStmtFilterPeriod.PreviousMonth:
               DateTime tDate1 = tDate0.AddMonths(-1);
               tMaxDate = new DateTime(tDate1.Year, tDate1.Month, DateTime.DaysInMonth(tDate1.Year, tDate1.Month));
               break;

            case AcctStmtFilterPeriod.PreviousQuarter:
               // Uses the same three-month step as GetMinDate, so both ends fall in the same
               // quarter.
               DateTime tDate3 = tDate0.AddMonths(-3);
               tMaxDate = _GetLastOfQuarter(_GetQuarter(tDate3), tDate3.Year);
               break;

            case AcctStmtFilterPeriod.PreviousYear:
               tMaxDate = new DateTime(tDate0.Year - 1, 12, 31);
               break;

            case AcctStmtFilterPeriod.Null:
               break;
         }
         return tMaxDate;
      }

      /// <summary>
      /// Returns 1 to 12 only for CurrentMonth and PreviousMonth, and 0 for every other period.
      /// </summary>
      public static int GetMonth(AcctStmtFilterPeriod nPeriod)
      {
         DateTime tDate0 = DateTime.Today;
         int nMonth = 0;
         switch (nPeriod)
         {
            case AcctStmtFilterPeriod.CurrentMonth:
               nMonth = tDate0.Month;
               break;

            case AcctStmtFilterPeriod.PreviousMonth:
               nMonth = tDate0.AddMonths(-1).Month;
               break;
         }
         return nMonth;
      }

      /// <summary>
      /// Month 0 means the period has no single month, so null is returned rather than calling
      /// DateTimeFormatInfo.GetMonthName, which accepts only 1 to 13. The name follows the current
      /// UI culture.
      /// </summary>
      public static string GetMonthName(AcctStmtFilterPeriod nPeriod)
      {
         int nMonth = GetMonth(nPeriod);
         string sMonth = null;
         if (nMonth != 0)
         {
            sMonth = CultureInfo.CurrentUICulture.DateTimeFormat.GetMonthName(nMonth);
         }
         return sMonth;
      }

      /// <summary>
      /// CurrentMonth shares the current quarter. PreviousMonth uses the quarter of last month, so
      /// in January it is 4. Periods without a quarter give 0.
      /// </summary>
      public static int GetQuarter(AcctStmtFilterPeriod nPeriod)
      {
         DateTime tDate0 = DateTime.Today;
         int nQuarter = 0;
         switch (nPeriod)
         {
            case AcctStmtFilterPeriod.CurrentMonth:
            case AcctStmtFilterPeriod.CurrentQuarter:
               nQuarter = _GetQuarter(tDate0);
               break;

            case AcctStmtFilterPeriod.PreviousMonth:
               nQuarter = _GetQuarter(tDate0.AddMonths(-1));
               break;

            case AcctStmtFilterPeriod.PreviousQuarter:
               nQuarter = _GetQuarter(tDate0.AddMonths(-3));
               break;
         }
         return nQuarter;
      }

      /// <summary>
      /// Gives the calendar year the period falls in; e.g. PreviousMonth in January gives last
      /// year. The rolling periods, Specified and Null give 0.
      /// </summary>
      public static int GetYear(AcctStmtFilterPeriod nPeriod)
      {
         DateTime tDate0 = DateTime.Today;
         int nYear = 0;
         switch (nPeriod)
         {
            case AcctStmtFilterPeriod.CurrentMonth:
            case AcctStmtFilterPeriod.CurrentQuarter:
            case AcctStmtFilterPeriod.CurrentYear:
               nYear = tDate0.Year;
               break;

            case AcctStmtFilterPeriod.PreviousMonth:
               nYear = tDate0.AddMonths(-1).Year;
               break;

            case AcctStmtFilterPeriod.PreviousQuarter:
               nYear = tDate0.AddMonths(-3).Year;
               break;

            case AcctStmtFilterPeriod.PreviousYear:
               nYear = tDate0.Year - 1;
               break;
         }
         return nYear;
      }

      /// <summary>
      /// Maps months 1 to 12 onto quarters 1 to 4 by integer division: months 1 to 3 become 3 to 5
      /// after adding 2, and each divides to 1; month 12 gives 14 / 3 = 4.
      /// </summary>
      private static int _GetQuarter(DateTime tDate)
      {
         return (tDate.Month + 2) / 3;
      }

      /// <summary>
      /// Gives the first month of the quarter: quarter 2 gives 2 * 3 - 2 = 4, April. A quarter
      /// outside 1 to 4 makes the DateTime constructor throw.
      /// </summary>
      private static DateTime _GetFirstOfQuarter(int nQuarter, int nYear)
      {
         int nMonth = nQuarter * 3 - 2;
         return new DateTime(nYear, nMonth, 1);
      }

      /// <summary>
      /// Gives the last month of the quarter and its day count: quarter 2 gives month 6, so June
      /// 30.
      /// </summary>
      private static DateTime _GetLastOfQuarter(int nQuarter, int nYear)
      {
         int nMonth = nQuarter * 3;
         return new DateTime(nYear, nMonth, DateTime.DaysInMonth(nYear, nMonth));
      }
   }
}
