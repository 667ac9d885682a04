using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Text;


namespace Galvira
{
/// <summary>
/// Static text lookup. Up to three ResourceManagers are consulted in turn, and an entry missing
/// from one falls through to the next.
/// </summary>
static class Txt
{

  ///
  /// Fields.
  ///

  private static ResourceManager g_aSharedTextResource = null;

  private static ResourceManager g_aAppTextResource = null;

  private static ResourceManager g_aPlatformTextResource = null;

  private const string APPRESOURCENAME = "AppText";
  private const string RESOURCENAME = "Text";
  private const string RESOURCEEXTENSION = ".resources";

  #pragma warning disable 0414
  private const string PLATFORM = null;
  #pragma warning restore 0414

  ///
  /// Static constructor.
  ///

  // The following allows string resources in the application's own assembly
  // to be included in the source code inconspicuously:
  //   MyApp/MyApp.csproj
  //     <ItemGroup>
  //       <EmbeddedResource Include="AppText.resx">
  //         <Link>Text/AppText.resx</Link>
  //       </EmbeddedResource>
  //     </ItemGroup>

  static Txt()
  {
    // Import and retrieve the application's text resource from the
    // .resources file if it exists in the entry assembly (application).
    Assembly aEntryAssembly = Assembly.GetEntryAssembly();
    // Null when the process was not started from a managed executable; only shared text is then
    // available.
    if (aEntryAssembly != null)
    {
      foreach (string s in aEntryAssembly.GetManifestResourceNames())
      {
        // The first match wins: the loop stops at the first entry-assembly resource ending in
        // ".AppText.resources".
        if (s.EndsWith("." + APPRESOURCENAME + RESOURCEEXTENSION))
        {
          g_aAppTextResource = new ResourceManager(
              RemoveExtension(s, RESOURCEEXTENSION), aEntryAssembly);
          break;
        }
      }
    }

    // Import and retrieve the shared text resource from the resources file
    // that is embedded in the running assembly.
    Assembly aRunningAssembly = typeof(Txt).GetTypeInfo().Assembly;
    foreach (string s in aRunningAssembly.GetManifestResourceNames())
    {
      // There is no break here, so if several names end in ".Text.resources" the last one listed
      // is used. A name ending in ".AppText.resources" does not match, because the character
      // before "Text" must be a dot.
      if (s.EndsWith("." + RESOURCENAME + RESOURCEEXTENSION))
      {
        g_aSharedTextResource = new ResourceManager(
            RemoveExtension(s, RESOURCEEXTENSION), aRunningAssembly);
      }
    }
  }

  /// <param name="sResName">the string resource name</param>
  /// <returns>the resource string associated with sResName</returns>
  public static string Get(string sResName)
  {
    return Get(sResName, null);
  }

  /// <param name="sResName">the string resource name</param>
  /// <param name="aLanguageInfo">the language and culture</param>
  /// <returns>the resource string associated with sResName and language</returns>
  public static string Get(string sResName, CultureInfo aLanguageInfo)
  {
    // Null or empty names give null, not the name.
    if (string.IsNullOrEmpty(sResName)) return null;

    string sValue = TryGet(sResName, aLanguageInfo);
    // A missing entry returns the name itself, so untranslated text shows its key rather than
    // nothing.
    if (sValue == null)
    {
      return sResName;
    }
    return sValue;
  }

  /// <param name="sResName">the string resource name</param>
  /// <returns>the resource string associated with sResName; may be null</returns>
  public static string TryGet(string sResName)
  {
    return TryGet(sResName, null);
  }

  /// <param name="sResName">the string resource name</param>
  /// <param name="aLanguageInfo">the language and culture</param>
  /// <returns>the resource string associated with sResName and language; maybe null</returns>
  public static string TryGet(string sResName, CultureInfo aLanguageInfo)
  {
    if (string.IsNullOrEmpty(sResName)) return null;

    string sValue = null;

    // Retrieve string from resources if it exists.
    sValue = g_aAppTextResource?.GetString(
        sResName, aLanguageInfo);
    // Application text overrides platform text, which overrides shared text. The null-conditional
    // calls skip managers that were never loaded.
    if (sValue == null)
    {
      sValue = g_aPlatformTextResource?.GetString(
          sResName, aLanguageInfo);
    }
    if (sValue == null)
    {
      sValue = g_aSharedTextResource.GetString(sResName, aLanguageInfo);
    }

    // ß handling for Switzerland.
    if (sValue != null)
    {
      // A null culture means the current UI culture, the same one GetString used above. Only the
      // exact name de-CH gets the replacement, and it applies to whichever source supplied the
      // text.
      if (aLanguageInfo == null)
      {
        aLanguageInfo = CultureInfo.CurrentUICulture;
      }
      if (aLanguageInfo.Name == "de-CH")
      {
        sValue = sValue.Replace("ß", "ss");
        sValue = sValue.Replace("ẞ", "SS");
      }
    }

    return sValue;
  }

  ///
  /// Formatting.
  ///

