using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using Galvira.Crypto;
using Galvira.Csv;
using Galvira.Interweb;
using Galvira.Json;
using Galvira.Sepa;


namespace Galvira.Scraper
{
	//************************************************************************
	// ScraperSessionQonto
	//************************************************************************

	/// <summary>
	/// Derived class for the Qonto scraper interface.
	/// </summary>
	public class ScraperSessionQonto : ScraperSession
	{
		//=======================================================================
		// Overrides
		//=======================================================================

		#region Internal members

		private string							m_sBusinessAccounts;
		private string							m_sAuthorizationHeader;

		public override void OnLoad(JsonObject js)
		{
			// GetIfNotEmpty leaves the field as returned when the key is absent, matching OnSave,
			// which omits empty values.
			m_sBusinessAccounts		= js.GetIfNotEmpty("m_sBusinessAccounts");
			m_sAuthorizationHeader	= js.GetIfNotEmpty("m_sAuthorizationHeader");
		}

		public override void OnSave(JsonObject js)
		{
			// The authorization value is saved with the session, so a reloaded session can send
			// requests without logging in again.
			js.SetIfNotEmpty("m_sBusinessAccounts",   m_sBusinessAccounts);
			js.SetIfNotEmpty("m_sAuthorizationHeader", m_sAuthorizationHeader);
		}

		public override ScraperResult OnLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
		{
			vAccts = null;

			string sLogin = (string)jsCredential[CREDENTIAL_USERID];
			string sPass = (string)jsCredential[CREDENTIAL_PASSWORD];
			// This check runs before any request, so an empty user id or password never reaches
			// the server.
			if (string.IsNullOrEmpty(sLogin) || string.IsNullOrEmpty(sPass))
			{
				TraceLine(TraceLevel.Error, "--- Empty Credentials ---");
				return ScraperResult.Failure;
			}

			TraceLine(TraceLevel.Info, $"--- OnLogin ---");

			// Various API operations use BasicAuth. Some of them don't use a normal login/password BasicAuth, but login:secret_key.
			// Here we set the proper authorization value when we are about to use the login/password information.
			// https://thirdparty.qonto.com/docs/guides/authentication
			_SetAuthorization(sLogin, sPass);


			string success = "";
			// List bank accounts
			// https://thirdparty.qonto.com/documentation/#operation/listBankAccounts
			// Unexpected response produces an ScraperFailure.
			string sUrl = 
				"https://thirdparty.qonto.com/v2/bank_accounts";

				success = HttpGet(sUrl, Array.Empty<HttpHeader>());

			TraceLine(TraceLevel.Info, "--- BusinessAccounts ---");
            // Any HTTP status of 400 or above, an empty body, or a body not starting with "{" is
            // reported as ScraperFailure. The body is kept in the result.
            if (LastHttpStatus >= 400
				|| string.IsNullOrWhiteSpace(success)
				|| !success.StartsWith("{")
				)
            {
				TraceLine(TraceLevel.Error, "--- Invalid Response ---");
				return new ScraperResult(
					ScraperResultCode.ScraperFailure,
					Txt.Get("ScraperSessionQonto_UnexpectedServerResponse"),
					success);
			};

            JsonObject json = JsonObject.Parse(success);
            // A missing or non-array "bank_accounts" gives an empty list rather than a failure.
            JsonArray accounts = json.HasOwnProperty("bank_accounts") ? json["bank_accounts"] as JsonArray : null;
            List<SepaAccount> acctsList = new List<SepaAccount>();
			if (accounts != null)
			{
                foreach (JsonObject account in accounts)
                {
					// If any of the values are interpreted incorrectly, skip the account.
					// It cannot function without the information and we cannot analyze the response.
					if (account.HasOwnProperty("id")
						&& account.HasOwnProperty("name")
						&& account.HasOwnProperty("status")
						&& account.HasOwnProperty("iban")
						&& account.HasOwnProperty("currency")
						&& account.HasOwnProperty("balance"))
					{
						// https://api-doc.qonto.com/docs/business-api/ZG9jOjE1MTEwNDQz-get-bank-account-by-id#body_1-status
						// active, closed, closing
						string sAcctStatus = account.GetIfNotEmpty("status");
						// Only "active" is accepted. Closed and closing accounts are left out of
						// the result.
						if (!sAcctStatus.Equals("active", StringComparison.InvariantCultureIgnoreCase))
						{
							TraceLine(TraceLevel.Warning, "--- Account not active ---");
							continue;
						}

						// https://api-doc.qonto.com/docs/business-api/ZG9jOjE1MTEwNDQz-get-bank-account-by-id#body_-currency
						// ISO-4217 currency types
						string sCurrency = account.GetIfNotEmpty("currency");
						// An account with an unknown currency code is skipped rather than failing
						// the login.
						if (!SepaUtil.IsValidCurrencyCode(sCurrency))
						{
							TraceLine(TraceLevel.Error, "--- Account currency not valid ---");
							continue;
						}

						// https://api-doc.qonto.com/docs/business-api/ZG9jOjE1MTEwNDQz-get-bank-account-by-id#body_-iban
						// Validate the IBAN. Skip if any problem.
						SepaIBAN iban = SepaIBAN.TryCapture(account.GetIfNotEmpty("iban"));
						// An account whose IBAN cannot be captured is skipped, because later
						// lookups match accounts by IBAN.
						if (iban.IsNull)
						{
							TraceLine(TraceLevel.Error, "--- Account iban not available ---");
							continue;
						}

						SepaAccount acct = new SepaAccount();
						acct.Currency = sCurrency;
						acct.IBAN = iban;

						// https://api-doc.qonto.com/docs/business-api/ZG9jOjE1MTEwNDQz-get-bank-account-by-id#body_-name
						// Account name (can be surfaced in qontos ui)
						acct.Name = ScraperUtil.Trim(account.GetIfNotEmpty("name"), 70);

						// https://api-doc.qonto.com/docs/business-api/ZG9jOjE1MTEwNDQz-get-bank-account-by-id#body_-bank_account-details-
						// BBAN code.. not supported.
						acct.TypeCode = "CACC";

						acctsList.Add(acct);
					}
                }
            }
            if (acctsList.Count > 0)
            {
                // The raw response is kept whole, including accounts skipped above. Balances and
                // statements later look accounts up in it by IBAN, so their balance is the value
                // from login time. If no account passed the checks, the previous value stays and
                // vAccts stays null.
                m_sBusinessAccounts = success;
                vAccts = acctsList.ToArray();
            }
            // Success is returned even when no usable account was found. Callers must handle a
            // null vAccts.
            return ScraperResult.Success;
		}

