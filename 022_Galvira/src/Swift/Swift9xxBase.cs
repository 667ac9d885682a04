/*
 * Holds one parsed MT940/942-style statement message: transaction and related references, account
 * identification, statement and sequence numbers, and a list of statement lines kept in entry-date
 * order. ReadAllMessages creates one message object per MT from a SwiftStatementReader and calls
 * ReadMessage on each until the reader runs out. ReadMessage copies header fields into the private
 * state and sends each statement line through Insert. Subclasses see every field through
 * OnProcessField and can write output with WriteProlog followed by WriteStatementLines. The
 * property setters enforce tag limits on values set by callers, while ReadMessage stores parsed
 * content directly.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

namespace Galvira.Swift
{
	public class Swift9xxBase : IEnumerable, IComparable
	{
		/// <summary>
		/// Message type taken from the reader during ReadMessage; stays 0 until the reader reports
		/// a value that is neither 0 nor 999.
		/// </summary>
		private int m_nMT;
		private string m_sTransactionReference;
		private string m_sRelatedReference;
		private string m_sAccountIdentification;
		private int m_nStatementNumber;
		private int m_nSequenceNumber;
		/// <summary>
		/// Parsed form of m_sAccountIdentification, rebuilt whenever the identification is set;
		/// null when the identification is null or empty.
		/// </summary>
		private SwiftAcct m_aAcct;

		/// <summary>
		/// Ordered by Insert: dated lines are placed by binary search on entry date, undated lines
		/// are appended.
		/// </summary>
		private List<SwiftStatementLine> m_vaStatementLines = new List<SwiftStatementLine>();

		// MT

		public int MT
		{ get { return m_nMT; } }

		// TransactionReference

		public string TransactionReference
		{
			get { return m_sTransactionReference; }

			set
			{
				if (value != null && !_IsValidReference(value))
					throw new ArgumentOutOfRangeException();

				m_sTransactionReference = value;
			}
		}

		// RelatedReference

		public string RelatedReference
		{
			get { return m_sRelatedReference; }

			set
			{
				if (value != null && !_IsValidReference(value))
					throw new ArgumentOutOfRangeException();

				m_sRelatedReference = value;
			}
		}

		// AccountIdentification

		public string AccountIdentification
		{
			get { return m_sAccountIdentification; }

			set
			{
				// Null is allowed and clears the account; a non-null value must fit tag 25, at
				// most 35 characters, all in the SWIFT charset.
				if (value != null)
				{
					// Tag 25: max 35 chars

					if (value.Length > 35 || !SwiftCharset.IsSwift(value))
						throw new ArgumentOutOfRangeException();
				}

				m_sAccountIdentification = value;
				// Empty and null both leave Account null, because the SwiftAcct constructor
				// rejects an empty identification.
				m_aAcct = string.IsNullOrEmpty(value) ? null : new SwiftAcct(value);
			}
		}

		public SwiftAcct Account
		{ get { return m_aAcct; } }

		public string AccountIBAN
		{
			// Each of these getters returns null when no account is set, otherwise the part
			// SwiftAcct extracted from the identification.
			get { return m_aAcct == null ? null : m_aAcct.IBAN; }
		}

		public string AccountBIC
		{
			get { return m_aAcct == null ? null : m_aAcct.BIC; }
		}

		public string AccountBankCode
		{
			get { return m_aAcct == null ? null : m_aAcct.BankCode; }
		}

		public string AccountNumber
		{
			get { return m_aAcct == null ? null : m_aAcct.AccountNumber; }
		}

		public string AccountCurrency
		{
			get { return m_aAcct == null ? null : m_aAcct.Currency; }
		}

		// StatementNumber

		public int StatementNumber
		{
			get { return m_nStatementNumber; }

			set
			{
				// Both numbers are limited to five digits, matching the 5!n subfields of tag 28C.
				if (value < 0 || value > 99999)
					throw new ArgumentOutOfRangeException();

				m_nStatementNumber = value;
			}
		}

		// SequenceNumber

		public int SequenceNumber
		{
			get { return m_nSequenceNumber; }

			set
			{
				if (value < 0 || value > 99999)
					throw new ArgumentOutOfRangeException();

				m_nSequenceNumber = value;
			}
		}

		// StatementLines

		public IList<SwiftStatementLine> StatementLines
		{ get { return m_vaStatementLines.AsReadOnly(); } }

		public int Count
		{ get { return m_vaStatementLines.Count; } }

		public SwiftStatementLine GetStatementLine(int i)
		{
			if (i < 0 || i >= m_vaStatementLines.Count)
				throw new ArgumentOutOfRangeException();

			return m_vaStatementLines[i];
		}

		public virtual void AddStatementLine(SwiftStatementLine aStatementLine)
		{
			// Virtual so subclasses can react to added lines; the base only places the line in
			// entry-date order.
			this.Insert(aStatementLine);
		}

		public int Insert(SwiftStatementLine aStatementLine)
		{
			// Insert the statement line sorted by EntryDate ascending.  (Where EntryDate is null, sorted by ValueDate time ascending)
			// Inserting statementlines must take precedence over appending to the statement

			if (aStatementLine == null)
				throw new ArgumentNullException();

			// Undated lines skip the search and go to the end; the returned index is their
			// position there.
			if (aStatementLine.EntryDate.IsNull)
				return ((IList)m_vaStatementLines).Add(aStatementLine);

			// A hit means a line with an equal entry date exists; the loop then walks past every
			// following line whose date is not later, so the new line lands after its equals and
			// lines with the same date keep their insertion order. With dates D1, D2, D2, D3, a
			// new D2 is inserted at index 3. A miss returns the complement of the insertion point.
			int i = m_vaStatementLines.BinarySearch(0, m_vaStatementLines.Count, aStatementLine, SwiftStatementLineEntryDateComparer.Singleton);
			if (i < 0)
				i = ~i;
			else
				while (i < m_vaStatementLines.Count && m_vaStatementLines[i].EntryDate <= aStatementLine.EntryDate)
					i++;

			m_vaStatementLines.Insert(i, aStatementLine);
			return i;
		}

		public IEnumerator GetEnumerator()
		{
			return m_vaStatementLines.GetEnumerator();
		}

		public int CompareTo(Object aObject)
		{
			// Throws InvalidCastException for other object types. Order is account identification
			// (skipped if either side has none), then the day of CreationDate, then statement
			// number, then sequence number. The base CreationDate is the current time, so two base
			// instances normally tie on that step.
			Swift9xxBase aBundle = (Swift9xxBase)aObject;

			int nResult = 0;

			if (this.AccountIdentification != null && aBundle.AccountIdentification != null)
				nResult = this.AccountIdentification.CompareTo(aBundle.AccountIdentification);

			if (nResult == 0)
				nResult = this.CreationDate.Date.CompareTo(aBundle.CreationDate.Date);

			if (nResult == 0)
				nResult = this.StatementNumber - aBundle.StatementNumber;

			if (nResult == 0)
				nResult = this.SequenceNumber - aBundle.SequenceNumber;

			return nResult;
		}

		public bool ReadMessage(SwiftStatementReader aStatementReader)
		{
			if (aStatementReader == null)
				throw new ArgumentNullException();

			try
			{
				// Reset so the MT recorded belongs to this message, not to one read earlier.
				m_nMT = 0;

				SwiftStatementReaderState nState = aStatementReader.State;

				// Skip leading material until the first real field; reaching end of stream here
				// means no further message exists.
				while (nState == SwiftStatementReaderState.Start || nState == SwiftStatementReaderState.NonSwiftInfo ||
					   nState == SwiftStatementReaderState.EndOfText)
				{
					nState = aStatementReader.ReadField();
				}

				if (nState == SwiftStatementReaderState.EndOfStream)
					return false;

				// Each pass handles the field the reader is on, then reads the next; the loop ends
				// only by returning at end of text or end of stream, or by an exception.
				while (true)		// intentional endless loop
				{
					SwiftField aField = aStatementReader.Field;

					switch (nState)
					{
						case SwiftStatementReaderState.TranRefNo:
							m_sTransactionReference = aField.Content;
							break;

						case SwiftStatementReaderState.RelRef:
							m_sRelatedReference = aField.Content;
							break;

						// Stored directly, bypassing the AccountIdentification setter's length and
						// charset check.
						case SwiftStatementReaderState.AcctId:
							m_sAccountIdentification = aField.Content;
							m_aAcct = new SwiftAcct(m_sAccountIdentification);
							break;

						case SwiftStatementReaderState.StmtNo:
							_SetStatementNumberField(aField);
							break;

						case SwiftStatementReaderState.StatementLine:
							// Inserting statementlines must take precedence over appending to the statement
							this.Insert(aStatementReader.StatementLine);
							break;
					}

					// Every field, including those handled above, is passed on to the subclass
					// hook.
					OnProcessField(nState, aField);

					// 999 is never taken as the message type, so a later field can still supply
					// the real MT.
					if (m_nMT == 0 && aStatementReader.MT != 999 &&  aStatementReader.MT != 0)
						m_nMT = aStatementReader.MT;

					nState = aStatementReader.ReadField();

					if (nState == SwiftStatementReaderState.EndOfText || nState == SwiftStatementReaderState.EndOfStream)
						return true;
				}
			}
			catch (FormatException e)
			{
				// Parse and range errors raised while handling fields are rewrapped as malformed
				// content, carrying the field the reader is on.
				throw new SwiftException(SwiftExceptionCode.MalformedFieldContent, aStatementReader.Field, 0, e);
			}
			catch (ArgumentOutOfRangeException e)
			{
				throw new SwiftException(SwiftExceptionCode.MalformedFieldContent, aStatementReader.Field, 0, e);
			}
		}

		// Static Methods --------------------------------------------------------------

		public static Swift9xxBase[] ReadAllMessages(SwiftStatementReader aStatementReader, int nMT)
		{
			if (aStatementReader == null)
				throw new ArgumentNullException();

			List<Swift9xxBase> aMessageList = new List<Swift9xxBase>();

			while (true)
			{
				Swift9xxBase aMessage;

				// A fresh object for each message; MT 999 is read as a plain statement. An unknown
				// MT throws before anything is read.
				switch (nMT)
				{
					case 940: aMessage = new SwiftStatement(); break;
					case 942: aMessage = new SwiftInterimTransRept(); break;
					case 999: aMessage = new SwiftStatement(); break;

					default : throw new ArgumentException("Unknown MT type");
				}

				// False means the reader reached end of stream before another message began, so
				// the empty object is dropped.
				if (!aMessage.ReadMessage(aStatementReader))
					break;

				aMessageList.Add(aMessage);
			}

			return aMessageList.ToArray();
		}

		public static Swift9xxBase[] ReadAllMessages(TextReader aTextReader, int nMT)
		{
			if (aTextReader == null)
				throw new ArgumentNullException();

			// Wraps the text in a SwiftReader with maximum tolerance; nMT goes both to the reader
			// and to the choice of message class.
			return Swift9xxBase.ReadAllMessages(new SwiftStatementReader(new SwiftReader(aTextReader, SwiftOptions.MaxTolerance), nMT), nMT);
		}

		public static Swift9xxBase[] ReadAllMessages(Stream aStream, int nMT)
		{
			if (aStream == null)
				throw new ArgumentNullException();

			return Swift9xxBase.ReadAllMessages(new SwiftStatementReader(new SwiftReader(aStream, SwiftOptions.MaxTolerance), nMT), nMT);
		}

		public static Swift9xxBase[] ReadAllMessages(string sFilename, int nMT)
		{
			if (sFilename == null)
				throw new ArgumentNullException();

			// Opened read-only while allowing other readers; the stream is closed once parsing
			// finishes or an exception escapes.
			using (FileStream aStream = new FileStream(sFilename, FileMode.Open, FileAccess.Read, FileShare.Read))
				return Swift9xxBase.ReadAllMessages(aStream, nMT);
		}

		// Private/Protected Methods --------------------------------------------

		protected virtual DateTime CreationDate
		{ get { return DateTime.Now; } }

		/// <summary>
		/// Called by ReadMessage for each field after the built-in handling; the base does nothing.
		/// </summary>
		internal virtual void OnProcessField(SwiftStatementReaderState nState, SwiftField aField)
		{
		}

		protected void WriteProlog(SwiftWriter aSwiftWriter)
		{
			// Tag 20 and tag 25 must be present before anything is written; tag 28C is always
			// written from the two numbers.
			if (m_sTransactionReference == null || m_sAccountIdentification == null)
				throw new InvalidOperationException();			// Tag 20, tag 25, tag 28c are mandatory

			aSwiftWriter.WriteField("20", m_sTransactionReference);

			if (m_sRelatedReference != null)
				aSwiftWriter.WriteField("21", m_sRelatedReference);

			aSwiftWriter.WriteField("25", m_sAccountIdentification);

			// No zero padding: statement 12 with sequence 3 gives "12/3", and with sequence 0 just
			// "12".
			string sSequenceNumber = m_nStatementNumber.ToString();

			if (m_nSequenceNumber != 0)
				sSequenceNumber += "/" + m_nSequenceNumber.ToString();

			aSwiftWriter.WriteField("28C", sSequenceNumber);
		}

		protected void WriteStatementLines(SwiftWriter aSwiftWriter)
		{
			// Each line yields its tag 61 field, followed by its tag 86 field when BuildField86
			// returns one.
			foreach (SwiftStatementLine aLine in m_vaStatementLines)
			{
				aSwiftWriter.WriteField(aLine.BuildField61());

				SwiftField aField86 = aLine.BuildField86();
				if (aField86 != null)
					aSwiftWriter.WriteField(aField86);
			}
		}

		private void _SetStatementNumberField(SwiftField aField)
		{
			// Statement Content of Field 28			// also Tag 28C
			// Field Tag NNNNNoptional slash plus sequence number (5!n[/5!n])

			if (aField == null)
				throw new ArgumentNullException();

			if (aField.Tag != "28" && aField.Tag != "28C")
				throw new ArgumentOutOfRangeException();

			// Reads the statement number up to the slash, steps nIndex by one over the slash, then
			// reads the optional sequence number; a missing part becomes 0, so content "123" gives
			// statement 123 and sequence 0.
			int nIndex = 0;

			string sStatementNumber = aField.Subfield(ref nIndex, 5, SwiftCharsets.Numeric, SwiftSubfieldFlags.Optional | SwiftSubfieldFlags.EndsAtSlash);
			nIndex++;
		    string sSequenceNumber = aField.Subfield(ref nIndex, 5, SwiftCharsets.Numeric, SwiftSubfieldFlags.Optional);

			m_nStatementNumber = sStatementNumber == null ? 0 : int.Parse(sStatementNumber);
			m_nSequenceNumber = sSequenceNumber == null ? 0 : int.Parse(sSequenceNumber);
		}

		private static bool _IsValidReference(string sReference)
		{
			return true;
		}
	}
}
