/*
 * Converts the finance model's accounts, statement entries, payments, payees, payers, invoices,
 * account files and portfolio items to and from flat records of named fields. Each entity has thin
 * Json and Csv entry points that wrap the JsonObject or CsvValues in SupaRecordJson or
 * SupaRecordCsv and call one shared method written against the ISupaRecord interface, so each
 * field mapping is written once per direction. Export methods read the entity and write named
 * fields, often skipping a field whose value is zero, undefined or DateTime.MinValue. Import
 * methods fill a caller-supplied object, or for payers build a new one, and apply defaults such as
 * "EUR", "BOOK", "OPEN" or "SEPA" when a field is missing. Two private helpers, one flattening
 * line breaks in notes and one merging a category with a subcategory, are shared by several
 * mappings.
 */
using System;

using Galvira.Json;
using Galvira.Csv;
using Galvira.Sepa;
using Galvira.Swift;

namespace Galvira.FinModel
{
	//======================================================================================================
	// [From|To] JSON
	//======================================================================================================

	public static class SupaConverter
	{
		//----------------------------------------------------------------------------------------
		// Acct
		//----------------------------------------------------------------------------------------

		public static void AcctToJson(Acct aAcct, JsonObject js)
		{
			// Wraps js in the JSON record adapter so the shared AcctToSupa mapping can fill it
			// through the common record interface.
			Galvira.Supa.SupaRecordJson aRecord = new Galvira.Supa.SupaRecordJson(js);
			AcctToSupa(aAcct, aRecord);
		}

		/// <summary>
		/// Accounts have only export methods here; no method in this class reads an account back
		/// from a record.
		/// </summary>
		public static void AcctToCsv(Acct aAcct, CsvValues csv)
		{
			Galvira.Supa.SupaRecordCsv aRecord = new Galvira.Supa.SupaRecordCsv(csv);
			AcctToSupa(aAcct, aRecord);
		}

		/// <summary>
		/// Maps the account type to a four-letter type code and writes the identification fields
		/// unconditionally. The two balance groups are added only when their dates are set, and
		/// available funds and overdraft limit only when their flag bits are set. The last booked
		/// entry and the last download date are added only when present.
		/// </summary>
		public static void AcctToSupa(Acct aAcct, Galvira.Supa.ISupaRecord aRecord)
		{
			// Any AcctTypes value not listed in the switch leaves pmt_code null, and that null is
			// still passed to AcctTpCd below.
			string pmt_code = null;

			switch (aAcct.AcctType)
			{
				case AcctTypes.Bank:
					pmt_code = "GIRO"; // Konto für den bargeldosen Zahlungsverkehr (Giro = bargeldloser Zahlungsverkehr).
					break;
				case AcctTypes.Cash:
					pmt_code = "CASH"; // Konto für den baren Zahlungsverkehr.
					break;
				case AcctTypes.Portfolio:
					pmt_code = "PRTF"; // Konto für ein Wertpapierportfolio.
					break;
				case AcctTypes.Asset:
					pmt_code = "DPST"; // Konto für ein Bankeinlagenvermögen (z. B. Termineinlage, Festzinseinlage), das kein Girokonto ist.
					break;
				case AcctTypes.CreditCard:
					pmt_code = "CRDC"; // Kreditkartenkonto.
					break;
				case AcctTypes.PayPal:
					pmt_code = "PAYP"; // PayPal account (user-defined code).
					break;
				case AcctTypes.Crypto:
					pmt_code = "CRYP"; // Krypto-Währung (vom Benutzer definierter Code).
					break;
			}

			// Every export method in this class writes the object's OID under "Id", but no import
			// method reads "Id" back, so importing a record never restores an object's identity.
			aRecord.SetValue ("Id", aAcct.OID.ToString());
			aRecord.SetValue ("AcctCtry", aAcct.CountryCode);
			aRecord.SetValue ("AcctIBAN", aAcct.IBAN);
			aRecord.SetValue ("AcctNo", aAcct.AcctNo);
			aRecord.SetValue ("AcctBIC", aAcct.BIC);
			aRecord.SetValue ("AcctBankCode", aAcct.BankCode);
			aRecord.SetValue ("AcctCcy", aAcct.CurrencyCode);
			aRecord.SetValue ("AcctNm", aAcct.AcctName);
			aRecord.SetValue ("AcctTpCd", pmt_code);
			aRecord.SetValue ("OwnrNm", aAcct.AcctHolderName);

			// Balance
			decimal  d = aAcct.BookBalanceValue;
			// A balance date of DateTime.MinValue means no booked balance is known, and then the
			// whole BalAmt/BalCdtDbtInd/BalDt group is left out.
			DateTime x = aAcct.BookBalanceDate;

			if (x > DateTime.MinValue)
			{
				// The amount is stored unsigned and its sign moves into the indicator. For
				// example, -120.50 gives BalAmt 120.50 with "DBIT"; 0 or any positive value gives
				// "CRDT".
				aRecord.SetDecimal ("BalAmt", Math.Abs(d));
				aRecord.SetValue ("BalCdtDbtInd", d < 0.0M ? "DBIT" : "CRDT");
				aRecord.SetDate ("BalDt", x);
			}

			// Current Balance
			d = aAcct.OnlineBalanceValue;
			// The online balance reuses d and x. It follows the same rule as the booked balance:
			// skipped when its date is MinValue, otherwise written as an absolute amount plus a
			// DBIT/CRDT indicator.
			x = aAcct.OnlineBalanceDate;

			if (x > DateTime.MinValue)
			{
				aRecord.SetDecimal ("CurBalAmt", Math.Abs(d));
				aRecord.SetValue ("CurBalCdtDbtInd", d < 0.0M ? "DBIT" : "CRDT");
				aRecord.SetDate ("CurBalDt", x);
			}

			// Unlike the balances, AvailableFunds is written with its sign unchanged, and only
			// when HasBankAvailableFunds is set in BalanceFlags.
			if ((aAcct.BalanceFlags & AcctBalanceFlags.HasBankAvailableFunds) != 0)
			{
				aRecord.SetDecimal ("AvlAmt", aAcct.AvailableFunds);
			}

			// The overdraft limit is written only when the HasBankOverdraftLimit bit is set;
			// without the flag, a stored OverdraftLimit value is not exported.
			if ((aAcct.BalanceFlags & AcctBalanceFlags.HasBankOverdraftLimit) != 0)
			{
				aRecord.SetDecimal ("CdtLineAmt", aAcct.OverdraftLimit);
			}

			AcctStmt stmt = aAcct.Stmt;

			// Both the statement and its LastBookedEntry can be null, so each is checked before
			// its members are used.
			if (stmt != null)
			{
				AcctStmtEntry bookedEntry = stmt.LastBookedEntry;

				if (bookedEntry != null)
				{
					aRecord.SetValue ("LastBookgId", bookedEntry.OID.ToString());
					aRecord.SetDate ("LastBookgDt", bookedEntry.EntryDate.ToDateTime());
				}
			}

			// This test uses != where the balances use >, but no DateTime is smaller than
			// MinValue, so both tests skip exactly the unset date.
			if (aAcct.LastDownloadDate != DateTime.MinValue)
			{
				aRecord.SetDate ("LastDwnldDt", aAcct.LastDownloadDate);
			}
		}

		//----------------------------------------------------------------------------------------
		// AcctStmtEntry
		//----------------------------------------------------------------------------------------

		public static void StmtEntryToJson(AcctStmtEntry aStmtEntry, JsonObject js)
		{
			StmtEntryToSupa(aStmtEntry, new Galvira.Supa.SupaRecordJson(js));
		}

		public static void StmtEntryToCsv(AcctStmtEntry aStmtEntry, CsvValues csv)
		{
			StmtEntryToSupa(aStmtEntry, new Galvira.Supa.SupaRecordCsv(csv));
		}

