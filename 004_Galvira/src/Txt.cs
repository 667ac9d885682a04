/*
 * Looks up localized strings by key and offers small string helpers. The static constructor binds
 * the entry assembly's resource ending in .AppText.resources and this assembly's resource ending
 * in .Text.resources. TryGet searches the app resources first, then the platform resources, then
 * the shared ones, and Get falls back to the key itself. The trimming and exception helpers do not
 * touch the resources.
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
		//--- Constants -----------------------------------------

		#region Constants

		// For string resources
		private const string	APPRESOURCENAME		= "AppText";
		private const string	RESOURCENAME			= "Text";
		private const string	RESOURCEEXTENSION	= ".resources";
		private const string	PLATFORM			= null;
		
		#endregion



		//--- Static Fields -------------------------------------

		#region Static Fields

		private static ResourceManager	g_aSharedTextResource;
		private static ResourceManager	g_aAppTextResource;
		private static ResourceManager	g_aPlatformTextResource;
		
		#endregion



		//--- Private Constructor -------------------------------

		#region Private Constructor

		static Txt()
		{
			// for app strings
			var aEntryAssembly = Assembly.GetEntryAssembly();
			if (aEntryAssembly != null)
				foreach (var s in aEntryAssembly.GetManifestResourceNames())
					if (s.EndsWith( "." + APPRESOURCENAME + RESOURCEEXTENSION ))		// Bundles/..../MacDemo/AppText.resources
					{
						// ResourceManager takes the base name without the extension, e.g.
						// "X.AppText.resources" becomes "X.AppText".
						g_aAppTextResource = new ResourceManager( RemoveExtension( s, RESOURCEEXTENSION ), aEntryAssembly );
						break;
					}

			// for shared strings
			var aSharedAssembly = System.Reflection.IntrospectionExtensions.GetTypeInfo( typeof(Txt) ).Assembly;
			foreach (var s in aSharedAssembly.GetManifestResourceNames())
			{
				if (s.EndsWith( "." + RESOURCENAME + RESOURCEEXTENSION ))
				{
					g_aSharedTextResource = new ResourceManager( RemoveExtension( s, RESOURCEEXTENSION ), aSharedAssembly );
				}
			}
		}
		
		#endregion



		//--- Static Methods ------------------------------------

		#region Static Methods
		
		public static string Get(string sResName)
		{
			return Get(sResName, null);
		}
		public static string Get(string sResName, CultureInfo aLanguageInfo)
		{
			// An empty or null key gives null. A key with no entry is returned as the text, so
			// missing translations show the key.
			if (string.IsNullOrEmpty(sResName))
				return null;
			else
			{
				var s = TryGet(sResName, aLanguageInfo);
				if (s == null)
					return sResName;
				else
					return s;
			}
		}

		public static string TryGet(string sResName)
		{
			return TryGet(sResName, null);
		}
		public static string TryGet(string sResName, CultureInfo aLanguageInfo)
		{
			if (string.IsNullOrEmpty(sResName))
				return null;
			else
			{
				string	s = null; 
				if (g_aAppTextResource != null)
					s = g_aAppTextResource.GetString(sResName, aLanguageInfo);	// try to get it from the app text resource bundle
				if (s == null)
					s = g_aPlatformTextResource?.GetString(sResName, aLanguageInfo);	// if failed, try to get it from the platform text resource bundle
				if (s == null)
					s = g_aSharedTextResource.GetString(sResName, aLanguageInfo);	// if failed, try to get it from Galvira text resource bundle
				if (s != null)
				{
					// A null culture lets ResourceManager look up with the current UI culture, and
					// that same culture decides the replacement below.
					if (aLanguageInfo == null)
						aLanguageInfo = CultureInfo.CurrentUICulture;

					// Only the exact name de-CH matches; for it, ß becomes ss and ẞ becomes SS.
					if (aLanguageInfo.Name == "de-CH")
					{
						s = s.Replace("ß", "ss");
						s = s.Replace("ẞ", "SS");
					}
				}

				return s;
			}
		}

		public static string Format(string sResName, params object[] vaParams)
		{
			// The resolved text, or the key when no entry exists, serves as the format string.
			return string.Format(Get(sResName), vaParams);
		}

		public static string Trim(string s)
		{
			return s?.Trim();
		}
		public static string Trim(string s, int nMaxLen)
		{
			if (s != null)
			{
				s = s.Trim();
				// The text is trimmed, cut, then trimmed again, e.g. "  ab cd " with 3 gives "ab
				// cd", then "ab ", then "ab". The result can be shorter than nMaxLen.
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
		/// Like Trim with a length, but a result that ends up empty becomes null.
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

		public static string Squeeze(string s)
		{
			if (s == null)
			{
				return null;
			}

			var aBuilder = new StringBuilder( s.Length );
			for ( int i = 0; i < s.Length; i++ )
			{
				char c = s[i];
				if ( !char.IsWhiteSpace( c ) )
				{
					aBuilder.Append( c );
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
			string	aRet = null;

			void __AppendText(string s)
			{
				if (!string.IsNullOrEmpty(aRet))
					aRet += sSeparator ?? Environment.NewLine;
				aRet += s;
			}
			void __AppendException(Exception xx)
			{
				// Aggregates are flattened and each inner exception is walked in turn. Other
				// exceptions add their message, then follow their InnerException chain. Each text
				// is joined by sSeparator or a newline, and null input returns null.
				if (xx is AggregateException xAgg)
				{
					var axInner = xAgg.Flatten().InnerExceptions;
					foreach (var xInner in axInner)
						__AppendException(xInner);
				}
				else
				{
					__AppendText(xx.Message);

					if (xx.InnerException != null)
						__AppendException(xx.InnerException);
				}
			}

			if (x != null)
				__AppendException(x);

			return aRet;
		}

		#endregion
	}
}
