using System;
using System.Text;

namespace Galvira.Crypto
{
	/// <summary>
	/// provides utility methods for working with various crypto data
	/// types and other crypto-related data types. conversion to strings
	/// are provided in HEX notation or PEM notation.
	/// </summary>
	public static class CryUtil
	{
		/// <summary>
		/// encodes a RSA public key as AnsiX509 SubjectPublicKeyInfo
		/// in BER encoding and serializes it to a PEM string
		/// </summary>
		/// <param name="aRSA">the RSA public key</param>
		/// <returns>the RSA public key in PEM string format</returns>
		public static string PemEncodePublicKey(CryRSA aRSA)
		{
			// SubjectPublicKeyInfo wraps the RSA key together with its algorithm identifier. That
			// outer structure is why the generic "PUBLIC KEY" label goes with it, rather than "RSA
			// PUBLIC KEY".
			byte[] vb = aRSA.ExportPublicKeyInfo().Generate(CryDataObjectEncoding.BER);
			return PemEncode(PEM_PUBLICKEY, vb);
		}
		/// <summary>
		/// encodes a RSA public key as a ASN.1 SEQUENCE with
		/// INTEGERs (n,e) in BER encoding. serializes the result
		/// as a PEM string
		/// </summary>
		/// <param name="aRSA">the RSA public key</param>
		/// <returns>the PEM string of the RSA public key</returns>
		public static string PemEncodeRsaPublicKey(CryRSA aRSA)
		{
			// A null key is rejected here, before any export is attempted.
			if(aRSA == null) throw new ArgumentNullException();
			byte[] vb = aRSA.ExportPublicKey().Generate(CryDataObjectEncoding.BER);
			return PemEncode(PEM_RSAPUBLICKEY, vb);
		}
		/// <summary>
		/// decodes a RSA public key in PEM notation produced by
		/// PemEncodeRsaPublicKey()
		/// </summary>
		/// <param name="sPemData">the PEM encoded RSA public key</param>
		/// <returns>the RSA public key object or null on error</returns>
		public static CryRSA PemDecodeRsaPublicKey(string sPemData)
		{
			if(sPemData == null) throw new ArgumentNullException();
			CryRSA aRSA = null;
			// Only a block labelled "RSA PUBLIC KEY" is accepted. A "PUBLIC KEY" block from
			// PemEncodePublicKey is not found, so the result is null rather than an exception.
			byte[] vbData = PemDecode(sPemData, PEM_RSAPUBLICKEY);
			if(vbData != null) {
				CryDataObject aAsnRSA = CryDataObject.Parse(vbData);
				aRSA = CryRSA.ImportPublicKey(aAsnRSA);
			}
			// The result is null only when the begin or end marker is missing. Bad Base64 or a bad
			// structure surfaces from the calls above instead.
			return aRSA;
		}
		/// <summary>
		/// decodes a RSA private key in PEM notation produced by
		/// PemEncodeRsaPrivateKey()
		/// </summary>
		/// <param name="sPemData">the PEM encoded RSA private key</param>
		/// <returns>the RSA key pair object or null on error</returns>
		public static CryRSA PemDecodeRsaPrivateKey(string sPemData)
		{
			CryRSA aRSA = null;
			// Only the "RSA PRIVATE KEY" label matches. Output of PemEncodePrivateKey carries
			// "PRIVATE KEY", so it is not found here and the result is null.
			byte[] vbData = PemDecode(sPemData, PEM_RSAPRIVATEKEY);
			if(vbData != null) {
				CryDataObject aAsnRSA = CryDataObject.Parse(vbData);
				aRSA = CryRSA.ImportPrivateKey(aAsnRSA);
			}
			return aRSA;
		}
		/// <summary>
		/// encodes a RSA private key as AnsiX509 PrivateKeyInfo in BER encoding
		/// and serializes it to a PEM string
		/// </summary>
		/// <param name="aRSA">the RSA private key</param>
		/// <returns>the RSA key pair in PEM string format</returns>
		public static string PemEncodePrivateKey(CryRSA aRSA)
		{
			// PrivateKeyInfo ::= SEQUENCE {
			// INTEGER version Version,
			// AlgorithmIdentifier privateKeyAlgorithm,
			// OCTET STRING privateKey }
			CryDataObject aAsnVersion = CryDataObject.CreateAsnInteger(0);
			// The algorithm identifier is the rsaEncryption OID followed by an explicit ASN.1 NULL
			// as its parameters.
			CryDataObject aAsnAlgorithm = CryDataObject.CreateAsnSequence(new CryDataObjectList() {
				CryDataObject.CreateAsnObjectIdentifier(OID_RSA_RSA),
				CryDataObject.CreateAsnNull() }); // no params
			// The bare RSA key structure is encoded first. Its bytes are then nested as the
			// content of an OCTET STRING.
			byte[] vb = aRSA.ExportPrivateKey().Generate(CryDataObjectEncoding.BER);
			CryDataObject aAsnPrivKey = CryDataObject.CreateAsnOctetString(vb);
			// The element order version, algorithm, key is fixed by the PrivateKeyInfo structure.
			// Reordering produces data other readers reject.
			vb = CryDataObject.CreateAsnSequence(new CryDataObjectList() {
				aAsnVersion, aAsnAlgorithm, aAsnPrivKey }).Generate(CryDataObjectEncoding.BER);
			return PemEncode(PEM_PRIVATEKEY, vb);
		}
		/// <summary>
		/// encodes a RSA private key as a ASN.1 SEQUENCE with
		/// INTEGERs (n,e,d,p,q,dp,dq,qInv) in BER encoding and
		/// serializes the result as a PEM string
		/// </summary>
		/// <param name="aRSA">the RSA private key</param>
		/// <returns>the PEM string of the RSA key pair</returns>
		public static string PemEncodeRsaPrivateKey(CryRSA aRSA)
		{
			byte[] vb = aRSA.ExportPrivateKey().Generate(CryDataObjectEncoding.BER);
			return PemEncode(PEM_RSAPRIVATEKEY, vb);
		}

