using System;
using System.Drawing;
using System.Runtime.InteropServices; // Needed for dll import

namespace Galvira.Telvolix
{
	/// <summary>
	/// TelvolixFont encapsulates an optimized lookup for on-device fonts to support
    /// better performance, especially in older versions of Windows Mobile 
    /// Smartphone and Pocket PC.
	/// </summary>
	public struct TelvolixFont
	{
        #region Constants
        
        private const int FW_DONTCARE = 0;
        private const int FW_THIN = 100;
        private const int FW_EXTRALIGHT = 200;
        private const int FW_LIGHT = 300;
        private const int FW_NORMAL = 400;
        private const int FW_MEDIUM = 500;
        private const int FW_SEMIBOLD = 600;
        private const int FW_BOLD = 700;
        private const int FW_EXTRABOLD = 800;
        
        #endregion

        /// <summary>
        /// Constructor converts .NET framework font into equivalent Windows font
        /// handle
        /// </summary>
        public TelvolixFont(Font aFont)
        {
            // The handle comes from the managed font; Dispose deletes it. As a struct, copies
            // share the handle, so only one copy should dispose it.
            m_hFont = aFont.ToHfont();
        }

        /// <summary>
        /// Constructor takes font attributes directly and creates an
        /// equivalent Windows font handle through a trip reflected
        /// through the LOGFONT equivalent structure.
        /// </summary>
        /// <param name="sFamily">Family of the font, e.g. Tahoma</param>
        /// <param name="nSize">Size of the font, e.g. 9</param>
        /// <param name="nStyle">Style of the font, e.g. FontStyle.BOLD</param>
		public TelvolixFont(string sFamily, int nSize, FontStyle nStyle)
		{
			LOGFONT aSpecificFont;
            int pixelsPerInch = TelvolixDC.LogPixelsY;

			// Points to pixels with rounding: height = size * dpi / 72, the +36 rounding half up.
			// At 96 dpi, 9 pt gives (864+36)/72 = 12, negated so GDI matches character height
			// rather than cell height.
			aSpecificFont.lfHeight =-((nSize*pixelsPerInch+36)/72);
			aSpecificFont.lfWidth = 0;
			aSpecificFont.lfEscapement = 0;
			aSpecificFont.lfOrientation = 0;
			aSpecificFont.lfWeight = 
				(((int)nStyle & (int)FontStyle.Bold) != 0) ? FW_BOLD : FW_NORMAL;
			// Italic
			aSpecificFont.lfItalic = (((int)nStyle & (int)FontStyle.Italic) != 0) 
				? (Byte)1 : (Byte)0;

			// Underline
			aSpecificFont.lfUnderline =
				(((int)nStyle & (int)FontStyle.Underline) != 0) 
				? (Byte)1 : (Byte)0;

			// Strikethrough
			aSpecificFont.lfStrikeOut = (((int)nStyle & (int)FontStyle.Strikeout) 
				!= 0)  ? (Byte)1 : (Byte)0;
			// Fixed defaults for remaining fields
			aSpecificFont.lfCharSet = 0;
			aSpecificFont.lfOutPrecision = 0;
			aSpecificFont.lfClipPrecision = 0;
			aSpecificFont.lfQuality = 0;
			aSpecificFont.lfPitchAndFamily = 0;

			// 92 bytes holds the 28-byte fixed part of LOGFONT plus a 32-character wide face name;
			// the buffer is freed right after the font is created.
			IntPtr ptr = TelvolixMemory.Alloc(92);
			Marshal.StructureToPtr(aSpecificFont, ptr, false);
			// The face name is written straight after the fixed fields at offset 28; longer than
			// 31 characters would overrun the buffer or drop the terminator.
			Marshal.Copy(sFamily.ToCharArray(), 0, (IntPtr)(((int)ptr) + 28), 
				sFamily.Length);
            // A zero handle results if creation fails; Dispose then does nothing.
            m_hFont = TelvolixFont.CreateFontIndirect(ptr);
			TelvolixMemory.Free(ptr);
		}

        /// <summary>
        /// Dispose the native font handle
        /// </summary>
		public void Dispose() 
        {
            if (m_hFont != IntPtr.Zero) 
            {
                DeleteObject(m_hFont);
                m_hFont = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Native font handle
        /// </summary>
        public IntPtr HFont
        {
            get
            {
                return m_hFont;
            }
        }

        #region Win32 interop and private data

		[DllImport("coredll.dll", SetLastError=true)]
		static extern IntPtr CreateFontIndirect(IntPtr lplf);

		[DllImport("coredll.dll")]
		static extern bool DeleteObject(IntPtr hObject);

		/// <summary>
		/// Sequential layout of these fields gives 28 bytes, matching the offset where the face
		/// name is written.
		/// </summary>
		private struct LOGFONT 
		{
			public int lfHeight;
			public int lfWidth; 
			public int lfEscapement;
			public int lfOrientation; 
			public int lfWeight;
			public byte lfItalic;
			public byte lfUnderline;
			public byte lfStrikeOut;
			public byte lfCharSet;
			public byte lfOutPrecision;
			public byte lfClipPrecision;
			public byte lfQuality;
			public byte lfPitchAndFamily;
		}

        private IntPtr m_hFont;

        #endregion
	}
}
