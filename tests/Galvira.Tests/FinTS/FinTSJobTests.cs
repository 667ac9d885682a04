/*
 * Runs FinTS business transactions end to end against an in-process FinTSServer that holds a
 * FinTSBank. xUnit creates a new instance for each test and disposes it afterwards, so every test
 * gets its own server. Each test first calls _SetUpContact, which sends the HKIDN/HKVVB opening
 * message through _Init, applies the bank's answer to the contact and selects security function
 * 942. Later orders follow one pattern: build the order with a contact builder, add it to a
 * FinMessage, sign it with the PIN (and a TAN where needed), send it through _Exchange, then call
 * SetExecuted on the order so it takes over the answer. The assertions check both the parsed order
 * results and the server bank's own state, such as its executed transfers and bookings.
 */
using System;
using System.Linq;
using Galvira.FinTS;
using Galvira.FinTS.Online;
using Galvira.Swift;
using Galvira.Stubs.FinTS;
using Xunit;

namespace Galvira.Tests
{
	/// <summary>
	/// FinTS jobs against the stand-in bank (stubs/FinTSServer). FinDialog.InitDialog refuses to run
	/// without a licence token, so the tests begin behind it: they build the messages the dialog
	/// builds, sign them with the PIN and send them through FinMessage and FinCommServiceHttp, and
	/// let the orders take over the answers.
	/// </summary>
	public class FinTSJobTests : IDisposable
	{
		/// <summary>
		/// Created with each test instance; Dispose shuts it down after that test.
		/// </summary>
		private readonly FinTSServer m_aServer = new FinTSServer(new FinTSBank());

		public void Dispose() { m_aServer.Dispose(); }

		private FinContact _NewContact()
		{
			// The contact points at this instance's server address, so each test talks only to its
			// own server.
			FinContact aContact = new FinContact(m_aServer.Address, "12030000", "test1");
			// These entries are set before any message is built. FinTSSegmentTests shows that
			// BeginDialog refuses to start without ProductRegisterNo.
			aContact["ProductRegisterNo"] = "GALVIRATEST";
			aContact["ProductVersion"] = "1.0";
			return aContact;
		}

		/// <summary>Sends the message as FinDialog.InternalExecuteMessage does and evaluates the answer.</summary>
		internal static void _Exchange(FinDialog aDialog, FinMessage aMessage)
		{
			// Opens a new connection for every exchange: connect, one request and response,
			// disconnect. Each message is therefore its own round trip.
			FinCommServiceHttp aComm = new FinCommServiceHttp();
			aComm.Connect(aDialog.Contact.CommAddress, null, aDialog.Contact.CreateFilter());
			FinMessageBuffer aResp = aComm.SendReceive(aDialog, aMessage.GenerateReqMsgBuf(aDialog));
			aComm.Disconnect();
			// Parsing and evaluation run after the disconnect, on the response buffer already
			// received.
			aMessage.ParseRespMsgBuf(aDialog, aResp);
			// After this call the tests read Success, DialogTerminated and BuildStatusText from
			// the message.
			aMessage.EvaluateMessageResult(aDialog);
		}

		/// <summary>The first message of a standard dialog: HKIDN and HKVVB, signed with the PIN.</summary>
		internal static FinProcPreparationOrder _Init(FinDialog aDialog, string sPin, out FinMessage aMessage)
		{
			FinContact aContact = aDialog.Contact;
			// HKIDN version 2. Element 2 carries country and bank code, element 3 the user ID, and
			// elements 4 and 5 the fixed values set below.
			FinSegment aHKIDN = new FinSegment("HKIDN", 2);
			aHKIDN.SetStringElement(2, 1, aContact.CountryCode);
			aHKIDN.SetStringElement(2, 2, aContact.BankCode);
			aHKIDN.SetStringElement(3, 1, aContact.UserID);
			aHKIDN.SetStringElement(4, 1, "0");
			aHKIDN.SetIntegerElement(5, 1, 1);
			aMessage = new FinMessage(aContact.FinTSVersion);
			aMessage.AddOrder(new FinOrder(aHKIDN, null));
			// The preparation order is built from the contact's current BPD and UPD versions. It
			// is returned so that the caller can apply the bank's answer with SetExecuted.
			FinProcPreparationOrder aVVB = FinProcPreparationOrder.Build(aDialog, aContact.BPDVersion, aContact.UPDVersion);
			aMessage.AddOrder(aVVB);
			// Signing happens only after both orders are added. This first message uses security
			// function 999, while the later messages in this class use 942.
			aMessage.Sign(aContact, FinSignerRole.SignerIsIssuer, 999, sPin, null);
			// _Init does not check the result. Callers test aMessage.Success themselves, and the
			// wrong-PIN test relies on getting the failed message back.
			_Exchange(aDialog, aMessage);
			return aVVB;
		}

