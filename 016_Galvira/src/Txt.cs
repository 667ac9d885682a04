#region Using directives

using System;
using System.Diagnostics;
using System.Resources;
using System.Text;
using System.Globalization;
using System.Reflection;

#endregion

namespace Galvira
{
    /// <summary>
    /// Internal text resource management.
    /// </summary>
    /// <date>2011-09-05</date>
    internal static class Txt
    {
        #region Private members

        /// <summary>
        /// Optional shared text resource.
        /// </summary>
        private static ResourceManager g_aSharedTextResource;

        /// <summary>
        /// Optional application text resource.
        /// </summary>
        private static ResourceManager g_aAppTextResource;

        /// <summary>
        /// Optional platform text resource.
        /// </summary>
        private static ResourceManager g_aPlatformTextResource;

        /// <summary>
        /// Resource base names are found by suffix match on manifest names, so these names must
        /// match the embedded resource file names exactly, including case.
        /// </summary>
        private const String APPRESOURCENAME = "AppText";
        private const String RESOURCENAME = "Text";
        private const String RESOURCEEXTENSION = ".resources";
        private const String PLATFORM = "Win32";

        #endregion

        #region Construction

        /// <summary>
        /// Static construction (favored location for variable initialization).
        /// </summary>
        /// <date>2013-01-14</date>
        static Txt()
        {
            // The entry assembly will be null if this is executed within the context
            // of a native host => skip checking for an application text resource bundle.
            Assembly aEntryAssembly = Assembly.GetEntryAssembly();

            // The entry assembly is null under a native host, so no application text bundle is
            // looked for there.
            if (aEntryAssembly != null)
            {
                foreach (String sName in aEntryAssembly.GetManifestResourceNames())
                {
                    // Only the first matching application bundle is used; any others in the entry
                    // assembly are ignored.
                    if (sName.EndsWith("." + APPRESOURCENAME + RESOURCEEXTENSION))
                    {
                        // ResourceManager wants the base name without the ".resources" suffix, so
                        // it is stripped here.
                        g_aAppTextResource = new ResourceManager(RemoveExtension(sName, RESOURCEEXTENSION), aEntryAssembly);
                        break;
                    }
                }
            }

            Assembly aThisAssembly = typeof(Txt).GetTypeInfo().Assembly;
            foreach (String sName in aThisAssembly.GetManifestResourceNames())
            {
                // The platform test must come before the shared test, because a name ending in
                // ".Win32.Text.resources" also ends in ".Text.resources" and would otherwise be
                // taken as the shared bundle.
                if (sName.EndsWith("." + PLATFORM + "." + RESOURCENAME + RESOURCEEXTENSION))
                {
                    g_aPlatformTextResource = new ResourceManager(RemoveExtension(sName, RESOURCEEXTENSION), aThisAssembly);
                }
                else if (sName.EndsWith("." + RESOURCENAME + RESOURCEEXTENSION))
                {
                    // If several shared bundles match, the last one listed wins.
                    g_aSharedTextResource = new ResourceManager(RemoveExtension(sName, RESOURCEEXTENSION), aThisAssembly);
                }
            }
        }

        #endregion

        #region Public static methods

        /// <summary>
        /// Gets the text of the specified resource from the <b>Text.resources</b> bundle.
        /// The text is looked up in the current UI culture.
        /// </summary>
        /// <param name="sResName">The resource ID.</param>
        /// <returns>String value.</returns>
        public static string Get(string sResName)
        {
            return Get(sResName, null);
        }

        /// <summary>
        /// Gets the text of the specified resource from the <b>Text.resources</b> bundle.
        /// </summary>
        /// <param name="sResName">The resource ID.</param>
        /// <param name="aLanguageInfo">Culture information or <b>null</b> to specify the current UI culture.</param>
        /// <returns>String value.</returns>
        public static string Get(string sResName, CultureInfo aLanguageInfo)
        {
            // A null or empty ID gives null, not the ID itself.
            if (string.IsNullOrEmpty(sResName))
                return null;

            String sText = TryGet(sResName, aLanguageInfo);
            // A missing text falls back to the ID itself, so callers always get something to
            // display for a non-empty ID.
            if (sText == null)
                return sResName;
            return sText;
        }

        /// <summary>
        /// Gets the text of the specified resource from the <b>Text.resources</b> bundle.
        /// The text is looked up in the current UI culture.
        /// </summary>
        /// <param name="sResName">The resource ID.</param>
        /// <returns>String value or <c>null</c>.</returns>
        public static string TryGet(string sResName)
        {
            return TryGet(sResName, null);
        }

        /// <summary>
        /// Gets the text of the specified resource from the <b>Text.resources</b> bundle.
        /// </summary>
        /// <param name="sResName">The resource ID.</param>
        /// <param name="aLanguageInfo">Culture information or <c>null</c> to specify the current UI culture.</param>
        /// <returns>String value or <c>null</c>.</returns>
        public static string TryGet(string sResName, CultureInfo aLanguageInfo)
        {
            if (string.IsNullOrEmpty(sResName))
                return null;

            String sText = null;

            // Lookup order is application, then platform, then shared, so an application bundle
            // can override any text.
            if (g_aAppTextResource != null)
                sText = g_aAppTextResource.GetString(sResName, aLanguageInfo);
            if (sText == null && g_aPlatformTextResource != null)
                sText = g_aPlatformTextResource.GetString(sResName, aLanguageInfo);
            // No null check here: this assumes the shared bundle was found in the static
            // constructor, otherwise a missing key throws a NullReferenceException.
            if (sText == null)
                sText = g_aSharedTextResource.GetString(sResName, aLanguageInfo);

            if (sText != null)
            {
                // A null culture means the current UI culture, both for the ResourceManager lookup
                // and for the replacement below.
                if (aLanguageInfo == null)
                    aLanguageInfo = CultureInfo.CurrentUICulture;
                // Only the exact "de-CH" name gets the replacement; other German cultures keep the
                // sharp s.
                if (aLanguageInfo.Name == "de-CH")
                {
                    // Replace the German sharp s (small and capital) with ss.
                    sText = sText.Replace("ß", "ss");
                    sText = sText.Replace("ẞ", "SS");
                }
            }

            return sText;
        }

