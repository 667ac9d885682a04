namespace Galvira.Printing
{
	/// <summary>
	/// RGB color structure for report and PDF generation.
	/// </summary>
	public struct ReportColor
	{
		// Constructor
		// Any alpha channel bits of the input value are masked off, and a
		// marker bit is set so that a constructed color is never empty.
		public ReportColor(int nRGB)
		{
			// Bit 24 marks a set color, so black (0) still differs from the default value.
			m_nRGB = 0x1000000 | (nRGB & 0xFFFFFF);
		}

		#region Public API

		/// <summary>
		/// Determine if this is the "empty" (default, unset) color value.
		/// </summary>
		public bool IsEmpty
		{
			// Only the default struct value is empty; every constructed color carries the marker
			// bit.
			get { return (m_nRGB == 0); }
		}

		/// <summary>
		/// Return color value in ARGB (four-byte alpha/RGB) format.
		/// </summary>
		public int Argb
		{
			// The marker bit sits below the alpha byte, so OR with 0xFF000000 leaves it hidden
			// under full alpha.
			get { return unchecked((int)0xFF000000) | m_nRGB; }
		}

		/// <summary>
		/// Red color value (byte).
		/// </summary>
		public byte R
		{
			// The byte cast drops the marker bit above the red byte.
			get { return (byte)(m_nRGB >> 16); }
		}

		/// <summary>
		/// Green color value (byte).
		/// </summary>
		public byte G
		{
			get { return (byte)(m_nRGB >> 8); }
		}

		/// <summary>
		/// Blue color value (byte).
		/// </summary>
		public byte B
		{
			get { return (byte)m_nRGB; }
		}

		/// <summary>
		/// LightGray color value.
		/// </summary>
		public static ReportColor LightGray = new ReportColor(0xF0F0F0);

		/// <summary>
		/// Gray color value.
		/// </summary>
		public static ReportColor Gray = new ReportColor(0x777777);

		/// <summary>
		/// Black color value.
		/// </summary>
		public static ReportColor Black = new ReportColor(0x000000);

		/// <summary>
		/// Green color value.
		/// </summary>
		public static ReportColor Green = new ReportColor(0x284020);

		/// <summary>
		/// Red color value.
		/// </summary>
		public static ReportColor Red = new ReportColor(0x66251F);

		#endregion

		#region Fields

		/// <summary>
		/// The RGB value in the low three bytes, plus a marker bit
		/// for a non-empty color.
		/// </summary>
		private int m_nRGB;

		#endregion
	}
}
