/*
 * Holds a list of order-detail entries inside a response element whose tag the caller supplies.
 * BuildXml picks how each entry is written from that tag: the HVU and HVZ tags use their own
 * builders on EbicsOrderDetails, and any other tag uses its general BuildXml. ParseXml reads every
 * OrderDetails child with the same EbicsOrderDetails.ParseXml whatever the tag.
 */
using System;
using System.Xml;
using System.Collections.Generic;

namespace Galvira.EBICS
{
	/// <summary>
	/// EBICS H??Q OrderData Element.
	///
	///  <!ELEMENT HVUResponseOrderData (OrderDetails*)>
	///  <!ELEMENT HVZResponseOrderData (OrderDetails*)>
	/// </summary>
	public class EbicsHVListResponseOrderData : EbicsElement
	{
		/// <summary>
		/// Fixed by the constructor, which refuses null or empty text. It serves both as the
		/// created element's name and as the local name ParseXml requires.
		/// </summary>
		private string              m_sResponseOrderDataTag;
		private List<EbicsOrderDetails> m_vOrderDetails; // OrderDetails[*]

		public EbicsHVListResponseOrderData( string sResponseOrderDataTag )
		{
			if( sResponseOrderDataTag == null )
				throw new ArgumentNullException();
			else if( sResponseOrderDataTag == "" )
				throw new ArgumentException("ResponseTag");

			m_sResponseOrderDataTag = sResponseOrderDataTag;

			m_vOrderDetails = new List<EbicsOrderDetails>();
		}

		public EbicsOrderDetails[] OrderDetails
		{
			// Returns a new array on each call, so changing the array leaves the stored list
			// alone; the entries themselves are shared with the list.
			get { return m_vOrderDetails.ToArray(); }
		}

		public void AddOrderDetails( EbicsOrderDetails aOrderDetails )
		{
			m_vOrderDetails.Add(aOrderDetails);
		}

		public override XmlElement BuildXml( XmlDocument xmlDocument, EbicsVersion nVersion )
		{
			if( xmlDocument == null )
				throw new ArgumentNullException();

		string sEbicsNamespace = EbicsVersionConverter.GetEbicsNamespace(nVersion);

		XmlElement xmlResponseOrderData = xmlDocument.CreateElement(m_sResponseOrderDataTag, sEbicsNamespace);

			foreach( EbicsOrderDetails aOrderDetails in m_vOrderDetails )
			{
			XmlElement xmlOrderDetailsElement;

				// The tag is compared as an exact string, so any other spelling falls through to
				// the general builder in the default branch.
				switch( m_sResponseOrderDataTag )
				{
			// <!ELEMENT HVUResponseOrderData (OrderDetails*)>
			// <OrderDetails>
			//   <OrderType>FUL</OrderType>
			//   <OrderID>OR01</OrderID>
			//   <OrderAttribute>DZHNN</OrderAttribute>
			//   <SignerInfo></SignerInfo>*
			// </OrderDetails>
				case "HVUResponseOrderData" :
					xmlOrderDetailsElement = aOrderDetails.BuildHVUOrderDetails(xmlDocument, nVersion);
						break;

			// <!ELEMENT HVZResponseOrderData (OrderDetails*)>
			// <OrderDetails>
			//   <OrderType>FUL</OrderType>
			//   <OrderID>OR01</OrderID>
			//   <OrderAttribute>DZHNN</OrderAttribute>
			//   <SignerInfo></SignerInfo>*
			//   <ReportText>
			//       +                  +                  +
			//     0123456789 123456789 123456789 123456789 123456789 = 45 *
			//   </ReportText>
			// </OrderDetails>
				case "HVZResponseOrderData" :
					xmlOrderDetailsElement = aOrderDetails.BuildHVZOrderDetails(xmlDocument, nVersion);
						break;

			// <!ELEMENT OrderDetails (
			// 	OrderType
			// 	,OrderAttribute
			// 	,BankParameterType
			// 	,BankParameterName
			// 	,ServiceScope
			// 	,TransactionMaxSize
			//  ,NumSigRequired
			// 	,SignerInfo*
			// )>
				default :
					xmlOrderDetailsElement = aOrderDetails.BuildXml(xmlDocument, nVersion);
						break;
				}

				xmlResponseOrderData.AppendChild(xmlOrderDetailsElement);
			}

			return xmlResponseOrderData;
		}

		public override void ParseXml( XmlElement xmlElement, EbicsVersion nVersion )
		{
			if( xmlElement.LocalName != m_sResponseOrderDataTag )
				throw new EbicsException("EbicsHVListResponseOrderData: Bad XML");

			// Clearing first makes a repeated parse replace the entries instead of appending to
			// them.
			m_vOrderDetails.Clear();

		string sEbicsNamespace = EbicsVersionConverter.GetEbicsNamespace(nVersion);

		XmlElement xmlOrderDetailsElement = xmlElement["OrderDetails", sEbicsNamespace];

			while( xmlOrderDetailsElement != null )
			{
			EbicsOrderDetails aOrderDetails = new EbicsOrderDetails();

				aOrderDetails.ParseXml(xmlOrderDetailsElement, nVersion);

				m_vOrderDetails.Add(aOrderDetails);

				// Entries are visited from the first OrderDetails child onward through
				// EbicsUtil.NextSibling until it returns null, so the list keeps document order.
				xmlOrderDetailsElement = EbicsUtil.NextSibling(xmlOrderDetailsElement);
			}
		}
	}
}
