/*
 * Models the groups and items shown in a TelvolixToday control, and lays out, paints and exposes
 * them to accessibility clients. The parent control lays out each group with an origin and width.
 * The group insets that area by its padding and stacks its items downward, and each item reports
 * its own height through its OnLayout override and records its bounds. Setters that change size
 * call the parent's Layout, while setters that change only appearance repaint the stored bounds. A
 * group or item has no visible effect until SetParent links it, and painting or hit-testing relies
 * on bounds from the last layout pass.
 */
using System;
using System.Collections;
using Microsoft.Win32; 
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms; 


namespace Galvira.Telvolix
{
    /// <summary>
    /// Represents a group of items in the <see cref="TelvolixToday"/> control.
    /// </summary>
    public class TelvolixTodayGroup : IEnumerable
    {
        //
        // Members.
        //

        private TelvolixToday m_aParent;
        /// <summary>
        /// Set only by DoLayout, in the parent control's client coordinates. Invalidate and the
        /// accessibility object both use it, so it is stale until the next layout.
        /// </summary>
        private Rectangle m_tBounds;
        private Padding m_tPadding;
        /// <summary>
        /// Minimum height of the content area, not counting padding; DoLayout adds the vertical
        /// padding to it.
        /// </summary>
        private int m_nMinHeight;
        private bool m_fSelected;
        /// <summary>
        /// Starts as true.
        /// </summary>
        private bool m_fSelectable = true;
        private Icon m_aIcon;
        private Image m_aImage;
        private object m_aTag; 
        private Color m_tBackColor;
        private Color m_tDividerColor;
        private int m_nDividerLeftIndent;
        private int m_nDividerRightIndent;
        private ArrayList m_vItems;
        /// <summary>
        /// Created on first read of AccessibilityObject and reused after that.
        /// </summary>
        private TelvolixTodayGroupAccessibleObject m_aAccObject;
        private string m_sAccessibleName;
        private string m_sAccessibleValue;

        
        //
        // Events.
        //

        public event EventHandler Click;


        //
        // Construction/destruction.
        //

        public TelvolixTodayGroup()
        {
            // Holds TelvolixTodayItem objects in the order they were added; every read casts back
            // to that type.
            m_vItems = new ArrayList();
        }


        /// <summary>
        /// Detaches and disposes every item and empties the list, leaving the group itself usable.
        /// </summary>
        internal void Dispose()
        {
            // Dispose items.
            _DisposeItems();
        }


        //
        // Properties.
        //

        public TelvolixToday Parent
        {
            get { return m_aParent; }
        }


        public Rectangle Bounds
        {
            get { return m_tBounds; }
        }


        public Padding Padding
        {
            get { return m_tPadding; }
            set
            {
                // Padding is a value type, so this compares contents and skips a full relayout
                // when nothing changed.
                if (value != m_tPadding)
                {
                    m_tPadding = value;

                    // Without a parent the value is only stored, and it takes effect at the
                    // parent's next layout.
                    if (m_aParent != null)
                        m_aParent.Layout();
                }
            }
        }


        public int MinHeight
        {
            get { return m_nMinHeight; }
            set
            {
                if (value != m_nMinHeight)
                {
                    // Changing the minimum can change the group's height and so the position of
                    // every group below, which is why the parent relays out.
                    m_nMinHeight = value;

                    if (m_aParent != null)
                        m_aParent.Layout();
                }
            }
        }


        public bool Selectable
        {
            get { return m_fSelectable; }
            set { m_fSelectable = value; }
        }


        public bool Selected
        {
            get { return m_fSelected; }
            
            set
            {
                if (value != m_fSelected)
                {
                    // Only this group's bounds are repainted; nothing here clears the selection of
                    // other groups.
                    m_fSelected = value;
                    Invalidate();
                }
            }
        }


        public Icon Icon
        {
            get { return m_aIcon; }

            set
            {
                // Icon and image do not enter layout, so a change only repaints. Both are drawn at
                // the parent's IconLocation.
                if (value != m_aIcon)
                {
                    m_aIcon = value;
                    Invalidate();
                }

            }
        }