  /// <param name="sResName">the format string resource name</param>
  /// <param name="vaParams">the format parameters to apply</param>
  /// <returns>the formatted string</returns>
  public static string Format(string sResName, params object[] vaParams)
  {
    // This uses Get, so a missing format resource formats the resource name itself.
    return string.Format(Get(sResName), vaParams);
  }

  ///
  /// Miscellaneous string operations.
  ///

  /// <param name="s">the string to trim (may be null)</param>
  /// <returns>the trimmed string (maybe null or emtpy)</returns>
  // Useful for trimming strings before checking to see if text has been
  // provided in input controls.
  public static string Trim(string s)
  {
    if (s == null) return null;
    return s.Trim();
  }

  /// <param name="s">the string to trim (may be null)</param>
  /// <param name="nMaxLen">the maximum number of characters to keep</param>
  /// <returns>the trimmed string (maybe null or emtpy)</returns>
  // Useful for trimming strings before checking to see if text has been
  // provided in input controls.
  public static string Trim(string s, int nMaxLen)
  {
    if (s != null)
    {
      s = s.Trim();
      // Example: "  ab cd  " with nMaxLen 3 trims to "ab cd", is cut to "ab " and returns "ab".
      // The result can be shorter than nMaxLen, and a negative nMaxLen makes Substring throw.
      if (nMaxLen < s.Length)
      {
        // Remove characters beyond the maximum length and then trim again
        // as the cut may have exposed additional whitespace.
        s = s.Substring(0, nMaxLen).Trim();
      }
    }
    return s;
  }

  /// <param name="s">the string to trim (may be null)</param>
  /// <returns>the trimmed string (maybe null)</returns>
  public static string NullTrim(string s)
  {
    if (s != null)
    {
      s = s.Trim();
      // Whitespace-only input becomes null, so callers test a single value for no text.
      if (s.Length == 0) s = null;
    }
    return s;
  }

  /// <param name="s">the string to trim (may be null)</param>
  /// <param name="nMaxLen">the maximum number of characters to keep</param>
  /// <returns>the trimmed string (maybe null)</returns>
  public static string NullTrim(string s, int nMaxLen)
  {
    if (s != null)
    {
      // Trim string before checking for empty.
      s = s.Trim();
      if (nMaxLen < s.Length)
      {
        // Remove characters beyond the maximum length and then trim again
        // as the cut may have exposed additional whitespace.
        s = s.Substring(0, nMaxLen).Trim();
      }
      if (s.Length == 0) s = null;
    }
    return s;
  }

  /// <param name="s">the string to squeeze (may be null)</param>
  /// <returns>the squeezed string (maybe null or emtpy)</returns>
  // Useful for normalizing string values by removing all whitespace
  // characters.
  public static string Squeeze(string s)
  {
    if (s == null) return null;
    StringBuilder aBuilder = new StringBuilder(s.Length);
    for (int i = 0; i < s.Length; i++)
    {
      char c = s[i];
      // Inner whitespace is removed too: "a b\tc" gives "abc".
      if (!Char.IsWhiteSpace(c))
      {
        aBuilder.Append(c);
      }
    }
    return aBuilder.ToString();
  }

  /// <param name="s">string that has extension</param>
  /// <param name="sExtension">extension to remove</param>
  /// <returns>string with extension removed</returns>
  public static string RemoveExtension(string s, string sExtension)
  {
    // EndsWith(string) compares case-sensitively using the current culture. A string without the
    // suffix is returned unchanged.
    if (s != null && s.EndsWith(sExtension))
    {
      s = s.Substring(0, s.Length - sExtension.Length);
    }
    return s;
  }

  ///
  /// Miscellaneous
  ///

  /// <param name="x">the exception that is being intercepted</param>
  /// <param name="sSeparator">string to display between exception messages</param>
  /// <returns>interpreted exception text</returns>
  // Collects the messages of the exception and of all its inner exceptions,
  // flattening aggregate exceptions, separated by sSeparator or a new line.
  //
  public static string GetExceptionText(
    Exception       x,
    string          sSeparator = null)
  {
    string sDisplayText = null;


    // Nested local functions.

    void __AppendText(string s)
    {
      if (!String.IsNullOrEmpty(sDisplayText))
      {
        // The separator goes only between messages, never before the first. A null separator means
        // Environment.NewLine.
        sDisplayText += (sSeparator ?? Environment.NewLine);
      }
      sDisplayText += s;
    }

    void __AppendException(Exception xx)
    {
      AggregateException viAggregateException = xx as AggregateException;
      if (viAggregateException != null)
      {
        // Flatten unwraps nested aggregates. The aggregate's own message is not added, only those
        // of the exceptions it holds.
        foreach (var xInner in viAggregateException.Flatten().InnerExceptions)
        {
          __AppendException(xInner);
        }
      }
      else 
      {
        __AppendText(xx.Message);
        // Outer messages come before inner ones.
        if (xx.InnerException != null)
        {
          __AppendException(xx.InnerException);
        }
      }
    }

    if (x != null)
    {
      __AppendException(x);
    }

    // Null when x is null.
    return sDisplayText;
  }

}

}
