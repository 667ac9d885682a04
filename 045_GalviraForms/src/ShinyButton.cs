using System;
using System.Drawing;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using Galvira.AppBase;
using System.Collections.Generic;
using System.Linq;

namespace Galvira.Forms
{
    /// <summary>
    /// A smaller more discret button.
    /// </summary>
    public class ShinyButton : NSButton
    {
        /// <summary>
        /// The mouse in event handler. Is triggered when the mouse is in the views area.
        /// </summary>
        public EventHandler MouseIn;

        /// <summary>
        /// The mouse out event handler. Is triggered when the mouse is out of the views area.
        /// </summary>
        public EventHandler MouseOut;



        /// <summary>
        /// Initializes a new instance of the <see cref="ShinyButton"/> class.
        /// </summary>
        /// <param name="frame">Frame.</param>
        public ShinyButton(CGRect frame)
            : base(frame)
        {
            // The tracking area is built from the initial Bounds; InVisibleRect keeps it following
            // later size changes.
            _CreateTrackingArea();
            // The custom cell must be set before the colour properties below, because they all
            // write through ButtonCellRef.
            Cell = new ButtonCell();
            IgnoresMultiClick = true;
            Bordered = false;
            BackgroundColor = NSColor.Clear;
            OnTint = AppTheme.Singleton.ShinyColorBrandingAccent;
            Tint = AppTheme.Singleton.ShinyColorBrandingAccent;
            OnBackgroundColor = NSColor.Clear;
            WantsLayer = true;
            // The rounded border is drawn by the layer; the cell border drawing depends on
            // BorderWidth, which starts at 0.
            Layer.CornerRadius = 4;
            Layer.BorderColor = AppTheme.Singleton.ShinyColorDivider.CGColor;
            Layer.BorderWidth = 1;
        }



        /// <summary>
        /// Sets the alter nate image.
        /// </summary>
        public override NSImage AlternateImage
        {
            get
            {
                return base.AlternateImage;
            }
            set
            {
                // The cell caches tinted images; clearing forces them to be rebuilt from the new
                // image on the next draw.
                base.AlternateImage = value;
            
                (Cell as ButtonCell).ClearCache();
            }
        }


        /// <summary>
        /// Gets or sets the image.
        /// </summary>
        /// <value>The image.</value>
        public override NSImage Image
        {
            get
            {
                return base.Image;
            }
            set
            {
                base.Image = value;

                (Cell as ButtonCell).ClearCache();
            }
        }

        /// <summary>
        /// Gets or sets the tint color of the button.
        /// </summary>
        /// <value>The tint.</value>
        public NSColor Tint
        {
            get
            {
                return ButtonCellRef.Tint;
            }
            set
            {
                ButtonCellRef.Tint = value;
            }
        }

        /// <summary>
        /// Sets the text.
        /// </summary>
        /// <param name="sText">S text.</param>
        /// <param name="aColor">A color.</param>
        public void SetText(string sText, NSColor aColor)
        {

            // Builds a centred attributed title in the given colour; a null text becomes an empty
            // title rather than failing.
            NSMutableParagraphStyle style = new NSMutableParagraphStyle();
            style.Alignment = NSTextAlignment.Center;

            List<NSObject> vAttrs = new List<NSObject>();



            vAttrs.Add(aColor);
            vAttrs.Add(style);

            List<NSObject> vKeys = new List<NSObject>();



            //Styling:

            vKeys.Add(NSStringAttributeKey.ForegroundColor);
            vKeys.Add(NSStringAttributeKey.ParagraphStyle);

            var attrs = NSDictionary.FromObjectsAndKeys(vAttrs.ToArray(), vKeys.ToArray());


            var atrStr = new NSAttributedString(sText ?? string.Empty, attrs);



            AttributedTitle = atrStr;
        }


        /// <summary>
        /// Gets or sets the width of the border line.
        /// </summary>
        /// <value>The width of the border.</value>
        public int BorderWidth
        {
            get
            {
                return ButtonCellRef.BorderWidth;
            }
            set
            {
                ButtonCellRef.BorderWidth = value;
            }
        }

