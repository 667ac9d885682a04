using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Galvira.Telvolix
{
	/// <summary>
	/// The TelvolixConnMgr class is a wrapper for the Windows CE Connectoin Manager API.
	/// A TelvolixConnMgr object must be instantiated succesfully before connections can
	/// be established.
	/// </summary>
	///
	public class TelvolixConnMgr : IDisposable
	{
		/// <summary>
		/// Constructor initializes connection manager.  Requires successful initialization
		/// for construction to complete.  If Connection manager does not initialize within 10
		/// sec, construction is aborted and exception is thrown.
		/// </summary>
		///
		public TelvolixConnMgr( )
		{
			// Wait for ready event
			//
			IntPtr hConnMgrReadyEvent = ConnMgrApiReadyEvent();
			if ( hConnMgrReadyEvent == IntPtr.Zero )
			{
				throw new System.ApplicationException( "Failed to get ConnMgrApiReadyEvent!" );
			}
			// Wait 10 seconds for ready event, if fails abort.
			//
			uint nParam = WaitForSingleObject( hConnMgrReadyEvent, 10000 );
			// Zero means the event was signalled; a timeout or failure returns another value and
			// the constructor throws.
			if ( nParam != 0 )  // if 0, ready event signaled, else error or timeout
			{
				throw new System.ApplicationException( "ConnMgr not ready within 10 sec!" );
			}
			// The connection managers ready event handle needs to be closed.  We don't hold on
			// to it since we have no need to use it after construction.
			//
			CloseHandle( hConnMgrReadyEvent );
		}


		/// <summary>
		/// Destructor standard finalize pattern.
		/// </summary>
		///
		~TelvolixConnMgr( )
		{
			// Resources not disposed with call to Dispose(), so clean 'em up
			//
			_Dispose( false );
		}


		/// <summary>
		/// Dispose of any outstanding connections, and call GC.SuppressFinalize.
		/// </summary>
		///
		public void Dispose( )
		{
			_Dispose( true );
			GC.SuppressFinalize( this );
		}


		/// <summary>
		/// The fDisposing flag is not consulted; the finalizer also releases the handle, since it
		/// is unmanaged.
		/// </summary>
		private void _Dispose( bool fDisposing )
		{
			// Release any outstanding connections
			//
			if ( m_hConnection != IntPtr.Zero )
			{
				ConnMgrReleaseConnection( m_hConnection, 0 );
				m_hConnection = IntPtr.Zero;
			}
		}


		/// <summary>
		/// Returns true if this instance has a connection handle.  TelvolixConnMgr has the
		/// concept of being connected or not connected.
		/// </summary>
		///
		public bool HaveConnection
		{
			get { return m_hConnection != IntPtr.Zero; }
		}

		/// <summary>
		/// Returns the status of a connection.
		/// </summary>
		/// <exception cref="System.InvalidOperationException">
		/// Invalid operation execption is thrown if Connection has not been made.
		/// </exception>
		///
		public TelvolixConnMgrStatus Status
		{
			get
			{
				if ( m_hConnection == IntPtr.Zero )
				{
					throw new InvalidOperationException( );
				}
				uint dwStatus;
				// The return code is not checked, so on failure the status is whatever the native
				// call left.
				uint nReturn = ConnMgrConnectionStatus( m_hConnection, out dwStatus );
				return (TelvolixConnMgrStatus)dwStatus;
			}
		}


		/// <summary>
		/// Establish a connection without waiting to get all the details of the connection.
		/// A call to Status will return connection details.
		/// </summary>
		/// <returns>
		/// Returns true if the connection request was accepted, false otherwise.
		/// </returns>
		/// <exception cref="System.InvalidOperationException">
		/// Thrown if connection already established.
		/// </exception>
		///
		public bool EstablishConnection(
				TelvolixConnMgrPriority nPriority,
				bool fExclusive,
				bool fDisabled )
		{
			if ( m_hConnection != IntPtr.Zero )
			{
				throw new InvalidOperationException( );
			}

			// Establish a connection in async mode
			//
			_InitConnInfo( nPriority, fExclusive, fDisabled );
			// The handle is written even if the call fails, so HaveConnection may be true after a
			// false return.
			uint nReturn = ConnMgrEstablishConnection( ref m_tConnInfo, out m_hConnection );
			return nReturn == 0;
		}


		/// <summary>
		/// Establish a connection waiting to get all the details of the connection.  After
		/// a call to EstablishConnectionSync, a call to Status will always return a connection
		/// state.
		/// </summary>
		/// <returns>
		/// Returns the status of the connection.
		/// </returns>
		/// <exception cref="System.InvalidOperationException">
		/// Thrown if connection already established.
		/// </exception>
		///
		public TelvolixConnMgrStatus EstablishConnectionSync(
				int nTimeout,
				TelvolixConnMgrPriority nPriority,
				bool fExclusive,
				bool fDisabled )
		{
			if ( m_hConnection != IntPtr.Zero )
			{
				throw new System.InvalidOperationException( );
			}

			// Establish a connection in sync mode
			//
			uint nStatus = 0;
			_InitConnInfo( nPriority, fExclusive, fDisabled );
			// The return code is ignored; the caller relies on the returned status only.
			ConnMgrEstablishConnectionSync(
					ref m_tConnInfo,
					out m_hConnection,
					(uint)nTimeout,
					out nStatus );
			return (TelvolixConnMgrStatus)nStatus;
		}


		/// <summary>
		/// Releases the connection and the connection is not cached.  Same as callling
		/// ReleaseConnection( 0 ).
		/// </summary>
		///
		public void ReleaseConnection( )
		{
			ReleaseConnection( 0 );
		}


		/// <summary>
		/// Releases the connection and the connection is cached based upon the value of
		/// Cache.  This method need only be called once.  If there are additional
		/// EstablishConnection requests, Release connection only needs to be called once to
		/// relinquish all outstanding request.  In cachin mode, subsequent requests will be
		/// answered from the cache.
		/// </summary>
		/// <param name ="nCache">
		/// Number of seconds that the connection should remain cached.  Zero means do not
		/// cache.
		/// </param>
		///
		public void ReleaseConnection( int nCache )
		{
			if ( m_hConnection != IntPtr.Zero )
			{
				// Clearing the handle makes a second release do nothing and lets a new connection
				// be established.
				ConnMgrReleaseConnection( m_hConnection, nCache );
				m_hConnection = IntPtr.Zero;
			}
		}


		private void _InitConnInfo( TelvolixConnMgrPriority nPriority, bool fExclusive, bool fDisabled )
		{
			// Initialize connection information 
			//
			m_tConnInfo.cbSize              = 64;	// size of CONNMGR_CONNECTIONINFO
			// Only the destination network is set as a parameter, so the cost, bandwidth and
			// latency fields below are ignored.
			m_tConnInfo.dwParams            = CONNMGR_PARAM_GUIDDESTNET;
			m_tConnInfo.dwFlags             = 0x0000000F;	// CONNMGR_FLAG_PROXY_ALL
			m_tConnInfo.dwPriority          = (uint)nPriority;
			m_tConnInfo.bExclusive          = (uint)( ( fExclusive ) ? 1 : 0 );
			m_tConnInfo.bDisabled           = (uint)( ( fDisabled ) ? 1 : 0 );
			m_tConnInfo.guidDestNet         = TelvolixConnMgr.DestNetInternet;
			m_tConnInfo.hWnd                = System.IntPtr.Zero;
			m_tConnInfo.uMsg                = 0;
			m_tConnInfo.lParam              = 0;
			m_tConnInfo.ulMaxCost           = 0;
			m_tConnInfo.ulMinRcvBw          = 0;
			m_tConnInfo.ulMaxConnLatency    = 0;
		}


		// CONNECTION INFO structure
		//
		[ StructLayout( LayoutKind.Sequential, CharSet=CharSet.Unicode) ]
		internal struct CONNMGR_CONNECTIONINFO
		{
			internal uint           cbSize;
			internal uint           dwParams;
			internal uint           dwFlags;
			internal uint           dwPriority;
			internal uint           bExclusive;
			internal uint           bDisabled;
			internal Guid           guidDestNet;
			internal IntPtr         hWnd;
			internal uint           uMsg;
			internal Int32          lParam;
			internal uint           ulMaxCost;
			internal uint           ulMinRcvBw;
			internal uint           ulMaxConnLatency;
		};

		internal const uint CONNMGR_PARAM_GUIDDESTNET   = 0x00000001;
		internal const uint CONNMGR_PARAM_MAXCOST       = 0x00000002;
		internal const uint CONNMGR_PARAM_MINRCVBW      = 0x00000004;
		internal const uint CONNMGR_PARAM_MAXCONNLATENCY = 0x00000008;

		internal const uint CONNMGR_FLAG_PROXY_HTTP     = 0x00000001;
		internal const uint CONNMGR_FLAG_PROXY_WAP      = 0x00000002;
		internal const uint CONNMGR_FLAG_PROXY_SOCKS4   = 0x00000004;
		internal const uint CONNMGR_FLAG_PROXY_SOCKS5   = 0x00000008;

		internal const uint CONNMGR_PRIORITY_VOICE               = 0x00020000;
		internal const uint CONNMGR_PRIORITY_USERINTERACTIVE     = 0x00008000;
		internal const uint CONNMGR_PRIORITY_USERBACKGROUND      = 0x00002000;
		internal const uint CONNMGR_PRIORITY_USERIDLE            = 0x00000800;
		internal const uint CONNMGR_PRIORITY_HIPRIBKGND          = 0x00000200;
		internal const uint CONNMGR_PRIORITY_IDLEBKGND           = 0x00000080;
		internal const uint CONNMGR_PRIORITY_EXTERNALINTERACTIVE = 0x00000020;
		internal const uint CONNMGR_PRIORITY_LOWBKGND            = 0x00000008;
		internal const uint CONNMGR_PRIORITY_CACHED              = 0x00000002;

		internal static readonly Guid DestNetInternet   = new Guid( "436EF144-B4FB-4863-A041-8F905A62C572" );
		internal static readonly Guid DestNetCorp;
		internal static readonly Guid DestNetWAP;
		internal static readonly Guid DestNetSecureWAP;

		// Connection Status Type
		//
		internal const uint CONNMGR_STATUS_UNKNOWN              = 0x00000000;
		internal const uint CONNMGR_STATUS_CONNECTED            = 0x00000010;
		internal const uint CONNMGR_STATUS_DISCONNECTED         = 0x00000020;
		internal const uint CONNMGR_STATUS_CONNECTIONFAILED     = 0x00000021;
		internal const uint CONNMGR_STATUS_CONNECTIONCANCELED   = 0x00000022;
		internal const uint CONNMGR_STATUS_CONNECTIONDISABLED   = 0x00000023;
		internal const uint CONNMGR_STATUS_NOPATHTODESTINATION  = 0x00000024;
		internal const uint CONNMGR_STATUS_WAITINGFORPATH       = 0x00000025;
		internal const uint CONNMGR_STATUS_WAITINGFORPHONE      = 0x00000026;
		internal const uint CONNMGR_STATUS_WAITINGCONNECTION    = 0x00000040;
		internal const uint CONNMGR_STATUS_WAITINGFORRESOURCE   = 0x00000041;
		internal const uint CONNMGR_STATUS_WAITINGFORNETWORK    = 0x00000042;
		internal const uint CONNMGR_STATUS_WAITINGDISCONNECTION = 0x00000080;
		internal const uint CONNMGR_STATUS_WAITINGCONNECTIONABORT   = 0x00000081;

		private IntPtr                          m_hConnection;          // Connection handle
		private CONNMGR_CONNECTIONINFO          m_tConnInfo;            // Connection information


		// CYPTIC TYPES
		//
		[ DllImport( "cellcore.dll" ) ]
		private static extern IntPtr ConnMgrApiReadyEvent();
		[ DllImport( "cellcore.dll" ) ]
		private static extern uint ConnMgrEstablishConnection(
				ref CONNMGR_CONNECTIONINFO pConnInfo,
				out IntPtr phConnection );
		[ DllImport( "cellcore.dll" ) ]
		private static extern uint ConnMgrEstablishConnectionSync(
				ref CONNMGR_CONNECTIONINFO pConnInfo,
				out IntPtr phConnection,
				uint dwTimeout,
				out uint pdwStatus );
		[ DllImport( "cellcore.dll" ) ]
		private static extern uint ConnMgrReleaseConnection(
				IntPtr hConnection,
				int lCache );
		[ DllImport( "cellcore.dll" ) ]
		private static extern uint ConnMgrConnectionStatus(
				IntPtr hConnection,
				out uint pdwStatus );
		[ DllImport( "cellcore.dll" ) ]
		private static extern uint ConnMgrMapURL(
				string pwszURL,		
				out Guid pguid,
				out uint pdwIndex );

		// Cyptic Windows functions 
		//
		[ DllImport( "coredll.dll" ) ]
		private static extern uint WaitForSingleObject(
				IntPtr hHandle,
				uint dwMilliseconds );
		[ DllImport( "coredll.dll" ) ]
		private static extern ushort CloseHandle(
				IntPtr hObject );
	}
}
