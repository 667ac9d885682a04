/*
 * Checks and splits Swiss IBANs, and checks Swiss postal account and reference numbers. IsValid
 * gates GetBankCode and GetAcctNo, which return null for any input that fails it. The account and
 * reference checks first reduce their input to a plain digit string. Both then use
 * _IsValidStrangeMod10, which compares the last digit with a check digit computed from all the
 * digits before it.
 */
using System;

namespace Galvira.Sepa
{
  /// <summary>
  /// Schweizer IBAN-Hepler
  /// </summary>
  public static class SepaSwissIBAN
  {
    public static string GetBankCode(string sIBAN)
    {
      string sBankCode = null;
      if (IsValid(sIBAN))
      {
        // Clearingnummer 1x-5x im IBAN
        sBankCode = sIBAN.Substring(4, 5);
      }
      return sBankCode;
    }

    public static string GetAcctNo(string sIBAN)
    {
      string sAcctNo = null;
      if (IsValid(sIBAN))
      {
        // Returns everything after the five-character bank code.
        sAcctNo = sIBAN.Substring(9);
      }
      return sAcctNo;
    }

    public static bool IsValid(string sIBAN)
    {
      if (!SepaIBAN.IsValid(sIBAN))
        return false; // ungültige IBAN
      if (SepaIBAN.GetCountryCode(sIBAN) != "CH")
        return false; // nicht schweizer IBAN
      // The slices assume at least 21 characters. The five bank-code characters must be numeric,
      // while the twelve account characters may mix letters and digits.
      if (!SepaUtil.IsNumeric(sIBAN.Substring(4, 5)))
        return false; // BankNo oder PostNo muss numerisch sein
      if (!SepaUtil.IsAlphaNumeric(sIBAN.Substring(9, 12)))
        return false; // Konto-Nr muss upper alphanumerisch sein, kann auch alpha enthalten!

      return true; // gültige IBAN
    }

    /// <summary>
    /// Schweizer Ordnungsnummer (ON) prüfen (9- oder 5-stellig, inkl. Checkziffer)
    /// bzw. Konto für Zahlungseinzug ZE prüfen (01 oder 03).
    /// </summary>
    public static bool IsValidAcctNoESR(string sAcctNo)
    {
      if (String.IsNullOrEmpty(sAcctNo))
        return false;

      if (!IsValidAcctNoPost(sAcctNo))
        return false;

      // The prefix is tested on the raw input, so both the plain and the hyphenated form can
      // qualify.
      if (!sAcctNo.StartsWith("01") && !sAcctNo.StartsWith("03"))
        return false; // 01 = ZE, 03 = ZE alt

      return true;
    }

    /// <summary>
    /// Postkonto-Nr prüfen ("PK-Nr.", 9- oder 5-stellig, inkl. Checkziffer).
    /// </summary>
    public static bool IsValidAcctNoPost(string sAcctNo)
    {
      if (String.IsNullOrEmpty(sAcctNo))
        return false;

      // Nr im Format NN-uuuuuu-C?
      string[] vsNumbers = sAcctNo.Split('-');
      if (vsNumbers.Length == 3)
      {
        if (vsNumbers[0].Length != 2)
          return false;

        if (vsNumbers[1].Length < 2 || vsNumbers[1].Length > 6)
          return false;

        if (vsNumbers[2].Length != 1)
          return false;

        // The hyphenated form is rebuilt as nine characters with the middle part zero-padded to
        // six: "01-1234-5" becomes "010012345" before the numeric and check-digit tests.
        sAcctNo = vsNumbers[0] + vsNumbers[1].PadLeft(6, '0') + vsNumbers[2];
      }
      else if (vsNumbers.Length == 1)
      {
        // Without hyphens, the number is used as is and must be five to nine characters long. Any
        // other count of hyphens is rejected.
        if (sAcctNo.Length < 5 || sAcctNo.Length > 9)
          return false;
      }
      else return false;


      if (!SepaUtil.IsNumeric(sAcctNo))
        return false;

      return _IsValidStrangeMod10(sAcctNo);
    }

    public static bool IsValidRefNoESR(string sRefNo)
    {
      // Spaces are removed first, so reference numbers written in groups are accepted. Any other
      // non-digit makes _PackRefNo return null, and the check fails.
      sRefNo = _PackRefNo(sRefNo);

      if (sRefNo == null || sRefNo.Length != 27)
        return false;

      return _IsValidStrangeMod10(sRefNo);
    }

    private static string _PackRefNo(string sNo)
    {
      if (string.IsNullOrEmpty(sNo))
        return null;

      System.Text.StringBuilder aBuilder = new System.Text.StringBuilder();
      foreach (char c in sNo)
      {
        if (c >= '0' && c <= '9')
          aBuilder.Append(c);
        else if (c != ' ')
          return null;
      }
      return aBuilder.ToString();
    }

    private static bool _IsValidStrangeMod10(string sNo)
    {
      if (String.IsNullOrEmpty(sNo))
        return false;

      // The carry runs through every digit except the last, and each step looks up (digit + carry)
      // % 10 in viSquare. For "11", the first digit gives a carry of viSquare[1] = 9, so the
      // expected check digit is (10 - 9) % 10 = 1, which matches the last character.
      int[] viSquare = { 0, 9, 4, 6, 8, 2, 7, 1, 3, 5 };
      int iCarry = 0;
      int iLength = sNo.Length;
      for (int i = 0; i < iLength - 1; i++)
      {
        int iNo = sNo[i] - '0';
        iCarry = viSquare[(iNo + iCarry) % 10];
      }
      return (10 - iCarry) % 10 == sNo[iLength - 1] - '0';
    }
  }
}
