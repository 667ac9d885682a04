/*
 * Reads and writes the theme asset name and the font scale in the app settings.
 */
using System;

namespace Galvira.AppBase
	{
	public static class AppThemeSettings
		{
		public static String ThemeAssetNameSetting
			{
			get
				{
				AppSettings aSettings = App.Singleton.Settings;
				String sAssetName = aSettings.GetValue(APPSETTING_THEMEASSETNAME);
				// With no asset name stored, the ThemeLight boolean, when present, maps to the
				// light or dark asset; with neither value stored, the empty or null value is
				// returned.
				if (String.IsNullOrEmpty(sAssetName) && aSettings.HasValue(APPSETTING_THEMELIGHT))
					sAssetName = aSettings.GetBoolValue(APPSETTING_THEMELIGHT, true)
						? AppThemeChoice.THEMEASSETNAME_LIGHT
						: AppThemeChoice.THEMEASSETNAME_DARK;
				return sAssetName;
				}
			set
				{
				App.Singleton.Settings.SetValue(APPSETTING_THEMEASSETNAME, value);
				// Writing a name deletes the ThemeLight value, so it no longer affects the getter.
				App.Singleton.Settings.DeleteValue(APPSETTING_THEMELIGHT);
				}
			}

		public static double ThemeFontScaleSetting
			{
			get
				{
				return App.Singleton.Settings.GetDoubleValue(APPSETTING_FONTSCALE, 1.0);
				}
			set
				{
				App.Singleton.Settings.SetDoubleValue(APPSETTING_FONTSCALE, value);
				}
			}

		private const String APPSETTING_THEMEASSETNAME	= "ThemeAssetName";
		private const String APPSETTING_THEMELIGHT		= "ThemeLight";
		private const String APPSETTING_FONTSCALE		= "ThemeFontScale";

		}
	}
