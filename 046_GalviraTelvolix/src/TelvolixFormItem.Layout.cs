// TelvolixFormItem.Layout.cs: layout and painting of a TelvolixFormItem, written from what TelvolixForm
// uses (Layout, Paint, ItemRect, ValueRect) and the form's fonts, colours, style and indent.
using System;
using System.Drawing;


namespace Galvira.Telvolix
{
	public partial class TelvolixFormItem
	{
		/// <summary>
		/// Places label and value from (x, y) at width w and returns the item's height. A
		/// sub-header is one label line with no value area. TwoColumns puts the label in the left
		/// half and the value in the right half of one row; OneColumn puts the value under the
		/// label, indented. A multiline value is MultilineHeight lines high.
		/// </summary>
		internal int Layout(int x, int y, int w)
		{
			int nLabelHeight;
			if (m_nItemType == TelvolixFormItemType.SubHeader)
			{
				nLabelHeight = m_aParentForm.SubHeaderFontHeight;
				m_tLabelRect = new Rectangle(x, y, w, nLabelHeight);
				m_tValueRect = new Rectangle(x, y + nLabelHeight, 0, 0);
				m_tItemRect = m_tLabelRect;
				return nLabelHeight;
			}

			nLabelHeight = m_aParentForm.LabelFontHeight;
			int nLines = (m_nItemType == TelvolixFormItemType.Multiline) ? Math.Max(1, m_nMultilineHeight) : 1;
			int nValueHeight = m_aParentForm.ValueFontHeight * nLines + TelvolixDC.ScaleY(4);
			int nIndent = m_aParentForm.Indent;

			if (m_aParentForm.Style == TelvolixFormStyle.TwoColumns)
			{
				int nLabelWidth = w / 2;
				int nHeight = Math.Max(nLabelHeight, nValueHeight);
				m_tLabelRect = new Rectangle(x, y, nLabelWidth - nIndent, nHeight);
				m_tValueRect = new Rectangle(x + nLabelWidth, y, w - nLabelWidth, nValueHeight);
			}
			else
			{
				m_tLabelRect = new Rectangle(x, y, w, nLabelHeight);
				m_tValueRect = new Rectangle(x + nIndent, y + nLabelHeight, w - nIndent, nValueHeight);
			}
			m_tItemRect = Rectangle.Union(m_tLabelRect, m_tValueRect);
			return m_tItemRect.Height;
		}


		/// <summary>
		/// Paints label and value in the rectangles from Layout: disabled items in the grey text
		/// colour, a value marked red by _GetText in red, the drop-down icon at the right of the
		/// value area when there is one.
		/// </summary>
		internal void Paint(Graphics g)
		{
			TelvolixForm aForm = m_aParentForm;

			if (m_nItemType == TelvolixFormItemType.SubHeader)
			{
				using (Brush aBrush = new SolidBrush(aForm.LabelForeColor))
				{
					g.DrawString(m_sLabel, aForm.SubHeaderFont, aBrush, m_tLabelRect);
				}
				return;
			}

			using (StringFormat aLabelFormat = new StringFormat(StringFormatFlags.NoWrap))
			using (Brush aBrush = new SolidBrush(m_fEnabled ? aForm.LabelForeColor : SystemColors.GrayText))
			{
				aLabelFormat.Trimming = StringTrimming.EllipsisCharacter;
				switch (aForm.LabelAlign)
				{
					case ContentAlignment.TopRight:
					case ContentAlignment.MiddleRight:
					case ContentAlignment.BottomRight:
						aLabelFormat.Alignment = StringAlignment.Far;
						break;
					case ContentAlignment.TopCenter:
					case ContentAlignment.MiddleCenter:
					case ContentAlignment.BottomCenter:
						aLabelFormat.Alignment = StringAlignment.Center;
						break;
				}
				g.DrawString(m_sLabel, aForm.LabelFont, aBrush, m_tLabelRect, aLabelFormat);
			}

			if (!aForm.ValueBackColor.IsEmpty)
			{
				using (Brush aBrush = new SolidBrush(aForm.ValueBackColor))
				{
					g.FillRectangle(aBrush, m_tValueRect);
				}
			}

			Rectangle tTextRect = m_tValueRect;
			if (HasDropDownIcon)
			{
				int nDropDownWidth = TelvolixDC.ScaleX(DROPDOWNWIDTH);
				tTextRect.Width -= nDropDownWidth;
				Icon aIcon = TelvolixIcons.DropDownIcon;
				g.DrawIcon(aIcon, tTextRect.Right + (nDropDownWidth - aIcon.Width) / 2,
					m_tValueRect.Y + (m_tValueRect.Height - aIcon.Height) / 2);
			}

			bool fRed;
			string sText = _GetText(out fRed);
			if (sText != null)
			{
				Color tColor = fRed ? Color.Red : (m_fEnabled ? aForm.ForeColor : SystemColors.GrayText);
				StringFormatFlags nFlags = (m_nItemType == TelvolixFormItemType.Multiline) ? 0 : StringFormatFlags.NoWrap;
				using (StringFormat aValueFormat = new StringFormat(nFlags))
				using (Brush aBrush = new SolidBrush(tColor))
				{
					aValueFormat.Trimming = StringTrimming.EllipsisCharacter;
					g.DrawString(sText, aForm.ValueFont, aBrush, tTextRect, aValueFormat);
				}
			}

			if (!aForm.ValueUnderlineColor.IsEmpty)
			{
				using (Pen aPen = new Pen(aForm.ValueUnderlineColor))
				{
					g.DrawLine(aPen, m_tValueRect.Left, m_tValueRect.Bottom - 1, m_tValueRect.Right - 1, m_tValueRect.Bottom - 1);
				}
			}
		}
	}
}
