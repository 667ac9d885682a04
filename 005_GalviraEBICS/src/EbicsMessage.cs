/*
 * Base for EBICS request and response messages, converting them to and from XML with a header
 * (static and mutable parts) and a body. BuildMessage records the version and builds the root via
 * BuildXml. When the message calls for an AuthSignature and a signer is given, it also inserts one
 * right after the header and signs it. ParseMessage checks the root name and Version attribute,
 * keeps the document, and fills fields via ParseXml. VerifyAuthSignature works on that stored
 * document, so it needs a prior BuildMessage or ParseMessage. Private wrappers handle NumSegments,
 * TransactionPhase and SegmentNumber around abstract hooks that derived types implement for their
 * own header content.
 */
using System;
using System.Numerics;
using System.Xml;

namespace Galvira.EBICS
{
  //============================================================================
  /// <summary>
  /// EBICS request / response message base class.
  /// </summary>
  //============================================================================

  public abstract class EbicsMessage : EbicsElement
  {
    //--------------------------------------------------------------------------
    // members
    //--------------------------------------------------------------------------

    // EBICS version to use
    private EbicsVersion m_nEbicsVersion;

    // Actual EBICS message XML document
    private XmlDocument m_xmlDocument;

    // Root tag for this message
    private string m_sRootTag;

    // Flag whether AuthSignature should be present
    private bool m_fAuthSignature;

    // Data transfer payload for Header.mutable.TransactionPhase "Transfer"
    private EbicsDataTransfer m_aDataTransfer;

    // Header.mutable.TransactionPhase
    private EbicsTransactionPhase m_nTransactionPhase;

    // Header.static.NumSegments
    private int m_nNumSegments;

    // Header.mutable.SegmentNumber      (1..2^63) or -1
    private int m_nSegmentNumber;

    // Header.mutable.SegmentNumber.last (true for last segment, else false)
    private bool m_fLastSegment;


    //--------------------------------------------------------------------------
    // construction
    //--------------------------------------------------------------------------

    protected EbicsMessage(string sRootTag, bool fAuthSignature)
    {
      // The root tag must be non-empty: BuildXml writes it as the element name and ParseMessage
      // compares the incoming root against it.
      if (sRootTag == null)
      {
        throw new ArgumentNullException();
      }
      else if (sRootTag == "")
      {
        throw new ArgumentException();
      }

      m_sRootTag = sRootTag;

      m_fAuthSignature = fAuthSignature;

      // Phase Null means not set; _BuildHeaderMutable writes no TransactionPhase element for it.
      m_nTransactionPhase = EbicsTransactionPhase.Null;

      // -1 marks both counters as not set, so the build wrappers skip NumSegments and
      // SegmentNumber until a value of 0 or more is assigned.
      m_nNumSegments = -1;    // undefined
      m_nSegmentNumber = -1;  // undefined
      //m_fLastSegment defaults to false
    }


    //--------------------------------------------------------------------------
    // properties
    //--------------------------------------------------------------------------

    // The EBICS version of this message
    public EbicsVersion Version
    {
      get { return m_nEbicsVersion; }
    }

    // Root tag for this message
    public string RootTag
    {
      get { return m_sRootTag; }
    }

    // Flag whether AuthSignature should be present
    public bool AuthSignature
    {
      get { return m_fAuthSignature; }
    }

    // Header.mutable.TransactionPhase
    public EbicsTransactionPhase TransactionPhase
    {
      get { return m_nTransactionPhase; }
      set { m_nTransactionPhase = value; }
    }

    // Header.static.NumSegments
    public int NumSegments
    {
      get { return m_nNumSegments; }
      set
      {
        // -1 is the only negative value allowed and means not set; any value of 0 or more is
        // written into the static header.
        if (value < -1)
        {
          throw new ArgumentException();
        }

        m_nNumSegments = value;
      }
    }

    // Header.mutable.SegmentNumber (1..2^63) or -1
    public int SegmentNumber
    {
      get { return m_nSegmentNumber; }
      set
      {
        // Same rule as NumSegments. Any value of 0 or more is emitted by _BuildHeaderMutable,
        // together with the lastSegment attribute.
        if (value < -1)
        {
          throw new ArgumentException();
        }

        m_nSegmentNumber = value;
      }
    }

    // Header.mutable.SegmentNumber.last (true for last segment, else false)
    public bool LastSegment
    {
      // Reads false whenever SegmentNumber is -1, even if true was stored. This matches the build
      // step, which writes lastSegment only together with SegmentNumber.
      get { return ((m_nSegmentNumber >= 0) && m_fLastSegment); }
      set { m_fLastSegment = value; }
    }

    // Data transfer payload for Header.mutable.TransactionPhase "Transfer"
    public EbicsDataTransfer DataTransfer
    {
      get { return m_aDataTransfer; }
      set { m_aDataTransfer = value; }
    }


