/*
 * Turns a password or a raw key into a cipher key and uses it to encrypt and decrypt byte arrays
 * or strings through one block cipher instance. SetPassword, GenerateKey or SetKey must run first,
 * because Encrypt and Decrypt throw InvalidOperationException while no key is stored. Encrypt pads
 * the data to whole blocks, records the pad length in the last byte, and transforms each block
 * separately in place. Decrypt transforms the blocks back and strips the pad using that byte. The
 * string overloads wrap this with UTF-16 text and Base64.
 */
#region USING DIRECTIVES

using System;
using System.Text;

#endregion

namespace Galvira.Crypto
{
    /// <summary>
    /// Class that encapsulates a very simple password-based encryption system.
    /// </summary>
    public class CrySimpleCrypt
    {
        #region VARIABLES

        private readonly CryBlockCipher m_aCipher;
        private readonly int m_nBlockSize;
        private readonly byte[] m_vbSaltData;
        /// <summary>
        /// Key handed to the cipher on every Encrypt and Decrypt call; it stays null until one of
        /// the key-setting methods runs.
        /// </summary>
        private byte[] m_vbPassKey;

        #endregion

        #region CREATION

        public CrySimpleCrypt()
        {
            m_aCipher = new CryAES(32);
            m_nBlockSize = m_aCipher.BlockSize;

            // 64 byte salt, to be replaced with the application's own salt value
            m_vbSaltData = new byte[64];
        }

        #endregion

        #region Set Password

        public void SetPassword(string sPassword)
        {
            if (sPassword == null)
            {
                throw new ArgumentNullException();
            }

            CrySHA256 aSha = new CrySHA256();
            aSha.Initialize();

            // The salt is hashed before the UTF-16 password bytes, so the derived key depends on
            // both and on their order; the result replaces any earlier key.
            aSha.HashCore(m_vbSaltData);

            aSha.HashCore(Encoding.Unicode.GetBytes(sPassword));
            m_vbPassKey = aSha.HashFinal();
        }

        #endregion

        #region Key

        public byte[] GenerateKey()
        {
            // The same array is kept and returned, so a caller that changes it also changes the
            // stored key.
            m_vbPassKey = m_aCipher.GenerateKey();
            return m_vbPassKey;
        }

        public void SetKey(byte[] vbKey)
        {
            if (vbKey == null)
            {
                throw new ArgumentNullException();
            }
            if (vbKey.Length != m_aCipher.KeySize)
            {
                throw new ArgumentException();
            }
            // The caller's array is stored as it is, not copied.
            m_vbPassKey = vbKey;
        }

        #endregion

        #region Encrypt

        public byte[] Encrypt(byte[] vbData)
        {
            if (vbData == null)
            {
                throw new ArgumentNullException();
            }
            if (m_vbPassKey == null)
            {
                throw new InvalidOperationException();
            }

            int nLength = vbData.Length;
            // Masking with the negated block size rounds down to a multiple of the block size.
            // Adding a full block first means at least one pad byte is always left. For a block
            // size of 16, 20 bytes become 32 with 12 pad bytes, and 16 bytes become 32 with 16 pad
            // bytes.
            int nBlockMask = -m_nBlockSize;
            int nSize = (nLength + m_nBlockSize) & nBlockMask;

            byte[] vbDcrypted = new byte[nSize];


            // Copy the data
            Buffer.BlockCopy(vbData, 0, vbDcrypted, 0, nLength);

            // Fill the rest of the array with empty data
            for (int i = nLength; i < nSize; i++)
            {
                vbDcrypted[i] = 0;
            }

            // Remember the difference
            vbDcrypted[nSize - 1] = (byte)(nSize - nLength);

            // Prepare the crypting engine
            m_aCipher.Initialize(m_vbPassKey, true);

            // Each block is transformed on its own with the same key, overwriting the padded
            // buffer in place.
            for (int i = 0; i < nSize; i += m_nBlockSize)
            {
                // Encrypt a block after the other
                m_aCipher.CryptBlock(vbDcrypted, i, vbDcrypted, i);
            }

            return vbDcrypted;
        }

        public string Encrypt(string sData)
        {
            if (sData == null)
            {
                throw new ArgumentNullException();
            }

            byte[] vbData = Encoding.Unicode.GetBytes(sData);

            byte[] vbCrypted = Encrypt(vbData);
            return Convert.ToBase64String(vbCrypted, 0, vbCrypted.Length);
        }

        #endregion

        #region Decrypt

        public byte[] Decrypt(byte[] vbCryptogram)
        {
            if (vbCryptogram == null)
            {
                throw new ArgumentNullException();
            }
            if ((vbCryptogram.Length % m_nBlockSize) != 0)
            {
                throw new ArgumentException();
            }
            if (m_vbPassKey == null)
            {
                throw new InvalidOperationException();
            }

            int nSize = vbCryptogram.Length;
            byte[] vbRecipe = new byte[nSize];
            m_aCipher.Initialize(m_vbPassKey, false);

            for (int i = 0; i < nSize; i += m_aCipher.BlockSize)
            {
                m_aCipher.CryptBlock(vbCryptogram, i, vbRecipe, i);
            }
            // A pad count of zero or more than one block cannot come from Encrypt, so it signals a
            // wrong key or damaged data; the zero fill bytes before it are not checked.
            byte bEmpty = vbRecipe[nSize - 1];
            if (bEmpty == 0 || bEmpty > m_nBlockSize)
            {
                throw new FormatException();
            }

            // For example, 32 decrypted bytes ending in 12 give back the first 20 bytes.
            byte[] vbData = new byte[nSize - bEmpty];
            Buffer.BlockCopy(vbRecipe, 0, vbData, 0, vbData.Length);
            return vbData;
        }

        public string Decrypt(string sCryptogram)
        {
            if (sCryptogram == null)
            {
                throw new ArgumentNullException();
            }

            // Malformed Base64 throws FormatException here, before any decryption runs.
            byte[] vbCryptogram = Convert.FromBase64String(sCryptogram);
            byte[] vbRecipe = Decrypt(vbCryptogram);
            return Encoding.Unicode.GetString(vbRecipe, 0, vbRecipe.Length);
        }

        #endregion
    }
}
