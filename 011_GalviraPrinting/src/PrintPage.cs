using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Drawing;	// RectangleF

namespace Galvira.Printing
{
	/// <summary>
	/// PDF page object.
	/// </summary>
	public class PrintPage : PrintObject
	{
		// Constructor
		internal PrintPage(PrintDocument aDocument, int nPageNumber, ReportPageFormat tPageFormat)
			: base(aDocument)
		{
			m_nPageNumber = nPageNumber;
			m_tPageFormat = tPageFormat;
		}

		#region Public API

		/// <summary>
		/// Page number.
		/// </summary>
		public int PageNumber
		{
			get { return m_nPageNumber; }
		}

		/// <summary>
		/// Document page size and margins.
		/// </summary>
		/// <remarks>
		/// This structure specifies not only page units, but also margins, so
		/// may be used in two distinct contexts:
		/// <list type="bullet">
		/// <item><description>
		/// PrintDocument uses this structure when writing out the PDF /MediaBox
		/// property for each PDF document page.  In that case you probably want
		/// to use the PageSize property.
		/// </description></item>
		/// <item><description>
		/// Report layout code uses this structure to facilitate content
		/// layout and pagination.  In that case you probably want to use the
		/// MarginBounds property.
		/// </description></item>
		/// </list>
		/// </remarks>
		public ReportPageFormat PageFormat
		{
			get { return m_tPageFormat; }
		}

		/// <summary>
		/// Page size shortcut.
		/// </summary>
		public SizeF PageSize
		{
			get { return m_tPageFormat.PageSize; }
		}

		/// <summary>
		/// Page bounds based on margins.
		/// </summary>
		public RectangleF MarginBounds
		{
			get { return m_tPageFormat.MarginBounds; }
		}

		/// <summary>
		/// List of page elements for render plugins to iterate through.
		/// </summary>
		public List<PrintElement> Elements
		{
			get { return m_vElements; }
		}

		/// <summary>
		/// Measure text block height.
		/// </summary>
		/// <param name="sText">
		/// Text to be measured.
		/// </param>
		/// <param name="aReportFont">
		/// Font for rendering text.
		/// </param>
		/// <param name="nWidth">
		/// Width of the area for text flow justification.
		/// </param>
		/// <returns>
		/// Measured height of the text block based on wraparound
		/// across the width of the area with the specified font.
		/// </returns>
		public float MeasureTextBlockHeight(string sText, ReportFont aReportFont, float nWidth)
		{
			if (string.IsNullOrEmpty(sText))
			{
				return 0f;
			}

			// Perform paragraph and word wraparound
			var vsTextLines = SplitText(sText, aReportFont, nWidth);
			if (vsTextLines == null || vsTextLines.Length == 0)
			{
				return 0f;
			}

			float nLineHeight = aReportFont.LineHeight;
			// Height counts every split line, including empty paragraphs, times the font's line
			// height.
			return vsTextLines.Length * nLineHeight;
		}

		/// <summary>
		/// Add text block to page from text that has already
		/// been split using SplitText.
		/// </summary>
		/// <param name="x">
		/// X start of text area.
		/// </param>
		/// <param name="y">
		/// Y start of text area.
		/// </param>
		/// <param name="w">
		/// Width of text area.
		/// </param>
		/// <param name="vsTextLines">
		/// Text lines to render (previously acquired from SplitText).
		/// </param>
		/// <param name="nFirstLineIndex">
		/// Starting index in array of text lines to render.
		/// </param>
		/// <param name="nLineCount">
		/// Count of text lines to render.
		/// </param>
		/// <param name="aReportFont">
		/// Font to use for rendering text.
		/// </param>
		/// <param name="tColor">
		/// Color of text.
		/// </param>
		/// <param name="nAlignment">
		/// Horizontal alignment of each text line.
		/// </param>
		/// <returns>
		/// Pass-through height of text on page, to simplify caller loop logic.
		/// </returns>
		public float AddTextBlock(float x, float y, float w,
			string[] vsTextLines, int nFirstLineIndex, int nLineCount,
			ReportFont aReportFont, ReportColor tColor, ReportTextAlignment nAlignment = ReportTextAlignment.Left)
		{
			// Empty block
			if (vsTextLines == null || vsTextLines.Length == 0)
			{
				return 0f;
			}

			// Add each text line
			float nLineHeight = aReportFont.LineHeight;
			float yStart = y;
			// Lines are read from nFirstLineIndex without bounds checks; the caller must keep the
			// range inside the array.
			while (nLineCount > 0)
			{
				string sLine = vsTextLines[nFirstLineIndex++];

				AddTextLine(x, y, w, sLine, aReportFont, tColor, nAlignment);
				// Y grows downward in caller coordinates, so each line moves lower on the page.
				y += nLineHeight;
				nLineCount--;
			}

			// Equals nLineCount times line height, for example 3 lines at 12 give 36.
			return y - yStart;
		}

