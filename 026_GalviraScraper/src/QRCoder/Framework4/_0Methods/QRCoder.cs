using System;
using System.IO;

namespace QRCoder.Framework4._0Methods
{
    internal class Stream4Methods
    {
        public static void CopyTo(Stream input, Stream output)
        {
            byte[] buffer = new byte[16 * 1024];
            int bytesRead;
            while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, bytesRead);
            }
        }
    }
}

namespace QRCoder.Exceptions
{
    internal class DataTooLongException : Exception
    {
        public DataTooLongException(string eccLevel, string encodingMode, int maxSizeByte) : base(
            $"The given payload exceeds the maximum size of the QR code standard. The maximum size allowed for the choosen paramters (ECC level={eccLevel}, EncodingMode={encodingMode}) is {maxSizeByte} byte."
        )
        { }

        public DataTooLongException(string eccLevel, string encodingMode, int version, int maxSizeByte) : base(
            $"The given payload exceeds the maximum size of the QR code standard. The maximum size allowed for the choosen paramters (ECC level={eccLevel}, EncodingMode={encodingMode}, FixedVersion={version}) is {maxSizeByte} byte."
        )
        { }
    }
}



namespace Galvira {
  using System;
  using System.Globalization;
  using System.Reflection;
  using System.Resources;
  using System.Text;

  /// <summary>
  /// Text related functions.
  /// </summary>
  static class Txt {
    static Txt() {
      Assembly aAssembly;
      String[] vsNames;


      aAssembly = Assembly.GetEntryAssembly();

      // Without an entry assembly, as under some hosts and test runners, there is no application
      // resource and lookups fall through to the platform and shared resources.
      if (aAssembly != null) {
        vsNames = aAssembly.GetManifestResourceNames();
        foreach (String sName in vsNames) {
          // Only the first manifest resource ending in ".AppText.resources" is used; the leading
          // dot keeps a name like "MyAppText.resources" from matching.
          if (sName.EndsWith("." + APPRESOURCENAME + RESOURCEEXTENSION)) {
            // ResourceManager takes the base name without ".resources", so the extension is
            // stripped here.
            g_aAppTextResource = new ResourceManager(RemoveExtension(sName, RESOURCEEXTENSION), aAssembly);
            break;
          }
        }
      }

      aAssembly = typeof(Txt).GetTypeInfo().Assembly;
      vsNames = aAssembly.GetManifestResourceNames();
      // With no break, the last matching "*.Text.resources" wins if several exist; none leaves
      // g_aSharedTextResource null, and TryGet then throws.
      foreach (String sName in vsNames) {
        if (sName.EndsWith("." + RESOURCENAME + RESOURCEEXTENSION)) {
          g_aSharedTextResource = new ResourceManager(RemoveExtension(sName, RESOURCEEXTENSION), aAssembly);
        }
      }
    }

    // ==========================================================================
    // NOTE: Add platform-specific resources

    #region Library resource

    private static ResourceManager g_aSharedTextResource;
    private static ResourceManager g_aAppTextResource;
    /// <summary>
    /// Never assigned while PLATFORM is null, so TryGet always skips this level.
    /// </summary>
    private static ResourceManager g_aPlatformTextResource;

    private const string APPRESOURCENAME = "AppText";
    private const string RESOURCENAME = "Text";
    private const string RESOURCEEXTENSION = ".resources";
    private const string PLATFORM = null;    // No platform-specific text resource

    #endregion


    #region Public functions



    /// <summary>
    /// Get text string from resources.
    /// </summary>
    /// <param name="sResName">Resource name (item key)</param>
    /// <returns>Text string</returns>
    public static String Get(String sResName) {
      return Txt.Get(sResName, null);
    }



    /// <summary>
    /// Get text string from resources.
    /// </summary>
    /// <param name="sResName">Resource name (item key)</param>
    /// <param name="aLanguageInfo">The culture to use for lookup, or null for current iso culture.</param>
    /// <returns>Text string</returns>
    public static String Get(String sResName, CultureInfo aLanguageInfo) {
      String  sText;


      // A null or empty key yields null rather than the key, unlike a missing key, which yields
      // the key itself.
      if (String.IsNullOrEmpty(sResName)) {
        return null;
      }

      sText = Txt.TryGet(sResName, aLanguageInfo);

      if (sText == null) {
        // Falling back to the key keeps the UI showing something readable when a text is missing,
        // e.g. Get("Foo_Label") returns "Foo_Label".
        return sResName;
      }

      return sText;
    }



    /// <summary>
    /// Try to get text string from resources.
    /// </summary>
    /// <param name="sResName">Resource name (item key)</param>
    /// <returns>Text string, or null if not available</returns>
    public static String TryGet(String sResName) {
      return Txt.TryGet(sResName, null);
    }



    /// <summary>
    /// Try to get text string from resources.
    /// </summary>
    /// <param name="sResName">Resource name (item key)</param>
    /// <param name="aLanguageInfo">The culture to use for lookup, or null for current iso culture.</param>
    /// <returns>Text string, or null if not available</returns>
    public static String TryGet(String sResName, CultureInfo aLanguageInfo) {
      String  sText;


      if (String.IsNullOrEmpty(sResName)) {
        return null;
      }


      // Try to get text. Search application-specific resource,
      // then any platform-specific resource, then Galvira library resource.

      sText = null;
      // Lookup order is application, then platform, then library, so an application can override
      // any library text under the same key.
      sText = g_aAppTextResource?.GetString(sResName, aLanguageInfo);

      if (sText == null) {
        sText = g_aPlatformTextResource?.GetString(sResName, aLanguageInfo);
      }

      if (sText == null) {
        // No null check here: this line needs the library's own "Text" resource to be embedded.
        sText = g_aSharedTextResource.GetString(sResName, aLanguageInfo);
      }


      if (sText != null) {

        // Swiss German uses no ß
        if (aLanguageInfo == null) {
          aLanguageInfo = CultureInfo.CurrentUICulture;
        }
        // Only the exact name "de-CH" matches; a neutral "de" or other Swiss cultures such as
        // "fr-CH" keep ß.
        if (aLanguageInfo.Name == "de-CH") {
          sText = sText.Replace("ß", "ss");
          sText = sText.Replace("ẞ", "SS");
        }
      }

      return sText;
    }



