/*
 * Logs a user into the bank's web portal with a user ID and PIN plus a second factor, then reads
 * products, balances, transactions and postbox documents from the portal's JSON APIs and maps them
 * to Sepa types. OnLogin loads the login page so HttpSendRequest can capture the p-token, posts
 * the first factor and requests an approval challenge. OnContinueLogin posts the challenge
 * response and, on success, stores the product list in m_vAccounts. Every later download resolves
 * its SepaAccount against that list through _FindAcct, so it needs a completed login, and all
 * requests pass through the HttpSendRequest override that carries the token forward.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Galvira.Json;
using Galvira.Sepa;
using Galvira.Swift;

using Galvira.Interweb;
using HttpHeader = Galvira.Interweb.HttpHeader;

namespace Galvira.Scraper
{
    public class ScraperSessionCommerzbank : ScraperSession
    {
        // URLs
        const string LPURL                     = "https://kunden.commerzbank.de/lp/";
        /// <summary>
        /// Base for the transaction endpoints, which _DownloadTransactions picks by product
        /// category.
        /// </summary>
        const string APIURL                    = "https://kunden.commerzbank.de/transactionoverview/api/v1/";
        /// <summary>
        /// Base for the products list that _DownloadProducts reads at login.
        /// </summary>
        const string OVWURL                    = "https://kunden.commerzbank.de/digitalbanking/financeoverview/api/v1/";
        /// <summary>
        /// Base for the postbox calls: the document list, the PDF file name lookup and download,
        /// and marking a document as read.
        /// </summary>
        const string DOCURL                    = "https://kunden.commerzbank.de/mypostbox/inbox/api/v2/";
        /// <summary>
        /// Base for the participantData call, which supplies the suffixed product ids that the
        /// document list filter needs.
        /// </summary>
        const string DELIVERYURL               = "https://kunden.commerzbank.de/mypostbox/delivery-settings/api/";

        // Account Types
        const string CASH_ACCOUNT           = "CASH_ACCOUNT";
        /// <summary>
        /// These strings are compared with the productCategory field of each product. They decide
        /// the SepaAccountType, which transaction endpoint is called, and whether balances come
        /// from the product list or from a transactions response.
        /// </summary>
        const string CREDIT_CARD            = "CREDIT_CARD";
        const string SAVINGS_ACCOUNT        = "SAVINGS_ACCOUNT";
        const string FIXED_TERM_DEPOSIT     = "FIXED_TERM_DEPOSIT";
        const string LOAN                   = "LOAN";
        const string LOAN_SAP               = "LOAN_SAP";
        const string SECURITIES_ACCOUNT     = "SECURITIES_ACCOUNT";

        /// <summary>
        /// Products from the last successful OnContinueLogin. While this is null, _FindAcct finds
        /// nothing and throws, so no download works before login completes.
        /// </summary>
        private ScraperAccount[] m_vAccounts;
        /// <summary>
        /// Latest CSRF token read from response headers in HttpSendRequest and sent as the pToken
        /// header on every later request. OnLogin fails if the first page load does not set it.
        /// </summary>
        private string m_sPToken;
        /// <summary>
        /// Read from the metaData object of the second-factor page in OnLogin and echoed in both
        /// the prepareApproval and the approve requests. OnContinueLogin throws if it is unset.
        /// </summary>
        private string m_sProcessContextId;

        public ScraperSessionCommerzbank()
        {
            // Statement requests never reach back further than this many days from today (see
            // OnDownloadStatement).
            MaxStatementDays = 730;
            MaxDocumentDays = 1825;
            TraceOptions = HttpClientTraceOptions.Default;
            // Redirects are off and HTTP error statuses are not thrown, so error bodies reach
            // _PostJson, which parses them. OnLogin turns redirects on only for the first page
            // load.
            AllowRedirects = false;
            ThrowOnHttpError = false;
        }

        // Commerzbank uses PIN/TAN method for online banking
        public override ScraperResult OnLogin(out SepaAccount[] vAccts, Json.JsonObject jsCredential)
        {
            // vAccts stays null on every path here; accounts are delivered only by
            // OnContinueLogin.
            vAccts = null;
            var userId = (string) jsCredential[ScraperSession.CREDENTIAL_USERID];
            var password = (string) jsCredential[ScraperSession.CREDENTIAL_PASSWORD];
            // A missing or empty user id or password fails before any request is sent.
            if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(password))
            {
                return ScraperResult.Failure;
            }
            // simulate browser obtaining p-token
            AllowRedirects = true;
            // Redirects are followed for this one GET so that the final response can carry the
            // CSRF header from which HttpSendRequest sets m_sPToken. Tracing of headers and body
            // is enabled just for this call and reset right after.
            TraceOptions = HttpClientTraceOptions.Headers | HttpClientTraceOptions.ResponseBody;
            HttpGet(LPURL + "login/");
            AllowRedirects = false;
            TraceOptions = HttpClientTraceOptions.Default;
            if (string.IsNullOrEmpty(m_sPToken)) // p-token expected to be set now
            {
                return ScraperResult.Failure;
            }
            // first login factor: userId, password
            var jsData = new Json.JsonObject();
            jsData["userId"] = userId;
            jsData["pin"] = password;
            jsData["originalUrl"] = "/startpage/startpage";
            var jsRequest = new Json.JsonObject();
            jsRequest["data"] = jsData;
            // Body tracing is switched off while the request that carries the PIN is sent, and
            // restored to Default right after.
            TraceOptions = HttpClientTraceOptions.NoBody;
            // The throwing _PostJson overload returns only the result.data part. An error payload
            // or missing data raises a ScraperException instead of returning a result.
            var jsResult = (JsonObject)_PostJson(LPURL + "v1/login-first-factor", jsRequest);
            TraceOptions = HttpClientTraceOptions.Default;
            // check next URL
            var sNext = jsResult.GetIfNotEmpty("nextUrl");
            // The page at nextUrl is scraped twice: once for an error message and once for the
            // second-factor context.
            var sPage = HttpGet(sNext);
            ScraperPage oPage = new ScraperPage(sPage);
            // A div with class type-error means the credentials were refused. Its inner text
            // becomes the LoginFailure message, and the page is attached.
            var xErrorMessage = oPage.ScrapeElementByClassname("div", "type-error", ScraperElementPart.InnerHtml);
            if (!xErrorMessage.IsNull)
            {
                return new ScraperResult(ScraperResultCode.LoginFailure, xErrorMessage.HtmlText, sPage);
            }
            if (CurrentLocation.EndsWith("/tan-management"))
            {
                // here the user might register a different device or choose another authentication method for example
                // we can't handle that, so we help the user by telling him what to do
                return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get("ScraperSessionCommerzbank_TanManagement"), sPage);
            }
            // second login factor: get authentication method
            // js: window.context = {"shouldForceApproval" : false ,authenticationMethod : 'PHOTO_TAN', cardStatus : null , metaData : { "processContextId" : "c24a05e1-33e7-4d42-89e4-528a7a51d130" } };
            var sAuthenticationMethod = oPage.ScrapeValue(@"[""']?authenticationMethod[""']?\s*:\s*[""']([A-Z_]+)[""']");
            // The method pattern accepts only upper-case letters and underscores in quotes. The
            // metaData pattern captures up to the first closing brace, so only a flat object is
            // matched; with the context shown above it yields PHOTO_TAN and the braces around
            // processContextId.
            var sMetaData = oPage.ScrapeValue(@"[""']?metaData[""']?\s*:\s*({[^}]*})");
            // If either value is missing, the page layout is not recognized, and this is reported
            // as ScraperFailure with the page attached.
            if (sAuthenticationMethod == null || sMetaData == null)
            {
                return new ScraperResult(ScraperResultCode.ScraperFailure, null, sPage);
            }
            var jsMetaData = Json.JsonObject.Parse(sMetaData);
            // Kept in the field because OnContinueLogin must send the same id with the approve
            // request.
            m_sProcessContextId = jsMetaData.GetIfNotEmpty("processContextId");
            // request challenge
            var jsChallenge = new Json.JsonObject();
            // prepareApproval is asked for the same method the page named. Its response may carry
            // mobileNumber for SMS or imageBase64 for photo TAN.
            var jsRequestedApprovalMethod = new Json.JsonObject();
            jsRequestedApprovalMethod["requestedApprovalMethod"] = sAuthenticationMethod;
            jsChallenge["data"] = jsRequestedApprovalMethod;
            jsMetaData = new Json.JsonObject();
            jsMetaData["processContextId"] = m_sProcessContextId;
            jsChallenge["metaData"] = jsMetaData;
            var jsChallengeResult = (JsonObject) _PostJson(LPURL + "approval/v1/prepareApproval", jsChallenge);
            var sMobileNumber = jsChallengeResult.GetIfNotEmpty("mobileNumber");
            byte[] vbChallengeImage = null;
            ScraperResult oScraperResult;
            // SMS_TAN asks for a typed TAN and shows the mobile number. PHOTO_TAN decodes the
            // base64 image for display. PUSH_PHOTO_TAN asks for no input, because approval happens
            // on the device. Any other method gives ScraperFailure with the challenge response
            // attached.
            switch (sAuthenticationMethod)
            {
                case "SMS_TAN":
                    oScraperResult = new ScraperResult(ScraperResultChallengeType.SimpleTAN, Txt.Format("ScraperSessionCommerzbank_PromptMobileTan", sMobileNumber), vbChallengeImage);
                    break;
                case "PHOTO_TAN":
                    var sImageBase64 = jsChallengeResult.GetIfNotEmpty("imageBase64");
                    vbChallengeImage = Convert.FromBase64String(sImageBase64);
                    oScraperResult = new ScraperResult(ScraperResultChallengeType.Image, Txt.Get("ScraperSessionCommerzbank_PromptPhotoTan"), vbChallengeImage);
                    break;
                case "PUSH_PHOTO_TAN":
                    // show cancel button to wait for user input
                    oScraperResult = new ScraperResult(ScraperResultChallengeType.NoTAN, Txt.Get("ScraperSessionCommerzbank_PromptPushTan"), vbChallengeImage);
                    break;
                default:
                    oScraperResult = new ScraperResult(ScraperResultCode.ScraperFailure, null, jsChallengeResult.ToString());
                    break;
            }
            return oScraperResult;
        }

        public override ScraperResult OnContinueLogin(out SepaAccount[] vAccts, Json.JsonObject jsCredential)
        {
            // Both values come from OnLogin. Calling this without a prior OnLogin that got that
            // far throws InvalidOperationException.
            if (m_sPToken == null || m_sProcessContextId == null)
            {
                throw new InvalidOperationException();
            }
            vAccts = null;
            // An empty or missing response is sent as an explicit JSON null rather than an empty
            // string. The push flow sends nothing to type in.
            var verificationNumber = ScraperUtil.Squeeze(jsCredential.GetIfNotEmpty(ScraperSession.CREDENTIAL_CHALLENGERESPONSE));
            var jsChallengeResponse = new Json.JsonObject();
            var jsData = new Json.JsonObject();
            if (string.IsNullOrEmpty(verificationNumber))
            {
                jsData["verificationNumber"] = Json.JsonValue.Null;
            }
            else
            {
                jsData["verificationNumber"] = verificationNumber;
            }
            jsChallengeResponse["data"] = jsData;
            var jsMetaData = new Json.JsonObject();
            jsMetaData["processContextId"] = m_sProcessContextId;
            jsChallengeResponse["metaData"] = jsMetaData;
            Json.JsonValue jsRes;
            // The non-throwing overload is used so that push states come back as results. For
            // example, still pending returns a NoTAN challenge again, so the caller can call this
            // method once more.
            var oResult = _PostJson(LPURL + "approval/v1/approve", jsChallengeResponse, out jsRes);
            if (oResult.IsSuccess)
            {
                // After approval, the finish-2fa-web-login page is requested before the product
                // calls. The products are then kept in m_vAccounts for all later lookups.
                var sApprovalFinish = HttpGet(LPURL + "approval/finish-2fa-web-login");
                m_vAccounts = _DownloadProducts();
                // _ConvertProducts drops third-party and unmapped categories, so vAccts can be
                // shorter than m_vAccounts.
                vAccts = _ConvertProducts(m_vAccounts);
            }
            return oResult;
        }
        // Balances

        public override ScraperResult OnDownloadBalances(out SepaBalance[] vaBalances, SepaAccount aAcct)
        {
            vaBalances = null;
            // Throws a ScraperException with ScraperFailure when the account was not among the
            // products loaded at login.
            var scAcct = _FindAcct(aAcct);
            var vBalances = new List<SepaBalance>();
            // For these categories the only figure is the originalBalance captured from the
            // product list at login. It is reported as an interim booked balance dated today, even
            // for savings accounts, which do have a transaction endpoint.
            if (scAcct.ProductCategory == FIXED_TERM_DEPOSIT || scAcct.ProductCategory == SAVINGS_ACCOUNT || scAcct.ProductCategory == LOAN || scAcct.ProductCategory == LOAN_SAP)
            {
                // only balance available
                var oBalance = new SepaBalance(scAcct.BalanceValue, scAcct.BalanceCurrency, DateTime.Today, SepaBalanceType.InterimBooked);
                vBalances.Add(oBalance);
            }
            else
            {
                // The transaction-based path requires a valid currency code on the product;
                // without one the result is NotSupported.
                if (!SepaUtil.IsValidCurrencyCode(scAcct.Currency))
                {
                    return ScraperResult.NotSupported;
                }
                // Ten transactions with no date filter are requested only for the balances array
                // in the response. Categories without an endpoint, such as securities, make
                // _DownloadTransactions throw a ScraperException carrying NotSupported.
                var jsData = _DownloadTransactions(scAcct, DateTime.MinValue, DateTime.MinValue, 10);
                // With fThrow false, a response without a usable booked balance gives null instead
                // of an exception.
                var oBalance = _GetBookedBalance(jsData, false);
                if (oBalance != null)
                {
                    // AVAILABLE_CREDIT is not listed as a balance of its own. Its amount and
                    // currency are copied into the booked balance's credit line.
                    var oBalanceAvailable = _GetBalance(jsData, "AVAILABLE_CREDIT", SepaBalanceType.InterimAvailable);
                    if (oBalanceAvailable != null)
                    {
                        oBalance.CreditLineAmount.Amount = oBalanceAvailable.Amount.Amount;
                        oBalance.CreditLineAmount.Currency = oBalanceAvailable.Amount.Currency;
                    }
                    vBalances.Add(oBalance);
                }
                // An EXPECTED balance is added as a separate entry whenever it is present, even if
                // no booked balance was found.
                var oBalance2 = _GetBalance(jsData, "EXPECTED", SepaBalanceType.Expected);
                if (oBalance2 != null)
                {
                    vBalances.Add(oBalance2);
                }
            }
            // A response that contains none of the looked-up balance types gives NotSupported
            // rather than an empty array.
            if (vBalances.Count == 0)
            {
                return ScraperResult.NotSupported;
            }
            vaBalances = vBalances.ToArray();
            return ScraperResult.Success;
        }
        // Statements

        public override ScraperResult OnDownloadStatement(out SepaStatement aStmt, SepaAccount aAcct, DateTime tFromDate)
        {
            aStmt = null;
            // The start is the later of tFromDate and today minus MaxStatementDays. For example,
            // with 730 days and a tFromDate three years back, the request starts 730 days ago.
            var tDateFrom = DateTime.Today.AddDays(-MaxStatementDays);
            if (tFromDate > tDateFrom)
            {
                tDateFrom = tFromDate;
            }
            var scAcct = _FindAcct(aAcct);
            // Savings accounts pass here, unlike in OnDownloadBalances, because the savings
            // transaction endpoint is used for their entries.
            if (scAcct.ProductCategory == FIXED_TERM_DEPOSIT || scAcct.ProductCategory == LOAN || scAcct.ProductCategory == LOAN_SAP)
            {
                return ScraperResult.NotSupported;
            }
            // The first call, with a limit of ten, only supplies the statement balance. Without a
            // booked balance, the statement is NotSupported before any entries are fetched.
            var jsData = _DownloadTransactions(scAcct, DateTime.MinValue, DateTime.MinValue, 10);
            var oBalance = _GetBookedBalance(jsData, false);
            if (oBalance == null)
            {
                return ScraperResult.NotSupported;
            }
            aStmt = new SepaStatement("Rpt");
            aStmt.Account = aAcct;
            aStmt.Balances.Add(oBalance);
            // The second call asks for up to 1000 transactions from the start date with no end
            // date. A missing transactions array gives a statement with no entries.
            var jsTransactions = _DownloadTransactions(scAcct, tDateFrom, DateTime.MinValue, 1000)["transactions"] as JsonArray;
            // Iterates from the last element to the first, so the statement holds the entries in
            // reverse of the order the API returned them.
            for (var i = (jsTransactions?.Count ?? 0)-1; i >= 0; i--) {
                var jsTransaction = (JsonObject) jsTransactions[i];
                var aEntry = _ConvertTransaction(jsTransaction);
                if (aEntry != null)
                {
                    aStmt.Entries.Add(aEntry);
                }
            }
            return ScraperResult.Success;
        }
        // Documents

        public override ScraperResult OnDownloadDocumentList(out JsonArray jsDocList, SepaAccount aAcct, DateTime tFromDate)
        {
            // "https://kunden.commerzbank.de/mypostbox/inbox/api/v2/loadDocuments"
            jsDocList = null;
            var scAcct = _FindAcct(aAcct);
            var jsProductIds = new JsonArray();
            // mimic behavior of browser to avoid device registration requirement
            string sParticipantProductId = scAcct.ParticipantProductId ?? (scAcct.ProductId + "-100");
            // Uses the participant product id matched from the delivery settings at login. Without
            // a match, it falls back to the product id plus "-100"; for example, product 123
            // becomes "123-100".
            jsProductIds.Add(sParticipantProductId);
            var jsFilter = new JsonObject();
            jsFilter["callOrigin"] = "INBOX";
            // A date range is sent only when tFromDate is given. It runs from tFromDate to today,
            // formatted as day.month.year with the invariant culture. Otherwise the list is not
            // filtered by date.
            if (tFromDate != DateTime.MinValue)
            {
                jsFilter["fromDate"] = tFromDate.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
                jsFilter["toDate"] = DateTime.Today.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
            }
            // Personal documents are excluded and the customer number list is empty, so the filter
            // works only through the single product id.
            jsFilter["personalDocuments"] = false;
            jsFilter["customerNumbers"] = new JsonArray();
            jsFilter["productIds"] = jsProductIds;
            var jsRequest = new JsonObject();
            jsRequest["filterSettings"] = jsFilter;
            jsRequest["sortOrder"] = "NEWEST_FIRST";
            // A response that is not a JSON object, or has no documents array, still gives Success
            // with an empty list.
            var jsResponse = HttpPostJson(DOCURL + "loadDocuments", jsRequest) as Json.JsonObject;
            jsDocList = new JsonArray();
            if (jsResponse != null) {
                if (jsResponse["documents"] is Json.JsonArray jsDocuments) {
                    foreach (var jsDocument in jsDocuments) {
                        // Each raw document is renamed into the list fields used by
                        // OnDownloadDocument, notably ElctrncStmtId and Ackd.
                        var jsTranslated = _ConvertDocument((Json.JsonObject)jsDocument);
                        if (jsTranslated != null) {
                            jsDocList.Add(jsTranslated);
                        }
                    }
                }
            }
            return ScraperResult.Success;
        }

        public override ScraperResult OnDownloadDocument(out byte[] vbPDF, SepaAccount aAcct, JsonObject jsDoc)
        {
            vbPDF = null;
            // jsDoc must be an entry from OnDownloadDocumentList. A null entry, or one without
            // ElctrncStmtId, is rejected with an exception rather than a result.
            if (jsDoc == null) {
                throw new ArgumentNullException(nameof(jsDoc));
            }
            var sDocumentId = jsDoc.GetIfNotEmpty("ElctrncStmtId");
            if (String.IsNullOrEmpty(sDocumentId)) {
                throw new ArgumentException();
            }
            var jsRetrieveRequest = new JsonObject();
            jsRetrieveRequest["callOrigin"] = "INBOX";
            jsRetrieveRequest["documentId"] = sDocumentId;
            // The PDF takes two steps: retrieveSinglePDF returns a file name, and the bytes are
            // then fetched with a GET under get/pdf/.
            var jsRetrieveResponse = (JsonObject) HttpPostJson(DOCURL + "retrieveSinglePDF", jsRetrieveRequest);
            var sFile = jsRetrieveResponse.GetIfNotEmpty("fileName");
            // Without a file name nothing is downloaded, and the response is attached to a Failure
            // result.
            if (string.IsNullOrEmpty(sFile)) {
                return new ScraperResult(ScraperResultCode.Failure, null, jsRetrieveResponse.ToString());
            }
            var sDownloadUrl = DOCURL + "get/pdf/" + sFile;
            // Tracing is set to ResponseBody only for the binary download and reset to Default
            // afterwards.
            TraceOptions = HttpClientTraceOptions.ResponseBody;
            vbPDF = HttpGetRaw(sDownloadUrl);
            TraceOptions = HttpClientTraceOptions.Default;
            // FileNm is taken from the Content-Disposition file name of the download response just
            // made.
            jsDoc.SetIfNotEmpty("FileNm", ContentDispositionFileName);
            // set document as read
            if (!jsDoc.GetBool("Ackd"))
            {
                // the following link is actually used by the swagger ui for this url: https://kunden.commerzbank.de/mypostbox/inbox/api/v2/setListOfDocumentsAsRead
                var jsDocIdList = new JsonArray();
                // Only unread documents are marked. The request names just this id, with read type
                // "O" and selectAll false.
                jsDocIdList.Add(sDocumentId);
                var jsSetAsRead = new JsonObject();
                jsSetAsRead["callOrigin"] = "INBOX";
                jsSetAsRead["documentIds"] = jsDocIdList;
                jsSetAsRead["readType"] = "O";
                jsSetAsRead["selectAll"] = false;
                HttpPostJson(DOCURL + "setListOfDocumentsAsRead", jsSetAsRead);
                // Ackd is set only on HTTP 200. Any other status leaves it false and is not
                // reported, since HTTP errors are not thrown here.
                if (this.LastHttpStatus == 200) { // ok
                    jsDoc["Ackd"] = true;
                }
            }
            return ScraperResult.Success;
        }
        // Send a logout request when the scraper is finished
        // for Commerzbank this this sets an error page when trying to access the portal with browser

        public override void OnLogout()
        {
            HttpGet("https://kunden.commerzbank.de/lp/logout");
        }

        // this must be overridden to inject the p-token header
        public override void HttpSendRequest(HttpRequest aRequest, bool fThrowOnHttpError)
        {
            // inject p-token when it is available
            if (m_sPToken != null)
            {
                // Once a token is known, every request carries it, GETs included.
                aRequest.AddRequestHeader("pToken", m_sPToken);
            }
            // Runs the request first, because the token to keep is read from this request's
            // response headers.
            base.HttpSendRequest(aRequest, fThrowOnHttpError);
            // A non-blank CSRF protection header replaces the stored token, so each request sends
            // the token from the most recent response that carried one. This is how the first GET
            // in OnLogin sets m_sPToken.
            string sPToken = aRequest.GetResponseHeaderValue("com-coba-cif-csrf-protection");
            if (!string.IsNullOrWhiteSpace(sPToken))
            {
                m_sPToken = sPToken;
            }
        }

        // Conversions

        private SepaStatementEntry _ConvertTransaction(JsonObject jsTransaction)
        {
            // The entry and its transaction details get the same signed amount and currency. A
            // missing amount becomes 0.
            var txd = new SepaTransactionDetails();
            var oEntry = SepaStatementEntry.CreateEntry(txd);
            var nAmount = jsTransaction.GetIfNotNaN<decimal>("transactionAmount.amount", 0);
            var sCurrency = jsTransaction.GetIfNotEmpty("transactionAmount.currency");
            oEntry.Amount.SetValue(nAmount);
            oEntry.Amount.Currency = sCurrency;
            txd.Amount.SetValue(nAmount);
            txd.Amount.Currency = sCurrency;
            var nInstdAmount = jsTransaction.GetIfNotNaN<decimal>("originalTransactionAmount.amount", 0);
            var sInstdCurrency = jsTransaction.GetIfNotEmpty("originalTransactionAmount.currency");
            // The original amount is recorded as the instructed amount only when it is non-zero
            // and its currency differs, and it is stored as an absolute value. For example, an
            // original -50 USD on a EUR booking gives an instructed amount of 50 USD.
            if (nInstdAmount != 0 && sCurrency != sInstdCurrency)
            {
                txd.InstructedAmount.Amount = Math.Abs(nInstdAmount);
                txd.InstructedAmount.Currency = sInstdCurrency;
            }
            // Any status other than BOOKED, including a missing one, makes the entry pending.
            switch (jsTransaction.GetIfNotEmpty("bookingStatus"))
            {
                // both are valid states
                case "BOOKED":
                    oEntry.StatusCode = SepaStatementEntryStatus.Booked;
                    break;
                case "PENDING":
                    oEntry.StatusCode = SepaStatementEntryStatus.Pending;
                    break;
                default:
                    oEntry.StatusCode = SepaStatementEntryStatus.Pending;
                    break;
            }
            // Missing dates come back from _ConvertDate as DateTime.MinValue and are stored as
            // such.
            var tBookingDate = _ConvertDate(jsTransaction.GetIfNotEmpty("bookingDate"));
            oEntry.BookingDate = tBookingDate;
            var tValueDate = _ConvertDate(jsTransaction.GetIfNotEmpty("valueDate"));
            oEntry.ValueDate = tValueDate;
            var tReceiptDate = _ConvertDate(jsTransaction.GetIfNotEmpty("receiptDate"));
            txd.TransactionDateTime = tReceiptDate;
            var gvc = new SepaGermanBankTransactionCode();
            // The business transaction type number becomes a German bank transaction code, stored
            // as a proprietary code with issuer DK.
            gvc.GVCode = jsTransaction.GetIfNotEmpty("businessTransactionTypeNumber");
            oEntry.TransactionCode.ProprietaryCode = gvc.ToString();
            oEntry.TransactionCode.ProprietaryIssuer = "DK";
            oEntry.AdditionalEntryInformation = jsTransaction.GetIfNotEmpty("businessTransactionTypeDisplayName"); //"Gutschrift"
            var jsPaymentInfo = jsTransaction["paymentInformation"] as JsonObject;
            if (jsPaymentInfo != null)
            {
                txd.EndToEndId = SepaUtil.EnforceIdentification(jsPaymentInfo.GetIfNotEmpty("endToEndId"));
                txd.MandateIdentification = jsPaymentInfo.GetIfNotEmpty("mandateId");
                // The creditor scheme id is always written to the creditor side, whatever the
                // direction of the payment.
                txd.Creditor.CreditorSchemeIdentification = jsPaymentInfo.GetIfNotEmpty("creditorCode");
                // The counterpart side is chosen by sign. A negative amount is outgoing, so the
                // creditor fields are filled; zero or positive amounts fill the debtor fields.
                var sCounterpart = nAmount < 0 ? txd.Creditor : txd.Debtor;
                var sCounterpartAccount = nAmount < 0 ? txd.CreditorAccount : txd.DebtorAccount;
                var sCounterpartAgent = nAmount < 0 ? txd.CreditorAgent : txd.DebtorAgent;
                var jsCounterpart = jsPaymentInfo["counterpart"] as JsonObject;
                if (jsCounterpart != null)
                {
                    sCounterpart.Name = jsCounterpart.GetIfNotEmpty("name");
                    sCounterpartAccount.IBAN = SepaIBAN.TryCapture(jsCounterpart.GetIfNotEmpty("iban"));
                    sCounterpartAgent.BIC = SepaBIC.TryCapture(jsCounterpart.GetIfNotEmpty("bic"));
                }
            }
            // bookingText is appended first, then remittanceInformation, to the remittance text.
            ScraperUtil.AppendRemittanceInformationText(txd, jsTransaction.GetIfNotEmpty("bookingText"));
            ScraperUtil.AppendRemittanceInformationText(txd, jsTransaction.GetIfNotEmpty("remittanceInformation"));
            return oEntry;
        }

        private ScraperAccount[] _DownloadProducts()
        {
            // this method downloads and converts the products and returns the list of products
            // The m_vAccounts object is assigned after return of this method and thus not yet set
            var vScraperAccounts = new List<ScraperAccount>();

            // product list without documents (would be nice to have alias names for online banking, our tests have returned null values for alias names)
            ScraperAccount _FindScraperAccount(string sProductId)
            {
                // Linear search by exact ProductId over the accounts built so far; the first match
                // wins.
                foreach (var scAcct in vScraperAccounts)
                {
                    if (scAcct.ProductId == sProductId)
                    {
                        return scAcct;
                    }
                }
                return null;
            }
            // A null request makes _PostJson issue a GET. The products array is read from
            // result.data, and an error throws.
            var jsList = (_PostJson(OVWURL + "products", null)["products"] as Json.JsonArray);
            if (jsList != null) {
                // Each array element is cast to a JsonObject as it is enumerated.
                foreach (Json.JsonObject jsProduct in jsList) {
                    var scAcct = new ScraperAccount();
                    scAcct.ProductId = jsProduct.GetIfNotEmpty("productId");
                    scAcct.ProductCategory = jsProduct.GetIfNotEmpty("productCategory");
                    scAcct.ProductName = jsProduct.GetIfNotEmpty("productName");
                    scAcct.ThirdPartyProduct = jsProduct.GetBool("thirdPartyProduct");
                    // Owner names are joined with "; ", so ["A","B"] becomes "A; B", and the
                    // result is passed through EnforceName.
                    if (jsProduct["ownerNames"] is Json.JsonArray jsOwnerNames && jsOwnerNames.Count > 0)
                    {
                        var sOwnerNames = String.Join("; ", jsOwnerNames.ToStringArray());
                        scAcct.OwnerName = SepaUtil.EnforceName(sOwnerNames);
                    }
                    scAcct.IBAN = SepaIBAN.TryCapture(jsProduct.GetIfNotEmpty("iban"));
                    scAcct.Currency = jsProduct.GetIfNotEmpty("currency");
                    if (jsProduct["originalBalance"] is Json.JsonObject jsCurrentBalance) {
                        // The balance amount arrives as text and is parsed with an unknown decimal
                        // format. This balance is what OnDownloadBalances reports for savings,
                        // fixed-term and loan products.
                        scAcct.BalanceValue = ScraperUtil.ParseValue(jsCurrentBalance.GetIfNotEmpty("amountValue"), ScraperDecimalFormat.Unknown);
                        scAcct.BalanceCurrency = jsCurrentBalance.GetIfNotEmpty("currency");
                        // use balance currency as account currency if not available
                        if (string.IsNullOrEmpty(scAcct.Currency) && !string.IsNullOrEmpty(scAcct.BalanceCurrency)) {
                            scAcct.Currency = scAcct.BalanceCurrency;
                        }
                    }
                    vScraperAccounts.Add(scAcct);
                    // For credit cards, the masked plastic number has each X replaced by '*' and
                    // is registered with the holder name under the product id. For example,
                    // "1234XXXXXXXX5678" becomes "1234********5678". Cards without a plastic
                    // number register nothing.
                    if (scAcct.ProductCategory == CREDIT_CARD) {
                        var sCardHolderName = jsProduct.GetIfNotEmpty("cardHolderName");
                        var sPlasticNumber = jsProduct.GetIfNotEmpty("plasticNumber");
                        if (!string.IsNullOrEmpty(sPlasticNumber))
                        {
                            var sCardNumber = sPlasticNumber.Replace('X', '*');
                            AddCardDetails(scAcct.ProductId, sCardHolderName, sCardNumber);
                        }
                    }
                }
            }
            // delivery settings include the participant product id (including account index), which is required for documents request
            _PostJson(DELIVERYURL + "participantData", null, out var participantData);
            // The non-throwing overload is used and its result ignored, so a failure here only
            // leaves the fallback id in place. customers is read from the top level of the
            // response, not from result.data.
            if (participantData != null) {
                if (participantData["customers"] is Json.JsonArray jsCustomers) {
                    foreach (Json.JsonObject jsCustomer in jsCustomers) {
                        jsList = jsCustomer["products"] as Json.JsonArray;
                        if (jsList != null) {
                            foreach (Json.JsonObject jsProduct in jsList) {
                                var product_id = jsProduct.GetIfNotEmpty("productId");
                                if (!string.IsNullOrEmpty(product_id))
                                {
                                    // Participant ids have the form productId-suffix, and the part
                                    // before the first hyphen is matched. For example, "123-100"
                                    // is matched to product "123". Ids without a hyphen, or
                                    // starting with one, are skipped, and a later match overwrites
                                    // an earlier one.
                                    var iPos = product_id.IndexOf('-');
                                    if (iPos > 0)
                                    {
                                        var sProductId = product_id.Substring(0, iPos);
                                        var scAccount = _FindScraperAccount(sProductId);
                                        if (scAccount != null)
                                        {
                                            scAccount.ParticipantProductId = product_id;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return vScraperAccounts.ToArray();
        }

        private static SepaAccount[] _ConvertProducts(ScraperAccount[] vScraperAccounts)
        {
            var vSepaAccounts = new List<SepaAccount>(vScraperAccounts.Length);
            foreach (var scAcct in vScraperAccounts)
            {
                // Third-party products never become SepaAccounts.
                if (!scAcct.ThirdPartyProduct) // private products
                {
                    var saAcct = new SepaAccount();
                    // Credit cards have no IBAN, so they carry the ProductId as OtherId, which
                    // _FindAcct matches later. Securities and unknown categories are skipped by
                    // continue.
                    switch (scAcct.ProductCategory)
                    {
                        case CASH_ACCOUNT:
                            saAcct.AccountType = SepaAccountType.Current;
                            break;
                        case CREDIT_CARD:
                            saAcct.AccountType = SepaAccountType.Other;
                            saAcct.OtherId = scAcct.ProductId;
                            break;
                        case FIXED_TERM_DEPOSIT:
                            saAcct.AccountType = SepaAccountType.Savings;
                            break;
                        case SAVINGS_ACCOUNT:
                            saAcct.AccountType = SepaAccountType.Savings;
                            break;
                        case LOAN:
                        case LOAN_SAP:
                            saAcct.AccountType = SepaAccountType.Loan;
                            break;
                        default:
                            continue;
                    }
                    saAcct.IBAN = scAcct.IBAN;
                    saAcct.Currency = scAcct.Currency;
                    saAcct.Name = scAcct.ProductName;
                    saAcct.Owner.Name = scAcct.OwnerName;
                    vSepaAccounts.Add(saAcct);
                }
            }
            return vSepaAccounts.ToArray();
        }

        private JsonObject _DownloadTransactions(ScraperAccount aAccount, DateTime tDateFrom, DateTime tDateTo, int nLimit)
        {
            // A product without an id cannot be queried and is reported as NotSupported through an
            // exception.
            if (string.IsNullOrEmpty(aAccount.ProductId))
            {
                throw new ScraperException(ScraperResult.NotSupported);
            }
            string sUrl;
            // Only cash, credit card and savings products have a transaction endpoint. Every other
            // category throws NotSupported.
            switch (aAccount.ProductCategory)
            {
                case CASH_ACCOUNT:
                    sUrl = APIURL + "accounts/transactions";
                    break;
                case CREDIT_CARD:
                    sUrl = APIURL + "credit-cards/transactions";
                    break;
                case SAVINGS_ACCOUNT:
                    sUrl = APIURL + "savings-accounts/transactions";
                    break;
                default:
                    throw new ScraperException(ScraperResult.NotSupported);
            }
            var jsData = new Json.JsonObject();
            jsData["productId"] = aAccount.ProductId;
            var oParams = new UrlQueryParams();
            // DateTime.MinValue means no bound, so that parameter is left out. The limit is always
            // sent, and categorizations are always turned off.
            if (tDateFrom != DateTime.MinValue)
            {
                oParams.Add("dateFrom", JsonDate.ToDateString(tDateFrom));
            }
            if (tDateTo != DateTime.MinValue)
            {
                oParams.Add("dateTo", JsonDate.ToDateString(tDateTo));
            }
            oParams.Add("limit", nLimit.ToString());
            oParams.Add("appendCategorizations", "false");
            // The product id goes in the POST body and the filters in the query string.
            // result.data is returned, and errors throw.
            return (JsonObject) _PostJson(sUrl + "?" + oParams, jsData);
        }

        private ScraperAccount _FindAcct(SepaAccount aAcct)
        {
            ScraperAccount scAcct = null;
            if (m_vAccounts != null) {
                foreach (var scAcct1 in m_vAccounts)
                {
                    // Each product is tested two ways: by IBAN together with currency when the
                    // SepaAccount has an IBAN, and by OtherId against ProductId. The first
                    // product, in load order, that passes either test is used.
                    if (!aAcct.IBAN.IsNull && scAcct1.IBAN == aAcct.IBAN && scAcct1.Currency == aAcct.Currency) {
                        scAcct = scAcct1;
                        break;
                    }
                    if (!string.IsNullOrEmpty(aAcct.OtherId) && scAcct1.ProductId == aAcct.OtherId) {
                        scAcct = scAcct1;
                        break;
                    }
                }
            }            
            if (scAcct == null) {
                // The error message shows the IBAN text, else the OtherId, else the literal
                // "null".
                var sAcctNumber = aAcct.IBAN.IBAN ?? aAcct.OtherId ?? "null";
                throw new ScraperException(new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Format("ScraperSessionCommerzbank_AcctNotFound", sAcctNumber), null));
            }
            return scAcct;
        }

        private SepaBalance _GetBookedBalance(JsonObject jsData, bool fThrow)
        {
            // The preference order is INTERIM_AVAILABLE, then INTERIM_BOOKED, then CLOSING_BOOKED.
            // Each of the first two is skipped if missing or dated after today; CLOSING_BOOKED is
            // taken without a date check. For example, INTERIM_AVAILABLE dated tomorrow with
            // INTERIM_BOOKED dated today gives INTERIM_BOOKED.
            var oBalance = _GetBalance(jsData, "INTERIM_AVAILABLE", SepaBalanceType.InterimBooked);
            if (oBalance == null || oBalance.Date.Date > DateTime.Today)
            {
                oBalance = _GetBalance(jsData, "INTERIM_BOOKED", SepaBalanceType.InterimBooked);
                if (oBalance == null || oBalance.Date.Date > DateTime.Today)
                {
                    oBalance = _GetBalance(jsData, "CLOSING_BOOKED", SepaBalanceType.InterimBooked);
                }
            }
            // Throws only when fThrow is set. Both callers pass false and handle null themselves.
            if (oBalance == null && fThrow)
            {
                throw new ScraperException(new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionCommerzbank_BalanceNotFound"), jsData.ToString()));
            }
            return oBalance;
        }

        private SepaBalance _GetBalance(JsonObject jsData, string sBalanceType, SepaBalanceType nBalanceType)
        {
            // Returns the first entry of the requested type, with the amount parsed from text. A
            // missing balances array or type gives null.
            var oBalances = jsData["balances"] as Json.JsonArray;
            if (oBalances != null)
            {
                foreach (Json.JsonObject jsBalance in oBalances)
                {
                    var sType = jsBalance.GetIfNotEmpty("balanceType");
                    if (sType == sBalanceType)
                    {
                        var sAmount = jsBalance.GetIfNotEmpty("balanceAmount.amount");
                        var sCurrency = jsBalance.GetIfNotEmpty("balanceAmount.currency");
                        var tDate = _ConvertDate(jsBalance.GetIfNotEmpty("referenceDate"));
                        // referenceDateTime is the fallback when referenceDate is missing. If both
                        // are missing, the date stays DateTime.MinValue.
                        if (tDate == DateTime.MinValue)
                        {
                            tDate = _ConvertDate(jsBalance.GetIfNotEmpty("referenceDateTime"));
                        }
                        return new SepaBalance(ScraperUtil.ParseValue(sAmount, ScraperDecimalFormat.Unknown), sCurrency, tDate, nBalanceType);
                    }
                }
            }
            return null;
        }

        private static Json.JsonObject _ConvertDocument(Json.JsonObject jsDocument)
        {
            // Ackd is the negation of documentStatus, so a document the API flags true is listed
            // as not acknowledged. The creation date is parsed in day-month-year order.
            return new Json.JsonObject() {
                ["FileTp"] = "SPDF",
                ["FileTtl"] = jsDocument.GetIfNotEmpty("documentTitle"),
                ["AddtlInf"] = jsDocument.GetIfNotEmpty("documentSubtitle"),
                ["CreDtTm"] = JsonDate.ToDateString(ScraperUtil.ParseDate(jsDocument.GetIfNotEmpty("documentCreationDate"), "DMY")), // 25.07.2023
                ["Ackd"] = ! jsDocument.GetBool("documentStatus"), // false ("neu"="ungelesen"=true)
                ["ElctrncStmtId"] = jsDocument.GetIfNotEmpty("documentIdentifier")
            };
        }

        private static DateTime _ConvertDate(string sDate)
        {
            // A missing date gives DateTime.MinValue, which callers treat as "no date".
            if (string.IsNullOrEmpty(sDate)) {
                return DateTime.MinValue;
            }
            if (sDate.Length > 10)
            {
                // A date-time value keeps only its leading ten characters, so a timestamp is cut
                // down to its date before parsing as year-month-day.
                sDate = sDate.Substring(0, 10);
            }
            return SwiftDate.TryParse(sDate, SwiftDateFormat.SwiftDateYYYYMMDD).ToDateTime();
        }
        // this is an internal overload for HTTP POST

        private ScraperResult _PostJson(string sUrl, Json.JsonObject jsRequest, out Json.JsonValue jsResponse)
        {
            // A null request body means a GET; otherwise the body is POSTed. In both cases the
            // response is cast to a JsonObject.
            if (jsRequest == null) {
                jsResponse = (JsonObject) HttpGetJson(sUrl, null);
            } else {
                jsResponse = (JsonObject) HttpPostJson(sUrl, jsRequest);
            }
            // check for known errors
            var oResult = ScraperResult.Success;
            // Only the first entry of error.errors is inspected, by its messageId. A response
            // without an error object is Success even when the HTTP status was an error.
            if (jsResponse["error"] is Json.JsonObject jsError) {
                var jsErrors = jsError["errors"] as Json.JsonArray;
                if (jsErrors != null && jsErrors.Count > 0) {
                    string sError = (jsErrors[0] as JsonObject)?.GetIfNotEmpty("messageId");
                    switch (sError)
                    {
                        case "tan.message.push.expired":
                            oResult = new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get("ScraperSessionCommerzbank_PushExpired"), jsResponse.ToString());
                            break;
                        case "tan.message.push.still.pending":
                            // Still pending is returned as a NoTAN challenge, so the caller can
                            // call OnContinueLogin again.
                            oResult = new ScraperResult(ScraperResultChallengeType.NoTAN, Txt.Get("ScraperSessionCommerzbank_PromptPushTan"), null);
                            break;
                        case "ccb.validationexception":
                            oResult = new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get("ScraperSessionCommerzbank_ValidationException"), jsResponse.ToString());
                            break;
                        default:
                            // Unknown message ids give a general Failure, with the id as the
                            // message and the response attached.
                            oResult = new ScraperResult(ScraperResultCode.Failure, sError, jsResponse.ToString());
                            break;
                    }
                }
            }
            return oResult;
        }

        // this is an internal overload that throws errors when result is not as expected
        private JsonValue _PostJson(string sUrl, Json.JsonObject jsRequest)
        {
            // Any non-success result, including a pending push, is raised as a ScraperException.
            var oScraperResult = _PostJson(sUrl, jsRequest, out var jsResponse);
            if (!oScraperResult.IsSuccess)
            {
                throw new ScraperException(oScraperResult);
            }
            // Callers get only result.data. If it is missing or JSON null, a ScraperFailure
            // exception carries the whole response.
            var jsResult = jsResponse["result.data"];
            if (jsResult == null || jsResult.JsonType == JsonType.Null)
            {
                throw new ScraperException(new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionCommerzbank_DataNotFound"), jsResponse.ToString()));
            }
            return jsResult;
        }

        /// <summary>
        /// Holds one product from the products list. ParticipantProductId is added afterwards from
        /// the delivery settings, and the balance fields come from the product's originalBalance.
        /// </summary>
        private class ScraperAccount
        {
            public string ProductId;
            public string ParticipantProductId;
            public string ProductCategory;
            public string ProductName;
            public bool ThirdPartyProduct;
            public string OwnerName;
            public SepaIBAN IBAN;
            public string Currency;
            public decimal BalanceValue;
            public string BalanceCurrency;
        }
    }
}
