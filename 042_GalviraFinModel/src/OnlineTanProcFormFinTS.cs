using Galvira.AppBase;
using Galvira.FinTS;

namespace Galvira.FinModel
{
    /// <summary>
    /// Implements the FinTS framework IFinTanProcForm interface for our Model.
    /// </summary>
    internal class OnlineTanProcFormFinTS : Galvira.FinTS.Online.IFinTanProcForm
    {
        /// <summary>
        /// Constructor. Performs standard initialization of OnlineTanProcFormFinTS instances.
        /// </summary>
        /// <param name="aContact">The OnlineContactFinTS object that the online script is processing.</param>
        /// <param name="aScript">The class instance implementing the GUI interaction.</param>
        public OnlineTanProcFormFinTS(OnlineContactFinTS aContact, OnlineScript aScript)
        {
            m_aContact = aContact;
            m_aScript = aScript;
        }

        public FinTanProcInfo GetTanProc(FinContact aContact, FinTanProcInfo[] vTanProcs)
        {
            // With no procedures null is returned and no prompt is shown.
            if (vTanProcs == null || vTanProcs.Length == 0)
            {
                return null;
            }

            // When NoOrders is set, the first procedure is taken without asking the user.
            if (ModelOEM.NoOrders)
            {
                return vTanProcs[0];
            }

            // For this OEM an HHD optical procedure is preferred, otherwise the first one, and the
            // user is never asked.
            if (ModelOEM.OEMName == "BRABENIA")
            {
                // - special TPV selection for this OEM license:
                foreach (var aTanProc in vTanProcs)
                {
                    string sTechnicalId = aTanProc.TechnicalIdentification;
                    if (aTanProc.TanProcessParameters?.ZkaTanProc == "HHDOPT1" || sTechnicalId == "HHD1.3.0OPT")
                    {
                        return aTanProc;
                    }
                }

                return vTanProcs[0];
            }

            string sHeading = Txt.Get("OnlineTanProcFormFinTS_Heading");
            string sPrompt = Txt.Format("OnlineTanProcFormFinTS_Prompt", aContact.ContactName);

            var aDefaultTanProc = null as FinTanProcInfo;
            // The procedure that matches the contact's current security function is preselected;
            // if none matches there is no preselection.
            foreach (var aTanProc in vTanProcs)
            {
                if (aTanProc.SecurityFunction == aContact.SecurityFunction)
                {
                    aDefaultTanProc = aTanProc;
                    break;
                }
            }

            return (FinTanProcInfo)m_aScript.SelectObject(m_aContact, sHeading, sPrompt, aDefaultTanProc, vTanProcs);
        }

        // Data

        OnlineContactFinTS m_aContact;
        OnlineScript m_aScript;
    }
}
