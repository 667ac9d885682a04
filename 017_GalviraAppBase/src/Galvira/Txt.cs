/*
 * Looks up localized UI strings from embedded .resources files and offers small string helpers.
 * The static constructor finds an application resource set in the entry assembly and a shared set
 * in this library. TryGet searches the application set first, then a platform set if present, then
 * the shared set; Get falls back to the key itself. The remaining methods are independent helpers
 * for trimming, removing whitespace and building exception text.
 */
using System;
using System.Text;
using System.Resources;
using System.Globalization;
using System.Reflection;

namespace Galvira
{
	/////////////////////////////////////////////////////////////////////////
	// Text String Utility Class

	internal static class Txt
	{
		// Class Constructor

		static Txt()
		{
			// GetEntryAssembly may return null; then no application texts are used.
			Assembly  aEntryAssembly = Assembly.GetEntryAssembly();

			if (aEntryAssembly != null)
			{
				foreach (string sName in aEntryAssembly.GetManifestResourceNames())
				{
					// The first resource ending in .AppText.resources is used. Its extension is
					// removed because ResourceManager expects the base name.
					if (sName.EndsWith("." + APPRESOURCENAME + RESOURCEEXTENSION))
					{
						g_aAppTextResource = new ResourceManager(RemoveExtension(sName, RESOURCEEXTENSION), aEntryAssembly);
						break;
					}
				}
			}

			{
				Assembly  aAssembly = typeof(Galvira.Txt).GetTypeInfo().Assembly;

				foreach (string sName in aAssembly.GetManifestResourceNames())
				{
					// There is no break here, so if several names match, the last one wins.
					if (sName.EndsWith("." + RESOURCENAME + RESOURCEEXTENSION))
					{
						g_aSharedTextResource = new ResourceManager(RemoveExtension(sName, RESOURCEEXTENSION), aAssembly);
					}
				}
			}
		}


		/////////////////////////////////////////////////////////////////////////
		// Text Accessor

		public static string  Get(string sResName)
		{
			return Get(sResName, null);
		}


		public static string  Get(string sResName, CultureInfo aLanguageInfo)
		{
			string	sText;

			if (String.IsNullOrEmpty(sResName))
			{
				return null;
			}
			else
			{
				sText = TryGet(sResName, aLanguageInfo);

				// A missing translation returns the key itself, so the UI shows the key rather
				// than nothing.
				if (sText == null)
				{
					return sResName;
				}
				else
				{
					return sText;
				}
			}
		}


		public static string  TryGet(string sResName)
		{
			return TryGet(sResName, null);
		}


		public static string  TryGet(string sResName, CultureInfo aLanguageInfo)
		{
			string	sText = null;

			if (String.IsNullOrEmpty(sResName))
			{
				return null;
			}
			else
			{
				if (g_aAppTextResource != null)
				{
					// A null culture makes ResourceManager use the current UI culture.
					sText = g_aAppTextResource.GetString(sResName, aLanguageInfo);
				}

				if (sText == null)
				{
					if (g_aPlatformTextResource != null)
					{
						sText = g_aPlatformTextResource.GetString(sResName, aLanguageInfo);
					}
				}

				if (sText == null)
				{
					sText = g_aSharedTextResource.GetString(sResName, aLanguageInfo);
				}

				if (sText != null)
				{
					if (aLanguageInfo == null)
					{
						aLanguageInfo = CultureInfo.CurrentUICulture;
					}

					// Swiss German does not use ß, so for de-CH both the lower-case and capital
					// sharp s are spelled out; e.g. Straße becomes Strasse.
					if (aLanguageInfo.Name == "de-CH")
					{
						sText = sText.Replace("ß", "ss");
						sText = sText.Replace("ẞ", "SS");
					}
				}

				return sText;
			}
		}


		public static string  Format(string sResName, params object[] vaParams)
		{
			// If the key is missing, the key itself is used as the format string.
			return string.Format(Get(sResName), vaParams);
		}


		/////////////////////////////////////////////////////////////////////////
		// Text Manipulation Utilities

		public static string  Trim(string s)
		{
			if (s != null)
			{
				s = s.Trim();
			}
			return s;
		}

		/// <summary>
		/// Trims, cuts to nMaxLen characters, then trims again so the cut leaves no trailing space:
		/// "  hello world " with 6 becomes "hello". A negative nMaxLen makes Substring throw.
		/// </summary>
		public static string  Trim(string s, int nMaxLen)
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
		/// Turns blank or whitespace-only strings into null.
		/// </summary>
		public static string  NullTrim(string s)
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

		public static string  NullTrim(string s, int nMaxLen)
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
		/// Removes every whitespace character, inside the string as well as at its ends.
		/// </summary>
		public static string Squeeze(string s)
		{
			if (s == null)
			{
				return null;
			}
			else
			{
				StringBuilder	sb = new StringBuilder(s.Length);

				for (int i = 0; i < s.Length; i += 1)
				{
					char	c = s[i];

					if (!Char.IsWhiteSpace(c))
					{
						sb.Append(c);
					}
				}
				return sb.ToString();
			}
		}


		public static string  RemoveExtension(string s, string sExtension)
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
		/// Joins the messages of an exception and all its inner exceptions, with
		/// AggregateExceptions flattened into their parts, using sSeparator or a newline. E.g. "A"
		/// wrapping "B" gives "A", newline, "B". Null input returns null.
		/// </summary>
		public static  string  GetExceptionText(Exception x, string sSeparator = null)
		{
			string  sDisplayText = null;

			void __AppendText(string s)
			{
				// No separator goes before the first text.
				if (!String.IsNullOrEmpty(sDisplayText))
				{
					sDisplayText += (sSeparator ?? Environment.NewLine);
				}
				sDisplayText += s;
			}

			void __AppendException(Exception xx)
			{
				AggregateException	xa = xx as AggregateException;

				if (xa != null)
				{
					foreach (Exception xxx in xa.Flatten().InnerExceptions)
					{
						__AppendException(xxx);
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


		/////////////////////////////////////////////////////////////////////////
		// Class Constants

		private const    string APPRESOURCENAME    = "AppText";
		private const    string RESOURCENAME       = "Text";
		private const    string RESOURCEEXTENSION  = ".resources";
		private const    string PLATFORM           = null;


		/////////////////////////////////////////////////////////////////////////
		// Class Data

		private static	ResourceManager	g_aSharedTextResource;
		private static	ResourceManager	g_aAppTextResource;
		private	static	ResourceManager	g_aPlatformTextResource;
	}
}
