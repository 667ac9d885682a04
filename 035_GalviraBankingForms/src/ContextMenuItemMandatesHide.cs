/*
 * Menu item that marks every selected mandate as hidden. It is enabled when at least one of them
 * is still visible.
 */
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
    /// <summary>
    /// MANDATES PAGE CONTEXT MENU
    /// </summary>
    public class ContextMenuItemMandatesHide : ContextMenuItem
    {
        public const string MENUITEMID = "ContextMenuItemMandatesHide";

        public ContextMenuItemMandatesHide(IFormHost aOwnerFormHost) : base(MENUITEMID, aOwnerFormHost)
        {
            this.Name = Txt.Get("ContextMenuItemMandatesHide_Title"); 
        }

        public override void OnRefreshEnabledState(ModelObjectList vSelectedItems)
        {
            bool enabled = false;

            // The foreach casts each item to Mandate and stops at the first visible one. An empty
            // selection leaves the item disabled, while two hidden mandates and one visible one
            // enable it.
            foreach (Mandate mandate in vSelectedItems)
            {
                if (mandate.Hidden == false)
                {
                    enabled = true;
                    break;
                }
            }
            
            this.SetEnabled(enabled);
        }

        public override void OnActivated(ModelObjectList vSelectedItems)
        {
            // Sets Hidden on every selected mandate, including those already hidden.
            vSelectedItems.ForEach(aObject => ((Mandate)aObject).Hidden = true);
        }
    }
}
