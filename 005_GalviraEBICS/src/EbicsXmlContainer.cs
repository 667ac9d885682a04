/*
 * Builds and parses a conxml container that wraps payment messages, each an
 * EbicsXmlContainerMessage holding one XML document. Static helpers map a pain ID to a message tag
 * and a container namespace, and a container namespace to a schema file name; AddMessage uses the
 * first two to wrap a document, and Add requires every message to share the first message's tag.
 * BuildXml fills in missing values (namespace, creation time, IdType, TimeStamp), keeps them in
 * the fields, then writes the header and appends each message and has it hash its document.
 * ParseXml clears all state, reads schemaLocation, ContainerId and CreDtTm, and turns every
 * element after CreDtTm into a message. The message list is also exposed through ICollection and
 * IEnumerable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;

using Galvira.Json;

namespace Galvira.EBICS
{
    /// <summary>
    /// The EbicsXmlContainer class handles EBICS container format of the following form:
    /// <code>
    /// &lt;*:conxml xmlns:*="..." xmlns:xyz="..."
    ///             xsi:schemaLocation="... ..."&gt;
    ///    &lt;*:ContainerId&gt;
    ///       &lt;*:SenderId&gt;MyClientId&lt;/*:SenderId&gt;
    ///       &lt;*:IdType&gt;EBIC&lt;/*:IdType&gt;
    ///       &lt;*:TimeStamp&gt;091800001&lt;/*:TimeStamp&gt;
    ///    &lt;/*:ContainerId&gt;
    ///    &lt;*:CreDtTm&gt;2001-12-17T09:29:17Z&lt;/*:CreDtTm&gt;
    ///    &lt;PmtInf&gt;
    ///       &lt;HashAlgorithm&gt;SHA-256&lt;/HashAlgorithm&gt;
    ///       &lt;HashValue&gt;1234567890123456789012345678901234567890123456789012345678901234 &lt;/HashValue&gt;
    ///       &lt;Document&gt;
    ///          ... xyz portable document information ...
    ///       &lt;/Document&gt;
    ///    &lt;/PmtInf&gt;
    ///    ... more xyz PmtInf elements ...
    /// &lt;/*:conxml&gt;
    /// </code>
    /// </summary>

    public class EbicsXmlContainer : EbicsElement, ICollection<EbicsXmlContainerMessage>
    {
        // Konstanten

        private const string XMLSCHEMAINSTANCENAMESPACE =
            @"http://www.w3.org/2001/XMLSchema-instance";

        /// <summary>
        /// xmlns="urn:conxml:xsd:container.nnn.002.02"
        /// </summary>

        public const string NAMESPACE_CONTAINER_NNN_002_02 =
            "urn:conxml:xsd:container.nnn.002.02";

        /// <summary>
        /// xmlns="urn:conxml:xsd:container.nnn.003.02"
        /// </summary>

        public const string NAMESPACE_CONTAINER_NNN_003_02 =
            "urn:conxml:xsd:container.nnn.003.02";

        /// <summary>
        /// xmlns="urn:conxml:xsd:container.nnn.001.02"
        /// </summary>

        public const string NAMESPACE_CONTAINER_NNN_001_02 =
            "urn:conxml:xsd:container.nnn.001.02";

        /// <summary>
        /// xmlns="urn:conxml:xsd:container.nnn.001.GBIC4"
        /// </summary>

        public const string NAMESPACE_CONTAINER_NNN_001_GBIC4 =
            "urn:conxml:xsd:container.nnn.001.GBIC4";

        /// <summary>
        /// xmlns="urn:conxml:xsd:container.nnn.001.GBIC5"
        /// </summary>

        public const string NAMESPACE_CONTAINER_NNN_001_GBIC5 =
            "urn:conxml:xsd:container.nnn.001.GBIC5";

        // Fields

        private string m_sNamespace;
        /// <summary>
        /// File part of xsi:schemaLocation; while null, BuildXml writes no xsi attributes at all.
        /// </summary>
        private string m_sSchemaLocation;
        /// <summary>
        /// Up to 22 characters; while empty, BuildXml writes no ContainerId element.
        /// </summary>
        private string m_sSenderId;
        private string m_sIdType;
        /// <summary>
        /// Has no setter: it is set by BuildXml from the creation time or read by ParseXml.
        /// </summary>
        private string m_sTimeStamp;
        /// <summary>
        /// DateTime.MinValue means not yet set; the first BuildXml replaces it with the current
        /// local time.
        /// </summary>
        private DateTime m_dtCreDtTm;
        /// <summary>
        /// Messages in document order; Add keeps them all on the same MessageTag.
        /// </summary>
        private List<EbicsXmlContainerMessage> m_vMessages = new List<EbicsXmlContainerMessage>();

        // Statische Hilfsfunktionen

        /// <summary>
        /// Einfaches Mapping von PainId zu Message-Tag
        /// </summary>

        public static string GetMessageTag(string sPainId)
        {
            if (sPainId == null) throw new ArgumentNullException();
            // A pain ID has exactly 15 characters, such as "pain.001.001.09"; any other length
            // gives null.
            if (sPainId.Length != 15) return null;

            // Only the first nine characters are compared, so variant and version are ignored:
            // "pain.008.003.02" gives "MsgPain008", and an unknown family such as "pain.013."
            // gives null.
            switch (sPainId.Substring(0, 9))
            {
                case "pain.001.": return "MsgPain001";
                case "pain.008.": return "MsgPain008";
                case "pain.002.": return "MsgPain002";
                case "pain.007.": return "MsgPain007";
            }

            return null;
        }

        /// <summary>
        /// Einfaches Mapping von PainId zu Namespace
        /// </summary>

        public static string GetNamespace(string sPainId)
        {
            // Exact match on the full pain ID; null or an unlisted ID falls to default and gives
            // null. GBIC5 is never returned here and is only used when passed in explicitly.
            switch (sPainId)
            {
                case "pain.001.002.03":
                case "pain.008.002.02":
                case "pain.002.002.03":
                    return NAMESPACE_CONTAINER_NNN_002_02;

                case "pain.001.003.03":
                case "pain.008.003.02":
                case "pain.002.003.03":
                    return NAMESPACE_CONTAINER_NNN_003_02;

                case "pain.001.001.03":
                case "pain.008.001.02":
                case "pain.002.001.03":
                    return NAMESPACE_CONTAINER_NNN_001_02;

                case "pain.001.001.09":
                case "pain.008.001.08":
                case "pain.007.001.09":
                    return NAMESPACE_CONTAINER_NNN_001_GBIC4;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Einfaches Mapping von Namespace zu SchemaLocation
        /// </summary>
        /// <param name="sNamespace">
        /// Namespace, e.g. 'urn:conxml:xsd:container.nnn.002.02'
        /// </param>
        /// <returns>
        /// SchemaLocation, e.g. 'container.nnn.002.02.xsd'
        /// </returns>

        public static string GetSchemaLocation(string sNamespace)
        {
            // Unknown or null namespaces give null, which as SchemaLocation means no
            // schemaLocation attribute is written.
            switch (sNamespace)
            {
                case NAMESPACE_CONTAINER_NNN_002_02: return "container.nnn.002.02.xsd";
                case NAMESPACE_CONTAINER_NNN_003_02: return "container.nnn.003.02.xsd";
                case NAMESPACE_CONTAINER_NNN_001_02: return "container.nnn.001.02.xsd";
                case NAMESPACE_CONTAINER_NNN_001_GBIC4: return "container.nnn.001.GBIC4.xsd";
                case NAMESPACE_CONTAINER_NNN_001_GBIC5: return "container.nnn.001.GBIC5.xsd";
            }
            return null;
        }

        /// <summary>
        /// Creates a new instance of the EbicsXmlContainer class.
        /// </summary>

        public EbicsXmlContainer(string sNamespace = null, string sSchemaLocation = null)
        {
            // Both may stay null: Add takes the namespace from the first message, and BuildXml
            // falls back to nnn.003.02.
            m_sNamespace = sNamespace;
            m_sSchemaLocation = sSchemaLocation;
        }

        /// <summary>
        /// </summary>

        public string Namespace
        {
            // Read-only, yet it changes: the constructor, Add, BuildXml and ParseXml all set the
            // field.
            get { return m_sNamespace; }
        }

        /// <summary>
        /// </summary>

        public string SchemaLocation
        {
            get { return m_sSchemaLocation; }
            set { m_sSchemaLocation = value; }
        }

        /// <summary>
        /// </summary>

        public string SenderId
        {
            get { return m_sSenderId; }

            set
            {
                // Null is allowed; more than 22 characters throws and keeps the old value.
                if (value != null && value.Length > 22) throw new ArgumentException();
                m_sSenderId = value;
            }
        }

        /// <summary>
        /// </summary>

        public string IdType
        {
            get { return m_sIdType; }
            
            set 
            {
                // Null is allowed; more than 4 characters throws. An empty value at build time
                // becomes "EBIC".
                if (value != null && value.Length > 4) throw new ArgumentException();
                m_sIdType = value; 
            }
        }

        /// <summary>
        /// </summary>

        public string TimeStamp
        {
            get { return m_sTimeStamp; }
        }

        /// <summary>
        /// </summary>

        public DateTime CreationDateTime
        {
            get { return m_dtCreDtTm; }
        }

        /// <summary>
        /// </summary>

        public EbicsXmlContainerMessage AddMessage(XmlElement xmlDocument,
            string sMessageTag = null, string sNamespace = null)
        {
            if (xmlDocument == null) throw new ArgumentNullException();

            // The pain ID is looked for in the root element's namespace URI, not in its tag.
            string sDocNamespace = xmlDocument.NamespaceURI;

            // Matches a pain ID anywhere in the URI; for example
            // "urn:iso:std:iso:20022:tech:xsd:pain.001.001.09" yields "pain.001.001.09", then tag
            // "MsgPain001" and the GBIC4 namespace.
            Regex jPainIdRx = new Regex("(pain\\.\\d{3}\\.\\d{3}\\.\\d{2})");

            Match jPainIdMatch = jPainIdRx.Match(sDocNamespace);

            if (jPainIdMatch.Success)
            {
                string sPainId = jPainIdMatch.Groups[1].Value;

                // Values passed by the caller take precedence; derived ones only fill in what was
                // left empty.
                if (String.IsNullOrEmpty(sMessageTag))
                {
                    sMessageTag = EbicsXmlContainer.GetMessageTag(sPainId);
                }

                if (String.IsNullOrEmpty(sNamespace))
                {
                    sNamespace = EbicsXmlContainer.GetNamespace(sPainId);
                }
            }

            // Throws when a value was neither given nor derivable, for example when the URI has no
            // pain ID, or when its ID is missing from GetNamespace.
            if (String.IsNullOrEmpty(sMessageTag) || String.IsNullOrEmpty(sNamespace))
            {
                throw new ArgumentException();
            }

            EbicsXmlContainerMessage aMsg = new EbicsXmlContainerMessage(sMessageTag, sNamespace);
            // The element is stored as given; BuildXml imports it when it belongs to a different
            // XmlDocument.
            aMsg.Document = xmlDocument;

            // Goes through Add so that the same-tag rule and the namespace default apply.
            Add(aMsg);
            return aMsg;
        }

        /// <summary>
        /// </summary>

        public EbicsXmlContainerMessage AddMessage(EbicsDataBuffer aMessageBuffer,
            string sMessageTag = null, string sNamespace = null)
        {
            if (aMessageBuffer == null) throw new ArgumentNullException();
            // The buffer is parsed into a new XmlDocument, and its root element is passed to the
            // other overload.
            XmlDocument jMessageDoc = EbicsUtil.DataToXml(aMessageBuffer);
            return AddMessage(jMessageDoc.DocumentElement, sMessageTag, sNamespace);
        }

        // Overrides

        /// <summary>
        /// </summary>

        public override XmlElement BuildXml(XmlDocument xmlDocument, EbicsVersion nVersion)
        {
            // Defaults are written back to the fields, so later builds reuse them and Namespace
            // then reports the chosen value.
            if (String.IsNullOrEmpty(m_sNamespace))
            {
                m_sNamespace = NAMESPACE_CONTAINER_NNN_003_02;
            }

            // Fixing the time on the first build keeps CreDtTm and the derived TimeStamp the same
            // across repeated builds.
            if (m_dtCreDtTm == DateTime.MinValue)
            {
                m_dtCreDtTm = DateTime.Now;
            }

            XmlElement xmlRoot = xmlDocument.CreateElement("conxml", m_sNamespace);

            // Sets the default namespace declaration explicitly on the root as well as using it
            // for the element.
            xmlRoot.SetAttribute("xmlns", m_sNamespace);

            if (m_sSchemaLocation != null)
            {
                xmlRoot.SetAttribute("xmlns:xsi", XMLSCHEMAINSTANCENAMESPACE);

                // The value pairs namespace and file, for example
                // "urn:conxml:xsd:container.nnn.003.02 container.nnn.003.02.xsd"; ParseXml looks
                // up the file by the token that follows the namespace.
                xmlRoot.SetAttribute("schemaLocation", XMLSCHEMAINSTANCENAMESPACE,
                    m_sNamespace + " " + m_sSchemaLocation);
            }

            // SenderId, IdType and TimeStamp are written only as a group and only when SenderId is
            // set.
            if (!String.IsNullOrEmpty(m_sSenderId))
            {
                XmlElement xmlContainerId = xmlDocument.CreateElement("ContainerId", m_sNamespace);
                xmlRoot.AppendChild(xmlContainerId);

                EbicsUtil.AppendElement(xmlContainerId, "SenderId", m_sNamespace, m_sSenderId);

                if (String.IsNullOrEmpty(m_sIdType)) m_sIdType = "EBIC";
                EbicsUtil.AppendElement(xmlContainerId, "IdType", m_sNamespace, m_sIdType);

                if (String.IsNullOrEmpty(m_sTimeStamp))
                {
                    // Local time of day with milliseconds; 09:18:00.001 gives "091800001".
                    m_sTimeStamp = m_dtCreDtTm.ToString("HHmmssfff");
                }

                EbicsUtil.AppendElement(xmlContainerId, "TimeStamp", m_sNamespace, m_sTimeStamp);
            }

            // Written in UTC with seconds and a literal Z; a local time of 10:29:17 at UTC+1 gives
            // "...T09:29:17Z".
            EbicsUtil.AppendElement(xmlRoot, "CreDtTm", m_sNamespace,
                XmlConvert.ToString(m_dtCreDtTm.ToUniversalTime(),
                    "yyyy-MM-ddTHH:mm:ss") + "Z");

            // Messages are written in list order, each as a child of the root.
            foreach (EbicsXmlContainerMessage aMsg in m_vMessages)
            {
                XmlElement xmlChild = aMsg.BuildXml(xmlDocument, nVersion);

                xmlRoot.AppendChild(xmlChild);

                // The element is appended first and then hashed: HashXml replaces the placeholder
                // text of the HashValue child with the digest of the Document child, and does
                // nothing when HashAlgorithm is empty.
                aMsg.HashXml(xmlChild);
            }

            return xmlRoot;
        }

        /// <summary>
        /// </summary>
        /// <exception cref="T:System.Exception"></exception>

        public override void ParseXml(XmlElement xmlElement, EbicsVersion nVersion)
        {
            // Only the local name is checked; the prefix and namespace of the root are accepted as
            // found.
            if (xmlElement.LocalName != "conxml")
                throw new EbicsException(
                    "EbicsXmlContainer: Wrong tag " + xmlElement.LocalName);

            // Every field is reset first, so nothing from an earlier build or parse remains, even
            // if parsing then throws.
            m_sNamespace = xmlElement.NamespaceURI;
            m_sSchemaLocation = null;
            m_sSenderId = null;
            m_sIdType = null;
            m_sTimeStamp = null;
            m_dtCreDtTm = DateTime.MinValue;

            m_vMessages.Clear();

            // A conxml root without a namespace is rejected, because all child lookups below are
            // made in that namespace.
            if (String.IsNullOrEmpty(m_sNamespace))
                throw new EbicsException("EbicsXmlContainer: Missing conxml namespace!");

            XmlElement xmlChild;

            // 1) <schemaLocation>

            XmlAttribute xmlAttrib = xmlElement.Attributes["schemaLocation", XMLSCHEMAINSTANCENAMESPACE];

            // The attribute is a whitespace-separated list of namespace and location pairs; with
            // "urn:a a.xsd urn:conxml:xsd:container.nnn.003.02 c.xsd" the result is "c.xsd".
            if (xmlAttrib != null && !String.IsNullOrEmpty(xmlAttrib.Value))
            {
                string[] vSplit = _Split(xmlAttrib.Value);

                // Starting at 1 compares each token with the one before it; if the namespace is
                // the last token, no location follows and SchemaLocation stays null.
                for (int i = 1; i < vSplit.Length; i++)
                {
                    if (vSplit[i - 1] == m_sNamespace)
                    {
                        m_sSchemaLocation = vSplit[i];
                        break;
                    }
                }
            }

            // 2) <ContainerId>

            xmlChild = xmlElement["ContainerId", m_sNamespace];

            // ContainerId is optional; without it SenderId, IdType and TimeStamp stay null.
            if (xmlChild != null)
            {
                m_sSenderId = EbicsUtil.GetElement(xmlChild, "SenderId", m_sNamespace, false);
                m_sIdType = EbicsUtil.GetElement(xmlChild, "IdType", m_sNamespace, false);
                m_sTimeStamp = EbicsUtil.GetElement(xmlChild, "TimeStamp", m_sNamespace, false);
            }

            // 3) <CreDtTm>

            xmlChild = xmlElement["CreDtTm", m_sNamespace];

            // CreDtTm is required: if it is missing, xmlChild is null here and this line throws.
            // The value is read in local time, matching the local time BuildXml starts from.
            m_dtCreDtTm = XmlConvert.ToDateTime(xmlChild.InnerText, XmlDateTimeSerializationMode.Local);

            // 4) Messages

            for (XmlNode xmlNext = xmlChild.NextSibling; xmlNext != null; xmlNext = xmlNext.NextSibling)
            {
                // Each element sibling after CreDtTm becomes a message whose tag is its local
                // name; text, whitespace and comment nodes are skipped.
                if (xmlNext.NodeType == XmlNodeType.Element)
                {
                    EbicsXmlContainerMessage aMsg = new EbicsXmlContainerMessage(
                        xmlNext.LocalName, m_sNamespace);

                    // Parsing the message checks its hash, if present, and throws on a mismatch.
                    aMsg.ParseXml((XmlElement)xmlNext, nVersion);

                    // Messages are added straight to the list, so Add's same-tag rule is not
                    // applied while parsing.
                    m_vMessages.Add(aMsg);
                }
            }
        }

        /// <summary>
        /// </summary>

        public void Add(EbicsXmlContainerMessage aMsg)
        {
            // Null is rejected.
            if (aMsg == null) throw new ArgumentNullException();

            // The first message added to a container without a namespace supplies it.
            if (String.IsNullOrEmpty(m_sNamespace))
            {
                m_sNamespace = aMsg.Namespace;
            }

            // Only the first message is compared; adding MsgPain008 after MsgPain001 throws, but
            // once the list has been emptied any tag is accepted again.
            if (m_vMessages.Count > 0 && m_vMessages[0].MessageTag != aMsg.MessageTag)
            {
                throw new NotSupportedException("EbicsXmlContainer: Wrong MessageTag!");
            }

            m_vMessages.Add(aMsg);
        }

        // ICollection

        void ICollection<EbicsXmlContainerMessage>.Clear()
        {
            // Only the messages are removed; namespace, sender and time fields stay as they are.
            m_vMessages.Clear();
        }

        /// <summary>
        /// </summary>

        public bool Contains(EbicsXmlContainerMessage aMsg)
        {
            return m_vMessages.Contains(aMsg);
        }

        /// <summary>
        /// </summary>

        public void CopyTo(EbicsXmlContainerMessage[] vArray, int nIndex)
        {
            m_vMessages.CopyTo(vArray, nIndex);
        }

        /// <summary>
        /// </summary>

        public int Count
        {
            get { return m_vMessages.Count; }
        }

        /// <summary>
        /// The collection is always writable through the interface.
        /// </summary>
        bool ICollection<EbicsXmlContainerMessage>.IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// </summary>

        public bool Remove(EbicsXmlContainerMessage aMsg)
        {
            // Removing messages does not reset the namespace taken from the first one.
            return m_vMessages.Remove(aMsg);
        }

        // IEnumerable

        /// <summary>
        /// </summary>

        public IEnumerator<EbicsXmlContainerMessage> GetEnumerator()
        {
            // Enumerates the live list, so changing the container during enumeration makes the
            // enumerator throw.
            return m_vMessages.GetEnumerator();
        }

        /// <summary>
        /// Non-generic form required by IEnumerable; returns the same enumerator as the generic
        /// one.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_vMessages.GetEnumerator();
        }

        // Local Utilities

        private static string[] _Split(string s)
        {
            // Splits on space, tab, CR and LF, treating any run of these as one separator.
            List<string> jList = new List<string>();

            // Trimming lets the first token start at index 0, and the added space closes the last
            // token; "  a\t\tb " becomes ["a", "b"], while input of only whitespace gives one
            // empty token.
            s = s.Trim() + " ";

            int nTokenStart = 0;
            // The scan starts inside a token because the trimmed string begins with a
            // non-separator.
            bool fInToken = true;

            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];

                bool fDelim = c == ' ' || c == '\t' || c == '\r' || c == '\n';

                if (fInToken)
                {
                    if (fDelim)
                    {
                        // A token ends at the first separator after it and is copied before the
                        // state switches.
                        jList.Add(s.Substring(nTokenStart, i - nTokenStart));
                        fInToken = false;
                    }
                }
                else
                {
                    if (!fDelim)
                    {
                        // The first non-separator after a gap starts the next token.
                        nTokenStart = i;
                        fInToken = true;
                    }
                }
            }

            return jList.ToArray();
        }
    }
}
