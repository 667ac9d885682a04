namespace Galvira.Crypto
{
	/// <summary>
	/// the identification of the digest algorithm
	/// </summary>
	public enum CryDigestAlgorithm : int
	{
		/// <summary>
		/// trying to use this is probably a programming error
		/// </summary>
		Undefined = 0,
		/// <summary>
		/// 160 Bit, Bart Preneel, Hans Dobbertin, Antoon Bosselaers
		/// An MD4-based hash function, RIPEMD is based on the design principles
		/// used in MD4.
		/// </summary>
		RipeMD160 = 1,
		/// <summary>
		/// 128 Bit, based on specification of RipeMD-128.
		/// </summary>
		RipeMD128 = 2,
		/// <summary>
		/// 160 Bit, FIPS PUB 180-1, OID 1 3 14 3 2 26
		/// </summary>
		SHA1 = 3,
		/// <summary>
		/// 256 Bit, OID 2 16 840 1 101 3 4 2 1. NIST 2001
		/// replacement for SHA-1
		/// </summary>
		SHA256 = 4,
		/// <summary>
		/// 512 Bit, OID 2 16 840 1 101 3 4 2 3, NIST 2001
		/// </summary>
		SHA512 = 5,
		/// <summary>
		/// 384 Bit, truncated variant of SHA-512, OID: 2 16 840 1 101 3 4 2 2
		/// </summary>
		SHA384 = 6,
		/// <summary>
		/// 512 Bit, Vincent Rijmen, Paulo S. L. M.Barreto, October 2000
		/// </summary>
		Whirlpool = 7,
		/// <summary>
		/// 224 Bit, OID 2 16 840 1 101 3 4 2 4, NIST 2004, RFC 3874
		/// </summary>
		SHA224 = 8,
		/// <summary>
		/// 16 Bytes, also known as Meyer-Schilling, ISO/IEC 10118-2:2000
		/// </summary>
		MDC2 = 9
	}
}
