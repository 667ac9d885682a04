/*
 * Menu item that makes every selected mandate visible again. It is enabled when at least one of
 * them is hidden.
 */
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
    /// <summary>
    /// MANDATES PAGE CONTEXT MENU
    /// </summary>
    public class ContextMenuItemMandatesShow : ContextMenuItem
    {
        public const string MENUITEMID = "ContextMenuItemMandatesShow";

        public ContextMenuItemMandatesShow(IFormHost aOwnerFormHost) : base(MENUITEMID, aOwnerFormHost)
        {
            this.Name = Txt.Get("ContextMenuItemMandatesShow_Title"); 
        }

        public override void OnRefreshEnabledState(ModelObjectList vSelectedItems)
        {
            bool enabled = false;

            // The foreach casts each item to Mandate and stops at the first hidden one. An empty
            // selection leaves the item disabled, while two visible mandates and one hidden one
            // enable it.
            foreach (Mandate mandate in vSelectedItems)
            {
                if (mandate.Hidden)
                {
                    enabled = true;
                    break;
                }
            }
            
            this.SetEnabled(enabled);
        }

        public override void OnActivated(ModelObjectList vSelectedItems)
        {
            // Clears Hidden on every selected mandate, including those already visible.
            vSelectedItems.ForEach(aObject => ((Mandate)aObject).Hidden = false);
        }
    }
}
