/*
 * Looks up localized texts in up to three resource managers, found by scanning manifest resource
 * names when the type is first used. One comes from the entry assembly (AppText.resources); this
 * assembly supplies a Win32-specific Text.resources and a shared Text.resources. TryGet tries them
 * in that order and, for de-CH, turns sharp s into ss, while Get falls back to the key itself. The
 * remaining members are small string helpers for trimming, removing whitespace and joining
 * exception messages.
 */
using System;
using System.Text;
using System.Reflection;
using System.Resources;
using System.Globalization;


namespace Galvira
{

  internal static class Txt
  {
    static Txt()
    {
      // Load text resource for the main assembly (if any) and the 
      // platform-specific assembly
      //
      Assembly aMainAssembly = Assembly.GetEntryAssembly();
      // GetEntryAssembly can return null, in which case no application texts are used.
      if (aMainAssembly != null)
      {
        string[] vsResNames = aMainAssembly.GetManifestResourceNames();
        foreach (string sResName in vsResNames)
        {
          // The first matching name wins, and the extension is stripped because ResourceManager
          // takes a base name.
          if (sResName.EndsWith("." + APPRESOURCENAME + RESOURCEEXTENSION))
          {
            g_aAppTextResource = new ResourceManager(
              RemoveExtension(sResName, RESOURCEEXTENSION), aMainAssembly);
            break;
          }
        }
      }

      Assembly aThisAssembly = typeof(Txt).GetTypeInfo().Assembly;
      string[] vsThisAssemblyResNames = aThisAssembly.GetManifestResourceNames();
      foreach (string sResName in vsThisAssemblyResNames)
      {
        // NOTE: We MUST NOT use Assembly.GetSatelliteAssembly() directly 
        // because that method throws an exception if the resources cannot 
        // be found (satellite resource dll not installed), instead of 
        // returning null. Thus, we need to find the satellite resource
        // files by ourselves.

        if (sResName.EndsWith("." + PLATFORM + "." + RESOURCENAME + RESOURCEEXTENSION))
        {
          g_aPlatformTextResource = new ResourceManager(
              RemoveExtension(sResName, RESOURCEEXTENSION), aThisAssembly);
        }
        else if (sResName.EndsWith("." + RESOURCENAME + RESOURCEEXTENSION))
        {
          g_aSharedTextResource = new ResourceManager(
              RemoveExtension(sResName, RESOURCEEXTENSION), aThisAssembly);
        }
      }
    }

    private static System.Resources.ResourceManager g_aSharedTextResource;
    private static System.Resources.ResourceManager g_aAppTextResource;
    private static System.Resources.ResourceManager g_aPlatformTextResource;

    private const string APPRESOURCENAME   = "AppText";
    private const string RESOURCENAME      = "Text";
    private const string RESOURCEEXTENSION = ".resources";
    private const string PLATFORM          = "Win32";

    public static string Get(string sResName)
    {
      return Get(sResName, (CultureInfo)null);
    }

    public static string Get(string sResName, CultureInfo aLanguageInfo)
    {
      // A null or empty key gives null, and an unknown key returns the key unchanged, so missing
      // texts stay visible.
      if (String.IsNullOrEmpty(sResName))
      {
        return null;
      }
      else
      {
        string sText = TryGet(sResName, aLanguageInfo);
        if (sText == null)
        {
          return sResName;
        }
        else
        {
          return sText;
        }
      }
    }

    public static string TryGet(string sResName)
    {
      return TryGet(sResName, (CultureInfo)null);
    }

