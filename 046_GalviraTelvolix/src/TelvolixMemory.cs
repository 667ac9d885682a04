/*
 * Allocates and releases unmanaged memory through the platform LocalAlloc and LocalFree; each
 * pointer from Alloc is released with Free.
 */
using System;
using System.Runtime.InteropServices;

namespace Galvira.Telvolix
{
	public class TelvolixMemory
	{
		[DllImport( "coredll.dll" )]
		static extern IntPtr LocalAlloc( UInt32 fuFlags, UInt32 cbBytes );

		[DllImport( "coredll.dll" )]
		static extern IntPtr LocalFree( IntPtr p );

		public static IntPtr Alloc( int nSize )
		{
			// Flags 0 requests fixed memory that is not zeroed.
			return LocalAlloc( 0, (uint) nSize );
		}

		public static void  Free( IntPtr p )
		{
			LocalFree( p );
		}
	}
}
