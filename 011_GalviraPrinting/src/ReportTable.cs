using System;
using System.Drawing;

namespace Galvira.Printing
{
	/// <summary>
	/// Summary description for ReportTable.
	/// </summary>
	public class ReportTable : ReportSnippet
	{
		public ReportTable()
		{
			m_vColumns = new ReportTableColumns();
			m_vRows = new ReportTableRows();
			m_nCellPadding = DEFAULT_CELLPADDING;
			m_fAutoScaleFont = true;

			// Tables are framed by default; set this to 0 to drop the frame and the line under the
			// header.
			this.BorderThickness = 1f;
		}

		public float CellPadding
		{
			get	{ return m_nCellPadding; }
			set	{ m_nCellPadding = value; }
		}

		public ReportFont HeaderFont
		{
			get	{ return m_aHeaderFont ?? DefaultFont; }
			set	{ m_aHeaderFont = value; }
		}

		public ReportFont DataFont
		{
			get	{ return m_aDataFont ?? DefaultFont; }
			set	{ m_aDataFont = value; }
		}

		public bool AutoScaleFont
		{
			get { return m_fAutoScaleFont; }
			set { m_fAutoScaleFont = value; }
		}

		public ReportTableColumns Columns
		{
			get	{ return m_vColumns; }
		}

		public ReportTableRows Rows
		{
			get	{ return m_vRows; }
		}

		internal override ReportSnippetPrinter CreatePrinter()
		{
			return new ReportTablePrinter(this);
		}

		#region Nested type: ReportTablePrinter

		private sealed class ReportTablePrinter : ReportSnippetPrinter
		{
			private ReportTable m_aTable;
			private int m_nCurrentRow;

			internal ReportTablePrinter(ReportTable aTable)
				: base(aTable)
			{
				this.m_aTable = aTable;
				this.m_nCurrentRow = 0;
			}

			#region Implementation of Galvira.Printing.ReportSnippetPrinter

			/// <summary>
			/// The header row is printed again at the top of each page the table continues on.
			/// </summary>
			public override float Print(PrintPage aPage, RectangleF tBounds)
			{
				// Fetch local copies of useful stuff

				ReportTableColumns vColumns = this.m_aTable.Columns;

				float nHeight = tBounds.Height;

				// Compute the total width of the entire table (in characters).
				// Divide that into the printed length to fit that width.

				float nTotalWidth = vColumns.TotalWidth;
				if (nTotalWidth == 0)
				{
					SetHasMore(false);
					return 0f;
				}

				// Column widths are relative units scaled to the available width. Columns 10 and
				// 30 across 400 points give a scale of 10, so 100 and 300.
				float nScale = tBounds.Width / nTotalWidth;

				// Set the print width in points into the table.

				float nSumInPoints = 0f;
				float nSumPositionInPoints = 0f;
				foreach (ReportTableColumn aCol in vColumns)
				{
					float nWidthInPoints = aCol.Width;
					nSumInPoints = nSumInPoints + nWidthInPoints;

					// Widths come from the rounded running sums, not each column on its own, so
					// rounding never builds up and the columns end at the right edge.
					float nSumPositionInPointsNew = nSumInPoints * nScale;
					aCol.PrintWidth = nSumPositionInPointsNew - nSumPositionInPoints;
					nSumPositionInPoints = nSumPositionInPointsNew;
				}

				// Work out the fonts

				ReportFont aHeaderFont = this.m_aTable.HeaderFont;
				ReportFont aDataFont = this.m_aTable.DataFont;
				// Fonts only shrink, at the same scale as the widths, and never below 6 points; on
				// a wide page they stay as set.
				if (this.m_aTable.AutoScaleFont && nScale < 1f)
				{
					float nHeaderSize = aHeaderFont.Size;
					float nDataSize = aDataFont.Size;

					nHeaderSize = Math.Max(6f, nHeaderSize * nScale);
					nDataSize = Math.Max(6f, nDataSize * nScale);

					if (nHeaderSize != aHeaderFont.Size)
					{
						aHeaderFont = new ReportFont(aHeaderFont.Family, nHeaderSize, aHeaderFont.Style);
					}

					if (nDataSize != aDataFont.Size)
					{
						aDataFont = new ReportFont(aDataFont.Family, nDataSize, aDataFont.Style);
					}
				}

				// Create header row based on headers

				ReportTableRow aRow = new ReportTableRow(this.m_aTable);
				bool fContentDidNotFit = false;
				foreach (ReportTableColumn aCol in vColumns)
				{
					// The header row takes AddCell's default colour, so it draws in black.
					aRow.AddCell(aCol.HeaderText);
				}

				// Print header

				float nHeightHeader = _PrintRow(aPage, tBounds, aRow, vColumns, aHeaderFont, ref fContentDidNotFit);

				// Header didn't fit?  Try again on the next page.

				if (fContentDidNotFit)
				{
					// Returns 0 so that on an empty page the creator drops the table, not loop
					// forever.
					SetHasMore(true);
					return 0f;
				}

				tBounds.Height -= nHeightHeader;
				tBounds.Y += nHeightHeader;

				float nTableBorderThickness = this.m_aTable.BorderThickness;
				// The line is moved down by half its thickness, so it lies wholly below the
				// header.
				aPage.AddLine(tBounds.Left, tBounds.Y + nTableBorderThickness / 2f, tBounds.Right, tBounds.Y + nTableBorderThickness / 2f, ReportColor.Black, this.m_aTable.BorderThickness);
				tBounds.Height -= nTableBorderThickness;
				tBounds.Y += nTableBorderThickness;

				// Set only after the header fits; the earlier return leaves HasMore true.
				SetHasMore(false);

				// Print table

				int nFirstRowOnPage = this.m_nCurrentRow;
				while (this.m_nCurrentRow < this.m_aTable.Rows.Count)
				{
					ReportTableRow aTableRow = this.m_aTable.Rows[this.m_nCurrentRow];
					float nHeightRow = _PrintRow(aPage, tBounds, aTableRow, vColumns, aDataFont, ref fContentDidNotFit);

					// Didn't fit!  Continue with this row on the next page.

					if (fContentDidNotFit)
					{
						this.SetHasMore(true);
						// No row fitted on this page: return 0 so that on an empty page the
						// creator drops the table, not loop forever.
						if (this.m_nCurrentRow == nFirstRowOnPage)
						{
							return 0f;
						}
						break;
					}

					// Otherwise update the bounds size and check the next row

					tBounds.Height -= nHeightRow;
					tBounds.Y += nHeightRow;
					m_nCurrentRow++;
				}

				return nHeight - tBounds.Height;
			}

