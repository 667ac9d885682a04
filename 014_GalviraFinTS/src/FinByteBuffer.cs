using System;
using System.IO;
using System.Text;

namespace Galvira.FinTS
{
  /// <summary>
  /// A contiguous vector of octets and a concept of respective length for accummulating data blocks.
  /// The buffer logically resides at an offset into a physically larger array, so that it may accummulate in-place.
  /// </summary>
  public class FinByteBuffer
  {
    /// <summary>
    /// Capacity counts bytes available from offset 0 of the array, not from the logical offset.
    /// </summary>
    private int m_nCapacity; // Number of bytes in buffer
    private byte[] m_vbBytes;
    private int m_nOffset; // Byte offset in buffer
    private int m_nLength; // Number of bytes of logical content

    /// <summary>
    /// Return the underlying physical byte array.
    /// </summary>
    /// <value>The underlying byte array.</value>
    public byte[] Bytes {get {return m_vbBytes;}}

    /// <summary>
    /// Retrieve a value at a logical indexed position. The underlying array is indexed accordingly.
    /// </summary>
    /// <exception cref="ArgumentOutOfRangeException">Start index is out of range.</exception>
    /// <value>The byte at that position.</value>
    public byte this[int i]
    {
      get
      {
        if (i < 0 || i >= m_nLength) throw new ArgumentOutOfRangeException();
        // Logical index i maps to the physical position offset + i, e.g. offset 10 and i 2 read
        // array index 12.
        return m_vbBytes[m_nOffset + i];
      }
      set
      {
        if (i < 0 || i >= m_nLength) throw new ArgumentOutOfRangeException();
        m_vbBytes[m_nOffset + i] = value;
      }
    }

    /// <summary>
    /// Return the logical offset of the byte buffer.
    /// </summary>
    /// <value>The logical start offset of the buffer.</value>
    public int Offset {get {return m_nOffset;}}

    /// <summary>
    /// Return the logical offset after the end of the byte buffer.
    /// </summary>
    /// <value>The logical end offset after the buffer.</value>
    public int EndOffset {get {return m_nOffset + m_nLength;}}

    /// <summary>
    /// Set the logical length of the buffer. Trailing zeros are appended in case of extension.
    /// </summary>
    /// <value>The number of bytes of logical content.</value>
    /// <exception cref="ArgumentOutOfRangeException">Length must not be negative.</exception>
    public int Length {get {return m_nLength;}
      set
      {
        if (value < 0) throw new ArgumentOutOfRangeException();
        if (value > m_nLength)
        {
            // Growing may reallocate and reset the offset to zero, so the padding indices below
            // are taken after this call.
            _Ensure(value);
            // Padding with zeros
            for (int i=m_nLength; i<value;++i) m_vbBytes[m_nOffset + i] = 0;
        }
        m_nLength = value;        
      }
    }

    /// <summary>
    /// Set the physical capacity of the underlying byte array.
    /// Capacity may be larger than the logical length, so that data may be accummulated in situ without need for re-allocation.
    /// </summary>
    /// <exception cref="ArgumentOutOfRangeException">Capacity must not be negative.</exception>
    /// <value>The maximum number of bytes available in the underlying physical byte array.</value>
    public int Capacity
    {
      get { return m_nCapacity; }
      set
      {
        if (value < 0) throw new ArgumentOutOfRangeException();
        // Capacity can only grow here; a smaller value than the current capacity is ignored.
        _Ensure(value);
      }
    }

    /// <summary>
    /// Minimum extension by which to grow the byte buffer.
    /// The default value of 512 is set so as provide sufficient capacity for common FIN segments.
    /// </summary>
    /// <exception cref="ArgumentOutOfRangeException">Reserve must not be negative.</exception>
    /// <value>The minimum extension by which to grow the byte buffer.</value>
    public int Reserve
    {
      get {return m_nReserve;}
      set
      {
        if (value <= 0) throw new ArgumentOutOfRangeException();
        m_nReserve = value;
      }
    }

    /// <summary>
    /// The field initializer runs before the constructor bodies, so the default constructor sees
    /// 512.
    /// </summary>
    private int m_nReserve = 512;

