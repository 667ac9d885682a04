using System;

namespace Galvira.FinModel;

[Flags]
public enum AcctFlags
{
    None                                = 0,
    Hide                                = 1,
    ExcludeFromTotals                   = 2,
    /// <summary>
    /// Unsupported and retired flags keep their bits reserved, so those bits must not be reused.
    /// </summary>
    _NOTSUPPORTED_StatementAfterOrder       = 4,

    ShowAcctHolderName                  = 8,

    // tool hints
    NaggingContact                      = 16,
    NaggingOrderContact                 = 32,

    // further exclude options
    ExcludeFromGeneralSendRecv          = 64,
    ExcludeFromCategoryTotals           = 128,

    // statement schedule options
    StatementScheduleMask               = 256 | 512 | 1024,
    StatementScheduleAlways             = 0,
    StatementScheduleWeekly             = 256,
    StatementScheduleMonthly            = 512,

    // summary options (new in 5.0.1.11)
    ShowSummaryItems                    = 2048,

    // disable automatic acknowledging received statements
    DoNotAcknowledgeStatements          = 4096,

    // withholding VOP opt-in until opt-out is common
    VopOptInPreferred                   = 8192,

    // deactivated since internal SEPA booking uses SEPA remittances
    _NOLONGERSUPPORTED_IncludeInReplenish   = 16777216,
}
