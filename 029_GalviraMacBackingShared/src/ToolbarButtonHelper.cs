/*
 * Adds print and help buttons to a toolbar. Printing builds a report from the view, using the
 * selected row indices only when more than one row is selected, then prints it with the table's
 * page format over the table's window; help forwards the view ID and icon names to the payments
 * help.
 */
using System;
using AppKit;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Mac;
using Galvira.Printing;

namespace Galvira.MacBackingShared
{
	public static class ToolbarButtonHelper
	{
		internal static NSButton AddPrintButton(ModelTableView aTableView, Galvira.BankingViews.IModelObjectView aModelObjectView, ShinyToolbar aToolbar)
		{
			NSButton btn = aToolbar.AddLeftImageToolBarButton(Txt.Get("ToolbarButtonHelper_Print"), FormIconsSourceCollection.Singleton.GetTemplate("FormImages.bin", "FormPrint"), delegate
			{
				int[] aSelectedRows = null;
				// With zero or one selected row the array stays null; selecting rows 2 and 5
				// passes [2, 5].
				if (aTableView.SelectedRowCount > 1)
				{
					nuint[] rows = aTableView.SelectedRows.ToArray();
					aSelectedRows = new int[rows.Length];
					for (int i = 0; i < rows.Length; i++)
					{
						aSelectedRows[i] = (int)rows[i];
					}
				}

				Galvira.Printing.ReportDocument aReportDocument = aModelObjectView.CreateReport(aSelectedRows);
				ReportPageFormat aReportPageFormat = aTableView.Model.GetTablePageFormat();
				ReportPrinterMac.PrintDocument(aReportDocument, aReportPageFormat, aTableView.Window);

			});
			// Command-P triggers the print button.
			btn.KeyEquivalent = "p";
			btn.KeyEquivalentModifierMask = NSEventModifierMask.CommandKeyMask;
			return btn;
		}

		internal static NSButton AddHelpButton(BankingForms.Payments aPayments, ViewID nViewID, string[] vIcons, ShinyToolbar aToolbar)
		{
			NSButton btn = aToolbar.AddRightImageToolBarButton(Txt.Get("ToolbarButtonHelper_Help"), BankingForms.FinModelImages.GetToolTemplate(FormIconsSourceCollection.Singleton, "HelpHelp"), delegate
			{
				aPayments.ShowPaymtIconHelp(nViewID, vIcons);
			});
			return btn;
		}
	}

}
