using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Galvira.Crypto;
using Galvira.Interweb;
using Galvira.Json;
using Galvira.Sepa;

namespace Galvira.Scraper
{
	/// <summary>
	/// ScraperSession implementation based on the JSON Web API of the LBB credit card websites.
	/// </summary>
	public class ScraperSessionNewLbbCreditCard : ScraperSession
	{
		// LBB credit/debit cards
		string        m_sLoginUrl;              // e.g. https://cca.lbb.millenniumprepaid.com/kkb.html, https://ccc.amazon-visa.de/amazon.html, https://cca.adac-lbb.millenniumprepaid.com/adac.html
		string        m_sBrandName;
		string        m_sClientID;              // e.g. kkb, amazon, adac
		string        m_sDeviceID;              // random ID
		Uri           m_aApiUri;                // e.g. https://ccc.lbb-allianz.de/api/
		string        m_sAccessToken;           // JWT token for bearer authentication
		string        m_sRefreshToken;          // refresh token to get a new access token
		string        m_sScope;                 // roles
		string        m_sTransactionId;         // used for 2FA
		string        m_sChannelType;           // used for 2FA
		string        m_sCurrentProgramId;      // identifies current credit card account
		string        m_sCurrentProgramAcctNo;  // identifies current credit card account
		string        m_sCurrentProductId;      // identifies current credit card account
		ScraperNewLbbCreditCardAcct[] m_vAccts;


		/*
		 *	Instance constructors
		 */

		public ScraperSessionNewLbbCreditCard()
		{
			// This default client ID is kept unless a saved session supplies another.
			m_sClientID = "kkb";
		}

		/// <summary>
		/// Deserialize the session from the JSON configuration object.
		/// </summary>
		/// <param name="js">The JSON configuration object to read from</param>
		public override void OnLoad(JsonObject js)
		{
			// read the URL of the LBB credit card website
			m_sLoginUrl = js.GetIfNotEmpty("m_sLoginUrl");

			// write back session authentication data
			m_sBrandName   = js.GetIfNotEmpty("m_sBrandName");
			m_sClientID    = js.GetIfNotEmpty("m_sClientID") ?? m_sClientID;
			m_sDeviceID    = js.GetIfNotEmpty("m_sDeviceID");
			m_sAccessToken = js.GetIfNotEmpty("m_sAccessToken");
			m_sRefreshToken= js.GetIfNotEmpty("m_sRefreshToken");
			m_sTransactionId= js.GetIfNotEmpty("m_sTransactionId");
			m_sChannelType  = js.GetIfNotEmpty("m_sChannelType");

			// A missing or empty saved URL leaves the API root null. OnLogin sets it again.
			m_aApiUri = null;
			string sApiUrl = js.GetIfNotEmpty("m_sApiUrl");
			if (!string.IsNullOrEmpty(sApiUrl)) {
				m_aApiUri = new Uri(sApiUrl);
			}
		}

		/// <summary>
		/// Serialize the session configuration to the JSON configuration object.
		/// </summary>
		/// <param name="js">The JSON configuration object to write to</param>
		public override void OnSave(JsonObject js)
		{
			// write the property fields into JSON
			// also write the session state, so the session can be continued from where it was left off
			js.SetIfNotEmpty("m_sLoginUrl", m_sLoginUrl);

			// write back session authentication data
			js.SetIfNotEmpty("m_sBrandName"   , m_sBrandName   );
			js.SetIfNotEmpty("m_sClientID"    , m_sClientID    );
			js.SetIfNotEmpty("m_sDeviceID"    , m_sDeviceID    );
			js.SetIfNotEmpty("m_sAccessToken" , m_sAccessToken );
			js.SetIfNotEmpty("m_sRefreshToken", m_sRefreshToken);

			js.SetIfNotEmpty("m_sTransactionId", m_sTransactionId);
			js.SetIfNotEmpty("m_sChannelType", m_sChannelType);

			// The API root is saved only when it is set, as its absolute URI.
			if (m_aApiUri != null) {
				js.SetIfNotEmpty("m_sApiUrl", m_aApiUri.AbsoluteUri);
			}
		}

