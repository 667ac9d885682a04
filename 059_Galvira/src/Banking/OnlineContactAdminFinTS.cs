/*
 * Gives the application access to FinTS contact administration through a single FinAdmin. That
 * FinAdmin is created on first use from the contact folder and the model's bank file. The class
 * shows the admin dialog and offers PIN block revocation, key change and profile change, each run
 * only when the contact's flags allow it. It also runs a new-contact wizard, whose trace is saved
 * whether or not the wizard succeeds; the resulting contact is then wrapped and added to the
 * model's contacts. The contact list is refreshed after the admin dialog and after a profile
 * change that returns a result.
 */
using System;
using System.Windows.Forms;

using Galvira.FinModel;
using Galvira.FinTS;
using Galvira.FinTS.Banks;
using Galvira.FinTS.Forms;

namespace Galvira.Banking
{
    #region OnlineContactAdminFinTS

    // Provides Administration for OnlineContactFinTS instances.
    public class OnlineContactAdminFinTS
    {
        public OnlineContactAdminFinTS(Model aModel, IFinContactFolder aContactFolder)
        {
            m_aModel = aModel;
            m_aContactFolder = aContactFolder;
        }

        private FinAdmin Admin
        {
            get
            {
                // Created on first use and reused afterwards, so all calls share one FinAdmin.
                if (m_aAdmin == null)
                {
                    FinBanksFile aFinBanksFile = m_aModel.BankInfoService.LegacyFinBanksFile;
                    m_aAdmin = new FinAdmin(m_aContactFolder, aFinBanksFile);
                }
                return m_aAdmin;
            }
        }

        public void ShowAdmin(IWin32Window aParentForm)
        {
            FinAdminMainForm aFinAdminForm = new FinAdminMainForm(this.Admin);
            aFinAdminForm.ShowDialog(aParentForm);
            // The form is disposed once the modal dialog closes. The contacts are refreshed
            // afterwards because the dialog may have edited them.
            aFinAdminForm.Dispose();

            m_aModel.Contacts.Refresh(); // may have changed
        }

        public void RevokePinBlock(IWin32Window aParentForm, OnlineContactFinTS aContactFinTS)
        {
            // Only PIN/TAN contacts qualify; any other contact is ignored without notice.
            if (aContactFinTS.FinContact.IsPinTan)
            {
                this.Admin.RevokePinBlock(aParentForm, aContactFinTS.FinContact);
            }
        }

        public void KeyChange(IWin32Window aParentForm, OnlineContactFinTS aContactFinTS)
        {
            // Key change needs an RSA contact that is already synchronised; otherwise nothing
            // happens.
            if (aContactFinTS.FinContact.IsRSA && aContactFinTS.FinContact.IsSynchronised)
            {
                this.Admin.KeyChange(aParentForm, aContactFinTS.FinContact);
            }
        }

        public void ProfileChange(IWin32Window aParentForm, OnlineContactFinTS aContactFinTS)
        {
            if (aContactFinTS.FinContact.IsRSA && aContactFinTS.FinContact.IsSynchronised)
            {
                // A non-null result marks a completed profile change, and only then are contacts
                // refreshed.
                if (this.Admin.ProfileChange(aParentForm, aContactFinTS.FinContact) != null)
                {
                    m_aModel.Contacts.Refresh(); // must be refreshed after Profile Change
                }
            }
        }

        /// <summary>
        /// Walk the user through creation of a new Contact.
        /// </summary>
        /// <param name="aParentForm">Parent window for the wizard.</param>
        /// <returns>An online contact if all went well. Returns null if user aborted.</returns>
        public OnlineContact NewContactWizard(IWin32Window aParentForm, out bool fIniWait)
        {
            // fIniWait is needed to re-resolve at this level because of the tiered modelling.
            fIniWait = false;

            FinContact aFinContact = null;
            // The finally block removes the listener and saves the trace even if the wizard throws
            // or the user aborts.
            FinAdminTraceListener aFinAdminTraceListener = FinAdminTraceListener.Install();
            try
            {
                aFinContact = this.Admin.NewContact(aParentForm, false);
            }
            finally
            {
                aFinAdminTraceListener.Remove();
                m_aModel.Traces.SaveTrace(DateTime.Now, Txt.Get("OnlineContactAdminFinTS_NewContactTrace"), aFinAdminTraceListener.TraceString);
            }

            if (aFinContact is null)
            {
                return null;
            }
            string sIniWait = aFinContact["IniWait"];
            // Only the exact text "true" sets the flag; a missing entry or "True" leaves it false.
            fIniWait = sIniWait == "true";

            // The new contact is registered with the model before it is returned to the caller.
            OnlineContactFinTS aContactFinTS = m_aModel.Contacts.FactoryFinTS.CreateContactFinTS(aFinContact);
            m_aModel.Contacts.AddContact(aContactFinTS);
            return aContactFinTS;
        }
        #endregion OnlineContactAdminFinTS

        #region Private fields and constants
        private Model m_aModel;
        private Galvira.FinTS.Forms.FinAdmin m_aAdmin;
        private Galvira.FinTS.IFinContactFolder m_aContactFolder;
        #endregion Private fields and constants
    }
}
