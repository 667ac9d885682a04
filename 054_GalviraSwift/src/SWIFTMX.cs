/*
 * Converts bank statements in both directions between SWIFT statement objects and SEPA camt-style
 * statement objects. On the SWIFT-to-SEPA path, a statement or an interim report first gets an
 * account currency from a fallback chain. The shared _Convert then fills the account, sequence
 * numbers, balances and one entry per statement line, and the five-argument _ConvertEntry maps
 * each line. On the SEPA-to-SWIFT path, a document's bank-to-customer message is split into
 * statements, and each becomes a SwiftStatement: the two-argument _ConvertEntry builds its lines
 * and its balances are sorted by type. In both directions the debit/credit flag decides whether
 * counterparty data is on the creditor side or the debtor side.
 */
using System;
using System.Collections.Generic;
using Galvira.Sepa;

namespace Galvira.Swift
{
	#region SwiftMX

	public static class SwiftMX
	{
		#region Convert methods

		#region SwiftStatement

		/// <summary>
		/// Builds a camt statement tagged "Stmt" whose entries are all marked Booked, and returns
		/// null for null input. The currency comes from the account currency, then the closing
		/// balance, then the opening balance. For example, an empty AccountCurrency with an EUR
		/// closing balance gives EUR. If none of the three has a value, a SwiftException with
		/// CannotConvert is thrown before anything is built.
		/// </summary>
		public static SepaStatement Convert(SwiftStatement aSwiftStatement)
		{
			if (aSwiftStatement == null)
				return null;

			//determine account currency
			string sCurrency = aSwiftStatement.AccountCurrency;
			if (string.IsNullOrEmpty(sCurrency))
			{
				if (aSwiftStatement.ClosingBalance != null)
					sCurrency = aSwiftStatement.ClosingBalance.Currency;
			}
			if (string.IsNullOrEmpty(sCurrency))
			{
				if (aSwiftStatement.OpeningBalance != null)
					sCurrency = aSwiftStatement.OpeningBalance.Currency;
			}
			if (string.IsNullOrEmpty(sCurrency))
			{
				//Cannot convert account statement since statement currency code is unknown
				throw new SwiftException(SwiftExceptionCode.CannotConvert);
			}

			//perform conversion
			SepaStatement aCAMT = new SepaStatement("Stmt");
			// _Convert adds the opening and closing balances first, so the closing-available and
			// forward-available balances added below come after them in Balances.
			_Convert(aSwiftStatement, SepaStatementEntryStatus.Booked, sCurrency, aCAMT);
			if (aSwiftStatement.ClosingAvailableBalance != null)
			{
				SepaBalance aBal = new SepaBalance();
				aBal.Type = SepaBalanceType.ClosingAvailable;
				_ConvertBalance(aSwiftStatement.ClosingAvailableBalance, aBal);
				aCAMT.Balances.Add(aBal);
			}
			foreach (SwiftBalance aSwiftBalance in aSwiftStatement.ForwardAvailableBalances)
			{
				SepaBalance aBal = new SepaBalance();
				aBal.Type = SepaBalanceType.ForwardAvailable;
				_ConvertBalance(aSwiftBalance, aBal);
				aCAMT.Balances.Add(aBal);
			}
			return aCAMT;
		}

		#endregion

		#region SwiftInterimTransRept

		/// <summary>
		/// Works like the statement overload, but the result is tagged "Rpt", entries are marked
		/// Pending, and the only currency fallback is the credit floor limit. The report's DateTime
		/// is copied to CreationDateTime after _Convert has run.
		/// </summary>
		public static SepaStatement Convert(SwiftInterimTransRept aSwiftStatement)
		{
			if (aSwiftStatement == null)
				return null;

			//determine account currency
			string sCurrency = aSwiftStatement.AccountCurrency;
			if (string.IsNullOrEmpty(sCurrency))
			{
				if (aSwiftStatement.CreditFloorLimit != null)
					sCurrency = aSwiftStatement.CreditFloorLimit.Currency;
			}
			if (string.IsNullOrEmpty(sCurrency))
			{
				throw new SwiftException(SwiftExceptionCode.CannotConvert);
			}

			//perform conversion
			SepaStatement aCAMT = new SepaStatement("Rpt");
			_Convert(aSwiftStatement, SepaStatementEntryStatus.Pending, sCurrency, aCAMT);
			aCAMT.CreationDateTime = aSwiftStatement.DateTime;
			return aCAMT;
		}
		#endregion

