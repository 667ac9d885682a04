using System;
using System.Drawing;

namespace Galvira.Printing
{
	/// <summary>
	/// Summary description for ReportDictionary.
	/// </summary>
	public class ReportDictionary : ReportSnippet
	{
		public ReportDictionary()
		{
			m_vItems = new ReportDictionaryItems();
			m_nTermWidth = DEFAULT_TERMWIDTH;
			m_nPadWidth = DEFAULT_PADWIDTH;
		}

		public int Count
		{
			// Term lists print as two columns, the term on the left and the description indented
			// by TermWidth plus PadWidth.
			get	{ return m_vItems.Count; }
		}

		public ReportDictionaryItem this[int nIndex]
		{
			get	{ return m_vItems[nIndex]; }
		}

		public ReportFont Font
		{
			get	{ return m_aFont ?? DefaultFont; }
			set	{ m_aFont = value; }
		}

		public float TermWidth
		{
			get	{ return m_nTermWidth; }
			set	{ m_nTermWidth = value; }
		}

		public float PadWidth
		{
			get	{ return m_nPadWidth; }
			set	{ m_nPadWidth = value; }
		}

		public void AddItem(string sTerm, string sDescription)
		{
			ReportDictionaryItem aItem = new ReportDictionaryItem();
			aItem.Term = sTerm;
			aItem.Description = sDescription;
			this.m_vItems.Add(aItem);
		}

		internal override Galvira.Printing.ReportSnippetPrinter CreatePrinter()
		{
			return new ReportDictionaryPrinter(this);
		}

		#region Nested type: ReportDictionaryPrinter

		private sealed class ReportDictionaryPrinter : ReportSnippetPrinter
		{
			private ReportDictionary m_aDictionary;
			private int m_nCurrentItem;

			internal ReportDictionaryPrinter(ReportDictionary aDictionary)
				: base(aDictionary)
			{
				this.m_aDictionary = aDictionary;
				this.m_nCurrentItem = 0;
			}

			#region Implementation of Galvira.Printing.ReportSnippetPrinter

			public override float Print(PrintPage aPage, RectangleF tBounds)
			{
				// Remember these, because the supplied struct will be reduced
				// in the loop while we're printing.

				float nTotalHeight = tBounds.Height;

				// Then go through each item in the dictionary and print it.
				// If an item doesn't fit, stop here and continue with it on
				// the next page.

				SetHasMore(false);
				while (m_nCurrentItem < m_aDictionary.Count)
				{
					ReportDictionaryItem aItem = m_aDictionary[m_nCurrentItem];
					// Items are never split; one that does not fit is moved to the next page as a
					// whole.
					float nHeightNeeded = _PrintItem(aItem, aPage, tBounds);

					if (nHeightNeeded == 0f)
					{
						SetHasMore(true);
						break;
					}

					tBounds.Height -= nHeightNeeded;
					tBounds.Y += nHeightNeeded;
					m_nCurrentItem++;
				}
				// The height used is the original height less what is left.
				return nTotalHeight - tBounds.Height;
			}

			#endregion

			#region Operations

			/// <summary>
			/// Prints the item and returns the size used on the page.
			/// </summary>
			/// <param name="aItem">Item.</param>
			/// <param name="aPage">PrintPage.</param>
			/// <param name="tBounds">Bounds.</param>
			private float _PrintItem(ReportDictionaryItem aItem, PrintPage aPage, RectangleF tBounds)
			{
				string sTerm = aItem.Term;
				string sDescription = aItem.Description;

				// Work out terms

				float nDescriptionIndent = this.m_aDictionary.TermWidth + this.m_aDictionary.PadWidth;
				float nDescriptionLeft = tBounds.X + nDescriptionIndent;
				// A term width plus pad wider than the bounds makes this width negative.
				float nDescriptionWidth = tBounds.Width - nDescriptionIndent;

				// Measure text blocks

				ReportFont aFont = this.m_aDictionary.Font;
				float nTermHeight = aPage.MeasureTextBlockHeight(sTerm, aFont, this.m_aDictionary.TermWidth);
				if (nTermHeight > tBounds.Height)
				{
					// Zero means the item does not fit; it is also what Print uses to stop the
					// page.
					return 0f; 
				}

				float nDescriptionHeight = aPage.MeasureTextBlockHeight(sDescription, aFont, nDescriptionWidth);
				if (nDescriptionHeight > tBounds.Height)
				{
					return 0f; 
				}

				// Print out terms

				aPage.AddTextBlock(tBounds.X, tBounds.Y, this.m_aDictionary.TermWidth, sTerm, aFont, ReportColor.Black, ReportTextAlignment.Left);

				// Print out the description

				aPage.AddTextBlock(nDescriptionLeft, tBounds.Y, nDescriptionWidth, sDescription, aFont, ReportColor.Black, ReportTextAlignment.Left);

				// Adds 2 points of space between items. With a term of 20 and a description of 30
				// in height, 32 is used.
				return Math.Max(nTermHeight, nDescriptionHeight) + 2f;
			}

			#endregion
		}

		#endregion

		#region Member variables

		private ReportDictionaryItems m_vItems;
		private ReportFont m_aFont;
		private float m_nTermWidth;
		private float m_nPadWidth;
		private const int DEFAULT_TERMWIDTH = 250;
		private const int DEFAULT_PADWIDTH = 20;

		#endregion
	}
}
