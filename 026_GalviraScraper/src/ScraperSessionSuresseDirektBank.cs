using System;
using System.Collections.Generic;
using Galvira.Json;
using Galvira.Interweb;
using Galvira.Csv;
using Galvira.Sepa;
using Galvira.Swift;

namespace Galvira.Scraper
{
  /// <summary>
  /// Scraper session that talks to the Suresse Direkt Bank API.
  /// </summary>
  internal class ScraperSessionSuresseDirektBank : ScraperSession
  {
    private const string URL_WEBAPI = "https://secure.suressedirektbank.de/xclde/webapi/";

    private string m_sPrincipalIdentification;
    private Dictionary<string, ScraperAccount> m_vAccounts;


    /// <summary>
    /// Constructor.
    /// </summary>
    public ScraperSessionSuresseDirektBank()
    {
      this.TraceOptions = (HttpClientTraceOptions.Headers | HttpClientTraceOptions.Headers | HttpClientTraceOptions.ResponseBody);
    }

    /// <summary>
    /// Logs in to the server and returns the list of accounts, if any.
    /// Application code should NOT call this method. Call AddSession instead.
    /// </summary>
    /// <param name="vAccts">Returns the list of available accounts.</param>
    /// <param name="jsCredential">Credential Json object as returned by ScraperStore.LoadCredential.</param>
    /// <returns>
    /// A result code. If the code is not Success, the vAccts object is undefined.
    /// Possible return codes: Success, NotSupported, MissingParameter, LoginFailure, WrongCredentials, RetryLimitExceeded, ConnectionFailure, ScraperFailure, Failure
    /// </returns>
    public override ScraperResult OnLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
    {
      // The outputs and cached state are reset first, so a failed or thrown login never leaves
      // data from an earlier session behind.
      vAccts = null;
      m_sPrincipalIdentification = null;
      m_vAccounts = null;

      string sUserId = (string)jsCredential[CREDENTIAL_USERID];
      string sPassword = (string)jsCredential[CREDENTIAL_PASSWORD];
      if (String.IsNullOrEmpty(sUserId) || String.IsNullOrEmpty(sPassword))
      {
        return (new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get("ScraperSessionSuresseDirektBank_ErrorMissingCredentials"), null));
      }

      JsonObject jsSecurityContext = new JsonObject();
      jsSecurityContext["authenticationType"] = "PWD";
      jsSecurityContext["businessChannel"] = "B2C";
      jsSecurityContext["communicationMode"] = "URL";
      jsSecurityContext["company"] = 7;
      jsSecurityContext["deviceType"] = "DSK";
      jsSecurityContext["project"] = "SOPRABANKING";

      JsonObject jsUser = new JsonObject();
      jsUser["loginName"] = sUserId;

      JsonObject jsParam = new JsonObject();
      jsParam["language"] = "de";
      jsParam["securityContext"] = jsSecurityContext;
      jsParam["user"] = jsUser;

      JsonValue jsRspLogin = HttpPostJson(URL_WEBAPI + "login/1/usersession", jsParam);

      // Check the login
      JsonObject jsUserSessionImpl = (JsonObject)(((JsonObject)jsRspLogin)["UserSessionImpl"]);
      // The first step only opens the user session for the login name. A failure here is reported
      // as a login failure, while a rejected password is reported at the second step as wrong
      // credentials.
      _CheckError(jsUserSessionImpl, ScraperResultCode.LoginFailure);

      JsonObject jsData = new JsonObject();
      jsData["code"] = sPassword;

      JsonObject jsParam2 = new JsonObject();
      jsParam2["dataMap"] = jsData;

      // Response bodies are left out of the trace while the password is posted, and full tracing
      // is restored right after, so later calls log bodies again.
      this.TraceOptions = HttpClientTraceOptions.Headers | HttpClientTraceOptions.Headers;
      JsonObject jsRsp2 = (JsonObject)HttpPostJson(URL_WEBAPI + "login/1/usersession/authenticate", jsParam2);
      this.TraceOptions = (HttpClientTraceOptions.Headers | HttpClientTraceOptions.Headers | HttpClientTraceOptions.ResponseBody);

