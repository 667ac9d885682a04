/*
 * Supplies themed NSImage icons for banking views. Named images are loaded through Image.LoadImage
 * and kept in a static cache keyed by name and optional tint, and the cache is emptied whenever
 * the theme switches between light and dark. GetModelIcon turns a model object into a tinted tool
 * icon and, depending on its IconOverlay, stamps a status badge on it through the
 * CreateDarkOverlay methods. Each of those tints the base icon, then combines it with the shared
 * OverlayMask image and a badge image. Keys lists images addressed by enum value, whose file names
 * come from the enum name unless an alternate name is registered.
 */
using System;
using System.Collections.Generic;
using AppKit;
using Galvira.AppBase;
using Galvira.BankingForms;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Mac;
using Galvira.MacForms;

namespace Galvira.MacBackingShared
{
	internal static class BankingImages
	{
		/// <summary>
		/// Both dictionaries start empty; g_vImages is created by its field initializer, which runs
		/// before this body.
		/// </summary>
		static BankingImages ()
		{
			g_vAcctStmtImages = new Dictionary<AcctStmtEntryFlag, NSImage>();

			g_sAlternateNames = new Dictionary<BankingImages.Keys, string>();
		}

		/// <summary>
		/// Emptied together with g_vImages on a theme switch.
		/// </summary>
		static Dictionary<AcctStmtEntryFlag, NSImage> g_vAcctStmtImages; 
		/// <summary>
		/// Loaded images keyed by file name, with the tint's string form appended when a tint was
		/// given.
		/// </summary>
		static Dictionary<string, NSImage> g_vImages = new Dictionary<string, NSImage>();
		/// <summary>
		/// Theme lightness the cache was built for. It starts as light, so the first check under a
		/// dark theme clears the cache and records the new value.
		/// </summary>
		static bool g_sIsLightTheme = true;

		public enum Keys
		{
			LargeInfo,
		}

		static void TestAllKeys ()
		{
			foreach (Keys nKey in Enum.GetValues (typeof (Keys)))
			{
				var aName = GetImage (nKey);
				if (aName == null)
				{
					var sName = GetImageName (nKey);
					continue;
				}

				var sName1 = GetImageName (nKey);
				var sName2 = sName1 + ".png";
				var sName3 = sName1 + "@2x.png";

				var aImage1 = Image.LoadImage (sName2);
				Image.TestIsValidResultion (sName2, aImage1);

				var aImage2 = Image.LoadImage (sName3);
				Image.TestIsValidResultion (sName3, aImage2);
			}
		}

		/// <summary>
		/// Resolves the key to a file name and goes through the shared cache, so repeated calls
		/// return the same NSImage until the theme changes.
		/// </summary>
		internal static NSImage GetImage (Keys nKey)
		{
			return (_GetImage (GetImageName (nKey)));
		}

		static Dictionary<Keys, string> g_sAlternateNames;

		/// <summary>
		/// Example: Keys.LargeInfo yields "LargeInfo" unless g_sAlternateNames holds an entry for
		/// that key, which then wins.
		/// </summary>
		static string GetImageName (Keys nKey)
		{
			var sName = nKey.ToString ();
			if (g_sAlternateNames.ContainsKey (nKey))
				sName = g_sAlternateNames[nKey];
			return (sName);
		}

		#region Handling for FinModel Objects

		/// <summary>
		/// Without a tint the theme's secondary text color is used. A ghosted object gets a color
		/// halfway between the background and that tint, so it looks faded. Any overlay value not
		/// listed in the switch returns the plain tinted tool icon.
		/// </summary>
		public static NSImage GetModelIcon (ModelObject aModelObject, NSColor tTintColor = null)
		{
			if (tTintColor == null)
				tTintColor = MacTheme.Singleton.ShinyColorTextSecondary;
			// Ghosted images should use a mixture of the background color and the text secondary color
			if (aModelObject.IsGhost)
				tTintColor = MacTheme.Singleton.ShinyColorBackground.BlendedColor (0.5f, tTintColor);
			var aImage = FormIconsSourceCollection.Singleton.GetToolImage (aModelObject.IconName, tTintColor);
			switch (aModelObject.IconOverlay)
			{
			case ModelIconOverlay.Fail:
				aImage = CreateDarkOverlayFailImage (aImage, tTintColor);
				break;
			case ModelIconOverlay.Warn:
				aImage = CreateDarkOverlayWarnImage (aImage, tTintColor);
				break;
			case ModelIconOverlay.Sync:
				aImage = CreateDarkOverlaySyncImage (aImage, tTintColor);
				break;
			case ModelIconOverlay.Ok:
				// Only the success badge is recolored, with the theme's success color.
				aImage = CreateDarkOverlaySuccessImage (aImage, tTintColor, MacTheme.Singleton.ShinyColorIconSuccess);
				break;
			case ModelIconOverlay.Info:
				aImage = CreateDarkOverlayInfoImage (aImage, tTintColor);
				break;
			}
			return (aImage);
		}

