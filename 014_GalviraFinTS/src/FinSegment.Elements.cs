using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Galvira.Swift;

namespace Galvira.FinTS
{
public partial class FinSegment
{
	/// <summary>
	/// Elements are kept sorted by (DEG, GD); lookups use binary search and depend on that order.
	/// </summary>
	private List<FinDataElement> m_vaDataElement = new List<FinDataElement>(capacity: 100);

	public FinSegment()
	{
	}

	public FinSegment(String sSegmentType, Int32 nSegmentVersion)
	{
		if (sSegmentType == null)
			throw new ArgumentNullException("sSegmentType");
		if (sSegmentType.Length == 0 || sSegmentType.Length > 6)
			throw new ArgumentOutOfRangeException("sSegmentType");
		if (nSegmentVersion < 0 || nSegmentVersion > 999)
			throw new ArgumentOutOfRangeException("nSegmentVersion");

		SetStringElement(1,1, sSegmentType);
		// The segment number is written as the text "0" until a real running number is assigned;
		// the SegNo setter itself rejects values below 1.
		SetStringElement(1,2, "0");
		SetIntegerElement(1,3, nSegmentVersion);
	}

	public FinSegment(String sSegmentType, Int32 nSegmentVersion, Int32? nRefSegNo) : this(sSegmentType, nSegmentVersion)
	{
		if (nRefSegNo != null)
			SetIntegerElement(1,4, nRefSegNo.Value);
	}

	public FinDataElement this[Int32 nDEG, Int32 nGD]
	{
		get
		{
			return GetDataElement(nDEG, nGD);
		}
		set
		{
			SetDataElement(nDEG, nGD, value);
		}
	}

	public Int32 ParseBytes(FinByteBuffer aBuffer)
	{
		return ParseBytes(aBuffer.Bytes, aBuffer.Offset, aBuffer.Length);
	}

	public Int32 ParseBytes(Byte[] vbSegmentBytes, Int32 nOffset, Int32 nLength)
	{
		if (vbSegmentBytes == null)
			throw new ArgumentNullException("vbSegmentBytes");
		if (nOffset < 0 || nLength < 0 || (nOffset + nLength) > vbSegmentBytes.Length)
			throw new ArgumentOutOfRangeException();

		// Parsing replaces all previous content, so a failed parse leaves the segment partly
		// filled.
		m_vaDataElement.Clear();

		FinSegmentScanner aScanner = new FinSegmentScanner();
		StringBuilder aStringData = new StringBuilder(1024);

		while (aScanner.State != FinSegmentScannerState.EndOfSegment)
		{
			if (nLength == 0)
				throw new FinParseException(FinParseExceptionCode.IncompleteSegment, "End of data inside of segment.");

			Byte nByte = vbSegmentBytes[nOffset++];  nLength--;
			FinSegmentScannerState nScannerState = aScanner.Scan(nByte);

			switch (nScannerState)
			{
			case FinSegmentScannerState.Vanilla:
				// Each byte is widened to a char one-to-one, so non-ASCII bytes map to the same
				// code point rather than being decoded.
				aStringData.Append((Char)nByte);
				break;

			case FinSegmentScannerState.Quote:
				break;

			case FinSegmentScannerState.StartElement:
				// An empty element between separators adds nothing, so absent elements stay absent
				// instead of becoming empty strings.
				if (aStringData.Length > 0)
				{
					// The separator just scanned has already moved the scanner on, so the finished
					// element belongs to the previous position.
					_AddStringElement(aStringData.ToString(), aScanner.PrevDEG, aScanner.PrevGD);
					aStringData.Length = 0; // Clear
				}
				break;

			case FinSegmentScannerState.StartElement | FinSegmentScannerState.Vanilla:
				break;

			case FinSegmentScannerState.EndOfSegment:
				if (aStringData.Length > 0)
				{
					_AddStringElement(aStringData.ToString(), aScanner.DEG, aScanner.GD);
					aStringData.Length = 0; // Clear
				}
				break;

			case FinSegmentScannerState.BinLength:
				break;

			case FinSegmentScannerState.AfterBinLength:
				// The declared binary length must fit in the bytes still left; e.g. "@10@" with
				// only 6 bytes remaining throws here.
				if (aScanner.BinLength < 0 || aScanner.BinLength > nLength)
					throw new FinParseException(FinParseExceptionCode.IncompleteSegment, "End of data inside of binary data element.");
				_AddBinaryElement(vbSegmentBytes, nOffset, aScanner.BinLength, aScanner.DEG, aScanner.GD);
				// The binary content is skipped directly so the scanner never sees bytes that may
				// look like separators.
				nOffset += aScanner.BinLength;
				nLength -= aScanner.BinLength;
				break;

			case FinSegmentScannerState.ParseError:
				throw new FinParseException(FinParseExceptionCode.ScannerException, "FinSegment data is completely malformed.");
			}
		}

		// The scanner's length covers the whole segment including its terminator, which may be
		// shorter than the given range.
		return aScanner.Length; // Newly allocated FinSegments at Message level need this to adjust their own length.
	}

