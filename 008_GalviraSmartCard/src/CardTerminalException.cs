/*
 * Exception that carries a CardTerminalExceptionCode giving the reason for a card terminal
 * failure, readable through Code.
 */
using System;

namespace Galvira.SmartCard
{
	public sealed class CardTerminalException : ApplicationException
	{
		/// <summary>
		/// The error reason.
		///</summary>
		private	CardTerminalExceptionCode	m_nCode;
		
		public CardTerminalExceptionCode Code
		{
			get {return m_nCode;}
		}


		public CardTerminalException(CardTerminalExceptionCode nCode)
		{
			m_nCode = nCode;
		}

		public CardTerminalException(CardTerminalExceptionCode nCode, string sMessage) : base(sMessage)
		{
			m_nCode = nCode;
		}

		/// <summary>
		/// Wraps another exception with an empty message, keeping only the code and the inner
		/// exception.
		/// </summary>
		public CardTerminalException(CardTerminalExceptionCode nCode, Exception aInnerException) : base("", aInnerException)
		{
			m_nCode = nCode;
		}
	}
}
