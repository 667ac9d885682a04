/*
 * Adds platform-typed colors to AppTheme. Each lookup first resolves an AppThemeColor through
 * GetAppThemeColorByName, with its cache, substitute and default fallbacks. It then hands the
 * color's R, G, B and A bytes to the abstract GetColor that a subclass implements for TColor.
 * Converted colors are not cached, so every property read converts again. Singleton lazily loads
 * the app-wide theme through AppThemeFactoryImplBase, trying the saved setting, then the manifest
 * default, then an unloaded instance.
 */
namespace Galvira.AppBase
{
using Galvira;


public abstract class AppThemeImplBase<TColor> : AppTheme
{
	public static AppThemeImpl Singleton
	{
		get
		{
			if (g_aSingleton == null)
			{
				// Falls through in order. For example, a saved ThemeDark.xml that fails to load
				// leads to the manifest's default theme, which is ThemeLight.xml when the manifest
				// names none. If that also fails, the result is a new AppThemeImpl that has loaded
				// no asset.
				g_aSingleton = _TryLoadTheme(AppThemeSettings.ThemeAssetNameSetting) ?? _TryLoadTheme(AppThemeChoice.DefaultThemeAssetName) ?? new AppThemeImpl();
			}
			return g_aSingleton;
		}
		// Assigning replaces the shared theme; assigning null makes the next read load a theme
		// again.
		set { g_aSingleton = value; }
	}	
	private static AppThemeImpl g_aSingleton;


	public TColor GetColor(AppThemeColors nColor)
	{
		string sColorName = AppThemeColorNames.GetColorName(nColor);
		return GetColorByName(sColorName);
	}


	/// <summary>
	/// Parses the code string directly, so the result does not depend on the theme's own colors.
	/// </summary>
	public TColor GetColorByCode(string sColorCode)
	{
		AppThemeColor tColor = new AppThemeColor(sColorCode);
		return _ConvertColor(tColor);
	}


	public TColor GetColorByName(string sColorName)
	{
		AppThemeColor tColor = GetAppThemeColorByName(sColorName);
		return _ConvertColor(tColor);
	}


	public TColor GetDisabledColorByName(string sColorName)
	{
		AppThemeColor tColor = GetAppThemeColorByName(sColorName);
		// The theme color is resolved first, then passed through MakeDisabledColor before
		// conversion.
		return _ConvertColor(AppThemeColor.MakeDisabledColor(tColor));
	}


	/// <summary>
	/// Each property below passes its own name as the lookup key, which matches the element names
	/// in the theme XML.
	/// </summary>
	public TColor ShinyColorBranding
	{
		get { return GetColorByName("ShinyColorBranding"); }
	}

	public TColor ShinyColorBrandingText
	{
		get { return GetColorByName("ShinyColorBrandingText"); }
	}

	public TColor ShinyColorBrandingAccent
	{
		get { return GetColorByName("ShinyColorBrandingAccent"); }
	}

	public TColor ShinyColorBrandingAccentText
	{
		get { return GetColorByName("ShinyColorBrandingAccentText"); }
	}


	public TColor ShinyColorBackground
	{
		get { return GetColorByName("ShinyColorBackground"); }
	}


	public TColor ShinyColorBackgroundEmpty
	{
		get { return GetColorByName("ShinyColorBackgroundEmpty"); }
	}


	public TColor ShinyColorBackgroundToolbar
	{
		get { return GetColorByName("ShinyColorBackgroundToolbar"); }
	}

	public TColor ShinyColorBackgroundTabbar
	{
		get { return GetColorByName("ShinyColorBackgroundTabbar"); }
	}

	public TColor ShinyColorBackgroundMenu
	{
		get { return GetColorByName("ShinyColorBackgroundMenu"); }
	}

	public TColor ShinyColorBackgroundSelected
	{
		get { return GetColorByName("ShinyColorBackgroundSelected"); }
	}

	public TColor ShinyColorBackgroundPanel
	{
		get { return GetColorByName("ShinyColorBackgroundPanel"); }
	}

	public TColor ShinyColorBackgroundCard
	{
		get { return GetColorByName("ShinyColorBackgroundCard"); }
	}


	public TColor ShinyColorTextPrimary
	{
		get { return GetColorByName("ShinyColorTextPrimary"); }
	}

	public TColor ShinyColorTextSecondary
	{
		get { return GetColorByName("ShinyColorTextSecondary"); }
	}

	public TColor ShinyColorTextTertiary
	{
		get { return GetColorByName("ShinyColorTextTertiary"); }
	}


	public TColor ShinyColorTextMinusAmount
	{
		get { return GetColorByName("ShinyColorTextMinusAmount"); }
	}

