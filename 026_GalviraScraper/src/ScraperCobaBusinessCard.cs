/*
 * Scrapes a credit-card banking portal. It registers card products and creates a contact, which
 * creates a session. The session logs in through a pre-logon form and then a service form, reads
 * balance, card number and holder from the start page, and records the transactions link, the
 * statement-list link and one dispatch form per statement. Later calls for balances, statements,
 * the document list and PDFs reuse that state, which OnSave and OnLoad persist as JSON so the
 * session can resume. Statement and PDF requests always fetch the statement list again before
 * posting a saved dispatch form.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Galvira.Interweb;
using Galvira.Json;
using Galvira.Sepa;


namespace Galvira.Scraper
{
    /// <summary>
    /// Entry point for this scraper: it holds the shared name, bank code, login URLs and issuer
    /// codes, and it hands out contacts.
    /// </summary>
    public class ScraperCobaBusinessCard :
        Scraper
    {

        /// <summary>
        /// Shared with the contact so both report the same scraper name.
        /// </summary>
        internal static readonly string NAME = Txt.Get("ScraperCobaBusinessCard_Name");
        internal const string           BANKCODE                            = "99512625";

        /// <summary>
        /// Internal because the contact uses it as its default login URL.
        /// </summary>
        internal const string           BUSINESSCARD_INTERNET               = "https://www.kreditkartenbanking.de/businesscard/cas/dispatch.do?bt_PRELON=1&ref=1500_CHAM&service=COS";
        private const string            BUSINESSCARD_ISSUERCODE             = "512625";
        private const string            BUSINESSCARD_ISSUERCODE2            = "552757";

        private const string            CORPORATECARD_INTERNET              = "https://www.kreditkartenbanking.de/businesscard/cas/dispatch.do?bt_PRELON=1&ref=1500_CHAM&service=COS";
        private const string            CORPORATECARD_ISSUERCODE            = "552756";

        private const string            FREECARD_INTERNET                   = "https://www.kreditkartenbanking.de/coba/cas/dispatch.do?bt_PRELON=1&ref=1500_COBA&service=COS";
        private const string            FREECARD_ISSUERCODE                 = "520913";

        private const string            BAHNCARD_INTERNET                   = "https://www.kreditkartenbanking.de/bahncard/cas/dispatch.do?bt_PRELON=1&ref=1500_KROKO&service=COS";
        private const string            BAHNCARD_ISSUERCODE                 = "519344";

        private const string            TCHIBO_INTERNET                     = "https://www.kreditkartenbanking.de/tchibo/cas/dispatch.do?bt_PRELON=1&ref=1500_TCHIBO&service=COS";
        private const string            TCHIBO_ISSUERCODE                   = "514312";

        private const string            TUICARD_INTERNET                    = "https://www.kreditkartenbanking.de/tui/cas/dispatch.do?bt_PRELON=1&ref=1500_TUI&service=COS";
        private const string            TUICARD_ISSUERCODE_CLASSIC          = "454618";
        private const string            TUICARD_ISSUERCODE_UNKNOWN          = "455055";
        private const string            TUICARD_ISSUERCODE_TITAN            = "415476";
        private const string            TUICARD_ISSUERCODE_GOLD             = "479292";

        /// <summary>
        /// Registers three more card products. Each has a display name, a label, its own login URL
        /// and a list of issuer codes. The third product lists four codes that all share one login
        /// URL. The business-card product itself is the contact's default and is set in the contact
        /// constructor.
        /// </summary>
        public ScraperCobaBusinessCard()
            : base(NAME, SCRAPERPRIORITY_NORMAL)
        {
            AddCreditCardProduct(Txt.Get("ScraperContactCobaBusinessCard_DisplayName_FreeCard"), "MasterCard", FREECARD_INTERNET, new string[] { FREECARD_ISSUERCODE });
            AddCreditCardProduct(Txt.Get("ScraperContactCobaBusinessCard_DisplayName_TchiboCard"), "Tchibo", TCHIBO_INTERNET, new string[] { TCHIBO_ISSUERCODE });
            AddCreditCardProduct(Txt.Get("ScraperContactCobaBusinessCard_DisplayName_TuiCard"), "TUI", TUICARD_INTERNET, new string[] { TUICARD_ISSUERCODE_CLASSIC, TUICARD_ISSUERCODE_UNKNOWN, TUICARD_ISSUERCODE_TITAN, TUICARD_ISSUERCODE_GOLD });
        }

        /// <summary>
        /// The account argument is not used. Every call returns a new contact set up for the
        /// business card.
        /// </summary>
        public override IScraperContact OnCreateScraperContact(SepaAccount aAcct)
        {
            return new ScraperContactCobaBusinessCard();
        }
    }



    /// <summary>
    /// Describes the login: a credit-card service with user and password. Its capability flags
    /// cover balance, statement and document downloads, which match the session overrides below.
    /// </summary>
    public class ScraperContactCobaBusinessCard :
        ScraperContact
    {

        public ScraperContactCobaBusinessCard()
            : base(ScraperCobaBusinessCard.NAME, ScraperAccountServiceTypes.CreditCard, ScraperAuthentication.UserPassword, ScraperCapabilities.ImplementsBalance|ScraperCapabilities.ImplementsStatement|ScraperCapabilities.ImplementsDocuments)
        {
            ProductName = Txt.Get("ScraperContactCobaBusinessCard_DisplayName_BusinessCard");
            LoginURL    = ScraperCobaBusinessCard.BUSINESSCARD_INTERNET;
            BankCode    = ScraperCobaBusinessCard.BANKCODE;
        }

        /// <summary>
        /// Builds a new object on each read. It carries only the two localized labels for the
        /// user-ID and password prompts.
        /// </summary>
        public override JsonObject Profile
        {
            get
            {
                JsonObject js = new JsonObject();
                js["UserIDLabel"] = Txt.Get("ScraperContactCobaBusinessCard_UserIDLabel");
                js["PasswordLabel"] = Txt.Get("ScraperContactCobaBusinessCard_PasswordLabel");
                return js;
            }
        }

        /// <summary>
        /// OnLogin reads the pre-logon URL as its first request, so it has to be handed to the
        /// session here.
        /// </summary>
        public override ScraperSession OnCreateSession()
        {
            ScraperSessionCobaBusinessCard aSession = new ScraperSessionCobaBusinessCard();
            aSession.PreLogonUrl = LoginURL;
            return aSession;
        }
    }



    /// <summary>
    /// Keeps the navigation state found at login. The download and logout overrides depend on this
    /// state, so OnLogin must succeed before they are used.
    /// </summary>
    public class ScraperSessionCobaBusinessCard :
        ScraperSession
    {
        private string                              m_sPreLogonUrl;
        /// <summary>
        /// Set only during login. It is the sole source for OnDownloadBalances and also supplies
        /// the currency of every scraped transaction.
        /// </summary>
        private SepaBalance                         m_aBalance;
        private string                              m_sTxnsUrl;
        private string                              m_sStmtListUrl;
        /// <summary>
        /// Filled by _GetStatements in page order. OnLoad leaves it null only when the saved JSON
        /// has no statement array.
        /// </summary>
        private List<StmtDispatchForm>              m_vStatements;
        private string                              m_sLogoutUrl;


        /// <summary>
        /// Write-only; the URL is read back only through OnLogin and OnSave.
        /// </summary>
        internal string PreLogonUrl
        {
            set
            {
                m_sPreLogonUrl = value;
            }
        }

        /// <summary>
        /// Mirror of OnSave; the key names on both sides must stay identical. OnSave always writes
        /// an array, even an empty one, so a reloaded session normally gets an empty list rather
        /// than null.
        /// </summary>
        public override void OnLoad(JsonObject js)
        {
            m_sPreLogonUrl = js.GetIfNotEmpty("m_sPreLogonUrl");
            m_sTxnsUrl     = js.GetIfNotEmpty("m_sTxnsUrl");
            m_sStmtListUrl = js.GetIfNotEmpty("m_sStmtListUrl");
            m_sLogoutUrl   = js.GetIfNotEmpty("m_sLogoutUrl");

            JsonObject vBalance = js["m_aBalance"] as JsonObject;
            m_aBalance = ScraperJson.ConvertBalance(vBalance);

            JsonArray vStatements = js["m_vStatements"] as JsonArray;
            if (vStatements != null)
            {
                m_vStatements = new List<StmtDispatchForm>();
                foreach (JsonObject jsForm in vStatements)
                {
                    StmtDispatchForm vForm = new StmtDispatchForm();
                    // Each form round-trips through a date string and the query's string form. The
                    // query is rebuilt by reparsing that string.
                    vForm.StmtDate = JsonDate.Parse((string)jsForm["StmtDate"]);
                    vForm.StmtUrl = (string)jsForm["StmtUrl"];
                    vForm.StmtQuery = new UrlQueryParams((string)jsForm["StmtQuery"]);
                    m_vStatements.Add(vForm);
                }
            }
            else
            {
                m_vStatements = null;
            }
        }

        public override void OnSave(JsonObject js)
        {
            js["m_sPreLogonUrl"] = m_sPreLogonUrl;
            js["m_sTxnsUrl"] = m_sTxnsUrl;
            js["m_sStmtListUrl"] = m_sStmtListUrl;
            js["m_sLogoutUrl"] = m_sLogoutUrl;

            // The balance key is written only when a balance exists, so on reload ConvertBalance
            // may receive null.
            if (m_aBalance != null)
            {
                js["m_aBalance"] = ScraperJson.ConvertBalance(m_aBalance);
            }

            JsonArray vForms = new JsonArray();
            if (m_vStatements != null)
            {
                foreach (StmtDispatchForm vForm in m_vStatements)
                {
                    JsonObject jsForm = new JsonObject();
                    jsForm["StmtDate"] = JsonDate.ToDateString(vForm.StmtDate);
                    jsForm["StmtUrl"] = vForm.StmtUrl;
                    jsForm["StmtQuery"] = vForm.StmtQuery.ToString();
                    vForms.Add(jsForm);
                }
            }
            js["m_vStatements"] = vForms;
        }

        /// <summary>
        /// Clears all state first, so a failed login cannot leave URLs or statements from an
        /// earlier login behind.
        /// </summary>
        public override ScraperResult OnLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
        {
            vAccts = null;
            m_aBalance = null;
            m_sTxnsUrl = null;
            m_sStmtListUrl = null;
            // The capacity matches MAX_STATEMENTS, which is the most forms _GetStatements can add.
            m_vStatements = new List<StmtDispatchForm>(10);
            m_sLogoutUrl = null;

            string sCardNo = (string)jsCredential[CREDENTIAL_USERID];
            string sPassword = (string)jsCredential[CREDENTIAL_PASSWORD];
            if (string.IsNullOrEmpty(sCardNo) || string.IsNullOrEmpty(sPassword))
            {
                return ScraperResult.Failure;
            }
            // The user ID must be exactly 16 characters and numeric. A card number typed with
            // spaces, 19 characters long, is rejected before any request is made.
            if (sCardNo.Length != 16 || !SepaUtil.IsNumeric(sCardNo))
            {
                return ScraperResult.Failure;
            }


            // The initial URL redirects to a form that auto-submits via JavaScript -
            // so go directly to the form action URL.
            string sHtml = HttpGet(m_sPreLogonUrl);
            // The form is found by its name attribute; its action URL is where the credentials are
            // posted.
            string sActionUrl = ScraperHelper.ScrapeFormAction(sHtml, "preLogonForm", "name");
            if (string.IsNullOrEmpty(sActionUrl))
            {
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionCobaBusinessCard_ErrorPreLogonNotFound"), sHtml);
            }

            // Hidden fields, including the Struts token, are copied from the fetched page. A
            // missing field is still sent, with an empty value, through _AddInput.
            UrlQueryParams vQuery = new UrlQueryParams();
            _AddInput(vQuery, sHtml, "org.apache.struts.taglib.html.TOKEN");
            _AddInput(vQuery, sHtml, "ref");
            _AddInput(vQuery, sHtml, "service");
            vQuery.Add("user", sCardNo);
            vQuery.Add("password", sPassword);
            _AddInput(vQuery, sHtml, "intred");
            _AddInput(vQuery, sHtml, "postprocess");
            _AddInput(vQuery, sHtml, "bt_LOGON");
            sHtml = HttpPostQuery(sActionUrl, vQuery);


            // Any occurrence of this marker in the response counts as a failed login. The message
            // is taken from the first span after the marker.
            int nError = sHtml.IndexOf("errormessages");
            if (nError >= 0)
            {
                var vError = new ScraperRange(sHtml, nError);

                string sError = vError.ScrapeElement("span", ScraperElementPart.InnerHtml).HtmlText;

                // Only the exact wrong-card-or-password text maps to InvalidCredentials; any other
                // message is reported as InvalidResponse.
                return new ScraperResult
                (
                    (sError.Contains("Die Kartennummer oder das Passwort ist falsch."))
                    ? ScraperResultCode.InvalidCredentials
                    : ScraperResultCode.InvalidResponse,
                    sError,
                    sHtml
                );
            }


            // Scraped right after logon and possibly null. OnLogout skips the request in that
            // case.
            m_sLogoutUrl = ScraperHelper.ScrapeLinkContaining(sHtml, "Beenden");

            // First step is to submit a form that is found on start page.
            string sStartLink2 = ScraperHelper.ScrapeLinkContaining(sHtml, "start.gif");
            if (string.IsNullOrEmpty(sStartLink2))
            {
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionCobaBusinessCard_ErrorStartNotFound"), sHtml);
            }

            sHtml = HttpGet(sStartLink2);

            // The start page holds a second form that must be posted with its ticket and session
            // fields before the account page appears.
            sActionUrl = ScraperHelper.ScrapeFormAction(sHtml, "service", "name");
            if (string.IsNullOrEmpty(sActionUrl))
            {
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionCobaBusinessCard_ErrorServiceNotFound"), sHtml);
            }

            vQuery = new UrlQueryParams();
            _AddInput(vQuery, sHtml, "ticket");
            _AddInput(vQuery, sHtml, "keepAliveSessionId");
            _AddInput(vQuery, sHtml, "clientCode");
            _AddInput(vQuery, sHtml, "ref");
            sHtml = HttpPostQuery(sActionUrl, vQuery);


            // Next step is to retrieve card data from first page.
            ScraperPage vStartPage = new ScraperPage(sHtml);
            // Every card value below comes from this block. If it is missing, the page layout is
            // not the one expected.
            ScraperRange vAcctBalance = vStartPage.ScrapeElement("span", "id", "AccountBalanceContent", ScraperElementPart.InnerHtml);
            if (vAcctBalance.IsNull)
            {
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionCobaBusinessCard_ErrorAccountBalanceContentNotFound"), sHtml);
            }

            // The holder name is taken from the whole block before the search is narrowed to the
            // tabName cell.
            string sCardHolderName = vAcctBalance.ScrapeElementByClassname("td", "name", ScraperElementPart.InnerHtml).HtmlText;

            vAcctBalance = vAcctBalance.ScrapeElementByClassname("td", "tabName", ScraperElementPart.InnerHtml);
            if (vAcctBalance.IsNull)
            {
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionCobaBusinessCard_ErrorTabNameNotFound"), sHtml);
            }

            string sCardNoSuffix = null;
            string sBalanceValue = null;
            string sCreditLimit = null;
            string sBalanceDate = null;
            // Rows are read by index until none is left. A row whose label matches no case is
            // ignored, and a later row with the same label overwrites an earlier value.
            for (int nPos = 0; nPos < 100; nPos++)  // fail-safe max to avoid endless loop
            {
                ScraperRange vRow = vAcctBalance.ScrapeElementByPosition("tr", nPos, ScraperElementPart.InnerHtml);
                if (vRow.IsNull)
                {
                    break;
                }

                ScraperRange vLabel = vRow.ScrapeElementByClassname("td", "tabtext", ScraperElementPart.InnerHtml);
                ScraperRange vData = vRow.ScrapeElementByClassname("td", "tabdata", ScraperElementPart.InnerHtml);

                switch (vLabel.HtmlText)
                {
                    // The card number can appear under either label; both feed the same value.
                    case "Hauptkarten-Nummer:":
                    case "Kreditkartenkonto:":
                        sCardNoSuffix = vData.HtmlText;
                        break;

                    case "Kontostand vom:":
                        sBalanceDate = vData.HtmlText;
                        break;

                    case "Kontostand:":
                        sBalanceValue = vData.HtmlText;
                        break;

                    case "Verfügungsrahmen:":
                        sCreditLimit = vData.HtmlText;
                        break;
                };
            }

            // The date and the amount are both required; the credit limit is optional.
            if (string.IsNullOrEmpty(sBalanceDate) || string.IsNullOrEmpty(sBalanceValue))
            {
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionCobaBusinessCard_ErrorBalanceNotFound"), sHtml);
            }

            // The balance text starts with a three-letter currency code. For "EUR 1.234,56" the
            // currency is "EUR", and the rest parses in German format to 1234.56. Fewer than four
            // characters cannot hold a code plus a value.
            if (sBalanceValue.Length < 4)
            {
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionCobaBusinessCard_ErrorBalanceValueNotFound"), sHtml);
            }

            string sCurrency = sBalanceValue.Substring(0, 3);
            sBalanceValue = sBalanceValue.Substring(3).Trim();
            DateTime tBalance = ScraperUtil.ParseDate(sBalanceDate, "DMY");
            decimal dec = ScraperUtil.ParseValue(sBalanceValue, ScraperDecimalFormat.German);
            // Recorded as an interim booked balance dated by the "Kontostand vom:" row.
            m_aBalance = new SepaBalance(dec, sCurrency, tBalance, SepaBalanceType.InterimBooked);
            // The limit uses the same code-then-amount format. sCurrency is reassigned here, so
            // when a limit exists the account currency set below comes from the limit text.
            if (!string.IsNullOrEmpty(sCreditLimit))
            {
                sCurrency = sCreditLimit.Substring(0, 3);
                sCreditLimit = sCreditLimit.Substring(3).Trim();
                decimal decLimit = ScraperUtil.ParseValue(sCreditLimit, ScraperDecimalFormat.German);
                m_aBalance.CreditLineAmount.Currency = sCurrency;
                m_aBalance.CreditLineAmount.Amount = decLimit;
            }

            // This check runs after m_aBalance is set, so a failure here still leaves the balance
            // stored.
            if (string.IsNullOrEmpty(sCardHolderName) || string.IsNullOrEmpty(sCardNoSuffix))
            {
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionCobaBusinessCard_ErrorCardDataNotFound"), sHtml);
            }

            // Only a 16-digit number after Squeeze produces an account. Otherwise vAccts stays
            // null and login goes on to find the links.
            sCardNoSuffix = ScraperUtil.Squeeze(sCardNoSuffix);
            if (sCardNoSuffix.Length == 16 && SepaUtil.IsNumeric(sCardNoSuffix))
            {
                SepaAccount aAcct = new SepaAccount();
                aAcct.Currency = sCurrency;
                aAcct.OtherSchemeNameCode = "CPAN";
                aAcct.OtherId = sCardNoSuffix;
                aAcct.TypeCode = "CRDC";
                aAcct.Owner.Name = sCardHolderName;
                vAccts = new SepaAccount[] { aAcct };
            }


            // Find Transactions link.
            m_sTxnsUrl = ScraperHelper.ScrapeLinkContaining(sHtml, "Kartenumsätze");
            if (string.IsNullOrEmpty(m_sTxnsUrl))
            {
                m_sTxnsUrl = ScraperHelper.ScrapeLinkContaining(sHtml, "Lfd. Umsätze");
            }
            if (string.IsNullOrEmpty(m_sTxnsUrl))
            {
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionCobaBusinessCard_ErrorTxnsLinkNotFound"), sHtml);
            }


            // Find Statements link.
            m_sStmtListUrl = ScraperHelper.ScrapeLinkContaining(sHtml, "Rechnungen");
            if (string.IsNullOrEmpty(m_sStmtListUrl))
            {
                m_sStmtListUrl = ScraperHelper.ScrapeLinkContaining(sHtml, "Abrechnungen");
            }
            if (string.IsNullOrEmpty(m_sStmtListUrl))
            {
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionCobaBusinessCard_ErrorStmtLinkNotFound"), sHtml);
            }

            // The login result is the result of reading the statement list, so a broken dispatch
            // form fails the whole login.
            return _GetStatements(m_sStmtListUrl);
        }

        /// <summary>
        /// The account argument is not checked. The single balance captured at login is returned,
        /// or NotSupported if login never set one.
        /// </summary>
        public override ScraperResult OnDownloadBalances(out SepaBalance[] vaBalances, SepaAccount aAcct)
        {
            // What's available NOW is what we can download LATER.
            if (m_aBalance == null)
            {
                vaBalances = null;
                return ScraperResult.NotSupported;
            }

            vaBalances = new SepaBalance[] { m_aBalance };
            return ScraperResult.Success;
        }

        /// <summary>
        /// Collects entries into one statement: first the current transactions page, then each
        /// saved statement dated on or after tFromDate, in list order.
        /// </summary>
        public override ScraperResult OnDownloadStatement(out SepaStatement aStmt, SepaAccount aAcct, DateTime tFromDate)
        {
            aStmt = new SepaStatement("Rpt");
            aStmt.Account = aAcct;
            aStmt.Balances.Add(m_aBalance);

            ScraperResult vResult;

            string sHtml = HttpGet(m_sTxnsUrl);
            vResult = _GetTransactions(sHtml, aStmt);
            if (!vResult.IsSuccess)
            {
                return vResult;
            }

            // A failed statement ends the loop and returns that failure. Entries already inserted
            // stay in aStmt.
            foreach (StmtDispatchForm vForm in m_vStatements)
            {
                if (vForm.StmtDate >= tFromDate)
                {
                    // We need to visit the statement list again
                    // so that the dispatch form parameter "bt_STMT" will be valid.
                    HttpGet(m_sStmtListUrl);

                    sHtml = HttpPostQuery(vForm.StmtUrl, vForm.StmtQuery);
                    vResult = _GetTransactions(sHtml, aStmt);
                    if (!vResult.IsSuccess)
                    {
                        break;
                    }
                }
            }
            return vResult;
        }

        /// <summary>
        /// Lists every saved statement whatever tFromDate is. CreDt is the key OnDownloadDocument
        /// later matches on.
        /// </summary>
        public override ScraperResult OnDownloadDocumentList(out JsonArray jsDocList, SepaAccount aAcct, DateTime tFromDate)
        {
            jsDocList = new JsonArray();
            foreach (StmtDispatchForm vForm in m_vStatements)
            {
                JsonObject jsDoc = new JsonObject();
                jsDoc["FileTp"] = "SPDF";
                jsDoc["CreDt"]  = JsonDate.ToDateString(vForm.StmtDate);
                jsDoc["FileTtl"] = Txt.Get("ScraperSessionCobaBusinessCard_FileTitle");
                jsDocList.Add(jsDoc);
            }
            return ScraperResult.Success;
        }

        /// <summary>
        /// Finds the saved form whose date equals the CreDt of the document. The first match wins,
        /// and Failure is returned if none matches.
        /// </summary>
        public override ScraperResult OnDownloadDocument(out byte[] vbPDF, SepaAccount aAcct, JsonObject jsDoc)
        {
            DateTime tStmtDate = JsonDate.Parse((string)jsDoc["CreDt"]);

            foreach (StmtDispatchForm vForm in m_vStatements)
            {
                if (vForm.StmtDate == tStmtDate)
                {
                    // We need to visit the statement list again
                    // so that the dispatch form parameter "bt_STMT" will be valid.
                    // NOTE: Nothing from this page is needed. We are just fetching it
                    // because visiting it will set the state so that the document
                    // download will work.
                    HttpGet(m_sStmtListUrl);

                    string sHtml = HttpPostQuery(vForm.StmtUrl, vForm.StmtQuery);
                    var vHtmlDoc = new ScraperPage(sHtml);
                    // The statement page holds its own dispatch form. Its action and fields, now
                    // with bt_STMTPDF instead of bt_STMT, lead to the PDF.
                    ScraperRange vForm2Range = vHtmlDoc.ScrapeElement("form", "name", "dispatchForm", ScraperElementPart.OuterHtml);
                    string sUrl = vForm2Range.ScrapeFormAction("dispatchForm", "name");
                    string sForm2Html = vForm2Range.HtmlRange;
                    UrlQueryParams vQuery = new UrlQueryParams();
                    _AddInput(vQuery, sForm2Html, "ref");
                    _AddInput(vQuery, sForm2Html, "bt_STMTPDF");
                    _AddInput(vQuery, sForm2Html, "rai");
                    _AddInput(vQuery, sForm2Html, "statementId");

                    // The fields are sent as a GET query, for example
                    // "action-url?ref=...&bt_STMTPDF=...". The raw bytes are returned without
                    // checking that they are a PDF.
                    string sUrlAndParams = sUrl + "?" + vQuery.ToString();
                    vbPDF = HttpGetRaw(sUrlAndParams);
                    return ScraperResult.Success;
                }
            }

            vbPDF = null;
            return ScraperResult.Failure;
        }

        /// <summary>
        /// Sends the logout request only when login found a logout link.
        /// </summary>
        public override void OnLogout()
        {
            if (!string.IsNullOrEmpty(m_sLogoutUrl))
            {
                HttpGet(m_sLogoutUrl);
            }
        }


        /// <summary>
        /// One statement button: its date, the form action URL and a ready-made query that includes
        /// bt_STMT. OnSave and OnLoad persist all three.
        /// </summary>
        private class StmtDispatchForm
        {
            public DateTime             StmtDate        { get; set; }
            public string               StmtUrl         { get; set; }
            public UrlQueryParams       StmtQuery       { get; set; }
        }

        /// <summary>
        /// A missing input is sent as an empty value rather than left out, so every request carries
        /// the same set of parameters.
        /// </summary>
        private static void _AddInput(UrlQueryParams aQuery, string sHtml, string sInputName)
        {
            string sValue = ScraperHelper.ScrapeInputValue(sHtml, sInputName);
            aQuery.Add(sInputName, sValue ?? "");
        }

        /// <summary>
        /// Counts forms examined, skipped ones included, so a page with many undated forms may
        /// yield fewer statements.
        /// </summary>
        private const int MAX_STATEMENTS = 10;  // fail-safe limit

        /// <summary>
        /// Walks the statement list from start to end. Each search starts at the end offset of the
        /// previous form, so the same form is never found twice. The bt_STMT value serves as the
        /// statement date; forms whose value is not a date are skipped.
        /// </summary>
        private ScraperResult _GetStatements(string sStmtListUrl)
        {
            string sHtml = HttpGet(sStmtListUrl);

            var vPage = new ScraperPage(sHtml);
            int nStmtPos = 0;
            for (int n = 0; n < MAX_STATEMENTS; n++)
            {
                // Find a button-like form that refers to a statement-PDF file.
                ScraperRange vFormRange = vPage.SubRange(nStmtPos).ScrapeElement("form", "name", "dispatchForm", ScraperElementPart.OuterHtml);
                if (vFormRange.IsNull)
                {
                    break;
                }
                nStmtPos = vFormRange.EndOffset;

                string sFormHtml = vFormRange.HtmlRange;
                string sStmtDate = ScraperHelper.ScrapeInputValue(sFormHtml, "bt_STMT");
                DateTime tStmtDate = _ParseDate(sStmtDate);
                if (tStmtDate == DateTime.MinValue)
                {
                    continue;
                }

                string sUrl = vFormRange.ScrapeFormAction("dispatchForm", "name");
                if (string.IsNullOrEmpty(sUrl))
                {
                    // A dated form without an action aborts with ScraperFailure. Forms found
                    // before it stay in m_vStatements.
                    return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionCobaBusinessCard_ErrorDispatchFormNotFound"), sHtml);
                }

                UrlQueryParams vQuery = new UrlQueryParams();
                _AddInput(vQuery, sFormHtml, "ref");
                _AddInput(vQuery, sFormHtml, "rai");
                _AddInput(vQuery, sFormHtml, "statementId");
                // The raw date string is posted back unchanged as the button value.
                vQuery.Add("bt_STMT", sStmtDate);

                StmtDispatchForm vForm = new StmtDispatchForm();
                vForm.StmtDate = tStmtDate;
                vForm.StmtUrl = sUrl;
                vForm.StmtQuery = vQuery;
                m_vStatements.Add(vForm);
            }
            return ScraperResult.Success;
        }

        /// <summary>
        /// Reads rows with class "tabdata tabdata2" in page order. The cells hold date,
        /// description, amount and direction. A row with an amount becomes a new entry. A following
        /// row with a date but no amount adds the transaction date and more text to that entry.
        /// </summary>
        private ScraperResult _GetTransactions(string sStmtHtml, SepaStatement aStmt)
        {
            ScraperPage vPage = new ScraperPage(sStmtHtml);
            int nPos = 0;
            SepaStatementEntry aPrevEntry = null;
            for (int nLine = 0; nLine < 2000; nLine++)  // fail-safe limit
            {
                ScraperRange vLineRange = vPage.SubRange(nPos).ScrapeElementByClassname("tr", "tabdata tabdata2", ScraperElementPart.InnerHtml);
                if (vLineRange.IsNull)
                {
                    break;
                }

                ScraperRange vDate = vLineRange.ScrapeElementByPosition("td", 0, ScraperElementPart.InnerHtml);
                ScraperRange vDesc = vLineRange.ScrapeElementByPosition("td", 1, ScraperElementPart.InnerHtml);
                ScraperRange vAmount = vLineRange.ScrapeElementByPosition("td", 2, ScraperElementPart.InnerHtml);
                ScraperRange vDir = vLineRange.ScrapeElementByPosition("td", 3, ScraperElementPart.InnerHtml);

                // The next search starts after this row, whether or not the row is used.
                nPos = vLineRange.EndOffset;

                // A row without a valid date breaks the pairing, so a later row without an amount
                // cannot extend an older entry.
                DateTime tDate = _ParseDate(vDate.HtmlText);
                if (tDate == DateTime.MinValue)
                {
                    aPrevEntry = null;
                    continue;
                }
                string sDesc = ScraperUtil.CoalesceSpaces(vDesc.HtmlText);
                string sAmount = vAmount.HtmlText;

                if (!string.IsNullOrWhiteSpace(sAmount))
                {
                    // This is a regular transaction entry.
                    decimal dec = ScraperUtil.ParseValue(sAmount, ScraperDecimalFormat.German);
                    // Only a literal "-" marks a debit; any other direction text, empty included,
                    // is treated as a credit. For example, a row with date D1, amount "12,50" and
                    // "-" becomes a debit of 12.50 booked on D1.
                    SepaCreditDebitIndicator eCDIndicator = ((vDir.HtmlText == "-") ? SepaCreditDebitIndicator.DBIT : SepaCreditDebitIndicator.CRDT);
                    SepaTransactionDetails aTxn = new SepaTransactionDetails();
                    aPrevEntry = SepaStatementEntry.CreateEntry(aTxn);
                    aPrevEntry.BookingDate = tDate;
                    aPrevEntry.Amount.Amount = dec;
                    aPrevEntry.Amount.CreditDebitIndicator = eCDIndicator;
                    // The currency comes from the login balance, so this needs m_aBalance to be
                    // set.
                    aPrevEntry.Amount.Currency = m_aBalance.Amount.Currency;
                    ScraperUtil.AppendRemittanceInformationText(aTxn, sDesc);
                    aStmt.Entries.InsertEntry(aPrevEntry, false);
                }
                else if (aPrevEntry != null)
                {
                    // A line without amount following a transaction supplies
                    // its transaction date and further description text.
                    var aTxn2 = aPrevEntry.TransactionDetails[0];
                    // Continuing the example, a next row with date D2 and an empty amount sets
                    // that entry's transaction date to D2 and appends its text.
                    aTxn2.TransactionDateTime = tDate;
                    ScraperUtil.AppendRemittanceInformationText(aTxn2, sDesc);
                    aPrevEntry = null;  // don't add this descr to a subsequent txn
                }
            }
            return ScraperResult.Success;
        }

        /// <summary>
        /// Accepts only exactly dd.mm.yyyy, with no surrounding spaces. Anything else, null
        /// included, returns DateTime.MinValue, which the callers treat as "not a date".
        /// </summary>
        private static DateTime _ParseDate(string sDate)
        {
            var rxDate = new Regex(@"^\d{2}\.\d{2}\.\d{4}$");
            if (string.IsNullOrEmpty(sDate) || !rxDate.Match(sDate).Success)
            {
                return DateTime.MinValue;
            }
            return ScraperUtil.ParseDate(sDate, "DMY");
        }

    }
}