		private FinContact _SetUpContact(out FinBanking aDialog)
		{
			FinContact aContact = _NewContact();
			// The credential manager gets the same PIN that _Init signs with.
			aDialog = new FinBanking(aContact, new FinCredentialManager("12345"));
			FinMessage aMessage;
			FinProcPreparationOrder aVVB = _Init(aDialog, "12345", out aMessage);
			Assert.True(aMessage.Success, aMessage.BuildStatusText(true));
			// Without this call the contact stays without the bank's answer. The tests then read
			// BPD, UPD and the TAN process parameters from the contact, so it must come before any
			// other order is built.
			aVVB.SetExecuted(aDialog);
			// Set after the first exchange. Later messages sign with this value, and
			// FindTanProcessParameters(942) looks it up.
			aContact.SecurityFunction = 942;
			return aContact;
		}

		[Fact]
		public void NewPinTanContactGetsBankParametersAndAccounts()
		{
			FinBanking aDialog;
			FinContact aContact = _SetUpContact(out aDialog);

			Assert.Equal("Stand-in Bank", aContact.BPD.BankName);
			// The IBANs are compared as ordered arrays, so the UPD must keep the bank's account
			// order.
			FinAcctInfo[] vAccts = aContact.UPD.Cast<FinAcctInfo>().ToArray();
			Assert.Equal(new[] { "DE47120300000001234567", "DE27120300000007654321" }, vAccts.Select(a => a.IBAN).ToArray());
			Assert.Equal("Erika Mustermann", vAccts[0].AcctHolderName);
			Assert.True(vAccts[0].IsAllowed("HKKAZ"));
			Assert.Equal("SMS-TAN", aContact.TanBuilder.FindTanProcessParameters(942).Name);

			// The contact is kept in a contact folder and read back with its bank and user data.
			string sFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "galvira-fints-" + Guid.NewGuid().ToString("N"));
			try
			{
				FinContactFolder aFolder = new FinContactFolder(sFolder, null);
				aFolder.Add(aContact);
				// Single also asserts that Add stored exactly one contact and that enumeration
				// yields it as a FinContact.
				FinContact aStored = aFolder.Cast<FinContact>().Single();
				Assert.Equal(aContact.ContactGuid, aStored.ContactGuid);
				Assert.Equal(m_aServer.Address, aStored.CommAddress);
				Assert.Equal(942, aStored.SecurityFunction);
				Assert.Equal("Stand-in Bank", aStored.BPD.BankName);
				Assert.Equal(vAccts.Select(a => a.IBAN), aStored.UPD.Cast<FinAcctInfo>().Select(a => a.IBAN));
			}
			finally
			{
				System.IO.Directory.Delete(sFolder, true);
			}
		}

		private FinAcct _Giro(FinContact aContact)
		{
			// Takes the first UPD account. The transfer test pairs it with the server bank's
			// Accounts[0].
			return aContact.UPD.Cast<FinAcctInfo>().First().Acct;
		}

