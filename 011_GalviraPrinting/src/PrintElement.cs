using System;
using System.Linq;
using System.Text;

using Galvira.Printing;

namespace Galvira.Printing
{
	/// <summary>
	/// Abstract class for text, line, rectangle, and image elements on the page.
	/// </summary>
	public abstract class PrintElement : PrintObject
	{
		// Constructor
		internal PrintElement(PrintDocument aDocument, PrintElementType nElementType)
			: base(aDocument)
		{
			m_nElementType = nElementType;
		}

		/// <summary>
		/// Type of print element (text, line, rectangle, or image).
		/// </summary>
		public PrintElementType ElementType
		{
			get { return m_nElementType; }
		}

		// Build PDF for print element
		internal override string BuildPDF()
		{
			// Build and count content for element
			string sContent = GetContentPDF();
			// Length counts characters, which equals bytes only because content is written one
			// byte per character.
			int nContentLength = sContent.Length;

			// Assemble object
			var sb = new StringBuilder();
			// Element content is a raw stream of drawing operators, not a dictionary, so this
			// replaces the base layout.
			sb.Append(ObjectID.ToString() + " 0 obj\r\n");
			sb.Append("<<\r\n");
			sb.Append("/Length " + nContentLength.ToString() + "\r\n");
			sb.Append(">>\r\n");
			sb.Append("stream\r\n");
			sb.Append(sContent);
			sb.Append("endstream\r\n");
			sb.Append("endobj\r\n");

			return sb.ToString();
		}

		#region Fields

		private PrintElementType m_nElementType;

		#endregion
	}
}
