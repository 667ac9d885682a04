/*
 * Logs in to the BBVA Germany mobile web API, lists current accounts with IBANs and balances, and
 * downloads their transactions as SEPA statements. OnLogin first tries to reuse the tsec token,
 * user id and device id kept on the ScraperContactBBVA contact by probing the financial overview.
 * It posts fresh credentials only when there is no token or the probe yields no data, and then
 * stores the new values back on the contact. Every later call sends those values through
 * _GetHeaders, so OnLogin must run before balances, statements or logout. The account list built
 * at login is the shared state that balance and statement downloads search by IBAN, and
 * OnSave/OnLoad persist it as JSON.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;

using Galvira.Crypto;
using Galvira.Interweb;
using Galvira.Json;
using Galvira.Sepa;

namespace Galvira.Scraper
{
	/// <summary>
	/// Holds the state of one BBVA login: the token, user id and device id sent as headers, and the
	/// accounts found at login.
	/// </summary>
	public class ScraperSessionBBVA : ScraperSession
	{
		/// <summary>
		/// Restores the fields written by OnSave. The account list is replaced only when the stored
		/// value is a JSON array; otherwise the current list stays as it is.
		/// </summary>
		public override void OnLoad(JsonObject js)
		{
			m_sTsec = (string)js["m_sTsec"];
			m_sUserID = (string)js["m_sUserID"];
			m_sDeviceGUID = (string)js["m_sDeviceGUID"];

			if (js["m_vBBVAAccounts"] is JsonArray aAccts)
			{
				m_vBBVAAccounts = new List<Account>();
				foreach (JsonValue tAcct in aAccts)
				{
					Account aBBVAAcct = Account.FromJson((JsonObject)tAcct);
					m_vBBVAAccounts.Add(aBBVAAcct);
				}
			}
		}

		/// <summary>
		/// Writes under the same keys that OnLoad reads. A null account list writes no array key.
		/// </summary>
		public override void OnSave(JsonObject js)
		{
			js["m_sTsec"] = m_sTsec;
			js["m_sUserID"] = m_sUserID;
			js["m_sDeviceGUID"] = m_sDeviceGUID;

			if (m_vBBVAAccounts != null)
			{
				JsonArray jaAccts = new JsonArray();
				foreach (Account aBBVAAcct in m_vBBVAAccounts)
				{
					JsonObject jsAcct = aBBVAAcct.ToJson();
					jaAccts.Add(jsAcct);
				}
				js["m_vBBVAAccounts"] = jaAccts;
			}
		}

		/// <summary>
		/// Returns WrongCredentials when the login POST answers above 400. Returns Failure when its
		/// body does not parse or authenticationState is not OK. Otherwise returns Success with one
		/// SepaAccount per parsed account; vAccts stays null on every non-success return.
		/// </summary>
		public override ScraperResult OnLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
		{
			AcceptHeader = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
			UserAgent = "Mozilla/5.0 (Macintosh; Intel Mac OS X 10.15; rv:140.0) Gecko/20100101 Firefox/140.0";
			AcceptLanguageHeader = "en-GB,en;q=0.9,de-DE;q=0.8,de;q=0.7,en-US;q=0.6";
			// Accept-Encoding identity asks the server for uncompressed response bodies.
			AcceptEncodingHeader = "identity";

			vAccts = null;
			string sPassword = (string)jsCredential[CREDENTIAL_PASSWORD];
			string sUsername = (string)jsCredential[CREDENTIAL_USERID];

			// The cast throws InvalidCastException unless the contact is a ScraperContactBBVA. Its
			// stored token, user id and device id seed the session so that an earlier login can be
			// reused.
			ScraperContactBBVA aBBVAContact = (ScraperContactBBVA)Contact;
			m_sDeviceGUID = aBBVAContact.DeviceID;
			m_sTsec = aBBVAContact.TSecToken;
			m_sUserID = aBBVAContact.UserID;

			string sResult = null;
			// Check if we're already logged in
			bool bRelog = true;

			if (!string.IsNullOrEmpty(m_sTsec))
			{
				// HTTP errors are not thrown during the probe, so an expired token ends in a
				// relogin. Both a null parse result and a missing data member set bRelog.
				ThrowOnHttpError = false;
				AcceptHeader = "application/json; charset=UTF-8";
				sResult = _GetUrl($"https://de-mobi.bbva.com/financial-overview/v1/financial-overview?customer.id={m_sUserID}&showSicav=false&showPending=true");
				JsonObject jsFinancialOverview = JsonObject.Parse(sResult);

				JsonValue tData = jsFinancialOverview?["data"];

				bRelog = tData == null;
				ThrowOnHttpError = true;
			}

			if (bRelog)
			{
				// Create a new device guid and clear tsec
				m_sDeviceGUID = Guid.NewGuid().ToString();
				// Clearing the token and user id means a failed login leaves neither in the
				// session, while the contact keeps its old values until the success path below.
				m_sTsec = null;
				m_sUserID = null;

				AcceptHeader = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
				// Loads the login page before the credential POST.
				sResult = HttpGet(this.sLoginUrl);

				JsonObject jsLogin = _CreateLoginJson(sPassword, sUsername);
				HttpRequest tLogin = CreateRequest(this.sLoginAuthUrl, "POST");
				tLogin.SetPostData(jsLogin.ToByteArray(), "application/json; charset=utf-8", null);
				// The same device id goes into every later request through _GetHeaders.
				tLogin.AddRequestHeader("thirdparty-deviceid", m_sDeviceGUID);
				HttpSendRequest(tLogin, false);

				// Statuses of 401 and up map to WrongCredentials; lower statuses go on to the body
				// checks below.
				if (tLogin.HttpStatus > 400)
				{
					return new ScraperResult(ScraperResultCode.WrongCredentials, null, null);
				}

				if (tLogin.ResponseData != null) { sResult = ContentEncoding.GetString(tLogin.ResponseData); }

				// The session token arrives as a response header named tsec, matched
				// case-sensitively. If several appear, the last one wins; if none appear, m_sTsec
				// stays null.
				foreach (HttpHeader tHead in tLogin.ResponseHeaders)
				{
					if (tHead.Name == "tsec") { m_sTsec = tHead.Value; }
				}

				JsonObject jsLoginResult = JsonObject.Parse(sResult);

				// Validate login
				if (jsLoginResult == null) { return ScraperResult.Failure; }
				// authenticationState must equal OK, ignoring case; a missing value fails the
				// comparison.
				if (string.Compare(jsLoginResult.GetIfNotEmpty("authenticationState"), "OK", StringComparison.InvariantCultureIgnoreCase) != 0) { return ScraperResult.Failure; }

				// This id becomes customer.id in the overview query and the customer in statement
				// searches.
				m_sUserID = jsLoginResult.GetIfNotEmpty("user.id");

				// The contact is updated only after a successful login, so the next OnLogin tries
				// these values first.
				aBBVAContact.UserID = m_sUserID;
				aBBVAContact.DeviceID = m_sDeviceGUID;
				aBBVAContact.TSecToken = m_sTsec;
			}

			AcceptHeader = "application/json; charset=UTF-8";
			// This request runs on both paths, so the account list is always rebuilt from fresh
			// data. Any accounts in m_vBBVAAccounts, such as those restored in OnLoad, are
			// replaced.
			sResult = _GetUrl($"https://de-mobi.bbva.com/financial-overview/v1/financial-overview?customer.id={m_sUserID}&showSicav=false&showPending=true");
			JsonObject jsFinancialOverview1 = JsonObject.Parse(sResult);
			m_vBBVAAccounts = new List<Account>();

			// A missing contracts array yields no accounts, and Success is returned with an empty
			// array.
			foreach (JsonObject jsContract in jsFinancialOverview1["data.contracts"] as JsonArray ?? new JsonArray())
			{
				string sType = jsContract.GetIfNotEmpty("productType");
				string sID = jsContract.GetIfNotEmpty("id");
				string sAlias = jsContract.GetIfNotEmpty("alias");

				// Only ACCOUNT contracts whose IBAN-format number parses as an IBAN become
				// accounts; all other contracts are skipped.
				if (string.Compare(sType, "ACCOUNT", StringComparison.InvariantCultureIgnoreCase) == 0)
				{
					string sIBAN = __ExtractNumber(jsContract, "IBAN");
					string sCurrency = __ExtractCurrency(jsContract);
					SepaIBAN tIBAN = SepaIBAN.TryCapture(sIBAN);

					if (!tIBAN.IsNull)
					{
						Account aBBVAAcct = new Account();
						aBBVAAcct.ID = sID;

						if (string.IsNullOrEmpty(sAlias))
						{
							string sAcct = tIBAN.AcctNo;
							string sLast4 = null;

							// For example, account number 0012345678 gives 5678. A number of four
							// characters or fewer leaves sLast4 null.
							if (sAcct != null && sAcct.Length > 4)
							{
								sLast4 = sAcct.Substring(sAcct.Length - 4, 4);
							}

							aBBVAAcct.Name = Txt.Format("ScraperSessionBBVA_AcctGiroFormatName", sLast4);
						}
						else
						{
							aBBVAAcct.Name = sAlias;
						}

						aBBVAAcct.IBAN = tIBAN.IBAN;
						aBBVAAcct.Currency = sCurrency;

						// Balances come from the specificAmounts entries with id availableBalance
						// and currentBalance. Within each, only EUR amounts are read, the last one
						// wins, and a missing amount stores 0. Without a matching entry the field
						// keeps its NaN default, which OnDownloadBalances uses to leave that
						// balance out.
						foreach (JsonObject jsAmounts in jsContract["detail.specificAmounts"] as JsonArray ?? new JsonArray())
						{
							if (jsAmounts.GetIfNotEmpty("id") == "availableBalance")
							{
								foreach (JsonObject jsAmount in jsAmounts["amounts"] as JsonArray ?? new JsonArray())
								{
									if (jsAmount.GetIfNotEmpty("currency") == "EUR")
									{
										aBBVAAcct.AvailableBalance = jsAmount.GetIfNotNaN<double>("amount", 0);
									}
								}
							}
							else if (jsAmounts.GetIfNotEmpty("id") == "currentBalance")
							{
								foreach (JsonObject jsAmount in jsAmounts["amounts"] as JsonArray ?? new JsonArray())
								{
									if (jsAmount.GetIfNotEmpty("currency") == "EUR")
									{
										aBBVAAcct.Balance = jsAmount.GetIfNotNaN<double>("amount", 0);
									}
								}
							}
						}

						m_vBBVAAccounts.Add(aBBVAAcct);
					}
				}
			}

			// Convert SepaAccounts
			List<SepaAccount> vSepaAccts = new List<SepaAccount>();
			foreach (Account aBBVA in m_vBBVAAccounts)
			{
				vSepaAccts.Add(_CovertToSepaAccount(aBBVA));
			}

			vAccts = vSepaAccts.ToArray();
			return ScraperResult.Success;

			// Returns the number of the last format whose numberType.id equals the requested type,
			// ignoring case, or null when none matches.
			string __ExtractNumber(JsonObject aContract, string sRequiredFormat)
			{
				string sVal = null;
				foreach (JsonObject jsFormat in aContract["formats"] as JsonArray ?? new JsonArray())
				{
					if (string.Compare((string)jsFormat["numberType.id"], sRequiredFormat, StringComparison.InvariantCultureIgnoreCase) == 0)
					{
						sVal = jsFormat.GetIfNotEmpty("number");
					}
				}

				return sVal;
			}

			// Returns the currency of the first entry flagged isMajor, or null when there is none
			// or no currencies array.
			string __ExtractCurrency(JsonObject aContract)
			{
				JsonArray vJa = aContract["currencies"] as JsonArray;
				string sMajorCurrency = null;

				if (vJa == null) { vJa = new JsonArray(); }

				foreach (JsonObject jsCurrencies in vJa)
				{
					if (jsCurrencies.GetBool("isMajor"))
					{
						return (string)jsCurrencies["currency"];
					}
				}

				return sMajorCurrency;
			}
		}

		/// <summary>
		/// Makes no request and uses the values captured at login. Returns NotSupported for an
		/// account missing from that list or without an IBAN. NaN balances are left out, so the
		/// array may be empty, and each balance is stamped with the current local time.
		/// </summary>
		public override ScraperResult OnDownloadBalances(out SepaBalance[] vaBalances, SepaAccount aAcct)
		{
			vaBalances = null;
			Account aBBVAAcct = _FindAcct(aAcct);
			if (aBBVAAcct == null) { return ScraperResult.NotSupported; }
			if (aBBVAAcct.IBAN == null) { return ScraperResult.NotSupported; }

			List<SepaBalance> vBalances = new List<SepaBalance>();
			if (!double.IsNaN(aBBVAAcct.Balance))
			{
				SepaBalance tBalance = new SepaBalance((decimal)aBBVAAcct.Balance, aBBVAAcct.Currency, DateTime.Now, SepaBalanceType.ClosingBooked);
				vBalances.Add(tBalance);
			}

			if (!double.IsNaN(aBBVAAcct.AvailableBalance))
			{
				SepaBalance tBalance = new SepaBalance((decimal)aBBVAAcct.AvailableBalance, aBBVAAcct.Currency, DateTime.Now, SepaBalanceType.OpeningBooked);
				vBalances.Add(tBalance);
			}

			vaBalances = vBalances.ToArray();
			return ScraperResult.Success;
		}

		public override ScraperResult OnDownloadStatement(out SepaStatement aStmt, SepaAccount aAcct, DateTime tFromDate)
		{
			// The statement is created before the lookup, so callers get one with Account set even
			// when NotSupported is returned.
			aStmt = new SepaStatement("Rpt");
			aStmt.Account = aAcct;

			Account aBBVAAcct = _FindAcct(aAcct);
			if (aBBVAAcct == null) { return ScraperResult.NotSupported; }
			if (aBBVAAcct.IBAN == null) { return ScraperResult.NotSupported; }

			JsonObject jsTransactionSearch = new JsonObject();

			JsonObject jsCustomer = new JsonObject();
			jsCustomer["id"] = m_sUserID;

			jsTransactionSearch["customer"] = jsCustomer;
			jsTransactionSearch["searchType"] = "SEARCH";

			JsonObject jsNumber = new JsonObject();
			jsNumber["id"] = aBBVAAcct.ID;

			JsonObject jsContract = new JsonObject();
			jsContract["contract"] = jsNumber;

			JsonArray jaContracts = new JsonArray();
			jaContracts.Add(jsContract);

			jsTransactionSearch["accountContracts"] = jaContracts;

			// The loop starts at page 0 with one assumed page, then reads numPages and page back
			// from each response, and the returned page becomes the next paginationKey. For
			// example, page 1 of 3 requests key 1 next. The loop ends once page reaches numPages,
			// or when both are missing and read as 0.
			int iCurrentPage = 0;
			int iNumPage = 1;
			int iSize = 20;

			UrlQueryParams vQueryParams = new UrlQueryParams();
			vQueryParams.Add("pageSize", iSize.ToString());
			vQueryParams.Add("paginationKey", iCurrentPage.ToString());

			string sTransactionSearchUrl = "https://de-mobi.bbva.com/accountTransactions/V02/accountTransactionsAdvancedSearch";
			string sUrl = sTransactionSearchUrl;

			// Loop until we have all pages
			while (iCurrentPage < iNumPage)
			{
				sUrl = sTransactionSearchUrl + "?" + vQueryParams;

				// Query from BBVA
				JsonObject jsResult = (JsonObject)HttpPostJson(sUrl, jsTransactionSearch, _GetHeaders());

				// Add all transactions to statement
				foreach (SepaStatementEntry tEntry in _ParseTransaction(jsResult, aBBVAAcct.ID))
				{
					aStmt.Entries.InsertEntry(tEntry, true);
				}

				iNumPage = jsResult.GetIfNotNaN<int>("pagination.numPages", 0);
				iCurrentPage = jsResult.GetIfNotNaN<int>("pagination.page", 0);
				vQueryParams.Set("paginationKey", iCurrentPage.ToString());
			}

			return ScraperResult.Success;
		}

		/// <summary>
		/// Sends a DELETE to the same URL used for the login POST, with the session headers, and
		/// does not read the response.
		/// </summary>
		public override void OnLogout()
		{
			HttpRequest tLogout = CreateRequest(sLoginAuthUrl, "DELETE");

			foreach (HttpHeader h in _GetHeaders())
			{
				tLogout.SetRequestHeader(h.Name, h.Value);
			}

			HttpSendRequest(tLogout, false);
		}

		/// <summary>
		/// An account with an IBAN becomes type CACC with the parsed IBAN; one without uses OtherId
		/// and type CRDC.
		/// </summary>
		private SepaAccount _CovertToSepaAccount(Account aBBVAAcct)
		{
			SepaAccount aSepaAcct = new SepaAccount();

			aSepaAcct.Owner.Name = aBBVAAcct.Owner;
			aSepaAcct.Currency = aBBVAAcct.Currency;
			aSepaAcct.Name = aBBVAAcct.Name;

			if (aBBVAAcct.IBAN == null)
			{
				aSepaAcct.OtherId = aBBVAAcct.OtherId;
				aSepaAcct.TypeCode = "CRDC";
			}
			else
			{
				aSepaAcct.IBAN = SepaIBAN.TryCapture(aBBVAAcct.IBAN);
				aSepaAcct.TypeCode = "CACC";
			}

			return aSepaAcct;
		}

		/// <summary>
		/// Sets Origin and the referrer policy before each GET and adds the session headers.
		/// </summary>
		private string _GetUrl(string sUrl)
		{
			Origin = "https://mobile.bbva.de";
			ReferrerPolicy = HttpReferrerPolicy.StrictOriginWhenCrossOrigin;
			return HttpGet(sUrl, _GetHeaders());
		}

		/// <summary>
		/// Built anew on each call so that the headers carry the current device id and token. The
		/// device id is also the first field of bbva-user-agent.
		/// </summary>
		private HttpHeader[] _GetHeaders()
		{
			return new List<HttpHeader>()
			{
				new HttpHeader("thirdparty-deviceid", m_sDeviceGUID),
				new HttpHeader("bbva-user-agent", $"{m_sDeviceGUID};HTML;Apple;Macintosh;5120x2880;macOS;10.15;forkyDE;1.27.0;xhdpi;;pro;;Firefox;140.0"),
				new HttpHeader("dnt", "1"),
				new HttpHeader("tsec", m_sTsec)
			}.ToArray();
		}

		/// <summary>
		/// Maps each accountTransactions item to a booked entry, with the concept name and extended
		/// name as remittance lines. For PGGP-sourced items with a detail key, it fetches the
		/// transfer detail and fills in the receiver for debits and the sender for credits. Any
		/// exception in that lookup is swallowed, leaving the entry without counterparty data.
		/// </summary>
		private SepaStatementEntry[] _ParseTransaction(JsonObject aResult, string sAccountID)
		{
			List<SepaStatementEntry> vEntries = new List<SepaStatementEntry>();

			foreach (JsonObject aTransaction in aResult["accountTransactions"] as JsonArray ?? new JsonArray())
			{
				SepaTransactionDetails aDetail = new SepaTransactionDetails();
				SepaStatementEntry aEntry = SepaStatementEntry.CreateEntry(aDetail);

				List<string> vInfoLines = new List<string>();
				string sConceptName = (string)aTransaction["concept.name"];
				string sExtendedName = (string)aTransaction["extendedName"];
				DateTime tBookingDate = _TryGetDateTime(aTransaction.GetIfNotEmpty("transactionDate"));
				DateTime tValueDate = _TryGetDateTime(aTransaction.GetIfNotEmpty("valueDate"));
				string sCurrency = (string)aTransaction["amount.currency.id"];
				double fAmountDouble = aTransaction["amount.amount"].ValueAsNumber;

				// Book key
				__AddInf(ref vInfoLines, sConceptName);

				// Note/Tag
				__AddInf(ref vInfoLines, sExtendedName);

				aEntry.BookingDate = tBookingDate;
				aEntry.StatusCode = SepaStatementEntryStatus.Booked;

				// DateTime.MinValue from _TryGetDateTime marks an absent or unparsable date.
				// ValueDate is then left unset, whereas BookingDate is assigned even in that case.
				if (tValueDate != DateTime.MinValue)
				{
					aEntry.ValueDate = tValueDate;
				}

				aEntry.Amount.SetValue((decimal)fAmountDouble);
				aEntry.Amount.Currency = sCurrency;

				if (vInfoLines.Count > 0)
				{
					aDetail.RemittanceInformationLines = vInfoLines.ToArray();
				}

				// Query transaction details
				string sDetailSourceKey = (string)aTransaction["origin.detailSourceKey"];
				string sDetailSourceId = (string)aTransaction["origin.detailSourceId"];

				if (String.Equals(sDetailSourceId, "PGGP", System.StringComparison.CurrentCultureIgnoreCase)
					&& !String.IsNullOrEmpty(sDetailSourceKey))
				{
					// The detail URL joins source key, this code and account id. For example, key
					// K on a debit from account A gives transfers/K-EM-A/.
					string sTrt = aEntry.Amount.IsDebit ? "EM" : "RE";

					try
					{
						string sUrl = $"https://de-net.bbva.com/transfers/v0/transfers/{sDetailSourceKey}-{sTrt}-{sAccountID}/";
						string sDetailResult = _GetUrl(sUrl);

						// Parse details
						if (!string.IsNullOrEmpty(sDetailSourceKey))
						{
							JsonObject jsDetailResult = JsonObject.Parse(sDetailResult);
							if (aEntry.Amount.IsDebit)
							{
								SepaIBAN tCreditorIBAN = SepaIBAN.TryCapture((string)jsDetailResult["data.receiver.contract.number"]);
								string sCreditorName = (string)jsDetailResult["data.receiver.fullName"];

								aDetail.CreditorAccount.IBAN = tCreditorIBAN;
								aDetail.Creditor.Name = sCreditorName;
							}
							else
							{
								SepaIBAN tDebtorIBAN = SepaIBAN.TryCapture((string)jsDetailResult["data.sender.contract.number"]);
								string sDebtorName = (string)jsDetailResult["data.sender.alias"];

								aDetail.DebtorAccount.IBAN = tDebtorIBAN;
								aDetail.Debtor.Name = sDebtorName;
							}
						}
					}
					catch
					{
					}
				}

				vEntries.Add(aEntry);
			}

			return vEntries.ToArray();
		}

		/// <summary>
		/// Trims to 140 characters via ScraperUtil.Trim and skips empty results and
		/// case-insensitive duplicates. An extended name equal to the concept name therefore adds
		/// no second line.
		/// </summary>
		private void __AddInf(ref List<string> vInfLines, string sDetail)
		{
			string sTrimmedLine = ScraperUtil.Trim(sDetail, 140);
			if (String.IsNullOrEmpty(sTrimmedLine)) { return; }

			foreach (string sInf in vInfLines)
			{
				if (sInf.Equals(sTrimmedLine, StringComparison.InvariantCultureIgnoreCase))
				{
					return;
				}
			}

			vInfLines.Add(sTrimmedLine);
		}

		/// <summary>
		/// Requires exactly three fractional digits and an offset such as +01:00. Null, empty or
		/// any other shape returns DateTime.MinValue. The null provider means the current culture
		/// is used, and the offset is converted to local time.
		/// </summary>
		private static DateTime _TryGetDateTime(string sValue)
		{
			DateTime tDate = DateTime.MinValue;

			if (string.IsNullOrEmpty(sValue)) { return tDate; }

			try
			{
				tDate = DateTime.ParseExact(sValue, "yyyy-MM-ddTHH:mm:ss.fffzzz", null);
			}
			catch { }

			return tDate;
		}

		/// <summary>
		/// Matches by IBAN only: each stored IBAN string is parsed again and compared with the
		/// account's IBAN. The first match wins, and stored IBANs that fail to parse never match.
		/// </summary>
		private Account _FindAcct(SepaAccount aAcct)
		{
			foreach (Account aBBVAAcct in m_vBBVAAccounts)
			{
				SepaIBAN tIBAN = SepaIBAN.TryCapture(aBBVAAcct.IBAN);
				if (!tIBAN.IsNull && tIBAN == aAcct.IBAN)
				{
					return aBBVAAcct;
				}
			}

			return null;
		}

		/// <summary>
		/// Builds the body shown in the block comment, with the password as the only element of the
		/// inner array and the username as userID.
		/// </summary>
		private static JsonObject _CreateLoginJson(string sPassword, string sUsername)
		{
			/**
			{"authentication":
			{
				"consumerID":"00000363",
				"authenticationData":[{"authenticationData":["passw"],"idAuthenticationData":"password"}],
				"authenticationType":"02",
				"userID":"user"
			}}
			**/

			JsonObject jsAuth = new JsonObject();
			jsAuth["consumerID"] = "00000363";
			JsonObject jsAuthData = new JsonObject();
			jsAuthData["authenticationData"] = new JsonArray()
			{
				sPassword
			};
			jsAuthData["idAuthenticationData"] = "password";

			jsAuth["authenticationData"] = new JsonArray()
			{
				jsAuthData
			};

			jsAuth["authenticationType"] = "02";
			jsAuth["userID"] = sUsername;

			JsonObject jsAuthWrapper = new JsonObject()
			{
				["authentication"] = jsAuth
			};

			return jsAuthWrapper;
		}

		/// <summary>
		/// Per-account data captured at login and persisted through ToJson and FromJson. A NaN
		/// balance means that no value was found.
		/// </summary>
		private class Account
		{
			public string ID;
			internal string Name;
			internal double Balance = double.NaN;
			internal double AvailableBalance = double.NaN;
			internal string IBAN;
			internal string OtherId;
			internal string Currency;
			internal string Owner { get; set; }

			public static Account FromJson(JsonObject aObject)
			{
				Account aBBVAAcct = new Account();

				aBBVAAcct.ID = (string)aObject["ID"];
				aBBVAAcct.Name = (string)aObject["Name"];
				aBBVAAcct.IBAN = (string)aObject["IBAN"];
				aBBVAAcct.OtherId = (string)aObject["OtherId"];

				// Balance and AvailableBalance are written as numbers by ToJson, possibly as NaN.
				// A missing or blank value keeps the NaN default. Parsing uses the invariant
				// culture.
				string jsBalance = aObject.GetIfNotEmpty("Balance");
				if (!string.IsNullOrWhiteSpace(jsBalance))
				{
					aBBVAAcct.Balance = double.Parse(jsBalance, System.Globalization.CultureInfo.InvariantCulture);
				}

				string jsAvailableBalance = aObject.GetIfNotEmpty("AvailableBalance");
				if (!string.IsNullOrWhiteSpace(jsAvailableBalance))
				{
					aBBVAAcct.AvailableBalance = double.Parse(jsAvailableBalance, System.Globalization.CultureInfo.InvariantCulture);
				}

				aBBVAAcct.Currency = (string)aObject["Currency"];
				aBBVAAcct.Owner = (string)aObject["Owner"];

				return aBBVAAcct;
			}

			/// <summary>
			/// Writes every field under the key that FromJson reads, with the balances written as
			/// doubles, NaN included.
			/// </summary>
			public JsonObject ToJson()
			{
				JsonObject jsObj = new JsonObject()
				{
					["ID"] = ID,
					["Name"] = Name,
					["IBAN"] = IBAN,
					["OtherId"] = OtherId,
					["Balance"] = Balance,
					["AvailableBalance"] = AvailableBalance,
					["Currency"] = Currency,
					["Owner"] = Owner
				};

				return jsObj;
			}
		}

		/// <summary>
		/// Sent as thirdparty-deviceid and inside bbva-user-agent, and replaced by a new GUID on
		/// every fresh login.
		/// </summary>
		private string m_sDeviceGUID;
		private string sLoginUrl = "https://mobile.bbva.de/#/login";
		private string sLoginAuthUrl = "https://de-mobi.bbva.com/TechArchitecture/grantingTickets/V02";
		/// <summary>
		/// Taken from the login response header and sent as the tsec header on each API call.
		/// </summary>
		private string m_sTsec;
		/// <summary>
		/// The customer id from the login result, used in the overview query and in statement
		/// searches.
		/// </summary>
		private string m_sUserID;

		/// <summary>
		/// The accounts from the last login or OnLoad, which _FindAcct searches.
		/// </summary>
		private List<Account> m_vBBVAAccounts = new List<Account>();
	}
}
