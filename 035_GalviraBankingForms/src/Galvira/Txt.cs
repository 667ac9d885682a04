/*
 * Resolves localized strings through up to three ResourceManagers, which the static constructor
 * finds by resource-name suffix: the entry assembly's AppText, and this assembly's
 * platform-specific ("Mac") and shared Text resources. TryGet searches app, then platform, then
 * shared, and returns null on a miss, while Get falls back to the key itself so missing entries
 * stay visible. The rest are small string helpers and a routine that flattens exception messages
 * into one string.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;

using Galvira.Forms;

namespace Galvira
	{
	static class Txt
		{
		static ResourceManager g_aSharedTextResource;
		static ResourceManager g_aAppTextResource;
		static ResourceManager g_aPlatformTextResource;

		const string APPRESOURCENAME = "AppText";
		const string RESOURCENAME = "Text";
		const string RESOURCEEXTENSION = ".resources";

		const string PLATFORM = "Mac";

		/// <summary>
		/// GetEntryAssembly can return null, in which case no app resource is used. For the entry
		/// assembly the first AppText match wins; for this assembly the last match of each kind
		/// wins. The platform test must come first, because a name like "X.Mac.Text.resources" also
		/// ends with ".Text.resources".
		/// </summary>
		static Txt()
			{
			var aAppAssembly = System.Reflection.Assembly.GetEntryAssembly();
			if (aAppAssembly != null)
				{
				foreach (var sResName in aAppAssembly.GetManifestResourceNames())
					{
					if (sResName.EndsWith("." + APPRESOURCENAME + RESOURCEEXTENSION))
						{
						var sBaseName = RemoveExtension(sResName, RESOURCEEXTENSION);

						g_aAppTextResource = new ResourceManager(sBaseName, aAppAssembly);
						break;
						}
					}
				}

			var aGalviraAssembly = typeof(Txt).GetTypeInfo().Assembly;
			foreach (var sResName in aGalviraAssembly.GetManifestResourceNames())
				{
				if (sResName.EndsWith("." + PLATFORM + "." + RESOURCENAME + RESOURCEEXTENSION))
					{
					var sBaseName = RemoveExtension(sResName, RESOURCEEXTENSION);

					g_aPlatformTextResource = new ResourceManager(sBaseName, aGalviraAssembly);
					}

				else if (sResName.EndsWith("." + RESOURCENAME + RESOURCEEXTENSION))
					{
					var sBaseName = RemoveExtension(sResName, RESOURCEEXTENSION);

					g_aSharedTextResource = new ResourceManager(sBaseName, aGalviraAssembly);
					}
				}
			}

		public static string Get(string sResName)
			{
			return Get(sResName, null);
			}

		/// <summary>
		/// Returns null for a null or empty key, otherwise the translation or, when none exists,
		/// the key unchanged.
		/// </summary>
		public static string Get(string sResName, CultureInfo aLanguageInfo)
			{
			if (string.IsNullOrEmpty(sResName))
				return null;

			var sResult = TryGet(sResName, aLanguageInfo);

			if (sResult == null)
				return sResName;

			return sResult;
			}

		public static string TryGet(string sResName)
			{
			return TryGet(sResName, null);
			}

		/// <summary>
		/// A null culture lets each ResourceManager use the current UI culture. For de-CH the
		/// result has every "ß" replaced by "ss".
		/// </summary>
		public static string TryGet(string sResName, CultureInfo aLanguageInfo)
			{
			if (string.IsNullOrEmpty(sResName))
				return null;

			string sResult = null;

			// Look for the string in the app assembly...
			sResult = g_aAppTextResource?.GetString(sResName, aLanguageInfo);

			// Look for the string in the platform-specific assembly...
			if (sResult == null)
				sResult = g_aPlatformTextResource?.GetString(sResName, aLanguageInfo);

			// Look for the string in the shared assembly...
			if (sResult == null)
				sResult = g_aSharedTextResource.GetString(sResName, aLanguageInfo);

			// Process German spelling if applicable
			if (sResult != null)
				{
				if (aLanguageInfo == null)
					aLanguageInfo = CultureInfo.CurrentUICulture;

				if (aLanguageInfo.Name == "de-CH")
					sResult = sResult.Replace("ß", "ss");
				}

			return sResult;
			}

		/// <summary>
		/// A missing key becomes the format string itself through Get's fallback.
		/// </summary>
		public static string Format(string sResName, params object[] vaParams)
			{
			return string.Format(Get(sResName), vaParams);
			}

		public static string Trim(string s)
			{
			if (s != null)
				s = s.Trim();

			return s;
			}

		/// <summary>
		/// Like Trim, but a string that is empty after trimming becomes null.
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
		/// Removes every whitespace character, including interior ones; " a b\tc " becomes "abc".
		/// </summary>
		public static string Squeeze(string s)
			{
			if (s == null)
				return null;

			var aResult = new StringBuilder(s.Length);

			for (int i = 0; i < s.Length; i++)
				{
				char c = s[i];

				if (!char.IsWhiteSpace(c))
					aResult.Append(c);
				}

			return aResult.ToString();
			}

		/// <summary>
		/// Strips the extension only if it is present; "A.Text.resources" with ".resources" gives
		/// "A.Text".
		/// </summary>
		public static string RemoveExtension(string s, string sExtension)
			{
			if (s != null && s.EndsWith(sExtension))
				s = s.Substring(0, s.Length - sExtension.Length);

			return s;
			}

		/// <summary>
		/// Joins messages with sSeparator, or a newline when it is null. Aggregate exceptions
		/// contribute only their flattened inner exceptions, not their own message, and each other
		/// exception adds its message and then recurses into its inner chain.
		/// </summary>
		public static string GetExceptionText(Exception x, string sSeparator = null)
			{
			string sDisplayText = null;

			#region AppendText(string s)

			void __AppendText(string s)
				{
				if (!string.IsNullOrEmpty(sDisplayText))
					sDisplayText += sSeparator ?? Environment.NewLine;

				sDisplayText += s;
				}

			#endregion
			#region AppendException(Exception xx)

			void __AppendException(Exception xx)
				{
				var aAggregateException = xx as AggregateException;

				if (aAggregateException != null)
					{
					foreach (var x2 in aAggregateException.Flatten().InnerExceptions)
						__AppendException(x2);
					}

				else
					{
					__AppendText(xx.Message);

					if (xx.InnerException != null)
						__AppendException(xx.InnerException);
					}
				}

			#endregion

			__AppendException(x);

			return sDisplayText;
			
			}

		} // Txt
	} // Galvira
