namespace Galvira.FinTS.Online
{
	/// <summary>
	/// Implements the IFinTanProcForm interface to serve a TAN procedure for the current contact.
	/// </summary>
	public class FinBankingTanProcForm : IFinTanProcForm
	{
		/// <summary>
		/// Initializes this instance of FinBankingTanProcForm.
		/// </summary>
		public FinBankingTanProcForm()
		{
		}


		// IFinTanProcForm implementation

		public FinTanProcInfo GetTanProc(FinContact aContact, FinTanProcInfo[] vTanProcs)
		{
			// Always picks the first procedure without asking; null or empty input gives null,
			// which the manager treats as a cancel.
			return (vTanProcs != null && vTanProcs.Length > 0) ? vTanProcs[0] : null;
		}
	}
}
