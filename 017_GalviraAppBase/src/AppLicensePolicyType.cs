namespace Galvira.AppBase {
    /** \brief Describes the license policies under which an application execution can be authorized. **/
    public enum AppLicensePolicyType {
        /// <summary>
        /// Values are distinct bits, so they can be combined, although the enum has no Flags
        /// attribute.
        /// </summary>
        Unknown = 0,
        Trialware = 0x01,
        Full = 0x02,
        Licenseware = 0x04
    }
} // Galvira.AppBase
