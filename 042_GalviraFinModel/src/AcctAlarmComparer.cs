using System.Collections;
using System.Collections.Generic;

namespace Galvira.FinModel
{

/// <summary>
/// This class compares AcctAlarm objects on their AlarmDateTime properties.
/// </summary>
public class AcctAlarmComparer : IComparer, IComparer<AcctAlarm>
{
// IComparer:
public int Compare(object x, object y)
{
	return _Compare((AcctAlarm)x, (AcctAlarm)y);
}

// IComparer<AcctAlarm>:
int IComparer<AcctAlarm>.Compare(AcctAlarm x, AcctAlarm y)
{
	return _Compare(x, y);
}

private int _Compare(AcctAlarm x, AcctAlarm y)
{
	// Reference equality also covers the case where both are null.
	if (x == y)
		return 0;
	int nRetVal = 0;
	if (x == null)
		nRetVal = -1;
	else if (y == null)
		nRetVal = 1;
	else
	{
		nRetVal = x.AlarmDateTime.CompareTo(y.AlarmDateTime);
		if (nRetVal == 0)
			nRetVal = x.OID - y.OID;
	}
	return nRetVal;
}
}	// end of class AcctAlarmComparer
}	// end of namespace Galvira.FinModel
