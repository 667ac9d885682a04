using Galvira.FinTS;

namespace Galvira.FinModel
{
	/// <summary>
	/// OnlineContactZombie objects hold the stored data of an OnlineContact together with
	/// its contact collection and file path, without instantiating the contact itself.
	/// </summary>
	public class OnlineContactZombie
	{
		// - Private Fields ------------------------------
		private OnlineContacts m_aContacts;
		/// <summary>
		/// Path of the stored contact file, kept apart from the data so the contact can be
		/// recreated or deleted later without being loaded first.
		/// </summary>
		private string m_sFilePath;
		/// <summary>
		/// Raw stored data; no contact is built from it here.
		/// </summary>
		private OnlineContactData m_aContactData;

		// - Constructor ------------------------------

		public OnlineContactZombie( OnlineContacts aContacts, string sFilePath, OnlineContactData aContactData )
		{
			m_aContacts = aContacts;
			m_sFilePath = sFilePath;
			m_aContactData = aContactData;
		}

		// - Public Properties ------------------------

		public OnlineContacts Contacts { get { return m_aContacts; } }
		public string FilePath { get { return m_sFilePath; } }
		public OnlineContactData Data { get { return m_aContactData; } }
	}
}
