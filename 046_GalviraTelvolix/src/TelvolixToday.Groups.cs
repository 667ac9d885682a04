// TelvolixToday.Groups.cs: the rest of TelvolixToday (groups, layout, painting, focus, selection and
// activation), written from what TelvolixTodayGroup, its items and ViewHome use of it.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Galvira.Telvolix {
    public partial class TelvolixToday {
        // fields
        private Point m_tIconLocation;
        private Color m_tHighlightColor = SystemColors.Highlight;
        private Color m_tHighlightBorderColor = Color.Empty;
        private Color m_tHighlightTextColor = SystemColors.HighlightText;
        private Color m_tBorderColor = Color.Empty;
        private TelvolixTodayGroup m_aFocusedGroup;
        private TelvolixTodayItem m_aHotItem;
        private bool m_fInLayout;

        public event EventHandler<TelvolixTodayEventArgs> ItemActivate;
        public event EventHandler<TelvolixTodayEventArgs> ItemDoubleClick;

        // -- Properties --

        /// <summary>
        /// Where a group's icon or image is drawn, relative to the group's top-left corner.
        /// </summary>
        public Point IconLocation {
            get { return m_tIconLocation; }
            set {
                if (value != m_tIconLocation) {
                    m_tIconLocation = value;
                    this.Invalidate();  }  }  }

        public Color HighlightColor {
            get { return m_tHighlightColor; }
            set {
                if (value != m_tHighlightColor) {
                    m_tHighlightColor = value;
                    this.Invalidate();  }  }  }

        /// <summary>
        /// Border of a selected group; empty draws none.
        /// </summary>
        public Color HighlightBorderColor {
            get { return m_tHighlightBorderColor; }
            set {
                if (value != m_tHighlightBorderColor) {
                    m_tHighlightBorderColor = value;
                    this.Invalidate();  }  }  }

        /// <summary>
        /// Text colour in a selected group; empty keeps the items' own colours.
        /// </summary>
        public Color HighlightTextColor {
            get { return m_tHighlightTextColor; }
            set {
                if (value != m_tHighlightTextColor) {
                    m_tHighlightTextColor = value;
                    this.Invalidate();  }  }  }

        /// <summary>
        /// One-pixel border around the control; empty draws none and leaves the full width to the
        /// groups.
        /// </summary>
        public Color BorderColor {
            get { return m_tBorderColor; }
            set {
                if (value != m_tBorderColor) {
                    m_tBorderColor = value;
                    this.Layout();  }  }  }

        public int GroupCount => m_vGroups.Count;

        public TelvolixTodayGroup this[int nIndex] => m_vGroups[nIndex];

        /// <summary>
        /// The item under the mouse, or null.
        /// </summary>
        public TelvolixTodayItem HotItem => m_aHotItem;

        /// <summary>
        /// The group that has the keyboard focus within the control; it gets the focus rectangle
        /// while the control is focused.
        /// </summary>
        public TelvolixTodayGroup FocusedGroup {
            get { return m_aFocusedGroup; }
            set {
                if (value != m_aFocusedGroup) {
                    if (m_aFocusedGroup != null) m_aFocusedGroup.Invalidate();
                    m_aFocusedGroup = value;
                    if (m_aFocusedGroup != null) m_aFocusedGroup.Invalidate();  }  }  }

        public int FocusedIndex => (m_aFocusedGroup == null) ? -1 : m_vGroups.IndexOf(m_aFocusedGroup);

        internal int GroupLayoutWidth {
            get {
                int w = this.ClientSize.Width;
                if (!m_tBorderColor.IsEmpty) w -= 2;
                return Math.Max(0, w);  }  }

        // -- Groups --

        public void AddGroup(TelvolixTodayGroup aGroup) {
            aGroup.SetParent(this);
            _RegisterGroup(aGroup);
            this.Layout();  }

        /// <summary>
        /// Removes and disposes all groups.
        /// </summary>
        public void Clear() {
            foreach (TelvolixTodayGroup aGroup in m_vGroups.ToArray()) {
                _UnregisterGroup(aGroup);
                aGroup.Dispose();
                aGroup.SetParent(null);  }
            m_aFocusedGroup = null;
            m_aHotItem = null;
            this.Layout();  }

        public int GetIndex(TelvolixTodayGroup aGroup) => m_vGroups.IndexOf(aGroup);

        /// <summary>
        /// Index of the group after nIndex, or -1 at the end.
        /// </summary>
        public int NextGroup(int nIndex) => (nIndex + 1 < m_vGroups.Count) ? nIndex + 1 : -1;

        /// <summary>
        /// Index of the group before nIndex, or -1 at the start.
        /// </summary>
        public int PreviousGroup(int nIndex) => (nIndex > 0 && nIndex <= m_vGroups.Count) ? nIndex - 1 : -1;

        /// <summary>
        /// Makes the selectable group at nIndex the only selected one; others are left alone.
        /// </summary>
        public void SelectGroup(int nIndex) {
            if (nIndex < 0 || nIndex >= m_vGroups.Count) return;
            TelvolixTodayGroup aSelect = m_vGroups[nIndex];
            if (!aSelect.Selectable) return;
            foreach (TelvolixTodayGroup aGroup in m_vGroups) {
                aGroup.Selected = (aGroup == aSelect);  }  }

        /// <summary>
        /// Focuses and selects the group at nIndex and raises ItemActivate for it; fClick also
        /// raises the group's own Click, as a mouse click or the default action does. An index out
        /// of range does nothing.
        /// </summary>
        public void ActivateItem(int nIndex, bool fClick) {
            if (nIndex < 0 || nIndex >= m_vGroups.Count) return;
            TelvolixTodayGroup aGroup = m_vGroups[nIndex];
            this.FocusedGroup = aGroup;
            SelectGroup(nIndex);
            if (fClick) aGroup.OnClick(EventArgs.Empty);
            OnItemActivate(new TelvolixTodayEventArgs(aGroup));  }

        protected virtual void OnItemActivate(TelvolixTodayEventArgs e) {
            ItemActivate?.Invoke(this, e);  }

        protected virtual void OnItemDoubleClick(TelvolixTodayEventArgs e) {
            ItemDoubleClick?.Invoke(this, e);  }

        // -- Layout --

        /// <summary>
        /// Stacks the groups from the top at the width of the control, sets the scroll range to
        /// their height and repaints. Group bounds are in client coordinates (scroll included).
        /// </summary>
        public new void Layout() {
            if (m_fInLayout) return;
            m_fInLayout = true;
            try {
                int nBorder = m_tBorderColor.IsEmpty ? 0 : 1;
                int x = nBorder;
                int y = nBorder + this.AutoScrollPosition.Y;
                int w = this.GroupLayoutWidth;
                int h = 0;
                using (Graphics g = this.CreateGraphics()) {
                    foreach (TelvolixTodayGroup aGroup in m_vGroups) {
                        h += aGroup.DoLayout(g, x, y + h, w);  }  }
                this.AutoScroll = true;
                this.AutoScrollMinSize = new Size(0, h + 2 * nBorder);
                this.Invalidate();  }
            finally {
                m_fInLayout = false;  }  }

        protected override void OnLayout(LayoutEventArgs e) {
            base.OnLayout(e);
            this.Layout();  }

        protected override void OnScroll(ScrollEventArgs se) {
            base.OnScroll(se);
            this.Layout();  }

        protected override void OnMouseWheel(MouseEventArgs e) {
            base.OnMouseWheel(e);
            this.Layout();  }

        // -- Painting --

        protected override void OnPaint(PaintEventArgs e) {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            foreach (TelvolixTodayGroup aGroup in m_vGroups) {
                if (aGroup.Bounds.IntersectsWith(e.ClipRectangle)) {
                    aGroup.Paint(g, this.Focused && aGroup == m_aFocusedGroup);  }  }
            if (!m_tBorderColor.IsEmpty) {
                using (Pen aPen = new Pen(m_tBorderColor)) {
                    g.DrawRectangle(aPen, 0, 0, this.ClientSize.Width - 1, this.ClientSize.Height - 1);  }  }  }

        protected override void OnGotFocus(EventArgs e) {
            base.OnGotFocus(e);
            if (m_aFocusedGroup != null) m_aFocusedGroup.Invalidate();  }

        protected override void OnLostFocus(EventArgs e) {
            base.OnLostFocus(e);
            if (m_aFocusedGroup != null) m_aFocusedGroup.Invalidate();  }

        // -- Mouse and keyboard --

        private TelvolixTodayGroup _GetGroupAt(int x, int y) {
            foreach (TelvolixTodayGroup aGroup in m_vGroups) {
                if (aGroup.Bounds.Contains(x, y)) return aGroup;  }
            return null;  }

        protected override void OnMouseMove(MouseEventArgs e) {
            base.OnMouseMove(e);
            TelvolixTodayGroup aGroup = _GetGroupAt(e.X, e.Y);
            TelvolixTodayItem aItem = (aGroup == null) ? null : aGroup.GetItemAt(e.X, e.Y);
            if (aItem != m_aHotItem) {
                if (m_aHotItem != null) m_aHotItem.Invalidate();
                m_aHotItem = aItem;
                if (m_aHotItem != null) m_aHotItem.Invalidate();
                this.Cursor = (m_aHotItem != null && m_aHotItem.Clickable) ? Cursors.Hand : Cursors.Default;  }  }

        protected override void OnMouseLeave(EventArgs e) {
            base.OnMouseLeave(e);
            if (m_aHotItem != null) {
                m_aHotItem.Invalidate();
                m_aHotItem = null;
                this.Cursor = Cursors.Default;  }  }

        /// <summary>
        /// Any button focuses the group under the mouse, so the context menu finds it as the
        /// FocusedIndex.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e) {
            base.OnMouseDown(e);
            this.Focus();
            TelvolixTodayGroup aGroup = _GetGroupAt(e.X, e.Y);
            if (aGroup != null) this.FocusedGroup = aGroup;  }

        protected override void OnMouseClick(MouseEventArgs e) {
            base.OnMouseClick(e);
            if (e.Button != MouseButtons.Left) return;
            TelvolixTodayGroup aGroup = _GetGroupAt(e.X, e.Y);
            if (aGroup == null) return;
            TelvolixTodayItem aItem = aGroup.GetItemAt(e.X, e.Y);
            if (aItem != null && aItem.Clickable) aItem.OnClick(EventArgs.Empty);
            ActivateItem(GetIndex(aGroup), true);  }

        protected override void OnMouseDoubleClick(MouseEventArgs e) {
            base.OnMouseDoubleClick(e);
            if (e.Button != MouseButtons.Left) return;
            TelvolixTodayGroup aGroup = _GetGroupAt(e.X, e.Y);
            if (aGroup != null) OnItemDoubleClick(new TelvolixTodayEventArgs(aGroup));  }

        protected override bool IsInputKey(Keys nKeyData) {
            if (nKeyData == Keys.Up || nKeyData == Keys.Down) return true;
            return base.IsInputKey(nKeyData);  }

        protected override void OnKeyDown(KeyEventArgs e) {
            base.OnKeyDown(e);
            int nIndex = -1;
            switch (e.KeyCode) {
                case Keys.Down: nIndex = NextGroup(FocusedIndex); break;
                case Keys.Up: nIndex = PreviousGroup(FocusedIndex); break;
                case Keys.Enter:
                    ActivateItem(FocusedIndex, true);
                    e.Handled = true;
                    return;  }
            if (nIndex >= 0) {
                this.FocusedGroup = m_vGroups[nIndex];
                e.Handled = true;  }  }
    }
}
