using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Text;

namespace Galvira
{
	//--- Txt ----------------------------------------------------------------------

	/// <include file="Docs/Api.xdoc" path="Api/Txt/Class/*" />
	internal static class Txt
	{
		/// <include file="Docs/Api.xdoc" path="Api/Txt/M[@Name='.cctor']/*" />
		static Txt()
		{
			// Looks up the application's own text resource in the entry assembly; the entry
			// assembly is null when hosted from unmanaged code, so app texts are then simply
			// absent.
			Assembly aEntryAssembly = Assembly.GetEntryAssembly();
			if (aEntryAssembly != null)
			{
				foreach (string sName in aEntryAssembly.GetManifestResourceNames())
				{
					// The leading dot keeps a resource such as "MyAppText.resources" from
					// matching; the first match wins.
					if (sName.EndsWith("." + APPRESOURCENAME + RESOURCEEXTENSION))
					{
						// ResourceManager expects the base name without ".resources", e.g.
						// "Foo.AppText.resources" becomes "Foo.AppText".
						g_aAppTextResource = new ResourceManager(RemoveExtension(sName, RESOURCEEXTENSION), aEntryAssembly);
						break;
					}
				}
			}

			TypeInfo aTypeInfo = typeof(Txt).GetTypeInfo();
			Assembly aTypeAssembly = aTypeInfo.Assembly;
			foreach (string sName in aTypeAssembly.GetManifestResourceNames())
			{
				// No break here, so if several names match, the last one listed is used.
				if (sName.EndsWith("." + RESOURCENAME + RESOURCEEXTENSION))
				{
					g_aSharedTextResource = new ResourceManager(RemoveExtension(sName, RESOURCEEXTENSION), aTypeAssembly);
				}
			}
		}

		//--- Public ---------------------------------------------------------------

		/// <include file="Docs/Api.xdoc" path="Api/Txt/M[@Name='Get(String)']/*" />
		public static string Get(string sResName)
		{
			return Get(sResName, null);
		}

		/// <include file="Docs/Api.xdoc" path="Api/Txt/M[@Name='Get(String,CultureInfo)']/*" />
		public static string Get(string sResName, CultureInfo aLanguageInfo)
		{
			if (string.IsNullOrEmpty(sResName))
			{
				return null;
			}
			// Lookup order: application text, then platform text, then shared text.
			string sText = TryGet(sResName, aLanguageInfo);
			if (sText == null)
			{
				// If not found, use the resource name
				sText = sResName;
			}
			return sText;
		}

		/// <include file="Docs/Api.xdoc" path="Api/Txt/M[@Name='TryGet(String)']/*" />
		public static string TryGet(string sResName)
		{
			return TryGet(sResName, null);
		}

		/// <include file="Docs/Api.xdoc" path="Api/Txt/M[@Name='TryGet(String,CultureInfo)']/*" />
		public static string TryGet(string sResName, CultureInfo aLanguageInfo)
		{
			if (string.IsNullOrEmpty(sResName))
			{
				return null;
			}

			string sText = null;

			// A null culture makes ResourceManager use the current UI culture.
			sText = g_aAppTextResource?.GetString(sResName, aLanguageInfo);

			if (sText == null)
			{
				sText = g_aPlatformTextResource?.GetString(sResName, aLanguageInfo);
			}

			if (sText == null)
			{
				// If not found in APPRESOURCENAME, look in RESOURCENAME
				sText = g_aSharedTextResource.GetString(sResName, aLanguageInfo);
			}

			// Support that "ß" was replaced by "ss" in Switzerland
			if (sText != null)
			{
				// The de-CH check must use the same culture the resource lookup used, so null is
				// mapped to the current UI culture.
				if (aLanguageInfo == null)
				{
					aLanguageInfo = CultureInfo.CurrentUICulture;
				}
				// Only exactly "de-CH" is matched; other Swiss cultures such as "fr-CH" keep their
				// text unchanged.
				if (aLanguageInfo.Name == "de-CH")
				{
					sText = sText.Replace("ß", "ss");
					// Capital sharp s becomes "SS", e.g. "STRAẞE" becomes "STRASSE".
					sText = sText.Replace("ẞ", "SS");
				}
			}

			return sText;
		}

		// Format text as String.Format
		/// <include file="Docs/Api.xdoc" path="Api/Txt/M[@Name='Format(String,Object[])']/*" />
		public static string Format(string sResName, params object[] vaParams)
		{
			// A missing resource makes the key act as the format string; a null or empty key makes
			// string.Format throw ArgumentNullException.
			return string.Format(Get(sResName), vaParams);
		}

