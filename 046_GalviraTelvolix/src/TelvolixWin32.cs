/*
 * Wraps a native window handle in a value type and forwards calls to coredll, aygshell and
 * commctrl imports. The static factories produce a handle by briefly capturing a control, by
 * asking for focus, by finding a form's menu bar, or by creating a window. Instance methods then
 * pass the stored handle to the matching native call and return its result mostly unchanged;
 * GetWindowRect reshapes the rectangle before returning it. Static helpers also inject a key
 * press, read the latest stylus point, and register common-control classes. Failed native calls
 * surface as a zero handle, false, or an empty rectangle rather than as exceptions.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Galvira.Telvolix
{
   using HWND = IntPtr;

   #region public struct TelvolixWin32 : API wrappers for Win32 APIs

   /// <summary>Wrapper class for Win32 API access.</summary>
   public struct TelvolixWin32
   {
      /// <summary>
      /// Message identifiers passed as nMsg to the SendMessage overloads.
      /// </summary>
      public const int       WM_MOVE = 0x0003;
      public const int       WM_SIZE = 0x0005;
      public const int       WM_ACTIVATE = 0x0006;
      public const int       WM_SETFOCUS = 0x0007;
      public const int       WM_KILLFOCUS = 0x0008;
      public const int       WM_SETREDRAW = 0x000B;
      public const int       WM_SETTEXT = 0x000C;
      public const int       WM_GETTEXT = 0x000D;
      public const int       WM_GETTEXTLENGTH = 0x000E;
      public const int       WM_PAINT = 0x000F;
      public const int       WM_ERASEBKGND = 0x0014;
      public const int       WM_SYSCOLORCHANGE = 0x0015;
      public const int       WM_SHOWWINDOW = 0x0018;
      public const int       WM_WININICHANGE = 0x001A;
      public const int       WM_CANCELMODE = 0x001F;
      public const int       WM_SETFONT = 0x0030;
      public const int       WM_GETFONT = 0x0031;

      public const int       WM_CUT = 0x0300;
      public const int       WM_COPY = 0x0301;
      public const int       WM_PASTE = 0x0302;
      public const int       WM_CLEAR = 0x0303;
      public const int       WM_UNDO = 0x0304;
      public const int       EM_CANUNDO = 0x00C6;

      public const int       WM_USER = 0x0400;
      /// <summary>
      /// WM_USER + 2, that is 0x0402.
      /// </summary>
      public const int       DM_RESETSCROLL = (WM_USER+2);

      public const int       CCM_FIRST = 0x2000;
      /// <summary>
      /// 0x2000 + 0x200 = 0x2200, the end of the common-control message range.
      /// </summary>
      public const int       CCM_LAST = (CCM_FIRST + 0x200);

      /// <summary>
      /// 0x2007; CCM_GETVERSION below is 0x2008.
      /// </summary>
      public const int       CCM_SETVERSION = (CCM_FIRST + 7);
      public const int       CCM_GETVERSION = (CCM_FIRST + 8);

      public const int       WS_BORDER           = unchecked((int)0x00800000); /* WS_BORDER = WS_CAPTION (without WS_DLGFRAME) */
      public const int       WS_CHILD            = unchecked((int)0x40000000);
      public const int       WS_CLIPSIBLINGS     = unchecked((int)0x04000000);
      public const int       WS_DISABLED         = unchecked((int)0x08000000);
      public const int       WS_DLGFRAME         = unchecked((int)0x00400000);
      public const int       WS_GROUP            = unchecked((int)0x00020000);
      public const int       WS_HSCROLL          = unchecked((int)0x00100000);
      public const int       WS_CAPTION          = unchecked((int)0x00C00000); /* WS_BORDER | WS_DLGFRAME  */
      /// <summary>
      /// Has the same value as WS_CAPTION, so combining the two adds no bits.
      /// </summary>
      public const int       WS_OVERLAPPED       = unchecked((int)0x00C00000);
      public const int       WS_POPUP            = unchecked((int)0x80000000);
      public const int       WS_TABSTOP          = unchecked((int)0x00010000);
      public const int       WS_VISIBLE          = unchecked((int)0x10000000);
      public const int       WS_SYSMENU          = unchecked((int)0x00080000);
      public const int       WS_VSCROLL          = unchecked((int)0x00200000);

      /// <summary>
      /// Values for nCmdShow in ShowWindow.
      /// </summary>
      public const int       SW_HIDE = 0;
      public const int       SW_SHOWNORMAL = 1;
      public const int       SW_SHOWNOACTIVATE = 4;
      public const int       SW_SHOW = 5;
      public const int       SW_MINIMIZE = 6;
      public const int       SW_SHOWNA = 8;
      public const int       SW_SHOWMAXIMIZED = 11;
      public const int       SW_MAXIMIZE = 12;
      public const int       SW_RESTORE = 13;

      /// <summary>
      /// Flags for SetWindowPos that tell it which arguments to ignore.
      /// </summary>
      public const int       SWP_NOSIZE          = 0x0001;
      public const int       SWP_NOMOVE          = 0x0002;
      public const int       SWP_NOZORDER        = 0x0004;
      public const int       SWP_NOACTIVATE      = 0x0010;
      public const int       SWP_FRAMECHANGED    = 0x0020;
      public const int       SWP_SHOWWINDOW      = 0x0040;
      public const int       SWP_HIDEWINDOW      = 0x0080;
      public const int       SWP_NOOWNERZORDER   = 0x0200;

      /// <summary>
      /// Combined with | and passed to InitCommonControls.
      /// </summary>
      public const int       ICC_LISTVIEW_CLASSES = 0x00000001;
      public const int       ICC_TREEVIEW_CLASSES = 0x00000002;
      public const int       ICC_BAR_CLASSES      = 0x00000004;
      public const int       ICC_TAB_CLASSES      = 0x00000008;
      public const int       ICC_UPDOWN_CLASS     = 0x00000010;
      public const int       ICC_PROGRESS_CLASS   = 0x00000020;
      public const int       ICC_DATE_CLASSES     = 0x00000100;
      public const int       ICC_COOL_CLASSES     = 0x00000400;

      /// <summary>
      /// Indices for GetWindowLong and SetWindowLong; GetWindowStyle and SetWindowStyle use
      /// GWL_STYLE.
      /// </summary>
      private const int      GWL_WNDPROC = -4;
      private const int      GWL_HINSTANCE = -6;
      private const int      GWL_HWNDPARENT = -8;
      private const int      GWL_STYLE = -16;
      private const int      GWL_EXSTYLE = -20;
      private const int      GWL_USERDATA = -21;
      private const int      GWL_ID = -12;

      private const int      KEYEVENTF_EXTENDEDKEY = 0x0001;
      private const int      KEYEVENTF_KEYUP = 0x0002;
      private const int      KEYEVENTF_SILENT = 0x0004;      // do not generate a WM_CHAR

      /// <summary>
      /// Possible wParam values of a WM_SIZE message.
      /// </summary>
      public const int       SIZE_RESTORED = 0;
      public const int       SIZE_MINIMIZED = 1;
      public const int       SIZE_MAXIMIZED = 2;
      public const int       SIZE_MAXSHOW = 3;
      public const int       SIZE_MAXHIDE = 4;

      [System.Runtime.InteropServices.DllImport( "coredll.dll", SetLastError=true )]
      extern static private HWND  GetCapture();                // HWND
      [System.Runtime.InteropServices.DllImport( "coredll.dll", SetLastError=true )]
      extern static private HWND  GetFocus();                  // HWND
      [System.Runtime.InteropServices.DllImport( "coredll.dll", SetLastError=true )]
      extern static private HWND  SetFocus( HWND hwnd );       // HWND
      /// <summary>
      /// Imported without SetLastError, so no error code is kept for this call.
      /// </summary>
      [System.Runtime.InteropServices.DllImport( "aygshell.dll" )]
      extern static private HWND  SHFindMenuBar( HWND hwnd );
      // Window Long
      [System.Runtime.InteropServices.DllImport( "coredll.dll", SetLastError=true )]
      extern static private int GetWindowLong( HWND hWnd, int nIndex ); // LPVOID
      [System.Runtime.InteropServices.DllImport( "coredll.dll", SetLastError=true )]
      extern static private int SetWindowLong( HWND hWnd, int nIndex, int nNewLong ); // LPVOID
      // Send Message
      [System.Runtime.InteropServices.DllImport( "coredll.dll", SetLastError=true )]
      extern static private int  SendMessage( HWND hWnd, int nMsg, HWND wParam, HWND lParam ); // LPVOID
      /// <summary>
      /// CharSet.Unicode marshals lParam as a UTF-16 string pointer that is valid only for the
      /// duration of the call.
      /// </summary>
      [System.Runtime.InteropServices.DllImport( "coredll.dll", CharSet=System.Runtime.InteropServices.CharSet.Unicode, SetLastError=true )]
      extern static private int  SendMessage( HWND hWnd, int nMsg, HWND wParam, string lParam ); // LPCWSTR
      [System.Runtime.InteropServices.DllImport( "coredll.dll", SetLastError=true )]
      extern static private bool SetWindowPos(
         HWND hWnd, // handle to window
         HWND hWndInsertAfter, // placement-order handle
         int x, // horizontal position
         int y, // vertical position
         int nWidth, // width
         int nHeight, // height
         uint uFlags // window-positioning flags
         );
      [System.Runtime.InteropServices.DllImport( "coredll.dll" )]
      extern static private bool SetForegroundWindow( HWND hWnd );
      [System.Runtime.InteropServices.DllImport( "coredll.dll" )]
      extern static private bool ShowWindow( HWND hWnd, int nCmdShow );
      [System.Runtime.InteropServices.DllImport( "coredll.dll", SetLastError=true )]
      extern static private bool GetWindowRect( HWND hWnd, out Rectangle lpRect );
      [System.Runtime.InteropServices.DllImport( "coredll.dll", SetLastError=true )]
      extern static private bool GetClientRect( HWND hWnd, out Rectangle lpRect );

      [System.Runtime.InteropServices.DllImport( "coredll.dll", EntryPoint="CreateWindowExW", SetLastError=true )]
      extern static private HWND CreateWindowEx(
         uint dwExStyle,
         string lpClassName,
         string lpWindowName,
         uint dwStyle,
         int x,
         int y,
         int nWidth,
         int nHeight,
         HWND hWndParent,
         IntPtr hMenu,
         IntPtr hInstance,
         IntPtr lpParam
         );
      // Keyboard and Mouse Input
      [System.Runtime.InteropServices.DllImport( "coredll.dll" )]
      extern static private void keybd_event(byte bVk, byte bScan, uint dwFlags, uint dwExtraInfo );

      /// <summary>
      /// Fills pptBuf with up to nBufPoints recent stylus points and reports the count through
      /// pnPointsRetrieved.
      /// </summary>
      [System.Runtime.InteropServices.DllImport( "coredll.dll", SetLastError=true)]
      extern static private bool GetMouseMovePoints(
         Point[] pptBuf,
         uint nBufPoints,
         ref uint pnPointsRetrieved
         );

      // Common Controls

      [System.Runtime.InteropServices.DllImport( "commctrl.dll" )]
      extern static private bool InitCommonControlsEx(
         uint[] vdw
         );
      [System.Runtime.InteropServices.DllImport( "commctrl.dll", EntryPoint="CreateStatusWindowW", SetLastError=true )]
      extern static private HWND CreateStatusWindow(
         int style, // window styles
         string lpszText, // window text
         HWND hwndParent, // handle to parent or owner window
         ushort wID // window identifier
         );
      [System.Runtime.InteropServices.DllImport( "coredll.dll", SetLastError=true )]
      extern static private IntPtr GetDC( HWND hWnd );

      /// <summary>
      /// The struct holds only this handle; copies refer to the same window, and no method here
      /// destroys the window.
      /// </summary>
      private HWND         m_hWnd;
      public HWND HWnd
      {
         get { return m_hWnd; }
      }
      public TelvolixWin32( HWND hWnd )
      {
         m_hWnd = hWnd;
      }
      /// <summary>
      /// Null, Top and Desktop all hold zero. TopMost (-1), NoTopMost (-2) and Bottom (1) are the
      /// standard hWndInsertAfter values for SetWindowPos.
      /// </summary>
      public static readonly TelvolixWin32   Null = new TelvolixWin32( IntPtr.Zero );
      public static readonly TelvolixWin32   Top = new TelvolixWin32( new IntPtr( 0 ) );
      public static readonly TelvolixWin32   TopMost = new TelvolixWin32( new IntPtr( -1 ) );
      public static readonly TelvolixWin32   NoTopMost = new TelvolixWin32( new IntPtr( -2 ) );
      public static readonly TelvolixWin32   Bottom = new TelvolixWin32( new IntPtr( 1 ) );
      public static readonly TelvolixWin32   Desktop = new TelvolixWin32( new IntPtr( 0 ) );

      /// <summary>
      /// Turning on Capture makes the control's window the capture window, so GetCapture returns
      /// its native handle. Capture is then released, and the control is left as it was.
      /// </summary>
      public static TelvolixWin32            FromControl( Control aControl )
      {
         aControl.Capture = true;
         HWND hWndCapture = GetCapture();
         aControl.Capture = false;
         return new TelvolixWin32( hWndCapture );
      }
      public static TelvolixWin32            FromFocus()
      {
         HWND focusHWnd = TelvolixWin32.GetFocus();
         return new TelvolixWin32( focusHWnd );
      }
      /// <summary>
      /// Uses the same capture technique to get the form's handle; the result wraps whatever
      /// SHFindMenuBar returns, which is zero when no menu bar is found.
      /// </summary>
      public static TelvolixWin32            FromMenuBar( Form aParent )
      {
         aParent.Capture = true;
         HWND captureHWnd = TelvolixWin32.GetCapture();
         aParent.Capture = false;
         HWND hWndMenuBar = TelvolixWin32.SHFindMenuBar( captureHWnd );
         return new TelvolixWin32( hWndMenuBar );
      }

      /// <summary>
      /// Creates a window with no extended style, menu, instance or creation data. A zero handle in
      /// the result means creation failed, and the error code is available through
      /// Marshal.GetLastWin32Error because of SetLastError.
      /// </summary>
      public static TelvolixWin32            CreateWindow(
         string           sClassName,
         string           sWindowName,
         int              nStyle,
         int              x,
         int              y,
         int              nWidth,
         int              nHeight,
         TelvolixWin32   aParentWin32
         )
      {
         HWND hWnd = TelvolixWin32.CreateWindowEx( 
            0, // extended style
            sClassName, // registered class name
            sWindowName, // window name
            (uint)nStyle, // window style
            x, // horizontal position of window
            y, // vertical position of window
            nWidth, // window width
            nHeight, // window height
            aParentWin32.HWnd, // handle to parent or owner window
            IntPtr.Zero, // handle to menu or child-window identifier
            IntPtr.Zero, // handle to application instance
            IntPtr.Zero  // pointer to window-creation data
            );
         return new TelvolixWin32( hWnd );
      }
      /// <summary>
      /// Creates a status bar as a child of the parent with control ID 0.
      /// </summary>
      public static TelvolixWin32 CreateStatusWindow( int nStyle, string sText, TelvolixWin32 aParentWin32 )
      {
         HWND hWnd = TelvolixWin32.CreateStatusWindow( nStyle, sText, aParentWin32.HWnd, 0 );
         return new TelvolixWin32( hWnd );
      }
      /// <summary>
      /// Reads the WS_ style bits of the window; combine them with the WS_ constants and write them
      /// back with SetWindowStyle.
      /// </summary>
      public int GetWindowStyle()
      {
         return GetWindowLong( m_hWnd, GWL_STYLE );
      }
      public void SetWindowStyle( int nNewStyle )
      {
         SetWindowLong( m_hWnd, GWL_STYLE, nNewStyle );
      }

      public void SetFocus()
      {
         TelvolixWin32.SetFocus( m_hWnd );
      }

      public bool SetForegroundWindow()
      {
         return TelvolixWin32.SetForegroundWindow( m_hWnd );
      }

      public bool ShowWindow( int nCmdShow )
      {
         return TelvolixWin32.ShowWindow( m_hWnd, nCmdShow );
      }

      /// <summary>
      /// tInsertAfter is normally one of the static placement values. For example, nFlags
      /// SWP_NOMOVE | SWP_NOSIZE (3) changes only the z-order.
      /// </summary>
      public bool SetWindowPos( TelvolixWin32 tInsertAfter, int x, int y, int nWidth, int nHeight, int nFlags )
      {
         return TelvolixWin32.SetWindowPos( m_hWnd, tInsertAfter.HWnd, x, y, nWidth, nHeight, (uint)nFlags );
      }
      /// <summary>
      /// Returns screen coordinates in .NET form: the native RECT fills X, Y, Width and Height with
      /// left, top, right and bottom. For example, {10, 20, 110, 220} comes back as a rectangle at
      /// (10, 20) that is 100 by 200.
      /// </summary>
      public Rectangle GetWindowRect()
      {
         Rectangle    tRect = Rectangle.Empty;
         TelvolixWin32.GetWindowRect( m_hWnd, out tRect );
         return Rectangle.FromLTRB( tRect.X, tRect.Y, tRect.Width, tRect.Height );
      }
      /// <summary>
      /// Returned as filled in; the native client rectangle has left and top of 0, so Width and
      /// Height already hold right and bottom, which equal the size.
      /// </summary>
      public Rectangle GetClientRect()
      {
         Rectangle    tRect = Rectangle.Empty;
         TelvolixWin32.GetClientRect( m_hWnd, out tRect );
         return tRect;
      }
      /// <summary>
      /// Wraps the device context handle returned by the native call, which is zero on failure.
      /// </summary>
      public TelvolixDC GetDC()
      {
         IntPtr hDC = TelvolixWin32.GetDC( m_hWnd );
         return new TelvolixDC( hDC );
      }
      /// <summary>
      /// The int arguments are widened into IntPtr, and the native result comes back as an int.
      /// </summary>
      public int SendMessage( int nMsg, int wParam, int lParam )
      {
         return TelvolixWin32.SendMessage(
            m_hWnd,
            nMsg,
            new IntPtr( wParam ),
            new IntPtr( lParam ) );
      }
      /// <summary>
      /// Pointer overloads pass the address itself as the parameter, so the memory it points to
      /// must stay fixed until SendMessage returns.
      /// </summary>
      /// <summary>
      /// For messages whose lParam is a string, such as DTM_SETFORMATW.
      /// </summary>
      public int SendMessage( int nMsg, int wParam, string lParam )
      {
         return TelvolixWin32.SendMessage(
            m_hWnd,
            nMsg,
            new IntPtr( wParam ),
            lParam );
      }

      /// <summary>
      /// The pointer value itself becomes lParam, while wParam is widened from int.
      /// </summary>
      public unsafe int SendMessage( int nMsg, int wParam, void* lParam )
      {
         return TelvolixWin32.SendMessage(
            m_hWnd,
            nMsg,
            new IntPtr( wParam ),
            new IntPtr( lParam ) );
      }
      /// <summary>
      /// Both pointer values are passed as wParam and lParam as they are.
      /// </summary>
      public unsafe int SendMessage( int nMsg, void* wParam, void* lParam )
      {
         return TelvolixWin32.SendMessage(
            m_hWnd,
            nMsg,
            new IntPtr( wParam ),
            new IntPtr( lParam ) );
      }

      /// <summary>
      /// Sends a key-down and then its key-up; the virtual key is cut to a byte, so modifier bits
      /// in Keys are dropped.
      /// </summary>
      public static void SendKey( Keys nKey, bool fSilent )
      {
         // Key-down event; with fSilent set, KEYEVENTF_SILENT suppresses the WM_CHAR message.
         TelvolixWin32.keybd_event(
            (byte)nKey,
            0, // Setting this parameter to zero causes the driver to substitute its own scan code or virtual key information, as necessary.
            (uint)(fSilent ? KEYEVENTF_SILENT : 0),
            0 );
         // The matching key-up, so the key is never left held down.
         TelvolixWin32.keybd_event(
            (byte)nKey,
            0,
            (uint)(KEYEVENTF_KEYUP | (fSilent ? KEYEVENTF_SILENT : 0)),
            0 );
      }

      /// <summary>
      /// Returns (0, 0) when the call fails or reports no points.
      /// </summary>
      public static Point MousePosition
      {
         get
         {
            bool fWin32Result;
            Point[] tPointBuffer = new Point[1];
            uint nPoints = 0;
            // Stylus queue is limited to one point.
            fWin32Result = TelvolixWin32.GetMouseMovePoints( tPointBuffer, 1, ref nPoints );
            if( fWin32Result && 0 < nPoints )
            {
               // Stylus coordinates are quadruple scale.
               return new Point( (tPointBuffer[0].X+2)/4, (tPointBuffer[0].Y+2)/4 );
            }
            else
            {
               return new Point();
            }
         }
      }
      /// <summary>
      /// nControls is a combination of the ICC_ constants, for example ICC_DATE_CLASSES |
      /// ICC_BAR_CLASSES = 0x104.
      /// </summary>
      public static void InitCommonControls( int nControls )
      {
         // Two uints match the native size-and-flags structure, so the array can stand in for that
         // structure.
         uint[] vdw = new uint[2];
         vdw[0] = 8; // dwSize == sizeof(uint) * 2
         vdw[1] = (uint)nControls;
         TelvolixWin32.InitCommonControlsEx(vdw);
      }
   }

   #endregion
}