        public Image Image
        {
            get { return m_aImage; }

            set
            {
                if (value != m_aImage)
                {
                    m_aImage = value;
                    Invalidate();
                }
            }
        }
        
        
        /// <summary>
        /// Color.Empty means no fill. The colour is used only while the group is not selected,
        /// because selection fills with the parent's highlight colour.
        /// </summary>
        public Color BackColor
        {
            get { return m_tBackColor; }
            set
            {
                if (value != m_tBackColor)
                {
                    m_tBackColor = value;
                    Invalidate();
                }
            }
        }


        /// <summary>
        /// Color.Empty means no divider line is drawn.
        /// </summary>
        public Color DividerColor
        {
            get { return m_tDividerColor; }
            set
            {
                if (value != m_tDividerColor)
                {
                    m_tDividerColor = value;
                    Invalidate();
                }
            }
        }


        /// <summary>
        /// Pixels to inset the divider from the left edge; DividerRightIndent does the same from
        /// the right.
        /// </summary>
        public int DividerLeftIndent
        {
            get { return m_nDividerLeftIndent; }
            set
            {
                if (value != m_nDividerLeftIndent)
                {
                    m_nDividerLeftIndent = value;
                    Invalidate();
                }
            }
        }


        public int DividerRightIndent
        {
            get { return m_nDividerRightIndent; }
            set
            {
                if (value != m_nDividerRightIndent)
                {
                    m_nDividerRightIndent = value;
                    Invalidate();
                }
            }
        }


        public object Tag
        {
            get { return m_aTag; }
            set { m_aTag = value; }
        }


        public AccessibleObject AccessibilityObject
        {
            get
            {
                if (m_aAccObject == null)
                    m_aAccObject = new TelvolixTodayGroupAccessibleObject(this);

                return m_aAccObject;
            }
        }


        public string AccessibleName
        {
            get { return m_sAccessibleName; }
            set { m_sAccessibleName = value; }
        }

        
        /// <summary>
        /// Joins the accessible name and each item's non-empty description with line breaks. For
        /// example, name "Mail" and items "3 unread", "" and "Inbox" give "Mail", "3 unread" and
        /// "Inbox" on three lines. The result is never null.
        /// </summary>
        public string AccessibleDescription
        {
            get
            {
                string sDescription;
                string sText;

                sDescription = string.IsNullOrEmpty(m_sAccessibleName) ? string.Empty : m_sAccessibleName;

                foreach (TelvolixTodayItem aItem in m_vItems)
                {
                    sText = aItem.AccessibleDescription;

                    if (!string.IsNullOrEmpty(sText))
                    {
                        if (!string.IsNullOrEmpty(sDescription))
                            sDescription += Environment.NewLine;

                        sDescription += sText;
                    }

                }

                return sDescription; 
            }
        }


        public string AccessibleValue
        {
            get { return m_sAccessibleValue; }
            set { m_sAccessibleValue = value; }
        }


        public bool Focused
        {
            get
            {
                // Compared by reference against the parent's FocusedGroup, so a group without a
                // parent is never focused.
                return m_aParent != null && m_aParent.FocusedGroup == this; 
            }
        }


        //
        // Item management methods.
        // 

        public int ItemCount
        {
            get { return m_vItems.Count; }
        }


        /// <summary>
        /// A null item throws at SetParent. Adding the same item twice puts it in the list twice,
        /// each entry laid out separately.
        /// </summary>
        public void AddItem(TelvolixTodayItem aItem)
        {
            // The parent link is set first so the item's Today, fonts and RequestLayout resolve
            // through this group.
            aItem.SetParent(this); 
            m_vItems.Add(aItem);

            // Need to layout the parent to properly size this group.
            if (m_aParent != null)
                m_aParent.Layout(); 

            return; 
        }


        public void Clear()
        {
            // Items are detached and disposed, not just removed.
            _DisposeItems();

            if (m_aParent != null)
                m_aParent.Layout();
        }


        public TelvolixTodayItem GetItem(int nIndex)
        {
            // An index out of range returns null instead of throwing.
            if (nIndex >= 0 && nIndex < m_vItems.Count)
                return (TelvolixTodayItem)m_vItems[nIndex];
            else
                return null;
        }


        public TelvolixTodayItem GetItemAt(int x, int y)
        {
            // Coordinates are in the same space as the item bounds, the parent's client area, and
            // the first item in list order that contains the point wins.
            foreach (TelvolixTodayItem aItem in m_vItems)
            {
                if (aItem.Bounds.Contains(x, y))
                    return aItem;
            }

            return null;
        }


        //
        // Public methods.
        //