		// Trim whitespace
		/// <include file="Docs/Api.xdoc" path="Api/Txt/M[@Name='Trim(String)']/*" />
		public static string Trim(string s)
		{
			if (s != null)
			{
				s = s.Trim();
			}
			return s;
		}

		// Trim whitespace
		/// <include file="Docs/Api.xdoc" path="Api/Txt/M[@Name='Trim(String,Int32)']/*" />
		public static string Trim(string s, int nMaxLen)
		{
			if (s != null)
			{
				s = s.Trim();
				// nMaxLen is applied after the first trim and the result is trimmed again, so the
				// length can end up shorter, e.g. "ab  cd" with 3 becomes "ab". A negative nMaxLen
				// makes Substring throw.
				if (nMaxLen < s.Length)
				{
					s = s.Substring(0, nMaxLen).Trim();
				}
			}
			return s;
		}

		// Trim whitespace (returns null)
		/// <include file="Docs/Api.xdoc" path="Api/Txt/M[@Name='NullTrim(String)']/*" />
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

		// Trim whitespace (returns null)
		/// <include file="Docs/Api.xdoc" path="Api/Txt/M[@Name='NullTrim(String,Int32)']/*" />
		public static string NullTrim(string s, int nMaxLen)
		{
			if (s != null)
			{
				s = s.Trim();
				if (nMaxLen < s.Length)
				{
					s = s.Substring(0, nMaxLen).Trim();
				}
				// Checked after truncating, because nMaxLen 0 also leaves an empty string, which
				// must turn into null.
				if (s.Length == 0)
				{
					s = null;
				}
			}
			return s;
		}

		// Remove all whitespace
		/// <include file="Docs/Api.xdoc" path="Api/Txt/M[@Name='Squeeze(String)']/*" />
		public static string Squeeze(string s)
		{
			if (s == null)
			{
				return null;
			}

			// Preallocated to the input length, the most the result can hold.
			StringBuilder aBuilder = new StringBuilder(s.Length);

			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];

				if (!char.IsWhiteSpace(c))
				{
					aBuilder.Append(c);
				}
			}

			return aBuilder.ToString();
		}

		/// <include file="Docs/Api.xdoc" path="Api/Txt/M[@Name='RemoveExtension(String,String)']/*" />
		public static string RemoveExtension(string s, string sExtension)
		{
			// The comparison is culture-sensitive; a null sExtension throws.
			if (s != null && s.EndsWith(sExtension))
			{
				s = s.Substring(0, s.Length - sExtension.Length);
			}
			return s;
		}

		/// <include file="Docs/Api.xdoc" path="Api/Txt/M[@Name='GetExceptionText(Exception,String)']/*" />
		public static string GetExceptionText(Exception x, string sSeparator = null)
		{
			string sDisplayText = null;

			void __AppendText(string s)
			{
				if (!string.IsNullOrEmpty(sDisplayText))
				{
					// The separator goes only between pieces, never before the first one; an empty
					// message does not count as a first piece.
					sDisplayText += sSeparator ?? Environment.NewLine;
				}
				sDisplayText += s;
			}
			
			void __AppendException(Exception xx)
			{
				// Flatten unwraps nested aggregates, so each leaf exception is appended once and
				// the aggregate's own message is skipped.
				if (xx is AggregateException aAggregateException)
				{
					// Recurse into inner exceptions
					foreach (Exception xInner in aAggregateException.Flatten().InnerExceptions)
					{
						__AppendException(xInner);
					}
				}
				else
				{
					// Append exception message and recurse into its inner exception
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

			// Returns null when x is null.
			return sDisplayText;
		}

		//--- Private --------------------------------------------------------------

		private const string APPRESOURCENAME = "AppText";				// Resource basename for application-specific texts
		private const string RESOURCENAME = "Text";                     // Resource basename for shared texts
		private const string RESOURCEEXTENSION = ".resources";          // Filename suffix for .Net resource files
		/// <summary>
		/// Because this is null, g_aPlatformTextResource is never assigned here and the platform
		/// lookup step yields null.
		/// </summary>
		private const string PLATFORM = null;                           // Resource name for platform-specific text

		private static ResourceManager g_aSharedTextResource;			// ResourceManager for reading shared text
		private static ResourceManager g_aAppTextResource;				// ResourceManager for reading application-specific text
		private static ResourceManager g_aPlatformTextResource;			// ResourceManager for reading platform-specific text
	}
}
