/*
 * Collects usage telemetry from a finance model and posts it as JSON to two HTTPS endpoints on the
 * configured service host. As an online-script callback, it reacts only after send/receive runs.
 * AfterSendReceive applies the configuration, flag and five-minute checks, then
 * UploadTelemetryData builds counts through _Collect and hands them to _SendRequestAsync, which
 * creates the request and starts it asynchronously with a bearer token. Completion arrives through
 * the HttpClient event, and _ProcessResponse turns unparsable bodies or 4xx/5xx statuses into
 * OnError calls that store LastError and raise Error. The last error and the last upload time are
 * state shared between these paths.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Galvira.Crypto;
using Galvira.Interweb;
using Galvira.Json;
using Galvira.Swift;
using Galvira.Sepa;
using Galvira.AppBase;
using Galvira.FinModel;


namespace Galvira.FinModelClient
{
    //////////////////////////////////////////////////////////////////////
    // FimTelemetryService class

    public class FimTelemetryService : IOnlineScriptCallback
    {
        //////////////////////////////////////////////////////////////////////
        // Private consts

        private const string SETTING_APPINSTANCEID = "FimAppInstance_AppInstanceId";
        /// <summary>
        /// Settings key under which _GetTelemetryID persists the per-model telemetry ID, so the
        /// same model reports the same ID on every upload.
        /// </summary>
        private const string SETTING_TELEMETRYID = "FimTelemetryData_TelemetryID";


        //////////////////////////////////////////////////////////////////////
        // Constants

        public const string ENDPOINT_TELEMETRYPING = "/info/telemetryPing";
        /// <summary>
        /// Each endpoint string is also passed as the request's user state and comes back as the
        /// endpoint named in FimErrorEventArgs.
        /// </summary>
        public const string ENDPOINT_UPLOADTELEMETRYDATA = "/info/uploadTelemetryData";

        /// <summary>
        /// Compared against the seconds elapsed since m_tLastTelemtryUpload; an upload starts only
        /// when strictly more than 300 have passed, e.g. 301 passes and 300 does not.
        /// </summary>
        private const double TELEMETRYINTERVAL_MINSECONDS = 300; // Minimum number of seconds between requests


        //////////////////////////////////////////////////////////////////////
        // Members
        
        private HttpClient m_aHttpClient;
        /// <summary>
        /// Produced once in the constructor and added to every ping payload.
        /// </summary>
        private string m_sAppInstanceId;
        /// <summary>
        /// Cleared whenever a new request is created and by Close, set by OnError, so it reflects
        /// failures since the latest request was built.
        /// </summary>
        private FimErrorEventArgs m_aLastError;
        /// <summary>
        /// Starts at the DateTime default, so the interval check passes on the first qualifying
        /// AfterSendReceive; it is set when an upload is started, not when it succeeds.
        /// </summary>
        private DateTime m_tLastTelemtryUpload;


        //////////////////////////////////////////////////////////////////////
        // Events

        public event EventHandler<FimErrorEventArgs> Error;


        //////////////////////////////////////////////////////////////////////
        // Construction

        internal FimTelemetryService()
        {
            // One client serves both endpoints, so its bearer token, PendingAsyncRequest and
            // CancelAsync cover whichever request is in flight.
            m_aHttpClient = new HttpClient();
            m_aHttpClient.ContentEncoding = Encoding.UTF8;
            // Error statuses are not raised as exceptions here; _ProcessResponse reads HttpStatus
            // from the completed request instead.
            m_aHttpClient.ThrowOnHttpError = false;
            // Asynchronous requests sent through this client finish in
            // HttpClient_HttpSendRequestCompleted.
            m_aHttpClient.HttpSendRequestCompleted += HttpClient_HttpSendRequestCompleted;

            m_sAppInstanceId = FimAppInstance.ProduceAppInstanceId(SETTING_APPINSTANCEID);
        }


        //////////////////////////////////////////////////////////////////////
        // Properties

        public FimErrorEventArgs LastError => m_aLastError;


        //////////////////////////////////////////////////////////////////////
        // Methods

        public void TelemetryPing()
        {
            // The ping payload is the app-instance JSON with the instance ID added; without an API
            // token nothing is sent and no error is raised.
            JsonObject jsData = FimAppInstance.Current.BuildJson();
            jsData["appInstanceId"] = m_sAppInstanceId;

            string sToken = OnGetApiToken();
            if (!string.IsNullOrEmpty(sToken))
                _SendRequestAsync(ENDPOINT_TELEMETRYPING, sToken, jsData, "POST");
        }

        //////////////////////////////////////////////////////////////////////

        public void UploadTelemetryData(Model aModel)
        {
            // Collection runs synchronously on the caller, including the possible settings write
            // in _GetTelemetryID; only the HTTP send is asynchronous.
            FimTelemetryData aTelemetryData = _Collect(aModel);

            JsonObject jsData = new JsonObject();
            jsData["telemetryData"] = aTelemetryData.BuildJson();

            string sToken = OnGetApiToken();
            if (!string.IsNullOrEmpty(sToken))
                _SendRequestAsync(ENDPOINT_UPLOADTELEMETRYDATA, sToken, jsData, "POST");
        }

        //////////////////////////////////////////////////////////////////////

        public bool PendingAsyncRequest => m_aHttpClient.PendingAsyncRequest;

        public void CancelAsync()
        {
            m_aHttpClient.CancelAsync();
        }

        /// <summary>
        /// Drops the stored error and detaches every Error subscriber; a request still pending is
        /// not cancelled, and its completion still runs _ProcessResponse and may store a new error.
        /// </summary>
        public void Close()
        {
            m_aLastError = null;
            Error = null;
        }

        //////////////////////////////////////////////////////////////////////

        [SuppressMessage("Globalization", "CA1303:Management of string literals for localization")]
        public string DisplayName => Txt.Get("FimTelemetryService_DisplayName");

        [SuppressMessage("Style", "IDE0060:Nicht verwendete Parameter entfernen")]
        public void AfterSynchroniseContact(OnlineScript aRunningScript, OnlineContact aContact, Acct[] vSyncAccts) { }
        [SuppressMessage("Style", "IDE0060:Nicht verwendete Parameter entfernen")]
        public void AfterDownloadStatement(OnlineScript aRunningScript, Acct aAcct, DateTime tFromDate) { }
        [SuppressMessage("Style", "IDE0060:Nicht verwendete Parameter entfernen")]
        public void AfterSendReceiveAcct(OnlineScript aRunningScript, Acct aAcct, OnlineSendReceiveFlags nFlags) { }

        public void AfterSendReceive(OnlineScript aOnlineScript, Acct[] vAccts, OnlineSendReceiveFlags nFlags)
        {
            if (!FimServiceConfig.TelemetryEnabled)
                return;

            // Continues only when nFlags is None or includes ResetTime; any other flag combination
            // without ResetTime returns here.
            if ((nFlags != OnlineSendReceiveFlags.None) && !((nFlags & OnlineSendReceiveFlags.ResetTime) != 0))
                return;

            if (FimServiceConfig.TelemetryEnabled)
            {
                DateTime tNow = DateTime.Now;

                // Both conditions are needed: more than TELEMETRYINTERVAL_MINSECONDS since the
                // last upload start and no request in flight on the shared client, so a running
                // ping also defers the upload.
                if ((tNow - m_tLastTelemtryUpload).TotalSeconds > TELEMETRYINTERVAL_MINSECONDS && !m_aHttpClient.PendingAsyncRequest)
                {
                    UploadTelemetryData(aOnlineScript.Model);

                    // Recorded right after starting the request, so a failed upload still waits
                    // the full interval before the next attempt.
                    m_tLastTelemtryUpload = tNow;
                }
            }
        }

        [SuppressMessage("Style", "IDE0060:Nicht verwendete Parameter entfernen")]
        public void AfterSendOrder(OnlineScript aRunningScript, OnlineContact aContact, OutboxOrder aOrder) { }
        [SuppressMessage("Style", "IDE0060:Nicht verwendete Parameter entfernen")]
        public void AfterSendOrders(OnlineScript aRunningScript, OutboxOrder[] vOrders) { }

        //////////////////////////////////////////////////////////////////////

        [SuppressMessage("Style", "IDE0060:Nicht verwendete Parameter entfernen")]
        protected virtual string OnGetApiToken()
        {
            // A null or empty token makes TelemetryPing and UploadTelemetryData skip sending.
            return FimServiceConfig.ProduceApiToken();
        }

        protected virtual void OnError(FimErrorEventArgs e)
        {
            // Stored before raising the event so handlers and later callers see the same value
            // through LastError.
            m_aLastError = e;

            if (Error != null)
                Error(this, e);
        }


        //////////////////////////////////////////////////////////////////////
        // Event handlers

        [SuppressMessage("Style", "IDE0060:Nicht verwendete Parameter entfernen")]
        private void HttpClient_HttpSendRequestCompleted(object aSender, HttpSendRequestCompletedEventArgs aEventArgs)
        {
            // UserState carries the endpoint string given to HttpSendRequestAsync in
            // _SendRequestAsync.
            _ProcessResponse(aEventArgs.UserState as string, aEventArgs.Request);
        }


        //////////////////////////////////////////////////////////////////////
        // Private methods

        private static FimTelemetryData _Collect(Model aModel)
        {
            FimAppInstance aAppInstance = FimAppInstance.Current;
            FimTelemetryData aTelemetryData = new FimTelemetryData();

            // Reading the ID may create and save a new one in the model settings.
            aTelemetryData.TelemetryId = _GetTelemetryID(aModel);

            aTelemetryData.ProductId = aAppInstance.ProductId;
            aTelemetryData.ProductVer = aAppInstance.ProductVer;
            aTelemetryData.DeviceType = aAppInstance.DeviceType;

            // One set per protocol, keyed by contact GUID, so a contact reachable from several
            // accounts, or as both contact and order contact, is counted once.
            HashSet<Guid> vsFinContactSet = new HashSet<Guid>();
            HashSet<Guid> vsBanksApiContactSet = new HashSet<Guid>();
            HashSet<Guid> vsEbicsContactSet = new HashSet<Guid>();
            HashSet<Guid> vsPayPalContactSet = new HashSet<Guid>();
            HashSet<Guid> vsScraperContactSet = new HashSet<Guid>();

            static void __AddContact(OnlineContact aContact, ref FimTelemetryData aTelemetryData, ref HashSet<Guid> vsFinContactSet, ref HashSet<Guid> vsBanksApiContactSet, ref HashSet<Guid> vsEbicsContactSet, ref HashSet<Guid> vsPayPalContactSet, ref HashSet<Guid> vsScraperContactSet)
            {
                if (aContact != null)
                {
                    bool bNew = false;

                    switch (aContact.Protocol)
                    {
                        case OnlineContactProtocol.FinTS:
                            // FinTS contacts with this bank code go only into the BanksApi set;
                            // bNew stays false for them, so they add no security-media counts.
                            if (aContact.BankCode == "92020000")
                            {
                                vsBanksApiContactSet.Add(aContact.ContactGuid);
                            }
                            else
                            {
                                bNew = vsFinContactSet.Add(aContact.ContactGuid);
                            }
                            break;
                        case OnlineContactProtocol.EBICS:
                            bNew = vsEbicsContactSet.Add(aContact.ContactGuid);
                            break;
                        case OnlineContactProtocol.PayPal:
                            bNew = vsPayPalContactSet.Add(aContact.ContactGuid);
                            break;
                        case OnlineContactProtocol.ScreenScraping:
                            bNew = vsScraperContactSet.Add(aContact.ContactGuid);
                            break;
                        default:
                            break;
                    }

                    // Security counts are added only the first time a GUID enters its set; the key
                    // is countSecurity plus the protocol tag plus a media suffix, e.g. protocol
                    // tag P with a TAN list and no TAN procedure tag gives countSecurityPTan.
                    if (bNew)
                    {
                        string sProtocol = OnlineContactProtocolConverter.GetTagName(aContact.Protocol);
                        string sSecurityCount = "countSecurity" + sProtocol;

                        switch (aContact.SecurityMediaType)
                        {
                            case OnlineContactSecurityMediaType.TanList:
                                string sTanProc = OnlineContactTanProcTypeConverter.GetTagName(aContact.TanProcedureType);
                                aTelemetryData.AddCount(sSecurityCount + (sTanProc ?? "Tan"), 1);
                                break;
                            case OnlineContactSecurityMediaType.KeyData:
                            case OnlineContactSecurityMediaType.KeyFile:
                                aTelemetryData.AddCount(sSecurityCount + "KeyFile", 1);
                                break;
                            case OnlineContactSecurityMediaType.SmartCard:
                                aTelemetryData.AddCount(sSecurityCount + "SmartCard", 1);
                                break;
                            default:
                                break;
                        }
                    }
                }
            }

            // Days since model creation, truncated by the cast; a creation time of noon ten days
            // ago gives 9.5 days, counted as 9.
            aTelemetryData.AddCount("countDays", (int)(DateTime.Today - aModel.CreationDate).TotalDays);

            // A model without SevDesk settings yields null through the null-conditional and simply
            // adds no count.
            if (!string.IsNullOrEmpty(aModel.SevDesk?.ApiToken))
                aTelemetryData.AddCount("countSevdesk", 1);

            if (ModelOEM.SupportsAccountingService)
            {
                // Settings are loaded from this model; the service counts only when a non-empty
                // user token is found.
                FimAccountingServiceConfig aConfig = new FimAccountingServiceConfig();
                aConfig.LoadSettings(aModel);
                if (!string.IsNullOrEmpty(aConfig.UserToken))
                    aTelemetryData.AddCount("countAccountingService", 1);
            }

            // Cutoff shared by the account download check and, as a SwiftDate, the outbox check.
            DateTime tMin30Days = DateTime.Today.AddDays(-30);

            // Each returned account contributes its BIC, its statement entry count and a per-type
            // account count regardless of download date.
            foreach (Acct aAcct in aModel.Accts.GetAccts(AcctTypes.All, true, true, AcctFlags.Hide))
            {
                aTelemetryData.AddBic(aAcct.BIC);

                AcctStmt aStmt = aAcct.Stmt;
                if (aStmt != null)
                    aTelemetryData.AddCount("countStmtEntries", aStmt.Count);

                string sAcctType = AcctType.AcctTypeToString(aAcct.AcctType);
                aTelemetryData.AddCount("countAccts" + sAcctType, 1);

                // Contacts are considered only for accounts downloaded within the last 30 days.
                if (aAcct.LastDownloadDate >= tMin30Days)
                {
                    OnlineContact aActOnlineContact = aAcct.Contact;
                    __AddContact(aActOnlineContact, ref aTelemetryData, ref vsFinContactSet, ref vsBanksApiContactSet, ref vsEbicsContactSet, ref vsPayPalContactSet, ref vsScraperContactSet);
                    __AddContact(aAcct.OrderContact, ref aTelemetryData, ref vsFinContactSet, ref vsBanksApiContactSet, ref vsEbicsContactSet, ref vsPayPalContactSet, ref vsScraperContactSet);

                    // Counted per account, not per distinct contact, unlike the protocol sets.
                    if (aActOnlineContact is OnlineContactScraper aScraperContact)
                    {
                        string sScraperClassName = aScraperContact.ScraperClassName;
                        if (!string.IsNullOrEmpty(sScraperClassName))
                            aTelemetryData.AddCount("countScraper" + sScraperClassName, 1);
                    }
                }
            }

            // Written after the loop so each count is the number of distinct contact GUIDs per
            // protocol.
            aTelemetryData.AddCount("countContactsFinTS", vsFinContactSet.Count);
            aTelemetryData.AddCount("countContactsEBICS", vsEbicsContactSet.Count);
            aTelemetryData.AddCount("countContactsPayPal", vsPayPalContactSet.Count);
            aTelemetryData.AddCount("countContactsScraper", vsScraperContactSet.Count);
            aTelemetryData.AddCount("countContactsBanksApi", vsBanksApiContactSet.Count);

            Outbox aOutbox = aModel.Outbox;
            if (aOutbox != null)
            {
                // Same 30-day cutoff as tMin30Days, converted so it compares with TransmittedDate.
                SwiftDate tMin30Days100 = new SwiftDate(DateTime.Today.AddDays(-30));

                foreach (OutboxOrder aOrder in aOutbox)
                {
                    if (aOrder.TransmittedDate >= tMin30Days100)
                    {
                        OutboxOrderState nState = aOrder.State;
                        // Orders in any other state are skipped even when transmitted recently.
                        if (nState == OutboxOrderState.Received ||
                            nState == OutboxOrderState.Pending ||
                            nState == OutboxOrderState.Indeterminate ||
                            nState == OutboxOrderState.Succeeded ||
                            nState == OutboxOrderState.Failed)
                        {
                            // One count per qualifying order under a key built from its order-type
                            // tag.
                            aTelemetryData.AddCount("countOrder" + OutboxOrderTypeConverter.GetOrderTag(aOrder.OrderType), 1);
                        }
                    }
                }
            }

            return aTelemetryData;
        }

        //////////////////////////////////////////////////////////////////////

        private static string _GetTelemetryID(Model aModel)
        {
            ModelSettings aSettings = aModel.Settings;

            string sTelemetryID = null;

            // The read and any creation happen inside UpdateModel using the settings object
            // captured above; an empty value is replaced by a new GUID in "N" format (32 hex
            // digits, no hyphens) and stored for later calls.
            aModel.UpdateModel((Model aModel) =>
            {
                sTelemetryID = aSettings.GetValue(SETTING_TELEMETRYID);

                if (string.IsNullOrEmpty(sTelemetryID))
                {
                    sTelemetryID = CryUtil.GenerateGuid().ToString("N");
                    aSettings.SetValue(SETTING_TELEMETRYID, sTelemetryID);
                }
            });

            return sTelemetryID;
        }

        //////////////////////////////////////////////////////////////////////

        private void _SendRequestAsync(string sEndPoint, string sToken, JsonObject jsRequest, string sHttpMethod)
        {
            // _CreateRequest may throw before the token is applied or anything is sent.
            HttpRequest aHttpRequest = _CreateRequest(sEndPoint, jsRequest, sHttpMethod);
            // The token is set on the shared client before each send, so every request carries the
            // token fetched for it.
            m_aHttpClient.SetBearerAuthentication(sToken);
            // The endpoint is passed as user state so the completion handler can report which call
            // failed.
            m_aHttpClient.HttpSendRequestAsync(aHttpRequest, false, sEndPoint);
        }

        //////////////////////////////////////////////////////////////////////

        private HttpRequest _CreateRequest(string sEndPoint, JsonObject jsRequest, string sHttpMethod)
        {
            // Thrown synchronously out of TelemetryPing or UploadTelemetryData, since nothing here
            // catches it.
            if (FimServiceConfig.HostName == null)
                throw new InvalidOperationException();

            m_aLastError = null;

            UriBuilder aUriBuilder = new UriBuilder(Uri.UriSchemeHttps, FimServiceConfig.HostName);
            aUriBuilder.Path = sEndPoint;
            HttpRequest aHttpRequest = m_aHttpClient.CreateRequest(aUriBuilder.ToString(), sHttpMethod);

            if (jsRequest != null)
            {
                // The JSON is serialized to bytes and sent as the body with content type
                // application/json.
                aHttpRequest.SetPostData(jsRequest.ToByteArray(), "application/json", null);
            }

            return aHttpRequest;
        }


        //////////////////////////////////////////////////////////////////////

        private void _ProcessResponse(string sEndPoint, HttpRequest aRequest)
        {
            int nHttpStatus = aRequest.HttpStatus;

            // An empty body yields an empty object, so only a parse failure gives null; a 4xx/5xx
            // with no body still reaches error parsing.
            JsonObject jsResponse = _GetJsonResponse(aRequest);
            if (jsResponse == null)
            {
                // Unparsable responses are reported with status 999 and no error response,
                // whatever the real HTTP status was.
                OnError(new FimErrorEventArgs(sEndPoint, 999, null));
                return;
            }

            // Statuses outside 400–599 return without action; the content of a successful response
            // is not used.
            if (nHttpStatus >= 400 && nHttpStatus <= 599)
            {
                FimErrorResponse aErrorResponse = FimErrorResponse.ParseJson(jsResponse);

                OnError(new FimErrorEventArgs(sEndPoint, nHttpStatus, aErrorResponse));
                return;
            }
        }


        //////////////////////////////////////////////////////////////////////

        private JsonObject _GetJsonResponse(HttpRequest aRequest)
        {
            // A missing or zero-length body counts as an empty JSON object rather than a failure.
            if (aRequest.ResponseData == null || aRequest.ResponseData.Length == 0)
                return new JsonObject();

            try
            {
                return JsonObject.Parse(aRequest.ResponseData);
            }
            catch (Exception eException)
            {
                // The exception is logged and swallowed; null tells _ProcessResponse to raise the
                // parse error.
                App.Singleton.Logging.Exception(eException, "_GetJsonResponse");
                return null;
            }
        }
    }
}
