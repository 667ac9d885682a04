/*
 * Tests SEPA identifiers and ISO 20022 documents. The identifier tests cover IBAN, BIC and
 * creditor-ID rules, plus deriving a German IBAN from a bank code and account number. The document
 * tests build pain.001 and pain.008 messages in memory, write them with WriteDocumentData, and
 * parse them again through _ReadBack to compare fields. XML text is also parsed directly to check
 * a transaction-count mismatch, a camt.053 statement (also rewritten as version 08), and a
 * pain.002 status report. A last test loads card dummy data whose batches are ignored.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Galvira.Sepa;
using Xunit;

namespace Galvira.Tests
{
	public class SepaTests
	{
		/// <summary>
		/// This one German IBAN serves as a debtor, creditor and statement account throughout the
		/// tests.
		/// </summary>
		const string IBAN = "DE89370400440532013000";

		[Fact]
		public void IbanAndBicRulesWithCheckDigits()
		{
			Assert.True(SepaIBAN.IsValid(IBAN));
			// Only the check digits differ from IBAN, and the ISO 13616 mod-97 check rejects them.
			Assert.False(SepaIBAN.IsValid("DE88370400440532013000"));          // wrong check digits
			// At 21 characters this is one short of the 22 a German IBAN has.
			Assert.False(SepaIBAN.IsValid("DE8937040044053201300"));           // too short for DE
			// TryCapture accepts lowercase letters and grouping blanks, and normalises them before
			// the check.
			Assert.Equal("DE", SepaIBAN.TryCapture("de89 3704 0044 0532 0130 00").CountryCode);
			// An input with wrong check digits gives a null value from TryCapture, whereas the
			// constructor below throws.
			Assert.True(SepaIBAN.TryCapture("DE88 3704 0044 0532 0130 00").IsNull);
			Assert.Throws<SepaException>(() => new SepaIBAN("DE88370400440532013000"));
			Assert.Equal("DE89 3704 0044 0532 0130 00", SepaIBAN.Format(IBAN));
			// A German IBAN holds an 8-digit bank code after the check digits, followed by a
			// 10-digit account number. The account number "0532013000" comes back as "532013000"
			// without its leading zero.
			Assert.Equal("37040044", SepaIBAN.GetGermanBankCode(IBAN));
			Assert.Equal("532013000", SepaIBAN.GetGermanAcctNo(IBAN));
			// Building the IBAN goes the other way: the account number is padded back to 10 digits
			// and the check digits 89 are computed.
			Assert.Equal(IBAN, new SepaIBAN("DE", "37040044", "532013000").IBAN);

			Assert.True(SepaBIC.IsValid("COBADEFFXXX"));
			// A BIC may have 8 or 11 characters.
			Assert.True(SepaBIC.IsValid("COBADEFF"));
			// The first four characters, the bank code, must be letters.
			Assert.False(SepaBIC.IsValid("COBA1EFF"));                         // digit in the bank code
			// Under the strict check, a location code whose second character is "0" marks a test
			// BIC and is rejected.
			Assert.False(SepaBIC.IsValidStrict("COBADEF0"));                    // test BIC
			Assert.Equal("DE", new SepaBIC("cobadeffxxx").CountryCode);
			// An 8-character BIC equals the same BIC with the branch "XXX" appended.
			Assert.Equal(new SepaBIC("COBADEFF"), new SepaBIC("COBADEFFXXX"));

			Assert.True(SepaCreditorID.IsValid("DE98ZZZ09999999999"));
			Assert.False(SepaCreditorID.IsValid("DE97ZZZ09999999999"));              // wrong check digits
			// The three-character business code, letter case and blanks are all ignored when two
			// creditor IDs are compared.
			Assert.True(SepaCreditorID.SameCreditor("DE98ZZZ09999999999", "de98 abc 09999999999"));   // business code aside
		}

		[Fact]
		public void GermanIbanFromBankCodeAndAccountNumber()
		{
			var aGermanIBAN = new SepaGermanIBAN();
			// The rule ID found for the bank code is passed into DetermineIBAN.
			int nRule = aGermanIBAN.DetermineRuleID("37040044");
			Assert.Equal(SepaGermanIBANResult.OK, aGermanIBAN.DetermineIBAN("37040044", "532013000", nRule, out string sIBAN, out string sBIC));
			Assert.Equal(IBAN, sIBAN);
			// A 7-digit bank code gives Invalid, and the IBAN output is set to null.
			Assert.Equal(SepaGermanIBANResult.Invalid, aGermanIBAN.DetermineIBAN("3704004", "532013000", 0, out sIBAN, out sBIC));
			Assert.Null(sIBAN);
		}

		/// <summary>
		/// This writes the document to bytes and parses them into a new document, so every field
		/// checked afterwards has gone through XML and back.
		/// </summary>
		static SepaDocument _ReadBack(SepaDocument aDocument)
		{
			byte[] vb = aDocument.WriteDocumentData();
			return SepaDocument.NewDocument(vb);
		}

		[Fact]
		public void CreditTransferIsWrittenAsPainAndReadBack()
		{
			var aPain = new SepaCreditTransferPaymentInitiation { MessageIdentification = "MSG-1", CreationDateTime = new DateTime(2024, 3, 1, 10, 0, 0) };
			aPain.InitiatingParty.Name = "Max Muster";
			// as Model.ExportSepaFile names a service center
			aPain.InitiatingParty.OtherIdentification.Identification = "SRZ4711";
			aPain.InitiatingParty.OtherIdentification.SchemeNameProprietary = "SRZ";
			// The new payment block is added to PaymentInformations explicitly further down, after
			// it has been filled.
			var aPmtInf = (SepaCreditTransferPaymentInformation)aPain.NewPaymentInformation();
			aPmtInf.PaymentInformationIdentification = "PMT-1";
			aPmtInf.ServiceLevelCode = "SEPA";
			aPmtInf.RequestedExecutionDate = new DateTime(2024, 3, 4);
			aPmtInf.Debtor.Name = "Max Muster";
			aPmtInf.DebtorAccountIBAN = new SepaIBAN(IBAN);
			aPmtInf.DebtorAgentBIC = new SepaBIC("COBADEFFXXX");
			aPmtInf.ChargeBearer = SepaChargeBearer.SLEV;
			var aTx = (SepaCreditTransferTransactionInformation)aPmtInf.NewTransactionInformation();
			aTx.EndToEndId = "E2E-1";
			aTx.Amount = 1234.56m;
			aTx.AmountCurrency = "EUR";
			aTx.Creditor.Name = "Erika Beispiel";
			aTx.CreditorAccountIBAN = new SepaIBAN("DE02120300000000202051");
			aTx.RemittanceInformation = "Rechnung 4711";
			aPmtInf.TransactionInformations.Add(aTx);
			aPain.PaymentInformations.Add(aPmtInf);
			// The message info selects pain.001.001.09, and the read-back document reports this as
			// version 9.
			var aDoc = new SepaDocument(SepaMessageInfo.Create(SepaWellKnownMessageInfos.ZKA_Pain_001_001_09_GBIC_4), aPain);
			Assert.True(aPain.IsValid);
			// A credit-transfer pain maps to the EBICS order type CCT.
			Assert.Equal("CCT", aDoc.GetEbicsOrderType(false));

			SepaDocument aRead = _ReadBack(aDoc);
			Assert.Equal(SepaMessageType.CreditTransferPaymentInitiation, aRead.MessageType);
			Assert.Equal(9, aRead.MessageInfo.Version);
			var aReadPain = (SepaCreditTransferPaymentInitiation)aRead.Message;
			Assert.Equal("MSG-1", aReadPain.MessageIdentification);
			// The test never sets ControlSum; it comes back as the sum of the amounts, here the
			// single 1234.56.
			Assert.Equal(1234.56m, aReadPain.ControlSum);
			// Setting the other identification makes the initiating party come back as an
			// organisation ID.
			Assert.Equal(SepaPartyIdentification.Choice.OrgId, aReadPain.InitiatingParty.PartyChoice);
			Assert.Equal("SRZ4711", aReadPain.InitiatingParty.OtherIdentifications[0].Identification);
			var aReadPmtInf = (SepaCreditTransferPaymentInformation)aReadPain.PaymentInformations[0];
			Assert.Equal(new DateTime(2024, 3, 4), aReadPmtInf.RequestedExecutionDate);
			Assert.Equal(IBAN, aReadPmtInf.DebtorAccountIBAN.IBAN);
			Assert.Equal("COBADEFFXXX", aReadPmtInf.DebtorAgentBIC.BIC);
			Assert.Equal("SEPA", aReadPmtInf.ServiceLevelCode);
			var aReadTx = (SepaCreditTransferTransactionInformation)aReadPmtInf.TransactionInformations[0];
			Assert.Equal("E2E-1", aReadTx.EndToEndId);
			Assert.Equal(1234.56m, aReadTx.Amount);
			Assert.Equal("Erika Beispiel", aReadTx.Creditor.Name);
			Assert.Equal("DE02120300000000202051", aReadTx.CreditorAccountIBAN.IBAN);
			Assert.Equal("Rechnung 4711", aReadTx.RemittanceInformation);
		}

		[Fact]
		public void DirectDebitIsWrittenAsPainAndReadBack()
		{
			var aPain = new SepaDirectDebitPaymentInitiation { MessageIdentification = "MSG-2", CreationDateTime = new DateTime(2024, 3, 1) };
			aPain.InitiatingParty.Name = "Verein e.V.";
			var aPmtInf = (SepaDirectDebitPaymentInformation)aPain.NewPaymentInformation();
			aPmtInf.PaymentInformationIdentification = "PMT-2";
			aPmtInf.ServiceLevelCode = "SEPA";
			aPmtInf.LocalInstrumentCode = "CORE";
			// RCUR is the sequence type for a recurring direct debit.
			aPmtInf.SequenceType = "RCUR";
			aPmtInf.RequestedCollectionDate = new DateTime(2024, 3, 15);
			aPmtInf.Creditor.Name = "Verein e.V.";
			aPmtInf.CreditorAccountIBAN = new SepaIBAN(IBAN);
			aPmtInf.CreditorAgentBIC = new SepaBIC("COBADEFFXXX");
			aPmtInf.CreditorSchemeIdentification = "DE98ZZZ09999999999";
			var aTx = (SepaDirectDebitTransactionInformation)aPmtInf.NewTransactionInformation();
			aTx.EndToEndId = "BEITRAG-2024";
			aTx.Amount = 60m;
			aTx.AmountCurrency = "EUR";
			aTx.MandateIdentification = "M-0815";
			aTx.MandateDateOfSignature = new DateTime(2020, 1, 2);
			aTx.Debtor.Name = "Erika Beispiel";
			aTx.DebtorAccountIBAN = new SepaIBAN("DE02120300000000202051");
			aTx.DebtorAgentBIC = new SepaBIC("BYLADEM1001");
			aPmtInf.TransactionInformations.Add(aTx);
			aPain.PaymentInformations.Add(aPmtInf);
			var aDoc = new SepaDocument(SepaMessageInfo.Create(SepaWellKnownMessageInfos.ZKA_Pain_008_001_08_GBIC_4), aPain);
			Assert.True(aPain.IsValid);
			// A direct-debit pain maps to CDD.
			Assert.Equal("CDD", aDoc.GetEbicsOrderType(false));

			var aReadPain = (SepaDirectDebitPaymentInitiation)_ReadBack(aDoc).Message;
			var aReadPmtInf = (SepaDirectDebitPaymentInformation)aReadPain.PaymentInformations[0];
			Assert.Equal("DE98ZZZ09999999999", aReadPmtInf.CreditorSchemeIdentification);
			Assert.Equal("RCUR", aReadPmtInf.SequenceType);
			Assert.Equal("CORE", aReadPmtInf.LocalInstrumentCode);
			Assert.Equal(new DateTime(2024, 3, 15), aReadPmtInf.RequestedCollectionDate);
			var aReadTx = (SepaDirectDebitTransactionInformation)aReadPmtInf.TransactionInformations[0];
			Assert.Equal("M-0815", aReadTx.MandateIdentification);
			Assert.Equal(new DateTime(2020, 1, 2), aReadTx.MandateDateOfSignature);
			Assert.Equal("BYLADEM1001", aReadTx.DebtorAgentBIC.BIC);
			Assert.Equal(60m, aReadTx.Amount);
		}

		[Fact]
		public void InvalidDirectDebitIsReportedByValidation()
		{
			// The blank in "MSG 3" makes the message ID invalid.
			var aPain = new SepaDirectDebitPaymentInitiation { MessageIdentification = "MSG 3" };   // blank: no valid id
			var aPmtInf = (SepaDirectDebitPaymentInformation)aPain.NewPaymentInformation();
			aPmtInf.PaymentInformationIdentification = "PMT-3";
			aPmtInf.Creditor.Name = "Verein";
			aPmtInf.CreditorAccountIBAN = new SepaIBAN(IBAN);
			var aTx = (SepaDirectDebitTransactionInformation)aPmtInf.NewTransactionInformation();
			aTx.Debtor.Name = "Erika";
			aTx.DebtorAccountIBAN = new SepaIBAN("DE02120300000000202051");
			aTx.AmountCurrency = "EUR";
			aPmtInf.TransactionInformations.Add(aTx);
			aPain.PaymentInformations.Add(aPmtInf);

			var vErrors = new System.Collections.Generic.List<SepaException>();
			// Validate collects every error into the list instead of stopping at the first. The
			// empty string is the path prefix, and each error's Path ends with the element names
			// of the ISO 20022 XML.
			aPain.Validate(vErrors, "");
			string[] vsPaths = vErrors.Select(x => x.Path).ToArray();
			Assert.Contains(vsPaths, s => s.EndsWith("/GrpHdr/MsgId"));
			Assert.Contains(vsPaths, s => s.EndsWith("/PmtTpInf/SeqTp"));              // no sequence type
			// Amount is never set, so it stays zero and is reported.
			Assert.Contains(vsPaths, s => s.EndsWith("/Amt"));                         // amount zero
			// No mandate ID or signature date is set, and each is reported on its own path.
			Assert.Contains(vsPaths, s => s.EndsWith("/MndtRltdInf/MndtId"));          // no mandate
			Assert.Contains(vsPaths, s => s.EndsWith("/MndtRltdInf/DtOfSgntr"));
		}

		[Fact]
		public void PainWithWrongTransactionCountIsRejected()
		{
			// The group header says two transactions, the block holds one.
			string sXml =
				"<Document xmlns='urn:iso:std:iso:20022:tech:xsd:pain.001.001.03'><CstmrCdtTrfInitn>" +
				"<GrpHdr><MsgId>M</MsgId><CreDtTm>2024-03-01T10:00:00</CreDtTm><NbOfTxs>2</NbOfTxs><InitgPty><Nm>X</Nm></InitgPty></GrpHdr>" +
				"<PmtInf><PmtInfId>P</PmtInfId><PmtMtd>TRF</PmtMtd><NbOfTxs>1</NbOfTxs><ReqdExctnDt>2024-03-04</ReqdExctnDt>" +
				"<Dbtr><Nm>X</Nm></Dbtr><DbtrAcct><Id><IBAN>" + IBAN + "</IBAN></Id></DbtrAcct><DbtrAgt><FinInstnId><BIC>COBADEFF</BIC></FinInstnId></DbtrAgt>" +
				"<CdtTrfTxInf><PmtId><EndToEndId>E</EndToEndId></PmtId><Amt><InstdAmt Ccy='EUR'>1.00</InstdAmt></Amt>" +
				"<Cdtr><Nm>Y</Nm></Cdtr><CdtrAcct><Id><IBAN>DE02120300000000202051</IBAN></Id></CdtrAcct></CdtTrfTxInf></PmtInf>" +
				"</CstmrCdtTrfInitn></Document>";
			// Parsing checks the group header's NbOfTxs against the transactions actually present
			// and throws with code NbOfTxs.
			var x = Assert.Throws<SepaException>(() => SepaDocument.NewDocument(new StringReader(sXml)));
			Assert.Equal(SepaExceptionCode.NbOfTxs, x.ExceptionCode);
			// The same XML with the count corrected to 1 parses, which shows that the count alone
			// caused the rejection.
			Assert.Equal(SepaMessageType.CreditTransferPaymentInitiation,
				SepaDocument.NewDocument(new StringReader(sXml.Replace("<NbOfTxs>2</NbOfTxs>", "<NbOfTxs>1</NbOfTxs>"))).MessageType);
		}

		/// <summary>
		/// The opening balance, PRCD, is 1000.00 credit and the closing balance, CLBD, is 50.00
		/// debit. The one entry is 1050.00 debit, so 1000 − 1050 gives the −50 closing value the
		/// test expects.
		/// </summary>
		const string CAMT053 =
			"<?xml version='1.0' encoding='UTF-8'?>" +
			"<Document xmlns='urn:iso:std:iso:20022:tech:xsd:camt.053.001.02'><BkToCstmrStmt>" +
			"<GrpHdr><MsgId>CAMT-1</MsgId><CreDtTm>2024-03-02T06:00:00</CreDtTm></GrpHdr>" +
			"<Stmt><Id>STMT-1</Id><ElctrncSeqNb>12</ElctrncSeqNb><CreDtTm>2024-03-02T06:00:00</CreDtTm>" +
			"<FrToDt><FrDtTm>2024-03-01T00:00:00</FrDtTm><ToDtTm>2024-03-01T23:59:59</ToDtTm></FrToDt>" +
			"<Acct><Id><IBAN>" + IBAN + "</IBAN></Id><Ccy>EUR</Ccy><Ownr><Nm>Max Muster</Nm></Ownr><Svcr><FinInstnId><BIC>COBADEFFXXX</BIC></FinInstnId></Svcr></Acct>" +
			"<Bal><Tp><CdOrPrtry><Cd>PRCD</Cd></CdOrPrtry></Tp><Amt Ccy='EUR'>1000.00</Amt><CdtDbtInd>CRDT</CdtDbtInd><Dt><Dt>2024-02-29</Dt></Dt></Bal>" +
			"<Bal><Tp><CdOrPrtry><Cd>CLBD</Cd></CdOrPrtry></Tp><Amt Ccy='EUR'>50.00</Amt><CdtDbtInd>DBIT</CdtDbtInd><Dt><Dt>2024-03-01</Dt></Dt></Bal>" +
			"<Ntry><Amt Ccy='EUR'>1050.00</Amt><CdtDbtInd>DBIT</CdtDbtInd><Sts>BOOK</Sts>" +
			"<BookgDt><Dt>2024-03-01</Dt></BookgDt><ValDt><Dt>2024-03-01</Dt></ValDt><AcctSvcrRef>REF-1</AcctSvcrRef>" +
			"<BkTxCd><Domn><Cd>PMNT</Cd><Fmly><Cd>ICDT</Cd><SubFmlyCd>ESCT</SubFmlyCd></Fmly></Domn><Prtry><Cd>NTRF+116+9310</Cd><Issr>DK</Issr></Prtry></BkTxCd>" +
			"<NtryDtls><TxDtls><Refs><EndToEndId>E2E-1</EndToEndId></Refs>" +
			"<RltdPties><Cdtr><Nm>Vermieter GmbH</Nm></Cdtr><CdtrAcct><Id><IBAN>DE02120300000000202051</IBAN></Id></CdtrAcct></RltdPties>" +
			"<RmtInf><Ustrd>Miete Maerz</Ustrd></RmtInf></TxDtls></NtryDtls>" +
			"<AddtlNtryInf>SEPA-UEBERWEISUNG</AddtlNtryInf></Ntry>" +
			"</Stmt></BkToCstmrStmt></Document>";

		[Fact]
		public void Camt053IsParsedIntoStatementsBalancesAndEntries()
		{
			SepaDocument aDoc = SepaDocument.NewDocument(Encoding.UTF8.GetBytes(CAMT053));
			Assert.Equal(SepaMessageType.BankToCustomerStatement, aDoc.MessageType);
			// A camt.053 document maps to the EBICS order type C53.
			Assert.Equal("C53", aDoc.EbicsOrderType);
			var aMsg = (SepaBankToCustomerStatement)aDoc.Message;
			Assert.Single(aMsg.Statements);
			SepaStatement aStmt = aDoc.Statement;
			Assert.Equal("STMT-1", aStmt.Identification);
			Assert.Equal(12m, aStmt.ElectronicSequenceNumber);
			Assert.Equal(IBAN, aStmt.Account.IBAN.IBAN);
			Assert.Equal("Max Muster", aStmt.Account.Owner.Name);
			Assert.Equal("COBADEFFXXX", aStmt.Account.Servicer.BIC.BIC);

			Assert.Equal(2, aStmt.Balances.Count);
			Assert.Equal(1000m, aStmt.Balances.FindBalance(SepaBalanceType.PreviouslyClosedBooked).Value);
			SepaBalance aClosing = aStmt.Balances.FindBalance(SepaBalanceType.ClosingBooked);
			// A DBIT indicator turns the 50.00 amount into a negative value.
			Assert.Equal(-50m, aClosing.Value);
			Assert.Equal(new DateTime(2024, 3, 1), aClosing.Date);

			SepaStatementEntry aEntry = aStmt.Entries.Single();
			Assert.Equal(-1050m, aEntry.Amount.Value);
			Assert.Equal(SepaStatementEntryStatus.Booked, aEntry.StatusCode);
			Assert.Equal(new DateTime(2024, 3, 1), aEntry.BookingDate);
			Assert.Equal("ESCT", aEntry.TransactionCode.SubFamilyCode);
			// The bank transaction code is taken from the proprietary code, not from the domain
			// codes.
			Assert.Equal("NTRF+116+9310", aEntry.BankTransactionCode);
			Assert.Equal("SEPA-UEBERWEISUNG", aEntry.AdditionalEntryInformation);
			SepaTransactionDetails aTx = aEntry.TransactionDetails.Single();
			Assert.Equal("E2E-1", aTx.EndToEndId);
			Assert.Equal("Vermieter GmbH", aTx.Creditor.Name);
			Assert.Equal("DE02120300000000202051", aTx.CreditorAccount.IBAN.IBAN);
			Assert.Equal("Miete Maerz", aTx.RemittanceInformation);

			// The statement written as camt.053.001.08 reads back the same.
			var aDoc8 = new SepaDocument(SepaMessageInfo.Create(SepaWellKnownMessageInfos.ZKA_Camt_053_001_08), aMsg);
			SepaStatement aStmt8 = _ReadBack(aDoc8).Statement;
			Assert.Equal(-50m, aStmt8.Balances.FindBalance(SepaBalanceType.ClosingBooked).Value);
			Assert.Equal("Vermieter GmbH", aStmt8.Entries[0].TransactionDetails[0].Creditor.Name);
			Assert.Equal(SepaStatementEntryStatus.Booked, aStmt8.Entries[0].StatusCode);
		}

		[Fact]
		public void PaymentStatusReportIsRead()
		{
			string sXml =
				"<Document xmlns='urn:iso:std:iso:20022:tech:xsd:pain.002.001.03'><CstmrPmtStsRpt>" +
				"<GrpHdr><MsgId>STS-1</MsgId><CreDtTm>2024-03-01T10:00:00</CreDtTm><InitgPty><Id><OrgId><BICOrBEI>COBADEFFXXX</BICOrBEI></OrgId></Id></InitgPty></GrpHdr>" +
				"<OrgnlGrpInfAndSts><OrgnlMsgId>MSG-1</OrgnlMsgId><OrgnlMsgNmId>pain.001.001.03</OrgnlMsgNmId><GrpSts>PART</GrpSts></OrgnlGrpInfAndSts>" +
				"<OrgnlPmtInfAndSts><OrgnlPmtInfId>PMT-1</OrgnlPmtInfId><PmtInfSts>PART</PmtInfSts>" +
				"<TxInfAndSts><StsId>S1</StsId><OrgnlEndToEndId>E2E-1</OrgnlEndToEndId><TxSts>RJCT</TxSts>" +
				"<StsRsnInf><Orgtr><Nm>Bank</Nm></Orgtr><Rsn><Cd>AC04</Cd></Rsn><AddtlInf>Konto erloschen</AddtlInf></StsRsnInf>" +
				"<OrgnlTxRef><Amt><InstdAmt Ccy='EUR'>100.00</InstdAmt></Amt><ReqdExctnDt>2024-03-01</ReqdExctnDt>" +
				"<Cdtr><Nm>Erika Beispiel</Nm></Cdtr><CdtrAcct><Id><IBAN>DE02120300000000202051</IBAN></Id></CdtrAcct></OrgnlTxRef>" +
				"</TxInfAndSts></OrgnlPmtInfAndSts></CstmrPmtStsRpt></Document>";
			var aReport = (SepaPaymentStatusReport)SepaDocument.NewDocument(new StringReader(sXml)).Message;
			Assert.Equal("MSG-1", aReport.OriginalMessageIdentification);
			// The group status PART maps to PartiallyAccepted.
			Assert.Equal(SepaStatusCode.PartiallyAccepted, aReport.GetStatusCode());
			// The initiating party's BIC comes from the BICOrBEI element inside OrgId.
			Assert.Equal("COBADEFFXXX", aReport.InitiatingParty.BIC.BIC);
			SepaOriginalPaymentInformation aPmtInf = aReport.OriginalPaymentInformations.Single();
			Assert.Equal("PMT-1", aPmtInf.OriginalPaymentInformationIdentification);
			SepaOriginalTransactionInformation aTx = aPmtInf.OriginalTransactionInformations.Single();
			// The transaction status RJCT maps to Rejected, independently of the group status.
			Assert.Equal(SepaStatusCode.Rejected, aTx.GetStatusCode());
			Assert.Equal("E2E-1", aTx.OriginalEndToEndId);
			Assert.Equal("AC04", aTx.GetReasonInformation().StatusReasonCode);
			Assert.Equal("Konto erloschen", aTx.GetReasonInformation().AdditionalInformation);
			Assert.Equal("Bank", aTx.GetReasonInformation().StatusOriginator);
			Assert.Equal(100m, aTx.Amount);
			Assert.Equal("Erika Beispiel", aTx.Creditor.Name);
			Assert.Equal("DE02120300000000202051", aTx.CreditorAccountIBAN.IBAN);
		}

		[Fact]
		public void CardDummyDataWithNamedBatchLoadsWhenBatchesAreIgnored()
		{
			// The entry refers to batch "b1", which is also defined under "batches".
			string sJson =
				"{\"entries\":[{\"_Day\":3,\"_Batch\":\"b1\",\"_BatchID\":\"B-1\",\"Amt\":\"10.00\",\"AmtCcy\":\"EUR\",\"CdtDbtInd\":\"DBIT\"}]," +
				"\"batches\":{\"b1\":[{\"Amt\":\"10.00\",\"AmtCcy\":\"EUR\",\"CdtDbtInd\":\"DBIT\"}]}}";
			// BatchMode.Ignore loads the entry as given, without resolving its batch.
			var aDataSet = new Galvira.Supa.SupaDummyCCDataSet(Galvira.Json.JsonValue.Parse(sJson), Galvira.Supa.SupaDummyCCDataSet.BatchMode.Ignore);
			// The entry keeps its "_Day" field, here 3, when batches are ignored.
			Assert.Equal(3, aDataSet.Entries.Single().GetNumber("_Day"));
		}
	}
}
