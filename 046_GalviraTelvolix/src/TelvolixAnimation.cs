using System;
using System.Drawing;
using System.Windows.Forms;


namespace Galvira.Telvolix
{
	/// <summary>
	/// <para>
	/// The TelvolixAnimation class provides a simple control that allows an animated
	/// sequence of images to be loaded from an image, and animated at a preset
	/// frame-rate.
	/// </para>
	/// <para>
	/// The image is composed of 1 or more sprites layed out horizontally in one large
	/// image.  <see cref="ImageWidth"/> is set to the width of the sprites.  The number
	/// of sprites in the image is specified by setting the <see cref="ImageCount"/>
	/// property.
	/// </para>
	/// <para>
	/// The animation is displayed by setting the <see cref="Start"/> method is called.
	/// The control then automatically loops through the frames at the interval specified
	/// by <see cref="FrameInterval"/> until <see cref="Stop"/>
	/// is called.
	/// </para>
	/// </summary>
	public class TelvolixAnimation : System.Windows.Forms.Control
	{
		/// <summary>
		/// Default constructor.
		/// </summary>
		public TelvolixAnimation() : base( )
		{
			// The timer is created before any property can be set, so FrameInterval may be read or
			// written straight after construction; 250 ms gives four frames a second by default.
			m_aTimer			= new Timer( );
			m_aTimer.Interval	= 250;
			m_aTimer.Tick	   += new EventHandler( Timer_Tick );
		}


		/// <summary>
		/// Called from Dispose to actually perform the Dispose operation.
		/// </summary>
		/// <param name="fDisposing">True if called from Dispose method.</param>
		///
		protected override void Dispose( bool fDisposing )
		{
			// Only a managed dispose releases the timer; after this FrameInterval, Start and Stop
			// would throw because the field is null.
			if ( fDisposing && m_aTimer != null )
			{
				m_aTimer.Dispose( );
				m_aTimer = null;
			}
			base.Dispose( fDisposing );
		}


		/// <summary>
		/// Image to be animated.  Image is a single line on sprites layed out horzontally
		/// in one large image.  <see cref="TelvolixAnimation.ImageWidth"/> is set to the
		/// width of the sprite.  <see cref="TelvolixAnimation.ImageCount"/> is set to the
		/// number of sprites in the image.
		/// </summary>
		//
		public Image Image
		{
			get { return m_aImage; }
			set
			{
				m_aImage = value;
				Invalidate( );
			}
		}


		/// <summary>
		/// Width of each frame.
		/// </summary>
		//
		public int ImageWidth
		{
			get { return m_nImageWidth; }
			set { m_nImageWidth = value; }
		}


		/// <summary>
		/// Number of frames in Image.
		/// </summary>
		//
		public int ImageCount
		{
			get { return m_nImageCount; }
			set { m_nImageCount = value; }
		}


		/// <summary>
		/// Current frame of animation.
		/// </summary>
		//
		public int ImageIndex
		{
			get { return m_nImageIndex; }
			set
			{
				if ( m_nImageIndex != value )
				{
					m_nImageIndex = value;
					Invalidate( );
				}
			}
		}


		/// <summary>
		/// Frame interval time in milliseconds for animation.  Determines speed of
		/// animation.
		/// </summary>
		//
		public int FrameInterval
		{
			get { return m_aTimer.Interval; }
			set { m_aTimer.Interval = value; }
		}


		/// <summary>
		/// Start animation.
		/// </summary>
		//
		public void Start( )
		{
			if ( m_aTimer.Enabled == false )
			{
				// Refresh paints the current frame at once, so the first frame shows without
				// waiting one full interval.
				Refresh( );
				m_aTimer.Enabled = true;
			}
		}


		/// <summary>
		/// Stop animation.
		/// </summary>
		//
		public void Stop( )
		{
			if ( m_aTimer.Enabled )
			{
				m_aTimer.Enabled = false;
			}
		}


		protected override void OnPaintBackground( PaintEventArgs e )
		{
			// Background is erased only when nothing will be drawn; skipping it while animating
			// avoids flicker between frames.
			if ( m_aImage == null || m_nImageWidth == 0 || m_nImageCount == 0 )
			{
				base.OnPaintBackground( e );
			}
		}
		protected override void OnPaint( PaintEventArgs e )
		{
			if ( m_aImage != null && m_nImageWidth > 0 && m_nImageCount > 0 )
			{
				// The source rectangle picks one frame from the strip, e.g. index 2 with width 32
				// copies pixels 64 to 95. Nothing bounds ImageIndex, so an index past the last
				// frame draws outside the strip.
				e.Graphics.DrawImage(
						m_aImage,
						0,
						0,
						new Rectangle(
								m_nImageIndex * m_nImageWidth,
								0,
								m_nImageWidth,
								m_aImage.Height ),
						GraphicsUnit.Pixel );
			}
		}
		private void Timer_Tick( object sender, EventArgs e )
		{
			if ( m_nImageCount > 0 )
			{
				// Wraps back to frame 0 after the last frame, e.g. with 4 frames the index runs
				// 0,1,2,3,0.
				m_nImageIndex = ( m_nImageIndex + 1 ) % m_nImageCount;
			}
			// Refresh paints at once rather than waiting for a later Invalidate, keeping the frame
			// rate steady.
			Refresh( );
		}


		private Image	m_aImage;
		private int		m_nImageWidth;
		private int		m_nImageCount;
		private int		m_nImageIndex;
		private Timer	m_aTimer;
	}
}
