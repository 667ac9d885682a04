namespace Galvira.Crypto
{
	/// <summary>
	/// interface implemented by object capable of RSA signing
	/// </summary>
	public interface ICrySignature
	{
		/// <summary>
		/// sign bytes with the RSA private key and
		/// supply the right padding. the RSA private key is specified in the constructor
		/// </summary>
		/// <param name="vbHash">the data to be signed (a buffer with the "plain data", before encrypting)</param>
		/// <param name="nDigestAlgorithm">hash algorithm used</param>
		/// <returns>the buffer with the encrypted data (encrypted with the RSA private key, similiar to PKCS#1, ISO-9796)</returns>
		byte[] SignHash(byte[] vbHash, CryDigestAlgorithm nDigestAlgorithm);
		/// <summary>
		/// check a signature with RSA public key
		/// </summary>
		/// <param name="vbHash">the hash to be verified</param>
		/// <param name="nDigestAlgorithm">the digest algorithm</param>
		/// <param name="vbSignature">the encoded hash to be checked, a buffer containing the result from a call to SignHash</param>
		/// <returns>if the signature is valid then true else false</returns>
		bool VerifyHash(byte[] vbHash, CryDigestAlgorithm nDigestAlgorithm, byte[] vbSignature);
	}
}
