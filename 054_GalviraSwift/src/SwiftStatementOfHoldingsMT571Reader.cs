using System;

namespace Galvira.Swift
{
/// <summary>
/// SWIFT reader for a MT571 messages
/// </summary>
/// <remarks>
/// <para>Use this to create a MT571 reader.</para>
/// </remarks>

public class SwiftStatementOfHoldingsMT571Reader
{
	#region Constructors

		/// <summary>
		///   Constructor using <see cref="SwiftReader"/>
		/// </summary>
		/// <param name="aSwiftReader"> <see cref="SwiftReader"/> containing input message. </param>
		/// <exception cref="System.ArgumentNullException">
		///   <paramref name="aSwiftReader"/> is <b>null</b></exception>

		public SwiftStatementOfHoldingsMT571Reader(SwiftReader aSwiftReader)
		{
			// The null check comes first so that a half-built reader never keeps a null
			// SwiftReader that would fail only on the first ReadField.
			if (aSwiftReader == null)
				throw new ArgumentNullException();
			m_aSwiftReader = aSwiftReader;
			
			// The shared default map is used as is; its entries are read as pairs (from state, to
			// state), scanned in order by _Transition.
			m_vTransitionMap = SwiftStatementOfHoldingsMT571ReaderTransitionMap.g_vTransitionMap;
			
			// Every reader starts in Start, so the map must hold a pair leaving Start for the
			// first field of a message.
			m_nState = SwiftStatementOfHoldingsMT571ReaderState.Start;
			m_aCurrentField = null;
		}

		/// <summary>
		///   Constructor using <see cref="SwiftStatementOfHoldingsMT571ReaderState"/>
		/// </summary>
		/// <param name="aSwiftReader"> <see cref="SwiftReader"/> containing input message. </param>
		/// <param name="vTransitionMap"> Custom Transition map.
		/// <b>null</b> indicates the default map <see cref="SwiftStatementOfHoldingsMT571ReaderTransitionMap"/> </param>
		/// <exception cref="System.ArgumentNullException">
		///   <paramref name="aSwiftReader"/> is <b>null</b></exception>

		internal SwiftStatementOfHoldingsMT571Reader(SwiftReader aSwiftReader, SwiftStatementOfHoldingsMT571ReaderState[] vTransitionMap)
		{
			if (aSwiftReader == null)
				throw new ArgumentNullException();
			m_aSwiftReader = aSwiftReader;
			
			// The map is kept exactly as passed. When it is null, _Transition accepts whatever
			// state the next field derives to, with no sequence check.
			m_vTransitionMap = vTransitionMap;
			
			m_nState = SwiftStatementOfHoldingsMT571ReaderState.Start;
			m_aCurrentField = null;
		}
#endregion
	
	#region Properties

		/// <summary>
		///   <see cref="SwiftReader"/> associated with this reader.
		/// </summary>
		/// <value>
		///   <see cref="SwiftReader"/> passed-into constructor.
		/// </value>

		public SwiftReader SwiftReader
			{ get { return m_aSwiftReader; } }

		/// <summary>
		///   Current state of reader
		/// </summary>
		/// <value>
		///   <see cref="SwiftStatementOfHoldingsMT571ReaderState"/>
		/// </value>
		
		public SwiftStatementOfHoldingsMT571ReaderState State
			{ get { return m_nState; } }
		
		/// <summary>
		///   Current SWIFT field.
		/// </summary>
		/// <value>
		///   <see cref="SwiftField"/>
		/// </value>
		
		public SwiftField Field
			{ get { return m_aCurrentField; } }
		
	#endregion
	
	#region Methods

		/// <summary>
		///   Restart current MT571 collection.
		/// </summary>

		public void Restart()
		{
			// This resets only this reader's state and current field; the underlying SwiftReader
			// keeps its position, so reading goes on from the next field in the stream.
			m_nState = SwiftStatementOfHoldingsMT571ReaderState.Start;
			m_aCurrentField = null;
		}
		
		/// <summary>
		///   Read field from <see cref="SwiftReader"/> and transition states.
		/// </summary>
		/// <returns>
		///   Current <see cref="SwiftStatementOfHoldingsMT571ReaderState"/></returns>
		/// <exception cref="SwiftFieldException">Invalid field is read.</exception>
		/// <exception cref="SwiftException">Unexpected end-of-stream</exception>
		/// <remarks>
		///   Reads field from <see cref="SwiftReader"/>
		/// </remarks>
		
		public SwiftStatementOfHoldingsMT571ReaderState ReadField()
		{
			// The field must be read before the transition, because _DeriveState looks at both the
			// new field and the state the reader is still in.
			_ReadField();
			_Transition(m_aCurrentField);
			return m_nState;
		}

