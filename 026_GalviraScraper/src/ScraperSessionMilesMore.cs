/*
 * Drives a Miles & More credit card web session by scraping its HTML pages. OnLogin posts the
 * login form, records each card found on the resulting page and keeps that page as the home page.
 * OnDownloadBalances, _NavigateToAcct and OnLogout all read the home page, so a successful login
 * must come before any of them. The statement, document-list and document calls each first go
 * through _NavigateToAcct, which finds the card's section on the home page and loads that card's
 * transaction page. Statements come as a CSV download converted by ScraperCsvMilesMore, documents
 * as PDF bytes found through the mailbox table. The three cached pages are saved to and restored
 * from JSON as Base64 text, so the session can be persisted between calls.
 */
using System;
using System.Text;

using Galvira.Json;
using Galvira.Sepa;
using Galvira.Interweb;

namespace Galvira.Scraper
{
    //
    // Our object model's representation of a Miles & More login session.
    //
    public class ScraperSessionMilesMore : ScraperSession
    {
        //
        // Session state
        //
        private string m_sLastHtmlPage;     // last retrieved page
        /// <summary>
        /// Set only by _NavigateToAcct; OnDownloadStatement reads the transaction search form from
        /// it.
        /// </summary>
        private string m_sAcctHtmlPage;     // card statement page for current card
        /// <summary>
        /// The page reached after a successful login; it is the source for card lookup, balances
        /// and the logout link, and logout clears it.
        /// </summary>
        private string m_sHomeHtmlPage;     // home page

        //
        // Restore session state when object is deserialized.
        //
        #region -- Serialization
        public override void OnLoad(JsonObject js)
        {
            // Fields are reset first so that a key missing from the JSON leaves null rather than a
            // value from earlier use of this object.
            m_sLastHtmlPage = null;
            m_sAcctHtmlPage = null;
            m_sHomeHtmlPage = null;

            if (js.HasOwnProperty("m_sLastHtmlPage"))
            {
                // Each page is stored as Base64 of its UTF-8 bytes, so this decoding reverses
                // OnSave exactly; a malformed value makes Convert.FromBase64String throw
                // FormatException.
                m_sLastHtmlPage = Encoding.UTF8.GetString(Convert.FromBase64String(js["m_sLastHtmlPage"]));
            }
            if (js.HasOwnProperty("m_sAcctHtmlPage"))
            {
                m_sAcctHtmlPage = Encoding.UTF8.GetString(Convert.FromBase64String(js["m_sAcctHtmlPage"]));
            }
            if (js.HasOwnProperty("m_sHomeHtmlPage"))
            {
                m_sHomeHtmlPage = Encoding.UTF8.GetString(Convert.FromBase64String(js["m_sHomeHtmlPage"]));
            }
        }

        //
        // Serialize this object.
        //
        public override void OnSave(JsonObject js)
        {
            // Null pages are left out instead of written, and OnLoad reads a missing key back as
            // null.
            if (m_sLastHtmlPage != null)
            {
                // Base64 keeps the HTML, with its quotes, umlauts and line breaks, as a plain
                // ASCII JSON string.
                js["m_sLastHtmlPage"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(m_sLastHtmlPage));
            }
            if (m_sAcctHtmlPage != null)
            {
                js["m_sAcctHtmlPage"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(m_sAcctHtmlPage));
            }
            if (m_sHomeHtmlPage != null)
            {
                js["m_sHomeHtmlPage"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(m_sHomeHtmlPage));
            }
        }
        #endregion

