using System;

namespace Galvira.AppBase {

    /** \brief Describes the authorization status for an application execution. **/
    [Flags]
    public enum AppLicenseStatus {
        /// <summary>
        /// Flags can combine, for example Licensed | Grace.
        /// </summary>
        Unknown = 0,
        Trial = 0x01,
        Licensed = 0x08,
        Expired = 0x10,
        Blocked = 0x80,
        Grace = 0x100,
        Provisional = 0x200
    }
} // Galvira.AppBase
