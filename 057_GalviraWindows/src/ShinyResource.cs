/*
 * Gives code access to the theme resources in ShinyTheme.xaml without going through an element's
 * resource lookup. The dictionary is loaded once, on the first GetResource call, and kept in a
 * static field for later lookups. The icon properties are shortcuts that fetch and cast one key on
 * each access.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Galvira.Windows
{
	public static class ShinyResource
	{
		/// <summary>
		/// Null until the first GetResource call loads it.
		/// </summary>
		private static ResourceDictionary g_aShinyResourceDictionary;

		public static object GetResource(string sKey)
		{
			if (g_aShinyResourceDictionary == null)
			{
				g_aShinyResourceDictionary = new ResourceDictionary();
				// The relative pack URI resolves inside the Galvira.Windows assembly, so
				// ShinyTheme.xaml must be compiled into it.
				g_aShinyResourceDictionary.Source = new Uri(@"/Galvira.Windows;component/ShinyTheme.xaml", UriKind.Relative);
			}

			// The ResourceDictionary indexer returns null for an unknown key, so callers that cast
			// to a value type such as Thickness will fail on a missing key.
			return g_aShinyResourceDictionary[sKey];
		}

		public static ImageSource ShinyIconStatusFail { get { return (ImageSource)GetResource(@"ShinyIconStatusFail"); } }
		public static ImageSource ShinyIconStatusInfo { get { return (ImageSource)GetResource(@"ShinyIconStatusInfo"); } }
		public static ImageSource ShinyIconStatusSuccess { get { return (ImageSource)GetResource(@"ShinyIconStatusSuccess"); } }
		public static ImageSource ShinyIconStatusWarn { get { return (ImageSource)GetResource(@"ShinyIconStatusWarn"); } }

		/// <summary>
		/// The variants ending in 14 are looked up under their own keys, separate from the
		/// unsuffixed icons.
		/// </summary>
		public static ImageSource ShinyIconStatusFail14 { get { return (ImageSource)GetResource(@"ShinyIconStatusFail14"); } }
		public static ImageSource ShinyIconStatusInfo14 { get { return (ImageSource)GetResource(@"ShinyIconStatusInfo14"); } }
		public static ImageSource ShinyIconStatusSuccess14 { get { return (ImageSource)GetResource(@"ShinyIconStatusSuccess14"); } }
		public static ImageSource ShinyIconStatusWarn14 { get { return (ImageSource)GetResource(@"ShinyIconStatusWarn14"); } }
		public static ImageSource ShinyIconStatusCancel14 { get { return (ImageSource)GetResource(@"ShinyIconStatusCancel14"); } }
		public static ImageSource ShinyIconStatusSync14 { get { return (ImageSource)GetResource(@"ShinyIconStatusSync14"); } }
	}
}
