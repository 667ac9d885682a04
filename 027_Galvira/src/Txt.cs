/*
 * Provides localized text lookup and small string helpers. TryGet asks up to three
 * ResourceManagers in a fixed order (application, platform, shared) and takes the first non-null
 * string. For a de-CH culture it then rewrites ß. Get wraps TryGet and falls back to the key
 * itself. The static constructor finds the application table in the entry assembly and the shared
 * table in this assembly by their resource-name suffix. It must complete before any lookup, which
 * C# guarantees by running it before the first static member access.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Text;

namespace Galvira
{
    internal static class Txt
    {
        public static string Get( string sResName )
        {
            return Get( sResName , null );
        }
        public static string Get( string sResName , CultureInfo aLanguageInfo )
        {
            // Null or empty keys give null. Any other key never gives null: a missing entry
            // returns the key, so "BankIconNames_Visa" comes back unchanged.
            if (String.IsNullOrEmpty(sResName)) return null;

            string s = TryGet( sResName , aLanguageInfo );
            if (s == null) return sResName;

            return s;
        }
        public static string TryGet( string sResName )
        {
            return TryGet( sResName , null );
        }
        public static string TryGet( string sResName , CultureInfo aLanguageInfo )
        {
            if (String.IsNullOrEmpty(sResName)) return null;

            string s = null;
            // With a null culture, ResourceManager.GetString uses the current UI culture.
            s = g_aAppTextResource?.GetString( sResName , aLanguageInfo );
            if (s == null)
            {
                s = g_aPlatformTextResource?.GetString( sResName , aLanguageInfo );
            }
            if (s == null)
            {
                s = g_aSharedTextResource.GetString( sResName , aLanguageInfo );
            }

            if (s != null)
            {
                // Only the exact name "de-CH" triggers the rewrite; "fr-CH" or plain "de" are
                // unchanged. "Straße" becomes "Strasse", and capital ẞ becomes "SS".
                if (aLanguageInfo == null) aLanguageInfo = CultureInfo.CurrentUICulture;
                if (aLanguageInfo.Name == "de-CH")
                {
                    s = s.Replace( "ß" , "ss" );
                    s = s.Replace( "ẞ" , "SS" );
                }
            }

            return s;
        }
        public static string Format( string sResName , params object[ ] vaParams )
        {
            // A missing key is used as the format string itself, because Get returns the key.
            return String.Format( Get( sResName ) , vaParams );
        }

        // String Operations:
        public static string Trim( string s )
        {
            return (s != null) ? s.Trim() : null;
        }
        /// <summary>
        /// Trims, cuts to nMaxLen characters, then trims again, so the result can be shorter than
        /// nMaxLen. For example, "abcd efg" with 5 gives "abcd " and then "abcd". A negative
        /// nMaxLen makes Substring throw ArgumentOutOfRangeException.
        /// </summary>
        public static string Trim( string s , int nMaxLen )
        {
            if (s != null)
            {
                s = s.Trim();
                if (nMaxLen < s.Length)
                {
                    s = s.Substring( 0 , nMaxLen ).Trim();
                }
            }
            return s;
        }
        /// <summary>
        /// Maps null, empty and whitespace-only input to null, and otherwise returns the trimmed
        /// text.
        /// </summary>
        public static string NullTrim( string s )
        {
            if (s != null)
            {
                s = s.Trim();
                if (s.Length == 0) s = null;
            }
            return s;
        }
        public static string NullTrim( string s , int nMaxLen )
        {
            if (s != null)
            {
                s = s.Trim();
                if (nMaxLen < s.Length)
                {
                    s = s.Substring( 0 , nMaxLen ).Trim();
                }
                // The check comes after the cut, because trimming the cut part can leave nothing.
                if (s.Length == 0) s = null;
            }
            return s;
        }
        /// <summary>
        /// Removes every whitespace character, including those inside the text, so "a b\tc" becomes
        /// "abc".
        /// </summary>
        public static string Squeeze( string s )
        {
            if (s == null)
            {
                return null;
            }

            StringBuilder aBuilder = new StringBuilder( s.Length );

            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (!char.IsWhiteSpace( c )) aBuilder.Append( c );
            }

            return aBuilder.ToString();
        }
        public static string RemoveExtension( string s , string sExtension )
        {
            // Uses the culture-sensitive EndsWith overload. For example, "Galvira.Text.resources"
            // with ".resources" gives "Galvira.Text".
            if (s != null && s.EndsWith( sExtension ))
            {
                s = s.Substring( 0 , s.Length - sExtension.Length );
            }
            return s;
        }

        // Error Message:
        public static string GetExceptionText( Exception x , string sSeparator = null )
        {
            // Builds one text from an exception chain. An exception "A" with inner "B" gives "A",
            // a newline, then "B", or "A" and "B" joined by sSeparator when one is given. A null
            // exception gives null.
            string sDisplayText = null;
            if (x != null)
            {
                AppendException( x );
            }
            return sDisplayText;

            void __AppendText( string s )
            {
                // Adds a separator only between texts, never before the first one.
                if (!String.IsNullOrEmpty(sDisplayText))
                {
                    sDisplayText += sSeparator ?? Environment.NewLine;
                }
                sDisplayText += s;
            }

            void AppendException( Exception xx )
            {
                // An AggregateException's own Message is not added. Its flattened inner exceptions
                // are each appended with their own inner chains.
                if (xx is AggregateException xAggregate)
                {
                    xAggregate = xAggregate.Flatten( );
                    foreach (Exception xInner in xAggregate.InnerExceptions)
                    {
                        AppendException( xInner );
                    }
                }
                else
                {
                    __AppendText( xx.Message );
                    if (xx.InnerException != null)
                    {
                        AppendException( xx.InnerException );
                    }
                }
            }
        }
        private static ResourceManager g_aSharedTextResource;
        private static ResourceManager g_aAppTextResource;
        private static ResourceManager g_aPlatformTextResource;

        private const string APPRESOURCENAME = "AppText";
        private const string RESOURCENAME = "Text";
        private const string RESOURCEEXTENSION = ".resources";
        private const string PLATFORM = null;

        static Txt()
        {
            // Assembly.GetEntryAssembly can return null, in which case no application table is
            // loaded.
            Assembly aAppAssembly = Assembly.GetEntryAssembly( );
            if (aAppAssembly != null)
            {
                foreach (string sManifestName in aAppAssembly.GetManifestResourceNames( ))
                {
                    if (sManifestName.EndsWith( $".{APPRESOURCENAME}{RESOURCEEXTENSION}" ))
                    {
                        // The break keeps the first matching resource. Its base name is the
                        // manifest name with ".resources" removed, which is the form
                        // ResourceManager expects.
                        g_aAppTextResource = new ResourceManager( RemoveExtension( sManifestName , RESOURCEEXTENSION ) , aAppAssembly );
                        break;
                    }
                }
            }

            // Resolves the assembly that contains Txt itself.
            Assembly aGalviraAssembly = IntrospectionExtensions.GetTypeInfo( typeof( Txt ) ).Assembly;
            foreach (string sManifestName in aGalviraAssembly.GetManifestResourceNames( ))
            {
                // This loop has no break, so when several names end in ".Text.resources" the last
                // one wins.
                if (sManifestName.EndsWith( $".{RESOURCENAME}{RESOURCEEXTENSION}" ))
                {
                    g_aSharedTextResource = new ResourceManager( RemoveExtension( sManifestName , RESOURCEEXTENSION ) , aGalviraAssembly );
                }
            }
        }
    }
}
