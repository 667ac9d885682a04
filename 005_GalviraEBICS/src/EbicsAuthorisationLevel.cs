namespace Galvira.EBICS
{
    /// <summary>
    /// Authorisation level enumeration.
    /// </summary>

    public enum EbicsAuthorisationLevel
    {
        /// <summary>
        /// </summary>
        Null = 0,
        /// <summary>
        /// 'E'
        /// </summary>
        SingleSigner = 0x45,
        /// <summary>
        /// 'A'
        /// </summary>
        PartialSignerA = 0x41,
        /// <summary>
        /// 'B'
        /// </summary>
        PartialSignerB = 0x42,
        /// <summary>
        /// 'T'
        /// </summary>
        Transport = 0x54,
        /// <summary>
        /// 'U'
        /// </summary>
        Unsigned = 0x55
    }
}
