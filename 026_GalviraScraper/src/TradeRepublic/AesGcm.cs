/*
 * Encrypts a buffer with AES in Galois/Counter Mode and produces a 16-byte authentication tag,
 * using only a one-block-at-a-time AES ECB encryptor. Encrypt first derives the hash subkey H by
 * encrypting a zero block, then forms the pre-counter block J0 from the nonce. It XORs the
 * plaintext with encrypted counter blocks that start at J0 + 1. Finally it runs GHASH over the
 * additional data and the ciphertext, and masks the result with the encrypted J0 to give the tag.
 * The helpers work on 16-byte blocks in place and keep no state between calls.
 */
using System;
using System.Security.Cryptography;

namespace Galvira.Scraper.TradeRepublic
{
    /// <summary>
    /// Implements AES-GCM manually because .NET Standard 2.0 does not
    /// provide an AES-GCM implementation.
    /// </summary>
    public class AesGcm
    {
        private const int BlockSize = 16;
        /// <summary>
        /// This is the reduction constant of the GCM field. When a right shift of V drops a set
        /// bit, XORing this value into the first byte reduces the result modulo the field
        /// polynomial, in GCM's reflected bit order.
        /// </summary>
        private const byte R = 0xe1;

        /// <summary>
        /// Encrypts the plaintext using AES-GCM.
        /// </summary>
        /// <param name="key">16, 24, or 32 byte AES key.</param>
        /// <param name="nonce">Normally a 12 byte initialization vector.</param>
        /// <param name="plaintext">Bytes to encrypt.</param>
        /// <param name="additionalAuthenticatedData">Optional bytes authenticated but not encrypted.</param>
        /// <param name="ciphertext">Destination buffer, same length as plaintext.</param>
        /// <param name="tag">Destination 16 byte authentication tag.</param>
        public static void Encrypt(byte[] key,
                                   byte[] nonce,
                                   byte[] plaintext,
                                   byte[] additionalAuthenticatedData,
                                   byte[] ciphertext,
                                   byte[] tag)
        {
            if (key == null)
                throw new ArgumentNullException(nameof(key));
            if (nonce == null)
                throw new ArgumentNullException(nameof(nonce));
            if (plaintext == null)
                throw new ArgumentNullException(nameof(plaintext));
            if (ciphertext == null)
                throw new ArgumentNullException(nameof(ciphertext));
            if (tag == null)
                throw new ArgumentNullException(nameof(tag));
            // Ciphertext and tag are buffers owned by the caller. All checks run before any work
            // starts, so a bad argument never leaves them half-written.
            if (ciphertext.Length != plaintext.Length)
                throw new ArgumentException("Ciphertext length must match plaintext length.", nameof(ciphertext));
            if (tag.Length != BlockSize)
                throw new ArgumentException("Tag length must be 16 bytes.", nameof(tag));
            // The nonce length is not checked here. Any length is accepted, and ComputeJ0 decides
            // how the nonce becomes J0.
            if (key.Length != 16 && key.Length != 24 && key.Length != 32)
                throw new ArgumentException("AES key must be 16, 24, or 32 bytes.", nameof(key));

            byte[] h = new byte[BlockSize];
            byte[] zeroBlock = new byte[BlockSize];
            byte[] j0 = new byte[BlockSize];

            using (ICryptoTransform aes = CreateAesEcbEncryptor(key))
            {
                // H must exist before ComputeJ0 runs, because a nonce that is not 12 bytes long is
                // hashed with H.
                AesBlockEncrypt(aes, zeroBlock, h);
                ComputeJ0(h, nonce, j0);

                byte[] counterBlock = new byte[BlockSize];
                Buffer.BlockCopy(j0, 0, counterBlock, 0, BlockSize);
                // The first keystream block uses J0 incremented once. J0 itself stays unchanged so
                // it can mask the tag at the end.
                Increment32(counterBlock);

                byte[] keystream = new byte[BlockSize];
                int offset = 0;

                // An empty plaintext skips this loop, so the tag then covers only the additional
                // data and the length block.
                while (offset < plaintext.Length)
                {
                    AesBlockEncrypt(aes, counterBlock, keystream);

                    // The last chunk may be short. For a 20-byte plaintext the loop handles 16
                    // bytes and then 4, and uses only the first 4 keystream bytes of the second
                    // block.
                    int chunkLength = Math.Min(BlockSize, plaintext.Length - offset);
                    for (int i = 0; i < chunkLength; i++)
                        ciphertext[offset + i] = (byte)(plaintext[offset + i] ^ keystream[i]);

                    offset += chunkLength;
                    // The counter advances only when more data follows, so no keystream block is
                    // computed past the end.
                    if (offset < plaintext.Length)
                        Increment32(counterBlock);
                }

                // GHASH runs over the ciphertext, not the plaintext, so this step must follow the
                // encryption loop.
                byte[] s = ComputeGHash(h, additionalAuthenticatedData, ciphertext);
                byte[] encryptedJ0 = new byte[BlockSize];
                AesBlockEncrypt(aes, j0, encryptedJ0);

                // The tag is the GHASH result XOR AES(J0), byte by byte.
                for (int i = 0; i < BlockSize; i++)
                    tag[i] = (byte)(s[i] ^ encryptedJ0[i]);
            }
        }

