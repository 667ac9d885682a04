namespace Galvira.FinTS.Online
{
	/// <summary>
	/// Result of a FinTS Online Banking call
	/// </summary>
	public enum FinOnlineBankingResult
	{
		/// <summary>
		/// The operation was successful.
		/// </summary>
		Success = 0,

		/// <summary>
		/// The operation was cancelled (most likely by the user).
		/// </summary>
		Cancelled = 1,

		/// <summary>
		/// The operation failed to complete.
		/// </summary>
		Failed = 2
	}
}
