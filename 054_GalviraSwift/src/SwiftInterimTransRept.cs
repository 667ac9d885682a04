using System;
using System.IO;

namespace Galvira.Swift
{
/// <summary>Represents a Swift MT942 Interim Transaction Report (statement).</summary>
/// <remarks>
///   <para>
///   An <c>SwiftInterimTransRept</c> defines the format of the interim transaction
///   report, which an account-servicing institution provides to an account owner
///   so that the account owner may have needed information about entries to their
///   account as soon as possible on the entry day. Intermediate advices are sent
///   separately from the end-of-day statement.
///   </para>
/// </remarks>
public sealed class SwiftInterimTransRept : Swift9xxBase
	{
	/// <summary>Intialize a new <c>SwiftInterimTransReport</c></summary>
	/// <param name="sAccountIdentification"><see cref="SwiftBase.AccountIdentification"/></param>
	/// <param name="sAccountCurrency">Currency of the account</param>
	/// <exception cref="System.ArgumentException">The currency is invalid.</exception>
	public SwiftInterimTransRept(string sAccountIdentification, string sAccountCurrency)
		{
		// Both arguments are required because the currency is copied into all four zero amounts
		// below, so every amount starts in the account currency.
		if (sAccountIdentification == null || sAccountCurrency == null)
			throw new ArgumentNullException();

		// Automatically set TRN to STARTDISP (see :20: TRN, MT942)
		TransactionReference = "STARTDISP";

		// Account
		AccountIdentification = sAccountIdentification;
		
		m_tDebitFloorLimit = new SwiftAmt(0, sAccountCurrency);
		m_tCreditFloorLimit = new SwiftAmt(0, sAccountCurrency);
		// Local time, so that WriteMT942 writes this machine's UTC offset into :13D: unless the
		// caller sets DateTime.
		m_tDateTime = DateTime.Now;
		m_tSumOfDebitEntries = new SwiftAmt(0, sAccountCurrency);
		m_tSumOfCreditEntries = new SwiftAmt(0, sAccountCurrency);
		}

	/// <summary>
	/// Used only by ReadMT942. The amount fields stay null until ReadMessage fills them from the
	/// fields it parses.
	/// </summary>
	private SwiftInterimTransRept()
		{
		}

	/// <summary>Sets/gets the debit floor limit.</summary>
	/// <remarks>
	/// <para>Defines the total amount that a debit entry must exceed in order to
	/// be reported in the Interim Transaction Report message.</para>
	/// <para>Note: Currency is part of SwiftAmt.</para>
	/// <para>Tag :34F: MT942 (inclusive debit floor limit below).</para>
	/// </remarks>
	public SwiftAmt DebitFloorLimit
		{
		get
			{
			return m_tDebitFloorLimit;
			}
		set
			{
			m_tDebitFloorLimit = value;
			}
		}

	/// <summary>Sets/gets the credit floor limit.</summary>
	/// <remarks>
	/// <para>Defines the total amount that a credit entry must exceed in order to
	/// be reported in the Interim Transaction Report message.</para>
	/// <para>Note: Currency is part of SwiftAmt.</para>
	/// <para>Tag :34F: MT942 (inclusive credit floor limit below).</para>
	/// </remarks>
	public SwiftAmt CreditFloorLimit
		{
		get
			{
			return m_tCreditFloorLimit;
			}
		set
			{
			m_tCreditFloorLimit = value;
			}
		}

	/// <summary>Sets/gets the date and time.</summary>
	/// <remarks>
	/// <para>Date and time when the transaction report was made up by the sender.</para>
	/// <para>Tag :13D: MT942.</para>
	/// <para>Note: The field is written with a UTC offset (+HHMM or -HHMM)
	/// following HHMM (e.g. +0200 or -0600).</para>
	/// </remarks>
	public DateTime DateTime
		{
		get
			{
			return m_tDateTime;
			}
		set
			{
			m_tDateTime = value;
			}
		}

	/// <summary>Sets/gets the number of debit entries.</summary>
	/// <remarks>
	/// <para>Total number of debit entries in the statement.</para>
	/// <para>Tag :90D: MT942.</para>
	/// </remarks>
	public int NumberOfDebitEntries
		{
		get
			{
			return m_nNumberOfDebitEntries;
			}
		set
			{
			m_nNumberOfDebitEntries = value;
			}
		}

