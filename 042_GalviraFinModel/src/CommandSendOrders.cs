using System;

namespace Galvira.FinModel
{
    /// <summary>
    /// Command that sends all pending orders to their respective target accts.
    /// This command is disabled while online banking is in progress
    /// or if there are no active orders.
    /// </summary>
    public class CommandSendOrders : Command
    {
        private Outbox m_aOutbox;
        private OnlineBanking m_aOnlineBanking;

        /// <summary>
        /// Constructs a command to send all pending orders.
        /// </summary>
        public CommandSendOrders(Model aModel, OnlineBanking aOnlineBanking)
            : base(Txt.Get("CommandSendOrders_Name"), Txt.Get("CommandSendOrders_Description"), "CommandSendOrders")
        {
            m_aOutbox = aModel.Outbox;
            m_aOnlineBanking = aOnlineBanking;

            m_aOutbox.Changed += new EventHandler(Outbox_Changed);
            m_aOnlineBanking.InProgressChanged += new EventHandler(OnlineBanking_InProgressChanged);

            Enabled = _DetermineEnabled();
        }

        protected override void Dispose(bool fDisposing)
        {
            if (m_aOutbox != null)
            {
                m_aOutbox.Changed -= new EventHandler(Outbox_Changed);
                m_aOutbox = null;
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
            // The orders are fetched again at execution time because the enabled state can be
            // stale.
            OutboxOrder[] vOrders = m_aOutbox.GetActiveOrders();

            // With no active orders nothing is sent and false is returned.
            return vOrders.Length > 0 && m_aOnlineBanking.SendOrders(vOrders) != null;
        }

        private void Outbox_Changed(object sender, EventArgs e)
        {
            Enabled = _DetermineEnabled();
        }

        private void OnlineBanking_InProgressChanged(object sender, EventArgs e)
        {
            Enabled = _DetermineEnabled();
        }

        private bool _DetermineEnabled()
        {
            if (m_aOnlineBanking.InProgress)
                return false;

            // Outbox changes alone do not re-check InProgress; that is handled by the
            // InProgressChanged handler.
            return m_aOutbox.HaveActiveOrders;
        }

    };
}