      jsUserSessionImpl = (JsonObject)jsRsp2["UserSessionImpl"];
      _CheckError(jsUserSessionImpl, ScraperResultCode.WrongCredentials);

      string sPrincipalIdentification = jsUserSessionImpl.GetIfNotEmpty("user.userId");
      if (String.IsNullOrEmpty(sPrincipalIdentification))
      {
        return (new ScraperResult(ScraperResultCode.LoginFailure, null, (string)jsRsp2));
      }
      // The user id is kept because the account list request below needs it as
      // principalIdentification.
      m_sPrincipalIdentification = sPrincipalIdentification;

      _BuildAccountList(); // Find account list

      // If the response has no goalList array, m_vAccounts stays null and vAccts stays null even
      // though Success is returned; later lookups then throw InvalidOperationException.
      if (m_vAccounts != null)
      {
        List<SepaAccount> vSepaAccounts = new List<SepaAccount>();
        foreach (ScraperAccount vAccount in m_vAccounts.Values)
        {
          vSepaAccounts.Add(vAccount.Account);
        }
        vAccts = vSepaAccounts.ToArray();
      }

      return (ScraperResult.Success);
    }

    /// <summary>
    /// Call this to continue the login process if MFA (Multi-Factor Authentication) is required.
    /// Application code should NOT call this method. Call AddSession instead.
    /// </summary>
    /// <param name="vAccts">Returns the list of available accounts.</param>
    /// <param name="jsCredential">Optional credential Json object. Defaults to null.</param>
    /// <returns>
    /// A result code. If the code is not Success, the vAccts object is undefined.
    /// Possible return codes: Success, MissingParameter, WrongCredentials, RetryLimitExceeded, ConnectionFailure, ScraperFailure, Failure
    /// </returns>
    public override ScraperResult OnContinueLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
    {
      vAccts = null;
      m_sPrincipalIdentification = null;
      m_vAccounts = null;

      return (ScraperResult.NotSupported);
    }

    /// <summary>
    /// Logs out from the back-end server.
    /// Application code should NOT call this method. Call RemoveSession instead.
    /// </summary>
    public override void OnLogout()
    {
      HttpPostJson(URL_WEBAPI + "login/1/usersession/close", null);

      m_sPrincipalIdentification = null;
      m_vAccounts = null;
    }

    /// <summary>
    /// Gets the account balances.
    /// </summary>
    /// <param name="vaBalances">Returns the list of balances.</param>
    /// <param name="aAcct">The account to download balances for.</param>
    /// <returns>
    /// A result code. If the code is not Success, the vaBalances object is undefined.
    /// Possible return codes: Success, NotSupported, RetryLimitExceeded, ConnectionFailure, ScraperFailure, Failure
    /// </returns>
    public override ScraperResult OnDownloadBalances(out SepaBalance[] vaBalances, SepaAccount aAcct)
    {
      vaBalances = null;

      ScraperAccount vAccount = _FindAccount(aAcct);
      if (vAccount == null)
      {
        return (ScraperResult.NotSupported);
      }

      // The balance comes from the account data cached at login; no request is made here.
      vaBalances = new SepaBalance[1];
      vaBalances[0] = vAccount.CurrentBalance;

      return (ScraperResult.Success);
    }

