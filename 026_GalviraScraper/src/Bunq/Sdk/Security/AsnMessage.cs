namespace Bunq.Sdk.Security
{
    /// <summary>
    /// The ASN message in DER format. This is an internal copy of the ASN message from the Bunq SDK.
    /// </summary>
    internal class AsnMessage
    {
        /// <summary>
        /// The octet array is the ASN message in DER format.
        /// </summary>
        private readonly byte[] mOctets;

        /// <summary>
        /// The format is the ASN message format, either base-64 or binary are supported.
        /// </summary>
        private readonly string mFormat;

        /// <summary>
        /// The Length property returns the length of the ASN message in bytes.
        /// </summary>
        /// <returns>The length of the ASN message in bytes as a number.</returns>
        internal int Length
        {
            // A null octet array reports length 0.
            get { return mOctets == null ? 0 : mOctets.Length; }
        }

        /// <summary>
        /// A constructor to create an instance from the provided ASN octets in DER format, and the given format flag.
        /// </summary>
        /// <param name="octets">Octet array of the ASN message in DER format.</param>
        /// <param name="format">An identifier indicating whether the content of the ASN message is in the standard
        /// base-64 encoding or in binary format.</param>
        internal AsnMessage(byte[] octets, string format)
        {
            mOctets = octets;
            mFormat = format;
        }

        /// <summary>
        /// Retrieves the ASN message as an octet array in DER
        /// format.
        /// </summary>
        /// <returns>Returns the octet array of the ASN message in DER format, or an empty array.</returns>
        internal byte[] GetBytes()
        {
            // A null octet array is returned as an empty array, so callers never receive null.
            return mOctets ?? new byte[0];
        }

        /// <summary>
        /// Retrieves a value indicating whether the ASN message is in base 64
        /// or in binary format.
        /// </summary>
        /// <returns>Returns the ASN message format, either base-64 or binary.</returns>
        internal string GetFormat()
        {
            return mFormat;
        }
    }
}