    public static EbicsMessage CreateMessage(string sRootTag)
    {
      if (sRootTag == null)
        throw new ArgumentNullException();

      EbicsMessage aEbicsMessage;

      // Names ending in "Request" become an EbicsRequest, all others an EbicsResponse. The
      // matching type converter maps the tag name to the concrete request or response type.
      if (sRootTag.EndsWith("Request"))
        aEbicsMessage = new EbicsRequest(EbicsRequestTypeConverter.FromString(sRootTag));
      else
        aEbicsMessage = new EbicsResponse(EbicsResponseTypeConverter.FromString(sRootTag));

      return aEbicsMessage;
    }

    public static EbicsMessage CreateMessage(XmlDocument xmlDocument)
    {
      if (xmlDocument == null)
        throw new ArgumentNullException();

      // parse document
      XmlElement xmlEbicsMessage = xmlDocument.DocumentElement;
      if (xmlEbicsMessage == null)
      {
        throw new EbicsException("Message does not have a root element.");
      }

      // Only the root's local name is used. Nothing else in the document is read here, so
      // ParseMessage still has to be called on the returned object.
      return CreateMessage(xmlEbicsMessage.LocalName);
    }


    //--------------------------------------------------------------------------
    // high level API
    //--------------------------------------------------------------------------

    public XmlDocument BuildMessage(EbicsVersion nEbicsVersion, IEbicsSecurityOperations aAuthSignOperation)
    {
      // The version is kept so that VerifyAuthSignature later looks up elements in the same
      // namespace.
      m_nEbicsVersion = nEbicsVersion;

      // create document
      m_xmlDocument = new XmlDocument();

      // build actual EBICS message XML
      XmlElement xmlEbicsMessage = BuildXml(m_xmlDocument, nEbicsVersion);

      // add root element to document
      m_xmlDocument.AppendChild(xmlEbicsMessage);

      // add AuthSignature if required and present
      if (m_fAuthSignature && (aAuthSignOperation != null))
      {
        // we have to add the Signature namespace
        xmlEbicsMessage.SetAttribute("xmlns:ds", "http://www.w3.org/2000/09/xmldsig#");

        // The AuthSignature element is built, placed into the document directly after the header,
        // and only then signed. The signing step therefore works on an element already in its
        // final position.
        EbicsAuthSignature aEbicsAuthSignature = new EbicsAuthSignature(aAuthSignOperation.SecurityCode);
        XmlElement xmlAuthSignature = aEbicsAuthSignature.BuildXml(m_xmlDocument, nEbicsVersion);

        string sEbicsNamespace = EbicsVersionConverter.GetEbicsNamespace(nEbicsVersion);

        // add AuthSignature after header
        XmlElement xmlHeader = xmlEbicsMessage["header", sEbicsNamespace];
        // Placing the signature depends on finding header in the version's namespace; without it
        // an EbicsException is thrown.
        if (xmlHeader == null)
        {
          throw new EbicsException();
        }
        xmlEbicsMessage.InsertAfter(xmlAuthSignature, xmlHeader);

        // now sign and add Signature
        aEbicsAuthSignature.AddAuthSignatureValue(xmlAuthSignature, aAuthSignOperation);
      }

      return m_xmlDocument;
    }


    public void ParseMessage(XmlDocument xmlDocument)
    {
      // parse document
      XmlElement xmlEbicsMessage = xmlDocument.DocumentElement;
      if (xmlEbicsMessage == null)
      {
        throw new EbicsException("Message does not have a root element.");
      }
      // LocalName ignores prefix and namespace. The namespace is still enforced indirectly,
      // because ParseXml finds children only in the namespace of the parsed Version.
      if (xmlEbicsMessage.LocalName != m_sRootTag)
      {
        throw new EbicsException("Message contains wrong root element.");
      }

      string sEbicsVersion = xmlEbicsMessage.GetAttribute("Version");
      if (string.IsNullOrEmpty(sEbicsVersion))
      {
        throw new EbicsException("Message does not contain Version attribute.");
      }

      m_xmlDocument = xmlDocument;
      // The version comes from the attribute, not from the root's namespace, and it drives every
      // namespace lookup in ParseXml and VerifyAuthSignature.
      m_nEbicsVersion = EbicsVersionConverter.FromString(sEbicsVersion);

      // parse message
      ParseXml(xmlEbicsMessage, m_nEbicsVersion);
    }


