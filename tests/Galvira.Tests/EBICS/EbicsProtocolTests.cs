using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Galvira.EBICS;
using Galvira.Stubs.EbicsServer;
using Xunit;

namespace Galvira.Tests
{
	[CollectionDefinition("EbicsBank", DisableParallelization = true)]
	public class EbicsBankCollection : ICollectionFixture<EbicsBankFixture>
	{
	}

	// The EBICS jobs against the stand-in bank (stubs/EbicsServer) over HTTP on 127.0.0.1.
	[Collection("EbicsBank")]
	public class EbicsProtocolTests
	{
		private readonly EbicsBankFixture m_aBank;

		public EbicsProtocolTests(EbicsBankFixture aBank)
		{
			m_aBank = aBank;
		}

		const string PAIN001 =
			"<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
			"<Document xmlns=\"urn:iso:std:iso:20022:tech:xsd:pain.001.001.09\"><CstmrCdtTrfInitn><GrpHdr>" +
			"<MsgId>MSG-0001</MsgId><CreDtTm>2026-12-13T10:00:00</CreDtTm><NbOfTxs>1</NbOfTxs><CtrlSum>12.34</CtrlSum>" +
			"<InitgPty><Nm>Galvira Test</Nm></InitgPty></GrpHdr></CstmrCdtTrfInitn></Document>\n";

		const string CAMT053 =
			"<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
			"<Document xmlns=\"urn:iso:std:iso:20022:tech:xsd:camt.053.001.08\"><BkToCstmrStmt><GrpHdr>" +
			"<MsgId>STMT-0001</MsgId><CreDtTm>2026-12-13T06:00:00</CreDtTm></GrpHdr><Stmt><Id>1</Id>" +
			"<ElctrncSeqNb>7</ElctrncSeqNb><Acct><Id><IBAN>DE02120300000000202051</IBAN></Id></Acct></Stmt>" +
			"</BkToCstmrStmt></Document>\n";

		//---------------------------------------------------------------------------------------
		// HEV: the bank lists its EBICS versions; a wrong host ID is refused.

		[Fact]
		public void Hev_ListsTheBanksVersions()
		{
			EbicsPing aPing = new EbicsPing();
			aPing.HostID = EbicsBankFixture.HOSTID;
			aPing.HostURL = m_aBank.Bank.Url;
			Assert.Equal(EbicsErrorClass.Information, aPing.Send(new EbicsTransport()));
			Assert.Contains(aPing.Versions, v => v.ProtocolVersion == EbicsVersion.H004);

			aPing.HostID = "OTHERBANK";
			Assert.Equal(EbicsErrorClass.NonRecoverableError, aPing.Send(new EbicsTransport()));
		}

		//---------------------------------------------------------------------------------------
		// A new subscriber: keys made on the security medium, INI and HIA sent, INI letter printed.

		[Fact]
		public void NewSubscriber_SendsIniAndHia_AndPrintsTheIniLetter()
		{
			m_aBank.EnsureKeysSent();

			Assert.Equal(EbicsErrorClass.Information, m_aBank.ErrorINI);
			Assert.Equal(EbicsErrorClass.Information, m_aBank.ErrorHIA);
			EbicsBankSubscriber aAtBank = m_aBank.Bank.FindSubscriber(EbicsBankFixture.PARTNERID, EbicsBankFixture.USERID);
			Assert.True(aAtBank.IsReady);
			// The bank holds the very keys the contact sent.
			Assert.Equal(m_aBank.Contact.UserSignaturePubKey.Modulus.ToArray(), aAtBank.SignaturePubKey.Modulus.ToArray());
			Assert.Equal(m_aBank.Contact.UserAuthenticationPubKey.Modulus.ToArray(), aAtBank.AuthenticationPubKey.Modulus.ToArray());
			Assert.Equal(EbicsSecurityCode.A006, aAtBank.SignaturePubKey.Version);

			// The private keys are on the medium, encrypted with the password: it opens again with it only.
			IEbicsSecurityMedium aMedium = m_aBank.Contact.CreateSecurityMedium();
			Assert.True(aMedium.Select(m_aBank.Contact.SecurityMediumID));
			Assert.False(aMedium.Authenticate("wrong"));

			byte[] vbPdf = new EbicsIniLetter(m_aBank.Contact).CreatePDF();
			Assert.NotNull(vbPdf);
			Assert.Equal("%PDF", Encoding.ASCII.GetString(vbPdf, 0, 4));
		}

