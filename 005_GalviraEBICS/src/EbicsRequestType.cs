using System;

namespace Galvira.EBICS
{
    /// <summary>
    /// EBICS Request Type
    /// </summary>

    public enum EbicsRequestType
    {
        /// <summary>
        /// none (marker for INI, HIA and expliict)
        /// </summary>
        Null = 0, 
        /// <summary>
        /// Request
        /// </summary>
        Request = 0x01, 
        /// <summary>
        /// Unsecured request
        /// </summary>
        UnsecuredRequest = 0x08, 
        /// <summary>
        /// Unsigned request
        /// </summary>
        UnsignedRequest = 0x10,
        /// <summary>
        /// Request without public key digests
        /// </summary>
        NoPubKeyDigestsRequest = 0x20,
        /// <summary>
        /// HEV request
        /// </summary>
        HEVRequest = 0x100, 
        /// <summary>
        /// Mask to remove 'S' and 'U' authentication signature bits
        /// </summary>
        AuthSignatureMask = (Request | NoPubKeyDigestsRequest)
    }
}