        public void Invalidate()
        {
            // Repaints only the bounds from the last layout; a detached group does nothing.
            if (m_aParent != null)
                m_aParent.Invalidate(m_tBounds); 
        }


        //
        // Overridable methods.
        //

        protected internal virtual void OnClick(EventArgs aEventArgs)
        {
			// Raise Click event.
			if (Click != null)
				Click(this, aEventArgs); 
        }


        //
        // Internal methods.
        //

        internal void SetParent(TelvolixToday aParent)
        {
            // The group does not add itself to the parent; the parent code calls this.
            m_aParent = aParent; 
        }


        /// <summary>
        /// Returns the group height and stores its bounds. For example, padding 4 on every side,
        /// MinHeight 30, w 200 and items of height 12 and 14 give items at x+4, y+4 and y+16 with
        /// width 192, hInner 8+26=34, hMinInner 8+30=38, and a height of 38. A detached group
        /// returns 0 and keeps its old bounds.
        /// </summary>
        internal int DoLayout(Graphics g, int x, int y, int w)
        {
            TelvolixTodayItem aItem;
            int i;
            int h;

            if (m_aParent == null)
                return 0;

            Point aIconLoc = m_aParent.IconLocation;

            int xInner = x + m_tPadding.Left;
            int yInner = y + m_tPadding.Top;
            int wInner = w - m_tPadding.Horizontal;
            int hMinInner = m_tPadding.Vertical + m_nMinHeight;
            // Vertical padding is counted once here, so the loop only adds item heights to it.
            int hInner = m_tPadding.Vertical;  // Initialize to vertical padding size.

            for (i = 0; i < m_vItems.Count; i++)
            {
                aItem = (TelvolixTodayItem)m_vItems[i];
                // Each item starts right where the previous one ended, and its own DoLayout
                // records its bounds.
                h = aItem.DoLayout(g, xInner, yInner, wInner);
                yInner += h;
                hInner += h; 
            }


            // Layout item is either the minimum height for the group, or
            // the height that contains all the inner items.
            h = Math.Max(hMinInner, hInner); 

            // Laid out the entire group. Store bounds.
            m_tBounds = new Rectangle(x, y, w, h);

            return h; 
        }


        internal int ItemLayoutWidth
        {
            get
            {
                // A detached group reports 0.
                if (m_aParent == null)
                    return 0; 

                // Matches the wInner that DoLayout gives items when the parent lays groups out at
                // its GroupLayoutWidth.
                return m_aParent.GroupLayoutWidth - m_tPadding.Horizontal;
            }
        }


        /// <summary>
        /// Draws in order: background, icon, image, items, focus rectangle, then divider, so later
        /// steps paint over earlier ones. It reads the parent's colours and IconLocation, so the
        /// group must be attached before it is painted selected or with an icon or image.
        /// </summary>
        internal void Paint(Graphics g, bool fFocused)
        {
            Rectangle aRect; 

            // Draw background for the group.
            if (m_fSelected)
            {
                // Fill background rect.
                SolidBrush aBrush = new SolidBrush(m_aParent.HighlightColor);
                // Selection takes priority over BackColor and fills the whole bounds with the
                // parent's HighlightColor.
                aRect = m_tBounds;
                g.FillRectangle(aBrush, aRect);
                aBrush.Dispose();

                // Draw border.
                if (!m_aParent.HighlightBorderColor.IsEmpty)
                {
                    Pen aBorderPen = new Pen(m_aParent.HighlightBorderColor);
                    // Width and height are reduced by one because DrawRectangle covers the pixel
                    // at the right and bottom edge; without this the border would fall outside the
                    // bounds.
                    g.DrawRectangle(aBorderPen, m_tBounds.X, m_tBounds.Y, m_tBounds.Width - 1, m_tBounds.Height - 1);
                    aBorderPen.Dispose();
                }
            }
            else if (!m_tBackColor.IsEmpty)
            {
                // Reached only when the group is not selected and has a non-empty BackColor.
                SolidBrush aBrush = new SolidBrush(m_tBackColor);
                g.FillRectangle(aBrush, m_tBounds);
                aBrush.Dispose();
            }


            // Draw icon.
            if (m_aIcon != null)
                g.DrawIcon(m_aIcon, m_tBounds.X + m_aParent.IconLocation.X, m_tBounds.Y + m_aParent.IconLocation.Y);

            // Draw image.
            if (m_aImage != null)
                g.DrawImage(m_aImage, m_tBounds.X + m_aParent.IconLocation.X, m_tBounds.Y + m_aParent.IconLocation.Y, m_aImage.Width, m_aImage.Height);


            // Draw items.
            foreach (TelvolixTodayItem aItem in m_vItems)
                aItem.OnPaint(g, m_fSelected);


			// Draw focus rectangle around the entire group.
			if (fFocused)
			{
                aRect = m_tBounds;
                // Negative values shrink the rectangle on every side by one unit scaled through
                // TelvolixDC, so the focus outline sits inside the group bounds.
                aRect.Inflate(TelvolixDC.ScaleX(-1), TelvolixDC.ScaleY(-1));
                ControlPaint.DrawFocusRectangle(g, aRect);
			}


			// Draw divider.
			if (!m_tDividerColor.IsEmpty)
			{
				// The divider is one scaled unit tall and sits on the last row of the bounds. For
				// example, bounds x 0 and width 200 with indents 10 and 20 give a line from x 10
				// that is 170 wide. It is drawn last, so it stays above items that reach the
				// bottom.
				float hLine = TelvolixDC.ScaleY(1);
				RectangleF aDivider = new RectangleF(
						m_tBounds.X + m_nDividerLeftIndent,
						m_tBounds.Bottom - hLine,
						m_tBounds.Width - m_nDividerLeftIndent - m_nDividerRightIndent,
						hLine); 
					
				Brush aBrush = new SolidBrush(m_tDividerColor);
				g.FillRectangle(aBrush, aDivider);
				aBrush.Dispose();
			}
        }


