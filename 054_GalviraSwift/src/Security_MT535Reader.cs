/*
 * Checks the field sequence of a statement-of-holdings message read from a SwiftReader against a
 * table of allowed state pairs. Each ReadField call takes the next field from the wrapped reader
 * and turns it into a target state. That state depends on the field type, the block name in
 * 16R/16S fields, the innermost open block, and the tag and qualifier. The state is accepted only
 * if the pair (current state, target state) is in the transition map. Block starts push onto a
 * stack and block ends pop it, so ordinary fields are read in the context of the innermost open
 * block. The state and stack carry over between calls, so fields must be read in stream order, and
 * Restart clears both.
 */
using System;
using System.Collections.Generic;

#nullable enable

namespace Galvira.Swift
{
    /// <summary>
    /// Holds the default transition map. The array is read in pairs: an even index holds a
    /// from-state and the next index holds a to-state it may move to.
    /// </summary>
    internal sealed class SwiftStatementOfHoldingsMT535ReaderTransitionMap
    {
        /// <summary>
        /// The table includes several self and backward pairs. A_22F to A_22F and B_19A to B_19A
        /// allow those fields to repeat. B1_16S to B1_16R allows more SUBBAL blocks, B_16S to B_16R
        /// allows more FIN blocks, and C_16S to A_16R lets a new GENL block follow. Start to
        /// EndOfStream accepts empty input. A_17B can go straight to C_16R, and A_16S can go to
        /// EndOfText, EndOfStream, C_16R or B_16R.
        /// </summary>
        public static readonly SwiftStatementOfHoldingsMT535ReaderState[] g_vTransitionMap =
        {
            // State            // State
            SwiftStatementOfHoldingsMT535ReaderState.Start,
                SwiftStatementOfHoldingsMT535ReaderState.EndOfStream,

            SwiftStatementOfHoldingsMT535ReaderState.Start,
                SwiftStatementOfHoldingsMT535ReaderState.A_16R,
            SwiftStatementOfHoldingsMT535ReaderState.A_16R,
                SwiftStatementOfHoldingsMT535ReaderState.A_28E,

            SwiftStatementOfHoldingsMT535ReaderState.A_28E,
                SwiftStatementOfHoldingsMT535ReaderState.A_13A,
            SwiftStatementOfHoldingsMT535ReaderState.A_28E,
                SwiftStatementOfHoldingsMT535ReaderState.A_20C,

            SwiftStatementOfHoldingsMT535ReaderState.A_13A,
                SwiftStatementOfHoldingsMT535ReaderState.A_20C,
            SwiftStatementOfHoldingsMT535ReaderState.A_20C,
                SwiftStatementOfHoldingsMT535ReaderState.A_23G,

            SwiftStatementOfHoldingsMT535ReaderState.A_23G,
                SwiftStatementOfHoldingsMT535ReaderState.A_98a_PREP,
            SwiftStatementOfHoldingsMT535ReaderState.A_23G,
                SwiftStatementOfHoldingsMT535ReaderState.A_98a_STAT,

            SwiftStatementOfHoldingsMT535ReaderState.A_98a_PREP,
                SwiftStatementOfHoldingsMT535ReaderState.A_98a_STAT,
            SwiftStatementOfHoldingsMT535ReaderState.A_98a_STAT,
                SwiftStatementOfHoldingsMT535ReaderState.A_22F,

            SwiftStatementOfHoldingsMT535ReaderState.A_22F,
                SwiftStatementOfHoldingsMT535ReaderState.A_22F,
            SwiftStatementOfHoldingsMT535ReaderState.A_22F,
                SwiftStatementOfHoldingsMT535ReaderState.A_97A,

            SwiftStatementOfHoldingsMT535ReaderState.A_97A,
                SwiftStatementOfHoldingsMT535ReaderState.A_17B,
            SwiftStatementOfHoldingsMT535ReaderState.A_17B,
                SwiftStatementOfHoldingsMT535ReaderState.A_16S,

            SwiftStatementOfHoldingsMT535ReaderState.A_17B,
                SwiftStatementOfHoldingsMT535ReaderState.C_16R,
            SwiftStatementOfHoldingsMT535ReaderState.A_16S,
                SwiftStatementOfHoldingsMT535ReaderState.EndOfText,

            SwiftStatementOfHoldingsMT535ReaderState.A_16S,
                SwiftStatementOfHoldingsMT535ReaderState.EndOfStream,
            SwiftStatementOfHoldingsMT535ReaderState.A_16S,
                SwiftStatementOfHoldingsMT535ReaderState.C_16R,

            SwiftStatementOfHoldingsMT535ReaderState.A_16S,
                SwiftStatementOfHoldingsMT535ReaderState.B_16R,
            SwiftStatementOfHoldingsMT535ReaderState.B_16R,
                SwiftStatementOfHoldingsMT535ReaderState.B_35B,

            SwiftStatementOfHoldingsMT535ReaderState.B_35B,
                SwiftStatementOfHoldingsMT535ReaderState.B_90a,
            SwiftStatementOfHoldingsMT535ReaderState.B_35B,
                SwiftStatementOfHoldingsMT535ReaderState.B_94B,

            SwiftStatementOfHoldingsMT535ReaderState.B_35B,
                SwiftStatementOfHoldingsMT535ReaderState.B_98a,
            SwiftStatementOfHoldingsMT535ReaderState.B_35B,
                SwiftStatementOfHoldingsMT535ReaderState.B_93B,

            SwiftStatementOfHoldingsMT535ReaderState.B_90a,
                SwiftStatementOfHoldingsMT535ReaderState.B_94B,
            SwiftStatementOfHoldingsMT535ReaderState.B_90a,
                SwiftStatementOfHoldingsMT535ReaderState.B_98a,

            SwiftStatementOfHoldingsMT535ReaderState.B_90a,
                SwiftStatementOfHoldingsMT535ReaderState.B_93B,
            SwiftStatementOfHoldingsMT535ReaderState.B_94B,
                SwiftStatementOfHoldingsMT535ReaderState.B_98a,

            SwiftStatementOfHoldingsMT535ReaderState.B_94B,
                SwiftStatementOfHoldingsMT535ReaderState.B_93B,
            SwiftStatementOfHoldingsMT535ReaderState.B_98a,
                SwiftStatementOfHoldingsMT535ReaderState.B_93B,

            SwiftStatementOfHoldingsMT535ReaderState.B_93B,
                SwiftStatementOfHoldingsMT535ReaderState.B1_16R,
            SwiftStatementOfHoldingsMT535ReaderState.B1_16R,
                SwiftStatementOfHoldingsMT535ReaderState.B1_93C,

            SwiftStatementOfHoldingsMT535ReaderState.B1_93C,
                SwiftStatementOfHoldingsMT535ReaderState.B1_94C,
            SwiftStatementOfHoldingsMT535ReaderState.B1_93C,
                SwiftStatementOfHoldingsMT535ReaderState.B1_70C,

            SwiftStatementOfHoldingsMT535ReaderState.B1_93C,
                SwiftStatementOfHoldingsMT535ReaderState.B1_16S,
            SwiftStatementOfHoldingsMT535ReaderState.B1_94C,
                SwiftStatementOfHoldingsMT535ReaderState.B1_70C,

            SwiftStatementOfHoldingsMT535ReaderState.B1_94C,
                SwiftStatementOfHoldingsMT535ReaderState.B1_16S,
            SwiftStatementOfHoldingsMT535ReaderState.B1_70C,
                SwiftStatementOfHoldingsMT535ReaderState.B1_16S,

            SwiftStatementOfHoldingsMT535ReaderState.B1_16S,
                SwiftStatementOfHoldingsMT535ReaderState.B1_16R,
            SwiftStatementOfHoldingsMT535ReaderState.B1_16S,
                SwiftStatementOfHoldingsMT535ReaderState.B_99A,

            SwiftStatementOfHoldingsMT535ReaderState.B1_16S,
                SwiftStatementOfHoldingsMT535ReaderState.B_19A,
            SwiftStatementOfHoldingsMT535ReaderState.B1_16S,
                SwiftStatementOfHoldingsMT535ReaderState.B_92B,

            SwiftStatementOfHoldingsMT535ReaderState.B1_16S,
                SwiftStatementOfHoldingsMT535ReaderState.B_70E,
            SwiftStatementOfHoldingsMT535ReaderState.B1_16S,
                SwiftStatementOfHoldingsMT535ReaderState.B_16S,

            SwiftStatementOfHoldingsMT535ReaderState.B_99A,
                SwiftStatementOfHoldingsMT535ReaderState.B_19A,
            SwiftStatementOfHoldingsMT535ReaderState.B_99A,
                SwiftStatementOfHoldingsMT535ReaderState.B_92B,

            SwiftStatementOfHoldingsMT535ReaderState.B_99A,
                SwiftStatementOfHoldingsMT535ReaderState.B_70E,
            SwiftStatementOfHoldingsMT535ReaderState.B_99A,
                SwiftStatementOfHoldingsMT535ReaderState.B_16S,

            SwiftStatementOfHoldingsMT535ReaderState.B_19A,
                SwiftStatementOfHoldingsMT535ReaderState.B_19A,
            SwiftStatementOfHoldingsMT535ReaderState.B_19A,
                SwiftStatementOfHoldingsMT535ReaderState.B_92B,

            SwiftStatementOfHoldingsMT535ReaderState.B_19A,
                SwiftStatementOfHoldingsMT535ReaderState.B_70E,
            SwiftStatementOfHoldingsMT535ReaderState.B_19A,
                SwiftStatementOfHoldingsMT535ReaderState.B_16S,

            SwiftStatementOfHoldingsMT535ReaderState.B_92B,
                SwiftStatementOfHoldingsMT535ReaderState.B_70E,
            SwiftStatementOfHoldingsMT535ReaderState.B_92B,
                SwiftStatementOfHoldingsMT535ReaderState.B_16S,

            SwiftStatementOfHoldingsMT535ReaderState.B_70E,
                SwiftStatementOfHoldingsMT535ReaderState.B_16S,
            SwiftStatementOfHoldingsMT535ReaderState.B_16S,
                SwiftStatementOfHoldingsMT535ReaderState.B_16R,

            SwiftStatementOfHoldingsMT535ReaderState.B_16S,
                SwiftStatementOfHoldingsMT535ReaderState.EndOfText,
            SwiftStatementOfHoldingsMT535ReaderState.B_16S,
                SwiftStatementOfHoldingsMT535ReaderState.EndOfStream,

            SwiftStatementOfHoldingsMT535ReaderState.B_16S,
                SwiftStatementOfHoldingsMT535ReaderState.C_16R,
            SwiftStatementOfHoldingsMT535ReaderState.C_16R,
                SwiftStatementOfHoldingsMT535ReaderState.C_19A,

            SwiftStatementOfHoldingsMT535ReaderState.C_19A,
                SwiftStatementOfHoldingsMT535ReaderState.C_16S,
            SwiftStatementOfHoldingsMT535ReaderState.C_16S,
                SwiftStatementOfHoldingsMT535ReaderState.A_16R,

            SwiftStatementOfHoldingsMT535ReaderState.C_16S,
                SwiftStatementOfHoldingsMT535ReaderState.EndOfText,
            SwiftStatementOfHoldingsMT535ReaderState.C_16S,
                SwiftStatementOfHoldingsMT535ReaderState.EndOfStream,

            SwiftStatementOfHoldingsMT535ReaderState.EndOfText,
                SwiftStatementOfHoldingsMT535ReaderState.EndOfStream,
        };
    }

