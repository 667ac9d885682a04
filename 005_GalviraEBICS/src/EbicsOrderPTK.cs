/*
 * PTK protocol download order whose response is plain text. ProcessResponseOrderData decodes that
 * text with EbicsUtil.LatinEncoding, keeps it as ProtocolText and parses it into ProtocolEntries.
 */
using System;
using System.IO;

namespace Galvira.EBICS
{
    public class EbicsOrderPTK : EbicsOrderProtocol
    {
        /// <summary>
        /// Passes MinValue for both dates, the same value CreateOrder uses when no from-date is
        /// given.
        /// </summary>
        public EbicsOrderPTK() : this(DateTime.MinValue, DateTime.MinValue)
        {            
        }

        public EbicsOrderPTK(DateTime tFrom) : this(tFrom, DateTime.MinValue)
        {            
        }

        public EbicsOrderPTK(DateTime tFrom, DateTime tTo) : base("PTK", tFrom, tTo)
        {
        }

        public String ProtocolText
        {
            get
            {
                return m_sProtocolText;
            }
        }
        private string m_sProtocolText;

        public override void ProcessResponseOrderData(EbicsVersion nVersion)
        {
            // Both results are reset first, so an empty response leaves them null instead of
            // keeping the output of an earlier call.
            m_sProtocolText = null;
            ProtocolEntries = null;

            EbicsDataBuffer dOrderData = OrderData;
            if (dOrderData == null || dOrderData.Length == 0)
            {
                return;
            }

            m_sProtocolText = dOrderData.ToString(EbicsUtil.LatinEncoding);
            // An empty decoded text keeps ProtocolEntries null; the entries are assigned only
            // after parsing has finished.
            if (!string.IsNullOrEmpty(m_sProtocolText))
            {
                EbicsProtocolEntries vProtocolEntries = new EbicsProtocolEntries();
                EbicsProtocolTextParser aParser = new EbicsProtocolTextParser(vProtocolEntries);

                StringReader oStringReader = new StringReader(m_sProtocolText);
                
                aParser.Parse(oStringReader);

                oStringReader.Dispose();

                ProtocolEntries = vProtocolEntries;
            }
        }
    }
}