		/// <summary>
		/// Gets or sets the URL of the login form.
		/// </summary>
		public string LoginUrl
		{
			get { return m_sLoginUrl; }
			set { m_sLoginUrl = value; }
		}


		/// <summary>
		/// Performs the site-specific login procedure. If the account supports two-factor authentication it
		/// returns ScraperResult.ChallengeResponse, and ScraperSession.OnContinueLogin will be called with a TAN as the credential.
		/// </summary>
		/// <param name="vAccts">The list of accounts found (only relevant if two-factor authentication is not needed)</param>
		/// <param name="jsCredential">JSON object containing the credential for the login, as a set of name-value pairs, where the name can be CREDENTIAL_USERID or CREDENTIAL_PASSWORD.</param>
		/// <returns>Success if successful, Failure if the credentials provided are empty, LoginFailure if the login response could not be read or was rejected, WrongCredentials if the server rejected the credentials, or a challenge result if a TAN is required.</returns>
		public override ScraperResult OnLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
		{
			var aContact = (ScraperContactNewLbbCreditCard)Contact;

			vAccts = null;	// list of accounts is provided upon calling OnContinueLogin or OnDownloadBalances

			string sUserId = (string)jsCredential[CREDENTIAL_USERID];
			string sPassword = (string)jsCredential[CREDENTIAL_PASSWORD];
			if (string.IsNullOrEmpty(sUserId) || string.IsNullOrEmpty(sPassword)) {
				return ScraperResult.Failure;	// there are no credentials
			}

			if (string.IsNullOrEmpty(m_sLoginUrl)) {
				throw new ArgumentException();
			}

			// The device ID is kept on the contact and reused across sessions. A new one is
			// created only when none exists: 21 random bytes, giving a 42-character lowercase hex
			// string.
			m_sDeviceID = aContact.DeviceID;
			if (string.IsNullOrEmpty(m_sDeviceID)) {
				m_sDeviceID = CryUtil.LowerHexFromByteArray(CryRandom.GetRandomBytes(21));
				aContact.DeviceID = m_sDeviceID;
			}

			// The brand is derived from the path of the login URL. If no pattern matches, the
			// brand loaded from the session is kept.
			if (m_sLoginUrl.Contains("/kkb."))
				m_sBrandName = "LBB";
			else if (m_sLoginUrl.Contains("/amazon."))
				m_sBrandName = "AMAZON";
			else if (m_sLoginUrl.Contains("/adac."))
				m_sBrandName = "ADAC";

			var aLoginUri = new Uri(m_sLoginUrl);

			ContentEncoding = Encoding.UTF8;
			// HTTP errors are not thrown, so that error bodies such as invalid_grant JSON can be
			// read and mapped to results.
			ThrowOnHttpError = false;
			Origin = aLoginUri.GetLeftPart(UriPartial.Authority);

			// The API root is always /api/ on the login host, whatever the login page's path.
			m_aApiUri = new Uri(aLoginUri, "/api/");

			// login
			var aTokenUri = new Uri(m_aApiUri, "oauth/token");

			var query = new UrlQueryParams();
			query.Add("username", sUserId);
			query.Add("password", sPassword);
			query.Add("device_id", m_sDeviceID);
			query.Add("grant_type", "password");
			query.Add("client_id", m_sClientID);
			query.Add("brand", m_sBrandName);

			SetCredentials("kkb", "secret");
			string sResult = HttpPostQuery(aTokenUri.AbsoluteUri, query);

			// check result
			if (!sResult.StartsWith("{")) {
				return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get("ScraperSessionNewLbbCreditCard_ErrorBadLoginResponse"), sResult);
			}

			var js = JsonObject.Parse(sResult);

			var sError = js.GetIfNotEmpty("error");
			if (sError == "invalid_grant") {
				return new ScraperResult(ScraperResultCode.WrongCredentials, Txt.Get("ScraperSessionNewLbbCreditCard_ErrorWrongCredentials"), sResult);
			}
			else if (!string.IsNullOrEmpty(sError)) {
				string sMessage = js.GetIfNotEmpty("error_description");
				return new ScraperResult(ScraperResultCode.LoginFailure, sMessage, sResult);
			}

