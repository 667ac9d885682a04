using System.Linq;
using System.Text;

using System.Drawing;

using Galvira.Printing;

namespace Galvira.Printing
{
	/// <summary>
	/// Text on a page.
	/// </summary>
	public class PrintTextElement : PrintElement
	{
		// Static constructor
		static PrintTextElement()
		{
			// Enable ASCII, Latin1, and code pages to be used for PDF document generation.
			System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);

			// Windows-1252 matches the WinAnsiEncoding declared on the fonts; characters outside
			// it cannot be shown as written.
			g_aEncoding = System.Text.Encoding.GetEncoding(1252); // 1252: "Western European (Windows)"
		}

		// Constructor
		internal PrintTextElement(PrintDocument aDocument,
			float nLeft, float nTop,
			string sText,
			PrintFont aFont, float nFontSize,
			ReportColor tColor)
			: base(aDocument, PrintElementType.Text)
		{
			m_nLeft = nLeft;
			m_nTop = nTop;
			m_sText = sText;
			m_aFont = aFont;
			m_nFontSize = nFontSize;
			m_tColor = tColor;
		}

		#region Public API

		/// <summary>
		/// X position of text baseline location on page.
		/// </summary>
		public float Left
		{
			get { return m_nLeft; }
		}

		/// <summary>
		/// Y position of top of text on page.
		/// </summary>
		public float Top
		{
			get { return m_nTop; }
		}

		/// <summary>
		/// Computed actual baseline for text.
		/// </summary>
		public float BaseLine
		{
			get
			{
				int nAscent = m_aFont.Afm.FontBBoxTop;
				// Ascent scales with size: a 12-point font with bbox top 750 puts the baseline 9
				// points below Top.
				return m_nTop - ((m_nFontSize * nAscent) / 1000);
			}
		}

		/// <summary>
		/// Computed actual bottom of text on page (including descent).
		/// </summary>
		public float Bottom
		{
			get
			{
				int nFullHeight = m_aFont.Afm.FontBBoxTop - m_aFont.Afm.FontBBoxBottom;
				// Full box height from the bbox; a bottom of -250 and top of 750 at 12 points
				// gives 12 below Top.
				return m_nTop - ((m_nFontSize * nFullHeight) / 1000);
			}
		}

		/// <summary>
		/// Text string to render.
		/// </summary>
		public string Text
		{
			get { return m_sText; }
		}

		/// <summary>
		/// Font for text.
		/// </summary>
		public PrintFont Font
		{
			get { return m_aFont; }
		}

		/// <summary>
		/// Font size for text.
		/// </summary>
		public float FontSize
		{
			get { return m_nFontSize; }
		}

		/// <summary>
		/// Rendering color for text.
		/// </summary>
		public ReportColor Color
		{
			get { return m_tColor; }
		}

		#endregion

		#region PDF generation

		// Build PDF for print object
		protected override string GetContentPDF()
		{
			var sb = new StringBuilder();

			sb.Append("q\r\n");
			sb.Append(FormatColor(m_tColor) + " rg\r\n");
			sb.Append("BT\r\n");
			sb.Append("/F" + m_aFont.Number.ToString() + " " + FormatFloat(m_nFontSize) + " Tf\r\n");
			sb.Append(FormatFloat(m_nLeft) + " " + FormatFloat(BaseLine) + " Td\r\n");
			// Hex string form avoids having to escape parentheses and backslashes in the text.
			sb.Append("<" + _EncodeText(m_sText) + "> Tj\r\n");
			sb.Append("ET\r\n");
			sb.Append("Q\r\n");

			return sb.ToString();
		}

		#endregion

		#region Local methods

		// Encode text as hex of its Windows-1252 bytes
		private string _EncodeText(string sText)
		{
			byte[] aBuffer = g_aEncoding.GetBytes(sText);
			return HexFromByteArray(aBuffer);
		}

		#endregion

		#region Fields

		private static Encoding g_aEncoding;

		private float m_nLeft;
		private float m_nTop;

		private string m_sText;

		private PrintFont m_aFont;
		private float m_nFontSize;

		private ReportColor m_tColor;

		#endregion
	}
}
