/*
 * Models a remittance-information element made of unstructured text lines and a collection of
 * structured entries, and writes and reads them as XML. The Unstructured setter passes text
 * through SepaUtil.SplitString with a limit of 140, while UnstructuredLines rejects any null line
 * or any line longer than 140. A null line list means no text, so IsEmpty and OnWriteXml treat it
 * as absent. Setting CreditorReferenceInformation replaces every structured entry with at most one
 * SCOR entry.
 */
using System;
using System.Collections.Generic;

using System.Xml;

namespace Galvira.Sepa
{
	public sealed class SepaRemittanceInformation : SepaObject
	{
		private List<string> m_vsUstrd;
		private SepaStructuredRemittanceInformations m_vStrds;


		// CONSTRUCTORS

		public SepaRemittanceInformation()
			: this(true)
		{}

		public SepaRemittanceInformation(bool fIsMandatory)
		: this("RmtInf", fIsMandatory)
		{}

		public SepaRemittanceInformation(string sTagName)
		: this(sTagName, true)
		{}

		public SepaRemittanceInformation(string sTagName, bool fIsMandatory)
		: base(sTagName, fIsMandatory)
		{
			m_vStrds = new SepaStructuredRemittanceInformations();
		}


		// UNSTRUCTURED

		public string Unstructured
		{
			get
			{
				if (m_vsUstrd == null)
					return null;

				return string.Join(Environment.NewLine, m_vsUstrd.ToArray());
			}
			set
			{
				m_vsUstrd = SepaUtil.SplitString(value, 140);
			}
		}

		public string[] UnstructuredLines
		{
			get
			{
				return (m_vsUstrd != null) ? m_vsUstrd.ToArray()
					: null;
			}

			set
			{
				if (value == null)
				{
					m_vsUstrd = null;
					return;
				}

				foreach (string s in value)
				{
					if (s == null || s.Length > 140)
						throw new ArgumentException();
				}

				m_vsUstrd = new List<string>(value);
			}
		}


		// STRUCTURED

		[Obsolete]
		public SepaStructuredRemittanceInformation Structured
		{
			// Reading this property has a side effect: on an empty collection it adds a new entry
			// built with false, so Count becomes 1.
			get
			{
				if (m_vStrds.Count == 0)
				{
					SepaStructuredRemittanceInformation s = new SepaStructuredRemittanceInformation(false);
					m_vStrds.Add(s);
				}

				return m_vStrds[0];
			}
		}

		public SepaStructuredRemittanceInformations StructuredInformations
		{
			get { return m_vStrds; }
		}

		public string CreditorReferenceInformation
		{
			get
			{
				foreach (SepaStructuredRemittanceInformation s in m_vStrds)
				{
					if (s.CreditorReferenceTypeCode == "SCOR")
						return s.CreditorReference;
				}

				return null;
			}
			set
			{
				// The clear comes first, so a null or blank value leaves no structured entries,
				// and a value that fails SepaUtil.CheckIdentification throws after the old entries
				// are already gone.
				m_vStrds.Clear();

				string s = SepaUtil.Trim(value);

				if (!string.IsNullOrEmpty(s))
				{
					if (!SepaUtil.CheckIdentification(s))
						throw new ArgumentException(s, "CreditorReferenceInformation");

					SepaStructuredRemittanceInformation aStrd = new SepaStructuredRemittanceInformation();
					aStrd.CreditorReference = s;
					aStrd.CreditorReferenceTypeCode = "SCOR";

					m_vStrds.Add(aStrd);
				}
			}
		}


		// GENERIC SEPAOBJECT METHODS

		public override void Clear()
		{
			m_vsUstrd = null;
			m_vStrds.Clear();
		}

		public override bool IsEmpty
		{
			get { return (m_vsUstrd == null && m_vStrds.IsEmpty); }
		}

		/// <summary>
		/// Validation covers only the structured entries, under the same path.
		/// </summary>
		protected override void OnValidate(ICollection<SepaException> vErrors, string sPath)
		{
			m_vStrds.Validate(vErrors, sPath);
		}

		protected override void OnWriteXml(XmlWriter aXmlWriter, SepaMessageInfo aMessageInfo)
		{
			if (m_vsUstrd != null)
			{
				foreach (string s in m_vsUstrd)
					aXmlWriter.WriteElementString("Ustrd", s);
			}

			if (!m_vStrds.IsEmpty)
				m_vStrds.WriteXml(aXmlWriter, aMessageInfo);
		}

		protected override void OnReadXml(XmlReader aXmlReader, SepaMessageInfo aMessageInfo)
		{
			// All consecutive Ustrd elements are read first and then all Strd elements, the same
			// order OnWriteXml writes them in; a Ustrd after a Strd is not taken up by these
			// loops.
			while (aXmlReader.IsStartElement("Ustrd", aMessageInfo.XmlNamespace))
			{
				if (m_vsUstrd == null)
					m_vsUstrd = new List<string>();

				m_vsUstrd.Add(aXmlReader.ReadElementContentAsString());
			}

			while (aXmlReader.IsStartElement("Strd", aMessageInfo.XmlNamespace))
			{
				SepaStructuredRemittanceInformation s = new SepaStructuredRemittanceInformation();
				s.ReadXml(aXmlReader, aMessageInfo);

				m_vStrds.Add(s);
			}
		}
	}

}
