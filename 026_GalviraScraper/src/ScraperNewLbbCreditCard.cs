/*
 * Registers the NewLbb credit-card scraper at normal priority with a Visa product and a Mastercard
 * product that share one login page. It creates a ScraperContactNewLbbCreditCard for any account.
 * The constants are internal so that the contact can take its bank code, default product name and
 * login URL from here.
 */
using Galvira.Json;
using Galvira.Sepa;

namespace Galvira.Scraper
{
  /// <summary>
  /// NewLbb Scraper for Creditcards
  /// </summary>
  public class ScraperNewLbbCreditCard : Scraper
  {
    /// <summary>
    /// NewLbb name
    /// </summary>
    internal static readonly string NAME = Txt.Get("ScraperNewLbbCreditCard_Name");

    internal const string BANKCODE = "10050000";
    internal static readonly string CARDNAME_LBBVISA = Txt.Get("ScraperNewLbbCreditCard_TypeLBBVISA");
    internal static readonly string CARDNAME_LBBMASTERCARD = Txt.Get("ScraperNewLbbCreditCard_TypeLBBMasterCard");
    internal static readonly string CARDNAME_AMAZON = Txt.Get("ScraperNewLbbCreditCard_TypeAmazon");
    internal static readonly string CARDNAME_ADAC = Txt.Get("ScraperNewLbbCreditCard_TypeADAC");

    internal const string BRAND_LBB = "LBB";
    internal const string BRAND_AMAZON = "AMAZON";
    internal const string BRAND_ADAC = "ADAC";
    internal const string INTERNET_LBB = "https://kkb.lbb.de/security/login";
    internal const string INTERNET_AMAZON = "https://amazon.lbb.de/security/login";
    internal const string INTERNET_ADAC = "https://adac.lbb.de/security/login";

    /// <inheritdoc/>
    public ScraperNewLbbCreditCard()
      : base(NAME, SCRAPERPRIORITY_NORMAL)
    {
      // Both products use the same key and the same login URL and differ only in name and digit
      // strings.
      AddCreditCardProduct(CARDNAME_LBBVISA
                          , "Spk"
                          , INTERNET_LBB
                          , new string[] { "421307", "427719", "4451970", "453243", "455578" }
                          );

      AddCreditCardProduct(CARDNAME_LBBMASTERCARD
                          , "Spk"
                          , INTERNET_LBB
                          , new string[] { "549957", "549958" }
                          );
    }

    /// <inheritdoc/>
    public override IScraperContact OnCreateScraperContact(SepaAccount aAcct)
    {
      // The account argument is ignored, so the new contact always starts with the Visa product
      // name and the LBB login page.
      return new ScraperContactNewLbbCreditCard();
    }
  }
}
