using System.Drawing;

namespace Galvira.Printing
{
	/// <summary>
	/// Base class from which a report snippet printer must be derived that prints
	/// a given report snippet.
	/// </summary>
	internal abstract class ReportSnippetPrinter
	{
		public ReportSnippetPrinter(ReportSnippet aSnippet)
		{
			m_aSnippet = aSnippet;
			m_fHasMore = false;
		}

		public ReportSnippet Snippet
		{
			get { return m_aSnippet; }
		}

		/// <summary>
		/// Printers set this on every call to Print; the creator reads it to decide whether the
		/// snippet goes on to the next page.
		/// </summary>
		public bool HasMore
		{
			get { return m_fHasMore; }
		}

		protected void SetHasMore(bool fHasMore)
		{
			m_fHasMore = fHasMore;
		}

		/// <summary>
		/// Returns the height used from the top of the bounds; a return of 0 with HasMore true
		/// means nothing fit.
		/// </summary>
		public abstract float Print(PrintPage aPage, RectangleF tBounds);

		private ReportSnippet m_aSnippet;
		private bool m_fHasMore;
	}
}