    /// <summary>
    /// Downloads a specified account statement.
    /// </summary>
    /// <param name="aStmt">Returns the downloaded statement.</param>
    /// <param name="aAcct">The account whose statements to download.</param>
    /// <param name="tFromDate">The last date to download from.</param>
    /// <returns>
    /// A result code. If the code is not Success, the aStmt object is undefined.
    /// Possible return codes: Success, NotSupported, RetryLimitExceeded, ConnectionFailure, ScraperFailure, Failure
    /// </returns>
    public override ScraperResult OnDownloadStatement(out SepaStatement aStmt, SepaAccount aAcct, DateTime tFromDate)
    {
      aStmt = null;

      ScraperAccount vAccount = _FindAccount(aAcct);
      if (vAccount == null)
      {
        return (ScraperResult.NotSupported);
      }

      aStmt = new SepaStatement("Rpt");
      aStmt.Account = aAcct;
      // The statement always carries the balance captured at login, not one fetched again for this
      // call.
      aStmt.Balances.Add(vAccount.CurrentBalance);

      // Movements are requested in pages of up to 100, starting at index 0, until a page comes back
      // short. tFromDate is not passed to the server; older movements are skipped here instead.
      int nStart = 0;
      while (true)
      {
        UrlQueryParams vParams = new UrlQueryParams();
        vParams.Add("accountNumber", vAccount.AccountNumber);
        vParams.Add("start", nStart.ToString(System.Globalization.CultureInfo.InvariantCulture));
        vParams.Add("maxResults", "100");

        JsonValue jsRsp = HttpGetJson(URL_WEBAPI + "b2crestapi/1/accountingmovements", vParams);
        JsonObject jsOrders = (JsonObject)((JsonObject)jsRsp)["AccountingMovementOrder"];
        _CheckError(jsOrders, ScraperResultCode.Failure);

        int nCount = 0;
        foreach (JsonValue jsTransaction in (JsonArray)jsOrders["goalList"])
        {
          nCount++;
          SepaStatementEntry oEntry = _ConvertTransaction((JsonObject)jsTransaction);
          if ((oEntry != null) && (oEntry.BookingDate >= tFromDate.Date))
          {
            aStmt.Entries.Add(oEntry);
          }
        }

        if (nCount < 100)
        {
          break;
        }
        nStart += nCount;
      }

      return (ScraperResult.Success);
    }

    class ScraperAccount
    {
      public string AccountNumber;
      public SepaAccount Account;
      public SepaBalance CurrentBalance;
    }

    /// <summary>
    /// Finds an account by its SepaAccount.
    /// </summary>
    /// <param name="aSepaAccount">The account to find.</param>
    private ScraperAccount _FindAccount(SepaAccount aSepaAccount)
    {
      if (aSepaAccount == null)
      {
        throw (new ArgumentNullException(nameof(aSepaAccount)));
      }

      string sIBAN = aSepaAccount.IBAN.IBAN;
      if (String.IsNullOrEmpty(sIBAN))
      {
        throw (new ArgumentException("IBAN"));
      }

      if (m_vAccounts == null)
      {
        // The account map exists only after a successful OnLogin, and OnLogout or a new login
        // clears it.
        throw (new InvalidOperationException()); // Must call OnLogin first
      }

      foreach (ScraperAccount vAccount in m_vAccounts.Values)
      {
        // Accounts are matched by comparing the stored account number with the IBAN text exactly,
        // so a different case or spacing in either value finds no account.
        if (vAccount.AccountNumber == sIBAN)
        {
          return (vAccount);
        }
      }

      return (null);
    }

    /// <summary>
    /// Gets the list of accounts.
    /// </summary>
    private void _BuildAccountList()
    {
      // Cleared first so that an exception from the request or from _CheckError leaves no partial
      // list.
      m_vAccounts = null;

      UrlQueryParams vParams = new UrlQueryParams();
      vParams.Add("principalIdentification", m_sPrincipalIdentification);
      vParams.Add("retrieveAvailableAccountBalance", "true");
      vParams.Add("retrieveNewAccountStatementExistence", "true");
      vParams.Add("retrieveInterestRateSwitch", "true");
      vParams.Add("filterCancelledAccount", "true");
      vParams.Add("filterReadonlyLink", "false");

      JsonValue jsRsp = HttpGetJson(URL_WEBAPI + "b2crestapi/1/principaltocashaccountlinks", vParams);
      JsonObject jsLinks = (JsonObject)((JsonObject)jsRsp)["PrincipalToCashAccountLinkOrder"];
      _CheckError(jsLinks, ScraperResultCode.LoginFailure);

      if (jsLinks["goalList"] is JsonArray jsAccounts)
      {
        m_vAccounts = new Dictionary<string, ScraperAccount>();
        foreach (JsonValue jsAccount in jsAccounts)
        {
          ScraperAccount oAccount = _ConvertAccount((JsonObject)jsAccount);
          if (oAccount != null)
          {
            // Dictionary.Add throws on a duplicate key, so two links carrying the same account
            // number abort the whole account list and the login.
            m_vAccounts.Add(oAccount.AccountNumber, oAccount);
          }
        }
      }
    }

