namespace Galvira.FinModel
{
	/// <summary>
	/// Looks up data for a stock instrument and reports the outcome as a bool.
	/// </summary>
	public interface IStockInfoService
	{
		// Returns query result code.
		bool QueryInfo(StockInstrument aInstrument);
	}
}
