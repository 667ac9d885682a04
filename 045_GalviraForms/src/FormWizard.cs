using System.Collections.Generic;

using Galvira.AppBase;

namespace Galvira.Forms
{
    /// <summary>
    /// This class defines a "wizard" that presents a series of panels to
    /// the user to lead them step by step through a process.
    /// </summary>
    public abstract class FormWizard
    {
        /// <summary>
        /// Marks a wizard not yet started, kept apart from the negative values that mean finished.
        /// </summary>
        private const int                       CURRENT_PANEL_NONE = -2;

        protected FormWizard()
        {
        }

        // Don't access this directly, use the public accessor
        private Stack<int>                      m_vPanelHistory = new Stack<int>();
        private int                             m_nCurrentPanel = CURRENT_PANEL_NONE;

        public int CurrentPanel
        {
            get
            {
                if (m_nCurrentPanel == CURRENT_PANEL_NONE)
                {
                    // The start panel is read lazily on first access, so a subclass can override
                    // StartPanel without relying on constructor order.
                    m_nCurrentPanel = StartPanel;
                }
                return m_nCurrentPanel;
            }
        }

        protected abstract FormPanel OnCreatePanel(int nPanelNumber);

        public abstract void WizardOK();
        public abstract void WizardCancel();

        public int PanelHistoryCount
        {
            get { return m_vPanelHistory.Count; }
        }

        // Call this when the OK button is pressed to next panel, return false if we're done. 
        public bool WizardNext()
        {
            // Reading CurrentPanel first resolves the start panel if the wizard has not yet
            // started.
            if (CurrentPanel >= 0)
            {
                // The panel being left is pushed so Back can return to it, even when the next
                // panel ends the wizard.
                m_vPanelHistory.Push(m_nCurrentPanel);
                m_nCurrentPanel = OnWizardNext(m_nCurrentPanel);
            }
            return (m_nCurrentPanel >= 0);
        }

        // Call this when the back button is pressed to get the previous panel, return false if no more history
        public bool WizardBack()
        {
            if (m_vPanelHistory.Count > 0)
            {
                // Going back pops history, so a later Next pushes the panel again instead of
                // building duplicates.
                m_nCurrentPanel = m_vPanelHistory.Pop();
                return true;
            }
            return false;

        }

        // Call this to wipe out our panel history form the stack (rare). 
        public void ClearPanelHistory()
        {
            m_vPanelHistory.Clear();
        }

        // Call this on a panel to set up its FormTitle*, with information about the overall wizard
        // NOTE: this does NOT generate either the form cancel or OK buttons (since the wizard handles those), 
        // the app has to add the back and either forward or done if it needs to.
        public FormPanel CreatePanel(int nPanelNumber)
        {
            FormPanel aPanel = OnCreatePanel(nPanelNumber);
            aPanel.FormTitle = WizardTitle;
            return aPanel;
        }

        public virtual int StartPanel
        {
            get { return (0); }
        }

        public virtual string WizardTitle
        {
            get { return null; }
        }

        // Determines which panel follows the current one (for a one way wizard).
        // Return a negative number to end the wizard.
        public virtual int OnWizardNext(int nPanelNumber)
        {
            // By default panels run in order: 0, 1, 2 and so on, with no end unless a subclass
            // returns a negative number.
            return (++nPanelNumber);
        }
    }
}
