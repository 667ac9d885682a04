/*
 * Base for edit items that act on exactly one selected object. It sets the shared edit caption,
 * icon and F2 shortcut, and enables itself only when a single object is selected and OnEnableEdit
 * accepts it. On activation it passes that object, with a new Payments instance, to the subclass's
 * OnEdit.
 */
using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.BankingForms
{
    public abstract class ContextMenuItemEdit : ContextMenuItem
    {
        protected abstract void OnEdit(Payments aPayments, ModelObject aObject);

        public ContextMenuItemEdit(string sMenuItemID, 
            IBankingFormHost aFormHost)
            : base(sMenuItemID, aFormHost)
        {
            Name = Txt.Get("ModelContextMenuItem_Edit");
            IconName = "ToolEdit";
            ShortcutKeys = CommandShortcutKey.F2;
        }

        public sealed override void OnRefreshEnabledState(
            ModelObjectList vSelectedItems)
        {
            bool bEnabled = false;
            // Two or more selected objects give null here, so the item is disabled. For example,
            // selecting 3 categories disables Edit, while selecting 1 lets OnEnableEdit decide.
            ModelObject o = _GetSingleModelObject(vSelectedItems);
            if (o != null)
            {
                bEnabled = OnEnableEdit(o);
            }

            SetEnabled(bEnabled);
        }

        public sealed override void OnActivated(ModelObjectList vSelectedItems)
        {
            // Edit is skipped while Banking reports work in progress, the same guard the delete
            // item uses.
            if (Banking.InProgress(OwnerFormHost))
            {
                return;
            }

            ModelObject o = _GetSingleModelObject(vSelectedItems);
           
            if (o != null)
            {
                Payments aPayments = new Payments((IBankingFormHost)OwnerFormHost);

                OnEdit(aPayments, o);
            }
        }

        // ----------------------------------------------------------
        // Virtual methods for overriding
        // ----------------------------------------------------------

        protected virtual bool OnEnableEdit(ModelObject aObject)
        {
            return true;
        }

        // ----------------------------------------------------------
        // Auxiliary methods
        // ----------------------------------------------------------

        ModelObject _GetSingleModelObject(ModelObjectList vSelectedItems)
        {
            // Returns the sole object only for a count of exactly 1; a null, empty or multiple
            // selection yields null.
            if (vSelectedItems != null && vSelectedItems.Count == 1)
            {
                return vSelectedItems[0];
            }

            return null;
        }
    }
}
