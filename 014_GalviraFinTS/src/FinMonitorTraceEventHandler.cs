namespace Galvira.FinTS
{
	/// <summary>
	/// The FinMonitorTraceEventHandler is a function pointer to an event that gets thrown at any time the framework wants to send trace information back to your application.
	/// </summary>
	public delegate void FinMonitorTraceEventHandler(object aSender, FinMonitorTraceEventArgs aEventArgs);
}
