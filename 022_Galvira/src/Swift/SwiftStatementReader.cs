using System;

namespace Galvira.Swift {

    /// <summary>
    /// SwiftStatementReader lets you conveniently read an MT940 or MT942 Swift
    /// Statement.
    /// <para>
    /// Internally, the reader passes through states according to the possible fields
    /// to be encountered, and via a declarative method determines the next state when
    /// the next field has been read.
    /// </para>
    /// <para>
    /// In addition to reading Swift MT94x mesages with ReadField, SwiftStatementReader.StatementLine
    /// and SwiftStatementReader.RunningBalance allow you to read statement lines and the corresponding
    /// running balance one by one as you read through the statement.
    /// </para>
    /// </summary>
    /// <!-- internally based on SwiftReader -->
    public class SwiftStatementReader {

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="aSwiftReader">An open SwiftReader instance.</param>
        /// <param name="nMT">The expected MT field. Must be either 940, 942, 999 (undetermined), or 0.</param>
        /// <exception cref="ArgumentNullException">
        /// aSwiftReader is null.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// The nMT paramater is none of the allowed values listed above.
        /// </exception>
        public SwiftStatementReader(SwiftReader aSwiftReader, int nMT) {
            if(aSwiftReader == null) {
                throw new ArgumentNullException();
            }
            // 0 and 999 select the most tolerant reader options; 999 additionally lets MT be
            // determined from the content.
            switch(nMT) {
            case 0:
            case 940:
            case 942:
            case 999:
                break;
            default:
                throw new ArgumentOutOfRangeException();
            }
            m_aSwiftReader = aSwiftReader;
            _Reset(nMT);
        }


        /// <summary>
        /// The underlying SwiftReader.
        /// </summary>
        public SwiftReader SwiftReader {
            get {
                return m_aSwiftReader;
            }
        }


        /// <summary>
        /// The actual MT type read. If known ahead of time, implicit in the
        /// message structure, this will return the expected MT type. Otherwise, if
        /// the statement doesn't allow differentiation between MT940 and MT942,
        /// and you passed 999 as nMT to the constructor, MT returns 999 before reading
        /// the fist tag, and corresponding to the MT read afterwards.
        /// </summary>
        public int MT {
            get {
                return m_nActualMT;
            }
        }


        /// <summary>
        /// The current state.
        /// </summary>
        public SwiftStatementReaderState State {
            get {
                return m_nState;
            }
        }


        /// <summary>
        /// The current field, or null if the current state is Start.
        /// </summary>
        public SwiftField Field {
            get {
                return m_aCurrentField;
            }
        }


        /// <summary>
        /// The most recently parsed SwiftStatementLine.
        /// </summary>
        public SwiftStatementLine StatementLine {
            get {
                return m_aStatementLine;
            }
        }


        /// <summary>
        /// The running balance of the Statement. This is updated right after a
        /// new statement line has been parsed (e.g. when State == SwiftStatementReaderState.StatementLine),
        /// and when an opening or closing balance has been read.
        /// </summary>
        public SwiftBalance RunningBalance {
            get {
                return m_aRunningBalance;
            }
        }


