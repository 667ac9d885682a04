/*
 * Reads SWIFT MT text one field at a time from a TextReader, a string, or a stream decoded with
 * the static Encoding. ReadField runs a character-level state machine over a six-character
 * lookahead buffer. Below it, _ReadChar turns CRLF, and optionally a lone LF or "@@", into a
 * single LF, counts lines, and blanks stray characters when allowed. Every Options bit the input
 * actually needed is added to Gotchas. A violation without its option throws SwiftException with
 * the current line and puts the reader into the Error state. Callers call ReadField repeatedly
 * until it returns null; after that, or after an error, further calls throw
 * InvalidOperationException.
 */
using System;
using System.IO;
using System.Text;
using Galvira.Sepa;

namespace Galvira.Swift
{
	#region SwiftReader

	public class SwiftReader
	{
		#region internal state
		private SwiftOptions m_nOptions;
		/// <summary>
		/// Holds the option bits the input has actually needed so far; bits are only ever added.
		/// </summary>
		private SwiftOptions m_nGotchas;
		private SwiftReaderState m_nState;
		/// <summary>
		/// The field returned by the previous call; it lets an 86 field that directly follows a 61
		/// be read in the special mode.
		/// </summary>
		private SwiftField m_aLastField;
		private TextReader m_aTextReader;

		/// <summary>
		/// Incremented once for each line break that _ReadChar consumes.
		/// </summary>
		private int m_nLine = 1;

		/// <summary>
		/// Content86 peeks five characters past the current one (indices 0 to 4), which fits in six
		/// slots.
		/// </summary>
		private const int LOOKAHEADCHARS = 6;
		/// <summary>
		/// Allocated and filled lazily on the first _GetChar or _Peek.
		/// </summary>
		private int[] m_vchLookAheadBuf;

		// internal finite state machine to read one field
		enum FSMState { StartField, FieldTag1, FieldTag2, FieldTag3, NonSwiftFieldTag2, FieldTagEnd, BeginContent, Qualifier, DataSourceScheme, Content, EndOfText, Content86 };
		#endregion

		#region instantiation

		public SwiftReader(TextReader  aTextReader, SwiftOptions nOptions)
		{
			if (aTextReader == null)
				throw new ArgumentNullException();
			m_nOptions = nOptions;
			m_aTextReader = aTextReader;
		}

		public SwiftReader(string sTextBlock, SwiftOptions nOptions)
		{
			if (sTextBlock == null)
				throw new ArgumentNullException();
			m_nOptions = nOptions;
			m_aTextReader = new StringReader(sTextBlock);
		}

		public SwiftReader(Stream aInputStream, SwiftOptions nOptions)
		{
			if (aInputStream == null)
				throw new ArgumentNullException();
			m_nOptions = nOptions;
			m_aTextReader = new StreamReader(aInputStream, Encoding);
		}
		#endregion

		#region properties

		/// <summary>
		/// Shared by all readers; assigning it affects only readers created afterwards from a
		/// stream.
		/// </summary>
		public static Encoding Encoding = Encoding.GetEncoding(28591);	//ISO 8859-1

		public SwiftOptions Options
		{
			get { return m_nOptions; }
			set { m_nOptions = value; }
		}

		public int Line
		{
			get { return m_nLine; }
		}

		public SwiftOptions Gotchas
		{
			get { return m_nGotchas; }
		}

		public SwiftReaderState State
		{
			get { return m_nState; }
		}

		#endregion

		#region field reader

