namespace Galvira.EBICS
{
    /// <summary>
    /// FileNameStyle enumeration.
    /// </summary>

    public enum EbicsFileNameStyle
    {
        /// <summary>
        /// A 2-letter code is appended if the normal file format has more
        /// than one kind of order.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// </summary>
        Simple = 1,
        /// <summary>
        /// A 2-letter code and an account identifier identifying the bank
        /// account for which the download took place is used in addition
        /// to Simple.
        /// </summary>
        WithAccount = 2
    }
}
