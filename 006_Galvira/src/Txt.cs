using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Text;

namespace Galvira
{
    /// <summary>
    /// Sole purpose of these extensions is to provide a globalizable way to
    /// <c>Format</c> a string based on its resource identifier. Since
    /// extension methods must reside in a static class this is done
    /// independently of the string being formatted.
    /// </summary>
    internal static class Txt
    {
        private static ResourceManager g_aSharedTextResource;
        private static ResourceManager g_aAppTextResource;
        private static ResourceManager g_aPlatformTextResource;

        private const string APPRESOURCENAME = "AppText";
        private const string RESOURCENAME = "Text";
        private const string RESOURCEEXTENSION = ".resources";
        private const string PLATFORM = "Win32";

        /// <summary>
        /// Locates the text resources by the suffix of their manifest
        /// resource names.
        /// </summary>
        static Txt()
        {
          // The entry assembly is null when called from unmanaged code, in which case no
          // application resource is used and lookups start with the platform resource.
          Assembly aEntryAssembly = Assembly.GetEntryAssembly();
          if (aEntryAssembly != null)
          foreach (string s in aEntryAssembly.GetManifestResourceNames())
          if (s.EndsWith("." + APPRESOURCENAME + RESOURCEEXTENSION))
          {
            string sBaseResName =
              RemoveExtension(s, RESOURCEEXTENSION);
            g_aAppTextResource = new ResourceManager(
              sBaseResName, aEntryAssembly);
            // Only the first matching application resource is used; any further ones in the entry
            // assembly are ignored.
            break;
          }

          // Use a statically bound type.
          Assembly aThisAssembly = typeof(Txt).GetTypeInfo().Assembly;
          // The platform suffix is tested first because a platform resource name also ends with
          // the shared suffix and would otherwise be taken as the shared resource.
          foreach (string s in aThisAssembly.GetManifestResourceNames())
          if (s.EndsWith("." + PLATFORM + "." + RESOURCENAME + RESOURCEEXTENSION))
          {
            string sBaseResName =
              RemoveExtension(s, RESOURCEEXTENSION);
            g_aPlatformTextResource = new ResourceManager(
              sBaseResName, aThisAssembly);
          }
          else
          if (s.EndsWith("." + RESOURCENAME + RESOURCEEXTENSION))
          {
            string sBaseResName =
              RemoveExtension(s, RESOURCEEXTENSION);
            g_aSharedTextResource = new ResourceManager(
              sBaseResName, aThisAssembly);
          }
        }

        /// <summary>
        /// Looks up the specified string in the current application
        /// resource manager or if not found in the internally linked
        /// resource manager.
        /// </summary>
        /// <param name="sResName">
        /// Resource name using as the identifier of the resource string.
        /// </param>
        /// <returns>
        /// The resource string or the resource name if not found. Returns
        /// <c>null</c> if resource name is <c>null</c>.
        /// </returns>
        public static string Get(string sResName)
        {
          return Get(sResName, null);
        }

        /// <summary>
        /// Looks up the specified string in the current application
        /// resource manager or if not found in the internally linked
        /// resource manager.
        /// </summary>
        /// <param name="sResName">
        /// Resource name using as the identifier of the resource string.
        /// </param>
        /// <param name="aLanguageInfo">
        /// Culture information of the language.
        /// </param>
        /// <returns>
        /// The resource string or the resource name if not found. Returns
        /// <c>null</c> if resource name is <c>null</c>.
        /// </returns>
        public static string Get(string sResName, CultureInfo aLanguageInfo)
        {
          if (string.IsNullOrEmpty(sResName))
            return null;

          // A missing resource falls back to the name itself, so "Foo_Label" with no entry
          // displays as "Foo_Label" rather than failing.
          string sResString = TryGet(sResName, aLanguageInfo);
          return sResString ?? sResName;
        }

        /// <summary>
        /// Like <c>Get</c> but returns <c>null</c> if not found.
        /// </summary>
        public static string TryGet(string sResName)
        {
          return TryGet(sResName, null);
        }

        /// <summary>
        /// Like <c>Get</c> but returns <c>null</c> if not found.
        /// </summary>
        public static string TryGet(string sResName, CultureInfo aLanguageInfo)
        {
          if (string.IsNullOrEmpty(sResName))
            return null;

          string sResString = null;

          // If current application has its own resource, try it first.
          sResString = g_aAppTextResource?.GetString(sResName, aLanguageInfo);

          // Next, try platform specific text resource.
          if (sResString == null)
            sResString = g_aPlatformTextResource?.GetString(sResName, aLanguageInfo);

          // If application resource doesn't know it, then let the build-in
          // resource handle it.
          if (sResString == null)
            sResString = g_aSharedTextResource.GetString(sResName, aLanguageInfo);

          // The null-culture substitution happens only after lookup, because the resource managers
          // themselves already treat null as the current UI culture.
          if (sResString != null)
          {
            // Language may be null if shared text-only library is used.
            if (aLanguageInfo == null)
              aLanguageInfo = CultureInfo.CurrentUICulture;

            // For Swiss German (de-CH), the ß is a double-s, always.
            if (aLanguageInfo.Name == "de-CH")
            {
              // Both the lowercase and the capital sharp s are replaced, so "Straße" becomes
              // "Strasse" and "STRAẞE" becomes "STRASSE".
              sResString = sResString.Replace("ß", "ss");
              sResString = sResString.Replace("ẞ", "SS");
            }
          }

          return sResString;
        }