    /// <summary>
    /// Callers loop on ReadField and inspect State and Field after each call. An invalid sequence
    /// ends the loop with a SwiftException.
    /// </summary>
    public class SwiftStatementOfHoldingsMT535Reader
    {
        /// <summary>
        /// This is the source of fields, and its Options flags control how an unexpected end of
        /// stream is handled.
        /// </summary>
        private SwiftReader m_aSwiftReader;
        /// <summary>
        /// This is the flat pair array scanned by _Transition. When it is null, no pair checking
        /// happens.
        /// </summary>
        private SwiftStatementOfHoldingsMT535ReaderState[] m_vTransitionMap;
        /// <summary>
        /// Holds the last accepted state and is only replaced after a derived state passes the map
        /// check.
        /// </summary>
        private SwiftStatementOfHoldingsMT535ReaderState m_nState;
        /// <summary>
        /// Holds the most recent field from the wrapped reader, or null at end of stream. It is set
        /// before validation, so it still shows the field that caused a rejection.
        /// </summary>
        private SwiftField? m_aCurrentField;
        /// <summary>
        /// Stack of open blocks, where the last element is the innermost. Nested blocks such as
        /// SUBBAL inside FIN stack here, so after 16S:SUBBAL the context returns to FIN.
        /// </summary>
        private List<BlockType> m_aStack;

