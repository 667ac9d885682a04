/*
 * Creates a digest object for an algorithm and starts it, returning null for algorithms it does
 * not build.
 */
namespace Galvira.Crypto
{
    public static class CryDigestFactory
    {
        public static CryDigest Create(CryDigestAlgorithm nAlgorithm)
        {
            CryDigest aDigest = null;

            // RipeMD128, Whirlpool, Undefined and any other value have no case here, so aDigest
            // stays null and the method returns null.
            switch (nAlgorithm)
            {
                case CryDigestAlgorithm.RipeMD160: aDigest = new CryRipeMD160(); break;
                case CryDigestAlgorithm.SHA1: aDigest = new CrySHA1(); break;
                case CryDigestAlgorithm.SHA224: aDigest = new CrySHA224(); break;
                case CryDigestAlgorithm.SHA256: aDigest = new CrySHA256(); break;
                case CryDigestAlgorithm.SHA384: aDigest = new CrySHA384(); break;
                case CryDigestAlgorithm.SHA512: aDigest = new CrySHA512(); break;
                case CryDigestAlgorithm.MDC2: aDigest = new CryMDC2(); break;
            }

            if (aDigest != null)
            {
                // The returned digest is already initialized, so callers can hash data
                // immediately.
                aDigest.Initialize();
            }

            return aDigest;
        }
    }
}