		/// <summary>
		/// Writes a statement entry with its owning account's identifiers, the dates, the amount
		/// with a separate direction indicator, references, counterparty data, batch role, legacy
		/// business codes, user data, and optional VAT, instructed and charge amounts. It ends with
		/// the signed value under two non-standard keys that the importer reads first.
		/// </summary>
		public static void StmtEntryToSupa(AcctStmtEntry aStmtEntry, Galvira.Supa.ISupaRecord aRecord)
		{
			// These validity checks route each counterparty value to exactly one field of a pair.
			// An account number that passes IBAN validation goes to RmtdAcctIBAN and RmtdAcctNo
			// gets null; one that fails goes to RmtdAcctNo and RmtdAcctIBAN gets null. The same
			// applies to BIC versus bank code.
			bool isPayeePayerBankCode = Galvira.Sepa.SepaBIC.IsValid(aStmtEntry.PayeePayerBankCode);
			bool isPayeePayerAcctNo   = Galvira.Sepa.SepaIBAN.IsValid(aStmtEntry.PayeePayerAcctNo);

			aRecord.SetValue ("Id", aStmtEntry.OID.ToString());

			Acct acct = aStmtEntry.Acct;

			// An entry without an owning account writes no AcctId or Ownr* fields.
			if (acct != null)
			{
				aRecord.SetValue ("AcctId", acct.OID.ToString());
				aRecord.SetValue ("OwnrAcctCcy", acct.CurrencyCode);
				aRecord.SetValue ("OwnrAcctIBAN", acct.IBAN);
				aRecord.SetValue ("OwnrAcctNo", acct.AcctNo);
				aRecord.SetValue ("OwnrAcctBIC", acct.BIC);
				aRecord.SetValue ("OwnrAcctBankCode", acct.BankCode);
			}

			aRecord.SetDate ("BookgDt", aStmtEntry.EntryDate.ToDateTime());
			aRecord.SetDate ("ValDt", aStmtEntry.ValueDate.ToDateTime());
			aRecord.SetDate ("TxDt", aStmtEntry.TransactionDate);
			aRecord.SetDecimal ("Amt", aStmtEntry.Amount);
			aRecord.SetValue ("AmtCcy", aStmtEntry.CurrencyCode);
			// Amount and direction are written separately here. SupaToStmtEntry uses Amt and
			// CdtDbtInd only when neither _DecValue nor _NegDecValue is present, and this method
			// always writes both.
			aRecord.SetValue ("CdtDbtInd", aStmtEntry.Debit ? "DBIT" : "CRDT");
			aRecord.SetValue ("EndToEndId", aStmtEntry.EndToEndId);
			aRecord.SetValue ("PmtInfId", aStmtEntry.PmtInfId);
			aRecord.SetValue ("MndtId", aStmtEntry.MandateId);
			aRecord.SetValue ("CdtrId", aStmtEntry.CreditorId);
			// Pack combines the remittance lines into one string; import passes that string to
			// SetPaymtPurpose.
			aRecord.SetValue ("RmtInf", aStmtEntry.PaymtPurpose.Pack());
			aRecord.SetValue ("PurpCd", aStmtEntry.PurposeCode);
			aRecord.SetValue ("BookgTxt", aStmtEntry.EntryText);
			aRecord.SetValue ("PrimaNotaNo", aStmtEntry.Primanota);
			aRecord.SetValue ("BankRef", aStmtEntry.BankRef);
			aRecord.SetValue ("BkTxCd", aStmtEntry.SwiftTranCode);
			aRecord.SetValue ("RmtdNm", aStmtEntry.PayeePayerName);
			aRecord.SetValue ("RmtdUltmtNm", aStmtEntry.UltimatePayeePayerName);
			aRecord.SetValue ("RmtdAcctCtry", aStmtEntry.PayeePayerCountryCode);
			aRecord.SetValue ("RmtdAcctIBAN", (isPayeePayerAcctNo ? aStmtEntry.PayeePayerAcctNo : null));
			aRecord.SetValue ("RmtdAcctNo", (isPayeePayerAcctNo ? null : aStmtEntry.PayeePayerAcctNo));
			aRecord.SetValue ("RmtdAcctBIC", (isPayeePayerBankCode ? aStmtEntry.PayeePayerBankCode : null));
			aRecord.SetValue ("RmtdAcctBankCode", (isPayeePayerBankCode ? null : aStmtEntry.PayeePayerBankCode));
			aRecord.SetValue ("BookgSts", aStmtEntry.BookingStatusCode);

			// Split and batch masters get BtchBookg true; split and batch slaves get BtchBookg
			// false plus the BatchOID as BtchId. Any other Split value writes neither field.
			switch (aStmtEntry.Split)
			{
				case AcctStmtEntrySplit.SplitMaster:
				case AcctStmtEntrySplit.BatchMaster:
					aRecord.SetBool ("BtchBookg", true);
					break;
				case AcctStmtEntrySplit.SplitSlave:
				case AcctStmtEntrySplit.BatchSlave:
					aRecord.SetBool ("BtchBookg", false);
					aRecord.SetValue ("BtchId", aStmtEntry.BatchOID.ToString());
					break;
			}

			// Backward compatibility: GVC and GVCExtension are optional

			aRecord.SetValue ("GVC", (aStmtEntry.GVC != 0 ? aStmtEntry.GVC.ToString("D3") : null));
			// Zero stands for "no code" and is written as null. Any other value is zero-padded to
			// three digits, so 5 becomes "005" and 166 stays "166". Import parses it back with
			// Model.ParseInt.
			aRecord.SetValue ("GVCExtension", (aStmtEntry.GVCExtension != 0 ? aStmtEntry.GVCExtension.ToString("D3") : null));

			aRecord.SetValue ("Category", aStmtEntry.UserCategory);
			aRecord.SetDate ("CategoryDt", aStmtEntry.AnalysisDate);
			// Notes go through _StripCRLF so every line break becomes a space. Import reads Notes
			// unchanged, so line breaks in notes do not survive a round trip.
			aRecord.SetValue ("Notes", _StripCRLF(aStmtEntry.Notes));
			aRecord.SetBool ("ReadStatus", aStmtEntry.ReadStatus);
			// The flag is written as a tag name. Import converts it back with FromTagName and
			// keeps the current flag when the field is empty.
			aRecord.SetValue ("Flag", AcctStmtEntryFlagConverter.GetTagName (aStmtEntry.Flag));

			// The VAT pair is written when either a rate type is set (nonzero as a byte) or the
			// VAT amount is nonzero. Import reads only VatAmt and never reads _VatPercent.
			if ((byte)aStmtEntry.VatRateType != 0 || aStmtEntry.VatAmount != 0.0M)
			{
				aRecord.SetDecimal ("VatAmt", aStmtEntry.VatAmount);
				aRecord.SetDecimal ("_VatPercent", aStmtEntry.VatPercent);
			}

			// Instructed and charge amounts are exported only when positive, together with their
			// currencies. Import reads them unconditionally.
			if (aStmtEntry.InstructedAmount > 0.0M)
			{
				aRecord.SetDecimal ("InstdAmt", aStmtEntry.InstructedAmount);
				aRecord.SetValue   ("InstdAmtCcy", aStmtEntry.InstructedAmountCurrencyCode);
			}

			if (aStmtEntry.ChargesAmount > 0.0M)
			{
				aRecord.SetDecimal ("TtlChrgsAndTaxAmt", aStmtEntry.ChargesAmount);
				aRecord.SetValue   ("TtlChrgsAndTaxAmtCcy", aStmtEntry.ChargesAmountCurrencyCode);
			}

			// Non-CAMT fields
			aRecord.SetDecimal ("_DecValue", aStmtEntry.DecValue);
			// Both signs are exported. For example, DecValue -42.10 gives _DecValue -42.10 and
			// _NegDecValue 42.10, and import prefers _DecValue.
			aRecord.SetDecimal ("_NegDecValue", -aStmtEntry.DecValue);
		}

		public static void JsonToStmtEntry(JsonObject js, AcctStmtEntry aStmtEntry)
		{
			SupaToStmtEntry(new Galvira.Supa.SupaRecordJson(js), aStmtEntry);
		}

