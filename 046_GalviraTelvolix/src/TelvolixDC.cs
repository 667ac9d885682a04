///
/// TelvolixDC
/// 
/// GDI device context wrapper.
/// 
/// Provides mappings a subset of the GDI functions. Where different names are
/// desirable, they're placed in front of the Win32 names to make the functions
/// and just-completed IntelliSense lists easier to read.
/// 

using System;
using System.Drawing;
using System.Runtime.InteropServices; // Needed for dll import

namespace Galvira.Telvolix
{
	/// <summary>
    /// Device context for Windows CE.NET
	/// </summary>
    /// <remarks>
    /// Provides a .NET-friendly wrapper around the Windows CE drawing calls
    /// normally called through Win32 interop.
    /// </remarks>
	public class TelvolixDC
	{
		public const int BASEDPIX = 96;
		public const int BASEDPIY = 96;

		public const int ETO_OPAQUE  = 0x0002;
		public const int ETO_CLIPPED = 0x0004;

		public const int TRANSPARENT = 1;
		public const int OPAQUE      = 2;

		public const int TA_NOUPDATECP  = 0x0000;
		public const int TA_UPDATECP    = 0x0001;

		public const int TA_LEFT        = 0x0000;
		public const int TA_RIGHT       = 0x0002;
		public const int TA_CENTER      = 0x0006;
                                   
		public const int TA_TOP         = 0x0000;
		public const int TA_BOTTOM      = 0x0008;
		public const int TA_BASELINE    = 0x0018;
                              
		public const int TA_MASK        = 
			(TA_BASELINE+TA_CENTER+TA_UPDATECP);

		public const int TA_ALIGNMASK   = (TA_CENTER + TA_BASELINE);

		public const uint DT_TOP                  = 0x00000000;
		public const uint DT_LEFT                 = 0x00000000;
		public const uint DT_CENTER               = 0x00000001;
		public const uint DT_RIGHT                = 0x00000002;
		public const uint DT_VCENTER              = 0x00000004;
		public const uint DT_BOTTOM               = 0x00000008;
		public const uint DT_WORDBREAK            = 0x00000010;
		public const uint DT_SINGLELINE           = 0x00000020;
		public const uint DT_EXPANDTABS           = 0x00000040;
		public const uint DT_TABSTOP              = 0x00000080;
		public const uint DT_NOCLIP               = 0x00000100;
		public const uint DT_EXTERNALLEADING      = 0x00000200;
		public const uint DT_CALCRECT             = 0x00000400;
		public const uint DT_NOPREFIX             = 0x00000800;
		public const uint DT_INTERNAL             = 0x00001000;

        #region Constructor

        /// <summary>
        /// Create a device context wrapper given an existing device context handle
        /// </summary>
        /// <param name="hDC"></param>
		public TelvolixDC(IntPtr hDC)
		{
			m_hDC = hDC;
            // Major version 4 or higher selects the native GetTextAlign, SetTextAlign and
            // ExtTextOut paths; below that these are emulated.
            m_fWinCE40 = Environment.OSVersion.Version.Major >= 4;
		}

        #endregion

        #region Win32 interop

        [DllImport("coredll.dll", SetLastError=true)]
        static extern IntPtr GetDC(IntPtr hWnd);

		[DllImport("coredll.dll")]
		static extern int ReleaseDC(IntPtr hWnd, IntPtr hdc);

        [DllImport("coredll.dll")]
        static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        [DllImport("coredll.dll")]
        static extern int ExtEscape(IntPtr hdc, int nEscape, int cbInput, 
            [In,MarshalAs(UnmanagedType.LPArray, SizeParamIndex=2)] byte [] 
            lpszInData, int cbOutput,
            [Out,MarshalAs(UnmanagedType.LPArray, SizeParamIndex=3)] byte [] 
            lpszOutData);

		[DllImport("coredll.dll")]
		static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);

        [DllImport("coredll.dll", SetLastError=true)]
        static extern uint SetBkColor(IntPtr hdc, uint crColor);

        [DllImport("coredll.dll", SetLastError=true)]
        static extern int SetBkMode(IntPtr hdc, int iBkMode);

        [DllImport("coredll.dll", SetLastError=true)]
        static extern uint SetTextColor(IntPtr hdc, uint crColor);

        [DllImport("coredll.dll", SetLastError=true)]
        static extern UInt32 GetTextAlign(IntPtr hdc);

        [DllImport("coredll.dll", SetLastError=true)]
        static extern UInt32 SetTextAlign(IntPtr hdc, UInt32 fmode);