        IEnumerator IEnumerable.GetEnumerator()
        {
            // Yields items in the order they were added.
            return m_vItems.GetEnumerator(); 
        }


        //
        // Private methods.
        //

        private void _DisposeItems()
        {
            // Examine items.
            foreach (TelvolixTodayItem aItem in m_vItems)
            {
                // The parent link is cleared before disposal, so the disposed item no longer
                // resolves Today or requests layout.
                aItem.SetParent(null);
                aItem.Dispose();
            }

            // Clear the collection.
            m_vItems.Clear();
        }
    }


    /// <summary>
    /// Provides accessibility for <see cref="TelvolixTodayGroup"/>s.
    /// </summary>
    public class TelvolixTodayGroupAccessibleObject : AccessibleObject
    {
        //
        // Members.
        //

        private TelvolixTodayGroup m_aGroup;


        //
        // Construction/destruction.
        //

        internal TelvolixTodayGroupAccessibleObject(TelvolixTodayGroup aGroup)
        {
            // Keeps only the group and reads every value from it live, so the results follow the
            // group's current state.
            m_aGroup = aGroup;
        }


        //
        // Properties.
        //

        public override Rectangle Bounds
        {
            get
            {
                TelvolixToday aParent;

                aParent = m_aGroup.Parent; 

                // A detached group has no screen position and reports an empty rectangle.
                if (aParent == null)
                    return Rectangle.Empty;

                // Accessibility clients work in screen coordinates, so the client-area bounds are
                // converted through the parent control.
                return aParent.RectangleToScreen(m_aGroup.Bounds); 
            }
        }


        public override string DefaultAction
        {
            get
            {
                TelvolixToday aParent = m_aGroup.Parent;

                // The action text comes from the parent control and is null when the group is
                // detached.
                if (aParent != null)
                    return aParent.AccessibleDefaultActionDescription;

                return null; 
            }
        }


        public override string Name
        {
            get { return m_aGroup.AccessibleName; }
            // The assigned value is discarded; the name is always read from the group.
            set { } // No support for setting this.
        }

        
        public override string Description
        {
            get { return m_aGroup.AccessibleDescription; }
        }


        public override string Value
        {
            get { return m_aGroup.AccessibleValue; }
            set { } // No support for setting this.
        }


        public override AccessibleObject Parent
        {
            get
            {
                TelvolixToday aParent = m_aGroup.Parent;

                if (aParent != null)
                    return aParent.AccessibilityObject; 

                return null; 
            }
        }


        /// <summary>
        /// Each group is presented to accessibility clients as one list item of the parent control.
        /// </summary>
        public override AccessibleRole Role
        {
            get { return AccessibleRole.ListItem; }
        }


