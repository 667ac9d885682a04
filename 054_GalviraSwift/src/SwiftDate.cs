using System;

namespace Galvira.Swift
{
    /// <summary>
    /// Value type holding a date as one packed int: year in bits 16 and up, month in bits 8-15, day
    /// in bits 0-7. Because the year sits in the highest bits, comparing packed ints orders dates
    /// by time. The default value packs to 0, which is NullDate.
    /// </summary>
    public struct SwiftDate : System.IComparable
    {
        
        //------------------------------------------------------------------------------
        // SwiftDate represents a date (1-9999/1-12/1-31) as a discrete type.
        // Internally it has a packed data format 0xYYYYMMDD for fast operations.
        //------------------------------------------------------------------------------

        // Static

        public static readonly SwiftDate NullDate = new SwiftDate();
        public static readonly SwiftDate MinDate = new SwiftDate(1,1,1);
        public static readonly SwiftDate MaxDate = new SwiftDate(9999,12,31);

        static public SwiftDate Now { get { return (new SwiftDate(System.DateTime.Today)); } }

        // Privates

        private int f_nPackedDate;

        // Constructors

        public SwiftDate(int nYear, int nMonth, int nDay)
        {
            // Verify specified date parts
            if (((nYear != 0) || ((nMonth != 0) && (nDay != 0))) &&
                 ((nYear <= 0) || (nYear > 9999) || (nMonth <= 0) || 
                  (nMonth > 12) || (nDay <= 0) || (nDay > 31)))
                throw (new ArgumentOutOfRangeException());

            // Example: (1,2,3) packs to (1<<16)+(2<<8)+3 = 65536+512+3 = 66051. A zero year with a
            // zero month or day skips the range check, which is how (0,0,0) builds the null date.
            // The day is checked only against 31, not against the length of the month.
            f_nPackedDate = (nYear << 16) + (nMonth << 8) + (nDay);
        }

        public SwiftDate(System.DateTime aDateTime)
        {
            // DateTime.MinValue maps to the null date, the reverse of ToDateTime, so a null date
            // survives a round trip. Any time of day is dropped.
            if (aDateTime == System.DateTime.MinValue)
            {
                f_nPackedDate = 0;
            }
            else
            {
                f_nPackedDate = (aDateTime.Year << 16) + (aDateTime.Month << 8) + (aDateTime.Day);
            }
        }

        /// <summary>
        /// The packed value is stored as given, with no range check.
        /// </summary>
        public SwiftDate(int nPackedDate)
        {
            f_nPackedDate = nPackedDate;
        }

        // Properties

        public bool IsNull { get { return (f_nPackedDate == 0); } }

        public void SetNull()
        {
            // Dates without valid date parts are equal to zero.
            f_nPackedDate = 0;
        }

        public int PackedDate { get { return (f_nPackedDate); } }
        public int Year  { 
            get { return (f_nPackedDate >> 16); } 
            set {
                if ((value <= 0) || (value > 9999))
                    throw (new ArgumentOutOfRangeException());
                // Keeps the low 16 bits, so month and day are unchanged.
                f_nPackedDate = (value << 16) + (f_nPackedDate & 0xFFFF);
            }
        }
        public int Month { 
            get { return ((f_nPackedDate >> 8) & 0xFF); } 
            set {
                if ((value <= 0) || (value > 12))
                    throw (new ArgumentOutOfRangeException());
                // ~0xFF00 clears only the month byte and keeps year and day.
                f_nPackedDate = (value << 8) + (f_nPackedDate & ~0xFF00);
            }
        }
        public int Day   { 
            get { return (f_nPackedDate & 0xFF); } 
            set {
                if ((value <= 0) || (value > 31))
                    throw (new ArgumentOutOfRangeException());
                f_nPackedDate = (value) + (f_nPackedDate & ~0xFF);
            }
        }

        // Conversions

