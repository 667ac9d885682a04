namespace Galvira.EBICS
{
    /// <summary>
    /// Error codes used for EbicsToken.RunSpooler() and Galvira crypto objects.
    /// </summary>

    public enum EbicsSecurityMediumErrorCode
    {
        /// <summary>
        /// Successful operation.
        /// </summary>
        Success = 0,
        /// <summary>
        /// The Security medium is wrong (Galvira error).
        /// </summary>
        BlockedSecurityMedium = 0x00006983,
        /// <summary>
        /// The bank security medium ID is unknown (Galvira error).
        /// </summary>
        BadSecurityMediaID = -1, 
        /// <summary>
        /// No security media detected (Galvira error).
        /// </summary>
        NoSecurityMedia = -2, 
        /// <summary>
        /// Invalid security media (Galvira error).
        /// </summary>
        BadSecurityMedia = -3, 
        /// <summary>
        /// Wrong security media (Galvira error).
        /// </summary>
        WrongSecurityMedia = -4, 
        /// <summary>
        /// Wrong PIN (Galvira error).
        /// </summary>
        WrongPIN = -5, 
        /// <summary>
        /// No PIN given (Galvira error).
        /// </summary>
        NoPIN = -6,
        /// <summary>
        /// Bad PIN (Galvira error).
        /// </summary>
        BadPIN = -7,
        /// <summary>
        /// Must change PIN (Galvira error).
        /// </summary>
        MustChangePIN = -8,
        /// <summary>
        /// No class 2 smart card reader (Galvira error).
        /// </summary>
        NoClass2 = -9,
        /// <summary>
        /// A cancellation was requested by the user (Galvira error).
        /// </summary>
        Cancelled = -1000
    }
}
