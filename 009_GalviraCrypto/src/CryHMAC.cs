/*
 * Computes HMAC as H((K0 ^ opad) || H((K0 ^ ipad) || data)) over a digest from CryDigestFactory.
 * Initialize builds the block-sized key K0 and starts the inner hash, HashCore and HashByte add
 * message data, and HashFinal completes the outer hash. HashFinal then clears K0, so each message
 * needs Initialize with the key again. An algorithm the factory does not build returns null, which
 * makes the constructor throw NullReferenceException.
 */
namespace Galvira.Crypto
{
    public sealed class CryHMAC
    {
        public CryHMAC(CryDigestAlgorithm nHashAlgo)
        {
            m_aHash = CryDigestFactory.Create(nHashAlgo);
            m_nBlockSize = m_aHash.BlockSize;
            m_nMacLength = m_aHash.DigestSize;
        }

        public int MacLength
        {
            set { m_nMacLength = value; }
            get { return m_nMacLength; }
        }

        public void Initialize(byte[] vbKey)
        {
            int nKeyLength = vbKey.Length;

            if (nKeyLength == m_nBlockSize)
            {
                // The caller's array is kept by reference, so changing it before HashFinal changes
                // the outer pad.
                m_vbKey0 = vbKey;
            }
            else
            if (nKeyLength > m_nBlockSize)
            {
                // A key longer than the block is replaced by its digest, copied to the front and
                // zero-filled after it. This relies on the digest being no longer than the block.
                m_vbKey0 = new byte[m_nBlockSize];

                m_aHash.Initialize();
                m_aHash.HashCore(vbKey);
                byte[] vbKeyTemp = m_aHash.HashFinal();

                System.Buffer.BlockCopy(vbKeyTemp, 0, m_vbKey0, 0, vbKeyTemp.Length);
            }
            else
            if (nKeyLength < m_nBlockSize)
            {
                m_vbKey0 = new byte[m_nBlockSize];

                System.Buffer.BlockCopy(vbKey, 0, m_vbKey0, 0, nKeyLength);

                for (int i = nKeyLength; i < m_nBlockSize; i++)
                {
                    m_vbKey0[i] = 0;
                }
            }

            // Restarts the digest and feeds the inner pad. After this, the message data from
            // HashCore and HashByte follows directly in the same hash.
            m_aHash.Initialize();

            for (int i = 0; i < m_nBlockSize; i++)
            {
                m_aHash.HashByte((byte)(m_vbKey0[i] ^ IPAD));
            }
        }

        public void HashCore(byte[] vbData, int nOffset, int nLength)
        {
            if (m_vbKey0 == null)
            {
                throw new System.InvalidOperationException("CryHMAC not initialized!");
            }

            m_aHash.HashCore(vbData, nOffset, nLength);
        }

        public void HashCore(byte[] vbData)
        {
            if (m_vbKey0 == null)
            {
                throw new System.InvalidOperationException("CryHMAC not initialized!");
            }

            m_aHash.HashCore(vbData);
        }

        public void HashByte(byte b)
        {
            if (m_vbKey0 == null)
            {
                throw new System.InvalidOperationException("CryHMAC not initialized!");
            }

            m_aHash.HashByte(b);
        }

        public byte[] HashFinal()
        {
            if (m_vbKey0 == null)
            {
                throw new System.InvalidOperationException("CryHMAC not initialized!");
            }

            // Finishes the inner hash. It must be read before Initialize restarts the same digest
            // object for the outer pass.
            byte[] vbHashData = m_aHash.HashFinal();

            m_aHash.Initialize();

            for (int i = 0; i < m_nBlockSize; i++)
            {
                m_aHash.HashByte((byte)(m_vbKey0[i] ^ OPAD));
            }

            m_aHash.HashCore(vbHashData);

            byte[] vbHash = m_aHash.HashFinal();
            // Clearing K0 makes any further HashCore, HashByte or HashFinal throw until Initialize
            // is called with a key.
            m_vbKey0 = null;

            byte[] vbMacValue;

            // A shorter MacLength keeps the leading bytes: a MacLength of 12 returns bytes 0..11
            // of the outer hash. A MacLength larger than the hash length makes BlockCopy throw.
            if (m_nMacLength == vbHash.Length)
            {
                vbMacValue = vbHash;
            }
            else
            {
                vbMacValue = new byte[m_nMacLength];
                System.Buffer.BlockCopy(vbHash, 0, vbMacValue, 0, m_nMacLength);
            }

            return vbMacValue;
        }

        private const byte IPAD = 0x36;
        private const byte OPAD = 0x5C;

        private CryDigest m_aHash;
        private int m_nBlockSize;
        private int m_nMacLength;

        byte[] m_vbKey0;
    }
}
