namespace Galvira.FinModel;

public enum AcctStmtEntryFlag
{
    // Enhanced for better handling of unset user marker bits
    _Undefined = -1,

    None = 0,

    OK,
    Red,
    Blue,
    Yellow,
    Green,
    Gray,
    Purple,

    /// <summary>
    /// _Count is 8 here and can serve as an array size only while it stays last.
    /// </summary>
    _Count
}