	/// <summary>Sets/gets the sum of debit entries.</summary>
	/// <remarks>
	/// <para>Combined total of all debit entries (excluding any floor limit advice).</para>
	/// <para>Tag :90D: MT942.</para>
	/// </remarks>
	public SwiftAmt SumOfDebitEntries
		{
		get
			{
			return m_tSumOfDebitEntries;
			}
		set
			{
			m_tSumOfDebitEntries = value;
			}
		}

	/// <summary>Sets/gets the number of credit entries.</summary>
	/// <remarks>
	/// <para>Total number of credit entries in the statement.</para>
	/// <para>Tag :90C: MT942.</para>
	/// </remarks>
	public int NumberOfCreditEntries
		{
		get
			{
			return m_nNumberOfCreditEntries;
			}
		set
			{
			m_nNumberOfCreditEntries = value;
			}
		}

	/// <summary>Sets/gets the sum of credit entries.</summary>
	/// <remarks>
	/// <para>Combined total of all credit entries (excluding any floor limit advice).</para>
	/// <para>Tag :90C: MT942.</para>
	/// </remarks>
	public SwiftAmt SumOfCreditEntries
		{
		get
			{
			return m_tSumOfCreditEntries;
			}
		set
			{
			m_tSumOfCreditEntries = value;
			}
		}

