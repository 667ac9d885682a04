/*
 * Markup extension that returns the size, as a double, of a named theme font. Its static GetFont
 * holds the name rules that the font family and weight extensions share. When the theme has no
 * font of that name, ProvideValue uses the default size for "ShinyFontNormal" at the theme's font
 * scale.
 */
using System;
using System.Windows.Markup;
using System.Windows.Media;
using Galvira.AppBase;

namespace Galvira.Windows
{
	/// <include file="Docs/Api.xdoc" path="Api/ShinyFontSizeExtension/Class/*" />
	[ContentProperty("FontName")]
    [MarkupExtensionReturnType(typeof(double))]
    public class ShinyFontSizeExtension : MarkupExtension
	{
		/// <include file="Docs/Api.xdoc" path="Api/ShinyFontSizeExtension/M[@Name='.ctor']/*" />
		public ShinyFontSizeExtension()
		{
        }

        /// <include file="Docs/Api.xdoc" path="Api/ShinyFontSizeExtension/M[@Name='.ctor(String)']/*" />
        public ShinyFontSizeExtension(string sShinyFontName)
        {
            FontName = sShinyFontName;
        }

        /// <include file="Docs/Api.xdoc" path="Api/ShinyFontSizeExtension/P[@Name='FontName']/*" />
        public string FontName { get; set; }

        /// <include file="Docs/Api.xdoc" path="Api/ShinyFontSizeExtension/M[@Name='ProvideValue(IServiceProvider)']/*" />
        public override object ProvideValue(IServiceProvider aServiceProvider)
        {
			// GetFont may return null, and this branch handles that.
			AppThemeFont tFont = GetFont(FontName);
			if (tFont != null)
			{
				return tFont.FontSize;
			}
			else
			{
				// Used when the name matches no theme font, so XAML still gets a usable size that
				// follows the theme's FontScale.
				return AppThemeFont.GetDefaultFontSize("ShinyFontNormal", AppThemeImplBase<Color>.Singleton.FontScale);
			}
        }

        /// <include file="Docs/Api.xdoc" path="Api/ShinyFontSizeExtension/M[@Name='GetFont(String)']/*" />
        public static AppThemeFont GetFont(string sShinyFontName)
        {
            // A null or empty name means the normal font.
            if (string.IsNullOrEmpty(sShinyFontName))
            {
                sShinyFontName = "ShinyFontNormal";
            }
            // The prefix is added when missing, so "Heading" and "ShinyFontHeading" look up the
            // same entry; the check is case-sensitive.
            if (!sShinyFontName.StartsWith("ShinyFont"))
            {
                sShinyFontName = "ShinyFont" + sShinyFontName;
            }
			
			// Retrieve the font by its name
			return AppThemeImplBase<Color>.Singleton.GetFontByName(sShinyFontName);
        }
    }
}
