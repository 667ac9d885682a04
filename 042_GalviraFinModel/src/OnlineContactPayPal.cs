/*
 * Connects a model to a PayPal account through the name-value-pair HTTP API. It turns per-currency
 * balances into accounts and transaction search results into statement entries. OnConnect must run
 * first: it creates the HTTP session and fills the balance list that the download methods read,
 * and OnDisconnect or OnSynchronise clear both again. Every request is built by _CreateQueryParams
 * with the stored credentials and sent by _HttpPostQuery. Responses are read back as key-value
 * pairs with indexed keys such as L_AMT0, L_AMT1. Credentials and other settings live as
 * attributes on the contact data object, which also handles saving and deletion.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using Galvira.Interweb;
using Galvira.Swift;

namespace Galvira.FinModel
{
    public sealed class OnlineContactPayPal : OnlineContact
    {
        // *****************************
        // *** Construction            *
        // *****************************

        #region Construction

        private const string    PAYPAL_NVPURL = "https://api-3t.paypal.com/nvp";

        /// <summary>
        /// Creates a contact backed by fresh contact data, preset with the fixed bank code and web
        /// address by _NewContactData.
        /// </summary>
        public OnlineContactPayPal(Model aModel)
            : base(aModel)
        {
            m_aContactData = _NewContactData(aModel);
        }

        /// <summary>
        /// Wraps contact data that already exists instead of creating new data.
        /// </summary>
        internal OnlineContactPayPal(Model aModel, OnlineContactData aContactData)
            : base(aModel)
        {
            m_aContactData = aContactData;
        }

        #endregion

        // *****************************
        // *** General                 *
        // *****************************

        #region General

        private const int   VERBOSETHRESHOLD = 20;
        /// <summary>
        /// Web address reported by Internet and stored into new contact data; API requests go to
        /// the separate NVP endpoint instead.
        /// </summary>
        private const string PAYPAL_INTERNET = "http://www.paypal.de/";

        public override string Caption          { get { return Txt.Get("OnlineContactPayPal_Caption"); } }

        #endregion

        // *****************************
        // *** Contact                 *
        // *****************************

        #region Contact

        public override void Save()
        {
            if (m_aContactData != null)
            {
                string  sFilename = m_aContactData.Filename;

                // A contact that already has a file is saved in place. Otherwise SaveAs gets a new
                // relative path under ContactsHTML, named by a fresh GUID. Without contact data
                // nothing is saved.
                if (!string.IsNullOrEmpty(sFilename))
                {
                    m_aContactData.Save();
                }
                else
                {
                    Guid    tGuid = Util.GenerateGuid();

                    sFilename = "ContactsHTML" + Path.DirectorySeparatorChar + tGuid.ToString();
                    m_aContactData.SaveAs(sFilename);
                }
            }
        }

        public override Guid ContactGuid    { get { return m_aContactData.ContactGuid; } }
        public override string ContactName  { get { return m_aContactData?.ContactName; } set { if (m_aContactData != null) m_aContactData.ContactName = value; } }
        /// <summary>
        /// Country, bank code, web address and the absent user and customer IDs are fixed for this
        /// contact type; their setters discard any value.
        /// </summary>
        public override string CountryCode  { get { return "DE"; } set { /* NOP */ } }
        public override string BankCode     { get { return "01005000"; } set { /* NOP */ } }
        public override string UserID       { get { return null; } set { /* NOP */ } }
        public override string CustomerID   { get { return null; } set { /* NOP */ } }
        public override string Internet     { get { return PAYPAL_INTERNET; } set { /* NOP */ } }

        public override OnlineContactProtocol   Protocol    { get { return OnlineContactProtocol.PayPal; } }

        /// <summary>
        /// No TAN procedure or security medium applies here, and the setters ignore assignments.
        /// </summary>
        public override string TanProcedure
        {
            get { return null; }
            set { }
        }

        /// <summary>
        /// Generic attributes pass straight through to the contact data, which is also where the
        /// three API credential settings below are kept.
        /// </summary>
        public override void SetAttribute(string sAttrName, string sAttrValue)
        {
            m_aContactData.SetAttribute(sAttrName, sAttrValue);
        }

        public override string GetAttribute(string sAttrName)
        {
            return m_aContactData.GetAttribute(sAttrName);
        }

        public override OnlineContactSecurityMediaType SecurityMediaType
        {
            get { return OnlineContactSecurityMediaType.None; }
        }

        public override string SecurityMediaID
        {
            get { return null; }
            set { }
        }

        #endregion

        // *****************************
        // *** Settings/Properties     *
        // *****************************

        #region Settings/Properties

        private const string SETTING_PAYPALAPIUSERNAME     = "PayPalApiUsername";
        private const string SETTING_PAYPALAPIPASSWORD     = "PayPalApiPassword";
        private const string SETTING_PAYPALAPISIGNATURE    = "PayPalApiSignature";

        /// <summary>
        /// Each credential is read from and written to the contact data attribute named by its
        /// setting constant, so SetAttribute with the same name has the same effect.
        /// </summary>
        public string PayPalApiUsername  { get { return m_aContactData.GetAttribute(SETTING_PAYPALAPIUSERNAME); } set { m_aContactData.SetAttribute(SETTING_PAYPALAPIUSERNAME, value); } }
        public string PayPalApiPassword  { get { return m_aContactData.GetAttribute(SETTING_PAYPALAPIPASSWORD); } set { m_aContactData.SetAttribute(SETTING_PAYPALAPIPASSWORD, value); } }
        public string PayPalApiSignature { get { return m_aContactData.GetAttribute(SETTING_PAYPALAPISIGNATURE); } set { m_aContactData.SetAttribute(SETTING_PAYPALAPISIGNATURE, value); } }

        public override bool SupportsBalance(Acct aAcct)        { return true; }
        public override bool SupportsStatement(Acct aAcct)      { return true; }
        public override int MaxStatementHistory                 { get { return 1094; } }
        /// <summary>
        /// Only accounts of the PayPal account type can be handled by this contact.
        /// </summary>
        public override bool SupportsAccount(Acct aAcct)        { return (aAcct.AcctType == AcctTypes.PayPal); }

        #endregion

        // *****************************
        // *** Management              *
        // *****************************

        #region Management

        protected override void OnDelete()
        {
            m_aContactData.Delete();
        }

        public override bool HaveCredentials
        {
            // True only when username, password and signature are all non-empty; unlike
            // _HaveApiCredentials, this check posts no docket message.
            get { return !string.IsNullOrEmpty(PayPalApiUsername) && !string.IsNullOrEmpty(PayPalApiPassword) && !string.IsNullOrEmpty(PayPalApiSignature); }
        }

        public override OnlineContactStatus Status
        {
            get
            {
                // Reading Status goes through _HaveApiCredentials. With missing credentials and an
                // attached Script, it therefore also appends an error message to the docket.
                return !_HaveApiCredentials() ? OnlineContactStatus.New : OnlineContactStatus.Ready;
            }
        }

        protected override bool OnSynchronise(IList<Acct> vAcctList)
        {
            if (!_HaveApiCredentials())
            {
                return false;
            }

            // Fills vAcctList through OnConnect, then drops the session and the fetched balances
            // again whatever the outcome.
            bool    fIsOk = OnConnect(vAcctList);

            m_aSession  = null;
            m_vBalances = null;

            return fIsOk;
        }

        /// <summary>
        /// Opens a new session and asks for the balances of all currencies. Only an ACK of exactly
        /// Success is accepted here, unlike the transaction search, which also takes
        /// SuccessWithWarning.
        /// </summary>
        protected override bool OnConnect(IList<Acct> vAcctList)
        {
            if (!_HaveApiCredentials())
            {
                return false;
            }

            m_aSession  = new HttpClient();
            m_vBalances = new List<SwiftBalance>();

            UrlQueryParams  aQuery = _CreateQueryParams("GetBalance");

            aQuery.Add("RETURNALLCURRENCIES", "1");

            UrlQueryParams      aBalanceQuery = _HttpPostQuery(aQuery);
            string              sAck = aBalanceQuery.GetValue("ACK", StringComparison.Ordinal);
            string              sTimeStamp = aBalanceQuery.GetValue("TIMESTAMP", StringComparison.Ordinal);

            if (sAck == "Success")
            {
                // Balances arrive as numbered keys L_AMT0, L_CURRENCYCODE0, L_AMT1 and so on. The
                // loop stops at the first index whose amount is missing or empty, so a response
                // with two currencies yields two balances and two accounts.
                for (int i = 0; i < 999999; i++)
                {
                    string  sAmt = aBalanceQuery.GetValue("L_AMT" + i.ToString(), StringComparison.Ordinal);
                    string  sCurrencyCode = aBalanceQuery.GetValue("L_CURRENCYCODE" + i.ToString(), StringComparison.Ordinal);

                    if (sAmt == null || sAmt == "")
                    {
                        break;
                    }

                    // Every balance carries the response TIMESTAMP as its date; an unparsable
                    // amount becomes zero through _ParseValue.
                    SwiftBalance    aBalance = new SwiftBalance(_ParseValue(sAmt), sCurrencyCode, new SwiftDate(_ParseDate(sTimeStamp)));

                    m_vBalances.Add(aBalance);

                    // A new account object is built for every currency on each call and appended
                    // to the caller's list, even when the model already holds a matching account.
                    Acct            aNewAcct = new Acct(Model, AcctTypes.PayPal);

                    aNewAcct.AcctName = AcctType.GetName(AcctTypes.PayPal) + " " + aBalance.Currency;
                    aNewAcct.BankCode = "01005000";
                    aNewAcct.CountryCode = "DE";
                    aNewAcct.CurrencyCode = aBalance.Currency;
                    aNewAcct.Contact = this;
                    aNewAcct.OpeningDate = OpeningDate;

                    // If the model has a PayPal account with this currency and this contact, its
                    // account number, country and bank code replace the defaults. Only the first
                    // match is used.
                    foreach (Acct aAcct in Model.Accts)
                    {
                        if (aAcct.AcctType == AcctTypes.PayPal
                            && aAcct.CurrencyCode == aNewAcct.CurrencyCode
                            && aAcct.Contact == aNewAcct.Contact)
                        {
                            aNewAcct.AcctNo         = aAcct.AcctNo;
                            aNewAcct.CountryCode    = aAcct.CountryCode;
                            aNewAcct.BankCode       = aAcct.BankCode;
                            break;
                        }
                    }

                    vAcctList.Add(aNewAcct);
                }
                return true;
            }

            // Any other ACK posts the long error message to the docket and clears the session and
            // balance list again, leaving the state of a contact that never connected.
            _AppendError(OnlineDocketIcon.Error, aBalanceQuery);

            m_aSession = null;
            m_vBalances = null;
            return false;
        }

        protected override OnlineContactResult OnDownloadBalance(Acct aAcct, out OnlineContactBalance aBalance)
        {
            // The balance comes from the list filled by OnConnect. _GetBalance falls back to a
            // zero balance dated now when that currency was not returned.
            SwiftBalance    aSwiftBalance = _GetBalance(aAcct);

            if (aSwiftBalance != null)
            {
                aBalance = new OnlineContactBalance();
                aBalance.CurrentBalance = aSwiftBalance;
                return OnlineContactResult.SuccessContinue;
            }
            aBalance = null;
            return OnlineContactResult.ErrorContinue;
        }

        protected override OnlineContactResult OnDownloadEntries(Acct aAcct, DateTime tFromDate, DateTime tToDate, List<AcctStmtEntry> vEntries, out SwiftBalance aBookedBalance, ref string sLastDownloadToken)
        {
            // The booked balance is taken the same way as in OnDownloadBalance, from the
            // connect-time list.
            aBookedBalance = _GetBalance(aAcct);
            if (aBookedBalance == null)
            {
                return OnlineContactResult.ErrorContinue;
            }

            // The search start is held to no earlier than three years before today plus one day; a
            // later tFromDate is used unchanged.
            DateTime    tHistoryBase = DateTime.Today;
                        tHistoryBase = tHistoryBase.AddYears(-3);

            DateTime    tEarliestStartDate = tHistoryBase.AddDays(1.0);
            DateTime    tSearchStartDate = tFromDate;

            if (tSearchStartDate < tEarliestStartDate)
            {
                tSearchStartDate = tEarliestStartDate;
            }

            DateTime    tToPlusOne;
            // A missing end date, or one of today or later, becomes today; other end dates lose
            // their time of day. The search then runs up to the start of the following day, so
            // transactions on the end day itself fall inside it.
            if (tToDate == DateTime.MinValue || tToDate >= DateTime.Today)
            {
                tToDate = DateTime.Today;
                tToPlusOne = tToDate.AddDays(1.0);
            }
            else
            {
                tToDate = tToDate.Date;
                tToPlusOne = tToDate.AddDays(1.0);
            }

            List<AcctStmtEntry> vAllEntries = new List<AcctStmtEntry>();

            // Get all statement entries from PayPal
            OnlineContactResult     eResult = _DownloadStmtEntries(tSearchStartDate, tToPlusOne, aAcct.CurrencyCode, vAllEntries);

            // Cancel and error results from the search are returned unchanged.
            if (eResult != OnlineContactResult.SuccessContinue)
            {
                return eResult;
            }

            // Filter by currency and also our from date parameter
            SwiftDate   aFromDate = new SwiftDate(tFromDate);

            foreach (AcctStmtEntry aEntry in vAllEntries)
            {
                // Only entries dated on or after the caller's own tFromDate and in the account's
                // currency are handed back in vEntries. Other entries from the search are dropped.
                if (aEntry.EntryDate >= aFromDate && aEntry.CurrencyCode == aAcct.CurrencyCode)
                {
                    vEntries.Add(aEntry);
                }
            }

            return OnlineContactResult.SuccessContinue;
        }

        protected override void OnDisconnect(bool fAbort)
        {
            // Drops balances and session, so a later download needs a new OnConnect.
            m_vBalances = null;
            m_aSession  = null;
        }

        #endregion

        // *****************************
        // *** Statement download      *
        // *****************************

        #region Statement download

        private class PayPalTxn
        {
            /// <summary>
            /// One transaction row from a search response. TimeStamp through CurrencyCode come from
            /// the indexed search keys, while SettleAmt and PurposeText are filled only by
            /// _GetTransactionDetails.
            /// </summary>
            public DateTime TimeStamp;
            public string   Type;
            public string   Email;
            public string   Name;
            public string   TransactionID;
            public string   Status;
            public decimal  Amt;
            public decimal  FeeAmt;
            public decimal  NetAmt;
            public string   CurrencyCode;
            public decimal  SettleAmt;
            public string   PurposeText;

            public static PayPalTxn FromQuery(UrlQueryParams aQueryResponse, int i)
            {
                // Reads the row with index i from the numbered keys. A missing or empty
                // L_TIMESTAMP marks the end of the list and returns null, which ends the caller's
                // loop. Missing amounts parse as zero.
                string  si = i.ToString();

                string sTimeStamp = aQueryResponse.GetValue("L_TIMESTAMP" + si, StringComparison.Ordinal);
                if (string.IsNullOrEmpty(sTimeStamp))
                {
                    return null;
                }

                return new PayPalTxn()
                {
                    TimeStamp       = _ParseDate(sTimeStamp),
                    Type            = aQueryResponse.GetValue("L_TYPE" + si, StringComparison.Ordinal),
                    Email           = aQueryResponse.GetValue("L_EMAIL" + si, StringComparison.Ordinal),
                    Name            = aQueryResponse.GetValue("L_NAME" + si, StringComparison.Ordinal),
                    TransactionID   = aQueryResponse.GetValue("L_TRANSACTIONID" + si, StringComparison.Ordinal),
                    Status          = aQueryResponse.GetValue("L_STATUS" + si, StringComparison.Ordinal),
                    Amt             = _ParseValue(aQueryResponse.GetValue("L_AMT" + si, StringComparison.Ordinal)),
                    FeeAmt          = _ParseValue(aQueryResponse.GetValue("L_FEEAMT" + si, StringComparison.Ordinal)),
                    NetAmt          = _ParseValue(aQueryResponse.GetValue("L_NETAMT" + si, StringComparison.Ordinal)),
                    CurrencyCode    = aQueryResponse.GetValue("L_CURRENCYCODE" + si, StringComparison.Ordinal)
                };
            }

            /// <summary>
            /// Two rows are equal when their transaction IDs match, which lets List.Contains drop
            /// rows repeated across search requests. A non-row argument is compared through its
            /// ToString, so a plain ID string also matches.
            /// </summary>
            public override bool Equals(object aObject)
            {
                PayPalTxn   aTxn = aObject as PayPalTxn;
                string      sTransactionID = (aTxn != null ? aTxn.TransactionID : aObject.ToString());

                return (this.TransactionID == sTransactionID);
            }

            public override int GetHashCode()
            {
                // Hashes the same ID that Equals compares, with zero for a missing ID, so equal
                // rows hash alike.
                return (this.TransactionID == null ? 0 : this.TransactionID.GetHashCode());
            }

            public override string ToString()
            {
                // Semicolon-separated dump of the search fields, written to the verbose trace for
                // each row read.
                return this.TimeStamp.ToString()
                    + ";" + this.Type
                    + ";" + this.Email
                    + ";" + this.Name
                    + ";" + this.TransactionID
                    + ";" + this.Status
                    + ";" + this.Amt.ToString()
                    + ";" + this.FeeAmt.ToString()
                    + ";" + this.NetAmt.ToString()
                    + ";" + this.CurrencyCode
                    ;
            }
        }

        /// <summary>
        /// Runs TransactionSearch for balance-affecting transactions in one currency and collects
        /// distinct rows across possibly several requests. The kept rows are then turned into
        /// statement entries in reverse order of collection.
        /// </summary>
        private OnlineContactResult _DownloadStmtEntries(DateTime tStartDate, DateTime tEndDate, string sCurrencyCode, IList<AcctStmtEntry> vStmtEntries)
        {
            List<PayPalTxn>     vTxns = new List<PayPalTxn>();

            while (true)
            {
                // Abort is checked before each request, so a cancelled script stops between
                // searches.
                if (this.Script.IsAborted)
                {
                    return OnlineContactResult.CancelScript;
                }

                UrlQueryParams  aQuery = _CreateQueryParams("TransactionSearch");
                string          sStartDate = _FormatDate(tStartDate);
                string          sEndDate = _FormatDate(tEndDate);

                aQuery.Add("STARTDATE", sStartDate);
                aQuery.Add("ENDDATE", sEndDate);
                aQuery.Add("CURRENCYCODE", sCurrencyCode);
                aQuery.Add("TRANSACTIONCLASS", "BalanceAffecting");

                UrlQueryParams  aQueryResponse = _HttpPostQuery(aQuery);
                string          sAck = aQueryResponse.GetValue("ACK", StringComparison.Ordinal);

                // Both Success and SuccessWithWarning carry usable rows; any other ACK posts the
                // error and ends the download.
                if (sAck != "Success" && sAck != "SuccessWithWarning")
                {
                    _AppendError(OnlineDocketIcon.Error, aQueryResponse);
                    return OnlineContactResult.ErrorContinue;
                }

                Script.TraceAppendLine(TraceLevel.Verbose, "---- TransactionSearch");

                PayPalTxn   aLastTxn = null;
                bool        fHaveNewOne = false;

                // Rows are read by index until FromQuery finds no timestamp. Each one is traced,
                // and it is kept only if its transaction ID is new.
                for (int i = 0; i < 999999; i++)
                {
                    PayPalTxn   aTxn = PayPalTxn.FromQuery(aQueryResponse, i);
                    if (aTxn == null)
                    {
                        break;
                    }

                    Script.TraceAppendLine(TraceLevel.Verbose, aTxn.ToString());

                    aLastTxn = aTxn;
                    if (!vTxns.Contains(aTxn))
                    {
                        vTxns.Add(aTxn);
                        fHaveNewOne = true;
                    }
                }

                // A warning with new rows and error code 11002 moves the end date to the timestamp
                // of the last row read and searches again. Rows already collected are skipped by
                // Contains, and the loop ends once a request brings no new rows. Other warnings
                // are posted as info and keep what was read.
                if (sAck != "Success" && fHaveNewOne)
                {
                    // Search aborted abnormally, but we already have transactions. So take them.
                    string  sErrorCode = aQueryResponse.GetValue("L_ERRORCODE0", StringComparison.Ordinal);
                    if (sErrorCode == "11002" && aLastTxn != null)
                    {
                        tEndDate = aLastTxn.TimeStamp;
                        continue;
                    }
                    else
                    {
                        _AppendError(OnlineDocketIcon.Info, aQueryResponse);
                    }
                }

                break;
            }

            // Progress messages appear only for more than VERBOSETHRESHOLD rows.
            if (vTxns.Count > VERBOSETHRESHOLD)
            {
                Script.DocketAppend(OnlineDocketIcon.Progress, Txt.Format("OnlineContactPayPalNVP_TransactionsFound", vTxns.Count));
            }
            // Reverses the collected order, so the currency-conversion look-back below scans rows
            // that were collected after the current one.
            vTxns.Reverse();

            for (int i = 0; i < vTxns.Count; i++)
            {
                if (Script.IsAborted)
                {
                    return OnlineContactResult.CancelScript;
                }

                // Every VERBOSETHRESHOLD rows, a message names the next range. With 45 rows,
                // messages appear at i = 0, 20 and 40 for 1–20, 21–40 and 41–45.
                if (vTxns.Count > VERBOSETHRESHOLD && i % VERBOSETHRESHOLD == 0)
                {
                    Script.DocketAppend(OnlineDocketIcon.Progress, Txt.Format("OnlineContactPayPalNVP_TransactionsProcessing", i + 1, Math.Min(i + VERBOSETHRESHOLD, vTxns.Count)));
                }

                PayPalTxn   aTxn = vTxns[i];

                // Rows in other currencies get no entry.
                if (aTxn.CurrencyCode != sCurrencyCode)
                {
                    continue;
                }

                string      sType = aTxn.Type ?? "Unknown";
                string      sStatus = aTxn.Status ?? "Unknown";

                // Holds, authorizations, orders, bills and subscription events are skipped.
                if (sType == "Authorization" || sType == "Bill"
                    || sType == "Order"
                    || sType == "Subscription Creation" || sType == "Subscription Cancellation"
                    || sType == "Temporary Hold" || sType == "Reserve Hold" || sType == "Reserve Release" || sType == "Pending Balance Payment")
                {
                    Script.TraceAppendLine(TraceLevel.Info, "Ignoring Transaction Type " + sType);
                    continue;
                }

                // Canceled or denied rows are skipped regardless of type, and so are recurring
                // payments still in state Created.
                if (sStatus == "Canceled" || sStatus == "Denied")
                {
                    Script.TraceAppendLine(TraceLevel.Info, "Ignoring Transaction Status " + sStatus);
                    continue;
                }

                if (sType == "Recurring Payment" && sStatus == "Created")
                {
                    continue;
                }

                // These types cost one extra GetTransactionDetails request each, which fills
                // SettleAmt and PurposeText on the row.
                if (sType == "Payment" || sType == "Recurring Payment" || sType == "Refund" || sType == "Donation")
                {
                    _GetTransactionDetails(aTxn);
                }

                // A conversion row takes email and purpose from a lower-indexed Payment row in a
                // different currency whose SettleAmt equals this row's Amt. At most the five
                // preceding indices are searched: for i = 7 these are rows 6 down to 2, and for i
                // = 2 rows 1 and 0.
                if (sType.StartsWith("Currency Conversion"))
                {
                    // Find previous related transaction and copy relevant entries
                    int     iStart = Math.Max(i - 5, 0);

                    int     j = i;
                    while (--j >= iStart)
                    {
                        PayPalTxn   aPrevTxn = vTxns[j];

                        if (aPrevTxn.CurrencyCode == aTxn.CurrencyCode)
                        {
                            continue;
                        }

                        if (aPrevTxn.Type != "Payment")
                        {
                            continue;
                        }

                        if (aPrevTxn.SettleAmt != aTxn.Amt)
                        {
                            continue;
                        }

                        aTxn.Email = aPrevTxn.Email;
                        aTxn.PurposeText = aPrevTxn.PurposeText;
                        break;
                    }
                }

                AcctStmtEntry   aEntry = _CreateStmtEntry(aTxn);

                vStmtEntries.Add(aEntry);
            }

            return OnlineContactResult.SuccessContinue;
        }

        /// <summary>
        /// Maps a row to a statement entry: booking and value date both take the timestamp, the ID
        /// becomes the bank reference, the status the Primanota and the type the entry text.
        /// </summary>
        private AcctStmtEntry _CreateStmtEntry(PayPalTxn aTxn)
        {
            AcctStmtEntry   aEntry = new AcctStmtEntry(Model);

            aEntry.EntryDate    = new SwiftDate(aTxn.TimeStamp);
            aEntry.ValueDate    = new SwiftDate(aTxn.TimeStamp);
            aEntry.BankRef      = aTxn.TransactionID;
            aEntry.Primanota    = aTxn.Status;
            aEntry.PayeePayerName = aTxn.Name;
            aEntry.EntryText    = aTxn.Type;

            decimal     dValue = aTxn.Amt;

            // An outgoing Payment is booked at its net amount instead of the gross one, so a row
            // with Amt -10.00 and NetAmt -9.50 books -9.50; all other rows keep Amt.
            if (aTxn.Type == "Payment" && dValue < 0)
            {
                dValue = aTxn.NetAmt;
            }

            aEntry.CurrencyCode = aTxn.CurrencyCode;
            aEntry.DecValue = dValue;

            // Email and purpose text are appended to the payment purpose in that order, each only
            // when present.
            if (aTxn.Email != null)
            {
                aEntry.AppendPaymtPurpose(aTxn.Email);
            }
            if (aTxn.PurposeText != null)
            {
                aEntry.AppendPaymtPurpose(aTxn.PurposeText);
            }

            return aEntry;
        }

        /// <summary>
        /// Returns the first connect-time balance in the account's currency, or a zero balance
        /// dated now when none matches; the list must have been filled by OnConnect.
        /// </summary>
        private SwiftBalance _GetBalance(Acct aAcct)
        {
            foreach (SwiftBalance aBalance in m_vBalances)
            {
                if (aBalance.Currency == aAcct.CurrencyCode)
                {
                    return aBalance;
                }
            }

            return new SwiftBalance(0.0M, aAcct.CurrencyCode, SwiftDate.Now);
        }

        #endregion

        /// <summary>
        /// Fetches one transaction's details and stores its settlement amount and a multi-line
        /// purpose text on the row. On a failed ACK it only writes a trace line and leaves the row
        /// as it was.
        /// </summary>
        private void _GetTransactionDetails(PayPalTxn aTxn)
        {
            UrlQueryParams  aQuery = _CreateQueryParams("GetTransactionDetails");

            aQuery.Add("TRANSACTIONID", aTxn.TransactionID);

            UrlQueryParams  aQueryResponse = _HttpPostQuery(aQuery);

            if (aQueryResponse.GetValue("ACK", StringComparison.Ordinal) == "Success")
            {
                string  sSettleAmt = aQueryResponse.GetValue("SETTLEAMT", StringComparison.Ordinal);
                if (!string.IsNullOrEmpty(sSettleAmt))
                {
                    aTxn.SettleAmt = _ParseValue(sSettleAmt);
                }

                StringBuilder   aPurposeText = new StringBuilder();

                // Item names and descriptions come as L_NAME0, L_DESC0, L_NAME1 and so on. Empty
                // values are skipped, and the loop ends only at the first index where both keys
                // are absent.
                for (int i = 0; i < 99999; i++)
                {
                    string  sItemName = aQueryResponse.GetValue("L_NAME" + i.ToString(), StringComparison.Ordinal);
                    if (!string.IsNullOrEmpty(sItemName))
                    {
                        aPurposeText.AppendLine(_PackString(sItemName));
                    }

                    string  sItemDescription = aQueryResponse.GetValue("L_DESC" + i.ToString(), StringComparison.Ordinal);
                    if (!string.IsNullOrEmpty(sItemDescription))
                    {
                        aPurposeText.AppendLine(_PackString(sItemDescription));
                    }

                    if (sItemName == null && sItemDescription == null)
                    {
                        break;
                    }
                }

                // The CUSTOM and NOTE fields follow the items as extra lines, then the invoice
                // number through a localized text.
                string  sCheckoutStatus = aQueryResponse.GetValue("CUSTOM", StringComparison.Ordinal);
                if (!string.IsNullOrEmpty(sCheckoutStatus))
                {
                    aPurposeText.AppendLine(_PackString(sCheckoutStatus));
                }

                string  sCustomerMemo = aQueryResponse.GetValue("NOTE", StringComparison.Ordinal);
                if (!string.IsNullOrEmpty(sCustomerMemo))
                {
                    aPurposeText.AppendLine(_PackString(sCustomerMemo));
                }

                string  sInvoiceNumber = aQueryResponse.GetValue("INVNUM", StringComparison.Ordinal);
                if (!string.IsNullOrEmpty(sInvoiceNumber))
                {
                    aPurposeText.AppendLine(Txt.Format("OnlineContactPayPalNVP_InvoiceNumber", sInvoiceNumber));
                }

                // TrimEnd removes the trailing line break left by the last AppendLine.
                aTxn.PurposeText = aPurposeText.ToString().TrimEnd();
            }
            else
            {
                Script.TraceAppendLine(TraceLevel.Error, "GetTransactionDetails failed " + _GetErrorMessage(aQueryResponse));
            }
        }

        /// <summary>
        /// Starts every request with the credentials, the fixed API version and the method name;
        /// callers add the method-specific fields.
        /// </summary>
        private UrlQueryParams _CreateQueryParams(string sMethod)
        {
            UrlQueryParams  aQuery = new UrlQueryParams();

            aQuery.Add("USER", PayPalApiUsername);
            aQuery.Add("PWD", PayPalApiPassword);
            aQuery.Add("SIGNATURE", PayPalApiSignature);
            aQuery.Add("VERSION", "204.0");
            aQuery.Add("METHOD", sMethod);

            return aQuery;
        }

        private UrlQueryParams _HttpPostQuery(UrlQueryParams aQuery)
        {
            // Posts the fields to the NVP endpoint over the session from OnConnect and parses the
            // reply into key-value pairs, so it needs that session to exist.
            return new UrlQueryParams(m_aSession.HttpPostQuery(PAYPAL_NVPURL, aQuery));
        }

        private void _AppendError(OnlineDocketIcon nIcon, UrlQueryParams aQueryResponse)
        {
            // Posts the response's first long error message, or a generic invalid-response text,
            // to the docket with the given icon.
            string  sErrorMessage = _GetErrorMessage(aQueryResponse);

            Script.DocketAppend(nIcon, sErrorMessage);
        }

        #region Utilities

        private static OnlineContactData _NewContactData(Model aModel)
        {
            // Fresh contact data gets the same fixed bank code and web address that the properties
            // above report.
            OnlineContactData   aContactData = new OnlineContactData(aModel);

            aContactData.BankCode = "01005000";
            aContactData.Internet = PAYPAL_INTERNET;

            return aContactData;
        }

        private bool _HaveApiCredentials()
        {
            // Same check as HaveCredentials, plus an error message in the docket when credentials
            // are missing and a Script is attached.
            bool    fHaveApiCredentials = (this.HaveCredentials);
            if (!fHaveApiCredentials && this.Script != null)
            {
                Script.DocketAppend(OnlineDocketIcon.Error, Txt.Get("OnlineContactPayPal_RequireApiCredentials"));
            }
            return fHaveApiCredentials;
        }

        private static decimal _ParseValue(string sValue)
        {
            // Parses with invariant currency rules, so "-1,234.50" yields -1234.50. Null or
            // unparsable text gives zero, because TryParse leaves zero in its out value on
            // failure.
            decimal dValue = default(decimal);
            if (sValue != null)
            {
                decimal.TryParse(sValue, NumberStyles.Currency, NumberFormatInfo.InvariantInfo, out dValue);
            }
            return dValue;
        }

        private static DateTime _ParseDate(string sDate)
        {
            // Parses the fixed timestamp pattern with invariant culture. A null result from
            // Model.Trim returns DateTime.MinValue, and a string in any other shape throws
            // FormatException.
            sDate = Model.Trim(sDate);
            if (sDate == null)
            {
                return DateTime.MinValue;
            }

            return DateTime.ParseExact(sDate, @"yyyy-MM-ddTHH:mm:ssZ", DateTimeFormatInfo.InvariantInfo);
        }

        private static string _FormatDate(DateTime tDate)
        {
            // Converts to UTC before formatting, so a local midnight is sent as the matching UTC
            // instant in the same pattern _ParseDate reads.
            return tDate.ToUniversalTime().ToString(@"yyyy-MM-ddTHH:mm:ssZ", DateTimeFormatInfo.InvariantInfo);
        }

        private static string _GetErrorMessage(UrlQueryParams aQueryResponse)
        {
            // Uses only the first error's long message; a missing or empty one is replaced by a
            // localized invalid-response text.
            string  sErrorMessage = aQueryResponse.GetValue("L_LONGMESSAGE0", StringComparison.Ordinal);
            if (sErrorMessage == null || sErrorMessage == "")
            {
                sErrorMessage = Txt.Get("OnlineContactPayPalNVP_ErrorInvalidResponse");
            }
            return sErrorMessage;
        }

        private static string _PackString(string s)
        {
            // Flattens a value to one line: CRLF and lone LF become spaces and any remaining CR is
            // dropped, so a CRLF pair between two words becomes a single space.
            s = s.Replace("\r\n", " ");
            s = s.Replace('\n', ' ');
            s = s.Replace("\r", "");

            return s;
        }

        #endregion

        /// <summary>
        /// Balances per currency from the last successful OnConnect; null before connecting and
        /// after disconnect or a failed connect.
        /// </summary>
        private List<SwiftBalance> m_vBalances;

        /// <summary>
        /// Holds the persisted attributes, including the API credentials, and does the saving and
        /// deleting.
        /// </summary>
        private OnlineContactData m_aContactData;
        /// <summary>
        /// HTTP session used by every request; created in OnConnect and cleared together with the
        /// balances.
        /// </summary>
        private HttpClient m_aSession;
    }
}//End of namespace Galvira.FinModel