	/// <summary>Load a <c>SwiftInterimTransRept</c> from file</summary>
	/// <param name="sFilename">Filename of a Swift file</param>
	/// <returns><c>SwiftInterimTransRept</c> if successful, otherwise <c>null</c>.</returns>
	/// <exception cref="System.IO.IOException">General input/output error (<c>Message</c> specifies the reason)</exception>
	/// <exception cref="System.IO.DirectoryNotFoundException">The specified path is invalid (e.g. the drive is not mapped).</exception>
	/// <exception cref="System.IO.FileNotFoundException">The file cannot be found.</exception>
	/// <exception cref="System.IO.PathTooLongException">The file name, directory name, or volume label syntax is incorrect or too long.</exception>
	/// <exception cref="System.ArgumentException">The file contains a malformed message.</exception>
	public static SwiftInterimTransRept Load(string sFilename)
		{
		if (sFilename == null)
			throw new ArgumentNullException();
		// FileShare.Read lets other readers open the file at the same time but blocks writers
		// while it is being parsed.
		using (FileStream aStream = new FileStream(sFilename, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
			SwiftReader aSwiftReader = new SwiftReader(aStream, SwiftOptions.MaxTolerance);
			SwiftStatementReader aStatementReader = new SwiftStatementReader(aSwiftReader, 942);
			// A file may hold several MT942 messages. fAll = true reads every one of them into
			// this single instance.
			return ReadMT942(aStatementReader, true);
			}
		}

	/// <summary>Save a <c>SwiftInterimTransRept</c> to file</summary>
	/// <param name="sFilename">Filename of a Swift file</param>
	/// <exception cref="System.IO.IOException">General input/output error (<c>Message</c> specifies the reason)</exception>
	/// <exception cref="System.IO.DirectoryNotFoundException">The specified path is invalid (e.g. the drive is not mapped).</exception>
	/// <exception cref="System.IO.FileNotFoundException">The file cannot be found.</exception>
	/// <exception cref="System.IO.PathTooLongException">The file name, directory name, or volume label syntax is incorrect or too long.</exception>
	public void Save(string sFilename)
		{
		if (sFilename == null)
			throw new ArgumentNullException();
		using (SwiftWriter aSwiftWriter = new SwiftWriter(sFilename, SwiftOptions.Default))
			WriteMT942(aSwiftWriter);
		}

	/// <summary>Read a <c>SwiftInterimTransRept</c> from block sequence 4 (text block) of a Swift message.</summary>
	/// <param name="nMT">MT (message type) of the Swift message as specified in block sequence 2 (field <c>MessageType</c>).</param>
	/// <param name="aSwiftReader"><c>SwiftReader</c> over the Swift message as returned by field <c>Message</c></param>
	/// <returns><c>SwiftInterimTransRept</c> if successful, otherwise <c>null</c>.</returns>
	/// <exception cref="System.ArgumentException">
	/// <paramref name="nMT"/> is not 942 or
	/// Block sequence 4 (text block) of the Swift message prepared by <paramref name="aSwiftReader"/> is malformed
	/// </exception>
	/// <exception cref="System.IO.InvalidDataException"><paramref name="aSwiftReader"/> is in error state</exception>
	/// <exception cref="System.ArgumentNullException">
	/// <paramref name="aSwiftReader"/> or <paramref name="aSwiftReader"/> field <c>Message</c> is null
	/// </exception>
	/// <exception cref="System.IO.IOException">Error accessing the Swift input stream</exception>
	public static SwiftInterimTransRept Read(int nMT, SwiftReader aSwiftReader)
		{
		// Only MT942 is accepted, because the statement reader is built for the type passed in
		// here.
		if (nMT != 942)
			throw new ArgumentException();
		if (aSwiftReader == null)
			throw new ArgumentNullException();
		SwiftStatementReader aStatementReader = new SwiftStatementReader(aSwiftReader, nMT);
		// Only the first message is read from a message obtained through SwiftReader.
		return ReadMT942(aStatementReader, false);
		}

	/// <summary>Read a <c>SwiftInterimTransRept</c> from block sequence 4 (text block) of a Swift message.</summary>
	/// <param name="aStatementReader">
	/// <see cref="SwiftStatementReader"/> instance obtained from an instance of
	/// <see cref="SwiftReader"/> over the Swift message to be read
	/// </param>
	/// <param name="fAll">
	/// <c>true</c> if <paramref name="aStatementReader"/> shall read all messages from the
	/// Swift input stream, otherwise <c>false</c> to read only the first message.
	/// </param>
	/// <returns><see cref="SwiftInterimTransRept"/> instance if successful, otherwise <c>null</c>.</returns>
	/// <exception cref="System.ArgumentException">
	/// Block sequence 4 (text block) of the Swift message prepared by <paramref name="aStatementReader"/> is malformed
	/// </exception>
	/// <exception cref="System.IO.InvalidDataException"><paramref name="aStatementReader"/> is in error state</exception>
	/// <exception cref="System.ArgumentNullException"><paramref name="aStatementReader"/> is null</exception>
	/// <exception cref="System.IO.IOException">Error accessing the Swift input stream</exception>
	public static SwiftInterimTransRept ReadMT942(SwiftStatementReader aStatementReader, bool fAll)
		{
		// Create new instance
		if (aStatementReader == null)
			throw new ArgumentNullException();
		// The first message must parse, otherwise null is returned. Later messages are optional
		// and stop the loop when ReadMessage returns false.
		SwiftInterimTransRept aITR = new SwiftInterimTransRept();
		// Read first message (mandatory!)
		if (!aITR.ReadMessage(aStatementReader))
			return null;
		// Read further messages
		if (fAll)
			{
			// The loop has no body because each ReadMessage call adds its fields to aITR as a side
			// effect.
			while (aITR.ReadMessage(aStatementReader))
				{
				}
			}
		// Done
		return aITR;
		}

	/// <summary>Create block sequence 4 (text block) of a Swift message to contain a <c>SwiftInterimTransRept</c>.</summary>
	/// <param name="aSwiftWriter">
	/// <see cref="SwiftWriter"/> instance to use to write a Swift message into an
	/// internal MemoryStream instance.
	/// </param>
	/// <exception cref="System.ArgumentException">
	/// Any of the <see cref="SwiftStatementLine"/> instances is malformed.<br/>
	/// </exception>
	/// <exception cref="System.IO.InvalidDataException"><paramref name="aSwiftWriter"/> is in error state</exception>
	/// <exception cref="System.ArgumentNullException"><paramref name="aSwiftWriter"/> is null</exception>
	/// <exception cref="System.IO.IOException">Error accessing the Swift output stream</exception>
	public void WriteMT942(SwiftWriter aSwiftWriter)
		{
		// Write prolog
		WriteProlog(aSwiftWriter, "28C");

		// Write floor limits
		if (m_tDebitFloorLimit.Value != m_tCreditFloorLimit.Value)
			{
			// Only the values are compared, not the currencies. Different limits need a debit line
			// and then a credit line, in that order, because ParseField rejects any other order
			// when reading.
			aSwiftWriter.WriteField("34F", m_tDebitFloorLimit.Currency + "D" + SwiftAmt.Format(m_tDebitFloorLimit.Value));
			// The credit line must follow the debit line; the reader accepts a second :34F: only
			// after a 'D' one.
			aSwiftWriter.WriteField("34F", m_tCreditFloorLimit.Currency + "C" + SwiftAmt.Format(m_tCreditFloorLimit.Value));
			}
		else
			aSwiftWriter.WriteField("34F", m_tCreditFloorLimit.ToString());

		// Write date and time
		string sDateTime = m_tDateTime.ToString("yyMMddHHmmzzz");
		// "yyMMddHHmmzzz" gives 16 characters, e.g. "2403151430+02:00". Taking characters 0-12 and
		// 14-15 drops the colon and yields "2403151430+0200". The offset comes from the DateTime's
		// kind, so a UTC value yields "+0000".
		aSwiftWriter.WriteField("13D", sDateTime.Substring(0, 13) + sDateTime.Substring(14, 2));

		// Write statement lines
		WriteStatementLines(aSwiftWriter);

		// Write statement number/sum of debit entries
		if (m_nNumberOfDebitEntries > 0)
			aSwiftWriter.WriteField("90D", m_nNumberOfDebitEntries.ToString() + m_tSumOfDebitEntries.ToString());

		// Write statement number/sum of credit entries
		if (m_nNumberOfCreditEntries > 0)
			aSwiftWriter.WriteField("90C", m_nNumberOfCreditEntries.ToString() + m_tSumOfCreditEntries.ToString());

		// Write epilog
		WriteEpilog(aSwiftWriter);
		}

	/// <summary>Add a statement line as debit entry or credit entry to the interim transaction report</summary>
	/// <param name="aStatementLine">The statement line to add.</param>
	/// <exception cref="System.ArgumentNullException"><paramref name="aStatementLine"/> is null</exception>
	public void AddStatementLine(SwiftStatementLine aStatementLine)
		{
		// The line is inserted before the totals change, so the count and sum always include every
		// inserted line.
		if (aStatementLine == null)
			throw new ArgumentNullException();
		Insert(aStatementLine);
		if (aStatementLine.IsDebit)
			{
			++m_nNumberOfDebitEntries;
			if (m_tSumOfDebitEntries.IsNull)
				m_tSumOfDebitEntries = new SwiftAmt(0, m_tDebitFloorLimit.Currency);
			// The running sum keeps the currency it was created with; the line's own currency is
			// not checked or applied. Example: sum 100.00 plus line 25.50 gives 125.50.
			m_tSumOfDebitEntries = new SwiftAmt(m_tSumOfDebitEntries.Value + aStatementLine.Value, m_tSumOfDebitEntries.Currency);
			}
		else
			{
			// Any line that is not a debit is counted as a credit, including reversal marks that
			// IsDebit does not report.
			++m_nNumberOfCreditEntries;
			if (m_tSumOfCreditEntries.IsNull)
				m_tSumOfCreditEntries = new SwiftAmt(0, m_tCreditFloorLimit.Currency);
			m_tSumOfCreditEntries = new SwiftAmt(m_tSumOfCreditEntries.Value + aStatementLine.Value, m_tSumOfCreditEntries.Currency);
			}
		}

	// implements Swift9xxBase
	protected override void ParseField(SwiftStatementReaderState nState, SwiftField aField)
		{
		switch (nState)
			{
		// Floor limit 1 :34F: (MT942)
		case SwiftStatementReaderState.FloorLmtInd1 : 
			// The mark is stored in a field because the second :34F: must be checked against it in
			// FloorLmtInd2.
			SwiftAmt aFloorLmt1 = _ParseFloorLmt(aField, out m_chFirstCreditDebitMark);
			// With a 'D' mark only the debit limit is set. The credit limit is expected from the
			// following :34F:.
			if (m_chFirstCreditDebitMark == 'D')
				{
				m_tDebitFloorLimit = aFloorLmt1;
				}
			else
				{
				// not a debit floor limit: it applies to both debit and credit entries
				m_tDebitFloorLimit = aFloorLmt1;
				// The same instance is shared by both limits. This is harmless only as long as
				// SwiftAmt values are not changed in place.
				m_tCreditFloorLimit = aFloorLmt1;
				}
			break;

		// Floor limit 2 :34F: (MT942)
		case SwiftStatementReaderState.FloorLmtInd2 : 
			SwiftAmt aFloorLmt2 = _ParseFloorLmt(aField, out m_chSecondCreditDebitMark);
			// A second floor limit is valid only as the credit part after a debit part. The pairs
			// D/D, C/C and no mark followed by C are rejected.
			if (m_chFirstCreditDebitMark != 'D' || 
				m_chSecondCreditDebitMark != 'C')
				throw new SwiftException(SwiftExceptionCode.UnexpectedFieldContent, aField);
			m_tCreditFloorLimit = aFloorLmt2;
			break;

		// Date time info :13D: (MT942)
		case SwiftStatementReaderState.DateTimeInd :
			// Date and Time: YYMMDDHHMM followed by an optional sign and time
			// difference (+HHMM or -HHMM) to UTC.
			m_tDateTime = _ParseDateTimeInd(aField);
			break;

		// Number and sum of debit entries :90D: (MT942)
		case SwiftStatementReaderState.NumSumDebEntries :
			// The count comes back through the out parameter and is added to the field, so a
			// missing count adds 0.
			int nDebEntries;
			SwiftAmt aSumDeb = _ParseNumSumEntries(aField, out nDebEntries);
			m_nNumberOfDebitEntries += nDebEntries;
			m_tSumOfDebitEntries = m_tSumOfDebitEntries.IsNull ? aSumDeb : new SwiftAmt(m_tSumOfDebitEntries.Value + aSumDeb.Value, m_tSumOfDebitEntries.Currency);
			break;

		// Number and sum of credit entries :90C: (MT942)
		case SwiftStatementReaderState.NumSumCredEntries :
			int nCredEntries;
			SwiftAmt aSumCred = _ParseNumSumEntries(aField, out nCredEntries);
			m_nNumberOfCreditEntries += nCredEntries;
			m_tSumOfCreditEntries = m_tSumOfCreditEntries.IsNull ? aSumCred : new SwiftAmt(m_tSumOfCreditEntries.Value + aSumCred.Value, m_tSumOfCreditEntries.Currency);
			break;
			}
		}

	/// <summary>Parses a tag 34F.</summary>
	/// <param name="aField34F">The tag 34F.</param>
	/// <param name="chCreditDebitMark">The marker C for credit or D for debit.</param>
	/// <returns>An <c>SwiftAmt</c> which was contained in the tag content value.</returns>
	/// <exception cref="SwiftException">
	/// A subfield validation error. 
	/// </exception>
	SwiftAmt _ParseFloorLmt(SwiftField aField34F, out char chCreditDebitMark)
		{
		int iPos = 0;
		// The currency is the first 3 letters. The next character decides whether a debit/credit
		// mark follows.
		string sCurrency = aField34F.Subfield(ref iPos, 3, SwiftCharsets.Alpha, SwiftSubfieldFlags.FixedLength);
		char ch = aField34F.Content[iPos];

		switch (ch)
			{
			// '-' and '+' are taken as synonyms for D and C and are stored normalised to 'D' and
			// 'C'.
			case '-' :
			case 'D' :
				iPos++;
				chCreditDebitMark = 'D';
				break;

			case '+' :
			case 'C' :
				iPos++;
				chCreditDebitMark = 'C';
				break;

			default:
				// A digit means no mark is present. The position is not advanced, so the digit
				// starts the amount, and '\0' makes the field apply to both sides.
				if (ch >= '0' && ch <= '9')
					chCreditDebitMark = '\0';
				else
					{
					// Any other non-digit is consumed and kept as the mark. FloorLmtInd1 then
					// treats it as a shared limit, and FloorLmtInd2 rejects it.
					iPos++;
					chCreditDebitMark = ch;
					}
				break;
			}

		// The amount is up to 15 characters of the decimal charset, with no fixed length.
		string sAmount = aField34F.Subfield(ref iPos, 15, 
			SwiftCharsets.Decimal, SwiftSubfieldFlags.None);
		return new SwiftAmt(sAmount, sCurrency);
		}

	DateTime _ParseDateTimeInd(SwiftField aField13D)
		{
		int iPos = 0;
		// Special: 6!n (no formatting required)
		string sDate = aField13D.Subfield(ref iPos, 6, SwiftCharsets.Numeric, SwiftSubfieldFlags.FixedLength);
		// Special: 4!n (no formatting required)
		string sTime = aField13D.Subfield(ref iPos, 4, SwiftCharsets.Numeric, SwiftSubfieldFlags.FixedLength);
		SwiftDate aDate = SwiftDate.Parse(sDate, SwiftDateFormat.SwiftDateYYMMDD);
		SwiftTime aTime = SwiftTime.Parse(sTime);
		// Unspecified kind: without an offset the time is returned as written, with no zone
		// conversion.
		DateTime tDateTime = new DateTime(aDate.Year, aDate.Month, aDate.Day, aTime.Hour, aTime.Minute, aTime.Second, DateTimeKind.Unspecified);
		// The offset is read only when a sign plus 4 digits (5 characters) remain. A shorter tail
		// is ignored without error.
		if (aField13D.Tag == "13D" && (iPos + 5) <= aField13D.ContentLength)
			{
			char chSign = aField13D.Content[iPos++];
			SwiftTime aTimeDifference = SwiftTime.Parse(aField13D.Subfield(ref iPos, 4, 
				SwiftCharsets.Numeric, SwiftSubfieldFlags.FixedLength));
			TimeSpan tTimeDifference;
			// A negative offset negates both hours and minutes, e.g. "-0530" gives -5h -30m rather
			// than -4h 30m.
			if (chSign == '+')
				tTimeDifference = new TimeSpan(aTimeDifference.Hour, aTimeDifference.Minute, 0);
			else if (chSign == '-')
				tTimeDifference = new TimeSpan(-aTimeDifference.Hour, -aTimeDifference.Minute, 0);
			else
				throw new SwiftException(SwiftExceptionCode.MalformedFieldContent, aField13D);
			// Example: "2403151430+0200" is 12:30 UTC, which is then converted to this machine's
			// local time. The result therefore depends on the host zone.
			DateTimeOffset tWithUTCOffset = new DateTimeOffset(tDateTime, tTimeDifference);
			tDateTime = tWithUTCOffset.UtcDateTime.ToLocalTime();
			}
		return tDateTime;
		}

	SwiftAmt _ParseNumSumEntries(SwiftField aField90, out int nNum)
		{
		int iPos = 0;
		// The count is optional, up to 5 digits, so Int32.Parse cannot overflow. Int32.Parse drops
		// leading zeros, e.g. "00012" gives 12.
		string sNumberOfEntries = aField90.Subfield(ref iPos, 5, SwiftCharsets.Numeric, SwiftSubfieldFlags.Optional);
		string sCurrency = aField90.Subfield(ref iPos, 3, SwiftCharsets.Alpha, SwiftSubfieldFlags.FixedLength);
		string sAmount = aField90.Subfield(ref iPos, 15, 
			SwiftCharsets.Decimal, SwiftSubfieldFlags.None);

		// Strip any leading zeroes
		if (sNumberOfEntries != null && sNumberOfEntries != "")
			nNum = Int32.Parse(sNumberOfEntries);
		else
			nNum = 0;

		return new SwiftAmt(sAmount, sCurrency);
		}

	SwiftAmt m_tDebitFloorLimit;
	SwiftAmt m_tCreditFloorLimit;
	DateTime m_tDateTime;
	int m_nNumberOfDebitEntries;
	SwiftAmt m_tSumOfDebitEntries;
	int m_nNumberOfCreditEntries;
	SwiftAmt m_tSumOfCreditEntries;
	/// <summary>
	/// Kept across calls so FloorLmtInd2 can check the order of the two :34F: fields.
	/// </summary>
	char m_chFirstCreditDebitMark;
	char m_chSecondCreditDebitMark;

	} // End class SwiftInterimTransRept
} // End namespace Galvira.Swift
