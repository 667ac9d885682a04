using System;

namespace Galvira.EBICS
{
    /// <summary>
    ///  Static class to convert EBICS request type.
    /// </summary>
    public static class EbicsRequestTypeConverter
    {
        public const string REQUESTTYPE_REQUEST = "ebicsRequest";
        public const string REQUESTTYPE_UNSECUREDREQUEST = "ebicsUnsecuredRequest";
        public const string REQUESTTYPE_UNSIGNEDREQUEST = "ebicsUnsignedRequest";
        public const string REQUESTTYPE_NOPUBKEYDIGESTREQUEST = "ebicsNoPubKeyDigestsRequest";
        public const string REQUESTTYPE_HEVREQUEST = "ebicsHEVRequest";

        /// <summary>
        ///  Converts the given request type to the standard string value.
        /// </summary>
        /// <param name="nRequestType">The value of an EbicsRequestTye enumeration value.</param>
        /// <returns>The converted value.</returns>
        public static string ToString(EbicsRequestType nRequestType)
        {
            // Values outside the five named types, including combined flags, return null instead
            // of throwing.
            string sRequestType = null;
            switch (nRequestType)
            {
            case EbicsRequestType.Request:
                sRequestType = REQUESTTYPE_REQUEST;
                break;
            case EbicsRequestType.UnsecuredRequest:
                sRequestType = REQUESTTYPE_UNSECUREDREQUEST;
                break;
            case EbicsRequestType.UnsignedRequest:
                sRequestType = REQUESTTYPE_UNSIGNEDREQUEST;
                break;
            case EbicsRequestType.NoPubKeyDigestsRequest:
                sRequestType = REQUESTTYPE_NOPUBKEYDIGESTREQUEST;
                break;
            case EbicsRequestType.HEVRequest:
                sRequestType = REQUESTTYPE_HEVREQUEST;
                break;
            }
            return sRequestType;
        }


        /// <summary>
        ///  Converts the string value to the corresponding EbicsRequestType value.
        /// </summary>
        /// <param name="sRequestType">The request type as a string.</param>
        /// <returns>The corresponding value of the EbicsRequestType enumeration.</returns>
        public static EbicsRequestType FromString(string sRequestType)
        {
            // Unknown strings and null map to EbicsRequestType.Null rather than throwing.
            EbicsRequestType nRequestType = EbicsRequestType.Null;
            switch (sRequestType)
            {
                case REQUESTTYPE_REQUEST:
                    nRequestType = EbicsRequestType.Request;
                    break;
                case REQUESTTYPE_UNSECUREDREQUEST:
                    nRequestType = EbicsRequestType.UnsecuredRequest;
                    break;
                case REQUESTTYPE_UNSIGNEDREQUEST:
                    nRequestType = EbicsRequestType.UnsignedRequest;
                    break;
                case REQUESTTYPE_NOPUBKEYDIGESTREQUEST:
                    nRequestType = EbicsRequestType.NoPubKeyDigestsRequest;
                    break;
                case REQUESTTYPE_HEVREQUEST:
                    nRequestType = EbicsRequestType.HEVRequest;
                    break;
            }
            return nRequestType;
        }


        /// <summary>
        ///  Gets the schema location ("xml namespace") for the request of the given version. 
        /// </summary>
        /// <param name="nRequestType">Specifies the request type.</param>
        /// <param name="nEbicsVersion">Specifies the ebics version.</param>
        /// <returns>The corresponding schema location.</returns>
        public static string GetSchemaLocation(EbicsRequestType nRequestType, EbicsVersion nEbicsVersion)
        {
            string sSchemaLocation = null;
            // HEVRequest is not handled here and throws, just like any unknown type.
            switch (nRequestType)
            {
            case EbicsRequestType.Request:
                sSchemaLocation = EbicsVersionConverter.GetEbicsSchemaLocation(
                    nEbicsVersion, EbicsSchemaLocation.Request);
                break;
            // Every non-plain request type shares the key management schema location.
            case EbicsRequestType.UnsecuredRequest:
                sSchemaLocation = EbicsVersionConverter.GetEbicsSchemaLocation(
                    nEbicsVersion, EbicsSchemaLocation.KeyManagementRequest);
                break;
            case EbicsRequestType.UnsignedRequest:
                sSchemaLocation = EbicsVersionConverter.GetEbicsSchemaLocation(
                     nEbicsVersion, EbicsSchemaLocation.KeyManagementRequest);
                break;
            case EbicsRequestType.NoPubKeyDigestsRequest:
                sSchemaLocation = EbicsVersionConverter.GetEbicsSchemaLocation(
                     nEbicsVersion, EbicsSchemaLocation.KeyManagementRequest);
                break;
            default:
                throw new InvalidOperationException();
            }
            return sSchemaLocation;
        }


    }
}
