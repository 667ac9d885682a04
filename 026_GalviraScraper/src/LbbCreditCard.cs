/*
 * Turns CSV rows of credit card statements into SepaStatement entries and declares
 * ScraperLbbCreditCard's card prefix table, contact and session. ScraperCsvLbbCreditCard does no
 * header work; each row goes through ReadCsvValues, which skips blank and heading rows, parses two
 * dates and an amount and inserts one entry. ScraperLbbCreditCard fills a static table grouped by
 * card type in its static constructor, all groups relying on the default login address. Its
 * contact opens a ScraperSessionLbbCreditCard.
 */
using System;

using Galvira.Crypto;
using Galvira.Json;
using Galvira.Sepa;

namespace Galvira.Scraper
{
  #region ScraperCsvLbbCreditCard : ScraperCsvConverter

  public class ScraperCsvLbbCreditCard : ScraperCsvConverter
  {
    // Displayed name of the scraper

    private static String NAME = Txt.Get("ScraperCsvLbbCreditCard_Name");

    // Suffix without dot of scrape result

    private static String SUFFIX = "csv";


    public ScraperCsvLbbCreditCard()
                                  : base(NAME, SUFFIX, null)
    {
    }


    protected override Galvira.Csv.CsvFile CreateCsv()
    {
      return new Galvira.Csv.CsvFile(';', '\0');
    }


    /// <summary>
    /// Accepts any header without reading it; the heading row is recognized and skipped in
    /// ReadCsvValues instead.
    /// </summary>
    protected override ScraperResult ReadCsvHeader(SepaStatement aStmt,
                                                Galvira.Csv.CsvFile aCsvFile)
    {
      return ScraperResult.Success;
    }


    /// <summary>
    /// Columns read: 0 account or card number, 1 booking date, 2 authorization date, 3 posting
    /// text, 4 place, 6 amount; column 5 is never read. The account number only decides whether a
    /// row is skipped and is not stored on the entry.
    /// </summary>
    protected override ScraperResult ReadCsvValues(SepaStatement aStmt,
                                                Galvira.Csv.CsvValues aCsv)
    {
      // Account No

      String sAcctNo = ScraperUtil.Trim(aCsv[0], Int32.MaxValue);
      // Blank rows and rows carrying the literal heading text return Success without adding an
      // entry.
      if (String.IsNullOrEmpty(sAcctNo) || (sAcctNo == "Konto-/Kartennummer"))
        return ScraperResult.Success;

      // Dates

      String sBookingDate = aCsv[1];
      String sAuthorizationDate = aCsv[2];
      // A row missing either date is skipped without error, whereas a date that is present but
      // unparseable returns Failure below.
      if (String.IsNullOrEmpty(sBookingDate) || String.IsNullOrEmpty(sAuthorizationDate))
        return ScraperResult.Success;

      DateTime dtBooking = ScraperUtil.ParseDate(sBookingDate, "DMY");
      DateTime dtAuth = ScraperUtil.ParseDate(sAuthorizationDate, "DMY");
      // ParseDate's DateTime.MinValue result is treated as unparseable, so one bad date rejects
      // the whole row with Failure.
      if ((dtBooking == DateTime.MinValue) || (dtAuth == DateTime.MinValue))
        return ScraperResult.Failure;

      // Amount

      String sAmount = ScraperUtil.Trim(aCsv[6], Int32.MaxValue);
      // An empty amount cell becomes zero rather than failing, so the entry is still created.
      Decimal lAmount = String.IsNullOrEmpty(sAmount) ? Decimal.Zero : ScraperUtil.ParseValue(sAmount, false);

      SepaTransactionDetails aTrans = new SepaTransactionDetails();
      // The booking date goes on the entry and the authorization date on its transaction details.
      SepaStatementEntry aEntry = SepaStatementEntry.CreateEntry(aTrans);

      // Booking date

      aEntry.BookingDate = dtBooking;

      // Authorization date

      aTrans.TransactionDateTime = dtAuth;

      // Amount = total billed

      aEntry.Amount.SetValue(lAmount);
      // The currency is always EUR; no column is read for it.
      aEntry.Amount.Currency = @"EUR";

      // Posting Text and Place (= country)

      String sPostingText = ScraperUtil.Trim(aCsv[3], Int32.MaxValue);
      String sPlace = ScraperUtil.Trim(aCsv[4], Int32.MaxValue);
      // Example: posting text "ABC" and place "XY" give "ABC", a line break and "XY"; an empty
      // place leaves the posting text alone. The result is trimmed with a limit of 140, where the
      // other fields pass Int32.MaxValue.
      if (!String.IsNullOrEmpty(sPlace))
        sPostingText += Environment.NewLine + sPlace;

      // Remittance Information

      aTrans.RemittanceInformation = ScraperUtil.Trim(sPostingText, 140);

      // Each row that reaches this point adds exactly one entry.
      aStmt.Entries.InsertEntry(aEntry, false);

      // Done

      return ScraperResult.Success;
    }
  }

