using System;
using System.Collections.Generic;
using System.Text;

namespace Galvira.Swift
{
//
// Utility
//
public static class SwiftUtil
{
// -----------------------------------------------------------
// IsValidCreditCardNo(): checks for:
// - number length 12..16
// - all characters must numeric
// - Luhn checksum works
// -----------------------------------------------------------
public const int    MINCREDITCARDNOLENGTH = 12;
public const int    MAXCREDITCARDNOLENGTH = 16;
public static bool
IsValidCreditCardNo(string sCreditCardNo)
{
if (String.IsNullOrEmpty(sCreditCardNo))
    return  false;
// check length:
if (sCreditCardNo.Length < MINCREDITCARDNOLENGTH || sCreditCardNo.Length > MAXCREDITCARDNOLENGTH)
    return  false;
// all characters must be digits:
if (!Sepa.SepaUtil.IsNumeric(sCreditCardNo))
    return  false;
// Luhn checksum:
return  LuhnCheck(sCreditCardNo);
}

// -----------------------------------------------------------
// CompareCreditCardNo(): returns true for these credit card numbers match:
// -----------------------------------------------------------
public static bool
CompareCreditCardNo(
string sCreditCardNo,           // '1234 5678 9012 3456'
string sMaskedCreditCardNo,     // '0000 0000 0012 3456'
char chMaskChar = '\0'          // '0' -- mask char or '\0' for hard compare
)
{
if (String.IsNullOrEmpty(sCreditCardNo) || String.IsNullOrEmpty(sMaskedCreditCardNo))
    return  false;
// check length:
int nLength = sCreditCardNo.Length;
if (nLength != sMaskedCreditCardNo.Length)
    return  false;
// now see if digits match where they are not masked:
for (int i = 0;  i < nLength;  ++i)
    {
    // Positions holding chMaskChar are skipped. With the default '\0' every position is compared.
    if (sMaskedCreditCardNo[i] != chMaskChar)
        {
        if (sMaskedCreditCardNo[i] != sCreditCardNo[i])
            return  false;
        }
    }
    return  true;
}
    
// -----------------------------------------------------------
// CoalesceSpaces(): Take out multiple spaces.
// -----------------------------------------------------------
public static string
CoalesceSpaces(string sText)
{
int nLength = sText.Length;
StringBuilder   aSB = new StringBuilder(nLength);
// where are we?
bool    fAfterBlank = true; // at beginning
for (int i = 0;  i < nLength;  ++i)
    {
    char ch = sText[i];
    if (fAfterBlank && ch == ' ')
        continue;
    aSB.Append(ch);
    fAfterBlank = ch == ' ';
    }
return  aSB.ToString().Trim();
}

// --------------------
//  LuhnCheck():
// --------------------
public static bool
LuhnCheck(string s)
{
if (String.IsNullOrEmpty(s))
    return  false;
// Letters are allowed; the last character is the check digit and is compared as a character, so a
// letter there always fails.
if (!Sepa.SepaUtil.IsAlphaNumeric(s.ToUpperInvariant()))
    return  false;
int nIndex = s.Length-1; // index of last character
return  ComputeLuhn(s, nIndex) == s[nIndex];
}

// --------------------
//  AppendLuhn():
// --------------------
public static string
AppendLuhn(string s)
{
// The check digit is computed over the whole string and appended.
return  s + ComputeLuhn(s, s.Length);
}

// --------------------
//  ComputeLuhn():
// --------------------
public static char
ComputeLuhn(string s, int n)
{
if (s == null)
    throw new ArgumentNullException();
if (n < 0)
    throw new ArgumentException();
    
int nCheckSum = 0; // Luhn checksum
int nFactor = 2;
int[] vnDigits = _ToLuhnDigits(s, n);
// Factor 2 applies first to the rightmost digit before the check position, then 1 and 2 alternate.
// A product such as 7*2=14 adds its digit sum, 1+4=5.
for (int i = vnDigits.Length-1;  i >= 0;  --i)
    {
    int nOutcome = vnDigits[i] * nFactor;
    nCheckSum += (nOutcome / 10) + (nOutcome % 10);
    nFactor = 3-nFactor; // 2,1,2,1,...
    }
    
// compute complement
nCheckSum = 10 - nCheckSum % 10;
// A sum that is already a multiple of 10 would give 10, which maps to 0.
if (nCheckSum == 10)
    nCheckSum = 0;
    
return  (char) (nCheckSum + '0');
}
    
// --------------------
// ToLuhnDigits(): untypical Luhn-36 digit generator. 'A'=>10,'B'=>11,... 'Z'=>35.
// After this call, the caller will iterate from right to left multiplying by 2 and 1 alternately.
// --------------------
private static int[]
_ToLuhnDigits(string s, int n)
{
// Each letter becomes two decimal digits, e.g. 'C' = 12 adds 1 and 2; case does not matter.
List<int>   vlist = new List<int>(n*2);

for (int i = 0;  i < n;  ++i)
    {
    char    ch = s[i];
    if (ch >= '0' && ch <= '9')
        vlist.Add(ch - '0');
    else if (ch >= 'A' && ch <= 'Z')
        {
        int n36 = ch - 'A' + 10;
        vlist.Add(n36/10);
        vlist.Add(n36%10);
        }
    else if (ch >= 'a' && ch <= 'z')
        {
        int n36 = ch - 'a' + 10;
        vlist.Add(n36/10);
        vlist.Add(n36%10);
        }
    else
        {
        throw new FormatException();
        }
    }
    
return  vlist.ToArray();
}
} // end of Utility


} // end of namespace Galvira.Swift
