namespace Galvira.FinTS
{
    /// <summary>
    /// Result of a FinTS Banking Service call
    /// </summary>
    public enum FinServiceResult
    {
        /// <summary>
        /// The operation was successful.
        /// </summary>
        Success = 0,

        /// <summary>
        /// The operation needs a TAN to complete.
        /// </summary>
        NeedTan = 1,

        /// <summary>
        /// The operation failed to complete.
        /// </summary>
        Error = 2,

        /// <summary>
        /// A fatal error occurred.
        /// </summary>
        Fatal = 3,

        /// <summary>
        /// The operation needs a TAN with a specific TAN generator (MTAN device).
        /// </summary>
        NeedTanMediaName = 4
	}
}
