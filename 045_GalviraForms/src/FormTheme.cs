/*
 * Gathers fonts and colors shared by the form views. The base family comes from the 12-point
 * system font. The plain fonts are created once when the type is initialized, while the bold fonts
 * and theme colors are looked up again on every property read.
 */
using AppKit;
using Galvira.AppBase;

namespace Galvira.Forms
{
	public static class FormTheme
	{
		public static readonly string FONTNAME = NSFont.SystemFontOfSize (12).FamilyName;
		public static readonly NSFont ReadOnlyTextSmall = NSFont.FromFontName (FONTNAME, 12);
		public static readonly NSFont ReadOnlyText = NSFont.FromFontName (FONTNAME, 13);
		public static readonly NSFont ReadTextLarge = NSFont.FromFontName (FONTNAME, 20);

		public static NSFont ReadTextLargeBold { get { return NSFontManager.SharedFontManager.FontWithFamily (FONTNAME, NSFontTraitMask.Bold, 0, 20); } }
		public static NSFont ReadOnlyBoldTextSmall { get { return NSFontManager.SharedFontManager.FontWithFamily (FONTNAME, NSFontTraitMask.Bold, 0, 12); } }
		public static NSFont ReadOnlyBoldText { get { return NSFontManager.SharedFontManager.FontWithFamily (FONTNAME, NSFontTraitMask.Bold, 0, 13); } }
		/// <summary>
		/// Falls back to the 12-point system font when Courier New cannot be loaded.
		/// </summary>
		public static NSFont MonoSpacedFont { get { return NSFont.FromFontName ("Courier New", 12) ?? NSFont.SystemFontOfSize (12); } } //Courier is standard

		public static NSColor BackgroundGray { get { return AppThemeImpl.Singleton.ShinyColorBackground; } }
		public static NSColor ComponentColorEnabled { get { return AppThemeImpl.Singleton.GetColorByName ("ShinyColorBackgroundControl"); } }
		public static NSColor ComponentColorDisabled { get { return AppThemeImpl.Singleton.ShinyColorBackground; } }
	}
}
