/*
 * Markup extension that loads an icon bitmap from a URI at a given pixel size, 16×16 unless set.
 * ShinyIconLoader does the loading, and a relative URI is first resolved against the XAML
 * document's base URI. When Tint is set, ShinyBitmap recolors the result to that color.
 */
using System;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Galvira.Windows
{
	/// <include file="Docs/Api.xdoc" path="Api/ShinyIconExtension/Class/*" />
	[MarkupExtensionReturnType(typeof(ImageSource))]
	public class ShinyIconExtension : MarkupExtension
	{
		/// <include file="Docs/Api.xdoc" path="Api/ShinyIconExtension/M[@Name='.ctor']/*" />
		public ShinyIconExtension()
		{
		}

		/// <include file="Docs/Api.xdoc" path="Api/ShinyIconExtension/M[@Name='.ctor(Uri)']/*" />
		public ShinyIconExtension(Uri aUriSource)
		{
			m_aUriSource = aUriSource;
		}

		/// <include file="Docs/Api.xdoc" path="Api/ShinyIconExtension/P[@Name='UriSource']/*" />
		public Uri UriSource
		{
			get { return m_aUriSource; }
			set { m_aUriSource = value; }
		}

		/// <include file="Docs/Api.xdoc" path="Api/ShinyIconExtension/P[@Name='Width']/*" />
		public int Width
		{
			get { return m_nWidth; }
			set { m_nWidth = value; }
		}

		/// <include file="Docs/Api.xdoc" path="Api/ShinyIconExtension/P[@Name='Height']/*" />
		public int Height
		{
			get { return m_nHeight; }
			set { m_nHeight = value; }
		}

		/// <include file="Docs/Api.xdoc" path="Api/ShinyIconExtension/P[@Name='Tint']/*" />
		public Color Tint
		{
			get { return m_tTintColor; }
			set { m_tTintColor = value; }
		}

		/// <include file="Docs/Api.xdoc" path="Api/ShinyIconExtension/M[@Name='ProvideValue(IServiceProvider)']/*" />
		public override object ProvideValue(IServiceProvider aServiceProvider)
		{
			Uri aUriSource = m_aUriSource;
            if (aUriSource == null)
            {
				// UriSource is required. Without it, XAML loading fails here.
				throw new ArgumentNullException(nameof(UriSource));
			}

			// Without an IUriContext base URI, a relative URI is passed on unresolved.
			if (!aUriSource.IsAbsoluteUri)
			{
				// Resolve a relative URI against the base URI of the XAML document
				IUriContext aUriContext = aServiceProvider.GetService(typeof(IUriContext)) as IUriContext;
				if (aUriContext != null && aUriContext.BaseUri != null)
				{
					aUriSource = new Uri(aUriContext.BaseUri, aUriSource);
				}
			}

			BitmapSource aIconBitmap = ShinyIconLoader.LoadIconFromUri(
				aUriSource, 
				m_nWidth,
				m_nHeight);

			// default(Color) has all four channels at zero, so only that value skips tinting.
			// Opaque black still tints.
			if (m_tTintColor != default(Color))
			{
				// GetTintedImage passes a null bitmap through as null.
				aIconBitmap = ShinyBitmap.GetTintedImage(aIconBitmap, m_tTintColor);
			}

			return aIconBitmap;
		}

		//--- Private --------------------------------------------------------------

		private Uri m_aUriSource;
		/// <summary>
		/// Both sizes default to 16 and are passed unchanged to the loader.
		/// </summary>
		private int m_nWidth = 16;
		private int m_nHeight = 16;
		private Color m_tTintColor;
	}
}
