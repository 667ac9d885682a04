using System;
using Galvira.AuthUI;
using Galvira.Sepa.VerificationOfPayee;

namespace Galvira.FinModel
{
    /// <summary>
    /// A docket for runs with no user present. Output is discarded, prompts are cancelled and payee
    /// checks are declined.
    /// </summary>
    public class OnlineDocketUnattended : IOnlineDocket
    {
        //-----------------------------------------------------------------data members

        private OnlineScript m_aScript;
        private Action m_fnOnDocketClosed;

        //-----------------------------------------------------------------methods

        public void RunScript(OnlineScript aScript, Action fnOnDocketClosed)
        {
            m_aScript = aScript;
            m_fnOnDocketClosed = fnOnDocketClosed;
            aScript.Title = Txt.Get("OnlineBankingUnattended_DocketTitle");
            // The second argument starts the script in unattended mode.
            aScript.RunScript(this, true);
        }

        public void Cancel()
        {
        }

        public void Append(OnlineDocketIcon nIcon, string sText)
        {
            // This method is called by OnlineScript.
        }

        public void PlaySound(OnlineDocketSound nSound)
        {
            // This method is called by OnlineScript.
        }

        public void Finish(bool fClose)
        {
            // This method is called by OnlineScript.
            if (m_fnOnDocketClosed != null)
                m_fnOnDocketClosed();
            // Cleared after the call so the close callback runs at most once.
            m_fnOnDocketClosed = null;
        }

        public void GetCredential(AuthCredential aCredential)
        {
            // This method is called by OnlineScript.
            m_aScript.GetCredentialFinished(false); // empty credential means the user cancels
        }

        public void SelectObject(string sHeading, string sPrompt, object aDefaultObject, object[] vObjects)
        {
            // This method is called by OnlineScript.
            m_aScript.SelectObjectFinished(null);
        }

        public void ConfirmVerificationOfPayee(OnlineContact aContact, OutboxOrder aOrder, VopResult aVopResult)
        {
            // An unattended run never approves a payee mismatch.
            m_aScript.ConfirmVerificationOfPayeeFinished(OnlineDocketConfirmation.Declined);
        }
    }
}
