using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Windows;


namespace Galvira
{
	/// <summary>
	/// Resource-based string catalog interface helper class.
	/// </summary>
	internal static partial class Txt
	{
		/// <summary>
		/// Loads the resource catalogs once per AppDomain: the application catalog from the entry
		/// assembly, and the shared catalog from the assembly holding this class.
		/// </summary>
		static Txt()
		{
			//------------------------------------------------------------------
			// Assembly Resource Catalog

			Assembly tAssembly = Assembly.GetEntryAssembly();
			// The entry assembly can be null when managed code is hosted from unmanaged code, so
			// the application catalog is then left unset.
			if (tAssembly != null)
			{
				string[] vsResources = tAssembly.GetManifestResourceNames();
				foreach (string sRes in vsResources)
				{
					// PLATFORM is null, so the match is on ".AppText.resources"; the first
					// matching name wins.
					if (!sRes.EndsWith(PLATFORM + "." + APPRESOURCENAME + RESOURCEEXTENSION))
						continue;

					// ResourceManager wants the base name without the ".resources" suffix.
					string sLocation = RemoveExtension(sRes, RESOURCEEXTENSION);
					g_aAppTextResource = new ResourceManager(sLocation, tAssembly);
					break;
				}
			}

			//------------------------------------------------------------------
			// Shared Resource Catalog

			tAssembly = typeof(Txt).GetTypeInfo().Assembly;
			foreach (string sRes in tAssembly.GetManifestResourceNames())
			{
				if (!sRes.EndsWith(PLATFORM + "." + RESOURCENAME + RESOURCEEXTENSION))
					continue;

				string sLocation = RemoveExtension(sRes, RESOURCEEXTENSION);
				// There is no break here, so the last matching resource name wins.
				g_aSharedTextResource = new ResourceManager(sLocation, tAssembly);
			}
		}

		/// <summary>
		/// Retrieves the named string from the catalogs, with culture override.
		/// If not found, returns the resource name as display string.
		/// </summary>
		/// <param name="sResName">Name of the string resource.</param>
		/// <returns>String corresponding to the resource name.</returns>
		public static string Get(string sResName)
		{
			return Get(sResName, null);
		}

		/// <summary>
		/// Retrieves the named string from the catalogs, with culture override.
		/// If not found, returns the resource name as display string.
		/// </summary>
		/// <param name="sResName">Name of the string resource.</param>
		/// <returns>String corresponding to the resource name.</returns>
		public static string Get(string sResName, CultureInfo aLanguageInfo)
		{
			if (String.IsNullOrEmpty(sResName))
				return null;

			// Get falls back to the resource name itself, so a missing key still shows readable
			// text rather than null.
			string sValue = TryGet(sResName, aLanguageInfo);
			return sValue != null ? sValue : sResName;
		}
		
		/// <summary>
		/// Retrieves the named string from the catalogs, with culture override.
		/// If not found, returns null as display string.
		/// </summary>
		/// <param name="sResName">Name of the string resource.</param>
		/// <returns>String corresponding to the resource name.</returns>
		public static string TryGet(string sResName)
		{
			return TryGet(sResName, null);
		}
		
		/// <summary>
		/// Retrieves the named string from the catalogs, with culture override.
		/// If not found, returns null as display string.
		/// </summary>
		/// <param name="sResName">Name of the string resource.</param>
		/// <returns>String corresponding to the resource name.</returns>
		public static string TryGet(string sResName, CultureInfo aLanguageInfo)
		{
			if (String.IsNullOrEmpty(sResName))
				return null;

			string sDisplayText = null;

			// Lookup order is application, then platform, then shared catalog; the first non-null
			// value wins, so the application can override shared strings.
			sDisplayText = g_aAppTextResource?.GetString(sResName, aLanguageInfo);
			
			if (sDisplayText == null)
				sDisplayText = g_aPlatformTextResource?.GetString(sResName, aLanguageInfo);
			
			if (sDisplayText == null)
				sDisplayText = g_aSharedTextResource.GetString(sResName, aLanguageInfo);

			if (sDisplayText != null)
			{
				// Convert "eszett" to "double S" for German-Swiss
				// http://en.wikipedia.org/wiki/Capital_%E1%BA%9E
				if (aLanguageInfo == null)
					aLanguageInfo = CultureInfo.CurrentUICulture;
				// Only the exact name "de-CH" is matched, and with no culture given the current UI
				// culture is used; Swiss German spelling uses "ss" instead of "ß".
				if (aLanguageInfo.Name == "de-CH")
				{
					sDisplayText = sDisplayText.Replace("ß", "ss");
					sDisplayText = sDisplayText.Replace("ẞ", "SS");
				}
			}

			return sDisplayText;
		}

