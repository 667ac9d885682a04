/*
 * Logs in to a card provider's web API, turns the user's cards into SepaAccount objects, and later
 * serves balances and statements for them. OnLogin fetches the login page for cookies, asks for
 * password positions, posts the credentials with a device UUID and keeps the returned access
 * token, then reads the card list and each card's PAN. _GetAccountDetails turns each card into an
 * account and caches its balance, authorized amount, limit, currency and internal id in
 * m_jsAcctDataArray. OnDownloadBalances and OnDownloadStatement find their card in that cache by
 * account number, so they need a prior login or an OnLoad that restored the cache and token. API
 * reads go through _HttpGetZinia, which adds the Origin, Referer and accessToken headers; OnLogout
 * posts the token to the logout endpoint and clears the session fields.
 */
using Galvira.Csv;
using Galvira.Interweb;
using Galvira.Json;
using Galvira.Sepa;
using System;
using System.Collections.Generic;
using System.Text;

namespace Galvira.Scraper
{
    /// <summary>
    /// Implementation of a WebScraper for the Zinia VISA.
    /// </summary>
    public class ScraperSessionZinia : ScraperSession
    {
        /// <summary>
        /// Base of the login page, and also the value sent as the Origin and Referer headers.
        /// </summary>
        internal const string BANKING_URL = "https://kunden.openbankpay.com/";
        internal const string LOGIN_URL = BANKING_URL + "amazon/login";
        internal const string ZINIA_API_URL = "https://api.kunden.openbankpay.com/";
        internal const string AUTHENTICATION_URL = ZINIA_API_URL + "cb-api-auth/authentication/";
        internal const string API_CARDS_URL = ZINIA_API_URL + "cb-api-cards/v3/";
        internal const string TRANSACTIONS_URL = ZINIA_API_URL + "cb-api-cards/v4/cards/transactions";
        internal const string REFERER = BANKING_URL;
        /// <summary>
        /// The constructor copies this into MaxStatementDays, and OnDownloadStatement moves any
        /// earlier start date forward to today minus that many days.
        /// </summary>
        internal const int MAXSTATEMENTDAYS = 90;

        /// <summary>
        /// One JsonObject per accepted card with the keys account_number, balance, currency,
        /// internalId, limit and authorized. It is rebuilt on every login and persisted by OnSave.
        /// </summary>
        private JsonArray m_jsAcctDataArray;
        /// <summary>
        /// Copied from the contact at login, or created there if the contact has none, and sent as
        /// deviceUUID in the login request.
        /// </summary>
        private string m_sDeviceUUID;
        /// <summary>
        /// Sent as the accessToken header on every _HttpGetZinia call. If it is empty,
        /// OnDownloadStatement fails before any request.
        /// </summary>
        private string m_sAccessToken;
        /// <summary>
        /// Target of the logout POST in OnLogout.
        /// </summary>
        private string m_sLogoutUrl = ZINIA_API_URL + "cb-api-auth/authentication/logout";

        //--------------------------------------- ScraperSessionZinia --------------------------------------

        /// <summary>
        /// Constructor
        /// </summary>
        public ScraperSessionZinia()
        {
            MaxStatementDays = MAXSTATEMENTDAYS;
        }

        //--------------------------------------- IScraperSession --------------------------------------

        /// <summary>
        /// Override this method to store the raw session data for later re-use.
        /// Do not serialize the contact information, as this will be available
        /// separately.
        /// </summary>
        public override void OnLoad(JsonObject js)
        {
            // The "as" cast yields null when the key is missing or is not an array.
            // OnDownloadBalances then returns a ScraperFailure instead of throwing.
            m_jsAcctDataArray = js["m_jsAcctDataArray"] as JsonArray;
            m_sDeviceUUID = js.GetIfNotEmpty("m_sDeviceUUID");
            m_sAccessToken = js.GetIfNotEmpty("m_sAccessToken");
        }

        /// <summary>
        /// Override this method to re-store the raw session data.
        /// Do not serialize the contact information, as this will be available
        /// separately.
        /// </summary>
        public override void OnSave(JsonObject js)
        {
            // The key names must match the ones OnLoad reads back.
            js["m_jsAcctDataArray"] = m_jsAcctDataArray;
            js.SetIfNotEmpty("m_sDeviceUUID", m_sDeviceUUID);
            js.SetIfNotEmpty("m_sAccessToken", m_sAccessToken);
        }

