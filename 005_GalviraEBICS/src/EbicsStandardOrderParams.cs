/*
 * Holds an optional date range for a standard order-params element and converts it to and from XML
 * under the tag given to the base class. DateTime.MinValue stands for "no date" in the
 * constructors. BuildXml always produces the element, and includes DateRange only when a range is
 * set.
 */
using System;
using System.Xml;


namespace Galvira.EBICS
{
  /// <summary>
  /// Standard order parameters.
  /// </summary>
  public class EbicsStandardOrderParams : EbicsOrderParams
  {
    #region Constructors

    /// <summary>
    /// Construct.
    /// </summary>
    public EbicsStandardOrderParams()
      : base("StandardOrderParams")
    {
      // Nix.
    }

    /// <summary>
    /// Construct.
    /// </summary>
    public EbicsStandardOrderParams(DateTime tFrom)
      : this(tFrom, DateTime.MinValue)
    {
      // Nix.
    }

    /// <summary>
    /// Construct.
    /// </summary>
    public EbicsStandardOrderParams(DateTime tFrom, DateTime tTo)
      : this()
    {
      // A From of DateTime.MinValue leaves the range null, so a parameterless-style call writes no
      // DateRange.
      if (tFrom != DateTime.MinValue)
      {
        if (tTo == DateTime.MinValue)
        {
          // A missing To becomes the current time in From's kind. A UTC From gets UtcNow, and a
          // Local or Unspecified From gets Now relabelled with that kind, so both ends share one
          // kind.
          if (tFrom.Kind == DateTimeKind.Utc)
            tTo = DateTime.UtcNow;
          else
            tTo = DateTime.SpecifyKind(DateTime.Now, tFrom.Kind);
        }
        m_aDateRange = new EbicsDateRange(tFrom, tTo);
      }
    }

    /// <summary>
    /// Construct.
    /// </summary>
    protected EbicsStandardOrderParams(string sOrderParamsTag, EbicsStandardOrderParams aStandardOrderParams)
      : base(sOrderParamsTag)
    {
      // Takes the other object's range reference, so both instances share the same EbicsDateRange.
      if (aStandardOrderParams != null)
        m_aDateRange = aStandardOrderParams.m_aDateRange;
    }

    #endregion
    #region Properties

    /// <summary>
    /// Date range.
    /// </summary>
    public EbicsDateRange DateRange
    {
      get { return m_aDateRange; }
      set { m_aDateRange = value; }
    }

    #endregion
    #region Methods

    public override XmlElement BuildXml(XmlDocument xmlDocument, EbicsVersion nVersion)
    {
      string sEbicsNamespace = EbicsVersionConverter.GetEbicsNamespace(nVersion);
      XmlElement xmlOrderParams = xmlDocument.CreateElement(OrderParamsTag, sEbicsNamespace);

      if (m_aDateRange != null)
      {
        XmlElement xmlDateRange = m_aDateRange.BuildXml(xmlDocument, nVersion);
        xmlOrderParams.AppendChild(xmlDateRange);
      }

      return xmlOrderParams;
    }

    public override void ParseXml(XmlElement xmlElement, EbicsVersion nVersion)
    {
      string sEbicsNamespace = EbicsVersionConverter.GetEbicsNamespace(nVersion);

      // Resets the range first, so an element without DateRange leaves null instead of a value
      // from an earlier parse.
      m_aDateRange = null;
      XmlElement xmlDateRange = xmlElement["DateRange", sEbicsNamespace];
      if (xmlDateRange != null)
      {
        m_aDateRange = new EbicsDateRange();
        m_aDateRange.ParseXml(xmlDateRange, nVersion);
      }
    }

    #endregion
    //---
    private EbicsDateRange m_aDateRange;
  }
}
