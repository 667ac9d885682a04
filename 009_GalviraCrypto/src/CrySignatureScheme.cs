namespace Galvira.Crypto
{
	/// <summary>
	/// the signature encoding scheme identifies the meaning of
	/// bits in the encrypted hash on the right side of the result.
	/// </summary>
	public enum CrySignatureScheme : int
	{
		/// <summary>
		/// trying to use this is probably a programming error
		/// </summary>
		Undefined = 0,
		/// <summary>
		/// (ISO/IEC 9796-1, DS 1). ISO9796 message recovery mode.
		/// (only relevant for RSA using limited character sets)
		/// </summary>
		ISO9796_1 = 1,
		/// <summary>
		/// (ISO/IEC 9796-2, DS 2). ISO9796 non-message recovery mode.
		/// (only relevant for RSA using full 8 bit character sets)
		/// </summary>
		ISO9796_2,
		/// <summary>
		/// (PKCS#1 v1.5, IETF RFC 2313). signature mode with
		/// padding before the encrypted hash on the right side of the bits.
		/// </summary>
		PKCS1_V1_5,
		/// <summary>
		/// (DIN application notes to DS #1 and DS #2, 2003).
		/// German applications standard for digital signatures using the
		/// ISO9796-1/-2 mode in combination with cryptographic hashes (on the right side of the bits).
		/// </summary>
		DINSIG,
		/// <summary>
		/// (RFC 3447, PKCS#1 V2.1) probabilistic signature scheme.
		/// </summary>
		PSS,
	}
}
