namespace Galvira.Crypto
{
	/// <summary>
	/// encryption schemes
	/// </summary>
	public enum CryKeyExchangeScheme : int
	{
		/// <summary>
		/// trying to use this is probably a programming error
		/// </summary>
		Undefined = 0,
		/// <summary>
		/// The block to be encrypted (bytes) is written into the
		/// lowest bytes of the block to be encrypted while the
		/// rest of the bytes are filled with zero
		/// </summary>
		ZeroPad = 1,
		/// <summary>
		/// As per PKCS#1 V1.5, the encryption block contains
		/// 00 02 RND 00 bytes of payload.
		/// </summary>
		PKCS1_V1_5 = 2
	}
}
