namespace Galvira.FinTS
{
	/// <summary>
	/// Values of FinTanProcessParameters.TanMediaNameReqd (HITANS "TAN medium name required"):
	/// 0 not allowed, 1 optional, 2 required (the user picks one of his media).
	/// </summary>
	public static class FinTanMediaNameRequirement
	{
		public const int NotApplicable = 0;
		public const int RequiredMutable = 2;
	}
}