		public static void CsvToStmtEntry(CsvValues csv, AcctStmtEntry aStmtEntry)
		{
			SupaToStmtEntry(new Galvira.Supa.SupaRecordCsv(csv), aStmtEntry);
		}

		/// <summary>
		/// First sets the signed value from one of three sources, then applies an optional fee,
		/// then copies the remaining fields. Counterparty IBAN and account number, and BIC and bank
		/// code, are each merged into one property. The owning account, split role and OID are not
		/// read from the record.
		/// </summary>
		public static void SupaToStmtEntry(Galvira.Supa.ISupaRecord aRecord, AcctStmtEntry aStmtEntry)
		{
			// The four counterparty fields are read up front and merged near the end, preferring
			// IBAN over account number and BIC over bank code.
			string accountOwner_acountNo = aRecord.GetValue ("RmtdAcctNo");
			string accountOwner_iban     = aRecord.GetValue ("RmtdAcctIBAN");

			string accountOwner_bankCode = aRecord.GetValue ("RmtdAcctBankCode");
			string accountOwner_bic      = aRecord.GetValue ("RmtdAcctBIC");

			// Value

			if (aRecord.HasValue("_DecValue"))
			{
				aStmtEntry.DecValue = aRecord.GetDecimal ("_DecValue");
			}
			else if (aRecord.HasValue("_NegDecValue"))
			{
				aStmtEntry.DecValue = -aRecord.GetDecimal ("_NegDecValue");
			}
			else
			{
				// Only this fallback branch assigns Debit, using _SollHaben if present and
				// otherwise CdtDbtInd. If neither is present, Debit keeps its previous value.
				aStmtEntry.DecValue = aRecord.GetDecimal ("Amt");

				if (aRecord.HasValue("_SollHaben")) // HBCI/FinTS v2.x: MT940 Soll/Haben
				{
					// Only the exact value "S" marks a debit; any other _SollHaben value is
					// treated as a credit.
					aStmtEntry.Debit = (aRecord.GetValue("_SollHaben") == "S");
				}
				else if (aRecord.HasValue("CdtDbtInd")) // CAMT v2: C=Credit/D=Debit
				{
					aStmtEntry.Debit = (aRecord.GetValue("CdtDbtInd") == "DBIT");
				}
			}

			// Fee

			if (aRecord.HasValue("_FeeAmt"))
			{
				// The fee is subtracted whichever branch set the value. For example, DecValue -100
				// with _FeeAmt 2.5 becomes -102.5, and DecValue 100 becomes 97.5.
				decimal feeAmt = aRecord.GetDecimal ("_FeeAmt");
				aStmtEntry.DecValue -= feeAmt;
			}

			// Instructed Amount

			aStmtEntry.InstructedAmount             = aRecord.GetDecimal ("InstdAmt");
			aStmtEntry.InstructedAmountCurrencyCode = aRecord.GetValue ("InstdAmtCcy");

			aStmtEntry.ChargesAmount                = aRecord.GetDecimal ("TtlChrgsAndTaxAmt");
			aStmtEntry.ChargesAmountCurrencyCode    = aRecord.GetValue ("TtlChrgsAndTaxAmtCcy");

			aStmtEntry.EntryDate      = new SwiftDate(aRecord.GetDate ("BookgDt"));
			aStmtEntry.ValueDate      = new SwiftDate(aRecord.GetDate ("ValDt"));
			aStmtEntry.TransactionDate = aRecord.GetDate ("TxDt");
			aStmtEntry.CurrencyCode   = aRecord.GetValue ("AmtCcy");
			aStmtEntry.EndToEndId     = aRecord.GetValue ("EndToEndId");
			aStmtEntry.PmtInfId       = aRecord.GetValue ("PmtInfId");
			aStmtEntry.MandateId      = aRecord.GetValue ("MndtId");
			aStmtEntry.CreditorId     = aRecord.GetValue ("CdtrId");
			aStmtEntry.SetPaymtPurpose (aRecord.GetValue ("RmtInf")); // import only
			aStmtEntry.PurposeCode    = aRecord.GetValue ("PurpCd");
			aStmtEntry.EntryText      = aRecord.GetValue ("BookgTxt");
			aStmtEntry.Primanota      = aRecord.GetValue ("PrimaNotaNo");
			aStmtEntry.BankRef        = aRecord.GetValue ("BankRef");
			aStmtEntry.SwiftTranCode  = aRecord.GetValue ("BkTxCd");

			aStmtEntry.PayeePayerName = aRecord.GetValue ("RmtdNm");
			aStmtEntry.UltimatePayeePayerName = aRecord.GetValue ("RmtdUltmtNm");
			aStmtEntry.PayeePayerCountryCode  = aRecord.GetValue ("RmtdAcctCtry");

			// If a record carries both RmtdAcctIBAN and RmtdAcctNo, the IBAN wins and the account
			// number is dropped. StmtEntryToSupa never writes both as non-null.
			aStmtEntry.PayeePayerAcctNo   = accountOwner_iban ?? accountOwner_acountNo;
			aStmtEntry.PayeePayerBankCode = accountOwner_bic  ?? accountOwner_bankCode;
			// A record without BookgSts is treated as booked ("BOOK").
			aStmtEntry.BookingStatusCode = aRecord.GetValue ("BookgSts") ?? "BOOK";

			// Backward compatibility

			aStmtEntry.GVC               = Model.ParseInt (aRecord.GetValue ("GVC"));
			aStmtEntry.GVCExtension      = Model.ParseInt (aRecord.GetValue ("GVCExtension"));

			// The category may combine Category and _SubCategory; see _GetCategory.
			aStmtEntry.UserCategory      = _GetCategory (aRecord);
			aStmtEntry.AnalysisDate      = aRecord.GetDate ("CategoryDt");
			aStmtEntry.Notes             = aRecord.GetValue ("Notes");
			aStmtEntry.ReadStatus        = aRecord.GetBool ("ReadStatus");
			aStmtEntry.VatAmount          = aRecord.GetDecimal ("VatAmt");

			string strFlag = aRecord.GetValue ("Flag");

			// A missing or empty Flag leaves the entry's current flag untouched instead of
			// resetting it.
			if (!String.IsNullOrEmpty(strFlag))
			{
				aStmtEntry.Flag = AcctStmtEntryFlagConverter.FromTagName (strFlag);
			}
		}

		//----------------------------------------------------------------------------------------
		// AcctPaymt
		//----------------------------------------------------------------------------------------

		public static void PaymtToJson(AcctPaymt aPaymt, JsonObject js)
		{
			PaymtToSupa(aPaymt, new Galvira.Supa.SupaRecordJson(js));
		}

		public static void PaymtToCsv(AcctPaymt aPaymt, CsvValues csv)
		{
			PaymtToSupa(aPaymt, new Galvira.Supa.SupaRecordCsv(csv));
		}