		// --- PEM ---

		/// <summary>
		/// serializes data to PEM format
		/// </summary>
		/// <param name="sLabel">a data type label like "RSA PUBLIC KEY"</param>
		/// <param name="vbData">a byte array containing the data</param>
		/// <returns>the PEM formatted string</returns>
		public static string PemEncode(string sLabel, byte[] vbData)
		{
			StringBuilder sbPemData = new StringBuilder();
			// The header is "-----BEGIN " + label + "-----". PemDecode searches for exactly this
			// text, so both must build it the same way.
			sbPemData.Append(PEM_PREFIXBEGIN + sLabel + PEM_POSTFIX + NEW_LINE);
			string sData64 = Convert.ToBase64String(vbData);
			// Base64 is cut into 64 character lines. For example, 100 bytes give 136 characters,
			// written as lines of 64, 64 and 8. The strict ">" leaves an exact 64 character
			// remainder as the last line, so no empty line appears.
			while(sData64.Length > 64) {
				sbPemData.Append(sData64.Substring(0, 64));
				sbPemData.Append(NEW_LINE);
				sData64 = sData64.Substring(64);
			}
			// The last line may be short. With empty data it is an empty line between the header
			// and the footer.
			sbPemData.Append(sData64);
			sbPemData.Append(NEW_LINE);
			sbPemData.Append(PEM_PREFIXEND + sLabel + PEM_POSTFIX + NEW_LINE);
			return sbPemData.ToString();
		}
		/// <summary>
		/// deserializes PEM format into raw data
		/// </summary>
		/// <param name="sPemData">the PEM string</param>
		/// <param name="sLabel">the type label of the expected data, like "RSA PUBLIC KEY"</param>
		/// <returns>the binary data or null on error</returns>
		public static byte[] PemDecode(string sPemData, string sLabel)
		{
			string sPemDataStart = PEM_PREFIXBEGIN + sLabel + PEM_POSTFIX;
			string sPemDataEnd = PEM_PREFIXEND + sLabel + PEM_POSTFIX;
			// find the block limits
			int nStart = sPemData.IndexOf(sPemDataStart);
			if(nStart < 0) return null;
			nStart += sPemDataStart.Length;
			// The footer is searched only after the header, so a footer appearing earlier in the
			// text cannot end the block.
			int nEnd = sPemData.IndexOf(sPemDataEnd, nStart);
			if(nEnd < 0) return null;
			// The extracted text still contains the CR/LF line breaks, which
			// Convert.FromBase64String skips as white space. Malformed Base64 throws
			// FormatException instead of returning null.
			return Convert.FromBase64String(sPemData.Substring(nStart, nEnd - nStart));
		}
		private const string PEM_PREFIXBEGIN = "-----BEGIN ";
		private const string PEM_PREFIXEND = "-----END ";
		private const string PEM_POSTFIX = "-----";
		private const string NEW_LINE = "\r\n";
		/// <summary>
		/// label to be used when serializing a X.509 RSA public key in PEM format
		/// </summary>
		public const string PEM_RSAPUBLICKEY = "RSA PUBLIC KEY";
		/// <summary>
		/// label to be used when serializing a X.509 SubjectPublicKeyInfo in PEM format
		/// </summary>
		public const string PEM_PUBLICKEY = "PUBLIC KEY";
		/// <summary>
		/// label to be used when serializing a X.509 RSA private key in PEM format
		/// </summary>
		public const string PEM_RSAPRIVATEKEY = "RSA PRIVATE KEY";
		/// <summary>
		/// label to be used when serializing a X.509 PrivateKeyInfo in PEM format
		/// </summary>
		public const string PEM_PRIVATEKEY = "PRIVATE KEY";
		/// <summary>
		/// label to be used when serializing a X.509 certificate (Certificate as per RFC 3280) in PEM format
		/// </summary>
		public const string PEM_CERTIFICATE = "CERTIFICATE";

