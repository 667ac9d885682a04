using System;

namespace Galvira.FinModel;

/// <summary>
/// The low bits go from the app to the engine, and the bits from 256 up come back from the engine;
/// keep the two ranges apart.
/// </summary>
[Flags]
public enum AcctBalanceFlags
{
    None                = 0,

    // these flags are passed from app to engine ...
    HasBankOverdraftLimit    = 1,
    HasBankAvailableFunds    = 2,

    // ... and these flags are passed back from engine to app
    ShowOverdraftLimit       = 256,
    ShowAvailableFunds       = 512,
    ShowCreditInterestRate   = 1024,
}
