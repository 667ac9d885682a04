using Galvira.Crypto;

namespace Galvira.EBICS
{
    /// <summary>
    /// Factory class that can create ciphers for various security procedures.
    /// </summary>
    public sealed class EbicsCipherFactory
    {
        /// <summary>
        /// Creates a cipher for the given code.
        /// </summary>
        /// <param name="nCipher">Code of the cipher.</param>
        /// <returns><code>null</code> if no cipher could be created for the given security procedure, otherwise a cipher object.</returns>
        public static IEbicsCipher CreateCipher(EbicsSecurityCode nCipher)
        {
            switch (nCipher)
            {
                case EbicsSecurityCode.E001:
                    {
                        // http://www.w3.org/TR/xmlenc-core/
                        CryBlockCipher aBlockCipher = new CryTrippleDES(16);
                        return new EbicsCipherCBC(aBlockCipher);
                    }

                case EbicsSecurityCode.E002:
                    {
                        // http://www.w3.org/2001/04/xmlenc#aes128-cbc
                        CryBlockCipher aBlockCipher = new CryAES(16);
                        aBlockCipher = new CryCBC(aBlockCipher);
                        return new EbicsCipherCBC(aBlockCipher);
                    }
            }

            // Any code other than E001 and E002 gives null, so callers must check.
            return null;
        }
    }
}