        /// <summary>
        /// Reads the next field from the SwiftReader, updates State, Field, and StatementLine,
        /// RunningBalance and MT as needed, and returns the new state.
        /// 
        /// <para>
        /// If and when the end of the stream is reached, State returns EndOfStream.
        /// </para>
        /// </summary>
        /// <returns>
        /// The new state.
        /// </returns>
        /// <exception cref="SwiftException">
        /// The next field has unknown type.
        /// </exception>
        public SwiftStatementReaderState ReadField() {

            // check for end of stream
            if(m_nState == SwiftStatementReaderState.EndOfStream) {
                return SwiftStatementReaderState.EndOfStream;
            }

            // end of text automatically resets us for the next statement
            if(m_nState == SwiftStatementReaderState.EndOfText) {
                // Each statement after EndOfText starts with a fresh running balance and the
                // originally expected MT.
                _Reset(m_nExpectMT);
            }

            _ReadField();
            m_nState = _DeriveState(m_aCurrentField);
            switch(m_nState) {

            case SwiftStatementReaderState.TranRefNo:    // :20:
                // A 20 with content STARTDISP identifies the statement as MT942.
                if(m_aCurrentField.Content == "STARTDISP") {
                    _SetActualMT(942);
                }
                break;

            case SwiftStatementReaderState.OpeningBal:   // :60F: or :60M:
                _SetActualMT(940);
                m_aOpeningBalance = m_aCurrentField.ParseBalance();
                // If the balance cannot be parsed, the running balance keeps its previous value.
                if(m_aOpeningBalance != null) {
                    m_aRunningBalance = m_aOpeningBalance.Clone();
                }
                break;

            case SwiftStatementReaderState.ClosingBal:   // :62F: or :62M:
                SwiftBalance aClosingBalance = m_aCurrentField.ParseBalance();
                if(aClosingBalance != null) {
                    m_aRunningBalance = aClosingBalance;
                }
                // The opening balance is cleared so its entry date year does not leak into the
                // next statement.
                m_aOpeningBalance = null;
                break;

            case SwiftStatementReaderState.FloorLmtInd1: // first occurrence of :34F:
                _SetActualMT(942);
                // Assumes 34F content begins with a three-letter currency code; shorter content
                // throws.
                m_aRunningBalance.Currency = m_aCurrentField.Content.Substring(0, 3);
                break;

            case SwiftStatementReaderState.StatementLine: // :61:
                bool useOpeningBalanceEntryDate = m_aSwiftReader.Options.HasFlag(SwiftOptions.UseOpeningBalanceEntryDateYear);

                // The opening balance is passed only with UseOpeningBalanceEntryDateYear, to
                // supply the year for the entry date.
                m_aStatementLine = new SwiftStatementLine(m_aCurrentField,
                    (useOpeningBalanceEntryDate) ? m_aOpeningBalance : null);
                _ProcessStatementLine();
                // A following 86 is consumed here and merged into the statement line, so callers
                // never see it as its own state.
                if(m_aNextField != null && m_aNextField.Tag == "86") { // :86:
                    _ReadField();
                    m_aStatementLine.AugmentInfoToAcctOwner(m_aCurrentField);
                }
                break;

            }
            return m_nState;
        }


        // reads the next field from the underlying SwiftReader

        private void _ReadField() {
            // Keeps one field of lookahead; the first call primes it.
            if(m_aCurrentField == null && m_aNextField == null) {
                // first field
                m_aNextField = m_aSwiftReader.ReadField();
            }

            // end of text for STARTDISP statement
            if(_DeriveState(m_aNextField) == SwiftStatementReaderState.TranRefNo &&
                    m_aCurrentField != null && m_aCurrentField.FieldType != SwiftFieldType.EndOfText) {
                m_aCurrentField = new SwiftField(SwiftFieldType.EndOfText);
            }
            else {
                m_aCurrentField = m_aNextField;
                // Once the lookahead is null, reading stops and the current field stays null,
                // giving EndOfStream.
                if(m_aNextField != null) {
                    m_aNextField = m_aSwiftReader.ReadField();
                }
            }
        }


        // applies the running balance currency to the statement line and updates the running balance
        private void _ProcessStatementLine() {
            // Assign the running balance currency to all :61: with XXX or no currency code.
            // Assign the running balance currency truncated to 2 chars plus funds code
            // to all :61: with XX as currency code.
            if ((m_aRunningBalance.Currency != null) && (m_aRunningBalance.Currency != "XXX") && !m_aRunningBalance.Currency.StartsWith("XX"))
            {
                if ((m_aStatementLine.Currency == null) || (m_aStatementLine.Currency == "XXX"))
                {
                    m_aStatementLine.Currency = m_aRunningBalance.Currency;
                }
                else if (m_aStatementLine.Currency.StartsWith("XX")) // Funds code currency
                {
                    // Keeps the first two letters of the balance currency and appends the line's
                    // funds code, e.g. balance EUR, code X gives EUX.
                    m_aStatementLine.Currency = m_aRunningBalance.Currency.Substring(0, 2) + m_aStatementLine.FundsCode;
                }
            }

            // We don't check whether or not line amounts balance.
            m_aRunningBalance.Add(m_aStatementLine.DecValue);

            // Set running balance date from entry date.
            m_aRunningBalance.Date = m_aStatementLine.EntryDate;
        }


