namespace Galvira.Crypto
{
	/// <summary>
	/// enumeration of the possible results when trying to load a key file
	/// </summary>
	public enum CryKeyFileResult : int
	{
		/// <summary>
		/// key file load successfull
		/// </summary>
		OK = 0,
		/// <summary>
		/// no key file given
		/// </summary>
		ErrorNoKeyFile,
		/// <summary>
		/// the key file algorithm it not supported (at the
		/// respective compatiblity level)
		/// </summary>
		ErrorNotSupported,
		/// <summary>
		/// the key file has errors in it
		/// </summary>
		ErrorBrokenKeyFile,
		/// <summary>
		/// the password for decrypting the key file is wrong
		/// </summary>
		ErrorWrongPassword
	}
}
