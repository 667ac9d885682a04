/*
 * Tracks and checks the order of fields in an MT535 statement of holdings as they are read from a
 * SwiftReader. Each ReadField call takes one field from the wrapped reader, and _DeriveState turns
 * it into a target state. _Transition then accepts that state only if the pair (current, next)
 * appears in the flat transition map. 16R and 16S markers push and pop a block stack, and every
 * other field is resolved by the helper for the innermost open block, so the same tag (98A, for
 * example) gives different states in GENL and in FIN. The state, the current field and the stack
 * persist across calls, and Restart resets all three together.
 */
using System;
using System.Collections.Generic;

namespace Galvira.Swift
{
	/// <summary>
    ///
	///   This class holds the state transition map for reading SWIFT messages of the statement of holdings (MT535) type.
    ///
	/// </summary>	

	internal sealed class SwiftStatementOfHoldingsMT535ReaderTransitionMap
	{
		#region trans_map

		/// <summary>
		/// Flat array read two entries at a time: element i is a state before a field and element
		/// i+1 a state that field may lead to, so there are Length/2 pairs and their order only
		/// affects search time. The trailing comments give the tag, qualifier or block content that
		/// produces the target state. For example, 16R GENL, 28E, 20C, 23G, 98A with STAT, 22F,
		/// 97A, 17B, 16S GENL walks Start, A_16R, A_28E, A_20C, A_23G, A_98a_STAT, A_22F, A_97A,
		/// A_17B, A_16S. A 16R SUBSAFE marker derives A_16S, which is why the row from B_16S to
		/// A_16S carries that label.
		/// </summary>
		public static readonly SwiftStatementOfHoldingsMT535ReaderState[] g_vTransitionMap = new SwiftStatementOfHoldingsMT535ReaderState[]
        {
	        /* ex state				next state			                tag		qualifier	content 
            ==================================================================================================
             */
            SwiftStatementOfHoldingsMT535ReaderState.Start,          SwiftStatementOfHoldingsMT535ReaderState.EndOfStream,           //	-1		-1
            SwiftStatementOfHoldingsMT535ReaderState.Start,          SwiftStatementOfHoldingsMT535ReaderState.A_16R,                 //	16R		GENL
	        SwiftStatementOfHoldingsMT535ReaderState.A_16R,          SwiftStatementOfHoldingsMT535ReaderState.A_28E,                 //	28E		
	        SwiftStatementOfHoldingsMT535ReaderState.A_28E,          SwiftStatementOfHoldingsMT535ReaderState.A_13A,				    //	13A
	        SwiftStatementOfHoldingsMT535ReaderState.A_28E,          SwiftStatementOfHoldingsMT535ReaderState.A_20C,                 //	20C
            SwiftStatementOfHoldingsMT535ReaderState.A_13A,          SwiftStatementOfHoldingsMT535ReaderState.A_20C,                 //	20C
            SwiftStatementOfHoldingsMT535ReaderState.A_20C,          SwiftStatementOfHoldingsMT535ReaderState.A_23G,                 //	23G
	        SwiftStatementOfHoldingsMT535ReaderState.A_23G,          SwiftStatementOfHoldingsMT535ReaderState.A_98a_PREP,            //	98a		PREP	
	        SwiftStatementOfHoldingsMT535ReaderState.A_23G,          SwiftStatementOfHoldingsMT535ReaderState.A_98a_STAT,            //	98a		STAT	
            SwiftStatementOfHoldingsMT535ReaderState.A_98a_PREP,     SwiftStatementOfHoldingsMT535ReaderState.A_98a_STAT,            //  98a     STAT
            SwiftStatementOfHoldingsMT535ReaderState.A_98a_STAT,     SwiftStatementOfHoldingsMT535ReaderState.A_22F,                 //	22F		
	        SwiftStatementOfHoldingsMT535ReaderState.A_22F,          SwiftStatementOfHoldingsMT535ReaderState.A_22F,                 //	22F		
            SwiftStatementOfHoldingsMT535ReaderState.A_22F,          SwiftStatementOfHoldingsMT535ReaderState.A_97A,                 //	97A		
	        SwiftStatementOfHoldingsMT535ReaderState.A_97A,          SwiftStatementOfHoldingsMT535ReaderState.A_17B,                 //	17B	
	        SwiftStatementOfHoldingsMT535ReaderState.A_17B,          SwiftStatementOfHoldingsMT535ReaderState.A_16S,                 //	16S		GENL
            SwiftStatementOfHoldingsMT535ReaderState.A_17B,          SwiftStatementOfHoldingsMT535ReaderState.C_16R,                 //	16R		ADDINFO
	        SwiftStatementOfHoldingsMT535ReaderState.A_16S,          SwiftStatementOfHoldingsMT535ReaderState.EndOfText,		        //  -1      -1
	        SwiftStatementOfHoldingsMT535ReaderState.A_16S,          SwiftStatementOfHoldingsMT535ReaderState.EndOfStream,           //	-1		-1
	        SwiftStatementOfHoldingsMT535ReaderState.A_16S,          SwiftStatementOfHoldingsMT535ReaderState.C_16R,                 //	16R		ADDINFO
	        SwiftStatementOfHoldingsMT535ReaderState.A_16S,          SwiftStatementOfHoldingsMT535ReaderState.B_16R,                 //	16R		FIN		
	        SwiftStatementOfHoldingsMT535ReaderState.A_16S,          SwiftStatementOfHoldingsMT535ReaderState.A_16S,                 //	16S		GENL
	        SwiftStatementOfHoldingsMT535ReaderState.B_16R,          SwiftStatementOfHoldingsMT535ReaderState.B_35B,                 //	35B	
	        SwiftStatementOfHoldingsMT535ReaderState.B_35B,          SwiftStatementOfHoldingsMT535ReaderState.B_90a,                 //	90a		
            SwiftStatementOfHoldingsMT535ReaderState.B_35B,          SwiftStatementOfHoldingsMT535ReaderState.B_94B,                 //	94B
	        SwiftStatementOfHoldingsMT535ReaderState.B_35B,          SwiftStatementOfHoldingsMT535ReaderState.B_98a,                 //	98a		
	        SwiftStatementOfHoldingsMT535ReaderState.B_35B,          SwiftStatementOfHoldingsMT535ReaderState.B_93B,                 //	93B	
	        SwiftStatementOfHoldingsMT535ReaderState.B_90a,          SwiftStatementOfHoldingsMT535ReaderState.B_94B,                 //	94B
	        SwiftStatementOfHoldingsMT535ReaderState.B_90a,          SwiftStatementOfHoldingsMT535ReaderState.B_98a,                 //	98a
	        SwiftStatementOfHoldingsMT535ReaderState.B_90a,          SwiftStatementOfHoldingsMT535ReaderState.B_93B,                 //	93B
            SwiftStatementOfHoldingsMT535ReaderState.B_94B,          SwiftStatementOfHoldingsMT535ReaderState.B_98a,                 //	98a
	        SwiftStatementOfHoldingsMT535ReaderState.B_94B,          SwiftStatementOfHoldingsMT535ReaderState.B_93B,                 //	93B
            SwiftStatementOfHoldingsMT535ReaderState.B_98a,          SwiftStatementOfHoldingsMT535ReaderState.B_93B,                 //	93B
            SwiftStatementOfHoldingsMT535ReaderState.B_93B,          SwiftStatementOfHoldingsMT535ReaderState.B1_16R,                //	16R		SUBBAL	
            SwiftStatementOfHoldingsMT535ReaderState.B1_16R,         SwiftStatementOfHoldingsMT535ReaderState.B1_93C,                //	93C
	        SwiftStatementOfHoldingsMT535ReaderState.B1_93C,         SwiftStatementOfHoldingsMT535ReaderState.B1_94C,                //	94C	
	        SwiftStatementOfHoldingsMT535ReaderState.B1_93C,         SwiftStatementOfHoldingsMT535ReaderState.B1_70C,                //	70C	
	        SwiftStatementOfHoldingsMT535ReaderState.B1_93C,         SwiftStatementOfHoldingsMT535ReaderState.B1_16S,                //	16S		SUBBAL
	        SwiftStatementOfHoldingsMT535ReaderState.B1_94C,         SwiftStatementOfHoldingsMT535ReaderState.B1_70C,                //	70C	
	        SwiftStatementOfHoldingsMT535ReaderState.B1_94C,         SwiftStatementOfHoldingsMT535ReaderState.B1_16S,                //	16S		SUBBAL
	        SwiftStatementOfHoldingsMT535ReaderState.B1_70C,         SwiftStatementOfHoldingsMT535ReaderState.B1_16S,                //	16S		SUBBAL
	        SwiftStatementOfHoldingsMT535ReaderState.B1_16S,         SwiftStatementOfHoldingsMT535ReaderState.B1_16R,                //	16R		SUBBAL
            SwiftStatementOfHoldingsMT535ReaderState.B1_16S,         SwiftStatementOfHoldingsMT535ReaderState.B_99A,                 //	99A	
	        SwiftStatementOfHoldingsMT535ReaderState.B1_16S,         SwiftStatementOfHoldingsMT535ReaderState.B_19A,                 //	19A	
            SwiftStatementOfHoldingsMT535ReaderState.B1_16S,         SwiftStatementOfHoldingsMT535ReaderState.B_92B,                 //	92B
            SwiftStatementOfHoldingsMT535ReaderState.B1_16S,         SwiftStatementOfHoldingsMT535ReaderState.B_70E,                 //	70E	
            SwiftStatementOfHoldingsMT535ReaderState.B1_16S,         SwiftStatementOfHoldingsMT535ReaderState.B_16S,                 //	16S		FIN
	        SwiftStatementOfHoldingsMT535ReaderState.B_99A,          SwiftStatementOfHoldingsMT535ReaderState.B_19A,                 //	19A
            SwiftStatementOfHoldingsMT535ReaderState.B_99A,          SwiftStatementOfHoldingsMT535ReaderState.B_92B,                 //	92B
            SwiftStatementOfHoldingsMT535ReaderState.B_99A,          SwiftStatementOfHoldingsMT535ReaderState.B_70E,                 //	70E
	        SwiftStatementOfHoldingsMT535ReaderState.B_99A,          SwiftStatementOfHoldingsMT535ReaderState.B_16S,                 //	16S		FIN
	        SwiftStatementOfHoldingsMT535ReaderState.B_19A,          SwiftStatementOfHoldingsMT535ReaderState.B_19A,                 //	19A
	        SwiftStatementOfHoldingsMT535ReaderState.B_19A,          SwiftStatementOfHoldingsMT535ReaderState.B_92B,                 //	92B
	        SwiftStatementOfHoldingsMT535ReaderState.B_19A,          SwiftStatementOfHoldingsMT535ReaderState.B_70E,                 //	70E
	        SwiftStatementOfHoldingsMT535ReaderState.B_19A,          SwiftStatementOfHoldingsMT535ReaderState.B_16S,                 //	16S		FIN
	        SwiftStatementOfHoldingsMT535ReaderState.B_92B,          SwiftStatementOfHoldingsMT535ReaderState.B_70E,                 //	70E	
            SwiftStatementOfHoldingsMT535ReaderState.B_92B,          SwiftStatementOfHoldingsMT535ReaderState.B_16S,                 //	16S		FIN
            SwiftStatementOfHoldingsMT535ReaderState.B_70E,          SwiftStatementOfHoldingsMT535ReaderState.B_16S,                 //	16S		FIN
	        SwiftStatementOfHoldingsMT535ReaderState.B_16S,          SwiftStatementOfHoldingsMT535ReaderState.B_16R,                 //	16R		FIN
	        SwiftStatementOfHoldingsMT535ReaderState.B_16S,          SwiftStatementOfHoldingsMT535ReaderState.EndOfText,		        //  -1      -1
            SwiftStatementOfHoldingsMT535ReaderState.B_16S,          SwiftStatementOfHoldingsMT535ReaderState.EndOfStream,           //	-1		-1
            SwiftStatementOfHoldingsMT535ReaderState.B_16S,          SwiftStatementOfHoldingsMT535ReaderState.C_16R,                 //	16R		ADDINFO
            SwiftStatementOfHoldingsMT535ReaderState.B_16S,          SwiftStatementOfHoldingsMT535ReaderState.B_16S,                 //	16S		FIN
            SwiftStatementOfHoldingsMT535ReaderState.B_16S,          SwiftStatementOfHoldingsMT535ReaderState.A_16S,                 //	16R		SUBSAFE
            SwiftStatementOfHoldingsMT535ReaderState.C_16R,          SwiftStatementOfHoldingsMT535ReaderState.C_19A,                 //	19A
            SwiftStatementOfHoldingsMT535ReaderState.C_19A,          SwiftStatementOfHoldingsMT535ReaderState.C_16S,                 //	16S		ADDINFO
	        SwiftStatementOfHoldingsMT535ReaderState.C_16S,          SwiftStatementOfHoldingsMT535ReaderState.A_16R,                 //	16R		GENL
	        SwiftStatementOfHoldingsMT535ReaderState.C_16S,          SwiftStatementOfHoldingsMT535ReaderState.EndOfText,		        //  -1      -1
	        SwiftStatementOfHoldingsMT535ReaderState.C_16S,          SwiftStatementOfHoldingsMT535ReaderState.EndOfStream,           //	-1		-1
            SwiftStatementOfHoldingsMT535ReaderState.EndOfText,      SwiftStatementOfHoldingsMT535ReaderState.EndOfStream            //	-1      -1
        };

