/*
 * A horizontal toolbar of toggle items, each showing an icon, a title and an optional badge;
 * SetSelected marks one item, by identifier, as selected and all the others as not.
 * AddLeftToolBarItem stores items in a dictionary by identifier and wraps the caller's click
 * handler so the selection changes first. Layout sets widths from the items' own measurements.
 * When the full widths fit, spare space is shared out; otherwise unselected items shrink to icon
 * only and the selected one takes what is left. Each item forwards state and clicks to an inner
 * NSButton whose custom cell draws the icon, draws the title unless minimised, and supplies the
 * widths Layout relies on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using CoreGraphics;
using Foundation;
using Galvira.AppBase;
using Galvira.Forms;
using Galvira.Forms.Elements;
using Galvira.Mac;

namespace Galvira.MacBackingShared
{
    public class SelectionToolbar : View
    {
        //Margin between an item and the next item
        const float MARGIN = 12;
        //Indent for text content
        const float PADDING = 4;
        //Lead In and Lead Out of the item.  One Indent will be at the start, and one at the end = 2 * HMARGIN
        const float HMARGIN = 24;

        /// <summary>
        /// Toolbar and item height, and the item width used before Layout sizes the items.
        /// </summary>
        const float HEIGHT = 48;
        const float WIDTHITEM = 150;

        //New Item positions - left or right
        nfloat m_fNewItemPostionLeft = 0;
        /// <summary>
        /// Next x for AddItemLeft and AddItemRight; 0 means no item has been placed on that side
        /// yet.
        /// </summary>
        nfloat m_fNewItemPostionRight = 0;

        /// <summary>
        /// Items by identifier; SetSelected, SetBadgeText and Layout all work from this dictionary.
        /// </summary>
        Dictionary <string, HSelectionToolBarItem> m_vButtons = new Dictionary<string, HSelectionToolBarItem>();

        /// <summary>
        /// Backgrounds for the selected item and for the others, applied by SetSelected.
        /// </summary>
        public NSColor SelectionColor = AppTheme.Shiny.ColorBackground;
		public NSColor UnSelectionColor = AppTheme.Shiny.ColorTextPrimary;

        //Create a toolbarview; the buttons are added later.
		public SelectionToolbar()
		{
            // Starts 1300 points wide; after that the width follows the parent through the
            // autoresizing mask.
            Frame = new CGRect(0, 0, 1300, SelectionToolbar.HEIGHT);

            //Resize according to parent, keep fixed on top
            AutoresizesSubviews = true;
            AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MinYMargin;
		}

		/// <summary>
		/// Setting keeps the frame's origin and height and changes only the width; Layout compares
		/// the item widths against this value.
		/// </summary>
		public nfloat Width
		{
			set {
                var aFrame = Frame;
                aFrame.Width = value;
                Frame = aFrame;
            }
			get {
                return Frame.Width;
            }
		}

        public void Clear()
        {
            // Returns the toolbar to its empty state: every subview goes, both insertion positions
            // return to the unplaced 0, and identifiers can be used again.
            foreach(NSView view in Subviews)
            {
                view.RemoveFromSuperview();
            }
            m_fNewItemPostionLeft = 0;
            m_fNewItemPostionRight = 0;
            m_vButtons.Clear();
        }

        public HSelectionToolBarItem AddLeftToolBarItem(string sIdentifer, string sTitle, NSImage aImage, EventHandler OnClick, NSImage? aAlternativeImage = null)
        {
            // Items start without a badge; SetBadgeText adds one later.
            var aButton = new HSelectionToolBarItem(aImage, sTitle, null);

            if (aAlternativeImage != null)
            {
                aButton.AlternativeImage = aAlternativeImage;
            }
            //An example of adding code to an existing event-handler.
            aButton.Activated += delegate (object? sender, EventArgs e)
            {
                // Selection is updated before the caller's handler runs, so that handler already
                // sees the new state.
                SetSelected(sIdentifer);
                OnClick(sender, e);
            };

            // Dictionary.Add throws on a duplicate identifier, before the view is added.
            m_vButtons.Add(sIdentifer, aButton);

            AddItemLeft(aButton);

            return aButton;
        }

        /// <summary>
        /// Widths come only from each item's FullWidth and MinWidth; positions set by AddItemLeft
        /// are overwritten, because each pass starts at x = 0.
        /// </summary>
        public override void Layout()
        {
            if (m_vButtons.Count > 0)
            {
                nfloat fTotalWidth = 0;
                // Items are placed in the order the dictionary enumerates them.
                HSelectionToolBarItem[] vItems = new HSelectionToolBarItem[m_vButtons.Values.Count];
                m_vButtons.Values.CopyTo(vItems, 0);
                foreach (var item in vItems)
                {
                    fTotalWidth += item.FullWidth;
                }

                // A total exactly equal to Width takes the compacted branch.
                if(fTotalWidth < Width)
                {
                    //All items fit, so all get their full size, and the rest is shared
                    nfloat fBonusPerItem = (nfloat)Math.Floor((Width - fTotalWidth) / vItems.Length);
                    // Example: Width 600 with full widths 100, 120 and 130 leaves 250; each item
                    // gets floor(250 / 3) = 83 and the last also gets 600 - 350 - 249 = 1, giving
                    // 183, 203 and 214, which sum to 600.
                    nfloat fLastItemBonus = Width - fTotalWidth - (vItems.Length * fBonusPerItem);

                    nfloat fPosition = 0;
                    for(int i = 0; i < vItems.Length ; i ++)
                    {
                        HSelectionToolBarItem item = vItems[i];
                        nfloat fWitdh = item.FullWidth + fBonusPerItem;
                        if(i == vItems.Length - 1)
                        {
                            fWitdh += fLastItemBonus;
                        }
                        // Undoes any earlier compaction so the title is drawn again.
                        item.Minimised = false;
                        item.SetFrameSize(new CGSize(fWitdh, item.Frame.Height));
                        item.SetFrameOrigin(new CGPoint(fPosition, item.Frame.Y));
                        fPosition += fWitdh;
                    }
                }
                else
                {
                    //Some items don't fit
                    //The selected item gets the remaining width, the others are compacted.
                    nfloat fFitWitdh = 0;
                    foreach (var item in vItems)
                    {
                        if(item.State != NSCellStateValue.On)
                        {
                            fFitWitdh += item.MinWidth;
                        }

                    }
                    // Example: Width 300 and three items with no badge and 24-point icons, each
                    // with MinWidth 12 + 24 + 12 = 48; the two unselected ones take 96 and the
                    // selected one gets 204. If no item is On, every item is minimised and the
                    // remaining width stays empty.
                    nfloat fRemainingWidth = Width - fFitWitdh;

                    nfloat fPosition = 0;
                    foreach (var item in vItems)
                    {
                        if (item.State != NSCellStateValue.On)
                        {
                            nfloat fWidth = item.MinWidth;
                            
                            item.Minimised = true;
                            item.SetFrameSize(new CGSize(fWidth, item.Frame.Height));
                            item.SetFrameOrigin(new CGPoint(fPosition, item.Frame.Y));
                            fPosition += fWidth;
                        }
                        else
                        {
                            item.Minimised = false;
                            item.SetFrameSize(new CGSize(fRemainingWidth, item.Frame.Height));
                            item.SetFrameOrigin(new CGPoint(fPosition, item.Frame.Y));
                            fPosition += item.Frame.Width;
                        }
                    }
                }
            }
            base.Layout();
        }

        void AddItemLeft(NSView aView)
        {
            // The first left item starts HMARGIN in from the left edge, and each further one
            // follows right after the previous item's current width.
            if (m_fNewItemPostionLeft == 0)
            {
                m_fNewItemPostionLeft = SelectionToolbar.HMARGIN;
            }

            aView.SetFrameOrigin(new CGPoint(m_fNewItemPostionLeft, 0));
            base.AddSubview(aView);

            m_fNewItemPostionLeft += (aView.Frame.Width);
        }

        void AddItemRight(NSView aView)
        {
            if (m_fNewItemPostionRight == 0)
            {
                // Right-side items stack leftwards from HMARGIN inside the right edge, so each new
                // one sits to the left of the previous one.
                m_fNewItemPostionRight = Frame.Width - SelectionToolbar.HMARGIN;
            }

            m_fNewItemPostionRight -= aView.Frame.Width;
            aView.SetFrameOrigin(new CGPoint(m_fNewItemPostionRight, 0));

            //Resize according to parent, fixed margins:
            aView.AutoresizingMask = NSViewResizingMask.MinXMargin;
            base.AddSubview(aView);
        }

        public void SetSelected(string sIdentifer)
        {
            // Every item is visited, so an identifier that matches no item leaves all of them
            // unselected.
            foreach (string key in m_vButtons.Keys)
            {
                bool bIsSelected = (key == sIdentifer);
                HSelectionToolBarItem aButton = m_vButtons[key];
                aButton.BackgroundColor = bIsSelected ? SelectionColor : UnSelectionColor;
                aButton.State = bIsSelected ? NSCellStateValue.On : NSCellStateValue.Off;
                // Both border-side fields default to all four sides, so selected and unselected
                // borders differ only when those fields are changed.
                aButton.DrawBorders = bIsSelected ? aButton.SelectionBorderSides : aButton.UnSelectionBorderSides;
            }
            // The compacted layout depends on which item is On, so widths must be recomputed.
            NeedsLayout = true;
        }

        public void SetBadgeText(string sIdentifer, string sBadgeText)
        {
            // An identifier that matches no item changes nothing.
            foreach (string key in m_vButtons.Keys)
            {
                if (key == sIdentifer)
                {
                    m_vButtons[key].SetBadgeText(sBadgeText);
                }
            }
            // Only a redraw is requested here; the new badge size reaches the toolbar widths
            // through FullWidth and MinWidth on the next layout pass.
            SetNeedsDisplayInRect(Frame);
        }

        /// <summary>
        /// One toolbar entry: an NSButton that fills the item, with a BadgeView placed over it; its
        /// widths come from the button's ButtonCell.
        /// </summary>
        public class HSelectionToolBarItem : View
        {
            private NSButton m_aButton;

            private BadgeView m_aBadgeView;

            private const float BADGEDIAMETER = 16;

            /// <summary>
            /// Starts at WIDTHITEM by HEIGHT; the toolbar's Layout resizes it later.
            /// </summary>
            public HSelectionToolBarItem(NSImage buttonImage, string sTitle, string? sBadgeText) : base(new CGRect(0, 0, WIDTHITEM, HEIGHT))
            {
                m_aButton = _CreateButton(buttonImage, sTitle);
                m_aButton.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MaxXMargin;
                m_aButton.AutoresizesSubviews = true;
                base.AddSubview(m_aButton);
                m_aButton.SizeToFit();

                m_aBadgeView = _CreateCircleView();
                base.AddSubview(m_aBadgeView);
                // A null badge text hides the badge from the start.
                SetBadgeText(sBadgeText);
            }

            /// <summary>
            /// Handlers are attached to the inner button, so they fire on its clicks.
            /// </summary>
            public event EventHandler Activated
            {
                add { m_aButton.Activated += value; }
                remove { m_aButton.Activated -= value; }

            }

            public NSCellStateValue State
            {
                get
                {
                    return m_aButton.State;
                }
                set
                {
                    m_aButton.State = value;
                }
            }
            public NSImage AlternativeImage
            {
                get
                {
                    return m_aButton.AlternateImage;
                }
                set
                {
                    m_aButton.AlternateImage = value;
                }
            }

            public BorderSides SelectionBorderSides = BorderSides.Top | BorderSides.Left | BorderSides.Right | BorderSides.Bottom;
			public BorderSides UnSelectionBorderSides = BorderSides.Top | BorderSides.Left | BorderSides.Right | BorderSides.Bottom;

			private NSButton _CreateButton(NSImage buttonImage, string sTitle)
            {
                NSFont aFont = AppTheme.Brand.GetFont(AppThemeFonts.Book16, NSFontWeight.Regular);

                // This initial frame is inset by the margins; _Layout later makes the button fill
                // the whole item.
                NSButton aButton = new NSButton(new CGRect(MARGIN, 0, WIDTHITEM - 2 * MARGIN - 2 * PADDING, HEIGHT));
                aButton.BezelStyle = NSBezelStyle.RoundRect;
                aButton.SetButtonType(NSButtonType.Toggle);
                aButton.ImagePosition = NSCellImagePosition.ImageLeft;
                // The custom cell replaces the default one, and the following property sets apply
                // to it; the width and minimise members cast the cell back to ButtonCell.
                aButton.Cell = new ButtonCell();

                aButton.Image = Image.TintImage(buttonImage, AppTheme.Shiny.ColorTextSecondary);
                aButton.AlternateImage = Image.TintImage(buttonImage, AppTheme.Shiny.ColorTextSecondary);
                aButton.IgnoresMultiClick = true;
                aButton.Bordered = false;
                aButton.ToolTip = sTitle;
                aButton.Font = aFont;
                aButton.Alignment = NSTextAlignment.Left;

                NSMutableParagraphStyle aMutPar = new NSMutableParagraphStyle();
                aMutPar.LineBreakMode = NSLineBreakMode.TruncatingTail;

                // Objects and keys pair by position: color with foreground color, paragraph style
                // with paragraph style, font with font.
                List<NSObject> aList1 = new List<NSObject>()
                {
                   AppTheme.Shiny.ColorTextMinusAmount,
                   aMutPar,
                   aFont

                };

                List<NSObject> aKeysList = new List<NSObject>()
                {
                    NSStringAttributeKey.ForegroundColor,
                    NSStringAttributeKey.ParagraphStyle,
                    NSStringAttributeKey.Font
                
                };
                NSDictionary aKeyValuePair = NSDictionary.FromObjectsAndKeys(aList1.ToArray(), aKeysList.ToArray());

                // The attributed title truncates its tail when space is short, but the custom cell
                // draws the Title string itself with its own font and color attributes.
                aButton.AttributedTitle = new NSAttributedString(sTitle, aKeyValuePair);
            return aButton;
            }

            BadgeView _CreateCircleView()
            {
                BadgeView aCircle = new BadgeView();
                // A starting spot only; _Layout moves the badge so it follows the icon or the
                // title.
                aCircle.SetFrameOrigin(new CGPoint(WIDTHITEM - 2 * MARGIN, 0));
                aCircle.BackgroundColor = AppTheme.Shiny.ColorBrandingAccent;
                aCircle.TextColor = AppTheme.Shiny.ColorBrandingAccentText;
                return aCircle;
            }

            public void SetBadgeText(String? sValue)
            {
                // Null or empty hides the badge, and a hidden badge counts as zero width in
                // _Layout, FullWidth and MinWidth.
                if (string.IsNullOrEmpty(sValue))
                {
                    m_aBadgeView.Hidden = true;
                }
                else
                {
                    m_aBadgeView.Hidden = false;
                    m_aBadgeView.StringValue = sValue;
                    m_aBadgeView.SizeToFit();
                }
                // Repositions at once so the badge frame matches its new size without waiting for
                // a layout pass.
                _Layout();
            }

            public override void Layout()
            {
                _Layout();
                base.Layout();
            }

            /// <summary>
            /// The button always fills the item's width at toolbar height, and the badge is
            /// centered vertically. When minimised, the badge sits right after the icon, for
            /// example at 12 + 24 + 4 = 40 for a 24-point icon; otherwise it sits at the cell's
            /// full width minus MARGIN plus PADDING, just past the title.
            /// </summary>
            void _Layout()
            {
                nfloat fBadgeWith = m_aBadgeView.Hidden ? 0 : m_aBadgeView.Frame.Width;
                m_aButton.Frame = new CGRect(0, 0, Frame.Width, SelectionToolbar.HEIGHT);
                if (Minimised)
                {
                    m_aBadgeView.Frame = new CGRect(MARGIN + m_aButton.Image.Size.Width + PADDING, (Frame.Size.Height - m_aBadgeView.Frame.Height) / 2, fBadgeWith, m_aBadgeView.Frame.Height);
                }
                else
                {
                    m_aBadgeView.Frame = new CGRect(((ButtonCell)m_aButton.Cell).FullWidth() - MARGIN + PADDING, (Frame.Size.Height - m_aBadgeView.Frame.Height) / 2, fBadgeWith, m_aBadgeView.Frame.Height);
                }
            }

            /// <summary>
            /// Example: a 24-point icon and an 80-point title give a cell width of 12 + 24 + 4 + 80
            /// + 12 = 132; a visible 16-point badge adds 16 + 4, making 152.
            /// </summary>
            public nfloat FullWidth
            {
                get
                {
                    nfloat fBadgeWith = m_aBadgeView.Hidden ? 0 : m_aBadgeView.Frame.Width + PADDING;
                    return ((ButtonCell)m_aButton.Cell).FullWidth() + fBadgeWith;
                }
            }

            /// <summary>
            /// The icon with a margin on each side, plus the badge and its padding when shown; used
            /// for unselected items when the toolbar compacts.
            /// </summary>
            public nfloat MinWidth
            {
                get
                {
                    nfloat fBadgeWith = m_aBadgeView.Hidden ? 0 : m_aBadgeView.Frame.Width + PADDING;
                    return ((ButtonCell)m_aButton.Cell).MinWidth() + fBadgeWith;
                }
            }

            /// <summary>
            /// Stored on the cell, which skips drawing the title while it is set.
            /// </summary>
            public Boolean Minimised
            {
                get
                {
                    return ((ButtonCell)m_aButton.Cell).Minimised;
                }
                set
                {
                    ((ButtonCell)m_aButton.Cell).Minimised = value;
                }
            }

            public override void DrawRect(CGRect dirtyRect)
            {
                // Frames are refreshed before every draw so they track the current width and
                // badge.
                _Layout();
                base.DrawRect(dirtyRect);
            }

            private class ButtonCell : NSButtonCell
            {
                public ButtonCell()
                {
                }

                public bool Minimised { get; set; }

                public override CGSize CellSize
                {
                    get
                    {
                        // Icon width, padding and measured title width; the height comes from the
                        // base cell.
                        return new CGSize((Image != null ? Image.Size.Width : 0) + PADDING + TextView.WidthOfText(Title, Font), base.CellSize.Height);
                    }
                }

                public override void DrawInteriorWithFrame(CGRect cellFrame, NSView inView)
                {
                    // Image and text are centered vertically; the int casts drop any fractional
                    // offset.
                    int nY = (int)(cellFrame.Height / 2 - Image.Size.Height / 2);
                    int nYText = (int)(cellFrame.Height / 2 - Font.BoundingRectForFont.Height / 2);
                    NSGraphicsContext aContext = NSGraphicsContext.CurrentContext;

                    CGSize szImageSize = new CGSize(Image.Size.Width, Image.Size.Height);
                    CGPoint ptImagePosition = new CGPoint(MARGIN, nY);
                    // On draws Image and any other state draws AlternateImage, both into the same
                    // rect at MARGIN from the left.
                    if (State == NSCellStateValue.On)
                    {
                        Image.Draw(new CGRect(ptImagePosition, szImageSize), new CGRect(0, 0, Image.Size.Width, Image.Size.Height), NSCompositingOperation.SourceOver, 1.0f, true, null);
                    }
                    else
                    {
                        AlternateImage.Draw(new CGRect(ptImagePosition, szImageSize), new CGRect(0, 0, Image.Size.Width, Image.Size.Height), NSCompositingOperation.SourceOver, 1.0f, true, null);
                    }

                    if (!Minimised)
                    {
                        NSColor aCol = (State == NSCellStateValue.On) ? AppTheme.Shiny.ColorTextSecondary : AppTheme.Shiny.ColorTextSecondary;

                        //Text

                        NSString aTextWrapper = CreateString(Title, Font, aCol, out NSDictionary aMyDictionary, out CGRect aTabRect);

                        // The title starts after the left margin, the icon and the padding, the
                        // same offset FullWidth uses.
                        nfloat nX = MARGIN + Image.Size.Width + PADDING;
                        CGRect nRrTextPos = new CGRect(nX, nYText, aTabRect.Width, aTabRect.Height);
                        aTextWrapper.DrawInRect(nRrTextPos, aMyDictionary);

                    }
                }

                /// <summary>
                /// MARGIN, icon, PADDING, measured title and MARGIN; this is the unminimised width
                /// that Layout and the badge position read.
                /// </summary>
                public nfloat FullWidth()
                {
                    nfloat fOffset = MARGIN + Image.Size.Width + PADDING;

                    CreateString(Title, Font, AppTheme.Shiny.ColorTextSecondary, out NSDictionary aMyDictionary, out CGRect aTabRect);
                    return fOffset + aTabRect.Width + MARGIN;
                }
                /// <summary>
                /// Only the icon with a margin on each side, without the title.
                /// </summary>
                public nfloat MinWidth()
                {
                    nfloat fOffset = MARGIN + Image.Size.Width + MARGIN;
                    return fOffset;
                }

                /// <summary>
                /// Builds a font and color attribute dictionary, measures the title with it, and
                /// returns the title as an NSString along with both.
                /// </summary>
                NSString CreateString(string sMessage, NSFont aFont, NSColor aColor, out NSDictionary aDict, out CGRect aFittedRect)
                {
                    //Adjust Text
                    NSObject[] aArgsToFormat = new NSObject[] { aFont, aColor };
                    NSObject[] aKeys = new NSObject[] { NSStringAttributeKey.Font, NSStringAttributeKey.ForegroundColor };

                    aDict = NSDictionary.FromObjectsAndKeys(aArgsToFormat, aKeys);

                    NSString nStr = new NSString(sMessage);

                    // Titles narrower than the 9999-point bound are measured without wrapping; the
                    // size is then rounded up to whole points and the origin set to zero.
                    aFittedRect = nStr.BoundingRectWithSize(new CGSize(9999, 9999), NSStringDrawingOptions.UsesLineFragmentOrigin, aDict);
                    aFittedRect = new CGRect(CGPoint.Empty, new CGSize(Math.Ceiling(aFittedRect.Width), Math.Ceiling(aFittedRect.Height)));
                    return nStr;
                }

            }
        }
    }
}