		/// <summary>
		/// Add text flow to page.
		/// </summary>
		/// <param name="x">
		/// X start of text area.
		/// </param>
		/// <param name="y">
		/// Y start of text area.
		/// </param>
		/// <param name="w">
		/// Width of text area for wraparound.
		/// </param>
		/// <param name="sText">
		/// Text to render.
		/// </param>
		/// <param name="aReportFont">
		/// Font to use for rendering text.
		/// </param>
		/// <param name="tColor">
		/// Color of text.
		/// </param>
		/// <param name="nAlignment">
		/// Horizontal alignment of each text line.
		/// </param>
		/// <returns>
		/// Height of text block on page.
		/// </returns>
		public float AddTextBlock(float x, float y, float w, string sText,
			ReportFont aReportFont, ReportColor tColor, ReportTextAlignment nAlignment = ReportTextAlignment.Left)
		{
			if (string.IsNullOrEmpty(sText))
			{
				return 0f;
			}

			// Split text into lines that fit the available width
			var vsTextLines = SplitText(sText, aReportFont, w);

			// Let internal AddTextBlock implementation do the work
			return AddTextBlock(x, y, w, vsTextLines, 0, vsTextLines.Length, aReportFont, tColor, nAlignment);
		}

		/// <summary>
		/// Add text line to page.
		/// </summary>
		/// <param name="x">
		/// X start of text baseline.
		/// </param>
		/// <param name="y">
		/// Y start of text baseline.
		/// </param>
		/// <param name="w">
		/// Available width (for alignment).
		/// </param>
		/// <param name="sText">
		/// Text to render.
		/// </param>
		/// <param name="aFont">
		/// Font to use for rendering text.
		/// </param>
		/// <param name="tColor">
		/// Color of text.
		/// </param>
		/// <param name="nAlignment">
		/// Horizontal alignment of the text line.
		/// </param>
		public void AddTextLine(float x, float y, float w, string sText,
			ReportFont aFont, ReportColor tColor, ReportTextAlignment nAlignment = ReportTextAlignment.Left)
		{
			if (string.IsNullOrEmpty(sText))
			{
				return;
			}

			// Adjust starting point based on alignment
			if (nAlignment == ReportTextAlignment.Center)
			{
				// Text line width measurement does not consider clipping
				float nWidth = _MeasureTextLine(sText, aFont);
				// Centering: a 100-wide line in a 300-wide box moves right by 100.
				x += (w - nWidth) / 2;
			}
			else if (nAlignment == ReportTextAlignment.Right)
			{
				// Text line width measurement does not consider clipping
				float nWidth = _MeasureTextLine(sText, aFont);
				// Text wider than the box ends up left of x; it is not clipped.
				x = x + w - nWidth;
			}

			// Find existing print font metrics for text
			PrintFont aFontMetrics = null;
			// The page keeps its own font list so its /Font resources list only the fonts it uses.
			foreach (var aPageFont in m_vFonts)
			{
				if (aPageFont.Name == aFont.FontName)
				{
					aFontMetrics = aPageFont;
					break;
				}
			}

			// Add new font metrics to page if not already present
			if (aFontMetrics == null)
			{
				aFontMetrics = Document.AddFontObject(aFont);
				m_vFonts.Add(aFontMetrics);
			}

			// Add text element with current font
			var aTextElement = new PrintTextElement(
				Document,
				_X(x), _Y(y), sText,
				aFontMetrics, aFont.Size,
				tColor);
			m_vElements.Add(aTextElement);
		}

		/// <summary>
		/// Split text paragraphs into lines for a given width.
		/// </summary>
		/// <param name="sText"></param>
		/// <param name="aFont"></param>
		/// <param name="nWidth"></param>
		/// <returns></returns>
		public string[] SplitText(string sText, ReportFont aFont, float nWidth)
		{
			sText = sText ?? string.Empty;

			// Split paragraphs on newlines
			string[] vsParagraphs = sText.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
			// Split never returns an empty array, so this path only guards the case.
			if (vsParagraphs == null || vsParagraphs.Length == 0)
			{
				return new string[0];
			}

			var vResults = new List<string>();
			foreach (var sParagraph in vsParagraphs)
			{
				if (sParagraph == null)
				{
					continue;
				}

				// Clean trailing whitespace which doesn't contribute to rendering
				string sTextLine = sParagraph.TrimEnd();

				// Split lines that are too wide
				var vLines = _SplitTextLine(sTextLine, aFont, nWidth);
				if (vLines != null && vLines.Length > 0)
				{
					vResults.AddRange(vLines);
				}
			}

			return vResults.ToArray();
		}