        public override AccessibleStates State
        {
            get
            {
                AccessibleStates aStates;

                // Focusable and Selectable are always reported, whatever the group's Selectable
                // property holds.
                aStates = AccessibleStates.Focusable | AccessibleStates.Selectable;

                if (m_aGroup.Focused)
                    aStates |= AccessibleStates.Focused;

                if (m_aGroup.Selected)
                    aStates |= AccessibleStates.Selected;

                return aStates; 
            }
        }


        //
        // Public methods.
        //

        public override void DoDefaultAction()
        {
            TelvolixToday aParent;
            int nIndex;

            aParent = m_aGroup.Parent;
            if (aParent == null)
                return;

            // The parent's index for this group is passed to its ActivateItem, the same path that
            // group activation takes.
            nIndex = aParent.GetIndex(m_aGroup);
            aParent.ActivateItem(nIndex,true); 
        }

        
        public override AccessibleObject GetFocused()
        {
            return m_aGroup.Focused ? this : null; 
        }


        public override AccessibleObject GetSelected()
        {
            return m_aGroup.Selected ? this : null; 
        }


        public override AccessibleObject HitTest(int x, int y)
        {
            TelvolixToday aParent;

            aParent = m_aGroup.Parent;
            if (aParent == null)
                return null;

            // The point arrives in screen coordinates, so the group bounds are converted before
            // the test.
            if (aParent.RectangleToScreen(m_aGroup.Bounds).Contains(x, y))
                return this;

            return null; 
        }


        public override AccessibleObject Navigate(AccessibleNavigation nNavDir)
        {
            TelvolixToday aParent;
            int nIndex;

            aParent = m_aGroup.Parent;
            if (aParent == null)
                return null; 

            nIndex = aParent.GetIndex(m_aGroup);

            // Down and Next map to the parent's NextGroup, Up and Previous map to PreviousGroup,
            // and any other direction gives no target. A negative result means no neighbour and
            // returns null.
            switch (nNavDir)
            {
                case AccessibleNavigation.Down:
                case AccessibleNavigation.Next:
                    nIndex = aParent.NextGroup(nIndex);
                break; 

                case AccessibleNavigation.Up:
                case AccessibleNavigation.Previous:
                    nIndex = aParent.PreviousGroup(nIndex);
                break; 

                default:
                    nIndex = -1;
                break;
            }

            if (nIndex >= 0)
                return aParent[nIndex].AccessibilityObject; 
            else
                return null; 
        }


        public override void Select(AccessibleSelection nFlags) 
        {
            TelvolixToday aParent;

            aParent = m_aGroup.Parent;
            if (aParent == null)
                return;

            // TakeFocus and TakeSelection are checked separately, so one call may do both; any
            // other selection flags are ignored.
            if ((nFlags & AccessibleSelection.TakeFocus) != 0)
                aParent.FocusedGroup = m_aGroup; 

            if ((nFlags & AccessibleSelection.TakeSelection) != 0)
                aParent.SelectGroup(aParent.GetIndex(m_aGroup)); 
        }
    }



    /// <summary>
    /// An item holding one block of text that wraps to the item width. Its height depends on the
    /// text and the font, so changes to them relayout, while ForeColor only repaints.
    /// </summary>
    public class TelvolixTodayInfoItem : TelvolixTodayItem
    {
        //
        // Members.
        //

        private Font m_aTextFont;
        private string m_sText;
        private Color m_tForeColor;



        //
        // Properties.
        //

        public Font Font
        {
            get
            {
                // Uses the item's own font, then the parent control's font, then
                // TelvolixShell.RegularFont when the item is not attached.
                if (m_aTextFont != null)
                    return m_aTextFont;

                // Inherit the font of the parent.
                TelvolixToday aParent = Today;
                if (aParent != null)
                    return aParent.Font;

                // Default just in case.
                return TelvolixShell.RegularFont;
            }

            set
            {
                if (value != m_aTextFont)
                {
                    m_aTextFont = value;
                    RequestLayout();
                }
            }
        }


        public string Text
        {
            get { return m_sText; }

            set
            {
                if (value != m_sText)
                {
                    m_sText = value;
                    RequestLayout();
                }
            }
        }


        public Color ForeColor
        {
            get { return m_tForeColor; }

            set
            {
                if (value != m_tForeColor)
                {
                    m_tForeColor = value;
                    Invalidate();
                }
            }
        }