        public override ScraperResult OnDownloadBalances(out SepaBalance[] vaBalances, SepaAccount aAcct)
        {
            vaBalances = null;

			string sAccounts = m_sBusinessAccounts;
			// The cached account list is required. It is present only after a login that found an
			// account, or after OnLoad restored it.
			if (string.IsNullOrEmpty(sAccounts) || aAcct == null || aAcct.IBAN.IsNull)
			{
				TraceLine(TraceLevel.Error, "--- Accounts is empty ---");
				return ScraperResult.Failure;
			}

			// Retrieve the account information, given the account referenced by aAcct (which only contains IBAN).
			// Note that the account object contains the balance value.  This is why, when we downloaded the list
			// of accounts, we are able to retrieve a balance, without actually making another server request for
			// balance information.
			JsonObject account = _GetBankAccount(sAccounts, aAcct);
			if (account == null)
            {
				TraceLine(TraceLevel.Error, "--- Account not found ---");
				return ScraperResult.Failure;
			}

			TraceLine(TraceLevel.Info, $"--- OnDownloadBalances ---");


			string sCurrency = account.GetIfNotEmpty("currency");
			// The same login-time snapshot is used here as in OnDownloadStatement. No server
			// request is made for balances.
			decimal nValue = ScraperUtil.ParseValue(account.GetIfNotEmpty("balance"), ScraperDecimalFormat.US);
            SepaBalance balance = new SepaBalance(
				nValue,
				sCurrency,
				DateTime.Now,
				SepaBalanceType.ClosingAvailable);

			vaBalances = new SepaBalance[] { balance };

            return ScraperResult.Success;
		}

