/*
 * Logs in to a bank's business web API and downloads accounts, balances, statements and statement
 * PDFs for a SEPA scraper framework. OnLogin reads an XSRF cookie from the login page, posts the
 * username and password, and opens a push-approval session; the caller then calls OnContinueLogin
 * until the user has approved in the app. OnContinueLogin exchanges the approved session for a
 * bearer token, loads the agreements into m_vAccounts and returns them as SepaAccounts. The
 * download methods match the caller's SepaAccount to m_vAccounts by IBAN and call the API with
 * that token. OnSave and OnLoad persist the accounts, XSRF token, session id and access token
 * between calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using Galvira.Json;
using Galvira.Sepa;
using Galvira.Interweb;

namespace Galvira.Scraper
{
  /// <summary>
  /// Scraper session that keeps its login state in fields, so calls on one instance must follow the
  /// order login, continue login, downloads, logout.
  /// </summary>
  public class ScraperSessionINGBusiness : ScraperSession
  {
    /// <summary>
    /// Base address that every relative endpoint in this class is resolved against with new
    /// Uri(base, relative).
    /// </summary>
    private const string           APIURL             = "https://api.business.ing.de/";
    /// <summary>
    /// Client identifier sent in the authentication context of both login requests.
    /// </summary>
    private const string           SCLIENTID          = "00000000-0000-0000-0000-000000000000";
    private const string           REFERERHEADER      = "https://business.ing.de";
    private const string           ORIGINHEADER       = "https://business.ing.de";

    /// <summary>
    /// Cookie prefix, including the equals sign, so that cutting off its length from a cookie
    /// segment leaves only the token value.
    /// </summary>
    private const string           XSRFTOKENNAME      = "XSRF-TOKEN=";

    /// <summary>
    /// Per-account data taken from the agreements response, kept in m_vAccounts and written to the
    /// session JSON so downloads can use it after a reload.
    /// </summary>
    private class IngAccount
    {
      //---------------------

      /// <summary>
      /// The account identifier.
      /// </summary>
      public string   Id;

      /// <summary>
      /// The type of the account.
      /// </summary>
      public string   AccountType;
      /// <summary>
      /// The IBAN associated to the account.
      /// </summary>
      public string   Iban;
      /// <summary>
      /// The product name of the account.
      /// </summary>
      public string   Name;
      /// <summary>
      /// The actual balance of the account.
      /// </summary>
      public double   Balance;
      /// <summary>
      /// Currency of balance.
      /// </summary>
      public string   BalanceCurrency;

      /// <summary>
      /// The available balance of the account.
      /// </summary>
      public double   AvailableBalance;
      /// <summary>
      /// Currency of available balance.
      /// </summary>
      public string   AvailableCurrency;

      //TRANSACTIONS LINK
      public string   TransactionsLink;

      /// <summary>
      /// Writes every field under its own name; FromJson reads back the same keys, so the two must
      /// be changed together.
      /// </summary>
      public JsonObject ToJson()
      {
        JsonObject js = new JsonObject()
        {
          ["Id"]                = Id,
          ["AccountType"]       = AccountType,
          ["Iban"]              = Iban,
          ["Name"]              = Name,
          ["Balance"]           = Balance,
          ["BalanceCurrency"]   = BalanceCurrency,
          ["AvailableBalance"]  = AvailableBalance,
          ["AvailableCurrency"] = AvailableCurrency,
          ["TransactionsLink"]  = TransactionsLink,
        };
        return js;
      }

      /// <summary>
      /// Id and AccountType are cast directly, while the other fields use lenient getters; a
      /// missing balance comes back as double.MinValue, the same marker _GetIngAccounts stores, so
      /// OnDownloadBalances still skips it after a reload.
      /// </summary>
      public static IngAccount FromJson(JsonObject aJson)
      {
        IngAccount iAcct = new IngAccount()
        {
          Id                  = (string)aJson["Id"],
          AccountType         = (string)aJson["AccountType"],
          Iban                = aJson.GetIfNotEmpty("Iban"),
          Name                = aJson.GetIfNotEmpty("Name"),
          Balance             = aJson.GetIfNotNaN<double>("Balance", double.MinValue),
          BalanceCurrency     = aJson.GetIfNotEmpty("BalanceCurrency"),
          AvailableBalance    = aJson.GetIfNotNaN<double>("AvailableBalance", double.MinValue),
          AvailableCurrency   = aJson.GetIfNotEmpty("AvailableCurrency"),
          TransactionsLink    = aJson.GetIfNotEmpty("TransactionsLink"),
        };

        return iAcct;
      }

    }
    //-------------------

    private List<IngAccount> m_vAccounts = new List<IngAccount>();

    /// <summary>
    /// Token taken from the login page cookie and sent as X-XSRF-TOKEN by _GetHttpHeaders on every
    /// later API call.
    /// </summary>
    private string           m_sXSRFToken;
    /// <summary>
    /// Push-login session id created by OnLogin and polled by OnContinueLogin; it must survive
    /// OnSave/OnLoad when the two calls run on separate instances.
    /// </summary>
    private string           m_sSessionID;
    /// <summary>
    /// Bearer token after full login, set only in OnContinueLogin and revoked in OnLogout; OnLogin
    /// keeps its partial token in a local variable instead.
    /// </summary>
    private string           m_sAccessToken;
    //--------------------

    public override void OnLoad(JsonObject js)
    {
      //LOAD accounts information
      JsonArray a = js["m_vAccounts"] as JsonArray;
      // When no account array was saved, the accounts already in memory are left as they are.
      if (a != null)
      {
        // Clearing first keeps a repeated load from adding the same accounts twice.
        m_vAccounts.Clear();
        foreach (JsonValue jv in a)
        {
          // Each element must be a JSON object; any other kind makes the cast throw.
          JsonObject      jso = (JsonObject)jv;
          IngAccount        c = IngAccount.FromJson(jso);
          m_vAccounts.Add(c);
        }
      }

      // Tokens and session id are restored even when null, overwriting whatever the instance held.
      m_sXSRFToken             = (string)js["m_sXSRFToken"];
      m_sSessionID             = (string)js["m_sSessionID"];
      m_sAccessToken           = (string)js["m_sAccessToken"];
    }

    /// <summary>
    /// Writes the same keys that OnLoad reads, so the two methods must stay in step.
    /// </summary>
    public override void OnSave(JsonObject js)
    {
      //SAVE Accounts Info
      if (m_vAccounts != null)
      {
        JsonArray a        = new JsonArray();
        foreach (IngAccount acct in m_vAccounts)
        {
          JsonObject o = acct.ToJson();
          a.Add(o);
        }
        // The array is rebuilt from the list on every save, so accounts removed from the list also
        // disappear from the stored session.
        js["m_vAccounts"]        = a;
      }

      js["m_sXSRFToken"]         = m_sXSRFToken;
      js["m_sSessionID"]         = m_sSessionID;
      js["m_sAccessToken"]       = m_sAccessToken;
    }

    /// <summary>
    /// First half of a two-step login: on success it returns a challenge that asks the user to
    /// approve in the app, and vAccts stays null until OnContinueLogin.
    /// </summary>
    public override ScraperResult OnLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
    {
      vAccts                        = null;

      string      sUserID           = (string)jsCredential[CREDENTIAL_USERID];
      string      sPassword         = (string)jsCredential[CREDENTIAL_PASSWORD];

      // Fails before any network call, so no request is sent with an empty user id or password.
      if (string.IsNullOrEmpty(sUserID) || string.IsNullOrEmpty(sPassword))
      {
        TraceLine(TraceLevel.Error, "---- Null/Empty UserID/Password ----");
        return ScraperResult.Failure;
      }

      // HTTP errors are not thrown here; each response is checked by hand or by
      // _ProcessJsonResponse below.
      ThrowOnHttpError              = false;
      Origin                        = ORIGINHEADER;
      ContentEncoding               = Encoding.UTF8;
      // The same agent string is sent again inside clientDetails of the authentication context.
      UserAgent                     = "Mozilla/5.0 (Macintosh; Intel Mac OS X 10_15_7) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/131.0.0.0 Safari/537.36";

      // //STEP 0 - NAVIGATE TO LOGIN PAGE - TO GET SESSIONID
      HttpRequest request           = new HttpRequest("https://business.ing.de/login/", "GET", null);
      // Only the response headers of this request are used, to pick up the XSRF cookie; the page
      // body is ignored.
      HttpSendRequest(request, true);

      // //GET XSRF TOKEN
      foreach (HttpHeader h in request.ResponseHeaders)
      {
        // Cookie attributes follow the value after semicolons, e.g. "XSRF-TOKEN=abc; Path=/"
        // splits into "XSRF-TOKEN=abc" and " Path=/", and only the first segment starts with the
        // prefix, giving "abc"; if several cookies match, the last one wins.
        if (h.Name == "Set-Cookie" && h.Value != null && h.Value.Contains(XSRFTOKENNAME))
        {
          string[] sa = h.Value.Split(new[] {';'});
          foreach (string s in sa)
          {
            if (s.StartsWith(XSRFTOKENNAME))
            {
              m_sXSRFToken      = s.Substring(XSRFTOKENNAME.Length, s.Length - XSRFTOKENNAME.Length);
            }
          }
        }
      }

      // Clearing here lets OnContinueLogin append the fresh account list without keeping accounts
      // from an earlier login.
      m_vAccounts.Clear();

      //STEP 1 - LOGIN AND GET TOKEN TO PROCESS TAN
      JsonObject jsRequest      = new JsonObject();
      // This authentication context is built once and sent again unchanged when the push session
      // is created in step 4.
      JsonObject jsAuth         = new JsonObject();
      jsAuth["identifyeeType"]  = "customer";
      jsAuth["scopes"]          = new JsonArray() { "personal_data" };
      jsAuth["clientId"]        = SCLIENTID;
      jsAuth["cso"]             = "CSO_DE";
      jsAuth["requiredLevelOfAssurance"] = 5;
      JsonObject jsClient       = new JsonObject() {["userAgent"] = UserAgent};
      jsAuth["clientDetails"]   = jsClient;
      jsRequest["authenticationContext"] = jsAuth;
      jsRequest["username"]     = sUserID;
      jsRequest["password"]     = sPassword;

      //STEP 2 - POST LOGIN - GET ACCOUNT TOKEN
      ThrowOnHttpError          = false;
      // Serialized once and posted through HttpPost directly rather than _PostJson, so a
      // credential error comes back as JSON and is mapped here instead of being thrown.
      string        sPost       = jsRequest.ToString();

      // The endpoint has no leading slash, so it is appended to the path of the API base.
      Uri    uEndPoint          = new Uri(new Uri(APIURL), "security-means/username-password/authenticate");

      //CREDENTIALS PAGE - GET USER SESSION
      string        sResponse   = HttpPost(
        uEndPoint.AbsoluteUri,
        "application/json",
        sPost,
        null,
        _GetHttpHeaders()
      );

      // A response that does not parse gives a null object here and ends the login as a plain
      // failure.
      JsonObject r              = JsonObject.Parse(sResponse);
      if (r == null)
      {
        TraceLine(TraceLevel.Error, "---- Login No Response ----");
        return new ScraperResult(ScraperResultCode.Failure);
      }

      // The error code is read from the nested error object; only the invalid-credentials code
      // becomes WrongCredentials, and other errors fall through to the status check below.
      string sErrorCode         = r.GetIfNotEmpty("error.code");
      if (string.Equals(sErrorCode, "Auth:Invalid_Credentials", StringComparison.InvariantCultureIgnoreCase))
      {
        TraceLine(TraceLevel.Error, "---- Login ----");
        string sMessage         = r.GetIfNotEmpty("error.message");
        return new ScraperResult(
          ScraperResultCode.WrongCredentials,
          sMessage
        );
      }

      //STEP 3 - Get The Access Token
      string sAccessToken       = null;
      string sAuthStatus        = r.GetIfNotEmpty("authentication.status");
      // The first step must report a partial authentication; any other status, including a missing
      // one, stops the login with that status in the detail.
      if (string.Equals(sAuthStatus, "partial", StringComparison.InvariantCultureIgnoreCase) == false)
      {
        TraceLine(TraceLevel.Error, "---- Login ----");
        string sDetail          = "Invalid Status Code: "+sAuthStatus;
        return new ScraperResult(ScraperResultCode.Failure, sDetail);
      }

      // Only the first token in the array is used.
      JsonArray jvTokens        = r["accessTokens"] as JsonArray;
      if (jvTokens != null && jvTokens.Count > 0)
      {
        sAccessToken            = ((JsonObject)jvTokens[0]).GetIfNotEmpty("accessToken");
      }

      if (string.IsNullOrEmpty(sAccessToken))
      {
        TraceLine(TraceLevel.Error, "---- Login ----");
        string sDetail          = "Invalid AccessToken Code: "+sAuthStatus;
        return new ScraperResult(ScraperResultCode.Failure, sDetail);
      }
      // The partial token authorizes the push-session request; the full token replaces it in
      // OnContinueLogin.
      SetBearerAuthentication(sAccessToken);

      //STEP 4 - Create Login Session
      jsRequest                 = new JsonObject()
      {
        ["authenticationContext"] = jsAuth
      };
      // _PostJson throws a ScraperException on an empty, non-JSON or error response, so r is
      // non-null after this call.
      r = _PostJson("/security-means/push/login/sessions", jsRequest, _GetHttpHeaders());

      //INSPECT RESPONSE
      m_sSessionID              = (string)r["id"];
      if (string.IsNullOrEmpty(m_sSessionID))
      {
        TraceLine(TraceLevel.Error, "---- Login ----");
        string sDetail          = "Invalid Session";
        return new ScraperResult(ScraperResultCode.Failure, sDetail);
      }

      //RETURN AND PROMPT TAN
      return new ScraperResult(
        ScraperResultChallengeType.NoTAN,
        Txt.Get("ScraperSessionINGBusiness_AppTanPrompt"),
        null);
    }

    /// <summary>
    /// Second half of the login, called repeatedly while the user has not yet approved in the app;
    /// it ends with the token, the account list and the SepaAccounts.
    /// </summary>
    public override ScraperResult OnContinueLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
    {
      //RETURN VALUE
      vAccts                        = null;

      //STEP 1 - OBJECT TO KEEP PASSWORD TAN RESULT
      JsonObject r                  = new JsonObject();

      //STEP 1 - REQUEST SESSION STATUS
      //PAGE - https://api.business.ing.de/security-means/push/sessions/{id}
      r                             = _GetJson("security-means/push/sessions/"+m_sSessionID);
      // Status of the push session as reported by the server.
      string    sStatus             = r.GetIfNotEmpty("status");

      // The id from the status response, not the stored field, is the one sent in the token
      // request below.
      string    sSessionID          = r.GetIfNotEmpty("id");

      // While approval is still pending the same prompt is returned again, so the caller can poll
      // by calling this method once more.
      if (string.Equals(sStatus, "IN_PROGRESS", StringComparison.InvariantCultureIgnoreCase) ||
          string.Equals(sStatus, "CREATED", StringComparison.InvariantCultureIgnoreCase))
      {
        return new ScraperResult(
          ScraperResultChallengeType.NoTAN,
          Txt.Get("ScraperSessionINGBusiness_AppTanPrompt"),
          null);
      }
      else if (string.Equals(sStatus, "READY", StringComparison.InvariantCultureIgnoreCase) == false)
      {
        TraceLine(TraceLevel.Error, "---- On Continue Login ----");
        string      sDetail       = "Invalid Status "+sStatus;
        return new ScraperResult(ScraperResultCode.Failure, sDetail);
      }

      //STEP 2 - GET ACCESS TOKEN
      JsonObject js                 = new JsonObject()
      {
        ["id"] = sSessionID
      };
      // Exchanges the approved session for the full access token.
      r                             = _PostJson("security-means/push/login/sessions/tokens", js, _GetHttpHeaders());

      JsonObject jsAuthResponse     = (JsonObject)r["authenticationResponse"];
      sStatus                       = jsAuthResponse.GetIfNotEmpty("authentication.status");
      // Only a complete authentication is accepted at this point, unlike the partial status
      // required in OnLogin.
      if (string.Equals(sStatus, "complete", StringComparison.InvariantCultureIgnoreCase) == false)
      {
        TraceLine(TraceLevel.Error, "---- On Login ----");
        string sDetail              = "Invalid Authentication.Status Code: "+sStatus;
        return new ScraperResult(ScraperResultCode.Failure, sDetail);
      }

      // As in OnLogin, only the first token of the array is taken.
      JsonArray jaTokens            = jsAuthResponse["accessTokens"] as JsonArray;
      if (jaTokens != null && jaTokens.Count > 0)
      {
        JsonObject jo               = (JsonObject)jaTokens[0];
        m_sAccessToken              = jo.GetIfNotEmpty("accessToken");
      }

      if (string.IsNullOrEmpty(m_sAccessToken))
      {
        TraceLine(TraceLevel.Error, "---- On Login ----");
        string sDetail              = "Invalid AccessToken Code: "+sStatus;
        return new ScraperResult(ScraperResultCode.Failure, sDetail);
      }
      // From here on every request carries the full token.
      SetBearerAuthentication(m_sAccessToken);


      //STEP 3 - GET ACCOUNTS
      string            sError;
      // sError is set only when the agreements request gave no object; in the other failing cases
      // it stays null.
      IngAccount[]      vIngAccounts  = _GetIngAccounts(out sError);
      if (vIngAccounts == null || vIngAccounts.Length == 0)
      {
        TraceLine(TraceLevel.Error, "---- OnContinue Login ----");
        string          sDetail       = sError+"\nNo Accounts Found: ";
        return new ScraperResult(ScraperResultCode.Failure, sDetail);
      }

      //------------------
      //ACTUAL ACCOUNTS
      m_vAccounts.AddRange(vIngAccounts);

      //------------------
      //CONVERT TO SEPA ACCOUNTS
      vAccts                        = _ConverToSepatAccounts(vIngAccounts);
      if (vAccts.Length == 0)
      {
        TraceLine(TraceLevel.Error, "---- OnContinue Login ----");
        string sDetail              = sError+"\nNo Valid Accounts Found: ";
        return new ScraperResult(ScraperResultCode.Failure, sDetail);
      }

      return ScraperResult.Success;
    }

    /// <summary>
    /// Reports the balance captured at login rather than querying the server again.
    /// </summary>
    public override ScraperResult OnDownloadBalances(out SepaBalance[] vaBalances, SepaAccount aAcct)
    {
      //STEP 1 - FIND IN MY ACCOUNT LIST
      vaBalances                    = null;
      // An account that was not loaded at login, matched by IBAN, cannot be served.
      IngAccount iAcct              = _FindAcct(aAcct);
      if (iAcct == null)
      {
        vaBalances                  = null;
        return ScraperResult.NotSupported;
      }

      // This is the booked balance stored at login, time-stamped now. It is not refreshed from the
      // server. A balance missing from the response was stored as double.MinValue and is not
      // reported.
      if (iAcct.Balance == double.MinValue)
      {
        return ScraperResult.NotSupported;
      }
      vaBalances                    = new SepaBalance[1];
      // The stored double is converted to decimal for SepaBalance.
      vaBalances[0]                 = new SepaBalance((decimal)iAcct.Balance, iAcct.BalanceCurrency, DateTime.Now, SepaBalanceType.InterimAvailable);
      return ScraperResult.Success;
    }

    /// <summary>
    /// Fetches the transaction list once from the link stored at login and turns it into a
    /// statement with one entry per transaction.
    /// </summary>
    public override ScraperResult OnDownloadStatement(out SepaStatement aStmt, SepaAccount aAcct, DateTime tFromDate)
    {
      aStmt                         = null;
      //STEP 1- VERIFY AND TRANSACTIONS LINK
      IngAccount iAcct              = _FindAcct(aAcct);
      if (iAcct == null)
      {
        return ScraperResult.NotSupported;
      }

      // Accounts whose agreement had no transactions link cannot give a statement.
      if (string.IsNullOrEmpty(iAcct.TransactionsLink))
      {
        return ScraperResult.NotSupported;
      }
      //STEP 2 - QUERY TRANSACTIONS
      JsonObject          jsTransactions  = (JsonObject)HttpGetJson(iAcct.TransactionsLink, null, _GetHttpHeaders());
      if (jsTransactions == null)
      {
        TraceLine(TraceLevel.Error, "---- DownloadStatement ----");
        string            sDetail         = "Invalid Response";
        return new ScraperResult(ScraperResultCode.Failure, sDetail);
      }

      //STEP 3 - PARSE TRANSACTIONS
      JsonArray jaTransactions    = jsTransactions["transactions"] as JsonArray;

      //RECENT BALANCE
      DateTime tLastBalanceDate   = DateTime.MinValue;
      decimal  dLastBalance       = 0;
      string   sLastCurrency      = null;

      // With no transactions aStmt stays null and the method still returns Success.
      if (jaTransactions != null && jaTransactions.Count > 0)
      {
        aStmt                     = new SepaStatement("Rpt");
        aStmt.Account             = aAcct;

        // Each element is cast to JsonObject, so a non-object element throws.
        foreach (JsonObject j in jaTransactions)
        {
          string      sID         = j.GetIfNotEmpty("id");
          DateTime    tChargeDate = j.GetDateIfNotEmpty("executionDate");
          DateTime    tValueDate  = j.GetDateIfNotEmpty("valueDate");
          // Missing amounts and balances default to 0 and a missing reservation flag to false,
          // i.e. booked.
          decimal     dAmount     = j.GetIfNotNaN<decimal>("amount.value", 0);
          string      sCurrency   = j.GetIfNotEmpty("amount.currency");
          bool        fReserved   = j.GetIfNotNaN<bool>("reservation", false);

          decimal     dBalance    = j.GetIfNotNaN<decimal>("endingBalance.value", 0);
          string      sCur        = j.GetIfNotEmpty("endingBalance.currency");
          // Reserved entries never set the closing balance; the strict comparison keeps the first
          // of several entries with the same latest date, e.g. two booked entries on the same day
          // keep the first one's ending balance.
          if (fReserved == false && tChargeDate > tLastBalanceDate)
          {
            tLastBalanceDate      = tChargeDate;
            dLastBalance          = dBalance;
            sLastCurrency         = sCur;
          }

          JsonArray jvDescriptions  = j["subjectLines"] as JsonArray;
          string[] vDescriptions    = null;
          if (jvDescriptions != null)
          {
            vDescriptions           = new string[jvDescriptions.Count];
            for (int i = 0; i < jvDescriptions.Count; i ++)
            {
              string s              = (string)jvDescriptions[i];
              // Each subject line is cut to 140 characters before it becomes a remittance line.
              vDescriptions[i]      = ScraperUtil.Trim(s, 140);
            }
          }

          SepaTransactionDetails  details = new SepaTransactionDetails();
          // The entry is created from the details object, which is then filled in, so the entry
          // sees the values set below.
          SepaStatementEntry      ed      = SepaStatementEntry.CreateEntry(details);
          details.TransactionIdentification = sID;
          ed.BookingDate          = tChargeDate;
          ed.ValueDate            = tValueDate;
          // Reserved transactions become pending entries; all others are booked.
          ed.StatusCode           = fReserved
            ? SepaStatementEntryStatus.Pending
            : SepaStatementEntryStatus.Booked;
          ed.Amount.SetValue(dAmount);
          ed.Amount.Currency      = sCurrency;
          // The transaction type description is cut to 500 characters.
          ed.AdditionalEntryInformation = SepaUtil.Trim(j.GetIfNotEmpty("type.description"), 500);

          string      sCounterpart  = j.GetIfNotEmpty("counterAccount.name");
          sCounterpart              = SepaUtil.EnforceName(sCounterpart);
          // TryCapture is used so that a missing or non-IBAN counter account number does not
          // throw.
          SepaIBAN    seCounterIban = SepaIBAN.TryCapture(j.GetIfNotEmpty("counterAccount.accountNumber.value"));

          // The counterparty is the creditor when money goes out and the debtor when it comes in.
          if (ed.Amount.IsDebit)
          {
            details.Creditor.Name = sCounterpart;
            details.CreditorAccount.IBAN = seCounterIban;
          }
          else
          {
            details.Debtor.Name = sCounterpart;
            details.DebtorAccount.IBAN = seCounterIban;
          }

          if (vDescriptions != null)
          {
            details.RemittanceInformationLines    = vDescriptions;
          }
          aStmt.Entries.Add(ed);
        }

        //BALANCE
        if (tLastBalanceDate != DateTime.MinValue)
        {
          SepaBalance sb          = new SepaBalance(dLastBalance, sLastCurrency, tLastBalanceDate, SepaBalanceType.ClosingBooked);
          aStmt.Balances.Add(sb);
        }
      }

      return ScraperResult.Success;
    }

    /// <summary>
    /// Lists statement PDFs for one account by scanning inbox conversations; each result carries
    /// the attachment id that OnDownloadDocument needs.
    /// </summary>
    public override ScraperResult OnDownloadDocumentList(out JsonArray jsDocList, SepaAccount aAcct, DateTime tFromDate)
    {
      jsDocList                     = null;

      //STEP 1- VERIFY AND GET IBAN
      IngAccount iAcct              = _FindAcct(aAcct);
      if (iAcct == null)
      {
        return ScraperResult.NotSupported;
      }

      // The IBAN is needed to match conversation titles, so an account without one is not
      // supported.
      if (iAcct.Iban == null)
      {
        return ScraperResult.NotSupported;
      }

      string sIban                  = iAcct.Iban;

      //STEP 2 - QUERY INBOX
      UrlQueryParams oQuery         = new UrlQueryParams();

      oQuery                        = new UrlQueryParams();
      // Asks for one page of up to 50 conversations that have attachments, starting at the first.
      oQuery.Set("offset",      "0");
      oQuery.Set("maxResults",  "50");
      oQuery.Set("unread",      "false");
      oQuery.Set("hasAttachment","true");
      JsonObject  jsInbox           = _GetJson("inbox/conversations", oQuery);
      if (jsInbox == null)
      {
        TraceLine(TraceLevel.Error, "---- DownloadStatement ----");
        string sDetail              = Txt.Get("ScraperSessionINGBusiness_Error")+"\nNo Conversation List Found";
        return new ScraperResult(ScraperResultCode.Failure, sDetail);
      }
      // A missing conversations array is treated as an empty inbox.
      JsonArray jaConvs             = jsInbox["conversations"] as JsonArray ?? new JsonArray();
      foreach (JsonObject jsConv in jaConvs)
      {
        string sTitle               = jsConv.GetIfNotEmpty("title");
        string sID                  = jsConv.GetIfNotEmpty("id");

        string sCategory            = jsConv.GetIfNotEmpty("category");
        bool   fCategory            = string.Equals(sCategory, "ACCOUNT_STATEMENT", StringComparison.InvariantCultureIgnoreCase);
        bool   fTitle               = sTitle != null && sTitle.Contains(sIban);
        // A conversation qualifies only when it is an account statement and its title contains
        // this account's stored IBAN string.
        if (fCategory && fTitle)
        {
          //GET Conversation page
          JsonObject  jsConversation  = _GetJson("inbox/conversations/"+sID, null);
          if (jsConversation == null)
          {
            TraceLine(TraceLevel.Error, "---- DownloadStatement ----");
            string sDetail          = Txt.Get("ScraperSessionINGBusiness_Error")+"\nNo Conversation Found";
            return new ScraperResult(ScraperResultCode.Failure, sDetail);
          }

          //SEARCH FOR STATMENT
          JsonArray jaMessages      = jsConversation["messages"] as JsonArray;
          foreach (JsonObject jsMessage in jaMessages)
          {
            //DOCUMENT TEMPLATE
            string sTemplate        = jsMessage.GetIfNotEmpty("template");
            if (sTemplate != null)
            {
              // Monthly and yearly statement templates are matched as case-insensitive substrings;
              // other messages in the conversation are skipped.
              if (sTemplate.IndexOf("MONTHLY_ACCOUNT_STATEMENT", StringComparison.InvariantCultureIgnoreCase) >= 0 ||
                 sTemplate.IndexOf("YEARLY_ACCOUNT_STATEMENT", StringComparison.InvariantCultureIgnoreCase) >= 0)
              {
                //DATE {"year":2024,"month":2,"day":21}
                DateTime  tDate     = jsMessage.GetDateIfNotEmpty("sentDate");

                //DOCUMENTS ATTACHMENTS
                JsonArray jaAttach  = jsMessage["_embedded.attachments"] as JsonArray;
                if (jaAttach != null)
                {
                  foreach (JsonObject jsAttach in jaAttach)
                  {
                    string  sAttID  = jsAttach.GetIfNotEmpty("attachmentId");
                    string  sAttName= jsAttach.GetIfNotEmpty("name");

                    // Each attachment becomes one document entry; ElctrncStmtId holds the
                    // attachment id that OnDownloadDocument reads back.
                    JsonObject  jsDoc = new JsonObject();
                    jsDoc["FileTp"]              = "SPDF";
                    jsDoc["CreDt"]               = JsonDate.ToDateString(tDate);
                    jsDoc["ElctrncStmtId"]       = sAttID;
                    jsDoc["FileTtl"]             = sAttName;
                    //
                    if (jsDocList == null)
                    {
                      jsDocList                  = new JsonArray();
                    }

                    jsDocList.Add(jsDoc);
                  }
                }
              }
            }
          }
        }
      }

      // An empty array is returned rather than null when no statement matched.
      if (jsDocList == null)
      {
        jsDocList                 = new JsonArray();
      }

      return ScraperResult.Success;
    }

    /// <summary>
    /// Downloads one statement PDF by the attachment id that OnDownloadDocumentList stored under
    /// ElctrncStmtId.
    /// </summary>
    public override ScraperResult OnDownloadDocument(out byte[] vbPDF, SepaAccount aAcct, JsonObject jsDoc)
    {
      vbPDF                         = null;
      // The key must be present and, below, hold non-blank text before any request is made.
      if (jsDoc == null || jsDoc.HasOwnProperty("ElctrncStmtId") == false)
      {
        TraceLine(TraceLevel.Error, "--- Null ElctrncStmtId ---");
        return ScraperResult.Failure;
      }

      string sID                    = (string)jsDoc["ElctrncStmtId"];
      if (string.IsNullOrWhiteSpace(sID))
      {
        TraceLine(TraceLevel.Error, "--- Invalid ElctrncStmtId ---");
        return ScraperResult.Failure;
      }

      // The leading slash resolves the path from the host root, which here is the same as the API
      // base.
      Uri    uEndPoint              = new Uri(new Uri(APIURL), "/inbox/conversations/attachments/"+sID+"/download");
      // The raw response bytes are returned as the PDF without checking their content.
      vbPDF                         = HttpGetRaw(uEndPoint.AbsoluteUri, _GetHttpHeaders());
      return ScraperResult.Success;
    }

    public override void OnLogout()
    {
      // Revoking is best effort, so an HTTP error here does not throw.
      this.ThrowOnHttpError           = false;

      UrlQueryParams oQuery           = new UrlQueryParams();
      // The access token is sent as a query parameter to the revoke endpoint.
      oQuery.Add("token", m_sAccessToken);
      Uri     uEndpoint               = new Uri(new Uri(APIURL), "oauth2/token/revoke");
      HttpPostQuery(uEndpoint.AbsoluteUri, oQuery, _GetHttpHeaders());
    }

    /// <summary>
    /// Matches on IBAN only, returning the first loaded account whose stored IBAN parses and equals
    /// the caller's; accounts whose IBAN does not parse never match.
    /// </summary>
    private IngAccount _FindAcct(SepaAccount aAcct)
    {
      //STEP 1 - LOOK FOR IBAN ON LOGGED ACCOUNTS
      foreach (IngAccount iAcct in m_vAccounts)
      {
        SepaIBAN  ibIng           = SepaIBAN.TryCapture(iAcct.Iban);
        if (!ibIng.IsNull && ibIng == aAcct.IBAN)
        {
          return iAcct;
        }
      }
      return null;
    }

    /// <summary>
    /// Converts only accounts whose type is current or savings, matched without regard to case,
    /// e.g. "Current" or "SAVINGS"; any other type is logged and skipped.
    /// </summary>
    private SepaAccount[] _ConverToSepatAccounts(IngAccount[] vIngAccounts)
    {
      List<SepaAccount>   lAccounts    = new List<SepaAccount>();
      foreach (IngAccount iacc in vIngAccounts)
      {
        // The constructor is used here because every stored account came through TryCapture in
        // _GetIngAccounts and holds a valid IBAN.
        SepaIBAN          ibIng       = new SepaIBAN(iacc.Iban);
        SepaAccountType   sType       = SepaAccountType.Undefined;
        if (string.IsNullOrEmpty(iacc.AccountType) == false)
        {
          switch(iacc.AccountType.ToLower())
          {
            //Giro
            case "current":
            sType                     = SepaAccountType.Current;
            break;

            //Sparen
            case "savings":
            sType                     = SepaAccountType.Savings;
            break;
          }
        }
        if (sType == SepaAccountType.Undefined)
        {
          TraceLine(TraceLevel.Info, "--- Undefined AccountType Ignoring ---"+iacc.AccountType);
          continue;
        }

        SepaAccount eAcc            = new SepaAccount();
        // The account currency is taken from the booked balance currency.
        eAcc.Currency               = iacc.BalanceCurrency;
        eAcc.IBAN                   = ibIng;
        eAcc.Name                   = iacc.Name;
        lAccounts.Add(eAcc);
      }
      return lAccounts.ToArray();
    }

    /// <summary>
    /// Loads the agreements list and keeps only entries with a parseable IBAN; an agreement without
    /// one, e.g. with no commercialId, is dropped.
    /// </summary>
    private IngAccount[] _GetIngAccounts(out string sError)
    {
      sError                        = null;

      UrlQueryParams  oQuery        = new UrlQueryParams();
      // Requests entry points so that each agreement carries the links the transactions link is
      // read from.
      oQuery.Add(new UrlQueryParam("includeEntryPoints", "true"));
      oQuery.Add(new UrlQueryParam("mandatedGroup", "true"));
      oQuery.Add(new UrlQueryParam("view", "VISIBLE_WEB"));
      JsonObject r                  = _GetJson("agreements", oQuery);
      if (r == null)
      {
        sError                      = "No Response";
        return null;
      }

      //ITERATE AGREEMENT PRODUCTS
      List<IngAccount>  lAccts       = new List<IngAccount>();
      JsonArray jaResults            = r["agreements"] as JsonArray;
      foreach (JsonObject jsAg in jaResults)
      {
        IngAccount  ingAcc           = new IngAccount();
        ingAcc.Id                    = jsAg.GetIfNotEmpty("id");
        ingAcc.AccountType           = jsAg.GetIfNotEmpty("type");
        ingAcc.Name                  = jsAg.GetIfNotEmpty("productName");

        SepaIBAN ibIng               = SepaIBAN.TryCapture(jsAg.GetIfNotEmpty("commercialId.value"));
        if (ibIng.IsNull == false)
        {
          //ACCOUNT NUMBERS
          ingAcc.Iban                = ibIng.ToString();
          // A missing balance is stored as double.MinValue, the marker OnDownloadBalances checks
          // for.
          ingAcc.Balance             = jsAg.GetIfNotNaN<double>("balance.value", double.MinValue);
          ingAcc.BalanceCurrency     = jsAg.GetIfNotEmpty("balance.currency");
          ingAcc.AvailableCurrency   = jsAg.GetIfNotEmpty("availableBalance.currency");
          ingAcc.AvailableBalance    = jsAg.GetIfNotNaN<double>("availableBalance.value", double.MinValue);

          JsonArray jaLink           = jsAg["_links"] as JsonArray;
          foreach (JsonObject jsLink in jaLink)
          {
            // The href with rel "transactions" becomes the statement link; if several match, the
            // last one wins.
            if (string.Equals(jsLink.GetIfNotEmpty("rel"), "transactions", StringComparison.InvariantCultureIgnoreCase))
            {
              ingAcc.TransactionsLink= jsLink.GetIfNotEmpty("href");
            }
          }
          lAccts.Add(ingAcc);
        }
      }
      return lAccts.ToArray();
    }

    #region PLA - Payload Helpers --------------------
    /// <summary>
    /// Serializes the request, posts it as JSON to an API-relative endpoint and returns the checked
    /// response object.
    /// </summary>
    private JsonObject _PostJson(string sEndpoint, JsonObject jsRequest, HttpHeader[] vHeaders)
    {
      string  sPost               = jsRequest.ToString();

      Uri     uEndPoint           = new Uri(new Uri(APIURL), sEndpoint);
      string  sResponse           = HttpPost(
        uEndPoint.AbsoluteUri,
        "application/json",
        sPost,
        null,
        vHeaders
      );

      return _ProcessJsonResponse(sResponse);
    }
    /// <summary>
    /// Without query parameters the plain HttpGet overload is used; the response passes through the
    /// same checks as a POST.
    /// </summary>
    private JsonObject _GetJson(string sEndpoint, UrlQueryParams aQuery = default)
    {
      Uri     uEndPoint           = new Uri(new Uri(APIURL), sEndpoint);
      string  sJson               = null;
      if (aQuery != null)
      {
        sJson                     = HttpGet(uEndPoint.AbsoluteUri, aQuery);
      }
      else
      {
        sJson                     = HttpGet(uEndPoint.AbsoluteUri);
      }
      return _ProcessJsonResponse(sJson);
    }

    /// <summary>
    /// Turns an API response into a JSON object or throws a ScraperException: empty, non-JSON,
    /// unparseable and error-bearing responses all end the calling operation.
    /// </summary>
    private JsonObject _ProcessJsonResponse(string sResponse)
    {
      JsonObject js               = null;

      if (string.IsNullOrEmpty(sResponse))
      {
        throw new ScraperException(new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionINGBusiness_ErrorNoResponse")));
      }
      // Only a response beginning with a brace is accepted, so a leading space or a top-level
      // array is rejected without parsing.
      if (sResponse.StartsWith("{") == false)
      {
        throw new ScraperException(new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionINGBusiness_ErrorNoJsonResponse"), sResponse));
      }
      try
      {
        //FIRST TRY TO LOAD JSON - MUST LOAD SUCCESSFULLY
        js                        = JsonObject.Parse(sResponse);
        //THEN WE CHECK FOR OTHER REASONS TO FAIL
        string sCode              = null;
        string sExtra             = null;

        // Two error shapes are recognized: a nested object with code and message, or a flat error
        // string with errorMessage or error_description as the text.
        JsonObject error          = js["error"] as JsonObject;
        if (error != null)
        {
          sCode                   = error.GetIfNotEmpty("code");
          sExtra                  = error.GetIfNotEmpty("message");
        }
        else
        {
          sCode                   = js.GetIfNotEmpty("error");
          sExtra                  = js.GetIfNotEmpty("errorMessage") ?? js.GetIfNotEmpty("error_description");
        }

        if (string.IsNullOrEmpty(sCode) == false)
        {
          // Any non-empty error code turns the response into a failure, with the raw response
          // attached.
          throw new ScraperException(new ScraperResult(ScraperResultCode.ScraperFailure, sExtra, sResponse));
        }
      }
      catch (JsonException)
      {
        throw new ScraperException(new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionINGBusiness_ErrorInvalidJsonResponse"), sResponse));
      }

      return js;
    }

 //-------------------------
    private HttpHeader[] _GetHttpHeaders()
    {
      // Built fresh on every call so that X-XSRF-TOKEN carries the current field value, which is
      // still null before OnLogin has read the cookie.
      return new HttpHeader[]
      {
        new HttpHeader("Connection",                    "keep-alive"),
        new HttpHeader("Access-Control-Allow-Credentials", "true"),
        new HttpHeader("Access-Control-Expose-Headers","location,x-token-expired,x-token-loa,x-token-scope,cache-control,content-disposition,x-ing-crontoencryptedstate,tpp-redirect-uri,x-ing-response-id,x-request-id,x-ing-chatbot-session"),
        new HttpHeader("Access-Control-Allow-Origin",   "https://business.ing.de"),
        new HttpHeader("Vary",                          "Origin"),
        new HttpHeader("X-XSRF-TOKEN",                  m_sXSRFToken),
        new HttpHeader("Cache-Control",                 "no-cache, no-store, max-age=0, must-revalidate"),
        new HttpHeader("Pragma",                        "no-cache"),
        new HttpHeader("Referrer-Policy",               "same-origin"),
      };
    }
    #endregion
  }
}
