namespace Galvira.FinTS
{
    //
    // 12.4.5.4 Kontoart (Bauspar)
    //

    public enum BuildingSavingsAcctType
    {
        /// <summary>
        /// (not specified)
        /// </summary>
        Null,

        /// <summary>
        /// Savings
        /// </summary>
        Savings,

        /// <summary>
        /// Credit
        /// </summary>
        Credit,

        /// <summary>
        /// Loan
        /// </summary>
        Loan
    }
}
