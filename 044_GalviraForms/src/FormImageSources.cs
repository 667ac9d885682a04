/*
 * Resolves image and icon names to WPF images through a process-wide instance. It searches the
 * registered image sources in turn, newest first. For image lookups, names found in no source fall
 * back to four built-in status icons. Both kinds of lookup then try the FormImageResources
 * dictionary, first with a size suffix and then without. Each instance starts with the monochrome
 * FormImages.bin library registered.
 */
using System.Collections.Generic;
using System.Windows.Media;
using Galvira.Windows;

namespace Galvira.Forms
{
	public class FormImageSources : IFormImageSource
	{
		public static FormImageSources Singleton
		{
			get { return g_aSingleton; }
		}

		public const int ICONSIZE_NORMAL = 24;
		public const int ICONSIZE_SMALL = 18;

		static FormImageSources()
		{
			g_aSingleton = new FormImageSources();
		}

		//***************
		public FormImageSources()
		//***************
		{
			m_vSources = new List<(string, IFormImageSource)>();
			AddImageLibrary("FormImages.bin", fMonochrome: true);
		}

		//***************
		public void AddImageLibrary(string sFileName, bool fMonochrome)
		//***************
		{
			// A library whose file name is already registered is not loaded again. Add itself does
			// not check for duplicates.
			foreach (var (sSourceName, aSource) in m_vSources)
			{
				if (sSourceName == sFileName)
				{
					return;
				}
			}

			FormImageLibrary aLibrary = new FormImageLibrary(sFileName, fMonochrome);
			Add(sFileName, aLibrary);
		}

		//***************
		public void Add(string sSourceName, IFormImageSource aSource)
		//***************
		{
			// Inserting at the front gives later registrations priority over earlier ones,
			// including the initial library.
			m_vSources.Insert(0, (sSourceName, aSource));	
		}
		
		//***************
		public ImageSource GetImageSource(string sImageName)
		//***************
		{
			ImageSource aIcon = null;

			foreach (var pair in m_vSources)
			{
				IFormImageSource aSource = pair.Item2;
				aIcon = aSource.GetImageSource(sImageName);
				// The first non-null result wins; a source returning null passes the name on to
				// the next source.
				if (aIcon != null) break;

			}

			if (aIcon == null)
			{
				switch (sImageName)
				{
					case "status_info":
						aIcon = ShinyResource.ShinyIconStatusInfo;
						break;
					case "status_warn":
						aIcon = ShinyResource.ShinyIconStatusWarn;
						break;
					case "status_success":
						aIcon = ShinyResource.ShinyIconStatusSuccess;
						break;
					case "status_fail":
						aIcon = ShinyResource.ShinyIconStatusFail;
						break;
				}
			}

			if (aIcon == null)
			{
				// The resource fallback for images always uses the normal size of 24.
				aIcon = _GetFormImageResource(sImageName, ICONSIZE_NORMAL);	
			}

			return aIcon;
		}
		
		//***************
		public ImageSource GetIconSource(string sIconName,
			int nIconSize,
			Color tTintColor)
		//***************
		{
			ImageSource aIcon = null;
			foreach (var pair in m_vSources)
			{
				IFormImageSource aSource = pair.Item2;
				aIcon = aSource.GetIconSource(
					sIconName,
					nIconSize,
					tTintColor
					);
				if (aIcon != null) break;
			}

			if (aIcon == null)
			{
				aIcon = _GetFormImageResource(sIconName, nIconSize);	
			}

			return aIcon;
		}


		//************************************************
		private static ImageSource _GetFormImageResource(string sIconName, int nIconSize)
		//************************************************
		{
			// The size-specific key is tried before the plain name, e.g. ("edit", 18) looks up
			// "edit-18" and then "edit".
			ImageSource aIcon = FormImageResources.GetResource(sIconName + "-" + nIconSize.ToString()) as ImageSource;
			if (aIcon == null)
			{
				aIcon = FormImageResources.GetResource(sIconName) as ImageSource;
			}		

			return aIcon;
		}

		private static FormImageSources g_aSingleton;
		private List<(string, IFormImageSource)> m_vSources;
	}
}
