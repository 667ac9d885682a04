using System;
using System.Windows.Markup;
using System.Windows.Media;

namespace Galvira.Windows
{
	/// <include file="Docs/Api.xdoc" path="Api/ShinyBrushExtension/Class/*" />
	[ContentProperty("ColorName")]
    [MarkupExtensionReturnType(typeof(Brush))]
    public class ShinyBrushExtension : MarkupExtension
	{
		/// <include file="Docs/Api.xdoc" path="Api/ShinyBrushExtension/M[@Name='.ctor']/*" />
		public ShinyBrushExtension()
		{
            Fade = 1;
        }

        /// <include file="Docs/Api.xdoc" path="Api/ShinyBrushExtension/M[@Name='.ctor(String)']/*" />
        public ShinyBrushExtension(string sShinyColorName)
        {
            ColorName = sShinyColorName;
            // Both constructors set Fade to 1; a Fade of 0 turns the color fully black in a light
            // theme or fully white in a dark one.
            Fade = 1;
        }

        /// <include file="Docs/Api.xdoc" path="Api/ShinyBrushExtension/P[@Name='ColorName']/*" />
        public string ColorName { get; set; }

        /// <include file="Docs/Api.xdoc" path="Api/ShinyBrushExtension/P[@Name='Fade']/*" />
        public double Fade { get; set; }

        /// <include file="Docs/Api.xdoc" path="Api/ShinyBrushExtension/M[@Name='ProvideValue(IServiceProvider)']/*" />
        public override object ProvideValue(IServiceProvider aServiceProvider)
        {
            return GetBrush(ColorName, Fade);
        }

        /// <include file="Docs/Api.xdoc" path="Api/ShinyBrushExtension/M[@Name='GetBrush(String,Double)']/*" />
        public static Brush GetBrush(string sColorName, double nFade = 1.0)
        {
            // Naming and fading rules are those of ShinyColorExtension.GetColor.
            Color tColor = ShinyColorExtension.GetColor(sColorName, nFade);
            // A new unfrozen brush is created on every call, so callers never share an instance.
            return new SolidColorBrush(tColor);
        }
    }
}
