using System;
using Galvira.Crypto;

namespace Galvira.EBICS
{
    /// <summary>
    /// EBICS Security Function
    /// </summary>

    [Flags]
    public enum EbicsSecurityCode
    {
        /// <summary>
        /// none (marker for handshake orders)
        /// </summary>
        None = 0,
        /// <summary>
        /// = 'A004', Advanced Electronic Signature (RSA/PSS)
        /// </summary>
        A004 = 0x0001, 
        /// <summary>
        /// = 'A005', Advanced Electronic Signature (RSA/ISO)
        /// </summary>
        A005 = 0x0002,
        /// <summary>
        /// = 'A006', Advanced Electronic Signature (ECDSA)
        /// </summary>
        A006 = 0x0004,
        /// <summary>
        /// = 'X001', Authentication via X.509 certificate (RSA/ISO)
        /// </summary>
        X001 = 0x0100,
        /// <summary>
        /// = 'X002', Authentication via X.509 certificate (ECDSA)
        /// </summary>
        X002 = 0x0200,
        /// <summary>
        /// = 'E001', Encryption via X.509 certificate (RSA/ISO)
        /// </summary>
        E001 = 0x010000, 
        /// <summary>
        /// = 'E002', Encryption via X.509 certificate (XOR)
        /// </summary>
        E002 = 0x020000, 
        /// <summary>
        /// Mask for removing authentication and encryption bits
        /// </summary>
        SignatureMask = 0x0000FF,
        /// <summary>
        /// Mask for removing signature and encryption bits
        /// </summary>
        AuthenticationMask = 0x00FF00,
        /// <summary>
        /// Mask for removing signature and authentication bits
        /// </summary>
        EncryptionMask = 0xFF0000,
        /// <summary>
        /// Mask for removing encryption bits
        /// </summary>
        SignatureOrAuthenticationMask = (SignatureMask | AuthenticationMask),
        /// <summary>
        /// Mask for removing signature bits
        /// </summary>
        AuthenticationOrEncryptionMask = (AuthenticationMask | EncryptionMask),
        /// <summary>
        /// All bits available
        /// </summary>
        All = (SignatureMask | AuthenticationMask | EncryptionMask)
    }
}
