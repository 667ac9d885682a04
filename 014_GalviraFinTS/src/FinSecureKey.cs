using System;
using Galvira.Crypto;

namespace Galvira.FinTS
{
	/// <summary>
	/// An RSA key of a FinTS contact or bank with its name (country, bank code, user, type, number,
	/// version), state and certificate; signs, verifies and ciphers, and is read from HIISA and
	/// written to and read from INKEY segments (the HIISA layout plus the key state).
	/// </summary>
	public class FinSecureKey
	{
		private CryRSA m_aRSA;

		public FinSecureKey(CryRSA aRSA)
		{
			m_aRSA = aRSA;
			SignatureID = -1;
		}

		/// <summary>A key without RSA material (a smart card's symmetric key, held on the card).</summary>
		public FinSecureKey()
			: this((CryRSA)null)
		{
		}

		/// <summary>A public key from its modulus and exponent; a null exponent is 65537.</summary>
		public FinSecureKey(byte[] vbModulus, byte[] vbExponent)
			: this(new CryRSA(CryNN.Decode(vbModulus), (vbExponent == null) ? CryNN.NNFERMAT4 : CryNN.Decode(vbExponent), null))
		{
		}

		//---------------------------------------------------------------------

		public string CountryCode { get; set; }
		public string BankCode { get; set; }
		public string UserID { get; set; }
		public FinSecureKeyType KeyType { get; set; }
		public FinSecureKeyState KeyState { get; set; }
		public int KeyNumber { get; set; }
		public int KeyVersion { get; set; }
		/// <summary>Card or key identification (HNSHK/HNVSK), where the medium has one.</summary>
		public byte[] CID { get; set; }
		/// <summary>Reference of the key on a smart card.</summary>
		public int KeyID { get; set; }
		/// <summary>Signature counter of the medium; negative where the medium keeps none.</summary>
		public long SignatureID { get; set; }
		public int CertificateType { get; set; }
		public byte[] Certificate { get; set; }

		public CryRSA RSA { get { return m_aRSA; } }

		/// <summary>A copy of the key's data (the RSA material is shared).</summary>
		public FinSecureKey Clone() { return (FinSecureKey)MemberwiseClone(); }
		public bool IsRSA { get { return m_aRSA != null; } }
		public bool IsPrivateRSA { get { return m_aRSA != null && m_aRSA.HavePrivateKey; } }

		/// <summary>Length of the modulus in bytes.</summary>
		public int KeyLength { get { return (m_aRSA == null) ? 0 : m_aRSA.ModulusBytes; } }

		/// <summary>Key type as FinTS names it in a key name: V ciphering, S signing, D digital signature.</summary>
		public string KeyTypeLetter
		{
			get
			{
				switch (KeyType)
				{
					case FinSecureKeyType.UserCipheringKey:
					case FinSecureKeyType.BankCipheringKey:
						return "V";
					case FinSecureKeyType.UserSignatureKey:
						return "D";
				}
				return "S";
			}
		}

		public byte[] GetPublicModulus() { return m_aRSA.Modulus.ToBytes(); }
		public byte[] GetPublicExponent() { return m_aRSA.PublicExponent.ToBytes(); }

		//---------------------------------------------------------------------
		/// <summary>Hash of the public key as shown on the INI letter: modulus and exponent, each
		/// left-padded with zeros to 256 bytes, hashed together.</summary>
		public byte[] ComputeFingerprint(FinHash nHash)
		{
			byte[] vbModulus = _LeftPad(GetPublicModulus(), 256);
			byte[] vbExponent = _LeftPad(GetPublicExponent(), 256);
			FinByteBuffer aBuffer = new FinByteBuffer(512);
			aBuffer.AppendByteArray(vbExponent);
			aBuffer.AppendByteArray(vbModulus);
			IFinHashAlgorithm aHash = FinHashAlgorithmFactory.CreateHashAlgorithm(nHash == FinHash.Sha256Sha256 ? FinHash.Sha256 : nHash);
			aHash.Initialise();
			aHash.Hash(aBuffer);
			return aHash.Finalise();
		}

