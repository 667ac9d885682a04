using System;
using System.Runtime.InteropServices;
using Microsoft.WindowsCE.Forms;


namespace Galvira.Telvolix
{
	/// <summary>
	/// The TelvolixChangeNotify class is a wrapper for the Windows CE Shell Change Notification
	/// API.  When a change notification is registered with this wrapper an event is sent when
	/// changed notifications occur on the system.  Use the FileChangeNotify event to capture
	/// these change notifications.
	/// </summary>
	///
	public class TelvolixChangeNotify : MessageWindow, System.IDisposable
	{
		public const int				SHCNE_RENAMEITEM				= 0x00000001;
		public const int				SHCNE_CREATE					= 0x00000002;
		public const int				SHCNE_DELETE					= 0x00000004;
		public const int				SHCNE_MKDIR						= 0x00000008;
		public const int				SHCNE_RMDIR						= 0x00000010;
		public const int				SHCNE_MEDIAINSERTED				= 0x00000020;
		public const int				SHCNE_MEDIAREMOVED				= 0x00000040;
		public const int				SHCNE_DRIVEREMOVED				= 0x00000080;
		public const int				SHCNE_DRIVEADD					= 0x00000100;
		public const int				SHCNE_NETSHARE					= 0x00000200;
		public const int				SHCNE_NETUNSHARE				= 0x00000400;
		public const int				SHCNE_ATTRIBUTES				= 0x00000800;
		public const int				SHCNE_UPDATEDIR					= 0x00001000;
		public const int				SHCNE_UPDATEITEM				= 0x00002000;
		public const int				SHCNE_SERVERDISCONNECT			= 0x00004000;
		public const int				SHCNE_UPDATEIMAGE				= 0x00008000;
		public const int				SHCNE_DRIVEADDGUI				= 0x00010000;
		public const int				SHCNE_RENAMEFOLDER				= 0x00020000;
		public const int				SHCNE_ALLEVENTS					= 0x7FFFFFFF;


		/// <summary>
		/// Registers to be notified about change notifications.  The event mask specifies what
		/// notification events should be get notifying about.  Normally it is OK to get
		/// notified about all notifications.  Use SHCNE_ALLEVENTS to get notified about all
		/// notification events.
		/// </summary>
		///
		public bool Register( int nEventMask )
		{
			// Initialize structure
			//
			SHCHANGENOTIFYENTRY shcne;          // Shell Change Notification structure
			// A null watch directory with no recursion leaves the event mask as the only filter.
			shcne               = new SHCHANGENOTIFYENTRY( );
			shcne.dwEventMask   = nEventMask;
			shcne.pszWatchDir   = System.IntPtr.Zero;
			shcne.fRecursive    = 0;

			// Register for change notification
			//
			bool fRegistered = SHChangeNotifyRegister( Hwnd, ref shcne );
			// Once registered, the flag stays true even if a later Register call fails, so Dispose
			// still deregisters.
			m_fRegistered = ( m_fRegistered ) ? true : fRegistered;
			return fRegistered;
		}
		[ DllImport( "aygshell.dll" ) ]
		private static extern bool SHChangeNotifyRegister(
				IntPtr hWnd,
				[In] ref SHCHANGENOTIFYENTRY pshcne );


		/// <summary>
		/// Deregisters from being notified about change notifications.  It is not normally
		/// necessary to call this.
		/// </summary>
		public bool Deregister( )
		{
			bool fDeregistered = SHChangeNotifyDeregister( Hwnd );
			// The flag is cleared even when deregistration fails, so Dispose will not try again.
			m_fRegistered = false;
			return fDeregistered;
		}
		[ DllImport( "aygshell.dll" ) ]
		private static extern void SHChangeNotifyFree( IntPtr pfcn );
		[ DllImport( "aygshell.dll" ) ]
		private static extern bool SHChangeNotifyDeregister( IntPtr hwnd );


		/// <summary>
		/// Occurs when a change notification is received.
		/// </summary>
		public event EventHandler FileChangeNotify;


		/// <summary>
		/// Calling this method will not throw an exception if disposed more than once.  If
		/// registered, implicitly deregisters.
		/// </summary>
		///
		public void Dispose( )
		{
			// Deregister is called only while registered, so a second Dispose makes no native
			// call.
			if ( m_fRegistered )
			{
				Deregister( );
			}
			base.Dispose( );
		}


		/// <summary>
		/// True if registered for change notifications, False otherwise.
		/// </summary>
		///
		public bool Registered
		{
			get { return m_fRegistered; }
		}


		/// <summary>
		/// Called whenever a change notification is received.
		/// </summary>
		///
		protected virtual void OnFileChangeNotify( EventArgs aEventArgs )
		{
			if ( FileChangeNotify != null )
			{
				FileChangeNotify( this, aEventArgs );
			}
		}
		protected override void WndProc( ref Message m )
		{
			// Only this message with a non-zero LParam carries a notification; the LParam block is
			// freed after handlers run, so handlers must not keep it.
			if ( m.Msg == 0x8101 && m.LParam != System.IntPtr.Zero )
			{
				OnFileChangeNotify( System.EventArgs.Empty );
				SHChangeNotifyFree( m.LParam );
			}
			// Every message is answered with zero before the base window procedure runs.
			m.Result = System.IntPtr.Zero;
			base.WndProc( ref m );
		}


		// Private fields
		//
		private bool m_fRegistered;                                     // True if registered for notification
	}
}
