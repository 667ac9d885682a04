/*
 * Builds the portfolio context menu with edit, delete and stock-split entries, and defines the
 * edit and delete items, which hand their work to Payments. Delete passes the whole selection to
 * DeletePortfItems, and edit opens a single portfolio item.
 */
using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.BankingForms
{
public class ContextMenuAcctPortf : ContextMenu
{
	public ContextMenuAcctPortf (IBankingFormHost aOwnerFormHost) : base (MENUID, aOwnerFormHost)
	{
		AddMenuItem (new ContextMenuItemAcctPortfEdit (aOwnerFormHost));
		AddMenuItem (new ContextMenuItemAcctPortfDelete (aOwnerFormHost));
		AddDivider ();
		AddMenuItem (new ContextMenuItemEditStockSplits (aOwnerFormHost));
	}

	const string MENUID = "ContextMenuAcctPortf";
}

public class ContextMenuItemAcctPortfDelete : ContextMenuItemDelete
{
	public ContextMenuItemAcctPortfDelete (IBankingFormHost aOwnerFormHost)
		: base ("ContextMenuItemAcctPortfDelete", aOwnerFormHost)
    {
    }

    protected override void OnDelete (Payments aPayments, ModelObjectList vSelectedItems)
	{
		aPayments.DeletePortfItems (vSelectedItems, null);
	}

	public const string MENUITEMID = "ContextMenuItemAcctPortfDelete";
}

public class ContextMenuItemAcctPortfEdit : ContextMenuItemEdit
{
	public ContextMenuItemAcctPortfEdit (IBankingFormHost aOwnerFormHost)
		: base ("ContextMenuItemAcctPortfEdit", aOwnerFormHost)
    {
    }

    protected override void OnEdit (Payments aPayments, ModelObject aObject)
	{
		// The cast throws if the selected object is not an AcctPortfItem.
		AcctPortfItem aAcctPortfItem = (AcctPortfItem) aObject;
		// Although this is the edit item, the item opens in ReadOnly mode, not Edit mode.
		aPayments.ShowPortfItem (aAcctPortfItem, FormMode.ReadOnly);
	}

	public const string MENUITEMID = "ContextMenuItemAcctPortfEdit";
}
} // namespace Galvira.BankingForms
