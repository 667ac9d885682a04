using System;
using System.IO;
using Galvira.Printing;


namespace Galvira.Forms
{
    /// <summary>
    /// Form host delegate class. Subclass this to implement an explicit host
    /// that can forward calls, sanitize parameters, deal with on-screen history
    /// stacks, and other fun stuff.
    /// </summary>
    public class FormHostDelegate : IFormHost, IFormMessageBox
    {
        #region Fields

        IFormHost m_aFormHost;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor. Specify the form host to wrap.
        /// </summary>
        public FormHostDelegate(IFormHost aFormHost)
        {
            // The wrapped host is not null-checked. A null host fails only when the first call is
            // forwarded.
            m_aFormHost = aFormHost;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Show an alert dialog with OK button.
        /// </summary>
        public virtual void ShowAlert(string sTitle, string sMessage, Action fnOK)
        {
            m_aFormHost.ShowAlert(sTitle, sMessage, fnOK);
        }

        /// <summary>
        /// Show an informational message with OK button.
        /// </summary>
        public virtual void ShowInfo(string sTitle, string sMessage, Action fnOK)
        {
            m_aFormHost.ShowInfo(sTitle, sMessage, fnOK);
        }

        /// <summary>
        /// Show a confirm dialog with OK and Cancel buttons.
        /// </summary>
        public virtual void ShowConfirm(string sTitle, string sMessage,
            Action fnOK, Action fnCancel)
        {
            m_aFormHost.ShowConfirm(sTitle, sMessage, fnOK, fnCancel);
        }

        /// <summary>
        /// Show a prompt.
        /// </summary>
        public virtual void ShowPrompt(string sCaption, string sDescription)
        {
            m_aFormHost.ShowPrompt(sCaption, sDescription);
        }

        /// <summary>
        /// Show a prompt with a Cancel button.
        /// </summary>
        public virtual void ShowPrompt(string sCaption, string sDescription,
            string sCancel, Action fnOnCancel)
        {
            // The cancel callback belongs to the wrapped host. Overrides that replace the prompt
            // must still call fnOnCancel on cancel, or callers will wait forever.
            m_aFormHost.ShowPrompt(sCaption, sDescription, sCancel, fnOnCancel);
        }

        /// <summary>
        /// Hide a prompt, whether explicitly shown using ShowPrompt,
        /// or implicitly shown using DisplayForm in asynchronous mode.
        /// </summary>
        public virtual void HidePrompt()
        {
            // This hides both explicit prompts and the implicit prompt shown by an asynchronous
            // DisplayForm. Overrides that track prompts must account for both.
            m_aFormHost.HidePrompt();
        }

        /// <summary>
        /// Show a form using the specified form object and mode.
        /// </summary>
        public virtual void ShowForm(FormPanel aFormPanel,
            object aFormObject, FormMode nFormMode)
        {
            m_aFormHost.ShowForm(aFormPanel, aFormObject, nFormMode);
        }

        /// <summary>
        /// Show a wizard.
        /// </summary>
        public virtual void ShowWizard(FormWizard aWizard)
        {
            m_aFormHost.ShowWizard(aWizard);
        }

        /// <summary>
        /// Invoke the given method on the UI thread.
        /// </summary>
        public virtual void InvokeUI(Action fnAction)
        {
            // Marshalling to the UI thread is left entirely to the wrapped host. The delegate adds
            // no threading of its own.
            m_aFormHost.InvokeUI(fnAction);
        }

        /// <summary>
        /// Select a file to load, and call fnFileSelected() with the full path upon success.
        /// </summary>
        public virtual void SelectFile(string sFilePath, string sCaption,
            string sFileTypeName, string[] vsAllowedFileTypes, string[] vsExcludeFileTypes,
            Action<string> fnFileSelected, Action fnCancel)
        {
            // Either fnFileSelected, with the full path, or fnCancel is expected to run, so
            // callers can resume. The delegate passes both through unchanged.
            m_aFormHost.SelectFile(sFilePath, sCaption,
                sFileTypeName, vsAllowedFileTypes, vsExcludeFileTypes,
                fnFileSelected, fnCancel);
        }

        /// <summary>
        /// Save file.
        /// </summary>
        public virtual void SaveFileAs(object aObjectToSave, string sCaption,
            string sFileTypeName, string sDefaultFileName, string sDefaultFileExtension,
            string sDefaultDestinationDirectory, Action<Stream, object, string> fnSaveFileToStream,
            Action fnCancel)
        {
            // The save stream is produced by the wrapped host and handed to fnSaveFileToStream
            // together with aObjectToSave and a string argument. Overrides that wrap the callback
            // must keep that argument order.
            m_aFormHost.SaveFileAs(aObjectToSave, sCaption,
                sFileTypeName, sDefaultFileName, sDefaultFileExtension,
                sDefaultDestinationDirectory, fnSaveFileToStream,
                fnCancel);
        }

        /// <summary>
        /// Show a paged form, using the specified form objects, start index, and mode.
        /// </summary>
        public virtual void ShowForm(FormPanel aFormPanel,
            object[] vFormObjects, int nStartIndex, FormMode nFormMode)
        {
            // nStartIndex refers to a position in vFormObjects. This overload is distinct from the
            // single-object ShowForm, so overrides must handle both.
            m_aFormHost.ShowForm(aFormPanel, vFormObjects, nStartIndex, nFormMode);
        }

        /// <summary>
        /// Show a settings form.
        /// </summary>
        public virtual void ShowSettings(FormPanel[] vPanels,
            string sCaption, object aSettingsObject, FormMode nFormMode)
        {
            m_aFormHost.ShowSettings(vPanels, sCaption, aSettingsObject, nFormMode);
        }

        /// <summary>
        /// Print a report.
        /// </summary>
        public virtual void PrintReport(ReportDocument aReport, ReportPageFormat aPageFormat)
        {
            m_aFormHost.PrintReport(aReport, aPageFormat);
        }

        /// <summary>
        /// Show a PDF viewer, showing the PDF file with the given name.
        /// </summary>
        public virtual void ShowPDF(string sFileName)
        {
            m_aFormHost.ShowPDF(sFileName);
        }

        #endregion
    }
}
