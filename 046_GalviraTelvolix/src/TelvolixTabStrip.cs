/*
 * Draws a horizontal strip of tabs over the control's padded area, and tracks which tab is
 * selected and which is under the mouse. Items sit in a private list whose order is both their
 * on-screen order and their Index, renumbered after every add, insert or remove. OnLayout splits
 * the width into slots capped at MaxTabWidth and stores each slot in its item; OnPaint and the
 * mouse handlers read those bounds back. Selection changes go through _ActivateToFront and
 * _DeactivateFront, which raise TabActivate and TabDeactivate and repaint only the affected tabs,
 * while hover changes only trigger repaints.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
namespace Galvira.Telvolix {
    /// <summary>
    /// The item list is private, so changes go through AddItem, InsertItem, RemoveItem or Clear,
    /// which keep indices, parents and layout in step.
    /// </summary>
    [Designer(typeof(TelvolixTabStripDesigner))]
    public class TelvolixTabStrip : Control, System.Collections.IEnumerable {
        /// <summary>
        /// Turning off Selectable keeps clicks from moving keyboard focus to the strip; colors
        /// default to system caption and highlight colors so the tabs follow the current theme.
        /// </summary>
        public TelvolixTabStrip() {
            this.DoubleBuffered = true;
            this.SetStyle(ControlStyles.Selectable, false);
            this.AccessibleRole = AccessibleRole.PageTabList;
            m_vItems   = new List<TelvolixTabStripItem>();
            m_nMaxTabWidth     = 320;
            m_nTabPadding      = 8;
            m_nBadgeRadius     = 8;
            m_tBorderColor     = SystemColors.InactiveBorder;
            m_tInactiveTabColor = SystemColors.InactiveCaption;
            m_tSelectedTabColor = SystemColors.GradientActiveCaption;
            m_tHotTabColor      = SystemColors.GradientInactiveCaption;
            m_tInactiveForeColor = SystemColors.InactiveCaptionText;
            m_tSelectedForeColor = SystemColors.ActiveCaptionText;
            m_tHotForeColor      = SystemColors.InactiveCaptionText;
            m_tBadgeBackColor = SystemColors.Highlight;
            m_tBadgeForeColor = SystemColors.HighlightText;
        }
        /// <summary>
        /// Changing the cap moves tab bounds, so it triggers a full layout rather than just a
        /// repaint.
        /// </summary>
        public int MaxTabWidth {
            get => m_nMaxTabWidth;
            set {
                if (value != m_nMaxTabWidth) {
                    m_nMaxTabWidth = value;
                    this.PerformLayout();  }  }  }
        public int TabPadding {
            get => m_nTabPadding;
            set {
                if (value != m_nTabPadding) {
                    m_nTabPadding = value;
                    this.Invalidate();  }  }  }
        public int BadgeRadius {
            get => m_nBadgeRadius;
            set {
                if (value != m_nBadgeRadius) {
                    m_nBadgeRadius = value;
                    this.Invalidate();  }  }  }
        public Color BorderColor {
            get => m_tBorderColor;
            set {
                if (value != m_tBorderColor) {
                    m_tBorderColor = value;
                    this.Invalidate();  }  }  }
        public Color InactiveTabColor {
            get => m_tInactiveTabColor;
            set {
                if (value != m_tInactiveTabColor) {
                    m_tInactiveTabColor = value;
                    this.Invalidate();  }  }  }
        public Color SelectedTabColor {
            get => m_tSelectedTabColor;
            set {
                if (value != m_tSelectedTabColor) {
                    m_tSelectedTabColor = value;
                    // Only the selected tab uses this color, so just its bounds are repainted;
                    // with no selection nothing is redrawn.
                    if (m_aFrontItem != null) this.Invalidate(m_aFrontItem.Bounds);  }  }  }
        public Color HotTabColor {
            get => m_tHotTabColor;
            set {
                if (value != m_tHotTabColor) {
                    m_tHotTabColor = value;
                    // Only the tab under the mouse uses this color, so only its area is repainted.
                    if (m_aHotItem != null) this.Invalidate(m_aHotItem.Bounds);  }  }  }
        public Color InactiveForeColor {
            get => m_tInactiveForeColor;
            set {
                if (value != m_tInactiveForeColor) {
                    m_tInactiveForeColor = value;
                    this.Invalidate();  }  }  }
        public Color SelectedForeColor {
            get => m_tSelectedForeColor;
            set {
                if (value != m_tSelectedForeColor) {
                    m_tSelectedForeColor = value;
                    if (m_aFrontItem != null) this.Invalidate(m_aFrontItem.Bounds);  }  }  }
        public Color HotForeColor {
            get => m_tHotForeColor;
            set {
                if (value != m_tHotForeColor) {
                    m_tHotForeColor = value;
                    if (m_aHotItem != null) this.Invalidate(m_aHotItem.Bounds);  }  }  }
        public Color BadgeBackColor {
            get => m_tBadgeBackColor;
            set {
                if (value != m_tBadgeBackColor) {
                    m_tBadgeBackColor = value;
                    this.Invalidate();  }  }  }
        public Color BadgeForeColor {
            get => m_tBadgeForeColor;
            set {
                if (value != m_tBadgeForeColor) {
                    m_tBadgeForeColor = value;
                    this.Invalidate();  }  }  }
        public Font BadgeFont {
            // With no font of its own, the badge font follows the control's Font; assigning null
            // restores that fallback.
            get => m_aBadgeFont ?? this.Font;
            set {
                if (value != m_aBadgeFont) {
                    m_aBadgeFont = value;
                    this.Invalidate();  }  }  }
        public TelvolixTabStripItem SelectedItem {
            get => m_aFrontItem;
            set {
                // Assigning the current item does nothing and raises no events; assigning null
                // deselects, raising TabDeactivate for the old item only.
                if (value != m_aFrontItem) _ActivateToFront(value, TelvolixTabStripEventCause.Program);  }  }
        public int SelectedIndex {
            get => m_aFrontItem == null ? -1 : m_aFrontItem.Index;
            set {
                TelvolixTabStripItem aItem = null;
                // Any out-of-range value, such as -1 or ItemCount, selects nothing and clears the
                // current selection instead of throwing.
                if (value >= 0 && value < m_vItems.Count) aItem = m_vItems[value];
                this.SelectedItem = aItem;  }  }
        public int ItemCount => m_vItems.Count;
        public TelvolixTabStripItem this[int nIndex] => m_vItems[nIndex];
        public System.Collections.IEnumerator GetEnumerator() => m_vItems.GetEnumerator();
        public void AddItem(TelvolixTabStripItem aItem) {
            m_vItems.Add(aItem);
            // The item learns its owner, and through _SetIndices its position, before layout
            // assigns its bounds.
            aItem.SetParent(this);
            _SetIndices();
            this.PerformLayout();  }
        public void InsertItem(int nIndex, TelvolixTabStripItem aItem) {
            // Inserting shifts later items right, so every index is renumbered.
            m_vItems.Insert(nIndex, aItem);
            aItem.SetParent(this);
            _SetIndices();
            this.PerformLayout();  }
        public void RemoveItem(TelvolixTabStripItem aItem) {
            int nActivateIndex = -1;
            // The removed tab's position is remembered so the tab sliding into that slot can be
            // selected afterwards; deactivation runs while the item is still listed, so
            // TabDeactivate fires before TabRemoved.
            if (aItem == m_aFrontItem) {
                nActivateIndex = aItem.Index;
                _DeactivateFront(TelvolixTabStripEventCause.Program);  }
            m_vItems.Remove(aItem);
            this.OnTabRemoved(new TelvolixTabStripEventArgs(aItem, TelvolixTabStripEventCause.Program));
            aItem.SetParent(null);
            aItem.SetIndex(-1);
            _SetIndices();
            this.PerformLayout();
            if (nActivateIndex >= 0) {
                // With three tabs and index 2 selected, two remain and the index is clamped to 1;
                // removing the only tab clamps to -1 and selects nothing.
                if (nActivateIndex >= m_vItems.Count) nActivateIndex = m_vItems.Count-1;
                if (nActivateIndex >= 0) {
                    TelvolixTabStripItem aActivateItem = m_vItems[nActivateIndex];
                    _ActivateToFront(aActivateItem, TelvolixTabStripEventCause.Program);  }  }  }
        /// <summary>
        /// Hover and selection are cleared first so no state points at a detached item, then
        /// TabRemoved is raised for each item in list order; an empty strip raises nothing.
        /// </summary>
        public void Clear() {
            if (m_vItems.Count > 0) {
                if (m_aHotItem != null) _CoolDown();
                if (m_aFrontItem != null) _DeactivateFront(TelvolixTabStripEventCause.Program);
                foreach (TelvolixTabStripItem aItem in m_vItems) {
                    this.OnTabRemoved(new TelvolixTabStripEventArgs(aItem, TelvolixTabStripEventCause.Program));
                    aItem.SetParent(null);
                    aItem.SetIndex(-1);  }
                m_vItems.Clear();
                this.PerformLayout();  }  }
        public event TelvolixTabStripEventHandler TabActivate;
        public event TelvolixTabStripEventHandler TabDeactivate;
        public event TelvolixTabStripEventHandler TabRemoved;
        /// <summary>
        /// Each of these raises the strip-level event before forwarding the same args to the item,
        /// so control subscribers run before the item's own handler.
        /// </summary>
        protected internal virtual void OnTabActivate(TelvolixTabStripEventArgs e) {
            TabActivate?.Invoke(this, e);
            e.Item.OnActivate(e);  }
        protected internal virtual void OnTabDeactivate(TelvolixTabStripEventArgs e) {
            TabDeactivate?.Invoke(this, e);
            e.Item.OnDeactivate(e);  }
        protected internal virtual void OnTabRemoved(TelvolixTabStripEventArgs e) {
            TabRemoved?.Invoke(this, e);
            e.Item.OnRemoved(e);  }
        protected override void OnLayout(LayoutEventArgs e) {
            // Fired both when the size of control has changed and when items have been added to or removed from the item list
            // Laying out require DoubleBuffered to be true, in order to avoid flicker
            base.OnLayout(e);
            // Bounds are about to change, so the stored hover item is dropped; the next mouse move
            // sets it again.
            m_aHotItem = null;
            int nCount = m_vItems.Count;
            // With no items there are no bounds to compute; the control is still refreshed so
            // removed tabs are no longer shown.
            if (nCount == 0) { this.Refresh(); return; }
            int nLeftMargin = this.Padding.Left;
            int nTopMargin = this.Padding.Top;
            int nBackgroundWidth = this.Width - this.Padding.Horizontal;
            int nBackgroundHeight = this.Height - this.Padding.Vertical;
            // Each tab gets an equal share capped at MaxTabWidth, and the last tab takes whatever
            // width remains: 1000 pixels and three tabs gives 333, capped to 320, so tabs start at
            // 0, 320 and 640 and the last is 360 wide.
            int nWidth = nBackgroundWidth / nCount;
            if (nWidth > m_nMaxTabWidth) nWidth = m_nMaxTabWidth;
            int nX = 0;
            for (int i=0; i<nCount; i++) {
                TelvolixTabStripItem aItem = m_vItems[i];
                Rectangle tRectangle;
                if (i < (nCount-1)) tRectangle = new Rectangle(nLeftMargin + nX, nTopMargin, nWidth, nBackgroundHeight);
                else tRectangle = new Rectangle(nLeftMargin + nX, nTopMargin, nBackgroundWidth - nX, nBackgroundHeight);
                aItem.SetBounds(tRectangle);
                nX += nWidth;  }
            // Refresh redraws the whole control at once, covering both old and new tab areas.
            this.Refresh();  }
        protected override void OnMouseClick(MouseEventArgs e) {
            // Any click clears the hover highlight, which returns on the next mouse move; only
            // left clicks change the selection.
            _CoolDown();
            if (e.Button == MouseButtons.Left) _ClickMouse(e.Location);
            base.OnMouseClick(e);  }
        protected override void OnMouseMove(MouseEventArgs e) {
            TelvolixTabStripItem aItem = _GetItemAt(e.X, e.Y);
            // Over the padding or past the last tab no item is found, so the highlight is cleared.
            if (aItem != null) _HeetUp(aItem);
            else _CoolDown();
            base.OnMouseMove(e);  }
        protected override void OnMouseLeave(EventArgs e) {
            _CoolDown();
            base.OnMouseLeave(e);  }
        protected override void OnPaint(PaintEventArgs e) {
            // This happens when Control.Paint is triggered, either explicitly or auto when the application refreshes
            // Painting requires DoubleBuffered to be true, in order to avoid flicker
            Graphics g = e.Graphics;
            g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
            foreach (TelvolixTabStripItem aItem in m_vItems) {
                // Only tabs touching the invalidated area are redrawn, which is why state changes
                // invalidate just the affected bounds; selection wins over hover when a tab is
                // both.
                if (aItem.Bounds.IntersectsWith(e.ClipRectangle)) {
                    if (aItem == m_aFrontItem) _PaintItem(g, aItem, m_tSelectedTabColor, m_tSelectedForeColor);
                    else if (aItem == m_aHotItem) _PaintItem(g, aItem, m_tHotTabColor, m_tHotForeColor);
                    else _PaintItem(g, aItem, m_tInactiveTabColor, m_tInactiveForeColor);  }  }  }
        #region internals
        private void _SetIndices() {
            int i=0;
            foreach (TelvolixTabStripItem aItem in m_vItems) {
                aItem.SetIndex(i++);  }  }
        private void _ClickMouse(Point tLocation) {
            // Clicking the selected tab returns early and raises no events; otherwise the first
            // tab containing the point is selected, and a click outside every tab does nothing.
            if (m_aFrontItem != null && m_aFrontItem.Bounds.Contains(tLocation)) return;
            foreach (TelvolixTabStripItem aItem in m_vItems) {
                if (aItem.Bounds.Contains(tLocation)) {
                    _ActivateToFront(aItem, TelvolixTabStripEventCause.Mouse);
                    break;  }  }  }
        private void _ActivateToFront(TelvolixTabStripItem aItem, TelvolixTabStripEventCause nCause) {
            // The old tab is deactivated before the new one is stored, so TabActivate handlers
            // already see the new SelectedItem.
            if (m_aFrontItem != null) _DeactivateFront(nCause);
            if (aItem != null) {
                m_aFrontItem = aItem;
                this.Invalidate(m_aFrontItem.Bounds);
                this.OnTabActivate(new TelvolixTabStripEventArgs(m_aFrontItem, nCause));  }  }
        private void _DeactivateFront(TelvolixTabStripEventCause nCause) {
            // The event is raised while m_aFrontItem still holds the item, so deactivate handlers
            // read it as SelectedItem; callers must ensure a tab is selected.
            this.OnTabDeactivate(new TelvolixTabStripEventArgs(m_aFrontItem, nCause));
                this.Invalidate(m_aFrontItem.Bounds);
            m_aFrontItem = null;  }
        private void _HeetUp(TelvolixTabStripItem aItem) {
            // Both old and new hot tabs are invalidated so one loses and the other gains the hover
            // colors; repeated moves within one tab do nothing.
            if (aItem != m_aHotItem) {
                if (m_aHotItem != null) this.Invalidate(m_aHotItem.Bounds);
                m_aHotItem = aItem;
                if (m_aHotItem != null) this.Invalidate(m_aHotItem.Bounds);  }  }
        private void _CoolDown() {
            if (m_aHotItem != null) {
                this.Invalidate(m_aHotItem.Bounds);
                m_aHotItem = null;  }  }
        private TelvolixTabStripItem _GetItemAt(int x, int y) {
            // Returns null if no item is at (x, y).
            foreach (TelvolixTabStripItem aItem in m_vItems) {
                if (aItem.Bounds.Contains(x, y)) return aItem;  }
            return null;  }
        private void _PaintItem(Graphics g, TelvolixTabStripItem aItem, Color tTabColor, Color tForeColor) {
            Rectangle tBounds = aItem.Bounds;
            // Per-item BackColor and ForeColor override the state colors when set; the icon uses
            // the item's IconColor, or else the text color.
            if (!aItem.BackColor.IsEmpty) tTabColor = aItem.BackColor;
            if (!aItem.ForeColor.IsEmpty) tForeColor = aItem.ForeColor;
            Color tIconColor = tForeColor;
            if (!aItem.IconColor.IsEmpty) tIconColor = aItem.IconColor;
            Brush tTabBrush = new SolidBrush(tTabColor);
            g.FillRectangle(tTabBrush, tBounds);
            tTabBrush.Dispose();
            // An empty BorderColor turns borders off. Every tab draws its top and right edges,
            // only the first draws a left edge, and only unselected tabs draw a bottom edge, so
            // the selected tab looks open at the bottom; an unselected first tab's left edge stops
            // one pixel short, where its bottom edge begins.
            if (!m_tBorderColor.IsEmpty) {
                Pen tBorderPen = new Pen(m_tBorderColor);
                g.DrawLine(tBorderPen, tBounds.X, tBounds.Y, tBounds.Right-1, tBounds.Y);
                g.DrawLine(tBorderPen, tBounds.Right-1, tBounds.Y, tBounds.Right-1, tBounds.Bottom-1);
                if (aItem.Index == 0) {
                    g.DrawLine(tBorderPen, tBounds.X, tBounds.Y+1, tBounds.X, tBounds.Bottom-((aItem == m_aFrontItem) ? 1 : 2));  }
                if (aItem != m_aFrontItem) g.DrawLine(tBorderPen, tBounds.X, tBounds.Bottom-1, tBounds.Right-2, tBounds.Bottom-1);
                tBorderPen.Dispose();  }
            // The item draws its own content with the resolved colors and the strip's badge
            // colors.
            aItem.Paint(g, tIconColor, tForeColor, m_tBadgeBackColor, m_tBadgeForeColor);  }
        #endregion

        #region fields
        private int m_nMaxTabWidth;
        private int m_nTabPadding;
        private int m_nBadgeRadius;
        private Color m_tBorderColor;
        private Color m_tInactiveTabColor;
        private Color m_tSelectedTabColor;
        private Color m_tHotTabColor;
        private Color m_tInactiveForeColor;
        private Color m_tSelectedForeColor;
        private Color m_tHotForeColor;
        private Color m_tBadgeBackColor;
        private Color m_tBadgeForeColor;
        private Font m_aBadgeFont;
        /// <summary>
        /// List order is display order; each item's Index matches its position here.
        /// </summary>
        private List<TelvolixTabStripItem> m_vItems;
        /// <summary>
        /// Tab under the mouse, or null; it affects painting only.
        /// </summary>
        private TelvolixTabStripItem m_aHotItem;
        // Change m_aFrontItem only through _ActivateToFront and _DeactivateFront methods
        private TelvolixTabStripItem m_aFrontItem;
        #endregion
    }

    /// <summary>
    /// Carries the affected tab and whether the change came from code (Program) or a click (Mouse).
    /// </summary>
    public class TelvolixTabStripEventArgs : EventArgs {
        #region fields
        private TelvolixTabStripItem m_aItem;
        private TelvolixTabStripEventCause m_nCause;
        #endregion

        #region interface
        public TelvolixTabStripEventArgs(TelvolixTabStripItem aItem, TelvolixTabStripEventCause nCause) {
            m_aItem = aItem;
            m_nCause = nCause;  }
        public TelvolixTabStripItem Item => m_aItem;
        public TelvolixTabStripEventCause Cause => m_nCause;
        #endregion
    }
}