		private void _ReadField()
		{
			m_aCurrentField = m_aSwiftReader.ReadField();
		}

		/// <summary>
		/// Maps a field to the state it would lead to. A null field means the stream is exhausted,
		/// and an unrecognised tag throws rather than being skipped.
		/// </summary>
		private SwiftStatementOfHoldingsMT571ReaderState _DeriveState(SwiftField aField)
		{
			if (aField == null)
				return SwiftStatementOfHoldingsMT571ReaderState.EndOfStream;
			
			if (aField.FieldType == SwiftFieldType.Unknown)
				throw new SwiftException(SwiftExceptionCode.UnknownField, aField);

			if (aField.FieldType == SwiftFieldType.EndOfText)
				return SwiftStatementOfHoldingsMT571ReaderState.EndOfText;

			switch (aField.Tag)
			{
				case "28":
					return SwiftStatementOfHoldingsMT571ReaderState.A_28;
	
				case "20":
					return SwiftStatementOfHoldingsMT571ReaderState.A_20;

				case "21":
					return SwiftStatementOfHoldingsMT571ReaderState.A_21;

				case "83C":
					return SwiftStatementOfHoldingsMT571ReaderState.A_83C;

				case "67A":
					return SwiftStatementOfHoldingsMT571ReaderState.A_67A;

				case "30":
					return SwiftStatementOfHoldingsMT571ReaderState.A_30;

				case "35H":
					return SwiftStatementOfHoldingsMT571ReaderState.B_35H;

				case "35B":
					return SwiftStatementOfHoldingsMT571ReaderState.B_35B;

				case "33B":
					return SwiftStatementOfHoldingsMT571ReaderState.B_33B;

				case "34G":
				case "34H":
					return SwiftStatementOfHoldingsMT571ReaderState.B_34a;

				case "36":
					return SwiftStatementOfHoldingsMT571ReaderState.B_36;

				case "32H":
					return SwiftStatementOfHoldingsMT571ReaderState.B_32H;

				// Tag 72 is ambiguous. It belongs to block C only when it directly follows 34E or
				// 18A, and to block B otherwise, so the result depends on m_nState before it is
				// updated.
				case "72":
					if (m_nState == SwiftStatementOfHoldingsMT571ReaderState.C_34E
						|| m_nState == SwiftStatementOfHoldingsMT571ReaderState.C_18A)
					{
						return SwiftStatementOfHoldingsMT571ReaderState.C_72;					
					}
					else
					{
						return SwiftStatementOfHoldingsMT571ReaderState.B_72;
					}

				case "18A":
					return SwiftStatementOfHoldingsMT571ReaderState.C_18A;					
				case "34E":
					return SwiftStatementOfHoldingsMT571ReaderState.C_34E;					

				default:
					throw new SwiftException(SwiftExceptionCode.UnknownField, aField);
			}
		}

		/// <summary>
		/// Moves to the next state only if the pair (current, next) appears in the map. Otherwise
		/// the read fails, except for an end of stream that the reader options allow.
		/// </summary>
		private void _Transition(SwiftField aField)
		{
			SwiftStatementOfHoldingsMT571ReaderState nNext = _DeriveState(aField);
			
			if (m_vTransitionMap != null)
			{
				// The map is a flat array of pairs, so it must have an even length; an odd length
				// would read past the end at i + 1.
				for (int i = 0; i < m_vTransitionMap.Length; i += 2)
				{
					if (m_nState == m_vTransitionMap[i] && nNext == m_vTransitionMap[i + 1])
					{
						m_nState = nNext;
						return;
					}
				}

				// End of stream at a point the map does not allow is still accepted when
				// IgnoreUnexpectedEndOfStream is set. In that case control falls through and the
				// state becomes EndOfStream.
				if (nNext == SwiftStatementOfHoldingsMT571ReaderState.EndOfStream)
				{
					if ((m_aSwiftReader.Options & SwiftOptions.IgnoreUnexpectedEndOfStream) == 0)
						throw new SwiftException(SwiftExceptionCode.UnexpectedEndOfStream, m_aSwiftReader.Line - 1);
				}
				else
				{
					throw new SwiftException(SwiftExceptionCode.UnexpectedField, aField);
				}
			}
			
			m_nState = nNext;
		}
	#endregion
	
	#region Data

		private SwiftReader m_aSwiftReader;
		private SwiftStatementOfHoldingsMT571ReaderState[] m_vTransitionMap;
		private SwiftStatementOfHoldingsMT571ReaderState m_nState;
		private SwiftField m_aCurrentField;

	#endregion	
}
}
