using System;
using System.IO;
using Galvira.EBICS;
using Xunit;

namespace Galvira.Tests
{
	// The subscriber's keys backed up to a key file (EbicsBackupKeysPanel: EbicsContact.ExportKeys) and the key
	// file imported into a new contact (EbicsWizardImportKeyFile: EbicsWizard.ImportKeyFile, which adopts the
	// file and opens the contact's medium again).
	[Collection("EbicsBank")]
	public class EbicsKeyFileTests
	{
		private readonly EbicsBankFixture m_aBank;

		public EbicsKeyFileTests(EbicsBankFixture aBank)
		{
			m_aBank = aBank;
		}

		[Fact]
		public void Keys_BackedUpToAKeyFile_AreImportedIntoANewContact()
		{
			m_aBank.EnsureKeysSent();
			EbicsContact aContact = m_aBank.Contact;
			string sKeyFile = Path.Combine(m_aBank.Folder, "backup-" + Guid.NewGuid().ToString("N") + ".key");
			Assert.Equal(EbicsSecurityMediumErrorCode.Success, aContact.ExportKeys(sKeyFile, EbicsBankFixture.PASSWORD, "file-pin", false));

			EbicsContact aImported = new EbicsContact();
			aImported.HostID = aContact.HostID;
			aImported.PartnerID = aContact.PartnerID;
			aImported.UserID = aContact.UserID;
			string sError;
			Assert.True(aImported.AdoptSecurityKeyFile(sKeyFile, "file-pin", true, true, out sError), sError);
			IEbicsSecurityMedium aMedium = aImported.CreateSecurityMedium();
			Assert.NotNull(aMedium);
			Assert.True(aMedium.Select(aImported.SecurityMediumID));
			Assert.False(aMedium.Authenticate("wrong-pin"));
			Assert.True(aMedium.Authenticate("file-pin"));
			try
			{
				EbicsPubKeyInfo aKey = aMedium.GetSecurityOperations(aImported, aContact.SignatureVersion).GetPubKey();
				Assert.Equal(aContact.UserSignaturePubKey.GetPubKeyDigest(false).ToArray(), aKey.GetPubKeyDigest(false).ToArray());
			}
			finally
			{
				aMedium.Release();
			}
		}

		// The contact's own medium keeps a salted hash of its password: two contacts made with the same password
		// store different ones, and each opens with it. A contact made before, with the RIPEMD-160 of 32 zero
		// bytes and the UTF-16 password, opens as before.
		[Fact]
		public void VoidMedium_SaltsItsPasswordHash_AndStillOpensAnOlderOne()
		{
			const string HASH = "_EbicsSecurityMediumVoid_PasswordVerifyHash";
			EbicsContact aFirst = new EbicsContact();
			EbicsContact aSecond = new EbicsContact();
			Assert.True(new EbicsSecurityMediumVoid(aFirst).Create(null, "same-pin"));
			Assert.True(new EbicsSecurityMediumVoid(aSecond).Create(null, "same-pin"));
			Assert.NotEqual(aFirst.Parameters[HASH], aSecond.Parameters[HASH]);

			EbicsContact aOlder = new EbicsContact();
			Galvira.Crypto.CryDigest aRipeMD = new Galvira.Crypto.CryRipeMD160();
			aRipeMD.HashCore(new byte[32]);
			aRipeMD.HashCore(System.Text.Encoding.Unicode.GetBytes("same-pin"));
			aOlder.Parameters[HASH] = Convert.ToBase64String(aRipeMD.HashFinal());
			foreach (EbicsContact aContact in new[] { aSecond, aOlder })
			{
				EbicsSecurityMediumVoid aMedium = new EbicsSecurityMediumVoid(aContact);
				Assert.True(aMedium.Select(null));
				Assert.False(aMedium.Authenticate("other-pin"));
				Assert.True(aMedium.Authenticate("same-pin"));
			}
		}
	}
}
