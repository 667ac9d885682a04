/*
 * Holds a response body of an optional count and a list of order-info entries under the fixed tag
 * HVTResponseOrderData. The count is a separate property that nothing here keeps in step with the
 * list. BuildXml writes whatever number was set, and ParseXml reads the count and the OrderInfo
 * children independently.
 */
using System;
using System.Xml;
using System.Collections.Generic;

namespace Galvira.EBICS
{
	/// <summary>
	/// EBICS H??T OrderData Element.
	/// 
	/// There is an interesting schema error in EBICS 2.4:
	/// 
	/// 11.21.1 XML schema [2.4]
	/// <xsd:element name="HVTResponseOrderData">
	///	 <xsd:complexType>
	///   <xsd:sequence>
	///    <xsd:element name="NumOrderInfos" minOccurs="0" type="xsd:int" />
	///    <xsd:element ref="OrderInfo" maxOccurs="unbounded" />
	///   </xsd:sequence>
	///  </xsd:complexType>
	/// </xsd:element>
	/// 
	/// 11.2 XML Schema [3.0]
	/// <xsd:element name="HVTResponseOrderData">
	///  <xsd:complexType>
	///   <xsd:sequence>
	///    <xsd:element name="NumOrderInfos" type="xsd:int" minOccurs="0" maxOccurs="unbounded" />
	///    <xsd:element ref="OrderInfo" minOccurs="0" maxOccurs="unbounded" />
	///   </xsd:sequence>
	///  </xsd:complexType>
	/// </xsd:element>
	/// 
	/// </summary>
	public class EbicsHVTResponseOrderData : EbicsElement
	{
		/// <summary>
		/// Set by the caller or by ParseXml and not derived from the list, so three added entries
		/// still give 0 unless this is set.
		/// </summary>
		private int			   m_nNumOrderInfos;
		private List<EbicsOrderInfo> m_vOrderInfos;

		public EbicsHVTResponseOrderData()
		{
			m_vOrderInfos = new List<EbicsOrderInfo>();
		}

		public int NumOrderInfos
		{
			get { return m_nNumOrderInfos;  }
			set { m_nNumOrderInfos = value; }
		}

		public void AddOrderInfo( EbicsOrderInfo aOrderInfo )
		{
			if( aOrderInfo == null )
				throw new ArgumentNullException("aOrderInfo");

			m_vOrderInfos.Add(aOrderInfo);
		}

		public EbicsOrderInfo[] OrderInfos
		{
			get { return m_vOrderInfos.ToArray(); }
		}

	/*
	** Xml Support
	*/
		public override XmlElement BuildXml( XmlDocument xmlDocument, EbicsVersion nVersion )
		{
			if( xmlDocument == null )
				throw new ArgumentNullException();

		string sEbicsNamespace = EbicsVersionConverter.GetEbicsNamespace(nVersion);

		XmlElement xmlElement = xmlDocument.CreateElement("HVTResponseOrderData", sEbicsNamespace);

		// The count is always written, even when zero, and comes before every OrderInfo element.
		string s1 = XmlConvert.ToString(this.m_nNumOrderInfos);

			EbicsUtil.AppendElement(xmlElement, "NumOrderInfos", sEbicsNamespace, s1);

			foreach( EbicsOrderInfo aOrderInfo in m_vOrderInfos )
			{
			XmlElement xmlOrderInfoElement = aOrderInfo.BuildXml(xmlDocument, nVersion);

				xmlElement.AppendChild(xmlOrderInfoElement);
			}

			return xmlElement;
		}

		public override void ParseXml( XmlElement xmlElement, EbicsVersion nVersion )
		{
			if( xmlElement.LocalName != "HVTResponseOrderData" )
				throw new EbicsException("EbicsHVTResponseOrderData: Bad XML");

			// Clearing first makes a repeated parse replace the entries; XmlConvert.ToInt32 below
			// throws FormatException for count text that is not an integer.
			m_vOrderInfos.Clear();

		string sEbicsNamespace = EbicsVersionConverter.GetEbicsNamespace(nVersion);

		string s = EbicsUtil.GetElement(xmlElement, "NumOrderInfos", sEbicsNamespace, false);

			if( !string.IsNullOrEmpty(s) )
			{
				m_nNumOrderInfos = XmlConvert.ToInt32(s);
			}

		// OrderInfo children are read in document order from the first one, moving on with
		// EbicsUtil.NextSibling until it returns null.
		XmlElement xmlOrderInfoElement = xmlElement["OrderInfo", sEbicsNamespace];

			while( xmlOrderInfoElement != null )
			{
			EbicsOrderInfo aOrderInfo = new EbicsOrderInfo();

				aOrderInfo.ParseXml(xmlOrderInfoElement, nVersion);

				m_vOrderInfos.Add(aOrderInfo);

				xmlOrderInfoElement = EbicsUtil.NextSibling(xmlOrderInfoElement);
			}
		}
	}
}