		public System.DateTime ToDateTime()
        {
            if (IsNull)
                return System.DateTime.MinValue;

            // MaxDate maps to DateTime.MaxValue, not to midnight of the same day, so it matches
            // the upper bound used in AddDays.
            if (this == SwiftDate.MaxDate)
                return System.DateTime.MaxValue;

            int nYear = this.Year; 
            int nMonth = this.Month;
            int nDay = this.Day;

            // Clip invalid day numbers to some day of the month
            int nMaxDays = DateTime.DaysInMonth(nYear, nMonth);
            // The day may be up to 31 in any month, so it is clipped here. Example: month 4 with
            // day 31 becomes day 30.
            if (nDay > nMaxDays)
                nDay = nMaxDays;

            return new DateTime(nYear, nMonth, nDay);
        }

        // Functionality

        /// <summary>
        /// Adds the specified number of days to the date. The result is limited to
        /// MinDate and MaxDate. A NULL date stays a NULL date.
        /// </summary>
		public SwiftDate AddDays(int nDays)
        {
            if (this.IsNull)
                return SwiftDate.NullDate;

            DateTime dt1 = this.ToDateTime();
            // DateTime.AddDays throws outside its range. Measuring the distance from MinValue or
            // MaxValue first lets the result clamp to MinDate or MaxDate instead of throwing.
            if (nDays < 0)
            {
                DateTime dt = System.DateTime.MinValue;
                DateTime dtLowerLimit = dt.AddDays((double)(-nDays));
                if (dt1 <= dtLowerLimit)
                    return (SwiftDate.MinDate);
            }
            else if (nDays > 0)
            {
                DateTime dt = System.DateTime.MaxValue;
                DateTime dtUpperLimit = dt.AddDays((double)(-nDays));
                if (dt1 >= dtUpperLimit)
                    return (SwiftDate.MaxDate);
            }

            return new SwiftDate(dt1.AddDays((double)nDays));
        }

