/*
 * Lists the application's notifications on the main form and carries out what each one asks for.
 * Setup stores the main form and the notification model, then builds one NotificationItem per
 * model notification. HomeViewChanged rebuilds the whole list in the same way. Items call
 * ActivateNotification, which branches on the notification's action to navigation, wizards,
 * updates, file deletion or commands on the main form. Setup must come before the other methods,
 * because they use the stored fields. Dispose disposes the current items.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Galvira.AppBase;
using Galvira.BankingForms;
using Galvira.Forms;
using Galvira.Printing;
using Galvira.FinModel;

namespace Galvira.Banking
{
    #region NotificationsControl

    /// <summary>
    /// Powers NotificationsControl on the main form.
    /// </summary>
    public class NotificationsControl : ItemsControl, IDisposable
    {
        #region Constructors
        /// <summary>
        /// Default <see cref="NotificationsControl"/> constructor.
        /// </summary>
        public NotificationsControl()
        {
            // The list itself takes no focus, so keyboard focus lands on the notification items.
            this.Focusable = false;
        }
        #endregion Constructors

        #region Methods
        public void Setup(MainForm aMainForm, ModelNotifications aModelNotifications)
        {
            m_aMainForm = aMainForm;
            m_aModelNotifications = aModelNotifications;
            _UpdateItems();
        }

        /// <summary>
        /// <see cref="IDisposable"/> implementation.
        /// </summary>
        public void Dispose()
        {
            m_aMainForm = null; // not owned
            m_aModelNotifications = null; // not owned

            if (this.ItemsSource != null)
            {
                // The cast holds because _UpdateItems only ever assigns lists of NotificationItem.
                foreach (NotificationItem aNotificationControl in this.ItemsSource)
                {
                    aNotificationControl.Dispose();
                }
                this.ItemsSource = null;
            }
        }

        public void HomeViewChanged(EventArgs e)
        {
            _UpdateItems();
        }

        public void ActivateNotification(ModelNotification aNotification)
        {
            switch (aNotification.Action)
            {
                case ModelNotificationAction.NavigateToView:
                    // ActionContext must hold a ViewID here. Any overlap with the AllAcctViews
                    // mask routes through account navigation, which selects all accounts.
                    ViewID nViewID = (ViewID)aNotification.ActionContext;
                    if ((nViewID & ViewID.AllAcctViews) != ViewID.None)
                    {
                        // Accounts must be selected for views in these areas
                        m_aMainForm.NavigateAcct(ModelSession.Singleton.AllAcctsChoice, nViewID);
                    }
                    else
                    {
                        m_aMainForm.CommandNavigate(nViewID);
                    }
                    break;
                case ModelNotificationAction.DoUpdate:
                    new CommandAppUpdates(m_aMainForm).Execute();
                    break;
                case ModelNotificationAction.SendOrders:
                    BankingForms.Banking.SendOutbox(m_aMainForm, ModelSession.Singleton.Model.Outbox);
                    break;
                case ModelNotificationAction.DeleteFile:
                    string sFileName = (string)aNotification.ActionContext;
                    // A null or empty file name does nothing. Otherwise the file is deleted and
                    // the notification dismissed only after the user confirms.
                    if (!string.IsNullOrEmpty(sFileName))
                    {
                        m_aMainForm.ShowConfirm(null, Txt.Format("ViewHome_QuestionDeleteFile", sFileName), () =>
                        {
                            ModelSession.Singleton.Model.DeleteFile(sFileName);
                            aNotification.Dismiss();
                        }, null);
                    }
                    break;
                case ModelNotificationAction.AddAcct:
                    m_aMainForm.NewAcctWizard();
                    break;
                case ModelNotificationAction.AddContactFinTS:
                    m_aMainForm.NewFinWizard();
                    break;
                case ModelNotificationAction.AddContactEBICS:
                    m_aMainForm.NewEbicsWizard();
                    break;
                case ModelNotificationAction.UrlRequestAction:
                    m_aMainForm.Payments.ShowUrlRequest((SupaUrlRequest)aNotification.ActionContext);
                    break;
                case ModelNotificationAction.Purge:
                    new PurgeTask(ModelSession.Singleton.Model, m_aMainForm).Run();
                    break;
                // The command is looked up by CommandID. If it is missing or not a Command,
                // nothing runs; otherwise ActionContext is passed as its parameter.
                case ModelNotificationAction.ExecuteCommand:
                    (m_aMainForm.Commands.Get(aNotification.CommandID) as Command)?.Execute(aNotification.ActionContext);
                    break;
                default:
                    // Every action not listed above falls back to the notification's own Activate.
                    aNotification.Activate();
                    break;
            }
        }
        #endregion Methods

        #region Private methods
        private void _UpdateItems()
        {
            // A rebuild replaces every item control, so the old focused item leaves the tree. The
            // stashed ID moves focus to the new item for the same notification, but only if focus
            // was inside this list before, so a rebuild never pulls focus in from elsewhere.
            bool fKeepFocusWithin = this.IsKeyboardFocusWithin; // stash
            // This only matches when the item itself holds focus; when a child button inside it is
            // focused, the ID stays null.
            string sFocusedNotificationID = (Keyboard.FocusedElement as NotificationItem)?.NotificationID; // stash

            List<NotificationItem> aNotificationControls = new();
            NotificationItem aFocusItem = null;
            foreach (ModelNotification aModelNotification in m_aModelNotifications)
            {
                NotificationItem aNotificationControl = new NotificationItem(aModelNotification);
                // Plain notifications get their own style, and every other severity shares the
                // standard item style.
                if (aModelNotification.Severity == ModelNotificationSeverity.None)
                {
                    aNotificationControl.Style = (Style)this.FindResource("NotificationNoneItemStyle");
                }
                else
                {
                    aNotificationControl.Style = (Style)this.FindResource("NotificationItemStyle");
                }
                // Setting the item as its own data context lets the template bind directly to its
                // properties.
                aNotificationControl.DataContext = aNotificationControl; // for binding to self
                aNotificationControls.Add(aNotificationControl);

                if (!string.IsNullOrEmpty(sFocusedNotificationID) && aModelNotification.ID == sFocusedNotificationID)
                {
                    aFocusItem = aNotificationControl;
                }
            }
            this.ItemsSource = aNotificationControls;

            if (fKeepFocusWithin && aFocusItem != null)
            {
                aFocusItem.Focus();
            }
        }
        #endregion Private methods

        #region Private fields and constants
        MainForm m_aMainForm;
        ModelNotifications m_aModelNotifications;
        #endregion Private fields and constants
    }
    #endregion NotificationsControl
}