			m_sAccessToken = js.GetIfNotEmpty("access_token");
			m_sRefreshToken = js.GetIfNotEmpty("refresh_token");
			m_sScope = js.GetIfNotEmpty("scope");

			// An immediate refresh after the password grant supplies the scope that decides
			// whether device approval is needed, and it sets the bearer header used by every later
			// call.
			_RefreshToken();

			ScraperResult res;
			// A scope without KKB_AUTHENTICATED means the device is not yet trusted. A TAN is then
			// requested, and the transaction id and channel are saved for OnContinueLogin.
			if (m_sScope.Contains("KKB_AUTHENTICATED")) {
				res = _GetAllAccounts(out vAccts);
			}
			else {
				var jsApprovalRequest = new JsonObject();
				var jsApproval = _PostJson("device/approval", jsApprovalRequest);
				m_sChannelType = jsApproval.GetIfNotEmpty("channelType");
				m_sTransactionId = jsApproval.GetIfNotEmpty("transactionId");
				res = new ScraperResult(ScraperResultChallengeType.SimpleTAN, Txt.Format("ScraperSessionNewLbbCreditCard_DefaultChallengeText", m_sChannelType));
			}
			return res;
		}


		/// <summary>
		/// Continues the login procedure after the two-factor authentication credential has been entered.
/// </summary>
		/// <param name="vAccts">The list of accounts found</param>
		/// <param name="jsCredential">JSON object containing the credential for the login, as a set of name-value pairs, where the name is CREDENTIAL_CHALLENGERESPONSE.</param>
		/// <returns>Success if successful, Failure if the session state is incomplete, WrongChallengeResponse if no TAN was entered</returns>
		public override ScraperResult OnContinueLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
		{
			// All three values come from OnLogin or from the saved session. Without any one of
			// them the TAN cannot be tied to the pending approval.
			if (string.IsNullOrEmpty(m_sChannelType) || string.IsNullOrEmpty(m_sTransactionId) || string.IsNullOrEmpty(m_sDeviceID)) {
				vAccts = null;
				return ScraperResult.Failure;	// there are no credentials
			}

			// Squeeze normalizes the entered TAN before the empty check, so a TAN made only of
			// whitespace counts as missing.
			string sTan = ScraperUtil.Squeeze(jsCredential.GetIfNotEmpty(CREDENTIAL_CHALLENGERESPONSE));

			if (string.IsNullOrEmpty(sTan)) {
				vAccts = null;
				return new ScraperResult(ScraperResultCode.WrongChallengeResponse, null, null);
			}

			var jsTanRequest = new JsonObject();
			jsTanRequest["transactionId"] = m_sTransactionId;
			jsTanRequest["tan"] = sTan;
			var _ = _PostJson("tan/execution", jsTanRequest);

			var jsRememberDevice = new JsonObject();
			jsRememberDevice["rememberDevice"] = true;
			jsRememberDevice["deviceId"] = m_sDeviceID;
			jsRememberDevice["deviceType"] = "PC";
			jsRememberDevice["transactionId"] = m_sTransactionId;
			// The device is registered as remembered, so later logins with the same device ID can
			// skip the TAN.
			var __ = _PostJson("device/tan", jsRememberDevice);	// rememberDevice

			// device/refresh must follow device/tan, so the session gains authenticated access
			// before the programs are read.
			var ___ = _GetJson("device/refresh");	// required to refresh the access token

			return _GetAllAccounts(out vAccts);
		}


