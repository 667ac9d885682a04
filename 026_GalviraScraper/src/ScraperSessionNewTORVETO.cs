/*
 * Logs a user into the bank's web API and turns its accounts, credit cards, transactions and
 * stored documents into the Sepa model used by ScraperSession. OnLogin first fetches the login
 * page to obtain an XSRF cookie, which HttpSendRequest then attaches to every later request, and
 * then requests an access token with the user's credentials. When the token response carries an
 * MFA id, a small state machine in the MFA fields drives method selection, the challenge and the
 * final token exchange across repeated OnLogin/OnContinueLogin calls. Once authorized,
 * _ContinueLoginAuthorized fills m_vAccounts, and every download method looks its target up there
 * through _FindAccount.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Galvira.Crypto;
using Galvira.Csv;
using Galvira.Interweb;
using Galvira.Json;
using Galvira.Sepa;

namespace Galvira.Scraper
{
    /// <summary>
    /// ScraperSession for the new TORVETO ASPSP API including MFA.
    /// </summary>
    class ScraperSessionNewTORVETO : ScraperSession
    {
        /// <summary>
        /// Credential key under which the chosen MFA method travels back from the user. It is also
        /// the attribute name inside each MFA method and challenge JSON, so one constant serves
        /// both the query result and the request bodies.
        /// </summary>
        private const string CREDENTIAL_METHODATTRIBUTES = "methodType";
        private const string DOCUMENTTYPEID_BANKACCOUNTSTATEMENT = "9cae635a-fba3-11ec-b939-0242ac120002";
        private const string DOCUMENTTYPE_BANKACCOUNTSTATEMENT = "bankAccountStatement";
        private const string DOCUMENTTYPEID_SIGNEDBANKACCOUNTSTATEMENT = "f69e1f4e-59af-41f2-80c8-005bb393293e";
        private const string DOCUMENTTYPE_SIGNEDBANKACCOUNTSTATEMENT = "signedBankAccountStatement";
        private const string DOCUMENTTYPEID_CREDITCARDSTATEMENT = "75517f66-bd09-4a24-bdde-d752b4429e13";
        private const string DOCUMENTTYPE_CREDITCARDSTATEMENT = "creditCardStatement";

        /// <summary>
        /// Chosen at construction. It selects the token grant type in OnLogin and also decides
        /// whether checking and savings accounts are loaded at all; when false, only credit cards
        /// are listed.
        /// </summary>
        private bool m_fBankingUserSCA;
        /// <summary>
        /// Bank-side account and card data built after authorization. Every download method
        /// resolves its SepaAccount against this list, so it must be filled by a successful login
        /// first.
        /// </summary>
        private List<ScraperAccountTORVETO> m_vAccounts;
        /// <summary>
        /// Value of the __Host-xsrf cookie read after the first login page request. HttpSendRequest
        /// echoes it as a header on every request while it is non-empty.
        /// </summary>
        private string m_sXsrfToken;
        /// <summary>
        /// Access token from the last successful token response. It is posted again when the MFA
        /// result is exchanged for a full token.
        /// </summary>
        private string m_sAccessToken;
        /// <summary>
        /// Current step of the MFA dialog; _ContinueLogin dispatches on it, and
        /// _LoginContinueGetMethods and _ProcessChallengeResponse advance it.
        /// </summary>
        private MFAState m_nMfaState;
        /// <summary>
        /// MFA id from the first token response. It is used in the methods URL and in the final
        /// token exchange.
        /// </summary>
        private string m_sMfaId;
        /// <summary>
        /// Challenge id taken from the latest challenge response. It addresses both the TAN post
        /// and the polling request.
        /// </summary>
        private string m_sMfaChallengeId;
        /// <summary>
        /// Method type of the running challenge, posted back together with a chipTAN response.
        /// </summary>
        private string m_sMfaMethodType;
        /// <summary>
        /// Method list returned by the MFA methods endpoint. It is kept for the session and cleared
        /// on each MFA restart.
        /// </summary>
        private JsonArray m_jsMFAMethods;

        /// <summary>
        /// Sets the session defaults the rest of the class relies on: HTTP errors are returned
        /// instead of thrown, JSON bodies use the JSON:API media type, and the statement and
        /// document ranges are capped.
        /// </summary>
        public ScraperSessionNewTORVETO(bool fBankingUserSCA)
        {
            // Default trace settings.
            TraceOptions = HttpClientTraceOptions.UrlQuery |
                HttpClientTraceOptions.Headers |
                HttpClientTraceOptions.Headers |
                HttpClientTraceOptions.RequestBody;

            // We will handle HTTP errors, not fail with exceptions.
            ThrowOnHttpError = false;

            // The maximum range of transactions that TORVETO can retrieve.
            MaxStatementDays = 1095;
            // Documents share the statement limit of 1095 days, which is three years of 365 days.
            MaxDocumentDays = MaxStatementDays;

            // Defaults to api when there is no content type set for a JSON request body.
            JsonContentType = "application/vnd.api+json";
            // No charset is given, so only the media type is sent with JSON bodies; the same pair
            // is passed explicitly to the PATCH in OnDownloadDocument.
            JsonCharset = null;

            // User SCA with by-reference TPP support.
            m_fBankingUserSCA = fBankingUserSCA;
        }

        #region SPECIFIC METHODS

        /// <summary>
        /// The base URL for HTTP requests.
        /// </summary>
        internal string LoginURL
        {
            get
            {
                // Fixed host. The login page is fetched from it directly, without the API prefix
                // that BaseURL adds.
                return "https://banking.torveto.de";
            }
        }

        /// <summary>
        /// API root for every endpoint call. The comparison below matches the fixed LoginURL, so
        /// the result is LoginURL followed by "/api".
        /// </summary>
        internal string BaseURL
        {
            get
            {
                string sUrlBase = LoginURL;
                // Only this exact host gets the "/api" suffix; any other value of LoginURL would
                // be returned unchanged.
                if (sUrlBase == "https://banking.torveto.de")
                {
                    sUrlBase += "/api";
                }

                return sUrlBase;
            }
        }

        #endregion

        #region IMPLEMENTATION OF ABSTRACT ScraperSession METHODS

        /// <summary>
        /// Entry point of the login dialog. A credential without a method type starts a fresh
        /// login, while one carrying it is forwarded to the MFA continuation. The result is Success
        /// with accounts, a query or challenge for the user, or a failure.
        /// </summary>
        public override ScraperResult OnLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
        {
            vAccts = null;
            // User id and password are required on every call, even on the continuation path,
            // because the check below runs before the forward.
            string sUserId = (string)jsCredential[CREDENTIAL_USERID];
            string sPassword = (string)jsCredential[CREDENTIAL_PASSWORD];
            string sMethodAttributes = jsCredential.GetIfNotEmpty(CREDENTIAL_METHODATTRIBUTES);
            if (string.IsNullOrEmpty(sUserId) || string.IsNullOrEmpty(sPassword))
            {
                // Internal error.
                return ScraperResult.Failure;
            }
            // A non-empty method type means the caller is answering the method selection query
            // built by _LoginContinueGetMethods.
            if (!string.IsNullOrEmpty(sMethodAttributes))
            {
                // Continue with the response to the method selection query.
                return OnContinueLogin(out vAccts, jsCredential);
            }

            // Clearing the tokens here means the login page request goes out without an XSRF
            // header.
            m_vAccounts = new List<ScraperAccountTORVETO>();
            m_sXsrfToken = null;
            m_sAccessToken = null;

            // Initial call to login page to be able to get XSRF Token.
            TraceOptions = HttpClientTraceOptions.UrlQuery;
            // The response body is not used; the call is made only for the cookie set by the
            // server. Tracing is reduced to the URL for this request and restored right after.
            HttpGet(LoginURL + "/login");
            TraceOptions = HttpClientTraceOptions.UrlQuery |
                HttpClientTraceOptions.Headers |
                HttpClientTraceOptions.Headers |
                HttpClientTraceOptions.RequestBody;
            // From here on HttpSendRequest adds this token to every request, including the token
            // request below.
            m_sXsrfToken = GetCookie("__Host-xsrf");

            // Request a token with the user credentials.
            UrlQueryParams vPostData = new UrlQueryParams();
            // The SCA grant adds the web-login SCA type; the plain grant sends only the
            // credentials.
            if (m_fBankingUserSCA)
            {
                // User SCA with by-reference TPP support
                vPostData.Add("grant_type", "banking_user_sca");
                vPostData.Add("sca_type", "web-login");
            }
            else
            {
                // Software-MFA without 2FA
                vPostData.Add("grant_type", "banking_user");
            }
            vPostData.Add("username", sUserId);
            vPostData.Add("password", sPassword);
            // _GetToken stores the access token on success and reports an MFA id only when the
            // server asks for a second factor.
            ScraperResult lr = _GetToken(vPostData, out string sMfaId);
            // With MFA, the first pass of _ContinueLogin normally returns the method selection
            // query rather than success, so the accounts are loaded only after a later
            // OnContinueLogin call.
            if (!string.IsNullOrEmpty(sMfaId))
            {
                // MFA is required.
                vAccts = null;
                // Resets any MFA state left from an earlier attempt so the dialog starts at method
                // listing.
                _RestartMFA(sMfaId);
                lr = _ContinueLogin(jsCredential);
            }
            // Reached with success either directly (no MFA required) or when the MFA continuation
            // already completed.
            if (lr.IsSuccess)
            {
                // Authorized. Continue with operations requiring an access token.
                lr = _ContinueLoginAuthorized(out vAccts);
            }
            return lr;
        }

        /// <summary>
        /// Each call advances the MFA state machine by one step using the answer in the credential.
        /// Only when that step ends in success are the accounts loaded and returned.
        /// </summary>
        public override ScraperResult OnContinueLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
        {
            vAccts = null;

            // Continue MFA. Response from query, should be jsCredential[DlgDataSx.CREDENTIAL_CHALLENGERESPONSE].
            ScraperResult lr = _ContinueLogin(jsCredential);
            if (lr.IsSuccess)
            {
                // Authorized. Continue with operations requiring an access token.
                lr = _ContinueLoginAuthorized(out vAccts);
            }
            return lr;
        }

        /// <summary>
        /// Builds m_vAccounts and the matching SepaAccount array in the same order. It runs only
        /// after a token has been obtained, and any endpoint reply without a data array throws a
        /// ScraperException.
        /// </summary>
        ScraperResult _ContinueLoginAuthorized(out SepaAccount[] vAccts)
        {
            // Maps one bank record to a SepaAccount. Accounts with an IBAN are identified by it;
            // cards are identified by OtherId instead, which is the masked PAN with each '*'
            // turned into '0'. For example, "123456******7890" becomes "1234560000007890".
            SepaAccount __ConvertAccount(ScraperAccountTORVETO aAccountTORVETO)
            {
                SepaAccount aAccount = new SepaAccount();
                aAccount.AccountType = aAccountTORVETO.AccountType;
                aAccount.Currency = aAccountTORVETO.ClosingBalance.Amount.Currency;
                aAccount.Name = aAccountTORVETO.ProductName;
                aAccount.Owner.Name = aAccountTORVETO.OwnerName;
                // Every account, card or not, gets this same fixed servicer BIC.
                aAccount.Servicer.BIC = new SepaBIC("BYLADEM1001");
                if (!string.IsNullOrEmpty(aAccountTORVETO.IBAN))
                {
                    aAccount.IBAN = SepaIBAN.TryCapture(aAccountTORVETO.IBAN);
                }
                else
                {
                    aAccount.OtherId = aAccountTORVETO.MaskedPAN.Replace('*', '0');
                }
                return aAccount;
            }

            // Load and store the account data.
            List<SepaAccount> alAccounts = new List<SepaAccount>();
            // Rebuilt on each authorization, so accounts from an earlier login in the same session
            // are dropped.
            m_vAccounts = new List<ScraperAccountTORVETO>();

            // Checking accounts and savings accounts.
            if (m_fBankingUserSCA)
            {
                // Loans are excluded by the not-equal filter on the product type; every remaining
                // record is parsed as a Current account.
                UrlQueryParams vQuery = new UrlQueryParams();
                vQuery.Add("filter[product.type][NEQ]", "loan");
                foreach (JsonObject jsAccountData in _HttpGetJsonDataArray(
                            "/accounts/accounts?" + vQuery.ToString()))
                {
                    // Parsed checking and savings accounts.
                    ScraperAccountTORVETO aAccountTORVETO = _ParseAccountData(jsAccountData);
                    if (aAccountTORVETO != null)
                    {
                        m_vAccounts.Add(aAccountTORVETO);
                        alAccounts.Add(__ConvertAccount(aAccountTORVETO));
                    }
                }
            }

            // Credit cards.
            {
                // Credit cards are loaded regardless of the SCA flag. Records whose type is not
                // creditCard are dropped by _ParseCardData.
                UrlQueryParams vQuery = new UrlQueryParams();
                vQuery.Add("filter[type]", "creditCard");
                foreach (JsonObject jsCardData in _HttpGetJsonDataArray(
                            "/credit-card/cards?" + vQuery.ToString()))
                {
                    // Parsed credit card.
                    ScraperAccountTORVETO aAccountTORVETO = _ParseCardData(jsCardData);
                    if (aAccountTORVETO != null)
                    {
                        // Extract card owner name and PAN for CardDetailsList.
                        if (!string.IsNullOrEmpty(aAccountTORVETO.OwnerName) || !string.IsNullOrEmpty(aAccountTORVETO.MaskedPAN))
                        {
                            // Registers the card's owner and masked PAN under the card ID, with
                            // the product name added when present; this happens only when at least
                            // one of owner or PAN is known.
                            var cardDetails = AddCardDetails(aAccountTORVETO.ID, aAccountTORVETO.OwnerName, aAccountTORVETO.MaskedPAN);
                            cardDetails.SetIfNotEmpty("CardProductName", aAccountTORVETO.ProductName);
                        }
                        m_vAccounts.Add(aAccountTORVETO);
                        alAccounts.Add(__ConvertAccount(aAccountTORVETO));
                    }
                }
            }

            // Both lists grew in step, so vAccts[i] corresponds to m_vAccounts[i].
            vAccts = alAccounts.ToArray();
            return ScraperResult.Success;
        }

        /// <summary>
        /// Reports the expected balance stored at login. It is a clone, so callers cannot change
        /// the stored record.
        /// </summary>
        public override ScraperResult OnDownloadBalances(out SepaBalance[] vaBalances, SepaAccount aAcct)
        {
            // Expected balance for pending transactions.
            vaBalances = null;
            ScraperAccountTORVETO aAccountTORVETO = _FindAccount(aAcct);
            // Current accounts have an expected balance only when the API sent nearTimeBalance.
            // Cards get one whenever a balance was present.
            if (aAccountTORVETO.ExpectedBalance == null)
            {
                return new ScraperResult(ScraperResultCode.NotSupported, null, null);
            }
            // No new request is made; the balance reflects the state at login time.
            vaBalances = new SepaBalance[] { aAccountTORVETO.ExpectedBalance.Clone() };
            return ScraperResult.Success;
        }

        /// <summary>
        /// Builds a report statement holding the closing balance from login plus the transactions
        /// since tFromDate. The endpoint used depends on the account type.
        /// </summary>
        public override ScraperResult OnDownloadStatement(out SepaStatement aStmt,
           SepaAccount aAcct, DateTime tFromDate)
        {
            aStmt = null;
            ScraperAccountTORVETO aAccountTORVETO = _FindAccount(aAcct);
            // Report type "Rpt"; the account is the caller's object, not a copy.
            aStmt = new SepaStatement("Rpt");
            aStmt.Account = aAcct;

            // Closing booked balance.
            SepaBalance aClosingBalance = aAccountTORVETO.ClosingBalance.Clone();
            // The closing balance is cloned, so repeated downloads each get their own instance.
            aStmt.Balances.Add(aClosingBalance);

            // Other and SUPA_CreditCard (the read-only card) are both served by the card endpoints. This matches the split
            // in _FindAccount and OnDownloadDocumentList.
            if (aAccountTORVETO.AccountType == SepaAccountType.Other ||
                aAccountTORVETO.AccountType == SepaAccountType.SUPA_CreditCard)
            {
                // Cards are addressed by their bank ID, and current accounts by theirs in the
                // account path.
                _GetCardStatement(aStmt, aAccountTORVETO.ID, tFromDate);
            }
            else
            {
                _GetAccountStatement(aStmt, aAccountTORVETO.ID, tFromDate);
            }

            return ScraperResult.Success;
        }

        /// <summary>
        /// Fetches all transactions of one card in a single request. The date range is enforced
        /// client-side in _ConvertCardTransaction, not by the query.
        /// </summary>
        void _GetCardStatement(SepaStatement aStmt, string sCardID, DateTime tFromDate)
        {
            // Transaction list.
            UrlQueryParams vQuery = new UrlQueryParams();
            // The card is chosen by a cardId query parameter. No paging is followed here, unlike
            // the account statement.
            vQuery.Add("cardId", sCardID);
            JsonArray jsTransactions = _HttpGetJsonDataArray(
                "/card-transactions/creditcard-transactions?" + vQuery.ToString()
            );
            List<SepaStatementEntry> alEntries = new List<SepaStatementEntry>();
            // Null results, meaning declined, cancelled or booked before tFromDate, are skipped.
            foreach (JsonObject jsTransaction in jsTransactions)
            {
                SepaStatementEntry aEntry = _ConvertCardTransaction(jsTransaction, tFromDate);
                if (aEntry != null)
                {
                    alEntries.Add(aEntry);
                }
            }
            // Entries must be sorted by occurrence date order; newest at the end.
            // Reverse the list while adding the entries to the statement.
            for (int i = alEntries.Count - 1; i >= 0; --i)
            {
                // Example: entries received as C, B, A end up in the statement as A, B, C.
                aStmt.Entries.Add(alEntries[i]);
            }
        }

        /// <summary>
        /// Collects transactions across all pages by following links.next until it is empty. The
        /// start date is sent as a server-side filter.
        /// </summary>
        void _GetAccountStatement(SepaStatement aStmt, string sAccountID, DateTime tFromDate)
        {
            // The entries in chronological order.
            List<SepaStatementEntry> alEntries = new List<SepaStatementEntry>();

            // Transaction list.
            UrlQueryParams vQueryParams = new UrlQueryParams();
            // The date is formatted as yyyy-MM-dd, and GE makes the start day inclusive.
            vQueryParams.Add("filter[bookingDate][GE]", tFromDate.ToString("yyyy-MM-dd"));

            // The path starts with "/accounts/", and the loop below prefixes another "/accounts".
            // The first request therefore goes to BaseURL +
            // "/accounts/accounts/{id}/transactions?...", and each next link is appended below
            // BaseURL + "/accounts" the same way.
            string sQueryParams = string.Format("/accounts/{0}/transactions?{1}", sAccountID, vQueryParams);

            // An empty or missing next link ends paging; a page without a data array still
            // advances via its next link.
            while (!string.IsNullOrEmpty(sQueryParams))
            {
                ScraperResponseTORVETO aResponse = _HttpGetResponse("/accounts" + sQueryParams);
                JsonArray jsTransactions = aResponse.DataAsArray;
                if (jsTransactions != null)
                {
                    foreach (JsonObject jsTransaction in jsTransactions)
                    {
                        SepaStatementEntry aEntry = _ConvertAccountTransaction(jsTransaction, tFromDate);
                        if (aEntry != null)
                        {
                            alEntries.Add(aEntry);
                        }
                    }
                }
                // Overwrites the path with the next link, which ends the loop when none is
                // present.
                sQueryParams = aResponse.Response.GetIfNotEmpty("links.next");
            }

            // Entries must be sorted by occurrence date order; newest at the end.
            // Reverse the list while adding the entries to the statement.
            for (int i = alEntries.Count - 1; i >= 0; --i)
            {
                // The API pages are assumed newest-first, so reversing the collected list yields
                // ascending order across pages as well.
                aStmt.Entries.Add(alEntries[i]);
            }
        }

        /// <summary>
        /// Lists the stored documents that belong to one account since tFromDate. Messages carry
        /// subject, read flag, type and date; documents carry file name and metadata; the two are
        /// joined by id. Missing data in either reply ends the call with success and an empty list.
        /// </summary>
        public override ScraperResult OnDownloadDocumentList(out JsonArray jsDocList, SepaAccount aAcct, DateTime tFromDate)
        {
            jsDocList = null;
            ScraperAccountTORVETO aAccountTORVETO = _FindAccount(aAcct);

            // Only current accounts with an IBAN and cards with an ID can be matched against
            // document metadata; all other accounts are NotSupported.
            switch (aAccountTORVETO.AccountType)
            {
                case SepaAccountType.Current:
                    if (string.IsNullOrEmpty(aAccountTORVETO.IBAN))
                    {
                        return ScraperResult.NotSupported;
                    }
                    break;
                case SepaAccountType.Other:
                case SepaAccountType.SUPA_CreditCard:
                    if (string.IsNullOrEmpty(aAccountTORVETO.ID))
                    {
                        return ScraperResult.NotSupported;
                    }
                    break;
                default:
                    return ScraperResult.NotSupported;
            }

            // Get all messages.
            Dictionary<string, ScraperDocumentTORVETO> dictDocuments = new Dictionary<string, ScraperDocumentTORVETO>();
            // One request returns all messages; no paging is followed here.
            ScraperResponseTORVETO apiMessagesResponse = _HttpGetResponse("/documentstorage/messages");
            if (apiMessagesResponse == null || apiMessagesResponse.DataAsArray == null)
            {
                return ScraperResult.Success;
            }
            foreach (JsonObject jsMessage in apiMessagesResponse.DataAsArray)
            {
                string sIDMessage = jsMessage.GetIfNotEmpty("id");
                JsonObject jsMessageAttributes = (JsonObject)jsMessage["attributes"];
                ScraperDocumentTORVETO docSubset = new ScraperDocumentTORVETO(sIDMessage);
                docSubset.Subject = jsMessageAttributes.GetIfNotEmpty("subject");
                docSubset.Archived = jsMessageAttributes.GetBool("archived");
                docSubset.Read = jsMessageAttributes.GetBool("read");
                docSubset.CreationDate = jsMessageAttributes.GetDateIfNotEmpty("creationDate");
                docSubset.DocumentType = jsMessageAttributes.GetIfNotEmpty("documentType");
                // Messages with no creation date parse to the default date, which is earlier than
                // any real start date, so they are dropped.
                if (docSubset.CreationDate >= tFromDate)
                {
                    // In date range.
                    dictDocuments.Add(sIDMessage, docSubset);
                }
            }

            // Get all documents. Only the most recent document per information type is listed.
            UrlQueryParams vApiQueryDocuments = new UrlQueryParams();
            // Up to 100 documents, newest first. Messages whose document is not in this page get
            // no metadata.
            vApiQueryDocuments.Add("page[limit]", "100");
            vApiQueryDocuments.Add("sort", "-creationDate");
            ScraperResponseTORVETO apiDocumentsResponse = _HttpGetResponse("/documentstorage/documents", vApiQueryDocuments);
            if (apiDocumentsResponse == null || apiDocumentsResponse.DataAsArray == null)
            {
                return ScraperResult.Success;
            }
            foreach (JsonObject jsDocument in apiDocumentsResponse.DataAsArray)
            {
                // Add the document info to the document subset.
                string sIDDocument = jsDocument.GetIfNotEmpty("id");
                // Documents without a message in the date range are ignored; the message id
                // doubles as the document id.
                if (dictDocuments.TryGetValue(sIDDocument, out ScraperDocumentTORVETO docSubset))
                {
                    JsonObject jsDocumentAttributes = (JsonObject)jsDocument["attributes"];
                    docSubset.FileName = jsDocumentAttributes.GetIfNotEmpty("fileName");
                    docSubset.MetaDataStatementDate = jsDocumentAttributes.GetDateIfNotEmpty("metadata.statementDate");
                    docSubset.MetaDataIban = jsDocumentAttributes.GetIfNotEmpty("metadata.iban");
                    docSubset.MetaDataCardID = jsDocumentAttributes.GetIfNotEmpty("metadata.cardId");
                }
            }

            // Filter the documents by type and account ID.
            jsDocList = new JsonArray();
            // Iterates the joined messages. A message never joined to a document has null
            // metadata, which fails both IBAN and card ID comparisons below, so it is excluded.
            foreach (KeyValuePair<string, ScraperDocumentTORVETO> pair in dictDocuments)
            {
                ScraperDocumentTORVETO docSubset = pair.Value;
                switch (aAccountTORVETO.AccountType)
                {
                    case SepaAccountType.Current:
                        // Plain and signed bank statements both qualify, but the IBAN from the
                        // document metadata must also match exactly.
                        if (docSubset.DocumentType != DOCUMENTTYPE_BANKACCOUNTSTATEMENT &&
                            docSubset.DocumentType != DOCUMENTTYPE_SIGNEDBANKACCOUNTSTATEMENT)
                        {
                            continue;
                        }
                        if (docSubset.MetaDataIban != aAccountTORVETO.IBAN)
                        {
                            continue;
                        }
                        break;

                    case SepaAccountType.Other:
                    case SepaAccountType.SUPA_CreditCard:
                        // Card statements must carry the card's bank ID in their metadata.
                        if (docSubset.DocumentType != DOCUMENTTYPE_CREDITCARDSTATEMENT ||
                            docSubset.MetaDataCardID != aAccountTORVETO.ID)
                        {
                            continue;
                        }
                        break;
                }
                // Cards of type Other fall into the same branch as SUPA_CreditCard, matching the
                // account lookup in _FindAccount.
                JsonObject jsDoc = _ConvertDocument(docSubset);
                if (jsDoc != null)
                {
                    jsDocList.Add(jsDoc);
                }
            }
            return ScraperResult.Success;
        }

        /// <summary>
        /// Downloads one document as PDF and then marks its message as read. The document is
        /// identified only by the ElctrncStmtId set in _ConvertDocument; the account argument is
        /// not consulted.
        /// </summary>
        public override ScraperResult OnDownloadDocument(out byte[] vbPDF, SepaAccount aAcct, JsonObject jsDoc)
        {
            vbPDF = null;

            // The id is the message id, which the document list uses as the document id as well.
            string sDocumentID = jsDoc.GetIfNotEmpty("ElctrncStmtId");
            if (string.IsNullOrEmpty(sDocumentID))
            {
                return ScraperResult.NotSupported;
            }

            // Download the document as PDF.
            TraceOptions = HttpClientTraceOptions.UrlQuery;
            // Traced by URL only, so the binary body and headers are not logged.
            vbPDF = HttpGetRaw(BaseURL + "/documentstorage/documents/" + sDocumentID, new HttpHeader[] {
                new HttpHeader("Accept", "application/pdf")
            });
            TraceOptions = HttpClientTraceOptions.UrlQuery |
                HttpClientTraceOptions.Headers |
                HttpClientTraceOptions.Headers |
                HttpClientTraceOptions.RequestBody;

            // Mark the document as read after it was downloaded.
            JsonObject jsUpdateAttributes = new JsonObject();
            // The request body is {"data":{"type":"message","attributes":{"read":true}}}, in the
            // JSON:API shape used elsewhere in this class.
            jsUpdateAttributes["read"] = true;

            JsonObject jsUpdate = new JsonObject();
            jsUpdate["type"] = "message";
            jsUpdate["attributes"] = jsUpdateAttributes;

            JsonObject jsRequest = new JsonObject();
            jsRequest["data"] = jsUpdate;

            byte[] vbBody = jsRequest.ToByteArray();
            // The PATCH is sent after the download; its result is not checked, so the PDF is
            // returned even if marking it read fails.
            HttpPatchRaw(BaseURL + "/documentstorage/messages/" + sDocumentID, vbBody, JsonContentType, JsonCharset, new HttpHeader[] {
                new HttpHeader("Accept", JsonContentType)
            });

            return ScraperResult.Success;
        }

        public override void OnLogout()
        {
            UrlQueryParams postData = new UrlQueryParams();
            postData.Add("token", "no-token");

            // Posts a fixed token value to the revoke endpoint; no stored token is sent.
            HttpPostQuery(BaseURL + "/revoke", postData);
        }

        /// <summary>
        /// Hook through which all HTTP calls of this session pass, so the XSRF header reaches the
        /// token, MFA, data and document requests alike.
        /// </summary>
        public override void HttpSendRequest(HttpRequest aRequest, bool fThrowOnHttpError)
        {
            // Empty until the login page has been fetched, so that first request goes out without
            // the header.
            if (!string.IsNullOrEmpty(m_sXsrfToken))
            {
                // TORVETO is a Spring application using the spring-security XsrfTokenCookie
                // https://docs.spring.io/spring-security/site/docs/5.4.1/reference/html5/#servlet-xsrf-protection-endpoint-javascript
                // This is automatically submitted as the X-Xsrf-Token header but we need to do it explicitly in Java environment.
                aRequest.SetRequestHeader("X-Xsrf-Token", m_sXsrfToken);
            }
            base.HttpSendRequest(aRequest, fThrowOnHttpError);
        }

        #endregion

        #region TORVETO BACKEND

        /// <summary>
        /// Builds the full API URL and wraps the parsed JSON reply so callers can read its data as
        /// either an array or an object.
        /// </summary>
        private ScraperResponseTORVETO _HttpGetResponse(string sEndPoint, UrlQueryParams aQuery = null)
        {
            string sUrl = BaseURL + sEndPoint;
            return ScraperResponseTORVETO.FromJson(HttpGetJson(sUrl, aQuery));
        }

        /// <summary>
        /// Like _HttpGetResponse but demands an array under "data". Otherwise it throws a
        /// ScraperFailure that carries the whole response text.
        /// </summary>
        private JsonArray _HttpGetJsonDataArray(string sEndPoint)
        {
            ScraperResponseTORVETO aResponse = _HttpGetResponse(sEndPoint);
            JsonArray vData = aResponse.DataAsArray;
            // An error reply or a single-object reply both land here, because the cast to an array
            // fails in either case.
            if (vData == null)
            {
                throw new ScraperException(new ScraperResult(ScraperResultCode.ScraperFailure,
                    Txt.Get("ScraperSessionNewTORVETO_ScraperFailure"), aResponse.Response.ToString()));
            }
            return vData;
        }

        /// <summary>
        /// Object counterpart of _HttpGetJsonDataArray: it throws with the full response text when
        /// "data" is not a JSON object.
        /// </summary>
        private JsonObject _HttpGetJsonDataObject(string sEndPoint)
        {
            ScraperResponseTORVETO aResponse = _HttpGetResponse(sEndPoint);
            JsonObject vData = aResponse.DataAsObject;
            if (vData == null)
            {
                throw new ScraperException(new ScraperResult(ScraperResultCode.ScraperFailure,
                    Txt.Get("ScraperSessionNewTORVETO_ScraperFailure"), aResponse.Response.ToString()));
            }
            return vData;
        }

        /// <summary>
        /// Builds a Current account record from one account entry. The booked balance becomes the
        /// closing balance and nearTimeBalance the expected balance; both keep the sign from the
        /// API.
        /// </summary>
        private ScraperAccountTORVETO _ParseAccountData(JsonObject jsAccountData)
        {
            string sID = jsAccountData.GetIfNotEmpty("id");
            string sType = jsAccountData.GetIfNotEmpty("type");
            JsonObject jsAttributes = (JsonObject)jsAccountData["attributes"];

            // Every entry from the accounts endpoint is treated as Current, whatever its type
            // field says.
            ScraperAccountTORVETO aAccountTORVETO = new ScraperAccountTORVETO(sID, SepaAccountType.Current);
            aAccountTORVETO.IBAN = jsAttributes.GetIfNotEmpty("iban");
            aAccountTORVETO.OwnerName = jsAttributes.GetIfNotEmpty("holderName");
            aAccountTORVETO.ProductName = jsAttributes.GetIfNotEmpty("product.displayName");

            // Without a balance object the closing balance stays null.
            JsonObject jsBalanceData = (JsonObject)jsAttributes["balance"];
            if (jsBalanceData != null)
            {
                SepaBalance aBalance = new SepaBalance();
                aBalance.Type = SepaBalanceType.Undefined;
                // Account amounts are not negated, unlike card amounts.
                _ConvertAmount(jsBalanceData, aBalance.Amount, false);
                DateTime tDate = jsAttributes.GetDateIfNotEmpty("lastAccountStatementDate");
                aBalance.Date = tDate;
                // A missing or NaN limit reads as 0 and leaves the credit line empty. Otherwise,
                // for example, 500 with an EUR balance gives a credit line of 500 EUR.
                decimal nCreditLimit = jsAttributes.GetIfNotNaN("overdraftLimit", (decimal)0);
                if (nCreditLimit != 0)
                {
                    aBalance.CreditLineAmount.Amount = nCreditLimit;
                    aBalance.CreditLineAmount.Currency = aBalance.Amount.Currency;
                }
                aAccountTORVETO.ClosingBalance = aBalance;
            }

            // The near-time balance is dated by the account's updatedAt attribute rather than by
            // the statement date.
            jsBalanceData = (JsonObject)jsAttributes["nearTimeBalance"];
            if (jsBalanceData != null)
            {
                SepaBalance aBalance = new SepaBalance();
                aBalance = new SepaBalance();
                // Expected type, so OnDownloadBalances can return it for pending funds.
                aBalance.Type = SepaBalanceType.Expected;
                _ConvertAmount(jsBalanceData, aBalance.Amount, false);
                DateTime tDate = jsAttributes.GetDateIfNotEmpty("updatedAt");
                aBalance.Date = tDate;
                aAccountTORVETO.ExpectedBalance = aBalance;
            }
            return aAccountTORVETO;
        }

        /// <summary>
        /// Builds a card record, or returns null for any entry whose type is not creditCard. Card
        /// amounts are negated, and the expected balance is the closing balance plus the negated
        /// authorized amount.
        /// </summary>
        private ScraperAccountTORVETO _ParseCardData(JsonObject jsCardData)
        {
            string sID = jsCardData.GetIfNotEmpty("id");
            // The ID is read first but discarded when the type differs.
            if (jsCardData.GetIfNotEmpty("type") != "creditCard")
            {
                return null;
            }

            ScraperAccountTORVETO aAccountTORVETO = new ScraperAccountTORVETO(sID, SepaAccountType.SUPA_CreditCard);

            JsonObject jsAttributes = (JsonObject)jsCardData["attributes"];

            string sMaskedPan = jsAttributes.GetIfNotEmpty("maskedPan");
            // Only 16-character PANs are kept. For example, "123456XXXXXX7890" is stored as
            // "123456******7890"; any other length leaves MaskedPAN null.
            if (!string.IsNullOrEmpty(sMaskedPan) && sMaskedPan.Length == 16)
            {
                // Format for sMaskedPan: "NNNNNNXXXXXXNNNN"
                sMaskedPan = sMaskedPan.Replace('X', '*');
                aAccountTORVETO.MaskedPAN = sMaskedPan;
            }

            // Missing name parts become empty strings, and Trim removes the separator left over; a
            // card with only a last name gets just that name.
            string sOwnerFirstName = jsAttributes.GetIfNotEmpty("owner.firstName") ?? string.Empty;
            string sOwnerLastName = jsAttributes.GetIfNotEmpty("owner.lastName") ?? string.Empty;
            aAccountTORVETO.OwnerName = string.Join(" ", sOwnerFirstName, sOwnerLastName).Trim();

            aAccountTORVETO.ProductName = jsAttributes.GetIfNotEmpty("product.displayName");

            // The closing balance, limit and expected balance are set only when a balance object
            // exists.
            JsonObject amount = (JsonObject)jsAttributes["balance"];
            if (amount != null)
            {
                aAccountTORVETO.ClosingBalance = new SepaBalance();
                aAccountTORVETO.ClosingBalance.Type = SepaBalanceType.Undefined;
                aAccountTORVETO.ClosingBalance.Date = amount.GetDateIfNotEmpty("date");

                // Negated, so a balance value of 100 is stored as -100.
                _ConvertAmount(amount, aAccountTORVETO.ClosingBalance.Amount, true);

                JsonObject limit = (JsonObject)jsAttributes["limit"];
                if (limit != null)
                {
                    _ConvertAmount(limit, aAccountTORVETO.ClosingBalance.CreditLineAmount, true);
                }

                // The expected balance starts as a copy of the closing one, limit included, and
                // differs only in type and in the authorized amount.
                aAccountTORVETO.ExpectedBalance = aAccountTORVETO.ClosingBalance.Clone();
                aAccountTORVETO.ExpectedBalance.Type = SepaBalanceType.Expected;

                JsonObject authorizedAmount = (JsonObject)jsAttributes["authorizedAmount"];
                if (authorizedAmount != null)
                {
                    SepaAmount authorized = new SepaAmount();
                    _ConvertAmount(authorizedAmount, authorized, true);
                    // Example: balance 100 becomes -100, authorizedAmount 20 becomes -20, and the
                    // expected value is -120.
                    aAccountTORVETO.ExpectedBalance.Amount.SetValue(aAccountTORVETO.ExpectedBalance.Amount.Value + authorized.Value);
                }
            }

            return aAccountTORVETO;
        }

        /// <summary>
        /// Resolves a SepaAccount produced by this session back to its bank record. It throws a
        /// ScraperFailure rather than returning null, so callers can use the result directly.
        /// </summary>
        private ScraperAccountTORVETO _FindAccount(SepaAccount aAcct)
        {
            // Cards are matched by masked PAN, because their SepaAccount carries the PAN with
            // zeros in OtherId and no bank ID.
            if (aAcct.AccountType == SepaAccountType.SUPA_CreditCard || aAcct.AccountType == SepaAccountType.Other)
            {
                // Find the TORVETO card ID from a masked PAN.
                string sMaskedPAN = aAcct.OtherId;
                if (!string.IsNullOrEmpty(sMaskedPAN) && m_vAccounts != null)
                {
                    foreach (ScraperAccountTORVETO accountTORVETO in m_vAccounts)
                    {
                        if (accountTORVETO.AccountType == aAcct.AccountType)
                        {
                            // The account type must match as well; the comparison uses '*' as the
                            // mask character of the stored PAN.
                            if (ScraperUtil.IsMaskedCreditCardNo(sMaskedPAN, accountTORVETO.MaskedPAN, '*'))
                            {
                                return accountTORVETO;
                            }
                        }
                    }
                }
                // Also reached when the session has no accounts yet or OtherId is empty.
                throw new ScraperException(new ScraperResult(ScraperResultCode.ScraperFailure,
                    Txt.Get("ScraperSessionNewTORVETO_CardNotFound"), null));
            }
            else
            {
                // Find a matching TORVETO account by SEPA IBAN.
                string sIBAN = aAcct.IBAN.IBAN;
                // Non-card accounts need an exact match on IBAN string and account type.
                if (!string.IsNullOrEmpty(sIBAN) && m_vAccounts != null)
                {
                    foreach (ScraperAccountTORVETO accountTORVETO in m_vAccounts)
                    {
                        if (accountTORVETO.AccountType == aAcct.AccountType &&
                            accountTORVETO.IBAN == sIBAN)
                        {
                            return accountTORVETO;
                        }
                    }
                }
                // Reached when no login has filled the list, the IBAN is empty, or no entry
                // matches.
                throw new ScraperException(new ScraperResult(ScraperResultCode.ScraperFailure,
                    Txt.Get("ScraperSessionNewTORVETO_AccountNotFound"), null));
            }
        }

        /// <summary>
        /// Turns one card transaction into a statement entry, or returns null for declined,
        /// cancelled or too-old bookings. Amounts are negated as for card balances.
        /// </summary>
        private SepaStatementEntry _ConvertCardTransaction(JsonObject jsTransaction, DateTime tFromDate)
        {
            SepaTransactionDetails aDetails = new SepaTransactionDetails();
            SepaStatementEntry aEntry = SepaStatementEntry.CreateEntry(aDetails);

            JsonObject jsAttributes = (JsonObject)jsTransaction["attributes"];

            // The billed amount goes to Amount and the merchant amount to InstructedAmount, both
            // negated.
            _ConvertAmount((JsonObject)jsAttributes["amount"], aDetails.Amount, true);
            _ConvertAmount((JsonObject)jsAttributes["merchantAmount"], aDetails.InstructedAmount, true);
            // The instructed amount is kept only for foreign currency: 10 EUR billed for 11 USD
            // keeps 11 USD, while 10 EUR for 10 EUR clears it.
            if (aDetails.Amount.Currency == aDetails.InstructedAmount.Currency)
            {
                aDetails.InstructedAmount.Clear();
            }
            aEntry.Amount.Amount = aDetails.Amount.Amount;
            aEntry.Amount.Currency = aDetails.Amount.Currency;
            aEntry.Amount.CreditDebitIndicator = aDetails.Amount.CreditDebitIndicator;

            string sStatus = jsAttributes.GetIfNotEmpty("status");
            DateTime tAuthorizationDate = jsAttributes.GetDateIfNotEmpty("authorizationDate");
            DateTime tBookingDate = jsAttributes.GetDateIfNotEmpty("bookingDate");
            // Entries without a booking date, such as authorizations, pass this check regardless
            // of tFromDate.
            if (tBookingDate != DateTime.MinValue && tBookingDate < tFromDate)
            {
                // Booked before the requested date range.
                return null;
            }
            // Authorized entries are pending and dated only by authorization; booked entries also
            // get booking and value date set to the booking date.
            switch (sStatus)
            {
                case "authorized":
                    aEntry.StatusCode = SepaStatementEntryStatus.Pending;
                    aDetails.TransactionDateTime = tAuthorizationDate;
                    break;

                case "booked":
                    aEntry.StatusCode = SepaStatementEntryStatus.Booked;
                    aEntry.BookingDate = aEntry.ValueDate = tBookingDate;
                    aDetails.TransactionDateTime = tAuthorizationDate;
                    break;

                case "declined":
                case "cancelled":
                    // Not included in the statement entries.
                    return null;

                default:
                    TraceLine(TraceLevel.Warning, "Unknown Transaction Status " + sStatus);
                    // Unknown statuses are traced and classified by the presence of a booking
                    // date.
                    aEntry.StatusCode = tBookingDate != DateTime.MinValue ?
                        SepaStatementEntryStatus.Booked : SepaStatementEntryStatus.Pending;
                    aEntry.BookingDate = aEntry.ValueDate = tBookingDate;
                    aDetails.TransactionDateTime = tAuthorizationDate;
                    break;
            }

            string sDescription = jsAttributes.GetIfNotEmpty("description");
            string sTransactionType = jsAttributes.GetIfNotEmpty("transactionType");

            aDetails.RemittanceInformation = sDescription;
            aEntry.AdditionalEntryInformation = sTransactionType;

            return aEntry;
        }

        /// <summary>
        /// Turns one account transaction into a statement entry. Unlike the card version it never
        /// filters, because the date range is applied by the server query, and it keeps the amount
        /// sign from the API.
        /// </summary>
        private SepaStatementEntry _ConvertAccountTransaction(JsonObject jsTransaction, DateTime tFromDate)
        {
            SepaTransactionDetails aDetails = new SepaTransactionDetails();
            SepaStatementEntry aEntry = SepaStatementEntry.CreateEntry(aDetails);

            JsonObject jsAttributes = (JsonObject)jsTransaction["attributes"];

            // Amount.
            _ConvertAmount((JsonObject)jsAttributes["amount"], aDetails.Amount, false);
            // The entry amount mirrors the details amount, including the credit/debit indicator
            // set by SetValue.
            aEntry.Amount.Amount = aDetails.Amount.Amount;
            aEntry.Amount.Currency = aDetails.Amount.Currency;
            aEntry.Amount.CreditDebitIndicator = aDetails.Amount.CreditDebitIndicator;

            // Booking and value dates are copied as given, including the default date when
            // missing.
            string sStatus = jsAttributes.GetIfNotEmpty("status");
            DateTime tValueDate = jsAttributes.GetDateIfNotEmpty("valueDate");
            DateTime tBookingDate = jsAttributes.GetDateIfNotEmpty("bookingDate");
            aEntry.BookingDate = tBookingDate;
            aEntry.ValueDate = tValueDate;
            // Unknown statuses are traced and treated as booked only when a booking date exists.
            switch (sStatus)
            {
                case "pending":
                    aEntry.StatusCode = SepaStatementEntryStatus.Pending;
                    break;

                case "booked":
                    aEntry.StatusCode = SepaStatementEntryStatus.Booked;
                    break;

                default:
                    TraceLine(TraceLevel.Warning, "Unknown Transaction Status " + sStatus);
                    aEntry.StatusCode = tBookingDate != DateTime.MinValue ?
                        SepaStatementEntryStatus.Booked : SepaStatementEntryStatus.Pending;
                    break;
            }

            string sDescription = jsAttributes.GetIfNotEmpty("description");
            string sEndToEndId = jsAttributes.GetIfNotEmpty("endToEndId");
            string sMandateReference = jsAttributes.GetIfNotEmpty("mandateId");
            string sType = jsAttributes.GetIfNotEmpty("transactionType");

            // Remittance text is cut to 140 characters and the transaction type to 500.
            // Identifications and names go through SepaUtil's enforce helpers.
            aDetails.RemittanceInformation = SepaUtil.Trim(sDescription, 140);
            aDetails.EndToEndId = SepaUtil.EnforceIdentification(sEndToEndId);
            aDetails.MandateIdentification = SepaUtil.EnforceIdentification(sMandateReference);
            aEntry.AdditionalEntryInformation = SepaUtil.Trim(sType, 500);

            string sPurposeCode = jsAttributes.GetIfNotEmpty("purposeCode");
            string sBusinessTransactionCode = jsAttributes.GetIfNotEmpty("businessTransactionCode");

            aEntry.BankTransactionCode = sBusinessTransactionCode;
            aDetails.BankTransactionCode = sBusinessTransactionCode;

            aDetails.PurposeCode = sPurposeCode;

            // Debits describe the counterparty as creditor, with its id as creditor scheme id;
            // credits describe it as debtor.
            if (aEntry.Amount.IsDebit)
            {
                // Debit.
                JsonObject jsRemittee = (JsonObject)jsAttributes["creditor"];
                aDetails.Creditor.CreditorSchemeIdentification = jsRemittee.GetIfNotEmpty("id");
                aDetails.Creditor.Name = SepaUtil.EnforceName(jsRemittee.GetIfNotEmpty("name"));
                aDetails.CreditorAccount.IBAN = SepaIBAN.TryCapture(jsRemittee.GetIfNotEmpty("creditorAccount.iban"));
                aDetails.CreditorAgent.BIC = SepaBIC.TryCapture(jsRemittee.GetIfNotEmpty("agent.bic"));
            }
            else
            {
                // Credit.
                JsonObject jsRemitter = (JsonObject)jsAttributes["debtor"];
                aDetails.Debtor.Name = SepaUtil.EnforceName(jsRemitter.GetIfNotEmpty("name"));
                aDetails.DebtorAccount.IBAN = SepaIBAN.TryCapture(jsRemitter.GetIfNotEmpty("debtorAccount.iban"));
                aDetails.DebtorAgent.BIC = SepaBIC.TryCapture(jsRemitter.GetIfNotEmpty("agent.bic"));
            }

            return aEntry;
        }

        /// <summary>
        /// Builds the document descriptor handed to callers. ElctrncStmtId holds the message id,
        /// which OnDownloadDocument later uses for both download and read marking.
        /// </summary>
        private static JsonObject _ConvertDocument(ScraperDocumentTORVETO aDocumentTORVETO)
        {
            #region FileName pattern without time
            // Documents from the (old) EBICS API always have a file name in the form "{IBAN}_{date}.pdf"
            // Documents from the (new) creditcard API do not have the a file name, (old) the references do.
            // EBICS document download file name pattern
            // "Kontoauszug_{SequenceNumber}_{Year}_{Bla}.pdf" with file extension pdf or pdf.pdf
            #endregion

            string sFileName = aDocumentTORVETO.FileName;
            string sElctrncSeqNb = null;
            string sElctrncStmtYr = null;
            if (!string.IsNullOrEmpty(sFileName))
            {
                // The sequence number and a four-digit year group are extracted only from names of
                // this form. For example, "Kontoauszug_12_0001_a.pdf" yields "12" and "0001";
                // other names leave both null.
                Regex rgx = new Regex(@"^Kontoauszug_(\d+)_(\d\d\d\d)_");
                Match match = rgx.Match(sFileName);
                if (match.Success)
                {
                    sElctrncSeqNb = match.Groups[1].Value;
                    sElctrncStmtYr = match.Groups[2].Value;
                }
                // The suffix check ignores case, so "a.PDF" stays as is while "a" becomes "a.pdf".
                // A missing file name stays null.
                if (!sFileName.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
                {
                    sFileName += ".pdf";
                }
            }

            // File type SPDF is set for every document.
            JsonObject jsDoc = new JsonObject
            {
                ["FileTp"] = "SPDF",
                ["ElctrncStmtId"] = aDocumentTORVETO.ID
            };
            jsDoc.SetIfNotEmpty("ElctrncSeqNb", sElctrncSeqNb);
            jsDoc.SetIfNotEmpty("ElctrncStmtYr", sElctrncStmtYr);
            jsDoc["FileNm"] = sFileName;
            jsDoc["CreDtTm"] = JsonDate.ToDateString(aDocumentTORVETO.CreationDate);
            // Subject is the title, falling back to the document type when the message had none.
            jsDoc["FileTtl"] = aDocumentTORVETO.Subject ?? aDocumentTORVETO.DocumentType;
            jsDoc["Ackd"] = aDocumentTORVETO.Read;

            return jsDoc;
        }

        /// <summary>
        /// Reads value and currencyCode from an amount object and writes them into aAmount,
        /// optionally negated. The value is parsed with the US decimal format.
        /// </summary>
        private static void _ConvertAmount(JsonObject jsAmount, SepaAmount aAmount, bool fNegate)
        {
            decimal fValue = ScraperUtil.ParseValue(jsAmount.GetIfNotEmpty("value"), ScraperDecimalFormat.US);
            string sCurrency = jsAmount.GetIfNotEmpty("currencyCode");
            // With fNegate, a value of "12.50" is stored as -12.50.
            aAmount.SetValue(fNegate ? -fValue : fValue);
            aAmount.Currency = sCurrency;
        }

        /// <summary>
        /// Starts a new MFA dialog for the given id. All other MFA fields are cleared so the next
        /// _ContinueLogin lists methods again.
        /// </summary>
        private void _RestartMFA(string sMfaId)
        {
            m_nMfaState = MFAState.Null;
            m_sMfaId = sMfaId;
            m_sMfaChallengeId = null;
            m_sMfaMethodType = null;
            m_jsMFAMethods = null;
        }

        /// <summary>
        /// Performs one MFA step chosen by m_nMfaState, using the method type or challenge response
        /// from the credential where the step needs one.
        /// </summary>
        private ScraperResult _ContinueLogin(JsonObject jsCredential)
        {
            ScraperResult lr;
            string sMethodAttributes = jsCredential.GetIfNotEmpty(CREDENTIAL_METHODATTRIBUTES);
            string sChallengeResponse = jsCredential.GetIfNotEmpty(CREDENTIAL_CHALLENGERESPONSE);
            // Transitions are made inside the called methods: Null leads to SelectMethod, then to
            // a chipTAN or SealOne challenge, and finally to Authorized or Failure.
            switch (m_nMfaState)
            {
                case MFAState.Null:
                    lr = _LoginContinueGetMethods();
                    break;

                case MFAState.SelectMethod:
                    // A selection step without a chosen method, or a chipTAN step without a TAN,
                    // is a caller error and throws.
                    if (string.IsNullOrEmpty(sMethodAttributes))
                    {
                        throw new InvalidOperationException();
                    }
                    lr = _ContinueLoginSelectMethod(sMethodAttributes);
                    break;

                case MFAState.ChallengeStartedChipTAN:
                    if (string.IsNullOrEmpty(sChallengeResponse))
                    {
                        throw new InvalidOperationException();
                    }
                    lr = _ContinueLoginPostChallengeResponse(sChallengeResponse);
                    break;

                case MFAState.ChallengeStartedSealOne:
                    lr = _ContinueLoginPollChallengeResult();
                    break;

                // Authorized and Failure have no further step, so calling again returns Failure.
                default:
                    lr = ScraperResult.Failure;
                    break;
            }
            return lr;
        }

        /// <summary>
        /// Lists the enabled MFA methods and returns them as a query for the user. Each choice
        /// value is a JSON string holding mfaId, methodId and methodType, which comes back later as
        /// the credential's method type.
        /// </summary>
        private ScraperResult _LoginContinueGetMethods()
        {
            // Query the available MFA methods.
            UrlQueryParams vQuery = new UrlQueryParams();
            // The filter is repeated, once for each of the three method types.
            vQuery.Add("filter[methodType]", "seal_one");
            vQuery.Add("filter[methodType]", "chip_tan_qr");
            vQuery.Add("filter[methodType]", "chip_tan_manual");
            // Throws a ScraperFailure when the reply has no data array.
            string sEndPoint = "/mfa/mfa/" + m_sMfaId + "/methods?" + vQuery.ToString();
            m_jsMFAMethods = _HttpGetJsonDataArray(sEndPoint);

            List<ScraperResultQueryChoice> alChoices = new List<ScraperResultQueryChoice>();
            foreach (JsonObject jsMethod in m_jsMFAMethods)
            {
                JsonObject jsAttributes = (JsonObject)jsMethod["attributes"];
                // Locked methods are left out, so all methods being locked leads to
                // NoMethodsFound.
                if (jsAttributes.GetBool("locked"))
                {
                    // Locked methods cannot be selected.
                    continue;
                }

                // This whole object is later posted as the challenge attributes in
                // _ContinueLoginSelectMethod.
                JsonObject jsChoice = new JsonObject();
                jsChoice["mfaId"] = m_sMfaId;
                jsChoice["methodId"] = jsMethod["id"];
                jsChoice[CREDENTIAL_METHODATTRIBUTES] = jsAttributes[CREDENTIAL_METHODATTRIBUTES];

                string sText = jsAttributes.GetIfNotEmpty("deviceName");
                DateTime tEnrolledAt = jsAttributes.GetDateIfNotEmpty("enrolledAt");
                // When an enrollment time is known, it is shown in local time on a second line
                // under the device name.
                if (tEnrolledAt != DateTime.MinValue)
                {
                    tEnrolledAt = tEnrolledAt.ToLocalTime();
                    string sEnrolledAt = tEnrolledAt.ToShortDateString() + " " + tEnrolledAt.ToShortTimeString();
                    sText = sText + Environment.NewLine + Txt.Format("ScraperSessionNewTORVETO_EnrolledAt", sEnrolledAt);
                }

                // The preferredDevice flag marks the default choice.
                ScraperResultQueryChoice aChoice = new ScraperResultQueryChoice(jsChoice.ToString(), sText,
                    jsAttributes.GetBool("preferredDevice"));
                alChoices.Add(aChoice);
            }

            // LoginFailure leaves the state unchanged.
            if (alChoices.Count == 0)
            {
                return new ScraperResult(ScraperResultCode.LoginFailure,
                    Txt.Get("ScraperSessionNewTORVETO_NoMethodsFound"), null);
            }

            // Let the user select the MFA method.
            ScraperResult lr = new ScraperResult(ScraperResultCode.QueryResponseNeeded, null, null);
            lr.SetQuery(CREDENTIAL_METHODATTRIBUTES, Txt.Get("ScraperSessionNewTORVETO_SelectMethodHeading"),
                Txt.Get("ScraperSessionNewTORVETO_SelectMethodPrompt"), null, alChoices.ToArray());
            // The state is advanced only when a query is actually returned.
            m_nMfaState = MFAState.SelectMethod;
            return lr;
        }

        /// <summary>
        /// Posts the chosen method's attributes, as returned by the user, to create a challenge,
        /// then handles the reply like any other challenge response.
        /// </summary>
        private ScraperResult _ContinueLoginSelectMethod(string sSelectedMethodAttributes)
        {
            // The value is the JSON string built in _LoginContinueGetMethods, so it already
            // contains mfaId, methodId and methodType.
            JsonObject jsAttributes = JsonObject.Parse(sSelectedMethodAttributes);

            JsonObject jsChallenge = new JsonObject();
            jsChallenge["type"] = "mfa-challenge";
            jsChallenge["attributes"] = jsAttributes;

            JsonObject jsRequest = new JsonObject();
            jsRequest["data"] = jsChallenge;

            JsonValue jsResponse = HttpPostJson(BaseURL + "/mfa/mfa/challenges", jsRequest);
            ScraperResult lr = _ProcessChallengeResponse(jsResponse);
            // Set after processing, so the selected method type overrides the one
            // _ProcessChallengeResponse read from the reply.
            m_sMfaMethodType = jsAttributes.GetIfNotEmpty(CREDENTIAL_METHODATTRIBUTES);
            return lr;
        }

        /// <summary>
        /// Sends the user's chipTAN, together with the stored method type, to the challenge created
        /// earlier.
        /// </summary>
        private ScraperResult _ContinueLoginPostChallengeResponse(string sChallengeResponse)
        {
            JsonObject jsAttributes = new JsonObject();
            jsAttributes[CREDENTIAL_METHODATTRIBUTES] = m_sMfaMethodType;
            jsAttributes["challengeResponse"] = sChallengeResponse;

            JsonObject jsChallenge = new JsonObject();
            jsChallenge["type"] = "mfa-challenge";
            jsChallenge["attributes"] = jsAttributes;

            JsonObject jsRequest = new JsonObject();
            jsRequest["data"] = jsChallenge;

            // The challenge id comes from the last processed response.
            JsonValue jsResponse = HttpPostJson(BaseURL + "/mfa/mfa/challenges/" + m_sMfaChallengeId, jsRequest);
            return _ProcessChallengeResponse(jsResponse);
        }

        /// <summary>
        /// Polls the app-confirmed challenge; each call returns either the same waiting result or
        /// the final token exchange.
        /// </summary>
        private ScraperResult _ContinueLoginPollChallengeResult()
        {
            JsonValue jsResponse = HttpGetJson(BaseURL + "/mfa/mfa/challenges/" + m_sMfaChallengeId, null);
            return _ProcessChallengeResponse(jsResponse);
        }

        /// <summary>
        /// Interprets every challenge reply: it stores the challenge id, and then exchanges a
        /// token, asks for a TAN, waits for app confirmation, or fails, moving m_nMfaState
        /// accordingly.
        /// </summary>
        private ScraperResult _ProcessChallengeResponse(JsonValue jsChallengesResp)
        {
            JsonObject jsData = (JsonObject)jsChallengesResp["data"];
            // Refreshed on every reply, so later posts and polls target the challenge most
            // recently returned.
            m_sMfaChallengeId = jsData.GetIfNotEmpty("id");
            JsonObject jsAttributes = (JsonObject)jsData["attributes"];
            string sVerificationStatus = jsAttributes.GetIfNotEmpty("verificationStatus");

            ScraperResult lr;
            // Statuses outside these four set Failure, after which _ContinueLogin returns Failure
            // on any further call.
            switch (sVerificationStatus)
            {
                case "authorized":
                case "processed":
                    // Exchange the MFA result for a full access token.
                    m_nMfaState = MFAState.Authorized;
                    // The MFA id and the first access token are traded for a new token. _GetToken
                    // stores it, and its result becomes the step result.
                    UrlQueryParams vPostData = new UrlQueryParams();
                    vPostData.Add("grant_type", "banking_user_mfa");
                    vPostData.Add("mfa_id", m_sMfaId);
                    vPostData.Add("access_token", m_sAccessToken);
                    lr = _GetToken(vPostData, out _);
                    break;

                case "created":
                    // ChipTAN challenge, either as QR image or manual entry.
                    JsonObject jsChipTan = (JsonObject)jsAttributes["chipTan"];
                    // With QR data the challenge is shown as a PNG decoded from base64; otherwise
                    // a plain TAN entry is requested. Instruction lines are joined with newlines.
                    string sQrData = jsChipTan.GetIfNotEmpty("qrData");
                    string sInstructions = "TODO";
                    JsonArray jsInstructions = jsChipTan["instructions"] as JsonArray;
                    if (jsInstructions != null && jsInstructions.Count > 0)
                    {
                        string[] vsInstructions = jsInstructions.ToStringArray();
                        sInstructions = string.Join(Environment.NewLine, vsInstructions);
                    }
                    // Invalid base64 would make Convert.FromBase64String throw a FormatException.
                    if (!string.IsNullOrEmpty(sQrData))
                    {
                        lr = new ScraperResult(ScraperResultChallengeType.Image, sInstructions,
                            Convert.FromBase64String(sQrData), "image/png");
                    }
                    else
                    {
                        lr = new ScraperResult(ScraperResultChallengeType.SimpleTAN, sInstructions, (byte[])null);
                    }
                    // The next call, carrying the TAN, is routed to
                    // _ContinueLoginPostChallengeResponse.
                    m_sMfaMethodType = jsAttributes.GetIfNotEmpty(CREDENTIAL_METHODATTRIBUTES);
                    m_nMfaState = MFAState.ChallengeStartedChipTAN;
                    break;

                case "processing":
                    // Waiting for the confirmation in the app.
                    lr = new ScraperResult(ScraperResultChallengeType.NoTAN,
                        Txt.Get("ScraperSessionNewTORVETO_ConfirmSealOne"), (byte[])null);
                    // The next call, without any input, is routed to polling.
                    m_sMfaMethodType = jsAttributes.GetIfNotEmpty(CREDENTIAL_METHODATTRIBUTES);
                    m_nMfaState = MFAState.ChallengeStartedSealOne;
                    break;

                default:
                    lr = ScraperResult.Failure;
                    m_nMfaState = MFAState.Failure;
                    break;
            }
            return lr;
        }

        /// <summary>
        /// Posts form data to the token endpoint and stores the access token. An error field yields
        /// WrongCredentials, a missing token or an unparsable reply yields LoginFailure, and sMfaId
        /// is set only on success.
        /// </summary>
        private ScraperResult _GetToken(UrlQueryParams aPostData, out string sMfaId)
        {
            sMfaId = null;

            // Do not trace the request with the credentials.
            TraceOptions = HttpClientTraceOptions.UrlQuery |
                HttpClientTraceOptions.Headers;
            JsonObject jsToken;
            try
            {
                // Any exception from the request or the parse becomes a LoginFailure with the
                // exception text as detail.
                jsToken = JsonObject.Parse(HttpPostQueryRaw(BaseURL + "/token", aPostData));
            }
            catch (Exception x)
            {
                return new ScraperResult(ScraperResultCode.LoginFailure,
                    Txt.Get("ScraperSessionNewTORVETO_TokenException"), x.ToString());
            }
            TraceOptions = HttpClientTraceOptions.UrlQuery |
                HttpClientTraceOptions.Headers |
                HttpClientTraceOptions.Headers |
                HttpClientTraceOptions.RequestBody;

            // An error field wins over any token in the same reply; its description is inserted
            // into the user message.
            string sError = jsToken.GetIfNotEmpty("error");
            string sErrorDescription = jsToken.GetIfNotEmpty("error_description");
            if (!string.IsNullOrEmpty(sError))
            {
                return new ScraperResult(ScraperResultCode.WrongCredentials,
                    Txt.Format("ScraperSessionNewTORVETO_TokenError", sErrorDescription), (string)(JsonValue)jsToken);
            }

            // Success requires a non-empty access token; the reply text is kept as detail
            // otherwise.
            string sAccessToken = jsToken.GetIfNotEmpty("access_token");
            if (string.IsNullOrEmpty(sAccessToken))
            {
                return new ScraperResult(ScraperResultCode.LoginFailure,
                    Txt.Get("ScraperSessionNewTORVETO_TokenException"), (string)(JsonValue)jsToken);
            }

            m_sAccessToken = sAccessToken;
            // A missing mfa_id leaves sMfaId null, which OnLogin reads as no MFA needed.
            sMfaId = jsToken.GetIfNotEmpty("mfa_id");
            return ScraperResult.Success;
        }

        /// <summary>
        /// Steps of the MFA dialog. Null and the two challenge states expect another call,
        /// SelectMethod expects the user's choice, and Authorized and Failure are terminal.
        /// </summary>
        enum MFAState
        {
            Null,
            SelectMethod,
            ChallengeStartedChipTAN,
            ChallengeStartedSealOne,
            Authorized,
            Failure
        }

        /// <summary>
        /// Bank-side view of one account or card. ID is used in the statement endpoints, while IBAN
        /// or MaskedPAN link it back to the SepaAccount.
        /// </summary>
        class ScraperAccountTORVETO
        {
            public string ID;
            public SepaAccountType AccountType;
            public string MaskedPAN;
            public string IBAN;
            public string OwnerName;
            public string ProductName;
            public SepaBalance ClosingBalance;
            public SepaBalance ExpectedBalance;

            public ScraperAccountTORVETO(string sID, SepaAccountType nAccountType)
            {
                ID = sID;
                AccountType = nAccountType;
            }
        }
        /// <summary>
        /// Wraps a JSON:API reply: "data" may be an array or a single object and is exposed both
        /// ways, and "included" holds related objects.
        /// </summary>
        class ScraperResponseTORVETO
        {
            private JsonObject m_jsResponse;
            private JsonValue m_jsData;
            private JsonArray m_jsIncluded;

            /// <summary>
            /// The cast to JsonObject throws for a reply that is not a JSON object. A missing
            /// "included" or a non-array "included" leaves that field null.
            /// </summary>
            public static ScraperResponseTORVETO FromJson(JsonValue js)
            {
                return new ScraperResponseTORVETO
                {
                    m_jsResponse = (JsonObject)js,
                    m_jsData = js["data"],
                    m_jsIncluded = js["included"] as JsonArray,
                };
            }
            public JsonObject Response
            {
                get
                {
                    return m_jsResponse;
                }
            }
            /// <summary>
            /// Null when data is missing or is an object; DataAsObject is null for a missing value
            /// or an array.
            /// </summary>
            public JsonArray DataAsArray
            {
                get
                {
                    return m_jsData as JsonArray;
                }
            }
            public JsonObject DataAsObject
            {
                get
                {
                    return m_jsData as JsonObject;
                }
            }
            /// <summary>
            /// Find an included object by type and id.
            /// </summary>
            /// <param name="sType">Type of object.</param>
            /// <param name="sId">ID of object.</param>
            /// <returns>Included object or null.</returns>
            public JsonObject FindIncluded(string sType, string sId)
            {
                // Linear search that returns the first entry matching both type and id, or null
                // when none matches or nothing was included.
                JsonObject jsIncludeObject = null;
                if (m_jsIncluded != null)
                {
                    foreach (JsonObject jsIncluded in m_jsIncluded)
                    {
                        string sIncludeType = jsIncluded.GetIfNotEmpty("type");
                        string sIncludeId = jsIncluded.GetIfNotEmpty("id");
                        if (sType == sIncludeType && sId == sIncludeId)
                        {
                            jsIncludeObject = jsIncluded;
                            break;
                        }
                    }
                }
                return jsIncludeObject;
            }
        }
        /// <summary>
        /// One message from the document storage, merged with metadata from the document of the
        /// same id, when that document is found.
        /// </summary>
        class ScraperDocumentTORVETO
        {
            /// <summary>
            /// Set only by the constructor; it is both the message id and the document id.
            /// </summary>
            private string m_sID;
            public string Subject;
            public bool Archived;
            public bool Read;
            public DateTime CreationDate;
            public string DocumentType;
            public string FileName;
            public DateTime MetaDataStatementDate;
            public string MetaDataIban;
            public string MetaDataCardID;

            public ScraperDocumentTORVETO(string sID)
            {
                m_sID = sID;
            }
            /// <summary>
            /// Read-only, since the id serves as the dictionary key and the download id.
            /// </summary>
            public string ID
            {
                get
                {
                    return m_sID;
                }
            }
        }
        #endregion

    }
}
