namespace Galvira.FinModel
{
	/// <summary>
	/// SEPA sequence type codes, kept as strings ready for use as written.
	/// </summary>
	public static class SepaSequenceType
	{
		public const string OOFF = "OOFF"; // One off
		public const string FRST = "FRST"; // First occurence of sequence
		public const string RCUR = "RCUR"; // Recurring occurence of sequence
		public const string FNAL = "FNAL"; // Final occurence of recurring sequence
	}
}
