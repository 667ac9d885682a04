/*
 * Lays out a row with an optional image on the left and an editable one-line text field filling
 * the rest, both centred vertically in the view. _Layout places both subviews and runs after every
 * assignment to Frame and after SetText or SetImage. The spacing and offset properties only store
 * values, so they take effect at the next of those calls. DrawRect fills the background. The
 * border is stroked in DrawRect when MacVersion.IsBigSurOrHigher() is false, and is a rounded
 * layer border when it is true.
 */
using System;
using System.Drawing;
using AppKit;
using CoreGraphics;
using Galvira.AppBase;
using Galvira.Mac;

namespace Galvira.Forms.Elements
{
	public class ImageTextField : NSView
	{
		private NSTextField m_aField;
		private NSImageView m_aImage;

		/// <summary>
		/// Starting size of the row. The constructor places it at y = HEIGHT, and WidthSizable lets
		/// the superview stretch its width.
		/// </summary>
		internal const float WIDTH = 400f;
		internal const float HEIGHT = 28f;
		internal const float TEXTFIELDHEIGHT = 21f;

		/// <summary>
		/// Width reserved left of the text when no image is set. _Layout adds Padding plus 4 to it.
		/// </summary>
		private nfloat m_nDefaultImageWidth = 0;
		/// <summary>
		/// Added to the centred y of the image, and below to the centred y of the text field.
		/// </summary>
		private nfloat m_nDefaultImageYOffSet = 0;
		private nfloat m_nDefaultTextYOffSet = 0;
		private nfloat m_nImageTextSpacer = 4;
		private float m_nPadding = 8;
		private bool m_fBorder;
		private NSColor m_aBackgroundColor;
		private NSColor m_aBorderColor;

		public ImageTextField ()
		{
			// This assignment goes through the Frame override below, so _Layout runs here while
			// both subviews are still null.
			Frame = new RectangleF( 0, HEIGHT, WIDTH, HEIGHT );
			AutoresizingMask = NSViewResizingMask.WidthSizable;
			AutoresizesSubviews = true;

			m_aImage = new NSImageView();
			m_aImage.Hidden = true;
			m_aImage.AutoresizingMask = NSViewResizingMask.MaxXMargin | NSViewResizingMask.MinYMargin;
			AddSubview( m_aImage );

			// Ceiling(3.5) gives y = 4, so the first frame is 8, 4, 392, 21. _Layout replaces it
			// once text, an image or a frame is set.
			m_aField = new TextField( new RectangleF( m_nPadding, (float)System.Math.Ceiling(3.5),
			                                              WIDTH - m_nPadding,TEXTFIELDHEIGHT ) );
			m_aField.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MinYMargin;
			m_aField.Selectable = true;
			m_aField.FocusRingType = NSFocusRingType.Exterior;
			m_aField.Editable = true;
			m_aField.BackgroundColor = NSColor.Clear;
			m_aField.Bordered = false;
			m_aField.Cell.Wraps = false;
			AddSubview( m_aField );

			_Init();
		}

		/// <summary>
		/// At least 21 points, rounded up to a whole point. A field whose intrinsic height is 22.4
		/// yields 23.
		/// </summary>
		private nfloat HeightTextField	
		{ get { return (nfloat)System.Math.Ceiling( System.Math.Max( 21, m_aField.IntrinsicContentSize.Height ) ); } }


		/// <summary>
		/// The layer must exist before _BigSurBorder touches Layer, so WantsLayer is set first. The
		/// Color and Border setters call _BigSurBorder later and rely on this.
		/// </summary>
		private void _Init()
		{
			if ( MacVersion.IsBigSurOrHigher() )
			{
				WantsLayer = true;
				Layer.CornerRadius = 4;
				_BigSurBorder();
			}
		}

		public NSTextField TextField
		{ get { return m_aField ; } }

		public NSImageView ImageField
		{ get { return m_aImage; } }

		public nfloat DefaultImageWidth
		{
			get { return m_nDefaultImageWidth; }
			set { m_nDefaultImageWidth = value; }
		}

		public nfloat DefaultImageYOffSet
		{
			get { return m_nDefaultImageYOffSet ; }
			set { m_nDefaultImageYOffSet = value; }
		}

		public nfloat DefaultTextYOffSet
		{
			get { return m_nDefaultTextYOffSet ; }
			set { m_nDefaultTextYOffSet = value; }
		}

