namespace Galvira.Crypto
{
	/// <summary>
	/// the various file formats that KEYVISTA supports for
	/// key file transfer. The file format is autodetected from
	/// the file content, not the file extension, 
	/// so if the value is stored in a binary or base64 encoded file,
	/// autodetection is not possible.
	/// </summary>
	public enum CryKeyFileFormat : int
	{
		/// <summary>
		/// this value is used internally only for initialization purposes
		/// </summary>
		Null = 0,
		/// <summary>
		/// the RDH, RDH-2 key format.
		/// the file consists of 83 lines with hexadecimal representations.
		/// typical file size is 8 kB
		/// </summary>
		RDH2 = 1,
		/// <summary>
		/// the RDH 10 key format.
		/// the file format is PKIX v1 compliant encoded with PEM
		/// (or PRIVACY-ENHANCED MAIL).
		/// </summary>
		RDH10 = 2,
		/// <summary>
		/// the key format from EBICS 2.2
		/// </summary>
		EBICS = 3,
		/// <summary>
		/// KEYVISTA EES key file format.
		/// The file format is compatible with PKCS#8 and PKCS#5.
		/// </summary>
		GALVIRA = 4
	}
}
