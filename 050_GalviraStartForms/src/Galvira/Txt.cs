using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Security.Cryptography;
using System.Text;

/*
 * Documentation -> See the Class Summary
 */


namespace Galvira
{
/**
Utilities for string manipulation and lookup.

## Also See

- {@link Galvira.Txt.Get(String)}
- {@link Galvira.Txt.TryGet(String)}

@class Galvira.Txt
@classtitle Utilities for string manipulation and lookup (Txt)
@extends Galvira.Object
*/
	static class Txt
{
	#region Properties
	#endregion

	#region Constants

    private const string APPRESOURCENAME = "AppText";   // Resource name of the app's text resource file "AppText.resx"
    private const string RESOURCENAME = "Text";			// Resource name of the shared text resource file "Text.resx"
	private const string RESOURCEEXTENSION = ".resources";

    private const string PLATFORM = "Win32"; //!!! cannot use App.Singleton.Platform.ToString(), since app may not be initialized at this time

    #endregion Constants

    #region Members

	static ResourceManager g_aSharedTextResource;
    static ResourceManager g_aAppTextResource;
    static ResourceManager g_aPlatformTextResource;

    #endregion


    #region Constructors

    /// <summary>
    /// Runs once, before the first use of Txt, and fills up to three resource managers: the app's
    /// AppText from the entry assembly, and the platform and shared Text resources from this
    /// library.
    /// </summary>
    static Txt()
    {
		// GetEntryAssembly returns null when there is no managed entry point, for example under
		// some hosts or test runners; the app texts are then simply left out.
		Assembly aAppAssembly = Assembly.GetEntryAssembly();
		if (aAppAssembly != null)
		{
			foreach (string sResourceName in aAppAssembly.GetManifestResourceNames())
			{
				// Manifest names are namespace-qualified, such as "X.AppText.resources", so the
				// match is on the suffix; the first match wins.
				if (sResourceName.EndsWith("." + APPRESOURCENAME + RESOURCEEXTENSION))
				{
					// create resource manager from exectutable
                    g_aAppTextResource = new ResourceManager(RemoveExtension(sResourceName, RESOURCEEXTENSION), aAppAssembly);
                    break;
				}
			}
		}
		
		Assembly aLibAssembly = typeof(Txt).GetTypeInfo().Assembly;
		foreach (string sResourceName in aLibAssembly.GetManifestResourceNames())
        {
			// The platform check has to come before the shared one, because a name ending
			// ".Win32.Text.resources" also ends ".Text.resources" and would otherwise be taken as
			// the shared file.
			if (sResourceName.EndsWith("." + PLATFORM + "." + RESOURCENAME + RESOURCEEXTENSION))
			{
				// create resource manager from library
				g_aPlatformTextResource = new ResourceManager(RemoveExtension(sResourceName, RESOURCEEXTENSION), aLibAssembly);
			}
			else
			if (sResourceName.EndsWith("." + RESOURCENAME + RESOURCEEXTENSION))
			{
				// create resource manager from library
				g_aSharedTextResource = new ResourceManager(RemoveExtension(sResourceName, RESOURCEEXTENSION), aLibAssembly);
			}
        }
    }

    #endregion Constructors

	#region Methods -> Queries

    /**
	Gets the specified resource text string.
	@see Galvira.Txt.TryGet(String)
	@param Resource The resource key.
	@return The resource text string.
	*/
	public static string Get(string sResName)
    {
        return Get(sResName, null);
    }

    /**
	Gets the specified resource text string using the specified culture.
	@see Galvira.Txt.TryGet(String,CultureInfo)
	@param Resource The name of the resource.
	@param CultureInfo The language specified as a CultureInfo object, or null to indicate
	that the current culture should be retrieved from Thread::CurrentUICulture.
	@return The resource text string.
	*/
	public static string Get(string sResName, CultureInfo aLanguageInfo)
    {
        // Null or empty keys give null instead of echoing the key back.
        if (string.IsNullOrEmpty(sResName))
        {
            return null;
        }
		string sText = TryGet(sResName, aLanguageInfo);
        // A missing text falls back to the key itself, so the UI shows the key rather than
        // nothing.
        return (sText != null) ? sText : sResName;
    }

	/**
	Gets the specified resource text string.
	@see Galvira.Txt.Get(String)
	@param Resource The resource key.
	@return The resource text string or null if the text string doesn't exist in the
	resource file.
	*/
	public static string TryGet(string sResName)
    {
        return TryGet(sResName, null);
    }

	/**
	Gets the specified resource text string using the specified culture.
	@see Galvira.Txt.Get(String,CultureInfo)
	@param Resource The name of the resource.
	@param CultureInfo The language specified as a CultureInfo object, or null to indicate
	that the current culture should be retrieved from Thread::CurrentUICulture.
	@return The resource text string or null if the text string doesn't exist in the
	resource file.
	*/
	public static string TryGet(string sResName, CultureInfo aLanguageInfo)
    {
        if (string.IsNullOrEmpty(sResName))
        {
            return null;
        }

        // Lookup order is app texts, then platform texts, then shared texts; the first non-null
        // value wins, so the app can override library texts.
        string sText = null;
                
        sText = g_aAppTextResource?.GetString(sResName, aLanguageInfo);
		{
			if (sText == null)
			{
				sText = g_aPlatformTextResource?.GetString(sResName, aLanguageInfo);
			}
            if (sText == null)
            {
                // There is no null guard here; if the library holds no shared Text resource this
                // line throws.
                sText = g_aSharedTextResource.GetString(sResName, aLanguageInfo);
            }

			if (sText != null)
			{
				// handle language specific characters
				if (aLanguageInfo == null)
				{
					// A null culture means the current UI culture, which is also what
					// ResourceManager.GetString uses for null.
					aLanguageInfo = CultureInfo.CurrentUICulture;
				}
				// Only the exact name "de-CH" gets the replacement; neutral "de" and other regions
				// keep ß.
				if (aLanguageInfo.Name == "de-CH")
				{
					// no ß in Switzerland:
					// - lowcase ß -> ss
					sText = sText.Replace("ß", "ss");
					// - uppercase ẞ -> SS
					sText = sText.Replace("ẞ", "SS");
				}
			}
        }

        return sText;
	}

