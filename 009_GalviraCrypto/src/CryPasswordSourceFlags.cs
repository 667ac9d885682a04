using System;
using System.Text;

namespace Galvira.Crypto
{
	/// <summary>
	/// flags indicating the allowed character classes
	/// for a password
	/// </summary>
	[Flags]
	public enum CryPasswordCharClasses : int
	{
		/// <summary>
		/// no character class
		/// </summary>
		None = 0,
		/// <summary>
		/// password numbers allowed (0..9)
		/// </summary>
		Digits = 0x0001,
		/// <summary>
		/// password lowercase (unicode lowercase a..z, incl umlauts)
		/// </summary>
		Lower = 0x0002,
		/// <summary>
		/// password uppercase (unicode uppercase A..Z, incl umlauts)
		/// </summary>
		Upper = 0x0004,
		/// <summary>
		/// passwords are limited to US-ASCII charset
		/// </summary>
		Ascii = 0x0008,
		/// <summary>
		/// passwords are limited to ISO-8859-1 (Latin 1) charset
		/// </summary>
		Latin = 0x0010
	}
	/// <summary>
	/// the mode used for random password generation.
	/// </summary>
	public enum CryPasswordMode : int
	{
		/// <summary>
		/// all characters must be digits
		/// </summary>
		Digits = 0,
		/// <summary>
		/// characters must follow the simple text rules, like the German ZKA word list
		/// </summary>
		Text = 1,
		/// <summary>
		/// characters can be picked from all flags
		/// </summary>
		Random = 2,
		/// <summary>
		/// Modes are consecutive values, not flags. Unlike CryPasswordCharClasses, they cannot be
		/// combined, and exactly one mode applies at a time.
		/// </summary>
		Crazy = 3
	}
}
