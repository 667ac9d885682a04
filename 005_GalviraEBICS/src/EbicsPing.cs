using System;
using System.Xml;

namespace Galvira.EBICS
{
    /// <summary>
    /// Represents a "HEV" request to an EBICS bank system.
    /// </summary>
    public class EbicsPing : EbicsTrace
    {
        private string m_sHostID;
        private string m_sHostURL;
        private int m_nHostTimeout;

        private EbicsReturnCode m_aSystemReturnCode;
        private EbicsVersionInfo[] m_vVersions;

        /// <summary>
        /// The identification name of the bank system.
        /// </summary>
        /// <remarks>
        /// This property must be set before calling Send().
        /// </remarks>
        public string HostID
        {
            get
            {
                return m_sHostID;
            }
            set
            {
                string sHostID = EbicsUtil.Trim(value);
                // A null or empty trimmed value skips validation, which lets HostID be cleared.
                if (sHostID != null
                && sHostID != null
                && !EbicsUtil.IsValidHostID(sHostID))
                {
                    throw new ArgumentException("HostID");
                }
                m_sHostID = sHostID;
            }
        }

        /// <summary>
        /// The URL of the EBICS server used to send the request.
        /// </summary>
        /// <remarks>
        /// This property must be set before calling Send().
        /// </remarks>
        public string HostURL
        {
            get
            {
                return m_sHostURL;
            }
            set
            {
                string sHostURL = EbicsUtil.Trim(value);
                // Unlike HostID, a null URL goes through validation as well.
                if (!EbicsUtil.IsValidHostURL(sHostURL))
                {
                    throw new ArgumentException();
                }
                m_sHostURL = sHostURL;
            }
        }

        /// <summary>
        /// Timeout value in milliseconds.
        /// </summary>
        public int HostTimeout
        {
            get
            {
                // Zero means unset and reads as 60000 ms, that is one minute.
                return m_nHostTimeout != 0 ? m_nHostTimeout : 60000;
            }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException();
                }
                m_nHostTimeout = value;
            }
        }

        /// <summary>
        /// The SystemReturnCode returned by the EBICS server in the HEV response.
        /// </summary>
        public EbicsReturnCode SystemReturnCode
        {
            get
            {
                return m_aSystemReturnCode;
            }
        }

        /// <summary>
        /// An array of EbicsVersionInfo instances representing EBICS versions
        /// supported by the bank system.
        /// </summary>
        public EbicsVersionInfo[] Versions
        {
            get
            {
                return m_vVersions;
            }
        }

        /// <summary>
        /// Sends an EBICS HEV request to the HostURL and processes the response.
        /// </summary>
        /// <param name="aTransport">An optional IEbicsTransport instance. May be null.</param>
        /// <returns>An EbicsErrorClass</returns>
        public EbicsErrorClass Send(IEbicsTransport aTransport = null)
        {
            if (m_sHostID == null)
            {
                throw new EbicsException($"{nameof(EbicsPing)}: No {nameof(HostID)}!");
            }
            if (m_sHostURL == null)
            {
                throw new EbicsException($"{nameof(EbicsPing)}: No {nameof(HostURL)}!");
            }

            // Earlier results are cleared before sending, so a failed send leaves no stale
            // versions.
            m_aSystemReturnCode = null;
            m_vVersions = null;

            // Build request
            XmlDocument xmlRequest = _BuildRequest();

            // Create transport if not supplied
            if (aTransport == null)
            {
                aTransport = EbicsTransportFactory.CreateTransport();

            }

            // Send request and get response
            XmlDocument xmlResponse = aTransport.SendRequest(this, xmlRequest, HostURL);

            // We need a message, or fail
            if (xmlResponse == null)
            {
                throw new EbicsException($"{nameof(EbicsPing)}: No Response!");
            }

            // Process response
            return _ProcessResponse(xmlResponse);
        }

        private XmlDocument _BuildRequest()
        {
            EbicsHEVRequest hev = new EbicsHEVRequest();
            hev.HostID = m_sHostID;

            // HEV uses the version-neutral H000 schema, because the server's versions are not yet
            // known.
            return hev.BuildXmlDocument(EbicsVersion.H000);
        }

        private EbicsErrorClass _ProcessResponse(XmlDocument xmlDocument)
        {
            XmlElement xmlRootElement = xmlDocument.DocumentElement;
            if (xmlRootElement == null)
            {
                throw new EbicsException("Response message does not have a root element.");
            }

            EbicsHEVResponse aResp = new EbicsHEVResponse();
            aResp.ParseXml(xmlRootElement, EbicsVersion.H000);

            m_aSystemReturnCode = aResp.SystemReturnCode;
            m_vVersions = aResp.Versions;

            // Undefined is returned when the response holds no system return code.
            EbicsErrorClass nResult = EbicsErrorClass.Undefined;
            if (m_aSystemReturnCode != null)
            {
                nResult = m_aSystemReturnCode.ErrorClass;
            }
            return nResult;
        }
    }
}
