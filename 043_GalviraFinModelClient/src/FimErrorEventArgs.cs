using System;

/////////////////////////////////////////////////////////////////////////

namespace Galvira.FinModelClient {
	/// <summary>
	/// Provides data for an error event.
	/// </summary>
	public class FimErrorEventArgs : EventArgs {
		/// <summary>See <see cref="EndPoint"/>.</summary>
		private string m_sEndPoint;
		/// <summary>See <see cref="HttpStatus"/>.</summary>
		private int m_nHttpStatus;
		/// <summary>See <see cref="ErrorResponse"/>.</summary>
		private FimErrorResponse m_aErrorResponse;

		/// <summary>Initialises a new instance.</summary>
		public FimErrorEventArgs(string sEndPoint, int nHttpStatus, FimErrorResponse aErrorResponse) {
			m_sEndPoint = sEndPoint;
			m_nHttpStatus = nHttpStatus;
			m_aErrorResponse = aErrorResponse;
		}

		/// <summary>Gets the endpoint URL that produced the error.</summary>
		public string EndPoint {
			get { return m_sEndPoint; }
		}

		/// <summary>Gets the HTTP status code of the error.</summary>
		public int HttpStatus {
			get { return m_nHttpStatus; }
		}

		/// <summary>Gets the error result parsed from the response.</summary>
		public FimErrorResponse ErrorResponse {
			get { return m_aErrorResponse; }
		}

		/// <summary>Returns a representation for diagnostic purposes.</summary>
		public override string ToString() {
			string sString = string.Empty;

			if (!string.IsNullOrEmpty(m_sEndPoint)) {
				sString += m_sEndPoint + "\r\n";
			}

			sString += "HTTP " + m_nHttpStatus.ToString();

			if (m_aErrorResponse != null) {
				sString += "\r\n" + m_aErrorResponse.ToString();
			}

			return sString;
		}
	}
}