		ScraperResult _GetAllAccounts(out SepaAccount[] vAccts)
		{
			vAccts = null;
			var jsProgramsResponse  = _GetJson("programs");

			var jsPrograms = jsProgramsResponse["creditCardPrograms"] as JsonArray;
			if (jsPrograms == null) {
				return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionNewLbbCreditCard_ErrorNoCreditCardPrograms"), jsProgramsResponse.ToString());
			}

			var list = new List<ScraperNewLbbCreditCardAcct>();

			// A response without creditCardPrograms is reported as a failure. An empty array gives
			// Success with no accounts.
			foreach (JsonObject jsProgram in jsPrograms) {
				string sCurrency = jsProgram.GetIfNotEmpty("currency");
				string sProgramId = jsProgram.GetIfNotEmpty("id");
				string sProgramAcctNo = jsProgram.GetIfNotEmpty("programAccountNumber");
				string sProductId = jsProgram.GetIfNotEmpty("siaProductId");
				// Only programs in euros are taken; cards in other currencies are skipped. The
				// currency is normalized to the ISO code.
				if (sCurrency.Equals("Euro", StringComparison.OrdinalIgnoreCase)) {
					sCurrency = "EUR";

					SepaBalance oBalance = null;
					var jsFinanceInfo = jsProgram["financeInfo"] as JsonObject;
					if (jsFinanceInfo != null) {
						// The API sends amounts in cents, so 12345 becomes 123.45. GetIfNotNaN is
						// used so that a missing field reads as zero rather than NaN.
						decimal dAvail = jsFinanceInfo.GetIfNotNaN<decimal>("availableAmount") / 100m;
						decimal dCreditLine = jsFinanceInfo.GetIfNotNaN<decimal>("creditLineAmount") / 100m;

						// The balance is the available amount minus the credit line. For example,
						// 1500.00 available on a 2000.00 line gives -500.00, the amount currently
						// owed.
						oBalance = new SepaBalance(dAvail - dCreditLine, sCurrency, DateTime.Today, SepaBalanceType.ClosingBooked);
						oBalance.CreditLineAmount.Amount = dCreditLine;
						oBalance.CreditLineAmount.Currency = sCurrency;
					}

					var jsAccounts = jsProgram["accounts"] as JsonArray;
					if (jsAccounts != null) {
						foreach (JsonObject jsAccount in jsAccounts) {
							string sHolder = jsAccount.GetIfNotEmpty("creditCardHolder");
							string sMaskedNumber = jsAccount.GetIfNotEmpty("creditCardNumber");

							var acct = new ScraperNewLbbCreditCardAcct();
							acct.ProgramAcctNo = sProgramAcctNo;
							acct.ProgramId = sProgramId;
							acct.ProductId = sProductId;
							acct.MaskedCardNumber = sMaskedNumber;
							// All cards of one program share the same balance object, which is why
							// it is cloned before being handed out.
							acct.ExpectedBalance = oBalance;

							list.Add(acct);

							// Card details are recorded only when at least one of holder or number
							// is present.
							if (!string.IsNullOrEmpty(sHolder) || !string.IsNullOrEmpty(sMaskedNumber)) {
								AddCardDetails(sHolder, sMaskedNumber);
							}
						}
					}
				}
			}

			m_vAccts = list.ToArray();

			return ScraperResult.Success;
		}


		/// <summary>
		/// Downloads the balances matching the specified account.
		/// </summary>
		/// <param name="vaBalances">The resulting balance list</param>
		/// <param name="aAcct">The account whose balances are to be downloaded</param>
		/// <returns>Success if successful, Failure if the account is not compatible with this ScraperSession object, NotSupported if no balance is available</returns>
		public override ScraperResult OnDownloadBalances(out SepaBalance[] vaBalances, SepaAccount aAcct)
		{
			var acct = _FindAcct(aAcct);

			if (acct == null) {
				vaBalances = null;
				return ScraperResult.Failure;	// couldn't find the right account
			}

			var vBalances = new List<SepaBalance>();

			if (acct.ExpectedBalance != null) {
				// The balance is cloned so that callers cannot alter the shared program balance.
				vBalances.Add(acct.ExpectedBalance.Clone());
			}

			if (vBalances.Count > 0) {
				vaBalances = vBalances.ToArray();
				return ScraperResult.Success;
			}
			else {
				vaBalances = null;
				return ScraperResult.NotSupported;
			}
		}


