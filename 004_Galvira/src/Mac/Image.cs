/*
 * Loads, tints, crops, resizes, combines and encodes AppKit images, and draws text, colour circles
 * and template images into new ones. Most drawing methods create a blank NSImage of the target
 * size, lock focus on it, draw into it, unlock focus and return it. The resizing helpers first
 * work out a target size and then hand it to Resize. The string loaders build on
 * LoadImage(string), which looks the name up in the main bundle.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using Galvira.AppBase;

namespace Galvira.Mac
{

	public static class Image
	{

		/// <summary>
		/// Returns null for a null image and the image itself when there is no colour or its size
		/// is empty; otherwise it returns a new image.
		/// </summary>
		public static NSImage TintImage(NSImage aImage, NSColor aColor)
		{
			if (aImage == null)
			{
				return null;
			}
			
			if (aColor == null)
			{
				return aImage;
			}
			
			NSImage aReturnImage = new NSImage(aImage.Size);

			if (aImage.Size == CGSize.Empty)
			{
				return aImage;
			}
			
			// The original is drawn first, then the fill uses SourceAtop, so the colour covers
			// only the pixels the drawing left opaque and transparent areas stay clear.
			aReturnImage.LockFocus();
			aImage.Draw(new CGRect(CGPoint.Empty, aImage.Size));
			aColor.SetFill();
			NSGraphics.RectFill(new CGRect(CGPoint.Empty, aImage.Size), NSCompositingOperation.SourceAtop);
			aReturnImage.UnlockFocus();

			return aReturnImage;
		}


		/// <summary>
		/// Draws the base, then the mask, then the overlay, each at the origin at its own size, so
		/// later images cover earlier ones. With neither mask nor overlay it returns the base image
		/// itself.
		/// </summary>
		public static NSImage CombineImages(NSImage aBaseImage, NSImage aMaskImage, NSImage aOverlayImage = null)
		{
			NSImage aCombinedImage = new NSImage(aBaseImage.Size);

			if (aMaskImage == null && aOverlayImage == null)
			{
				return aBaseImage;
			}
			
			// An empty base size returns the new empty image, not the base.
			if (aCombinedImage.Size == CGSize.Empty)
			{
				return aCombinedImage;
			}

			aCombinedImage.LockFocus();
			aBaseImage.Draw(new CGRect(CGPoint.Empty, aBaseImage.Size));
			if (aMaskImage != null) {
				aMaskImage.Draw(new CGRect(CGPoint.Empty, aMaskImage.Size));
			}
			if(aOverlayImage != null) {
				aOverlayImage.Draw(new CGRect(CGPoint.Empty, aOverlayImage.Size));
			}
			aCombinedImage.UnlockFocus();

			return aCombinedImage;
		}


		/// <summary>
		/// A resource missing from the main bundle gives an empty image rather than null, so
		/// callers receive an image whose size is empty.
		/// </summary>
		public static NSImage LoadImage(string sName)
		{
			string sLocalPath = NSBundle.MainBundle.PathForImageResource(sName);
			if (string.IsNullOrEmpty(sLocalPath))
			{
				// Return an empty image
				return new NSImage();
			}
			else
			{
				return new NSImage(sLocalPath);
			}
		}
		
		/// <summary>
		/// Checks whether the pixel width of the first representation is a whole multiple of its
		/// point width. For example, 64 px at 32 pt gives 64 % 32 = 0 and is valid, while 48 px at
		/// 32 pt leaves 16 and is not.
		/// </summary>
		public static bool TestIsValidResultion(string sImageName, NSImage aImage)
		{
			NSImageRep[] aRepresentations = aImage.Representations();
			if (aRepresentations == null || aRepresentations.Length == 0)
			{
				return false;
			}
			
			NSImageRep aNSRep = aImage.Representations()[0];
			
			bool bValid = (aNSRep.PixelsWide % aNSRep.Size.Width) == 0;
			
			return bValid;
		}
		
		public static NSImage LoadImage(string sName, NSColor aTintColor)
		{
			// When the resource is missing, the empty image passes through TintImage unchanged
			// because its size is empty.
			NSImage aImage = LoadImage(sName);
			if (aImage != null)
			{
				aImage = TintImage(aImage, aTintColor);
			}
			return aImage;
		}



		/// <summary>
		/// Converts the source Image file and converts it to a JPEG file 
		/// </summary>
		public static NSData ToJpeg(NSImage aSourceImage)
		{
			// Encodes through a bitmap representation of the image's CGImage and passes no JPEG
			// properties.
			NSBitmapImageRep aImageRep = new NSBitmapImageRep(aSourceImage.CGImage);
			return aImageRep.RepresentationUsingTypeProperties(NSBitmapImageFileType.Jpeg, new NSDictionary());
		}

		
		/// <summary>
		/// Crops the centred largest square and scales it to nSideLength. For example, 300x200 with
		/// a side of 100 gives nCropX = 50 and crop rect (50,0,200,200), which is then resized to
		/// 100x100. An image already exactly nSideLength square is returned as is. A square of
		/// another size is only resized. Sizes are truncated to int.
		/// </summary>
		public static NSImage CenterSquare(NSImage aSourceImage, nfloat nSideLength)
		{
			int nCropX = 0;
			int nCropY = 0;
			int nSideX = (int)aSourceImage.Size.Width;
			int nSideY = (int)aSourceImage.Size.Height;
			if(nSideX != nSideLength || nSideY != nSideLength) {
				if (nSideX > nSideY)
				{
					nCropX = (nSideX - nSideY) / 2;
					nSideX = nSideY;
				}
				else if (nSideX < nSideY)
				{
					nCropY = (nSideY - nSideX) /2;
					nSideY = nSideX;
				}
				return Resize(Crop(aSourceImage, new CGRect(nCropX, nCropY, (nfloat)nSideX, (nfloat)nSideY)), new CGSize(nSideLength, nSideLength));
			}
			else {
				return aSourceImage;
			}
		}


		public static NSImage Crop(NSImage aImage, CGRect aRect)
		{
			if (aImage == null || aImage.Size == CGSize.Empty)
			{
				return aImage;
			}
			
			NSImage aReturnImage = new NSImage(aRect.Size);
			aReturnImage.LockFocus();
			// aRect is the source region, drawn at the new image's origin with Copy at full
			// opacity, so that region fills the result.
			aImage.Draw(CGPoint.Empty, aRect, NSCompositingOperation.Copy, 1.0f);
			aReturnImage.UnlockFocus();
			return aReturnImage;
		}


		public static NSImage Resize(NSImage aSourceImage, CGSize aTargetSize)
		{
			if (aSourceImage == null)
			{
				return null;
			}
			
			if (aSourceImage == null || aSourceImage.Size == CGSize.Empty)
			{
				return aSourceImage;
			}

			// Builds a new image from the source's CGImage with the target size.
			return new NSImage(aSourceImage.CGImage, aTargetSize);
		}


		public static NSImage Clone(NSImage aImage)
		{
			if (aImage == null)
			{
				return null;
			}

			return new NSImage(aImage.CGImage, aImage.Size);
		}


		public static NSImage ResizeMaintainingAspectRatio(NSImage aImage, CGSize aTargetSize)
		{
			if (aImage == null)
			{
				return null;
			}

			// The else branch uses the height ratio whenever it is not smaller, so the larger
			// ratio always wins and the result covers the target. For example, 200x100 into
			// 100x100 gives ratios 0.5 and 1, so the result is 200x100. Sizes are floored.
			nfloat nDeltaWidth = aTargetSize.Width / aImage.Size.Width;
			nfloat nDeltaHeight = aTargetSize.Height / aImage.Size.Height;
			
			CGSize aTargetResized;
			if (nDeltaWidth > nDeltaHeight)
			{
				aTargetResized = new CGSize((Math.Floor((double)(aImage.Size.Width * nDeltaWidth))), (Math.Floor((double)(aImage.Size.Height * nDeltaWidth))));
			}
			else
			{
				aTargetResized = new CGSize((Math.Floor((double)(aImage.Size.Width * nDeltaHeight))), (Math.Floor((double)(aImage.Size.Height * nDeltaHeight))));
			}
			
			return Resize(aImage, aTargetResized);
		}


		public static NSImage ResizeToHeight(NSImage aImage, nfloat aTargetHeight)
		{
			if (aImage == null)
			{
				return null;
			}

			nfloat nDeltaHeight = aTargetHeight / aImage.Size.Height;
				
			// For example, 300x200 at height 50 gives a ratio of 0.25, so the result is 75x50.
			CGSize aTargetResized = new CGSize((Math.Floor((double)(aImage.Size.Width * nDeltaHeight))), (Math.Floor((double)(aImage.Size.Height * nDeltaHeight))));
			
			return Resize(aImage, aTargetResized);
		}


		public static NSImage TextToImage(string sText, NSFont aFont, NSColor aColor)
		{
			if (string.IsNullOrEmpty(sText))
			{
				return null;
			}
			
			NSDictionary aColorAttributes = NSDictionary.FromObjectsAndKeys( new NSObject[] { aFont, aColor },	
																  			 new NSObject[] { NSStringAttributeKey.Font, NSStringAttributeKey.ForegroundColor });
			
			NSString aReturnText = new NSString(sText);
			
			// Measures the text with its font against a 9999x9999 bound, and the image is then
			// sized exactly to that measured rectangle.
			CGRect aSize = aReturnText.BoundingRectWithSize(new CGSize(9999,9999), NSStringDrawingOptions.UsesLineFragmentOrigin, aColorAttributes);

			CGRect aDrawAtSize = new CGRect(0, 0, aSize.Size.Width, aSize.Size.Height);
			
			NSImage aImage = new NSImage(aSize.Size);
			aImage.LockFocus();

			NSGraphicsContext.CurrentContext.ImageInterpolation = NSImageInterpolation.Medium;

			aReturnText.DrawInRect(aDrawAtSize, aColorAttributes);
			aImage.UnlockFocus();

			return aImage;
		}
		
		
		
		public static NSImage CreateColorCircle(CGSize aSize, NSColor aColor, NSColor aBackgroundColor = null)
		{
			if (aBackgroundColor == null)
			{
				// With no background given, the colour comes from the app theme singleton, which
				// must exist by then.
				aBackgroundColor = ((AppThemeImplBase<NSColor>)AppThemeImplBase<NSColor>.Singleton).ShinyColorBackground;
			}
			
			NSImage aColoredCircle = new NSImage(new CGSize(aSize.Width, aSize.Height));
			CGRect aCircleRect1 = new CGRect(0, 0, aSize.Width, aSize.Height);
			// The inner circle is inset 1 point on each side, so the background shows as a 1-point
			// ring. For example, 20x20 gives an inner rect of (1,1,18,18).
			CGRect aCircleRect2 = new CGRect(1, 1, aSize.Width - 2, aSize.Height - 2);
			aColoredCircle.LockFocusFlipped(true);
			CGContext aContext = NSGraphicsContext.CurrentContext.GraphicsPort;
			aContext.SetFillColor(aBackgroundColor.CGColor);
			aContext.FillEllipseInRect(aCircleRect1);
			NSColor.White.Set();
			aContext.SetFillColor(aColor.CGColor);
			aContext.FillEllipseInRect(aCircleRect2);
			aColoredCircle.UnlockFocus();
			
			return aColoredCircle;
		}	
		
		
		public static NSImage LoadTemplate(string sName)
		{
			NSImage aLoadedImage = LoadImage(sName);
			if (aLoadedImage != null)
			{
				// A template image is drawn by AppKit from its alpha channel, so its own colours
				// are not used.
				aLoadedImage.Template = true;
			}
			return aLoadedImage;
		}

	}

}