        /// <summary>
        /// First looks up <c>sResName</c> in resource manager to
        /// get a format string and then calls
        /// <c>string.Format(sFormat, vaParams)</c> to perform the
        /// actual formatting.
        /// </summary>
        /// <param name="sResName">
        /// String used as the identifier of the resource to lookup.
        /// </param>
        /// <param name="vaParams">
        /// Parameters to format the string with.
        /// </param>
        /// <returns>
        /// The formatted string or the internally formatted string if
        /// resource not found.
        /// </returns>
        public static string Format(string sResName, params object[] vaParams)
        {
          // When the resource is missing the name itself becomes the format string, so braces in
          // the name are still parsed as placeholders.
          return String.Format(Get(sResName), vaParams);
        }

        public static string Trim(string s)
        {
          return s?.Trim();
        }

        /// <summary>
        /// Limits s to a maximum number of characters.
        /// </summary>
        public static string Trim(string s, int nMaxLen)
        {
          // The string is trimmed before and after cutting, so "  abcdef  " with a limit of 4
          // gives "abcd", and a cut that ends in spaces yields fewer than the limit.
          if (s != null)
          {
            s = s.Trim();
            if (nMaxLen < s.Length)
              s = s.Substring(0, nMaxLen).Trim();
          }

          return s;
        }

        public static string NullTrim(string s)
        {
          if (s != null)
          {
            s = s.Trim();
            if (s.Length == 0)
              s = null;
          }

          return s;
        }

        /// <summary>
        /// Limits s to a maximum number of characters.
        /// Then removes leading and trailing white space from string.
        /// Returns null if zero-length.
        /// </summary>
        public static string NullTrim(string s, int nMaxLen)
        {
          // Trimming after the cut can leave an empty string, e.g. "a   b" with a limit of 3 gives
          // "a", and all-blank input gives null.
          if (s != null)
          {
            s = s.Trim();
            if (nMaxLen < s.Length)
              s = s.Substring(0, nMaxLen).Trim();
            if (s.Length == 0)
              s = null;
          }

          return s;
        }

        /// <summary>
        /// Return the string with all white-space removed.
        /// Intended for license keys, passwords, registration codes,
        /// use-counts, anything where white-space should not matter.
        /// </summary>
        public static string Squeeze(string s)
        {
          if (s == null)
            return null;

          StringBuilder aSB = new StringBuilder(s.Length);

          for (int ix = 0; ix < s.Length; ix++)
          {
            char ch = s[ix];
            if (!char.IsWhiteSpace(ch))
              aSB.Append(ch);
          }

          return aSB.ToString();
        }

        /// <summary>
        /// Removes the extension of a file from a path if the path ends with this extension.
        /// </summary>
        /// <param name="s">
        /// Input path.
        /// </param>
        /// <param name="sExtension">
        /// File name extension to remove.
        /// </param>
        /// <returns>
        /// The input path with the extension removed or as is if extension not found.
        /// Returns null if parameter <c>s</c> is null.
        /// </returns>
        public static string RemoveExtension(string s, string sExtension)
        {
          // The comparison is culture-sensitive and case-sensitive; a path of only the extension
          // becomes an empty string.
          if (s != null && s.EndsWith(sExtension))
            s = s.Substring(0, s.Length - sExtension.Length);

          return s;
        }

        /// <summary>
        /// Returns a concatenation of the exception messages.
        /// </summary>
        public static string GetExceptionText(Exception x, string sSeparator = null)
        {
          string sDisplayText = null;

          Action<string> __AppendText = (string s) =>
          {
            // The separator is inserted only between non-empty parts, defaulting to a new line
            // when none is given.
            if (!string.IsNullOrEmpty(sDisplayText))
              sDisplayText = sDisplayText + (sSeparator ?? Environment.NewLine);
            sDisplayText = sDisplayText + s;
          };

          Action<Exception> __AppendException = null;
          __AppendException = (Exception xx) =>
          {
            AggregateException xAggr = xx as AggregateException;
            if (xAggr != null)
            {
              // Flatten unwraps nested aggregates, so every leaf exception contributes its own
              // message and inner chain exactly once.
              foreach (Exception x2 in xAggr.Flatten().InnerExceptions)
                __AppendException(x2);
            }
            else
            {
              // An aggregate's own message is skipped; only its inner exceptions are listed.
              __AppendText(xx.Message);
              if (xx.InnerException != null)
                __AppendException(xx.InnerException);
            }
          };

          if (x != null)
            __AppendException(x);

          // Returns null when the exception is null or every message is empty.
          return sDisplayText;
        }
    }
}
