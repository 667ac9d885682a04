namespace Galvira.Crypto
{
	/// <summary>
	/// Algorithm Identifier of the certificate signature.
	/// As of RFC 3279 and RFC 3447.
	/// </summary>
	public enum CryCertificateSignatureAlgorithm : uint
	{
		// according to RFC 3279
		SHA1WithRSAEncryption = 5,
		// according to RFC 3447
		SHA256WithRSAEncryption = 11,
		/// <summary>
		/// These values match the last arc of the PKCS#1 OIDs for each signature algorithm, such as
		/// 1 2 840 113549 1 1 11 for SHA-256.
		/// </summary>
		SHA384WithRSAEncryption = 12,
		SHA512WithRSAEncryption = 13,
		SHA224WithRSAEncryption = 14
	}
}
