using System;
using System.Drawing;

namespace Galvira.Printing
{
	/// <summary>
	/// Provides a mechanism for creating a document out of a report.
	/// </summary>
	internal sealed class ReportCreator
	{
		#region Construction and Destruction

		internal ReportCreator(ReportDocument aDocument)
		{
			m_aDocument = aDocument;
		}

		#endregion

		#region Operations

		/// <summary>
		/// Fills in as much content from the report onto the page.
		/// </summary>
		/// <param name="aPage">The page.</param>
		/// <returns>True if there's more to do.</returns>
		internal bool FillPageContent(PrintPage aPage)
		{
			// The bounds shrink as snippets are placed; comparing them with the page's margin
			// bounds tells whether anything is on this page yet.
			RectangleF tBounds = aPage.MarginBounds;
			bool fWorkToDo = false;
			// A snippet that does not finish keeps its printer in m_aCurrentSnippetPrinter, so the
			// next page resumes it rather than starting over.
			while (m_nCurrentSnippet < m_aDocument.Count)
			{
				if (m_aCurrentSnippetPrinter == null)
				{
					ReportSnippet aSnippet = m_aDocument[m_nCurrentSnippet];
					m_aCurrentSnippetPrinter = aSnippet.CreatePrinter();
				}

				// If the snippet specifies a top margin, then reduce the height
				// of the printing area accordingly.  However, if the remaining
				// printing bounds _is_ the full page, we don't need to take it
				// into account.

				if ((!m_aCurrentSnippetPrinter.HasMore) && (tBounds != aPage.MarginBounds))
				{
					// Only applied when a snippet starts (HasMore is false) and something is
					// already on the page, so a snippet continued onto a new page, or one that
					// opens a page, gets no top margin.
					tBounds.Height -= m_aCurrentSnippetPrinter.Snippet.TopMargin;
					tBounds.Y += m_aCurrentSnippetPrinter.Snippet.TopMargin;
					if (tBounds.Height <= 0f)
					{
						// The margin alone used up the page; the snippet is started on the next
						// page, where the margin is skipped.
						fWorkToDo = true;
						break;
					}
				}

				// Check how thick a border the printer wants to draw.  If any,
				// reduce the printing area

				float nBorderThickness = m_aCurrentSnippetPrinter.Snippet.BorderThickness;
				RectangleF tInnerBounds = tBounds;
				if (nBorderThickness > 0f)
				{
					// Half the thickness is taken from each side, since a line of width w drawn on
					// the edge reaches w/2 inwards. With a thickness of 1, a 400 wide area becomes
					// 399 wide inside.
					float nPadding = nBorderThickness / 2f;
					tInnerBounds.Inflate(-nPadding, -nPadding);
				}

				// Ask the printer to print as much as he can into the space.
				// We'll surround that with a rectangle, if he has a border he
				// wants us to draw.

				float nHeightUsed = m_aCurrentSnippetPrinter.Print(aPage, tInnerBounds);

				// Draw a surrounding rectangle, if desired.

				if ((nHeightUsed > 0f) && (nBorderThickness > 0f))
				{
					// The inset of half the thickness at top and bottom adds the whole thickness
					// to the height, so the bottom line lands below the content.
					nHeightUsed += nBorderThickness;
					float x1 = tBounds.X;
					float y1 = tBounds.Y;
					float x2 = tBounds.X + tBounds.Width;
					float y2 = tBounds.Y + nHeightUsed;

					aPage.AddLine(x1, y1, x2, y1, ReportColor.Black, nBorderThickness);
					aPage.AddLine(x1, y1, x1, y2, ReportColor.Black, nBorderThickness);
					aPage.AddLine(x2, y1, x2, y2, ReportColor.Black, nBorderThickness);
					aPage.AddLine(x1, y2, x2, y2, ReportColor.Black, nBorderThickness);
				}

				// Check if he has more to print.

				if (m_aCurrentSnippetPrinter.HasMore)
				{
					// If the printer was unable to print anything, and he's
					// printing into the virgin page, then there's no chance that
					// this'll ever fit, because it's too large to fit into an
					// empty page at all.  We do what we've always done: ignore
					// the fact that this doesn't fit.

					if ((nHeightUsed == 0f) && (tBounds == aPage.MarginBounds))
					{
						// Skipping a snippet that returns no height on an empty page keeps the
						// loop from adding blank pages forever.
						m_nCurrentSnippet++;
						m_aCurrentSnippetPrinter = null;
						continue;
					}

					// The page is full; returning true makes the caller add another page and call
					// again with the same printer.
					fWorkToDo = true;
					break;
				}

				// He's done printing, update the printing area to match what
				// he has printed and move on to the next snippet to print.

				tBounds.Height -= nHeightUsed;
				tBounds.Y += nHeightUsed;
				m_nCurrentSnippet++;
				m_aCurrentSnippetPrinter = null;
			}

			return fWorkToDo;
		}

