using System;
using System.Xml;

using Galvira.Crypto;

namespace Galvira.EBICS
{
    /// <summary>
    /// </summary>

    public class EbicsXmlContainerMessage : EbicsElement
    {
        #region Fields

        private string m_sMessageTag;
        private string m_sNamespace;

        private string m_sHashAlgorithm;
        private XmlElement m_aDocument;

        #endregion

        #region Public Methods

        /// <summary>
        /// Erzeuge neue Instanz für EBICS Container-Message.
        /// </summary>
        /// <param name="sMessageTag">
        /// XML Tag der gekapselten Nachricht, z. B. 'MsgPain001'
        /// </param>
        /// <param name="sNamespace">
        /// XML Namespace der gekapselten Nachricht, z. B.
        /// 'urn:conxml:xsd:container.nnn.001.02'
        /// </param>

        public EbicsXmlContainerMessage(string sMessageTag, string sNamespace)
        {
            if (sMessageTag == null || sNamespace == null) throw new ArgumentNullException();
            if (sMessageTag == "" || sNamespace == "") throw new ArgumentException();

            m_sMessageTag = sMessageTag;
            m_sNamespace = sNamespace;

            // Every new message starts with SHA256 as its hash algorithm. Set HashAlgorithm to
            // null or empty to leave out the hash elements.
            Clear();
        }

        /// <summary>
        /// XML Tag der gekapselten Nachricht, z. B. 'MsgPain001'
        /// </summary>

        public string MessageTag
        {
            get { return m_sMessageTag; }
        }

        /// <summary>
        /// Gekapselter XML Namespace der gekapselten Nachricht, z. B.
        /// 'urn:conxml:xsd:container.nnn.001.02'
        /// </summary>

        public string Namespace
        {
            get { return m_sNamespace; }
        }

        /// <summary>
        /// SHA-256 für Nachricht vorsehen
        /// </summary>

        public string HashAlgorithm
        {
            get { return m_sHashAlgorithm; }
            set { m_sHashAlgorithm = value; }
        }

        /// <summary>
        /// Gekapseltes Nachrichtendokument
        /// </summary>

        public XmlElement Document
        {
            get { return m_aDocument; }
            set { m_aDocument = value; }
        }

        /// <summary>
        /// </summary>
        /// <param name="xmlMsgRoot">
        /// XML Wurzelelement für Nachricht in Container.
        /// </param>

        public void HashXml(XmlElement xmlMsgRoot)
        {
            if (xmlMsgRoot == null) throw new ArgumentNullException();

            // The HashValue element is looked up without a namespace, while BuildXml creates it in
            // the message namespace.
            if (String.IsNullOrEmpty(m_sHashAlgorithm)) return;
            XmlElement xmlElement = xmlMsgRoot["HashValue"];
            string sHash = EbicsCanonicalizer.CanonicalXml(xmlMsgRoot["Document"])
                .ComputeDigest(_CreateDigest()).ToHex();
            xmlElement.InnerText = sHash;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// </summary>

        public override XmlElement BuildXml(XmlDocument xmlDocument,
            EbicsVersion nVersion)
        {
            // Outer element

            XmlElement xmlRoot = xmlDocument.CreateElement(m_sMessageTag, m_sNamespace);

            // Package document

            XmlNode xmlDoc;

            // A document from another XmlDocument is imported as a deep copy. One from the same
            // document is moved, which detaches it from its current parent.
            if (xmlDocument != m_aDocument.OwnerDocument)
            {
                // That's actually where XmlImportNode is used:
                // Clone the given document so that we're independent of it,
                // e.g. when it is parsed via an XmlReader...

                xmlDoc = xmlDocument.ImportNode(m_aDocument, true);
            }
            else
            {
                xmlDoc = m_aDocument;
            }

            xmlRoot.AppendChild(xmlDoc);
            
            // Hashing

            if (!String.IsNullOrEmpty(m_sHashAlgorithm))
            {
                XmlElement xmlAlgorithm = xmlDocument.CreateElement("HashAlgorithm", m_sNamespace);
                xmlAlgorithm.InnerText = m_sHashAlgorithm;

                xmlRoot.InsertBefore(xmlAlgorithm, xmlDoc);

                XmlElement xmlHashValue = xmlDocument.CreateElement("HashValue", m_sNamespace);
                // "X" is only a placeholder until HashXml replaces it. The final order of elements
                // is HashValue, HashAlgorithm, Document.
                xmlHashValue.InnerText = "X";

                xmlRoot.InsertBefore(xmlHashValue, xmlAlgorithm);
            }

            return xmlRoot;
        }

        /// <summary>
        /// </summary>

        public override void ParseXml(XmlElement xmlElement, EbicsVersion nVersion)
        {
            if (xmlElement.LocalName != m_sMessageTag)
                throw new EbicsException(
                    "EbicsXmlContainerMessage: Wrong tag " + xmlElement.LocalName);

            Clear();

            // Hashing

            string sHash = null;

            XmlElement xmlChild = xmlElement["HashValue", m_sNamespace];

            if (xmlChild != null)
            {
                // The stored hash is upper-cased before it is compared with the computed hex text.
                sHash = xmlChild.InnerText.ToUpperInvariant();
            }

            xmlChild = xmlElement["HashAlgorithm", m_sNamespace];

            if (xmlChild != null)
            {
                m_sHashAlgorithm = xmlChild.InnerText;
            }

            // Document

            m_aDocument = xmlElement["Document"];

            // The hash is checked only when both HashValue and Document are present, and it is
            // always computed with SHA-256, whatever HashAlgorithm says.
            if (m_aDocument != null && sHash != null)
            {
                string sComputedHash = EbicsCanonicalizer.CanonicalXml(m_aDocument).
                    ComputeDigest(_CreateDigest()).ToHex();

                if (sHash != sComputedHash)
                {
                    throw new EbicsException(
                        "EbicsXmlContainerMessage: Wrong hash value!");
                }
            }
        }

        #endregion

        #region Local Methods

        /// <summary>
        /// </summary>

        internal void Clear()
        {
            m_sHashAlgorithm = @"SHA256";
            m_aDocument = null;
        }

        /// <summary>
        /// </summary>

        private static CryDigest /*!*/ _CreateDigest()
        {
            return new CrySHA256();
        }

        #endregion
    }
}
