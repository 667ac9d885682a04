/*
 * Markup extension that lets a XAML size follow the theme's font scale. It hands a fixed size to
 * the theme singleton's ScaleToFontScale and returns the result as a double.
 */
using System;
using System.Windows.Markup;
using System.Windows.Media;
using Galvira.AppBase;

namespace Galvira.Windows
{
	/// <include file="Docs/Api.xdoc" path="Api/ShinyScaleDoubleExtension/Class/*" />
	[ContentProperty("Size")]
    [MarkupExtensionReturnType(typeof(double))]
    public class ShinyScaleDoubleExtension : MarkupExtension
	{
		/// <include file="Docs/Api.xdoc" path="Api/ShinyScaleDoubleExtension/M[@Name='ctor']/*" />
		public ShinyScaleDoubleExtension()
		{
		}

		/// <include file="Docs/Api.xdoc" path="Api/ShinyScaleDoubleExtension/M[@Name='ctor(Double)']/*" />
		public ShinyScaleDoubleExtension(double nSize)
        {
            // The parameterless constructor leaves Size at 0 until XAML sets it.
            Size = nSize;
        }

        /// <include file="Docs/Api.xdoc" path="Api/ShinyScaleDoubleExtension/P[@Name='Size']/*" />
        public double Size { get; set; }

        /// <include file="Docs/Api.xdoc" path="Api/ShinyScaleDoubleExtension/M[@Name='ProvideValue(IServiceProvider)']/*" />
        public override object ProvideValue(IServiceProvider aServiceProvider)
        {
            // A markup extension's value is computed when the XAML is loaded, so a later change to
            // the font scale does not update elements already built.
            return AppThemeImplBase<Color>.Singleton.ScaleToFontScale(Size);
        }
    }
}
