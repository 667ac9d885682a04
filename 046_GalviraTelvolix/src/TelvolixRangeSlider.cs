using System;
using System.Drawing;
using System.Windows.Forms;

namespace Galvira.Telvolix
{
	public partial class TelvolixRangeSlider : Control
	{
		/// <summary>
		/// Invariant kept by the setters: Minimum &lt;= LowerValue &lt;= UpperValue &lt;= Maximum.
		/// </summary>
		int                     m_nMinimum;
		int                     m_nMaximum;
		int                     m_nTickFrequency;
		TelvolixTickStyle			m_nTickStyle;
		int						m_nLowerValue;
		int						m_nUpperValue;
		// other members of tracker bar
		int						m_nWidth;         // cached control's width
		int						m_nScaleLeft;     // where scale (tick marks) start
		int						m_nScaleWidth;    // width of the ruler part of the control
		// thumb and tick sizes
		int						m_xLowerThumb;
		int						m_xUpperThumb;
		static int				g_nThumbWidth;
		static int				g_nThumbHeight;
		static int				g_nTickWidth;
		static int				g_nTickHeight;
		static int				g_nTrackHeight;

		// drag stuff
		enum DragWhat { DragNone, DragLower, DragUpper };
		int						m_xDragGrabOffset;
		DragWhat				m_nDragWhat = DragWhat.DragNone;

		public event System.EventHandler LowerValueChanged;
		public event System.EventHandler UpperValueChanged;

		/// <summary>
		/// Sizes are scaled once for the screen's DPI and shared by all instances.
		/// </summary>
		static TelvolixRangeSlider()
		{
			g_nThumbWidth = TelvolixDC.ScaleX( 7 );
			g_nThumbHeight = TelvolixDC.ScaleY( 16 );
			g_nTickWidth = TelvolixDC.ScaleX( 1 );
			g_nTickHeight = TelvolixDC.ScaleY( 2 );
			g_nTrackHeight = TelvolixDC.ScaleY( 4 );
		}

		public TelvolixRangeSlider()
		{
			m_nLowerValue = m_nMinimum = 0;
			m_nUpperValue = m_nMaximum = 10;
			m_nTickFrequency = 1;
			_Layout();
		}

		public int  Minimum
		{
			get
			{
				return m_nMinimum;
			}

			// Changing Minimum may push Maximum and both values up. The thumb positions are
			// recomputed afterwards anyway because the scale changed even when the values did not.
			set
			{
				if ( value != m_nMinimum )
				{
					m_nMinimum = value;

					// bump up the maximum if necessary
					if ( m_nMaximum < m_nMinimum )
					{
						m_nMaximum = m_nMinimum;
					}

					// bump up the selection if necessary
					if ( m_nLowerValue < m_nMinimum )
					{
						// Going through the property rather than the field raises
						// LowerValueChanged and keeps the other value in order.
						LowerValue = m_nMinimum;
					}
					if ( m_nUpperValue < m_nMinimum )
					{
						UpperValue = m_nMinimum;
					}

					// update the position of the thumb indicating the position of the selection
					m_xLowerThumb = _ComputeThumbPosition( m_nLowerValue );
					m_xUpperThumb = _ComputeThumbPosition( m_nUpperValue );

					Invalidate();
				}
			}
		}

		public int  Maximum
		{
			get
			{
				return m_nMaximum;
			}

			set
			{
				if ( value != m_nMaximum )
				{
					m_nMaximum = value;

					// bump down the minimum if necessary
					if ( m_nMaximum < m_nMinimum )
					{
						m_nMinimum = m_nMaximum;
					}

					// bump down selected value if necessary
					if ( m_nUpperValue > m_nMaximum )
					{
						UpperValue = m_nMaximum;
					}
					if ( m_nLowerValue > m_nMaximum )
					{
						LowerValue = m_nMaximum;
					}

					// update the position of the thumb indicating the position of the selection
					m_xLowerThumb = _ComputeThumbPosition( m_nLowerValue );
					m_xUpperThumb = _ComputeThumbPosition( m_nUpperValue );

					Invalidate();
				}
			}
		}

		public int  TickFrequency
		{
			get
			{
				return m_nTickFrequency;
			}

			set
			{
				if ( value != m_nTickFrequency )
				{
					m_nTickFrequency = value;
					Invalidate();
				}
			}
		}

