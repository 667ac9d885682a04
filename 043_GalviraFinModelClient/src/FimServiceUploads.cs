/*
 * Bit-flag kinds of upload. Each value is its own bit, so they combine, e.g. TelemetryData |
 * TelemetryPing = 5.
 */
using System;
using Galvira.AppBase;
using Galvira.Json;

namespace Galvira.FinModelClient
{
    [Flags]
    public enum  FimServiceUploads
    {
        None               = 0,
        TelemetryData      = 1,
        FinModelData       = 2,
        TelemetryPing      = 4
    }
}
