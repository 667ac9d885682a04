using System;
using System.Xml;

namespace Galvira.EBICS
{
    /// <summary>
    /// </summary>
    /// <remarks>
    /// <para>This class represents XML element &lt;VersionNumber&gt;</para>
    /// </remarks>

    public class EbicsVersionInfo : EbicsElement, IComparable
    {
        // Fields
        private EbicsVersion m_nProtocolVersion;
        private string m_sVersionNumber;

        /// <summary>
        /// Construktor
        /// </summary>

        public EbicsVersionInfo()
        {
        }

        /// <summary>
        /// Construktor
        /// </summary>

        public EbicsVersionInfo(EbicsVersion nProtocolVersion, string sVersionNumber = null)
        {
            // With an empty or null version number, the text is filled from the protocol version,
            // e.g. H004 gives "02.50".
            m_nProtocolVersion = nProtocolVersion;

            if (sVersionNumber == null || sVersionNumber.Length == 0)
            {
                // A protocol version not listed here, such as H000, leaves the version number
                // null, and ToString then prints only the protocol name.
                switch (nProtocolVersion)
                {
                    case EbicsVersion.H001: sVersionNumber = "02.10"; break;
                    case EbicsVersion.H002: sVersionNumber = "02.30"; break;
                    case EbicsVersion.H003: sVersionNumber = "02.40"; break;
                    case EbicsVersion.H004: sVersionNumber = "02.50"; break;
                    case EbicsVersion.H005: sVersionNumber = "03.00"; break;
                }
            }

            m_sVersionNumber = sVersionNumber;
        }

        // Properties

        /// <summary>
        /// </summary>

        public EbicsVersion ProtocolVersion
        {
            get { return m_nProtocolVersion; }
            set { m_nProtocolVersion = value; }
        }

        /// <summary>
        /// </summary>

        public string VersionNumber
        {
            get { return m_sVersionNumber; }
            set { m_sVersionNumber = value; }
        }

        // Overrides

        /// <summary>
        /// Erzeuge XML for Element &lt;VersionNumber&gt;
        /// </summary>
        /// <param name="xmlDocument">
        /// XML Document für neue XmlElement
        /// owner document.
        /// </param>
        /// <param name="nVersion">
        /// </param>
        /// <returns>some <see cref="T:System.Xml.XmlElement"/> value</returns>

        public override XmlElement BuildXml(XmlDocument xmlDocument, EbicsVersion nVersion)
        {
            string sNs = EbicsVersionConverter.GetEbicsNamespace(nVersion);
            XmlElement ele = xmlDocument.CreateElement("VersionNumber", sNs);

            ele.SetAttribute("ProtocolVersion", EbicsVersionConverter.ToString(m_nProtocolVersion));
            ele.InnerText = m_sVersionNumber;

            return ele;
        }

        /// <summary>
        /// Parse gegebenes XML Element &lt;VersionNumber&gt;
        /// </summary>
        /// <param name="xmlElement">
        /// Quell-Element
        /// </param>
        /// <param name="nVersion">
        /// </param>
        /// <exception cref="T:System.Exception"></exception>

        public override void ParseXml(XmlElement xmlElement, EbicsVersion nVersion)
        {
            if (xmlElement.LocalName != "VersionNumber")
                throw new EbicsException("EbicsVersionInfo: Bad XML");

            // Both fields are reset first, so an exception from FromString leaves no value from an
            // earlier parse behind.
            m_nProtocolVersion = EbicsVersion.H000;
            m_sVersionNumber = null;

            m_sVersionNumber = xmlElement.InnerText;
            m_nProtocolVersion = EbicsVersionConverter.FromString(xmlElement.GetAttribute("ProtocolVersion"));
        }

        /// <summary>
        /// Konvertiert Instanz zu String
        /// </summary>
        /// <returns>String value</returns>

        public override string ToString()
        {
            if (m_sVersionNumber == null)
            {
                return EbicsVersionConverter.ToString(m_nProtocolVersion);
            }
            else
            {
                string s = m_sVersionNumber;

                // Only a five-character "NN.NN" form is shortened. One leading zero and one
                // trailing zero are dropped, so "02.50" becomes "2.5" and "03.00" becomes "3.0".
                if (s.Length == 5)
                {
                    int st = 0;
                    int en = 5;

                    if (s[0] == '0') st = 1;
                    if (s[4] == '0') en = 4;

                    s = s.Substring(st, en - st);	// e.g. "2.5"
                }

                return "EBICS " + s + " (" + EbicsVersionConverter.ToString(m_nProtocolVersion) + ")";
            }
        }

        /// <summary>
        /// Vergleicht aktuelle Instanz mit anderem Objekt
        /// </summary>
        /// <param name="a">
        /// Vergleichsobjekt
        /// </param>
        /// <returns>
        /// Vergleichsergebnis
        /// </returns>

        public int CompareTo(object a)
        {
            // The comparison casts without a type check, and it orders the versions by ordinal
            // text order of the version numbers, not by the protocol enum. A null version number
            // on this instance throws.
            var aVersionInfo = (EbicsVersionInfo)a;

            // bei HEV immer VersionNumber vergleichen

            return m_sVersionNumber.CompareTo(aVersionInfo.m_sVersionNumber);
        }
    }
}
