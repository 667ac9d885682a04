using System;

namespace Galvira.EBICS
{
    /// <summary>
    /// Flags for use in EbicsToken.FileSpoolerActions.
    /// </summary>

    [Flags]
    public enum EbicsFileSpoolerActions
    {
        /// <summary>
        /// Perform no actions.
        /// </summary>
        None = 0,
        /// <summary>
        /// Download statement.
        /// </summary>
        DownloadC53 = 0x01,
        /// <summary>
        /// Download intraday statement.
        /// </summary>
        DownloadC52 = 0x02,
        /// <summary>
        /// Download DTA.
        /// </summary>
        DownloadBKA = 0x04,
        /// <summary>
        /// Download DTAUS.
        /// </summary>
        DownloadBKI = 0x08,
        /// <summary>
        /// Upload outbox.
        /// </summary>
        UploadOutbox = 0x10,
        /// <summary>
        /// Download order data.
        /// </summary>
        DownloadHAC = 0x20,
        /// <summary>
        /// Download Z53.
        /// </summary>
        DownloadC54 = 0x40
    }
}
