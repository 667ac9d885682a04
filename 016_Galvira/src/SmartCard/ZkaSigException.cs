using System;

namespace Galvira.SmartCard
{
	//-----------------------------------------------------------------------------------------
	/// <summary>
	/// A failed operation of the ZKA signature application, with the status word the card gave
	/// (EbicsSecurityMediumSeccos keeps it as its last error).
	/// </summary>
	public class ZkaSigException : Exception
	{
		//-------------------------------------------------------------------------------------
		public ZkaSigException(int nSW)
			: base("ZKA signature application: " + nSW.ToString("X4"))
		{
			m_nSW = nSW;
		}

		//-------------------------------------------------------------------------------------
		public int SW
		{
			get { return m_nSW; }
		}

		//-------------------------------------------------------------------------------------
		private readonly int m_nSW;
	}
}