		#endregion trans_map
	}

	/// <summary>
	///
	///   This class reads SWIFT messages of the statement of holdings (MT535) type field-by-field.
	///
	/// </summary>

	public class SwiftStatementOfHoldingsMT535Reader
	{
		#region private_vars

		/// <summary>
		/// Source of the raw fields; it also supplies Options and Line when an early end of stream
		/// is reported.
		/// </summary>
		SwiftReader							m_aSwiftReader;
		/// <summary>
		/// Pairs of (from, to) states; when this is null, every derived state is accepted without
		/// checking.
		/// </summary>
		SwiftStatementOfHoldingsMT535ReaderState[]	m_vTransitionMap;

		/// <summary>
		/// State reached by the last accepted field; it starts at Start and is only changed at the
		/// end of _Transition.
		/// </summary>
		SwiftStatementOfHoldingsMT535ReaderState	m_nState;
		/// <summary>
		/// Last field returned by the wrapped reader. It is stored before validation, so it still
		/// holds the offending field when ReadField throws.
		/// </summary>
		SwiftField							m_aCurrentField;

		/// <summary>
		/// Open block sequences, innermost last; a block is entered on 16R and left on 16S, except
		/// for SUBSAFE markers, which leave the stack untouched.
		/// </summary>
		List<BlockType>						m_aStack;

