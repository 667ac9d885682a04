using System;

using Galvira.Crypto;

namespace Galvira.FinTS
{
  /// <summary>
  /// Class which supports parsing and generating messages for cryptographic Chip card with display (HHD) or another TAN generator.
  /// The class can parse a given challenge HHD UC challenge string and can generate a transmission block or QR code for that challenge string.
  /// </summary>
  public class FinChallengeHHDUC
  {
    private string m_sChallengeHHDUC;
    private bool m_fHHD140;

    private int m_nControlByte;
    private string m_sStartCode;
    private string m_sDE1;
    private string m_sDE2;
    private string m_sDE3;

    private FinChallengeHHDUC(string sChallengeHHDUC, bool fHHD140)
    {
      m_sChallengeHHDUC = sChallengeHHDUC;
      m_fHHD140 = fHHD140;
      _Parse(sChallengeHHDUC);
    }

    /// <summary>
    /// Create a FinChallengeHHDUC object from the given challenge HHD UC string.
    /// </summary>
    /// <param name="sChallengeHHDUC">The challenge HHD UC string.</param>
    /// <param name="sVersionHHDUC">The version of the chip card reader. When the version starts with '1.4', the new Flickercode is supported</param>
    /// <returns>If the challenge string could be parsed, the FinChallengeHHDUC object is returned; in case of errors, null.</returns>
    public static FinChallengeHHDUC FromString(string sChallengeHHDUC, string sVersionHHDUC)
    {
      if (sChallengeHHDUC == null) throw new ArgumentNullException();
      // Shorter strings cannot hold the length prefix plus data, so null is returned instead of
      // throwing.
      if (sChallengeHHDUC.Length < 4) return null;
      try
      {
        // Any parse error inside the constructor is mapped to null by the catch below.
        return new FinChallengeHHDUC(sChallengeHHDUC, sVersionHHDUC != null && sVersionHHDUC.StartsWith("1.4"));
      }
      catch
      {
        return null;
      }
    }

    /// <summary>
    /// Retrieve the Challenge HHD UC string.
    /// </summary>
    public string ChallengeHHDUC {get {return m_sChallengeHHDUC;}}

    /// <summary>
    /// Create a FinChallengeHHDUCSequencer which provides a stateful mechanism
    /// to continue a running showing of frames.
    /// </summary>
    /// <returns>The new FinChallengeHHDUCSequencer instance.</returns>
    public FinChallengeHHDUCSequencer CreateSequencer()
    {
      return new FinChallengeHHDUCSequencer(this);
    }

    /// <summary>
    /// Generate the transmission block for the challenge string.
    /// </summary>
    /// <returns>The transmission block.</returns>
    public byte[] CreateTransmissionBlock()
    {
      // Without a parsed start code no block is built, and CreateBQR then fails on the null
      // result.
      if (m_sStartCode == null) return null;

      byte[] vbBlock = new byte[256];
      // Byte 0 is reserved for the block length, so content starts at index 1.
      int nLength = 1;

      byte[] vbStartCode = _EncodeZKA(m_sStartCode);
      byte[] vbDE1 = _EncodeZKA(m_sDE1);
      byte[] vbDE2 = _EncodeZKA(m_sDE2);
      byte[] vbDE3 = _EncodeZKA(m_sDE3);

      int nLuhn = 0;
      byte nValue = 0;
      //
      // Construct transmission block, the Luhn must be computed. The checksum
      // nibble is placed in the first block byte, but not included in Luhn.
      //
      nLuhn += _Append(vbStartCode, vbBlock, true, ref nLength);
      nLuhn += _Append(vbDE1, vbBlock, false, ref nLength);
      nLuhn += _Append(vbDE2, vbBlock, false, ref nLength);
      nLuhn += _Append(vbDE3, vbBlock, false, ref nLength);
      //
      // Compute Luhn checksum and complete transmission block.
      //

      byte nBlockSize = (byte)nLength;
      // The length byte excludes the trailing checksum byte appended below.
      vbBlock[0] = nBlockSize;
      // Luhn completes the sum to a multiple of ten, e.g. a sum of 37 gives 3 and a sum of 40
      // gives 0.
      nLuhn = 10 - nLuhn % 10;
      if (nLuhn == 10) nLuhn = 0;

      byte nChecksum = 0;
      for (int nPos = 0; nPos < nLength; ++nPos)
      {
        nValue = vbBlock[nPos];
        // The XOR checksum folds both nibbles of every byte including the length byte, e.g. 0x5A
        // contributes 5 ^ 10 = 15.
        nChecksum = (byte)(nChecksum ^ ((nValue & 15) ^ ((nValue >> 4) & 15)));
      }
      // The final byte holds the Luhn digit in the high nibble and the XOR nibble in the low one.
      vbBlock[nLength++] = (byte)((nLuhn << 4) + nChecksum);

      byte[] vbChallenge = new byte[nLength];
      System.Buffer.BlockCopy(vbBlock, 0, vbChallenge, 0, nLength);
      return vbChallenge;
    }

