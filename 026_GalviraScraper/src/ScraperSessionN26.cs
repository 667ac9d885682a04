/*
 * Connects a scraper session to a bank's web API. It logs in with a password grant followed by a
 * two-step multi-factor challenge, then lists the main account and its sub-accounts, balances,
 * transaction feed pages and monthly PDF statements. Login spans OnLogin, called twice, and
 * OnContinueLogin: the first OnLogin call gets an MFA token and asks the user for a verification
 * method, the second requests the challenge, and OnContinueLogin redeems it for the access token.
 * The access token, the MFA state and a dictionary of account records keyed by account ID are
 * shared fields, so the download methods need a completed login or a state restored by OnLoad.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


using Galvira.Json;
using Galvira.Sepa;
using Galvira.Csv;
using Galvira.Interweb;
using Galvira.Scraper;

namespace Galvira.Scraper
{
  public class ScraperSessionN26 : ScraperSession
  {
    /// <summary>
    /// Restores the access token and account records written by OnSave. When the array is absent
    /// the dictionary is left unchanged, and a repeated AccountID in the array makes Dictionary.Add
    /// throw.
    /// </summary>
    public override void OnLoad(JsonObject js)
    {
      m_sAccessToken = (string)js["m_sAccessToken"];
      JsonArray jaAccts = js["m_vN26Accounts"] as JsonArray;
      if (jaAccts != null)
      {
        m_vN26Accounts = new Dictionary<string, N26Account>();
        foreach (JsonObject jsAcct in jaAccts)
        {
          N26Account acct = N26Account.FromJson(jsAcct);
          m_vN26Accounts.Add(acct.AccountID, acct);
        }
      }
    }

    /// <summary>
    /// Writes the token and one JSON object per account record. The account array is written only
    /// when the dictionary exists, so after OnLogout only a null token is saved.
    /// </summary>
    public override void OnSave(JsonObject js)
    {
      js["m_sAccessToken"] = m_sAccessToken;
      if (m_vN26Accounts != null)
      {
        JsonArray jaAccts = new JsonArray();
        foreach (string sAcctID in m_vN26Accounts.Keys)
        {
          var jsAccts = m_vN26Accounts[sAcctID].ToJson();
          jaAccts.Add(jsAccts);
        }
        js["m_vN26Accounts"] = jaAccts;
      }
    }

    /// <summary>
    /// Cached per-account data built at login or restored from saved state. Balances, currency and
    /// IDs are read from here by the download methods rather than fetched again.
    /// </summary>
    private class N26Account
    {
      private string m_sAccountID;

      internal bool Main;
      internal string Name;
      internal string IBAN;
      internal string BIC;
      internal string AccountHolder;
      /// <summary>
      /// Holds Double.MinValue when a saved record had no balance text.
      /// </summary>
      internal double Balance;
      internal string Currency;

      internal string AccountID
      {
        get { return m_sAccountID; }
        set { m_sAccountID = value; }
      }

      /// <summary>
      /// Used as OtherId for accounts without IBAN and BIC, so that _FindN26Acct can match them
      /// back. Null or empty IDs are returned unchanged because CleanID would call Replace on them.
      /// </summary>
      internal string CleanedAccountID
      {
        get
        {
          if (string.IsNullOrEmpty(m_sAccountID))
            { return m_sAccountID; }
          return CleanID(m_sAccountID);
        }
      }

      public static N26Account FromJson(JsonObject aObject)
      {
        N26Account acct = new N26Account();
        acct.AccountID = (string)aObject["AccountID"];
        acct.Main = (bool)aObject["Main"];
        acct.IBAN = (string)aObject["IBAN"];
        acct.BIC = (string)aObject["BIC"];
        acct.Currency = (string)aObject["Currency"];
        acct.AccountHolder = (string)aObject["AccountHolder"];
        // The balance is stored as text by ToJson. An empty or whitespace value becomes
        // Double.MinValue rather than zero.
        string sBalance = aObject.GetIfNotEmpty("Balance");
        if (!string.IsNullOrWhiteSpace(sBalance))
        {
          acct.Balance = Double.Parse(sBalance);
        } else
        {
          acct.Balance = Double.MinValue;
        }

        return acct;
      }

      /// <summary>
      /// Produces the shape that FromJson reads back. Name is not written, so a restored record has
      /// a null Name.
      /// </summary>
      public JsonObject ToJson()
      {
        return new JsonObject
        {
          ["AccountID"] = AccountID,
          ["Main"] = Main,
          ["IBAN"] = IBAN,
          ["BIC"] = BIC,
          ["Currency"] = Currency,
          ["AccountHolder"] = AccountHolder,
          ["Balance"] = Balance.ToString()
        };
      }

      // This function is needed to remove the hyphen from the account ID.
      public static string CleanID(string sID)
      {
        // Example: "ab-12-cd" becomes "AB12CD".
        sID = sID.Replace("-", string.Empty);
        sID = sID.ToUpper();
        return sID;
      }
    }

    /// <summary>
    /// Runs in two phases chosen by m_sMfaToken, which this method does not clear. Without a token
    /// it performs the password grant and returns a query for the verification method. With a token
    /// it requests a challenge of the chosen type and returns a challenge result, which the caller
    /// answers through OnContinueLogin.
    /// </summary>
    public override ScraperResult OnLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
    {
      // Each login starts with an empty account dictionary and no access token, so accounts from
      // an earlier login are not mixed in.
      m_vN26Accounts = new Dictionary<string, N26Account>();
      vAccts = null;
      m_sAccessToken = null;
      base.SetCredentials("YOUR_CLIENT_ID", null);
      base.UserAgent = "N26/3.46.1 (iPhone; iOS 12.1.2; Scale/2.00)";
      HttpRequest oHttpReq;
      string sResponseText = null;
      JsonObject jsResponse = null;

      if (string.IsNullOrEmpty(m_sMfaToken))
      {
        const string sUrl = "https://api.tech26.de/oauth2/token";
        string sUsername = (string)jsCredential[CREDENTIAL_USERID];
        string sPassword = (string)jsCredential[CREDENTIAL_PASSWORD];
        var rOAuthParams = new UrlQueryParams();
        rOAuthParams.Add("username", sUsername);
        rOAuthParams.Add("password", sPassword);
        rOAuthParams.Add("grant_type", "password");

        // Errors are not thrown here so that the body of a failed token request can be parsed for
        // a message below. The flag is restored right after sending.
        base.ThrowOnHttpError = false;

        oHttpReq = base.CreateRequest(sUrl, "POST");
        oHttpReq.SetPostData(rOAuthParams);
        // The same per-instance device ID goes with every token and challenge request.
        oHttpReq.AddRequestHeader(DEVICEHEADERNAME, m_sDeviceID);
        HttpSendRequest(oHttpReq, false);
        if (oHttpReq.ResponseData != null)
        {
          sResponseText = base.ContentEncoding.GetString(oHttpReq.ResponseData);
        }

        base.ThrowOnHttpError = true;

        // The reply supplies the MFA token, plus the host URL and user ID that the challenge
        // request needs in the second phase.
        jsResponse = JsonObject.Parse(sResponseText);
        m_sMfaToken = (string)jsResponse["mfaToken"];
        m_sHostUrl = (string)jsResponse["hostUrl"];
        m_sUserId = (string)jsResponse["userId"];

        // No MFA token means the password grant failed. The message built from userMessage is
        // preferred, with error_description as the fallback.
        if (string.IsNullOrEmpty(m_sMfaToken))
        {
          string sErrorDesc = (string)jsResponse["error_description"];
          string sUserMessage = this._GetErrorUserMessage(jsResponse);

          return new ScraperResult(ScraperResultCode.LoginFailure, sUserMessage ?? sErrorDesc, sResponseText);
        }

        // The choice codes are the challenge types the API expects, so the selected code can be
        // sent unchanged as challengeType.
        var vChallengeChoices = new List<ScraperResultQueryChoice>();
        vChallengeChoices.AddRange(new ScraperResultQueryChoice[]
        {
          new ScraperResultQueryChoice(ScraperSessionN26.TANPROCCODE_APP, Txt.Get("ScraperSessionN26_TanMediaApp"), false),
          new ScraperResultQueryChoice(ScraperSessionN26.TANPROCCODE_SMS, Txt.Get("ScraperSessionN26_TanMediaSMS"), false)
        });

        ScraperResult aResult = new ScraperResult(ScraperResultCode.QueryResponseNeeded, null, null);
        aResult.SetQuery(ScraperSessionN26.TANPROCCODE, Txt.Get("ScraperSessionN26_SelectTanMediaHeading"), Txt.Get("ScraperSessionN26_SelectTanMediaPrompt"), null,
          vChallengeChoices.ToArray());

        return aResult;
      }
      else
      {
        // The user's answer to the query comes back in the credentials under the key that was
        // passed to SetQuery.
        string sChallengeType = jsCredential.GetIfNotEmpty(ScraperSessionN26.TANPROCCODE);
        JsonObject jsBody = new JsonObject();
        jsBody["mfaToken"] = m_sMfaToken;
        jsBody["userId"] = m_sUserId;
        jsBody["client_id"] = m_sUserId;
        jsBody["challengeType"] = sChallengeType;
        string sUrl = m_sHostUrl + "/api/mfa/challenge";

        base.ThrowOnHttpError = false;

        oHttpReq = base.CreateRequest(sUrl, "POST");
        oHttpReq.SetPostData(jsBody.ToByteArray(), "application/json; charset=utf-8", null);
        oHttpReq.AddRequestHeader(DEVICEHEADERNAME, m_sDeviceID);
        HttpSendRequest(oHttpReq, false);
        if (oHttpReq.ResponseData != null)
        {
          sResponseText = base.ContentEncoding.GetString(oHttpReq.ResponseData);
        }

        base.ThrowOnHttpError = true;

        jsResponse = JsonObject.Parse(sResponseText);
        // The challenge type echoed by the server decides both the prompt here and the grant_type
        // used in OnContinueLogin.
        m_sChallengeType = (string)jsResponse["challengeType"];

        if (!string.IsNullOrEmpty(m_sChallengeType) == false)
        {
          // Clearing the MFA token makes the next OnLogin call start again with the password
          // grant.
          m_sMfaToken = null;
          string sErrorDesc = (string)jsResponse["error_description"];
          string sUserMessage = this._GetErrorUserMessage(jsResponse);

          return new ScraperResult(ScraperResultCode.LoginFailure, sUserMessage ?? sErrorDesc, sResponseText);
        }

        // The app method needs no typed TAN because the user confirms in the app. Any other type
        // is treated as an SMS code to be entered. The result is kept in a field because
        // OnContinueLogin checks its challenge type.
        if (string.Compare(m_sChallengeType, ScraperSessionN26.TANPROCCODE_APP, true) == 0)
        {
          m_aChallengeTan = new ScraperResult(ScraperResultChallengeType.NoTAN, Txt.Get("ScraperSessionN26_AppTanPrompt"));
        }
        else
        {
          m_aChallengeTan = new ScraperResult(ScraperResultChallengeType.SimpleTAN, Txt.Get("ScraperSessionN26_AppSMSPrompt"));
        }

        return m_aChallengeTan;
      }
    }

    /// <summary>
    /// Needs the second OnLogin phase to have run first, since it reads m_sMfaToken,
    /// m_sChallengeType and m_aChallengeTan. It exchanges the MFA token for an access token, then
    /// builds the account list: the main account first, then each space that is not already
    /// present.
    /// </summary>
    public override ScraperResult OnContinueLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
    {
      vAccts = null;
      JsonObject jsResponse = null;

      UrlQueryParams rOAuthParams = new UrlQueryParams();
      rOAuthParams.Add("mfaToken", m_sMfaToken);
      // Example: challenge type "otp" gives grant_type "mfa_otp".
      rOAuthParams.Add("grant_type", "mfa_" + m_sChallengeType);
      string sResponseText = null;

      // Only a typed challenge needs the user's response. It is sent under a parameter named after
      // the challenge type, e.g. "otp".
      if (m_aChallengeTan.ChallengeType != ScraperResultChallengeType.NoTAN)
      {
        string sChallengeResponse = jsCredential.GetIfNotEmpty(CREDENTIAL_CHALLENGERESPONSE);
        if (string.IsNullOrEmpty(sChallengeResponse))
        {
          // A TAN challenge cannot be redeemed without the code, so an empty response is rejected
          // before any request is made.
          throw new ArgumentException();
        }
        rOAuthParams.Add(m_sChallengeType, sChallengeResponse);
      }

      base.ThrowOnHttpError = false;
      const string sUrl2 = "https://api.tech26.de/oauth2/token";
      HttpRequest oHttpReq = base.CreateRequest(sUrl2, "POST");
      oHttpReq.SetPostData(rOAuthParams);
      oHttpReq.AddRequestHeader(DEVICEHEADERNAME, m_sDeviceID);
      HttpSendRequest(oHttpReq, false);
      if (oHttpReq.ResponseData != null)
      {
        sResponseText = base.ContentEncoding.GetString(oHttpReq.ResponseData);
      }

      base.ThrowOnHttpError = true;
      jsResponse = JsonObject.Parse(sResponseText);
      m_sAccessToken = (string)jsResponse["access_token"];

      if (string.IsNullOrEmpty(m_sAccessToken))
      {
        string sErrorDesc = (string)jsResponse["error_description"];
        string sType = (string)jsResponse["type"];

        // App approval is still outstanding. The MFA token is kept so the caller can call this
        // method again once the user confirms.
        if (string.Equals(sType, "authorization_pending"))
        {
          return new ScraperResult(ScraperResultChallengeType.NoTAN, Txt.Get("ScraperSessionN26_AppTanPrompt"));
        }
        else if (string.Equals(sType, "invalid_otp"))
        {
          // A wrong SMS code prompts for a new code while keeping the same MFA token.
          return new ScraperResult(ScraperResultChallengeType.SimpleTAN, Txt.Get("ScraperSessionN26_AppSMSPrompt"));
        }
        else
        {
          // Any other error ends this MFA attempt, so the next login begins with the password
          // grant.
          m_sMfaToken = null;
          string sUserMessage = this._GetErrorUserMessage(jsResponse);

          return new ScraperResult(ScraperResultCode.LoginFailure, sUserMessage ?? sErrorDesc, sResponseText);
        }
      }

      m_sMfaToken = null;
      // The HttpGet calls below rely on this bearer header.
      this.SetBearerAuthentication(m_sAccessToken);

      // Get main account.
      string sAccountHolder = this._GetAccoutHolder();
      List<SepaAccount> vAcctList = new List<SepaAccount>();
      sResponseText = base.HttpGet("https://api.tech26.de/api/accounts");
      JsonObject jsAccount = JsonObject.Parse(sResponseText);
      // The bank code from the main IBAN serves as the clearing code for sub-accounts that have no
      // IBAN of their own.
      N26Account oMainAccount = this._ParseMainAccount(jsAccount, sAccountHolder);
      SepaIBAN oMainIBAN = SepaIBAN.TryCapture(oMainAccount.IBAN);
      string sMainBankCode = oMainIBAN.BankCode;
      m_vN26Accounts.Add(oMainAccount.AccountID, oMainAccount);
      vAcctList.Add(this._CreateAccount(oMainAccount, sMainBankCode));

      // Get sub-accounts.
      sResponseText = base.HttpGet("https://api.tech26.de/api/v3/spaces-overview");
      JsonObject jsSpaces = JsonObject.Parse(sResponseText);
      // A reply without the spaces array yields just the main account.
      JsonArray jaSpace = jsSpaces["overview.spaces"] as JsonArray ?? new JsonArray();
      foreach (JsonObject jsSpace in jaSpace)
      {
        N26Account oSubAccount = this._CreateSpaceAccount(jsSpace, sAccountHolder);
        if (oSubAccount != null)
        {
          // A space whose account ID is already in the dictionary is skipped. This keeps
          // Dictionary.Add from throwing and stops an account from being listed twice.
          if (!m_vN26Accounts.ContainsKey(oSubAccount.AccountID))
          {
            m_vN26Accounts.Add(oSubAccount.AccountID, oSubAccount);
            vAcctList.Add(this._CreateAccount(oSubAccount, sMainBankCode));
          }
        }
      }

      vAccts = vAcctList.ToArray();

      return ScraperResult.Success;
    }

    /// <summary>
    /// Reports the balance cached at login, dated today, without querying the server. An account
    /// that is not in the dictionary gives NotSupported.
    /// </summary>
    public override ScraperResult OnDownloadBalances(out SepaBalance[] vaBalances, SepaAccount aAcct)
    {
      SepaBalance oBalance = this._GetSepaBalance(aAcct);
      if (oBalance != null)
      {
        vaBalances = new SepaBalance[1];
        vaBalances[0] = oBalance;

        return ScraperResult.Success;
      }
      else
      {
        vaBalances = null;
        return ScraperResult.NotSupported;
      }
    }

    /// <summary>
    /// Collects timeline entries newer than tFromDate by following paginationKey links until none
    /// is returned. The first feed reply nests the items and the key in a TIMELINE module, while
    /// later pages carry them at the top level.
    /// </summary>
    public override ScraperResult OnDownloadStatement(out SepaStatement aStmt, SepaAccount aAcct, DateTime tFromDate)
    {
      aStmt = new SepaStatement("Rpt");
      aStmt.Account = aAcct;
      SepaBalance oBalance = this._GetSepaBalance(aAcct);
      if (oBalance != null)
      {
        aStmt.Balances.Add(oBalance);
      }

      N26Account oN26Acct = this._FindN26Acct(aAcct);
      this.SetBearerAuthentication(m_sAccessToken);
      int nPageCounter = 0;
      string sUrl = "https://api.tech26.de/api/feed/accounts/" + oN26Acct.AccountID;
      while (!string.IsNullOrEmpty(sUrl))
      {
        string sResponseText = base.HttpGet(sUrl);
        JsonObject jsBalance = JsonObject.Parse(sResponseText);
        JsonArray jaModules;
        string sPaginationKey = null;
        if (nPageCounter == 0)
        {
          jaModules = jsBalance["modules"] as JsonArray ?? new JsonArray();
          foreach (JsonObject jsModule in jaModules)
          {
            if (jsModule != null)
            {
              string sModuleType = (string)jsModule["type"];
              if (string.Compare(sModuleType, "TIMELINE", true) == 0)
              {
                sPaginationKey = jsModule.GetIfNotEmpty("paginationKey");
                JsonArray jaTransactions = jsModule["items"] as JsonArray;
                bool bProcessedEntry = this._InsertSpaceTransactions(aStmt, jaTransactions, tFromDate);
                if (bProcessedEntry)
                {
                  sPaginationKey = jsModule.GetIfNotEmpty("paginationKey");
                }
              }
            }
          }
        } else
        {
          jaModules = jsBalance["items"] as JsonArray;
          // On later pages the next key is taken only if at least one entry was newer than
          // tFromDate, so paging stops once a whole page is older.
          bool bProcessedEntry = this._InsertSpaceTransactions(aStmt, jaModules, tFromDate);
          if (bProcessedEntry)
          {
            sPaginationKey = jsBalance.GetIfNotEmpty("paginationKey");
          }
        }

        // Clearing the URL ends the loop unless a pagination key was found.
        sUrl = null;

        nPageCounter++;
        if (!string.IsNullOrEmpty(sPaginationKey))
        {
          sUrl = "https://api.tech26.de/api/feed/accounts/" + oN26Acct.AccountID + "/timeline?paginationKey=" + sPaginationKey;
        }
      }
      return ScraperResult.Success;
    }

    /// <summary>
    /// Lists monthly statement PDFs for the main account only. Year, month and ID are mapped into
    /// the document fields that OnDownloadDocument reads.
    /// </summary>
    public override ScraperResult OnDownloadDocumentList(out JsonArray jsDocList, SepaAccount aAcct, DateTime tFromDate)
    {
      jsDocList = new JsonArray();
      N26Account oAcct = this._FindN26Acct(aAcct);
      // Downloading PDF documents only works on the main account.
      if (!oAcct.Main)
      {
        return ScraperResult.Success;
      }

      this.SetBearerAuthentication(m_sAccessToken);
      string sDoc = base.HttpGet("https://api.tech26.de/api/statements");
      JsonArray jaDocList = JsonArray.Parse(sDoc);
      DateTime tFirstThisMonth = DateTime.Today;
      // Statements visible from the first day of the current month onward are left out. For
      // example, one stamped on day 3 of this month is skipped, while one from the last day of the
      // previous month is listed.
      tFirstThisMonth = new DateTime(tFirstThisMonth.Year, tFirstThisMonth.Month, 1);
      foreach (JsonObject jsDocument in jaDocList)
      {
        DateTime tPDFDate = JsonDate.SetTime((double)jsDocument["visibleTS"]);
        if (tPDFDate < tFirstThisMonth)
        {
          JsonObject jsPDF = new JsonObject();
          jsPDF["FileTp"] = "SPDF";
          jsPDF["CreDt"] = JsonDate.ToDateString(tPDFDate);
          jsPDF["FileTtl"] = Txt.Get("ScraperSessionN26_FileTitle");
          jsPDF["ElctrncStmtYr"] = jsDocument["year"];
          jsPDF["ElctrncSeqNb"] = jsDocument["month"];
          jsPDF["ElctrncStmtId"] = jsDocument["id"];
          jsDocList.Add(jsPDF);
        }
      }

      return ScraperResult.Success;
    }

    /// <summary>
    /// Fetches the raw PDF bytes for a document produced by OnDownloadDocumentList, identified by
    /// its ElctrncStmtId.
    /// </summary>
    public override ScraperResult OnDownloadDocument(out byte[] vbPDF, SepaAccount aAcct, JsonObject jsDoc)
    {
      vbPDF = null;
      if (jsDoc == null)
      {
        throw new ArgumentNullException();
      }

      string sPDFId = (string)jsDoc["ElctrncStmtId"];
      if (string.IsNullOrEmpty(sPDFId))
      {
        throw new InvalidOperationException();
      }

      this.SetBearerAuthentication(m_sAccessToken);
      vbPDF = HttpGetRaw("https://api.tech26.de/api/statements/" + sPDFId);

      return ScraperResult.Success;
    }

    /// <summary>
    /// Drops the tokens and the cached accounts. The device ID stays the same for this instance.
    /// </summary>
    public override void OnLogout()
    {
      m_sAccessToken = null;
      m_sMfaToken = null;
      m_vN26Accounts = null;
    }

    /// <summary>
    /// Joins first and last name from the profile reply with a single space. The bearer header must
    /// already be set.
    /// </summary>
    private string _GetAccoutHolder()
    {
      string sAccountHolderInfo = base.HttpGet("https://api.tech26.de/api/me");
      JsonValue jsAcct = JsonObject.Parse(sAccountHolderInfo);
      string sFirstName = (string)jsAcct["firstName"];
      string sLastName = (string)jsAcct["lastName"];

      return sFirstName + " " + sLastName;
    }

    /// <summary>
    /// Currency is fixed to EUR for the main account. IBAN and BIC are copied only when both parse,
    /// so a record with neither falls back to the cleaned ID in _CreateAccount.
    /// </summary>
    private N26Account _ParseMainAccount(JsonObject jsAccount, string sAcctHolderName)
    {
      SepaIBAN oIBAN = new SepaIBAN((string)jsAccount["iban"]);
      SepaBIC oBIC = new SepaBIC((string)jsAccount["bic"]);

      N26Account oN26Acct = new N26Account();
      oN26Acct.Main = true;
      oN26Acct.Name = Txt.Get("ScraperSessionN26_AcctName");
      oN26Acct.AccountID = (string)jsAccount["id"];
      oN26Acct.Currency = "EUR";
      oN26Acct.AccountHolder = sAcctHolderName;
      oN26Acct.Balance = (double)jsAccount["availableBalance"];

      if (!oIBAN.IsNull && !oBIC.IsNull)
      {
        oN26Acct.IBAN = oIBAN.IBAN;
        oN26Acct.BIC = oBIC.BIC;
      }

      return oN26Acct;
    }

    /// <summary>
    /// Returns null when the account is not in the dictionary. Callers turn this into NotSupported
    /// or a statement without a balance.
    /// </summary>
    private SepaBalance _GetSepaBalance(SepaAccount aAccount)
    {
      SepaBalance oBalance = null;
      N26Account oN26Acct = this._FindN26Acct(aAccount);
      if (oN26Acct != null)
      {
        // The value is the available balance captured at login, hence ClosingAvailable dated
        // today.
        oBalance = new SepaBalance((decimal)oN26Acct.Balance, oN26Acct.Currency, DateTime.Today, SepaBalanceType.ClosingAvailable);
      }

      return oBalance;
    }

    /// <summary>
    /// Matches by IBAN when the caller's account has one. Otherwise, or if the IBAN differs, it
    /// compares OtherId with the cleaned account ID, which is what _CreateAccount stores for
    /// accounts without an IBAN. The first match wins, and null means none matched.
    /// </summary>
    private N26Account _FindN26Acct(SepaAccount aAccount)
    {
      N26Account oN26Acct = null;
      foreach (N26Account oAcct in m_vN26Accounts.Values)
      {
        SepaIBAN oIBAN = new SepaIBAN(oAcct.IBAN);
        if (!aAccount.IBAN.IsNull)
        {
          if (aAccount.IBAN.Equals(oIBAN))
          {
            oN26Acct = oAcct;
            break;
          }

        }
        if (aAccount.OtherId == oAcct.CleanedAccountID)
        {
          oN26Acct = oAcct;
          break;
        }
      }

      return oN26Acct;
    }

    /// <summary>
    /// Turns a record into the SepaAccount shown to the caller. With a valid IBAN and BIC the
    /// account is identified by IBAN, and German IBANs also get a bank code and account number.
    /// Otherwise it is identified by the cleaned ID plus the main account's bank code.
    /// </summary>
    private SepaAccount _CreateAccount(N26Account aAccount, string sMainBankCode)
    {
      SepaAccount aSepaAccount = new SepaAccount();
      SepaIBAN oIBAN = new SepaIBAN(aAccount.IBAN);
      SepaBIC oBIC = new SepaBIC(aAccount.BIC);
      aSepaAccount.Currency = aAccount.Currency;
      aSepaAccount.Owner.Name = aAccount.AccountHolder;
      aSepaAccount.Name = aAccount.Name;

      if (!oIBAN.IsNull && !oBIC.IsNull)
      {
        aSepaAccount.TypeCode = "CACC";
        aSepaAccount.IBAN = oIBAN;
        aSepaAccount.Servicer.BIC = oBIC;
        if (oIBAN.CountryCode == "DE")
        {
          aSepaAccount.Servicer.ClearingSystemCode = "DEBLZ";
          aSepaAccount.Servicer.ClearingSystemMemberIdentification = SepaGermanIBAN.GetBankCode(oIBAN.IBAN);
          // OtherId here is the account number taken from the IBAN, not the cleaned ID.
          aSepaAccount.OtherId = SepaGermanIBAN.GetAcctNo(oIBAN.IBAN);
        }


      }
      else
      {
        aSepaAccount.OtherId = aAccount.CleanedAccountID;
        aSepaAccount.Servicer.ClearingSystemCode = "DEBLZ";
        aSepaAccount.Servicer.ClearingSystemMemberIdentification = sMainBankCode;
      }

      return aSepaAccount;
    }

    /// <summary>
    /// Returns null for a space without accountId. Only the first external ID of type IBAN is
    /// examined, and its IBAN and BIC are kept only if both parse.
    /// </summary>
    private N26Account _CreateSpaceAccount(JsonObject jsSpace, string sAcctHolderName)
    {
      N26Account oN26Account = new N26Account();
      oN26Account.AccountID = (string)jsSpace["accountId"];
      oN26Account.Name = (string)jsSpace["name"];
      oN26Account.AccountHolder = sAcctHolderName;

      if (string.IsNullOrEmpty(oN26Account.AccountID)) return null;

      JsonArray jaIDList = jsSpace["externalIds"] as JsonArray ?? new JsonArray();
      foreach (JsonObject jsID in jaIDList)
      {
        string sIDType = (string)jsID["type"];
        if (string.Compare("IBAN", sIDType, true) == 0)
        {
          string sIBAN = (string)jsID["value"];
          string sBIC = (string)jsID["bic"];
          SepaIBAN oIBAN = new SepaIBAN(sIBAN);
          SepaBIC oBIC = new SepaBIC(sBIC);
          if (!oIBAN.IsNull && !oBIC.IsNull)
          {
            oN26Account.IBAN = oIBAN.IBAN;
            oN26Account.BIC = oBIC.BIC;
          }
          break;
        }
        
      }

      // Currency and available balance come from the space's balance object.
      string sCurrency = (string)jsSpace["balance.currency"];
      double dAvailableBalance = (double)jsSpace["balance.availableBalance"];
      oN26Account.Currency = sCurrency;
      oN26Account.Balance = dAvailableBalance;

      return oN26Account;
    }

    /// <summary>
    /// Inserts parsed entries whose booking date is strictly after nFromDate and reports whether
    /// any was inserted. OnDownloadStatement uses this to decide whether to fetch another page. An
    /// entry booked exactly at nFromDate passes _ParseSpaceEntry but is not inserted here.
    /// </summary>
    private bool _InsertSpaceTransactions(SepaStatement aStmt, JsonArray jsTransactions, DateTime nFromDate)
    {
      bool bProcessedTransactions = false;
      foreach (JsonObject jsEntry in jsTransactions)
      {
        SepaStatementEntry aEntry = this._ParseSpaceEntry(jsEntry, nFromDate);

        if (aEntry != null)
        {
          if (aEntry.BookingDate > nFromDate)
          {
            bProcessedTransactions = true;
            aStmt.Entries.InsertEntry(aEntry, true);
          }
        }
      }

      return bProcessedTransactions;
    }

    /// <summary>
    /// Builds one booked statement entry from a feed item. It returns null for items that are not
    /// TRANSACTION and for those booked before nFromDate. Each kept item costs one more request for
    /// its detail containers, whose values fill remittance, mandate, creditor ID and counterparty
    /// data.
    /// </summary>
    private SepaStatementEntry _ParseSpaceEntry(JsonObject jsTransaction, DateTime nFromDate)
    {
      SepaTransactionDetails aDtls = new SepaTransactionDetails();
      SepaStatementEntry aEntry = SepaStatementEntry.CreateEntry(aDtls);
      DateTime nBookingDate = DateTime.MinValue;
      string sTransactionID = null;      
      string sExternalID = null;
      string sAcctID = null;

      string sType = (string)jsTransaction["type"];
      if (string.Compare("TRANSACTION", sType, true) != 0)
      {
        return null;
      }

      sTransactionID = (string)jsTransaction["id"];
      // The transaction has a second external ID that we need to query more information.
      sExternalID = (string)jsTransaction["externalId"];
      sAcctID = (string)jsTransaction["accountId"];

      // In N26 timestamp means booking date, there is no value date unfortunately.
      nBookingDate = JsonDate.SetTime((double)jsTransaction["timestamp"]);
      // Checking the date before the detail request avoids an HTTP call for entries that would be
      // dropped anyway.
      if (nFromDate > nBookingDate) { return null; }

      IDictionary<string, string> rAdditionalDetails = null;
      string sDetailsUrl = "https://api.tech26.de/api/feed/accounts/" + sAcctID + "/transactions?externalId=" + sExternalID;
      string sDetailsText = base.HttpGet(sDetailsUrl);
      if (!string.IsNullOrEmpty(sDetailsText))
      {
        JsonObject jsDetails = JsonObject.Parse(sDetailsText);
        rAdditionalDetails = this._ParseAdditionalDetails(jsDetails);
      }

      // Example: "1a-2b" becomes "1a2b". Unlike CleanID, the letter case is kept.
      sTransactionID = sTransactionID.Replace("-", "");
      aDtls.TransactionIdentification = sTransactionID;

      var vInfLines = new List<string>();

      #region Definitions

      // Returns null when the detail request gave nothing or the key is absent.
      string __GetAddDtls(string sKey)
      {
        if (rAdditionalDetails == null)
        { return null; }

        string sVal;
        rAdditionalDetails.TryGetValue(sKey, out sVal);
        return sVal;
      }

      // Adds a remittance line after passing it through ScraperUtil.Trim with a limit of 140.
      // Empty results are skipped, and so are lines already present regardless of case, so a title
      // that repeats the reference appears once.
      void __AddInf(string sDetail)
      {
        var vLine = ScraperUtil.Trim(sDetail, 140);
        if (string.IsNullOrEmpty(vLine))
        {
          return;
        }
        foreach (var inf in vInfLines)
        {
          if (inf.Equals(vLine, StringComparison.InvariantCultureIgnoreCase))
          {
            return;
          }
        }

        vInfLines.Add(vLine);
      }

      #endregion

      // If successful, fill the SepaStatementEntry.
      // The date in N26 is usually the booking date.
      aEntry.BookingDate = nBookingDate;
      // The feed has only one timestamp, so the value date equals the booking date.
      aEntry.ValueDate = nBookingDate;
      aEntry.StatusCode = SepaStatementEntryStatus.Booked;
      double dAmount = (double)jsTransaction["amount"];
      string sCurrency = (string)jsTransaction["currency"];
      aEntry.Amount.SetValue((decimal)dAmount);
      aEntry.Amount.Currency = sCurrency;

      // Keys like this are built by _ParseAdditionalDetails from the container ID, a dot and the
      // item ID.
      aEntry.AdditionalEntryInformation = __GetAddDtls("details_container.transaction_type_component");

      // Parse the remittance information.
      __AddInf(__GetAddDtls("details_container.reference_text_component"));

      aDtls.MandateIdentification = __GetAddDtls("additional_info_container.mandate_id_component");
      aDtls.Creditor.CreditorSchemeIdentification = __GetAddDtls("additional_info_container.creditor_id_component");

      var vVendorIBAN = SepaIBAN.TryCapture(__GetAddDtls("additional_info_container.iban_component"));
      var vVendorBIC = SepaBIC.TryCapture(__GetAddDtls("additional_info_container.bic_component"));
      var vVendorName = __GetAddDtls("details_container.official_merchant_name_component");

      // For a debit the counterparty received the money, so vendor data fills the creditor side.
      // For a credit it fills the debtor side.
      if (aEntry.Amount.IsDebit)
      {
        aDtls.CreditorAccount.IBAN = vVendorIBAN;
        aDtls.CreditorAgent.BIC = vVendorBIC;
        aDtls.Creditor.Name = vVendorName;
      }
      else
      {
        aDtls.DebtorAccount.IBAN = vVendorIBAN;
        aDtls.DebtorAgent.BIC = vVendorBIC;
        aDtls.Debtor.Name = vVendorName;
      }

      // Title and subtitle lines are added after the reference text, so the reference stays first
      // among the remittance lines.
      __AddInf((string)jsTransaction["title"]);
      __AddInf((string)jsTransaction["subtitle.template"]);
      var vSubTitleArray = jsTransaction["tintedSubtitle.elements"] as JsonArray;
      if (vSubTitleArray != null)
      {
        foreach (var iSub in vSubTitleArray)
        {
          if (iSub != null)
          {
            __AddInf((string)iSub["value"]);
          }
        }
      }

      // RemittanceInformationLines stays unset when no line was collected.
      if (vInfLines.Count > 0)
      {
        aDtls.RemittanceInformationLines = vInfLines.ToArray();
      }

      // Foreign Currency?
      var joSecondary = jsTransaction["secondaryAmount"] as JsonObject;
      if (joSecondary != null)
      {
        var vSecondCurrency = (string)joSecondary["money.currency.code"];
        if (!string.IsNullOrEmpty(vSecondCurrency))
        {
          // Example: unscaled 12345 with 2 decimals gives 123.45. The instructed amount is stored
          // without its sign.
          int nUnscaledAmount = (int)joSecondary["money.unscaledAmount"];
          int nDecimals = (int)joSecondary["money.currency.decimals"];
          decimal dSecondAmount = this._ConvertToDecimal(nUnscaledAmount, nDecimals);
          aDtls.InstructedAmount.Amount = Math.Abs(dSecondAmount);
          aDtls.InstructedAmount.Currency = vSecondCurrency;
        }
      }

      return aEntry;
    }

    /// <summary>
    /// Flattens the detail reply into keys made of the container ID, a dot and the item ID, e.g.
    /// "details_container.reference_text_component". Null input or a missing containers array gives
    /// an empty dictionary. Items without an ID are skipped, and a repeated key makes
    /// Dictionary.Add throw.
    /// </summary>
    private IDictionary<string, string> _ParseAdditionalDetails(JsonObject jsResponse)
    {
      var vParams = new Dictionary<string, string>();
      if (jsResponse == null)
      {
        return vParams;
      }

      JsonArray jsContainers = jsResponse["containers"] as JsonArray;
      if (jsContainers == null)
      {
        return vParams;
      }

      foreach (JsonObject jsCont in jsContainers)
      {
        string sId = jsCont.GetIfNotEmpty("id");
        JsonArray jsBody = jsCont["body"] as JsonArray;

        if (!string.IsNullOrEmpty(sId) && jsBody != null)
        {
          foreach (JsonObject jsItem in jsBody)
          {
            string sBodyId = jsItem.GetIfNotEmpty("id");
            string sValue = jsItem.GetIfNotEmpty("value");

            if (!string.IsNullOrEmpty(sBodyId))
            {
              vParams.Add(sId + "." + sBodyId, sValue);
            }
          }
        }
      }

      return vParams;
    }

    private decimal _ConvertToDecimal(int nUnscaledValue, int nPrecision)
    {
      // Math.Pow returns a double, which is cast to decimal before dividing. Example: -500 with
      // precision 2 gives -5.
      return (decimal)nUnscaledValue / (decimal)Math.Pow(10, nPrecision);
    }

    /// <summary>
    /// Joins the userMessage title and detail with CRLF. It returns null when userMessage is
    /// missing, so callers fall back to error_description. A missing title leaves just the line
    /// break and the detail.
    /// </summary>
    private string _GetErrorUserMessage(JsonObject jsResponse)
    {
      JsonObject jsUserMessage = jsResponse["userMessage"] as JsonObject;
      string sUserMessage = null;
      if (jsUserMessage != null)
      {
        sUserMessage
          = (string)jsUserMessage["title"];
        sUserMessage
          += "\r\n" + (string)jsUserMessage["detail"];
      }

      return sUserMessage;
    }

    /// <summary>
    /// A new GUID per session instance. OnSave does not store it, so a reloaded session gets a
    /// different one.
    /// </summary>
    private string m_sDeviceID = System.Guid.NewGuid().ToString();
    private string m_sAccessToken;
    /// <summary>
    /// Set by the password grant and cleared on success, on logout, and on any failure other than a
    /// pending or wrong-code reply. A non-empty value sends OnLogin to its second phase.
    /// </summary>
    private string m_sMfaToken;
    private string m_sHostUrl;
    private string m_sUserId;
    /// <summary>
    /// Challenge result from the second OnLogin phase. OnContinueLogin reads its ChallengeType to
    /// decide whether a typed code is required.
    /// </summary>
    private ScraperResult m_aChallengeTan;
    private string m_sChallengeType;
    /// <summary>
    /// Query key for the verification method, and the credential key the user's answer comes back
    /// under.
    /// </summary>
    private const string TANPROCCODE = "VerificationMethod";
    /// <summary>
    /// When the server echoes this type, the grant_type in OnContinueLogin becomes "mfa_oob".
    /// </summary>
    private const string TANPROCCODE_APP = "oob";
    private const string TANPROCCODE_SMS = "otp";
    private const string DEVICEHEADERNAME = "device-token";
    /// <summary>
    /// Keyed by account ID and null after logout, so the download methods need a login or a
    /// restoring OnLoad first.
    /// </summary>
    private IDictionary<string, N26Account> m_vN26Accounts;
  }
}
