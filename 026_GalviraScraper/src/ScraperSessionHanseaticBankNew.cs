/*
 * Runs a login and download session against the bank's JSON web API. OnLogin loads the sign-in
 * page, requests an access token with the user's ID and password, sets it as bearer authentication
 * and fetches the account list, which it keeps in m_vjsAccounts. OnDownloadBalances reads balances
 * and credit limits from that stored list. OnDownloadStatement fetches transactions by account
 * number and then calls OnDownloadBalances to attach balances. OnSave and OnLoad carry the token,
 * the API base URL and the account list across session restarts.
 */
using System;
using System.Text;
using System.Globalization;
using Galvira.Interweb;
using Galvira.Json;
using Galvira.Sepa;
using Galvira.FinTS;
using System.Collections.Generic;

namespace Galvira.Scraper
{
	/****************************************************************************/

	public class ScraperSessionHanseaticBankNew : ScraperSession
	{
		/************************************************************************/

		private JsonObject m_jsAccessToken;
		private string m_sApiBaseUrl;
		private JsonArray m_vjsAccounts;
		/// <summary>
		/// This field is not written by OnSave. It is cleared on login and logout and is only
		/// appended to the no-accounts diagnostic text.
		/// </summary>
		private string m_sHtmlAccountOverview;

		/************************************************************************/

		public override void OnLoad(JsonObject js)
		{
			// The token and the account list default to null when they are absent from the saved
			// data.
			m_jsAccessToken		= js.GetIfNotNaN<JsonObject>("m_jsAccessToken", null);
			m_sApiBaseUrl		= js.GetIfNotEmpty("m_sApiBaseUrl");
			m_vjsAccounts		= js.GetIfNotNaN<JsonArray>("m_vjsAccounts", null);
		}

		/************************************************************************/

		public override void OnSave ( JsonObject js )
		{
			js.SetIfNotEmpty ( "m_jsAccessToken", m_jsAccessToken );
			js.SetIfNotEmpty ( "m_sApiBaseUrl", m_sApiBaseUrl );
			js.SetIfNotEmpty ( "m_vjsAccounts", m_vjsAccounts );
		}

		/************************************************************************/

