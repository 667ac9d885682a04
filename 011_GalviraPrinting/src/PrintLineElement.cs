using System.Linq;
using System.Text;

using System.Drawing;

using Galvira.Printing;

namespace Galvira.Printing
{
	/// <summary>
	/// Line on a page.
	/// </summary>
	public class PrintLineElement : PrintElement
	{
		// Constructor
		internal PrintLineElement(PrintDocument aDocument,
			float x1, float y1,
			float x2, float y2,
			ReportColor tColor, float nThickness)
			: base(aDocument, PrintElementType.Line)
		{
			m_x1 = x1;
			m_y1 = y1;
			m_x2 = x2;
			m_y2 = y2;

			m_tColor = tColor;
			m_nThickness = nThickness;
		}

		#region Public API

		/// <summary>
		/// Starting point X.
		/// </summary>
		public float X1
		{
			get { return m_x1; }
		}

		/// <summary>
		/// Starting point Y.
		/// </summary>
		public float Y1
		{
			get { return m_y1; }
		}

		/// <summary>
		/// End point X.
		/// </summary>
		public float X2
		{
			get { return m_x2; }
		}

		/// <summary>
		/// End point Y.
		/// </summary>
		public float Y2
		{
			get { return m_y2; }
		}

		/// <summary>
		/// Line color.
		/// </summary>
		public ReportColor Color
		{
			get { return m_tColor; }
		}

		/// <summary>
		/// Line thickness.
		/// </summary>
		public float Thickness
		{
			get { return m_nThickness; }
		}

		#endregion

		#region PDF generation

		// Build PDF for print object
		protected override string GetContentPDF()
		{
			var sb = new StringBuilder();

			// q/Q keep color and width changes from leaking into the elements that follow.
			sb.Append("q\r\n");
			// RG sets the stroke color; the fill color is left alone.
			sb.Append(FormatColor(m_tColor) + " RG\r\n");
			sb.Append(FormatFloat(m_nThickness) + " w\r\n");
			// Projecting square caps extend the line half its width beyond each endpoint.
			sb.Append("2 J\r\n");

			sb.Append(FormatFloat(m_x1) + " " + FormatFloat(m_y1) + " m\r\n");
			sb.Append(FormatFloat(m_x2) + " " + FormatFloat(m_y2) + " l\r\n");
			sb.Append("S\r\n");
			sb.Append("Q\r\n");

			return sb.ToString();
		}

		#endregion

		#region Fields

		private float m_x1;
		private float m_y1;

		private float m_x2;
		private float m_y2;

		private ReportColor m_tColor;
		private float m_nThickness;

		#endregion
	}
}
