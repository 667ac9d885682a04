/*
 * Supplies system icon sizes, caching each dimension on first read, and loads bitmaps and icons
 * embedded as manifest resources beside a control's type. Each size getter treats zero as "not yet
 * read" and fills its field from SystemInformation, and the three Size properties combine the
 * width and height getters. The Load methods resolve a resource name through _GetStream and return
 * null when no such resource exists. The sized icon loaders each pass one of the three cached
 * sizes to the general LoadIcon.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace Galvira.Win32
{

public static class Resources
{
  ///
  /// Fields.
  ///

  private static int g_nSmallIconWidth;
  private static int g_nSmallIconHeight;
  private static int g_nMediumIconWidth;
  private static int g_nMediumIconHeight;

  private static int g_nIconWidth;
  private static int g_nIconHeight;

  ///
  /// SmallIcon.
  ///

  public static int SmallIconWidth
  {
    get
    {
      if (g_nSmallIconWidth == 0) g_nSmallIconWidth = SystemInformation.SmallIconSize.Width;
      return g_nSmallIconWidth;
    }
  }

  public static int SmallIconHeight
  {
    get
    {
      if (g_nSmallIconHeight == 0) g_nSmallIconHeight = SystemInformation.SmallIconSize.Height;
      return g_nSmallIconHeight;
    }
  }

  public static Size SmallIconSize
  {
    get
    {
      return new Size(SmallIconWidth, SmallIconHeight);
    }
  }

  ///
  /// MediumIcon.
  ///

  public static int MediumIconWidth
  {
    get
    {
      // Medium is the integer mean of the large and small system icon sizes, so 32 and 16 give 24,
      // and 32 and 15 give 23 after truncation.
      if (g_nMediumIconWidth == 0) g_nMediumIconWidth = (
          SystemInformation.IconSize.Width + SystemInformation.SmallIconSize.Width)
          / 2;
      return g_nMediumIconWidth;
    }
  }

  public static int MediumIconHeight
  {
    get
    {
      if (g_nMediumIconHeight == 0) g_nMediumIconHeight = (
          SystemInformation.IconSize.Height + SystemInformation.SmallIconSize.Height)
          / 2;
      return g_nMediumIconHeight;
    }
  }

  public static Size MediumIconSize
  {
    get
    {
      return new Size(MediumIconWidth, MediumIconHeight);
    }
  }

  ///
  /// Icon.
  ///

  public static int IconWidth
  {
    get
    {
      if (g_nIconWidth == 0) g_nIconWidth = SystemInformation.IconSize.Width;
      return g_nIconWidth;
    }
  }

  public static int IconHeight
  {
    get
    {
      if (g_nIconHeight == 0) g_nIconHeight = SystemInformation.IconSize.Height;
      return g_nIconHeight;
    }
  }

  public static Size IconSize
  {
    get
    {
      return new Size(IconWidth, IconHeight);
    }
  }

  ///
  /// LoadBitmap.
  ///

  public static Bitmap LoadBitmap(this Control aControl, string sResourceName)
  {
    Bitmap aBitmap = null;
    // Uses the control's runtime type, so a subclass defined in another assembly looks in that
    // assembly and under its own namespace.
    Stream vStream = _GetStream(aControl.GetType(), sResourceName);
    if (vStream != null)
    {
      aBitmap = new Bitmap(vStream);
    }
    return aBitmap;
  }

  ///
  /// LoadIcon.
  ///

  public static Icon LoadIcon(
      this Control        aControl, 
      string              sResourceName,
      int                 nWidth,
      int                 nHeight)
  {
    Icon aIcon = null;
    Stream vStream = _GetStream(aControl.GetType(), sResourceName);
    if (vStream != null)
    {
      // Icon chooses the image in the icon resource that best matches nWidth by nHeight.
      aIcon = new Icon(vStream, nWidth, nHeight);
    }
    return aIcon;
  }

  public static Icon LoadIcon(
      this Control        aControl, 
      string              sResourceName)
  {
    return LoadIcon(aControl, sResourceName, IconWidth, IconHeight);
  }

  public static Icon LoadSmallIcon(
      this Control        aControl, 
      string              sResourceName)
  {
    return LoadIcon(aControl, sResourceName, SmallIconWidth, SmallIconHeight);
  }

  public static Icon LoadMediumIcon(
      this Control        aControl, 
      string              sResourceName)
  {
    return LoadIcon(aControl, sResourceName, MediumIconWidth, MediumIconHeight);
  }

  ///
  /// Utilities.
  ///

  private static Stream _GetStream(Type aClass, string sResourceName)
  {
    Assembly aAssembly = aClass.Assembly;
    // The name is qualified with the type's namespace, so a control in namespace A.B asking for
    // "Logo.png" reads "A.B.Logo.png"; GetManifestResourceStream returns null when no resource has
    // that name.
    sResourceName = aClass.Namespace + "." + sResourceName;
    return aAssembly.GetManifestResourceStream(sResourceName);
  }

}

}