	public FinSegmentBuffer GenerateBytes()
	{
		FinSegmentBuffer aSBuf = new FinSegmentBuffer();
		Int32 nCurDEG = 1;
		Int32 nCurGD = 1;

		foreach (FinDataElement aDE in m_vaDataElement) 
		{
			// Put out any missing DEG terminators to get us to the desired DEG...
			while (aDE.DEG > nCurDEG)
			{
				aSBuf.AppendByte((Byte)'+');
				nCurDEG++;
				nCurGD = 1;
			}

			// Put out any missing GD terminators to get us to the desired GD...
			while (aDE.GD > nCurGD)
			{
				aSBuf.AppendByte((Byte)':');
				nCurGD++;
			}

			if (aDE.IsStringData)
			{
				String sContent = aDE.StringData;

				// Write element content...
				Int32 ndx = 0;
				while (ndx < sContent.Length)
				{
					// Each char is truncated to a byte, so only chars up to 255 survive unchanged.
					Byte nByte = (Byte)(sContent[ndx]);

					// Escape-quote any "unsafe" characters (including '?' itself)...
					switch (nByte)
					{
						case (Byte)'?':
						case (Byte)'+':
						case (Byte)':':
						case (Byte)'\'':
						case (Byte)'@':
							aSBuf.AppendByte((Byte)'?');
							break;
					}

					aSBuf.AppendByte(nByte);
					ndx++;
				}
			}
			else if (aDE.IsBinaryData)
			{
				// Binary content is framed as "@length@" followed by raw bytes and is never
				// escaped, since the reader skips it by length.
				aSBuf.AppendByte((Byte)'@');
				aSBuf.AppendString(aDE.BinaryDataLength.ToString()); // As ASCII text.
				aSBuf.AppendByte((Byte)'@');
				aSBuf.AppendByteBuffer(aDE.BinaryData);
			}
			else // !aDE.IsStringData && !aDE.IsBinaryData
				throw new InvalidOperationException("Cannot generate segment bytes from null data element!");
		}

		aSBuf.AppendByte((Byte)'\'');

		return aSBuf;
	}

