/*
 * Holds the parameters of a list-style order request whose element tag the caller supplies: a set
 * of order-type codes, a set of service filters, or neither. BuildXml writes only one of the two,
 * chosen by protocol version. ParseXml reads both whatever the version and leaves any absent part
 * null.
 */
using System;
using System.Xml;
using System.Collections.Generic;

namespace Galvira.EBICS
{
	/// <summary>
	/// EBICS H??Q OrderParams Element.
	///
	///  <!ELEMENT HVUOrderParams (ServiceFilter*)>
	/// or
	///  <!ELEMENT HVUOrderParams (OrderTypes?)>
	/// </summary>
	public sealed class EbicsHVListOrderParams : EbicsOrderParams
	{
		/// <summary>
		/// Written space-joined into one OrderTypes element; null means no OrderTypes element is
		/// written at all.
		/// </summary>
		private string[]       m_vsOrderTypes;
		private EbicsService[] m_vaServiceFilter;

		public EbicsHVListOrderParams( string sOrderParamsTag ) : base(sOrderParamsTag)	{ }

	/*
	** Properties
	*/
		public string[] OrderTypes
		{
			get { return m_vsOrderTypes; }
			set { m_vsOrderTypes = value; }
		}

		public EbicsService[] ServiceFilter
		{
			get { return m_vaServiceFilter; }
			set { m_vaServiceFilter = value; }
		}

	/*
	** Xml Support
	*/
		public override XmlElement BuildXml( XmlDocument xmlDocument, EbicsVersion nVersion )
		{
		string sEbicsNamespace = EbicsVersionConverter.GetEbicsNamespace(nVersion);

		XmlElement xmlElement = xmlDocument.CreateElement(this.OrderParamsTag, sEbicsNamespace);

			// From H005 on, only ServiceFilter children are written and OrderTypes is
			// ignored; before that the reverse holds, so only one of the two properties takes
			// effect.
			if( nVersion >= EbicsVersion.H005 )
			{
				if( m_vaServiceFilter != null )
				{
					foreach( EbicsService aService in m_vaServiceFilter )
					{
					XmlElement xmlServiceFilterElement = aService.BuildXml(xmlDocument, nVersion);

						xmlElement.AppendChild(xmlServiceFilterElement);
					}
				}
			}
			else
			{
				if( m_vsOrderTypes != null )
				{
				// Example: { "X1", "X2" } becomes the text "X1 X2".
				string s1 = string.Join(" ", m_vsOrderTypes);

				XmlElement xmlOrderTypesElement = xmlDocument.CreateElement("OrderTypes", sEbicsNamespace);

					xmlOrderTypesElement.InnerText = s1;

					xmlElement.AppendChild(xmlOrderTypesElement);
				}
			}

			return xmlElement;
		}

		public override void ParseXml( XmlElement xmlElement, EbicsVersion nVersion )
		{
			if( xmlElement.LocalName != OrderParamsTag )
				throw new EbicsException("EbicsHVListOrderParams: Bad XML");

		string sEbicsNamespace = EbicsVersionConverter.GetEbicsNamespace(nVersion);

			m_vsOrderTypes     = null;
			m_vaServiceFilter = null;

		string s = EbicsUtil.GetElement(xmlElement, "OrderTypes", sEbicsNamespace, false);

			if( s != null )
			{
				// Split with no arguments breaks on whitespace, undoing the single-space join done
				// in BuildXml.
				m_vsOrderTypes = s.Split();
			}

		List<EbicsService> xlServiceFilters = new List<EbicsService>();

		XmlElement xmlServiceFilterElement = xmlElement["ServiceFilter", sEbicsNamespace];

			while( xmlServiceFilterElement != null )
			{
			EbicsService aService = new EbicsService("ServiceFilter");

				aService.ParseXml(xmlServiceFilterElement, nVersion);

				xlServiceFilters.Add(aService);

				xmlServiceFilterElement = EbicsUtil.NextSibling(xmlServiceFilterElement);
			}

			// An element with no ServiceFilter children gives null, not an empty array, which
			// matches the field's value before any filter was set.
			m_vaServiceFilter = ((xlServiceFilters.Count > 0) ? xlServiceFilters.ToArray() : null);
		}
	}
}
