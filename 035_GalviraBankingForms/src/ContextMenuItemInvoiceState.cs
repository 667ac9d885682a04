/*
 * Menu item bound to one InvoiceState that assigns that state to every selected invoice.
 */
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
    /// <summary>
    /// INVOICE STATE CONTEXT MENU
    /// </summary>
    public class ContextMenuItemInvoiceState : ContextMenuItem
    {
        const string MENUITEMID = "ContextMenuItemInvoiceState";

        /// <summary>
        /// The state this item applies, fixed at construction.
        /// </summary>
        InvoiceState m_nInvoiceState;

        /// <summary>
        /// The item ID is the shared prefix plus the state's code, so each state yields its own ID.
        /// </summary>
        public ContextMenuItemInvoiceState(IFormHost aOwnerFormHost, InvoiceState nState) : base(MENUITEMID + InvoiceStateConverter.ToCode(nState), aOwnerFormHost)
        {
            this.Name = InvoiceStateConverter.ToDisplayString(nState);
            m_nInvoiceState = nState;
        }

        public override void OnActivated(ModelObjectList vSelectedItems)
        {
            // Every selected object is cast to Invoice, so anything else in the selection throws
            // InvalidCastException.
            vSelectedItems.ForEach(aModelObject => ((Invoice)aModelObject).InvoiceState = m_nInvoiceState);
        }
    }
}