        /// <summary>
        /// Identifies which block-specific tag mapping applies to ordinary fields. Undefined means
        /// no block is open.
        /// </summary>
        private enum BlockType
        {
            Undefined,
            BlockA,
            BlockB,
            BlockB1,
            BlockC,
        };

        /// <summary>
        /// Uses the shared default map. The table is static and never written here, so instances
        /// share it.
        /// </summary>
        public SwiftStatementOfHoldingsMT535Reader(SwiftReader aSwiftReader)
            : this(aSwiftReader, SwiftStatementOfHoldingsMT535ReaderTransitionMap.g_vTransitionMap)
        {
        }

        /// <summary>
        /// Accepts any pair array, and a null array makes _Transition accept every derived state
        /// unchecked. Only the reader is tested for null.
        /// </summary>
        internal SwiftStatementOfHoldingsMT535Reader(
            SwiftReader aSwiftReader, SwiftStatementOfHoldingsMT535ReaderState[] vTransitionMap)
        {
            if (aSwiftReader == null)
            {
                throw new ArgumentNullException();
            }

            m_aSwiftReader = aSwiftReader;
            m_vTransitionMap = vTransitionMap;
            m_aStack = new List<BlockType>();

            // Every message must start from Start, which the map only lets advance to A_16R or
            // EndOfStream.
            m_nState = SwiftStatementOfHoldingsMT535ReaderState.Start;
            m_aCurrentField = null;
        }

