using System;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Galvira.Crypto;

namespace Galvira.EBICS
{
    // https://files.developer-europe.com/dokumente/Standards_EBICS/2019-01-15-EBICS_V3.0_ProtocolSpecification_V23_final.pdf - page 237

    /// <summary>
    /// Class for Bank parameters.
    /// </summary>
    [DebuggerDisplay("ID: {m_sHostID}, Parameter count: {m_vParameters.Count}")]
    public class EbicsBankInfo : EbicsElement
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public EbicsBankInfo()
        {
            m_vParameters = new EbicsParameters();
        }

        /// <summary>
        /// ID value.
        /// </summary>
        public string HostID
        {
            get { return m_sHostID; }
            set {
                // The value is trimmed before validation; null passes unchecked and clears the ID.
                string sID = EbicsUtil.Trim(value);
                if ((sID != null) && !EbicsUtil.IsValidHostID(sID))
                {
                    throw new ArgumentException("HostID");
                }
                m_sHostID = sID;
            }
        }

        /// <summary>
        /// The parameters.
        /// </summary>
        public EbicsParameters Parameters
        {
            get { return m_vParameters; }
        }

        /// <summary>
        /// Creates an XML element. Overridden in deriving classes.
        /// </summary>
        /// <param name="xmlDocument">XML document to create element for.</param>
        /// <param name="nVersion">EBICS version to use.</param>
        /// <returns>XML element.</returns>
        public override XmlElement BuildXml(XmlDocument xmlDocument, EbicsVersion nVersion)
        {
            if (xmlDocument == null)
            {
                throw new ArgumentNullException();
            }

            string sNsUri = EbicsVersionConverter.GetEbicsNamespace(nVersion);
            XmlElement xmlBankInfo = xmlDocument.CreateElement("BankInfo", sNsUri);

            // The <HostID>.
            EbicsUtil.AppendElement(xmlBankInfo, "HostID", sNsUri, m_sHostID);

            // Parameters element?
            m_vParameters.AppendXml(xmlBankInfo, nVersion);

            return xmlBankInfo;
        }

        /// <summary>
        /// Parses an XML element. Overridden in deriving classes.
        /// </summary>
        /// <param name="xmlElement">XML element created with <code>BuildXml()</code>.</param>
        /// <param name="nVersion">EBICS version to use.</param>
        public override void ParseXml(XmlElement xmlElement, EbicsVersion nVersion)
        {
            if (xmlElement == null)
            {
                throw new ArgumentNullException();
            }
            if (xmlElement.LocalName != "BankInfo")
            {
                throw new EbicsException("EbicsBankInfo Bad XML");
            }

            // Clear everything! We want to discard any values that were never updated.
            Clear();

            string sNsUri = EbicsVersionConverter.GetEbicsNamespace(nVersion);
            // The final false is passed to GetElement for the HostID lookup.
            m_sHostID = EbicsUtil.GetElement(xmlElement, "HostID", sNsUri, false);

            // Get the parameters <Parameters>.
            m_vParameters.ExtractXml(xmlElement, nVersion);
        }

        internal void Clear()
        {
            m_sHostID = null;
            m_vParameters.Clear();
        }

        private string m_sHostID;
        private EbicsParameters m_vParameters;
    }
}