		/// <summary>
		/// Writes the payment method from Debit, where true becomes "TRF" and false "DD", then the
		/// scheme-specific fields, cost and batch settings, the owner's account and the
		/// counterparty. SupaToPaymt reads the method back with the same mapping, Debit = (PmtMtd
		/// == "TRF").
		/// </summary>
		public static void PaymtToSupa(AcctPaymt aPaymt, Galvira.Supa.ISupaRecord aRecord)
		{
			// As in StmtEntryToSupa, a value that passes validation goes to the IBAN or BIC field,
			// and one that fails goes to the national account number or bank code field; the other
			// field of each pair gets null.
			bool isPayeePayerBankCode = Galvira.Sepa.SepaBIC.IsValid(aPaymt.PayeePayerBankCode);
			bool isPayeePayerAcctNo   = Galvira.Sepa.SepaIBAN.IsValid(aPaymt.PayeePayerAcctNo);

			aRecord.SetValue ("Id", aPaymt.OID.ToString());

			aRecord.SetValue ("SvcLvl", aPaymt.ServiceLevelCode);
			aRecord.SetValue ("PmtMtd", (aPaymt.Debit ? "TRF" : "DD"));
			aRecord.SetDate  ("ReqdExctnDt", aPaymt.ScheduledDate.ToDateTime());
			aRecord.SetDecimal ("Amt", aPaymt.Amount);

			aRecord.SetValue ("AmtCcy", aPaymt.CurrencyCode);
			aRecord.SetValue ("EndToEndId", aPaymt.EndToEndId);
			aRecord.SetValue ("PmtInfId", aPaymt.PmtInfId);

			PaymtSchemeType schemeType = aPaymt.SchemeType;

			// Only the listed schemes add fields. Urgent transfers write PurpCd; SEPA credit
			// transfers add LclInstrm; instant transfers write the fixed local instrument "INST";
			// direct debits write mandate data with a fixed "CORE" or "B2B"; foreign transfers and
			// any unlisted scheme add nothing here.
			switch (schemeType)
			{
				case PaymtSchemeType.GbicUrgentCreditTransfer:
					aRecord.SetValue ("PurpCd", aPaymt.PurposeCode);
					break;

				case PaymtSchemeType.SepaCreditTransfer:
					aRecord.SetValue ("LclInstrm", aPaymt.LocalInstrumentCode);
					aRecord.SetValue ("PurpCd", aPaymt.PurposeCode);
					break;

				case PaymtSchemeType.SepaInstantCreditTransfer:
					aRecord.SetValue ("LclInstrm", "INST");
					aRecord.SetValue ("PurpCd", aPaymt.PurposeCode);
					break;

				case PaymtSchemeType.SepaDirectDebitCore:
					// Direct debits use MndtLclInstrm rather than LclInstrm, because SupaToPaymt
					// reads the local instrument from MndtLclInstrm when PmtMtd is "DD".
					aRecord.SetValue ("MndtId", aPaymt.MandateId);
					aRecord.SetDate ("MndtDtOfSgntr", aPaymt.MandateDateOfSignature.ToDateTime());
					aRecord.SetValue ("MndtLclInstrm", "CORE");
					aRecord.SetValue ("SeqTp", aPaymt.SequenceType);
					break;

				case PaymtSchemeType.SepaDirectDebitB2B:
					aRecord.SetValue ("MndtId", aPaymt.MandateId);
					aRecord.SetDate ("MndtDtOfSgntr", aPaymt.MandateDateOfSignature.ToDateTime());
					aRecord.SetValue ("MndtLclInstrm", "B2B");
					aRecord.SetValue ("SeqTp", aPaymt.SequenceType);
					break;

				case PaymtSchemeType.GbicForeignCreditTransfer:
					break;
			}

			aRecord.SetValue ("CostBearer", aPaymt.CostBearerCode);
			// The null-conditional leaves both charge-account fields null when no cost bearer
			// account is set. Import looks the account up again by IBAN and currency.
			aRecord.SetValue ("ChrgsAcctIBAN", aPaymt.CostBearerAcct?.IBAN);
			aRecord.SetValue ("ChrgsAcctCcy", aPaymt.CostBearerAcct?.CurrencyCode);
			aRecord.SetValue ("CtgyPurpCd", aPaymt.CategoryPurposeCode);
			aRecord.SetValue ("InstrForDbtrAgtInf", aPaymt.IntRemittInstruction);

			// BatchBooking is tri-state, and only True or False writes BtchBookg. Import likewise
			// leaves BatchBooking unchanged when BtchBookg is absent.
			switch (aPaymt.BatchBooking)
			{
				case SepaTriState.True:
					aRecord.SetBool ("BtchBookg", true);
					break;
				case SepaTriState.False:
					aRecord.SetBool ("BtchBookg", false);
					break;
			}

			aRecord.SetValue ("CdtrId", aPaymt.CreditorId);
			aRecord.SetValue ("RmtInf", aPaymt.PaymtPurpose.Pack());

			// Payer

			Acct acct = aPaymt.Acct;

			// The owner fields are skipped when the payment has no account.
			if (acct != null)
			{
				aRecord.SetValue ("AcctId", acct.OID.ToString());
				aRecord.SetValue ("OwnrNm", acct.AcctHolderName);
				aRecord.SetValue ("OwnrAcctCtry", acct.CountryCode);
				aRecord.SetValue ("OwnrAcctIBAN", acct.IBAN);
				aRecord.SetValue ("OwnrAcctNo", acct.AcctNo);
				aRecord.SetValue ("OwnrAcctBIC", acct.BIC);
				aRecord.SetValue ("OwnrAcctBankCode", acct.BankCode);
			}

			// Payee

			aRecord.SetValue ("RmtdNm", aPaymt.PayeePayerName);
			aRecord.SetValue ("RmtdAcctCtry", aPaymt.PayeePayerCountryCode);
			aRecord.SetValue ("RmtdAdrLine1", aPaymt.PayeePayerStreetName);
			aRecord.SetValue ("RmtdAdrLine2", aPaymt.PayeePayerTownName);
			aRecord.SetValue ("RmtdAcctIBAN", (isPayeePayerAcctNo ? aPaymt.PayeePayerAcctNo : null));
			aRecord.SetValue ("RmtdAcctNo", (isPayeePayerAcctNo ? null : aPaymt.PayeePayerAcctNo));
			aRecord.SetValue ("RmtdAcctBIC", (isPayeePayerBankCode ? aPaymt.PayeePayerBankCode : null));
			aRecord.SetValue ("RmtdAcctBankCode", (isPayeePayerBankCode ? null : aPaymt.PayeePayerBankCode));
			aRecord.SetValue ("RmtdAcctBankName", aPaymt.PayeePayerBankName);
			aRecord.SetValue ("RmtdAcctBankAdrLine1", aPaymt.PayeePayerBankAddressStreet);
			aRecord.SetValue ("RmtdAcctBankAdrLine2", aPaymt.PayeePayerBankAddressCity);
		}

		public static void JsonToPaymt(JsonObject js, AcctPaymt aPaymt)
		{
			SupaToPaymt(new Galvira.Supa.SupaRecordJson(js), aPaymt);
		}

		public static void CsvToPaymt(CsvValues csv, AcctPaymt aPaymt)
		{
			SupaToPaymt(new Galvira.Supa.SupaRecordCsv(csv), aPaymt);
		}

