/*
 * Presents the model's outbox orders as a list view. The constructor subscribes to the outbox's
 * Changed event so that any change refreshes the view, and Dispose removes that handler and drops
 * the reference. The badge shows the number of active orders. The send command is created once,
 * stored in Commands and has its enabled state recomputed each time it is produced. GetDefault
 * picks the order to select first.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Galvira.BankingForms;
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingViews
{
    public class OutboxView : ModelObjectView<OutboxOrder>
    {
        #region Public Methods
        public OutboxView(Model aModel)
            : base(aModel, ViewID.BankOrders)
        {
            m_vOutbox = aModel.Outbox;
            m_vOutbox.Changed += Outbox_Changed;
        }

        public override void Dispose()
        {
            // The null check lets a second Dispose skip unsubscribing.
            if (m_vOutbox != null)
            {
                m_vOutbox.Changed -= Outbox_Changed;
                m_vOutbox = null;
            }
            base.Dispose();
        }

        #endregion

        #region Public Overrideable Properties

        public override string EmptyText
        {
            get
            {
                return Txt.Get("OutboxView_Empty");
            }
        }

        public override string BadgeText
        {
            get
            {
                int nActiveCount = m_vOutbox.ActiveCount;
                // A zero count gives null, so no badge is shown; e.g. 3 active orders show "3".
                return nActiveCount != 0 ? nActiveCount.ToString() : null;
            }
        }

        public override int UnreadCount
        {
            get
            {
                return m_vOutbox.UnreadCount;
            }
        }

        #endregion

        #region Protected properties
        protected override Command OnProduceCheckAllCommand(IBankingFormHost aFormHost)
        {
            CommandOutboxCheckAll vCommand = new CommandOutboxCheckAll(aFormHost);
            return vCommand;
        }

        #endregion

        #region Domain-specific Properties

        public bool HaveActiveOrders
        {
            get
            {
                return m_vOutbox.HaveActiveOrders;
            }
        }

        #endregion

        #region Public Methods

        public Command ProduceSendCommand(IBankingFormHost aFormHost)
        {
            // Looks the command up by name, so it is created and added only on the first call.
            Command vCommand = (Command)Commands.Get("CommandOutboxSend");
            if (vCommand == null)
            {
                vCommand = new CommandOutboxSend(aFormHost);
                Commands.Add(vCommand);
            }
            // The enabled state is recalculated against this view on every call, not only at
            // creation.
            vCommand.RefreshEnabledState(this);
            return vCommand;
        }

        /// <summary>
        /// Returns the first active order if there is one, otherwise the last order, e.g. index 3
        /// of 4 when none is active, or null for an empty outbox.
        /// </summary>
        public OutboxOrder GetDefault()
        {
            if (m_vOutbox.Count > 0)
            {
                OutboxOrder[] vActiveOrders = m_vOutbox.GetActiveOrders();
                if (vActiveOrders.Length > 0)
                {
                    return vActiveOrders[0];
                }
                return m_vOutbox.OutboxOrderAt(m_vOutbox.Count - 1);
            }
            return null;
        }

        /// <summary>
        /// Forwards to the outbox, so each call must be paired with EndUpdate.
        /// </summary>
        public void BeginUpdate()
        {
            m_vOutbox.BeginUpdate();
        }

        public void EndUpdate()
        {
            m_vOutbox.EndUpdate();
        }

        #endregion

        #region Protected Overrideable Methods

        protected override IEnumerable OnProvideCollection()
        {
            return m_vOutbox;
        }

        #endregion

        #region Delegates and Events

        void Outbox_Changed(object sender, EventArgs e)
        {
            Refresh(e);
        }

        #endregion

        #region Private attributes
        /// <summary>
        /// Set in the constructor and cleared in Dispose.
        /// </summary>
        private Outbox m_vOutbox;
        #endregion
    }
}
