namespace Galvira.FinTS.Online
{
	/// <summary>
	/// Implements the IFinBankingPinStore interface to provide a temporary storage for a PIN obtained from the user.
	/// </summary>
	public class FinBankingPin : IFinBankingPinStore
	{
		/// <summary>
		/// Kept in memory only; the contact argument is ignored, so one instance serves the same
		/// PIN to every contact.
		/// </summary>
		string m_sPin;

		/// <summary>
		/// Creats a pin store object that provides temporary storage for a PIN obtained from the user.
		/// </summary>
		/// <param name="sPin">The PIN as obtained from the user.</param>
		public FinBankingPin(string sPin)
		{
			m_sPin = sPin;
		}


		// IFinBankingPinStore implementation

		public string GetStoredPin(FinContact aContact)
		{
			return m_sPin;
		}

		/// <summary>
		/// Passing null clears the PIN, so the next lookup falls through to a prompt.
		/// </summary>
		public void SetStoredPin(FinContact aContact, string sPin)
		{
			m_sPin = sPin;
		}
	}
}
