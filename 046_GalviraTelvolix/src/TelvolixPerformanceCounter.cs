/*
 * Times code with the platform high-resolution counter. The static constructor reads the counter
 * frequency once, and Count returns raw ticks. CountToMillies converts a tick difference to
 * milliseconds, and Start stores a shared start count that either Stop overload reads to show the
 * elapsed time in a message box.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Galvira.Telvolix
{
	public class TelvolixPerformanceCounter
	{
		static long m_nPerfFrequency;

		static TelvolixPerformanceCounter()
		{
			// If the platform reports no high-resolution counter, the exception leaves the static
			// constructor, so the first use of the class throws a TypeInitializationException.
			if ( QueryPerformanceFrequency( ref m_nPerfFrequency ) == 0 )
			{
				throw new NotSupportedException();
			}
		}

		public static long Count
		{
			get
			{
				long nPerfCounter = (long) 0;

				if ( QueryPerformanceCounter( ref nPerfCounter ) == 0 )
				{
					throw new NotSupportedException();
				}

				return nPerfCounter;
			}
		}

		[DllImport( "coredll.dll" )]
		static extern int QueryPerformanceCounter( ref long nPerfCounter );

		[DllImport( "coredll.dll" )]
		static extern int QueryPerformanceFrequency( ref long nPerfFrequency );

		public static int CountToMillies( long nCount )
		{
			// Multiplying before dividing keeps sub-second precision; for example, 2,500,000 ticks
			// at 1,000,000 per second gives 2500 ms.
			return (int) (nCount * 1000 / m_nPerfFrequency);
		}

		/// <summary>
		/// Shared by all callers, so nested or overlapping Start/Stop pairs overwrite each other's
		/// start count.
		/// </summary>
		static long g_nStartCount;

		public static void Start()
		{
			g_nStartCount = Count;
		}

		public static void Stop()
		{
			long nStartCount = g_nStartCount;
			long nCount      = Count;

			MessageBox.Show( "Time: " + CountToMillies( nCount - nStartCount ) + " ms" );
		}

		public static void Stop( string sMessage )
		{
			long nStartCount = g_nStartCount;
			long nCount      = Count;

			MessageBox.Show( sMessage + "\r\n\r\nTime: " + CountToMillies( nCount - nStartCount ) + " ms" );
		}
	}
}
