namespace Galvira.Crypto
{
    /// <summary>
    /// CrySHA256 implements the SHA-256 digest algorithm.
    /// </summary>
    public class CrySHA256 : CryShortSHA2
    {
        // Published constant for initializing the chaining variables:
        internal static readonly uint[] IV =
        {
            0x6A09E667, 0xBB67AE85, 0x3C6EF372, 0xA54FF53A,
            0x510E527F, 0x9B05688C, 0x1F83D9AB, 0x5BE0CD19
        };

        /// <summary>
        /// Constructor
        /// </summary>
        public CrySHA256()
                        : base(32, IV)
        {
        }
    }
}
