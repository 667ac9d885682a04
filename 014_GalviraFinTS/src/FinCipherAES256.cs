using Galvira.Crypto;

namespace Galvira.FinTS
{
   /// <summary>
   /// A cipher object that uses AES256/CBC.
   /// </summary>
   public class FinCipherAES256 : FinCipherBase
   {
      /// <summary>Initializes a new instance of FinCipherAES256.</summary>
      public FinCipherAES256()
         : base(new CryCBC(new CryAES(32)))
      {
      }

      /// <summary>Returns number of padding bytes decrypted data.</summary>
      protected override int GetPadAmount(byte[] vbData, int nOffset, int nLength)
      {
         // look for end-of-padding 80 byte
         for (int x = 1; x < nLength; x++)
         {
            // Walks backwards from the last byte, skipping zeros. The first nonzero byte ends the
            // scan; its distance from the end is returned if it is 0x80, otherwise 0.
            byte b = vbData[nOffset + nLength - x];
            if (b == 0x80)
            {
               return x;
            }
            else if (b != 0)
            {
               // wrong padding
               return 0;
            }
         }

         // Reached when every inspected byte is zero; the base class then falls back to its
         // segment-terminator search.
         return 0;
      }

      /// <summary>Inserts the required padding after the specified length.</summary>
      protected override void InsertPadding(byte[] vbData, int nOffset, int nLength)
      {
         // Writes 0x80 right after the data, then zeros up to the next 16-byte boundary. Example:
         // 20 bytes get 0x80 at index 20 and zeros at 21..31, 32 bytes in all.
         vbData[nOffset + nLength++] = 0x80;
         while ((nLength & 0x0F) != 0)
            vbData[nOffset + nLength++] = 0x00;
      }
   };
}
