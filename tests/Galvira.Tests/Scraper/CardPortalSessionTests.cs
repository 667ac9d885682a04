using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Galvira.FinModel;
using Galvira.Json;
using Galvira.Scraper;
using Galvira.Sepa;
using Galvira.Stubs.ScraperBank;
using Xunit;

namespace Galvira.Tests
{
	public class CardPortalSessionTests
	{
		const string CARDNO = "1234561234567890";

		static JsonObject _Credential(string sUserID, string sPassword)
		{
			var js = new JsonObject();
			js[ScraperSession.CREDENTIAL_USERID] = sUserID;
			js[ScraperSession.CREDENTIAL_PASSWORD] = sPassword;
			return js;
		}

		/// <summary>
		/// The FirstData session against the stand-in portal, behind the licence check (OnLogin,
		/// OnDownload*): login, the card list with its balance, the bookings since a date.
		/// </summary>
		[Fact]
		public void SessionLogsInListsCardsAndReadsTransactions()
		{
			DateTime tToday = DateTime.Today;
			using (var aPortal = new CardPortalServer("kunde42", "geheim"))
			{
				aPortal.AddCard(CARDNO, "EUR", 1149.90m, tToday.AddDays(-1));
				aPortal.AddBooking(CARDNO, tToday.AddDays(-40), tToday.AddDays(-39), "Alte Buchung", 10m);
				aPortal.AddBooking(CARDNO, tToday.AddDays(-5), tToday.AddDays(-4), "Tankstelle Musterstadt", 49.90m);
				aPortal.AddBooking(CARDNO, tToday.AddDays(-3), tToday.AddDays(-2), "Gutschrift Reisebuero", -1020.00m);

				// The contact's login URL is the setting that points the session at the portal.
				var aContact = new ScraperContactFirstData { LoginURL = aPortal.LoginUrl };
				using (var aSession = (ScraperSessionFirstData)aContact.CreateSession())
				{
					SepaAccount[] vAccts;
					ScraperResult aResult = aSession.OnLogin(out vAccts, _Credential("kunde42", "geheim"));
					Assert.True(aResult.IsSuccess, aResult.DisplayText);

					// the card list: one card, masked as the card details keep it
					Assert.Equal(new[] { "123456******7890" }, aSession.UserCardDetails.Select(c => c.GetIfNotEmpty("MaskedCardNumber")));

					var aAcct = new SepaAccount { OtherId = CARDNO };
					SepaBalance[] vBalances;
					Assert.True(aSession.OnDownloadBalances(out vBalances, aAcct).IsSuccess);
					Assert.Equal(-1149.90m, vBalances.Single().Value);
					Assert.Equal("EUR", vBalances[0].Amount.Currency);

					SepaStatement aStmt;
					aResult = aSession.OnDownloadStatement(out aStmt, aAcct, tToday.AddDays(-30));
					Assert.True(aResult.IsSuccess, aResult.DisplayText);
					var vEntries = aStmt.Entries.OrderBy(e => e.BookingDate).ToArray();
					Assert.Equal(new[] { -49.90m, 1020.00m }, vEntries.Select(e => e.Amount.Value));
					Assert.Equal(tToday.AddDays(-4), vEntries[0].BookingDate);
					Assert.Equal("Tankstelle Musterstadt", vEntries[0].TransactionDetails[0].RemittanceInformation);
					Assert.Equal(tToday.AddDays(-5), vEntries[0].TransactionDetails[0].TransactionDateTime);

					aSession.OnLogout();
				}
			}
		}

		/// <summary>
		/// The wallet's card contact, connected behind the scraper licence check: its session logs in
		/// with OnLogin, the step the session's Login takes after the check, and is kept in the
		/// logged-in state Login leaves it in; the contact then holds it as its OnConnect does.
		/// </summary>
		sealed class CardContact : OnlineContactScraper
		{
			public CardContact(Model aModel, IScraperContact aScraperContact)
				: base(aModel, new OnlineContactData(aModel), aScraperContact) { }

