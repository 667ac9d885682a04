/*
 * Holds at most one verified license token for the process. The static constructor tries to load a
 * token file from the directory of the executing assembly, and SetLicenseToken can install a token
 * at run time. Either way, the token must pass the audience, RS256 signature and validity-time
 * checks before it is stored. HaveValidLicense, Subject and the claim readers then answer from the
 * stored token, and they return null or false when no token is loaded.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;

using Galvira.Json;
using Galvira.Crypto;

namespace Galvira.Scraper
{
	public static class ScraperLicense
	{
		const string PUBLICRSAKEY =
			"-----BEGIN RSA PUBLIC KEY-----\r\n" +
			"MIIBCgKCAQEAg4/ejDOdcWo2m4CchxQpBHf4Udpd+QXOeEzyXbRbQdGMZiWC8HuS\r\n" +
			"Od4ZAWRRkCg2Xqp72vWwrQix0Wk4mU1RTcs7YUikHow7S+OQN+IRz3aBiDM3Bw6d\r\n" +
			"NqJVU8b1ISH3zOPNsV3atHUQA5eefbVUDrrKLG0u0HRiTXe3az3IeYJ70Hmm0TFe\r\n" +
			"EBpkAJfD/niAyRxYzBR63Zs3eoBGl9TVTJQg8B0SGgNGPEeRHztglphLU/fCIm+U\r\n" +
			"/Ornn7NBmyHb+PJyp7+jF+3epiT60tuU/WiqcOHEoedfKfWKRjVWbn45tyR0qD3K\r\n" +
			"nzy6opxLj0Sv4dGUnFCTNTcHzY81HEeGMQIDAQAB\r\n" +
			"-----END RSA PUBLIC KEY-----\r\n";
		const string LICENSEFILE = "ScraperLicense.jwt";
		const string AUDIENCE = "ScraperApi";

		static JsonJwt g_aLicenseJwt;
		static string g_sSubject;

		static ScraperLicense()
		{
			// Any failure while finding, reading or checking the file is swallowed, which leaves
			// no license loaded, and HaveValidLicense then reports false.
			try
			{
				// 1. Try the executable path
				string sPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), LICENSEFILE);
				if (File.Exists(sPath))
				{
					SetLicenseToken(File.ReadAllText(sPath, Encoding.UTF8));
				}
			}
			catch
			{
			}

		}

		public static void SetLicenseToken(string sToken)
		{
			SetLicenseToken(sToken, null);
		}

		public static void SetLicenseToken(string sToken, string sSubject)
		{
			// All three checks must pass before either static field is written. A rejected token
			// throws and leaves any license and subject already stored unchanged.
			JsonJwt jwt = JsonJwt.ParseToken(sToken);

			if (jwt.Audience != AUDIENCE)
				throw new ApplicationException("Invalid ScraperLicense.jwt audience!");

			CryRSA aPublKey = CryUtil.PemDecodeRsaPublicKey(PUBLICRSAKEY);
			if (!jwt.VerifyRS256(aPublKey))
				throw new ApplicationException("Invalid ScraperLicense.jwt signature!");

			if (!jwt.IsNowValid())
				throw new ApplicationException("ScraperLicense.jwt is expired!");

			g_aLicenseJwt = jwt;
			// A non-empty subject passed in replaces the token's own Subject claim; null or empty
			// keeps the claim.
			g_sSubject = (String.IsNullOrEmpty(sSubject) ? jwt.Subject : sSubject);
		}

		public static bool HaveValidLicense
		{
			get { return g_aLicenseJwt != null; }
		}

		public static string Subject
		{
			get { return g_sSubject; }
		}

		internal static string GetClaim(string sClaim)
		{
			if (g_aLicenseJwt == null) return null;

			JsonValue claim = g_aLicenseJwt.GetClaim(sClaim);
			if (claim == null) return null;

			return claim.ValueAsString;
		}

		public static bool GetClaimBool(string sClaim)
		{
			if (g_aLicenseJwt == null) return false;

			JsonValue claim = g_aLicenseJwt.GetClaim(sClaim);
			if (claim == null) return false;

			return claim.ValueAsBoolean;
		}

	} // class ScraperLicense
}
