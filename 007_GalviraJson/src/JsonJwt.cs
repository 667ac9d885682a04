/*
 * Reads, builds, signs and checks compact JSON Web Tokens. ParseToken decodes the header and
 * payload into JsonObjects and keeps the raw signing input and signature bytes, which the Verify
 * methods check. _CreateToken writes a fresh header, serializes both parts and stores the new
 * signing input, which CreateHS256 or CreateRS256 then sign and append. Named claims are typed
 * views over the payload, with times stored as whole seconds since the epoch. Because signing
 * input and signature are shared fields, each parse or create replaces the values that later
 * Verify calls use.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Galvira.Crypto;

namespace Galvira.Json
{

	public class JsonJwtException : JsonException
	{
		public JsonJwtException()
		{
		}

		public JsonJwtException(string sMessage)
			: base(sMessage)
		{
		}
	}

	public class JsonJwt
	{
		public JsonJwt()
		{
		}

		public JsonJwt(JsonObject jsPayload)
		{
			m_jsPayload = jsPayload;
		}

		public static JsonJwt ParseToken(string sToken)
		{
			if (sToken == null) {
				throw new ArgumentNullException();
			}
			string[] vsEncodedFields = sToken.Split('.');
			// Two segments are accepted as a token without signature, which leaves m_vbSignature
			// null so both Verify methods return false.
			if (vsEncodedFields.Length < 2 || vsEncodedFields.Length > 3) {
				throw new JsonJwtException();
			}
			// The signing input keeps the segments exactly as received, so verification hashes the
			// original bytes and not a re-serialized payload.
			var aJwt = new JsonJwt {
				m_jsHeader = JsonObject.Parse(Encoding.UTF8.GetString(_Base64UrlDecode(vsEncodedFields[0]))),
				m_jsPayload = JsonObject.Parse(Encoding.UTF8.GetString(_Base64UrlDecode(vsEncodedFields[1]))),
				m_vbSigningInput = Encoding.ASCII.GetBytes(vsEncodedFields[0] + '.' + vsEncodedFields[1]),
				m_vbSignature = vsEncodedFields.Length == 3 ? _Base64UrlDecode(vsEncodedFields[2]) : null
			};
			return aJwt;
		}

		// Public members.

		public string Algorithm
		{
			get { return m_jsHeader?.GetIfNotEmpty(HEADER_ALGORITHM); }
		}

		// Claims.

		public JsonObject Payload
		{
			get { return m_jsPayload; }
			set { m_jsPayload = value; }
		}

		public string Issuer
		{
			get { return (string)GetClaim(CLAIM_ISSUER); }
			set { SetClaim(CLAIM_ISSUER, value); }
		}

		public string Subject
		{
			get { return (string)GetClaim(CLAIM_SUBJECT); }
			set { SetClaim(CLAIM_SUBJECT, value); }
		}

		public string Audience
		{
			get { return (string)GetClaim(CLAIM_AUDIENCE); }
			set { SetClaim(CLAIM_AUDIENCE, value); }
		}

		public DateTime Expiration
		{
			// A missing or non-positive exp gives MaxValue, so IsNowValid then has no upper bound.
			get { return _GetTime(CLAIM_EXPIRATION, DateTime.MaxValue); }
			set { _SetTime(CLAIM_EXPIRATION, value); }
		}

		public DateTime NotBefore
		{
			get { return _GetTime(CLAIM_NOTBEFORE, DateTime.MinValue); }
			set { _SetTime(CLAIM_NOTBEFORE, value); }
		}

		public DateTime IssuedAt
		{
			get { return _GetTime(CLAIM_ISSUEDAT, DateTime.MinValue); }
			set { _SetTime(CLAIM_ISSUEDAT, value); }
		}

		public string Identifier
		{
			get { return (string)GetClaim(CLAIM_JWTID); }
			set { SetClaim(CLAIM_JWTID, value); }
		}

		public string AuthorizedParty
		{
			get { return (string)GetClaim(CLAIM_AUTHORIZEDPARTY); }
			set { SetClaim(CLAIM_AUTHORIZEDPARTY, value); }
		}

		// Generic claim access:

		public JsonValue GetClaim(string sFieldName)
		{
			if (m_jsPayload == null) {
				return null;
			}
			if (!m_jsPayload.HasOwnProperty(sFieldName)) {
				return null;
			}
			return m_jsPayload[sFieldName];
		}

		public void SetClaim(string sFieldName, JsonValue aFieldValue)
		{
			// Null values and JSON null are ignored instead of removing an existing claim; the
			// payload is created on first use.
			if (aFieldValue != null && aFieldValue.JsonType != JsonType.Null) {
				if (m_jsPayload == null) {
					m_jsPayload = new JsonObject();
				}
				m_jsPayload[sFieldName] = aFieldValue;
			}
		}

		// Token validation:

		public bool IsNowValid()
		{
			// Valid from nbf inclusive up to exp exclusive, compared in UTC; missing claims give
			// MinValue and MaxValue and so impose no bound.
			DateTime tUtcExpiration = Expiration.ToUniversalTime();
			DateTime tUtcNotBefore = NotBefore.ToUniversalTime();
			DateTime tUtcNow = DateTime.UtcNow;
			return tUtcNow >= tUtcNotBefore && tUtcNow < tUtcExpiration;
		}

		public bool VerifyHS256(string sSecret)
		{
			if (sSecret == null) {
				throw new ArgumentNullException();
			}
			return VerifyHS256(Encoding.UTF8.GetBytes(sSecret));
		}

		public bool VerifyHS256(byte[] vbKey)
		{
			if (vbKey == null) {
				throw new ArgumentNullException();
			}
			// Header and payload must exist, as after ParseToken or a Create call; a token without
			// signature, or with another alg in its header, reports false.
			if (m_jsHeader == null || m_jsPayload == null) {
				throw new InvalidOperationException();
			}
			if (m_vbSigningInput == null || m_vbSignature == null) {
				return false;
			}
			if (Algorithm != "HS256") {
				return false;
			}
			var aHMAC = new CryHMAC(CryDigestAlgorithm.SHA256);
			aHMAC.Initialize(vbKey);
			aHMAC.HashCore(m_vbSigningInput);
			return CryUtil.CompareBytes(aHMAC.HashFinal(), m_vbSignature);
		}

		public bool VerifyRS256(CryRSA aPublicKey)
		{
			if (aPublicKey == null) {
				throw new ArgumentNullException();
			}
			if (m_jsHeader == null || m_jsPayload == null) {
				throw new InvalidOperationException();
			}
			if (m_vbSigningInput == null || m_vbSignature == null) {
				return false;
			}
			if (Algorithm != "RS256") {
				return false;
			}
			// The SHA-256 digest of the stored signing input is checked through CrySignaturePKCS
			// against the received signature using the given public key.
			byte[] vbHash = _SHA256(m_vbSigningInput);
			var aSignature = new CrySignaturePKCS(aPublicKey);
			return aSignature.VerifyHash(vbHash, CryDigestAlgorithm.SHA256, m_vbSignature);
		}

		// Token creation:

		public string CreateUnsecured()
		{
			return _CreateToken("none");
		}

		public string CreateHS256(string sSecret)
		{
			if (sSecret == null) {
				throw new ArgumentNullException();
			}
			return CreateHS256(Encoding.UTF8.GetBytes(sSecret));
		}

		public string CreateHS256(byte[] vbKey)
		{
			if (vbKey == null) {
				throw new ArgumentNullException();
			}
			// _CreateToken must run first: it sets m_vbSigningInput, which is signed here, and
			// returns header and payload ending in a dot so the encoded signature can be appended.
			string sUnsignedToken = _CreateToken("HS256");

			var aHMAC = new CryHMAC(CryDigestAlgorithm.SHA256);
			aHMAC.Initialize(vbKey);
			aHMAC.HashCore(m_vbSigningInput);
			m_vbSignature = aHMAC.HashFinal();

			return sUnsignedToken + _Base64UrlEncode(m_vbSignature);
		}

		public string CreateRS256(CryRSA aPrivateKey)
		{
			if (aPrivateKey == null) {
				throw new ArgumentNullException();
			}
			string sUnsignedToken = _CreateToken("RS256");

			byte[] vbHash = _SHA256(m_vbSigningInput);
			var aSignature = new CrySignaturePKCS(aPrivateKey);
			m_vbSignature = aSignature.SignHash(vbHash, CryDigestAlgorithm.SHA256);

			return sUnsignedToken + _Base64UrlEncode(m_vbSignature);
		}

		// Private members.

		private string _CreateToken(string sAlg)
		{
			// The header is rebuilt on every call, so fields of a previously parsed header do not
			// carry over; a missing payload throws.
			if (m_jsPayload == null) {
				throw new InvalidOperationException();
			}

			m_jsHeader = new JsonObject();
			m_jsHeader[HEADER_ALGORITHM] = sAlg;
			m_jsHeader[HEADER_MEDIATYPE] = "JWT";

			string sHeader = _Base64UrlEncode(Encoding.UTF8.GetBytes(m_jsHeader.ToString()));
			string sPayload = _Base64UrlEncode(Encoding.UTF8.GetBytes(m_jsPayload.ToString()));

			m_vbSigningInput = Encoding.ASCII.GetBytes(sHeader + '.' + sPayload);
			m_vbSignature = null;

			// The trailing dot leaves an empty signature segment, which forms the complete token
			// returned by CreateUnsecured.
			return sHeader + '.' + sPayload + '.';
		}

		private static string _Base64UrlEncode(byte[] vb)
		{
			// Base64url form: + and / become - and _, and padding is dropped; for example 5 bytes
			// encode to 8 characters ending in one =, which leaves 7.
			string s64 = Convert.ToBase64String(vb);
			s64 = s64.Replace('+', '-');
			s64 = s64.Replace('/', '_');
			s64 = s64.TrimEnd('=');
			return s64;
		}

		private static byte[] _Base64UrlDecode(string s64)
		{
			s64 = s64.Replace('-', '+');
			s64 = s64.Replace('_', '/');
			// Restores padding from the length: remainder 2 needs ==, remainder 3 needs =, and
			// remainder 1 cannot come from base64 so it throws; the 7 characters above get one =
			// back.
			switch (s64.Length % 4) {
				case 0:
					break;
				case 2:
					s64 += "==";
					break;
				case 3:
					s64 += "=";
					break;
				default:
					throw new JsonJwtException();
			}
			return Convert.FromBase64String(s64);
		}

		private static byte[] _SHA256(byte[] vbData)
		{
			var aDigest = new CrySHA256();
			aDigest.Initialize();
			aDigest.HashCore(vbData);
			return aDigest.HashFinal();
		}

		private DateTime _GetTime(string sFieldName, DateTime tDefaultValue)
		{
			if (m_jsPayload != null) {
				// The claim holds seconds; for example 90 becomes 90000 ms and SetTime returns 90
				// seconds past the epoch in local time. Zero, negative, missing or non-numeric
				// values keep the default.
				double nSeconds = m_jsPayload.GetIfNotNaN<double>(sFieldName, 0);
				if (nSeconds > 0) {
					tDefaultValue = JsonDate.SetTime(nSeconds * 1000);
				}
			}
			return tDefaultValue;
		}

		private void _SetTime(string sFieldName, DateTime tValue)
		{
			// MinValue and MaxValue count as unset and write nothing; other values are rounded to
			// whole seconds, so 1500 ms past the epoch becomes 2.
			if (tValue > DateTime.MinValue && tValue < DateTime.MaxValue) {
				SetClaim(sFieldName, Math.Round(JsonDate.GetTime(tValue) / 1000));
			}
		}
		
		// Private declarations.

		private const string HEADER_ALGORITHM = "alg";
		private const string HEADER_MEDIATYPE = "typ";
		private const string HEADER_CONTENTTYPE = "cty";

		private const string CLAIM_ISSUER = "iss";
		private const string CLAIM_SUBJECT = "sub";
		private const string CLAIM_AUDIENCE = "aud";
		private const string CLAIM_EXPIRATION = "exp";
		private const string CLAIM_NOTBEFORE = "nbf";
		private const string CLAIM_ISSUEDAT = "iat";
		private const string CLAIM_JWTID = "jti";
		private const string CLAIM_AUTHORIZEDPARTY = "azp";
		
		private JsonObject m_jsHeader;
		private JsonObject m_jsPayload;
	
		/// <summary>
		/// Exact ASCII bytes of header.payload that are signed or verified; null until a token is
		/// parsed or created.
		/// </summary>
		private byte[] m_vbSigningInput;
		private byte[] m_vbSignature;
	}

} // Galvira.Json
