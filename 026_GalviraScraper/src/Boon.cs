/*
 * Declares two scrapers sharing one bank code, each with its own contact. ScraperBoon does not
 * override OnCanScrape; it hands a static card prefix table to its base class. ScraperBoonPlanet
 * accepts an account only by bank code and a numeric account range, with no card-number fallback.
 * Both contacts return a profile with an advice text besides the user and password labels, and
 * open a ScraperSessionQuanorio that differs only in brand name.
 */
using System;

using Galvira.Crypto;
using Galvira.FinTS;
using Galvira.Json;
using Galvira.Scraper;
using Galvira.Sepa;

namespace Galvira.Scraper
{
  #region ScraperBoon : Scraper [Implementation]

  /// <summary>
  /// Boon Scraper implementation.
  /// </summary>
  public class ScraperBoon : Scraper
  {
    #region Implementation Details

    internal static readonly String NAME = Txt.Get("ScraperBoon_Name");
    internal static readonly String PRODUCTNAME = Txt.Get("ScraperBoon_DisplayName");

    internal const String BANKCODE = "51230800";
    internal const String INTERNET = "https://www.boonpayment.com/de/";
    internal const String BRAND_NAME = "boon";

    #endregion

    static ScraperCreditCardInfos g_vCardInfos;

    /// <summary>
    /// The static constructor runs before the first instance is created, so g_vCardInfos is
    /// complete when the instance constructor passes it to the base class. All seventeen prefixes
    /// form one card entry whose login address equals DefaultLoginUrl.
    /// </summary>
    static ScraperBoon()
    {
      g_vCardInfos = new ScraperCreditCardInfos();
      g_vCardInfos.DefaultLoginUrl = ScraperBoon.INTERNET;
      g_vCardInfos.DefaultIconName = @"Boon";
      g_vCardInfos.AddCard(PRODUCTNAME, @"Boon", ScraperBoon.INTERNET,
                          new String[] {
                          "51840401", "51840420", "51840421", "51840432", "51840440", "51840452", "51840461", "51840467", "51840468", "51840477", "51840480",
                          "54400610", "54400611", "54400643", "54400667", "54400677", "54400678"
      });
    }

    /// <summary>
    /// OnCanScrape is not overridden; the card table is the only scraper-specific matching data
    /// given to the base class.
    /// </summary>
    public ScraperBoon()
                          : base(NAME, g_vCardInfos)
    {
    }

    /// <summary>
    /// The account argument is ignored, so even a null account yields a contact.
    /// </summary>
    public override IScraperContact OnCreateScraperContact(SepaAccount aAcct)
    {
      return new ScraperContactBoon();
    }
  }

  #endregion

  #region ScraperBoonPlanet : Scraper [Implementation]

  /// <summary>
  /// Boon Planet Scraper implementation.
  /// </summary>
  public class ScraperBoonPlanet : Scraper
  {
    #region Implementation Constants

    // Base constants

    internal const String BANKCODE      = "51230800";
    internal const String INTERNET      = "https://www.beboon.com/de/boon-planet";
    internal const String BRAND_NAME    = "boonPlanet";

    // Scrapable Ranges

    internal const Int64  STARTACCTNORANGE_BOONPLANET = 2628000000;
    /// <summary>
    /// Inclusive bounds that start right after the ScraperBankomo range on the same bank code:
    /// 2628000000 is the first number accepted here.
    /// </summary>
    internal const Int64  ENDACCTNORANGE_BOONPLANET   = 2629989999;

    #endregion


    #region Operations

    public ScraperBoonPlanet()
                              : base(NAME, PRODUCTNAME, "Boon", SCRAPERPRIORITY_NORMAL)
    {
    }

    public override bool OnCanScrape(SepaAccount aAcct)
    {
      if (aAcct == null)
        return false;

      // Is account a boon planet card number?

      String  sBankCode = null;
      String  sAcctNo = null;

      // As in ScraperBankomo, both values are read only when an IBAN is present; without one the
      // method ends with false.
      if (!String.IsNullOrEmpty(aAcct.IBAN.IBAN))
      {
        sBankCode = aAcct.GermanBankCode;
        sAcctNo = aAcct.GermanAcctNo;
      }

      if ((sBankCode == BANKCODE) && !String.IsNullOrEmpty(sAcctNo) && (sAcctNo.Length <= 10))
      {
        Int64   l;
        // A failed parse leaves l at 0 and returns false. Example: "2629989999" returns true,
        // "2629990000" returns false.
        Int64.TryParse(sAcctNo, out l);
        if ((l >= STARTACCTNORANGE_BOONPLANET) && (l <= ENDACCTNORANGE_BOONPLANET))
          return true;
        else
          return false;
      }

      // Reached when the bank code differs or the account number is empty or longer than 10
      // characters.
      return false;
    }

