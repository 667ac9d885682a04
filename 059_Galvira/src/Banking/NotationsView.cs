/*
 * Lays controls out left to right in a toolbar panel, and draws a grid column of category totals
 * rows with indentation and an optional category icon. The toolbar keeps a running x position that
 * each AddTool call moves on, so tools appear in the order they are added. The category cell turns
 * a CategoryTotalsItem into indented text for formatting. It then paints the label and icon
 * itself, offset by indent level, in place of the text the base cell would draw.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.Printing;
using Galvira.Windows.Forms;

namespace Galvira.Banking
{
	internal class ViewToolBar: Panel
	{
		private Control m_aToolBorder;
		private int m_nNextX;

		public static Size ButtonSize
		{
			get { return new Size(BUTTONWIDTH, BUTTONHEIGHT); }
		}

		public ViewToolBar()
		{
			AppTheme<Color> aTheme = MainForm.ShinyTheme;

			m_nNextX = HMARGIN;

			m_aToolBorder = new Control();
			m_aToolBorder.Enabled = false;
			m_aToolBorder.TabStop = false;
			m_aToolBorder.BackColor = aTheme.ShinyColorDivider;
			// The width here is whatever the panel has at construction; anchoring to Right
			// stretches this 1-pixel divider when the panel is resized.
			m_aToolBorder.Bounds = new Rectangle(0, 0, Width, 1);
			m_aToolBorder.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
			m_aToolBorder.Parent = this;
		}

		public void AddTool(Control aControl, int nPadding = HMARGIN)
		{
			// Centres the control vertically within HEIGHT; a 24-pixel-high button gets y = (56 -
			// 24) / 2 = 16.
			aControl.Location = new Point(m_nNextX, (HEIGHT - aControl.Height) /2);
			aControl.Anchor = AnchorStyles.Left | AnchorStyles.Top;
			aControl.Parent = this;
			// The position moves on after placement, so nPadding is the gap after this control,
			// not before it.
			m_nNextX += aControl.Width + nPadding;
		}

		public const int VMARGIN = 16;
		public const int HMARGIN = 16;
		public const int PADDING = 16;
		public const int BUTTONWIDTH = 80;
		public const int BUTTONHEIGHT = 24;

		/// <summary>
		/// 24 + 2 * 16 = 56 pixels.
		/// </summary>
		public const int HEIGHT = BUTTONHEIGHT + 2 * VMARGIN;
	}

	internal class ViewTotalsCategoryCell: DataGridViewTextBoxCell
	{
		private static StringFormat g_aStringFormat;

		static ViewTotalsCategoryCell()
		{
			// Cloned so setting LineAlignment does not change the shared GenericDefault instance.
			g_aStringFormat = (StringFormat)StringFormat.GenericDefault.Clone();
			g_aStringFormat.LineAlignment = StringAlignment.Center;
		}

		protected override object GetFormattedValue(object aValue, int nRowIndex, ref DataGridViewCellStyle aCellStyle, TypeConverter aValueTypeConverter, TypeConverter aFormattedValueTypeConverter, DataGridViewDataErrorContexts nContext)
		{
			CategoryTotalsItem aTotalsItem = aValue as CategoryTotalsItem;

			if (aTotalsItem != null)
			{
				// The formatted text uses 8 spaces per indent level, but Paint draws Label with
				// pixel padding instead.
				String sText = new String(' ', aTotalsItem.IndentCount * 8) + aTotalsItem.Label;
				return sText;
			}

			return base.GetFormattedValue(aValue, nRowIndex, ref aCellStyle, aValueTypeConverter, aFormattedValueTypeConverter, nContext);
		}

		protected override void Paint(Graphics g, Rectangle tClipBounds, Rectangle tCellBounds, int nRowIndex, DataGridViewElementStates nCellState, object aValue, object aFormattedValue, string sErrorText, DataGridViewCellStyle aCellStyle, DataGridViewAdvancedBorderStyle aAdvancedBorderStyle, DataGridViewPaintParts nPaintParts)
		{
			// Passing null values lets the base draw background and borders without its own text.
			base.Paint(g, tClipBounds, tCellBounds, nRowIndex, nCellState, null, null, sErrorText, aCellStyle, aAdvancedBorderStyle, nPaintParts);

			CategoryTotalsItem aTotalsItem = aValue as CategoryTotalsItem;

			if (aTotalsItem != null)
			{
				// For example, IndentCount 2 gives 8 + 24 * 2 = 56 pixels of left padding.
				int nPadding = 8 + 24 * aTotalsItem.IndentCount;

				if (aTotalsItem.ItemType == CategoryTotalsItemType.Item1 || aTotalsItem.ItemType== CategoryTotalsItemType.Item2)
				{
					Image aCategoryIcon = null;
					Category aCategory = aTotalsItem.Category;
					if (aCategory != null)
						aCategoryIcon = CategoryIconResource.GetCategoryImage(aCategory.EffectiveIconName, MainForm.ShinyTheme.ShinyColorTextSecondary);

					if (aCategoryIcon != null)
						g.DrawImage(aCategoryIcon, tCellBounds.X + nPadding, tCellBounds.Y + (tCellBounds.Height - aCategoryIcon.Height) / 2);

					// The text shifts 24 more pixels for these item types even when no icon was
					// found, keeping labels aligned.
					nPadding += 24;
				}

				RectangleF tPaintBounds = new RectangleF(tCellBounds.X + nPadding, tCellBounds.Y, tCellBounds.Width - nPadding, tCellBounds.Height);

				String sCellText = aTotalsItem.Label;

				Color aTextColor = aCellStyle.ForeColor;
				Brush aTextBrush = new SolidBrush(aTextColor);
				g.DrawString(sCellText, aCellStyle.Font, aTextBrush, tPaintBounds, g_aStringFormat);
				aTextBrush.Dispose();
			}
		}
	}

	internal class ViewTotalsCategoryColumn: DataGridViewColumn
	{
		/// <summary>
		/// The template cell makes each new row in this column use ViewTotalsCategoryCell.
		/// </summary>
		public ViewTotalsCategoryColumn() : base(new ViewTotalsCategoryCell())
		{
		}
	}
}
