/*
 * Passes the FinHHDSecoderInfo from a successful Secoder info response to ReceiveSecoderInfo
 * handlers.
 */
using System;

namespace Galvira.FinTS.HHD
{
	public class FinHHDSecoderInfoEventArgs : EventArgs
	{
		private FinHHDSecoderInfo m_aSecoderInfo;

		public FinHHDSecoderInfoEventArgs( FinHHDSecoderInfo aSecoderInfo )
		{
			m_aSecoderInfo = aSecoderInfo;
		}

		public FinHHDSecoderInfo SecoderInfo
		{
			get
			{
				return m_aSecoderInfo;
			}
		}
	}
}
