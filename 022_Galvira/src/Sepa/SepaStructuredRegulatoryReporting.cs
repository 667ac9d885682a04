/*
 * Holds one regulatory reporting detail, written under the tag "Dtls" and not mandatory. It
 * carries a type, a date, a country, a code, an amount and a list of information lines. The
 * setters trim values and check them as they come in. OnReadXml fills the fields straight from XML
 * without those checks. IsEmpty and Clear treat DateTime.MinValue as the unset date. OnReadXml and
 * OnWriteXml handle the children in the same order: Tp, Dt, Ctry, Cd, the amount, then each Inf.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Galvira.Sepa
{
  public sealed class SepaStructuredRegulatoryReporting : SepaObject
  {
    #region Ctors

    public SepaStructuredRegulatoryReporting()
      : base("Dtls", false)
    {
    }

    #endregion

    #region Properties

    public string Type
    {
      get { return m_sTp; }
      set
      {
        // The check uses a null-conditional length, so "sType?.Length > 35" is false when sType is
        // null and a null result is stored rather than rejected.
        string sType = SepaUtil.Trim(value);
        if (sType?.Length > 35)
          throw new ArgumentException("too long");
        m_sTp = sType;
      }
    }
    private string m_sTp;

    public DateTime Date
    {
      get { return m_tDt; }
      set { m_tDt = value; }
    }
    /// <summary>
    /// DateTime.MinValue marks the date as not set, and both IsEmpty and Clear rely on this value.
    /// </summary>
    private DateTime m_tDt = DateTime.MinValue;

    public string Country
    {
      get { return m_sCtry; }
      set
      {
        string sCtry = SepaUtil.Trim(value);
        if (sCtry != null && !SepaUtil.IsValidCountryCode(sCtry))
          throw new ArgumentException("not a valid country code");
        m_sCtry = sCtry;
      }
    }
    private string m_sCtry;

    public string Code
    {
      get { return m_sCd; }
      set
      {
        string sCode = SepaUtil.Trim(value);
        if (sCode?.Length > 10)
          throw new ArgumentException("too long");
        m_sCd = sCode;
      }
    }
    private string m_sCd;

    public SepaAmount Amount
    {
      get { return m_aAmt; }
    }
    /// <summary>
    /// This object is created once and never replaced, so callers change the amount through the
    /// returned object, and Clear and ReadXml work on it in place.
    /// </summary>
    private readonly SepaAmount m_aAmt = new SepaAmount();


    public string[] Information
    {
      // ToArray hands out a copy, so editing the returned array does not change the stored lines.
      get { return m_vsInf.ToArray(); }
      set
      {
        if (value == null)
        {
          m_vsInf.Clear();
          return;
        }

        // Every entry is checked on a copy before m_vsInf is replaced, so one null, empty or
        // over-35 entry throws and leaves the old lines in place. Entries are stored as given,
        // without trimming.
        List<string> vsInf = new List<string>(value);
        foreach (var sInf in vsInf)
        {
          if (String.IsNullOrEmpty(sInf))
            throw new ArgumentException();
          if (sInf.Length > 35)
            throw new ArgumentException();
        }
        m_vsInf = vsInf;
      }
    }
    private List<string> m_vsInf = new List<string>();

    public bool AddInformation(string sInf)
    {
      // Unlike the Information setter, a blank line is skipped and reported as false, while a line
      // over 35 characters still throws.
      string sInformation = SepaUtil.Trim(sInf);
      if (String.IsNullOrEmpty(sInformation))
        return false;
      if (sInformation.Length > 35)
        throw new ArgumentException("too long", "sInf");
      m_vsInf.Add(sInformation);
      return true;
    }

    public void ClearInformation()
    {
      m_vsInf.Clear();
    }

    public override bool IsEmpty
    {
      get
      {
        return String.IsNullOrEmpty(m_sTp) &&
          m_tDt == DateTime.MinValue &&
          String.IsNullOrEmpty(m_sCtry) &&
          String.IsNullOrEmpty(m_sCd) &&
          m_aAmt.IsEmpty &&
          m_vsInf.Count == 0;
      }
    }

    public override void Clear()
    {
      m_sTp = null;
      m_tDt = DateTime.MinValue;
      m_sCtry = null;
      m_sCd = null;
      m_aAmt.Clear();
      m_vsInf.Clear();
    }

    #endregion

    #region Validate

    protected override void OnValidate(ICollection<SepaException> vErrors, string sPath)
    {
    }

    #endregion

    #region Xml

    protected override void OnReadXml(XmlReader aXmlReader, SepaMessageInfo aMessageInfo)
    {
      m_sTp = SepaUtil.ReadElementString(aXmlReader, "Tp", aMessageInfo.XmlNamespace);
      m_tDt = SepaUtil.ReadDtXml(aXmlReader, aMessageInfo, "Dt");

      m_sCtry = SepaUtil.ReadElementString(aXmlReader, "Ctry", aMessageInfo.XmlNamespace);
      m_sCd = SepaUtil.ReadElementString(aXmlReader, "Cd", aMessageInfo.XmlNamespace);
      m_aAmt.ReadXml(aXmlReader, aMessageInfo);

      List<string> vsInf = new List<string>();
      // Consecutive Inf elements are collected into a new list that replaces any lines held
      // before.
      while (aXmlReader.IsStartElement("Inf", aMessageInfo.XmlNamespace))
      {
        string sInf = aXmlReader.ReadElementContentAsString();
        vsInf.Add(sInf);
      }
      m_vsInf = vsInf;
    }

    protected override void OnWriteXml(XmlWriter aXmlWriter, SepaMessageInfo aMessageInfo)
    {
      SepaUtil.WriteElementString(aXmlWriter, "Tp", m_sTp);
      SepaUtil.WriteDtXml(aXmlWriter, "Dt", m_tDt);
      SepaUtil.WriteElementString(aXmlWriter, "Ctry", m_sCtry);
      SepaUtil.WriteElementString(aXmlWriter, "Cd", m_sCd);
      m_aAmt.WriteXml(aXmlWriter, aMessageInfo);

      foreach (var sInf in m_vsInf)
        aXmlWriter.WriteElementString("Inf", sInf);
    }

    #endregion
  }
}
