using Galvira.Crypto;

namespace Galvira.EBICS
{
   /// <summary>
   /// Symmetric cipher for order data under a per-transaction key. Encrypt and Decrypt change the
   /// given buffer in place. PaddedLength tells callers how large the ciphertext will be before
   /// encryption.
   /// </summary>
   public interface IEbicsCipher
   {
    /// <summary>
      /// Generates the transaction key.
      /// </summary>
      byte[] GenerateTransactionKey();

      /// <summary>
      /// Returns the padded byte length for given length.
      /// </summary>
      /// <param name="nLength">Length.</param>
      int PaddedLength(int nLength);

      /// <summary>
      /// Decrypts the specified buffer.
      /// </summary>
      /// <param name="vbTransactionKey">The transaction key.</param>
      /// <param name="dBuffer">The crypto data buffer.</param>
      void Decrypt(byte[] vbTransactionKey, EbicsDataBuffer dBuffer);

      /// <summary>
      /// Encrypts the specified buffer.
      /// </summary>
      /// <param name="vbTransactionKey">The transaction key.</param>
      /// <param name="dBuffer">The crypto data buffer.</param>
      void Encrypt(byte[] vbTransactionKey, EbicsDataBuffer dBuffer);
   }
}