    /// <summary>
    /// Converts account information from the server format into SepaAccount format.
    /// </summary>
    /// <param name="jsAccount">The account object from the server.</param>
    private static ScraperAccount _ConvertAccount(JsonObject jsAccount)
    {
      string sAccountNumber = jsAccount.GetIfNotEmpty("accountNumber");
      // Records whose account number is not a valid IBAN are dropped here, so they never appear in
      // the account list or in later lookups.
      if (!SepaIBAN.IsValid(sAccountNumber))
      {
        return (null);
      }
      SepaAccount vAccount = new SepaAccount();
      {
        vAccount.AccountType = SepaAccountType.Current;
        vAccount.IBAN = new SepaIBAN(sAccountNumber);
        vAccount.Currency = jsAccount.GetIfNotEmpty("valuationCurrency");
        vAccount.Name = jsAccount.GetIfNotEmpty("bankProductWording");
        vAccount.Owner.Name = jsAccount.GetIfNotEmpty("cashAccountClientWording");
      }

      decimal dAvailableBalance = jsAccount.GetIfNotNaN("availableBalance", 0.0M);
      decimal dCurrentBalance = jsAccount.GetIfNotNaN("currentBalance", 0.0M);
      // This runs Parse on the balance date even when the field is missing; what Parse does with a
      // null input decides whether one bad record fails the whole list.
      DateTime tCurrentBalanceDate = SwiftDate.Parse(jsAccount.GetIfNotEmpty("currentBalanceDate")).ToDateTime();

      SepaBalance vCurrentBalance = new SepaBalance(dCurrentBalance, vAccount.Currency, tCurrentBalanceDate, SepaBalanceType.PreviouslyClosedBooked);

      // The credit line is derived as available minus current balance; for example, available
      // 1500.00 and current 500.00 give a credit line of 1000.00. If the server omits a figure it
      // counts as 0, so a missing available balance yields a negative credit line.
      decimal dCreditLineAmount = dAvailableBalance - dCurrentBalance;
      vCurrentBalance.CreditLineAmount.Amount = dCreditLineAmount;
      vCurrentBalance.CreditLineAmount.Currency = vAccount.Currency;

      ScraperAccount vScraperAccount = new ScraperAccount();
      {
        vScraperAccount.AccountNumber = sAccountNumber;
        vScraperAccount.Account = vAccount;
        vScraperAccount.CurrentBalance = vCurrentBalance;
      }
      return (vScraperAccount);
    }