		//---------------------------------------------------------------------

		public byte[] Sign(FinOperationMode nOpMode, FinHash nHash, byte[] vbHash)
		{
			ICrySignature aSig = CrySignatureFactory.Create(_GetScheme(nOpMode), m_aRSA);
			if (aSig == null) throw new FinSecurityException(FinSecurityExceptionCode.SignatureVerifyFailure, "Unknown signature mode " + nOpMode);
			return aSig.SignHash(vbHash, _GetDigest(nHash));
		}

		public bool Verify(FinOperationMode nOpMode, FinHash nHash, byte[] vbHash, byte[] vbSignature)
		{
			ICrySignature aSig = CrySignatureFactory.Create(_GetScheme(nOpMode), m_aRSA);
			if (aSig == null) return false;
			return aSig.VerifyHash(vbHash, _GetDigest(nHash), vbSignature);
		}

		/// <summary>Ciphers a session key with the public key: zero padding (raw RSA) or PKCS#1 v1.5.</summary>
		public byte[] Encrypt(FinOperationMode nOpMode, byte[] vbData)
		{
			int nLen = m_aRSA.ModulusBytes;
			byte[] vbBlock;
			if (nOpMode == FinOperationMode.PKCS1)
			{
				if (vbData.Length > nLen - 11) throw new FinSecurityException(FinSecurityExceptionCode.BadSessionKey);
				vbBlock = CryKeyExchangePKCS.EncodeMessage(vbData, nLen);
			}
			else
			{
				vbBlock = _LeftPad(vbData, nLen);
			}
			return m_aRSA.Encrypt(CryNN.Decode(vbBlock)).ToBytes(nLen);
		}

		public byte[] Decrypt(FinOperationMode nOpMode, byte[] vbCrypt, int nKeyLength)
		{
			int nLen = m_aRSA.ModulusBytes;
			CryNN nnPlain = m_aRSA.Decrypt(CryNN.Decode(vbCrypt));
			if (nnPlain == null) throw new FinSecurityException(FinSecurityExceptionCode.DecryptFailure, "No private key.");
			byte[] vbBlock = nnPlain.ToBytes(nLen);
			if (nOpMode == FinOperationMode.PKCS1)
			{
				byte[] vb = CryKeyExchangePKCS.DecodeMessage(vbBlock);
				if (vb == null) throw new FinSecurityException(FinSecurityExceptionCode.BadSessionKey);
				return vb;
			}
			// Zero padding: the session key is the last nKeyLength bytes.
			byte[] vbKey = new byte[nKeyLength];
			Buffer.BlockCopy(vbBlock, vbBlock.Length - nKeyLength, vbKey, 0, nKeyLength);
			return vbKey;
		}

		//---------------------------------------------------------------------
		/// <summary>Bank key from a HIISA segment (the answer to HKISA); null without key.</summary>
		public static FinSecureKey ParseHIISA(FinSegment aSegment)
		{
			int i = (aSegment.Version >= 3) ? 5 : 4;   // 2: message relation, 3: function, (4: security profile)
			return _ParseKey(aSegment, i);
		}

		/// <summary>Key from an INKEY segment (as GenerateINKEY writes it).</summary>
		public static FinSecureKey ParseINKEY(FinSegment aSegment)
		{
			FinSecureKey aKey = _ParseKey(aSegment, 5);
			if (aKey != null)
				aKey.KeyState = (FinSecureKeyState)aSegment.GetIntegerElement(8, 1);
			return aKey;
		}

