using System;

namespace Galvira.Swift
{
/// <summary>
/// SWIFT statement (MT 940 or 942) reader
/// </summary>

public class SwiftStatementReader
{
	#region Constructors
		/// <summary>
		/// Initializes SWIFT statement reader
		/// </summary>
		/// <param name="aSwiftReader"> <see cref="SwiftReader"/> </param>
		/// <param name="nMT"> Expected message type (either 940 or 942 - if zero, unknown) </param>
		/// <exception cref="System.ArgumentNullException">
		///   <paramref name="aSwiftReader"/> is <b>null</b>
		/// </exception>
		/// <exception cref="System.ArgumentOutOfRangeException">
		///   <paramref name="nMT"/> is unrecognized MT.
		/// </exception>
		
		public SwiftStatementReader(SwiftReader aSwiftReader, int nMT)
		{
			// An expected MT of 0 or 999 means the type is not fixed in advance; _SetActualMT may
			// later settle it from the fields seen.
			if (aSwiftReader == null)
				throw new ArgumentNullException();

			switch (nMT)
			{
			case 940:
			case 942:
			case 999:
			case 0:
				break;

			default:
				throw new ArgumentOutOfRangeException();
			}

			m_aSwiftReader = aSwiftReader;
			// _Reset also sets the SwiftReader options for the expected MT, so the constructor
			// changes the options on the reader passed in.
			_Reset(nMT);
		}
	#endregion

	#region Properties
	
		/// <summary>
		///   SWIFT Reader
		/// </summary>
		/// <value>
		///   Returns <see cref="SwiftReader"/> associated with this reader
		/// </value>
		
		public SwiftReader SwiftReader
	 		{ get { return m_aSwiftReader; } }
	
		/// <summary>
		///   Actual message type.
		/// </summary>
		/// <value>
		///   Returns actual (executable) message type
		/// </value>

		public int MT
			{ get { return m_nActualMT; } }
		
		/// <summary>
		///   Current reader state
		/// </summary>
		/// <value>
		///   <see cref="SwiftStatementReaderState"/>
		/// </value>
		
		public SwiftStatementReaderState State
	 		{ get { return m_nState; } }

		/// <summary>
		///   Current SWIFT field.
		/// </summary>
		/// <value>
		///   <see cref="SwiftField"/>
		/// </value>
		
		public SwiftField Field
 			{ get { return m_aCurrentField; } }

		/// <summary>
		///   Current SWIFT statement line.
		/// </summary>
		/// <value>
		///   <see cref="SwiftStatementLine"/>
		/// </value>
		
		public SwiftStatementLine StatementLine
 			{ get { return m_aStatementLine; } }

		/// <summary>
		///   Current running balance.
		/// </summary>
		/// <value>
		///   <see cref="SwiftBalance"/>
		/// </value>

		public SwiftBalance RunningBalance
 			{ get { return m_aRunningBalance; } }
	#endregion

	#region Operations
		
		/// <summary>
		///   Read field from <see cref="SwiftReader"/> and transition states.
		/// </summary>
		/// <returns>
		///   Returns current <see cref="SwiftStatementReaderState"/>
		/// </returns>
		/// <remarks>
		///   Repeatedly calls underlying <c>SwiftReader.ReadField()</c> and transition state
		///   accordingly.
		/// </remarks>
		/// <exception cref="SwiftException"> Incomplete statement, or unexpected field found. </exception>
		///
		
		public SwiftStatementReaderState ReadField()
		{
			// Once the stream is exhausted, further calls keep returning EndOfStream without
			// touching the SwiftReader.
			if (m_nState == SwiftStatementReaderState.EndOfStream)
				return SwiftStatementReaderState.EndOfStream;

			// After an end of text, the next call starts a new message with fresh state and a
			// fresh running balance. It reuses the MT expected at construction, not the one
			// detected.
			if (m_nState == SwiftStatementReaderState.EndOfText)
				_Reset(m_nExpectMT);

			_ReadField();
			
			m_nState = _DeriveState(m_aCurrentField);

			switch (m_nState)
			{
				case SwiftStatementReaderState.TranRefNo:
					// A reference of STARTDISP is taken as a sign of MT942, and a 60F/60M opening
					// balance as a sign of MT940.
					if(m_aCurrentField.Content == "STARTDISP")
						_SetActualMT(942);
					break;

				case SwiftStatementReaderState.OpeningBal:
					_SetActualMT(940);
					// The running balance restarts from the opening balance, and every 61 line
					// after it is added to it.
					m_aRunningBalance = m_aCurrentField.ParseBalance();
					break;
				
				case SwiftStatementReaderState.ClosingBal:
					m_aRunningBalance = m_aCurrentField.ParseBalance();
					break;

				case SwiftStatementReaderState.FloorLmtInd1:
					_SetActualMT(942);
					// An MT942 has no opening balance, so the currency is taken from the first
					// three characters of the first 34F.
					m_aRunningBalance.Currency = m_aCurrentField.Content.Substring(0,3);
					break;

				// The line is folded into the running balance before the read-ahead. A following
				// 86 or NS field is consumed here and attached to this line, so the caller never
				// sees that field on its own.
				case SwiftStatementReaderState.StatementLine:
					m_aStatementLine = new SwiftStatementLine(m_aCurrentField);
					_ProcessStatementLine();
					// Opportunistically attempt to read next field which could be
					// information to statement line account owner (field 86), or
					// non swift record (field NS)
					if (m_aNextField != null)
					{
						if (m_aNextField.Tag == "86")
						{
							_ReadField();
							m_aStatementLine.AugmentInfoToAcctOwner(m_aCurrentField);
						}
						else if (m_aNextField.Tag == "NS")
						{
							_ReadField();
							m_aStatementLine.AugmentNonSwift(m_aCurrentField);
						}
					}
					break;
			}
			return m_nState;
		}

