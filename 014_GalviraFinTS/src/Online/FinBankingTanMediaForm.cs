namespace Galvira.FinTS.Online
{
	/// <summary>
	/// Implements the IFinTanMediaForm interface to serve a TAN medium for the current contact.
	/// </summary>
	public class FinBankingTanMediaForm : IFinTanMediaForm
	{
		/// <summary>
		/// Initializes this instance of FinBankingTanMediaForm.
		/// </summary>
		public FinBankingTanMediaForm()
		{
		}


		// IFinTanMediaForm implementation

		public FinTanMedia GetTanMedia(FinContact aContact, FinTanMedia[] vTanMedias)
		{
			// Always picks the first medium without asking; null or empty input gives null, which
			// the manager treats as a cancel.
			return (vTanMedias != null && vTanMedias.Length > 0) ? vTanMedias[0] : null;
		}
	}
}
