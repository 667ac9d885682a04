/*
 * Converts bank account statements in both directions between SWIFT MT940/MT942 objects and SEPA
 * (ISO 20022) statement objects. The public Convert overloads check the input and pick the message
 * kind. The private _Convert fills the account, sequence numbers, booked balances and entries,
 * using _ConvertBalance for each balance and one of the two _ConvertEntry overloads for each line
 * or entry. In the SWIFT-to-SEPA direction, _ConvertEntry routes payee/payer data to the creditor
 * or debtor side by the debit flag, and routes the ultimate names by the party that
 * _DetermineInstructingParty returns. One static SepaGermanIBAN instance is shared by every call
 * to derive IBANs from a bank code and account number.
 */
using System;
using System.Collections.Generic;
using Galvira.Sepa;

namespace Galvira.Swift
{
  //-----------------------------------------------------------------------------

  /// <summary>
  /// Convert between MT940 and SEPA (ISO 20022)
  /// </summary>
  public static class SwiftMX
  {
    //---------------------------------------------------------------------------

    /// <summary>
    /// Convert a MT940 into a SEPA SepaStatement
    /// </summary>
    public static SepaStatement Convert(SwiftStatement aSwiftStatement)
    {
      // A null MT940 yields null rather than an exception, so callers must check the result.
      if (aSwiftStatement == null)
      {
        return null;
      }

      // The closing balance supplies the account currency; a missing closing balance or an empty
      // currency makes the statement unconvertible.
      string sCurrencyCode = aSwiftStatement.ClosingBalance?.Currency;
      if (string.IsNullOrEmpty(sCurrencyCode))
      {
        throw new SwiftException(SwiftExceptionCode.CannotConvert);
      }

      // The opening balance must carry the same currency; a null opening balance also fails here,
      // because the null-conditional yields null, which never equals the non-empty code.
      if (aSwiftStatement.OpeningBalance?.Currency != sCurrencyCode)
      {
        throw new SwiftException(SwiftExceptionCode.CannotConvert);
      }

      // Tag "Stmt" is what the reverse Convert maps back to MT940 when no message type is
      // requested.
      SepaStatement aCAMT = new SepaStatement("Stmt");

      // _Convert adds the previously closed and closing booked balances first, so the available
      // balances appended below always follow them in Balances.
      _Convert(aSwiftStatement, SepaStatementEntryStatus.Booked, sCurrencyCode, aCAMT);

      if (aSwiftStatement.ClosingAvailableBalance != null)
      {
        var aClosingBal = new SepaBalance();
        aClosingBal.Type = SepaBalanceType.ClosingAvailable;
        _ConvertBalance(aSwiftStatement.ClosingAvailableBalance, aClosingBal);

        aCAMT.Balances.Add(aClosingBal);
      }

      // Each forward available balance becomes its own SEPA balance, in the order of the MT940
      // list.
      foreach (SwiftBalance aSwiftBalance in aSwiftStatement.ForwardAvailableBalances)
      {
        var aForwardBal = new SepaBalance();
        aForwardBal.Type = SepaBalanceType.ForwardAvailable;
        _ConvertBalance(aSwiftBalance, aForwardBal);

        aCAMT.Balances.Add(aForwardBal);
      }

      return aCAMT;
    }


    //---------------------------------------------------------------------------

    /// <summary>
    /// Convert a MT942 into a SEPA SepaStatement
    /// </summary>
    public static SepaStatement Convert(SwiftInterimTransRept aSwiftStatement)
    {
      // A null MT942 yields null, like the MT940 overload.
      if (aSwiftStatement == null)
      {
        return null;
      }

      // The currency comes from the account currency, else from the credit floor limit, else from
      // the debit floor limit; e.g. with no account currency and a credit floor limit in EUR, the
      // report is converted as EUR.
      string sCurrencyCode = aSwiftStatement.AccountCurrency;
      if (string.IsNullOrEmpty(sCurrencyCode))
      {
        var _ = aSwiftStatement.CreditFloorLimit;
        sCurrencyCode = aSwiftStatement.CreditFloorLimit.Currency;
      }
      if (string.IsNullOrEmpty(sCurrencyCode))
      {
        var _ = aSwiftStatement.DebitFloorLimit;
        sCurrencyCode = aSwiftStatement.DebitFloorLimit.Currency;
      }
      if (string.IsNullOrEmpty(sCurrencyCode))
      {
        throw new SwiftException(SwiftExceptionCode.CannotConvert);
      }

      // Tag "Rpt" is what the reverse Convert maps back to MT942 when no message type is
      // requested.
      SepaStatement aCAMT = new SepaStatement("Rpt");

      // Entries of a report are marked Pending rather than Booked, and no balances are added,
      // because _Convert adds them only for MT940 input.
      _Convert(aSwiftStatement, SepaStatementEntryStatus.Pending, sCurrencyCode, aCAMT);

      // The report's own timestamp becomes the creation time; the MT940 overload does not set it.
      aCAMT.CreationDateTime = aSwiftStatement.DateTime;

      return aCAMT;
    }


