/*
 * Menu item for one account that copies its IBAN to the application clipboard and shows the copied
 * value in an info message.
 */
using Galvira.AppBase;
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
    /// <summary>
    /// HOMEPAGE ACCOUNT ITEM CONTEXT MENU
    /// </summary>
    public class ContextMenuItemHomeCopyIBAN : ContextMenuItemGenericBase<Acct>
    {
        public const string MENUITEMID = "ContextMenuItemHomeCopyIBAN";

        public ContextMenuItemHomeCopyIBAN(IFormHost aOwnerFormHost) : base(MENUITEMID, aOwnerFormHost)
        {
            this.IconName = "ToolCopy";
            this.Name = Txt.Get("ContextMenuItemHomeCopyIBAN_Caption");
        }

        protected override bool OnGetEnabledState(Acct aObject)
        {
            // Disabled when the IBAN is null or empty, because then there is nothing to copy.
            return string.IsNullOrEmpty(aObject.IBAN) == false;
        }

        protected override void OnActivated(Acct aObject)
        {
            // The message appears only when SetText returns true. The cast requires the owner host
            // to implement IFormMessageBox and throws InvalidCastException if it does not.
            if (App.Singleton.Clipboard.SetText(aObject.IBAN))
            {
                ((IFormMessageBox)this.OwnerFormHost).ShowInfo(null, Txt.Format("ContextMenuItemHomeCopyIBAN_CopiedToClipboard", aObject.IBAN), null);
            }
        }
    }
}
