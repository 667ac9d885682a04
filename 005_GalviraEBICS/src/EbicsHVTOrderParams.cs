/*
 * Extends the selection parameters under the fixed tag HVTOrderParams with three fetch options.
 * These are carried as attributes of an OrderFlags element appended after the inherited children.
 * BuildXml always writes OrderFlags with all three attributes. ParseXml resets them to their
 * defaults, delegates to the base parser, then reads OrderFlags.
 */
using System;
using System.Xml;

namespace Galvira.EBICS
{
	/// <summary>
	/// EBICS H??T OrderParams Element.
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
	//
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
	public class EbicsHVTOrderParams : EbicsHVPickOrderParams
	{
		private bool m_fCompleteOrderData;
		private int  m_nFetchLimit;
		private int  m_nFetchOffset;

		public EbicsHVTOrderParams() : base("HVTOrderParams")
		{
		}

	/*
	** Properties
	*/
		public bool CompleteOrderData
		{
			get { return m_fCompleteOrderData; }
			set { m_fCompleteOrderData = value; }
		}

		public int FetchLimit
		{
			get { return m_nFetchLimit; }
			set
			{
				if( value < 0 )
					throw new ArgumentOutOfRangeException("FetchLimit");

				m_nFetchLimit = value;
			}
		}

		public int FetchOffset
		{
			get { return m_nFetchOffset; }
			set
			{
				if( value < 0 )
					throw new ArgumentOutOfRangeException("FetchOffset");

				m_nFetchOffset = value;
			}
		}

	/*
	** Xml Support
	*/
		public override XmlElement BuildXml( XmlDocument xmlDocument, EbicsVersion nVersion )
		{
		string sEbicsNamespace = EbicsVersionConverter.GetEbicsNamespace(nVersion);

		// The base writes PartnerID, the service or order type and OrderID first, so OrderFlags
		// ends up as the last child.
		XmlElement xmlElement = base.BuildXml(xmlDocument, nVersion);

			XmlElement xmlOrderFlagsElement = xmlElement.OwnerDocument.CreateElement("OrderFlags", sEbicsNamespace);

				// Defaults are written too: a fresh instance gives completeOrderData="false",
				// fetchLimit="0" and fetchOffset="0".
				xmlOrderFlagsElement.SetAttribute("completeOrderData", XmlConvert.ToString(m_fCompleteOrderData));
				xmlOrderFlagsElement.SetAttribute("fetchLimit"       , XmlConvert.ToString(m_nFetchLimit));
				xmlOrderFlagsElement.SetAttribute("fetchOffset"      , XmlConvert.ToString(m_nFetchOffset));

			xmlElement.AppendChild(xmlOrderFlagsElement);

			return xmlElement;
		}

		public override void ParseXml( XmlElement xmlElement, EbicsVersion nVersion )
		{
		string sEbicsNamespace = EbicsVersionConverter.GetEbicsNamespace(nVersion);

			// Resetting before the parse means a missing OrderFlags element or attribute leaves
			// false, 0 and 0, rather than values from an earlier parse.
			m_fCompleteOrderData = false;
			m_nFetchLimit        = 0;
			m_nFetchOffset       = 0;

			base.ParseXml(xmlElement, nVersion);

		XmlElement xmlOrderFlagsElement = xmlElement["OrderFlags", sEbicsNamespace];

			if( xmlOrderFlagsElement != null )
			{
			string s1 = xmlOrderFlagsElement.GetAttribute("completeOrderData");

				if( s1 != "" )
				{
					// XmlConvert.ToBoolean accepts true, false, 1 and 0, and throws
					// FormatException on anything else.
					m_fCompleteOrderData = XmlConvert.ToBoolean(s1);
				}

			string s2 = xmlOrderFlagsElement.GetAttribute("fetchLimit");

				if( s2 != "" )
				{
					// Stored without the non-negative check of the FetchLimit and FetchOffset
					// setters; text such as "10" gives 10.
					m_nFetchLimit = XmlConvert.ToInt32(s2);
				}

			string s3 = xmlOrderFlagsElement.GetAttribute("fetchOffset");

				if( s3 != "" )
				{
					m_nFetchOffset = XmlConvert.ToInt32(s3);
				}
			}
		}
	}
}