        //
        // Overridables from base class.
        //

        internal override int OnLayout(Graphics g, int x, int y, int w)
        {
            // w includes padding.
            w -= Padding.Horizontal;

            // Measure the string.
            SizeF aSize = g.MeasureString(m_sText, Font, w, StringFormat.GenericTypographic);

            // Calculate the height.
            return (int)Math.Ceiling(aSize.Height) + Padding.Vertical;
        }


        /// <summary>
        /// The base call fills the background first, under the text. The text rectangle is the
        /// bounds minus padding, the same width OnLayout measured with, so wrapping matches the
        /// measured height.
        /// </summary>
        internal override void OnPaint(Graphics g, bool fSelected)
        {
            base.OnPaint(g, fSelected);

            TelvolixToday aParent = Today;
            Rectangle tBounds = Bounds;
            Rectangle aTextRect = new Rectangle(
                tBounds.X + Padding.Left,
                tBounds.Y + Padding.Top,
                tBounds.Width - Padding.Horizontal,
                tBounds.Height - Padding.Vertical);


            // Null or empty text draws only the background.
            if (!string.IsNullOrEmpty(m_sText))
            { 
                Color aColor = ForeColor;
                // When the group is selected, the parent's HighlightTextColor replaces ForeColor
                // unless that highlight colour is empty.
                if (fSelected)
                {
                    if (!aParent.HighlightTextColor.IsEmpty)
                        aColor = aParent.HighlightTextColor;
                }
                Brush aTextBrush = new SolidBrush(aColor);

                // Draw text.
                g.DrawString(m_sText, Font, aTextBrush, aTextRect, StringFormat.GenericTypographic);

                // Cleanup.
                aTextBrush.Dispose();
            }
        }


        internal override string AccessibleDescription
        {
            // May be null or empty; the group's description skips such items.
            get { return m_sText; }
        }
    }



    /// <summary>
    /// Base for every item: holds padding, background, bounds and the Click event. Subclasses
    /// supply the height through OnLayout and the AccessibleDescription, and may extend OnPaint.
    /// </summary>
    public abstract class TelvolixTodayItem
    {
        //
        // Events.
        //

        public event EventHandler Click;


        //
        // Members.
        //

        private TelvolixTodayGroup m_aParent;
        private Padding m_tPadding;
        private Color m_tBackColor;
        private object m_aTag;
        /// <summary>
        /// Set only by DoLayout. The width is the full width passed in, padding included.
        /// </summary>
        private Rectangle m_tBounds;


        //
        // Properties.
        //

        public TelvolixTodayGroup Parent
        {
            get { return m_aParent; }
        }


        /// <summary>
        /// Called by the group's AddItem and cleared to null when the group disposes its items.
        /// </summary>
        internal void SetParent(TelvolixTodayGroup aParent)
        {
            m_aParent = aParent;
        }


        public Padding Padding
        {
            get { return m_tPadding; }
            set
            {
                // Padding changes the item height, so the whole control is relaid out.
                if (value != m_tPadding)
                {
                    m_tPadding = value;
                    RequestLayout();
                }
            }
        }


        public Color BackgroundColor
        {
            get { return m_tBackColor; }
            set
            {
                if (value != m_tBackColor)
                {
                    // Color.Empty means the base OnPaint fills nothing.
                    m_tBackColor = value;
                    Invalidate();
                }
            }
        }


        public object Tag
        {
            get { return m_aTag; }
            set { m_aTag = value; }
        }


        public Rectangle Bounds
        {
            get { return m_tBounds; }
        }


        //
        // Public methods.
        //

        public void Invalidate()
        {
            TelvolixToday aParent = Today;

            // Goes through the group to the control; a detached item does nothing.
            if (aParent != null)
                aParent.Invalidate(m_tBounds); 
        }


        public bool Clickable
        {
            // True exactly when Click has at least one handler; text items use this to decide
            // whether to underline while hot.
            get { return Click != null; }
        }


        //
        // Internal properties.
        //

        protected TelvolixToday Today
        {
            get
            {
                // Null when either the item's group or the group's parent is missing.
                if (m_aParent != null)
                    return m_aParent.Parent;

                return null; 
            }
        }


        //
        // Overridable methods.
        //

        internal abstract int OnLayout(Graphics g, int x, int y, int w);