    //---------------------------------------------------------------------------

    /// <summary>
    /// Convert a SepaDocument into MT940s
    /// </summary>
    public static bool Convert(SepaDocument aSepaDocument, List<SwiftStatement> vSwiftStatements)
    {
      // When the message is null, nothing is added and false is returned; otherwise the result is
      // true even if no statement converted.
      var aMsg = (SepaBankToCustomerStatement)aSepaDocument.Message;
      if (aMsg == null)
      {
        return false;
      }

      // Each statement is converted with its type chosen from its tag. Results are appended to the
      // caller's list, which is not cleared first, and null results are skipped.
      foreach (SepaStatement aSepaStatement in aMsg.Statements)
      {
        var aMT940 = (SwiftStatement)Convert(aSepaStatement);
        if (aMT940 != null)
        {
          vSwiftStatements.Add(aMT940);
        }
      }

      return true;
    }

    //---------------------------------------------------------------------------

    public static Swift9xxBase Convert(SepaStatement aSepaStatement)
    {
      // Type 0 lets the statement's tag choose between MT940 and MT942.
      return Convert(aSepaStatement, 0);
    }
    
    //---------------------------------------------------------------------------

    /// <summary>
    /// Convert a SepaStatement into a MT940 or MT942
    /// </summary>
    public static Swift9xxBase Convert(SepaStatement aSepaStatement, int nMT)
    {
      // 0, 940 and 942 share one path; any other value skips the switch and ends in the
      // ArgumentException at the end.
      switch (nMT)
      {
        case 0:
        case 940:
        case 942:
          if (aSepaStatement == null)
          {
            return null;
          }

          // Only "Stmt" and "Rpt" are accepted, even when the type is given explicitly; an
          // explicit 940 or 942 then overrides what the tag would choose.
          string sTagName = aSepaStatement.TagName;
          if (sTagName != "Stmt" && sTagName != "Rpt")
          {
            throw new ArgumentException("Unsupported statement TagName " + sTagName);
          }

          if (nMT == 0)
          {
            if (sTagName == "Stmt")
            {
              nMT = 940;
            }
            else if (sTagName == "Rpt")
            {
              nMT = 942;
            }
          }

          // The account field text is built once from the SEPA account and passed to whichever
          // message is created.
          string sAccountField = new SwiftAcct(aSepaStatement.Account).ToString();

          Swift9xxBase aSwiftStatement;
          if (nMT == 942)
          {
            // MT942 takes the account currency directly and requires no balances.
            aSwiftStatement = new SwiftInterimTransRept(sAccountField, aSepaStatement.Account.Currency);
          }
          else
          {
            // MT940 needs an opening balance, which either opening booked or previously closed
            // booked can supply, plus a closing booked balance.
            if (!aSepaStatement.Balances.ContainsBalance(SepaBalanceType.OpeningBooked)
             && !aSepaStatement.Balances.ContainsBalance(SepaBalanceType.PreviouslyClosedBooked))
            {
              throw new SwiftException(SwiftExceptionCode.CannotConvert);
            }
            if (!aSepaStatement.Balances.ContainsBalance(SepaBalanceType.ClosingBooked))
            {
              // Required in MT940
              throw new SwiftException(SwiftExceptionCode.CannotConvert);
            }
            // The opening balance starts as null and is filled by the balance loop below.
            aSwiftStatement = new SwiftStatement(sAccountField, (SwiftBalance)null);
          }

          // The statement number is limited to five digits. A combined value such as 1200003,
          // which _Convert builds from statement 12 and sequence 3, is rejected here, and values
          // above 99999 never reach the int cast.
          if (aSepaStatement.ElectronicSequenceNumber > 99999)
          {
            throw new SwiftException(SwiftExceptionCode.CannotConvert);
          }

          aSwiftStatement.StatementNumber = (int)aSepaStatement.ElectronicSequenceNumber;

          // Each entry becomes one statement line; _ConvertEntry throws for entries it cannot
          // express, which aborts the whole conversion.
          foreach (SepaStatementEntry aEntry in aSepaStatement.Entries)
          {
            var aSwiftLine = new SwiftStatementLine();

            _ConvertEntry(aEntry, aSwiftLine);

            aSwiftStatement.AddStatementLine(aSwiftLine);
          }

          // Exactly one of the two type checks below matches, depending on which message was
          // created above.
          var aSwiftStatement942 = aSwiftStatement as SwiftInterimTransRept;
          if (aSwiftStatement942 != null)
          {
            // MT942
            aSwiftStatement942.DateTime = aSepaStatement.CreationDateTime;
          }

          var aSwiftStatement940 = aSwiftStatement as SwiftStatement;
          if (aSwiftStatement940 != null)
          {
            // MT940

            string sAdditionalInformation = aSepaStatement.AdditionalInformation;
            if (!string.IsNullOrEmpty(sAdditionalInformation))
            {
              // The text is wrapped at 65 characters per line and cut to six lines, and trailing
              // empty lines are dropped before the lines are joined with newlines.
              SwiftTextLines aInfoLines = new SwiftTextLines(sAdditionalInformation, 65, true, true);
              if (aInfoLines.Count > 6)
              {
                aInfoLines.SetLineCount(6);
              }
              aInfoLines.TrimTrailingEmptyLines();

              aSwiftStatement940.InfoToAccountOwner = aInfoLines.Join("\n");
            }

            // Balance types not listed in the switch are ignored; when several balances map to the
            // same opening or closing slot, the last one wins.
            foreach (SepaBalance aBalance in aSepaStatement.Balances)
            {
              var nLegalAmount = aBalance.Amount.Value;
              var sCurrency = aBalance.Amount.Currency;
              var aDate = new SwiftDate(aBalance.Date);

              var aSwiftBalance = new SwiftBalance(nLegalAmount, sCurrency, aDate);

              switch (aBalance.Type)
              {
                case SepaBalanceType.OpeningBooked:
                case SepaBalanceType.PreviouslyClosedBooked:
                  {
                    aSwiftStatement940.OpeningBalance = aSwiftBalance;
                  }
                  break;
                case SepaBalanceType.ClosingBooked:
                  {
                    aSwiftStatement940.ClosingBalance = aSwiftBalance;
                  }
                  break;
                case SepaBalanceType.ClosingAvailable:
                  {
                    aSwiftStatement940.ClosingAvailableBalance = aSwiftBalance;
                  }
                  break;
                case SepaBalanceType.ForwardAvailable:
                  {
                    // Forward available balances accumulate instead of overwriting each other.
                    aSwiftStatement940.ForwardAvailableBalances.Add(aSwiftBalance);
                  }
                  break;
              }
            }
          }

          return aSwiftStatement; // MT942 or MT940
      }
      throw new ArgumentException("Unsupported MT format " + nMT);
    }


