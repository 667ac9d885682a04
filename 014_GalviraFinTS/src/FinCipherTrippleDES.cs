using Galvira.Crypto;

namespace Galvira.FinTS
{
   /// <summary>
   /// A cipher object that uses 16-byte 3DES-EDE2.
   /// </summary>
   public class FinCipherTrippleDES : FinCipherBase
   {
      /// <summary>Initializes a new instance of FinCipherTrippleDES.</summary>
      public FinCipherTrippleDES()
         : base(new CryTrippleDES(16))
      {
      }

      /// <summary>Returns number of padding bytes decrypted data.</summary>
      protected override int GetPadAmount(byte[] vbData, int nOffset, int nLength)
      {
         // The last plaintext byte holds the pad count. The base class rejects a count of 0 or one
         // larger than the block size.
         return vbData[nOffset + nLength - 1];
      }

      /// <summary>Inserts the required padding after the specified length.</summary>
      protected override void InsertPadding(byte[] vbData, int nOffset, int nLength)
      {
         // compute padded length
         int nPaddedLength = PaddedLength(nLength);

         // zero-fill padding area
         for (int i = nLength; i < nPaddedLength; i++)
            vbData[nOffset + i] = 0x00;

         // set number of pad bytes in last byte
         vbData[nOffset + nPaddedLength - 1] = (byte)(nPaddedLength - nLength);
      }

      /// <summary>Extracts the actual native session key from the supplied key.</summary>
      protected override byte[] UnwrapSessionKey(byte[] vbSessionKey)
      {
         byte[] vbNativeKey = base.UnwrapSessionKey(vbSessionKey);

         // ensure that native keys have odd parity
         if (!CryTrippleDES.IsOddParity(vbNativeKey))
            CryTrippleDES.MakeOddParity(vbNativeKey);

         return vbNativeKey;
      }
   };   
}