		public TelvolixTickStyle TickStyle
		{
			get
			{
				return m_nTickStyle;
			}

			set
			{
				if ( value != m_nTickStyle )
				{
					m_nTickStyle = value;
					Invalidate();
				}
			}
		}

		public int	LowerValue
		{
			get
			{
				return m_nLowerValue;
			}

			// Values below Minimum are clamped, but values above Maximum are not clamped here; a
			// larger lower value instead drags UpperValue with it, which clamps to Maximum.
			set
			{
				if ( value != m_nLowerValue )
				{
					// check for bad new value
					int nNewLowerValue = (value < m_nMinimum ? m_nMinimum : value);

					// compare new with old value and update thumb if appropriate
					if ( nNewLowerValue != m_nLowerValue )
					{
						m_nLowerValue = nNewLowerValue;

						// now update the upper value if needed
						if ( nNewLowerValue > m_nUpperValue )
						{
							UpperValue = nNewLowerValue;
						}

						OnLowerValueChanged( EventArgs.Empty );
					}

					// compare new with old thumb position and update thumb if appropriate
					int xThumb = _ComputeThumbPosition( nNewLowerValue );
					// Both the old and the new thumb rectangles are invalidated so the old image
					// is erased and the new one drawn.
					if ( xThumb != m_xLowerThumb )
					{
						_InvalidateLowerThumb( m_xLowerThumb ); // erase old thumb
						_InvalidateLowerThumb( xThumb );        // draw new thumb
						m_xLowerThumb = xThumb;
					}
				}
			}
		}
		
		public int	UpperValue
		{
			get
			{
				return m_nUpperValue;
			}

			set
			{
				if ( value != m_nUpperValue )
				{
					// check for bad new value
					int nNewUpperValue = (value > m_nMaximum ? m_nMaximum : (value < m_nMinimum ? m_nMinimum : value));

					// compare new with old value and update thumb if appropriate
					if ( nNewUpperValue != m_nUpperValue )
					{
						m_nUpperValue = nNewUpperValue;

						// now update the lower value if needed
						if ( nNewUpperValue < m_nLowerValue )
						{
							LowerValue = nNewUpperValue;
						}

						OnUpperValueChanged( EventArgs.Empty );
					}

					// compare new with old thumb position and update thumb if appropriate
					int xThumb = _ComputeThumbPosition( nNewUpperValue );
					if ( xThumb != m_xUpperThumb )
					{
						_InvalidateUpperThumb( m_xUpperThumb );
						_InvalidateUpperThumb( xThumb );
						m_xUpperThumb = xThumb;
					}
				}
			}
		}

		public virtual void OnLowerValueChanged( EventArgs e )
		{
			if ( LowerValueChanged != null )
			{
				LowerValueChanged( this, e );
			}
		}

		public virtual void OnUpperValueChanged( EventArgs e )
		{
			if ( UpperValueChanged != null )
			{
				UpperValueChanged( this, e );
			}
		}

		/// <summary>
		/// The lower thumb's hit area reaches g_nThumbWidth to the left of m_xLowerThumb and the
		/// upper thumb's reaches to the right of m_xUpperThumb. A tap elsewhere steps a value by
		/// one TickFrequency, and a tap between the thumbs shrinks the range from the top.
		/// </summary>
		protected override void OnMouseDown( MouseEventArgs e )
		{
			int x = e.X;

			// see where the tap happened relative to the thumbs
			if ( x <= m_xLowerThumb )
			{
				// tap might have been on the lower thumb...
				if ( x >= (m_xLowerThumb - g_nThumbWidth) )
				{
					// yes, user tapped to start dragging lower thumb
					m_xDragGrabOffset = (x - m_xLowerThumb);
					m_nDragWhat = DragWhat.DragLower;
					// Capture keeps mouse moves and the release coming to this control when the
					// stylus leaves it during a drag.
					Capture = true;
					_InvalidateLowerThumb( m_xLowerThumb ); // erase old thumb
					// Update paints at once so the thumb appears in its pressed state before any
					// move arrives.
					Update();
				}
				else
				{
					// user tapped to move thumb left one tick
					LowerValue = m_nLowerValue - m_nTickFrequency;
				}
			}
			else if ( x >= m_xUpperThumb )
			{
				// tap might have been on the upper thumb...
				if ( x <= (m_xUpperThumb + g_nThumbWidth) )
				{
					// yes, user tapped to start dragging upper thumb
					m_xDragGrabOffset = (x - m_xUpperThumb);
					m_nDragWhat = DragWhat.DragUpper;
					Capture = true;
					_InvalidateUpperThumb( m_xUpperThumb ); // erase old thumb
					Update();
				}
				else
				{
					// user tapped to move thumb right one tick
					UpperValue = m_nUpperValue + m_nTickFrequency;
				}
			}
			else
			{
				// user tapped between thumbs, decrement upper
				UpperValue = m_nUpperValue - m_nTickFrequency;
			}

			base.OnMouseDown( e );
		}