    //---------------------------------------------------------------------------

    static void _Convert(Swift9xxBase aSwiftStatement, SepaStatementEntryStatus nSts, string sAcctCurrency, SepaStatement aCAMT)
    {
      // The account is built from the MT account field: IBAN and BIC are kept only when they
      // validate, and a suitable bank code and account number also fill the clearing and BBAN
      // identifiers.
      var aAccount = new SepaAccount();

      if (SepaIBAN.IsValid(aSwiftStatement.AccountIBAN))
      {
        aAccount.IBAN = new SepaIBAN(aSwiftStatement.AccountIBAN);
      }

      if (SepaBIC.IsValid(aSwiftStatement.AccountBIC))
      {
        aAccount.Servicer.BIC = new SepaBIC(aSwiftStatement.AccountBIC);
      }

      string sBankCode = aSwiftStatement.AccountBankCode;
      // Leading zeros are stripped so that the length check counts significant digits; e.g.
      // "00000012345" becomes "12345", which passes the limit of ten.
      string sAccountNumber = aSwiftStatement.AccountNumber?.TrimStart('0');

      // Only an eight-digit numeric bank code with a numeric account number of at most ten digits
      // takes this branch; any other combination, including a missing part, goes to the generic
      // identifiers in the else branch.
      if (!string.IsNullOrEmpty(sBankCode)
        && sBankCode.Length == 8
        && SwiftCharset.IsNumeric(sBankCode)
        && !string.IsNullOrEmpty(sAccountNumber)
        && sAccountNumber.Length <= 10
        && SwiftCharset.IsNumeric(sAccountNumber))
      {
        aAccount.Servicer.ClearingSystemMemberIdentification = sBankCode;
        aAccount.Servicer.ClearingSystemCode = "DEBLZ";

        // The account number is padded back to ten digits after the bank code; e.g. "12345678" and
        // "12345" give "123456780000012345".
        aAccount.OtherId = sBankCode + sAccountNumber.PadLeft(10, '0');
        aAccount.OtherSchemeNameCode = "BBAN";

        // An IBAN is derived only when none validated from the input; a negative rule ID or an
        // empty result leaves the IBAN unset.
        if (aAccount.IBAN.IsNull)
        {
          int nRuleID = g_aGermanIBAN.DetermineRuleID(sBankCode);
          if (nRuleID >= 0)
          {
            g_aGermanIBAN.DetermineIBAN(sBankCode, sAccountNumber, nRuleID, out var sIBAN, out var sBBAN);
            if (!string.IsNullOrEmpty(sIBAN))
            {
              aAccount.IBAN = new SepaIBAN(sIBAN);
            }
          }
        }
      }
      else
      {
        // Outside that pattern, the bank code and account number are stored as plain other
        // identifiers after passing through EnforceIdentification.
        aAccount.Servicer.OtherId = SepaUtil.EnforceIdentification(sBankCode);
        aAccount.OtherId = SepaUtil.EnforceIdentification(sAccountNumber);
      }

      aAccount.Currency = sAcctCurrency;

      aCAMT.Account = aAccount;

      int nStmtNum = aSwiftStatement.StatementNumber;
      int nSeqNum = aSwiftStatement.SequenceNumber;

      long nSeqNumberTeileFolge = 0;
      // Without a sequence number the statement number is used as is; otherwise the sequence takes
      // the last five digits, e.g. statement 12 and sequence 3 give 1200003. The long cast keeps
      // large statement numbers from overflowing int arithmetic.
      if (nSeqNum == 0)
      {
        nSeqNumberTeileFolge = nStmtNum;
      }
      else
      {
        nSeqNumberTeileFolge = (long)nStmtNum * 100000 + nSeqNum;
      }

      aCAMT.ElectronicSequenceNumber = nSeqNumberTeileFolge; // _NOT_ strictly a SWIFT sequenceNumber
      aCAMT.LegalSequenceNumber = nStmtNum; // Strictly, a SWIFT StatementNumber

      var a940 = aSwiftStatement as SwiftStatement;
      // Only MT940 input carries booked balances and owner information; MT942 input skips this
      // block.
      if (a940 is not null)
      {
        // MT940
        if (a940.OpeningBalance == null
          || a940.ClosingBalance == null)
        {
          throw new SwiftException(SwiftExceptionCode.CannotConvert);
        }

        aCAMT.AdditionalInformation = SepaUtil.Trim(a940.InfoToAccountOwner, 500);

        // The opening balance is stored as previously closed booked, a type the reverse conversion
        // also accepts as the MT940 opening balance.
        var aOpeningBal = new SepaBalance();
        aOpeningBal.Type = SepaBalanceType.PreviouslyClosedBooked;
        _ConvertBalance(a940.OpeningBalance, aOpeningBal);

        aCAMT.Balances.Add(aOpeningBal);

        var aClosingBal = new SepaBalance();
        aClosingBal.Type = SepaBalanceType.ClosingBooked;
        _ConvertBalance(a940.ClosingBalance, aClosingBal);

        aCAMT.Balances.Add(aClosingBal);
      }

      // Each statement line becomes an entry with exactly one transaction details record, which
      // keeps it convertible back, since the reverse _ConvertEntry rejects more than one.
      foreach (SwiftStatementLine aSwiftLine in aSwiftStatement)
      {
        var aTxn = new SepaTransactionDetails();

        var aEntry = new SepaStatementEntry();
        aEntry.TransactionDetails.Add(aTxn);

        _ConvertEntry(aSwiftLine, aEntry, aTxn, nSts, sAcctCurrency);

        aCAMT.Entries.Add(aEntry);
      }
    }

