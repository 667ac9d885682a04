/*
 * Base class for provider sessions: each public operation checks its arguments and state, calls a
 * virtual or abstract On… hook that a subclass implements, turns exceptions into a ScraperResult,
 * traces that result and updates a small state machine. Login or ContinueLogin brings the session
 * to LoggedIn, which the download and payment calls require, while a challenge parks it in
 * ContinueLogin or ContinuePayment until the matching Continue call. Accounts come back from the
 * hooks as SepaAccount, are kept as a JsonArray, and are converted back from JSON whenever a
 * caller passes one in. User details live in one JsonObject. Save and Load round-trip the details,
 * accounts, state, contact and statement-day limit, and the dirty flag tells the owner a save is
 * due.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Text;

using Galvira.Interweb;
using Galvira.Json;
using Galvira.Sepa;
using Galvira.Supa;

namespace Galvira.Scraper
{
    #region Class ScraperSession

    /// <summary/>
    public abstract class ScraperSession 
        : HttpClient, IScraperSession, IScraperPersist, IDisposable, IScraperSessionAccountInformation,
          IScraperSessionPayments, IScraperSessionDocuments, IScraperSessionSecuritiesPortfolio
    {
        #region Constants

        /// <summary/>
        public const string CREDENTIAL_USERID = "UserID";

        /// <summary/>
        public const string CREDENTIAL_PASSWORD = "Password";

        /// <summary/>
        public const string CREDENTIAL_CHALLENGERESPONSE = "ChallengeResponse";

        /// <summary>Longest texts of the CAMT/pain fields the sessions fill (ISO 20022 Max70Text, Max140Text, Max35Text).</summary>
        public const int MaxLength_AcctName = 70;
        /// <summary>
        /// Taken from SepaStatement, so these limits follow whatever the statement model defines
        /// for remittance lines and identifiers rather than repeating the numbers here.
        /// </summary>
        public const int MaxLength_RemittanceLine = SepaStatement.MaxLineLengthRemittanceInformation;
        public const int MaxLength_EndToEndId = SepaStatement.MaxLineLengthIdentification;
        public const int MaxLength_PaymentInformationIdentification = SepaStatement.MaxLineLengthIdentification;
        public const int MaxLength_MandateIdentification = SepaStatement.MaxLineLengthIdentification;
        public const int MaxLength_CreditorSchemeIdentification = SepaStatement.MaxLineLengthIdentification;

        #endregion

        #region Construction

        /// <summary/>
        public ScraperSession() 
            : this(new HttpClientCore(false)) {}
        
        /// <summary/>
        public ScraperSession(IHttpClientImpl aClientImpl)
            : base(aClientImpl)
        {
            // Both history windows start at 90 days. Subclasses can change them through the
            // protected setters, which mark the session dirty only when the value actually
            // differs.
            m_nMaxStatementDays = 90;

            m_nMaxDocumentDays = 90;

            // A new session has not been saved yet, so it starts dirty.
            m_fIsDirty = true;

            // Gives a string of the form "Mozilla/5.0 (<license subject>) Galvira.XS2A/<api
            // version>", built from the license and service values when the session is
            // constructed.
            base.UserAgent = string.Format("Mozilla/5.0 ({0}) Galvira.XS2A/{1}",
                                    ScraperLicense.Subject, ScraperService.ApiVersion);
        }
        
        /// <summary/>
        public override void Dispose()
        {
            // The HTTP client is released first, then the contact, user details and accounts are
            // dropped; state and the day limits keep their values.
            base.Dispose();

            // Release references. This session may be re-used.
            m_aContact = null;
            m_jsUserDetails = null;
            m_vjsAccts = null;
        }

        /// <summary>
        /// After loading a session, associate it with a contact.
        /// </summary>
        internal void SetContact(IScraperContact aContact)
        {
            // Marks the session dirty because Save writes the contact out.
            m_aContact = aContact;

            m_fIsDirty = true;
        }

        #endregion

        #region IScraperSession

        #region Properties

        /// <summary/>
        public ScraperSessionState State => m_nState;

        /// <summary/>
        public string UserName
        {
            // Returns null when no details object exists yet; otherwise the lookup goes through
            // GetUserDetails and its GetIfNotEmpty call.
            get { return GetUserDetails("Name"); }
            // Creates the details object on demand and marks the session dirty.
            set { SetUserDetails("Name", value); }
        }

        /// <summary/>
        public string UserIdentification
        {
            get { return GetUserDetails("Identification"); }
            set { SetUserDetails("Identification", value); }
        }

        /// <summary/>
        public string[] UserEMailAddresses
        {
            get 
            {
                if (m_jsUserDetails == null)
                    return null;

                // If the stored value is not a JsonArray, the cast gives null and so does the
                // getter, so a wrongly typed entry reads the same as a missing one.
                var jsEmailAddresses = m_jsUserDetails["EMailAddresses"] as JsonArray;
                
                return jsEmailAddresses?.ToStringArray();
            }
            set
            {
                if (m_jsUserDetails == null)
                    m_jsUserDetails = new JsonObject();

                JsonArray jsEmailAddresses = null;
                if (value != null)
                    jsEmailAddresses = new JsonArray(value);

                // Assigning null writes a null entry under the key, and the getter's cast then
                // yields null for it.
                m_jsUserDetails["EMailAddresses"] = jsEmailAddresses;

                m_fIsDirty = true;
            }
        }
        
        /// <summary/>
        public string[] UserPhoneNumbers
        {
            get 
            {
                if (m_jsUserDetails == null)
                    return null;

                // Same pattern as the e-mail list, under the "PhoneNumbers" key.
                var aPhoneNums = m_jsUserDetails["PhoneNumbers"] as JsonArray;

                return aPhoneNums?.ToStringArray();
            }
            set
            {
                if (m_jsUserDetails == null)
                    m_jsUserDetails = new JsonObject();

                JsonArray aPhoneNums = null;
                if (value != null)
                    aPhoneNums = new JsonArray(value);

                m_jsUserDetails["PhoneNumbers"] = aPhoneNums;

                m_fIsDirty = true;
            }
        }

        /// <summary/>
        public string[] UserAddresses
        {
            get 
            {
                if (m_jsUserDetails == null)
                    return null;

                // Same pattern as the e-mail list, under the "Addresses" key.
                var jsAddresses = m_jsUserDetails["Addresses"] as JsonArray;

                return jsAddresses?.ToStringArray();
            }
            set
            {
                if (m_jsUserDetails == null)
                    m_jsUserDetails = new JsonObject();

                JsonArray jsAddresses = null;
                if (value != null)
                    jsAddresses = new JsonArray(value);

                m_jsUserDetails["Addresses"] = jsAddresses;

                m_fIsDirty = true;
            }
        }

        /// <summary/>
        public JsonObject[] UserCardDetails
        {
            get 
            {
                if (m_jsUserDetails == null)
                    return null;

                var jsCardDetails = m_jsUserDetails["CardDetails"] as JsonArray;

                // Yields the stored card objects themselves, as built by this setter or by
                // AddCardDetails.
                return jsCardDetails?.ToArray<JsonObject>();
            }
            set
            {
                if (m_jsUserDetails == null)
                    m_jsUserDetails = new JsonObject();

                // Unlike the string-array setters, a null value leaves any existing "CardDetails"
                // entry untouched, although the session is still marked dirty.
                if (value != null)
                {
                    JsonArray jsCardDetails = new JsonArray();
                    // The cards go into a fresh array, so assigning a list replaces every card
                    // added earlier through AddCardDetails.
                    foreach (JsonObject jsCard in value)
                        jsCardDetails.Add(jsCard);

                    m_jsUserDetails["CardDetails"] = jsCardDetails;
                }

                m_fIsDirty = true;
            }
        }

        /// <summary/>
        protected JsonObject AddCardDetails(string sAccountNumber,
                                            string sCardHolderName, 
                                            string sMaskedCardNumber)
        {
            if (m_jsUserDetails == null)
                m_jsUserDetails = new JsonObject();

            // Cards accumulate: an existing array is appended to, and one is created and stored
            // only on the first call.
            var jsCardDetails = m_jsUserDetails["CardDetails"] as JsonArray;

            if (jsCardDetails == null)
            {
                jsCardDetails = new JsonArray();
                m_jsUserDetails["CardDetails"] = jsCardDetails;
            }

            var jsCard = new JsonObject();
            // The new object is added to the array before its fields are set; the array holds the
            // same object, so the fields set below appear in it too.
            jsCardDetails.Add(jsCard);

            jsCard.SetIfNotEmpty("AccountNumber", sAccountNumber);
            jsCard.SetIfNotEmpty("CardHolderName", sCardHolderName);
            jsCard.SetIfNotEmpty("MaskedCardNumber", sMaskedCardNumber);

            m_fIsDirty = true;

            // The card is returned so a subclass can add provider-specific fields to it.
            return jsCard;
        }

        /// <summary>
        /// A card without account number (the sessions that know holder and masked number only).
        /// </summary>
        protected JsonObject AddCardDetails(string sCardHolderName, string sMaskedCardNumber)
            => AddCardDetails(null, sCardHolderName, sMaskedCardNumber);

        /// <summary/>
        protected string GetUserDetails(string sFieldName)
        {
            // A null field name throws ArgumentNullException and an empty one throws
            // ArgumentException, so the JSON object never gets a nameless key.
            if (sFieldName == null)
                throw new ArgumentNullException();
            if (sFieldName == string.Empty)
                throw new ArgumentException();

            // The null-conditional yields null when no user details were ever set or loaded.
            return m_jsUserDetails?.GetIfNotEmpty(sFieldName);
        }

        /// <summary/>
        protected void SetUserDetails(string sFieldName, string sFieldValue)
        {
            if (sFieldName == null)
                throw new ArgumentNullException();
            if (sFieldName == string.Empty)
                throw new ArgumentException();

            if (m_jsUserDetails == null)
                m_jsUserDetails = new JsonObject();

            // Goes through SetIfNotEmpty, so what happens for an empty value is up to that helper;
            // the session is marked dirty either way.
            m_jsUserDetails.SetIfNotEmpty(sFieldName, sFieldValue);

            m_fIsDirty = true;
        }

        #region ScraperSessionAccounting

        /// <summary/>
        public bool IsDirty => m_fIsDirty;

        /// <summary/>
        public IScraperContact Contact => m_aContact;

        /// <summary/>
        public JsonObject UserDetails
        {
            // Returns the stored object itself, so edits a caller makes on it do not go through
            // the dirty flag.
            get => m_jsUserDetails;
            protected set
            {
                m_jsUserDetails = value;

                m_fIsDirty = true;
            }
        }

        /// <summary/>
        public JsonObject[] Accounts
        {
            // Builds a new array on each read; it is null when no accounts are held, for example
            // before login or after a failed one.
            get => m_vjsAccts?.ToArray<JsonObject>();
        }

        #endregion

        #endregion

        #region Methods

        #region ScraperSessionAccounting Overrides

        /// <summary/>
        public ScraperResult Login(JsonObject jsCredential)
        {
            // The argument and license checks throw. Past them, failures come back as a
            // ScraperResult instead of an exception.
            if (jsCredential == null)
                throw new ArgumentNullException();

            // We test the license every time the user logs in.
            if (!ScraperLicense.HaveValidLicense)
                throw new ApplicationException("No valid Galvira XS2A API license token found!");

            // There may be old info from prior accounting sessions.
            // But if we get to this point we know we are really logging in again.
            m_jsUserDetails = null;
            // Cleared before the hook runs, so a failed login leaves neither accounts nor user
            // details from an earlier session.
            m_vjsAccts = null;

            ScraperResult aResult = ScraperResult.Failure;
            try
            {
                SepaAccount[] vAccts;

                // The subclass performs the provider login. A ScraperException supplies its own
                // result, and any other exception is wrapped by the ScraperResult constructor.
                aResult = OnLogin(out vAccts, jsCredential);

                // Accounts are kept only on success and only when the hook returned an array. A
                // successful login with a null array leaves Accounts null.
                if (aResult.IsSuccess && vAccts != null)
                {
                    // Convert result array to JsonArray (much more portable!)
                    m_vjsAccts = new JsonArray();
                    foreach (SepaAccount aAcct in vAccts)
                        m_vjsAccts.Add(ScraperJson.ConvertAccount(aAcct));
                }
            }
            catch (ScraperException ex)
            {
                aResult = ex.Result;
            }
            catch (Exception ex)
            {
                aResult = new ScraperResult(ex);
            }

            _TraceResult(aResult);

            // Success moves to LoggedIn and a challenge to ContinueLogin; every other code,
            // including BadParameter and NotSupported, resets to Null.
            switch (aResult.Code)
            {
                case ScraperResultCode.Success:
                    m_nState = ScraperSessionState.LoggedIn;
                    break;
                case ScraperResultCode.ChallengeResponseNeeded:
                    m_nState = ScraperSessionState.ContinueLogin;
                    break;
                default:
                    m_nState = ScraperSessionState.Null;
                    break;
            }

            m_fIsDirty = true;

            return aResult;
        }

        /// <summary/>
        public ScraperResult ContinueLogin(JsonObject jsCredential)
        {
            if (jsCredential == null)
                throw new ArgumentNullException();

            // Only valid right after a Login or ContinueLogin that asked for a challenge response.
            if (m_nState != ScraperSessionState.ContinueLogin)
                throw new InvalidOperationException();

            // There may be old info from prior accounting sessions.
            // But if we get to this point we know we are really logging in again.
            m_jsUserDetails = null;
            m_vjsAccts = null;

            ScraperResult aResult = ScraperResult.Failure;
            try
            {
                SepaAccount[] vAccts;

                // The hook receives the challenge answer, with CREDENTIAL_CHALLENGERESPONSE among
                // the names this class defines for credential fields.
                aResult = OnContinueLogin(out vAccts, jsCredential);

                if (aResult.IsSuccess && vAccts != null)
                {
                    // Convert result array to JsonArray (much more portable!)
                    m_vjsAccts = new JsonArray();
                    foreach (SepaAccount aAcct in vAccts)
                        m_vjsAccts.Add(ScraperJson.ConvertAccount(aAcct));
                }
            }
            catch (ScraperException ex)
            {
                aResult = ex.Result;
            }
            catch (Exception ex)
            {
                aResult = new ScraperResult(ex);
            }

            _TraceResult(aResult);

            switch (aResult.Code)
            {
                case ScraperResultCode.Success:
                    m_nState = ScraperSessionState.LoggedIn;
                    break;
                // Unlike Login, BadParameter keeps the ContinueLogin state, so a rejected
                // challenge answer can be sent again without starting over.
                case ScraperResultCode.BadParameter:
                case ScraperResultCode.ChallengeResponseNeeded:
                    m_nState = ScraperSessionState.ContinueLogin;
                    break;
                default:
                    m_nState = ScraperSessionState.Null;
                    break;
            }

            m_fIsDirty = true;

            return aResult;
        }

        /// <summary/>
        public void Logout()
        {
            try
            {
                // Provider errors during logout are swallowed, so the local state is reset even
                // when the remote logout fails.
                OnLogout();
            }
            catch (Exception)
            {
                // Ignore any errors during logout
            }

            m_nState = ScraperSessionState.Null;
            m_fIsDirty = true;

            // Calls the HTTP client's Dispose directly, so unlike this class's Dispose override it
            // keeps the contact, user details and accounts for a later Save.
            base.Dispose();
        }

        /// <summary/>
        public int MaxStatementDays
        {
            get { return m_nMaxStatementDays; }
            protected set
            {
                // Writing the same value does not mark the session dirty.
                if (value != m_nMaxStatementDays)
                {
                    m_nMaxStatementDays = value;

                    m_fIsDirty = true;
                }
            }
        }

        /// <summary/>
        public ScraperResult DownloadBalances(out SepaBalance[] vaBalances, JsonObject jsAcct)
        {
            if (jsAcct == null)
                throw new ArgumentNullException();

            // Requires LoggedIn, so this throws while a login challenge or payment confirmation is
            // still pending.
            if (m_nState != ScraperSessionState.LoggedIn)
                throw new InvalidOperationException();

            ScraperResult aResult = ScraperResult.Failure;
            try
            {
                // The caller's account JSON, as returned from Accounts, is turned back into the
                // SepaAccount the hooks expect.
                SepaAccount aAcct = ScraperJson.ConvertAccount(jsAcct);

                aResult = OnDownloadBalances(out vaBalances, aAcct);
            }
            catch (ScraperException ex)
            {
                // The out parameter must be assigned on every path, so both catch blocks set it to
                // null.
                vaBalances = null;
                aResult = ex.Result;
            }
            catch (Exception ex)
            {
                vaBalances = null;
                aResult = new ScraperResult(ex);
            }

            _TraceResult(aResult);

            m_fIsDirty = true;

            return aResult;
        }

        /// <summary/>
        public ScraperResult DownloadStatement(out SepaDocument aCamtDoc, JsonObject jsAcct, DateTime tFromDate)
        {
            if (jsAcct == null)
                throw new ArgumentNullException();

            if (m_nState != ScraperSessionState.LoggedIn)
                throw new InvalidOperationException();

            // Set before the try, so the ScraperException path, which does not assign it, still
            // returns null.
            aCamtDoc = null;
            ScraperResult aResult = ScraperResult.Failure;
            try
            {
                SepaAccount aAcct = ScraperJson.ConvertAccount(jsAcct);

                SepaStatement aStmt;

                aResult = OnDownloadStatement(out aStmt, aAcct, tFromDate);

                // A successful statement is wrapped into a full CAMT document. If wrapping yields
                // null, the result here stays success.
                if (aResult.IsSuccess)
                    aCamtDoc = _WrapStatement(aStmt);
            }
            catch (ScraperException ex)
            {
                aResult = ex.Result;
            }
            catch (Exception ex)
            {
                aCamtDoc = null;
                aResult = new ScraperResult(ex);
            }

            _TraceResult(aResult);

            m_fIsDirty = true;

            return aResult;
        }

        /// <summary/>
        public ScraperResult ContinueDownloadStatement(out SepaDocument aCamtDoc, JsonObject jsAuthCredentials)
        {
            if (jsAuthCredentials == null)
                throw new ArgumentNullException();

            if (m_nState != ScraperSessionState.LoggedIn)
                throw new InvalidOperationException();

            aCamtDoc = null;
            ScraperResult aResult = ScraperResult.Failure;
            try
            {
                SepaStatement aStmt;

                // Used when the provider asked for extra authorisation during a statement
                // download; the caller passes the credentials here.
                aResult = OnContinueDownloadStatement(out aStmt, jsAuthCredentials);

                if (aResult.IsSuccess)
                {
                    aCamtDoc = _WrapStatement(aStmt);
                    // Unlike DownloadStatement, a statement that cannot be wrapped, whether null
                    // or with an unrecognised tag, turns a success into Failure.
                    if (aCamtDoc == null)
                        aResult = ScraperResult.Failure;
                }
            }
            catch (ScraperException ex)
            {
                aResult = ex.Result;
            }
            catch (Exception ex)
            {
                aCamtDoc = null;
                aResult = new ScraperResult(ex);
            }

            _TraceResult(aResult);

            m_fIsDirty = true;

            return aResult;
        }

        /// <summary/>
        static private SepaDocument _WrapStatement(SepaStatement aStmt)
        {
            SepaDocument aDoc = null;

            if (aStmt != null)
            {
                SepaBankToCustomerMessage aStmtMsg = null;
                SepaWellKnownMessageInfos nInfoType = SepaWellKnownMessageInfos.Unknown;
                // The statement's tag picks the message type: "Rpt" yields a BkToCstmrAcctRpt
                // account report and "Stmt" a BkToCstmrStmt end-of-day statement. Any other tag
                // leaves both unset, and the method returns null.
                switch (aStmt.TagName)
                {
                    case "Rpt":
                        aStmtMsg = new SepaBankToCustomerAccountReport("BkToCstmrAcctRpt");
                        nInfoType = SepaWellKnownMessageInfos.CustomerAccountReport;
                        break;
                    case "Stmt":
                        aStmtMsg = new SepaBankToCustomerStatement("BkToCstmrStmt");
                        nInfoType = SepaWellKnownMessageInfos.EndOfDayAccountStatement;
                        break;
                }

                if (aStmtMsg != null)
                {
                    // The single statement forms the whole message, so page number and last-page
                    // indicator are cleared rather than given values.
                    aStmtMsg.PageNumber = null;
                    aStmtMsg.LastPageIndicator = null;
                    aStmtMsg.Statements.Add(aStmt);

                    aDoc = new SepaDocument(SepaMessageInfo.Create(nInfoType), aStmtMsg);
                }
            }

            return aDoc;
        }
        
        /// <summary/>
        public ScraperResult InitiatePayment(SepaDocument aPainDoc)
        {
            if (aPainDoc == null)
                throw new ArgumentNullException();

            if (m_nState != ScraperSessionState.LoggedIn)
                throw new InvalidOperationException();

            ScraperResult aResult = ScraperResult.Failure;
            try
            {
                aResult = OnInitiatePayment(aPainDoc);
            }
            catch (ScraperException ex)
            {
                aResult = ex.Result;
            }
            catch (Exception ex)
            {
                aResult = new ScraperResult(ex);
            }

            _TraceResult(aResult);

            // Only a challenge changes state. Success keeps LoggedIn and does not set the dirty
            // flag, and a failure leaves the state as it was.
            if (aResult.Code == ScraperResultCode.ChallengeResponseNeeded)
                m_nState = ScraperSessionState.ContinuePayment;

            return aResult;
        }

        /// <summary/>
        public ScraperResult ContinuePayment(JsonObject jsAuthCredentials)
        {
            // Only valid after InitiatePayment asked for a challenge response.
            if (m_nState != ScraperSessionState.ContinuePayment)
                throw new InvalidOperationException();

            ScraperResult aResult = ScraperResult.Failure;
            try
            {
                aResult = OnContinuePayment(jsAuthCredentials);
            }
            catch (ScraperException ex)
            {
                aResult = ex.Result;
            }
            catch (Exception ex)
            {
                aResult = new ScraperResult(ex);
            }

            _TraceResult(aResult);

            // We do a payment transaction per session.
            m_nState = ScraperSessionState.LoggedIn;

            return aResult;
        }

        /// <summary/>
        public ScraperResult CancelPayment()
        {
            // When no payment is pending, the hook is not called, nothing is traced, and Success
            // is returned.
            ScraperResult aResult = ScraperResult.Success;

            if (m_nState == ScraperSessionState.ContinuePayment)
            {
                try
                {
                    aResult = OnCancelPayment();
                }
                catch (ScraperException ex)
                {
                    aResult = ex.Result;
                }
                catch (Exception ex)
                {
                    aResult = new ScraperResult(ex);
                }

                _TraceResult(aResult);

                // We do a payment transaction per session.
                m_nState = ScraperSessionState.LoggedIn;
            }

            return aResult;
        }

        #endregion

        #region ScraperSessionDocuments Overrides

        /// <summary/>
        public int MaxDocumentDays
        {
            get { return m_nMaxDocumentDays; }
            protected set 
            {
                // Same rule as MaxStatementDays: only an actual change marks the session dirty.
                if (value != m_nMaxDocumentDays)
                {
                    m_nMaxDocumentDays = value;

                    m_fIsDirty = true;
                }
            }
        }

        /// <summary/>
        public ScraperResult DownloadDocumentList(out JsonArray jsDocList, JsonObject jsAcct, DateTime tFromDate)
        {
            if (jsAcct == null)
                throw new ArgumentNullException();

            if (m_nState != ScraperSessionState.LoggedIn)
                throw new InvalidOperationException();

            ScraperResult aResult = ScraperResult.Failure;
            try
            {
                SepaAccount aAcct = ScraperJson.ConvertAccount(jsAcct);

                // The hook receives the account and start date. Any limit against MaxDocumentDays
                // is left to it, since nothing here checks the date.
                aResult = OnDownloadDocumentList(out jsDocList, aAcct, tFromDate);
            }
            catch (ScraperException ex)
            {
                jsDocList = null;
                aResult = ex.Result;
            }
            catch (Exception ex)
            {
                jsDocList = null;
                aResult = new ScraperResult(ex);
            }

            _TraceResult(aResult);

            m_fIsDirty = true;

            return aResult;
        }

        /// <summary/>
        public ScraperResult DownloadDocument(out byte[] vbPDF, JsonObject jsAcct, JsonObject jsDoc)
        {
            if (jsAcct == null || jsDoc == null)
                throw new ArgumentNullException();

            if (m_nState != ScraperSessionState.LoggedIn)
                throw new InvalidOperationException();
                
            ScraperResult aResult = ScraperResult.Failure;
            try
            {
                SepaAccount aAcct = ScraperJson.ConvertAccount(jsAcct);

                // The hook's bytes are checked before the caller sees them; an out value the hook
                // leaves null is handled below.
                aResult = OnDownloadDocument(out vbPDF, aAcct, jsDoc);

                // Validate the result.
                if (vbPDF == null)
                {
                    // A null buffer together with a success code is turned into a ScraperFailure
                    // with a not-found text. A null buffer with an error code keeps the hook's
                    // result.
                    if (aResult.IsSuccess)
                        aResult = new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSession_ErrorDocumentNotFound"), null);
                }
                else if (  vbPDF.Length < 4 
                            || vbPDF[0] != 0x25 // %
                            || vbPDF[1] != 0x50 // P
                            || vbPDF[2] != 0x44 // D
                            || vbPDF[3] != 0x46 // F
                        )
                {
                    // Anything shorter than 4 bytes or not starting with the "%PDF" header is
                    // rejected. The bytes go into the result decoded as ASCII for diagnosis, and
                    // the buffer is dropped. For example, an HTML error page starting with "<htm"
                    // fails at byte 0.
                    aResult = new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSession_ErrorNoPDF"), Encoding.ASCII.GetString(vbPDF));

                    vbPDF = null;
                }
            }
            catch (ScraperException ex)
            {
                aResult = ex.Result;
                vbPDF = null;
            }
            catch (Exception ex)
            {
                aResult = new ScraperResult(ex);
                vbPDF = null;
            }

            _TraceResult(aResult);

            m_fIsDirty = true;

            return aResult;
        }

        #endregion
        
        #region ScraperSessionSecuritiesPortfolio Overrides

        /// <summary/>
        public ScraperResult DownloadPortfolio(out IEnumerable<JsonObject> vPortfItems, JsonObject jsAcct)
        {
            if (jsAcct == null)
                throw new ArgumentNullException();

            if (m_nState != ScraperSessionState.LoggedIn)
                throw new InvalidOperationException();

            ScraperResult aResult = ScraperResult.Failure;
            try
            {
                IEnumerable<SupaRecordJson> vItems;

                // The account JSON is converted inline, the same way as in the other download
                // calls.
                aResult = OnDownloadPortfolio(out vItems, ScraperJson.ConvertAccount(jsAcct));

                if (aResult.IsSuccess)
                {
                    var vJsItems = new List<JsonObject>();
                    // Each record contributes only its JsonObject. A success with a null sequence
                    // makes this foreach throw, and the generic catch reports it.
                    foreach (SupaRecordJson rJson in vItems)
                        vJsItems.Add(rJson.Object);
                    
                    vPortfItems = vJsItems;
                }
                else
                {
                    vPortfItems = null;
                }
            }
            catch (ScraperException ex)
            {
                aResult = ex.Result;
                vPortfItems = null;
            }
            catch (Exception ex)
            {
                aResult = new ScraperResult(ex);
                vPortfItems = null;
            }

            _TraceResult(aResult);

            return aResult;
        }

        #endregion
        #endregion
        #endregion

        #region ScraperSession Properties and Methods

        #region Methods

        /// <summary/>
        public virtual void OnLoad(JsonObject js) {}

        /// <summary/>
        public virtual void OnSave(JsonObject js) {}

        /// <summary/>
        public abstract ScraperResult OnLogin(out SepaAccount[] vAccts, JsonObject jsCredential);

        /// <summary/>
        public abstract void OnLogout();
        
        /// <summary/>
        public virtual ScraperResult OnContinueLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
        {
            // Default hooks report NotSupported with a null out value, so a subclass overrides
            // only the operations its provider offers.
            vAccts = null;
            return ScraperResult.NotSupported;
        }

        /// <summary/>
        public virtual ScraperResult OnDownloadBalances(out SepaBalance[] vaBalances, SepaAccount aAcct)
        {
            vaBalances = null;
            return ScraperResult.NotSupported;
        }

        /// <summary/>
        public virtual ScraperResult OnDownloadStatement(out SepaStatement aStmt, SepaAccount aAcct, DateTime tFromDate)
        {
            aStmt = null;
            return ScraperResult.NotSupported;
        }

        /// <summary/>
        public virtual ScraperResult OnContinueDownloadStatement(out SepaStatement aStmt, JsonObject jsCredential)
        {
            aStmt = null;
            return ScraperResult.NotSupported;
        }

        /// <summary/>
        public virtual ScraperResult OnInitiatePayment(SepaDocument aPainDoc)
        {
            return ScraperResult.NotSupported;
        }

        /// <summary/>
        public virtual ScraperResult OnContinuePayment(JsonObject jsAuthCredentials)
        {
            return ScraperResult.NotSupported;
        }

        /// <summary/>
        public virtual ScraperResult OnCancelPayment()
        {
            return ScraperResult.NotSupported;
        }

        /// <summary/>
        public virtual ScraperResult OnDownloadDocumentList(out JsonArray jsDocList, SepaAccount aAcct, DateTime tFromDate)
        {
            jsDocList = null;
            return ScraperResult.NotSupported;
        }

        /// <summary/>
        public virtual ScraperResult OnDownloadDocument(out byte[] vbPDF, SepaAccount aAcct, JsonObject jsDoc)
        {
            vbPDF = null;
            return ScraperResult.NotSupported;
        }

        /// <summary/>
        public virtual ScraperResult OnDownloadPortfolio(out IEnumerable<SupaRecordJson> vPortfItems, SepaAccount aAcct)
        {
            vPortfItems = null;
            return ScraperResult.NotSupported;
        }

        /// <summary/>
        private void _TraceResult(ScraperResult aResult)
        {
            // Successful results are traced at Info and any other result at Error, so failures
            // stand out in the trace.
            TraceLevel nLevel = aResult.IsSuccess ? TraceLevel.Info : TraceLevel.Error;

            base.TraceLine(nLevel, string.Format("---- ScraperResult {0} ----", aResult.Code.ToString()));
            base.TraceLine(nLevel, aResult.DisplayText);

            // The diagnostic trace, such as the decoded non-PDF bytes from DownloadDocument, is
            // written only when it is non-empty.
            if (!string.IsNullOrEmpty(aResult.DiagnosticTrace))
                base.TraceLine(nLevel, aResult.DiagnosticTrace);
        }

        #endregion

        #region Fields/Properties

        // The IScraperContact associated with this session. May be null.
        private IScraperContact m_aContact;

        // ScraperSession may define JSON object with user identity details.
        private JsonObject m_jsUserDetails;

        // A session may produce a list of accounts at login time.
        private JsonArray m_vjsAccts;

        // Maximum number of days of statement history, 90 by default.
        private int m_nMaxStatementDays;

        // Maximum number of days of document history, 90 by default.
        private int m_nMaxDocumentDays;

        // Helper to track when session object needs persist/save.
        private bool m_fIsDirty;

        // Basic state machine for login->logout/continuelogin/continuetransaction.
        private ScraperSessionState m_nState;

        #endregion

        #endregion

        #region IScraperPersist

        /// <summary/>
        public void Load(JsonObject js)
        {
            // Only the statement-day limit is restored, with 0 given as the fallback to
            // GetIfNotNaN. The document-day limit keeps the constructor's 90.
            m_nMaxStatementDays = js.GetIfNotNaN<int>("m_nMaxStatementDays", 0);

            // The "as" casts leave details or accounts null when the saved entry is absent or of
            // another type.
            m_jsUserDetails = js["m_jsUserDetails"] as JsonObject;

            m_vjsAccts = js["m_vjsAccts"] as JsonArray;

            // The state is restored too, so a session saved while waiting for a login or payment
            // challenge resumes in that state.
            m_nState = js.GetIfNotNaN<ScraperSessionState>("m_nState", ScraperSessionState.Null);

            if (js.HasOwnProperty("m_aContact"))
            {
                // The contact is rebuilt through ScraperService.LoadObject. The hard casts throw
                // if the entry is not a JsonObject or the loaded object is not an IScraperContact.
                JsonObject jsContact = (JsonObject)js["m_aContact"];
                m_aContact = (IScraperContact)ScraperService.LoadObject(jsContact);
            }

            // Let sub-class load its own properties
            OnLoad(js);

            // Cleared last, after OnLoad, so setters a subclass calls while loading do not leave a
            // freshly loaded session dirty.
            m_fIsDirty = false;
        }

        /// <summary/>
        public JsonObject Save()
        {
            JsonObject js = new JsonObject();

            // Key names match the field names Load reads back. The document-day limit is not
            // written, matching Load.
            js["m_nMaxStatementDays"] = m_nMaxStatementDays;

            js["m_jsUserDetails"] = m_jsUserDetails;

            js["m_vjsAccts"] = m_vjsAccts;

            // Stored as its integer value; Load reads it back through
            // GetIfNotNaN<ScraperSessionState>.
            js["m_nState"] = (int)m_nState;

            // The key is written only when a contact exists, which is why Load tests
            // HasOwnProperty before reading it.
            if (m_aContact != null)
            {
                var jsContact = ScraperService.SaveObject(m_aContact);
                js["m_aContact"] = jsContact;
            }

            // Let sub-class save its own properties too
            OnSave(js);

            // Save counts as persisting the session, so the flag is cleared even though writing
            // the returned object is left to the caller.
            m_fIsDirty = false;

            return js;
        }
        #endregion
    }
    #endregion
}
