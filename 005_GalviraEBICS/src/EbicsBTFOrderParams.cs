using System;
using System.Xml;

namespace Galvira.EBICS
{
    /// <summary>
    /// Base class for order types with file format.
    /// </summary>
    public class EbicsBTFOrderParams : EbicsStandardOrderParams
    {
        /// <summary>
        /// Service attribute.
        /// </summary>
        public EbicsService Service
        {
            get { return m_aService; }
            set {
                m_aService = value;
            }
        }

        /// <summary>
        /// The parameters.
        /// </summary>
        public EbicsParameters Parameters => m_vParameters;

        /// <summary>
        /// Parses an XML element. Overridden in deriving classes.
        /// </summary>
        /// <param name="xmlElement">XML element created with <code>BuildXml()</code>.</param>
        /// <param name="nVersion">EBICS version to use.</param>
        public override void ParseXml(XmlElement xmlElement, EbicsVersion nVersion)
        {
            // The base parses its own fields first; this class then resets and reads Service and
            // Parameters.
            base.ParseXml(xmlElement, nVersion);

            string sNsUri = EbicsVersionConverter.GetEbicsNamespace(nVersion);

            // <Service>.
            m_aService = null;
            XmlElement xmlService = xmlElement["Service", sNsUri];
            if (xmlService != null)
            {
                m_aService = new EbicsService("Service");
                m_aService.ParseXml(xmlService, nVersion);
            }

            // Since EBICS 3.0: Parameters element.
            m_vParameters.ExtractXml(xmlElement, nVersion);
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sOrderParamsTag">Tag of container element: BTDOrderParams or BTUOrderParams.</param>
        /// <param name="aStandardOrderParams">Object to copy, may be null.</param>
        protected EbicsBTFOrderParams(string sOrderParamsTag, EbicsStandardOrderParams aStandardOrderParams)
            : base(sOrderParamsTag, aStandardOrderParams)
        {
            // Parameters always exist, so callers and derived classes never see null.
            m_vParameters = new EbicsParameters();
        }

        private EbicsService m_aService;
        private EbicsParameters m_vParameters;
    }
}
