using System;
using System.Xml;

namespace Galvira.EBICS
{
  /// <summary>
  /// This element MUST exist for all customer orders as of the specification version EBICS 2.4.0 and above.
  /// For specifications prior to this version this information was provided within the Service element.
  /// If an order type is explicitly assigned the value PTK within this element,
  /// the processing customer system MUST interpret this value in the same manner as HKD.
  /// </summary>
  internal class EbicsServiceOrderType
  {
    internal void Clear()
    {
      m_sOrderType = null;
      m_aService = null;
    }

    /// <summary>
    /// Order type.
    /// </summary>
    internal string OrderType
    {
      get { return m_sOrderType; }
      set
      {
        // Only null or a three-character code is accepted.
        if (value != null && value.Length != 3)
          throw new ArgumentException("OrderType");
        m_sOrderType = value;
      }
    }

    /// <summary>
    /// Service properties.
    /// </summary>
    internal EbicsService Service
    {
      get { return m_aService; }
      set { m_aService = value; }
    }

    /// <summary>
    /// Write beginning from OrderType element.
    /// </summary>
    /// <param name="xmlParent">Parent element.</param>
    /// <param name="nVersion">EBICS version.</param>
    internal void WriteAll(XmlElement xmlParent, EbicsVersion nVersion)
    {
      // This writes OrderType unconditionally, and writes Service too when one is set.
      EbicsUtil.AppendElement(xmlParent, "OrderType", EbicsVersionConverter.GetEbicsNamespace(nVersion), m_sOrderType);
      if (m_aService != null)
      {
        // The Service element is written in at least the H005 namespace, even for older versions,
        // to mirror Read.
        XmlElement xmlService = m_aService.BuildXml(xmlParent.OwnerDocument, nVersion < EbicsVersion.H005 ? EbicsVersion.H005 : nVersion);
        if (xmlService != null)
          xmlParent.AppendChild(xmlService);
      }
    }

    /// <summary>
    /// Read beginning from OrderType element.
    /// </summary>
    /// <param name="xmlParent">Parent element.</param>
    /// <param name="nVersion">EBICS version.</param>
    internal void Read(XmlElement xmlParent, EbicsVersion nVersion)
    {
      // Both fields are reset first so a missing element leaves null rather than stale data.
      m_sOrderType = null;
      m_aService = null;
      m_sOrderType = EbicsUtil.GetElement(xmlParent, "OrderType", EbicsVersionConverter.GetEbicsNamespace(nVersion), false);
      EbicsVersion nServiceVersion = nVersion < EbicsVersion.H005 ? EbicsVersion.H005 : nVersion; // In HPB the Service element is addressed with the namespace from HIA, which is H005.
      XmlElement xmlService = xmlParent["Service", EbicsVersionConverter.GetEbicsNamespace(nServiceVersion)];
      if (xmlService != null)
      {
        m_aService = new EbicsService("Service");
        m_aService.ParseXml(xmlService, nServiceVersion);
      }
    }

    /// <summary>
    /// Write OrderType or Service element depeding on EBICS version and available data:
    /// Service is used instead of Order type in EBICS >= 5
    /// </summary>
    /// <param name="xmlParent"></param>
    /// <param name="nVersion"></param>
    internal void Write(XmlElement xmlParent, EbicsVersion nVersion)
    {
      // From H005 on, the Service element replaces OrderType, and a Service is derived from the
      // order type when none is set.
      if (nVersion >= EbicsVersion.H005)
      {
        EbicsService aService = m_aService ?? EbicsServiceMap.Default.CreateService(m_sOrderType);
        if (aService != null)
        {
          XmlElement xmlService = aService.BuildXml(xmlParent.OwnerDocument, nVersion);
          if (xmlService != null)
          {
            xmlParent.AppendChild(xmlService);
            // If no Service can be built, nothing is written for H005 and later.
            return;
          }
        }
      }
      else
      {
        // Before H005, an order type is derived from the Service when none is set; nothing is
        // written if neither yields one.
        string sOrderType = OrderType ?? EbicsServiceMap.Default.GetOrderType(m_aService);
        if (!String.IsNullOrEmpty(sOrderType))
          EbicsUtil.AppendElement(xmlParent, "OrderType", EbicsVersionConverter.GetEbicsNamespace(nVersion), sOrderType);
      }
    }

    //---
    private string    m_sOrderType;
    private EbicsService m_aService;
  }
}
