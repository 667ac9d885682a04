/*
 * Checks the Galvira RSA code against .NET with one key pair that RSACryptoServiceProvider
 * generates and the helpers rebuild as CryRSA private and public keys. Signatures of the PKCS#1
 * v1.5, DINSIG, PSS and ISO 9796-1 schemes are made with the private key and verified with the
 * public key, and a single flipped bit in the hash or signature must make the check fail. PKCS#1
 * v1.5 signing and key encryption are also compared byte for byte with .NET, a key file is saved
 * and reopened, and a self-issued certificate is read back by X509Certificate2.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Galvira.Crypto;
using Xunit;

namespace Galvira.Tests
{
	/// <summary>
	/// xUnit makes a new instance for each test, but the key is static, so it is generated once per
	/// run and shared by all tests.
	/// </summary>
	public class CryptoRsaTests
	{
		// One 1024-bit key for all tests, made by .NET and taken over part by part.
		static readonly RSAParameters g_tKey = new RSACryptoServiceProvider(1024).ExportParameters(true);

		/// <summary>
		/// Built from every exported part except InverseQ, each big-endian byte array turned into a
		/// number by CryNN.Decode.
		/// </summary>
		static CryRSA _PrivateKey()
		{
			return new CryRSA(CryNN.Decode(g_tKey.P), CryNN.Decode(g_tKey.Q), CryNN.Decode(g_tKey.Modulus),
				CryNN.Decode(g_tKey.Exponent), CryNN.Decode(g_tKey.D), CryNN.Decode(g_tKey.DP), CryNN.Decode(g_tKey.DQ));
		}

		/// <summary>
		/// Modulus and exponent only, with null as the third argument, so this key can verify and
		/// encrypt but holds no private part.
		/// </summary>
		static CryRSA _PublicKey()
		{
			return new CryRSA(CryNN.Decode(g_tKey.Modulus), CryNN.Decode(g_tKey.Exponent), null);
		}

		/// <summary>
		/// The text is hashed as UTF-8, so a letter like Ü contributes two bytes to the 32-byte
		/// SHA-256 input.
		/// </summary>
		static byte[] _SHA256(string s)
		{
			return new CrySHA256().Hash(Encoding.UTF8.GetBytes(s));
		}

		[Fact]
		public void PkcsSignatureIsThatOfDotNetAndVerifies()
		{
			byte[] vbHash = _SHA256("Überweisung 100,00 EUR");
			byte[] vbSignature = CrySignatureFactory.Create(CrySignatureScheme.PKCS1_V1_5, _PrivateKey()).SignHash(vbHash, CryDigestAlgorithm.SHA256);

			using (var aNet = new RSACryptoServiceProvider())
			{
				aNet.ImportParameters(g_tKey);
				// PKCS#1 v1.5 signing has no random part, so the same key and hash must give
				// exactly the bytes .NET produces.
				Assert.Equal(aNet.SignHash(vbHash, CryptoConfig.MapNameToOID("SHA256")), vbSignature);
			}

			ICrySignature aVerifier = CrySignatureFactory.Create(CrySignatureScheme.PKCS1_V1_5, _PublicKey());
			Assert.True(aVerifier.VerifyHash(vbHash, CryDigestAlgorithm.SHA256, vbSignature));
			// Flips the lowest bit of signature byte 10; the same hash must then fail to verify.
			vbSignature[10] ^= 1;
			Assert.False(aVerifier.VerifyHash(vbHash, CryDigestAlgorithm.SHA256, vbSignature));
		}

		[Theory]
		[InlineData(CrySignatureScheme.DINSIG)]
		[InlineData(CrySignatureScheme.PSS)]
		[InlineData(CrySignatureScheme.ISO9796_1)]
		public void SignatureVerifiesWithThePublicKeyOnlyForItsHash(CrySignatureScheme nScheme)
		{
			byte[] vbHash = _SHA256("Lastschrift");
			CryDigestAlgorithm nDigest = CryDigestAlgorithm.SHA256;
			if (nScheme == CrySignatureScheme.DINSIG)
			{
				// DINSIG carries a RIPEMD-160 hash.
				vbHash = new CryRipeMD160().Hash(Encoding.UTF8.GetBytes("Lastschrift"));
				nDigest = CryDigestAlgorithm.RipeMD160;
			}
			byte[] vbSignature = CrySignatureFactory.Create(nScheme, _PrivateKey()).SignHash(vbHash, nDigest);
			// Every scheme pads to the 1024-bit modulus, giving 1024 / 8 = 128 bytes.
			Assert.Equal(128, vbSignature.Length);

			ICrySignature aVerifier = CrySignatureFactory.Create(nScheme, _PublicKey());
			Assert.True(aVerifier.VerifyHash(vbHash, nDigest, vbSignature));
			byte[] vbOther = (byte[])vbHash.Clone();
			// Flips the top bit of the first hash byte in a copy, so the unchanged signature is
			// checked against a different hash.
			vbOther[0] ^= 0x80;
			Assert.False(aVerifier.VerifyHash(vbOther, nDigest, vbSignature));
		}

		[Fact]
		public void DinsigSignatureOverASha256HashVerifies()
		{
			// EBICS A004 signs a SHA-256 hash with this scheme.
			byte[] vbHash = _SHA256("Sammelauftrag");
			// DINSIG here takes a SHA-256 hash rather than the RIPEMD-160 of the theory above.
			byte[] vbSignature = CrySignatureFactory.Create(CrySignatureScheme.DINSIG, _PrivateKey()).SignHash(vbHash, CryDigestAlgorithm.SHA256);

			ICrySignature aVerifier = CrySignatureFactory.Create(CrySignatureScheme.DINSIG, _PublicKey());
			Assert.True(aVerifier.VerifyHash(vbHash, CryDigestAlgorithm.SHA256, vbSignature));
			vbHash[0] ^= 0x80;
			Assert.False(aVerifier.VerifyHash(vbHash, CryDigestAlgorithm.SHA256, vbSignature));
		}

		[Fact]
		public void EncryptedKeyIsDecryptedWithThePrivateKey()
		{
			byte[] vbSessionKey = new CryAES(16).GenerateKey();
			CryKeyExchange aSender = CryKeyExchangeFactory.Create(CryKeyExchangeScheme.PKCS1_V1_5, _PublicKey());
			// EncodeKey pads the session key and Encrypt applies the public key; the result is 128
			// bytes, the modulus length.
			byte[] vbEncrypted = aSender.Encrypt(aSender.EncodeKey(vbSessionKey));
			Assert.Equal(128, vbEncrypted.Length);

			CryKeyExchange aReceiver = CryKeyExchangeFactory.Create(CryKeyExchangeScheme.PKCS1_V1_5, _PrivateKey());
			// The receiver undoes the two steps in reverse order: Decrypt first, then DecodeKey.
			Assert.Equal(vbSessionKey, aReceiver.DecodeKey(aReceiver.Decrypt(vbEncrypted)));

			// .NET reads the same PKCS#1 v1.5 block.
			using (var aNet = new RSACryptoServiceProvider())
			{
				aNet.ImportParameters(g_tKey);
				// false selects PKCS#1 v1.5 padding instead of OAEP in
				// RSACryptoServiceProvider.Decrypt.
				Assert.Equal(vbSessionKey, aNet.Decrypt(vbEncrypted, false));
			}
		}

		[Fact]
		public void KeyFileIsWrittenAndOpensOnlyWithItsPassword()
		{
			// A GUID in "N" form (32 hex digits) gives a unique name; the finally block deletes
			// the file even when an assertion fails.
			string sFile = Path.Combine(Path.GetTempPath(), "galvira-keyfile-" + Guid.NewGuid().ToString("N"));
			try
			{
				var aKeyFile = new CryKeyFile();
				aKeyFile.Create(CryKeyFileFormat.RDH10, "geheim");
				var aUser = new CryKeyFileUserData { CountryCode = "280", BankCode = "12030000", UserID = "KUNDE1", CustID = "KUNDE1", SystemID = "0" };
				aUser.UserKeys.Add(new CryKeyFileKeyInfo { KeyType = (byte)'S', KeyNumber = 1, KeyVersion = 1, KeyRSA = _PrivateKey() });
				aKeyFile.UserDatas.Add(aUser);
				aKeyFile.Save(sFile);

				var aWrong = new CryKeyFile();
				// Load succeeds without a password; the password is checked only by Authenticate,
				// which reports ErrorWrongPassword.
				Assert.Equal(CryKeyFileResult.OK, aWrong.Load(sFile));
				Assert.Equal(CryKeyFileResult.ErrorWrongPassword, aWrong.Authenticate("falsch"));

				var aRead = new CryKeyFile();
				Assert.Equal(CryKeyFileResult.OK, aRead.Load(sFile));
				Assert.Equal(CryKeyFileResult.OK, aRead.Authenticate("geheim"));
				Assert.Equal(CryKeyFileFormat.RDH10, aRead.Format);
				CryKeyFileUserData aReadUser = Assert.Single(aRead.UserDatas);
				Assert.Equal("12030000", aReadUser.BankCode);
				CryRSA aKey = Assert.Single(aReadUser.UserKeys).KeyRSA;
				// Matching modulus shows the saved key came back, and the read key must also pass
				// its own Test.
				Assert.Equal(_PrivateKey().Modulus, aKey.Modulus);
				Assert.True(aKey.Test());
			}
			finally
			{
				File.Delete(sFile);
			}
		}

		/// <summary>
		/// A self-issued certificate whose common name has a non-ASCII letter and an underscore
		/// reads back with that name in .NET.
		/// </summary>
		[Fact]
		public void CertificateKeepsItsCommonName()
		{
			var aCert = new CryCertificate
			{
				PublicKey = _PublicKey(),
				SubjectName = new CryCertificateName { CommonName = "J\u00fcrgen_M\u00fcller" },
				KeyUsage = CryKeyUsage.DigitalSignature
			};
			// Must run before Produce, which signs the certificate with the private key; the BER
			// encoding is what X509Certificate2 reads.
			aCert.SelfIssue();
			var aNet = new X509Certificate2(aCert.Produce(_PrivateKey()).Generate(CryDataObjectEncoding.BER));
			// SimpleName returns the common name; the umlauts and the underscore must survive
			// encoding and decoding.
			Assert.Equal("J\u00fcrgen_M\u00fcller", aNet.GetNameInfo(X509NameType.SimpleName, false));
		}
	}
}