    /// <summary>
    /// Create a QR code string for the given Challenge HHD UC string.
    /// </summary>
    /// <returns>A new QR code string.</returns>
    public string CreateBQR()
    {
      byte[] vbTransmsisionBlock = this.CreateTransmissionBlock();

      // The QR payload is a three-byte prefix, the block and a two-byte CRC.
      int nBQRLength = 3 + vbTransmsisionBlock.Length + 2;
      byte[] vbBQR = new byte[nBQRLength];

      vbBQR[0] = (byte) 'D';
      vbBQR[1] = (byte) 'K';
      vbBQR[2] = (byte) 'N';

      System.Buffer.BlockCopy(vbTransmsisionBlock, 0, vbBQR, 3, vbTransmsisionBlock.Length);

      // The CRC covers the prefix and block, and goes high byte first into the last two bytes.
      int nCRC = CryCRC.ComputeChecksum(vbBQR, 0, 3 + vbTransmsisionBlock.Length);

      vbBQR[nBQRLength-2] = (byte)(nCRC >> 8);
      vbBQR[nBQRLength-1] = (byte)nCRC;
      //
      // Apply the XOR flickering which shall make the QR code printable and humen recognizable
      //
      for (int i=2; i<nBQRLength; ++i) // The magic number is not included
      {
        char cMagic = ((i & 1) == 0) ? 'D' : 'K';
        vbBQR[i] = (byte) (vbBQR[i] ^ ((byte)cMagic));
      }
      return _CastBytesToString(vbBQR, 0, nBQRLength);
    }

    /// <summary>
    /// Generate the transmission block for a given QR code string.
    /// </summary>
    /// <param name="sBQR">The QR code string.</param>
    /// <param name="fWithAMS">Set to true, if the QR code indicates AMS.</param>
    /// <returns>The transmission block if the given QR code string is valid, null in case of errors.</returns>
    public static byte[] CreateTransmissionBlockFromBQR(string sBQR, out bool fWithAMS)
    {
      if (sBQR == null) throw new ArgumentNullException();
      if (!sBQR.StartsWith("DK")) // Mo more check
      {
        fWithAMS = false;
        return null;
      }
      byte[] vbBQR = _CastStringToBytes(sBQR);

      //
      // The XOR flickering is reversed
      //
      int nBQRLength = vbBQR.Length;
      for (int i=2; i<nBQRLength; ++i) // The magic number is not included
      {
        char cMagic = ((i & 1) == 0) ? 'D' : 'K';
        vbBQR[i] = (byte) (vbBQR[i] ^ ((byte)cMagic));
      }

      // Byte 2 is read after the XOR is undone; 'J' or 'N' selects AMS, anything else is rejected.
      switch (vbBQR[2])
      {
        case (byte) 'J': // With AMS.
          fWithAMS = true;
          break;
        case (byte) 'N': // Without AMS.
          fWithAMS = false;
          break;
        default:
          fWithAMS = false;
          return null;
      }

      // The length drops the three prefix bytes and two CRC bytes; strings shorter than five chars
      // are not checked here.
      int nTransmissionBlockLength = nBQRLength - 5;
      int nCRC = CryCRC.ComputeChecksum(vbBQR, 0, 3 + nTransmissionBlockLength);

      if ((vbBQR[vbBQR.Length - 2] != (byte)(nCRC >> 8)) || (vbBQR[vbBQR.Length - 1] != (byte)nCRC))
      {
        return null;
      }

      byte[] vbTransmissionBlock = new byte[nTransmissionBlockLength];
      System.Buffer.BlockCopy(vbBQR, 3, vbTransmissionBlock, 0, nTransmissionBlockLength);
      return vbTransmissionBlock;
    }

