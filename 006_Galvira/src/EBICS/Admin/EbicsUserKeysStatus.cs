using System;
using System.Windows.Forms;

namespace Galvira.EBICS.Admin {
  #region Enum EbicsUserKeysStatus

  /// <summary>
  /// Defines the EBICS user keys state.
  /// </summary>
  //-------------------------------------------------------------------------
  internal enum EbicsUserKeysStatus {
    /// <summary>
    /// Keys are missing in the media.
    /// </summary>
    KeysMissing,
    /// <summary>
    /// Keys are invalid. They must be replaced.
    /// </summary>
    KeysInvalid,
    /// <summary>
    /// Keys are new. They must be sent to the EBICS server.
    /// </summary>
    KeysIniLetterNeeded,
    /// <summary>
    /// Keys are ready for use on the EBICS server.
    /// </summary>
    KeysReady
  }
  #endregion
}
