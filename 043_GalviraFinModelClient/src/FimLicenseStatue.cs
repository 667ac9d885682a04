using Galvira.AppBase;

/////////////////////////////////////////////////////////////////////////

namespace Galvira.FinModelClient {

	/// <summary>
	/// License status as returned from the license endpoint.
	/// </summary>
	public enum FimLicenseStatus : byte {
		/// <summary>
		/// Values are stored as a byte, so they must stay within 0 to 255.
		/// </summary>
		UNKNOWN = 0,	// not parsed yet
		NULL = 1,		// no problem (aka VALID)
		REFUND = 2,		// banned because of refund
		CHARGEBACK = 3, // banned because of chargeback
		FRAUD = 4,		// banned because of fraud
		TEMPORARY = 5,	// banned for other, temporary reason
		/// <summary>
		/// Mapped to Active by DownloadLicenseInformation.
		/// </summary>
		CANCELLED = 6,	// license was cancelled and alreay refunded (NULL instead)
		OTHER = 7,		// banned for other, long-standing reason
		GRACE = 8,		// license is valid, but there is a problem, which needs to be resolved.
		/// <summary>
		/// Has a different number from NULL although the meaning is the same; the two are handled
		/// separately.
		/// </summary>
		VALID = 21,		// just like NULL
		PROVISIONAL = 22, // license is provisionary and needs a QA check by admin before released
	}



	/// <summary>License status code string and value conversions.</summary>
	public static class FimLicenseStatusCode {
		#region Constants

		private const string REFUND = "REFUND";
		private const string CHARGEBACK = "CHARGEBACK";
		private const string FRAUD = "FRAUD";
		private const string TEMPORARY = "TEMPORARY";
		private const string CANCELLED = "CANCELLED";
		private const string OTHER = "OTHER";
		private const string GRACE = "GRACE";
		private const string VALID = "VALID";
		private const string PROVISIONAL = "PROVISIONAL";

		#endregion


		#region Public methods

		/// <summary>Converts from string to <see cref="FimLicenseStatus"/> and returns it.</summary>
		/// <returns><see cref="FimLicenseStatus.UNKNOWN"/> on error.</returns>
		public static FimLicenseStatus GetValue(string sCode) {
			// Null means no block reason and gives NULL; an unrecognised string gives UNKNOWN.
			// Matching is case-sensitive.
			switch (sCode) {
			case null:
				return FimLicenseStatus.NULL;
			case REFUND:
				return FimLicenseStatus.REFUND;
			case CHARGEBACK:
				return FimLicenseStatus.CHARGEBACK;
			case FRAUD:
				return FimLicenseStatus.FRAUD;
			case TEMPORARY:
				return FimLicenseStatus.TEMPORARY;
			case CANCELLED:
				return FimLicenseStatus.CANCELLED;
			case OTHER:
				return FimLicenseStatus.OTHER;
			case GRACE:
				return FimLicenseStatus.GRACE;
			case VALID:
				return FimLicenseStatus.VALID;
			case PROVISIONAL:
				return FimLicenseStatus.PROVISIONAL;
			default:
				return FimLicenseStatus.UNKNOWN;
			}
		}

		#endregion
	}
}
