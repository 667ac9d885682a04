using System;
using System.IO;

namespace Galvira.FinTS
{
public class FinSegmentBuffer : FinByteBuffer
{
	/// <summary>
	/// Cached on first access; the cache is never cleared after appending, only when the length is
	/// zero.
	/// </summary>
	FinSegmentHeader m_aHeader; // Cache.

	internal FinSegmentBuffer() :
		base()
	{
	}

	internal FinSegmentBuffer(Int32 nInitialCapacity) :
		base(nInitialCapacity)
	{
	}

	internal FinSegmentBuffer (Byte[] vbBytes, Int32 nOffset, Int32 nLength) :
		base(vbBytes, nOffset, nLength)
	{
	}

	/// <summary>FinTS SegmentHeader element in this SegmentBuffer. NOTE: May be null if the buffer is empty.</summary>
	public FinSegmentHeader Header
	{
		get {
			if (this.Length == 0)
				m_aHeader = null;
			else if (m_aHeader == null)
				m_aHeader = FinSegmentHeader.Scan(this.Bytes, this.Offset, this.Length);
			return m_aHeader;
		}
	}

	/// <summary>Parsed from FinSegmentHeader element for DEG=1, Pos=1, in this SegmentBuffer.</summary> 
	public String SegmentType
	{
		get {
			FinSegmentHeader aHeader = this.Header;
			if (aHeader != null)
				return aHeader.Type;

			return null;
		}
	}

	/// <summary>Parsed from FinSegmentHeader element for DEG=1, Pos=2, in this SegmentBuffer. Mandatory.</summary> 
	public Int32? SegNo
	{
		get {
			FinSegmentHeader aHeader = this.Header;
			if (aHeader == null)
				return null;

			// Header values are kept as raw text; number parsing happens here, so a bad number
			// throws on access, not on scan.
			String sSegNo = aHeader.Number; // Mandatory by specification, but data may be malformed.
			if (String.IsNullOrEmpty(sSegNo))
				throw new FinParseException(FinParseExceptionCode.ScannerException, "Mandatory SegmentNumber is missing.");
			Int32 nSegNo;
			if (! Int32.TryParse(sSegNo, out nSegNo))
				throw new FinParseException(FinParseExceptionCode.ScannerException, "SegmentNumber syntax error.");
			return nSegNo;
		}
	}

	/// <summary>Parsed from FinSegmentHeader element for DEG=1, Pos=3, in this SegmentBuffer. Mandatory.</summary> 
	public Int32? Version
	{
		get {
			FinSegmentHeader aHeader = this.Header;
			if (aHeader == null)
				return null;

			String sSegVer = aHeader.Version; // Mandatory by specification, but data may be malformed.
			if (String.IsNullOrEmpty(sSegVer))
				throw new FinParseException(FinParseExceptionCode.ScannerException, "Mandatory SegmentVersion is missing.");
			Int32 nSegVer;
			if (! Int32.TryParse(sSegVer, out nSegVer))
				throw new FinParseException(FinParseExceptionCode.ScannerException, "SegmentVersion syntax error.");
			return nSegVer;
		}
	}

	/// <summary>Read a FinSegment from the specified stream and return same; if EOF is immediately
	/// encountered in attempting first read, return null.</summary>
	public static FinSegmentBuffer Read(Stream aStream, Int32 nMaxSize, Boolean fSkipLeadingWhitespace)
	{
		if (aStream == null)
			throw new ArgumentNullException("aStream");
		if (nMaxSize <= 0)
			throw new ArgumentOutOfRangeException("nMaxSize");

		FinSegmentBuffer aFinBuf = new FinSegmentBuffer();
		if (aFinBuf._Read(aStream, nMaxSize, fSkipLeadingWhitespace))
			return aFinBuf;
		else
			return null;
	}

