/*
 * Logs in to a credit card web banking site through a chain of JSON flow posts, then answers
 * balance, statement and PDF document requests for the card accounts it finds. OnLogin, and
 * OnContinueLogin after an SMS-TAN challenge, leave the session's uniquekey header value, the card
 * account list, and per-account transactions and masked card numbers in fields; the download
 * methods read those fields, so a login must come first. A TAN challenge can also come up while
 * transactions are paged in; the account (and for statements the start date) is then parked in the
 * pending fields and resumed by OnContinueLogin or OnContinueDownloadStatement. Almost every
 * request is checked twice, first on the raw text by GetFailureResultIfAny and then on the parsed
 * Result object by _GetErrorIfAny. OnSave and OnLoad move the state through a JsonObject between
 * calls.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Diagnostics;

using Galvira.Json;
using Galvira.Interweb;
using Galvira.Sepa;

namespace Galvira.Scraper
{
    /// <summary>
    /// Scraper session for the bank's card accounts. Instance state lives in the m_ fields and is
    /// written and read back by OnSave and OnLoad, so each continuation call starts from the values
    /// the previous call left behind.
    /// </summary>
    public class ScraperSessionBarclays : ScraperSession
    {
        /// <summary>
        /// Number of transactions asked for per GetTransactions page. It is sent as both PageSize
        /// and Take, and page n skips n * 50 entries, so page 2 starts at entry 100.
        /// </summary>
        private const int PAGE_SIZE = 50;

        /// <summary>
        /// Size in days of the transaction window fetched at login. OnDownloadStatement only
        /// fetches again when the caller asks for an earlier start than this.
        /// </summary>
        private const int MAX_STATEMENT_DAYS = 90;

        /// <summary>
        /// Name of the cookie that carries the browser tracking token. It is set from the contact
        /// before login and read back after AfterLogin.
        /// </summary>
        private const string BROWSER_TRACKING_COOKIE = "VB_BTID";

        /// <summary>
        /// Lower bound used when filtering transactions for a statement: any booking date earlier
        /// than this is kept no matter what start date was asked for.
        /// </summary>
        private static readonly DateTime EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Set only while a login TAN challenge is open: OnLogin stores it after SendOTP succeeds,
        /// and OnContinueLogin clears it before posting the TAN. When it is non-empty,
        /// OnContinueLogin takes the login branch.
        /// </summary>
        private string m_sUserName;

        /// <summary>
        /// Masked mobile number from the customer record, kept together with m_sUserName and sent
        /// back as MaskedSelectedMobileNumber when the login TAN is posted.
        /// </summary>
        private string m_sMaskedMobilePhoneNumber;

        /// <summary>
        /// Card accounts only: _GetAccountList drops every entry whose AccountType is not "Card".
        /// Each entry is the raw account JSON and is also posted back unchanged as the Account of
        /// later requests.
        /// </summary>
        private JsonArray m_jsAccountList;

        /// <summary>
        /// Value of the uniquekey header. It starts as the key scraped from the login page and is
        /// replaced by the key returned once authentication succeeds; every later request sends the
        /// latest value.
        /// </summary>
        private string m_sUniqueKey;

        /// <summary>
        /// JSON object that maps an account Number to the array of transactions fetched for it. A
        /// key that is present means the account is done, which is how GetAllAccountsTransactions
        /// skips accounts on resume.
        /// </summary>
        private JsonObject m_jsAccountsTransactions;

        /// <summary>
        /// JSON object that maps an account Number to the distinct masked card numbers seen in its
        /// transactions. The 16-digit OtherId of a SepaAccount is matched against these masks.
        /// </summary>
        private JsonObject m_jsAccountsMaskedCardNumbers;

        /// <summary>
        /// Statement list from the last GetStatementsTransaction call. It is reused by
        /// OnDownloadDocument when m_sStatementListAccountNumber names the same account.
        /// </summary>
        private JsonArray m_jsStatementList;

        // account number of the cached statement list
        private string m_sStatementListAccountNumber;

        // account number
        private string m_sPendingAccountNumber;

        /// <summary>
        /// OtherId of the account whose statement download is waiting for a TAN.
        /// OnContinueDownloadStatement builds the returned statement's account from it and then
        /// clears it.
        /// </summary>
        private string m_aPendingAcct;

        /// <summary>
        /// Round-trip ("o") formatted start date of the parked statement download.
        /// OnContinueDownloadStatement both fetches from it and filters the transactions by it.
        /// </summary>
        private string m_sPendingFromDate;

        public ScraperSessionBarclays() { }

        public override void OnLoad(JsonObject js)
        {
            // Each key written by OnSave is read back here. A missing key resets the field to
            // null, and the as-casts give null when the stored value is not an array or object of
            // the expected kind.
            if (js.HasOwnProperty("m_sUserName")) { m_sUserName = js["m_sUserName"].ValueAsString; } else { m_sUserName = null; }
            if (js.HasOwnProperty("m_sMaskedMobilePhoneNumber")) { m_sMaskedMobilePhoneNumber = js["m_sMaskedMobilePhoneNumber"].ValueAsString; } else { m_sMaskedMobilePhoneNumber = null; }
            if (js.HasOwnProperty("m_jsAccountList")) { m_jsAccountList = js["m_jsAccountList"] as JsonArray; } else { m_jsAccountList = null; }
            if (js.HasOwnProperty("m_sUniqueKey")) { m_sUniqueKey = js["m_sUniqueKey"].ValueAsString; } else { m_sUniqueKey = null; }
            if (js.HasOwnProperty("m_jsAccountsTransactions")) { m_jsAccountsTransactions = js["m_jsAccountsTransactions"] as JsonObject; } else { m_jsAccountsTransactions = null; }
            if (js.HasOwnProperty("m_jsAccountsMaskedCardNumbers")) { m_jsAccountsMaskedCardNumbers = js["m_jsAccountsMaskedCardNumbers"] as JsonObject; } else { m_jsAccountsMaskedCardNumbers = null; }
            if (js.HasOwnProperty("m_sPendingAccountNumber")) { m_sPendingAccountNumber = js["m_sPendingAccountNumber"].ValueAsString; } else { m_sPendingAccountNumber = null; }
            if (js.HasOwnProperty("m_jsStatementList")) { m_jsStatementList = js["m_jsStatementList"] as JsonArray; } else { m_jsStatementList = null; }
            if (js.HasOwnProperty("m_aPendingAcct")) { m_aPendingAcct = js["m_aPendingAcct"].ValueAsString; } else { m_aPendingAcct = null; }
            if (js.HasOwnProperty("m_sPendingFromDate")) { m_sPendingFromDate = js["m_sPendingFromDate"].ValueAsString; } else { m_sPendingFromDate = null; }
        }

        public override void OnSave(JsonObject js)
        {
            // Written under the same names OnLoad reads. m_sStatementListAccountNumber is not
            // among them, so after a reload it starts out null.
            js["m_sUserName"] = m_sUserName;
            js["m_sMaskedMobilePhoneNumber"] = m_sMaskedMobilePhoneNumber;
            js["m_jsAccountList"] = m_jsAccountList;
            js["m_sUniqueKey"] = m_sUniqueKey;
            js["m_jsAccountsTransactions"] = m_jsAccountsTransactions;
            js["m_jsAccountsMaskedCardNumbers"] = m_jsAccountsMaskedCardNumbers;
            js["m_sPendingAccountNumber"] = m_sPendingAccountNumber;
            js["m_jsStatementList"] = m_jsStatementList;
            js["m_aPendingAcct"] = m_aPendingAcct;
            js["m_sPendingFromDate"] = m_sPendingFromDate;
        }

        public override ScraperResult OnLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
        {
            vAccts = null;
            // Both the user id and the password are required. An empty value fails at once, before
            // any request or cookie is set.
            var sUserId = (string)jsCredential[CREDENTIAL_USERID];
            var sPassword = (string)jsCredential[CREDENTIAL_PASSWORD];
            if (string.IsNullOrEmpty(sUserId) || string.IsNullOrEmpty(sPassword))
            {
                return ScraperResult.Failure;
            }
            // The tracking token kept on the contact is sent as a cookie before the first request,
            // so the GET of the login page already carries it. The Uri is only used for its Host.
            var aBarclaysContact = Contact as ScraperContactBarclays;
            var sBrowserTrackingToken = aBarclaysContact.BrowserTrackingToken;
            if (!string.IsNullOrEmpty(sBrowserTrackingToken))
            {
                var loginBaseAddress = new Uri("https://banking.easybank.de");
                base.SetCookie(BROWSER_TRACKING_COOKIE, sBrowserTrackingToken, "/", loginBaseAddress.Host);
            }

            // During login (GET request), website will store information like Affinity Cookies, etc in the cookie jar.
            // Subsequent requests use it while interacting with the website.

            var sLoginUrl = "https://banking.easybank.de/login";
            // The login page GET fills the cookie jar (affinity and XSRF cookies among them) and
            // returns the HTML from which the first uniquekey is scraped.
            var aLoginGetRequest = base.CreateRequest(sLoginUrl, "GET");
            HttpSendRequest(aLoginGetRequest, true);

            var sResponse = base.ContentToString(aLoginGetRequest.ResponseData);

            // Retrieve Affinity Cookies (ARRAffinity, ARRAffinitySameSite) from login (Get request) response.
            // Scraper cookie jar should already store these cookies, but for safety reasons set it again.
            _SetAffinityCookies(aLoginGetRequest, new Uri(sLoginUrl));

            // Get unique key value from the login (GET request) response content
            var sUniqueKey = _GetLoginUniqueKey(sResponse);
            if (string.IsNullOrEmpty(sUniqueKey))
            {
                // Without the key no flow post can be made. The failure carries the page text as
                // its detail.
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"), sResponse);
            }

            // AJAX-style headers that are sent with every login flow post. The same list is reused
            // below, and only its uniquekey entry is swapped once authentication returns a new
            // key.
            var vHeaders = new List<HttpHeader>();
            vHeaders.Add(new HttpHeader("Accept", "application/json, text/plain, */*"));
            vHeaders.Add(new HttpHeader("Origin", "https://banking.easybank.de"));
            vHeaders.Add(new HttpHeader("Referer", "https://banking.easybank.de/login"));
            vHeaders.Add(new HttpHeader("X-Requested-With", "XMLHttpRequest"));
            vHeaders.Add(new HttpHeader("pcid", ""));
            vHeaders.Add(new HttpHeader("uniquekey", sUniqueKey));


            // for XSRF
            var sXsrfToken = base.GetCookie("XSRF-TOKEN");
            // The XSRF cookie is stored percent-escaped, so Uri.UnescapeDataString turns sequences
            // such as %3D back into '=' before the value goes into the x-xsrf-token header. No
            // header is added when the cookie is absent.
            if (!string.IsNullOrEmpty(sXsrfToken))
            {
                vHeaders.Add(new HttpHeader("x-xsrf-token", Uri.UnescapeDataString(sXsrfToken)));
            }

            const string sLoginTransactionUrl = "https://banking.easybank.de/services/flow/LoginTransaction";
            // Opens the login flow with an empty JSON body. Only error checks are made on the
            // reply, and nothing from it is used afterwards.
            var sLoginTransactionResponse = base.HttpPost(sLoginTransactionUrl, "application/json", "{}", null, vHeaders.ToArray());
            // First check: the raw text, which may be an HTML page with an embedded error. Second
            // check: the parsed Result object. Both return the failure unchanged to the caller.
            ScraperResult aFailure = GetFailureResultIfAny(sLoginTransactionResponse);
            if (aFailure != null)
            {
                return aFailure;
            }
            var aErrorResult = _GetErrorIfAny(JsonObject.Parse(sLoginTransactionResponse));
            if (aErrorResult != null)
            {
                return aErrorResult;
            }

            // Credentials go in the first-level step, together with the tracking token, which may
            // be null when the contact has none yet.
            var jsFirstLevelPost = _FirstLevelPost(sUserId, sPassword, sBrowserTrackingToken);

            const string sFirstLevelNextUrl = "https://banking.easybank.de/services/flow/logintransaction/firstlevel/next";
            var sFirstLevelNextResponse = base.HttpPost(sFirstLevelNextUrl, "application/json", jsFirstLevelPost.ToString(), null, vHeaders.ToArray());
            aFailure = GetFailureResultIfAny(sFirstLevelNextResponse);
            if (aFailure != null)
            {
                return aFailure;
            }

            var jsResponse = JsonObject.Parse(sFirstLevelNextResponse);
            aErrorResult = _GetErrorIfAny(jsResponse);
            if (aErrorResult != null)
            {
                return aErrorResult;
            }

            // NextFlowItemType picks the path: "OTPSecurity" leads to an SMS-TAN challenge,
            // "SuccessfulAuthentication" goes straight on, and any other value ends in a failure
            // asking for a one-time login on the website.
            var sNextFlowItemType = _GetNextFlowItemType(jsResponse);
            if (sNextFlowItemType == null)
            {
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"), null);
            }

            // The user name echoed in the response's Request is the one used in every later login
            // post, not the raw credential.
            var sUserName = _GetUserName(jsResponse);
            if (sUserName == null)
            {
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"), null);
            }

            var jsCustomer = _GetCustomer(jsResponse);
            // Called even when the response has no Customer, in which case all user details are
            // reset to null.
            SetUserDetails(jsCustomer);

            // Some times barclays will replace the browser tracking token with a new value,
            // we need to replace it with the updated token when required, also to store in the bank contact.
            var sNewBrowserTrackingToken = _GetBrowserTrackingToken(jsResponse);
            // An empty token in the response keeps the old one for the AfterLogin post. A new
            // token is written to the contact at once, even if the login fails later.
            if (string.IsNullOrEmpty(sNewBrowserTrackingToken))
            {
                sNewBrowserTrackingToken = sBrowserTrackingToken;
            }
            else
            {
                aBarclaysContact.BrowserTrackingToken = sNewBrowserTrackingToken;
            }

            if (string.Equals(sNextFlowItemType, "OTPSecurity"))
            {
                // The login-page key is stored here because OnContinueLogin needs it for the
                // uniquekey header of the TAN post. The key from the response is only taken in the
                // success path.
                m_sUniqueKey = sUniqueKey;

                // The SendOTP body carries OtpTransactionType 1. The SendOTP call made during a
                // transaction download posts an empty body instead.
                var jsSendOTPPost = _SendOTPPost();

                const string sOTPSecurityUrl = "https://banking.easybank.de/call/directive/VbOtpboxDirective/SendOTP";
                var sOTPSecurityResponse = base.HttpPost(sOTPSecurityUrl, "application/json; charset=utf-8", jsSendOTPPost.ToString(), "UTF-8", vHeaders.ToArray());
                ScraperResult aOTPSecurityFailure = GetFailureResultIfAny(sOTPSecurityResponse);
                if (aOTPSecurityFailure != null)
                {
                    return aOTPSecurityFailure;
                }

                var jsOTPSecurityResponse = JsonObject.Parse(sOTPSecurityResponse);
                var aErrorResultOTP = _GetErrorIfAny(jsOTPSecurityResponse);
                if (aErrorResultOTP != null)
                {
                    return aErrorResultOTP;
                }

                var sRefNumber = _GetReference(jsOTPSecurityResponse);
                if (sRefNumber == null)
                {
                    return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"), null);
                }
                // The user name is stored only after the SMS was sent and a reference came back.
                // Its presence is what marks the session as waiting for a login TAN.
                m_sUserName = sUserName;
                m_sMaskedMobilePhoneNumber = _GetMaskedMobilePhoneNumber(jsCustomer);
                // Returns a SimpleTAN challenge whose text shows the SMS reference number. vAccts
                // stays null, and nothing about accounts is stored yet.
                return new ScraperResult(ScraperResultChallengeType.SimpleTAN, "mTAN-Referenznummer: " + sRefNumber + ", für die Funktion Zwei-Faktor-Authentifizierung.");
            }

            if (!string.Equals(sNextFlowItemType, "SuccessfulAuthentication"))
            {
                return new ScraperResult(ScraperResultCode.ScraperFailure, "Bitte melden Sie sich einmalig über die Webseiten der Barclaycard an.");
            }

            // After direct success the response carries a fresh key. It replaces the login-page
            // key both in the header list and in m_sUniqueKey, so every later call uses it.
            var sNewUniqueKey = _GetUniqueKey(jsResponse);
            if (sNewUniqueKey == null)
            {
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"), null);
            }
            vHeaders.RemoveAll(aHeader => string.Equals(aHeader.Name, "uniquekey", StringComparison.OrdinalIgnoreCase));
            vHeaders.Add(new HttpHeader("uniquekey", sNewUniqueKey));
            m_sUniqueKey = sNewUniqueKey;

            // A null mobile number and a null OTP object leave the OTP-only fields out of the
            // AfterLogin body.
            var aLoginResult = AfterSuccessfulAuthentication(sUserName, sPassword, sNewUniqueKey, null, null, sNewBrowserTrackingToken, vHeaders);
            // The card accounts read from RetailLanding are handed out; the caller keeps them
            // only on success.
            vAccts = _GetSepaAccounts(m_jsAccountList);
            return aLoginResult;
        }

        protected ScraperResult AfterSuccessfulAuthentication(string sUserName, string sPassword, string sUniqueKey, string sMaskedSelectedMobileNumber, JsonObject jsOTPPassword, string sBrowserTrackingToken, List<HttpHeader> vHeaders)
        {
            // Builds the AfterLogin body. The OTP fields are added only when the caller passes an
            // OTP object from the TAN step.
            var jsAfterLoginPost = _AfterLoginPost(sUserName, sPassword, sMaskedSelectedMobileNumber, jsOTPPassword, sBrowserTrackingToken);

            const string sAfterLoginUrl = "https://banking.easybank.de/call/flow/Login/AfterLogin";
            // AfterLogin completes the login. Its reply is only checked for errors; the account
            // data comes from the RetailLanding post that follows.
            var sAfterLoginResponse = base.HttpPost(sAfterLoginUrl, "application/json", jsAfterLoginPost.ToString(), "UTF-8", vHeaders.ToArray());
            ScraperResult aFailure = GetFailureResultIfAny(sAfterLoginResponse);
            if (aFailure != null)
            {
                return aFailure;
            }

            var aErrorResult = _GetErrorIfAny(JsonObject.Parse(sAfterLoginResponse));
            if (aErrorResult != null)
            {
                return aErrorResult;
            }

            // Barclays will assign new browser tracking token.
            // This new browser tracking token will be send in GetAccoutList request in next steps,
            // so we need to retrieve the value from the cookie jar and store in bank contact.
            //
            // Note that these synchronous requests are passed to interweb, where it will handle the cookies.
            // Hence to initiate another GET request we don't need to sent the Cookie headers.
            var sUpdatedBrowserTrackingToken = base.GetCookie(BROWSER_TRACKING_COOKIE);
            if (!string.IsNullOrEmpty(sUpdatedBrowserTrackingToken))
            {
                (Contact as ScraperContactBarclays).BrowserTrackingToken = sUpdatedBrowserTrackingToken;
            }

            const string sRetailLandingUrl = "https://banking.easybank.de/services/flow/RetailLanding";
            // RetailLanding is posted with the login headers and a JSON content type. Its
            // InitialCallResponses hold the account list, and each entry must pass the error check
            // first.
            var sRetailLandingResponse = base.HttpPost(sRetailLandingUrl, "application/json", "{}", null, vHeaders.ToArray());
            ScraperResult aRetailLandingFailure = GetFailureResultIfAny(sRetailLandingResponse);
            if (aRetailLandingFailure != null)
            {
                return aRetailLandingFailure;
            }

            var jsRetailLandingResponse = JsonObject.Parse(sRetailLandingResponse);
            var aRetailLandingErrorResult = _GetErrorIfAny(jsRetailLandingResponse);
            if (aRetailLandingErrorResult != null)
            {
                return aRetailLandingErrorResult;
            }

            aRetailLandingErrorResult = _GetErrorInInitialCallResponsesIfAny(jsRetailLandingResponse);
            if (aRetailLandingErrorResult != null)
            {
                return aRetailLandingErrorResult;
            }

            ScraperResult aError;
            // A null list always comes with aError set, because every null return in
            // _GetAccountList fills it; the trace line only logs the size before the error is
            // returned.
            var jsAccountList = _GetAccountList(jsRetailLandingResponse, out aError);
            if (jsAccountList == null)
            {
                TraceLine(TraceLevel.Info, "---- Empty account list ----");
            }
            else
            {
                TraceLine(TraceLevel.Info, $"---- Account list size {jsAccountList.Count} ----");
            }

            if (aError != null)
            {
                return aError;
            }

            // Fresh containers are filled by the download. They replace the session fields only
            // once the download has either succeeded or stopped at a TAN challenge.
            var jsAccountsTransactions = new JsonObject();
            var jsAccountsMaskedCardNumbers = new JsonObject();
            string sPendingAccountNumber;
            // No TAN and no pending account here: every account is fetched with
            // GetAccountTransactions. The first account that asks for a TAN stops the loop, and
            // its Number comes back in sPendingAccountNumber.
            var aDownloadResult = GetAllAccountsTransactions(jsAccountList, sUniqueKey, null, jsAccountsTransactions, jsAccountsMaskedCardNumbers, null, out sPendingAccountNumber);
            // A challenge is not treated as a failure: the partial results are stored below so
            // that OnContinueLogin can resume from the pending account.
            if (aDownloadResult.Code != ScraperResultCode.ChallengeResponseNeeded && aDownloadResult.Code != ScraperResultCode.Success)
            {
                return aDownloadResult;
            }

            m_jsAccountList = jsAccountList;
            m_jsAccountsTransactions = jsAccountsTransactions;
            m_jsAccountsMaskedCardNumbers = jsAccountsMaskedCardNumbers;
            m_sPendingAccountNumber = sPendingAccountNumber;

            return aDownloadResult;
        }

        public override ScraperResult OnContinueLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
        {
            vAccts = null;
            var sOTPPassword = (string)jsCredential[CREDENTIAL_CHALLENGERESPONSE];
            // Exactly one continuation must be open. Either m_sUserName is set (login TAN) or
            // m_sPendingAccountNumber is set (transaction TAN). Both empty or both set fails, and
            // so does an empty TAN.
            if (string.IsNullOrEmpty(sOTPPassword) || (string.IsNullOrEmpty(m_sPendingAccountNumber) && string.IsNullOrEmpty(m_sUserName)) || (!string.IsNullOrEmpty(m_sPendingAccountNumber) && !string.IsNullOrEmpty(m_sUserName)))
            {
                return ScraperResult.Failure;
            }

            if (!string.IsNullOrEmpty(m_sUserName))
            {
                var sUserName = m_sUserName;
                var sMaskedSelectedMobileNumber = m_sMaskedMobilePhoneNumber;
                // Cleared before the request, so a failed TAN post cannot be answered again
                // through this branch. A retry then fails the check above unless a transaction TAN
                // is pending.
                m_sUserName = null;
                m_sMaskedMobilePhoneNumber = null;

                var vHeaders = new List<HttpHeader>();
                vHeaders.Add(new HttpHeader("Accept", "application/json, text/plain, */*"));
                vHeaders.Add(new HttpHeader("Origin", "https://banking.easybank.de"));
                vHeaders.Add(new HttpHeader("Referer", "https://banking.easybank.de/login"));
                vHeaders.Add(new HttpHeader("X-Requested-With", "XMLHttpRequest"));
                vHeaders.Add(new HttpHeader("pcid", ""));
                // The key stored by OnLogin is sent when present. If it is missing, the header is
                // simply left out.
                if (!string.IsNullOrEmpty(m_sUniqueKey))
                {
                    vHeaders.Add(new HttpHeader("uniquekey", m_sUniqueKey));
                }

                var sXsrfToken = base.GetCookie("XSRF-TOKEN");
                if (!string.IsNullOrEmpty(sXsrfToken))
                {
                    vHeaders.Add(new HttpHeader("x-xsrf-token", Uri.UnescapeDataString(sXsrfToken)));
                }

                // The TAN goes into OTPPassword with an empty password field, together with the
                // stored user name and masked mobile number.
                var jsOTPSecurityPost = _OTPSecurity(sUserName, sMaskedSelectedMobileNumber, sOTPPassword);

                const string sOTPSecurityNextUrl = "https://banking.easybank.de/services/flow/logintransaction/otpsecurity/next";
                var sOTPSecurityNextResponse = base.HttpPost(sOTPSecurityNextUrl, "application/json; charset=utf-8", jsOTPSecurityPost.ToString(), "UTF-8", vHeaders.ToArray());
                ScraperResult aFailure1 = GetFailureResultIfAny(sOTPSecurityNextResponse);
                if (aFailure1 != null)
                {
                    return aFailure1;
                }

                var jsOTPSecurityNextResponse = JsonObject.Parse(sOTPSecurityNextResponse);
                var aErrorResult = _GetErrorIfAny(jsOTPSecurityNextResponse);
                if (aErrorResult != null)
                {
                    return aErrorResult;
                }

                // The OTP object echoed in the response's Request is passed on to AfterLogin,
                // which marks its body as an OTP authentication.
                var jsOTPPassword = _GetOTPPassword(jsOTPSecurityNextResponse);
                // As in the direct success path, the key returned here replaces the login-page key
                // for all later requests.
                var sNewUniqueKey = _GetUniqueKey(jsOTPSecurityNextResponse);
                if (sNewUniqueKey == null)
                {
                    return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"), null);
                }
                vHeaders.RemoveAll(aHeader => string.Equals(aHeader.Name, "uniquekey", StringComparison.OrdinalIgnoreCase));
                vHeaders.Add(new HttpHeader("uniquekey", sNewUniqueKey));
                m_sUniqueKey = sNewUniqueKey;

                var aBarclaysContact = Contact as ScraperContactBarclays;
                var jsNewBrowserTrackingToken = _GetBrowserTrackingToken(jsOTPSecurityNextResponse);
                if(!string.IsNullOrEmpty(jsNewBrowserTrackingToken))
                {
                    aBarclaysContact.BrowserTrackingToken = jsNewBrowserTrackingToken;
                }

                // The password is passed as an empty string because only the OTP object
                // authenticates this AfterLogin post. The token from this response, possibly null,
                // is sent as BrowserTrackingToken.
                ScraperResult aDownloadResult = AfterSuccessfulAuthentication(sUserName, "", sNewUniqueKey, sMaskedSelectedMobileNumber, jsOTPPassword, jsNewBrowserTrackingToken, vHeaders);
                vAccts = _GetSepaAccounts(m_jsAccountList);
                return aDownloadResult;
            }

            string sPendingAccountNumber;
            // Transaction-TAN branch. The pending account is fetched again with the TAN wrapped by
            // _GetTwoFactorAuthentication, and the remaining accounts follow; already fetched
            // accounts are skipped because their key exists in m_jsAccountsTransactions.
            var aResult = GetAllAccountsTransactions(m_jsAccountList, m_sUniqueKey, _GetTwoFactorAuthentication(sOTPPassword), m_jsAccountsTransactions, m_jsAccountsMaskedCardNumbers, m_sPendingAccountNumber, out sPendingAccountNumber);
            if (aResult.Code != ScraperResultCode.ChallengeResponseNeeded && aResult.Code != ScraperResultCode.Success)
            {
                return aResult;
            }

            // Holds the next account that asked for a TAN, or null when every account is done.
            m_sPendingAccountNumber = sPendingAccountNumber;
            vAccts = _GetSepaAccounts(m_jsAccountList);

            return aResult;
        }

        public override ScraperResult OnDownloadBalances(out SepaBalance[] vaBalances, SepaAccount aAcct)
        {
            vaBalances = null;
            var sOtherId = aAcct.OtherId;
            // OtherId must be exactly 16 digits. It is matched character by character against the
            // masked card numbers gathered from transactions.
            if (string.IsNullOrEmpty(sOtherId) || (sOtherId.Length != 16) || !SepaUtil.IsNumeric(sOtherId))
            {
                TraceLine(TraceLevel.Error, $"---- OtherId {sOtherId} ----");
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_InvalidCreditCardNo"));
            }

            // If no mask matches, a list with a single account still answers. With two or more
            // accounts and no match, the call fails.
            var jsAccount = _GetAccount(m_jsAccountList, m_jsAccountsMaskedCardNumbers, sOtherId);
            if (jsAccount == null)
            {
                jsAccount = _GetDefaultAccount(m_jsAccountList);
            }
            if (jsAccount == null)
            {
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_ErrorProductNotFound"));
            }

            // Credit Line = TotalCreditLimit
            // Balance = CurrentBalance
            // AvailableBalance = Credit Line - Balance

            var aCreditLine = _GetSepaAmount(jsAccount, "TotalCreditLimit");
            var aBalance = _GetSepaAmount(jsAccount, "CurrentBalance");
            var aAvailable = new SepaAmount();
            // For example, TotalCreditLimit 2000 and CurrentBalance 350 give an available amount
            // of 1650, in the credit line's currency. Both fields must be present on the account,
            // because both amounts are dereferenced.
            aAvailable.SetValue(aCreditLine.Value - aBalance.Value);
            aAvailable.Currency = aCreditLine.Currency;

            // Both balances carry the credit line with CreditLineIncluded false. Their date is
            // taken from DateTime.Now in _GetSepaBalance.
            vaBalances = new SepaBalance[2]
                             {
                                 _GetSepaBalance(aBalance, SepaBalanceType.ClosingBooked, aCreditLine, false),
                                 _GetSepaBalance(aAvailable, SepaBalanceType.ClosingAvailable, aCreditLine, false)
                             };

            return ScraperResult.Success;
        }

        public override ScraperResult OnDownloadStatement(out SepaStatement aStmt, SepaAccount aAcct, DateTime tFromDate)
        {
            aStmt = null;
            var sOtherId = aAcct.OtherId;
            if (string.IsNullOrEmpty(sOtherId) || (sOtherId.Length != 16) || !SepaUtil.IsNumeric(sOtherId))
            {
                TraceLine(TraceLevel.Error, $"---- OtherId {sOtherId} ----");
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_InvalidCreditCardNo"));
            }

            var jsAccount = _GetAccount(m_jsAccountList, m_jsAccountsMaskedCardNumbers, sOtherId);
            if (jsAccount == null)
            {
                jsAccount = _GetDefaultAccount(m_jsAccountList);
            }
            if (jsAccount == null)
            {
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_ErrorProductNotFound"));
            }

            var today = DateTime.Today; // could be anytime of the day, we need the day for comparisions
            var maxToDate = today.AddDays(-MAX_STATEMENT_DAYS);
            // The login fetched transactions back to today minus 90 days. Only an earlier start
            // date triggers a new fetch from tFromDate, which replaces the cached array for this
            // account. Otherwise the cache is used as it is.
            if (tFromDate < maxToDate)
            {
                var sAccountNumber = jsAccount["Number"].ValueAsString;
                // The "o" round-trip format lets OnContinueDownloadStatement parse the same
                // instant back with RoundtripKind.
                var sFromDate = tFromDate.ToString("o");
                var aResult = GetAccountTransactions(jsAccount, sAccountNumber, m_sUniqueKey, m_jsAccountsTransactions, m_jsAccountsMaskedCardNumbers, sFromDate);
                // On a challenge the account, start date and OtherId are parked for
                // OnContinueDownloadStatement. The challenge result itself is returned by the
                // IsSuccess check below.
                if (aResult.Code == ScraperResultCode.ChallengeResponseNeeded)
                {
                    m_sPendingAccountNumber = sAccountNumber;
                    m_sPendingFromDate = sFromDate;
                    m_aPendingAcct = sOtherId;
                }
                if (!aResult.IsSuccess)
                {
                    return aResult;
                }
            }

            // The statement holds the two balances, then every cached transaction booked on or
            // after tFromDate.
            aStmt = new SepaStatement("Rpt");
            aStmt.Account = aAcct;

            var aCreditLine = _GetSepaAmount(jsAccount, "TotalCreditLimit");
            var aBalance = _GetSepaAmount(jsAccount, "CurrentBalance");
            var aAvailable = new SepaAmount();
            aAvailable.SetValue(aCreditLine.Value - aBalance.Value);
            aAvailable.Currency = aCreditLine.Currency;

            var aBookedBalance = _GetSepaBalance(aBalance, SepaBalanceType.ClosingBooked, aCreditLine, false);
            aStmt.Balances.Add(aBookedBalance);

            var aClosingAvailableBalance = _GetSepaBalance(aAvailable, SepaBalanceType.ClosingAvailable, aCreditLine, false);
            aStmt.Balances.Add(aClosingAvailableBalance);

            var jsTransactions = _GetTransactions(m_jsAccountsTransactions, jsAccount);
            foreach (JsonObject jsTransaction in jsTransactions)
            {
                DateTime tTrxDate = _GetTransactionBookingDate(jsTransaction);
                // Keeps entries booked on or after tFromDate, plus any whose PostingDate falls
                // before EPOCH.
                if (tTrxDate >= tFromDate || tTrxDate < EPOCH)
                {
                    var aSepaStatementEntry = _GetSepaStatementEntry(jsTransaction);
                    aStmt.Entries.InsertEntry(aSepaStatementEntry, true);
                }
            }

            return ScraperResult.Success;
        }

        public override ScraperResult OnContinueDownloadStatement(out SepaStatement aStmt, JsonObject jsCredential)
        {
            aStmt = null;
            var sOTPPassword = (string)jsCredential[CREDENTIAL_CHALLENGERESPONSE];
            // Only a parked transaction TAN can be continued here. The login-TAN state in
            // m_sUserName is not consulted.
            if (string.IsNullOrEmpty(sOTPPassword) || string.IsNullOrEmpty(m_sPendingAccountNumber))
            {
                return ScraperResult.Failure;
            }

            // The parked Number is looked up in the account list. If it is not found, the failure
            // uses the Number itself as its message.
            var jsAccount = _GetAccount(m_jsAccountList, m_sPendingAccountNumber);
            if (jsAccount == null)
            {
                return new ScraperResult(ScraperResultCode.Failure, m_sPendingAccountNumber, null);
            }

            var sAccountNumber = jsAccount["Number"].ValueAsString;

            // Goes straight to GetTransactions with the TAN and the parked start date, without
            // posting AccountTransactionHistory first. The new array replaces the account's cached
            // one.
            var aResult = GetTransactions(jsAccount, sAccountNumber, m_sUniqueKey, _GetTwoFactorAuthentication(sOTPPassword), m_jsAccountsTransactions, m_jsAccountsMaskedCardNumbers, m_sPendingFromDate);
            if (aResult.Code == ScraperResultCode.ChallengeResponseNeeded)
            {
                m_sPendingAccountNumber = sAccountNumber;
            }
            if (!aResult.IsSuccess) return aResult;

            // Why we don't use the _sPendingFromDate and _sPendingAcct, because if the TAN is not verified
            // for the first time, we set those variables for the sceond try.
            //
            // Hence the if the second try is also not success, those _sPendingFromDate and _sPendingAcct
            // could contain the wrong data, hence we use the variables just for local assignment.

            var sFromDate = m_sPendingFromDate;
            // The returned statement's account carries only the parked OtherId; no other
            // SepaAccount field is set.
            var aAcct = new SepaAccount();
            aAcct.OtherId = m_aPendingAcct;

            m_sPendingFromDate = null;
            m_aPendingAcct = null;
            m_sPendingAccountNumber = null;

            // Posts RetailLanding after the fetch, as GetAccountTransactions does after each
            // account.
            var aResult1 = RetailLanding(m_sUniqueKey);
            if (!aResult1.IsSuccess)
            {
                return aResult1;
            }

            aStmt = new SepaStatement("Rpt");
            aStmt.Account = aAcct;

            var aCreditLine = _GetSepaAmount(jsAccount, "TotalCreditLimit");
            var aBalance = _GetSepaAmount(jsAccount, "CurrentBalance");
            var aAvailable = new SepaAmount();
            aAvailable.SetValue(aCreditLine.Value - aBalance.Value);
            aAvailable.Currency = aCreditLine.Currency;
            var aBookedBalance = _GetSepaBalance(aBalance, SepaBalanceType.ClosingBooked, aCreditLine, false);
            aStmt.Balances.Add(aBookedBalance);
            var aClosingAvailableBalance = _GetSepaBalance(aAvailable, SepaBalanceType.ClosingAvailable, aCreditLine, false);
            aStmt.Balances.Add(aClosingAvailableBalance);

            var jsTransactions = _GetTransactions(m_jsAccountsTransactions, jsAccount);
            // RoundtripKind restores the Kind that the "o" string recorded, so the filter below
            // compares against the same start value that was asked for.
            DateTime tFromDate = DateTime.Parse(sFromDate, null, DateTimeStyles.RoundtripKind);
            foreach (JsonObject jsTransaction in jsTransactions)
            {
                DateTime tTrxDate = _GetTransactionBookingDate(jsTransaction);
                if (tTrxDate >= tFromDate || tTrxDate < EPOCH)
                {
                    var aSepaStatementEntry = _GetSepaStatementEntry(jsTransaction);
                    aStmt.Entries.InsertEntry(aSepaStatementEntry, true);
                }
            }

            return ScraperResult.Success;
        }

        /// <summary>
        /// Downloads transactions for every account in the list, resuming after a TAN if needed.
        /// The pending account is fetched first, with the TAN; then every account without a cached
        /// array is fetched without one. The first TAN challenge or failure stops the run, and a
        /// challenge reports its account through sPendingAccountNumber.
        /// </summary>
        protected ScraperResult GetAllAccountsTransactions(JsonArray jsAccountList, string sUniqueKey, JsonObject jsTwoFactorAuthentication, JsonObject jsAccountsTransactions,
                                                           JsonObject jsAccountsMaskedCardNumbers, string sCurrentPendingAccountNumber, out string sPendingAccountNumber)
        {
            var today = DateTime.Today; // could be anytime of the day, we need the day for comparisions
            // The window always starts at today minus 90 days, at midnight, whatever the pending
            // account's earlier request was.
            var fromDate = today.AddDays(-MAX_STATEMENT_DAYS); // We can download 90 days before from today.
            var sFromDate = fromDate.ToString("o");
            sPendingAccountNumber = null;
            if (sCurrentPendingAccountNumber != null)
            {
                var jsAccount = _GetAccount(jsAccountList, sCurrentPendingAccountNumber);
                if (jsAccount == null)
                {
                    // The pending Number is no longer in the list; the failure message is the
                    // Number.
                    return new ScraperResult(ScraperResultCode.Failure, sCurrentPendingAccountNumber, null);
                }

                var aResult = GetTransactions(jsAccount, sCurrentPendingAccountNumber, sUniqueKey, jsTwoFactorAuthentication, jsAccountsTransactions, jsAccountsMaskedCardNumbers, sFromDate);
                if (aResult.Code == ScraperResultCode.ChallengeResponseNeeded)
                {
                    sPendingAccountNumber = sCurrentPendingAccountNumber;
                }
                if (!aResult.IsSuccess)
                {
                    return aResult;
                }
            }
            if ((jsAccountList != null) && jsAccountList.Count > 0)
            {
                foreach (JsonObject jsAccount in jsAccountList)
                {
                    if (!jsAccount.HasOwnProperty("Number"))
                    {
                        return new ScraperResult(ScraperResultCode.ScraperFailure, jsAccount.ToString(), null);
                    }
                    var sAccountNumber = jsAccount["Number"].ValueAsString;

                    // Skips accounts already fetched, including the pending account that was just
                    // completed above.
                    if (jsAccountsTransactions[sAccountNumber] != null) continue;

                    var aResult = GetAccountTransactions(jsAccount, sAccountNumber, sUniqueKey, jsAccountsTransactions, jsAccountsMaskedCardNumbers, sFromDate);
                    if (aResult.Code == ScraperResultCode.ChallengeResponseNeeded)
                    {
                        sPendingAccountNumber = sAccountNumber;
                    }
                    if (!aResult.IsSuccess)
                    {
                        return aResult;
                    }
                }
            }
            return ScraperResult.Success;
        }


        /// <summary>
        /// Posts AccountTransactionHistory for the account, then pages in its transactions without
        /// a TAN, then posts RetailLanding. The first step that does not succeed ends the call with
        /// its result, and a TAN challenge from GetTransactions is passed up unchanged.
        /// </summary>
        protected ScraperResult GetAccountTransactions(JsonObject jsAccount, string sNumber, string sUniqueKey, JsonObject jsAccountsTransactions,
                                                       JsonObject jsAccountsMaskedCardNumbers, string sFromDate)
        {
            var aResult0 = AccountTransactionHistory(jsAccount, sUniqueKey);
            if (!aResult0.IsSuccess)
            {
                return aResult0;
            }

            var aResult = GetTransactions(jsAccount, sNumber, sUniqueKey, null, jsAccountsTransactions, jsAccountsMaskedCardNumbers, sFromDate);
            if (!aResult.IsSuccess)
            {
                return aResult;
            }

            var aResult1 = RetailLanding(sUniqueKey);
            if (!aResult1.IsSuccess)
            {
                return aResult1;
            }

            return ScraperResult.Success;
        }

        /// <summary>
        /// Opens the transaction history flow for one account by posting the account JSON. Success
        /// requires a reply with no Result error, an InitialCallResponses array, and no error in
        /// any of its object entries.
        /// </summary>
        protected ScraperResult AccountTransactionHistory(JsonObject jsAccount, string sUniqueKey)
        {
            var vHeaders = new List<HttpHeader>();
            vHeaders.Add(new HttpHeader("Accept", "application/json, text/plain, */*"));
            vHeaders.Add(new HttpHeader("uniquekey", sUniqueKey));
            vHeaders.Add(new HttpHeader("keepreferrer", "true"));
            vHeaders.Add(new HttpHeader("keepstate", "true"));

            JsonObject jsAccountHistoryPost = new JsonObject();
            jsAccountHistoryPost.SetIfNotEmpty("Account", jsAccount);

            const string sAccountTransactionHistoryUrl = "https://banking.easybank.de/services/flow/AccountTransactionHistory";
            var sViewTransactionFormResponse = base.HttpPost(sAccountTransactionHistoryUrl, "text/plain;charset=UTF-8", jsAccountHistoryPost.ToString(), "UTF-8", vHeaders.ToArray());
            ScraperResult aFailure = GetFailureResultIfAny(sViewTransactionFormResponse);
            if (aFailure != null)
            {
                return aFailure;
            }

            var jsAccountTransactionHistoryResponse = JsonObject.Parse(sViewTransactionFormResponse);
            var aErrorResult = _GetErrorIfAny(jsAccountTransactionHistoryResponse);
            if (aErrorResult != null)
            {
                return aErrorResult;
            }

            aErrorResult = _GetErrorInInitialCallResponsesIfAny(jsAccountTransactionHistoryResponse);
            if (aErrorResult != null)
            {
                return aErrorResult;
            }

            return ScraperResult.Success;
        }

        /// <summary>
        /// Fetches the PDF statement list for one account. jsStatementList is set only on success,
        /// and then holds the Statements array taken from the initial call response whose
        /// Config.Url names the statement list.
        /// </summary>
        protected ScraperResult GetStatementsTransaction(JsonObject jsAccount, string sUniqueKey, out JsonArray jsStatementList)
        {
            jsStatementList = null;

            var vHeaders = new List<HttpHeader>();
            vHeaders.Add(new HttpHeader("Accept", "application/json, text/plain, */*"));
            vHeaders.Add(new HttpHeader("uniquekey", sUniqueKey));

            const string sGetStatementsTransactionUrl = "https://banking.easybank.de/services/flow/GetStatementsTransaction";
            var jsGetStatementsTransactionPost = _GetStatementsTransactionPost(jsAccount);
            var sGetStatementsTransactionResponse = base.HttpPost(sGetStatementsTransactionUrl, "text/plain;charset=UTF-8", jsGetStatementsTransactionPost.ToString(), "UTF-8", vHeaders.ToArray());
            ScraperResult aFailure = GetFailureResultIfAny(sGetStatementsTransactionResponse);
            if (aFailure != null)
            {
                return aFailure;
            }

            var jsGetStatementsTransactionResponse = JsonObject.Parse(sGetStatementsTransactionResponse);
            var aErrorResult = _GetErrorIfAny(jsGetStatementsTransactionResponse);
            if (aErrorResult != null)
            {
                return aErrorResult;
            }

            aErrorResult = _GetErrorInInitialCallResponsesIfAny(jsGetStatementsTransactionResponse);
            if (aErrorResult != null)
            {
                return aErrorResult;
            }

            ScraperResult aError;
            var jsStatementListLocal = _GetStatementList(jsGetStatementsTransactionResponse, out aError);
            if (aError != null)
            {
                return aError;
            }
            jsStatementList = jsStatementListLocal;

            return ScraperResult.Success;
        }

        /// <summary>
        /// Pages through the account's transactions from sFromDate to today, adding each page to
        /// one array, until HasMore is false. That array and its distinct masked card numbers are
        /// then stored under sNumber in the two maps, replacing earlier entries. A TAN demand on
        /// any page sends an SMS and returns a SimpleTAN challenge, and the pages gathered so far
        /// are dropped.
        /// </summary>
        protected ScraperResult GetTransactions(JsonObject jsAccount, string sNumber, string sUniqueKey, JsonObject jsTwoFactorAuthentication,
                                                JsonObject jsAccountsTransactions, JsonObject jsAccountsMaskedCardNumbers, string sFromDate)
        {
            var vHeaders = new List<HttpHeader>();
            vHeaders.Add(new HttpHeader("Accept", "application/json, text/plain, */*"));
            vHeaders.Add(new HttpHeader("uniquekey", sUniqueKey));

            // DateTime.Today is midnight local time, sent in "o" format as EndDate.
            var sEndDate = DateTime.Today;
            var nPageIndex = 0;
            var jsTransactionsAll = new JsonArray();
            while (true)
            {
                // Page index and skip move together: page 0 skips 0, page 1 skips 50, page 3 skips
                // 150.
                var jsTransactionsPost = _GetTransactionsPost(jsAccount, sFromDate, sEndDate, nPageIndex, nPageIndex * PAGE_SIZE, jsTwoFactorAuthentication);

                const string sGetTransactionsUrl = "https://banking.easybank.de/call/directive/TransactionViewDirective/GetTransactions";
                var sTransactionsListResponse = base.HttpPost(sGetTransactionsUrl, "application/json", jsTransactionsPost.ToString(), "UTF-8", vHeaders.ToArray());
                var aFailure = GetFailureResultIfAny(sTransactionsListResponse);
                if (aFailure != null)
                {
                    return aFailure;
                }

                var jsTransactionsListResponse = JsonObject.Parse(sTransactionsListResponse);
                var aErrorResult = _GetErrorIfAny(jsTransactionsListResponse);
                if (aErrorResult != null)
                {
                    return aErrorResult;
                }

                bool bOTPRequired;
                // A reply without Item.OTPRequired is treated as a layout change and fails, rather
                // than being read as "no TAN needed".
                if (!_IsOTPRequired(jsTransactionsListResponse, out bOTPRequired))
                {
                    return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"));
                }

                if (bOTPRequired)
                {
                    const string sOTPSecurityUrl = "https://banking.easybank.de/call/directive/VbOtpboxDirective/SendOTP";
                    // Asks the site to send the SMS with an empty body. The reference number from
                    // the reply is shown in the challenge text so the user can match it with the
                    // SMS.
                    var sOTPSecurityResponse = base.HttpPost(sOTPSecurityUrl, "application/json; charset=utf-8", "", "UTF-8", vHeaders.ToArray());
                    ScraperResult aOTPSecurityFailure = GetFailureResultIfAny(sOTPSecurityResponse);
                    if (aOTPSecurityFailure != null)
                    {
                        return aOTPSecurityFailure;
                    }

                    var jsOTPSecurityResponse = JsonObject.Parse(sOTPSecurityResponse);
                    var aErrorResultOTP = _GetErrorIfAny(jsOTPSecurityResponse);
                    if (aErrorResultOTP != null)
                    {
                        return aErrorResultOTP;
                    }

                    var sRefNumber = _GetReference(jsOTPSecurityResponse);
                    if (sRefNumber == null)
                    {
                        return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"));
                    }

                    return new ScraperResult(ScraperResultChallengeType.SimpleTAN, "mTAN-Referenznummer: " + sRefNumber + ", für die Funktion Zwei-Faktor-Authentifizierung.");
                }

                // A page without a Transactions array adds nothing but does not stop the loop.
                var jsTransactions = _GetTransactions(jsTransactionsListResponse);
                if (jsTransactions != null)
                {
                    _AddAll(jsTransactionsAll, jsTransactions);
                }
                
                // HasMore must be present on every page; when it is missing, the whole download
                // fails.
                var jsHasMore = _GetHasMore(jsTransactionsListResponse);
                if (jsHasMore == null)
                {
                    return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"));
                }
                if (jsHasMore.ValueAsBoolean == false)
                {
                    break;
                }
                nPageIndex ++;
            }
            // The map entries are written only after the last page, so a failed or challenged run
            // leaves earlier cached data for this account in place.
            var jsMaskedCardNumbers = _GetMaskedCardNumbers(jsTransactionsAll);
            jsAccountsTransactions[sNumber] = jsTransactionsAll;
            jsAccountsMaskedCardNumbers[sNumber] = jsMaskedCardNumbers;

            return ScraperResult.Success;
        }

        /// <summary>
        /// Returns to the landing flow with the given key. The response is stored but not checked,
        /// so the method returns Success whenever HttpPost returns.
        /// </summary>
        protected ScraperResult RetailLanding(string sUniqueKey)
        {
            var vHeaders = new List<HttpHeader>();
            vHeaders.Add(new HttpHeader("Accept", "application/json, text/plain, */*"));
            vHeaders.Add(new HttpHeader("uniquekey", sUniqueKey));

            const string sRetailLandingUrl = "https://banking.easybank.de/services/flow/RetailLanding";
            var sRetailLandingResponse = base.HttpPost(sRetailLandingUrl, "text/plain;charset=UTF-8", "{}", "UTF-8", vHeaders.ToArray());
            return ScraperResult.Success;
        }

        /// <summary>
        /// Lists the PDF statements of the account matched by OtherId, or of the only account. The
        /// fetched list is cached with the account Number, so OnDownloadDocument can reuse it
        /// without another request.
        /// </summary>
        public override ScraperResult OnDownloadDocumentList(out JsonArray jsDocList, SepaAccount aAcct, DateTime tFromDate)
        {
            jsDocList = null;

            var sOtherId = aAcct.OtherId;
            if (string.IsNullOrEmpty(sOtherId) || (sOtherId.Length != 16) || !SepaUtil.IsNumeric(sOtherId))
            {
                return ScraperResult.Failure;
            }

            var jsAccount = _GetAccount(m_jsAccountList, m_jsAccountsMaskedCardNumbers, sOtherId);
            if (jsAccount == null)
            {
                jsAccount = _GetDefaultAccount(m_jsAccountList);
            }
            if (jsAccount == null)
            {
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_ErrorProductNotFound"));
            }

            JsonArray jsStatementList;
            var aResult = GetStatementsTransaction(jsAccount, m_sUniqueKey, out jsStatementList);
            if (!aResult.IsSuccess)
            {
                return aResult;
            }
            m_jsStatementList = jsStatementList;
            m_sStatementListAccountNumber = (string)jsAccount["Number"];

            jsDocList = new JsonArray();

            // Each entry gets the fixed type SPDF, CreDt from the statement date, and a title made
            // of the two-digit day, the full month name in the current culture, and the four-digit
            // year.
            foreach (JsonObject jsDoc0 in jsStatementList)
            {
                var jsStatement = jsDoc0 as JsonObject;

                var jsDoc = new JsonObject();
                jsDoc["FileTp"] = "SPDF";

                var sDocumentId = jsStatement["DocumentID"].ValueAsString;
                var sMimeType = jsStatement["MimeType"].ValueAsString;
                var tStatementDate = _GetDateTime((string)jsStatement["StatementDate"]);
                jsDoc["CreDt"] = JsonDate.ToDateString(tStatementDate);
                jsDoc["FileTtl"] = tStatementDate.ToString(@"dd") + " " + tStatementDate.ToString(@"MMMM") + " " + tStatementDate.ToString(@"yyyy");

                jsDocList.Add(jsDoc);
            }

            return ScraperResult.Success;
        }

        /// <summary>
        /// Downloads one statement PDF. CreDt from the document entry is parsed back to a date, the
        /// statement with exactly that date is looked up in the cached or freshly fetched list, and
        /// a form post returns the raw bytes.
        /// </summary>
        public override ScraperResult OnDownloadDocument(out byte[] vbPDF, SepaAccount aAcct, JsonObject jsDoc)
        {
            vbPDF = null;

            var sOtherId = aAcct.OtherId;
            if (string.IsNullOrEmpty(sOtherId) || (sOtherId.Length != 16) || !SepaUtil.IsNumeric(sOtherId))
            {
                return ScraperResult.Failure;
            }

            var jsAccount = _GetAccount(m_jsAccountList, m_jsAccountsMaskedCardNumbers, sOtherId);
            if (jsAccount == null)
            {
                jsAccount = _GetDefaultAccount(m_jsAccountList);
            }
            if (jsAccount == null)
            {
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_ErrorProductNotFound"));
            }

            var tStatementDate = JsonDate.Parse((string)jsDoc["CreDt"]);

            // The list is fetched again unless this session has cached one for the same account.
            if (m_jsStatementList == null || m_sStatementListAccountNumber != (string)jsAccount["Number"])
            {
                JsonArray jsStatementList;
                var aResult = GetStatementsTransaction(jsAccount, m_sUniqueKey, out jsStatementList);
                if (!aResult.IsSuccess)
                {
                    return aResult;
                }
                m_jsStatementList = jsStatementList;
                m_sStatementListAccountNumber = (string)jsAccount["Number"];
            }
            // The lookup succeeds only when a statement's DateTime equals the parsed CreDt
            // exactly, time of day included; otherwise the call fails without a message.
            var jsStatement = _GetStatement(m_jsStatementList, tStatementDate);
            if (jsStatement == null)
            {
                return new ScraperResult(ScraperResultCode.Failure);
            }

            const string sUrl = "https://banking.easybank.de/call/flow/GetStatementsTransaction/DownloadStatement";
            var aParams = new UrlQueryParams();
            aParams.Add("fileName", "Statement.pdf");
            aParams.Add("receivers", "");
            // The options value is the JSON text built from the account and the matched statement,
            // sent as a single form field next to the current uniquekey.
            aParams.Add("options", _GetDownloadStatementOptionsPost(jsAccount, jsStatement).ToString());
            aParams.Add("UniqueKey", m_sUniqueKey);
            aParams.Add("pcid", "");

            vbPDF = base.HttpPostQueryRaw(sUrl, aParams);

            return ScraperResult.Success;
        }

        public override void OnLogout()
        {
            // The logout flow is posted only for a logged-in session. Its response is ignored, so
            // logout never reports a failure.
            if(State == ScraperSessionState.LoggedIn)
            {
                var vHeaders = new List<HttpHeader>();
                vHeaders.Add(new HttpHeader("Accept", "application/json, text/plain, */*"));
                vHeaders.Add(new HttpHeader("uniquekey", m_sUniqueKey));

                const string sLogoutTransactionUrl = "https://banking.easybank.de/services/flow/LogoutTransaction";
                var sLogoutTransactionResponse = base.HttpPost(sLogoutTransactionUrl, "text/plain;charset=UTF-8", "{}", "UTF-8", vHeaders.ToArray());
            }
        }

        /// <summary>
        /// Copies name, user id, e-mail, mobile phone and addresses from the customer object into
        /// the session's user properties. Every property is assigned on each call, so any field
        /// that is missing, or the whole customer, leaves that property null.
        /// </summary>
        private void SetUserDetails(JsonObject jsCustomer)
        {
            string sUserName = null;
            string sUserIdentification = null;
            string[] vsUserEMails = null;
            string[] vsUserPhones = null;
            string[] vsUserAddresses = null;

            if (jsCustomer != null)
            {
                if (jsCustomer.HasOwnProperty("FullName"))
                {
                    sUserName = jsCustomer["FullName"].ValueAsString;
                }
                if (jsCustomer.HasOwnProperty("UserName"))
                {
                    sUserIdentification = jsCustomer["UserName"].ValueAsString;
                }
                if (jsCustomer.HasOwnProperty("Email"))
                {
                    var sEMail = jsCustomer["Email"].ValueAsString;
                    vsUserEMails = new string[] { sEMail };
                }
                if (jsCustomer.HasOwnProperty("MobilPhoneNumber"))
                {
                    var sPhone = jsCustomer["MobilPhoneNumber"].ValueAsString;
                    vsUserPhones = new string[] { sPhone };
                }
                if (jsCustomer.HasOwnProperty("CustomerAddresses"))
                {
                    // Each address is formatted by _GetCustomerAddress, and addresses that come
                    // back null are left out; the result may be an empty array.
                    List<string> aAddresses = new List<string>();
                    var jsAddresses = jsCustomer["CustomerAddresses"] as JsonArray;
                    foreach (var jsAddress in jsAddresses)
                    {
                        var sAddress = _GetCustomerAddress((JsonObject)jsAddress);
                        if (sAddress != null)
                        {
                            aAddresses.Add(sAddress);
                        }
                    }
                    vsUserAddresses = aAddresses.ToArray();
                }
            }
            this.UserName = sUserName;
            this.UserIdentification = sUserIdentification;
            this.UserEMailAddresses = vsUserEMails;
            this.UserPhoneNumbers = vsUserPhones;
            this.UserAddresses = vsUserAddresses;
        }

        /// <summary>
        /// Maps the account JSON list to SepaAccounts, skipping entries that are not objects. A
        /// null list gives null, and an empty list gives an empty array.
        /// </summary>
        private static SepaAccount[] _GetSepaAccounts(JsonArray jsAccountList)
        {
            SepaAccount[] vAccounts = null;
            if (jsAccountList != null)
            {
                var aAccounts = new List<SepaAccount>();
                foreach (var jsAccount in jsAccountList)
                {
                    SepaAccount aSepaAccount = _GetSepaAccount(jsAccount as JsonObject);
                    if (aSepaAccount != null)
                    {
                        aAccounts.Add(aSepaAccount);
                    }
                }
                vAccounts = aAccounts.ToArray();
            }
            return vAccounts;
        }

        /// <summary>
        /// The booking date used for statement filtering is PostingDate, parsed with its offset
        /// dropped.
        /// </summary>
        private static DateTime _GetTransactionBookingDate(JsonObject jsTransaction)
        {
            var jsPostingDate = (string)jsTransaction["PostingDate"];
            var tPostingDate = _GetDateTime(jsPostingDate);
            return tPostingDate;
        }

        /// <summary>
        /// Builds one statement entry from a transaction. Entries are debits unless
        /// TransactionNature is exactly "Credit"; their amount and currency come from
        /// LocalCurrencyAmount, with the sign set by that flag. Dates come from ValueDate,
        /// PostingDate and TransactionDate, and the status is Pending only when TransactionType is
        /// exactly "Pending".
        /// </summary>
        private static SepaStatementEntry _GetSepaStatementEntry(JsonObject jsTransaction)
        {
            var sDescription = (string)jsTransaction["Description"];
            var sMerchantName = (string)jsTransaction["MerchantName"];
            var sTransactionDate = (string)jsTransaction["TransactionDate"];
            var sValueDate = (string)jsTransaction["ValueDate"];
            var sPostingDate = (string)jsTransaction["PostingDate"];

            var sTransactionNature = (string)jsTransaction["TransactionNature"];
            var sTransactionType = (string)jsTransaction["TransactionType"];
            var bDebit = true;
            if (string.Equals(sTransactionNature, "Credit"))
            {
                bDebit = false;
            }

            // Both amounts are signed by the same debit flag. For example, a Value of 12.5 in a
            // non-credit transaction becomes -12.5.
            var aAmountSepa = _GetSepaAmount(jsTransaction["Amount"] as JsonObject, true, bDebit);
            var aLocalCurrencyAmountSepa = _GetSepaAmount(jsTransaction["LocalCurrencyAmount"] as JsonObject, true, bDebit);

            var details = new SepaTransactionDetails();
            var aEntry = SepaStatementEntry.CreateEntry(details);
            var tValueDate = _GetDateTime(sValueDate);
            aEntry.ValueDate = tValueDate;
            var tBookingDate = _GetDateTime(sPostingDate);
            aEntry.BookingDate = tBookingDate;
            aEntry.Amount.SetValue(aLocalCurrencyAmountSepa.Value);
            aEntry.Amount.Currency = aLocalCurrencyAmountSepa.Currency;

            if (string.Equals(sTransactionType, "Pending"))
            {
                aEntry.StatusCode = SepaStatementEntryStatus.Pending;
            }
            else
            {
                aEntry.StatusCode = SepaStatementEntryStatus.Booked;
            }

            var tTransactionDate = _GetDateTime(sTransactionDate);
            details.TransactionDateTime = tTransactionDate;
            // The remittance text is the trimmed description, followed by " - " and the merchant
            // name unless the two are equal ignoring case. For example, "Coffee Shop" with
            // merchant "coffee shop" stays "Coffee Shop", while "Coffee Shop" with "Cafe X" gives
            // "Coffee Shop - Cafe X".
            var purposeOfShopping = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(sDescription))
            {
                purposeOfShopping.Append(sDescription.Trim());
            }
            if (!string.IsNullOrWhiteSpace(sMerchantName))
            {
                if (string.IsNullOrWhiteSpace(sDescription))
                {
                    purposeOfShopping.Append(sMerchantName.Trim());
                }
                else
                {
                    if (!sMerchantName.Equals(sDescription, StringComparison.InvariantCultureIgnoreCase))
                    {
                        purposeOfShopping.Append(" - ");
                        purposeOfShopping.Append(sMerchantName.Trim());
                    }
                }
            }
            // The joined text is passed to ScraperUtil.Trim with a limit of 140.
            details.RemittanceInformation = ScraperUtil.Trim(purposeOfShopping.ToString(), 140);
            // When the Amount currency differs from the local one, Amount is kept as the
            // instructed amount, made positive with Math.Abs.
            if (!string.IsNullOrEmpty(aAmountSepa.Currency) && (aLocalCurrencyAmountSepa.Currency != aAmountSepa.Currency))
            {
                details.InstructedAmount.Amount = Math.Abs(aAmountSepa.Amount);
                details.InstructedAmount.Currency = aAmountSepa.Currency; // foreign currency amount
            }
            return aEntry;
        }

        /// <summary>
        /// Finds an account by IBAN and Number. A null criterion is ignored, and a non-null one
        /// must match exactly, so with both given both must match. If both are null, the result is
        /// null. aSepaIBAN itself must not be null, since its IBAN is read first.
        /// </summary>
        private static JsonObject _GetAccount(JsonArray jsAccountList, SepaIBAN aSepaIBAN, string sOtherId)
        {
            string sIBAN = null;
            sIBAN = aSepaIBAN.IBAN;
            if ((sIBAN == null) && (sOtherId == null))
            {
                return null;
            }
            if (jsAccountList != null)
            {
                foreach (JsonObject jsAccount in jsAccountList)
                {
                    var sIBAN1 = (string)jsAccount["IBAN"];
                    var sNumber = (string)jsAccount["Number"];
                    bool bEquals = true;
                    if ((sIBAN != null) && (sIBAN1 != sIBAN))
                    {
                        bEquals = false;
                    }
                    if ((sOtherId != null) && (sNumber != sOtherId))
                    {
                        bEquals = false;
                    }
                    if (bEquals)
                    {
                        return jsAccount;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null when _IsValidResponse accepts the text. Otherwise it returns a
        /// ScraperFailure that carries the extracted site message when one was found, or the
        /// generic field-not-found text.
        /// </summary>
        private ScraperResult GetFailureResultIfAny(string sResponse)
        {
            string sErrorMessage;
            if (_IsValidResponse(sResponse, this.ContentType, out sErrorMessage)) return null;

            ScraperResult aFailure;
            if (!string.IsNullOrWhiteSpace(sErrorMessage))
            {
                aFailure = new ScraperResult(ScraperResultCode.ScraperFailure, sErrorMessage, null);
            }
            else
            {
                aFailure = new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"), null);
            }
            return aFailure;
        }

        /// <summary>
        /// Rejects an empty response without a message. A JSON content type is accepted as is.
        /// Other responses, such as HTML pages, are searched for the marker in checkTag: the text
        /// from the first '{' after it up to the first "');" after it is parsed, and only an Error
        /// with both Code and DisplayMessage makes the response invalid. A missing piece, or any
        /// exception while parsing, counts as valid.
        /// </summary>
        private static bool _IsValidResponse(string sResponse, string sContetType, out string sErrorMessage)
        {
            sErrorMessage = null;
            try
            {
                // Some of the barclays response has content type of text/html,
                // which include the actual json data is hard coded in Javascript embedded inside html response.
                if (string.IsNullOrWhiteSpace(sResponse))
                {
                    return false;
                }

                if(IsJsonMime(sContetType))
                {
                    return true;
                }

                var checkTag = "VeriBranch.Config.LastResult";
                int nMCheck = sResponse.IndexOf(checkTag);
                if (nMCheck == -1)
                {
                    return true;
                }

                int nTagJSON = sResponse.IndexOf("{", nMCheck);
                if (nTagJSON == -1)
                {
                    return true;
                }
                int nTagJSONEnd = sResponse.IndexOf("');", nMCheck);
                if (nTagJSONEnd == -1)
                {
                    return true;
                }
                if (nTagJSONEnd <= nTagJSON)
                {
                    return true;
                }
                var sJSON = sResponse.Substring(nTagJSON, nTagJSONEnd - nTagJSON);

                var jsParsed = JsonObject.Parse(sJSON);
                if (!jsParsed.HasOwnProperty("Error"))
                {
                    return true;
                }
                var jsError = jsParsed["Error"] as JsonObject;
                if (!jsError.HasOwnProperty("Code"))
                {
                    return true;
                }
                var sCode = jsError["Code"].ValueAsString;
                if (!jsError.HasOwnProperty("DisplayMessage"))
                {
                    return true;
                }
                var sMessage = jsError["DisplayMessage"].ValueAsString;
                // Tabs and line breaks are removed so the message fits on one line in the failure
                // text.
                var sMessageWithoutWhiteSpaces = Regex.Replace(sMessage, @"\t|\n|\r", "");

                sErrorMessage = "Nachricht von Barclaycard: [" + sCode + "] [" + sMessageWithoutWhiteSpaces + "]";
                return false;
            }
            catch (Exception)
            {
                return true;
            }
        }

        /// <summary>
        /// Used as the fallback when no mask matches: a list with exactly one account gives that
        /// account, and any other count gives null.
        /// </summary>
        private static JsonObject _GetDefaultAccount(JsonArray jsAccountList)
        {
            if (jsAccountList != null && jsAccountList.Count == 1)
            {
                return jsAccountList[0] as JsonObject;
            }
            return null;
        }

        /// <summary>
        /// Tells whether an initial call response is the statement list. Config.Url must contain
        /// "GetAccountStatementList". A missing Config or Url is reported as an error, not as a
        /// plain false.
        /// </summary>
        private static bool _IsGetStatementsTransactionResponse(JsonObject jsResponse, out ScraperResult aErrorResult)
        {
            aErrorResult = null;
            var jsConfig = _GetJsonObjectByName(jsResponse, "Config");
            if (jsConfig == null)
            {
                aErrorResult = new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"), null);
                return false;
            }
            if (!jsConfig.HasOwnProperty("Url"))
            {
                aErrorResult = new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"), null);
                return false;
            }
            if (!jsConfig["Url"].ValueAsString.Contains("GetAccountStatementList"))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same test for the account list, with "GetAccountList" in Config.Url. A missing Config or
        /// Url sets an error, which makes _GetAccountList stop.
        /// </summary>
        private static bool _IsGetAccountListResponse(JsonObject jsResponse, out ScraperResult aErrorResult)
        {
            aErrorResult = null;
            var jsConfig = _GetJsonObjectByName(jsResponse, "Config");
            if (jsConfig == null)
            {
                aErrorResult = new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"), null);
                return false;
            }
            if (!jsConfig.HasOwnProperty("Url"))
            {
                aErrorResult = new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"), null);
                return false;
            }
            if (!jsConfig["Url"].ValueAsString.Contains("GetAccountList"))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns null when there is no Result object or when Result.IsSuccess is true. A Result
        /// without IsSuccess, or a failed Result whose Error lacks Code or DisplayMessage, gives
        /// the generic failure. A complete Error gives a failure whose text holds the code and
        /// message.
        /// </summary>
        private static ScraperResult _GetErrorIfAny(JsonObject jsResponse)
        {
            var jsResult = _GetJsonObjectByName(jsResponse, "Result");
            if (jsResult == null)
            {
                // Not an error situation
                return null;
            }
            if (!jsResult.HasOwnProperty("IsSuccess"))
            {
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"), null);
            }
            if (!jsResult["IsSuccess"].ValueAsBoolean)
            {
                var jsError = _GetJsonObjectByName(jsResult, "Error");
                if (jsError == null)
                {
                    return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"), null);
                }
                if (!jsError.HasOwnProperty("Code"))
                {
                    return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"), null);
                }
                var sCode = jsError["Code"].ValueAsString;
                if (!jsError.HasOwnProperty("DisplayMessage"))
                {
                    return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"), null);
                }
                var sMessage = jsError["DisplayMessage"].ValueAsString;
                var sFailureMessage = "Nachricht von Barclaycard: [" + sCode + "] [" + sMessage + "]";
                return new ScraperResult(ScraperResultCode.ScraperFailure, sFailureMessage, null);
            }
            return null;
        }

        /// <summary>
        /// True only when Result exists and its IsSuccess is true.
        /// </summary>
        private static bool _IsSuccess(JsonObject jsResponse)
        {
            if (!jsResponse.HasOwnProperty("Result"))
            {
                return false;
            }
            var jsResult = jsResponse["Result"] as JsonObject;
            if (!jsResult.HasOwnProperty("IsSuccess"))
            {
                return false;
            }
            if (!jsResult["IsSuccess"].ValueAsBoolean)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The return value says whether Item.OTPRequired was found; the out value is the flag
        /// itself, and it is false whenever the return value is false.
        /// </summary>
        private static bool _IsOTPRequired(JsonObject jsResponse, out bool bOTPRequired)
        {
            bOTPRequired = false;
            if (!jsResponse.HasOwnProperty("Item"))
            {
                return false;
            }
            var jsItem = jsResponse["Item"] as JsonObject;
            if (!jsItem.HasOwnProperty("OTPRequired"))
            {
                return false;
            }
            bOTPRequired = jsItem["OTPRequired"].ValueAsBoolean;
            return true;
        }

        /// <summary>
        /// Appends each element in order. A null destination only throws when there is something to
        /// add.
        /// </summary>
        private static void _AddAll(JsonArray jsDst, JsonArray jsElements)
        {
            if (jsElements != null && jsElements.Count > 0)
            {
                if (jsDst == null) throw new ArgumentNullException();
                foreach (var jsElement in jsElements)
                {
                    jsDst.Add(jsElement);
                }
            }
        }

        /// <summary>
        /// Returns the raw HasMore value rather than a bool, so that a missing field (null) can be
        /// told apart from false.
        /// </summary>
        private static JsonValue _GetHasMore(JsonObject jsResponse)
        {
            if (!jsResponse.HasOwnProperty("Item"))
            {
                return null;
            }
            var jsItem = jsResponse["Item"] as JsonObject;
            if (!jsItem.HasOwnProperty("HasMore"))
            {
                return null;
            }
            var jsResult = jsItem["HasMore"];
            return jsResult;
        }

        /// <summary>
        /// Item.Transactions of one page, or null when either level is missing or the value is not
        /// an array.
        /// </summary>
        private static JsonArray _GetTransactions(JsonObject jsResponse)
        {
            if (!jsResponse.HasOwnProperty("Item"))
            {
                return null;
            }
            var jsItem = jsResponse["Item"] as JsonObject;
            if (!jsItem.HasOwnProperty("Transactions"))
            {
                return null;
            }
            var jsTransactions = jsItem["Transactions"] as JsonArray;
            return jsTransactions;
        }

        /// <summary>
        /// Collects the distinct masked card numbers in the order of their first appearance. For
        /// the first transaction of each mask that also carries CardHoldersName, AddCardDetails
        /// registers the holder with that mask.
        /// </summary>
        private JsonArray _GetMaskedCardNumbers(JsonArray jsTransactions)
        {
            var aMaskedCardNumbers = new List<string>();
            var jsMaskedCardNumbers = new JsonArray();
            foreach (JsonObject jsTransaction in jsTransactions)
            {
                if (jsTransaction.HasOwnProperty("MaskedCardNumber"))
                {
                    var sMaskedCardNumber = jsTransaction["MaskedCardNumber"].ValueAsString;
                    if (!aMaskedCardNumbers.Contains(sMaskedCardNumber))
                    {
                        aMaskedCardNumbers.Add(sMaskedCardNumber);
                        jsMaskedCardNumbers.Add((JsonValue)sMaskedCardNumber);

                        if (jsTransaction.HasOwnProperty("CardHoldersName"))
                        {
                            var sCustomerName = jsTransaction["CardHoldersName"].ValueAsString;
                            AddCardDetails(null, sCustomerName, sMaskedCardNumber);
                        }
                    }
                }
            }
            return jsMaskedCardNumbers;
        }

        /// <summary>
        /// Reads Item.Response.NextFlowItemType, or returns null when any level is missing.
        /// </summary>
        private static string _GetNextFlowItemType(JsonObject jsResponse)
        {
            if (!jsResponse.HasOwnProperty("Item")) return null;
            var jsItem = jsResponse["Item"] as JsonObject;
            if (!jsItem.HasOwnProperty("Response")) return null;
            var jsItemResponse = jsItem["Response"] as JsonObject;
            if (!jsItemResponse.HasOwnProperty("NextFlowItemType")) return null;
            var sNextFlowItemType = jsItemResponse["NextFlowItemType"].ValueAsString;
            return sNextFlowItemType;
        }

        /// <summary>
        /// Reads the ErrorMessage of the first validator of the first control under
        /// Item.StepConfig.ValidationConfig.ControlList. Later controls and validators are not
        /// looked at, and a missing level gives null.
        /// </summary>
        private static string _GetErrorMessage(JsonObject jsResponse)
        {
            if (!jsResponse.HasOwnProperty("Item")) return null;
            var jsItem = jsResponse["Item"] as JsonObject;
            if (!jsItem.HasOwnProperty("StepConfig")) return null;
            var jsItemStepConfig = jsItem["StepConfig"] as JsonObject;
            if (!jsItemStepConfig.HasOwnProperty("ValidationConfig")) return null;
            var jsItemStepConfigValidationConfig = jsItemStepConfig["ValidationConfig"] as JsonObject;
            if (!jsItemStepConfigValidationConfig.HasOwnProperty("ControlList")) return null;
            var jsItemStepConfigValidationConfigControlList = jsItemStepConfigValidationConfig["ControlList"] as JsonArray;
            if (jsItemStepConfigValidationConfigControlList == null || jsItemStepConfigValidationConfigControlList.Count == 0) return null;
            var jsItemStepConfigValidationConfigControlListValidatorList = jsItemStepConfigValidationConfigControlList[0] as JsonObject;
            var jsItemStepConfigValidationConfigControlListValidatorListValidatorListArray = jsItemStepConfigValidationConfigControlListValidatorList["ValidatorList"] as JsonArray;
            if (jsItemStepConfigValidationConfigControlListValidatorListValidatorListArray == null || jsItemStepConfigValidationConfigControlListValidatorListValidatorListArray.Count == 0) return null;
            var jsItemStepConfigValidationConfigControlListValidatorListValidatorListObject = jsItemStepConfigValidationConfigControlListValidatorListValidatorListArray[0] as JsonObject;
            if (!jsItemStepConfigValidationConfigControlListValidatorListValidatorListObject.HasOwnProperty("ErrorMessage")) return null;
            var sErrorMessage = jsItemStepConfigValidationConfigControlListValidatorListValidatorListObject["ErrorMessage"].ValueAsString;
            return sErrorMessage;
        }

        /// <summary>
        /// Reads the user name from Item.Request, the request as the site echoes it back.
        /// </summary>
        private static string _GetUserName(JsonObject jsResponse)
        {
            if (!jsResponse.HasOwnProperty("Item")) return null;
            var jsItem = jsResponse["Item"] as JsonObject;
            if (!jsItem.HasOwnProperty("Request")) return null;
            var jsItemRequest = jsItem["Request"] as JsonObject;
            if (!jsItemRequest.HasOwnProperty("UserName")) return null;
            var sUserName = jsItemRequest["UserName"].ValueAsString;
            return sUserName;
        }

        /// <summary>
        /// Reads the password object from Item.Request under the CREDENTIAL_PASSWORD key. The
        /// as-cast gives null if that value is not an object.
        /// </summary>
        private static JsonObject _GetPassword(JsonObject jsResponse)
        {
            if (!jsResponse.HasOwnProperty("Item")) return null;
            var jsItem = jsResponse["Item"] as JsonObject;
            if (!jsItem.HasOwnProperty("Request")) return null;
            var jsItemRequest = jsItem["Request"] as JsonObject;
            if (!jsItemRequest.HasOwnProperty(CREDENTIAL_PASSWORD)) return null;
            var jsPassword = jsItemRequest[CREDENTIAL_PASSWORD] as JsonObject;
            return jsPassword;
        }

        /// <summary>
        /// Joins the address parts in the order line, postal code, city, county. For example, "Main
        /// St 1", "12345", "Town", "Shire" gives "Main St 1, 12345 Town, Shire". The separators are
        /// appended whenever the text so far is non-empty, so they also appear when later parts are
        /// missing. If every part is blank, the result is null.
        /// </summary>
        private static string _GetCustomerAddress(JsonObject jsCustomerAddress)
        {
            string sAddressLine1 = null;
            string sCity = null;
            string sCounty = null;
            string sPostal = null;
            if (jsCustomerAddress.HasOwnProperty("AddressLine1"))
            {
                sAddressLine1 = jsCustomerAddress["AddressLine1"].ValueAsString;
            }
            if (jsCustomerAddress.HasOwnProperty("City"))
            {
                sCity = jsCustomerAddress["City"].ValueAsString;
            }
            if (jsCustomerAddress.HasOwnProperty("County"))
            {
                sCounty = jsCustomerAddress["County"].ValueAsString;
            }
            if (jsCustomerAddress.HasOwnProperty("Postal"))
            {
                sPostal = jsCustomerAddress["Postal"].ValueAsString;
            }

            var sAddressLine = (string)null;
            var sb = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(sAddressLine1))
            {
                sb.Append(sAddressLine1);
            }
            if (sb.Length > 0)
            {
                sb.Append(", ");
            }
            if (!string.IsNullOrWhiteSpace(sPostal))
            {
                sb.Append(sPostal);
            }
            if (sb.Length > 0)
            {
                sb.Append(" ");
            }
            if (!string.IsNullOrWhiteSpace(sCity))
            {
                sb.Append(sCity);
            }
            if (sb.Length > 0)
            {
                sb.Append(", ");
            }
            if (!string.IsNullOrWhiteSpace(sCounty))
            {
                sb.Append(sCounty);
            }
            if (sb.Length > 0)
            {
                sAddressLine = sb.ToString();
            }

            return sAddressLine;
        }

        /// <summary>
        /// Reads the customer record from Item.Response.Customer. It feeds SetUserDetails and the
        /// masked mobile number.
        /// </summary>
        private static JsonObject _GetCustomer(JsonObject jsResponse)
        {
            if (!jsResponse.HasOwnProperty("Item")) return null;
            var jsItem = jsResponse["Item"] as JsonObject;
            if (!jsItem.HasOwnProperty("Response")) return null;
            var jsItemResponse = jsItem["Response"] as JsonObject;
            if (!jsItemResponse.HasOwnProperty("Customer")) return null;
            var jsCustomer = jsItemResponse["Customer"] as JsonObject;
            return jsCustomer;
        }

        /// <summary>
        /// Returns the OTPPassword object echoed in Item.Request after the TAN post. AfterLogin
        /// gets it unchanged.
        /// </summary>
        private static JsonObject _GetOTPPassword(JsonObject jsResponse)
        {
            if (!jsResponse.HasOwnProperty("Item")) return null;
            var jsItem = jsResponse["Item"] as JsonObject;
            if (!jsItem.HasOwnProperty("Request"))
            {
                return null;
            }
            var jsItemRequest = jsItem["Request"] as JsonObject;
            if (!jsItemRequest.HasOwnProperty("OTPPassword")) return null;
            var jsPassword = jsItemRequest["OTPPassword"] as JsonObject;
            return jsPassword;
        }

        /// <summary>
        /// Looks up a named amount field of an account without any sign change. It returns null
        /// when the field is missing.
        /// </summary>
        private static SepaAmount _GetSepaAmount(JsonObject jsAccount, string sName)
        {
            SepaAmount aAmount = null;
            if (jsAccount.HasOwnProperty(sName))
            {
                aAmount = _GetSepaAmount((jsAccount[sName] as JsonObject), false, false);
            }

            return aAmount;
        }

        /// <summary>
        /// Reads the fresh key in Item.Response.UniqueKey. The callers treat null as a failure,
        /// since no later request can be made without it.
        /// </summary>
        private static string _GetUniqueKey(JsonObject jsResponse)
        {
            if (!jsResponse.HasOwnProperty("Item"))
            {
                return null;
            }
            var jsItem = jsResponse["Item"] as JsonObject;
            if (!jsItem.HasOwnProperty("Response"))
            {
                return null;
            }
            var jsItemResponse = jsItem["Response"] as JsonObject;
            if (!jsItemResponse.HasOwnProperty("UniqueKey"))
            {
                return null;
            }
            var sUniqueKey = jsItemResponse["UniqueKey"].ValueAsString;
            return sUniqueKey;
        }

        /// <summary>
        /// Unlike the other readers, this one also checks that Item and Request are objects, so an
        /// unexpected shape gives null instead of an exception.
        /// </summary>
        private static string _GetBrowserTrackingToken(JsonObject jsResponse)
        {
            if (!jsResponse.HasOwnProperty("Item"))
            {
                return null;
            }
            var jsItem = jsResponse["Item"] as JsonObject;
            if (jsItem == null || !jsItem.HasOwnProperty("Request"))
            {
                return null;
            }
            var jsItemRequest = jsItem["Request"] as JsonObject;
            if (jsItemRequest == null || !jsItemRequest.HasOwnProperty("BrowserTrackingToken"))
            {
                return null;
            }
            var sBrowserTrackingToken = jsItemRequest["BrowserTrackingToken"].ValueAsString;
            return sBrowserTrackingToken;
        }

        
        /// <summary>
        /// Reads ARRAffinity and ARRAffinitySameSite from every Set-Cookie header of the login GET
        /// and stores them for the host. The pattern matches a name at the start of the header or
        /// after a comma, and the value runs up to the next ';' or ','. For example,
        /// "ARRAffinity=x1; Path=/" sets ARRAffinity to x1. Empty values are skipped.
        /// </summary>
        private void _SetAffinityCookies(HttpRequest aLoginRequest, Uri aLoginUri)
        {
            var sEscapedCookieName = Regex.Escape("ARRAffinity");
            var sCookieNamePattern = "(?:" + sEscapedCookieName + "(?:SameSite)?)";
            var sCookiePattern = $"(?:^|,\\s*)(?<Name>{sCookieNamePattern})=(?<Value>[^;,]*)";
            foreach (var vSetCookie in aLoginRequest.GetResponseHeaders("Set-Cookie"))
            {
                foreach (Match match in Regex.Matches(vSetCookie.Value, sCookiePattern, RegexOptions.IgnoreCase))
                {
                    var sCookieName = match.Groups["Name"].Value;
                    var sCookieValue = match.Groups["Value"].Value;
                    if (string.IsNullOrEmpty(sCookieValue))
                    {
                        continue;
                    }
                    SetCookie(sCookieName, sCookieValue, "/", aLoginUri.Host);
                }
            }
        }

        /// <summary>
        /// Pulls the key from the UniqueKey assignment in the login page's inline script, accepting
        /// single or double quotes. For example, UniqueKey = "k1" gives k1. No match gives null.
        /// </summary>
        private static string _GetLoginUniqueKey(string sLoginHtml)
        {
            if (string.IsNullOrEmpty(sLoginHtml))
            {
                return null;
            }

            var match = Regex.Match(sLoginHtml, "VeriBranch\\.Config\\.UniqueKey\\s*=\\s*['\\\"](?<UniqueKey>[^'\\\"]+)['\\\"]");
            if (!match.Success)
            {
                return null;
            }

            return match.Groups["UniqueKey"].Value;
        }

        /// <summary>
        /// The customer object must not be null here. A missing field gives null, and the OTP post
        /// then goes without a masked number.
        /// </summary>
        private static string _GetMaskedMobilePhoneNumber(JsonObject jsCustomer)
        {
            if (!jsCustomer.HasOwnProperty("MaskedMobilePhoneNumber"))
            {
                return null;
            }
            return jsCustomer["MaskedMobilePhoneNumber"].ValueAsString;
        }

        /// <summary>
        /// Reads the SMS reference from Item.Reference. The callers turn null into a failure
        /// instead of a challenge.
        /// </summary>
        private static string _GetReference(JsonObject jsResponse)
        {
            if (!jsResponse.HasOwnProperty("Item"))
            {
                return null;
            }
            var jsItem = jsResponse["Item"] as JsonObject;
            if (!jsItem.HasOwnProperty("Reference"))
            {
                return null;
            }
            var sRef = jsItem["Reference"].ValueAsString;
            return sRef;
        }

        /// <summary>
        /// Cached transactions of one account, keyed by its Number. It gives null when either
        /// argument is null or nothing is cached.
        /// </summary>
        private static JsonArray _GetTransactions(JsonObject jsAccountsTransactions, JsonObject jsAccount)
        {
            if (jsAccountsTransactions == null || jsAccount == null)
            {
                return null;
            }
            if (jsAccount.HasOwnProperty("Number"))
            {
                var sNumber = jsAccount["Number"].ValueAsString;
                if (jsAccountsTransactions.HasOwnProperty(sNumber))
                {
                    return jsAccountsTransactions[sNumber] as JsonArray;
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the first account whose Number equals sNumber exactly. A null or empty list, or a
        /// null number, gives null.
        /// </summary>
        private static JsonObject _GetAccount(JsonArray jsAccountList, string sNumber)
        {
            if (jsAccountList == null || jsAccountList.Count == 0 || sNumber == null)
            {
                return null;
            }
            foreach (JsonObject jsAccount in jsAccountList)
            {
                if (jsAccount.HasOwnProperty("Number") && jsAccount["Number"].ValueAsString == sNumber)
                {
                    return jsAccount;
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the first account whose gathered masks match the 16-digit card number. Without a
        /// mask map (before any transaction download) it gives null, and callers fall back to
        /// _GetDefaultAccount.
        /// </summary>
        private static JsonObject _GetAccount(JsonArray jsAccountList, JsonObject jsAccountsMaskedCardNumbers, string sCardNumber)
        {
            if (jsAccountList == null || jsAccountList.Count == 0 || jsAccountsMaskedCardNumbers == null)
            {
                return null;
            }
            for (int I = 0; I < jsAccountList.Count; I++)
            {
                JsonObject jsAccount = jsAccountList[I] as JsonObject;
                if (_IsCardInAccount(jsAccount, jsAccountsMaskedCardNumbers, sCardNumber))
                {
                    return jsAccount;
                }
            }
            return null;
        }

        /// <summary>
        /// True when any mask stored under the account's Number matches. An account with no Number,
        /// or with no entry in the map, gives false.
        /// </summary>
        private static bool _IsCardInAccount(JsonObject jsAccount, JsonObject jsAccountsMaskedCardNumbers, string sCardNumber)
        {
            if (jsAccount.HasOwnProperty("Number"))
            {
                var sNumber = jsAccount["Number"].ValueAsString;
                if (jsAccountsMaskedCardNumbers.HasOwnProperty(sNumber))
                {
                    var jsMaskedCardNumbers = jsAccountsMaskedCardNumbers[sNumber] as JsonArray;
                    foreach (var jsMaskedCardNumber in jsMaskedCardNumbers)
                    {
                        if (_IsCardEquals(sCardNumber, jsMaskedCardNumber.ValueAsString))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same length is required, and each position that is not '*' must match. For example,
        /// "1234567812345678" against "123456******5678" matches, while "1234567812345679" does
        /// not.
        /// </summary>
        private static bool _IsCardEquals(string sCardNumber, string sMaskedCardNumber)
        {
            if (sCardNumber == null || sMaskedCardNumber == null || sCardNumber.Length != sMaskedCardNumber.Length)
            {
                return false;
            }
            for (int n = 0; n < sCardNumber.Length; n++)
            {
                if (sMaskedCardNumber[n] != '*')
                {
                    if (sCardNumber[n] != sMaskedCardNumber[n])
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Picks the GetAccountList entry out of the InitialCallResponses and returns only its
        /// accounts of type "Card". Every missing level, and any entry without Config.Url, sets
        /// aErrorResult and returns null. If there are no card accounts, the result is an empty
        /// array, not null.
        /// </summary>
        private static JsonArray _GetAccountList(JsonObject jsResponse, out ScraperResult aErrorResult)
        {
            aErrorResult = null;

            var jsInitialCallResponses = _GetInitialCallResponses(jsResponse);
            if (jsInitialCallResponses == null || jsInitialCallResponses.Count == 0)
            {
                aErrorResult = new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"), null);
                return null;
            }

            JsonObject jsGetAccountListResponse = null;
            foreach (var jsInitialCallResponse in jsInitialCallResponses)
            {
                if (jsInitialCallResponse.JsonType != JsonType.Object)
                {
                    continue;
                }
                var jsResponseTemp = jsInitialCallResponse as JsonObject;
                var bIsGetAccountListResponse = _IsGetAccountListResponse(jsResponseTemp, out aErrorResult);
                if(aErrorResult != null)
                {
                    return null;
                }
                if (bIsGetAccountListResponse)
                {
                    jsGetAccountListResponse = jsResponseTemp;
                    break;
                }
            }

            if (jsGetAccountListResponse == null)
            {
                aErrorResult = new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"), null);
                return null;
            }

            var jsResponse1 = _GetJsonObjectByName(jsGetAccountListResponse, "Response");
            if (jsResponse1 == null)
            {
                aErrorResult = new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"), null);
                return null;
            }
            var jsItem = _GetJsonObjectByName(jsResponse1, "Item");
            if (jsItem == null)
            {
                aErrorResult = new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"), null);
                return null;
            }
            if (!jsItem.HasOwnProperty("AccountListResponse"))
            {
                aErrorResult = new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"), null);
                return null;
            }
            var jsAccountListResponse = jsItem["AccountListResponse"] as JsonObject;
            if (!jsAccountListResponse.HasOwnProperty("AccountList"))
            {
                aErrorResult = new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"), null);
                return null;
            }

            var jsAccountListTemp = jsAccountListResponse["AccountList"] as JsonArray;
            var jsAccountList = new JsonArray();
            if ((jsAccountListTemp != null) && jsAccountListTemp.Count > 0)
            {
                for (int n = 0; n < jsAccountListTemp.Count; n++)
                {
                    JsonObject jsAccount = jsAccountListTemp[n] as JsonObject;
                    if (jsAccount.HasOwnProperty("AccountType") && jsAccount["AccountType"].ValueAsString == "Card")
                    {
                        jsAccountList.Add(jsAccount);
                    }
                }
            }

            return jsAccountList;
        }

        /// <summary>
        /// Like _GetAccountList, but it picks the statement-list entry and returns Item.Statements
        /// as it is. The array may hold every kind of statement the site returns, and it is null
        /// when Statements is not an array.
        /// </summary>
        private static JsonArray _GetStatementList(JsonObject jsResponse, out ScraperResult aError)
        {
            aError = null;

            var jsInitialCallResponses = _GetInitialCallResponses(jsResponse);
            if (jsInitialCallResponses == null || jsInitialCallResponses.Count == 0)
            {
                aError = new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"), null);
                return null;
            }

            JsonObject jsGetStatementListResponse = null;
            foreach (var jsInitialCallResponse in jsInitialCallResponses)
            {
                if (jsInitialCallResponse.JsonType != JsonType.Object)
                {
                    continue;
                }
                var jsResponseTemp = jsInitialCallResponse as JsonObject;
                ScraperResult aErrorTemp;
                var bIsGetStatementListResponse = _IsGetStatementsTransactionResponse(jsResponseTemp, out aErrorTemp);
                if (aErrorTemp != null)
                {
                    aError = aErrorTemp;
                    return null;
                }
                if (bIsGetStatementListResponse)
                {
                    jsGetStatementListResponse = jsResponseTemp;
                    break;
                }
            }

            if (jsGetStatementListResponse == null)
            {
                aError = new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"), null);
                return null;
            }

            var jsResponse1 = _GetJsonObjectByName(jsGetStatementListResponse, "Response");
            if (jsResponse1 == null)
            {
                aError = new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"), null);
                return null;
            }
            if (!jsResponse1.HasOwnProperty("Item"))
            {
                aError = new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"), null);
                return null;
            }

            var jsItem = jsResponse1["Item"] as JsonObject;
            if (!jsItem.HasOwnProperty("Statements"))
            {
                aError = new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"), null);
                return null;
            }
            var jsStatementList = jsItem["Statements"] as JsonArray;
            return jsStatementList;
        }

        /// <summary>
        /// Returns the first statement whose date equals tStatementDate exactly, or null when none
        /// does.
        /// </summary>
        private static JsonObject _GetStatement(JsonArray jsStatementList, DateTime tStatementDate)
        {
            JsonObject jsStatement = null;
            foreach (JsonObject jsStatement0 in jsStatementList)
            {
                if (_IsStatementDateEquals(jsStatement0, tStatementDate))
                {
                    jsStatement = jsStatement0;
                    break;
                }
            }
            return jsStatement;
        }

        /// <summary>
        /// StatementDate is parsed with its offset dropped, the same way _GetDateTime handles other
        /// dates, before the exact comparison.
        /// </summary>
        private static bool _IsStatementDateEquals(JsonObject jsStatement, DateTime tDate)
        {
            var sStatementDate = (string)jsStatement["StatementDate"];
            var tStatementDate = DateTimeOffset.Parse(sStatementDate).DateTime;
            if (tStatementDate == tDate)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Every account becomes an EUR card account (type CRDC). Its Number is used as OtherId,
        /// which the download methods later require to be a 16-digit number.
        /// </summary>
        private static SepaAccount _GetSepaAccount(JsonObject aBCAccount)
        {
            if (aBCAccount == null) return null;

            var aSepaAcct = new SepaAccount()
            {
                IBAN = new SepaIBAN((string)aBCAccount["IBAN"]),
                Currency = "EUR",
                Name = (string)aBCAccount["AccountName"],
                OtherId = (string)aBCAccount["Number"],
                TypeCode = "CRDC"
            };

            return aSepaAcct;
        }

        /// <summary>
        /// Item.InitialCallResponses, or null when it is missing or not an array.
        /// </summary>
        private static JsonArray _GetInitialCallResponses(JsonObject jsResponse)
        {
            if (!jsResponse.HasOwnProperty("Item"))
            {
                return null;
            }
            var jsItem = jsResponse["Item"] as JsonObject;
            if (!jsItem.HasOwnProperty("InitialCallResponses"))
            {
                return null;
            }
            var jsInitialCallResponses = jsItem["InitialCallResponses"] as JsonArray;
            return jsInitialCallResponses;
        }

        /// <summary>
        /// Gives null both when the property is missing and when it is not an object.
        /// </summary>
        private static JsonObject _GetJsonObjectByName(JsonObject jsParent, string sName)
        {
            if (!jsParent.HasOwnProperty(sName))
            {
                return null;
            }
            var jsObj = jsParent[sName] as JsonObject;
            return jsObj;
        }

        /// <summary>
        /// Fails when InitialCallResponses is missing, or when an object entry has no Response.
        /// Otherwise it returns the first Result error found in the entries' Response objects, or
        /// null; non-object entries are skipped.
        /// </summary>
        private static ScraperResult _GetErrorInInitialCallResponsesIfAny(JsonObject jsResponse)
        {
            var jsInitialCallResponses = _GetInitialCallResponses(jsResponse);
            if (jsInitialCallResponses == null)
            {
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"), null);
            }

            foreach (var jsInitialCallResponse in jsInitialCallResponses)
            {
                if (jsInitialCallResponse.JsonType != JsonType.Object)
                {
                    continue;
                }

                var jsResponseTemp = _GetJsonObjectByName(jsInitialCallResponse as JsonObject, "Response");
                if (jsResponseTemp == null)
                {
                    return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"), null);
                }

                var aErrorResult = _GetErrorIfAny(jsResponseTemp);
                if (aErrorResult != null)
                {
                    return aErrorResult;
                }
            }

            return null;
        }

        /// <summary>
        /// Builds the options JSON for the PDF download: an exportRequest that holds the account
        /// and the statement's DocumentID, MimeType and StatementDate, plus fixed layout and file
        /// name fields.
        /// </summary>
        private static JsonObject _GetDownloadStatementOptionsPost(JsonObject jsAccount, JsonObject jsStatement)
        {
            var sDocumentId = jsStatement["DocumentID"].ValueAsString;
            var sMimeType = jsStatement["MimeType"].ValueAsString;
            var sStatementDate = jsStatement["StatementDate"].ValueAsString;

            var jsDownloadStatementOptionsPost = new JsonObject();
            
            var jsExportRequest = new JsonObject();
            jsDownloadStatementOptionsPost.SetIfNotEmpty("exportRequest", jsExportRequest);
            
            jsExportRequest.SetIfNotEmpty("Account", jsAccount);

            var jsStatementDocument = new JsonObject();
            jsExportRequest.SetIfNotEmpty("StatementDocument", jsStatementDocument);
            jsStatementDocument.SetIfNotEmpty("DocumentID", sDocumentId);
            jsStatementDocument.SetIfNotEmpty("MimeType", sMimeType);
            jsStatementDocument.SetIfNotEmpty("StatementDate", sStatementDate);
            jsStatementDocument.SetIfNotEmpty("$$hashKey", "object:668");

            jsDownloadStatementOptionsPost.SetIfNotEmpty("isLandscape", false);
            jsDownloadStatementOptionsPost.SetIfNotEmpty("fileName", "Statement.pdf");
            jsDownloadStatementOptionsPost.SetIfNotEmpty("uniqueID", 1569932381411L);

            return jsDownloadStatementOptionsPost;
        }

        /// <summary>
        /// Body of the statement list request: fixed flags plus the raw account JSON.
        /// </summary>
        private static JsonObject _GetStatementsTransactionPost(JsonObject jsAccount)
        {
            var jsGetStatementsTransactionPost = new JsonObject();
            jsGetStatementsTransactionPost.SetIfNotEmpty("DisableBNPL", true);
            jsGetStatementsTransactionPost.SetIfNotEmpty("SelectedApprovalRule", 0);
            jsGetStatementsTransactionPost.SetIfNotEmpty("SelectedApprovalSubRule", 0);
            jsGetStatementsTransactionPost.SetIfNotEmpty("DisableNonStp", false);
            jsGetStatementsTransactionPost.SetIfNotEmpty("IsSourceFutureDated", false);
            jsGetStatementsTransactionPost.SetIfNotEmpty("OpenCaseAndExecuteTransaction", false);
            jsGetStatementsTransactionPost.SetIfNotEmpty("OpenConditionalCase", false);
            jsGetStatementsTransactionPost.SetIfNotEmpty("OpenCaseAndNotExecute", false);
            jsGetStatementsTransactionPost.SetIfNotEmpty("Account", jsAccount);
            return jsGetStatementsTransactionPost;
        }

        /// <summary>
        /// Body of the first-level login step with the credentials and the tracking token. It
        /// shares its fixed flags with the AfterLogin and OTP bodies below.
        /// </summary>
        private static JsonObject _FirstLevelPost(string sUserName, string sPassword, string sBrowserTrackingToken)
        {
            var jsFirstLevelPost = new JsonObject();
            jsFirstLevelPost.SetIfNotEmpty("SkipAuthenticationItem", false);
            jsFirstLevelPost.SetIfNotEmpty("IsNotLoginTransaction", false);
            jsFirstLevelPost.SetIfNotEmpty("DisableNonStp", false);
            jsFirstLevelPost.SetIfNotEmpty("OpenCaseAndExecuteTransaction", false);
            jsFirstLevelPost.SetIfNotEmpty("OpenConditionalCase", false);
            jsFirstLevelPost.SetIfNotEmpty("OpenCaseAndNotExecute", false);
            jsFirstLevelPost.SetIfNotEmpty("IsCaptchaRequired", true);
            jsFirstLevelPost.SetIfNotEmpty("DefineLater", false);
            jsFirstLevelPost.SetIfNotEmpty("UserName", sUserName);
            jsFirstLevelPost.SetIfNotEmpty(CREDENTIAL_PASSWORD, sPassword);
            jsFirstLevelPost.SetIfNotEmpty("BrowserTrackingToken", sBrowserTrackingToken);
            return jsFirstLevelPost;
        }

        /// <summary>
        /// Body of AfterLogin. The fixed flags and credentials are always set; the masked mobile
        /// number is added when non-empty, and the OTP object, retry count and OTP authentication
        /// type when an OTP object is given.
        /// </summary>
        private static JsonObject _AfterLoginPost(string sUserName, string sPassword, string sMaskedSelectedMobileNumber, JsonObject jsOTPPassword, string sBrowserTrackingToken)
        {
            var jsAfterLoginPost = new JsonObject();
            jsAfterLoginPost.SetIfNotEmpty("SkipAuthenticationItem", false);
            jsAfterLoginPost.SetIfNotEmpty("IsNotLoginTransaction", false);
            jsAfterLoginPost.SetIfNotEmpty("DisableNonStp", false);
            jsAfterLoginPost.SetIfNotEmpty("OpenCaseAndExecuteTransaction", false);
            jsAfterLoginPost.SetIfNotEmpty("OpenConditionalCase", false);
            jsAfterLoginPost.SetIfNotEmpty("OpenCaseAndNotExecute", false);
            jsAfterLoginPost.SetIfNotEmpty("IsCaptchaRequired", true);
            jsAfterLoginPost.SetIfNotEmpty("DefineLater", false);
            jsAfterLoginPost.SetIfNotEmpty("UserName", sUserName);
            jsAfterLoginPost.SetIfNotEmpty(CREDENTIAL_PASSWORD, sPassword);
            jsAfterLoginPost.SetIfNotEmpty("DiscardPasswordHashCheck", false);
            jsAfterLoginPost.SetIfNotEmpty("CustomerType", "Retail");
            jsAfterLoginPost.SetIfNotEmpty(CREDENTIAL_USERID, 0);
            jsAfterLoginPost.SetIfNotEmpty("NeedCaptcha", false);
            jsAfterLoginPost.SetIfNotEmpty("LandingPage", "Dashboard");
            jsAfterLoginPost.SetIfNotEmpty("BrowserTrackingToken", sBrowserTrackingToken);

            if (!string.IsNullOrEmpty(sMaskedSelectedMobileNumber))
            {
                jsAfterLoginPost.SetIfNotEmpty("MaskedSelectedMobileNumber", sMaskedSelectedMobileNumber);
            }

            if (jsOTPPassword != null)
            {
                jsAfterLoginPost.SetIfNotEmpty("OTPPassword", jsOTPPassword);
                jsAfterLoginPost.SetIfNotEmpty("ReTryCount", 0);
                jsAfterLoginPost.SetIfNotEmpty("AuthenticationType", "OTP");
            }

            return jsAfterLoginPost;
        }

        /// <summary>
        /// SendOTP body used at login, with OtpTransactionType 1.
        /// </summary>
        private static JsonObject _SendOTPPost()
        {
            var jsSendOTPPost = new JsonObject();
            jsSendOTPPost.SetIfNotEmpty("OtpTransactionType", 1);
            return jsSendOTPPost;
        }

        /// <summary>
        /// Body of the login TAN step. The TAN goes in OTPPassword, the password field is empty,
        /// and the user name and masked mobile number are the ones kept from OnLogin.
        /// </summary>
        private static JsonObject _OTPSecurity(string sUserName, string sMaskedSelectedMobileNumber, string sOTPPassword)
        {
            var jsOTPSecurityPost = new JsonObject();
            jsOTPSecurityPost.SetIfNotEmpty("SkipAuthenticationItem", false);
            jsOTPSecurityPost.SetIfNotEmpty("IsNotLoginTransaction", false);
            jsOTPSecurityPost.SetIfNotEmpty("DisableNonStp", false);
            jsOTPSecurityPost.SetIfNotEmpty("OpenCaseAndExecuteTransaction", false);
            jsOTPSecurityPost.SetIfNotEmpty("OpenConditionalCase", false);
            jsOTPSecurityPost.SetIfNotEmpty("OpenCaseAndNotExecute", false);
            jsOTPSecurityPost.SetIfNotEmpty("IsCaptchaRequired", true);
            jsOTPSecurityPost.SetIfNotEmpty("DefineLater", false);
            jsOTPSecurityPost.SetIfNotEmpty("UserName", sUserName);
            jsOTPSecurityPost.SetIfNotEmpty(CREDENTIAL_PASSWORD, "");
            jsOTPSecurityPost.SetIfNotEmpty("DiscardPasswordHashCheck", false);
            jsOTPSecurityPost.SetIfNotEmpty("CustomerType", "Retail");
            jsOTPSecurityPost.SetIfNotEmpty(CREDENTIAL_USERID, 0);
            jsOTPSecurityPost.SetIfNotEmpty("NeedCaptcha", false);
            jsOTPSecurityPost.SetIfNotEmpty("LandingPage", "Dashboard");
            jsOTPSecurityPost.SetIfNotEmpty("MaskedSelectedMobileNumber", sMaskedSelectedMobileNumber);
            jsOTPSecurityPost.SetIfNotEmpty("OTPPassword", sOTPPassword);
            return jsOTPSecurityPost;
        }

        /// <summary>
        /// Body of one transactions page covering all types and statuses in ascending order,
        /// between sStartDate and aEndDate.
        /// </summary>
        private static JsonObject _GetTransactionsPost(JsonObject jsAccount, string sStartDate, DateTime aEndDate, int nPageIndex, int nSkip, JsonObject jsTwoFactorAuthentication)
        {

            JsonObject jsTransactionsPost = new JsonObject();
            jsTransactionsPost.SetIfNotEmpty("DisableNonStp", false);
            jsTransactionsPost.SetIfNotEmpty("OpenCaseAndExecuteTransaction", false);
            jsTransactionsPost.SetIfNotEmpty("OpenConditionalCase", false);
            jsTransactionsPost.SetIfNotEmpty("OpenCaseAndNotExecute", false);
            jsTransactionsPost.SetIfNotEmpty("Account", jsAccount);
            jsTransactionsPost.SetIfNotEmpty("FetchAll", false);
            jsTransactionsPost.SetIfNotEmpty("HasFilters", false);
            jsTransactionsPost.SetIfNotEmpty("HasSorting", false);
            jsTransactionsPost.SetIfNotEmpty("StartDate", sStartDate);
            jsTransactionsPost.SetIfNotEmpty("EndDate", aEndDate.ToString("o"));
            jsTransactionsPost.SetIfNotEmpty("HasStartAmountValue", false);
            jsTransactionsPost.SetIfNotEmpty("HasEndAmountValue", false);
            jsTransactionsPost.SetIfNotEmpty("TransactionFlag", "All");
            jsTransactionsPost.SetIfNotEmpty("TransactionTypeIndicator", "All");
            jsTransactionsPost.SetIfNotEmpty("Status", "ALL");
            jsTransactionsPost.SetIfNotEmpty("OTPAlreadyChecked", false);
            jsTransactionsPost.SetIfNotEmpty("IsExporting", false);
            jsTransactionsPost.SetIfNotEmpty("hasOptionDetail", false);
            jsTransactionsPost.SetIfNotEmpty("CardNetwork", "Undefined");
            jsTransactionsPost.SetIfNotEmpty("PageSize", PAGE_SIZE);
            jsTransactionsPost.SetIfNotEmpty("PageIndex", nPageIndex);
            jsTransactionsPost.SetIfNotEmpty("SortingOrder", "Ascending");
            jsTransactionsPost.SetIfNotEmpty("IncludeTotalCount", false);
            jsTransactionsPost.SetIfNotEmpty("Take", PAGE_SIZE);
            jsTransactionsPost.SetIfNotEmpty("Skip", nSkip);

            // Description is written with the indexer rather than SetIfNotEmpty, so the key goes
            // out whatever that helper does with empty values.
            jsTransactionsPost["Description"] = "";
            // The TwoFactorAuthentication object is added only when a continuation supplies a TAN.
            if (jsTwoFactorAuthentication != null)
            {
                jsTransactionsPost.SetIfNotEmpty("TwoFactorAuthentication", jsTwoFactorAuthentication);
            }

            return jsTransactionsPost;
        }

        /// <summary>
        /// Wraps a transaction TAN under the CREDENTIAL_PASSWORD key, the form GetTransactions
        /// sends as TwoFactorAuthentication.
        /// </summary>
        private static JsonObject _GetTwoFactorAuthentication(string sPassword)
        {
            var jsTwoFactorAuthentication = new JsonObject();
            jsTwoFactorAuthentication.SetIfNotEmpty(CREDENTIAL_PASSWORD, sPassword);
            return jsTwoFactorAuthentication;
        }

        /// <summary>
        /// DateTimeOffset.Parse keeps the clock time of the string and .DateTime drops the offset.
        /// A value with a +02:00 offset keeps its local time, and the Kind becomes Unspecified.
        /// Null or malformed input throws.
        /// </summary>
        private static DateTime _GetDateTime(string sDateTimeOffset)
        {
            var tDateTimeOffset = DateTimeOffset.Parse(sDateTimeOffset);
            return tDateTimeOffset.DateTime;
        }

        /// <summary>
        /// Converts JSON amount to sepa amount, debit flag required
        /// </summary>
        private static SepaAmount _GetSepaAmount(JsonObject jsBCAmount, bool bConsiderDebitFlag, bool bDebit)
        {
            // Returns null when the object or its Value is missing. The currency comes from
            // Currency.Code and defaults to EUR when either is missing. The number is converted to
            // decimal with Convert.ToDecimal.
            if (jsBCAmount == null) return null;

            if (!jsBCAmount.HasOwnProperty("Value")) return null;

            var dValue = jsBCAmount["Value"].ValueAsNumber;

            if (bConsiderDebitFlag)
            {
                if (bDebit)
                {
                    dValue = -1.0 * dValue; //value from the abc is positive so when debit flag is true, we need to add - to the value
                }
            }

            var sCurrency = (string)null;
            if (jsBCAmount.HasOwnProperty("Currency"))
            {
                var jsCurrency = jsBCAmount["Currency"] as JsonObject;
                if (jsCurrency.HasOwnProperty("Code"))
                {
                    sCurrency = jsCurrency["Code"].ValueAsString;
                }
                else
                {
                    sCurrency = "EUR";
                }
            }
            else
            {
                sCurrency = "EUR";
            }

            var aAmountSepa = new SepaAmount();
            aAmountSepa.SetValue(Convert.ToDecimal(dValue));
            aAmountSepa.Currency = sCurrency;

            return aAmountSepa;
        }

        private static SepaBalance _GetSepaBalance(SepaAmount aSepaAmount, SepaBalanceType nBalanceType, SepaAmount aCreditLineAmount, bool bCreditLineIncluded)
        {
            // The balance is dated DateTime.Now. The credit line is attached only when one is
            // given, together with the caller's CreditLineIncluded flag.
            var aBalance = new SepaBalance(aSepaAmount.Value, aSepaAmount.Currency, DateTime.Now, nBalanceType);
            if (aCreditLineAmount != null)
            {
                aBalance.CreditLineAmount.Amount = aCreditLineAmount.Amount;
                aBalance.CreditLineAmount.Currency = aCreditLineAmount.Currency;
                aBalance.CreditLineIncluded = bCreditLineIncluded;
            }
            return aBalance;
        }

        private static bool IsJsonMime(string mime)
        {
            // Matches application/json, or any type/subtype ending in +json, each optionally
            // followed by parameters, ignoring case. For example, "application/json;
            // charset=utf-8" and "application/vnd.api+json" match, while "text/html" does not. A
            // null type gives false.
            Regex jsonMime = new Regex("(?i)^(application/json|[^;/ \t]+/[^;/ \t]+[+]json)[ \t]*(;.*)?$");
            return mime != null && (jsonMime.IsMatch(mime) || mime.Equals("application/json-patch+json"));
        }
    }
}
