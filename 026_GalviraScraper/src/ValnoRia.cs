/*
 * ScraperValnoRia never accepts an account on its own, yet builds a contact for any non-null
 * account it is given. That contact declares only document support and opens a
 * ScraperSessionValnoRia, with its product name, login address and bank code taken from the
 * scraper's fields.
 */
using System;

using Galvira.FinTS;
using Galvira.Json;
using Galvira.Sepa;

namespace Galvira.Scraper
{
  // ScraperValnoRia : Scraper
  // - Implementation

  /// <summary>
  /// valnoRia Scraper implementation.
  /// </summary>

  public class ScraperValnoRia : Scraper
  {
    #region Implementation Details

    internal static readonly String NAME         = Txt.Get("ScraperValnoRia_Name");
    internal static readonly String PRODUCTNAME  = Txt.Get("ScraperContactValnoRia_DisplayName");


    internal const String INTERNET      = "https://banking.valnoria.de/ptlweb/WebPortal?bankid=8008";

    internal const String BANKCODE  = "30060601";

    #endregion

    public ScraperValnoRia()
                    : base(NAME, PRODUCTNAME, "TellalixBk", SCRAPERPRIORITY_NORMAL)
    {
    }

    public override bool OnCanScrape(SepaAccount aAcct)
    {
      // This scraper never claims an account, so no account can be matched to valnoRia on its own.
      return false;
    }

    /// <summary>
    /// Null returns null; for any other account the contents are not read, so every non-null
    /// account gets the same kind of contact.
    /// </summary>
    public override IScraperContact OnCreateScraperContact(SepaAccount aAcct)
    {
      if (aAcct == null)
        return null;

      return new ScraperContactValnoRia();
    }
  }

  /// <summary>
  /// valnoRia scraper contact implementation.
  /// </summary>
  public class ScraperContactValnoRia : ScraperContact
  {
    #region Contact Properties

    public override JsonObject Profile
    {
      get
      {
        JsonObject  jaProfile = new JsonObject();
        jaProfile["UserIDLabel"] = (JsonValue)Txt.Get("ScraperContactValnoRia_UserIDLabel");
        jaProfile["PasswordLabel"] = (JsonValue)Txt.Get("ScraperContactValnoRia_PasswordLabel");
        return jaProfile;
      }
    }

    #endregion

    /// <summary>
    /// Only ImplementsDocuments is declared: no balance or statement capability, unlike the other
    /// contacts in these files.
    /// </summary>
    public ScraperContactValnoRia()
            : base(ScraperValnoRia.NAME,
                  ScraperAccountServiceTypes.Bank,
                  ScraperAuthentication.UserPassword,
                  ScraperCapabilities.ImplementsDocuments)
    {
      ProductName      = ScraperValnoRia.PRODUCTNAME;
      LoginURL         = ScraperValnoRia.INTERNET;
      BankCode         = ScraperValnoRia.BANKCODE;
    }

    #region Operations

    public override ScraperSession OnCreateSession()
    {
      // The session is returned without further settings.
      return new ScraperSessionValnoRia();
    }


    #endregion
  }
}
