using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace Galvira.Crypto
{
	/// <summary>
	/// Provides a high-quality source of random bytes for cryptographic purposes.
	/// </summary>
	public static class CryRandom
	{
		/// <summary>
		/// The pool starts as the digest of the environment seed, so the first bytes handed out
		/// already depend on it.
		/// </summary>
		static CryRandom()
		{
			g_aMD = new CryRipeMD160();
			g_vbRandomSeed = _GetRandomSeed();
			g_aMD.HashCore(g_vbRandomSeed, 0, g_vbRandomSeed.Length);
			g_vbRandomBytes = g_aMD.HashFinal();
			g_nNextByte = 0;
		}


		/// <summary>
		/// Returns a vector containing the requested number of random bytes.
		/// </summary>
		public static byte[] GetRandomBytes(int nLength)
		{
			if (nLength < 0)
				throw new ArgumentOutOfRangeException();
			byte[] vb = new byte[nLength];
			if (nLength > 0)
				FillRandomBytes(vb, 0, nLength);
			return vb;
		}
		
		/// <summary>
		/// Fills the specified vector with random bytes.
		/// </summary>
		/// <param name="vbRandom">The vector to fill.</param>
		/// <param name="nOffset">The offset into the vector at which to start writing.</param>
		/// <param name="nLength">The number of bytes to write.</param>
		public static void FillRandomBytes(byte[] vbRandom, int nOffset, int nLength)
		{
			if (vbRandom == null)
				throw new ArgumentNullException();
			// The sum can overflow for very large values and then pass this check; the array write
			// would then throw instead.
			if (nOffset < 0 || nLength < 0 || (nOffset + nLength) > vbRandom.Length)
				throw new ArgumentOutOfRangeException();
			while (nLength-- > 0)
				vbRandom[nOffset++] = GetRandomByte();
		}

		/// <summary>
		/// Fills the specified vector with random bytes that are guaranteed to be
		/// non-zero.
		/// </summary>
		public static void FillRandomNonZeroBytes(byte[] vbRandom, int nOffset, int nLength)
		{
			if (vbRandom == null)
				throw new ArgumentNullException();
			if (nOffset < 0 || nLength < 0 || (nOffset + nLength) > vbRandom.Length)
				throw new ArgumentOutOfRangeException();
			while (nLength-- > 0)
			{
				byte byRandom = 0;
				// Zero draws are discarded and redrawn, so the output is uniform over 1..255 and
				// the number of bytes consumed varies.
				while (byRandom == 0)
					byRandom = GetRandomByte();
				vbRandom[nOffset++] = byRandom;
			}
		}
		
		/// <summary>
		/// Returns random byte.
		/// </summary>
		public static byte GetRandomByte()
		{
			// The digest object doubles as the lock, so refilling the pool and advancing the index
			// happen atomically across threads.
			lock (g_aMD)
			{
				if (g_nNextByte >= g_vbRandomBytes.Length)
					_GetRandomBytes();
				return g_vbRandomBytes[g_nNextByte++];
			}
		}

		/// <summary>
		/// Returns random 32-bit integer.
		/// </summary>
		public static int GetRandomInt32()
		{
			return BitConverter.ToInt32(GetRandomBytes(4), 0);
		}

		/// <summary>
		/// Returns a string containing pseudo-random digits (0..9).
		/// </summary>
		public static string GetRandomDigits(int nLength)
		{
			byte[] vbRandom = GetRandomBytes(nLength);
			StringBuilder sbDigits = new StringBuilder(nLength);
			for (int i=0; i < nLength; i++)
			{
				// Dividing 0..255 by 25.6 gives 0..9.96, truncated to 0..9; digits 0-5 get 26 byte
				// values each and 6-9 get 25, so low digits are slightly more likely.
				int nDigit = (int)((float)vbRandom[i]/25.6);
				sbDigits.Append((char)('0' + nDigit));
			}
			return sbDigits.ToString();
		}


		/// <summary>
		/// Gets pseudo-random bytes.
		/// </summary>
		private static void _GetRandomBytes()
		{
			// Each refill hashes the fixed seed plus the previous output, giving a chain of
			// digest-length blocks.
			g_aMD.Initialize();
			g_aMD.HashCore(g_vbRandomSeed, 0, g_vbRandomSeed.Length);
			g_aMD.HashCore(g_vbRandomBytes, 0, g_vbRandomBytes.Length);
			g_vbRandomBytes = g_aMD.HashFinal();
			g_nNextByte = 0;
		}


		/// <summary>
		/// Create a random seed using a variety of environment properties.
		/// </summary>
		private static byte[] _GetRandomSeed()
		{
			// Initial seed based on some environment properties.
			List<byte> liSeed = new List<byte>(100);

			// Process memory consumption.
			long nMemory = GC.GetTotalMemory(false);
			liSeed.AddRange(BitConverter.GetBytes(nMemory));

			// Random uid (Globally Unique IDentifier or GUID).
			Guid aUid = Guid.NewGuid();
			liSeed.AddRange(aUid.ToByteArray());

			// Date and time.
			nMemory = DateTime.Now.Ticks;
			liSeed.AddRange(BitConverter.GetBytes(nMemory));

			// Ticks since last operation system start.
			int nTicks = Environment.TickCount;
			liSeed.AddRange(BitConverter.GetBytes(nTicks));

			// Any environment (path) variables.
			try
			{
				foreach (System.Collections.DictionaryEntry var in Environment.GetEnvironmentVariables())
				{
					liSeed.AddRange(Encoding.ASCII.GetBytes(var.Key.ToString()));
					liSeed.AddRange(Encoding.ASCII.GetBytes(var.Value.ToString()));
				}
			}
			catch {}

			// Crypto API random data.
			byte[] vbCrypto = new byte[256];
			RandomNumberGenerator.Create().GetBytes(vbCrypto);
			liSeed.AddRange(vbCrypto);

			return liSeed.ToArray();
		}


		private static CryDigest g_aMD;				// Digest used to generate the random bytes.
		private static byte[] g_vbRandomSeed;		// Initial random seed.
		private static byte[] g_vbRandomBytes;		// Output buffer of digest length.
		private static int g_nNextByte;				// Index of free byte in buffer.
	}
}