		public nfloat ImageTextSpacer
		{
			get { return m_nImageTextSpacer; }
			set { m_nImageTextSpacer = value; }
		}

		public float Padding
		{
			get { return m_nPadding; }
			set { m_nPadding = value; }
		}

		public void SetText( string sValue )
		{
			m_aField. StringValue = sValue ?? string.Empty;
			_Layout();
		}

		public void SetImage( NSImage aImage )
		{
			m_aImage.Image = aImage;
			_Layout();

		}

		private void _Layout()
		{
			// The constructor assigns Frame before the subviews exist. Without this check, that
			// first call would dereference a null image view.
			if ( m_aImage == null )
			{ return; }

			// Without an image and with the defaults (width 0, padding 8), the text starts at x =
			// 0 + 8 + 4 = 12.
			nfloat x = m_nDefaultImageWidth + m_nPadding + 4;
			if ( m_aImage.Image != null )
			{
				CGSize sz = m_aImage.Image.Size;
				m_aImage.Hidden = false;

				// With a 16×16 image in a 28-point row and offset 0, y = ceil(14 − 8) = 6. The
				// text then starts at 16 + 8 + 4 = 28.
				int y = (int)System.Math.Ceiling( Frame.Height / 2 - sz.Height / 2 + m_nDefaultImageYOffSet );
				m_aImage.Frame = new CGRect( m_nPadding,  y, sz.Width, sz.Height );
				x = sz.Width + m_nPadding + ImageTextSpacer;
			}

			// With a 21-point field in a 28-point row, y = ceil(14 − 10.5) = 4. The width runs
			// from x to the right edge.
			m_aField.Frame = new CGRect( x, System.Math.Ceiling( Frame.Height / 2 - HeightTextField / 2 +  m_nDefaultTextYOffSet ),
			                             Frame.Size.Width - x, HeightTextField );
		}

		public override CGRect Frame
		{
			get { return base.Frame;  }
			set
			{
				base.Frame = value;
				_Layout();
			}
		}

		public NSColor BackgroundColor {
			get {
				return m_aBackgroundColor;
			}
			set {
				m_aBackgroundColor = value;
				_BigSurBorder();
				SetNeedsDisplayInRect( Bounds );
			}
		}

		public NSColor BorderColor {
			get {
				return m_aBorderColor;
			}
			set {
				m_aBorderColor = value;
				_BigSurBorder();
			}
		}

		public bool Border {
			get {
				return m_fBorder;
			}
			set {
				m_fBorder = value;
				SetNeedsDisplayInRect( Bounds );
				_BigSurBorder();
			}
		}

		/// <summary>
		/// The width of 1 leaves horizontal size to the superview. The height is the larger of
		/// field + 2 and the image height, e.g. max(23, 16) = 23.
		/// </summary>
		public override CGSize IntrinsicContentSize => new CGSize( 1, System.Math.Max( HeightTextField + 2,
		                                                                               (m_aImage.Image == null? 0: m_aImage.Image.Size.Height) ) );

		public override void DrawRect( CGRect dirtyRect )
		{
			if ( BackgroundColor != NSColor.Clear && BackgroundColor != null )
			{
				BackgroundColor.Set();
				NSGraphics.RectFill( Bounds );
			}
			// On systems where IsBigSurOrHigher() is true, the border is the layer border set in
			// _BigSurBorder, so it is not drawn here.
			if ( !MacVersion.IsBigSurOrHigher() && Border && BorderColor != NSColor.Clear && BorderColor != null )
			{
				BorderColor.Set();
				NSGraphics.FrameRect( Bounds );
			}

			base.DrawRect( dirtyRect );
		}

		private void _BigSurBorder()
		{
			if ( MacVersion.IsBigSurOrHigher() )
			{
				if ( Border )
				{
					// A null BorderColor draws no border, as in DrawRect on older systems.
					Layer.BorderColor = (this.BorderColor ?? NSColor.Clear).CGColor;
					// The width stays 1 in both branches, and a clear colour hides the border.
					// Toggling Border therefore changes only the colour.
					Layer.BorderWidth = 1;
				}
				else
				{
					Layer.BorderColor = NSColor.Clear.CGColor;
					Layer.BorderWidth = 1;
				}
				UpdateLayer();
			}
		}
	}
}
