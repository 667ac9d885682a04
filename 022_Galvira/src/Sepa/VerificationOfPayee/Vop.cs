using System;

using Galvira.Csv;

namespace Galvira.Sepa.VerificationOfPayee
{
    /// <summary>
    /// Bits combine, so OptIn | OptOut gives 3, a value with no name of its own.
    /// </summary>
    [Flags]
    public enum VopOption
    {
        None = 0,
        OptIn = 1,
        OptOut = 2
    }

    /// <summary>
    /// There is no 0 member, so an unset field reads as an unnamed value rather than Match.
    /// </summary>
    public enum VopStatusCode
    {
        Match = 1,
        CloseMatch = 2,
        NoMatch = 3,
        NotApplicable = 4,
        Pending = 5
    }

    /// <summary>
    /// Values start at 1, as in VopStatusCode, so 0 means unset.
    /// </summary>
    public enum VopGroupStatusCode
    {
        Completed = 1,
        CompletedWithMismatches = 2,
        Pending = 3
    }
}
