/*
 * Represents a time of day to the second, with a null state that is distinct from midnight: the
 * default struct value, which is also NullTime, has its not-null flag false. The numeric
 * constructor and the setters range-check each component and mark the value not null. Parse picks
 * one of four layouts from the string length alone, and ToString writes the same layouts back.
 * Ordering places null below every time, while == compares the raw fields.
 */
using System;

namespace Galvira.Swift
{
//
// SwiftTime
//
// I would have wanted to implement SwiftTime as a wrapper around DateTime.
// Unfortunately DateTime is sealed.
//
public struct SwiftTime : IComparable
{
public
SwiftTime(int nHour, int nMinute, int nSecond)
{
if ((nHour < 0) || (nHour > 23) || (nMinute < 0) || (nMinute > 59) || (nSecond < 0) || (nSecond > 59))
    throw new ArgumentOutOfRangeException();
f_fNotNull = true;
f_nHour = nHour;
f_nMinute = nMinute;
f_nSecond = nSecond;
}

public
SwiftTime(DateTime tTime)
{
// DateTime components are already within range, so no check is needed here; the date and
// sub-second parts are dropped.
f_fNotNull = true;
f_nHour = tTime.Hour;
f_nMinute = tTime.Minute;
f_nSecond = tTime.Second;
}

// --------------------
//	Value semantics:
// --------------------

public static readonly SwiftTime   NullTime;

public bool
IsNull { get { return  !f_fNotNull; } }

public int
Hour
    {
    get { return  f_nHour; }
    set
        {
        if ((value < 0) || (value > 23))
            throw new ArgumentOutOfRangeException();
        // Setting any single component makes the value not null while the others keep their stored
        // values, so setting only Hour to 9 on NullTime gives 09:00:00.
        f_fNotNull = true;
        f_nHour = value;
        }
    }

public int
Minute
    {
    get { return  f_nMinute; }
    set
        {
        if ((value < 0) || (value > 59))
            throw new ArgumentOutOfRangeException();
        f_fNotNull = true;
        f_nMinute = value;
        }
    }

public int
Second
    {
    get { return  f_nSecond; }
    set
        {
        if ((value < 0) || (value > 59))
            throw new ArgumentOutOfRangeException();
        f_fNotNull = true;
        f_nSecond = value;
        }
    }

public DateTime
AddTime(DateTime tDateTime)
{
// Keeps the date of the argument and replaces its time of day with this value's; a null time
// yields midnight.
return  new DateTime(tDateTime.Year, tDateTime.Month, tDateTime.Day, f_nHour, f_nMinute, f_nSecond);
}

// --------------------
//	Parsing:
// --------------------

// "hh:mm:ss" or "hh:mm", "hhmmss" or "hhmm"
public static SwiftTime
Parse(string sStringTime)
{
if (sStringTime == null)
    throw new ArgumentNullException();
    
// determine format:
SwiftTimeFormat     nTimeFormat = SwiftTimeFormat.StandardTime;		
// Length alone decides the layout: "0930" is HHMM, "09:30" short standard, "093015" HHMMSS and
// "09:30:15" standard; any other length throws ArgumentException.
switch (sStringTime.Length)
    {
    case 4: nTimeFormat = SwiftTimeFormat.SwiftTimeHHMM; break;
    case 5: nTimeFormat = SwiftTimeFormat.ShortStandardTime; break;
    case 6: nTimeFormat = SwiftTimeFormat.SwiftTimeHHMMSS; break;
    case 8: nTimeFormat = SwiftTimeFormat.StandardTime; break;
    default: throw new ArgumentException();
    }

// parse String:
int	nHour = 0;
int	nMinute = 0;
int	nSecond = 0;

int i = 0;
nHour = _GetDigitPair(sStringTime, i);
i += 2;
if (nTimeFormat == SwiftTimeFormat.StandardTime || nTimeFormat == SwiftTimeFormat.ShortStandardTime)
    {
    // Colon layouts require ':' at index 2, and StandardTime requires another ':' at index 5.
    if (sStringTime[i++] != ':')
	throw new FormatException();
    }
nMinute = _GetDigitPair(sStringTime, i);
i += 2;
if (nTimeFormat == SwiftTimeFormat.StandardTime)
    {
    if (sStringTime[i++] != ':')
	throw new FormatException();
    }
if (nTimeFormat == SwiftTimeFormat.StandardTime || nTimeFormat == SwiftTimeFormat.SwiftTimeHHMMSS)
    nSecond = _GetDigitPair(sStringTime, i);

// A digit pair can reach 99, so the range is checked here, and "2560" raises FormatException
// rather than the constructor's ArgumentOutOfRangeException.
if (nHour > 23 || nMinute > 59 || nSecond > 59)
    throw new FormatException();

return  new SwiftTime(nHour, nMinute, nSecond);
}

public static SwiftTime
TryParse(string sStringTime)
{
// Any failure, null input included, yields NullTime instead of an exception.
SwiftTime		tSwiftTime = NullTime;
try	{ tSwiftTime = Parse(sStringTime); }
catch	{}
return  tSwiftTime;
}

// --------------------
//	Formatting:
// --------------------

public override string
ToString()
{
// The default text is six digits: 9:05:07 gives "090507".
return  ToString(SwiftTimeFormat.SwiftTimeHHMMSS);
}

public string
ToString(bool fLongFormat)
{
// The short form drops the seconds ("0905"); the long form is "09:05:07".
return  ToString(fLongFormat ? SwiftTimeFormat.StandardTime : SwiftTimeFormat.SwiftTimeHHMM);
}

public string
ToString(SwiftTimeFormat nTimeFormat)
{
char[]  chArray = new Char[8];
int	nCount = 0;

// Each component is written as a tens digit and a units digit, which relies on the values staying
// within 0..99.
chArray[nCount++] = (char) ((f_nHour / 10) + '0');
chArray[nCount++] = (char) ((f_nHour % 10) + '0');
if (nTimeFormat == SwiftTimeFormat.StandardTime || nTimeFormat == SwiftTimeFormat.ShortStandardTime)
    {
    chArray[nCount++] = ':';
    }
chArray[nCount++] = (char) ((f_nMinute / 10) + '0');
chArray[nCount++] = (char) ((f_nMinute % 10) + '0');
if (nTimeFormat == SwiftTimeFormat.StandardTime)
    {
    chArray[nCount++] = ':';
    }
if (nTimeFormat == SwiftTimeFormat.StandardTime || nTimeFormat == SwiftTimeFormat.SwiftTimeHHMMSS)
    {
    chArray[nCount++] = (char) ((f_nSecond / 10) + '0');
    chArray[nCount++] = (char) ((f_nSecond % 10) + '0');
    }

return  new String(chArray, 0, nCount);
}

// --------------------
//	private:
// --------------------
private bool    f_fNotNull;
private int	f_nHour;
private int	f_nMinute;
private int	f_nSecond;

private static int
_GetDigit(string s, int i)
{
// s must be numerical
char    c = s[i];
// Only the ASCII digits 0-9 pass; a sign or a space throws FormatException.
if (c < '0' || c > '9')
    throw new FormatException();
return  c - '0';
}

private static int
_GetDigitPair(string s, int i)
{
// For "23" this gives 2*10 + 3 = 23.
return  (_GetDigit(s, i) * 10) + _GetDigit(s, i+1);
}

// ----------------------------------------------
// The value will hash the same for $Null Times.
// ----------------------------------------------
public override int
GetHashCode()
{
// Equal times hash equal, but distinct times can collide: 1:02:03 and 3:02:01 both XOR to 0, as
// does non-null 00:00:00.
return  IsNull ? 0 : (f_nHour ^ f_nMinute ^ f_nSecond);
}

// ---------------------------------------------------
//	Interface IComparable:
// Equals(), <, >, <= and >= use this.
// ---------------------------------------------------
public override bool
Equals(Object  obj)
{
// Equals goes through CompareTo, so any argument that is not a SwiftTime is compared as NullTime.
return  (CompareTo(obj) == 0);
}

public int
CompareTo(Object obj)
{
SwiftTime		tTime;
if (obj is SwiftTime)
    tTime = (SwiftTime) obj;
else
    tTime = NullTime;

// A null value sorts before every non-null time and compares equal to another null.
if (IsNull)
    return  tTime.IsNull ? 0 : -1;
if (tTime.IsNull)
    return  1;
    
// Hour is compared first, then minute, then second; every path that is neither less nor equal
// falls through to return 1.
if (f_nHour < tTime.f_nHour)
    return  -1;
if (f_nHour == tTime.f_nHour)
    {
    if (f_nMinute < tTime.f_nMinute)
	return  -1;
    if (f_nMinute == tTime.f_nMinute)
	{
	if (f_nSecond < tTime.f_nSecond)
	    return  -1;
	if (f_nSecond == tTime.f_nSecond)
	    return  0;
	}
    }
return  1;
}

// --------------------
//	operators
// --------------------
public static bool
operator ==(SwiftTime  lhs, SwiftTime  rhs)
{
// This compares the flag and each component field directly instead of going through CompareTo.
return (
    lhs.f_fNotNull == rhs.f_fNotNull &&
    lhs.f_nHour == rhs.f_nHour &&
    lhs.f_nMinute == rhs.f_nMinute &&
    lhs.f_nSecond == rhs.f_nSecond
    );
}

public static bool
operator !=(SwiftTime  lhs, SwiftTime  rhs)
{
return (
    lhs.f_fNotNull != rhs.f_fNotNull ||
    lhs.f_nHour != rhs.f_nHour ||
    lhs.f_nMinute != rhs.f_nMinute ||
    lhs.f_nSecond != rhs.f_nSecond
    );
}

/// <summary>
/// The ordering operators all go through CompareTo, so null sorts lowest.
/// </summary>
public static bool
operator <(SwiftTime  lhs, SwiftTime  rhs)
{
return  (lhs.CompareTo(rhs) < 0);
}

public static bool
operator >(SwiftTime  lhs, SwiftTime  rhs)
{
return  (lhs.CompareTo(rhs) > 0);
}

public static bool
operator <=(SwiftTime  lhs, SwiftTime  rhs)
{
return  (lhs.CompareTo(rhs) <= 0);
}

public static bool
operator >=(SwiftTime  lhs, SwiftTime  rhs)
{
return  (lhs.CompareTo(rhs) >= 0);
}
} // end of SwiftTime


} // end of namespace Galvira.Swift
