using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Text;

namespace Galvira
{
   /// <summary>
   /// General utility functions.
   /// </summary>
   internal static class Txt
   {
      static Txt()
      {
         Assembly aAssembly;

         // Setup resource for app-level text string resources
         Assembly aAppAssembly = Assembly.GetEntryAssembly();
         if (aAppAssembly != null)
         {
            string[] vsResourceNames = aAppAssembly.GetManifestResourceNames();
            for (int i = 0; i < vsResourceNames.Length; ++i)
            {
               string sResourceName = vsResourceNames[i];
               if (sResourceName.EndsWith("." + APPRESOURCENAME + RESOURCEEXTENSION))
               {
                  string sName = RemoveExtension(sResourceName, RESOURCEEXTENSION);
                  g_aAppTextResource = new ResourceManager(sName, aAppAssembly);
                  break;
               }
            }
         }

         // Setup resource for general text string resources
         aAssembly = typeof(Txt).GetTypeInfo().Assembly;
         string[] vsAssemblyResourceNames = aAssembly.GetManifestResourceNames();
         for (int i = 0; i < vsAssemblyResourceNames.Length; ++i)
         {
            string sResourceName = vsAssemblyResourceNames[i];
            if (sResourceName.EndsWith("." + RESOURCENAME + RESOURCEEXTENSION))
            {
               string sName = RemoveExtension(sResourceName, RESOURCEEXTENSION);
               g_aSharedTextResource = new ResourceManager(sName, aAssembly);
            }
         }
      }

      public static string Get(string sResName)
      {
         return Txt.Get(sResName, null);
      }

      public static string Get(string sResName, CultureInfo aLanguageInfo)
      {
         if (string.IsNullOrEmpty(sResName)) return null;

         string sText = TryGet(sResName, aLanguageInfo);

         if (sText != null)
         {
            return sText;
         }
         else
         {
            // If nothing is found, return the resource name
            return sResName;
         }
      }


      public static string TryGet(string sResName)
      {
         return Txt.TryGet(sResName, null);
      }

      public static string TryGet(string sResName, CultureInfo aLanguageInfo)
      {
         if (string.IsNullOrEmpty(sResName)) return null;

         string sText = null;

         // Get from app-based resources first
         sText = g_aAppTextResource?.GetString(sResName, aLanguageInfo);

         // Try platform-based resources next
         if (sText == null)
         {
            sText = g_aPlatformTextResource?.GetString(sResName, aLanguageInfo);

         }

         // Try shared resources last
         if (sText == null)
         {
            sText = g_aSharedTextResource.GetString(sResName, aLanguageInfo);
         }

         if (sText != null)
         {
            // Special case for Swiss-German versions of text (replace 'ß' with 'ss')
            if (aLanguageInfo == null) aLanguageInfo = CultureInfo.CurrentUICulture;
            if (aLanguageInfo.Name == "de-CH")
            {
               sText = sText.Replace("ß", "ss");
               sText = sText.Replace("ẞ", "SS");
            }
         }

         return sText;
      }


      public static string Format(string sResName, params object[] vaParams)
      {
         return string.Format(Get(sResName), vaParams);
      }

      public static string Trim(string s)
      {
         if (s == null) return null;
         return s.Trim();
      }

      public static string Trim(string s, int nMaxLen)
      {
         if (s != null)
         {
            s = s.Trim();
            if (nMaxLen < s.Length)
            {
               s = s.Substring(0, nMaxLen);
               s = s.Trim();
            }
         }

         return s;
      }

      public static string NullTrim(string s)
      {
         if (s != null)
         {
            s = s.Trim();

            // Ensure empty strings become null
            if (s.Length == 0) s = null;
         }

         return s;
      }

      public static string NullTrim(string s, int nMaxLen)
      {
         if (s != null)
         {
            s = s.Trim();

            // Restrict the length of the text
            if (nMaxLen < s.Length)
            {
               s = s.Substring(0, nMaxLen);
               // Re-trim, just in case whitespace was revealed when truncating the string
               s = s.Trim();
            }

            // Ensure empty strings become null
            if (s.Length == 0) s = null;
         }

         return s;
      }

      public static string Squeeze(string s)
      {
         if (s == null) return null;

         StringBuilder aBuilder = new StringBuilder(s.Length);

         for (int i = 0; i < s.Length; ++i)
         {
            char ch = s[i];
            if (!char.IsWhiteSpace(ch))
            {
               aBuilder.Append(ch);
            }
         }

         return aBuilder.ToString();
      }

      public static string RemoveExtension(string s, string sExtension)
      {
         if (s != null && s.EndsWith(sExtension))
            s = s.Substring(0, s.Length - sExtension.Length);
         return s;
      }

      public static string GetExceptionText(Exception x, string sSeparator = null)
      {
         string sDisplayText = null;

         void __AppendText(string s)
         {
            if (!string.IsNullOrEmpty(sDisplayText)) sDisplayText += (sSeparator ?? Environment.NewLine);
            sDisplayText += s;
         }

         void __AppendException(Exception xx)
         {
            if (xx is AggregateException)
            {
               IEnumerable<Exception> vInnerExceptions = ((AggregateException)xx).Flatten().InnerExceptions;
               foreach (Exception xInner in vInnerExceptions)
               {
                  __AppendException(xInner);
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
         }

         if (x != null)
         {
            __AppendException(x);
         }

         return sDisplayText;
      }

      static ResourceManager g_aSharedTextResource;
      static ResourceManager g_aAppTextResource;
      static ResourceManager g_aPlatformTextResource;

      private const string APPRESOURCENAME = "AppText";
      private const string RESOURCENAME = "Text";
      private const string RESOURCEEXTENSION = ".resources";

#if __IOS__
      const string PLATFORM = "iOS";
#elif __ANDROID__
      private const string PLATFORM = "Android";
#elif WINDOWS_UWP
      private const string PLATFORM = "UWP";
#else
      private const string PLATFORM = null;
#endif
   }
}
