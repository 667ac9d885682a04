using System.IO;
using System.Reflection;
using System.Drawing;
using System.Windows.Forms;

namespace Galvira.Util
{
    /// <summary>
    ///   Loads standard resources for this application.
    /// </summary>
    /// <remarks>
    ///   This class is internal to the assembly.
    /// </remarks>
    internal sealed class Resources
    {
        private static int g_nSmallIconWidth;
        private static int g_nSmallIconHeight;
        private static int g_nIconWidth;
        private static int g_nIconHeight;

        public static int SmallIconWidth
        {
            get
            {
                // Zero means not yet read; the system size is fetched on first use and then kept
                // for the process lifetime, so later display changes are not picked up.
                if (g_nSmallIconWidth == 0)
                {
                    g_nSmallIconWidth = SystemInformation.SmallIconSize.Width;
                }
                return g_nSmallIconWidth;
            }
        }

        public static int SmallIconHeight
        {
            get
            {
                if (g_nSmallIconHeight == 0)
                {
                    g_nSmallIconHeight = SystemInformation.SmallIconSize.Height;
                }
                return g_nSmallIconHeight;
            }
        }

        public static Size SmallIconSize
        {
            get
            {
                return new Size(SmallIconWidth, SmallIconHeight);
            }
        }

        public static int IconWidth
        {
            get
            {
                if (g_nIconWidth == 0)
                {
                    g_nIconWidth = SystemInformation.IconSize.Width;
                }
                return g_nIconWidth;
            }
        }

        public static int IconHeight
        {
            get
            {
                if (g_nIconHeight == 0)
                {
                    g_nIconHeight = SystemInformation.IconSize.Height;
                }
                return g_nIconHeight;
            }
        }

        public static Size IconSize
        {
            get
            {
                return new Size(IconWidth, IconHeight);
            }
        }

        /// <summary>
        ///   Gets the stream that contains the specified resource in
        ///   our executing assembly.
        /// </summary>
        /// <remarks>
        ///   If no such resource exists, the method returns null.
        /// </remarks>
        public static Stream GetStream(string sResourceName)
        {
            // Resource names are manifest names in this assembly, typically namespace plus file
            // name, such as "Galvira.Warning.ico"; the caller owns the returned stream.
            Assembly aAssembly = Assembly.GetExecutingAssembly();
            return aAssembly.GetManifestResourceStream(sResourceName);
        }

        /// <summary>
        ///   Loads the specified bitmap resource from our executing assembly,
        ///   or null if no such resource is defined.
        /// </summary>
        public static Bitmap LoadBitmap(string sResourceName)
        {
            Assembly aAssembly = Assembly.GetExecutingAssembly();
            Stream aStream = aAssembly.GetManifestResourceStream(sResourceName);
            // A missing resource yields null rather than an exception; the stream is handed to the
            // bitmap, which reads from it as needed.
            if (aStream != null)
            {
                return new Bitmap(aStream);
            }
            return null;
        }

        /// <summary>
        ///   Loads the specified icon resource with the specified size from
        ///   our executing assembly, or null if no such resource is defined.
        /// </summary>
        public static Icon LoadIcon(string sResourceName, int nWidth, int nHeight)
        {
            Assembly aAssembly = Assembly.GetExecutingAssembly();
            Stream aStream = aAssembly.GetManifestResourceStream(sResourceName);
            if (aStream != null)
            {
                // The icon constructor picks the image in the file closest to the requested size.
                return new Icon(aStream, nWidth, nHeight);
            }
            return null;
        }

        /// <summary>
        ///   Loads the specified icon resource with the large icon size from
        ///   our executing assembly, or null if no such resource is defined.
        /// </summary>
        public static Icon LoadLargeIcon(string sResourceName)
        {
            Assembly aAssembly = Assembly.GetExecutingAssembly();
            Stream aStream = aAssembly.GetManifestResourceStream(sResourceName);
            if (aStream != null)
            {
                // Uses the cached system large-icon size, so icons match other window icons.
                return new Icon(aStream, IconWidth, IconHeight);
            }
            return null;
        }

        /// <summary>
        ///   Loads the specified icon resource with the small icon size from
        ///   our executing assembly, or null if no such resource is defined.
        /// </summary>
        public static Icon LoadSmallIcon(string sResourceName)
        {
            Assembly aAssembly = Assembly.GetExecutingAssembly();
            Stream aStream = aAssembly.GetManifestResourceStream(sResourceName);
            if (aStream != null)
            {
                // Uses the cached system small-icon size, the size used for title bars and error
                // markers.
                return new Icon(aStream, SmallIconWidth, SmallIconHeight);
            }
            return null;
        }

        /// <summary>
        ///   Loads the specified icon resource from our executing assembly,
        ///   or null if no such resource is defined.
        /// </summary>
        public static Icon LoadIcon(string sResourceName)
        {
            Assembly aAssembly = Assembly.GetExecutingAssembly();
            Stream aStream = aAssembly.GetManifestResourceStream(sResourceName);
            if (aStream != null)
            {
                return new Icon(aStream);
            }
            return null;
        }
    }
}
