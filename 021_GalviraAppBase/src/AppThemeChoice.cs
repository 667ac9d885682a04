/*
 * Describes selectable themes by asset name and supplies the default theme factory. AppThemeChoice
 * compares by asset name only, and takes its display name from an explicit value, from localized
 * text for the known assets, or from the file name. AppThemeFactoryImplBase loads themes by asset
 * name and lists choices by fully loading every Theme*.xml beside the app. By default it offers no
 * way to apply a theme or a font scale.
 */
using System;
using System.Collections.Generic;

namespace Galvira.AppBase
	{
	public class AppThemeChoice
		{
		internal const string THEMEASSETNAME_LIGHT					= "ThemeLight.xml";
		internal const string THEMEASSETNAME_DARK					= "ThemeDark.xml";
		internal const string THEMEASSETNAME_LIGHTHIGHCONTRAST		= "ThemeLightHighContrast.xml";
		internal const string THEMEASSETNAME_DARKHIGHCONTRAST		= "ThemeDarkHighContrast.xml";
		internal const string THEMEASSETNAME_SYSTEM					= "ThemeSystem";

		private const string MANIFEST_THEMEDEFAULTASSETNAME			= "AppDefaultTheme";

		public static string DefaultThemeAssetName
			{
			// ?? replaces only a null manifest value; an empty string is returned as it is.
			get { return App.Singleton.Manifest.GetValue(MANIFEST_THEMEDEFAULTASSETNAME) ?? THEMEASSETNAME_LIGHT; }
			}

		public static AppThemeChoice CreateSystemThemeChoice()
			{
			return new AppThemeChoice(THEMEASSETNAME_SYSTEM, null);
			}

		public AppThemeChoice(AppTheme aTheme)
			{
			m_sAssetName = aTheme.AssetName;
			m_sDisplayName = aTheme.DisplayName;
			}

		public AppThemeChoice(String sAssetName, String sDisplayName = null)
			{
			m_sAssetName = sAssetName;
			m_sDisplayName = sDisplayName;
			}

		public String AssetName
			{
			get { return m_sAssetName; }
			}

		public String DisplayName
			{
			get
				{
				String sDisplayName = m_sDisplayName;
				if (String.IsNullOrEmpty(sDisplayName))
					sDisplayName = _GetDisplayName(m_sAssetName);
				if (String.IsNullOrEmpty(sDisplayName))
					sDisplayName = System.IO.Path.GetFileNameWithoutExtension(m_sAssetName);
				return sDisplayName;
				}
			}

		public override bool Equals(object obj)
			{
			// Equality and the hash use only the asset name, so choices with different display
			// names for the same asset are equal.
			return m_sAssetName == ((AppThemeChoice)obj).m_sAssetName;
			}
			
		public override int GetHashCode()
			{
			return m_sAssetName.GetHashCode();
			}
			
		public override string ToString()
			{
			// Unlike DisplayName, this does no localization and falls back straight to the asset
			// name.
			return m_sDisplayName ?? m_sAssetName;
			}

		private static String _GetDisplayName(String sAssetName)
			{
			String sDisplayName = null;
			switch (sAssetName)
				{
				case THEMEASSETNAME_LIGHT:
					sDisplayName = Txt.Get("AppThemeChoice_ThemeLight");
					break;
				case THEMEASSETNAME_DARK:
					sDisplayName = Txt.Get("AppThemeChoice_ThemeDark");
					break;
				case THEMEASSETNAME_LIGHTHIGHCONTRAST:
					sDisplayName = Txt.Get("AppThemeChoice_ThemeLightHighContrast");
					break;
				case THEMEASSETNAME_DARKHIGHCONTRAST:
					sDisplayName = Txt.Get("AppThemeChoice_ThemeDarkHighContrast");
					break;
				case THEMEASSETNAME_SYSTEM:
					sDisplayName = Txt.Get("AppThemeChoice_ThemeSystem");
					break;
				}
			return sDisplayName;
			}

		private String m_sAssetName;
		private String m_sDisplayName;
		}

	public class AppThemeFactoryImplBase : IAppThemeFactory
		{
		public virtual AppThemeImpl LoadTheme(String sAssetName)
			{
			// Returns null for an empty name, for a Load that reports false, and for any
			// exception, which is logged.
			if (String.IsNullOrEmpty(sAssetName))
				return null;

			try
				{
				var aTheme = new AppThemeImpl();
				if (!aTheme.Load(sAssetName))
					return null;
				return aTheme;
				}
			catch (Exception x)
				{
				App.Singleton.Logging.Exception(x, "LoadTheme(" + sAssetName + ")");
				return null;
				}
			}

		public virtual AppThemeChoice[]	GetAllThemeChoices()
			{
			var aThemeChoices = new List< AppThemeChoice >();
			// Only the file name is passed on, since Load opens the theme through
			// App.Singleton.OpenAsset by asset name.
			String[] vAssetNames = System.IO.Directory.GetFiles(
				App.Singleton.AppPath, "Theme*.xml");
			if (vAssetNames != null && vAssetNames.Length > 0)
				{
				foreach (String sAssetName in vAssetNames)
					{
					// Each file is fully loaded to confirm it parses and to read its display name;
					// files that fail are left out.
					AppTheme aTestTheme = _TryLoadTheme(System.IO.Path.GetFileName(sAssetName));
					if (aTestTheme != null)
						aThemeChoices.Add(new AppThemeChoice(aTestTheme));
					}
				}
			return aThemeChoices.ToArray();
			}

		/// <summary>
		/// Base behaviour: themes and font scales cannot be applied here, and platform subclasses
		/// override these members.
		/// </summary>
		public virtual bool				ApplyThemeChoice(String sAssetName)
											{
											return false;
											}

		public virtual bool				CanApplyThemeChoice
											{
											get
												{
												return false;
												}
											}

		public virtual bool				SupportsFontScale
											{
											get
												{
												return false;
												}
											}

		public virtual double			MinFontScale
											{
											get
												{
												return MINFONTSCALE;
												}
											}

		public virtual double			MaxFontScale
											{
											get
												{
												return MAXFONTSCALE;
												}
											}

		public virtual int				FontScaleTicks
											{
											get
												{
												return FONTSCALETICKS;
												}
											}

		public virtual void				ApplyFontScale(double nFontScale)
											{
											}

		public virtual bool				CanApplyFontScale
											{
											get
												{
												return false;
												}
											}

		private static AppTheme			_TryLoadTheme(String sAssetName)
											{
											try
												{
												var aTheme = new AppTheme();
												if (!aTheme.Load(sAssetName))
													return null;
												return aTheme;
												}
											catch (Exception x)
												{
												App.Singleton.Logging.Exception(x, "_TryLoadTheme");
												return null;
												}
											}

		public const double				MINFONTSCALE	= 1.0;
		public const double				MAXFONTSCALE	= 1.25;
		public const int				FONTSCALETICKS	= 6;

		public static AppThemeFactoryImpl Singleton
			{
			get
				{
				// Created on first access and reused afterwards.
				if (g_aSingleton == null)
					g_aSingleton = new AppThemeFactoryImpl();
				return g_aSingleton;
				}
			}
		static private AppThemeFactoryImpl	g_aSingleton = null;

		}
	}
