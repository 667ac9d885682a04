/*
 * Static helpers that front platform UI for the forms layer: printing, open-file panels, warning
 * sheets built on NSAlert or PromptSheet, modal forms, settings and wizards, alerts, main-thread
 * dispatch, PDF viewing, and revealing a file in the file viewer. The prompt methods take their
 * sheet by ref. A caller keeps one NSAlert or PromptSheet, reuses it on the next Show, and passes
 * it to HidePrompt, which ends the sheet and clears the reference. Most methods hand the work to
 * other classes and only shape the arguments.
 */
using System;
using System.IO;
using System.Linq;
using CoreGraphics;
using AppKit;
using Foundation;

using Galvira.Printing;
using Galvira.Mac;
using Galvira.AppBase;


namespace Galvira.Forms
{
	// Maps the relevant parts of Form[Component]Host to static methods.
	// Used from other places to call the appropriate command.

	public static class FormHostHelper
	{
		public static void PrintReport(NSWindow aWindow, ReportDocument aReport, ReportPageFormat aPageFormat)
		{
			ReportPrinterMac.PrintDocument(aReport, aPageFormat, aWindow);
		}


		/// <summary>
		/// Starts in the folder of sFilePath only when that path names an existing file; a
		/// directory path or a missing file leaves the panel's default location. sCaption,
		/// sFileTypeName and the excluded file types are not applied to the panel.
		/// </summary>
		public static void SelectFile(string sFilePath, string sCaption, string sFileTypeName, string[] vsAllowedFileTypes, string[] vsExcludeFileTypes, Action<string> fnFileSelected, Action fnCancel)
		{
			var oDialog = new NSOpenPanel();
			oDialog.AllowedFileTypes = vsAllowedFileTypes;

			if (!string.IsNullOrEmpty(sFilePath))
			{
				string sDirectoryName = sFilePath;
				if (File.Exists(sDirectoryName))
				{
					oDialog.DirectoryUrl = NSUrl.FromFilename(Path.GetDirectoryName(sDirectoryName));
				}
			}

			// RunModal returns 1 for the OK button; any smaller result is treated as cancel.
			if (oDialog.RunModal() < 1)
			{
				if (fnCancel != null)
				{
					fnCancel();
				}
				return;
			}

			string sSaveToPath = null;

			try
			{
				// Remove the 'file://' portion from the location path returned
				// by the open panel.

				sSaveToPath = oDialog.Url.Path ?? string.Empty;
			}
			catch (Exception)
			{
			}

			// With no path, fnCancel runs, and fnFileSelected is still called afterwards with that
			// null or empty path, so both callbacks can fire.
			if (string.IsNullOrEmpty(sSaveToPath) && fnCancel != null)
			{
				fnCancel();
			}

			if (fnFileSelected != null)
			{
				fnFileSelected(sSaveToPath);
			}


		}

		public static void ShowPrompt(NSWindow aWindow, ref NSAlert aAlert, string sCaption, string sDescription)
		{
			if (aAlert == null)
			{
				aAlert = new NSAlert();
			}

			// Copies the parent window's appearance onto the alert window, by a different call
			// depending on MacInfo.IsVersion(14).
			if (MacInfo.IsVersion(14))
			{
				aAlert.Window.Appearance = aWindow.Appearance;
				aAlert.Window.InvalidateShadow();
			}
			else
			{
				aAlert.Window.SetAppearance(aWindow.Appearance);
			}

			// Buttons from an earlier show are removed from the view but remain in Buttons, so the
			// newly added button is taken from the last index.
			foreach (var aButton in aAlert.Buttons ?? new NSButton[0])
			{
				aButton.RemoveFromSuperview();
			}

			aAlert.MessageText = sCaption ?? string.Empty;
			// A hidden button is added so NSAlert does not supply its default OK button. The sheet
			// therefore shows no button and stays up until HidePrompt.
			aAlert.AddButton("nobutton");
			aAlert.Buttons[aAlert.Buttons.Length - 1].Hidden = true;
			aAlert.InformativeText = sDescription ?? string.Empty;
			aAlert.AlertStyle = NSAlertStyle.Warning;

			// If the window already has a sheet, the alert is set up but not shown, though the ref
			// still holds it.
			if (aWindow.AttachedSheet == null)
			{
				aAlert.BeginSheet(aWindow);
			}
		}


		public static void ShowPrompt(NSWindow aWindow, ref NSAlert aAlert, string sCaption, string sDescription, string sCancel, Action aOnCancel)
		{
			if (aAlert == null)
			{
				aAlert = new NSAlert();
			}

			if (MacInfo.IsVersion(14))
			{
				aAlert.Window.Appearance = aWindow.Appearance;
				aAlert.Window.InvalidateShadow();
			}
			else
			{
				aAlert.Window.SetAppearance(aWindow.Appearance);
			}

			aAlert.MessageText = sCaption ?? string.Empty;

			foreach (var aButton in aAlert.Buttons ?? new NSButton[0])
			{
				aButton.RemoveFromSuperview();
			}

			if (!string.IsNullOrEmpty(sCancel))
			{
				aAlert.AddButton(sCancel);
			}
			else
			{
				aAlert.AddButton("nobutton");
				aAlert.Buttons[aAlert.Buttons.Length - 1].Hidden = true;
			}

			aAlert.InformativeText = sDescription ?? string.Empty;
			aAlert.AlertStyle = NSAlertStyle.Warning;

			if (aWindow.AttachedSheet == null)
			{
				aAlert.BeginSheetForResponse(aWindow, (nAction) =>
				{
					// Only the first button, which is either the cancel button or the hidden
					// placeholder, calls aOnCancel.
					if (nAction == (int)NSAlertButtonReturn.First && aOnCancel != null)
					{
						aOnCancel();
					}
				});
			}
		}