	/// <summary>Generate segment bytes that do not include "garbage" data
	/// for any data elements that were previously defined as present in
	/// the segment, but no longer are need via some sequence of
	/// SetDataElement calls.</summary>
	private FinSegmentBuffer _GenerateBytesNoGarbage()
	{
		FinSegmentBuffer aSBuf = new FinSegmentBuffer();
		Int32 nCurDEG = 1;
		Int32 nCurGD = 1;

		foreach (FinDataElement aDE in m_vaDataElement) 
			if (! aDE.IsNull && aDE.Length > 0) // "Garbage" in *this* data structure = Any null DE or empty DE found.
			{
				// Put out any missing DEG terminators to get us to the desired DEG...
				if (aDE.DEG > nCurDEG)
				{
					// Writes all missing group separators at once; e.g. from DEG 2 to DEG 5 this
					// appends three '+'.
					aSBuf.AppendBytes((Byte)'+', aDE.DEG - nCurDEG);
					nCurDEG = aDE.DEG;
					nCurGD = 1;
				}
	
				// Put out any missing GD terminators to get us to the desired GD...
				if (aDE.GD > nCurGD)
				{
					aSBuf.AppendBytes((Byte)':', aDE.GD - nCurGD);
					nCurGD = aDE.GD;
				}

				if (aDE.IsStringData)
				{
					String sContent = aDE.StringData;

					// Write element content...
					Int32 ndx = 0;
					while (ndx < sContent.Length)
					{
						Byte nByte = (Byte)(sContent[ndx]);

						// Escape-quote any "unsafe" characters (including '?' itself)...
						switch (nByte)
						{
							case (Byte)'?':
							case (Byte)'+':
							case (Byte)':':
							case (Byte)'\'':
							case (Byte)'@':
								aSBuf.AppendByte((Byte)'?');
								break;
						}

						aSBuf.AppendByte(nByte);
						ndx++;
					}
				}
				else if (aDE.IsBinaryData)
				{
					aSBuf.AppendByte((Byte)'@');
					aSBuf.AppendString(aDE.BinaryDataLength.ToString()); // As ASCII text.
					aSBuf.AppendByte((Byte)'@');
					aSBuf.AppendByteBuffer(aDE.BinaryData);
				}
				else // !aDE.IsStringData && !aDE.IsBinaryData
					throw new InvalidOperationException("Cannot generate segment bytes from null data element!");
			}

		aSBuf.AppendByte((Byte)'\'');

		return aSBuf;
	}

	public static FinSegment Read(Stream aStream, Int32 nMaxSize, Boolean fSkipWhitespace)
	{
		if (aStream == null)
			throw new ArgumentNullException("aStream");
		if (nMaxSize <= 0)
			throw new ArgumentOutOfRangeException("nMaxSize");

		// A null buffer (clean end of stream) turns into a null segment.
		return Parse(FinSegmentBuffer.Read(aStream, nMaxSize, fSkipWhitespace));
	}

	internal static FinSegment Parse(FinSegmentBuffer aBuffer)
	{
		if (aBuffer != null)
		{
			FinSegment aSegment = new FinSegment();
			aSegment.ParseBytes(aBuffer.Bytes, aBuffer.Offset, aBuffer.Length);
			return aSegment;
		}
		return null;
	}

	public void Write(Stream aStream)
	{
		if (aStream == null)
			throw new ArgumentNullException("aStream");

		FinSegmentBuffer aSeg = this.GenerateBytes();
		aStream.Write(aSeg.Bytes, aSeg.Offset, aSeg.Length);
	}

	public override String ToString()
	{
		return GenerateBytes().ToString();
	}

	public String GetStringElement(Int32 nDEG, Int32 nGD)
	{
		FinDataElement aDE = GetDataElement(nDEG, nGD);
		if (aDE == null)
			return null;

		return aDE.StringData;
	}

	public void SetStringElement(Int32 nDEG, Int32 nGD, String sStringData)
	{
		// Setting an existing position replaces the element there; setting a new one inserts it in
		// sorted order.
		SetDataElement(nDEG, nGD, new FinDataElement(sStringData));
	}

	public FinByteBuffer GetBinaryElement(Int32 nDEG, Int32 nGD)
	{
		FinDataElement aDE = GetDataElement(nDEG, nGD);
		if (aDE == null)
			return null;

		return aDE.BinaryData;
	}

	public void SetBinaryElement(Int32 nDEG, Int32 nGD, FinByteBuffer aByteBuffer)
	{
		SetDataElement(nDEG, nGD, new FinDataElement(aByteBuffer));
	}

	public void SetBinaryElement(Int32 nDEG, Int32 nGD, Byte[] vbBytes, Int32 nOffset, Int32 nLength)
	{
		SetDataElement(nDEG, nGD, new FinDataElement(vbBytes, nOffset, nLength));
	}

	public void SetBinaryElement(Int32 nDEG, Int32 nGD, Byte[] vbBytes)
	{
		SetDataElement(nDEG, nGD, new FinDataElement(vbBytes));
	}