        /// <summary>
        /// Execute the login and return the available accounts.
        /// </summary>
        public override ScraperResult OnLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
        {
            vAccts = null;

            // A missing user id or password returns a plain Failure before any HTTP request is
            // made.
            string sUserID = (string)jsCredential[CREDENTIAL_USERID];
            string sPassword = (string)jsCredential[CREDENTIAL_PASSWORD];
            if (string.IsNullOrEmpty(sUserID) || string.IsNullOrEmpty(sPassword))
                return ScraperResult.Failure;

            // create a device UUID if we don't have one (yet)
            ScraperContactZinia contact = (ScraperContactZinia) this.Contact;
            // The UUID lives on the contact, so later logins reuse it. OnLogout clears only this
            // field, not the contact's copy.
            m_sDeviceUUID = contact.DeviceUUID;
            if (string.IsNullOrEmpty(m_sDeviceUUID))
            {
                m_sDeviceUUID = Guid.NewGuid().ToString();
                contact.DeviceUUID = m_sDeviceUUID;
            }

            // request the login page first (to get the cookies)
            this.ResetCookies();
            // With exceptions off, every request below is judged by LastHttpStatus and the body
            // instead.
            this.ThrowOnHttpError = false;
            string sResponse = this.HttpGet(LOGIN_URL);
            // Here any status of 300 or more fails, including redirects. Later steps reject 400
            // and up, or anything but exactly 200.
            if (this.LastHttpStatus >= 300)
                return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get("ScraperSessionZinia_ErrorLogin"), "OnLogin: can't get login page:\n" + sResponse);

            // request the password positions
            string sPwPositionsUrl = AUTHENTICATION_URL + "users/password-positions";
            JsonObject jsPwPositionsRequest = new JsonObject();
            jsPwPositionsRequest["documentType"] = "email";
            jsPwPositionsRequest["username"] = sUserID;
            // Origin is set to the banking site before the first API POST.
            this.Origin = BANKING_URL;
            sResponse = this.HttpPost(sPwPositionsUrl, "application/json", jsPwPositionsRequest.ToString(), "utf-8");
            // The body must look like a JSON object. Anything not starting with "{" is rejected
            // before parsing.
            if (this.LastHttpStatus >= 400 || !sResponse.StartsWith("{"))
                return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get("ScraperSessionZinia_ErrorLogin"), "OnLogin - password-positions error:\n" + sResponse);