    public bool VerifyAuthSignature(EbicsPubKeyInfo aAuthPubKey)
    {
      if (aAuthPubKey == null)
      {
        throw new ArgumentNullException();
      }

      if (m_xmlDocument == null)
      {
        throw new InvalidOperationException();
      }

      // No AuthSignature element yields false. A present one that fails verification throws
      // EbicsTechnicalException instead of returning false.
      XmlElement xmlAuthSignature = m_xmlDocument.DocumentElement["AuthSignature", EbicsVersionConverter.GetEbicsNamespace(m_nEbicsVersion)];

      if (xmlAuthSignature == null)
        return false;

      // The signature object is created for the public key's version and parsed before its value
      // is checked.
      EbicsAuthSignature aEbicsAuthSignature = new EbicsAuthSignature(aAuthPubKey.Version);
      aEbicsAuthSignature.ParseXml(xmlAuthSignature, m_nEbicsVersion);

      if (!aEbicsAuthSignature.VerifyAuthSignatureValue(xmlAuthSignature, aAuthPubKey))
      {
        throw new EbicsTechnicalException("061001", "Failed to verify AuthSignature!");
      }

      return true;
    }


    //--------------------------------------------------------------------------
    // EbicsElement abstract base implementation
    //--------------------------------------------------------------------------

    public override XmlElement BuildXml(XmlDocument xmlDocument, EbicsVersion nVersion)
    {
      string sEbicsNamespace = EbicsVersionConverter.GetEbicsNamespace(nVersion);

      // header
      XmlElement xmlEbicsMessage = xmlDocument.CreateElement(m_sRootTag, sEbicsNamespace);
      string sEbicsVersion = EbicsVersionConverter.ToString(nVersion);
      xmlEbicsMessage.SetAttribute("Version", sEbicsVersion);
      // Every built message carries Revision "1", and its header always carries
      // authenticate="true".
      xmlEbicsMessage.SetAttribute("Revision", "1");

      XmlElement xmlHeader = xmlDocument.CreateElement("header", sEbicsNamespace);
      xmlHeader.SetAttribute("authenticate", "true");

      XmlElement xmlStatic = xmlDocument.CreateElement("static", sEbicsNamespace);
      // Static is built before mutable, then the body, the same order in which ParseXml reads
      // them.
      _BuildHeaderStatic(xmlStatic, nVersion);
      xmlHeader.AppendChild(xmlStatic);

      XmlElement xmlMutable = xmlDocument.CreateElement("mutable", sEbicsNamespace);
      _BuildHeaderMutable(xmlMutable, nVersion);
      xmlHeader.AppendChild(xmlMutable);

      xmlEbicsMessage.AppendChild(xmlHeader);

      // body
      XmlElement xmlBody = xmlDocument.CreateElement("body", sEbicsNamespace);
      BuildBody(xmlBody, nVersion);
      xmlEbicsMessage.AppendChild(xmlBody);

      return xmlEbicsMessage;
    }

    public override void ParseXml(XmlElement xmlElement, EbicsVersion nVersion)
    {
      string sEbicsNamespace = EbicsVersionConverter.GetEbicsNamespace(nVersion);

      // header
      XmlElement xmlHeader = xmlElement["header", sEbicsNamespace];
      // Header, static, mutable and body are all required; a missing one raises a message-less
      // EbicsException. Static is parsed before mutable, and both before the body.
      if (xmlHeader == null)
      {
        throw new EbicsException();
      }

      XmlElement xmlStatic = xmlHeader["static", sEbicsNamespace];
      if (xmlStatic == null)
      {
        throw new EbicsException();
      }
      _ParseHeaderStatic(xmlStatic, nVersion);

      XmlElement xmlMutable = xmlHeader["mutable", sEbicsNamespace];
      if (xmlMutable == null)
      {
        throw new EbicsException();
      }
      _ParseHeaderMutable(xmlMutable, nVersion);

      // body
      XmlElement xmlBody = xmlElement["body", sEbicsNamespace];
      if (xmlBody == null)
      {
        throw new EbicsException();
      }
      ParseBody(xmlBody, nVersion);
    }


    //--------------------------------------------------------------------------
    // message implementation internals
    //--------------------------------------------------------------------------

    protected virtual void BuildBody(XmlElement xmlBody, EbicsVersion nVersion)
    {
      // The base body holds only the DataTransfer payload, if one is set; otherwise it stays
      // empty.
      if (m_aDataTransfer != null)
      {
        XmlElement xmlDataTransfer = m_aDataTransfer.BuildXml(xmlBody.OwnerDocument, nVersion);
        xmlBody.AppendChild(xmlDataTransfer);
      }
    }

    protected virtual void ParseBody(XmlElement xmlBody, EbicsVersion nVersion)
    {
      string sEbicsNamespace = EbicsVersionConverter.GetEbicsNamespace(nVersion);

      XmlElement xmlDataTransfer = xmlBody["DataTransfer", sEbicsNamespace];

      // An absent DataTransfer leaves m_aDataTransfer unchanged rather than resetting it to null.
      if (xmlDataTransfer != null)
      {
        m_aDataTransfer = new EbicsDataTransfer();
        m_aDataTransfer.ParseXml(xmlDataTransfer, nVersion);
      }
    }