    public static string TryGet(string sResName, CultureInfo aLanguageInfo)
    {
      if (String.IsNullOrEmpty(sResName))
      {
        return null;
      }
      else
      {
        string sText = null;
        if (g_aAppTextResource != null)
        {
          sText = g_aAppTextResource.GetString(sResName, aLanguageInfo);
        }
        if (sText == null)
        {
          if (g_aPlatformTextResource != null)
          {
            sText = g_aPlatformTextResource.GetString(sResName, aLanguageInfo);
          }
        }
        if (sText == null)
        {
          // Used without a null check, so this assembly must contain a Text.resources.
          sText = g_aSharedTextResource.GetString(sResName, aLanguageInfo);
        }
        if (sText != null)
        {
          if (aLanguageInfo == null)
          {
            aLanguageInfo = CultureInfo.CurrentUICulture;
          }
          // A null culture is first resolved to CurrentUICulture. Swiss texts then replace U+00DF
          // with "ss" and U+1E9E with "SS".
          if (aLanguageInfo.Name == "de-CH")
          {
            sText = sText.Replace("\u00df", "ss");
            sText = sText.Replace("\u1e9e", "SS");
          }
        }
        return sText;
      }
    }

    public static string Format(string sResName, params object[] vaParams)
    {
      return String.Format(Get(sResName), vaParams);
    }

    public static string Trim(string s)
    {
      if (s != null)
      {
        s = s.Trim();
      }
      return s;
    }

    /// <summary>
    /// Trims, cuts to nMaxLen, then trims again; for example, "  ab cd " with 3 becomes "ab".
    /// </summary>
    public static string Trim(string s, int nMaxLen)
    {
      if (s != null)
      {
        s = s.Trim();
        if (nMaxLen < s.Length)
        {
          s = s.Substring(0, nMaxLen).Trim();
        }
      }
      return s;
    }

    /// <summary>
    /// Whitespace-only input becomes null.
    /// </summary>
    public static string NullTrim(string s)
    {
      if (s != null)
      {
        s = s.Trim();
        if (s.Length == 0)
        {
          s = null;
        }
      }
      return s;
    }

    public static string NullTrim(string s, int nMaxLen)
    {
      if (s != null)
      {
        s = s.Trim();
        if (nMaxLen < s.Length)
        {
          s = s.Substring(0, nMaxLen).Trim();
        }
        if (s.Length == 0)
        {
          s = null;
        }
      }
      return s;
    }

    /// <summary>
    /// Removes all whitespace, inner whitespace included; for example, "DE 12 34" becomes "DE1234".
    /// </summary>
    public static string Squeeze(string s)
    {
      if (s == null)
      {
        return null;
      }

      StringBuilder sb = new StringBuilder(s.Length);
      for (int i = 0; i < s.Length; i++)
      {
        var c = s[i];
        if (!Char.IsWhiteSpace(c))
        {
          sb.Append(c);
        }
      }
      return sb.ToString();
    }

    public static string RemoveExtension(string s, string sExtension)
    {
      if (s != null && s.EndsWith(sExtension))
      {
        s = s.Substring(0, s.Length - sExtension.Length);
      }
      return s;
    }

    /// <summary>
    /// Joins the messages of the exception and its inner chain, with a newline unless sSeparator is
    /// given. An AggregateException is replaced by its flattened inner exceptions, and its own
    /// message is left out. A null input gives null.
    /// </summary>
    public static string GetExceptionText(Exception x, string sSeparator = null)
    {
      string sDisplayText = null;

      Action<string> __AppendText = delegate (string s)
      {
        if (!string.IsNullOrEmpty(sDisplayText))
        {
          sDisplayText += sSeparator ?? Environment.NewLine;
        }
        sDisplayText += s;
      };

      Action<Exception> __AppendException = null;
      __AppendException = delegate (Exception xx)
      {
        if (xx is AggregateException aggx)
        {
          foreach (Exception x1 in aggx.Flatten().InnerExceptions)
          {
            __AppendException(x1);
          }
        }
        else
        {
          __AppendText(xx.Message);
          if (xx.InnerException != null)
          {
            __AppendException(xx.InnerException);
          }
        }
      };

      if (x != null)
      {
        __AppendException(x);
      }

      return sDisplayText;
    }
  }
}
