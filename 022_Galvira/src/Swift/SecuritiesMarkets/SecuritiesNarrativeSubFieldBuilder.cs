/*
 * Builds multi-line narrative text. Each line is a run of sub-fields separated by '+', and each
 * output line is prefixed with its 1-based number. Callers append sub-fields to the current line,
 * close it with AppendLine and read the result with ToString. Blank lines after the last non-empty
 * line are dropped, while blank lines before it are kept.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Globalization;

namespace Galvira.Swift.SecuritiesMarkets
{
	public class SecuritiesNarrativeSubFieldBuilder
	{
		public SecuritiesNarrativeSubFieldBuilder() { }

		/// <summary>
		/// A null or empty value still adds the '+' separator, so later sub-fields keep their
		/// positions on the line.
		/// </summary>
		public void AppendSubField(string sSubFieldValue)
		{
			if (!string.IsNullOrEmpty(sSubFieldValue))
			{
				m_sCurrentLine.Append(sSubFieldValue);
			}

			m_sCurrentLine.Append('+');
		}

		public void AppendSubFieldDate(DateTime tDate)
		{
			string sSubFieldValue = null;
			// DateTime.MinValue means no date and yields an empty sub-field.
			if (tDate != DateTime.MinValue)
			{
				sSubFieldValue = tDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
			}
			AppendSubField(sSubFieldValue);
		}

		public void AppendSubFieldAmount(decimal nAmount)
		{
			string sSubFieldValue = null;
			// Zero is treated as no amount and yields an empty sub-field.
			if (nAmount != decimal.Zero)
			{
				sSubFieldValue = SwiftAmt.Format(nAmount);
			}
			AppendSubField(sSubFieldValue);
		}

		public void AppendLine()
		{
			// All trailing separators are trimmed, while separators between values stay. For
			// example "A++B++" becomes "A++B", and a line of only empty sub-fields becomes "".
			string sLine = m_sCurrentLine.ToString().TrimEnd('+');
			if (!string.IsNullOrEmpty(sLine))
			{
				m_nLastNonEmptyLine = m_vsLines.Count;
			}

			m_vsLines.Add(sLine);
			m_sCurrentLine.Clear();
		}

		public override string ToString()
		{
			StringBuilder sWrite = new StringBuilder();
			int nIndex = 0;
			// Stops at the last non-empty line, and with -1 the loop never runs and the result is
			// "". For example, lines "X", "", "Y", "" give "1X\n2\n3Y".
			while(nIndex <= m_nLastNonEmptyLine)
			{
				if (nIndex > 0)
				{
					sWrite.Append('\n');
				}
				
				sWrite.Append(nIndex + 1);
				sWrite.Append(m_vsLines[nIndex]);
				
				nIndex++;
			}

			return sWrite.ToString();
		}

		private StringBuilder m_sCurrentLine = new StringBuilder();
		private List<string> m_vsLines = new List<string>();
		/// <summary>
		/// Index in m_vsLines of the last non-empty line, or -1 while there is none.
		/// </summary>
		private int m_nLastNonEmptyLine = -1;
	}
}
