/*
 * Markup extension that turns a theme color name into a Color through the app theme singleton. It
 * can also blend that color by a Fade factor toward black in a light theme or toward white in a
 * dark one. Both constructors set Fade to 1, which leaves the color unchanged. GetColor is static
 * so it can be called directly, as ShinyBrushExtension does.
 */
using System;
using System.Windows.Markup;
using System.Windows.Media;
using Galvira.AppBase;

namespace Galvira.Windows
{
	/// <include file="Docs/Api.xdoc" path="Api/ShinyColorExtension/Class/*" />
	[ContentProperty("ColorName")]
    [MarkupExtensionReturnType(typeof(Color))]
    public class ShinyColorExtension : MarkupExtension
	{
		/// <include file="Docs/Api.xdoc" path="Api/ShinyColorExtension/M[@Name='.ctor']/*" />
		public ShinyColorExtension()
		{
            Fade = 1;
        }

        /// <include file="Docs/Api.xdoc" path="Api/ShinyColorExtension/M[@Name='.ctor(String)']/*" />
        public ShinyColorExtension(string sShinyColorName)
        {
            ColorName = sShinyColorName;
            Fade = 1;
        }

        /// <include file="Docs/Api.xdoc" path="Api/ShinyColorExtension/P[@Name='ColorName']/*" />
        public string ColorName { get; set; }

        /// <include file="Docs/Api.xdoc" path="Api/ShinyColorExtension/P[@Name='Fade']/*" />
        public double Fade { get; set; }

        /// <include file="Docs/Api.xdoc" path="Api/ShinyColorExtension/M[@Name='ProvideValue(IServiceProvider)']/*" />
        public override object ProvideValue(IServiceProvider aServiceProvider)
        {
            return GetColor(ColorName, Fade);
        }

		/// <include file="Docs/Api.xdoc" path="Api/ShinyColorExtension/M[@Name='GetColor(String,Double)']/*" />
		public static Color GetColor(string sColorName, double nFade = 1.0)
		{
			const string PREFIX = "ShinyColor";
			const string DEFAULTCOLORNAME = PREFIX + "TextPrimary";

			// Only null falls back to the default; an empty string becomes just "ShinyColor".
			string sSanitizedColorName = sColorName ?? DEFAULTCOLORNAME;
            // The check is case-sensitive, so "Accent" and "ShinyColorAccent" find the same entry,
            // while "shinyColorAccent" gains a second prefix.
            if (!sSanitizedColorName.StartsWith(PREFIX))
            {
                // Prefix with "ShinyColor"
                sSanitizedColorName = PREFIX + sSanitizedColorName;
            }
            
            Color tBaseColor = AppThemeImplBase<Color>.Singleton.GetColorByName(sSanitizedColorName);

            // A Fade of 1 or more returns the theme color untouched.
            if (nFade < 1)
            {
                double nR = tBaseColor.R;
                double nG = tBaseColor.G;
                double nB = tBaseColor.B;

                // With a channel of 100 and Fade 0.5, a light theme gives 100 × 0.5 = 50, while a
                // dark theme gives 255 − 155 × 0.5 = 177.5.
                if (AppThemeImplBase<Color>.Singleton.IsLightTheme)
                {
                    // (light theme)
                    nR *= nFade;
                    nG *= nFade;
                    nB *= nFade;
                }
                else
                {
                    // (dark theme)
                    nR = 255 - (255 - nR) * nFade;
                    nG = 255 - (255 - nG) * nFade;
                    nB = 255 - (255 - nB) * nFade;
                }

                // The byte cast truncates, so 177.5 becomes 177. FromRgb sets alpha to 255, so a
                // faded color is always opaque.
                tBaseColor = Color.FromRgb((byte) nR, (byte) nG, (byte) nB);
            }

            return tBaseColor;
        }
	}
}
