using System;
using Galvira.Crypto;

namespace Galvira.FinTS
{
   /// <summary>
   /// A base class for bulk cipher objects.
   /// </summary>
   public abstract class FinCipherBase : IFinCipherAlgorithm
   {
      private CryBlockCipher        m_aBlockCipher;

      /// <summary>
      /// Initializes a new instance of FinCipherBase.
      /// </summary>
      /// <param name="aBlockCipher">CryAlgorithm object that represents the cipher to use.</param>
      internal FinCipherBase(CryBlockCipher aBlockCipher)
      {
         if (aBlockCipher == null)
            throw new ArgumentNullException();

         m_aBlockCipher = aBlockCipher;
      }

      /// <summary>Generates a random session key for this cipher.</summary>
      public byte[] GenerateSessionKey()
      {
         return m_aBlockCipher.GenerateKey();
      }

      /// <summary>Returns the length of data required to encrypt data of a given length.</summary>
      public int PaddedLength(int nLength)
      {
         if (nLength < 0)
            throw new ArgumentOutOfRangeException();

         // This rounding assumes the block size is a power of two. It always adds at least one
         // byte: with 16-byte blocks, 15 gives 16 and 16 gives 32.
         return (nLength + m_aBlockCipher.BlockSize) & ~(m_aBlockCipher.BlockSize - 1);
      }
      
      /// <summary>
      /// Decrypts the specified ciphertext and returns the length of the decrypted data.
      /// </summary>
      /// <param name="vbSessionKey">Session key byte array.</param>
      /// <param name="vbData">Byte array containg data to be decrypted.</param>
      /// <param name="nOffset">Byte offset into <paramref name="vbData"/>.</param>
      /// <param name="nLength">Number of bytes in <paramref name="vbData"/> to decrypt.</param>
      /// <returns>Number of decrypted bytes, excluding padding.</returns>
      /// <remarks>
      /// <para>A call to Decrypt modifies the supplied data in place.</para>
      /// </remarks>
      public int Decrypt(byte[] vbSessionKey, byte[] vbData, int nOffset, int nLength)
      {
         if (vbSessionKey == null || vbData == null)
            throw new ArgumentNullException();

         if (nOffset < 0 || nLength < 0 || nOffset + nLength > vbData.Length)
            throw new ArgumentOutOfRangeException();
         
         // Ciphertext must be a whole number of blocks; the mask test assumes a power-of-two block
         // size.
         if ((nLength & (m_aBlockCipher.BlockSize - 1)) != 0)
            throw new FinSecurityException(FinSecurityExceptionCode.DecryptFailure);      // ciphertext must be padded
         
         byte[] vbNativeKey = this.UnwrapSessionKey(vbSessionKey);

         // decrypt data in place
         m_aBlockCipher.Initialize(vbNativeKey, false);
            
         int i = 0;
         while (i < nLength)
         {
            // Blocks are processed in place and in order, so any chaining state in the block
            // cipher carries from one block to the next.
            m_aBlockCipher.CryptBlock(vbData, nOffset + i, vbData, nOffset + i);
            i += m_aBlockCipher.BlockSize;
         }

         // determine padding; if implausible, strip up to the last segment terminator
         int nPadAmount = this.GetPadAmount(vbData, nOffset, nLength);
         // If the padding is zero or longer than one block, it is treated as implausible. Up to
         // one block is then scanned back to the last 0x27 byte, and the bytes after it are
         // dropped. If no 0x27 is found, a full block is removed.
         if (nPadAmount == 0 || nPadAmount > m_aBlockCipher.BlockSize)
         {
            nPadAmount = 0;
            for (; nPadAmount < m_aBlockCipher.BlockSize; nPadAmount++)
            {
               if (vbData[nOffset + nLength - nPadAmount - 1] == 0x27)
                  break;
            }
         }
 
         // return byte count without padding
         return nLength - nPadAmount;
      }
      
      /// <summary>
      /// Encrypts the specified cleartext in place.
      /// </summary>
      /// <param name="vbSessionKey">Session key byte array.</param>
      /// <param name="vbData">Byte array containg data to be encrypted.</param>
      /// <param name="nOffset">Byte offset into <paramref name="vbData"/>.</param>
      /// <param name="nLength">Number of bytes in <paramref name="vbData"/> to encrypt.</param>
      /// <returns>Number of encrypted bytes including padding</returns>
      /// <remarks>
      /// <para>A call to Encrypt modifies the supplied data in place.</para>
      /// </remarks>
      public int Encrypt(byte[] vbSessionKey, byte[] vbData, int nOffset, int nLength)
      {
         if (vbSessionKey == null || vbData == null)
            throw new ArgumentNullException();

         if (nOffset < 0 || nLength < 0)
            throw new ArgumentOutOfRangeException();
         
         int nPaddedLength = this.PaddedLength(nLength); 

         // The buffer must already have room for the padding, because padding is written past
         // nLength before encryption.
         if (nOffset + nPaddedLength > vbData.Length)
            throw new ArgumentOutOfRangeException();     // input buffer not large enough to hold padding
            
         // Padding must be inserted before encrypting, since the padded bytes are encrypted along
         // with the data.
         this.InsertPadding(vbData, nOffset, nLength);
            
         byte[] vbNativeKey = this.UnwrapSessionKey(vbSessionKey);

         // encrypt data
         m_aBlockCipher.Initialize(vbNativeKey, true);
         
         int i = 0;
         while (i < nPaddedLength)
         {
            m_aBlockCipher.CryptBlock(vbData, nOffset + i, vbData, nOffset + i);
            i += m_aBlockCipher.BlockSize;
         }

         // The return value includes padding and is always greater than nLength.
         return nPaddedLength;
      }

      /// <summary>Returns number of padding bytes decrypted data.</summary>
      protected abstract int GetPadAmount(byte[] vbData, int nOffset, int nLength);

      /// <summary>Inserts the required padding after the specified length.</summary>
      protected abstract void InsertPadding(byte[] vbData, int nOffset, int nLength);

      /// <summary>Extracts the actual native session key from the supplied key.</summary>
      protected virtual byte[] UnwrapSessionKey(byte[] vbSessionKey)
      {
         // calculate length of native session key required
         int nNativeKeyLength = m_aBlockCipher.KeySize;

         // check that session key uses 100% trailing byte alignment
         for (int x = 0; x < vbSessionKey.Length - m_aBlockCipher.KeySize; x++)
         {
            // Any bytes before the last KeySize bytes must be zero; otherwise the key is rejected.
            if (vbSessionKey[x] != 0x00)
               throw new FinSecurityException(FinSecurityExceptionCode.BadSessionKey);
         }
         
         // copy required number of bytes to new array
         byte[] vbNativeKey = new byte[nNativeKeyLength];
         // A key shorter than KeySize is right-aligned in a zero-filled array; a longer key keeps
         // only its trailing KeySize bytes.
         int m = Math.Min(vbSessionKey.Length, nNativeKeyLength);
         Buffer.BlockCopy(vbSessionKey, vbSessionKey.Length - m, vbNativeKey, nNativeKeyLength - m, m);
     
         return vbNativeKey;
      }
   };
}