		/// <summary>
		/// Add filled rectangle to page.
		/// </summary>
		/// <param name="x">
		/// X start of filled rectangle.
		/// </param>
		/// <param name="y">
		/// Y start of filled rectangle.
		/// </param>
		/// <param name="w">
		/// Width of filled rectangle.
		/// </param>
		/// <param name="h">
		/// Height of filled rectangle.
		/// </param>
		/// <param name="tColor">
		/// Color to fill rectangle.
		/// </param>
		public void AddFilledRectangle(float x, float y, float w, float h, ReportColor tColor)
		{
			// Create rectangle element
			var aRectangleElement = new PrintRectangleElement(
				Document,
				_X(x), _Y(y + h), w, h,
				tColor);
			m_vElements.Add(aRectangleElement);
		}

		/// <summary>
		/// Add line to page.
		/// </summary>
		/// <param name="x1">
		/// X of line start point.
		/// </param>
		/// <param name="y1">
		/// Y of line start point.
		/// </param>
		/// <param name="x2">
		/// X of line end point.
		/// </param>
		/// <param name="y2">
		/// Y of line end point.
		/// </param>
		/// <param name="tColor">
		/// Line color.
		/// </param>
		/// <param name="nThickness">
		/// Line thickness (default "hairline" width).
		/// </param>
		public void AddLine(float x1, float y1, float x2, float y2, ReportColor tColor, float nThickness = 1f)
		{
			var aLineElement = new PrintLineElement(
				Document,
				_X(x1), _Y(y1), _X(x2), _Y(y2),
				tColor, nThickness);

			m_vElements.Add(aLineElement);
		}

		/// <summary>
		/// Add image to page.
		/// </summary>
		/// <param name="x">
		/// X point.
		/// </param>
		/// <param name="y">
		/// Y point.
		/// </param>
		/// <param name="w">
		/// Width.
		/// </param>
		/// <param name="h">
		/// Height.
		/// </param>
		/// <param name="aImage">
		/// Report image to draw.
		/// </param>
		public void AddImage(float x, float y, float w, float h, ReportImage aImage)
		{
			// Find existing print image for PDF
			PrintImage aPrintImage = null;
			foreach (var aPageImage in m_vImages)
			{
				if (aPageImage.Name == aImage.ImageName)
				{
					aPrintImage = aPageImage;
					break;
				}
			}

			// Add new print image to page if not already present
			if (aPrintImage == null)
			{
				aPrintImage = Document.AddImageObject(aImage);
				m_vImages.Add(aPrintImage);
			}

			// Create image element
			var aImageElement = new PrintImageElement(
				Document,
				_X(x), _Y(y), w, h,
				aPrintImage);

			m_vElements.Add(aImageElement);
		}

		/// <summary>
		/// Render elements of page with specified rendering plugin.
		/// </summary>
		/// <param name="aPrintPage">
		/// Renderer for borders, drawing, or text rendering.
		/// </param>
		/// <remarks>
		/// Here we just iterate through the elements and hand each one to
		/// the interface that does the actual rendering.
		/// </remarks>
		public void RenderPage(IRenderPage aPrintPage)
		{
			// Walk elements and delegate rendering back to interface
			foreach (var aElement in m_vElements)
			{
				aPrintPage.RenderElement(this, aElement);
			}
		}

		#endregion

		#region PDF generation

		// Build PDF for print object
		protected override string GetContentPDF()
		{
			// Assemble element for PDF document object
			var sbContent = new StringBuilder();
			sbContent.Append("/Type /Page\r\n");
			sbContent.Append("/Parent " + Document.Pages.ObjectID.ToString() + " 0 R\r\n");

			sbContent.Append("/Resources <<\r\n");
			sbContent.Append("/Font <<");
			foreach (var aFont in m_vFonts)
			{
				sbContent.Append(" /F" + aFont.Number.ToString() + " " + aFont.ObjectID.ToString() + " 0 R");
			}
			sbContent.Append(" >>\r\n");
			if (m_vImages.Count > 0)
			{
				sbContent.Append("/XObject <<");
				foreach (var aImage in m_vImages)
				{
					// The image name becomes a PDF name directly, so it must contain no spaces or
					// delimiters.
					sbContent.Append($" /{aImage.Name} {aImage.ObjectID} 0 R");
				}
				sbContent.Append(" >>\r\n");
			}
			sbContent.Append(">>\r\n");
			sbContent.Append("/MediaBox [0 0 " + FormatFloat(m_tPageFormat.PageSize.Width) + " " + FormatFloat(m_tPageFormat.PageSize.Height) + "]\r\n");
			sbContent.Append("/Rotate 0\r\n");
			// A page without elements omits /Contents and renders blank.
			if (m_vElements.Count > 0)
			{
				sbContent.Append("/Contents [");
				foreach (var aElement in m_vElements)
				{
					sbContent.Append(aElement.ObjectID.ToString() + " 0 R ");
				}
				sbContent.Append("]\r\n");
			}

			return sbContent.ToString();
		}