	public Int32 GetIntegerElement(Int32 nDEG, Int32 nGD)
	{
		FinDataElement aDE = GetDataElement(nDEG, nGD);
		// Absent elements read as 0, indistinguishable from a stored zero; use
		// GetOptionalIntegerElement to tell them apart.
		if (aDE == null)
			return 0;

		return aDE.IntegerData;
	}

	public Int32? GetOptionalIntegerElement(Int32 nDEG, Int32 nGD)
	{
		return GetDataElement(nDEG, nGD)?.IntegerData;
	}

	public void SetIntegerElement(Int32 nDEG, Int32 nGD, Int32 nIntegerData)
	{
		SetDataElement(nDEG, nGD, new FinDataElement(nIntegerData));
	}

	public Decimal GetDecimalElement(Int32 nDEG, Int32 nGD)
	{
		FinDataElement aDE = GetDataElement(nDEG, nGD);
		if (aDE == null)
			return 0;

		return aDE.DecimalData;
	}

	public void SetDecimalElement(Int32 nDEG, Int32 nGD, Decimal nDecimalData)
	{
		SetDataElement(nDEG, nGD, new FinDataElement(nDecimalData));
	}

	public Boolean GetBoolElement(Int32 nDEG, Int32 nGD)
	{
		FinDataElement aDE = GetDataElement(nDEG, nGD);
		if (aDE == null)
			return false;

		return aDE.BoolData;
	}

	public void SetBoolElement(Int32 nDEG, Int32 nGD, Boolean fBoolData)
	{
		SetDataElement(nDEG, nGD, new FinDataElement(fBoolData));
	}

	public SwiftDate GetDateElement(Int32 nDEG, Int32 nGD)
	{
		FinDataElement aDE = GetDataElement(nDEG, nGD);
		if (aDE == null)
			return new SwiftDate();

		return aDE.DateData;
	}

	public void SetDateElement(Int32 nDEG, Int32 nGD, SwiftDate aDate)
	{
		SetDataElement(nDEG, nGD, new FinDataElement(aDate));
	}

	public SwiftTime GetTimeElement(Int32 nDEG, Int32 nGD)
	{
		FinDataElement aDE = GetDataElement(nDEG, nGD);
		if (aDE == null)
			return new SwiftTime();

		return aDE.TimeData;
	}

	public void SetTimeElement(Int32 nDEG, Int32 nGD, SwiftTime aTime)
	{
		SetDataElement(nDEG, nGD, new FinDataElement(aTime));
	}

	public FinDataElement GetDataElement(Int32 nDEG, Int32 nGD)
	{
		if (nDEG <= 0 || nGD <= 0)
			throw new ArgumentOutOfRangeException();

		return _Find(nDEG, nGD);
	}

	public void SetDataElement(Int32 nDEG, Int32 nGD, FinDataElement de)
	{
		if (nDEG <= 0 || nGD <= 0)
			throw new ArgumentOutOfRangeException();
		if (de == null)
			throw new ArgumentNullException();

		// The element's own position is overwritten, so one element instance must not be stored at
		// two positions.
		de.SetPos(nDEG, nGD);
		_Insert(de);
	}

	/// <summary>Given an optional DEG and a mandatory GD with context of a numeric value "with implied comma",
	/// parse the amount followed by the currency in subsequent GD. Return SwiftAmt.NullAmt if amount is absent.</summary>
	public SwiftAmt GetAmount(Int32 nDEG, Int32 nGD)
	{
		FinDataElement aDE = GetDataElement(nDEG, nGD);
		if (aDE == null)
			return SwiftAmt.NullAmt;

		// The currency is read from the GD right after the amount, and may be null.
		return new SwiftAmt(aDE.DecimalData, GetStringElement(nDEG, nGD + 1));
	}

