/*
 * Estimates password strength and generates random passwords. Strength comes from the character
 * classes a password uses: GetCharClasses ORs the class of each character, GetStrength turns the
 * widest class present and the length into whole bits, and GetRating converts those bits and a
 * time per guess into a rating. Generate either routes Text mode to GenerateText for pronounceable
 * lowercase output, or draws uniformly from the charset GetCharset returns. Both generators draw
 * four CryRandom bytes per character.
 */
using System;
using System.Text;

namespace Galvira.Crypto
{
	public static class CryPasswordGenerator
    {
		const string DIGITS = "0123456789";
		const string LOWER = "abcdefghijklmnopqrstuvwxyz";
		const string UPPER = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
		const string SPECIAL = "!\"#$%&()*+,-./:;<=>?@[\\]_{|}";

		#region Strength meter

		public static CryPasswordCharClasses GetCharClass(char ch)
		{
			if (ch >= '0' && ch <= '9')
				return CryPasswordCharClasses.Digits;

			if (ch >= 'a' && ch <= 'z')
				return CryPasswordCharClasses.Lower;

			if (ch >= 'A' && ch <= 'Z')
				return CryPasswordCharClasses.Upper;

			// Any character below 127 that is not a letter or digit counts as Ascii, including
			// space and control characters. Anything from 127 up is Latin.
			if (ch < (char)127)
				return CryPasswordCharClasses.Ascii;

			return CryPasswordCharClasses.Latin;
		}

		public static CryPasswordCharClasses GetCharClasses(string sPassword)
		{
			CryPasswordCharClasses charclasses = CryPasswordCharClasses.None;

			for (int n = 0; n < sPassword.Length; n++)
			{
				char ch = sPassword[n];
				charclasses |= GetCharClass(ch);
			}
			return charclasses;
		}

		public static int GetStrength(string sPassword)
		{
			if (string.IsNullOrEmpty(sPassword))
				return 0;

			CryPasswordCharClasses charclasses = GetCharClasses(sPassword);

			// Bits of entropy per character, as 16.16 fixed point.
			int entropy = 0;

			// Only the richest class present sets the per-character rate, so a single Latin
			// character rates the whole password at the Latin rate.
			if      ((charclasses & CryPasswordCharClasses.Latin) != 0)
				entropy = 497088;
			
			else if ((charclasses & CryPasswordCharClasses.Ascii) != 0)
				entropy = 430562;

			else if ((charclasses & CryPasswordCharClasses.Upper) != 0)
				entropy = 390214;

			else if ((charclasses & CryPasswordCharClasses.Lower) != 0)
				entropy = 338816;

			else if ((charclasses & CryPasswordCharClasses.Digits) != 0)
				entropy = 217705;

			// Rounds the fixed-point product to the nearest bit. For eight digits: 217705 * 8 +
			// 32768 = 1774408, and shifting right by 16 gives 27.
			return (entropy * sPassword.Length + 32768) >> 16;
		}

		public static CryPasswordRating GetRating(int nStrength, double nSecondsPerPassword)
		{
			if (nStrength < 0)
				throw new ArgumentException();

			if (nSecondsPerPassword <= 0)
				throw new ArgumentException();

			if (nStrength == 0)
				return CryPasswordRating.None;

			// On average an attacker searches half of the 2^nStrength keyspace. For strength 27 at
			// 1e-6 seconds per guess, 134217728 * 1e-6 / 2 is about 67 seconds, which rates Weak.
			double secstocrack = Math.Pow(2, nStrength) * nSecondsPerPassword / 2;
			const double ONE_YEAR = 31536000; // 365 * 86400

			CryPasswordRating rating;

			if (secstocrack < ONE_YEAR)
				rating = CryPasswordRating.Weak;

			else if (secstocrack < 10 * ONE_YEAR)
				rating = CryPasswordRating.Medium;

			else if (secstocrack < 100 * ONE_YEAR)
				rating = CryPasswordRating.Strong;

			else
				rating = CryPasswordRating.VeryStrong;

			return rating;
		}

		#endregion

		#region Password generator

