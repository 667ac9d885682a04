/*
 * Tints a bitmap by using it as an opacity mask over a rectangle filled with one solid color, so
 * the image's alpha decides where the tint shows and its own colors are dropped.
 * GetTintedUIElement returns that rectangle for direct display. GetTintedImage lays the same
 * rectangle out and renders it into a new bitmap with the source's pixel size and DPI. Both public
 * methods return null for a null image.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace Galvira.Windows
{
	/// <include file="Docs/Api.xdoc" path="Api/ShinyBitmap/Class/*" />
	public static class ShinyBitmap
	{
		//--- Tinting --------------------------------------------------------------

		/// <include file="Docs/Api.xdoc" path="Api/ShinyBitmap/M[@Name='GetTintedImage(BitmapSource,Color)']/*" />
		public static BitmapSource GetTintedImage(BitmapSource aImage, Color tTintColor)
		{
			if (aImage != null)
			{
				aImage = _TintImage(aImage, tTintColor);
			}

			return aImage;
		}

		/// <include file="Docs/Api.xdoc" path="Api/ShinyBitmap/M[@Name='GetTintedUIElement(BitmapSource,Color)']/*" />
		public static UIElement GetTintedUIElement(BitmapSource aImage, Color tTintColor)
		{
			UIElement aElement = null;

			if (aImage != null)
			{
				aElement = _GetTintedUIElement(aImage, tTintColor);
			}

			return aElement;
		}

		// Create a Tinted UIElement
		static UIElement _GetTintedUIElement(ImageSource aImage, Color tTintColor)
		{
			// Width and Height are ImageSource sizes in device-independent units, not pixels, so a
			// 32-pixel bitmap at 192 DPI gives a 16-unit rectangle.
			return new Rectangle()
			{
				HorizontalAlignment = HorizontalAlignment.Left,
				VerticalAlignment = VerticalAlignment.Top,
				Width = aImage.Width,
				Height = aImage.Height,
				SnapsToDevicePixels = true,
				Fill = new SolidColorBrush(tTintColor),
				OpacityMask = new ImageBrush(aImage)
			};
		}

		// Create a tinted copy of the input image
		static BitmapSource _TintImage(BitmapSource aImage, Color tColor)
		{
			// Passing the source's pixel size and DPI makes the output keep the source's
			// resolution: 32×32 pixels at 192 DPI stays 32×32 at 192 DPI.
			return _RenderImage(
				aImage, 
				tColor, 
				aImage.PixelWidth, 
				aImage.PixelHeight, 
				aImage.DpiX, 
				aImage.DpiY);
		}

		// Render a tinted image into  a new RenderTargetBitmap
		static BitmapSource _RenderImage(
			ImageSource aImage, 
			Color tColor,
			int nTargetPixelWidth, 
			int nTargetPixelHeight,
			double nTargetDpiX,
			double nTargetDpiY)
		{
			UIElement aElement = _GetTintedUIElement(aImage, tColor);

			Size aImageSize = new Size(
				aImage.Width,
				aImage.Height);

			// Measure and Arrange give the rectangle a size before Render, because an element that
			// was never laid out has no size to draw.
			aElement.Measure(aImageSize);
			aElement.Arrange(new Rect(aImageSize));

			// Pbgra32 is the pixel format RenderTargetBitmap works with.
			var aTargetBitmap = new RenderTargetBitmap(
				nTargetPixelWidth,
				nTargetPixelHeight,
			    nTargetDpiX,
                nTargetDpiY,
				PixelFormats.Pbgra32);

			aTargetBitmap.Render(aElement);

			return aTargetBitmap;

        }
	}
}
