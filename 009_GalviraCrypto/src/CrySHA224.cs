namespace Galvira.Crypto
{
    /// <summary>
    /// CrySHA224 implements the SHA-224 digest algorithm.
    /// </summary>
    public class CrySHA224 : CryShortSHA2
    {
        // Published constant for initializing the chaining variables:
        internal static readonly uint[] IV =
        {
            0xC1059ED8, 0x367CD507, 0x3070DD17, 0xF70E5939,
            0xFFC00B31, 0x68581511, 0x64F98FA7, 0xBEFA4FA4
        };

        /// <summary>
        /// Constructor
        /// </summary>
        public CrySHA224()
                        : base(28, IV)
        {
        }
    }
}