	public SwiftAmt GetSignedAmount(Int32 nDEG, Int32 nGD)
	{
		// The credit/debit flag sits two GDs after the amount, with the currency in between; its
		// absence means no amount at all.
		String sC_D = this.GetStringElement(nDEG, nGD + 2); // Get credit/debit flag first.
		if (sC_D == null)
			return SwiftAmt.NullAmt;

		if (sC_D != "C" && sC_D != "D")
			throw new FormatException("Credit/Debit flag is not 'C' or 'D'.");

		// Fine.  Get amount into a signed decimal value for exact arithmetic:
		Decimal nAmt = this.GetDecimalElement(nDEG, nGD);
		if (sC_D == "D")
			nAmt = -nAmt;

		// Get currency...
		String sCurrency = this.GetStringElement(nDEG, nGD + 1);

		if (String.IsNullOrEmpty(sCurrency))
			throw new FormatException("Mandatory Currency is empty.");

		return new SwiftAmt(nAmt, sCurrency);
	}

	/// <summary>Given an optional DEG and a mandatory GD, create SwiftAmt output.</summary>
	public void SetAmount(Int32 nDEG, Int32 nGD, // Optional DEG, GD by convention...
		SwiftAmt aAmt)
	{
		// Amount and currency occupy two consecutive GDs, matching GetAmount.
		this.SetDecimalElement(nDEG, nGD, aAmt.Value);
		this.SetStringElement(nDEG, nGD + 1, aAmt.Currency);
	}

	/// <summary>Given a DEG with context of account-typed element, parse account
	/// information from the current FinSegment. Return null if no account
	/// is present within the indicated DEG data region.</summary>
	public FinAcct GetAccount(
		Int32 nDEG, 
		Boolean fWithSubAcctCharacteristic // True iff the DEG holds a sub account characteristic in its second GD.
	)
	{
		FinAcct aAcct = null;

		String sAcctNo;
		String sSubAcctChar;
		String sBankCode;
		String sCountryCode;

		if (fWithSubAcctCharacteristic)
		{
			sAcctNo = this.GetStringElement(nDEG, 1);
			sSubAcctChar = this.GetStringElement(nDEG, 2);
			sCountryCode = this.GetStringElement(nDEG, 3);
			sBankCode = this.GetStringElement(nDEG, 4);
		}
		else // !fWithSubAcctCharacteristic
		{
			sAcctNo = this.GetStringElement(nDEG, 1);
			sSubAcctChar = null;
			sCountryCode = this.GetStringElement(nDEG, 2);
			sBankCode = this.GetStringElement(nDEG, 3);
		}

		// Any single present field is enough to produce an account; all four absent means no
		// account.
		if (sAcctNo != null || sSubAcctChar != null || sCountryCode != null || sBankCode != null)
		{
			// There was data present at DEG; parse it into an FinAcct object:
			aAcct = new FinAcct(sAcctNo, sCountryCode, sBankCode);
			aAcct.SubAcctCharacteristic = sSubAcctChar;
		}

		return aAcct;
	}

	public void SetAccount(
		Int32 nDEG,
		Boolean fWithSubAcctCharacteristic, // True iff the DEG holds a sub account characteristic in its second GD.
		FinAcct aAcct
	)
	{
		if (aAcct == null) // Not allowed here...
			throw new ArgumentNullException();

		this.SetStringElement(nDEG, 1, aAcct.AcctNo);

		if (fWithSubAcctCharacteristic)
		{
			if (aAcct.SubAcctCharacteristic != null)
				this.SetStringElement(nDEG, 2, aAcct.SubAcctCharacteristic);
			this.SetStringElement(nDEG, 3, aAcct.CountryCode);
			this.SetStringElement(nDEG, 4, aAcct.BankCode);
		}
		else // !fWithSubAcctCharacteristic
		{
			this.SetStringElement(nDEG, 2, aAcct.CountryCode);
			this.SetStringElement(nDEG, 3, aAcct.BankCode);
		}
	}

	/// <summary>Given a DEG and a GD, parse international account information from current FinSegment.</summary>
	public FinAcct GetIntlAccount(Int32 nDEG, Int32 nGD)
	{
		FinAcct aAcct = new FinAcct();

		// Six consecutive GDs are read in fixed order: IBAN, BIC, account, sub-account, country,
		// bank code.
		aAcct.IBAN = this.GetStringElement(nDEG, nGD++);
		aAcct.BIC = this.GetStringElement(nDEG, nGD++);
		aAcct.AcctNo = this.GetStringElement(nDEG, nGD++);
		aAcct.SubAcctCharacteristic = this.GetStringElement(nDEG, nGD++);
		aAcct.CountryCode = this.GetStringElement(nDEG, nGD++);
		aAcct.BankCode = this.GetStringElement(nDEG, nGD++);

		// An account is returned only if it has an IBAN or an account number; BIC or bank code
		// alone yields null.
		if (aAcct.IBAN != null || aAcct.AcctNo != null)
			return aAcct;
		return null;
	}