			protected override bool OnConnect(IList<Acct> vAcctList)
			{
				var aSession = (ScraperSession)ScraperContact.CreateSession();
				SepaAccount[] vAccts;
				if (!aSession.OnLogin(out vAccts, _Credential("kunde42", "geheim")).IsSuccess)
					return false;
				JsonObject js = aSession.Save();
				js["m_nState"] = (int)ScraperSessionState.LoggedIn;
				aSession.Load(js);
				ScraperSession = aSession;
				return true;
			}
		}

		/// <summary>
		/// Send/receive of a scraped card account (the console's script on its unattended docket):
		/// the portal's balance becomes the account's online balance, its statement a file of the account.
		/// </summary>
		[Fact]
		public void SendRecvBringsTheCardBalanceAndStatementIntoTheWallet()
		{
			const string CARD = "5232420410001234"; // a FirstData product's card number
			DateTime tToday = DateTime.Today;
			using (var aPortal = new CardPortalServer("kunde42", "geheim"))
			using (var aConsole = FinModelTestConsole.Open(FinModelTestConsole.NewFolder()))
			{
				aPortal.AddCard(CARD, "EUR", 312.45m, tToday.AddDays(-1));
				aPortal.AddBooking(CARD, tToday.AddDays(-9), tToday.AddDays(-8), "Hotel Seeblick", 280.00m);
				aPortal.AddBooking(CARD, tToday.AddDays(-4), tToday.AddDays(-3), "Buchhandlung", 32.45m);
				aPortal.AddStatement(CARD, tToday.AddDays(-2));

				Model aModel = aConsole.Model;
				var aContact = new CardContact(aModel, new ScraperContactFirstData { LoginURL = aPortal.LoginUrl }) { ContactName = "Karte" };
				Assert.True(aModel.Contacts.AddContact(aContact));
				Acct aAcct = new Acct(aModel, AcctTypes.CreditCard) { AcctNo = CARD, CurrencyCode = "EUR", CountryCode = "DE", AcctName = "Kreditkarte" };
				aModel.Accts.Add(aAcct);
				aAcct.Contact = aContact;

				OnlineScript aScript = OnlineScript.CreateSendReceiveAcctsScript(aModel, new[] { aAcct }, OnlineSendReceiveFlags.Balances | OnlineSendReceiveFlags.Files);
				new OnlineDocketUnattended().RunScript(aScript, null);
				aScript.AwaitScript();

				Assert.Equal(-312.45m, aAcct.OnlineBalanceValue);
				Assert.Equal(tToday.AddDays(-1), aAcct.OnlineBalanceDate);
				AcctFile aFile = aAcct.Files.GetFiles().Single();
				Assert.Equal(AcctFileType.StmtPDF, aFile.FileType);
				Assert.Equal(AcctFileStatus.Contained, aFile.Status);
				Assert.Equal(tToday.AddDays(-2), aFile.FileDate);
				var aPdf = new MemoryStream();
				Assert.True(AcctFiles.ExportFile(aFile, aPdf));
				string sPdf = Encoding.GetEncoding(1252).GetString(aPdf.ToArray());
				Assert.StartsWith("%PDF", sPdf);
				Assert.Contains("(Saldo 312,45 EUR)", sPdf);
				aConsole.Close();
			}
		}

		/// <summary>A wrong password ends in the portal's error text as a login failure; Login itself stays behind the licence.</summary>
		[Fact]
		public void WrongPasswordIsLoginFailureAndLoginNeedsLicence()
		{
			using (var aPortal = new CardPortalServer("kunde42", "geheim"))
			{
				var aContact = new ScraperContactFirstData { LoginURL = aPortal.LoginUrl };
				using (var aSession = (ScraperSessionFirstData)aContact.CreateSession())
				{
					SepaAccount[] vAccts;
					ScraperResult aResult = aSession.OnLogin(out vAccts, _Credential("kunde42", "falsch"));
					Assert.Equal(ScraperResultCode.LoginFailure, aResult.Code);
					Assert.Equal("Benutzerkennung oder Passwort ist nicht korrekt.", aResult.DisplayText);

					// without a licence token the public Login refuses before any request
					Assert.False(ScraperLicense.HaveValidLicense);
					Assert.Throws<ApplicationException>(() => aSession.Login(_Credential("kunde42", "geheim")));
					Assert.Equal(ScraperSessionState.Null, aSession.State);
				}
			}
		}
	}
}
