/*
 * Builds the accounts context menu for the main window from edit, delete and home-screen items,
 * and defines the account edit and delete items. Edit opens the chosen account's details in Edit
 * mode. Delete turns the selection into an Acct array and passes it to Payments.DeleteAccts.
 */
using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.BankingForms
{
public class ContextMenuAccts : ContextMenu
{
	public ContextMenuAccts (IMainWindow aMainWindow) : base (MENUID, aMainWindow)
	{
		AddMenuItem (new ContextMenuItemAcctsEdit (aMainWindow));
		AddMenuItem (new ContextMenuItemAcctsDelete (aMainWindow));
		AddDivider ();
		AddMenuItem (new ContextMenuItemHomeInfo (aMainWindow));
		AddMenuItem (new ContextMenuItemHomeDetails (aMainWindow));
        AddMenuItem (new ContextMenuItemHomeSettings (aMainWindow));
        AddMenuItem (new ContextMenuItemHomeBalance (aMainWindow));
		AddDivider ();
		AddMenuItem (new ContextMenuItemHomeAccountList (aMainWindow));
	}

	const string MENUID = "ContextMenuAccts";
}

public class ContextMenuItemAcctsDelete : ContextMenuItemDelete
{
	public ContextMenuItemAcctsDelete (IBankingFormHost aOwnerFormHost)
		: base ("ContextMenuItemAcctsDelete", aOwnerFormHost)
    {
    }

    protected override void OnDelete (Payments aPayments, ModelObjectList vSelectedItems)
	{
		// The selection is converted with ToTypedArray<Acct> because DeleteAccts takes an array of
		// accounts, not a ModelObjectList.
		aPayments.DeleteAccts (vSelectedItems.ToTypedArray<Acct> (), null);
	}

	public const string MENUITEMID = "ContextMenuItemAcctsDelete";
}

public class ContextMenuItemAcctsEdit : ContextMenuItemEdit
{
	public ContextMenuItemAcctsEdit (IBankingFormHost aOwnerFormHost)
		: base ("ContextMenuItemAcctsEdit", aOwnerFormHost)
    {
    }

    protected override void OnEdit (Payments aPayments, ModelObject aObject)
	{
		// The cast throws if the selected object is not an Acct.
		Acct aAcct = (Acct) aObject;
		// Account details open for editing.
		aPayments.ShowAcctDetails (aAcct, FormMode.Edit);
	}

	public const string MENUITEMID = "ContextMenuItemAcctsEdit";
}
} // namespace Galvira.BankingForms
