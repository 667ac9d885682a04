using System;

namespace Galvira.FinModel;

[Flags]
public enum AcctPaymtFlags : ushort
{
    /// <summary>
    /// The flags fit in a ushort, so 65535 is the highest combined value.
    /// </summary>
    Warning                             = 1,
    _LEGACY_Delete                      = 2,
    _LEGACY_BatchSlave                  = 4,
    _LEGACY_BatchMaster                 = 8,
    _LEGACY_BatchExpanded               = 16,

    // containter for all batch states, which could not have been used longer than one version cycle,
    // but are yet defined to prevent future use of these two bits
    _LEGACY_BatchFlags                  = AcctPaymtFlags._LEGACY_BatchMaster | AcctPaymtFlags._LEGACY_BatchExpanded | AcctPaymtFlags._LEGACY_BatchSlave,

    AdditionalAuthorizationRequired     = 256,

    // paymt which was confirmed (paid) to accounting
    ConfirmedToAccounting               = 4096,
}
