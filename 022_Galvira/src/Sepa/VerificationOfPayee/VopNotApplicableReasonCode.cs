using Galvira.Csv;

namespace Galvira.Sepa.VerificationOfPayee
{
    /// <summary>
    /// Values start at 1, so default(VopNotApplicableReasonCode), which is 0, is not a named
    /// member.
    /// </summary>
    public enum VopNotApplicableReasonCode
    {
        TransactionNotSupported = 1,
        TimeOutByDebtorAgent = 2
    }
}
