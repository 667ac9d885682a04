/*
 * Provides the base for message digests that take input one byte at a time. Subclasses supply the
 * start, per-byte and finish steps, and the public methods route data through them. If no explicit
 * Initialize call is made, the first HashCore, HashByte or HashFinal starts the digest itself. The
 * flag that tracks this is only ever set, so later messages on the same object need Initialize or
 * Hash to restart.
 */
namespace Galvira.Crypto
{
    public abstract class CryDigest
    {
        protected abstract void OnInitialize();

        protected abstract void OnHashByte(byte b);

        protected abstract byte[] OnHashFinal();

        protected CryDigest(int nDigestSize, int nBlockSize)
        {
            m_nDigestSize = nDigestSize;
            m_nBlockSize = nBlockSize;
        }

        /// <summary>
        /// Leaves both sizes at 0 until the subclass calls SetSizes.
        /// </summary>
        protected CryDigest()
        {
        }

        protected void SetSizes(int nDigestSize, int nBlockSize)
        {
            m_nDigestSize = nDigestSize;
            m_nBlockSize = nBlockSize;
        }

        public int DigestSize
        {
            get { return m_nDigestSize; }
        }

        public int BlockSize
        {
            get { return m_nBlockSize; }
        }

        public void Initialize()
        {
            OnInitialize();
            m_fInitialized = true;
        }

        /// <summary>
        /// Feeds nLength bytes from nOffset one at a time. Zero or a negative length hashes
        /// nothing.
        /// </summary>
        public void HashCore(byte[] vbData, int nOffset, int nLength)
        {
            if (m_fInitialized == false)
            {
                OnInitialize();
                m_fInitialized = true;
            }

            while (nLength > 0)
            {
                OnHashByte(vbData[nOffset++]);
                nLength--;
            }
        }

        public void HashCore(byte[] vbData)
        {
            // A null array is treated as empty input and hashes nothing.
            if (vbData != null)
            {
                HashCore(vbData, 0, vbData.Length);
            }
        }

        public void HashByte(byte b)
        {
            if (m_fInitialized == false)
            {
                OnInitialize();
                m_fInitialized = true;
            }

            OnHashByte(b);
        }

        public byte[] HashFinal()
        {
            if (m_fInitialized == false)
            {
                OnInitialize();
                m_fInitialized = true;
            }

            return OnHashFinal();
        }

        /// <summary>
        /// Always restarts the digest, so earlier state on the object never mixes into this result.
        /// </summary>
        public byte[] Hash(byte[] vbData)
        {
            Initialize();

            HashCore(vbData);

            return HashFinal();
        }

        private int m_nDigestSize;
        private int m_nBlockSize;
        private bool m_fInitialized;
    }
}
