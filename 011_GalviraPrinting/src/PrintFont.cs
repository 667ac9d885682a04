using System;
using System.Linq;
using System.Text;

using Galvira.Printing;

namespace Galvira.Printing
{
	/// <summary>
	/// Font for a print document.
	/// </summary>
	public class PrintFont : PrintObject
	{
		// Constructor
		internal PrintFont(PrintDocument aDocument, string sFontName, int nFontNumber)
			: base(aDocument)
		{
			m_sFontName = sFontName;
			m_nFontNumber = nFontNumber;
			m_aAfm = Afm.GetAfm(sFontName);
		}

		/// <summary>
		/// Font name.
		/// </summary>
		/// <remarks>
		/// This is one of the known "core" PDF fonts.
		/// </remarks>
		public string Name
		{
			get { return m_sFontName; }
		}

		/// <summary>
		/// Font metrics.
		/// </summary>
		internal Afm Afm
		{
			get { return m_aAfm; }
		}

		/// <summary>
		/// Font number.
		/// </summary>
		/// <remarks>
		/// This is the number that references the font on a page,
		/// not the absolute object number.
		/// </remarks>
		internal int Number
		{
			get { return m_nFontNumber; }
		}

		// Build PDF for print object
		protected override string GetContentPDF()
		{
			// Assemble document for PDF document object
			var sbContent = new StringBuilder();
			sbContent.Append("/Type /Font\r\n");
			sbContent.Append("/Subtype /Type1\r\n");
			// Page resources refer to this font by the /F number, not by its object ID.
			sbContent.Append("/Name /F" + m_nFontNumber.ToString() + "\r\n");
			sbContent.Append("/BaseFont /" + m_sFontName + "\r\n");
			// WinAnsiEncoding matches the Windows-1252 bytes that text elements emit.
			sbContent.Append("/Encoding /WinAnsiEncoding\r\n");

			return sbContent.ToString();
		}

		// Instance fields
		private string m_sFontName;
		private int m_nFontNumber;
		private Afm m_aAfm;
	}
}