		protected override void OnMouseMove( MouseEventArgs e )
		{
			if ( m_nDragWhat != DragWhat.DragNone )
			{
				// remove drag grab offset so that the new thumb position
				// will be relative to the start of the thumb, not wherever
				// the user clicks on the thumb when starting to drag.
				int xDrag = e.X - m_xDragGrabOffset;

				// compute new value based on thumb drag position
				int nValue = _ComputeValue( xDrag, m_nDragWhat );

				// update thumb appropriately
				if ( m_nDragWhat == DragWhat.DragUpper )
				{
					UpperValue = nValue;
				}
				else
				{
					LowerValue = nValue;
				}

				// Painting right away keeps the thumb following the stylus instead of waiting for
				// queued paint messages.
				Update();
			}
			
			base.OnMouseMove( e );
		}

		protected override void OnMouseUp( MouseEventArgs e )
		{
			if ( m_nDragWhat != DragWhat.DragNone )
			{
				Capture = false;

				switch( m_nDragWhat )
				{
					// Repaints the thumb that was dragged, since its pressed look depends on
					// m_nDragWhat, which is cleared just after.
					case DragWhat.DragLower: _InvalidateLowerThumb( m_xLowerThumb ); break;
					case DragWhat.DragUpper: _InvalidateUpperThumb( m_xUpperThumb ); break;
				}

				m_nDragWhat = DragWhat.DragNone;
			}

			base.OnMouseUp( e );
		}

		protected override void OnResize( EventArgs e )
		{
			_Layout();
			Invalidate();
			base.OnResize( e );
		}

		protected override void OnPaint( PaintEventArgs e )
		{
			Graphics g = e.Graphics;

			int nTrackTop;
			int nScaleTop;
			// With the ticks below, the track sits at the top and the scale under the thumb;
			// otherwise the ticks come first and the track is moved down by the tick height plus
			// one pixel.
			if ( m_nTickStyle == TelvolixTickStyle.Bottom )
			{
				nTrackTop = 0;
				nScaleTop = g_nThumbHeight + TelvolixDC.ScaleY( 1 );
			}
			else
			{
				nTrackTop = g_nTickHeight + TelvolixDC.ScaleY( 1 );
				nScaleTop = 0;
			}

			_DrawTrack( g, nTrackTop );
			_DrawLowerThumb( g, m_xLowerThumb, nTrackTop, (m_nDragWhat == DragWhat.DragLower) );
			_DrawUpperThumb( g, m_xUpperThumb, nTrackTop, (m_nDragWhat == DragWhat.DragUpper) );
			_DrawScale( g, nScaleTop );
		}

		void _InvalidateLowerThumb( int x )
		{
			// This must match the track top used in OnPaint, or part of the thumb would not be
			// repainted.
			int yTop = (m_nTickStyle == TelvolixTickStyle.Bottom) ? 0 : (g_nTickHeight + TelvolixDC.ScaleY( 1 ));
			Rectangle r = new Rectangle( x - g_nThumbWidth + 1, yTop, g_nThumbWidth, g_nThumbHeight );
			Invalidate( r );
		}

		void _InvalidateUpperThumb( int x )
		{
			int yTop = (m_nTickStyle == TelvolixTickStyle.Bottom) ? 0 : (g_nTickHeight + TelvolixDC.ScaleY( 1 ));
			Rectangle r = new Rectangle( x + g_nTickWidth - 1, yTop, g_nThumbWidth, g_nThumbHeight );
			Invalidate( r );
		}