    // encapsulate static building to make the protected overrides hook-image
    private void _BuildHeaderStatic(XmlElement xmlStatic, EbicsVersion nVersion)
    {
      string sEbicsNamespace = EbicsVersionConverter.GetEbicsNamespace(nVersion);

      // Derived static content goes first and NumSegments is appended after it, so NumSegments
      // ends up last in the static element.
      BuildHeaderStatic(xmlStatic, nVersion);

      if (m_nNumSegments >= 0)
        EbicsUtil.AppendElement(xmlStatic, "NumSegments", sEbicsNamespace, XmlConvert.ToString(m_nNumSegments));

    }

    // encapsulate mutable building to make the protected overrides hook-image
    private void _BuildHeaderMutable(XmlElement xmlMutable, EbicsVersion nVersion)
    {
      string sEbicsNamespace = EbicsVersionConverter.GetEbicsNamespace(nVersion);

      if (m_nTransactionPhase != EbicsTransactionPhase.Null)
      {
        EbicsUtil.AppendElement(xmlMutable, "TransactionPhase", sEbicsNamespace, EbicsTransactionPhaseConverter.ToString(m_nTransactionPhase));
      }

      if (m_nSegmentNumber >= 0)
      {
        XmlElement xmlSegmentNum = xmlMutable.OwnerDocument.CreateElement("SegmentNumber", sEbicsNamespace);

        xmlSegmentNum.InnerText = XmlConvert.ToString(m_nSegmentNumber);
        // The lastSegment attribute is always written, as "true" or "false", whenever
        // SegmentNumber is.
        xmlSegmentNum.SetAttribute("lastSegment", (m_fLastSegment ? "true" : "false"));

        xmlMutable.AppendChild(xmlSegmentNum);
      }

      // Derived mutable content follows TransactionPhase and SegmentNumber, the reverse of the
      // static wrapper, where the hook runs first.
      BuildHeaderMutable(xmlMutable, nVersion);
    }


    // encapsulate static parsing to make the protected overrides hook-image
    private void _ParseHeaderStatic(XmlElement xmlStatic, EbicsVersion nVersion)
    {
      string sEbicsNamespace = EbicsVersionConverter.GetEbicsNamespace(nVersion);

      ParseHeaderStatic(xmlStatic, nVersion);

      // If NumSegments is absent, the field keeps its current value. XmlConvert.ToInt32 throws on
      // text that is not an integer.
      string sNumSegments = EbicsUtil.GetElement(xmlStatic, "NumSegments", sEbicsNamespace, false);
      if (sNumSegments != null)
      {
        m_nNumSegments = XmlConvert.ToInt32(sNumSegments);
      }
    }

    // encapsulate mutable parsing to make the protected overrides hook-image
    private void _ParseHeaderMutable(XmlElement xmlMutable, EbicsVersion nVersion)
    {
      string sEbicsNamespace = EbicsVersionConverter.GetEbicsNamespace(nVersion);

      string sTransactionPhase = EbicsUtil.GetElement(xmlMutable, "TransactionPhase", sEbicsNamespace, false);
      if (sTransactionPhase != null)
      {
        m_nTransactionPhase = EbicsTransactionPhaseConverter.FromString(sTransactionPhase);
      }

      XmlElement xmlSegmentNumber = xmlMutable["SegmentNumber", sEbicsNamespace];

      if (xmlSegmentNumber != null)
      {
        m_nSegmentNumber = XmlConvert.ToInt32(xmlSegmentNumber.InnerText);

        // Reset before reading, so a SegmentNumber without the attribute counts as not the last
        // segment.
        m_fLastSegment = false;
        string sLastSegment = xmlSegmentNumber.GetAttribute("lastSegment");
        if (!string.IsNullOrEmpty(sLastSegment))
        {
          m_fLastSegment = XmlConvert.ToBoolean(sLastSegment);
        }
      }

      // The derived hook runs after the base fields are filled, unlike the static parse, where it
      // runs first.
      ParseHeaderMutable(xmlMutable, nVersion);
    }

    // hooks to be implemented in outermost derivations (hook-image template)
    protected abstract void BuildHeaderStatic(XmlElement xmlStatic, EbicsVersion nVersion);
    /// <summary>
    /// Hooks receive the static or mutable element already created in the version's namespace and
    /// are called only from the private wrappers during BuildXml and ParseXml.
    /// </summary>
    protected abstract void BuildHeaderMutable(XmlElement xmlMutable, EbicsVersion nVersion);
    protected abstract void ParseHeaderStatic(XmlElement xmlStatic, EbicsVersion nVersion);
    protected abstract void ParseHeaderMutable(XmlElement xmlMutable, EbicsVersion nVersion);

  }
  //============================================================================
}
