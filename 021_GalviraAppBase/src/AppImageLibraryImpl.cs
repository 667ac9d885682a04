/*
 * Mac implementation of the image library that decodes entries into NSImage and sizes them in
 * points for the main screen's backing scale factor.
 */
using System;
using System.IO;
using System.Drawing;

using Galvira.AppBase;


namespace Galvira.AppBase
	{
	public class AppImageLibraryImpl : AppImageLibrary<AppKit.NSImage>
		{
		//  --------------------------------------------------------------------
		public AppImageLibraryImpl(string sFileName, string sResolutionName, nfloat nScreenScale, bool fMonochrome) 
			: base(sFileName, sResolutionName, fMonochrome)
			{
			m_nScreenScale = nScreenScale;
			}

		//  --------------------------------------------------------------------
		public static AppImageLibraryImpl CreateImageLibray(String sFileName, bool fMonochrome)
			{
			String sResolutionName = AppImageLibrary<AppKit.NSImage>.RES_MDPI;
			// Factors below 2 pick mdpi, below 3 xhdpi and below 4 xxhdpi; a factor of 4 or more
			// matches no branch and keeps mdpi. The raw factor, not the chosen bucket, is passed
			// on as the screen scale.
			if (AppKit.NSScreen.MainScreen.BackingScaleFactor < 2)
				sResolutionName = AppImageLibrary<AppKit.NSImage>.RES_MDPI;
			else if (AppKit.NSScreen.MainScreen.BackingScaleFactor < 3)
				sResolutionName = AppImageLibrary<AppKit.NSImage>.RES_XHDPI;
			else if (AppKit.NSScreen.MainScreen.BackingScaleFactor < 4)
				sResolutionName = AppImageLibrary<AppKit.NSImage>.RES_XXHDPI;
			return new AppImageLibraryImpl(sFileName, sResolutionName, 
				AppKit.NSScreen.MainScreen.BackingScaleFactor, fMonochrome);
			}

		//  --------------------------------------------------------------------
		public override int ResolutionDPI
			{
			get
				{
				// 72 is the base for mdpi, so xhdpi reports 144 and xxhdpi 216.
				return GetResolutionDPI(72);
				}
			}

		//  --------------------------------------------------------------------
		public override AppKit.NSImage ReadImage(Stream aStream)
			{
			var aImage = AppKit.NSImage.FromStream(aStream);
			AppKit.NSImageRep imageRep = aImage.Representations()[0];
			// Sets the point size to pixels divided by the screen scale, so a 200×100 pixel image
			// on a factor-2 screen draws as 100×50 points; only the first representation is
			// adjusted.
			imageRep.Size = new CoreGraphics.CGSize((nfloat)imageRep.PixelsWide / m_nScreenScale, (nfloat)imageRep.PixelsHigh / m_nScreenScale);
			return aImage;
			}

		//  --------------------------------------------------------------------
		private nfloat					m_nScreenScale;

		//  --------------------------------------------------------------------
		}
	}
