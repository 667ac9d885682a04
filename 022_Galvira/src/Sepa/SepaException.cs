/*
 * Carries a SEPA error code with an optional path and message. The internal constructors fill the
 * three fields, and Message rebuilds its text from them on every read: it falls back to the code's
 * name when no message was given, and puts the path in front when one is set.
 */
using System;

namespace Galvira.Sepa {
	/// <summary>
	/// Sepa-Fehler/Ausnahmen.
	/// </summary>
	public class SepaException : Exception {
		/// <summary>
		/// Leaves the code at the enum's default value, and the path and message null.
		/// </summary>
		internal SepaException() {
		}//Konstruktor

		internal SepaException(SepaExceptionCode nExcptnCd) {
			m_nExcptnCd = nExcptnCd;
		}//Konstruktor

		internal SepaException(SepaExceptionCode nExcptnCd, string sMessage) {
			m_nExcptnCd = nExcptnCd;
			m_sMessage  = sMessage;
		}//Konstruktor

		internal SepaException(SepaExceptionCode nExcptnCd, string sPath, string sMessage) {
			m_nExcptnCd = nExcptnCd;
			m_sPath     = sPath;
			m_sMessage  = sMessage;
		}//Konstruktor

		/// <summary>
		/// Der Sepa-Fehlercode
		/// </summary>
		public SepaExceptionCode ExceptionCode {
			get { return m_nExcptnCd; }
		}//ExceptionCode

		/// <summary>
		/// Pfad, in dem der Fehler auftrat (optional).
		/// </summary>
		public string Path {
			get { return m_sPath; }
		}//Path

		/// <summary>
		/// Fehlermeldung.
		/// </summary>
		public override string Message {
			get {
				string	sMessage = m_sMessage;
				if (string.IsNullOrEmpty(sMessage)) {
					// With no stored message, each listed code maps to its own name and any other
					// value uses ToString(), so the text is never empty.
					switch (m_nExcptnCd) {
					case SepaExceptionCode.Unknown:         sMessage = "Unknown";			break;
					case SepaExceptionCode.InvalidIBAN:     sMessage = "InvalidIBAN";		break;
					case SepaExceptionCode.InvalidBIC:      sMessage = "InvalidBIC";		break;
					case SepaExceptionCode.CtrlSum:         sMessage = "CtrlSum";			break;
					case SepaExceptionCode.NbOfTxs:         sMessage = "NbOfTxs";			break;
					case SepaExceptionCode.InvalidElement:  sMessage = "InvalidElement";	break;
					default:								sMessage = m_nExcptnCd.ToString();break;
					}
				}
				// For example, path "A/B" with code CtrlSum yields "A/B: CtrlSum".
				if (!string.IsNullOrEmpty(m_sPath)) {
					sMessage = m_sPath + ": " + sMessage;
				}
				return sMessage;
			}
		}//Message

		private	SepaExceptionCode			m_nExcptnCd;
		private	string						m_sPath;
		private	string						m_sMessage;
	}//class SepaException

}//namespace Galvira.Sepa
