/*
 * Turns the "ThemeSystem" pseudo-asset into a concrete light or dark theme file on macOS, and adds
 * a follow-system entry to the theme list. Both of these depend on an OS version check and the
 * application's effective appearance. All other work goes to the base factory.
 */
using System.Collections.Generic;

using Foundation;
using AppKit;
using CoreGraphics;

namespace Galvira.AppBase;
    public class AppThemeFactoryImpl : AppThemeFactoryImplBase
    {
        #region Singleton
            // Implemented in base class.
        #endregion // Singleton

        public override AppThemeImpl LoadTheme(string sAssetName)
        {
            // The sentinel is resolved from the stored setting, not the argument, so this path
            // never passes "ThemeSystem" on to the base class.
            if ("ThemeSystem" == sAssetName)
            {
                // Figure out which theme to load.
                sAssetName = GetSuggestedThemeAssetName();
            }
            return base.LoadTheme(sAssetName);
        }

        public override AppThemeChoice[] GetAllThemeChoices()
        {
            List<AppThemeChoice> tChoices = new List<AppThemeChoice>();
            if (SupportsFollowSystem)
            {
                // Note - add this choice first!
                tChoices.Add(AppThemeChoice.CreateSystemThemeChoice());
            }
            tChoices.AddRange(base.GetAllThemeChoices());
            return tChoices.ToArray();
        }

        public bool SupportsFollowSystem
        {
            get { return NSProcessInfo.ProcessInfo.IsOperatingSystemAtLeastVersion(new NSOperatingSystemVersion(10, 14, 0)); }
        }

        public bool IsSystemDarkTheme
        {
            get { return NSApplication.SharedApplication.EffectiveAppearance == NSAppearance.GetAppearance(NSAppearance.NameDarkAqua); }
        }

        public string GetSuggestedThemeAssetName()
        {
            string sAssetName = AppThemeSettings.ThemeAssetNameSetting;
            if (string.IsNullOrEmpty(sAssetName))
            {
                return "ThemeLight.xml";
            }
            if ("ThemeSystem" == sAssetName)
            {
                // Example: with setting "ThemeSystem" on 10.14 and a dark appearance this gives
                // "ThemeDark.xml"; on an older OS it gives "ThemeLight.xml" whatever the
                // appearance.
                if (SupportsFollowSystem && IsSystemDarkTheme)
                {
                    return "ThemeDark.xml";
                }
                else
                {
                    return "ThemeLight.xml";
                }
            }
            return sAssetName;
        }
    }
