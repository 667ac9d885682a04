using System;
using System.Collections.Generic;
using System.Xml;

namespace Galvira.FinTS
{
    /// <summary>
    /// Builds the XML transactions based on the customer order data.
    /// </summary>
    public class FinXmlOrderBuilder
    {
        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="aContact">The contact.</param>
        /// <param name="aTransmogrifierRepository">The XML transmogrifier repository.</param>
        public FinXmlOrderBuilder(FinContact aContact, FinTransmogrifierRepository aTransmogrifierRepository)
        {
            if (aContact == null || aTransmogrifierRepository == null)
                throw new ArgumentNullException();

            m_aContact = aContact;
            m_aTransmogrifierRepository = aTransmogrifierRepository;
        }

        /// <summary>
        /// Builds an XML order.
        /// </summary>
        /// <param name="xmlOrder">The XML representation of the message segment to transmit.</param>
        /// <returns>The new order.</returns>
        public FinXmlOrder Build(XmlElement xmlOrder)
        {
            if (xmlOrder == null)
                throw new ArgumentNullException();

            string sSegTag = xmlOrder.Name;
            FinTransmogrifier aOrdTransmogrifier = null;
            FinTransmogrifier aRespTransmogrifier = null;

            // Tags ending in "_Req" name a concrete segment and are looked up directly; other tags
            // are short order names resolved to the newest version the bank supports.
            if (sSegTag.EndsWith("_Req"))
            {
                aOrdTransmogrifier = m_aTransmogrifierRepository.FindTransmogrifier(sSegTag);
                if (aOrdTransmogrifier == null)
                    throw new InvalidOperationException();
            }
            else
            {
                aOrdTransmogrifier = this._GetTransmogrifier(sSegTag);
                if (aOrdTransmogrifier == null)
                    throw new InvalidOperationException();
            }

            // Get the corresponding response tag and transmogrifier.
            string sSegType = aOrdTransmogrifier.SegmentTag;
            // Replaces the 4-character "_Req" suffix with "_Resp", for example "Transfer_Req"
            // becomes "Transfer_Resp". A missing response transmogrifier is allowed here.
            string sRespTag = sSegType.Substring(0, sSegType.Length - 4) + "_Resp";
            aRespTransmogrifier = m_aTransmogrifierRepository.FindTransmogrifier(sRespTag);

            return new FinXmlOrder(xmlOrder, aOrdTransmogrifier, aRespTransmogrifier);
        }

        /// <summary>
        /// Builds an XML order with an explicitly specified response tag.
        /// </summary>
        /// <param name="xmlOrder">The XML representation of the message segment to transmit.</param>
        /// <param name="sResponseTag">The response tag.</param>
        /// <returns>The new order.</returns>
        public FinXmlOrder Build(XmlElement xmlOrder, string sResponseTag)
        {
            if (xmlOrder == null)
                throw new ArgumentNullException();

            string sSegTag = xmlOrder.Name;
            FinTransmogrifier aOrdTransmogrifier = null;
            FinTransmogrifier aRespTransmogrifier = null;

            aOrdTransmogrifier = m_aTransmogrifierRepository.FindTransmogrifier(sSegTag);
            if (aOrdTransmogrifier == null)
                throw new InvalidOperationException();

            // With a null response tag the order is built without response conversion; a named but
            // unknown tag is an error.
            if (sResponseTag != null)
            {
                aRespTransmogrifier = m_aTransmogrifierRepository.FindTransmogrifier(sResponseTag);
                if (aRespTransmogrifier == null)
                    throw new InvalidOperationException();
            }

            return new FinXmlOrder(xmlOrder, aOrdTransmogrifier, aRespTransmogrifier);
        }

        /// <summary>
        /// Gets the XML representation of the bank parameters data obtained from the synchronization dialog.
        /// </summary>
        public XmlDocument BankParamDataXml
        {
            get
            {
                if (m_xmlBankParamData == null)
                {
                    // Built once and cached, so later changes to the contact's bank parameters are
                    // not reflected.
                    m_xmlBankParamData = _TransmogrifyBPD(m_aContact.BPD, m_aTransmogrifierRepository);
                }

                return m_xmlBankParamData;
            }
        }

