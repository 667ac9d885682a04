using System;

namespace Galvira.Swift
{

/// <summary>
/// <para>SwiftCharset is a helper class that contains utility methods
/// for checking whether a string or character is a member of the
/// SWIFT-specific sets of characters.</para>
/// </summary>

public class SwiftCharset {

    // Public interface

    public static bool IsNumeric(char ch) {
        // Tests whether a character is part of the 'Numeric' allowed character set.
        return IsInCharset(ch, SwiftCharsets.Numeric);
    }

    public static bool IsNumeric(string s) {
        // Tests whether a string consists entirely of characters in the 'Numeric' allowed character set.
        return IsInCharset(s, SwiftCharsets.Numeric);
    }

    public static bool IsAlpha(char ch) {
        // Tests whether a character is part of the 'Alpha' allowed character set.
        return IsInCharset(ch, SwiftCharsets.Alpha);
    }

    public static bool IsAlpha(string s) {
        // Tests whether a string consists entirely of characters in the 'Alpha' allowed character set.
        return IsInCharset(s, SwiftCharsets.Alpha);
    }

    public static bool IsAlphaNumeric(char ch) {
        // Tests whether a character is part of the 'AlphaNumeric' allowed character set.
        return IsInCharset(ch, SwiftCharsets.AlphaNumeric);
    }

    public static bool IsAlphaNumeric(string s) {
        // Tests whether a string consists entirely of characters in the 'AlphaNumeric' allowed character set.
        return IsInCharset(s, SwiftCharsets.AlphaNumeric);
    }

    public static bool IsDecimal(char ch) {
        // Tests whether a character is part of the 'Decimal' allowed character set.
        return IsInCharset(ch, SwiftCharsets.Decimal);
    }

    public static bool IsDecimal(string s) {
        // Tests whether a string consists entirely of characters in the 'Decimal' allowed character set.
        return IsInCharset(s, SwiftCharsets.Decimal);
    }

    public static bool IsSwift(char ch) {
        // Tests whether a character is part of any SWIFT allowed character set.
        return IsInCharset(ch, SwiftCharsets.All);
    }

    public static bool IsSwift(string s) {
        // Tests whether a string consists entirely of characters in the any SWIFT allowed character set.
        return IsInCharset(s, SwiftCharsets.All);
    }

    public static bool IsInCharset(string s, SwiftCharsets nCharset) {
        // Tests whether a string consists entirely of characters in the given SWIFT allowed character set.
        foreach (char ch in s) {
            if (!IsInCharset(ch, nCharset)) {
                return false;
            }
        }
    	// An empty string passes every charset check, while a null string throws
    	// NullReferenceException when enumerated.
    	return true;
    }

    public static bool IsInCharset(char ch, SwiftCharsets nCharset) {
        // Tests whether a character is part of the given SWIFT allowed character set.
        if (nCharset == SwiftCharsets.All) {
	        // "All" accepts LF, CR and every character from 0x20 to 0xFE, which is wider than any
	        // single set.
	        return (ch==0x0a || ch==0x0d || (ch>=0x20 && ch<=0xfe));
    	}
	    // A charset value may combine flags, and a character passes if any included set holds it.
	    // Alpha is uppercase only; lowercase needs LowerAlpha.
	    if ((nCharset&SwiftCharsets.Numeric)!=0 && (ch>='0' && ch<='9')) { return true; }
	    if ((nCharset&SwiftCharsets.Alpha)!=0 && (ch>='A' && ch<='Z')) { return true; }
	    if ((nCharset&SwiftCharsets.Comma)!=0 && (ch==',')) { return true; }
	    if ((nCharset&SwiftCharsets.Blank)!=0 && (ch==' ')) { return true; }
	    if ((nCharset&SwiftCharsets.LowerAlpha)!=0 && (ch>='a' && ch<='z')) { return true; }
	    return false;
    }
}
} // namespace Galvira.Swift
