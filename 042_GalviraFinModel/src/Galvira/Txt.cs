using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Text;

namespace Galvira
{
   /// <summary>
   /// Managed and safe access to embedded app resources (Text.resc).
   /// </summary>
   internal static class Txt
   {
      /// <summary>
      /// The one and only app resouce manager.
      /// </summary>
      static ResourceManager g_aSharedTextResource;

      /// <summary>
      /// Additional resource (AppText) for apps that need additional strings.
      /// </summary>
      static ResourceManager g_aAppTextResource;

      /// <summary>
      /// Yet another sub-local resource for Xamarin, or other platform requirement.
      /// </summary>
      static ResourceManager g_aPlatformTextResource;

      const string APPRESOURCENAME = "AppText";
      const string RESOURCENAME = "Text";
      const string RESOURCEEXTENSION = ".resources";

      /// <summary>
      /// A null platform name leaves g_aPlatformTextResource unset, so TryGet falls through from
      /// AppText straight to the shared Text resource.
      /// </summary>
      const string PLATFORM = null;


      /// <summary>
      /// Loads the default Text resources.
      /// Can also load AppText resources if they were included in the mainline app binary.
      /// </summary>
      static Txt()
      {
         /*
          * Default AppText resource to provide specialized strings.
          */
         Assembly aAssembly = Assembly.GetEntryAssembly();
         // GetEntryAssembly can return null, for example when called from unmanaged code or a test
         // host, so AppText is simply skipped then.
         if (aAssembly != null)
         {
            foreach (string s in aAssembly.GetManifestResourceNames())
            {
               // Matching on the suffix lets the resource live under any root namespace; the first
               // match wins and later ones are ignored.
               if (s.EndsWith("." + APPRESOURCENAME + RESOURCEEXTENSION))
               {
                  // ResourceManager expects the base name without ".resources", e.g.
                  // "App.AppText.resources" becomes "App.AppText".
                  g_aAppTextResource = new ResourceManager(RemoveExtension(s, RESOURCEEXTENSION), aAssembly);
                  break;
               }
            }
         }


         /*
          * Default Galvira Text resource for shared Galvira texts and formatting.
          */
         {
            Assembly aThisAssembly = typeof(Txt).GetTypeInfo().Assembly;
            foreach (string s in aThisAssembly.GetManifestResourceNames())
            {
               // There is no break here, so if several names match, the last one listed becomes
               // the shared resource.
               if (s.EndsWith("." + RESOURCENAME + RESOURCEEXTENSION))
               {
                  g_aSharedTextResource = new ResourceManager(RemoveExtension(s, RESOURCEEXTENSION), aThisAssembly);
               }
            }
         }
      }


      /// <summary>
      /// Returns the named resource string. Tries optional AppText first, Text second.
      /// May return the supplied name if not resource was found.
      /// </summary>
      /// <param name="sResName">String in resources. Null string yields null.</param>
      /// <returns>Text of the string contained in the resource.</returns>
      public static string Get(string sResName)
      {
         return Get(sResName, null);
      }


      /// <summary>
      /// Returns the named resource string. Tries optional AppText first, Text second.
      /// May return the supplied name if not resource was found.
      /// </summary>
      /// <param name="sResName">String in resources. Null string yields null.</param>
      /// <param name="aLanguageInfo">Language culture (e.g. "en-US"). Can be null to use current language.</param>
      /// <returns>Text of the string contained in the resource.</returns>
      public static string Get(string sResName, CultureInfo aLanguageInfo)
      {
         // Empty names also yield null, not the empty string, so Format passes a null format
         // string on to string.Format.
         if (string.IsNullOrEmpty(sResName))
            return null;

         string sDisplayText = TryGet(sResName, aLanguageInfo);
         if (sDisplayText == null)
            return sResName;
         else
            return sDisplayText;
      }


      /// <summary>
      /// Returns the named resource string or NULL if not found.
      /// </summary>
      /// <param name="sResName">Name of the resource.</param>
      /// <returns>Null if resource not found.</returns>
      public static string TryGet(string sResName)
      {
         return TryGet(sResName, null);
      }