    /// <summary>
    /// Initialize an empty byte buffer with default capacity. 
    /// </summary>
    public FinByteBuffer()
    {
      m_nCapacity = m_nReserve;
      m_vbBytes = new byte[m_nCapacity];
    }
    /// <summary>
    /// Initialize an empty byte buffer with the indicated initial capacity.
    /// </summary>
    /// <param name="nInitialCapacity">Initial capacity.</param>
    /// <exception cref="ArgumentOutOfRangeException">Initial capacity must not be negative.</exception>
    public FinByteBuffer(int nInitialCapacity)
    {
      if (nInitialCapacity < 0) throw new ArgumentOutOfRangeException();
      m_nCapacity = nInitialCapacity;
      // With zero capacity the array is empty until the first append reallocates it.
      m_vbBytes = new byte[m_nCapacity];
    }

    /// <summary>
    /// Initialize a byte buffer that attaches to an existing byte array.
    /// The underlying physical capacity is restricted to the set logical length.
    /// </summary>
    /// <param name="vbBytes">The current underlying byte array.</param>
    /// <param name="nOffset">The initial logical offset into the underlying byte array.</param>
    /// <param name="nLength">The length around the initial offset of the underlying byte array.</param>
    public FinByteBuffer(byte[] vbBytes, int nOffset, int nLength)
    {
      if (vbBytes == null) throw new ArgumentNullException();
      if (nOffset < 0 || nLength < 0 || nOffset + nLength > vbBytes.Length) throw new ArgumentOutOfRangeException();
      m_vbBytes = vbBytes;
      m_nOffset = nOffset;
      m_nLength = nLength;
      // Capacity is set to the attached length, so the first growth always copies into a fresh
      // array and detaches from the caller's array.
      m_nCapacity = nLength;
    }

    /// <summary>
    /// Initialize a byte buffer that attaches to an existing byte array.
    /// The underlying physical capacity is restricted to the set logical length.
    /// </summary>
    /// <param name="vbBytes">The current underlying byte array.</param>
    public FinByteBuffer(byte[] vbBytes)
    {
      if (vbBytes == null) throw new ArgumentNullException();
      m_vbBytes = vbBytes;
      m_nOffset = 0;
      m_nLength = vbBytes.Length;
      m_nCapacity = m_nLength;
    }

    /// <summary>
    /// Append a byte to the byte buffer.
    /// </summary>
    /// <param name="b">The byte value.</param>
    public void AppendByte(byte b)
    {
      // AppendByte and the other appends write at offset + length, so they rely on _Ensure having
      // made room from the offset.
      _Ensure(m_nLength + 1);
      m_vbBytes[m_nOffset + m_nLength++] = b;
    }

    /// <summary>
    /// Append a sequence of bytes with identical value to the byte buffer.
    /// </summary>
    /// <param name="b">The byte value.</param>
    /// <param name="nCount">The number of bytes.</param>
    public void AppendBytes(byte b, int nCount)
    {
      if (nCount < 0) throw new ArgumentOutOfRangeException();
      _Ensure(m_nLength + nCount);
      for (; nCount > 0; --nCount) m_vbBytes[m_nOffset + m_nLength++] = b;
    }

    /// <summary>
    /// Append a byte array segment to the byte buffer.
    /// </summary>
    /// <param name="vbBytes">The byte array;</param>
    /// <param name="nOffset">The start offset into the byte array of the segment to append.</param>
    /// <param name="nLength">The length of the segment to append.</param>
    public void AppendByteArray(byte[] vbBytes, int nOffset, int nLength)
    {
      if (vbBytes == null) throw new ArgumentNullException();
      if (nOffset < 0 || nLength < 0 || nOffset + nLength > vbBytes.Length) throw new ArgumentOutOfRangeException();
      _Ensure(m_nLength + nLength);
      System.Buffer.BlockCopy(vbBytes, nOffset, m_vbBytes, m_nOffset + m_nLength, nLength);
      m_nLength += nLength;
    }

    /// <summary>
    /// Append a byte array to the byte buffer.
    /// </summary>
    /// <param name="vbBytes">The byte array;</param>
    public void AppendByteArray(byte[] vbBytes)
    {
      AppendByteArray(vbBytes, 0, vbBytes.Length);
    }

