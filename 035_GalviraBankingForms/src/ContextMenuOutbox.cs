/*
 * Builds the outbox context menu: show and delete, a divider, then send and mark-as-read, all
 * sharing the same owner form host.
 */
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
    /// <summary>
    /// OUTBOX PAGE CONTEXT MENU
    /// </summary>
    public class ContextMenuOutbox : ContextMenu
    {
        const string MENUID = "ContextMenuOutbox";

        public ContextMenuOutbox(IBankingFormHost aOwnerFormHost) : base(MENUID, aOwnerFormHost)
        {
            this.AddMenuItem(new ContextMenuItemOutboxShow(aOwnerFormHost));
            this.AddMenuItem(new ContextMenuItemOutboxDelete(aOwnerFormHost));

            this.AddDivider();

            // Send and mark-as-read work on the whole selection, apart from show and delete above
            // the divider.
            this.AddMenuItem(new ContextMenuItemOutboxSend(aOwnerFormHost));
            this.AddMenuItem(new ContextMenuItemReadableObjectMarkAsRead(aOwnerFormHost));
        }
    }
}
