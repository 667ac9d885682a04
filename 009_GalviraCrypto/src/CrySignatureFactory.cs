/*
 * Maps a signature scheme value to a new implementation bound to the given CryRSA. ISO9796_2 and
 * DINSIG share one class.
 */
namespace Galvira.Crypto
{
    public static class CrySignatureFactory
    {
        public static ICrySignature Create(CrySignatureScheme nScheme, CryRSA aRSA)
        {
            switch (nScheme)
            {
                case CrySignatureScheme.ISO9796_1:
                    return new CrySignatureISO9796(aRSA);

                case CrySignatureScheme.PKCS1_V1_5:
                    return new CrySignaturePKCS(aRSA);

                case CrySignatureScheme.ISO9796_2:
                case CrySignatureScheme.DINSIG:
                    return new CrySignatureDINSIG(aRSA);

                case CrySignatureScheme.PSS:
                    return new CrySignaturePSS(aRSA);
            }

            // Any scheme not listed falls through to null, so callers must check the result.
            return null;
        }
    }
}