	public void SetIntlAccount(
		Int32 nDEG,
		Int32 nGD,
		FinAcct aAcct,
		Boolean fDomesticAcctAllowed // If false, only IBAN and BIC are written.
	)
	{
		if (aAcct.IBAN != null)
			this.SetStringElement(nDEG, nGD, aAcct.IBAN);
		// The GD advances even when a field is skipped, so later fields keep their fixed slots.
		nGD++;

		if (aAcct.BIC != null)
			this.SetStringElement(nDEG, nGD, aAcct.BIC);
		nGD++;

		if (fDomesticAcctAllowed)
		{
			if (aAcct.AcctNo != null)
				this.SetStringElement(nDEG, nGD, aAcct.AcctNo);
			nGD++;

			if (aAcct.SubAcctCharacteristic != null)
				this.SetStringElement(nDEG, nGD, aAcct.SubAcctCharacteristic);
			nGD++;

			if (aAcct.CountryCode != null)
				this.SetStringElement(nDEG, nGD, aAcct.CountryCode);
			nGD++;

			if (aAcct.BankCode != null)
				this.SetStringElement(nDEG, nGD, aAcct.BankCode);
		}
	}

	/// <summary>Get balance from the DEG and succeeding GD data elements for
	/// up to five GD elements: One credit/debit type, one mandatory decimal for
	/// the balance with implied comma, one mandatory currency string, and
	/// mandatory and optional data elements for date and time.</summary>
	/// <param name="nDEG">Data Element Group for FIRST GD.</param>
	/// <param name="nGD">Group Data offset for FIRST GD.</param>
	public SwiftBalance GetBalance(Int32 nDEG, Int32 nGD = 1)
	{
		// Layout from nGD: flag, amount, currency, date, optional time. A missing flag means no
		// balance.
		String sC_D = this.GetStringElement(nDEG, nGD); // Get credit/debit flag first.
		if (sC_D == null)
			return null;

		Decimal nAmt = this.GetDecimalElement(nDEG, nGD + 1);
		// Any flag other than "D" counts as credit here; unlike GetSignedAmount, no check is made.
		if (sC_D == "D")
			nAmt = -nAmt;

		// Amount, currency and date; the time is optional...
		SwiftBalance aBalance = new SwiftBalance(nAmt, this.GetStringElement(nDEG, nGD + 2), this.GetDateElement(nDEG, nGD + 3));
		if (this.ElementExists(nDEG, nGD + 4))
			aBalance.Time = this.GetTimeElement(nDEG, nGD + 4);

		return aBalance;
	}

	/// <summary>Given a DEG with context of a timestamp, parse date and time from pertinent
	/// positions in the current FinSegment, and return same as a DateTime.</summary>
	public DateTime GetTimestamp(Int32 nDEG, Int32 nGD = 1)
	{
		// Normalize timestamp into only DateTime...
		SwiftDate aDate = this.GetDateElement(nDEG, nGD);
		SwiftTime aTime = this.GetTimeElement(nDEG, nGD + 1);
		// A missing date or time reads as a default-constructed value and is combined as is.
		return aTime.AddTime(aDate.ToDateTime());
	}

	/// <summary>Given a DEG with context of a timestamp, write the timestamp DateTime to
	/// that DEG if not DateTime.MinValue in the current FinSegment; if timestamp has no time, omit the
	/// time element.</summary>
	public void SetTimestamp(Int32 nDEG, Int32 nGD, DateTime tTimestamp)
	{
		// DateTime.MinValue is treated as no timestamp and writes nothing.
		if (tTimestamp != DateTime.MinValue)
		{
			this.SetDateElement(nDEG, nGD, new SwiftDate(tTimestamp));

			// A time of exactly midnight is indistinguishable from no time, so midnight is never
			// written.
			if (tTimestamp.TimeOfDay != TimeSpan.Zero)
				this.SetTimeElement(nDEG, nGD + 1, new SwiftTime(tTimestamp));
		}
	}

