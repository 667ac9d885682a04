using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;


namespace Galvira.Util
{
	/// <summary>
	/// This class contains helper methods for loading a bitmap or icon from an assembly 
	/// resource. The size of an icon to load can be determined with the static
	/// members of this class.
	/// </summary>
	internal sealed class Resources
	{
		#region Fields

		/// <summary>
		/// Each size is cached on first read; zero marks "not yet read" and triggers a query of
		/// SystemInformation.
		/// </summary>
		private static int g_nSmallIconWidth;
		private static int g_nSmallIconHeight;

		/// <summary>
		/// Large icon sizes are cached separately from the small ones, using the same
		/// zero-means-unread rule.
		/// </summary>
		private static int g_nIconWidth;
		private static int g_nIconHeight;

		#endregion


		#region Public Properties

		/// <summary>
		/// Gets the width of a small icon.
		/// </summary>
		/// <value>The width of a small icon in pixels.</value>
		public static int SmallIconWidth 
		{
			get 
			{
				// If the system ever reported zero, this check would keep querying on every read,
				// which is harmless.
				if (g_nSmallIconWidth == 0)
				{
					g_nSmallIconWidth = SystemInformation.SmallIconSize.Width;
				}
				return g_nSmallIconWidth;
			}
		}

		/// <summary>
		/// Gets the height of a small icon.
		/// </summary>
		/// <value>The height of a small icon in pixels.</value>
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

		/// <summary>
		/// Gets the size of a small icon.
		/// </summary>
		/// <value>The size of a small icon in pixels.</value>
		public static Size SmallIconSize 
		{
			get 
			{
				// Built from the two cached getters, so both dimensions are read lazily before the
				// Size is formed.
				return new Size(SmallIconWidth, SmallIconHeight);
			}
		}

		/// <summary>
		/// Gets the width of an icon.
		/// </summary>
		/// <value>The width of an icon in pixels.</value>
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

		/// <summary>
		/// Gets the height of an icon.
		/// </summary>
		/// <value>The height of an icon in pixels.</value>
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

		/// <summary>
		/// Gets the size of an icon.
		/// </summary>
		/// <value>The size of the icon in pixels.</value>
		public static Size IconSize
		{
			get
			{
				return new Size(IconWidth, IconHeight);
			}
		}

		#endregion


		#region Public Methods

		/// <summary>
		/// Opens an assembly resource stream.
		/// </summary>
		/// <param name="sResourceName">The name of the assembly resource.</param>
		/// <returns>A stream of the assembly resource.</returns>
		public static Stream GetStream(string sResourceName)
		{
			// Returns null when no resource has this name; callers must check before reading.
			return Assembly.GetExecutingAssembly().GetManifestResourceStream(sResourceName);
		}

		/// <summary>
		/// Loads a bitmap from the specified assembly resource
		/// </summary>
		/// <param name="sResourceName">A string containing the name of the assembly resource.</param>
		/// <returns>A bitmap instance loaded from the resource.</returns>
		public static Bitmap LoadBitmap(string sResourceName)
		{
			// Resource names are looked up in the executing assembly only, so resources in other
			// assemblies are never found here.
			Stream aBitmapStream = Assembly.GetExecutingAssembly().
				GetManifestResourceStream(sResourceName);

			// A missing resource yields null instead of an exception, so callers must handle a
			// null bitmap.
			if (aBitmapStream != null)
			{
				// GDI+ requires the stream to stay open for the Bitmap's lifetime, so it is not
				// disposed here.
				return new Bitmap(aBitmapStream);
			}
			return null;
		}

		/// <summary>
		/// Loads an icon from the specified assembly resource.
		/// </summary>
		/// <param name="sResourceName">A string containing the name of the assembly resource.</param>
		/// <param name="nWidth">The width of the icon to load.</param>
		/// <param name="nHeight">The height of the icon to load.</param>
		/// <returns>An icon instance loaded from the resource.</returns>
		public static Icon LoadIcon(string sResourceName, int nWidth, int nHeight)
		{
			// The width and height pick the closest image the icon file contains, for example 24
			// by 24.
			Stream aIconStream = Assembly.GetExecutingAssembly().
				GetManifestResourceStream(sResourceName);

			// Null is returned for a missing resource, so chaining ToBitmap on the result throws
			// NullReferenceException.
			if (aIconStream != null)
			{
				return new Icon(aIconStream, nWidth, nHeight);
			}
			return null;
		}

		/// <summary>
		/// Loads an icon, scaled to the standard large icon size, from the specified 
		/// assembly resource.
		/// </summary>
		/// <param name="sResourceName">A string containing the name of the assembly resource.</param>
		/// <returns>An icon instance loaded from the resource.</returns>
		public static Icon LoadLargeIcon(string sResourceName)
		{
			Stream aIconStream = Assembly.GetExecutingAssembly().
				GetManifestResourceStream(sResourceName);

			if (aIconStream != null)
			{
				// The size follows the system's large icon setting, which is often 32 by 32 pixels
				// and grows with display scaling.
				return new Icon(aIconStream, IconWidth, IconHeight);
			}
			return null;
		}

		/// <summary>
		/// Loads an icon, scaled to the standard small icon size, from the specified  
		/// assembly resource.
		/// </summary>
		/// <param name="sResourceName">A string containing the name of the assembly resource.</param>
		/// <returns>An icon instance loaded from the resource.</returns>
		public static Icon LoadSmallIcon(string sResourceName)
		{
			Stream aIconStream = Assembly.GetExecutingAssembly().
				GetManifestResourceStream(sResourceName);

			if (aIconStream != null)
			{
				// The size follows the system's small icon setting, which is often 16 by 16
				// pixels.
				return new Icon(aIconStream, SmallIconWidth, SmallIconHeight);
			}
			return null;
		}

		/// <summary>
		/// Loads an icon from the specified assembly resource, using its default size.
		/// </summary>
		/// <param name="sResourceName">A string containing the name of the assembly resource.</param>
		/// <returns>An icon instance loaded from the resource.</returns>
		public static Icon LoadIcon(string sResourceName)
		{
			Stream aIconStream = Assembly.GetExecutingAssembly().
				GetManifestResourceStream(sResourceName);

			if (aIconStream != null)
			{
				// Without a size, the Icon constructor picks the icon file's default image.
				return new Icon(aIconStream);
			}
			return null;
		}

		#endregion
	}
}
