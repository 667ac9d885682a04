/*
 * Runs one First Data web session. OnLogin posts the user ID and password to the form found at
 * m_sLoginURL, and then either returns a SimpleTAN challenge, keeping the TAN form's action and
 * inputs for OnContinueLogin, or goes straight to _ScrapeAllCardData. That method reads the card
 * list into m_vCreditCardData, keyed by the card number as the page shows it, together with the
 * balance and the site's card ID. Balance and statement calls later find a card by turning the
 * account's 16-digit OtherId into the same masked text, so a successful login or OnLoad must come
 * first. OnSave and OnLoad carry the card map and the login URL between session instances.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Galvira.Interweb;
using Galvira.Json;
using Galvira.Sepa;

namespace Galvira.Scraper
{
  /// <summary>
  /// FirstData. User Session.
  /// </summary>
  public class ScraperSessionFirstData : ScraperSession
  {
    /// <summary>
    /// Holds the per-card data from the card list: the balance and the site's card ID, which the
    /// transaction search posts as cardID.
    /// </summary>
    private class CreditCardData
    {
      public SepaBalance Balance { get; set; }

      public string CardID;
    }

    /// <summary>
    /// Keys are card numbers as shown on the card list, for example "1234 56XX XXXX 5678". The map
    /// stays null until login or OnLoad fills it, so it must be set before any download.
    /// </summary>
    private IDictionary<string, CreditCardData> m_vCreditCardData;
    private string m_sLoginURL;
    /// <summary>
    /// This field and the next are set only when login reaches a TAN form. OnContinueLogin needs
    /// both, and it clears them after posting.
    /// </summary>
    private string m_sTanFormAction;
    private UrlQueryParams m_vTanFormParams;

    /// <summary>
    /// This property can only be written. ScraperContactFirstData sets it when it creates the
    /// session.
    /// </summary>
    internal string LoginURL
    {
      set
      {
        m_sLoginURL = value;
      }
    }

    /// <inheritdoc/>
    public override void OnLoad(JsonObject js)
    {
      // Both fields are reset first, so state from an earlier load never mixes with this one.
      m_vCreditCardData = null;
      m_sLoginURL = null;

      JsonArray jsCards = js["m_vCreditCardData"] as JsonArray;
      if (jsCards != null) {
        m_vCreditCardData = new Dictionary<string, CreditCardData>();
        foreach (JsonObject jsCard in jsCards) {
          string sCardNumber = (string)jsCard["Card"];

          CreditCardData aData = new CreditCardData();
          aData.Balance = ScraperJson.ConvertBalance((JsonObject)jsCard["Balance"]);
          aData.CardID = (string)jsCard["CardID"];

          // Dictionary.Add throws on a duplicate key, so the stored array must hold unique Card
          // values.
          m_vCreditCardData.Add(sCardNumber, aData);
        }
      }
      m_sLoginURL = js.GetIfNotEmpty("m_sLoginURL");
    }

    /// <inheritdoc/>
    public override void OnSave(JsonObject js)
    {
      // Nothing is written for an unset map, so a later OnLoad finds no array and leaves the map
      // null.
      if (m_vCreditCardData != null) {
        JsonArray jsCards = new JsonArray();
        foreach (string sCardNumber in m_vCreditCardData.Keys) {
          CreditCardData aData = m_vCreditCardData[sCardNumber];

          JsonObject jsCard = new JsonObject();
          jsCard["Card"] = sCardNumber;
          jsCard["Balance"] = ScraperJson.ConvertBalance(aData.Balance);
          jsCard["CardID"] = aData.CardID;
          jsCards.Add(jsCard);
        }

        js["m_vCreditCardData"] = jsCards;
      }
      js.SetIfNotEmpty("m_sLoginURL", m_sLoginURL);
    }

    /// <inheritdoc/>
    public override ScraperResult OnLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
    {
      vAccts = null;

      string sUserID = (string)jsCredential[CREDENTIAL_USERID];
      string sPassword = (string)jsCredential[CREDENTIAL_PASSWORD];

      if (string.IsNullOrEmpty(sUserID) || string.IsNullOrEmpty(sPassword)) {
        return ScraperResult.Failure;
      }

      // Each login starts a fresh map. _ScrapeAllCardData adds to it, and Add throws if the same
      // card appears twice.
      m_vCreditCardData = new Dictionary<string, CreditCardData>();

      string sLoginForm = HttpGet(m_sLoginURL);

      // The login page's form action becomes the post target for the credentials. Without it
      // nothing can be posted, so the call fails and returns the page.
      string sActionUrl = ScraperHelper.ScrapeFormAction(sLoginForm, "form", "name");
      if (sActionUrl == null) {
        return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionFirstData_LoginFormNotFound"), sLoginForm);
      }

      UrlQueryParams aParams = new UrlQueryParams();
      aParams.Add("loginUserID", sUserID);
      aParams.Add("LoginPassword", sPassword);
      string sPage = HttpPostQuery(sActionUrl, aParams);

      ScraperPage aPage = new ScraperPage(sPage);

      ScraperRange aR;
      // A td with class "bad" holds the site's error text. Only text longer than ten characters
      // counts as a failed login, so shorter or empty text is ignored.
      aR = aPage.ScrapeElementByClassname("td", "bad", ScraperElementPart.InnerHtml);
      string sError = aR.HtmlText;
      if (sError != null && sError.Length > 10) {
        // There is an error message
        return new ScraperResult(ScraperResultCode.LoginFailure, sError, sPage);
      }

      string sTanFormString;
      // A form on the page after login means a TAN is needed. The post target is then read from
      // script text that assigns document.form.action, not from the form tag, and every input is
      // kept so it can be posted again with the TAN.
      ScraperRange aTanForm = aPage.ScrapeForm(out sTanFormString, "form", "name");
      if (!aTanForm.IsNull) {

        m_sTanFormAction = aPage.ScrapeValue("document.form.action\\s*=\\s*\"([^\"]+)\"");

        m_vTanFormParams = new UrlQueryParams();
        aTanForm.AddAllInputs(m_vTanFormParams);

        // No challenge image is sent. The caller answers through OnContinueLogin.
        return new ScraperResult(ScraperResultChallengeType.SimpleTAN, Txt.Get("ScraperSessionFirstData_PromptTan"), (byte[])null);
      }
      return _ScrapeAllCardData();
    }

    /// <inheritdoc/>
    public override ScraperResult OnContinueLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
    {
      // This method is valid only right after OnLogin has returned the TAN challenge.
      if (m_sTanFormAction == null || m_vTanFormParams == null) {
        throw new InvalidOperationException();
      }

      vAccts = null;

      string sTan = ScraperUtil.Squeeze(jsCredential.GetIfNotEmpty(CREDENTIAL_CHALLENGERESPONSE));

      m_vTanFormParams.Set("mTan", sTan);

      string sSubmit = HttpPostQuery(m_sTanFormAction, m_vTanFormParams);

      // Because the fields are cleared here, a second OnContinueLogin without a new OnLogin
      // throws, even if this post failed.
      m_sTanFormAction = null;
      m_vTanFormParams = null;

      if (sSubmit == null) {
        return ScraperResult.Failure;
      }

      ScraperPage aSubmitPage = new ScraperPage(sSubmit);
      // The same check as at login applies: an error cell with more than ten characters of text
      // means the TAN was rejected.
      string sTanError = aSubmitPage.ScrapeElementByClassname("td", "bad", ScraperElementPart.InnerHtml).HtmlText;
      if (sTanError != null && sTanError.Length > 10) {
        return new ScraperResult(ScraperResultCode.LoginFailure, sTanError, sSubmit);
      }

      return _ScrapeAllCardData();
    }

    /// <inheritdoc/>
    public override ScraperResult OnDownloadBalances(out SepaBalance[] vaBalances, SepaAccount aAcct)
    {
      // _GetCreditCardNo throws, rather than returning a failure result, when the account is null
      // or its OtherId is not 16 digits.
      string sCreditCardNumber = _GetCreditCardNo(aAcct);
      CreditCardData aCreditCardData;
      ScraperResult aResult = _GetCreditcardData(sCreditCardNumber, out aCreditCardData);
      // A failed lookup leaves the card data null, so the failure result is returned with no
      // balances.
      if (aCreditCardData != null) {
        vaBalances = new SepaBalance [1];
        vaBalances [0] = aCreditCardData.Balance;

        return aResult;
      }
      else {
        vaBalances = null;
        return aResult;
      }
    }

    /// <inheritdoc/>
    public override ScraperResult OnDownloadStatement(out SepaStatement aStmt, SepaAccount aAcct, DateTime tFromDate)
    {
      string sCreditCardNumber = _GetCreditCardNo(aAcct);
      CreditCardData aCreditCardData;
      ScraperResult aResult = _GetCreditcardData(sCreditCardNumber, out aCreditCardData);
      if (!aResult.IsSuccess) {
        aStmt = null;
        return aResult;
      }

      // The transaction list page and the search page are fetched first, in that order, and their
      // content is dropped. Only the posted search result is parsed.
      string sPage;

      // Get start page
      sPage = HttpGet("/TRX-Alle");

      // Get TRX-Suche
      sPage = HttpGet("/TRX-Suche");

      DateTime tToDate = DateTime.Today;
      // DateTime.MinValue means no start date was given, so the search covers MaxStatementDays
      // back from today. For example, if MaxStatementDays were 90, the start would be today minus
      // 90 days.
      if (tFromDate == DateTime.MinValue) {
        tFromDate = tToDate.AddDays(-MaxStatementDays);
      }

      UrlQueryParams aParams = new UrlQueryParams();
      aParams.Add("searchMode", "Undefined");
      aParams.Add("dateType", "Entry");
      // Each date is sent in two forms: compact yyyyMMdd and a display form yyyy-MM-dd.
      aParams.Add("fromDate", tFromDate.ToString("yyyyMMdd"));
      aParams.Add("fromDateDisplay", tFromDate.ToString("yyyy-MM-dd"));
      aParams.Add("toDate", tToDate.ToString("yyyyMMdd"));
      aParams.Add("toDateDisplay", tToDate.ToString("yyyy-MM-dd"));
      aParams.Add("sort", "Date");
      aParams.Add("cardID", aCreditCardData.CardID);
      aParams.Add("AmountFrom", string.Empty);
      aParams.Add("AmountFromDisplay", string.Empty);
      aParams.Add("AmountTo", string.Empty);
      aParams.Add("AmountToDisplay", string.Empty);
      aParams.Add("descriptionText", string.Empty);
      // The search asks for up to 1000 rows in one response. No further pages are requested.
      aParams.Add("windowsize", 1000.ToString());

      sPage = HttpPostQuery("/TRX-Liste", aParams);

      if (sPage == null) {
        aStmt = null;
        return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionFirstData_SearchFailed"), (string)null);
      }

      // The statement carries the card balance read at login, not a balance from this page.
      aStmt = new SepaStatement("Rpt");
      aStmt.Account = aAcct;
      aStmt.Balances.Add(aCreditCardData.Balance);

      ScraperPage aPage = new ScraperPage(sPage);

      ScraperResult aDataResult = ScraperResult.Success;
      SepaStatementEntry aPreceedingEntry = null;

      // Scrape transactions
      int iIndex = 0;
      // At most 500 rows are read. Each pass starts searching at the end offset of the previous
      // row and looks for the next tr with this class string.
      for (int iCount = 0; iCount < 500; iCount++) {

        ScraperRange aTR = aPage.SubRange(iIndex);
        aTR = aTR.ScrapeElementByClassname("tr", "dataE dataO", ScraperElementPart.InnerHtml);
        if (aTR.IsNull) {
          break;
        }

        // The entry just built is passed back on the next pass, so a row with empty date cells
        // reuses the previous row's dates. A bad row stops the loop and its failure is returned,
        // while the entries added so far stay in aStmt.
        aDataResult = _ScrapeEntry(out aPreceedingEntry, aPreceedingEntry, aTR.HtmlRange);
        if (!aDataResult.IsSuccess) {
          break;
        }

        aStmt.Entries.InsertEntry(aPreceedingEntry, true);

        iIndex = aTR.EndOffset;
      }

      return aDataResult;
    }

    /// <inheritdoc/>
    public override ScraperResult OnDownloadDocumentList(out JsonArray jsDocList, SepaAccount aAcct, DateTime tFromDate)
    {
      string sCreditCardNumber = _GetCreditCardNo(aAcct);
      jsDocList = new JsonArray();

      // <form name="form" method="post" action="/Statements-Alle">
      string sPage = HttpGet("/Statements-Alle");

      // Statement rows come from the fourth tr of the work table, inside its first nested table.
      ScraperPage aPage = new ScraperPage(sPage);
      // <table class="work" width="712" cellspacing="0" cellpadding="0" border="0">
      ScraperRange tblWork = aPage.ScrapeElement("table", "class", "work", ScraperElementPart.InnerHtml);
      // <table width="700" cellspacing="0" cellpadding="2" border="0">
      // table3 is buried with loads of ugly presentational crap
      ScraperRange[] atblTables = tblWork.ScrapeAllElements("tr", null, null, Int32.MaxValue)[3].
                                          ScrapeElement("table", ScraperElementPart.InnerHtml).
                                          ScrapeAllElements("tr", null, null, int.MaxValue);

      // The onclick text calls selectRow2 with five arguments. The fourth, quoted, is the document
      // ID. The fifth, quoted, goes into sCardID, whose first eight characters are parsed as year
      // (0 to 3), month (4 to 5) and day (6 to 7).
      Regex regexOnClickRow = new Regex(@"selectRow2\([^,]+,[^,]+,[^,]+,\s*\'([^\']+)\'\s*,\s*\'([^\']+)\'\s*" + @"\)");

      foreach (ScraperRange aRow in atblTables) {
        string sOnClick = aRow.ScrapeAttribute("input", "onclick");
        if (!string.IsNullOrEmpty(sOnClick)) {
          Match aRowOnClick = regexOnClickRow.Match(sOnClick);
          if (aRowOnClick.Success) {
            string sDocID = aRowOnClick.Groups[1].Value;
            string sCardID = aRowOnClick.Groups[2].Value;

            DateTime dtDate = new DateTime(int.Parse(sCardID.Substring(0, 4)),
                                           int.Parse(sCardID.Substring(4, 2)),
                                           int.Parse(sCardID.Substring(6, 2)));
            // Statements dated before tFromDate are skipped. A start of DateTime.MinValue keeps
            // all of them.
            if (dtDate >= tFromDate) {
              ScraperRange[] acols = aRow.ScrapeAllElements("td", null, null, Int32.MaxValue);
              // Rows with fewer than 11 cells are skipped. Cell 3 holds the masked card number,
              // which is compared with the account's number using X as the mask character. Cell 10
              // holds an image whose alt text "Erledigt" marks the statement as acknowledged.
              if (acols.Length >= 11) {
                string sCaption = ScraperUtil.Squeeze(acols[3].HtmlText);
                if (ScraperUtil.IsMaskedCreditCardNo(sCreditCardNumber, sCaption, 'X')) {
                  string sAck = acols[10].ScrapeAttribute("img", "alt");
                  bool bAcknowledged = sAck == "Erledigt";

                  // OnDownloadDocument reads CreDt and ElctrncStmtId back from this object to
                  // build the download address.
                  JsonObject jsDoc = new JsonObject();
                  jsDoc["FileTp"] = "SPDF";
                  jsDoc["CreDt"] = JsonDate.ToDateString(dtDate);
                  jsDoc["FileTtl"] = Txt.Get("ScraperSessionFirstData_FileTitle");
                  jsDoc["ElctrncStmtId"] = sDocID;
                  jsDoc["Ackd"] = bAcknowledged;
                  jsDocList.Add(jsDoc);
                }
              }
            }
          }
        }
      }

      // An empty list still returns success; only a trace line records it.
      if (jsDocList.Count == 0) {
        TraceLine(System.Diagnostics.TraceLevel.Info, "No Statements found!");
      }

      return ScraperResult.Success;
    }

    /// <inheritdoc/>
    public override ScraperResult OnDownloadDocument(out byte[] vbPDF, SepaAccount aAcct, JsonObject jsDoc)
    {
      DateTime dtDate = JsonDate.Parse(jsDoc.GetIfNotEmpty("CreDt"));
      string sDocID = jsDoc.GetIfNotEmpty("ElctrncStmtId");
      // Both values from the list entry are needed. If either is missing, the call fails without
      // sending a request.
      if (dtDate == DateTime.MinValue || string.IsNullOrEmpty(sDocID)) {
        vbPDF = null;
        return ScraperResult.Failure;
      }

      // The creation date goes in as yyyyMMdd in the path, and the document ID goes in as the
      // buTrxID query value.
      string sUrl = "/Statements-Details-" + dtDate.ToString("yyyyMMdd") + "?buTrxID=" + sDocID;

      vbPDF = HttpGetRaw(sUrl);

      return ScraperResult.Success;
    }

    /// <inheritdoc/>
    public override void OnLogout()
    {
      // The logout response is fetched and not examined.
      string sData = HttpGet("/Welcome?sessionAction=logout");
    }

    /// <summary>
    /// Reads the card list page. It finds the header row that starts at the "Karte" header cell and
    /// checks that row for "Verfügung" and "Verfügbar" to shift the column indexes. It then parses
    /// each following tr, up to &lt;/table&gt;, into a balance and a card ID. A row missing the
    /// card number, currency, amount, date or card ID fails the whole call, and parse errors become
    /// an exception result.
    /// </summary>
    private ScraperResult _ScrapeAllCardData()
    {
      string sPage = HttpGet("/Karten-Liste");
      string sPageCopy = sPage;

      // The header cell must be present. If it is missing, IndexOf returns -1 and the next IndexOf
      // throws ArgumentOutOfRangeException.
      int iThToken = sPageCopy.IndexOf("<th nowrap>Karte</th>");
      int iThToken2 = sPageCopy.IndexOf("</tr>", iThToken);

      string sTable = sPageCopy.Substring(iThToken, iThToken2 - iThToken);
      // sTable begins with "<th", so a match can never be at position 0, and > 0 detects any
      // occurrence.
      bool bHasVerfuegung = sTable.IndexOf("Verfügung") > 0;
      bool bHasVerfuegbar = sTable.IndexOf("Verfügbar") > 0;

      // Skipping the 5 characters of "</tr>" means the first tr found below is a data row.
      sPageCopy = sPageCopy.Substring(iThToken2 + 5);

      int iEndOfTable = sPageCopy.IndexOf("</table>");
      sPageCopy = sPageCopy.Substring(0, iEndOfTable);

      // In the base layout the card number is at cell 1, currency at 3, amount at 4 and balance
      // date at 9. With "Verfügung" present, currency, amount and date move three cells right (6,
      // 7, 12) and the credit line is read from cell 4. "Verfügbar" moves only the date three
      // more, so with both present the date is at 15.
      int idxNo = 3;
      int idxBal = 9;

      if (bHasVerfuegung) {
        idxNo += 3;
        idxBal += 3;
      }

      if (bHasVerfuegbar) {
        idxBal += 3;
      }

      // At most 99 card rows are read. The loop ends at the first position that has no tr.
      for (int iPos = 0; iPos < 99; iPos++) {

        string sTR = ScraperHelper.ScrapeElementByPosition(sPageCopy, "tr", iPos, false);
        if (sTR == null) {
          break;
        }

        string sCardNumber = _TrimCrap(ScraperHelper.ScrapeElementByPosition(sTR, "td", 1, false));
        string sCurrency = _TrimCrap(ScraperHelper.ScrapeElementByPosition(sTR, "td", idxNo, false));
        string sAmount = _TrimCrap(ScraperHelper.ScrapeElementByPosition(sTR, "td", idxNo + 1, false));
        string sDate = _TrimCrap(ScraperHelper.ScrapeElementByPosition(sTR, "td", idxBal, false));

        string sCreditLine = null;
        if (bHasVerfuegung) {
          sCreditLine = _TrimCrap(ScraperHelper.ScrapeElementByPosition(sTR, "td", 4, false));
        }

        string sCardID = null;
        // The card ID comes from an HTML comment in the row of the form IssuersOwnerCardID=value,
        // matched case-insensitively.
        Regex reID = new Regex(@"<!--\s*IssuersOwnerCardID\s*=\s*(\S+)", RegexOptions.IgnoreCase);
        Match aMatch = reID.Match(sTR);
        if (aMatch.Success) {
          sCardID = _TrimCrap(aMatch.Groups[1].Value);
        }

        if (string.IsNullOrEmpty(sCardNumber) || string.IsNullOrEmpty(sCurrency) || string.IsNullOrEmpty(sAmount)
           || string.IsNullOrEmpty(sDate) || string.IsNullOrEmpty(sCardID)) {
          return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionFirstData_BadCardDataTable"), sPage);
        }

        try {
          decimal lAmount = ScraperUtil.ParseValue(sAmount, ScraperDecimalFormat.German);
          DateTime dtBalanceDate = ScraperUtil.ParseDate(sDate, "DMY");

          // The amount is negated, so a positive figure on the page becomes a negative balance.
          // For example, "150,00" becomes -150.00, stored as an interim available balance.
          SepaBalance aBalance = new SepaBalance(-lAmount, sCurrency, dtBalanceDate, SepaBalanceType.InterimAvailable);

          if (!string.IsNullOrEmpty(sCreditLine)) {
            aBalance.CreditLineAmount.Amount = ScraperUtil.ParseValue(sCreditLine, ScraperDecimalFormat.German);
            aBalance.CreditLineAmount.Currency = sCurrency;
          }

          CreditCardData aCreditCardData = new CreditCardData();
          aCreditCardData.Balance = aBalance;
          aCreditCardData.CardID = sCardID;

          // The key is the card number as shown on the page. _GetCreditcardData later finds the
          // card by rebuilding that text from the account's number.
          m_vCreditCardData.Add(sCardNumber, aCreditCardData);

          // The shown number is passed through Squeeze, has each X replaced by *, and is reported
          // through AddCardDetails.
          string sMaskedCardNumber = ScraperUtil.Squeeze(sCardNumber).Replace("X", "*");
          AddCardDetails(null, sMaskedCardNumber);
        }
        catch (Exception ex) {
          return new ScraperResult(ex);
        }
      }
      return ScraperResult.Success;
    }

    /// <summary>
    /// Turns a 16-digit number into the masked text and looks it up. A wrong length or an unknown
    /// card gives a failure result and leaves aCreditCardData null.
    /// </summary>
    private ScraperResult _GetCreditcardData(string sCreditCardNumber, out CreditCardData aCreditCardData)
    {
      aCreditCardData = null;

      string sMaskedCardNumber = _MaskedCreditCardNumber(sCreditCardNumber);
      if (sMaskedCardNumber == null) {
        return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionFirstData_BadCreditCardNumber"), (string)null);
      }

      if (!m_vCreditCardData.TryGetValue(sMaskedCardNumber, out aCreditCardData)) {
        return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Format("ScraperSessionFirstData_ErrorCardNotFound", sMaskedCardNumber), (string)null);
      }

      return ScraperResult.Success;
    }

    /// <summary>
    /// Builds one statement entry from a transaction row. Cell 1 gives the transaction date, 3 the
    /// booking date, 7 the description, 9 and 11 the original currency and amount, and 15 and 17
    /// the booked currency and amount. Empty date cells fall back to the preceding entry's dates;
    /// with no preceding entry, the row fails.
    /// </summary>
    private ScraperResult _ScrapeEntry(out SepaStatementEntry aEntry, SepaStatementEntry aPreceedingEntry, string sTR)
    {
      aEntry = null;

      string sBookedDate = _TrimCrap(ScraperHelper.ScrapeElementByPosition(sTR, "td", 3, false));
      string sValueDate = _TrimCrap(ScraperHelper.ScrapeElementByPosition(sTR, "td", 1, false));
      string sDescription = _TrimCrap(ScraperHelper.ScrapeElementByPosition(sTR, "td", 7, false));
      string sAmountWithoutFee = _TrimCrap(ScraperHelper.ScrapeElementByPosition(sTR, "td", 11, false));
      string sCurWithoutFee = _TrimCrap(ScraperHelper.ScrapeElementByPosition(sTR, "td", 9, false));
      string sAmountCurrency = _TrimCrap(ScraperHelper.ScrapeElementByPosition(sTR, "td", 15, false));
      string sAmount = _TrimCrap(ScraperHelper.ScrapeElementByPosition(sTR, "td", 17, false));

      // The booked amount is required. ParseValue below can still throw on bad text, and that
      // exception is not caught here.
      if (string.IsNullOrEmpty(sAmount)) {
        return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionFirstData_BadEntryDataTable"), sTR);
      }

      decimal lAmount = ScraperUtil.ParseValue(sAmount, ScraperDecimalFormat.German);

      DateTime dtBooking = DateTime.MinValue;
      DateTime dtTransaction = DateTime.MinValue;

      if (!string.IsNullOrEmpty(sValueDate)) {
        dtTransaction = ScraperUtil.ParseDate(sValueDate, "DMY");
      }
      else if (aPreceedingEntry != null) {
        dtTransaction = aPreceedingEntry.TransactionDetails[0].TransactionDateTime;
      }

      if (!string.IsNullOrEmpty(sBookedDate)) {
        dtBooking = ScraperUtil.ParseDate(sBookedDate, "DMY");
      }
      else if (aPreceedingEntry != null) {
        dtBooking = aPreceedingEntry.BookingDate;
      }

      if (dtTransaction == DateTime.MinValue || dtBooking == DateTime.MinValue) {
        return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionFirstData_BadEntryDataTable"), sTR);
      }

      SepaTransactionDetails aDetails = new SepaTransactionDetails();
      aEntry = SepaStatementEntry.CreateEntry(); aEntry.TransactionDetails.Add(aDetails);

      // The sign is flipped, as with the card balance.
      aEntry.Amount.SetValue(-lAmount);
      aEntry.Amount.Currency = sAmountCurrency;

      aEntry.BookingDate = dtBooking;

      aDetails.TransactionDateTime = dtTransaction;
      // The description is cut to at most 140 characters.
      aDetails.RemittanceInformation = ScraperUtil.Trim(sDescription, 140);

      // The original amount is set only when both its currency cell and its amount cell have
      // values, and it is stored as an absolute value.
      if (!string.IsNullOrEmpty(sAmountWithoutFee) && !string.IsNullOrEmpty(sCurWithoutFee)) {
        decimal lAmountWithOutFee = ScraperUtil.ParseValue(sAmountWithoutFee, ScraperDecimalFormat.German);
        aDetails.InstructedAmount.Amount = Math.Abs(lAmountWithOutFee);

        aDetails.InstructedAmount.Currency = sCurWithoutFee;
      }

      return ScraperResult.Success;
    }

    /// <summary>
    /// For example, "1234567812345678" becomes "1234 56XX XXXX 5678": the first four digits, the
    /// next two, eight masked places, then the last four. Any other length returns null.
    /// </summary>
    private static string _MaskedCreditCardNumber(string sCreditCardNumber)
    {
      if (sCreditCardNumber == null || sCreditCardNumber.Length != 16) {
        return null;
      }
      return sCreditCardNumber.Substring(0, 4) + " "
            + sCreditCardNumber.Substring(4, 2) + "XX XXXX "
            + sCreditCardNumber.Substring(12, 4);
    }

    /// <summary>
    /// Trims the cell text with no length limit.
    /// </summary>
    private static string _TrimCrap(string sContent)
    {
      sContent = ScraperUtil.Trim(sContent, Int32.MaxValue);
      // An empty cell shown as "&nbsp" is treated as no value.
      if (sContent == "&nbsp") {
        sContent = null;
      }
      return sContent;
    }

    /// <summary>
    /// The card number comes from the account's OtherId and must be exactly 16 numeric characters.
    /// Otherwise an exception is thrown instead of a failure result.
    /// </summary>
    private static string _GetCreditCardNo(SepaAccount aAcct)
    {
      if (aAcct == null) {
        throw new ArgumentNullException();
      }

      string sNo = aAcct.OtherId;
      if (string.IsNullOrEmpty(sNo) || sNo.Length != 16 || !SepaUtil.IsNumeric(sNo)) {
        throw new ArgumentException();
      }
      return sNo;
    }
  }
}
