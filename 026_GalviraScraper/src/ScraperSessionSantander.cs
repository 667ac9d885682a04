/*
 * Signs a user in to the bank's online banking and downloads accounts, balances, statements and
 * postbox PDFs from its JSON API. OnLogin follows redirect chains by hand to collect a login code
 * and signature method, then either loads the accounts at once or returns a challenge that
 * OnContinueLogin answers. Both paths end in _GetAllAccounts, which gets the bearer token and
 * client id and builds m_jsAcctDataArray. The download methods look up per-account links and ids
 * in that array, so it must be filled by login or restored by OnLoad first. OnSave and OnLoad
 * carry this state across the two login steps.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using Galvira.Json;
using Galvira.Sepa;
using Galvira.Swift;
using Galvira.Interweb;

namespace Galvira.Scraper
{
public class ScraperSessionSantander : ScraperSession
{

	internal const string BANKING_URL = "https://meine.santander.de/";
	internal const string LOGIN_URL = "https://meine.santander.de/login/olb_access_control/login";
	internal const string TRANSACTION_URL = "https://meine.santander.de/login/olb_access_control/2fa/transaction";
  /// <summary>
  /// Statement history limit in days, used by OnDownloadStatement to clamp the start date.
  /// </summary>
  internal const int MAXSTATEMENTDAYS = 364;

  /// <summary>
  /// Fallback URLs, replaced during login by the "url.logout" and "url.api" values of the config
  /// response when those are present.
  /// </summary>
  private string m_sLogoutUrl = "https://meine.santander.de/olb/logout";
  /// <summary>
  /// Kept with a trailing slash, because the helpers strip one leading slash from relative links
  /// before appending them.
  /// </summary>
  private string m_sApiUrl = "https://api.santander.de/scb-internet/client-external/";
  /// <summary>
  /// One object per imported account, keyed by "account_number" (the card PAN or the IBAN string),
  /// holding balance, currency, localId and the detail and transactions links.
  /// </summary>
  private JsonArray m_jsAcctDataArray;
  /// <summary>
  /// Raw postbox document list from the last OnDownloadDocumentList call, searched by
  /// OnDownloadDocument.
  /// </summary>
  private JsonArray m_jsDocumentArray;
  private string m_sReferer;
  /// <summary>
  /// Value of the "code" query parameter taken from the login redirects and sent back in each 2fa
  /// transaction post.
  /// </summary>
  private string m_sCode;
  private string m_sClientId;
  private string m_sAccessToken;
  /// <summary>
  /// Either the "signMethod" redirect parameter, "none" when a session cookie already exists, or
  /// the method id from the transaction response; OnContinueLogin refuses to run while it is empty.
  /// </summary>
  private string m_sSignatureMethod;

  public ScraperSessionSantander()
  {
    MaxStatementDays = MAXSTATEMENTDAYS;
  }

  /// <summary>
  /// Restores every field written by OnSave; string fields that were empty at save time come back
  /// as whatever GetIfNotEmpty yields for a missing key.
  /// </summary>
  public override void OnLoad(JsonObject js)
  {
    m_jsAcctDataArray = js["m_jsAcctDataArray"] as JsonArray;
    m_jsDocumentArray = js["m_jsDocumentArray"] as JsonArray;
    m_sReferer = js.GetIfNotEmpty("m_sReferer");
    m_sCode = js.GetIfNotEmpty("m_sCode");
    m_sClientId = js.GetIfNotEmpty("m_sClientId");
    m_sAccessToken = js.GetIfNotEmpty("m_sAccessToken");
    m_sSignatureMethod = js.GetIfNotEmpty("m_sSignatureMethod");
  }

  public override void OnSave(JsonObject js)
  {
    js["m_jsAcctDataArray"] = m_jsAcctDataArray;
    js["m_jsDocumentArray"] = m_jsDocumentArray;
    js.SetIfNotEmpty("m_sReferer", m_sReferer);
    js.SetIfNotEmpty("m_sCode", m_sCode);
    js.SetIfNotEmpty("m_sClientId", m_sClientId);
    js.SetIfNotEmpty("m_sAccessToken", m_sAccessToken);
    js.SetIfNotEmpty("m_sSignatureMethod", m_sSignatureMethod);
  }

  /// <summary>
  /// Runs the first login step: it fetches the entry page, posts the credentials, follows the
  /// redirects, reads the config, and then either returns the accounts or returns a challenge for
  /// OnContinueLogin. Any failed HTTP step ends in a LoginFailure result.
  /// </summary>
  public override ScraperResult OnLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
  {
    vAccts = null;
    ScraperResult result = null;
    // Clears the cached postbox list so that documents from an earlier session are not matched.
    m_jsDocumentArray = null;

    string sUserId = (string)jsCredential[CREDENTIAL_USERID];
    string sPassword = (string)jsCredential[CREDENTIAL_PASSWORD];

    if (string.IsNullOrEmpty(sUserId) || string.IsNullOrEmpty(sPassword))
    {
      return ScraperResult.Failure;
    }

    // Starts from an empty cookie jar; only the stored login-transaction cookie is carried over,
    // taken from the contact.
    ResetCookies();

    ScraperContactSantander aContact = (ScraperContactSantander) Contact;
    string sCookieValue = aContact.SantanderLoginTransaction;
    if (!string.IsNullOrEmpty(sCookieValue))
    {
      SetCookie(
        "Santander-Login-Transaction",
        sCookieValue,
        "/",
        "meine.santander.de"
      );
    }

    // Redirects are followed by hand, so each Location header can be examined, and HTTP errors
    // become status checks rather than exceptions.
    AllowRedirects = false;
    ThrowOnHttpError = false;

    var oRequest = CreateRequest("https://meine.santander.de/olb", "GET");
    HttpSendRequest(oRequest, false);
    string sRedirectUrl = oRequest.GetResponseHeaderValue("location");

    while(!string.IsNullOrEmpty(sRedirectUrl))
    {
      if(sRedirectUrl.StartsWith("http:"))
      {
        sRedirectUrl = "https:" + sRedirectUrl.Substring(5);
      }
      oRequest = CreateRequest(sRedirectUrl, "GET");
      HttpSendRequest(oRequest, false);
      sRedirectUrl = oRequest.GetResponseHeaderValue("location");
    }

    AllowRedirects = true;
    
    // Once the loop ends, the last response had no Location header, so a status of 300 or more
    // here means the login page itself could not be fetched.
    if (LastHttpStatus >= 300)
    {
      string sBody = System.Text.Encoding.UTF8.GetString(oRequest.ResponseData);
      return new ScraperResult(
        ScraperResultCode.LoginFailure,
        Txt.Get("ScraperSessionSantander_LoginError"),
        "OnLogin: can't get login page:\n" + sBody
      );
    }

    oRequest = CreateRequest(LOGIN_URL, "POST");
    JsonObject jsRequest = new JsonObject();

    jsRequest["alias"] = sUserId;
    jsRequest["password"] = sPassword;
    oRequest.SetPostData(jsRequest.ToByteArray(), "application/json", "utf-8");

    HttpSendRequest(oRequest, false);
    // Stores whatever login-transaction cookie the server now holds on the contact, so the next
    // login can send it back.
    sCookieValue = GetCookie("Santander-Login-Transaction");
    aContact.SantanderLoginTransaction = sCookieValue;
    string sResponse = System.Text.Encoding.UTF8.GetString(oRequest.ResponseData);

    if(LastHttpStatus > 399)
    {
      return new ScraperResult(
        ScraperResultCode.LoginFailure,
        Txt.Get("ScraperSessionSantander_LoginError"),
        "OnLogin: login error:\n" + sResponse
      );
    }

    // Resets both values so that only parameters seen in this redirect chain count.
    AllowRedirects = false;
    sRedirectUrl = oRequest.GetResponseHeaderValue("location");
    m_sCode = null;
    m_sSignatureMethod = null;

    while (!string.IsNullOrEmpty(sRedirectUrl))
    {
      // An error redirect also drops the stored login-transaction cookie, so the next attempt
      // starts without it.
      if(sRedirectUrl.Contains("/error"))
      {
        aContact.SantanderLoginTransaction = null;
        return new ScraperResult(
          ScraperResultCode.LoginFailure,
          Txt.Get("ScraperSessionSantander_LoginTempError"),
          "OnLogin: login redirect error:\n" + System.Text.Encoding.UTF8.GetString(oRequest.ResponseData)
        );
      }
      // Each hop becomes the Referer for later requests, and a later hop that carries code or
      // signMethod overrides the value from an earlier one.
      m_sReferer = sRedirectUrl;
      string sVal = ScraperHelper.ScrapeValue(sRedirectUrl, "code=([^&]*)");
      if(!string.IsNullOrEmpty(sVal))
      {
        m_sCode = sVal;
      }
      sVal = ScraperHelper.ScrapeValue(sRedirectUrl, "signMethod=([^&]*)");
      if(!string.IsNullOrEmpty(sVal))
      {
        m_sSignatureMethod = sVal;
      }

      oRequest = CreateRequest(sRedirectUrl, "GET");
      HttpSendRequest(oRequest, false);
      sRedirectUrl = oRequest.GetResponseHeaderValue("location");
    }

    AllowRedirects = true;

    // Without a session cookie, the login still needs a second factor, so the login config is
    // read. With one, the session is already open: the signature method is forced to "none" and
    // the banking config is read instead.
    if (string.IsNullOrEmpty(GetCookie("Santander-OLB-Session-Id")))
    {
      sResponse = HttpGet("https://meine.santander.de/login/config");
    }
    else
    {
      m_sSignatureMethod = "none";
      sResponse = HttpGet("https://meine.santander.de/olb//config");
    }

    if (LastHttpStatus > 399)
    {
      return new ScraperResult(
        ScraperResultCode.LoginFailure,
        Txt.Get("ScraperSessionSantander_LoginError"),
        "OnLogin: login config error:\n" + sResponse
      );
    }

    JsonObject jsConfig = JsonObject.Parse(sResponse);

    string sUrlApi = null;
    string sUrlLogout = null;
    if (jsConfig != null)
    {
      sUrlApi = jsConfig.GetIfNotEmpty("url.api");
      sUrlLogout = jsConfig.GetIfNotEmpty("url.logout");
    }
    // Config values replace the defaults only when they are non-empty, so a missing or unparsable
    // config keeps the current URLs.
    m_sApiUrl = string.IsNullOrEmpty(sUrlApi) ? m_sApiUrl : sUrlApi;
    m_sLogoutUrl = string.IsNullOrEmpty(sUrlLogout) ? m_sLogoutUrl : sUrlLogout;

    string sModifiedMessage = null;
    //if challenge response possible, return challenge:
    if (m_sSignatureMethod == "none")
    {
      // No second factor is needed, so the accounts are loaded at once through the same base that
      // supplied the config.
      return this._GetAllAccounts(out vAccts, "https://meine.santander.de/olb//");
    }
    else if (m_sSignatureMethod == "SMS_OTP")
    {
      // An SMS one-time password is expected, so the caller is asked for a TAN that
      // OnContinueLogin sends as customerSignature.
      result = new ScraperResult(
        ScraperResultChallengeType.SimpleTAN,
        Txt.Get("ScraperSessionSantander_ChallengeText"),
        (byte[]) null
      );
    }
    else
    {
      // For any other method, the code is posted to the transaction endpoint and the response says
      // which method was chosen and what challenge text to show.
      jsRequest = new JsonObject();
      jsRequest["code"] = m_sCode;

      HttpHeader[] vHeaders = {
        new HttpHeader("Origin", BANKING_URL),
        new HttpHeader("Referer", "https://meine.santander.de/login/"),
        new HttpHeader("santander-client-type", "WEB_OLB"),
        new HttpHeader("Authorization", "Bearer")
      };

      // The helper follows one Location header with a GET, so sResponse may be the body of the
      // redirect target rather than the body of the post.
      sResponse = _HTTPPostRequestRedirect(TRANSACTION_URL, jsRequest, vHeaders);

      string sChallText = null;
      if (sResponse.StartsWith("{"))
      {
        jsConfig = JsonObject.Parse(sResponse);
        if (jsConfig != null)
        {
          m_sSignatureMethod = jsConfig.GetIfNotEmpty("choosenDigitalSignatureMethod.methodId");
          sChallText = jsConfig.GetIfNotEmpty("challengeData.data");
          sModifiedMessage = jsConfig.GetIfNotEmpty("moreInformation");
        }
      }

      if (!string.IsNullOrEmpty(sChallText))
      {
        // A challenge with no TAN input: the caller shows the text and then calls OnContinueLogin,
        // which posts only the code.
        result = new ScraperResult(
          ScraperResultChallengeType.NoTAN,
          sChallText,
          (byte[]) null
        );
      }
    }

    // Reached when the transaction response had no challenge text; the server's moreInformation
    // text, if any, becomes the user-facing message.
    if (result == null)
    {
      result = new ScraperResult(
        ScraperResultCode.LoginFailure,
        sModifiedMessage,
        "OnLogin: no challenge data!"
      );
    }

    return result;
  }

  /// <summary>
  /// Runs the second login step using m_sCode and m_sSignatureMethod left by OnLogin (or restored
  /// by OnLoad), then loads the accounts. It throws when OnLogin has set no signature method, or
  /// when an SMS TAN is expected but the credential has no response.
  /// </summary>
  public override ScraperResult OnContinueLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
  {
    vAccts = null;
    if(string.IsNullOrEmpty(m_sSignatureMethod))
    {
      throw new InvalidOperationException();
    }

    JsonObject jsRequest = new JsonObject();
    if (m_sSignatureMethod == "SMS_OTP")
    {
      // Squeeze is applied to the user's TAN input before it is checked for emptiness and sent.
      string aCredentialResponse = ScraperUtil.Squeeze(jsCredential.GetIfNotEmpty(CREDENTIAL_CHALLENGERESPONSE));

      if (string.IsNullOrEmpty(aCredentialResponse))
      {
        throw new ArgumentException();
      }

      jsRequest["customerSignature"] = aCredentialResponse;
    }

    jsRequest["code"] = m_sCode;

    HttpHeader[] vHeaders = {
      new HttpHeader("Origin", BANKING_URL),
      new HttpHeader("Referer", "https://meine.santander.de/login/"),
      new HttpHeader("santander-client-type", "WEB_OLB"),
      new HttpHeader("Authorization", "Bearer")
    };

    string sResponse = _HTTPPostRequestRedirect(TRANSACTION_URL, jsRequest, vHeaders);

    JsonObject jsResponse = null;
    string challangeData = null;
    
    if (sResponse.StartsWith("{"))
    {
      jsResponse = JsonObject.Parse(sResponse);
      if (jsResponse != null)
      {
        challangeData = jsResponse.GetIfNotEmpty("challengeData.data");
      }
    }

    // A 409 Conflict that carries challenge data means the transaction is not confirmed yet, so
    // the new challenge text is returned and the caller can call this method again.
    if(LastHttpStatus == 409 && !string.IsNullOrEmpty(challangeData))
    {
      return new ScraperResult(
          ScraperResultChallengeType.NoTAN,
          challangeData,
          (byte[]) null
      );
    }
    
    if(LastHttpStatus > 399)
    {
      return new ScraperResult(
        ScraperResultCode.LoginFailure,
        Txt.Get("ScraperSessionSantander_LoginError"),
        "OnContinueLogin: error on 2fa/transaction:\n" + sResponse
      );
    }

    // Uses a base ending in a single slash, unlike the "none" path in OnLogin, which passes its
    // own base string.
    return this._GetAllAccounts(out vAccts, "https://meine.santander.de/olb/");
  }

  /// <summary>
  /// Returns one InterimAvailable balance dated today. It prefers the balance stored from the
  /// global view at login and falls back to the account's detail endpoint when no stored balance
  /// exists.
  /// </summary>
  public override ScraperResult OnDownloadBalances(
    out SepaBalance[] vaBalances,
    SepaAccount aAcct)
  {
    vaBalances = null;
    if(aAcct == null)
    {
      throw new ArgumentNullException();
    }

    if(m_jsAcctDataArray == null || m_jsAcctDataArray.Count <= 0)
    {
      return new ScraperResult(
        ScraperResultCode.ScraperFailure,
        Txt.Get("ScraperSessionSantander_ErrorEmptyAcctsList"),
        "OnDownloadBalances: Account data array is empty!"
      );
    }

    List<SepaBalance> aBalances = new List<SepaBalance>();
    // The lookup key is the IBAN string or, when that is null, OtherId, which mirrors the
    // account_number that _GetAccount stores for IBAN and card accounts.
    string sAcctNo = aAcct.IBAN.IBAN ??  aAcct.OtherId;
    string sBalance = _GetStoredAcctData(sAcctNo, "balance");
    string sCurrency = _GetStoredAcctData(sAcctNo, "currency");

    if(!string.IsNullOrEmpty(sBalance))
    {
      // The stored amount is the raw string from the global view, so it is parsed with a US
      // decimal format (a dot as the decimal separator).
      SepaBalance aBalance = new SepaBalance(
        ScraperUtil.ParseValue(sBalance, ScraperDecimalFormat.US),
        sCurrency,
        DateTime.Today,
        SepaBalanceType.InterimAvailable
      );

      aBalances.Add(aBalance);
    }
    else
    {
      string sAcctLink = _GetStoredAcctData(sAcctNo, "detail_link");
      if(string.IsNullOrEmpty(sAcctLink))
      {
        return new ScraperResult(
          ScraperResultCode.ScraperFailure,
          Txt.Get("ScraperSessionSantander_ErrorNoAcctLinks"),
          "OnDownloadBalances: can't find account link of account " + sAcctNo
        );
      }

      if(string.IsNullOrEmpty(m_sAccessToken))
      {
        return new ScraperResult(
          ScraperResultCode.ScraperFailure,
          Txt.Get("ScraperSessionSantander_ErrorNoAccessToken"),
          "OnDownloadBalances: empty m_jsAccessToken"
        );
      }
      SetBearerAuthentication(m_sAccessToken);
      string sUrl = m_sApiUrl + sAcctLink;
      string sResponse = _HttpGetSantander(sUrl);

      if(LastHttpStatus > 399)
      {
        return new ScraperResult(
          ScraperResultCode.ScraperFailure,
          Txt.Get("ScraperSessionSantander_ErrorBalance"),
          "OnDownloadBalances: error on getting account details:\n" + sResponse
        );
      }

      JsonObject jsAcctData = JsonObject.Parse(sResponse);
      if(jsAcctData == null)
      {
        return new ScraperResult(
          ScraperResultCode.ScraperFailure,
          Txt.Get("ScraperSessionSantander_ErrorBalance"),
          "OnDownloadBalances: couldn't retrieve account details:\n" + sResponse
        );
      }

      // Account kinds nest their balances under different keys, so the three known paths are tried
      // in order and the first array found is used.
      JsonArray jsBalances = jsAcctData["account.balances"] as JsonArray;
      if(jsBalances == null)
      {
        jsBalances = jsAcctData["cardDetails.balances"] as JsonArray;
      }
      if(jsBalances == null)
      {
        jsBalances = jsAcctData["hybrid.balances"] as JsonArray;
      }
      if(jsBalances == null)
      {
        return new ScraperResult(
          ScraperResultCode.ScraperFailure,
          Txt.Get("ScraperSessionSantander_ErrorBalance"),
          "OnDownloadBalances: no balances in response:\n" + sResponse
        );
      }

      // Only the first "authorised" entry is used; any other balance types are ignored, and an
      // array without one leads to the failure below.
      foreach(JsonObject jsBalance in jsBalances)
      {
        if((string)jsBalance["balanceType"] == "authorised")
        {
          sCurrency = (string)jsBalance["balanceAmount.currency"];
          SepaBalance aBalance = new SepaBalance(
            (decimal)jsBalance["balanceAmount.amount"],
            sCurrency,
            DateTime.Today,
            SepaBalanceType.InterimAvailable
          );

          aBalances.Add(aBalance);
          break;
        }
      }

      if(aBalances.Count == 0)
      {
        return new ScraperResult(
          ScraperResultCode.ScraperFailure,
          Txt.Get("ScraperSessionSantander_ErrorBalance"),
          "OnDownloadBalances: No balance found in json response:\n" + sResponse
        );
      }
    }

    vaBalances = aBalances.ToArray();
    return ScraperResult.Success;
  }

  /// <summary>
  /// Fetches booked or card transactions from the account's transactions link into a new "Rpt"
  /// statement, following card pages through the Repos-Card header. It then adds today's balances
  /// from OnDownloadBalances. An account with no transactions link gets an empty statement and
  /// still succeeds.
  /// </summary>
  public override ScraperResult OnDownloadStatement(
    out SepaStatement aStmt,
    SepaAccount aAcct,
    DateTime tFromDate)
  {
    aStmt = null;
    if(aAcct == null)
    {
      throw new ArgumentNullException();
    }

    if(string.IsNullOrEmpty(m_sAccessToken))
    {
      return new ScraperResult(
        ScraperResultCode.ScraperFailure,
        Txt.Get("ScraperSessionSantander_ErrorNoAccessToken"),
        "OnDownloadStatement: empty m_jsAccessToken"
      );
    }
    SetBearerAuthentication(m_sAccessToken);

    // Clamps the start date: with MaxStatementDays 364 and a request for two years back, the query
    // starts 364 days before today.
    DateTime minDate = DateTime.Today.AddDays(-MaxStatementDays);
    if(tFromDate < minDate)
    {
      tFromDate = minDate;
    }

    aStmt = new SepaStatement("Rpt");
    aStmt.Account = aAcct;
    string sAcctNo = aAcct.IBAN.IBAN ?? aAcct.OtherId;
    string sTransactionsLink = _GetStoredAcctData(sAcctNo, "transactions_link");
    if(string.IsNullOrEmpty(sTransactionsLink))
    {
			return ScraperResult.Success;
    }

    string sUrlTransactions = m_sApiUrl + sTransactionsLink;
    // Date limits are added only when the link has no query string of its own; otherwise the link
    // is used as given.
    if(sTransactionsLink.IndexOf('?') < 0)
    {
      sUrlTransactions = sUrlTransactions + "?date_from=" + tFromDate.ToString("yyyy-MM-dd") + "&date_to=" + DateTime.Today.ToString("yyyy-MM-dd");
    }

		decimal nReposSum = 0m;
    decimal nPendingsSum = 0m;
    HttpHeader aHeader = null;
    do
    {
      string sResponse = _HttpGetSantander(sUrlTransactions, aHeader);

      JsonObject jsTransactions = null;
      // The body is parsed before the status is checked, because error responses also carry JSON
      // with a description to show the user.
      if(sResponse.StartsWith("{"))
      {
        jsTransactions = JsonObject.Parse(sResponse);
      }
      if(jsTransactions == null)
      {
        return new ScraperResult(
          ScraperResultCode.ScraperFailure,
          Txt.Get("ScraperSessionSantander_ErrorTransactions"),
          "OnDownloadStatement: can't get transactions:\n" + sResponse
        );
      }

      if(LastHttpStatus > 399)
      {
        // The path is used exactly as it stands; when it yields nothing, the generic transactions
        // error text is shown instead.
        string sErrorMessage = jsTransactions.GetIfNotEmpty(
          "moreInformation.errors.fault.detail.com_banesto_al_mbande_bookedtransactions_f_exc__EX_MBANDE_BTF_Exception.error.descError"
        );
        if (string.IsNullOrEmpty(sErrorMessage))
        {
          sErrorMessage = Txt.Get("ScraperSessionSantander_ErrorTransactions");
        }
        return new ScraperResult(
          ScraperResultCode.ScraperFailure,
          sErrorMessage,
          "OnDownloadStatement: error on getting transactions:\n" + sResponse
        );
      }

      JsonArray jsArrayTransactions = jsTransactions["transactions"] as JsonArray;
      if(jsArrayTransactions != null)
      {
        // Booked responses never change aHeader, so a first-page booked response ends the loop
        // after one request.
        ScraperResult aBookedResult = _AddBookedTransactions(aStmt, jsArrayTransactions);
        if(!aBookedResult.IsSuccess)
        {
          return aBookedResult;
        }
        string sRepos = jsTransactions.GetIfNotEmpty("reposAccount");
        if (!string.IsNullOrEmpty(sRepos))
        {
          TraceLine(TraceLevel.Info, Txt.Format("ScraperSessionSantander_InfoReposAccount", sRepos));
        }
      }
      else
      {
        // Card responses split their entries into "authorized" and "pending" arrays; a body with
        // neither is a failure.
        JsonArray jsAuthorizedTransactions = jsTransactions["transactions.authorized"] as JsonArray;
        JsonArray jsPendingTransactions = jsTransactions["transactions.pending"] as JsonArray;
        if(jsAuthorizedTransactions == null && jsPendingTransactions == null)
        {
          return new ScraperResult(
            ScraperResultCode.ScraperFailure,
            Txt.Get("ScraperSessionSantander_ErrorTransactions"),
            "OnDownloadStatement: no transactions in response:\n" + sResponse
          );
        }

        decimal nVal;
        if(jsAuthorizedTransactions != null)
        {
          // nReposSum adds up the amounts from the "authorized" array on every page, and is later
          // subtracted from the balance.
          _AddAuthorizedTransactions(aStmt, jsAuthorizedTransactions, "PDNG", out nVal);
          nReposSum += nVal;
        }

        if(jsPendingTransactions != null)
        {
          _AddAuthorizedTransactions(aStmt, jsPendingTransactions, "BOOK", out nVal);
          nPendingsSum += nVal;
        }

        // A non-empty reposCard value is the paging cursor: it is sent as the Repos-Card header on
        // the next request, and its absence ends the loop.
        string sNextReposCard = jsTransactions.GetIfNotEmpty("transactions.reposCard");
        if(string.IsNullOrEmpty(sNextReposCard))
        {
          aHeader = null;
        }
        else
        {
          aHeader = new HttpHeader("Repos-Card", sNextReposCard);
        }
      }
    }
    while(aHeader != null);

    SepaBalance[] aBalances;
		// A balance failure is ignored, and the statement is still returned without those
		// balances.
		if(OnDownloadBalances(out aBalances, aAcct).IsSuccess)
    {
      foreach(SepaBalance aBalance in aBalances)
      {
				// The authorized sum is subtracted from each balance: a balance of 1000.00 with
				// authorized amounts summing to -50.00 becomes 1050.00.
				aBalance.Amount.SetValue(aBalance.Amount.Value - nReposSum);
        aStmt.Balances.Add(aBalance);
      }
    }

    return ScraperResult.Success;
  }
  
  /// <summary>
  /// Reads the whole postbox, caches the raw array in m_jsDocumentArray, and returns only the
  /// documents whose productId ends with the account's localId. Each one is mapped to a document
  /// item with FileTp, CreDt, FileTtl and Ackd. A 204 reply yields an empty list and leaves the
  /// cache as it was.
  /// </summary>
  public override ScraperResult OnDownloadDocumentList(
    out JsonArray jsDocList,
    SepaAccount aAcct,
    DateTime tFromDate)
  {
    jsDocList = null;
    if(aAcct == null)
    {
      throw new ArgumentNullException();
    }

    string sAcctNo = aAcct.IBAN.IBAN ?? aAcct.OtherId;
    string sLocalId = _GetStoredAcctData(sAcctNo, "localId");
    if(string.IsNullOrEmpty(sLocalId))
    {
      return new ScraperResult(
        ScraperResultCode.ScraperFailure,
        Txt.Get("ScraperSessionSantander_ScraperError"),
        "OnDownloadDocumentList: can't find local-Id for account " + sAcctNo
      );
    }

    if(string.IsNullOrEmpty(m_sAccessToken))
    {
      return new ScraperResult(
        ScraperResultCode.ScraperFailure,
        Txt.Get("ScraperSessionSantander_ErrorNoAccessToken"),
        "OnDownloadDocumentList: empty m_jsAccessToken"
      );
    }
    SetBearerAuthentication(m_sAccessToken);
    string sUrl = m_sApiUrl + "my_postbox/documents";
    string sResponse = _HttpGetSantander(sUrl);

    if(LastHttpStatus > 399)
    {
      return new ScraperResult(
        ScraperResultCode.ScraperFailure,
        Txt.Get("ScraperSessionSantander_ErrorNoDocuments"),
        "OnDownloadDocumentList: error on getting document array:\n" + sResponse
      );
    }

    jsDocList = new JsonArray();
    if(LastHttpStatus == 204)
    {

			return ScraperResult.Success;
    }

    m_jsDocumentArray = JsonArray.Parse(sResponse);
    if(m_jsDocumentArray == null)
    {
      return new ScraperResult(
        ScraperResultCode.ScraperFailure,
        Txt.Get("ScraperSessionSantander_ErrorNoDocuments"),
        "OnDownloadDocumentList: can't get document array:\n" + sResponse
      );
    }

    foreach(JsonObject jsDoc in m_jsDocumentArray)
    {
      // Matching is by suffix, because productId may carry more characters before the local
      // account id stored at login.
      if(((string)jsDoc["productId"]).EndsWith(sLocalId))
      {
        string sDate = (string)jsDoc["date"];
        string sSubject = (string)jsDoc["type"];
        bool bIsRead = jsDoc["isRead"].ValueAsBoolean;
        JsonObject jsDocItem = new JsonObject();

        jsDocItem["FileTp"] = "SPDF";
        // The raw "date" is read as day-month-year and then written in the JSON date string form.
        jsDocItem["CreDt"] = JsonDate.ToDateString(ScraperUtil.ParseDate(sDate, "DMY"));
        jsDocItem["FileTtl"] = sSubject;
        jsDocItem["Ackd"] = bIsRead;
        jsDocList.Add(jsDocItem);
      }
    }
    
    return ScraperResult.Success;
  }

  /// <summary>
  /// Downloads one postbox PDF, choosing it by matching the item's CreDt against the "date" field
  /// of the cached raw document list. The list is loaded first when no cache exists.
  /// </summary>
  public override ScraperResult OnDownloadDocument(
    out byte[] vbPDF,
    SepaAccount aAcct,
    JsonObject jsDoc)
  {
    vbPDF = null;

    string sCreDate = jsDoc.GetIfNotEmpty("CreDt");
    if(string.IsNullOrEmpty(sCreDate))
    {
      return new ScraperResult(
        ScraperResultCode.ScraperFailure,
        Txt.Get("ScraperSessionSantander_ErrorNoDocDate"),
        "OnDownloadDocument: no CreDt: \n" + jsDoc.ToString()
      );
    }

    if(m_jsDocumentArray == null)
    {
      JsonArray jsDocList;
      if(!this.OnDownloadDocumentList(out jsDocList, aAcct, DateTime.MinValue).IsSuccess ||
        jsDocList == null)
      {
        return new ScraperResult(
          ScraperResultCode.ScraperFailure,
          Txt.Get("ScraperSessionSantander_ErrorNoDocuments"),
          "OnDownloadDocument: can't get document list"
        );
      }
      // After a 204 list reply the cache is still null, so the empty converted list is used and
      // the search below finds nothing.
      if(m_jsDocumentArray == null)
      {
        m_jsDocumentArray = jsDocList;
      }
    }

    string sDocLink = null;
    foreach(JsonObject jsDocItem in m_jsDocumentArray)
    {
      // The first entry whose raw date string equals CreDt is taken, so of several documents with
      // the same date only the first is downloaded.
      if((string) jsDocItem["date"] == sCreDate)
      {
        sDocLink = (string)jsDocItem["_links.document"];
        break;
      }
    }

    if (sDocLink == null)
    {
      return new ScraperResult(
        ScraperResultCode.ScraperFailure,
        Txt.Get("ScraperSessionSantander_ErrorNoDocInArray"),
        "OnDownloadDocument: can't find document in array:\n" + m_jsDocumentArray.ToString()
      );
    }

    if (sDocLink.StartsWith("/"))
    {
      sDocLink = sDocLink.Remove(0, 1);
    }
    // The "download=false" parameter is appended to every document request.
    sDocLink = m_sApiUrl + sDocLink + "?download=false";

    if(string.IsNullOrEmpty(m_sAccessToken))
    {
      return new ScraperResult(
        ScraperResultCode.ScraperFailure,
        Txt.Get("ScraperSessionSantander_ErrorNoAccessToken"),
        "OnDownloadDocument: empty m_jsAccessToken"
      );
    }
    SetBearerAuthentication(m_sAccessToken);
    HttpHeader[] vHeaders = _SantanderHeaders();

    // Trace options are changed only for the raw PDF request and set back to Default right after
    // it.
    TraceOptions = HttpClientTraceOptions.UrlQuery;
    vbPDF = HttpGetRaw(sDocLink, vHeaders);
    TraceOptions = HttpClientTraceOptions.Default;

    if(LastHttpStatus > 399)
    {
      // On an error status the body is decoded as UTF-8 text for the diagnostic message, and vbPDF
      // still holds those error bytes.
      string sResponse = System.Text.Encoding.UTF8.GetString(vbPDF);
      return new ScraperResult(
        ScraperResultCode.ScraperFailure,
        Txt.Get("ScraperSessionSantander_ErrorNoDocument"),
        "OnDownloadDocument: error on getting document:\n" + sResponse
      );
    }

    return ScraperResult.Success;
  }

  /// <summary>
  /// Posts to the logout URL and then clears the login code, referer, client id and token. The
  /// signature method and the account and document arrays are kept.
  /// </summary>
  public override void OnLogout()
  {
    HttpPost(m_sLogoutUrl, string.Empty, string.Empty);

    m_sReferer = null;
    m_sCode = null;
    m_sClientId = null;
    m_sAccessToken = null;
  }

  /// <summary>
  /// The header set every API call needs: the current Referer, the client id from the access-token
  /// response, and the web client type.
  /// </summary>
  private HttpHeader[] _SantanderHeaders()
  {
    return new HttpHeader[] {
      new HttpHeader("Referer", m_sReferer),
      new HttpHeader("X-IBM-Client-Id", m_sClientId),
      new HttpHeader("santander-client-type", "WEB_OLB")
    };
  }

  /// <summary>
  /// Extends the standard API headers by one slot when an extra header, such as the Repos-Card
  /// cursor, is passed.
  /// </summary>
  private string _HttpGetSantander(string sURL, HttpHeader aAdditionalHeader = null)
  {
    HttpHeader[] vHeaders = _SantanderHeaders();
    if(aAdditionalHeader != null)
    {
      int nvLen = vHeaders.Length;
      Array.Resize(ref vHeaders, nvLen + 1);
      vHeaders[nvLen] = aAdditionalHeader;
    }

    return HttpGet(sURL, vHeaders);
  }

  /// <summary>
  /// Posts a JSON body with the given headers and follows at most one redirect. When the status is
  /// below 400 and a Location header is present, the target becomes the new Referer and its body is
  /// returned; otherwise the post's own body is returned.
  /// </summary>
  private string _HTTPPostRequestRedirect(string sURL, JsonObject jsRequest, HttpHeader[] vHeaders = null)
  {
    var oRequest = CreateRequest(sURL, "POST");
    
    oRequest.SetPostData(jsRequest.ToByteArray(), "application/json", "utf-8");
    if(vHeaders != null)
    {
      foreach(HttpHeader h in vHeaders)
      {
        oRequest.SetRequestHeader(h.Name, h.Value);
      }
    }

    HttpSendRequest(oRequest, false);
    string sResponse = System.Text.Encoding.UTF8.GetString(oRequest.ResponseData);

    if (LastHttpStatus < 400)
    {
      string sRedirect = oRequest.GetResponseHeaderValue("location");
      if(!string.IsNullOrEmpty(sRedirect))
      {
        m_sReferer = sRedirect;
        sResponse = HttpGet(sRedirect);
      }
    }

    return sResponse;
  }

  /// <summary>
  /// Gets the access token from the online-banking base and then reads the profile and global view
  /// from the API. It rebuilds m_jsAcctDataArray from scratch and returns the accounts that
  /// _GetAccount accepts. An error status on the token request is a LoginFailure; errors on the
  /// later calls are ScraperFailures.
  /// </summary>
  private ScraperResult _GetAllAccounts(out SepaAccount[] vAccts, string sOnlineBankingUrl)
  {
    vAccts = null;

    // The array always has one slot, which holds a Referer header only when a referer was recorded
    // during login.
    HttpHeader[] vHeaders = new HttpHeader[1];
    if (!string.IsNullOrEmpty(m_sReferer))
    {
      vHeaders[0] = new HttpHeader("Referer", m_sReferer);
    }

    string sResponse = HttpGet(sOnlineBankingUrl + "access-token", vHeaders);

    if(LastHttpStatus > 399)
    {
      return new ScraperResult(
        ScraperResultCode.LoginFailure,
        Txt.Get("ScraperSessionSantander_LoginError"),
        "_GetAllAccounts: error on getting access-token:\n" + sResponse
      );
    }

    JsonObject jsAccessToken = JsonObject.Parse(sResponse);
    if(jsAccessToken != null)
    {
      m_sAccessToken = jsAccessToken.GetIfNotEmpty("access_token");
      m_sClientId = jsAccessToken.GetIfNotEmpty("client_id");
    }

    if(!string.IsNullOrEmpty(m_sAccessToken))
    {
      // From here on, every request carries this bearer token, which is also kept in
      // m_sAccessToken for the download methods.
      SetBearerAuthentication(m_sAccessToken);
    }
    else
    {
      return new ScraperResult(
        ScraperResultCode.LoginFailure,
        Txt.Get("ScraperSessionSantander_LoginError"),
        "_GetAllAccounts: can't get access-token:\n" + sResponse
      );
    }

    sResponse = _HttpGetSantander(m_sApiUrl + "my_profile");
    if(LastHttpStatus > 399)
    {
      return new ScraperResult(
        ScraperResultCode.ScraperFailure,
        Txt.Get("ScraperSessionSantander_ScraperError"),
        "_GetAllAccounts: error on getting my_profile:\n" + sResponse
      );
    }
    JsonObject jsMyProfile = JsonObject.Parse(sResponse);
    string sOwnerName = (string)jsMyProfile["name"];
    // The owner name is given name and surname joined with a space, and is applied to every
    // account.
    sOwnerName = sOwnerName + " " + jsMyProfile["surname"];

    sResponse = _HttpGetSantander(m_sApiUrl + "my_globalview");
    if(LastHttpStatus > 399)
    {
      return new ScraperResult(
        ScraperResultCode.ScraperFailure,
        Txt.Get("ScraperSessionSantander_ScraperError"),
        "_GetAllAccounts: error on getting my_globalview:\n" + sResponse
      );
    }

    JsonArray jsGlobalViewArray = JsonArray.Parse(sResponse);
    if(jsGlobalViewArray == null)
    {
      return new ScraperResult(
        ScraperResultCode.ScraperFailure,
        Txt.Get("ScraperSessionSantander_ScraperError"),
        "_GetAllAccounts: can't get my_globalview:\n" + sResponse
      );
    }

    List<SepaAccount> aAcctList = new List<SepaAccount>();
    m_jsAcctDataArray = new JsonArray();
    // The global view is a list of groups, each with a "products" array, and every product is
    // passed to _GetAccount.
    foreach(JsonObject jsGlobalView in jsGlobalViewArray)
    {
      string sProductType = jsGlobalView.GetIfNotEmpty("kind");
      foreach(JsonObject jsProduct in jsGlobalView["products"] as JsonArray)
      {
        _GetAccount(sOwnerName, jsProduct, aAcctList);
      }
    }

    vAccts = aAcctList.ToArray();
    return ScraperResult.Success;
  }

  /// <summary>
  /// Turns one product into a SepaAccount and adds a matching record to m_jsAcctDataArray. Products
  /// with an invalid currency are skipped, as are non-card products whose IBAN cannot be captured;
  /// skipped products get no stored record either.
  /// </summary>
  private void _GetAccount(string sOwnerName, JsonObject jsProduct, List<SepaAccount> vSepaAccts)
  {
    string sCurrency = jsProduct.GetIfNotEmpty("balances.available.currency");

    if(!SepaUtil.IsValidCurrencyCode(sCurrency))
    {
      return;
    }

    SepaAccount aAcctData = new SepaAccount();
    JsonObject jsAcctStore = new JsonObject();
    string sPan = jsProduct.GetIfNotEmpty("account.pan");

    // A product with a PAN is a card account: the PAN is its OtherId and its lookup key. All other
    // products are current accounts keyed by IBAN.
    if (!string.IsNullOrEmpty(sPan))
    {
      aAcctData.OtherId = sPan;
      aAcctData.TypeCode = "CRDC";
      jsAcctStore["account_number"] = sPan;
    }
    else
    {
      aAcctData.IBAN = SepaIBAN.TryCapture((string) jsProduct["account.iban"]);

      if (aAcctData.IBAN.IsNull)
      {
        return;
      }

      aAcctData.TypeCode = "CACC";
      jsAcctStore["account_number"] = aAcctData.IBAN.IBAN;
    }

    aAcctData.Name = ScraperUtil.Trim((string) jsProduct["account.alias"], ScraperSession.MaxLength_AcctName);
    aAcctData.Owner.Name = ScraperUtil.Trim(sOwnerName, ScraperSession.MaxLength_AcctName);
    aAcctData.Currency = sCurrency;

    vSepaAccts.Add(aAcctData);

    string sBalance = (string) jsProduct["balances.available.amount"];
    string sLocalId = (string) jsProduct["account.local"];
    
    // These stored values feed the later calls: balance and currency go to OnDownloadBalances,
    // localId to the document list, and the two links to the detail and transaction requests.
    jsAcctStore["balance"] = sBalance;
    jsAcctStore["currency"] = sCurrency;
    jsAcctStore["localId"] = sLocalId;
    jsAcctStore["detail_link"] = jsProduct.GetIfNotEmpty("_links.detail");
    jsAcctStore["transactions_link"] = jsProduct.GetIfNotEmpty("_links.transactions");

    m_jsAcctDataArray.Add(jsAcctStore);
  }

  /// <summary>
  /// Adds every booked transaction to the statement and keeps, as its balance, the running balance
  /// of the entry with the latest value date. A missing amount on any entry aborts with a failure,
  /// although entries added before it stay in the statement.
  /// </summary>
  private ScraperResult _AddBookedTransactions(SepaStatement aStmt, JsonArray jsTransactions)
  {
    SepaBalance aLastBal = null;
    foreach (JsonObject jsTransaction in jsTransactions)
    {
      // The minimum decimal value serves as the sentinel for a missing or non-numeric amount.
      decimal nVal = jsTransaction.GetIfNotNaN<decimal>("booked.transactionAmount.amount", decimal.MinValue);
      if(nVal == decimal.MinValue)
      {
        return new ScraperResult(
          ScraperResultCode.ScraperFailure,
          Txt.Get("ScraperSessionSantander_ErrorNoValue"),
          "_AddBookedTransactions: no amount found:\n" + jsTransactions.ToString()
        );
      }

      string sCurrency = jsTransaction.GetIfNotEmpty("booked.transactionAmount.currency");
      string sPaymtPurpose = jsTransaction.GetIfNotEmpty("booked.remittanceInformationUnstructured");
      string sProprietaryCode = jsTransaction.GetIfNotEmpty("booked.propietaryBankTransactionCode");
      string sBookingDate = jsTransaction.GetIfNotEmpty("booked.bookingDate");
      string sValueDate = jsTransaction.GetIfNotEmpty("booked.valueDate");
      // Booking and value dates are parsed as XML date strings in local time.
      DateTime tBookingDateTime = XmlConvert.ToDateTime(sBookingDate, XmlDateTimeSerializationMode.Local);
      DateTime tValueDate = XmlConvert.ToDateTime(sValueDate, XmlDateTimeSerializationMode.Local);

      // With several entries on the latest value date, the first of them supplies the balance,
      // because later ties fail the strict less-than test.
      if(aLastBal == null || aLastBal.Date < tValueDate)
      {
        decimal nVal2 = ScraperUtil.ParseValue(jsTransaction.GetIfNotEmpty("booked.balance.balanceAmount.amount"), ScraperDecimalFormat.US);
        string sCurrency2 = jsTransaction.GetIfNotEmpty("booked.balance.balanceAmount.currency");

        aLastBal = new SepaBalance(nVal2, sCurrency2, tValueDate, SepaBalanceType.InterimAvailable);
      }

      string sDetailLink = jsTransaction.GetIfNotEmpty("booked._links.detail");
      // Each entry with a detail link costs one extra request; a non-empty detailed purpose
      // replaces the short purpose text.
      string sRemittanceInformation = _GetRemittanceInformationDetail(sDetailLink);
      if(!string.IsNullOrEmpty(sRemittanceInformation))
      {
        sPaymtPurpose = sRemittanceInformation;
      }

      SepaTransactionDetails aTransactionDetails = new SepaTransactionDetails();
      SepaStatementEntry aStmtEntry = SepaStatementEntry.CreateEntry(aTransactionDetails);

      aTransactionDetails.TransactionDateTime = tBookingDateTime;
      _SetTransactionDetails(aTransactionDetails, sPaymtPurpose);

      aStmtEntry.BookingDate = tBookingDateTime;
      aStmtEntry.ValueDate = tValueDate;
      aStmtEntry.Amount.SetValue(nVal);
      aStmtEntry.Amount.Currency = sCurrency;
      
      // Only three-character bank codes are mapped, to a German business transaction code with
      // issuer "DK"; any other code is dropped.
      if(!string.IsNullOrEmpty(sProprietaryCode) && sProprietaryCode.Length == 3)
      {
        SepaGermanBankTransactionCode aGvCode = new SepaGermanBankTransactionCode();
        aGvCode.GVCode = sProprietaryCode;
        aStmtEntry.TransactionCode.ProprietaryCode = aGvCode.ToString();
        aStmtEntry.TransactionCode.ProprietaryIssuer = "DK";
      }
      
      aStmt.Entries.InsertEntry(aStmtEntry, true);
    }

    if(aLastBal != null)
    {
      aStmt.Balances.Add(aLastBal);
    }

    return ScraperResult.Success;
  }

  /// <summary>
  /// Adds card transactions with the given status, building the remittance text from acceptor id,
  /// acceptor location and any exchange rate, and returns the sum of all amounts in nSum. On a
  /// missing amount it returns a failure with nSum holding the partial sum so far.
  /// </summary>
  private ScraperResult _AddAuthorizedTransactions(SepaStatement aStmt, JsonArray jsTransactions, string sTransactionStatus, out decimal nSum)
  {
    nSum = 0m;

    foreach (JsonObject jsTransaction in jsTransactions)
    {
      decimal nVal = jsTransaction.GetIfNotNaN<decimal>("transactionAmount.amount", decimal.MinValue);
      if(nVal == decimal.MinValue)
      {
        return new ScraperResult(
          ScraperResultCode.ScraperFailure,
          Txt.Get("ScraperSessionSantander_ErrorNoValue"),
          "_AddAuthorizedTransactions: no amount found:\n" + jsTransactions.ToString()
        );
      }

      string sDetails = jsTransaction.GetIfNotEmpty("transactionDetails");
      string sCurrency = jsTransaction.GetIfNotEmpty("transactionAmount.currency");
      SwiftTextLines aRemittanceText = new SwiftTextLines();

      string sTrans = jsTransaction.GetIfNotEmpty("cardAcceptorId");
      sTrans = ScraperUtil.Trim(sTrans, int.MaxValue);
      aRemittanceText.AddText(sTrans, ScraperSession.MaxLength_RemittanceLine, false, true);

      sTrans = jsTransaction.GetIfNotEmpty("cardAcceptorLocation");
      sTrans = ScraperUtil.Trim(sTrans, int.MaxValue);
      aRemittanceText.AddText(sTrans, ScraperSession.MaxLength_RemittanceLine, false, true);

      string sExchRate = jsTransaction.GetIfNotEmpty("exchangeRate");
      if(!string.IsNullOrEmpty(sExchRate))
      {
        decimal rate = ScraperUtil.ParseValue(sExchRate, ScraperDecimalFormat.US);
        // Rates of 0 or 1 carry no conversion information, so the rate line is added only for
        // other values.
        if(rate != 0m && rate != 1m)
        {
          string sRateInfo = Txt.Format("ScraperSessionSantander_FormatExchangeRate", sExchRate);
          aRemittanceText.AddText(sRateInfo, ScraperSession.MaxLength_RemittanceLine, false, true);
        }
      }

      DateTime tTransactionDate = ScraperUtil.ParseDate(jsTransaction.GetIfNotEmpty("transactionDate"), "DMY");

      SepaTransactionDetails aTransDetails = new SepaTransactionDetails();
      SepaStatementEntry aStmtEntry = SepaStatementEntry.CreateEntry(aTransDetails);

      aTransDetails.TransactionDateTime = tTransactionDate;
      aTransDetails.RemittanceInformation = aRemittanceText.ToString();

      aStmtEntry.AdditionalEntryInformation = sDetails;
      aStmtEntry.Status = sTransactionStatus;
      aStmtEntry.BookingDate = tTransactionDate;
      aStmtEntry.Amount.SetValue(nVal);
      nSum += nVal;
      aStmtEntry.Amount.Currency = sCurrency;

      string sOriginalCurrency = jsTransaction.GetIfNotEmpty("originalAmount.currency");
      decimal nOriginalAmount = jsTransaction.GetIfNotNaN<decimal>("originalAmount.amount", decimal.MinValue);

      // The original amount is stored unsigned as the instructed amount, and only when both its
      // value and its currency are present.
      if(nOriginalAmount != decimal.MinValue && !string.IsNullOrEmpty(sOriginalCurrency))
      {
        aTransDetails.InstructedAmount.Amount = Math.Abs(nOriginalAmount);
        aTransDetails.InstructedAmount.Currency = sOriginalCurrency;
			}

      aStmt.Entries.InsertEntry(aStmtEntry, true);
    }

    return ScraperResult.Success;
  }
  
  /// <summary>
  /// Fetches a booked transaction's detail and returns its unstructured remittance text. It returns
  /// null for an empty link, an error status, a non-JSON body or a missing field, so the caller
  /// keeps the short purpose.
  /// </summary>
  private string _GetRemittanceInformationDetail(string sDetailLink)
  {
    if(string.IsNullOrEmpty(sDetailLink))
    {
      return null;
    }

    if (sDetailLink.StartsWith("/"))
    {
      sDetailLink = sDetailLink.Remove(0, 1);
    }

    string sUrl = m_sApiUrl + sDetailLink;
    string sResponse = _HttpGetSantander(sUrl);

    if(LastHttpStatus > 399 || !sResponse.StartsWith("{"))
    {
      return null;
    }

    JsonObject jsDetail = JsonObject.Parse(sResponse);

    if(jsDetail == null)
    {
      return null;
    }

    return jsDetail.GetIfNotEmpty("transaction.remittanceInformationUnstructured");
  }

  /// <summary>
  /// Splits a purpose text into SEPA tags and fills the matching transaction fields; all remaining
  /// text goes into RemittanceInformation. An empty purpose leaves the details unchanged.
  /// </summary>
  private void _SetTransactionDetails(SepaTransactionDetails aTransactionDetails, string sPaymtPurpose)
  {
    if(string.IsNullOrEmpty(sPaymtPurpose))
    {
      return;
    }

    SwiftTextLines aNewOrigText = new SwiftTextLines(sPaymtPurpose, true);
    aNewOrigText.TrimLines();
    // The lines are trimmed and repacked to a width of 27 before tag splitting.
    sPaymtPurpose = aNewOrigText.Pack(27);

    SwiftTextLines aRemittanceInfo = new SwiftTextLines();
    foreach (KeyValuePair<string, string> aVal in SwiftSepaTags.SplitSepaTags(sPaymtPurpose))
    {
      string sTag = aVal.Key;
      string sVal = aVal.Value;

      switch (sTag)
      {
        // Untagged text and the SVWZ+ purpose tag both go into the remittance lines without their
        // tag.
        case "":
        case "SVWZ+":
          aRemittanceInfo.AddText(sVal, ScraperSession.MaxLength_RemittanceLine, false, false);
          continue;
        case "EREF+":
          // For example, a pair with key "EREF+" and value "ABC" sets EndToEndId to "ABC", cut to
          // the end-to-end id length limit.
          aTransactionDetails.EndToEndId = ScraperUtil.Trim(sVal, ScraperSession.MaxLength_EndToEndId);
          continue;
        case "KREF+":
          aTransactionDetails.PaymentInformationIdentification = ScraperUtil.Trim(sVal, ScraperSession.MaxLength_PaymentInformationIdentification);
          continue;
        case "MREF+":
          aTransactionDetails.MandateIdentification = ScraperUtil.Trim(sVal, ScraperSession.MaxLength_MandateIdentification);
          continue;
        case "CRED+":
          aTransactionDetails.Creditor.CreditorSchemeIdentification = ScraperUtil.Trim(sVal, ScraperSession.MaxLength_CreditorSchemeIdentification);
          continue;
        default:
          // Unknown tags keep their tag text in front of the value, so no information is lost from
          // the remittance lines.
          aRemittanceInfo.AddText(sTag + sVal, ScraperSession.MaxLength_RemittanceLine, false, false);
          continue;
      }
		}

    aTransactionDetails.RemittanceInformation = aRemittanceInfo.ToString();
  }

  /// <summary>
  /// Linear search of m_jsAcctDataArray for the record whose account_number equals sAcctNo. It
  /// returns the requested item with one leading slash removed, so the value can be appended to
  /// m_sApiUrl, or null when no record matches. The array must have been filled by login or OnLoad.
  /// </summary>
  private string _GetStoredAcctData(string sAcctNo, string sDataItem)
  {
    string sVal = null;
    foreach(JsonObject jsAcct in m_jsAcctDataArray)
    {
      if(jsAcct.GetIfNotEmpty("account_number") == sAcctNo)
      {
        sVal = jsAcct.GetIfNotEmpty(sDataItem);
        if(!string.IsNullOrEmpty(sVal) && sVal.StartsWith("/"))
        {
          sVal = sVal.Remove(0, 1);
        }
        break;
      }
    }

    return sVal;
  }
}

}