		#endregion private_vars

		#region public_ctors

		/// <summary>
		///
		///          Constructor.
		///
		///          aSwiftReader: reader to wrap
		///
		/// </summary>

		public SwiftStatementOfHoldingsMT535Reader (SwiftReader aSwiftReader) :

			this (aSwiftReader, SwiftStatementOfHoldingsMT535ReaderTransitionMap.g_vTransitionMap)
		{
		}

		#endregion public_ctors

		#region internal_ctors

		/// <summary>
		///
		///          Constructor.
		///
		///          aSwiftReader: reader to wrap
		///
		/// </summary>

		internal SwiftStatementOfHoldingsMT535Reader (SwiftReader aSwiftReader, SwiftStatementOfHoldingsMT535ReaderState[] vTransitionMap)
		{
			// Only the reader is checked; a null transition map is allowed and turns off sequence
			// validation in _Transition.
			if (aSwiftReader == null)
				throw new System.ArgumentNullException ();

			// Set reader to wrap.

			m_aSwiftReader = aSwiftReader;

			// Set transition map.

			m_vTransitionMap = vTransitionMap;

			// Create empty stack.

			m_aStack = new List<BlockType>();

			// Set state.

			m_nState = SwiftStatementOfHoldingsMT535ReaderState.Start;
			// No field has been read yet, so Field stays null until the first ReadField.
			m_aCurrentField = null;
		}

