/*
 * Animates a strip of white bars on black following the bit patterns of a sequencer created from
 * the HHDUC challenge. Each timer tick advances the sequencer, draws the current pattern into an
 * off-screen bitmap and repaints the control from it. The style chooses the strip's orientation
 * and the direction in which it runs. The bitmap is discarded whenever the style, the challenge or
 * the size changes, and OnPaint rebuilds it when it is next needed.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Galvira.FinTS.Forms
{
	/// <summary>
	/// Steuerelement zur Generierung der Bildfolge für optische TAN-Verfahren.
	/// </summary>
	public class FinTanBeamerControl : Control
	{
		//-----------------------------------------------------------
		// FinTanBeamerControl
		//-----------------------------------------------------------
		public	FinTanBeamerControl()
		{
			// Style bits override
			// .. this is a visual control
			// .. don't want Tab adding control to its tab order
			SetStyle( ControlStyles.Selectable, false );
			// .. draw via OnPaint, not WM_PAINT message
			SetStyle( ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint, true );

			this.AccessibleRole = AccessibleRole.Animation;
			this.AccessibleDescription = "Animierte Grafik für optische Kopplung mit TAN-Leser.";
			// Opaque together with the empty OnPaintBackground means every pixel comes from the
			// buffer drawn in OnPaint.
			this.DoubleBuffered = true;

			// The timer starts disabled; a non-null ChallengeHHDUC or Start enables it, and
			// Interval changes the 50 ms default.
			m_aTimer = new Timer();
			m_aTimer.Interval = 50;
			
			m_aTimer.Tick += new EventHandler( Timer_Tick );
		}

		protected override void Dispose( bool fDisposing )
		{
			if( m_aTimer != null )
			{
				m_aTimer.Dispose();
				m_aTimer = null;
			}

			base.Dispose( fDisposing );
		}

		/// <summary>
		/// Startet die Animation.
		/// </summary>
		public void Start()
		{
			if( m_aTimer != null )
				m_aTimer.Enabled = true;
		}

		/// <summary>
		/// Beendet die Animation.
		/// </summary>
		public void Stop()
		{
			if( m_aTimer != null )
				m_aTimer.Enabled = false;
		}

		/// <summary>
		/// Stil der optischen Kopplung.
		/// </summary>
		public FinTanBeamerStyle Style
		{
			get
			{
				return m_nStyle;
			}

			set
			{
				// The orientation of the whole drawing depends on the style, so the buffer is
				// dropped and OnPaint redraws the current pattern without advancing it.
				if( value != m_nStyle )
				{
					m_nStyle = value;
					_DisposePaintBuffer();
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Interval zwischen Animationsschritten in Millisekunden.
		/// </summary>
		public int Interval
		{
			get
			{
				return m_aTimer.Interval;
			}

			set
			{
				m_aTimer.Interval = value;
			}
		}

		/// <summary>
		/// TAN-Challenge, für die Bildfolge generiert werden soll.
		/// </summary>
		public FinChallengeHHDUC ChallengeHHDUC
		{
			get
			{
				return m_aChallengeHHDUC;
			}

			set
			{
				// The timer is off while the sequencer is swapped, so no tick advances the old
				// one; a null challenge leaves the animation stopped.
				m_aTimer.Enabled = false; // attempt to keep transitions smooth
				m_aChallengeHHDUC = value;

				if( m_aChallengeHHDUC != null )
				{
					m_aSequencer = m_aChallengeHHDUC.CreateSequencer();
					m_aTimer.Enabled = true;
				}
				else
					m_aSequencer = null;

				_DisposePaintBuffer();
				Invalidate();
			}
		}

		//-----------------------------------------------------------
		// Private
		//-----------------------------------------------------------
		FinChallengeHHDUC m_aChallengeHHDUC;
		FinChallengeHHDUCSequencer m_aSequencer;
		Timer m_aTimer;
		FinTanBeamerStyle m_nStyle;
		Bitmap m_aPaintBuffer;

		//-----------------------------------------------------------
		protected override void OnPaintBackground( PaintEventArgs pevent )
		{
			// not allowing the base class to paint the background saves us some flicker
		}

		//-----------------------------------------------------------
		protected override void OnPaint( PaintEventArgs e )
		{
			if( m_aPaintBuffer != null )
			{
				if( (m_aPaintBuffer.Width != Width) || (m_aPaintBuffer.Height != Height) )
					_DisposePaintBuffer();
			}

			if( m_aPaintBuffer == null )
			{
				m_aPaintBuffer = new Bitmap( Width, Height );
				_UpdatePaintBuffer();
			}

			e.Graphics.DrawImage( m_aPaintBuffer, 0, 0 );
		}

		//-----------------------------------------------------------
		void Timer_Tick( object sender, EventArgs e )
		{
			// Pausing the timer and painting synchronously with Refresh makes each interval count
			// from the end of the repaint, so ticks cannot pile up behind a slow paint.
			m_aTimer.Stop();

			if( m_aSequencer != null )
				m_aSequencer.NextPattern();
			_UpdatePaintBuffer();
			this.Refresh();

			m_aTimer.Start();
		}

		//-----------------------------------------------------------
		void _UpdatePaintBuffer()
		{
			// The buffer exists only after the first OnPaint, so ticks before that just advance
			// the pattern.
			if( (m_aPaintBuffer != null) && (m_aSequencer != null) )
			{
				Graphics g = Graphics.FromImage( m_aPaintBuffer );
				_PaintFlickerImage( g, m_aSequencer.GetCurrentPattern() );
				g.Dispose();
			}
		}

		//-----------------------------------------------------------
		void _DisposePaintBuffer()
		{
			if( m_aPaintBuffer != null )
			{
				m_aPaintBuffer.Dispose();
				m_aPaintBuffer = null;
			}
		}

		//-----------------------------------------------------------
		void _PaintFlickerImage( Graphics g, BitArray vPattern )
		{
			int nWidth = 0;
			int nHeight = 0;
			// Vertical styles swap width and height so the layout below works in strip
			// coordinates, with x along the strip and y across it.
			switch( m_nStyle )
			{
			case FinTanBeamerStyle.Horizontal:
			case FinTanBeamerStyle.Tangram:
				nWidth = Width;
				nHeight = Height;
				break;
			case FinTanBeamerStyle.VerticalLeftHanded:
			case FinTanBeamerStyle.VerticalRightHanded:
				nWidth = Height;
				nHeight = Width;
				break;
			}

			// Hintergrund ist schwarz
			g.Clear( Color.Black );

			int nMargin = 8;
			int nHorizSpan = nWidth - 2 * nMargin;
			int nVertSpan = nHeight - 2 * nMargin;

			// Each cell is one fifth of the span. Example: a width of 181 gives a span of 165 and
			// 33 px cells; each bar fills the middle three quarters of its cell, from 0.125 to
			// 0.875.
			float fCellWidth = nHorizSpan * 10.5f / 52.5f;
			float fCellHeight = (float) nVertSpan;

			float fX = nMargin;

			Brush aBrush = new SolidBrush( Color.White );

			for( int n = 0; n < vPattern.Length; n++ )
			{
				if( vPattern[n] )
				{
					RectangleF aRect = RectangleF.Empty;
					switch( m_nStyle )
					{
					case FinTanBeamerStyle.Horizontal:
					case FinTanBeamerStyle.Tangram:
						aRect = new RectangleF( fX + 0.125f * fCellWidth, nMargin, fCellWidth * 0.75f, fCellHeight );
						break;
					case FinTanBeamerStyle.VerticalLeftHanded:
						// Left-handed strips run top to bottom and right-handed ones bottom to
						// top, so a right-handed bar's top is Height − fX − 0.875 of a cell.
						aRect = new RectangleF( Width - nMargin - fCellHeight, fX + 0.125f * fCellWidth, fCellHeight, fCellWidth * 0.75f );
						break;
					case FinTanBeamerStyle.VerticalRightHanded:
						aRect = new RectangleF( nMargin, Height - fX - 0.875f * fCellWidth, fCellHeight, fCellWidth * 0.75f );
						break;
					}
					_FillRoundedRect( g, aBrush, Rectangle.Round( aRect ), 4 );
                }

                fX += fCellWidth;
			}

			// Orientierungspfeile			
			aBrush.Dispose();

			// The arrows are 11 by 6 px triangles centred on the first and fifth cells; with 33 px
			// cells nArrowX is 8 + 10 = 18 and nArrowY is 8 + 142 = 150, because Math.Round takes
			// 10.5 and 142.5 to the even neighbour.
			int nArrowX = nMargin + (int) Math.Round( fCellWidth / 2 - 6 );
			int nArrowY = nMargin + (int) Math.Round( 4 * fCellWidth + fCellWidth / 2 - 6 );

			Point[] pTopLeft = new Point[] {
				_Transform( nArrowX, 0 ),
				_Transform( nArrowX + 11, 0 ),
				_Transform( nArrowX + 5, 6 )
			};

			Point[] pBottomRight = new Point[] {
				_Transform( nArrowY, 0 ),
				_Transform( nArrowY + 11, 0 ),
				_Transform( nArrowY + 5, 6 )
			};

			Brush aArrowBrush = new SolidBrush( Color.FromArgb( 64, 96, 128 ) );
			g.FillPolygon( aArrowBrush, pTopLeft );
			g.FillPolygon( aArrowBrush, pBottomRight );
			aArrowBrush.Dispose();
		}

		//-----------------------------------------------------------
		Point _Transform( int x, int y )
		{
			// Maps (position along the strip, depth from its edge) into control coordinates: the
			// right edge for left-handed, the left edge measured from the bottom for right-handed,
			// and the top edge otherwise, including Tangram, so the arrow tips point inward.
			switch( m_nStyle )
			{
				case FinTanBeamerStyle.VerticalLeftHanded:
					return new Point( Width - y, x );
				case FinTanBeamerStyle.VerticalRightHanded:
					return new Point( y, Height - x );
				default:
					return new Point( x, y );
			}
		}

		//-----------------------------------------------------------
		static void _FillRoundedRect( Graphics g, Brush aBrush, Rectangle tRect, int nRadius )
		{
			g.FillRectangle( aBrush, tRect );
		}
	}
}
