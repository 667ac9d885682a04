/*
 * Implements the DES block cipher on 8-byte keys and 8-byte blocks, using 32-bit word arithmetic
 * and precomputed lookup tables. Initialize turns the key into 32 subkey words (two per round) in
 * m_vSK, and reverses their round order when decrypting. CryptBlock then loads a block as two
 * big-endian words and runs the initial permutation, 16 table-driven rounds and the final
 * permutation. Static helpers set and check odd byte parity and compare keys against the listed
 * weak and semi-weak rows, and GenerateKey uses them to draw random keys that pass. Initialize
 * must run before CryptBlock, because the rounds read m_vSK.
 */
namespace Galvira.Crypto
{
    public class CryDES : CryBlockCipher
    {
        public override int KeySize
        {
            get { return KEYSIZE; }
        }

        public override int BlockSize
        {
            get { return BLOCKSIZE; }
        }

        /// <summary>
        /// Allocates the KEYSIZE (8) byte buffer, which the static GenerateKey fills at offset 0
        /// with a random, odd-parity key that matches no weak or semi-weak row.
        /// </summary>
        public override byte[] GenerateKey()
        {
            byte[] vbKey = new byte[KEYSIZE];
            GenerateKey(vbKey, 0);

            return vbKey;
        }

        /// <summary>
        /// Accepts exactly 8 key bytes. A null key throws ArgumentNullException and any other
        /// length throws ArgumentOutOfRangeException. Parity and weak keys are not checked here, so
        /// any 8 bytes are used as given.
        /// </summary>
        public override void Initialize(byte[] vbKeys, bool fEncrypt)
        {
            if (vbKeys == null)
            {
                throw new System.ArgumentNullException();
            }

            if (vbKeys.Length != KEYSIZE)
            {
                throw new System.ArgumentOutOfRangeException();
            }

            // Replaces any earlier schedule, so the same object can be re-keyed or switched
            // between encryption and decryption by calling Initialize again.
            m_vSK = ComputeSubKeys(vbKeys, 0);

            // DES decrypts by running the same rounds with the subkeys in reverse round order, so
            // only the schedule changes and CryptBlock stays the same.
            if (fEncrypt == false)
            {
                SwapSubKeys(m_vSK);
            }
        }

        /// <summary>
        /// Reads all 8 input bytes into X and Y before writing any output, so vbFromData and
        /// vbToData may be the same array at the same offset. Each array needs 8 bytes from its
        /// offset, or the indexing throws IndexOutOfRangeException. Calling this before Initialize
        /// fails in _Crypt because m_vSK is still null.
        /// </summary>
        public override void CryptBlock(byte[] vbFromData, int nFromOffset, byte[] vbToData, int nToOffset)
        {
            // Big-endian load: byte 0 becomes the top byte of X, and bytes 4..7 form Y the same
            // way.
            uint X = (uint)((vbFromData[nFromOffset + 0] << 24) | (vbFromData[nFromOffset + 1] << 16) | (vbFromData[nFromOffset + 2] << 8) | (vbFromData[nFromOffset + 3] << 0));
            uint Y = (uint)((vbFromData[nFromOffset + 4] << 24) | (vbFromData[nFromOffset + 5] << 16) | (vbFromData[nFromOffset + 6] << 8) | (vbFromData[nFromOffset + 7] << 0));

            _Crypt(ref X, ref Y);

            // Y is written first because _Crypt hands Y to DES_FP as its first word, so Y holds
            // output bytes 0..3 and X holds bytes 4..7.
            vbToData[nToOffset + 0] = (byte)((Y >> 24) & 0xff);
            vbToData[nToOffset + 1] = (byte)((Y >> 16) & 0xff);
            vbToData[nToOffset + 2] = (byte)((Y >> 8) & 0xff);
            vbToData[nToOffset + 3] = (byte)((Y >> 0) & 0xff);
            vbToData[nToOffset + 4] = (byte)((X >> 24) & 0xff);
            vbToData[nToOffset + 5] = (byte)((X >> 16) & 0xff);
            vbToData[nToOffset + 6] = (byte)((X >> 8) & 0xff);
            vbToData[nToOffset + 7] = (byte)((X >> 0) & 0xff);
        }

        public static bool IsOddParity(byte[] vbKey)
        {
            return IsOddParity(vbKey, 0);
        }

        public static void MakeOddParity(byte[] vbKey)
        {
            MakeOddParity(vbKey, 0);
        }

        public static bool IsWeakKey(byte[] vbKey)
        {
            return IsWeakKey(vbKey, 0);
        }

