using System;

namespace Galvira.FinModel
{
    /// <summary>
    /// Command that causes all accounts to be organized into account type groups.
    /// </summary>
    public sealed class CommandGroupByAcctType : Command
    {
        private Accts m_vAccts;
        private AcctGroups m_vGroups;

        /// <summary>
        /// Constructs a command to organize all accounts into account type groups.
        /// </summary>
        public CommandGroupByAcctType(Model aModel)
            : base(Txt.Get("CommandGroupByAcctType_Name"), Txt.Get("CommandGroupByAcctType_Description"))
        {
            m_vAccts = aModel.Accts;
            m_vGroups = aModel.Groups;

            // The initial state is set before subscribing; later changes arrive through
            // Accts_Changed.
            Enabled = _GetEnabled();
            m_vAccts.Changed += new EventHandler(Accts_Changed);
        }

        protected override void Dispose(bool fDisposing)
        {
            if (m_vAccts != null)
            {
                m_vAccts.Changed -= new EventHandler(Accts_Changed);
                m_vAccts = null;
            }

            base.Dispose(fDisposing);
        }

        protected override bool OnExecute()
        {
            m_vGroups.GroupByAcctType();
            
            return true;
        }

        private void Accts_Changed(object sender, EventArgs e)
        {
            Enabled = _GetEnabled();
        }

        private bool _GetEnabled()
        {
            // Enabled whenever at least one account exists, of any type.
            return m_vAccts.Count > 0;
        }
    }
}
