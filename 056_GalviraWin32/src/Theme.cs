/*
 * Holds application-wide fonts and colors as public static fields that the static constructor
 * fills in, deriving every font from the system message box font family. Controls such as
 * ThemeButton read these fields when they set themselves up or paint, so a field changed later
 * reaches only code that reads it afterwards.
 */
using System.Drawing;

namespace Galvira.Win32
{
public static class Theme
{

  ///
  /// Principal theme colors and fonts.
  ///

  private const float DEFAULTFONTSIZE                                 = 9.0f;

  /// <summary>
  /// These initializers run before the static constructor body, so the public fields assigned there
  /// can copy them.
  /// </summary>
  private static Color GalviraColorTextPrimary                      = Color.FromArgb(60, 63, 66);
  private static Color GalviraColorTextSecondary                    = Color.FromArgb(121, 124, 128);
  private static Color GalviraColorTextBranding                     = Color.FromArgb(47, 102, 158);
  private static Color GalviraColorBackgroundPanel                  = Color.FromArgb(242, 242, 242);

  public static Font DefaultFont;

  public static Font FormFont;
  public static Color FormFillColor;
  public static Color FormTextColor;

  public static Font BodyTextFont;
  public static Color BodyTextColor;

  public static Font LabelFont;
  public static Color LabelColor;

  public static Font ControlFont;
  public static Color ControlFillColor;
  public static Color ControlForeColor;
  public static Color ControlBorderColor;

  public static Font HeadingTextFont;
  public static Color HeadingTextColor;

  public static Font SubHeadingTextFont;
  public static Color SubHeadingTextColor;

  public static Color CommandAreaFillColor;
  public static Color CommandAreaTextColor;

  /// <summary>
  /// Alpha of 48 out of 255, applied with Color.FromArgb to fade the colors of disabled controls.
  /// </summary>
  public static int GhostAlpha = 48; // 20%


  ///
  /// Static constructor.
  ///

  static Theme()
  {
    DefaultFont = new Font(
        SystemFonts.MessageBoxFont.FontFamily, DEFAULTFONTSIZE);

    // FormFont, BodyTextFont, LabelFont and ControlFont all refer to the same Font object as
    // DefaultFont, so disposing any one of them disposes them all.
    FormFont = DefaultFont;
    FormFillColor = Color.White;
    FormTextColor = GalviraColorTextPrimary;

    BodyTextFont = DefaultFont;
    BodyTextColor = GalviraColorTextPrimary;

    LabelFont = BodyTextFont;
    LabelColor = GalviraColorTextSecondary;

    ControlFont = DefaultFont;
    ControlFillColor = GalviraColorBackgroundPanel;
    ControlForeColor = GalviraColorTextPrimary;
    ControlBorderColor = GalviraColorTextSecondary;

    HeadingTextFont = new Font(DefaultFont.FontFamily, 13.0f, FontStyle.Bold);
    HeadingTextColor = GalviraColorTextBranding;

    SubHeadingTextFont = new Font(DefaultFont.FontFamily, 11.0f, FontStyle.Bold);
    SubHeadingTextColor = GalviraColorTextPrimary;

    CommandAreaFillColor = GalviraColorBackgroundPanel;
    CommandAreaTextColor = GalviraColorTextPrimary;
  }

}

}
