using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Galvira.Crypto;
using Galvira.EBICS;
using Galvira.Sepa;
using Xunit;

namespace Galvira.Tests
{
	// A protected spooler folder: files go into the outbox encrypted with the folder key, which only the
	// users of its access list obtain with their password.
	public class EbicsSpoolerFolderTests
	{
		[Fact]
		public void ProtectedSpoolerFolder_KeepsOutboxFilesEncrypted_ForItsUsersOnly()
		{
			string sSpool = Path.Combine(Path.GetTempPath(), "galvira-spool-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(sSpool);
			try
			{
				string sSource = Path.Combine(sSpool, "..", Path.GetFileName(sSpool) + "-pain.xml");
				const string PAIN = "<?xml version=\"1.0\"?><Document xmlns=\"urn:iso:std:iso:20022:tech:xsd:pain.001.001.09\"><CtrlSum>12.34</CtrlSum></Document>";
				File.WriteAllText(sSource, PAIN);

				EbicsFileSpoolerCredentials aRoot = new EbicsFileSpoolerCredentials(EbicsFileSpoolerFolder.ROOT, "root-pass");
				EbicsFileSpoolerFolder aFolder = new EbicsFileSpoolerFolder(sSpool);
				Assert.False(aFolder.IsProtected);
				aFolder.SetupAccessControl(aRoot);
				Assert.True(aFolder.IsProtected);

				EbicsFileName aName = aFolder.SubmitFileUpload("GALVTEST", "PARTNER1", sSource, "CCT", "F0000001");
				File.Delete(sSource);
				Assert.True(aName.IsEncrypted);
				EbicsFileFolder aOutbox = aFolder.GetOutboxFolder("GALVTEST", "PARTNER1");
				byte[] vbOnDisk = File.ReadAllBytes(aOutbox.GetFilePath(aName));
				Assert.DoesNotContain("CtrlSum", Encoding.UTF8.GetString(vbOnDisk));

				// A second user added by root reads it with his password; a wrong password gets nothing.
				aFolder.AddAccessControlEntry(aFolder, new EbicsFileSpoolerCredentials("clerk", "clerk-pass"));
				EbicsFileSpoolerFolder aAsClerk = new EbicsFileSpoolerFolder(sSpool, new EbicsFileSpoolerCredentials("clerk", "clerk-pass"));
				Assert.True(aAsClerk.HasAccess(aOutbox));
				using (StreamReader aReader = new StreamReader(aAsClerk.OpenRead(aOutbox, aName)))
				{
					Assert.Equal(PAIN, aReader.ReadToEnd());
				}
				EbicsFileSpoolerFolder aWrong = new EbicsFileSpoolerFolder(sSpool, new EbicsFileSpoolerCredentials("clerk", "guess"));
				Assert.False(aWrong.HasAccess(aOutbox));
				Assert.Throws<ArgumentException>(() => aWrong.OpenRead(aOutbox, aName));
			}
			finally
			{
				Directory.Delete(sSpool, true);
			}
		}

		// Each access entry has its own salt: two users with the same password and folder key get different
		// password hashes and key data. An entry written before, with the SHA-256 of the password and the key
		// encrypted with the password itself, still gives its key.
		[Fact]
		public void AccessEntries_AreSalted_AndAnOlderEntryStillGivesItsKey()
		{
			byte[] vbFolderKey = new CrySimpleCrypt().GenerateKey();
			EbicsFileSpoolerCredentials aClerk = new EbicsFileSpoolerCredentials("clerk", "same-pass");
			XmlElement xmlFirst = new EbicsFileSpoolerAccessControlEntry(aClerk, vbFolderKey).BuildXml(new XmlDocument(), EbicsVersion.H005);
			XmlElement xmlSecond = new EbicsFileSpoolerAccessControlEntry(aClerk, vbFolderKey).BuildXml(new XmlDocument(), EbicsVersion.H005);
			foreach (string sName in new[] { "PasswordHash", "KeyData" })
			{
				Assert.NotEqual(xmlFirst.GetElementsByTagName(sName)[0].InnerText, xmlSecond.GetElementsByTagName(sName)[0].InnerText);
			}

			CrySimpleCrypt aCrypt = new CrySimpleCrypt();
			aCrypt.SetPassword("same-pass");
			EbicsFileSpoolerAccessControlEntry aOlder = new EbicsFileSpoolerAccessControlEntry("clerk",
				new CrySHA256().Hash(Encoding.UTF8.GetBytes("same-pass")), aCrypt.Encrypt(vbFolderKey));
			Assert.Null(aOlder.ObtainFolderKey(new EbicsFileSpoolerCredentials("clerk", "guess")));
			Assert.Equal(vbFolderKey, aOlder.ObtainFolderKey(aClerk));
		}

		// A SEPA message ID may hold "/", which a file name cannot: the file still lands in the outbox.
		[Fact]
		public void SepaUpload_WithASlashInItsMessageId_LandsInTheOutbox()
		{
			string sSpool = Path.Combine(Path.GetTempPath(), "galvira-spool-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(sSpool);
			try
			{
				const string PAIN =
					"<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
					"<Document xmlns=\"urn:iso:std:iso:20022:tech:xsd:pain.001.001.09\"><CstmrCdtTrfInitn><GrpHdr>" +
					"<MsgId>2026/12/13-001</MsgId><CreDtTm>2026-12-13T10:00:00</CreDtTm>" +
					"<InitgPty><Nm>Galvira Test</Nm></InitgPty></GrpHdr></CstmrCdtTrfInitn></Document>\n";
				SepaDocument aDocument = SepaDocument.NewDocument(Encoding.UTF8.GetBytes(PAIN));

				EbicsFileSpoolerFolder aFolder = new EbicsFileSpoolerFolder(sSpool);
				EbicsFileName aName = aFolder.SubmitSepaUpload("GALVTEST", "PARTNER1", aDocument);
				EbicsFileFolder aOutbox = aFolder.GetOutboxFolder("GALVTEST", "PARTNER1");
				Assert.Equal(new[] { aName.FileName }, aOutbox.GetFiles(default(DateTime), null, null, null, false).Select(f => f.FileName));
			}
			finally
			{
				Directory.Delete(sSpool, true);
			}
		}
	}
}
