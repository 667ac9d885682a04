using System;
using System.Text;

using Galvira.Crypto;

namespace Galvira.Crypto
{
	/// <summary>
	/// Implements derivation of a key from a password as defined by PKCS 2.
	/// </summary>
	public class CryPasswordPKCS
	{
		/// <summary>
		/// The code page provider must be registered before the field initializer runs; on .NET
		/// Standard code page 1252 is otherwise unavailable and GetEncoding would throw.
		/// </summary>
		static CryPasswordPKCS()
		{
			Encoding.RegisterProvider( CodePagesEncodingProvider.Instance );
		}

		/// <summary>
		/// Gets or sets the encoding used to encode the password before it is hashed. The
		/// default is Windows-1252, an 8-bit encoding.
		/// </summary>
		public Encoding PasswordEncoding
		{
			get { return m_aEncoding; }
			set { m_aEncoding = value; }
		}


		/// <summary>
		/// Derives a key from the specified password according to PKCS 2, using a simple salt and
		/// iterated hashing.
		/// </summary>
		/// <param name="vbSalt">A salt, or any other array of random bytes. The salt should be at
		/// least 64 bits long. Using a secure random number generator the salt may actually be as
		/// short as 32 bits, but this might allow an attacker to check all possible salt values.
		/// </param>
		/// <param name="nInterationCount">The number of iterations of hash algorithm. This should
		/// be as high as feasible, because it will make any brute-force attack that much more
		/// difficult.</param>
		/// <param name="nDigestAlgorithm">The digest algorithm to use.</param>
		/// <returns>The derived key. Its size is equal to the requested derived key
		/// length.</returns>
		public byte[] DeriveKey( string sPassword, byte[] vbSalt, int nInterationCount,
			CryDigestAlgorithm nDigestAlgorithm, int nDerivedKeyLength )
		{
			byte[] vbPasswordBytes = m_aEncoding.GetBytes(sPassword);
			CryHMAC aHMAC = new CryHMAC(nDigestAlgorithm);
			int nHMACLength = aHMAC.MacLength;

			byte[] vbDerivedKey = new byte[nDerivedKeyLength];
			int nBlocks = 1;
			int nDone = 0;
			// Each pass fills one block of at most MacLength bytes; nDone may overshoot the key
			// length on the last pass, which ends the loop.
			while (nDone < vbDerivedKey.Length)
			{
				byte[] vbLastHash = null;
				// The last block is truncated: for a 20-byte MAC and a 50-byte key, blocks take
				// 20, 20 and then 10 bytes.
				int nAvailable = Math.Min(nHMACLength, vbDerivedKey.Length - nDone);
				// Every iteration's output is XORed into the block, so the block holds U1 xor U2
				// xor ... xor Uc. With a count of zero or less the block stays all zero.
				for (int i = 0; i < nInterationCount; i++)
				{
					aHMAC.Initialize(vbPasswordBytes);
					if (vbLastHash == null)
					{
						// The first iteration hashes salt followed by the block index as a
						// big-endian 32-bit value, starting at 1; later iterations hash only the
						// previous output.
						aHMAC.HashCore(vbSalt);
						aHMAC.HashByte((byte)((nBlocks >> 24) & 0xFF));
						aHMAC.HashByte((byte)((nBlocks >> 16) & 0xFF));
						aHMAC.HashByte((byte)((nBlocks >> 8) & 0xFF));
						aHMAC.HashByte((byte)(nBlocks & 0xFF));
					}
					else
					{
						aHMAC.HashCore(vbLastHash);
					}
					vbLastHash = aHMAC.HashFinal();
					for (int j = 0; j < nAvailable; j++)
						vbDerivedKey[nDone+j] ^= vbLastHash[j];
				}
				nBlocks++;
				// The full MAC length is added even for a truncated final block; it only serves to
				// end the loop.
				nDone += nHMACLength;
			}
			return vbDerivedKey;
		}


		private Encoding m_aEncoding = Encoding.GetEncoding(1252);	// Windows-1252
	}
}
