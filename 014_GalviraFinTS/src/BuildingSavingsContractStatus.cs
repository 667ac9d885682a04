/*
 * Enumerates building savings contract statuses with explicit numeric codes, where Null takes -1,
 * below every other code.
 */
namespace Galvira.FinTS
{
    //
    // 12.4.5.5 Vertragsstatus (Bauspar)
    //

    public enum BuildingSavingsContractStatus
    {
        Null = -1,
        Closed = 0,
        NotClosed = 1,
        Single = 2,
        Deceased = 3,
        NotYetEffective = 4,
        NoSavingsDepositPossible = 5,
        GarnishedClaim = 9,
    }
}