        /// <summary>
        /// Indicates if the destination server supports the specified order.
        /// </summary>
        /// <param name="sOrderTag">The requested order type.</param>
        /// <returns>True if supported, false otherwise.</returns>
        public bool OrderSupported(string sOrderTag)
        {
            if (sOrderTag == null)
                throw new ArgumentNullException();

            return this._GetTransmogrifier(sOrderTag) != null;
        }

        /// <summary>
        /// Indicates if one or more TAN methods are supported for the specified order by the contact.
        /// </summary>
        /// <param name="sOrderTag">The requested order type.</param>
        public bool TanSecuritySupported(string sOrderTag)
        {
            if (sOrderTag == null)
                throw new ArgumentNullException();

            FinTransmogrifier aTransmogrifier = this._GetTransmogrifier(sOrderTag);
            if (aTransmogrifier == null)
                throw new InvalidOperationException();

            // A negative result means the order has no TAN setting; zero or more counts as
            // supported.
            return this.m_aContact.BPD.TanRequired(aTransmogrifier.SegmentType) >= 0;
        }

        /// <summary>
        /// Indicates if we need TAN for a specified order.
        /// </summary>
        /// <param name="sOrderTag">The requested order type.</param>
        public bool TanRequired(string sOrderTag)
        {
            if (sOrderTag == null)
                throw new ArgumentNullException();

            FinTransmogrifier aTransmogrifier = this._GetTransmogrifier(sOrderTag);
            if (aTransmogrifier == null)
                throw new InvalidOperationException();

            // Only a positive result means a TAN is needed; zero means supported but not required.
            return this.m_aContact.BPD.TanRequired(aTransmogrifier.SegmentType) > 0;
        }

        /// <summary>
        /// Gets the specific optional order parameter from the bank parameters data.
        /// </summary>
        /// <param name="sOrderTag">The order tag.</param>
        /// <param name="sParameterTag">The parameter tag.</param>
        /// <returns>The order parameter as was defined by the institute. If a value is not set for this order parameter, null is returned.</returns>
        public string GetOrderParameter(string sOrderTag, string sParameterTag)
        {
            if (sOrderTag == null || sParameterTag == null)
                throw new ArgumentNullException();

            // Lazy-initialize the cached BPD XML.
            if (m_xmlBankParamData == null)
            {
                m_xmlBankParamData = _TransmogrifyBPD(m_aContact.BPD, m_aTransmogrifierRepository);
            }

            // Matches elements whose name begins with the order tag and an underscore, so
            // "Transfer" also matches "Transfer_Param" but not "TransferX_Param".
            string sTagPrefix = sOrderTag + "_";
            // Enumarate through the order parameter elements in the XML.
            foreach (XmlNode xmlChild in m_xmlBankParamData.DocumentElement.ChildNodes)
            {
                if (xmlChild.LocalName.StartsWith(sTagPrefix))
                {
                    // Only the last child is checked for order parameters; the first element with
                    // the requested parameter wins.
                    XmlElement xmlParam = xmlChild.LastChild as XmlElement;
                    if (xmlParam != null && xmlParam.Name.EndsWith("_Param"))
                    {
                        XmlElement xmlValue = xmlParam[sParameterTag];
                        if (xmlValue != null)
                            return xmlValue.InnerText;
                    }
                }
            }
            return null;
        }

        private static XmlDocument _TransmogrifyBPD(FinBankParamData aBankData, FinTransmogrifierRepository aTransmogrifierRepository)
        {
            XmlDocument xmlBpd = new XmlDocument();
            XmlElement xmlBankData = xmlBpd.CreateElement("BankParamData");
            xmlBpd.AppendChild(xmlBankData);

            FinSegment aHibpa = aBankData.HIBPA;
            // The general bank parameters come first in the output, and unknown versions abort the
            // whole conversion.
            switch (aHibpa.Version)
            {
                case Versions.HIBPA_v2:
                    g_aHibpa2Transmogrifier.Transmogrify(aHibpa, xmlBankData);
                    break;
                case Versions.HIBPA_v3:
                    g_aHibpa3Transmogrifier.Transmogrify(aHibpa, xmlBankData);
                    break;
                default:
                    throw new NotSupportedException("HIBPA version not supported!");
            }

            foreach (FinSegment aOrderParamSegment in aBankData)
            {
                if (aOrderParamSegment.Type == FinSegments.HIBPA)
                    continue;

                // Parameter segments without a matching transmogrifier are skipped silently.
                FinTransmogrifier aOrderParamTransmogrifier = aTransmogrifierRepository.FindTransmogrifier(aOrderParamSegment.Type, aOrderParamSegment.Version);
                if (aOrderParamTransmogrifier != null)
                {
                    aOrderParamTransmogrifier.Transmogrify(aOrderParamSegment, xmlBankData);
                    aOrderParamTransmogrifier = null;
                }
            }

            return xmlBpd;
        }

