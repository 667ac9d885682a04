/*
 * Maps an order params XML tag to the matching EbicsOrderParams subclass. CreateFromOrderDetails
 * searches the OrderDetails element for the tags in TAGS and passes the first one found to
 * Create(XmlElement). Create(XmlElement) picks the class by local name through Create(string) and
 * then lets that instance parse the element.
 */
using System;
using System.Xml;

namespace Galvira.EBICS
{
    public static class EbicsOrderParamsFactory
    {
        /// <summary>
        /// This is the search order for CreateFromOrderDetails: when several tags are present, the
        /// one listed first wins. Each entry needs a case in Create(string); otherwise the search
        /// stops at that tag and returns null.
        /// </summary>
        private static string[] TAGS = new string[] {
            "StandardOrderParams",
            "GenericOrderParams",
            "BTDOrderParams",
            "BTUOrderParams",
            "HVDOrderParams",
            "HVEOrderParams",
            "HVSOrderParams",
            "HVTOrderParams",
            "HVUOrderParams",
            "HVZOrderParams",
        };

        public static EbicsOrderParams Create(string sOrderParamsTag)
        {
            EbicsOrderParams aOrderParams = null;

            switch (sOrderParamsTag)
            {
            case "StandardOrderParams":
                aOrderParams = new EbicsStandardOrderParams();
                break;

            case "GenericOrderParams":
                aOrderParams = new EbicsGenericOrderParams();
                break;

            case "BTDOrderParams":
                aOrderParams = new EbicsBTDOrderParams();
                break;

            case "BTUOrderParams":
                aOrderParams = new EbicsBTUOrderParams();
                break;

            // These three tags share one class, which receives the tag as its argument; HVU and
            // HVZ below work the same way.
            case "HVDOrderParams":
            case "HVEOrderParams":
            case "HVSOrderParams":
                aOrderParams = new EbicsHVPickOrderParams(sOrderParamsTag);
                break;

            case "HVTOrderParams":
                aOrderParams = new EbicsHVTOrderParams();
                break;

            case "HVUOrderParams":
            case "HVZOrderParams":
                aOrderParams = new EbicsHVListOrderParams(sOrderParamsTag);
                break;
            }

            // Unknown or null tags match no case and return null instead of throwing.
            return aOrderParams;
        }

        public static EbicsOrderParams Create(XmlElement xmlElement, EbicsVersion nVersion)
        {
            if (xmlElement == null)
            {
                throw new ArgumentNullException("xmlElement");
            }
            
            // The class is chosen by local name only, so the element's namespace plays no part in
            // this choice.
            EbicsOrderParams aOrderParams = Create(xmlElement.LocalName);
            if (aOrderParams != null)
            {
                aOrderParams.ParseXml(xmlElement, nVersion);
            }
            return aOrderParams;
        }

        // Example:
        // <OrderParams><StandardOrderParams/></OrderParams>
        public static EbicsOrderParams CreateFromOrderDetails(XmlElement xmlOrderDetails, EbicsVersion nVersion)
        {
            if (xmlOrderDetails == null)
            {
                throw new ArgumentNullException("xmlOrderDetails");
            }
            string sEbicsNamespace = EbicsVersionConverter.GetEbicsNamespace(nVersion);

            // The two-argument indexer looks only at direct child elements with that local name
            // and namespace.
            foreach (string sTag in TAGS)
            {
                XmlElement xmlParams = xmlOrderDetails[sTag, sEbicsNamespace];
                if (xmlParams != null)
                {
                    return Create(xmlParams, nVersion);
                }
            }
            return null;
        }
    }
}
