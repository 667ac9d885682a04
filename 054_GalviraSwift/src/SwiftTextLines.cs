using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;

namespace Galvira.Swift
{
/// <summary>
/// Set of Text Lines
/// </summary>
/// 

public class SwiftTextLines : IEnumerable
{
	#region Constructors

		/// <summary> Constructor for no initial content </summary>

		public SwiftTextLines()
		{
			// All other public constructors chain to this one, so m_vsLines is never null.
			m_vsLines = new List<string>(DEFAULTLINECAPACITY);
		}
		
		/// <summary> Constructor initializing with single line </summary>
		/// <param name="sLine">Single line</param>

		public SwiftTextLines(string sLine) : this()
		{
			AddLine(sLine);
		}
		
		/// <summary> Constructor initializing with array of lines </summary>
		/// <param name="vsLines">Array of lines </param>

		public SwiftTextLines(string[] vsLines) : this()
		{
			AddLines(vsLines);
		}
		
		/// <summary> Constructor initializing with text </summary>
		/// <param name="sText">Text</param>
		/// <param name="fNewLine">
		///	 <b>true</b> indicates each \\n (or \\r, or \\r\\n) new-line starts a new line,
		///	 <b>false</b> indicates the text is added as one single line
		/// </param>

		
		public SwiftTextLines(string sText, bool fNewLine) : this()
		{
			if (fNewLine)
			{
				AddText(sText);
			}
			else
			{
				AddLine(sText);
			}
		}
		
		/// <summary> Constructor intializing with text </summary>
		/// <param name="sText">Text string</param>
		/// <param name="nMaxChars">Maximum characters on one line</param>
		/// <param name="fNewLine">
		///	 <b>true</b> indicates each new-line starts a new line,
		///	 <b>false</b> indicates the text is handled as one single line
		/// </param>
		/// <param name="fWordWrap">
		///	 <b>true</b> indicates word-wrap previous line on next,
		///	 <b>false</b> indicates line is broken at exact char count
		/// </param>

		public SwiftTextLines(string sText, int nMaxChars, bool fNewLine, bool fWordWrap) : this()
		{
			AddText(sText, nMaxChars, fNewLine, fWordWrap);
		}

		/// <summary>
		/// Takes ownership of the given list without copying it. It is used by Clone, which passes
		/// a fresh copy.
		/// </summary>
		private SwiftTextLines(List<string> vsLines)
		{
			m_vsLines = vsLines;
		}
	#endregion
	
	#region Properties

		/// <summary>Maximum number of chars on any one line</summary>
		/// 
		/// <value>Maximum number of chars</value>
		
		public int MaxChars
		{
			get
			{
				int nMaxChars = 0;
				foreach (string s in m_vsLines)
				{
					int nLength = s.Length;
					if (nLength > nMaxChars)
						nMaxChars = nLength;
				}
				return nMaxChars;
			}
		}
		
		/// <summary> Line count </summary>
		/// 
		/// <value>Line count </value>
		
		public int Count
		{
			get { return m_vsLines.Count; }
		}
		
		/// <summary> Specific line
		/// </summary>
		///
		/// <value> Specific line content
		/// </value>
		/// <remarks>
		/// <para>If line indexer is beyond end of lines, get_Item returns <b>null</b>.
		/// </para>
		/// <para>However, set_Item throws exception (beyond end of lines)
		/// </para>
		/// </remarks>
		/// <exception cref="System.ArgumentOutOfRangeException">nIndex &lt; 0</exception>
		/// <exception cref="System.ArgumentOutOfRangeException">nIndex &gt; (count - 1)</exception>

		public string this[int nIndex]
		{
			get
			{
				if (nIndex < 0)
					throw new ArgumentOutOfRangeException();
				
				// Reading past the end returns null instead of throwing, but writing past the end
				// throws. A caller can therefore probe optional lines by index.
				if (nIndex >= m_vsLines.Count)
					return null;
				
				return m_vsLines[nIndex];
			}
			set {
				if (nIndex < 0 || nIndex >= m_vsLines.Count)
					throw new ArgumentOutOfRangeException();
				
				m_vsLines[nIndex] = value;
			}
		}
	#endregion
	
	#region Methods

		/// <summary>
		/// Add line
		/// </summary>
		/// <param name="sLine"> Content to be added as a line; nothing is added if null or empty </param>

