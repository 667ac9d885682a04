namespace Galvira.Crypto
{
    /// <summary>
    /// CrySignatureDINSIG implements signatures with appendix according to DIN V 66291 SigG.
    /// </summary>
    public class CrySignatureDINSIG : CrySignature
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="aRSA">RSA parameters used when signing or verifying signatures.</param>
        public CrySignatureDINSIG(CryRSA aRSA)
                                : base(aRSA)
        {
        }

        /// <summary>
        /// Implementation of the hash encoding function according to DIN 66291 SigG.
        /// </summary>
        /// <param name="vbHash">Input hash.</param>
        /// <param name="nDigestAlgorithm">Digest algorithm that was used to create the hash.</param>
        /// <returns>The encoded hash.</returns>
        public override byte[] EncodeHash(byte[] vbHash, CryDigestAlgorithm nDigestAlgorithm)
        {
            // Layout is 2 header bytes, zeros, 0x01, 8 random bytes, the hash, then 0xBC. For a
            // 128-byte modulus and a 20-byte hash: 0x01 at 98, random bytes at 99-106, hash at
            // 107-126, 0xBC at 127. The modulus needs at least nHashBytes + 12 bytes.
            int nHashBytes = vbHash.Length;
            int nModBytes = RSA.ModulusBytes;
            byte[] vbEncodedHash = new byte[nModBytes];

            ushort nEncodeHeader = 0x6000;

            // Contribute to security by using the full length of the modulus.

            int nOver8 = (8 - (RSA.Modulus.Bits % 8));
            // Shifts the header down by the unused top bits of the first byte. A 1023-bit modulus
            // gives 0x3000; a 1024-bit one keeps 0x6000.
            if (nOver8 < 8)
            {
                nEncodeHeader = (ushort)(nEncodeHeader >> nOver8);
            }

            vbEncodedHash[0] = (byte)(nEncodeHeader >> 8);
            vbEncodedHash[1] = (byte)(nEncodeHeader & 0xFF);

            // Insert the fixed delimiter.

            vbEncodedHash[nModBytes - nHashBytes - 10] = 0x01;

            // Produce a few random bytes.

            const int RANDOM_BYTES = 8;
            CryRandom.FillRandomBytes(vbEncodedHash, nModBytes - nHashBytes - 1 - RANDOM_BYTES, RANDOM_BYTES);

            // Insert the specified Hash value.

            System.Buffer.BlockCopy(vbHash, 0, vbEncodedHash, nModBytes - nHashBytes - 1, nHashBytes);

            // Insert the fixed field.

            vbEncodedHash[nModBytes - 1] = 0xBC;

            return vbEncodedHash;
        }

        /// <summary>
        /// Generate the signature representation from the signature number.
        /// </summary>
        /// <param name="nnSignature">Signature number.</param>
        /// <returns>Signature representation.</returns>
        /// <remarks>
        /// The smaller of the signature number and its complement to the modulus is used.
        /// </remarks>
        public override byte[] EncodeSignature(CryNN nnSignature)
        {
            // Verify undoes this choice: since e is odd, (n - s)^e mod n equals n - (s^e mod n).
            CryNN nnSigCompl = CryNN.Sub(this.RSA.Modulus, nnSignature);

            if (nnSignature.CompareTo(nnSigCompl) > 0)
            {
                nnSignature = nnSigCompl;
            }

            return nnSignature.ToBytes(RSA.ModulusBytes);
        }

        /// <summary>
        /// Verify that a signature is correct for a given hash.
        /// </summary>
        /// <param name="vbEncodedHash">Hash.</param>
        /// <param name="vbSignature">Signature.</param>
        /// <returns>True if the signature matches the hash, false otherwise.</returns>
        public override bool Verify(byte[] vbEncodedHash, byte[] vbSignature)
        {
            CryNN nnSignature = CryNN.Decode(vbSignature);
            CryNN nnVerify = this.RSA.Verify(nnSignature);

            // Two's complement may occur.

            if ((nnVerify[0] & 0x0F) != 0x0C)
            {
                // The encoding ends in 0xBC. If its low nibble 0xC is absent, the complement n
                // minus the value is tried.
                nnVerify = CryNN.Sub(this.RSA.Modulus, nnVerify);
            }

            if ((nnVerify[0] & 0x0F) != 0x0C)
            {
                return false;
            }

            byte[] vbVerify = nnVerify.ToBytes();

            if (vbEncodedHash.Length != vbVerify.Length)
            {
                return false;
            }

            // The 8 bytes after the 0x01 delimiter are skipped, as they hold the random bytes.
            // The bytes after them are the hash and 0xBC.
            int nDelim = 2;
            while (nDelim < vbEncodedHash.Length && vbEncodedHash[nDelim] == 0)
            {
                nDelim++;
            }
            return CryUtil.CompareBytes(vbEncodedHash,
                                        0,
                                        vbVerify,
                                        0,
                                        nDelim + 1)
                   && CryUtil.CompareBytes(vbEncodedHash,
                                           nDelim + 9,
                                           vbVerify,
                                           nDelim + 9,
                                           vbEncodedHash.Length - nDelim - 9);
        }
    }
}
