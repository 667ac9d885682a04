/*
 * Listens for Windows CE power-state transitions on a background thread and raises PowerNotify for
 * each one. StartPowerNotify starts the thread and spins until the thread reports Running or
 * Exited. The thread creates a named read queue, registers it for power-transition broadcasts, and
 * blocks reading 12-byte broadcast headers. StopPowerNotify sets Shutdown, writes a dummy header
 * into the same named queue to wake the blocked read, and then spins until the thread's finally
 * block has released both handles and set Exited. The m_nThreadState field is the only
 * coordination between the caller and the thread.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;

namespace Galvira.Telvolix
{
   using HWND = IntPtr;

   #region  public class TelvolixPowerNotifyEventArgs : EventArgs

   /// <summary>
   /// Carries the nFlags value of one power broadcast, cast to TelvolixPowerState.
   /// </summary>
   public class TelvolixPowerNotifyEventArgs : EventArgs
   {
      /// <summary>
      /// The cast is unchecked, so a value with several state bits set is passed through even
      /// though it matches no single named member.
      /// </summary>
      public TelvolixPowerState  PowerState;
   }

   #endregion
   #region public class TelvolixPowerNotify : IDisposable

   public class TelvolixPowerNotify : IDisposable
   {
      /// <summary>
      /// Native layout of five 4-byte fields, so dwSize becomes 20 through Marshal.SizeOf.
      /// </summary>
      private struct MSGQUEUEOPTIONS
      {
         public uint        dwSize;
         public uint        dwFlags;
         public uint        dwMaxMessages;
         public uint        cbMaxMessage;
         public int         bReadAccess;
      }
      /// <summary>
      /// Three 4-byte fields make the 12-byte header that both ReadMsgQueue and WriteMsgQueue are
      /// told to move.
      /// </summary>
      private struct POWER_BROADCAST 
      {
	      public uint nMessage;   // POWER_BROADCAST_POWER_INFO (POLL),
		                           // POWER_BROADCAST_TYPE (NOTIFY).
	      public uint nFlags;     // POWER_NOTIFY
	      public uint nLength;    // Power event data length, in bytes
      };

      /// <summary>
      /// The reader and the shutdown writer both open the queue under this name, and that is how
      /// the two ends meet.
      /// </summary>
      private const string MESSAGEQUEUENAME = @"TelvolixPowerNotifyMessageQ";

      // PowerBroadcastFlags
      private const uint PBT_TRANSITION       = 0x00000001;
      private const uint PBT_RESUME           = 0x00000002;
      private const uint PBT_POWERSTATUSCHANGE= 0x00000004;
      private const uint PBT_POWERINFOCHANGE  = 0x00000008;
      /// <summary>
      /// All bits set; the read loop also passes it as the read timeout, where 0xffffffff means
      /// wait forever.
      /// </summary>
      private const uint POWER_NOTIFY_ALL              = 0xffffffff;

      private const uint MSGQUEUE_NOPRECOMMIT = 0x00000001; // see comment in msgqueue.h
      /// <summary>
      /// Passed to CreateMsgQueue so one end of the queue can be used while the other end is not
      /// open.
      /// </summary>
      private const uint MSGQUEUE_ALLOW_BROKEN = 0x00000002;
      // Basic Message Queue Flags - for QUEUEALERTINFO.Flags 
      // The default flag value for a queue is none set. (0)
      private const uint MSGQUEUE_MSGALERT = 0x00000001;    // There are messages on the queue

      /// <summary>
      /// Read end of the named queue; it is nonzero only while the thread is between setup and
      /// cleanup.
      /// </summary>
      private HWND             m_hMsgQ;
      /// <summary>
      /// Registration handle from RequestPowerNotifications; StopPowerNotifications needs it to
      /// unregister.
      /// </summary>
      private HWND             m_hPowerNotify;

      /// <summary>
      /// Written by both the caller and the worker thread, and polled by both; see
      /// PowerNotifyThreadState for the transitions.
      /// </summary>
      private PowerNotifyThreadState   m_nThreadState;

      #region public event TelvolixPowerNotifyEventHandler PowerNotify

      public event TelvolixPowerNotifyEventHandler PowerNotify;

      #endregion
      #region public methods:

      #region public bool StartPowerNotify()

      public bool StartPowerNotify()
      {
         // A running listener returns true without starting a second thread; Unknown and Exited
         // both start a new thread.
         if( PowerNotifyThreadState.Running == m_nThreadState )
         {
            return true;
         }
         m_nThreadState = PowerNotifyThreadState.Startup;
         Thread tThread = new Thread( new ThreadStart( this._PowerNotificationThread ) );
         tThread.Start();
         // Sleep(0) yields while the thread sets up. The thread moves to Running on success, or to
         // Exited through its finally on failure, and either change ends this wait.
         while( PowerNotifyThreadState.Startup == m_nThreadState )
         {
            Thread.Sleep( 0 );
         }
         return ( PowerNotifyThreadState.Running == m_nThreadState );
      }

      #endregion
      #region public void StopPowerNotify()

      public void StopPowerNotify()
      {
         // Any state other than Running returns at once, so repeated calls or a call before
         // StartPowerNotify do nothing.
         if( PowerNotifyThreadState.Running != m_nThreadState )
         {
            return;
         }
         // Shutdown must be set before the alert is posted. The thread tests the state right after
         // its read returns, and if it still saw Running it would ignore the zero-flag alert and
         // block again.
         m_nThreadState = PowerNotifyThreadState.Shutdown;
         this._PostShutdownAlert();
         while( PowerNotifyThreadState.Exited != m_nThreadState )
         {
            Thread.Sleep( 0 );
         }
      }

      #endregion

      #endregion
      #region protected virtual void OnPowerNotify( TelvolixPowerNotifyEventArgs aEventArgs )

      /// <summary>
      /// Called on the notification thread, so handlers run off the UI thread and must marshal any
      /// control access themselves.
      /// </summary>
      protected virtual void OnPowerNotify( TelvolixPowerNotifyEventArgs aEventArgs )
      {
         if( this.PowerNotify != null )
         {
            this.PowerNotify( this, aEventArgs );
         }
      }

      #endregion

      #region private helper methods

      #region private void _PowerNotificationThread()

      /// <summary>
      /// Body of the worker thread. Its finally block guarantees cleanup and the move to Exited on
      /// every path out, including a failed setup or an exception thrown by a handler.
      /// </summary>
      private void _PowerNotificationThread()
      {
         try
         {
            if( !this._StartPowerNotifications() )
            {
               return;
            }

            m_nThreadState = PowerNotifyThreadState.Running;
            while( true )
            {
               POWER_BROADCAST tBroadcast = new POWER_BROADCAST();
               tBroadcast.nMessage = 0;  // POWER_BROADCAST_TYPE, POWER_BROADCAST_POWER_INFO.
               tBroadcast.nFlags = 0;    // POWER_NOTIFY
               tBroadcast.nLength = 0;
               uint nNumberOfBytesRead = 0;
               uint nFlags = 0;
               // The thread stays here until a message arrives in the queue, either a power
               // broadcast or the shutdown alert.
               ReadMsgQueue(
                  m_hMsgQ, // handle to a message queue with read access
                  ref tBroadcast, // address of buffer
                  12, // number of bytes to read - 12 byte POWER_BROADCAST
                  ref nNumberOfBytesRead, // number of bytes read
                  TelvolixPowerNotify.POWER_NOTIFY_ALL, // time-out value, in milliseconds
                  ref nFlags // read behavior flags
                  );
               // Checked after every wake-up so the shutdown alert ends the loop; the finally
               // block then releases the handles.
               if( m_nThreadState != PowerNotifyThreadState.Running )
               {
                  return;
               }
               // Zero flags mean the shutdown alert or a header with no state bits, and neither
               // raises an event. For example, nFlags 0x00200000 reaches handlers as PowerState
               // Suspend.
               if( tBroadcast.nFlags != 0 ) // is notification
               {
                  TelvolixPowerNotifyEventArgs aEventArgs = new TelvolixPowerNotifyEventArgs();
                  aEventArgs.PowerState = (TelvolixPowerState)tBroadcast.nFlags;
                  this.OnPowerNotify( aEventArgs );
               }
            }
         }
         finally
         {
            // Releases the handles before setting Exited, so a spinning StopPowerNotify returns
            // only after cleanup is done.
            _StopPowerNotifications();
            m_nThreadState = PowerNotifyThreadState.Exited;
         }
      }

      #endregion
      #region private bool _StartPowerNotifications()

      /// <summary>
      /// Returns false with both handles zero if either step fails, so the thread's cleanup has
      /// nothing left to release.
      /// </summary>
      private bool _StartPowerNotifications()
      {
         m_hMsgQ = this._CreateMsgQ( true );
         if( IntPtr.Zero == m_hMsgQ )
         {
            return false;
         }
         // Registers only for PBT_TRANSITION broadcasts.
         m_hPowerNotify = TelvolixPowerNotify.RequestPowerNotifications( m_hMsgQ, TelvolixPowerNotify.PBT_TRANSITION );
         if( IntPtr.Zero == m_hPowerNotify )
         {
            // Closes the queue that was just created so that a failed registration holds no
            // handle.
            TelvolixPowerNotify.CloseMsgQueue( m_hMsgQ );
            m_hMsgQ = IntPtr.Zero;
            return false;
         }
         return true;
      }

      #endregion
      #region private void _StopPowerNotifications()

      private void _StopPowerNotifications()
      {
         // Each handle is zeroed after release, so a second call (Dispose after StopPowerNotify,
         // or the finalizer) does nothing.
         if( m_hPowerNotify != IntPtr.Zero )
         {
            TelvolixPowerNotify.StopPowerNotifications( m_hPowerNotify );
            m_hPowerNotify = IntPtr.Zero;
         }
         if( m_hMsgQ != IntPtr.Zero )
         {
            TelvolixPowerNotify.CloseMsgQueue( m_hMsgQ );
            m_hMsgQ = IntPtr.Zero;
         }
      }

      #endregion
      #region private void _PostShutdownAlert()

      private void _PostShutdownAlert()
      {
         // Creating the queue under the same name with read access off gives a writer end onto the
         // listener's queue.
         IntPtr hMsgQ = this._CreateMsgQ( false );
         if( hMsgQ != IntPtr.Zero )
         {
            POWER_BROADCAST    tBroadcast;
            tBroadcast.nLength = 12;
            tBroadcast.nFlags = 0;
            tBroadcast.nMessage = 0;
            // Writes a full 12-byte header with zero flags, using timeout 0 and flags 0, only to
            // wake the reader.
            TelvolixPowerNotify.WriteMsgQueue( hMsgQ, ref tBroadcast, 12, 0, 0 );
            TelvolixPowerNotify.CloseMsgQueue( hMsgQ );
         }
      }

      #endregion
      #region private IntPtr _CreateMsgQ( bool fReadAccess )

      /// <summary>
      /// Builds one end of the shared named queue; fReadAccess picks reader (true) or writer
      /// (false).
      /// </summary>
      private IntPtr _CreateMsgQ( bool fReadAccess )
      {
         MSGQUEUEOPTIONS tOptions = new TelvolixPowerNotify.MSGQUEUEOPTIONS();
         tOptions.dwSize = (uint)Marshal.SizeOf( typeof( MSGQUEUEOPTIONS ) );
         tOptions.dwFlags = MSGQUEUE_ALLOW_BROKEN;
         tOptions.dwMaxMessages = 0;
         // A single message may be up to 40 bytes; the reader copies only the first 12.
         tOptions.cbMaxMessage = 40;
         tOptions.bReadAccess = fReadAccess ? 1 : 0;
         return TelvolixPowerNotify.CreateMsgQueue( MESSAGEQUEUENAME, ref tOptions ); // first parameter is the message queue name
      }

      #endregion

      #endregion
      #region CE Power Manager DLL Imports

      [System.Runtime.InteropServices.DllImport( "coredll.dll", SetLastError=true)]
      extern static private HWND RequestPowerNotifications(
         HWND hMsgQ,
         uint nFlags
         );
      [System.Runtime.InteropServices.DllImport( "coredll.dll", SetLastError=true)]
      extern static private uint StopPowerNotifications(
         HWND h
         );
      [System.Runtime.InteropServices.DllImport( "coredll.dll", SetLastError=true)]
      extern static private HWND CreateMsgQueue(
         string lpszName,
         [In] ref MSGQUEUEOPTIONS lpOptions
         );

      [System.Runtime.InteropServices.DllImport( "coredll.dll", SetLastError=true)]
      extern static private HWND OpenMsgQueue(
         HWND hSrcProc,
         HWND hMsgQ,
         [In] ref MSGQUEUEOPTIONS lpOptions
         );

      [System.Runtime.InteropServices.DllImport( "coredll.dll", SetLastError=true)]
      extern static private int CloseMsgQueue(
         HWND hMsgQ
         );

      [System.Runtime.InteropServices.DllImport( "coredll.dll", SetLastError=true)]
      extern static private int ReadMsgQueue(
         HWND hMsgQ,
         ref POWER_BROADCAST lpBuffer,
         uint cbBufferSize,
         ref uint lpNumberOfBytesRead,
         uint dwTimeout,
         ref uint pdwFlags
         );

      [System.Runtime.InteropServices.DllImport( "coredll.dll", SetLastError=true)]
      extern static private int WriteMsgQueue(
         HWND hMsgQ,
         [In] ref POWER_BROADCAST lpBuffer,
         uint cbDataSize,
         uint dwTimeout,
         uint dwFlags
         );

      #endregion

      public TelvolixPowerNotify()
      {
      }

      #region public void Dispose()

      /// <summary>
      /// Releases the native handles directly, without signalling the worker thread or waiting for
      /// it.
      /// </summary>
      ~TelvolixPowerNotify()
      {
         _Dispose( false );
      }
      public void Dispose()
      {
         _Dispose( true );
         GC.SuppressFinalize( this );
      }
      /// <summary>
      /// An explicit Dispose goes through StopPowerNotify so the thread exits and cleans up for
      /// itself; the finalizer path only frees whatever handles remain.
      /// </summary>
      private void _Dispose( bool fDisposing )
      {
         if( fDisposing )
         {
            StopPowerNotify();
         }
         else
         {
            _StopPowerNotifications();
         }
      }

      #endregion

      /// <summary>
      /// Transitions: Unknown at construction, Startup set by StartPowerNotify, Running set by the
      /// thread, Shutdown set by StopPowerNotify, and Exited set by the thread's finally block. A
      /// failed setup goes straight from Startup to Exited.
      /// </summary>
      private enum PowerNotifyThreadState
      {
         Unknown,
         Startup,
         Running,
         Shutdown,
         Exited
      }
   }

   #endregion
   #region internal struct SHCHANGENOTIFYENTRY

   /// <summary>
   /// Native layout with an event mask, a pointer to the directory string, and a BOOL recursion
   /// flag held as int.
   /// </summary>
   internal struct SHCHANGENOTIFYENTRY
   {
      internal int dwEventMask; 
      internal IntPtr pszWatchDir;
      internal int fRecursive;
   };

   #endregion
   #region public delegate void TelvolixPowerNotifyEventHandler( object aSender, TelvolixPowerNotifyEventArgs aEventArgs );

   public delegate void TelvolixPowerNotifyEventHandler(
      object aSender,
      TelvolixPowerNotifyEventArgs aEventArgs
      );

   #endregion
   #region public enum TelvolixPowerState

   /// <summary>
   /// The values match the power-state bits that arrive in the nFlags field of a power broadcast.
   /// </summary>
   public enum TelvolixPowerState : int
   {
      // PowerManager.cpp
	   On       = 0x00010000,
	   Off      = 0x00020000,
	   Critical = 0x00040000,

	   // PMPowerNotification and QueryPowerList indicators only
	   Boot     = 0x00080000,
	   Idle     = 0x00100000,
	   Suspend  = 0x00200000,
	   Reset    = 0x00800000
   }

   #endregion
}