		public void AddLine(string sLine)
		{
			AddLine(sLine, false);
		}
		
		
		/// <summary>
		/// Add line
		/// </summary>
		/// <param name="sLine"> Content to be added as a line </param>
		/// <param name="fAddEmptyLines"> One empty line is added if sLine is null or empty </param>
		///

		public void AddLine(string sLine, bool fAddEmptyLines)
		{
			// Null and empty lines are dropped by default, so AddLines and AddText never store
			// blank lines. The single exception is an explicit request through fAddEmptyLines.
			if (string.IsNullOrEmpty(sLine))
			{
				if (fAddEmptyLines)
					AddEmptyLine();
				return;
			}
			
			m_vsLines.Add(sLine);
		}
		
		/// <summary>
		/// Add line
		/// </summary>
		/// <param name="sLine"> Content to be added as lines</param>
		/// <param name="nMaxChars"> Maximum characters in wrapped line </param>
		/// <param name="fWordWrap"> <b>true</b> indicates word-wrapped, else fixed line length </param>
		/// <exception cref="System.ArgumentOutOfRangeException">
		///   <paramref name="nMaxChars"/> &lt;= 0
		/// </exception>

		public void AddLine(string sLine, int nMaxChars, bool fWordWrap)
		{
			if (nMaxChars <= 0)
				throw new ArgumentOutOfRangeException();
			if (string.IsNullOrEmpty(sLine))
				return;

			// In word-wrap mode, runs of spaces are collapsed and the ends trimmed before
			// splitting, so the breaks fall on single spaces.
			if (fWordWrap)
				sLine = _CoalesceSpaces(sLine).Trim();

			while (sLine.Length > nMaxChars)
			{
				// The break is the last space at or before index nMaxChars. A break exactly at
				// nMaxChars still gives a segment of nMaxChars characters, because that space is
				// trimmed away.
				int nChars = fWordWrap ? sLine.LastIndexOf(' ', nMaxChars, nMaxChars) : nMaxChars;
				
				// A break that is missing (-1) or earlier than a quarter of the width becomes a
				// hard cut. With width 35, a space at index 5 is ignored and the cut is made at
				// 35, which avoids very short lines.
				if (nChars < nMaxChars / 4)
					nChars = nMaxChars;
				
				string sSegment = sLine.Substring(0, nChars);
				
				if (fWordWrap)
					sSegment = sSegment.TrimEnd();
				
				m_vsLines.Add(sSegment);
				// The leading spaces of the rest are trimmed even without word wrap, so a
				// fixed-width split can lose spaces at a cut.
				sLine = sLine.Substring(nChars).TrimStart();
			}
			
			m_vsLines.Add(sLine);
		}
		
		
		/// <summary>Replace all the lines</summary>
		/// <param name="vsLines"> Array of lines to be set </param>

		public void SetLines(string[] vsLines)
		{
			m_vsLines.Clear();
			AddLines(vsLines);
		}
		
		/// <summary>
		/// Add array of lines
		/// </summary>
		/// <param name="vsLines"> Array of lines </param>
		///

		public void AddLines(string[] vsLines)
		{
			// A null array adds nothing; null or empty entries are skipped one by one.
			if (vsLines != null)
				for (int i = 0; i < vsLines.Length; ++i)
					AddLine(vsLines[i]);
		}
		
		/// <summary>Replace all the lines</summary>
		/// <param name="sText"> New text content </param>
		///

		public void SetText(string sText)
		{
			m_vsLines.Clear();
			AddText(sText);
		}
		
		/// <summary>Replace all the lines</summary>
		/// <param name="sText">Text string</param>
		/// <param name="nMaxChars">Maximum characters on one line</param>
		/// <param name="fNewLine">
		///	 <b>true</b> indicates each \\n (or \\r, or \\r\\n) new-line starts a new line,
		///	 <b>false</b> indicates the text is handled as one single line
		/// </param>
		/// <param name="fWordWrap">
		///	 <b>true</b> indicates word-wrap previous line on next,
		///	 <b>false</b> indicates line is broken at exact char count
		/// </param>

		public void SetText(string sText, int nMaxChars, bool fNewLine, bool fWordWrap)
		{
			m_vsLines.Clear();
			AddText(sText, nMaxChars, fNewLine, fWordWrap);
		}
		
