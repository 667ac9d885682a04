/*
 * Computes SHA-1 digests incrementally. Bytes arrive one at a time through OnHashByte, which packs
 * them big-endian into a 16-word block and compresses each full 64-byte block into five chaining
 * words with _ProcessBuf. OnHashFinal appends the 0x80 marker and the 64-bit message bit length,
 * compresses the last block or blocks, and writes the chaining words out as 20 big-endian bytes.
 * The chaining words hold their starting values only after OnInitialize has run, and that method
 * also empties the block and zeroes the byte count.
 */
using System;

namespace Galvira.Crypto
{
    /// <summary>
    /// FIPS 180-4
    /// </summary>
    public class CrySHA1 : CryDigest
    {
        #region Var

        private const int DIGESTSIZE = 20;
        private const int BLOCKSIZE = 64;

        /// <summary>
        /// Words 0–15 hold the block being filled and words 16–79 hold the message schedule that
        /// _ProcessBuf expands in place; bytes are ORed in, so the array must be all zero before
        /// each new block.
        /// </summary>
        private uint[] m_vnBuf = new uint[80];
        /// <summary>
        /// The five chaining words H0..H4 carry state from one block to the next and become the
        /// digest.
        /// </summary>
        private uint m_nMD0;
        private uint m_nMD1;
        private uint m_nMD2;
        private uint m_nMD3;
        private uint m_nMD4;
        /// <summary>
        /// Count of bytes already placed in the current block, from 0 to 64.
        /// </summary>
        private int m_nBufGauge;
        /// <summary>
        /// Count of all message bytes hashed so far; OnHashFinal turns it into the length field.
        /// </summary>
        private long m_nTotalBytes;

        #endregion

        #region Init

        public CrySHA1()
            : base(DIGESTSIZE, BLOCKSIZE)
        {
        }

        protected override void OnInitialize()
        {
            // A = H0 = 0x67452301
            m_nMD0 = (uint)1732584193;
            // B = H1 = 0xefcdab89
            m_nMD1 = (uint)4023233417;
            // C = H2 = 0x98badcfe
            m_nMD2 = (uint)2562383102;
            // D = H3 = 0x10325476
            m_nMD3 = (uint)271733878;
            // E = H4 = 0xc3d2e1f0
            m_nMD4 = (uint)3285377520;

            _ClearBuf();
            m_nTotalBytes = 0;
        }

        #endregion

        #region Hash

        protected override void OnHashByte(byte b)
        {
            // Byte g of the block goes into word g/4, shifted by 8*(3 - g%4), which puts the first
            // byte in the top bits. For example, g = 5 lands in word 1 at shift 16.
            m_vnBuf[m_nBufGauge / 4] |= (((uint)b) << (8 * (3 - m_nBufGauge % 4)));

            m_nBufGauge++;
            m_nTotalBytes++;

            // A full block is compressed at once and then cleared, so the gauge wraps back to 0.
            if (m_nBufGauge == BLOCKSIZE)
            {
                _ProcessBuf();
                _ClearBuf();
            }
        }