		public static void SupaToPaymt(Galvira.Supa.ISupaRecord aRecord, AcctPaymt aPaymt)
		{
			// Resolves the payment method, local instrument and scheme type first, because the
			// scheme decides which payee and mandate fields are read later. A missing SvcLvl
			// counts as "SEPA".
			string svcLvl = aRecord.GetValue ("SvcLvl") ?? "SEPA";

			string pmtMtd = aRecord.GetValue ("PmtMtd");

			// A missing method is inferred: a non-empty MndtId means a direct debit ("DD"),
			// otherwise a credit transfer ("TRF").
			if (String.IsNullOrEmpty(pmtMtd))
			{
				if (String.IsNullOrEmpty(aRecord.GetValue("MndtId")))
					pmtMtd = "TRF"; // Credit transfer
				else
					pmtMtd = "DD";  // Direct debit
			}
			else if (pmtMtd != "DD" && pmtMtd != "TRF")
			{
				// Any explicit PmtMtd other than "DD" or "TRF" aborts the import with a localized
				// message, before the payment is modified.
				throw (new Exception (Txt.Get ("SupaConverter_InvalidPmtMtd")));
			}

			string lclInstrm = null;

			// Direct debits take the instrument from MndtLclInstrm and default to "CORE" under
			// SEPA service level. Transfers take LclInstrm with no default.
			if (pmtMtd == "DD")
			{
				lclInstrm = aRecord.GetValue ("MndtLclInstrm");

				if (svcLvl == "SEPA" && String.IsNullOrEmpty(lclInstrm))
					lclInstrm = "CORE";
			}
			else
			{
				lclInstrm = aRecord.GetValue ("LclInstrm");
			}

			PaymtSchemeType schemeType = PaymtSchemeTypeExtensions.DerivePaymtSchemeType (pmtMtd, svcLvl, lclInstrm);

			// When the three codes do not resolve to a scheme, the fallback is SEPA core direct
			// debit for "DD" and SEPA credit transfer for anything else.
			if (schemeType == PaymtSchemeType.Null)
				schemeType = (pmtMtd == "DD" ? PaymtSchemeType.SepaDirectDebitCore : PaymtSchemeType.SepaCreditTransfer);

			aPaymt.SchemeType = schemeType;

			//
			// Payment Info
			//

			aPaymt.Amount = aRecord.GetDecimal ("Amt");

			// True only for "TRF". This mirrors PaymtToSupa, which writes "TRF" when Debit is
			// true.
			aPaymt.Debit = pmtMtd == "TRF";
			// If not DD, then it's TRF

			aPaymt.ScheduledDate = new SwiftDate (aRecord.GetDate ("ReqdExctnDt"));
			// A missing currency defaults to "EUR".
			aPaymt.CurrencyCode = aRecord.GetValue ("AmtCcy") ?? "EUR";

			// Reference Info
			aPaymt.EndToEndId = aRecord.GetValue ("EndToEndId");

			// Batch Info
			aPaymt.PmtInfId = aRecord.GetValue ("PmtInfId");

			// Misc. Info

			aPaymt.CreditorId         = aRecord.GetValue ("CdtrId");
			aPaymt.SetPaymtPurpose (aRecord.GetValue ("RmtInf")); // import only

			// Payee/Payer

			aPaymt.PayeePayerName          = aRecord.GetValue ("RmtdNm");
			aPaymt.PayeePayerCountryCode   = aRecord.GetValue ("RmtdAcctCtry");
			aPaymt.PayeePayerStreetName    = aRecord.GetValue ("RmtdAdrLine1");
			aPaymt.PayeePayerTownName      = aRecord.GetValue ("RmtdAdrLine2");

			// BatchBooking is changed only when the record carries BtchBookg.
			if (aRecord.HasValue("BtchBookg"))
			{
				bool batch = aRecord.GetBool ("BtchBookg");

				aPaymt.BatchBooking = (batch ? SepaTriState.True : SepaTriState.False);
			}

			// Analyse the scheme type

			string payeeAcctNo = aRecord.GetValue ("RmtdAcctIBAN");
			string payeeBankNo = aRecord.GetValue ("RmtdAcctNo");

			string payeeBIC      = aRecord.GetValue ("RmtdAcctBIC");
			string payeeBankCode = aRecord.GetValue ("RmtdAcctBankCode");

			// DTAUS reads no payee account data. Foreign schemes accept either IBAN or account
			// number and either BIC or bank code, plus bank address and cost settings. The SEPA
			// and urgent schemes take IBAN and BIC only, so a national account number or bank code
			// is ignored. User income and expense accept either form.
			switch (schemeType)
			{
				case PaymtSchemeType.DtausCreditTransfer: // DTAUS: Datenträgeraustausch
					break;

				case PaymtSchemeType.DtazvCreditTransfer: // DTAZV
				case PaymtSchemeType.GbicForeignCreditTransfer:
				{
					aPaymt.PayeePayerAcctNo   = payeeAcctNo ?? payeeBankNo;
					aPaymt.PayeePayerBankCode = payeeBIC ?? payeeBankCode;

					aPaymt.PayeePayerBankName            = aRecord.GetValue ("RmtdAcctBankName");
					aPaymt.PayeePayerBankAddressStreet   = aRecord.GetValue ("RmtdAcctBankAdrLine1");
					aPaymt.PayeePayerBankAddressCity     = aRecord.GetValue ("RmtdAcctBankAdrLine2");

					aPaymt.CostBearerCode         = aRecord.GetValue ("CostBearer");
					aPaymt.CategoryPurposeCode    = aRecord.GetValue ("CtgyPurpCd");
					aPaymt.IntRemittInstruction   = aRecord.GetValue ("InstrForDbtrAgtInf");

					string acctIban = aRecord.GetValue ("ChrgsAcctIBAN");

					// Without a charges IBAN the lookup is skipped and CostBearerAcctOID keeps its
					// previous value; the break leaves the whole switch.
					if (String.IsNullOrEmpty(acctIban))
						break;

					string acctCcy  = aRecord.GetValue ("ChrgsAcctCcy");

					// Needs aPaymt.Model and its account list. If no account matches the IBAN and
					// currency, CostBearerAcctOID is left unchanged.
					Acct costBearerAcct = aPaymt.Model.Accts.FindAcct (acctIban, acctCcy);

					if (costBearerAcct == null)
						break;

					aPaymt.CostBearerAcctOID = costBearerAcct.OID;
				}
				break;

				case PaymtSchemeType.SepaCreditTransfer: // SCT: SEPA Credit Transfer
				{
					aPaymt.PayeePayerAcctNo    = payeeAcctNo;
					aPaymt.PayeePayerBankCode  = payeeBIC;

					// For credit transfers lclInstrm came from LclInstrm, with no default.
					aPaymt.LocalInstrumentCode = lclInstrm;
					aPaymt.PurposeCode         = aRecord.GetValue ("PurpCd");
				}
				break;

				case PaymtSchemeType.SepaInstantCreditTransfer: // SCTInst: SCT Instant
				case PaymtSchemeType.GbicUrgentCreditTransfer: // EilZv: Eilüberweisung im Inland
				{
					aPaymt.PayeePayerAcctNo    = payeeAcctNo;
					aPaymt.PayeePayerBankCode  = payeeBIC;

					aPaymt.PurposeCode         = aRecord.GetValue ("PurpCd");
				}
				break;

				case PaymtSchemeType.SepaDirectDebitCore: // SDD: SEPA Direct Debit
				case PaymtSchemeType.SepaDirectDebitB2B:  // SDD: SEPA Direct Debit
				{
					aPaymt.PayeePayerAcctNo              = payeeAcctNo;
					aPaymt.PayeePayerBankCode            = payeeBIC;

					aPaymt.MandateId                     = aRecord.GetValue ("MndtId");
					aPaymt.MandateDateOfSignature        = new SwiftDate (aRecord.GetDate ("MndtDtOfSgntr"));
					// Each mandate date is wrapped in a SwiftDate; a missing sequence type falls
					// back to "RCUR".
					aPaymt.SequenceType                  = aRecord.GetValue ("SeqTp") ?? "RCUR"; // OOFF, FRST, RCUR, FNAL.
				}
				break;

				case PaymtSchemeType.UserExpense:
				case PaymtSchemeType.UserIncome:
				{
					aPaymt.PayeePayerAcctNo   = payeeAcctNo ?? payeeBankNo;
					aPaymt.PayeePayerBankCode = payeeBIC ?? payeeBankCode;
				}
				break;

				default:
					break;
			}
		}

		//----------------------------------------------------------------------------------------
		// Payee
		//----------------------------------------------------------------------------------------

		public static void PayeeToJson(Payee aPayee, JsonObject js)
		{
			PayeeToSupa(aPayee, new Galvira.Supa.SupaRecordJson(js));
		}

		public static void PayeeToCsv(Payee aPayee, CsvValues csv)
		{
			PayeeToSupa(aPayee, new Galvira.Supa.SupaRecordCsv(csv));
		}