    //
    // Helper functions
    //

    /// <summary>
    /// Parse a given challenge HHD UC string and set the object properties.
    /// </summary>
    /// <param name="sChallengeHHDUC">The challenge HHD UC string.</param>
    private void _Parse(string sChallengeHHDUC)
    {
      int nOffset = 0;
      m_nControlByte = -1;

      // Version 1.4 strings use a three-digit length prefix, older ones two digits.
      int nLCLength = m_fHHD140 ? 3 : 2;

      // The prefix must equal the remaining length exactly, e.g. "05" followed by five characters.
      if (int.Parse(sChallengeHHDUC.Substring(nOffset, nLCLength)) + nLCLength != sChallengeHHDUC.Length) throw new ArgumentException("LC");

      nOffset += nLCLength;
      if (m_fHHD140)
      {
        int nLen = _FromHexDigit(sChallengeHHDUC[nOffset]) * 16 + _FromHexDigit(sChallengeHHDUC[nOffset + 1]);
        nOffset += 2;
        // In 1.4 the start-code length is two hex digits whose top bit flags a following control
        // byte.
        if ((nLen & 0x80) != 0) // Bit 8 is the control byte flag
        {
          nLen = (nLen & ~0x80); // Clear bit 8.
          m_nControlByte = _FromHexDigit(sChallengeHHDUC[nOffset]) * 16 + _FromHexDigit(sChallengeHHDUC[nOffset + 1]);
          nOffset += 2;
        }
        m_sStartCode = sChallengeHHDUC.Substring(nOffset, nLen);
        nOffset += nLen;
      }
      else
      {
        // Before 1.4 the start code is a DE with a two-digit decimal length like the other DEs.
        m_sStartCode = _ParseDE(sChallengeHHDUC, ref nOffset);
      }

      m_sDE1 = _ParseDE(sChallengeHHDUC, ref nOffset);
      m_sDE2 = _ParseDE(sChallengeHHDUC, ref nOffset);
      // Missing trailing DEs stay null and are then skipped when the block is built.
      m_sDE3 = _ParseDE(sChallengeHHDUC, ref nOffset);
    }

    /// <summary>
    /// Encode a text string as ZKA DE bytes. 
    /// </summary>
    /// <param name="sText">The text string to encode.</param>
    /// <returns>The encoded byte array</returns>
    private static byte[] _EncodeZKA(string sText)
    {
      // Null passes through so _Append can skip absent DEs.
      if (sText == null) return null;

      byte[] vbText = new byte[sText.Length];
      for (int i = 0; i < sText.Length; ++i)
      {
        char c = sText[i];
        byte b;
        switch (c)
        {
          case '#':
            b = 0x23;
            break;
          case '€':
            b = 0x24;
            break;
          case '@':
            b = 0x40;
            break;
          case 'Ä':
            b = 0x5B;
            break;
          case 'Ö':
            b = 0x5C;
            break;
          case 'Ü':
            b = 0x5D;
            break;
          case '£':
            b = 0x5E;
            break;
          case '`':
            b = 0x60;
            break;
          case 'ä':
            b = 0x7B;
            break;
          case 'ö':
            b = 0x7C;
            break;
          case 'ü':
            b = 0x7D;
            break;
          case 'ß':
            b = 0x7E;
            break;
          default:
            // Characters outside the table keep their low byte unchanged.
            b = (byte) c;
            break;
        }
        vbText[i] = b;
      }
      return vbText;
    }

