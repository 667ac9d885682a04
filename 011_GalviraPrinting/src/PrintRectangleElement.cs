using System.Linq;
using System.Text;

using System.Drawing;

using Galvira.Printing;

namespace Galvira.Printing
{
	/// <summary>
	/// Filled rectangle on a page.
	/// </summary>
	public class PrintRectangleElement : PrintElement
	{
		// Constructor
		internal PrintRectangleElement(PrintDocument aDocument,
			float nLeft, float nBottom,
			float nWidth, float nHeight,
			ReportColor tColor)
			: base(aDocument, PrintElementType.Rectangle)
		{
			m_nLeft = nLeft;
			// Bottom is already in PDF coordinates, unlike the caller's top-based y.
			m_nBottom = nBottom;

			m_nWidth = nWidth;
			m_nHeight = nHeight;

			m_tColor = tColor;
		}

		#region Public API

		/// <summary>
		/// X position of filled region on page.
		/// </summary>
		public float Left
		{
			get { return m_nLeft; }
		}

		/// <summary>
		/// Y position of bottom of fill region on page.
		/// </summary>
		public float Bottom
		{
			get { return m_nBottom; }
		}

		/// <summary>
		/// Fill rectangle width on page.
		/// </summary>
		public float Width
		{
			get { return m_nWidth; }
		}

		/// <summary>
		/// Fill rectangle height on page.
		/// </summary>
		public float Height
		{
			get { return m_nHeight; }
		}

		/// <summary>
		/// Fill color for rectangle.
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
			var sbContent = new StringBuilder();
			sbContent.Append("q\r\n");
			// Lowercase rg sets the fill color used by f.
			sbContent.Append(FormatColor(m_tColor) + " rg\r\n");
			// The re operator takes the lower-left corner plus width and height, so the height
			// must be positive to grow upward.
			sbContent.Append(FormatFloat(m_nLeft) + " " + FormatFloat(m_nBottom) + " " + FormatFloat(m_nWidth) + " " + FormatFloat(m_nHeight) + " re\r\n");
			// Fills with the nonzero winding rule; no outline is stroked.
			sbContent.Append("f\r\n");
			sbContent.Append("Q\r\n");
			return sbContent.ToString();
		}

		#endregion

		#region Fields

		private float m_nLeft;
		private float m_nBottom;

		private float m_nWidth;
		private float m_nHeight;

		private ReportColor m_tColor;

		#endregion
	}
}