    /// <summary>
    /// Append a byte buffer to the byte buffer.
    /// </summary>
    /// <param name="aByteBuffer">The byte buffer to append.</param>
    public void AppendByteBuffer(FinByteBuffer aByteBuffer)
    {
      if (aByteBuffer == null) throw new ArgumentNullException();
      _Ensure(m_nLength + aByteBuffer.m_nLength);
      System.Buffer.BlockCopy(aByteBuffer.m_vbBytes, aByteBuffer.m_nOffset, m_vbBytes, m_nOffset + m_nLength, aByteBuffer.m_nLength);
      m_nLength += aByteBuffer.m_nLength;
    }

    /// <summary>
    /// Append a string to the byte buffer.
    /// </summary>
    /// <param name="s">The string;</param>
    /// <exception cref="ArgumentNullException">Argument must not be null.</exception>
    public void AppendString(string s)
    {
      if (s == null) throw new ArgumentNullException();
      _Ensure(m_nLength + s.Length);
      // Each char is truncated to its low byte, so only characters up to U+00FF keep their value.
      for (int i=0; i < s.Length; ++i) m_vbBytes[m_nOffset + m_nLength++] = (byte) s[i];
    }

    /// <summary>
    /// Append a fixed-length integer representation to the byte buffer.
    /// The least significant byte is appended first.
    /// </summary>
    /// <param name="i">The integer to append</param>
    /// <param name="nLength">The fixed length of the representation.</param>
    /// <exception cref="ArgumentOutOfRangeException">Length must not be negative.</exception>
    public void AppendInteger(int i, int nLength)
    {
      if (nLength < 0) throw new ArgumentOutOfRangeException();
      _Ensure(m_nLength + nLength);
      // Bytes go least significant first; with nLength 2, the value 0x1234 becomes 0x34, 0x12, and
      // lengths above 4 append sign bytes from the arithmetic shift.
      for (; nLength > 0; --nLength)
      {
        m_vbBytes[m_nOffset + m_nLength++] = (byte) (i & 0xff);
        i = i >> 8;
      }
    }

    /// <summary>
    /// Atomically read all bytes from a Stream onto this byte buffer starting at its current logical length.
    /// Read no more bytes than the logical length and return the length actually read.
    /// </summary>
    /// <param name="aStream">The Stream to read from.</param>
    /// <param name="nLength">The maximum length to read from the stream.</param>
    /// <returns>The number of bytes actually read from the stream.</returns>
    /// <exception cref="ArgumentOutOfRangeException">nLength must not be negative or int.MaxValue.</exception>
    public int AppendByteStream(Stream aStream, int nLength)
    {
      if (aStream == null) throw new ArgumentNullException();
      // Int32.MaxValue is rejected because the capacity check adds it to the current length.
      if (nLength < 0 || nLength == Int32.MaxValue) throw new ArgumentOutOfRangeException();
      _Ensure(m_nLength + nLength);
      int nN = nLength;
      while (nN > 0)
      {
        int nR = aStream.Read(m_vbBytes, m_nOffset + m_nLength, nN);
        // A zero read means end of stream, so fewer bytes than requested may be returned without
        // error.
        if (nR == 0) break;
        m_nLength += nR;
        nN -= nR;
      }
      return nLength - nN;
    }

    /// <summary>
    /// Open a new Stream reader on the underlying byte buffer. 
    /// </summary>
    /// <returns>A Stream instance for reading out the current content.</returns>
    public Stream OpenRead()
    {
      // The stream is read-only and shares the underlying array, so later writes to the buffer are
      // visible to it.
      return new MemoryStream(m_vbBytes, m_nOffset, m_nLength, false);
    }

