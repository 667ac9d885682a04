namespace Galvira.AppBase {

    /**
     * \brief Provides services to verify that the current execution of the application is authorized
     * for the required license features.
     **/
    public interface IAppLicensor {

        #region Public Properties

        /// <summary>
        /// When true, CheckLicenseKey also needs a license owner, and a missing owner gives
        /// LicenseOwnerRequired.
        /// </summary>
        bool LicenseOwnerKeyRequired { get; }
        #endregion

        #region Public Methods

        AppLicenseProductType LicenseProductType(string sLicenseKey);
        /// <summary>
        /// Init takes a salt string. A key that does not match the salt is reported as
        /// LicenseKeyWrongSalt.
        /// </summary>
        void Init(string sSalt);
        AppLicenseKeyCheckResult CheckLicenseKey(string sLicenseOwner, string sLicenseKey);
        string FormatLicenseKey(string sLicenseKey);

        #endregion
    }
} // Galvira.AppBase