        #region -- Events
        public override ScraperResult OnLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
        {
            // The home page is cleared first, so a failed login leaves no page for later calls or
            // logout to use.
            m_sLastHtmlPage = null;
            m_sHomeHtmlPage = null;
            vAccts = null;

            string sUserId = jsCredential[CREDENTIAL_USERID];
            string sPassword = jsCredential[CREDENTIAL_PASSWORD];
            // A missing or empty user ID or password fails before any request is sent.
            if (string.IsNullOrEmpty(sUserId) || string.IsNullOrEmpty(sPassword))
                return ScraperResult.Failure;

            // fetch the financial status page and its login form URL
            m_sLastHtmlPage = HttpGet("https://www.miles-and-more.kartenabrechnung.de/mam/Home/content/FinancialStatus.xhtml");
            string sUrl;
            // Looks for the form whose name is "login". Its scraped parameters are posted back
            // together with the credentials, and an empty URL means the form was not on the page.
            var htmlParams = ScraperHelper.ScrapeFormParams(out sUrl, m_sLastHtmlPage, "login", "name");
            if (string.IsNullOrEmpty(sUrl))
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionMilesMore_ErrorLoginFormNotFound"),
                    m_sLastHtmlPage);

            // start a login session
            htmlParams.Set("j_username", sUserId);
            htmlParams.Set("j_password", sPassword);
            htmlParams.Set("$event", "login");
            m_sLastHtmlPage = HttpPostQuery(sUrl, htmlParams);
            {
                string sError;
                var htmlRange = new ScraperRange(m_sLastHtmlPage);
                var htmlRange2 = htmlRange.ScrapeElement("h3", ScraperElementPart.InnerHtml);
                // The response is checked for two error signs: an h3 whose inner HTML is exactly
                // "Zugang gesperrt", or a non-empty span with class aspect-error. Either one is
                // returned as a LoginFailure carrying that text.
                if (htmlRange2.HtmlText == "Zugang gesperrt")
                {
                    sError = htmlRange2.HtmlText;
                    return new ScraperResult(ScraperResultCode.LoginFailure, sError, m_sLastHtmlPage);
                }
                htmlRange2 = htmlRange.ScrapeElementByClassname("span", "aspect-error", ScraperElementPart.InnerHtml);
                if (!htmlRange2.IsNull)
                {
                    sError = htmlRange2.HtmlText;
                    if (!string.IsNullOrEmpty(sError))
                        return new ScraperResult(ScraperResultCode.LoginFailure, sError, m_sLastHtmlPage);
                }
            }

            // find the "Umsätze anzeigen" link
            sUrl = ScraperHelper.ScrapeLink(m_sLastHtmlPage, "Umsätze anzeigen", "title");
            // A link titled "Umsätze anzeigen" is taken as the sign of a logged-in page; without
            // it the result is a ScraperFailure with no message.
            if (string.IsNullOrEmpty(sUrl))
                return new ScraperResult(ScraperResultCode.ScraperFailure, null,
                    m_sLastHtmlPage);

            // extract the user name
            var htmlPage = new ScraperPage(m_sLastHtmlPage);
            {
                // Each step narrows the previous range: the header-wrapper div, then the
                // lastLoginHint div, then its first span. If the chain finds nothing, UserName is
                // left unchanged.
                var htmlRange = htmlPage.ScrapeElement("div", "id", "header-wrapper", ScraperElementPart.InnerHtml);
                htmlRange = htmlRange.ScrapeElementByClassname("div", "lastLoginHint", ScraperElementPart.InnerHtml);
                htmlRange = htmlRange.ScrapeElement("span", ScraperElementPart.InnerHtml);
                if (!htmlRange.IsNull)
                {
                    this.UserName = htmlRange.HtmlText;
                }
            }

            // find all finStatHead divs, get their data-abx-card attrs, store as our card no's
            var vhtmlRanges = htmlPage.ScrapeAllElements("div", "class", "finStatHead", 100, ScraperElementPart.TagOnly);
            // At most 100 finStatHead divs are read as tags only. Each non-empty data-abx-card
            // value goes to AddCardDetails, and divs without that attribute are skipped.
            foreach (var htmlRange in vhtmlRanges)
            {
                var sProductInfo = htmlRange.ScrapeAttribute("div", "data-abx-card");

                if (!string.IsNullOrEmpty(sProductInfo))
                {
                    AddCardDetails(null, sProductInfo);
                }
            }

