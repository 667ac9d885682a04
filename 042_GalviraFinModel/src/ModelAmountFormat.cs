namespace Galvira.FinModel
{
	/// <summary>
	/// Current is zero, so the default value means the current setting.
	/// </summary>
	public enum ModelAmountFormat : int
	{
		Current = 0,
		System,
		German,
		English,
		Swiss, // German-based with apostrophe grouping character
		AltGerman, // 6 decimals for special amounts
		AltEnglish, // 6 decimals for special amounts
	}
}