		/// <summary>
		/// Downloads the SepaStatement object matching the specified account, and earliest and latest dates.
		/// </summary>
		/// <param name="aStmt">The resulting SepaStatement object</param>
		/// <param name="aAcct">The account whose statement is to be downloaded</param>
		/// <param name="tFromDate">The earliest date to include transactions for</param>
		/// <returns>Success if successful, Failure if the account is not compatible with this ScraperSession object</returns>
		public override ScraperResult OnDownloadStatement(out SepaStatement aStmt, SepaAccount aAcct, DateTime tFromDate)
		{
			aStmt = null;

			// The start date is clamped to at most MaxStatementDays back. A later requested date
			// takes precedence.
			DateTime tMinDate = DateTime.Today.AddDays(-MaxStatementDays);
			if (tFromDate > tMinDate) {
				tMinDate = tFromDate;
			}
			DateTime tToDate = DateTime.Today;

			string sMaskedCreditCardNo = aAcct.OtherId;
			string sCurrency = aAcct.Currency;
			if (string.IsNullOrEmpty(sMaskedCreditCardNo) || string.IsNullOrEmpty(sCurrency)) {
				return ScraperResult.Failure;
			}

			// The card must be selected before the transactions call, because the path and token
			// use the current program.
			_SelectCardAccount(aAcct);

			string sMinDate = tMinDate.ToString("yyyy-MM-dd");
			string sToDate = tToDate.ToString("yyyy-MM-dd");
			var query = new UrlQueryParams();
			query.Add("from", sMinDate);
			query.Add("to", sToDate);

			var jsTransactions = _GetJson("program/" + m_sCurrentProgramId + "/" + m_sCurrentProgramAcctNo + "/transactions", query);

			// construct SepaStatement, and add contents
			aStmt = new SepaStatement("Rpt");
			// Opening balance is worked back from the current balance by removing every
			// transaction not yet booked. For example, a current balance of -250.00 with pending
			// entries of -30.00 and -20.00 gives an opening balance of -200.00. Booked entries are
			// left in because they are already part of the balance.
			decimal dCalcOpeningBalance = 0.0m;
			var acct = _FindAcct(aAcct);
			// Without a known balance, no opening balance is added to the statement.
			if (acct.ExpectedBalance != null) {
				dCalcOpeningBalance = acct.ExpectedBalance.Amount.Value;
			}

			var jsTransList = jsTransactions["transactions"] as JsonArray;
			if (jsTransList != null) {
				foreach (JsonObject jsTransaction in jsTransList) {
					var oEntry = _ConvertTransaction(jsTransaction);
					aStmt.Entries.InsertEntry(oEntry, true);
					if (oEntry.StatusCode != SepaStatementEntryStatus.Booked) {
						dCalcOpeningBalance -= oEntry.Amount.Value;
					}
				}
			}

			if (acct.ExpectedBalance != null) {
				var oBalance = acct.ExpectedBalance.Clone();
				oBalance.Type = SepaBalanceType.OpeningBooked;
				oBalance.Amount.SetValue(dCalcOpeningBalance);
				aStmt.Balances.Add(oBalance);
			}

			return ScraperResult.Success;
		}


