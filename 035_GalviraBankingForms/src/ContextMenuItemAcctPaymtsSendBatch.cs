/*
 * Provides a context-menu item that sends the selected account payments together as one batch
 * order. On each refresh it asks BatchOrders which batch type the selection can form, and uses
 * that type to set the enabled state, icon and caption. Activation passes the list to
 * Payments.SendBatch and selects the new payment that comes back.
 */
using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.BankingForms
{
public class ContextMenuItemAcctPaymtsSendBatch : ContextMenuItem
{
	public ContextMenuItemAcctPaymtsSendBatch (IBankingFormHost aOwnerFormHost)
		: base ("ContextMenuItemAcctPaymtsSendBatch", aOwnerFormHost)
    {
		IconName = "MultPaymt";
		Name = Txt.Get ("ContextMenuItemAcctPaymtsSendBatch_Title");
		OpensDialog = true;
    }

	public const string MENUITEMID = "ContextMenuItemAcctPaymtsSendBatch";

	public override void OnRefreshEnabledState (ModelObjectList vSelectedItems)
	{
		bool bEnabled = false;
		// When batches are switched off or nothing is selected, the item is disabled and the icon
		// and caption keep their last values.
		if (!ModelOEM.NoBatch && vSelectedItems.Count > 0) {
			AcctPaymt aAcctPaymt = (AcctPaymt) vSelectedItems [0];
			OutboxOrderType nOrderType = aAcctPaymt.DeriveOrderType ();
			OutboxOrderType nBatchType = BatchOrders.CanObtainBatchOrder (vSelectedItems);
			if (nBatchType != OutboxOrderType.None) {
				// If the first payment's own type equals the batch type, the item is enabled only
				// when that payment is local or a failed outbox remittance; a differing type
				// enables it outright.
				if (nOrderType == nBatchType) {
					bEnabled = aAcctPaymt.IsLocal || aAcctPaymt.IsFailedOutboxRemitt;
				} else {
					bEnabled = true;
				}
			}
			if (nBatchType != OutboxOrderType.None) {
				IconName = _GetIconName (nBatchType);
				Name = OutboxOrderTypeConverter.GetOrderTypeText (nBatchType);
			} else {
				IconName = "MultPaymt";
				Name = Txt.Get ("ContextMenuItemAcctPaymtsSendBatch_Title");
			}
		}
		SetEnabled (bEnabled);
	}

	public override void OnActivated (ModelObjectList vList)
	{
		// Does nothing while a banking operation is running for this host.
		if (Banking.InProgress (OwnerFormHost)) {
			return;
		}
		if (vList != null && vList.Count > 0) {
			var aPayments = new Payments ((IBankingFormHost) OwnerFormHost);
			AcctPaymt aNewAcctPaymt = aPayments.SendBatch (vList);
			if (aNewAcctPaymt != null) {
				var vNewSelection = new ModelObjectList (aNewAcctPaymt);
				OnSelectObjects (vNewSelection);
			}
		}
	}

	/// <summary>
	/// Sepa and IntTransfer share one icon and SepaDirDeb has another; any other type gets the
	/// generic batch icon.
	/// </summary>
	static string _GetIconName (OutboxOrderType nOrderType)
	{
		switch (nOrderType) {
		case OutboxOrderType.Sepa:
		case OutboxOrderType.IntTransfer:
			return "MultRemitt";
		case OutboxOrderType.SepaDirDeb:
			return "MultDirDeb";
		}
		return "MultPaymt";
	}
}
} // namespace Galvira.BankingForms
