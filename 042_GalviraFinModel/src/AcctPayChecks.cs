/*
 * Keeps an account's pay checks: builds them from binary data, cleans up a removed check's outbox
 * order and splits, and forwards outbox updates to the linked check.
 */
namespace Galvira.FinModel;

public class AcctPayChecks : PaymtsCollection
{
internal
	AcctPayChecks(Model aModel, Acct aAcct) : base(aModel, aAcct)
	{
	}


public AcctPayCheck[] GetPayChecks()
	{
	int loc_count = Count;
	AcctPayCheck[] loc_array = new AcctPayCheck[loc_count];

	for (int i=0 ; i < loc_count ; i++)
		loc_array[i] = (AcctPayCheck)ObjectAt(i);

	return loc_array;
	}


protected override
	ModelObject OnLoadObject(PersistBinData aBinData)
	{
	return new AcctPayCheck(Model, Acct, aBinData);
	}


protected override 
	void OnObjectRemoved(ModelObject aObject)
	{
	var loc_payCheck = (AcctPayCheck)aObject;
	// Fetched before the link is cleared; only an active order is pulled from its outbox.
	var loc_outboxOrder = loc_payCheck.GetOutboxOrder();
	loc_payCheck.InternalClearOutboxOID();
	if (loc_outboxOrder != null && loc_outboxOrder.State == OutboxOrderState.Active)
		loc_outboxOrder.Outbox.Remove(loc_outboxOrder);
	Acct.PayCheckSplits.RemovePayCheckSplits(loc_payCheck.OID);
	}


protected override
	void OnChanged(ModelCollectionChangedEventArgs aArgs)
	{
	base.OnChanged(aArgs);
	AcctPayCheckNotification.ProduceNotifications(Model);
	}





internal
	void OutboxNotify(OutboxOrder aOrder)
	{
	// Stops at the first check whose OutboxOID matches, so at most one check is notified.
	foreach (AcctPayCheck loc_check in this)
		{
		if (loc_check.OutboxOID == aOrder.OID)
			{
			loc_check.OutboxNotify(aOrder);
			break;
			}
		}
	}
}
