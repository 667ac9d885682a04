/*
 * Image library backed by a zip asset. The constructor copies the named asset into the cache
 * directory, picks a resolution name from the screen density, and hands both to the base class. It
 * then maps that name back to a density that ReadImage sets as InDensity on every decoded bitmap,
 * so Android can scale the images relative to the display. LoadDrawable wraps a loaded bitmap in a
 * BitmapDrawable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;

using Galvira.AppBase;
using Galvira.SubFS.Net;

namespace Galvira.Forms
{
    /// <summary>
    /// The Android image library which cache the images in an ethereal ZipFS.
    /// </summary>
    public class FormImageLibraryImpl : FormImageLibrary<Android.Graphics.Bitmap>
    {
        /// <summary>Constructs with zip file path.</summary>
        public FormImageLibraryImpl(string sFileName, Context aContext)
            : base(_CopyAssetToFile(aContext, sFileName), _GetResolutionName(aContext))
        {
            // The resolution name chosen during construction is mapped back to a density value for
            // ReadImage.
            m_aContext = aContext;
            switch (ResolutionName)
            {
                case RES_MDPI:
                    m_nImageDensity = DisplayMetricsDensity.Medium;
                    break;
                case RES_HDPI:
                    m_nImageDensity = DisplayMetricsDensity.High;
                    break;
                case RES_XHDPI:
                    m_nImageDensity = DisplayMetricsDensity.Xhigh;
                    break;
                case RES_XXHDPI:
                    m_nImageDensity = DisplayMetricsDensity.Xxhigh;
                    break;
            }
        }
        
        /// <summary>Creates an Android Drawable from image.</summary>
        public Drawable LoadDrawable(string sImageName)
        {
            Bitmap aImage = LoadImage(sImageName);
            if (aImage != null)
            {
                // Passing the context's Resources gives the drawable the display's density for
                // scaling.
                BitmapDrawable aImageDrawable = new BitmapDrawable(m_aContext.Resources, aImage);
                return aImageDrawable;
            }

            return null;
        }

        /// <summary>Gets the resolution DPI.</summary>
        public override int ResolutionDPI { get { return GetResolutionDPI(160); } }

        /// <summary>Reads the image from the stream.</summary>
        public override Bitmap ReadImage(Stream aStream)
        {
            BitmapFactory.Options aOptions = new BitmapFactory.Options();
            // InDensity tells BitmapFactory which density the stored images were drawn for.
            aOptions.InDensity = (int)m_nImageDensity;

            var aImage = BitmapFactory.DecodeStream(aStream, null, aOptions);
            return aImage;
        }

        /// <summary>Copies asset to local file.</summary>
        private static string _CopyAssetToFile(Context aContext, string sAssetName)
        {
            // The copy is named after the asset inside the cache directory. File.Create truncates
            // any earlier copy, so each construction rewrites it.
            string sImageFile = System.IO.Path.Combine(aContext.CacheDir.AbsolutePath, sAssetName);

            // copy images
            Stream aStream = App.Singleton.OpenAsset(sAssetName);
            Stream aOut = File.Create(sImageFile);
            aStream.CopyTo(aOut);
            aOut.Close();
            aStream.Close();

            return sImageFile;
        }

        private static string _GetResolutionName(Context aContext)
        {
            // The density is compared with thresholds from highest to lowest. Above xhigh gives
            // xxhdpi, above high gives xhdpi, above medium gives hdpi, and above low gives mdpi.
            // For example, 420 dpi maps to xxhdpi and 240 dpi maps to hdpi.
            var aDensity = aContext.Resources.DisplayMetrics.DensityDpi;

            string sResolutionName = null;

            if (aDensity > DisplayMetricsDensity.Xhigh)
            {
                sResolutionName = RES_XXHDPI;
            }
            else if (aDensity > DisplayMetricsDensity.High)
            {
                sResolutionName = RES_XHDPI;
            }
            else if (aDensity > DisplayMetricsDensity.Medium)
            {
                sResolutionName = RES_HDPI;
            }
            else if (aDensity > DisplayMetricsDensity.Low)
            {
                sResolutionName = RES_MDPI;
            }
            else if (aDensity == DisplayMetricsDensity.Low)
            {
                sResolutionName = RES_HDPI;
            }
            else
            {
                sResolutionName = RES_MDPI;
            }

            return sResolutionName;
        }

        //-------------------------------------------------------------------------------------
        // private fields

        private readonly Context m_aContext;
        private DisplayMetricsDensity m_nImageDensity;
    }
}
