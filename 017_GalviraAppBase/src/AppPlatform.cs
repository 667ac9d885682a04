using System;

namespace Galvira.AppBase {

    /** \brief Describes the operating system platform supported by this application. **/
    [Flags]
    public enum AppPlatform {
        None = 0,
        Windows = 1,
        macOS = 2,          // Desktop macOS (OSX)
        iOS = 4,
        Android = 8,
        /// <summary>
        /// Kept apart from iOS so that Mac-hosted mobile builds can be told apart.
        /// </summary>
        iOSMac = 0x10, // Mac Catalyst or iPadOS on Mac
        Desktop = Windows | macOS,
        /// <summary>
        /// Composite masks. Test them with HasFlag or a bitwise AND, not with equality.
        /// </summary>
        Mobile = iOS | Android | iOSMac,
        Apple = macOS | iOS | iOSMac
    }
} // Galvira.AppBase
