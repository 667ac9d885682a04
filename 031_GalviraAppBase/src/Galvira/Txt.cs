namespace Galvira
{
	using System;
	using System.Text;
	using System.Resources;
	using System.Reflection;


/// <summary>
/// 	Provides text resource services
/// </summary>
internal static class Txt
{
#region Resource manager

	// Application's text resource
	//
	private static ResourceManager g_aSharedTextResource;
	/// <summary>
	/// Resource managers are searched app first, then platform, then shared; the app and platform
	/// ones may stay null, but the shared one is used unguarded.
	/// </summary>
	private static ResourceManager g_aAppTextResource;
	private static ResourceManager g_aPlatformTextResource;

	// Text resource names
	//
	private const string APPRESOURCENAME = "AppText";
	private const string RESOURCENAME = "Text";
	private const string RESOURCEEXTENSION = ".resources";

	// Platform name
	//
	private const string PLATFORM = "Win32";

#endregion Resource manager

#region Methods

	/// <summary>
	/// 	Static constructor.
	/// </summary>
	static Txt()
	{
		// GetEntryAssembly can return null (for example when hosted from unmanaged code), in which
		// case no app resource is looked up.
		Assembly aAppAssembly = Assembly.GetEntryAssembly();

		// Find app resources
		//
		if (aAppAssembly != null)
		{
			String[] vResourceNames = aAppAssembly.GetManifestResourceNames();
			foreach(String sResourceName in vResourceNames) 
			{
				// Only the first manifest resource ending in ".AppText.resources" is used;
				// ResourceManager wants the base name without the ".resources" suffix.
				if (sResourceName.EndsWith(@"."+APPRESOURCENAME+RESOURCEEXTENSION))
				{
					g_aAppTextResource = new ResourceManager(RemoveExtension(sResourceName, RESOURCEEXTENSION), aAppAssembly);
					break;
				}
			}
		}

		// Load shared resources
		//
		Assembly aSharedAssembly = System.Reflection.IntrospectionExtensions.GetTypeInfo(typeof(Txt)).Assembly;
		String[] vSharedResourceNames = aSharedAssembly.GetManifestResourceNames();
		foreach(String sResourceName in vSharedResourceNames) 
		{
			// The platform test must come before the generic ".Text.resources" test, because a
			// name ending in ".Win32.Text.resources" also ends in ".Text.resources".
			if (sResourceName.EndsWith(@"."+PLATFORM+@"."+RESOURCENAME+RESOURCEEXTENSION))
			{
				g_aPlatformTextResource = new ResourceManager(RemoveExtension(sResourceName, RESOURCEEXTENSION), aSharedAssembly);
			}
			else 
			if (sResourceName.EndsWith(@"."+RESOURCENAME+RESOURCEEXTENSION))
			{
				// If several shared resources match, the last one listed wins.
				g_aSharedTextResource = new ResourceManager(RemoveExtension(sResourceName, RESOURCEEXTENSION), aSharedAssembly);
			}
		}
	}


	/// <summary>
	/// 	Returns the specified string resource, or the resource key if no resource exists.
	/// </summary>
	/// <param name="sResName">
	/// 	A <see cref="System.String"/>: resource key.
	/// </param>
	/// <returns>
	/// 	A <see cref="System.String"/>: resource string.
	/// </returns>
	/// <remarks>
	/// 	Returns <see langword="null" /> if <paramref name="sResName"/> is <see langword="null" />.
	/// </remarks>
	public static String Get(String sResName)
	{
		return Get(sResName, null);
	}

	/// <summary>
	/// 	Returns the specified string resource, or the resource key if no resource exists.
	/// </summary>
	/// <param name="sResName">
	/// 	A <see cref="System.String"/>: resource key.
	/// </param>
	/// <param name="aLanguageInfo">
	/// 	A <see cref="CultureInfo"/>: language info.
	/// </param>
	/// <returns>
	/// 	A <see cref="System.String"/>: resource string.
	/// </returns>
	/// <remarks>
	/// 	Returns <see langword="null" /> if <paramref name="sResName"/> is <see langword="null" />.
	/// </remarks>
	public static String Get(String sResName, System.Globalization.CultureInfo aLanguageInfo)
	{
		// Empty keys are treated like null and yield null, not the key.
		if (string.IsNullOrEmpty(sResName))
			return null;

		String s = TryGet(sResName, aLanguageInfo);

		if (s == null)
		{
			// Return the resource name if no value exists
			return sResName;
		}
		else
		{
			return s;
		}
	}


	/// <summary>
	/// 	Returns the specified string resource, if it exists, or null otherwise
	/// </summary>
	public static string TryGet(String sResName)
	{
		return TryGet(sResName, null);
	}


	/// <summary>
	/// 	Returns the specified string resource, if it exists, or null otherwise
	/// </summary>
	public static string TryGet(String sResName, System.Globalization.CultureInfo aLanguageInfo)
	{
		if (string.IsNullOrEmpty(sResName))
			return null;

		string s = null;

		// Check for app resource first
		//
		s = (g_aAppTextResource == null)? null: g_aAppTextResource.GetString(sResName, aLanguageInfo);
		if (s == null)
		{
			s = (g_aPlatformTextResource == null)? null: g_aPlatformTextResource.GetString(sResName, aLanguageInfo);
		}
		if (s == null)
		{
			// No null check here: this throws if the shared assembly holds no "Text" resource.
			s = g_aSharedTextResource.GetString(sResName, aLanguageInfo);
		}

		if (s != null)
		{
			// A null culture makes ResourceManager use CurrentUICulture, so the spelling check
			// uses the same culture.
			if (aLanguageInfo == null)
			{
				aLanguageInfo = System.Globalization.CultureInfo.CurrentUICulture;
			}
			// Exact name match only: a neutral "de" or another Swiss culture such as "fr-CH" is
			// left unchanged.
			if (aLanguageInfo.Name == "de-CH")
			{
				// Swiss-German uses "ss" instead of "ß"
				s = s.Replace("ß", "ss"); //lowercase
				s = s.Replace("ẞ", "SS"); //uppercase
			}
		}

		return s;
	}


	/// <summary>
	/// 	Returns the formated message from the localized message resource specified
	/// </summary>
	/// <param name="sResName">
	/// 	A <see cref="System.String"/>
	/// </param>
	/// <param name="vaParams">
	/// 	A <see cref="System.Object"/> parameters
	/// </param>
	public static String Format(String sResName, params Object[] vaParams)
	{
		// A missing key becomes the format string itself, so braces in the key would be read as
		// placeholders.
		return String.Format(Get(sResName), vaParams);
	}

#endregion Methods

#region Text filtering

	/// <summary>
	/// 	Removes leading and trailing whitespace.
	/// </summary>
	/// <returns>
	/// 	A string with leading and trailing whitespace removed.
	/// </returns>
	public static string Trim(string s)
	{
		if (s != null)
		{
			s = s.Trim();
		}
		return s;
	}


	/// <summary>
	/// 	Removes leading and trailing whitespace and truncates to the specified length.
	/// </summary>
	/// <returns>
	/// 	A string with leading and trailing whitespace removed and truncated to the length.
	/// </returns>
	public static string Trim(string s, int nMaxLen)
	{
		if (s != null)
		{
			s = s.Trim();
			// A negative nMaxLen makes Substring throw; zero yields an empty string.
			if (nMaxLen < s.Length)
			{
				// Trimmed again because the cut can leave trailing whitespace, so the result may
				// be shorter than nMaxLen.
				s = s.Substring(0, nMaxLen).Trim();
			}
		}
		return s;
	}


	/// <summary>
	/// 	Removes leading and trailing whitespace; empty string will be null.
	/// </summary>
	/// <returns>
	/// 	A string with leading and trailing whitespace removed, where empty string becomes null.
	/// </returns>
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


	/// <summary>
	/// 	Removes leading and trailing whitespace; empty string will be null.  Truncates to the specified length.
	/// </summary>
	/// <returns>
	/// 	A string with leading and trailing whitespace removed, where empty string becomes null.  Truncates to the length.
	/// </returns>
	public static string NullTrim(string s, int nMaxLen)
	{
		if (s != null)
		{
			s = s.Trim();
			// Truncation runs before the empty check, so a cut that leaves only whitespace also
			// returns null.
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
	/// 	Removes all whitespace.
	/// </summary>
	/// <returns>
	/// 	A string with all whitespace removed.
	/// </returns>
	public static string Squeeze(string s)
	{
		if (s == null)
		{
			return null;
		}

		StringBuilder sb = new StringBuilder(s.Length);
		for (int n = 0; n < s.Length; n++)
		{
			char ch = s[n];
			if (!char.IsWhiteSpace(ch))
			{
				sb.Append(ch);
			}
		}
		return sb.ToString();
	}

#endregion Text filtering

#region Misc.

	/// <summary>
	/// 	A utility method that removes a specified file name extension from the end of a string (usually for presentation)
	/// </summary>
	/// <returns>
	/// 	A copy of a string with the extension removed
	/// </returns>
	public static string RemoveExtension(string s, string sExtension)
	{
		// Ordinal-free EndsWith uses the current culture for comparison.
		if (s != null && s.EndsWith(sExtension))
		{
			s = s.Substring(0, s.Length - sExtension.Length);
		}
		return s;
	}


	/// <summary>
	/// 	Gets an exception message.
	/// </summary>
	public static string GetExceptionText(Exception x, string sSeparator = null)
	{
		string sDisplayText = null;

		void __AppendText(string s)
		{
			if (!string.IsNullOrEmpty(sDisplayText))
			{
				// The separator is inserted only between messages, never before the first one.
				sDisplayText += sSeparator ?? Environment.NewLine;
			}
			sDisplayText += s;
		}

		void __AppendException(Exception xx)
		{
			AggregateException xa = (xx as AggregateException);
			if (xa != null)
			{
				// Flatten unwraps nested aggregates, so each leaf message appears once; the
				// aggregate's own message is not added.
				foreach(Exception x1 in xa.Flatten().InnerExceptions)
				{
					__AppendException(x1);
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
		// Returns null for a null exception.
		return sDisplayText;
	}

#endregion Misc.
}
} //namespace Galvira
