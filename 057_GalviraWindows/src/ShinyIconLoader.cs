using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Galvira.Windows
{
	/// <summary>
	/// Static helpers that return a BitmapSource for an icon, picking the frame closest to the
	/// requested height at the current display scale. They return null when the source is null or
	/// unrecognized. nWidth is accepted but selection goes by height alone.
	/// </summary>
	public static class ShinyIconLoader
	{
		public static BitmapSource LoadIconFromUri(Uri aResourceUri, int nWidth, int nHeight)
		{
			BitmapSource aBitmapSource = null;
			if (aResourceUri != null)
			{
				//	Test for file extension to determine if it is an icon or something else. 
				// We can't just create the BitmapSource as an icon, since it throws an InvalidCastException
				// if created with a file name that isn't an icon. We also can't directly create a BitmapImage
				// anyway because it will throw an exception if created with an icon because it only uses the
				// first icon in the file.
				String sFileExt = Path.GetExtension(aResourceUri.AbsoluteUri);
				// The match is exact and case-sensitive. Only lowercase ".ico" and ".png" load;
				// any other extension returns null.
				if (sFileExt == ".ico")
				{
					BitmapDecoder aDecoder = new IconBitmapDecoder(aResourceUri,
												BitmapCreateOptions.None, BitmapCacheOption.Default);
					aBitmapSource = _SelectIcon((IconBitmapDecoder)aDecoder, nHeight);
				}
				else if (sFileExt == ".png")
				{
					BitmapDecoder aDecoder = new PngBitmapDecoder(aResourceUri,
												BitmapCreateOptions.None, BitmapCacheOption.Default);
					// A PNG carries one image, so no size selection or DPI reset is done here.
					aBitmapSource = aDecoder.Frames[0];
				}
			}

			return aBitmapSource;
		}

		public static BitmapSource LoadIconFromStream(Stream aIconStream, int nWidth, int nHeight)
		{
			BitmapSource aBitmapSource = null;
			if (aIconStream != null)
			{
				BitmapDecoder aDecoder = new IconBitmapDecoder(aIconStream, BitmapCreateOptions.None, BitmapCacheOption.Default);
				aBitmapSource = _SelectIcon((IconBitmapDecoder)aDecoder, nHeight);
			}

			return aBitmapSource;
		}

		public static BitmapSource LoadIconFromFile(String sIconFileName, int nWidth, int nHeight)
		{
			BitmapSource aBitmapSource = null;
			if (sIconFileName != null)
			{
				try
				{
					var aFileStream = new FileStream(sIconFileName, FileMode.Open, FileAccess.Read);
					aBitmapSource = LoadIconFromStream(aFileStream, nWidth, nHeight);
				}
				catch (FileNotFoundException)
				{
				}
			}

			return aBitmapSource;
		}

		public static BitmapSource LoadIconFromManifestResource(Assembly aAssembly, String sIconResourceName,
													int nWidth, int nHeight)
		{
			BitmapSource aBitmapSource = null;
			if (sIconResourceName != null)
			{
				Stream aIconStream = aAssembly.GetManifestResourceStream(sIconResourceName);
				aBitmapSource = LoadIconFromStream(aIconStream, nWidth, nHeight);
			}

			return aBitmapSource;
		}

		/// <summary>
		/// An exact height match wins. Otherwise the smallest frame taller than the target wins,
		/// and failing that the tallest frame below it. Example with frames 16, 32 and 48 and a
		/// target of 24: 32 is chosen.
		/// </summary>
		private static BitmapSource _SelectIcon(IconBitmapDecoder aIconDecoder, int nHeight)
		{
			BitmapFrame aIconFrame = null;

			int nFrames = aIconDecoder.Frames.Count;

			//	Find current system DPI for comparison below. CodeProject article recommends constructing
			// application window to determine this but that requires actually showing the window.
			Graphics aGraphics = Graphics.FromHwnd(IntPtr.Zero);						// Get "desktop" context.
			double nSystemDpiX = aGraphics.DpiX;
			double nSystemDpiY = aGraphics.DpiY;
			aGraphics.Dispose();
			double nScaleFactorX = nSystemDpiX / 96.0;
			double nScaleFactorY = nSystemDpiY / 96.0;
			// The first presentation source's device transform, when one exists, overrides the GDI
			// figure. The GDI figure is only the fallback when no window has been created yet.
			foreach (PresentationSource aPresentationSource in PresentationSource.CurrentSources)	// Ignore all but first.
			{
				nScaleFactorX = aPresentationSource.CompositionTarget.TransformToDevice.M11;
				nScaleFactorY = aPresentationSource.CompositionTarget.TransformToDevice.M22;
				break;
			}

			// The target becomes device pixels. At 144 DPI the scale is 144 / 96 = 1.5, so a
			// requested 16 becomes 24.
			nHeight = (int)Math.Round(nHeight * nScaleFactorY);

			//	Select from frames the one matching the height, otherwise the closest one.
			if (nFrames > 0)
			{
				aIconFrame = aIconDecoder.Frames[0];
				for (int nFrame = 1; nFrame < nFrames; nFrame++)
				{
					BitmapFrame aNextFrame = aIconDecoder.Frames[nFrame];
					int nPixelHeight = aNextFrame.PixelHeight;
					if (nPixelHeight == nHeight)
					{
						aIconFrame = aNextFrame;
						break;
					}
					else if (nPixelHeight < nHeight && aIconFrame.PixelHeight < nHeight)
					{
						if (nPixelHeight > aIconFrame.PixelHeight)
						{
							aIconFrame = aNextFrame;
						}
					}
					else if (nPixelHeight > nHeight)
					{
						if ((nPixelHeight < aIconFrame.PixelHeight) || (aIconFrame.PixelHeight < nHeight))
						{
							aIconFrame = aNextFrame;
						}
					}
				}
			}

			//	If we had to scale the dpi set reset it to system dpi.
			if ((aIconFrame.DpiX != nSystemDpiX) || (aIconFrame.DpiY != nSystemDpiY))
			{
				int nPixelWidth = aIconFrame.PixelWidth;
				int nPixelHeight = aIconFrame.PixelHeight;
				// Rows are rounded up to whole bytes. A 16-pixel-wide 32 bpp frame gives (512 + 7)
				// / 8 = 64 bytes.
				int nStride = (aIconFrame.Format.BitsPerPixel * nPixelWidth + 7) / 8;
				byte[] aPixelData = new byte[nStride * nPixelHeight];
				aIconFrame.CopyPixels(aPixelData, nStride, 0);

				// Stamping the system DPI makes WPF draw the pixels one to one. For example, 24 px
				// at 144 DPI is 24 × 96 / 144 = 16 units.
				return BitmapSource.Create(nPixelWidth, nPixelHeight, nSystemDpiX, nSystemDpiY,
											aIconFrame.Format, aIconFrame.Palette, aPixelData, nStride);
			}

			return aIconFrame;
		}
	}
}