		#region SepaDocument
		/// <summary>
		/// The message is cast directly, so a message of another type throws InvalidCastException
		/// instead of returning false. False is returned only when the message is null. Converted
		/// statements are appended to the caller's list, and null results are skipped.
		/// </summary>
		public static bool Convert(SepaDocument aSepaDocument, List<SwiftStatement> vSwiftStatements)
		{
			SepaBankToCustomerStatement aCAMT = (SepaBankToCustomerStatement)aSepaDocument.Message;
			if (aCAMT == null)
				return false;

			foreach(SepaStatement aSepaStmt in aCAMT.Statements)
			{
				SwiftStatement aSwiftStmt = Convert(aSepaStmt);
				if (aSwiftStmt != null)
					vSwiftStatements.Add(aSwiftStmt);
			}
			return true;
		}

		public static SwiftStatement Convert(SepaStatement aSepaStatement)
		{
			if (aSepaStatement == null)
				return null;
			SepaIBAN aIBAN = aSepaStatement.Account.IBAN;     //throws exception if not available
			// The statement is keyed by the IBAN string with no initial balance; balances are
			// assigned from the Balances loop below.
			SwiftStatement aSwiftStatement = new SwiftStatement(aSepaStatement.Account.IBAN.IBAN, (SwiftBalance)null);
			aSwiftStatement.StatementNumber = (int)aSepaStatement.LegalSequenceNumber;
			aSwiftStatement.SequenceNumber = (int)aSepaStatement.ElectronicSequenceNumber;
			aSwiftStatement.TransactionReference = aSepaStatement.Identification;
			aSwiftStatement.InfoToAccountOwner = aSepaStatement.AdditionalInformation;

			// Both balances are cleared first so that only balances actually present in Balances
			// end up set.
			aSwiftStatement.OpeningBalance = null;
			aSwiftStatement.ClosingBalance = null;
			foreach (SepaStatementEntry aEntry in aSepaStatement.Entries)
			{
				SwiftStatementLine aSwiftLine = new SwiftStatementLine();
				_ConvertEntry(aEntry, aSwiftLine);
				aSwiftStatement.AddStatementLine(aSwiftLine);
			}

			foreach (SepaBalance aSepaBalance in aSepaStatement.Balances)
			{
				decimal nAmount = aSepaBalance.Amount.Value;
				string sCurrencyCode = aSepaBalance.Amount.Currency;
				SwiftDate aDate = new SwiftDate(aSepaBalance.Date);
				SwiftBalance aSwiftBalance = new SwiftBalance(nAmount, sCurrencyCode, aDate);
				// Opening and OpeningAvailable both fill the opening balance, so if several
				// appear, the last one in Balances wins. Balance types not listed here are
				// dropped.
				switch (aSepaBalance.Type)
				{
					case SepaBalanceType.Opening:
					case SepaBalanceType.OpeningAvailable:
						aSwiftStatement.OpeningBalance = aSwiftBalance;
						break;

					case SepaBalanceType.Closing:
						aSwiftStatement.ClosingBalance = aSwiftBalance;
						break;

					case SepaBalanceType.ClosingAvailable:
						aSwiftStatement.ClosingAvailableBalance = aSwiftBalance;
						break;

					case SepaBalanceType.ForwardAvailable:
						aSwiftStatement.ForwardAvailableBalances.Add(aSwiftBalance);
						break;
				}
			}
			return aSwiftStatement;
		}
		#endregion

		#endregion

