// TelvolixRangeSlider.Thumbs.cs: the thumbs of TelvolixRangeSlider, written from OnPaint and the
// rectangles _InvalidateLowerThumb and _InvalidateUpperThumb repaint.
using System.Drawing;

namespace Galvira.Telvolix
{
	public partial class TelvolixRangeSlider
	{
		// The lower thumb ends at x and lies to its left.
		void _DrawLowerThumb( Graphics g, int x, int yTop, bool fPressed )
		{
			_DrawThumb( g, new Rectangle( x - g_nThumbWidth + 1, yTop, g_nThumbWidth, g_nThumbHeight ), fPressed );
		}

		// The upper thumb starts at the right edge of the tick at x and lies to its right.
		void _DrawUpperThumb( Graphics g, int x, int yTop, bool fPressed )
		{
			_DrawThumb( g, new Rectangle( x + g_nTickWidth - 1, yTop, g_nThumbWidth, g_nThumbHeight ), fPressed );
		}

		/// <summary>
		/// A thumb is a box framed in ForeColor, filled with ForeColor while it is dragged and with
		/// BackColor otherwise.
		/// </summary>
		void _DrawThumb( Graphics g, Rectangle r, bool fPressed )
		{
			Brush tBrush = new SolidBrush( fPressed ? ForeColor : BackColor );
			g.FillRectangle( tBrush, r );
			tBrush.Dispose();
			Pen tPen = new Pen( ForeColor );
			g.DrawRectangle( tPen, r.X, r.Y, r.Width - 1, r.Height - 1 );
			tPen.Dispose();
		}
	}
}