    /// <summary>
    /// Parse a DE out of the Challenge HHD UC string at the specified offset.
    /// </summary>
    /// <param name="sChallengeHHDUC">The challenge HHD UC string.</param>
    /// <param name="nOffset">The offset where to start. The offset is adjusted to the first character behind the DE.</param>
    /// <returns>The DE string.</returns>
    private static string _ParseDE(string sChallengeHHDUC, ref int nOffset)
    {
      string sDE = null;
      // A DE is only read if at least two length digits remain, otherwise it stays null.
      if (nOffset + 2 <= sChallengeHHDUC.Length)
      {
        byte nDELen = byte.Parse(sChallengeHHDUC.Substring(nOffset, 2));
        nOffset += 2;
        if (nOffset + nDELen > sChallengeHHDUC.Length)  throw new ArgumentException("FinChallengeHHDUC: Wrong length byte!");
        sDE = sChallengeHHDUC.Substring(nOffset, nDELen);
        nOffset += nDELen;
      }
      return sDE;
    }

    /// <summary>
    /// Append a DE to a block at the given offset.
    /// </summary>
    /// <param name="vbDE">The DE to append.</param>
    /// <param name="vbBlock">The block.</param>
    /// <param name="fStartCode">Whether the DE is the start code.</param>
    /// <param name="nOffset">The offset into the block. The offset is adjusted behind the appended DE.</param>
    /// <returns>The Luhn sum of the appended bytes.</returns>
    private int _Append(byte[] vbDE, byte[] vbBlock, bool fStartCode, ref int nOffset)
    {
      int nLuhn = 0;
      if (vbDE != null)
      {
        bool fPackBCD = _MayPackBCD(vbDE);

        // The high bits of the length byte mark ASCII coding: 0x40 in 1.4 and 0x10 before; packed
        // BCD leaves them zero.
        int nDELength = m_fHHD140 ? 64 : 16;
        if (fPackBCD)
        {
          vbDE = _PackBCD(vbDE);
          nDELength = 0;
        }
 
        // The DE length is ORed into the low bits, e.g. a 6-byte ASCII DE in 1.4 gives 0x46.
        nDELength |= vbDE.Length;

        // The control byte only follows the start code in 1.4 and counts toward the Luhn sum.
        if (fStartCode && m_fHHD140 && (m_nControlByte >= 0))
        {
          vbBlock[nOffset++] = (byte) (nDELength | 0x80); // Bit 8 indicates control byte follows.
          vbBlock[nOffset++] = (byte) m_nControlByte;
          nLuhn = _AddLuhn(nLuhn, (byte) m_nControlByte);
        }
        else
        {
          vbBlock[nOffset++] = (byte) nDELength;
        }

        for (int nPos = 0; nPos < vbDE.Length; ++nPos)
        {
          byte nValue = vbDE[nPos];
          vbBlock[nOffset++] = nValue;
          nLuhn = _AddLuhn(nLuhn, nValue);
        }
      }
      return nLuhn;
    }

    /// <summary>
    /// Pack a sequence of digits in bytes to a sequence nibbles (4 bit) in bytes.
    /// If the source sequence has odd length, the last target nibble is filled with 1111.
    /// </summary>
    /// <param name="vbText">The array of bytes in the wanted BCD range (each byte 0x3x)</param>
    /// <returns>The array of bytes in packed BCD representation (each byte has two BCD digits)</returns>
    private static byte[] _PackBCD(byte[] vbText)
    {
      int nDigits = vbText.Length;
      if (nDigits == 0) return vbText; // Nothing to pack

      byte[] vbPacked = new byte[(nDigits + 1) / 2];
      for (int i = 0; i < nDigits; ++i)
      {
        byte nBCDByte = (byte)(vbText[i] & 0x0F);
        if ((i & 1) == 0) nBCDByte <<= 4; // Most significant nibble.
        vbPacked[i / 2] |= nBCDByte;
      }
      // An odd digit count pads the last low nibble with 0xF, e.g. "123" packs to 0x12, 0x3F.
      if ((nDigits & 1) == 1) vbPacked[vbPacked.Length-1] |= 0x0F; // Fill with 1111.
      return vbPacked;
    }

