/*
 * Reads the header data element group at the start of a segment's bytes and keeps its first four
 * components (type, number, version, reference number) as raw strings. A FinSegmentScanner tracks
 * element positions, and each element's text is stored by its GD once the scanner reports that the
 * element has ended. Scanning stops as soon as the scanner moves past DEG 1, GD 4, or at the
 * segment terminator. Binary elements, malformed data or any component longer than 16 characters
 * raise FinParseException.
 */
using System;
using System.Text;

namespace Galvira.FinTS
{
public sealed class FinSegmentHeader
{
	private const Int32 MAX_ELEMENT_LENGTH = 16; // Just for safety's sake.

	public String Type { get; private set; }
	public String Number { get; private set; }
	public String Version { get; private set; }
	public String RefNo { get; private set; }

	public static FinSegmentHeader Scan(Byte[] vbSegmentBytes, Int32 nOffset, Int32 nLength)
	{
		FinSegmentHeader aHeader = new FinSegmentHeader();
		aHeader._Scan(vbSegmentBytes, nOffset, nLength);
		return aHeader;
	}

	private Int32 _Scan(Byte[] vbSegmentBytes, Int32 nOffset, Int32 nLength)
	{
		FinSegmentScanner aScanner = new FinSegmentScanner();
		StringBuilder aStringData = new StringBuilder(MAX_ELEMENT_LENGTH);

		while (aScanner.State != FinSegmentScannerState.EndOfSegment)
		{
			// Checked before the next byte is read, so scanning ends right after the separator
			// that leaves the header group.
			if (aScanner.DEG > 1 || aScanner.GD > 4)
				break; // Header is done.

			Byte nByte = vbSegmentBytes[nOffset++];  nLength--;
			FinSegmentScannerState nScannerState = aScanner.Scan(nByte);

			switch (nScannerState)
			{
			case FinSegmentScannerState.Vanilla:
				aStringData.Append((Char)nByte);
				// Always enforce length limit.
				if (aStringData.Length > MAX_ELEMENT_LENGTH)
					throw new FinParseException(FinParseExceptionCode.ScannerException, "FinSegmentHeaderElement is too long.");
				break;

			case FinSegmentScannerState.Quote:
				break;

			case FinSegmentScannerState.StartElement:
				// StartElement fires on the separator that closes the previous element, so its
				// text belongs at PrevGD; an empty element is stored as "", while an absent one
				// stays null.
				_AddStringElement(aStringData.ToString(), aScanner.PrevGD);
				aStringData.Length = 0; // Clear
				break;

			case FinSegmentScannerState.StartElement | FinSegmentScannerState.Vanilla:
				break;

			case FinSegmentScannerState.EndOfSegment:
				// At the terminator the scanner is still on the last element, so GD is used rather
				// than PrevGD.
				_AddStringElement(aStringData.ToString(), aScanner.GD);
				aStringData.Length = 0; // Clear
				break;

			case FinSegmentScannerState.BinLength:
			case FinSegmentScannerState.AfterBinLength:
				throw new FinParseException(FinParseExceptionCode.ScannerException, "FinSegmentHeader contains binary element(s).");

			case FinSegmentScannerState.ParseError:
				throw new FinParseException(FinParseExceptionCode.ScannerException, "FinSegmentHeader data is completely malformed.");
			}
		}

		return aScanner.Length;
	}

	private void _AddStringElement (String s, Int32 nGD)
	{
		// Any GD outside 1 to 4 is ignored.
		switch (nGD)
		{
		case 1:
			this.Type = s;
			break;
		case 2:
			this.Number = s;
			break;
		case 3:
			this.Version = s;
			break;
		case 4:
			this.RefNo = s;
			break;
		}
	}
}
}
