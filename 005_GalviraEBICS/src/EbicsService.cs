/*
 * Models the service description of an EBICS order as a set of optional strings and converts it to
 * and from one XML element in the namespace for a given EBICS version. The tag-name constructor
 * fixes the element name. The map-record constructor calls it first and then fills the fields
 * directly, leaving MsgFormat null. The property setters check each value's length or allowed
 * values. BuildXml and ParseXml write and read the same child elements and attributes, while
 * MsgIdentifier and ToString build text forms from the same fields.
 */
using System;
using System.Text.RegularExpressions;
using System.Xml;

using Galvira.Sepa;

namespace Galvira.EBICS {
    public sealed class EbicsService : EbicsElement {

        /// <summary>
        /// The tag name is fixed here for the object's life. BuildXml uses it as the element name
        /// and ParseXml requires it as the local name. Null throws ArgumentNullException and an
        /// empty string throws ArgumentException.
        /// </summary>
        public EbicsService(string sTagName = "Service") {
            if (sTagName == null) {
                throw new ArgumentNullException();
            }
            if (sTagName.Length == 0) {
                throw new ArgumentException();
            }
            m_sTagName = sTagName;
        }

        /// <summary>
        /// The tag name is validated first through the chained constructor. The record values are
        /// then assigned to the fields without going through the setters, so none of the setter
        /// checks apply to them.
        /// </summary>
        public EbicsService(EbicsServiceMapRecord aMapRecord, string sTagName = "Service")
            : this(sTagName)
        {
            m_sServiceName = aMapRecord.ServiceName;
            m_sScope = aMapRecord.ServiceScope;
            m_sServiceOption = aMapRecord.ServiceOption;
            m_sContainerType = aMapRecord.ContainerType;
            m_sMsgName = aMapRecord.MsgName;
            m_sMsgVersion = aMapRecord.MsgVersion;
            m_sMsgVariant = aMapRecord.MsgVariant;
        }

        public string TagName {
            get {
                return m_sTagName;
            }
        }

        public string ServiceName {
            get {
                return m_sServiceName;
            }
            set {
                // Null is always accepted and clears the field. Any other value must be exactly
                // three characters, so "ABC" is stored and "AB" throws.
                if (value != null) {
                    if (value.Length != 3)
                    {
                        throw new ArgumentException("ServiceName");
                    }
                }
                m_sServiceName = value;
            }
        }

        public string Scope {
            get {
                return m_sScope;
            }
            set {
                if (value != null) {
                    // Only two- or three-character values pass: "DE" is stored, while "D" or
                    // "DEUT" throws.
                    if (value.Length < 2 || value.Length > 3)
                    {
                        throw new ArgumentException("Scope");
                    }
                }
                m_sScope = value;
            }
        }

        public string ServiceOption {
            get {
                return m_sServiceOption;
            }
            set {
                if (value != null) {
                    // The allowed length is 3 to 10 inclusive, so "SCT" passes and "SC" throws.
                    if (value.Length < 3 || value.Length > 10)
                    {
                        throw new ArgumentException("ServiceOption");
                    }
                }
                m_sServiceOption = value;
            }
        }

        public string ContainerType {
            get {
                return m_sContainerType;
            }
            set {
                if (value != null) {
                    // The comparison is exact and case-sensitive, so "zip" throws even though
                    // "ZIP" is accepted.
                    if (value != "XML" && value != "ZIP" && value != "SVC")
                    {
                        throw new ArgumentException("ContainerType");
                    }
                }
                m_sContainerType = value;
            }
        }

        public string MsgName {
            get {
                return m_sMsgName;
            }
            set {
                if (value != null) {
                    // An empty string is rejected here, unlike null, and the upper bound is ten
                    // characters.
                    if (value.Length == 0 || value.Length > 10)
                    {
                        throw new ArgumentException("MsgName");
                    }
                }
                m_sMsgName = value;
            }
        }