        /// <summary>
        /// The one place item bounds are set: x, y and w pass straight through and only the height
        /// comes from the override.
        /// </summary>
        internal int DoLayout(Graphics g, int x, int y, int w)
        {
            int h; 

            h = OnLayout(g, x, y, w);

            m_tBounds = new Rectangle(x, y, w, h);

            return h; 
        }


        protected void RequestLayout()
        {
            // Changing one item's height moves everything below it, so the whole control is laid
            // out again.
            TelvolixToday aParent = Today;

            if (aParent != null)
                aParent.Layout();
        }


        internal int LayoutWidth
        {
            get
            {
                if (m_aParent == null)
                    return 0;

                // A detached item reports 0.
                return m_aParent.ItemLayoutWidth;
            }
        }


        /// <summary>
        /// The default does nothing; the group calls it when clearing or disposing its items.
        /// </summary>
        internal virtual void Dispose()
        {}


        protected internal virtual void OnClick(EventArgs aEventArgs)
        {
			// Raise Click event.
			if (Click != null)
				Click(this, aEventArgs); 
        }
     
        internal virtual void OnPaint(Graphics g, bool fSelected)
        {
            // Subclasses call this first, so the fill lies under their text.
            if (!m_tBackColor.IsEmpty)
            {
                Brush aBrush = new SolidBrush(m_tBackColor);
                g.FillRectangle(aBrush, m_tBounds);
                aBrush.Dispose();
            }
        }


        internal abstract string AccessibleDescription
        {
            get;
        }
    }


    /// <summary>
    /// A single-line row with left-aligned text and right-aligned text sharing one rectangle. The
    /// height comes from font metrics only, so text changes just repaint while font changes
    /// relayout.
    /// </summary>
    public class TelvolixTodayTextItem : TelvolixTodayItem
    {
        //
        // Members.
        //

        private Font m_aLeftFont;
        private string m_sLeftText;
        private Color m_tLeftForeColor;
        private Font m_aRightFont;
        private string m_sRightText;
        private Color m_tRightForeColor;



        //
        // Properties.
        //

        public Font LeftFont
        {
            get
            {
                // Same fallback as the info item: own font, then parent font, then
                // TelvolixShell.RegularFont.
                if (m_aLeftFont != null)
                    return m_aLeftFont;

                // Inherit the font of the parent.
                TelvolixToday aParent = Today;
                if (aParent != null)
                    return aParent.Font;

                // Default just in case.
                return TelvolixShell.RegularFont;
            }

            set
            {
                if (value != m_aLeftFont)
                {
                    m_aLeftFont = value;
                    RequestLayout();
                }
            }
        }


        public string LeftText
        {
            get { return m_sLeftText; }

            set
            {
                if (value != m_sLeftText)
                {
                    // Row height does not depend on the text, so invalidating is enough here.
                    m_sLeftText = value;
                    Invalidate();
                }
            }
        }


        public Color LeftForeColor
        {
            get { return m_tLeftForeColor; }

            set
            {
                if (value != m_tLeftForeColor)
                {
                    m_tLeftForeColor = value;
                    Invalidate();
                }
            }
        }


        public Font RightFont
        {
            get
            {
                if (m_aRightFont != null)
                    return m_aRightFont;

                // Inherit the font of the parent.
                TelvolixToday aParent = Today;
                if (aParent != null)
                    return aParent.Font;

                // Default just in case.
                return TelvolixShell.RegularFont;
            }

            set
            {
                if (value != m_aRightFont)
                {
                    m_aRightFont = value;
                    RequestLayout();
                }
            }
        }


        public string RightText
        {
            get { return m_sRightText; }

            set
            {
                if (value != m_sRightText)
                {
                    m_sRightText = value;
                    Invalidate();
                }
            }
        }


        public Color RightForeColor
        {
            get { return m_tRightForeColor; }

            set
            {
                if (value != m_tRightForeColor)
                {
                    m_tRightForeColor = value;
                    Invalidate();
                }
            }
        }


        //
        // Overridables from base class.
        //

        internal override int OnLayout(Graphics g, int x, int y, int w)
        {
            // Heights come from measuring "X" in each font, so the row fits the taller font
            // whatever the text. For example, 14.2 and 16.7 round up to 15 and 17, and padding 2
            // top and 2 bottom gives 21.
            int hLeft = (int)Math.Ceiling(g.MeasureString("X", LeftFont).Height);
            int hRight = (int)Math.Ceiling(g.MeasureString("X", RightFont).Height);

            return Math.Max(hLeft, hRight) + Padding.Vertical; 
        }


