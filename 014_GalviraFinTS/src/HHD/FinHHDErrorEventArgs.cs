/*
 * Reports a failed HHD command with its status word, which stays 0 unless given, and builds its
 * text through FinHHD.GetErrorText.
 */
using System;

namespace Galvira.FinTS.HHD
{
	public class FinHHDErrorEventArgs : EventArgs
	{
		private FinHHDError m_nError;
		private int m_nSW;

		public FinHHDErrorEventArgs( FinHHDError nError, int nSW=0 )
		{
			m_nError = nError;
			m_nSW = nSW;
		}

		public FinHHDError Error
		{
			get
			{
				return m_nError;
			}
		}

		public int SW
		{
			get
			{
				return m_nSW;
			}
		}

		public string ErrorText
		{
			get
			{
				return FinHHD.GetErrorText( m_nError, m_nSW );
			}
		}
	}
}
