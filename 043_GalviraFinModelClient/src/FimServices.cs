/*
 * Bit flags for client services; 0x05 means TelemetryData plus TelemetryPing.
 */
using System;


namespace Galvira.FinModelClient
{
    [Flags]
    public enum FimServices
    {
        None = 0x00000000,
        TelemetryData = 0x00000001,
        TelemetryPing = 0x00000004,
        LicenseRevocationList = 0x00000010,
    }
}
