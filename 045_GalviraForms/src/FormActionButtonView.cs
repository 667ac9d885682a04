/*
 * Button cell that draws its own themed box, a tinted icon, a bold title and an optional smaller
 * subtitle, and reports a height that fits the wrapped text. Drawing and measuring both use
 * _TextStartLocation and _TextWidth, so they lay text out in the same column beside the icon.
 * Colours come from a FormMessageStyleConvertor that is rebuilt whenever Style changes. The tinted
 * icon is cached and rebuilt lazily after ActionImage or Style changes. The cell reads ControlView
 * for widths and redraws, so it must sit inside a control.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using Galvira.AppBase;
using Galvira.Mac;
namespace Galvira.Forms
{
    /// <summary>
    /// Mac Cell Button that draws a button that shows an icon, title, and subtitle
    /// </summary>
    public class FormActionButtonView : NSButtonCell
    {
        #region Private Variables
        /// <summary>
        /// Untinted source image. Its width also moves the text column right, even before the
        /// tinted copy has been built.
        /// </summary>
        NSImage? m_aImageSource; // base image
        /// <summary>
        /// Cache filled on the first read of _TintedImage and reset to null by the ActionImage and
        /// Style setters.
        /// </summary>
        NSImage? m_aTintedImage; // Tinted image
        string? m_sSubTitle;
        NSFont m_aTitleFont;
        NSFont m_aSubTitleFont;

        /// <summary>
        /// Spacing in points. VMARGIN is the gap above the title and below the text, and HMARGIN is
        /// the gap before the icon and after the text. VEXTRASPACING, here 0, insets the drawn box
        /// and adds to the height.
        /// </summary>
        int VEXTRASPACING = 0;
        int VMARGIN = 12;
        int HMARGIN = 16;


        FormMessageStyle m_nStyle;

        /// <summary>
        /// Supplies the text and background colours for the current style. It is created from the
        /// default style value and replaced by the Style setter.
        /// </summary>
        FormMessageStyleConvertor<NSColor> m_aConvertor;

        #endregion

        #region Constructors
        public FormActionButtonView()
        {
            // Fonts are read once from the theme singleton here. The single-line case of
            // DrawInteriorWithFrame draws with the cell's own Font instead.
            m_aTitleFont = AppThemeImplBase<NSColor>.Singleton.GetFont(AppThemeFonts.MediumBold);
            m_aSubTitleFont = AppThemeImplBase<NSColor>.Singleton.GetFont(AppThemeFonts.SmallRegular);
            m_aConvertor = new FormMessageStyleConvertor<NSColor>(m_nStyle, AppThemeImplBase<NSColor>.Singleton);
            BackgroundColor = NSColor.Clear;
        }
        #endregion
        #region Variables
        /// <summary>
        /// Returns the <see cref="NSImage"/> to display.
        /// </summary>
        public NSImage? ActionImage
        {
            get
            {
                return m_aImageSource;
            }
            set
            {
                // The tinted cache is cleared so the tinted image is rebuilt from the new source.
                m_aImageSource = value;
                m_aTintedImage = null;

                // The redraw goes through ControlView, so the cell must already be attached to a
                // button when this is set.
                ControlView.SetNeedsDisplayInRect(ControlView.Bounds);
            }
        }

        public string? SubTitle
        {
            get
            {
                return m_sSubTitle;
            }
            set
            {
                m_sSubTitle = value;
                // Only requests a redraw; a new height comes from CellSize on the next size query.
                ControlView.SetNeedsDisplayInRect(ControlView.Bounds);
            }
        }
        #endregion

        #region NSButtonCell Overrides

        public override void DrawBezelWithFrame(CGRect frame, NSView controlView)
        {
            // DRAW NOTHING - otherwise we would get a red border!
        }

        /// <summary>
        /// When MacVersion.IsBigSurOrHigher() is true, the box is drawn by the control view's
        /// layer: a 1-point border with 4-point corners in the theme border and background colours.
        /// It is called from the Enabled setter, CellSize and Style, so the layer follows the
        /// enabled state and the style.
        /// </summary>
        protected virtual void BigSurBorder()
        {
            if (base.ControlView is not null && MacVersion.IsBigSurOrHigher())
            {
                ControlView.WantsLayer = true;
                ControlView.Layer.BorderWidth = 1;
                ControlView.Layer.CornerRadius = 4;
                ControlView.Layer.BorderColor = _ThemeBorderColor.CGColor;
                ControlView.Layer.BackgroundColor = _ThemeBackColor.CGColor;
            }
        }


        public override bool Enabled
        {
            set
            {
                // The base value is set first so that _ThemeBackColor and _ThemeBorderColor read
                // the new state when BigSurBorder runs.
                base.Enabled = value;


                BigSurBorder();
            }

            get
            {
                return base.Enabled;
            }

        }

        public override void DrawInteriorWithFrame(CGRect cellFrame, NSView inView)
        {
            base.DrawInteriorWithFrame(cellFrame, inView);

            // When the layer border is not used, the box is drawn here: a rectangle inset 1 point
            // from each edge is filled and then stroked. Each step is skipped when its colour is
            // fully transparent.
            if (!MacVersion.IsBigSurOrHigher())
            {
                if (_ThemeBackColor.AlphaComponent != 0)
                {
                    _ThemeBackColor.Set();
                    NSGraphics.RectFill(new CGRect(1, 1 + VEXTRASPACING, cellFrame.Width - 2, cellFrame.Height - 2 - (2 * VEXTRASPACING)));
                }
                if (_ThemeBorderColor.AlphaComponent != 0)
                {
                    _ThemeBorderColor.Set();
                    NSGraphics.FrameRectWithWidth(new CGRect(1, 1 + VEXTRASPACING, cellFrame.Width - 2, cellFrame.Height - 2 - (2 * VEXTRASPACING)), 1);
                }
            }
            nfloat nImageX = HMARGIN;

            // The icon is centred vertically at x = HMARGIN and composited with Multiply. A
            // disabled cell draws it at 30% opacity rather than with a dimmed tint.
            NSImage? aImage = _TintedImage;
            if (aImage != null)
            {
                aImage.Draw(new CGRect(new CGPoint(nImageX, cellFrame.Size.Height / 2 - aImage.Size.Height / 2), aImage.Size),
                              new CGRect(CGPoint.Empty, aImage.Size),
                              NSCompositingOperation.Multiply,
                              Enabled ? 1.0f : 0.3f,
                              true,
                              null);
            }
            // Truncated to int because _FittedString takes an int width. For example, a 300-point
            // button with a 32-point icon gives 300 - 60 - 16 = 224.
            int nMaxW = (int)_TextWidth;
            nfloat nTextX = _TextStartLocation;

            // With a subtitle, both strings are measured first. The title is then drawn at VMARGIN
            // and the subtitle 4 points past the title's fitted height, both wrapped to nMaxW.
            if (!String.IsNullOrEmpty(m_sSubTitle))
            {
                CGRect aSubTitleRect = _FittedString(m_sSubTitle, m_aSubTitleFont, nMaxW);
                CGRect aTitleRect = _FittedString(this.Title, m_aTitleFont, nMaxW);

                _DrawString(m_sSubTitle, m_aSubTitleFont, _ThemeTextColor,
                            new CGRect(_TextStartLocation,
                            VEXTRASPACING + VMARGIN + aTitleRect.Height + 4,
                            nMaxW,
                            aSubTitleRect.Height));                

                _DrawString(this.Title, m_aTitleFont, _ThemeTextColor,
                            new CGRect(_TextStartLocation,
                            VEXTRASPACING + VMARGIN,
                            nMaxW,
                            aTitleRect.Height));
            }
            else
            {
                // Without a subtitle, the title is measured and drawn with the cell's Font rather
                // than m_aTitleFont.
                CGRect aTitleRect = _FittedString(this.Title, this.Font, nMaxW);

                _DrawString(this.Title, this.Font, _ThemeTextColor,
                            new CGRect(nTextX,
                                       VEXTRASPACING + VMARGIN,
                                       nMaxW,
                                       aTitleRect.Height));
            }
        }

        /// <summary>
        /// Draws the title outside of our size ranges defined by CellSize
        /// And draws it in the correct text color based on the enabled state of our button
        /// </summary>
        public override CGRect DrawTitle(NSAttributedString title, CGRect frame, NSView controlView)
        {
            //  Draw done in DrawInteriorWithFrame
            return frame;
        }

        public override CGSize CellSize
        {
            get
            {
                CGSize aSize = base.CellSize;
                // Only the base width is kept; the height is rebuilt. For example, VMARGIN 12
                // gives 24, a 17-point title brings it to 41, and a 14-point subtitle adds 14 + 4
                // for 59.
                nfloat nH = VMARGIN * 2 +VEXTRASPACING * 2;

                int nMaxW = (int)_TextWidth;

                CGRect aTitleRect = _FittedString(this.Title, m_aTitleFont, nMaxW);
                nH += aTitleRect.Height;

                if (!String.IsNullOrEmpty(m_sSubTitle))
                {
                    CGRect aSubTitleRect = _FittedString(m_sSubTitle, m_aSubTitleFont, nMaxW);

                    nH += aSubTitleRect.Height + 4;
                }
                // Because BigSurBorder is called here, the layer colours are also refreshed
                // whenever the button is measured.
                BigSurBorder();   
                // Add our calc height


                return new CGSize(aSize.Width, nH);
            }
        }

        /// <summary>
        /// Left edge of the text column: HMARGIN, plus the image width and a 12-point gap when an
        /// image is set. For example, a 32-point image gives 16 + 32 + 12 = 60.
        /// </summary>
        private nfloat _TextStartLocation
        {
            get
            {
                nfloat nTextX = HMARGIN;
                if (m_aImageSource != null)
                {
                    nTextX += m_aImageSource.Size.Width + 12;
                }

                return nTextX;
            }
        }

        private nfloat _TextWidth
        {
            get
            {
                // Depends on the control's current frame width, so the heights from CellSize and
                // CellSizeForBounds change when the button is resized.
                return this.ControlView.Frame.Width - _TextStartLocation - HMARGIN;
            }
        }
        #endregion

        public FormMessageStyle Style
        {
            get { return m_nStyle; }
            set
            {
                // Assigning the current style does nothing. A new style rebuilds the convertor,
                // drops the tinted icon so it is retinted, updates the layer and requests a
                // redraw.
                if (m_nStyle != value)
                {
                    m_nStyle = value;

                    // Reset Convertor
                    m_aConvertor = new FormMessageStyleConvertor<NSColor>(m_nStyle, AppThemeImplBase<NSColor>.Singleton);

                    // force regeneration
                    m_aTintedImage = null;

                    BigSurBorder();
                    this.ControlView.SetNeedsDisplayInRect(this.ControlView.Bounds);
                }
            }
        }

        public override CGSize CellSizeForBounds(CGRect bounds)
        {
            CGSize aSize = base.CellSizeForBounds(bounds);

            // Same measurement as CellSize, except that VEXTRASPACING is added once here rather
            // than twice; with it at 0, both give the same height.
            nfloat nH = VMARGIN * 2 + VEXTRASPACING;

            CGRect aTitleRect = this._FittedString(this.Title, m_aTitleFont, (int)_TextWidth);
            nH += aTitleRect.Height;

            if (!String.IsNullOrEmpty(m_sSubTitle))
            {
                CGRect aSubTitleRect = this._FittedString(m_sSubTitle, m_aSubTitleFont, (int)_TextWidth);

                nH += aSubTitleRect.Height + 4;
            }


            return new CGSize(aSize.Width, nH);
        }


        private NSColor _ThemeTextColor
        {
            get
            {
                // When the cell is disabled, the convertor colour is passed through ThemeDisabled;
                // the background getter below follows the same rule.
                if (!Enabled)
                    return m_aConvertor.TextColor.ThemeDisabled();
                else
                    return m_aConvertor.TextColor;
            }
        }
        private NSColor _ThemeBackColor
        {
            get
            {
                if (!Enabled)
                    return m_aConvertor.BackgroundColor.ThemeDisabled();
                else
                    return m_aConvertor.BackgroundColor;
            }
        }
        /// <summary>
        /// The border uses the convertor's text colour, dimmed the same way when disabled.
        /// </summary>
        private NSColor _ThemeBorderColor
        {
            get
            {
                if (!Enabled)
                    return m_aConvertor.TextColor.ThemeDisabled();
                else
                    return m_aConvertor.TextColor;
            }
        }

        private NSColor _ThemeIconColor
        {
            get
            {
                // Not adjusted for the disabled state; the icon is dimmed by its drawing opacity
                // instead.
                return m_aConvertor.TextColor;
            }
        }

        NSImage? _TintedImage
        {
            get
            {
                // Returns the cached copy if there is one. With no source image it returns null
                // without caching, so tinting runs once per image and style.
                if (m_aTintedImage != null)
                    return m_aTintedImage;

                if (m_aImageSource is null)
                    return m_aImageSource;

                m_aTintedImage = Galvira.Mac.Image.TintImage(m_aImageSource, _ThemeIconColor);

                return m_aTintedImage;
            }

        }

        private CGRect _DrawString(string sMessage, NSFont aFont, NSColor aColor, CGRect aRect)
        {


            // Word wrapping with UsesLineFragmentOrigin wraps the text inside aRect's width,
            // starting at its origin. The rect is returned unchanged.
            NSMutableParagraphStyle aParagraphStyle = new NSMutableParagraphStyle();
            aParagraphStyle.LineBreakMode = NSLineBreakMode.ByWordWrapping;


            NSObject[] aValues = new NSObject[]
            {
                aFont, aColor, aParagraphStyle
            };

            NSObject[] aKeys = new NSObject[]
            {
                NSStringAttributeKey.Font,
                NSStringAttributeKey.ForegroundColor,
                NSStringAttributeKey.ParagraphStyle,

            };

            NSDictionary aAttributes = NSDictionary.FromObjectsAndKeys(aValues, aKeys);
            NSString nsText = (NSString)sMessage;
            nsText.DrawString(aRect, NSStringDrawingOptions.UsesLineFragmentOrigin, aAttributes);

            return aRect;
        }

        private CGRect _FittedString(string sMessage, NSFont aFont, int nWidth = 9999)
        {
            NSObject[] aValues = new NSObject[]
           {
                aFont
           };

            NSObject[] aKeys = new NSObject[]
            {
                NSStringAttributeKey.Font,

            };

            NSDictionary aAttributes = NSDictionary.FromObjectsAndKeys(aValues, aKeys);
            NSString nsText = (NSString)sMessage;
            // Measures the text with the font alone, bounded by nWidth and a 9999-point height.
            // Callers use the returned height to place and size the text.
            return nsText.BoundingRectWithSize(new CGSize(nWidth, 9999), NSStringDrawingOptions.UsesLineFragmentOrigin, aAttributes);

        }
    }
}
