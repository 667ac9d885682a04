/*
 * Derives a key from a password with scrypt. Generate expands the password and salt, using one
 * round of PBKDF2-HMAC-SHA256, into parallelism work units of 128 * blockSize bytes each. It runs
 * Smix on each unit in place, then feeds the mixed buffer back as the salt of a second PBKDF2
 * call, which yields the output key. Smix fills a table of cost entries with successive BlockMix
 * states, then mixes in entries picked by Integerify. BlockMix chains Salsa20/8 over 64-byte
 * sub-blocks. The scratch buffers v and xy are allocated once in Generate and reused for every
 * work unit.
 */
using System;
using System.Security.Cryptography;

namespace Galvira.Scraper.TradeRepublic
{
    /// <summary>
    /// Implements scrypt using Salsa20/8 as the core block shuffling function.
    /// Described in RFC 7914.
    /// </summary>
    public class SCrypt
    {
        /// <summary>
        /// Generates a derived cryptographic key from the password using scrypt.
        /// </summary>
        /// <param name="password">the password bytes</param>
        /// <param name="salt">salt known to client and server</param>
        /// <param name="cost">cost factor, must be power of two</param>
        /// <param name="blockSize">block size</param>
        /// <param name="parallelism">parallelism factor</param>
        /// <param name="outputLength">length of returned key</param>
        /// <returns>key with <c>outputLength</c> bytes</returns>
        public static byte[] Generate(byte[] password, byte[] salt, int cost,
                                   int blockSize, int parallelism, int outputLength)
        {
            if (password == null)
                throw new ArgumentNullException(nameof(password));
            if (salt == null)
                throw new ArgumentNullException(nameof(salt));
            // cost & (cost - 1) clears the lowest set bit, so it is zero only for powers of two:
            // 16 & 15 = 0 passes, while 12 & 11 = 8 fails. Because cost is a power of two, Smix
            // can pick table slots with a mask instead of a modulo.
            if (cost <= 1 || (cost & (cost - 1)) != 0) // cost is power of 2
                throw new ArgumentException("Cost parameter must be > 1 and a power of two.", nameof(cost));
            if (blockSize <= 0)
                throw new ArgumentOutOfRangeException(nameof(blockSize));
            if (parallelism <= 0)
                throw new ArgumentOutOfRangeException(nameof(parallelism));
            if (outputLength <= 0)
                throw new ArgumentOutOfRangeException(nameof(outputLength));

            // checked makes oversized parameters throw an OverflowException instead of wrapping to
            // a buffer that is too small. For example, blockSize 8 and parallelism 1 give 1024
            // bytes.
            int blockLength = checked(128 * blockSize * parallelism);
            byte[] b = Pbkdf2HmacSha256(password, salt, 1, blockLength);

            // Total work is n*r*p, each work unit is fixed size input and output
            int workUnitLength = checked(128 * blockSize);
            // v holds cost entries, each one work unit long; for example, cost 16384 with
            // blockSize 8 needs 16 MiB. xy holds two work units: the current state X and the
            // BlockMix output Y.
            byte[] v = new byte[checked(cost * workUnitLength)];
            byte[] xy = new byte[checked(256 * blockSize)];

            // Work units are processed one after another and share v and xy. This is fine because
            // each Smix overwrites the whole table before reading from it.
            for (int i = 0; i < parallelism; i = checked(i + 1))
            {
                Smix(b, checked(i * workUnitLength), blockSize, cost, v, xy);
            }

            // The mixed buffer b becomes the salt of the final PBKDF2 call, so the output key
            // depends on every work unit.
            return Pbkdf2HmacSha256(password, b, 1, outputLength);
        }

        /// <summary>
        /// Mixes one work unit of b, starting at bOffset, and writes the result back to the same
        /// place. Inside xy, X sits at offset 0 and Y at offset 128 * r.
        /// </summary>
        static void Smix(byte[] b, int bOffset, int r,
                                       int n, byte[] v, byte[] xy)
        {
            int workUnitLength = 128 * r;
            int x = 0;
            int y = workUnitLength;

            Buffer.BlockCopy(b, bOffset, xy, x, workUnitLength);

            // First pass: store each state X in table slot i, then set X = BlockMix(X).
            for (int i = 0; i < n; i++)
            {
                Buffer.BlockCopy(xy, x, v, i * workUnitLength, workUnitLength);
                BlockMix(xy, x, xy, y, r);

                // BlockMix writes into Y, so Y is copied back to X before the next step.
                Buffer.BlockCopy(xy, y, xy, x, workUnitLength);
            }

            for (int i = 0; i < n; i++)
            {
                // Masking with n - 1 picks a slot in the range 0 to n - 1, because n is a power of
                // two. With n = 1024, only the low 10 bits of the 64-bit value count.
                int j = (int)(Integerify(xy, x, r) & (uint)(n - 1));
                // Second pass: X ^= V[j], then X = BlockMix(X).
                Xor(xy, x, v, j * workUnitLength, workUnitLength);
                BlockMix(xy, x, xy, y, r);

                Buffer.BlockCopy(xy, y, xy, x, workUnitLength);
            }

            Buffer.BlockCopy(xy, x, b, bOffset, workUnitLength);
        }

