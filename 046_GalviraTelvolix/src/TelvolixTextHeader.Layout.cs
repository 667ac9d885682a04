// TelvolixTextHeader.Layout.cs: the layout of TelvolixTextHeader (where the icon and the text go),
// written from what its properties and OnPaint use.
using System.Drawing;

namespace Galvira.Telvolix {

  public partial class TelvolixTextHeader {
    /// <summary>
    /// Places the icon (or the help icon) at the top-left or top-right margin corner and starts
    /// the text at the left margin, or after the icon and another left margin when the icon is
    /// on the left. Without an icon the icon rectangle is empty.
    /// </summary>
    private void _Layout() {
      Icon aIcon = m_aIcon;
      if (aIcon == null && m_fHelpButton) {
        aIcon = TelvolixIcons.HelpIcon;
      }
      m_nTextLeft = m_nLeftMargin;
      if (aIcon == null) {
        m_tIconRect = Rectangle.Empty;
        return;
      }
      if (m_nIconAlign == ContentAlignment.TopLeft) {
        m_tIconRect = new Rectangle(m_nLeftMargin, m_nTopMargin, aIcon.Width, aIcon.Height);
        m_nTextLeft = m_tIconRect.Right + m_nLeftMargin;
      }
      else {
        m_tIconRect = new Rectangle(Width - m_nRightMargin - aIcon.Width, m_nTopMargin,
          aIcon.Width, aIcon.Height);
      }
    }
  }

}
