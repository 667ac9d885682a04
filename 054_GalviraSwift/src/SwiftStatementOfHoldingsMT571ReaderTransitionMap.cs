/*
 * Defines the allowed field order for a statement-of-holdings MT571 reader as a flat array of
 * state pairs. Each even index holds a from-state and the following index holds a to-state it may
 * move to. The table puts header fields 28, 20, optional 21, 83C, 67A and optional 30 first. These
 * are followed by zero or more 35H groups and a closing section that starts at 18A. States move
 * only forward within a group, and the only backward step is back to B_35H.
 */
#nullable enable

namespace Galvira.Swift
{
    /// <summary>
    /// Only holds the static table, and the state enum it uses is shared with the reader.
    /// </summary>
    internal sealed class SwiftStatementOfHoldingsMT571ReaderTransitionMap
    {
        /// <summary>
        /// B_35H must be followed by B_35B. After B_35B, the fields 33B, 34a, 36, 32H and 72 may
        /// each appear once, in that order, and any of them may be skipped. For example, B_35B can
        /// jump to B_36, but B_36 cannot go back to B_33B. From B_35B or any later group field, the
        /// next state is B_35H for another group or C_18A to close. C_18A can be followed by C_34E,
        /// C_72, EndOfText or EndOfStream. Start to EndOfStream accepts empty input.
        /// </summary>
        public static readonly SwiftStatementOfHoldingsMT571ReaderState[] g_vTransitionMap =
        {
            // State                                            // State
            SwiftStatementOfHoldingsMT571ReaderState.Start,     SwiftStatementOfHoldingsMT571ReaderState.A_28,
            SwiftStatementOfHoldingsMT571ReaderState.Start,     SwiftStatementOfHoldingsMT571ReaderState.EndOfStream,

            SwiftStatementOfHoldingsMT571ReaderState.A_28,      SwiftStatementOfHoldingsMT571ReaderState.A_20,
            SwiftStatementOfHoldingsMT571ReaderState.A_20,      SwiftStatementOfHoldingsMT571ReaderState.A_21,

            SwiftStatementOfHoldingsMT571ReaderState.A_20,      SwiftStatementOfHoldingsMT571ReaderState.A_83C,
            SwiftStatementOfHoldingsMT571ReaderState.A_21,      SwiftStatementOfHoldingsMT571ReaderState.A_83C,

            SwiftStatementOfHoldingsMT571ReaderState.A_83C,     SwiftStatementOfHoldingsMT571ReaderState.A_67A,
            SwiftStatementOfHoldingsMT571ReaderState.A_67A,     SwiftStatementOfHoldingsMT571ReaderState.A_30,

            SwiftStatementOfHoldingsMT571ReaderState.A_67A,     SwiftStatementOfHoldingsMT571ReaderState.B_35H,
            SwiftStatementOfHoldingsMT571ReaderState.A_67A,     SwiftStatementOfHoldingsMT571ReaderState.C_18A,

            SwiftStatementOfHoldingsMT571ReaderState.A_30,      SwiftStatementOfHoldingsMT571ReaderState.B_35H,
            SwiftStatementOfHoldingsMT571ReaderState.A_30,      SwiftStatementOfHoldingsMT571ReaderState.C_18A,

            SwiftStatementOfHoldingsMT571ReaderState.B_35H,     SwiftStatementOfHoldingsMT571ReaderState.B_35B,
            SwiftStatementOfHoldingsMT571ReaderState.B_35B,     SwiftStatementOfHoldingsMT571ReaderState.B_33B,

            SwiftStatementOfHoldingsMT571ReaderState.B_35B,     SwiftStatementOfHoldingsMT571ReaderState.B_34a,
            SwiftStatementOfHoldingsMT571ReaderState.B_35B,     SwiftStatementOfHoldingsMT571ReaderState.B_36,

            SwiftStatementOfHoldingsMT571ReaderState.B_35B,     SwiftStatementOfHoldingsMT571ReaderState.B_32H,
            SwiftStatementOfHoldingsMT571ReaderState.B_35B,     SwiftStatementOfHoldingsMT571ReaderState.B_72,

            SwiftStatementOfHoldingsMT571ReaderState.B_35B,     SwiftStatementOfHoldingsMT571ReaderState.B_35H,
            SwiftStatementOfHoldingsMT571ReaderState.B_35B,     SwiftStatementOfHoldingsMT571ReaderState.C_18A,

            SwiftStatementOfHoldingsMT571ReaderState.B_33B,     SwiftStatementOfHoldingsMT571ReaderState.B_34a,
            SwiftStatementOfHoldingsMT571ReaderState.B_33B,     SwiftStatementOfHoldingsMT571ReaderState.B_36,

            SwiftStatementOfHoldingsMT571ReaderState.B_33B,     SwiftStatementOfHoldingsMT571ReaderState.B_32H,
            SwiftStatementOfHoldingsMT571ReaderState.B_33B,     SwiftStatementOfHoldingsMT571ReaderState.B_72,

            SwiftStatementOfHoldingsMT571ReaderState.B_33B,     SwiftStatementOfHoldingsMT571ReaderState.B_35H,
            SwiftStatementOfHoldingsMT571ReaderState.B_33B,     SwiftStatementOfHoldingsMT571ReaderState.C_18A,

            SwiftStatementOfHoldingsMT571ReaderState.B_34a,     SwiftStatementOfHoldingsMT571ReaderState.B_36,
            SwiftStatementOfHoldingsMT571ReaderState.B_34a,     SwiftStatementOfHoldingsMT571ReaderState.B_32H,

            SwiftStatementOfHoldingsMT571ReaderState.B_34a,     SwiftStatementOfHoldingsMT571ReaderState.B_72,
            SwiftStatementOfHoldingsMT571ReaderState.B_34a,     SwiftStatementOfHoldingsMT571ReaderState.B_35H,

            SwiftStatementOfHoldingsMT571ReaderState.B_34a,     SwiftStatementOfHoldingsMT571ReaderState.C_18A,
            SwiftStatementOfHoldingsMT571ReaderState.B_36,      SwiftStatementOfHoldingsMT571ReaderState.B_32H,

            SwiftStatementOfHoldingsMT571ReaderState.B_36,      SwiftStatementOfHoldingsMT571ReaderState.B_72,
            SwiftStatementOfHoldingsMT571ReaderState.B_36,      SwiftStatementOfHoldingsMT571ReaderState.B_35H,

            SwiftStatementOfHoldingsMT571ReaderState.B_36,      SwiftStatementOfHoldingsMT571ReaderState.C_18A,
            SwiftStatementOfHoldingsMT571ReaderState.B_32H,     SwiftStatementOfHoldingsMT571ReaderState.B_72,

            SwiftStatementOfHoldingsMT571ReaderState.B_32H,     SwiftStatementOfHoldingsMT571ReaderState.B_35H,
            SwiftStatementOfHoldingsMT571ReaderState.B_32H,     SwiftStatementOfHoldingsMT571ReaderState.C_18A,

            SwiftStatementOfHoldingsMT571ReaderState.B_72,      SwiftStatementOfHoldingsMT571ReaderState.B_35H,
            SwiftStatementOfHoldingsMT571ReaderState.B_72,      SwiftStatementOfHoldingsMT571ReaderState.C_18A,

            SwiftStatementOfHoldingsMT571ReaderState.C_18A,     SwiftStatementOfHoldingsMT571ReaderState.C_34E,
            SwiftStatementOfHoldingsMT571ReaderState.C_18A,     SwiftStatementOfHoldingsMT571ReaderState.C_72,
            SwiftStatementOfHoldingsMT571ReaderState.C_18A,     SwiftStatementOfHoldingsMT571ReaderState.EndOfText,
            SwiftStatementOfHoldingsMT571ReaderState.C_18A,     SwiftStatementOfHoldingsMT571ReaderState.EndOfStream,

            SwiftStatementOfHoldingsMT571ReaderState.C_34E,     SwiftStatementOfHoldingsMT571ReaderState.C_72,
            SwiftStatementOfHoldingsMT571ReaderState.C_34E,     SwiftStatementOfHoldingsMT571ReaderState.EndOfText,
            SwiftStatementOfHoldingsMT571ReaderState.C_34E,     SwiftStatementOfHoldingsMT571ReaderState.EndOfStream,
            
            SwiftStatementOfHoldingsMT571ReaderState.C_72,      SwiftStatementOfHoldingsMT571ReaderState.EndOfText,
            SwiftStatementOfHoldingsMT571ReaderState.C_72,      SwiftStatementOfHoldingsMT571ReaderState.EndOfStream,

            SwiftStatementOfHoldingsMT571ReaderState.EndOfText, SwiftStatementOfHoldingsMT571ReaderState.EndOfStream,
        };
    }
}
