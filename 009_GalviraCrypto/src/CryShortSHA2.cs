/*
 * Hashes a byte stream in 64-byte blocks: each byte is packed big-endian into one of sixteen
 * 32-bit words, and a full block is compressed by _ProcessBuf into eight chaining words, after
 * which the buffer is cleared for the next block. OnInitialize must run first to load the starting
 * words given by the subclass. OnHashFinal appends 0x80, zero padding and the 64-bit message
 * length in bits, compresses the last block, then writes out as many leading chaining words as the
 * digest size allows.
 */
namespace Galvira.Crypto
{
    /// <summary>
    /// CryShortSHA2 implements the SHA-2 (-224, -256) family of hash algorithms with
    /// 512bit internal blocks.
    /// </summary>
    public abstract class CryShortSHA2 : CryDigest
    {
        /// <summary>
        /// One constant per round, read in order as K[0] to K[63] by the 64 rounds of _ProcessBuf.
        /// </summary>
        internal static readonly uint[] K =
        {
            0x428A2F98, 0x71374491, 0xB5C0FBCF, 0xE9B5DBA5, 0x3956C25B, 0x59F111F1, 0x923F82A4, 0xAB1C5ED5,
            0xD807AA98, 0x12835B01, 0x243185BE, 0x550C7DC3, 0x72BE5D74, 0x80DEB1FE, 0x9BDC06A7, 0xC19BF174,
            0xE49B69C1, 0xEFBE4786, 0x0FC19DC6, 0x240CA1CC, 0x2DE92C6F, 0x4A7484AA, 0x5CB0A9DC, 0x76F988DA,
            0x983E5152, 0xA831C66D, 0xB00327C8, 0xBF597FC7, 0xC6E00BF3, 0xD5A79147, 0x06CA6351, 0x14292967,
            0x27B70A85, 0x2E1B2138, 0x4D2C6DFC, 0x53380D13, 0x650A7354, 0x766A0ABB, 0x81C2C92E, 0x92722C85,
            0xA2BFE8A1, 0xA81A664B, 0xC24B8B70, 0xC76C51A3, 0xD192E819, 0xD6990624, 0xF40E3585, 0x106AA070,
            0x19A4C116, 0x1E376C08, 0x2748774C, 0x34B0BCB5, 0x391C0CB3, 0x4ED8AA4A, 0x5B9CCA4F, 0x682E6FF3,
            0x748F82EE, 0x78A5636F, 0x84C87814, 0x8CC70208, 0x90BEFFFA, 0xA4506CEB, 0xBEF9A3F7, 0xC67178F2
        };

        private const int BLOCKSIZE = 64;

        private uint[] m_vMD;       // Result
        private uint[] m_vIV;       // Chaining variables
        /// <summary>
        /// Holds 64 words: indices 0-15 receive input bytes, and 16-63 are overwritten by the
        /// schedule expansion in _ProcessBuf.
        /// </summary>
        private uint[] m_vnBuf;     // Input block and message schedule

        private int m_nBufGauge;    // Input block fill position
        private long m_nTotalBytes;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="nDigestSize">Digest size.</param>
        /// <param name="vIV">Chaining variable starting values.</param>
        internal CryShortSHA2(int nDigestSize,
                              uint[] vIV)
                                : base(nDigestSize, BLOCKSIZE)
        {
            m_vMD = new uint[8];
            // The array is stored by reference, but it is only read in OnInitialize, so a shared
            // static table is left unchanged.
            m_vIV = vIV;
            m_vnBuf = new uint[Galvira.Crypto.CryShortSHA2.BLOCKSIZE];
        }

        /// <summary>
        /// Called automatically when initialized.
        /// </summary>
        protected override void OnInitialize()
        {
            for (int n = 0; n < 8; n++)
            {
                m_vMD[n] = m_vIV[n];
            }
            _ClearBuf();
            m_nTotalBytes = 0;
        }

        /// <summary>
        /// Called automatically for every byte that is hashed.
        /// </summary>
        /// <param name="b">The byte being hashed.</param>
        protected override void OnHashByte(byte b)
        {
            // Byte position p goes into word p/4 at shift 8*(3-p%4), giving big-endian words; for
            // example, p=5 lands in bits 16-23 of word 1. OR-ing is correct only because _ClearBuf
            // zeroed the word first.
            m_vnBuf[m_nBufGauge / 4] |= ((uint)b) << 8 * (3 - (m_nBufGauge % 4));

            m_nBufGauge += 1;
            m_nTotalBytes += 1;

            if (m_nBufGauge == Galvira.Crypto.CryShortSHA2.BLOCKSIZE) // buffer full
            {
                _ProcessBuf();
                _ClearBuf();
            }
        }

        /// <summary>
        /// Finalize the hashing and return the result.
        /// </summary>
        /// <returns>Final hash value.</returns>
        protected override byte[] OnHashFinal()
        {
            // The count is taken before the padding byte is hashed, so the encoded length covers
            // only the message bytes.
            long nTotalBits = m_nTotalBytes * 8L;

            HashByte(128);

            // The length needs words 14-15, which are bytes 56-63. With 55 message bytes, the 0x80
            // byte leaves the gauge at 56 and the length still fits. With 60 message bytes, the
            // gauge is 61, so this block is compressed and a fresh zero block carries the length.
            if (m_nBufGauge > 56)
            {
                _ProcessBuf();
                _ClearBuf();
            }

            m_vnBuf[14] = (uint)(nTotalBits >> 32);
            m_vnBuf[15] = (uint)(nTotalBits & 0xFFFFFFFF);
            _ProcessBuf();

            byte[] vbFinal = new byte[DigestSize];

            // A 32-byte digest takes all 8 words. A 28-byte digest takes 7 words and leaves the
            // eighth unused.
            int nWords = DigestSize / 4;
            for (int i = 0; i < nWords; i++)
            {
                _UnpackWord(m_vMD[i], vbFinal, i * 4);
            }

            return vbFinal;
        }

