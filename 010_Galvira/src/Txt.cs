/*
 * Looks up localized text through up to three resource layers, tried in order: app text embedded
 * in the entry assembly, Mac-specific text in this assembly, and general text in this assembly.
 * The static constructor locates these resources by name suffix once. Get and TryGet then query
 * them, with Get falling back to the key itself. The remaining members are small string helpers
 * for trimming, blank-to-null conversion, whitespace removal, suffix stripping and flattening
 * exception messages.
 */
using System;
using System.Reflection;
using System.Globalization;
using System.Resources;
using System.Text;

namespace Galvira
    {
    internal static class Txt
        {
        private static ResourceManager g_aSharedTextResource;

        private static ResourceManager g_aAppTextResource;

        private static ResourceManager g_aPlatformTextResource;

        private const string APPRESOURCENAME = "AppText";

        private const string RESOURCENAME = "Text";

        private const string RESOURCEEXTENSION = ".resources";

        private const string PLATFORM = "Mac";


        /// <summary>
        /// Runs once, before the first lookup. In the entry assembly, the first name ending in
        /// ".AppText.resources" wins. In this assembly there is no break, so the last match of each
        /// kind wins.
        /// </summary>
        static Txt()
            {
            var aEntryAssm = Assembly.GetEntryAssembly();
            if (aEntryAssm != null)
                {
                foreach (string sResName in aEntryAssm.GetManifestResourceNames())
                    {
                    if (sResName.EndsWith("." + APPRESOURCENAME + RESOURCEEXTENSION))
                        {
                        g_aAppTextResource = new ResourceManager(RemoveExtension(sResName, RESOURCEEXTENSION), aEntryAssm);
                        break;
                        }
                    }
                }

            var aThisAssm = typeof(Txt).GetTypeInfo().Assembly;
            foreach (string sResName in aThisAssm.GetManifestResourceNames())
                {
                // The Mac suffix must be tested first because a name such as
                // "X.Mac.Text.resources" also ends in ".Text.resources". With the tests swapped,
                // the Mac text would be loaded as the shared text.
                if (sResName.EndsWith("." + PLATFORM + "." + RESOURCENAME + RESOURCEEXTENSION))
                    {
                    g_aPlatformTextResource = new ResourceManager(RemoveExtension(sResName, RESOURCEEXTENSION), aThisAssm);
                    }
                else if (sResName.EndsWith("." + RESOURCENAME + RESOURCEEXTENSION))
                    {
                    g_aSharedTextResource = new ResourceManager(RemoveExtension(sResName, RESOURCEEXTENSION), aThisAssm);
                    }
                }
            }


        public static string Get(string sResName)
            {
            return Get(sResName, null);
            }
        
        public static string Get(string sResName, CultureInfo aLanguageInfo)
            {
            if (string.IsNullOrEmpty(sResName))
                {
                return null;
                }
            var sResult = TryGet(sResName, aLanguageInfo);
            if (sResult == null)
                {
                // A missing entry returns the key itself, so Get("MacUpdate_Error") shows
                // "MacUpdate_Error" when no layer defines it.
                return sResName;
                }
            return sResult;
            }


        public static string TryGet(string sResName)
            {
            return TryGet(sResName, null);
            }
        
        public static string TryGet(string sResName, CultureInfo aLanguageInfo)
            {
            if (string.IsNullOrEmpty(sResName))
                {
                return null;
                }
            // App text overrides Mac text, which overrides shared text. The shared layer is used
            // without a null check, so a shared Text resource must be present in this assembly.
            string sResult = null;
            if (g_aAppTextResource != null)
                {
                sResult = g_aAppTextResource.GetString(sResName, aLanguageInfo);
                }
            if (sResult == null)
                {
                if (g_aPlatformTextResource != null)
                    {
                    sResult = g_aPlatformTextResource.GetString(sResName, aLanguageInfo);
                    }
                }
            if (sResult == null)
                {
                sResult = g_aSharedTextResource.GetString(sResName, aLanguageInfo);
                }
            if (sResult != null)
                {
                // A null culture means the current UI culture, the same one ResourceManager used
                // for the lookup.
                if (aLanguageInfo == null)
                    {
                    aLanguageInfo = CultureInfo.CurrentUICulture;
                    }
                // Swiss German writes no sharp s, so "Straße" becomes "Strasse" and capital ẞ
                // becomes "SS".
                if (aLanguageInfo.Name == "de-CH")
                    {
                    sResult = sResult.Replace("ß", "ss");
                    sResult = sResult.Replace("ẞ", "SS");
                    }
                }
            return sResult;
            }


        public static string Format(string sResName, params object[] vaParams)
            {
            // With a missing key, the key itself is used as the format string.
            return string.Format(Get(sResName), vaParams);
            }


        public static string Trim(string s)
            {
            return s?.Trim();
            }

        
        /// <summary>
        /// The string is trimmed, cut and trimmed again. "  abc def " with a maximum of 4 becomes
        /// "abc def", then "abc ", then "abc". A negative maximum makes Substring throw.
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
        /// Turns null, empty or whitespace-only input into null, and any other text into its
        /// trimmed form.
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
        

        /// <summary>
        /// The empty check comes after the cut, so a maximum of 0 also yields null.
        /// </summary>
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
        /// Removes every whitespace character, including inner ones, so "a b\tc" becomes "abc".
        /// </summary>
        public static string Squeeze(string s)
            {
            if (s == null)
                {
                return null;
                }
            var aResult = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
                {
                char c = s[i];
                if (!char.IsWhiteSpace(c))
                    {
                    aResult.Append(c);
                    }
                }
            return aResult.ToString();
            }
        
        
        /// <summary>
        /// The suffix is removed only once and only on an exact, case-sensitive match.
        /// </summary>
        public static string RemoveExtension(string s, string sExtension)
            {
            if (s != null)
                {
                if (s.EndsWith(sExtension))
                    {
                    s = s.Substring(0, s.Length - sExtension.Length);
                    }
                }
            return s;
            }
        
        
        /// <summary>
        /// Collects messages depth-first and joins them with the separator, or a newline by
        /// default. An exception "A" with inner "B" gives "A", a newline, then "B". Aggregates are
        /// flattened, and only their inner messages appear, not their own. A null exception returns
        /// null.
        /// </summary>
        public static string GetExceptionText(Exception x, string sSeparator = null)
            {
            string sDisplayText = null;
            
            void __AppendText(string s)
                {
                if (!string.IsNullOrEmpty(sDisplayText))
                    {
                    sDisplayText += sSeparator ?? Environment.NewLine;
                    }
                sDisplayText += s;
                }
            
            
            void __AppendException(Exception xx)
                {
                if (xx is AggregateException)
                    {
                    var aXs = (AggregateException)xx;
                    foreach (var xxx in aXs.Flatten().InnerExceptions)
                        {
                        __AppendException(xxx);
                        }
                    return;
                    }
                
                __AppendText(xx.Message);
                if (xx.InnerException != null)
                    {
                    __AppendException(xx.InnerException);
                    }
                }
            
            if (x != null)
                {
                __AppendException(x);
                }
            return sDisplayText;
            }
        }
    }
