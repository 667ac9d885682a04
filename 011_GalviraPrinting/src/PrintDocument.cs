using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.IO;


using Galvira.Printing;

namespace Galvira.Printing
{
	// ----- Data model ------------------------------------------------ //

	/// <summary>
	/// Generate PDF document.
	/// </summary>
	/// <remarks><para>
	/// PrintDocument collects the pages, fonts and images of a report
	/// and writes them out in PDF format.
	/// </para></remarks>
	public class PrintDocument
	{
		// Constructor
		public PrintDocument(string sTitle, string sAuthor, string sCreator)
		{
			// Object IDs start at 1; the catalog, info and pages objects take 1, 2 and 3 in
			// construction order.
			m_nObjectCount = 0;
			m_vFonts = new List<PrintFont>();

			m_aCatalog = new PrintDocumentCatalog(this);
			m_aInfo = new PrintDocumentInfo(this, sTitle, sAuthor, sCreator);
			// Pages must be created before any page is added, since every page refers to its
			// object ID.
			m_aPages = new PrintPages(this);
		}

		/// <summary>
		/// The number of objects in the document.
		/// </summary>
		/// <remarks>
		/// This property is used by PdfWriter to allocate an array
		/// of object offsets for the cross-reference table.
		/// </remarks>
		internal int ObjectCount
		{
			get { return m_nObjectCount; }
		}

		/// <summary>
		/// The Catalog object for the document.
		/// </summary>
		/// <remarks>
		/// The Catalog object is required by the PDF format specification.
		/// </remarks>
		internal PrintDocumentCatalog Catalog
		{
			get { return m_aCatalog; }
		}

		/// <summary>
		/// The PrintDocumentInfo object for the document.
		/// </summary>
		/// <remarks>
		/// The document info holds the title, author and creator
		/// of the document.
		/// </remarks>
		public PrintDocumentInfo Info
		{
			get { return m_aInfo; }
		}

		/// <summary>
		/// The Pages object for the document.
		/// </summary>
		public PrintPages Pages
		{
			get { return m_aPages; }
		}

		/// <summary>
		/// Page count
		/// </summary>
		public int PageCount
		{
			get { return m_aPages.Count; }
		}

		/// <summary>
		/// Save assembled print document to a PDF file on the local hard drive.
		/// </summary>
		/// <param name="sFilePath"></param>
		public void SavePDF(string sFilePath)
		{
			// Save PDF document to a local file
			using (var aFileStream = File.Create(sFilePath))
			{
				WritePDF(aFileStream);
			}
		}

		/// <summary>
		/// Write assembled print document to a stream.
		/// </summary>
		/// <param name="aStream">
		/// The Stream for the PDF data (for example, FileStream or MemoryStream).
		/// </param>
		public void WritePDF(Stream aStream)
		{
			// Create a PdfWriter to write the PDF data to the stream
			var aPdfWriter = new PdfWriter(aStream, this);

			// Write PDF objects
			aPdfWriter.WritePreamble();
			// Objects may be written in any order because the writer records each one's offset;
			// each object must be written once.
			aPdfWriter.WriteObject(m_aCatalog);
			aPdfWriter.WriteObject(m_aInfo);
			aPdfWriter.WriteObject(m_aPages);

			// Write fonts used in the document
			foreach (var aFont in m_vFonts)
			{
				aPdfWriter.WriteObject(aFont);
			}

			// Write images used in the document
			foreach (var aImage in m_vImages)
			{
				// Images are written once per document, however many pages show them.
				aPdfWriter.WriteObject(aImage);
			}

			// Write the page objects and their contained element objects
			foreach (var aPage in m_aPages)
			{
				// Each element follows its page; every object created for the document must be
				// written, or its xref offset stays zero.
				aPdfWriter.WriteObject(aPage);

				foreach (var aElement in aPage.Elements)
				{
					aPdfWriter.WriteObject(aElement);
				}
			}

			// Wite PDF trailer and close file
			aPdfWriter.WriteTrailer();
		}

		/// <summary>
		/// Internal document builder method to register a new font
		/// for use in the document.
		/// </summary>
		/// <param name="aFont"></param>
		/// <returns></returns>
		internal PrintFont AddFontObject(ReportFont aFont)
		{
			// Check for and return existing font object
			string sFontName = aFont.FontName;
			// Fonts are deduplicated by name, so each font becomes a single object shared by all
			// pages.
			foreach (var aPageFont in m_vFonts)
			{
				if (aPageFont.Name == sFontName)
				{
					return aPageFont;
				}
			}

			// Add new font object for this document
			var aNewFont = new PrintFont(this, sFontName, m_vFonts.Count + 1);
			m_vFonts.Add(aNewFont);

			return aNewFont;
		}