		/// <summary>
		/// Returns one field with its tag, type, content and, for generic fields, a qualifier and
		/// an optional data source scheme. It returns an EndOfText field for a "-" line, or null
		/// once input is exhausted.
		/// </summary>
		public SwiftField ReadField()
		{
			// first, let's check state
			if (m_nState == SwiftReaderState.Error || m_nState == SwiftReaderState.EndOfStream)
				throw new InvalidOperationException();

			// seek opening :
			if (m_nState == SwiftReaderState.StartOfFile)
			{
				// Only a LF needs to be checked here because _ReadChar has already folded a CRLF
				// into it.
				if (_Peek(0) == '\n')
				{
					// read opening CRLF
					_GetChar();
				}
				else
				{
					// if we could not find an opening CRLF, presume no leading CRLF
					if ((m_nOptions & SwiftOptions.NoLeadingCRLF) == 0)
						_Throw(SwiftExceptionCode.GotchaNoLeadingCRLF);
					// Reached only when NoLeadingCRLF is allowed, because _Throw never returns.
					m_nGotchas |= SwiftOptions.NoLeadingCRLF;
				}
			}

			SwiftField aSwiftField = new SwiftField();
			aSwiftField.Line = m_nLine;
			StringBuilder sbValue = new StringBuilder();
			FSMState nFSMState = FSMState.StartField;

			for (; ; )
			{
				int ch = _GetChar();
				switch (nFSMState)
				{
					case FSMState.StartField:	//seek for reach :nnn:
						if (ch == ':')
							nFSMState = FSMState.FieldTag1;
						else if (ch == '-')
						{
							aSwiftField.FieldType = SwiftFieldType.EndOfText;
							nFSMState = FSMState.EndOfText;
						}
						else if (ch == '\n')
						{
							// With ExtraCRLF, a blank line right after a field is reported as the
							// end of text. At the start, or after an EndOfText, blank lines are
							// simply skipped.
							if ((m_nOptions & SwiftOptions.ExtraCRLF) != 0)
							{
								//ignore extra CRLF's
								m_nGotchas |= SwiftOptions.ExtraCRLF;
								if (m_nState == SwiftReaderState.Field)
								{
									aSwiftField.FieldType = SwiftFieldType.EndOfText;
									m_nState = SwiftReaderState.EndOfText;
									goto exit;
								}
							}
							else
								_Throw(SwiftExceptionCode.BadStart);
						}
						else if (ch == ' ')
						{
							//allow and ignore leading spaces
						}
						else if (ch == -1)
						{
							// Input that ends before any field character returns null and sets
							// EndOfStream.
							aSwiftField = null;
							m_nState = SwiftReaderState.EndOfStream;
							goto exit;
						}
						else
							_Throw(SwiftExceptionCode.BadStart);
						break;

					case FSMState.FieldTag1:
						if (ch >= '0' && ch <= '9')
						{
							sbValue.Append((char)ch);
							nFSMState = FSMState.FieldTag2;
						}
						else if (ch == 'N' && _Peek(0) == 'S' || ch == 'O' && _Peek(0) == 'S')
						{
							if ((m_nOptions & SwiftOptions.NonSwiftTag) != 0)
							{
								sbValue.Append((char)ch);
								m_nGotchas |= SwiftOptions.NonSwiftTag;
								nFSMState = FSMState.NonSwiftFieldTag2;
							}
							else
								_Throw(SwiftExceptionCode.GotchaNonSwiftTag);
						}
						else
							_Throw(SwiftExceptionCode.MalformedTag);
						break;

					case FSMState.FieldTag2:
						if (ch >= '0' && ch <= '9')
						{
							sbValue.Append((char)ch);
							nFSMState = FSMState.FieldTag3;
						}
						else
							_Throw(SwiftExceptionCode.MalformedTag);
						break;

					case FSMState.NonSwiftFieldTag2:
						if (ch != 'S')
							_Throw(SwiftExceptionCode.MalformedTag);
						sbValue.Append((char)ch);
						nFSMState = FSMState.FieldTagEnd;
						break;

					// A letter makes a three-character tag such as "60F"; a colon ends a two-digit
					// tag such as "61".
					case FSMState.FieldTag3:
						if (ch >= 'A' && ch <= 'Z')
						{
							sbValue.Append((char)ch);
							nFSMState = FSMState.FieldTagEnd;
						}
						else if (ch == ':')
						{
							aSwiftField.Tag = sbValue.ToString();
							sbValue.Length = 0;

							//special case for 86 record to allow unchecked delimiters
							if ((m_nOptions & SwiftOptions.SpecialField86) != 0 && aSwiftField.Tag == "86" && m_aLastField != null && m_aLastField.Tag == "61")
							{
								aSwiftField.FieldType = SwiftFieldType.NonGenericField;
								nFSMState = FSMState.Content86;
							}
							else
								nFSMState = FSMState.BeginContent;
						}
						else
							_Throw(SwiftExceptionCode.MalformedTag);
						break;

					case FSMState.FieldTagEnd:
						if (ch != ':')
							_Throw(SwiftExceptionCode.MalformedTag);
						aSwiftField.Tag = sbValue.ToString();
						sbValue.Length = 0;
						nFSMState = FSMState.BeginContent;
						break;

					case FSMState.BeginContent:		// find out if we are reading a generic or non-generic field
						// A colon right after the tag starts a generic field, for example
						// ":20C::SEME//ABC". Tag 86 is never generic, so its content may itself
						// begin with a colon.
						if (aSwiftField.Tag != "86" && ch == ':')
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
							// Jumps straight into Content so the character already read becomes
							// the first content character instead of being lost.
							goto case FSMState.Content;     //no break;
						}
						break;

					case FSMState.Qualifier:
						if (ch == '/')
						{
							// The qualifier must be exactly four alphanumeric characters. In
							// ":20C::SEME//ABC", "SEME" is accepted, the scheme is left unset, and
							// the content is "ABC".
							if (sbValue.Length != 4)
								_Throw(SwiftExceptionCode.MalformedQualifier);
							aSwiftField.Qualifier = sbValue.ToString();
							sbValue.Length = 0;
							nFSMState = FSMState.DataSourceScheme;
						}
						else if (SwiftCharset.IsAlphaNumeric((char)ch))
						{
							if (sbValue.Length >= 4)
								_Throw(SwiftExceptionCode.MalformedQualifier);
							sbValue.Append((char)ch);
						}
						else if (ch == -1)
							_Throw(SwiftExceptionCode.UnexpectedEndOfStream);
						else
							_Throw(SwiftExceptionCode.MalformedQualifier);
						break;

					case FSMState.DataSourceScheme:
						if (ch == '/')
						{
							if (sbValue.Length > 0)
							{
								aSwiftField.DataSourceScheme = sbValue.ToString();
								sbValue.Length = 0;
							}
							nFSMState = FSMState.Content;
						}
						else if (SwiftCharset.IsAlphaNumeric((char)ch))
						{
							// The scheme may be empty, in which case it stays unset, and may hold
							// at most eight alphanumeric characters.
							if (sbValue.Length >= 8)
								_Throw(SwiftExceptionCode.MalformedDataSourceScheme);
							sbValue.Append((char)ch);
						}
						else if (ch == -1)
							_Throw(SwiftExceptionCode.UnexpectedEndOfStream);
						else
							_Throw(SwiftExceptionCode.MalformedDataSourceScheme);
						break;

					// For a single-line tag, any LF ends the field. For a multiline tag, an LF
					// ends the field only when followed by a "-" line or by a tag pattern ":nn:"
					// or ":nnA:", or by ":NS:" or ":OS:" when NonSwiftTag is set. Any other LF is
					// kept in the content. The ending LF itself is never appended.
					case FSMState.Content:
						// the end of a field is marked with CRLF ':' followed by any
						// token recognized as start of a field or record, or also a LF
						bool bAtRecordDelimiter = false;
						if (ch == -1)
							bAtRecordDelimiter = true;
						else if (ch == '\n')
						{
							if (_IsMultilineField(aSwiftField.Tag))
							{
								int c1 = _Peek(0);
								if (c1 == '-')
								{
									int c2 = _Peek(1);
									// The dash must be followed by a LF or by the end of input to
									// count as the end of text.
									bAtRecordDelimiter = (c2 == -1 || c2 == '\n');
								}
								else if (c1 == ':')
								{
									int c2 = _Peek(1);
									int c3 = _Peek(2);
									int c4 = _Peek(3);
									int c5 = _Peek(4);
									// :nn:
									// :nnA:
									bAtRecordDelimiter = (SwiftCharset.IsNumeric((char)c2) && SwiftCharset.IsNumeric((char)c3) && (c4 == ':' || (SwiftCharset.IsAlpha((char)c4) && c5 == ':')));
									if (!bAtRecordDelimiter && ((m_nOptions & SwiftOptions.NonSwiftTag) != 0))
									{
										// :NSnnn:
										// :OSnnn:
										bAtRecordDelimiter = (c2 == 'N' || c2 == 'O') && c3 == 'S' && c4 == ':';
									}
								}
							}
							else
								bAtRecordDelimiter = true; //single line fields always end with field delimiter
						}
						if (bAtRecordDelimiter)
						{
							aSwiftField.Content = sbValue.ToString();
							sbValue.Length = 0;
							m_nState = SwiftReaderState.Field;
							goto exit;
						}
						sbValue.Append((char)ch);
						break;

					case FSMState.EndOfText:
						if (ch == -1 || ch == '\n')
						{
							m_nState = SwiftReaderState.EndOfText;
							goto exit;
						}
						else if (ch == ' ')
						{
							//allow and ignore trailing spaces
						}
						else if (ch == 0x81)
						{
							//allow and ignore 81 characters (?)
						}
						else
							_Throw(SwiftExceptionCode.MalformedEndOfText);
						break;

					case FSMState.Content86:
						bool bEnd = false;
						// End of input
						if (ch == -1)
							bEnd = true;
						// Line feed
						else if (ch == '\n')
						{
							// At end of input, -1 casts to char U+FFFF, which matches none of the
							// prefixes checked below.
							string s = new string(new char[] { (char)_Peek(0), (char)_Peek(1), (char)_Peek(2), (char)_Peek(3), (char)_Peek(4) });
							// ":62F" is matched without its closing colon.
							bEnd = (s.StartsWith(":61:") || s.StartsWith(":62M:") || s.StartsWith(":62F"));
						}
						if (bEnd)
						{
							aSwiftField.Content = sbValue.ToString();
							sbValue.Length = 0;
							m_nState = SwiftReaderState.Field;
							goto exit;
						}
						sbValue.Append((char)ch);
						break;
				}
			}