		// A medium kept in the contact's parameters (EbicsSecurityMediumContact), open: a wrong old password
		// refuses the password change and leaves the medium open, its signature password still changeable.
		[Fact]
		public void ContactMedium_WrongOldPassword_LeavesTheOpenMediumUsable()
		{
			EbicsContact aContact = new EbicsContact();
			EbicsSecurityMediumContact aMedium = new EbicsSecurityMediumContact(aContact);
			Assert.True(aMedium.Create(null, "old-pin"));

			Assert.False(aMedium.ChangePIN("wrong", "new-pin"));
			Assert.Equal(EbicsSecurityMediumErrorCode.WrongPIN, aMedium.LastError);
			Assert.Equal(EbicsSecurityMediumState.Authenticated, aMedium.State);
			Assert.True(aMedium.ChangeSignaturePassword(string.Empty, "sig-pin"));
		}

		//---------------------------------------------------------------------------------------
		// HPB: the bank's keys fetched and checked against the hash the bank publishes.

		[Fact]
		public void BankKeys_AreFetched_AndMatchTheBanksHash()
		{
			m_aBank.EnsureBankKeys();
			EbicsContact aContact = m_aBank.Contact;

			Assert.Equal(EbicsSecurityCode.X002, aContact.BankAuthenticationPubKey.Version);
			Assert.True(EbicsUtil.CheckFingerprint(false, aContact.BankAuthenticationPubKey, _PublishedHash(m_aBank.Bank.AuthenticationPubKey)));
			Assert.True(EbicsUtil.CheckFingerprint(false, aContact.BankEncryptionPubKey, _PublishedHash(m_aBank.Bank.EncryptionPubKey)));
			// The user's own key does not pass for the bank's.
			Assert.False(EbicsUtil.CheckFingerprint(false, aContact.BankAuthenticationPubKey, _PublishedHash(aContact.UserAuthenticationPubKey)));
		}

		// The hash of an X002/E002 key as the bank's letter gives it: SHA-256 over "exponent modulus" in
		// lower-case hex, leading zeros of the exponent dropped.
		private static string _PublishedHash(EbicsPubKeyInfo aKey)
		{
			string sExp = BitConverter.ToString(aKey.Exponent.ToArray()).Replace("-", "").ToLowerInvariant().TrimStart('0');
			string sMod = BitConverter.ToString(aKey.Modulus.ToArray()).Replace("-", "").ToLowerInvariant();
			using (SHA256 aSha = SHA256.Create())
			{
				return BitConverter.ToString(aSha.ComputeHash(Encoding.ASCII.GetBytes(sExp + " " + sMod))).Replace("-", " ");
			}
		}

		//---------------------------------------------------------------------------------------
		// A statement downloaded (C53) and a pain.001 uploaded (CCT), signed with the user's A006 key.

		[Fact]
		public void Statement_IsDownloaded_AndPain001_IsUploaded()
		{
			m_aBank.EnsureBankKeys();
			m_aBank.Bank.AddDownload("C53", Encoding.UTF8.GetBytes(CAMT053));

			EbicsOrderC53 aDownload = new EbicsOrderC53();
			// The transaction ends with the receipt: 011000 EBICS_DOWNLOAD_POSTPROCESS_DONE, a note.
			Assert.Equal(EbicsErrorClass.Note, m_aBank.Transact(aDownload));
			Assert.Equal(EbicsReturnCode.EBICS_DOWNLOAD_POSTPROCESS_DONE, aDownload.TechnicalReturnCode.ReturnCode);
			Assert.Equal(CAMT053, Encoding.UTF8.GetString(aDownload.OrderData.ToArray()));
			// The order reads the statement: one camt.053 document, named by date, account and sequence number.
			EbicsOrderCamtDocument aStatement = aDownload.CamtDocuments.Single();
			Assert.Equal("DE02120300000000202051", aStatement.CamtMessage.Statement.Account.IBAN.IBAN);
			Assert.Contains("DE02120300000000202051", aStatement.FileName);
			// The receipt emptied the bank's box: a second download finds nothing.
			EbicsOrder aAgain = new EbicsOrder("C53", EbicsTransferType.Download);
			m_aBank.Transact(aAgain);
			Assert.True(aAgain.BusinessReturnCode.NoData);

			EbicsOrder aUpload = new EbicsOrder("CCT", EbicsTransferType.Upload);
			aUpload.OrderData = new EbicsDataBuffer(Encoding.UTF8.GetBytes(PAIN001));
			Assert.Equal(EbicsSecurityMediumErrorCode.Success, m_aBank.Contact.Sign(aUpload, m_aBank.Medium));
			Assert.Equal(EbicsErrorClass.Information, m_aBank.Transact(aUpload));

			EbicsBankUpload aReceived = m_aBank.Bank.Uploads.Last();
			Assert.Equal("CCT", aReceived.OrderType);
			Assert.Equal(aUpload.OrderID, aReceived.OrderID);
			Assert.Equal(PAIN001, Encoding.UTF8.GetString(aReceived.OrderData));
		}