		#endregion

		#region Handling for Overlays

		/// <summary>
		/// The base icon is tinted and combined with the shared mask and the warning badge; the
		/// badge itself keeps its own colors.
		/// </summary>
		public static NSImage CreateDarkOverlayWarnImage (NSImage aUIImage, NSColor aIconColor)
		{
			var aMaskImage = _GetImage ("OverlayMask");
			var aOverlayWarnImage = _GetImage ("OverlayWarn");
			return (aUIImage.TintImage (aIconColor).CombineImages (aMaskImage, aOverlayWarnImage));
		}

		public static NSImage CreateDarkOverlayInfoImage (NSImage aUIImage, NSColor aIconColor)
		{
			var aMaskImage = _GetImage ("OverlayMask");
			var aOverlayInfoImage = _GetImage ("OverlayInfo");
			return (aUIImage.TintImage (aIconColor).CombineImages (aMaskImage, aOverlayInfoImage));
		}

		/// <summary>
		/// Unlike the warn, info, sync and fail variants, cancel and success also tint the badge,
		/// with the color passed in.
		/// </summary>
		public static NSImage CreateDarkOverlayCancelImage (NSImage aUIImage, NSColor aIconColor, NSColor aCancelColor)
		{
			var aMaskImage = _GetImage ("OverlayMask");
			var aOverlayCancelImage = _GetImage ("OverlayCancel");
			var aColorImage = aUIImage.TintImage (aIconColor);
			var aTintedCancelImage = aOverlayCancelImage.TintImage (aCancelColor);
			return (aColorImage.CombineImages (aMaskImage, aTintedCancelImage));
		}

		public static NSImage CreateDarkOverlaySuccessImage (NSImage aUIImage, NSColor aIconColor, NSColor aSuccessColor)
		{
			var aMaskImage = _GetImage ("OverlayMask");
			var aOverlayWarnImage = _GetImage ("OverlaySuccess");
			var aColorImage = aUIImage.TintImage (aIconColor);
			var aTintedSuccessImage = aOverlayWarnImage.TintImage (aSuccessColor);
			return (aColorImage.CombineImages (aMaskImage, aTintedSuccessImage));
		}

		public static NSImage CreateDarkOverlaySyncImage (NSImage aUIImage, NSColor aIconColor)
		{
			var aMaskImage = _GetImage ("OverlayMask");
			var aOverlaySyncImage = _GetImage ("OverlaySync");
			return (aUIImage.TintImage (aIconColor).CombineImages (aMaskImage, aOverlaySyncImage));
		}

		public static NSImage CreateDarkOverlayFailImage (NSImage aUIImage, NSColor aIconColor)
		{
			var aMaskImage = _GetImage ("OverlayMask");
			var aOverlayFailImage = _GetImage ("OverlayFail");
			return (aUIImage.TintImage (aIconColor).CombineImages (aMaskImage, aOverlayFailImage));
		}

		#endregion

		#region Utilities

		/// <summary>
		/// The theme check runs first, so images from the previous theme are dropped before the
		/// lookup. A failed load returns null and is not cached, so the file is looked up again on
		/// the next call. Example: ("OverlayMask", null) uses the key "OverlayMask"; with a tint,
		/// the color's ToString text is appended.
		/// </summary>
		static NSImage _GetImage (string sName, NSColor aTint = null)
		{
			_CheckCacheValid ();
			NSImage aImage = null;
			var sKey = sName;
			if (aTint != null)
				sKey += aTint;
			if (!g_vImages.TryGetValue (sKey, out aImage))
			{
				aImage = Image.LoadImage (sName);
				if (aImage != null && aTint != null)
					aImage = aImage.TintImage (aTint);
				if (aImage != null)
					g_vImages.Add (sKey, aImage);
			}
			return (aImage);
		}

		static void _CheckCacheValid ()
		{
			if (g_sIsLightTheme != MacTheme.Singleton.IsLightTheme)
			{
				_ClearCache ();
				g_sIsLightTheme = MacTheme.Singleton.IsLightTheme;
			}
		}

		static void _ClearCache ()
		{
			g_vAcctStmtImages.Clear ();
			g_vImages.Clear ();
		}

		#endregion
	}
}
