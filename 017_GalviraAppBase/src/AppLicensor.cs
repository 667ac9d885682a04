namespace Galvira.AppBase {
	public enum AppLicenseCheckResult {
		OK,
		LicenseKeyRequired,
		LicenseOwnerRequired,
		LicenseKeyTooShort,
		LicenseKeyTooLong,
		LicenseKeyBadCheckSum,
		LicenseKeyWrongSalt,
		LicenseKeyWrong,
		LicenseKeyWrongOwner,
		LicenseKeyExpired,
		LicenseKeyBlocked
	}

	public class AppLicensorFail : IAppLicensor {
		bool IAppLicensor.LicenseOwnerKeyRequired => false;

		void IAppLicensor.Init( string sSalt ) {
		}

		/// <summary>
		/// Every key is reported as expired, whatever owner or key is passed.
		/// </summary>
		AppLicenseCheckResult IAppLicensor.CheckLicenseKey( string sLicenseOwner, string sLicenseKey ) {
			return AppLicenseCheckResult.LicenseKeyExpired;
		}

		/// <summary>
		/// Keys are returned unchanged, with no formatting applied.
		/// </summary>
		string IAppLicensor.FormatLicenseKey( string sLicenseKey ) {
			return sLicenseKey;
		}
	}
}
