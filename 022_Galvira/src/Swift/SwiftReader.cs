/*
 * Parses SWIFT FIN text one field per ReadField call, using a character-level state machine. Each
 * character goes from the TextReader through _ReadChar, which turns CRLF and the enabled variants
 * into '\n' and non-SWIFT characters into blanks or errors. It then enters a small look-ahead
 * buffer that _GetChar and _Peek serve. ReadField walks the tag, the optional qualifier and data
 * source scheme, and then the content states. The reader state, line counter, gotcha flags and
 * previous field persist between calls, so fields must be read in order on one instance, and any
 * error leaves the reader unusable.
 */
using System;
using System.IO;
using System.Text;

namespace Galvira.Swift
{
    /// <summary>
    /// Low level SWIFT FIN reader.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The SwiftReader parses SWIFT strings read from a stream, from a string or from a TextReader.
    /// Parsing errors are reported with line numbers.
    /// </para>
    /// <para>
    /// Popular deviations from the SWIFT standard are accepted only if enabled by the options, and are
    /// reported as gotchas.
    /// </para>
    /// </remarks>
    public class SwiftReader
    {
        /// <summary>
        /// Constructs a SwiftReader which reads a SWIFT string from a TextReader.
        /// </summary>
        /// <param name="aTextReader">The TextReader from which to read SWIFT.</param>
        /// <param name="nOptions">The read options.</param>
        public SwiftReader (TextReader aTextReader, SwiftOptions nOptions)
        {
            // This class reads nothing from the input until the first ReadField call.
            if (aTextReader == null)
                throw new ArgumentNullException();
            m_nOptions = nOptions;
            m_aTextReader = aTextReader;
        }

        /// <summary>
        /// Constructs a SwiftReader which reads a SWIFT string from a string.
        /// </summary>
        /// <param name="sTextBlock">The SWIFT string to be read (in memory).</param>
        /// <param name="nOptions">The read options.</param>
        public SwiftReader (string sTextBlock, SwiftOptions nOptions)
        {
            if (sTextBlock == null)
                throw new ArgumentNullException();
            m_nOptions = nOptions;
            m_aTextReader = new StringReader(sTextBlock);
        }

        /// <summary>
        /// Constructs a SwiftReader which reads a SWIFT string from a stream.
        /// </summary>
        /// <param name="aInputStream">The stream from which to read the SWIFT string.</param>
        /// <param name="nOptions">The read options.</param>
        public SwiftReader (Stream aInputStream, SwiftOptions nOptions)
        {
            if (aInputStream == null)
                throw new ArgumentNullException();
            m_nOptions = nOptions;
            // The stream is decoded as ISO 8859-1 through the static Encoding, so each byte
            // becomes exactly one char.
            m_aTextReader = new StreamReader(aInputStream, SwiftReader.Encoding);
        }

        /// <summary>
        /// The encoding to use to read SWIFT from a stream.
        /// <para>
        /// SWIFT does not support Unicode and has no charset notion, so ISO 8859-1 (Latin1) is used.
        /// </para>
        /// </summary>
        public static Encoding Encoding
        {
            get { return SwiftReader.g_aEncoding; }
        }

        /// <summary>
        /// Gets or sets the SwiftReader options.
        /// </summary>
        public SwiftOptions Options
        {
            get { return this.m_nOptions; }
            // Character-level rules in _ReadChar apply when a character enters the look-ahead
            // buffer, so new options miss characters already buffered. The tag and field rules in
            // ReadField use the new value at once.
            set { this.m_nOptions = value; }
        }

        /// <summary>
        /// Gets the current line number.
        /// </summary>
        public int Line
        {
            // Starts at 1 and is advanced by _ReadChar as line breaks enter the look-ahead buffer,
            // so it can run ahead of the character ReadField is parsing.
            get { return this.m_nLine; }
        }

        /// <summary>
        /// Retrieves gotchas discovered while reading SWIFT. Gotchas are popular deviations from the SWIFT standard,
        /// which however can be handled by SwiftReader. Usually it is a good idea to inform data senders about
        /// SWIFT gotchas, so that future interchanges can succeed even without special options.
        /// </summary>
        public SwiftOptions Gotchas
        {
            // Each tolerant option that the input actually needed is ORed in here, and this class
            // never clears the flags.
            get { return this.m_nGotchas; }
        }