        /// <summary>
        /// Gets the formatted text of the specified resource from the <b>Text.resources</b> bundle.
        /// The text is looked up in the current UI culture.
        /// See <see cref="string.Format(string,object[])"/> for the format of the formatting pattern words.
        /// </summary>
        /// <param name="sResName">The resource ID.</param>
        /// <param name="vaParams">Format parameters.</param>
        /// <returns>String value.</returns>
        public static string Format(string sResName, params object[] vaParams)
        {
            // A missing resource ID becomes the format pattern itself, so an ID with braces in it
            // can make string.Format throw.
            return string.Format(Get(sResName), vaParams);
        }

        /// <summary>
        /// Trims the specified string. Returns <b>null</b> if <i>s</i> is <b>null</b>.
        /// </summary>
        /// <param name="s">The input string.</param>
        /// <returns>String value.</returns>
        [DebuggerStepThrough]
        public static string Trim(string s)
        {
            if (s != null)
                s = s.Trim();
            return s;
        }

        /// <summary>
        /// Trims the specified string and truncates it if it is longer than the specified length.
        /// Returns <b>null</b> if <i>s</i> is <b>null</b>.
        /// </summary>
        /// <param name="s">The input string.</param>
        /// <param name="nMaxLen">The maximum String length.</param>
        /// <returns>String value.</returns>
        [DebuggerStepThrough]
        public static string Trim(string s, int nMaxLen)
        {
            if (s != null)
            {
                s = s.Trim();
                // The cut is trimmed again, so the result can be shorter than nMaxLen, for example
                // "ab cd" with nMaxLen 3 gives "ab".
                if (nMaxLen < s.Length)
                    s = s.Substring(0, nMaxLen).Trim();
            }
            return s;
        }

        /// <summary>
        /// Trims the specified string. Returns <b>null</b> if <i>s</i> is <b>null</b> or blank.
        /// </summary>
        /// <param name="s">The input string.</param>
        /// <returns>String value.</returns>
        [DebuggerStepThrough]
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
        /// Trims the specified string and truncates it if it is longer than the specified length.
        /// Returns <b>null</b> if <i>s</i> is <b>null</b> or blank.
        /// </summary>
        /// <param name="s">The input string.</param>
        /// <param name="nMaxLen">The maximum String length.</param>
        /// <returns>String value.</returns>
        [DebuggerStepThrough]
        public static string NullTrim(string s, int nMaxLen)
        {
            if (s != null)
            {
                s = s.Trim();
                // Truncation comes before the blank test, so a string that becomes empty after
                // cutting and trimming also returns null.
                if (nMaxLen < s.Length)
                    s = s.Substring(0, nMaxLen).Trim();
                if (s.Length == 0)
                    s = null;
            }
            return s;
        }

        /// <summary>
        /// Removes all leading and trailing <i>and all</i> embedded white spaces from the specified string.
        /// </summary>
        /// <param name="s">The input string.</param>
        /// <returns>String with squeezed content or <b>null</b>.</returns>
        [DebuggerStepThrough]
        public static string Squeeze(string s)
        {
            if (s == null)
                return null;

            StringBuilder x = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                // Char.IsWhiteSpace also drops tabs, line breaks and Unicode spaces, not only the
                // space character.
                if (!Char.IsWhiteSpace(c))
                {
                    x.Append(c);
                }
            }

            return x.ToString();
        }

        /// <summary>
        /// Removes the specified extension from the supplied name.
        /// </summary>
        /// <date>2013-01-14</date>
        public static String RemoveExtension(String s, String sExtension)
        {
            // The match is case-sensitive and culture-sensitive, and a null s is returned
            // unchanged.
            if (s != null && s.EndsWith(sExtension))
                s = s.Substring(0, s.Length - sExtension.Length);
            return s;
        }

        /// <summary>
        /// Gets the entire exception (user error display) text from the specified
        /// exception(s) and their inner exceptions. The exception text from each
        /// exception is appended.
        /// </summary>
        /// <param name="x">The exception.</param>
        /// <param name="sSeparator">Optional separator for concatenation or
        /// <b>null</b> to use the newline separator.</param>
        /// <returns>The entire text.</returns>
        public static string GetExceptionText(Exception x, string sSeparator = null)
        {
            string sDisplayText = null;

            // Local methods.
            void __AppendText(string s)
            {
                // The separator goes only between texts, never before the first one.
                if (!string.IsNullOrEmpty(sDisplayText))
                    sDisplayText += sSeparator != null ? sSeparator : Environment.NewLine;
                sDisplayText += s;
            }
            void __AppendException(Exception xx)
            {
                if (xx is AggregateException xa)
                {
                    // Flatten expands nested AggregateExceptions, so every leaf exception is added
                    // once and the aggregate's own message is left out.
                    foreach (Exception xInner in xa.Flatten().InnerExceptions)
                    {
                        __AppendException(xInner);
                    }
                }
                else
                {
                    // Each message is followed by its InnerException chain, outermost first.
                    __AppendText(xx.Message);
                    if (xx.InnerException != null)
                        __AppendException(xx.InnerException);
                }
            }

            // Body of GetExceptionText().

            if (x != null)
                __AppendException(x);
            // Null when x is null.
            return sDisplayText;
        }

        #endregion
    }
}
