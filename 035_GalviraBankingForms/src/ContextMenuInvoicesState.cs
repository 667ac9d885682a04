/*
 * Builds the submenu that sets invoice states. It has a localized title and no icon or access
 * text, and holds one ContextMenuItemInvoiceState per state in the order New, Accepted, Charged,
 * Rejected.
 */
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
    /// <summary>
    /// INVOICES PAGE STATE CONTEXT MENU
    /// </summary>
    public class ContextMenuInvoicesState : ContextMenu
    {
        const string MENUID = "ContextMenuInvoicesState";

        public ContextMenuInvoicesState(IFormHost aOwnerFormHost) : base(MENUID, aOwnerFormHost)
        {
            this.IconName = null;
            this.Name = Txt.Get("ContextMenuInvoicesState_Title"); 
            this.CaptionAccessText = null;

            // Each item keeps its own InvoiceState, so the submenu's item order is the order in
            // which the states are listed.
            this.AddMenuItem(new ContextMenuItemInvoiceState(aOwnerFormHost, InvoiceState.New));
            this.AddMenuItem(new ContextMenuItemInvoiceState(aOwnerFormHost, InvoiceState.Accepted));
            this.AddMenuItem(new ContextMenuItemInvoiceState(aOwnerFormHost, InvoiceState.Charged));
            this.AddMenuItem(new ContextMenuItemInvoiceState(aOwnerFormHost, InvoiceState.Rejected));
        }
    }
}
