namespace Galvira.AuthUI
{
	/// <summary>
	/// Platform screen implementation; each request reports completion through the given callback
	/// rather than returning a result.
	/// </summary>
	public interface IAuthUI
	{
		/// <summary>
		/// Gets the user's credentials based on the <see cref="AuthCredential">provided datastructure</see>.
		/// </summary>
		/// <param name="aCallback">Callback to notify when the input is finished.</param>
		/// <param name="aCredential">Describes the requested credential and receives the input.</param>
		void GetCredentials(IAuthCallback aCallback, AuthCredential aCredential);


		/// <summary>
		/// Asks the user to select an object from a list of objects.
		/// </summary>
		/// <param name="aCallback">Callback to notify when the selection is finished.</param>
		/// <param name="sHeading">Generic heading, e.g. "Displaying acknowledge options".</param>
		/// <param name="sPrompt">Speaking text of what to do</param>
		/// <param name="aDefaultObject">determines what entry in the list is selected, or null if no choice</param>
		/// <param name="vObjects">the objects to choose from</param>
		void SelectObject(IAuthCallback aCallback, string sHeading, string sPrompt, object aDefaultObject, object[] vObjects);
	}
}