			// return new field
		exit:
			m_aLastField = aSwiftField;
			return aSwiftField;
		}
		#endregion

		#region helpers

		/// <summary>
		/// Returns slot 0, shifts the other slots down, and reads one new character into the last
		/// slot. Once the input is exhausted, -1 fills the slots.
		/// </summary>
		private int _GetChar()
		{
			// keep six chars in the lookahead buffer
			if (m_vchLookAheadBuf == null)
				_FillLookAheadBuf();
			int ch = m_vchLookAheadBuf[0];
			for (int i = 0; i < LOOKAHEADCHARS - 1; i++)
				m_vchLookAheadBuf[i] = m_vchLookAheadBuf[i + 1];
			m_vchLookAheadBuf[LOOKAHEADCHARS - 1] = _ReadChar();
			return ch;
		}

		/// <summary>
		/// Peek anead at the n-th character
		/// </summary>
		/// <param name="i">The index of the character, with 0 being the next character</param>
		/// <returns>The character at that index, or -1 if EOF.</returns>
		private int _Peek(int i)
		{
			// keep six chars in the lookahead buffer
			if (m_vchLookAheadBuf == null)
				_FillLookAheadBuf();
			return m_vchLookAheadBuf[i];
		}

		private void _FillLookAheadBuf()
		{
			m_vchLookAheadBuf = new int[LOOKAHEADCHARS];
			for (int i = 0; i < LOOKAHEADCHARS; i++)
				m_vchLookAheadBuf[i] = _ReadChar();
		}

