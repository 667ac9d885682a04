namespace Galvira.AppBase
{
	using System;
	using System.IO;


	public class AppThemeChoice
	{
		internal const string THEMEASSETNAME_LIGHT  = "ThemeLight.xml";
		internal const string THEMEASSETNAME_DARK  = "ThemeDark.xml";
		internal const string THEMEASSETNAME_LIGHTHIGHCONTRAST = "ThemeLightHighContrast.xml";
		internal const string THEMEASSETNAME_DARKHIGHCONTRAST = "ThemeDarkHighContrast.xml";
		/// <summary>
		/// The system choice has no ".xml" extension and is not loaded as a file here.
		/// </summary>
		internal const string THEMEASSETNAME_SYSTEM  = "ThemeSystem";

		private const string MANIFEST_THEMEDEFAULTASSETNAME = "AppDefaultTheme";

	#region Creation

		/// <summary>
		/// 	Gets the app default theme setting.
		/// </summary>
		public static string DefaultThemeAssetName
		{
			// The default is used only when the manifest has no value, and is not checked to
			// exist.
			get { return App.Singleton.Manifest.GetValue(MANIFEST_THEMEDEFAULTASSETNAME) ?? THEMEASSETNAME_LIGHT; }
		}


		/// <summary>
		/// 	Creates the system theme choice. Useful for putting as first item in themes list.
		/// </summary>
		public static AppThemeChoice CreateSystemThemeChoice()
		{
			return new AppThemeChoice(THEMEASSETNAME_SYSTEM, null);
		}


		/// <summary>
		/// 	Creates an app theme choice.
		/// </summary>
		public AppThemeChoice(AppTheme aTheme)
		{
			m_sAssetName = aTheme.AssetName;
			m_sDisplayName  = aTheme.DisplayName;
		}


		/// <summary>
		/// 	Creates a theme choice setting.
		/// </summary>
		public AppThemeChoice(string sAssetName, string sDisplayName  = null)
		{
			m_sAssetName = sAssetName;
			m_sDisplayName  = sDisplayName;
		}	private string m_sAssetName;
			private string m_sDisplayName;

	#endregion Creation

		/// <summary>
		/// 	Gets the theme asset name.
		/// </summary>
		public string AssetName
		{
			get { return m_sAssetName; }
		}

		/// <summary>
		/// 	Gets theme setting's display name.
		/// </summary>
		public string DisplayName
		{
			get
			{
				string s = m_sDisplayName;
				if (string.IsNullOrEmpty(s))
				{
					// Built-in asset names map to localized text; other names fall back to the
					// file name.
					s = _GetDisplayName(m_sAssetName);
				}
				if (string.IsNullOrEmpty(s))
				{
					s = Path.GetFileNameWithoutExtension(m_sAssetName);
				}
				return s;
			}
		}

	#region Object overrides

		/// <summary>
		/// 	Determines if two themes are equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			AppThemeChoice aOther = obj as AppThemeChoice;
			// Equality and hashing use the asset name only, so choices with different display
			// names are equal.
			return aOther != null && m_sAssetName == aOther.m_sAssetName;
		}


		/// <summary>
		/// 	Returns a hash code.
		/// </summary>
		public override int GetHashCode()
		{
			// Throws when the asset name is null.
			return m_sAssetName.GetHashCode();
		}

		/// <summary>
		/// 	Returns the theme display string.
		/// </summary>
		public override string ToString()
		{
			// Unlike DisplayName, this skips the localized and file-name fallbacks.
			return m_sDisplayName ?? m_sAssetName;
		}

	#endregion Object overrides

	#region Private implementation

		private static string _GetDisplayName(string sAssetName)
		{
			string sName  = null;
			switch (sAssetName)
			{
			case THEMEASSETNAME_LIGHT:
				sName = Txt.Get("AppThemeChoice_ThemeLight");
				break;

			case THEMEASSETNAME_DARK:
				sName = Txt.Get("AppThemeChoice_ThemeDark");
				break;

			case THEMEASSETNAME_LIGHTHIGHCONTRAST:
				sName = Txt.Get("AppThemeChoice_ThemeLightHighContrast");
				break;

			case THEMEASSETNAME_DARKHIGHCONTRAST:
				sName = Txt.Get("AppThemeChoice_ThemeDarkHighContrast");
				break;

			case THEMEASSETNAME_SYSTEM:
				sName = Txt.Get("AppThemeChoice_ThemeSystem");
				break;
			}
			return sName;
		}

	#endregion Private implementation
	}
}
