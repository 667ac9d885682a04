using System;

namespace Galvira.Swift
{
/// <summary>
/// <para>Represents a single amount in a SWIFT message. Supports
/// two SWIFT amount formats:
/// (1) with comma for decimal point
/// (2) with dot for decimal point.</para>
/// 
/// <para>Parsing accepts either separator, at most one per amount,
/// and at most 15 digits.</para>
/// </summary>

public struct SwiftAmt : IComparable {

    // Public interface

    // Maximum value allowed by SWIFT.
    public const decimal MaxValue = 99999999999999M;

    // These two static methods parse the digits contained in a
    // string and return the corresponding number. If the string
    // contains a leading dash, the number will be negative. As
    // per SWIFT standards, the string can contain a maximum
    // of 15 digits, plus separators.

    public static decimal Parse(string sValue, int nDecimalPlaces) {
        // Parses string to a decimal value according to given decimal places setting (0..13, or -1
        // for unspecified), raising various exceptions if something is wrong.
        if (sValue == null) { throw new ArgumentNullException(); }
        int i = sValue.Length;
        // Sixteen characters allow 15 digits plus a sign or a separator. Decimal places run from 0
        // to 13, or -1 for any number.
        if (i == 0 || i > 16 || nDecimalPlaces < -1 || nDecimalPlaces > 13) { throw new ArgumentOutOfRangeException(); }
	    // Caps the integer digits: -1 allows 15, and 2 decimal places allow 12.
	    int k = 15 - nDecimalPlaces - 1; // (-1 for decimal separator at right end)
	    decimal dcResult = 0;
	    decimal dcDiv = 0.1M; 
        bool bDecimalSeparator = false;
        bool bNegative = false;
        for (int j = 0; j < i; j++) {
	        char ch = sValue[j];
	        if (j == 0 && ch == '-') {
		        bNegative = true;
	        }
	        else {
		        if ((ch < '0' || ch > '9') && ch != '.' && ch != ',') {
			        throw new FormatException();
		        }
		        if (ch == '.' || ch == ',') {
				    if (bDecimalSeparator) { throw new FormatException(); } // only one per amount
				    bDecimalSeparator = true;
		        }
		        else if (bDecimalSeparator) {
			        // Each decimal digit uses up one allowed place. Starting from -1 the count
			        // never reaches 0, so any number of decimals passes. With 2 places "1,23"
			        // gives 1.23, while "1,234" throws.
			        if (nDecimalPlaces == 0) { throw new FormatException(); }
			        nDecimalPlaces--;
		            if (ch != '0') { dcResult += (ch - '0') * dcDiv; }
			        dcDiv /= 10;
		        }
		        else {
			        // Make sure the number doesn't eceed maximum significance.
			        if (k == 0) { throw new FormatException(); }
			        k--;
			        dcResult *= 10;
			        dcResult += (ch - '0');
		        }
	        }
        }
	    return bNegative ? -dcResult : dcResult;
    }

    public static decimal Parse(string sValue) {
        // Parses string to a decimal value, allowing unspecified number of decimal places.
        return Parse(sValue, -1);
    }

    public static decimal TryParse(string sValue, int nDecimalPlaces) {
        // Same as Parse, but with no exceptions.
        decimal dcValue = 0;
        try {
            dcValue = Parse(sValue, nDecimalPlaces);
        } catch (Exception ) {}
        return dcValue;
    }

    public static decimal TryParse(string sValue) {
        // Same as Parse, but with no exceptions.
        return TryParse(sValue, -1);
    }

    public static String Format(decimal dcValue, char chDecimalPoint, int nDecimalPlaces) {
        // Formats number with optional number of decimal places (no rounding), raising various
        // exceptions if something is wrong.
        if (dcValue > 99999999999999)
	        { throw new ArgumentOutOfRangeException(); }
        if ((chDecimalPoint != '.' && chDecimalPoint != ',') || 
	        (nDecimalPlaces < -1 || nDecimalPlaces > 13)) { throw new ArgumentOutOfRangeException(); }

        bool bNegative = false;
        if (dcValue < 0) {
	        bNegative = true;
	        dcValue = -dcValue;
        }

	    int k = 0; // number of decimal places

        // Shifts the value left until it is whole while k counts decimals; 12.5 becomes 125 with k
        // = 1.
        while (Decimal.Truncate(dcValue) != dcValue) {  // portably check for non-zero decimals
	        dcValue *= 10;
	        k++;
        }

	    // Too many significant decimals throws instead of rounding.
	    if (nDecimalPlaces != -1 && k > nDecimalPlaces) { throw new FormatException(); }

        char[] vchBuffer = new char[17 + nDecimalPlaces];
        int pch = vchBuffer.Length;

        // Fill with zeroes if necessary.

        if (nDecimalPlaces > 0) {
	        // Pads with zeros, so 12.5 with 2 places gives "12,50".
	        while (nDecimalPlaces > k) {
		        vchBuffer[--pch] = '0';
		        nDecimalPlaces--;
	        }
        }

        // Write decimals, if any.

        while (k > 0) {
	        vchBuffer[--pch] = (char) (Decimal.Remainder(dcValue, 10) + '0');
	        dcValue = Decimal.Truncate(dcValue / 10);
	        k--;
	        }

        // Decimal point is always preceded by at least one digit, no matter what.

        vchBuffer[--pch] = chDecimalPoint;

        // The integer part gets at least one digit, so a whole number ends with the separator: 100
        // gives "100," and 0 gives "0,".
        do {
	        vchBuffer[--pch] = (char) (Decimal.Remainder(dcValue, 10) + '0');
	        dcValue = Decimal.Truncate(dcValue / 10);
        } while (dcValue != 0);

        // Digits plus separator may not exceed 15. The minus sign is added afterwards and is not
        // counted.
        if (vchBuffer.Length - pch > 15) { throw new FormatException(); }
        if (bNegative) { vchBuffer[--pch] = '-'; }
        return new string(vchBuffer, pch, vchBuffer.Length - pch);
    }