    /// <summary>
    /// Converts a transaction record from the server format into SepaStatementEntry format.
    /// </summary>
    /// <param name="jsTransaction">The transaction object from the server.</param>
    private static SepaStatementEntry _ConvertTransaction(JsonObject jsTransaction)
    {
      // Dates arrive as strings and are parsed with SwiftDate; the same helper serves both the
      // accounting date and the value date.
      DateTime __GetDate(string sFieldName)
      {
        return (SwiftDate.Parse(jsTransaction.GetIfNotEmpty(sFieldName)).ToDateTime());
      }

      // Amount

      SepaTransactionDetails oDetails = new SepaTransactionDetails();
      SepaStatementEntry oEntry = SepaStatementEntry.CreateEntry(oDetails);
      decimal dAmount = jsTransaction.GetIfNotNaN("movementAmount", 0.0M);
      string sAmountCurrency = jsTransaction.GetIfNotEmpty("movementCurrency");
      string sCreditDebit = jsTransaction.GetIfNotEmpty("movementSign");

      // The sign lives in movementSign, not in the amount, so the amount is stored as a magnitude.
      // Every sign other than "C", including a missing one, is booked as a debit.
      dAmount = Math.Abs(dAmount);

      SepaCreditDebitIndicator nCreditDebit = (sCreditDebit == "C" ? SepaCreditDebitIndicator.Credit : SepaCreditDebitIndicator.Debit);
      oEntry.Amount.Amount = oDetails.Amount.Amount = dAmount;
      oEntry.Amount.Currency = oDetails.Amount.Currency = sAmountCurrency;
      oEntry.Amount.CreditDebitIndicator = oDetails.Amount.CreditDebitIndicator = nCreditDebit;

      decimal dInstructedAmount = jsTransaction.GetIfNotNaN("originalAmount", 0.0M);
      string sInstructedCurrency = jsTransaction.GetIfNotEmpty("originalCurrency");
      // An instructed amount is recorded only when it differs from the booked one. Because the
      // booked amount is already made positive here, a negative originalAmount equal in size still
      // counts as different and is stored as its absolute value.
      if ((dInstructedAmount != dAmount) || (sInstructedCurrency != sAmountCurrency))
      {
        oDetails.InstructedAmount.Amount = Math.Abs(dInstructedAmount);
        oDetails.InstructedAmount.Currency = sInstructedCurrency;
      }

      // Dates
      DateTime tAccountingDate = __GetDate("accountingDate");
      DateTime tValueDate = __GetDate("valueDate");

      // Every movement is marked as booked, since only booked movements are fetched here.
      oEntry.StatusCode = SepaStatementEntryStatus.Booked;
      oEntry.BookingDate = tAccountingDate;
      oEntry.ValueDate = tValueDate;

      // Parties
      string sCounterpartyName = jsTransaction.GetIfNotEmpty("counterpartyName");
      SepaIBAN vCounterpartyIBAN = SepaIBAN.TryCapture(jsTransaction.GetIfNotEmpty("operationCounterparty"));
      // The counterparty is the debtor on a credit and the creditor on a debit, following the
      // indicator chosen above.
      if (nCreditDebit == SepaCreditDebitIndicator.Credit)
      {
        oDetails.Debtor.Name = sCounterpartyName;
        oDetails.DebtorAccount.IBAN = vCounterpartyIBAN;
      }
      else
      {
        oDetails.Creditor.Name = sCounterpartyName;
        oDetails.CreditorAccount.IBAN = vCounterpartyIBAN;
      }

      // Description
      string sCommunicationPart1 = jsTransaction.GetIfNotEmpty("communicationPart1")?.Trim();
      string sCommunicationPart2 = jsTransaction.GetIfNotEmpty("communicationPart2")?.Trim();
      // The two parts are joined with a line break and trimmed, so when one part is missing no
      // stray line break is left. When both are missing the result is an empty string, not null.
      string sCommunication = (sCommunicationPart1 + "\r\n" + sCommunicationPart2).Trim();
      oDetails.RemittanceInformation = sCommunication;

      string sReference = jsTransaction.GetIfNotEmpty("accountingReference");
      oDetails.TransactionIdentification = sReference;

      return (oEntry);
    }

    /// <summary>
    /// Checks the Json response for error feedback from the server.
    /// </summary>
    /// <param name="jsResponseObject">The object to check.</param>
    /// <param name="nResultCode">A result code to be used if the object indicates an error.</param>
    private static void _CheckError(JsonObject jsResponseObject, ScraperResultCode nResultCode)
    {
      // A missing response object is reported as a scraper failure regardless of nResultCode,
      // since it means the response did not have the expected shape.
      if (jsResponseObject == null)
      {
        throw (new ScraperException(new ScraperResult(ScraperResultCode.ScraperFailure, null, null)));
      }

      bool bIsError = jsResponseObject.GetBool("isError");
      if (bIsError)
      {
        // An error flag without a feedback list is reported as a scraper failure, with the raw
        // response attached for diagnosis.
        if (!(((JsonValue)jsResponseObject)["feedbackList.feedbacks"] is JsonArray jsFeedback))
        {
          throw (new ScraperException(new ScraperResult(ScraperResultCode.ScraperFailure, null, (string)jsResponseObject)));
        }

        List<string> vMessages = new List<string>();
        foreach (JsonObject jsFeedTemp in jsFeedback)
        {
          string sFeedbackType = jsFeedTemp.GetIfNotEmpty("feedbackType");
          string sMessage = jsFeedTemp.GetIfNotEmpty("message");
          vMessages.Add(sMessage);
        }

        // The server messages are joined one per line to form the user-facing text. Errors are
        // always thrown as ScraperException, never returned.
        throw (new ScraperException(new ScraperResult(nResultCode, Txt.NullTrim(String.Join(Environment.NewLine, vMessages)), (string)jsResponseObject)));
      }
    }
  }
}