        public SwiftReader SwiftReader
        {
            get
            {
                return m_aSwiftReader;
            }
        }

        public SwiftStatementOfHoldingsMT535ReaderState State
        {
            get
            {
                return m_nState;
            }
        }

        /// <summary>
        /// Is null before the first read, after Restart, and when the last read hit end of stream.
        /// </summary>
        public SwiftField? Field
        {
            get
            {
                return m_aCurrentField;
            }
        }

        /// <summary>
        /// Clears the block stack as well as the state, so nesting left over from a partly read or
        /// rejected message does not affect the next one. The wrapped reader's position is not
        /// touched.
        /// </summary>
        public void Restart()
        {
            m_nState = SwiftStatementOfHoldingsMT535ReaderState.Start;
            m_aCurrentField = null;
            m_aStack.Clear();
        }

        /// <summary>
        /// The field is stored before _Transition runs. If the transition throws, Field shows the
        /// offending field while State keeps the previous accepted state. The block stack may
        /// already have been pushed or popped by then.
        /// </summary>
        public SwiftStatementOfHoldingsMT535ReaderState ReadField()
        {
            m_aCurrentField = m_aSwiftReader.ReadField();
            _Transition(m_aCurrentField);
            return m_nState;
        }

        /// <summary>
        /// Maps tags inside GENL. 98A and 98C are further split by qualifier: STAT gives A_98a_STAT
        /// and PREP gives A_98a_PREP. The map then allows PREP only before STAT, after A_23G. Any
        /// other qualifier, or a tag not listed here, raises UnknownField.
        /// </summary>
        private SwiftStatementOfHoldingsMT535ReaderState _DeriveState_BlockA(SwiftField aField)
        {
            switch (aField.Tag)
            {
                case "28E": return SwiftStatementOfHoldingsMT535ReaderState.A_28E;
                case "13A": return SwiftStatementOfHoldingsMT535ReaderState.A_13A;
                case "20C": return SwiftStatementOfHoldingsMT535ReaderState.A_20C;
                case "23G": return SwiftStatementOfHoldingsMT535ReaderState.A_23G;
                case "98A":
                case "98C":
                    {
                        if (aField.Qualifier == "STAT")
                        {
                            return SwiftStatementOfHoldingsMT535ReaderState.A_98a_STAT;
                        }
                        else if (aField.Qualifier == "PREP")
                        {
                            return SwiftStatementOfHoldingsMT535ReaderState.A_98a_PREP;
                        }
                        else
                        {
                            throw new SwiftException(SwiftExceptionCode.UnknownField, aField);
                        }
                    }
                case "22F": return SwiftStatementOfHoldingsMT535ReaderState.A_22F;
                case "97A": return SwiftStatementOfHoldingsMT535ReaderState.A_97A;
                case "17B": return SwiftStatementOfHoldingsMT535ReaderState.A_17B;
            }

            throw new SwiftException(SwiftExceptionCode.UnknownField, aField);
        }

