using System;

namespace Galvira.Crypto
{
	/// <summary>
	/// the encoding schemes for CDO objects (CDO = CryptoDataObject)
	/// </summary>
	[Flags]
	public enum CryDataObjectEncoding : int
	{
		/// <summary>
		/// trying to use this is probably a programming error
		/// </summary>
		Undefined = 0,
		/// <summary>
		/// for integers and sequences,
		/// BER encoding is used for serializing
		/// </summary>
		BER = 0x0001,
		/// <summary>
		/// (simple CDO) a simple encapsulation scheme,
		/// compatible with KEYVISTA (AnsiX963, BDF and VDF types).
		/// NOTE: the simple format only differentiates between
		/// ASN.1 INTEGERS/SEQUENCES or ASN.1 STRINGS
		/// </summary>
		Simple = 0x0002,
		/// <summary>
		/// deprecated.
		/// Used for internal tests (Scheme-F0-String)
		/// </summary>
		ZkaNotepadF0 = 0x00010000,
	}
}
