/*
 * Menu item, also bound to F2, that shows one outbox order through Payments.ShowOutboxOrder, using
 * a shared show caption.
 */
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
    /// <summary>
    /// OUTBOX PAGE CONTEXT MENU
    /// </summary>
    public class ContextMenuItemOutboxShow : ContextMenuItemGenericBase<OutboxOrder>
    {
        public const string MENUITEMID = "ContextMenuItemOutboxShow";

        public ContextMenuItemOutboxShow(IBankingFormHost aOwnerFormHost) : base(MENUITEMID, aOwnerFormHost)
        {
            this.Name = Txt.Get("ModelContextMenuItem_Show");
            this.ShortcutKeys = CommandShortcutKey.F2;
        }

        protected override void OnActivated(OutboxOrder aObject)
        {
            // Opens without any Banking.InProgress check.
            Payments payments = new Payments((IBankingFormHost)this.OwnerFormHost);

            payments.ShowOutboxOrder(aObject);
        }
    }
}
