/*
 * Encodes a string as a QR code with ZXing and renders the resulting bit matrix into an NSImage.
 * CreateQRImage asks the writer for a matrix of the requested size. MacBitmapRenderer then paints
 * each matrix cell as one point.
 */
using AppKit;
using CoreGraphics;
using ZXing;
using ZXing.Common;
using ZXing.QrCode.Internal;
using ZXing.QrCode;

namespace Galvira.Mac
{
	public static class QRCode
	{
		public static NSImage CreateQRImage(string sQRContents, CGSize aSize)
		{
			if (string.IsNullOrEmpty(sQRContents))
			{
				return null;
			}
			
			// An empty string returns null before the encoder is called.
			BitMatrix aMatrix = new QRCodeWriter().encode(sQRContents, BarcodeFormat.QR_CODE, (int)aSize.Width, (int)aSize.Height);
			MacBitmapRenderer aRender = new MacBitmapRenderer();
			return aRender.Render(aMatrix, BarcodeFormat.QR_CODE, sQRContents);
		}
	}
	
	
	public class MacBitmapRenderer : ZXing.Rendering.IBarcodeRenderer<AppKit.NSImage>
	{
		public NSImage Render(BitMatrix matrix, BarcodeFormat format, string content)
		{
			return Render(matrix, format, content, new EncodingOptions());
		}

		public NSImage Render(BitMatrix matrix, BarcodeFormat format, string content, EncodingOptions options)
		{
			var image = new NSImage(new CGSize(matrix.Width, matrix.Height));
			// Flipped focus puts y = 0 at the top, so matrix row 0 becomes the image's top row.
			image.LockFocusFlipped(true);
			CGColor aForegroundColor = new CGColor(0.0f, 0.0f, 0.0f);
			CGColor aBackgroundColor = new CGColor(1.0f, 1.0f, 1.0f);
			for (int x = 0; x < matrix.Width; x++)
			{
				for (int y = 0; y < matrix.Height; y++)
				{
					CGContext aContext = NSGraphicsContext.CurrentContext.GraphicsPort;
					// Set cells are drawn black and clear cells white, as 1x1 point rects, so the
					// image size equals the matrix size.
					aContext.SetFillColor(matrix[x, y] ? aForegroundColor : aBackgroundColor);
					aContext.FillRect(new CGRect(x, y, 1, 1));
				}
			}
			
			image.UnlockFocus();
			
			return image;
		}
	}

}
