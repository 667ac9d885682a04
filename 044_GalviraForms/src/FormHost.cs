/*
 * Adapts one WPF parent window to the form, message box, mail and file-sharing host interfaces by
 * forwarding every call to the static FormHostImpl helpers. The window given at construction is
 * passed as the first argument to each helper except ShareFile. As a result, dialogs, prompts,
 * forms and wizards opened through one FormHost are owned by that window. The class keeps no other
 * state of its own. Prompt state lives in FormHostImpl and is shared by all FormHost instances.
 */
using System;
using System.IO;
using System.Windows;
using Galvira.AppBase;
using Galvira.Printing;
using Galvira.Windows;

namespace Galvira.Forms
{
	/// <summary>
	/// Each interface member is a one-line pass-through. Callback order, cancel handling and error
	/// handling are decided in FormHostImpl.
	/// </summary>
	public class FormHost : IFormHost, IFormMessageBox, IFormSendMailHost, IFormShareFileHost
	{
		//***************
		public FormHost(Window aParentWindow)
		//***************
		{	
			// Stored as given with no null check. Helpers that use the window depend on it being
			// set, for example InvokeUI, which reads its Dispatcher.
			m_aParentWindow = aParentWindow;
		}

		//****************************
		protected Window ParentWindow
		//****************************
		{	
			// Gives derived classes read access to the owner window. The field is set only in the
			// constructor, so the owner stays the same for the host's lifetime.
			get { return m_aParentWindow; }
		}

		//************************************************
		public void ShowPrompt(string sCaption, string sDescription)
		//************************************************
		{	
			FormHostImpl.ShowPrompt(m_aParentWindow, sCaption, sDescription);
		}

		//************************************************
		public void ShowPrompt(string sCaption, string sDescription, string sCancel, Action aOnCancel)
		//************************************************
		{	
			FormHostImpl.ShowPrompt(m_aParentWindow, sCaption, sDescription, sCancel, aOnCancel);
		}

		//********************
		public void HidePrompt()
		//********************
		{	
			// Not tied to this host's window: it closes whichever prompt FormHostImpl currently
			// tracks, even one opened through another FormHost.
			FormHostImpl.HidePrompt();
		}
		
		//************************************************
		public void ShowForm(FormPanel aFormPanel, object aFormObject, FormMode nFormMode)
		//************************************************
		{	
			FormHostImpl.ShowForm(m_aParentWindow, aFormPanel, aFormObject, nFormMode);
		}

		//********************************
		public void ShowWizard(FormWizard aWizard)
		//********************************
		{	
			FormHostImpl.ShowWizard(m_aParentWindow, aWizard);
		}
		
		//********************************
		public void InvokeUI(Action fnAction)
		//********************************
		{	
			// Returns at once: fnAction is queued on the parent window's dispatcher and runs later
			// on that window's thread.
			FormHostImpl.InvokeUI(m_aParentWindow, fnAction);
		}
		
		//********************************
		public void SelectFile(
			string sFilePath,
			string sCaption, 
			string sFileTypeName, 
			string[] vsAllowedFileTypes, 
			string[] vsExcludeFileTypes, 
			Action<string> fnFileSelected, 
			Action fnCancel)
		//********************************
		{
			FormHostImpl.SelectFile(
				m_aParentWindow,
				sFilePath,
				sCaption, 
				sFileTypeName, 
				vsAllowedFileTypes, 
				vsExcludeFileTypes, 
				fnFileSelected, 
				fnCancel);
		}

		//********************************
		public void SaveFileAs(
			object aObjectToSave,
			string sCaption, 
			string sFileTypeName, 
			string sDefaultFileName, 
			string sDefaultFileExtension,
			string sDefaultDestinationDirectory,
			Action<Stream, object, string> fnSaveFileToStream, 
			Action fnCancel)
		//********************************
		{
			FormHostImpl.SaveFileAs(
				m_aParentWindow,
				aObjectToSave,
				sCaption, 
				sFileTypeName, 
				sDefaultFileName, 
				sDefaultFileExtension,
				sDefaultDestinationDirectory,
				fnSaveFileToStream,
				fnCancel);
		}


		//************************************************
		public void ShowForm(FormPanel aFormPanel, object[] vFormObjects, int nStartIndex, FormMode nFormMode)
		//************************************************
		{	
			// Only the object at nStartIndex is shown, with negative values treated as 0.
			FormHostImpl.ShowForm(m_aParentWindow, aFormPanel, vFormObjects, nStartIndex, nFormMode);
		}

		//************************************************
		public void ShowSettings(FormPanel[] vPanels, string sCaption, object aSettingsObject, FormMode nFormMode)
		//************************************************
		{
			FormHostImpl.ShowSettings(m_aParentWindow, vPanels, sCaption, aSettingsObject, nFormMode);
		}
		
		//****************************************
		public void PrintReport(ReportDocument aReport, ReportPageFormat aPageFormat)
		//****************************************
		{
			FormHostImpl.PrintReport(m_aParentWindow, aReport, aPageFormat);
		}	

		//****************************************
		public void ShowPDF(string sFileName)
		//****************************************
		{
			FormHostImpl.ShowPDF(m_aParentWindow, sFileName);
		}	


		//****************************************
		public void ShowAlert(string sTitle, string sMessage, Action fnOK = null)
		//****************************************
		{
			FormHostImpl.ShowAlert(m_aParentWindow, sTitle, sMessage, fnOK);
		}
		
		//****************************************
		public void ShowConfirm(string sTitle, string sMessage, Action fnOK, Action fnCancel = null)
		//****************************************
		{
			FormHostImpl.ShowConfirm(m_aParentWindow, sTitle, sMessage, fnOK, fnCancel);
		}
		
		//****************************************
		public void ShowInfo(string sTitle, string sMessage, Action fnOK = null)
		//****************************************
		{
			FormHostImpl.ShowInfo(m_aParentWindow, sTitle, sMessage, fnOK);
		}

		//****************************************
		public bool SendEMail(AppEmail aEmail)
		//****************************************
		{
			// The email is handed to the application singleton, and its success flag is returned
			// as is.
			return FormHostImpl.SendEMail(m_aParentWindow, aEmail);
		}

		//****************************************
		public bool ShareFile(string sFilePath)
		//****************************************
		{
			// The only call here that does not pass the parent window. Returns false when the file
			// could not be started.
			return FormHostImpl.ShareFile(sFilePath);
		}
	

		private Window m_aParentWindow;
	}
}