        /// <summary>
        /// Gets or sets the color of the border line.
        /// </summary>
        public NSColor BorderColor
        {
            get
            {
                return ButtonCellRef.BorderColor;
            }
            set
            {
                ButtonCellRef.BorderColor = value;
                // The layer border is kept in step with the cell border colour; a null value clears
                // it.
                Layer.BorderColor = value?.CGColor;
            }
        }

        /// <summary>
        /// Gets or sets the color of the background.
        /// </summary>
        /// <value>The color of the background.</value>
        public NSColor BackgroundColor
        {
            get
            {
                return ButtonCellRef.BackgroundColor;
            }
            set
            {
                ButtonCellRef.BackgroundColor = value;
            }
        }

        /// <summary>
        /// Get or sets the tint color of the button if the state is on.
        /// </summary>
        /// <value>The on tint.</value>
        public NSColor OnTint
        {
            get
            {
                return ButtonCellRef.OnTint;
            }
            set
            {
                ButtonCellRef.OnTint = value;
            }
        }

        /// <summary>
        /// Gets or sets the color of the on background.
        /// </summary>
        /// <value>The color of the on background.</value>
        public NSColor OnBackgroundColor
        {
            get
            {
                return ButtonCellRef.OnBackgroundColor;
            }
            set
            {
                ButtonCellRef.OnBackgroundColor = value;
            }
        }

        /// <summary>
        /// Gets the NSButtonCellobject.
        /// </summary>
        /// <value>The button cell reference.</value>
        protected ButtonCell ButtonCellRef
        {
            get
            {
                return Cell as ButtonCell;
            }
        }