        /// <summary>
        /// Gets the SwiftReader state.
        /// </summary>
        public SwiftReaderState State
        {
            get { return this.m_nState; }
        }

        /// <summary>
        /// Reads the next field from the current position. ReadField must be called in loops, until the state transitions
        /// to the terminal state SwiftReaderState.EndOfText. Only than the SWIFT string is fully parsed.
        /// </summary>
        /// <returns>The SWIFT field as query result.</returns>
        public SwiftField ReadField()
        {
            // EndOfText is not blocked: after a '-' terminator the caller may keep calling to read
            // what follows. Only EndOfStream, which is reported by a null result, or an error
            // stops further calls.
            if (this.m_nState == SwiftReaderState.Error || this.m_nState == SwiftReaderState.EndOfStream)
                throw new InvalidOperationException();

            // Only the first call sees Start, because every exit below sets another state. That
            // call expects one leading line break and consumes it.
            if (this.m_nState == SwiftReaderState.Start)
            {
                if (this._Peek() == '\n')
                    this._GetChar();    // skip leading CrLf
                else
                {
                    if ((this.m_nOptions & SwiftOptions.NoLeadingCRLF) == 0)
                        this._Throw(SwiftExceptionCode.GotchaNoLeadingCRLF);
                    this.m_nGotchas |= SwiftOptions.NoLeadingCRLF;
                }
            }

            var aSwiftField = new SwiftField();
            // Taken before any of the field's characters are consumed; because of the read-ahead
            // it may already count breaks that lie just ahead.
            aSwiftField.Line = this.m_nLine;

            // One buffer serves tag, qualifier, scheme and content in turn; each phase empties it
            // by setting Length to 0 before the next begins.
            var aSB = new StringBuilder();

            FSMState nFSMState = FSMState.StartField;

            for (;;)
            {
                // Consumes one character per pass; inside the switch, continue fetches the next
                // one, while goto FSM_LOOP_EXIT ends the field.
                int nch = this._GetChar();

                switch (nFSMState)
                {
                    case FSMState.StartField:
                        if (nch == ':')
                            nFSMState = FSMState.FieldTag1;
                        else if (nch == '-')
                        {
                            // A '-' at field start is the message terminator. When it stands alone
                            // on its line, the EndOfText state consumes the rest of that line;
                            // otherwise reading stops right after the '-' and leaves the next
                            // character for the following call.
                            aSwiftField.FieldType = SwiftFieldType.EndOfText;
                            int nchPeekEOT = this._Peek();
                            if (nchPeekEOT == -1 || nchPeekEOT == '\n')
                                nFSMState = FSMState.EndOfText;
                            else
                            {
                                this.m_nState = SwiftReaderState.EndOfText;
                                goto FSM_LOOP_EXIT;
                            }
                        }
                        else if (nch == '\n')
                        {
                            // An empty line where a field should start needs ExtraCRLF. Before the
                            // first field or after a terminator it is skipped, but directly after
                            // a field it counts as end of text.
                            if ((this.m_nOptions & SwiftOptions.ExtraCRLF) == 0)
                                this._Throw(SwiftExceptionCode.BadStart);

                            this.m_nGotchas |= SwiftOptions.ExtraCRLF;

                            if (this.m_nState != SwiftReaderState.Field)
                                continue;   // just ignore

                            aSwiftField.FieldType = SwiftFieldType.EndOfText;
                            this.m_nState = SwiftReaderState.EndOfText;
                            goto FSM_LOOP_EXIT;
                        }
                        else if (nch == ' ')
                            continue;
                        else if (nch == -1)
                        {
                            aSwiftField = null;     // EOF mit oder ohne CrLf am Ende
                            this.m_nState = SwiftReaderState.EndOfStream;
                            goto FSM_LOOP_EXIT;
                        }
                        else
                            this._Throw(SwiftExceptionCode.BadStart);
                        break;

                    case FSMState.FieldTag1:
                        if (nch >= '0' && nch <= '9')
                        {
                            aSB.Append((char) nch);
                            nFSMState = FSMState.FieldTag2;
                        }
                        else if (nch == 'N' || nch == 'O')
                        {
                            // 'N' or 'O' followed by 'S' forms the tags "NS" and "OS". The 'S' is
                            // only peeked here and is consumed by NonSwiftFieldTag2.
                            if (this._Peek() == 'S')
                            {
                                if ((this.m_nOptions & SwiftOptions.NonSwiftTag) != 0)
                                {
                                    aSB.Append((char) nch);
                                    this.m_nGotchas |= SwiftOptions.NonSwiftTag;
                                    nFSMState = FSMState.NonSwiftFieldTag2;
                                }
                                else
                                    this._Throw(SwiftExceptionCode.GotchaNonSwiftTag);
                            }
                            else
                                this._Throw(SwiftExceptionCode.MalformedTag);
                        }
                        else
                            this._Throw(SwiftExceptionCode.MalformedTag);
                        break;

                    case FSMState.FieldTag2:
                        if (nch >= '0' && nch <= '9')
                        {
                            aSB.Append((char) nch);
                            nFSMState = FSMState.FieldTag3;
                        }
                        else
                            this._Throw(SwiftExceptionCode.MalformedTag);
                        break;

                    case FSMState.NonSwiftFieldTag2:
                        if (nch != 'S')
                            this._Throw(SwiftExceptionCode.MalformedTag);
                        aSB.Append((char) nch);
                        nFSMState = FSMState.FieldTagEnd;
                        break;

                    case FSMState.FieldTag3:
                        // A third character must be an uppercase letter, giving tags such as
                        // "20C"; a ':' right after two digits closes a two-digit tag such as "61".
                        if (nch >= 'A' && nch <= 'Z')
                        {
                            aSB.Append((char) nch);
                            nFSMState = FSMState.FieldTagEnd;
                        }
                        else if (nch == ':')
                        {
                            aSwiftField.Tag = aSB.ToString();
                            aSB.Length = 0;

                            // With SpecialField86, a field 86 that directly follows a 61 is read
                            // in Content86, which ends only at the next transaction or closing
                            // balance line. m_aLastField holds the field returned by the previous
                            // call.
                            if ((this.m_nOptions & SwiftOptions.SpecialField86) != 0 &&
                                aSwiftField.Tag == "86" &&
                                this.m_aLastField != null && this.m_aLastField.Tag == "61")
                            {
                                aSwiftField.FieldType = SwiftFieldType.NonGenericField;
                                nFSMState = FSMState.Content86;
                            }
                            else
                                nFSMState = FSMState.BeginContent;
                        }
                        else
                            this._Throw(SwiftExceptionCode.MalformedTag);
                        break;
                    case FSMState.FieldTagEnd:
                        if (nch != ':')
                            this._Throw(SwiftExceptionCode.MalformedTag);
                        aSwiftField.Tag = aSB.ToString();
                        aSB.Length = 0;
                        nFSMState = FSMState.BeginContent;
                        break;

                    case FSMState.BeginContent:
                        // A ':' as the first content character marks an ISO 15022 generic field
                        // such as ":20C::SEME//REF1". Field 86 never takes this path, so its text
                        // may begin with ':'.
                        if (aSwiftField.Tag != "86" && nch == ':')
                        {
                            aSwiftField.FieldType = SwiftFieldType.GenericField;
                            nFSMState = FSMState.Qualifier;
                        }
                        else
                        {
                            if (aSwiftField.Tag == "16R")
                                aSwiftField.FieldType = SwiftFieldType.StartOfBlock;
                            else if (aSwiftField.Tag == "16S")
                                aSwiftField.FieldType = SwiftFieldType.EndOfBlock;
                            else
                                aSwiftField.FieldType = SwiftFieldType.NonGenericField;
                            nFSMState = FSMState.Content;
                            // The goto hands the current character to the Content case, so it
                            // becomes the first content character instead of being lost.
                            goto nFSMStateContent;
                        }
                        break;

                    case FSMState.Qualifier:
                        if (nch == '/')
                        {
                            // Up to four alphanumerics are collected, and then '/' requires
                            // exactly four; in ":20C::SEME//REF1" the qualifier is SEME.
                            if (aSB.Length != 4) // e.g. ":50F:"
                                this._Throw(SwiftExceptionCode.MalformedQualifier);
                            aSwiftField.Qualifier = aSB.ToString();
                            aSB.Length = 0;
                            nFSMState = FSMState.DataSourceScheme;
                        }
                        else if (SwiftCharset.IsAlphaNumeric((char) nch))
                        {
                            if (aSB.Length >= 4)
                                this._Throw(SwiftExceptionCode.MalformedQualifier);
                            aSB.Append((char) nch);
                        }
                        else if (nch == -1)
                            this._Throw(SwiftExceptionCode.UnexpectedEndOfStream);
                        else
                            this._Throw(SwiftExceptionCode.MalformedQualifier);
                        break;

                    case FSMState.DataSourceScheme:
                        if (nch == '/')
                        {
                            // The second '/' ends a scheme of up to eight alphanumerics. With "//"
                            // the buffer is empty and DataSourceScheme stays unset, so the
                            // example's content is "REF1".
                            if (aSB.Length > 0)
                            {
                                aSwiftField.DataSourceScheme = aSB.ToString();
                                aSB.Length = 0;
                            }
                            nFSMState = FSMState.Content;
                        }
                        else if (SwiftCharset.IsAlphaNumeric((char) nch))
                        {
                            if (aSB.Length >= 8)
                                this._Throw(SwiftExceptionCode.MalformedDataSourceScheme);
                            aSB.Append((char) nch);
                        }
                        else if (nch == -1)
                            this._Throw(SwiftExceptionCode.UnexpectedEndOfStream);
                        else
                            this._Throw(SwiftExceptionCode.MalformedDataSourceScheme);
                        break;

                    case FSMState.Content:
                    nFSMStateContent:
                        bool bEndOfField = false;
                        if (nch == -1)
                            bEndOfField = true;
                        else if (nch == '\n')
                        {
                            // In a multi-line field, a line break ends the field only if the next
                            // line looks like a new tag or a terminator, judged from up to five
                            // peeked characters; otherwise the '\n' stays in the content. For
                            // example, "ABC\nDEF\n:62F:" under tag 86 gives the content
                            // "ABC\nDEF". Every other field ends at its first line break.
                            if (SwiftReader._IsMultilineField(aSwiftField.Tag))
                            {
                                int nch2 = this._Peek();
                                if (nch2 == '-')
                                {
                                    int nch3 = this._Peek(1);
                                    // A '-' counts as the terminator only when end of input, a
                                    // line break or ':' follows it.
                                    bEndOfField = nch3 == -1 || nch3 == '\n' || nch3 == ':';
                                }
                                else if (nch2 == ':')
                                {
                                    int nch3 = this._Peek(1);
                                    int nch4 = this._Peek(2);
                                    int nch5 = this._Peek(3);
                                    int nch6 = this._Peek(4);
                                    // Accepts ":NN:" or ":NNA:", the same shapes that FieldTag1
                                    // through FieldTagEnd accept.
                                    bEndOfField = SwiftCharset.IsNumeric((char) nch3) && SwiftCharset.IsNumeric((char) nch4) &&
                                        (nch5 == ':' || (SwiftCharset.IsAlpha((char) nch5) && nch6 == ':'));
                                    if (!bEndOfField && (this.m_nOptions & SwiftOptions.NonSwiftTag) != 0)
                                        bEndOfField = (nch3 == 'N' || nch3 == 'O') && nch4 == 'S' && nch5 == ':';
                                }
                            }
                            else
                                bEndOfField = true;
                        }
                        if (bEndOfField)
                        {
                            // The break or end of input that ended the field has been consumed, so
                            // the next call starts at the following ':' or '-'.
                            aSwiftField.Content = aSB.ToString();
                            aSB.Length = 0;
                            this.m_nState = SwiftReaderState.Field;
                            goto FSM_LOOP_EXIT;
                        }
                        aSB.Append((char) nch);
                        break;

                    case FSMState.EndOfText:
                        // After a lone '-', the rest of the line is consumed, so a following
                        // message starts on a fresh line.
                        if (nch == -1 || nch == '\n')
                        {
                            this.m_nState = SwiftReaderState.EndOfText;
                            goto FSM_LOOP_EXIT;
                        }
                        else if (nch == ' ')
                            continue;   // skip spaces or CSV spaces (0x81)
                        else if (nch == 0x81)
                            continue;
                        else
                            this._Throw(SwiftExceptionCode.MalformedEndOfText);
                        break;

                    case FSMState.Content86:
                        bool bEndOfField86 = false;
                        if (nch == -1)
                            bEndOfField86 = true;
                        else if (nch == '\n')
                        {
                            // Peeks five characters, the length of ":62M:". Past end of input Peek
                            // returns -1, whose char cast matches none of the prefixes.
                            string sNextField = new String(new char[]
                            {
                                (char) this._Peek(),
                                (char) this._Peek(1),
                                (char) this._Peek(2),
                                (char) this._Peek(3),
                                (char) this._Peek(4)
                            });
                            // Only a following 61, 62M or 62F line ends the text; lines that begin
                            // with any other tag, including another 86, stay in this field's
                            // content.
                            bEndOfField86 = sNextField.StartsWith(":61:") || sNextField.StartsWith(":62M:") || sNextField.StartsWith(":62F:");
                        }

                        if (bEndOfField86)
                        {
                            aSwiftField.Content = aSB.ToString();
                            aSB.Length = 0;
                            this.m_nState = SwiftReaderState.Field;
                            goto FSM_LOOP_EXIT;
                        }
                        aSB.Append((char) nch);
                        break;
                }
            }
        FSM_LOOP_EXIT:;
            // Kept for the 86-after-61 rule; it is null after end of stream.
            this.m_aLastField = aSwiftField;

            return aSwiftField;
        }

