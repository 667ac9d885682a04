namespace Galvira.Sepa
{
    /// <summary>Synchronization state for SEPA properties</summary>
    public enum SepaTriState
    {
        /// <summary>Not set yet</summary>
        Default = 0,

        /// <summary>
        /// Default stays zero, so a new instance reads as not set.
        /// </summary>
        True,

        False,

        Mixed,
    }
}
