// EbicsFileSpoolerAccessControlList, the users of a protected spooler folder, each
// with the folder key encrypted by the user's password; kept as an XML file in the folder.
namespace Galvira.EBICS
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Xml;

	//----------------------------------------------------------------------------------------
	public class EbicsFileSpoolerAccessControlList : EbicsElement, IEnumerable<EbicsFileSpoolerAccessControlEntry>
	{
		private const string ROOTTAG = "EbicsFileSpoolerAccessControlList";

		private readonly List<EbicsFileSpoolerAccessControlEntry> m_vEntries = new List<EbicsFileSpoolerAccessControlEntry>();

		public int Count
		{
			get { return m_vEntries.Count; }
		}

		/// <summary>Adds the entry; an entry of the same user is replaced.</summary>
		public void AddAccessControlEntry(EbicsFileSpoolerAccessControlEntry aEntry)
		{
			if (aEntry == null) throw new ArgumentNullException("aEntry");
			EbicsFileSpoolerAccessControlEntry aOld = FindUser(aEntry.UserName);
			if (aOld != null) m_vEntries.Remove(aOld);
			m_vEntries.Add(aEntry);
		}

		public EbicsFileSpoolerAccessControlEntry FindUser(string sUserName)
		{
			return m_vEntries.Find(a => a.UserName == sUserName);
		}

		/// <summary>Removes the user's entry; false where there is none.</summary>
		public bool DeleteUser(string sUserName)
		{
			return m_vEntries.RemoveAll(a => a.UserName == sUserName) > 0;
		}

		public IEnumerator<EbicsFileSpoolerAccessControlEntry> GetEnumerator()
		{
			return m_vEntries.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		//------------------------------------------------------------------------------------
		public override XmlElement BuildXml(XmlDocument xmlDocument, EbicsVersion nVersion)
		{
			XmlElement xmlRoot = xmlDocument.CreateElement(ROOTTAG, EbicsVersionConverter.GetEbicsNamespace(nVersion));
			foreach (EbicsFileSpoolerAccessControlEntry aEntry in m_vEntries)
			{
				xmlRoot.AppendChild(aEntry.BuildXml(xmlDocument, nVersion));
			}
			return xmlRoot;
		}

		public override void ParseXml(XmlElement xmlElement, EbicsVersion nVersion)
		{
			if (xmlElement == null) throw new ArgumentNullException("xmlElement");
			if (xmlElement.LocalName != ROOTTAG) throw new EbicsException("EbicsFileSpoolerAccessControlList Bad XML");
			m_vEntries.Clear();
			foreach (XmlNode xmlChild in xmlElement.ChildNodes)
			{
				if (xmlChild is XmlElement xmlEntry)
				{
					EbicsFileSpoolerAccessControlEntry aEntry = new EbicsFileSpoolerAccessControlEntry();
					aEntry.ParseXml(xmlEntry, nVersion);
					m_vEntries.Add(aEntry);
				}
			}
		}
	}
}