        public string MsgVersion {
            get {
                return m_sMsgVersion;
            }
            set {
                if (value != null) {
                    // The version must be exactly two characters, such as "03".
                    if (value.Length != 2)
                    {
                        throw new ArgumentException("MsgVersion");
                    }
                }
                m_sMsgVersion = value;
            }
        }

        public string MsgVariant {
            get {
                return m_sMsgVariant;
            }
            set {
                if (value != null) {
                    if (value.Length != 3)
                    {
                        throw new ArgumentException("MsgVariant");
                    }
                }
                m_sMsgVariant = value;
            }
        }

        public string MsgFormat {
            get {
                return m_sMsgFormat;
            }
            set {
                if (value != null) {
                    // An empty string throws and a five-character value throws, so the range is 1
                    // to 4.
                    if (value.Length == 0 || value.Length > 4)
                    {
                        throw new ArgumentException("MsgFormat");
                    }
                }
                m_sMsgFormat = value;
            }
        }

        /// <summary>
        /// Returns null unless the message name has the shape of four lowercase letters, a dot and
        /// three digits. A missing variant becomes "000" and a missing version becomes "00". For
        /// example, "pain.001" with variant "001" and version "03" yields "pain.001.001.03", and
        /// with both null yields "pain.001.000.00".
        /// </summary>
        public string MsgIdentifier {
            get {
                string result = null;

                if (!String.IsNullOrEmpty(m_sMsgName)) {
                    if (m_sMsgName.Length == 8)
                    {
                        Regex re = new Regex("^[a-z]{4}\\.\\d{3}$");
                        if (!re.IsMatch(m_sMsgName))
                        {
                            return null;
                        }

                        // The fields can hold values that never passed the setters, from the
                        // map-record constructor or ParseXml, so the lengths are checked again
                        // here. SepaUtil.IsNumeric must also accept them, otherwise the result is
                        // null.
                        if (m_sMsgVariant != null)
                        {
                            if (m_sMsgVariant.Length != 3 || !SepaUtil.IsNumeric(m_sMsgVariant))
                            {
                                return null;
                            }
                        }

						if (m_sMsgVersion != null)
						{
							if (m_sMsgVersion.Length != 2 || !SepaUtil.IsNumeric(m_sMsgVersion))
							{
								return null;
							}
						}

						result = m_sMsgName + "." + (m_sMsgVariant ?? "000") + "." + (m_sMsgVersion ?? "00");
                    }
                }

                return result;
            }
        }

		/// <summary>
		/// All children are appended in a fixed order: ServiceName, Scope, ServiceOption,
		/// Container, then MsgName.
		/// </summary>
		public override XmlElement BuildXml(XmlDocument xmlDocument, EbicsVersion nVersion)
        {
            if (xmlDocument == null)
            {
                throw new ArgumentNullException("xmlDocument");
            }

            string sNamespace = EbicsVersionConverter.GetEbicsNamespace(nVersion);

            XmlElement xmlServiceElement = xmlDocument.CreateElement(m_sTagName, sNamespace);
            
            EbicsUtil.AppendElement(xmlServiceElement, "ServiceName", sNamespace, m_sServiceName);
            EbicsUtil.AppendElement(xmlServiceElement, "Scope", sNamespace,  m_sScope);
            EbicsUtil.AppendElement(xmlServiceElement, "ServiceOption", sNamespace, m_sServiceOption);

            // Container
            if (m_sContainerType != null) {
                // Container is written with empty text. Its content is carried only in the
                // containerType attribute, and the element is skipped entirely when the type is
                // null.
                XmlElement containerElement = EbicsUtil.AppendElement(xmlServiceElement, "Container", sNamespace, String.Empty);
                containerElement.SetAttribute("containerType", m_sContainerType);
            }

            // MsgName - optional
            XmlElement msgNameElement = EbicsUtil.AppendElement(xmlServiceElement, "MsgName", sNamespace, m_sMsgName);
            // The attributes are set only when AppendElement returns an element for MsgName.
            if (msgNameElement != null) {
                EbicsUtil.SetAttribute(msgNameElement, "variant", m_sMsgVariant);
                EbicsUtil.SetAttribute(msgNameElement, "version", m_sMsgVersion);
                EbicsUtil.SetAttribute(msgNameElement, "format", m_sMsgFormat);
            }

            return xmlServiceElement;
        }

