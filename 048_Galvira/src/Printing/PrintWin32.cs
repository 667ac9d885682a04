using System;
using Galvira.AppBase;

namespace Galvira.Printing
{
	/// <summary>
	/// Provides a common method for printing ReportDocument instances through WinForms.
	/// </summary>
	public static class PrintWin32
	{
		//
		//  Methods
		//

		#region Methods

		/// <summary>
		/// Prints the provided ReportDocument instance through the default printer.
		/// Uses the WinForms .NET Standard API.
		/// </summary>
		public static void Print(ReportDocument aReport, ReportPageFormat aPageFormat)
		{
			try
			{
				PrintDocumentWin32 aDocument = new PrintDocumentWin32(aReport, aPageFormat);
				// Only Selection or AllPages can be preselected here; false gives all pages.
				aDocument.ShowPrintDialog(false);
			}
			catch (Exception x)
			{
				// Errors are logged and not rethrown, so callers get no feedback when printing
				// fails.
				App.Singleton.Logging.Exception(x, "Print()");
			}
		}


		/// <summary>
		/// Opens a WinForms print preview dialog window that displays the pre-rendered ReportDocument.
		/// </summary>
		public static void PrintPreview(ReportDocument aReport, ReportPageFormat aPageFormat)
		{
			try
			{
				PrintDocumentWin32 aDocument = new PrintDocumentWin32(aReport, aPageFormat);
				aDocument.ShowPrintPreviewDialog();
			}
			catch (Exception x)
			{
				App.Singleton.Logging.Exception(x, "Print()");
			}
		}


		/// <summary>
		/// Writes the provided ReportDocument instance into a PDF file.
		/// Prompts the user for the name and location of the file.
		/// </summary>
		public static void PrintPDF(ReportDocument aReport, ReportPageFormat aPageFormat)
		{
			// Call save-file-dialog
			Microsoft.Win32.SaveFileDialog aDialog = new Microsoft.Win32.SaveFileDialog();
			aDialog.DefaultExt = ".pdf";
			aDialog.Filter = Txt.Get("PrintWin32_FileFilterPDF");
			aDialog.FilterIndex = 1;
			// Repeats until a write succeeds or the user cancels. A failed write shows a warning
			// and reopens the dialog for another path.
			while (aDialog.ShowDialog() == true)
			{
				// Try to write
				string sPDFPath = aDialog.FileName;
				bool fWritten = false;
				try
				{
					// A false return value and an exception both count as failure.
					fWritten = aReport.WritePDF(aPageFormat, sPDFPath);
				}
				catch (Exception x)
				{
					App.Singleton.Logging.Exception(x, "Print()");
				}
				if (fWritten)
				{
					break;
				}
				System.Windows.MessageBox.Show(
					Txt.Format("PrintWin32_ErrorWritePDF", sPDFPath),
					string.Empty, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
			}
		}

		#endregion
	}
}