		/// <summary>
		/// Parses a date from a string buffer. If the date format is invalid null or invalid 
		/// date components a format exception. A buffer of zeros returns a NULL date.
		/// </summary>
		/// <param name="sStringDate">The buffer containing the string date to parse.</param>
		/// <param name="nFormat">The date format of interest.</param>
		/// <returns>The parsed date.</returns>
		/// <exception cref="System.FormatException">
		/// Thrown when the method is unable to parse the input buffer.
		/// </exception>
        public static SwiftDate Parse(string sStringDate, SwiftDateFormat nFormat)
        {
            if (sStringDate == null)
                throw (new ArgumentNullException());

            if (sStringDate.Length == 0)
                throw (new ArgumentOutOfRangeException());

            int nYear = 0;
            int nMonth = 0;
            int nDay = 0;

            int nIndex = 0;
            int nLen;
            string sNull;

            switch (nFormat)
            {
                case SwiftDateFormat.StandardDate:
                    nLen = 10; //yyyy-mm-dd
                    sNull = "0000-00-00";
                    break;
                case (SwiftDateFormat.SwiftDateMMDD):
                case (SwiftDateFormat.SwiftDateYYMM):
                    nLen = 4;
                    sNull = "0000";
                    break;
                case (SwiftDateFormat.SwiftDateYYMMDD):
                    nLen = 6;
                    sNull = "000000";
                    break;
                case (SwiftDateFormat.SwiftDateYYYYMMDD):
                    nLen = 8;
                    sNull = "00000000";
                    break;
                default:
                    throw (new ArgumentOutOfRangeException());
            }

            // The length must match exactly. An eight-character string is rejected for the
            // six-digit format.
            if (sStringDate.Length != nLen)
                throw (new FormatException());

            // An all-zero buffer is treated as the null date before any digit is checked.
            if (sStringDate == sNull)
                return (SwiftDate.NullDate);

            // Read year
            if ((nFormat == SwiftDateFormat.SwiftDateYYMM) ||
                (nFormat == SwiftDateFormat.SwiftDateYYMMDD))
            {
                nYear = _GetDigitPair(sStringDate, nIndex);
                // Pivot for two-digit years: 80-99 become 1980-1999, and 00-79 become 2000-2079.
                if (nYear > 79)
                    nYear += 1900;
                else
                    nYear += 2000;

                nIndex += 2;
            }
            else if ((nFormat == SwiftDateFormat.SwiftDateYYYYMMDD) ||
                (nFormat == SwiftDateFormat.StandardDate))
            {
                nYear = (_GetDigitPair(sStringDate, nIndex) * 100) +
                    (_GetDigitPair(sStringDate, nIndex + 2));

                nIndex += 4;
            }

            // Read date separator for standard format
            if (nFormat == SwiftDateFormat.StandardDate)
            {
                if (sStringDate[nIndex++] != '-')
                    throw (new FormatException());
            }

            // Read month
            nMonth = _GetDigitPair(sStringDate, nIndex);
            nIndex += 2;

            // Read date separator for standard format
            if (nFormat == SwiftDateFormat.StandardDate)
            {
                if (sStringDate[nIndex++] != '-')
                    throw (new FormatException());
            }

            // Read day
            if (nFormat != SwiftDateFormat.SwiftDateYYMM)
            {
                nDay = _GetDigitPair(sStringDate, nIndex);
                nIndex += 2;
            }
            else
            {
                nDay = 1;
            }

            // Detected invalid month/day number.
            if ((nMonth > 12) || (nDay > 31))
                throw (new FormatException());

            // Partial formats are packed directly; month and day alone leave the year at zero.
            if ((nFormat == SwiftDateFormat.SwiftDateYYMM) || (nFormat == SwiftDateFormat.SwiftDateMMDD))
            {
                if ((nMonth == 0) || ((nFormat == SwiftDateFormat.SwiftDateMMDD) && (nDay == 0)))
                    throw (new FormatException());
                return (new SwiftDate((nYear << 16) + (nMonth << 8) + nDay));
            }

            return (new SwiftDate(nYear, nMonth, nDay));
        }

		/// <summary>
		/// Parses a date from a string buffer in yyyymmdd format. If the date format is invalid 
		/// null or invalid date components a format exception. A buffer of zeros returns a NULL date.
		/// </summary>
		/// <param name="sStringDate">The buffer containing the string date to parse.</param>
		/// <returns>The parsed date.</returns>
		/// <exception cref="System.FormatException">
		/// Thrown when the method is unable to parse the input buffer.
		/// </exception>
		public static SwiftDate Parse(string sStringDate)
        {
            return (Parse(sStringDate, SwiftDateFormat.SwiftDateYYYYMMDD));
        }

        /// <summary>
        /// Parses a date from a string buffer. If the buffer cannot be parsed a NULL date
        /// is returned.
        /// </summary>
        /// <param name="sStringDate">The buffer containing the string date to parse.</param>
        /// <param name="nFormat">The date format of interest.</param>
        /// <returns>The parsed date.</returns>
        public static SwiftDate TryParse(string sStringDate, SwiftDateFormat nFormat)
        {
            // Every exception is swallowed, including the one for null input, so any failure
            // returns the null date.
            SwiftDate aDate = SwiftDate.NullDate;

            try
            {
                aDate = Parse(sStringDate, nFormat);
            }
            catch
            {
            }

            return aDate;
        }
		
