namespace Galvira.Attestation
{
    /// <summary>
    /// Encapsulates the information returned by an attestation provider.
    /// </summary>
    public class AttestationResult
    {
        /// <summary>
        /// The formatted HTTP header value, NULL if none was returned.
        /// </summary>
        private string m_sHeader;
        /// <summary>
        /// The attestation response token, NULL if none was returned.
        /// </summary>
        private string m_sToken;
        
        /// <summary>
        /// The formatted HTTP header value, NULL if none was returned.
        /// </summary>
        public string Header
        {
            // Returns the stored value unchanged, so callers must check for NULL before sending it
            // as a header.
            get {return m_sHeader;}
        }
        /// <summary>
        /// The attestation response token, NULL if none was returned.
        /// </summary>
        public string Token
        {
            // May be NULL even when Header is set, since the constructor accepts each value
            // separately.
            get {return m_sToken;}
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sHeader">The HTTP header value, NULL if none was returned.</param>
        /// <param name="sToken">The attestation response token, NULL if none was returned.</param>
        public AttestationResult (string sHeader, string sToken)
        {
            // Both values are stored exactly as passed, with no validation, so either may be NULL
            // independently of the other. This is the only place the fields are assigned, which
            // makes the result read-only once constructed.
            m_sHeader = sHeader;
            m_sToken = sToken;
        }
    }

    /// <summary>
    /// Defines a requestor for attestations with a nonce indicator.
    /// </summary>
    public interface IAttestationProvider
    {
        /// <summary>
        /// Requests an attestation including the specified nonce value.
        /// </summary>
        /// <param name="vbNonce">The secure nonce chosen by the host application.</param>
        /// <returns>The attestation result info, or NULL if the attestation was not available.</returns>
        AttestationResult RequestAttestation(byte[] vbNonce);
    }
}