        /// <summary>
        /// Returns the first buffer slot, shifts the rest left by one and refills the last slot
        /// from _ReadChar. The buffer therefore keeps its size and always holds the next characters
        /// in order.
        /// </summary>
        private int _GetChar ()
        {
            int nch0 = this._Peek();
            int nLen = this.m_vchLookAheadBuf.Length;
            Array.Copy(this.m_vchLookAheadBuf, 1, this.m_vchLookAheadBuf, 0, nLen-1);
            this.m_vchLookAheadBuf[nLen-1] = this._ReadChar();

            return nch0;
        }

        /// <summary>
        /// Looks i characters ahead without consuming anything; i=0 is the character that _GetChar
        /// returns next. The largest index ReadField uses is 4, which fits the default buffer of
        /// six.
        /// </summary>
        private int _Peek (int i=0)
        {
            this._FillLookAheadBuf(i+1);
            return this.m_vchLookAheadBuf[i];
        }

        /// <summary>
        /// Grows the buffer to at least LOOK_AHEAD_DEFAULT slots, keeping the existing characters
        /// in order and reading new ones onto the end; the buffer never shrinks. The first call
        /// allocates six slots and reads six characters.
        /// </summary>
        private void _FillLookAheadBuf (int nRequiredBufSize=-1)
        {
            nRequiredBufSize = Math.Max(nRequiredBufSize, SwiftReader.LOOK_AHEAD_DEFAULT);
            int nCurBufSize = (this.m_vchLookAheadBuf == null) ? 0 : this.m_vchLookAheadBuf.Length;
            if (nCurBufSize < nRequiredBufSize)
            {
                var vchNewBuf = new int[nRequiredBufSize];
                if (nCurBufSize > 0)
                    Array.Copy(this.m_vchLookAheadBuf, vchNewBuf, nCurBufSize);
                for (int i = nCurBufSize;  i < nRequiredBufSize;  i++)
                    vchNewBuf[i] = this._ReadChar();
                this.m_vchLookAheadBuf = vchNewBuf;
            }
        }

