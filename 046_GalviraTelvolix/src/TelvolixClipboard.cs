using System.Runtime.InteropServices;


namespace Galvira.Telvolix
{
	/// <summary>
	/// The TelvolixClipboard class provides a set of static methods that allow you to test
	/// if data is available in the clipboard.
	/// </summary>
	///
	public class TelvolixClipboard
	{
		// Clipboard Formats
		//
		public const int                CF_TEXT                     = 1;
		public const int                CF_BITMAP                   = 2;
		public const int                CF_SYLK                     = 4;
		public const int                CF_DIF                      = 5;
		public const int                CF_TIFF                     = 6;
		public const int                CF_OEMTEXT                  = 7;
		public const int                CF_DIB                      = 8;
		public const int                CF_PALETTE                  = 9;
		public const int                CF_PENDATA                  = 10;
		public const int                CF_RIFF                     = 11;
		public const int                CF_WAVE                     = 12;
		public const int                CF_UNICODETEXT              = 13;


		/// <summary>
		/// Returns true if there is unicode text available on the clipboard.
		/// </summary>
		static public bool ClipboardHasText( )
		{
			// Checks only for Unicode text; clipboard data held only as CF_TEXT or CF_OEMTEXT
			// gives false.
			return ( IsClipboardFormatAvailable( CF_UNICODETEXT ) != 0 );
		}


		// Cyptic Windows functions
		[ DllImport( "coredll.dll", SetLastError = true ) ]
		private static extern short IsClipboardFormatAvailable(
				uint nFormat );
	}
}