    //---------------------------------------------------------------------------

    static void _ConvertBalance(SwiftBalance aSwiftBalance, SepaBalance aBal)
    {
      // The amount is copied unchanged, while the debit flag becomes the DBIT or CRDT indicator.
      aBal.Amount.Amount = aSwiftBalance.Amount;
      aBal.Amount.CreditDebitIndicator = aSwiftBalance.IsDebit ? SepaCreditDebitIndicator.DBIT : SepaCreditDebitIndicator.CRDT;
      aBal.Amount.Currency = aSwiftBalance.Currency;
      aBal.Date = aSwiftBalance.Date.ToDateTime();
    }


    //---------------------------------------------------------------------------

    static void _ConvertEntry(SwiftStatementLine aSwiftLine, SepaStatementEntry aEntry, SepaTransactionDetails aTxn, SepaStatementEntryStatus nSts, string sAcctCurrencyCode)
    {
      // The entry currency is the account currency passed in by the caller, not a value taken from
      // the statement line.
      aEntry.Amount.Amount = aSwiftLine.Value;
      aEntry.Amount.Currency = sAcctCurrencyCode;
      aEntry.Amount.CreditDebitIndicator = aSwiftLine.IsDebit ? SepaCreditDebitIndicator.DBIT : SepaCreditDebitIndicator.CRDT;

      aEntry.ReversalIndicator = aSwiftLine.IsReversal;

      aEntry.StatusCode = nSts;

      aEntry.BookingDate = aSwiftLine.EntryDate.ToDateTime();
      aEntry.ValueDate = aSwiftLine.ValueDate.ToDateTime();

      {
        // A reference equal to "NONREF" means no reference and is not copied; the owner reference,
        // end-to-end ID and mandate ID below follow the same rule.
        string sNonRef = SepaUtil.EnforceIdentification(aSwiftLine.BankRef);
        if (!string.IsNullOrEmpty(sNonRef) && sNonRef != "NONREF")
        {
          aEntry.AccountServicerReference = sNonRef;
        }
      }

      // The transaction code collects only fields that pass their format checks: a four-character
      // type code, three-digit numeric GV code and text key extension, and a prima nota number
      // trimmed to its maximum length.
      var aGVCode = new SepaGermanBankTransactionCode();

      if (!string.IsNullOrEmpty(aSwiftLine.TranTypeIdCode)
       && aSwiftLine.TranTypeIdCode.Length == 4)
      {
        aGVCode.SwiftTransactionCode = aSwiftLine.TranTypeIdCode;
      }

      if (!string.IsNullOrEmpty(aSwiftLine.ZkaTranCode)
       && aSwiftLine.ZkaTranCode.Length == 3
       && SepaUtil.IsNumeric(aSwiftLine.ZkaTranCode))
      {
        aGVCode.GVCode = aSwiftLine.ZkaTranCode;
      }

      if (!string.IsNullOrEmpty(aSwiftLine.PrimaNotaNo))
      {
        aGVCode.PrimaNotaNo = SepaUtil.Trim(aSwiftLine.PrimaNotaNo, SwiftStatementLine.MaxPrimaNotaNoLength);
      }

      if (!string.IsNullOrEmpty(aSwiftLine.TextKeyExt)
       && aSwiftLine.TextKeyExt.Length == 3
       && SepaUtil.IsNumeric(aSwiftLine.TextKeyExt))
      {
        aGVCode.TextKeyExtension = aSwiftLine.TextKeyExt;
      }

      // The entry carries only the three-digit code, while the transaction details carry the whole
      // code object as text.
      aEntry.TransactionCode.ProprietaryCode = aGVCode.GVCode;
      aEntry.TransactionCode.ProprietaryIssuer = "DK"; // DK = DieKreditwirtschaft

      aTxn.TransactionCode.ProprietaryCode = aGVCode.ToString();
      aTxn.TransactionCode.ProprietaryIssuer = "DK";

      {
        string sNonRef = SepaUtil.EnforceIdentification(aSwiftLine.OwnerRef);
        if (!string.IsNullOrEmpty(sNonRef) && sNonRef != "NONREF")
        {
          aEntry.BatchPaymentInformationIdentification = sNonRef;
        }
      }

      aEntry.AdditionalEntryInformation = SepaUtil.Trim(aSwiftLine.EntryText, SepaStatement.MaxLineLengthAdditionalEntryInfo);

      {
        string sNonRef = SepaUtil.EnforceIdentification(aSwiftLine.EndToEndId);
        if (!string.IsNullOrEmpty(sNonRef) && sNonRef != "NONREF")
        {
          aTxn.EndToEndId = sNonRef;
        }
      }

      {
        string sNonRef = SepaUtil.EnforceIdentification(aSwiftLine.MandateId);
        if (!string.IsNullOrEmpty(sNonRef) && sNonRef != "NONREF")
        {
          aTxn.MandateIdentification = sNonRef;
        }
      }

      aTxn.AdditionalTransactionInformation = SepaUtil.Trim(aSwiftLine.SupplementaryDetails, 500);

      // A purpose code is kept only when it is exactly four letters.
      string sPurposeCode = aSwiftLine.PurposeCode;
      if (!string.IsNullOrEmpty(sPurposeCode)
       && sPurposeCode.Length == 4
       && SepaUtil.IsAlpha(sPurposeCode))
      {
        aTxn.PurposeCode = sPurposeCode;
      }

      // The payment purpose is wrapped into remittance lines no longer than the SEPA line limit.
      var aSwiftTextLines = new SwiftTextLines(aSwiftLine.SepaPaymtPurpose, SepaStatement.MaxLineLengthRemittanceInformation, true, false);
      aTxn.RemittanceInformationLines = aSwiftTextLines.ToArray();

      // The counterparty bank code is classified once: a valid BIC, else an eight-digit numeric
      // bank code, else a generic other identifier, so at most one of the three results is set.
      var aPayeePayerBIC = SepaBIC.NullBIC;
      string sPayeeBankCode = null;
      string sPayeeBankAgentOtherId = null;
      if (aSwiftLine.PayeePayerBankCode is not null)
      {
        if (SepaBIC.IsValid(aSwiftLine.PayeePayerBankCode))
        {
          aPayeePayerBIC = new SepaBIC(aSwiftLine.PayeePayerBankCode);
        }
        else if (aSwiftLine.PayeePayerBankCode.Length == 8 && SwiftCharset.IsNumeric(aSwiftLine.PayeePayerBankCode))
        {
          sPayeeBankCode = aSwiftLine.PayeePayerBankCode;
        }
        else
        {
          sPayeeBankAgentOtherId = SepaUtil.EnforceIdentification(aSwiftLine.PayeePayerBankCode);
        }
      }

      // The counterparty account likewise becomes an IBAN when valid and an other identifier
      // otherwise.
      var aPayeePayerIBAN = SepaIBAN.NullIBAN;
      string sPayeePayerAccountBBAN = null;
      if (aSwiftLine.PayeePayerAcctNo is not null)
      {
        if (SepaIBAN.IsValid(aSwiftLine.PayeePayerAcctNo))
        {
          aPayeePayerIBAN = new SepaIBAN(aSwiftLine.PayeePayerAcctNo);
        }
        else
        {
          sPayeePayerAccountBBAN = SepaUtil.EnforceIdentification(aSwiftLine.PayeePayerAcctNo);
        }
      }
      // A creditor ID is kept only when it validates.
      var aPayeeCreditorID = SepaCreditorID.Null;
      if (aSwiftLine.CreditorId is not null && SepaCreditorID.IsValid(aSwiftLine.CreditorId))
      {
        aPayeeCreditorID = new SepaCreditorID(aSwiftLine.CreditorId);
      }

      // For a debit the counterparty is the creditor, for a credit the debtor; the creditor scheme
      // ID is stored only on the debit side.
      if (aSwiftLine.IsDebit)
      {
        aTxn.CreditorAgent.BIC = aPayeePayerBIC;

        if (!string.IsNullOrEmpty(sPayeeBankCode))
        {
          aTxn.CreditorAgent.ClearingSystemMemberIdentification = sPayeeBankCode;
          aTxn.CreditorAgent.ClearingSystemCode = "DEBLZ";
        }
        aTxn.CreditorAgent.OtherId = sPayeeBankAgentOtherId;

        aTxn.CreditorAccount.IBAN = aPayeePayerIBAN;
        aTxn.CreditorAccount.OtherId = sPayeePayerAccountBBAN;

        aTxn.Creditor.Name = SepaUtil.EnforceName(aSwiftLine.PayeePayerName);
        aTxn.Creditor.CreditorSchemeIdentification = aPayeeCreditorID.CreditorID;
      }
      else
      {
        aTxn.DebtorAgent.BIC = aPayeePayerBIC;

        if (!string.IsNullOrEmpty(sPayeeBankCode))
        {
          aTxn.DebtorAgent.ClearingSystemMemberIdentification = sPayeeBankCode;
          aTxn.DebtorAgent.ClearingSystemCode = "DEBLZ";
        }
        aTxn.DebtorAgent.OtherId = sPayeeBankAgentOtherId;

        aTxn.DebtorAccount.IBAN = aPayeePayerIBAN;
        aTxn.DebtorAccount.OtherId = sPayeePayerAccountBBAN;

        aTxn.Debtor.Name = SepaUtil.EnforceName(aSwiftLine.PayeePayerName);
      }

      // The GV code decides how the two ultimate names map to creditor and debtor; for an Unknown
      // party, neither ultimate name is set.
      var nParty = _DetermineInstructingParty(aSwiftLine.ZkaTranCode);
      if (nParty == InstructingParty.Creditor)
      {
        aTxn.UltimateCreditor.Name = SepaUtil.EnforceName(aSwiftLine.UltimateOriginatorName);
        aTxn.UltimateDebtor.Name = SepaUtil.EnforceName(aSwiftLine.UltimatePayeePayerName);
      }
      else if (nParty == InstructingParty.Debtor)
      {
        aTxn.UltimateDebtor.Name = SepaUtil.EnforceName(aSwiftLine.UltimateOriginatorName);
        aTxn.UltimateCreditor.Name = SepaUtil.EnforceName(aSwiftLine.UltimatePayeePayerName);
      }
    }

