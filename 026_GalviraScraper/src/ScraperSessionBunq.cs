/*
 * Logs in to the bunq API, lists the user's monetary accounts, and serves their balances and CSV
 * statements as SEPA objects. OnLogin registers the client once per API key through the
 * installation and device-server calls, and keeps the RSA client key, server key, installation
 * token and API key on the contact. It then opens a session-server session and caches the accounts
 * in m_vAccts, keyed by IBAN. OnDownloadBalances and OnDownloadStatement read that cache and the
 * session token and user id, so they find accounts only after OnLogin has succeeded. Every call
 * goes through _SendRequest, which unwraps the JSON envelope, and _SendRequestRaw, which adds the
 * authentication and signature headers.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

using Galvira.Interweb;
using Galvira.Sepa;
using Galvira.Csv;
using Galvira.Json;
using Bunq.Sdk.Security;

namespace Galvira.Scraper
{
    public class ScraperSessionBunq : ScraperSession
    {
        private const string BASE_URI_PRODUCTION = "https://api.bunq.com/v1/";
        private const string BASE_URI_SANDBOX = "https://public-api.sandbox.bunq.com/v1/";

        /// <summary>
        /// Bit length of the RSA client key that is generated during registration.
        /// </summary>
        private const int RSA_KEY_SIZE = 2048;

        /// <summary>
        /// PEM markers wrapped around the base64 X.509 client key and stripped from the server key
        /// before decoding. The newlines belong to the markers, so Replace removes only markers
        /// framed in exactly this way.
        /// </summary>
        private const string PUBLIC_KEY_START = "-----BEGIN PUBLIC KEY-----\n";
        private const string PUBLIC_KEY_END = "\n-----END PUBLIC KEY-----\n";

        private const string FIELD_CLIENT_PUBLIC_KEY = "client_public_key";

        /// <summary>
        /// Accounts from the last successful login, keyed by IBAN string. Lookups for any IBAN not
        /// in here return NotSupported. OnLogin clears it at the start, and _Clean clears it too.
        /// </summary>
        private Dictionary<string, BunqAcct> m_vAccts = new Dictionary<string, BunqAcct>();
        private string m_sUserId;
        /// <summary>
        /// Once this is set, _SendRequestRaw sends it as client authentication instead of the
        /// installation token.
        /// </summary>
        private string m_sSessionToken;
        /// <summary>
        /// OnSave does not store it and OnLoad does not restore it. Only OnLogin assigns it,
        /// choosing production or sandbox.
        /// </summary>
        private string m_sBaseURL;
        private bool m_fSandbox;

        ///////////////////////////////////////////////////// ScraperSession //

        /// <summary>
        /// Create the session from values stored in the provided JSON object.
        /// </summary>
        public override void OnLoad(JsonObject js)
        {
            // Restores the identity and the sandbox flag only. The account cache and base URL stay
            // empty until OnLogin runs.
            m_sUserId        = js.GetIfNotEmpty("m_sUserId");
            m_sSessionToken  = js.GetIfNotEmpty("m_sSessionToken");
            m_fSandbox       = js.GetBool( "m_fSandbox" );
        }

        /// <summary>
        /// Provide values needing to be saved in provided JSON object.
        /// </summary>
        public override void OnSave(JsonObject js)
        {
            js.SetIfNotEmpty("m_sUserId", m_sUserId);
            js.SetIfNotEmpty("m_sSessionToken", m_sSessionToken);
            js["m_fSandbox"] = m_fSandbox;
        }

        /// <summary>
        /// When login with given credential JSON object is successful, provide
        /// array of available accounts and returns ScraperResult.Success.
        /// </summary>
        public override ScraperResult OnLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
        {
            // Registration data lives on the contact so that it outlasts this session object,
            // which is why any other contact type is rejected.
            ScraperContactBunq contact = Contact as ScraperContactBunq;
            if (contact == null)
            {
                throw new InvalidOperationException();
            }

            vAccts = null;
            // The session token must be cleared before the session-server call, because
            // _SendRequestRaw would otherwise send the old token in place of the installation
            // token.
            m_sUserId = null;
            m_sSessionToken = null;
            m_sBaseURL = BASE_URI_PRODUCTION;
            m_fSandbox = false;
            m_vAccts.Clear();

            // An empty credential falls back to the stored key. The literal "sandbox" reuses a
            // stored key if there is one, and otherwise requests a new sandbox user below. A key
            // that differs from the stored one wipes the registration, so it is redone below.
            string sApiKey = jsCredential.GetIfNotEmpty("APIKey");
            if (string.IsNullOrEmpty(sApiKey))
            {
                sApiKey = contact.ApiKey;
            }
            else if (sApiKey == "sandbox")
            {
                if (!string.IsNullOrEmpty(contact.ApiKey))
                {
                    sApiKey = contact.ApiKey;
                }
            }
            else if (!string.IsNullOrEmpty(contact.ApiKey) && sApiKey != contact.ApiKey)
            {
                // Clear old installation keys since the API key changed
                contact.InstallationToken = null;
                contact.ClientKey = null;
                contact.ServerKey = null;
                contact.ApiKey = null;
            }

            if (string.IsNullOrEmpty(sApiKey))
            {
                return ScraperResult.Failure;
            }

            // Any key starting with "sandbox", including the literal itself, points every later
            // request at the sandbox base URL.
            if (sApiKey.StartsWith("sandbox"))
            {
                m_fSandbox = true;
                m_sBaseURL = BASE_URI_SANDBOX;
                contact.ProductName = ScraperBunq.SANDBOXNAME;
            }

            /// Make sure last login not within 1.1 seconds
            TimeSpan tsLast = DateTime.Now - contact.LastLogin;
            // Keeps logins at least 1.1 s apart. For example, if the last login was 0.4 s ago, the
            // thread sleeps 1100 − 400 = 700 ms.
            if (tsLast.TotalSeconds < 1.1)
            {
                System.Threading.Thread.Sleep((int)(1100.0 - tsLast.TotalMilliseconds));
            }

            // Registration runs only when the client key, server key or installation token is
            // missing. Otherwise the stored values are reused and contact.ApiKey is left
            // unchanged.
            if (contact.ClientKey == null || contact.ServerKey == null || contact.InstallationToken == null)
            {
                JsonArray jvResponse;

                /// Start fresh when registering API key.
                if (sApiKey == "sandbox")
                {
                    // Creates a sandbox user. The API key read from the first response element
                    // replaces the literal "sandbox" for the device and session requests.
                    ScraperResult eSandboxResult = _SendRequest(out jvResponse, "POST", null, "sandbox-user", ScraperResultCode.LoginFailure);
                    if (!eSandboxResult.IsSuccess)
                    {
                        _Clean();
                        return eSandboxResult;
                    }

                    sApiKey = (string)jvResponse[0]["ApiKey"]["api_key"];
                }

                // generate public/private keys
                contact.ClientKey = new RSACryptoServiceProvider(RSA_KEY_SIZE);
                contact.ClientKey.KeySize = RSA_KEY_SIZE;
                // Only the public half is exported, as X.509, then base64-encoded and wrapped in
                // PEM markers for the installation request. The private half stays on the contact
                // for signing.
                byte[] vbPublicKeyData = RsaKeyUtils.PublicKeyToX509(contact.ClientKey.ExportParameters(false));
                string sPublicKey = PUBLIC_KEY_START + Convert.ToBase64String(vbPublicKeyData) + PUBLIC_KEY_END;

                // Get installation request
                JsonObject jsRequest = new JsonObject();
                jsRequest[FIELD_CLIENT_PUBLIC_KEY] = sPublicKey;

                // This body is signed only if an installation token is already stored, since
                // _SendRequestRaw requires one before it signs.
                ScraperResult eResult = _SendRequest(out jvResponse, "POST", jsRequest, "installation", ScraperResultCode.LoginFailure);
                if (!eResult.IsSuccess)
                {
                    _Clean();
                    return eResult;
                }

                /// store installation token
                contact.InstallationToken = (string)jvResponse[1]["Token.token"];

                /// store server key
                string sServerKey = (string)jvResponse[2]["ServerPublicKey.server_public_key"];
                sServerKey = sServerKey.Replace(PUBLIC_KEY_START, string.Empty).Replace(PUBLIC_KEY_END, string.Empty).Trim();
                // The server returns its key in PEM form. The markers and surrounding whitespace
                // are removed and the base64 body is decoded into the key object.
                contact.ServerKey = RsaKeyUtils.DecodePublicKey(Convert.FromBase64String(sServerKey));

                // Get device id
                jsRequest = new JsonObject();
                jsRequest["description"] = "Galvira.Scraper.Bunq";
                jsRequest["secret"] = sApiKey;

                // From here on the installation token is set, so this request is authenticated
                // with it and its body is signed with the client key.
                eResult = _SendRequest(out jvResponse, "POST", jsRequest, "device-server", ScraperResultCode.LoginFailure);
                if (!eResult.IsSuccess)
                {
                    // Dropping the token makes the next login repeat the full registration.
                    contact.InstallationToken = null;
                    _Clean();
                    return eResult;
                }

                /// store API key
                contact.ApiKey = sApiKey;
            }

            // Recorded before the session request, so a login that fails at the session step still
            // counts toward the 1.1 s spacing.
            contact.LastLogin = DateTime.Now;

            // Get session request
            JsonObject jsRequest1 = new JsonObject();
            jsRequest1["secret"] = sApiKey;
            JsonArray jvResponse1;

            ScraperResult eResult1 = _SendRequest(out jvResponse1, "POST", jsRequest1, "session-server", ScraperResultCode.LoginFailure);
            if (!eResult1.IsSuccess)
            {
                // Clearing the token and API key makes the next login register again from scratch.
                contact.InstallationToken = null;
                contact.ApiKey = null;
                _Clean();
                return eResult1;
            }

            /// Store the session token
            m_sSessionToken = (string)jvResponse1[1]["Token.token"];

            /// Store the user id (for authenticated requests)
            m_sUserId = (string)jvResponse1[2]["UserPerson.id"];
            // Personal users return UserPerson.id. When that is empty, UserCompany.id is used as
            // the user id in later endpoint paths.
            if (string.IsNullOrEmpty(m_sUserId))
            {
                m_sUserId = (string)jvResponse1[2]["UserCompany.id"];
            }

            // Get accounts request
            ScraperResult eResult2 = _SendRequest(out jvResponse1, "GET", null, "user/" + m_sUserId + "/monetary-account?count=200", ScraperResultCode.LoginFailure);
            if (!eResult2.IsSuccess)
            {
                _Clean();
                return eResult2;
            }

            // Each response element wraps one account under its type name. Bank is tried first,
            // then Savings, then Joint, and any other type is skipped. Accounts that
            // _CreateBunqAcct rejects are left out of both the cache and the returned array.
            List<SepaAccount> vList = new List<SepaAccount>();
            foreach (JsonObject jsWrapper in jvResponse1)
            {
                JsonObject jsBankAccount = jsWrapper["MonetaryAccountBank"] as JsonObject;
                if (jsBankAccount == null)
                {
                    jsBankAccount = jsWrapper["MonetaryAccountSavings"] as JsonObject;
                    if (jsBankAccount == null)
                    {
                        jsBankAccount = jsWrapper["MonetaryAccountJoint"] as JsonObject;
                    }
                }

                if (jsBankAccount != null)
                {
                    BunqAcct acct = _CreateBunqAcct(jsBankAccount);
                    if (acct != null)
                    {
                        // A later account with the same IBAN replaces the cached entry, while the
                        // list still gains a second SepaAccount.
                        m_vAccts[acct.IBAN.IBAN] = acct;

                        SepaAccount sAcct = new SepaAccount();
                        // Every account is reported as a current account. Its BIC is derived from
                        // the IBAN country, and its owner name comes from display_name or the
                        // alias name.
                        sAcct.TypeCode = "CACC";
                        sAcct.IBAN = acct.IBAN;
                        sAcct.Servicer.BIC = acct.BIC;
                        sAcct.Currency = acct.Currency;
                        sAcct.Name = acct.Description;
                        sAcct.Owner.Name = acct.Name;
                        vList.Add(sAcct);
                    }
                }
            }
            vAccts = vList.ToArray();

            return ScraperResult.Success;
        }

        /// <summary>
        /// Provides balances for the given account. Returns ScraperResult.Success
        /// if succeeded, otherwise something else:
        /// </summary>
        public override ScraperResult OnDownloadBalances(out SepaBalance[] vaBalances, SepaAccount aAcct)
        {
            // Serves the balance captured at login without sending any request, so the figure is
            // as old as the last OnLogin.
            SepaIBAN sIBAN = aAcct.IBAN;
            if (sIBAN.IsNull)
            {
                vaBalances = null;
                return ScraperResult.Failure;
            }

            BunqAcct acct;
            if (!m_vAccts.TryGetValue(sIBAN.IBAN, out acct))
            {
                vaBalances = null;
                return ScraperResult.NotSupported;
            }

            if (acct.Balance == null)
            {
                vaBalances = null;
                return ScraperResult.NotSupported;
            }

            vaBalances = new SepaBalance[] { acct.Balance.Clone() };
            return ScraperResult.Success;
        }

        /// <summary>
        /// Provides transaction statement for given account and after the given
        /// date. Returns ScraperResult.Success if succeeded, otherwise something else:
        /// </summary>
        public override ScraperResult OnDownloadStatement(out SepaStatement aStmt, SepaAccount aAcct, DateTime tFromDate)
        {
            SepaIBAN sIBAN = aAcct.IBAN;
            if (sIBAN.IsNull)
            {
                aStmt = null;
                return ScraperResult.Failure;
            }

            /// Retrieve account info.

            BunqAcct acct = null;
            if (!m_vAccts.TryGetValue(sIBAN.IBAN, out acct))
            {
                aStmt = null;
                return ScraperResult.NotSupported;
            }

            // MinValue means no start date was given. It becomes 360 days before today.
            if (tFromDate == DateTime.MinValue)
            {
                tFromDate = DateTime.Today.AddDays(-360);
            }

            /// Create a statement

            string sBaseEndPoint = "user/" + m_sUserId + "/monetary-account/" + acct.Id.ToString() + "/";
            JsonArray jsResponse;
            JsonObject jsRequest = new JsonObject();
            jsRequest["statement_format"] = "CSV";
            // The statement covers tFromDate through now, as CSV in European regional format,
            // which ScraperCsvBunq then parses.
            jsRequest["date_start"] = JsonDate.ToDateString(tFromDate);
            jsRequest["date_end"] = JsonDate.ToDateString(DateTime.Now);
            jsRequest["regional_format"] = "EUROPEAN";
            string sEndPoint = sBaseEndPoint + "customer-statement";
            ScraperResult acResult = _SendRequest(out jsResponse, "POST", jsRequest, sEndPoint, ScraperResultCode.ScraperFailure);
            if (!acResult.IsSuccess)
            {
                aStmt = null;
                return acResult;
            }

            // The id of the newly created statement comes from the first response element. It
            // addresses both the content download and the deletion.
            string sStmtId = (string)jsResponse[0]["Id.id"];

            /// Get the CSV data from session

            byte[] vbResponse;
            // Sent as a raw request because the content is CSV bytes, not a JSON envelope.
            acResult = _SendRequestRaw(out vbResponse, "GET", null, sEndPoint + "/" + sStmtId + "/content");
            if (!acResult.IsSuccess)
            {
                aStmt = null;
                return acResult;
            }

            /// Delete the statement on session

            _SendRequest(out jsResponse, "DELETE", null, sEndPoint + "/" + sStmtId, ScraperResultCode.ScraperFailure);

            /// Convert CSV data to SEPA statement

            ScraperCsvBunq csv = new ScraperCsvBunq();
            // The result of the delete is not checked, so conversion goes ahead whatever that
            // request returned.
            acResult = csv.Convert(out aStmt, vbResponse, 0, vbResponse.Length);
            if (acResult.IsSuccess)
            {
                aStmt.Account = aAcct;
                // The closing balance added here is the one captured at login, dated on the day of
                // login.
                aStmt.Balances.Add(acct.Balance.Clone());
            }

            return acResult;
        }

        /// <summary>
        /// Close the session.
        /// </summary>
        public override void OnLogout()
        {
            _Clean();
        }

        /// <summary>
        /// Forgets the per-session state but keeps the registration on the contact, so the next
        /// OnLogin can skip the installation and device steps.
        /// </summary>
        private void _Clean()
        {
            m_sSessionToken = null;
            m_sUserId = null;
            m_vAccts.Clear();
        }

        /// <summary>
        /// Wraps _SendRequestRaw. On transport success it parses the UTF-8 body, and it returns the
        /// "Response" array or converts an "Error" envelope into a failure.
        /// </summary>
        private ScraperResult _SendRequest(out JsonArray jsResponse, string sHttpMethod, JsonObject jsRequest, string sEndPoint,
            ScraperResultCode nResultCode)
        {
            byte[] vbRequestBody = jsRequest != null ? jsRequest.ToByteArray() : null;

            jsResponse = null;
            byte[] vbResponseBody;
            ScraperResult eResult = _SendRequestRaw(out vbResponseBody, sHttpMethod, vbRequestBody, sEndPoint);
            if (eResult.IsSuccess)
            {
                string sResponseBody = Encoding.UTF8.GetString(vbResponseBody);
                JsonObject jsRoot = JsonObject.Parse(sResponseBody);
                // An error envelope is returned as a failure with the caller's result code, the
                // first error's translated description and the raw body. jsResponse stays null in
                // that case.
                if (jsRoot.HasOwnProperty("Error"))
                {
                    JsonValue jsError = ((JsonArray)jsRoot["Error"])[0];
                    return new ScraperResult(nResultCode, (string)jsError["error_description_translated"], sResponseBody);
                }

                jsResponse = (JsonArray)jsRoot["Response"];
            }

            return eResult;
        }

        /// <summary>
        /// Requests with a body are signed with the client key once an installation token exists.
        /// </summary>
        private ScraperResult _SendRequestRaw(out byte[] vbResponseBody, string sHttpMethod, byte[] vbRequestBody, string sEndPoint)
        {
            ScraperContactBunq contact = Contact as ScraperContactBunq;

            int cbPostBuffer = (vbRequestBody != null) ? vbRequestBody.Length : 0;

            HttpRequest tRequest = CreateRequest(m_sBaseURL + sEndPoint, sHttpMethod);

            // An empty or null body sends no post data. Signing below still checks only for null.
            if (cbPostBuffer > 0)
            {
                tRequest.SetPostData(vbRequestBody, "application/json", null);
            }

            tRequest.SetRequestHeader("Cache-Control", "no-cache");

            if (contact.InstallationToken != null)
            {
                // The session token takes precedence once it is set. While no installation token
                // exists, no authentication header is sent at all.
                tRequest.SetRequestHeader("X-Bunq-Client-Authentication", m_sSessionToken != null ? m_sSessionToken : contact.InstallationToken);
            }

            tRequest.SetRequestHeader("X-Bunq-Language", "de_DE");
            tRequest.SetRequestHeader("X-Bunq-Region", "de_DE");

            if (vbRequestBody != null && contact.ClientKey != null && contact.InstallationToken != null)
            {
                // The signature covers the body bytes exactly as sent, using SHA-256 with PKCS#1
                // v1.5 padding, and is base64-encoded into the header.
                byte[] signature = contact.ClientKey.SignData(vbRequestBody, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                tRequest.SetRequestHeader("X-Bunq-Client-Signature", Convert.ToBase64String(signature));
            }

            HttpSendRequest(tRequest, false);
            vbResponseBody = tRequest.ResponseData;

            return ScraperResult.Success;
        }

        /// <summary>
        /// Returns null for a cancelled account, or one with no alias array, no IBAN alias, no
        /// currency or no balance object. Callers skip such accounts.
        /// </summary>
        private static BunqAcct _CreateBunqAcct(JsonObject jsMonetaryAccountBank)
        {
            string sIBAN = null;
            // display_name is preferred. Only when it is missing is the name of the first IBAN
            // alias used. For example, with no display_name and an IBAN alias named "A", Name is
            // "A".
            string sName = jsMonetaryAccountBank.GetIfNotEmpty("display_name");
            string sStatus = jsMonetaryAccountBank.GetIfNotEmpty("status");
            if (sStatus == "CANCELLED")
            {
                return null;
            }

            JsonArray jsAliases = jsMonetaryAccountBank["alias"] as JsonArray;
            if (jsAliases == null)
            {
                return null;
            }

            // Only the first alias of type IBAN is taken, because the loop breaks there whether or
            // not the name was set.
            foreach (JsonObject jsAlias in jsAliases)
            {
                string sType = jsAlias.GetIfNotEmpty("type");
                if (sType == "IBAN")
                {
                    sIBAN = jsAlias.GetIfNotEmpty("value");
                    if (sName != null)
                    {
                        break;
                    }

                    sName = jsAlias.GetIfNotEmpty("name");
                    break;
                }
            }
            if (sIBAN == null)
            {
                return null;
            }

            string sCurrency = jsMonetaryAccountBank.GetIfNotEmpty("currency");
            if (sCurrency == null)
            {
                return null;
            }

            JsonObject jsBalance = jsMonetaryAccountBank["balance"] as JsonObject;
            if (jsBalance == null)
            {
                return null;
            }

            // Id falls back to 0 when "id" is missing or not a number. OnDownloadStatement puts
            // this Id into the endpoint path.
            BunqAcct acct = new BunqAcct()
            {
                Id = jsMonetaryAccountBank.GetIfNotNaN("id", 0),
                IBAN = new SepaIBAN(sIBAN),
                Currency = sCurrency,
                Name = sName,
                Description = jsMonetaryAccountBank.GetIfNotEmpty("description")
            };

            /// Set up the SepaBalance object

            decimal eBalance = ScraperUtil.ParseValue(jsBalance.GetIfNotEmpty("value"), ScraperDecimalFormat.Unknown);
            // The balance is dated on the day the accounts are loaded and marked as closing
            // booked.
            DateTime tBalanceDate = DateTime.Today;
            SepaBalance aBalance = new SepaBalance(eBalance, sCurrency, tBalanceDate, SepaBalanceType.ClosingBooked);

            // When an overdraft limit is present, it becomes the balance's credit line in the
            // account currency.
            JsonObject jsOverdraftLimit = jsMonetaryAccountBank["overdraft_limit"] as JsonObject;
            if (jsOverdraftLimit != null)
            {
                string sOverdraftLimit = jsOverdraftLimit.GetIfNotEmpty("value");
                if (sOverdraftLimit != null)
                {
                    decimal eOverdraftLimit = ScraperUtil.ParseValue(sOverdraftLimit, ScraperDecimalFormat.Unknown);
                    aBalance.CreditLineAmount.Amount = eOverdraftLimit;
                    aBalance.CreditLineAmount.Currency = sCurrency;
                }
            }

            acct.Balance = aBalance;

            return acct;
        }

        ////////////////////////////////////////////////////////// BunqAcct //

        private class BunqAcct
        {
            public int Id
            {
                get;
                set;
            }

            public SepaIBAN IBAN
            {
                get;
                set;
            }

            /// <summary>
            /// Derived from the IBAN country on every read. NL and DE map to fixed BICs, and any
            /// other country gives NullBIC.
            /// </summary>
            public SepaBIC BIC
            {
                get
                {
                    switch (IBAN.CountryCode)
                    {
                        case "NL":
                            return new SepaBIC("BUNQNL2A");

                        case "DE":
                            return new SepaBIC("BUNQDE82");
                    }

                    return SepaBIC.NullBIC;
                }
            }

            public string Currency
            {
                get;
                set;
            }

            public string Name
            {
                get;
                set;
            }

            public string Description
            {
                get;
                set;
            }

            /// <summary>
            /// Set once by _CreateBunqAcct. The balance and statement downloads both read it.
            /// </summary>
            public SepaBalance Balance
            {
                get;
                set;
            }
        }
    }
}
