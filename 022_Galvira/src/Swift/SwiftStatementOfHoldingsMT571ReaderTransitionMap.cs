/*
 * Defines the permitted field order for MT571 as a flat array of (from, to) state pairs, laid out
 * like the MT535 map, where each pair means the second state may directly follow the first. It has
 * no 16R or 16S block states, so sequences show only through the A, B and C prefixes of the field
 * states. The table allows an empty message (Start straight to EndOfStream). Otherwise it runs
 * A_28, A_20, an optional A_21, A_83C, A_67A and an optional A_30, then any number of B groups,
 * and then a closing C part.
 */
namespace Galvira.Swift
{
	/// <summary>
	///
	///   This class holds the state transition map for reading SWIFT messages of the MT571 type.
	///
	/// </summary>	

	internal sealed class SwiftStatementOfHoldingsMT571ReaderTransitionMap
	{
		#region trans_map

		/// <summary>
		/// Each B group starts at B_35H and needs B_35B. It may then take B_33B, B_34a, B_36, B_32H
		/// and B_72 in that order, skipping any, and ends by going back to B_35H or on to C_18A. No
		/// state has a row to itself, so a field cannot repeat directly. Every path from A_28 to
		/// EndOfText passes C_18A, optionally followed by C_34E and C_72. For example, a message
		/// without B groups walks A_28, A_20, A_83C, A_67A, C_18A, EndOfText, EndOfStream.
		/// </summary>
		public static readonly SwiftStatementOfHoldingsMT571ReaderState[] g_vTransitionMap = new SwiftStatementOfHoldingsMT571ReaderState[]
		{
			/* ex state				next state			tag		qualifier	content 
			=========================================================
			 */
			SwiftStatementOfHoldingsMT571ReaderState.Start,			SwiftStatementOfHoldingsMT571ReaderState.A_28,
			SwiftStatementOfHoldingsMT571ReaderState.Start,			SwiftStatementOfHoldingsMT571ReaderState.EndOfStream,
			
			SwiftStatementOfHoldingsMT571ReaderState.A_28,			SwiftStatementOfHoldingsMT571ReaderState.A_20,
			
			SwiftStatementOfHoldingsMT571ReaderState.A_20,			SwiftStatementOfHoldingsMT571ReaderState.A_21,
			SwiftStatementOfHoldingsMT571ReaderState.A_20,			SwiftStatementOfHoldingsMT571ReaderState.A_83C,
			
			SwiftStatementOfHoldingsMT571ReaderState.A_21,			SwiftStatementOfHoldingsMT571ReaderState.A_83C,
			
			SwiftStatementOfHoldingsMT571ReaderState.A_83C,			SwiftStatementOfHoldingsMT571ReaderState.A_67A,
			
			SwiftStatementOfHoldingsMT571ReaderState.A_67A,			SwiftStatementOfHoldingsMT571ReaderState.A_30,
			SwiftStatementOfHoldingsMT571ReaderState.A_67A,			SwiftStatementOfHoldingsMT571ReaderState.B_35H,
			SwiftStatementOfHoldingsMT571ReaderState.A_67A,			SwiftStatementOfHoldingsMT571ReaderState.C_18A,
			
			SwiftStatementOfHoldingsMT571ReaderState.A_30,			SwiftStatementOfHoldingsMT571ReaderState.B_35H,
			SwiftStatementOfHoldingsMT571ReaderState.A_30,			SwiftStatementOfHoldingsMT571ReaderState.C_18A,
			
			SwiftStatementOfHoldingsMT571ReaderState.B_35H,			SwiftStatementOfHoldingsMT571ReaderState.B_35B,
			
			SwiftStatementOfHoldingsMT571ReaderState.B_35B,			SwiftStatementOfHoldingsMT571ReaderState.B_33B,
			SwiftStatementOfHoldingsMT571ReaderState.B_35B,			SwiftStatementOfHoldingsMT571ReaderState.B_34a,
			SwiftStatementOfHoldingsMT571ReaderState.B_35B,			SwiftStatementOfHoldingsMT571ReaderState.B_36,
			SwiftStatementOfHoldingsMT571ReaderState.B_35B,			SwiftStatementOfHoldingsMT571ReaderState.B_32H,
			SwiftStatementOfHoldingsMT571ReaderState.B_35B,			SwiftStatementOfHoldingsMT571ReaderState.B_72,
			SwiftStatementOfHoldingsMT571ReaderState.B_35B,			SwiftStatementOfHoldingsMT571ReaderState.B_35H,
			SwiftStatementOfHoldingsMT571ReaderState.B_35B,			SwiftStatementOfHoldingsMT571ReaderState.C_18A,
			
			SwiftStatementOfHoldingsMT571ReaderState.B_33B,			SwiftStatementOfHoldingsMT571ReaderState.B_34a,
			SwiftStatementOfHoldingsMT571ReaderState.B_33B,			SwiftStatementOfHoldingsMT571ReaderState.B_36,
			SwiftStatementOfHoldingsMT571ReaderState.B_33B,			SwiftStatementOfHoldingsMT571ReaderState.B_32H,
			SwiftStatementOfHoldingsMT571ReaderState.B_33B,			SwiftStatementOfHoldingsMT571ReaderState.B_72,
			SwiftStatementOfHoldingsMT571ReaderState.B_33B,			SwiftStatementOfHoldingsMT571ReaderState.B_35H,
			SwiftStatementOfHoldingsMT571ReaderState.B_33B,			SwiftStatementOfHoldingsMT571ReaderState.C_18A,

			SwiftStatementOfHoldingsMT571ReaderState.B_34a,			SwiftStatementOfHoldingsMT571ReaderState.B_36,
			SwiftStatementOfHoldingsMT571ReaderState.B_34a,			SwiftStatementOfHoldingsMT571ReaderState.B_32H,
			SwiftStatementOfHoldingsMT571ReaderState.B_34a,			SwiftStatementOfHoldingsMT571ReaderState.B_72,
			SwiftStatementOfHoldingsMT571ReaderState.B_34a,			SwiftStatementOfHoldingsMT571ReaderState.B_35H,
			SwiftStatementOfHoldingsMT571ReaderState.B_34a,			SwiftStatementOfHoldingsMT571ReaderState.C_18A,
			
			SwiftStatementOfHoldingsMT571ReaderState.B_36,			SwiftStatementOfHoldingsMT571ReaderState.B_32H,
			SwiftStatementOfHoldingsMT571ReaderState.B_36,			SwiftStatementOfHoldingsMT571ReaderState.B_72,
			SwiftStatementOfHoldingsMT571ReaderState.B_36,			SwiftStatementOfHoldingsMT571ReaderState.B_35H,
			SwiftStatementOfHoldingsMT571ReaderState.B_36,			SwiftStatementOfHoldingsMT571ReaderState.C_18A,
			
			SwiftStatementOfHoldingsMT571ReaderState.B_32H,			SwiftStatementOfHoldingsMT571ReaderState.B_72,
			SwiftStatementOfHoldingsMT571ReaderState.B_32H,			SwiftStatementOfHoldingsMT571ReaderState.B_35H,
			SwiftStatementOfHoldingsMT571ReaderState.B_32H,			SwiftStatementOfHoldingsMT571ReaderState.C_18A,
			
			SwiftStatementOfHoldingsMT571ReaderState.B_72,			SwiftStatementOfHoldingsMT571ReaderState.B_35H,
			SwiftStatementOfHoldingsMT571ReaderState.B_72,			SwiftStatementOfHoldingsMT571ReaderState.C_18A,
			
			SwiftStatementOfHoldingsMT571ReaderState.C_18A,			SwiftStatementOfHoldingsMT571ReaderState.C_34E,
			SwiftStatementOfHoldingsMT571ReaderState.C_18A,			SwiftStatementOfHoldingsMT571ReaderState.C_72,
			SwiftStatementOfHoldingsMT571ReaderState.C_18A,			SwiftStatementOfHoldingsMT571ReaderState.EndOfText,
			SwiftStatementOfHoldingsMT571ReaderState.C_18A,			SwiftStatementOfHoldingsMT571ReaderState.EndOfStream,
			
			SwiftStatementOfHoldingsMT571ReaderState.C_34E,			SwiftStatementOfHoldingsMT571ReaderState.C_72,
			
			SwiftStatementOfHoldingsMT571ReaderState.C_34E,			SwiftStatementOfHoldingsMT571ReaderState.EndOfText,
			SwiftStatementOfHoldingsMT571ReaderState.C_34E,			SwiftStatementOfHoldingsMT571ReaderState.EndOfStream,
			
			SwiftStatementOfHoldingsMT571ReaderState.C_72,			SwiftStatementOfHoldingsMT571ReaderState.EndOfText,
			SwiftStatementOfHoldingsMT571ReaderState.C_72,			SwiftStatementOfHoldingsMT571ReaderState.EndOfStream,
			
			SwiftStatementOfHoldingsMT571ReaderState.EndOfText,	SwiftStatementOfHoldingsMT571ReaderState.EndOfStream
		};

		#endregion trans_map
	}
}
