/*
 * Logs into a card issuer's JSON web API with a session token, builds a list of credit cards from
 * its balance list, and then serves balances, statements, mailbox document lists and PDF downloads
 * for those cards. OnLogin must run first. It fills m_sToken, which _Headers attaches to every
 * later request, and m_vScraperAccounts, which _GetScraperAcct searches to map a SepaAccount's
 * OtherId back to a card. Most data responses pass through _ProcessJsonResponse, which turns error
 * bodies into a ScraperException and turns some titles into empty objects. OnLogout posts a logout
 * and clears both fields.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Text;

using Galvira.Csv;
using Galvira.Interweb;
using Galvira.Json;
using Galvira.Sepa;
using Galvira.Crypto;

using File    = System.IO.File;
using Path    = System.IO.Path;

#endregion

namespace Galvira.Scraper
{
    public class ScraperSessionBWBank : ScraperSession
    {
        public ScraperSessionBWBank()
        {
            // HTTP errors are not thrown, so error bodies reach the "status" and "detail" checks
            // in OnLogin and _ProcessJsonResponse.
            ThrowOnHttpError  = false;
            ContentEncoding   = Encoding.UTF8;

            MaxStatementDays  = 365;
            MaxDocumentDays   = 365;
            TraceOptions      = HttpClientTraceOptions.Default | 
                                HttpClientTraceOptions.Headers | 
                                HttpClientTraceOptions.ResponseBody | 
                                HttpClientTraceOptions.Headers;
        }

        /// <summary>
        /// The value is sent as the KSO-Mandant header on every request built through _Headers,
        /// including the token request that OnLogin sends before the user is known.
        /// </summary>
        internal string KsoMandant
        {
            get => m_sKsoMandant;
            set => m_sKsoMandant = value;
        }

        public override ScraperResult OnLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
        {
            vAccts = null;

            // Session state is cleared first, so a login that fails partway leaves no token or
            // card list from an earlier session; _GetScraperAcct then throws
            // InvalidOperationException.
            m_sToken            = null;
            m_vScraperAccounts  = null;

            string sUserId   = Txt.Squeeze((string)jsCredential[CREDENTIAL_USERID]);
            string sPassword = (string)jsCredential[CREDENTIAL_PASSWORD];

            if(string.IsNullOrEmpty(sUserId) || string.IsNullOrEmpty(sPassword))
            {
                return new ScraperResult(ScraperResultCode.LoginFailure, 
                    Txt.Get("ScraperSessionBWBank_ErrorMissingCredentials"));
            }

            JsonObject jsRequest = new JsonObject();

            // m_sToken is null at this point, so this request carries only the KSO-Mandant header;
            // every later call also sends the token it returns.
            JsonObject jsResponse = (JsonObject)_PostJson("auth/token", jsRequest);

            m_sToken = jsResponse.GetIfNotEmpty("token");

            if(string.IsNullOrEmpty(m_sToken))
            {
                return new ScraperResult(ScraperResultCode.ScraperFailure, null, "auth/token: " + jsResponse.ToString());
            }

            jsResponse = (JsonObject)_GetJson("auth/pinName");

            var jaPinNames = jsResponse["pinNames"] as JsonArray;

            if(jaPinNames == null || jaPinNames.Count == 0)
            {
                return new ScraperResult(ScraperResultCode.ScraperFailure, null, "auth/pinName: " + jsResponse.ToString());
            }

            // Only the first pin name is used. It is sent together with the password as the
            // two-element params array [pinName, password].
            string sPinName = (string)jaPinNames[0];

            var jaParams = new JsonArray();

            jaParams.Add(sPinName);
            jaParams.Add(sPassword);

            jsRequest = new JsonObject();
            jsRequest["userId"] = sUserId;
            jsRequest["params"] = jaParams;

            TraceOptions = HttpClientTraceOptions.Default | 
                           HttpClientTraceOptions.ResponseBody | 
                           HttpClientTraceOptions.Headers;

            jsResponse = (JsonObject)_PostJson("auth/login", jsRequest);

            TraceOptions = HttpClientTraceOptions.Default | 
                           HttpClientTraceOptions.Headers | 
                           HttpClientTraceOptions.ResponseBody | 
                           HttpClientTraceOptions.Headers;

            // A missing status reads as 0. Only 4xx counts as wrong credentials: for example, 401
            // returns WrongCredentials with "detail", while 500 falls through to the card-holder
            // check below.
            int nHttpStatus = jsResponse.GetIfNotNaN("status", 0);

            if(nHttpStatus >= 400 && nHttpStatus < 500)
            {
                string sErrorMessage = jsResponse.GetIfNotEmpty("detail");

                return new ScraperResult(ScraperResultCode.WrongCredentials, sErrorMessage, (string)(JsonValue)jsResponse);
            }

            // The login counts as successful only when this card-holder value is non-empty.
            string sCardHolderName = jsResponse.GetIfNotEmpty("kundenData.inhabername");

            if(string.IsNullOrEmpty(sCardHolderName))
            {
                return new ScraperResult(ScraperResultCode.LoginFailure, 
                    Txt.Get("ScraperSessionBWBank_ErrorLoginFailed"), jsResponse.ToString());
            }

            jsResponse = _ProcessJsonResponse(_GetJson("kreditkarten/salden/anzeigen"));

            // Two array names are accepted for the card list, and the balance list is tried first.
            var jaCreditCardList = jsResponse["kreditkartenSaldenliste"] as JsonArray;

            if(jaCreditCardList == null)
            {
                jaCreditCardList = jsResponse["kreditkartenliste"] as JsonArray;
            }

            if(jaCreditCardList == null || jaCreditCardList.Count == 0)
            {
                return new ScraperResult(ScraperResultCode.LoginFailure, 
                    Txt.Get("ScraperSessionBWBank_ErrorNoCreditCardList"), jsResponse.ToString());
            }

            var vScraperAccts = _CollectAccts(jaCreditCardList);

            if(vScraperAccts == null || vScraperAccts.Length == 0)
            {
                return new ScraperResult(ScraperResultCode.LoginFailure, 
                    Txt.Get("ScraperSessionBWBank_ErrorBadCreditCardList"), jsResponse.ToString());
            }

            m_vScraperAccounts = vScraperAccts;

            var vSepaAccts = new List<SepaAccount>();

            foreach(var a in m_vScraperAccounts)
            {
                // Card details are registered only when there is a holder name or a masked number
                // to report.
                if(!string.IsNullOrEmpty(a.CardHolderName) || !string.IsNullOrEmpty(a.MaskedCardNumber))
                {
                    AddCardDetails(a.CardAccountId, a.CardHolderName, a.MaskedCardNumber);
                }

                // Each card is handed out with its nulled number as OtherId, the form
                // _GetScraperAcct matches back to the card.
                var aSepaAcct = new SepaAccount();

                aSepaAcct.AccountType = SepaAccountType.SUPA_CreditCard;
                aSepaAcct.OtherId     = a.NulledCardNumber;
                // The currency comes from the balance shared by the card account, so all sub-cards
                // of one account report the same currency.
                aSepaAcct.Currency    = a.Balance.Amount.Currency;
                aSepaAcct.Owner.Name  = a.CardHolderName;

                vSepaAccts.Add(aSepaAcct);
            }

            vAccts = vSepaAccts.ToArray();

            return ScraperResult.Success;
        }

        public override ScraperResult OnDownloadBalances(out SepaBalance[] vaBalances, SepaAccount aAcct)
        {
            if(aAcct == null) 
            { 
                throw new ArgumentNullException(nameof(aAcct)); 
            }

            string sCardNumber = aAcct.OtherId;

            // This throws a ScraperException with AccountNotSupported when no cached card matches
            // OtherId.
            ScraperAccount aScraperAcct = _GetScraperAcct(sCardNumber);

            vaBalances = new SepaBalance[1];
            // A clone is returned rather than the cached object, because one SepaBalance instance
            // is shared by every card of the same card account.
            vaBalances[0] = aScraperAcct.Balance.Clone();

            return ScraperResult.Success;
        }

        public override ScraperResult OnDownloadStatement(out SepaStatement aStmt, SepaAccount aAcct, DateTime tFromDate)
        {
            if(aAcct == null) 
            { 
                throw new ArgumentNullException(nameof(aAcct)); 
            }

            string          sCreditCardNo = aAcct.OtherId;
            ScraperAccount  aScraperAcct  = _GetScraperAcct(sCreditCardNo);

            aStmt = new SepaStatement("Rpt");
            aStmt.Balances.Add(aScraperAcct.Balance.Clone());

            var jsRequest = new JsonObject();

            // The request is keyed by the card account id, so sub-cards of one account query the
            // same list; _ConvertTransaction tags entries that belong to another card.
            jsRequest["id"] = aScraperAcct.CardAccountId;

            // DateTime.MinValue means no start date is sent, and the server's default range
            // applies.
            if(tFromDate != DateTime.MinValue)
            {
                jsRequest["datumVon"] = JsonDate.ToDateString(tFromDate);
            }

            // Ids are tracked across all pages and across both lists, so a transaction seen twice
            // is kept only once. Booked entries are added before pending ones on each page, so a
            // booked entry wins over a pending one with the same id.
            var vsTxnIds  = new HashSet<string>();
            var vEntries = new List<SepaStatementEntry>();

            void __AddTransactions(JsonArray jsTransactions, SepaStatementEntryStatus nStatus)
            {
                if(jsTransactions != null && jsTransactions.Count > 0)
                {
                    foreach(JsonObject jsTransaction in jsTransactions)
                    {
                        string sId = jsTransaction.GetIfNotEmpty("id");

                        if(string.IsNullOrEmpty(sId))
                        {
                            // An entry without an id aborts the whole statement download rather
                            // than being skipped.
                            throw new ScraperException(ScraperResult.Failure);
                        }

                        if(!vsTxnIds.Contains(sId))
                        {
                            SepaStatementEntry aEntry = _ConvertTransaction(jsTransaction, sCreditCardNo);

                            aEntry.StatusCode = nStatus;

                            vsTxnIds.Add(sId);
                            vEntries.Add(aEntry);
                        }
                    }
                }
            }

            bool bMore = true;
            string sCommand = "kreditkarten/umsaetze/anzeigen";

            // The first request uses the display command, and later ones use the paging command
            // with the same request object. The loop stops after 100 requests even if the server
            // still reports more.
            for(int i=0; bMore && i<100; i++)
            {
                JsonObject jsResponse = _ProcessJsonResponse(_PostJson(sCommand, jsRequest));

                __AddTransactions(jsResponse["kreditkartenUmsatzliste"]     as JsonArray, SepaStatementEntryStatus.Booked);
                __AddTransactions(jsResponse["kreditkartenVormerkungenliste"] as JsonArray, SepaStatementEntryStatus.Pending);

                bMore = jsResponse.GetBool("weitereUmsaetzeVorhanden");

                if(bMore)
                {
                    sCommand = "kreditkarten/umsaetze/blaettern";
                }
            }

            // Reaching here with bMore still set means the 100-request cap cut the list short, so
            // the statement is incomplete and a warning is traced.
            if(bMore)
            {
                TraceLine(TraceLevel.Warning, Txt.Get("ScraperSessionBWBank_MoreTransactionsAvailable"));
            }

            var aComparer = new SepaStatementEntryComparer();

            // Booked and pending entries are merged into one order defined by
            // SepaStatementEntryComparer before being copied into the statement.
            vEntries.Sort(aComparer);

            foreach(var a in vEntries)
            {
                aStmt.Entries.Add(a);
            }

            return ScraperResult.Success;
        }

        public override ScraperResult OnDownloadDocumentList(out JsonArray jsDocList, SepaAccount aAcct, DateTime tFromDate)
        {
            if(aAcct == null) 
            { 
                throw new ArgumentNullException(nameof(aAcct)); 
            }

            string          sCreditCardNo = aAcct.OtherId;
            ScraperAccount  aScraperAcct  = _GetScraperAcct(sCreditCardNo);

            jsDocList = new JsonArray();

            var jsRequest = new JsonObject();

            jsRequest["uebersichtArt"] = "EINGANG";

            if(tFromDate != DateTime.MinValue)
            {
                // The start date limits the mailbox overview the same way it limits statements;
                // without it, no date filter is sent.
                jsRequest["datumVon"] = JsonDate.ToDateString(tFromDate);
            }

            var jsResponse = _ProcessJsonResponse(_PostJson("postfach/uebersicht/anzeigen", jsRequest));

            var jaDocList = jsResponse["nachrichtenliste"] as JsonArray;

            if(jaDocList != null)
            {
                foreach(JsonObject jsMsg in jaDocList)
                {
                    // Only messages flagged as PDF messages become document entries, and all
                    // others are ignored.
                    if(jsMsg.GetBool("pdfNachricht"))
                    {
                        string   sMessageId = jsMsg.GetIfNotEmpty("nachrichtId");
                        string   sMessageTp = jsMsg.GetIfNotEmpty("typ");
                        string   sSubject   = jsMsg.GetIfNotEmpty("betreff");
                        DateTime tCreateDt  = jsMsg.GetDateIfNotEmpty("anzeigeAb");

                        var jsDocEntry = new JsonObject();

                        jsDocEntry["FileTp"]           = "SPDF";
                        jsDocEntry["CreDt"]            = JsonDate.ToDateString(tCreateDt);
                        jsDocEntry["ElctrncStmtId"]    = sMessageId;
                        // This is a placeholder file name built from type and id: type "X" and id
                        // "42" give "X_42". OnDownloadDocument replaces it with the server's file
                        // name when one is given.
                        jsDocEntry["FileNm"]           = sMessageTp + "_" + sMessageId;
                        jsDocEntry["FileTtl"]          = sMessageTp + " " + sSubject;
                        // A document counts as acknowledged when the message is not flagged as
                        // new.
                        jsDocEntry["Ackd"]             = !jsMsg.GetBool("neueNachricht");

                        jsDocList.Add(jsDocEntry);
                    }
                }
            }

            return ScraperResult.Success;
        }

        public override ScraperResult OnDownloadDocument(out byte[] vbPDF, SepaAccount aAcct, JsonObject jsDoc)
        {
            vbPDF = null;

            if(jsDoc == null) 
            { 
                throw new ArgumentNullException(nameof(jsDoc)); 
            }

            // The id comes from the ElctrncStmtId that OnDownloadDocumentList stored in the entry.
            string sStmtElctrncId = jsDoc.GetIfNotEmpty("ElctrncStmtId");

            if(string.IsNullOrEmpty(sStmtElctrncId))
            {
                throw new InvalidOperationException();
            }

            string sEndpoint = "postfach/nachricht/" + sStmtElctrncId + "/getpdf";
            string sUrl      = APIURI + sEndpoint;

            // The response body is dropped from tracing while the raw PDF bytes are fetched, and
            // the usual options are restored right after.
            TraceOptions = HttpClientTraceOptions.Default | 
                           HttpClientTraceOptions.Headers;

            vbPDF = HttpGetRaw(sUrl, _Headers);

            TraceOptions = HttpClientTraceOptions.Default | 
                           HttpClientTraceOptions.Headers | 
                           HttpClientTraceOptions.ResponseBody | 
                           HttpClientTraceOptions.Headers;

            if(LastHttpStatus == (int)HttpStatusCode.OK)
            {
                string sFileName = ContentDispositionFileName;

                if(!string.IsNullOrEmpty(sFileName))
                {
                    // The server's Content-Disposition name overwrites the placeholder FileNm in
                    // the caller's jsDoc.
                    jsDoc["FileNm"] = sFileName;
                }

                return ScraperResult.Success;
            }
            else
            {
                // On a non-200 status the body is parsed as JSON so that a status of 400 or more
                // with a "detail" throws a ScraperException; otherwise the bytes are dropped and
                // Failure is returned.
                _ProcessJsonResponse(JsonValue.Parse(vbPDF));

                vbPDF = null;

                return ScraperResult.Failure;
            }
        }

        public override void OnLogout()
        {
            var jsRequest = new JsonObject();

            jsRequest["abmeldeGrund"] = "USER_LOGOUT";

            _PostJson("auth/logout", jsRequest);

            // Clearing the token stops _Headers from sending it, and clearing the card list makes
            // _GetScraperAcct throw until the next login.
            m_sToken           = null;
            m_vScraperAccounts = null;
        }

        // ----------------------------------------------------------------------------------
        #region Private Implementation

        private static SepaStatementEntry _ConvertTransaction(JsonObject jsTransaction, string sCardNumber)
        {
            string sDescCardNo = Txt.Squeeze(jsTransaction.GetIfNotEmpty("kreditkartennummer"));
            string sNulledCardNo = null;

            if(sDescCardNo != null)
            {
                // The transaction's masked number is put into the same '0'-filled form as
                // NulledCardNumber, so that _MatchCreditCardNo can compare the two.
                sNulledCardNo = sDescCardNo.Replace('x', '0');
            }

            DateTime tBookingDate  = jsTransaction.GetDateIfNotEmpty("buchungsTag");
            decimal nAmount        = jsTransaction.GetIfNotNaN("betrag", 0.00M);
            string  sCurrency      = jsTransaction.GetIfNotEmpty("betragWaehrung");
            string  sDescription   = jsTransaction.GetIfNotEmpty("verwendungszweck");

            DateTime tTransactionDate = jsTransaction.GetDateIfNotEmpty("kaufdatum");

            // When the purchase date is missing, "anfrageTag" is used as the transaction date
            // instead.
            if(tTransactionDate == DateTime.MinValue)
            {
                tTransactionDate = jsTransaction.GetDateIfNotEmpty("anfrageTag");
            }

            var aDetails = new SepaTransactionDetails();

            var aEntry = SepaStatementEntry.CreateEntry(aDetails);

            aDetails.TransactionDateTime = tTransactionDate;

            // The value date is always set equal to the booking date.
            aEntry.BookingDate           = aEntry.ValueDate = tBookingDate;

            aDetails.Amount.SetValue(nAmount);
            aDetails.Amount.Currency = sCurrency;

            // The entry amount copies value, currency and credit/debit indicator from the details
            // amount, as SetValue left them.
            aEntry.Amount.Amount              = aDetails.Amount.Amount;
            aEntry.Amount.Currency            = aDetails.Amount.Currency;
            aEntry.Amount.CreditDebitIndicator = aDetails.Amount.CreditDebitIndicator;

            // The card number is appended when the transaction's card does not match the requested
            // card. For example, requested "12000034" and transaction "12xxxx56" give "12000056",
            // which differs at non-zero digits, so the match is 0 and " [12xxxx56]" is appended.
            if(_MatchCreditCardNo(sCardNumber, sNulledCardNo) == 0)
            {
                sDescription += " [" + sDescCardNo + "]";
            }

            // Remittance text is trimmed to 140 characters after the card number has been
            // appended.
            aDetails.RemittanceInformation = SepaUtil.Trim(sDescription, 140);

            return aEntry;
         }


        /// <summary>
        /// Each card-account entry can add one or more ScraperAccount objects, one for each card,
        /// via _CollectCards.
        /// </summary>
        private static ScraperAccount[] _CollectAccts(JsonArray jsCardList)
        {
            var vScraperAcctsList = new List<ScraperAccount>();

            foreach(JsonObject jsAccount in jsCardList)
            {
                _CollectCards(jsAccount, vScraperAcctsList);
            }

            return vScraperAcctsList.ToArray();
        }


        private static void _CollectCards(JsonObject jsCreditCardAccount, List<ScraperAccount> vScraperAcctsList)
        {
            string sCardAccountId = jsCreditCardAccount.GetIfNotEmpty("id");

            decimal  nBalance    = jsCreditCardAccount.GetIfNotNaN("saldo", 0.00M);
            string   sCurrency   = jsCreditCardAccount.GetIfNotEmpty("waehrung");
            DateTime tBalanceDate = jsCreditCardAccount.GetDateIfNotEmpty("buchungstag");

            decimal  nCreditLimit = jsCreditCardAccount.GetIfNotNaN("limit", 0.00M);

            // This single balance object is shared by every card that __AddCard creates for this
            // account.
            var aBalance = new SepaBalance(nBalance, sCurrency, tBalanceDate, SepaBalanceType.ClosingBooked);

            void __AddCard(JsonObject jsCard)
            {
                string sMaskedCardNo = Txt.Squeeze(jsCard.GetIfNotEmpty("kreditkartennummer"));
                string sCardHolderName = jsCard.GetIfNotEmpty("karteninhaber");

                var aScraperAccount = new ScraperAccount();

                aScraperAccount.CardAccountId     = sCardAccountId;
                aScraperAccount.CardHolderName    = sCardHolderName;
                // Two forms of the number are kept: '*' for display in card details, and '0' for
                // matching with _MatchCreditCardNo and for use as OtherId.
                aScraperAccount.MaskedCardNumber  = sMaskedCardNo.Replace('x', '*');
                aScraperAccount.NulledCardNumber  = sMaskedCardNo.Replace('x', '0');
                aScraperAccount.Balance           = aBalance;

                vScraperAcctsList.Add(aScraperAccount);
            }

            // The credit line is set only for a non-zero limit, in the account's currency.
            if(nCreditLimit != 0.00M)
            {
                aBalance.CreditLineAmount.Amount   = nCreditLimit;
                aBalance.CreditLineAmount.Currency = sCurrency;
            }

            var jaSubCards = jsCreditCardAccount["unterkarten"] as JsonArray;

            // When a sub-card array exists, each sub-card becomes a card with the parent's id and
            // balance, and an empty array yields none. Without the array, the account object
            // itself is read as the only card.
            if(jaSubCards != null)
            {
                foreach(JsonObject jsCard in jaSubCards)
                {
                    __AddCard(jsCard);
                }
            }
            else
            {
                __AddCard(jsCreditCardAccount);
            }
        }


        private ScraperAccount _GetScraperAcct(string sCardNumber)
        {
            if(string.IsNullOrEmpty(sCardNumber))
            { 
                throw new ArgumentNullException(nameof(sCardNumber)); 
            }

            if(m_vScraperAccounts == null || m_vScraperAccounts.Length == 0)
            {
                throw new InvalidOperationException();
            }

            ScraperAccount aMatchingAcct   = null;
            int            nMaxMatchLength = 0;

            // The card with the most matching positions wins, and on a tie the earlier card is
            // kept. A score of 0 never selects a card.
            foreach(var aAccount in m_vScraperAccounts)
            {
                int nMatchLength = _MatchCreditCardNo(sCardNumber, aAccount.NulledCardNumber);

                if(nMatchLength > nMaxMatchLength)
                {
                    aMatchingAcct = aAccount;
                    nMaxMatchLength = nMatchLength;
                }
            }

            if(aMatchingAcct != null)
            {
                return aMatchingAcct;
            }
            else
            {
                throw new ScraperException(new ScraperResult(ScraperResultCode.AccountNotSupported,
                    Txt.Format("ScraperSessionBWBank_ErrorCreditCardNotInList", sCardNumber)));
            }
        }


        /// <summary>
        /// The score is the number of positions where both numbers hold the same character. A '0'
        /// on either side acts as a wildcard for a differing digit, and any other difference
        /// returns 0, as do empty inputs and unequal lengths. For example, "4100005678" and
        /// "4123455678" score 6: four wildcard positions and six equal ones.
        /// </summary>
        private static int _MatchCreditCardNo(string sCreditCardNo1, string sCreditCardNo2)
        {
            if(string.IsNullOrEmpty(sCreditCardNo1) || string.IsNullOrEmpty(sCreditCardNo2))
            {
                return 0;
            }

            int nLength = sCreditCardNo1.Length;

            if(nLength != sCreditCardNo2.Length)
            {
                return 0;
            }

            int nMatchCount = 0;

            for(int i=0; i<nLength; i++)
            {
                if(sCreditCardNo1[i] == sCreditCardNo2[i])
                {
                    nMatchCount++;
                }
                else if(sCreditCardNo1[i] != '0' && sCreditCardNo2[i] != '0')
                {
                    return 0;
                }
            }

            return nMatchCount;
        }


        private JsonValue _PostJson(string sEndpoint, JsonObject jsRequest)
        {
            // Every endpoint is resolved against APIURI and sent with the current _Headers, so all
            // calls see the token state at the time they are made.
            return HttpPostJson(APIURI + sEndpoint, jsRequest, _Headers);
        }


        private JsonValue _GetJson(string sEndpoint, UrlQueryParams aQuery = null)
        {
            return HttpGetJson(APIURI + sEndpoint, aQuery, _Headers);
        }


        private JsonObject _ProcessJsonResponse(JsonValue jsResponse)
        {
            // A null or undefined response becomes an empty object, so callers' array lookups
            // return null and they treat it as no data.
            if(jsResponse == null || jsResponse.JsonType == JsonType.Undefined)
            {
                return new JsonObject();
            }

            var jsObject = (JsonObject)jsResponse;

            int    nHttpStatus   = jsObject.GetIfNotNaN("status", 0);
            string sTitle        = jsObject.GetIfNotEmpty("title");
            string sErrorMessage = jsObject.GetIfNotEmpty("detail");

            // These titles are mapped to an empty object instead of an error, so the statement
            // loop adds nothing and, when "weitereUmsaetzeVorhanden" is absent, treats the page as
            // the last.
            if(sTitle == "k3.7619")
            {
                return new JsonObject(); // No transactions available
            }

            if(sTitle == "ibo.umsaetze.nicht.vorhanden")
            {
                return new JsonObject(); // No transactions available
            }

            // Only a status of 400 or more with a non-empty "detail" throws; an error body without
            // "detail" is returned to the caller as if it held data.
            if(nHttpStatus >= 400 && !string.IsNullOrEmpty(sErrorMessage))
            {
                throw new ScraperException(new ScraperResult(ScraperResultCode.ScraperFailure, sErrorMessage, jsObject.ToString()));
            }

            return jsObject;
        }


        /// <summary>
        /// Headers are built fresh on each access, so a token set or cleared by login or logout
        /// takes effect on the next request. KSO-Mandant is always added, whatever its value.
        /// </summary>
        private HttpHeader[] _Headers
        {
            get
            {
                var vHeaders = new List<HttpHeader>();

                if(!string.IsNullOrEmpty(m_sToken))
                {
                    vHeaders.Add(new HttpHeader("KSO-Token", m_sToken));
                }

                vHeaders.Add(new HttpHeader("KSO-Mandant", m_sKsoMandant));

                return vHeaders.ToArray();
            }
        }
            
        /// <summary>
        /// Each instance stands for one card. Several instances can share a CardAccountId and the
        /// same Balance object when an account has sub-cards.
        /// </summary>
        private class ScraperAccount
        {
            public string       CardAccountId;
            public string       CardHolderName;
            public string       MaskedCardNumber;
            public string       NulledCardNumber;
            public SepaBalance  Balance;
        }
        #endregion

        #region Private Data

        private            string          m_sKsoMandant;
        private            string          m_sToken;
        /// <summary>
        /// This list is filled by OnLogin and read by _GetScraperAcct, and OnLogin and OnLogout
        /// both reset it to null.
        /// </summary>
        private            ScraperAccount[] m_vScraperAccounts;

        private const string APIURI = "https://kso.bw-bank.de/ksoweb-server/";

        #endregion
    }
}
