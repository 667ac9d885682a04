/*
 * Loads a theme from an XML asset into per-name color and font caches, then answers color, font
 * and scale lookups from them. Load clears both caches and reads the asset through _LoadThemeXml,
 * which stores colors under their element names. When the file sets ThemeManifest, branding colors
 * from the app manifest are laid over the XML colors. Load then takes the font scale from
 * AppThemeSettings. Color lookups fall back from the cache to a substitute name and then to
 * AppThemeColorDefaults, while font lookups create and cache a default font per name on first use.
 */
namespace Galvira.AppBase
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Xml;

	using Galvira;


	public class AppTheme
	{
		/// <summary>
		/// Multiplier used by ScaleToFontScale; it stays 1 until Load replaces it with the saved
		/// setting.
		/// </summary>
		private double m_nFontScale = 1F; //1x

		public string AssetName
		{
			get { return m_sAssetName; }
			set { m_sAssetName = value; }
		}	private string m_sAssetName;

		public string DisplayName
		{
			get { return m_sDisplayName; }
			set { m_sDisplayName = value; }
		}	private string m_sDisplayName;

		public bool IsLightTheme
		{
			get
			{
				AppThemeColor tc = GetAppThemeColorByName("ShinyColorBackground");
				double nBrightest = Math.Max(Math.Max(tc.R, tc.G), tc.B);
				double nDarkest = Math.Min(Math.Min(tc.R, tc.G), tc.B);
				// Uses the HSL lightness of the background, which is the mean of its strongest and
				// weakest channel. For 240,240,230 that is (240+230)/2 = 235, above 128, so the
				// theme counts as light; for 30,30,40 it is 35, so dark. An exact 128 counts as
				// dark.
				return ((nBrightest + nDarkest) / 2.0F) > 128.0F;
			}
		}

		public double FontScale
		{
			get { return m_nFontScale; }
		}

		public string FontFamily
		{
			get { return m_sFontFamily; }
		}	private string m_sFontFamily;

	#region Load/save

		/// <summary>
		/// 	Loads a theme.
		/// </summary>
		public bool Load(string sAssetName)
		{
			if (String.IsNullOrEmpty(sAssetName))
			    throw new ArgumentNullException();

			// Emptied before parsing so nothing from a previous theme survives. If the parse then
			// fails, the color cache keeps whatever was read before the failure, and AssetName
			// keeps its old value.
			m_vColorCache.Clear();
			m_vFontCache.Clear();

			// Load theme XML
			//
			if (!_LoadThemeXml(sAssetName))
			{
				return false;
			}
			m_sAssetName = sAssetName;

			// Override specific attributes from settings
			//
			m_nFontScale = AppThemeSettings.ThemeFontScaleSetting;

			return true;
		}

		/// <summary>
		/// 	Parses an HTML color string.
		/// </summary>
		public static AppThemeColor ParseHtmlColor(string sHtmlColor)
		{
			return new AppThemeColor(sHtmlColor);
		}

		private bool m_fThemeManifest;

		public const string ELEMENTNAME_THEME_STARTSWITH = "Theme";
		public const string ELEMENTNAME_THEMEDISPLAYNAME = "ThemeDisplayName";
		public const string ELEMENTNAME_THEMEFONTFAMILY = "ThemeFontFamily";
		public const string ELEMENTNAME_THEMEMANIFEST = "ThemeManifest";

		private Dictionary<string, AppThemeColor> m_vColorCache = new Dictionary<string, AppThemeColor>();
		private Dictionary<string, AppThemeFont> m_vFontCache = new Dictionary<string, AppThemeFont>();

	#endregion Load/save

		/// <summary>
		/// 	Returns theme color by enum.
		/// </summary>
		public AppThemeColor GetAppThemeColor(AppThemeColors nColor)
		{
			string sColorName = AppThemeColorNames.GetColorName(nColor); 
			return GetAppThemeColorByName(sColorName);
		}

		/// <summary>
		/// 	Returns theme color by color name in attribute file.
		/// </summary>
		public virtual AppThemeColor GetAppThemeColorByName(string sColorName)
		{
			AppThemeColor tColor;
			m_vColorCache.TryGetValue(sColorName, out tColor);
			// On a cache miss, or a cached color whose IsNull is true, the lookup tries the
			// substitute name AppThemeColorNames gives for this one. If that also misses, it ends
			// in AppThemeColorDefaults for the original name.
			if (tColor.IsNull)
			{
				string s = AppThemeColorNames.GetSubstituteColorName(sColorName);
				if (!string.IsNullOrEmpty(s))
				{
					m_vColorCache.TryGetValue(s, out tColor);
				}
			}
			if (tColor.IsNull)
			{
				tColor = AppThemeColorDefaults.GetColor(sColorName);
			}

			return tColor;
		}

		/// <summary>
		/// 	Returns a scaled size in accordance to the theme's font scale setting.
		/// </summary>
		public double ScaleToFontScale(double nSize)
		{
			// Rounds up: 13 at scale 1.25 gives 16.25 and returns 17, while at scale 1 whole sizes
			// pass through unchanged.
			return Math.Ceiling(nSize * m_nFontScale);
		}


		/// <summary>
		/// 	Returns theme font by enum.
		/// </summary>
		public AppThemeFont GetFont(AppThemeFonts nFont)
		{
			string sFontName = AppThemeFontNames.GetFontName(nFont);
			return GetFontByName(sFontName);
		}

		/// <summary>
		/// 	Returns theme font by attribute name.
		/// </summary>
		public AppThemeFont GetFontByName(string sFontName)
		{
			AppThemeFont tFont;
			if (!m_vFontCache.TryGetValue(sFontName, out tFont))
			{
				// The default font uses the FontScale of AppThemeImpl.Singleton, not this
				// instance's, and stays cached under its name until the next Load.
				tFont = AppThemeFont.CreateDefault(sFontName, AppThemeImpl.Singleton.FontScale);
				m_vFontCache.Add(sFontName, tFont);
			}
			return tFont;
		}

		/// <summary>
		/// 	Returns theme application font.
		/// </summary>
		public AppThemeFont GetAppThemeFont(AppThemeFonts nFont)
		{
			AppThemeFont tFont = null;

			// AppThemeFonts values without a case here return null.
			switch (nFont)
			{
			case AppThemeFonts.Normal:
				tFont = ShinyFontNormal;
				break;

			case AppThemeFonts.HeadingPrimary:
				tFont = ShinyFontHeadingPrimary;
				break;

			case AppThemeFonts.HeadingSecondary:
				tFont = ShinyFontHeadingSecondary;
				break;

			case AppThemeFonts.Banner:
				tFont = ShinyFontBanner;
				break;

			case AppThemeFonts.FinePrint:
				tFont = ShinyFontFinePrint;
				break;
			}

			return tFont;
		}

		public AppThemeFont ShinyFontNormal
		{
			get { return GetFontByName("ShinyFontNormal"); }
		}

		public AppThemeFont ShinyFontHeadingPrimary
		{
			get { return GetFontByName("ShinyFontHeadingPrimary"); }
		}

		public AppThemeFont ShinyFontHeadingSecondary
		{
			get { return GetFontByName("ShinyFontHeadingSecondary"); }
		}

		public AppThemeFont ShinyFontBanner
		{
			get { return GetFontByName("ShinyFontBanner"); }
		}

		public AppThemeFont ShinyFontFinePrint
		{
			get { return GetFontByName("ShinyFontFinePrint"); }
		}

	#region Branding

		/// <summary>
		/// 	Loads branding colors, if any, from manifest.
		/// </summary>
		private void _LoadManifestBrandingColors()
		{
			AppManifest aManifest = Galvira.App.Singleton.Manifest;

			// Internal method
			//
			void __LoadManifestColor(string sColorName) 
			{
				// Load color string from manifest
				//
				string sColor = aManifest.GetValue(sColorName);
				// A missing or empty manifest value leaves the XML color in place. A present one
				// replaces it, because this runs after parsing.
				if (!string.IsNullOrEmpty(sColor))
				{
					// Parse hex string
					//
					AppThemeColor tColor = new AppThemeColor(sColor);

					// Overwrite theme color with manifest color
					//
					m_vColorCache[sColorName] = tColor;
				}
			}

			__LoadManifestColor("ShinyColorBranding");
			__LoadManifestColor("ShinyColorBrandingText");
			__LoadManifestColor("ShinyColorBrandingAccent");
			__LoadManifestColor("ShinyColorBrandingAccentText");
		
			__LoadManifestColor("ShinyMessageBrandingBackColor");
			__LoadManifestColor("ShinyMessageBrandingTextColor");
		}

	#endregion Branding

	#region Private implementation

		/// <summary>
		/// Returns false when the asset cannot be opened or anything inside the read throws; those
		/// exceptions are not passed on.
		/// </summary>
		private bool _LoadThemeXml(string sAssetName)
		{
			if (String.IsNullOrEmpty(sAssetName))
			    throw new ArgumentNullException();

			XmlReader aXmlReader = null;
			bool fLoaded = false;

			try
			{
				// Open Xml reader
				//
				Stream aAssetStream = Galvira.App.Singleton.OpenAsset(sAssetName);
				if (aAssetStream == null)
				{
					return false;
				}
				XmlReaderSettings aSettings = new XmlReaderSettings();
				aSettings.IgnoreComments = true;
				// Dropping comments, whitespace and processing instructions leaves only elements
				// and the root's end tag for the loop below.
				aSettings.IgnoreWhitespace = true;
				aSettings.IgnoreProcessingInstructions = true;
				aXmlReader = XmlReader.Create (aAssetStream, aSettings);

				aXmlReader.MoveToContent();		
				// The root must be named exactly Theme; any other root throws, and the load
				// returns false.
				aXmlReader.ReadStartElement(ELEMENTNAME_THEME_STARTSWITH);

				// Each branch consumes its whole element, which moves the reader to the next
				// sibling; the loop stops at the root's end tag.
				while (aXmlReader.NodeType == XmlNodeType.Element)
				{
					String sElementName = aXmlReader.LocalName;
					if (sElementName.StartsWith(ELEMENTNAME_THEME_STARTSWITH))
					{
						_ReadThemeElement(aXmlReader);
					}
					else
					if (sElementName.StartsWith("ShinyColor") || sElementName.StartsWith("ShinyMessage"))
					{
						string sHtmlColor = aXmlReader.ReadElementContentAsString();
						AppThemeColor tColor = new AppThemeColor(sHtmlColor);
						// Colors are keyed by element name, so a repeated element overwrites the
						// earlier value.
						m_vColorCache[sElementName] = tColor;
					}
					else
					{
						// An element outside the Theme, ShinyColor and ShinyMessage prefixes fails
						// the whole theme.
						throw new Exception(String.Format("Unknown Element {0}", sElementName));
					}
				}

				aXmlReader.ReadEndElement();
				fLoaded = true;
			}
			catch (Exception)
			{
				fLoaded = false;
			}
			finally
			{
				if (aXmlReader != null)
				{
					aXmlReader.Close();
					aXmlReader = null;
				}
			}

			// Apply branding
			//
			if (fLoaded && m_fThemeManifest)
			{
				_LoadManifestBrandingColors();
			}

			return fLoaded;
		}

		private void _ReadThemeElement(XmlReader aXmlReader)
		{
			switch (aXmlReader.LocalName)
			{
			case ELEMENTNAME_THEMEDISPLAYNAME:
				m_sDisplayName = aXmlReader.ReadElementContentAsString();
				break;

			case ELEMENTNAME_THEMEFONTFAMILY:
				m_sFontFamily = aXmlReader.ReadElementContentAsString();
				break;

			case ELEMENTNAME_THEMEMANIFEST:
				m_fThemeManifest = aXmlReader.ReadElementContentAsBoolean();
				break;

			// Elements that start with Theme but are not recognised, such as ThemeFoo, are skipped
			// with their content instead of failing the load.
			default:
				aXmlReader.Skip();
				break;
			}
		}

	#endregion Private implementation
	}
}