		#endregion internal_ctors

		#region public_props

		/// <summary>
		///
		///          Property: wrapped reader.
		///
		/// </summary>

		public SwiftReader SwiftReader {

			get
            {
				return m_aSwiftReader;
			}
		}

		/// <summary>
		///
		///          Property: current state.
		///
		/// </summary>

		public SwiftStatementOfHoldingsMT535ReaderState State {

			get
            {
				return m_nState;
			}
		}

		/// <summary>
		///
		///          Property: current field. May be null in Start and EndOfStream states.
		///
		/// </summary>

		public SwiftField Field {

			get
            {
				return m_aCurrentField;
			}
		}

		#endregion public_props

		#region public_methods

		/// <summary>
		///
		///          Calling this method returns the reader to its start state and makes it expect that
		///          the underlying reader has been reset, too.
		///
		/// </summary>

		public void Restart ()
		{
			// Puts back the initial state, so the next field is checked against the Start rows of
			// the map again.
			m_nState = SwiftStatementOfHoldingsMT535ReaderState.Start;
			m_aCurrentField = null;

			// The block stack must be emptied as well; otherwise blocks left open by an
			// interrupted message would make ordinary fields dispatch to the wrong block helper.
			m_aStack.Clear ();
		}

		/// <summary>
		///
		///          Calling this method reads the next field from the underlying reader and transits
		///          this reader to an equivalent state.
		///
		///          Returns the new state.
		///
		///          Note: This method returns even though the SwiftReader association has accepted
		///          state EndOfStream. This is to remain consistant with the behaviour of the
		///          underlying SwiftReader.
		///
		///          May throw SwiftExceptions with codes: UnexpectedEndOfStream, UnexpectedField or UnknownField.
		///
		/// </summary>