		public override ScraperResult OnDownloadStatement(out SepaStatement aStmt, SepaAccount aAcct, DateTime tFromDate)
		{
			aStmt = null;

			string sAccounts = m_sBusinessAccounts;
			if (string.IsNullOrEmpty(sAccounts) || aAcct == null || aAcct.IBAN.IsNull)
			{
				TraceLine(TraceLevel.Error, "--- Accounts is empty ---");
				return ScraperResult.Failure;
			}

			// Retrieve the account information, given the account referenced by aAcct (which only contains IBAN).
			// Note that the account object contains the balance value.  This is why, when we downloaded the list
			// of accounts, we are able to retrieve a balance, without actually making another server request for
			// balance information.
			JsonObject account = _GetBankAccount(sAccounts, aAcct);
			if (account == null)
			{
				TraceLine(TraceLevel.Error, "--- Account not found ---");
				return ScraperResult.Failure;
			}

			TraceLine(TraceLevel.Info, $"--- OnDownloadStatement ---");

			// List transactions
			// https://api-doc.qonto.com/docs/business-api/ZG9jOjE1MTEwNDQ0-list-transactions
			string sUrl = "https://thirdparty.qonto.com/v2/transactions ";

			UrlQueryParams query = new UrlQueryParams();
			query.Add("bank_account_id", account.GetIfNotEmpty("id"));

			UriBuilder ub = new UriBuilder(sUrl);
			// Assigning Query replaces any query already on the base URL.
			ub.Query = query.ToString();   // Set the properly escaped query of the URL.

			string success = HttpGet(ub.Uri.ToString(), Array.Empty<HttpHeader>());

			TraceLine(TraceLevel.Info, "--- ListTransactions ---");
			if (LastHttpStatus >= 400
				|| string.IsNullOrWhiteSpace(success)
				|| !success.StartsWith("{")
				)
			{
				TraceLine(TraceLevel.Error, "--- Invalid Response ---");
				return new ScraperResult(
					ScraperResultCode.ScraperFailure,
					Txt.Get("ScraperSessionQonto_UnexpectedServerResponse"),
					success);
			};

            // Start a statement; add everything to that statement
            aStmt = new SepaStatement("Rpt");	// Stmt type
			// The statement refers to the caller's account object, not to a copy built from the
			// JSON.
			aStmt.Account = aAcct;

			string sCurrency = account.GetIfNotEmpty("currency");
			// The balance comes from the account list saved at login and is parsed with a dot as
			// the decimal separator, so "1234.56" gives 1234.56.
			decimal nValue = ScraperUtil.ParseValue(account.GetIfNotEmpty("balance"), ScraperDecimalFormat.US);
			SepaBalance balance = new SepaBalance(
				nValue,
				sCurrency,
				DateTime.Now,
				SepaBalanceType.ClosingAvailable);
			aStmt.Balances.Add(balance);

            JsonObject json = JsonObject.Parse(success);
            JsonArray transactions = json.HasOwnProperty("transactions") ? json["transactions"] as JsonArray : null;
            if (transactions != null)
            {
                foreach (JsonObject item in transactions)
                {
					// If any of the values are interpreted incorrectly, skip the transaction.
					// It cannot function without the information and we cannot analyze the response.
					if (item.HasOwnProperty("amount")
						&& item.HasOwnProperty("currency")
						&& item.HasOwnProperty("emitted_at")
						&& item.HasOwnProperty("side")
						&& item.HasOwnProperty("status")
						)
					{
						string sEntryStatus = item.GetIfNotEmpty("status");
                        if (!sEntryStatus.Equals("pending", StringComparison.InvariantCultureIgnoreCase)
							&& !sEntryStatus.Equals("completed", StringComparison.InvariantCultureIgnoreCase))
                        {
							// https://api-doc.qonto.com/docs/business-api/ZG9jOjE1MTEwNDQ0-list-transactions
							TraceLine(TraceLevel.Error, "--- Transaction status is unknown ---");
							continue;
						}

						// https://api-doc.qonto.com/docs/business-api/ZG9jOjE1MTEwNDQ0-list-transactions#body_3-side
						// Debit, Credit expected. Everything else causes a transaction to be skipped.
						string sEntrySide = item.GetIfNotEmpty("side");
						if (!sEntrySide.Equals("debit", StringComparison.InvariantCultureIgnoreCase)
							&& !sEntrySide.Equals("credit", StringComparison.InvariantCultureIgnoreCase))
                        {
							TraceLine(TraceLevel.Error, "--- Transaction side is unknown ---");
							continue;
						}

						// https://thirdparty.qonto.com/docs/api-reference/business-api/transactions/list-transactions
						// ISO-4217 currency types
						string sEntryCurrency = item.GetIfNotEmpty("currency");
						if (!SepaUtil.IsValidCurrencyCode(sCurrency))
						{
							TraceLine(TraceLevel.Error, "--- Transaction currency is not valid ---");
							continue;
						}

						// https://thirdparty.qonto.com/docs/api-reference/business-api/transactions/list-transactions
						// This is always the local currency of the bank account.
						decimal nEntryValue = ScraperUtil.ParseValue(item.GetIfNotEmpty("amount"), ScraperDecimalFormat.US);
                        // The amount is read as unsigned and the side gives the sign. For example,
                        // "12.50" on a debit becomes -12.50.
                        if (sEntrySide.Equals("debit", StringComparison.InvariantCultureIgnoreCase))
							nEntryValue = -nEntryValue;

						// https://api-doc.qonto.com/docs/business-api/ZG9jOjE1MTEwNDQ0-list-transactions#body_1-emitted_at
						// 2019-04-04T09:02:09.000Z
						DateTime tEntryValueDate = DateTime.Parse(item.GetIfNotEmpty("emitted_at"), null, DateTimeStyles.RoundtripKind);
						// This stays DateTime.MinValue when settled_at is empty, which pending
						// transactions can have.
						DateTime tEntryBookingDate = DateTime.MinValue;

						string sEntryBookingDate = item.GetIfNotEmpty("settled_at");
                        if (!string.IsNullOrWhiteSpace(sEntryBookingDate))
                        {
							// https://api-doc.qonto.com/docs/business-api/ZG9jOjE1MTEwNDQ0-list-transactions#body_2-settled_at
							// 2019-04-04T09:03:03.000Z, pending transactions can have none
							tEntryBookingDate = DateTime.Parse(sEntryBookingDate, null, DateTimeStyles.RoundtripKind);
						}

						// Stop adding transactions to the statement.
						if (tEntryValueDate < tFromDate)
							break;

						// We default to transfer. We cannot find any other type in the API besides the bank account type.
						SepaTransactionDetails details = new SepaTransactionDetails();

						// Create the new entry
						SepaStatementEntry entry = SepaStatementEntry.CreateEntry(details);
						entry.ValueDate = tEntryBookingDate;	// ValueDate
						entry.BookingDate = tEntryValueDate;	// BookingDate
						entry.Amount.SetValue(nEntryValue);
						entry.Amount.Currency = sEntryCurrency;	// Amount

						// Status was already limited to pending or completed above, so one of
						// these branches always sets StatusCode.
						if (sEntryStatus.Equals("pending", StringComparison.InvariantCultureIgnoreCase))
							entry.StatusCode = SepaStatementEntryStatus.Pending;
						else if (sEntryStatus.Equals("completed", StringComparison.InvariantCultureIgnoreCase))
							entry.StatusCode = SepaStatementEntryStatus.Booked;

						ScraperUtil.AppendRemittanceInformationLine(details, item.GetIfNotEmpty("reference"));
						ScraperUtil.AppendRemittanceInformationLine(details, item.GetIfNotEmpty("label"));

						// Variables initialized; we can now parse the document and initialize the content.
						// Start from the more specific cases.
						string sCouterpartyName = item.GetIfNotEmpty("clean_counterparty_name");
						string sTransactionCounterpartyIban = null;
						string sTransactionCounterpartyBic = null;

						// In Qonto, all transactions have a "side" of either debit or credit.  Both cases are supported
						// these.  The values parsed can always go to a creditor or debtor account.

						if (item.HasOwnProperty("income"))
						{
							// https://api-doc.qonto.com/docs/business-api/ZG9jOjE1MTEwNDQ0-list-transactions#body_-income-
							// Income, fill in income accounts.
							JsonObject trdetails = (JsonObject)item["income"];
							if (trdetails.HasOwnProperty("counterparty_account_number")
								&& trdetails.HasOwnProperty("counterparty_account_number_format")
								)
                            {
								// If they don't match as IBAN, the valid will stay a null IBAN.
								string sTrCounterPartyAccountNumber = trdetails.GetIfNotEmpty("counterparty_account_number");
								string sTrCounterPartyAccountNumberFormat = trdetails.GetIfNotEmpty("counterparty_account_number_format");

								if (!string.IsNullOrWhiteSpace(sTrCounterPartyAccountNumberFormat)
									&& !string.IsNullOrWhiteSpace(sTrCounterPartyAccountNumber)
									&& sTrCounterPartyAccountNumberFormat.Equals("IBAN", StringComparison.InvariantCultureIgnoreCase))
								{

									// The number is taken as-is when the format says IBAN. It is
									// not validated here.
									sTransactionCounterpartyIban = sTrCounterPartyAccountNumber;
								}
							}
							if (trdetails.HasOwnProperty("counterparty_bank_identifier")
								&& trdetails.HasOwnProperty("counterparty_bank_identifier_format")
								)
							{
								string sTrCounterPartyBankIdentifier = trdetails.GetIfNotEmpty("counterparty_bank_identifier");
								string sTrCounterPartyBankIdentifierFormat = trdetails.GetIfNotEmpty("counterparty_bank_identifier_format");
								if (!string.IsNullOrWhiteSpace(sTrCounterPartyBankIdentifierFormat)
									&& !string.IsNullOrWhiteSpace(sTrCounterPartyBankIdentifier)
									&& sTrCounterPartyBankIdentifierFormat.Equals("SWIFT_BIC", StringComparison.InvariantCultureIgnoreCase))
								{
									sTransactionCounterpartyBic = sTrCounterPartyBankIdentifier;
								}
								// If they don't match, the BIC will stay a null BIC.
							}
						}

						// The sign decides which role the counterparty takes. A negative (debit)
						// entry fills the creditor, and zero or positive fills the debtor.
						if (nEntryValue < 0)
						{
							details.Creditor.Name = sCouterpartyName;
							details.CreditorAccount.OtherId = sTransactionCounterpartyIban;
							if (!string.IsNullOrWhiteSpace(sTransactionCounterpartyBic))
								details.CreditorAccount.Servicer.BIC = new SepaBIC(sTransactionCounterpartyBic);
						}
						else
						{
							details.Debtor.Name = sCouterpartyName;
							details.DebtorAccount.OtherId = sTransactionCounterpartyIban;
							if (!string.IsNullOrWhiteSpace(sTransactionCounterpartyBic))
								details.DebtorAccount.Servicer.BIC = new SepaBIC(sTransactionCounterpartyBic);
						}

						string sTrLocalCurrency = item.GetIfNotEmpty("local_currency");
						string sTrLocalAmount = item.GetIfNotEmpty("local_amount");
						// The instructed amount is filled only when a local currency is given and
						// differs from the entry currency. The absolute value is stored, so
						// local_amount "-100.00" becomes 100.00.
						if (!string.IsNullOrWhiteSpace(sTrLocalCurrency)
							&& !sTrLocalCurrency.Equals(sEntryCurrency, StringComparison.InvariantCultureIgnoreCase)
							)
						{
							// If local_amount is empty, ParseValue receives an empty or null
							// string.
							decimal nLocalValue = ScraperUtil.ParseValue(sTrLocalAmount, ScraperDecimalFormat.US);
						    details.InstructedAmount.Amount = Math.Abs(nLocalValue);
                            details.InstructedAmount.Currency = sTrLocalCurrency;
                        }

                        aStmt.Entries.InsertEntry(entry, true);
                    }
                }
            }
            return ScraperResult.Success;
        }

