/*
 * Reads and writes the theme choice and font scale in the app settings store. When the newer
 * asset-name key is empty, the getter falls back to the legacy boolean ThemeLight. The setter
 * deletes that legacy key, so it is consulted only until a theme is first saved.
 */
namespace Galvira.AppBase
{
using Galvira;


public static class AppThemeSettings
{
	public static string ThemeAssetNameSetting
	{
		get
		{
			AppSettings aSettings = App.Singleton.Settings;
			string sAssetName = aSettings.GetValue(APPSETTING_THEMEASSETNAME);
			if (string.IsNullOrEmpty(sAssetName))
			{
				// Backwards compatibility:  check for legacy setting if needed
				//
				if (aSettings.HasValue(APPSETTING_THEMELIGHT))
				{
					sAssetName = aSettings.GetBoolValue(APPSETTING_THEMELIGHT, true)? AppThemeChoice.THEMEASSETNAME_LIGHT: AppThemeChoice.THEMEASSETNAME_DARK;
				}
			}

			return sAssetName;
		}

		set
		{ 
			App.Singleton.Settings.SetValue(APPSETTING_THEMEASSETNAME, value); 
			App.Singleton.Settings.DeleteValue(APPSETTING_THEMELIGHT); // Remove legacy setting, if any
		}
	}
	const string APPSETTING_THEMEASSETNAME = "ThemeAssetName";
	const string APPSETTING_THEMELIGHT = "ThemeLight";


	public static double ThemeFontScaleSetting
	{
		// With no saved value the scale is 1.0, the factory minimum.
		get { return App.Singleton.Settings.GetDoubleValue(APPSETTING_FONTSCALE, AppThemeFactoryImplBase.MINFONTSCALE); }
		set { App.Singleton.Settings.SetDoubleValue(APPSETTING_FONTSCALE, value); }
	}	
	const string APPSETTING_FONTSCALE = "ThemeFontScale";
}
}
