namespace Galvira.EBICS.Admin {
  /// <summary>
  /// Defines the state of an EBICS client admin contact.
  /// </summary>
  public enum EbicsAdminContactState {
    /// <summary>
    /// The delegate is a newly created instance. No keys and certificates have been created yet.
    /// </summary>
    New,
    /// <summary>
    /// The delegate has created new keys and certificates.
    /// </summary>
    Initialized,
    /// <summary>
    /// The delegate has valid 3rd party signed certificates and is in the
    /// same state as if having registered with the server.
    /// </summary>
    Ready,
    /// <summary>
    /// The key file was previewed, but not compared with the contact info yet.
    /// </summary>
    KeyFileMissing
  }
}