        /// <summary>
        /// Unpack a word to a byte array.
        /// </summary>
        /// <param name="nMD">Word.</param>
        /// <param name="vb">Target array.</param>
        /// <param name="nOffset">Offset within new array.</param>
        private void _UnpackWord(uint nMD,
                                 byte[] vb,
                                 int nOffset)
        {
            vb[nOffset + 0] = (byte)((nMD >> 24) & 255);
            vb[nOffset + 1] = (byte)((nMD >> 16) & 255);
            vb[nOffset + 2] = (byte)((nMD >> 8) & 255);
            vb[nOffset + 3] = (byte)((nMD >> 0) & 255);
        }

        /// <summary>
        /// Clear the m_vBuf buffer.
        /// </summary>
        private void _ClearBuf()
        {
            m_nBufGauge = 0;
            // Zeroing is required because OnHashByte ORs bytes in, _ProcessBuf leaves schedule
            // words behind, and OnHashFinal relies on zeros as padding.
            System.Array.Clear(m_vnBuf, 0, m_vnBuf.Length);
        }

        private void _ProcessBuf()
        {
            // Each new word combines the words 2, 7, 15 and 16 positions back, so words 16-63
            // depend only on the block's sixteen input words.
            for (int n = 16; n <= 63; n++)
            {
                m_vnBuf[n] = _Theta1(m_vnBuf[n - 2]) +
                            m_vnBuf[n - 7] +
                            _Theta0(m_vnBuf[n - 15]) +
                            m_vnBuf[n - 16];
            }

            uint a = m_vMD[0];
            uint b = m_vMD[1];
            uint c = m_vMD[2];
            uint d = m_vMD[3];
            uint e = m_vMD[4];
            uint f = m_vMD[5];
            uint g = m_vMD[6];
            uint h = m_vMD[7];

            int nW = 0;
            // The eight rounds are unrolled, and the roles of a to h rotate instead of the values
            // being shifted. After eight rounds every variable is back in its starting role, so
            // the pass repeats, and nW advances from 0 to 63 over the 8 passes.
            for (int t = 0; t < 8; t++)
            {
                h += _Sum1(e) + _Ch(e, f, g) + K[nW] + m_vnBuf[nW]; nW++;
                d += h;
                h += _Sum0(a) + _Maj(a, b, c);

                g += _Sum1(d) + _Ch(d, e, f) + K[nW] + m_vnBuf[nW]; nW++;
                c += g;
                g += _Sum0(h) + _Maj(h, a, b);

                f += _Sum1(c) + _Ch(c, d, e) + K[nW] + m_vnBuf[nW]; nW++;
                b += f;
                f += _Sum0(g) + _Maj(g, h, a);

                e += _Sum1(b) + _Ch(b, c, d) + K[nW] + m_vnBuf[nW]; nW++;
                a += e;
                e += _Sum0(f) + _Maj(f, g, h);

                d += _Sum1(a) + _Ch(a, b, c) + K[nW] + m_vnBuf[nW]; nW++;
                h += d;
                d += _Sum0(e) + _Maj(e, f, g);

                c += _Sum1(h) + _Ch(h, a, b) + K[nW] + m_vnBuf[nW]; nW++;
                g += c;
                c += _Sum0(d) + _Maj(d, e, f);

                b += _Sum1(g) + _Ch(g, h, a) + K[nW] + m_vnBuf[nW]; nW++;
                f += b;
                b += _Sum0(c) + _Maj(c, d, e);

                a += _Sum1(f) + _Ch(f, g, h) + K[nW] + m_vnBuf[nW]; nW++;
                e += a;
                a += _Sum0(b) + _Maj(b, c, d);
            }

            // The compressed block is added onto the chaining words, and the next block starts
            // from the result.
            m_vMD[0] += a;
            m_vMD[1] += b;
            m_vMD[2] += c;
            m_vMD[3] += d;
            m_vMD[4] += e;
            m_vMD[5] += f;
            m_vMD[6] += g;
            m_vMD[7] += h;
        }

        private static uint _Ch(uint x, uint y, uint z)
        {
            // For each bit, this takes y where x is 1 and z where x is 0.
            return (x & y) ^ (~x & z);
        }

        private static uint _Maj(uint x, uint y, uint z)
        {
            // Each result bit is set when at least two of the three inputs have it set.
            return (x & y) ^ (x & z) ^ (y & z);
        }

        private static uint _Sum0(uint x)
        {
            // Each shift pair adds up to 32 bits, so it forms a rotate right, here by 2, 13 and
            // 22.
            return ((x >> 2) | (x << 30)) ^ ((x >> 13) | (x << 19)) ^ ((x >> 22) | (x << 10));
        }

        private static uint _Sum1(uint x)
        {
            return ((x >> 6) | (x << 26)) ^ ((x >> 11) | (x << 21)) ^ ((x >> 25) | (x << 7));
        }

        private static uint _Theta0(uint x)
        {
            // Unlike the Sum functions, the last term is a plain shift, so bits shifted out are
            // dropped rather than wrapped.
            return ((x >> 7) | (x << 25)) ^ ((x >> 18) | (x << 14)) ^ (x >> 3);
        }

        private static uint _Theta1(uint x)
        {
            return ((x >> 17) | (x << 15)) ^ ((x >> 19) | (x << 13)) ^ (x >> 10);
        }
    }
}
