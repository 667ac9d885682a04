/*
 * ScraperMyCard2Go is described by a static card table of three prefixes instead of an OnCanScrape
 * override. Its contact opens a ScraperSessionQuanorio set up with a brand name and the
 * "loadingNumber" alias type. The contact's product name reads the same text key as the table
 * entry.
 */
using System;

using Galvira.FinTS;
using Galvira.Json;
using Galvira.Sepa;

namespace Galvira.Scraper
{
  #region ScraperMyCard2Go : Scraper [Implementation]

  /// <summary>
  /// MyCard2Go Scraper implementation.
  /// </summary>
  public class ScraperMyCard2Go : Scraper
  {
    #region Implementation Details

    internal static readonly String NAME = Txt.Get("ScraperMyCard2Go_Name");

    // List of card issuer codes that are eligible for this scraper

    static ScraperCreditCardInfos g_vCardInfos;

    #endregion

    #region Implementation Constants

    // Context data

    internal const String BANKCODE = "51230800";
    internal const String INTERNET = "https://login.mycard2go.com/#/login";
    internal const String BRAND_NAME = "myquanorio2go";
    #endregion

    /// <summary>
    /// Runs before the first instance is built, so the table is filled when base(NAME,
    /// g_vCardInfos) receives it. The login address is given on the card entry itself and no
    /// DefaultLoginUrl is set. Prefixes are nine, seven and eight digits long.
    /// </summary>
    static ScraperMyCard2Go()
    {
      g_vCardInfos = new ScraperCreditCardInfos();
      g_vCardInfos.AddCard(Txt.Get("ScraperContactMyCard2Go_ProductName"), "MyCard2Go", INTERNET,
                            new string[]
                            {
                              "472644210", "4726446", "48806000"
                            });
    }

    public ScraperMyCard2Go()
                            : base(NAME, g_vCardInfos)
    {
    }

    /// <summary>
    /// The account argument is ignored, so a null account still yields a contact.
    /// </summary>
    public override IScraperContact OnCreateScraperContact(SepaAccount aAcct)
    {
      return new ScraperContactMyCard2Go();
    }
  }

  #endregion


  #region ScraperContactMyCard2Go : ScraperContact

  /// <summary>
  /// MyCard2Go scraper contact implementation.
  /// </summary>
  public class ScraperContactMyCard2Go : ScraperContact
  {
    #region Contact Properties

    public override JsonObject Profile
    {
      get
      {
        JsonObject jaProfile = new JsonObject();
        jaProfile["UserIDLabel"] = (JsonValue)Txt.Get("ScraperContactMyCard2Go_AliasLabel");
        jaProfile["PasswordLabel"] = (JsonValue)Txt.Get("ScraperContactMyCard2Go_PasswordLabel");
        return jaProfile;
      }
    }

    #endregion


    /// <summary>
    /// Only the credit card service type is declared.
    /// </summary>
    public ScraperContactMyCard2Go()
            : base(ScraperMyCard2Go.NAME,
                  ScraperAccountServiceTypes.CreditCard,
                  ScraperAuthentication.UserPassword,
                  ScraperCapabilities.ImplementsBalance |
                  ScraperCapabilities.ImplementsStatement |
                  ScraperCapabilities.ImplementsDocuments)
    {
      ProductName = Txt.Get("ScraperContactMyCard2Go_ProductName");
      LoginURL = ScraperMyCard2Go.INTERNET;
      BankCode = ScraperMyCard2Go.BANKCODE;
    }

    #region Operations

    public override ScraperSession OnCreateSession()
    {
      // Brand name and alias type are set before the session leaves this method.
      ScraperSession s = new ScraperSessionQuanorio();
      (s as ScraperSessionQuanorio).BrandName = ScraperMyCard2Go.BRAND_NAME;
      (s as ScraperSessionQuanorio).AliasType = "loadingNumber";
      return s;
    }

    #endregion
  }

  #endregion
}
