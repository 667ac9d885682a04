using Galvira.AppBase;
using Galvira.FinTS;

namespace Galvira.FinModel
{
    /// <summary>
    /// Implements the FinTS framework IFinTanMediaForm interface for our Model.
    /// </summary>
    internal class OnlineTanMediaFormFinTS : Galvira.FinTS.Online.IFinTanMediaForm
    {
        /// <summary>
        /// Constructor. Performs standard initialization of OnlineTanMediaFormFinTS instances.
        /// </summary>
        /// <param name="aContact">The OnlineContactFinTS object that the online script is processing.</param>
        /// <param name="aScript">The class instance implementing the GUI interaction.</param>
        public OnlineTanMediaFormFinTS(OnlineContactFinTS aContact, OnlineScript aScript)
        {
            m_aContact = aContact;
            m_aScript = aScript;
        }

        public FinTanMedia GetTanMedia(FinContact aContact, FinTanMedia[] vTanMedias)
        {
            string sHeading = Txt.Get("OnlineTanMediaFormFinTS_Heading");
            string sPrompt = Txt.Format("OnlineTanMediaFormFinTS_Prompt", aContact.ContactName);

            // Null or empty media yields null without prompting the user.
            if (vTanMedias == null || vTanMedias.Length == 0)
            {
                return null;
            }

            // The first medium is preselected in the user's choice.
            return (FinTanMedia)m_aScript.SelectObject(m_aContact, sHeading, sPrompt, vTanMedias[0], vTanMedias);
        }

        // Data

        OnlineContactFinTS m_aContact;
        OnlineScript m_aScript;
    }
}
