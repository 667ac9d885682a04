using System;
using Quatetec.Crypto;

namespace Quatetec.SubFileSystem
{
	/// <summary>
	/// An encryption token for file systems.
	/// </summary>
	internal class SubCryptPassword : ISubCryptToken
	{
		private byte[] m_vbPassKey;
		/// <summary>
		/// Derives a 32-byte key from the password, a fresh random salt and, if requested, a device
		/// ID. It writes salt, encrypted salt and device hash into the header. If the device ID is
		/// missing, it returns NoDeviceID before the header or the stored key is touched.
		/// </summary>
		public SubFileResult InitPassword(SubFileHeader aHeader, string sPassword,
			int nPassIterations, SubFileSecurityFlags nSecFlags)
		{
			byte[] vbDeviceID = null;
			byte[] vbDeviceHash = null;
			if ((nSecFlags & SubFileSecurityFlags.UseDeviceID) != 0)
			{
				vbDeviceID = _GetDeviceSalt();
				if (vbDeviceID == null) return SubFileResult.NoDeviceID;
				vbDeviceHash = _ComputeHeaderHash(vbDeviceID);
			}

			// 32 bytes salt
			byte[] vbSalt = new byte[32];
			CryRandom.FillRandomBytes(vbSalt, 0 /* nStartIndex */, 32 /* nCount */);

			// Pass key
			byte[] vbPassKey = _DerivePassKey(sPassword, nPassIterations, vbSalt, vbDeviceID);

			// Encrypt salt with pass key
			byte[] vbSaltCrypt = new byte[32];
			// The 32-byte salt is encrypted as two 16-byte AES blocks, at offsets 0 and 16.
			CryAES aCipher = new CryAES(32 /* nKeyBytes */);
			aCipher.Initialize(vbPassKey, true /* fEncrypt */);
			aCipher.CryptBlock(vbSalt, 0, vbSaltCrypt, 0);
			aCipher.CryptBlock(vbSalt, 16, vbSaltCrypt, 16);


			// everything is fine -> store new vbPassKey in SubFile

			m_vbPassKey = vbPassKey;

			// store new data into header

			aHeader.SecurityFlags = nSecFlags;
			aHeader.PassIterations = nPassIterations;
			aHeader.SetSalt(vbSalt, 0);
			aHeader.SetSaltCrypt(vbSaltCrypt, 0);
			aHeader.SetDeviceHash(vbDeviceHash, 0);

			return SubFileResult.Success;
		}
		/// <summary>
		/// Always draws a new salt, so the previous key and header salt are replaced, not
		/// re-encrypted.
		/// </summary>
		public SubFileResult ChangePassword(SubFileHeader aHeader, string sPassword, int nPassIterations,
			SubFileSecurityFlags nSecFlags)
		{
			return InitPassword(aHeader, sPassword, nPassIterations, nSecFlags);
		}

		/// <summary>
		/// Data is copied into a fixed 256-byte buffer, and input longer than that makes BlockCopy
		/// throw. The result is always 256 bytes. Only whole blocks covering nLength are encrypted,
		/// and the rest stay zero.
		/// </summary>
		public byte[] Encrypt(byte[] vbData)
		{
			int nLength = vbData.Length;
			byte[] vbInp = new byte[256];
			byte[] vbOut = new byte[256];
			Buffer.BlockCopy(vbData, 0, vbInp, 0, nLength);

			CryAES aCipher = new CryAES(32 /* nKeyBytes */);
			aCipher.Initialize(m_vbPassKey, true /* fEncrypt */);
			int nIndex = 0;
			while (nIndex < nLength)
			{
				aCipher.CryptBlock(vbInp, nIndex, vbOut, nIndex);
				nIndex += aCipher.BlockSize;
			}
			return vbOut;
		}

		public void Release()
		{
		    // We've probably got phsym in memory; but nothing we can do about it
		    // from here, as this is a managed heap:
		    m_vbPassKey = null;
		}

	    private static byte[] _GetDeviceSalt()
		{
			return null;
		}

		private static byte[] _ComputeHeaderHash(byte[] vbData)
		{
			// The Quatetec device ID constant (placeholder value).
			byte[] vbQuatetecID = new byte[16];
			byte[] vbHash;
			CryRipeMD160 aRipe = new CryRipeMD160();
			aRipe.Initialize();
			aRipe.HashCore(vbQuatetecID);
			aRipe.HashCore(vbData);
			vbHash = aRipe.HashFinal();
			return vbHash;
		}

		private static byte[] _DerivePassKey(string sPassword, int nIterations,
			byte [] vbSalt, byte[] vbDeviceID)
		{
			byte[] vbPassKey = _ComputePassHash(sPassword, vbDeviceID);

			// Each round re-keys AES with the current key, encrypts the salt and XORs the 32
			// result bytes into the key, so every round depends on the one before. Zero or
			// negative iterations leave the password hash as the key.
			if (nIterations > 0)
			{
				CryAES aCipher = new CryAES(32 /* nKeyBytes */);
				byte[] vbTest = new byte[32];
				for (int i = 0 ; i < nIterations ; i++)
				{
					aCipher.Initialize(vbPassKey, true /* fEncrypt */);
					aCipher.CryptBlock(vbSalt, 0, vbTest, 0);
					aCipher.CryptBlock(vbSalt, 16, vbTest, 16);
					for (int j = 0 ; j < 32 ; j++)
						vbPassKey[j] ^= vbTest[j];
				}
			}
			return vbPassKey;
		}

		private static byte[] _ComputePassHash(string sPassword, byte[] vbDeviceID)
		{
			// Some constant specific to password derivation (placeholder value)
			byte[] vbPassID = new byte[32];
			// UTF-16 little-endian, so "ab" is hashed as 4 bytes.
			byte[] vbPassBytes = System.Text.Encoding.Unicode.GetBytes(sPassword);
			CryRipeMD160 aRipe = new CryRipeMD160();
			aRipe.HashCore(vbPassID);	// master password salt
			aRipe.HashCore(vbPassBytes); // master password
            if(vbDeviceID != null)
			    aRipe.HashCore(vbDeviceID);	// device key
			byte[] vbHash = aRipe.HashFinal();

			// The result is a 160 bit key => create a 256 bit key:
			byte[] vbKeyIter = new byte[32];
			// Running XOR over the hash, reused cyclically. With a 20-byte hash, key[1] = h0^h1,
			// key[19] = h0^...^h19 and key[20] = key[19]^h0.
			byte bVal = 0;
			int nHashLen = vbHash.Length;
			for (int i = 0 ; i < 32 ; i++)
			{
				bVal ^= vbHash[i % nHashLen];
				vbKeyIter[i] = bVal;
			}
			return vbKeyIter;
		}
	}
}
