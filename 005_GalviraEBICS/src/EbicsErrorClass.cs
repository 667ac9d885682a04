namespace Galvira.EBICS
{
    /// <summary>
    /// Error classification.
    /// </summary>

    public enum EbicsErrorClass
    {
        /// <summary>
        /// Used for flagging uninitialized values.
        /// </summary>
        Undefined = -1,
        /// <summary>
        /// </summary>
        Information = 0,
        /// <summary>
        /// </summary>
        Note = 1,
        /// <summary>
        /// </summary>
        Warning = 3,
        /// <summary>
        /// </summary>
        RecoverableError = 6,
        /// <summary>
        /// </summary>
        NonRecoverableError = 9,
        /// <summary>
        /// Error related to the security medium, defined by Galvira.
        /// </summary>
        SecurityMediumError = 100
    }
}