  #endregion


  #region ScraperLbbCreditCard : Scraper [Implementation]

  /// <summary>
  /// LBB credit card Scraper implementation.
  /// </summary>
  public class ScraperLbbCreditCard : Scraper
  {
    static ScraperCreditCardInfos g_vCardInfos;

    #region Implementation Details
    internal static readonly String NAME;

    internal const String BANKCODE = "10050000";
    internal const String INTERNET = "https://kreditkarten-banking.lbb.de/lbb/";
    internal const String REF = "1200_LBB";
    #endregion

    /// <summary>
    /// Runs before any instance exists, so NAME and the table are ready for base(NAME,
    /// g_vCardInfos). Every AddCard passes null as login address, leaving DefaultLoginUrl as the
    /// only address in the table. Prefixes range from four to seven digits.
    /// </summary>
    static ScraperLbbCreditCard()
    {
      NAME = Txt.Get("ScraperLbbCreditCard_Name");

      g_vCardInfos = new ScraperCreditCardInfos();
      g_vCardInfos.DefaultLoginUrl = ScraperLbbCreditCard.INTERNET;

      g_vCardInfos.AddCard(Txt.Get(@"ScraperContactLbbCreditCard_TypePrepaid"), @"Visa", null,
                            new String[] {
                            "4213"
                            });                     // Prepaid Karte
      g_vCardInfos.AddCard(Txt.Get(@"ScraperContactLbbCreditCard_TypeADAC"), @"Adac", null,
                            new String[] {
                            "4216", "423044", "4363", "438320", "4568", "516008", "526838", "5448", "5460"
                            });
      g_vCardInfos.AddCard(Txt.Get(@"ScraperContactLbbCreditCard_TypeLBB"), @"Visa", null,
                            new String[] {
                            "427719", "4282", "453243", "4544", "4555"
                            });                     // Neue LBB-Karte
      g_vCardInfos.AddCard(Txt.Get(@"ScraperContactLbbCreditCard_TypeAmazon"), @"Amazon", null,
                            new String[] {
                            "4344990", "4344991", "4344992", "4344993"
                            });
      g_vCardInfos.AddCard(Txt.Get(@"ScraperContactLbbCreditCard_TypeAirBerlin"), @"Airberlin", null,
                            new String[] {
                            "4451"
                            });
      g_vCardInfos.AddCard(Txt.Get(@"ScraperContactLbbCreditCard_TypeBerlinerSparkasse"), @"MasterCard", null,
                            new String[] {
                            "549957",       // Neue S-Mastercard
                            "549958"
                            });
    }

    public ScraperLbbCreditCard()
                                : base(NAME, g_vCardInfos)
    {
    }

    public override IScraperContact OnCreateScraperContact(SepaAccount aAcct)
    {
      return new ScraperContactLbbCreditCard();
    }
  }

  #endregion


  #region ScraperContactLbbCreditCard : ScraperContact

  /// <summary>
  /// LBB credit card scraper contact implementation.
  /// </summary>
  public class ScraperContactLbbCreditCard : ScraperContact
  {
    #region Contact Properties

    public override JsonObject Profile
    {
      get
      {
        JsonObject jaProfile = new JsonObject();
        jaProfile["UserIDLabel"] = (JsonValue)Txt.Get("ScraperContactLbbCreditCard_UserIDLabel");
        jaProfile["PasswordLabel"] = (JsonValue)Txt.Get("ScraperContactLbbCreditCard_PasswordLabel");
        return jaProfile;
      }
    }

    #endregion


    /// <summary>
    /// ProductName is always the TypeLBB text, whichever card group matched. The bank code literal
    /// equals ScraperLbbCreditCard.BANKCODE, so the two must be changed together.
    /// </summary>
    public ScraperContactLbbCreditCard()
            : base(ScraperLbbCreditCard.NAME,
                  ScraperAccountServiceTypes.CreditCard,
                  ScraperAuthentication.UserPassword,
                  ScraperCapabilities.ImplementsBalance |
                  ScraperCapabilities.ImplementsStatement |
                  ScraperCapabilities.ImplementsDocuments)
    {
      ProductName = Txt.Get("ScraperContactLbbCreditCard_TypeLBB");
      BankCode = @"10050000";
      LoginURL = ScraperLbbCreditCard.INTERNET;
    }

    #region Operations

    public override ScraperSession OnCreateSession()
    {
      // The session is returned without brand or alias settings.
      return new ScraperSessionLbbCreditCard();
    }

    #endregion
  }

  #endregion
}
