using System.Linq;
using System.Text;

using Galvira.Printing;

namespace Galvira.Printing
{
	/// <summary>
	/// Image on a page.
	/// </summary>
	public class PrintImageElement : PrintElement
	{
		// Constructor
		internal PrintImageElement(PrintDocument aDocument,
			float nLeft, float nTop,
			float nWidth, float nHeight,
			PrintImage aImage)
			: base(aDocument, PrintElementType.Image)
		{
			m_nLeft = nLeft;
			m_nTop = nTop;
			m_nWidth = nWidth;
			m_nHeight = nHeight;

			m_aImage = aImage;
		}

		#region Public API

		/// <summary>
		/// X position of image containing rectangle on page.
		/// </summary>
		public float Left
		{
			get { return m_nLeft; }
		}

		/// <summary>
		/// Y position of image cotaining rectangle on page.
		/// </summary>
		public float Top
		{
			get { return m_nTop; }
		}

		/// <summary>
		/// Containing rectangle width on page.
		/// </summary>
		public float Width
		{
			get { return m_nWidth; }
		}

		/// <summary>
		/// Containing rectangle height on page.
		/// </summary>
		public float Height
		{
			get { return m_nHeight; }
		}

		/// <summary>
		/// Image data.
		/// </summary>
		public PrintImage Image
		{
			get { return m_aImage; }
		}

		#endregion

		#region PDF generation

		// Get stream data for print element
		protected override string GetContentPDF()
		{
			var sbContent = new StringBuilder();
			sbContent.Append("q\r\n");
			// Moves the origin to the image's bottom-left corner, since PDF y grows upward and Top
			// is already flipped.
			sbContent.Append("1 0 0 1 " + FormatFloat(m_nLeft) + " " + FormatFloat(m_nTop - m_nHeight) + " cm\r\n");
			// Image space is a unit square, so scaling by width and height stretches the image to
			// fill the box.
			sbContent.Append(FormatFloat(m_nWidth) + " 0 0 " + FormatFloat(m_nHeight) + " 0 0 cm\r\n");
			// The name must match the /XObject entry in the page resources.
			sbContent.Append("/" + m_aImage.Name + " Do\r\n");
			sbContent.Append("Q\r\n");
			return sbContent.ToString();
		}

		#endregion

		#region Fields

		private float m_nLeft;
		private float m_nTop;
		private float m_nWidth;
		private float m_nHeight;

		private PrintImage m_aImage;

		#endregion
	}
}