        /// <summary>
        /// Maps tags inside FIN. For 90A or 90B, the qualifiers MRKT and INDC both give the single
        /// state B_90a, and any other qualifier is rejected. Unlike block A, 98A and 98C here map
        /// to B_98a whatever their qualifier is.
        /// </summary>
        private SwiftStatementOfHoldingsMT535ReaderState _DeriveState_BlockB(SwiftField aField)
        {
            switch (aField.Tag)
            {
                case "35B" : return SwiftStatementOfHoldingsMT535ReaderState.B_35B;
                case "90A":
                case "90B":
                {
                    if (aField.Qualifier == "MRKT" ||
                        aField.Qualifier == "INDC")
                    {
                        return SwiftStatementOfHoldingsMT535ReaderState.B_90a;
                    }
                    else
                    {
                        throw new SwiftException(SwiftExceptionCode.UnknownField, aField);
                    }
                }
                case "94B" : return SwiftStatementOfHoldingsMT535ReaderState.B_94B;
                case "98A":
                case "98C": return SwiftStatementOfHoldingsMT535ReaderState.B_98a;
                case "93B" : return SwiftStatementOfHoldingsMT535ReaderState.B_93B;
                case "99A" : return SwiftStatementOfHoldingsMT535ReaderState.B_99A;
                case "19A" : return SwiftStatementOfHoldingsMT535ReaderState.B_19A;
                case "92B" : return SwiftStatementOfHoldingsMT535ReaderState.B_92B;
                case "70E": return SwiftStatementOfHoldingsMT535ReaderState.B_70E;
            }

            throw new SwiftException(SwiftExceptionCode.UnknownField, aField);
        }

        /// <summary>
        /// Inside SUBBAL only 93C, 94C and 70C are recognised, and every other tag raises
        /// UnknownField.
        /// </summary>
        private SwiftStatementOfHoldingsMT535ReaderState _DeriveState_BlockB1(SwiftField aField)
        {
            switch (aField.Tag)
            {
                case "93C": return SwiftStatementOfHoldingsMT535ReaderState.B1_93C;
                case "94C": return SwiftStatementOfHoldingsMT535ReaderState.B1_94C;
                case "70C": return SwiftStatementOfHoldingsMT535ReaderState.B1_70C;
            }

            throw new SwiftException(SwiftExceptionCode.UnknownField, aField);
        }

        /// <summary>
        /// Inside ADDINFO the only recognised ordinary field is 19A.
        /// </summary>
        private SwiftStatementOfHoldingsMT535ReaderState _DeriveState_BlockC(SwiftField aField)
        {
            if (aField.Tag == "19A")
            {
                return SwiftStatementOfHoldingsMT535ReaderState.C_19A;
            }

            throw new SwiftException(SwiftExceptionCode.UnknownField, aField);
        }

