/*
 * Holds one brace-delimited block as a tag and a value, and Read fills both by reading the block
 * byte by byte from a stream.
 */
using System;
using System.Text;
using System.IO;

namespace Galvira.Swift
{
	public class SwiftBlock
	{
		private string m_sTag;
		private string m_sValue;

		public SwiftBlock()
		{
		}

		public SwiftBlock(string sTag, string sValue)
		{
			if (sTag != null && !SwiftCharset.IsAlphaNumeric(sTag))
				throw new ArgumentException();

			m_sTag = sTag;
			m_sValue = sValue;
		}

		public string Tag
		{
			get { return m_sTag; }

			set
			{
				if (value != null && !SwiftCharset.IsAlphaNumeric(value))
					throw new ArgumentException();

				m_sTag = value;
			}
		}

		public string Value
		{
			get { return m_sValue; }

			set { m_sValue = value; }
		}

		// Read() --------------------------------------------

		public int Read(Stream aInputStream, int nMaxBytes)
		{
			if (aInputStream == null)
				throw new ArgumentNullException();

			if (nMaxBytes < 0)
				throw new ArgumentOutOfRangeException();

			StringBuilder aTagBuffer = new StringBuilder();
			StringBuilder aCurlyBuffer = new StringBuilder();
			// State 3, reached at the closing brace, ends the loop.
			int nState = 0;				//  0 = init,  1 = in tag,  2 = in curly brackets
			int nNestedCurlies = 0;
			int nNbrBytesLeft = nMaxBytes;

			while (nNbrBytesLeft > 0 && nState != 3)
			{
				int aByte = aInputStream.ReadByte();
				if (aByte < 0)
					break;		// premature end of file.

				--nNbrBytesLeft;

				// Each byte is taken as one character, so multi-byte encodings are not decoded.
				char c = (char)aByte;

				// Leading whitespace is skipped, the tag must be alphanumeric up to ':', and
				// braces nested in the value are kept; only the brace closing depth 0 ends the
				// block. "{1:A{B}}" gives tag "1" and value "A{B}".
				switch (nState)
				{
					case 0:
						if (c == '{')
							nState = 1;
						else if (!char.IsWhiteSpace(c))
							throw new SwiftException(SwiftExceptionCode.MalformedBlock);

						break;

					case 1:
						if (c == ':')
							nState = 2;
						else
						{
							if (!SwiftCharset.IsAlphaNumeric(c))
								throw new SwiftException(SwiftExceptionCode.MalformedBlock);

							aTagBuffer.Append(c);
						}

						break;

					case 2:
						if (c == '{')
						{
							nNestedCurlies++;
							aCurlyBuffer.Append(c);
						}
						else if (c == '}')
						{
							if (nNestedCurlies == 0)
								nState = 3;
							else
							{
								nNestedCurlies--;
								aCurlyBuffer.Append(c);
							}
						}
						else
							aCurlyBuffer.Append(c);

						break;	
				}
			}

			// Running out inside a block throws; running out before any '{' leaves tag and value
			// empty, as when nMaxBytes is 0.
			if (nState != 3 && nState != 0)
				throw new SwiftException(SwiftExceptionCode.UnexpectedEndOfStream);

			m_sTag = aTagBuffer.ToString();
			m_sValue = aCurlyBuffer.ToString();

			// Bytes consumed, at most nMaxBytes; nothing after the closing brace is read.
			return nMaxBytes - nNbrBytesLeft;		
		}

      // ToString() -----------------------------------

      public override string ToString()
      {
			// Null parts print as "(null)".
			string sTag = m_sTag == null ? "(null)" : m_sTag;
			string sValue = m_sValue == null ? "(null)" : m_sValue;
			return "{" + sTag + ":" + sValue + "}";
		}
	}
}