		public override ScraperResult OnLogin ( out SepaAccount [ ] vAccts, JsonObject jsCredential )
		{
			vAccts		= null;
			m_sHtmlAccountOverview = null;

			string sUserId		= (string) jsCredential[CREDENTIAL_USERID];
			string sPassword	= (string) jsCredential[CREDENTIAL_PASSWORD];

			// Both credentials are required before any network traffic is sent.
			if ( string.IsNullOrEmpty ( sUserId ) || string.IsNullOrEmpty ( sPassword ) )
			{
				return ScraperResult.Failure;
			}

			// === LOAD THE LOGIN PAGE

			HttpGet ( ScraperHanseaticBankNew.INTERNET );

			if ( LastHttpStatus != 200 )
			{
				return new ScraperResult(
										ScraperResultCode.LoginFailure,
										Txt.Get ( "ScraperSessionHanseaticBankNew_LoginPageNotFound" ),
										"OnLogin: login page not found!"
										);
			}

			string	sAuthApiBaseUrl			= "https://connecthb.hanseaticbank.de";
			string	sHanAuthAppClientId		= "YOUR_CLIENT_ID";
			string	sHanAuthAppClientSecret	= "YOUR_CLIENT_SECRET";
			string	sPortalApiBaseUrl		= "https://connecthb.hanseaticbank.de";

			// === AUTHENTICATION TOKEN REQUEST

			string sUrl		= sAuthApiBaseUrl + "/token";

			// Preflight request
			HttpRequest aRequest		= CreateRequest ( sUrl, "OPTIONS" );
			// A CORS preflight like the one a browser sends, announcing a POST with an
			// authorization header. Its response is not examined.
			aRequest.SetRequestHeader ( "Accept", "*/*" );
			aRequest.SetRequestHeader ( "Accept-Language", "de" );
			aRequest.SetRequestHeader ( "Accept-Encoding", "gzip, deflate, br" );
			aRequest.SetRequestHeader ( "Access-Control-Request-Method", "POST" );
			aRequest.SetRequestHeader ( "Access-Control-Request-Headers", "authorization" );
			aRequest.SetRequestHeader ( "Referer", ScraperHanseaticBankNew.INTERNET );
			HttpSendRequest ( aRequest, false );

			// POST request

			UrlQueryParams	aQuery				= new UrlQueryParams ( );
			// The token request carries a custom grant type, the password and the login ID. The
			// resulting query string is turned into ASCII bytes for a form-encoded POST body.
			aQuery.Add ( "grant_type", "hbSCACustomPassword" );
			aQuery.Add ( "password", sPassword );
			aQuery.Add ( "loginId", sUserId );

			string			sQuery				= aQuery.ToString ( );
			byte [ ]		vnQuery				= Encoding.ASCII.GetBytes ( sQuery );

			// The application client ID and secret are set as credentials for the token POST,
			// separate from the user's login, which travels in the body.
			SetCredentials ( sHanAuthAppClientId, sHanAuthAppClientSecret );
			aRequest = CreateRequest ( sUrl, "POST" );
			aRequest.SetRequestHeader ( "Accept", "application/json, text/plain, */*" );
			aRequest.SetRequestHeader ( "Accept-Language", "de" );
			aRequest.SetRequestHeader ( "Accept-Encoding", "gzip, deflate, br" );
			aRequest.SetRequestHeader ( "Referer", ScraperHanseaticBankNew.INTERNET );
			aRequest.SetPostData ( vnQuery, "application/x-www-form-urlencoded", null );
			HttpSendRequest ( aRequest, false );

			byte [ ] vnData			= aRequest.ResponseData;
			string sData			= ( vnData != null ) ? ContentEncoding.GetString ( vnData ) : null;

			// Only a body that starts with "{" is treated as JSON. An empty response or any other
			// body ends the login here.
			if ( string.IsNullOrEmpty ( sData ) || ! sData.StartsWith ( "{" ) )
			{
				return new ScraperResult(
										ScraperResultCode.LoginFailure,
										Txt.Get ( "ScraperSessionHanseaticBankNew_LoginError" ),
										"OnLogin: login response error!"
										);
			}

			JsonObject js			= JsonObject.Parse ( sData );
			string sTokenAccess		= js.GetIfNotEmpty ( "access_token" );

			if ( string.IsNullOrEmpty ( sTokenAccess ) )
			{
				return new ScraperResult(
										ScraperResultCode.LoginFailure,
										Txt.Get ( "ScraperSessionHanseaticBankNew_LoginError" ),
										"OnLogin: no access_token!"
										);
			}

			// The whole token response is stored, not just access_token, so that OnSave can
			// persist it and OnDownloadStatement can reuse it.
			m_jsAccessToken = js;
			m_sApiBaseUrl = sPortalApiBaseUrl;
			SetBearerAuthentication ( (string) m_jsAccessToken [ "access_token" ] );

			// === ACCOUNT LIST REQUEST

			sUrl = sPortalApiBaseUrl + "/customerportal/1.0/accounts";
			sData = HttpGet ( sUrl );

			// The account list must be a JSON array; anything else counts as no overview.
			if ( ! sData.StartsWith ( "[" ) )
			{
				return new ScraperResult(
										ScraperResultCode.Failure,
										Txt.Get ( "ScraperSessionHanseaticBankNew_NoAccountOverview" ),
										"OnLogin: no accounts overview!"
										);
			}

			m_vjsAccounts = JsonArray.Parse ( sData );

			var vAccounts = new List<SepaAccount> ( );
			var vBalances = new List<SepaBalance> ( );

			foreach ( JsonObject jsAcct in m_vjsAccounts )
			{
				SepaAccount aAcct = new SepaAccount ( );
				// Each array element becomes one account. The IBAN comes from "iban", the name
				// joins product type and label with a space, and the owner comes from "shortName".
				// Type code CACC is set for all of them.
				SepaIBAN aIBAN = new SepaIBAN ( (string) jsAcct [ "iban" ] );
				string sName = (string) jsAcct [ "productType" ] + " " + (string) jsAcct [ "productLabel" ];
				string sShortName = (string) jsAcct [ "shortName" ];
				string sTpan = (string) jsAcct [ "tpan" ];
				// The card number is masked by replacing characters 6 to 11, e.g.
				// "1234567890123456" becomes "123456******3456". A missing number, or one shorter
				// than 12 characters, is kept as it is.
				if ( sTpan != null && sTpan.Length >= 12 )
				{
					sTpan = sTpan.Remove ( 6, 6 ).Insert ( 6, "******" );
				}

				aAcct.IBAN = aIBAN;
				aAcct.Owner.Name = sShortName;
				aAcct.Name = sName;
				aAcct.TypeCode = "CACC";

				vAccounts.Add ( aAcct );

				SepaBalance aBalance = new SepaBalance (	(decimal) jsAcct [ "saldo" ].ValueAsNumber,
															"EUR",
															DateTime.Today,
															SepaBalanceType.ClosingBooked
															);
				if ( aBalance != null )
				{
					vBalances.Add ( aBalance );
				}

				// Save card details

				if ( ! string.IsNullOrEmpty ( sShortName ) || ! string.IsNullOrEmpty ( sTpan ) )
				{
					// Card details are recorded when either the short name or the masked card
					// number from above is present.
					AddCardDetails ( sShortName, sTpan );
				}
			}

			// An empty array yields ScraperFailure, and vAccts stays null.
			if ( vAccounts.Count == 0 )
			{
				return new ScraperResult(
										ScraperResultCode.ScraperFailure,
										Txt.Get ( "ScraperSessionHanseaticBankNew_NoAccounts" ),
										"OnLogin: No accounts found!\n" + m_sHtmlAccountOverview
										);
			}

			vAccts = vAccounts.ToArray ( );

			return ScraperResult.Success;
		}