		/// <summary>
		/// Unlike the entry and payment exporters, this writes the IBAN and the national account
		/// number side by side, and the BIC and the bank code side by side, with no validity-based
		/// split.
		/// </summary>
		public static void PayeeToSupa(Payee aPayee, Galvira.Supa.ISupaRecord aRecord)
		{
			aRecord.SetValue ("Id", aPayee.OID.ToString());

			aRecord.SetValue ("RmtdNm", aPayee.Name);
			aRecord.SetValue ("RmtdNmMemo", aPayee.NameSupplemental);
			aRecord.SetValue ("RmtdAdrLine1", aPayee.StreetName);
			aRecord.SetValue ("RmtdAdrLine2", aPayee.TownName);

			aRecord.SetValue ("RmtdAcctCtry", aPayee.CountryCode);
			aRecord.SetValue ("RmtdAcctIBAN", aPayee.IBAN);
			aRecord.SetValue ("RmtdAcctNo", aPayee.AcctNo);

			aRecord.SetValue ("RmtdAcctBIC", aPayee.BIC);
			aRecord.SetValue ("RmtdAcctBankCode", aPayee.BankCode);

			aRecord.SetValue ("RmtdAcctBankName", aPayee.BankName);
			aRecord.SetValue ("RmtdAcctBankAdrLine1", aPayee.BankStreetName);
			aRecord.SetValue ("RmtdAcctBankAdrLine2", aPayee.BankTownName);

			// Joins the purpose lines with no separator. SupaToPayee rebuilds SwiftTextLines from
			// that single string.
			aRecord.SetValue ("RmtInf", aPayee.PaymtPurpose.Join(""));

			aRecord.SetValue ("Category", aPayee.UserCategory);
		}

		public static void JsonToPayee(JsonObject js, Payee aPayee)
		{
			SupaToPayee(new Galvira.Supa.SupaRecordJson(js), aPayee);
		}

		public static void CsvToPayee(CsvValues csv, Payee aPayee)
		{
			SupaToPayee(new Galvira.Supa.SupaRecordCsv(csv), aPayee);
		}

		public static void SupaToPayee(Galvira.Supa.ISupaRecord aRecord, Payee aPayee)
		{
			// The town comes from RmtdAdrLine2 when present, else from RmtdTwnNm. A postcode is
			// then prefixed, so "12345" and "Sampletown" give "12345 Sampletown". String
			// concatenation treats a null town as empty, and the result is passed through
			// Model.Trim.
			string townName = aRecord.GetValue ("RmtdAdrLine2") ?? aRecord.GetValue ("RmtdTwnNm");
			string postCode = aRecord.GetValue ("RmtdPstCd");

			if (!String.IsNullOrEmpty(postCode))
				townName = Model.Trim (postCode + " " + townName);

			aPayee.Name               = aRecord.GetValue ("RmtdNm");
			aPayee.NameSupplemental   = aRecord.GetValue ("RmtdNmMemo");
			aPayee.StreetName         = aRecord.GetValue ("RmtdAdrLine1");
			aPayee.TownName           = townName;

			aPayee.CountryCode        = aRecord.GetValue ("RmtdAcctCtry");
			aPayee.IBAN               = aRecord.GetValue ("RmtdAcctIBAN");
			aPayee.AcctNo             = aRecord.GetValue ("RmtdAcctNo");

			aPayee.BIC                = aRecord.GetValue ("RmtdAcctBIC");
			aPayee.BankCode           = aRecord.GetValue ("RmtdAcctBankCode");

			aPayee.BankName           = aRecord.GetValue ("RmtdAcctBankName");
			aPayee.BankStreetName     = aRecord.GetValue ("RmtdAcctBankAdrLine1");
			aPayee.BankTownName       = aRecord.GetValue ("RmtdAcctBankAdrLine2");

			aPayee.PaymtPurpose       = new SwiftTextLines (aRecord.GetValue ("RmtInf"));
			// The Payee's OID is not read from the record.
			aPayee.UserCategory       = _GetCategory (aRecord);
		}

		//----------------------------------------------------------------------------------------
		// Payer
		//----------------------------------------------------------------------------------------

		public static void PayerToJson(Payer aPayer, JsonObject js)
		{
			PayerToSupa(aPayer, new Galvira.Supa.SupaRecordJson(js));
		}

		public static void PayerToCsv(Payer aPayer, CsvValues csv)
		{
			PayerToSupa(aPayer, new Galvira.Supa.SupaRecordCsv(csv));
		}

		/// <summary>
		/// Only IBAN and BIC are written for a payer, with no national account number or bank code,
		/// and SupaToPayer reads the same pair back.
		/// </summary>
		public static void PayerToSupa(Payer aPayer, Galvira.Supa.ISupaRecord aRecord)
		{
			aRecord.SetValue ("Id", aPayer.OID.ToString());

			aRecord.SetValue ("RmtdNm", aPayer.Name);
			aRecord.SetValue ("RmtdAdrLine1", aPayer.StreetName);
			aRecord.SetValue ("RmtdAdrLine2", aPayer.TownName);

			aRecord.SetValue ("RmtdAcctCtry", aPayer.CountryCode);
			aRecord.SetValue ("RmtdAcctIBAN", aPayer.IBAN);
			aRecord.SetValue ("RmtdAcctBIC", aPayer.BIC);

			aRecord.SetValue ("MndtId", aPayer.MandateId);
			aRecord.SetDate ("MndtDtOfSgntr", aPayer.MandateDateOfSignature.ToDateTime());
			aRecord.SetValue ("MndtLclInstrm", aPayer.LocalInstrumentCode);

			aRecord.SetValue ("Category", aPayer.UserCategory);
			aRecord.SetValue ("Notes", aPayer.Notes);
		}

		public static Payer JsonToPayer(Model aModel, JsonObject js)
		{
			return SupaToPayer (aModel, new Galvira.Supa.SupaRecordJson(js));
		}

		public static Payer CsvToPayer(Model aModel, CsvValues csv)
		{
			return SupaToPayer (aModel, new Galvira.Supa.SupaRecordCsv(csv));
		}

		/// <summary>
		/// Unlike the other importers, this builds new objects: a Payee of type PayeeTypes.Payee
		/// holding the name, address and account, wrapped in a new Payer that carries the mandate
		/// data, category and notes. Town and postcode are merged as in SupaToPayee.
		/// </summary>
		public static Payer SupaToPayer(Model aModel, Galvira.Supa.ISupaRecord aRecord)
		{
			string townName = aRecord.GetValue ("RmtdAdrLine2") ?? aRecord.GetValue ("RmtdTwnNm");
			string postCode = aRecord.GetValue ("RmtdPstCd");

			if (!String.IsNullOrEmpty(postCode))
				townName = Model.Trim (postCode + " " + townName);

			Payee payee = new Payee (aModel, PayeeTypes.Payee);

			payee.Name            = aRecord.GetValue ("RmtdNm");
			payee.StreetName      = aRecord.GetValue ("RmtdAdrLine1");
			payee.TownName        = townName;
			payee.CountryCode     = aRecord.GetValue ("RmtdAcctCtry");
			payee.IBAN            = aRecord.GetValue ("RmtdAcctIBAN");
			payee.BIC             = aRecord.GetValue ("RmtdAcctBIC");

			// The object initializer assigns the mandate, category and notes properties after the
			// Payer constructor has run with the prepared payee.
			return new Payer (aModel, payee)
			{
				MandateId              = aRecord.GetValue ("MndtId"),
				MandateDateOfSignature = new SwiftDate (aRecord.GetDate ("MndtDtOfSgntr")),
				LocalInstrumentCode    = aRecord.GetValue ("MndtLclInstrm"),
				UserCategory           = _GetCategory (aRecord),
				Notes                  = aRecord.GetValue ("Notes"),
			};
		}

		//----------------------------------------------------------------------------------------
		// Invoice
		//----------------------------------------------------------------------------------------

		public static void InvoiceToJson(Invoice aInvoice, JsonObject js)
		{
			InvoiceToSupa(aInvoice, new Galvira.Supa.SupaRecordJson(js));
		}

		public static void InvoiceToCsv(Invoice aInvoice, CsvValues csv)
		{
			InvoiceToSupa(aInvoice, new Galvira.Supa.SupaRecordCsv(csv));
		}