        /// <summary>
        /// Checks run in a fixed order: a null field means end of stream, then Unknown fields are
        /// rejected, then end-of-text is handled, then 16R and 16S. Only then are ordinary fields
        /// mapped. Because 16R and 16S are handled before block dispatch, they are recognised
        /// whichever block is open.
        /// </summary>
        private SwiftStatementOfHoldingsMT535ReaderState _DeriveState(SwiftField? aField)
        {
            if (aField == null)
            {
                return SwiftStatementOfHoldingsMT535ReaderState.EndOfStream;
            }

            if (aField.FieldType == SwiftFieldType.Unknown)
            {
                throw new SwiftException(SwiftExceptionCode.UnknownField, aField);
            }

            if (aField.FieldType == SwiftFieldType.EndOfText)
            {
                return SwiftStatementOfHoldingsMT535ReaderState.EndOfText;
            }

            // The push happens here, before _Transition checks the pair. A rejected 16R still
            // leaves its block on the stack.
            if (aField.FieldType == SwiftFieldType.StartOfBlock)
            {
                switch (aField.Content)
                {
                    case "GENL":
                    {
                        _EnterBlock(BlockType.BlockA);
                        return SwiftStatementOfHoldingsMT535ReaderState.A_16R;
                    }
                    case "FIN":
                    {
                        _EnterBlock(BlockType.BlockB);
                        return SwiftStatementOfHoldingsMT535ReaderState.B_16R;
                    }
                    case "SUBBAL":
                    {
                        _EnterBlock(BlockType.BlockB1);
                        return SwiftStatementOfHoldingsMT535ReaderState.B1_16R;
                    }
                    case "ADDINFO":
                    {
                        _EnterBlock(BlockType.BlockC);
                        return SwiftStatementOfHoldingsMT535ReaderState.C_16R;
                    }
                    default:
                    {
                        throw new SwiftException(SwiftExceptionCode.UnexpectedField, aField);
                    }
                }
            }

            // Pops the innermost block. The state returned depends only on the block name in the
            // field content.
            if (aField.FieldType == SwiftFieldType.EndOfBlock)
            {
                switch (aField.Content)
                {
                    case "GENL":
                    {
                        _LeaveBlock();
                        return SwiftStatementOfHoldingsMT535ReaderState.A_16S;
                    }
                    case "FIN":
                    {
                        _LeaveBlock();
                        return SwiftStatementOfHoldingsMT535ReaderState.B_16S;
                    }
                    case "SUBBAL":
                    {
                        _LeaveBlock();
                        return SwiftStatementOfHoldingsMT535ReaderState.B1_16S;
                    }
                    case "ADDINFO":
                    {
                        _LeaveBlock();
                        return SwiftStatementOfHoldingsMT535ReaderState.C_16S;
                    }
                    default:
                    {
                        throw new SwiftException(SwiftExceptionCode.UnexpectedField, aField);
                    }
                }
            }

            // An ordinary field with no block open gets Undefined and is rejected as
            // UnexpectedField.
            switch (_CurrentBlock())
            {
                case BlockType.BlockA:
                {
                    return _DeriveState_BlockA(aField);
                }
                case BlockType.BlockB:
                {
                    return _DeriveState_BlockB(aField);
                }
                case BlockType.BlockB1:
                {
                    return _DeriveState_BlockB1(aField);
                }
                case BlockType.BlockC:
                {
                    return _DeriveState_BlockC(aField);
                }
                default:
                {
                    throw new SwiftException(SwiftExceptionCode.UnexpectedField, aField);
                }
            }
        }

        /// <summary>
        /// Scans pairs linearly, and the first pair matching (current, derived) is accepted. For
        /// example, in state A_20C a 23G field derives A_23G, which is in the table, so the state
        /// becomes A_23G. A 22F in that same state derives A_22F, but (A_20C, A_22F) is absent, so
        /// UnexpectedField is thrown.
        /// </summary>
        private void _Transition(SwiftField? aField)
        {
            var nState = _DeriveState(aField);
            if (m_vTransitionMap != null)
            {
                for (int i = 0; i < m_vTransitionMap.Length; i += 2)
                {
                    if (m_nState == m_vTransitionMap[i] &&
                        nState == m_vTransitionMap[i + 1])
                    {
                        m_nState = nState;
                        return;
                    }
                }

                // State transition not found.
                if (nState == SwiftStatementOfHoldingsMT535ReaderState.EndOfStream)
                {
                    // When IgnoreUnexpectedEndOfStream is set, an end of stream in any state falls
                    // through and is accepted as EndOfStream. Otherwise the exception reports the
                    // line before the reader's current Line.
                    if (0 == (m_aSwiftReader.Options & SwiftOptions.IgnoreUnexpectedEndOfStream))
                    {
                        throw new SwiftException(
                            SwiftExceptionCode.UnexpectedEndOfStream, m_aSwiftReader.Line - 1);
                    }
                }
                else
                {
                    throw new SwiftException(SwiftExceptionCode.UnexpectedField, aField);
                }
            }

            // This is reached only for a tolerated end of stream or when no map is set. In both
            // cases the derived state is taken without a pair check.
            m_nState = nState;
        }

        /// <summary>
        /// Returns the top of the stack, or Undefined when the stack is empty.
        /// </summary>
        private BlockType _CurrentBlock()
        {
            int n = m_aStack.Count - 1;
            if (m_aStack.Count > 0)
            {
                return m_aStack[n];
            }

            return BlockType.Undefined;
        }

        private void _EnterBlock(BlockType aBlock)
        {
            m_aStack.Add(aBlock);
        }

        /// <summary>
        /// Removes and returns the last pushed block. The caller in _DeriveState ignores the
        /// returned value.
        /// </summary>
        private BlockType _LeaveBlock()
        {
            int n = m_aStack.Count - 1;
            var eResult = m_aStack[n];
            m_aStack.RemoveAt(n);
            return eResult;
        }
    }
}
