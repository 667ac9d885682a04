namespace Galvira
{
using System;
using System.Linq;
using System.Text;
using System.Resources;
using System.Reflection;
using System.Globalization;

/// <summary>
/// Convenient access to resources.
/// </summary>
internal static class Txt
{
	const string	APPRESOURCENAME	= "AppText";	// base name of the project-specific resource file
	const string	RESOURCENAME	= "Text";		// base name of the project-independent resource files
	const string	RESOURCEEXTENSION = ".resources";

	const string	PLATFORM		= "Mac";

	static ResourceManager g_aSharedTextResource;	// for this assembly (e.g. *.Text.resources)
	static ResourceManager g_aAppTextResource;		// for the entry assembly (e.g. AppText.resources)
	static ResourceManager g_aPlatformTextResource;	// for this assembly (e.g. *.Mac.Text.resources)

	/// <summary>
	/// Resolves the three resource managers once per process. App text is looked up first, then
	/// platform text, then shared text.
	/// </summary>
	static Txt()
	{
		var aEntryAssembly = Assembly.GetEntryAssembly();
		if (aEntryAssembly != null)
		{
			foreach (string sResourceName in aEntryAssembly.GetManifestResourceNames())
			{
				// Only the first matching resource in the entry assembly is used. Any later one
				// with the same suffix is ignored.
				if (sResourceName.EndsWith("." + APPRESOURCENAME + RESOURCEEXTENSION))
				{
					g_aAppTextResource = new ResourceManager(RemoveExtension(sResourceName, RESOURCEEXTENSION), aEntryAssembly);
					break;
				}
			}
		}

		Assembly aAssembly = typeof(Txt).GetTypeInfo().Assembly;

		foreach (string sResourceName in aAssembly.GetManifestResourceNames())
		{
			// The platform suffix must be tested before the plain one, because
			// "X.Mac.Text.resources" also ends with ".Text.resources" and would otherwise be taken
			// as shared text.
			if (sResourceName.EndsWith("." + PLATFORM + "." + RESOURCENAME + RESOURCEEXTENSION))
			{
				g_aPlatformTextResource = new ResourceManager(RemoveExtension(sResourceName, RESOURCEEXTENSION), aAssembly);
			}
			else if (sResourceName.EndsWith("." + RESOURCENAME + RESOURCEEXTENSION))
			{
				g_aSharedTextResource = new ResourceManager(RemoveExtension(sResourceName, RESOURCEEXTENSION), aAssembly);
			}
		}
	}

	/// <summary>
	/// Get text from resources.
	/// </summary>
	public static string Get(string sResName)
	{
		return Get(sResName, null);
	}

	/// <summary>
	/// Get text from resources for specific language.
	/// </summary>
	public static string Get(string sResName, CultureInfo aLanguageInfo)
	{
		if (string.IsNullOrEmpty(sResName))
		{
			return null;
		}

		string sResult = TryGet(sResName, aLanguageInfo);
		// A missing key returns the key itself, so an untranslated entry shows its resource name
		// instead of null.
		if (sResult == null)
		{
			return sResName;
		}
		return sResult;
	}

	/// <summary>
	/// Try to get text from resource, and return null if not available.
	/// </summary>
	public static string TryGet(string sResName)
	{
		return TryGet(sResName, null);
	}

	public static string TryGet(string sResName, CultureInfo aLanguageInfo)
	{
		if (string.IsNullOrEmpty(sResName))
		{
			return null;
		}

		string sResult = null;

		sResult = g_aAppTextResource?.GetString(sResName, aLanguageInfo);
		if (sResult == null)
		{
			sResult = g_aPlatformTextResource?.GetString(sResName, aLanguageInfo);
		}
		if (sResult == null)
		{
			// The shared manager is dereferenced without a null check, so this assembly must embed
			// a "*.Text.resources" file or the lookup throws.
			sResult = g_aSharedTextResource.GetString(sResName, aLanguageInfo);
		}

		if (sResult != null)
		{
			if (aLanguageInfo == null)
			{
				aLanguageInfo = CultureInfo.CurrentUICulture;
			}

			// The Swiss German rewrite applies to whichever manager supplied the text, so no
			// separate de-CH resource set is needed.
			if (aLanguageInfo.Name == "de-CH")
			{
				// convert from de to de-CH
				sResult = sResult.Replace("ß", "ss");
			}
		}

		return sResult;
	}

	/// <summary>
	/// Format language text.
	/// </summary>
	public static string Format(string sResName, params object[] vaParams)
	{
		// If the key is missing, the key itself becomes the format string, so any braces in it are
		// parsed as placeholders.
		return string.Format(Get(sResName), vaParams);
	}

	/// <summary>
	/// Eliminate leading and trailing whitespace. If the argument is null, it returns null.
	/// </summary>
	public static string Trim(string s)
	{
		return s?.Trim();
	}

	/// <summary>
	/// Trim the String. Returns null if the String is empty.
	/// </summary>
	public static string NullTrim(string s)
	{
		if (s != null) { s = s.Trim(); if (s.Length == 0) { s = null; } }
		return s;
	}

	/// <summary>
	/// Remove all whitespace from the String. Returns null if the String is null.
	/// </summary>
	public static string Squeeze(string s)
	{
		if (s == null)
		{
			return null;
		}

		StringBuilder asb = new StringBuilder(s.Length);

		for (int i = 0; i < s.Length; i++)
		{
			char ch = s[i];
			if (!char.IsWhiteSpace(ch))
			{
				asb.Append(ch);
			}
		}

		return asb.ToString();
	}

	/// <summary>
	/// Trim the extension if it exists.
	/// </summary>
	public static string RemoveExtension(string s, string sExtension)
	{
		if (s != null && s.EndsWith(sExtension))
		{
			s = s.Substring(0, s.Length - sExtension.Length);
		}
		return s;
	}

	/// <summary>
	/// Extract message from exception, including inner exceptions and
	/// the flattened inner exceptions of aggregate exceptions.
	/// </summary>
	public static string GetExceptionText(Exception x, string sSeparator = null)
	{
        string sDisplayText = null;

		// Each message is appended in turn, so inner and flattened aggregate exceptions come out
		// outer first, one per separator.
		__AppendException(x);

		return sDisplayText;

        void __AppendText(string s)
        {
			// The separator is only inserted between entries, so an empty first message adds none.
			if (!string.IsNullOrEmpty(sDisplayText))
			{
				sDisplayText += (sSeparator ?? Environment.NewLine);
			}
			sDisplayText += s;
		}

		void __AppendException(Exception xx)
		{
			if (xx is AggregateException ag)
			{
				foreach (Exception x2 in ag.Flatten().InnerExceptions)
				{
					__AppendException(x2);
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
	}
}

} // namespace