    public static String Format(decimal dcValue) {
        // Simple version of Format that uses a comma and an infinite number of decimal places.
        return Format(dcValue, ',', -1);
    }

    //
    // Amount structure members:
    //

    public bool IsNull {
        // True for default-constructed (i.e. invalid) Amt structures.
        get { return f_sCurrency == null; }
    }

    public string Currency {
        // Currency code (as per ISO 4217) of this amount or null.
        // SWIFT only permits letters and digits.
        get { return f_sCurrency; }
        set {
	        if (value == null) { throw new ArgumentNullException(); }
	        if (value.Length != 3 || !SwiftCharset.IsAlphaNumeric(value)) { throw new ArgumentOutOfRangeException(); }
	        f_sCurrency = value;
        }
    }

    public decimal Value {
        // Numeric value of this amount, limited to -MaxValue..MaxValue.
        get { return f_dcValue; }
        set {
	        if (value < -MaxValue || value > MaxValue) { throw new ArgumentOutOfRangeException(); }
	        f_dcValue = value;
        }
    }

    public SwiftAmt(decimal dcValue, string sCurrency) {
        // Main Amt structure constructor.
        if (sCurrency == null) { throw new ArgumentNullException(); }
        if (dcValue < -MaxValue || dcValue > MaxValue
	        || sCurrency.Length != 3 || !SwiftCharset.IsAlphaNumeric(sCurrency)) { throw new ArgumentOutOfRangeException(); }
	    f_dcValue = dcValue;
	    f_sCurrency = sCurrency;
    }

    public SwiftAmt(string sValue, string sCurrency) {
        // Constructor specialization that parses amount value from a string.
        if (sValue == null || sCurrency == null) { throw new ArgumentNullException(); }
        if (sCurrency.Length != 3 || !SwiftCharset.IsAlphaNumeric(sCurrency)) { throw new ArgumentOutOfRangeException(); }
	    decimal dcValue = Parse(sValue);
	    if (dcValue < -MaxValue || dcValue > MaxValue) { throw new ArgumentOutOfRangeException(); }
	    f_dcValue = dcValue;
	    f_sCurrency = sCurrency;
    }

    public override string ToString() {
        // Formats the amount (currency+value) as a simple string.
        if (IsNull) { return "null"; }
        return f_sCurrency + Format(f_dcValue);
    }

    // IComparable interface:

    public override int GetHashCode() {
        return (f_sCurrency == null ? 0 : f_sCurrency.GetHashCode()) ^ f_dcValue.GetHashCode();
    }

    public override bool Equals(object obj) {
        // Equals and all comparison operators go through CompareTo.
        return CompareTo(obj) == 0;
    }

    public int CompareTo(object obj) {
        SwiftAmt aRhs;
        // An object that is not a SwiftAmt compares as NullAmt. Currency is compared first, so
        // amounts in different currencies order by currency code, with a null currency first.
        if (obj is SwiftAmt) { aRhs = (SwiftAmt) obj; }
        else { aRhs = NullAmt; }
	    if (f_sCurrency != aRhs.f_sCurrency) { return String.Compare(f_sCurrency, aRhs.f_sCurrency); }
	    return f_dcValue.CompareTo(aRhs.f_dcValue);
    }

    //
    // Comparison operators:
    //

    public static bool operator == (SwiftAmt lhs, SwiftAmt rhs) { return lhs.CompareTo(rhs) == 0; }
    public static bool operator != (SwiftAmt lhs, SwiftAmt rhs) { return lhs.CompareTo(rhs) != 0; }
    public static bool operator <  (SwiftAmt lhs, SwiftAmt rhs) { return lhs.CompareTo(rhs) < 0; }
    public static bool operator >  (SwiftAmt lhs, SwiftAmt rhs) { return lhs.CompareTo(rhs) > 0; }
    public static bool operator <= (SwiftAmt lhs, SwiftAmt rhs) { return lhs.CompareTo(rhs) <= 0; }
    public static bool operator >= (SwiftAmt lhs, SwiftAmt rhs) { return lhs.CompareTo(rhs) >= 0; }

    // Private implementation

    public static readonly SwiftAmt NullAmt = new SwiftAmt();
    private string f_sCurrency;
    private decimal f_dcValue;
}

} // namespace Galvira.Swift
