using System;
using System.Diagnostics;
using System.Text;

namespace Galvira.FinModel
{
	/// <summary>
	/// Custom Trace Listener, um Online-Transaktionen aufzunehmen
	/// </summary>
	public class OnlineTraceListener : TraceListener
	{
		/// <summary>
		/// Buffer für integrierten Trace
		/// </summary>
		private StringBuilder m_aTraceBuffer;

		/// <summary>
		/// Konstuktor
		/// </summary>
		public OnlineTraceListener() : base()
		{
			// 16000 is only the initial capacity; the buffer grows beyond it as needed.
			m_aTraceBuffer = new StringBuilder(16000);
		}

		/// <summary>
		/// Liefert den Inhalt des Buffers zurück
		/// </summary>
		public string TraceText
		{
			get { return m_aTraceBuffer.ToString(); }
		}

		/// <summary>
		/// Gibt True, wenn der Buffer leer ist
		/// </summary>
		public bool IsEmpty
		{
			get { return m_aTraceBuffer.Length == 0; }
		}

		/// <summary>
		/// Schreibt einen Teilstring in den Buffer
		/// </summary>
		public override void Write(string sMessage)
		{
			m_aTraceBuffer.Append(sMessage);
		}

		/// <summary>
		/// Schreibt eine Zeile in den Buffer
		/// </summary>
		public override void WriteLine(string sMessage)
		{
			// AppendLine ends the line with Environment.NewLine, while Write adds no line break.
			m_aTraceBuffer.AppendLine(sMessage);
		}
	}
}