		public SwiftStatementOfHoldingsMT535ReaderState ReadField ()
		{
			// A null return from the wrapped reader is treated as end of stream by _DeriveState.
			m_aCurrentField = m_aSwiftReader.ReadField ();

			// May throw before m_nState changes, which leaves the reader in the state of the last
			// accepted field, although the block stack may already have been pushed or popped
			// while the state was being derived.
			_Transition (m_aCurrentField);

			return m_nState;
		}

		#endregion public_methods

		#region private_methods

		/// <summary>
		/// Resolves an ordinary field inside GENL; only the tag decides, except for 98A and 98C,
		/// where the qualifier picks between the two date states.
		/// </summary>
		SwiftStatementOfHoldingsMT535ReaderState _DeriveState_BlockA (SwiftField aField)
		{
			// Assumption: There is always a current field available.

			switch (aField.Tag)
			{
				case "28E":
					return SwiftStatementOfHoldingsMT535ReaderState.A_28E;

				case "13A":
					return SwiftStatementOfHoldingsMT535ReaderState.A_13A;

				case "20C":
					return SwiftStatementOfHoldingsMT535ReaderState.A_20C;

				case "23G":
					return SwiftStatementOfHoldingsMT535ReaderState.A_23G;

                // 98A and 98C both count as 98a; a qualifier other than STAT or PREP is reported
                // as UnknownField, not UnexpectedField.
                case "98A":
                case "98C":
					if (aField.Qualifier == "STAT")
						return SwiftStatementOfHoldingsMT535ReaderState.A_98a_STAT;
					else if (aField.Qualifier == "PREP")
						return SwiftStatementOfHoldingsMT535ReaderState.A_98a_PREP;
					else
						throw new SwiftException (SwiftExceptionCode.UnknownField, aField);

				case "22F":
					return SwiftStatementOfHoldingsMT535ReaderState.A_22F;

				case "97A":
					return SwiftStatementOfHoldingsMT535ReaderState.A_97A;

				case "17B":
					return SwiftStatementOfHoldingsMT535ReaderState.A_17B;

				default:
					throw new SwiftException (SwiftExceptionCode.UnknownField, aField);
			}
		}

		/// <summary>
		/// Resolves ordinary fields in a FIN sequence, including those after a nested SUBBAL has
		/// closed, because the pop makes BlockB current again; any other tag throws UnknownField.
		/// </summary>
		SwiftStatementOfHoldingsMT535ReaderState _DeriveState_BlockB (SwiftField aField)
		{
			switch (aField.Tag)
			{
				case "35B":
					return SwiftStatementOfHoldingsMT535ReaderState.B_35B;

				case "90A":
                case "90B":
					return SwiftStatementOfHoldingsMT535ReaderState.B_90a;

				case "94B":
					return SwiftStatementOfHoldingsMT535ReaderState.B_94B;

				// Unlike block A, this block accepts 98A and 98C with any qualifier.
				case "98A":
                case "98C":
					return SwiftStatementOfHoldingsMT535ReaderState.B_98a;

				case "93B":
					return SwiftStatementOfHoldingsMT535ReaderState.B_93B;

				case "99A":
					return SwiftStatementOfHoldingsMT535ReaderState.B_99A;

				case "19A":
					return SwiftStatementOfHoldingsMT535ReaderState.B_19A;

				case "92B":
					return SwiftStatementOfHoldingsMT535ReaderState.B_92B;

				case "70E":
					return SwiftStatementOfHoldingsMT535ReaderState.B_70E;

				default:
					throw new SwiftException (SwiftExceptionCode.UnknownField, aField);
			}
		}