        /// <summary>
        /// ECB mode with no padding turns the transform into a raw 16-byte block cipher. Counter
        /// mode and GHASH are built on top of it.
        /// </summary>
        private static ICryptoTransform CreateAesEcbEncryptor(byte[] key)
        {
            Aes aes = Aes.Create();
            aes.Mode = CipherMode.ECB;
            aes.Padding = PaddingMode.None;
            aes.Key = key;
            return aes.CreateEncryptor();
        }

        private static void AesBlockEncrypt(ICryptoTransform aes, byte[] input, byte[] output)
        {
            if (input.Length != BlockSize)
                throw new ArgumentException("AES block input must be 16 bytes.", nameof(input));
            if (output.Length != BlockSize)
                throw new ArgumentException("AES block output must be 16 bytes.", nameof(output));

            // The written count is checked, so a short result raises a CryptographicException
            // instead of leaving part of the output block stale.
            int written = aes.TransformBlock(input, 0, BlockSize, output, 0);
            if (written != BlockSize)
                throw new CryptographicException("Unexpected AES block output size.");
        }

        private static void ComputeJ0(byte[] h, byte[] nonce, byte[] j0)
        {
            // Standard GCM fast path: direct IV || 0x0000_0001.
            if (nonce.Length == 12)
            {
                Buffer.BlockCopy(nonce, 0, j0, 0, nonce.Length);
                j0[12] = 0x00;
                j0[13] = 0x00;
                j0[14] = 0x00;
                j0[15] = 0x01;
                return;
            }

            // Other lengths require GHASH over the IV with AAD omitted.
            byte[] derived = ComputeGHash(h, null, nonce);
            // For a nonce that is not 12 bytes, J0 is the GHASH of the nonce. For example, a
            // 16-byte nonce is hashed as one data block followed by a length block holding 0 and
            // 128 bits.
            Buffer.BlockCopy(derived, 0, j0, 0, BlockSize);
        }

        /// <summary>
        /// Computes GHASH. Each 16-byte block of additional data, and then of ciphertext, is XORed
        /// into the accumulator x and multiplied by H. A short final block is zero-padded. A last
        /// block carrying both bit lengths closes the hash. A null input and an empty input both
        /// contribute nothing but a zero length.
        /// </summary>
        private static byte[] ComputeGHash(byte[] h, byte[] additionalAuthenticatedData, byte[] ciphertext)
        {
            byte[] x = new byte[BlockSize];
            byte[] block = new byte[BlockSize];

            if (additionalAuthenticatedData != null && additionalAuthenticatedData.Length > 0)
            {
                for (int offset = 0; offset < additionalAuthenticatedData.Length; offset += BlockSize)
                {
                    // Clearing the block first zero-pads a short last chunk. Without it, bytes
                    // from the previous block would leak into the hash.
                    Array.Clear(block, 0, block.Length);
                    int chunkLength = Math.Min(BlockSize, additionalAuthenticatedData.Length - offset);
                    Buffer.BlockCopy(additionalAuthenticatedData, offset, block, 0, chunkLength);
                    XorBlock(x, block);
                    Multiply(x, h);
                }
            }

            if (ciphertext != null && ciphertext.Length > 0)
            {
                for (int offset = 0; offset < ciphertext.Length; offset += BlockSize)
                {
                    Array.Clear(block, 0, block.Length);
                    int chunkLength = Math.Min(BlockSize, ciphertext.Length - offset);
                    Buffer.BlockCopy(ciphertext, offset, block, 0, chunkLength);
                    XorBlock(x, block);
                    Multiply(x, h);
                }
            }

            Array.Clear(block, 0, block.Length);
            // Both lengths are in bits and written big-endian. For example, 5 bytes of additional
            // data and 20 bytes of ciphertext give 40 and 160.
            WriteUInt64BigEndian(block, 0, GetBitLength(additionalAuthenticatedData));
            WriteUInt64BigEndian(block, 8, GetBitLength(ciphertext));
            XorBlock(x, block);
            Multiply(x, h);

            return x;
        }

