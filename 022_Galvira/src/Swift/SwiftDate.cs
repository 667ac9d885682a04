/*
 * Stores a calendar date as one packed integer, with the year in the high 16 bits, the month in
 * the next byte and the day in the low byte, and a packed value of zero marking a null date.
 * Because the fields sit in that order, comparison, equality and hashing work on the raw integer
 * and sort dates by calendar. Conversion to DateTime clamps out-of-range parts and maps null to
 * DateTime.MinValue, and AddDays goes through DateTime and saturates at MinDate or MaxDate. Parse
 * and ToString translate between the packed form and fixed-width digit strings in several
 * SwiftDateFormat layouts, with an all-zero string standing for the null date.
 */
using System;

namespace Galvira.Swift
{
  //
  // SwiftDate
  //

  public struct SwiftDate : IComparable
  {
    // CONSTANTS _________________________________________________________

    public static readonly SwiftDate       NullDate = new SwiftDate();
    /// <summary>
    /// Packs to (1 &lt;&lt; 16) + (1 &lt;&lt; 8) + 1; AddDays returns it when stepping back would
    /// reach DateTime.MinValue.
    /// </summary>
    public static readonly SwiftDate       MinDate  = new SwiftDate( 1,  1,  1);
    /// <summary>
    /// ToDateTime maps this exact value to DateTime.MaxValue instead of building the date, and
    /// AddDays returns it when stepping forward would reach DateTime.MaxValue.
    /// </summary>
    public static readonly SwiftDate       MaxDate  = new SwiftDate(9999, 12, 31);

    // STATIC PROPERTIES _________________________________________________

    public static SwiftDate                Now
    {
      get
      {
        // Takes only the local calendar date from DateTime.Today, which is never
        // DateTime.MinValue, so the result is not null.
        return new SwiftDate(DateTime.Today);
      }
    }

    // CONSTRUCTORS ______________________________________________________

    public                                 SwiftDate(int nYear, int nMonth, int nDay)
    {
      // All three parts zero is accepted as the null date; otherwise each part is checked only
      // against its own range, so day 31 passes in any month and ToDateTime clamps it later.
      if (!_IsValid(nYear, nMonth, nDay))
      {
        throw new ArgumentOutOfRangeException();
      }

      // Example: 2024-03-05 packs to 2024 * 65536 + 3 * 256 + 5 = 132,645,637.
      f_nPackedDate = (nYear << 16) + (nMonth << 8) + nDay;
    }

    public                                 SwiftDate(DateTime aDateTime)
    {
      // ToDateTime turns null into DateTime.MinValue, so mapping it back to zero lets null survive
      // a round trip; the time of day of other values is dropped.
      if (aDateTime == DateTime.MinValue)
      {
        f_nPackedDate = 0;
      }
      else
      {
        f_nPackedDate = (aDateTime.Year << 16) + (aDateTime.Month << 8) + aDateTime.Day;
      }
    }

    /// <summary>
    /// Takes the packed value as is, with no range check; Parse uses this for month-and-day dates
    /// whose year is zero.
    /// </summary>
    public                                 SwiftDate(int nPackedDate)
    {
      f_nPackedDate = nPackedDate;
    }

    // PUBLIC PROPERTIES _________________________________________________

    public bool                            IsNull
    {
      get
      {
        return f_nPackedDate == 0;
      }
    }

    /// <summary>
    /// Changes this instance only; calling it on a copy returned from a property leaves the
    /// original unchanged.
    /// </summary>
    public void                            SetNull()
    {
      f_nPackedDate = 0;
    }

    /// <summary>
    /// The raw value used by the operators, CompareTo and GetHashCode; it can be passed back to the
    /// packed-value constructor.
    /// </summary>
    public int                             PackedDate
    {
      get
      {
        return f_nPackedDate;
      }
    }

    public int                             Year
    {
      get
      {
        return f_nPackedDate >> 16;
      }

      set
      {
        if (value <= 0 || value > 9999)
        {
          throw new ArgumentOutOfRangeException();
        }

        // Replaces the high 16 bits and keeps the month and day bytes; on a null date the month
        // and day stay zero.
        f_nPackedDate = (value << 16) + (f_nPackedDate & 0x0000FFFF);
      }
    }

    public int                             Month
    {
      get
      {
        return (f_nPackedDate >> 8) & 0xFF;
      }

      set
      {
        if (value <= 0 || value > 12)
        {
          throw new ArgumentOutOfRangeException();
        }

        // Masking with ~0x0000FF00 clears only the month byte before adding, so setting month 2 on
        // 2024-03-05 gives 2024-02-05.
        f_nPackedDate = (value << 8) + (f_nPackedDate & ~0x0000FF00);
      }
    }

