using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Runtime.InteropServices;


using Galvira.FinModel;
using Galvira.BankingForms;
using Galvira.Sepa;
using Galvira.SubFS;

namespace Galvira.Banking
{
	/// <summary>
	/// Interaction logic for window
	/// </summary>
	public partial class AcctHubWindow : Window
	{
		public AcctHubWindow()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Show window.
		/// </summary>
		public void ShowAcct(Acct aAcct)
		{
			// Show icon
			m_aAcctIconImage.Source = AcctIconNameConverter.GetAcctIconImage(aAcct.AcctIconName);
			
			// Show name and info
			m_aAcctNameTextBlock.Text = aAcct.AcctName;
			m_aAcctInfoTextBlock.Text = aAcct.AcctInfoDisplayString;

			// Show QR-code
			m_aQRCodeImage.Source = _CreateQRCode(aAcct);

			// Make acct info text box
			var aInfoString = new StringBuilder();
			// Only non-empty parts are used, so the text box never starts with a blank line or
			// holds two in a row.
			if (!string.IsNullOrEmpty(aAcct.AcctHolderName))
				aInfoString.Append(aAcct.AcctHolderName);
			if (!string.IsNullOrEmpty(aAcct.IBAN))
			{
				// A line break goes in only when a part is already there.
				if (aInfoString.Length > 0)
					aInfoString.AppendLine();

				aInfoString.Append(SepaIBAN.Format(aAcct.IBAN));
			}
			if (!string.IsNullOrEmpty(aAcct.BIC))
			{
				if (aInfoString.Length > 0)
					aInfoString.AppendLine();

				aInfoString.Append(aAcct.BIC);
			}

			m_aAcctInfoTextBox.Text = aInfoString.ToString();

			// Show is modeless, so the caller keeps running while the window is open.
			Show();
		}

		[DllImport("gdi32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool DeleteObject(IntPtr hObject);

		// Create QR code
		private static BitmapSource _CreateQRCode(Acct aAcct)
		{
			// 300 by 300 matches the Width and Height of m_aQRCodeImage in the window layout, so
			// the code is drawn at its own size.
			var aQRCodeOptions =
				new ZXing.Common.EncodingOptions()
				{
					Width = 300,
					Height = 300,
				};

			var aBarcodeWriter =
				new ZXing.BarcodeWriter()
				{
					Format = ZXing.BarcodeFormat.QR_CODE,
					Options = aQRCodeOptions,
				};

			var sQrCodeData = PaymtGrabber.CreateSepaQrCodeData(aAcct);
			var aBitmap = aBarcodeWriter.Write(sQrCodeData);
			// GetHbitmap hands back a GDI handle that is copied into a WPF BitmapSource here;
			// the bitmap is released once the handle is taken, and the handle once the copy is made.
			var hBitmap = aBitmap.GetHbitmap();
			aBitmap.Dispose();
			BitmapSource aQRCodeBitmapSource;
			try
			{
				aQRCodeBitmapSource =
					Imaging.CreateBitmapSourceFromHBitmap(
					hBitmap,
					IntPtr.Zero,
					Int32Rect.Empty,
					BitmapSizeOptions.FromEmptyOptions());
			}
			finally
			{
				DeleteObject(hBitmap);
			}

			return aQRCodeBitmapSource;
		}
	}
}