        /// <summary>
        /// Runs Salsa20/8 over the 2r sub-blocks of 64 bytes. Each step works on the running block
        /// XOR the next input sub-block, and the running block starts as the last input sub-block.
        /// Input and output regions must not overlap.
        /// </summary>
        static void BlockMix(byte[] input, int inputOffset, byte[] output, int outputOffset, int r)
        {
            byte[] x = new byte[64];
            int x_offset = inputOffset + (2 * r - 1) * 64;
            Buffer.BlockCopy(input, x_offset, x, 0, 64);

            byte[] t = new byte[64];

            for (int i = 0; i < 2 * r; i++)
            {
                int t_offset = inputOffset + i * 64;
                Xor64(x, 0, input, t_offset, t, 0);

                Salsa208(t);

                // Outputs are interleaved: even i go to slots 0 to r - 1, odd i to slots r to 2r -
                // 1. With r = 2, i = 0, 1, 2, 3 land at slots 0, 2, 1, 3.
                int o_offset = i % 2 == 0 ? (i / 2) : r + (i - 1) / 2;
                Buffer.BlockCopy(t, 0, output, outputOffset + o_offset * 64, 64);
                // The result also becomes the running block for the next sub-block.
                Buffer.BlockCopy(t, 0, x, 0, 64);
            }
        }

        /// <summary>
        /// Reads the first 8 bytes of the last 64-byte sub-block as a little-endian 64-bit integer.
        /// </summary>
        static ulong Integerify(byte[] b, int offset, int r)
        {
            int x_offset = offset + (2 * r - 1) * 64;
            uint lowResult = ReadUInt32LittleEndian(b, x_offset);
            ulong highResult = ReadUInt32LittleEndian(b, 4 + x_offset);
            return (highResult << 32) | lowResult;
        }

        /// <summary>
        /// The Salsa20/8 core works in place on one 64-byte block. It reads 16 little-endian words,
        /// applies four double rounds (each a column round then a row round), and finally adds each
        /// word to its input word.
        /// </summary>
        static void Salsa208(byte[] block)
        {
            uint[] x = new uint[16];
            uint[] xx = new uint[16];

            for (int i = 0; i < 16; i++)
            {
                x[i] = ReadUInt32LittleEndian(block, i * 4);
                xx[i] = x[i];
            }

            // Stepping i by 2 up to 8 gives four iterations. Each holds a column round and a row
            // round, so eight rounds run in all.
            for (int i = 0; i < 8; i += 2)
            {
                xx[4] ^= RotateLeft(xx[0] + xx[12], 7);
                xx[8] ^= RotateLeft(xx[4] + xx[0], 9);
                xx[12] ^= RotateLeft(xx[8] + xx[4], 13);
                xx[0] ^= RotateLeft(xx[12] + xx[8], 18);
                xx[9] ^= RotateLeft(xx[5] + xx[1], 7);
                xx[13] ^= RotateLeft(xx[9] + xx[5], 9);
                xx[1] ^= RotateLeft(xx[13] + xx[9], 13);
                xx[5] ^= RotateLeft(xx[1] + xx[13], 18);
                xx[14] ^= RotateLeft(xx[10] + xx[6], 7);
                xx[2] ^= RotateLeft(xx[14] + xx[10], 9);
                xx[6] ^= RotateLeft(xx[2] + xx[14], 13);
                xx[10] ^= RotateLeft(xx[6] + xx[2], 18);
                xx[3] ^= RotateLeft(xx[15] + xx[11], 7);
                xx[7] ^= RotateLeft(xx[3] + xx[15], 9);
                xx[11] ^= RotateLeft(xx[7] + xx[3], 13);
                xx[15] ^= RotateLeft(xx[11] + xx[7], 18);
                xx[1] ^= RotateLeft(xx[0] + xx[3], 7);
                xx[2] ^= RotateLeft(xx[1] + xx[0], 9);
                xx[3] ^= RotateLeft(xx[2] + xx[1], 13);
                xx[0] ^= RotateLeft(xx[3] + xx[2], 18);
                xx[6] ^= RotateLeft(xx[5] + xx[4], 7);
                xx[7] ^= RotateLeft(xx[6] + xx[5], 9);
                xx[4] ^= RotateLeft(xx[7] + xx[6], 13);
                xx[5] ^= RotateLeft(xx[4] + xx[7], 18);
                xx[11] ^= RotateLeft(xx[10] + xx[9], 7);
                xx[8] ^= RotateLeft(xx[11] + xx[10], 9);
                xx[9] ^= RotateLeft(xx[8] + xx[11], 13);
                xx[10] ^= RotateLeft(xx[9] + xx[8], 18);
                xx[12] ^= RotateLeft(xx[15] + xx[14], 7);
                xx[13] ^= RotateLeft(xx[12] + xx[15], 9);
                xx[14] ^= RotateLeft(xx[13] + xx[12], 13);
                xx[15] ^= RotateLeft(xx[14] + xx[13], 18);
            }

            for (int i = 0; i < 16; i++)
                WriteUInt32LittleEndian(block, i * 4, unchecked(xx[i] + x[i]));
        }

