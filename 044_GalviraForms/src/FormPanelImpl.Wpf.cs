using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Galvira.Forms
{
	/// <summary>
	/// The WPF members of FormPanelImpl that need the banner, image sources, FormHost and the WPF
	/// component factory, which it registers.
	/// </summary>
	public abstract partial class FormPanelImpl
	{
		static FormPanelImpl()
		{
			// Set once per process, before any panel is created, as BankingPanelImpl does for the
			// banking components; so every panel gets the WPF components.
			FormComponentFactory = new FormComponentFactory();
		}

		/// <summary>
		/// The panel's banner, if it has one.
		/// </summary>
		public FormBannerComponentImpl FormBanner
		{
			get
			{
				foreach (FormComponent aComponent in FormComponents)
					if (aComponent is FormBannerComponentImpl aBanner) return aBanner;
				return null;
			}
		}

		public ImageSource GetImageSource(string sImageName)
		{
			return FormImageSources.Singleton.GetImageSource(sImageName);
		}

		public ImageSource GetIconSource(string sIconName, int nIconSize, Color tTintColor)
		{
			return FormImageSources.Singleton.GetIconSource(sIconName, nIconSize, tTintColor);
		}

		public Image GetImageImage(string sIconName, int nIconSize)
		{
			return CommandHelper.CreateIconImage(sIconName, nIconSize);
		}

		public Image GetSmallIconImage(string sIconName)
		{
			return GetImageImage(sIconName, FormImageSources.ICONSIZE_SMALL);
		}

		partial void _CreateWindowHost(ref IFormHost aHost)
		{
			aHost = new FormHost(FormWindow ?? Application.Current?.MainWindow);
		}
	}
}