	public TColor ShinyColorTextPlusAmount
	{
		get { return GetColorByName("ShinyColorTextPlusAmount"); }
	}


	public TColor ShinyColorAlternateRow
	{
		get { return GetColorByName("ShinyColorAlternateRow"); }
	}


	public TColor ShinyColorDivider
	{
		get { return GetColorByName("ShinyColorDivider"); }
	}


	public TColor ShinyColorIconSuccess
	{
		get { return GetColorByName("ShinyColorIconSuccess"); }
	}

	public TColor ShinyColorIconInfo
	{
		get { return GetColorByName("ShinyColorIconInfo"); }
	}

	public TColor ShinyColorIconWarn
	{
		get { return GetColorByName("ShinyColorIconWarn"); }
	}

	public TColor ShinyColorIconError
	{
		get { return GetColorByName("ShinyColorIconError"); }
	}


	public TColor ShinyColorInverseBackground
	{
		get { return GetColorByName("ShinyColorInverseBackground"); }
	}

	public TColor ShinyColorInverseText
	{
		get { return GetColorByName("ShinyColorInverseText"); }
	}


	public TColor ShinyMessageBrandingBackColor
	{
		get { return GetColorByName("ShinyMessageBrandingBackColor"); }
	}

	public TColor ShinyMessageBrandingTextColor
	{
		get { return GetColorByName("ShinyMessageBrandingTextColor"); }
	}

	/// <summary>
	/// The manifest overlay covers the branding back and text colors but not this one, so it comes
	/// only from the theme XML or the fallbacks.
	/// </summary>
	public TColor ShinyMessageBrandingIconColor
	{
		get { return GetColorByName("ShinyMessageBrandingIconColor"); }
	}


	public TColor ShinyMessageSuccessBackColor
	{
		get { return GetColorByName("ShinyMessageSuccessBackColor"); }
	}

	public TColor ShinyMessageSuccessTextColor
	{
		get { return GetColorByName("ShinyMessageSuccessTextColor"); }
	}

	public TColor ShinyMessageSuccessIconColor
	{
		get { return GetColorByName("ShinyMessageSuccessIconColor"); }
	}


	public TColor ShinyMessageInfoBackColor
	{
		get { return GetColorByName("ShinyMessageInfoBackColor"); }
	}

	public TColor ShinyMessageInfoTextColor
	{
		get { return GetColorByName("ShinyMessageInfoTextColor"); }
	}

	public TColor ShinyMessageInfoIconColor
	{
		get { return GetColorByName("ShinyMessageInfoIconColor"); }
	}


	public TColor ShinyMessageWarnBackColor
	{
		get { return GetColorByName("ShinyMessageWarnBackColor"); }
	}

	public TColor ShinyMessageWarnTextColor
	{
		get { return GetColorByName("ShinyMessageWarnTextColor"); }
	}

	public TColor ShinyMessageWarnIconColor
	{
		get { return GetColorByName("ShinyMessageWarnIconColor"); }
	}


	public TColor ShinyMessageErrorBackColor
	{
		get { return GetColorByName("ShinyMessageErrorBackColor"); }
	}

	public TColor ShinyMessageErrorTextColor
	{
		get { return GetColorByName("ShinyMessageErrorTextColor"); }
	}

	public TColor ShinyMessageErrorIconColor
	{
		get { return GetColorByName("ShinyMessageErrorIconColor"); }
	}


	public TColor ShinyMessageNoneTextColor
	{
		get { return GetColorByName("ShinyMessageNoneTextColor"); }
	}

	public TColor ShinyMessageNoneIconColor
	{
		get { return GetColorByName("ShinyMessageNoneIconColor"); }
	}


	private static AppThemeImpl _TryLoadTheme(string sThemeName)
	{
		AppThemeImpl aTheme = null;
		if (!string.IsNullOrEmpty(sThemeName))
		{
			// LoadTheme logs and swallows exceptions and returns null on any failure, which lets
			// Singleton chain its attempts with ??.
			aTheme = AppThemeFactoryImplBase.Singleton.LoadTheme(sThemeName);
		}
		return aTheme;
	}


	private TColor _ConvertColor(AppThemeColor tColor)
	{
		// Resolves to the byte overload, not the public enum GetColor, and passes the channels in
		// R, G, B, A order.
		return GetColor(tColor.R, tColor.G, tColor.B, tColor.A);
	}

	/// <summary>
	/// Subclasses map the four channel bytes, each 0 to 255, to their platform color type.
	/// </summary>
	protected abstract TColor GetColor(byte r, byte g, byte b, byte a);
}
}