        /// <summary>
        /// PBKDF2 with HMAC-SHA256, keyed by the password. The output is built from 32-byte blocks.
        /// Each block is the XOR of a chain of HMAC values, one per iteration, that starts from the
        /// salt followed by a big-endian block index counting from 1.
        /// </summary>
        static byte[] Pbkdf2HmacSha256(byte[] password, byte[] salt, int iterations, int outputLength)
        {
            if (iterations <= 0)
                throw new ArgumentOutOfRangeException(nameof(iterations));

            using (HMACSHA256 prf = new HMACSHA256(password))
            {
                int hashLength = prf.HashSize / 8;
                // Divides rounding up. 1024 bytes need 32 blocks, and 40 bytes need 2, with the
                // last block cut down to 8 bytes.
                int blockCount = (outputLength + hashLength - 1) / hashLength;
                byte[] output = new byte[outputLength];

                // u_input = salt || INT_32_BE(block_index)
                byte[] u = new byte[salt.Length + 4];
                Buffer.BlockCopy(salt, 0, u, 0, salt.Length);

                var t = new byte[hashLength];
                var result = new byte[hashLength];
                int written = 0;

                for (int block = 1; block <= blockCount; block++)
                {
                    // Appends the block index to the salt as a 32-bit big-endian integer.
                    u[salt.Length + 0] = unchecked((byte)(block >> 24));
                    u[salt.Length + 1] = unchecked((byte)(block >> 16));
                    u[salt.Length + 2] = unchecked((byte)(block >> 8));
                    u[salt.Length + 3] = unchecked((byte)block);

                    t = prf.ComputeHash(u);
                    Buffer.BlockCopy(t, 0, result, 0, hashLength);

                    for (int iter = 2; iter <= iterations; iter++)
                    {
                        t = prf.ComputeHash(t);
                        for (int i = 0; i < hashLength; i++)
                            result[i] ^= t[i];
                    }

                    int chunkLength = Math.Min(hashLength, outputLength - written);
                    Buffer.BlockCopy(result, 0, output, written, chunkLength);
                    written += chunkLength;
                }

                return output;
            }
        }

        static void Xor(byte[] left, int leftOffset, byte[] right, int rightOffset, int count)
        {
            for (int i = 0; i < count; i++)
                left[leftOffset + i] ^= right[rightOffset + i];
        }

        static void Xor64(byte[] left, int leftOffset, byte[] right, int rightOffset, byte[] destination, int destinationOffset)
        {
            for (int i = 0; i < 64; i++)
                destination[destinationOffset + i] = unchecked((byte)(left[leftOffset + i] ^ right[rightOffset + i]));
        }

        static uint RotateLeft(uint value, int count)
        {
            // count must be between 1 and 31 for this expression. Salsa208 only passes 7, 9, 13
            // and 18.
            return unchecked((value << count) | (value >> (32 - count)));
        }

        static uint ReadUInt32LittleEndian(byte[] buffer, int offset)
        {
            // Assembles the word with the least significant byte first.
            return unchecked((uint)buffer[offset] |
                             ((uint)buffer[offset + 1] << 8) |
                             ((uint)buffer[offset + 2] << 16) |
                             ((uint)buffer[offset + 3] << 24));
        }

        static void WriteUInt32LittleEndian(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = unchecked((byte)value);
            buffer[offset + 1] = unchecked((byte)(value >> 8));
            buffer[offset + 2] = unchecked((byte)(value >> 16));
            buffer[offset + 3] = unchecked((byte)(value >> 24));
        }
    }
}
