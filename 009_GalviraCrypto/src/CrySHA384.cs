/*
 * Defines the SHA-384 digest as the shared 64-bit SHA-2 engine, started from its own eight initial
 * hash words and told a length of 48.
 */
namespace Galvira.Crypto
{
    /// <summary>
    /// FIPS 180-4
    /// </summary>
    public class CrySHA384 : CryLongSHA2
    {
        #region Var

        internal static readonly ulong[] IV = new ulong[]
        {
            0xcbbb9d5dc1059ed8, 0x629a292a367cd507, 0x9159015a3070dd17, 0x152fecd8f70e5939,
            0x67332667ffc00b31, 0x8eb44a8768581511, 0xdb0c2e0d64f98fa7, 0x47b5481dbefa4fa4,
        };

        #endregion

        #region Init

        public CrySHA384()
            : base(48, IV)
        {
        }

        #endregion
    }
}
