/*
 * Steps through the transmission block of an AuthChallengeHHDUC as 5-bit patterns, one sync bit
 * plus one 4-bit nibble. The constructor puts the bytes 0x00 and 0xFF before the block; callers
 * alternate GetCurrentPattern and NextPattern, and the step counter wraps to repeat the block.
 */
using System;
using System.Collections;

namespace Galvira.AuthUI
{
	public class AuthChallengeHHDUCSequencer
	{
		public AuthChallengeHHDUCSequencer(AuthChallengeHHDUC aChallengeHHDUC)
		{
			m_aChallengeHHDUC = aChallengeHHDUC;
			// If the challenge is null or yields no block, this stays null: NextPattern then does
			// nothing and GetCurrentPattern returns all-false bits.
			m_vbTransmissionBlock = null;
			m_nTransmissionStep = 0;

			if (m_aChallengeHHDUC != null)
			{
				byte[] vbBlock = m_aChallengeHHDUC.CreateTransmissionBlock();

				if (vbBlock != null)
				{
					m_vbTransmissionBlock = new byte[2 + vbBlock.Length];
					m_vbTransmissionBlock[0] = 0;
					m_vbTransmissionBlock[1] = 0xFF;
					Buffer.BlockCopy(vbBlock, 0, m_vbTransmissionBlock, 2, vbBlock.Length);
					// Starting at 2 skips the first nibble: step 2 gives sync on and the high
					// nibble of byte 0.
					m_nTransmissionStep = 2;
				}
			}
		}

		public AuthChallengeHHDUC ChallengeHHDUC
		{
			get { return m_aChallengeHHDUC; }
		}

		public void NextPattern()
		{
			if(m_vbTransmissionBlock != null)
			{
				m_nTransmissionStep++;

				// Four steps per byte, each nibble shown twice with the sync bit flipped; for a
				// 10-byte block steps run 2 to 39 and step 40 wraps back to 2.
				if (m_nTransmissionStep / 4 >= m_vbTransmissionBlock.Length)
				{
					m_nTransmissionStep = 2;
				}
			}
		}

		public System.Collections.BitArray GetCurrentPattern()
		{
			System.Collections.BitArray aPattern = new System.Collections.BitArray(5);

			if (m_vbTransmissionBlock != null)
			{
				int nStep = m_nTransmissionStep;

				//	Sync bit
				aPattern.Set(0, (nStep & 1) == 0);
				nStep >>= 1;

				//	Pattern index
				byte bPattern = m_vbTransmissionBlock[nStep / 2];

				// Even nibble index takes the low nibble, odd the high one.
				if((nStep & 1) != 0) bPattern >>= 4;

				aPattern.Set(1, (bPattern & 0x01) != 0);
				aPattern.Set(2, (bPattern & 0x02) != 0);
				aPattern.Set(3, (bPattern & 0x04) != 0);
				aPattern.Set(4, (bPattern & 0x08) != 0);
			}

			return aPattern;
		}


		private AuthChallengeHHDUC m_aChallengeHHDUC;
		private byte[] m_vbTransmissionBlock;
		private int m_nTransmissionStep;
	}
}
