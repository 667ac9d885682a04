/*
 * Implements the host operations as static methods that open message boxes, progress prompts, form
 * and wizard windows, and open/save file dialogs against a given owner window. Message box calls
 * return a result, so the OK or cancel callbacks run after the user has closed the box. A single
 * progress prompt is tracked in one static field: ShowPrompt replaces any open prompt and
 * HidePrompt closes it. File dialogs build their filter strings through CreateFileFilter. PDFs and
 * shared files are started as processes, and mail goes to the application singleton.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using Microsoft.Win32;
using Galvira.AppBase;
using Galvira.Printing;
using Galvira.Windows;

namespace Galvira.Forms
{
	public static class FormHostImpl
	{
		////////////////// Public functions ///////////////////////////////////////////////////////////////////

		//****************************************
		public static void ShowAlert(Window aParentWindow, string sTitle, string sMessage, Action fnOK = null)
		//****************************************
		{
			ShinyMessageBox.Show(aParentWindow, sMessage, sTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
			// Runs after Show returns, so fnOK sees the alert already dismissed.
			if (fnOK != null) fnOK();
	}
		
		//****************************************
		public static void ShowInfo(Window aParentWindow, string sTitle, string sMessage, Action fnOK = null)
		//****************************************
		{
			ShinyMessageBox.Show(aParentWindow, sMessage, sTitle);
			if (fnOK != null) fnOK();
		}
		
		//****************************************
		public static void ShowConfirm(Window aParentWindow, string sTitle, string sMessage, Action fnOK, Action fnCancel = null)
		//****************************************
		{
			MessageBoxResult eResult = ShinyMessageBox.Show(aParentWindow, sMessage, sTitle, MessageBoxButton.OKCancel);
			// Any result other than OK or Yes, including closing the box, counts as cancel.
			if (eResult == MessageBoxResult.OK || eResult == MessageBoxResult.Yes)
			{
				if (fnOK != null) fnOK();
			}
			else
			{
				if (fnCancel != null) fnCancel();
			}
		}
		
		//****************************************
		public static void ShowPrompt(Window aParentWindow, string sCaption, string sDescription, string sCancel = null, Action fnOnCancel = null)
		//****************************************
		{
			// An earlier prompt is closed first because the static field holds only one window;
			// otherwise the old one would stay open with no reference left to close it.
			HidePrompt();
			// The cancel button (shown only with a label) closes the prompt, then runs fnOnCancel.
			g_aPromptWindow = ShinyProgressWindow.Show(aParentWindow, sCaption, sDescription, sCancel, delegate
			{
				// The static field is cleared before the caller's cancel action runs, so a new
				// prompt opened from fnOnCancel is not closed by this handler.
				HidePrompt();
				if (fnOnCancel != null) fnOnCancel();
			});
		}
		
		//****************************************
		public static void HidePrompt()
		//****************************************
		{
			// Does nothing when no prompt is open, so it can be called unconditionally.
			if (g_aPromptWindow != null)
			{
				g_aPromptWindow.Close();
				g_aPromptWindow = null;
			}
		}

		//****************************************
		public static void ShowForm(Window aParentWindow, FormPanel aPanel, object aObject, FormMode nMode)
		//****************************************
		{
			FormWindowImpl aFormController = new FormWindowImpl();
			// The cast throws InvalidCastException unless the panel is actually a FormPanelImpl.
			aFormController.ShowForm(aParentWindow, (FormPanelImpl)aPanel, aObject, nMode);
		}

		//****************************************
		public static void ShowWizard(Window aParentWindow, FormWizard aWizard)
		//****************************************
		{
			FormWizardImpl aFormWizard = new FormWizardImpl();
			aFormWizard.ShowWizard(aParentWindow, aWizard);
		}
		
		//********************************
		public static void SelectFile(
			Window aParentWindow,
			string sFilePath,
			string sCaption, 
			string sFileTypeName, 
			string[] vsAllowedFileTypes, 
			string[] vsExcludeFileTypes, 
			Action<string> fnFileSelected, 
			Action fnCancel)
		//********************************
		{
			OpenFileDialog aDialog = new OpenFileDialog();
			aDialog.Title = sCaption;
			aDialog.FileName = sFilePath;
			aDialog.Filter = CreateFileFilter(sFileTypeName, vsAllowedFileTypes);
			// ShowDialog returns a nullable bool. Only an explicit true counts as a selection;
			// false or null runs fnCancel.
			if (aDialog.ShowDialog(aParentWindow) == true)
			{
				if (fnFileSelected != null)
				{
					fnFileSelected(aDialog.FileName);
				}
			}
			else
			{
				if (fnCancel != null)
				{
					fnCancel();
				}
			}

		}

		//********************************
		public static void SaveFileAs(
			Window aParentWindow,
			object aObjectToSave,
			string sCaption, 
			string sFileTypeName, 
			string sDefaultFileName, 
			string sDefaultFileTypeExtension,
			string sDefaultDestinationDirectory,
			Action<Stream, object, string> fnSaveFileToStream, 
			Action fnCancel)
		//********************************
		{
			SaveFileDialog aDialog = new SaveFileDialog();
			aDialog.Title = sCaption;
			aDialog.FileName = sDefaultFileName;
			// Offers just the default extension plus the all-files entry, e.g. "Report
			// (*.pdf)|*.pdf|" followed by the all-files pair.
			aDialog.Filter = CreateFileFilter(sFileTypeName, new string[]{sDefaultFileTypeExtension});
			aDialog.DefaultExt = sDefaultFileTypeExtension;
			aDialog.InitialDirectory = sDefaultDestinationDirectory;
			if (aDialog.ShowDialog(aParentWindow) == true)
			{
				Stream aStream = null;
				try
				{
					string sFileName = aDialog.FileName;
					// File.Create creates the file or truncates an existing one before
					// fnSaveFileToStream writes, so a failing callback can leave an empty or
					// partly written file.
					aStream = File.Create(sFileName);
					if (fnSaveFileToStream != null)
					{
						fnSaveFileToStream(aStream, aObjectToSave, sFileName);
					}
				}
				catch (Exception x)
				{
					// Errors while creating or writing are logged, not rethrown, and fnCancel is
					// not called for them.
					App.Singleton.Logging.Exception(x);
				}
				finally
				{
					// The stream is disposed as soon as the callback returns, so the callback must
					// finish writing before returning and keep no reference to the stream.
					aStream?.Dispose();
				}
			}
			else
			{
				if (fnCancel != null)
				{
					fnCancel();
				}
			}
		}

		//****************************************
		public static string CreateFileFilter(string sFileTypeName, params string[] vsAllowedFileTypes)
		//****************************************
		{
			// Builds a dialog filter of description|pattern pairs. For ("Images", "png", "jpg")
			// the result is "Images (*.png;*.jpg)|*.png;*.jpg|" followed by the localized
			// all-files label and " (*.*)|*.*". Extensions are taken without a leading dot, and a
			// null or empty list yields only the all-files pair.
			StringBuilder sb = new StringBuilder();

			// Called twice: first inside the parentheses as visible text, then as the pattern the
			// dialog actually matches.
			void __AppendSuffixes()
			{
				for (int i = 0; i < vsAllowedFileTypes.Length; i++)
				{
					if (i > 0) sb.Append(";");
					sb.Append("*.");
					sb.Append(vsAllowedFileTypes[i]);
				}
			}

			if (vsAllowedFileTypes != null && vsAllowedFileTypes.Length > 0)
			{
				sb.Append(sFileTypeName);
				sb.Append(" (");
				__AppendSuffixes();
				sb.Append(")|");
				__AppendSuffixes();
				sb.Append("|");
			}

			sb.Append(Txt.Get("FormHostImpl_AllFiles"));
			sb.Append(" (*.*)|*.*"); 
			return sb.ToString();
		}


		//****************************************
		public static void InvokeUI(Window aParentWindow, Action fnAction)
		//****************************************
		{
			// InvokeAsync queues the action at normal priority without waiting, so the caller
			// continues before fnAction runs.
			aParentWindow.Dispatcher.InvokeAsync(fnAction);
		}

		//****************************************
		public static void ShowForm(Window aParentWindow, FormPanel aFormPanel, object[] vFormObjects, int nStartIndex, FormMode nFormMode)
		//****************************************
		{
			// A negative start index becomes 0, e.g. -2 shows vFormObjects[0]. Only that single
			// object is passed on to the form.
			int nIndex = 	nStartIndex >= 0 ? nStartIndex : 0;
			object aObject = vFormObjects[nIndex];
			FormHostImpl.ShowForm(aParentWindow, aFormPanel, aObject, nFormMode);
		}
		
		//****************************************
		public static void ShowSettings(Window aParentWindow, FormPanel[] vPanels, string sCaption, object aSettingsObject, FormMode nFormMode)
		//****************************************
		{
			FormPanelImpl[] vPanelsImpl = new FormPanelImpl[vPanels.Length];
			// Array.Copy downcasts each element into the FormPanelImpl array, so every panel must
			// be a FormPanelImpl.
			Array.Copy(vPanels, vPanelsImpl, vPanelsImpl.Length);
			FormSettingsControllerImpl aController = new FormSettingsControllerImpl()
			{
			  	Title = sCaption ?? string.Empty
            };
			aController.SetPanels(vPanelsImpl);
			aController.ShowForm(aParentWindow, aSettingsObject);
		}

		//****************************************
		public static void PrintReport(Window aParentWindow, ReportDocument aReport, ReportPageFormat aPageFormat)
		//****************************************
		{
			PrintWin32.PrintPreview(aReport, aPageFormat);
		}	
		
		//****************************************
		public static void ShowPDF(Window aParentWindow, string sFileName)
		//****************************************
		{
			try
			{
				// Any exception from starting the process is caught and dropped, so the caller
				// gets no signal of failure.
				Process.Start(new ProcessStartInfo(sFileName));
			}
			catch
			{
			}
		}

		//****************************************
		public static bool SendEMail(Window aParentWindow, AppEmail aEmail)
		//****************************************
		{
			return App.Singleton.LaunchEMail(aEmail);
		}

		//****************************************
		public static bool ShareFile(string sFilePath)
		//****************************************
		{
			try
			{
				// Any exception from starting the process turns into false. Otherwise true is
				// returned without waiting for the process.
				Process.Start(new ProcessStartInfo(sFilePath));
			}
			catch
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Shared by all callers in the process; holds the open prompt window, or null when none is
		/// open.
		/// </summary>
		private static ShinyProgressWindow g_aPromptWindow = null;
	}
}