        /// <summary>
        /// Only the local name is compared, so an element whose tag matches in any namespace passes
        /// this check.
        /// </summary>
        public override void ParseXml(XmlElement xmlElement, EbicsVersion nVersion) {
            if (xmlElement == null) {
                throw new ArgumentNullException("xmlElement");
            }
            if (xmlElement.LocalName != m_sTagName) {
                throw new EbicsException("EbicsService: Bad XML");
            }

            // Every field is cleared first, so values from the constructor or an earlier parse do
            // not survive when the element leaves a child or attribute out.
            m_sServiceName = null;
            m_sScope = null;
            m_sServiceOption = null;
            m_sContainerType = null;
            m_sMsgName = null;
            m_sMsgVersion = null;
            m_sMsgVariant = null;
            m_sMsgFormat = null;

            var sNamespace = EbicsVersionConverter.GetEbicsNamespace(nVersion);

            // Values are stored directly in the fields, bypassing the setter checks. MsgIdentifier
            // re-checks the name, variant and version for this reason.
            m_sServiceName = EbicsUtil.GetElement(xmlElement, "ServiceName", sNamespace, false);
            m_sScope = EbicsUtil.GetElement(xmlElement, "Scope", sNamespace, false);
            m_sServiceOption = EbicsUtil.GetElement(xmlElement, "ServiceOption", sNamespace, false);

            // The XmlElement indexer returns the first child with this local name and namespace,
            // or null when there is none.
            XmlElement containerElement = xmlElement["Container", sNamespace];
            if (containerElement != null) {
                m_sContainerType = EbicsUtil.GetAttribute(containerElement, "containerType");
            }

            XmlElement msgNameElement = xmlElement["MsgName", sNamespace];
            if (msgNameElement != null) {
                // The message name comes from the element's InnerText, while version, variant and
                // format come from its attributes.
                m_sMsgName = msgNameElement.InnerText;
                m_sMsgVersion = EbicsUtil.GetAttribute(msgNameElement, "version");
                m_sMsgVariant = EbicsUtil.GetAttribute(msgNameElement, "variant");
                m_sMsgFormat = EbicsUtil.GetAttribute(msgNameElement, "format");
            }
        }

        /// <summary>
        /// Null fields join as empty text. Name "pain.001", variant "001" and version "03" give
        /// "pain.001.001.03". With only the version set the result is "pain.001..03". A full result
        /// looks like "BTU/DE/SCT/pain.001.001.03/ZIP", with the format added in parentheses when
        /// it is non-empty.
        /// </summary>
        public override string ToString () {
            string sMsgName = m_sMsgName;
            if (m_sMsgVariant != null || m_sMsgVersion != null) {
                sMsgName += "."+m_sMsgVariant;
                if (m_sMsgVersion != null) {
                    sMsgName += "."+m_sMsgVersion;
                }
            }
            string sResult = m_sServiceName+"/"+m_sScope+"/"+m_sServiceOption+"/"+sMsgName+"/"+m_sContainerType;
            if (!String.IsNullOrEmpty(m_sMsgFormat)) {
                sResult += " ("+m_sMsgFormat+")";
            }
            return sResult;
        }

        private string m_sTagName;

        /// <summary>
        /// A null value in any of these fields means the part is absent, and both BuildXml and
        /// ToString handle it that way.
        /// </summary>
        private string m_sServiceName;
        private string m_sScope;
        private string m_sServiceOption;
        private string m_sContainerType;
        private string m_sMsgName;
        private string m_sMsgVersion;
        private string m_sMsgVariant;
        private string m_sMsgFormat;
    }
}
