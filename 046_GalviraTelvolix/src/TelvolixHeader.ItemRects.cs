// TelvolixHeader.ItemRects.cs: the hit rectangles of TelvolixHeader's two items, written from what
// OnPaint and the mouse handlers use.
using System.Drawing;

namespace Galvira.Telvolix
{
	public partial class TelvolixHeader
	{
		/// <summary>
		/// Each item is painted 3 pixels in from its edge (see OnPaint); its rectangle frames it
		/// 2 pixels wider on each side and stops above the bottom border line. An absent item
		/// gets an empty rectangle.
		/// </summary>
		private void _UpdateRects()
		{
			int nHeight = Height - 3;
			m_tLeftRect = (m_aLeftHeaderItem == null) ? Rectangle.Empty :
				new Rectangle(1, 1, m_aLeftHeaderItem.Width + 3, nHeight);
			m_tRightRect = (m_aRightHeaderItem == null) ? Rectangle.Empty :
				new Rectangle(Width - m_aRightHeaderItem.Width - 5, 1, m_aRightHeaderItem.Width + 3, nHeight);
		}
	}
}
