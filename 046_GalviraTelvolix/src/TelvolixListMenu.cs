/*
 * Implements a popup list menu: items and icons are added, Layout sizes the control from the
 * widest text, and GetSelection shows it and pumps messages until the user picks or cancels.
 * Keyboard and left-button mouse input move SelectedItem, which repaints only the old and new
 * rows. Enter, Escape or a mouse release clears m_fWaitSelect to end the loop. Painting,
 * hit-testing and row invalidation share one geometry: an inset of TelvolixDC.ScaleX(2)/ScaleY(2),
 * rows of m_nItemHeight, and the m_nItemWidth set by Layout.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;

namespace Galvira.Telvolix {
    public class TelvolixListMenu : System.Windows.Forms.Control {
        // fields
        private ArrayList m_vaIconList;
        private ArrayList m_vaItems;
        /// <summary>
        /// Index into m_vaItems of the highlighted row, or -1 for none. The setter does no range
        /// check.
        /// </summary>
        private int m_nSelectedItem;
        /// <summary>
        /// Set while GetSelection's message loop runs; the key and mouse handlers clear it to end
        /// the loop.
        /// </summary>
        private bool m_fWaitSelect;
        private Font m_aFont;
        /// <summary>
        /// Cached text height. A value of 0 means it has not been measured yet, and the Font setter
        /// resets it to 0.
        /// </summary>
        private int m_nFontHeight;
        private Color m_tIconMarginColor;
        private Color m_tSelectedBackColor;
        private Color m_tSelectedForeColor;
        private Color m_tSelectedBorderColor;
        
        private int m_nItemHeight;
        /// <summary>
        /// Zero until Layout runs. Until then _GetItemAt rejects any point right of the left inset,
        /// and row invalidation covers no area.
        /// </summary>
        private int m_nItemWidth;

        public TelvolixListMenu() {
            m_vaIconList = new ArrayList();
            m_vaItems = new ArrayList();
            m_nSelectedItem = -1;
            m_tIconMarginColor = SystemColors.Control;
            m_tSelectedBackColor = SystemColors.Highlight;
            m_tSelectedForeColor = SystemColors.HighlightText;
            m_tSelectedBorderColor = SystemColors.Highlight;
            base.BackColor = SystemColors.Menu;
            base.ForeColor = SystemColors.MenuText;
            // Leave a border around each item so list is not
            // too compact
            m_nItemHeight = TelvolixDC.ScaleY(4)
                + TelvolixShell.SmallIconHeight;
        }

        public int AddIcon(Icon aIcon) {
            // Returns the index to put in TelvolixListMenuItem.IconIndex.
            return m_vaIconList.Add(aIcon);
        }

        public void AddItem(TelvolixListMenuItem aMenuItem) {
            // ArrayList.Add returns the new item's position. Storing that position in the item
            // lets the item's Invalidate repaint its own row.
            int nIndex = m_vaItems.Add(aMenuItem);
            aMenuItem.SetParentIndex(this, nIndex);
        }

        public override System.Drawing.Font Font {
            get {
                // Setting Font to null falls back to the inherited control font.
                if(m_aFont == null) {
                    return base.Font;
                }
                else {
                    return m_aFont;
                }
            }
            set {
                if(value != m_aFont) {
                    m_aFont = value;
                    m_nFontHeight = 0;  // reset this value
                    this.Invalidate();
                }
            }
        }

        public Color IconMarginColor {
            get { return m_tIconMarginColor; }
            set {
                if (value != m_tIconMarginColor) {
                    m_tIconMarginColor = value;
                    this.Invalidate();
                }
            }
        }

        public Color SelectedBackColor {
            get { return m_tSelectedBackColor; }
            set {
                if (value != m_tSelectedBackColor) {
                    m_tSelectedBackColor = value;
                    // Only the selected row shows this colour, so only that row is repainted.
                    _InvalidateSelectedItem();
                }
            }
        }
        
        public Color SelectedForeColor {
            get { return m_tSelectedForeColor; }
            set {
                if (value != m_tSelectedForeColor) {
                    m_tSelectedForeColor = value;
                    _InvalidateSelectedItem();
                }
            }
        }
        
        public Color SelectedBorderColor {
            get { return m_tSelectedBorderColor; }
            set {
                if (value != m_tSelectedBorderColor) {
                    m_tSelectedBorderColor = value;
                     _InvalidateSelectedItem();
                }
            }
        }

        public int SelectedItem {
            get { return m_nSelectedItem; }
            set {
                if (value != m_nSelectedItem) {
                    // Erase old selection
                    _InvalidateSelectedItem();
                    // -1 clears the selection; _InvalidateSelectedItem skips negative indices, so
                    // no row is invalidated for it.
                    m_nSelectedItem = value;
                    // Draw new selection
                    _InvalidateSelectedItem();
                }
            }
        }

        public void SelectNext() {
            if (m_vaItems.Count == 0) {
                return;
            }
            // With nothing selected, moving down starts at the first item; at the last item the
            // selection stays put instead of wrapping.
            if (m_nSelectedItem == -1) {
                this.SelectedItem = 0;
                return;
            }
            if (m_nSelectedItem < (m_vaItems.Count-1)) {
                this.SelectedItem = m_nSelectedItem + 1;
            }
        }

        public void SelectPrevious() {
            if (m_vaItems.Count == 0) {
                return;
            }
            // With nothing selected, moving up starts at the last item; at the first item it does
            // not wrap.
            if (m_nSelectedItem == -1) {
                this.SelectedItem = m_vaItems.Count - 1;
                return;
            }
            if (m_nSelectedItem > 0) {
                this.SelectedItem = m_nSelectedItem - 1;
            }
        }

        public void SelectFirst() {
            if (m_vaItems.Count == 0) {
                return;
            }
            this.SelectedItem = 0;
        }

        public void SelectLast() {
            if (m_vaItems.Count == 0) {
                return;
            }
            this.SelectedItem = m_vaItems.Count - 1;
        }

        // Call this after all the items have been added
        public void Layout() {
            // compute width based on widest text item
            int nMaxItemWidth = 0;
            // Measures every non-empty text in the current Font. With no items, or only empty
            // texts, the width is just the icon columns.
            Graphics aGr = this.CreateGraphics();
            foreach (TelvolixListMenuItem aItem in m_vaItems) {
                if (aItem.Text != null && aItem.Text != "") {
                    SizeF aSize = aGr.MeasureString(aItem.Text, this.Font);
                    int nTextWidth = (int)aSize.Width;
                    if (nTextWidth > nMaxItemWidth) {
                        nMaxItemWidth = nTextWidth;
                    }
                }
            }
            aGr.Dispose();
            
            // Include some interior margin so list is not too compact
            m_nItemWidth =
                TelvolixDC.ScaleX(TelvolixIcons.DROPDOWNICONTOTALWIDTH)
                + TelvolixShell.SmallIconWidth
                + nMaxItemWidth;
            // Adds ScaleX(4)/ScaleY(4) around the rows, matching the ScaleX(2)/ScaleY(2) inset
            // used by painting and hit-testing. For example, 5 rows of height 20 give a height of
            // 100 + ScaleY(4).
            this.Size = new Size(
                m_nItemWidth + TelvolixDC.ScaleX(4),
                m_vaItems.Count * m_nItemHeight + TelvolixDC.ScaleY(4));
        }

        public void InvalidateItem(int nIndex) {
            // This is the same rectangle OnPaint uses for row nIndex, so only that row is
            // repainted.
            this.Invalidate(new System.Drawing.Rectangle(TelvolixDC.ScaleX(2),
                TelvolixDC.ScaleY(2) + nIndex * m_nItemHeight,
                m_nItemWidth, m_nItemHeight));
        }

        public int GetSelection() {
            // Called with true on entry, and with false when the loop below ends normally.
            TelvolixSound.MenuPop(true);

            this.Visible = true;
            this.BringToFront();
            // Focus matters here: the loop below also stops as soon as the control loses focus.
            this.Focus();

            m_fWaitSelect = true;
            // Must capture mouse away from parent so we can continue
            // scrolling after mouse exits screen area
            this.Capture = true;
            try {
                // Application.DoEvents keeps dispatching key, mouse and paint messages, so the
                // handlers in this class get the chance to clear m_fWaitSelect.
                while (m_fWaitSelect && this.Focused) {
                    Application.DoEvents();
                }

                TelvolixSound.MenuPop(false);

                this.Capture = false;
                this.Visible = false;

                // Losing focus also ends the loop, which then returns whatever row is selected at
                // that moment, possibly -1.
                return m_nSelectedItem;
            }
            catch {
                // Any exception from the loop is reported as no selection, -1.
                return -1;
            }
        }

        // DRAWING

        protected override void OnPaintBackground(PaintEventArgs e) {
            Graphics aGr = e.Graphics;

            int nWidth = this.Width;
            int nHeight = this.Height;
            // Border thickness is ScaleX(1) on the left and right sides and ScaleY(1) on the top
            // and bottom.
            int nBorder = TelvolixDC.ScaleX(1);
            int nBorderY = TelvolixDC.ScaleY(1);

            // Draw 4-sided border with ForeColor 
            int nIconMarginWidth =
                TelvolixShell.SmallIconWidth + TelvolixDC.ScaleX(8);
            Brush aBorderBrush = new SolidBrush(this.ForeColor);
            // The top and bottom strips span the full width; the side strips fill only the height
            // between them.
            aGr.FillRectangle(aBorderBrush, 0, 0, nWidth, nBorderY);
            aGr.FillRectangle(aBorderBrush, 0, nBorderY, nBorder,
                nHeight - 2 * nBorderY);
            aGr.FillRectangle(aBorderBrush, nWidth - nBorder,
                nBorderY, nBorder, nHeight - 2 * nBorderY);
            aGr.FillRectangle(aBorderBrush, 0, nHeight - nBorderY,
                nWidth, nBorderY);
            aBorderBrush.Dispose();

            // Fill in icon margin area
            Brush aMarginBrush = new SolidBrush(m_tIconMarginColor);
            // The icon margin column starts inside the left border and is SmallIconWidth +
            // ScaleX(8) wide.
            aGr.FillRectangle(aMarginBrush,
                nBorder, nBorderY, nIconMarginWidth, nHeight - 2 * nBorderY);
            aMarginBrush.Dispose();

            // Fill rest of menu region with MenuColor
            Brush aBackBrush = new SolidBrush(this.BackColor);
            // The width excludes both side borders and the margin column, so the fill ends at the
            // inner edge of the right border.
            aGr.FillRectangle(aBackBrush,
                nBorder + nIconMarginWidth, nBorderY,
                nWidth - nIconMarginWidth - 2 * nBorder,
                nHeight - 2 * nBorderY);
            aBackBrush.Dispose();
        }

        protected override void OnPaint(PaintEventArgs e) {
            Graphics aGr = e.Graphics;
            int nWidth = this.Width;
            int nHeight = this.Height;
            int nLeft = TelvolixDC.ScaleX(2);
            int nTop = TelvolixDC.ScaleY(2);
            // Measured once and then cached; every row uses this one height for vertical centring.
            int nFontHeight = _GetFontHeight();

            // For each item, 
            for (int i = 0; i < m_vaItems.Count; i++) {
                TelvolixListMenuItem aItem = (TelvolixListMenuItem)m_vaItems[i];

                // Draw highlight box if it's selected
                if (i == m_nSelectedItem) {
                    // Highlight region
                    System.Drawing.SolidBrush aSelBackBrush =
                        new SolidBrush(m_tSelectedBackColor);
                    // The highlight fills the whole row before the icon and text are drawn, so
                    // they appear on top of it.
                    aGr.FillRectangle(aSelBackBrush,
                        nLeft, nTop, m_nItemWidth, m_nItemHeight);
                    aSelBackBrush.Dispose();
                    // Highlight border
                    System.Drawing.Pen aSelPen =
                        new Pen(m_tSelectedBorderColor);
                    // The outline is reduced by one so it stays within the rectangle that was just
                    // filled.
                    aGr.DrawRectangle(aSelPen,
                        nLeft, nTop, m_nItemWidth - 1, m_nItemHeight - 1);
                    aSelPen.Dispose();
                }

                // Draw icon
                if (aItem.IconIndex >= 0) {
                    // IconIndex is a position returned by AddIcon, and -1 means no icon. The icon
                    // is placed at ScaleX of the glyph's left margin and ScaleY(2) below the row
                    // top.
                    aGr.DrawIcon((Icon)m_vaIconList[aItem.IconIndex],
                        nLeft + TelvolixDC.ScaleX(TelvolixIcons.DROPDOWNICONLEFTMARGIN),
                        nTop + TelvolixDC.ScaleY(2));
                }

                // Draw text
                if (aItem.Text != null && aItem.Text != "") {
                    System.Drawing.SolidBrush aBrush;
                    if (i == m_nSelectedItem) {
                        aBrush = new SolidBrush(m_tSelectedForeColor);
                    }
                    else {
                        aBrush = new SolidBrush(this.ForeColor);
                    }
                    // Text starts past the icon column and is centred vertically. A 20-pixel row
                    // with a 13-pixel font height places it (20-13)/2 = 3 pixels below the row
                    // top.
                    aGr.DrawString(aItem.Text, this.Font, aBrush,
                        nLeft + TelvolixDC.ScaleX(11) +
                        TelvolixShell.SmallIconWidth,
                        nTop + (m_nItemHeight-nFontHeight)/2);
                    aBrush.Dispose();
                }
                // one margin for top of item, one margin for bottom between items
                nTop += m_nItemHeight;
            }
        }

        // KEYBOARD

        protected override void OnKeyDown(KeyEventArgs e) {
            switch (e.KeyCode) {
                case Keys.Up:
                    // Up and Down move one row; Left and Right jump to the first and last row.
                    this.SelectPrevious();
                    e.Handled = true;
                    break;
                case Keys.Down:
                    this.SelectNext();
                    e.Handled = true;
                    break;
                case Keys.Left:
                    this.SelectFirst();
                    e.Handled = true;
                    break;
                case Keys.Right:
                    this.SelectLast();
                    e.Handled = true;
                    break;
                case Keys.Escape:
                    // Deselect item
                    this.SelectedItem = -1;
                    // User decided NOT to select item
                    m_fWaitSelect = false;
                    e.Handled = true;
                    break;
                case Keys.Enter:
                    // Enter with nothing selected is swallowed, and the menu keeps waiting.
                    if (m_nSelectedItem >= 0) {
                        // User selected an item
                        m_fWaitSelect = false;
                    }
                    e.Handled = true;
                    break;
            }
            // The base handler runs even for keys marked handled.
            base.OnKeyDown(e);
        }

        // MOUSE

        protected override void OnMouseDown(MouseEventArgs e) {
            if (e.Button == MouseButtons.Left) {
                // A left-button press or drag over a row selects it. Over the border, or below the
                // last row, the selection becomes -1.
                this.SelectedItem = _GetItemAt(e.X, e.Y);
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e) {
            if (e.Button == MouseButtons.Left) {
                this.SelectedItem = _GetItemAt(e.X, e.Y);
            }
            base.OnMouseMove(e);
        }

        /// <summary>
        /// A release of any button ends the wait. After a drag off the rows the selection is
        /// already -1, so GetSelection returns -1.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e) {
            // User selected an item
            m_fWaitSelect = false;
            base.OnMouseUp(e);
        }

        // PRIVATES

        private int _GetFontHeight() {
            if (m_nFontHeight == 0) {
                Graphics aGr = this.CreateGraphics();
                SizeF aSize = aGr.MeasureString("X", this.Font);
                aGr.Dispose();
                // Height of a capital X in the current font, truncated to whole pixels.
                m_nFontHeight = (int)aSize.Height;
            }
            return m_nFontHeight;
        }
        
        private int _GetItemAt(int x, int y) {
            int nWidth = this.Width;
            int nTop = TelvolixDC.ScaleY(2);
            int nLeft = TelvolixDC.ScaleX(2);

            // Outside the hit area?
            // Outside border region?
            if (y < nTop || x < nLeft || x > (nLeft+m_nItemWidth)) {
                return -1;
            }

            // Get item
            int nItem = (int)((float)(y - nTop) / m_nItemHeight);
            // Points below the last row but still inside the control map to no item.
            if (nItem >= m_vaItems.Count) {
                return -1;
            }
            else {
                return nItem;
            }
        }

        private void _InvalidateSelectedItem() {
            // There is nothing to repaint when no row is selected.
            if (m_nSelectedItem >= 0) {
                this.InvalidateItem(m_nSelectedItem);
            }
        }
    }
}