		public static void HidePrompt(ref NSAlert aAlert)
		{
			if (aAlert != null)
			{
				NSApplication.SharedApplication.EndSheet(aAlert.Window);
				aAlert = null;
			}
		}


		public static void ShowPrompt(NSWindow aWindow, ref PromptSheet aPrompt, string sCaption, string sDescription)
		{
			// Any previous sheet is ended before the new one is created, so one reference never
			// has two sheets running.
			if (aPrompt != null)
			{
				PromptSheet.End(aPrompt);
			}

			aPrompt = new PromptSheet(sCaption, sDescription);
			PromptSheet.Run(aPrompt, aWindow);
		}


		public static void HidePrompt(ref PromptSheet aPrompt)
		{
			if (aPrompt != null)
			{
				PromptSheet.End(aPrompt);
				aPrompt = null;
			}
		}

		public static void ShowForm(FormPanel aFormPanel, object aFormObject, FormMode nFormMode)
		{
			// The form always opens at a fixed 600x600 size at the origin.
			FormController.ShowModal(nFormMode, (FormPanelImpl)(object)aFormPanel, new CGRect(CGPoint.Empty, new CGSize(600, 600)), aFormObject);
		}


		public static void ShowForm(FormPanel aFormPanel, object[] vFormObjects, int nStartIndex, FormMode nFormMode)
		{
			// A negative start index falls back to the first object; an index past the end throws.
			int nIndex = nStartIndex > -1 ? nStartIndex : 0;
			object aFormObject = vFormObjects[nIndex];
			ShowForm(aFormPanel, aFormObject, nFormMode);
		}

		public static void ShowSettings(FormPanel[] vPanels, string sCaption, object aSettingsObject, FormMode nFormMode)
		{
			FormPanelImpl[] vFormPanelImpls = new FormPanelImpl[vPanels.Length];
			for (int i = 0; i < vPanels.Length; i++)
			{
				vFormPanelImpls[i] = (FormPanelImpl)(object)vPanels[i];
			}
			FormSettingsControllerImpl.ShowModal(vFormPanelImpls, sCaption, aSettingsObject, nFormMode);
		}

		public static void ShowWizard(FormWizard aWizard)
		{
			FormWizardController.ShowModal(aWizard, new CGSize(600, 600), aWizard.WizardTitle);
		}

		public static void InvokeUI(Action fnAction)
		{
			// The null check runs inside the main-thread callback, so a null action is simply a
			// no-op.
			NSThread.Current.InvokeOnMainThread(() =>
			{
				if (fnAction != null)
				{
					fnAction();
				}
			});
		}


		public static void ShowAlert(NSWindow aWindow, string sTitle, string sMessage, Action fnOK = null)
		{
			_ShowAlert(aWindow, NSAlertStyle.Critical, sTitle, sMessage, fnOK);
		}

		public static void ShowInfo(NSWindow aWindow, string sTitle, string sMessage, Action fnOK = null)
		{
			_ShowAlert(aWindow, NSAlertStyle.Informational, sTitle, sMessage, fnOK);
		}


		public static void ShowConfirm(NSWindow aWindow, string sTitle, string sMessage, Action fnOK, Action fnCancel = null)
		{
			// QuestionSheet receives fnCancel before fnOK.
			QuestionSheet.ShowAlert(aWindow, sTitle, sMessage, fnCancel, fnOK);
		}

		private static void _ShowAlert(NSWindow aWindow, NSAlertStyle aAlertStyle, string sTitle, string sMessage, Action aCallBackCompletion)
		{
			// Instantiate and customize NSAlert.
			var alert = new NSAlert();

			// On Mojave or later the alert follows the light or dark theme. On older systems only
			// the dark theme changes its appearance.
			if (MacVersion.IsMojaveOrHigher())
			{
				alert.Window.Appearance = AppTheme.Singleton.IsLightTheme ? NSAppearance.GetAppearance(NSAppearance.NameAqua) : NSAppearance.GetAppearance(NSAppearance.NameVibrantDark);
				alert.Window.InvalidateShadow();
			}
			else if (!AppTheme.Singleton.IsLightTheme)
			{
				alert.Window.SetAppearance(NSAppearance.GetAppearance(NSAppearance.NameVibrantDark));
			}

			alert.AddButton(Txt.Get("OK"));
			alert.MessageText = sTitle ?? string.Empty;
			alert.InformativeText = sMessage ?? string.Empty;
			alert.AlertStyle = aAlertStyle;

			// The sheet has only the OK button, so the callback runs on any dismissal.
			alert.BeginSheetForResponse(aWindow, nResult =>
			{
				if (aCallBackCompletion != null)
				{
					aCallBackCompletion();
				}
			});
		}

		public static void ShowPDF(string sFileName, NSWindow aParentWindow)
		{
			PDFViewController aPDFViewController = new PDFViewController();
			NSUrl aURL = NSUrl.FromFilename(sFileName);
			aPDFViewController.SetPDF(aURL);
			aPDFViewController.Show();
		}

		public static bool ShareFile(string sUrl)
		{
			// Returns false without doing anything for an empty path, a missing file or a
			// directory, since File.Exists is false for directories.
			if (string.IsNullOrEmpty(sUrl) || File.Exists(sUrl) == false)
			{
				return false;
			}

			NSWorkspace.SharedWorkspace.ActivateFileViewer(new NSUrl[] { NSUrl.FromFilename(sUrl) });
			return true;
		}
	}
}
