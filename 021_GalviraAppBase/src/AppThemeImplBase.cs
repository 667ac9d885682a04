/*
 * Provides the lazily created process-wide theme and maps theme colors to a platform color type
 * TColor. Every lookup, whether by enum, name or code, produces an AppThemeColor and hands its
 * RGBA bytes to the abstract GetColor that a platform subclass implements. The singleton is loaded
 * through the factory singleton, trying the stored setting first, then the default asset name,
 * then a bare AppThemeImpl.
 */
using System;

namespace Galvira.AppBase;
    public abstract class AppThemeImplBase<TColor> : AppTheme
    {
        protected AppThemeImplBase()
        {
        }

#region Singleton
        /// <summary>
        /// Cache read and written only through Singleton; null means "not loaded yet".
        /// </summary>
        private static AppThemeImpl g_aSingleton;

        public static AppThemeImpl Singleton
        {
            // Lazy instantiation.
            get
            {
                if (g_aSingleton == null)
                {
                    // Each stage falls through on null: for example, an empty setting skips the
                    // factory entirely, a failed load of the default name gives null, and then an
                    // empty AppThemeImpl is created, so the getter never returns null.
                    g_aSingleton = _TryLoadTheme(AppThemeSettings.ThemeAssetNameSetting)
                        ?? _TryLoadTheme(AppThemeChoice.DefaultThemeAssetName)
                        ?? new AppThemeImpl();
                }
                return g_aSingleton;
            }

            set
            {
                // Replaces the cached theme; assigning null makes the next get run the load chain
                // again.
                g_aSingleton = value;
            }
        }

#endregion // Singleton

#region GetColor functions

        /// <summary>
        /// Implemented by platform-specific version.
        /// </summary>
        protected abstract TColor GetColor(byte r, byte g, byte b, byte a);

        /// <summary>
        /// The enum value is first mapped to its string name, so enum and name lookups share one
        /// path.
        /// </summary>
        public TColor GetColor(AppThemeColors nColor)
        {
            // Convert from enum value to string ID.
            string sName = AppThemeColorNames.GetColorName(nColor);

            // Convert to TColor.
            return GetColorByName(sName);
        }

        /// <summary>
        /// The code string is turned into a color directly by AppThemeColor, bypassing the theme's
        /// named colors.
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

        /// <summary>
        /// Looks up the named color, then derives its disabled variant with
        /// AppThemeColor.MakeDisabledColor before conversion.
        /// </summary>
        public TColor GetDisabledColorByName(string sColorName)
        {
            AppThemeColor tColor = GetAppThemeColorByName(sColorName);
            return _ConvertColor(AppThemeColor.MakeDisabledColor(tColor));
        }
#endregion // Theme Colors

#region Theme Convenience Properties
        
        /// <summary>
        /// Each convenience property looks its color up again on every get, with no caching; its
        /// name string matches the property name exactly.
        /// </summary>
        public TColor ShinyColorBranding { get { return GetColorByName("ShinyColorBranding"); } }
        public TColor ShinyColorBrandingText { get { return GetColorByName("ShinyColorBrandingText"); } }
        public TColor ShinyColorBrandingAccent { get { return GetColorByName("ShinyColorBrandingAccent"); } }
        public TColor ShinyColorBrandingAccentText { get { return GetColorByName("ShinyColorBrandingAccentText"); } }

        public TColor ShinyColorBackground { get { return GetColorByName("ShinyColorBackground"); } }
        public TColor ShinyColorBackgroundEmpty { get { return GetColorByName("ShinyColorBackgroundEmpty"); } }
        public TColor ShinyColorBackgroundToolbar { get { return GetColorByName("ShinyColorBackgroundToolbar"); } }
        public TColor ShinyColorBackgroundTabbar { get { return GetColorByName("ShinyColorBackgroundTabbar"); } }
        public TColor ShinyColorBackgroundMenu { get { return GetColorByName("ShinyColorBackgroundMenu"); } }
        public TColor ShinyColorBackgroundSelected { get { return GetColorByName("ShinyColorBackgroundSelected"); } }
        public TColor ShinyColorBackgroundPanel { get { return GetColorByName("ShinyColorBackgroundPanel"); } }
        public TColor ShinyColorBackgroundCard { get { return GetColorByName("ShinyColorBackgroundCard"); } }

        public TColor ShinyColorTextPrimary { get { return GetColorByName("ShinyColorTextPrimary"); } }
        public TColor ShinyColorTextSecondary { get { return GetColorByName("ShinyColorTextSecondary"); } }
        public TColor ShinyColorTextTertiary { get { return GetColorByName("ShinyColorTextTertiary"); } }
        public TColor ShinyColorTextMinusAmount { get { return GetColorByName("ShinyColorTextMinusAmount"); } }
        public TColor ShinyColorTextPlusAmount { get { return GetColorByName("ShinyColorTextPlusAmount"); } }

        public TColor ShinyColorAlternateRow { get { return GetColorByName("ShinyColorAlternateRow"); } }
        public TColor ShinyColorDivider { get { return GetColorByName("ShinyColorDivider"); } }

        public TColor ShinyColorIconSuccess { get { return GetColorByName("ShinyColorIconSuccess"); } }
        public TColor ShinyColorIconInfo { get { return GetColorByName("ShinyColorIconInfo"); } }
        public TColor ShinyColorIconWarn { get { return GetColorByName("ShinyColorIconWarn"); } }
        public TColor ShinyColorIconError { get { return GetColorByName("ShinyColorIconError"); } }

        public TColor ShinyColorInverseBackground { get { return GetColorByName("ShinyColorInverseBackground"); } }
        public TColor ShinyColorInverseText { get { return GetColorByName("ShinyColorInverseText"); } }


        /// <summary>
        /// The message colors group into back, text and icon triples for each message kind, plus
        /// text and icon for "None".
        /// </summary>
        public TColor ShinyMessageBrandingBackColor { get { return GetColorByName("ShinyMessageBrandingBackColor"); } }
        public TColor ShinyMessageBrandingTextColor { get { return GetColorByName("ShinyMessageBrandingTextColor"); } }
        public TColor ShinyMessageBrandingIconColor { get { return GetColorByName("ShinyMessageBrandingIconColor"); } }
        public TColor ShinyMessageSuccessBackColor { get { return GetColorByName("ShinyMessageSuccessBackColor"); } }
        public TColor ShinyMessageSuccessTextColor { get { return GetColorByName("ShinyMessageSuccessTextColor"); } }
        public TColor ShinyMessageSuccessIconColor { get { return GetColorByName("ShinyMessageSuccessIconColor"); } }
        public TColor ShinyMessageInfoBackColor { get { return GetColorByName("ShinyMessageInfoBackColor"); } }
        public TColor ShinyMessageInfoTextColor { get { return GetColorByName("ShinyMessageInfoTextColor"); } }
        public TColor ShinyMessageInfoIconColor { get { return GetColorByName("ShinyMessageInfoIconColor"); } }
        public TColor ShinyMessageWarnBackColor { get { return GetColorByName("ShinyMessageWarnBackColor"); } }
        public TColor ShinyMessageWarnTextColor { get { return GetColorByName("ShinyMessageWarnTextColor"); } }
        public TColor ShinyMessageWarnIconColor { get { return GetColorByName("ShinyMessageWarnIconColor"); } }
        public TColor ShinyMessageErrorBackColor { get { return GetColorByName("ShinyMessageErrorBackColor"); } }
        public TColor ShinyMessageErrorTextColor { get { return GetColorByName("ShinyMessageErrorTextColor"); } }
        public TColor ShinyMessageErrorIconColor { get { return GetColorByName("ShinyMessageErrorIconColor"); } }
        public TColor ShinyMessageNoneTextColor { get { return GetColorByName("ShinyMessageNoneTextColor"); } }
        public TColor ShinyMessageNoneIconColor { get { return GetColorByName("ShinyMessageNoneIconColor"); } }
#endregion // Theme Convenience Properties

#region Privates
        /// <summary>
        /// Returns null for a null or empty name without consulting the factory; otherwise it
        /// returns whatever the factory's LoadTheme gives, and the Singleton chain treats null as
        /// failure.
        /// </summary>
        private static AppThemeImpl _TryLoadTheme(string sThemeName)
        {
            AppThemeImpl aTheme = null;
            if (!string.IsNullOrEmpty(sThemeName))
            {
                aTheme = AppThemeFactoryImplBase.Singleton.LoadTheme(sThemeName);
            }
            return aTheme;
        }

        /// <summary>
        /// Passes the channels in R, G, B, A order to the platform-specific GetColor.
        /// </summary>
        private TColor _ConvertColor(AppThemeColor tColor)
        {
            return GetColor(tColor.R, tColor.G, tColor.B, tColor.A);
        }
#endregion // Privates
}
