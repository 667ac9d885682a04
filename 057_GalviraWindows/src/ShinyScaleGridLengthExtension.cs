/*
 * A XAML markup extension that turns a number into a pixel GridLength scaled through
 * AppTheme.Singleton.ScaleToFontScale, so grid rows and columns follow the app's font scale.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using Galvira.AppBase;

namespace Galvira.Windows
{
	[ContentProperty("Length")]
	[MarkupExtensionReturnType(typeof(GridLength))]
	public class ShinyScaleGridLengthExtension : MarkupExtension
	{
		public ShinyScaleGridLengthExtension()
		{
		}

		public ShinyScaleGridLengthExtension(double nLength)
		{
			Length = nLength;
		}

		public Double Length { get; set; }

		public override object ProvideValue(IServiceProvider aServiceProvider)
		{
			// Scaling happens once, when the XAML is loaded; later changes to the scale do not
			// update the value.
			return new GridLength(AppTheme.Singleton.ScaleToFontScale(Length));
		}
	}
}