		[DllImport("coredll.dll", EntryPoint="ExtTextOutW", SetLastError=true)]
		static extern bool ExtTextOut(
			IntPtr hDC,
			Int32 x,
			Int32 y,
			UInt32 fuOptions,
			ref Rectangle lprc,
			String lpString,
			UInt32 cbCount,
			IntPtr lpDx);

        [DllImport("coredll.dll", EntryPoint="DrawTextW", SetLastError=true)]
        static extern Int32 DrawText(
            IntPtr hDC,
            string lpString,
            Int32 nCount,
            ref Rectangle lpRect,
            UInt32 uFormat);

        #endregion

        #region Device context release

        /// <summary>
        /// Release a device context previously acquired through GetScreenDC
        /// </summary>
        /// <remarks>
        /// Most code will find these functions inappropriate, and should leave
        /// the drawing resources management to the architecture and marshaller.
        /// </remarks>
        public void Release(IntPtr hWnd)
        {
            // A zeroed handle makes a second Release a no-op, so ReleaseDC is never called twice
            // for the same handle.
            if (m_hDC != IntPtr.Zero)
            {
                ReleaseDC(hWnd, m_hDC);
                m_hDC = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Get a TelvolixDC referring to the screen
        /// </summary>
        /// <remarks>
        /// Most .NET apps will find creating or otherwise obtaining TelvolixDC
        /// instances inappropriate, and should leave the drawing resources
        /// management to the architecture and marshaller.
        /// </remarks>
        /// <returns>A newly allocated TelvolixDC referring to the screen</returns>
        public static TelvolixDC GetScreenDC()
        {
            // The returned wrapper owns a screen DC that must be handed back with
            // Release(IntPtr.Zero).
            return new TelvolixDC(GetDC(IntPtr.Zero));
        }

        #endregion

        #region Device context properties
        
        /// <summary>
        /// Native handle to the device context
        /// </summary>
        /// <remarks>
        /// Use when working with additional native drawing functions not
        /// supported through the TelvolixDC wrapper class
        /// </remarks>
        public IntPtr HDC
        {
            get
            {
                return m_hDC;
            }
        }

        #endregion

        #region Device context object selection

        /// <summary>
        /// Get a property of the device context
        /// </summary>
        public int GetDeviceCaps(TelvolixDeviceCaps nCaps)
        {
            return GetDeviceCaps(m_hDC, (int)nCaps);
        }

        #endregion

        #region Device context dimension scaling (HiDpi)
        
        /// <summary>
        /// Horizontal resolution in pixels per inch, based on the screen 
        /// </summary>
        public static int LogPixelsX
        {
            get
            {
                // Zero marks the cached resolution as unread; both axes are filled together on
                // first use and then shared by all instances.
                if (g_nLogPixelsX == 0)
                {
                    _InitLogPixels();
                }
                return g_nLogPixelsX;
            }
        }

        /// <summary>
        /// Vertical resolution in pixels per inch, based on the screen 
        /// </summary>
        public static int LogPixelsY
        {
            get
            {
                if (g_nLogPixelsY == 0)
                {
                    _InitLogPixels();
                }
                return g_nLogPixelsY;
            }
        }

        /// <summary>
        /// Translates a horizontal dimension to medium dpi, typically at 192 dpi
        /// </summary>
        public static int ScaleX(int x)
        {
            if (g_nLogPixelsX == 0) 
            {
                // First-time initialization
                _InitLogPixels();
            }
            // Integer scaling with the multiply first keeps precision: at 192 dpi, 10 becomes 10 *
            // 192 / 96 = 20; at 131 dpi, 10 becomes 13, the fraction truncated.
            return x * g_nLogPixelsX / BASEDPIX;

        }

        /// <summary>
        /// Translates a horizontal dimension back to 96 base dpi, from 192 dpi
        /// </summary>
        /// <remarks>
        /// Useful in scaling a mouse X position back to a reference scale, as 
        /// might be used when drawing
        /// </remarks>
        public static int UnScaleX(int x)
        {
            if (g_nLogPixelsX == 0)
            {
                // First-time initialization
                _InitLogPixels();
            }
            // Inverse of ScaleX with truncation, so a round trip can lose a pixel: at 131 dpi, 13
            // unscales to 9, not 10.
            return x * TelvolixDC.BASEDPIX / g_nLogPixelsX;
        }

        /// <summary>
        /// Translates a vertical dimension to medium dpi, typically at 192 dpi
        /// </summary>
        public static int ScaleY(int y)
        {
            if (g_nLogPixelsY == 0)
            {
                // First-time initialization
                _InitLogPixels();
            }
            return y * g_nLogPixelsY / TelvolixDC.BASEDPIY;
        }

        /// <summary>
        /// Translates a vertical dimension back to 96 base dpi, from 192 dpi
        /// </summary>
        /// <remarks>
        /// Useful in scaling a mouse Y position back to a reference scale, as 
        /// might be used when drawing
        /// </remarks>
        public static int UnScaleY(int y)
        {
            if (g_nLogPixelsY == 0)
            {
                // First-time initialization
                _InitLogPixels();
            }
            return y * TelvolixDC.BASEDPIY / g_nLogPixelsY;
        }

        /// <summary>
        /// Helper routine translates a rectangle to medium dpi
        /// </summary>
        public static Rectangle ScaleRect(Rectangle tRect)
        {
            return new Rectangle(
                ScaleX(tRect.X),
                ScaleY(tRect.Y),
                ScaleX(tRect.Width),
                ScaleY(tRect.Height));
        }

        /// <summary>
        /// Helper routine translates a rectangle to medium dpi
        /// </summary>
        public static Rectangle ScaleRect(int x, int y, int w, int h)
        {
            return new Rectangle(
                ScaleX(x), 
                ScaleY(y), 
                ScaleX(w), 
                ScaleY(h));
        }

        /// <summary>
        /// Helper routine translates a rectangle to medium dpi
        /// </summary>
        public static RectangleF ScaleRect(RectangleF tRect)
        {
            // Each coordinate is truncated to int before scaling, so fractional parts are dropped,
            // e.g. 2.9 scales as 2.
            return new RectangleF(
                ScaleX((int)tRect.X), 
                ScaleY((int)tRect.Y), 
                ScaleX((int)tRect.Width), 
                ScaleY((int)tRect.Height));
        }

        /// <summary>
        /// Helper routine translates a point to medium dpi
        /// </summary>
        public static Point ScalePoint(Point tPoint)
        {
            return new Point(ScaleX(tPoint.X), ScaleY(tPoint.Y));
        }

        /// <summary>
        /// Helper routine translates a point to medium dpi
        /// </summary>
        public static Point ScalePoint(int x, int y)
        {
            return new Point(ScaleX(x), ScaleY(y));
        }
        #endregion

        #region Drawing resource management support functions

        /// <summary>
        /// Detect whether the device is operating with hi dpi resolution, i.e. dpi doubled
        /// </summary>
        public bool IsHiDpi
        {
            get
            {
                if (!m_fGotHiDpi) 
                {
                    // Read dpi of device
                    byte [] b = new byte[24];

                    // Result is cached after the first call whether or not the escape succeeds; on
                    // failure or zero return IsHiDpi stays false.
                    int ret = ExtEscape(
                        m_hDC, 
                        0x20001, 
                        0, 
                        null, 
                        b.Length, 
                        b);
                    if (ret > 0)
                    {
                        m_fHiDpi = BitConverter.ToInt32(b, 16) > 320;
                    }
                    m_fGotHiDpi = true;
                }
                return m_fHiDpi;
            }
        }

        /// <summary>
        /// Determine whether device layout is supported by TelvolixDC dpi emulation
        /// </summary>
        public bool IsEmulationLayer
        {
            get
            {
                if (g_nLogPixelsX == 0)
                {
                    // First-time initialization
                    _InitLogPixels();
                }
                // True when the display reports hi dpi yet GDI reports 96 dpi, meaning the system
                // is presenting a base-resolution layout on a hi-dpi screen.
                return IsHiDpi && g_nLogPixelsX == BASEDPIX; 
            }
        }

        #endregion

        #region Drawing resource functions
        
        public void SetBkColor(Color tColor)
        {
            // INWIN: 0x00bbggrr 
            if (tColor != m_tBkColor)
            {
                // GDI expects 0x00BBGGRR, so red is the low byte; alpha is dropped. Pure red
                // (255,0,0) becomes 0x000000FF.
                uint bgr = ((uint)tColor.R + ((uint)tColor.G << 8) 
                    + ((uint)tColor.B << 16));
                SetBkColor(m_hDC, bgr);
                m_tBkColor = tColor;
            }
        }

        public void SetBkMode(int nMode)
        {
            // The cached mode starts at 0, which matches neither TRANSPARENT nor OPAQUE, so the
            // first real mode is always sent.
            if (nMode != m_nBkMode)
            {
                SetBkMode(m_hDC, nMode);
                m_nBkMode = nMode;
            }
        }

        public void SetTextColor(Color tColor)
        {
            // INWIN: 0x00bbggrr 
            if (tColor != m_tTextColor)
            {
                uint bgr = ((uint)tColor.R + ((uint)tColor.G << 8) 
                    + ((uint)tColor.B << 16));
                SetTextColor(m_hDC, bgr);
                m_tTextColor = tColor;
            }
        }

        public int GetTextAlign()
        {
            if (m_fWinCE40)
            {
                // Windows CE v4.0 and higher only
                return (int)GetTextAlign(m_hDC);
            } 
            else 
            {
                // Windows CE v3.0
                return m_nTextAlign;
            }
        }

        public void SetTextAlign(int nAlignMode)
        {
            if (nAlignMode != m_nTextAlign)
            {
                if (m_fWinCE40)
                {
                    // Windows CE v4.0 and higher only (probably)
                    SetTextAlign(m_hDC, (uint)nAlignMode);
                }
                // The cached value and the DrawText translation are kept on every version; only
                // the native call depends on the OS version.
                m_nTextAlign = nAlignMode;

                // Translate alignment to DT_ equivalent
                switch (nAlignMode & TA_CENTER)
                {
                    case TelvolixDC.TA_CENTER:
                        // Horizontally centered
                        m_nDrawTextFormat = TelvolixDC.DT_CENTER;
                        break;
                    case TelvolixDC.TA_LEFT:
                        // Left aligned
                        m_nDrawTextFormat = TelvolixDC.DT_LEFT;
                        break;
                    case TelvolixDC.TA_RIGHT:
                        // Right aligned
                        m_nDrawTextFormat = TelvolixDC.DT_RIGHT;
                        break;
                }

            }
        }

        /// <summary>
        /// Select the given font into the device context
        /// </summary>
        public void SelectFont(TelvolixFont aFont)
        {
            // Skips reselecting the same handle; the previously selected object returned by
            // SelectObject is discarded and not restored.
            if (aFont.HFont != m_aFont.HFont)
            {
                SelectObject(m_hDC, aFont.HFont);
                m_aFont = aFont;
            }
        }

        /// <summary>
        /// Advanced output routine to support color keying and clipping to a rectangle
        /// </summary>
        /// <returns>true if successful, otherwise false</returns>
        public bool ExtTextOut(
            int x, 
            int y, 
            int nOptions, 
            Rectangle tRect, 
            string s)
        {
            // Native RECT holds right and bottom edges in place of width and height
            tRect = new Rectangle(tRect.X, tRect.Y, tRect.Right, tRect.Bottom);
            if (m_fWinCE40)
            {
                return ExtTextOut(
                    m_hDC,
                    x,
                    y,
                    (uint)nOptions,
                    ref tRect,
                    s,
                    (UInt32)s.Length,
                    IntPtr.Zero);
            }
            // Map these functions to DrawText on Windows CE 3.0
            return (TelvolixDC.DrawText(m_hDC, s, -1, ref tRect, m_nDrawTextFormat) 
                != 0);
        }

        /// <summary>
        /// Native text draw function to draw text with full formatting support
        /// </summary>
        /// <remarks>
        /// Draws the specified text into the given rectangle using the currently
        /// selected font (SelectFont).  Supports alignment specified for text
        /// output.
        /// </remarks>
        /// <param name="s"></param>
        /// <param name="tRect"></param>
        /// <param name="nFormat"></param>
        /// <returns></returns>
        public Int32 DrawText(
            string s, 
            Rectangle tRect, 
            int nFormat)
        {
            // nFormat is passed straight through, ignoring the alignment set by SetTextAlign.
            // Native RECT holds right and bottom edges in place of width and height
            tRect = new Rectangle(tRect.X, tRect.Y, tRect.Right, tRect.Bottom);
            return TelvolixDC.DrawText(m_hDC, s, -1, ref tRect, (uint)nFormat);
        }

        #endregion

        #region Private data

        private IntPtr m_hDC = IntPtr.Zero;

        private bool m_fHiDpi = false;
        private Color m_tBkColor;
        private int m_nBkMode = 0;
        private Color m_tTextColor;
        private int m_nTextAlign = 0;

        private uint m_nDrawTextFormat = DT_LEFT;

        private TelvolixFont m_aFont;

        #region Dpi virtualization support

        private bool m_fGotHiDpi = false;
        private bool m_fWinCE40; // Windows CE v4.0 or higher

        private static int g_nLogPixelsX = 0;
        private static int g_nLogPixelsY = 0;

        /// <summary>
        /// A temporary screen DC is taken just to read the resolution and released immediately
        /// afterwards.
        /// </summary>
        private static void _InitLogPixels()
        {
            // Read dpi of device
            TelvolixDC aDC = TelvolixDC.GetScreenDC();
            g_nLogPixelsX = aDC.GetDeviceCaps(TelvolixDeviceCaps.LogPixelsX);
            g_nLogPixelsY = aDC.GetDeviceCaps(TelvolixDeviceCaps.LogPixelsY);
            aDC.Release(IntPtr.Zero);
        }

#endregion

#endregion
    }
}