      /// <summary>
      /// Returns the named resource string or NULL if not found.
      /// </summary>
      /// <param name="sResName">Name of the resource.</param>
      /// <param name="aLanguageInfo">Language culture (e.g. "en-US"). Can be null to use current language.</param>
      /// <returns>Null if resource not found.</returns>
      public static string TryGet(string sResName, CultureInfo aLanguageInfo)
      {
         if (string.IsNullOrEmpty(sResName))
            return null;

         string sDisplayText = null;            // Assume the worst
         // Lookup order is AppText, then platform, then shared Text; the first non-null hit wins.
         sDisplayText = g_aAppTextResource?.GetString(sResName, aLanguageInfo);    // AppText resource overrides platform-specific resource
         if (sDisplayText == null)
            sDisplayText = g_aPlatformTextResource?.GetString(sResName, aLanguageInfo);    // Platform overrides shared resource
         if (sDisplayText == null)
            sDisplayText = g_aSharedTextResource.GetString(sResName, aLanguageInfo);         // Shared resource last in list.

         if (sDisplayText != null)
         {
            if (aLanguageInfo == null)
               aLanguageInfo = CultureInfo.CurrentUICulture;

            // Swiss German does not use the sharp s, so both the lowercase and the capital forms
            // are spelled out as "ss" and "SS".
            if (aLanguageInfo.Name == "de-CH")
            {
               sDisplayText = sDisplayText.Replace("ß", "ss");
               sDisplayText = sDisplayText.Replace("ẞ", "SS");
            }
         }

         return sDisplayText;
      }


      /// <summary>
      /// Get formatted resource string.
      /// Uses optional AppText first, Text second.
      /// May return the name of the format if not resource was found but also string.Format has a format exception with any args.
      /// </summary>
      /// <param name="sResName">Name of the text resource.</param>
      /// <param name="vaParams">Zero or more parameters for format.</param>
      /// <returns>Text of the resource formatted with the parameters.</returns>
      public static string Format(string sResName, params object[] vaParams)
      {
         // When the name is missing, the name itself becomes the format string, so braces in it
         // can raise FormatException.
         return string.Format(Txt.Get(sResName), vaParams);
      }


      public static string Trim(string s)
      {
         return s?.Trim();
      }


      /// <summary>
      /// The cut is taken after trimming, and the result is trimmed again, so it can end up shorter
      /// than nMaxLen; e.g. "ab cd" with nMaxLen 3 gives "ab".
      /// </summary>
      public static string Trim(string s, int nMaxLen)
      {
         if (s != null)
         {
            s = s.Trim();
            if (nMaxLen < s.Length)
               s = s.Substring(0, nMaxLen).Trim();
         }

         return s;
      }


      /// <summary>
      /// Whitespace-only input becomes null, so callers can test for null alone.
      /// </summary>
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
      /// Truncating can leave only whitespace, which is why the empty check comes after the cut.
      /// </summary>
      public static string NullTrim(string s, int nMaxLen)
      {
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
      /// Removes every whitespace character, including inner ones, not only those at the ends.
      /// </summary>
      public static string Squeeze(string s)
      {
         if (s == null)
            return null;

         StringBuilder asb = new StringBuilder(s.Length);
         for (int ix = 0; ix < s.Length; ix++)
         {
            char chThis = s[ix];
            if (!Char.IsWhiteSpace(chThis))
               asb.Append(chThis);
         }

         return asb.ToString();
      }


      public static string RemoveExtension(string s, string sExtension)
      {
         if (s != null)
         {
            if (s.EndsWith(sExtension))
               s = s.Substring(0, s.Length - sExtension.Length);
         }

         return s;
      }


      /// <summary>
      /// Builds one string out of every message in the exception chain; returns null when x is
      /// null.
      /// </summary>
      public static string GetExceptionText(Exception x, string sSeparator = null/*Environment.NewLine is fine*/)
      {
         string sDisplayText = null;

         /////////////////////////////////////////////////////////////////////
         void __AppendText(string s)
         {
            if (!String.IsNullOrEmpty(sDisplayText))
               sDisplayText = sDisplayText + (sSeparator ?? Environment.NewLine);

            sDisplayText += s;
         }

         /////////////////////////////////////////////////////////////////////
         void __AppendException(Exception xx)
         {
            // Aggregates add no message of their own; Flatten lifts nested aggregates so that each
            // leaf is visited once.
            if (xx is AggregateException x2Exeption)
            {
               foreach (Exception x2IEx in x2Exeption.Flatten().InnerExceptions)
                   __AppendException(x2IEx);
            }
            else
            {
               __AppendText(xx.Message);

               // Inner exceptions follow their outer message, giving outer-to-inner order.
               if (xx.InnerException != null)
                  __AppendException(xx.InnerException);
            }
         }

         if (x != null)
            __AppendException(x);

         return sDisplayText;
      }
   }
}
