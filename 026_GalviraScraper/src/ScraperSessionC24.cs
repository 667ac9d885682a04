/*
 * Logs in to a banking web API with a two-step QR-code and PIN flow, then lists the user's
 * accounts and pockets and reads their balances and transactions as SEPA objects. OnLogin fetches
 * a QR token and returns it as a PNG challenge. OnContinueLogin trades that token and the user's
 * six-digit PIN for a bearer token, then loads the account list. The raw account JSON kept in
 * m_jsAccountArray is shared by the later calls: OnDownloadBalances and _AddPocketToList read it,
 * and _CreateAcct writes a computed hold_balance into each entry. Statements come from the
 * paginated transaction search in _GetTransactions, and each result is turned into an entry by
 * _ConvertTransaction.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Collections.Generic;
using System.Text;

using Galvira.Json;
using Galvira.Interweb;
using Galvira.Sepa;
using Galvira.Crypto;

using QRCoder;


namespace Galvira.Scraper
{
    /// <summary>
    /// Session state lives in three fields that OnSave and OnLoad carry between calls, so OnLogin
    /// and OnContinueLogin can run in separate invocations.
    /// </summary>
    public class ScraperSessionC24 : ScraperSession
    {

        // The API URL.
        private const string API_URL = "https://api.c24.de/api";


        /// <summary>
        /// Every account, balance and statement entry built here gets this currency, whatever the
        /// JSON says.
        /// </summary>
        private const string CURRENCY = "EUR"; // default currency.


        // Session state variables.
        private string m_sQrToken;
        /// <summary>
        /// Cleared at the start of OnLogin and set only after /web-login/complete/ returns a Bearer
        /// token_type.
        /// </summary>
        private string m_sBearerAuthentication;

        /// <summary>
        /// Holds the raw "accounts" JSON from login, with each pocket object appended after it.
        /// Each account that has an account_number carries a hold_balance that _CreateAcct wrote
        /// in. OnDownloadBalances needs this array to be filled, so it must not run before a
        /// successful OnContinueLogin or OnLoad.
        /// </summary>
        private JsonArray m_jsAccountArray;


        public override void OnLoad(JsonObject js)
        {
            // The keys come from nameof, so they match OnSave exactly. Renaming a field changes
            // its key, and state saved under the old name would then load as null.
            m_sQrToken = (string)js[nameof(m_sQrToken)];
            m_sBearerAuthentication = (string)js[nameof(m_sBearerAuthentication)];

            m_jsAccountArray = js[nameof(m_jsAccountArray)] as JsonArray;
        }

        public override void OnSave(JsonObject js)
        {
            // m_sQrToken has to be kept here because OnContinueLogin posts it back to the status
            // endpoint in a later call.
            js[nameof(m_sQrToken)] = m_sQrToken;
            js[nameof(m_sBearerAuthentication)] = m_sBearerAuthentication;

            js[nameof(m_jsAccountArray)] = m_jsAccountArray;
        }

        //--------------------------------------------------------------
        // class ScraperSessionC24 - OnLogin
        //
        // Login. Get a qrtoken, convert to qrcode, and use it as challenge.
        // Require next step OnContinueLogin with PIN from TAN app.
        // Requires SCA strong customer authentication - two-factor authentication.
        //
        //--------------------------------------------------------------
        public override ScraperResult OnLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
        {
            vAccts = null;

            // Dropping the old bearer value means a failed login leaves no stale token to be saved
            // by OnSave.
            m_sBearerAuthentication = null;


            // Initialize the session.
            ThrowOnHttpError = false;
            ContentEncoding = Encoding.UTF8; // set response HTML body encoding.

            // With ThrowOnHttpError off, failed requests return a body instead of throwing. So
            // every call below checks LastHttpStatus and whether the body starts with "{" before
            // it parses JSON. The body of this first page is thrown away and replaced by the token
            // response.
            string sPage = HttpGet("https://banking.c24.de/login");

            string sNextPageUrl = API_URL + "/qrtoken/generate/";
            sPage = HttpGet(sNextPageUrl);
            if (LastHttpStatus >= 400 || !sPage.StartsWith("{"))
            {
                return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get("ScraperSessionC24_ErrorNoToken"), sPage);
            }

            var jsQrToken = JsonObject.Parse(sPage);
            m_sQrToken = jsQrToken.GetIfNotEmpty("qrtoken");
            // The token has to parse as an absolute URI. It is used both as the QR text and as the
            // clickable challenge link, so any other form is rejected as a login failure.
            if (!Uri.TryCreate(m_sQrToken, UriKind.Absolute, out var tokenUri))
            {
                // If this is ever the image itself, it wants a non-uri token type.
                return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get("ScraperSessionC24_ErrorBadTokenType"), sPage);
            }

            QRCodeGenerator qrGenerator = new QRCodeGenerator();
            // ECC level M is QRCoder's medium error-correction level. The PNG uses 10 pixels per
            // module and keeps the quiet zone so scanners can find the code's edges.
            QRCodeData qrCodeData = qrGenerator.CreateQrCode(m_sQrToken, QRCodeGenerator.ECCLevel.M);
            PngByteQRCode qrCode = new PngByteQRCode(qrCodeData);
            byte[] aQr = qrCode.GetGraphic(10, drawQuietZones: true);

            string sChallengeMessage = Txt.Get("ScraperSessionC24_ChallengePrompt");
            // This is a challenge result, not a success. The caller must gather the PIN as the
            // challenge response and then call OnContinueLogin on the same session state.
            ScraperResult result = new ScraperResult(ScraperResultChallengeType.Image, sChallengeMessage, aQr, "image/png");
            result.ChallengeResponseLabel = Txt.Get("ScraperSessionC24_PinPrompt");
            // The same token URI is offered as a link as well as the image.
            result.SetChallengeLink(tokenUri, Txt.Get("ScraperSessionC24_ChallengeLinkLabel"));
            return result;
        }

        public override ScraperResult OnContinueLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
        {
            vAccts = null;

            string sTan = ScraperUtil.Squeeze(jsCredential.GetIfNotEmpty(CREDENTIAL_CHALLENGERESPONSE));
            // The response is kept only if it is exactly six digits after ScraperUtil.Squeeze.
            // Anything else fails at once, before any HTTP request is made.
            if (String.IsNullOrEmpty(sTan) || sTan.Length != 6 || !SepaUtil.IsNumeric(sTan))
            {
                return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get("ScraperSessionC24_ErrorMalformedTan"), "OnContinueLogin - jsCredential: " + jsCredential.ToString());
            }

            // Post to get a web-login token.
            var jsQrRequest = new JsonObject();
            jsQrRequest["qrtoken"] = m_sQrToken;
            // The qrtoken from OnLogin is posted to the status endpoint, which is expected to
            // return a web_login_uuid. If OnLoad restored a null token, the body carries a null
            // qrtoken.
            string sPage = HttpPost(API_URL + "/qrtoken/status/", "application/json", jsQrRequest.ToString());
            if (!sPage.StartsWith("{"))
            {
                return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get("ScraperSessionC24_ErrorLogin"), "OnContinueLogin no status json response: " + sPage);
            }
            // The body is checked first, so a non-JSON reply is reported as a general login error.
            // Only a JSON reply with status 400 or above gives the timeout message.
            if (LastHttpStatus >= 400)
            {
                return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get("ScraperSessionC24_ErrorLoginTimeout"), "OnContinueLogin status response: " + sPage);
            }

            var jsTokenResponse = JsonObject.Parse(sPage);
            string sTokenUuid = jsTokenResponse.GetIfNotEmpty("web_login_uuid");
            if (String.IsNullOrEmpty(sTokenUuid))
            {
                return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get("ScraperSessionC24_ErrorLogin"), "OnContinueLogin - no web_login_uuid: " + sPage);
            }

            // Post for an Authorization Bearer token. Transaction authentication number (TAN).
            jsQrRequest["web_login_uuid"] = sTokenUuid;
            // The same request object is reused, so this body holds qrtoken, web_login_uuid and
            // web_login_pin together. The check below needs exactly 200, unlike the >= 400 test
            // above.
            jsQrRequest["web_login_pin"] = sTan;
            sPage = HttpPost(API_URL + "/web-login/complete/", "application/json", jsQrRequest.ToString());
            if (LastHttpStatus != 200 || !sPage.StartsWith("{"))
            {
                return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get("ScraperSessionC24_ErrorNoMatch"), "OnContinueLogin complete: " + sPage);
            }

            jsTokenResponse = JsonObject.Parse(sPage);
            string sTokenType = jsTokenResponse.GetIfNotEmpty("token_type");
            // The token type must start with "Bearer" before access_token is trusted as the
            // authorization value.
            if (!sTokenType.StartsWith("Bearer"))
            {
                return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get("ScraperSessionC24_ErrorLogin"), "OnContinueLogin - no Bearer: " + sPage);
            }
            m_sBearerAuthentication = jsTokenResponse.GetIfNotEmpty("access_token");
            // From here on, every request sends this bearer token, including the accounts request
            // just below and all later balance and transaction calls.
            SetBearerAuthentication(m_sBearerAuthentication);

            sPage = HttpGet(API_URL + "/user/me/accounts/internal/");
            if (LastHttpStatus != 200 || !sPage.StartsWith("{"))
            {
                return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get("ScraperSessionC24_ErrorNoStartPage"), "OnContinueLogin startpage: " + sPage);
            }
            var jsLoginResponse = JsonObject.Parse(sPage);
            // A JSON reply without an "accounts" property counts as a failed start page, even with
            // status 200.
            if (!jsLoginResponse.HasOwnProperty("accounts"))
            {
                return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get("ScraperSessionC24_ErrorNoStartPage"), "OnContinueLogin no accounts on startpage: " + sPage);
            }

            // Download and parse the accounts on the start page.
            m_jsAccountArray = jsLoginResponse["accounts"] as JsonArray;
            // "pockets" is optional. When it is missing, the loop below walks an empty array and
            // only the accounts are listed.
            JsonArray jsPockets = jsLoginResponse["pockets"] as JsonArray;
            List<SepaAccount> alAccts = new List<SepaAccount>();
            foreach (JsonObject jsAccount in m_jsAccountArray)
            {
                _AddAcctToList(jsAccount, alAccts);
            }
            // Accounts are all converted before any pocket, because _AddPocketToList looks for a
            // pocket's owner in m_jsAccountArray.
            foreach (JsonObject jsAccount in jsPockets ?? new JsonArray())
            {
                _AddPocketToList(jsAccount, alAccts);
                // Each pocket is appended after its own conversion, so the array then holds
                // pockets too. OnDownloadBalances can later match them by pocket_number.
                m_jsAccountArray.Add(jsAccount);
            }

            vAccts = alAccts.ToArray();
            return ScraperResult.Success;
        }

        //--------------------------------------------------------------
        // class ScraperSessionC24 - OnDownloadBalances
        //
        // Read the balance from the accounts startpage.
        //--------------------------------------------------------------
        public override ScraperResult OnDownloadBalances(out SepaBalance[] vaBalances, SepaAccount aAcct)
        {
            vaBalances = null;

            // The IBAN's account number is compared with both account_number and pocket_number of
            // every stored entry.
            string sAccountNumber = aAcct.IBAN.AcctNo;

            foreach (JsonObject jsAccount in m_jsAccountArray)
            {
                string sAccountId = jsAccount.GetIfNotEmpty("account_number");
                string sPocketId = jsAccount.GetIfNotEmpty("pocket_number");
                // The first entry that matches decides the result. Every path inside this block
                // breaks out of the loop.
                if (ScraperUtil.AcctNoCompare(sAccountNumber, sAccountId) || ScraperUtil.AcctNoCompare(sAccountNumber, sPocketId))
                {
                    string sBalance = jsAccount.GetIfNotEmpty("total_balance");
                    // With no total_balance, the loop stops and vaBalances stays null, so the
                    // account is reported as having no balance.
                    if (sBalance == null)
                    {
                        break;
                    }

                    // Amounts are JSON strings with a decimal point, so they are parsed in US
                    // format, for example "1234.56".
                    decimal nValue = ScraperUtil.ParseValue(sBalance, ScraperDecimalFormat.US);

                    decimal nPrelim;
                    nPrelim = 0.00m;
                    // hold_balance is normally the value _CreateAcct wrote: the negated sum of
                    // preliminary amounts. For example, total "100.00" and hold "25.00" give a
                    // ClosingBooked balance of 125.00.
                    sBalance = jsAccount.GetIfNotEmpty("hold_balance");
                    if (sBalance != null)
                    {
                        nPrelim = ScraperUtil.ParseValue(sBalance, ScraperDecimalFormat.US);

                        // Total accounting balance is clearing plus preliminary.
                        nValue += nPrelim;
                    }

                    // Both balances are dated today, because the API gives only current figures.
                    SepaBalance tBalance = new SepaBalance(nValue, CURRENCY, DateTime.Today, SepaBalanceType.ClosingBooked);


                    sBalance = jsAccount.GetIfNotEmpty("available_balance");
                    if (sBalance != null)
                    {
                        // Available balance is available less the prelimanary hold.

                        nValue = ScraperUtil.ParseValue(sBalance, ScraperDecimalFormat.US);

                        // Takes the hold off the available amount. With available_balance
                        // "80.00" and hold_balance "25.00", the available balance becomes 55.00.
                        nValue -= nPrelim;

                        SepaBalance tAvail = new SepaBalance(nValue, CURRENCY, DateTime.Today, SepaBalanceType.InterimAvailable);

                        // When available_balance exists, two balances are returned in a fixed
                        // order: booked first, then available.
                        vaBalances = new SepaBalance[2];
                        vaBalances[0] = tBalance;
                        vaBalances[1] = tAvail;
                        break;
                    }
                    else
                    {
                        vaBalances = new SepaBalance[1];
                        vaBalances[0] = tBalance;
                        break;
                    }
                }
            }

            // This covers two cases: no stored entry matched the account, or the match had no
            // total_balance.
            if (vaBalances == null || vaBalances.Length < 1)
            {
                // Did not find that account or that balance.
                string sCfg = Txt.Format("ScraperSessionC24_ErrorNoBalance", sAccountNumber);
                string sLog = "OnDownloadBalances: no balance found" + "\n" + m_jsAccountArray.ToString();
                return new ScraperResult(ScraperResultCode.ScraperFailure, sCfg, sLog);
            }

            return ScraperResult.Success;
        }

        //--------------------------------------------------------------
        // class ScraperSessionC24 - OnDownloadStatement
        //
        // Get a statement from some starting date.
        //--------------------------------------------------------------
        public override ScraperResult OnDownloadStatement(out SepaStatement aStmt, SepaAccount aAcct, DateTime tFromDate)
        {
            aStmt = null;

            // A null account, or one with an empty GermanAcctNo, is rejected with an exception
            // rather than a ScraperResult.
            if (aAcct == null || String.IsNullOrEmpty(aAcct.GermanAcctNo))
            {
                throw new ArgumentException();
            }

            aStmt = new SepaStatement("Rpt"); // daily transaction report
            aStmt.Account = aAcct;

            JsonArray jsAccountNumbers = new JsonArray();
            // The search criteria take a JSON array of account numbers. Here it holds only this
            // account's number.
            string sAccountNumber = aAcct.AcctNo;
            jsAccountNumbers.Add(sAccountNumber);

            // The range runs from tFromDate up to today. DateTime.MinValue drops the lower bound,
            // and a failed page raises ScraperException out of this method.
            JsonArray jsTransactions = _GetTransactions(tFromDate, DateTime.Today, jsAccountNumbers);

            foreach (JsonObject jsTransaction in jsTransactions)
            {
                SepaStatementEntry tEntry = _ConvertTransaction(jsTransaction);
                // Entries are inserted one by one in the order the API returned them.
                aStmt.Entries.InsertEntry(tEntry, true);
            }

            // Balances are added only if they can be found. A failed balance lookup still leaves
            // the statement successful, just without balances.
            if (OnDownloadBalances(out var aBalances, aAcct).IsSuccess)
            {
                foreach (var tBalance in aBalances)
                {
                    aStmt.Balances.Add(tBalance);
                }
            }

            return ScraperResult.Success;
        }

        //--------------------------------------------------------------
        // class ScraperSessionC24 - OnLogout
        //
        // The session is over so tell the website - log out.
        //--------------------------------------------------------------
        public override void OnLogout()
        {
            // Post the logout.
            string sPostUrl = API_URL + "/web-login/logout/";
            // The logout response is ignored, and nothing is cleared on this side.
            HttpPost(sPostUrl, "text/plain", String.Empty);
        }





        //--------------------------------------------------------------
        // class ScraperSessionC24 - _AddAcctToList
        //
        // The json has one account object.
        // Convert the json into a SepaAccount and
        // add the SepaAccount to the list of accounts.
        //--------------------------------------------------------------
        private void _AddAcctToList(JsonObject jsAccount, List<SepaAccount> vAcctsList)
        {
            // _CreateAcct returns null for external accounts, for accounts with another bank code,
            // and for entries with neither an IBAN nor a pocket_number. All of these are left out.
            SepaAccount aAcct = _CreateAcct(jsAccount);
            if (aAcct == null)
            {
                // Not an internal account. Ignore.
                return;
            }

            // Add to list of accounts.
            vAcctsList.Add(aAcct);
        }

        //--------------------------------------------------------------
        // class ScraperSessionC24 - _AddPocketToList
        //
        // The json has one pocket object. Only the relevant ids.
        // Convert the json in a sepa account and
        // add the sepa account to the list of accounts.
        //--------------------------------------------------------------
        private void _AddPocketToList(JsonObject jsAccount, List<SepaAccount> vAcctsList)
        {
            // A pocket is listed under a copy of its owner account's details, with its own IBAN
            // and name.
            string sParentAcct = jsAccount.GetIfNotEmpty("parent_account_number");
            string sPocketNumber = jsAccount.GetIfNotEmpty("pocket_number");
            string sName = jsAccount.GetIfNotEmpty("custom_details.name");
            string sIBAN = jsAccount.GetIfNotEmpty("iban");
            // A pocket without its own IBAN is skipped unless it has both a parent account number
            // and a pocket number to build one from.
            if (String.IsNullOrEmpty(sIBAN))
            {
                if (String.IsNullOrEmpty(sParentAcct)|| String.IsNullOrEmpty(sPocketNumber))
                {
                    return;
                }
            }

            // Find the real account that owns this pocket by its bank account number.
            SepaAccount tAcct = null;
            // The owner is the first stored entry whose IBAN ends with the parent account number.
            // This search also covers pockets that were appended earlier.
            foreach (JsonObject jsOwner in m_jsAccountArray)
            {
                string sOwnerIBAN = jsOwner.GetIfNotEmpty("iban");
                if (!String.IsNullOrEmpty(sOwnerIBAN) && sOwnerIBAN.EndsWith(sParentAcct))
                {
                    tAcct = _CreateAcct(jsOwner);
                    if (String.IsNullOrEmpty(sIBAN))
                    {
                        // Create an IBAN which is normal except in the account number.
                        string sBankCode = tAcct.BankCode;
                        string sCountry = tAcct.IBAN.CountryCode;
                        // The built IBAN keeps the owner's country and bank code but puts the
                        // pocket number in place of the account number.
                        tAcct.IBAN = new SepaIBAN(sCountry, sBankCode, sPocketNumber);
                    }
                    else
                    {
                        // Parse the IBAN.
                        tAcct.IBAN = SepaIBAN.TryCapture(sIBAN);
                    }
                    // The pocket's custom name replaces the owner's name. It is passed through
                    // NullTrim with a limit of 70.
                    tAcct.Name = ScraperUtil.NullTrim(sName, 70);
                    break;
                }
            }
            // A pocket whose owner is not found in the array is dropped without any message.
            if (tAcct != null)
            {
                vAcctsList.Add(tAcct);
            }
        }

        //--------------------------------------------------------------
        // class ScraperSessionC24 - _CreateAcct
        //
        // Convert the json in a sepa account.
        //--------------------------------------------------------------
        private SepaAccount _CreateAcct(JsonObject jsAccount)
        {
            // Ignore non-bank accounts to other banks.
            if (!jsAccount.GetIfNotNaN<bool>("internal", true))
            {
                // This is reached only when "internal" is present and false. A missing flag counts
                // as internal.
                return null;
            }

            string sOwnerName = jsAccount.GetIfNotEmpty("account_holder_name");
            string sName = jsAccount.GetIfNotEmpty("name");
            // When there is no plain name, the custom name under custom_details is used.
            if (String.IsNullOrEmpty(sName))
            {
                sName = jsAccount.GetIfNotEmpty("custom_details.name");
            }
            string sAcctNo = jsAccount.GetIfNotEmpty("account_number");
            // TryCapture is given the raw iban string. The IsNull test below decides between IBAN
            // accounts and pocket-only entries.
            SepaIBAN tIBAN = SepaIBAN.TryCapture(jsAccount.GetIfNotEmpty("iban"));

            var tAcct = new SepaAccount();
            tAcct.Owner.Name = ScraperUtil.NullTrim(sOwnerName, 70);
            tAcct.Name = ScraperUtil.NullTrim(sName, 70);
            tAcct.Currency = CURRENCY;
            tAcct.Servicer.BIC = SepaBIC.TryCapture((string)jsAccount["bic"]);
            tAcct.Servicer.Name = ScraperUtil.NullTrim((string)jsAccount["bankname"], 70);
            tAcct.IBAN = tIBAN;

            // With no usable IBAN, the entry is kept only if it has a pocket_number, which becomes
            // OtherId. Otherwise null is returned and an info trace is written.
            if (tIBAN.IsNull)
            {
                string sPocketId = jsAccount.GetIfNotEmpty("pocket_number");
                // This trace goes to the log only. No ScraperResult is built here.
                if (String.IsNullOrEmpty(sPocketId))
                {
                    // Does not have the account number in either format.
                    tAcct = null;
                    TraceLine(TraceLevel.Info, Txt.Format("ScraperSessionC24_ErrorAcctNumberNotFound", "_CreateAcct - no account_number: " + jsAccount.ToString()));
                }
                else
                {
                    // Does not have an IBAN?
                    tAcct.OtherId = sPocketId;
                }
            }
            else if (tIBAN.BankCode != "50024024")
            {
                // A bank account to some other bank.
                tAcct = null;
            }

            // This runs even when tAcct has just been set to null, so every entry with an
            // account_number gets a hold_balance. Each call makes at least one transaction search
            // request. The value is written back into the shared JSON, where OnDownloadBalances
            // reads it.
            if (!String.IsNullOrEmpty(sAcctNo))
            {
                // Get the preliminary transactions and add any preliminary amount to the hold balance.
                decimal nPrelim = _GetPreliminaryAmount(sAcctNo);
                jsAccount["hold_balance"] = nPrelim.ToString("0.00", CultureInfo.InvariantCulture);
            }

            return tAcct;
        }

        //--------------------------------------------------------------
        // class ScraperSessionC24 - _GetTransactions
        //
        // Get all the transactions over the given duration.
        //
        // The sepa transaction json container is different in form to Fidor v3.
        // But, the transaction json object does seem the same.
        //--------------------------------------------------------------
        private JsonArray _GetTransactions(DateTime tFromDate, DateTime tToDate, JsonArray jsAccountsArray)
        {
            // If the first page returns transactions, this empty array is replaced by that page's
            // own array. Later pages are then appended to it.
            JsonArray jsTransactionsArray = new JsonArray();

            const string API_PATH = API_URL + "/v3/transactions/search/";

            string sFromDate = tFromDate.ToString("yyyy-MM-dd");
            string sToDate = tToDate.ToString("yyyy-MM-dd");

            // Paginate through as many batches of transactions that it takes.
            int nOffset = 0;

            JsonObject jsSearch = new JsonObject();
            JsonObject jsCriteria = new JsonObject();
            JsonObject jsPagination = new JsonObject();

            // DateTime.MinValue means no start date, so date_from is left out and only date_to
            // bounds the search.
            if (tFromDate != DateTime.MinValue)
            {
                jsCriteria["date_from"] = sFromDate;
            }
            jsCriteria["date_to"] = sToDate;
            // jsPagination stays the same object inside jsSearch. Changing its offset and limit at
            // the end of each pass changes the next request body.
            jsCriteria["account_numbers"] = jsAccountsArray;

            jsSearch["criteria"] = jsCriteria;

            const int DEFAULT_LIMIT = 100;
            // The starting page size is 100. After each page, the size comes from the server's
            // pagination.limit, with 100 as the fallback.
            jsPagination["limit"] = DEFAULT_LIMIT;
            jsPagination["offset"] = nOffset;
            jsSearch["pagination"] = jsPagination;

            bool bMore = true;
            do
            {
                // Post for the json list of transactions.
                string sPage = HttpPost(API_PATH, "application/json", jsSearch.ToString(), "utf-8");
                // A bad page aborts the whole search with ScraperException. Transactions already
                // gathered are not returned.
                if (LastHttpStatus >= 400 || !sPage.StartsWith("{"))
                {
                    throw new ScraperException(new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionC24_ErrorBadTransactionsResponse"), sPage));
                }

                var jsResults = JsonObject.Parse(sPage);
                var jsTransactions = jsResults["transactions"] as JsonArray;

                // This stays true while the pages so far have been empty. In that case the current
                // page's array becomes the accumulator.
                if (jsTransactionsArray.Count == 0)
                {
                    // Start a new transactions array.
                    jsTransactionsArray = jsTransactions;
                }
                else
                {
                    foreach (JsonObject jsTransaction in jsTransactions)
                    {
                        // Add to the existing transactions array.
                        jsTransactionsArray.Add(jsTransaction);
                    }
                }

                // Detect additional pages.
                bMore = jsResults.GetIfNotNaN<bool>("pagination.more", false) && jsTransactions.Count > 0;
                // The loop continues only if the server says there is more and this page was not
                // empty, so an empty page cannot loop forever. For example, 250 results with limit
                // 100 are asked for at offsets 0, 100 and 200.
                jsPagination["limit"] = jsResults.GetIfNotNaN<int>("pagination.limit", DEFAULT_LIMIT);
                // The offset moves by the number actually received, not by the limit. A short page
                // still lines up the next request.
                nOffset += jsTransactions.Count;
                jsPagination["offset"] = nOffset;
            }
            while (bMore);

            return jsTransactionsArray;
        }

        //--------------------------------------------------------------
        // class ScraperSessionC24 - _ConvertTransaction
        //
        // The json has one Sepa transaction.
        // Convert the json in a Sepa statement entry.
        //--------------------------------------------------------------
        private SepaStatementEntry _ConvertTransaction(JsonObject jsTransaction)
        {
            DateTime tBookingDate = jsTransaction.GetDateIfNotEmpty("date");
            // The parsed date is converted to CET and then used as both booking date and value
            // date.
            tBookingDate = SepaDateUtil.ConvertToCet(tBookingDate);

            decimal nValue = jsTransaction.GetIfNotNaN<decimal>("amount");

            string sTransId = jsTransaction.GetIfNotEmpty("id");
            string sEndToEndId = jsTransaction.GetIfNotEmpty("end_to_end_id");
            jsTransaction.GetIfNotEmpty("initiator_name");
            string sCounterpart = jsTransaction.GetIfNotEmpty("counterpart");
            bool bPrelim = jsTransaction.GetIfNotNaN<bool>("preliminary");

            string sTransactionType = jsTransaction.GetIfNotEmpty("type");
            string sTransactionSubType  = jsTransaction.GetIfNotEmpty("subtype");

            // Type and subtype are joined with a space, for example "transfer" and "sepa" become
            // "transfer sepa".
            sTransactionType = String.IsNullOrEmpty(sTransactionSubType) ? sTransactionType : sTransactionType + " " + sTransactionSubType;

            // The counterpart follows after a comma, for example "transfer sepa, Shop". Without a
            // counterpart, only the type text is used.
            string sAddlInfo = String.IsNullOrEmpty(sCounterpart) ? sTransactionType : sTransactionType + ", " + sCounterpart;
            string sUnstructured = jsTransaction.GetIfNotEmpty("purpose");

            // Grab the data property.
            string sCounterAcct = null;
            // The "data" array can override the purpose field and supply the counterparty IBAN.
            // Its entries are handled in array order.
            var jsDatas = jsTransaction["data"] as JsonArray;
            if (jsDatas != null)
            {
                foreach (JsonObject jsData in jsDatas)
                {
                    string sTitle = jsData.GetIfNotEmpty("title");
                    string sData = jsData.GetIfNotEmpty("content");
                    // Titles not listed here are ignored. A "Verwendungszweck" entry overwrites
                    // anything gathered before it, including "Beschreibung" text placed earlier in
                    // the array.
                    switch (sTitle)
                    {
                        case "Verwendungszweck":
                            sUnstructured = sData;
                            break;

                        case "Beschreibung":
                            // "Beschreibung" is added after any existing purpose text, with a
                            // space between them.
                            sUnstructured = String.IsNullOrEmpty(sUnstructured) ? sData : sUnstructured + " " + sData;
                            break;

                        case "IBAN":
                            sCounterAcct = sData;
                            break;

                        case "Konto":
                            // Usually the same as the IBAN without the bank code.
                            break;
                    }
                }
            }

            SepaTransactionDetails tDetails = new SepaTransactionDetails();
            SepaStatementEntry tEntry = SepaStatementEntry.CreateEntry(tDetails);
            tDetails.TransactionIdentification = ScraperUtil.NullTrim(sTransId, 35);
            tDetails.EndToEndId = ScraperUtil.NullTrim(sEndToEndId, 35);
            tDetails.RemittanceInformation = ScraperUtil.NullTrim(sUnstructured, 140);
            tEntry.BookingDate = tBookingDate;
            tEntry.ValueDate = tBookingDate;
            tEntry.Amount.SetValue(nValue);
            tEntry.Amount.Currency = CURRENCY;
            tEntry.AdditionalEntryInformation = ScraperUtil.NullTrim(sAddlInfo, 500);
            // A preliminary flag marks the entry Pending. A missing or false flag marks it Booked.
            if (bPrelim)
            {
                tEntry.StatusCode = SepaStatementEntryStatus.Pending;
            }
            else
            {
                tEntry.StatusCode = SepaStatementEntryStatus.Booked;
            }

            // Handle the two sides of the transaction separately based on the sign of the transaction amount.
            if (nValue >= 0.00m)
            {
                // Receiving an amount from the debtor.
                tDetails.Debtor.Name = ScraperUtil.NullTrim(sCounterpart, 70);
                // Zero amounts fall into this incoming branch too, so the counterpart is recorded
                // as debtor.
                if (!String.IsNullOrEmpty(sCounterAcct))
                {
                    tDetails.DebtorAccount.IBAN = new SepaIBAN(sCounterAcct);
                }
            }
            else
            {
                // Sending an amount to the creditor.
                tDetails.Creditor.Name = ScraperUtil.NullTrim(sCounterpart, 70);
                if (!String.IsNullOrEmpty(sCounterAcct))
                {
                    tDetails.CreditorAccount.IBAN = new SepaIBAN(sCounterAcct);
                }
            }

            return tEntry;
        }

        //--------------------------------------------------------------
        // class ScraperSessionC24 - _GetPreliminaryAmount
        //
        // Get the transactions that have not yet booked and
        // calculate a balance that is the preliminary amount.
        //--------------------------------------------------------------
        private decimal _GetPreliminaryAmount(string sAccountNumber)
        {
            decimal nPreliminary;
            nPreliminary = 0.00m; // hold balance
            {
                JsonArray jsAccountNumbers = new JsonArray();
                jsAccountNumbers.Add(sAccountNumber);

                // Get yesterday's transactions so the bookings and preliminaries from the past day are all there.
                DateTime tBeginDate = DateTime.Today.AddDays(-1);
                // If yesterday is not a bank business day, the start date steps back one day at a
                // time until it reaches one.
                while (!SepaDateUtil.IsBankBusinessDay(tBeginDate))
                {
                    tBeginDate = tBeginDate.AddDays(-1);
                }

                // The search covers that business day through today, for this account number only.
                JsonArray jsTransactions = _GetTransactions(tBeginDate, DateTime.Today, jsAccountNumbers);

                foreach (JsonObject jsTransaction in jsTransactions)
                {
                    bool bPrelim = jsTransaction.GetIfNotNaN<bool>("preliminary");
                    string sTransAcctNo = jsTransaction.GetIfNotEmpty("account_number");
                    // Only preliminary transactions whose own account_number matches are added up.
                    // Transactions without an amount are skipped.
                    if (bPrelim && ScraperUtil.AcctNoCompare(sTransAcctNo, sAccountNumber))
                    {
                        // Add to preliminary amount.
                        string sAmount = jsTransaction.GetIfNotEmpty("amount");
                        if (!String.IsNullOrEmpty(sAmount))
                        {
                            decimal nAmount = ScraperUtil.ParseValue(sAmount, ScraperDecimalFormat.US);
                            nPreliminary += nAmount;
                        }
                    }
                }
            }

            // The result is the negated sum. For example, preliminary amounts of -25.00 and -5.00
            // sum to -30.00, so this returns 30.00, stored as hold_balance "30.00".
            return -nPreliminary; // hold on ledger balance
        }

    } // ScraperSessionC24
}
