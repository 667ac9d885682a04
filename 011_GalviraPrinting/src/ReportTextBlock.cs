/*
 * Prints an indented block of text that can span several pages, with one slice per Print call. The
 * printer splits the text into lines once, then keeps a cursor into them, so each later call
 * continues where the previous page stopped. SetHasMore tells the caller whether another call is
 * needed.
 */
using System;
using System.Drawing;

namespace Galvira.Printing;

public class ReportTextBlock : ReportSnippet
{
	private string m_sText;
	private float m_nIndent;
	private ReportFont m_aFont;

	public string Text
	{
		get	{ return m_sText; }
		set { m_sText = value; }
	}

	public float Indent
	{
		get	{ return m_nIndent; }
		set { m_nIndent = value; }
	}

	public ReportFont Font
	{
		get	{ return m_aFont ?? DefaultFont; }
		set { m_aFont = value; }
	}

	internal override ReportSnippetPrinter CreatePrinter()
	{
		return new ReportTextBlockPrinter(this);
	}

	private sealed class ReportTextBlockPrinter : ReportSnippetPrinter
	{
		private ReportTextBlock m_aTextBlock;
		private string[] m_vsTextLines;
		private int m_nNextTextLine;

		internal ReportTextBlockPrinter(ReportTextBlock aTextBlock)
			: base(aTextBlock)
		{
			m_aTextBlock = aTextBlock;
		}

		public override float Print(PrintPage aPage, RectangleF tBounds)
		{
			string sText = m_aTextBlock.Text;
			ReportFont aFont = m_aTextBlock.Font;
			float nIndent = m_aTextBlock.Indent;
			if (string.IsNullOrEmpty(sText))
			{
				return 0.0f;
			}

			RectangleF tTextBounds = new RectangleF(
				tBounds.X + nIndent, tBounds.Y, tBounds.Width - nIndent, tBounds.Height);
			if (tTextBounds.Width <= 0.0f)
			{
				SetHasMore(false);
				return 0.0f;
			}

			// Splitting happens once with the first usable width, and later pages reuse those
			// lines even if their width differs.
			if (m_vsTextLines == null)
			{
				m_vsTextLines = aPage.SplitText(sText, aFont, tTextBounds.Width);
				m_nNextTextLine = 0;
			}
			int nTextLineCount = m_vsTextLines.Length - m_nNextTextLine;
			if (nTextLineCount <= 0)
			{
				SetHasMore(false);
				return 0.0f;
			}

			// Only whole lines count; for example, a height of 50 with a line height of 12 gives
			// 4.
			int nLineCount = (int)Math.Floor(tTextBounds.Height / aFont.LineHeight);
			if (nLineCount == 0)
			{
				// Not even one line fits, so HasMore stays true and no line is lost.
				SetHasMore(true);
				return 0.0f;
			}
			int nPrintLineCount = Math.Min(nLineCount, nTextLineCount);
			float nHeight = aPage.AddTextBlock(tTextBounds.X, tTextBounds.Y, tTextBounds.Width,
				m_vsTextLines, m_nNextTextLine, nPrintLineCount, aFont, ReportColor.Black,
				ReportTextAlignment.Left);

			m_nNextTextLine += nPrintLineCount;
			SetHasMore(m_nNextTextLine < m_vsTextLines.Length);

			return nHeight;
		}
	}
}
