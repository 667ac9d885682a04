using Galvira.Crypto;

namespace Galvira.EBICS
{
    /// <summary>
    /// Enumeration of available fingerprint types.
    /// </summary>

    public enum EbicsFingerprintPart
    {
        /// <summary>
        /// Return the fingerprint as a single text with line feeds.
        /// </summary>
        Multiline,
        /// <summary>
        /// Return the fingerprint as a single text.
        /// </summary>
        Singleline,
        /// <summary>
        /// Return the first half of the fingerprint as a single text.
        /// </summary>
        FirstHalf,
        /// <summary>
        /// Return the second half of the fingerprint as a single text.
        /// </summary>
        SecondHalf
    }
}
