/*
 * Writes SWIFT fields as text to a TextWriter. The writer is either borrowed from the caller or
 * created over a stream or a new file, and only a created one is disposed by Close. Each field is
 * preceded by a line break, except the first one when NoLeadingCRLF is set. A sequence writes 16R,
 * its fields, then 16S, and end of text is a single dash. Options fix the newline string, and each
 * \n in field content becomes that newline.
 */
using System;
using System.IO;
using System.Text;

namespace Galvira.Swift
{
//
// SwiftWriter
//
public class SwiftWriter : IDisposable
{
public
SwiftWriter(TextWriter aTextWriter, SwiftOptions nOptions)
{
if (aTextWriter == null)
    throw new ArgumentNullException();
m_aTextWriter = aTextWriter;
// A caller-supplied writer is only flushed on Close, never disposed.
m_fOwnTextWriter = false;
_SelectOptions(nOptions);
}

public
SwiftWriter(TextWriter aTextWriter) : this(aTextWriter, SwiftOptions.Default)
{
}

public
SwiftWriter(Stream aOutputStream) : this(aOutputStream, SwiftOptions.Default)
{
}

public
SwiftWriter(Stream aOutputStream, SwiftOptions nOptions)
{
if (aOutputStream == null)
    throw new ArgumentNullException();
// The encoding is SwiftReader.Encoding, so reader and writer share it.
m_aTextWriter = new StreamWriter(aOutputStream, SwiftReader.Encoding);
m_fOwnTextWriter = true;
_SelectOptions(nOptions);
}

public
SwiftWriter(string sFileName, SwiftOptions nOptions)
{
if (sFileName == null)
    throw new ArgumentNullException();
    
if(sFileName == "")
    throw new ArgumentException();
    
// FileMode.Create truncates an existing file, and FileShare.None blocks other opens while this
// writer holds it.
FileStream  fileStream = new FileStream(sFileName, FileMode.Create, FileAccess.Write, FileShare.None);
m_aTextWriter = new StreamWriter(fileStream, SwiftReader.Encoding);
m_fOwnTextWriter = true;
_SelectOptions(nOptions);
}

// --------------------
//	Closing/disposing:
// --------------------
public void
Dispose()
{
Close();
}

public void
Flush()
{
if (m_aTextWriter != null)
    m_aTextWriter.Flush();
}
    
public void
Close()
{
if (m_aTextWriter != null)
    {
    m_aTextWriter.Flush();
    if (m_fOwnTextWriter)
        m_aTextWriter.Dispose();
    // Clearing the reference makes a repeated Close or Dispose do nothing and makes a later
    // WriteField throw ObjectDisposedException.
    m_aTextWriter = null;
    }
}
    
// --------------------
// Implementation:
// --------------------
public void
WriteField(SwiftField aSwiftField)
{
if (aSwiftField == null)
    throw new ArgumentNullException();
if (aSwiftField.FieldType == SwiftFieldType.Null)
    throw new ArgumentException();
if (m_aTextWriter == null)
    throw new ObjectDisposedException("SwiftWriter");

// write CRLF, but only if option NoLeadingCRLF is off or this is not the first CRLF
// (a sequence leaves this to its own fields):
if (aSwiftField.FieldType != SwiftFieldType.Sequence)
    {
    // The flag is consumed by the first non-sequence field, so only the very first line loses its
    // leading break.
    if (m_fNoLeadingCRLF)
        m_fNoLeadingCRLF = false;
    else
        m_aTextWriter.WriteLine();
    }
    
// end-of-text marker:
if (aSwiftField.FieldType == SwiftFieldType.EndOfText)
    {
    m_aTextWriter.Write('-');
    return;
    }

if (aSwiftField.FieldType == SwiftFieldType.Sequence)
    {
    // The sequence writes its own fields, and its 16R field writes the line break before its 16R
    // line.
    _WriteSequence((SwiftFieldSequence) aSwiftField);
    return;
    }

// write block delimiter:
m_aTextWriter.Write(':');

// write tag:
_WriteString(aSwiftField.Tag);
m_aTextWriter.Write(':');

// write qualifier:
if (aSwiftField.FieldType == SwiftFieldType.GenericField)
    {
    // A generic field comes out as ":tag::qualifier/scheme/content"; for example, tag 97A,
    // qualifier SAFE, no scheme and content 123 give ":97A::SAFE//123".
    m_aTextWriter.Write(':');
    _WriteString(aSwiftField.Qualifier);
    m_aTextWriter.Write('/');
    _WriteString(aSwiftField.DataSourceScheme);
    m_aTextWriter.Write('/');
    }

// write field data:
_WriteString(aSwiftField.Content);
} // end of WriteField()

public void
WriteField(string sTag, string sContent)
{
WriteField(new SwiftField(sTag, sContent));
}

public void
WriteField(string sTag, string sQualifier, string sContent)
{
WriteField(new SwiftField(sTag, sQualifier, sContent));
}

// --------------------
//	Blocks, records, end-of-text:
// --------------------
public void
WriteStartOfBlock(string sBlockName)
{
WriteField(new SwiftField("16R", sBlockName));
}

public void
WriteEndOfBlock(string sBlockName)
{
WriteField(new SwiftField("16S", sBlockName));
}

public void
WriteEndOfText()
{
WriteField(new SwiftField(SwiftFieldType.EndOfText));
}

// -----------------------------------------------------------
// _SelectOptions
// -----------------------------------------------------------
private void
_SelectOptions(SwiftOptions nOptions)
{
m_fNoLeadingCRLF = (nOptions & SwiftOptions.NoLeadingCRLF) != 0;
// BtxCRLF takes precedence over UnixLF when both are set; with neither set, the newline is CRLF.
if ((nOptions & SwiftOptions.BtxCRLF) != 0)
    m_aTextWriter.NewLine = "@@";
else if ((nOptions & SwiftOptions.UnixLF) != 0)
    m_aTextWriter.NewLine = "\n";
else
    m_aTextWriter.NewLine = "\r\n";
}

private void
_WriteString(string s)
{
if (s != null)
    {
    int n = s.Length;
    for (int i = 0;  i < n;  ++i)
        {
        char c = s[i];
        // Only \n is translated; every other character, \r included, is copied as is.
        if (c == '\n') // any newline gets converted to CRLF or LF or whatever
            m_aTextWriter.WriteLine();
	else
            m_aTextWriter.Write(c);
        }
    }
}

private void
_WriteSequence(SwiftFieldSequence aSequence)
{
string sBlockName = aSequence.BlockName;

// A null block name writes the fields without the 16R/16S brackets.
if (sBlockName != null)
    WriteStartOfBlock(sBlockName);

// Each field goes back through WriteField, so nested sequences recurse and every field gets its
// own line break.
foreach (SwiftField aField in aSequence)
    WriteField(aField);

if (sBlockName != null)
    WriteEndOfBlock(sBlockName);
}

// -----------------------------------------------------------
// Implementation data:
// -----------------------------------------------------------
private TextWriter      m_aTextWriter;
private bool            m_fOwnTextWriter;
private bool            m_fNoLeadingCRLF;
} // end of SwiftWriter


} // end of namespace Galvira.Swift