		/// <summary> Add text </summary>
		/// <param name="sText"> Content text which could consist of multiple lines; nothing is added if null </param>
		/// <remarks>
		///	 <para>
		///   Each new-line (\r, \n, or \r\n) causes line break.
		///	 </para>
		///	 <para>
		///   Lines exceeding 2147483647 characters are split and as such create multiple lines.
		///	 </para>
		/// </remarks>

		public void AddText(string sText)
		{
			// A width of int.MaxValue means that in practice lines are split only at newlines.
			AddText(sText, int.MaxValue, true, false);
		}
		
		/// <summary>
		///   Add Text lines
		/// </summary>
		/// <param name="sText">Content text</param>
		/// <param name="nMaxChars">Maxumim characters on one line</param>
		/// <param name="fNewLine">
		///	 <b>true</b> indicates each \\n (or \\r, or \\r\\n) new-line starts a new line,
		///	 <b>false</b> indicates the text is handled as one single line
		/// </param>
		/// <param name="fWordWrap">
		///	 <b>true</b> indicates word-wrap previous line on next,
		///	 <b>false</b> indicates line is broken at exact char count
		/// </param>
		/// <remarks>
		///   Text is split into lines based on MaxChars.
		/// </remarks>

		public void AddText(string sText, int nMaxChars, bool fNewLine, bool fWordWrap)
		{
			if (nMaxChars < 1)
				throw new ArgumentOutOfRangeException();
			if (sText == null)
				return;

			if (fNewLine)
			{
				// Each \r, \n, or \r\n, causes a new line.
				int nIndex = 0;
				while (nIndex < sText.Length)
				{
					// An empty segment between two newlines adds no line, because AddLine skips
					// empty text.
					int nNew = sText.IndexOfAny(new char[]{'\r','\n'}, nIndex);
					if (nNew < 0)
					{
						AddLine(sText.Substring(nIndex), nMaxChars, fWordWrap);
						return;
					}
					else
					{
						AddLine(sText.Substring(nIndex, nNew-nIndex), nMaxChars, fWordWrap);
						nIndex = nNew + 1;
						// "\r\n" counts as one break, but "\n\r" counts as two.
						if (sText[nNew] == '\r' && nIndex < sText.Length && sText[nIndex] == '\n')
							++nIndex;
					}
				}
			}
			else
			{
				AddLine(sText, nMaxChars, fWordWrap);
			}
		}
		
		/// <summary> Add an empty line to the end</summary>
		/// 

		public void AddEmptyLine()
		{
			m_vsLines.Add(String.Empty);
		}
		
		/// <summary> Ensure there are nLineCount lines</summary>
		/// <param name="nLineCount"> Nominal line count </param>
		/// <remarks>
		/// <para>Add empty lines until nLineCount lines exist,
		/// or remove lines until nLineCount lines remain.</para>
		/// <para>Note: This does not remove empty lines - use 
		/// <b>TrimTrailingEmptyLines</b> to achieve this</para>
		/// </remarks>

		public void SetLineCount(int nLineCount)
		{
			while (m_vsLines.Count < nLineCount)
				AddEmptyLine();
			if (m_vsLines.Count > nLineCount)
				m_vsLines.RemoveRange(nLineCount, m_vsLines.Count - nLineCount);
		}
		
		/// <summary> Remove line at specified index</summary>
		/// <param name="nIndex"> Index </param>
		/// <exception cref="System.ArgumentOutOfRangeException">
		/// <paramref name="nIndex"/> &lt;0 or &gt;= line count
		/// </exception>

		public void RemoveAt(int nIndex)
		{
			if (nIndex < 0 || nIndex >= m_vsLines.Count)
				throw new ArgumentOutOfRangeException();
			m_vsLines.RemoveAt(nIndex);
		}
		
		/// <summary> Clear all lines </summary>

		public void Clear()
		{
			m_vsLines.Clear();
		}
		
		/// <summary> Check if there are no lines
		/// </summary>
		/// <returns> <b>true</b> if there are no lines </returns>

		public bool IsEmpty()
		{
			return m_vsLines.Count == 0;
		}
		
		/// <summary>Return Lines as array</summary>
		/// <returns> Array of lines </returns>

		public string[] ToArray()
		{
			return m_vsLines.ToArray();
		}

		
		/// <summary>
		///   Concatenate lines into single string
		/// </summary>
		/// <param name="sNewLine"> New line separator </param>
		/// <returns> <b>null</b> if empty else lines concatenated into single string</returns>
		