		// --- Hex ---

		/// <summary>
		/// digits used for hex format
		/// </summary>
		private static readonly char[] g_vchHexDigits = new char[]
			{ '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };
		/// <summary>
		/// lower case digits used for hex format
		/// </summary>
		private static readonly char[] g_vchLowerHexDigits = new char[]
			{ '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'a', 'b', 'c', 'd', 'e', 'f' };
		/// <summary>
		/// return a hex digit for a number
		/// </summary>
		/// <param name="nDigit">the hex digit [0..15]</param>
		/// <returns>the ASCII hex digit</returns>
		public static char ToHexDigit(int nDigit)
		{
			// Values outside 0..15 are rejected rather than masked.
			if(nDigit < 0 || nDigit > 15) throw new ArgumentOutOfRangeException();
			return g_vchHexDigits[nDigit];
		}
		/// <summary>
		/// return a hex digit for a number in lower case
		/// </summary>
		/// <param name="nDigit">the hex digit [0..15]</param>
		/// <returns>the ASCII hex digit (lower case)</returns>
		public static char ToLowerHexDigit(int nDigit)
		{
			if(nDigit < 0 || nDigit > 15) throw new ArgumentOutOfRangeException();
			return g_vchLowerHexDigits[nDigit];
		}
		/// <summary>
		/// returns the numeric value of a hex digit
		/// </summary>
		/// <param name="ch">an hex digit character [0-9a-fA-F]</param>
		/// <returns>the numeric value of the digit [0..15]</returns>
		public static int FromHexDigit(char ch)
		{
			// Both letter cases are accepted, so upper case and lower case output both parse back.
			if(ch >= '0' && ch <= '9') return ch - '0';
			else if(ch >= 'a' && ch <= 'f') return ch - 'a' + 10;
			else if(ch >= 'A' && ch <= 'F') return ch - 'A' + 10;
			else throw new ArgumentOutOfRangeException();
		}
		/// <summary>
		/// determines whether a character is a hex digit.
		/// valid hex digits are [0-9a-fA-F]
		/// </summary>
		/// <param name="ch">the hex digit to be tested</param>
		/// <returns>if valid hex digit then true else false</returns>
		public static bool IsHexDigit(char ch)
		{
			return (ch >= '0' && ch <= '9') ||
				(ch >= 'a' && ch <= 'f') ||
				(ch >= 'A' && ch <= 'F');
		}
		/// <summary>
		/// converts a hex representation to bytes
		/// </summary>
		/// <param name="sHex">the hex string</param>
		/// <returns>the collected bytes</returns>
		public static byte[] HexToByteArray(string sHex)
		{
			// The length is halved before the odd-length check in the overload runs, so an odd
			// string still ends in ArgumentException.
			byte[] vb = new byte[sHex.Length / 2];
			HexToByteArray(sHex, vb, 0);
			return vb;
		}
		/// <summary>
		/// converts a hex representation to bytes
		/// </summary>
		/// <param name="sHex">the hex string</param>
		/// <param name="vb">the output buffer for the collected bytes</param>
		/// <param name="nOffset">the offset into the buffer</param>
		public static void HexToByteArray(string sHex, byte[] vb, int nOffset)
		{
			if(sHex == null || vb == null) throw new ArgumentNullException();
			// An odd number of digits cannot form whole bytes, so it is rejected before anything
			// is written.
			if((sHex.Length & 1) != 0) throw new ArgumentException();
			int nLength = sHex.Length / 2;
			for(int i = 0; i < nLength; i++) {
				// The first digit is the high nibble, so "A5" becomes 0xA5 (165). The buffer must
				// hold nOffset + length/2 bytes, or the write fails partway through with earlier
				// bytes already set.
				vb[nOffset + i] = (byte)((FromHexDigit(sHex[i * 2]) << 4) + FromHexDigit(sHex[i * 2 + 1]));
			}
		}
		/// <summary>
		/// converts a byte array into a string of
		/// hex digits in upper case
		/// </summary>
		/// <param name="vb">the array of bytes</param>
		/// <param name="nOffset">the position where to start converting</param>
		/// <param name="nLength">the number of bytes to convert</param>
		/// <returns>a string with 2 hex digits for each byte</returns>
		public static string HexFromByteArray(byte[] vb, int nOffset, int nLength)
		{
			return _HexFromByteArray(vb, nOffset, nLength, g_vchHexDigits);
		}
		/// <summary>
		/// converts a byte array into a string of
		/// hex digits in upper case
		/// </summary>
		/// <param name="vb">the array of bytes</param>
		/// <returns>a string with 2 hex digits for each byte</returns>
		public static string HexFromByteArray(byte[] vb)
		{
			return _HexFromByteArray(vb, 0, vb.Length, g_vchHexDigits);
		}
		/// <summary>
		/// converts a byte array into a string of
		/// hex digits in lower case
		/// </summary>
		/// <param name="vb">the array of bytes</param>
		/// <param name="nOffset">the position where to start converting</param>
		/// <param name="nLength">the number of bytes to convert</param>
		/// <returns>a string with 2 hex digits for each byte</returns>
		public static string LowerHexFromByteArray(byte[] vb, int nOffset, int nLength)
		{
			return _HexFromByteArray(vb, nOffset, nLength, g_vchLowerHexDigits);
		}
		/// <summary>
		/// converts a byte array into a string of
		/// hex digits in lower case
		/// </summary>
		/// <param name="vb">the array of bytes</param>
		/// <returns>a string with 2 hex digits for each byte</returns>
		public static string LowerHexFromByteArray(byte[] vb)
		{
			return _HexFromByteArray(vb, 0, vb.Length, g_vchLowerHexDigits);
		}
		/// <summary>
		/// converts a byte into a string of
		/// hex digits in upper case
		/// </summary>
		/// <param name="b">the byte</param>
		/// <returns>a string with 2 hex digits</returns>
		public static string HexFromByte(byte b)
		{
			char[] vch = new char[2];
			// A byte shifted right by 4 is at most 15, so no range check is needed.
			vch[0] = g_vchHexDigits[b >> 4];
			vch[1] = g_vchHexDigits[b & 0x0f];
			return new string(vch);
		}
		/// <summary>
		/// converts a byte into a string of
		/// hex digits in lower case
		/// </summary>
		/// <param name="b">the byte</param>
		/// <returns>a string with 2 hex digits</returns>
		public static string LowerHexFromByte(byte b)
		{
			char[] vch = new char[2];
			vch[0] = g_vchLowerHexDigits[b >> 4];
			vch[1] = g_vchLowerHexDigits[b & 0x0f];
			return new string(vch);
		}
		/// <summary>
		/// converts a word to a character string
		/// </summary>
		/// <param name="n">a 16 bit number (-32768..65535)</param>
		/// <returns>4 hex digits in upper case</returns>
		public static string HexFromWord(int n)
		{
			// Negative values are allowed, and only the low 16 bits are printed. For example, -1
			// gives "FFFF" and -0x8000 gives "8000".
			if(n < -0x8000 || n > 0xffff) throw new ArgumentOutOfRangeException();
			char[] vch = new char[4];
			vch[0] = g_vchHexDigits[(n >> 12) & 0x0f];
			vch[1] = g_vchHexDigits[(n >> 8) & 0x0f];
			vch[2] = g_vchHexDigits[(n >> 4) & 0x0f];
			vch[3] = g_vchHexDigits[(n >> 0) & 0x0f];
			return new string(vch);
		}
		/// <summary>
		/// converts a word to a character string
		/// </summary>
		/// <param name="n">a 16 bit number (-32768..65535)</param>
		/// <returns>4 hex digits in lower case</returns>
		public static string LowerHexFromWord(int n)
		{
			if(n < -0x8000 || n > 0xffff) throw new ArgumentOutOfRangeException();
			char[] vch = new char[4];
			vch[0] = g_vchLowerHexDigits[(n >> 12) & 0x0f];
			vch[1] = g_vchLowerHexDigits[(n >> 8) & 0x0f];
			vch[2] = g_vchLowerHexDigits[(n >> 4) & 0x0f];
			vch[3] = g_vchLowerHexDigits[(n >> 0) & 0x0f];
			return new string(vch);
		}

		/// <summary>
		/// generates a random 128 Bit GUID
		/// </summary>
		/// <returns>the generated GUID</returns>
		public static Guid GenerateGuid()
		{
			return Guid.NewGuid();
		}

		/// <summary>
		/// compare two byte arrays for identity
		/// </summary>
		/// <param name="vb1">the first byte array</param>
		/// <param name="vb2">the second byte array</param>
		/// <returns>if length and all bytes are equal then true else false</returns>
		public static bool CompareBytes(byte[] vb1, byte[] vb2)
		{
			// This also covers both arguments being null, which counts as equal.
			if(vb1 == vb2) return true;
			if(vb1 == null || vb2 == null || vb1.Length != vb2.Length) return false;
			return CompareBytes(vb1, 0, vb2, 0, vb1.Length);
		}
		/// <summary>
		/// compare segments of two byte arrays for identity
		/// </summary>
		/// <param name="vb1">the first byte array</param>
		/// <param name="i1">start offset to compare in first array</param>
		/// <param name="vb2">the second byte array</param>
		/// <param name="i2">start offset to compare in second array</param>
		/// <param name="n">number of bytes to compare</param>
		/// <returns>if the the specified amount of bytes are equal then true else false</returns>
		public static bool CompareBytes(byte[] vb1, int i1, byte[] vb2, int i2, int n)
		{
			// The ranges are validated before the identity shortcut, so a bad range throws even
			// for the same array. An offset plus length that overflows int throws
			// OverflowException.
			if(checked(i1 + n) > vb1.Length || checked(i2 + n) > vb2.Length) throw new ArgumentException();
			if(vb1 == vb2 && i1 == i2) return true;
			if(vb1 == null || vb2 == null) return false;
			// The loop returns at the first differing byte. A length of zero compares as equal.
			for(int i = 0; i < n; i++) {
				if(vb1[i1 + i] != vb2[i2 + i]) return false;
			}
			return true;
		}

		/// <summary>
		/// count the number of bits that are 1 in a number
		/// </summary>
		/// <param name="n">the number (only positive)</param>
		/// <returns>the number of bits in the number</returns>
		public static int PopCount(int n)
		{
			// Negative numbers are rejected.
			if(n < 0) throw new ArgumentException();
			int nResult = 0;
			while(n != 0) {
				// This step clears the lowest set bit, so the loop runs once per 1 bit. For
				// example, 12 (1100) becomes 8, then 0, giving a count of 2.
				n = n & (n - 1);
				nResult++;
			}
			return nResult;
		}

		// --- local methods ---

		private static string _HexFromByteArray(byte[] vb, int nOffset, int nLength, char[] vchHexDigits)
		{
			if(vb == null) throw new ArgumentNullException();
			// A zero length with a valid offset is allowed and yields an empty string.
			if(nOffset < 0 || nLength < 0 || nOffset + nLength > vb.Length) throw new ArgumentOutOfRangeException();
			// Each byte needs two characters, high nibble first.
			char[] vch = new char[nLength * 2];
			for(int i = 0; i < nLength; i++) {
				vch[i * 2] = vchHexDigits[vb[nOffset + i] >> 4];
				vch[i * 2 + 1] = vchHexDigits[vb[nOffset + i] & 0x0f];
			}
			return new string(vch);
		}

		/// <summary>
		/// OBJECT IDENTIFIER (1 2 840 113549 1 1 1) of the RSA Encryption Algorithm
		/// </summary>
		private static readonly uint[] OID_RSA_RSA = { 1, 2, 840, 113549, 1, 1, 1 };
	}
}