		/************************************************************************/

		public override ScraperResult OnDownloadBalances(out SepaBalance[] vaBalances, SepaAccount aAcct)
		{
			vaBalances		= null;

			// Balances come only from the list stored at login or restored by OnLoad; without that
			// list nothing is downloaded.
			if ( ( aAcct == null ) ||
					( m_vjsAccounts == null ) ||
					( m_vjsAccounts.Count == 0 )
				)
			{
				return ScraperResult.Failure;
			}

			var vBalances		= new List<SepaBalance> ( );

			foreach ( JsonObject aAcctJSON in m_vjsAccounts )
			{
				string sIBAN		= aAcctJSON.GetIfNotEmpty ( "iban" );

				if ( string.IsNullOrEmpty ( sIBAN ) )
				{
					continue;
				}

				// Matching is by exact IBAN text. An entry with a different or missing IBAN is
				// skipped, and every matching entry adds one balance.
				if ( sIBAN != aAcct.IBAN.IBAN )
				{
					continue;
				}

				string sCreditLimit	= aAcctJSON.GetIfNotEmpty ( "limit" );
				string sBalance		= aAcctJSON.GetIfNotEmpty ( "saldo" );

				// A matching entry without "saldo" fails at once, even if other entries matched
				// earlier.
				if ( string.IsNullOrEmpty ( sBalance ) )
				{
					return new ScraperResult(
											ScraperResultCode.ScraperFailure,
											Txt.Get ( "ScraperSessionHanseaticBankNew_NoBalance" ),
											"OnDownloadBalances: no balance found:\n" + m_vjsAccounts.ToString ( )
											);
				}

				decimal dBalance		= ScraperUtil.ParseValue ( sBalance );
				string sCurrency	= "EUR";

				// The currency is fixed to EUR and the date to today. A "limit" value, when
				// present, becomes the credit line in the same currency.
				SepaBalance aBalanceAvailable = new SepaBalance ( dBalance, sCurrency, DateTime.Today, SepaBalanceType.ClosingBooked );
				aBalanceAvailable.Type = SepaBalanceType.ClosingBooked;

				// Add credit line

				if ( ! string.IsNullOrEmpty ( sCreditLimit ) )
				{
					decimal dCreditLimit = ScraperUtil.ParseValue ( sCreditLimit );
					aBalanceAvailable.CreditLineAmount.Amount = dCreditLimit;
					aBalanceAvailable.CreditLineAmount.Currency = sCurrency;
				}

				// Save for later

				vBalances.Add ( aBalanceAvailable );
			}

			if ( vBalances.Count == 0 )
			{
				return new ScraperResult(
										ScraperResultCode.ScraperFailure,
										Txt.Get ( "ScraperSessionHanseaticBankNew_NoBalance" ),
										"OnDownloadBalances: No balance found:\n" + m_vjsAccounts.ToString ( )
										);
			}

			vaBalances		= vBalances.ToArray ( );

			return ScraperResult.Success;
		}

