using System;

namespace Galvira.EBICS
{
    /// <summary>
    ///  Static class to convert EBICS response type.
    /// </summary>
    public static class EbicsResponseTypeConverter
    {

        /// <summary>
        ///  Converts the given response type to the standard string value.
        /// </summary>
        /// <param name="nResponseType">The value of an EbicsRequestTye enumeration value.</param>
        /// <returns>The converted value.</returns>
        public static string ToString(EbicsResponseType nResponseType) {
            string sResponseType = null;
            switch (nResponseType) {
            case EbicsResponseType.Response:
                sResponseType = "ebicsResponse";
                break;
            case EbicsResponseType.KeyManagementResponse:
                sResponseType = "ebicsKeyManagementResponse";
                break;
            // Any value other than the two named types, including Null, throws instead of
            // returning null, unlike the request converter.
            default:
                throw new System.InvalidOperationException();
            }
            return sResponseType;
        }


        /// <summary>
        ///  Converts the string value to the corresponding EbicsRequestType value.
        /// </summary>
        /// <param name="sResponseType">The request type as a string.</param>
        /// <returns>The corresponding value of the EbicsRequestType enumeration.</returns>
        public static EbicsResponseType FromString(string sResponseType) {
            EbicsResponseType nResponseType = EbicsResponseType.Null;
            switch (sResponseType) {
            case "ebicsResponse":
                nResponseType = EbicsResponseType.Response;
                break;
            case "ebicsKeyManagementResponse":
                nResponseType = EbicsResponseType.KeyManagementResponse;
                break;
            // Unknown names throw here, whereas the request converter returns Null for them.
            default:
                throw new System.InvalidOperationException();
            }
            return nResponseType;
        }

    }
}
