using System;
using System.IO;
using System.Text;

namespace Galvira.Swift
{

/// <summary>
/// <para>SwiftBlock represents a single SWIFT block such as {1:abc}.
/// Tag and value can be recovered from the appropriate
/// properties. When this class is used by itself, Galvira for .NET
/// does not impose any syntax checks for the block's value since the
/// expected structure depends on tag. Higher level objects can
/// verify structure as addtional checks.</para>
/// </summary>

public class SwiftBlock {

    // Public interface

    public SwiftBlock() {
    }

    public SwiftBlock(string sTag, string sValue) {
        if (sTag != null && !SwiftCharset.IsAlphaNumeric(sTag)) { throw new ArgumentException(); }
        m_sTag = sTag;
        m_sValue = sValue;
    }

    public string Tag {
        get { return m_sTag; }
        set {
	        if (value != null && !SwiftCharset.IsAlphaNumeric(value)) { throw new ArgumentException(); }
	        m_sTag = value;
        }
    }

    public string Value {
        get { return m_sValue; }
        set { m_sValue = value; }
    }

    public int Read(Stream aInputStream, int nMaxBytes) {
        // Reads block from input stream and returns number of bytes read. The stream object only has to support ReadByte.
        if (aInputStream == null) { throw new ArgumentNullException(); }
        if (nMaxBytes < 0) { throw new ArgumentOutOfRangeException(); }

        StringBuilder sbTag = new StringBuilder();
        StringBuilder sbValue = new StringBuilder();

        // States:
        // 0 before '{'
        // 1 between '{' and ':'
        // 2 after ':' until matched '}'

        int nState = 0;
        int nLevel = 0;
        // In nesting level L==0, we are between { and } (i.e. nState = 2). When we see another '{', however, we switch
        // to nesting level L==1, in which state we wait for the matching '}' which terminates nesting level 1. Only then do
        // we revert to L==0 and treat '}' as the end of the block.

        int n = nMaxBytes;
        // Reading stops right after the closing '}', so the next block stays in the stream.
        while (n > 0 && nState != 3) { // nState==3 means we got the entire block.
	        int ci = aInputStream.ReadByte(); // nState only switches to 3 when we get character from input stream
	        if (ci < 0) { break; } // out of input -- never happens in nState==3

	        // Read one more byte.
	        n--;
	        // Each byte becomes one char directly, so bytes above 0x7F map to the same code points
	        // rather than being decoded as UTF-8.
	        char ch = (char) ci;

	        switch (nState) {
		        case 0: // before '{'
			        // Whitespace before '{' is skipped but still counted in the returned byte
			        // count.
			        if (ch == '{') { nState = 1; }
			        else if (!Char.IsWhiteSpace(ch)) {
				        throw new SwiftException(SwiftExceptionCode.MalformedBlock);
			        }
			        break;
		        case 1: // after '{', but before ':'
			        // An empty tag, as in "{:x}", is accepted.
			        if (ch == ':') { nState = 2; }
			        else if (SwiftCharset.IsAlphaNumeric(ch)) { sbTag.Append(ch); }
			        else { throw new SwiftException(SwiftExceptionCode.MalformedBlock); }
			        break;
		        case 2: // after ':' until matched '}'
			        // Nested braces stay in the value: "{4:{x}y}" gives tag "4" and value "{x}y".
			        if (ch == '{') {
				        nLevel++;
				        sbValue.Append(ch);
			        }
			        else if (ch == '}') {
				        if (nLevel == 0) { nState = 3; }
				        else {
					        nLevel--;
					        sbValue.Append(ch);
				        }
			        }
			        else { sbValue.Append(ch); }
			        break;
	        }
        }

        // Running out of input or of nMaxBytes inside a block throws. Ending before any '{' does
        // not throw, and the block then gets an empty tag and value.
        if (nState != 3 && nState != 0) { throw new SwiftException(SwiftExceptionCode.UnexpectedEndOfStream); }

        m_sTag = sbTag.ToString();
        m_sValue = sbValue.ToString();

        // "{1:F01}" returns 7.
        return nMaxBytes - n;
    }

    public override string ToString() {
        // Reconstructs the block with its tag and its value between curly brackets.
        string sTag = m_sTag == null ? "(null)" : m_sTag;
        string sValue = m_sValue == null ? "(null)" : m_sValue;
        return "{" + sTag + ":" + sValue + "}";
    }

    // Private implementation

    private string m_sTag;
    private string m_sValue;
}

} // namespace Galvira.Swift