		#region SwiftStatement/SwiftInterimTransRept <=> SepaStatement conversion

		/// <summary>
		/// Fills aCAMT in place for both SWIFT-to-SEPA conversions. IBAN and BIC are copied only
		/// when they pass validation, and the bank code and account number only when they are
		/// non-empty. nSts and sAcctCurrency are applied to every entry.
		/// </summary>
		private static void _Convert(Swift9xxBase aSwiftStatement, SepaStatementEntryStatus nSts, string sAcctCurrency, SepaStatement aCAMT)
		{
			SepaAccount aAccount = new SepaAccount();
			if (SepaIBAN.IsValid(aSwiftStatement.AccountIBAN))
				aAccount.IBAN = new SepaIBAN(aSwiftStatement.AccountIBAN);
			if (SepaBIC.IsValid(aSwiftStatement.AccountBIC))
				aAccount.Servicer.BIC = new SepaBIC(aSwiftStatement.AccountBIC);
			if (!string.IsNullOrEmpty(aSwiftStatement.AccountBankCode))
				aAccount.Servicer.ClearingSystemMemberIdentification = aSwiftStatement.AccountBankCode;
			if (!string.IsNullOrEmpty(aSwiftStatement.AccountNumber))
				aAccount.OtherId = aSwiftStatement.AccountNumber;
			aAccount.Currency = sAcctCurrency;
			aCAMT.Account = aAccount;

			aCAMT.LegalSequenceNumber = aSwiftStatement.StatementNumber;
			aCAMT.ElectronicSequenceNumber = aSwiftStatement.SequenceNumber;
			// Both balances are required, so a statement that has only one of them gets no period
			// dates.
			if (aSwiftStatement.OpeningBalance != null && aSwiftStatement.ClosingBalance != null)
			{
				aCAMT.FromDateTime = aSwiftStatement.OpeningBalance.Date.ToDateTime();
				aCAMT.ToDateTime = aSwiftStatement.ClosingBalance.Date.ToDateTime();
			}
			aCAMT.Identification = aSwiftStatement.TransactionReference;
			aCAMT.AdditionalInformation = aSwiftStatement.InfoToAccountOwner;

			if (aSwiftStatement.OpeningBalance != null)
			{
				SepaBalance aBal = new SepaBalance();
				aBal.Type = SepaBalanceType.Opening;
				_ConvertBalance(aSwiftStatement.OpeningBalance, aBal);
				aCAMT.Balances.Add(aBal);
			}
			if (aSwiftStatement.ClosingBalance != null)
			{
				SepaBalance aBal = new SepaBalance();
				aBal.Type = SepaBalanceType.Closing;
				_ConvertBalance(aSwiftStatement.ClosingBalance, aBal);
				aCAMT.Balances.Add(aBal);
			}

			// Each statement line gets a fresh transaction details object, wrapped in an entry by
			// CreateEntry before mapping, so every entry carries exactly one transaction.
			foreach (SwiftStatementLine aSwiftLine in aSwiftStatement)
			{
				SepaTransactionDetails aTxn = new SepaTransactionDetails();
				SepaStatementEntry aEntry = SepaStatementEntry.CreateEntry(aTxn);
				_ConvertEntry(aSwiftLine, aEntry, aTxn, nSts, sAcctCurrency);
				aCAMT.Entries.Add(aEntry);
			}
		}

		/// <summary>
		/// Copies amount, currency and date; IsDebit selects Debit, and anything else becomes
		/// Credit.
		/// </summary>
		private static void _ConvertBalance(SwiftBalance aSwiftBalance, SepaBalance aBal)
		{
			aBal.Amount.Amount = aSwiftBalance.Amount;
			aBal.Amount.CreditDebitIndicator = aSwiftBalance.IsDebit ? SepaCreditDebitIndicator.Debit : SepaCreditDebitIndicator.Credit;
			aBal.Amount.Currency = aSwiftBalance.Currency;
			aBal.Date = aSwiftBalance.Date.ToDateTime();
		}