    public int                             Day
    {
      get
      {
        return f_nPackedDate & 0x00FF;
      }

      set
      {
        if (value <= 0 || value > 31)
        {
          throw new ArgumentOutOfRangeException();
        }

        // Clears the low byte and adds the new day; 31 in a 30-day month is stored and only
        // clamped by ToDateTime.
        f_nPackedDate = value + (f_nPackedDate & ~0x000000FF);
      }
    }

    // PUBLIC METHODS ____________________________________________________

    public DateTime                        ToDateTime()
    {
      // Passes SwiftTime.NullTime, so the time of day is whatever hour, minute and second that
      // value carries.
      return ToDateTime(SwiftTime.NullTime);
    }

    public DateTime                        ToDateTime(SwiftTime tTime)
    {
      if (IsNull)                     return DateTime.MinValue;
      // For MaxDate, DateTime.MaxValue is returned with its own end-of-day time and tTime is
      // ignored.
      if (this == MaxDate)            return DateTime.MaxValue;

      int nYear  = Year;
      int nMonth = Month;
      int nDay   = Day;

      // Clamping keeps each part within what the DateTime constructor accepts; a directly packed
      // month-and-day date with year 0 becomes year 1.
      if (nYear < 1)                           nYear = 1;
      else if (nYear > 9999)                   nYear = 9999;

      if (nMonth < 1)                          nMonth = 1;
      else if (nMonth > 12)                    nMonth = 12;

      if (nDay < 1)                            nDay = 1;
      else if (nDay > 28)
      {
        // Only days above 28 can exceed a month, so only then is DaysInMonth consulted: 2023-02-31
        // becomes 2023-02-28, 2024-02-31 becomes 2024-02-29.
        int nDays = DateTime.DaysInMonth(nYear, nMonth);
        if (nDay > nDays)
        {
          nDay = nDays;
        }
      }

      return new DateTime(nYear, nMonth, nDay, tTime.Hour, tTime.Minute, tTime.Second);
    }

    public SwiftDate                       AddDays(int nDays)
    {
      // A null date stays null instead of counting from DateTime.MinValue.
      if (IsNull)
      {
        return NullDate;
      }

      var aDateTime = ToDateTime();

      if (nDays < 0)
      {
        // Saturates at MinDate when the result would reach or pass the earliest DateTime; with
        // nDays = -10, a date of 0001-01-05 gives MinDate.
        if (aDateTime <= DateTime.MinValue.AddDays(-nDays))
        {
          return MinDate;
        }
      }
      else
        if (nDays > 0)
        {
          // Likewise saturates at MaxDate; MaxDate converts to DateTime.MaxValue, which meets this
          // test and so stays MaxDate.
          if (aDateTime >= DateTime.MaxValue.AddDays(-nDays))
          {
            return MaxDate;
          }
        }

      // Past those thresholds the addition stays inside the DateTime range, and the constructor
      // drops the time of day.
      return new SwiftDate(aDateTime.AddDays(nDays));
    }

