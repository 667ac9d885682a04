/*
 * Reads and writes securities statements of holdings held as SWIFT MT 535 or MT 571 messages, and
 * exposes the financial instruments they contain as a read-only list. Loading runs from a file
 * name, stream or text reader down to a SwiftReader, then through a message-type-specific reader
 * whose state names the field it stands on; ReadMessage dispatches each state to a _Set… or _Read…
 * helper that validates the field and updates the statement's fields. Instrument blocks are handed
 * to SwiftStatementOfHoldingsFinancialInstrument.Read, which consumes their fields and leaves the
 * reader on the next one. Saving builds MT 535 fields from the same state through the
 * _GenerateField… helpers and writes GENL, one block per instrument, and an optional ADDINFO
 * block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Galvira.Swift
{
    // A statement of holdings collects information about securities holdings
    // using the MT 535 or MT 571 SWIFT message.

    public sealed class SwiftStatementOfHoldings : System.Collections.IList
    {
        /// <summary>
        /// _Reset gives a fresh statement page 1 as a single page, null dates and times, no account
        /// and no instruments; the total value stays at the decimal default of 0 and the currency
        /// at null, so IsCompleteField19A is false until a currency is set.
        /// </summary>
        public SwiftStatementOfHoldings( )
        {
            _Reset( );
        }

        // Loading statements.
        // -------------------

        // Loads a statement of holdings from a file.
        // You must specify whether the file is expected to contain an MT 535 or MT 571 message.
        public static SwiftStatementOfHoldings Load( string sFilename, int nMT )
        {
            if ( sFilename == null )
                throw new ArgumentNullException( );
            // FileShare.Read lets other readers open the file meanwhile; the using block disposes
            // the FileStream once the stream overload returns or throws.
            using ( FileStream aFile = new FileStream( sFilename, FileMode.Open, FileAccess.Read, FileShare.Read ) )
                return Load( aFile, nMT );
        }

        // Loads a statement of holdings from a stream.
        // You must specify whether the stream is expected to contain an MT 535 or MT 571 message.
        public static SwiftStatementOfHoldings Load( Stream aStream, int nMT )
        {
            if ( aStream == null )
                throw new ArgumentNullException( );
            // Disposing the StreamReader also closes aStream, so a caller's stream cannot be
            // reused after loading; the reader decodes with the same encoding SaveMT535 writes
            // with.
            using ( TextReader aTextReader = new StreamReader( aStream, SwiftReader.Encoding ) )
                return Load( aTextReader, nMT );
        }

        // Loads a statement of holdings from a text input stream.
        // You must specify whether the stream is expected to contain an MT 535 or MT 571 message.
        public static SwiftStatementOfHoldings Load( TextReader aReader, int nMT )
        {
            if ( aReader == null )
                throw new ArgumentNullException( );

            // Loading always reads every message in the input (Read with fAll set), merging them
            // into one statement.
            SwiftReader aSwiftReader = new SwiftReader( aReader, SwiftOptions.MaxTolerance );
            return Read( nMT, aSwiftReader );
        }

        // Reads a statement of holdings from a SWIFT Reader.
        // You must specify whether the stream is expected to contain an MT 535 or MT 571 message.
        public static SwiftStatementOfHoldings Read( int nMT, SwiftReader aReader )
        {
            // Passing true makes the result hold the contents of all messages the reader still
            // has, not just the next one.
            return Read( nMT, aReader, true );
        }

        // Reads a statement of holdings from a SWIFT Reader.
        // You must specify whether the stream is expected to contain an MT 535 or MT 571 message.
        public static SwiftStatementOfHoldings Read( int nMT, SwiftReader aReader, bool fAll )
        {
            // The message type is checked before the reader, so an unsupported type throws
            // ArgumentException even when aReader is null.
            if ((nMT != 535)&&(nMT != 571))
                throw new ArgumentException( );
            if ( aReader == null )
                throw new ArgumentNullException( );

            // All messages read below accumulate into this single instance.
            SwiftStatementOfHoldings aStatement = new SwiftStatementOfHoldings( );

            // Each branch builds the wrapper reader once and keeps it across messages, so its
            // state carries over from one ReadMessage call to the next.
            if ( nMT == 535 )
            {
                SwiftStatementOfHoldingsMT535Reader aMT535Reader = new SwiftStatementOfHoldingsMT535Reader( aReader );
                // False from the first ReadMessage means the stream ended before any field, so the
                // caller gets null rather than an empty statement.
                if ( !aStatement.ReadMessage( aMT535Reader ) )
                    return null;
                // Each further message adds its instruments to the same list, while page, date,
                // account and total fields are overwritten by whichever later message sets them;
                // the loop stops when ReadMessage reports end of stream.
                if ( fAll )
                    while ( aStatement.ReadMessage( aMT535Reader ) )
                    { 
                    }
            }
            else
            {
                SwiftStatementOfHoldingsMT571Reader aMT571Reader = new SwiftStatementOfHoldingsMT571Reader( aReader );
                if ( !aStatement.ReadMessage( aMT571Reader ) )
                    return null;
                if ( fAll )
                    while ( aStatement.ReadMessage( aMT571Reader ) )
                    {
                    }
            }

            // Reached only after at least one message was read.
            return aStatement;
        }

        // Saving statements.
        // ------------------

        // Writes the statement of holdings to a file using the MT 535 message type.
        public void SaveMT535( string sFilename )
        {
            if ( sFilename == null )
                throw new ArgumentNullException( "sFilename" );
            // FileMode.Create truncates an existing file, and FileShare.None keeps other handles
            // off it until writing is done.
            using ( FileStream aFile = new FileStream( sFilename, FileMode.Create, FileAccess.Write, FileShare.None ) )
                SaveMT535( aFile );
        }

        // Writes the statement of holdings to a stream using the MT 535 message type.
        public void SaveMT535( Stream aStream )
        {
            if ( aStream == null )
                throw new ArgumentNullException( "aStream" );
            // Disposing the StreamWriter flushes buffered text and closes aStream, so all output
            // reaches the stream before this method returns.
            using ( StreamWriter aTextWriter = new StreamWriter( aStream, SwiftReader.Encoding ) )
                SaveMT535( aTextWriter );
        }

        // Writes the statement of holdings to a text output stream using the MT 535 message type.
        public void SaveMT535( TextWriter aWriter )
        {
            if ( aWriter == null )
                throw new ArgumentNullException( "aWriter" );

            // Writing uses the default options, whereas loading uses maximum tolerance.
            SwiftWriter aSwiftWriter = new SwiftWriter( aWriter, SwiftOptions.Default );

            // The total-value flag is left at its default here.
            WriteMT535( aSwiftWriter );
        }

        // Writes the statement of holdings to a SWIFT writer text output stream using the MT 535 message type.
        public void WriteMT535( SwiftWriter aWriter, bool fUpdateTotalValue = false )
        {
            // GENL Block

            aWriter.WriteStartOfBlock( "GENL" );

            // 28E: Message Index / Total
            aWriter.WriteField( _GenerateField28E( ) );

            // 20C: Sender's Reference
            aWriter.WriteField( _GenerateField20C( ) );

            // 23G: Function of the Message
            aWriter.WriteField( _GenerateField23G( ) );

            // 98a: Preparation Date
            if ( IsCompleteField98a( "PREP", m_aPreparationDate, m_aPreparationTime ) )
                aWriter.WriteField( _GenerateField98a( "PREP", m_aPreparationDate, m_aPreparationTime ) );

            // 98a: Statement Date/Time
            aWriter.WriteField( _GenerateField98a( "STAT", m_aStatementDate, m_aStatementTime ) );

            // 22F: Indicator
            aWriter.WriteField( _GenerateField22F( ) );

            // 97A: Safekeeping Account
            aWriter.WriteField( _GenerateField97A( ) );

            // 17B: Active/Inactive Code
            aWriter.WriteField( _GenerateField17B( ) );

            // The GENL block always carries 28E, 20C, 23G, STAT, 22F, 97A and 17B; only the
            // preparation date is skipped when its date is null.
            aWriter.WriteEndOfBlock( "GENL" );

            // Financial Instruments

            foreach ( SwiftStatementOfHoldingsFinancialInstrument aFinancialInstrument in m_vaFinancialInstruments )
                aFinancialInstrument.WriteMT535( aWriter, false );

            // Total Value

            if ( IsCompleteField19A( ) )
            {
                // The ADDINFO block, and with it 19A, appears only when the currency has exactly
                // three characters; a total of zero is still written once a currency is set.
                aWriter.WriteStartOfBlock( "ADDINFO" );
                aWriter.WriteField( _GenerateField19A( ) );
                aWriter.WriteEndOfBlock( "ADDINFO" );
            }

            // One end-of-text is written per call, so each call produces exactly one message,
            // whatever page fields the statement carries.
            aWriter.WriteEndOfText( );
        }

        // Generates a field for MT535.
        SwiftField _GenerateField28E( )
        {
            // Content is the page number, a slash, then the extension method's string for the
            // continuation indicator; _SetPageFromField28E reads this back and accepts only ONLY,
            // LAST or MORE after the slash.
            return new SwiftField( "28E",
                m_nPageNumber.ToString( ) + "/" + m_nContinuationIndicator.GetContinuationIndicatorString( ) );
        }

        // Generates a field for MT535.
        SwiftField _GenerateField20C( )
        {
            // Use a blank sender's reference.
            return new SwiftField( "20C", "SEME", "NONREF" );
        }

        // Generates a field for MT535.
        SwiftField _GenerateField23G( )
        {
            // It's always a new message.
            return new SwiftField( "23G", "NEWM" );
        }

        // Generates a date/time field.
        static SwiftField _GenerateField98a( string sQualifier, SwiftDate tDate, SwiftTime tTime )
        {
            // A null time selects option A with the date alone, otherwise option C with date and
            // time run together; for example, a date plus time of 093000 becomes 98C with 14
            // characters, the length _SetStatementDateFromField98a and
            // _SetPreparationDateFromField98a require.
            if ( tTime.IsNull )
                return new SwiftField( "98A", sQualifier, tDate.ToString( ) );
            else
                return new SwiftField( "98C", sQualifier, tDate.ToString( ) + tTime.ToString( ) );
        }

        // Generates a field for MT535.
        SwiftField _GenerateField22F( )
        {
            // It's always a customer-provided statement.
            return new SwiftField( "22F", "STTY", "CUST" );
        }

        // Generates a field for MT535
        SwiftField _GenerateField97A( )
        {
            // Rejoins the two parts that _SetSecuritiesAccountInformation split at the first
            // slash; C# concatenation turns a null part into an empty string, so an unset account
            // yields just "/".
            string sContent = m_sSecuritiesBankCode + "/" + m_sSecuritiesAccountNumber;
            return new SwiftField( "97A", "SAFE", sContent );
        }

        // Generates a field for MT535
        SwiftField _GenerateField17B( )
        {
            // Derived from the list at write time: any instrument gives Y, an empty list gives N,
            // matching the values _HoldingsExist accepts when reading.
            string sContent = m_vaFinancialInstruments.Count > 0
                ? "Y" : "N";
            return new SwiftField( "17B", "ACTI", sContent );
        }

        // Generates a field for MT535
        SwiftField _GenerateField19A( )
        {
            // The sign travels as an N prefix, not a minus: for a total of -1234.5 in EUR, fSign
            // is true, dAbsValue is 1234.5, and the content is N, EUR, then SwiftAmt's formatting
            // of 1234.5. _ReadTotalValue detects the N by finding a letter at index 3.
            bool fSign = m_dSignedTotalValue < 0;
            decimal dAbsValue = fSign ? -m_dSignedTotalValue : m_dSignedTotalValue;
            string sContent = ( fSign ? "N" : "" )
                + m_sTotalValueCurrency
                + SwiftAmt.Format( dAbsValue );
            return new SwiftField( "19A", "HOLP", sContent );
        }

        // Checking fields.
        // ----------------

        // Returns true if a field is complete enough to be generated for MT535.
        public bool IsCompleteField28E( )
        {
            // Page number is not checked here; only an undefined indicator makes 28E incomplete.
            return m_nContinuationIndicator != SwiftStatementOfHoldingsContinuationIndicator.Undefined;
        }

        // Returns true if a field is complete enough to be generated for MT535.
        public static bool IsCompleteField98a( string sQualifier, SwiftDate tDate, SwiftTime tTime )
        {
            // Time is optional because _GenerateField98a falls back to option A when the time is
            // null; a null date makes the field incomplete whatever the time holds.
            return !string.IsNullOrEmpty( sQualifier ) && !tDate.IsNull;
        }

        // Returns true if a field is complete enough to be generated for MT535.
        public bool IsCompleteField19A( )
        {
            // We need a total value signed amount, and a currency.
            if ( m_sTotalValueCurrency == null )
                return false;
            // Only the currency is checked, since a decimal total always has a value; any three
            // characters pass, letters or not.
            return m_sTotalValueCurrency.Length == 3;
        }

        // Statement properties.
        // ---------------------

        public int PageNumber
        {
            // Setters below store values as given; _SetPage's 0 to 99999 range check applies only
            // on the parsing path.
            get
            {
                return m_nPageNumber;
            }
            set
            {
                m_nPageNumber = value;
            }
        }

        /// <summary>
        /// Undefined makes IsCompleteField28E false; reading 28E never produces it, while reading
        /// 28 can.
        /// </summary>
        public SwiftStatementOfHoldingsContinuationIndicator ContinuationIndicator
        {
            get
            {
                return m_nContinuationIndicator;
            }
            set
            {
                m_nContinuationIndicator = value;
            }
        }

        public SwiftDate StatementDate
        {
            get
            {
                return m_aStatementDate;
            }
            set
            {
                m_aStatementDate = value;
            }
        }

        /// <summary>
        /// Leaving this null makes the writer emit 98A for the statement date instead of 98C.
        /// </summary>
        public SwiftTime StatementTime
        {
            get
            {
                return m_aStatementTime;
            }
            set
            {
                m_aStatementTime = value;
            }
        }

        public SwiftDate PreparationDate
        {
            get
            {
                return m_aPreparationDate;
            }
            set
            {
                m_aPreparationDate = value;
            }
        }

        public SwiftTime PreparationTime
        {
            get
            {
                return m_aPreparationTime;
            }
            set
            {
                m_aPreparationTime = value;
            }
        }

        /// <summary>
        /// Combined with SecuritiesAccountNumber into the 97A content as bank code, slash, account
        /// number.
        /// </summary>
        public string SecuritiesBankCode
        {
            get
            {
                return m_sSecuritiesBankCode;
            }
            set
            {
                m_sSecuritiesBankCode = value;
            }
        }

        public string SecuritiesAccountNumber
        {
            get
            {
                return m_sSecuritiesAccountNumber;
            }
            set
            {
                m_sSecuritiesAccountNumber = value;
            }
        }

        /// <summary>
        /// Signed: a negative value is written with the N prefix and its absolute amount.
        /// </summary>
        public decimal TotalValue
        {
            get
            {
                return m_dSignedTotalValue;
            }
            set
            {
                m_dSignedTotalValue = value;
            }
        }

        /// <summary>
        /// Must be exactly three characters for the total value to be written at all.
        /// </summary>
        public string TotalValueCurrency
        {
            get
            {
                return m_sTotalValueCurrency;
            }
            set
            {
                m_sTotalValueCurrency = value;
            }
        }

        // Financial instruments.
        // ----------------------

        public int NumberOfFinancialInstruments
        {
            get
            {
                // Same count as ICollection.Count, taken from the underlying list.
                return m_vaFinancialInstruments.Count;
            }
        }

        public SwiftStatementOfHoldingsFinancialInstrument this[ int nIndex ]
        {
            get
            {
                // The explicit check gives an ArgumentOutOfRangeException without a parameter name
                // for any index outside 0 to Count-1, including any index on an empty statement.
                if ( nIndex < 0 || nIndex >= m_vaFinancialInstruments.Count )
                    throw new ArgumentOutOfRangeException( );
                return m_vaFinancialInstruments[ nIndex ];
            }
        }

        // IList members.
        // --------------

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator( )
        {
            // The list's own enumerator is returned, so adding an instrument while enumerating
            // makes the next MoveNext throw InvalidOperationException.
            return m_vaFinancialInstruments.GetEnumerator( );
        }

        bool System.Collections.IList.IsReadOnly
        {
            get
            {
                // Read-only only through IList: every IList mutator below throws, but
                // AddFinancialInstrument and the reading methods still grow the list.
                return true;
            }
        }

        object System.Collections.IList.this[ int nIndex ]
        {
            get
            {
                // No range check of its own; the list indexer throws ArgumentOutOfRangeException
                // for bad indices.
                return m_vaFinancialInstruments[ nIndex ];
            }
            set
            {
                // Replacing an element is refused like every other IList mutation.
                throw new NotSupportedException( );
            }
        }

        void System.Collections.IList.RemoveAt( int nIndex )
        {
            throw new NotSupportedException( );
        }

        void System.Collections.IList.Insert( int nIndex, object aObject )
        {
            throw new NotSupportedException( );
        }

        void System.Collections.IList.Remove( object aObject )
        {
            throw new NotSupportedException( );
        }

        bool System.Collections.IList.Contains( object aObject )
        {
            // Membership and IndexOf delegate to the list, so they compare using the instruments'
            // Equals.
            return ( (System.Collections.IList)m_vaFinancialInstruments ).Contains( aObject );
        }

        void System.Collections.IList.Clear( )
        {
            throw new NotSupportedException( );
        }

        int System.Collections.IList.IndexOf( object aObject )
        {
            return ( (System.Collections.IList)m_vaFinancialInstruments ).IndexOf( aObject );
        }

        int System.Collections.IList.Add( object aObject )
        {
            throw new NotSupportedException( );
        }

        bool System.Collections.IList.IsFixedSize
        {
            get
            {
                // Fixed size refers to the IList view only, since the class itself can still add
                // instruments.
                return true; // We don't support any add or remove operations.
            }
        }

        // ICollection members.
        // --------------------

        bool System.Collections.ICollection.IsSynchronized
        {
            get
            {
                // Reports the list's own setting, which for List<T> is false; callers must lock
                // SyncRoot themselves.
                return ( (System.Collections.ICollection)m_vaFinancialInstruments ).IsSynchronized;
            }
        }

        int System.Collections.ICollection.Count
        {
            get
            {
                return m_vaFinancialInstruments.Count;
            }
        }

        void System.Collections.ICollection.CopyTo( Array vArray, int nIndex )
        {
            ( (System.Collections.ICollection)m_vaFinancialInstruments ).CopyTo( vArray, nIndex );
        }

        object System.Collections.ICollection.SyncRoot
        {
            get
            {
                // Locks should be taken on the inner list, which is the object returned here.
                return m_vaFinancialInstruments;
            }
        }

        // Public methods.
        // ---------------

        // Adds a financial instrument to the statement of holdings.
        public void AddFinancialInstrument( SwiftStatementOfHoldingsFinancialInstrument aFinancialInstrument )
        {
            // No validation or duplicate check is made; the same instrument added twice appears
            // twice and is written twice.
            m_vaFinancialInstruments.Add( aFinancialInstrument );
        }

        // Private methods.
        // ----------------

        // Sets page fields.
        void _SetPage( int nPageNumber, SwiftStatementOfHoldingsContinuationIndicator nContinuationIndicator )
        {
            // The range matches the five numeric digits the page subfield allows; both fields are
            // assigned only after the check passes, so a failure leaves the statement unchanged.
            if ( nPageNumber < 0 || nPageNumber > 99999 )
                throw new ArgumentOutOfRangeException( );
            m_nPageNumber = nPageNumber;
            m_nContinuationIndicator = nContinuationIndicator;
        }

        // Sets page fields.
        void _SetPageFromField28( SwiftField aField )
        {
            // Field 28 (MT 571) uses the non-generic layout of page number, optional slash and
            // optional numeric indicator.
            if ( aField.FieldType != SwiftFieldType.NonGenericField )
                throw new SwiftException( SwiftExceptionCode.MalformedFieldContent, aField );

            int nPageNumber = 0;
            var nContinuationIndicator = SwiftStatementOfHoldingsContinuationIndicator.Undefined;

            int nPos = 0;
            // Up to five digits ending at a slash; a null result leaves the page number at 0.
            string sPageNumber = aField.Subfield( ref nPos, 5, SwiftCharsets.Numeric, SwiftSubfieldFlags.EndsAtSlash );
            if ( sPageNumber != null )
                nPageNumber = Int32.Parse( sPageNumber );
            // Without a slash after the page number the indicator stays Undefined; for example "3"
            // gives page 3, Undefined.
            if ( nPos < aField.ContentLength && aField.Content[ nPos ] == '/' )
            {
                // Read the continuation indicator.
                ++nPos;
                string sIndicator = aField.Subfield( ref nPos, 5, SwiftCharsets.Numeric,
                    SwiftSubfieldFlags.Optional );
                if ( sIndicator != null )
                {
                    switch ( sIndicator )
                    {
                        // "3/0" maps to an intermediate page.
                        case "0":
                            nContinuationIndicator = SwiftStatementOfHoldingsContinuationIndicator.IntermediatePage;
                            break;
                        // "3/99" maps to the last page.
                        case "99":
                            nContinuationIndicator = SwiftStatementOfHoldingsContinuationIndicator.LastPage;
                            break;
                        default:
                            // Any other number is cast straight to the enum, so "3/5" yields the
                            // enum value 5 whether or not a named member has it.
                            nContinuationIndicator = (SwiftStatementOfHoldingsContinuationIndicator)( Int32.Parse( sIndicator ) );
                            break;
                    }
                }
                else
                {
                    // A slash with nothing after it also leaves the indicator Undefined.
                    nContinuationIndicator = SwiftStatementOfHoldingsContinuationIndicator.Undefined;
                }
            }

            // Routed through _SetPage so the page range check applies.
            _SetPage( nPageNumber, nContinuationIndicator );
        }

        // Sets page fields.
        void _SetPageFromField28E( SwiftField aField )
        {
            if ( aField.FieldType != SwiftFieldType.NonGenericField )
                throw new SwiftException( SwiftExceptionCode.MalformedFieldContent, aField );

            int nPos = 0;
            // Unlike field 28, the page number is mandatory here; Int32.Parse throws if the
            // subfield comes back null or non-numeric.
            int nPageNumber = Int32.Parse( aField.Subfield( ref nPos, 5, SwiftCharsets.Numeric,
                SwiftSubfieldFlags.EndsAtSlash ) );
            // Steps over the slash that ended the page number.
            ++nPos;

            // Four letters up to the line end; for example "2/MORE" gives page 2,
            // IntermediatePage.
            string sIndicator = aField.Subfield( ref nPos, 4, SwiftCharsets.Alpha, SwiftSubfieldFlags.EndsAtCrLf );
            SwiftStatementOfHoldingsContinuationIndicator nContinuationIndicator;
            switch ( sIndicator )
            {
                case "ONLY":
                    nContinuationIndicator = SwiftStatementOfHoldingsContinuationIndicator.SinglePage;
                    break;
                case "LAST":
                    nContinuationIndicator = SwiftStatementOfHoldingsContinuationIndicator.LastPage;
                    break;
                case "MORE":
                    nContinuationIndicator = SwiftStatementOfHoldingsContinuationIndicator.IntermediatePage;
                    break;
                default:
                    // Any other indicator, including a missing one, is rejected, so 28E can never
                    // produce Undefined.
                    throw new SwiftException( SwiftExceptionCode.MalformedFieldContent, aField );
            }

            _SetPage( nPageNumber, nContinuationIndicator );
        }

        // Sets the statement date.
        void _SetStatementDateFromField67A( SwiftField aField )
        {
            if ( aField.FieldType != SwiftFieldType.NonGenericField )
                throw new SwiftException( SwiftExceptionCode.UnexpectedFieldContent, aField );

            // MT 571's 67A carries a two-digit-year date with no time.
            SwiftDate tDate = SwiftDate.Parse( aField.Content, SwiftDateFormat.SwiftDateYYMMDD );

            m_aStatementDate = tDate;
            // The time is cleared so a time left from an earlier message cannot pair with this
            // date.
            m_aStatementTime = SwiftTime.NullTime;
        }

        // Sets the statement date and time.
        void _SetStatementDateFromField98a( SwiftField aField )
        {
            if ( aField.FieldType != SwiftFieldType.GenericField )
                throw new SwiftException( SwiftExceptionCode.UnexpectedFieldContent, aField );

            // 98A holds only an eight-character date; any other tag such as 98C is treated as date
            // plus time.
            if ( aField.Tag == "98A" )
            {
                // Date only.
                SwiftDate tDate = SwiftDate.Parse( aField.Content, SwiftDateFormat.SwiftDateYYYYMMDD );
                m_aStatementDate = tDate;
                m_aStatementTime = SwiftTime.NullTime;
            }
            else
            {
                // Date and time.
                string sContent = aField.Content;
                // Exactly 8 date characters (YYYYMMDD) followed by 6 time characters; any other
                // length is rejected before parsing.
                if ( sContent.Length != 14 )
                    throw new SwiftException( SwiftExceptionCode.UnexpectedFieldContent, aField );

                // The date is the first eight characters, the time the remaining six.
                string sDate = sContent.Substring( 0, 8 );
                string sTime = sContent.Substring( 8, 6 );

                SwiftDate tDate = SwiftDate.Parse( sDate, SwiftDateFormat.SwiftDateYYYYMMDD );
                SwiftTime tTime = SwiftTime.Parse( sTime );

                m_aStatementDate = tDate;
                m_aStatementTime = tTime;
            }
        }

        // Sets the preparation date for MT 571.
        void _SetPreparationDateFromField30( SwiftField aField )
        {
            // MT 571's field 30 gives only a two-digit-year preparation date, so the time is reset
            // to null as for 67A.
            if ( aField.FieldType != SwiftFieldType.NonGenericField )
                throw new SwiftException( SwiftExceptionCode.UnexpectedFieldContent, aField );

            SwiftDate tDate = SwiftDate.Parse( aField.Content, SwiftDateFormat.SwiftDateYYMMDD );

            m_aPreparationDate = tDate;
            m_aPreparationTime = SwiftTime.NullTime;
        }

        // Sets the preparation date and time for MT 535.
        void _SetPreparationDateFromField98a( SwiftField aField )
        {
            // Same rules as _SetStatementDateFromField98a, but updates the preparation date and
            // time.
            if ( aField.FieldType != SwiftFieldType.GenericField )
                throw new SwiftException( SwiftExceptionCode.UnexpectedFieldContent, aField );

            if ( aField.Tag == "98A" )
            {
                // Date only.
                SwiftDate tDate = SwiftDate.Parse( aField.Content, SwiftDateFormat.SwiftDateYYYYMMDD );
                m_aPreparationDate = tDate;
                m_aPreparationTime = SwiftTime.NullTime;
            }
            else
            {
                // Date and time.
                string sContent = aField.Content;
                // 14 characters again: an 8-character date then a 6-character time.
                if ( sContent.Length != 14 )
                    throw new SwiftException( SwiftExceptionCode.UnexpectedFieldContent, aField );

                string sDate = sContent.Substring( 0, 8 );
                string sTime = sContent.Substring( 8, 6 );

                SwiftDate tDate = SwiftDate.Parse( sDate, SwiftDateFormat.SwiftDateYYYYMMDD );
                SwiftTime tTime = SwiftTime.Parse( sTime );

                m_aPreparationDate = tDate;
                m_aPreparationTime = tTime;
            }
        }

        // Sets securities account fields.
        void _SetSecuritiesAccountInformation( string sSecuritiesAccountIdentification )
        {
            // Null or empty input throws ArgumentException types, not SwiftException; the 83C and
            // 97A wrappers run their own checks first.
            if ( sSecuritiesAccountIdentification == null )
                throw new ArgumentNullException( );
            if ( sSecuritiesAccountIdentification.Length == 0 )
                throw new ArgumentException( );

            // Splits at the first slash, so the bank code can never contain one.
            int nSlashPos = sSecuritiesAccountIdentification.IndexOf( '/',
                0, sSecuritiesAccountIdentification.Length );
            if ( nSlashPos == -1 )
                throw new ArgumentException( );
            if ( nSlashPos == sSecuritiesAccountIdentification.Length )
                throw new ArgumentException( );

            // For "ABC/12345" the bank code is "ABC" and the account number "12345".
            string sBankCode = sSecuritiesAccountIdentification.Substring( 0, nSlashPos );

            string sAccountNumber = sSecuritiesAccountIdentification.Substring( nSlashPos + 1,
                sSecuritiesAccountIdentification.Length - ( nSlashPos + 1 ) );
            // "/123" (empty bank code) and "ABC/" (empty account number) are both rejected.
            if ( sBankCode.Length == 0 || sAccountNumber.Length == 0 )
                throw new ArgumentException( );

            // A second slash is rejected, so "ABC/12/3" fails here.
            if ( -1 != sAccountNumber.IndexOf( '/', 0, sAccountNumber.Length ) )
                throw new ArgumentException( );

            // Both members are set only after every check passes, so invalid input leaves the old
            // account in place.
            m_sSecuritiesBankCode = sBankCode;
            m_sSecuritiesAccountNumber = sAccountNumber;
        }

        // Sets securities account fields for MT 571.
        void _SetSecuritiesAccountInformationFromField83C( SwiftField aField )
        {
            if ( aField.FieldType != SwiftFieldType.NonGenericField )
                throw new SwiftException( SwiftExceptionCode.MalformedFieldContent, aField );
            // 83C content must start with a slash, which is stripped before splitting.
            if ( aField.Content == null || aField.Content.Length < 1 || aField.Content[ 0 ] != '/' )
                throw new SwiftException( SwiftExceptionCode.MalformedFieldContent, aField );

            string sSecuritiesAccountIdentification = aField.Content.Substring( 1 );
            // After the leading slash at most 34 characters remain, giving the same 35-character
            // limit that 97A applies.
            if ( sSecuritiesAccountIdentification.Length > 34 )
                throw new SwiftException( SwiftExceptionCode.MalformedFieldContent, aField );

            _SetSecuritiesAccountInformation( sSecuritiesAccountIdentification );
        }

        // Sets a securities account.
        void _SetSecuritiesAccountInformationFromField97A( SwiftField aField )
        {
            if ( aField.FieldType != SwiftFieldType.GenericField )
                throw new SwiftException( SwiftExceptionCode.MalformedFieldContent, aField );
            // The qualifier must be exactly SAFE, the same qualifier _GenerateField97A writes.
            if ( aField.Qualifier == null || aField.Qualifier != "SAFE" )
                throw new SwiftException( SwiftExceptionCode.MalformedQualifier, aField );
            if ( aField.Content == null )
                throw new SwiftException( SwiftExceptionCode.MalformedFieldContent, aField );
            // The 35-character limit covers the whole bank-code/account-number content including
            // the slash.
            if ( aField.Content.Length > 35 )
                throw new SwiftException( SwiftExceptionCode.MalformedFieldContent, aField );

            _SetSecuritiesAccountInformation( aField.Content );
        }

        // Returns true if holdings were reported.
        static bool _HoldingsExist( SwiftField aField )
        {
            // Checks that 17B is a generic field with qualifier ACTI and content Y or N; any other
            // content throws.
            if ( aField.FieldType != SwiftFieldType.GenericField )
                throw new SwiftException( SwiftExceptionCode.MalformedFieldContent, aField );
            if ( aField.Qualifier == null || aField.Qualifier != "ACTI" )
                throw new SwiftException( SwiftExceptionCode.MalformedQualifier, aField );
            if ( aField.Content == null )
                throw new SwiftException( SwiftExceptionCode.MalformedFieldContent, aField );

            // Y if holdings attached, N if no holdings were reported for the account.

            if ( aField.Content == "Y" )
                return true;
            else if ( aField.Content == "N" )
                return false;
            else
                throw new SwiftException( SwiftExceptionCode.MalformedFieldContent, aField );
        }

        // Resets all member variables.
        void _Reset( )
        {
            // Goes through _SetPage, which accepts page 1, so the constructor cannot throw here.
            _SetPage( 1, SwiftStatementOfHoldingsContinuationIndicator.SinglePage );
            m_aPreparationDate = SwiftDate.NullDate;
            m_aPreparationTime = SwiftTime.NullTime;
            m_aStatementDate = SwiftDate.NullDate;
            m_aStatementTime = SwiftTime.NullTime;

            m_sSecuritiesBankCode = null;
            m_sSecuritiesAccountNumber = null;

            // Clearing the list rather than replacing it keeps the readonly field pointing at the
            // same list.
            m_vaFinancialInstruments.Clear( );
        }

        // Reads a total value for a matching message.
        void _ReadTotalValue( SwiftField aField )
        {
            // Qualifier checks apply only to tag 19A; for other tags, such as MT 571's 34E, the
            // content alone is checked.
            if ( aField.Tag == "19A" )
            {
                if ( aField.FieldType != SwiftFieldType.GenericField )
                    throw new SwiftException( SwiftExceptionCode.UnexpectedFieldContent, aField );
                if ( aField.Qualifier == null )
                    throw new SwiftException( SwiftExceptionCode.UnexpectedFieldContent, aField );
                if ( aField.Qualifier != "HOLP" && aField.Qualifier != "HOLS" )
                    throw new SwiftException( SwiftExceptionCode.UnexpectedFieldContent, aField );
            }
            string sIndicatorAmount = aField.Content;
            if ( sIndicatorAmount == null )
                throw new SwiftException( SwiftExceptionCode.UnexpectedFieldContent, aField );
            // The shortest valid content is a three-letter currency plus one digit.
            if ( sIndicatorAmount.Length < 4 ) // At least a 3-letter code and a numeric.
                throw new SwiftException( SwiftExceptionCode.UnexpectedFieldContent, aField );

            bool fNegativeSign = false;
            // A letter at index 3 means the currency starts one place later, so a sign prefix is
            // present: "NEUR1234,5" has R at index 3 and is negative, while "EUR1234,5" has a
            // digit there and is positive.
            if ( SwiftCharset.IsAlpha( sIndicatorAmount[ 3 ] ) )
            {
                // The only accepted prefix letter is N; any other letter before a currency is
                // rejected.
                if ( sIndicatorAmount[ 0 ] != 'N' )
                    throw new SwiftException( SwiftExceptionCode.UnexpectedFieldContent, aField );
                fNegativeSign = true;
            }

            // Skips the N prefix when present so the currency is read from the right place.
            int nPos = fNegativeSign ? 1 : 0;
            string sCurrency = aField.Subfield( ref nPos, 3, SwiftCharsets.Alpha, SwiftSubfieldFlags.FixedLength );
            // Up to 15 decimal characters after the currency; an empty amount is rejected.
            string sAmount = aField.Subfield( ref nPos, 15, SwiftCharsets.Decimal, SwiftSubfieldFlags.None );
            if ( sAmount == null || sAmount.Length == 0 )
                throw new SwiftException( SwiftExceptionCode.UnexpectedFieldContent, aField );

            decimal dAmount = SwiftAmt.Parse( sAmount );
            if ( fNegativeSign )
                dAmount = -dAmount;

            // The total and currency are stored together only after parsing succeeds, so a failure
            // leaves the previous values.
            m_dSignedTotalValue = dAmount;
            m_sTotalValueCurrency = sCurrency;
        }

        // Parses an MT 571 field.
        void _ParseField72( SwiftField aField )
        {
        }

        // Reading messages.
        // -----------------

        // Reads an MT 571 message.
        public bool ReadMessage( SwiftStatementOfHoldingsMT571Reader aReader )
        {
            if ( aReader == null )
                throw new ArgumentNullException( );

            // The wrapper reader's state says which field it stands on, and this method drives it
            // with ReadField.
            var nReaderState = aReader.State;

            // Reset state if needed, for reading another statement from a multi-statement stream.
            if ( nReaderState == SwiftStatementOfHoldingsMT571ReaderState.EndOfText )
            {
                // After a previous message ended at end of text, Restart puts the reader back at
                // Start so the next message can be read from the same stream.
                aReader.Restart( );
                nReaderState = aReader.State;
            }

            // Only Start or end of stream are expected here, which holds if every call goes
            // through this method and leaves the reader at end of text or end of stream.
            Debug.Assert( nReaderState == SwiftStatementOfHoldingsMT571ReaderState.Start
                || nReaderState == SwiftStatementOfHoldingsMT571ReaderState.EndOfStream );
            // The first ReadField moves from Start onto the first field or end of stream.
            if ( nReaderState == SwiftStatementOfHoldingsMT571ReaderState.Start )
                nReaderState = aReader.ReadField( );

            // Returning false is what ends the fAll loop in Read.
            if ( nReaderState == SwiftStatementOfHoldingsMT571ReaderState.EndOfStream )
                return false; // Nothing to read.

            // Each pass handles the field the reader stands on, then advances; unlisted states
            // fall through the switch and are skipped.
            while ( nReaderState != SwiftStatementOfHoldingsMT571ReaderState.EndOfText
                && nReaderState != SwiftStatementOfHoldingsMT571ReaderState.EndOfStream )
            {
                SwiftField aField = aReader.Field;

                switch ( nReaderState )
                {
                    case SwiftStatementOfHoldingsMT571ReaderState.A_28:
                        _SetPageFromField28( aField );
                        break;
                    case SwiftStatementOfHoldingsMT571ReaderState.A_83C:
                        _SetSecuritiesAccountInformationFromField83C( aField );
                        break;
                    case SwiftStatementOfHoldingsMT571ReaderState.A_67A:
                        _SetStatementDateFromField67A( aField );
                        break;
                    case SwiftStatementOfHoldingsMT571ReaderState.A_30:
                        _SetPreparationDateFromField30( aField );
                        break;
                    case SwiftStatementOfHoldingsMT571ReaderState.B_35H:
                        {
                            // Read all remaining fields for this financial instrument.
                            SwiftStatementOfHoldingsFinancialInstrument aFinancialInstrument =
                                SwiftStatementOfHoldingsFinancialInstrument.Read( aReader );
                            AddFinancialInstrument( aFinancialInstrument );
                            nReaderState = aReader.State; // The reader already stands on the next field.
                            // The continue skips the ReadField at the bottom, which would
                            // otherwise drop the first field after the instrument.
                            continue;
                        }
                    case SwiftStatementOfHoldingsMT571ReaderState.C_34E:
                        _ReadTotalValue( aField );
                        break;
                    case SwiftStatementOfHoldingsMT571ReaderState.C_72:
                        _ParseField72( aField );
                        break;
                }

                // Advances to the next field, or to end of text or end of stream, which end the
                // loop.
                nReaderState = aReader.ReadField( );
            }

            // True even if the message held no instrument, so any reached message counts as read.
            return true;
        }

        // Reads an MT 535 message.
        public bool ReadMessage( SwiftStatementOfHoldingsMT535Reader aReader )
        {
            if ( aReader == null )
                throw new ArgumentNullException( );

            // Same restart and start-up handling as the MT 571 overload, with MT 535 reader
            // states.
            SwiftStatementOfHoldingsMT535ReaderState nReaderState = aReader.State;

            // Reset state if needed, for reading another statement from a multi-statement stream.
            if ( nReaderState == SwiftStatementOfHoldingsMT535ReaderState.EndOfText )
            {
                // Restart lets Read's loop pick up the next message after an end-of-text.
                aReader.Restart( );
                nReaderState = aReader.State;
            }

            Debug.Assert( nReaderState == SwiftStatementOfHoldingsMT535ReaderState.Start
                || nReaderState == SwiftStatementOfHoldingsMT535ReaderState.EndOfStream );
            if ( nReaderState == SwiftStatementOfHoldingsMT535ReaderState.Start )
                nReaderState = aReader.ReadField( );

            // End of stream before any field means no message is left.
            if ( nReaderState == SwiftStatementOfHoldingsMT535ReaderState.EndOfStream )
                return false; // Nothing to read.

            // Read GENL block.

            while ( nReaderState != SwiftStatementOfHoldingsMT535ReaderState.EndOfStream
                && nReaderState != SwiftStatementOfHoldingsMT535ReaderState.EndOfText
                && nReaderState != SwiftStatementOfHoldingsMT535ReaderState.B_16R
                && nReaderState != SwiftStatementOfHoldingsMT535ReaderState.C_16R )
            {
                // The loop advances before dispatching, so the field the reader stood on when the
                // loop began is not passed to the switch; it stops at the first 16R of block B or
                // C, or at end of text or stream.
                nReaderState = aReader.ReadField( );
                if ( nReaderState == SwiftStatementOfHoldingsMT535ReaderState.EndOfStream
                    || nReaderState == SwiftStatementOfHoldingsMT535ReaderState.EndOfText )
                    break;

                SwiftField aField = aReader.Field;
                switch ( nReaderState )
                {
                    case SwiftStatementOfHoldingsMT535ReaderState.A_16R:
                        // Start of block GENL.
                        break;
                    case SwiftStatementOfHoldingsMT535ReaderState.A_28E:
                        // The page number and ONLY, LAST or MORE indicator come from 28E.
                        _SetPageFromField28E( aField );
                        break;
                    case SwiftStatementOfHoldingsMT535ReaderState.A_13A:
                    case SwiftStatementOfHoldingsMT535ReaderState.A_20C:
                        // Ignore the statement number and sender's reference.
                        break;
                    case SwiftStatementOfHoldingsMT535ReaderState.A_23G:
                        // Ignore the indicator.
                        break;
                    // The PREP and STAT qualifiers are told apart by the reader's state, so both
                    // helpers receive a 98a field.
                    case SwiftStatementOfHoldingsMT535ReaderState.A_98a_PREP:
                        _SetPreparationDateFromField98a( aField );
                        break;
                    case SwiftStatementOfHoldingsMT535ReaderState.A_98a_STAT:
                        _SetStatementDateFromField98a( aField );
                        break;
                    case SwiftStatementOfHoldingsMT535ReaderState.A_22F:
                        // Ignore the indicator.
                        break;
                    case SwiftStatementOfHoldingsMT535ReaderState.A_97A:
                        _SetSecuritiesAccountInformationFromField97A( aField );
                        break;
                    case SwiftStatementOfHoldingsMT535ReaderState.A_17B:
                        // The call is made for its checks only: it throws unless 17B has qualifier
                        // ACTI and content Y or N, and the Y or N itself is not stored.
                        _HoldingsExist( aField );
                        break;
                    default:
                        // Skip other fields.
                        break;
                }
            }

            // Read financial instruments.

            while ( nReaderState == SwiftStatementOfHoldingsMT535ReaderState.B_16R )
            {
                // B block: financial instruments and details.

                SwiftStatementOfHoldingsFinancialInstrument aFinancialInstrument =
                    SwiftStatementOfHoldingsFinancialInstrument.Read( aReader );
                // Instruments from every message of a multi-message read land in this one list.
                AddFinancialInstrument( aFinancialInstrument );
                nReaderState = aReader.State;
            }

            // Read total value block.

            if ( nReaderState == SwiftStatementOfHoldingsMT535ReaderState.C_16R )
            {
                // Do-while because the reader already stands on C's 16R, which must be handled
                // before the first advance.
                do
                {
                    SwiftField aField = aReader.Field;
                    switch ( nReaderState )
                    {
                        case SwiftStatementOfHoldingsMT535ReaderState.C_16R:
                            // Start of block C.
                            break;
                        case SwiftStatementOfHoldingsMT535ReaderState.C_19A:
                            _ReadTotalValue( aField );
                            break;
                        case SwiftStatementOfHoldingsMT535ReaderState.C_16S:
                            // End of block C.
                            break;
                        default:
                            // Anything other than 16R, 19A or 16S inside block C aborts reading
                            // with an UnexpectedField exception.
                            throw new SwiftException( SwiftExceptionCode.UnexpectedField, aField );
                    }
                    nReaderState = aReader.ReadField( );
                }
                // A following A_16R, end of text or end of stream ends the block; the last two are
                // what let Read's loop continue or stop.
                while ( nReaderState != SwiftStatementOfHoldingsMT535ReaderState.A_16R
                    && nReaderState != SwiftStatementOfHoldingsMT535ReaderState.EndOfText
                    && nReaderState != SwiftStatementOfHoldingsMT535ReaderState.EndOfStream );
            }

            // True once the message has been consumed, whether or not a C block was present.
            return true;
        }

        // Serialized members.
        // -------------------

        int m_nPageNumber;
        /// <summary>
        /// Written as the 28E indicator; Undefined makes IsCompleteField28E false.
        /// </summary>
        SwiftStatementOfHoldingsContinuationIndicator m_nContinuationIndicator;

        /// <summary>
        /// A null date means no statement date has been read or set.
        /// </summary>
        SwiftDate m_aStatementDate;
        /// <summary>
        /// A null time makes the writer choose 98A over 98C.
        /// </summary>
        SwiftTime m_aStatementTime;

        /// <summary>
        /// Written as 98a PREP only when the date is not null.
        /// </summary>
        SwiftDate m_aPreparationDate;
        SwiftTime m_aPreparationTime;

        /// <summary>
        /// Bank code and account number are always set together by
        /// _SetSecuritiesAccountInformation, from the text before and after the first slash.
        /// </summary>
        string m_sSecuritiesBankCode;
        string m_sSecuritiesAccountNumber;

        /// <summary>
        /// Stored signed; the N prefix exists only in the field text.
        /// </summary>
        decimal m_dSignedTotalValue;
        /// <summary>
        /// Null until a total is read or set; three characters are needed for 19A to be written.
        /// </summary>
        string m_sTotalValueCurrency;

        // Financial instruments.
        readonly List<SwiftStatementOfHoldingsFinancialInstrument> m_vaFinancialInstruments
            = new List<SwiftStatementOfHoldingsFinancialInstrument>( );
    }

    /// <summary>
    /// Maps the two named quantity types FAMT and UNIT to their four-letter codes and returns null
    /// for any other value, including values cast from numbers that name no member.
    /// </summary>
    public static class SwiftQuantityTypeExtensions
    {
        public static string GetSwiftQuantityTypeString( this SwiftQuantityType nQuantityType )
        {
            switch ( nQuantityType )
            {
                case SwiftQuantityType.FAMT:
                    return "FAMT";
                case SwiftQuantityType.UNIT:
                    return "UNIT";
                default:
                    return null;
            }
        }
    }
}
