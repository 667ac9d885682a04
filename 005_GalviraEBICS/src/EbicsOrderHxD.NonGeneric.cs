using System;
using System.Xml;

namespace Galvira.EBICS
{
    /// <summary>
    /// This class represents an EBICS download order whose response order data
    /// is parsed into an HTD response order data object.
    /// </summary>
    public class EbicsOrderHxD : EbicsOrder
    {
        // Fields

        // Response Order Data
        private EbicsHTDResponseOrderData m_aResponseOrderData = null;

        // Constructors

        /// <summary>
        /// Creates a new order with the given order type.
        /// </summary>
        /// <param name="sOrderType">The order type.</param>
        public EbicsOrderHxD(string sOrderType)
        {
            // A null order type is rejected, while any non-null string, even an empty one, is
            // accepted unchecked.
            if (sOrderType == null)
            {
                throw new ArgumentNullException();
            }

            OrderType = sOrderType; 
            OrderParams = new EbicsStandardOrderParams();
        }

        // Properties

        /// <summary>Returns the response order data of this order.</summary>
        /// <value>The response order data of this order.</value>
        public EbicsHTDResponseOrderData ResponseOrderData
        {
            get { return m_aResponseOrderData; }
        }

        // Methods

        /// <summary>Processes the data of the order after it has been downloaded.</summary>
        /// <param name="nVersion">The protocol version.</param>
        public override void ProcessResponseOrderData(EbicsVersion nVersion)
        {
            // Calling this before the download has filled the order data is a usage error, not a
            // bank error.
            if (OrderData == null)
            {
                throw new InvalidOperationException();
            }

            // Fails on a reply whose XML has no root element; any parse error from the conversion
            // itself is not caught here.
            XmlElement aRootElement = EbicsUtil.DataToXml(OrderData).DocumentElement;
            if (aRootElement == null)
            {
                throw new EbicsException("EbicsOrderHxD: No response document!");
            }

            // The field is replaced only after the order data and root element have been checked,
            // so an earlier failure leaves any previous result in place.
            m_aResponseOrderData = new EbicsHTDResponseOrderData();
            m_aResponseOrderData.ParseXml(aRootElement, nVersion);
        }
    }
}
