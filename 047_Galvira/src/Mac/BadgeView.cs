/*
 * Draws a small rounded badge: a filled rounded rectangle behind a centered, non-editable text
 * field that uses the theme's small font. Setting StringValue resizes the view through SizeToFit,
 * which grows the badge around the text plus Padding but never below the shared diameter.
 * SetLocation then places the resized badge beside a point inside a parent frame. DrawRect paints
 * BackgroundColor, while TextColor and Alignment pass straight through to the inner text field.
 * The handle, diameter and parameterless constructors build the text field in init; the coder
 * constructor only caches the tag.
 */
using System;
using AppKit;
using Foundation;
using CoreGraphics;
using Galvira.AppBase;

namespace Galvira.Mac
{
    public class BadgeView:NSView
    {
        /// <summary>
        /// Minimum badge width and height, shared by every badge, taken once from the theme's
        /// small-font line height and truncated to an int.
        /// </summary>
        private static int  g_nDiameter = (int) AppThemeImplBase<NSColor>.Singleton.GetLineHeight(AppThemeFonts.FontAppSmall);
        /// <summary>
        /// Corner radius is half the diameter rounded up, so a badge at minimum size draws as a
        /// circle; a diameter of 15 gives 8.
        /// </summary>
        private static int g_nRoundRect = (int) Math.Ceiling(g_nDiameter/2.0);

        /// <summary>
        /// Tag is read from the base view once at construction and served from here by the Tag
        /// override.
        /// </summary>
        private nint m_nTag;
        private NSColor m_aBackgroundColor;
        private NSTextField m_aTextField;
        /// <summary>
        /// Extra space SizeToFit adds on each side of the text; it stays zero until set through
        /// Padding.
        /// </summary>
        private CGSize m_nPadding;
        //-------------------------------------------------------------------------------
        // BadgeView 
        //-------------------------------------------------------------------------------
        public BadgeView(NSCoder coder)
            : base(coder)
        {
            m_nTag = base.Tag;
        }
        //-------------------------------------------------------------------------------
        // BadgeView 
        //-------------------------------------------------------------------------------
        public BadgeView(IntPtr handle) : base(handle)
        {
            m_nTag = base.Tag;
            init();
        }

        //-------------------------------------------------------------------------------
        // BadgeView 
        //-------------------------------------------------------------------------------
        public BadgeView(float fDiameter) : 
                base(new CoreGraphics.CGRect(0,0,fDiameter,fDiameter))
        {
            m_nTag = base.Tag;
            init();
        }

        public BadgeView()
            : base(new CoreGraphics.CGRect(0, 0, g_nDiameter, g_nDiameter))
        {
            m_nTag = base.Tag;
            init();
        }

        private void init()
        {
            AutoresizesSubviews = true;
            NeedsLayout = true;
            // The field starts as a diameter-sized square raised by one point; SizeToFit later
            // replaces both its size and its origin.
            m_aTextField = new NSTextField(new CGRect(
                new CGPoint(0, 1), new CGSize(g_nDiameter, g_nDiameter)));

            m_aTextField.Selectable = false;
            m_aTextField.Editable = false;
            m_aTextField.Bordered = false;
            m_aTextField.StringValue = string.Empty;
            m_aTextField.BackgroundColor = NSColor.Clear;
            m_aTextField.Alignment = NSTextAlignment.Center;
            m_aTextField.Font = AppThemeImplBase<NSColor>.Singleton.GetFont(AppThemeFonts.FontAppSmall);
            AddSubview(m_aTextField);
        }

        public CGSize Padding
        {
            get { return m_nPadding; }
            set { m_nPadding = value; }
        }

        //-------------------------------------------------------------------------------
        // DrawRect
        //-------------------------------------------------------------------------------
        public override void DrawRect(CoreGraphics.CGRect dirtyRect)
        {
            var aContext = NSGraphicsContext.CurrentContext;
            // Saving and restoring the state keeps the fill color set below from leaking into
            // later drawing in the same context.
            aContext.SaveGraphicsState();

            // Draw background color
            if ((BackgroundColor != NSColor.Clear) && (BackgroundColor != null))
            {
                BackgroundColor.Set();
                // The radius comes from the shared diameter, not the current height, so taller
                // badges keep the same corner curve.
                NSBezierPath.FromRoundedRect(Bounds, g_nRoundRect, g_nRoundRect).Fill();
            }

            aContext.RestoreGraphicsState();

            base.DrawRect(dirtyRect);
        }

