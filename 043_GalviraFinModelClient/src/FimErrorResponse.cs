using System;
using Galvira.AppBase;
using Galvira.Json;

/////////////////////////////////////////////////////////////////////////

namespace Galvira.FinModelClient {
	/// <summary>
	/// Holds a response data structure for an error.
	/// </summary>
	public class FimErrorResponse {
		/// <summary>See <see cref="ErrorName"/>.</summary>
		private string m_sErrorName;
		/// <summary>
		/// See <see cref="ErrorMessage"/>.</summary>
		private string m_sErrorMessage;
		/// <summary>
		/// See <see cref="Diagnostic"/>.</summary>
		private string m_sDiagnostic;

		/// <summary>Initialises a new instance.</summary>
		public FimErrorResponse(string sErrorName, string sErrorMessage, string sDiagnostic = null) {
			m_sErrorName = sErrorName;
			m_sErrorMessage = sErrorMessage;
			m_sDiagnostic = sDiagnostic;
		}

		/// <summary>Creates a new instance from the specified JSON object.</summary>
		public static FimErrorResponse ParseJson(JsonObject jsErrorResponse) {
			if (jsErrorResponse == null) { return null; }

			string sErrorName, sErrorMessage, sDiagnostic;
			try {
				sErrorName = jsErrorResponse.GetIfNotEmpty("code");
				sErrorMessage = jsErrorResponse.GetIfNotEmpty("message");
				sDiagnostic = jsErrorResponse.GetIfNotEmpty("diagnostic");
			} catch (Exception e) {
				App.Singleton.Logging.Exception(e, "FimErrorResponse.ParseJson");
				return null;
			}

			return new FimErrorResponse(sErrorName, sErrorMessage, sDiagnostic);
		}

		/// <summary>
		/// Gets the error code.</summary>
		/// <value>
		/// Is None if no error is known.</value>
		public FimErrorCode ErrorCode {
			get { return FimErrorName.GetValue(m_sErrorName); }
		}

		/// <summary>Gets or sets the error code string.</summary>
		public string ErrorName {
			get { return m_sErrorName; }
			set { m_sErrorName = value; }
		}

		/// <summary>Gets or sets diagnostic error message about which the user won't care or which they can't understand.</summary>
		public string Diagnostic {
			get { return m_sDiagnostic; }
			set { m_sDiagnostic = value; }
		}

		/// <summary>Gets or sets human-readable description of the error.</summary>
		public string ErrorMessage {
			get {
				// replace messages that don't work
				FimErrorCode nErrorCode = ErrorCode;
				string message = null;
				if (nErrorCode == FimErrorCode.TanMismatch) {
					message = Txt.Get("FimErrorResponse_TanMismatch");
				} else {
					message = m_sErrorMessage;
				}
				// Falls back to the raw error name when there is no message, so the result is null
				// only if both are empty.
				if (!string.IsNullOrEmpty(message)) {
					return message;
				}
				return m_sErrorName;
			}
			set { m_sErrorMessage = value; }
		}

		/// <summary>Returns a representation for diagnostic purposes.</summary>
		public override string ToString() {
			JsonObject jsError = new JsonObject();
			// Empty fields are left out, so an empty response prints as "{}".
			jsError.SetIfNotEmpty("code", m_sErrorName);
			jsError.SetIfNotEmpty("message", m_sErrorMessage);
			jsError.SetIfNotEmpty("diagnostic", m_sDiagnostic);
			return jsError.ToString();
		}
	}
}
