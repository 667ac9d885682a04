/*
 * Menu item that sends the selected outbox orders. It is enabled only when every selected order
 * has an order account and is Open. One order goes through Banking.SendOrder and several go
 * together through Banking.SendOrders.
 */
using System;
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
    /// <summary>
    /// OUTBOX PAGE CONTEXT MENU
    /// </summary>
    public class ContextMenuItemOutboxSend : ContextMenuItem
    {
        const string MENUITEMID = "OutboxSend";

        public ContextMenuItemOutboxSend(IBankingFormHost aOwnerFormHost) : base(MENUITEMID, aOwnerFormHost)
        {
            this.Name = Txt.Get("ContextMenuItemOutboxSend_Title");
            this.IconName = "ToolSend";
       }

        public override void OnRefreshEnabledState(ModelObjectList vSelectedItems)
        {
            // An empty selection disables the item. A single order without an account, or one not
            // Open, disables it for the whole selection. For example, two open orders plus one in
            // another state give disabled.
            bool enabled = vSelectedItems.Count > 0;

            if (enabled)
            {
                foreach (OutboxOrder order in vSelectedItems)
                {
                    if (order.OrderAcct == null || order.State != OutboxOrderState.Open)
                    {
                        enabled = false;
                        break;
                    }
                }
            }

            this.SetEnabled(enabled);
        }

        public override void OnActivated(ModelObjectList vSelectedItems)
        {
            // Activation guards null and empty selections itself, then returns when
            // Banking.InProgress reports true.
            if (vSelectedItems == null || vSelectedItems.Count == 0)
                return;

            if (Banking.InProgress(this.OwnerFormHost))
                return;

            // One selected order is sent alone. A larger selection is copied into a typed array of
            // the same length, so three orders give a three-element array for SendOrders.
            if (vSelectedItems.Count == 1)
            {
                OutboxOrder order = (OutboxOrder)vSelectedItems[0];

                Banking.SendOrder((IBankingFormHost)this.OwnerFormHost, order);
            }
            else
            {
                OutboxOrder[] orders = new OutboxOrder[vSelectedItems.Count];

                vSelectedItems.CopyTo(orders, 0);

                Banking.SendOrders((IBankingFormHost)this.OwnerFormHost, orders);
            }
        }
    }
}