            // parse the response
            JsonObject jsPwPositionsResponse = JsonObject.Parse(sResponse);
            if (!jsPwPositionsResponse.HasOwnProperty("positions"))
                return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get("ScraperSessionZinia_ErrorLogin"), "OnLogin - positions missing:\n" + sResponse);

            // The positions array is forwarded unchanged as passwordPosition in the login request,
            // alongside the full password.
            JsonArray jsPwPositions = jsPwPositionsResponse["positions"] as JsonArray;

            // upload the credentials and the selected password positions
            HttpRequest hRequest = this.CreateRequest(AUTHENTICATION_URL + "login", "POST");
            // A fresh customerSessionId is generated for each login and is not stored.
            string sSessionID = Guid.NewGuid().ToString();
            JsonObject jsLogin = new JsonObject();
            jsLogin["username"] = sUserID;
            jsLogin["password"] = sPassword;
            jsLogin["language"] = "de-DE";
            jsLogin["customerSessionId"] = sSessionID;
            jsLogin["documentType"] = "email";
            jsLogin["isRememberMe"] = false;
            jsLogin["passwordPosition"] = jsPwPositions;

            JsonObject jsWDI = new JsonObject();
            // A fixed version string sent as the web device info.
            jsWDI["version"] = "Mozilla / 5.0(FinModel) Galvira.XS2A / 2.5.2.9008";

            JsonObject jsDeviceInfo = new JsonObject();
            jsDeviceInfo["webDeviceInfo"] = jsWDI;
            jsDeviceInfo["deviceUUID"] = m_sDeviceUUID;

            jsLogin["deviceInformation"] = jsDeviceInfo;
            hRequest.SetPostData(jsLogin.ToByteArray(), "application/json", "utf-8");

            HttpSendRequest(hRequest, false);
            sResponse = System.Text.Encoding.UTF8.GetString(hRequest.ResponseData);
            if (this.LastHttpStatus >= 400 || !sResponse.StartsWith("{"))
                return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get("ScraperSessionZinia_ErrorLogin"), "OnLogin - login error:\n" + sResponse);

            // parse the response
            jsPwPositionsResponse = JsonObject.Parse(sResponse);
            // The token is the only login output kept. Without it the login fails even after an
            // HTTP success.
            m_sAccessToken = jsPwPositionsResponse.GetIfNotEmpty("accessToken");
            if (string.IsNullOrEmpty(m_sAccessToken))
                return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get("ScraperSessionZinia_ErrorLogin"), "OnLogin - no accessToken:\n" + sResponse);

            // get the cards information
            string sCardsUrl = API_CARDS_URL + "cards?getMenus=EXPANDED&cardStatusCode=ACTIVE,INACTIVE,LOCKED,TEMPORARILY_BLOCKED,BLOCKED,CANCELED";
            // The query asks for cards in every listed status, not only active ones, and
            // _HttpGetZinia attaches the new token.
            sResponse = _HttpGetZinia(sCardsUrl);
            if (this.LastHttpStatus != 200 || !sResponse.StartsWith("{"))
                return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get("ScraperSessionZinia_ErrorNoCards"), "OnLogin - no cards:\n" + sResponse);

            jsPwPositionsResponse = JsonObject.Parse(sResponse);
            if (!jsPwPositionsResponse.HasOwnProperty("elements"))
                return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get("ScraperSessionZinia_ErrorNoCards"), "OnLogin - no elements:\n" + sResponse);

            JsonArray jsCards = jsPwPositionsResponse["elements"] as JsonArray;

            // loop through all cards to retrieve the details
            List<SepaAccount> vSepaAccts = new List<SepaAccount>();
            // Recreated on each login, so cached data from an earlier session is dropped.
            m_jsAcctDataArray = new JsonArray();
            foreach (JsonObject jsCard in jsCards)
            {
                // Cards without an id are skipped. A failed PAN request for any other card aborts
                // the whole login, and vAccts stays null.
                string sInternalId = jsCard.GetIfNotEmpty("id");
                if (string.IsNullOrEmpty(sInternalId))
                    continue;

                // get the card's PAN
                sCardsUrl = API_CARDS_URL + "cards/" + sInternalId + "/pan";
                sResponse = _HttpGetZinia(sCardsUrl);
                if (this.LastHttpStatus != 200 || !sResponse.StartsWith("{"))
                    return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get("ScraperSessionZinia_ErrorNoCards"), "OnLogin - no cards:\n" + sResponse);

                jsPwPositionsResponse = JsonObject.Parse(sResponse);
                // The dotted path reads the nested pan field of the resource object.
                string sCardNo = jsPwPositionsResponse.GetIfNotEmpty("resource.pan");
                if (string.IsNullOrEmpty(sCardNo))
                    return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get("ScraperSessionZinia_ErrorNoCards"), "OnLogin - no pan:\n" + sResponse);

                // The squeezed PAN becomes both the account's OtherId and the cache key
                // account_number.
                sCardNo = ScraperUtil.Squeeze(sCardNo);

                // create account entry
                _GetAccountDetails(sCardNo, jsCard, vSepaAccts);
            }

            // Cards rejected by _GetAccountDetails are missing here, so an empty array can still
            // come with Success.
            vAccts = vSepaAccts.ToArray();
            return ScraperResult.Success;
        }

        /// <summary>
        /// Load the balances for the given account.
        /// </summary>
        public override ScraperResult OnDownloadBalances(out SepaBalance[] vaBalances, SepaAccount aAcct)
        {
            vaBalances = null;
            // A null account throws instead of returning a ScraperResult.
            if (aAcct == null)
                throw new ArgumentNullException();

            // Empty when neither a login nor OnLoad filled the cache.
            if (m_jsAcctDataArray == null || m_jsAcctDataArray.Count <= 0)
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionZinia_ErrorNoAcctData"), "OnDownloadBalances: Account data array is empty!");

            // iterate the accounts stored after login and retrieve the matching balance information 
            List<SepaBalance> vBalances = new List<SepaBalance>();
            decimal limit = decimal.MinValue;
            string sCurrency = null;

            // The IBAN string is used if the account has one, otherwise OtherId. This matches how
            // _GetAccountDetails set account_number.
            string sAcctNo = aAcct.IBAN.IBAN ?? aAcct.OtherId;
            JsonObject jsAcctData = _GetStoredAcctData(sAcctNo);
            if (jsAcctData != null)
            {
                // The cached balance was already negated in _GetAccountDetails, so a
                // currentBalance of 120.50 is reported here as -120.50.
                limit = (decimal)jsAcctData["balance"];
                sCurrency = jsAcctData.GetIfNotEmpty("currency");
            }

            // No cached entry, or an entry without a currency, leads to the ScraperFailure in the
            // else branch.
            if (!string.IsNullOrEmpty(sCurrency))
            {
                // just call it ClaimedBalance, which represents an unreserved, positive amount to be paid
                SepaBalance balanceClaimed = new SepaBalance(limit, sCurrency, DateTime.Today, SepaBalanceType.ClosingBooked);
                // The card's limit is reported as the credit line of the first balance, in the
                // same currency.
                if (jsAcctData.HasOwnProperty("limit"))
                {
                    balanceClaimed.CreditLineAmount.SetValue((decimal)jsAcctData["limit"]);
                    balanceClaimed.CreditLineAmount.Currency = sCurrency;
                }
                vBalances.Add(balanceClaimed);

                if (jsAcctData.HasOwnProperty("authorized"))
                {
                    // The authorized amount was also negated when cached, so an authorized 30
                    // becomes -30.
                    SepaBalance balanceAuthorized = new SepaBalance((decimal)jsAcctData["authorized"], sCurrency, DateTime.Today, SepaBalanceType.ClosingBooked);
                    // Created with ClosingBooked and then switched, so this entry reports the
                    // authorized but not yet settled amount as blocked.
                    balanceAuthorized.Type = SepaBalanceType.Information;
                    vBalances.Add(balanceAuthorized);
                }
            }
            else
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionZinia_ErrorBalance"), "OnDownloadBalances: No balance found in json response:\n" + (string)jsAcctData);

            vaBalances = vBalances.ToArray();
            return ScraperResult.Success;
        }

        /// <summary>
        /// Load the statement for the given account.
        /// </summary>
        public override ScraperResult OnDownloadStatement(out SepaStatement aStmt, SepaAccount aAcct, DateTime tFromDate)
        {
            aStmt = null;

            if (aAcct == null)
                throw new ArgumentNullException();

            // The token comes from OnLogin or OnLoad, and every transaction request sends it.
            if (string.IsNullOrEmpty(m_sAccessToken))
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionZinia_ErrorNoAccessToken"), "OnDownloadStatement: empty m_jsAccessToken");

            // limit the request to a maximum of X days back in time, like the website does
            this.Origin = BANKING_URL;
            // With 90 days, a request starting 200 days back is moved to start 90 days back.
            DateTime limit = DateTime.Today.AddDays(-MaxStatementDays);
            if (tFromDate < limit)
                tFromDate = limit;

            // Find the stored account data containing the internal Id for this account
            string sInternalId = null;

            // Same key as in OnDownloadBalances: the IBAN string if present, otherwise OtherId.
            string sAcctNo = aAcct.IBAN.IBAN ?? aAcct.OtherId;
            JsonObject jsAcctData = _GetStoredAcctData(sAcctNo);
            if (jsAcctData != null)
                sInternalId = jsAcctData.GetIfNotEmpty("internalId");

            // The detail text carries the whole cache to show which account numbers were known.
            if (string.IsNullOrEmpty(sInternalId))
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionZinia_ErrorNoInternalId"), "OnDownloadStatement: no matching internalId:\n" + m_jsAcctDataArray.ToString());

            // get the transactions and import them
            string sTransactionsUrl = TRANSACTIONS_URL + "?cardId=" + sInternalId + "&limit=99&epp=true&fromDate=" + tFromDate.ToString("yyyy-MM-dd") + "&toDate=" + DateTime.Today.ToString("yyyy-MM-dd");
            // Each page holds up to 99 entries between tFromDate and today, with both dates in
            // yyyy-MM-dd format. Later pages reuse this base URL plus a cursor parameter.
            string sUrl = sTransactionsUrl;
            string sNextCursor = null;

            // Entries are inserted into this statement in date order by _AddTransaction.
            aStmt = new SepaStatement("Rpt");
            aStmt.Account = aAcct;

            // iterate the cursors
            do
            {
                // the first request goes without a cursor
                string sResponse = _HttpGetZinia(sUrl);

                JsonArray jsTransactions = null;
                // Status 204 means no transactions in the range. Clearing the cursor ends the loop
                // after this pass.
                if (this.LastHttpStatus == 204)
                {
                    jsTransactions = new JsonArray();    // no content: no transactions for given time frame
                    sNextCursor = null;
                }
                else
                {
                    // Apart from 204, only a 200 response with a JSON object body is accepted.
                    if (this.LastHttpStatus != 200 || !sResponse.StartsWith("{"))
                        return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionZinia_ErrorTransactions"), "OnDownloadStatement - transactions:\n" + sResponse);

                    JsonObject jsCardsResponse = JsonObject.Parse(sResponse);
                    if (!jsCardsResponse.HasOwnProperty("elements"))
                        return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionZinia_ErrorNoCards"), "OnDownloadStatement - no elements:\n" + sResponse);

                    jsTransactions = jsCardsResponse["elements"] as JsonArray;
                    // An empty or missing nextCursor makes this page the last one.
                    sNextCursor = jsCardsResponse.GetIfNotEmpty("metadata.nextCursor");
                }

                // iterate the transactions
                foreach (JsonObject jsTransaction in jsTransactions)
                {
                    // InvalidCsvData is not an error here but a stop signal for a transaction
                    // settled before tFromDate. The rest of this page and all further pages are
                    // then not read.
                    ScraperResult result = _AddTransaction(aStmt, jsTransaction, tFromDate);
                    if (result.Code == ScraperResultCode.InvalidCsvData)
                    {
                        // we jump back too far and get transactions from previous days.
                        // -> exit out of loop and don't retry
                        sNextCursor = null;
                        break;
                    }

                    // Any other failure aborts the download, and the caller still receives the
                    // partly filled aStmt.
                    if (!result.IsSuccess)
                        return result;
                }

                // restart
                sUrl = sTransactionsUrl + "&cursor=" + sNextCursor;

            } while (!string.IsNullOrEmpty(sNextCursor));

            // Balances come from the login cache. If that lookup fails, the statement is still
            // returned with Success, just without balances.
            if (OnDownloadBalances(out SepaBalance[] vaBalances, aAcct).IsSuccess)
            {
                foreach (SepaBalance balance in vaBalances)
                {
                    balance.Amount.SetValue(balance.Amount.Value);
                    aStmt.Balances.Add(balance);
                }
            }

            return ScraperResult.Success;
        }

        /// <summary>
        /// No document list is offered: jsDocList stays null and the result is Success.
        /// </summary>
        public override ScraperResult OnDownloadDocumentList(out JsonArray jsDocList, SepaAccount aAcct, DateTime tFromDate)
        {
            jsDocList = null;
            if (aAcct == null)
                throw new ArgumentNullException();

            return ScraperResult.Success;
        }

        /// <summary>
        /// No document is produced: vbPDF stays null and the result is Success.
        /// </summary>
        public override ScraperResult OnDownloadDocument(out byte[] vbPDF, SepaAccount aAcct, JsonObject jsDoc)
        {
            vbPDF = null;
            return ScraperResult.Success;
        }

        /// <summary>
        /// The logout POST's response is not checked, and both fields are cleared afterwards. The
        /// device UUID stays on the contact, so the next OnLogin takes it up again.
        /// </summary>
        public override void OnLogout()
        {
            // logout
            JsonObject jsLogout = new JsonObject();
            jsLogout["accessToken"] = m_sAccessToken;
            this.HttpPost(m_sLogoutUrl, "application/json", jsLogout.ToString(), "utf-8");

            // forget our UUID
            m_sDeviceUUID = null;
            m_sAccessToken = null;
        }

        //--------------------------------------------------------------------------------------------------

        private HttpHeader[] _ZiniaHeaders()
        {
            // Built anew on each call, so the headers carry the token current at that moment.
            return new HttpHeader[] {
                new HttpHeader("Origin", BANKING_URL),
                new HttpHeader("Referer", REFERER),
                new HttpHeader("accessToken", m_sAccessToken),
            };
        }

        /// <summary>
        /// Takes an optional extra header, appended by growing the array by one slot.
        /// </summary>
        private string _HttpGetZinia(string sURL, HttpHeader aAdditionalHeader = null)
        {
            HttpHeader[] vHeaders = _ZiniaHeaders();
            if (aAdditionalHeader != null)
            {
                int nIdx = vHeaders.Length;
                Array.Resize(ref vHeaders, nIdx + 1);
                vHeaders[nIdx] = aAdditionalHeader;
            }

            return this.HttpGet(sURL, vHeaders);
        }

        /// <summary>
        /// Cards whose currencyCode fails validation are skipped without an account or cache entry.
        /// Otherwise the account is added to vSepaAccts and its cache entry to m_jsAcctDataArray,
        /// in the same order.
        /// </summary>
        private void _GetAccountDetails(string sPAN, JsonObject jsProduct, List<SepaAccount> vSepaAccts)
        {
            string sCurrency = jsProduct.GetIfNotEmpty("currencyCode");
            if (!SepaUtil.IsValidCurrencyCode(sCurrency))
                return;

            SepaAccount aAcct = new SepaAccount();

            JsonObject jsAcctData = new JsonObject();

            // set the bank identifier in the OtherId field
            if (!string.IsNullOrEmpty(sPAN))
            {
                // With a PAN the account is identified by OtherId with type CRDC, and the PAN is
                // the cache key.
                aAcct.OtherId = sPAN;
                aAcct.TypeCode = "CRDC";
                jsAcctData["account_number"] = sPAN;
            }
            else
            {
                // Without a PAN, primaryAccountId is parsed as an IBAN. If that fails, the card is
                // dropped before anything is added.
                aAcct.IBAN = SepaIBAN.TryCapture((string)jsProduct["primaryAccountId"]);
                if (aAcct.IBAN.IsNull)
                    return;   // no valid identifier captured

                aAcct.TypeCode = "CACC";
                jsAcctData["account_number"] = aAcct.IBAN.IBAN;
            }

            string sOwnerName = jsProduct.GetIfNotEmpty("holderName");

            // Product name and holder name are cut to 70 characters.
            aAcct.Name = ScraperUtil.Trim((string)jsProduct["productTypeName"], 70);
            aAcct.Owner.Name = ScraperUtil.Trim(sOwnerName, 70);

            aAcct.Currency = sCurrency;
            vSepaAccts.Add(aAcct);

            // store remaining data for later export
            decimal balance = (decimal)jsProduct["creditDetails.currentBalance"];
            decimal authorized = (decimal)jsProduct["creditDetails.currentAmountAuthorized"];
            decimal limit = (decimal)jsProduct["creditDetails.limit"];
            string internalId = (string)jsProduct["id"];

            // The balance and authorized amount are stored with their sign flipped, while the
            // limit keeps its sign. A currentBalance of 250 becomes a balance of -250.
            jsAcctData["balance"] = -balance;
            jsAcctData["currency"] = sCurrency;
            jsAcctData["internalId"] = internalId;
            jsAcctData["limit"] = limit;
            jsAcctData["authorized"] = -authorized;

            m_jsAcctDataArray.Add(jsAcctData);
        }

        /// <summary>
        /// Builds one statement entry from one transaction object and inserts it into aStmt. It
        /// returns InvalidCsvData to tell OnDownloadStatement that this transaction settled before
        /// tFromDate.
        /// </summary>
        private ScraperResult _AddTransaction(SepaStatement aStmt, JsonObject jsTransaction, DateTime tFromDate)
        {
            // decimal.MinValue marks that no amount was found yet. The first amounts element that
            // has totalAmount supplies both amount and currency.
            decimal amount = decimal.MinValue;
            string sCurrency = null;

            // parse the json doc
            foreach (JsonObject jsAmount in (jsTransaction["amounts"] as JsonArray))
            {
                if (jsAmount.HasOwnProperty("totalAmount"))
                {
                    amount = (decimal)jsAmount["totalAmount"];
                    sCurrency = jsAmount.GetIfNotEmpty("currency");
                    break;
                }
            }

            // A transaction without any totalAmount fails the whole statement download.
            if (amount == decimal.MinValue)
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionZinia_ErrorNoValue"), "_AddTransaction: no amount found:\n" + jsTransaction.ToString());

            // message
            string sInfo = jsTransaction.GetIfNotEmpty("description");
            string sPayee = jsTransaction.GetIfNotEmpty("merchantDetails.name");

            // Without a description, the text is built from payee, city and country code, skipping
            // empty parts: "Shop", "Town" and "XX" give "Shop Town XX".
            if (string.IsNullOrEmpty(sInfo))
            {
                // use merchants name + locality + country code for description, like in the NetBanking
                if (jsTransaction.HasOwnProperty("merchantDetails"))
                {
                    sInfo = sPayee;
                    string sLocality = jsTransaction.GetIfNotEmpty("merchantDetails.address.city");
                    sInfo += string.IsNullOrEmpty(sLocality) ? "" : (" " + sLocality);
                    string sCountryCode = jsTransaction.GetIfNotEmpty("merchantDetails.address.countryCode");
                    sInfo += string.IsNullOrEmpty(sCountryCode) ? "" : (" " + sCountryCode);
                }
                else
                    sInfo = string.Empty;
            }
            // The 140-character cut happens before the bonus line is appended, so the final text
            // can be longer.
            sInfo = ScraperUtil.Trim(sInfo, 140);

            // A missing or non-numeric reward counts as 0, and 0 adds nothing. The format "+0;-#"
            // turns 15 into "+15" and -3 into "-3".
            int nBonusPoints = jsTransaction.GetIfNotNaN<int>("reward.signedAmount", 0);
            if (nBonusPoints != 0)
            {
                string sBonus = Txt.Format("ScraperSessionZinia_BonusPoints", nBonusPoints.ToString("+0;-#"));
                sInfo += Environment.NewLine + sBonus;
            }

            string sStatus = jsTransaction.GetIfNotEmpty("transactionStatusCode");

            DateTime tCreate = jsTransaction.GetDateIfNotEmpty("dateTime");
            DateTime tSettle = jsTransaction.GetDateIfNotEmpty("settlementDate");
            // "date" stands in when there is no settlementDate. If a date is found and lies before
            // tFromDate, the method returns the InvalidCsvData stop signal.
            if (tSettle == DateTime.MinValue)
                tSettle = jsTransaction.GetDateIfNotEmpty("date");

            // exit loop as soon as we jump too far back in time
            if (tSettle != DateTime.MinValue && tSettle < tFromDate)
                return new ScraperResult(ScraperResultCode.InvalidCsvData, null, null);

            SepaTransactionDetails details = new SepaTransactionDetails();
            SepaStatementEntry entry = SepaStatementEntry.CreateEntry(details);

            details.RemittanceInformation = sInfo;
            entry.Amount.SetValue(amount);
            entry.Amount.Currency = sCurrency;

            // For a debit the payee becomes the creditor, otherwise the debtor.
            if (entry.Amount.IsDebit)
                details.Creditor.Name = SepaUtil.EnforceName(sPayee, null);
            else
                details.Debtor.Name = SepaUtil.EnforceName(sPayee, null);

            // AUTHORIZED becomes Pending with only the transaction time set, and LIQUIDATED
            // becomes Booked with the settlement date as booking and value date. Any other status
            // logs a warning and counts as Booked when a settlement date exists, else Pending.
            switch (sStatus)
            {
                case "AUTHORIZED": // booking pending
                    entry.StatusCode = SepaStatementEntryStatus.Pending;
                    details.TransactionDateTime = tCreate;
                    break;

                case "LIQUIDATED": // booking final
                    entry.StatusCode = SepaStatementEntryStatus.Booked;
                    entry.BookingDate = entry.ValueDate = tSettle;
                    details.TransactionDateTime = tCreate;
                    break;

                default:
                    TraceLine(System.Diagnostics.TraceLevel.Warning, "Unknown TransactionStatusCode " + sStatus);
                    entry.StatusCode = tSettle == DateTime.MinValue ? SepaStatementEntryStatus.Pending : SepaStatementEntryStatus.Booked;
                    entry.BookingDate = entry.ValueDate = tSettle;
                    details.TransactionDateTime = tCreate;
                    break;
            }

            // insert in order or replace
            aStmt.Entries.InsertEntry(entry, true);
            return ScraperResult.Success;
        }

        /// <summary>
        /// Linear search for the first cache entry whose account_number equals sAcctNo exactly. It
        /// returns null when nothing matches or the cache is null.
        /// </summary>
        private JsonObject _GetStoredAcctData(string sAcctNo)
        {
            JsonObject jsAcctData = null;
            if (m_jsAcctDataArray == null)
                return null;

            foreach (JsonObject jsData in m_jsAcctDataArray)
            {
                string sThisAcct = jsData.GetIfNotEmpty("account_number");
                if (sThisAcct == sAcctNo)
                {
                    jsAcctData = jsData;
                    break;
                }
            }

            return jsAcctData;
        }
    }
}
