/*
 * Looks up localized strings from up to three resource sets and offers small string helpers. The
 * static constructor finds an app-level set in the entry assembly, plus platform and shared sets
 * in this assembly. TryGet searches app, platform and shared in that order, so the app set can
 * override the other two. Get falls back to the key itself, Format builds on Get, and Swiss German
 * results have 'ß' replaced by 'ss'.
 */
using System;
using System.Text;
using System.Globalization;
using System.Resources;
using System.Reflection;
namespace Galvira
{
    internal static class Txt
    {
#region Private Constants

        private const string APPRESOURCENAME =  "AppText";
        private const string RESOURCENAME =     "Text";
        private const string RESOURCEEXTENSION =".resources";
        private const string PLATFORM =         "Mac";
#endregion

#region Private Static Variables

        private static ResourceManager g_aSharedTextResource;
        private static ResourceManager g_aAppTextResource;
        private static ResourceManager g_aPlatformTextResource;
#endregion

#region Constructors

        static Txt()
        {
            var aAppAssembly = Assembly.GetEntryAssembly();
            if (aAppAssembly != null)
            {
                foreach (string res in aAppAssembly.GetManifestResourceNames())
                {
                    // Only the first name ending in '.AppText.resources' is used. The suffix is
                    // stripped to form the ResourceManager base name, so 'X.AppText.resources'
                    // becomes 'X.AppText'.
                    if (res.EndsWith("."+APPRESOURCENAME + RESOURCEEXTENSION))
                    {
                        g_aAppTextResource = new ResourceManager(RemoveExtension(res, RESOURCEEXTENSION), aAppAssembly);
                        break;
                    }
                }
            }

            Assembly aAssembly = typeof(Txt).GetTypeInfo().Assembly;
            foreach (string res in aAssembly.GetManifestResourceNames())
            {
                // The platform test must come first because a '.Mac.Text.resources' name also ends
                // in '.Text.resources'. Without this order it would be taken as the shared set.
                // There is no break, so when several names match, the last one wins.
                if (res.EndsWith("." +PLATFORM + "." +RESOURCENAME + RESOURCEEXTENSION)) 
                {
                    g_aPlatformTextResource = new ResourceManager(RemoveExtension(res, RESOURCEEXTENSION), aAssembly);
                }

                else if (res.EndsWith("." +RESOURCENAME + RESOURCEEXTENSION)) 
                {
                    g_aSharedTextResource = new ResourceManager(RemoveExtension(res, RESOURCEEXTENSION), aAssembly);
                }                
            }
        }
#endregion

#region Methods

        public static string Get(String sResName)
        {
            return Get(sResName,null);
        }

        public static string Get(String sResName, CultureInfo aLanguageInfo)
        {
            if (string.IsNullOrEmpty(sResName))
                return null;

            var sResult = TryGet(sResName, aLanguageInfo);
            // A missing translation returns the key unchanged, so any non-empty key yields
            // displayable text.
            if (sResult == null)
                return sResName;

            return sResult;
        }

        public static string TryGet(String sResName)
        {
            return TryGet(sResName, null);
        }

        public static string TryGet(String sResName, CultureInfo aLanguageInfo)
        {
            if (string.IsNullOrEmpty(sResName))
                return null;

            string sResult = null;
            // A null culture makes ResourceManager use the current UI culture, and the first set
            // that has the key wins.
            sResult = (g_aAppTextResource?.GetString(sResName, aLanguageInfo));
            if (sResult==null)
                sResult = (g_aPlatformTextResource?.GetString(sResName, aLanguageInfo));
            if (sResult==null)
                sResult = (g_aSharedTextResource.GetString(sResName, aLanguageInfo));

            // Due to the large number of languages that are supported, we have settled on a "minimal change" to the base language specifications.
            // The most common case we have seen so far, is the use of "ß" for DE and DE-CH resources. This is changed for swiss uses to "ss".
            if (sResult != null)
            {
                // A null culture is again treated as the current UI culture, so 'Straße' comes
                // back as 'Strasse' whenever the effective culture is exactly de-CH; plain de is
                // left untouched.
                if (aLanguageInfo == null)
                    aLanguageInfo = CultureInfo.CurrentUICulture;

                if (aLanguageInfo.Name == "de-CH")
                    sResult = sResult.Replace("ß", "ss");
            }

            return sResult;
        }

        public static string Format(string sResName, params object[] vaParams)
        {
            // When the key has no translation, the key itself becomes the format string.
            return string.Format(Get(sResName), vaParams);
        }

        public static string Trim( string s )
        {
            if (s == null)
                return null;

            return s.Trim();
        }

        public static string NullTrim(string s)
        {
            if (s != null)
            {
                s = s.Trim();
                // Whitespace-only input becomes null, so '  ' gives null while ' a ' gives 'a'.
                if (s.Length == 0)
                    s = null;
            }

            return s;
        }

        public static string Squeeze(string s)
        {
            if (s == null)
                return null;

            StringBuilder sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                // Drops every whitespace character, inner ones included, so 'a b\tc' becomes
                // 'abc'.
                if (!char.IsWhiteSpace(c))
                    sb.Append(c);
            }

            return sb.ToString();
        }

        public static string RemoveExtension(string s, string sExtension)
        {
            if (s != null)
            {
                // The extension is removed only as a case-sensitive trailing match; any other
                // string comes back unchanged.
                if (s.EndsWith(sExtension))
                {
                    s = s.Substring(0, s.Length - sExtension.Length);
                }
            }

            return s;
        }

        // -----------------------------------------------------------------------
        // GetExceptionText
        // -----------------------------------------------------------------------
        public static string GetExceptionText(Exception x, string sSeparator = null)
        {
            string sDisplayText = null;
            // Joins texts with sSeparator, or with a newline when it is null, and puts no
            // separator before the first text.
            void __AppendText(string s)
            {
                if (!string.IsNullOrEmpty(sDisplayText))
                {
                    sDisplayText = sDisplayText + (sSeparator ?? System.Environment.NewLine);
                }
                sDisplayText = sDisplayText + s;
            }

            void __AppendException(Exception xx)
            {
                // Aggregate exceptions contribute only their flattened inner exceptions, not their
                // own message. Other exceptions add their message and then walk the InnerException
                // chain, so 'A' with inner 'B' and separator ' | ' gives 'A | B'.
                if (xx is AggregateException)
                {
                    var aAggEx = (AggregateException)xx;
                    foreach (var e in aAggEx.Flatten().InnerExceptions)
                        __AppendException(e);
                }
                else
                {
                    __AppendText(xx.Message);
                    if ((xx.InnerException != null))
                        __AppendException(xx.InnerException);
                }
            }
            __AppendException(x);

            return sDisplayText;
        }
#endregion
    }
}