        protected override byte[] OnHashFinal()
        {
            // The bit length is taken before the 0x80 marker is added, so the marker is not
            // counted in it.
            long nTotalBits = m_nTotalBytes * 8L;

            // Padding: 0x80 00 00 00 00 00 ...
            HashByte(0x80);

            // The length needs words 14–15, which are bytes 56–63. For example, 55 data bytes plus
            // the marker fill exactly 56 bytes and the length fits; 56 data bytes plus the marker
            // make 57, so this block is compressed and the length goes into a fresh zeroed block.
            if (m_nBufGauge > 56)
            {
                _ProcessBuf();
                _ClearBuf();
            }

            // The 64-bit bit count is stored as a high word and then a low word, big-endian like
            // the rest of the block.
            m_vnBuf[14] = (uint)(nTotalBits >> 32);
            m_vnBuf[15] = (uint)(nTotalBits & 0xffffffff);

            _ProcessBuf();

            // Each chaining word is written most significant byte first, in order H0 to H4.
            byte[] vbRes = new byte[DIGESTSIZE];
            int n = 0;

            vbRes[n++] = (byte)((m_nMD0 >> 24) & 0xff);
            vbRes[n++] = (byte)((m_nMD0 >> 16) & 0xff);
            vbRes[n++] = (byte)((m_nMD0 >> 8) & 0xff);
            vbRes[n++] = (byte)(m_nMD0 & 0xff);

            vbRes[n++] = (byte)((m_nMD1 >> 24) & 0xff);
            vbRes[n++] = (byte)((m_nMD1 >> 16) & 0xff);
            vbRes[n++] = (byte)((m_nMD1 >> 8) & 0xff);
            vbRes[n++] = (byte)(m_nMD1 & 0xff);

            vbRes[n++] = (byte)((m_nMD2 >> 24) & 0xff);
            vbRes[n++] = (byte)((m_nMD2 >> 16) & 0xff);
            vbRes[n++] = (byte)((m_nMD2 >> 8) & 0xff);
            vbRes[n++] = (byte)(m_nMD2 & 0xff);

            vbRes[n++] = (byte)((m_nMD3 >> 24) & 0xff);
            vbRes[n++] = (byte)((m_nMD3 >> 16) & 0xff);
            vbRes[n++] = (byte)((m_nMD3 >> 8) & 0xff);
            vbRes[n++] = (byte)(m_nMD3 & 0xff);

            vbRes[n++] = (byte)((m_nMD4 >> 24) & 0xff);
            vbRes[n++] = (byte)((m_nMD4 >> 16) & 0xff);
            vbRes[n++] = (byte)((m_nMD4 >> 8) & 0xff);
            vbRes[n++] = (byte)(m_nMD4 & 0xff);

            return vbRes;
        }

        private void _ClearBuf()
        {
            m_nBufGauge = 0;
            // All 80 words are zeroed, not only the 16 block words, because OnHashByte ORs into
            // whatever is already there.
            Array.Clear(m_vnBuf, 0, m_vnBuf.Length);
        }

