/*
 * Mac theme that turns theme colors and fonts into NSColor and NSFont values. Colors come from the
 * base class by name, with fallbacks for missing or transparent ones. Fonts are system fonts sized
 * and weighted from the theme's font entries, and NSColorExtentions dims colors for disabled
 * states.
 */
using System;

using Galvira.AppBase;


namespace Galvira.AppBase
	{
	public class AppThemeImpl : AppThemeImplBase<AppKit.NSColor>
		{
		public AppThemeImpl()
			{
			}

		public AppKit.NSColor ShinyColorMacNavigationSelection
			{
			get
				{
				// Falls back to the window background color when the theme has no such color.
				return _GetColorByName(COLORNAME_MACSHINYCOLORNAVIGATIONSELECTION, AppKit.NSColor.WindowBackground);
				}
			}

		protected override AppKit.NSColor GetColor(byte r, byte g, byte b, byte a)
			{
			// Bytes are scaled to 0–1, so 128 becomes about 0.502 and 255 becomes 1.
			return AppKit.NSColor.FromDeviceRgba(_GetComponent(r), _GetComponent(g), _GetComponent(b), _GetComponent(a));
			}

		private AppKit.NSColor _GetColorByName(string sColorName, AppKit.NSColor aDefault)
			{
			AppKit.NSColor aColor = GetColorByName(sColorName);
			if (aColor == AppKit.NSColor.Clear)
				aColor = aDefault;
			return aColor;
			}

		public AppKit.NSColor GetColorByName(string name, AppKit.NSColor defaultColor)
			{
			AppKit.NSColor color = GetColorByName(name);
			// A null or fully transparent color counts as missing and yields the default.
			if (color == null || color.AlphaComponent == 0)
				{
				return defaultColor;
				}

			return color;
			}

		public void SetFont(AppKit.NSControl aControl, AppThemeFonts nAppThemeFont)
			{
			AppKit.NSFont aFont = GetFont(nAppThemeFont);
			aControl.Font = aFont;
			}

		public AppKit.NSFont GetFont(AppThemeFonts nAppThemeFont)
			{
			AppThemeFont aThemeFont = GetAppThemeFont(nAppThemeFont);
			nfloat nNSWeight = ConvertWeight(aThemeFont.FontWeight);
			// System font at the theme size, with the numeric weight mapped by ConvertWeight; the
			// overload below takes an NSFontWeight directly instead.
			return AppKit.NSFont.SystemFontOfSize((nfloat)aThemeFont.FontSize, nNSWeight);
			}

		public AppKit.NSFont GetFont(AppThemeFonts nAppThemeFont, nfloat nNSWeight)
			{
			return AppKit.NSFont.SystemFontOfSize((nfloat)GetAppThemeFont(nAppThemeFont).FontSize, nNSWeight);
			}

		public int GetLineHeight(AppKit.NSFont aFont)
			{
			var layoutManager = new AppKit.NSLayoutManager();
			// A new layout manager is made on each call, and the default line height is rounded up
			// to an integer.
			return (int)Math.Ceiling(layoutManager.GetDefaultLineHeight(aFont));
			}

		public int GetLineHeight(AppThemeFonts nAppThemeFont)
			{
			var aFont = GetFont(nAppThemeFont);
			var layoutManager = new AppKit.NSLayoutManager();
			return (int)Math.Ceiling(layoutManager.GetDefaultLineHeight(aFont));
			}

		public nfloat ConvertWeight(int nOpenWeight)
			{
			// Buckets the numeric weight by upper bound: 450 gives Medium, 700 gives Bold, and
			// anything above 800 gives Black.
			if (nOpenWeight <= 100)
				return AppKit.NSFontWeight.UltraLight;
			
			if (nOpenWeight <= 200)
				return AppKit.NSFontWeight.Light;
		
			if (nOpenWeight <= 300)
				return AppKit.NSFontWeight.Thin;
		
			if (nOpenWeight <= 400)
				return AppKit.NSFontWeight.Regular;
		
			if (nOpenWeight <= 500)
				return AppKit.NSFontWeight.Medium;
		
			if (nOpenWeight <= 600)
				return AppKit.NSFontWeight.Semibold;
		
			if (nOpenWeight <= 700)
				return AppKit.NSFontWeight.Bold;
		
			if (nOpenWeight <= 800)
				return AppKit.NSFontWeight.Heavy;
		
			return AppKit.NSFontWeight.Black;
			}

		private static float _GetComponent(byte nComponent)
			{
			return (float)nComponent / 255.0f;
			}

		public const String COLORNAME_MACSHINYCOLORNAVIGATIONSELECTION	= "ShinyColorMacNavigationSelection";

		}

		public static class NSColorExtentions
			{
			public static AppKit.NSColor ThemeDisabled(this AppKit.NSColor aColor)
				{
				// Low alphas are halved and others set to 0.4, so alpha 0.3 becomes 0.15 and 0.8
				// becomes 0.4.
				if (aColor.AlphaComponent < 0.5)
					return aColor.ColorWithAlphaComponent(aColor.AlphaComponent * 0.5f);
				else
					return aColor.ColorWithAlphaComponent(0.4f);
				}

			public static AppKit.NSColor ThemeExtraDisabled(this AppKit.NSColor aColor)
				{
				// Same rule with stronger dimming: 0.3 becomes 0.06, and anything from 0.5 up
				// becomes 0.2.
				if (aColor.AlphaComponent < 0.5)
					return aColor.ColorWithAlphaComponent(aColor.AlphaComponent * 0.2f);
				else
					return aColor.ColorWithAlphaComponent(0.2f);
				}
			}
	}
