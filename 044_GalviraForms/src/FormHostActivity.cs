/*
 * Activity that serves as form host, message box and host activity, mostly by forwarding to
 * BotDialogs, BotProgressDialog, FormActivity and FormPrinter with itself as the context. ShowForm
 * wraps a panel in a new FormFragment and displays it. The dialog methods turn optional Action
 * callbacks into the dialogs' event handlers.
 */
using System;

using AndroidX.Fragment.App;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Runtime;

using Galvira.BotUtil;
using Galvira.Printing;

namespace Galvira.Forms
{
    /// <summary>
    /// Implements a very simple FormHost window/activity.
    /// </summary>
    public class FormHostActivity : BotSecureActivity, IFormHost, IFormMessageBox, IFormHostActivity
    {
        //=========================================================================================
        // IFormHostActivity

        /// <summary>The hosting activity.</summary>
        public FragmentActivity Activity { get { return this; } }

        //=========================================================================================
        // IFormMessageBox

        /// <summary>Shows alert message to user.</summary>
        public void ShowAlert(string sTitle, string sMessage, Action fnOK = null)
        {
            // The callback is optional; when it is null, dismissing the dialog does nothing more.
            // Alert takes the message before the title.
            BotDialogs.Alert(this, sMessage, sTitle, (a, e) =>
            {
                if (fnOK != null)
                    fnOK();
            });
        }

        /// <summary>Shows info message to user.</summary>
        public void ShowInfo(string sTitle, string sMessage, Action fnOK = null)
        {
            // Info takes the same argument order as Alert, message before title.
            BotDialogs.Info(this, sMessage, sTitle, (a, e) =>
            {
                if (fnOK != null)
                    fnOK();
            });
        }

        /// <summary>Shows confirmation message to user.</summary>
        public void ShowConfirm(string sTitle, string sMessage, Action fnOK,
            Action fnCancel = null)
        {
            // Confirm takes the title before the message, unlike Alert and Info. Each callback is
            // optional.
            BotDialogs.Confirm(this, sTitle, sMessage, (a, e) =>
            {
                if (fnOK != null)
                    fnOK();
            },
            (a, e) =>
            {
                if (fnCancel != null)
                    fnCancel();
            });
        }

        /// <summary>Shows user prompt.</summary>
        /// <remarks>
        /// FormPrompt.IsActive will change to True.
        /// </remarks>
        public void ShowPrompt(string sCaption, string sDescription)
        {
            // HidePrompt dismisses this dialog through DismissCurrentInstance, so no reference to
            // it is kept here.
            BotProgressDialog.ShowNewInstance(this, sCaption, sDescription, false);
        }

        /// <summary>Hide user prompt.</summary>
        /// <remarks>
        /// FormPrompt.IsActive will change to False.
        /// </remarks>
        public void HidePrompt()
        {
            BotProgressDialog.DismissCurrentInstance();
        }

        //=========================================================================================
        // IFormHost interface

        /// <summary>Shows form.</summary>
        public void ShowForm(FormPanel aFormPanel, object aFormObject, FormMode nFormMode)
        {
            FormFragment aFormFragment = new FormFragment();
            // The panel is cast to FormPanelImpl, so any other FormPanel type throws
            // InvalidCastException.
            aFormFragment.SetParam((FormPanelImpl)aFormPanel, aFormObject, nFormMode);

            FormActivity.ShowFragment(aFormFragment, this, 0, false);
        }

        /// <summary>Invokes method on UI thread.</summary>
        public void InvokeUI(Action fnAction)
        {
            // Activity returns this instance, so the action runs on this activity's UI thread.
            Activity.RunOnUiThread(fnAction);
        }

        /// <summary>Selects a local file to import.</summary>
        public void SelectFile(string sFilePath, string sCaption, string sFileTypeName,
            string[] vsAllowedFileTypes, string[] vsExcludeFileTypes,
            Action<string> fnFileSelected, Action fnCancel)
        {
            // Selection is always reported as cancelled: fnFileSelected is never invoked, and a
            // null fnCancel means nothing happens.
            if (fnCancel != null)
                fnCancel();
        }

        /// <summary>Prints a report.</summary>
        public void PrintReport(ReportDocument aReport, ReportPageFormat aPageFormat)
        {
            // A null page format falls back to portrait A4.
            if (aPageFormat == null)
                aPageFormat = ReportPageFormat.DefaultPortraitA4;

            FormPrinter.PrintReport(this, aReport, aPageFormat);
        }
    }
}