	#endregion Methods -> Queries

	#region Methods -> Operations

    /**
     * Gets the specified resource text string using the specified parameters.
     * => Txt.Get(sResName)
     * => string.Format(sResourceText, vaParams)
     * string.Format("- {0,-15} {1}", Txt.Get("Root"), "this");
	 * @see Galvira.Txt.Get(String)
     * @param Resource The name of the resource.
     * @param Params An object array that contains zero or more objects to format.
     * @return The resource text string.
	*/
    public static string Format(string sResName, params object[] vaParams)
    {
        // The key falls back as in Get, so a missing resource formats the key text itself. A null
        // or empty key makes Get return null, and string.Format then throws ArgumentNullException.
        return string.Format(Get(sResName), vaParams);
	}

	/**
	Removes all leading and trailing white-space characters from the current string.
	(= s?.Trim())
	@see http://en.wikipedia.org/wiki/Whitespace_character
	@param returns The trimmed string or null, if the original string is null.
	*/
	public static string Trim(string s)
	{
		return s?.Trim();
	}

	/**
	Removes all leading and trailing white-space characters from the current string.
	@see http://en.wikipedia.org/wiki/Whitespace_character
	@param Max Maximum length of the string which should be cut.
	@param returns The trimmed string.
	*/
	public static string Trim(string s, int nMaxLen)
	{
		if (s != null)
		{
			s = s.Trim();
			// Cuts to nMaxLen, then trims again so that no trailing space is left at the cut; the
			// result can end up shorter than nMaxLen. A negative nMaxLen makes Substring throw.
			if (nMaxLen < s.Length)
			{
				s = s.Substring(0, nMaxLen).Trim();
			}
		}
		return s;
	}

	/**
	Removes all leading and trailing white-spaces from the current string or
	returns null if the string would be empty.
	@param returns The trimmed string without any linebreaks or null.
	*/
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
    
	/**
	Removes all leading and trailing white-spaces from the current string or
	returns null if the string would be empty.
	@param Max Maximum length of the string which should be cut.
	@param returns The trimmed string without any linebreaks or null.
	*/
	public static string NullTrim(string s, int nMaxLen)
	{
		if (s != null)
		{
			s = s.Trim();
			// Example: "  ab cd  " with max 3 gives "ab c" cut to "ab ", then trimmed to "ab". A
			// cut that leaves only blanks becomes null below.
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

	/**
	Removes all whitespace characters.
	@see http://en.wikipedia.org/wiki/Whitespace_character
	@param s The string which should be squeezed.
	@param returns The squeezed string.
	*/
	public static string Squeeze(string s)
	{
		if (s == null)
		{
			return null;
		}

		StringBuilder aResultString = new StringBuilder(s.Length);

		for (int ix = 0; ix < s.Length; ix++)
		{
			char c = s[ix];
			if (!char.IsWhiteSpace(c))
			{
				aResultString.Append(c);
			}
		}

		return aResultString.ToString();
	}
	
	/**
	Removes an extension from a string.
	@param The string of which the extension should be removed from.
	@param The extension which should be removed from the string.
    @returns The string without the extension.
	*/
	public static string RemoveExtension(string s, string sExtension)
	{
		// Only a suffix that matches exactly, case-sensitively, is removed; other strings come
		// back unchanged. A null extension throws from EndsWith.
		if (s != null && s.EndsWith(sExtension))
		{
			s = s.Substring(0, s.Length - sExtension.Length);
		}
		return s;
	}

    #endregion Methods -> Operations

    /// <summary>
    /// Joins the messages of an exception and all its inner exceptions, depth first, with
    /// sSeparator or a newline by default. Returns null for a null exception.
    /// </summary>
    public static string GetExceptionText(Exception x, string sSeparator = null) {
        string sDisplayText = null;

        void __AppendText(string s) {
            if (!string.IsNullOrEmpty(sDisplayText)) {
                // The separator is only added between non-empty parts, so there is no leading
                // separator.
                sDisplayText += sSeparator ?? Environment.NewLine;
            }
            sDisplayText += s;
        }

        void __AppendException(Exception xx) {
            if (xx is AggregateException) {
                // Flatten unwraps nested AggregateExceptions, so only their leaf exceptions
                // contribute messages; the aggregate's own message is skipped.
                foreach (Exception xInner in ((AggregateException)xx).Flatten().InnerExceptions) {
                    __AppendException(xInner);
                }
            }
            else {
                __AppendText(xx.Message);
                if (xx.InnerException != null) {
                    __AppendException(xx.InnerException);
                }
            }
        }

        if (x != null) {
            __AppendException(x);
        }

        return sDisplayText;
    }

} // Txt
} // namespace
