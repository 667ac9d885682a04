/*
 * Matches accounts to ScraperMoneyou purely by German bank code and builds a bank-account contact
 * that opens a ScraperSessionMoneyou. The contact offers balance and statements but, unlike the
 * card contacts, no documents.
 */
using Galvira.FinTS;
using Galvira.Json;
using Galvira.Sepa;

namespace Galvira.Scraper
{
  // ScraperMoneyou : Scraper
  // - Implementation

  /// <summary>
  /// Moneyou Scraper implementation.
  /// </summary>
  public class ScraperMoneyou : Scraper
  {
    #region Implementation Details

    internal static readonly string NAME = Txt.Get("ScraperMoneyou_Name");
    internal static readonly string PRODUCTNAME = Txt.Get("ScraperContactMoneyou_DisplayName");


    internal const string INTERNET = "https://www.moneyou.de/PersoenlicheSeite/Login";


    internal const string BANKCODE = "50324040";
    internal const string BIC = "FTSBDEFAMYO";

    #endregion

    public ScraperMoneyou()
                    : base(NAME, PRODUCTNAME, "Moneyou", SCRAPERPRIORITY_NORMAL)
    {

    }


    public override bool OnCanScrape(SepaAccount aAcct)
    {
      if (aAcct == null)
        return false;
      // Any account with this bank code is accepted; there is no account-number range or card
      // check.
      return aAcct.GermanBankCode == BANKCODE;
    }

    /// <summary>
    /// A null account yields null here rather than an exception.
    /// </summary>
    public override IScraperContact OnCreateScraperContact(SepaAccount aAcct)
    {
      // Check account
      if (aAcct == null)
        return null;

      // Determine the bank code

      string sBankCode = aAcct.GermanBankCode;
      // The object initializer runs after the constructor, so the account's bank code replaces the
      // BANKCODE the constructor set; for an account that passed OnCanScrape the two are equal.
      return new ScraperContactMoneyou() { BankCode = sBankCode };
    }
  }

  /// <summary>
  /// Moneyou scraper contact implementation.
  /// </summary>
  public class ScraperContactMoneyou : ScraperContact
  {
    #region Contact Properties

    public override JsonObject Profile
    {
      get
      {
        JsonObject jaProfile = new JsonObject();
        jaProfile["UserIDLabel"] = (JsonValue)Txt.Get("ScraperContactMoneyou_UserIDLabel");
        jaProfile["PasswordLabel"] = (JsonValue)Txt.Get("ScraperContactMoneyou_PasswordLabel");
        return jaProfile;
      }
    }

    #endregion

    public ScraperContactMoneyou()
            : base(ScraperMoneyou.NAME,
                  ScraperAccountServiceTypes.Bank,
                  ScraperAuthentication.UserPassword,
                  ScraperCapabilities.ImplementsBalance |
                  ScraperCapabilities.ImplementsStatement)
    {
      ProductName = ScraperMoneyou.PRODUCTNAME;
      LoginURL = ScraperMoneyou.INTERNET;
      BankCode = ScraperMoneyou.BANKCODE;
    }


    #region Operations

    public override ScraperSession OnCreateSession()
    {
      // The session is returned without further settings.
      return new ScraperSessionMoneyou();
    }

    #endregion
  }
}
