using System;
using System.Collections.Generic;
using System.Xml;

namespace Galvira.Sepa;

/// <summary>
/// Represents an SepaOtherId.
/// </summary>
public sealed class SepaOtherId : SepaObject
{
  string m_sId;
  string m_sSchmeNmCd;
  string m_sSchmeNmPrtry;
  string m_sIssr;

  /// <summary>
  /// The flag and the element name "Othr" are handed to the base class; this class never reads the
  /// flag itself.
  /// </summary>
  public SepaOtherId(bool fIsMandatory) : base("Othr", fIsMandatory) { }

  /// <summary>
  /// Identification assigned by the issuer.
  /// </summary>
  public string Identification
  {
    get => m_sId;
    set
    {
      // A null value skips the check and clears the Id. Any other value must pass
      // CheckIdentification, or the setter throws and the old value stays.
      string s = SepaUtil.Trim(value);
      if (null != s && !SepaUtil.CheckIdentification(s))
      {
        throw new ArgumentException("SepaOtherId: try to set invalid Identification:" + s);
      }
      m_sId = s;
    }
  }
  /// <summary>
  /// Scheme Name, external code.
  /// </summary>
  public string SchemeNameCode { get => m_sSchmeNmCd; set => m_sSchmeNmCd = SepaUtil.Trim(value); }
  /// <summary>
  /// Scheme Name, free text.
  /// </summary>
  public string SchemeNameProprietary { get => m_sSchmeNmPrtry; set => m_sSchmeNmPrtry = SepaUtil.Trim(value); }
  /// <summary>
  /// Entity that assigns the identification.
  /// </summary>
  public string Issuer { get => m_sIssr; set => m_sIssr = SepaUtil.Trim(value); }

  // ---- ISepaObject implementation ----

  public override void Clear()
  {
    m_sId = null;
    m_sSchmeNmCd = null;
    m_sSchmeNmPrtry = null;
    m_sIssr = null;
  }
  public override bool IsEmpty
  {
    // True only when all four fields are null or empty. A lone scheme name or issuer still counts
    // as content.
    get { return string.IsNullOrEmpty(m_sId) && string.IsNullOrEmpty(m_sSchmeNmCd) && string.IsNullOrEmpty(m_sSchmeNmPrtry) && string.IsNullOrEmpty(m_sIssr); }
  }

  // ---- SepaObject implementation ----

  protected override void OnValidate(ICollection<SepaException> vErrors, string sPath)
  {
    // Errors are collected into vErrors rather than thrown, so one pass reports every problem.
    if (string.IsNullOrEmpty(m_sId))
      vErrors.Add(new SepaException(SepaExceptionCode.InvalidElement, sPath, "Mandatory Id must be set!"));

    // Cd and Prtry are a choice. The writer below emits both if both are set, so this check is
    // what keeps them apart.
    if (!string.IsNullOrEmpty(m_sSchmeNmCd) && !string.IsNullOrEmpty(m_sSchmeNmPrtry))
      vErrors.Add(new SepaException(SepaExceptionCode.InvalidElement, sPath, "SchmeNmCd and SchmeNmPrtry cannot be set both!"));
  }
  protected override void OnWriteXml(XmlWriter aXmlWriter, SepaMessageInfo aMessageInfo)
  {
    // Id min 1, max 1
    SepaUtil.WriteElementString(aXmlWriter, "Id", m_sId);

    // SchmeNm min 0, max 1
    if ((!string.IsNullOrEmpty(m_sSchmeNmCd)) || (!string.IsNullOrEmpty(m_sSchmeNmPrtry)))
    {
      aXmlWriter.WriteStartElement("SchmeNm");
      // Choice: Cd min 0, max 1
      SepaUtil.WriteElementString(aXmlWriter, "Cd", m_sSchmeNmCd);
      // Choice: Prtry min 0, max 1
      SepaUtil.WriteElementString(aXmlWriter, "Prtry", m_sSchmeNmPrtry);
      aXmlWriter.WriteEndElement();   // SchmeNm
    }

    // Issr min 0, max 1
    SepaUtil.WriteElementString(aXmlWriter, "Issr", m_sIssr);
  }
  /// <summary>
  /// Elements are read in the same order they are written: Id, SchmeNm, Issr. The fields are
  /// assigned directly, so read values skip the setters' trim and identification check.
  /// </summary>
  protected override void OnReadXml(XmlReader aXmlReader, SepaMessageInfo aMessageInfo)
  {
    // Id min 1, max 1
    m_sId = aXmlReader.ReadElementContentAsString("Id", aMessageInfo.XmlNamespace);

    // SchmeNm min 0, max 1
    if (SepaUtil.ReadStartElement(aXmlReader, "SchmeNm", aMessageInfo.XmlNamespace))
    {
      // Choice: Cd min 0, max 1
      m_sSchmeNmCd = SepaUtil.ReadElementString(aXmlReader, "Cd", aMessageInfo.XmlNamespace);
      // Choice: Prtry min 0, max 1
      m_sSchmeNmPrtry = SepaUtil.ReadElementString(aXmlReader, "Prtry", aMessageInfo.XmlNamespace);
      // Reached only when the SchmeNm start tag was consumed, so the end tag always has a matching
      // start.
      aXmlReader.ReadEndElement();
    }
    // Issr min 0, max 1
    m_sIssr = SepaUtil.ReadElementString(aXmlReader, "Issr", aMessageInfo.XmlNamespace);
  }
}
