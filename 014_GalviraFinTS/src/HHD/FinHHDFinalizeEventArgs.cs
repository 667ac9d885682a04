/*
 * Carries the value FinHHD reads from a finalize response, or 0.
 */
using System;

namespace Galvira.FinTS.HHD
{
	public class FinHHDFinalizeEventArgs : EventArgs
	{
		private int m_nOut;

		public FinHHDFinalizeEventArgs( int nOut=0 )
		{
			m_nOut = nOut;
		}

		public int Out
		{
			get
			{
				return m_nOut;
			}
		}
	}
}