        /// <summary>
        /// Handles the mouse event when the mouse cursor is in the views area.
        /// </summary>
        /// <param name="theEvent">The mouse event object.</param>
        public override void MouseEntered(NSEvent theEvent)
        {
            base.MouseEntered(theEvent);

            // Handlers are raised after the base handling; entry and exit come from the tracking
            // area made in the constructor.
            if (MouseIn != null)
            {
                MouseIn(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Handles the mouse event when the mouse cursor is out the views area.
        /// </summary>
        /// <param name="theEvent">The mouse event object.</param>
        public override void MouseExited(NSEvent theEvent)
        {
            base.MouseExited(theEvent);

            if (MouseOut != null)
            {
                MouseOut(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Create a mouse tracking area for the custom button.
        /// </summary>
        private void _CreateTrackingArea()
        {
            NSTrackingAreaOptions opts = NSTrackingAreaOptions.ActiveInActiveApp | NSTrackingAreaOptions.MouseEnteredAndExited
                | NSTrackingAreaOptions.AssumeInside | NSTrackingAreaOptions.InVisibleRect;

            NSTrackingArea trackingArea = new NSTrackingArea(Bounds, opts, this, null);

            AddTrackingArea(trackingArea);

        }


        /// <summary>
        /// Because we want to (perhaps) change colors within the Cell drawing code,
        /// we created a custom class for handling the colors.
        /// </summary>
        protected class ButtonCell : NSButtonCell
        {


            /// <summary>
            /// The background color.
            /// </summary>
            private NSColor m_aBackgroundColor;


            /// <summary>
            /// The tint color of image.
            /// </summary>
            private NSColor m_aTint;

            /// <summary>
            /// Gets or sets the color of the border.
            /// </summary>
            /// <value>The color of the border.</value>
            private NSColor m_aBorderColor = NSColor.Grid;

            /// <summary>
            /// The color of the on tint.
            /// </summary>
            private NSColor m_aOnTint;

            /// <summary>
            /// The color of the on background.
            /// </summary>
            private NSColor m_aOnBackgroundColor;

            /// <summary>
            /// A cache color fro better performance
            /// </summary>
            private NSColor m_aTintedImageColorCached;

            /// <summary>
            /// The alternative tinted image color cached.
            /// </summary>
            private NSColor m_aAlternativeTintedImageColorCached;

            /// <summary>
            /// The tintied image cached.
            /// </summary>
            private NSImage m_aTintedImageCached;


            /// <summary>
            /// The alternative tintied image cached.
            /// </summary>
            private NSImage m_aAlternativeTintedImageCached;

            /// <summary>
            /// The width of the border.
            /// </summary>
            private int m_nBorderWidth;


            /// <summary>
            /// Cell handles the drawing operatoin
            /// </summary>
            /// <param name="cellFrame">Cell frame.</param>
            /// <param name="inView">In view.</param>
            public override void DrawWithFrame(CGRect cellFrame, NSView inView)
            {
                var context = NSGraphicsContext.CurrentContext;

                NSColor backgroundColor = BackgroundColor;


                // The on-state background applies only when set and not clear; otherwise the
                // normal background is kept.
                if (this.State == NSCellStateValue.On && OnBackgroundColor != null && OnBackgroundColor != NSColor.Clear)
                {
                    backgroundColor = OnBackgroundColor;
                }

                // The border is skipped for a null or clear colour; with BorderWidth 0 the fills
                // have no area.
                bool fDrawBoarder = BorderColor != NSColor.Clear && BorderColor != null;
                bool fDrawBackground = (backgroundColor != NSColor.Clear && backgroundColor != null);

                if (fDrawBackground)
                {
                    backgroundColor.Set();
                    // Fills are drawn from the origin at the cell size, ignoring the cell frame's
                    // position.
                    NSGraphics.RectFill(new CGRect(0, 0, cellFrame.Width, cellFrame.Height));
                }

                if (fDrawBoarder)
                {
                    m_aBorderColor.Set();
                    NSGraphics.RectFill(new CGRect(0, cellFrame.Height - m_nBorderWidth, cellFrame.Width, m_nBorderWidth)); // oben
                    NSGraphics.RectFill(new CGRect(0, 0, cellFrame.Width, m_nBorderWidth)); //// unten
                    NSGraphics.RectFill(new CGRect(0, 0, m_nBorderWidth, cellFrame.Height)); // links
                    NSGraphics.RectFill(new CGRect(cellFrame.Width - m_nBorderWidth, 0, m_nBorderWidth, cellFrame.Height)); // rechts
                }

                // Background and border come first so the title and image are painted on top.
                this.DrawInteriorWithFrame(cellFrame, inView);
            }




            public override CGRect ImageRectForBounds(CGRect theRect)
            {
                var rect = base.ImageRectForBounds(theRect);
                if (ImagePosition == NSCellImagePosition.ImageLeft)
                {
                    // A left image is pinned 4 points from the edge, matching the position used in
                    // DrawImage.
                    rect = new CGRect(4, rect.Y, rect.Width, rect.Height);


                }
                return rect;
            }

            public override void DrawImage(NSImage image, CGRect frame, NSView controlView)
            {
                var context = NSGraphicsContext.CurrentContext;

                nfloat alpha;
                NSColor thumbTint;
                // Disabled buttons draw at 40% opacity in the secondary text colour; on state uses
                // OnTint when set, otherwise Tint.
                if (Enabled)
                {
                    alpha = 1;
                    thumbTint = State == NSCellStateValue.On ? m_aOnTint ?? Tint : Tint;
                }
                else
                {
                    alpha = 0.4f;
                    thumbTint = AppTheme.Singleton.ShinyColorTextSecondary;
                }

                NSImage actImage;
                // The on state always shows the main image; otherwise the alternate image is
                // preferred, falling back to the main one.
                if (State == NSCellStateValue.On)
                {
                    actImage = _GetTintedImage(thumbTint);
                }
                else
                {
                    actImage = _GetAltenativeTintedImage(thumbTint) ?? _GetTintedImage(thumbTint);
                }


                if (actImage != null)
                {
                    // The image is centred in the control by default and inset 4 points for left
                    // or right positions, regardless of the passed frame.
                    var aRect = new CGRect(controlView.Frame.Width / 2 - actImage.Size.Width / 2, controlView.Frame.Height / 2 - actImage.Size.Height / 2, actImage.Size.Width, actImage.Size.Height);

                    if (ImagePosition == NSCellImagePosition.ImageLeft)
                    {
                        aRect = new CGRect(4, controlView.Frame.Height / 2 - actImage.Size.Height / 2, actImage.Size.Width, actImage.Size.Height);
                    }

                    if (ImagePosition == NSCellImagePosition.ImageRight)
                    {
                        aRect = new CGRect(controlView.Frame.Width - actImage.Size.Width - 4, controlView.Frame.Height / 2 - actImage.Size.Height / 2, actImage.Size.Width, actImage.Size.Height);
                    }




                    actImage.Draw(aRect, new CGRect(0, 0, actImage.Size.Width, actImage.Size.Height), NSCompositingOperation.SourceOver, alpha, true, null);


                }
            }

            public override CGSize CellSize
            {
                get
                {
                    return base.CellSize;
                }
            }

            /// <summary>
            /// Gets or sets the color of the background.
            /// </summary>
            /// <value>The color of the background.</value>
            public NSColor BackgroundColor
            {
                get
                {
                    return m_aBackgroundColor;
                }
                set
                {
                    m_aBackgroundColor = value;
                }
            }

            /// <summary>
            ///  Gets or sets the tint color for an image representation.
            /// </summary>
            /// <value>The tint.</value>
            public NSColor Tint
            {
                get
                {
                    return m_aTint;
                }
                set
                {
                    m_aTint = value;
                }
            }

            /// <summary>
            /// Gets or sets the width of the border.
            /// </summary>
            /// <value>The width of the border.</value>
            public int BorderWidth
            {
                get
                {
                    return m_nBorderWidth;
                }
                set
                {
                    m_nBorderWidth = value;
                }
            }

            /// <summary>
            /// Gets or sets the color of the border.
            /// </summary>
            /// <value>The color of the border.</value>
            public NSColor BorderColor
            {
                get
                {
                    return m_aBorderColor;
                }
                set
                {
                    m_aBorderColor = value;
                }
            }


            /// <summary>
            /// Gets or sets the onTint. The tint color for the button if the states is on.
            /// </summary>
            /// <value>The on tint.</value>
            public NSColor OnTint
            {
                get
                {
                    return m_aOnTint;
                }
                set
                {
                    m_aOnTint = value;
                }
            }


            /// <summary>
            /// Gets or sets the color of the on background.
            /// </summary>
            /// <value>The color of the on background.</value>
            public NSColor OnBackgroundColor
            {
                get
                {
                    return m_aOnBackgroundColor;
                }
                set
                {
                    m_aOnBackgroundColor = value;
                }
            }

            /// <summary>
            /// Clears the cache.
            /// </summary>
            public void ClearCache()
            {
                m_aTintedImageCached = null;
                m_aAlternativeTintedImageCached = null;
            }


            /// <summary>
            /// Gets as tinted image.
            /// </summary>
            /// <returns>The tinted image.</returns>
            /// <param name="aTint">The tint color.</param>
            private NSImage _GetTintedImage(NSColor aTint)
            {
                // Reuses the tinted image while the tint is unchanged; ClearCache forces a rebuild
                // when the image changes.
                if (m_aTintedImageCached != null && aTint == m_aTintedImageColorCached)
                {
                    return m_aTintedImageCached;
                }

                if (Image == null)
                {
                    return null;
                }

                if (aTint == null)
                {
                    // A null tint caches the untinted image.
                    m_aTintedImageCached = Image;
                }
                else
                {
                    m_aTintedImageCached = Galvira.Mac.Image.TintImage(Image, aTint);
                }

                m_aTintedImageColorCached = aTint;

                return m_aTintedImageCached;

            }

            /// <summary>
            /// Gets as tinted image.
            /// </summary>
            /// <returns>The tinted image.</returns>
            /// <param name="alternateTintedImageCached">The tint color.</param>
            private NSImage _GetAltenativeTintedImage(NSColor alternateTintedImageCached)
            {
                // Same caching as the main image, but kept separately so switching states does not
                // retint each draw.
                if (m_aAlternativeTintedImageCached != null && alternateTintedImageCached == m_aAlternativeTintedImageColorCached)
                {
                    return m_aAlternativeTintedImageCached;
                }

                if (AlternateImage == null)
                {
                    return null;
                }

                if (alternateTintedImageCached == null)
                {
                    m_aAlternativeTintedImageCached = AlternateImage;
                }
                else
                {
                    m_aAlternativeTintedImageCached = Galvira.Mac.Image.TintImage(AlternateImage, alternateTintedImageCached);
                }

                m_aAlternativeTintedImageColorCached = alternateTintedImageCached;

                return m_aAlternativeTintedImageCached;

            }
        }

    }
}
