namespace Galvira.Interweb
{
	/// <summary>
	/// Event handler delegate for when an async HTTP client request is completed.
	/// </summary>
	public delegate void HttpSendRequestCompletedEventHandler(object aSender, HttpSendRequestCompletedEventArgs aEventArgs);
}