		/// <summary>
		/// This keeps a one-field lookahead in m_aNextField. The very first call, when both fields
		/// are null, primes the lookahead before it is used.
		/// </summary>
		private void _ReadField()
		{
			// Pick up current field placed in m_aNextField
			// during a read-ahead (not yet processed)
			if (m_aCurrentField == null && m_aNextField == null)
				m_aNextField = m_aSwiftReader.ReadField();
			
			// Now check to see if the next field is a 'TranRefNo'
			// but we didnt see a field 'EndOfText'
			// If so, return a pretend 'EndOfText'

			if (_DeriveState(m_aNextField) == SwiftStatementReaderState.TranRefNo
				&& m_aCurrentField != null
				&& m_aCurrentField.FieldType != SwiftFieldType.EndOfText)
			{
				m_aCurrentField = new SwiftField(SwiftFieldType.EndOfText);
			}
			else
			{
				m_aCurrentField = m_aNextField;

				// Once the lookahead hits the end of the stream it stays null, so later reads
				// return null and derive EndOfStream.
				if (m_aNextField != null) // Opportunistically read ahead
					m_aNextField = m_aSwiftReader.ReadField();
			}
		}

		private void _ProcessStatementLine()
		{
			// A line with no currency, or one starting with "XX", takes the balance currency,
			// unless that currency is itself the placeholder "XXX".
			if (m_aStatementLine.Currency == null || m_aStatementLine.Currency.StartsWith("XX"))
			{
				if (m_aRunningBalance.Currency != "XXX")
					m_aStatementLine.Currency = m_aRunningBalance.Currency
;			}
			m_aRunningBalance.Add(m_aStatementLine.DecValue);

			// The balance date follows the entry date of the latest line that has one.
			if (!m_aStatementLine.EntryDate.IsNull)
				m_aRunningBalance.Date = m_aStatementLine.EntryDate;
		}

		private SwiftStatementReaderState _DeriveState(SwiftField aField)
		{
			if (aField == null)
				return SwiftStatementReaderState.EndOfStream;
			
			if (aField.FieldType == SwiftFieldType.EndOfText)
				return SwiftStatementReaderState.EndOfText;

			switch (aField.Tag)
			{
				case "20":
					return SwiftStatementReaderState.TranRefNo;

				case "21":
					return SwiftStatementReaderState.RelRef;

				case "25":
					return SwiftStatementReaderState.AcctId;

				case "28":
				case "28C":
					return SwiftStatementReaderState.StmtNo;

				case "60F":
				case "60M":
					return SwiftStatementReaderState.OpeningBal;
	
				case "61":
					return SwiftStatementReaderState.StatementLine;

				case "62F":
				case "62M":
					return SwiftStatementReaderState.ClosingBal;

				case "64":
					return SwiftStatementReaderState.ClosingAvailBal;

				case "65":
					return SwiftStatementReaderState.ForwardAvailBal;

				case "86":
					return SwiftStatementReaderState.InfoToAcctOwner;

				// The first 34F is the debit/credit floor limit. A second one directly after it
				// becomes FloorLmtInd2, so this depends on the state before it is updated.
				case "34F":
					if (m_nState == SwiftStatementReaderState.FloorLmtInd1)
						return SwiftStatementReaderState.FloorLmtInd2;
					else
						return SwiftStatementReaderState.FloorLmtInd1;
					
				case "13":
				case "13D":
					return SwiftStatementReaderState.DateTimeInd;

				case "90D":
					return SwiftStatementReaderState.NumSumDebEntries;

				case "90C":
					return SwiftStatementReaderState.NumSumCredEntries;

				case "NS":
					return SwiftStatementReaderState.NonSwiftHeader;

				case "OS":
					return SwiftStatementReaderState.NonSwiftInfo;

			}
			// Unlike the MT571 reader, an unrecognised tag does not throw; it is returned as
			// UnknownField for the caller to handle.
			return SwiftStatementReaderState.UnknownField;
		}

		private void _Reset(int nMT)
		{
			m_nState = SwiftStatementReaderState.Start;
			m_nExpectMT = nMT;
			m_nActualMT = nMT;
			m_aRunningBalance = new SwiftBalance();
			
			_SetSwiftReaderOptions(nMT);
		}

		private void _SetActualMT(int nMT)
		{
			// The reader options switch as soon as the type is detected, but the reported MT
			// changes only when it was 999. An explicit 940, 942 or 0 keeps its original value.
			_SetSwiftReaderOptions(nMT);

			// Override update unspecified MT940/MT942'a
			if (m_nActualMT == 999) 
				m_nActualMT = nMT;
		}

		private void _SetSwiftReaderOptions(int nMT)
		{
			SwiftOptions nOptions;

			switch (nMT)
			{
				case 940:
					nOptions = SwiftOptions.RecommendedMT940;
					break;

				case 942:
					nOptions = SwiftOptions.RecommendedMT942;
					break;

				default:
					// Types 0 and 999 read with MaxTolerance until a field shows which type the
					// message is.
					nOptions = SwiftOptions.MaxTolerance;
					break;
			}
			m_aSwiftReader.Options = nOptions;
		}
	#endregion


	#region Data

		private SwiftReader m_aSwiftReader;
		private int m_nExpectMT;
		private int m_nActualMT;
		private SwiftStatementReaderState m_nState;
		private SwiftField m_aCurrentField;
		private SwiftField m_aNextField;
		private SwiftStatementLine m_aStatementLine;
		private SwiftBalance m_aRunningBalance;
	#endregion
}
}
