/*
 * Maps digest algorithm values to their names and back, using one switch as the single list of
 * names.
 */
using System;

namespace Galvira.Crypto
{
    public static class CryDigestAlgorithmExtensions
    {
        public static CryDigestAlgorithm FromString(string sAlgorithm)
        {
            // Compares the exact, case-sensitive name of each enum value, so "sha1" or any unknown
            // text returns Undefined. A null string matches Undefined's null name. An enum value
            // with no case here would throw when it is reached.
            foreach (CryDigestAlgorithm eAlgorithm in System.Enum.GetValues(typeof(CryDigestAlgorithm)))
            {
                if (sAlgorithm == CryDigestAlgorithmExtensions.ToString(eAlgorithm))
                {
                    return eAlgorithm;
                }
            }

            return CryDigestAlgorithm.Undefined;
        }

        public static string ToString(CryDigestAlgorithm nAlgorithm)
        {
            switch (nAlgorithm)
            {
                case CryDigestAlgorithm.MDC2:  return "MDC2";
                case CryDigestAlgorithm.RipeMD128: return "RIPEMD128";
                case CryDigestAlgorithm.RipeMD160: return "RIPEMD160";
                case CryDigestAlgorithm.SHA1:  return "SHA1";
                case CryDigestAlgorithm.SHA224: return "SHA224";
                case CryDigestAlgorithm.SHA256: return "SHA256";
                case CryDigestAlgorithm.SHA384: return "SHA384";
                case CryDigestAlgorithm.SHA512: return "SHA512";
                case CryDigestAlgorithm.Whirlpool: return "Whirlpool";
                case CryDigestAlgorithm.Undefined: return null;
                // Values without a case fail loudly rather than returning null, which FromString
                // reserves for Undefined.
                default: throw new NotImplementedException("CryDigestAlgorithmExtensions::ToString:" + nAlgorithm.ToString());
            }
        }
    }
}