        private static ulong GetBitLength(byte[] value)
        {
            if (value == null)
                return 0;
            return checked((ulong)value.Length * 8UL);
        }

        private static void XorBlock(byte[] target, byte[] other)
        {
            for (int i = 0; i < BlockSize; i++)
                target[i] ^= other[i];
        }

        /// <summary>
        /// Multiplies x by y in GF(2^128) and stores the product back in x. y is copied into v, so
        /// y itself is left untouched. For each set bit of x, most significant first, the current v
        /// is added into z, and v is multiplied by alpha between steps.
        /// </summary>
        private static void Multiply(byte[] x, byte[] y)
        {
            byte[] z = new byte[BlockSize];
            byte[] v = new byte[BlockSize];
            Buffer.BlockCopy(y, 0, v, 0, BlockSize);

            for (int bitIndex = 0; bitIndex < 128; bitIndex++)
            {
                if (GetBit(x, bitIndex) != 0)
                    XorBlock(z, v);

                // The bit about to be shifted out of v[15] decides whether the reduction constant
                // is folded back into the top byte.
                bool multiplyByAlpha = ((v[15] & 0x01) != 0);
                ShiftRightOneBit(v);
                if (multiplyByAlpha)
                    v[0] ^= R;
            }

            Buffer.BlockCopy(z, 0, x, 0, BlockSize);
        }

        private static int GetBit(byte[] block, int bitIndex)
        {
            // GCM uses the most-significant bit first.
            int byteIndex = bitIndex / 8;
            // Bit 0 is the top bit of byte 0. For example, bitIndex 9 reads byte 1 with a shift of
            // 6.
            int shift = 7 - (bitIndex % 8);
            return (block[byteIndex] >> shift) & 0x01;
        }

        /// <summary>
        /// Shifts the whole block right by one bit, carrying each byte's low bit into the next
        /// byte's top bit. The bit that leaves the last byte is dropped; Multiply reads it
        /// beforehand.
        /// </summary>
        private static void ShiftRightOneBit(byte[] value)
        {
            int carry = 0;
            for (int i = 0; i < value.Length; i++)
            {
                int oldValue = value[i];
                int nextCarry = oldValue & 0x01;
                value[i] = (byte)((oldValue >> 1) | (carry << 7));
                carry = nextCarry;
            }
        }

        /// <summary>
        /// Only bytes 12 to 15 change. For example, 0x000000FF becomes 0x00000100, and 0xFFFFFFFF
        /// wraps to zero without touching byte 11.
        /// </summary>
        private static void Increment32(byte[] counterBlock)
        {
            // The low 32 bits form the counter in GCM.
            for (int i = 15; i >= 12; i--)
            {
                counterBlock[i]++;
                if (counterBlock[i] != 0)
                    break;
            }
        }

        /// <summary>
        /// Writes the most significant byte first, as the GHASH length block requires.
        /// </summary>
        private static void WriteUInt64BigEndian(byte[] buffer, int offset, ulong value)
        {
            buffer[offset] = (byte)(value >> 56);
            buffer[offset + 1] = (byte)(value >> 48);
            buffer[offset + 2] = (byte)(value >> 40);
            buffer[offset + 3] = (byte)(value >> 32);
            buffer[offset + 4] = (byte)(value >> 24);
            buffer[offset + 5] = (byte)(value >> 16);
            buffer[offset + 6] = (byte)(value >> 8);
            buffer[offset + 7] = (byte)value;
        }
    }
}