		public static string Generate(int nLength, CryPasswordMode nMode)
		{
			// Text mode never uses GetCharset; it builds alternating vowel and consonant text
			// instead.
			if (nMode == CryPasswordMode.Text)
				return GenerateText(nLength);

			string sCharset = GetCharset(nMode);
			return Generate(nLength, sCharset);
		}

		public static string GenerateText(int nLength)
		{
			StringBuilder sb = new StringBuilder(nLength);
			byte[] bytes = new byte[4];
			
			for (int n = 0; n < nLength; n++)
			{
				CryRandom.FillRandomBytes(bytes, 0, 4);
				uint rand = BitConverter.ToUInt32(bytes, 0);

				string charset = LOWER;

				// The second character and the last character (when there are at least three)
				// always switch type from the one before them: a vowel follows a consonant, and a
				// consonant follows a vowel. The first character may be any lowercase letter.
				if (n == 1 || (n >= 2 && n == (nLength - 1)))
				{
					if ("aeiou".IndexOf(sb[n-1]) >= 0)
						charset = "bcdfghjklmnpqrstvwxyz";
					else
						charset = "aeiou";
				}
				else if (n >= 2)
				{
					bool isvowel1 = ("aeiou".IndexOf(sb[n - 2]) >= 0);
					bool isvowel2 = ("aeiou".IndexOf(sb[n - 1]) >= 0);

					// After v or w a vowel is forced. After two vowels a consonant is forced, and
					// after two consonants a vowel. After one of each, any lowercase letter may
					// follow.
					if ("vw".IndexOf(sb[n - 1]) >= 0)
						charset = "aeiou";
					else if (isvowel1 && isvowel2)
						charset = "bcdfghjklmnpqrstvwxyz";
					else if (!isvowel1 && !isvowel2)
						charset = "aeiou";
					else
						charset = LOWER;
				}

				uint count = (uint)charset.Length;
				// The four random bytes, read as an unsigned 32-bit value, are reduced modulo the
				// charset size to pick an index.
				sb.Append(charset[(int)(rand % count)]);
			}
			return sb.ToString();
		}

		public static string Generate(int nLength, string sCharset)
		{
			StringBuilder sb = new StringBuilder(nLength);
			byte[] bytes = new byte[4];
			
			for (int n = 0; n < nLength; n++)
			{
				CryRandom.FillRandomBytes(bytes, 0, 4);
				uint rand = BitConverter.ToUInt32(bytes, 0);

				uint count = (uint)sCharset.Length;
				sb.Append(sCharset[(int)(rand % count)]);
			}
			return sb.ToString();
		}

		#endregion

		#region Modes

		public static string GetCharset(CryPasswordMode nMode)
		{
			string sCharset = null;

			switch (nMode)
			{
				case CryPasswordMode.Digits:
					sCharset = DIGITS;
					break;

				// This entry is reached only when GetCharset is called directly, because Generate
				// sends Text to GenerateText.
				case CryPasswordMode.Text:
					sCharset = LOWER;
					break;

				case CryPasswordMode.Random:
					sCharset = DIGITS + LOWER + UPPER;
					break;

				case CryPasswordMode.Crazy:
					sCharset = DIGITS + LOWER + UPPER + SPECIAL;
					break;
			}
			return sCharset;
		}

		public static CryPasswordMode GetMode(string sPassword)
		{
			CryPasswordCharClasses charclasses = GetCharClasses(sPassword);

			// Digits-only maps to Digits and lowercase-only to Text. Any other mix of digits and
			// letters maps to Random, and anything containing another class maps to Crazy.
			if (charclasses == CryPasswordCharClasses.Digits)
				return CryPasswordMode.Digits;

			else if (charclasses == CryPasswordCharClasses.Lower)
				return CryPasswordMode.Text;

			else if ((charclasses & (CryPasswordCharClasses.Digits | CryPasswordCharClasses.Lower | CryPasswordCharClasses.Upper)) == charclasses)
				return CryPasswordMode.Random;

			return CryPasswordMode.Crazy;
		}

		#endregion
	}
}