        //-------------------------------------------------------------------------------
        // BackgroundColor
        //-------------------------------------------------------------------------------
        public virtual NSColor BackgroundColor
        {
            get
            {
                return m_aBackgroundColor;
            }

            set
            {
                m_aBackgroundColor = value;
                // Asks for a full redraw so DrawRect repaints with the new color.
                SetNeedsDisplayInRect(Bounds);
            }
        }

        public virtual NSColor TextColor
        {
            get
            {
                return m_aTextField.TextColor;
            }

            set
            {
                m_aTextField.TextColor = value;
            }
        }

        public virtual string StringValue
        {
            get
            {
                return m_aTextField.StringValue;
            }
            set
            {
                m_aTextField.StringValue = value ?? string.Empty;
                // Resizing on every assignment keeps the badge frame in step with the text.
                SizeToFit();
            }
        }

        public virtual NSTextAlignment Alignment
        {
            get
            {
                return m_aTextField.Alignment;
            }

            set
            {
                m_aTextField.Alignment = value;
            }
        }

        public void SizeToFit()
        {
            m_aTextField.SizeToFit();
            
            // Badge size is the fitted text size plus Padding on both sides, with each dimension
            // then raised to at least the diameter. Example: diameter 16, text 7x14 and padding
            // 3x1 give 13x16, which is widened to 16x16; the centering below puts the text origin
            // at (4,1).
            CGSize nSize = new CGSize(m_aTextField.Frame.Size.Width + 2 * m_nPadding.Width, m_aTextField.Frame.Size.Height + 2 * m_nPadding.Height);

            if (nSize.Width < g_nDiameter)
                nSize = new CGSize(g_nDiameter, nSize.Height);

            if (nSize.Height < g_nDiameter)
                nSize = new CGSize(nSize.Width, g_nDiameter);

            SetFrameSize(nSize);
        
            // Centering offsets are truncated to whole points, so an odd leftover point ends up on
            // the higher-coordinate side of the text.
            int x = (int)(nSize.Width / 2 - m_aTextField.Frame.Size.Width / 2);
            int y = (int)(nSize.Height / 2 - m_aTextField.Frame.Size.Height / 2 );

            m_aTextField.SetFrameOrigin(new CGPoint(x, y));
        }

        public void SetLocation( CGPoint aPoint, CGRect aParentFrame )
        {
            var x = (nfloat)0;
            var y = (nfloat)0;
            NSTextAlignment aAlignment;

            // The badge goes before the point when, placed at aPoint.X, it would run past the
            // parent's width; the gap there is a quarter diameter, and after the point it starts
            // three quarters of a diameter away. Integer division applies: with diameter 16,
            // parent width 200, badge width 30 and point X 180, 170 < 180, so x = 180 - 30 - 4 =
            // 146.
            if ( (aParentFrame.Width-Frame.Width) < aPoint.X) // right
            {
                x = aPoint.X - Frame.Width - g_nDiameter/4;
                aAlignment = NSTextAlignment.Right;
            }
            else
            {
                x = 3*g_nDiameter/4 + aPoint.X;
                aAlignment = NSTextAlignment.Left;
            }

            // If the badge height fits between zero and the point, the frame ends at aPoint.Y;
            // otherwise it starts there, which keeps the origin from going negative.
            if ((aPoint.Y-Frame.Height) > 0)    // top
            {
                y = aPoint.Y - Frame.Height;
            }
            else                // bottom
            {
                y = aPoint.Y;
            }

            // Text alignment follows the chosen side: right when placed before the point, left
            // when placed after it.
            Alignment = aAlignment;

            SetFrameOrigin(new CGPoint(x,y));
        }

        public override System.nint Tag
        {
            get
            {
                return m_nTag;
            }
        }
    }
}
