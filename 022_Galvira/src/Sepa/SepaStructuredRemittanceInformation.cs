/*
 * Models the structured remittance part of a payment: an optional creditor reference with its type
 * (a code or a proprietary name, plus an issuer) and up to three additional remittance lines. The
 * setters trim input and check lengths, and the type setters turn blank input into null.
 * OnValidate adds the one cross-field rule: code and proprietary must not both be set. OnWriteXml
 * nests CdtrRefInf, Tp and CdOrPrtry only as far as values exist. OnReadXml walks the same
 * elements in schema order and skips the sibling blocks it does not keep.
 * SepaStructuredRemittanceInformations is the collection type for these objects.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Galvira.Sepa
{
  public sealed class SepaStructuredRemittanceInformation : SepaObject
  {
    #region Ctors

    /// <summary>
    /// Every constructor ends in the two-argument one; the defaults are the tag "Strd" and
    /// mandatory set to true.
    /// </summary>
    public SepaStructuredRemittanceInformation()
      : this(true)
    {
    }
    public SepaStructuredRemittanceInformation(bool fIsMandatory)
      : this("Strd", fIsMandatory)
    {
    }
    public SepaStructuredRemittanceInformation(string sTagName)
      : this(sTagName, true)
    {
    }
    public SepaStructuredRemittanceInformation(string sTagName, bool fIsMandatory)
      : base(sTagName, fIsMandatory)
    {
    }

    #endregion

    #region Properties

    public string CreditorReferenceTypeCode
    {
      get { return m_sCdtrRefTpCd; }
      set
      {
        string sValue = SepaUtil.Trim(value);
        if (!string.IsNullOrEmpty(sValue))
        {
          // The code must be exactly four characters and pass SepaUtil.IsAlpha, so "ABCD" passes
          // while "ABC" throws. Blank input clears the field to null.
          if (sValue.Length != 4 || !SepaUtil.IsAlpha(sValue))
            throw new ArgumentException("SepaStructuredRemittanceInformation: try to set invalid CreditorReferenceTypeCode: " + value);
        }
        else sValue = null;
        m_sCdtrRefTpCd = sValue;
      }
    }
    private string m_sCdtrRefTpCd;

    public string CreditorReferenceTypeProprietary
    {
      get { return m_sCdtrRefTpPrtry; }
      set
      {
        string sValue = SepaUtil.Trim(value);
        if (!string.IsNullOrEmpty(sValue))
        {
          if (sValue.Length > 35)
            throw new ArgumentException("SepaStructuredRemittanceInformation: try to set invalid CreditorReferenceTypeProprietary: " + value);
        }
        else sValue = null;
        m_sCdtrRefTpPrtry = sValue;
      }
    }
    private string m_sCdtrRefTpPrtry;

    public string CreditorReferenceTypeIssuer
    {
      get { return m_sCdtrRefTpIssr; }
      set
      {
        value = SepaUtil.Trim(value);
        if (!string.IsNullOrEmpty(value))
        {
          // Besides the 35-character limit, the issuer must pass SepaUtil.CheckCharset. Blank
          // input clears it to null.
          if (value.Length > 35 || !SepaUtil.CheckCharset(value))
            throw new ArgumentException("CreditorReferenceTypeIssuer");
        }
        else value = null;
        m_sCdtrRefTpIssr = value;
      }
    }
    private string m_sCdtrRefTpIssr;

    public string CreditorReference
    {
      get { return m_sCdtrRef; }
      set
      {
        // Input over 35 characters throws. Unlike the type setters, a blank result is stored as
        // Trim returned it rather than forced to null. IsEmpty and OnWriteXml treat null and empty
        // the same.
        string sValue = SepaUtil.Trim(value);
        if (!string.IsNullOrEmpty(sValue))
        {
          if (sValue.Length > 35)
            throw new ArgumentException("SepaStructuredRemittanceInformation: try to set invalid CreditorReference: " + value);
        }
        m_sCdtrRef = sValue;
      }
    }
    private string m_sCdtrRef;

    public string[] AdditionalRemittanceInformation
    {
      get { return m_vsAddtlRmtInf.ToArray(); }
      set
      {
        // The line count is checked before the list is cleared, so four or more lines throw and
        // leave the old lines in place. The same list instance is refilled, not replaced.
        if (value != null && value.Length > 3)
          throw new ArgumentException("SepaStructuredRemittanceInformation: To many lines for AdditionalRemittanceInformation");
        m_vsAddtlRmtInf.Clear();
        if (value != null)
          m_vsAddtlRmtInf.AddRange(value);
      }
    }
    private List<string> m_vsAddtlRmtInf = new List<string>();

    public void SetAdditionalRemittanceInformation(params string[] vsAddtlRmtInf)
    {
      // Called with no arguments, this passes an empty array and so clears the lines; passing null
      // clears them too.
      AdditionalRemittanceInformation = vsAddtlRmtInf;
    }

    #endregion

    #region Clear

    public override void Clear()
    {
      m_sCdtrRefTpCd = null;
      m_sCdtrRefTpPrtry = null;
      m_sCdtrRefTpIssr = null;
      m_sCdtrRef = null;
      m_vsAddtlRmtInf.Clear();
    }

    /// <summary>
    /// Only the reference and the additional lines count, so an object with only type fields set
    /// still reports empty.
    /// </summary>
    public override bool IsEmpty => string.IsNullOrEmpty(m_sCdtrRef) && m_vsAddtlRmtInf.Count == 0;

    #endregion

    #region Validate

    protected override void OnValidate(ICollection<SepaException> vErrors, string sPath)
    {
      // The conflict is added to vErrors instead of thrown, so both fields can still be assigned
      // and the problem surfaces only during validation.
      if (!string.IsNullOrEmpty(m_sCdtrRefTpCd) && !string.IsNullOrEmpty(m_sCdtrRefTpPrtry))
      {
        vErrors.Add(new SepaException(SepaExceptionCode.InvalidElement, sPath,
          "Either CdtrRefInfTpCd or CdtrRefInfTpPrtry may be set, but not both!"));
      }
    }

    #endregion

    #region Xml

    protected override void OnWriteXml(XmlWriter aXmlWriter, SepaMessageInfo aMessageInfo)
    {
      // CdtrRefInf
      if (!String.IsNullOrEmpty(m_sCdtrRef))
      {
        // The whole CdtrRefInf block, type included, is written only when a reference exists. Type
        // fields set without a reference produce no output.
        aXmlWriter.WriteStartElement("CdtrRefInf");
        // Tp opens when any of the three type fields is set. Inside it, CdOrPrtry opens only for a
        // code or proprietary value, so an issuer alone yields a Tp holding just Issr.
        if (!string.IsNullOrEmpty(m_sCdtrRefTpCd) ||
          !string.IsNullOrEmpty(m_sCdtrRefTpPrtry) ||
          !string.IsNullOrEmpty(m_sCdtrRefTpIssr))
        {
          aXmlWriter.WriteStartElement("Tp");

          if (!string.IsNullOrEmpty(m_sCdtrRefTpCd) || !string.IsNullOrEmpty(m_sCdtrRefTpPrtry))
          {
            aXmlWriter.WriteStartElement("CdOrPrtry");
            SepaUtil.WriteElementString(aXmlWriter, "Cd", m_sCdtrRefTpCd);
            SepaUtil.WriteElementString(aXmlWriter, "Prtry", m_sCdtrRefTpPrtry);
            aXmlWriter.WriteEndElement();
          }

          SepaUtil.WriteElementString(aXmlWriter, "Issr", m_sCdtrRefTpIssr);
          aXmlWriter.WriteEndElement();
        }
        SepaUtil.WriteElementString(aXmlWriter, "Ref", m_sCdtrRef);
        aXmlWriter.WriteEndElement();
      }

      // AddtlRmtInf
      foreach (var sAddtlRmtInf in m_vsAddtlRmtInf)
        SepaUtil.WriteElementString(aXmlWriter, "AddtlRmtInf", sAddtlRmtInf);
    }

    /// <summary>
    /// Reads the children in schema order. Elements this class does not keep go to
    /// SepaUtil.SkipElement, so the reader reaches each wanted element in turn.
    /// </summary>
    protected override void OnReadXml(XmlReader aXmlReader, SepaMessageInfo aMessageInfo)
    {
      // RfrdDocInf
      SepaUtil.SkipElement(aXmlReader, "RfrdDocInf", aMessageInfo.XmlNamespace);

      // RfrdDocAmt
      SepaUtil.SkipElement(aXmlReader, "RfrdDocAmt", aMessageInfo.XmlNamespace);

      // CdtrRefInf
      if (SepaUtil.ReadStartElement(aXmlReader, "CdtrRefInf", aMessageInfo.XmlNamespace))
      {
        // Tp
        if (SepaUtil.ReadStartElement(aXmlReader, "Tp", aMessageInfo.XmlNamespace))
        {
          // Once Tp is entered, CdOrPrtry is required: XmlReader.ReadStartElement throws an
          // XmlException if the next element is anything else, such as a lone Issr.
          aXmlReader.ReadStartElement("CdOrPrtry", aMessageInfo.XmlNamespace);
          m_sCdtrRefTpCd = SepaUtil.ReadElementString(aXmlReader, "Cd", aMessageInfo.XmlNamespace);
          m_sCdtrRefTpPrtry = SepaUtil.ReadElementString(aXmlReader, "Prtry", aMessageInfo.XmlNamespace);
          aXmlReader.ReadEndElement(); // CdOrPrtry

          m_sCdtrRefTpIssr = SepaUtil.ReadElementString(aXmlReader, "Issr", aMessageInfo.XmlNamespace);
          aXmlReader.ReadEndElement(); // Tp
        }

        m_sCdtrRef = SepaUtil.ReadElementString(aXmlReader, "Ref", aMessageInfo.XmlNamespace);
        // Consuming the closing CdtrRefInf tag here puts the reader on the next sibling for the
        // SkipElement calls that follow.
        aXmlReader.ReadEndElement(); // CdtrRefInf
      }

      // Invcr
      SepaUtil.SkipElement(aXmlReader, "Invcr", aMessageInfo.XmlNamespace);

      // Invcee
      SepaUtil.SkipElement(aXmlReader, "Invcee", aMessageInfo.XmlNamespace);

      // TaxRmt
      SepaUtil.SkipElement(aXmlReader, "TaxRmt", aMessageInfo.XmlNamespace);

      // GrnshmtRmt
      SepaUtil.SkipElement(aXmlReader, "GrnshmtRmt", aMessageInfo.XmlNamespace);

      // AddtlRmtInf
      while (aXmlReader.IsStartElement("AddtlRmtInf", aMessageInfo.XmlNamespace))
      {
        // Each line is appended to the list as it stands, and the property's three-line limit is
        // not applied on this path.
        string s = aXmlReader.ReadElementContentAsString();
        m_vsAddtlRmtInf.Add(s);
      }
    }

    #endregion
  }

  public sealed class SepaStructuredRemittanceInformations : SepaCollection<SepaStructuredRemittanceInformation>
  {
    #region Ctors

    /// <summary>
    /// Because the constructor is internal, only code in this assembly can create these
    /// collections.
    /// </summary>
    internal SepaStructuredRemittanceInformations()
    {
    }

    #endregion
  }
}
