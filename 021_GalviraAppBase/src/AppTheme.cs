using System;
using System.IO;
using System.Collections.Generic;

namespace Galvira.AppBase
	{
	public class AppTheme
		{
		public String					AssetName
											{
											get { return m_sAssetName; }
											set { m_sAssetName = value; }
											}

		public String					DisplayName
											{
											get { return m_sDisplayName; }
											set { m_sDisplayName = value; }
											}

		public bool						IsLightTheme
											{
											get
												{
												AppThemeColor aColor = GetAppThemeColorByName("ShinyColorBackground");
												// Uses the HSL lightness (max + min) / 2 of the
												// background color: for R=240, G=240, B=250 it is
												// (250 + 240) / 2 = 245, above 128, so the theme
												// counts as light.
												float nHigh = Math.Max(Math.Max(aColor.R, aColor.G), aColor.B);
												float nLow = Math.Min(Math.Min(aColor.R, aColor.G), aColor.B);
												var nLight = (nHigh + nLow) / 2f;
												return (nLight > 128f);
												}
											}

		//	----------------------------------------------------------------------
		public bool Load(String sAssetName)
			{
			if (String.IsNullOrEmpty(sAssetName))
				throw new ArgumentNullException();

			//	Clear previous theme just in case this theme is not fully specified
			m_vColorCache.Clear();
			// Display name, font family and the manifest flag are not reset here, so an asset that
			// omits those elements keeps the values from an earlier Load.
			m_vFontCache.Clear();

			// On failure the asset name and font scale stay as before, but the caches have already
			// been cleared and may hold colors read before the error.
			if (!_LoadThemeXml(sAssetName))
				return false;

			//	Capture asset name first
			m_sAssetName = sAssetName;
			// The font scale comes from the user setting on every successful load, not from the
			// XML.
			m_nFontScale = AppThemeSettings.ThemeFontScaleSetting;

			return true;
			}

		//	----------------------------------------------------------------------
		public static AppThemeColor ParseHtmlColor(String sHtmlColor)
			{
			return new AppThemeColor(sHtmlColor);
			}

		//	----------------------------------------------------------------------
		public AppThemeColor GetAppThemeColor(AppThemeColors nColor)
			{
			String sColorName = AppThemeColorNames.GetColorName(nColor);
			return GetAppThemeColorByName(sColorName);
			}

		//	----------------------------------------------------------------------
		public virtual AppThemeColor GetAppThemeColorByName(String sColorName)
			{
			AppThemeColor aColor;
			// Lookup order is the cached name, then its substitute name from AppThemeColorNames,
			// then AppThemeColorDefaults; each fallback runs only while the color IsNull.
			m_vColorCache.TryGetValue(sColorName, out aColor);
			if (aColor.IsNull)
				{
				String sColorName2 = AppThemeColorNames.GetSubstituteColorName(sColorName);
				if (!String.IsNullOrEmpty(sColorName2))
					m_vColorCache.TryGetValue(sColorName2, out aColor);
				}
			if (aColor.IsNull)
				aColor = AppThemeColorDefaults.GetColor(sColorName);
			return aColor;
			}

		//	----------------------------------------------------------------------
		public double					FontScale
											{
											get { return m_nFontScale; }
											}

		public String					FontFamily
											{
											get { return m_sFontFamily; }
											}

		public double					ScaleToFontScale(double nSize)
											{
											// Rounds up, so a size of 13 at a scale of 1.25 gives
											// 16.25, returned as 17.
											return Math.Ceiling(nSize * m_nFontScale);
											}

		public AppThemeFont				GetFont(AppThemeFonts nFont)
											{
											String sFontName = AppThemeFontNames.GetFontName(nFont);
											return GetFontByName(sFontName);
											}

		//	----------------------------------------------------------------------
		public AppThemeFont GetFontByName(String sFontName)
			{
			AppThemeFont aFont;
			if (!m_vFontCache.TryGetValue(sFontName, out aFont))
				{
				// A missing font is created once, scaled by the FontScale of the AppThemeImplBase
				// singleton, and is reused from the cache afterwards.
				aFont = AppThemeFont.CreateDefault(
					sFontName, AppThemeImplBase<AppKit.NSColor>.Singleton.FontScale);
				m_vFontCache.Add(sFontName, aFont);
				}
			return aFont;
			}

		//	----------------------------------------------------------------------
		public AppThemeFont				GetAppThemeFont(AppThemeFonts nFont)
											{
											AppThemeFont aFont = null;
											// Enum values outside these five cases return null.
											switch (nFont)
												{
												case AppThemeFonts.ShinyFontNormal:
													aFont = ShinyFontNormal;
													break;
												case AppThemeFonts.ShinyFontHeadingPrimary:
													aFont = ShinyFontHeadingPrimary;
													break;
												case AppThemeFonts.ShinyFontHeadingSecondary:
													aFont = ShinyFontHeadingSecondary;
													break;
												case AppThemeFonts.ShinyFontBanner:
													aFont = ShinyFontBanner;
													break;
												case AppThemeFonts.ShinyFontFinePrint:
													aFont = ShinyFontFinePrint;
													break;
												}
											return aFont;
											}

		//	----------------------------------------------------------------------
		public AppThemeFont				ShinyFontNormal
											{
											get
												{
												return GetFontByName(AppThemeFontNames.ShinyFontNormal);
												}
											}

		//	----------------------------------------------------------------------
		public AppThemeFont				ShinyFontHeadingPrimary
											{
											get
												{
												return GetFontByName(AppThemeFontNames.ShinyFontHeadingPrimary);
												}
											}

		//	----------------------------------------------------------------------
		public AppThemeFont				ShinyFontHeadingSecondary
											{
											get
												{
												return GetFontByName(AppThemeFontNames.ShinyFontHeadingSecondary);
												}
											}

		//	----------------------------------------------------------------------
		public AppThemeFont				ShinyFontBanner
											{
											get
												{
												return GetFontByName(AppThemeFontNames.ShinyFontBanner);
												}
											}

		//	----------------------------------------------------------------------
		public AppThemeFont				ShinyFontFinePrint
											{
											get
												{
												return GetFontByName(AppThemeFontNames.ShinyFontFinePrint);
												}
											}

		//	----------------------------------------------------------------------
		private void _LoadManifestBrandingColors()
			{
			AppManifest aManifest = App.Singleton.Manifest;

			void __LoadManifestColor(String sColorName)
				{
				String sHtmlColor = aManifest.GetValue(sColorName);
				// Only non-empty manifest values override; a missing key leaves the theme's own
				// color, or its default, in place.
				if (!String.IsNullOrEmpty(sHtmlColor))
					{
					AppThemeColor aColor = new AppThemeColor(sHtmlColor);
					m_vColorCache[sColorName] = aColor;
					}
				}

			__LoadManifestColor(AppThemeColorNames.ShinyColorBranding);
			__LoadManifestColor(AppThemeColorNames.ShinyColorBrandingText);
			__LoadManifestColor(AppThemeColorNames.ShinyColorBrandingAccent);
			__LoadManifestColor(AppThemeColorNames.ShinyColorBrandingAccentText);
			__LoadManifestColor(AppThemeColorNames.ShinyMessageBrandingBackColor);
			__LoadManifestColor(AppThemeColorNames.ShinyMessageBrandingTextColor);
			}

		//	----------------------------------------------------------------------
		private bool _LoadThemeXml(String sAssetName)
			{
			System.Xml.XmlReader aXmlReader = null;
			bool fResult = false;

			if (String.IsNullOrEmpty(sAssetName))
				throw new ArgumentNullException();

			try
				{
				// Returning here still runs the finally block, which then has no reader to close.
				Stream aAssetStream = App.Singleton.OpenAsset(sAssetName);
				if (aAssetStream == null)
					return false;

				var aSettings = new System.Xml.XmlReaderSettings();
				aSettings.IgnoreComments = true;
				aSettings.IgnoreWhitespace = true;
				aSettings.IgnoreProcessingInstructions = true;
				aXmlReader = System.Xml.XmlReader.Create(aAssetStream, aSettings);

				aXmlReader.MoveToContent();
				// Throws unless the root element is named exactly Theme; the exception is caught
				// below and the load reports false.
				aXmlReader.ReadStartElement(ELEMENTNAME_THEME_STARTSWITH);

				// Each branch reads or skips the whole element, which advances the reader; the
				// loop ends at the first non-element node, normally the closing Theme tag.
				while (aXmlReader.NodeType == System.Xml.XmlNodeType.Element)
					{
					String sElementName = aXmlReader.LocalName;
					// Names starting with Theme are checked first; any element that matches
					// neither prefix throws, which fails the whole load.
					if (sElementName.StartsWith(ELEMENTNAME_THEME_STARTSWITH))
						_ReadThemeElement(aXmlReader);
					else if (sElementName.StartsWith("ShinyColor") || sElementName.StartsWith("ShinyMessage"))
						{
						String sHtmlColor = aXmlReader.ReadElementContentAsString();
						var aColor = new AppThemeColor(sHtmlColor);
						// Colors are keyed by element name, so a repeated element overwrites the
						// earlier value.
						m_vColorCache[sElementName] = aColor;
						}
					else
						throw new Exception(String.Format("Unknown Element {0}", sElementName));
					}

				aXmlReader.ReadEndElement();
				fResult = true;
				}
			catch (Exception)
				{
				// Any XML, parsing or color error ends up here and becomes a false result instead
				// of an exception to the caller.
				fResult = false;
				}
			finally
				{
				if (aXmlReader != null)
					{
				    aXmlReader.Close();
					aXmlReader = null;
					}
				}

			// Manifest branding is applied only after a successful parse and only when
			// ThemeManifest was true, so its values replace theme colors of the same name.
			if (fResult && m_fThemeManifest)
				_LoadManifestBrandingColors();

			return fResult;
			}

		//	----------------------------------------------------------------------
		private void _ReadThemeElement(System.Xml.XmlReader aXmlReader)
			{
			// Unrecognised Theme* elements are skipped whole. ThemeManifest must hold an XML
			// boolean such as true or false, otherwise the read throws and the load fails.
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

				default:
					aXmlReader.Skip();
					break;
				}
			}

		//	----------------------------------------------------------------------
		private String				m_sAssetName;
		private String				m_sDisplayName;
		private String				m_sFontFamily;
		private bool				m_fThemeManifest;
		/// <summary>
		/// Stays 1.0 until a successful Load copies the setting in.
		/// </summary>
		private double				m_nFontScale = 1.0;

		private Dictionary< String, AppThemeColor > m_vColorCache = new Dictionary< String, AppThemeColor >();
		private Dictionary< String, AppThemeFont > m_vFontCache = new Dictionary< String, AppThemeFont >();

		public const String ELEMENTNAME_THEME_STARTSWITH = "Theme";
		public const String ELEMENTNAME_THEMEDISPLAYNAME = "ThemeDisplayName";
		public const String ELEMENTNAME_THEMEFONTFAMILY = "ThemeFontFamily";
		public const String ELEMENTNAME_THEMEMANIFEST = "ThemeManifest";

		//	----------------------------------------------------------------------
		}
	}
