/*
 * Read-only event data holding the dialog and the trace text of one Trace call. Only this library
 * can create it, because the constructor is internal.
 */
using System;

namespace Galvira.FinTS
{
	public class FinMonitorTraceEventArgs : EventArgs
	{
		#region Create

		private readonly FinDialog m_aDialog;
		private readonly string m_sTraceText;

		public FinDialog Dialog
		{
			get { return m_aDialog; }
		}

		public string TraceText
		{
			get { return m_sTraceText; }
		}

		internal FinMonitorTraceEventArgs(FinDialog aDialog, string sTraceText)
		{
			m_aDialog = aDialog;
			m_sTraceText = sTraceText;
		}

		#endregion
	}
}
