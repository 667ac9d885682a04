using System;
using System.Linq;
using System.Text;
using System.Globalization;	// CultureInfo

namespace Galvira.Printing
{
	/// <summary>
	/// Abstract base class for PDF objects.
	/// </summary>
	public abstract class PrintObject
	{
		// Constructor
		internal PrintObject(PrintDocument aDocument)
		{
			m_aDocument = aDocument;

			// Assign an object ID for this PDF object
			m_nObjectID = aDocument.GetNextObjectID();
		}

		/// <summary>
		/// Containing PrintDocument for this object.
		/// </summary>
		public PrintDocument Document
		{
			get { return m_aDocument; }
		}

		/// <summary>
		/// Unique object identifier for this PrintObject.
		/// </summary>
		/// <remarks>
		/// This identifier is only unique within the containing document.
		/// </remarks>
		internal int ObjectID
		{
			get { return m_nObjectID; }
		}

		// Build PDF for print object
		internal virtual string BuildPDF()
		{
			var sb = new StringBuilder();

			sb.Append(m_nObjectID.ToString() + " 0 obj\r\n");
			sb.Append("<<\r\n");
			sb.Append(GetContentPDF());
			sb.Append(">>\r\n");

			// Get embedded stream data, if any
			byte[] vbStreamData = GetStreamData();
			if (vbStreamData != null)
			{
				sb.Append("stream\r\n");
				sb.Append(HexFromByteArray(vbStreamData));
				sb.Append("\r\n");
				sb.Append("endstream\r\n");
			}

			sb.Append("endobj\r\n");
			return sb.ToString();
		}

		protected abstract string GetContentPDF();

		// Default implementation returns nothing,
		// so image objects must override this method.
		protected virtual byte[] GetStreamData()
		{
			return null;
		}

		// Escape special characters in text for PDF string literals
		internal static string EscapeText(string s)
		{
			// Backslashes are escaped first so the backslashes added for parentheses are not
			// doubled.
			s = s.Replace("\\", "\\\\");
			s = s.Replace("(", "\\(");
			s = s.Replace(")", "\\)");

			return s;
		}

		// Format numbers uniformly across locales for PDF
		internal static string FormatFloat(float n)
		{
			// Invariant culture keeps the decimal point a period; four places gives 0.5 as 0.5000.
			return n.ToString("F4", CultureInfo.InvariantCulture);
		}

		// Format colors for output
		internal static string FormatColor(ReportColor aColor)
		{
			// PDF color components run from 0 to 1, so 255 becomes 1.0000 and 0x77 about 0.4667.
			float r = aColor.R / 255f;
			float g = aColor.G / 255f;
			float b = aColor.B / 255f;

			return FormatFloat(r) + " " + FormatFloat(g) + " " + FormatFloat(b);
		}

		/// <summary>
		/// Format byte array as hex for embedding in PDF stream.
		/// </summary>
		/// <remarks>
		/// This method uses a lookup string to speed up the conversion
		/// loop for large byte arrays.
		/// </remarks>
		/// <param name="vb"></param>
		/// <returns></returns>
		internal static string HexFromByteArray(byte[] vb)
		{
			int nLength = vb.Length;

			string sHexDigits = "0123456789ABCDEF";
			var sbEncoded = new char[nLength * 2];

			for (int i = 0; i < nLength; i++)
			{
				// The high nibble comes first, so byte 0xA5 becomes "A5".
				sbEncoded[i * 2]     = sHexDigits[vb[i] >> 4];
				sbEncoded[i * 2 + 1] = sHexDigits[vb[i] & 0x0f];
			}

			return (new String(sbEncoded));
		}

		#region Fields

		private PrintDocument m_aDocument;

		private int m_nObjectID;

		#endregion
	}
}