        public override void OnLogout()
		{
			TraceLine(TraceLevel.Info, "--- Logout ---");
			
			_Clear();
		}

		#endregion

		//=======================================================================
		// Private Methods
		//=======================================================================

		#region Private methods

		private JsonObject _GetBankAccount(string sBusinessAccounts, SepaAccount aAcct)
		{
			// Get all bank accounts given BusinessAccounts JSON.
			JsonObject success = JsonObject.Parse(sBusinessAccounts);
            // The stored JSON is only saved in OnLogin after at least one account was read from
            // this array. It may also come from OnLoad.
            JsonArray vAccounts = success["bank_accounts"] as JsonArray;

			JsonObject oMatching = null;
			foreach (JsonObject account in vAccounts)
			{
				// If the IBAN matches, return it.
				if (aAcct.IBAN.Equals(SepaIBAN.TryCapture(account.GetIfNotEmpty("iban"))))
				{
					oMatching = account;
					break;
				}
			}
			return oMatching;
		}

		private void _SetAuthorization(string sLogin, string sSecretKey)
		{
			// The value is stored as the plain "login:secret" text, with no scheme prefix and no
			// base64 step. It is sent verbatim as the Authorization header on every request.
			m_sAuthorizationHeader = $"{sLogin}:{sSecretKey}";
		}


        // This is a api key auth requests are not challenged with a 401
        public override void HttpSendRequest(HttpRequest aRequest, bool fThrowOnHttpError)
        {
            aRequest.SetRequestHeader("Accept", "application/json");
			// This runs for every request of the session, including the account list in OnLogin.
			// That is why _SetAuthorization must be called before the first HttpGet.
			aRequest.AddRequestHeaderWithoutValidation("Authorization", m_sAuthorizationHeader);

            base.HttpSendRequest(aRequest, fThrowOnHttpError);
        }

        /// <summary>
        /// This overload always traces at Info level.
        /// </summary>
        public void TraceLine(string sTraceText)
        {
            base.TraceLine(TraceLevel.Info, sTraceText);
        }


        #endregion

        //=======================================================================
        // Private Methods
        //=======================================================================

        #region Private methods

        private void _Clear()
		{
			// After this, balance and statement downloads fail on the empty-account check until
			// the next login.
			m_sAuthorizationHeader = null;
			m_sBusinessAccounts = null;

		}

		#endregion
	}
}
