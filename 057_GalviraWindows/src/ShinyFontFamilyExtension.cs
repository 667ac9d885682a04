/*
 * Markup extension that resolves a theme font name to a new FontFamily, using the same name lookup
 * as the font size extension.
 */
using System;
using System.Windows.Markup;
using System.Windows.Media;
using Galvira.AppBase;

namespace Galvira.Windows
{
    /// <include file="Docs/Api.xdoc" path="Api/ShinyFontFamilyExtension/Class/*" />
    [ContentProperty("FontName")]
    [MarkupExtensionReturnType(typeof(FontFamily))]
    internal class ShinyFontFamilyExtension : MarkupExtension
    {
        /// <include file="Docs/Api.xdoc" path="Api/ShinyFontFamilyExtension/M[@Name='.ctor']/*" />
        public ShinyFontFamilyExtension()
        {
		}

        /// <include file="Docs/Api.xdoc" path="Api/ShinyFontFamilyExtension/M[@Name='.ctor(String)']/*" />
        public ShinyFontFamilyExtension(string sShinyFontName)
        {
            FontName = sShinyFontName;
		}

		/// <include file="Docs/Api.xdoc" path="Api/ShinyFontFamilyExtension/P[@Name='FontName']/*" />
		public string FontName { get; set; }

		/// <include file="Docs/Api.xdoc" path="Api/ShinyFontFamilyExtension/M[@Name='ProvideValue(IServiceProvider)']/*" />
		public override object ProvideValue(IServiceProvider aServiceProvider)
        {
            // Tries three sources in order. First the named font's family, then the theme's
            // FontFamily when the font is missing or its family is null. An empty family string
            // does not pass on to the theme and goes straight to "Segoe UI" below.
            string sFontFamilyName = ShinyFontSizeExtension.GetFont(FontName)?.FontFamily ?? AppThemeImplBase<Color>.Singleton.FontFamily;
            if (string.IsNullOrEmpty(sFontFamilyName))
            {
                sFontFamilyName = "Segoe UI";
            }
            // Each evaluation builds a new FontFamily object.
            return new FontFamily(sFontFamilyName);
        }
    }
}
