using System;
using System.Collections.Generic;
using System.Linq;
using Galvira.FinModel;
using Galvira.FinTS;
using Galvira.FinTS.Online;
using Galvira.Stubs.FinTS;
using Galvira.Swift;
using Xunit;

namespace Galvira.Tests
{
	/// <summary>
	/// -SendRecv against the FinTS stand-in (stubs/FinTSServer): a wallet opened by the console,
	/// with an online FinTS contact pointed at the stand-in and an account at it. The console's
	/// script (OnlineSendReceiveScript, unattended docket) runs up to the FinTS library's licence
	/// check (FinDialog.InitDialog wants a FinLicense token, which stays in force) and ends there
	/// with the library's answer; behind that check the test sends the order the contact builds
	/// (HKKAZ) as FinDialog does and lets the wallet take over the answer as the script does.
	/// EBICS: the wallet offers no EBICS contact outside the business variant, so -SendRecv stops there.
	/// </summary>
	public class SendRecvTests : IDisposable
	{
		private const string IBAN = "DE47120300000001234567";
		private const string PIN = "12345";

		private readonly FinTSServer m_aServer = new FinTSServer(new FinTSBank());
		private readonly FinModelTestConsole m_aConsole = FinModelTestConsole.Open(FinModelTestConsole.NewFolder());

		public void Dispose()
		{
			m_aConsole.Close();
			m_aConsole.Dispose();
			m_aServer.Dispose();
		}

		private Model Model => m_aConsole.Model;

		/// <summary>The contact's bank and user parameters, as the first dialog (HKIDN, HKVVB) gets them.</summary>
		private static FinBanking _Synchronise(FinContact aContact)
		{
			FinBanking aDialog = new FinBanking(aContact, new FinCredentialManager(PIN));
			FinMessage aMessage;
			FinProcPreparationOrder aVVB = FinTSJobTests._Init(aDialog, PIN, out aMessage);
			Assert.True(aMessage.Success, aMessage.BuildStatusText(true));
			aVVB.SetExecuted(aDialog);
			aContact.SecurityFunction = 942;
			return aDialog;
		}

		[Fact]
		public void SendRecvFetchesTheStatementIntoTheWalletBehindTheFinTSLicenceCheck()
		{
			// The contact as the new-contact panel leaves it: at the stand-in, synchronised, PIN kept.
			FinContact aFinContact = new FinContact(m_aServer.Address, "12030000", "test1");
			aFinContact["ProductRegisterNo"] = "GALVIRATEST";
			aFinContact["ProductVersion"] = "1.0";
			FinBanking aDialog = _Synchronise(aFinContact);
			OnlineContactFinTS aContact = Model.Contacts.FactoryFinTS.NewContact(aFinContact);
			Assert.True(Model.Contacts.AddContact(aContact));
			aContact.StorePin(PIN);
			Assert.Equal(OnlineContactStatus.Ready, aContact.Status);

			Acct aAcct = new Acct(Model, AcctTypes.Bank);
			aAcct.IBAN = IBAN;
			aAcct.CountryCode = "DE";
			aAcct.BankCode = "12030000";
			aAcct.AcctNo = "1234567";
			aAcct.CurrencyCode = "EUR";
			aAcct.AcctName = "Girokonto";
			Model.Accts.Add(aAcct);
			aAcct.Contact = aContact;
			Assert.True(aContact.SupportsStatement(aAcct));

			// -SendRecv Statements: the console's script on its unattended docket (ModelConsole._RunScript).
			OnlineScript aScript = OnlineScript.CreateSendReceiveAcctsScript(Model, new[] { aAcct }, OnlineSendReceiveFlags.Statements);
			new OnlineDocketUnattended().RunScript(aScript, null);
			aScript.AwaitScript();
			Assert.Equal(OnlineDocketIcon.Fatal, aScript.WorstDocketIcon); // the console answers RC_FATAL_FAILURE
			// The trace the wallet keeps of the run names the FinTS library's licence answer.
			Assert.Contains(aScript.SavedTrace.DocketItems, i => i.Icon == OnlineDocketIcon.Fatal && i.Text == "No valid Galvira FinTS API license token found!");
			Assert.Empty(aAcct.Stmt.GetEntries());

			// Behind the check: the order OnlineContactFinTS builds for the account (HKKAZ), sent as the dialog sends it ...
			bool fHistoryLost;
			DateTime tFrom = aAcct.GetDownloadStmtFromDate(aContact.MaxStatementHistory, out fHistoryLost);
			FinAcct aFinAcct = aFinContact.UPD.Cast<FinAcctInfo>().Single(a => a.IBAN == IBAN).Acct;
			FinAcctMvmtsSpecifiedPeriod aOrder = new FinAcctMvmtsSpecifiedPeriodBuilder(aFinContact)
				.Build(aFinAcct, false, new SwiftDate(FinUtil.ConvertToGermanTime(tFrom)), new SwiftDate(FinUtil.ConvertToGermanTime(DateTime.MinValue)), 0, null);
			FinMessage aMessage = new FinMessage(aFinContact.FinTSVersion);
			aMessage.AddOrder(aOrder);
			aMessage.Sign(aFinContact, FinSignerRole.SignerIsIssuer, aFinContact.SecurityFunction, PIN, null);
			FinTSJobTests._Exchange(aDialog, aMessage);
			aOrder.SetExecuted(aDialog);
			Assert.True(aOrder.Success, aMessage.BuildStatusText(true));

			// ... and the answer taken into the wallet as the contact and the script take it.
			var vEntries = new List<AcctStmtEntry>();
			SwiftBalance aBooked = null;
			foreach (SwiftStatement aStmt in aOrder.GetBooked())
				aBooked = ImportExportMT940.ConvertSwiftStmt(Model, aStmt, aAcct.CurrencyCode, vEntries);
			aAcct.Stmt.ImportDownloadNew(vEntries, aBooked, aBooked != null);

			AcctStmtEntry[] vStmt = aAcct.Stmt.GetEntries();
			Assert.Equal(new[] { -42.50m, 2500m }, vStmt.Select(e => e.Debit ? -e.Amount : e.Amount).OrderBy(n => n).ToArray());
			Assert.Equal(3457.50m, aAcct.BookBalanceValue);
		}

		[Fact]
		public void EbicsSendRecvStopsAtTheBusinessVariantItNeeds()
		{
			// EBICS contacts exist only in the business (and pay-check) variants; the test app's OEM
			// settings name neither, so the wallet has no EBICS factory to make a contact for the
			// stand-in with, and the console's -SendRecv answers with the licence it needs.
			Assert.True(ModelOEM.NoEBICS);
			Assert.Null(Model.Contacts.FactoryEBICS);
			Assert.Equal(ModelConsole.RC_BUSINESS_LICENSE_REQUIRED, m_aConsole.Execute(FinModelTestConsole.Args("-SendRecv Statements")));
		}
	}
}
