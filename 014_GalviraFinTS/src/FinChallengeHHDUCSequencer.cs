using System;
using System.Collections;

namespace Galvira.FinTS
{
   /// <summary>
   /// A FinChallengeHHDUCSequencer provides a sequence of bit patterns that represent the optical barcode to display to the user.
   /// Each successive pattern represents one increment of the barcode animation. Call NextPattern to switch to the next animation step
   /// and call GetCurrentPattern to fetch the pattern to display.
   /// </summary>
   public class FinChallengeHHDUCSequencer
   {
      /// <summary>
      /// The challenge whose transmission block is animated; may be null, in which case no pattern
      /// bits are ever set.
      /// </summary>
      private FinChallengeHHDUC                    m_aChallengeHHDUC;         // underlying challenge
      private byte[]                               m_vbTransmissionBlock;     // transmission block
      /// <summary>
      /// Each block byte spans four steps: two nibbles, each shown for two steps (clock low, then
      /// clock high).
      /// </summary>
      private int                                  m_nTransmissionStep;       // increments between 0 and (4*cbTransmissionBlock)


      /// <summary>
      /// Initializes a new instance of FinChallengeHHDUCSequencer for the specified challenge object.
      /// </summary>
      /// <param name="aChallengeHHDUC">Challenge object that contains the underlying data to be displayed.</param>
      public FinChallengeHHDUCSequencer(FinChallengeHHDUC aChallengeHHDUC)
      {
         m_aChallengeHHDUC    = aChallengeHHDUC;
         m_vbTransmissionBlock = null;
         m_nTransmissionStep  = 0;

         if (m_aChallengeHHDUC != null)
         {
            // allocate and fill the transmission increment table
            byte[] vbData = m_aChallengeHHDUC.CreateTransmissionBlock();
            if (vbData != null)
            {
               // The block is the data prefixed with 0x00 and 0xFF, so its length is always two
               // more than the data.
               m_vbTransmissionBlock = new byte[2 + vbData.Length];
               m_vbTransmissionBlock[0] = 0x00;                              // byte 1
               m_vbTransmissionBlock[1] = 0xFF;                              // byte 2
               System.Buffer.BlockCopy(vbData, 0, m_vbTransmissionBlock, 2, vbData.Length);

               // initial animation step begins with data
               m_nTransmissionStep = 2;
            }
         }
      }

      /// <summary>The underlying challenge instance.</summary>
      public FinChallengeHHDUC ChallengeHHDUC
      {
         get { return m_aChallengeHHDUC; }
      }

      /// <summary>
      /// Advances to the next animation step and generates the next bit patttern.
      /// </summary>
      public void NextPattern()
      {
         if (m_vbTransmissionBlock != null)
         {
            // The valid steps are 2 to 4*length-1. Example: 3 data bytes give a 5-byte block, so
            // steps run 2..19 and then wrap back to 2.
            m_nTransmissionStep++;

            // overflow?
            if (m_nTransmissionStep / 4 >= m_vbTransmissionBlock.Length)
               m_nTransmissionStep = 2;
         }
      }

      /// <summary>Returns array of bits that make up the pattern of the current animation step.</summary>
      public BitArray GetCurrentPattern()
      {
         BitArray aBitArray = new BitArray(5);

         if (m_vbTransmissionBlock != null)
         {
            // initial state is 0/0/0/1/0
            int x = m_nTransmissionStep;
            // Bit 0 is the clock: set on even steps, clear on odd ones. Removing it leaves x as
            // the nibble index.
            aBitArray.Set(0, (x & 1) == 0); x >>= 1;

            // lower or upper nibble contains next bits to transmit
            byte b = m_vbTransmissionBlock[x / 2];
            // Even nibble indexes take the low nibble and odd ones the high nibble. Step 2 gives
            // index 1, the high nibble of byte 0; step 4 gives index 2, the low nibble of the 0xFF
            // byte.
            if ((x & 1) != 0)
               b >>= 4;

            // Bits 1 to 4 carry the nibble, least significant bit first.
            aBitArray.Set(1, (b & 1) != 0);
            aBitArray.Set(2, (b & 2) != 0);
            aBitArray.Set(3, (b & 4) != 0);
            aBitArray.Set(4, (b & 8) != 0);
         }
         return aBitArray;
      }
   };
}
