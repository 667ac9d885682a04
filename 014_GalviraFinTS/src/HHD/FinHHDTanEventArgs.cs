/*
 * Carries the digit string FinHHD decodes from a successful TAN response.
 */
using System;

namespace Galvira.FinTS.HHD
{
	public class FinHHDTanEventArgs : EventArgs
	{
		private string m_sTan;

		public FinHHDTanEventArgs( string sTan )
		{
			m_sTan = sTan;
		}

		public string Tan
		{
			get
			{
				return m_sTan;
			}
		}
	}
}
