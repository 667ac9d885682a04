namespace Galvira.FinTS
{
	/// <summary>
	/// Values of FinUserParamData.Usage (UPD usage, HIUPA): 0 only the orders and accounts the UPD
	/// lists may be used, 1 the UPD says nothing about those not listed.
	/// </summary>
	public static class FinAcctUsage
	{
		public const int DefinedAccounts = 0;
	}
}