		void _DrawTrack( Graphics g, int y )
		{
			if ( m_nTickStyle == TelvolixTickStyle.Top )
			{
				y += g_nThumbWidth;
			}
			// Centres the track vertically within the thumb height.
			y += (g_nThumbHeight - g_nThumbWidth - g_nTrackHeight) / 2;
			Brush tBrush = new SolidBrush( ForeColor );
			g.FillRectangle( tBrush, 0, y, m_nWidth, g_nTrackHeight );
			tBrush.Dispose();

			tBrush = new SolidBrush( BackColor );
			g.FillRectangle( tBrush,
				TelvolixDC.ScaleX( 1 ),
				y + TelvolixDC.ScaleY( 1 ),
				m_nWidth - TelvolixDC.ScaleX( 2 ),
				g_nTrackHeight - TelvolixDC.ScaleY( 2 )
				);
			tBrush.Dispose();
		}

		void _DrawScale( Graphics g, int nScaleTop )
		{
			Brush tBrush = new SolidBrush( ForeColor );
			g.FillRectangle( tBrush, m_nScaleLeft, nScaleTop, g_nTickWidth, g_nTickHeight );
			// Ticks between the ends are drawn every TickFrequency. A TickFrequency of zero or
			// less draws no ticks between the ends.
			for ( int nValue = m_nMinimum + m_nTickFrequency; m_nTickFrequency > 0 && nValue < m_nMaximum; nValue += m_nTickFrequency )
			{
				int x = _ComputeThumbPosition( nValue );
				g.FillRectangle( tBrush, x, nScaleTop, g_nTickWidth, g_nTickHeight );
			}
			// The last tick ends exactly on the scale's right edge; the interior ticks use the
			// same width - 1 mapping as the thumbs.
			g.FillRectangle( tBrush, (m_nScaleLeft + m_nScaleWidth) - 1, nScaleTop, g_nTickWidth, g_nTickHeight);
			tBrush.Dispose();
		}

		// In all of the following code, the "ruler" part of the
		// tracker bar starts at m_nScaleLeft, has m_nScaleWidth wide, and
		// ends at x=m_nScaleLeft+m_nScaleWidth.

		int _ComputeThumbPosition( int nValue )
		{
			// The scale runs from 0 to m_nScaleWidth - 1 in pixels. Example: with Minimum 0,
			// Maximum 10 and a width of 101, the value 3 is at m_nScaleLeft + 30. When Minimum
			// equals Maximum the double division gives NaN or infinity before the cast to int.
			int nRange = m_nMaximum - m_nMinimum;
			double nOffset = ((double) (nValue - m_nMinimum) * (double) (m_nScaleWidth - 1)) / nRange;
			return m_nScaleLeft + (int) System.Math.Round( nOffset );
		}

		/// <summary>
		/// The inverse of _ComputeThumbPosition, clamped to Minimum and Maximum at the ends of the
		/// scale. Example: with a width of 101 and a range of 10, xTrack 34 rounds to 3. nWhat is
		/// not used.
		/// </summary>
		int _ComputeValue( int xDrag, DragWhat nWhat )
		{
			int xTrack = xDrag - m_nScaleLeft;
			if ( m_nScaleWidth <= 0 )
			{
				return m_nMinimum;
			}
			else if ( xTrack <= 0 )
			{
				return m_nMinimum;
			}
			else if ( xTrack >= m_nScaleWidth - 1 )
			{
				return m_nMaximum;
			}
			else
			{
				int nRange = m_nMaximum - m_nMinimum;
				return m_nMinimum + (int) System.Math.Round( ((double) xTrack * nRange) / (m_nScaleWidth-1) );
			}
		}

		void _Layout()
		{
			m_nWidth        = Width;
			m_nScaleLeft    = g_nThumbWidth - 1;
			// Leaves one thumb width on each side for the thumbs drawn outside the scale, with
			// small corrections for the tick width. A very narrow control makes the width zero or
			// less, which _ComputeValue checks for.
			m_nScaleWidth   = m_nWidth - (2 * g_nThumbWidth) + (1 + (2 - g_nTickWidth));
			m_xLowerThumb   = _ComputeThumbPosition( m_nLowerValue );
			m_xUpperThumb   = _ComputeThumbPosition( m_nUpperValue );
		}
	}
}