		/// <summary>
		/// A run of CRs collapses, and CR followed by LF becomes one LF and counts a line. A CR
		/// before any other character becomes a blank under ControlAsBlank; that following
		/// character is only peeked, so "A\rB" yields 'A', ' ', 'B'. A CR at the end of input
		/// yields -1.
		/// </summary>
		private int _ReadChar()
		{
			int ch = m_aTextReader.Read();
			if (ch == 13)     //CR
			{
				while (m_aTextReader.Peek() == 13)
					m_aTextReader.Read();
				ch = m_aTextReader.Peek();
				if (ch == -1)
					return ch;

				if (ch != 10)
				{
					// allow lonely CR's to be converted to blanks
					if ((m_nOptions & SwiftOptions.ControlAsBlank) != 0)
					{
						m_nGotchas |= SwiftOptions.ControlAsBlank;
						ch = 32;
					}
					else
						_Throw(SwiftExceptionCode.MalformedCRLF);
				}
				else
				{
					m_aTextReader.Read();
					m_nLine++;
				}
			}
			else if (ch == '\n')	//LF
			{
				// A LF without a preceding CR is accepted only with UnixLF.
				if ((m_nOptions & SwiftOptions.UnixLF) != 0)
				{
					m_nGotchas |= SwiftOptions.UnixLF;
					m_nLine++;
				}
				else
					_Throw(SwiftExceptionCode.MalformedCRLF);
			}
			else if (ch == '@')	//BTX
			{
				// With BtxCRLF, "@@" becomes one LF. A single "@" is returned unchanged and skips
				// the character set check below.
				if ((m_nOptions & SwiftOptions.BtxCRLF) != 0)
				{
					if (m_aTextReader.Peek() == '@')
					{
						m_nGotchas |= SwiftOptions.BtxCRLF;
						m_aTextReader.Read();
						ch = 10;	//LF
						m_nLine++;
					}
				}
			}
			else if (ch != -1 && !SwiftCharset.IsSwift((char)ch))
			{
				if ((m_nOptions & SwiftOptions.ControlAsBlank) != 0)
				{
					m_nGotchas |= SwiftOptions.ControlAsBlank;
					ch = ' ';
				}
				else
					_Throw(SwiftExceptionCode.BadCharacter);
			}
			return ch;
		}

		private void _Throw(SwiftExceptionCode nSwiftExceptionCode)
		{
			// The Error state is set first so later ReadField calls throw
			// InvalidOperationException.
			m_nState = SwiftReaderState.Error;
			throw new SwiftException(nSwiftExceptionCode, m_nLine);
		}

		private static bool _IsMultilineField(string sFieldTag)
		{
			//keep this list sorted by FieldTag! Used by BinarySearch
			string[] v = new string[] { "34F", "35B", "61", "70C", "70E", "72", "86", "NS", "OS" };

			// Only an exact tag matches, so "61" is multiline while "61F" is not.
			return Array.BinarySearch<string>(v, sFieldTag) >= 0;
		}

		#endregion
	}
	#endregion
}
