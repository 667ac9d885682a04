/*
 * Encodes text as a QR code with ZXing and renders the resulting bit matrix into an NSImage at one
 * point per cell, with dark cells black and light cells white. Empty content yields null.
 */
using ZXing;
using ZXing.QrCode;
using ZXing.Common;
using AppKit;
using CoreGraphics;

namespace Galvira.Mac
{
	/// <summary>
	/// Helper class for creating QR codes.
	/// </summary>
	public static class QRCode
	{
		public static NSImage CreateQRImage (string sQRContents, CoreGraphics.CGSize aSize)
		{
			if (string.IsNullOrEmpty (sQRContents))
				return null;

			// The requested size goes to the encoder, which sets the matrix dimensions; the
			// rendered image then takes the matrix's width and height.
			BitMatrix matrix = new QRCodeWriter ().encode (sQRContents, BarcodeFormat.QR_CODE, (int)aSize.Width, (int)aSize.Height);
			MacBitmapRenderer aBitmapRenderer = new MacBitmapRenderer ();

			return aBitmapRenderer.Render (matrix, BarcodeFormat.QR_CODE, sQRContents);
		}
	}

	public class MacBitmapRenderer : ZXing.Rendering.IBarcodeRenderer<NSImage>
	{	
		public NSImage Render (ZXing.Common.BitMatrix matrix, ZXing.BarcodeFormat format, string content)
		{
			return Render (matrix, format, content, new ZXing.Common.EncodingOptions ());
		}
		
		public NSImage Render (ZXing.Common.BitMatrix matrix, ZXing.BarcodeFormat format, string content, ZXing.Common.EncodingOptions options)
		{
			NSImage image = new NSImage (new CGSize (matrix.Width, matrix.Height));
			// Flipped focus puts y = 0 at the top, so matrix rows are drawn top-down in matrix
			// order.
			image.LockFocusFlipped (true);
			CGColor BlackColor = new CGColor (0f, 0f, 0f);
			CGColor WhiteColor = new CGColor (1f, 1f, 1f);
			for (int x=0; x<matrix.Width; x++) 
			{
				for (int y=0; y<matrix.Height; y++) 
				{	
					CGContext context = NSGraphicsContext.CurrentContext.GraphicsPort;
					context.SetFillColor (matrix[x, y] ? BlackColor : WhiteColor);
					context.FillRect (new CGRect (x, y, 1.0f, 1.0f));
				}
			}
			image.UnlockFocus ();
			return image;
		}
	}
}
