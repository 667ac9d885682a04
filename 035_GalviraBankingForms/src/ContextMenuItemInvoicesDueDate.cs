/*
 * Menu item that opens one InvoiceDueDatePanel in edit mode over all selected items at once.
 */
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
    /// <summary>
    /// INVOICES PAGE CONTEXT MENU
    /// </summary>
    public class ContextMenuItemInvoicesDueDate : ContextMenuItem
    {
        public const string MENUITEMID = "ContextMenuItemInvoicesDueDate";

        public ContextMenuItemInvoicesDueDate(IFormHost aOwnerFormHost) : base(MENUITEMID, aOwnerFormHost)
        {
            this.Name = Txt.Get("ContextMenuItemInvoicesDueDate_Title"); 
            this.OpensDialog = true;
        }

        public override void OnActivated(ModelObjectList vSelectedItems)
        {
            // A null or empty selection opens nothing. Otherwise the selection is copied to an
            // array, so three selected invoices are edited in one panel.
            if (vSelectedItems != null && vSelectedItems.Count > 0)
            {
                InvoiceDueDatePanel panel = new InvoiceDueDatePanel(ModelSession.Singleton.Model);
                
                this.OwnerFormHost.ShowForm(panel, vSelectedItems.ToArray(), FormMode.Edit);
            }
        }
    }
}
