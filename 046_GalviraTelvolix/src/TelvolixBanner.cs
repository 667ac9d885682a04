using System;
using System.Drawing;
using System.Windows.Forms;


namespace Galvira.Telvolix
{
	/// <summary>
	/// <para>
	/// The TelvolixBanner class is a simple control that is used for displaying what
	/// appears to be a banner.  It has a bottom border, and also contains an optional
	/// image and text displayed on the banner.
	/// </para>
	/// </summary>
	///
	public class TelvolixBanner : System.Windows.Forms.Control
	{
		public TelvolixBanner( ) : base( )
		{
			// A disabled control takes no input, so taps fall through to nothing and the banner
			// stays display only.
			Enabled				= false;            // Banner is display only
			m_aTitleFont		= m_aSubTitleFont =
					base.Font;                      // Use default font for title & subtitle
			m_tTitleColor		= m_tSubTitleColor =
					base.ForeColor;                 // Use cotrol foreground for title & subtitle
		}


		/// <summary>
		/// BorderStyle used to draw border on control.  Only BorderStyle.FixedSingle and
		/// BorderStyle.None are supported.
		/// </summary>
		///
		public BorderStyle BorderStyle
		{
			get { return m_nBorderStyle; }
			set
			{
				if (	value != BorderStyle.FixedSingle &&
						value != BorderStyle.None )
				{
					// Only FixedSingle and None are drawn; any other style is rejected here rather
					// than ignored at paint time.
					throw new ArgumentOutOfRangeException( );
				}
				if ( value != m_nBorderStyle )
				{
					m_nBorderStyle = value;
					Invalidate( );
				}
			}
		}


		/// <summary>
		/// Image drawn on control.
		/// </summary>
		///
		public Image Image
		{
			get { return m_aImage; }
			set
			{
				if ( value != m_aImage )
				{
					m_aImage = value;
					Invalidate( );
				}
			}
		}


		/// <summary>
		/// The origin of the image.  Accepts values from TelvolixOrigin, typically
		/// TopLeft, TopRight, BottomLeft, and BottomRight.
		/// </summary>
		///
		public TelvolixOrigin ImageOrigin
		{
			get { return m_nImageOrigin; }
			set
			{
				if ( value != m_nImageOrigin )
				{
					m_nImageOrigin = value;
					Invalidate( );
				}
			}
		}


		/// <summary>
		/// Title displayed in banner.  Same as Text property.
		/// </summary>
		///
		public string Title
		{
			get { return m_sTitle; }
			set
			{
				if ( value != m_sTitle )
				{
					m_sTitle = value;
					Invalidate( );
				}
			}
		}


		/// <summary>
		/// Title Font.
		/// </summary>
		///
		public Font TitleFont
		{
			get { return m_aTitleFont; }
			set
			{
				if ( value != m_aTitleFont )
				{
					m_aTitleFont = value;
					Invalidate( );
				}
			}
		}


		/// <summary>
		/// Title Color.
		/// </summary>
		///
		public Color TitleColor
		{
			get { return m_tTitleColor; }
			set
			{
				if ( value != m_tTitleColor )
				{
					m_tTitleColor = value;
					Invalidate( );
				}
			}
		}


		/// <summary>
		/// Alignment flags how the title is aligned within it's title bounds.  Valid
		/// values are ContentAlignment.TopLeft, TopCenter, TopRight, MiddleLeft,
		/// MiddleCenter, MiddleRight, BottomLeft, BottomCenter, BottomRight.
		/// </summary>
		///
		public ContentAlignment TitleAlignment
		{
			get { return m_nTitleAlignment; }
			set
			{
				if ( value != m_nTitleAlignment )
				{
					m_nTitleAlignment = value;
					Invalidate( );
				}
			}
		}


		/// <summary>
		/// Specifies where title is drawn within control.  Only X and Y of Rectangle are
		/// used (i.e the location).  Title is drawn within this area with alignment
		/// specified with TitleAlignment.  The .NET CF does not support word wrapping for
		/// the Label control.  Use this control if you want word wrapping.
		/// </summary>
		///
		public Rectangle TitleBounds
		{
			get { return m_tTitleBounds; }
			set
			{
				m_tTitleBounds = value;
				Invalidate( );
			}
		}


		/// <summary>
		/// Subtitle displayed in banner.
		/// </summary>
		///
		public string SubTitle
		{
			get { return m_sSubTitle; }
			set
			{
				if ( value != m_sSubTitle )
				{
					m_sSubTitle = value;
					Invalidate( );
				}
			}
		}


		/// <summary>
		/// Subtitle Font.
		/// </summary>
		///
		public Font SubTitleFont
		{
			get { return m_aSubTitleFont; }
			set
			{
				if ( value != m_aSubTitleFont )
				{
					m_aSubTitleFont = value;
					Invalidate( );
				}
			}
		}


		/// <summary>
		/// SubTitle Color.
		/// </summary>
		///
		public Color SubTitleColor
		{
			get { return m_tSubTitleColor; }
			set
			{
				if ( value != m_tSubTitleColor )
				{
					m_tSubTitleColor = value;
					Invalidate( );
				}
			}
		}


		/// <summary>
		/// Alignment flags how the subtitle is aligned within it's title bounds.  Values
		/// are same as TitleAlignment values.
		/// </summary>
		///
		public ContentAlignment SubTitleAlignment
		{
			get { return m_nSubTitleAlignment; }
			set
			{
				if ( value != m_nSubTitleAlignment )
				{
					m_nSubTitleAlignment = value;
					Invalidate( );
				}
			}
		}