            // save the home page
            m_sHomeHtmlPage = m_sLastHtmlPage;

            // This point is reached only after every check above has passed, so only a complete
            // login stores the home page.
            return ScraperResult.Success;
        }

        public override ScraperResult OnDownloadBalances(out SepaBalance[] vaBalances, SepaAccount aAcct)
        {
            vaBalances = null;

            // get the card no
            string sCardNo = aAcct.OtherId;         // e.g. 12345xxxxxxx9999 Platinum
            string sCurrency = aAcct.Currency;      // e.g. EUR

            // scrape the balances
            if (string.IsNullOrEmpty(sCardNo))
                throw new ArgumentException();
            // The card is located by " / *" plus the last four characters of OtherId, so an
            // OtherId ending in 9999 gives " / *9999". The first occurrence on the home page is
            // used, and the range below starts there, so elements are taken from that card's
            // section onward. OtherId must be at least four characters long for Substring.
            string sCardMatch = " / *" + sCardNo.Substring(sCardNo.Length - 4);
            int iCardPos = m_sHomeHtmlPage.IndexOf(sCardMatch);
            if (iCardPos < 0)
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Format("ScraperSessionMilesMore_CardNotFound", sCardMatch),
                    m_sHomeHtmlPage);
            var htmlRange = new ScraperRange(m_sHomeHtmlPage, iCardPos);

            // find payment target
            string sPaymentTarget = htmlRange.ScrapeElementByClassname("h3", "creditCard", ScraperElementPart.InnerHtml).HtmlText;
            if (string.IsNullOrEmpty(sPaymentTarget))
                return new ScraperResult(ScraperResultCode.ScraperFailure, null,
                    m_sHomeHtmlPage);
            // The creditCard h3 text is split on spaces. The first token is parsed as the open
            // amount and the second replaces the account's currency, so "250,00 EUR" yields 250,00
            // in EUR; the text must therefore contain at least two tokens.
            var as1 = sPaymentTarget.Split(' ');
            decimal mOpenDebit = ScraperUtil.ParseValue(as1[0], false);
            sCurrency = as1[1];

            // find available credit
            sCardMatch = "Aktuell verfügbar:\\s*([0-9.,]+)";
            // The pattern's group captures digits, dots and commas after "Aktuell verfügbar:". If
            // nothing matches, mAvailable is 0.
            string sAvailable = htmlRange.ScrapeValue(sCardMatch);
            decimal mAvailable = string.IsNullOrEmpty(sAvailable) ? 0 : ScraperUtil.ParseValue(sAvailable, false);

            // find the date of the statement
            sCardMatch = "Saldo vom: ";
            // The search runs over the range text from the card's marker onward, so the first
            // "Saldo vom: " after that card is used.
            iCardPos = htmlRange.ToString().IndexOf(sCardMatch);
            if (iCardPos < 0)
                return new ScraperResult(ScraperResultCode.ScraperFailure, null,
                    m_sHomeHtmlPage);
            // Exactly ten characters after the marker are parsed as dd.MM.yyyy; ParseExact throws
            // FormatException if they don't fit that format.
            var dtDate = DateTime.ParseExact(htmlRange.ToString().Substring(iCardPos + sCardMatch.Length, 10), "dd.MM.yyyy", null);

