/*
 * Flat button sized 88 by 24 that takes its font and colors from Theme and paints its own border;
 * when it is disabled, its fill, text and border are faded to Theme.GhostAlpha.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Galvira.Win32
{

public class ThemeButton : Button
{

  public const int BUTTONWIDTH = 88;
  public const int BUTTONHEIGHT = 24;

  public ThemeButton() : base()
  {
    this.FlatStyle = FlatStyle.Flat;
    this.FlatAppearance.BorderSize = 0;
    this.Font = Theme.ControlFont;
    this.AutoEllipsis = true;
    this.Size = new System.Drawing.Size(BUTTONWIDTH, BUTTONHEIGHT);
    _SetColors();
  }

  protected override void OnEnabledChanged(System.EventArgs e)
  {
    base.OnEnabledChanged(e);
    _SetColors();
  }

  protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
  {
    base.OnPaint(e);
    var tColor = Theme.ControlBorderColor;
    if (!this.Enabled)
    {
      tColor = Color.FromArgb(Theme.GhostAlpha, tColor);
    }
    // DrawBorder's thickness is the integer ratio of DPI to 96, with a minimum of one, so 96 and
    // 144 DPI both give one pixel and 192 gives two.
    this.DrawBorder(e.Graphics, tColor);
  }

  private void _SetColors()
  {
    var tFillColor = Theme.ControlFillColor;
    var tForeColor = Theme.ControlForeColor;
    if (!this.Enabled)
    {
      tFillColor = Color.FromArgb(Theme.GhostAlpha, tFillColor);
      tForeColor = Color.FromArgb(Theme.GhostAlpha, tForeColor);
    }
    this.BackColor = tFillColor;
    this.ForeColor = tForeColor;
  }

}

}
