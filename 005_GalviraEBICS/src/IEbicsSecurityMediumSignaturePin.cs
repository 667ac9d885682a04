namespace Galvira.EBICS;


/// <summary>
/// Interface for a security medium that can optionally specify a PIN for accessing the user signature key.
/// </summary>
public interface IEbicsSecurityMediumSignaturePin
{
    /// <summary>
    /// Set the PIN to be used for accessing the signature key on the security medium.
    /// </summary>
    void SetSignaturePIN(string sPIN);


    /// <summary>
    /// Returns true if a PIN has been set for the signature key on the security medium.
    /// </summary>
    bool HaveSignaturePIN { get; }
}