        internal override void OnPaint(Graphics g, bool fSelected)
        {
            base.OnPaint(g, fSelected);


            TelvolixToday aParent = Today;
            Rectangle tBounds = Bounds;
            Rectangle aTextArea = new Rectangle(
                    tBounds.X + Padding.Left,
                    tBounds.Y + Padding.Top,
                    tBounds.Width - Padding.Horizontal,
                    tBounds.Height - Padding.Vertical); 

            Color aForeColor;
            Brush aTextBrush;

            // Stays zero when the text is empty, so the other side can use the full width.
            Size tLeftTextSize = new Size();
            Size tRightTextSize = new Size();

            if (!string.IsNullOrEmpty(m_sLeftText))
                tLeftTextSize = Size.Ceiling(g.MeasureString(m_sLeftText, LeftFont, int.MaxValue, StringFormat.GenericTypographic));

            if (!string.IsNullOrEmpty(m_sRightText))
                tRightTextSize = Size.Ceiling(g.MeasureString(m_sRightText, RightFont, int.MaxValue, StringFormat.GenericTypographic));

            // Draw left text.
            if (!string.IsNullOrEmpty(m_sLeftText))
            {
                // Replaced by an underlined copy while this item is the parent's HotItem and has
                // Click handlers.
                Font aLeftFont = LeftFont;

                // Underline the hot item.
                if (Today.HotItem == this && this.Clickable)
                    aLeftFont = new Font(aLeftFont, aLeftFont.Style | FontStyle.Underline); 

                string sText;
                // The left text gets the area width minus the right text width before
                // TelvolixGraphics.TruncateText fits it. For example, an area of 200 and right
                // text of 60 leave 140.
                sText = TelvolixGraphics.TruncateText(g, m_sLeftText, aLeftFont, aTextArea.Width - tRightTextSize.Width, true);

                // If fitting leaves nothing, the left text is not drawn.
                if (!string.IsNullOrEmpty(sText))
                {
                    // An empty LeftForeColor falls back to the parent's ForeColor, and a non-empty
                    // HighlightTextColor overrides either while selected.
                    aForeColor = m_tLeftForeColor.IsEmpty ? aParent.ForeColor : m_tLeftForeColor;
                    if (fSelected)
                    {
                        if (!aParent.HighlightTextColor.IsEmpty)
                            aForeColor = aParent.HighlightTextColor;
                    }
                    aTextBrush = new SolidBrush(aForeColor);

                    // Draw left text.
                    g.DrawString(sText, aLeftFont, aTextBrush, aTextArea, StringFormat.GenericTypographic);

                    // Cleanup.
                    aTextBrush.Dispose();
                }
            }


            // Draw right text.
            if (!string.IsNullOrEmpty(m_sRightText))
            {
                Font aRightFont = RightFont;

                // Same colour rules as the left text: own colour, then parent ForeColor, with the
                // highlight colour replacing it while selected.
                aForeColor = m_tRightForeColor.IsEmpty ? aParent.ForeColor : m_tRightForeColor;
                if (fSelected)
                {
                    if (!aParent.HighlightTextColor.IsEmpty)
                        aForeColor = aParent.HighlightTextColor;
                }
                
                // A copy of the typographic format with Far alignment makes the right text end at
                // the right edge of the text area. The right text is not truncated; room for it
                // was taken from the left text.
                StringFormat aFormat = new StringFormat(StringFormat.GenericTypographic);
                aFormat.Alignment = StringAlignment.Far;
                aTextBrush = new SolidBrush(aForeColor);

                // Draw right text.
                g.DrawString(m_sRightText, aRightFont, aTextBrush, aTextArea, aFormat);

                // Cleanup.
                aTextBrush.Dispose();
            }
        }


        internal override string AccessibleDescription
        {
            get
            {
                // For example, "Inbox" and "5" give "Inbox 5". If one side is empty the other is
                // returned alone, and if both are empty the right text, null or empty, is
                // returned.
                if (string.IsNullOrEmpty(m_sLeftText))
                    return m_sRightText;
                else if (string.IsNullOrEmpty(m_sRightText))
                    return m_sLeftText;
                else
                    return m_sLeftText + " " + m_sRightText;
            }
        }
    }
}
