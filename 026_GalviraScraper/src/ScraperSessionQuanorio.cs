/*
 * Logs in to a card account web API, reads its balances and booked and pending transactions, and
 * lists and downloads monthly PDF statements, converting everything into Sepa objects. OnLogin
 * must run first: it creates a random client id, fetches a bearer token and caches both balances,
 * and every later request reuses that id, token and the login alias. HttpSendRequest adds the auth
 * headers to every call and decides which HTTP errors throw. Each JSON reply goes through
 * _CreateFailureResult, so an "error-code" field becomes a failure result. Session fields survive
 * restarts through OnLoad and OnSave.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Xml;

using Galvira.Interweb;
using Galvira.Json;
using Galvira.Sepa;

namespace Galvira.Scraper
{
	/// <summary>
	/// A session holds state for one login. Brand name and alias type are configuration: each goes
	/// into the URL path or the query string of every request.
	/// </summary>
	public class ScraperSessionQuanorio : ScraperSession
	{
		/// <summary>
		/// Start and end of the index range sent with the single transaction request; no further
		/// pages are requested.
		/// </summary>
		internal const string PAGINATION_START = "0";
		internal const string PAGINATION_END = "999";
		internal const string TRANSACTIONS_SELECT_BY = "booking_date";
		internal const string ALIAS_TYPE_EMAIL = "email";
		internal const string ALIAS_TYPE_LOADINGNUMBER = "loadingNumber";
		internal const string ALIAS_TYPE_LOGINNAME = "loginName";
		internal const string ALIAS_TYPE_MSISDN = "msisdn";
		internal const string INTERNET_ENDPOINT_REAL = "https://sps2c.quanorio.com/rest-api";
		internal const string INTERNET_ENDPOINT_TEST = "https://issproxy-test.quanorio.com/rest-api";
		internal const string INTERNET_ENDPOINT = INTERNET_ENDPOINT_REAL;

		// Login state:
		private  string  m_sClientID;
		/// <summary>
		/// Set only after a token reply parses; HttpSendRequest sends bearer auth only when this
		/// and the client id are both non-null.
		/// </summary>
		private  string  m_sAccessToken;
		/// <summary>
		/// Balances are read once at login and then served from memory by OnDownloadBalances and
		/// OnDownloadStatement.
		/// </summary>
		private  SepaBalance m_aBookedBalance;
		private  SepaBalance m_aOnlineBalance;
		// Config:
		private  string  m_sLoginAlias;
		private  string  m_sBrandName;
		private  string  m_sAliasType;

		public ScraperSessionQuanorio()
		{
			// Errors are left to the HttpSendRequest override below, which throws for most
			// statuses but lets a 403 reply through.
			this.ThrowOnHttpError = false;
		}

		// OVERRIDABLE METHODS:

		public override void OnLoad(JsonObject js)
		{
			// Each key repeats the field name that OnSave writes, so both methods must change
			// together when a field is added.
			m_sClientID = js.GetIfNotEmpty("m_sClientID");
			m_sAccessToken = js.GetIfNotEmpty("m_sAccessToken");
			m_aBookedBalance = ScraperJson.ConvertBalance((JsonObject)(JsonValue)js.GetIfNotEmpty("m_aBookedBalance"));
			m_aOnlineBalance = ScraperJson.ConvertBalance((JsonObject)(JsonValue)js.GetIfNotEmpty("m_aOnlineBalance"));
			m_sLoginAlias = js.GetIfNotEmpty("m_sLoginAlias");
			m_sBrandName = js.GetIfNotEmpty("m_sBrandName");
			m_sAliasType = js.GetIfNotEmpty("m_sAliasType");
		}

		public override void OnSave(JsonObject js)
		{
			js.SetIfNotEmpty("m_sClientID", m_sClientID);
			js.SetIfNotEmpty("m_sAccessToken", m_sAccessToken);
			js.SetIfNotEmpty("m_aBookedBalance", ScraperJson.ConvertBalance(m_aBookedBalance));
			js.SetIfNotEmpty("m_aOnlineBalance", ScraperJson.ConvertBalance(m_aOnlineBalance));
			js.SetIfNotEmpty("m_sLoginAlias", m_sLoginAlias);
			js.SetIfNotEmpty("m_sBrandName", m_sBrandName);
			js.SetIfNotEmpty("m_sAliasType", m_sAliasType);
		}

		public string BrandName
		{
			get
			{
				return m_sBrandName;
			}
			set
			{
				m_sBrandName = value;
			}
		}

		public string AliasType
		{
			get
			{
				return m_sAliasType;
			}
			set
			{
				m_sAliasType = value;
			}
		}

		/// <summary>
		/// Every request asks for JSON and, once logged in, carries the token and the matching
		/// client id. The base call is told never to throw. This method throws for status 400 and
		/// above, except 403. A 403 body is returned, so callers can read "error-code" from it.
		/// </summary>
		public override void HttpSendRequest(HttpRequest aRequest, bool fThrowOnHttpError)
		{
			aRequest.AddRequestHeader("Accept", "application/json");
			if (m_sClientID != null  &&  m_sAccessToken != null)
			{
				this.SetBearerAuthentication(m_sAccessToken);
				aRequest.AddRequestHeader("X-Authorization-Client-Id", m_sClientID);
			}
			base.HttpSendRequest(aRequest, false);
			if (aRequest.HttpStatus >= 400  &&  aRequest.HttpStatus != 403)
			{
				throw new Exception("HTTP " + aRequest.HttpStatus);
			}
		}

		public override ScraperResult OnLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
		{
			vAccts = null;

			// A new client id for each login. It is sent as client_id when the token is requested
			// and later in the client id header, so the token and the header use the same value.
			m_sClientID = Guid.NewGuid().ToString();
			m_sAccessToken = null;
			m_aBookedBalance = null;
			m_aOnlineBalance = null;
			m_sLoginAlias = null;

			// Squeeze is applied to the user id only; the password is sent exactly as entered.
			m_sLoginAlias = ScraperUtil.Squeeze((string)jsCredential["UserID"]);
			string sPassword =             (string)jsCredential["Password"];
			if (string.IsNullOrEmpty(m_sLoginAlias)  ||  string.IsNullOrEmpty(sPassword))
			{
				return  ScraperResult.Failure;
			}
			// For this brand the alias type comes from the alias itself: an all-digit alias such
			// as "12345678" is a loading number, and anything else is a login name. Other brands
			// keep whatever AliasType was set or loaded.
			if (m_sBrandName == "myquanorio2go")
			{
				this.AliasType = (SepaUtil.IsNumeric(m_sLoginAlias))? ALIAS_TYPE_LOADINGNUMBER: ALIAS_TYPE_LOGINNAME;
			}

			// Request access token:
			UrlQueryParams aQueryParams = new UrlQueryParams();
			aQueryParams.Add("client_id", m_sClientID);
			aQueryParams.Add("scope", "level1");
			// Only the token request uses the user name and password. It runs before
			// m_sAccessToken is set, so no bearer header is sent with it.
			this.SetCredentials(m_sLoginAlias, sPassword);
			string sResponse = this.HttpGet(INTERNET_ENDPOINT + "/" + m_sBrandName + "/token?" + aQueryParams);
			JsonObject js = JsonObject.Parse(sResponse);
			// A reply with an "error-code" field counts as a login failure here, not as a scraper
			// failure.
			ScraperResult aResult = _CreateFailureResult(js, ScraperResultCode.LoginFailure);
			if (aResult != null)
			{
				return aResult;
			}
			JsonValue jsTokens = js["token"];
			if (jsTokens == null  ||  jsTokens.JsonType != JsonType.Array)
			{
				return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBoon_BadResponseData"), sResponse);
			}
			// Only the first entry of the "token" array is used, and its "value" must be a string.
			JsonValue jsToken = jsTokens[0];
			if (jsToken == null  ||  jsToken.JsonType != JsonType.Object)
			{
				return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBoon_BadResponseData"), sResponse);
			}
			m_sAccessToken = (string)jsToken["value"];
			if (m_sAccessToken == null)
			{
				return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBoon_BadResponseData"), sResponse);
			}

			// Get account details and their balances:
			aQueryParams = new UrlQueryParams();
			aQueryParams.Add("aliasType", m_sAliasType);
			sResponse = this.HttpGet(INTERNET_ENDPOINT + "/v11/" + m_sBrandName + "/user/" + WebUtility.UrlEncode(m_sLoginAlias) + "?" + aQueryParams);
			js = JsonObject.Parse(sResponse);
			aResult = _CreateFailureResult(js, ScraperResultCode.LoginFailure);
			if (aResult != null)
			{
				return aResult;
			}
			// "account.balance" is read as one key. If it is missing, login still succeeds and
			// both balances stay null.
			JsonObject jsBalance = (JsonObject)js["account.balance"];
			if (jsBalance != null)
			{
				JsonObject jsTotal = (JsonObject)jsBalance["total-amount"];
				if (jsTotal == null)
				{
					return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBoon_BadResponseData"), sResponse);
				}
				string sTotalCurr = (string)jsTotal["currency"];
				decimal nTotalAmt = (decimal)jsTotal["value"];
				m_aBookedBalance = new SepaBalance(nTotalAmt, sTotalCurr, DateTime.Today, Sepa.SepaBalanceType.ClosingBooked);
				JsonObject jsOnline = (JsonObject)jsBalance["reserved-amount"];
				if (jsOnline != null)
				{
					decimal nOnlineAmt = (decimal)jsOnline["value"];
					// The available balance is the total minus the reserved amount. For example, a
					// total of 100.00 with 30.00 reserved gives 70.00. Both balances take the
					// total's currency and today's date.
					m_aOnlineBalance = new SepaBalance(nTotalAmt - nOnlineAmt, sTotalCurr, DateTime.Today, Sepa.SepaBalanceType.ClosingAvailable);
				}
			}

			return ScraperResult.Success;
		}

		public override ScraperResult OnDownloadBalances(out SepaBalance[] vaBalances, SepaAccount aAcct)
		{
			// Only the available balance is reported, and only when the reply to the login request
			// contained a reserved amount.
			if (m_aOnlineBalance != null)
			{
				vaBalances = new SepaBalance[1];
				vaBalances[0] = m_aOnlineBalance;
				return ScraperResult.Success;
			}
			vaBalances = null;
			return ScraperResult.NotSupported;
		}

		public override ScraperResult OnDownloadStatement(out SepaStatement aStmt, SepaAccount aAcct, DateTime tFromDate)
		{
			// Add booked balance from our login info, because we did not take the time to parse it from the statement:
			aStmt = new SepaStatement("Rpt");
			aStmt.Account = aAcct;
			aStmt.Balances.Add(m_aBookedBalance);

			// With no start date, the request covers the last 90 days, ending now.
			if (tFromDate == DateTime.MinValue)
			{
				tFromDate = DateTime.Today.AddDays(-90);
			}
			DateTime tNow = DateTime.UtcNow;

			// Request transaction list:
			UrlQueryParams aQueryParams = new UrlQueryParams();
			// The "s" format gives yyyy-MM-ddTHH:mm:ss with no zone marker. The start date is
			// converted to UTC first, so both ends of the range are UTC.
			aQueryParams.Add("from", tFromDate.ToUniversalTime().ToString("s"));
			aQueryParams.Add("to", tNow.ToString("s"));
			aQueryParams.Add("start", PAGINATION_START);
			aQueryParams.Add("end", PAGINATION_END);
			aQueryParams.Add("select-by", TRANSACTIONS_SELECT_BY);
			aQueryParams.Add("aliasType", m_sAliasType);

			string sResponse = this.HttpGet(INTERNET_ENDPOINT + "/" + m_sBrandName + "/user/" + WebUtility.UrlEncode(m_sLoginAlias) + "/transactions-lite-list?" + aQueryParams);
			JsonObject js = JsonObject.Parse(sResponse);
			// In this method and the two document methods below, an "error-code" reply is reported
			// as a scraper failure, not a login failure.
			ScraperResult aResult = _CreateFailureResult(js, ScraperResultCode.ScraperFailure);
			if (aResult != null)
			{
				return aResult;
			}
			JsonArray jsTransactions = (JsonArray)js["transactions"];
			// A reply with no "transactions" array still succeeds, and the statement then holds
			// only the booked balance.
			if (jsTransactions != null)
			{
				_InsertTransactions(aStmt, jsTransactions);
			}
			return ScraperResult.Success;
		}

		public override ScraperResult OnDownloadDocumentList(out JsonArray jsDocList, SepaAccount aAcct, DateTime tFromDate)
		{
			jsDocList = new JsonArray();

			// Set timespan to get all available documents
			TimeSpan aTimeSpan = new TimeSpan(360, 0, 0, 0);
			DateTime tFromPeriod = DateTime.Now.Subtract(aTimeSpan);
			DateTime tToPeriod = DateTime.Now;
			JsonObject jsBody = new JsonObject();
			// The filter is sent as a JSON body in a POST request. Unlike the other calls, the
			// period ends here are local times converted to UTC.
			jsBody.SetIfNotEmpty("unread-only", false);
			jsBody.SetIfNotEmpty("from-period", tFromPeriod.ToUniversalTime().ToString("s"));
			jsBody.SetIfNotEmpty("to-period", tToPeriod.ToUniversalTime().ToString("s"));
			string sBody = jsBody.ToString();

			UrlQueryParams aQueryParams = new UrlQueryParams();
			aQueryParams.Add("aliasType", m_sAliasType);
			string sResponse = this.HttpPost(INTERNET_ENDPOINT + "/" + m_sBrandName + "/user/" + WebUtility.UrlEncode(m_sLoginAlias) + "/account-statement-list?" + aQueryParams, "application/json", sBody);
			JsonObject js = JsonObject.Parse(sResponse);
			ScraperResult aResult = _CreateFailureResult(js, ScraperResultCode.ScraperFailure);
			if (aResult != null)
			{
				return aResult;
			}
			JsonValue jsDocs = js["account-statement-details"];
			if (jsDocs == null  ||  jsDocs.JsonType != JsonType.Array)
			{
				return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBoon_BadResponseData"), sResponse);
			}
			// Each statement becomes one entry keyed by the end of its period. For example, a
			// period ending in March gives ElctrncStmtYr = that year and ElctrncSeqNb = 3. The
			// "identifier" is kept so OnDownloadDocument can fetch the file.
			foreach (JsonObject jsDoc in (JsonArray)jsDocs)
			{
				DateTime tDate = Convert.ToDateTime((string)jsDoc["to-period"]);
				JsonObject jsDocEntry = new JsonObject();
				jsDocEntry["FileTp"] = "SPDF";
				jsDocEntry["CreDt"] = JsonDate.ToDateString(tDate);
				jsDocEntry["FileTtl"] = Txt.Get("ScraperSessionBoon_FileTitle");
				jsDocEntry["ElctrncStmtYr"] = tDate.Year;
				jsDocEntry["ElctrncSeqNb"] = tDate.Month;
				jsDocEntry["ElctrncStmtId"] = jsDoc["identifier"];
				jsDocList.Add(jsDocEntry);
			}
			return ScraperResult.Success;
		}

		public override ScraperResult OnDownloadDocument(out byte[] vbPDF, SepaAccount aAcct, JsonObject jsDoc)
		{
			vbPDF = null;
			if (jsDoc == null)
			{
				throw new ArgumentNullException();
			}
			// Only entries made by OnDownloadDocumentList carry ElctrncStmtId, so a document
			// object from anywhere else is refused.
			string sDocID = (string)jsDoc["ElctrncStmtId"];
			if (string.IsNullOrEmpty(sDocID))
			{
				throw new InvalidOperationException();
			}
			UrlQueryParams aQueryParams = new UrlQueryParams();
			aQueryParams.Add("aliasType", m_sAliasType);
			byte[] bResponse = this.HttpGetRaw(INTERNET_ENDPOINT + "/" + m_sBrandName + "/user/" + WebUtility.UrlEncode(m_sLoginAlias) + "/account-statement-search/" + sDocID + "?" + aQueryParams);
			// Statuses of 400 and above, other than 403, have already thrown in HttpSendRequest.
			// This branch handles 403 and any other status that is not 200. It decodes the body as
			// UTF-8 JSON to read the error. If the body has no error code, it returns a generic
			// failure.
			if (this.LastHttpStatus != 200)
			{
				ScraperResult aResult = _CreateFailureResult(JsonObject.Parse(Encoding.UTF8.GetString(bResponse)), ScraperResultCode.ScraperFailure);
				if (aResult != null)
				{
					return  aResult;
				}
				return ScraperResult.Failure;
			}
			vbPDF = bResponse;
			return ScraperResult.Success;
		}

		public override void OnLogout()
		{
			// Brand name and alias type are configuration and survive logout. Only the login state
			// and the alias are cleared.
			m_sClientID = null;
			m_sAccessToken = null;
			m_aBookedBalance = null;
			m_aOnlineBalance = null;
			m_sLoginAlias = null;
		}

		// PRIVATE METHODS:

		private static ScraperResult _CreateFailureResult(JsonObject jsErrorResponse, ScraperResultCode nResultCode)
		{
			// A null reply object counts as "no error". The same rule applies to any reply that
			// lacks "error-code", even one that has "error-message". A returned result carries the
			// error text and the whole reply JSON.
			if (jsErrorResponse == null)
			{
				return null;
			}
			string sErrorCode = (string)jsErrorResponse["error-code"];
			string sErrorText = (string)jsErrorResponse["error-message"];
			if (string.IsNullOrEmpty(sErrorCode))
			{
				// No error code, so no error
				return null;
			}

			return  new ScraperResult(nResultCode, sErrorText, jsErrorResponse.ToString());
		}

		/// <summary>
		/// Entries are sorted into booked and pending lists. Entries with any other status, and
		/// rejected transactions (which come back as null), are dropped.
		/// </summary>
		private void _InsertTransactions(SepaStatement aStmt, JsonArray jsTransactions)
		{
			List<SepaStatementEntry> aEntriesBooked = new List<SepaStatementEntry>();
			List<SepaStatementEntry> aEntriesPending = new List<SepaStatementEntry>();
			foreach (JsonObject jsTransaction in jsTransactions)
			{
				SepaStatementEntry aEntry = _CreateEntry(jsTransaction);
				if (aEntry != null)
				{
					switch (aEntry.StatusCode)
					{
						case SepaStatementEntryStatus.Booked:
							aEntriesBooked.Add(aEntry);
							break;
						case SepaStatementEntryStatus.Pending:
							aEntriesPending.Add(aEntry);
							break;
					}
				}
			}

			// Remove pending entries if they also exist as booked entries
			foreach (SepaStatementEntry aEntry in aEntriesBooked)
			{
				// A pending entry is treated as already booked when its first detail has the same
				// transaction timestamp as a booked entry's. Every pending entry that matches a
				// booked entry is removed.
				aEntriesPending.RemoveAll(delegate(SepaStatementEntry iEntry)
				{
					 return iEntry.TransactionDetails[0].TransactionDateTime == aEntry.TransactionDetails[0].TransactionDateTime;
				});
			}


			// Insert entries into statements while making sure all booked entries are sorted newest to oldest:
			foreach (SepaStatementEntry aEntry in aEntriesBooked)
			{
				// Booked entries are inserted with the flag set to true, and pending ones, after
				// them, with false.
				aStmt.Entries.InsertEntry(aEntry, true);
			}
			foreach (SepaStatementEntry aEntry in aEntriesPending)
			{
				aStmt.Entries.InsertEntry(aEntry, false);
			}
		}

		private  SepaStatementEntry  _CreateEntry(JsonObject jsTransaction)
		{
			SepaTransactionDetails aDetails = new SepaTransactionDetails();
			SepaStatementEntry aEntry = SepaStatementEntry.CreateEntry(aDetails);
			// The reference type goes into the entry's additional information. A type starting
			// with "REJECTED_" discards the whole transaction.
			string wReferenceId = (string)jsTransaction["reference-id"];
			aDetails.TransactionIdentification = wReferenceId;
			string wReferenceType = (string)jsTransaction["reference-type"];
			aEntry.AdditionalEntryInformation = wReferenceType;
			if (wReferenceType.StartsWith("REJECTED_"))
			{
				return  null;
			}

			string sBooked = jsTransaction.GetIfNotEmpty("booking-date");
			string sTransaction = jsTransaction.GetIfNotEmpty("transaction-date");
			// A booking date makes the entry booked; without one it is pending. Both timestamps
			// are parsed as XML dateTime values and converted to local time.
			if (!string.IsNullOrEmpty(sBooked))
			{
				DateTime tBooked = XmlConvert.ToDateTime(sBooked, XmlDateTimeSerializationMode.Local);
				aEntry.BookingDate = tBooked;
				aEntry.Status = "BOOK";
			}
			else
			{
				aEntry.Status = "PDNG";
			}
			if (!string.IsNullOrEmpty(sTransaction))
			{
				DateTime tTransaction = XmlConvert.ToDateTime(sTransaction, XmlDateTimeSerializationMode.Local);
				aDetails.TransactionDateTime = tTransaction;
			}

			bool isCredit = (bool)jsTransaction["is-credit"];
			JsonValue jsAmount = (JsonObject)jsTransaction["amount"];
			decimal   amount   = (decimal)jsAmount["value"];
			string    currency = (string)jsAmount["currency"];
			aEntry.Amount.Amount = amount;
			aEntry.Amount.CreditDebitIndicator = isCredit ? SepaCreditDebitIndicator.Credit : SepaCreditDebitIndicator.Debit;
			aEntry.Amount.Currency = currency;
			// "details" holds JSON text inside a string, so it is parsed a second time. Card data
			// is looked for under "transactionDetails" first and then under
			// "authorizationDetails". If neither is present, the entry keeps only its amount,
			// dates and references.
			string jsRemainder = (string)jsTransaction["details"];
			if (jsRemainder != null)
			{
				JsonObject jsDetails = JsonObject.Parse(jsRemainder);
				JsonValue jsTransactionDetails = jsDetails["transactionDetails"];
				if (jsTransactionDetails == null)
				{
					jsTransactionDetails = jsDetails["authorizationDetails"];
				}
				if (jsTransactionDetails != null)
				{
					string sMerchant = (string)jsTransactionDetails["merchant"];
					if (sMerchant == null)
					{
						sMerchant = (string)jsTransactionDetails["merchantName"];
					}
					string sMerchantCity = (string)jsTransactionDetails["merchantCity"];
					string[] vsAddress = null;
					if (!string.IsNullOrEmpty(sMerchantCity))
					{
						vsAddress = new string[]{ ScraperUtil.Trim(sMerchantCity, 70) };
					}
					string sMerchantCountry = (string)jsTransactionDetails["merchantCountry"];
					if (!SepaUtil.IsValidCountryCode(sMerchantCountry))
					{
						sMerchantCountry = null;
					}
					string sSender = (string)jsTransactionDetails["sender"];
					// The counterparty name is the merchant, or "merchantName", or else the
					// sender, cut to 70 characters. The merchant city becomes the only address
					// line, and an invalid country code becomes null.
					string sPartner = ScraperUtil.Trim(sMerchant ?? sSender, 70);
					string sIban = (string)jsTransactionDetails["iban"];
					// For a debit the counterparty is the creditor, and for a credit it is the
					// debtor. A value that passes SepaIBAN.IsValid goes into IBAN, and any other
					// value, null included, goes into OtherId.
					if (!isCredit)
					{
						aDetails.Creditor.Name = sPartner;
						aDetails.Creditor.PostalAddress.Country = sMerchantCountry;
						aDetails.Creditor.PostalAddress.AddressLines = vsAddress;
						if (SepaIBAN.IsValid(sIban))
						{
							aDetails.CreditorAccount.IBAN = new SepaIBAN(sIban);
						}
						else
						{
							aDetails.CreditorAccount.OtherId = sIban;
						}
					}
					else
					{
						aDetails.Debtor.Name = sPartner;
						aDetails.Debtor.PostalAddress.Country = sMerchantCountry;
						aDetails.Debtor.PostalAddress.AddressLines = vsAddress;
						if (SepaIBAN.IsValid(sIban))
						{
							aDetails.DebtorAccount.IBAN = new SepaIBAN(sIban);
						}
						else
						{
							aDetails.DebtorAccount.OtherId = sIban;
						}
					}

					{
						JsonObject jsOriginalAmount = (JsonObject)jsTransactionDetails["originalAmount"];
						if (jsOriginalAmount != null)
						{
							decimal nAmount = (decimal)jsOriginalAmount["value"];
							string sCurr = (string)jsOriginalAmount["currency"];
							// The original amount and the fee are copied only when they are
							// non-zero, so a zero fee leaves the charges empty.
							if (nAmount != decimal.Zero)
							{
								aDetails.InstructedAmount.Amount = nAmount;
								aDetails.InstructedAmount.Currency = sCurr;
							}
						}
					}

					{
						JsonObject jsTotalFee = (JsonObject)jsTransactionDetails["totalFee"];
						if (jsTotalFee != null)
						{
							decimal nAmount = (decimal)jsTotalFee["value"];
							string sCurr = (string)jsTotalFee["currency"];
							if (nAmount != decimal.Zero)
							{
								aDetails.Charges.TotalChargesAndTaxAmount.Amount = nAmount;
								aDetails.Charges.TotalChargesAndTaxAmount.Currency = sCurr;
							}
						}
					}

					// "mandateInfo.mandateId" is read as one key. The authorization id is stored
					// as additional transaction information. The usage text is cut to 140
					// characters to become the remittance information.
					aDetails.MandateIdentification = (string)jsTransactionDetails["mandateInfo.mandateId"];
					aDetails.Creditor.CreditorSchemeIdentification = (string)jsTransactionDetails["creditorId"];
					string sCtgyPurp = (string)jsTransactionDetails["authorizationId"];
					aDetails.AdditionalTransactionInformation = sCtgyPurp;
					string sRef = (string)jsTransactionDetails["usage"];
					aDetails.RemittanceInformation = ScraperUtil.Trim(sRef, 140);
				}
			}

			return aEntry;
		}

	}
}
