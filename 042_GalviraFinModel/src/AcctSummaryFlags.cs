using System;

namespace Galvira.FinModel;

[Flags]
public enum AcctSummaryFlags
{
    None            = 0,

    Balance         = 0x02,     // summary is based on Acct.Balance
    DateOnly        = 0x10,     // reflects booking date only, summary information is shown in gray,

    /// <summary>
    /// The transient markers New and Warning sit above bit 16, apart from the content bits.
    /// </summary>
    New             = 0x00010000,
    Warning         = 0x00020000,
}
