using System;

namespace Galvira.FinModel
{
/// <summary>
/// This class represents the collection of Alarms attached to an Acct.
/// </summary>
public sealed class AcctAlarms : ModelCollection
{
// Members:
private Acct m_aAcct;

// Constructors:
internal AcctAlarms(Acct aAcct)
	: base(aAcct.Model, (int)FileSegmentID.AcctAlarms, PersistFormat.Bin)
{
	m_aAcct = aAcct;
}

// Methods:
protected override void OnReadBin(PersistBinData aBinData)
{
	AcctAlarm aAlarm = new AcctAlarm(m_aAcct, aBinData);
	// Only keep later alarms, expired alarms are discarded:
	if (aAlarm.AlarmDateTime > System.DateTime.Now)
		this.LoadObject(aAlarm, false);
}

// Properties:
public Acct Acct { get { return m_aAcct; } }

// Methods:
public AcctAlarm AlarmAt(int nIndex)
{
	return (AcctAlarm)this.ObjectAt(nIndex);
}

public AcctAlarm FindAlarm(int nOID)
{
	return (AcctAlarm)this.FindObject(nOID);
}

public AcctAlarm FindAlarm(Paymt aPaymt)
{
	// Find alarm linked to given Paymt:
	int nOutlookOID = 0;
	switch (aPaymt.Type)
	{
	case PaymtType.Credit:
	case PaymtType.Debit:
		nOutlookOID = ((AcctPaymt)aPaymt).OutlookOID;
		break;

	case PaymtType.StandingExpense:
	case PaymtType.StandingIncome:
		nOutlookOID = ((AcctSto)aPaymt).OutlookOID;
		break;
	}
	// Payment types other than the four handled above, and payments without a linked alarm, return
	// null.
	if (nOutlookOID == 0)
		return null;
	return this.FindAlarm(nOutlookOID);
}

public void DeleteAlarm(int nOID)
{
	AcctAlarm aAlarm = this.FindAlarm(nOID);
	if (aAlarm != null)
		this.Remove(aAlarm);
}

// ModelCollection overrides:
protected override void OnChanged(EventArgs aArgs)
{
	base.OnChanged(aArgs);

	// Any alarm change is also reported as a change to the owning Acct's content.
	m_aAcct.OnContentChanged(EventArgs.Empty);
}
}	// end of class AcctAlarms
}	// end of namespace Galvira.FinModel
