using System;
using System.IO;
using System.Reflection;

using Galvira.Crypto;
using Galvira.Json;

namespace Galvira.FinTS
{
	// JSON Web Token (JWT) for use with the FinAPI web services.
	// Header
	// {
	//   "typ": "JWT",
	//   "alg": "RS256"
	// }
	// Payload
	// {
	//   "aud": "FinApi",		// audience, must match AUDIENCE
	//   "sub": ...,			// subject (optional)
	//   "nbf": ...,			// date, not before, token is invalid before this date
	//   "exp": ...,			// date, expiration date, token is invalid after this date (optional)
	//   ...					// further claims read via GetClaim/GetClaimBool
	// }
	// Signature
	// RS256 signature of HEADER.PAYLOAD, verified using PUBLICRSAKEY
	// The whole token is then header.payload.signature (header and payload URL-safe base64 encoded)

	/// <summary>Provides support for FinAPI commercial licensing.</summary>
	public static class FinLicense
	{
		// Compiled-in FinAPI public RSA key for verifying the signature in FinLicense.jwt files.
		private const string PUBLICRSAKEY = "-----BEGIN RSA PUBLIC KEY-----\r\nMIIBCgKCAQEAtYR3DfkKbWIsUvpnpwC+auxgVCS57fSqC1atq5V8Z0Mu/6hmeVc4\r\nbt+u1+GDQkihnNh2x4ijpP0USYx7QksozOhlb7WI2UpYtFihEqL4OfwEtLM0dzBv\r\njZ5rM05PKseTYSfVOFpNVbkTqCa+PgR/1WCUc6cVDP7j9u5WHHQ6czOq/OmnehVU\r\ndzC/rc9T5sG0AWyv7T2axVZ/Vcc8Z/64bWpYSh6GjJ7wZDgXUfl5+XCLfm0MMQgi\r\nRWp5ibjNn0ic7tgrYFCcctKrgs4H05lnWcgw/Hy9LGTCVTPyzm0GszQMFCGcmtC1\r\nMYSiBGMmcbmvrqgYelR2piuqI7vwWTRV3QIDAQAB\r\n-----END RSA PUBLIC KEY-----\r\n";

		// File that is searched in the bin folder of the executing application.
		private const string LICENSEFILE = "FinLicense.jwt";

		// JWT audience value that must be contained in FinLicense.jwt
		private const string AUDIENCE = "FinApi";

		// Static JWT instance used by fin-sharp.
		private static JsonJwt g_aLicenseJwt;
		/// <summary>
		/// Set only together with g_aLicenseJwt after a token passes every check.
		/// </summary>
		private static string g_sSubject;


		// Initializes fin-sharp license from the default license file, if present.
		static FinLicense()
		{
			// Any failure here, including a missing location, an unreadable file or an invalid
			// token, is swallowed so that type initialisation never throws; the library then just
			// reports no licence.
			try {
				// Try to load default file from the bin folder
				string sFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), LICENSEFILE);
				if(File.Exists(sFilePath))
				{
					string sToken = File.ReadAllText(sFilePath, System.Text.Encoding.UTF8);
					SetLicenseToken(sToken);
				}
			}
			catch { }
		}


		/// <summary>This method allows setting the FinLicense.jwt token directly without the need for a physical file.</summary>
		/// <param name="sToken">FinLicense.jwt token value as string.</param>
		/// <exception cref="System.ApplicationException">Invalid license or license expired.</exception>
		public static void SetLicenseToken(string sToken)
		{
			SetLicenseToken(sToken, null);
		}


		/// <summary>This method allows setting the FinLicense.jwt token directly without the need for a physical file and allows specifying the subject customer name (e.g. if the jwt token belongs to a third-party).</summary>
		/// <param name="sToken">FinLicense.jwt token value as string.</param>
		/// <param name="sSubject">Name of the subject (this data is output in the bank APIs).</param>
		/// <exception cref="System.ApplicationException">Invalid license or license expired.</exception>
		public static void SetLicenseToken(string sToken, string sSubject)
		{
			JsonJwt aLicenseJwt = JsonJwt.ParseToken(sToken);

			// The audience is checked before the signature is verified; any failure throws before
			// the static state is touched, so an earlier valid licence stays in place.
			if(aLicenseJwt.Audience != AUDIENCE) throw new ApplicationException("Invalid FinLicense.jwt audience!");

			CryRSA hRsaPublicKey = CryUtil.PemDecodeRsaPublicKey(PUBLICRSAKEY);

			if(!aLicenseJwt.VerifyRS256(hRsaPublicKey)) throw new ApplicationException("Invalid FinLicense.jwt signature!");
			// Time validity is checked only when the token is loaded; HaveValidLicense later
			// reports only that a token was accepted, not whether it has since expired.
			if(!aLicenseJwt.IsNowValid()) throw new ApplicationException("FinLicense.jwt is expired!");

			g_aLicenseJwt = aLicenseJwt;
			// A null or empty subject argument falls back to the token's own subject claim.
			g_sSubject = String.IsNullOrEmpty(sSubject) ? aLicenseJwt.Subject : sSubject;
		}


		/// <summary>Returns <b>true</b> if a valid license has been found and loaded.</summary>
		public static bool HaveValidLicense
		{
			get	{
				return g_aLicenseJwt != null;
			}
		}


		/// <summary>Name of the subject to be output in bank responses if <see cref="HaveValidLicense" /> is <b>true</b>.</summary>
		public static string Subject
		{
			get	{
				return g_sSubject;
			}
		}


		internal static string GetClaim(string sClaim)
		{
			// With no licence loaded, a claim reads as null and a flag claim reads as false, the
			// same as a claim that is absent.
			if(g_aLicenseJwt == null) return null;

			JsonValue aClaim = g_aLicenseJwt.GetClaim(sClaim);
			if(aClaim == null) return null;

			return aClaim.ValueAsString;
		}

		internal static bool GetClaimBool(string sClaim)
		{
			if(g_aLicenseJwt == null) return false;

			JsonValue aClaim = g_aLicenseJwt.GetClaim(sClaim);
			if(aClaim == null) return false;

			return aClaim.ValueAsBoolean;
		}
	}
}