		/// <summary>
		/// Writes the invoice fields unconditionally. The dunning charge and interest percent are
		/// written only when positive.
		/// </summary>
		public static void InvoiceToSupa(Invoice aInvoice, Galvira.Supa.ISupaRecord aRecord)
		{
			aRecord.SetValue ("Id", aInvoice.OID.ToString());

			aRecord.SetValue ("InvcTp", aInvoice.InvoiceTypeCode);
			aRecord.SetValue ("InvcSts", aInvoice.InvoiceStateCode);
			aRecord.SetValue ("InvcNm", aInvoice.Name);

			aRecord.SetValue ("CustNb", aInvoice.CustomerNumber);
			aRecord.SetValue ("InvcNb", aInvoice.InvoiceNumber);
			aRecord.SetDate ("InvcDt", aInvoice.InvoiceDate);

			aRecord.SetDecimal ("Amt", aInvoice.Amount);
			aRecord.SetValue ("AmtCcy", aInvoice.CurrencyCode);
			aRecord.SetDate ("DueDt", aInvoice.DueDate);

			aRecord.SetDecimal ("AmtPd", aInvoice.AmountPaid);

			// Dunning
			aRecord.SetDate ("DunningDt", aInvoice.DunningDate);
			aRecord.SetValue ("DunningLvl", aInvoice.DunningLevelCode);

			if (aInvoice.DunningCharge > 0.0M)
				aRecord.SetDecimal ("DunningChrg", aInvoice.DunningCharge);

			if (aInvoice.DunningInterestPercent > 0.0M)
				aRecord.SetDecimal ("DunningIntrst", aInvoice.DunningInterestPercent);

			// Misc.
			aRecord.SetValue ("Category", aInvoice.UserCategory);
			aRecord.SetValue ("Notes", aInvoice.Notes);
		}

		public static void JsonToInvoice(JsonObject js, Invoice aInvoice)
		{
			SupaToInvoice(new Galvira.Supa.SupaRecordJson(js), aInvoice);
		}

		public static void CsvToInvoice(CsvValues csv, Invoice aInvoice)
		{
			SupaToInvoice(new Galvira.Supa.SupaRecordCsv(csv), aInvoice);
		}

		/// <summary>
		/// The invoice type code (InvcTp) is not read back. A missing state defaults to "OPEN" and
		/// a missing currency to "EUR".
		/// </summary>
		public static void SupaToInvoice(Galvira.Supa.ISupaRecord aRecord, Invoice aInvoice)
		{
			aInvoice.InvoiceStateCode       = aRecord.GetValue ("InvcSts") ?? "OPEN";
			aInvoice.Name                   = aRecord.GetValue ("InvcNm");
			aInvoice.CustomerNumber         = aRecord.GetValue ("CustNb");
			aInvoice.InvoiceNumber          = aRecord.GetValue ("InvcNb");
			aInvoice.InvoiceDate            = aRecord.GetDate ("InvcDt");
			// The amount is stored unsigned, so -250 in the record becomes 250.
			aInvoice.Amount                 = Math.Abs (aRecord.GetDecimal ("Amt"));
			aInvoice.CurrencyCode           = aRecord.GetValue ("AmtCcy") ?? "EUR";
			aInvoice.DueDate                = aRecord.GetDate ("DueDt");
			aInvoice.AmountPaid             = aRecord.GetDecimal ("AmtPd");
			aInvoice.DunningDate            = aRecord.GetDate ("DunningDt");
			aInvoice.DunningLevelCode       = aRecord.GetValue ("DunningLvl");
			aInvoice.DunningCharge          = aRecord.GetDecimal ("DunningChrg");
			aInvoice.DunningInterestPercent = aRecord.GetDecimal ("DunningIntrst");

			aInvoice.UserCategory           = _GetCategory (aRecord);
			aInvoice.Notes                  = aRecord.GetValue ("Notes");
		}

		//----------------------------------------------------------------------------------------
		// AcctFile
		//----------------------------------------------------------------------------------------

		public static void FileToJson(AcctFile aFile, JsonObject js)
		{
			FileToSupa(aFile, new Galvira.Supa.SupaRecordJson(js));
		}

		public static void FileToCsv(AcctFile aFile, CsvValues csv)
		{
			FileToSupa(aFile, new Galvira.Supa.SupaRecordCsv(csv));
		}

		/// <summary>
		/// The file type falls back to the tag "SPDF" when the converter returns null. The creation
		/// time is written twice: CreDt via SetDate and CreDtTm as a JsonDate date-time string.
		/// SupaToFile reads CreDtTm first.
		/// </summary>
		public static void FileToSupa(AcctFile aFile, Galvira.Supa.ISupaRecord aRecord)
		{
			aRecord.SetValue ("Id", aFile.OID.ToString());

			Acct acct = aFile.Acct;

			if (acct != null)
			{
				aRecord.SetValue ("AcctId", acct.OID.ToString());
				aRecord.SetValue ("OwnrAcctCcy", acct.CurrencyCode);
				aRecord.SetValue ("OwnrAcctIBAN", acct.IBAN);
				aRecord.SetValue ("OwnrAcctNo", acct.AcctNo);
				aRecord.SetValue ("OwnrAcctBIC", acct.BIC);
				aRecord.SetValue ("OwnrAcctBankCode", acct.BankCode);
			}

			aRecord.SetValue ("FileTp", (AcctFileTypeConverter.GetTagName(aFile.FileType) ?? "SPDF"));
			aRecord.SetDate ("CreDt", aFile.FileDate);
			aRecord.SetValue ("CreDtTm", JsonDate.ToDateTimeString(aFile.FileDate));
			// The statement year and sequence number are written only when positive.
			if (aFile.StmtYear   > 0) aRecord.SetNumber ("ElctrncStmtYr", aFile.StmtYear);
			if (aFile.StmtNumber > 0) aRecord.SetNumber ("ElctrncSeqNb", aFile.StmtNumber);

			aRecord.SetValue ("ElctrncStmtId", aFile.DocumentID);
			aRecord.SetValue ("AddtlInf", aFile.FileAdditionalInfo);
			// IsAcknowledged is written as a boolean; SupaToFile maps it back to the
			// AcknowledgeStatus enum.
			aRecord.SetBool ("Ackd", aFile.IsAcknowledged);
			aRecord.SetValue ("FileTtl", aFile.FileTitle);
			aRecord.SetValue ("FileNm", aFile.FileName);
		}

		public static void JsonToFile(JsonObject js, AcctFile aFile)
		{
			SupaToFile(new Galvira.Supa.SupaRecordJson(js), aFile);
		}

		public static void CsvToFile(CsvValues csv, AcctFile aFile)
		{
			SupaToFile(new Galvira.Supa.SupaRecordCsv(csv), aFile);
		}

		public static void SupaToFile(Galvira.Supa.ISupaRecord aRecord, AcctFile aFile)
		{
			// A missing FileTp is read as "SPDF", matching the export default.
			AcctFileType fileType = AcctFileTypeConverter.FromTagName (aRecord.GetValue ("FileTp") ?? "SPDF");

			aFile.FileType       = fileType;
			// An Empty file needs no processing and is marked Processed straight away. Every other
			// type starts as Contained.
			aFile.Status         = ((fileType == AcctFileType.Empty) ? AcctFileStatus.Empty : AcctFileStatus.Contained);
			// When parsing CreDtTm yields DateTime.MinValue, CreDt is used instead.
			aFile.FileDate       = JsonDate.Parse (aRecord.GetValue ("CreDtTm")); // local time

			if (aFile.FileDate == DateTime.MinValue)
				aFile.FileDate       = aRecord.GetDate ("CreDt");

			aFile.FileTitle      = aRecord.GetValue ("FileTtl");
			aFile.FileName       = aRecord.GetValue ("FileNm");

			aFile.StmtYear       = aRecord.GetNumber ("ElctrncStmtYr");
			aFile.StmtNumber     = aRecord.GetNumber ("ElctrncSeqNb");
			aFile.DocumentID     = aRecord.GetValue ("ElctrncStmtId");
			aFile.FileAdditionalInfo = aRecord.GetValue ("AddtlInf");
			aFile.AcknowledgeStatus  = (aRecord.GetBool ("Ackd") ? AcctFileAcknowledgeStatus.IsAcknowledged : AcctFileAcknowledgeStatus.NotAcknowledged);
		}