		/// <summary>
		/// Internal document builder method to add an image.
		/// </summary>
		/// <param name="aImage"></param>
		/// <returns></returns>
		internal PrintImage AddImageObject(ReportImage aImage)
		{
			// Check for and return existing image object
			string sImageName = aImage.ImageName;
			// Images are deduplicated by name; a second image with the same name but different
			// data reuses the first one.
			foreach (var aPageImage in m_vImages)
			{
				if (aPageImage.Name == sImageName)
				{
					return aPageImage;
				}
			}

			// Add new image object for this document
			var aNewImage = new PrintImage(this, sImageName, aImage.PixelWidth, aImage.PixelHeight, aImage.JpegData);
			m_vImages.Add(aNewImage);

			return aNewImage;
		}

		/// <summary>
		/// Internal document builder method to add a page.
		/// </summary>
		/// <param name="tPageFormat"></param>
		/// <returns></returns>
		internal PrintPage AddPage(ReportPageFormat tPageFormat)
		{
			// Compute next sequential page number
			int nNextPageNumber = m_aPages.Count + 1;

			var aPage = new PrintPage(this, nNextPageNumber, tPageFormat);
			m_aPages.AddPage(aPage);
			return aPage;
		}

		/// <summary>
		/// Builder method for PDF modules to get sequential unique object IDs.
		/// </summary>
		/// <returns></returns>
		internal int GetNextObjectID()
		{
			// Pre-increment makes the first ID 1, matching PDF object numbering where 0 is
			// reserved.
			return ++m_nObjectCount;
		}

		#region Fields

		private int m_nObjectCount;

		private PrintDocumentCatalog m_aCatalog;
		private PrintDocumentInfo m_aInfo;
		private PrintPages m_aPages;

		private List<PrintFont> m_vFonts = new List<PrintFont>();

		private List<PrintImage> m_vImages = new List<PrintImage>();

		#endregion
	}

	/// <summary>
	/// Catalog information object.
	/// </summary>
	internal class PrintDocumentCatalog : PrintObject
	{
		// Constructor
		internal PrintDocumentCatalog(PrintDocument aDocument)
			: base(aDocument)
		{ }

		// Build PDF for print object
		protected override string GetContentPDF()
		{
			// Assemble cntent for PDF document object
			var sbContent = new StringBuilder();
			sbContent.Append("/Type /Catalog\r\n");
			sbContent.Append("/Pages " + Document.Pages.ObjectID.ToString() + " 0 R\r\n");

			return sbContent.ToString();
		}
	}

	/// <summary>
	/// Document information object, with fields for PDF readers and document details.
	/// </summary>
	public class PrintDocumentInfo : PrintObject
	{
		// Constructor
		internal PrintDocumentInfo(PrintDocument aDocument, string sTitle, string sAuthor, string sCreator)
			: base(aDocument)
		{
			m_sTitle = sTitle;
			m_sAuthor = sAuthor;
			m_sCreator = sCreator;
		}

		/// <summary>
		/// The document title.
		/// </summary>
		/// <remarks>
		/// This is the title stored in the document properties, not
		/// a title printed on the pages.
		/// </remarks>
		public string Title
		{
			get { return m_sTitle; }
		}

		/// <summary>
		/// The user who created the document.
		/// </summary>
		/// <remarks>
		/// This is not the physical printed Author of the document.
		/// </remarks>
		public string Author
		{
			get { return m_sAuthor; }
		}

		/// <summary>
		/// The name of the application that created the document.
		/// </summary>
		/// <remarks>
		/// This is not the physical printed Creator of the document.
		/// </remarks>
		public string Creator
		{
			get { return m_sCreator; }
		}

		// Build PDF for print object
		protected override string GetContentPDF()
		{
			var sbContent = new StringBuilder();
			if (!string.IsNullOrEmpty(m_sTitle))
			{
				sbContent.Append("/Title (" + EscapeText(m_sTitle) + ")\r\n");
			}
			if (!string.IsNullOrEmpty(m_sAuthor))
			{
				sbContent.Append("/Author (" + EscapeText(m_sAuthor) + ")\r\n");
			}
			if (!string.IsNullOrEmpty(m_sCreator))
			{
				sbContent.Append("/Creator (" + EscapeText(m_sCreator) + ")\r\n");
			}
			// The date is written with the short date format of the current culture, not as a PDF
			// date string.
			sbContent.Append("/CreationDate (" + EscapeText(m_tCreationDate.ToString("d")) + ")\r\n");

			return sbContent.ToString();
		}

		#region Fields

		private string m_sTitle;
		private string m_sAuthor;
		private string m_sCreator;
		private DateTime m_tCreationDate = DateTime.Today;

		#endregion
	}
}