        /// <summary>
        /// This function cleans the lowest level input (CrLf) and ensures correct Swift ASCII white spacing.
        /// </summary>
        private int _ReadChar ()
        {
            // Every accepted line break leaves this method as a single '\n' and advances m_nLine.
            // At end of input, Read keeps returning -1, so the buffer fills with -1.
            int nch = this.m_aTextReader.Read();
            // A CR run such as "\r\r\n" collapses to one '\n', and a trailing CR at end of input
            // yields -1.
            if (nch == '\r')
            {
                while (this.m_aTextReader.Peek() == '\r')
                    this.m_aTextReader.Read();    // get rid of CrCrLf (>= Win95)
                nch = this.m_aTextReader.Peek();
                if (nch == -1)
                    return nch;

                // Under ControlAsBlank a CR without LF becomes a blank; the character after it was
                // only peeked, so it is read normally on the next call.
                if (nch != '\n')
                {
                    if ((this.m_nOptions & SwiftOptions.ControlAsBlank) != 0)
                    {
                        this.m_nGotchas |= SwiftOptions.ControlAsBlank;
                        nch = ' ';
                    }
                    else
                        this._Throw(SwiftExceptionCode.MalformedCRLF);
                }
                else
                {
                    this.m_aTextReader.Read();
                    this.m_nLine++;
                }
            }
            else if (nch == '\n')
            {
                if ((this.m_nOptions & SwiftOptions.UnixLF) != 0)
                {
                    this.m_nGotchas |= SwiftOptions.UnixLF;
                    this.m_nLine++;
                }
                else
                    this._Throw(SwiftExceptionCode.MalformedCRLF);
            }
            else if (nch == '@')
            {
                // Under BtxCRLF, two '@' in a row stand for a line break, while a single '@' is
                // returned without the charset check.
                if ((this.m_nOptions & SwiftOptions.BtxCRLF) != 0 && this.m_aTextReader.Peek() == '@')
                {
                    this.m_nGotchas |= SwiftOptions.BtxCRLF;
                    this.m_aTextReader.Read();
                    nch = '\n';
                    this.m_nLine++;
                }
            }
            else if (nch != -1)
            {
                // Any other character outside the SWIFT charset becomes a blank under
                // ControlAsBlank and otherwise aborts reading.
                if (!SwiftCharset.IsSwift((char) nch))
                {
                    if ((this.m_nOptions & SwiftOptions.ControlAsBlank) != 0)
                    {
                        this.m_nGotchas |= SwiftOptions.ControlAsBlank;
                        nch = ' ';
                    }
                    else
                        this._Throw(SwiftExceptionCode.BadCharacter);
                }
            }

            return nch;
        }

