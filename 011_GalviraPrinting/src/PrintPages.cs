using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Galvira.Printing
{
	/// <summary>
	/// The pages tree root; every page points to it as /Parent and it lists them as /Kids.
	/// </summary>
	public class PrintPages : PrintObject, IEnumerable<PrintPage>
	{
		// Constructor
		internal PrintPages(PrintDocument aDocument)
			: base(aDocument)
		{
			m_vPages = new List<PrintPage>();
		}

		#region Public API

		/// <summary>
		/// Internal document method
		/// to append a new page the the document.
		/// </summary>
		internal void AddPage(PrintPage aPage)
		{
			m_vPages.Add(aPage);
		}

		/// <summary>
		/// Count of pages in document.
		/// </summary>
		public int Count
		{
			get { return m_vPages.Count; }
		}

		/// <summary>
		/// Get page in document by index.
		/// </summary>
		/// <param name="i"></param>
		/// <returns></returns>
		public PrintPage this[int i]
		{
			get
			{
				// Checked explicitly so callers get this exception type for bad indexes.
				if (i < 0 || i >= m_vPages.Count)
				{
					throw new ArgumentOutOfRangeException();
				}

				return m_vPages[i];
			}
		}

		// Build PDF for print object
		protected override string GetContentPDF()
		{
			// Assemble element for PDF document object
			var sbContent = new StringBuilder();
			sbContent.Append("/Type /Pages\r\n");
			// Count and Kids are built when the document is written, so pages added up to then are
			// included.
			sbContent.Append("/Count " + m_vPages.Count.ToString() + "\r\n");
			sbContent.Append("/Kids [");
			foreach (var aPage in m_vPages)
			{
				sbContent.Append(aPage.ObjectID.ToString() + " 0 R ");
			}
			sbContent.Append("]\r\n");

			return sbContent.ToString();
		}

		#endregion

		#region Enumeration

		public IEnumerator<PrintPage> GetEnumerator()
		{
			// Enumerates the live list; adding pages during enumeration will throw.
			return m_vPages.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return m_vPages.GetEnumerator();
		}

		#endregion

		#region Fields

		private List<PrintPage> m_vPages;

		#endregion
	}
}
