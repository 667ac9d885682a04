namespace Galvira.FinModel;

// This enum is defined by ISO20022 and required meaning for AcctStmtEntry.Status.
// Changing it will break compatibility with stored statements.
public enum AcctStmtEntryStatus : byte
{
    /// <summary>
    /// Byte-sized and fixed in its order by the statement data.
    /// </summary>
    Booked      = 0,
    Pending,
    Information
}