		/************************************************************************/

		public override ScraperResult OnDownloadStatement(out SepaStatement aStmt, SepaAccount aAcct, DateTime tFromDate)
		{
			aStmt		= null;

			// Ensure we are logged in
			if ( string.IsNullOrEmpty ( (string) m_jsAccessToken ) )
			{
				return new ScraperResult(
										ScraperResultCode.ScraperFailure,
										Txt.Get ( "ScraperSessionHanseaticBankNew_NoAccessToken" ),
										"OnDownloadStatement: empty m_jsAccessToken"
										);
			}

			// Re-applying the bearer token lets a session restored through OnLoad download without
			// a new login.
			SetBearerAuthentication ( (string) m_jsAccessToken [ "access_token" ] );

			// Get fromDate

			DateTime tMinDate		= DateTime.Today.AddDays ( -MaxStatementDays );

			if ( tFromDate > tMinDate )
			{
				tMinDate = tFromDate;
			}

			// Get bank's account number

			string sAcctNo		= aAcct.GermanAcctNo;

			// The request path uses the account's German account number, not the IBAN.
			if ( string.IsNullOrEmpty ( sAcctNo ) )
			{
				return new ScraperResult(
										ScraperResultCode.ScraperFailure,
										Txt.Get ( "ScraperSessionHanseaticBankNew_NoAccountNumber" ),
										"OnDownloadStatement: no account number provided!"
										);
			}

			// Statement not possible without knowing account currency
			if ( string.IsNullOrEmpty ( aAcct.Currency ) )
			{
				return ScraperResult.Failure;
			}

			// Get statement
			string sUrl			= m_sApiBaseUrl + "/customerportal/1.0/transactions/" + sAcctNo;
			string sData		= HttpGet ( sUrl );

			if ( ! sData.StartsWith ( "[" ) )
			{
				return new ScraperResult(
										ScraperResultCode.Failure,
										Txt.Get ( "ScraperSessionHanseaticBankNew_NoTransactionsTable" ),
										"OnDownloadStatement: no transactions for account " + sAcctNo
										);
			}

			// Each array element becomes one entry. Any element that is missing an amount or
			// carries an unknown currency code abandons the whole statement.
			JsonArray jmTransactions		= JsonArray.Parse ( sData );

			// Set transactions
			aStmt		= new SepaStatement ( "Rpt" );

			foreach ( JsonObject jmTransaction in jmTransactions )
			{
				string sDateBook	= jmTransaction.GetIfNotEmpty ( "bookingdate" );
				string sDateTrans	= jmTransaction.GetIfNotEmpty ( "transactiondate" );
				// The booking date also serves as the transaction date-time. Dates not in
				// yyyy-MM-dd form come back as MinValue instead of failing.
				DateTime tDateBook	= _ParseDate ( sDateBook );
				DateTime tDateTrans	= _ParseDate ( sDateTrans );
				string sAmount		= jmTransaction.GetIfNotEmpty ( "amount" );

				if ( string.IsNullOrEmpty ( sAmount ) )
				{
					return new ScraperResult(
											ScraperResultCode.ScraperFailure,
											Txt.Get ( "ScraperSessionHanseaticBankNew_NoValue" ),
											"OnDownloadStatement: no amount found:\n" + sData
											);
				}

				decimal dAmount		= ScraperUtil.ParseValue ( sAmount, true );
				// A missing currencyCode defaults to 0, which _CurrencyString does not map, so it
				// fails like any other unknown code.
				int nCurrencyCode	= jmTransaction.GetIfNotNaN<int> ( "currencyCode", 0 );
				string sCurrency	= _CurrencyString ( nCurrencyCode );

				if ( string.IsNullOrEmpty ( sCurrency ) )
				{
					return new ScraperResult(
											ScraperResultCode.ScraperFailure,
											Txt.Format ( "ScraperSessionHanseaticBankNew_UnknownCurrency", nCurrencyCode ),
											"OnDownloadStatement: unknown currencyCode in transaction:\n" + sData
											);
				}

				string sRemittance	= jmTransaction.GetIfNotEmpty ( "description" );

				SepaTransactionDetails aDetails		= new SepaTransactionDetails ( );
				SepaStatementEntry aEntry			= SepaStatementEntry.CreateEntry ( aDetails );
				aDetails.TransactionDateTime		= tDateBook;

				aDetails.RemittanceInformation = SepaUtil.Trim ( sRemittance, 140 );

				aEntry.BookingDate = tDateBook;
				aEntry.ValueDate = tDateTrans;
				// SetValue receives the signed amount, and no separate credit/debit indicator is
				// set here.
				aEntry.Amount.SetValue ( dAmount );
				aEntry.Amount.Currency = sCurrency;

				aStmt.Entries.InsertEntry ( aEntry, true );
			}

			// Get the balance

			var aBalanceResult = OnDownloadBalances ( out var vaBalances, aAcct );

			// Balances are fetched through OnDownloadBalances from the stored account list,
			// matched by the statement account's IBAN. A failure there passes its code on with a
			// statement-specific message.
			if ( ! aBalanceResult.IsSuccess )
			{
				return new ScraperResult(
										aBalanceResult.Code,
										Txt.Get ( "ScraperSessionHanseaticBankNew_NoBalance" ),
										"OnDownloadStatement: failed to download balance!"
										);
			}

			foreach ( SepaBalance aBalance in vaBalances )
			{
				aStmt.Balances.Add ( aBalance );
			}

			// Done
			aStmt.Account		= aAcct;

			return ScraperResult.Success;
		}