	/// <summary>Given a byte array containing a FinSegment (e. g. in a stream buffer),
	/// scan to discover the length of the segment and return a new FinSegmentBuffer
	/// encompassing same. This method does not validate the segment structure, e.g.
	/// header, data element numbering, data element syntax, data element length,
	/// etc... That must be performed by another method.</summary>
	public static FinSegmentBuffer Scan(Byte[] vbBytes)
	{
		if (vbBytes == null)
			throw new ArgumentNullException("vbBytes");
		
		return Scan(vbBytes, 0, vbBytes.Length);
	}

	/// <summary>Given a byte array containing a FinSegment (e. g. in a stream buffer),
	/// scan to discover the length of the segment and return a new FinSegmentBuffer
	/// encompassing same. This method does not validate the segment structure, e.g.
	/// header, data element numbering, data element syntax, data element length,
	/// etc... That must be performed by another method.</summary>
	public static FinSegmentBuffer Scan(FinByteBuffer aBuffer)
	{
		if (aBuffer == null)
			throw new ArgumentNullException("aBuffer");
		
		return Scan(aBuffer.Bytes, aBuffer.Offset, aBuffer.Length);
	}

	/// <summary>Given a byte array containing a FinSegment (e. g. in a stream buffer),
	/// scan to discover the length of the segment and return a new FinSegmentBuffer
	/// encompassing same. This method does not validate the segment structure, e.g.
	/// header, data element numbering, data element syntax, data element length,
	/// etc... That must be performed by another method.</summary>
	public static FinSegmentBuffer Scan(Byte[] vbBytes, Int32 nOffset, Int32 nLength)
	{
		FinSegmentScanner aScanner = new FinSegmentScanner();
		Int32 nPos = nOffset;

		while (! aScanner.EndOfSegment)
		{
			if (nLength == 0)
				throw new FinParseException(FinParseExceptionCode.IncompleteSegment, "End of data inside of segment.");

			Byte nByte = vbBytes[nPos++];  nLength--;
			FinSegmentScannerState nScannerState = aScanner.Scan(nByte);

			if (nScannerState == FinSegmentScannerState.AfterBinLength)
			{ // Fix up nPos to point past binary data...
				// The binary length must fit in the remaining bytes, otherwise the segment is
				// truncated.
				if (aScanner.BinLength > nLength)
					throw new FinParseException(FinParseExceptionCode.IncompleteSegment, "End of data inside of binary data element.");
				nPos += aScanner.BinLength;
				nLength -= aScanner.BinLength;
			}

			// Discard all other scanner output, because all we want here is the length...
		}

		// The returned buffer shares the caller's array and covers only the scanned segment.
		return new FinSegmentBuffer (vbBytes, nOffset, aScanner.Length);
	}

	public override String ToString()
	{
		Byte[] vbBytes = this.Bytes;
		Char[] vchSeg = new Char[this.Length];

		for (Int32 i=0; i < this.Length; i++) 
		{
			Byte nByte = vbBytes[this.Offset + i];
			// Control bytes other than line feed and carriage return are shown as a middle dot to
			// keep output printable.
			vchSeg[i] = (nByte >= 32 || nByte == 10 || nByte == 13) ? (Char)nByte : (Char)183;
		}

		// Type is read from the header of the raw bytes; masking positions are fixed per segment
		// type.
		switch (this.SegmentType)
		{
		default:
			break; // By default, show all bytes in the segment...

		// Segments containing information which might compromise security, show limited info...
		case "HNSHA":
			_MaskElement(vchSeg, 4, 1);
			break;
		
		case "DKPAE":
		case "HKPAE":
			_MaskElement(vchSeg, 2, 1);
			break;
		
		case "HNVSD":
			_MaskElement(vchSeg, 2, 1);
			break;
		
		case "HKIDN":
			_MaskElement(vchSeg, 4, 1);
			break;

		case "HISYN":
			_MaskElement(vchSeg, 2, 1);
			break;
		
		case "HNSHK":
			// Only the given DEG/GD is hidden; other elements of these segments are printed in
			// full.
			_MaskElement(vchSeg, 7, 3);
			break;
		
		case "HNVSK":
			_MaskElement(vchSeg, 5, 3);
			break;
		
		case "HKVVB":
			_MaskElement(vchSeg, 5, 1);
			break;
		}

		return new String(vchSeg);
	}