        // returns the machine state corresponding to aField.

        private SwiftStatementReaderState _DeriveState(SwiftField aField) {
            if(aField == null) {
                return SwiftStatementReaderState.EndOfStream;
            }
            if(aField.FieldType == SwiftFieldType.EndOfText) {
                return SwiftStatementReaderState.EndOfText;
            }
            switch(aField.Tag) {
            case "20":                                    // :20:
                return SwiftStatementReaderState.TranRefNo;
            case "21":                                    // :21:
                return SwiftStatementReaderState.RelRef;
            case "25":                                    // :25:
                return SwiftStatementReaderState.AcctId;
            case "28":                                    // :28: or :28C:
            case "28C":
                return SwiftStatementReaderState.StmtNo;
            case "60F":                                   // :60F: or :60M:
            case "60M":
                return SwiftStatementReaderState.OpeningBal;
            case "61":                                    // :61:
                return SwiftStatementReaderState.StatementLine;
            case "62F":                                   // :62F: or :62M:
            case "62M":
                return SwiftStatementReaderState.ClosingBal;
            case "64":                                    // :64:
                return SwiftStatementReaderState.ClosingAvailBal;
            case "65":                                    // :65:
                return SwiftStatementReaderState.ForwardAvailBal;
            case "86":                                    // :86:
                return SwiftStatementReaderState.InfoToAcctOwner;
            case "34F":                                   // first occurrence is :34F:. second occurrence is :34F:
                // The second consecutive 34F becomes FloorLmtInd2; any further 34F alternates back
                // to FloorLmtInd1.
                if(m_nState == SwiftStatementReaderState.FloorLmtInd1) {
                    return SwiftStatementReaderState.FloorLmtInd2;
                }
                return SwiftStatementReaderState.FloorLmtInd1;
            case "13":                                    // :13: or :13D:
            case "13D":
                return SwiftStatementReaderState.DateTimeInd;
            case "90D":                                   // :90D:
                return SwiftStatementReaderState.NumSumDebEntries;
            case "90C":                                   // :90C:
                return SwiftStatementReaderState.NumSumCredEntries;
            case "NS":                                    // NS
                return SwiftStatementReaderState.NonSwiftHeader;
            case "OS":                                    // OS
                return SwiftStatementReaderState.NonSwiftInfo;
            default:
                return SwiftStatementReaderState.UnknownField;
            }
        }


        // (re)initializes the state

        private void _Reset(int nMT) {
            m_nState = SwiftStatementReaderState.Start;
            m_nExpectMT = nMT;
            m_nActualMT = nMT;
            m_aRunningBalance = new SwiftBalance();
            _SetSwiftReaderOptions(nMT);
        }


        // sets the actual MT type

        private void _SetActualMT(int nMT) {
            _SetSwiftReaderOptions(nMT);
            // Only an undetermined MT (999) is replaced; a fixed expected MT stays reported,
            // although reader options still change.
            if(m_nActualMT == 999) {
                m_nActualMT = nMT;
            }
        }


        // sets the SwiftReader options according to MT type

        private void _SetSwiftReaderOptions(int nMT) {
            SwiftOptions eOptions;
            switch(nMT) {
            case 940:
                eOptions = SwiftOptions.RecommendedMT940;
                break;
            case 942:
                eOptions = SwiftOptions.RecommendedMT942;
                break;
            default:
                eOptions = SwiftOptions.MaxTolerance;
                break;
            }
            m_aSwiftReader.Options = eOptions;
        }


        private SwiftReader m_aSwiftReader;
        private int m_nExpectMT;
        private int m_nActualMT;
        private SwiftStatementReaderState m_nState;
        private SwiftField m_aCurrentField;
        private SwiftField m_aNextField;
        private SwiftStatementLine m_aStatementLine;
        private SwiftBalance m_aRunningBalance;
        private SwiftBalance m_aOpeningBalance; // used for year of entry date

    } // SwiftStatementReader class
} // Galvira.Swift namespace