		/// <summary>
		/// Returns a string representation of this date.
		/// </summary>
		public string ToString(SwiftDateFormat nDateFormat)
        {
            // Ten characters is the longest format, yyyy-mm-dd.
            char[] szStringDate = new char[10];
            int nBytes = 0;
            int nYear = Year;
            int nMonth = Month;
            int nDay = Day;

            if ((nDateFormat == SwiftDateFormat.SwiftDateYYYYMMDD) ||
                (nDateFormat == SwiftDateFormat.StandardDate))
            {
                // Year is at most 9999, so nYear / 1000 is always a single digit.
                szStringDate[nBytes++] = (char)(('0' + (nYear / 1000)));
                szStringDate[nBytes++] = (char)(('0' + (nYear / 100) % 10));
            }

            // Two-digit formats keep only the last two year digits. Example: 1987 is written as
            // "87", and the parse pivot reads it back as 1987.
            if (nDateFormat != SwiftDateFormat.SwiftDateMMDD)
            {
                szStringDate[nBytes++] = (char)(('0' + (nYear / 10) % 10));
                szStringDate[nBytes++] = (char)(('0' + (nYear % 10)));
            }

            if (nDateFormat == SwiftDateFormat.StandardDate)
            {
                szStringDate[nBytes++] = '-';
            }

            szStringDate[nBytes++] = (char)(('0' + (nMonth / 10)));
            szStringDate[nBytes++] = (char)(('0' + (nMonth % 10)));

            if (nDateFormat == SwiftDateFormat.StandardDate)
            {
                szStringDate[nBytes++] = '-';
            }

            if (nDateFormat != SwiftDateFormat.SwiftDateYYMM)
            {
                szStringDate[nBytes++] = (char)(('0' + (nDay / 10)));
                szStringDate[nBytes++] = (char)(('0' + (nDay % 10)));
            }

            return new string(szStringDate, 0, nBytes);
        }

		/// <summary>
		/// Returns a string representation of this date in yyyymmdd format. For a string representation with alternative
		/// date format use ToString(SwiftDateFormat).
		/// </summary>
		public override string ToString()
        {
            return (this.ToString(SwiftDateFormat.SwiftDateYYYYMMDD));
        }

        /// <summary>
        /// A non-digit raises FormatException, so Parse reports bad digits as format errors.
        /// </summary>
        static private int _GetDigit(String s, int i)
        {
            char c = s[i];
            if ((c < '0') || (c > '9'))
                throw (new FormatException());
            return (c - '0');
        }

        static private int _GetDigitPair(String s, int i)
        {
            return (_GetDigit(s, i) * 10) + _GetDigit(s, i + 1);
        }

        public override bool Equals(object obj)
        {
            return(this.CompareTo(obj) == 0);
        }
        public override int GetHashCode()
        {
            // The hash is the packed value, so dates that are equal also hash equal.
            return(f_nPackedDate);
        }
        public int CompareTo(object obj)
        {
            SwiftDate aDate;

            // Any object that is not a SwiftDate compares as the null date.
            if (obj is SwiftDate)
                aDate = (SwiftDate)obj;
            else
                aDate = SwiftDate.NullDate;

            // Valid packed values are at most 9999<<16, about 655 million, so the difference
            // cannot overflow and its sign gives the order.
            return(f_nPackedDate - aDate.f_nPackedDate);
        }
        public static bool operator ==(SwiftDate lhs, SwiftDate rhs) { return(lhs.f_nPackedDate == rhs.f_nPackedDate); }
        public static bool operator !=(SwiftDate lhs, SwiftDate rhs) { return(lhs.f_nPackedDate != rhs.f_nPackedDate); }
        public static bool operator < (SwiftDate lhs, SwiftDate rhs) { return(lhs.f_nPackedDate <  rhs.f_nPackedDate); }
        public static bool operator > (SwiftDate lhs, SwiftDate rhs) { return(lhs.f_nPackedDate >  rhs.f_nPackedDate); }
        public static bool operator <=(SwiftDate lhs, SwiftDate rhs) { return(lhs.f_nPackedDate <= rhs.f_nPackedDate); }
        public static bool operator >=(SwiftDate lhs, SwiftDate rhs) { return(lhs.f_nPackedDate >= rhs.f_nPackedDate); }
    }
}