		[Fact]
		public void StatementIsFetchedAndParsed()
		{
			FinBanking aDialog;
			FinContact aContact = _SetUpContact(out aDialog);

			// This builder takes the period as DateTime, while the credit-card builder below takes
			// SwiftDate.
			FinAcctMvmtsSpecifiedPeriod aOrder = new FinAcctMvmtsSpecifiedPeriodBuilder(aContact)
				.Build(_Giro(aContact), new DateTime(2026, 12, 1), new DateTime(2026, 12, 13));
			FinMessage aMessage = new FinMessage(aContact.FinTSVersion);
			aMessage.AddOrder(aOrder);
			aMessage.Sign(aContact, FinSignerRole.SignerIsIssuer, aContact.SecurityFunction, "12345", null);
			_Exchange(aDialog, aMessage);
			// Must follow _Exchange: it moves the parsed answer into the order, so that Success
			// and GetBooked have data.
			aOrder.SetExecuted(aDialog);

			Assert.True(aOrder.Success);
			SwiftStatement[] vStmts = aOrder.GetBooked();
			Assert.Single(vStmts);
			Assert.Equal("1234567", vStmts[0].AccountNumber);
			// Amount is compared as a positive value with IsDebit carrying the sign, so debits are
			// negated here. The debit becomes -42.50 and the credit stays 2500.
			Assert.Equal(new[] { -42.50m, 2500m }, vStmts[0].StatementLines.Select(l => l.IsDebit ? -l.Amount.Value : l.Amount.Value).ToArray());
			Assert.Equal(3457.50m, vStmts[0].ClosingBalance.DecValue);

			// The same statement read through the booked reader is an MT940 statement.
			SwiftStatement aRead = new SwiftStatement();
			// Parsing BookedTrans again on its own checks that the raw data kept by the order is a
			// complete statement message.
			Assert.True(aRead.ReadMessage(aOrder.BookedTrans));
			Assert.Equal(940, aRead.MT);
			Assert.Equal(3457.50m, aRead.ClosingBalance.DecValue);
		}

		[Fact]
		public void CreditCardMovementsAreFetchedWithBalance()
		{
			// The card is added to the server bank before _SetUpContact, so it is already part of
			// the UPD the bank sends.
			FinTSBank.CreditCard aCard = new FinTSBank.CreditCard { Number = "4111111111111111", Name = "Kreditkarte", OpeningBalance = -100m };
			aCard.Bookings.Add(new FinTSBank.CardBooking { Date = new DateTime(2026, 11, 20), ReceiptDate = new DateTime(2026, 11, 19), Amount = -5m, Merchant = "Kiosk", Text = "Zeitung" });
			aCard.Bookings.Add(new FinTSBank.CardBooking { Date = new DateTime(2026, 12, 2), ReceiptDate = new DateTime(2026, 11, 30), Amount = -19.90m, Merchant = "Buchladen", Text = "Einkauf" });
			aCard.Bookings.Add(new FinTSBank.CardBooking { Date = new DateTime(2026, 12, 5), ReceiptDate = new DateTime(2026, 12, 4), Amount = -20.35m,
				OriginalAmount = 21.80m, OriginalCurrency = "USD", Merchant = "Coffee Shop NYC", Text = "Kartenzahlung" });
			m_aServer.Bank.CreditCards.Add(aCard);

			FinBanking aDialog;
			FinContact aContact = _SetUpContact(out aDialog);
			// The card shows up in the UPD with its card number as the account number.
			FinAcct aAcct = aContact.UPD.Cast<FinAcctInfo>().Single(a => a.Acct.AcctNo == aCard.Number).Acct;
			FinCreditCardMvmtsBuilder aBuilder = new FinCreditCardMvmtsBuilder(aContact);
			Assert.True(aBuilder.IsSupported);

			// The period leaves out the November booking.
			FinCreditCardMvmts aOrder = aBuilder.Build(aAcct, aAcct.AcctNo, new SwiftDate(2026, 12, 1), new SwiftDate(2026, 12, 13));
			FinMessage aMessage = new FinMessage(aContact.FinTSVersion);
			aMessage.AddOrder(aOrder);
			aMessage.Sign(aContact, FinSignerRole.SignerIsIssuer, aContact.SecurityFunction, "12345", null);
			_Exchange(aDialog, aMessage);
			aOrder.SetExecuted(aDialog);

			Assert.True(aOrder.Success, aMessage.BuildStatusText(true));
			FinCreditCardMvmt[] vMvmts = aOrder.CreditCardMvmts;
			Assert.Equal(new[] { "Buchladen", "Coffee Shop NYC" }, vMvmts.Select(m => m.MerchantName).ToArray());
			// Booked amounts keep their sign as sent, unlike the statement lines above.
			Assert.Equal(new[] { -19.90m, -20.35m }, vMvmts.Select(m => m.BookedAmount.Value).ToArray());
			Assert.Equal(new SwiftDate(2026, 12, 5), vMvmts[1].BookingDate);
			Assert.Equal(new SwiftDate(2026, 12, 4), vMvmts[1].ReceiptDate);
			Assert.Equal("Kartenzahlung", vMvmts[1].TransactionText);
			// A foreign purchase keeps the amount paid and its charge text; a purchase in euro has
			// the booked amount as its original amount.
			Assert.Equal(new SwiftAmt(-21.80m, "USD"), vMvmts[1].OriginalAmount);
			Assert.Equal("Auslandseinsatzentgelt 1,75%", vMvmts[1].ForeignChargeInfo);
			Assert.Equal(vMvmts[0].BookedAmount, vMvmts[0].OriginalAmount);
			// The balance covers all three bookings, including the November one left out of the
			// list: -100 - 5 - 19.90 - 20.35 = -145.25.
			Assert.Equal(-145.25m, aOrder.Balance.DecValue);
		}