		/************************************************************************/

		public override void OnLogout()
		{
			// The stored account list is not cleared here, so OnDownloadBalances can still find it
			// after logout.
			m_sHtmlAccountOverview = null;
			m_jsAccessToken = null;
			m_sApiBaseUrl = null;
		}

		/************************************************************************/

		private string _CurrencyString(int nCurrencyCode)
		{
			string sCurrency = null;

			// Only numeric code 978 maps to EUR. Every other code yields null, which
			// OnDownloadStatement reports as an unknown currency.
			if (nCurrencyCode == 978)
			{
				sCurrency = "EUR";
			}

			return sCurrency;
		}

		/************************************************************************/

		private string _GetValue(string sJavaScript, string sVariable)
		{
			string sValue=null;

			// Example: with sVariable "token =" and text containing token = "abc", the method
			// returns abc, the value between the next two double quotes. Only a match after
			// position 0 counts, and the quotes are searched within the 3000 characters after the
			// name.
			int	nPos		= sJavaScript.IndexOf ( sVariable );
			if ( nPos > 0 )
			{
				string sJS		= sJavaScript.Substring ( nPos + sVariable.Length, 3000 );
				nPos			= sJS.IndexOf ( '"' );
				string sAfterQuote		= sJS.Substring ( nPos + 1 );
				int nPos2		= sAfterQuote.IndexOf ( '"' );
				sValue			= sAfterQuote.Substring ( 0, nPos2 );
			}

			return sValue;
		}

		/************************************************************************/

		// Accepts "yyyy-MM-dd"
		private DateTime _ParseDate ( string sDate )
		{
			// Whitespace around the date is allowed. Null, empty or other formats give MinValue.
			var ok = DateTime.TryParseExact ( sDate, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out var dt );
			return !ok ? DateTime.MinValue : dt;
		}

		/************************************************************************/
	}

	/****************************************************************************/
}
