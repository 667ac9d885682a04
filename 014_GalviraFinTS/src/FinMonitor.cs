/*
 * A single shared instance passes trace text to subscribers of MonitorTraceEvent. TraceMsgBuf
 * breaks a message buffer into one Trace call per part. Trace invokes the handlers one caller at a
 * time under a private lock.
 */
namespace Galvira.FinTS
{
	/// <summary>
	/// Public members of this class are thread-safe.
	/// </summary>
	public sealed class FinMonitor
	{
		#region Create

		private static FinMonitor g_aMonitor = new FinMonitor();
		public static FinMonitor Singleton
		{
			get { return g_aMonitor; }
		}

		private FinMonitor()
		{
		}

		#endregion

		#region Trace Event and Methods

		private object m_aMonitorTraceLock = new object();

		/// <summary>
		/// MonitorTrace event.
		/// </summary>
		public event FinMonitorTraceEventHandler MonitorTraceEvent;

		internal void Trace(FinDialog aDialog, string sTraceText)
		{
			if (MonitorTraceEvent != null)
			{
				lock (m_aMonitorTraceLock) // critical section
				{
					// Rechecking a local copy prevents a null invocation if the last handler
					// unsubscribes between the outer check and this point.
					FinMonitorTraceEventHandler aHandler = MonitorTraceEvent;
					if (aHandler != null)
					{
						FinMonitorTraceEventArgs aEventArgs = new FinMonitorTraceEventArgs(aDialog, sTraceText);
						aHandler(this, aEventArgs);
					}
				} // end: lock
			}
		}

		internal void TraceMsgBuf(FinDialog aDialog, FinMessageBuffer aMsgBuf)
		{
			if (MonitorTraceEvent != null)
			{
				// Traces a separator, then the header, each segment and the trailer as separate
				// lines.
				Trace(aDialog, "--------");
				Trace(aDialog, aMsgBuf.HeaderBuffer.ToString());
				foreach (FinSegmentBuffer aBuffer in aMsgBuf.Buffers)
				{
					Trace(aDialog, aBuffer.ToString());
				}
				Trace(aDialog, aMsgBuf.TrailerBuffer.ToString());
			}
		}

		#endregion
	}
}
