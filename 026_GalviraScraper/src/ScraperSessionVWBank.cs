/*
 * Automates a banking web API over JSON for login, balances, statements and archived documents.
 * OnLogin posts the credentials and, if the server wants a second factor, picks push TAN or photo
 * TAN and returns a challenge. OnContinueLogin then completes that factor, executes authentication
 * and loads the account list that the balance, statement and document calls rely on.
 * HttpSendRequest handles every request: it re-sends the latest Authorization header and stores
 * the X-CHALLENGES header, which the login methods read. OnLogin and OnLogout reset all session
 * fields through _Clear.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using Galvira.Json;
using Galvira.Sepa;
using System.Xml;

using Galvira.Interweb;
using Galvira.Crypto;

///////////////////////////////////////////////////////////////////////////////

namespace Galvira.Scraper
{
	///<summary>
	///Implements HTTPS automation for VW Bank:
	/// https://www.volkswagenbank.de/
	///</summary>
	public class ScraperSessionVWBank : ScraperSession
	{		
		#region Constants

		/// <summary>
		/// Base address that _GetJson and _PostJson put in front of relative paths, and that the
		/// four full URLs below extend.
		/// </summary>
		const string			SERVICES_BANKING_URL = "https://services.banking.volkswagenbank.de/";
		
		const string			ACCOUNTLIST_URL 		= SERVICES_BANKING_URL + "AccountListService/accountlist";
		const string			CASHFLOWLIST_URL 		= SERVICES_BANKING_URL + "CashFlowService/cashflow/list/get";
		const string			DOCUMENTLIST_URL 		= SERVICES_BANKING_URL + "MailboxService/archivedocumentinfos";
		const string			GETDOCUMENT_URL 		= SERVICES_BANKING_URL + "MailboxService/archivedocument";

		/// <summary>
		/// Stored in m_sAuthorizationChallenge when no second factor is needed; OnContinueLogin
		/// only needs the field to be non-null.
		/// </summary>
		const string			NO_CHALLENGE 			= "no_challenge";		

		/// <summary>
		/// Copied into MaxStatementDays by the constructor; OnDownloadStatement moves earlier start
		/// dates up to today minus this many days.
		/// </summary>
		const int				MAXSTATEMENTDAYS		= 396;

		#endregion

		#region Private Enums

		/// <summary>
		/// Set by OnLogin and read by OnContinueLogin to choose how the challenge is answered.
		/// </summary>
		private enum SecondFactor
		{
			None,
			PushTAN,
			PhotoTAN
		}

		private enum AsyncPushTanState
		{
			None,
			Waiting,
			Failed,
			Completed
		}

		#endregion

		#region Private Members

		/// <summary>
		/// Accounts array from the account list response; OnDownloadBalances reads its cached
		/// balances, so those values date from login.
		/// </summary>
		JsonArray				m_jsAccountArray;
		/// <summary>
		/// CreditCards array from the same response, searched by _FindCreditCardNumber; stays null
		/// if the response has no such array.
		/// </summary>
		JsonArray				m_jsCreditCardsArray;
		/// <summary>
		/// Entries pairing a masked card number with an account number, added by _AddAcctToList and
		/// searched by _GetInternalAccountNumber.
		/// </summary>
		JsonArray				m_jsCreditCardAccountList;
		
		/// <summary>
		/// Latest Authorization value taken from any response by HttpSendRequest, then sent on
		/// every later request.
		/// </summary>
		string					m_sAuthorizationHeader;
		/// <summary>
		/// Parsed X-CHALLENGES response header. OnLogin checks it for PushTan and PhotoTan keys,
		/// and OnContinueLogin wraps one of its entries into the X-KEYS header.
		/// </summary>
		JsonObject				m_jsChallengesHeader;

		SecondFactor			m_nSecondFactor;
		/// <summary>
		/// Key of the pending challenge. It is null after _Clear, and in that state OnContinueLogin
		/// throws.
		/// </summary>
		string					m_sAuthorizationChallenge;

		#endregion

		#region Construction

		///<summary>
		///Constructor
		///</summary>
		public ScraperSessionVWBank()
		{
			MaxStatementDays = MAXSTATEMENTDAYS;
			// Tracing is on by default; OnLogin turns it off only around the request that carries
			// the password.
			TraceOptions = HttpClientTraceOptions.All;
		}

		#endregion
		
		#region Private Methods

		/// <summary>
		/// Turns one account object into a SepaAccount and appends it. For a credit card whose
		/// number is found, it instead records the card mapping and calls AddCardDetails, and adds
		/// nothing to the list. An account with neither an account number nor a parseable IBAN is
		/// also left out.
		/// </summary>
		private void _AddAcctToList(JsonObject jsAccount, List<SepaAccount> vAcctsList)
		{
			SepaAccount				acct = new SepaAccount(); // "CACC"
			
			string ownerName;
			JsonArray owners = jsAccount.HasOwnProperty("Owners") ? jsAccount["Owners"] as JsonArray : null;
			if(owners != null)
			{
				// Only the first owner's first and last names are used, joined with a space.
				JsonObject owner = owners[0] as JsonObject;
				ownerName = owner.GetIfNotEmpty("FirstName") + " " + owner.GetIfNotEmpty("LastName");
			}
			else
			{
				// Without an Owners array, the account Description stands in as the owner name.
				ownerName = jsAccount.GetIfNotEmpty("Description");
			}

			string acctNumber = jsAccount.GetIfNotEmpty("AccountNumber");
			string category = jsAccount.GetIfNotEmpty("Category");

			// Is it a credit card?
			if(string.IsNullOrEmpty(category) == false && category.Contains("CreditCard"))
			{
				// The card account's AccountNumber is matched against RelatedAccountNumber in the
				// CreditCards array.
				string cardNumber = _FindCreditCardNumber(acctNumber);

				if(string.IsNullOrEmpty(cardNumber) == false)
				{
					// Example: a 16-character number 1234567890123456 becomes 123456******3456.
					string maskedCardNumber = _MaskCardNumber(cardNumber);

					JsonObject cardInfo = new JsonObject();
					cardInfo["masked_credit_card_number"] = maskedCardNumber;
					cardInfo["account_number"] =            acctNumber;
					// This stored pair lets later calls, which receive the masked card number,
					// find the account number the services expect.
					m_jsCreditCardAccountList.Add(cardInfo);

					// AddCardDetails gets the account number, owner name and masked number; the
					// return then skips building a SepaAccount for the card.
					AddCardDetails(acctNumber, ownerName, maskedCardNumber);

					return;
				}

				// else just pretend that this is a normal account (this may be wrong, but users tried it and it worked)
				TraceLine(TraceLevel.Info, Txt.Format("ScraperSessionVWBank_ErrorCreditCardNumberNotFound", acctNumber));
			}

			// The owner name is trimmed to 70 characters; a null name stays null.
			acct.Owner.Name = ScraperUtil.NullTrim(ownerName, 70);
			acct.Name =       (string)jsAccount["ProductName"];
			acct.Currency =   (string)jsAccount["Currency"];
			acct.Servicer.BIC =  SepaBIC.TryCapture((string)jsAccount["Bic"]);
			acct.Servicer.Name = (string)jsAccount["BankName"];
			
			// BUG in SepaAccount::IBAN, because the setter also sets OtherId to the same value we must set the OtherId explicitly
			SepaIBAN acctIBAN = SepaIBAN.TryCapture((string)jsAccount["Iban"]);

			// Skips the account when there is no account number and the IBAN could not be
			// captured.
			if(string.IsNullOrEmpty(acctNumber) == false || acctIBAN.IsNull == false)
			{
				// The IBAN is used when there is no account number, or when AcctNoCompare matches
				// the number against the account number inside the IBAN. Otherwise the plain
				// number goes into OtherId.
				if(string.IsNullOrEmpty(acctNumber) ||
				    ScraperUtil.AcctNoCompare(acctNumber, acctIBAN.AcctNo))
				{
					acct.IBAN =    acctIBAN;
					acct.TypeCode = "CACC";
				}
				else
				{
					// OtherId is the value that balance, statement and document calls fall back to
					// when GermanAcctNo is empty.
					acct.OtherId = acctNumber;
				}

				vAcctsList.Add(acct); // add acct to list
			}
		}

		/// <summary>
		/// For whatever we need the credit card number, but the list of accounts we retrieve after the successful login procedure only has a reference to the real account number.
		/// So we have to store the credit card account list, and use it to look up the cardnumber.
		/// </summary>
		/// <param name="sRelatedAccountNumber">sRelatedAccountNumber is the a field from the credit card accounts list, this field references the related account</param>
		/// <returns>the MainCard cardnumber from the credit card list</returns>
		private string _FindCreditCardNumber(string sRelatedAccountNumber)
		{
			// Until the account list has been loaded there is nothing to search, so the result is
			// null.
			if(m_jsCreditCardsArray == null) return null;

			string cardNumber = null;

			// Only the first card with a matching related account and Kind MainCard counts; other
			// card kinds are passed over.
			foreach(JsonObject credit_card in m_jsCreditCardsArray)
			{
				if(credit_card.GetIfNotEmpty("RelatedAccountNumber") == sRelatedAccountNumber &&
				   credit_card.GetIfNotEmpty("Kind") == "MainCard")
				{
					cardNumber = credit_card.GetIfNotEmpty("Number");
					break;
				}
			}

			return cardNumber;
		}

		/// <summary>
		/// For credit cards we have to use a different account number which won't work for the other services.
		/// So we have to store the mapping from the credit card account number (which is used for the AccountList service) and the actual account number (used everywhere else).
		/// </summary>
		/// <param name="sCardNumber">Card number used for the lookup. As we've stored the masked card number, we have to remask it before the lookup.</param>
		/// <returns>the internal account number</returns>
		private string _GetInternalAccountNumber(string sCardNumber)
		{
			// Before login there is no mapping list. Numbers under ten characters are rejected
			// because _MaskCardNumber keeps six leading and four trailing characters.
			if(m_jsCreditCardAccountList == null) return null;
			if(string.IsNullOrEmpty(sCardNumber) || sCardNumber.Length < 10) return null;

			string account_number = null;
			// Masking is idempotent: 123456******3456 masks to itself, so both full and
			// already-masked numbers find the stored entry.
			string maskedCardNumber = _MaskCardNumber(sCardNumber);

			foreach(JsonObject credit_card in m_jsCreditCardAccountList)
			{
				if(maskedCardNumber == credit_card.GetIfNotEmpty("masked_credit_card_number"))
				{
					account_number = credit_card.GetIfNotEmpty("account_number");
					break;
				}
			}

			return account_number;
		}

		private string _MaskCardNumber(string sCardNumber)
		{
			// Keeps the first six and the last four characters and puts exactly six asterisks
			// between them, whatever the input length. The length check is left to the caller.
			return string.Concat(sCardNumber.Substring(0, 6), "******", sCardNumber.Substring(sCardNumber.Length - 4));
		}

		/// <summary>
		/// Maps one cashflow object to a statement entry, or returns null when neither CreditAmount
		/// nor DebitAmount is set. The ReferenceAccount counterparty becomes the debtor on credits
		/// and the creditor on debits.
		/// </summary>
		private static SepaStatementEntry _ProduceEntry(JsonObject jsTransaction)
		{
			string creditAmount = jsTransaction.GetIfNotEmpty("CreditAmount");
			string debitAmount  = jsTransaction.GetIfNotEmpty("DebitAmount");
			string currency     = jsTransaction.GetIfNotEmpty("Currency");

			SepaTransactionDetails details = new SepaTransactionDetails();
			SepaStatementEntry entry = SepaStatementEntry.CreateEntry(details);

			// Without a ReferenceAccount, the counterparty gets a null IBAN, a null BIC and no
			// name.
			JsonObject reference = jsTransaction["ReferenceAccount"] as JsonObject;
			SepaIBAN     iban;
			SepaBIC      bic;
			string       holder;

			if(reference != null)
			{
				holder = ScraperUtil.NullTrim(reference.GetIfNotEmpty("AccountHolder"), 70);
				iban   = SepaIBAN.TryCapture(reference.GetIfNotEmpty("Iban"));
				bic    = SepaBIC.TryCapture(reference.GetIfNotEmpty("Bic"));
			}
			else
			{
				holder = null;
				iban   = SepaIBAN.NullIBAN;
				bic    = SepaBIC.NullBIC;
			}

			// CreditAmount is checked first, so an object with both amounts becomes a credit.
			if(string.IsNullOrEmpty(creditAmount) == false)
			{
				// Parses with a dot as the decimal point, so "1234.56" gives 1234.56.
				entry.Amount.Amount = ScraperUtil.ParseValue(creditAmount, ScraperDecimalFormat.US); // delimiter=".",group="";
				entry.Amount.Currency = currency;
				entry.Amount.CreditDebitIndicator = SepaCreditDebitIndicator.CRDT;
				details.Debtor.Name = ScraperUtil.NullTrim(holder, 70);
				details.DebtorAccount.IBAN = iban;
				details.DebtorAgent.BIC = bic;
			}
			else if(string.IsNullOrEmpty(debitAmount) == false)
			{
				entry.Amount.Amount = ScraperUtil.ParseValue(debitAmount, ScraperDecimalFormat.US); // delimiter=".",group="";
				entry.Amount.Currency = currency;
				entry.Amount.CreditDebitIndicator = SepaCreditDebitIndicator.DBIT;
				details.Creditor.Name = ScraperUtil.NullTrim(holder, 70);
				details.CreditorAccount.IBAN = iban;
				details.CreditorAgent.BIC = bic;

				// Mandate id and creditor scheme id are read only for debits, each trimmed to 35
				// characters.
				string mandateId =        jsTransaction.GetIfNotEmpty("MandateId");
				string creditorSchemeId = jsTransaction.GetIfNotEmpty("UniqueCreditorId");

				details.MandateIdentification    = ScraperUtil.NullTrim(mandateId, 35);
				details.Creditor.CreditorSchemeIdentification = ScraperUtil.NullTrim(creditorSchemeId, 35);
			}
			else return null; // e.g. just a header

			// Dates
			string postingDate = jsTransaction.GetIfNotEmpty("PostingDate");
			if(string.IsNullOrEmpty(postingDate) == false)
			{
				// XmlConvert expects an XML Schema date or date-time and throws FormatException on
				// anything else; the value is converted to local time.
				entry.BookingDate = XmlConvert.ToDateTime(postingDate, XmlDateTimeSerializationMode.Local);
			}

			string valueDate = jsTransaction.GetIfNotEmpty("ValueDate");
			if(string.IsNullOrEmpty(valueDate) == false)
			{
				entry.ValueDate = XmlConvert.ToDateTime(valueDate, XmlDateTimeSerializationMode.Local);
			}

			// Notes of type EndToEndReference go to EndToEndId, trimmed to 35 characters. Every
			// other non-empty note becomes one remittance line of up to 140 characters.
			JsonArray jsNotes = jsTransaction["PaymentNotes"] as JsonArray;
			List<string> vsLines = new List<string>();
			if(jsNotes != null)
			{
				foreach (JsonObject jsNote in jsNotes)
					{
						string sText = jsNote.GetIfNotEmpty("Text");
						if(string.IsNullOrEmpty(sText) == false)
						{
							// Some ugliness to deal with the end-to-end reference type, that should go to its proper place
							if("EndToEndReference" == jsNote.GetIfNotEmpty("Type"))
							{
								details.EndToEndId = ScraperUtil.Trim(sText, 35);
							}
							else
							{
								vsLines.Add(ScraperUtil.Trim(sText, 140));
							}
						}
					}
			}

			// Notes "A" and "B" give "A", a newline, then "B"; with no notes the remittance text
			// is an empty string.
			details.RemittanceInformation = string.Join(Environment.NewLine, vsLines);

			string description = jsTransaction.GetIfNotEmpty("TransactionTypeDescription");
			// The transaction type description is trimmed to 500 characters.
			entry.AdditionalEntryInformation = ScraperUtil.NullTrim(description, 500);

			return entry;
		}

		/// <summary>
		/// Copies the caller's headers, adds the client info header and casts the parsed reply to
		/// JsonObject. A reply that is not a JSON object fails the cast.
		/// </summary>
		private JsonObject _GetJson(string sPath, UrlQueryParams aQuery, params HttpHeader[] vHttpHeaders)
		{
			List<HttpHeader> headers = new List<HttpHeader>(vHttpHeaders);
			headers.Add(new HttpHeader("X-CLIENT-INFO", "{\"ClientType\":\"Browser\"}"));

			return (JsonObject)HttpGetJson(SERVICES_BANKING_URL + sPath, aQuery , headers.ToArray());
		}

		/// <summary>
		/// POST counterpart of _GetJson, with the same headers and the same cast.
		/// </summary>
		private JsonObject _PostJson(string sPath, JsonValue jsRequest, params HttpHeader[] vHttpHeaders)
		{
			List<HttpHeader> headers = new List<HttpHeader>(vHttpHeaders);
			headers.Add(new HttpHeader("X-CLIENT-INFO", "{\"ClientType\":\"Browser\"}"));

			return (JsonObject)HttpPostJson(SERVICES_BANKING_URL + sPath, jsRequest, headers.ToArray());
		}

		/// <summary>
		/// Maps the response Status to a ScraperResult. AuthorizationPending counts as success
		/// here, so callers that poll must check the raw status themselves, as OnContinueLogin
		/// does. A missing or unknown status falls to the default branch and gets nResultCode plus
		/// the raw JSON.
		/// </summary>
		private ScraperResult _BuildResult(JsonObject jsResponse, 
			ScraperResultCode nResultCode = ScraperResultCode.ScraperFailure)
		{
			ScraperResult result;

			string status            = jsResponse.GetIfNotEmpty(@"Status");
			string statusDescription = jsResponse.GetIfNotEmpty(@"StatusDescription");

			switch(status)
			{
					case @"Success":
					case @"AuthorizationPending":
					case @"TransactionConfirmed":

						result = ScraperResult.Success;
						break;

					case @"CancelledByUser":

						// If the response has no StatusDescription, a localized text is used as
						// the message.
						result = new ScraperResult(nResultCode, 
							statusDescription ?? Txt.Get("ScraperSessionVWBank_CancelledByUser"),
							jsResponse.ToString());
						break;

					// A device-activation hint is treated as success and does not stop the flow.
					case @"SecondFactorAuthenticationDeviceShouldBeActivated":

						result = ScraperResult.Success;
						break;

					case @"SecondFactorAuthenticationRequired":
					case @"SecondFactorAuthenticationRequiredOrNewDeviceMustBeActivated":

						// The login flow reacts to this code by starting second-factor selection.
						result = new ScraperResult(ScraperResultCode.ChallengeResponseNeeded, null, null);
						break;

					case @"WrongCredentials":

						result = new ScraperResult(
							ScraperResultCode.WrongCredentials, 
							statusDescription,
							jsResponse.ToString());
						break;

					default:

						result = new ScraperResult(
							nResultCode, 
							statusDescription,
							jsResponse.ToString());

						break;
			}

			return result;
		}

		/// <summary>
		/// Resets every session field. Since the challenge key returns to null, OnContinueLogin
		/// throws until OnLogin runs again.
		/// </summary>
		private void _Clear()
		{
			m_jsAccountArray          = null;
			m_jsCreditCardsArray      = null;
			m_jsCreditCardAccountList = null;

			m_jsChallengesHeader = null;
			m_sAuthorizationHeader = null;
			m_sAuthorizationChallenge = null;
			m_nSecondFactor = SecondFactor.None;
		}

		#endregion

		/// <summary>
		/// Checks the credentials and returns either success, a failure or a challenge for the
		/// chosen second factor. Second-factor selection reads m_jsChallengesHeader, which
		/// HttpSendRequest fills from the credential-check response.
		/// </summary>
		public override ScraperResult OnLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
		{
			vAccts = null;

			string sUserId   = jsCredential.GetIfNotEmpty(CREDENTIAL_USERID);
			string sPassword = jsCredential.GetIfNotEmpty(CREDENTIAL_PASSWORD);

			if(string.IsNullOrEmpty(sUserId) || string.IsNullOrEmpty(sPassword))
			{
				// Returns before any request is sent and before the session is reset.
				return ScraperResult.Failure;
			}

			_Clear();

			// Authenticate by posting login credentials to AuthenticationService
			JsonObject jsRequest = new JsonObject();
			jsRequest["UserName"] = sUserId;
			jsRequest[CREDENTIAL_PASSWORD] = sPassword;

			// Tracing is switched off for this request only, so the request holding the password
			// is not written to the trace.
			TraceOptions = HttpClientTraceOptions.None;
			JsonObject jsResponse = _PostJson(@"AuthenticationService/authentication/check", jsRequest);
			TraceOptions = HttpClientTraceOptions.All;

			// Success?
			ScraperResult result = _BuildResult(jsResponse, ScraperResultCode.LoginFailure);

			// Only this code leads to second-factor selection. Other failures return with the
			// challenge key still null, so OnContinueLogin cannot be called.
			if(result.Code == ScraperResultCode.ChallengeResponseNeeded)
			{
				// * A server-side load balancing mechanism may corrupt the "defaultAuthorization" value.
				// * So we try to get the server's default authorization, used for transaction authorizations,
				// * from the API (DataStoreService/items?category=preferences) instead.

				jsResponse = _GetJson(@"DataStoreService/items?category=preferences", null);
				result = _BuildResult(jsResponse, ScraperResultCode.LoginFailure);
				if(!result.IsSuccess) return result;

				// Each item with Key "infos" holds JSON text whose defaultAuthorization names the
				// preferred factor; a later match overwrites an earlier one.
				JsonArray jsPrefs = jsResponse["Items"] as JsonArray;

				string sDefaultAuthorization = null;

				foreach(JsonObject jsPref in jsPrefs)
				{
					if((string)jsPref["Key"] == "infos")
					{
						JsonObject jsInfo = new JsonObject();
						jsInfo.ParseJson((string)jsPref["JsonData"]);
						sDefaultAuthorization = jsInfo.GetIfNotEmpty(@"defaultAuthorization");
					}
				}

				// InfosService reports which factors are activated. Without
				// AuthorizationActivationInfos the login ends with the result built from that
				// response.
				jsResponse = _GetJson(@"InfosService/infos", null);
				if(jsResponse == JsonValue.Null || !jsResponse.HasOwnProperty("AuthorizationActivationInfos"))
				{
					result = _BuildResult(jsResponse, ScraperResultCode.LoginFailure);
					return result;
				}

				// Check available second factors, set precedence
			
				bool bPushTan=false, bPhotoTan=false;

				JsonArray jsActivs = jsResponse[@"AuthorizationActivationInfos"] as JsonArray;
				foreach(JsonObject jsActiv in jsActivs)
				{
					// A factor is usable only if it is Activated and the challenges header also
					// has a key for it.
					if((string)jsActiv[@"Type"]==@"PushTan")
					{
						bPushTan = (string)jsActiv[@"Status"]==@"Activated" &&
							m_jsChallengesHeader.HasOwnProperty(@"PushTan");
					}
					else if((string)jsActiv[@"Type"]==@"PhotoTan")
					{
						bPhotoTan = (string)jsActiv[@"Status"]==@"Activated" &&
							m_jsChallengesHeader.HasOwnProperty(@"PhotoTan");
					}
				}

				// With both factors usable, the preference decides. A preference naming neither
				// clears both, and the login then fails in the else branch. With no preference,
				// push TAN wins because it is tested first.
				if(bPushTan && bPhotoTan && !string.IsNullOrEmpty(sDefaultAuthorization))
				{
					bPushTan = sDefaultAuthorization==@"PushTan";
					bPhotoTan = sDefaultAuthorization==@"PhotoTan";
				}

				if(bPushTan)
				{
					m_nSecondFactor = SecondFactor.PushTAN;
					m_sAuthorizationChallenge = m_jsChallengesHeader.GetIfNotEmpty(@"PushTan.AuthorizationChallengeKey");

					JsonObject jsPushTanRequest = new JsonObject();
					jsPushTanRequest[@"RequestKey"] = m_sAuthorizationChallenge;
					// Sends the push without waiting for the user; the response is ignored, and
					// OnContinueLogin polls the state later.
					jsPushTanRequest[@"WaitForUserInteraction"] = false;
					_PostJson(@"PushTanService/transaction/authorize", jsPushTanRequest);
					// A NoTAN challenge carries only a prompt, since the user confirms on the
					// device.
					result = new ScraperResult(ScraperResultChallengeType.NoTAN,
						Txt.Get(@"ScraperSessionVWBank_PushTanPrompt"), null);
				}
				else if(bPhotoTan)
				{
					m_nSecondFactor = SecondFactor.PhotoTAN;
					m_sAuthorizationChallenge = m_jsChallengesHeader.GetIfNotEmpty(@"PhotoTan.ChallengeImageKey");

					UrlQueryParams aQuery = new UrlQueryParams();
					aQuery.Add(@"challengeImageKey", m_sAuthorizationChallenge);

					// The challenge image is fetched with the image key taken from the challenges
					// header.
					jsResponse = _GetJson(@"PhotoTanService/authorization/imagedata", aQuery);
					result = _BuildResult(jsResponse, ScraperResultCode.LoginFailure);
					if(!result.IsSuccess) return result;

					// Decode the PNG challenge

					JsonObject jsImage = jsResponse[@"AuthorizationImage"] as JsonObject;
					if(jsImage==null) return new ScraperResult(ScraperResultCode.ScraperFailure, null, jsResponse.ToString());
					string sImageBase64Encoded = jsImage.GetIfNotEmpty(@"Content");
					// The Base64 Content is decoded to bytes, and those bytes become the image
					// challenge.
					result = new ScraperResult(ScraperResultChallengeType.Image, 
						Txt.Get(@"ScraperSessionVWBank_PhotoTanPrompt"), Convert.FromBase64String(sImageBase64Encoded));
				}
				else
				{
					// No second factor available for this client
					result = new ScraperResult(ScraperResultCode.LoginFailure, null, jsResponse.ToString());
				}
			}
			else if(result.IsSuccess)
			{
				// No second factor needed for this client
				m_nSecondFactor = SecondFactor.None;
				m_sAuthorizationChallenge = NO_CHALLENGE; // Dummy value to indicate SecondFactor.None
			}

			return result;
		}

		/// <summary>
		/// Answers the challenge from OnLogin, then executes authentication and loads the accounts.
		/// For push TAN it may return a NoTAN challenge again while the push is pending, and the
		/// caller is expected to call again.
		/// </summary>
		public override ScraperResult OnContinueLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
		{
			// OnLogin must have set a challenge key first, either a real key or NO_CHALLENGE.
			if(m_sAuthorizationChallenge == null) throw new InvalidOperationException();

			vAccts = null;

			JsonObject jsResponse;
			ScraperResult result;
			// One-element array that the push and photo branches fill with the X-KEYS header for
			// the execute call.
			HttpHeader[] headers = new HttpHeader[1];

			// Handle challenge response
			// Below, either call the appropriate confirmation service to fetch
			// the challenge response, then authorize,
			// or authorize with the user's manual challenge response

			if(m_nSecondFactor==SecondFactor.None)
			{
				// With no second factor, execution goes straight on to the execute and
				// account-list steps below.
				result = ScraperResult.Success;
			}
			else if(m_nSecondFactor==SecondFactor.PushTAN)
			{
				// Check PushTanService/transaction/checkstate, ask again while still pending
				
				JsonObject jsRequest = new JsonObject();
				jsRequest[@"RequestKey"] = m_sAuthorizationChallenge;

				jsResponse = _PostJson(@"PushTanService/transaction/checkstate", jsRequest);
				string sState = jsResponse.GetIfNotEmpty(@"Status");

				result = _BuildResult(jsResponse);

				// Pending is checked on the raw status, because _BuildResult would treat it as
				// success. Other states go through _BuildResult, so CancelledByUser ends as a
				// failure.
				if(sState=="AuthorizationPending")
				{
					return new ScraperResult(ScraperResultChallengeType.NoTAN, Txt.Get(@"ScraperSessionVWBank_PushTanPrompt"), null);
				}

				// Add X-KEYS header
				string sXKey = m_jsChallengesHeader["PushTan"].ToString();
				// If the PushTan entry is {"a":1}, the header value becomes {"PushTan":{"a":1}}.
				sXKey = "{\"PushTan\":"+sXKey+"}";
				headers[0] = new HttpHeader("X-KEYS", sXKey);
			}
			else
			{
				string sAuthKey = ScraperUtil.Squeeze(jsCredential.GetIfNotEmpty(CREDENTIAL_CHALLENGERESPONSE));
				// A missing or empty challenge response is an argument error, not a scraper
				// result.
				if(string.IsNullOrEmpty(sAuthKey)) throw new ArgumentException();

				// Authorize PhotoTAN by manual user input

				JsonObject jsRequest = new JsonObject();
				jsRequest[@"RequestKey"] = m_sAuthorizationChallenge;
				jsRequest[@"AuthorizationKey"] = sAuthKey;

				jsResponse = _PostJson(@"PhotoTanService/transaction/authorize", jsRequest);
				result = _BuildResult(jsResponse);

				// Add X-KEYS header
				string sXKey = m_jsChallengesHeader["PhotoTan"].ToString();
				sXKey = "{\"PhotoTan\":"+sXKey+"}";
				headers[0] = new HttpHeader("X-KEYS", sXKey);
			}

			// Continue login / complete authentication

			if(result.IsSuccess)
			{
				// The execute call carries an empty JSON body and the X-KEYS header from the
				// chosen factor.
				jsResponse = _PostJson(@"AuthenticationService/authentication/execute", new JsonObject(), headers);
				result = _BuildResult(jsResponse);
			}

			// Handle initialization after successful login

			if(result.IsSuccess)
			{
				// Get accounts

				jsResponse = JsonObject.Parse(HttpGet(ACCOUNTLIST_URL));

				// If the account list status is not Success, its built result is returned and
				// vAccts stays null.
				if(jsResponse.GetIfNotEmpty("Status") != @"Success")
					return _BuildResult(jsResponse);

				m_jsAccountArray = jsResponse["Accounts"] as JsonArray;
				m_jsCreditCardsArray = jsResponse["CreditCards"] as JsonArray;
				// A new mapping list, filled by _AddAcctToList as each account is processed.
				m_jsCreditCardAccountList = new JsonArray();

				List<SepaAccount> acctList = new List<SepaAccount>();
			
				foreach(JsonObject account in m_jsAccountArray)
				{
					_AddAcctToList(account, acctList);
				}

				// Credit cards passed to AddCardDetails are not part of this array.
				vAccts = acctList.ToArray();
			}

			return result;
		}

		/// <summary>
		/// Resolves the account number and reads the closing balance from the account list cached
		/// at login; no request is sent.
		/// </summary>
		public override ScraperResult OnDownloadBalances(out SepaBalance[] vaBalances, SepaAccount aAcct)
		{
			vaBalances = null;
			ScraperResult result = ScraperResult.Failure;

			if (m_jsAccountArray == null || m_jsAccountArray.Count <= 0) 
			{
				return new ScraperResult(
					ScraperResultCode.ScraperFailure,
					Txt.Get(@"ScraperSessionVWBank_ErrorOverviewNotFound"),
					@"OnDownloadBalances: Account array is empty!");
			}

			// GermanAcctNo is tried first. Otherwise OtherId is mapped through the card list, and
			// OtherId itself is used when no mapping exists.
			string sAccountNo = aAcct.GermanAcctNo;

			if (string.IsNullOrEmpty(sAccountNo))
			{
				string externalAccountNumber = aAcct.OtherId;
				string internalAccountNumber = _GetInternalAccountNumber(externalAccountNumber);

				sAccountNo = string.IsNullOrEmpty(internalAccountNumber) ? aAcct.OtherId : internalAccountNumber;
			}

			if (string.IsNullOrEmpty(sAccountNo))
			{
				return new ScraperResult(
					ScraperResultCode.ScraperFailure,
					Txt.Get(@"ScraperSessionVWBank_ErrorAccountNotFound"),
					@"OnDownloadBalances: no account number!");
			}

			foreach(JsonObject overview in m_jsAccountArray)
			{
				if(overview.GetIfNotEmpty("AccountNumber") == sAccountNo)
				{
					string currency     = (string)overview["Currency"];
					string balStr      = (string)overview["Balance"];

					// An empty balance ends the search, which then fails with balance not found.
					if(string.IsNullOrEmpty(balStr)) break;

					decimal amount      = ScraperUtil.ParseValue(balStr, ScraperDecimalFormat.US); // delimiter=".",group="";
					// RoundtripKind keeps any UTC or offset marker in the timestamp when parsing.
					DateTime date       = DateTime.Parse((string)overview["DateOfAccountBalance"], null, DateTimeStyles.RoundtripKind);

					SepaBalance balance = new SepaBalance(amount, currency, date, SepaBalanceType.CLBD);

					vaBalances    = new SepaBalance[1];
					vaBalances[0] = balance;
					result = ScraperResult.Success;
					break;
				}
			}

			if (vaBalances == null || vaBalances.Length < 1) 
			{
				return new ScraperResult(
					ScraperResultCode.ScraperFailure,
					Txt.Get(@"ScraperSessionVWBank_ErrorBalanceNotFound"),
					"OnDownloadBalances: balance not found!\n" + m_jsAccountArray.ToString());
			}

			return result;
		}

		///<summary>
		///Download a statement for specified date range
		///</summary>
		public override ScraperResult OnDownloadStatement(out SepaStatement aStmt, SepaAccount aAcct, DateTime tFromDate)
		{
			// Resolves the account number like OnDownloadBalances, posts a date range to the
			// cashflow service and builds a statement from the entries and the end balance.
			aStmt = null;

			if(aAcct == null) throw new ArgumentException();

			// limit is not documented, neither the actual one or a way to ask for that it seems
			DateTime tMinDate = DateTime.Today.AddDays(-MaxStatementDays);

			// With MaxStatementDays at 396, a start date 500 days back becomes today minus 396
			// days.
			if(tFromDate < tMinDate)
				tFromDate = tMinDate;

			string  sAccountNo = aAcct.GermanAcctNo;

			// If German BLZ + no. is empty, try OtherId instead
			if(string.IsNullOrEmpty(sAccountNo))
			{
				string externalAccountNumber = aAcct.OtherId;
				string internalAccountNumber = _GetInternalAccountNumber(externalAccountNumber);
				sAccountNo = string.IsNullOrEmpty(internalAccountNumber) ? aAcct.OtherId : internalAccountNumber;
			}

			// If account no. still missing, we are doomed!
			if(string.IsNullOrEmpty(sAccountNo))
				return new ScraperResult(
					ScraperResultCode.ScraperFailure,
					Txt.Get(@"ScraperSessionVWBank_ErrorNoAccountNumber"),
					@"OnDownloadStatement: "+aAcct.ToString()+" "+aAcct.Name);

			// Both dates use the yyyy-MM-dd format with Z appended; the end date is always today
			// plus seven days.
			string sFromDate = tFromDate.ToString("yyyy-MM-dd")+"Z";
			string sToDate = (DateTime.Today.AddDays(7)).ToString("yyyy-MM-dd")+"Z";

			JsonObject jsRequest = new JsonObject();
			jsRequest["accountNumber"] = sAccountNo;
			jsRequest["dateFrom"]      = sFromDate;
			jsRequest["dateTo"]        = sToDate;

			// HTTP errors do not throw here, so an error body can be inspected. The flag is
			// restored after this call.
			bool fThrowOnHttpError = ThrowOnHttpError;
			ThrowOnHttpError = false;
			string jsonResponseString;
			try
			{
				jsonResponseString = HttpPost(CASHFLOWLIST_URL, "application/json", jsRequest.ToString(), null);
			}
			finally
			{
				ThrowOnHttpError = fThrowOnHttpError;
			}

			if(string.IsNullOrEmpty(jsonResponseString))
			{
				return new ScraperResult(ScraperResultCode.ScraperFailure, 
					Txt.Get(@"ScraperSessionVWBank_ErrorCashFlowEmptyResponse"), null);
			}
			// A body that does not start with a brace, such as an HTML error page, is returned raw
			// inside the failure.
			if(!jsonResponseString.StartsWith(@"{"))
			{
				return new ScraperResult(ScraperResultCode.ScraperFailure,
					Txt.Get(@"ScraperSessionVWBank_ErrorCashFlowResponse"), jsonResponseString);
			}

			JsonObject jsResponse = JsonObject.Parse(jsonResponseString);

			string sResult = jsResponse.GetIfNotEmpty(@"Status");
			// A Message containing "not supported" gives NotSupported. With no Message, a
			// formatted text uses the status, or "400" if the status is missing.
			if(sResult != @"Success")
			{
				ScraperResultCode resultCode = ScraperResultCode.ScraperFailure;
				string errorMessage = jsResponse.GetIfNotEmpty(@"Message");
				if(string.IsNullOrEmpty(errorMessage))
				{
					errorMessage = Txt.Format(@"ScraperSessionVWBank_ErrorCashFlowStatus", sResult ?? @"400");
				}
				else if(errorMessage.Contains(@"not supported"))
				{
					resultCode = ScraperResultCode.NotSupported; // For Tagesgeld account
				}

				return new ScraperResult(resultCode, errorMessage, jsonResponseString);
			}

			aStmt = new SepaStatement("Rpt");
			aStmt.Account = aAcct;

			JsonArray jsTransactions = null;
			// A missing CashflowList yields a statement with no entries; objects for which
			// _ProduceEntry returns null are skipped.
			if(jsResponse.HasOwnProperty("CashflowList")) jsTransactions = jsResponse["CashflowList"] as JsonArray;

			if(jsTransactions != null)
			{
				foreach(JsonObject jsTransaction in jsTransactions)
				{
					SepaStatementEntry entry = _ProduceEntry(jsTransaction);

					if(entry != null)
					{
						aStmt.Entries.InsertEntry(entry, true);
					}
				}
			}
			
			// End balance
			string endBalanceStr = jsResponse.GetIfNotEmpty("EndBalance");
			// Without an EndBalance, the cached balance is used instead. If that lookup fails, the
			// statement is still returned as success, just without a balance.
			if(string.IsNullOrEmpty(endBalanceStr) == false)
			{
					decimal amount = ScraperUtil.ParseValue(
						endBalanceStr,
						ScraperDecimalFormat.US); // delimiter=".",group="";

					string currency = (string)jsResponse[@"BalanceCurrency"];
					DateTime date = XmlConvert.ToDateTime((string)jsResponse[@"DateToday"], XmlDateTimeSerializationMode.Local);


					SepaBalance balance = new SepaBalance(
						amount,
						currency,
						date,
						SepaBalanceType.CLBD);

					aStmt.Balances.Add(balance);
				}
				else
				{
					// let's query the balance explicitly instead, in case this happens
					SepaBalance[] vBalances; 
					ScraperResult res = OnDownloadBalances(out vBalances, aAcct);

					if(res.IsSuccess)
						aStmt.Balances.Add(vBalances[0]);
				}

			return ScraperResult.Success;
		}

		/// <summary>
		/// Fetches the whole archived document list and keeps the documents whose related account,
		/// or related contract when that is missing, matches the resolved account number. Each kept
		/// document is converted to the document fields this scraper returns.
		/// </summary>
		public override ScraperResult OnDownloadDocumentList(out JsonArray jsDocList, SepaAccount aAcct, DateTime tFromDate)
		{
			jsDocList = new JsonArray();

			//_Attempt to read account number from account details, if it's empty.
			string sAccountNo = aAcct.GermanAcctNo;

			if(string.IsNullOrEmpty(sAccountNo))
			{
				
				string externalAccountNumber = aAcct.OtherId;
				string internalAccountNumber = _GetInternalAccountNumber(externalAccountNumber);

				sAccountNo = string.IsNullOrEmpty(internalAccountNumber) ? aAcct.OtherId : internalAccountNumber;
			}
			if(string.IsNullOrEmpty(sAccountNo))
				return new ScraperResult(ScraperResultCode.ScraperFailure,
					Txt.Get(@"ScraperSessionVWBank_ErrorAccountNotFound"),
					@"OnDownloadDocumentList: no account number!");

			// Request the list of available PDFs from services.banking.volkswagenbank.de

			string jsonResponseString = HttpGet(DOCUMENTLIST_URL);
			// This request takes no account or date parameters; all filtering happens below.
			JsonObject jsResponse = JsonObject.Parse(jsonResponseString);
			
			if (jsResponse.GetIfNotEmpty("Status") != @"Success" || !jsResponse.HasOwnProperty("ArchiveDocumentInfos"))
			{
				return new ScraperResult(ScraperResultCode.ScraperFailure,
					Txt.Get(@"ScraperSessionVWBank_ErrorDocListNotFound"),
					"OnDownloadDocumentList: No document list found!\n" + jsonResponseString);
			}

			JsonArray jsDocuments = jsResponse["ArchiveDocumentInfos"] as JsonArray;

			foreach (JsonObject document in jsDocuments)
			{
				string relatedAccountNumber = document.GetIfNotEmpty("RelatedAccountNumber");

				// The literal text "null" is treated like a missing value.
				if(string.IsNullOrEmpty(relatedAccountNumber) || relatedAccountNumber == @"null")
				{
					relatedAccountNumber = document.GetIfNotEmpty("RelatedContractNumber");
				}

				if(ScraperUtil.AcctNoCompare(relatedAccountNumber, sAccountNo))
				{
					// Convert "ArchiveDocumentInfos" document object to our internal scraper format
					
					string subject = (string)document[@"Subject"];
					string statementYear = (string)document[@"AccountStatementYear"];
					string statementNumber = (string)document[@"AccountStatementNumber"];
					// Keeps the first ten characters of CreationDate, the date part of an ISO
					// timestamp.
					string creationDate = document[@"CreationDate"].ValueAsString.Substring(0, 10);
					
					JsonObject newDoc = new JsonObject();
					newDoc["FileTp"] = "SPDF";
					newDoc["CreDt"] = creationDate;
					newDoc["FileTtl"] = subject;
					newDoc["AddtlInf"] = document[@"Type"];
					newDoc["ElctrncStmtId"] = document[@"Id"]; // Needed for when we actually want to download the file. /MailboxService/archivedocument?documentId=<id>

					// Year and sequence number are added only when present and not the text
					// "null".
					if(!string.IsNullOrEmpty(statementYear) && statementYear != @"null")
					{
						newDoc["ElctrncStmtYr"] = statementYear;
					}

					if(!string.IsNullOrEmpty(statementNumber) && statementNumber != @"null")
					{
						newDoc["ElctrncSeqNb"] = statementNumber;
					}

					jsDocList.Add(newDoc);
				}
			}

			return ScraperResult.Success;
		}

		/// <summary>
		/// Downloads one document by the ElctrncStmtId that OnDownloadDocumentList stored,
		/// returning the raw response bytes.
		/// </summary>
		public override ScraperResult OnDownloadDocument(out byte[] vbPDF, SepaAccount aAcct, JsonObject jsDoc)
		{
			vbPDF = null;
			
			if(jsDoc == null) throw new ArgumentNullException();

			string id = (string)jsDoc["ElctrncStmtId"];

			if(string.IsNullOrEmpty(id)) throw new InvalidOperationException();

			// GET /MailboxService/archivedocument?documentId=<id> HTTP/1.1
			// Host: services.banking.volkswagenbank.de

			UrlQueryParams aQuery = new UrlQueryParams();
			aQuery.Add("documentId", id);
			// setReadFlag is passed as false on every download.
			aQuery.Add("setReadFlag", "false");

			UriBuilder uriBuilder = new UriBuilder(GETDOCUMENT_URL);
			uriBuilder.Query = aQuery.ToString();

			vbPDF = HttpGetRaw(uriBuilder.Uri.ToString());

			return ScraperResult.Success;
		}

		/// <summary>
		/// Posts the logout request with no body, then resets the session fields.
		/// </summary>
		public override void OnLogout()
		{
			// POST https://services.banking.volkswagenbank.de/AuthenticationService/logout HTTP/1.1

			_PostJson(@"AuthenticationService/logout", JsonValue.Null);
			
			_Clear();
		}

		/// <summary>
		/// Custom HTTP send request handler to re-launch our own authorization header
		/// here and to interpret the X-CHALLENGES header from the server
		/// </summary>
		/// <param name="aRequest"></param>
		public override void HttpSendRequest(HttpRequest aRequest, bool fThrowOnHttpError)
		{
			// Every request carries the newest Authorization value. After sending, any new
			// Authorization or X-CHALLENGES response header replaces the stored one. The login
			// steps depend on this, because the challenge keys arrive only in response headers.
			if(m_sAuthorizationHeader != null)
				aRequest.SetRequestHeader("authorization", m_sAuthorizationHeader);

			base.HttpSendRequest(aRequest, fThrowOnHttpError);

			// A bank may periodically reset the authorization header
			// So we record any such header update as it comes along
			string sAuthorization = aRequest.GetResponseHeaderValue(@"Authorization");
			if(!string.IsNullOrEmpty(sAuthorization)) m_sAuthorizationHeader = sAuthorization;

			// Challenges header is recorded whenever the server sends one
			string sChallenges = aRequest.GetResponseHeaderValue(@"X-CHALLENGES");
			if(!string.IsNullOrEmpty(sChallenges)) m_jsChallengesHeader = JsonObject.Parse(sChallenges);
		}
	}
}