		/// <summary>
		/// Called only once all pages exist, so the page count used by the &amp;P code is final.
		/// </summary>
		internal void AddMarginText(PrintPage aPage)
		{
			// Add the header text, if any..

			string sHeaderText = m_aDocument.HeaderText;
			RectangleF tMarginBounds = aPage.MarginBounds;

			if (!string.IsNullOrEmpty(sHeaderText))
			{
				float nHeaderHeight = m_aDocument.HeaderHeight;
				ReportFont aHeaderFont = m_aDocument.HeaderFont;
				float nLineHeight = aHeaderFont.LineHeight;

				RectangleF tBounds = new RectangleF
				(
					tMarginBounds.X,
					tMarginBounds.Y - nHeaderHeight,
					tMarginBounds.Width,
					nLineHeight
				);
				_PrintMargin(aPage, tBounds, sHeaderText, aHeaderFont);
			}

			// Add the footer text, if any.

			string sFooterText = m_aDocument.FooterText;
			if (!string.IsNullOrEmpty(sFooterText))
			{
				float nFooterHeight = m_aDocument.FooterHeight;
				ReportFont aFooterFont = m_aDocument.FooterFont;
				float nLineHeight = aFooterFont.LineHeight;

				RectangleF tBounds = new RectangleF
				(
					tMarginBounds.X,
					tMarginBounds.Bottom + nFooterHeight - nLineHeight,
					tMarginBounds.Width,
					nLineHeight
				);
				_PrintMargin(aPage, tBounds, sFooterText, aFooterFont);
			}

			// Add the footer image, if any..

			ReportImage aFooterImage = m_aDocument.FooterImage;
			if (aFooterImage != null)
			{
				float nFooterHeight = m_aDocument.FooterHeight;
				// The logo is as tall as one footer line and scaled in width to keep its aspect
				// ratio; a PixelHeight of zero would divide by zero.
				float nImageHeight = m_aDocument.FooterFont.LineHeight;
				float nImageWidth = aFooterImage.PixelWidth * nImageHeight / aFooterImage.PixelHeight;
				// Drawn at the left edge, so it shares its place with any left footer text.
				aPage.AddImage(tMarginBounds.X, tMarginBounds.Bottom + nFooterHeight - nImageHeight, nImageWidth, nImageHeight, aFooterImage);
			}
		}

		/// <summary>
		/// Prints the string with embedded &amp; codes onto the page.
		/// </summary>
		/// <param name="aPage">Print page.</param>
		/// <param name="tBounds">Position.</param>
		/// <param name="sText">Text with embedded &amp; codes.</param>
		/// <param name="aFont">Font.</param>
		private static void _PrintMargin(PrintPage aPage, RectangleF tBounds, string sText, ReportFont aFont)
		{
			// Tabs split the text into left, centre and right parts; anything after a second tab
			// is ignored.
			string[] asSubStrings = _ReplaceEscapes(aPage, sText).Split('\t');
			float x = tBounds.X;
			float y = tBounds.Y;
			float nWidth = tBounds.Width;

			if ((asSubStrings.Length >= 1) && (asSubStrings[0] != null) && (asSubStrings[0] != ""))
			{
				aPage.AddTextLine(x, y, nWidth, asSubStrings[0], aFont, ReportColor.Black, ReportTextAlignment.Left);
			}

			if ((asSubStrings.Length >= 2) && (asSubStrings[1] != null) && (asSubStrings[1] != ""))
			{
				aPage.AddTextLine(x, y, nWidth, asSubStrings[1], aFont, ReportColor.Black, ReportTextAlignment.Center);
			}

			if ((asSubStrings.Length >= 3) && (asSubStrings[2] != null) && (asSubStrings[2] != ""))
			{
				aPage.AddTextLine(x, y, nWidth, asSubStrings[2], aFont, ReportColor.Black, ReportTextAlignment.Right);
			}
		}

		/// <summary>
		/// Replaces all &amp; escape codes with the corresponding values for the current page.
		/// </summary>
		/// <param name="aPage">Page.</param>
		/// <param name="sText">Text with escape codes.</param>
		/// <returns>The text with all escape codes replaced.</returns>
		private static string _ReplaceEscapes(PrintPage aPage, string sText)
		{
			var aSB = new System.Text.StringBuilder(sText.Length + 40);
			bool fEscape = false;
			DateTime tNow = DateTime.Now;
			for (int i = 0; i < sText.Length; i++)
			{
				char c = sText[i];
				if (fEscape)
				{
					switch (c)
					{
						case 'D':
						case 'T':
						case 'd':
						case 't':
							// The letter is passed as a standard .NET date format: d and D are
							// short and long date, t and T short and long time, in the current
							// culture.
							aSB.Append(tNow.ToString(c.ToString()));
							break;

						case 'p':
							aSB.Append(aPage.PageNumber.ToString());
							break;

						case 'P':
							aSB.Append(aPage.Document.PageCount.ToString());
							break;

						case '&':
							aSB.Append('&');
							break;

						default:
							// An unknown code is kept as written; a trailing lone & is dropped,
							// because the loop ends while still waiting for the code letter.
							aSB.Append('&'); aSB.Append(c);
							break;
					}
					fEscape = false;
				}
				else if (c == '&')
				{
					fEscape = true;
				}
				else
				{
					aSB.Append(c);
				}
			}

			return aSB.ToString();
		}

		#endregion

		#region Member variables

		private ReportDocument m_aDocument;
		private ReportSnippetPrinter m_aCurrentSnippetPrinter;
		private int m_nCurrentSnippet;

		#endregion
	}
}
