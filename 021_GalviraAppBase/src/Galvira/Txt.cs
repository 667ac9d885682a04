/*
 * Looks up display text by resource name and offers small string helpers. The static constructor
 * finds the AppText resources in the entry assembly and the shared Text resources in this
 * library's assembly. TryGet searches the app, platform and shared managers in that order, and Get
 * returns the name itself when none of them has it. The remaining methods trim, strip whitespace,
 * remove an extension or flatten exception messages.
 */
using System;
using System.Reflection;
using System.Resources;
using System.Globalization;
using System.Text;

using Galvira.SubFileSystem;


namespace Galvira
	{
	internal static class Txt
		{
		static Txt()
			{
			Assembly aAppAssembly = Assembly.GetEntryAssembly(), aGalviraAssembly;

			//	Locate app resource
			if (aAppAssembly != null)
				{
				foreach (String res in aAppAssembly.GetManifestResourceNames())
					{
					// The first name ending in .AppText.resources is taken, with the extension
					// stripped to form the manager's base name.
					if (res.EndsWith(".AppText" + RESOURCEEXTENSION))
						{
						g_aAppTextResource = new ResourceManager(RemoveExtension(res, RESOURCEEXTENSION), aAppAssembly);
						break;
						}
					}
				}

			//	Locate shared resource
			aGalviraAssembly = typeof(Txt).GetTypeInfo().Assembly;
			foreach (String res in aGalviraAssembly.GetManifestResourceNames())
				{
				// This loop has no break, so when several names match, the last one is kept.
				if (res.EndsWith("." + RESOURCENAME + RESOURCEEXTENSION))
					{
					g_aSharedTextResource = new ResourceManager(RemoveExtension(res, RESOURCEEXTENSION), aGalviraAssembly);
					}
				}
			}


		private static ResourceManager g_aSharedTextResource;
		private static ResourceManager g_aAppTextResource;
		private static ResourceManager g_aPlatformTextResource;

		private const string PLATFORM = null;
		private const string APPRESOURCENAME = "AppText";
		private const string RESOURCENAME = "Text";
		private const string RESOURCEEXTENSION = ".resources";

		//	----------------------------------------------------------------------
		public static string Get(String sResName)
			{
			return Get(sResName, null);
			}

		public static string Get(String sResName, CultureInfo aLanguageInfo)
			{
			String sDisplayText;

			if (String.IsNullOrEmpty(sResName))
				return null;

			sDisplayText = TryGet(sResName, aLanguageInfo);
			// A missing text returns the key itself, e.g. Get("AppThemeChoice_ThemeLight") yields
			// that string when no resource defines it.
			if (sDisplayText == null)
				return sResName;

			return sDisplayText;
			}

		//	----------------------------------------------------------------------
		public static string TryGet(String sResName)
			{
			return TryGet(sResName, null);
			}

		public static string TryGet(String sResName, CultureInfo aLanguageInfo)
			{
			if (String.IsNullOrEmpty(sResName))
				return null;

			string sDisplayText = null;

			// The ?. operator skips a manager that was never set, so lookup falls through to the
			// next source.
			sDisplayText = g_aAppTextResource?.GetString(sResName, aLanguageInfo);
			if (sDisplayText == null)
				sDisplayText = g_aPlatformTextResource?.GetString(sResName, aLanguageInfo);
			if (sDisplayText == null)
				sDisplayText = g_aSharedTextResource.GetString(sResName, aLanguageInfo);

			//	Hack to ensure that a German alphabet character is
			//	not used when displaying text to German speakers in Switzerland.
			if (sDisplayText != null)
				{
				// ResourceManager also treats a null culture as the current UI culture, so this
				// check matches the culture the lookups used.
				if (aLanguageInfo == null)
					aLanguageInfo = CultureInfo.CurrentUICulture;
				if (aLanguageInfo.Name == "de-CH")
					{
					sDisplayText = sDisplayText.Replace("ß", "ss");
					sDisplayText = sDisplayText.Replace("ẞ", "SS");
					}
				}

			return sDisplayText;
			}

		//	----------------------------------------------------------------------
		public static String Format(String sResName, params Object[] vaParams)
			{
			return String.Format(Get(sResName), vaParams);
			}

		//	----------------------------------------------------------------------
		public static String Trim(String s)
			{
			return s?.Trim();
			}

		public static String Trim(String s, int nMaxLen)
			{
			if (s != null)
				{
				s = s.Trim();
				// Trims, cuts to nMaxLen and trims again, so "  abc def  " with 4 gives "abc " and
				// then "abc".
				if (nMaxLen < s.Length)
					s = s.Substring(0, nMaxLen).Trim();
				}
			return s;
			}

		//	----------------------------------------------------------------------
		public static String NullTrim(String s)
			{
			if (s != null)
				{
				s = s.Trim();
				// Whitespace-only input becomes null instead of an empty string.
				if (s.Length == 0)
					s = null;
				}
			return s;
			}

		public static String NullTrim(String s, int nMaxLen)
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

		//	----------------------------------------------------------------------
		public static String Squeeze(String s)
			{
			StringBuilder aSqueezer;

			if (s == null)
				return null;

			aSqueezer = new StringBuilder(s.Length);
			for (int nChar = 0; nChar < s.Length; nChar++)
				{
				char ch = s[nChar];
				// Removes every whitespace character, inner ones included, so "a b\tc" becomes
				// "abc".
				if (!char.IsWhiteSpace(ch))
					aSqueezer.Append(ch);
				}

			return aSqueezer.ToString();
			}

		//	----------------------------------------------------------------------
		public static String RemoveExtension(String s, String sExtension)
			{
			// Only a matching suffix is removed; other strings and null pass through unchanged.
			if (s != null && s.EndsWith(sExtension))
				{
				s = s.Substring(0, s.Length - sExtension.Length);
				}
			return s;
			}

		//	----------------------------------------------------------------------
		public static String GetExceptionText(Exception x, String sSeparator = null)
			{
			String sDisplayText = null;
			
			void __AppendText(String s)
				{
				// Messages are joined with sSeparator, or with a newline when it is null.
				if (!String.IsNullOrEmpty(sDisplayText))
					sDisplayText += sSeparator != null ? sSeparator : Environment.NewLine;

				sDisplayText += s;
				}

			void __AppendException(Exception xx)
				{
				// For an aggregate, only its flattened inner exceptions are listed, not its own
				// message; other exceptions add their message and then follow the inner chain.
				AggregateException aggx = xx as AggregateException;
				if (aggx != null)
					{
					foreach (var x in aggx.Flatten().InnerExceptions)
						__AppendException(x);
					}
				else
					{
					__AppendText(xx.Message);
					if (xx.InnerException != null)
						__AppendException(xx.InnerException);
					}
				}

			// A null exception returns null.
			if (x != null)
				__AppendException(x);

			return sDisplayText;
			}
		}
	}