        private void _Throw (SwiftExceptionCode nSwiftExceptionCode)
        {
            // Setting Error first makes every later ReadField call throw
            // InvalidOperationException. The exception carries the line counter, which reflects
            // the read-ahead position.
            this.m_nState = SwiftReaderState.Error;
            throw new SwiftException(nSwiftExceptionCode, this.m_nLine);
        }

        private static bool _IsMultilineField (string sFieldTag)
        {
            // BinarySearch needs this list sorted in ascending order under the default string
            // comparer, so a new tag must go in at its sorted place.
            string[] vsMLTags = { "34F", "35B", "61", "70C", "70E", "72", "86", "95Q", "NS", "OS" };
            return Array.BinarySearch<string>(vsMLTags, sFieldTag) >= 0;
        }

        private enum FSMState
        {
            StartField=0,
            FieldTag1,      // 1st Character  [0-9, N, or O]
            FieldTag2,      // 2nd Character  [0-9 or S--with N or O]
            FieldTag3,      // 3rd Character  [A-Z] or ':'
            NonSwiftFieldTag2,
            FieldTagEnd,
            BeginContent,   // Optional Option: Might have :XYY:
            Qualifier,      // Qualifier in field tag (ISO15022)
            DataSourceScheme,
            Content,
            EndOfText,
            Content86       // proprietary NonGenericField, used by many banks
        }

        private const int LOOK_AHEAD_DEFAULT = 6;

        private SwiftOptions  m_nOptions = 0;
        private SwiftOptions  m_nGotchas = 0;

        private SwiftReaderState m_nState = SwiftReaderState.Start;
        /// <summary>
        /// The previous result of ReadField, used to recognise an 86 that directly follows a 61.
        /// </summary>
        private SwiftField       m_aLastField;

        private TextReader  m_aTextReader;

        private int         m_nLine = 1;
        private int[]       m_vchLookAheadBuf;

        private static Encoding g_aEncoding;


        static SwiftReader()
        {
            // needed for ISO-8859-1 at least on .NET Core
            Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
            g_aEncoding = Encoding.GetEncoding("iso-8859-1");
        }
    }
}