		/// <summary>
		/// Maps one statement line onto an entry and its transaction details. The entry currency is
		/// the account currency passed in, not a value from the line.
		/// </summary>
		private static void _ConvertEntry(SwiftStatementLine aSwiftLine, SepaStatementEntry aEntry, SepaTransactionDetails aTxn, SepaStatementEntryStatus nSts, string sAcctCurrencyCode)
		{
			aEntry.Amount.Amount = aSwiftLine.Value;
			aEntry.Amount.Currency = sAcctCurrencyCode;
			aEntry.Amount.CreditDebitIndicator = aSwiftLine.IsDebit ? SepaCreditDebitIndicator.Debit : SepaCreditDebitIndicator.Credit;
			aEntry.ReversalIndicator = aSwiftLine.IsReversal;
			aEntry.StatusCode = nSts;
			aEntry.BookingDate = aSwiftLine.EntryDate.ToDateTime();
			aEntry.ValueDate = aSwiftLine.ValueDate.ToDateTime();
			string sBankRef = aSwiftLine.BankRef;
			// "NONREF" marks an absent reference, so it leaves AccountServicerReference unset; the
			// owner reference below gets the same treatment.
			if (!string.IsNullOrEmpty(sBankRef) && sBankRef != "NONREF")
				aEntry.AccountServicerReference = sBankRef;

			// Four parts of the line are combined into one proprietary code with issuer "DK". The
			// reverse _ConvertEntry parses this code back only when the issuer is "DK".
			SepaGermanBankTransactionCode aCode = new SepaGermanBankTransactionCode();
			aCode.SwiftTransactionCode = aSwiftLine.TranTypeIdCode;
			aCode.GVCode = aSwiftLine.ZkaTranCode;
			aCode.PrimaNotaNo = aSwiftLine.PrimaNotaNo;
			aCode.TextKeyExtension = aSwiftLine.TextKeyExt;
			string sCode = aCode.ToString();
			aEntry.TransactionCode.ProprietaryCode = sCode;
			aEntry.TransactionCode.ProprietaryIssuer = "DK";

			string sOwnerRef = aSwiftLine.OwnerRef;
			if (!string.IsNullOrEmpty(sOwnerRef) && sOwnerRef != "NONREF")
				aEntry.BatchPaymentInformationIdentification = sOwnerRef;

			aEntry.AdditionalEntryInformation = aSwiftLine.EntryText;

			// TransactionDetails._TransactionDetails

			aTxn.EndToEndId = aSwiftLine.EndToEndId;
			aTxn.MandateIdentification = aSwiftLine.MandateId;
			aTxn.TransactionCode.ProprietaryCode = aEntry.TransactionCode.ProprietaryCode;
			aTxn.TransactionCode.ProprietaryIssuer = "DK";
			aTxn.AdditionalTransactionInformation = aSwiftLine.SupplementaryDetails;
			aTxn.PurposeCode = aSwiftLine.PurposeCode;

			// Purpose text longer than 140 characters is cut to its first 140 and then trimmed; a
			// 150-character text becomes at most 140. Shorter text is kept as is, untrimmed.
			if (aSwiftLine.SepaPaymtPurpose != null)
			{
				if (aSwiftLine.SepaPaymtPurpose.Length > 140)
					aTxn.RemittanceInformation = aSwiftLine.SepaPaymtPurpose.Substring(0, 140).Trim();
				else
					aTxn.RemittanceInformation = aSwiftLine.SepaPaymtPurpose;
			}

			SepaBIC aBIC = SepaBIC.NullBIC;
			string sMemberIdent = null;
			string sOtherId = null;
			// The counterparty bank code fills exactly one slot: a valid BIC becomes the BIC,
			// exactly eight digits becomes the clearing member identification, and anything else
			// becomes OtherId.
			if (aSwiftLine.PayeePayerBankCode != null)
			{
				if (SepaBIC.IsValid(aSwiftLine.PayeePayerBankCode))
					aBIC = new SepaBIC(aSwiftLine.PayeePayerBankCode);
				else if (aSwiftLine.PayeePayerBankCode.Length == 8 && SwiftCharset.IsNumeric(aSwiftLine.PayeePayerBankCode))
					sMemberIdent = aSwiftLine.PayeePayerBankCode;
				else
					sOtherId = aSwiftLine.PayeePayerBankCode;
			}
			SepaIBAN aIBAN = SepaIBAN.NullIBAN;
			string sAcctNo = null;
			if (aSwiftLine.PayeePayerAcctNo != null)
			{
				// A valid IBAN becomes the account IBAN; any other value is kept as a plain
				// account number.
				if (SwiftIBAN.IsValid(aSwiftLine.PayeePayerAcctNo))
					aIBAN = new SepaIBAN(aSwiftLine.PayeePayerAcctNo);
				else
					sAcctNo = aSwiftLine.PayeePayerAcctNo;
			}

			SepaCreditorID aCdtrID = SepaCreditorID.Null;
			if (aSwiftLine.CreditorId != null && SepaCreditorID.IsValid(aSwiftLine.CreditorId))
				aCdtrID = new SepaCreditorID(aSwiftLine.CreditorId);

			// On a debit the counterparty is the creditor, and on a credit it is the debtor. The
			// ultimate originator name goes to UltimateDebtor on a debit and to UltimateCreditor
			// on a credit; the ultimate payee/payer name goes to the other side.
			if (aSwiftLine.IsDebit)
			{
				aTxn.CreditorAgent.BIC = aBIC;
				aTxn.CreditorAgent.ClearingSystemMemberIdentification = sMemberIdent;
				aTxn.CreditorAgent.OtherId = sOtherId;
				aTxn.CreditorAccount.IBAN = aIBAN;
				aTxn.CreditorAccount.OtherId = sAcctNo;
				aTxn.Creditor.Name = aSwiftLine.PayeePayerName;
				aTxn.Creditor.CreditorSchemeIdentification = aCdtrID.CreditorID;

				aTxn.UltimateDebtor.Name = aSwiftLine.UltimateOriginatorName;
				aTxn.UltimateCreditor.Name = aSwiftLine.UltimatePayeePayerName;
			}
			else
			{
				aTxn.DebtorAgent.BIC = aBIC;
				aTxn.DebtorAgent.ClearingSystemMemberIdentification = sMemberIdent;
				aTxn.DebtorAgent.OtherId = sOtherId;
				aTxn.DebtorAccount.IBAN = aIBAN;
				aTxn.DebtorAccount.OtherId = sAcctNo;
				aTxn.Debtor.Name = aSwiftLine.PayeePayerName;
				aTxn.Debtor.CreditorSchemeIdentification = aCdtrID.CreditorID;

				aTxn.UltimateCreditor.Name = aSwiftLine.UltimateOriginatorName;
				aTxn.UltimateDebtor.Name = aSwiftLine.UltimatePayeePayerName;
			}
		}
		#endregion

