using System;
using System.Collections.Generic;
using System.Xml;

namespace Galvira.Sepa
{
	/// <summary>
	/// Base of every element of an ISO 20022 message: a tag name, whether the element is
	/// mandatory, its parent, and the frame of reading, writing and validating it (the element's
	/// start and end tag); the content is left to the OnReadXml, OnWriteXml and OnValidate of the
	/// element class.
	/// </summary>
	public abstract class SepaObject
	{
		private readonly string m_sTagName;
		private readonly bool m_fIsMandatory;
		private SepaObject m_aParent;

		protected SepaObject(string sTagName, bool fIsMandatory)
		{
			m_sTagName = sTagName;
			m_fIsMandatory = fIsMandatory;
		}

		protected SepaObject(string sTagName)
			: this(sTagName, true)
		{
		}

		public string TagName => m_sTagName;

		public bool IsMandatory => m_fIsMandatory;

		public SepaObject Parent
		{
			get { return m_aParent; }
			internal set { m_aParent = value; }
		}

		public abstract void Clear();

		public abstract bool IsEmpty { get; }

		//--------------------------------------------------------------------------------------

		/// <summary>
		/// Validates the element and adds each fault found to vErrors. An empty optional element
		/// is valid; an empty mandatory one is a fault.
		/// </summary>
		public void Validate(ICollection<SepaException> vErrors, string sPath)
		{
			if (vErrors == null)
				throw new ArgumentNullException(nameof(vErrors));
			string sMyPath = String.IsNullOrEmpty(m_sTagName) ? sPath : (sPath + "/" + m_sTagName);
			if (IsEmpty)
			{
				if (m_fIsMandatory)
					vErrors.Add(new SepaException(SepaExceptionCode.InvalidElement, sMyPath, "Mandatory element is missing."));
				return;
			}
			OnValidate(vErrors, sMyPath);
		}

		/// <summary>
		/// Validates the element and throws the first fault found.
		/// </summary>
		public void Validate()
		{
			List<SepaException> vErrors = new List<SepaException>();
			Validate(vErrors, "");
			if (vErrors.Count > 0)
				throw vErrors[0];
		}

		public bool IsValid
		{
			get
			{
				List<SepaException> vErrors = new List<SepaException>();
				Validate(vErrors, "");
				return vErrors.Count == 0;
			}
		}

		/// <summary>
		/// Writes the element with its tag; an empty optional element is not written.
		/// </summary>
		public virtual void WriteXml(XmlWriter aXmlWriter, SepaMessageInfo aMessageInfo)
		{
			if (aXmlWriter == null || aMessageInfo == null)
				throw new ArgumentNullException();
			if (IsEmpty && !m_fIsMandatory)
				return;
			aXmlWriter.WriteStartElement(m_sTagName);
			OnWriteXml(aXmlWriter, aMessageInfo);
			aXmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Reads the element if the reader stands on its start tag; else clears it and reads
		/// nothing.
		/// </summary>
		public virtual void ReadXml(XmlReader aXmlReader, SepaMessageInfo aMessageInfo)
		{
			if (aXmlReader == null || aMessageInfo == null)
				throw new ArgumentNullException();
			if (!aXmlReader.IsStartElement(m_sTagName, aMessageInfo.XmlNamespace))
			{
				Clear();
				return;
			}
			ReadXmlAs(aXmlReader, aMessageInfo);
		}

		/// <summary>
		/// Reads the element the reader stands on whatever its name, as content of this object
		/// (for elements that wrap a party, e.g. "Dbtr/Pty").
		/// </summary>
		internal void ReadXmlAs(XmlReader aXmlReader, SepaMessageInfo aMessageInfo)
		{
			Clear();
			if (aXmlReader.IsEmptyElement)
			{
				aXmlReader.Skip();
				return;
			}
			aXmlReader.ReadStartElement();
			OnReadXml(aXmlReader, aMessageInfo);
			// Elements this class does not know are skipped up to the end tag.
			while (aXmlReader.NodeType != XmlNodeType.EndElement && !aXmlReader.EOF)
			{
				if (aXmlReader.NodeType == XmlNodeType.Element)
					aXmlReader.Skip();
				else
					aXmlReader.Read();
			}
			aXmlReader.ReadEndElement();
		}

		/// <summary>Writes the object under another tag; nothing when it is empty.</summary>
		internal void WriteXmlAs(XmlWriter aXmlWriter, SepaMessageInfo aMessageInfo, string sTagName)
		{
			if (IsEmpty)
				return;
			aXmlWriter.WriteStartElement(sTagName);
			OnWriteXml(aXmlWriter, aMessageInfo);
			aXmlWriter.WriteEndElement();
		}

		protected abstract void OnValidate(ICollection<SepaException> vErrors, string sPath);

		protected abstract void OnWriteXml(XmlWriter aXmlWriter, SepaMessageInfo aMessageInfo);

		protected abstract void OnReadXml(XmlReader aXmlReader, SepaMessageInfo aMessageInfo);
	}
}
