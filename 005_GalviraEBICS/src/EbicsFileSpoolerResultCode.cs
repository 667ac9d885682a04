namespace Galvira.EBICS
{
    /// <summary>
    /// Result code returned from EbicsToken.RunSpooler().
    /// </summary>

    public enum EbicsFileSpoolerResultCode
    {
        /// <summary>
        /// Return value used if a return value check failed.
        /// This is not actually a return value.
        /// </summary>
        None = 0,
        /// <summary>
        /// Synchronization succeeded.
        /// </summary>
        Success = 1,
        /// <summary>
        /// Either an enciphering secret key or both a PIN and
        /// a Security Medium have to be provided.
        /// </summary>
        ContactSpoolerSecretMissing = 2,
        /// <summary>
        /// The Security Medium could not be created.
        /// </summary>
        SecurityMediumNotCreatable  = 3,
        /// <summary>
        /// The Security Medium could not be selected.
        /// </summary>
        SecurityMediumNotSelectable  = 4,
        /// <summary>
        /// The Security Medium could not be authenticated.
        /// </summary>
        SecurityMediumNotAuthenticated = 5,
        /// <summary>
        /// The synchronization operation failed.
        /// </summary>
        ActionFailed = 6
    }
}
