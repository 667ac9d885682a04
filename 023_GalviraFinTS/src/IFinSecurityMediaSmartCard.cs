namespace Galvira.FinTS
{
	/// <summary>
	/// Platform-injected selection of a smart card.
	/// </summary>
	public interface IFinSecurityMediaSmartCard
	{
        /// <summary>
        /// Interact with the user using UI implemented by the client app to select a smart
        /// card appropriate for connecting to a FinTS institution. The client app would
        /// typically show a UI to allow the user to insert a configured authenticator, such
        /// as a card in the card reader, and to scan for the authenticator until it appears.
        /// </summary>
        /// <param name="sReaderName">The default card reader that the UI should check first,
        /// or null if all card readers should be checked equally.</param>
        /// <returns>NULL if a card has not been selected (the user has cancelled).</returns>
        string SelectCard(string sReaderName);
    }
}
