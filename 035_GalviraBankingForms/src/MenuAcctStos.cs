/*
 * Builds the standing-order context menu and defines items that accept, cancel, delete, edit, or
 * turn a standing order into a direct debit. Accept and reject appear only when automatic adding
 * of standing orders is on in the model settings, and direct debit only when direct debits are
 * allowed. Items that compare order states share AreAllSameState from ContextMenuItemAcctStoBase.
 * Bank actions and dialogs go through a new Payments object for the host.
 */
using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.BankingForms
{
public class ContextMenuAcctStos : ContextMenu
{
	public ContextMenuAcctStos (IBankingFormHost aOwnerFormHost) : base (MENUID, aOwnerFormHost)
	{
		AddMenuItem (new ContextMenuItemAcctStoEdit (aOwnerFormHost));
		AddMenuItem (new ContextMenuItemAcctStoDelete (aOwnerFormHost));
		AddDivider ();
		// The settings are read once here, so changing DoNotAutoAddStos later does not alter a
		// menu that already exists.
		if (!ModelSession.Singleton.Model.Settings.DoNotAutoAddStos) {
			AddMenuItem (new ContextMenuItemAcctStoAccept (aOwnerFormHost));
			AddMenuItem (new ContextMenuItemAcctStoReject (aOwnerFormHost));
			AddDivider ();
		}
		AddMenuItem (new ContextMenuItemAcctStoRemitt (aOwnerFormHost));
		AddMenuItem (new ContextMenuItemAcctStoSchedule (aOwnerFormHost));
		if (!ModelOEM.NoDirDeb) {
			AddMenuItem (new ContextMenuItemAcctStoDirDeb (aOwnerFormHost));
		}
		AddDivider ();
		AddMenuItem (new ContextMenuItemAcctStoMakePayment (aOwnerFormHost));
		AddDivider ();
		AddMenuItem (new ContextMenuItemAcctStoSetup (aOwnerFormHost));
		AddMenuItem (new ContextMenuItemAcctStoModify (aOwnerFormHost));
		AddMenuItem (new ContextMenuItemAcctStoCancel (aOwnerFormHost));
		AddDivider ();
		Add (new ContextMenuPayment (aOwnerFormHost));
		if (!ModelOEM.NoCategories) {
			AddMenuItem (new ContextMenuItemCategory (aOwnerFormHost));
		}
	}

	const string MENUID = "ContextMenuAcctStos";
}

public class ContextMenuItemAcctStoAccept : ContextMenuItemAcctStoBase
{
	public const string MENUITEMID = "ContextMenuItemAcctStoAccept";

	public ContextMenuItemAcctStoAccept (IFormHost aOwnerFormHost)
		: base ("ContextMenuItemAcctStoAccept", aOwnerFormHost)
	{
		Name = Txt.Get ("ContextMenuItemAcctStoAccept_Title");
		IconName = "ToolPaymtAck";
	}

	public override void OnRefreshEnabledState (ModelObjectList vSelectedItems)
	{
		// Accept is enabled only when every selected order is Pending.
		SetEnabled (AreAllSameState (vSelectedItems, AcctStoState.Pending));
	}

	public override void OnActivated (ModelObjectList vSelectedItems)
	{
		// Each selected order is accepted through AcceptAutoSto.
		ModelObjectList.ForEach (vSelectedItems, delegate (ModelObject aObject) {
			AcctSto aAcctSto = (AcctSto) aObject;
			aAcctSto.AcceptAutoSto ();
		});
	}
}

public class ContextMenuItemAcctStoBase : ContextMenuItem
{
	public ContextMenuItemAcctStoBase (string sMenuItem, IFormHost aOwnerFormHost) : base (sMenuItem, aOwnerFormHost)
	{
	}

	protected bool AreAllSameState (ModelObjectList vSelectedItems, AcctStoState nStoState)
	{
		// A null or empty selection counts as not matching.
		if (vSelectedItems == null || vSelectedItems.Count == 0) {
			return false;
		}
		foreach (AcctSto aAcctSto in vSelectedItems) {
			// Only the low 16 bits of State are compared, so higher bits do not prevent a match.
			// For example, Pending plus 0x10000 still counts as Pending.
			if (((int) aAcctSto.State & 0xffff) != (int) nStoState) {
				return false;
			}
		}
		return true;
	}
}

public class ContextMenuItemAcctStoCancel : ContextMenuItemAcctStoBase
{
	const string MENUITEMID = "AcctStoCancel";

	public ContextMenuItemAcctStoCancel (IFormHost aOwnerFormHost) : base (MENUITEMID, aOwnerFormHost)
	{
		Name = Txt.Get ("ContextMenuItemAcctStoCancel_Title");
		OpensDialog = true;
	}

	public override void OnRefreshEnabledState (ModelObjectList vSelectedItems)
	{
		bool bEnabled = false;
		if (vSelectedItems.Count == 1) {
			// The as-cast turns a selection that is not an AcctSto into null, which _IsBankSto
			// rejects.
			bEnabled = _IsBankSto (vSelectedItems [0] as AcctSto);
		}
		SetEnabled (bEnabled);
	}

	public override void OnActivated (ModelObjectList vSelectedItems)
	{
		// Does nothing while a banking operation is running for this host.
		if (Banking.InProgress (OwnerFormHost)) {
			return;
		}
		if (vSelectedItems.Count == 1) {
			var aPayments = new Payments ((IBankingFormHost) OwnerFormHost);
			AcctSto aAcctSto = vSelectedItems [0] as AcctSto;
			if (_IsBankSto (aAcctSto)) {
				aPayments.CancelStandingOrder (aAcctSto);
			}
		}
	}

	/// <summary>
	/// Cancel needs an order on an online account whose full State is Standing (not masked, unlike
	/// AreAllSameState) and whose class is BankSto.
	/// </summary>
	static bool _IsBankSto (AcctSto aAcctSto)
	{
		// Cannot cancel local AcctStos
		return (aAcctSto != null &&
			aAcctSto.Acct != null &&
			aAcctSto.Acct.IsOnlineAccount &&
			aAcctSto.State == AcctStoState.Standing &&
			aAcctSto.Class == PaymtClass.BankSto);
	}
}

public class ContextMenuItemAcctStoDelete : ContextMenuItemDelete
{
	public ContextMenuItemAcctStoDelete (IBankingFormHost aOwnerFormHost)
		: base ("ContextMenuItemAcctStoDelete", aOwnerFormHost)
    {
    }

    protected override void OnDelete (Payments aPayments, ModelObjectList vSelectedItems)
	{
		aPayments.DeleteStandingOrders (vSelectedItems, null);
	}

	public const string MENUITEMID = "ContextMenuItemAcctStoDelete";
}

public class ContextMenuItemAcctStoDirDeb : ContextMenuItemAcctStoBase
{
	public const string MENUITEMID = "ContextMenuItemAcctStoDirDeb";

	public ContextMenuItemAcctStoDirDeb (IBankingFormHost aOwnerFormHost)
		: base ("ContextMenuItemAcctStoDirDeb", aOwnerFormHost)
	{
		IconName = "DirDeb";
		Name = OutboxOrderTypeConverter.GetOrderTypeText (OutboxOrderType.InstanceDirDeb);
		OpensDialog = true;
	}

	public override void OnRefreshEnabledState (ModelObjectList vSelectedItems)
	{
		SetEnabled (_CanCreateDirDeb (vSelectedItems));
	}

	public override void OnActivated (ModelObjectList vSelectedItems)
	{
		if (_CanCreateDirDeb (vSelectedItems)) {
			AcctSto aSto = (AcctSto) vSelectedItems [0];
			// CreatePaymt(true) builds a payment from the order, and NewSepaDirDeb then opens it
			// in ConfirmOrder mode.
			AcctPaymt aAcctPaymt = aSto.CreatePaymt (true);
			var aPayments = new Payments ((IBankingFormHost) OwnerFormHost);
			aPayments.NewSepaDirDeb (aAcctPaymt, OrderFormMode.ConfirmOrder);
		}
	}

	static bool _CanCreateDirDeb (ModelObjectList vSelectedItems)
	{
		if (vSelectedItems != null) {
			if (vSelectedItems.Count == 1) {
				AcctSto aSto = vSelectedItems [0] as AcctSto;
				if (aSto != null) {
					// Direct debit is offered only for a single local order whose Debit is false.
					return !aSto.Debit && aSto.IsLocal;
				}
			}
		}
		return false;
	}
}

public class ContextMenuItemAcctStoEdit : ContextMenuItemEdit
{
	public ContextMenuItemAcctStoEdit (IBankingFormHost aOwnerFormHost)
		: base ("ContextMenuItemAcctStoEdit", aOwnerFormHost)
    {
    }

	protected override bool OnEnableEdit (ModelObject aObject)
	{
		AcctSto aAcctSto = aObject as AcctSto;
		// Editing requires an AcctSto whose IsEditable is true; any other object disables the
		// item.
		return aAcctSto != null && aAcctSto.IsEditable;
	}

	protected override void OnEdit (Payments aPayments, ModelObject aObject)
	{
		AcctSto aAcctSto = (AcctSto) aObject;
		aPayments.EditPaymt (aAcctSto);
	}

	public const string MENUITEMID = "ContextMenuItemAcctStoEdit";
}
} // namespace Galvira.BankingForms