		/// <summary>
		/// A pain.001.001.03 credit transfer of one 75.20 EUR payment. The debtor IBAN is the first
		/// UPD account, and NbOfTxs and CtrlSum agree at group and payment level.
		/// </summary>
		private const string PAIN001 = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<Document xmlns=""urn:iso:std:iso:20022:tech:xsd:pain.001.001.03"">
<CstmrCdtTrfInitn><GrpHdr><MsgId>MSG1</MsgId><CreDtTm>2026-12-13T10:00:00</CreDtTm><NbOfTxs>1</NbOfTxs><CtrlSum>75.20</CtrlSum><InitgPty><Nm>Erika Mustermann</Nm></InitgPty></GrpHdr>
<PmtInf><PmtInfId>PMT1</PmtInfId><PmtMtd>TRF</PmtMtd><NbOfTxs>1</NbOfTxs><CtrlSum>75.20</CtrlSum><PmtTpInf><SvcLvl><Cd>SEPA</Cd></SvcLvl></PmtTpInf>
<ReqdExctnDt>1999-01-01</ReqdExctnDt><Dbtr><Nm>Erika Mustermann</Nm></Dbtr><DbtrAcct><Id><IBAN>DE47120300000001234567</IBAN></Id></DbtrAcct>
<DbtrAgt><FinInstnId><BIC>TESTDEFFXXX</BIC></FinInstnId></DbtrAgt><ChrgBr>SLEV</ChrgBr>
<CdtTrfTxInf><PmtId><EndToEndId>E2E1</EndToEndId></PmtId><Amt><InstdAmt Ccy=""EUR"">75.20</InstdAmt></Amt>
<Cdtr><Nm>Max Mustermann</Nm></Cdtr><CdtrAcct><Id><IBAN>DE02120300000000202051</IBAN></Id></CdtrAcct>
<RmtInf><Ustrd>Rechnung 4711</Ustrd></RmtInf></CdtTrfTxInf></PmtInf></CstmrCdtTrfInitn></Document>";