		#region SepaMX => SwiftMT

		/// <summary>
		/// Maps an entry back to a statement line. A reversal flips the mark: a reversed debit
		/// becomes "RC" and a reversed credit "RD"; otherwise the mark is "D" or "C". When the
		/// booking date gives a null SwiftDate, the value date is used as the entry date.
		/// </summary>
		private static void _ConvertEntry(SepaStatementEntry aSepaEntry, SwiftStatementLine aSwiftLine)
		{
			aSwiftLine.Value = aSepaEntry.Amount.Amount;
			aSwiftLine.Currency = aSepaEntry.Amount.Currency;
			if (aSepaEntry.ReversalIndicator)
				aSwiftLine.DebitCreditMark = aSepaEntry.Amount.IsDebit ? "RC" : "RD";
			else
				aSwiftLine.DebitCreditMark = aSepaEntry.Amount.IsDebit ? "D" : "C";
			aSwiftLine.EntryDate = new SwiftDate(aSepaEntry.BookingDate);
			aSwiftLine.ValueDate = new SwiftDate(aSepaEntry.ValueDate);
			if (aSwiftLine.EntryDate.IsNull)
			{
				aSwiftLine.EntryDate = aSwiftLine.ValueDate;
			}
			// References and entry text pass through SepaUtil.Trim with limits of 16, 35 and 27.
			aSwiftLine.BankRef = SepaUtil.Trim(aSepaEntry.AccountServicerReference, 16);
			if (aSepaEntry.TransactionCode.ProprietaryIssuer == "DK")
			{
				SepaGermanBankTransactionCode aCode = SepaGermanBankTransactionCode.Parse(aSepaEntry.TransactionCode.ProprietaryCode);
				// When the parsed code has no SWIFT transaction code, _TranCodeToTypeId supplies
				// "NMSC".
				aSwiftLine.TranTypeIdCode = aCode.SwiftTransactionCode ?? _TranCodeToTypeId(null);
				aSwiftLine.ZkaTranCode = aCode.GVCode;
				aSwiftLine.PrimaNotaNo = aCode.PrimaNotaNo;
				aSwiftLine.TextKeyExt = aCode.TextKeyExtension;
			}
			// An empty batch identification becomes "NONREF", the value the forward mapping treats
			// as absent.
			string sOwnerRef = string.IsNullOrEmpty(aSepaEntry.BatchPaymentInformationIdentification) ? "NONREF" : aSepaEntry.BatchPaymentInformationIdentification;
			aSwiftLine.OwnerRef = SepaUtil.Trim(sOwnerRef, 35);
			aSwiftLine.EntryText = SepaUtil.Trim(aSepaEntry.AdditionalEntryInformation, 27);

			// Only the first transaction details element is read.
			SepaTransactionDetails aTxn = aSepaEntry.TransactionDetails[0];
			// TransactionDetails._TransactionDetails

			aSwiftLine.EndToEndId = aTxn.EndToEndId;
			aSwiftLine.MandateId = aTxn.MandateIdentification;
			aSwiftLine.SupplementaryDetails = aTxn.AdditionalTransactionInformation;
			aSwiftLine.PurposeCode = aTxn.PurposeCode;
			// The remittance information becomes a one-element PaymtPurpose array.
			aSwiftLine.PaymtPurpose = new string[] { aTxn.RemittanceInformation };

			// Uses the same side choice as the forward mapping: debit reads the creditor fields,
			// credit reads the debtor fields.
			if (aSepaEntry.Amount.IsDebit)
			{
				aSwiftLine.PayeePayerBankCode = aTxn.CreditorAgent.BIC.BIC;
				aSwiftLine.PayeePayerAcctNo = aTxn.CreditorAccount.IBAN.IBAN;
				aSwiftLine.PayeePayerName = aTxn.Creditor.Name;
				aSwiftLine.CreditorId = aTxn.Creditor.CreditorSchemeIdentification;

				aSwiftLine.UltimateOriginatorName = aTxn.UltimateDebtor.Name;
				aSwiftLine.UltimatePayeePayerName = aTxn.UltimateCreditor.Name;
			}
			else
			{
				aSwiftLine.PayeePayerBankCode = aTxn.DebtorAgent.BIC.BIC;
				aSwiftLine.PayeePayerAcctNo = aTxn.DebtorAccount.IBAN.IBAN;
				aSwiftLine.PayeePayerName = aTxn.Debtor.Name;
				aSwiftLine.CreditorId = aTxn.Debtor.CreditorSchemeIdentification;

				aSwiftLine.UltimateOriginatorName = aTxn.UltimateCreditor.Name;
				aSwiftLine.UltimatePayeePayerName = aTxn.UltimateDebtor.Name;
			}
		}

		/// <summary>
		/// Returns "NMSC" for any input.
		/// </summary>
		private static string _TranCodeToTypeId(string sSwiftTransactionCode)
		{
			return "NMSC";
		}

		#endregion
	}
	#endregion
}