            // store the balance
            vaBalances = new SepaBalance[1];
            // A single UnbilledTotal balance is returned, dated with the statement date and using
            // the currency taken from the payment target text.
            vaBalances[0] = new SepaBalance(mOpenDebit, sCurrency, dtDate, SepaBalanceType.UnbilledTotal);
            if (!string.IsNullOrEmpty(sAvailable))
            {
                // The credit line is stored as available credit plus open debit. For example,
                // with 1.500,00 available and 250,00 open, the credit line is 1.750,00. When no
                // "Aktuell verfügbar" value is found, this step is skipped, so no zero-based
                // credit line is ever written.
                vaBalances[0].CreditLineAmount.Amount = mAvailable + mOpenDebit;
                vaBalances[0].CreditLineAmount.Currency = sCurrency;
            }
            return ScraperResult.Success;
        }

        public override ScraperResult OnDownloadStatement(out SepaStatement aStmt, SepaAccount aAcct, DateTime tFromDate)
        {
            ScraperResult sr;

            // get the card no
            string sCardNo = aAcct.OtherId; // e.g. 12345xxxxxxx9999 Platinum
            if (string.IsNullOrEmpty(sCardNo))
                throw new ArgumentException();

            // navigate to account page
            sr = _NavigateToAcct(sCardNo);
            // _NavigateToAcct loads m_sAcctHtmlPage, which the search form lookup below needs; if
            // it fails, its result is passed through unchanged.
            if (!sr.IsSuccess)
            {
                aStmt = null;
                return sr;
            }

            // find the search form URL
            string sUrl;
            var htmlParams = ScraperHelper.ScrapeFormParams(out sUrl, m_sAcctHtmlPage, "transactionSearchForm", "name");
            if (string.IsNullOrEmpty(sUrl))
            {
                aStmt = null;
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionMilesMore_ErrorTransactionSearchFormNotFound"),
                    m_sAcctHtmlPage);
            }

            // search open transactions
            var dt1 = DateTime.Today.AddDays(-MaxStatementDays);
            // The search starts at the later of tFromDate and today minus MaxStatementDays. With
            // MaxStatementDays of 90 and a tFromDate 200 days ago, the search starts 90 days ago;
            // a tFromDate 10 days ago is used as is. Both dates are sent as dd.MM.yyyy.
            if (tFromDate > dt1)
            {
                dt1 = tFromDate;
            }
            htmlParams.Set("postingDate", dt1.ToString("dd.MM.yyyy"));
            htmlParams.Set("toPostingDate", DateTime.Today.ToString("dd.MM.yyyy"));
            m_sLastHtmlPage = HttpPostQuery(sUrl, htmlParams);

            // find the CSV download link
            sUrl = ScraperHelper.ScrapeLink(m_sLastHtmlPage, "csvExport", "data-abx-jsevent");
            if (string.IsNullOrEmpty(sUrl))
            {
                // if it's missing and everything is in order, there's no data
                if (!string.IsNullOrEmpty(ScraperHelper.ScrapeValue(m_sLastHtmlPage, @"(.*keine Umsätze vorhanden\.)")))
                {
                    // A page saying "keine Umsätze vorhanden." counts as an empty result: the call
                    // succeeds and the caller receives a null statement.
                    aStmt = null;
                    return ScraperResult.Success;
                }
                aStmt = null;
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionMilesMore_ErrorCsvExportNotFound"),
                    m_sLastHtmlPage);
            }

            // download the CSV
            var vb = HttpGetRaw(sUrl);

            // convert the CSV file
            var scrapercsvmm = new ScraperCsvMilesMore();
            // The CSV bytes are converted as a whole, from offset 0 to their full length. The
            // account is attached only when conversion succeeds and produces a statement.
            sr = scrapercsvmm.Convert(out aStmt, vb, 0, vb.Length);
            if (sr.IsSuccess && (aStmt != null))
            {
                aStmt.Account = aAcct;
            }
            return sr;
        }

        public override ScraperResult OnDownloadDocumentList(out JsonArray jsDocList, SepaAccount aAcct, DateTime tFromDate)
        {
            jsDocList = null;
            ScraperResult sr;

            // get the card no
            string sCardNo = aAcct.OtherId; // e.g. 12345xxxxxxx9999 Platinum
            if (string.IsNullOrEmpty(sCardNo))
                throw new ArgumentException();

            // navigate to account page
            sr = _NavigateToAcct(sCardNo);
            if (!sr.IsSuccess)
            {
                return sr;
            }

            // find the mailbox URL
            string sUrl = ScraperHelper.ScrapeLink(m_sLastHtmlPage, "mailboxCreditCard", "data-abx-jsevent");
            // The mailbox link is read from m_sLastHtmlPage, which at this point is the card's
            // transaction page just loaded by _NavigateToAcct.
            if (string.IsNullOrEmpty(sUrl))
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionMilesMore_ErrorMailboxNotFound"),
                    m_sLastHtmlPage);

            // get the mailbox page
            m_sLastHtmlPage = HttpGet(sUrl);

            // parse the table of documents
            jsDocList = new JsonArray();
            // The documents table is the one whose data-abx-widget attribute is "table". A missing
            // table body gives an empty list, returned as success.
            string sTable = ScraperHelper.ScrapeElement(m_sLastHtmlPage, "table", "data-abx-widget", "table");
            string sTableBody = ScraperHelper.ScrapeElement(sTable, "tbody");
            if (string.IsNullOrEmpty(sTableBody))
            {
                return ScraperResult.Success;
            }
            int iBodySafetyCount = 0;
            // Rows are read by position 0 through 12, so at most 13 rows are scanned, stopping
            // early at the first missing row.
            for (; iBodySafetyCount <= 12; iBodySafetyCount++)
            {
                var sRows = ScraperHelper.ScrapeElementByPosition(sTableBody, "tr", iBodySafetyCount);
                if (sRows == null) break;

                // each row
                string sDate = ScraperUtil.Trim(ScraperHelper.ScrapeElementByPosition(sRows, "td", 2));
                string sTitle = ScraperUtil.Trim(ScraperHelper.ScrapeElementByPosition(sRows, "td", 1));
                sUrl = ScraperHelper.ScrapeLink(sRows, "downloadMessage", "data-abx-jsevent");
                // A row is listed only if it has a downloadMessage link. Its title is stripped of
                // tags and trimmed, and falls back to a localized default when empty.
                if (sUrl != null)
                {
                    if (sTitle != null)
                    {
                        sTitle = ScraperHtmlUtil.StripHtmlTags(sTitle).Trim();
                    }
                    if (string.IsNullOrEmpty(sTitle))
                    {
                        sTitle = Txt.Get("ScraperSessionMilesMore_FileTitle");
                    }

                    // Each entry holds type SPDF, the creation date parsed day-month-year from the
                    // second cell, and the title. The download URL is not stored, so
                    // OnDownloadDocument later finds the row again by its date.
                    var jsDoc = new JsonObject();
                    jsDoc["FileTp"] = "SPDF";
                    jsDoc["CreDt"] = JsonDate.ToDateString(ScraperUtil.ParseDate(sDate, "DMY"));
                    jsDoc["FileTtl"] = sTitle;
                    jsDocList.Add(jsDoc);
                }
            } // each row

            return ScraperResult.Success;
        }

        public override ScraperResult OnDownloadDocument(out byte[] vbPDF, SepaAccount aAcct, JsonObject jsDoc)
        {
            vbPDF = null;
            ScraperResult sr;

            // get the card no
            string sCardNo = aAcct.OtherId; // e.g. 12345xxxxxxx9999 Platinum
            if (string.IsNullOrEmpty(sCardNo))
                throw new ArgumentException();

            // navigate to account page
            sr = _NavigateToAcct(sCardNo);
            if (!sr.IsSuccess)
            {
                return sr;
            }

            // find the mailbox URL
            string sUrl = ScraperHelper.ScrapeLink(m_sLastHtmlPage, "mailboxCreditCard", "data-abx-jsevent");
            if (string.IsNullOrEmpty(sUrl))
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionMilesMore_ErrorMailboxNotFound"),
                    m_sLastHtmlPage);

            // get the mailbox page
            m_sLastHtmlPage = HttpGet(sUrl);

            // find the document by date
            var desiredDate = JsonDate.Parse(jsDoc["CreDt"]);
            // The document is identified only by its CreDt date, so the first of the scanned rows
            // with that date is chosen. If that row has no downloadMessage link, sUrl stays null
            // and the call fails as not found.
            sUrl = null;
            string sTable = ScraperHelper.ScrapeElement(m_sLastHtmlPage, "table", "data-abx-widget", "table");
            string sTableBody = ScraperHelper.ScrapeElement(sTable, "tbody");
            // Here an empty table body is a failure, whereas OnDownloadDocumentList treats it as
            // an empty list.
            if (string.IsNullOrEmpty(sTableBody))
            {
                return new ScraperResult(ScraperResultCode.ScraperFailure,
                    null, m_sLastHtmlPage);
            }
            for (int iBodySafetyCount=0; iBodySafetyCount <= 12; iBodySafetyCount++)
            {
                var sRows = ScraperHelper.ScrapeElementByPosition(sTableBody, "tr", iBodySafetyCount);
                if (sRows == null) break;

                // each row
                string sDate = ScraperUtil.Trim(ScraperHelper.ScrapeElementByPosition(sRows, "td", 2));
                string sUrlLink = ScraperHelper.ScrapeLink(sRows, "downloadMessage", "data-abx-jsevent");
                if (desiredDate == ScraperUtil.ParseDate(sDate, "DMY"))
                {
                    sUrl = sUrlLink;
                    break;
                }
            }

            // if not found, consider it an error
            if (sUrl == null)
            {
                return new ScraperResult(ScraperResultCode.ScraperFailure,
                    Txt.Get("ScraperSessionMilesMore_ErrorDocumentNotFound"), m_sLastHtmlPage);
            }

            // download it
            vbPDF = HttpGetRaw(sUrl);

            return ScraperResult.Success;
        }

        public override void OnLogout()
        {
            // Logout acts only after a login has stored the home page. The link titled "Abmelden"
            // is requested if present, and both pages are cleared either way, so a second call
            // does nothing.
            if (m_sHomeHtmlPage != null)
            {
                var sUrl = ScraperHelper.ScrapeLink(m_sHomeHtmlPage, "Abmelden", "title");
                if (sUrl != null)
                {
                    HttpGet(sUrl);
                }

                m_sLastHtmlPage = null;
                m_sHomeHtmlPage = null;
            }
        }
        #endregion

        #region -- Operations
        //
        // Navigate to the account with card number sCardNo.
        //
        private ScraperResult _NavigateToAcct(string sCardNo)
        {
            // extract the last 4 digits to get the card's page
            string sCardMatch = " / *" + sCardNo.Substring(sCardNo.Length - 4);
            // Uses the same card lookup as OnDownloadBalances. The scrape range starts at the
            // first match, so the "alle Umsätze" link found is the first one after that card's
            // marker.
            int iCardPos = m_sHomeHtmlPage.IndexOf(sCardMatch);
            if (iCardPos < 0)
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Format("ScraperSessionMilesMore_CardNotFound", sCardMatch),
                    m_sHomeHtmlPage);
            var htmlRange = new ScraperRange(m_sHomeHtmlPage, iCardPos);

            // find the "alle Umsätze" link
            string sUrl = htmlRange.ScrapeLinkContaining("alle Umsätze");
            if (string.IsNullOrEmpty(sUrl))
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionMilesMore_ErrorTransactionsLinkNotFound"),
                    m_sHomeHtmlPage);

            // retrieve the transactions page
            m_sAcctHtmlPage = m_sLastHtmlPage = HttpGet(sUrl);
            // The fetched page becomes both the account page and the last page, so callers can
            // read it from either. An empty response fails with the URL as the detail.
            if (string.IsNullOrEmpty(m_sLastHtmlPage))
                return new ScraperResult(ScraperResultCode.ScraperFailure, null,
                    sUrl);

            return ScraperResult.Success;
        }
        #endregion

        /// <summary>
        /// Does nothing; all page state starts null and is filled by OnLogin or OnLoad.
        /// </summary>
        public ScraperSessionMilesMore()
        {
        }
    }
}
