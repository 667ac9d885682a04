using System;
using System.Linq;
using System.Text;

using System.Drawing;

using Galvira.Printing;

namespace Galvira.Printing
{
	/// <summary>
	/// Raster image for a print document.
	/// </summary>
	public class PrintImage : PrintObject
	{
		// Constructor
		internal PrintImage(PrintDocument aDocument, string sName, int nWidth, int nHeight, byte[] vbImageData)
			: base(aDocument)
		{
			m_sName = sName;
			m_nWidth = nWidth;
			m_nHeight = nHeight;
			m_vbData = vbImageData;
		}

		#region Public API

		/// <summary>
		/// Image name.
		/// </summary>
		public string Name
		{
			get { return m_sName; }
		}

		/// <summary>
		/// Image width in pixels.
		/// </summary>
		public float Width
		{
			get { return m_nWidth; }
		}

		/// <summary>
		/// Image height in pixels.
		/// </summary>
		public float Height
		{
			get { return m_nHeight; }
		}

		/// <summary>
		/// Image JPEG data.
		/// </summary>
		public byte[] Data
		{
			get { return m_vbData; }
		}

		#endregion

		#region PDF generation

		// Get stream data for image
		protected override string GetContentPDF()
		{
			// Hex encoding doubles the data size.
			int nDataLength = m_vbData.Length * 2;

			// Assemble document for PDF document object
			var sbContent = new StringBuilder();
			sbContent.Append("/Type /XObject\r\n");
			sbContent.Append("/Subtype /Image\r\n");
			sbContent.Append("/Width " + m_nWidth.ToString() + "\r\n");
			sbContent.Append("/Height " + m_nHeight.ToString() + "\r\n");
			sbContent.Append("/ColorSpace /DeviceRGB\r\n");
			sbContent.Append("/BitsPerComponent 8\r\n");
			// Filters apply in order: hex is decoded first, then the JPEG data.
			sbContent.Append("/Filter [ /ASCIIHexDecode /DCTDecode ]\r\n");
			sbContent.Append("/Length " + nDataLength.ToString() + "\r\n");
			return sbContent.ToString();
		}

		// Get stream data for image (image files are binary, not ASCII, so have to encode PDF as hex)
		protected override byte[] GetStreamData()
		{
			// Non-null stream data makes the base class append it as a hex stream after the
			// dictionary.
			return m_vbData;
		}

		#endregion

		#region Fields

		private string m_sName;

		private int m_nWidth;
		private int m_nHeight;

		private byte[] m_vbData;

		#endregion
	}
}