			#endregion

			#region Operations

			/// <summary>
			/// Print a table row onto the page, if it fits.
			/// </summary>
			/// <param name="aPage">Page.</param>
			/// <param name="tBounds">Bounds.</param>
			/// <param name="aRow">Table Row.</param>
			/// <param name="vColumns">Table columns.</param>
			/// <param name="aFont">Font.</param>
			/// <param name="fContentDidNotFit">Tell him.</param>
			/// <returns>The distance consumed; or 0.0f if we could not print at all.</returns>
			private float _PrintRow(PrintPage aPage, RectangleF tBounds, ReportTableRow aRow, ReportTableColumns vColumns, ReportFont aFont, ref bool fContentDidNotFit)
			{
				// Layout the line to measure the height

				float nMaxHeight = 0f;
				float nPadding = this.m_aTable.CellPadding;

				fContentDidNotFit = false;

				// We must check if the height is too large

				for (int i = 0; i < vColumns.Count; i++)
				{
					ReportTableColumn aCol = vColumns[i];
					// Each row has to hold at least as many cells as there are columns, or
					// indexing fails here.
					float nHeight = aRow.Cells[i].MeasureHeight(aPage, aFont, _NetPrintWidth(aCol)) + 2 * nPadding;
					if (nHeight > nMaxHeight)
					{
						nMaxHeight = nHeight;
					}

					// A single cell that is too tall stops the whole row, so rows are never split
					// over pages.
					if (nHeight > tBounds.Height)
					{
						fContentDidNotFit = true;
						return 0f;
					}
				}

				ReportColor tBackColor = aRow.BackColor;
				if (!tBackColor.IsEmpty)
				{
					aPage.AddFilledRectangle(tBounds.X, tBounds.Y, tBounds.Width, nMaxHeight, tBackColor);
				}

				float nLeft = tBounds.X;
				for (int i = 0; i < vColumns.Count; i++)
				{
					ReportTableColumn aCol = vColumns[i];
					ReportTableCell aCell = aRow.Cells[i];
					aPage.AddTextBlock(nLeft + nPadding, tBounds.Y + nPadding, _NetPrintWidth(aCol), aCell.Text, aFont, aCell.Color, aCol.Alignment);
					nLeft = nLeft + aCol.PrintWidth;
				}

				return nMaxHeight;
			}

			private float _NetPrintWidth(ReportTableColumn aColumn)
			{
				// Each cell is kept at least 8 points wide for its text even when a narrow column
				// with padding would leave less, so text may overflow the column.
				return Math.Max(8f, aColumn.PrintWidth - 2 * this.m_aTable.CellPadding);
			}
							
			#endregion
		}
		#endregion

		#region Member variables

		private ReportTableColumns m_vColumns;
		private ReportTableRows m_vRows;
		private const int DEFAULT_CELLPADDING = 1;
		private float m_nCellPadding;
		private ReportFont m_aHeaderFont;
		private ReportFont m_aDataFont;
		private bool m_fAutoScaleFont;

		#endregion
	}
}
