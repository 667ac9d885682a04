namespace Galvira.EBICS
{
    /// <summary>
    /// Enumeration of order types.
    /// </summary>

    public enum EbicsProtocolActionType
    {
        /// <summary>
        /// Unknown order type.
        /// </summary>
        Unknown = -1,
        /// <summary>
        /// Some order that is not upload or download.
        /// </summary>
        None = 0,
        /// <summary>
        /// Order to upload a file.
        /// </summary>
        FileUpload = 1,
        /// <summary>
        /// Order to download a file.
        /// </summary>
        FileDownload = 2,
        /// <summary>
        /// Order to upload electronic signatures.
        /// </summary>
        ESUpload = 3,
        /// <summary>
        /// Order to download electronic signatures.
        /// </summary>
        ESDownload = 4,
        /// <summary>
        /// Order to verify an electronic signature.
        /// </summary>
        ESVerification = 5,
        /// <summary>
        /// Order for a VEU forwarding.
        /// </summary>
        VEUForwarding = 6,
        /// <summary>
        /// Order for a VEU verification.
        /// </summary>
        VEUVerification = 7,
        /// <summary>
        /// Order to end a VEU verification.
        /// </summary>
        VEUVerificationEnd = 8,
        /// <summary>
        /// Order to cancel some other order.
        /// </summary>
        VEUCancelOrder = 9,
        /// <summary>
        /// Order that consists of additional data (currently unused).
        /// </summary>
        Additional = 10,
        /// <summary>
        /// Order that returns positive final order data (customers only).
        /// </summary>
        OrderHACFinalPos = 11,
        /// <summary>
        /// Order that returns negative final order data (customers only).
        /// </summary>
        OrderHACFinalNeg = 12
    }
}