		/// <summary>
		/// Only reached while a SUBBAL sequence is innermost on the stack; three tags are known
		/// here.
		/// </summary>
		SwiftStatementOfHoldingsMT535ReaderState _DeriveState_BlockB1 (SwiftField aField)
		{
			// Assumption: There is always a current field available.

			switch (aField.Tag)
			{
				case "93C":
					return SwiftStatementOfHoldingsMT535ReaderState.B1_93C;

				case "94C":
					return SwiftStatementOfHoldingsMT535ReaderState.B1_94C;

				case "70C":
					return SwiftStatementOfHoldingsMT535ReaderState.B1_70C;

				default:
					throw new SwiftException (SwiftExceptionCode.UnknownField, aField);
			}
		}

		/// <summary>
		/// ADDINFO accepts 19A alone, and the map then only allows its closing 16S.
		/// </summary>
		SwiftStatementOfHoldingsMT535ReaderState _DeriveState_BlockC (SwiftField aField)
		{
			// Assumption: There is always a current field available.

			if (aField.Tag == "19A")
				return SwiftStatementOfHoldingsMT535ReaderState.C_19A;
			else
				throw new SwiftException (SwiftExceptionCode.UnknownField, aField);
		}

		/// <summary>
		/// Maps a field to its target state in a fixed order: end of stream, null field type, end
		/// of text, block start, block end, and finally the helper for the innermost block. Block
		/// markers change the stack here, before _Transition consults the map.
		/// </summary>
		SwiftStatementOfHoldingsMT535ReaderState _DeriveState (SwiftField aField)
		{
			// A null field means the wrapped reader has no more data.
			if (aField == null)

				return SwiftStatementOfHoldingsMT535ReaderState.EndOfStream;

			if (aField.FieldType == SwiftFieldType.Null)
				throw new SwiftException (SwiftExceptionCode.UnknownField, aField);

			// End of text needs no block context and leaves the stack as it is.
			if (aField.FieldType == SwiftFieldType.EndOfText)
				return SwiftStatementOfHoldingsMT535ReaderState.EndOfText;

			// 16R opens a sequence; its content picks which block is pushed and which start state
			// is returned.
			if (aField.FieldType == SwiftFieldType.StartOfBlock)
			{
				switch (aField.Content)
				{
					case "GENL":
					{
						_EnterBlock (BlockType.BlockA);

						return SwiftStatementOfHoldingsMT535ReaderState.A_16R;
					}
					case "FIN":
					{
						_EnterBlock (BlockType.BlockB);

						return SwiftStatementOfHoldingsMT535ReaderState.B_16R;
					}
					case "SUBBAL":
					{
						_EnterBlock (BlockType.BlockB1);

						return SwiftStatementOfHoldingsMT535ReaderState.B1_16R;
					}
					case "ADDINFO":
					{
						_EnterBlock (BlockType.BlockC);

						return SwiftStatementOfHoldingsMT535ReaderState.C_16R;
					}
					// SUBSAFE pushes nothing and reuses A_16S, whose rows in the map allow 16R FIN
					// or 16R ADDINFO to follow next.
					case "SUBSAFE":
					{
						return SwiftStatementOfHoldingsMT535ReaderState.A_16S;
					}
					default:
						throw new SwiftException (SwiftExceptionCode.UnexpectedField, aField);
				}
			}
			else if (aField.FieldType == SwiftFieldType.EndOfBlock)
			{
				// 16S closes a sequence by popping the innermost block; the popped value is not
				// compared with the marker, so the marker's own content decides the returned
				// state.
				switch (aField.Content)
				{
					case "GENL":
					{
						_LeaveBlock ();

						return SwiftStatementOfHoldingsMT535ReaderState.A_16S;
					}
					case "FIN":
					{
						_LeaveBlock ();

						return SwiftStatementOfHoldingsMT535ReaderState.B_16S;
					}
					case "SUBBAL":
					{
						_LeaveBlock ();

						return SwiftStatementOfHoldingsMT535ReaderState.B1_16S;
					}
					case "ADDINFO":
					{
						_LeaveBlock ();

						return SwiftStatementOfHoldingsMT535ReaderState.C_16S;
					}
					// Closing SUBSAFE pops nothing, matching its opening marker, and returns
					// B_16S, which the map accepts after a preceding B_16S.
					case "SUBSAFE":
					{
						return SwiftStatementOfHoldingsMT535ReaderState.B_16S;
					}
					default:
						throw new SwiftException (SwiftExceptionCode.UnexpectedField, aField);
				}
			}

			// Ordinary fields are resolved by the innermost open block; with an empty stack
			// _CurrentBlock returns Undefined, which matches no case.
			switch (_CurrentBlock ())
			{
				case BlockType.BlockA:
					return _DeriveState_BlockA (aField);

				case BlockType.BlockB:
					return _DeriveState_BlockB (aField);

				case BlockType.BlockB1:
					return _DeriveState_BlockB1 (aField);

				case BlockType.BlockC:
					return _DeriveState_BlockC (aField);
			}

			// Reached for Undefined, that is, a field that is not a marker and arrives outside any
			// open block.
			throw new SwiftException (SwiftExceptionCode.UnexpectedField, aField);
		}