    /// <summary>
    /// Format text using text resource.
    /// </summary>
    /// <param name="sResName">Resource name (item key)</param>
    /// <param name="vaParams">Item values</param>
    /// <returns>Formatted text string</returns>
    public static String Format(String sResName, params Object[] vaParams) {
      // A missing key gives the key itself as the format string; a key containing braces can make
      // String.Format throw.
      return String.Format(Txt.Get(sResName), vaParams);
    }


    #endregion


    #region Public text operations



    /// <summary>
    /// Trim excess white space from text string, if not null.
    /// </summary>
    /// <param name="s">Text string, or null.</param>
    /// <returns>Trimmed text string, or null if input is null.</returns>
    public static String Trim(String s) {
      return  s?.Trim();
    }



    /// <summary>
    /// Trim excess white space from text string, and shorten to max length, if not null.
    /// </summary>
    /// <param name="s">Text string, or null.</param>
    /// <param name="nMaxLen">Maximum text length.</param>
    /// <returns>Text string, or null if input is null.</returns>
    public static String Trim(String s, Int32 nMaxLen) {
      if (s != null) {
        s = s.Trim();
        if (nMaxLen < s.Length) {
          // Trimming again after the cut drops any space left at the new end, so the result can be
          // shorter than nMaxLen, e.g. "ab cd" with 3 gives "ab". A negative nMaxLen makes
          // Substring throw.
          s = s.Substring(0, nMaxLen).Trim();
        }
      }
      return s;
    }



    /// <summary>
    /// Convert empty text string to null, and normalize.
    /// </summary>
    /// <param name="s">Text string to convert. Will be trimmed.</param>
    /// <returns>Trimmed text string, or null if input empty or null.</returns>
    public static String NullTrim(String s) {
      if (s != null) {
        s = s.Trim();
        if (s.Length == 0) {
          s = null;
        }
      }
      return s;
    }



    /// <summary>
    /// Convert empty text string to null, and normalize.
    /// </summary>
    /// <param name="s">Text string to convert. Will be trimmed.</param>
    /// <param name="nMaxLen">Maximum text length.</param>
    /// <returns>Trimmed text string, or null if input empty or null.</returns>
    public static String NullTrim(String s, Int32 nMaxLen) {
      if (s != null) {
        s = s.Trim();
        // Cutting comes before the empty check, so a limit of 0 also yields null.
        if (nMaxLen < s.Length) {
          s = s.Substring(0, nMaxLen).Trim();
        }
        if (s.Length == 0) {
          s = null;
        }
      }
      return s;
    }



    /// <summary>
    /// Normalize: Remove any internal white spaces.
    /// </summary>
    /// <param name="s">Text</param>
    /// <returns>Text without any white space, or null if input is null.</returns>
    public static String Squeeze(String s) {
      StringBuilder sb;
      Char c;


      if (s == null) {
        return null;
      }

      sb = new StringBuilder(s.Length);


      for (Int32 i = 0; i < s.Length; i++) {
        c = s[i];
        // Char.IsWhiteSpace also drops tabs, line breaks and no-break spaces, not just ASCII
        // spaces.
        if (!Char.IsWhiteSpace(c)) {
          sb.Append(c);
        }
      }

      return sb.ToString();
    }



    /// <summary>
    /// Remove an extension from text string, if present.
    /// </summary>
    /// <param name="s">Text string, or null.</param>
    /// <param name="sExtension">Extension</param>
    /// <returns>Text string, or if s was null returns null.</returns>
    public static String RemoveExtension(String s, String sExtension) {
      // An empty sExtension always matches and leaves s unchanged; a null sExtension throws.
      if (s != null  &&  s.EndsWith(sExtension)) {
        s = s.Substring(0, s.Length - sExtension.Length);
      }
      return s;
    }

    #endregion


    #region Public static exception text operations



    /// <summary>
    /// Get exception display text, consisting of all nested exception messages.
    /// </summary>
    /// <param name="x">An exception</param>
    /// <param name="sSeparator">Optional separator between exception messages, or use CR/LF if not set.</param>
    /// <returns>Text message, or null if exception input invalid.</returns>
    public static String GetExceptionText(Exception x, String sSeparator = null) {
      String  sDisplayText = null;

      if (x != null) {
        __AppendException(x);
      }



      void __AppendText(String s) {
        if (!String.IsNullOrEmpty(sDisplayText)) {
          // The separator goes only between texts; a first empty message adds nothing, so the next
          // one gets no separator in front.
          sDisplayText += (sSeparator ?? Environment.NewLine);
        }
        sDisplayText += s;
      }



      void __AppendException(Exception xx) {
        AggregateException axx;

        axx = xx as AggregateException;

        if (axx != null) {
          // Flatten removes nested AggregateException layers, so each real inner exception is
          // listed once with its own inner chain.
          foreach (var x in axx.Flatten().InnerExceptions) {
            __AppendException(x);
          }
        }
        else {
          __AppendText(xx.Message);

          if (xx.InnerException != null) {
            __AppendException(xx.InnerException);
          }
        }
      }


      return sDisplayText;
    }


    #endregion
  }
}
