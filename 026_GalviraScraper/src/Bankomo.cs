/*
 * Decides whether a SEPA account belongs to ScraperBankomo and builds the contact that opens a
 * ScraperSessionQuanorio for it. OnCanScrape first tries the German bank code with a numeric
 * account range. It falls back to a 16-digit card number checked against an issuer prefix list
 * only when the bank code differs, no IBAN is present, or the account number is empty or longer
 * than 10 characters. ScraperContactBankomo carries the labels, login address and bank code, and
 * sets up its session's brand name and alias type before returning it.
 */
using System;

using Galvira.Crypto;
using Galvira.FinTS;
using Galvira.Json;
using Galvira.Sepa;

namespace Galvira.Scraper
{
  #region ScraperBankomo : Scraper [Implementation]

  /// <summary>
  /// Bankomo Scraper implementation.
  /// </summary>
  public class ScraperBankomo : Scraper
  {
    #region Implementation Details

    internal static readonly String NAME = Txt.Get("ScraperBankomo_Name");
    internal static readonly String PRODUCTNAME = Txt.Get("ScraperBankomo_DisplayName");

    // List of card issuer codes that are eligible for this scraper

    internal static readonly String[] g_vsIssuerCodesBankomo =  {"5570940"};
    #endregion


    #region Implementation Constants

    // Base constants

    internal const String BANKCODE = "51230800";
    internal const String INTERNET = "https://account.reisebank.de/#/login";
    internal const String BRAND_NAME = "ReiseBank";

    #endregion


    #region Operations

    public ScraperBankomo()
                          : base(NAME, PRODUCTNAME, "Bankomo", SCRAPERPRIORITY_NORMAL)
    {
    }

    public override bool OnCanScrape(SepaAccount aAcct)
    {
      if (aAcct == null)
        return false;

      String  sBankCode = null;
      String  sAcctNo = null;

      // Bank code and account number are derived only when an IBAN is present; otherwise both stay
      // null, the range branch is skipped and only the card check remains.
      if (!String.IsNullOrEmpty(aAcct.IBAN.IBAN))
      {
        sBankCode = aAcct.GermanBankCode;
        sAcctNo = aAcct.GermanAcctNo;
      }

      // Once the bank code matches with a non-empty number of at most 10 characters, this branch
      // decides alone and the card fallback is never reached.
      if ((sBankCode == BANKCODE) && !String.IsNullOrEmpty(sAcctNo) && (sAcctNo.Length <= 10))
      {
        Int64   l;
        // A failed parse leaves l at 0, below the range, so non-numeric text returns false.
        // Example: "2625000000" lies between 2620000000 and 2627999999 and returns true.
        Int64.TryParse(sAcctNo, out l);
        if ((l >= STARTACCTNORANGE_BANKOMO) && (l <= ENDACCTNORANGE_BANKOMO))
          return true;
        else
          return false;
      }

      // Check credit card number

      String sCardNo = aAcct.OtherId;

      // Card no must not be empty

      if (String.IsNullOrEmpty(sCardNo))
        return false;

      // Card no must be 16 digit long

      if ((sCardNo.Length != 16) || (!SepaUtil.IsNumeric(sCardNo)))
        return false;

      // Example: a 16-digit number starting with "5570940" matches the single listed prefix; any
      // other start returns false.
      if (_ContainsIssuerCode(g_vsIssuerCodesBankomo, sCardNo))
        return true;

      return false;
    }

    /// <summary>
    /// Unlike OnCanScrape, a null account throws here; a non-null account's contents are not used.
    /// </summary>
    public override IScraperContact OnCreateScraperContact(SepaAccount aAcct)
    {
      if (aAcct == null)
        throw new ArgumentNullException();

      return new ScraperContactBankomo();
    }

    #endregion


    #region Helpers

    /// <summary>
    /// Returns true at the first code that prefixes sCardNo and false for an empty list;
    /// OnCanScrape ensures sCardNo is a non-empty 16-digit string.
    /// </summary>
    private static bool _ContainsIssuerCode(String[] vsIssuerCodes, String sCardNo)
    {
      foreach (String sCode in vsIssuerCodes)
      {
        if (sCardNo.StartsWith(sCode))
          return true;
      }
      return false;
    }

    #endregion


    #region Implementation constants

    /// <summary>
    /// Inclusive bounds that end just below the ScraperBoonPlanet range on the same bank code, so a
    /// number passes at most one of the two range checks.
    /// </summary>
    internal const Int64 STARTACCTNORANGE_BANKOMO = 2620000000;
    internal const Int64 ENDACCTNORANGE_BANKOMO = 2627999999;

    #endregion
  }

  #endregion


  #region ScraperContactBankomo : ScraperContact

  /// <summary>
  /// Bankomo scraper contact implementation.
  /// </summary>
  public class ScraperContactBankomo : ScraperContact
  {
    #region Contact Properties

    public override JsonObject Profile
    {
      get
      {
        JsonObject  jaProfile = new JsonObject();
        jaProfile["UserIDLabel"] = (JsonValue)Txt.Get("ScraperContactBankomo_AliasLabel");
        jaProfile["PasswordLabel"] = (JsonValue)Txt.Get("ScraperContactBankomo_PasswordLabel");
        return jaProfile;
      }
    }

    #endregion


    public ScraperContactBankomo()
            : base(ScraperBankomo.NAME,
                  ScraperAccountServiceTypes.Bank | ScraperAccountServiceTypes.CreditCard,
                  ScraperAuthentication.UserPassword,
                  ScraperCapabilities.ImplementsBalance |
                  ScraperCapabilities.ImplementsStatement |
                  ScraperCapabilities.ImplementsDocuments)
    {
      ProductName = ScraperBankomo.PRODUCTNAME;
      LoginURL = ScraperBankomo.INTERNET;
      BankCode = ScraperBankomo.BANKCODE;
    }

    #region Operations

    public override ScraperSession OnCreateSession()
    {
      // A new session per call; the casts cannot fail because s was just created as
      // ScraperSessionQuanorio.
      ScraperSession s = new ScraperSessionQuanorio();
      (s as ScraperSessionQuanorio).BrandName = ScraperBankomo.BRAND_NAME;
      (s as ScraperSessionQuanorio).AliasType = "email";
      return s;
    }

    #endregion
  }

  #endregion
}
