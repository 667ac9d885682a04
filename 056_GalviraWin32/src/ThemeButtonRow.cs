/*
 * Collection that places each added ThemeButton on the parent, left to right along one top edge.
 */
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;

namespace Galvira.Win32
{

public class ThemeButtonRow : Collection<ThemeButton>
{
  private Control m_aParent;
  private int m_nNextX;
  private int m_nTop;

  public ThemeButtonRow(Control aParent, int x, int y) : base()
  {
    m_aParent = aParent;
    m_nNextX = x;
    m_nTop = y;
  }

  public ThemeButton AddButton(string sButtonCaption, int nWidth = 88)
  {
    var aButton = new ThemeButton();
    aButton.Text = sButtonCaption;
    aButton.Bounds = new Rectangle(m_nNextX, m_nTop, nWidth, ThemeButton.BUTTONHEIGHT);
    aButton.Parent = m_aParent;

    // The next button starts 8 pixels after this one, so a row at x 16 with default widths places
    // buttons at 16, 112 and 208.
    m_nNextX += aButton.Width + 8;

    this.Add(aButton);
    return aButton;
  }
}

}
