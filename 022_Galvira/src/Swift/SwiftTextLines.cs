using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using Galvira.Sepa;

namespace Galvira.Swift
{
//
// SwiftTextLines
//
public class SwiftTextLines : IEnumerable<string>, IComparable, IComparable<SwiftTextLines>
{
public
SwiftTextLines()
{
// Lines are kept in order; the Add methods never store null.
m_vsLines = new List<string>(DEFAULTLINECAPACITY);
}

public
SwiftTextLines(string sLine)
: this()
{
AddLine(sLine);
}

public
SwiftTextLines(string[] vsLines)
: this()
{
AddLines(vsLines);
}

/// <summary>
/// With fNewLine, the text is split at CR, LF or CRLF; without it, the whole string is one line.
/// </summary>
public
SwiftTextLines(string sText, bool fNewLine)
: this()
{
if (fNewLine)
    AddText(sText);
else
    AddLine(sText);
}

public
SwiftTextLines(string sText, int nMaxChars, bool fNewLine, bool fWordWrap)
: this()
{
AddText(sText, nMaxChars, fNewLine, fWordWrap);
}

/// <summary>
/// Takes the list as is, without copying; only Clone calls this, and it passes a new list.
/// </summary>
private
SwiftTextLines(List<string> vsLines)
{
m_vsLines = vsLines;
}
    
// --------------------
//	Properties:
// --------------------
public int
MaxChars
    {
    get
	{
	// this could be optimized:
	int n = 0;
	foreach (string s in m_vsLines)
	    {
	    int l = s.Length;
	    if (l > n)
		n = l;
	    }
	return  n;
	}
    }

public int
Count
    {
    get { return  m_vsLines.Count; }
    }

public string
this[int nIndex]
    {
    get
	{
	// Reading past the end returns null instead of throwing; only negative indexes throw.
	if (nIndex < 0)
	    throw new ArgumentOutOfRangeException();
	if (nIndex >= m_vsLines.Count)
	    return  null;
	return  m_vsLines[nIndex];
	}
    set
	{
	if (nIndex < 0 || nIndex >= m_vsLines.Count) 
	    throw new ArgumentOutOfRangeException();
	m_vsLines[nIndex] = value;
	}
    }

// --------------------
//	Adding to lines:
// --------------------
public void
AddLine(string sLine)
{
AddLine(sLine, false);
}
    
public void    // if sLine is null or empty add nothing, unless fAddEmptyLines
AddLine(string sLine, bool fAddEmptyLines)
{
// By default empty input adds no line, so blank text does not leave blank lines behind.
if (String.IsNullOrEmpty(sLine))
    {
    if (fAddEmptyLines)
	AddEmptyLine();
    }
else
    {
    m_vsLines.Add(sLine);
    }
}    

// -----------------------------------------------------------
// WrapOption enum:
// -----------------------------------------------------------
[Flags]
public enum WrapOption
    {
    Hard	    = 0x00,
    WordWrap	    = 0x01,
    SwiftField	    = 0x02
    }

public void
AddLine(string sLine, int nMaxChars, bool fWordWrap)
{
AddLine(sLine, nMaxChars, fWordWrap ? WrapOption.WordWrap : WrapOption.Hard);
}

// -----------------------------------------------------------
// AddLine(): If sLine == null, this method does nothing.
// nMaxChars must be >= 1:
// -----------------------------------------------------------
public void
AddLine(string sLine, int nMaxChars, WrapOption nWrapOption)
{
if (nMaxChars <= 0)
    throw new ArgumentOutOfRangeException();
if (sLine == null)
    return;

// Word wrap first merges runs of spaces and trims the ends, so break points fall on single blanks.
if (nWrapOption.HasFlag(WrapOption.WordWrap))
    sLine = SwiftUtil.CoalesceSpaces(sLine);

// now output lines:
int nTextLine = 0;  // first text line after tag line
while (!String.IsNullOrEmpty(sLine))
    {    
    if (nWrapOption.HasFlag(WrapOption.SwiftField))
        {
        // The first output line is skipped; a later line starting with ':' or '-' gets a leading
        // blank so it is not read as a new field or the end of text.
        if (nTextLine > 0)  // ignore field tag line
            {
            // check to see if text needs delimiter at beginning of a continuing line:
            char chFirst = sLine[0];
            if (chFirst == ':' || chFirst == '-') // SWIFT field delimiters
                sLine = ' ' + sLine;
            }
        }

    if (sLine.Length <= nMaxChars)
        {
        // yes, easy:
	m_vsLines.Add(sLine);
	break;
        }
        
    // else: sLine must be split up into multiple lines:
    int nBreakIndex;
    if (nWrapOption.HasFlag(WrapOption.WordWrap))
        {
        // find most suitable line break location:
	nBreakIndex = sLine.LastIndexOf(' ', nMaxChars, nMaxChars);
        // we want the line broken towards the left:
        if (nBreakIndex < nMaxChars/4)
            nBreakIndex = nMaxChars;
        }
    else
        {
        nBreakIndex = nMaxChars;
        }

    // Trailing and leading whitespace at the break is dropped, so the blank used for the break
    // appears on neither line.
    string sPart = sLine.Substring(0, nBreakIndex).TrimEnd(Array.Empty<Char>());
    m_vsLines.Add(sPart);

    // advance to remaining text:
    sLine = sLine.Substring(nBreakIndex);
    sLine = sLine.TrimStart(Array.Empty<Char>());
    
    nTextLine ++;
    }
} // end of AddLine()

// --------------------
// SetLines():
// --------------------
public void
SetLines(string[] vsLines)
{
m_vsLines.Clear();
AddLines(vsLines);
}

// --------------------
// AddLines():
// --------------------
public void
AddLines(string[] vsLines)
{
if (vsLines != null)
    {
    for (int i = 0;  i < vsLines.Length;  ++i)
	AddLine(vsLines[i]);
    }
}

// --------------------
// SetText():
// --------------------
public void
SetText(string sText)
{
m_vsLines.Clear();
AddText(sText);
}

public void
SetText(string sText, int nMaxChars, bool fNewLine, bool fWordWrap)
{
m_vsLines.Clear();
AddText(sText, nMaxChars, fNewLine, fWordWrap);
}

// -----------------------------------------------------------
// AddText(): Break into multiple lines when newlines are encountered.
// -----------------------------------------------------------
public void
AddText(string sText)
{
AddText(sText, Int32.MaxValue, true, false);
} // end of AddText()

// -----------------------------------------------------------
// AddText(): Break into multiple lines when newlines are encountered.
// -----------------------------------------------------------
public void
AddText(string sText, int nMaxChars, bool fNewLine, bool fWordWrap)
{
if (nMaxChars < 1)
    throw new ArgumentOutOfRangeException();

if (sText == null)
    return;
    
if (fNewLine)
    {
    int nIndex = 0;  // next unprocessed character
    while (nIndex < sText.Length)
	{
	// A lone CR, a lone LF or a CRLF pair each end one line; empty lines between them are dropped
	// by AddLine.
	int pNewLine = sText.IndexOfAny(new char[]{'\r', '\n'}, nIndex);
	if (pNewLine < 0)
	    {
	    AddLine(sText.Substring(nIndex), nMaxChars, fWordWrap);
	    break;
	    }
	// else found a newline:
	AddLine(sText.Substring(nIndex, pNewLine-nIndex), nMaxChars, fWordWrap);
	nIndex = pNewLine+1;
	if (sText[pNewLine] == '\r' && nIndex < sText.Length && sText[nIndex] == '\n')
	    ++nIndex;
	}
    }
else
    {
    AddLine(sText, nMaxChars, fWordWrap);
    }
} // end of AddText()

// -----------------------------------------------------------
// Lines of Text:
// -----------------------------------------------------------
public void
AddEmptyLine()
{
m_vsLines.Add(String.Empty);
}

public void
SetLineCount(int nLineCount)
{
while (m_vsLines.Count < nLineCount)
    AddEmptyLine();
// Lines beyond the count are removed and missing ones are added as empty strings; a negative count
// makes RemoveRange throw.
if (m_vsLines.Count > nLineCount)
    m_vsLines.RemoveRange(nLineCount, m_vsLines.Count - nLineCount);
}

// -----------------------------------------------------------
// RemoveAt(): Eliminiate line # nIndex.
// -----------------------------------------------------------
public void
RemoveAt(int nIndex)
{
if (nIndex < 0 || nIndex >= m_vsLines.Count)
    throw new ArgumentOutOfRangeException();
m_vsLines.RemoveAt(nIndex);
}

// -----------------------------------------------------------
// Clear(): Eliminate all lines:
// -----------------------------------------------------------
public void
Clear()
{
m_vsLines.Clear();
}

// -----------------------------------------------------------
// IsEmpty():
// -----------------------------------------------------------
public bool
IsEmpty()
{
return  (m_vsLines.Count == 0);
}

// -----------------------------------------------------------
// ToArray(): Return an array of strings representing the
//            paragraph.
// If this SwiftTextLines object is empty, ToArray() will
// return an array of zero count.
// -----------------------------------------------------------
public string[]
ToArray()
{
return  m_vsLines.ToArray();
}

// --------------------
// Join(): joins lines of text
// --------------------
public string
Join(string sNewLine = "")
{
string[]     vsLines = this.ToArray();
// An empty list gives null, not an empty string.
if (vsLines.Length == 0)
    return  null;
return  String.Join(sNewLine, vsLines);
}

// --------------------
// Pack(): packs lines of text
// --------------------
public string
Pack(int nMaxChars)
{
if (nMaxChars < 0)
    throw new ArgumentOutOfRangeException();
    
int n  = m_vsLines.Count;
// Each line adds at most one separator blank plus its own characters; 35 is only a starting
// capacity.
StringBuilder    aSB = new StringBuilder(35*n);
// add newline?
bool    fAddNewLine = false;
for (int i = 0;  i < n;  ++i)
    {
    string  sLine = m_vsLines[i];
    if (fAddNewLine)
        aSB.Append(' ');
    for (int j = 0;  j < sLine.Length;  ++j)
        {
        char ch = sLine[j];
        if (Char.IsControl(ch))
            ch = ' '; // replace control chars with blanks
        aSB.Append(ch);
        }
    // A line that fills nMaxChars is taken to go on in the next line, so no blank is added after
    // it. The default limit of Int32.MaxValue always adds a blank.
    fAddNewLine = sLine.Length < nMaxChars;
    }
return  aSB.ToString();
}

public string
Pack()
{
return Pack(Int32.MaxValue);
}

// --------------------
//  BreakLines():
// Get rid of embedded newlines and break up oversized lines.
// --------------------
public void
BreakLines(int nMaxChars, int nMaxLines = 0)
{
if (nMaxChars < 1)
    throw new ArgumentException();

// quick check for speed:
if (m_vsLines.Count <= nMaxLines && MaxChars <= nMaxChars)
    return;

List<string>    vsNewLines = new List<string>();

// short helper function:
bool __AddLine(string s)
    {
    // A limit of 0 means no limit on lines. Chunks over the limit are dropped silently.
    if (nMaxLines == 0 || vsNewLines.Count < nMaxLines)
        {
        vsNewLines.Add(s);
        return  true;
        }
    return  false;
    }
    
foreach (string s in m_vsLines)
    {
    // Each line is cut hard into nMaxChars pieces, not at word boundaries.
    string  readSel = s ?? String.Empty;
    while (readSel.Length > nMaxChars)
        {
        __AddLine(readSel.Substring(0, nMaxChars));
        readSel = readSel.Substring(nMaxChars);
        }
    // add remaining text:
    if (!__AddLine(readSel))
        break;
    } // end of foreach

m_vsLines = vsNewLines; // replace
}

// --------------------
// PackLines():
// Make sure that there are no lines longer that nMaxChars and
// that there are no more than nMaxLines.
// In one go, packs text and breaks lines so that they each fit into
// nMaxChars and number of lines total to a maximum of nMaxLines.
// --------------------
public bool
PackLines(int nMaxChars, int nMaxLines)
{
if (nMaxChars < 1)
    throw new ArgumentException();

// quick check for speed:
if (m_vsLines.Count <= nMaxLines && MaxChars <= nMaxChars)
    return  true;
    
// The capacity is capped at 100 so a large nMaxLines does not allocate a large list up front.
List<string>    vsNewLines = new List<string>(Math.Min(100, nMaxLines));
// All lines are merged with blanks into one string and then wrapped again from the start.
string          readSel = this.Pack().Trim();
int             nAvailLines = nMaxLines - vsNewLines.Count;
while (readSel.Length > 0)
    {
    // Returns false when the text does not fit, and leaves the lines unchanged.
    if (nAvailLines <= 0)
        return  false;
    if (readSel.Length <= nMaxChars)
        {
        // we're done:
        vsNewLines.Add(readSel);
        break;
        }
    
    // select char index for splitting line:
    int nSplitIndex = readSel.LastIndexOf(' ', nMaxChars, nMaxChars);
    if (nSplitIndex >= 0)
        {
        int nRemainingChars = readSel.Length - nSplitIndex - 1;
        // A word break is used only if the text after it still fits in the lines left; otherwise
        // the line is cut hard to avoid running out of lines. E.g. 35 chars and 3 lines left allow
        // 70 more characters.
        int nAvailChars = nMaxChars * (nAvailLines - 1);
        if (nRemainingChars > nAvailChars)
            nSplitIndex = nMaxChars;
        }
    else
        {
        nSplitIndex = nMaxChars;
        }
    
    vsNewLines.Add(readSel.Substring(0, nSplitIndex));
    --nAvailLines;

    // trim blanks and advance to remaining text:
    readSel = readSel.Substring(nSplitIndex).Trim();
    } // end of while

m_vsLines = vsNewLines; // replace
return  true;
}

// --------------------
//  TrimLines():
// --------------------
public void
TrimLines()
{
int n = m_vsLines.Count;
for (int i = 0;  i < n;  ++i)
    {
    string s = m_vsLines[i];
    if (s != null)
        m_vsLines[i] = s.Trim();
    }
}

// --------------------
//  TrimTrailingEmptyLines():
// --------------------
public void
TrimTrailingEmptyLines()
{
for (int i = m_vsLines.Count-1;  i >= 0;  --i)
    {
    if (!string.IsNullOrEmpty(m_vsLines[i]))
	break;
    m_vsLines.RemoveAt(i);
    }
}

// --------------------
// Clone(), ToString()
// --------------------
public override string
ToString()
{
return  Join(Environment.NewLine);
}

public SwiftTextLines
Clone()
{
return  new SwiftTextLines(new List<string>(m_vsLines));
}

// --------------------
// Value semantics:
// --------------------
public override bool
Equals(Object obj)
{
if (obj == null || !(obj is SwiftTextLines))
    return  false;

SwiftTextLines   that = (SwiftTextLines)obj;
int  nLines = m_vsLines.Count;
if (nLines != that.Count)
    return  false;

for (int i = 0;  i < nLines;  ++i)
    {
    if (m_vsLines[i] != that[i])
        return  false;
    }

return  true;
}

public override int
GetHashCode()
{
int n = 0;
foreach (string s in m_vsLines)
    n ^= s.GetHashCode();
return  n;
}

public static bool
operator ==(SwiftTextLines lhs, SwiftTextLines rhs)
{
return  lhs is null ? rhs is null : lhs.Equals(rhs);
}

public static bool
operator !=(SwiftTextLines lhs, SwiftTextLines rhs)
{
return  lhs is null ? !(rhs is null) : !(lhs.Equals(rhs));
}

//----------------------------
//  IEnumerable
//----------------------------    
public new IEnumerator
GetEnumerator()
{
return  m_vsLines.GetEnumerator();
} // end of GetEnumerator()

// --------------------
// Interface IEnumerable:
// --------------------
IEnumerator<string>    IEnumerable<string>.GetEnumerator()
{
return  m_vsLines.GetEnumerator();
}

// --------------------
// Interface IComparable:
// --------------------
public int
CompareTo(object obj)
{
// Throws InvalidCastException for objects of other types; null is passed on and sorts after this.
return  CompareTo((SwiftTextLines) obj);
}

public int
CompareTo(SwiftTextLines that)
{
// ReferenceEquals() never resolves to operator== of SwiftTextLines:
if (ReferenceEquals(this, that))
    return  0;

// this is never null inside an instance method, so this check never fires.
if (this == null)
    return  -1;
if (that == null)
    return  1;

int i = 0;
for (;;)
    {
    String s1 = null;
    String s2 = null;
    if (i < m_vsLines.Count)
        s1 = m_vsLines[i];
    if (i < that.m_vsLines.Count)
        s2 = that.m_vsLines[i];
    // both lists have been walked
    if (s1 == null && s2 == null)
        return  0;
    if (s1 == null)
        return  -1;
    if (s2 == null)
        return  1;
    // Compare lines and determine lesser/greater condition.
    int nResult = String.Compare(s1, s2);
    if (nResult != 0)
        return  nResult;
    ++i;
    }
}

// --------------------
// private
// --------------------
private List<string>     m_vsLines;
private const int   DEFAULTLINECAPACITY = 14;
} // end of SwiftTextLines
} // end of namespace Galvira.Swift
