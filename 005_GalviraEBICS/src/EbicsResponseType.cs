using System;

namespace Galvira.EBICS
{
    /// <summary>
    /// EBICS Response Type
    /// </summary>

    public enum EbicsResponseType
    {
        /// <summary>
        /// Neither H004/H005 KeyManagementResponse nor H001-H003 Response
        /// </summary>
        Null = 0,
        /// <summary>
        /// Response
        /// </summary>
        Response = 0x01,
        /// <summary>
        /// Key management response
        /// </summary>
        KeyManagementResponse = 0x02,
        /// <summary>
        /// Mask to remove 'S' and 'U' authentication signature bits
        /// </summary>
        AuthSignatureMask = Response
    }
}