    public override IScraperContact OnCreateScraperContact(SepaAccount aAcct)
    {
      return new ScraperContactBoonPlanet();
    }

    #endregion


    #region Implementation Details

    /// <summary>
    /// Placed after the members that use them, but as static fields they are initialized before any
    /// instance constructor runs, so base(NAME, PRODUCTNAME, ...) sees their values.
    /// </summary>
    internal static readonly String NAME = Txt.Get("ScraperBoonPlanet_Name");
    internal static readonly String PRODUCTNAME = Txt.Get("ScraperBoonPlanet_DisplayName");

    #endregion
  }

  #endregion


  #region ScraperContactBoon : ScraperContact

  /// <summary>
  /// Boon scraper contact implementation.
  /// </summary>
  public class ScraperContactBoon : ScraperContact
  {
    #region Contact Properties

    public override JsonObject Profile
    {
      get
      {
        JsonObject  jaProfile = new JsonObject();
        jaProfile["UserIDLabel"] = (JsonValue)Txt.Get("ScraperContactBoon_AliasLabel");
        jaProfile["PasswordLabel"] = (JsonValue)Txt.Get("ScraperContactBoon_PasswordLabel");
        // Besides the two labels, this profile adds an AdviceText entry.
        jaProfile["AdviceText"] = (JsonValue)Txt.Get("ScraperContactBoon_AdviceText");
        return jaProfile;
      }
    }

    #endregion


    /// <summary>
    /// Only the credit card service type is declared, while ScraperContactBoonPlanet declares bank
    /// and credit card.
    /// </summary>
    public ScraperContactBoon()
            : base(ScraperBoon.NAME,
                  ScraperAccountServiceTypes.CreditCard,
                  ScraperAuthentication.UserPassword,
                  ScraperCapabilities.ImplementsBalance |
                  ScraperCapabilities.ImplementsStatement |
                  ScraperCapabilities.ImplementsDocuments)
    {
      ProductName = ScraperBoon.PRODUCTNAME;
      LoginURL = ScraperBoon.INTERNET;
      BankCode = ScraperBoon.BANKCODE;
    }

    #region Operations

    public override ScraperSession OnCreateSession()
    {
      // Same session type and alias type as ScraperContactBoonPlanet; only BrandName tells them
      // apart.
      ScraperSession s = new ScraperSessionQuanorio();
      (s as ScraperSessionQuanorio).BrandName = ScraperBoon.BRAND_NAME;
      (s as ScraperSessionQuanorio).AliasType = "msisdn";
      return s;
    }

    #endregion
  }

  #endregion

  #region ScraperContactBoonPlanet : ScraperContact

  /// <summary>
  /// Boon Planet scraper contact implementation.
  /// </summary>
  public class ScraperContactBoonPlanet : ScraperContact
  {
    #region Contact Properties

    public override JsonObject Profile
    {
      get
      {
        JsonObject jaProfile = new JsonObject();
        jaProfile["UserIDLabel"] = (JsonValue)Txt.Get("ScraperContactBoonPlanet_AliasLabel");
        jaProfile["PasswordLabel"] = (JsonValue)Txt.Get("ScraperContactBoonPlanet_PasswordLabel");
        jaProfile["AdviceText"] = (JsonValue)Txt.Get("ScraperContactBoonPlanet_AdviceText");
        return jaProfile;
      }
    }

    #endregion


    /// <summary>
    /// Bank and credit card service types are declared, although ScraperBoonPlanet accepts accounts
    /// only through the bank code and account range.
    /// </summary>
    public ScraperContactBoonPlanet()
            : base(ScraperBoonPlanet.NAME,
                  ScraperAccountServiceTypes.Bank | ScraperAccountServiceTypes.CreditCard,
                  ScraperAuthentication.UserPassword,
                  ScraperCapabilities.ImplementsBalance |
                  ScraperCapabilities.ImplementsStatement |
                  ScraperCapabilities.ImplementsDocuments)
    {
      ProductName = ScraperBoonPlanet.PRODUCTNAME;
      LoginURL = ScraperBoonPlanet.INTERNET;
      BankCode = ScraperBoonPlanet.BANKCODE;
    }

    #region Operations

    public override ScraperSession OnCreateSession()
    {
      ScraperSession s = new ScraperSessionQuanorio();
      (s as ScraperSessionQuanorio).BrandName = ScraperBoonPlanet.BRAND_NAME;
      (s as ScraperSessionQuanorio).AliasType = "msisdn";
      return s;
    }

    #endregion
  }

  #endregion
}