        private void _ProcessBuf()
        {
            uint A;
            uint B;
            uint C;
            uint D;
            uint E;
            int j;

            // Expands the schedule as W[j] = rotl1(W[j-3] ^ W[j-8] ^ W[j-14] ^ W[j-16]) for steps
            // 16 to 79.
            for (j = 16; j < 80; j++)
            {
                uint Tmp = m_vnBuf[j - 3] ^ m_vnBuf[j - 8] ^ m_vnBuf[j - 14] ^ m_vnBuf[j - 16];
                m_vnBuf[j] = (Tmp << 1) | (Tmp >> 31);
            }

            A = m_nMD0;
            B = m_nMD1;
            C = m_nMD2;
            D = m_nMD3;
            E = m_nMD4;

            j = 0;

            // Four passes of five steps each give 20 steps per stage, and j runs from 0 to 79
            // across all four loops. Instead of shifting A..E along after each step, each step
            // writes its sum into the variable that plays the E role and rotates the one playing B
            // left by 30. After five steps the roles line up with the names again. This stage
            // mixes with the choose function (B & C) | (~B & D).
            for (int i = 0; i < 4; i++)
            {
                E = ((A << 5) | (A >> 27)) + ((B & C) | (~B & D)) + E + m_vnBuf[j++] + 1518500249;
                B = (B << 30) | (B >> 2);

                D = ((E << 5) | (E >> 27)) + ((A & B) | (~A & C)) + D + m_vnBuf[j++] + 1518500249;
                A = (A << 30) | (A >> 2);

                C = ((D << 5) | (D >> 27)) + ((E & A) | (~E & B)) + C + m_vnBuf[j++] + 1518500249;
                E = (E << 30) | (E >> 2);

                B = ((C << 5) | (C >> 27)) + ((D & E) | (~D & A)) + B + m_vnBuf[j++] + 1518500249;
                D = (D << 30) | (D >> 2);

                A = ((B << 5) | (B >> 27)) + ((C & D) | (~C & E)) + A + m_vnBuf[j++] + 1518500249;
                C = (C << 30) | (C >> 2);
            }

            // Steps 20–39 use the parity function B ^ C ^ D with this stage's own constant.
            for (int i = 0; i < 4; i++)
            {
                E = ((A << 5) | (A >> 27)) + (B ^ C ^ D) + E + m_vnBuf[j++] + 1859775393;
                B = (B << 30) | (B >> 2);

                D = ((E << 5) | (E >> 27)) + (A ^ B ^ C) + D + m_vnBuf[j++] + 1859775393;
                A = (A << 30) | (A >> 2);

                C = ((D << 5) | (D >> 27)) + (E ^ A ^ B) + C + m_vnBuf[j++] + 1859775393;
                E = (E << 30) | (E >> 2);

                B = ((C << 5) | (C >> 27)) + (D ^ E ^ A) + B + m_vnBuf[j++] + 1859775393;
                D = (D << 30) | (D >> 2);

                A = ((B << 5) | (B >> 27)) + (C ^ D ^ E) + A + m_vnBuf[j++] + 1859775393;
                C = (C << 30) | (C >> 2);
            }

            // Steps 40–59 use the majority function, which sets each bit that is set in at least
            // two of B, C and D.
            for (int i = 0; i < 4; i++)
            {
                E = ((A << 5) | (A >> 27)) + (B & C | B & D | C & D) + E + m_vnBuf[j++] + 2400959708;
                B = (B << 30) | (B >> 2);

                D = ((E << 5) | (E >> 27)) + (A & B | A & C | B & C) + D + m_vnBuf[j++] + 2400959708;
                A = (A << 30) | (A >> 2);

                C = ((D << 5) | (D >> 27)) + (E & A | E & B | A & B) + C + m_vnBuf[j++] + 2400959708;
                E = (E << 30) | (E >> 2);

                B = ((C << 5) | (C >> 27)) + (D & E | D & A | E & A) + B + m_vnBuf[j++] + 2400959708;
                D = (D << 30) | (D >> 2);

                A = ((B << 5) | (B >> 27)) + (C & D | C & E | D & E) + A + m_vnBuf[j++] + 2400959708;
                C = (C << 30) | (C >> 2);
            }

            // Steps 60–79 use parity again with the last constant; the bound i <= 3 gives the same
            // four passes as i < 4.
            for (int i = 0; i <= 3; i++)
            {
                E = ((A << 5) | (A >> 27)) + (B ^ C ^ D) + E + m_vnBuf[j++] + 3395469782;
                B = (B << 30) | (B >> 2);

                D = ((E << 5) | (E >> 27)) + (A ^ B ^ C) + D + m_vnBuf[j++] + 3395469782;
                A = (A << 30) | (A >> 2);

                C = ((D << 5) | (D >> 27)) + (E ^ A ^ B) + C + m_vnBuf[j++] + 3395469782;
                E = (E << 30) | (E >> 2);

                B = ((C << 5) | (C >> 27)) + (D ^ E ^ A) + B + m_vnBuf[j++] + 3395469782;
                D = (D << 30) | (D >> 2);

                A = ((B << 5) | (B >> 27)) + (C ^ D ^ E) + A + m_vnBuf[j++] + 3395469782;
                C = (C << 30) | (C >> 2);
            }

            // Adds the compressed result into the chaining words. In C#'s default unchecked
            // context, uint addition wraps modulo 2^32, as SHA-1 requires.
            m_nMD0 += A;
            m_nMD1 += B;
            m_nMD2 += C;
            m_nMD3 += D;
            m_nMD4 += E;
        }

        #endregion
    }
}