	/// <summary>Return True iff a data element is present at the position indicated.</summary> 
	public Boolean ElementExists(Int32 nDEG, Int32 nGD)
	{
		if (nDEG <= 0 || nGD <= 0)
			throw new ArgumentOutOfRangeException();

		return (_Find(nDEG, nGD) != null);
	}

	/// <summary>Searches for an element matching the desired position using binary search. If found,
	/// sets nIndex to the index of the found element and returns true. If not found, sets nIndex to
	/// the index where the sought element should be and returns false.</summary>
	/// <param name="aSoughtDE">The element sought.</param>
	/// <param name="nIndex">Upon return: The index of a found element (true), or
	/// else the index such that a new element inserted at nIndex would maintain the collection
	/// in proper sorted order (false).</param>
	/// <returns>True iff element sought was found; False iff not.</returns>
	private Boolean _Locate(FinDataElement aSoughtDE, out Int32 nIndex)
	{
		// Returns 1) the index of the found element if found, or 2) if not found,
		// the bitwise complement of the index which preserves the positional order.
		nIndex = m_vaDataElement.BinarySearch(0, m_vaDataElement.Count, aSoughtDE, (IComparer<FinDataElement>)FinPositionComparer.Singleton);

		if (nIndex < 0) // Not found, index is bitwise complement which places the sought item at proper
		{
			// BinarySearch returns the complement of the insertion point when not found.
			nIndex = ~nIndex;// ... positional order...
			return false;
		}
		return true;
	}

	/// <summary>Searches for an element matching the desired position using binary search. If found,
	/// sets nIndex to the index of the found element and returns true. If not found, sets nIndex to
	/// the index where the sought element should be and returns false.</summary>
	/// <param name="nDEG">The DEG for the target element.</param>
	/// <param name="nGD">The GD for the target element.</param>
	/// <param name="nIndex">Upon return: The index of a found element (true), or
	/// else the index such that a new element inserted at nIndex would maintain the collection
	/// in proper sorted order (false).</param>
	/// <returns>True iff element sought was found; False iff not.</returns>
	private Boolean _Locate(Int32 nDEG, Int32 nGD, out Int32 nIndex)
	{
		// Create a dummy FinDataElement which is good enough for sort comparisons...
		FinDataElement dePos = new FinDataElement();
		dePos.SetPos(nDEG, nGD);

		return _Locate(dePos, out nIndex); // This will not actually modify this dummy item.
	}

	private FinDataElement _Find(Int32 nDEG, Int32 nGD)
	{
		FinDataElement aDE = null;
		Int32 nIndex;

		if (_Locate(nDEG, nGD, out nIndex))
			aDE = m_vaDataElement[nIndex];

		return aDE;
	}

	private void _Insert(FinDataElement aDE)
	{
		Int32 nIndex;

		if (_Locate(aDE, out nIndex))
			// Found something with the desired FinDataElement position, so replace it with the new content.
			m_vaDataElement[nIndex] = aDE;
		else // !found
			// Make a home for the new content...
			m_vaDataElement.Insert(nIndex, aDE);
	}

	private void _AddStringElement(String sElementData, Int32 nDEG, Int32 nGD)
	{
		FinDataElement aDE = new FinDataElement(sElementData);
		aDE.SetPos(nDEG, nGD);
		// Appends without searching, because the scanner delivers elements in ascending position
		// order.
		m_vaDataElement.Add(aDE);
	}

	private void _AddBinaryElement(Byte[] vbSegmentBytes, Int32 nOffset, Int32 nLength, Int32 nDEG, Int32 nGD)
	{
		FinDataElement aDE = new FinDataElement(vbSegmentBytes, nOffset, nLength);
		aDE.SetPos(nDEG, nGD);
		m_vaDataElement.Add(aDE);
	}

}

}
