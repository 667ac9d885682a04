/*
 * Static NSImage helpers that load bundle images, draw new images offscreen by locking focus on a
 * fresh NSImage, drawing into it and unlocking, and derive images by tinting, layering, cropping,
 * scaling, rendering text or a filled circle. Several helpers chain: LoadImage with a tint color
 * calls TintImage, CenterSquare crops with Crop and then scales with Resize, and
 * ResizeMaintainingAspectRatio ends in Resize. Several return the input unchanged, or null, when
 * the input is null or has an empty size, instead of throwing.
 */
using System;
using CoreGraphics;
using AppKit;
using Foundation;
using AppBase = Galvira.AppBase;

namespace Galvira.Mac
{
	/// <summary>
	/// Helper class for working with NSImage.
	/// </summary>
	public static class Image
	{
		public static NSImage TintImage (NSImage aImage, NSColor aColor)
		{
			// bail if there's nothing to do
			if (aImage == null)
				return null;
			if (aColor == null)
				return aImage;

			NSImage aTintedImage = new NSImage (aImage.Size);

			// bail if the image size is bogus
			if (aImage.Size == CGSize.Empty)
				return aImage;

			// The source is drawn first. SourceAtop then fills the whole rect with aColor only
			// where the source already has pixels, so transparent areas stay transparent and
			// opaque areas take the tint while keeping their alpha.
			aTintedImage.LockFocus ();
			aImage.Draw(new CGRect(CGPoint.Empty, aImage.Size));
			aColor.SetFill();

			NSGraphics.RectFill(new CGRect(CGPoint.Empty, aImage.Size), NSCompositingOperation.SourceAtop);
			aTintedImage.UnlockFocus ();

			return aTintedImage;
		}

		public static NSImage CombineImages(NSImage aBaseImage, NSImage aMaskImage, NSImage aOverlayImage = null)
		{
			// The output takes the base image's size. Mask and overlay are drawn at the origin at
			// their own sizes, in that order, so each later layer is painted over the earlier
			// ones.
			NSImage aCombinedImage = new NSImage (aBaseImage.Size);

			// bail if the image size is bogus
			if (aCombinedImage.Size == CGSize.Empty)
				return aCombinedImage;

			aCombinedImage.LockFocus ();

			aBaseImage.Draw (new CGRect(CGPoint.Empty, aBaseImage.Size));

			aMaskImage.Draw(new CGRect(CGPoint.Empty, aMaskImage.Size));

			if (aOverlayImage != null)
				aOverlayImage.Draw(new CGRect(CGPoint.Empty, aOverlayImage.Size));
			
			aCombinedImage.UnlockFocus ();

			return aCombinedImage;
		}

		public static NSImage LoadImage(string sName)
		{
			// When no resource of that name is found, an empty zero-size NSImage is returned
			// instead of null.
			string sPath = NSBundle.MainBundle.PathForImageResource (sName);

			if (string.IsNullOrEmpty (sPath))
				return new NSImage();

			return new NSImage (sPath);
		}

		public static bool TestIsValidResultion(string sImageName, NSImage aImage)
		{
			NSImageRep[] aReps = aImage.Representations ();

			if (aReps == null || aReps.Length == 0)
				return false;

			// Only the first representation is checked. The image passes when its pixel width is a
			// whole multiple of its point width: 200 px over 100 pt passes, while 150 px over 100
			// pt fails.
			NSImageRep aImageRep = aImage.Representations () [0];

			if (aImageRep.PixelsWide % aImageRep.Size.Width != 0)
				return false;

			return true;			
		}

		public static NSImage LoadImage(string sName, NSColor aTintColor)
		{
			NSImage aImage = LoadImage (sName);

			if (aImage != null)
				aImage = TintImage (aImage, aTintColor);
			
			return aImage;
		}

		public static NSData ToJpeg(NSImage aSourceImage)
		{
			// Encodes through a bitmap representation of the image's CGImage, with an empty
			// property dictionary so the JPEG encoder uses its defaults.
			var data = new NSBitmapImageRep(aSourceImage.CGImage).RepresentationUsingTypeProperties(NSBitmapImageFileType.Jpeg, new NSDictionary());
			return data;
		}

		public static NSImage CenterSquare(NSImage aSourceImage, nfloat nSideLength)
		{
			// Unless both sides already equal nSideLength, the longer side is cut to the shorter
			// one around the center and the square is scaled to nSideLength. For example, 300x200
			// with side 100 gives nX = 50, a crop of (50,0,200,200), then a resize to 100x100. A
			// square of another size is cropped whole and only scaled.
			int nX = 0, nY = 0;
			int cx = (int)aSourceImage.Size.Width, cy = (int)aSourceImage.Size.Height;

			if (cx != nSideLength || cy != nSideLength)
			{
				if (cx > cy) {
					nX = (cx - cy) / 2;
					cx = cy;
				} else if (cx < cy) {
					nY = (cy - cx) / 2;
					cy = cx; 
				}

				return Resize (Crop (aSourceImage, new CGRect (nX, nY, cx, cy)), new CGSize (nSideLength, nSideLength));
			}

			return aSourceImage;
		}

