/*
 * Command that regroups the model's accounts by holder name through AcctGroups.GroupByHolderName.
 * It is enabled only while the account list is non-empty, and that is rechecked each time Accts
 * raises Changed.
 */
using System;

namespace Galvira.FinModel
{
    public sealed class CommandGroupByHolderName : Command
    {
        private Accts m_vAccts;
        private AcctGroups m_vGroups;

        public CommandGroupByHolderName(Model aModel)
            : base(Txt.Get("CommandGroupByHolderName_Name"), Txt.Get("CommandGroupByHolderName_Description"), null)
        {
            m_vAccts = aModel.Accts;
            m_vGroups = aModel.Groups;
            Enabled = _GetEnabled();
            // This subscription keeps Enabled in step with the account count until Dispose removes
            // it.
            m_vAccts.Changed += Accts_Changed;
        }

        protected override void Dispose(bool fDisposing)
        {
            if (m_vAccts != null)
            {
                m_vAccts.Changed -= Accts_Changed;
                // Nulling the field makes a repeated Dispose skip the unsubscribe.
                m_vAccts = null;
            }
            base.Dispose(fDisposing);
        }

        protected override bool OnExecute()
        {
            m_vGroups.GroupByHolderName();
            return true;
        }

        private void Accts_Changed(object sender, EventArgs e)
        {
            Enabled = _GetEnabled();
        }

        private bool _GetEnabled()
        {
            return m_vAccts.Count > 0;
        }
    }
}