        private FinTransmogrifier _GetTransmogrifier(string sOrderTag)
        {
            FinTransmogrifier tfm = null;
            // The lock guards the tag cache; failed lookups are not cached and are searched again
            // on each call.
            lock (this.m_aOrderTagMap)
            {
                if (!this.m_aOrderTagMap.TryGetValue(sOrderTag, out tfm))
                {
                    string sPrefix = sOrderTag + "_";
                    // Find the matching transmogrifier.
                    foreach (FinTransmogrifier tr in this.m_aTransmogrifierRepository.Transmogrifiers)
                    {
                        // Check if the transmogrifier matches the order.
                        if (tr.SegmentTag.StartsWith(sPrefix) && tr.SegmentTag.EndsWith("_Req"))
                        {
                            // Now check the order parameters to ensure the server supports this order type.
                            string sSegType = tr.SegmentType;
                            // Derives the parameter segment type from the order type, for example
                            // "HKPWE" becomes "HIPWES": second letter to I, trailing S.
                            string sParamSegType = sSegType.Substring(0, 1) + "I" + sSegType.Substring(2, 3) + "S";

                            FinSegment aParameterSegment = this.m_aContact.BPD.FindParameterSegment(sParamSegType, tr.SegmentVersion);
                            // Requires an exact version match, and the highest matching version is
                            // kept.
                            if (aParameterSegment != null && aParameterSegment.Version == tr.SegmentVersion)
                            {
                                if (tfm == null || tr.SegmentVersion > tfm.SegmentVersion)
                                    tfm = tr;
                            }
                        }
                    }
                    if (tfm != null)
                        this.m_aOrderTagMap[sOrderTag] = tfm;
                }
            }

            return tfm;
        }

        #region Private Fields

        private static FinTransmogrifier g_aHibpa2Transmogrifier =
            new FinTransmogrifier(@"<seg t=""GenericBankParam"" s=""HIBPA"" v=""2""><de t=""BpdVersion"" f=""num"" b=""3"" /><deg t=""BankID""><de t=""CountryCode"" f=""code"" a=""3"" b=""3"" /><de t=""BankCode"" m=""0"" f=""an"" b=""30"" /></deg><de t=""BankName"" f=""an"" b=""60"" /><de t=""MaxNoOrderTypes"" f=""num"" b=""3"" /><deg t=""SupportedLanguages""><de t=""SupportedLang"" f=""num"" b=""3"" n=""9"" /></deg><deg t=""SupportedVersions""><de t=""Version"" f=""num"" b=""3"" n=""9"" /></deg><de t=""MaxMsgSize"" m=""0"" f=""num"" b=""4"" /></seg>");
        private static FinTransmogrifier g_aHibpa3Transmogrifier =
            new FinTransmogrifier(@"<seg t=""GenericBankParam"" s=""HIBPA"" v=""3""><de t=""BpdVersion"" f=""num"" b=""3"" /><deg t=""BankID""><de t=""CountryCode"" f=""code"" a=""3"" b=""3"" /><de t=""BankCode"" m=""0"" f=""an"" b=""30"" /></deg><de t=""BankName"" f=""an"" b=""60"" /><de t=""MaxNoOrderTypes"" f=""num"" b=""3"" /><deg t=""SupportedLanguages""><de t=""SupportedLang"" f=""num"" b=""3"" n=""9"" /></deg><deg t=""SupportedVersions""><de t=""Version"" f=""num"" b=""3"" n=""9"" /></deg><de t=""MaxMsgSize"" m=""0"" f=""num"" b=""4"" /><de t=""MinTimeout"" m=""0"" f=""num"" b=""4"" /><de t=""MaxTimeout"" m=""0"" f=""num"" b=""4"" /></seg>");
        
        private FinTransmogrifierRepository m_aTransmogrifierRepository;
        private XmlDocument m_xmlBankParamData;
        private FinContact m_aContact;
        private Dictionary<string, FinTransmogrifier> m_aOrderTagMap = new Dictionary<string,FinTransmogrifier>();
        #endregion
    }
}