        public static bool IsSemiWeakKey(byte[] vbKey)
        {
            return IsSemiWeakKey(vbKey, 0);
        }

        /// <summary>
        /// Retries until the key matches none of the 16 listed rows (4 weak, 12 semi-weak). Each
        /// pass draws fresh random bytes, so the loop only repeats on such a match.
        /// </summary>
        internal static void GenerateKey(byte[] vbKey, int nOffset)
        {
            do
            {
                CryRandom.FillRandomBytes(vbKey, nOffset, KEYSIZE);
                // Parity is set before the checks so that the exact byte comparison in _IsOneOf
                // sees the key bytes as they will be returned.
                MakeOddParity(vbKey, nOffset);
            } while (IsWeakKey(vbKey, nOffset) || IsSemiWeakKey(vbKey, nOffset));
        }

        /// <summary>
        /// Rewrites the 8 bytes from nOffset in place. Each byte keeps its upper seven bits and
        /// changes only bit 0 if needed.
        /// </summary>
        internal static void MakeOddParity(byte[] vbKey, int nOffset)
        {
            for (int i = 0; i < KEYSIZE; i++)
            {
                (vbKey[nOffset + i]) = _MakeOddParity(vbKey[nOffset + i]);
            }
        }

        /// <summary>
        /// Stops at the first byte with an even count of set bits. The key counts as odd parity
        /// only if all 8 bytes pass.
        /// </summary>
        internal static bool IsOddParity(byte[] vbKey, int nOffset)
        {
            for (int i = 0; i < KEYSIZE; ++i)
            {
                if (_IsOddParity(vbKey[nOffset + i]) == false)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Byte-for-byte match of the 8 bytes at nOffset against each WEAKKEYS row. A key that
        /// differs from a row only in a parity bit does not match.
        /// </summary>
        internal static bool IsWeakKey(byte[] vbKey, int nOffset)
        {
            return _IsOneOf(vbKey, nOffset, WEAKKEYS);
        }

        /// <summary>
        /// Same exact row comparison as IsWeakKey, against the SEMIWEAKKEYS rows.
        /// </summary>
        internal static bool IsSemiWeakKey(byte[] vbKey, int nOffset)
        {
            return _IsOneOf(vbKey, nOffset, SEMIWEAKKEYS);
        }

        /// <summary>
        /// Reverses the round order but keeps each round's two words together and in order. Pair k
        /// (words 2k and 2k+1) is exchanged with pair 15-k. For example, i = 0 swaps words 0,1 with
        /// 30,31, and i = 14 swaps 14,15 with 16,17. The 8 iterations cover all 16 pairs once, so
        /// calling this twice restores the original order.
        /// </summary>
        internal static void SwapSubKeys(uint[] vSK)
        {
            for (int i = 0; i < 16; i += 2)
            {
                uint nFirstWord = vSK[i];
                uint nSecondWord = vSK[i + 1];
                vSK[i] = vSK[30 - i];
                vSK[i + 1] = vSK[31 - i];
                vSK[30 - i] = nFirstWord;
                vSK[31 - i] = nSecondWord;
            }
        }

        /// <summary>
        /// Builds the schedule in place of the 56-bit key permutation and the per-round selection.
        /// It first gathers two 28-bit halves from the key, then for each of the 16 rounds rotates
        /// both halves and scatters their bits into two subkey words. The key needs 8 bytes from
        /// nKeyOffset.
        /// </summary>
        internal static uint[] ComputeSubKeys(byte[] vbKey, int nKeyOffset)
        {
            uint[] vSK = new uint[32];

            // Same big-endian packing as CryptBlock: bytes 0..3 form X and bytes 4..7 form Y.
            uint X = (uint)((vbKey[nKeyOffset + 0] << 24) | (vbKey[nKeyOffset + 1] << 16) | (vbKey[nKeyOffset + 2] << 8) | (vbKey[nKeyOffset + 3] << 0));
            uint Y = (uint)((vbKey[nKeyOffset + 4] << 24) | (vbKey[nKeyOffset + 5] << 16) | (vbKey[nKeyOffset + 6] << 8) | (vbKey[nKeyOffset + 7] << 0));

            // Permuted Choice 1 (PC-1), produces 56-bit:  CCCCCCCD DDDDDDDD DDDDDDDD DDDDDDDD

            uint T = ((Y >> 4) ^ X) & 0x0f0f0f0f;
            // Together with the line above, these three lines exchange the bits of X under
            // 0x0f0f0f0f with the bits four places higher in Y. XOR-ing the same T into both words
            // performs the swap without a temporary.
            X = X ^ T;
            Y = Y ^ (T << 4);

            // Swaps the bits under 0x10101010 between X and Y at the same positions. T holds
            // exactly the positions where the two words differ, so XOR-ing it into both words
            // swaps them.
            T = ((Y ^ X) & 0x10101010);
            X = X ^ T;
            Y = Y ^ T;

            // Each lookup spreads the four bits of one nibble to the same bit position in four
            // different bytes, for example LHs[5] = 0x00010001, and the shift after it selects
            // that position. The last index shifts X as uint, because after >> 29 only three bits
            // remain, and a signed shift of a value with the top bit set would carry that sign
            // into the fourth index bit.
            X = (  LHs[((int)X >> 0) & 0xf] << 3
                 | LHs[((int)X >> 8) & 0xf] << 2
                 | LHs[((int)X >> 16) & 0xf] << 1
                 | LHs[((int)X >> 24) & 0xf] << 0

                 | LHs[((int)X >> 5) & 0xf] << 7
                 | LHs[((int)X >> 13) & 0xf] << 6
                 | LHs[((int)X >> 21) & 0xf] << 5
                 | LHs[(int)(X >> 29) & 0xf] << 4);

            // RHs places the nibble's bits in the opposite byte order to LHs, so Y's bits are
            // gathered in the reverse arrangement. Here every index keeps only 4 bits after & 0xf,
            // so the signed shifts need no special case.
            Y = (  RHs[((int)Y >> 1) & 0xf] << 3
                 | RHs[((int)Y >> 9) & 0xf] << 2
                 | RHs[((int)Y >> 17) & 0xf] << 1
                 | RHs[((int)Y >> 25) & 0xf] << 0

                 | RHs[((int)Y >> 4) & 0xf] << 7
                 | RHs[((int)Y >> 12) & 0xf] << 6
                 | RHs[((int)Y >> 20) & 0xf] << 5
                 | RHs[((int)Y >> 28) & 0xf] << 4);

            // Keeps the two 28-bit halves. Every later rotation also masks to 28 bits, so bits
            // 28..31 stay clear.
            X &= 0x0fffffff;
            Y &= 0x0fffffff;

            for (int j = 0; j < 16; j++)
            {
                // Rounds 0, 1, 8 and 15 rotate by one bit and the other twelve by two, 4 + 24 = 28
                // bits in all, so after round 15 both halves are back to their starting value. A
                // one-bit rotation moves bit 27 to bit 0: 0x08000000 becomes 0x00000001.
                if ((j == 0) || (j == 1) || (j == 8) || (j == 15))
                {
                    // Rotate Left 1, use to make C, D subkeys
                    X = ((X << 1) | (X >> 27)) & 0x0fffffff;
                    Y = ((Y << 1) | (Y >> 27)) & 0x0fffffff;
                }
                else
                {
                    // Rotate Left 2, use to make C, D subkeys
                    X = ((X << 2) | (X >> 26)) & 0x0fffffff;
                    Y = ((Y << 2) | (Y >> 26)) & 0x0fffffff;
                }

                // Even word of round j. Every mask lies within the low six bits of a byte, so the
                // word carries four 6-bit groups, one per byte. These are the groups DES_ROUND
                // extracts with & 0x3f for SB8, SB6, SB4 and SB2. Bits from X fill the two upper
                // bytes and bits from Y the two lower ones.
                vSK[(j * 2) + 0] = (((X << 4) & 0x24000000) |
                                    ((X << 28) & 0x10000000) |
                                    ((X << 14) & 0x08000000) |
                                    ((X << 18) & 0x02080000) |
                                    ((X << 6) & 0x01000000) |
                                    ((X << 9) & 0x00200000) |
                                    ((X >> 1) & 0x00100000) |
                                    ((X << 10) & 0x00040000) |
                                    ((X << 2) & 0x00020000) |
                                    ((X >> 10) & 0x00010000) |
                                    ((Y >> 13) & 0x00002000) |
                                    ((Y >> 4) & 0x00001000) |
                                    ((Y << 6) & 0x00000800) |
                                    ((Y >> 1) & 0x00000400) |
                                    ((Y >> 14) & 0x00000200) |
                                    ((Y >> 0) & 0x00000100) |
                                    ((Y >> 5) & 0x00000020) |
                                    ((Y >> 10) & 0x00000010) |
                                    ((Y >> 3) & 0x00000008) |
                                    ((Y >> 18) & 0x00000004) |
                                    ((Y >> 26) & 0x00000002) |
                                    ((Y >> 24) & 0x00000001));

                // Odd word of round j, laid out the same way with four 6-bit groups, one per byte.
                // DES_ROUND XORs it with the half rotated right by 4 bits and uses it for SB7,
                // SB5, SB3 and SB1.
                vSK[(j * 2) + 1] = (((X << 15) & 0x20000000) |
                                    ((X << 17) & 0x10000000) |
                                    ((X << 10) & 0x08000000) |
                                    ((X << 22) & 0x04000000) |
                                    ((X >> 2) & 0x02000000) |
                                    ((X << 1) & 0x01000000) |
                                    ((X << 16) & 0x00200000) |
                                    ((X << 11) & 0x00100000) |
                                    ((X << 3) & 0x00080000) |
                                    ((X >> 6) & 0x00040000) |
                                    ((X << 15) & 0x00020000) |
                                    ((X >> 4) & 0x00010000) |
                                    ((Y >> 2) & 0x00002000) |
                                    ((Y << 8) & 0x00001000) |
                                    ((Y >> 14) & 0x00000808) |
                                    ((Y >> 9) & 0x00000400) |
                                    ((Y >> 0) & 0x00000200) |
                                    ((Y << 7) & 0x00000100) |
                                    ((Y >> 7) & 0x00000020) |
                                    ((Y >> 3) & 0x00000011) |
                                    ((Y << 2) & 0x00000004) |
                                    ((Y >> 21) & 0x00000002));
            }

            return vSK;
        }

        /// <summary>
        /// Permutes the 64 bits held in X and Y using delta swaps between the words, each a masked
        /// exchange of bit groups at a fixed distance, followed by one-bit rotations. DES_FP
        /// reverses these steps.
        /// </summary>
        internal static void DES_IP(ref uint X, ref uint Y)
        {
            uint T;

            // Each delta swap exchanges the bits of one word under the mask with the bits of the
            // other word the given shift away. The swaps use distances 4, 16, 2 and 8.
            T = ((X >> 4) ^ Y) & 0x0f0f0f0f;
            Y = (Y ^ T);
            X = (X ^ (T << 4));

            T = ((X >> 16) ^ Y) & 0x0000ffff;
            Y = Y ^ T;
            X = X ^ (T << 16);

            T = ((Y >> 2) ^ X) & 0x33333333;
            X = X ^ T;
            Y = Y ^ (T << 2);

            T = ((Y >> 8) ^ X) & 0x00ff00ff;
            X = X ^ T;
            Y = Y ^ (T << 8);

            // The left rotations of Y and then X are undone by the right rotations at the start of
            // DES_FP. Between them, the 0xaaaaaaaa step swaps alternate bits between the two
            // words.
            Y = ((Y << 1) | (Y >> 31)) & 0xffffffff;

            T = ((X ^ Y) & 0xaaaaaaaa);
            Y = Y ^ T;
            X = X ^ T;

            X = ((X << 1) | (X >> 31)) & 0xffffffff;
        }

        /// <summary>
        /// Exact inverse of DES_IP applied to the same argument order. It runs DES_IP's steps
        /// backwards: right rotations cancel the left ones, and each delta swap is its own inverse.
        /// _Crypt passes the halves swapped, which supplies the final half exchange.
        /// </summary>
        internal static void DES_FP(ref uint X, ref uint Y)
        {
            uint T;

            X = ((X << 31) | (X >> 1)) & 0xffffffff;
            T = (X ^ Y) & 0xaaaaaaaa;
            X = X ^ T;
            Y = Y ^ T;
            Y = ((Y << 31) | (Y >> 1)) & 0xffffffff;

            T = ((Y >> 8) ^ X) & 0x00ff00ff;
            X = X ^ T;
            Y = Y ^ (T << 8);

            T = ((Y >> 2) ^ X) & 0x33333333;
            X = X ^ T;
            Y = Y ^ (T << 2);

            T = ((X >> 16) ^ Y) & 0x0000ffff;
            Y = Y ^ T;
            X = X ^ (T << 16);

            T = ((X >> 4) ^ Y) & 0x0f0f0f0f;
            Y = Y ^ T;
            X = X ^ (T << 4);
        }

        /// <summary>
        /// Performs one Feistel half-round: X is only read, and Y is XORed with the combined result
        /// of eight table lookups. X is passed by ref only to match how _Crypt alternates the roles
        /// of the halves.
        /// </summary>
        internal static void DES_ROUND(ref uint X, ref uint Y, uint SK1, uint SK2)
        {
            uint T;

            // SK1 ^ X gives four 6-bit indexes, the low six bits of each byte, for SB8, SB6, SB4
            // and SB2.
            T = SK1 ^ X;
            Y = Y ^ (SB8[(T >> 0) & 0x3f] ^
                     SB6[(T >> 8) & 0x3f] ^
                     SB4[(T >> 16) & 0x3f] ^
                     SB2[(T >> 24) & 0x3f]);

            // X rotated right by 4 bits lines up its other bits with SK2's groups, which index
            // SB7, SB5, SB3 and SB1.
            T = SK2 ^ ((X << 28) | (X >> 4));
            Y = Y ^ (SB7[(T >> 0) & 0x3f] ^
                     SB5[(T >> 8) & 0x3f] ^
                     SB3[(T >> 16) & 0x3f] ^
                     SB1[(T >> 24) & 0x3f]);
        }

        /// <summary>
        /// Returns true at the first row whose KEYSIZE bytes all equal the key bytes at nOffset.
        /// Each mismatch ends that row's comparison early. A table with no rows gives false.
        /// </summary>
        private static bool _IsOneOf(byte[] vbKey, int nOffset, byte[,] vvbKeys)
        {
            for (int i = 0; i < vvbKeys.GetLength(0); i++)
            {
                bool fMatch = true;

                for (int j = 0; j < KEYSIZE; j++)
                {
                    if (vbKey[nOffset + j] != vvbKeys[i, j])
                    {
                        fMatch = false;
                        break;
                    }
                }

                if (fMatch)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Flips bit 0 when the byte has an even number of set bits. For example, 0x00 becomes 0x01
        /// and 0x03 becomes 0x02, while 0x07 is returned unchanged.
        /// </summary>
        private static byte _MakeOddParity(byte b)
        {
            if (_IsOddParity(b) == false)
            {
                return (b = (byte)(b ^ 0x01));
            }

            return b;
        }

        private static bool _IsOddParity(byte b)
        {
            byte nSetBits = 0;

            // The mask i runs 0x01, 0x02, ... 0x80. The next shift truncates 0x100 to the byte
            // value 0, which ends the loop after exactly 8 bits. For example, 0xFE has 7 set bits,
            // so it has odd parity.
            for (byte i = 1; i != 0; i <<= 1)
            {
                if ((b & i) != 0)
                {
                    nSetBits += 1;
                }
            }

            return (nSetBits & 1) != 0;
        }

        /// <summary>
        /// Runs the 16 rounds between the two permutations with the schedule in m_vSK. Round r uses
        /// words 2r and 2r+1, so the same code encrypts or decrypts depending on how Initialize
        /// ordered the schedule.
        /// </summary>
        private void _Crypt(ref uint X, ref uint Y)
        {
            DES_IP(ref X, ref Y);
            // The halves alternate roles: odd-numbered calls update X from Y, and even-numbered
            // calls update Y from X. This replaces the half swap after each round with a change of
            // argument order.
            DES_ROUND(ref Y, ref X, m_vSK[0], m_vSK[1]);
            DES_ROUND(ref X, ref Y, m_vSK[2], m_vSK[3]);
            DES_ROUND(ref Y, ref X, m_vSK[4], m_vSK[5]);
            DES_ROUND(ref X, ref Y, m_vSK[6], m_vSK[7]);
            DES_ROUND(ref Y, ref X, m_vSK[8], m_vSK[9]);
            DES_ROUND(ref X, ref Y, m_vSK[10], m_vSK[11]);
            DES_ROUND(ref Y, ref X, m_vSK[12], m_vSK[13]);
            DES_ROUND(ref X, ref Y, m_vSK[14], m_vSK[15]);
            DES_ROUND(ref Y, ref X, m_vSK[16], m_vSK[17]);
            DES_ROUND(ref X, ref Y, m_vSK[18], m_vSK[19]);
            DES_ROUND(ref Y, ref X, m_vSK[20], m_vSK[21]);
            DES_ROUND(ref X, ref Y, m_vSK[22], m_vSK[23]);
            DES_ROUND(ref Y, ref X, m_vSK[24], m_vSK[25]);
            DES_ROUND(ref X, ref Y, m_vSK[26], m_vSK[27]);
            DES_ROUND(ref Y, ref X, m_vSK[28], m_vSK[29]);
            DES_ROUND(ref X, ref Y, m_vSK[30], m_vSK[31]);

            // Passing Y first supplies the final half exchange before the output permutation.
            // CryptBlock writes Y to bytes 0..3 to match.
            DES_FP(ref Y, ref X);
        }

        /// <summary>
        /// Holds 32 subkey words, two per round, in the order _Crypt applies them. The field is
        /// null until Initialize runs.
        /// </summary>
        private uint[] m_vSK;

        /// <summary>
        /// Both sizes are in bytes: 8-byte keys and 8-byte blocks.
        /// </summary>
        private const int KEYSIZE = 8;
        private const int BLOCKSIZE = 8;

        /// <summary>
        /// Four rows, matched exactly by IsWeakKey and rejected by GenerateKey.
        /// </summary>
        private static readonly byte[,] WEAKKEYS = {
            {0x01,0x01,0x01,0x01,0x01,0x01,0x01,0x01},
            {0xFE,0xFE,0xFE,0xFE,0xFE,0xFE,0xFE,0xFE},
            {0x1F,0x1F,0x1F,0x1F,0x0E,0x0E,0x0E,0x0E},
            {0xE0,0xE0,0xE0,0xE0,0xF1,0xF1,0xF1,0xF1}
        };

        /// <summary>
        /// Twelve rows, matched exactly by IsSemiWeakKey and rejected by GenerateKey.
        /// </summary>
        private static readonly byte[,] SEMIWEAKKEYS = {
            {0x01,0xFE,0x01,0xFE,0x01,0xFE,0x01,0xFE},
            {0xFE,0x01,0xFE,0x01,0xFE,0x01,0xFE,0x01},
            {0x1F,0xE0,0x1F,0xE0,0x0E,0xF1,0x0E,0xF1},
            {0xE0,0x1F,0xE0,0x1F,0xF1,0x0E,0xF1,0x0E},
            {0x01,0xE0,0x01,0xE0,0x01,0xF1,0x01,0xF1},
            {0xE0,0x01,0xE0,0x01,0xF1,0x01,0xF1,0x01},
            {0x1F,0xFE,0x1F,0xFE,0x0E,0xFE,0x0E,0xFE},
            {0xFE,0x1F,0xFE,0x1F,0xFE,0x0E,0xFE,0x0E},
            {0x01,0x1F,0x01,0x1F,0x01,0x0E,0x01,0x0E},
            {0x1F,0x01,0x1F,0x01,0x0E,0x01,0x0E,0x01},
            {0xE0,0xFE,0xE0,0xFE,0xF1,0xFE,0xF1,0xFE},
            {0xFE,0xE0,0xFE,0xE0,0xFE,0xF1,0xFE,0xF1}
        };

        //  left nibble-oriented table (0x..)
        private static readonly uint[] LHs = new uint[] {
            0x00000000, 0x00000001, 0x00000100, 0x00000101,
            0x00010000, 0x00010001, 0x00010100, 0x00010101,
            0x01000000, 0x01000001, 0x01000100, 0x01000101,
            0x01010000, 0x01010001, 0x01010100, 0x01010101
        };

        //  right nibble-oriented table (..x.)
        private static readonly uint[] RHs = new uint[] {
            0x00000000, 0x01000000, 0x00010000, 0x01010000,
            0x00000100, 0x01000100, 0x00010100, 0x01010100,
            0x00000001, 0x01000001, 0x00010001, 0x01010001,
            0x00000101, 0x01000101, 0x00010101, 0x01010101,
        };

        //  round quasi-Feistel function arrays

        private static readonly uint[] SB1 = new uint[] {
            0x01010400, 0x00000000, 0x00010000, 0x01010404,
            0x01010004, 0x00010404, 0x00000004, 0x00010000,
            0x00000400, 0x01010400, 0x01010404, 0x00000400,
            0x01000404, 0x01010004, 0x01000000, 0x00000004,
            0x00000404, 0x01000400, 0x01000400, 0x00010400,
            0x00010400, 0x01010000, 0x01010000, 0x01000404,
            0x00010004, 0x01000004, 0x01000004, 0x00010004,
            0x00000000, 0x00000404, 0x00010404, 0x01000000,
            0x00010000, 0x01010404, 0x00000004, 0x01010000,
            0x01010400, 0x01000000, 0x01000000, 0x00000400,
            0x01010004, 0x00010000, 0x00010400, 0x01000004,
            0x00000400, 0x00000004, 0x01000404, 0x00010404,
            0x01010404, 0x00010004, 0x01010000, 0x01000404,
            0x01000004, 0x00000404, 0x00010404, 0x01010400,
            0x00000404, 0x01000400, 0x01000400, 0x00000000,
            0x00010004, 0x00010400, 0x00000000, 0x01010004
        };

        /// <summary>
        /// Like SB1, each of these 64-entry tables is indexed by one 6-bit group. DES_ROUND XORs
        /// four lookups per subkey word into the half it updates.
        /// </summary>
        private static readonly uint[] SB2 = new uint[] {
            0x80108020, 0x80008000, 0x00008000, 0x00108020,
            0x00100000, 0x00000020, 0x80100020, 0x80008020,
            0x80000020, 0x80108020, 0x80108000, 0x80000000,
            0x80008000, 0x00100000, 0x00000020, 0x80100020,
            0x00108000, 0x00100020, 0x80008020, 0x00000000,
            0x80000000, 0x00008000, 0x00108020, 0x80100000,
            0x00100020, 0x80000020, 0x00000000, 0x00108000,
            0x00008020, 0x80108000, 0x80100000, 0x00008020,
            0x00000000, 0x00108020, 0x80100020, 0x00100000,
            0x80008020, 0x80100000, 0x80108000, 0x00008000,
            0x80100000, 0x80008000, 0x00000020, 0x80108020,
            0x00108020, 0x00000020, 0x00008000, 0x80000000,
            0x00008020, 0x80108000, 0x00100000, 0x80000020,
            0x00100020, 0x80008020, 0x80000020, 0x00100020,
            0x00108000, 0x00000000, 0x80008000, 0x00008020,
            0x80000000, 0x80100020, 0x80108020, 0x00108000
        };

        private static readonly uint[] SB3 = new uint[] {
            0x00000208, 0x08020200, 0x00000000, 0x08020008,
            0x08000200, 0x00000000, 0x00020208, 0x08000200,
            0x00020008, 0x08000008, 0x08000008, 0x00020000,
            0x08020208, 0x00020008, 0x08020000, 0x00000208,
            0x08000000, 0x00000008, 0x08020200, 0x00000200,
            0x00020200, 0x08020000, 0x08020008, 0x00020208,
            0x08000208, 0x00020200, 0x00020000, 0x08000208,
            0x00000008, 0x08020208, 0x00000200, 0x08000000,
            0x08020200, 0x08000000, 0x00020008, 0x00000208,
            0x00020000, 0x08020200, 0x08000200, 0x00000000,
            0x00000200, 0x00020008, 0x08020208, 0x08000200,
            0x08000008, 0x00000200, 0x00000000, 0x08020008,
            0x08000208, 0x00020000, 0x08000000, 0x08020208,
            0x00000008, 0x00020208, 0x00020200, 0x08000008,
            0x08020000, 0x08000208, 0x00000208, 0x08020000,
            0x00020208, 0x00000008, 0x08020008, 0x00020200
        };

        private static readonly uint[] SB4 = new uint[] {
            0x00802001, 0x00002081, 0x00002081, 0x00000080,
            0x00802080, 0x00800081, 0x00800001, 0x00002001,
            0x00000000, 0x00802000, 0x00802000, 0x00802081,
            0x00000081, 0x00000000, 0x00800080, 0x00800001,
            0x00000001, 0x00002000, 0x00800000, 0x00802001,
            0x00000080, 0x00800000, 0x00002001, 0x00002080,
            0x00800081, 0x00000001, 0x00002080, 0x00800080,
            0x00002000, 0x00802080, 0x00802081, 0x00000081,
            0x00800080, 0x00800001, 0x00802000, 0x00802081,
            0x00000081, 0x00000000, 0x00000000, 0x00802000,
            0x00002080, 0x00800080, 0x00800081, 0x00000001,
            0x00802001, 0x00002081, 0x00002081, 0x00000080,
            0x00802081, 0x00000081, 0x00000001, 0x00002000,
            0x00800001, 0x00002001, 0x00802080, 0x00800081,
            0x00002001, 0x00002080, 0x00800000, 0x00802001,
            0x00000080, 0x00800000, 0x00002000, 0x00802080
        };

        private static readonly uint[] SB5 = new uint[] {
            0x00000100, 0x02080100, 0x02080000, 0x42000100,
            0x00080000, 0x00000100, 0x40000000, 0x02080000,
            0x40080100, 0x00080000, 0x02000100, 0x40080100,
            0x42000100, 0x42080000, 0x00080100, 0x40000000,
            0x02000000, 0x40080000, 0x40080000, 0x00000000,
            0x40000100, 0x42080100, 0x42080100, 0x02000100,
            0x42080000, 0x40000100, 0x00000000, 0x42000000,
            0x02080100, 0x02000000, 0x42000000, 0x00080100,
            0x00080000, 0x42000100, 0x00000100, 0x02000000,
            0x40000000, 0x02080000, 0x42000100, 0x40080100,
            0x02000100, 0x40000000, 0x42080000, 0x02080100,
            0x40080100, 0x00000100, 0x02000000, 0x42080000,
            0x42080100, 0x00080100, 0x42000000, 0x42080100,
            0x02080000, 0x00000000, 0x40080000, 0x42000000,
            0x00080100, 0x02000100, 0x40000100, 0x00080000,
            0x00000000, 0x40080000, 0x02080100, 0x40000100
        };

        private static readonly uint[] SB6 = new uint[] {
            0x20000010, 0x20400000, 0x00004000, 0x20404010,
            0x20400000, 0x00000010, 0x20404010, 0x00400000,
            0x20004000, 0x00404010, 0x00400000, 0x20000010,
            0x00400010, 0x20004000, 0x20000000, 0x00004010,
            0x00000000, 0x00400010, 0x20004010, 0x00004000,
            0x00404000, 0x20004010, 0x00000010, 0x20400010,
            0x20400010, 0x00000000, 0x00404010, 0x20404000,
            0x00004010, 0x00404000, 0x20404000, 0x20000000,
            0x20004000, 0x00000010, 0x20400010, 0x00404000,
            0x20404010, 0x00400000, 0x00004010, 0x20000010,
            0x00400000, 0x20004000, 0x20000000, 0x00004010,
            0x20000010, 0x20404010, 0x00404000, 0x20400000,
            0x00404010, 0x20404000, 0x00000000, 0x20400010,
            0x00000010, 0x00004000, 0x20400000, 0x00404010,
            0x00004000, 0x00400010, 0x20004010, 0x00000000,
            0x20404000, 0x20000000, 0x00400010, 0x20004010
        };

        private static readonly uint[] SB7 = new uint[] {
            0x00200000, 0x04200002, 0x04000802, 0x00000000,
            0x00000800, 0x04000802, 0x00200802, 0x04200800,
            0x04200802, 0x00200000, 0x00000000, 0x04000002,
            0x00000002, 0x04000000, 0x04200002, 0x00000802,
            0x04000800, 0x00200802, 0x00200002, 0x04000800,
            0x04000002, 0x04200000, 0x04200800, 0x00200002,
            0x04200000, 0x00000800, 0x00000802, 0x04200802,
            0x00200800, 0x00000002, 0x04000000, 0x00200800,
            0x04000000, 0x00200800, 0x00200000, 0x04000802,
            0x04000802, 0x04200002, 0x04200002, 0x00000002,
            0x00200002, 0x04000000, 0x04000800, 0x00200000,
            0x04200800, 0x00000802, 0x00200802, 0x04200800,
            0x00000802, 0x04000002, 0x04200802, 0x04200000,
            0x00200800, 0x00000000, 0x00000002, 0x04200802,
            0x00000000, 0x00200802, 0x04200000, 0x00000800,
            0x04000002, 0x04000800, 0x00000800, 0x00200002
        };

        private static readonly uint[] SB8 = new uint[] {
            0x10001040, 0x00001000, 0x00040000, 0x10041040,
            0x10000000, 0x10001040, 0x00000040, 0x10000000,
            0x00040040, 0x10040000, 0x10041040, 0x00041000,
            0x10041000, 0x00041040, 0x00001000, 0x00000040,
            0x10040000, 0x10000040, 0x10001000, 0x00001040,
            0x00041000, 0x00040040, 0x10040040, 0x10041000,
            0x00001040, 0x00000000, 0x00000000, 0x10040040,
            0x10000040, 0x10001000, 0x00041040, 0x00040000,
            0x00041040, 0x00040000, 0x10041000, 0x00001000,
            0x00000040, 0x10040040, 0x00001000, 0x00041040,
            0x10001000, 0x00000040, 0x10000040, 0x10040000,
            0x10040040, 0x10000000, 0x00040000, 0x10001040,
            0x00000000, 0x10041040, 0x00040040, 0x10000040,
            0x10040000, 0x10001000, 0x10001040, 0x00000000,
            0x10041040, 0x00041000, 0x00041000, 0x00001040,
            0x00001040, 0x00040040, 0x10000000, 0x10041000
        };
    }
}
