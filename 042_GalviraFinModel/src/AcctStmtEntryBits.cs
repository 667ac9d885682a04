using System;

namespace Galvira.FinModel;

[Flags]
public enum AcctStmtEntryBits : byte
{
    /// <summary>
    /// Byte-sized bit field; bits 3 to 7 are free.
    /// </summary>
    ReadStatus       = 0x01,

    // Exported was originally meant to track export to Easy LiquiIdity
    ExportedToBooks  = 0x02,
    UploadedToFMS    = 0x04,
}