		[Fact]
		public void SepaTransferIsSentWithTan()
		{
			FinBanking aDialog;
			FinContact aContact = _SetUpContact(out aDialog);
			FinAcct aAcct = _Giro(aContact);

			// The account's BIC comes from the bank's SEPA account information.
			FinSepaAcctInfo aSpa = aContact.SepaAcctInfoBuilder.Build(aAcct, 0, null);
			FinMessage aSpaMessage = new FinMessage(aContact.FinTSVersion);
			aSpaMessage.AddOrder(aSpa);
			aSpaMessage.Sign(aContact, FinSignerRole.SignerIsIssuer, 942, "12345", null);
			_Exchange(aDialog, aSpaMessage);
			aSpa.SetExecuted(aDialog);
			Assert.Equal("TESTDEFFXXX", aAcct.BIC);

			// Step 4: the order with HKTAN; the bank answers with a challenge and an order reference.
			Galvira.Sepa.SepaDocument aPain = Galvira.Sepa.SepaDocument.NewDocument(System.Text.Encoding.UTF8.GetBytes(PAIN001));
			FinSepaOrder aOrder = new FinSepaSingRemittBuilder(aContact).Build(aAcct, aPain);
			FinTanProcessParameters aTanProc = aContact.TanBuilder.FindTanProcessParameters(942);
			FinTan aTan4 = aContact.TanBuilder.Build(aTanProc, aOrder, FinTanProcessStep.Step4, new FinTanInfo(), false);
			FinMessage aMessage = new FinMessage(aContact.FinTSVersion);
			aMessage.AddOrder(aOrder);
			aMessage.AddOrder(aTan4);
			aMessage.Sign(aContact, FinSignerRole.SignerIsIssuer, 942, "12345", null);
			_Exchange(aDialog, aMessage);
			// Afterwards StatusNeedTan, ChallengeInfo and TanInfo.OrderRef are filled. The order
			// reference is what step 2 needs.
			aTan4.SetExecuted(aDialog);
			Assert.True(aTan4.StatusNeedTan);
			Assert.Contains("Max Mustermann", aTan4.ChallengeInfo.Challenge);
			// Nothing is executed yet: the transfer waits for the TAN.
			Assert.Empty(m_aServer.Bank.ExecutedTransfers);

			// Step 2: a wrong TAN is refused with the bank's text and releases nothing; the right
			// TAN for that reference releases the order.
			FinTanInfo aInfo = new FinTanInfo { OrderRef = aTan4.TanInfo.OrderRef };
			FinTan aTan2 = aContact.TanBuilder.Build(aTanProc, aOrder, FinTanProcessStep.Step2, aInfo, false);
			aMessage = new FinMessage(aContact.FinTSVersion);
			aMessage.AddOrder(aTan2);
			// The last Sign argument is the TAN. The PIN stays the same as in the step-4 message.
			aMessage.Sign(aContact, FinSignerRole.SignerIsIssuer, 942, "12345", "000000");
			_Exchange(aDialog, aMessage);
			aTan2.SetExecuted(aDialog);
			Assert.False(aTan2.Success);
			Assert.Contains("TAN ungültig", aMessage.BuildStatusText(true));
			Assert.Empty(m_aServer.Bank.ExecutedTransfers);

			// A new step-2 order is built for the second attempt instead of sending the refused
			// one again.
			aTan2 = aContact.TanBuilder.Build(aTanProc, aOrder, FinTanProcessStep.Step2, aInfo, false);
			aMessage = new FinMessage(aContact.FinTSVersion);
			aMessage.AddOrder(aTan2);
			aMessage.Sign(aContact, FinSignerRole.SignerIsIssuer, 942, "12345", "123456");
			_Exchange(aDialog, aMessage);
			aTan2.SetExecuted(aDialog);

			Assert.True(aMessage.Success, aMessage.BuildStatusText(true));
			Assert.Single(m_aServer.Bank.ExecutedTransfers);
			// The transfer is booked on the server bank's first account as a debit of the pain
			// amount.
			Assert.Equal(-75.20m, m_aServer.Bank.Accounts[0].Bookings.Last().Amount);
		}

		[Fact]
		public void WrongPinIsRefusedWithTheBanksMessage()
		{
			// Skips _SetUpContact because this test needs the opening message to fail. The PIN
			// differs from the one the other tests use successfully.
			FinContact aContact = _NewContact();
			FinBanking aDialog = new FinBanking(aContact, new FinCredentialManager("99999"));
			FinMessage aMessage;
			_Init(aDialog, "99999", out aMessage);

			Assert.False(aMessage.Success);
			Assert.True(aMessage.DialogTerminated);
			// A FinDialogResult built from the failed message reports failure as well.
			FinDialogResult aResult = new FinDialogResult(aMessage);
			Assert.False(aResult.IsSuccess);
			Assert.Contains("PIN falsch", aMessage.BuildStatusText(true));
			// The refused opening message leaves the contact without any UPD.
			Assert.Null(aContact.UPD);
		}
	}
}
