using System;

namespace Galvira.FinModel
{
	// These are bit-flags.
    [Flags]
	public enum ModelFlags : int
	{
		/// <summary>
		/// Unattended is the only flag.
		/// </summary>
		None		= 0,
		Unattended	= (1 << 0)
	}
}
