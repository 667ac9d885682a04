namespace Galvira.FinTS
{
	/// <summary>
	/// The response for an order via HHD/UC.
	/// </summary>
	public class FinResponseHHDUC
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public FinResponseHHDUC()
		{
		}

	}
}