		//----------------------------------------------------------------------------------------
		// AcctPortfItem
		//----------------------------------------------------------------------------------------

		public static void PortfItemToJson(AcctPortfItem aPortfItem, JsonObject js)
		{
			PortfItemToSupa(aPortfItem, new Galvira.Supa.SupaRecordJson(js));
		}

		public static void PortfItemToCsv(AcctPortfItem aPortfItem, CsvValues csv)
		{
			PortfItemToSupa(aPortfItem, new Galvira.Supa.SupaRecordCsv(csv));
		}

		/// <summary>
		/// Writes the owner account, identity and maturity, then quantity and prices only where
		/// set. The quantity type is not written; SupaToPortfItem infers it from DnmtnCcy.
		/// </summary>
		public static void PortfItemToSupa(AcctPortfItem aPortfItem, Galvira.Supa.ISupaRecord aRecord)
		{
			aRecord.SetValue ("Id", aPortfItem.OID.ToString());

			Acct acct = aPortfItem.Acct;

			if (acct != null)
			{
				aRecord.SetValue ("AcctId", acct.OID.ToString());
				aRecord.SetValue ("OwnrAcctNo", acct.AcctNo);
				aRecord.SetValue ("OwnrAcctBIC", acct.BIC);
				aRecord.SetValue ("OwnrAcctBankCode", acct.BankCode);
				aRecord.SetValue ("OwnrAcctCtry", acct.CountryCode);
			}

			aRecord.SetValue ("ISIN", aPortfItem.ISIN);
			aRecord.SetValue ("Desc", aPortfItem.Name);
			aRecord.SetValue ("DnmtnCcy", aPortfItem.QuantityCurrency);
			// The maturity date is written even when unset, unlike the investment price date
			// below, which is checked with IsNull first.
			aRecord.SetDate ("MtrtyDt", aPortfItem.MaturityDate.ToDateTime());

			if (aPortfItem.InterestRate != 0.0M)
			{
				aRecord.SetDecimal ("IntrstRate", aPortfItem.InterestRate);
			}

			if (aPortfItem.QuantityType != SwiftQuantityType.Undefined)
			{
				aRecord.SetDecimal ("Qty", aPortfItem.Quantity);
			}

			// The price block, including PricTp, is written only when at least one of the two
			// prices is nonzero. Each price then brings its own currency and date.
			if (aPortfItem.PriceInvest != 0.0M || aPortfItem.PriceCurrent != 0.0M)
			{
				if (aPortfItem.PriceType != SwiftPriceType.Undefined)
					aRecord.SetValue ("PricTp", aPortfItem.PriceType.ToToken());

				if (aPortfItem.PriceInvest != 0.0M)
				{
					aRecord.SetDecimal ("PricInvst", aPortfItem.PriceInvest);
					aRecord.SetValue ("PricInvstCcy", aPortfItem.PriceInvestCurrency);

					if (!aPortfItem.PriceInvestDate.IsNull)
						aRecord.SetDate  ("PricInvstDt", aPortfItem.PriceInvestDate.ToDateTime());
				}

				if (aPortfItem.PriceCurrent != 0.0M)
				{
					aRecord.SetDecimal ("PricCur", aPortfItem.PriceCurrent);
					aRecord.SetValue ("PricCurCcy", aPortfItem.PriceCurrentCurrency);

					if (!aPortfItem.PriceCurrentDate.IsNull)
						aRecord.SetDate  ("PricCurDt", aPortfItem.PriceCurrentDateTime);
				}
			}
		}

		public static void JsonToPortfItem(JsonObject js, AcctPortfItem aPortfItem)
		{
			SupaToPortfItem(new Galvira.Supa.SupaRecordJson(js), aPortfItem);
		}

		public static void CsvToPortfItem(CsvValues csv, AcctPortfItem aPortfItem)
		{
			SupaToPortfItem(new Galvira.Supa.SupaRecordCsv(csv), aPortfItem);
		}

		/// <summary>
		/// Reads identity and maturity, infers the quantity type, chooses a price type, then reads
		/// both price groups unconditionally.
		/// </summary>
		public static void SupaToPortfItem(Galvira.Supa.ISupaRecord aRecord, AcctPortfItem aPortfItem)
		{
			aPortfItem.ISIN     = aRecord.GetValue ("ISIN");
			aPortfItem.Name     = aRecord.GetValue ("Desc");
			aPortfItem.MaturityDate = new SwiftDate (aRecord.GetDate ("MtrtyDt"));
			aPortfItem.InterestRate = aRecord.GetDecimal ("IntrstRate");

			bool hasQuantity  = aRecord.HasValue("Qty");
			string quantCcy   = aRecord.GetValue ("DnmtnCcy");

			// With a Qty field, a denomination currency means a face amount (FAMT) in that
			// currency, and no currency means units (UNIT). Without Qty, Quantity, QuantityType
			// and QuantityCurrency keep their previous values.
			if (hasQuantity)
			{
				aPortfItem.Quantity = aRecord.GetDecimal ("Qty");

				if (String.IsNullOrEmpty(quantCcy))
				{
					aPortfItem.QuantityType = SwiftQuantityType.UNIT;
				}
				else
				{
					aPortfItem.QuantityType     = SwiftQuantityType.FAMT;
					aPortfItem.QuantityCurrency = quantCcy;
				}
			}

			SwiftPriceType priceType = SwiftPriceTypeExtensions.FromToken (aRecord.GetValue("PricTp"));

			// Without a PricTp token, FAMT holdings get a percentage price (PRCT) and UNIT
			// holdings an actual price (ACTU). Any other quantity type leaves the price type
			// Undefined. Because the switch reads aPortfItem.QuantityType, a record without Qty
			// uses the type already on the item.
			if (priceType == SwiftPriceType.Undefined)
			{
				switch (aPortfItem.QuantityType)
				{
					case SwiftQuantityType.FAMT:
						priceType = SwiftPriceType.PRCT;
						break;
					case SwiftQuantityType.UNIT:
						priceType = SwiftPriceType.ACTU;
						break;
				}
			}

			aPortfItem.PriceType = priceType;

			aPortfItem.PriceInvest            = aRecord.GetDecimal ("PricInvst");
			aPortfItem.PriceInvestCurrency    = aRecord.GetValue   ("PricInvstCcy");
			aPortfItem.PriceInvestDate        = new SwiftDate (aRecord.GetDate ("PricInvstDt"));

			aPortfItem.PriceCurrent           = aRecord.GetDecimal ("PricCur");
			aPortfItem.PriceCurrentCurrency   = aRecord.GetValue   ("PricCurCcy");
			aPortfItem.PriceCurrentDateTime   = aRecord.GetDate ("PricCurDt");
		}

		//----------------------------------------------------------------------------------------
		//----------------------------------------------------------------------------------------

		private static string _StripCRLF(string s)
		{
			// Replacing "\r\n" first turns each CRLF pair into a single space, so "a\r\nb" becomes
			// "a b" rather than "a  b". Lone CR or LF characters each become one space, and null
			// is returned unchanged.
			if (s != null)
			{
				s = s.Replace ("\r\n", " ");
				s = s.Replace ('\r', ' ');
				s = s.Replace ('\n', ' ');
			}

			return (s);
		}

		private static string _GetCategory(Galvira.Supa.ISupaRecord aRecord)
		{
			// Get main category and merge the subcategory
			string cat = aRecord.GetValue ("Category");
			string sub = aRecord.GetValue ("_SubCategory");

			// The subcategory is appended only when both parts are non-empty. "Food" with "Lunch"
			// gives "Food:Lunch"; a subcategory without a main category is dropped.
			if (!String.IsNullOrEmpty(cat) && !String.IsNullOrEmpty(sub))
				cat = cat + ":" + sub;

			return cat;
		}
	}
}
