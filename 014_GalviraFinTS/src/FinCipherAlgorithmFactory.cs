namespace Galvira.FinTS
{
    /// <summary>
    /// Provides factory methods to build cipher algorithms.
    /// </summary>
    public sealed class FinCipherAlgorithmFactory
    {
        /// <summary>
        /// Creates a cipher algorithm based on the cipher enumeration.
        /// </summary>
        /// <param name="nCipher">The cipher enumeration value.</param>
        /// <returns>The cipher algorithm if a supported cipher is specified or null otherwise.</returns>
        public static IFinCipherAlgorithm CreateCipherAlgorithm(FinCipher nCipher)
        {
            // Any other cipher value yields null, so callers must check the result.
            switch (nCipher)
            {
                case FinCipher.TwoKeyTripleDES:
                    return new FinCipherTrippleDES();
                case FinCipher.AES256:
                    return new FinCipherAES256();
            }
            return null;
        }
    }
}