	private Boolean _Read(Stream aStream, Int32 nMaxSize, Boolean fSkipLeadingWhitespace)
	{
		FinSegmentScanner aScanner = new FinSegmentScanner();

		// Get first char, optionally skipping leading whitespace...
		Int32 nChar = aStream.ReadByte();
		if (fSkipLeadingWhitespace)
			while (nChar >= 0 && Char.IsWhiteSpace((Char)nChar))
				nChar = aStream.ReadByte();

		if (nChar < 0) // EOF without any initial char...
			return false; // Caller can assume clean EOF.

		do 
		{
			// Checked before appending, so a segment of exactly nMaxSize bytes is still accepted.
			if (nMaxSize == 0) // Woops, too big!
				throw new FinParseException(FinParseExceptionCode.TooBig, "FinSegment exceeds allowed max size.");

			AppendByte((Byte)nChar);  nMaxSize--;
			aScanner.Scan((Byte)nChar);

			// Checked before the parse-error test, so the terminator ends reading at once.
			if (aScanner.EndOfSegment)
				return true; // That's all, folks!

			if (aScanner.State == FinSegmentScannerState.ParseError)
				throw new FinParseException(FinParseExceptionCode.ScannerException, "FinSegment data is completely malformed.");

			// If scanner indicates a binary chunk is present, read that content also.
			if (aScanner.State == FinSegmentScannerState.AfterBinLength && aScanner.BinLength > 0)
			{
				// Binary content counts toward the size limit too.
				if (aScanner.BinLength > nMaxSize) // Too much data!
					throw new FinParseException(FinParseExceptionCode.TooBig, "Binary size exceeds allowed max segment size.");
				// AppendByteStream reports how many bytes arrived; fewer than declared means the
				// stream ended early.
				if (this.AppendByteStream(aStream, aScanner.BinLength) < aScanner.BinLength) // End of data inside of binary means the data is truncated.
					throw new FinParseException(FinParseExceptionCode.IncompleteSegment, "End of data inside of binary data element.");
				nMaxSize -= aScanner.BinLength;
			}

			nChar = aStream.ReadByte();
		}
		while (nChar >= 0);

		// If we make it all the way to here, we don't see FinSegment terminator at all...
		throw new FinParseException(FinParseExceptionCode.IncompleteSegment, "End of data inside of segment.");
	}

	private static void _MaskElement (Char[] vchSeg, Int32 nDEG, Int32 nGD)
	{
		FinSegmentScanner aScanner = new FinSegmentScanner();
		Boolean fFoundElement = false;

		for (Int32 i=0; i < vchSeg.Length; i++)
			switch (aScanner.Scan((Byte)(vchSeg[i])))
			{
			default:
				break; // Discard all other scanner output.
			
			case FinSegmentScannerState.EndOfSegment:
			case FinSegmentScannerState.ParseError:
				return; // Not found.

			case FinSegmentScannerState.StartElement:
				if (fFoundElement)
					return; // Done: Element masked.
				// The element starting at this separator is the target; its chars are masked until
				// the next separator.
				if (aScanner.DEG == nDEG && aScanner.GD == nGD)
					fFoundElement = true;
				break;
			
			case FinSegmentScannerState.Vanilla:
			case FinSegmentScannerState.Quote:
				if (fFoundElement)
					vchSeg[i] = '·'; // Overwrite data.
				break;

			case FinSegmentScannerState.AfterBinLength:
				if (fFoundElement)
				{ // Overwrite binary data...
					// Binary bytes are masked even if they hold separators, and the loop index is
					// moved past them so they are not scanned.
					Int32 ndx = i + 1; // AfterBinLength occurs on the char which terminates the length field.  Start masking at next char.
					Int32 ndxEnd = ndx + aScanner.BinLength;
					while (ndx < ndxEnd)
						vchSeg[ndx++] = '·';
				}
				// The skip happens whether or not this is the target element, keeping the scanner
				// out of raw binary bytes.
				i += aScanner.BinLength; // Skip that many chars.
				break;
			}
	}
}
}
