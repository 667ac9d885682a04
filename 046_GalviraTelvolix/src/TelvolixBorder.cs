using System.Windows.Forms;
using System.Drawing;


namespace Galvira.Telvolix
{
	/// <summary>
	/// <para>
	/// The TelvolixBorder class is a simple control that just displays a border.
	/// </para>
	/// </summary>
	///
	public class TelvolixBorder : System.Windows.Forms.Control
	{
		/// <summary>
		/// Default constructor.  By default BorderStyle is FixedSingle and EraseBackground
		/// is true.
		/// </summary>
		///
		public TelvolixBorder( ) : base( )
		{
			m_nBorderStyle = BorderStyle.FixedSingle;
			m_fEraseBackground = true;
		}


		/// <summary>
		/// BorderStyle used to draw border on control.  Only BorderStyle.FixedSingle
		/// draws a border.
		/// </summary>
		///
		public BorderStyle BorderStyle
		{
			get { return m_nBorderStyle; }
			set
			{
				if ( value != m_nBorderStyle )
				{
					m_nBorderStyle = value;
					Invalidate( );
				}
			}
		}


		/// <summary>
		/// Set to true to erase background before drawing border.  Default is true.  Set
		/// False to just draw border without clearing background.  If background cleared
		/// the very first time, any further calls will not erase background, so it is only
		/// necessary to control behavior for first time border is drawn.
		/// </summary>
		///
		public bool EraseBackground
		{
			get { return m_fEraseBackground; }
			set { m_fEraseBackground = value; }
		}


		/// <summary>
		/// Returns the rectangle that can be drawn on by derived classes.  If the border
		/// is FixedSingle, the client rectangle is a 1 pixel border inset from the
		/// controls bounds.  Otherwise the clients rectangle is the same size as the controls
		/// bounds.
		/// </summary>
		///
		public Rectangle ClientRectangle
		{
			get
			{
				Rectangle tRect = Bounds;
				switch ( m_nBorderStyle )
				{
					case BorderStyle.FixedSingle :
						{
							// Inset by one pixel on every side to leave the border line uncovered,
							// e.g. a 50 by 20 control yields 1,1,48,18.
							return new Rectangle(
									1,
									1,
									tRect.Width - 2,
									tRect.Height - 2 );
						}
					case BorderStyle.Fixed3D :
					default :
						{
							return new Rectangle( 0, 0, tRect.Width, tRect.Height );
						}
				}
			}
		}


		/// <summary>
		/// With EraseBackground false the area under the border keeps whatever was painted before.
		/// </summary>
		protected override void OnPaintBackground( PaintEventArgs e )
		{
			if ( m_fEraseBackground )
			{
				base.OnPaintBackground( e );
			}
		}
		protected override void OnPaint( PaintEventArgs e )
		{
			// No border to draw
			//
			switch ( m_nBorderStyle )
			{
				// Only FixedSingle paints; Fixed3D and every other style draw nothing.
				case BorderStyle.FixedSingle :  break;
				case BorderStyle.Fixed3D :      return;
				default :                       return;
			}

			Pen aNewPen = new Pen( ForeColor );
			// Width - 1 and Height - 1 keep the right and bottom edges of the rectangle inside the
			// control.
			e.Graphics.DrawRectangle(
					aNewPen,
					0,
					0,
					Width - 1,
					Height - 1 );
			aNewPen.Dispose( );
		}


		private BorderStyle		m_nBorderStyle;		// Style of border
		private bool			m_fEraseBackground;	// True to erase backgroun before drawing
	}
}
