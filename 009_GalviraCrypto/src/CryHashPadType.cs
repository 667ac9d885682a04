namespace Galvira.Crypto
{
	/// <summary>
	/// the kind of data used to pad the hash string up to size
	/// of RSA (n)
	/// </summary>
	public enum CryHashPadType : int
	{
		/// <summary>
		/// the pad byte is 0x00
		/// </summary>
		PadZero = 0,
		/// <summary>
		/// the pad byte is 0x00 with 1 bit that is set before padding
		/// </summary>
		PadZeroWithLeadingBit = 1,
		/// <summary>
		/// the pad byte is 0xff
		/// </summary>
		PadFF16 = 2,
	}
}