    public static SwiftDate                Parse(string sStringDate, SwiftDateFormat nFormat)
    {
      if (String.IsNullOrEmpty(sStringDate))
      {
        return NullDate;
      }

      var nYear  = 0;
      var nMonth = 0;
      var nDay   = 0;
      var i      = 0;

      int             nLength;
      string          sNullDate;

      // Each format fixes the exact input length and the all-zero text for a null date; any other
      // format value throws ArgumentException.
      switch (nFormat)
      {
        case SwiftDateFormat.SwiftDateYYMM:
          nLength         = 4;
          sNullDate       = "0000";
          break;

        case SwiftDateFormat.SwiftDateMMDD:
          nLength         = 4;
          sNullDate       = "0000";
          break;

        case SwiftDateFormat.SwiftDateYYMMDD:
          nLength         = 6;
          sNullDate       = "000000";
          break;

        case SwiftDateFormat.SwiftDateYYYYMMDD:
          nLength         = 8;
          sNullDate       = "00000000";
          break;

        case SwiftDateFormat.StandardDate:
          nLength         = 10;
          sNullDate       = "0000-00-00";
          break;

        default:

          throw new ArgumentException();
      }

      if (sStringDate.Length != nLength)
      {
        throw new FormatException();
      }

      // Checked before any digit is read, so "000000" gives NullDate instead of being parsed as
      // year 2000 with month and day zero.
      if (sStringDate == sNullDate)
      {
        return NullDate;
      }

      if (nFormat == SwiftDateFormat.SwiftDateYYMM || nFormat == SwiftDateFormat.SwiftDateYYMMDD)
      {
        nYear         = _GetDigitPair(sStringDate, i);
        // Two-digit years pivot at 80: "85" becomes 1985 and "05" becomes 2005, so a ToString and
        // Parse round trip in a two-digit layout keeps only years 1980 to 2079.
        if (nYear > 79)
        {
          nYear      += 1900;
        }
        else
        {
          nYear      += 2000;
        }
        i             += 2;
      }
      else
        if (nFormat == SwiftDateFormat.SwiftDateYYYYMMDD || nFormat == SwiftDateFormat.StandardDate)
        {
          // Four-digit year from two pairs, e.g. "2024" gives 20 * 100 + 24.
          nYear       = _GetDigitPair(sStringDate, i) * 100 + _GetDigitPair(sStringDate, i + 2);
          i          += 4;
        }

      if (nFormat == SwiftDateFormat.StandardDate)
      {
        // StandardDate alone expects a dash after the year and after the month, at index 4 and 7.
        if (sStringDate[i++] != '-')
        {
          throw new FormatException();
        }
      }

      nMonth          = _GetDigitPair(sStringDate, i);
      i              += 2;

      if (nFormat == SwiftDateFormat.StandardDate)
      {
        if (sStringDate[i++] != '-')
        {
          throw new FormatException();
        }
      }

      if (nFormat != SwiftDateFormat.SwiftDateYYMM)
      {
        nDay          = _GetDigitPair(sStringDate, i);
        i            += 2;
      }
      else
      {
        // YYMM carries no day, so the first of the month is used.
        nDay          = 1;
      }

      // Only upper bounds are checked here; zero parts in the other formats reach the validating
      // constructor, which throws ArgumentOutOfRangeException instead of FormatException.
      if (nMonth > 12 || nDay > 31)
      {
        throw new FormatException();
      }

      // Month and day alone leave the year at zero, so that date is packed directly.
      if (nFormat == SwiftDateFormat.SwiftDateMMDD)
      {
        if (nMonth == 0 || nDay == 0)
        {
          throw new FormatException();
        }
        return new SwiftDate((nMonth << 8) + nDay);
      }

      return new SwiftDate(nYear, nMonth, nDay);
    }

    public static SwiftDate                Parse(string sStringDate)
    {
      // Defaults to the eight-digit year-month-day layout that ToString() writes.
      return Parse(sStringDate, SwiftDateFormat.SwiftDateYYYYMMDD);
    }

    public static SwiftDate                TryParse(string sStringDate, SwiftDateFormat nFormat)
    {
      var result = NullDate;

      // Any exception from Parse, including ArgumentException for an unknown format, is swallowed
      // and NullDate returned, so bad text and all-zero text give the same result.
      try
      {
        result = Parse(sStringDate, nFormat);
      }
      catch
      {}

      return result;
    }

    public static SwiftDate                TryParse(string sStringDate)
    {
      return TryParse(sStringDate, SwiftDateFormat.SwiftDateYYYYMMDD);
    }

    public string                          ToString(SwiftDateFormat nDateFormat)
    {
      // Ten characters fit the longest layout, StandardDate; only the first i are returned.
      var aDateChars  = new char[10];
      var i           = 0;

      var nYear       = Year;
      var nMonth      = Month;
      var nDay        = Day;

      // Century digits are written only for four-digit-year layouts; two-digit layouts keep the
      // last two digits, e.g. 2024 gives "24".
      if (nDateFormat == SwiftDateFormat.SwiftDateYYYYMMDD || nDateFormat == SwiftDateFormat.StandardDate)
      {
        aDateChars[i++] = (char) ('0' + (nYear / 1000));
        aDateChars[i++] = (char) ('0' + (nYear / 100 % 10));
      }

      // Any format value not tested here follows the YYMMDD path and yields six characters.
      if (nDateFormat != SwiftDateFormat.SwiftDateMMDD)
      {
        aDateChars[i++] = (char) ('0' + (nYear / 10 % 10));
        aDateChars[i++] = (char) ('0' + nYear % 10);
      }

      if (nDateFormat == SwiftDateFormat.StandardDate)
      {
        aDateChars[i++] = '-';
      }

      // A null date prints as zeros, e.g. "0000-00-00" in StandardDate, which Parse turns back
      // into NullDate.
      aDateChars[i++] = (char) ('0' + (nMonth / 10));
      aDateChars[i++] = (char) ('0' + (nMonth % 10));

      if (nDateFormat == SwiftDateFormat.StandardDate)
      {
        aDateChars[i++] = '-';
      }

      if (nDateFormat != SwiftDateFormat.SwiftDateYYMM)
      {
        aDateChars[i++] = (char) ('0' + (nDay  / 10));
        aDateChars[i++] = (char) ('0' + (nDay  % 10));
      }

      return new string(aDateChars, 0, i);
    }

