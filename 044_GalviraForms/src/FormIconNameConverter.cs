/*
 * Turns an icon name bound from XAML into an image through the shared FormImageSources lookup. A
 * non-string, null or empty value yields null. Conversion is one-way, and ConvertBack always
 * returns null.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace Galvira.Forms
{
	[ValueConversion(typeof(String), typeof(ImageSource))]
	public class FormIconNameConverter : System.Windows.Data.IValueConverter
	{ 
		//***************************
		public object Convert(object aValue, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		//***************************
		{
			object aResult = null;

			string sIconName = aValue as string;
			if (!string.IsNullOrEmpty(sIconName))
			{
				aResult = FormImageSources.Singleton.GetImageSource(sIconName);
			}

			return aResult;
		}

		
		//***************************
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		//***************************
		{
			return null; 
		}
	}
}