		public static NSImage Crop(NSImage aImage, CGRect aRect)
		{
			// bail if there's nothing to do
			if (aImage == null || aImage.Size == CGSize.Empty)
				return aImage;

			NSImage aCroppedImage = new NSImage (aRect.Size);

			aCroppedImage.LockFocus();

			// Draws the aRect region of the source at the origin of a canvas sized to aRect, so
			// the result holds just that region, copied at full opacity.
			aImage.Draw (CGPoint.Empty, aRect, NSCompositingOperation.Copy, 1);

			aCroppedImage.UnlockFocus();

			return aCroppedImage;
		}

		public static NSImage Resize(NSImage aSourceImage, CGSize aTargetSize)
		{
			// bail if there's nothing to do
			if (aSourceImage == null)
				return null;
			if (aSourceImage == null || aSourceImage.Size == CGSize.Empty)
				return aSourceImage;

			NSImage newImage = new NSImage(aSourceImage.CGImage, aTargetSize);

			return newImage;
		}

		public static NSImage Clone(NSImage aImage)
		{
			if (aImage == null)
				return null;

			NSImage aNewImage = new NSImage(aImage.CGImage, aImage.Size);

			return aNewImage;
		}

		public static NSImage ResizeMaintainingAspectRatio(NSImage aImage, CGSize aTargetSize)
		{
			// bail if there's nothing to do
			if (aImage == null)
				return null;

			// The larger ratio is used, so the result covers the target in both directions and may
			// exceed it in one; sizes are floored. For example, 200x100 into 100x100 gives ratios
			// 0.5 and 1, so 1 is used and the result stays 200x100.
			nfloat fWidthRatio = aTargetSize.Width / aImage.Size.Width;
			nfloat fHeightRatio = aTargetSize.Height / aImage.Size.Height;

			CGSize aNewSize;
			if (fWidthRatio > fHeightRatio)
				aNewSize = new CGSize(Math.Floor(aImage.Size.Width * fWidthRatio), Math.Floor(aImage.Size.Height * fWidthRatio));
			else
				aNewSize = new CGSize(Math.Floor(aImage.Size.Width * fHeightRatio), Math.Floor(aImage.Size.Height * fHeightRatio));

			return Resize (aImage, aNewSize);
		}

		public static NSImage TextToImage (string sText, NSFont aFont, NSColor aColor)
		{
			// bail if there's nothing to do
			if (string.IsNullOrEmpty (sText))
				return null;

			var vAttrs = NSDictionary.FromObjectsAndKeys(new NSObject[] {aFont, aColor,},
				new NSObject[] {NSStringAttributeKey.Font, NSStringAttributeKey.ForegroundColor});
			var nsString = new NSString(sText);
			// The text is measured in a 9999x9999 box with the same attributes later used to draw
			// it, so the image is sized to the text's bounding rect.
			var stringSize = nsString.BoundingRectWithSize(new CGSize(9999, 9999), NSStringDrawingOptions.UsesLineFragmentOrigin, vAttrs);
			var imageBounds = new CGRect(0, 0, stringSize.Size.Width, stringSize.Size.Height);

			var newImage = new NSImage(stringSize.Size);
			newImage.LockFocus();

			var currentContext = NSGraphicsContext.CurrentContext;		
			currentContext.ImageInterpolation = NSImageInterpolation.Medium;

			nsString.DrawInRect(imageBounds, vAttrs);
			newImage.UnlockFocus();

			return newImage;
		}

		public static NSImage CreateColorCircle(CGSize aSize, NSColor aColor, NSColor aBackgroundColor = null)
		{
			// Without an explicit background, the color comes from the theme singleton, which must
			// be an AppThemeImplBase<NSColor> for this cast to succeed.
			if (aBackgroundColor == null)
				aBackgroundColor = ((AppBase.AppThemeImplBase<NSColor>)AppBase.AppThemeImplBase<NSColor>.Singleton).ShinyColorBackground;

			NSImage aPushPin = new NSImage(new CGSize(aSize.Width, aSize.Height));
			CGRect aBounds = new CGRect(0, 0, aSize.Width, aSize.Height);
			// The inner ellipse is inset one point on every side, so the background shows as a
			// one-point ring; for a 20x20 size the inner rect is (1,1,18,18).
			CGRect rect2 = new CGRect(1, 1, aSize.Width - 2, aSize.Height - 2);
			aPushPin.LockFocusFlipped(true);
			CGContext gctx2 = NSGraphicsContext.CurrentContext.GraphicsPort;
			gctx2.SetFillColor(aBackgroundColor.CGColor);
			gctx2.FillEllipseInRect(aBounds);
			NSColor.White.Set();
			gctx2.SetFillColor(aColor.CGColor);
			gctx2.FillEllipseInRect(rect2);
			aPushPin.UnlockFocus();

			return aPushPin;
		}

		public static NSImage LoadTemplate(string sName)
		{
			NSImage aImage = Galvira.Mac.Image.LoadImage(sName);
			// As a template image, AppKit colors it by its alpha to suit the context it is shown
			// in.
			if (aImage != null)
				aImage.Template = true;
			return aImage;
		}
	}
}
