using System;
using System.Windows;
using System.Windows.Markup;
using Galvira.AppBase;

namespace Galvira.Windows
{
	/// <include file="Docs/Api.xdoc" path="Api/ShinyFontWeightExtension/Class/*" />
	[ContentProperty("FontName")]
    [MarkupExtensionReturnType(typeof(FontWeight))]
    public class ShinyFontWeightExtension : MarkupExtension
	{
		/// <include file="Docs/Api.xdoc" path="Api/ShinyFontWeightExtension/M[@Name='.ctor']/*" />
		public ShinyFontWeightExtension()
		{
        }

        /// <include file="Docs/Api.xdoc" path="Api/ShinyFontWeightExtension/M[@Name='.ctor(String)']/*" />
        public ShinyFontWeightExtension(string sShinyFontName)
        {
            FontName = sShinyFontName;
        }

        /// <include file="Docs/Api.xdoc" path="Api/ShinyFontWeightExtension/P[@Name='FontName']/*" />
        public string FontName { get; set; }

        /// <include file="Docs/Api.xdoc" path="Api/ShinyFontWeightExtension/M[@Name='ProvideValue(IServiceProvider)']/*" />
        public override object ProvideValue(IServiceProvider aServiceProvider)
        {
            // Retrieve values from the named font
            var tFont = ShinyFontSizeExtension.GetFont(FontName);
            if (tFont != null)
            {
                // FontWeight holds an OpenType weight, 1 to 999, e.g. 400 normal and 700 bold.
                return FontWeight.FromOpenTypeWeight(tFont.FontWeight);
            }
            // No such font style -- revert to normal font weight
            return FontWeight.FromOpenTypeWeight(AppThemeFont.GetDefaultFontWeight("ShinyFontNormal"));
        }
    }
}
