/*
 * Logs in to a card-banking API through Amazon Cognito and downloads accounts, balances,
 * statements and postbox documents. OnLogin first tries the access token saved on the contact,
 * then a refresh token, and otherwise runs SRP: an InitiateAuth call and a PASSWORD_VERIFIER
 * answer, which ends in a one-time-code challenge handed back to the caller. OnContinueLogin sends
 * the caller's code using the session and user id that OnLogin stored in fields, and saves the new
 * tokens on the contact. Both login paths end in _GetAllAccounts, which fills m_vAccounts. The
 * balance, statement and card lookups read that list, so they need a successful login in the same
 * instance first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Galvira.Sepa;
using Galvira.Json;
using Galvira.Interweb;
using Amazon.Extensions.CognitoAuthentication.Util;
using Galvira.Crypto;

namespace Galvira.Scraper
{
    //=============================================================
    /// <summary>
    /// The website uses the SRP protocol for authenication
    /// </summary>
    public class ScraperSessionAdacSolaris : ScraperSession
    {
        /// <summary>
        /// Every Cognito call posts to this one URL. The operation is chosen only by the
        /// x-amz-target header sent with each request.
        /// </summary>
        const string          COGNITO_URL        = @"https://cognito-idp.eu-central-1.amazonaws.com/";
        /// <summary>
        /// Relative paths such as "customers/me/products" are appended directly to this base, so it
        /// must keep its trailing slash.
        /// </summary>
        const string          API_URL            = @"https://b2cbanking-api.solarisgroup.com/";
        /// <summary>
        /// Set as the Origin of requests at the start of both OnLogin and OnContinueLogin.
        /// </summary>
        const string          ORIGIN_URL         = @"https://banking.adac-kreditkarte.de";
        const string          CLIENT_ID          = @"YOUR_COGNITO_CLIENT_ID";
        const string          POOLID             = @"YOUR_USER_POOL_ID";


        /// <summary>
        /// Starts as the value saved on the contact. OnLogin replaces it with the USERNAME from the
        /// PASSWORD_VERIFIER challenge, and OnContinueLogin refuses to run while it is empty.
        /// </summary>
        private string           m_sSrpUserID;
        private string           m_sAccessToken;
        private string           m_sRefreshToken;
        /// <summary>
        /// Cognito session string from the PASSWORD_VERIFIER response. It is set only when OnLogin
        /// ends with the code challenge, and OnContinueLogin sends it back to tie the answer to
        /// that exchange.
        /// </summary>
        private string           m_sSession;
        /// <summary>
        /// Accounts loaded by _GetAllAccounts, each with its cards. _FindAcct, _GetMaskedCardNumber
        /// and the statement code read from it. Each _GetAllAccounts call appends to the list and
        /// does not replace it.
        /// </summary>
        List<ADACAccount>        m_vAccounts         = new List<ADACAccount>();

        public ScraperSessionAdacSolaris()
        {
            // OnDownloadStatement clamps its start date to today minus this many days. 730 days is
            // about two years.
            this.MaxStatementDays = 730;
        }

        //=========================================================================
        /// <summary>
        /// You need to first call the SRP Authentication to get a session token.
        /// later you need to call it again with the session token to get MFA SMS.Only after this is successful,
        /// you'll get bearer tokens.
        /// </summary>
        public override ScraperResult OnLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
        {
            // The cast requires the contact to be a ScraperContactAdacSolaris. Tokens, their
            // expiry and the SRP user id persist there between sessions.
            ScraperContactAdacSolaris aContact = (ScraperContactAdacSolaris) this.Contact;
            vAccts = null;

            //Login credentials...
            string sUserID = (string)jsCredential[CREDENTIAL_USERID];
            string sPassword = (string)jsCredential[CREDENTIAL_PASSWORD];

            // Without both values no request is made and a plain Failure is returned.
            if (string.IsNullOrEmpty(sUserID) || string.IsNullOrEmpty(sPassword))
            {
                return ScraperResult.Failure;
            }
            
            this.ContentEncoding = System.Text.Encoding.UTF8;
            // With HTTP errors not thrown, Cognito error replies arrive as body text. The code
            // below reads them as JSON through the __type and message fields.
            this.ThrowOnHttpError = false;

            this.Origin = ORIGIN_URL;

            // If we have an existing Refresh Token for this user and the token hasn't expired yet, we use that to login
            // If the refresh token is invalid or expired, then do a full login.

            m_sAccessToken = aContact.AccessToken;
            DateTime dtAccessTokenExpiry = aContact.AccessTokenExpires;
            m_sRefreshToken = aContact.RefreshToken;
            m_sSrpUserID = aContact.SrpUserId;

            // A token that expires within the next 30 seconds counts as expired, so a token about
            // to lapse is not used for the probe.
            if (!string.IsNullOrEmpty(m_sAccessToken) && dtAccessTokenExpiry > DateTime.Now.AddSeconds(30))
            {
                this.SetBearerAuthentication(m_sAccessToken);

                // Probe call. If the token is rejected, the reply has no "data" array and the flow
                // falls through to the refresh path. _GetAllAccounts fetches the same endpoint
                // again.
                JsonObject jsTest = JsonObject.Parse(this.HttpGet(API_URL + "customers/me/products"));

                //Do we get the list of accounts with the access token?
                if (jsTest["data"] is JsonArray)
                {
                    return this._GetAllAccounts(out vAccts);
                }
            }

            // Refresh path. It runs when a refresh token is stored, including after a failed
            // probe. On success the new tokens and expiry are written back to the contact before
            // the accounts are loaded.
            if (m_sRefreshToken != null)
            {
                if (this._RequestToken(m_sRefreshToken, sUserID, m_sSrpUserID, sUserID, out string sRefreshToken, out string sBearerToken, out DateTime dtExpires))
                {
                    m_sAccessToken = sBearerToken;
                    m_sRefreshToken = sRefreshToken;
                    aContact.RefreshToken = sRefreshToken;
                    aContact.AccessToken = sBearerToken;
                    aContact.SrpUserId = m_sSrpUserID;
                    aContact.AccessTokenExpires = dtExpires;

                    this.SetBearerAuthentication(m_sAccessToken);

                    return this._GetAllAccounts(out vAccts);
                }
            }

            // CreateAaTuple produces the client's SRP ephemeral pair. Item1 is the public value A,
            // sent as hex, and the whole tuple is needed again later by AuthenticateUser.
            var aAuthResultTuple = AuthenticationHelper.CreateAaTuple();
            string sBigAStr = aAuthResultTuple.Item1.ToString("X");

            var tRequestJson = new JsonObject();
            // CUSTOM_AUTH with CHALLENGE_NAME SRP_A starts SRP inside the custom auth flow. The
            // only reply that lets login continue is a PASSWORD_VERIFIER challenge.
            tRequestJson["AuthFlow"] = @"CUSTOM_AUTH";
            tRequestJson["ClientId"] = CLIENT_ID;

            var tSubJson = new JsonObject();
            tSubJson["USERNAME"] = sUserID;
            tSubJson["SRP_A"] = sBigAStr;
            tSubJson["CHALLENGE_NAME"] = "SRP_A";

            tRequestJson["AuthParameters"] = tSubJson;

            // Selects the InitiateAuth operation on the shared Cognito URL.
            HttpHeader[] vCustomHeaders = new HttpHeader[]
            {
                new HttpHeader("x-amz-target", "AWSCognitoIdentityProviderService.InitiateAuth")
            };

            string sJson = this.HttpPost(COGNITO_URL, "application/x-amz-json-1.1", tRequestJson.ToString(), "utf-8", vCustomHeaders);

            // Any body that does not begin with "{" cannot be a Cognito JSON reply. It is returned
            // as a LoginFailure, with the raw body attached for diagnosis.
            if (!sJson.StartsWith("{"))
            {
                return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get(TID.ScraperSessionAdacSolaris_ErrorLogin), "CUSTOM_AUTH response:" + sJson);
            }

            JsonObject jsResult = JsonObject.Parse(sJson);

            string sType = jsResult.GetIfNotEmpty("__type");
            string sMessage = jsResult.GetIfNotEmpty("message");

            // An unknown user or a rejected request arrives as NotAuthorizedException and is
            // mapped to WrongCredentials. The server's message, when present, goes on a new line
            // after the localized text.
            if (string.Equals(sType, "NotAuthorizedException", StringComparison.InvariantCulture))
            {
                string sLoginErrorMessage = Txt.Get(TID.ScraperSessionAdacSolaris_ErrorLogin);
                if (!string.IsNullOrEmpty(sMessage))
                {
                    sLoginErrorMessage += "\r\n" + sMessage;
                }

                return new ScraperResult(ScraperResultCode.WrongCredentials, sLoginErrorMessage, sJson);
            }

            // Dotted paths reach into the nested ChallengeParameters object. These values feed the
            // SRP proof and the next request.
            string sChallengeName = jsResult.GetIfNotEmpty("ChallengeName");
            string sSALT = jsResult.GetIfNotEmpty("ChallengeParameters.SALT");
            string sSecretBlock = jsResult.GetIfNotEmpty("ChallengeParameters.SECRET_BLOCK");
            string sServerBigB = jsResult.GetIfNotEmpty("ChallengeParameters.SRP_B");
            string sUserNameParam = jsResult.GetIfNotEmpty("ChallengeParameters.USERNAME");
            string sUserIdForSrp = jsResult.GetIfNotEmpty("ChallengeParameters.USER_ID_FOR_SRP");
            string sSession = jsResult.GetIfNotEmpty("Session");

            string sError = jsResult.GetIfNotEmpty("error");

            // An OAuth-style invalid_grant error counts as wrong credentials. Any other "error"
            // value becomes a LoginFailure carrying error_description.
            if (sError == "invalid_grant")
            {
                return new ScraperResult(ScraperResultCode.WrongCredentials, Txt.Get(TID.ScraperSessionAdacSolaris_ErrorLogin), sJson);
            }

            if (!string.IsNullOrEmpty(sError))
            {
                return new ScraperResult(ScraperResultCode.LoginFailure, jsResult.GetIfNotEmpty("error_description"), sJson);
            }

            // Only a PASSWORD_VERIFIER challenge, compared case-insensitively, can continue. A
            // missing or different challenge is reported as an invalid response.
            if (!string.Equals(sChallengeName, "PASSWORD_VERIFIER", StringComparison.InvariantCultureIgnoreCase))
            {
                return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get(TID.ScraperSessionAdacSolaris_ErrorInvalidJsonResponse), sJson);
            }

            // The time is in UTC and formatted with invariant culture, so day and month names are
            // English. The "d" specifier leaves the day unpadded, so the 5th renders as "5". The
            // same string must be both signed and sent as TIMESTAMP.
            DateTime now = DateTime.UtcNow;
            //Thu Jan 30 12:50:26 UTC 2020
            string sTimestamp = now.ToString("ddd MMM d HH:mm:ss \"UTC\" yyyy", CultureInfo.InvariantCulture);

            // Builds the password claim from the SRP exchange: the salt, the server value B, the
            // secret block, the pool id, the client tuple and the timestamp. It uses
            // USER_ID_FOR_SRP from the challenge, not the id the user typed.
            byte[] claimSignature = AuthenticationHelper.AuthenticateUser(
                sUserIdForSrp,
                sPassword,
                POOLID,
                aAuthResultTuple,
                sSALT,
                sServerBigB,
                sSecretBlock,
                sTimestamp);

            string sClaimSignatureString = Convert.ToBase64String(claimSignature);

            tRequestJson = new JsonObject();
            tRequestJson["ChallengeName"] = "PASSWORD_VERIFIER";

            tSubJson = new JsonObject();
            // USERNAME comes from the challenge parameters, and that same value becomes
            // m_sSrpUserID further down.
            tSubJson["USERNAME"] = sUserNameParam;
            tSubJson["PASSWORD_CLAIM_SECRET_BLOCK"] = sSecretBlock;
            tSubJson["TIMESTAMP"] = sTimestamp;
            tSubJson["PASSWORD_CLAIM_SIGNATURE"] = sClaimSignatureString;

            tRequestJson["ChallengeResponses"] = tSubJson;
            // The Session from the InitiateAuth reply links this answer to that challenge.
            tRequestJson["Session"] = sSession;
            tRequestJson["ClientId"] = CLIENT_ID;

            vCustomHeaders = new HttpHeader[]
            {
                new HttpHeader("x-amz-target", "AWSCognitoIdentityProviderService.RespondToAuthChallenge")
            };

            // Same URL with the RespondToAuthChallenge target. A wrong password is reported by
            // this call.
            sJson = this.HttpPost(COGNITO_URL, "application/x-amz-json-1.1", tRequestJson.ToString(), "utf-8", vCustomHeaders);

            if (!sJson.StartsWith("{"))
            {
                return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get(TID.ScraperSessionAdacSolaris_ErrorLogin), "PASSWORD_VERIFIER response:" + sJson);
            }

            JsonObject jsResult2 = JsonObject.Parse(sJson);

            sType = jsResult2.GetIfNotEmpty("__type");
            sMessage = jsResult2.GetIfNotEmpty("message");

            // Case-sensitive match here, unlike the case-insensitive checks in OnContinueLogin and
            // _RequestToken.
            if (string.Equals(sType, "NotAuthorizedException", StringComparison.InvariantCulture))
            {
                string sLoginErrorMessage = Txt.Get(TID.ScraperSessionAdacSolaris_ErrorLogin);
                if (!string.IsNullOrEmpty(sMessage))
                {
                    sLoginErrorMessage += "\r\n" + sMessage;
                }

                return new ScraperResult(ScraperResultCode.WrongCredentials, sLoginErrorMessage, sJson);
            }

            // A correct password does not return tokens yet. It yields a CUSTOM_CHALLENGE, whose
            // "challenge" parameter tells whether the code was sent by SMS.
            sChallengeName = jsResult2.GetIfNotEmpty("ChallengeName");
            string sChallengeType = jsResult2.GetIfNotEmpty("ChallengeParameters.challenge");
            string sMaskedMobileNumber = jsResult2.GetIfNotEmpty("ChallengeParameters.masked_mobile_number");
            sSession = jsResult2.GetIfNotEmpty("Session");

            if (!string.Equals(sChallengeName, "CUSTOM_CHALLENGE", StringComparison.InvariantCulture))
            {
                return new ScraperResult(ScraperResultCode.WrongCredentials, Txt.Get(TID.ScraperSessionAdacSolaris_ErrorInvalidJsonResponse), sJson);
            }

            // The generic prompt is used unless the challenge type is SMS. In that case the prompt
            // includes the masked phone number from the reply.
            string sQuestion = Txt.Get(TID.ScraperSessionAdacSolaris_GetMFAToken);
            if (string.Equals(sChallengeType, "SMS", StringComparison.InvariantCultureIgnoreCase))
            {
                sQuestion = Txt.Format(TID.ScraperSessionAdacSolaris_SMSRequest, sMaskedMobileNumber);
            }

            // These two fields carry the state that OnContinueLogin needs. They are only set once
            // the challenge has been reached.
            m_sSession = sSession;
            m_sSrpUserID = sUserNameParam;

            // Ends OnLogin with vAccts still null. The caller must collect the code and call
            // OnContinueLogin on this same instance.
            return new ScraperResult(ScraperResultChallengeType.SimpleTAN, sQuestion, null);
        }

        //=========================================================================
        /// <summary>
        /// Once we have the session token, we need to call Respond to auth challenge.
        /// This will get us the bearer tokens.
        /// </summary>
        public override ScraperResult OnContinueLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
        {
            // Fails without any request unless OnLogin in this instance reached the code
            // challenge.
            if (string.IsNullOrEmpty(m_sSession) ||
                string.IsNullOrEmpty(m_sSrpUserID))
            {
                vAccts = null;
                return ScraperResult.Failure;
            }
            
            string sChallengeResponse = ScraperUtil.Squeeze(jsCredential.GetIfNotEmpty(CREDENTIAL_CHALLENGERESPONSE));
            // An empty code is rejected locally as WrongChallengeResponse, without contacting
            // Cognito.
            if (string.IsNullOrEmpty(sChallengeResponse))
            {
                vAccts = null;
                return new ScraperResult(ScraperResultCode.WrongChallengeResponse);
            }

            this.ContentEncoding = System.Text.Encoding.UTF8;
            this.ThrowOnHttpError = false;

            this.Origin = ORIGIN_URL;

            // Sends the user's code as ANSWER to the CUSTOM_CHALLENGE, using the user id and
            // session saved by OnLogin.
            var tRequestJson = new JsonObject();
            tRequestJson["ChallengeName"] = "CUSTOM_CHALLENGE";

            var tSubJson = new JsonObject();
            tSubJson["USERNAME"] = m_sSrpUserID;
            tSubJson["ANSWER"] = sChallengeResponse;

            tRequestJson["ChallengeResponses"] = tSubJson;
            tRequestJson["Session"] = m_sSession;
            tRequestJson["ClientId"] = CLIENT_ID;

            HttpHeader[] vCustomHeaders = new HttpHeader[]
            {
                new HttpHeader("x-amz-target", "AWSCognitoIdentityProviderService.RespondToAuthChallenge")
            };

            string sJson = this.HttpPost(COGNITO_URL, "application/x-amz-json-1.1", tRequestJson.ToString(), "utf-8", vCustomHeaders);

            if (!sJson.StartsWith("{"))
            {
                vAccts = null;
                return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get(TID.ScraperSessionAdacSolaris_ErrorLogin), "OnContinueLogin CUSTOM_CHALLENGE response:" + sJson);
            }

            JsonObject jsResult = JsonObject.Parse(sJson);

            string sType = jsResult.GetIfNotEmpty("__type");
            string sMessage = jsResult.GetIfNotEmpty("message");
            
            // Here a rejection is mapped to LoginFailure rather than WrongCredentials, with the
            // server message added to both texts.
            if (string.Compare(sType, "NotAuthorizedException", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                vAccts = null;
                return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get(TID.ScraperSessionAdacSolaris_ErrorLogin) + " " + sMessage, "OnContinueLogin CUSTOM_CHALLENGE response:" + sMessage + " " + sJson);
            }

            // The IdToken, not an access token, is the bearer credential. It is stored in
            // m_sAccessToken and probed in later logins.
            string sIdToken = jsResult.GetIfNotEmpty("AuthenticationResult.IdToken");
            string sRefreshToken = jsResult.GetIfNotEmpty("AuthenticationResult.RefreshToken");
            // ExpiresIn is in seconds, so 3600 gives now plus one hour. If it is missing, the
            // value is 0, the expiry equals now, and the next OnLogin skips the saved token.
            int nExpires = jsResult.GetIfNotNaN<int>("AuthenticationResult.ExpiresIn", 0);
            DateTime dtExpires = DateTime.Now.AddSeconds(nExpires);

            // A reply without an IdToken, such as a further challenge, counts as a failed login.
            if (string.IsNullOrEmpty(sIdToken))
            {
                vAccts = null;
                return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get(TID.ScraperSessionAdacSolaris_ErrorLogin), "OnContinueLogin CUSTOM_CHALLENGE response:" + sJson);
            }

            this.SetBearerAuthentication(sIdToken);
            m_sAccessToken = sIdToken;
            m_sRefreshToken = sRefreshToken;

            // Saving these on the contact lets a later OnLogin skip SRP by probing the token or
            // refreshing it.
            ScraperContactAdacSolaris aContact = (ScraperContactAdacSolaris)this.Contact;
            aContact.RefreshToken = m_sRefreshToken;
            aContact.AccessToken = m_sAccessToken;
            aContact.SrpUserId = m_sSrpUserID;
            aContact.AccessTokenExpires = dtExpires;

            //Get all the accounts available on the login...
            return this._GetAllAccounts(out vAccts);
        }

        /// <summary>
        /// Reads the product list to find account ids, then loads each account with its cards,
        /// credit line and owner. It appends the results to m_vAccounts and registers every card.
        /// vAccts is left null, so the outcome is carried only by the result code and the
        /// AddCardDetails calls.
        /// </summary>
        private ScraperResult _GetAllAccounts(out SepaAccount[] vAccts)
        {
            vAccts = null;

            string sJson = this.HttpGet(API_URL + "customers/me/products");

            if ( string.IsNullOrEmpty(sJson))
            {
                vAccts = null;
                return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get(TID.ScraperSessionAdacSolaris_ErrorLogin), "_GetAllAccounts response:" + sJson);
            }

            // JsonApiDocument parses the JSON:API reply, whose related records sit under
            // "included".
            JsonApiDocument adocGetProducts = new JsonApiDocument();
            adocGetProducts.ParseJson(sJson);

            JsonArray jsData = adocGetProducts["data"] as JsonArray;
            if (jsData == null)
            {
                vAccts = null;
                return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get(TID.ScraperSessionAdacSolaris_ErrorLogin), "_GetAllAccounts response:" + sJson);
            }

            List<string> vAccounts = new List<string>();

            // Only products whose related record has type "account" (case-insensitive) are kept.
            // Products of any other type are skipped.
            foreach (JsonObject jaccessdata in jsData)
            {
                string sexternalAccessId = jaccessdata.GetIfNotEmpty("relationships.account.data.id");
                string stype = jaccessdata.GetIfNotEmpty("relationships.account.data.type");

                if (string.Compare(stype, "account", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    vAccounts.Add(sexternalAccessId);
                }
            }

            // A login that has no account products is treated as a failure.
            if (vAccounts.Count == 0)
            {
                vAccts = null;
                return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get(TID.ScraperSessionAdacSolaris_ErrorLogin), "_GetAllAccounts No Accounts:" + sJson);
            }

            foreach (string saccount in vAccounts)
            {
                // The include parameter brings cards, the credit line and the owner into the same
                // reply's "included" array, so one request per account is enough.
                sJson = this.HttpGet(API_URL + string.Format("accounts/{0}?include=cards,credit_line,owner", saccount));

                if (string.IsNullOrEmpty(sJson))
                {
                    vAccts = null;
                    return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get(TID.ScraperSessionAdacSolaris_ErrorLogin), "_GetAllAccounts response:" + sJson);
                }

                JsonApiDocument docAccount = new JsonApiDocument();
                docAccount.ParseJson(sJson);

                if (docAccount == null)
                {
                    vAccts = null;
                    return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get(TID.ScraperSessionAdacSolaris_ErrorLogin), "_GetAllAccounts response:" + sJson);
                }

                string sAccountId = docAccount.GetIfNotEmpty("data.id");

                //Credit Line / Credit Limit
                JsonObject jsonCreditLine = (JsonObject)docAccount.DataAsObject.GetRelationshipAttributes<JsonObject>(docAccount, "credit_line");
                SepaAmount stAmount = _GetAmount((JsonObject)jsonCreditLine["current_limit"]);

                //Get Balance
                SepaAmount stClosingAmount = _GetAmount((JsonObject)docAccount["data.attributes.balance"]);
                // Dated today in CET and typed Statement. This becomes the account's
                // ClosingBalance and the balance OnDownloadStatement puts on the statement.
                SepaBalance stClosingBalance = new SepaBalance(stClosingAmount.Value, stClosingAmount.Currency, SepaDateUtil.CetToday, SepaBalanceType.Statement);
                stClosingBalance.CreditLineAmount.Amount = stAmount.Amount;
                stClosingBalance.CreditLineAmount.Currency = stAmount.Currency;

                // The reserved balance is the one OnDownloadBalances returns.
                SepaAmount stClosingBalanceReserved = _GetAmount((JsonObject)docAccount["data.attributes.reserved_balance"]);
                SepaBalance stReservedBalance = new SepaBalance(stClosingBalanceReserved.Value, stClosingBalanceReserved.Currency, SepaDateUtil.CetToday, SepaBalanceType.ReservedApproved);
                stReservedBalance.CreditLineAmount.Amount = stAmount.Amount;
                stReservedBalance.CreditLineAmount.Currency = stAmount.Currency;

                string sOwnerId = docAccount.GetIfNotEmpty("data.relationships.owner.data.id");
                string sAccountHolderName = null;

                // Without an "included" array neither the owner nor the cards can be read, so the
                // whole call fails.
                JsonArray jsIncluded = docAccount["included"] as JsonArray;
                if (jsIncluded == null)
                {
                    vAccts = null;
                    return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get(TID.ScraperSessionAdacSolaris_ErrorLogin), "_GetAllAccounts response:" + sJson);
                }

                List<ADACAccountCreditCard> vCards = new List<ADACAccountCreditCard>();
                
                foreach (JsonObject jsIncludedCustomer in jsIncluded)
                {
                    string sInclusiveId = jsIncludedCustomer.GetIfNotEmpty("id");
                    string sInclusiveType = jsIncludedCustomer.GetIfNotEmpty("type");

                    //Try to find the account holder name...
                    if (string.Compare(sOwnerId, sInclusiveId, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        string sFirstName = jsIncludedCustomer.GetIfNotEmpty("attributes.first_name");
                        string sSurname = jsIncludedCustomer.GetIfNotEmpty("attributes.last_name");
                        sAccountHolderName = sFirstName + " " + sSurname;
                    }
                    else if (sInclusiveType != null && string.Compare(sInclusiveType, "card", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        string sMaskedCardNumber = jsIncludedCustomer.GetIfNotEmpty("attributes.representation.masked_pan");
                        string sCardHolderName = jsIncludedCustomer.GetIfNotEmpty("attributes.representation.line1");

                        if (!string.IsNullOrEmpty(sMaskedCardNumber) && !string.IsNullOrEmpty(sInclusiveId))
                        {
                            var stCard = new ADACAccountCreditCard();
                            stCard.Id = sInclusiveId;
                            stCard.MaskedCardNumber = sMaskedCardNumber;
                            stCard.CardHolder = sCardHolderName;

                            vCards.Add(stCard);
                        }
                    }
                }

                // The braces only group the assignments. The account is added to m_vAccounts on
                // each pass of the loop.
                var stAccount = new ADACAccount();

                {
                    stAccount.Id = sAccountId;
                    stAccount.Name = Txt.Get(TID.ScraperSessionAdacSolaris_AcctName);
                    stAccount.AccountHolder = sAccountHolderName;
                    stAccount.ClosingBalance = stClosingBalance;
                    stAccount.CreditCards.AddRange(vCards);
                    stAccount.ClosingBalance = stClosingBalance;
                    stAccount.ReservedBalance = stReservedBalance;

                    m_vAccounts.Add(stAccount);
                }
            }

            // Walks all of m_vAccounts, including accounts added by earlier calls, and registers
            // every card with the base session.
            foreach (ADACAccount saccount in m_vAccounts)
            {
                foreach (ADACAccountCreditCard sCard in saccount.CreditCards)
                {
                    this.AddCardDetails(sCard.Id, sCard.CardHolder, sCard.MaskedCardNumber);
                }
            }

            vAccts = null;
            return ScraperResult.Success;
        }

        //=========================================================================
        /// <summary>
        /// Re-Validates the Token
        /// </summary>
        private bool _RequestToken(string sRefreshToken, string sUserID, string sSrpUsername, string sPassword, out string sNewRefreshToken, out string sNewBearerToken, out DateTime dtExpires)
        {
            // These defaults are what a false result leaves in the out values.
            sNewRefreshToken = null;
            sNewBearerToken = null; 
            dtExpires = DateTime.MinValue;

            JsonObject jsRequestCustom = new JsonObject();
            // The REFRESH_TOKEN flow trades the stored refresh token for new tokens without SRP or
            // a new code.
            jsRequestCustom["AuthFlow"] = "REFRESH_TOKEN";
            jsRequestCustom["ClientId"] = CLIENT_ID;

            JsonObject jsSubRequestCustom = new JsonObject();
            jsSubRequestCustom["REFRESH_TOKEN"] = sRefreshToken;
            // The secret hash is computed from the three given strings and sent next to the
            // refresh token.
            jsSubRequestCustom["SECRET_HASH"] = CognitoAuthHelper.GetUserPoolSecretHash(sUserID, sSrpUsername, sPassword);
            jsRequestCustom["AuthParameters"] = jsSubRequestCustom;

            HttpHeader[] vCustomHeaders = new HttpHeader[]
            {
                new HttpHeader("x-amz-target", "AWSCognitoIdentityProviderService.InitiateAuth")
            };
            
            string sJson = this.HttpPost(COGNITO_URL, "application/x-amz-json-1.1", jsRequestCustom.ToString(), "utf-8", vCustomHeaders);
            JsonObject jsResponse = JsonObject.Parse(sJson);

            string sType = jsResponse.GetIfNotEmpty("__type");
            string sMessage = jsResponse.GetIfNotEmpty("message");

            // A rejected refresh returns false, and OnLogin then falls through to the full SRP
            // login.
            if (string.Compare(sType, "NotAuthorizedException", System.StringComparison.InvariantCultureIgnoreCase) == 0)
                return false;

            sNewBearerToken = jsResponse.GetIfNotEmpty("AuthenticationResult.IdToken");
            sNewRefreshToken = jsResponse.GetIfNotEmpty("AuthenticationResult.RefreshToken");
            // Same expiry rule as OnContinueLogin: seconds from now, and 0 when the field is
            // missing.
            int nExpires = jsResponse.GetIfNotNaN<int>("AuthenticationResult.ExpiresIn", 0);
            dtExpires = DateTime.Now.AddSeconds(nExpires);

            // A reply without an IdToken also counts as failure, and both out tokens are reset to
            // null.
            if (string.IsNullOrEmpty(sNewBearerToken))
            {
                sNewBearerToken = null;
                sNewRefreshToken = null;
                return false;
            }

            return true;
        }

        //=========================================================================
        public override ScraperResult OnDownloadBalances(out SepaBalance[] vaBalances, SepaAccount aAcct)
        {
            // The account is found through its card numbers, so this works only after a login
            // loaded m_vAccounts.
            ADACAccount stFoundAccount = _FindAcct(aAcct);

            if (stFoundAccount == null)
            {
                vaBalances = null;
                return new ScraperResult(ScraperResultCode.AccountNotSupported);
            }

            /*
             *
             * According to ADAC, this API returns the credit account balance from the LAST SENT STATEMENT and
             * is used in conjunction with the Credit Line API to show how much the account is overdrawn.
             * 
             * The actual current balance of the account is done via the Reserved balance API since that's what is shown on ADAC's website.
             */
            vaBalances = new SepaBalance[1];
            // Only the reserved balance loaded at login is returned. No new request is made here.
            vaBalances[0] = stFoundAccount.ReservedBalance;

            return ScraperResult.Success;
        }

        //=========================================================================
        public override ScraperResult OnDownloadStatement(out SepaStatement aStmt, SepaAccount aAcct, DateTime tFromDate)
        {
            // Builds one page request for reservations. The minimum creation date is sent as a
            // plain date, 100 items per page, with the card included.
            JsonObject __GetResvervations(string sAccountId, DateTime tResFromDate, DateTime tResToDate, int nResPageNumber)
            {
                string sEndpoint = string.Format(API_URL + "accounts/{0}/reservations", sAccountId);

                string tResFromDateString = tResFromDate.ToString("yyyy-MM-dd");

                UrlQueryParams jsQueryParams = new UrlQueryParams();
                jsQueryParams.Add("filter[created_at][min]", tResFromDateString);
                jsQueryParams.Add("include", "card");
                jsQueryParams.Add("page[size]", "100");

                // The first page is requested without page[number]. Later pages add it, so the
                // second call sends page[number]=2.
                if (nResPageNumber > 1)
                {
                    jsQueryParams.Add("page[number]", nResPageNumber.ToString());
                }

                return this._GetJson(sEndpoint, jsQueryParams);
            }

            // Builds one page request for booked transactions, filtered by booked_at between the
            // two dates.
            JsonObject __GetTransactions(string sAccountId, DateTime tTranFromDate, DateTime tTranToDate, int nResPageNumber)
            {
                string sEndPoint = string.Format(API_URL + "accounts/{0}/transactions", sAccountId);
                string sTransFromDate = tTranFromDate.ToString("yyyy-MM-ddTHH:mm:ssZ");
                // The upper bound is the end of the given day, 23:59:59, so entries booked late on
                // the last day are included.
                string sTransToDate = new DateTime(tTranToDate.Year, tTranToDate.Month, tTranToDate.Day, 23, 59, 59).ToString("yyyy-MM-ddTHH:mm:ssZ");

                UrlQueryParams jsQueryParams = new UrlQueryParams();
                jsQueryParams.Add("filter[booked_at][min]", sTransFromDate);
                jsQueryParams.Add("filter[booked_at][max]", sTransToDate);
                jsQueryParams.Add("include", "card");
                jsQueryParams.Add("page[size]", "100");

                if (nResPageNumber > 1)
                {
                    jsQueryParams.Add("page[number]", nResPageNumber.ToString());
                }

                return this._GetJson(sEndPoint, jsQueryParams);
            }

            aStmt = null;

            // The start is the later of tFromDate and today minus MaxStatementDays. A request 1000
            // days back starts at today minus 730 days, while one 10 days back is kept as it is.
            DateTime tFromBookingDate = DateTime.Today.AddDays(-this.MaxStatementDays);
            if (tFromDate > tFromBookingDate)
            {
                tFromBookingDate = tFromDate;
            }

            DateTime tToBookingDate = DateTime.Today;

            // A null result here means the SepaAccount's id matched none of the loaded cards.
            ADACAccount staccount = this._FindAcct(aAcct);

            if (staccount == null)
            {
                return new ScraperResult(ScraperResultCode.Failure, "Failed to find ADAC account", "Unable to retrieve ADAC account");
            }

            List<SepaStatementEntry> vEntries = new List<SepaStatementEntry>();

            // 1. Get reservations.
            int nReservationPgNumber = 0;
            // Paging state. The counter forces the first request, and afterwards the loop runs
            // while the page number from the reply is below its page total. A total of 3 gives
            // requests for pages 1, 2 and 3. A reply with no page metadata gives 0 and 0, so the
            // loop stops after one page.
            int nReservationPgCount = 0;
            int nResCounter = 0;
            while (nReservationPgNumber < nReservationPgCount || nResCounter == 0)
            {
                nResCounter++;

                // Requests the page after the one last reported. HTTP or JSON errors are thrown by
                // _GetJson as ScraperException.
                JsonObject jsReservations = __GetResvervations(staccount.Id, tFromBookingDate, tToBookingDate, nReservationPgNumber + 1);
                if (jsReservations == null)
                {
                    return ScraperResult.Failure;
                }

                // Passing true makes _ParseTransactions negate the amounts of reservations.
                SepaStatementEntry[] vResTrans = this._ParseTransactions(jsReservations, true, out nReservationPgNumber, out nReservationPgCount);

                vEntries.AddRange(vResTrans);
            }

            // 2. Get transactions.
            int nPgNumber = 0;
            int nPgTotal = 0;
            int nCounter = 0;
            // Same paging scheme as the reservations, with its own counters.
            while (nPgNumber < nPgTotal || nCounter == 0)
            {
                nCounter++;

                JsonObject jsTransactions = __GetTransactions(staccount.Id, tFromBookingDate, tToBookingDate, nPgNumber + 1);
                if (jsTransactions == null)
                {
                    return ScraperResult.Failure;
                }

                SepaStatementEntry[] vTrans = this._ParseTransactions(jsTransactions, false, out nPgNumber, out nPgTotal);

                vEntries.AddRange(vTrans);
            }

            // The statement carries the closing balance from login and all entries, with
            // reservations first and booked transactions after them, in reply order.
            aStmt = new SepaStatement("Rpt");
            aStmt.Balances.Add(staccount.ClosingBalance);

            foreach (SepaStatementEntry entry in vEntries)
            {
                aStmt.Entries.Add(entry);
            }

            return ScraperResult.Success;
        }

        /// <summary>
        /// Turns each element of "data" into a statement entry, and reports the reply's page number
        /// and page total through the out values for the paging loops.
        /// </summary>
        private SepaStatementEntry[] _ParseTransactions(JsonObject jsObject, bool fReservationList, out int nPgNumber, out int nPgTotal)
        {
            // A reply without a "data" array yields no entries, but its page metadata is still
            // read.
            JsonArray jsData = jsObject["data"] as JsonArray ?? new JsonArray();
            var vEntries = new List<SepaStatementEntry>();

            foreach (JsonObject jsTrans in jsData)
            {
                // The record id with hyphens removed becomes the transaction id, so "ab-cd"
                // becomes "abcd".
                string sEntryRef = jsTrans.GetIfNotEmpty("id")?.Replace("-", "");
                string sRemittanceInfo = jsTrans.GetIfNotEmpty("attributes.note");

                string sValCurrency = jsTrans.GetIfNotEmpty("attributes.amount.currency");
                // Amounts arrive as an integer plus a decimal precision. A missing value or
                // precision becomes 0.
                int nVal = jsTrans.GetIfNotNaN<int>("attributes.amount.value", 0);
                int nPrecision = jsTrans.GetIfNotNaN<int>("attributes.amount.precision", 0);

                if (fReservationList)
                {
                    // Reservation amounts are negated. A value of 2500 with precision 2 becomes
                    // -25.00.
                    nVal = nVal * -1;
                }

                decimal nValue = _ConvertToDecimal(nVal, nPrecision);

                // A missing date comes back as DateTime.MinValue, and the pending check below
                // depends on that.
                DateTime tCreatedAtDate = jsTrans.GetDateIfNotEmpty("attributes.created_at");
                DateTime tBookingDate = jsTrans.GetDateIfNotEmpty("attributes.booked_at");
                DateTime tValueData = jsTrans.GetDateIfNotEmpty("attributes.valued_at");

                string sMaskedCardNumber = null;

                //Does this transaction have a credit card id?
                JsonValue jsRelationship = jsTrans["relationships.card"];
                // A card relationship can be present with null data. Only a non-null data value
                // leads to the card lookup.
                if (jsRelationship != null && jsRelationship["data"] != null && jsRelationship["data"].Value != null)
                {
                    string sCardId = jsTrans.GetIfNotEmpty("relationships.card.data.id");
                    if (sCardId != null)
                    {
                        // Looks the card up among the cards loaded at login. An unknown id yields
                        // null and no card line.
                        sMaskedCardNumber = this._GetMaskedCardNumber(sCardId);
                    }
                }

                var stDetails = new SepaTransactionDetails();

                SepaStatementEntry stEntry = SepaStatementEntry.CreateEntry(stDetails);

                bool fPending = false;

                stDetails.TransactionIdentification = sEntryRef;

                // No booked_at date means the entry is still pending. It gets status Future, its
                // value date comes from created_at, and no booking date is set.
                if (tBookingDate == DateTime.MinValue)
                {
                    fPending = true;
                    stEntry.ValueDate = tCreatedAtDate;
                }
                else
                {
                    stEntry.BookingDate = tBookingDate;
                    stEntry.ValueDate = tValueData;
                }

                stEntry.StatusCode = fPending ? SepaStatementEntryStatus.Future : SepaStatementEntryStatus.Booked;

                stEntry.Amount.SetValue(nValue);
                stEntry.Amount.Currency = sValCurrency;

                // When the card is known, its localized line follows the note after a CRLF, or
                // stands alone if there is no note.
                string sRemittanceInfoText = sRemittanceInfo;
                if (!string.IsNullOrEmpty(sMaskedCardNumber))
                {
                    if (!string.IsNullOrEmpty(sRemittanceInfoText)) { sRemittanceInfoText += "\r\n"; }
                    sRemittanceInfoText += Txt.Format(TID.ScraperSessionAdacSolaris_PaymentInfCreditCard, sMaskedCardNumber);
                }

                // The combined text is cut to 140 characters, the length of SEPA unstructured
                // remittance information.
                stDetails.RemittanceInformation = ScraperUtil.Trim(sRemittanceInfoText, 140);

                vEntries.Add(stEntry);
            }

            // Missing page metadata gives 0 for both values, and that ends the caller's paging
            // loop.
            nPgNumber = jsObject.GetIfNotNaN<int>("meta.page.number", 0);
            nPgTotal = jsObject.GetIfNotNaN<int>("meta.page.total", 0);

            return vEntries.ToArray();
        }

        /// <summary>
        /// Linear, case-insensitive search over every card of every loaded account. The first match
        /// wins, and null is returned for an empty id or no match.
        /// </summary>
        private string _GetMaskedCardNumber(string sCardId)
        {
            if (string.IsNullOrEmpty(sCardId))
            {
                return null;
            }

            foreach (ADACAccount stAcct in m_vAccounts)
            {
                foreach (ADACAccountCreditCard stCard in stAcct.CreditCards)
                {
                    if (stCard != null && string.Compare(sCardId, stCard.Id, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        return stCard.MaskedCardNumber;
                    }
                }
            }

            return null;
        }

        //=========================================================================
        public override ScraperResult OnDownloadDocumentList(out JsonArray jsDocList, SepaAccount aAcct, DateTime tFromDate)
        {
            jsDocList = null;

            // This reply is parsed directly rather than through _GetJson, so an empty or non-JSON
            // body is not turned into a ScraperException here.
            string sJson = this.HttpGet(API_URL + "customers/me/postbox-items");

            JsonObject jsResult = JsonObject.Parse(sJson);

            string sType = jsResult.GetIfNotEmpty("__type");
            string sMessage = jsResult.GetIfNotEmpty("message");

            // A rejected token is reported as a LoginFailure with the server message.
            if (string.Compare(sType, "NotAuthorizedException", System.StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get(TID.ScraperSessionAdacSolaris_Error) + " " + sMessage, "OnDownloadDocumentList " + sMessage + " " + sJson);
            }

            JsonArray jsData = jsResult["data"] as JsonArray;

            // A missing or empty "data" array still returns Success, with jsDocList left null.
            if (jsData != null && jsData.Count > 0)
            {
                jsDocList = new JsonArray();

                foreach (JsonObject jssetting in jsData)
                {
                    string sDocId = jssetting.GetIfNotEmpty("id");
                    string sTitle = jssetting.GetIfNotEmpty("attributes.name");
                    DateTime tDate = jssetting.GetDateIfNotEmpty("attributes.created_at");

                    JsonObject jsDtl = new JsonObject();
                    jsDtl["FileTp"] = "SPDF";
                    jsDtl["CreDt"] = JsonDate.ToDateString(tDate);
                    // OnDownloadDocument later reads the postbox item id back from ElctrncStmtId.
                    jsDtl["ElctrncStmtId"] = sDocId;
                    jsDtl["FileTtl"] = sTitle;

                    jsDocList.Add(jsDtl);
                }
            }

            return ScraperResult.Success;
        }

        //=========================================================================
        public override ScraperResult OnDownloadDocument(out byte[] vbPDF, SepaAccount aAcct, JsonObject jsDoc)
        {
            // Takes the postbox item id that OnDownloadDocumentList stored.
            string sDocId = (string)jsDoc["ElctrncStmtId"];

            //Call Postbox Item Action, which returns the document...
            JsonObject jsBody = new JsonObject();

            // Builds the JSON:API body
            // {"data":{"type":"postbox_item_action","attributes":{"action":"DOWNLOAD"}}}, which
            // asks the item's actions endpoint for the file.
            JsonObject jsData = new JsonObject();
            jsData["type"] = "postbox_item_action";

            JsonObject jsDataAttrib = new JsonObject();
            jsDataAttrib["action"] = "DOWNLOAD";

            jsData["attributes"] = jsDataAttrib;
            jsBody["data"] = jsData;

            string sResult = this.HttpPost(API_URL + string.Format("postbox-items/{0}/actions", sDocId), "application/vnd.api+json", jsBody.ToString(), "utf-8");
            // The reply body is read as Base64 of the PDF. A body that is not Base64 makes
            // Convert.FromBase64String throw a FormatException.
            vbPDF = Convert.FromBase64String(sResult);

            return ScraperResult.Success;
        }

        //=========================================================================
        public override void OnLogout()
        {
        }

        //=========================================================================
        private static SepaAmount _GetAmount(JsonObject jsAmount)
        {
            // Turns a {currency, value, precision} object into a SepaAmount. A missing value or
            // precision counts as 0.
            SepaAmount stAmount = new SepaAmount();

            stAmount.Currency = jsAmount.GetIfNotEmpty("currency");
            int nAmount = jsAmount.GetIfNotNaN<int>("value", 0);
            int nPrecision = jsAmount.GetIfNotNaN<int>("precision", 0);

            decimal nBalance = _ConvertToDecimal(nAmount, nPrecision);
            stAmount.SetValue(nBalance);

            return stAmount;
        }

        //=========================================================================
        private static decimal _ConvertToDecimal(int nBalance, int nPrecision)
        {
            // Divides the integer by 10 to the power of the precision. 12345 with precision 2
            // gives 123.45, and precision 0 leaves the value unchanged.
            return (decimal)nBalance / (decimal)Math.Pow(10, nPrecision);
        }

        //=========================================================================
        ADACAccount _FindAcct(SepaAccount aAcct)
        {
            // The SepaAccount is matched by its OtherId against the masked card numbers. A null
            // account or an empty id returns null.
            string sAcctNo = aAcct?.OtherId;
            if (string.IsNullOrEmpty(sAcctNo))
            {
                return null;
            }

            if (m_vAccounts != null)
            {
                foreach (ADACAccount stAcct in m_vAccounts)
                {
                    foreach (ADACAccountCreditCard stCard in stAcct.CreditCards)
                    {
                        // Compares the id with the masked number, using '*' as the mask character.
                        // The first account that owns a matching card is returned.
                        if (ScraperUtil.IsMaskedCreditCardNo(sAcctNo, stCard.MaskedCardNumber, '*'))
                        {
                            return stAcct;
                        }
                    }
                }
            }

            return null;
        }

        //=========================================================================
        private JsonObject _GetJson(string sEndpoint, UrlQueryParams aQuery = null)
        {
            // The endpoint is parsed as a Uri and its AbsoluteUri is used. Query parameters are
            // passed to HttpGet separately.
            Uri aUri = new Uri(sEndpoint);
            string sResponse;

            if (aQuery != null)
            {
                sResponse = this.HttpGet(aUri.AbsoluteUri, aQuery);
            }
            else
            {
                sResponse = this.HttpGet(aUri.AbsoluteUri);
            }
            
            // Every failure comes back as a thrown ScraperException, so the returned object is
            // never null.
            return _ProcessJsonResponse(sResponse);
        }

        //=========================================================================
        private JsonObject _ProcessJsonResponse(string sResponse)
        {
            JsonObject jsResponse = null;

            if (string.IsNullOrEmpty(sResponse))
            {
                // An empty body is reported as "no response".
                throw new ScraperException(new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get(TID.ScraperSessionAdacSolaris_ErrorNoResponse), null));
            }

            // Only a JSON object is accepted here, so a body that is a top-level array is also
            // rejected.
            if (!sResponse.StartsWith("{"))
            {
                throw new ScraperException(new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get(TID.ScraperSessionAdacSolaris_ErrorNoJsonResponse), sResponse));
            }

            try
            {
                jsResponse = JsonObject.Parse(sResponse);

                string sError = jsResponse.GetIfNotEmpty("error");
                string sErrorMessage = jsResponse.GetIfNotEmpty("errorMessage") ?? jsResponse.GetIfNotEmpty("error_description");

                // A reply with an "error" field is thrown with errorMessage, falling back to
                // error_description. This ScraperException is not a JsonException, so it passes
                // through the catch below.
                if (!string.IsNullOrEmpty(sError))
                {
                    throw new ScraperException(new ScraperResult(ScraperResultCode.ScraperFailure, sErrorMessage, sResponse));
                }
            }
            catch (JsonException)
            {
                // Only parse errors are turned into an invalid-response failure, with the raw body
                // attached.
                throw new ScraperException(new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get(TID.ScraperSessionAdacSolaris_ErrorInvalidJsonResponse), sResponse));
            }

            return jsResponse;
        }
    }

}
