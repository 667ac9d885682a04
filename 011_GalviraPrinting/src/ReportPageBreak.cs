using System.Drawing;

namespace Galvira.Printing
{
	/// <summary>
	/// Summary description for ReportPageBreak.
	/// </summary>
	public class ReportPageBreak : ReportSnippet
	{
		internal override ReportSnippetPrinter CreatePrinter()
		{
			return new ReportPageBreakPrinter(this);
		}

		#region Nested type: ReportPageBreakPrinter

		private class ReportPageBreakPrinter : ReportSnippetPrinter
		{
			private bool m_fDidBreak;

			public ReportPageBreakPrinter(ReportPageBreak aPageBreak)
				: base(aPageBreak)
			{
			}

			#region Implementation of Galvira.Printing.ReportSnippetPrinter

			/// <summary>
			/// This printer keeps its own state, so each new printer breaks the page once.
			/// </summary>
			public override float Print(PrintPage Page, RectangleF tBounds)
			{
				// Page breaks are easy: The first time we are called, we use
				// up all the space that is left and say that we want to print
				// again.  The next time, on the new page, we print nothing
				// and say we are done.

				if (m_fDidBreak)
				{
					this.SetHasMore(false);
					return 0f;
				}
				m_fDidBreak = true;
				this.SetHasMore(true);
				// Taking all the remaining height with HasMore true pushes the caller to a new
				// page; there, with the page empty, the return of zero and HasMore false completes
				// the break.
				return tBounds.Height;
			}
			#endregion
		}
		#endregion
	}
}