    //---------------------------------------------------------------------------

    enum InstructingParty
    {
      /// <summary>
      /// Unknown is the default and is also returned for a null or unlisted code.
      /// </summary>
      Unknown = 0,
      Debtor = 1,
      Creditor = 2
    }

    //---------------------------------------------------------------------------

    static InstructingParty _DetermineInstructingParty(string sGVCode)
    {
      // Codes are matched as exact strings; any code not listed, including null, stays Unknown.
      var nParty = InstructingParty.Unknown;

      switch (sGVCode)
      {
        case "104":
        case "105":
        case "106":
        case "107":
          nParty = InstructingParty.Creditor;
          break;

        case "116":
        case "117":
        case "118":
        case "119":
          nParty = InstructingParty.Debtor;
          break;

        case "154":
        case "164":
        case "155":
        case "165":
        case "156":
        case "166":
        case "157":
        case "167":
        case "168":
        case "169":
        case "152":
        case "162":
        case "153":
        case "163":
        case "161":
          nParty = InstructingParty.Debtor;
          break;

        case "174":
        case "171":
          nParty = InstructingParty.Creditor;
          break;

        case "177":
          nParty = InstructingParty.Debtor;
          break;
      }

      return nParty;
    }


    //---------------------------------------------------------------------------

    static void _ConvertEntry(SepaStatementEntry aSepaEntry, SwiftStatementLine aSwiftLine)
    {
      // This direction fills one MT statement line from an entry. It throws a SwiftException when
      // required dates are missing, when the status is neither Booked nor Pending, or when there
      // is more than one transaction details record.
      var aBookingDate = aSepaEntry.BookingDate;
      var aValueDate = aSepaEntry.ValueDate;

      // A missing value date falls back to the date part of the first transaction's timestamp.
      if (aValueDate == DateTime.MinValue
       && aSepaEntry.TransactionDetails.Count > 0)
      {
        aValueDate = aSepaEntry.TransactionDetails[0].TransactionDateTime.Date;
      }

      switch (aSepaEntry.StatusCode)
      {
        case SepaStatementEntryStatus.Booked:
          // Booked entries need both a booking date and a value date.
          if (aBookingDate == DateTime.MinValue || aValueDate == DateTime.MinValue)
          {
            throw new SwiftException(SwiftExceptionCode.CannotConvert);
          }
          break;

        case SepaStatementEntryStatus.Pending:
          // In MT942, booking date is optional.
          if (aValueDate == DateTime.MinValue)
          {
            if (aBookingDate == DateTime.MinValue)
            {
              throw new SwiftException(SwiftExceptionCode.CannotConvert);
            }
            else
            {
              aValueDate = aBookingDate;
            }
          }
          break;

        default:
          throw new SwiftException(SwiftExceptionCode.CannotConvert);
      }

      var aTxns = aSepaEntry.TransactionDetails;
      int nTxnCount = aTxns.Count;
      if (nTxnCount > 1)
      {
        throw new SwiftException(SwiftExceptionCode.CannotConvert);
      }

      bool bIsReversal = aSepaEntry.ReversalIndicator;
      bool bIsDebit = aSepaEntry.Amount.IsDebit;

      aSwiftLine.Value = aSepaEntry.Amount.Amount;
      aSwiftLine.Currency = aSepaEntry.Amount.Currency;
      // A reversed debit amount is marked RC and a reversed credit amount RD; other entries get
      // plain D or C.
      if (bIsReversal)
      {
        aSwiftLine.DebitCreditMark = bIsDebit ? "RC" : "RD";
      }
      else
      {
        aSwiftLine.DebitCreditMark = bIsDebit ? "D" : "C";
      }

      aSwiftLine.EntryDate = new SwiftDate(aBookingDate);
      aSwiftLine.ValueDate = new SwiftDate(aValueDate);

      aSwiftLine.BankRef = SepaUtil.Trim(aSepaEntry.AccountServicerReference, SwiftStatementLine.MaxBankRefLength);

      {
        // An empty batch identification is written as "NONREF", the value that the opposite
        // conversion filters out again.
        string sOwnerRef = string.IsNullOrEmpty(aSepaEntry.BatchPaymentInformationIdentification) ? "NONREF" : aSepaEntry.BatchPaymentInformationIdentification;
        aSwiftLine.OwnerRef = SepaUtil.Trim(sOwnerRef, SwiftStatementLine.MaxOwnerRefLength);
      }

      aSwiftLine.EntryText = SepaUtil.Trim(aSepaEntry.AdditionalEntryInformation, SwiftStatementLine.MaxEntryTextLength);

      // With no transaction details, the line keeps only the entry-level data set above.
      var aTxn = (nTxnCount == 1) ? aTxns[0] : null;
      if (aTxn != null)
      {
        aSwiftLine.EndToEndId = aTxn.EndToEndId;
        aSwiftLine.MandateId = aTxn.MandateIdentification;
        aSwiftLine.SupplementaryDetails = aTxn.AdditionalTransactionInformation;
        aSwiftLine.PurposeCode = aTxn.PurposeCode;

        // The code fields are filled only for issuer "DK"; parts missing from the parsed code
        // default to "NMSC" and "835".
        if (aTxn.TransactionCode.ProprietaryIssuer == "DK") // DK = DieKreditwirtschaft
        {
          var aGVCode = SepaGermanBankTransactionCode.TryParse(aTxn.TransactionCode.ProprietaryCode);
          aSwiftLine.TranTypeIdCode = aGVCode.SwiftTransactionCode ?? "NMSC";
          aSwiftLine.ZkaTranCode = aGVCode.GVCode ?? "835";
          aSwiftLine.PrimaNotaNo = aGVCode.PrimaNotaNo;
          aSwiftLine.TextKeyExt = aGVCode.TextKeyExtension;
        }

        aSwiftLine.PaymtPurpose = new string[] { aTxn.RemittanceInformation };
        // The counterparty comes from the creditor side when exactly one of debit and reversal
        // holds, as with a plain debit or a reversed credit; a plain credit or a reversed debit
        // uses the debtor side.
        if (bIsDebit ^ bIsReversal)
        {
          aSwiftLine.PayeePayerBankCode = aTxn.CreditorAgent.BIC.BIC;
          aSwiftLine.PayeePayerAcctNo = aTxn.CreditorAccount.IBAN.IBAN;
          aSwiftLine.PayeePayerName = aTxn.Creditor.Name;
          aSwiftLine.CreditorId = aTxn.Creditor.CreditorSchemeIdentification;
        }
        else
        {
          aSwiftLine.PayeePayerBankCode = aTxn.DebtorAgent.BIC.BIC;
          aSwiftLine.PayeePayerAcctNo = aTxn.DebtorAccount.IBAN.IBAN;
          aSwiftLine.PayeePayerName = aTxn.Debtor.Name;
        }
      }
    }

    //---------------------------------------------------------------------------

    static SepaGermanIBAN g_aGermanIBAN = new SepaGermanIBAN();

    //---------------------------------------------------------------------------
  }
}
