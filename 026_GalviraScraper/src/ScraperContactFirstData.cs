/*
 * Describes the First Data credit-card connection. The base constructor registers the name,
 * credit-card service type, user and password login, and the balance, statement and document
 * capabilities. Profile supplies localized login labels and advice text, and each new session
 * receives this contact's LoginURL.
 */
using Galvira.Json;

namespace Galvira.Scraper
{
  /// <summary>
  /// FirstData ScraperContact
  /// </summary>
  public class ScraperContactFirstData : ScraperContact
  {
    /// <summary>
    /// Constructor
    /// </summary>
    public ScraperContactFirstData()
      : base(ScraperFirstData.NAME,
             ScraperAccountServiceTypes.CreditCard,
             ScraperAuthentication.UserPassword,
             (ScraperCapabilities.ImplementsBalance | ScraperCapabilities.ImplementsStatement | ScraperCapabilities.ImplementsDocuments))
    {
      ProductName = ScraperFirstData.DEFAULT_PRODUCTNAME;
      BankCode = ScraperFirstData.BANKCODE;
      LoginURL = ScraperFirstData.DEFAULT_LOGINURL;
    }

    /// <inheritdoc/>
    public override JsonObject Profile
    {
      get
      {
        return new JsonObject {
          ["UserIDLabel"] = Txt.Get("ScraperContactFirstData_UserIDLabel"),
          ["PasswordLabel"] = Txt.Get("ScraperContactFirstData_PasswordLabel"),
          ["AdviceText"] = Txt.Get("ScraperContactFirstData_Advice"),
        };
      }
    }

    /// <inheritdoc/>
    public override ScraperSession OnCreateSession()
    {
      // The session's OnLogin fetches its first page from this URL, so a session created without
      // it would start from a null address.
      return new ScraperSessionFirstData { LoginURL = LoginURL };
    }
  }
}