		/// <summary>
		/// Specifies where sub title is drawn within control.  Works same as TitleBounds.
		/// </summary>
		///
		public Rectangle SubTitleBounds
		{
			get { return m_tSubTitleBounds; }
			set
			{
				m_tSubTitleBounds = value;
				Invalidate( );
			}
		}


		/// <summary>
		/// Title companion property.
		/// </summary>
		public override string Text
		{
			get { return m_sTitle; }
			// Routes through Title so a change repaints; the getter returns the title field, not
			// the base Text.
			set { Title = value; }
		}


		/// <summary>
		/// Font companion property.
		/// </summary>
		public override Font Font
		{
			get { return m_aTitleFont; }
			// Setting Font replaces both title and subtitle fonts with one value.
			set { m_aTitleFont = m_aSubTitleFont = value; Invalidate( ); }
		}


		protected override void OnPaint( PaintEventArgs e )
		{
			Graphics g = e.Graphics;
			int nWidth = Width;
			int nHeight = Height;

			if ( m_aImage != null )
			{
				int nImageWidth = m_aImage.Width;
				int nImageHeight = m_aImage.Height;
				int nImageLeft = 0;
				int nImageTop = 0;

				// TopLeft and any other origin leave the image at 0,0. An image wider or taller
				// than the control gets a negative offset and is clipped.
				switch ( m_nImageOrigin )
				{
					case TelvolixOrigin.TopRight : nImageLeft = nWidth - nImageWidth; break;
					case TelvolixOrigin.BottomLeft : nImageTop = nHeight - nImageHeight; break;
					case TelvolixOrigin.BottomRight : nImageLeft = nWidth - nImageWidth; nImageTop = nHeight - nImageHeight; break;
				}
				g.DrawImage( m_aImage, nImageLeft, nImageTop );
			}
			_DrawText( g, m_sTitle, m_aTitleFont, m_tTitleColor, m_nTitleAlignment, m_tTitleBounds );
			_DrawText( g, m_sSubTitle, m_aSubTitleFont, m_tSubTitleColor, m_nSubTitleAlignment, m_tSubTitleBounds );
			// Only a bottom line is drawn, one pixel above the bottom edge so it lies inside the
			// control.
			if ( m_nBorderStyle == BorderStyle.FixedSingle )
			{
				Pen aForePen = new Pen( ForeColor );
				int nBottom = nHeight - 1;
				g.DrawLine( aForePen, 0, nBottom, nWidth - 1, nBottom );
				aForePen.Dispose( );
			}
			// Base OnPaint runs last so Paint handlers draw on top of the banner.
			base.OnPaint( e );
		}
		private void _DrawText( Graphics g, string sText, Font aFont, Color tColor,
				ContentAlignment nAlignment, Rectangle tBounds )
		{
			// Null and empty text draw nothing and skip measuring.
			if ( sText == null || sText == "" )
			{
				return;
			}

			// If just top left alignment, don't need to calculate line width
			//
			if ( nAlignment == ContentAlignment.TopLeft )
			{
				Brush aBrush = new SolidBrush( tColor );
				g.DrawString( sText, aFont, aBrush, tBounds.X, tBounds.Y );
				aBrush.Dispose( );
				return;
			}

			// Calculate how much needs to be moved to get horizontal alignment.
			//
			int nLeft = tBounds.X;
			SizeF aSize = g.MeasureString( sText, aFont );
			int nWidth = (int)aSize.Width;
			int nTop = tBounds.Y;
			int nHeight = (int)aSize.Height;
			// Horizontal and vertical parts of the alignment are applied within tBounds. With
			// width 100 and text 40 wide, TopCenter shifts right by 30.
			switch ( nAlignment )
			{
				case ContentAlignment.TopCenter :
				case ContentAlignment.MiddleCenter :
				case ContentAlignment.BottomCenter :
						nLeft += ( tBounds.Width - nWidth ) / 2;
						break;
				case ContentAlignment.TopRight :
				case ContentAlignment.MiddleRight :
				case ContentAlignment.BottomRight :
						nLeft += tBounds.Width - nWidth;
						break;
			}
			switch ( nAlignment )
			{
				case ContentAlignment.MiddleLeft :
				case ContentAlignment.MiddleCenter :
				case ContentAlignment.MiddleRight :
						nTop += ( tBounds.Height - nHeight ) / 2;
						break;
				case ContentAlignment.BottomLeft :
				case ContentAlignment.BottomCenter :
				case ContentAlignment.BottomRight :
						nTop += tBounds.Height - nHeight;
						break;
			}

			Brush aTextBrush = new SolidBrush( tColor );
			g.DrawString( sText, aFont, aTextBrush, nLeft, nTop );
			aTextBrush.Dispose( );
		}


		private BorderStyle		m_nBorderStyle;			// Style of bottom border
		private Image			m_aImage;				// Image to be drawn
		private TelvolixOrigin		m_nImageOrigin;			// Origin of image (top left, top right, bottom left, bottom right) 
		private string			m_sTitle;				// Title text
		private Font			m_aTitleFont;			// Font for title text 
		private Color			m_tTitleColor;			// Color for title text
		private ContentAlignment	m_nTitleAlignment;	// Alignment within bounding rect
		private Rectangle		m_tTitleBounds;			// Bounding rectangle
		private string			m_sSubTitle;			// SubTitle text
		private Font			m_aSubTitleFont;		// Font for subtitle text	
		private Color			m_tSubTitleColor;		// Color for subtitle text
		private ContentAlignment	m_nSubTitleAlignment;	// Alignment within bounding rect
		private Rectangle		m_tSubTitleBounds;		// Bounding rectangle
	}
}
