/*
 * Holds the parameters of an order-selection request under a caller-supplied tag: an optional
 * partner ID, an order type or service, and an optional order ID. The order type or service is
 * kept in one EbicsServiceOrderType. BuildXml and ParseXml handle the children in the fixed order
 * PartnerID, then service or order type, then OrderID. The EbicsServiceOrderType object writes and
 * reads its own part for the given version.
 */
using System;
using System.Xml;

namespace Galvira.EBICS
{
	/// <summary>
	/// EBICS H??T OrderParams Element.
	///
	///  <!ELEMENT HVTOrderParams (
	///  *** Version: 35, 36, 37, 41 ***
	///     PartnerID?
	///    ,(  	OrderType
	///  	|	Service
	///     )
	///    ,OrderID?
	///  )>
	/// 
	///  *** Version: 3.0-H005, 3.0-H004, 2.5-H004 ***
	///  <!ELEMENT HVPOrderParams (
	///     PartnerID?
	///    ,(  	OrderType
	///  	|	Service
	///     )
	///    ,OrderID?
	///  )>
	///
	///  *** Version: 3.0-H003, 2.5-H003, 2.4-H004 ***
	///  <!ELEMENT HVPOrderParams (
	///     PartnerID?
	///    ,OrderType  >>> missing in 2.5-H003 and 2.4-H003
	///    ,OrderID?
	///  )>
	///  *** Version: 2.5-H002, 2.4-H002, 2.3-H002, 2.2-H002 ***
	///  <!ELEMENT HVPOrderParams (
	///     PartnerID?
	///    ,OrderID?
	///  )>
	/// </summary>
	public class EbicsHVPickOrderParams : EbicsOrderParams
	{
		private string m_sPartnerID;
		/// <summary>
		/// OrderType and Service both read and write this one object, so which of them appears in
		/// the XML is decided by its Write method.
		/// </summary>
		EbicsServiceOrderType m_aServiceOrOrderType = new EbicsServiceOrderType();
		private string m_sOrderID;

		public EbicsHVPickOrderParams( string sOrderParamsTag ) : base(sOrderParamsTag)
		{
		}

	/*
	** Properties
	*/
		public string PartnerID
		{
			get { return m_sPartnerID; }
			set
			{
				if( value != null && (value == string.Empty || value.Length > 35 ) )
					throw new ArgumentException("PartnerID");

				m_sPartnerID = value;
			}
		}

		public string OrderType
		{
			get { return m_aServiceOrOrderType.OrderType; }
			set { m_aServiceOrOrderType.OrderType = value; }
		}

		public EbicsService Service
		{
			get { return m_aServiceOrOrderType.Service; }
			set { m_aServiceOrOrderType.Service = value; }
		}

		public string OrderID
		{
			get { return m_sOrderID; }
			set
			{
				// Null clears the value; otherwise exactly four characters are needed, so "AB12"
				// is accepted and "AB1" throws.
				if( value != null && value.Length != 4 )
					throw new ArgumentException("OrderID");

				m_sOrderID = value;
			}
		}

	/*
	** Xml Support
	*/
		public override XmlElement BuildXml( XmlDocument xmlDocument, EbicsVersion nVersion )
		{
		string sEbicsNamespace = EbicsVersionConverter.GetEbicsNamespace(nVersion);

		XmlElement xmlElement = xmlDocument.CreateElement(OrderParamsTag, sEbicsNamespace);

			EbicsUtil.AppendElement(xmlElement, "PartnerID", sEbicsNamespace, this.m_sPartnerID);

			m_aServiceOrOrderType.Write(xmlElement, nVersion);

			EbicsUtil.AppendElement(xmlElement, "OrderID", sEbicsNamespace, this.m_sOrderID);

			return xmlElement;
		}

		public override void ParseXml( XmlElement xmlElement, EbicsVersion nVersion )
		{
			if( xmlElement.LocalName != OrderParamsTag )
				throw new EbicsException("EbicsHVPickOrderParams: Bad XML");

		string sEbicsNamespace = EbicsVersionConverter.GetEbicsNamespace(nVersion);

			// Everything is reset before reading. The parsed values are then assigned to the
			// fields directly, so the PartnerID and OrderID length checks of the setters do not
			// apply to parsed text.
			this.m_sPartnerID = null;
				m_aServiceOrOrderType.Clear();
			this.m_sOrderID   = null;

			this.m_sPartnerID = EbicsUtil.GetElement(xmlElement, "PartnerID", sEbicsNamespace, false);

				m_aServiceOrOrderType.Read(xmlElement, nVersion);

			this.m_sOrderID   = EbicsUtil.GetElement(xmlElement, "OrderID"  , sEbicsNamespace, false);
		}
	}
}
