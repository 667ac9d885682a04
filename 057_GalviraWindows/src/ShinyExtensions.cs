/*
 * Extension method that swaps a color's alpha for a fraction from 0 to 1 and keeps its red, green
 * and blue channels.
 */
using System;
using System.Windows.Media;

namespace Galvira.Windows
{
	/// <include file="Docs/Api.xdoc" path="Api/ShinyExtensions.ColorChangeExt/Class/*" />
	public static class ShinyExtensions
	{
		/// <include file="Docs/Api.xdoc" path="Api/ShinyExtensions.ColorChangeExt/M[@Name='ChangeAlpha(Color,Double)']/*" />
		public static Color ChangeAlpha(this Color tColor, double nAlpha)
		{
			// Both ends are allowed; anything outside 0 to 1 throws.
			if (nAlpha < 0D || nAlpha > 1D)
				throw new ArgumentOutOfRangeException("nAlpha");

			// 0.5 × 255 = 127.5, which rounds away from zero to 128.
			return Color.FromArgb((byte)Math.Round(nAlpha * 255D, MidpointRounding.AwayFromZero), tColor.R, tColor.G, tColor.B);
		}
	}
}
