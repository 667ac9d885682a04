/*
 * Exposes image resources from a XAML resource dictionary in the Galvira.Forms assembly. The
 * dictionary is loaded on the first lookup and kept in a static field for later calls.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Galvira.Forms
{
	public static class FormImageResources
	{	
		public static ImageSource AlertMandatoryIcon
        {
            get { return (ImageSource)GetResource("AlertMandatoryIcon"); }
        }

		public static ImageSource AlertInvalidIcon
        {
            get { return (ImageSource)GetResource("AlertInvalidIcon"); }
        }

		public static ImageSource PrintIcon
        {
            get { return (ImageSource)GetResource("PrintIcon"); }
        }

		//***********************************
		internal static object GetResource(string sKey)
		//***********************************
		{
			if (g_aResourceDictionary == null)
			{
				g_aResourceDictionary = new ResourceDictionary();
				g_aResourceDictionary.Source = new Uri("/Galvira.Forms;component/Win32/FormImageResources.xaml", UriKind.Relative);
			}
			// A key not in the dictionary gives null, which FormImageSources treats as a miss.
			return g_aResourceDictionary[sKey];
		}

		private static ResourceDictionary g_aResourceDictionary = null;
    }


}