		/// <summary>
		/// Checks the derived state against the map and commits it. The map is searched linearly
		/// for the exact pair (current, next), and a match commits the next state and returns.
		/// </summary>
		void _Transition (SwiftField aField)
		{
			// Derive transition by current field
			
			SwiftStatementOfHoldingsMT535ReaderState nNextState = _DeriveState (aField);
			
			// No validation if transition map is missing.

			if (m_vTransitionMap != null)
			{
				// search transition map.

				for (int i = 0; i < m_vTransitionMap.Length; i += 2)
				{
					// Example: from A_23G, a 98C field with PREP derives A_98a_PREP and matches.
					// If STAT comes first and PREP second, there is no row from A_98a_STAT to
					// A_98a_PREP, so UnexpectedField is thrown.
					if ((m_nState == m_vTransitionMap[i]) && (nNextState == m_vTransitionMap[i + 1]))
					{
						// transit to found next state.

						m_nState = nNextState;

						// The first matching pair is enough; duplicate rows in the map would
						// change nothing.
						return;
					}
				}
				
				// Identify error and transit only if state transition has been successful.
				
				if (nNextState == SwiftStatementOfHoldingsMT535ReaderState.EndOfStream)
				{
					// A premature end of stream is tolerated when the wrapped reader has
					// IgnoreUnexpectedEndOfStream set; control then leaves this block and
					// EndOfStream is committed below. The line reported is one less than the
					// reader's current Line.
					if ((m_aSwiftReader.Options & SwiftOptions.IgnoreUnexpectedEndOfStream) == 0)

						throw new SwiftException (SwiftExceptionCode.UnexpectedEndOfStream, m_aSwiftReader.Line - 1);
				}
				else
					throw new SwiftException (SwiftExceptionCode.UnexpectedField, aField);
			}

			// Transit in case no transition map is given.
			
			m_nState = nNextState;
		}

		#endregion private_methods

		#region private_nested_enums

		/// <summary>
		/// Kinds of sequence kept on the block stack; SUBSAFE has no entry because it never pushes.
		/// </summary>
		private enum BlockType
		{
			/// <summary>
			/// Returned by _CurrentBlock only for an empty stack; it is never pushed.
			/// </summary>
			Undefined,
			BlockA,
			BlockB,
			BlockB1,
			BlockC
		}

		#endregion private_nested_enums

		#region private_stack_methods

		/// <summary>
		/// Reads the innermost open block without removing it.
		/// </summary>
		BlockType _CurrentBlock ()
		{
			int nLastIndex = m_aStack.Count - 1;

			// Count is checked first, so an empty stack is never indexed at -1.
			return (m_aStack.Count == 0) ? BlockType.Undefined : m_aStack[nLastIndex];
		}

		/// <summary>
		/// Nesting stacks entries, for example BlockB then BlockB1 while a SUBBAL is open inside a
		/// FIN.
		/// </summary>
		void _EnterBlock (BlockType aBlock)
		{
			m_aStack.Add (aBlock);
		}

		/// <summary>
		/// Pops and returns the innermost block; the callers in _DeriveState ignore the returned
		/// value.
		/// </summary>
		BlockType _LeaveBlock ()
		{
			int nLastIndex = m_aStack.Count - 1;
			// With an empty stack, nLastIndex is -1 and the List indexer throws
			// ArgumentOutOfRangeException, for example for a 16S GENL read right after Restart.
			BlockType nLast = m_aStack[nLastIndex];

			m_aStack.RemoveAt (nLastIndex);

			return nLast;
		}

		#endregion private_stack_methods
	}
}
