using System;

namespace Galvira.FinModel;

[Flags]
public enum AcctTypes : byte
{
    None            = 0,
    Bank            = 1 << 0,
    Cash            = 1 << 1,
    CreditCard      = 1 << 2,
    Portfolio       = 1 << 3,
    Asset           = 1 << 4,

    PayPal          = 1 << 5,

    Crypto          = 1 << 6,

    /// <summary>
    /// All is 127, filling bits 0 to 6 of the byte; only bit 7 is left for a new type.
    /// </summary>
    All = Bank | Cash | CreditCard | Portfolio | Asset | PayPal | Crypto,

    // Key capabilaties of all account types, if any ...
    Stmt            = Bank | Cash | CreditCard | PayPal | Crypto,
    Paymts          = Bank | CreditCard |         PayPal,
    Stos            = Bank | CreditCard |         PayPal,

    Files = All,


    // Provisions for EXTERNAL service availability (don't move, add only)
    // Required for time series and replication period adjustment
    PayChecks       = Bank,
    OnlineBanking   = Bank | CreditCard | Portfolio | Asset | PayPal,
    Hbci            = Bank | CreditCard | Portfolio | Asset,
    Ebics           = Bank,

    // List Of Things
    InterestRates   = Bank | CreditCard,
    BankCode        = Bank | CreditCard | Portfolio | Asset,
    Country         = Bank | CreditCard | Portfolio | Asset,
    AcctHolder      = Bank | CreditCard | Portfolio | Asset,
    Iban            = Bank | CreditCard | Asset,

    // Functional areas (don't change, add new one instead ...)
    SummaryContent  = Portfolio | Asset,
}
