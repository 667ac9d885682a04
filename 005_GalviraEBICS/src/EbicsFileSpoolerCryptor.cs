// EbicsFileSpoolerCryptor, keeps a spooler password encrypted (AES, key from the
// given key bytes, random IV in front, Base64) for storing it with a contact or in the environment.
namespace Galvira.EBICS
{
	using System;
	using System.IO;
	using System.Security.Cryptography;
	using System.Text;

	//----------------------------------------------------------------------------------------
	internal static class EbicsFileSpoolerCryptor
	{
		/// <summary>The encrypted password, or null for null.</summary>
		public static string Encrypt(byte[] vbKey, string sPassword)
		{
			if (vbKey == null) throw new ArgumentNullException("vbKey");
			if (sPassword == null) return null;
			using (Aes aAes = Aes.Create())
			{
				aAes.Key = _DeriveKey(vbKey);
				aAes.GenerateIV();
				using (MemoryStream aStream = new MemoryStream())
				{
					aStream.Write(aAes.IV, 0, aAes.IV.Length);
					using (CryptoStream aCrypt = new CryptoStream(aStream, aAes.CreateEncryptor(), CryptoStreamMode.Write))
					{
						byte[] vbPlain = Encoding.UTF8.GetBytes(sPassword);
						aCrypt.Write(vbPlain, 0, vbPlain.Length);
					}
					return Convert.ToBase64String(aStream.ToArray());
				}
			}
		}

		/// <summary>The password, or null where there is no secret or it does not decrypt with the key.</summary>
		public static string Decrypt(byte[] vbKey, string sSecret)
		{
			if (vbKey == null) throw new ArgumentNullException("vbKey");
			if (string.IsNullOrEmpty(sSecret)) return null;
			try
			{
				byte[] vbData = Convert.FromBase64String(sSecret);
				using (Aes aAes = Aes.Create())
				{
					aAes.Key = _DeriveKey(vbKey);
					byte[] vbIV = new byte[aAes.BlockSize / 8];
					Buffer.BlockCopy(vbData, 0, vbIV, 0, vbIV.Length);
					aAes.IV = vbIV;
					using (ICryptoTransform aDecryptor = aAes.CreateDecryptor())
					{
						byte[] vbPlain = aDecryptor.TransformFinalBlock(vbData, vbIV.Length, vbData.Length - vbIV.Length);
						return Encoding.UTF8.GetString(vbPlain);
					}
				}
			}
			catch (Exception x) when (x is CryptographicException || x is FormatException || x is ArgumentException)
			{
				return null;
			}
		}

		private static byte[] _DeriveKey(byte[] vbKey)
		{
			using (SHA256 aSha = SHA256.Create())
			{
				return aSha.ComputeHash(vbKey);
			}
		}
	}
}
