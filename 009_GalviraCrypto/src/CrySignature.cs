/*
 * Forms the base for RSA signature schemes. Each subclass supplies EncodeHash, which turns a
 * digest into that scheme's encoded message. SignHash encodes the hash and then Sign converts it
 * to an integer, runs it through the CryRSA's Sign and writes the result at modulus length.
 * VerifyHash re-encodes the expected hash, and Verify recovers an encoded value from the signature
 * with the CryRSA's Verify and compares the bytes. The one CryRSA given at construction serves
 * every operation.
 */
namespace Galvira.Crypto
{
    public abstract class CrySignature : ICrySignature
    {
        #region Var

        private CryRSA m_aRSA;

        #endregion

        #region Init

        protected CrySignature(CryRSA aRSA)
        {
            m_aRSA = aRSA;
        }

        #endregion

        #region Properties

        protected CryRSA RSA
        {
            get { return m_aRSA; }
        }

        #endregion

        #region Signing

        public virtual byte[] SignHash(byte[] vbHash, CryDigestAlgorithm nDigestAlgorithm)
        {
            byte[] vbEncodedHash = EncodeHash(vbHash, nDigestAlgorithm);
            byte[] vbSignature = Sign(vbEncodedHash);

            return vbSignature;
        }

        public virtual bool VerifyHash(byte[] vbHash, CryDigestAlgorithm nDigestAlgorithm, byte[] vbSignature)
        {
            byte[] vbEncodedHash = EncodeHash(vbHash, nDigestAlgorithm);

            bool fOK = Verify(vbEncodedHash, vbSignature);

            return fOK;
        }

        public virtual byte[] EncodeSignature(CryNN nnSignature)
        {
            // The output length is set to the modulus byte length, so signatures have a fixed size
            // however small the integer is.
            int nModulusBytes = m_aRSA.ModulusBytes;

            return nnSignature.ToBytes(nModulusBytes);
        }

        #endregion

        #region Encode / Sign / Verify

        public abstract byte[] EncodeHash(byte[] vbHash, CryDigestAlgorithm nDigestAlgorithm);

        public virtual byte[] Sign(byte[] vbEncodedHash)
        {
            CryNN nnEncodedHash = CryNN.Decode(vbEncodedHash);

            CryNN nnSignature = m_aRSA.Sign(nnEncodedHash);
            byte[] vbSignature = EncodeSignature(nnSignature);

            return vbSignature;
        }

        public virtual bool Verify(byte[] vbEncodedHash, byte[] vbSignature)
        {
            CryNN nnSignature = CryNN.Decode(vbSignature);

            // A signature integer longer than the modulus is rejected before the RSA operation is
            // ever applied.
            if (nnSignature.Bytes > m_aRSA.ModulusBytes)
                return false;

            CryNN nnEncodedHash = m_aRSA.Verify(nnSignature);

            // A recovered value longer than the expected encoding cannot match, so it fails at
            // once.
            if (nnEncodedHash.Bytes > vbEncodedHash.Length)
                return false;

            // Decrypted encoded hash is padded to length vbEncodedHash.Length
            byte[] vbDecryptedEncodedHash = new byte[vbEncodedHash.Length];

            // The integer form loses leading zero bytes. For example, a 256-byte encoding that
            // starts with 0x00 comes back as a 255-byte integer, so writing it into a buffer of
            // the expected length restores the full byte layout before the comparison.
            nnEncodedHash.Encode(vbDecryptedEncodedHash, 0, vbEncodedHash.Length);

            // Compare with original encoded hash
            return CryUtil.CompareBytes(vbEncodedHash, vbDecryptedEncodedHash);
        }

        #endregion
    }
}
