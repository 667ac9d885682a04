/*
 * Registers First Data as a normal-priority scraper and lists the card products it handles. Each
 * product has a localized name, a short key, a login URL and an array of digit strings.
 * OnCreateScraperContact returns a fresh ScraperContactFirstData for any account, and that
 * contact's constructor reads NAME, BANKCODE, DEFAULT_PRODUCTNAME and DEFAULT_LOGINURL from this
 * class.
 */
using Galvira.Json;
using Galvira.Sepa;

namespace Galvira.Scraper
{
  /// <summary>
  /// First Data Scraper
  /// </summary>
  public class ScraperFirstData : Scraper
  {
    /// <summary>
    /// First Data name
    /// </summary>
    internal static readonly string NAME = Txt.Get("ScraperFirstData_Name");

    /// <summary>
    /// This is the bank code given to every contact this scraper creates. It is internal so that
    /// ScraperContactFirstData can read it.
    /// </summary>
    internal const string BANKCODE = "99900100";
    internal static readonly string DEFAULT_PRODUCTNAME = Txt.Get("ScraperFirstData_CardNameDefault");
    /// <summary>
    /// This is the shared login page used by most products below and by new contacts. The products
    /// that pass another URL keep the same path and providerID and change only brandID.
    /// </summary>
    internal const string DEFAULT_LOGINURL = "https://asp2.paybillag.com/Willkommen?brandID=G00100&providerID=G00100";

    /// <inheritdoc/>
    public ScraperFirstData()
      : base(NAME, SCRAPERPRIORITY_NORMAL)
    {
      AddCreditCardProduct(Txt.Get("ScraperFirstData_CardNameMarcardSteinCo")
                          , "Marcard"
                          , DEFAULT_LOGINURL
                          , new string[] { "523242041", "523226230" }
                          );

      // One entry in this array is two 16-digit values joined by a hyphen, so the array mixes
      // single digit strings with a hyphen-joined pair.
      AddCreditCardProduct(Txt.Get("ScraperFirstData_CardNameMMWarburg")
                          , "Warburg"
                          , DEFAULT_LOGINURL
                          , new string[] { "523225550", "523226225", "523226280", "523226391", "523242022"
                                         , "5232620160001000-5232620167999999", "5451970047", "552962067" }
                          );

      AddCreditCardProduct(Txt.Get("ScraperFirstData_CardNameLampeBank")
                          , "HauckAufhaeuser"
                          , DEFAULT_LOGINURL
                          , new string[] { "523242032", "523226216", "545197005" }
                          );

      AddCreditCardProduct(Txt.Get("ScraperFirstData_CardNameBankhausSeeliger")
                          , "Seeliger"
                          , DEFAULT_LOGINURL
                          , new string[] { "523242012", "523226335", "552962062" }
                          );

      AddCreditCardProduct(Txt.Get("ScraperFirstData_CardNameBankhausSperrer")
                          , "Sperrer"
                          , DEFAULT_LOGINURL
                          , new string[] { "523226350", "523242007", "552962086" }
                          );

      // This product and the two after it pass their own login URL instead of DEFAULT_LOGINURL.
      AddCreditCardProduct(Txt.Get("ScraperFirstData_CardNameGrenkeBank")
                          , "Grenke"
                          , "https://asp2.paybillag.com/Willkommen?brandID=GRENKE&providerID=G00100"
                          , new string[] { "523238000", "523242002", "5451970060", "552962060", "523245", "523269" }
                          );

      AddCreditCardProduct(Txt.Get("ScraperFirstData_CardNameHaspa")
                          , "Spk"
                          , "https://asp2.paybillag.com/Willkommen?brandID=HS0100&providerID=G00100"
                          , new string[] { "403649", "403650", "523252", "558489" }
                          );

      AddCreditCardProduct(Txt.Get("ScraperFirstData_CardNameBerenberg")
                          , "Berenberg"
                          , "https://asp2.paybillag.com/Willkommen?brandID=B02014&providerID=G00100"
                          , new string[] { "52324201"
                          }
                          );

      AddCreditCardProduct(Txt.Get("ScraperFirstData_CardNameMerkur")
                          , "MerkurBk"
                          , DEFAULT_LOGINURL
                          , new string[] { "52324200"
                          }
                          );

      // Unlike the calls above, AddProduct is given the product type, account-number type, country
      // code and name explicitly. It registers a test credit-card product under
      // DEFAULT_PRODUCTNAME.
      AddProduct(ScraperProductType.TestCreditCard
                , ScraperAccountNumberType.PAN
                , DEFAULT_PRODUCTNAME
                , "CreditCardAcct"
                , DEFAULT_LOGINURL
                , "DE"
                , new string[] { "429988", "529988", "989898" }
                );
    }

    /// <inheritdoc/>
    public override IScraperContact OnCreateScraperContact(SepaAccount aAcct)
    {
      // The SepaAccount argument is not consulted, so every account starts with the same contact
      // settings.
      return new ScraperContactFirstData();
    }
  }

}