		//---------------------------------------------------------------------------------------
		// The bank's protocol text (PTK) read into entries; the account of an order merged from two views.

		[Fact]
		public void ProtocolText_EachEntryKeepsOnlyItsOwnLines()
		{
			const string PTK =
				"13.12.26 10:00:00 Auftrag angenommen [01]\n" +
				"         Auftrag: SEPA-Ueberweisung\n" +
				"         Ergebnis: ok [00]\n" +
				"\n" +
				"    SEPA-Ueberweisung\n" +
				"    ====================\n" +
				"    Status ok [00]\n" +
				"\n" +
				"\n" +
				"13.12.26 10:05:00 Auftrag ausgefuehrt [02]\n" +
				"         Ergebnis: ok [00]\n";
			EbicsProtocolEntries vEntries = new EbicsProtocolEntries();
			vEntries.Read(new StringReader(PTK));

			Assert.Equal(2, vEntries.Count);
			Assert.StartsWith("13.12.26 10:00:00", vEntries[0].Text);
			// The blank line between the entries belongs to neither.
			Assert.StartsWith("13.12.26 10:05:00", vEntries[1].Text);
		}

		[Fact]
		public void AccountInfo_IsCompletedWithTheBicOfTheOtherView()
		{
			EbicsAccountInfo aAccount = new EbicsAccountInfo { IBAN = "DE02120300000000202051" };
			aAccount.AugmentAccountInfo(new EbicsAccountInfo { IBAN = "DE02120300000000202051", BIC = "BYLADEM1001" });
			Assert.Equal("BYLADEM1001", aAccount.BIC);
		}

		//---------------------------------------------------------------------------------------
		// Faults the jobs rest on: order data changed after signing; the licence check.

		[Fact]
		public void Upload_WithDataChangedAfterSigning_IsRefusedByTheBank()
		{
			m_aBank.EnsureBankKeys();
			int nUploads = m_aBank.Bank.Uploads.Length;
			EbicsOrder aUpload = new EbicsOrder("CCT", EbicsTransferType.Upload);
			aUpload.OrderData = new EbicsDataBuffer(Encoding.UTF8.GetBytes(PAIN001));
			m_aBank.Contact.Sign(aUpload, m_aBank.Medium);
			aUpload.OrderData = new EbicsDataBuffer(Encoding.UTF8.GetBytes(PAIN001.Replace("12.34", "99.99")));

			Assert.Equal(EbicsErrorClass.NonRecoverableError, m_aBank.Transact(aUpload));
			Assert.Equal(EbicsReturnCode.EBICS_SIGNATURE_VERIFICATION_FAILED, aUpload.BusinessReturnCode.ReturnCode);
			Assert.Equal(nUploads, m_aBank.Bank.Uploads.Length);
		}

		[Fact]
		public void Download_WithAnOutdatedBankKey_AsksForTheBanksKeysAgain()
		{
			m_aBank.EnsureBankKeys();
			EbicsContact aContact = m_aBank.Contact;
			EbicsPubKeyInfo aBankKey = aContact.BankEncryptionPubKey;
			m_aBank.Bank.AddDownload("C52", Encoding.UTF8.GetBytes(CAMT053));
			try
			{
				// The contact holds a key the bank no longer uses: the bank answers 091008 and sends nothing.
				aContact.BankEncryptionPubKey = aContact.UserEncryptionPubKey;
				EbicsOrder aDownload = new EbicsOrder("C52", EbicsTransferType.Download);
				Assert.Equal(EbicsErrorClass.NonRecoverableError, m_aBank.Transact(aDownload));
				Assert.Equal(EbicsReturnCode.EBICS_BANK_PUBKEY_UPDATE_REQUIRED, aDownload.TechnicalReturnCode.ReturnCode);
				Assert.Null(aDownload.OrderData);
			}
			finally
			{
				aContact.BankEncryptionPubKey = aBankKey;
			}
		}

		[Fact]
		public void Send_WithoutLicenceToken_IsRefusedBeforeAnyRequest()
		{
			int nRequests = m_aBank.Bank.RequestCount;
			Assert.False(EbicsLicense.HaveValidLicense);
			Assert.Throws<ApplicationException>(() => m_aBank.Contact.Send(new EbicsOrderHPB(), m_aBank.Medium, new EbicsTransport()));
			Assert.Equal(nRequests, m_aBank.Bank.RequestCount);
		}
	}
}
