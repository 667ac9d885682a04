using System;
using System.Linq;
using System.Text;
using System.IO;

using System.Drawing;

using Galvira.Printing;

namespace Galvira.Printing
{
	// ----- Low-level PDF generation code ----------------------------- //

	/// <summary>
	/// Writes the objects of a PDF document to a stream.
	/// </summary>
	internal class PdfWriter
	{
		static PdfWriter()
		{
			// Enable ASCII, Latin1, and code pages to be used for PDF document generation.
			System.Text.Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
		}

		// Constructor
		internal PdfWriter(Stream aStream, PrintDocument aDocument)
		{
			m_aStream = aStream;
			m_aDocument = aDocument;

			// One slot per object ID; this must be allocated after every object is created, since
			// IDs handed out later would index past the end.
			m_vnObjectOffsets = new int[aDocument.ObjectCount];
			m_nCurrentOffset = 0;

			// We use the Latin 1 (ISO 8859-1) encoding so that MBCS handling won't
			// disturb the length of PDF data streams.
			m_aEncoding = Encoding.GetEncoding("iso-8859-1");
		}

		// Write the file preamble
		internal void WritePreamble()
		{
			_WriteString("%PDF-1.4\r\n");
		}

		// Write a specified PDF object to the stream
		internal void WriteObject(PrintObject aObject)
		{
			// Save the offset for this object
			var nObjectIndex = aObject.ObjectID - 1;
			// Offsets are byte positions from the start of the stream, which only holds if nothing
			// else was written to it before the preamble.
			m_vnObjectOffsets[nObjectIndex] = m_nCurrentOffset;

			// Write the object info
			_WriteString(aObject.BuildPDF());
		}

		// Write the file trailer
		internal void WriteTrailer()
		{
			var sb = new StringBuilder();

			// The cross-reference table starts where the last object ended, and startxref must
			// point at this byte.
			int nXRefOffset = m_nCurrentOffset;

			// Entry 0 is the free-list head, so the table has one more entry than there are
			// objects.
			int nObjectTableEntryCount = m_vnObjectOffsets.Length + 1;

			// xref table
			sb.Append("xref\r\n");
			sb.Append("0 " + nObjectTableEntryCount.ToString() + "\r\n");
			sb.Append("0000000000 65535 f\r\n");
			for (int i = 0; i < m_vnObjectOffsets.Length; i++)
			{
				int nOffset = m_vnObjectOffsets[i];
				// Each entry must be exactly 20 bytes, including the CRLF, so offsets are
				// zero-padded to ten digits.
				sb.Append(nOffset.ToString("D10") + " 00000 n\r\n");
			}

			// trailer
			sb.Append("trailer\r\n");
			sb.Append("<<\r\n");
			sb.Append("/Size " + nObjectTableEntryCount.ToString() + "\r\n");
			sb.Append("/Root " + m_aDocument.Catalog.ObjectID.ToString() + " 0 R\r\n");
			sb.Append("/Info " + m_aDocument.Info.ObjectID.ToString() + " 0 R\r\n");
			sb.Append(">>\r\n");

			// ending offset and EOF
			sb.Append("startxref\r\n");
			sb.Append(nXRefOffset.ToString() + "\r\n");
			sb.Append("%%EOF");	// no newline at end of file

			// Write the data
			_WriteString(sb.ToString());
		}

		// Write string to stream, updating current offset
		private void _WriteString(string s)
		{
			// Convert characters to bytes and write them to the stream
			var vb = m_aEncoding.GetBytes(s);
			int nBytes = vb.Length;
			// Offsets count bytes, not characters; Latin 1 maps each character to one byte, so
			// both agree.
			m_aStream.Write(vb, 0, nBytes);

			// Record how many bytes are being written
			m_nCurrentOffset += nBytes;
		}

		#region Fields

		private Stream m_aStream;
		private PrintDocument m_aDocument;

		private int[] m_vnObjectOffsets;
		private int m_nCurrentOffset;

		private Encoding m_aEncoding;

		#endregion
	}
}