		public string Join(string sNewLine = "")
		{
			string[] vsLines = ToArray();
			if ((vsLines.Length == 0))
				return null;
			
			return string.Join(sNewLine, vsLines);
		}

		/// <summary>
		/// Packs lines up to specified maximum
		/// </summary>
		/// <param name="nMaxChars">
		/// Maximum characters per pack
		/// </param>
		/// <returns>
		/// Packed text
		/// </returns>
		/// <remarks>
		/// Lines shorter than nMaxChars are recognized and not line-wrapped
		/// with next line.  Intended to pack free-form text into lines.
		/// </remarks>

		public string Pack(int nMaxChars)
		{
			// A width of zero is allowed here: no line is shorter than it, so every line is joined
			// with no space.
			if (nMaxChars < 0)
				throw new ArgumentOutOfRangeException();
			
			int nLines = m_vsLines.Count;
			StringBuilder aSBld = new StringBuilder(35 * nLines);
			
			bool fSpace = false;
			for (int nIndex = 0; nIndex < nLines; ++nIndex)
			{
				string sLine = m_vsLines[nIndex];
				
				// A space goes between lines only when the previous line was shorter than
				// nMaxChars. A full line is taken to continue mid-word. With width 5, "ABCDE" +
				// "FG" gives "ABCDEFG", while "ABC" + "DE" gives "ABC DE".
				if (fSpace)
					aSBld.Append(' ');
				
				for (int i = 0; i < sLine.Length; ++i)
				{
					char c = sLine[i];
					// Control characters become spaces, so the packed text is a single line.
					aSBld.Append(char.IsControl(c) ? ' ' : c);
				}
				
				fSpace = (sLine.Length < nMaxChars);
			}
			return aSBld.ToString();
		}

		/// <summary> Packs lines with maximum line length of int.MaxValue </summary>
		/// <returns>Packed text</returns>
		///

		public string Pack()
		{
			return Pack(int.MaxValue);
		}

		/// <summary> Attempts to pack lines with maximum of nMaxLines and nMaxChars per line </summary>
		/// <param name="nMaxChars"> Maximum characters per line</param>
		/// <param name="nMaxLines"> Maximum lines </param>
		/// <returns>
		///   <b>true</b> packed successsfully, 
		///	 <b>false</b> cannot pack
		/// </returns>

		public bool PackLines(int nMaxChars, int nMaxLines)
		{
			// Optimize the fast cases
			if (m_vsLines.Count <= nMaxLines && MaxChars <= nMaxChars)
				return true;

			// The initial capacity is capped at 100, so a very large nMaxLines does not reserve a
			// huge list.
			List<string> vsLines = new List<string>(System.Math.Min(100,nMaxLines));
			// Everything is repacked into one string and then re-split. Existing line breaks are
			// therefore not kept once the fast path fails.
			string sText = Pack().Trim();
			int cRemLines = nMaxLines - vsLines.Count;
			
			while (sText.Length > 0)
			{
				// False is returned with the current lines untouched; m_vsLines is replaced only
				// on success.
				if (cRemLines <= 0)
					return false;

				// Simple case that remaining text fits on last line
				if (sText.Length <= nMaxChars)
				{
					vsLines.Add(sText);
					break;
				}

				// First attempt to find an exact length that fits on line
				int nSegment = sText.LastIndexOf(' ', nMaxChars, nMaxChars);
				
				// Could not find an exact length that fits on the line
				if (nSegment < 0)
				{
					nSegment = nMaxChars;
				}
				
				// If we found the last exact length that fits on the line,
				// see if remaining doesnt fit on remaining lines...
				// If so, set to force up to nMaxChars
				else
				{
					// This counts the text left after breaking at the space. When it cannot fit in
					// the remaining lines at full width, a hard cut at nMaxChars is made instead,
					// to use this line fully.
					int nRemWidth = sText.Length - nSegment - 1;
					// For example, with width 10 and 3 lines left, 20 more characters fit after
					// this line.
					int nRemWidthReal = nMaxChars * (cRemLines-1);
					
					if (nRemWidth > nRemWidthReal)
						nSegment = nMaxChars;
				}
				
				vsLines.Add(sText.Substring(0, nSegment));

				--cRemLines;
				sText = sText.Substring(nSegment).Trim();
			}
			
			m_vsLines = vsLines;
			return true;
		}
		