		/// <summary>
		/// Downloads the list of available documents
		/// </summary>
		/// <param name="jsDocList">A JSON array containing information about the available documents</param>
		/// <param name="aAcct">The account to download documents for</param>
		/// <param name="tFromDate">The earliest date to list documents for</param>
		/// <returns>Success if successful</returns>
		public override ScraperResult OnDownloadDocumentList(out JsonArray jsDocList, SepaAccount aAcct, DateTime tFromDate)
		{
			jsDocList = null;

			// Selecting the card scopes the token so the postbox lists that program's messages.
			_SelectCardAccount(aAcct);

			jsDocList = new JsonArray();
			var jsPostbox = _GetJson("postbox/messages");

			var jsEntries = jsPostbox["entries"] as JsonArray;
			if (jsEntries != null) {
				// Each attachment becomes its own document entry. Messages without attachments are
				// skipped.
				foreach (JsonObject jsEntry in jsEntries) {
					var jsAttachments = jsEntry["attachments"] as JsonArray;
					if (jsAttachments != null) {
						foreach (JsonObject jsAttachment in jsAttachments) {
							string sFileName = jsAttachment.GetIfNotEmpty("name");
							string subject = jsEntry.GetIfNotEmpty("subject");
							string sCreationDate = jsEntry.GetIfNotEmpty("creationDate");

							DateTime oCreDt;

							// A date such as "vom 1.2.2024" in the subject is preferred as the
							// document date. Otherwise the ISO creation date is parsed, keeping
							// its kind.
							var reNoteDate = Regex.Match(subject, @"vom (\d{1,2}\.\d{1,2}\.\d{4})");
							if (reNoteDate.Success) {
								string sNoteDate = reNoteDate.Groups[1].Value;
								oCreDt = ScraperUtil.ParseDate(sNoteDate, "DMY");
							}
							else {
								oCreDt = DateTime.Parse(sCreationDate, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
							}

							var jsInfo = new JsonObject();
							jsInfo["FileTp"] = "SPDF";
							jsInfo["CreDt"] = JsonDate.ToDateString(oCreDt);
							jsInfo["ElctrncStmtId"] = jsAttachment.GetIfNotEmpty("referenceId");
							jsInfo["FileNm"] = sFileName;
							jsInfo["FileTtl"] = subject;

							jsDocList.Add(jsInfo);
						}
					}
				}
			}

			return ScraperResult.Success;
		}


		/// <summary>
		/// Downloads a document.
		/// </summary>
		/// <param name="vbPDF">A byte array containing the downloaded document</param>
		/// <param name="aAcct">The account to download a document for</param>
		/// <param name="jsDoc">A JSON object identifying the document to download</param>
		/// <returns>Success if successful</returns>
		public override ScraperResult OnDownloadDocument(out byte[] vbPDF, SepaAccount aAcct, JsonObject jsDoc)
		{
			vbPDF = null;

			if (jsDoc == null) {
				throw new ArgumentNullException();
			}

			_SelectCardAccount(aAcct);

			string sFileName = jsDoc.GetIfNotEmpty("FileNm");
			string sReferenceID = jsDoc.GetIfNotEmpty("ElctrncStmtId");

			if (string.IsNullOrEmpty(sReferenceID) || string.IsNullOrEmpty(sFileName)) {
				throw new System.InvalidOperationException();
			}

			// e.g. https://ccc.lbb-allianz.de/api/postbox/messages/attachment/4de0d630-1971-41ea-9213-5f61158da871
			var postboxUri = new Uri(m_aApiUri, "postbox/messages/attachment/" + sReferenceID);

			vbPDF = HttpGetRaw(postboxUri.AbsoluteUri);
			return ScraperResult.Success;
		}


		/// <summary>
		/// Deletes the session from the server.
		/// </summary>
		public override void OnLogout()
		{
			var logoutUri = new Uri(m_aApiUri, "logout");
			var request = new HttpRequest(logoutUri.AbsoluteUri, "DELETE", null);
			HttpSendRequest(request, false);
			// there is no response
		}


		ScraperNewLbbCreditCardAcct _FindAcct(SepaAccount aAcct)
		{
			// Returns null when accounts have not been loaded or the account has no masked number.
			if (m_vAccts != null) {
				string sMaskedCardNo = aAcct.OtherId;
				if (!string.IsNullOrEmpty(sMaskedCardNo)) {
					foreach (var acct in m_vAccts) {
						// Cards are matched by comparing the masked number against the stored one,
						// with 'x' as the mask character.
						if (ScraperUtil.IsMaskedCreditCardNo(sMaskedCardNo, acct.MaskedCardNumber, 'x')) {
							return acct;
						}
					}
				}
			}
			return null;
		}


		void _SelectCardAccount(SepaAccount aAcct)
		{
			var acct = _FindAcct(aAcct);

			if (acct == null) {
				throw new ScraperException(new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionNewLbbCreditCard_CardNotFound"), null));
			}

			string sProgramId = acct.ProgramId;
			string sProgramAcctNo = acct.ProgramAcctNo;
			string sProductId = acct.ProductId;

			// Switching cards costs a program request and a token refresh, so both happen only
			// when the program, account number or product differs from the current selection.
			if (sProgramId != m_sCurrentProgramId || sProgramAcctNo != m_sCurrentProgramAcctNo || sProductId != m_sCurrentProductId) {
				// this specifies the account to access for later queries
				var jsProgram = _GetJson("program/" + sProgramId + "/" + sProgramAcctNo);
				m_sCurrentProgramId = sProgramId;
				m_sCurrentProgramAcctNo = sProgramAcctNo;
				m_sCurrentProductId = sProductId;

				// The token must be refreshed after selecting a program, so the new token carries
				// the program ids. Without them, program-specific calls such as transactions are
				// not authorized.
				_RefreshToken();
			}
		}


		/// <summary>
		/// Gets a new access token by including the program_id, program_account_number, product_id
		/// into the token refresh request. These are required to allow accessing program-specific data such as
		/// account transactions.
		/// </summary>
		void _RefreshToken()
		{
			var tokenUri = new Uri(m_aApiUri, "oauth/token");

			string sResult;

			var query = new UrlQueryParams();
			query.Add("grant_type", "refresh_token");
			query.Add("refresh_token", m_sRefreshToken);
			query.Add("device_id", m_sDeviceID);
			query.Add("client_id", m_sClientID);
			query.Add("brand", m_sBrandName);

			// Program ids are added only once a card is selected. Before that, the refresh yields
			// a token that is not tied to any program.
			if (!string.IsNullOrEmpty(m_sCurrentProgramId)) {
				query.Add("program_id", m_sCurrentProgramId);
				query.Add("program_account_number", m_sCurrentProgramAcctNo);
				query.Add("product_id", m_sCurrentProductId);
			}

			SetCredentials("kkb", "secret");
			sResult = HttpPost(tokenUri.AbsoluteUri, "application/x-www-form-urlencoded", query.ToString());

			var jsTokenResp = _ProcessJsonResponse(sResult);

			m_sAccessToken = jsTokenResp.GetIfNotEmpty("access_token");
			m_sRefreshToken = jsTokenResp.GetIfNotEmpty("refresh_token");
			m_sScope = jsTokenResp.GetIfNotEmpty("scope");

			// set OAuth token on the bearer token authentication header
			SetBearerAuthentication(m_sAccessToken);
		}


		JsonObject _PostJson(string sEndpoint, JsonObject jsRequest, string sReferer = null)
		{
			HttpHeader[] vHeaders = null;

			if (!string.IsNullOrEmpty(sReferer)) {
				vHeaders = new HttpHeader[] { new HttpHeader("Referer", sReferer) };
			}

			// The endpoint is relative to the /api/ root. A leading slash would drop the /api/
			// part.
			var uri = new Uri(m_aApiUri, sEndpoint);

			string sResult = HttpPost(uri.AbsoluteUri, "application/json", jsRequest.ToString(), null, vHeaders);

			return _ProcessJsonResponse(sResult);
		}


		JsonObject _GetJson(string sEndpoint, UrlQueryParams aQuery = null)
		{
			var uri = new Uri(m_aApiUri, sEndpoint);
			string sResult;

			if (aQuery != null) {
				sResult = HttpGet(uri.AbsoluteUri, aQuery);
			}
			else {
				sResult = HttpGet(uri.AbsoluteUri);
			}

			return _ProcessJsonResponse(sResult);
		}


		/// <summary>
		/// Every API response must be a non-empty JSON object without an error field. Otherwise a
		/// ScraperException is thrown.
		/// </summary>
		JsonObject _ProcessJsonResponse(string sResponse)
		{
			JsonObject res = null;

			if (string.IsNullOrEmpty(sResponse)) {
				throw new ScraperException(new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionNewLbbCreditCard_ErrorNoResponse"), null));
			}

			if (!sResponse.StartsWith("{")) {
				throw new ScraperException(new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionNewLbbCreditCard_ErrorNoJsonResponse"), sResponse));
			}

			try {
				res = JsonObject.Parse(sResponse);

				var sError = res.GetIfNotEmpty("error");
				// errorMessage is preferred over error_description. Either may be null, and the
				// exception is raised only when error is set.
				var sMessage = res.GetIfNotEmpty("errorMessage") ?? res.GetIfNotEmpty("error_description");

				if (!string.IsNullOrEmpty(sError)) {
					throw new ScraperException(new ScraperResult(ScraperResultCode.ScraperFailure, sMessage, sResponse));
				}
			}
			catch (JsonException) {
				throw new ScraperException(new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionNewLbbCreditCard_ErrorInvalidJsonResponse"), sResponse));
			}

			return res;
		}


		static DateTime _ParseDate(string sDate)
		{
			var date = JsonDate.Parse(sDate);
			// Dates before 1970-01-02 become DateTime.MinValue. This treats the epoch zero date
			// the API sends for "no date" as unset.
			if (date < new DateTime(1970, 1, 2)) {
				date = DateTime.MinValue;		// 1970-01-01 is the zero date
			}
			return date;
		}


		static SepaStatementEntry _ConvertTransaction(JsonObject jsTransaction)
		{
			// we need to take the negative of the amount, as the value we get is from the perspective
			// of the cardholder (expenditure is positive)
			decimal amount = -jsTransaction.GetIfNotNaN<decimal>("euroAmount") / 100;
			bool booked = jsTransaction.GetBool("booked");  // true when transaction has been included in the invoice
			string sTransactionDate = jsTransaction.GetIfNotEmpty("transactionDate");
			string sBookingDate = jsTransaction.GetIfNotEmpty("bookingDate");
			var transDate = _ParseDate(sTransactionDate);
			var bookingDate = _ParseDate(sBookingDate);
			string sTransactionId = jsTransaction.GetIfNotEmpty("transactionId");
			string sDetails = jsTransaction.GetIfNotEmpty("details");
			int nBonusPoints = jsTransaction.GetIfNotNaN<int>("bonusPoints");
			int nBonusPoints2 = jsTransaction.GetIfNotNaN<int>("additionalBonusPoints");

			// construct SepaStatementEntry from transaction
			var oDetails = new SepaTransactionDetails();
			var oEntry = SepaStatementEntry.CreateEntry(oDetails);
			// Only the last 35 characters of the ID are kept. That is the most a SEPA transaction
			// identification can hold, and the tail is the most specific part.
			if (sTransactionId.Length > 35) {
				sTransactionId = sTransactionId.Substring(sTransactionId.Length - 35);
			}
			oDetails.TransactionIdentification = sTransactionId;
			oDetails.TransactionDateTime = transDate;
			oEntry.BookingDate = bookingDate;
			oEntry.StatusCode = booked ? SepaStatementEntryStatus.Booked : SepaStatementEntryStatus.Pending;
			oEntry.Amount.SetValue(amount);
			oEntry.Amount.Currency = "EUR";
			var vDetailLines = new List<string>();
			// Details are cut to 140 characters, the SEPA remittance line limit.
			vDetailLines.Add(SepaUtil.Trim(sDetails, 140));
			if (nBonusPoints != 0) {
				string sPoints;
				if (nBonusPoints2 != 0) {
					sPoints = nBonusPoints.ToString() + " + " + nBonusPoints2.ToString();
				}
				else {
					sPoints = nBonusPoints.ToString();
				}
				vDetailLines.Add(Txt.Format("ScraperSessionNewLbbCreditCard_BonusPoints", sPoints));
			}
			string sMaskedCardNo = jsTransaction.GetIfNotEmpty("shortCardNumber");
			if (!string.IsNullOrEmpty(sMaskedCardNo)) {
				vDetailLines.Add(sMaskedCardNo);
			}
			var objFrnTrans = jsTransaction["foreignTransaction"] as JsonObject;
			if (objFrnTrans != null) {
				// "foreignTransaction" : {
				//  	"currencyName" : "MXN",
				//  	"amount" : -45000,
				//  	"rate" : 21.9854
				// },
				string sCurrency = objFrnTrans.GetIfNotEmpty("currencyName");
				// The foreign amount's sign can differ from the euro amount's, so only its
				// magnitude is stored. For example, -45000 becomes 450.00 in the foreign currency.
				Decimal amount1 = Math.Abs(objFrnTrans.GetIfNotNaN<decimal>("amount")/100);
				// The instructed amount is set only for a currency code that SepaUtil accepts and
				// a nonzero amount. Otherwise the entry carries just the euro amount.
				if (SepaUtil.IsValidCurrencyCode(sCurrency) && amount1 > 0m) {
					oDetails.InstructedAmount.Amount = amount1;
					oDetails.InstructedAmount.Currency = sCurrency;
				}
			}
			oDetails.RemittanceInformation = string.Join(Environment.NewLine, vDetailLines);

			return oEntry;
		}

	}
}
