/*
 * Looks up localized text from .NET resources and supplies small string helpers. The static
 * constructor finds an app-level "AppText" resource in the entry assembly and a shared "Text"
 * resource in this assembly. TryGet searches the app, platform and shared resources in that order,
 * and Get and Format build on it. The trimming, whitespace and exception-text helpers do not
 * depend on the resource lookup.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace Galvira
{
	/* ***********************************************************************/
	/// <exclude/>
	/* ***********************************************************************/

	internal static class Txt
	{
		/* *******************************************************************/

		private static ResourceManager g_aSharedTextResource = null;
		private static ResourceManager g_aAppTextResource = null;
		private static ResourceManager g_aPlatformTextResource = null; // for adding platform-specific translations

		private const string APPRESOURCENAME = "AppText";
		private const string RESOURCENAME = "Text";
		private const string RESOURCEEXTENSION = ".resources";
		private const string PLATFORM = null;

		/* *******************************************************************/

		static Txt()
		{
			// instantiate app-specific resource
			Assembly aAssembly = Assembly.GetEntryAssembly();
			// GetEntryAssembly can return null, in which case only the shared resources are
			// consulted.
			if (aAssembly != null)
			{
				// look in entry assembly, for app-specific overrides of shared constants
				string[] vsResourceNames = aAssembly.GetManifestResourceNames();
				foreach (string sName in vsResourceNames)
				{
					if (sName.EndsWith("." + APPRESOURCENAME + RESOURCEEXTENSION))
					{
						// ResourceManager takes the base name without the .resources suffix, and
						// the break keeps only the first matching name.
						g_aAppTextResource = new ResourceManager(RemoveExtension(sName, RESOURCEEXTENSION), aAssembly);
						break;
					}
				}
			}

			// instantiate shared resources
			Assembly aThisAssembly = typeof(Txt).GetTypeInfo().Assembly;
			string[] vsSharedResourceNames = aThisAssembly.GetManifestResourceNames();
			foreach (string sName in vsSharedResourceNames)
			{
				// There is no break here, so if several names match, the last one in the list
				// wins.
				if (sName.EndsWith("." + RESOURCENAME + RESOURCEEXTENSION))
				{
					g_aSharedTextResource = new ResourceManager(RemoveExtension(sName, RESOURCEEXTENSION), aThisAssembly);
				}
			}
		}

		/* *******************************************************************/
		// Public
		/* *******************************************************************/

		public static string Get(string sResName)
		{
			return Get(sResName, null);
		}

		public static string Get(string sResName, CultureInfo aLanguageInfo)
		{
			if (string.IsNullOrEmpty(sResName))
				return null;

			string sText = TryGet(sResName, aLanguageInfo);
			// On a miss the resource name itself is returned, so Get returns null only for a null
			// or empty name.
			if (sText == null)
				return sResName; // resource name itself indicates missing resource
			else
				return sText;
		}

		public static string TryGet(string sResName)
		{
			return TryGet(sResName, null);
		}

		/// <summary>
		/// A null culture is passed through to ResourceManager.GetString, which then uses the
		/// current UI culture; the de-CH check below applies the same fallback explicitly.
		/// </summary>
		public static string TryGet(string sResName, CultureInfo aLanguageInfo)
		{
			if (string.IsNullOrEmpty(sResName))
				return null;

			string sText = null;

			// look in app resources first
			if (g_aAppTextResource != null)
				sText = g_aAppTextResource.GetString(sResName, aLanguageInfo);

			// look in platform-specific resources next
			if (sText == null && g_aPlatformTextResource != null)
				sText = g_aPlatformTextResource.GetString(sResName, aLanguageInfo);

			// look in shared resources as a last resort
			if (sText == null)
				sText = g_aSharedTextResource.GetString(sResName, aLanguageInfo);

			// Swiss German spelling does not use the sharp s
			if (sText != null)
			{
				if (aLanguageInfo == null)
					aLanguageInfo = CultureInfo.CurrentUICulture;

				// Only the exact name "de-CH" matches; ß becomes "ss" and the capital ẞ becomes
				// "SS".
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
			// Because Get falls back to the name, a missing resource makes the name itself the
			// format string.
			return string.Format(Get(sResName), vaParams);
		}

		/* *******************************************************************/
		// Public
		/* *******************************************************************/

		public static string Trim(string s)
		{
			if (s == null)
				return null;

			s = s.Trim();
			return s;
		}

		public static string Trim(string s, int nMaxLen)
		{
			if (s != null)
			{
				s = s.Trim();

				// Trims, truncates, then trims again so a cut leaves no trailing blanks; for
				// example "  abc def  " with 4 becomes "abc def", then "abc ", then "abc".
				if (nMaxLen < s.Length) // truncate long strings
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

		public static string NullTrim(string s, int nMaxLen)
		{
			if (s != null)
			{
				s = s.Trim();

				if (nMaxLen < s.Length) // truncate long strings
					s = s.Substring(0, nMaxLen).Trim();

				// The emptiness check runs after truncation, so "   " or a string that truncates
				// to blanks yields null.
				if (s.Length == 0)
					s = null;
			}

			return s;
		}

		public static string Squeeze(string s)
		{
			if (s == null)
				return null;

			System.Text.StringBuilder o = new System.Text.StringBuilder(s.Length);

			for (var i = 0; i < s.Length; i++)
			{
				char c = s[i];
				// Removes all whitespace, including inner whitespace; "DE 12 34" becomes "DE1234".
				if (!char.IsWhiteSpace(c))
					o.Append(c);
			}

			return o.ToString();
		}

		public static string RemoveExtension(string s, string sExtension)
		{
			// The suffix is removed only once, and a name without it is returned unchanged.
			if (s != null && s.EndsWith(sExtension))
				s = s.Substring(0, s.Length - sExtension.Length);

			return s;
		}

		public static string GetExceptionText(Exception x, string sSeparator = null)
		{
			string sDisplayText = null;

			void __AppendText(string s)
			{
				if (!string.IsNullOrEmpty(sDisplayText))
					sDisplayText += sSeparator ?? Environment.NewLine;

				sDisplayText += s;
			}

			void __AppendException(Exception xx)
			{
				// An AggregateException contributes only the messages of its flattened inner
				// exceptions, not its own message.
				AggregateException axx = xx as AggregateException;

				if (axx != null) // AggregateExceptions contain multiple inner exceptions
				{
					foreach (Exception x2 in axx.Flatten().InnerExceptions)
						__AppendException(x2);
				}
				else
				{
					// Each message is followed by its InnerException chain, joined by sSeparator
					// or else Environment.NewLine; "A" with inner "B" gives "A", a newline, then
					// "B". A null exception yields null.
					__AppendText(xx.Message);
					if (xx.InnerException != null)
						__AppendException(xx.InnerException);
				}
			}

			if (x != null)
				__AppendException(x);

			return sDisplayText;
		}
	} // Txt
} // Galvira