    public override string                 ToString()
    {
      return ToString(SwiftDateFormat.SwiftDateYYYYMMDD);
    }

    // PRIVATE CLASS METHODS _____________________________________________

    private static int                     _GetDigit(string s, int i)
    {
      // Any character outside '0' to '9', including signs and spaces, raises FormatException;
      // Parse's length check keeps i inside the string.
      var c = s[i];

      if (c < '0' || c > '9')
      {
        throw new FormatException();
      }

      return c - '0';
    }

    private static int                     _GetDigitPair(string s, int i)
    {
      // Reads two decimal digits at i and i + 1, e.g. "07" gives 7.
      return ((_GetDigit(s, i) * 10) + _GetDigit(s, i + 1));
    }

    // Object OVERRIDES __________________________________________________

    public override bool                   Equals(object obj)
    {
      // An object that is not a SwiftDate, null included, is compared as NullDate, so a null date
      // equals such an object.
      return CompareTo(obj) == 0;
    }

    public override int                    GetHashCode()
    {
      // Each date has its own packed value, so hashing agrees with == and Equals.
      return f_nPackedDate;
    }

    // IComparable IMPLEMENTATION ________________________________________

    public int                             CompareTo(object obj)
    {
      SwiftDate aRhs;

      if (obj is SwiftDate)
      {
        aRhs       = (SwiftDate) obj;
      }
      else
      {
        aRhs       = NullDate;
      }

      // The sign of the difference gives the order; validated packed values stay below 9999 *
      // 65536 + 65536, so the subtraction fits in an int.
      return f_nPackedDate - aRhs.f_nPackedDate;
    }

    public static int                      SubtractDays(SwiftDate lhs, SwiftDate rhs)
    {
      // Null dates count as DateTime.MinValue, and the cast truncates TotalDays toward zero.
      return (int) (lhs.ToDateTime() - rhs.ToDateTime()).TotalDays;
    }

    // OPERATOR IMPLEMENTATIONS __________________________________________

    public static bool                     operator == (SwiftDate lhs, SwiftDate rhs)
    {
      return lhs.f_nPackedDate == rhs.f_nPackedDate;
    }

    public static bool                     operator != (SwiftDate lhs, SwiftDate rhs)
    {
      return !(lhs.f_nPackedDate == rhs.f_nPackedDate);
    }

    public static bool                     operator <  (SwiftDate lhs, SwiftDate rhs)
    {
      // Year-major packing makes integer order calendar order: 2024-01-31 packs below 2024-02-01
      // because its month byte is smaller, and NullDate sorts before every valid date.
      return lhs.f_nPackedDate < rhs.f_nPackedDate;
    }

    public static bool                     operator >  (SwiftDate lhs, SwiftDate rhs)
    {
      return lhs.f_nPackedDate > rhs.f_nPackedDate;
    }

    public static bool                     operator <= (SwiftDate lhs, SwiftDate rhs)
    {
      return lhs.f_nPackedDate <= rhs.f_nPackedDate;
    }

    public static bool                     operator >= (SwiftDate lhs, SwiftDate rhs)
    {
      return lhs.f_nPackedDate >= rhs.f_nPackedDate;
    }

    // PRIVATE CLASS METHODS _____________________________________________

    private static bool                    _IsValid(int nYear, int nMonth, int nDay)
    {
      // All-zero parts are the null date and pass; anything else needs year 1 to 9999, month 1 to
      // 12 and day 1 to 31.
      if (nYear != 0 || nMonth != 0 || nDay != 0)
      {
        if (nYear <= 0 || nYear > 9999 || nMonth <= 0 || nMonth > 12 || nDay <= 0 || nDay > 31)
        {
          return false;
        }
      }

      return true;
    }

    // INSTANCE VARIABLES ________________________________________________

    private Int32             f_nPackedDate;     // Format: yyyyyyyy yyyyyyyy mmmmmmmm dddddddd
  }
}