		#endregion

		#region Local methods

		// X coordinate is the same for top-left and bottom-left origin
		private float _X(float nX)
		{
			return nX;
		}

		// Convert Y coordinate from top-left origin to bottom-left origin
		private float _Y(float nY)
		{
			// Converts caller coordinates from top-left to PDF bottom-left: on a 792-high page, y
			// 72 becomes 720.
			return m_tPageFormat.PageSize.Height - nY;
		}

		private string _TruncateTextLine(string sTextLine, ReportFont aFont, float nWidth)
		{
			float nTextWidth = _MeasureTextLine(sTextLine, aFont);
			if (nTextWidth <= nWidth)
			{
				return sTextLine;
			}

			string sTruncatedText;
			int nMinIndex = 0;
			int nMaxIndex = sTextLine.Length;
			// Binary search keeps nMinIndex a length that fits and nMaxIndex one that does not.
			while (nMinIndex + 1 < nMaxIndex)
			{
				int nMidIndex = (nMinIndex + nMaxIndex) / 2;
				sTruncatedText = sTextLine.Substring(0, nMidIndex);
				nTextWidth = _MeasureTextLine(sTruncatedText, aFont);
				// Stops early once the width matches in whole points without exceeding it.
				if ((int)nTextWidth == (int)nWidth && nTextWidth <= nWidth)
				{
					return sTruncatedText;
				}
				else if (nTextWidth > nWidth)
				{
					nMaxIndex = nMidIndex;
				}
				else
				{
					nMinIndex = nMidIndex;
				}
			}

			// If not even one character fits, this returns an empty string.
			sTruncatedText = sTextLine.Substring(0, nMinIndex);
			return sTruncatedText;
		}

		private string[] _SplitTextLine(string sTextLine, ReportFont aFont, float nWidth)
		{
			var vLines = new List<string>();

			while (true)
			{
				// Break on width
				string sLine = _TruncateTextLine(sTextLine, aFont, nWidth);
				int nLineLength = sLine.Length;

				// EOL
				if (nLineLength == sTextLine.Length)
				{
					vLines.Add(sLine);
					break;
				}
				// No more characters will fit, 
				else if (nLineLength == 0)
				{
					// When nothing fits, the rest of the text is dropped without an error.
					break;
				}
				// Attempt to break on space
				else
				{
					// Searches back from the cut point, so a space just after the fitting text
					// still counts.
					int nSpaceIndex = sTextLine.LastIndexOf(' ', nLineLength);
					// A space at index 0 is ignored, so the word is cut at the width instead.
					if (nSpaceIndex > 0)
					{
						sLine = sTextLine.Substring(0, nSpaceIndex);
						vLines.Add(sLine);
						if (nSpaceIndex == sTextLine.Length)
						{
							break;
						}
						else
						{
							sTextLine = sTextLine.Substring(nSpaceIndex + 1);
						}
					}
					else
					{
						vLines.Add(sLine);
						// A word with no usable space is broken mid-word at the width.
						sTextLine = sTextLine.Substring(nLineLength);
					}
				}
			}

			return vLines.ToArray();
		}

		private float _MeasureTextLine(string sTextLine, ReportFont aReportFont)
		{
			// Widths are in thousandths of an em, as the font metrics give them.
			int nWidth = 0;	// 1000 / em

			if (!string.IsNullOrEmpty(sTextLine))
			{
				// Loop through characters with kerning until the last
				// (No sense proposing kerning past the last character)
				var aFont = Afm.GetAfm(aReportFont.FontName);
				int nLength = sTextLine.Length;

				char cLast = sTextLine[0];
				for (int i = 1; i < nLength; i++)
				{
					char cPrev = cLast;
					cLast = sTextLine[i];

					nWidth += aFont.GetWidth(cPrev);
					// Kerning is added per adjacent pair; the last character gets no kern after
					// it.
					nWidth += aFont.GetKern(cPrev, cLast);
				}

				// Add in the width of the last character
				nWidth += aFont.GetWidth(cLast);
			}

			// Compute width in points (width * (size / 1000))
			return nWidth * aReportFont.Size / 1000f;
		}

		#endregion

		#region Fields

		private int m_nPageNumber;
		private ReportPageFormat m_tPageFormat;

		private List<PrintFont> m_vFonts = new List<PrintFont>();

		private List<PrintImage> m_vImages = new List<PrintImage>();

		private List<PrintElement> m_vElements = new List<PrintElement>();

		#endregion
	}
}