		/// <summary>The public key as an INKEY segment: the HIISA layout (version 3) and the key state in element 8.</summary>
		public FinSegment GenerateINKEY(FinOperationMode nOpMode)
		{
			FinSegment aSegment = new FinSegment("INKEY", 3);
			aSegment.SetStringElement(2, 1, "2");
			aSegment.SetStringElement(3, 1, "124");
			int i = 5;
			aSegment.SetStringElement(i, 1, CountryCode ?? "280");
			if (BankCode != null) aSegment.SetStringElement(i, 2, BankCode);
			if (UserID != null) aSegment.SetStringElement(i, 3, UserID);
			aSegment.SetStringElement(i, 4, KeyTypeLetter);
			aSegment.SetIntegerElement(i, 5, KeyNumber);
			aSegment.SetIntegerElement(i, 6, KeyVersion);
			i++;
			aSegment.SetStringElement(i, 1, (KeyTypeLetter == "V") ? "5" : "6");
			aSegment.SetIntegerElement(i, 2, (int)nOpMode);
			aSegment.SetStringElement(i, 3, "10");
			aSegment.SetBinaryElement(i, 4, GetPublicModulus());
			aSegment.SetStringElement(i, 5, "12");
			aSegment.SetBinaryElement(i, 6, GetPublicExponent());
			aSegment.SetStringElement(i, 7, "13");
			i++;
			if (CertificateType > 0 && Certificate != null)
			{
				aSegment.SetIntegerElement(i, 1, CertificateType);
				aSegment.SetBinaryElement(i, 2, Certificate);
			}
			aSegment.SetIntegerElement(8, 1, (int)KeyState);
			return aSegment;
		}

		private static FinSecureKey _ParseKey(FinSegment aSegment, int i)
		{
			FinByteBuffer aModulus = aSegment.GetBinaryElement(i + 1, 4);
			if (aModulus == null) return null;
			FinByteBuffer aExponent = aSegment.GetBinaryElement(i + 1, 6);
			FinSecureKey aKey = new FinSecureKey(aModulus.ToArray(), aExponent?.ToArray());
			aKey.CountryCode = aSegment.GetStringElement(i, 1);
			aKey.BankCode = aSegment.GetStringElement(i, 2);
			aKey.UserID = aSegment.GetStringElement(i, 3);
			switch (aSegment.GetStringElement(i, 4))
			{
				case "V": aKey.KeyType = FinSecureKeyType.BankCipheringKey; break;
				case "D": aKey.KeyType = FinSecureKeyType.UserSignatureKey; break;
				default: aKey.KeyType = FinSecureKeyType.BankAuthenticationKey; break;
			}
			aKey.KeyNumber = aSegment.GetIntegerElement(i, 5);
			aKey.KeyVersion = aSegment.GetIntegerElement(i, 6);
			if (aSegment.ElementExists(i + 2, 1))
			{
				aKey.CertificateType = aSegment.GetIntegerElement(i + 2, 1);
				aKey.Certificate = aSegment.GetBinaryElement(i + 2, 2)?.ToArray();
			}
			return aKey;
		}

		//---------------------------------------------------------------------

		private static CrySignatureScheme _GetScheme(FinOperationMode nOpMode)
		{
			switch (nOpMode)
			{
				case FinOperationMode.ISO9796_1: return CrySignatureScheme.ISO9796_1;
				case FinOperationMode.ISO9796_2: return CrySignatureScheme.ISO9796_2;
				case FinOperationMode.PKCS1: return CrySignatureScheme.PKCS1_V1_5;
				case FinOperationMode.PSS: return CrySignatureScheme.PSS;
			}
			return CrySignatureScheme.Undefined;
		}

		private static CryDigestAlgorithm _GetDigest(FinHash nHash)
		{
			switch (nHash)
			{
				case FinHash.Sha1: return CryDigestAlgorithm.SHA1;
				case FinHash.Sha256:
				case FinHash.Sha256Sha256: return CryDigestAlgorithm.SHA256;
				case FinHash.Sha384: return CryDigestAlgorithm.SHA384;
				case FinHash.Sha512: return CryDigestAlgorithm.SHA512;
				case FinHash.RipeMD160: return CryDigestAlgorithm.RipeMD160;
			}
			return CryDigestAlgorithm.Undefined;
		}

		private static byte[] _LeftPad(byte[] vb, int nLength)
		{
			if (vb.Length >= nLength) return vb;
			byte[] vbPadded = new byte[nLength];
			Buffer.BlockCopy(vb, 0, vbPadded, nLength - vb.Length, vb.Length);
			return vbPadded;
		}
	}
}
