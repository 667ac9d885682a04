namespace Galvira.FinModel
{
	/// <summary>
	/// Explicit batch format.
	/// </summary>
	[System.Flags]
	public enum BatchFormat
	{
		/// <summary>
		/// Format is automatically determined.
		/// </summary>
		Automatic = 0x00,
		/// <summary>
		/// Payment batch accoring to PAIN.001 (SEPA credit transfer).
		/// </summary>
		PAIN_001 = 0x01,
		/// <summary>
		/// Direct debit payment batch accoring to PAIN.008 (SEPA direct debit).
		/// </summary>
		PAIN_008 = 0x02,
		/// <summary>
		/// Payment batch according DTA-ZV (DTAZV).
		/// </summary>
		DTAZV = 0x80
	}
} // namespace Galvira.FinModel
