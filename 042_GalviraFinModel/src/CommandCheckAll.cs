using System;

namespace Galvira.FinModel
{
    /// <summary>
    /// Command that checks all accts for statement updates.
    /// This command is typically disabled if statement update is not currently possible.
    /// </summary>
    public sealed class CommandCheckAll : Command
    {
        private Accts m_aAccts;

        /// <summary>
        /// Constructs a command to check all stmt accts for updates.
        /// </summary>
        public CommandCheckAll(Model aModel)
            : base(Txt.Get("CommandCheckAll_Name"), Txt.Get("CommandCheckAll_Description"), "CommandCheckAll")
        {
            m_aAccts = aModel.Accts;
            // The enabled state tracks both structural and content changes of the accounts.
            m_aAccts.Changed += new EventHandler(Accts_Changed);
            m_aAccts.ContentChanged += new EventHandler(Accts_ContentChanged);

            Enabled = m_aAccts.EnableCheckAll;
        }

        protected override void Dispose(bool fDisposing)
        {
            if (m_aAccts != null)
            {
                // Removing a new delegate works because delegates for the same target and method
                // compare equal.
                m_aAccts.Changed -= new EventHandler(Accts_Changed);
                m_aAccts.ContentChanged -= new EventHandler(Accts_ContentChanged);
                m_aAccts = null;
            }

            base.Dispose(fDisposing);
        }

        protected override bool OnExecute()
        {
            m_aAccts.CheckAll();
            // The enabled state is re-read because checking may change whether another check is
            // possible.
            Enabled = m_aAccts.EnableCheckAll;
            return true;
        }

        private void Accts_Changed(object sender, EventArgs e)
        {
            Enabled = m_aAccts.EnableCheckAll;
        }

        private void Accts_ContentChanged(object sender, EventArgs e)
        {
            Enabled = m_aAccts.EnableCheckAll;
        }
    }
}
