using System;
using System.Drawing;
using System.Windows.Forms;

namespace Galvira.Win32
{

internal static class PaintHelper
{

  public static void DrawBorder(
      this Control        aControl,
      Graphics            g,
      Color               tColor)
  {
    // Calculate the desired border thickness of one logical pixel
    // based on the relationship between DPI and normal device pixels.
    int nCurrentDpi = (int)g.DpiX;
    int nNormalDpi = 96;
    // Integer division: 192 DPI gives thickness 2 and adjustment 1, so the rectangle is drawn at
    // (0.5, 0.5) with size Width-2 by Height-2. This keeps the centred pen inside the control.
    float fThickness = Math.Max(1, (nCurrentDpi / nNormalDpi));

    Pen aBorderPen = new Pen(tColor, fThickness);
    float fAdjustment = fThickness - 1;
    g.DrawRectangle(aBorderPen,
        fAdjustment / 2,
        fAdjustment / 2,
        aControl.Width - 1 - fAdjustment, 
        aControl.Height - 1 - fAdjustment);
    aBorderPen.Dispose();
  }

}

}
