namespace Galvira.Sepa
{
    /// <summary>Bank to Customer Statement: Entry StatusType1Code.</summary>
    public enum SepaStatementEntryStatus
    {
        /// <summary>
        /// Zero means no status is set.
        /// </summary>
        Null = 0,

        /// <summary>BOOK: Booked</summary>
        Booked = 1,

        /// <summary>INFO: Informational: Information entry relates to a transaction belonging to the account's owner transaction that is not represented by an entry
        ///  (eg share ownership in an stock account);
        ///  the amount may be excluded from the balance, but not from the turnover.</summary>
        Informational = 2,

        /// <summary>PDNG Pending</summary>
        Pending = 3
    }
}
