/*
 * Signs a user into the bank's JSON (HAL) banking API, runs the second-factor step, then lists
 * accounts and downloads balances and statements. OnLogin posts the credentials. If the response
 * is already authenticated it loads the accounts; otherwise it reads the TAN devices, may return a
 * query for the user to pick one, then promotes the session and returns a TAN challenge.
 * OnContinueLogin answers that challenge and loads the accounts. The account map m_vPBAccounts,
 * keyed by IBAN or card number, is the shared state that the balance and statement downloads look
 * up, and OnSave/OnLoad persist part of it between sessions.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Galvira.Scraper
{
    using Galvira.Interweb;
    using Galvira.Json;
    using Galvira.Sepa;

    /// <summary>
    ///   Scraperbank session class for the Postbank group mobile processes.
    /// </summary>
    public class ScraperSessionPostbank : ScraperSession
    {
        #region Declarations

        /// <summary>
        /// Base of the API; the login and financialstatus paths are appended directly, so it must
        /// keep its trailing slash.
        /// </summary>
        private const string API_URL = "https://bankapi-public.postbank.de/bankapi-public/prod/v1/";

        /// <summary>
        /// Sent as both the api-key and the device-signature header on every API request built in
        /// this class.
        /// </summary>
        private const string API_KEY = "<API_KEY>";

        /// <summary>
        /// Fetched by OnLogout with a plain GET after the API logout link, whether or not that link
        /// is known.
        /// </summary>
        private const string LOGOUT_URL = "https://www.postbank.de/privatkunden/banking-logout.html";

        /// <summary>
        ///   Postbank credential field: TAN Media Selection.
        /// </summary>
        private const string TANMEDIASELECTIONINDEX = "VerificationMethod";

        /// <summary>
        /// These three values are used two ways: as property names in the authorizations response
        /// read by GetTanMethods, and compared without regard to case against
        /// authorizationDevice.method to pick the challenge flow.
        /// </summary>
        private const string POSTBANK_TANMETHOD_MOBILETAN = "mobileTan";

        private const string POSTBANK_TANMETHOD_BESTSIGN = "bestSign";

        /// <summary>
        /// Besides naming the method, this value is also used as the property name that carries the
        /// entered TAN inside the chipTAN payload in OnContinueLogin.
        /// </summary>
        private const string POSTBANK_TANMETHOD_CHIPTAN = "chipTan";



        /// <summary>
        /// Product types left out of the accounts reported by _CreateAccts; they are compared
        /// without regard to case and still stay in m_vPBAccounts.
        /// </summary>
        private static string[] g_vProductExcludeList = { "ANLAGEKONTO", "DEPOT" };

        /// <summary>
        /// Taken from _links.logout.href of the login response, stored base64-encoded by OnSave,
        /// and used by OnLogout.
        /// </summary>
        private string m_sLogoutUrl;

        /// <summary>
        /// Stored base64-encoded by OnSave and restored by OnLoad; OnLogin resets it to null before
        /// a new login.
        /// </summary>
        private string m_sTransactionsLink;

        private string m_sOverviewLink;

        /// <summary>
        /// Self link of the login response; OnContinueLogin fetches it to check
        /// postbankidAuthenticated. It is not persisted, so it must still be set from OnLogin on
        /// this same instance.
        /// </summary>
        private string m_sUserUrl;

        /// <summary>
        /// Authorization object returned after the device was chosen; OnContinueLogin takes it and
        /// sets it to null, so a repeated call skips the challenge step and goes straight to the
        /// account check.
        /// </summary>
        private JsonObject m_sChallengeJson;

        /// <summary>
        /// Challenge result built at the end of OnLogin from the method that the server reports for
        /// the chosen device.
        /// </summary>
        private ScraperResult m_aChallengeTan;

        /// <summary>Accounts of the user, keyed by IBAN or credit card number.</summary>
        private IDictionary<string, PBAccount> m_vPBAccounts;

        /// <summary>
        /// promote_session link from the login response. On the second OnLogin pass, after the user
        /// chose a device, the login POST is skipped, so this value must survive from the first
        /// pass on the same instance.
        /// </summary>
        private string m_sPromoteUrl;

        /// <summary>
        /// Authorizations link from the login response; a GET on it returns the TAN devices grouped
        /// by method.
        /// </summary>
        private string m_sTanDeviceTypesUrl;

        /// <summary>
        /// Position in this list is the choice value shown to the user, and OnLogin reads the
        /// answer back by that index, so the list must not change between the query and the next
        /// OnLogin.
        /// </summary>
        private List<PBTanMethod> m_vTanSelection = new List<PBTanMethod>();



        /// <summary>
        /// One selectable TAN device, kept with the raw device object text that is later sent back
        /// as authorizationDevice.
        /// </summary>
        private class PBTanMethod
        {
            public string Identifier;
            /// <summary>
            /// Display text built in GetTanMethods, shown as the label of the choice.
            /// </summary>
            public string AliasName;
            /// <summary>
            /// Device object serialized as JSON text; OnLogin parses it again and puts it into the
            /// legitimation request.
            /// </summary>
            public string Json;
        }

        /////////////////////////////////////////////////////////////////////////////
        ///
        /// Accounts, Authorisations
        ///
        //
        private struct PBAccount
        {
            /// IBAN or Credit Card
            internal string sAccountID;

            /// current amount
            internal decimal sAmount;

            /// EUR
            internal string sCurrency;

            /// Girokonto
            internal string sProductType;

            /// Transaction Url
            internal string sLinkTransactions;

            /// Owner
            internal string sOwner;
            
            /// bank info
            internal string sProductDescription;
        }
        #endregion Declarations

        #region ScraperSessionPostbank

        /// <summary>
        ///   Constructor.
        /// </summary>
        public ScraperSessionPostbank()
        {
            // Origin of the session, set on the base class before any request is made.
            this.Origin = "https://meine.postbank.de";
        }



        /// <summary>
        /// Loads data.
        /// </summary>
        public override void OnLoad(JsonObject js)
        {
            // Cleared first, so keys absent from the stored object end up null rather than keeping
            // earlier values; m_vPBAccounts is only replaced when the stored array exists.
            m_sLogoutUrl = null;
            m_sTransactionsLink = null;
            m_sOverviewLink = null;

            // Each link is stored as base64 of its UTF-8 bytes, the reverse of what OnSave writes.
            if (js.HasOwnProperty("m_sLogoutUrl"))
                m_sLogoutUrl = Encoding.UTF8.GetString(Convert.FromBase64String((string) js["m_sLogoutUrl"]));
            if (js.HasOwnProperty("m_sTransactionsLink"))
                m_sTransactionsLink = Encoding.UTF8.GetString(Convert.FromBase64String((string) js["m_sTransactionsLink"]));
            if (js.HasOwnProperty("m_sOverviewLink"))
                m_sOverviewLink = Encoding.UTF8.GetString(Convert.FromBase64String((string) js["m_sOverviewLink"]));

            // A stored object without the account array leaves the current map untouched.
            var jsAccts = js["m_vPBAccounts"] as JsonArray;
            if (jsAccts != null)
            {
                m_vPBAccounts = new Dictionary<string, PBAccount>();
                foreach (JsonObject a in jsAccts)
                {
                    string sAccountIban = (string)a["IBAN"];
                    PBAccount aPBAccount;
                    aPBAccount.sAccountID = sAccountIban;
                    // A missing amount becomes decimal.MinValue, the marker that
                    // OnDownloadBalances treats as "no balance". Parse and OnSave's ToString both
                    // use the current culture, so the text round-trips under the same culture.
                    string sAmount = a.GetIfNotEmpty("Amount");
                    if (!string.IsNullOrWhiteSpace(sAmount))
                        aPBAccount.sAmount = decimal.Parse(sAmount);
                    else
                        aPBAccount.sAmount = decimal.MinValue;
                    aPBAccount.sCurrency = (string)a["Currency"];
                    aPBAccount.sProductType = (string)a["ProductType"];
                    aPBAccount.sLinkTransactions = (string)a["LinkTransactions"];
                    aPBAccount.sOwner = (string)a["Owner"];
                    aPBAccount.sProductDescription = (string)a["ProductDescription"];

                    // Dictionary.Add throws ArgumentException if two stored entries share the same
                    // IBAN key.
                    m_vPBAccounts.Add(sAccountIban, aPBAccount);
                }
            }
        }

        /// <summary>Saves data.</summary>
        public override void OnSave(JsonObject js)
        {
            // Only non-null links are written, so OnLoad sees the key missing and restores null.
            if (m_sLogoutUrl != null)
                js["m_sLogoutUrl"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(m_sLogoutUrl));
            if (m_sTransactionsLink != null)
                js["m_sTransactionsLink"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(m_sTransactionsLink));
            if (m_sOverviewLink != null)
                js["m_sOverviewLink"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(m_sOverviewLink));

            if (m_vPBAccounts != null)
            {
                var jsAccts = new JsonArray();
                foreach (string sAcct in m_vPBAccounts.Keys)
                {
                    PBAccount aPBAccount = m_vPBAccounts[sAcct];
                    var jsAcct = new JsonObject();
                    jsAcct["IBAN"] = sAcct;
                    // The MinValue marker is not written; OnLoad then finds no Amount and sets the
                    // marker again.
                    if (aPBAccount.sAmount != decimal.MinValue)
                        jsAcct["Amount"] = aPBAccount.sAmount.ToString();
                    jsAcct["Currency"] = aPBAccount.sCurrency;
                    jsAcct["ProductType"] = aPBAccount.sProductType;
                    jsAcct["LinkTransactions"] = aPBAccount.sLinkTransactions;
                    jsAccts.Add(jsAcct);
                }
                js["m_vPBAccounts"] = jsAccts;
            }
        }



        /// <summary>
        ///   Used to login the user to the website.
        /// </summary>
        public override ScraperResult OnLogin(out SepaAccount[] vAccts,
                                              JsonObject jsCredential)
        {
            // Starts every login with an empty map, so balance and statement lookups fail until
            // accounts are loaded again.
            m_vPBAccounts = new Dictionary<string, PBAccount>();
            vAccts = null;
            string sUserid = (string) jsCredential[CREDENTIAL_USERID];
            string sPass = (string) jsCredential[CREDENTIAL_PASSWORD];
            // Set only when the user answers the device query; holds the index given as choice
            // value in that query.
            string sMediaTypeIndex = jsCredential.GetIfNotEmpty(TANMEDIASELECTIONINDEX);

            PBTanMethod aTanMethod = null;

            // int.TryParse writes 0 when parsing fails, so a non-numeric answer picks the first
            // device; an index past the end of m_vTanSelection throws.
            if (!string.IsNullOrEmpty(sMediaTypeIndex))
            {
                int iIndex = -1;

                int.TryParse(sMediaTypeIndex, out iIndex);

                if (iIndex > -1)
                {
                    aTanMethod = m_vTanSelection[iIndex];
                }
            }

            // Check arguments.

            if (string.IsNullOrEmpty(sUserid) 
                || string.IsNullOrEmpty(sPass))
            {
                // Returned before any request is sent, so empty credentials cost no network
                // traffic.
                return new ScraperResult(ScraperResultCode.LoginFailure,
                                         Txt.Get("ScraperSessionPostbank_ErrorMissingCredentials"),
                                         "Missing credentials");
            }

 
            // Send login request.

            m_sLogoutUrl = null;
            // Reset here so a failed login keeps no transactions link from an earlier session.
            m_sTransactionsLink = null;
            
            string sError, sAuthUrl = null;
            JsonObject jsLoginResponse;

            // Fetching the public page first lets the session collect its cookies before the API
            // calls.
            string sLoginPageUrl = "https://meine.postbank.de";

            // Get postbank login page to set cookies
            HttpGet(sLoginPageUrl);

            // No chosen device means this is the first pass: log in, then either finish, fail, ask
            // for a device, or fall through with the single device. With a chosen device the login
            // is skipped and the flow goes straight to the second-factor step.
            if (aTanMethod == null)
            {
                HttpGet(sLoginPageUrl);
                
                // Login to api
                const string sLoginUrl = API_URL + "authentication/login";

                // Credentials are sent form-encoded in the request body, not as JSON.
                UrlQueryParams vLoginParams = new UrlQueryParams()
                {
                    { "dummy", "value"},
                    { "username", sUserid},
                    { "password", sPass}
                };

                // Built by hand instead of with _SendJSONPost because the body is form-encoded;
                // the headers set below match the ones the helpers add.
                HttpRequest aLoginRequest = CreateRequest(sLoginUrl, "POST");
                var vLoginData = vLoginParams.ToBytes();
                aLoginRequest.SetPostData(vLoginData, "application/x-www-form-urlencoded");
                aLoginRequest.SetRequestHeader("Accept", "application/hal+json");
                aLoginRequest.SetRequestHeader("api-key", API_KEY);
                aLoginRequest.SetRequestHeader("device-signature", API_KEY);

                HttpSendRequest(aLoginRequest);

                var vbLoginResponse = aLoginRequest.ResponseData;
                // The HTTP status text is kept so every failure message below can show it.
                sError = aLoginRequest.HttpStatus.ToString();

                // Without response data there is nothing to parse, so the login fails with the
                // status.
                if (vbLoginResponse == null)
                {
                    return new ScraperResult(ScraperResultCode.LoginFailure,
                        Txt.Get("ScraperSessionPostbank_ErrorLogin") + sError,
                        "login failed, HTTP status = " + sError);
                }

                // The login response is parsed without a try block, unlike the promote response
                // later.
                jsLoginResponse = _ByteToJson(vbLoginResponse);
                
                // Any entry in messages counts as a rejected login; only the first message text is
                // shown to the user.
                var vLoginMessages = jsLoginResponse["messages"] as JsonArray;
                if (vLoginMessages.Count > 0)
                {
                    sError = ((vLoginMessages[0] as JsonObject).GetIfNotEmpty("message"));
                    
                    return new ScraperResult(ScraperResultCode.LoginFailure,
                                             Txt.Get("ScraperSessionPostbank_ErrorLogin") + sError,
                                             "login failed, response message = " + sError);
                }
        
                // Kept only when present, so m_sLogoutUrl stays null when the response has no
                // logout link.
                string sPostbankLogoutUrl = jsLoginResponse.GetIfNotEmpty("_links.logout.href");

                if (!string.IsNullOrEmpty(sPostbankLogoutUrl))
                {
                    m_sLogoutUrl = sPostbankLogoutUrl;
                }

                // A session that is already authenticated needs no second factor, so accounts are
                // fetched and the login finishes here.
                var jsPostbankIdAuth = jsLoginResponse["postbankidAuthenticated"];
                if (jsPostbankIdAuth != null && jsPostbankIdAuth.ValueAsBoolean)
                {
                    IDictionary<string, PBAccount> vPBAccounts;

                    // Errors from the account fetch are reported as a login failure, carrying the
                    // status or parse text in sError.
                    if (!_GetPBAccounts(out vPBAccounts, out sError))
                    {
                        return new ScraperResult(ScraperResultCode.LoginFailure,
                                                 Txt.Get("ScraperSessionPostbank_ErrorLogin") + sError,
                                                 "login financialstatus failed, HTTP status = " + sError);
                    }

                    m_vPBAccounts = vPBAccounts;

                    // The loaded map is turned into the SepaAccount array handed back to the
                    // caller.
                    vAccts = _CreateAccts(m_vPBAccounts);
                    return ScraperResult.Success;
                }

                // These links are used later: the self link by OnContinueLogin, the promote link
                // for the second-factor step, the authorizations link for the device list.
                m_sUserUrl = jsLoginResponse.GetIfNotEmpty("_links.self.href");
                m_sPromoteUrl = jsLoginResponse.GetIfNotEmpty("_links.promote_session.href");
                m_sTanDeviceTypesUrl = jsLoginResponse.GetIfNotEmpty("_links.authorizations.href");

                // The request is built and sent separately; _ApiGetRequest does not send it.
                HttpRequest aTanDevicesRequest = _ApiGetRequest(m_sTanDeviceTypesUrl);

                HttpSendRequest(aTanDevicesRequest);

                var vbTanDevicesResponse = aTanDevicesRequest.ResponseData;

                // A missing response body makes _ByteToJson throw here, since there is no null
                // check.
                var jsTanDevicesResponse = _ByteToJson(vbTanDevicesResponse);

                // find tan media selection

                m_vTanSelection = GetTanMethods(jsTanDevicesResponse);

                // No device ends the login; more than one asks the user; exactly one is used
                // directly without asking.
                if (m_vTanSelection.Count < 1)
                {
                    return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionPostBank_NoDevices"), "No Media Types availabe");
                }
                else if (m_vTanSelection.Count > 1)
                {
                    // Each choice carries its list index as text; that text comes back as the
                    // credential named by TANMEDIASELECTIONINDEX on the next OnLogin.
                    List<ScraperResultQueryChoice> vChoices = new List<ScraperResultQueryChoice>();

                    for (int i = 0; i < m_vTanSelection.Count; i++)
                    {
                        PBTanMethod a = m_vTanSelection[i];
                        ScraperResultQueryChoice aChoice = new ScraperResultQueryChoice(i.ToString(), a.AliasName, false);
                        vChoices.Add(aChoice);
                    }

                    // QueryResponseNeeded with no message; the caller is expected to show the
                    // query and call OnLogin again with the answer.
                    ScraperResult aQueryResult = new ScraperResult(ScraperResultCode.QueryResponseNeeded, null, null);
                    aQueryResult.SetQuery(TANMEDIASELECTIONINDEX, Txt.Get("ScraperSessionPostBank_SelectTanMediaHeading"), Txt.Get("ScraperSessionPostBank_SelectTanMediaPrompt"), null, vChoices.ToArray());

                    return aQueryResult;
                }
                // The single device is chosen without user input, so the flow continues into the
                // second-factor step in this same call.
                aTanMethod = m_vTanSelection[0];
            }

            
            #region Authentication (2FA)


            // get Authentication/Authorisation Request
            HttpRequest aAuthRequest = _ApiGetRequest(m_sPromoteUrl);
            // The promote link returns an authorization request object that is posted back in the
            // next steps.
            HttpSendRequest(aAuthRequest);
            var vbAuthRequest = aAuthRequest.ResponseData;
            sError = aAuthRequest.HttpStatus.ToString();

            // A missing body ends the login as a scraper failure rather than a login failure.
            if (vbAuthRequest == null)
            {
                return new ScraperResult(ScraperResultCode.ScraperFailure,
                                         Txt.Get("ScraperSessionPostbank_ErrorLogin") + sError,
                                         "login failed, HTTP status = " + sError);
            }

            // Decoded as UTF-8 both for parsing and because the raw bytes are posted back
            // unchanged below.
            string sAuthRequest = Encoding.UTF8.GetString(vbAuthRequest);
            
            // parse authentication request for self link
            try
            {
                // A parse error is caught and reported with the HTTP status, since the body is not
                // usable JSON.
                jsLoginResponse = JsonObject.Parse(sAuthRequest);
            }
            catch
            {
                return new ScraperResult(ScraperResultCode.ScraperFailure,
                                     Txt.Get("ScraperSessionPostbank_ErrorLogin") + sError,
                                     "login failed, HTTP status = " + sError);
            }

            // The authorization request is posted back to its own self link, with the same bytes
            // that were received.
            var sSelfLink = jsLoginResponse.GetIfNotEmpty("_links.self.href");
            
            // post authentication request
            aAuthRequest = _SendJSONPost(sSelfLink, vbAuthRequest);

            // get authentication page url
            vbAuthRequest = aAuthRequest.ResponseData;
            // The response to that post holds the legitimation link where the chosen device is
            // submitted.
            sError = aAuthRequest.HttpStatus.ToString();

            if (vbAuthRequest == null)
            {
                return new ScraperResult(ScraperResultCode.ScraperFailure,
                                         Txt.Get("ScraperSessionPostbank_ErrorLogin") + sError,
                                         "login failed, HTTP status = " + sError);
            }
            sAuthRequest = Encoding.UTF8.GetString(vbAuthRequest);


            // Parsed without a try block; a body that is not JSON throws here.
            jsLoginResponse = JsonObject.Parse(sAuthRequest);
            sAuthUrl = jsLoginResponse.GetIfNotEmpty("_links.legitimation.href");

            // adding chosen authorisation device
            jsLoginResponse["authorizationDevice"] = JsonObject.Parse(aTanMethod.Json);

            // The response object, now carrying the chosen device, is serialized as the body of
            // the legitimation post.
            byte[] cAuthPostBytes = jsLoginResponse.ToByteArray();

            // send chosen device
            aAuthRequest = _SendJSONPost(sAuthUrl, cAuthPostBytes);

            // get authorisation request
            vbAuthRequest = aAuthRequest.ResponseData;
            // The reply to the device post is the challenge object used by OnContinueLogin.
            sError = aAuthRequest.HttpStatus.ToString();

            if (vbAuthRequest == null)
            {
                return new ScraperResult(ScraperResultCode.ScraperFailure,
                                         Txt.Get("ScraperSessionPostbank_ErrorLogin") + sError,
                                         "login failed, HTTP status = " + sError);
            }
            sAuthRequest = Encoding.UTF8.GetString(vbAuthRequest);

            jsLoginResponse = JsonObject.Parse(sAuthRequest);
            
            // The server's method for the device, not the user's choice label, decides which
            // challenge type is returned.
            string sMethod = jsLoginResponse.GetIfNotEmpty("authorizationDevice.method");
            
            // Stored before branching, so OnContinueLogin gets the object whatever the method.
            m_sChallengeJson = jsLoginResponse;

            // chipTAN
            if (String.Compare(sMethod, POSTBANK_TANMETHOD_CHIPTAN, true) == 0)
            {
                string sMsg = Txt.Get("ScraperSessionPostBank_ChipTanPrompt");
                // chipTAN gets a ChipTAN challenge with fixed data and the hhd content type.
                m_aChallengeTan = new ScraperResult(ScraperResultChallengeType.ChipTAN, sMsg, Encoding.ASCII.GetBytes("0078301100"), "application/x-hhd14");
            }
            // BestSign
            else if (string.Compare(sMethod, POSTBANK_TANMETHOD_BESTSIGN, true) == 0)
            {
                // bestSign needs no typed TAN; OnContinueLogin polls instead of reading a
                // response.
                m_aChallengeTan = new ScraperResult(ScraperResultChallengeType.NoTAN, Txt.Get("ScraperSessionPostBank_BestSignPrompt"), null);
            }
            else
            {
                // mobileTan and any method not matched above get a plain TAN prompt.
                m_aChallengeTan = new ScraperResult(ScraperResultChallengeType.SimpleTAN, Txt.Get("ScraperSessionPostBank_SimpleTanPrompt"), null);
            }
            return m_aChallengeTan;
            #endregion Authentication
        }

        /// <summary>
        /// Builds the device list in group order mobileTan, bestSign, chipTan, putting each
        /// preferred device at the front. Example: mobile A, preferred bestSign B, chip C gives [B,
        /// A, C]; if A were preferred too, B, inserted later, would still come first.
        /// </summary>
        private List<PBTanMethod> GetTanMethods(JsonObject jsResponseAuthorisationsTypes)
        {
            List<PBTanMethod> vPBTanMethod = new List<PBTanMethod>();

            // Local helper; Insert(0) for preferred devices lets a later preferred device push an
            // earlier one back.
            void __AddChoice(string sIdentifier, string sAliasName, string sJson, bool fPreferred)
            {
                if (fPreferred)
                {
                    vPBTanMethod.Insert(0, new PBTanMethod { AliasName = sAliasName, Identifier = sIdentifier, Json = sJson });
                }
                else
                {
                    vPBTanMethod.Add(new PBTanMethod { AliasName = sAliasName, Identifier = sIdentifier, Json = sJson });
                }
            }

            // MobileTAN
            if (jsResponseAuthorisationsTypes[POSTBANK_TANMETHOD_MOBILETAN] is JsonObject mobileTAN)
            {
                // A group object without a devices array gives null here and the foreach throws.
                var jsDevices = mobileTAN["devices"] as JsonArray;

                foreach (JsonObject jsDevice in jsDevices)
                {
                    string sIdentifier = (string)jsDevice["identifier"];
                    string sDeviceAlias = (string)jsDevice["aliasName"];
                    string sDeviceNumber = (string)jsDevice["mobilenumber"];
                    // Label shows alias and phone number so several mobile devices can be told
                    // apart.
                    var choice = "Mobile TAN " + sDeviceAlias + " " + sDeviceNumber;
                    // Preferred is read as text and matched case-insensitively to "true"; a
                    // missing value compares unequal and counts as not preferred.
                    var isPreferred = String.Compare((string)jsDevice["preferred"], "true", true) == 0;

                    // The whole device object is kept as text so it can be sent back unchanged.
                    __AddChoice(sIdentifier, choice, jsDevice.ToString(), isPreferred);
                }
            }

            // BestSign
            if (jsResponseAuthorisationsTypes[POSTBANK_TANMETHOD_BESTSIGN] is JsonObject bestSign)
            {
                // Same handling as the mobile group, but the label carries only the alias.
                var jsDevices = bestSign["devices"] as JsonArray;

                foreach (JsonObject jsDevice in jsDevices)
                {
                    string sIdentifier = (string)jsDevice["identifier"];
                    string sDeviceAlias = (string)jsDevice["aliasName"];
                    var choice = "BestSign " + sDeviceAlias;
                    var isPreferred = String.Compare((string)jsDevice["preferred"], "true", true) == 0;

                    __AddChoice(sIdentifier, choice, jsDevice.ToString(), isPreferred);
                }
            }

            // ChipTan
            if (jsResponseAuthorisationsTypes[POSTBANK_TANMETHOD_CHIPTAN] is JsonObject chipTan)
            {
                // chipTan devices are handled like bestSign, with their own label prefix.
                var jsDevices = chipTan["devices"] as JsonArray;

                foreach (JsonObject jsDevice in jsDevices)
                {
                    string sIdentifier = (string)jsDevice["identifier"];
                    string sDeviceAlias = (string)jsDevice["aliasName"];
                    string choice = "ChipTan " + sDeviceAlias;
                    var isPreferred = String.Compare((string)jsDevice["preferred"], "true", true) == 0;

                    __AddChoice(sIdentifier, choice, jsDevice.ToString(), isPreferred);
                }
            }
            // An empty list is possible when none of the three groups is present; OnLogin treats
            // that as failure.
            return vPBTanMethod;
        }

        /// <summary>
        ///   Used to provide the current challenge response 
        ///   when a previously login attempt resulted in
        ///   LoginChallengeNeeded.
        /// </summary>
        public override ScraperResult OnContinueLogin(out SepaAccount[] vAccts,
                                                      JsonObject jsCredential)
        {
            // Set to null first so every early return leaves the out value defined.
            vAccts = null;

            // challenge response needed
            if (m_sChallengeJson != null)
            {
                // Taken into a local and the field cleared at once, so the challenge is used at
                // most once.
                JsonObject jsAndJich = m_sChallengeJson;
                m_sChallengeJson = null;

                // The method from the stored challenge picks the branch, matching the choice made
                // in OnLogin.
                string sMethod = jsAndJich.GetIfNotEmpty("authorizationDevice.method");

                // polling for BestSign
                if (String.Compare(sMethod, POSTBANK_TANMETHOD_BESTSIGN, true) == 0)
                {
                    // bestSign is confirmed outside this session, so the challenge's self link is
                    // polled for its state.
                    string sUrl = jsAndJich.GetIfNotEmpty("_links.self.href");

                    var apiReq = _ApiGetRequest(sUrl);
                    bool success = false;
                    JsonObject jsResponse = null;
                    // Up to ten requests in a row with no pause between them; the loop stops as
                    // soon as a 200 status comes back with state DONE.
                    for (int i = 0; i < 10; i++)
                    {
                        HttpSendRequest(apiReq);
                        jsResponse = _ByteToJson(apiReq.ResponseData);

                        success = apiReq.HttpStatus == 200
                                  && jsResponse.GetIfNotEmpty("state") == "DONE";
                        if (success)
                        {
                            break;
                        }
                    }
                    // After ten tries without DONE, the first message of the last response, if
                    // any, is added to the error text.
                    if (!success)
                    {
                        string errorMsg = Txt.Get("ScraperSessionPostbank_ErrorLogin");
                        if (jsResponse != null)
                        {
                            var msgs = jsResponse["messages"] as JsonArray;
                            if (msgs != null && msgs.Count > 0)
                            {
                                var msg = msgs[0] as JsonObject;
                                errorMsg += " " + msg.GetIfNotEmpty("message");
                            }
                        }

                        return new ScraperResult(ScraperResultCode.WrongChallengeResponse,
                            errorMsg, null);
                    }
                }
                // chipTAN flicker
                else if (String.Compare(sMethod, POSTBANK_TANMETHOD_CHIPTAN, true) == 0)
                {
                    // chipTAN answer: the stored challenge is edited in place (state, device
                    // state, payload) and sent back with PUT to its self link.
                    jsAndJich["state"] = "AUTHORIZATION";

                    string sTan = jsCredential.GetIfNotEmpty(CREDENTIAL_CHALLENGERESPONSE);

                    // An empty TAN throws instead of returning a result.
                    if (string.IsNullOrEmpty(sTan))
                    {
                        throw new ArgumentException();
                    }

                    var jsAuthorizationDevice = jsAndJich["authorizationDevice"] as JsonObject;
                    jsAuthorizationDevice["authorizationState"] = "IN_PROGRESS";

                    var jsPayload = jsAuthorizationDevice["payload"] as JsonObject;
                    
                    // The TAN goes into the payload object under the chipTan key, with an optical
                    // input method.
                    jsPayload[POSTBANK_TANMETHOD_CHIPTAN] = sTan;
                    jsPayload["inputMethod"] = "OPTICAL";
                    
                    jsAuthorizationDevice["payload"] = jsPayload;

                    jsAndJich["authorizationDevice"] = jsAuthorizationDevice;

                    string url = jsAndJich.GetIfNotEmpty("_links.self.href");
                    byte[] vData = jsAndJich.ToByteArray();

                    // _SendJSONPost with PUT replaces the authorization resource with the edited
                    // object.
                    var req = _SendJSONPost(url, vData, "PUT");

                    var jsResponse = _ByteToJson(req.ResponseData);

                    // Anything other than a 200 status with state DONE counts as a wrong TAN, with
                    // the first server message added.
                    if (! (req.HttpStatus == 200 && jsResponse.GetIfNotEmpty("state") == "DONE"))
                    {
                        var msgs = jsResponse["messages"] as JsonArray;
                        string errorMsg = Txt.Get("ScraperSessionPostbank_ErrorLogin");
                        if (msgs != null && msgs.Count > 0)
                        {
                            var msg = msgs[0] as JsonObject;
                            errorMsg += " " + msg.GetIfNotEmpty("message");
                        }
                        return new ScraperResult(ScraperResultCode.WrongChallengeResponse,
                            errorMsg, null);
                    }
                }
                else
                {
                    // submit tan for mobileTAN
                    jsAndJich["state"] = "AUTHORIZATION";

                    // mobileTan and other methods read the same credential as chipTAN.
                    string sTan = jsCredential.GetIfNotEmpty(CREDENTIAL_CHALLENGERESPONSE);

                    if (string.IsNullOrEmpty(sTan))
                    {
                        throw new ArgumentException();
                    }

                    var jsAuthorizationDevice = jsAndJich["authorizationDevice"] as JsonObject;

                    jsAuthorizationDevice["authorizationState"] = "IN_PROGRESS";

                    // Here the payload is the TAN string itself, not an object as in the chipTAN
                    // branch.
                    jsAuthorizationDevice["payload"] = sTan;

                    jsAndJich["authorizationDevice"] = jsAuthorizationDevice;

                    string url = jsAndJich.GetIfNotEmpty("_links.self.href");
                    byte[] vData = jsAndJich.ToByteArray();

                    // Sent the same way as the chipTAN answer, to the challenge's self link.
                    var req = _SendJSONPost(url, vData, "PUT");

                    var jsResponse = _ByteToJson(req.ResponseData);

                    // Same success test as the chipTAN branch.
                    if (! (req.HttpStatus == 200 && jsResponse.GetIfNotEmpty("state") == "DONE"))
                    {
                        var msgs = jsResponse["messages"] as JsonArray;
                        string errorMsg = Txt.Get("ScraperSessionPostbank_ErrorLogin");
                        if (msgs != null && msgs.Count > 0)
                        {
                            var msg = msgs[0] as JsonObject;
                            errorMsg += " " + msg.GetIfNotEmpty("message");
                        }
                        return new ScraperResult(ScraperResultCode.WrongChallengeResponse,
                                errorMsg, null);
                    }
                }
            }
            
            // Check postbankidAuthentication
            var req2 = _ApiGetRequest(m_sUserUrl);
            // Re-reads the user resource to confirm the second factor took effect before loading
            // accounts.
            HttpSendRequest(req2);
            var api = _ByteToJson(req2.ResponseData);
            var postbankIdAuthAfterChallenge = api["postbankidAuthenticated"];

            // Only an explicit false fails; a missing flag lets the login go on.
            if (postbankIdAuthAfterChallenge != null && !postbankIdAuthAfterChallenge.ValueAsBoolean)
            {
                return new ScraperResult(ScraperResultCode.ScraperFailure,
                    Txt.Get("ScraperSessionPostbank_ErrorLogin"), null);
            }

            // fetch accounts
            string sError;
            IDictionary<string, PBAccount> vPBAccounts;

            // Same account fetch as the direct path in OnLogin, with the same error handling.
            if (!_GetPBAccounts(out vPBAccounts, out sError))
            {
                return new ScraperResult(ScraperResultCode.LoginFailure,
                                         Txt.Get("ScraperSessionPostbank_ErrorLogin") + sError,
                                         "login financialstatus failed, HTTP status = " + sError);
            }

            m_vPBAccounts = vPBAccounts;

            // The map is stored before conversion, since _CreateAccts reads values from
            // m_vPBAccounts.
            vAccts = _CreateAccts(m_vPBAccounts);
            return ScraperResult.Success;
        }



        /// <summary>
        ///   Used to download the current balances for an account.
        /// </summary>
        public override ScraperResult OnDownloadBalances(out SepaBalance[] vaBalances,
                                                         SepaAccount aAcct)
        {
            // Send balance request.

            vaBalances = null;
            // A null account throws rather than returning a failure result.
            if (aAcct == null)
                throw new ArgumentNullException();

            // Accounts are looked up by IBAN, or by OtherId for cards. The alternate key rewrites
            // a masked card number into the form _CreditCardIDStripper produces.
            var sLookupKey = aAcct.IBAN.IBAN ?? aAcct.OtherId;
            var sAlternateLookupKey = _CreditCardIDStripper(aAcct.OtherId);
            // lookup account in available accounts
            if (!string.IsNullOrEmpty(sLookupKey))
                if (m_vPBAccounts.ContainsKey(sLookupKey) || (sAlternateLookupKey != null && m_vPBAccounts.ContainsKey(sAlternateLookupKey)))
                {
                    // The alternate key is used only when the primary key is not in the map.
                    if (!m_vPBAccounts.ContainsKey(sLookupKey))
                        sLookupKey = sAlternateLookupKey;

                    // The MinValue marker means the API sent no amount, so no balance can be
                    // reported.
                    if (m_vPBAccounts[sLookupKey].sAmount == decimal.MinValue)
                    {
                        return new ScraperResult(ScraperResultCode.ScraperFailure,
                                                 Txt.Format("ScraperSessionPostbank_BalanceNotAvailable", sLookupKey),
                                                 null);
                    }
                    // The amount from the account fetch is reported as an interim available
                    // balance dated today.
                    SepaBalance aBalance = new SepaBalance(m_vPBAccounts[sLookupKey].sAmount, m_vPBAccounts[sLookupKey].sCurrency, 
                                                           DateTime.Today, SepaBalanceType.InterimAvailable);

                    vaBalances = new[] { aBalance };
                    return ScraperResult.Success;
                }

            // Reached both when the key is empty and when neither key is in the map.
            return new ScraperResult(ScraperResultCode.ScraperFailure,
                                     Txt.Get("ScraperSessionPostbank_AccountNumberNotFound") + " " + sLookupKey,
                                     "OnDownloadBalances acct number not found: " + sLookupKey);
        }



        /// <summary>
        ///   Used to download a statement.
        /// </summary>
        public override ScraperResult OnDownloadStatement(out SepaStatement aStmt,
                                                          SepaAccount aAcct,
                                                          DateTime tFromDate)
        {
            // Placeholder result, replaced by the download result below.
            var aResult = new ScraperResult(ScraperResultCode.Failure, null, null);
            aStmt = null;

            // Check arguments.

            if (aAcct == null)
                throw new ArgumentNullException();

            // Same two-key lookup as OnDownloadBalances, to match masked card numbers.
            var sAcctNo = aAcct.IBAN.IBAN ?? aAcct.OtherId;
            var sAlternativeAcctNo = _CreditCardIDStripper(aAcct.OtherId);
            // make sure the account is in m_vPBAccounts
            if (string.IsNullOrEmpty(sAcctNo) 
                                                     || (!m_vPBAccounts.ContainsKey(sAcctNo)
                                                         && (sAlternativeAcctNo == null || !m_vPBAccounts.ContainsKey(sAlternativeAcctNo))))
            {
                // Fails when there is no key or neither key is in the map.
                return new ScraperResult(ScraperResultCode.ScraperFailure,
                                         Txt.Get("ScraperSessionPostbank_AccountNotFound"),
                                         "OnDownloadStatement: Account not found:" + aAcct.Name);
            }

            // the statement can be from a postbank credit card
            if (!m_vPBAccounts.ContainsKey(sAcctNo))
                sAcctNo = sAlternativeAcctNo;
            
            // Set starting date.
            var tFromStmtDate = DateTime.Today.AddDays(-MaxStatementDays);

            // The start is clamped to at most MaxStatementDays back. Example: with a limit of 90
            // days and a request for a year back, the download starts 90 days before today; a
            // later tFromDate is kept as given.
            if (tFromDate > tFromStmtDate)
                tFromStmtDate = tFromDate;

            // Product type kreditkarte, matched case-insensitively, selects the invoice-based card
            // download; all others page through the account transactions.
            if (string.Compare(m_vPBAccounts[sAcctNo].sProductType, "kreditkarte", true) == 0)
                aResult = _DownloadCreditCardTransactions(sAcctNo, tFromStmtDate, out aStmt);
            else aResult = _DownloadTransactions(sAcctNo, tFromStmtDate, out aStmt);

            // A statement may exist even when the result failed, as the card download can return
            // after reading its first page.
            if (aStmt != null)
            {
                aStmt.Account = aAcct;
                SepaBalance[] vaBalances; 
                // The balance result replaces a successful statement result, so a missing balance
                // turns the whole download into a failure even when transactions were read.
                ScraperResult aBalanceResult = OnDownloadBalances(out vaBalances, aAcct);

                // Only the first balance of the returned array is added to the statement.
                if (aBalanceResult.IsSuccess)
                    aStmt.Balances.Add(vaBalances[0]);
                if (aResult.IsSuccess)
                    aResult = aBalanceResult;
            }
            // Failures from the transaction download are returned as they are, even when the
            // balance lookup succeeded.
            return aResult;
        }



        /// <summary>
        ///   Used to log off the user from the website.
        /// </summary>
        public override void OnLogout()
        {
            // The API logout link is used only when the login response supplied one.
            if (!string.IsNullOrEmpty(m_sLogoutUrl))
            {
                HttpRequest logoutRequest = _ApiGetRequest(m_sLogoutUrl);
                HttpSendRequest(logoutRequest);
            }

            // The public logout page is requested every time, even when the API logout was not
            // sent.
            HttpGet(LOGOUT_URL);
        }

        #endregion ScraperSessionPostbank



        #region •   LOGIN PAGE methods

        /////////////////////////////////////////////////////////////////////////////
        ///
        /// Login Page
        ///
        //
        private HttpRequest _SendJSONPost(string sUrl, byte[] vbPostData, string sMethod = "POST")
        {
            // Sends the request right away and returns it so the caller can read status and body;
            // sMethod lets the same helper send PUT.
            HttpRequest req = CreateRequest(sUrl, sMethod);
            req.SetPostData(vbPostData, "application/json; charset=utf-8");
            req.SetRequestHeader("Accept", "application/hal+json");
            req.SetRequestHeader("api-key", API_KEY);
            req.SetRequestHeader("device-signature", API_KEY);
            HttpSendRequest(req);
            return req;
        }

        /// <summary>
        /// Expects non-null bytes, since Encoding.GetString throws on null, and throws on text that
        /// is not JSON.
        /// </summary>
        private JsonObject _ByteToJson(byte[] vbResponse)
        {
            return JsonObject.Parse(Encoding.UTF8.GetString(vbResponse));
        }

        /// <summary>
        /// Fetches the financial status and builds a map keyed by IBAN or account number. Returns
        /// false with the HTTP status text when there is no body, with a fixed text when
        /// businesspartners is missing or empty, and with the status text when no account
        /// qualifies.
        /// </summary>
        private bool _GetPBAccounts(out IDictionary<string, PBAccount> vPBAccount,
                                    out string sErrorMessage)
        {
            vPBAccount = new Dictionary<string, PBAccount>();
            sErrorMessage = null;

            const string sAcctsUrl = API_URL + "accountservice/external/financialstatus";

            HttpRequest aAcctStsReq = _ApiGetRequest(sAcctsUrl);
            HttpSendRequest(aAcctStsReq);

            var vbBalanceResponse = aAcctStsReq.ResponseData;
            // Set before the body check, so the status is the default error text for every later
            // failure.
            sErrorMessage = (aAcctStsReq.HttpStatus).ToString();
            if (vbBalanceResponse == null)
            {
                return false;
            }

            // Parsed without a try block; a body that is not JSON throws.
            var jsAccountsResponse = JsonObject.Parse(Encoding.UTF8.GetString(vbBalanceResponse));
        
            // Each business partner holds its own accounts array, and all of them go into one map.
            var vBusinessPartners = jsAccountsResponse["businesspartners"] as JsonArray;

            if (vBusinessPartners != null && vBusinessPartners.Count > 0)
            {
                foreach (JsonObject vBusinessPartner in vBusinessPartners)
                {
                    var jsAccts = vBusinessPartner["accounts"] as JsonArray;

                    foreach (JsonObject jsAcct in jsAccts)
                    {
                        // IBAN is preferred, the account number (for example a card) is the
                        // fallback; an entry with neither is skipped.
                        string sAccountIban = jsAcct.GetIfNotEmpty("iban") ?? jsAcct.GetIfNotEmpty("accountNumber");
                        if (string.IsNullOrEmpty(sAccountIban))
                            continue;

                        PBAccount aPBAccount;
                        aPBAccount.sAccountID = sAccountIban;
                        string sAmount = (string)jsAcct["amount"];
                        // An amount given as the text null is treated as missing and stored as the
                        // MinValue marker.
                        if (!string.IsNullOrWhiteSpace(sAmount) && !string.Equals(sAmount, "null", StringComparison.InvariantCultureIgnoreCase))
                        {
                            aPBAccount.sAmount = ScraperUtil.ParseValue(sAmount, true);
                        }
                        else
                        {
                            aPBAccount.sAmount = decimal.MinValue;
                        }

                        aPBAccount.sCurrency = (string)jsAcct["currency"];
                        aPBAccount.sProductType = (string)jsAcct["productType"];
                        // The transactions link is read by path, so the download methods need no
                        // second account lookup.
                        aPBAccount.sLinkTransactions = (string)jsAcct["_links.transactions.href"];
                        aPBAccount.sOwner = (string) jsAcct["accountHolder"];
                        aPBAccount.sProductDescription = (string) jsAcct["productDescription"];

                        // A key appearing twice, even under different partners, throws
                        // ArgumentException.
                        vPBAccount.Add(sAccountIban, aPBAccount);
                    }
                }
            }
            else
            {
                sErrorMessage = "JSON businesspartners";
                return false;
            }


            // No usable account is a failure; sErrorMessage then still holds the HTTP status.
            if (vPBAccount.Count < 1)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Turns the map into SepaAccount objects, skipping excluded product types and IDs that are
        /// neither IBAN nor 16-digit card numbers. Values are read from m_vPBAccounts, so the
        /// passed map's keys must be present there.
        /// </summary>
        private SepaAccount[] _CreateAccts(IDictionary<string, PBAccount> vPBAccounts)
        {
            List<SepaAccount> vSepaAccounts = new List<SepaAccount>();

            foreach (string sAcctNo in vPBAccounts.Keys)
            {
                PBAccount aPBAccount = m_vPBAccounts[sAcctNo];
                // Excluded products stay in the map but are never reported, so later lookups for
                // them cannot come from the caller.
                if (_IsProductTypeExcluded(aPBAccount.sProductType))
                {
                    continue;
                }

                SepaAccount aAcct = new SepaAccount();
                // An ID that is not a valid IBAN gives a null IBAN, which sends it to the card
                // check.
                aAcct.IBAN = SepaIBAN.TryCapture(aPBAccount.sAccountID);
                    
                // A 16-digit ID becomes a card account with the ID in OtherId; anything else is
                // dropped.
                if (aAcct.IBAN.IsNull)
                {
                    // check if it is a postbank credit card
                    if (_IsPostBankCreditCardNo(aPBAccount.sAccountID))
                    {
                        aAcct.OtherId = aPBAccount.sAccountID;
                        aAcct.TypeCode = "CRDC";
                    }
                    else
                        // if it is neither we skip it
                        continue;
                }
                else
                {
                    // A valid IBAN is reported as a current account.
                    aAcct.TypeCode = "CACC";
                }

                aAcct.Currency = aPBAccount.sCurrency;
                // Name and owner are trimmed to 70 characters.
                aAcct.Name = SepaUtil.Trim(aPBAccount.sProductDescription, 70);
                aAcct.Owner.Name = SepaUtil.Trim(aPBAccount.sOwner, 70);
                
                vSepaAccounts.Add(aAcct);
            }

            return vSepaAccounts.ToArray();
        }

        /// <summary>
        /// Case-insensitive match against each excluded type; a null product type matches none.
        /// </summary>
        private bool _IsProductTypeExcluded(string sProductType)
        {
            foreach (var sExcludedTypes in g_vProductExcludeList)                          
                if (string.Compare(sProductType, sExcludedTypes, true)==0)
                {
                    return true;
                }
            return false;
        }

        /// <summary>
        /// Checks a card number after ScraperUtil.Squeeze: it must be exactly 16 characters and all
        /// numeric.
        /// </summary>
        private bool _IsPostBankCreditCardNo(string sCreditCardNo)
        {
            if (string.IsNullOrEmpty(sCreditCardNo))
                return false;

            sCreditCardNo = ScraperUtil.Squeeze(sCreditCardNo);
            if (sCreditCardNo.Length != 16 || !SepaUtil.IsNumeric(sCreditCardNo))
                return false;

            // accepts any 16 digit number.
            return true;
        }

        /// <summary>
        /// Downloads one account's transactions page by page: the first page becomes the statement,
        /// and later pages, reached through _links.next.href, are merged into it. A page without
        /// body ends the download with a failure.
        /// </summary>
        private ScraperResult _DownloadTransactions(string sAcctNo, DateTime tFromDate, out SepaStatement aStmt)
        {
            ScraperResult aResult = ScraperResult.Success;

            aStmt = null;
            // The stored link is followed by "?" and the date filter, giving both ends in
            // yyyy-MM-dd with today as the upper bound.
            string sNextBatchUrl = m_vPBAccounts[sAcctNo].sLinkTransactions + "?";

            var vParams = new UrlQueryParams
            {
                {"bookingDateFilterFrom", tFromDate.ToString("yyyy-MM-dd")},
                {"bookingDateFilterTo", DateTime.Today.ToString("yyyy-MM-dd")}
            };

             sNextBatchUrl +=  vParams.ToString();
        
            // The loop ends when a page has no next link.
            while(!string.IsNullOrEmpty(sNextBatchUrl))
            {
                HttpRequest aTransactionRequest = _ApiGetRequest(sNextBatchUrl);
                HttpSendRequest(aTransactionRequest);

                var vbResponse = aTransactionRequest.ResponseData;
                var sError = (aTransactionRequest.HttpStatus).ToString();
                // Returns at once; pages read before are dropped, as aStmt is not returned with
                // the failure.
                if (vbResponse == null)
                {
                    return new ScraperResult(ScraperResultCode.ScraperFailure,
                                             Txt.Get("ScraperSessionPostbank_ErrorImport") + sError,
                                             "_DownloadTransactions failed, HTTP status = " + sError);
                }

                var sResponse = Encoding.UTF8.GetString(vbResponse);

                var jsTransactionsResponse = new JsonObject();


                // The empty object created just above is replaced by the parsed page.
                jsTransactionsResponse = JsonObject.Parse(sResponse);


                SepaStatement aSepaStmt;

                // Each page gets its own statement; pages after the first are only a source of
                // entries.
                _ReadJsonValues(out aSepaStmt, jsTransactionsResponse);


                // The first page's statement is kept as the result so its entries are not copied.
                if (aStmt == null)
                {
                    aStmt = aSepaStmt;
                }
                else
                {
                    _InsertAllEntries(aStmt, aSepaStmt.Entries);
                }


                // GetIfNotEmpty gives null when there is no next link, which ends the loop.
                sNextBatchUrl = jsTransactionsResponse.GetIfNotEmpty("_links.next.href");
            }

            return aResult;
        }

        /// <summary>
        /// Converts one transactions page into a new statement. A page without
        /// _embedded.transactionDTOList gives an empty statement, and entries without an amount are
        /// skipped.
        /// </summary>
        private void _ReadJsonValues(out SepaStatement aStmt, JsonObject jsTransactions)
        {
            if (jsTransactions == null)
                throw new ArgumentNullException();

            aStmt = new SepaStatement("Rpt");

            var a = jsTransactions["_embedded.transactionDTOList"] as JsonArray;
            if (a == null)
            {
                return;
            }

            foreach (JsonObject t in a)
            {
                // An entry without an amount is skipped without any error.
                string sAmount = t.GetIfNotEmpty("amount");

                if (string.IsNullOrEmpty(sAmount))
                {
                    continue;
                }

                decimal nAmount = ScraperUtil.ParseValue(sAmount, true);
                string sBookingDate = t.GetIfNotEmpty("bookingDate");
                string sValutaDate = t.GetIfNotEmpty("valutaDate");
                // Both dates are parsed in day-month-year order.
                DateTime tBookingDate = ScraperUtil.ParseDate(sBookingDate, "DMY");
                DateTime tValutaDate = ScraperUtil.ParseDate(sValutaDate, "DMY");

                // Purpose lines are trimmed to 140 characters each, blank lines dropped, and the
                // rest joined with newlines into the remittance text.
                var jsMessage = t["purpose"] as JsonArray;
                List<string> vMessageLines = new List<string>();

                if (jsMessage != null)
                {
                    foreach (JsonValue v in jsMessage)
                    {
                        if (v != null)
                        {
                            string sLine = ScraperUtil.Trim(v.ValueAsString, 140);
                            if (!string.IsNullOrWhiteSpace(sLine))
                                vMessageLines.Add(sLine);
                        }
                    }
                }

                // Read untrimmed here and cut to 500 characters when set on the entry.
                var sAdditionalEntryInformation = ScraperUtil.Trim((string)t["transactionType"], int.MaxValue); 

                // Counterparty name limited to 70 characters.
                var sCounterAccountHolder = ScraperUtil.NullTrim((string)t["reference.accountHolder"], 70);
                var sBIC = t.GetIfNotEmpty("reference.bic");
                // Stays NullBIC when the reference has no BIC.
                SepaBIC aBIC = SepaBIC.NullBIC;
                if (!string.IsNullOrEmpty(sBIC))
                    aBIC = new SepaBIC(sBIC);

                var sIBAN = t.GetIfNotEmpty("reference.iban");
                var sOtherId = t.GetIfNotEmpty("reference.accountNumber");
                
                // Create statement entry and do some due diligence on the data we parsed from the json
                // These have been played with since SEPA processing gets very upset with bad data
                // and will fail otherwise.
                var aTransactionDetails =  new SepaTransactionDetails();
                SepaStatementEntry aEntry = SepaStatementEntry.CreateEntry(aTransactionDetails);
                aEntry.BookingDate = tBookingDate;
                aEntry.ValueDate = tValutaDate;
                aTransactionDetails.TransactionDateTime = tBookingDate;
                aEntry.AdditionalEntryInformation = ScraperUtil.Trim(sAdditionalEntryInformation, 500);
                aEntry.Amount.SetValue(nAmount);
                aEntry.Amount.Currency = (string)t["currency"];
                // The sign decides the side: a negative amount is money out, so the counterparty
                // is the creditor; zero or positive makes it the debtor. IBAN is used when
                // present, otherwise the account number goes into OtherId.
                if (nAmount < 0)
                {
                    aTransactionDetails.Creditor.Name = sCounterAccountHolder;
                    aTransactionDetails.CreditorAgent.BIC = aBIC;
                    if (string.IsNullOrEmpty(sIBAN))
                        aTransactionDetails.CreditorAccount.OtherId = sOtherId;
                    else
                        aTransactionDetails.CreditorAccount.IBAN = new SepaIBAN(sIBAN);
                }
                else
                {
                    aTransactionDetails.Debtor.Name = sCounterAccountHolder;
                    aTransactionDetails.DebtorAgent.BIC = aBIC;
                    if (string.IsNullOrEmpty(sIBAN))
                        aTransactionDetails.DebtorAccount.OtherId = sOtherId;
                    else
                        aTransactionDetails.DebtorAccount.IBAN = new SepaIBAN(sIBAN);
                }

                // Null rather than an empty string when no purpose line is left.
                aTransactionDetails.RemittanceInformation = vMessageLines.Count > 0
                    ? string.Join(Environment.NewLine, vMessageLines.ToArray())
                    : null;


                // Each entry goes into the page's own statement; merging across pages happens in
                // _InsertAllEntries.
                aStmt.Entries.InsertEntry(aEntry, true);
            }
        }



        /// <summary>
        /// Downloads card transactions in two parts: the card's own transactions link, then every
        /// invoice from the invoice-date list down to the first one older than tFromDate. All
        /// entries are merged into the first statement.
        /// </summary>
        private ScraperResult _DownloadCreditCardTransactions(string sAcctNo, DateTime tFromDate, out SepaStatement aStmt)
        {
            ScraperResult aResult = ScraperResult.Success;

            aStmt = null;

            // The card's transactions link is used without date filters.
            string sStatementUrl = m_vPBAccounts[sAcctNo].sLinkTransactions;


            HttpRequest aTransactionRequest = _ApiGetRequest(sStatementUrl);

            HttpSendRequest(aTransactionRequest);

            var vbResponse = aTransactionRequest.ResponseData;
            var sError = (aTransactionRequest.HttpStatus).ToString();
            if (vbResponse == null)
            {
                return new ScraperResult(ScraperResultCode.ScraperFailure,
                                         Txt.Get("ScraperSessionPostbank_ErrorImport") + sError,
                                         "_DownloadCreditCardTransactions failed, HTTP status = " + sError);
            }

            // Decoded with the session's ContentEncoding, while the later responses here are
            // decoded as UTF-8.
            var sResponse = base.ContentEncoding.GetString( vbResponse);

            // tails on the statement
            var jsTransactionsResponse = new JsonObject();

            jsTransactionsResponse = JsonObject.Parse(sResponse);
            SepaStatement aSepaStmt;
            _ReadCreditCardJsonValues(out aSepaStmt, jsTransactionsResponse);
            // The statement is set before the invoice requests, so later failures return it
            // together with the failure result.
            aStmt = aSepaStmt;

            // the whole statement
            sStatementUrl = sStatementUrl.Replace("transactions", "invoicedates");
            
            aTransactionRequest = _ApiGetRequest(sStatementUrl);

            HttpSendRequest(aTransactionRequest);

            vbResponse = aTransactionRequest.ResponseData;
            sError = (aTransactionRequest.HttpStatus).ToString();
            if (vbResponse == null)
            {
                return new ScraperResult(ScraperResultCode.ScraperFailure,
                                         Txt.Get("ScraperSessionPostbank_ErrorImport") + sError,
                                         "_DownloadCreditCardTransactions failed to get invoicedates from " + sStatementUrl);
            }

            sResponse = Encoding.UTF8.GetString(vbResponse);

            // invoice dates
            jsTransactionsResponse = new JsonObject();

            jsTransactionsResponse = JsonObject.Parse(sResponse);

            // Without the invoice list the download fails, and the response body is added to the
            // debug text.
            var a = jsTransactionsResponse["_embedded.invoiceDateDTOList"] as JsonArray;
            if (a == null)
                return new ScraperResult(ScraperResultCode.ScraperFailure,
                                         Txt.Get("ScraperSessionPostbank_ErrorImport") + sError,
                                         "_DownloadCreditCardTransactions failed to get invoiceDateDTOList" + "\n" + sResponse);

            foreach (JsonObject t in a)
            {
                // Stops at the first invoice dated before tFromDate; invoices after it in the list
                // are not read.
                DateTime tInvoiceDate = ScraperUtil.ParseDate(t.GetIfNotEmpty("invoiceDate"), "DMY");
                if (tFromDate > tInvoiceDate)
                    break;

                // Each invoice carries its own transactions link; a missing link fails the whole
                // download.
                sStatementUrl = t.GetIfNotEmpty("_links.transactions.href");
                if(string.IsNullOrEmpty(sStatementUrl))
                    return new ScraperResult(ScraperResultCode.ScraperFailure,
                                             Txt.Get("ScraperSessionPostbank_ErrorImport"),
                                             "_DownloadCreditCardTransactions failed to get link to transactions" + "\n" + sResponse);

                aTransactionRequest = _ApiGetRequest(sStatementUrl);

                HttpSendRequest(aTransactionRequest);

                vbResponse = aTransactionRequest.ResponseData;
                sError = (aTransactionRequest.HttpStatus).ToString();
                if (vbResponse == null)
                {
                    return new ScraperResult(ScraperResultCode.ScraperFailure,
                                             Txt.Get("ScraperSessionPostbank_ErrorImport") + sError,
                                             "_DownloadCreditCardTransactions failed, HTTP status = " + sError);
                }

                sResponse = Encoding.UTF8.GetString(vbResponse);

                // the statement
                jsTransactionsResponse = new JsonObject();

                jsTransactionsResponse = JsonObject.Parse(sResponse);

                // Each invoice's transactions are read into a temporary statement and merged into
                // the result.
                _ReadCreditCardJsonValues(out aSepaStmt, jsTransactionsResponse);

                _InsertAllEntries(aStmt, aSepaStmt.Entries);
            }

            // Success once all invoices in range have been merged.
            return aResult;
        }

        /// <summary>
        /// Converts a card transactions response into a new statement. A response without
        /// _embedded.creditcardTransactionDTOList gives an empty statement, and entries without an
        /// amount are skipped.
        /// </summary>
        private void _ReadCreditCardJsonValues(out SepaStatement aStmt, JsonObject jsTransactions)
        {
            if (jsTransactions == null)
                throw new ArgumentNullException();

            aStmt = new SepaStatement("Rpt");

            var a = jsTransactions["_embedded.creditcardTransactionDTOList"] as JsonArray;
            if (a == null)
            {
                return;
            }

            foreach (JsonObject t in a)
            {
                string sAmount = t.GetIfNotEmpty("amount");
                
                if (String.IsNullOrEmpty(sAmount))
                {
                    continue;
                }
    
                decimal nAmount = ScraperUtil.ParseValue(sAmount, true);
                string sBookingDate = t.GetIfNotEmpty("bookingDate");
                string sValutaDate = t.GetIfNotEmpty("valutaDate");
                string sBillingDate = t.GetIfNotEmpty("billingDate");
                DateTime tBookingDate = ScraperUtil.ParseDate(sBookingDate, "DMY");
                DateTime tValutaDate = ScraperUtil.ParseDate(sValutaDate, "DMY");
                ScraperUtil.ParseDate(sBillingDate, "DMY");
                var sRemittanceInfo = t.GetIfNotEmpty("location");
                // Read untrimmed and cut to 500 characters when set on the entry.
                var sAdditionalEntryInformation = ScraperUtil.Trim(t.GetIfNotEmpty("transactionType"), int.MaxValue); 

                var sCounterAccountHolder = ScraperUtil.NullTrim(t.GetIfNotEmpty("name"), 70);
                ScraperUtil.Trim(t.GetIfNotEmpty("referenceInitials"), int.MaxValue);
                var sOtherId = t.GetIfNotEmpty("identifier");
                
                var aTransactionDetails = new SepaTransactionDetails();
                SepaStatementEntry aEntry = SepaStatementEntry.CreateEntry(aTransactionDetails);

                aEntry.BookingDate = tBookingDate;
                // The transaction date is the value date here, whereas the account path uses the
                // booking date.
                aTransactionDetails.TransactionDateTime = tValutaDate;

                string sTransactionCurrency = t.GetIfNotEmpty("transactionCurrency");
                string sTransactionAmount = t.GetIfNotEmpty("transactionAmount");
                // The original amount and currency are kept only when both are present, and stored
                // as a positive number: -12.50 becomes 12.50.
                if (!string.IsNullOrEmpty(sTransactionAmount) && !string.IsNullOrEmpty(sTransactionCurrency))
                {
                    var amount = ScraperUtil.ParseValue(sTransactionAmount, true);
                    if (amount > 0)
                    {
                        aTransactionDetails.InstructedAmount.Amount = amount;
                        aTransactionDetails.InstructedAmount.Currency = sTransactionCurrency;
                    }
                    else
                    {
                        aTransactionDetails.InstructedAmount.Amount = - amount;
                        aTransactionDetails.InstructedAmount.Currency = sTransactionCurrency;
                    }
                }
                
                // The exchange rate goes into a localized text, limited to 500 characters.
                string sExchangeRate = t.GetIfNotEmpty("exchangeRate");
                if (!string.IsNullOrEmpty(sExchangeRate))
                {
                    string sFormattedExchangeRate = Txt.Format("ScraperSessionPostbank_FormatExchangeRate", sExchangeRate);
                    aTransactionDetails.AdditionalTransactionInformation = ScraperUtil.Trim(sFormattedExchangeRate, 500);
                }

                aEntry.AdditionalEntryInformation = ScraperUtil.Trim(sAdditionalEntryInformation, 500);
                aEntry.Amount.SetValue(nAmount);
                aEntry.Amount.Currency = (string)t["currency"];
                // For card entries, the sign decides which side gets the identifier. Negative
                // amounts are payments out; the identifier goes to the creditor account and the
                // name to the creditor.
                if (nAmount < 0)
                {
                    aTransactionDetails.CreditorAccount.OtherId = sOtherId;
                    aTransactionDetails.Creditor.Name = sCounterAccountHolder;
                }
                else
                {
                    aTransactionDetails.DebtorAccount.OtherId = sOtherId;
                    aTransactionDetails.Debtor.Name = sCounterAccountHolder;
                }
                // The location field becomes the remittance text, limited to 140 characters.
                aTransactionDetails.RemittanceInformation = ScraperUtil.Trim(sRemittanceInfo, 140);

                aStmt.Entries.InsertEntry(aEntry, true);
            }
        }

        /// <summary>
        /// Formats a date as yyyy-MM-dd and maps DateTime.MinValue to an empty string.
        /// </summary>
        private static string _FormatDate(DateTime tDate)
        {
            if (tDate == DateTime.MinValue) return "";
            return tDate.ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// Builds a GET with the API headers but does not send it; the caller must call
        /// HttpSendRequest.
        /// </summary>
        private HttpRequest _ApiGetRequest(string sURL)
        {
            HttpRequest aRequest = CreateRequest(sURL, "GET");

            aRequest.SetRequestHeader("Accept", "application/hal+json");
            aRequest.SetRequestHeader("api-key", API_KEY);
            aRequest.SetRequestHeader("device-signature", API_KEY);
            return aRequest;
        }

        /// <summary>
        /// Copies every entry of the second collection into the target statement with the same
        /// InsertEntry call used when reading.
        /// </summary>
        private static void _InsertAllEntries(SepaStatement aStmt, SepaStatementEntries aStmtEntries)
        {
            foreach (SepaStatementEntry aEntry in aStmtEntries)
            {
                aStmt.Entries.InsertEntry(aEntry, true);
            }
        }
 
        /// <summary>
        /// Rebuilds a masked card number into a lookup key: it keeps all but the last three
        /// characters and pads back to the original length with zeros. Example: "1234567890123..."
        /// becomes "1234567890123000". Null or fewer than five characters gives null.
        /// </summary>
        private static string _CreditCardIDStripper(string sPostBankCreditCard)
        {
            // the the credit card number has the last 3 to 5 digits replaced with dots, aka fill chatacters
            if (sPostBankCreditCard == null || sPostBankCreditCard.Length < 5)
                return null;

            var iLength = sPostBankCreditCard.Length;

            return sPostBankCreditCard.Substring(0, iLength - 3).PadRight(iLength, '0');
        }

        #endregion LOGIN PAGE methods
        
    }
}
