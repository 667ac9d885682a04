/*
 * Runs the jobs of the console mode against a real wallet: accounts are added, statements imported
 * from MT940, camt.053 and QIF, and statements, accounts and payments exported to CSV, camt.052
 * and QIF. It also covers SEPA pain.001 and DTAZV payment imports, category rules and totals,
 * standing orders, payees, portfolio transactions and payment schemas. xUnit builds a new instance
 * for each test, so each test gets its own folder and console from the constructor, and Dispose
 * closes them afterwards. The helpers AddAcct and AddAcctWithStmt build the shared starting state.
 * The MT940 and camt.053 constants describe the same account, so their balances chain from one
 * import to the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Galvira.FinModel;
using Galvira.Sepa;
using Xunit;

namespace Galvira.Tests
{
	/// <summary>
	/// The jobs the console mode runs, behind its business licence check: each through the
	/// import/export step that ModelConsole's action calls, on a wallet the console opened.
	/// </summary>
	public class FinModelJobTests : IDisposable
	{
		/// <summary>
		/// German IBAN layout: country code, two check digits, the eight-digit bank code 37040044
		/// and the ten-digit account 0532013000. The MT940 :25: field and the DTAZV records name
		/// the same pair, so those imports find this account.
		/// </summary>
		public const string IBAN = "DE89370400440532013000";

		/// <summary>
		/// Temporary folder that holds the wallet and every file a test writes or reads through
		/// FilePath.
		/// </summary>
		private readonly string m_sFolder;
		private readonly FinModelTestConsole m_aConsole;

		/// <summary>
		/// A fresh folder per instance keeps the wallets of different tests apart, so no test sees
		/// accounts or entries added by another.
		/// </summary>
		public FinModelJobTests()
		{
			m_sFolder = FinModelTestConsole.NewFolder();
			m_aConsole = FinModelTestConsole.Open(m_sFolder);
		}

		/// <summary>
		/// Close comes before Dispose, matching the order the tests use themselves when they reopen
		/// a wallet.
		/// </summary>
		public void Dispose()
		{
			m_aConsole.Close();
			m_aConsole.Dispose();
		}

		/// <summary>
		/// Reads through to the console, so a test that opens a second console must use that
		/// console's own Model instead of this one.
		/// </summary>
		private Model Model => m_aConsole.Model;

		private string FilePath(string sName) => Path.Combine(m_sFolder, sName);

		/// <summary>A giro account as the account dialog makes one.</summary>
		private Acct AddAcct(string sIBAN = IBAN, string sName = "Girokonto")
		{
			Acct aAcct = new Acct(Model, AcctTypes.Bank);
			aAcct.IBAN = sIBAN;
			aAcct.CountryCode = "DE";
			// For the default IBAN this gives "37040044", as the persistence test checks.
			aAcct.BankCode = SepaIBAN.GetGermanBankCode(sIBAN);
			// The IBAN's ten-digit account "0532013000" becomes "532013000" once the leading zero
			// is dropped.
			aAcct.AcctNo = SepaIBAN.GetGermanAcctNo(sIBAN).TrimStart('0');
			aAcct.CurrencyCode = "EUR";
			aAcct.AcctName = sName;
			aAcct.AcctHolderName = "Max Muster";
			Model.Accts.Add(aAcct);
			return aAcct;
		}

		[Fact]
		public void AccountAddedIsKeptInTheWallet()
		{
			AddAcct();
			// Closing saves the wallet, so the second console opened on the same folder reads the
			// account back from storage.
			m_aConsole.Close();

			using (var aConsole = FinModelTestConsole.Open(m_sFolder))
			{
				Acct aAcct = aConsole.Model.Accts.FindAcct(IBAN);
				Assert.NotNull(aAcct);
				Assert.Equal("Girokonto", aAcct.AcctName);
				Assert.Equal("37040044", aAcct.BankCode);
				aConsole.Close();
			}
		}
			/// <summary>
			/// Opening balance 1000,00 credit, one credit of 2500,00 and one debit of 150,25,
			/// closing 3349,75 = 1000 + 2500 − 150.25.
			/// </summary>
			public const string MT940 =
			"\r\n:20:STARTUMS\r\n" +
			":25:37040044/0532013000\r\n" +
			":28C:00001/001\r\n" +
			":60F:C251201EUR1000,00\r\n" +
			":61:2512031203C2500,00NTRFNONREF\r\n" +
			":86:166?00GUTSCHRIFT?20SVWZ+Gehalt Dezember?32Firma GmbH\r\n" +
			":61:2512021202D150,25NMSCNONREF\r\n" +
			":86:106?00KARTENZAHLUNG?20SVWZ+Einkauf Markt?32Supermarkt Nord\r\n" +
			":62F:C251203EUR3349,75\r\n" +
			"-\r\n";

		/// <summary>
		/// Continues the MT940: its PRCD balance of 3349.75 is the MT940 closing balance, and its
		/// one debit of 1050.00 leads to CLBD 2299.75 = 3349.75 − 1050.
		/// </summary>
		public const string CAMT053 =
			"<?xml version='1.0' encoding='UTF-8'?>" +
			"<Document xmlns='urn:iso:std:iso:20022:tech:xsd:camt.053.001.02'><BkToCstmrStmt>" +
			"<GrpHdr><MsgId>CAMT-1</MsgId><CreDtTm>2025-12-05T06:00:00</CreDtTm></GrpHdr>" +
			"<Stmt><Id>STMT-1</Id><ElctrncSeqNb>2</ElctrncSeqNb><CreDtTm>2025-12-05T06:00:00</CreDtTm>" +
			"<Acct><Id><IBAN>" + IBAN + "</IBAN></Id><Ccy>EUR</Ccy><Ownr><Nm>Max Muster</Nm></Ownr><Svcr><FinInstnId><BIC>COBADEFFXXX</BIC></FinInstnId></Svcr></Acct>" +
			"<Bal><Tp><CdOrPrtry><Cd>PRCD</Cd></CdOrPrtry></Tp><Amt Ccy='EUR'>3349.75</Amt><CdtDbtInd>CRDT</CdtDbtInd><Dt><Dt>2025-12-03</Dt></Dt></Bal>" +
			"<Bal><Tp><CdOrPrtry><Cd>CLBD</Cd></CdOrPrtry></Tp><Amt Ccy='EUR'>2299.75</Amt><CdtDbtInd>CRDT</CdtDbtInd><Dt><Dt>2025-12-04</Dt></Dt></Bal>" +
			"<Ntry><Amt Ccy='EUR'>1050.00</Amt><CdtDbtInd>DBIT</CdtDbtInd><Sts>BOOK</Sts>" +
			"<BookgDt><Dt>2025-12-04</Dt></BookgDt><ValDt><Dt>2025-12-04</Dt></ValDt><AcctSvcrRef>REF-1</AcctSvcrRef>" +
			"<BkTxCd><Domn><Cd>PMNT</Cd><Fmly><Cd>ICDT</Cd><SubFmlyCd>ESCT</SubFmlyCd></Fmly></Domn><Prtry><Cd>NTRF+116+9310</Cd><Issr>DK</Issr></Prtry></BkTxCd>" +
			"<NtryDtls><TxDtls><Refs><EndToEndId>E2E-1</EndToEndId></Refs>" +
			"<RltdPties><Cdtr><Nm>Vermieter GmbH</Nm></Cdtr><CdtrAcct><Id><IBAN>DE02120300000000202051</IBAN></Id></CdtrAcct></RltdPties>" +
			"<RmtInf><Ustrd>Miete Dezember</Ustrd></RmtInf></TxDtls></NtryDtls>" +
			"</Ntry></Stmt></BkToCstmrStmt></Document>";

		[Fact]
		public void Mt940AndCamt053StatementsAreImportedIntoTheirAccount()
		{
			Acct aAcct = AddAcct();
			File.WriteAllText(FilePath("stmt.sta"), MT940);
			File.WriteAllText(FilePath("stmt.xml"), CAMT053);

			ImportExportResult aResult = new ImportExportMT940().ImportStmtFile(FilePath("stmt.sta"), Model);
			Assert.Equal(ImportExportResultCode.Success, aResult.ResultCode);
			// The two :61: lines of the MT940 become two entries, and the :62F: closing balance
			// sets the book balance.
			Assert.Equal(2, aAcct.Stmt.GetEntries().Length);
			Assert.Equal(3349.75m, aAcct.BookBalanceValue);

			aResult = new ImportExportCAMT(ImportExportCAMT.Provision.Import).ImportStmtFile(FilePath("stmt.xml"), Model);
			Assert.Equal(ImportExportResultCode.Success, aResult.ResultCode);
			AcctStmtEntry[] vEntries = aAcct.Stmt.GetEntries();
			// The camt entry is added to the two MT940 entries, and the book balance follows the
			// CLBD balance of the camt statement.
			Assert.Equal(3, vEntries.Length);
			AcctStmtEntry aRent = vEntries.Single(e => e.PaymtPurposeText == "Miete Dezember");
			Assert.Equal(1050m, aRent.Amount);
			Assert.True(aRent.Debit);
			Assert.Equal(2299.75m, aAcct.BookBalanceValue);
		}
			/// <summary>The account with the two MT940 entries, as -ImportMT940 leaves it.</summary>
		private Acct AddAcctWithStmt()
		{
			Acct aAcct = AddAcct();
			File.WriteAllText(FilePath("stmt.sta"), MT940);
			// Asserts the import inside the helper, so a failing MT940 import is reported here and
			// not as a wrong count later.
			Assert.Equal(ImportExportResultCode.Success, new ImportExportMT940().ImportStmtFile(FilePath("stmt.sta"), Model).ResultCode);
			return aAcct;
		}

		/// <summary>The statement entries -ExportStmt takes: masters, whole range.</summary>
		private static List<AcctStmtEntry> StmtForExport(Acct aAcct, out Galvira.Swift.SwiftBalance aOpening)
		{
			var vEntries = new List<AcctStmtEntry>();
			// Fills the list and returns the opening balance. The CSV, camt.052 and QIF export
			// tests all feed this same pair to their exporter.
			aOpening = aAcct.Stmt.Export(vEntries, DateTime.MinValue, DateTime.MinValue, AcctStmtEntrySplit.Master, false);
			return vEntries;
		}

		[Fact]
		public void Mt940IsNotImportedIntoAnAccountWithoutIbanAndNumber()
		{
			// No IBAN and an empty account number: nothing in the MT940 can match this account, so
			// every entry has to go to the giro account added after it.
			Acct aEmpty = new Acct(Model, AcctTypes.Bank);
			aEmpty.CurrencyCode = "EUR";
			aEmpty.AcctName = "Bargeld";
			aEmpty.AcctNo = "";
			Model.Accts.Add(aEmpty);
			Acct aAcct = AddAcctWithStmt();

			Assert.Empty(aEmpty.Stmt.GetEntries());
			Assert.Equal(2, aAcct.Stmt.GetEntries().Length);
		}

		[Fact]
		public void StatementCsvWrittenByExportIsImportedIntoAnotherAccount()
		{
			Acct aAcct = AddAcctWithStmt();
			Acct aOther = AddAcct("DE02120300000000202051", "Zweitkonto");

			Galvira.Swift.SwiftBalance aOpening;
			List<AcctStmtEntry> vEntries = StmtForExport(aAcct, out aOpening);
			// The CSV is checked for the debit's purpose text before it is read back, which shows
			// the exporter wrote the entry details and not only amounts.
			Assert.Equal(ImportExportResultCode.Success, new ImportExportSupa(true).ExportStmt(FilePath("stmt.csv"), aAcct, aOpening, vEntries).ResultCode);
			Assert.Contains("Einkauf Markt", File.ReadAllText(FilePath("stmt.csv")));

			// Imported straight into the second account, whatever account the file names; its two
			// entries must come back with amounts 150.25 and 2500 and exactly one debit.
			ImportExportResult aResult = new ImportExportSupa(true).ImportStmt(FilePath("stmt.csv"), aOther);
			Assert.Equal(ImportExportResultCode.Success, aResult.ResultCode);
			AcctStmtEntry[] vImported = aOther.Stmt.GetEntries();
			Assert.Equal(2, vImported.Length);
			Assert.Equal(new[] { 150.25m, 2500m }, vImported.Select(e => e.Amount).OrderBy(n => n));
			Assert.Single(vImported, e => e.Debit);
		}

		[Fact]
		public void AccountsAndCamtAreExportedToFiles()
		{
			Acct aAcct = AddAcctWithStmt();

			Assert.Equal(ImportExportResultCode.Success, new ImportExportSupa(true).ExportAccts(FilePath("accts.csv"), new[] { aAcct }).ResultCode);
			string sAccts = File.ReadAllText(FilePath("accts.csv"));
			Assert.Contains(IBAN, sAccts);
			Assert.Contains("Girokonto", sAccts);

			Galvira.Swift.SwiftBalance aOpening;
			List<AcctStmtEntry> vEntries = StmtForExport(aAcct, out aOpening);
			var aCamt = new ImportExportCAMT(ImportExportCAMT.Provision.ExportCamt052v02);
			// Exports with the camt.052 v02 provision, then parses the written file with the SEPA
			// reader to check the IBAN and both entries.
			ImportExportResult aResult = aCamt.ExportStmt(FilePath("stmt.camt.xml"), aAcct, aOpening, vEntries);
			Assert.True(aResult.IsSuccess, aResult.ErrorText);
			SepaDocument aDoc = SepaDocument.NewDocument(FilePath("stmt.camt.xml"));
			SepaStatement aStmt = ((SepaBankToCustomerMessage)aDoc.Message).Statements.Single();
			Assert.Equal(IBAN, aStmt.Account.IBAN.IBAN);
			Assert.Equal(2, aStmt.Entries.Count);
			// Math.Abs makes the check hold whether the debit is written with a sign or not.
			Assert.Equal(new[] { 150.25m, 2500m }, aStmt.Entries.Select(e => Math.Abs(e.Amount.Value)).OrderBy(n => n));
		}
			/// <summary>A pain.001 credit transfer from the account, as a bank or ERP writes one.</summary>
		private void WritePain001(string sFile)
		{
			var aPain = new SepaCreditTransferPaymentInitiation { MessageIdentification = "MSG-1", CreationDateTime = new DateTime(2025, 12, 1, 10, 0, 0) };
			aPain.InitiatingParty.Name = "Max Muster";
			var aPmtInf = (SepaCreditTransferPaymentInformation)aPain.NewPaymentInformation();
			aPmtInf.PaymentInformationIdentification = "PMT-1";
			aPmtInf.ServiceLevelCode = "SEPA";
			// Seven days ahead of today, so the execution date lies in the future on any day the
			// test runs.
			aPmtInf.RequestedExecutionDate = DateTime.Today.AddDays(7);
			aPmtInf.Debtor.Name = "Max Muster";
			// The debtor IBAN is the wallet account's IBAN, which is how the import finds the
			// account that receives the payment.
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
			// Wraps the message as pain.001.001.09 so the written bytes carry that message's
			// namespace.
			var aDoc = new SepaDocument(SepaMessageInfo.Create(SepaWellKnownMessageInfos.ZKA_Pain_001_001_09_GBIC_4), aPain);
			File.WriteAllBytes(sFile, aDoc.WriteDocumentData());
		}

		[Fact]
		public void SepaPaymentsAreImportedAndExported()
		{
			Acct aAcct = AddAcct();
			WritePain001(FilePath("paymts.xml"));

			string sError;
			// Loading and importing are two steps, as the console's import action does them;
			// sError holds the reason when loading fails.
			SepaDocument aDoc = Model.LoadSepaDocument(FilePath("paymts.xml"), out sError);
			Assert.NotNull(aDoc);
			ImportExportResult aResult = Model.ImportSepaPainDocument(aDoc, false);
			Assert.Equal(1, aResult.ItemsPorted);
			AcctPaymt aPaymt = aAcct.Paymts.Cast<AcctPaymt>().Single();
			Assert.Equal(1234.56m, aPaymt.Amount);
			Assert.Equal("Rechnung 4711", aPaymt.PaymtPurposeText);
			Assert.Equal(PaymtSchemeType.SepaCreditTransfer, aPaymt.SchemeType);

			// Selects all exportable payments, with batch slaves, across the whole date range, so
			// the single imported payment is included.
			var vPaymts = aAcct.Paymts.GetPaymts(AcctPaymtState.AllPaymtsForExport, BatchPaymtTypes.BatchSlave, DateTime.MinValue, DateTime.MaxValue);
			aResult = new ImportExportSupa(true).ExportPaymts(FilePath("paymts.csv"), vPaymts);
			Assert.True(aResult.IsSuccess, aResult.ErrorText);
			string sCsv = File.ReadAllText(FilePath("paymts.csv"));
			Assert.Contains("Erika Beispiel", sCsv);
			Assert.Contains("DE02120300000000202051", sCsv);
		}

		/// <summary>
		/// Pads or cuts a text to exactly n characters; null counts as empty, so A("US", 3) gives
		/// "US " and A(null, 2) gives two spaces.
		/// </summary>
		static string A(string s, int n) => (s ?? "").PadRight(n).Substring(0, n);
		/// <summary>
		/// Left-pads with zeros, so N(1, 15) gives fourteen zeros followed by 1.
		/// </summary>
		static string N(long v, int n) => v.ToString().PadLeft(n, '0');
		/// <summary>
		/// Four fixed 35-character fields, 140 characters in all; any field not passed is blank.
		/// </summary>
		static string Block(params string[] vs) => string.Concat(Enumerable.Range(0, 4).Select(i => A(i < vs.Length ? vs[i] : "", 35)));

		/// <summary>A DTAZV file (Q, one T, Z) from the account 37040044/0532013000 to a US payee.</summary>
		public static string Dtazv() =>
			"0256Q" + "37040044" + "0000012345" + Block("MAX MUSTER GMBH", "", "HAUPTSTR. 1", "50667 KOELN")
			+ "240301" + "01" + "240304" + "A" + "00" + "00000000" + A("", 68)
			+ "0768T" + "37040044" + "EUR" + "0532013000" + "000000"
			+ "00000000" + A("", 3) + "0000000000"
			+ A("CHASUS33XXX", 11) + A("US", 3) + Block("JPMORGAN CHASE BANK", "", "", "NEW YORK")
			+ A("US", 3) + Block("JOHN DOE INC", "", "5TH AVENUE", "NEW YORK")
			+ A("", 70)
			+ A("/123456789", 35) + "USD" + N(12345670, 17)
			+ Block("INVOICE 2024-17", "ORDER 99")
			+ "00" + "00" + "00" + "00" + A("", 25)
			+ "00" + "00"
			+ A("", 27) + A("", 35) + "0" + A("", 51) + "00"
			+ "0256Z" + N(12345, 15) + N(1, 15) + A("", 221);

		[Fact]
		public void DtazvRemittanceIsImportedIntoTheOrderingAccount()
		{
			Acct aAcct = AddAcct();
			// ASCII keeps one byte per character, so the fixed-width record lengths in the file
			// match the strings.
			File.WriteAllText(FilePath("ausland.dta"), Dtazv(), Encoding.ASCII);

			ImportExportResult aResult = new ImportExportDTAZV().ImportPaymtsFile(FilePath("ausland.dta"), Model);
			Assert.True(aResult.IsSuccess, aResult.ErrorText);
			Assert.Equal(1, aResult.ItemsPorted);
			AcctPaymt aPaymt = aAcct.Paymts.Cast<AcctPaymt>().Single();
			// The T record's 17-digit amount field holds 12345670, which the import reads as
			// 12345.67 with three decimal places.
			Assert.Equal(12345.67m, aPaymt.Amount);
			Assert.Equal("USD", aPaymt.CurrencyCode);
			Assert.Equal(PaymtSchemeType.DtazvCreditTransfer, aPaymt.SchemeType);
			Assert.Contains("INVOICE 2024-17", aPaymt.PaymtPurposeText);
		}
			[Fact]
		public void CategoriesAreAssignedByTheirRulesAndTotalled()
		{
			Acct aAcct = AddAcctWithStmt();
			Categories aCategories = Model.Categories;
			// In this rule ";" separates alternatives: the debit entry's purpose text matches
			// "Einkauf", and "Supermarkt" would match as well.
			var aSalary = new Category(Model, "Einnahmen:Gehalt") { Expression = "Gehalt" };
			var aFood = new Category(Model, "Haushalt:Lebensmittel") { Expression = "Einkauf;Supermarkt" };
			aCategories.AddCategory(aSalary);
			aCategories.AddCategory(aFood);

			aAcct.Stmt.CategorizeAll();
			AcctStmtEntry[] vEntries = aAcct.Stmt.GetEntries();
			Assert.Equal("Einnahmen:Gehalt", vEntries.Single(e => !e.Debit).UserCategory);
			Assert.Equal("Haushalt:Lebensmittel", vEntries.Single(e => e.Debit).UserCategory);

			var aTotals = new CategoryTotals(CategoryTotalsRange.Month);
			aTotals.Calculate(Model);
			// Any day in December selects the monthly segment that holds both MT940 entries.
			CategoryTotalsSegment aDecember = aTotals.GetSegment(new DateTime(2025, 12, 15));
			int nCount;
			Assert.Equal(2500m, aDecember.GetIncomeValue(out nCount, "Einnahmen:Gehalt"));
			Assert.Equal(1, nCount);
			// Asking for the parent "Haushalt" totals its subcategory "Haushalt:Lebensmittel" too,
			// and expenses come out negative: −150.25 from one entry.
			Assert.Equal(-150.25m, aDecember.GetExpenseValue(out nCount, "Haushalt"));
			Assert.Equal(1, nCount);
		}

		[Fact]
		public void StandingOrderMakesItsNextPayment()
		{
			Acct aAcct = AddAcct();
			var aGrab = new PaymtGrab(PaymtGrabSource.Text) { Name = "Vermieter GmbH", IBAN = "DE02120300000000202051", Amount = 850m, PaymtPurpose = new Galvira.Swift.SwiftTextLines("Miete") };
			var aSto = new AcctSto(Model, aGrab, PaymtSchemeType.SepaCreditTransfer);
			aSto.Acct = aAcct;
			aSto.CurrencyCode = "EUR";
			aSto.TimeUnit = AcctStoTimeUnit.Month;
			aSto.PeriodLen = 1;
			aSto.ExecDay = 1;
			// The first day of the following month, so the standing order's first execution always
			// lies ahead of today.
			DateTime tFirst = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(1);
			aSto.FirstScheduledDate = new Galvira.Swift.SwiftDate(tFirst);
			aAcct.Stos.Add(aSto);
			Assert.Equal(tFirst, aSto.NextScheduledDate.ToDateTime());

			Assert.True(AcctStos.CanMakePaymts(new[] { aSto }));
			// MakePaymts returns the payments it made and also adds them to the account; the test
			// checks that both hold the same object.
			ModelObjectList vMade = AcctStos.MakePaymts(new[] { aSto });
			AcctPaymt aPaymt = (AcctPaymt)vMade.Cast<ModelObject>().Single();
			Assert.Same(aPaymt, aAcct.Paymts.Cast<AcctPaymt>().Single());
			Assert.Equal(850m, aPaymt.Amount);
			Assert.Equal("DE02120300000000202051", aPaymt.IBAN);
			Assert.Equal(tFirst, aPaymt.ScheduledDate.ToDateTime());
			// Each payment made by a standing order keeps a link back to the order that produced
			// it.
			Assert.Same(aSto, aPaymt.OriginatingSto);
		}

		[Fact]
		public void StatementIsWrittenAsQif()
		{
			Acct aAcct = AddAcctWithStmt();
			Galvira.Swift.SwiftBalance aOpening;
			List<AcctStmtEntry> vEntries = StmtForExport(aAcct, out aOpening);
			ImportExportResult aResult = new ImportExportQuickenQIF().ExportStmt(FilePath("stmt.qif"), aAcct, aOpening, vEntries);
			Assert.True(aResult.IsSuccess, aResult.ErrorText);

			string[] vsLines = File.ReadAllLines(FilePath("stmt.qif"));
			Assert.StartsWith("!Type:Bank", vsLines[0]);
			// Amounts are written with a thousands separator and two decimals, and debits carry a
			// minus sign.
			Assert.Contains("T2,500.00", vsLines);
			Assert.Contains("T-150.25", vsLines);
			// One "^" closes each of the two entries.
			Assert.Equal(2, vsLines.Count(l => l == "^"));
		}

		[Fact]
		public void QifWithAnEmptyLineBeforeItsHeaderIsImported()
		{
			Acct aAcct = AddAcct();
			// The file starts with an empty line before "!Type:Bank", and the import must skip it
			// to find the header.
			File.WriteAllText(FilePath("stmt.qif"), "\r\n!Type:Bank\r\nD12/03/2025\r\nT-150.25\r\nPSupermarkt Nord\r\n^\r\n");

			ImportExportResult aResult = new ImportExportQuickenQIF().ImportStmt(FilePath("stmt.qif"), aAcct);
			Assert.True(aResult.IsSuccess, aResult.ErrorText);
			// The QIF amount −150.25 is stored as the positive amount 150.25.
			Assert.Equal(150.25m, aAcct.Stmt.GetEntries().Single().Amount);
		}

			[Fact]
		public void CategoryRulesHonourExcludedWordsAndPrefixes()
		{
			Categories aCategories = Model.Categories;
			// In this syntax "," separates alternatives and a trailing "*" matches a prefix, so
			// "ARALSTATION 4711" matches "Aral*" regardless of case.
			aCategories.AddCategory(new Category(Model, "Auto:Tanken") { Expression = "Tankstelle, Aral*" });
			// "-Tankstelle" excludes any text that contains that word, so "Einkauf Tankstelle
			// Nord" goes to the fuel rule and not to groceries.
			aCategories.AddCategory(new Category(Model, "Haushalt:Lebensmittel") { Expression = "Einkauf -Tankstelle" });

			Assert.Equal("Haushalt:Lebensmittel", aCategories.SuggestCategory("Einkauf Markt")?.FullName);
			Assert.Equal("Auto:Tanken", aCategories.SuggestCategory("Einkauf Tankstelle Nord")?.FullName);
			Assert.Equal("Auto:Tanken", aCategories.SuggestCategory("ARALSTATION 4711")?.FullName);
			// A text that no rule matches gets no suggestion at all, not a default category.
			Assert.Null(aCategories.SuggestCategory("Kino"));
		}

		[Fact]
		public void ImportsForAccountsNotInTheWalletChangeNothing()
		{
			// The only account is the second IBAN, so neither the DTAZV ordering account nor the
			// camt statement's IBAN is in the wallet.
			AddAcct("DE02120300000000202051", "Zweitkonto");
			File.WriteAllText(FilePath("ausland.dta"), Dtazv(), Encoding.ASCII);
			File.WriteAllText(FilePath("stmt.xml"), CAMT053);

			// The DTAZV ordering account and the camt statement's IBAN are not in the wallet.
			ImportExportResult aResult = new ImportExportDTAZV().ImportPaymtsFile(FilePath("ausland.dta"), Model);
			Assert.Equal(0, aResult.ItemsPorted);
			// The one DTAZV payment is either skipped or failed; the sum accepts both.
			Assert.Equal(1, aResult.ItemsSkipped + aResult.ItemsFailed);
			aResult = new ImportExportCAMT(ImportExportCAMT.Provision.Import).ImportStmtFile(FilePath("stmt.xml"), Model);
			// The camt import still reports success even though it finds no account for the
			// statement.
			Assert.True(aResult.IsSuccess, aResult.ErrorText);

			Acct aOther = Model.Accts.FindAcct("DE02120300000000202051");
			Assert.Empty(aOther.Paymts.Cast<AcctPaymt>());
			Assert.Empty(aOther.Stmt.GetEntries());
		}

		[Fact]
		public void IntradayCamt052EntriesWithoutDetailsArePending()
		{
			AddAcct();
			// Today's date puts the booking and value dates on the report day, so the entry is
			// intraday.
			string sToday = DateTime.Today.ToString("yyyy-MM-dd");
			string sCamt052 =
				"<?xml version='1.0' encoding='UTF-8'?>" +
				"<Document xmlns='urn:iso:std:iso:20022:tech:xsd:camt.052.001.02'><BkToCstmrAcctRpt>" +
				"<GrpHdr><MsgId>CAMT-52</MsgId><CreDtTm>" + sToday + "T06:00:00</CreDtTm></GrpHdr>" +
				"<Rpt><Id>RPT-1</Id><CreDtTm>" + sToday + "T06:00:00</CreDtTm>" +
				"<Acct><Id><IBAN>" + IBAN + "</IBAN></Id><Ccy>EUR</Ccy></Acct>" +
				"<Ntry><Amt Ccy='EUR'>42.00</Amt><CdtDbtInd>DBIT</CdtDbtInd><Sts>BOOK</Sts>" +
				"<BookgDt><Dt>" + sToday + "</Dt></BookgDt><ValDt><Dt>" + sToday + "</Dt></ValDt>" +
				"<BkTxCd><Prtry><Cd>NMSC+106</Cd><Issr>DK</Issr></Prtry></BkTxCd></Ntry>" +
				"</Rpt></BkToCstmrAcctRpt></Document>";
			// Parsed straight to the report message and converted without any account import, so
			// only the entry's status is tested.
			var aReport = (SepaBankToCustomerAccountReport)SepaDocument.NewDocument(new StringReader(sCamt052)).Message;

			var vEntries = new List<AcctStmtEntry>();
			Model.ConvertCamt052(aReport, vEntries);

			// An entry without transaction details is intraday as well, not booked.
			Assert.Equal(AcctStmtEntryStatus.Pending, Assert.Single(vEntries).BookingStatus);
		}

		[Fact]
		public void PayeeCollectsOnlyTheEntriesToItsIban()
		{
			// Gives the wallet three entries: two from MT940 and the camt debit whose creditor
			// IBAN the payee uses.
			AddAcctWithStmt();
			File.WriteAllText(FilePath("stmt.xml"), CAMT053);
			Assert.True(new ImportExportCAMT(ImportExportCAMT.Provision.Import).ImportStmtFile(FilePath("stmt.xml"), Model).IsSuccess);

			// A SEPA payee: IBAN, no domestic account number; the MT940 entries carry no account.
			Payee aPayee = new Payee(Model, PayeeTypes.Payee);
			aPayee.IBAN = "DE02120300000000202051";

			AcctStmtEntryList vEntries = aPayee.CollectStmtEntries();
			Assert.Equal("Miete Dezember", Assert.Single(vEntries.Entries).PaymtPurposeText);
		}

		[Fact]
		public void PortfolioTransactionsImportedAgainWithoutUpdatingAreSkipped()
		{
			Acct aAcct = new Acct(Model, AcctTypes.Portfolio);
			aAcct.AcctName = "Depot";
			Model.Accts.Add(aAcct);
			AcctPortfTxns aTxns = new AcctPortfTxns(Model, aAcct);
			// Builds new objects on every call, so the second import has to recognise a record
			// that matches one it already holds, not the same instance.
			Func<AcctPortfTxn[]> vDownload = () => new[] { new AcctPortfTxn(aAcct) { TransactionID = "TX-1", ISIN = "DE0005140008", Quantity = 10m } };

			// As ImportExport.ImportPortfTxns imports a file: a record already kept is skipped, not added again.
			Assert.Equal(1, aTxns.ImportDownload(vDownload(), false));
			// The false flag keeps existing records as they are: the repeated record adds nothing
			// and the count of new records is 0.
			Assert.Equal(0, aTxns.ImportDownload(vDownload(), false));
			Assert.Single(aTxns);
		}

		[Fact]
		public void PaymentSchemaOfAStatementEntryIsReadAsOne()
		{
			var aReader = System.Xml.XmlReader.Create(new StringReader(
				"<PaymtSchema Type='StmtEntry'><SchemaName>GiroOnline</SchemaName><Fields></Fields></PaymtSchema>"));
			// Moves the reader onto the PaymtSchema root element, where the Type attribute is
			// read, before ReadXml starts.
			aReader.MoveToContent();
			PaymtSchema aSchema = new PaymtSchema();
			aSchema.ReadXml(aReader);
			Assert.Equal(PaymtSchemaType.StmtEntry, aSchema.SchemaType);
		}
	}
}
