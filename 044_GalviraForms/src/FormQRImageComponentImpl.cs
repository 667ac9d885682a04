/*
 * Shows a property-driven QR code as a WPF image inside a form panel. The constructor builds an
 * unstretched, nearest-neighbour-scaled Image, renders it once and places it in a row. Each change
 * to the code text, character set, error-correction level or image size runs the base handler,
 * then rebuilds the bitmap. ZXing draws a GDI bitmap, which is turned into a WPF BitmapSource.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Runtime.InteropServices;

using Galvira.AppBase;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;
using ZXing.QrCode.Internal;

namespace Galvira.Forms
{
	public class FormQRImageComponentImpl : FormQRImageComponent
	{
		private Image m_aImage;

		public FormQRImageComponentImpl(FormPanelImpl aPanel) : base (aPanel)
		{
			m_aImage = new Image();
			// Stretch None plus nearest-neighbour scaling keep module edges sharp rather than
			// blurring them.
			m_aImage.Stretch = System.Windows.Media.Stretch.None;
			RenderOptions.SetBitmapScalingMode(m_aImage, BitmapScalingMode.NearestNeighbor);
			m_aImage.Focusable = false;
			m_aImage.HorizontalAlignment = HorizontalAlignment.Center;

			// Rendering before SetRow means the row receives an image that already has its size
			// and content.
			_UpdateImage();

			SetRow(m_aImage, false);
		}

		protected override void OnQRCodeChanged(EventArgs e)
		{
			base.OnQRCodeChanged(e);

			_UpdateImage();
		}

		protected override void OnQRCodeCharacterSetChanged(EventArgs e)
		{
			base.OnQRCodeCharacterSetChanged(e);

			_UpdateImage();
		}

		protected override void OnQRCodeErrorCorrectionLevelChanged(EventArgs e)
		{
			base.OnQRCodeErrorCorrectionLevelChanged(e);

			_UpdateImage();
		}

		protected override void OnImageSizeChanged(EventArgs e)
		{
			base.OnImageSizeChanged(e);

			_UpdateImage();
		}

		private void _UpdateImage()
		{
			int nImageSize = this.ImageSize;

			// Size is applied even when there is no code, so an empty entry still reserves its
			// square.
			m_aImage.Width = m_aImage.Height = nImageSize;

			string sQRCode = this.QRCode;

			if (String.IsNullOrEmpty(sQRCode))
			{
				m_aImage.Source = null;
				return;
			}

			m_aImage.Source = _CreateQRCode(sQRCode, this.QRCodeCharacterSet, this.QRCodeErrorCorrectionLevel, nImageSize);
		}

		private static BitmapSource _CreateQRCode(string sQRCode, string sQRCodeCharacterSet, string sQRCodeErrorCorrectionLevel, int nSize)
		{
QrCodeEncodingOptions aOptions = new QrCodeEncodingOptions();
aOptions.Width = nSize;
aOptions.Height = nSize;

if (!String.IsNullOrEmpty(sQRCodeCharacterSet))
	aOptions.CharacterSet = sQRCodeCharacterSet;

			// An unrecognised non-empty level makes _GetErrorCorrectionLevel throw, and that
			// exception leaves _UpdateImage and the change handler.
			if (!String.IsNullOrEmpty(sQRCodeErrorCorrectionLevel))
				aOptions.ErrorCorrection = _GetErrorCorrectionLevel(sQRCodeErrorCorrectionLevel);

BarcodeWriter aBarcodeWriter = new BarcodeWriter();
aBarcodeWriter.Format = BarcodeFormat.QR_CODE;
aBarcodeWriter.Options = aOptions;

using (var aBitmap = aBarcodeWriter.Write(sQRCode))
{
// GetHbitmap allocates a GDI handle; the finally frees it through DeleteObject even if conversion
// throws.
var hBitmap = aBitmap.GetHbitmap();
try
{
return Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
}
finally
{
DeleteObject(hBitmap);
}
}
		}

		[DllImport("gdi32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool DeleteObject(IntPtr hObject);

		private static ErrorCorrectionLevel _GetErrorCorrectionLevel(string sQRCodeErrorCorrectionLevel)
		{
			// Matching is exact and case-sensitive: "m" or " M" fall through to the throw.
			switch (sQRCodeErrorCorrectionLevel)
			{
			case "L":
				return ErrorCorrectionLevel.L;
			case "M":
				return ErrorCorrectionLevel.M;
			case "Q":
				return ErrorCorrectionLevel.Q;
			case "H":
				return ErrorCorrectionLevel.H;
			}

			throw new ArgumentException("sQRCodeErrorCorrectionLevel");
		}
	}
}
