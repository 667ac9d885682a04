/*
 * Shows a circular avatar inside a form row and lets the user pick or remove the picture. The
 * avatar comes from one of three sources, in this order: the JPEG bytes in ImageData, which are
 * clipped to a circle; the first letter of PlaceholderText, drawn on a branding-coloured disc; or
 * a stock placeholder image. Whenever the image data, the placeholder text or the enabled state
 * changes, the overrides redraw the avatar and reset the overlay buttons. The camera button passes
 * a file chosen in a dialog to SelectImageFromFile, and the delete button calls
 * ConfirmDeleteImage. The public static helpers build circular ImageSources that any caller can
 * use.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using Controls = System.Windows.Controls;

using Galvira.AppBase;

namespace Galvira.Forms
{
    public class FormAvatarComponentImpl : FormAvatarComponent
    {
        /// <summary>
        /// Used as the grid's minimum height and as the size of m_aImage's box. Because m_aImage
        /// uses Stretch.None, the avatar is drawn at its own size inside this 160-unit square and
        /// is not scaled up to fill it.
        /// </summary>
        private const int   COMPONENT_HEIGHT   = 160;
        
        /// <summary>
        /// Sets the diameter of every rendered circle and the size of the stock placeholder, so the
        /// avatar looks the same size whichever of the three sources is shown.
        /// </summary>
        private const int   AVATAR_DIAMETER    = 128;
        /// <summary>
        /// This is the rendering em size of the initial letter. At 72 on a 128 disc, the letter
        /// fills a little over half of the circle.
        /// </summary>
        private const int   AVATAR_FONTSIZE    = 72;

        /// <summary>
        /// A single dialog is created once and reused for every click, so its FileName and other
        /// settings carry over from one pick to the next.
        /// </summary>
        private OpenFileDialog           m_aFileDialog;
        
        private Controls.Grid            m_aGrid;
        private Controls.Image           m_aImage;
        private Controls.Image           m_aPlaceholderImage;
        private Controls.Button          m_aDeleteButton;
        private Controls.Button          m_aPickButton;

        public FormAvatarComponentImpl(FormPanelImpl aPanel) : base(aPanel)
        {
            m_aFileDialog = new OpenFileDialog();

            // The grid has one star column and no row definitions, so all four children share the
            // same cell and overlap. They are drawn in the order they are added: avatar,
            // placeholder, delete, pick, which puts both buttons on top of the picture.
            m_aGrid                        = new Controls.Grid();
            m_aGrid.Focusable              = false;
            m_aGrid.MinHeight              = COMPONENT_HEIGHT;
            m_aGrid.Background             = new SolidColorBrush(AppTheme.Singleton.ShinyColorBackgroundPanel);
            Controls.ColumnDefinition oColumnDefinition1 = new Controls.ColumnDefinition();
            oColumnDefinition1.Width = new GridLength(1, GridUnitType.Star);
            m_aGrid.ColumnDefinitions.Add(oColumnDefinition1);
            m_aImage                       = new Controls.Image();
            m_aImage.Stretch               = Stretch.None;
            m_aImage.Focusable             = false;
            m_aImage.Height                = COMPONENT_HEIGHT;
            m_aImage.Width                 = COMPONENT_HEIGHT;
            // The avatar starts hidden and stays hidden until the first change notification runs
            // _UpdateAvatarImage. Hidden still reserves layout space, so the row does not resize
            // when the picture switches.
            m_aImage.Visibility            = Visibility.Hidden;
            m_aGrid.Children.Add(m_aImage);
            m_aPlaceholderImage            = new Controls.Image();
            m_aPlaceholderImage.Stretch    = Stretch.Uniform;
            m_aPlaceholderImage.Focusable  = false;
            m_aPlaceholderImage.Height     = AVATAR_DIAMETER;
            m_aPlaceholderImage.Width      = AVATAR_DIAMETER;
            m_aPlaceholderImage.Source     = Form.GetImageSource("AvatarPlaceholder");
            m_aPlaceholderImage.HorizontalAlignment  = HorizontalAlignment.Center;
            m_aPlaceholderImage.VerticalAlignment    = VerticalAlignment.Center;            
            m_aGrid.Children.Add(m_aPlaceholderImage);
            m_aDeleteButton                = new Controls.Button();
            m_aDeleteButton.Style          = aPanel.GetStyle("ShinyAccessoryButtonStyle");
            m_aDeleteButton.Content        = Form.GetSmallIconImage("FormDelete");
            m_aDeleteButton.HorizontalContentAlignment = HorizontalAlignment.Center;
            m_aDeleteButton.VerticalContentAlignment   = VerticalAlignment.Center;
            m_aDeleteButton.Width          = 24;
            m_aDeleteButton.Height         = 24;
            // Both buttons are right- and bottom-anchored and 24 wide. With right margins of 80
            // and 48, the delete button covers 80 to 104 units from the right edge and the pick
            // button covers 48 to 72, leaving an 8-unit gap with delete on the left.
            m_aDeleteButton.Margin         = new Thickness(0, 0, 80, 8);
            m_aDeleteButton.HorizontalAlignment = HorizontalAlignment.Right;
            m_aDeleteButton.VerticalAlignment   = VerticalAlignment.Bottom;
            m_aDeleteButton.Visibility     = Visibility.Hidden;
            m_aGrid.Children.Add(m_aDeleteButton);
            m_aPickButton                  = new Controls.Button();
            m_aPickButton.Style            = aPanel.GetStyle("ShinyAccessoryButtonStyle");
            m_aPickButton.Content          = Form.GetSmallIconImage("FormCamera");
            m_aPickButton.HorizontalContentAlignment = HorizontalAlignment.Center;
            m_aPickButton.VerticalContentAlignment   = VerticalAlignment.Center;
            m_aPickButton.Width            = 24;
            m_aPickButton.Height           = 24;
            m_aPickButton.Margin           = new Thickness(0, 0, 48, 8);
            m_aPickButton.HorizontalAlignment = HorizontalAlignment.Right;
            m_aPickButton.VerticalAlignment   = VerticalAlignment.Bottom;
            m_aPickButton.Visibility       = Visibility.Hidden;
            m_aGrid.Children.Add(m_aPickButton);
            m_aGrid.Margin                 = new Thickness(0);
            SetRow(m_aGrid, true);

            // The handlers are attached only after both buttons have been fully configured and
            // added to the grid.
            m_aDeleteButton.Click         += new RoutedEventHandler(DeleteButton_Click);
            m_aPickButton.Click           += new RoutedEventHandler(PickButton_Click);
        }

        /// <summary>
        /// Renders the source into a square Pbgra32 bitmap at 96 DPI, using an ellipse opacity mask
        /// so that the corners become transparent. The Image control keeps its default
        /// Stretch.Uniform, so a non-square photo is scaled to fit inside the square and is not
        /// cropped.
        /// </summary>
        public static ImageSource GetAvatarCircularImageSource(ImageSource aAvatarImageSource, double nDiameter)
        {
                Size                          oSize;
                int                           iSize;
                RenderTargetBitmap            oTargetBitmap;
                DrawingBrush                  oDrawingBrush;
                Controls.Image                oImageControl;

            oSize = new Size(nDiameter, nDiameter);
            // The bitmap needs whole pixels, so the size is rounded up. For example, a diameter of
            // 127.5 gives a 128×128 bitmap, and the ellipse keeps the exact 127.5 size.
            iSize = (int)Math.Ceiling(nDiameter);
            oTargetBitmap = new RenderTargetBitmap(iSize, iSize, 96, 96, PixelFormats.Pbgra32);
            // Only the alpha of the mask matters. Opaque black inside the ellipse keeps those
            // pixels, and everything outside the ellipse becomes transparent.
            oDrawingBrush = new DrawingBrush(new GeometryDrawing() { Geometry = new EllipseGeometry(new Rect(0, 0, nDiameter, nDiameter)), Brush = Brushes.Black });
            oImageControl = new Controls.Image();
            oImageControl.Source = aAvatarImageSource;
            oImageControl.OpacityMask = oDrawingBrush;
            // The control is not part of any visual tree, so Measure and Arrange are called by
            // hand. Without a layout pass it would have no size and Render would draw nothing.
            oImageControl.Measure(oSize);
            oImageControl.Arrange(new Rect(oSize));
            oTargetBitmap.Render(oImageControl);
            return oTargetBitmap;
        }

        /// <summary>
        /// Draws a branding-coloured disc with the icon centred on it at the icon's own size,
        /// without scaling. It returns a vector DrawingImage rather than a bitmap.
        /// </summary>
        public static ImageSource GetAvatarIconImageSource(ImageSource aIconImageSource, double nDiameter)
        {
                DrawingCollection             oDrawingCollection;
                SolidColorBrush               oBackgroundBrush;
                EllipseGeometry               oEllipseGeometry;
                GeometryDrawing               oEllipseDrawing;
                double                        nIconWidth;
                double                        nIconOffsetX;
                double                        nIconHeight;
                double                        nIconOffsetY;
                ImageDrawing                  oIconDrawing;

            oDrawingCollection = new DrawingCollection();
            oBackgroundBrush   = new SolidColorBrush(AppTheme.Singleton.ShinyColorBranding);
            oEllipseGeometry   = new EllipseGeometry(new Rect(new Size(nDiameter, nDiameter)));
            oEllipseDrawing    = new GeometryDrawing(oBackgroundBrush, null, oEllipseGeometry);
            oDrawingCollection.Add(oEllipseDrawing);

            // Centered on desired avatar diameter
            nIconWidth         = aIconImageSource.Width;
            // With a diameter of 128 and a 24-wide icon, the offset is (128 − 24) / 2 = 52. An
            // icon wider than the disc gets a negative offset and extends past the circle.
            nIconOffsetX       = (nDiameter - nIconWidth) / 2;

            nIconHeight        = aIconImageSource.Height;
            nIconOffsetY       = (nDiameter - nIconHeight) / 2;

            oIconDrawing = new ImageDrawing();
            oIconDrawing.ImageSource = aIconImageSource;
            oIconDrawing.Rect        = new Rect(nIconOffsetX, nIconOffsetY, nIconWidth, nIconHeight);            
            oDrawingCollection.Add(oIconDrawing);

            return new DrawingImage(new DrawingGroup() { Children = oDrawingCollection });
        }

        /// <summary>
        /// Draws the disc and then the first character of sInitials as a single glyph from Segoe
        /// UI. If sInitials is null or empty, or the font has no glyph for that character, only the
        /// plain disc is returned.
        /// </summary>
        public static ImageSource GetAvatarInitialImageSource(string sInitials, double nDiameter, double nFontSize)
        {
                double                        nRadius;
                DrawingCollection             oDrawingCollection;
                SolidColorBrush               oBackgroundBrush;
                EllipseGeometry               oEllipseGeometry;
                GeometryDrawing               oEllipseDrawing;
                GlyphTypeface                 oGlyphTypeface;
                ushort                        nGlyphIndex;
                
            nRadius            = nDiameter / 2;

            oDrawingCollection = new DrawingCollection();
            oBackgroundBrush   = new SolidColorBrush(AppTheme.Singleton.ShinyColorBranding);
            oEllipseGeometry   = new EllipseGeometry(new Rect(new Size(nDiameter, nDiameter)));
            oEllipseDrawing    = new GeometryDrawing(oBackgroundBrush, null, oEllipseGeometry);
            oDrawingCollection.Add(oEllipseDrawing);

            // Display only 1st character of initials(s)
            if ((sInitials != null) && (sInitials.Length > 0))
            {
                (oGlyphTypeface, nGlyphIndex) = _GetGlyphTypeface(sInitials[0]);

                // A null typeface is the signal from _GetGlyphTypeface that no glyph was found, so
                // the letter is skipped.
                if (oGlyphTypeface != null)
                {
                        double                    nAdvance;
                        double                    nXText;
                        double                    nHeight;
                        double                    nYText;
                        float                     nEmSize;
                        GlyphRun                  oGlyphRun;
                        GlyphRunDrawing           oTextDrawing;

                    // Advance widths are given in em units and are scaled by the font size here.
                    // For example, an advance of 0.6 at size 72 gives 43.2, and on a radius of 64
                    // the letter starts at 64 − 21.6 = 42.4, which centres it horizontally.
                    nAdvance           = nFontSize * oGlyphTypeface.AdvanceWidths[nGlyphIndex];
                    nXText             = nRadius - (nAdvance / 2);
                    
                    // The glyph origin is its baseline, so the baseline is moved half the cap
                    // height below the centre to centre a capital letter vertically. A cap height
                    // of 0.7 at size 72 gives 50.4, which puts the baseline at 64 + 25.2 = 89.2.
                    nHeight            = nFontSize * oGlyphTypeface.CapsHeight;
                    nYText             = nRadius + (nHeight / 2);

                    // This value is passed in the GlyphRun constructor's pixelsPerDip position,
                    // and the font size is passed as the rendering em size.
                    nEmSize            = 1;
                    oGlyphRun          = new GlyphRun(oGlyphTypeface, 0, false, nFontSize, nEmSize,
                        new[] { nGlyphIndex }, new Point(nXText, nYText), new[] { nAdvance }, 
                        null, null, null, null, null, null);
                    oTextDrawing       = new GlyphRunDrawing(new SolidColorBrush(AppTheme.Singleton.ShinyColorBrandingText), oGlyphRun);
                    oDrawingCollection.Add(oTextDrawing);
                }
            }

            return new DrawingImage(new DrawingGroup() { Children = oDrawingCollection });
        }

        //=================================================================================================
        // FormComponentImpl Implementation
        //-------------------------------------------------------------------------------------------------

        protected override void OnImageDataChanged(EventArgs e)
        {
            // The base handler runs first. The avatar is then redrawn, and the buttons are updated
            // because the delete button depends on whether ImageData is null.
            base.OnImageDataChanged(e);

            _UpdateAvatarImage();
            _UpdateButtonVisibility();
        }

        protected override void OnPlaceholderTextChanged(EventArgs e)
        {
            base.OnPlaceholderTextChanged(e);

            _UpdateAvatarImage();
            _UpdateButtonVisibility();
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            _UpdateButtonVisibility();
        }

        //=================================================================================================
        // Event Handlers
        //-------------------------------------------------------------------------------------------------

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            ConfirmDeleteImage();
        }

        private void PickButton_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog returns a nullable bool. Only an explicit true, meaning the user
            // confirmed a file, leads to a load; cancelling or closing the dialog does nothing.
            if (m_aFileDialog.ShowDialog(Form.FormWindow) == true)
            {
                SelectImageFromFile(m_aFileDialog.FileName);
            }
        }

        //=================================================================================================
        // Methods
        //-------------------------------------------------------------------------------------------------
        
        private void _UpdateAvatarImage()
        {
            // ImageData always takes priority over PlaceholderText. When the stock placeholder is
            // shown, m_aImage keeps its previous Source but is hidden.
            if (ImageData == null)
            {
                // A null or empty placeholder text shows the stock placeholder image. Any other
                // text is reduced to its first character by GetAvatarInitialImageSource.
                if (string.IsNullOrEmpty(PlaceholderText))
                {
                    m_aImage.Visibility = Visibility.Hidden;
                    m_aPlaceholderImage.Visibility = Visibility.Visible;
                }
                else
                {
                    m_aImage.Source = GetAvatarInitialImageSource(PlaceholderText, AVATAR_DIAMETER, AVATAR_FONTSIZE);
                    m_aImage.Visibility = Visibility.Visible;
                    m_aPlaceholderImage.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                    MemoryStream                  oImageStream;
                    JpegBitmapDecoder             oDecoder;
                    BitmapSource                  oRectImage;

                // The bytes are always decoded as JPEG, and only the first frame is used.
                oImageStream = new MemoryStream(ImageData);
                oDecoder = new JpegBitmapDecoder(oImageStream, BitmapCreateOptions.None, BitmapCacheOption.Default);
                oRectImage = oDecoder.Frames[0];

                m_aImage.Source = GetAvatarCircularImageSource(oRectImage, AVATAR_DIAMETER);
                m_aImage.Visibility = Visibility.Visible;
                m_aPlaceholderImage.Visibility = Visibility.Hidden;
            }
        }

        private void _UpdateButtonVisibility()
        {
            // The delete button needs both a picture and the enabled state, while the pick button
            // needs only the enabled state. For example, an enabled component with no image shows
            // only the camera button, and a disabled one shows neither.
            m_aDeleteButton.Visibility = ((ImageData != null) && EffectiveEnabled) ? Visibility.Visible : Visibility.Hidden;
            m_aPickButton.Visibility   = EffectiveEnabled ? Visibility.Visible : Visibility.Hidden;
        }
        
        /// <summary>
        /// Looks up the glyph for one character in Segoe UI and builds a new Typeface on every
        /// call. It returns (null, 0) when no glyph typeface is available or when the character has
        /// no entry in the glyph map.
        /// </summary>
        private static (GlyphTypeface GlyphTypeface, ushort Index) _GetGlyphTypeface(char chInitial)
        {
                GlyphTypeface                 oGlyphTypeface;
                ushort                        nGlyphIndex;

            oGlyphTypeface = null;
            Typeface oTypeface = new Typeface("Segoe UI");
            if ((oTypeface != null) 
                && oTypeface.TryGetGlyphTypeface(out oGlyphTypeface)
                && oGlyphTypeface.CharacterToGlyphMap.TryGetValue(chInitial, out nGlyphIndex))
            {
                return (oGlyphTypeface, nGlyphIndex);
            }
            else
            {
                return (GlyphTypeface: null, Index: 0);
            }
        }
    }
}
