/*
 * Shared helpers for the SubFS code: int time stamps counted in whole seconds from a fixed tick
 * offset, random version 4 GUIDs, placing GUIDs and little-endian ints in byte arrays, comparing
 * byte ranges, and mapping a cipher setting to an AES instance.
 */
using System;
using Galvira.Crypto;

namespace Galvira.SubFileSystem
{
	/// <summary>
	/// Provides support methods for time, GUID creation and other.
	/// </summary>

	public sealed class SubUtil
	{
        public static int GetTimeStamp()
		{
			return SubUtil.ConvertDateTime(DateTime.UtcNow);
		}
		public static int ConvertDateTime(DateTime tDateTime)
		{
			long nValue = tDateTime.Ticks - 630822816000000000;
			// Dates before the offset clamp to 0 and sub-second ticks are dropped, so
			// ConvertTimeStamp gives back the time only to the whole second.
			if (nValue < 0)
				return 0;

			return (int)(nValue / TimeSpan.TicksPerSecond);
		}
		/// <summary>The UTC time of a time stamp made by ConvertDateTime (seconds since 2000-01-01).</summary>
		public static DateTime ConvertTimeStamp(int nTimeStamp)
		{
			return new DateTime(630822816000000000 + (long)nTimeStamp * TimeSpan.TicksPerSecond, DateTimeKind.Utc);
		}
		public static Guid GenerateGUID()
        {
            byte[] vbValues = new byte[16];
			CryRandom.FillRandomBytes(vbValues, 0, 16);

			// In the Guid(byte[]) layout, byte 8 carries the variant bits and the high nibble of
			// byte 7 the version.
			vbValues[8] &= 0x3F;
            vbValues[8] |= 0x80;        // Original GUID-Type 10.
            vbValues[7] &= 0x0F;
            vbValues[7] |= 0x40;		// 'Random' GUID Type 4.

            return new Guid(vbValues);
        }
        public static Guid ExtractGUID(byte[] vbArray, int nOffset)
        {
            byte[] vbValues = new byte[16];
            Buffer.BlockCopy(vbArray, nOffset, vbValues, 0, 16);
            return new Guid(vbValues);
        }
        public static void InsertGUID(Guid tGuid, byte[] vbArray, int nOffset)
        {
            byte[] vbValues = tGuid.ToByteArray();
            Buffer.BlockCopy(vbValues, 0, vbArray, nOffset, 16);
        }
		public static void ConvertToBytes(byte[] vb, int nOffset, int nValue)
		{
			// Writes the low byte first, so 0x12345678 becomes 78 56 34 12 at nOffset to nOffset +
			// 3.
			vb[nOffset++] = (byte)nValue;
			nValue >>= 8;
			vb[nOffset++] = (byte)nValue;
			nValue >>= 8;
            vb[nOffset++] = (byte)nValue;
			nValue >>= 8;
            vb[nOffset] = (byte)nValue;
		}
        public static bool SameBytes(byte[] vb1, int nOffset1, byte[] vb2, int nOffset2, int nLength)
        {
            // A length of 0 compares nothing and returns true.
            for (int nPos = 0; nPos < nLength; nPos++)
            {
                if (vb1[nOffset1 + nPos] != vb2[nOffset2 + nPos])
                    return false;
            }
            return true;
        }
        public static CryBlockCipher GetCipher(SubFileCipher nCipher)
        {
            switch (nCipher)
            {
                case SubFileCipher.AES128:
                    return new CryAES(16);
                case SubFileCipher.AES192:
                    return new CryAES(24);
                case SubFileCipher.AES256:
                    return new CryAES(32);
            }
            // None and any other value give null, which SubReadStream takes as no deciphering.
            return null;
        }
        public static bool IsAlfaNum(string s)
        {
            // Returns true at the first character outside '0' to '9'; an empty or all-digit string
            // gives false.
            for (int i = 0, n = s.Length; i < n; i++)
            {
                char c = s[i];
                if (c < '0' || c > '9') return true;
            }
            return false;
        }
	}
}