		/// <summary> Trim whitespace from beginning and end of each line</summary>
		/// 

		public void TrimLines()
		{
			for (int i = 0; i < m_vsLines.Count; ++i)
			{
				string sLine = m_vsLines[i];
				if (sLine != null)
					m_vsLines[i] = sLine.Trim();
			}
		}
		
		/// <summary> Trim trailing lines </summary>
		/// <remarks> Removes all empty lines at trailing ned </remarks>

		public void TrimTrailingEmptyLines()
		{
			for (int i = m_vsLines.Count - 1; i >= 0; --i)
			{
				// Only trailing blank lines are removed; the loop stops at the last line with
				// content.
				if (!string.IsNullOrEmpty(m_vsLines[i]))
					break;
				m_vsLines.RemoveAt(i);
			}
		}
		
		/// <summary>Return as string with lines separated by newline</summary>
		/// <returns>Single string with newlines. Returns <b>null</b> if no lines set</returns>

		public override string ToString()
		{
			return Join(Environment.NewLine);
		}
		
		/// <summary>Create copy of self </summary>
		/// <returns> Copy of object </returns>

		public SwiftTextLines Clone()
		{
			// The list is copied, so changes to the clone do not affect this instance.
			return new SwiftTextLines(new List<string>(this.m_vsLines));
		}
		
		/// <summary> Compare with another </summary>
		/// <param name="obj"> Other object </param>
		/// <returns>
		///	 <para><b>true</b> if same exact content lines</para>
		///	 <para><b>false</b> if not</para>
		/// </returns>

		public override bool Equals(object obj)
		{
			if (obj == null || !(obj is SwiftTextLines))
				return false;
			
			SwiftTextLines v = (SwiftTextLines)obj;
			
			int n = m_vsLines.Count;
			if (n != v.Count)
				return false;
			
			for (int i = 0; i < n; ++i)
				if (m_vsLines[i] != v[i])
					return false;
			
			return true;
		}

		/// <summary> Return hash code </summary>
		/// <returns> Hash code </returns>

		public override int GetHashCode()
		{
			int code = 0;
			// The XOR ignores line order, but equal instances still get equal codes, since Equals
			// requires the same lines.
			foreach(string s in m_vsLines)
				code ^= s.GetHashCode();
			return code;
		}

		/// <summary> Compares two sets of SwiftTextLines for equality </summary>
		/// <param name="lhs">First operand</param>
		/// <param name="rhs">Second operand</param>
		/// <returns> <b>true</b> if equal </returns>

		public static bool operator == (SwiftTextLines lhs, SwiftTextLines rhs)
		{
			// The casts to object avoid calling this operator again while checking for null.
			if ((object)lhs == null)
				return ((object)rhs == null);

			return lhs.Equals((object)rhs);
		}
		
		/// <summary> Compares two sets of SwiftTextLines for inequality </summary>
		/// <param name="lhs">First operand</param>
		/// <param name="rhs">Second operand</param>
		/// <returns> <b>true</b> if not equal</returns>

		public static bool operator != (SwiftTextLines lhs, SwiftTextLines rhs)
		{
			if ((object)lhs == null)
				return ((object)rhs != null);

			return  ! lhs.Equals((object)rhs);
		}

		/// <summary> Returns the enumerator for a collection of lines</summary>
		/// <returns> Current instance enumertor </returns>
		///

		public IEnumerator GetEnumerator()
		{
			return m_vsLines.GetEnumerator();
		}

	#endregion
	
	#region Internals

		private static string _CoalesceSpaces(string sText)
		{
			int n = sText.Length;
			StringBuilder aSBld = new StringBuilder(n);
			bool fSpace = false;
			
			for (int i = 0; i < n; ++i)
			{
				char c = sText[i];

				// Only the second and later spaces in a run are dropped. Tabs and other whitespace
				// are kept as they are.
				if (!fSpace || c != ' ')
				{
					aSBld.Append(c);
					fSpace = (c == ' ');
				}
			}
			
			return aSBld.ToString();
		}

	#endregion

	#region Data

		private List<string> m_vsLines;

		private const int DEFAULTLINECAPACITY = 14;

	#endregion
}
}
