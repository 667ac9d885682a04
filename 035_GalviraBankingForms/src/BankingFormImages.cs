/*
 * Loads named bundle images for banking forms, optionally tinted, and caches them by name and
 * tint. The public properties and the internal GetImage and GetTemplate methods turn a Keys value
 * into a resource name through GetImageName, then call _GetImage. _GetImage first runs
 * _CheckCacheValid, so a light/dark theme switch empties both caches before any lookup. An image
 * that fails to load is not cached, and every later request tries to load it again.
 */
using System;
using System.Collections.Generic;

using AppKit;

using Galvira.FinModel;

using Galvira.AppBase;

using Galvira.Mac;

namespace Galvira.BankingForms
{
	public static class BankingFormImages
	{
		// Names of images

		public enum Keys
		{
			OverlayMask,
			OverlayWarn,
			OverlayMaskCancel,
			OverlayCancel,
			OverlaySuccess,
			OverlaySync,

			Bluetooth,
			BluetoothConnected,
			BluetoothOff,
			BluetoothScan,

			DocketNoneIcon,
			NoneFlag
		}

		/// <summary>
		/// Keys whose resource name differs from the enum member name. Any key missing here uses
		/// its ToString() value, so Keys.Bluetooth loads "Bluetooth".
		/// </summary>
		private static Dictionary<Keys, string> g_sAlternateNames = new Dictionary<Keys, string>
		{
			{ Keys.NoneFlag, "flag_none" }
		};

		private static Dictionary<AcctStmtEntryFlag, NSImage> g_vAcctStmtImages = new Dictionary<AcctStmtEntryFlag, NSImage>();
		private static Dictionary<string, NSImage> g_vImages = new Dictionary<string, NSImage>();
		/// <summary>
		/// Theme the cached images were built for. It starts as light, so the first lookup under a
		/// dark theme clears the still-empty caches and records the dark state.
		/// </summary>
		private static bool g_sIsLightTheme = true;

		// Images

		public static NSImage Bluetooth => GetImage(Keys.Bluetooth, (NSColor)AppThemeImpl.Singleton.ShinyColorTextPrimary);
		public static NSImage BluetoothConnected => GetImage(Keys.BluetoothConnected, (NSColor)AppThemeImpl.Singleton.ShinyColorTextPrimary);
		public static NSImage BluetoothOff => GetImage(Keys.BluetoothOff, (NSColor)AppThemeImpl.Singleton.ShinyColorTextPrimary);
		public static NSImage BluetoothScan => GetImage(Keys.BluetoothScan, (NSColor)AppThemeImpl.Singleton.ShinyColorTextPrimary);
		public static NSImage DocketNoneIcon => GetImage(Keys.DocketNoneIcon);
		public static NSImage NoneFlag => GetImage(Keys.NoneFlag);

		// Private

		// -----------------------------------------------------------------------------
		// /_CheckCacheValid
		// -----------------------------------------------------------------------------
		private static void _CheckCacheValid()
		{
			// Compared against the live theme flag on every image request. Clearing before the
			// flag is updated means images built for the old theme are never returned.
			if (g_sIsLightTheme != AppTheme.Singleton.IsLightTheme)
			{
				_ClearCache();
				
				g_sIsLightTheme = AppTheme.Singleton.IsLightTheme;
			}
		}

		// -----------------------------------------------------------------------------
		// /_ClearCache
		// -----------------------------------------------------------------------------
		private static void _ClearCache()
		{
			g_vAcctStmtImages.Clear();
			g_vImages.Clear();
		}

		// -----------------------------------------------------------------------------
		// /_GetImage
		// -----------------------------------------------------------------------------
		private static NSImage _GetImage(string sName, NSColor aTint = null)
		{
			NSImage aImage = null;

			_CheckCacheValid();

			string sImageName = sName;

			// We must have the colors embedded in the key or there will be accidental tinting after the first use
			if (aTint != null)
			{
				// Example: "Bluetooth" with tint T is cached under "Bluetooth" followed by
				// T.ToString(), while the untinted lookup stays under "Bluetooth", so the two
				// entries never collide.
				sImageName += aTint?.ToString();
			}

			if (!g_vImages.TryGetValue(sImageName, out aImage))
			{
				// The resource is loaded by the plain name, without the tint suffix, and the tint
				// is applied to the loaded image afterwards.
				aImage = Image.LoadImage(sName);

				// Tint
				if ((aImage != null) && (aTint != null))
				{
					aImage = Image.TintImage(aImage, aTint);
				}

				if (aImage != null)
				{
					g_vImages.Add(sImageName, aImage);
				}
			}

			return aImage;
		}
		internal static NSImage GetImage(Keys nKey)
		{
			return _GetImage(GetImageName(nKey));
		}

		internal static NSImage GetTemplate(Keys nKey)
		{
			NSImage aImage = _GetImage(GetImageName(nKey));

			// Sets the flag on the instance held in the cache, so later GetImage calls for the
			// same key return that same flagged image.
			aImage.Template = true;
            
			return aImage;
        }
        
		internal static NSImage GetImage(Keys nKey, NSColor aColor)
		{
			return _GetImage(GetImageName(nKey), aColor);
		}

		private static string GetImageName(Keys nKey)
		{
			string sName = nKey.ToString();

			// An alternate name takes precedence over the enum member name.
			if (g_sAlternateNames.ContainsKey(nKey))
			{
				sName = g_sAlternateNames[nKey];
			}
            
			return sName;
		}

		/// <summary>
		/// Tests to ensures all key images have a valid @1x and @2x
		/// </summary>
		private static void TestAllKeys()
		{
			// Loads each key untinted and skips keys whose image cannot be loaded. For each
			// remaining key it loads the ".png" and "@2x.png" resources separately and passes each
			// to Image.TestIsValidResultion under its file name.
			foreach (Keys nKey in Enum.GetValues(typeof(Keys)))
            {
                NSImage aImage = GetImage(nKey);

				// since it will return null for an invalid name, skip those.
				if (aImage == null)
				{
					GetImageName(nKey);
					continue;
				}

                string baseName = GetImageName(nKey);
                string png1xName = baseName + ".png";
                string png2xName = baseName + "@2x.png";

                // these all should have 2x.png
                NSImage aImage1 = Image.LoadImage(png1xName);
                Image.TestIsValidResultion(png1xName, aImage1);
                NSImage aImage2 = Image.LoadImage(png2xName);
                Image.TestIsValidResultion(png2xName, aImage2);
            }
        }

    }
}
