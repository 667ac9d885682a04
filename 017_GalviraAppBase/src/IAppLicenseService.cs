using System;

namespace Galvira.AppBase {

    /** Provides services to receive license information from a licensing web service. **/
    public interface IAppLicenseService {
        /// <summary>
        /// Takes the license keys to look up and returns information from the licensing web
        /// service.
        /// </summary>
        AppLicenseInformation[] DownloadLicenseInformation(string[] vsLicenseKeys);
        /// <summary>
        /// Returns the date that the service associates with a failure.
        /// </summary>
        DateTime GetFailureDate();
    }
} // Galvira.AppBase
