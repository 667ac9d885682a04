using System;

namespace Galvira.FinModel
{
    /// <summary>
    /// Command that sends and receives all orders for accts that need it.
    /// This command is disabled while online banking is in progress
    /// or if there are no accts that need a rundruf.
    /// </summary>
    public class CommandRundruf : Command
    {
        private Accts m_aAccts;
        private OnlineBanking m_aOnlineBanking;

        /// <summary>
        /// Constructs a command to send and receive all orders.
        /// </summary>
        public CommandRundruf(Model aModel, OnlineBanking aOnlineBanking)
            : base(Txt.Get("CommandRundruf_Name"), Txt.Get("CommandRundruf_Description"), "CommandRundruf")
        {
            m_aAccts = aModel.Accts;
            m_aOnlineBanking = aOnlineBanking;

            m_aAccts.Changed += new EventHandler(Accts_Changed);
            // Both events can change the enabled state, so both are watched.
            m_aOnlineBanking.InProgressChanged += new EventHandler(OnlineBanking_InProgressChanged);

            Enabled = _DetermineEnabled();
        }

        protected override void Dispose(bool fDisposing)
        {
            if (m_aAccts != null)
            {
                m_aAccts.Changed -= new EventHandler(Accts_Changed);
                m_aAccts = null;
            }

            if (m_aOnlineBanking != null)
            {
                m_aOnlineBanking.InProgressChanged -= new EventHandler(OnlineBanking_InProgressChanged);
                m_aOnlineBanking = null;
            }

            base.Dispose(fDisposing);
        }

        protected override bool OnExecute()
        {
            // A null result from SendReceiveAll is reported as failure.
            return m_aOnlineBanking.SendReceiveAll(OnlineSendReceiveFlags.None) != null;
        }

        private void Accts_Changed(object sender, EventArgs e)
        {
            Enabled = _DetermineEnabled();
        }

        private void OnlineBanking_InProgressChanged(object sender, EventArgs e)
        {
            Enabled = _DetermineEnabled();
        }

        private bool _DetermineEnabled()
        {
            // Disabled while online banking runs, to avoid overlapping sessions.
            if (m_aOnlineBanking.InProgress)
                return false;

            // Enabled as soon as any account needs a rundruf; the rest are not checked.
            foreach (Acct aAcct in m_aAccts)
            {
                if (aAcct.IsRundrufAcct)
                    return true;
            }

            return false;
        }

    }
}