		/// <summary>
		/// Formats the named string from the catalogs, with culture override.
		/// </summary>
		/// <param name="sResName">Name of the string resource.</param>
		/// <param name="vaParams">Parameters.</param>
		/// <returns>Formatted string.</returns>
		public static string Format(string sResName, params object[] vaParams)
		{	
			// An unknown key formats the key name itself, so the braces in that name must stay
			// valid format syntax.
			return string.Format(Get(sResName), vaParams);
		}

		//**********************************************************************
		// Standard Extensions to STRING

		/// <summary>
		/// Primary string processing method that trims whitespace, with null preservation.
		/// Typically used for storing grid cell user input, or copying resource input.
		/// </summary>
		public static string Trim(string s)
		{
			return s?.Trim();
		}

		/// <summary>
		/// Primary string processing method that trims whitespace and limits length,
		/// with null preservation. Typically used for storing grid cell user
		/// input, or copying resource input.
		/// </summary>
		public static string Trim(string s, int nMaxLen)
		{
			if (s != null)
			{
				s = s.Trim();
				// The cut is trimmed again so no trailing space is left at the cut point. Example:
				// "ab cd" with nMaxLen 3 gives "ab".
				if (nMaxLen < s.Length)
					s = s.Substring(0, nMaxLen).Trim();
			}

			return s;
		}

		/// <summary>
		/// Primary string processing method that trims whitespace, with null conversion.
		/// Typically used for storing grid cell user input, or copying resource input.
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
		/// Primary string processing method that trims whitespace and limits length,
		/// with null conversion. Typically used for storing grid cell user
		/// input, or copying resource input.
		/// </summary>
		public static string NullTrim(string s, int nMaxLen)
		{
			if (s != null)
			{
				s = s.Trim();
				if (nMaxLen < s.Length)
					s = s.Substring(0, nMaxLen).Trim();
				// This check runs after the cut, so a string that is blank after trimming and
				// cutting becomes null.
				if (s.Length == 0)
					s = null;
			}

			return s;
		}

		/// <summary>
		/// Primary string processing method that deletes all whitespace in a string, e.g.
		/// for matching purposes, where spaces do not matter.
		/// Typically used for storing grid cell user input, or copying resource input.
		/// </summary>
		public static string Squeeze(string s)
		{
			if (s == null)
				return null;

			StringBuilder t = new StringBuilder(s.Length);
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (!Char.IsWhiteSpace(c))
					t.Append(c);
			}

			return t.ToString();
		}
		
		public static string RemoveExtension(string s, string sExtension)
		{
			// Removes the suffix only when it is really there; otherwise the string is returned
			// unchanged.
			if (s != null && s.EndsWith(sExtension))
				s = s.Substring(0, s.Length - sExtension.Length);
			return s;
		}
		
		/// <summary>
		/// Obtains a error display message for the given exception.
		/// </summary>
		public static string GetExceptionText(Exception x, string sSeparator = null)
		{
			// Collects each message, then its inner exceptions, depth first; aggregate exceptions
			// are flattened and only their inner messages are shown.
			string sDisplayText = null;
			if (x != null)
				__AppendException(x);
			return sDisplayText;
			
			void __AppendText(string s)
			{
				if (!String.IsNullOrEmpty(sDisplayText))
					sDisplayText += sSeparator ?? Environment.NewLine;
				sDisplayText += s;
			}
			
			void __AppendException(Exception xx)
			{
				if (xx is AggregateException xm)
				{
					foreach (Exception xi in xm.Flatten().InnerExceptions)
						__AppendException(xi);
					return;
				}
				__AppendText(xx.Message);
				if (xx.InnerException != null)
					__AppendException(xx.InnerException);
			}
		}

		private const string APPRESOURCENAME = "AppText";
		private const string RESOURCENAME = "Text";
		private const string RESOURCEEXTENSION = ".resources";
		private const string PLATFORM = null;
		private static ResourceManager g_aSharedTextResource;
		private static ResourceManager g_aAppTextResource;
		private static ResourceManager g_aPlatformTextResource;
	}
}