    /// <summary>
    /// Return the start offset of the first match of a byte array starting at the indicated offset.
    /// </summary>
    /// <param name="nStartOffset">The start offset at which to search.</param>
    /// <param name="vbBytes">The byte array to search for.</param>
    /// <exception cref="ArgumentOutOfRangeException">Start offset must at least be the logical offset.</exception>
    /// <exception cref="ArgumentNullException">Byte array to search for must not be null.</exception>
    /// <returns>The logical offset of the first occurrence or negative if not found.</returns>
    public int FindBytes(int nStartOffset, byte[] vbBytes)
    {
      // nStartOffset and the return value are physical array positions, not logical indices from
      // zero.
      if (nStartOffset < m_nOffset) throw new ArgumentOutOfRangeException();
      if (vbBytes == null) throw new ArgumentNullException();
      // A search pattern longer than the content makes nToNo smaller than the start, so the loop
      // does not run and -1 is returned.
      int nToNo = EndOffset - vbBytes.Length;
      for (int nAt=nStartOffset; nAt<=nToNo; ++nAt)
      {
        if (m_vbBytes[nAt] == vbBytes[0])
        {
          bool fMatched = true;
          for (int nN=1; nN<vbBytes.Length; ++nN)
          {
            if (m_vbBytes[nAt+nN] != vbBytes[nN])
            {
              fMatched = false;
              break; // Sequence does not match.
            }
          }
          if (fMatched) return nAt;
        }
      }
      return -1; // not found.
    }

    /// <summary>
    /// Return a byte array copy representing the logical content of the byte buffer.
    /// </summary>
    /// <returns>The byte array with the logical content of the byte buffer.</returns>
    public byte[] ToArray()
    {
      byte[] vb = new byte[m_nLength];
      if (m_nLength > 0) System.Buffer.BlockCopy(m_vbBytes, m_nOffset, vb, 0, m_nLength);
      return vb;
    }

    /// <summary>
    /// Return a string converted directly from the logical byte content of the byte buffer.
    /// </summary>
    /// <returns>The string with the logical content of this buffer.</returns>
    public override string ToString()
    {
      StringBuilder s = new StringBuilder(m_nLength);
      for (int i=0; i < m_nLength; ++i) s.Append((char) m_vbBytes[m_nOffset + i]);
      return s.ToString();
    }

    /// <summary>
    /// Return a string converted by a concrete encoding from the logical byte content of the byte buffer.
    /// </summary>
    /// <param name="aEncoding">The encoding to convert with.</param>
    /// <returns>The string with the logical content of this buffer.</returns>
    public string ToString(Encoding aEncoding)
    {
      // Unlike ToString(), this decodes through the given encoding instead of mapping each byte to
      // one char.
      return aEncoding.GetString(m_vbBytes, m_nOffset, m_nLength);
    }

    /// <summary>
    /// Clone a new but similar byte buffer using ToArray().
    /// </summary>
    /// <returns>A new byte buffer instance with capacity same as length and made up via ToArray().</returns>
    public FinByteBuffer Clone()
    {
      return new FinByteBuffer(ToArray());
    }

    //---------------------------------------------------------------------
    // Helper functions
    //---------------------------------------------------------------------

    /// <summary>
    /// Ensure that the buffer has sufficient capacity and reallocate the byte array if necessary.
    /// </summary>
    /// <param name="nCapacity">The minimum required capacity.</param>
    private void _Ensure(int nCapacity)
    {
      if (nCapacity > m_nCapacity) _Realloc(nCapacity);
    }

    /// <summary>
    /// Reallocate the underlying physical byte array so as to have at least the requested capacity and the configured minimum extension. Resets the logical offset to zero.
    /// </summary>
    /// <param name="nCapacity">The minimum required capacity.</param>
    private void _Realloc(int nCapacity)
    {
      int nRequiredCapacity;
      // The sum is clamped at Int32.MaxValue to keep nCapacity + reserve from overflowing.
      if (nCapacity >= Int32.MaxValue - m_nReserve)
      {
          nRequiredCapacity = Int32.MaxValue;
      }
      else
      {
        // The reserve is added on each growth, e.g. a need of 600 with reserve 512 allocates 1112
        // bytes.
        nRequiredCapacity = nCapacity + m_nReserve;
      }
      byte[] vbBytes = new byte[nRequiredCapacity];
      if (m_nLength > 0) System.Buffer.BlockCopy(m_vbBytes, m_nOffset, vbBytes, 0, m_nLength);
      m_nCapacity = nRequiredCapacity;
      m_vbBytes = vbBytes;
      // Content is compacted to the array start, so offsets previously read from Offset or
      // FindBytes no longer apply.
      m_nOffset = 0;
    }

  }
}