    /// <summary>
    /// Check, though packaging is possible, whether packaging would be regarded useful.
    /// In v1,4 TR specification Appendix, table 2 is: must be packaged.
    /// For now, this is just a set of ASCII characters in range ['0',..'9'], i.e. 0x3x
    /// </summary>
    /// <param name="vbText">The text to check for packing.</param>
    /// <returns>Returns true, if the data holds up the requirements of [== 0x3x] to be regarded as BCD.</returns>
    private static bool _MayPackBCD(byte[] vbText)
    {
      int nDigits = vbText.Length;
      if (nDigits == 0) return false;
      for (int i = 0; i < nDigits; ++i)
      {
        byte nValue = vbText[i];
        if (nValue < 0x30 || nValue > 0x39) return false;
      }
      return true;
    }

    /// <summary>
    /// Add a byte to the Luhn checksum.
    /// </summary>
    /// <param name="nLuhn">The Luhn checksum.</param>
    /// <param name="b">The byte to add.</param>
    /// <returns>The updated Luhn checksum.</returns>
    private static int _AddLuhn(int nLuhn, byte b)
    {
      int nCarry = (b & 0x0f) * 2;
      // The high nibble counts once and the low nibble doubled with its digits summed, e.g. 0x37
      // adds 3 + 1 + 4 = 8.
      nLuhn = nLuhn + ((b & 0xf0) >> 4) + nCarry / 10 + (nCarry % 10);
      return nLuhn;
    }

    /// <summary>
    /// Convert a hexa-decimal digit to a number.
    /// </summary>
    /// <param name="ch">The character to convert.</param>
    /// <returns>The number.</returns>
    private static int _FromHexDigit(char ch)
    {
      if (ch >= '0' && ch <= '9') return ch - '0';
      if (ch >= 'a' && ch <= 'f') return (ch - 'a') + 10;
      if (ch >= 'A' && ch <= 'F') return (ch - 'A') + 10;
      throw new ArgumentOutOfRangeException();
    }

    /// <summary>
    /// Cast a String chars into unsigned byte (e.g. octet) values.
    /// </summary>
    /// <param name="sValue">String to cast from that holds the unsigned values as chars.</param>
    /// <returns>Unsigned short array holding the casted values.</returns>
    private static byte[] _CastStringToBytes(String sValue)
    {
      if (sValue == null) return null;
      int n = sValue.Length;
      byte[] vbValue = new byte[n];
      // Each char is truncated to its low byte, inverting _CastBytesToString for values up to
      // 0xFF.
      for (int i = 0; i < n; ++i) vbValue[i] = (byte)sValue[i];
      return vbValue;
    }

    /// <summary>
    /// Casts ushorts (octets) according to a coding scheme to (unicode) chars of a String.
    /// </summary>
    /// <param name="vBytes">Unsigned byte array holding the casted values.</param>
    /// <param name="nOffset">Start offset into the array.</param>
    /// <param name="nLength">Nunber of bytes to cast.</param>
    /// <returns>The casted string from the values cast as chars.</returns>
    private static string _CastBytesToString(byte[] vBytes, int nOffset, int nLength)
    {
      if (vBytes == null) return null;
      char[] vc = new char[nLength];
      for (int i = 0; i < nLength; ++i) vc[i] = (char)vBytes[nOffset + i];
      return new string(vc);
    }

  }
}
