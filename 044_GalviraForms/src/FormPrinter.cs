using System;

using Android.Content;

using Galvira.BotUtil;
using Galvira.Printing;

namespace Galvira.Forms
{
	//=========================================================================

	/// <summary>
	/// Simple printing service that presents reports as PDF.
	/// </summary>

	public static class
		FormPrinter
		/*-----------------------------------------------------------------------*/
	{
		/// <summary>
		/// Write the specified report to a PDF file and open it in an external viewer.
		/// </summary>

		public static void
			PrintReport(
			Context aContext,
			ReportDocument aReport,
			ReportPageFormat aPageFormat
			)
			/*-----------------------------------------------------------------------*/
		{
			// A null format falls back to portrait A4.
			if (aPageFormat == null)
				aPageFormat = ReportPageFormat.DefaultPortraitA4;

			try
			{
				string sUriPath;

				// The PDF is always written to the same file name, so each report replaces the
				// previous one.
				Android.Net.Uri aUri = Bot.PrepareProvideFile(aContext, "print", "print.pdf", out sUriPath);

				// A false result and a thrown exception both end in the same alert; only the
				// exception is logged.
				if (!aReport.WritePDF(aPageFormat, sUriPath))
				{
					BotDialogs.Alert(aContext, Resource.String.formprinter_failcreatepdf);
					return;
				}

				ShowPDF(aContext, aUri);
			}
			catch (Exception e)
			{
				BotDialogs.Alert(aContext, Resource.String.formprinter_failcreatepdf);
				Android.Util.Log.Error("PrintReport", e.Message);
			}
		}

		/// <summary>
		/// Open the specified PDF in an external viewer.
		/// </summary>

		public static void
			ShowPDF(
			Context aContext,
			Android.Net.Uri aUri
			)
			/*-----------------------------------------------------------------------*/
		{
			try
			{
				Intent aIntent = new Intent(Intent.ActionView);
				aIntent.SetDataAndType(aUri, "application/pdf");
				aIntent.SetFlags(ActivityFlags.ClearTop);
				// The viewer runs in another app and can only read the provided file through this
				// granted permission.
				aIntent.AddFlags(ActivityFlags.GrantReadUriPermission);
				aContext.StartActivity(aIntent);
			}
			catch (Exception e)
			{
				BotDialogs.Alert(aContext, Resource.String.formprinter_failshowpdf);
				Android.Util.Log.Error("ShowPDF", e.Message);
			}
		}
	}
}
