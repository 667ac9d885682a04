/*
 * Base for delete items. It sets the shared delete caption, icon and Del shortcut, and enables
 * itself only for a non-empty selection the subclass accepts. On activation it hands the selection
 * to the subclass's OnDelete together with a fresh Payments object.
 */
using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.BankingForms
{
    public abstract class ContextMenuItemDelete : ContextMenuItem
    {
        protected abstract void OnDelete(
            Payments aPayments, ModelObjectList vSelectedItems);

        public ContextMenuItemDelete(string sMenuItemID, 
            IBankingFormHost aFormHost)
            : base(sMenuItemID, aFormHost)
        {
            Name = Txt.Get("ModelContextMenuItem_Delete");
            IconName = "ToolDelete";
            ShortcutKeys = CommandShortcutKey.Del;
        }

        public sealed override void OnRefreshEnabledState(
            ModelObjectList vSelectedItems)
        {
            bool bEnabled = false;

            if (vSelectedItems != null && vSelectedItems.Count > 0)
            {
                bEnabled = OnEnableDelete(vSelectedItems);
            }

            SetEnabled(bEnabled);
        }

        public sealed override void OnActivated(ModelObjectList vSelectedItems)
        {
            // Nothing is deleted while Banking reports work in progress for the owner host, even
            // if the item is enabled.
            if (Banking.InProgress(OwnerFormHost))
            {
                return;
            }

            if (vSelectedItems != null && vSelectedItems.Count > 0)
            {
                // The owner host is cast to IBankingFormHost, the type the constructor takes.
                Payments aPayments = new Payments((IBankingFormHost)OwnerFormHost);

                OnDelete(aPayments, vSelectedItems);
            }
        }

        // ----------------------------------------------------------
        // Virtual methods for overriding
        // ----------------------------------------------------------

        protected virtual bool OnEnableDelete(ModelObjectList vSelectedItems)
        {
            // The default accepts any non-empty selection; subclasses can narrow it.
            return true;
        }
    }
}
