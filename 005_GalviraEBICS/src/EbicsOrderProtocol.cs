/*
 * Base order for protocol downloads. It always carries standard order params with an optional
 * from/to date, and subclasses fill ProtocolEntries when they process the response. CreateOrder
 * picks the subclass from an order type string and uses HAC when none is given.
 */
using System;

namespace Galvira.EBICS
{
    public class EbicsOrderProtocol : EbicsOrder
    {
        /// <summary>
        /// tFromDate defaults to DateTime.MinValue, which is also what the subclass constructors
        /// pass when no start date is given.
        /// </summary>
        public static EbicsOrderProtocol CreateOrder(string sOrderType = null,
            DateTime tFromDate = default)
        {
            // An empty string passes this check but matches no case below, so it ends in
            // NotSupportedException; only null selects the HAC default.
            if (!string.IsNullOrEmpty(sOrderType) && !EbicsUtil.IsValidOrderType(sOrderType))
            {
                throw new ArgumentException("Invalid OrderType!");
            }

            EbicsOrderProtocol aOrder = null;
            switch (sOrderType)
            {
                case "HAC":
                    aOrder = new EbicsOrderHAC(tFromDate);
                    break;

                case "PTK":
                    aOrder = new EbicsOrderPTK(tFromDate);
                    break;

                case null:
                    aOrder = new EbicsOrderHAC(tFromDate);
                    break;

                default:
                    throw new NotSupportedException("OrderType " + sOrderType + " not supported!");
            }
            return aOrder;
        }
        
        /// <summary>
        /// Lists the same two types that the switch in CreateOrder accepts.
        /// </summary>
        public static string[] GetOrderTypes()
        {
            return new string[] { "HAC", "PTK" };
        }

        public EbicsOrderProtocol(string sOrderType, DateTime tFrom, DateTime tTo)
        {
            OrderType = sOrderType;

            // We can only create an order of type StandardOrderParams with optional date range
            OrderParams = new EbicsStandardOrderParams(tFrom, tTo);
        }

        public EbicsProtocolEntries ProtocolEntries
        {
            get
            {
                return m_vProtocolEntries;
            }
            // Only subclasses may assign the entries, which they do after parsing a response.
            protected set
            {
                m_vProtocolEntries = value;
            }
        }
        private EbicsProtocolEntries m_vProtocolEntries;
    }
}
