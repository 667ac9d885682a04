/*
 * Converts between XML order elements and FinSegment objects, guided by a syntax definition. The
 * definition's root is a seg element, and its nested deg, gdg and de elements give each data
 * element's tag, count, length and format. FinTransmogrifier walks the definition recursively in
 * both directions. It carries a group counter and an element counter by reference, so each de maps
 * to one group and element position in the segment, and both directions advance these counters by
 * the same kind of rules. FinTransmogrifierRepository parses syntax files, builds one
 * FinTransmogrifier per definition, and indexes it both by tag and by type plus version. Failures
 * surface as FinTransmogrifierException with a code and, where the walk knows it, the position
 * being processed; ChallengeParameter is a side result read after an XML-to-segment call.
 */
using System;
using System.Xml;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using Galvira.Swift;


namespace Galvira.FinTS
{
    // =========================================================================
    public class FinTransmogrifier
    {
        #region M

        // -------------------------------------------------------------------------
        private XmlElement m_xmlSyntax;
        /// <summary>
        /// Tag, type and version are fixed by _Init from the definition's t, s and v attributes and
        /// are not changed afterwards; only m_sChallengeParameter changes from call to call.
        /// </summary>
        private string m_sSegmentTag;
        private string m_sSegmentType;
        private int m_nSegmentVersion;
        /// <summary>
        /// Challenge and visualization classes are validated into 0..99 and exposed through
        /// properties, but the conversion methods in this class do not read them.
        /// </summary>
        private int m_nChallengeClass;
        /// <summary>
        /// Reset to null at the start of each XML-to-segment conversion and set from the StringData
        /// of each de whose p attribute is nonzero, so it reflects only the most recent call.
        /// </summary>
        private string m_sChallengeParameter;
        private int m_nVisualizationClass;

        // =========================================================================
        #region M.P

        // -------------------------------------------------------------------------
        public XmlElement Syntax
        {
            get { return m_xmlSyntax; }
        }

        // -------------------------------------------------------------------------
        public string SegmentTag
        {
            get { return m_sSegmentTag; }
        }

        // -------------------------------------------------------------------------
        public string SegmentType
        {
            get { return m_sSegmentType; }
        }

        // -------------------------------------------------------------------------
        public int SegmentVersion
        {
            get { return m_nSegmentVersion; }
        }

        // -------------------------------------------------------------------------
        public int ChallengeClass
        {
            get { return m_nChallengeClass; }
        }

        // -------------------------------------------------------------------------
        public int VisualizationClass
        {
            get { return m_nVisualizationClass; }
        }

        // -------------------------------------------------------------------------
        public string ChallengeParameter
        {
            // Meaningful after Transmogrify(XmlElement); a later call replaces it, and the
            // segment-to-XML direction leaves it untouched.
            get { return m_sChallengeParameter; }
        }

        #endregion

        #endregion

        // =========================================================================
        #region M.M

        // -------------------------------------------------------------------------
        public FinTransmogrifier(XmlElement xmlSyntax)
        {
            // A null definition is rejected here because _Init dereferences it without checking.
            if (xmlSyntax == null) throw new ArgumentNullException();
            _Init(xmlSyntax);
        }

        // -------------------------------------------------------------------------
        public FinTransmogrifier(string sSyntax)
        {
            if (sSyntax == null) throw new ArgumentNullException();

            // LoadXml throws XmlException on malformed text before any of the definition checks
            // run, and the document's root element becomes the definition, so the string must be a
            // single seg document.
            XmlDocument xmlDocument = new XmlDocument();            
            xmlDocument.LoadXml(sSyntax);
            _Init(xmlDocument.DocumentElement);
        }

        // -------------------------------------------------------------------------
        private void _Init(XmlElement xmlSyntax)
        {
            // check the seg element
            if (xmlSyntax.Name != "seg")
            {
                // Only the root name is checked here; child names are checked during conversion,
                // so a bad deg, gdg or de name surfaces as BadSyntax on the first Transmogrify
                // call instead of at construction.
                throw new FinTransmogrifierException(FinTransmogrifierExceptionCode.BadSyntax);
            }
            m_xmlSyntax = xmlSyntax;

            // parse the seg element

            // t=segment tag
            m_sSegmentTag = _GetAttr(m_xmlSyntax, "t");
            // The tag must be non-empty because Transmogrify matches order element names against
            // it and the repository keys its tag map by it.
            if (m_sSegmentTag == null || m_sSegmentTag.Length == 0)
            {
                throw new FinTransmogrifierException(FinTransmogrifierExceptionCode.BadSyntax);
            }

            // s=segment type
            m_sSegmentType = _GetAttr(m_xmlSyntax, "s");
            // The type must have one to six characters; an absent attribute yields null and fails
            // the same way as an empty one.
            if (m_sSegmentType == null || m_sSegmentType.Length == 0 || m_sSegmentType.Length > 6)
            {
                throw new FinTransmogrifierException(FinTransmogrifierExceptionCode.BadSyntax);
            }

            // v=segment version
            m_nSegmentVersion = _GetIntAttr(m_xmlSyntax, "v", -1);
            // Defaulting to -1 makes a missing v fail the range check, so a version is required
            // and always fits in three digits; for example, v="7" passes and later becomes the ID
            // suffix 007 in the repository.
            if (m_nSegmentVersion <= 0 || m_nSegmentVersion > 999)
            {
                throw new FinTransmogrifierException(FinTransmogrifierExceptionCode.BadSyntax);
            }

            // c=challenge class
            m_nChallengeClass = _GetIntAttr(m_xmlSyntax, "c", 90);
            // A missing c defaults to 90 and a missing z to 0; a non-numeric value has already
            // failed inside _GetIntAttr with BadSyntax before these range checks.
            if (m_nChallengeClass < 0 || m_nChallengeClass > 99)
            {
                throw new FinTransmogrifierException(FinTransmogrifierExceptionCode.BadSyntax);
            }

            // z=visualization class
            m_nVisualizationClass = _GetIntAttr(m_xmlSyntax, "z", 0);
            if (m_nVisualizationClass < 0 || m_nVisualizationClass > 99)
            {
                throw new FinTransmogrifierException(FinTransmogrifierExceptionCode.BadSyntax);
            }
        }

        #endregion

        // =========================================================================
        #region Methods

        // -------------------------------------------------------------------------
        public FinSegment Transmogrify(XmlElement xmlOrder)
        {
            // The order element is matched against the tag, then the definition is walked with the
            // order's children as data, filling a new segment.
            if (xmlOrder == null) throw new ArgumentNullException();

            // verify
            if (xmlOrder.Name != m_sSegmentTag &&
                (!m_sSegmentTag.StartsWith(xmlOrder.Name + "_")))
            {
                // Thrown when the name neither equals the tag nor forms the tag's prefix up to an
                // underscore; for a tag ABC_Req, both ABC_Req and ABC are accepted, while AB is
                // rejected because AB_ is not a prefix.
                throw new FinTransmogrifierException(FinTransmogrifierExceptionCode.SegmentMismatch);
            }

            // The segment takes the definition's type and version, so passing it back to the
            // segment-to-XML Transmogrify passes that method's mismatch check.
            FinSegment aSegment = new FinSegment(m_sSegmentType, m_nSegmentVersion);

            // transmogrify
            m_sChallengeParameter = null;
            // Positions start at group 2, element 1; both counters are shared by reference through
            // the whole recursion, and each step advances them so the next de lands on the next
            // slot.
            int nDEG = 2;
            int nGD = 1;
            _XmlToSegment(m_xmlSyntax, xmlOrder, aSegment, ref nDEG, ref nGD);

            return aSegment;
        }

        // -------------------------------------------------------------------------
        public XmlDocument Transmogrify(FinSegment aSegment)
        {
            if (aSegment == null) throw new ArgumentNullException();

            XmlDocument aXmlDoc = new XmlDocument();
            // Writes into a fresh document; because an XmlDocument has no OwnerDocument,
            // _CreateElement uses the document itself, and the seg element becomes the root.
            Transmogrify(aSegment, aXmlDoc);
            return aXmlDoc;
        }

        // -------------------------------------------------------------------------
        public void Transmogrify(FinSegment aSegment, XmlNode xmlParentNode)
        {
            if (aSegment == null || xmlParentNode == null) throw new ArgumentNullException();

            // verify
            if (aSegment.Type != m_sSegmentType || aSegment.Version != m_nSegmentVersion)
            {
                // Type and version must match exactly; unlike the XML direction, there is no tag
                // prefix rule here.
                throw new FinTransmogrifierException(FinTransmogrifierExceptionCode.SegmentMismatch);
            }

            // The counters start at the same group 2, element 1 as the XML direction, so both
            // walks number positions identically.
            int nDEG = 2;
            int nGD = 1;
            _SegmentToXml(m_xmlSyntax, xmlParentNode, aSegment, ref nDEG, ref nGD);
        }

        // -------------------------------------------------------------------------
        private void _XmlToSegment(XmlElement xmlSyntax, XmlElement xmlData, FinSegment aSegment, ref int nDEG, ref int nGD)
        {
            // Container elements recurse into their syntax children, de elements are leaves that
            // write one value, and any other name is BadSyntax.
            if (xmlSyntax.Name == "seg" || xmlSyntax.Name == "deg" || xmlSyntax.Name == "gdg")
            {
                // Directly under the segment (or a gdg placed there) each child is a whole group.
                bool bGroupPerChild = xmlSyntax.Name == "seg" || (xmlSyntax.Name == "gdg" && xmlSyntax.ParentNode.Name == "seg");
                // Each syntax child is matched against the order data by its t attribute; its m
                // and n attributes bound how many occurrences the data may contain, and both
                // default to 1.
                foreach (XmlElement xmlChildSyntax in xmlSyntax)
                {
                    // parse attributes
                    string sTag = _GetAttr(xmlChildSyntax, "t");
                    if (sTag == null)
                    {
                        throw new FinTransmogrifierException(FinTransmogrifierExceptionCode.BadSyntax);
                    }
                    // Only direct children are matched, so same-named elements nested deeper in
                    // the order are not counted here.
                    List<XmlElement> xmlNodeList = _GetChildElements(xmlData, sTag);
                    int nMin = _GetIntAttr(xmlChildSyntax, "m", 1);
                    int nMax = _GetIntAttr(xmlChildSyntax, "n", 1);

                    // check count
                    if (xmlNodeList.Count < nMin)
                    {
                        // Count errors carry the counters as they stand, which is the first
                        // position this child would occupy, because nothing has advanced for it
                        // yet.
                        throw new FinTransmogrifierException(FinTransmogrifierExceptionCode.TooFewElements, nDEG, nGD);
                    }

                    if (xmlNodeList.Count > nMax)
                    {
                        throw new FinTransmogrifierException(FinTransmogrifierExceptionCode.TooManyElements, nDEG, nGD);
                    }

                    // process the data elements
                    foreach (XmlElement xmlChildData in xmlNodeList)
                    {
                        // The same counters go into the recursion, so a deg moves the element
                        // counter once per de inside it, and the group counter is advanced here
                        // after it returns; a present gdg is not advanced afterwards because its
                        // own children already moved the counters.
                        _XmlToSegment(xmlChildSyntax, xmlChildData, aSegment, ref nDEG, ref nGD);

                        // increment the pointer
                        if (xmlChildSyntax.Name != "gdg")
                        {
                            // A whole group is followed by a new group at element 1; inside a
                            // group it is the next element.
                            if (bGroupPerChild)
                            {
                                // At segment level, each occurrence uses a whole group: with
                                // nDEG=3, a present deg or de moves the counters to group 4,
                                // element 1.
                                nDEG++;
                                nGD = 1;
                            }
                            else
                            {
                                // Inside a deg, or inside a gdg under a deg, each occurrence takes
                                // the next element of the same group.
                                nGD++;
                            }
                        }
                    }

                    // An absent optional child still occupies its position, so the counters move
                    // on and later elements keep their numbers. A "gdg" child that is absent
                    // advances by as many positions as its definition has child nodes.
                    if (xmlNodeList.Count == 0)
                    {
                        // increment the pointer
                        int nSpan = (xmlChildSyntax.Name == "gdg") ? xmlChildSyntax.ChildNodes.Count : 1;
                        // Example: an absent gdg with three child nodes under a deg at nGD=2 moves
                        // nGD to 5; the same gdg at segment level with nDEG=4 moves to group 7,
                        // element 1. Padding happens only when no occurrence is present; a
                        // repeated child with fewer than n occurrences takes only the positions it
                        // filled.
                        if (bGroupPerChild)
                        {
                            nDEG += nSpan;
                            nGD = 1;
                        }
                        else
                        {
                            nGD += nSpan;
                        }
                    }
                }
            } // if it's a de
            else if (xmlSyntax.Name == "de")
            {
                // parse attributes
                string sFormat = _GetAttr(xmlSyntax, "f");
                // The length bounds come from a (minimum, default 1) and b (maximum, default
                // int.MaxValue); a missing f, or a negative or inverted range, makes the
                // definition itself invalid.
                int nMin = _GetIntAttr(xmlSyntax, "a", 1);
                int nMax = _GetIntAttr(xmlSyntax, "b", int.MaxValue);
                if (sFormat == null || nMin < 0 || nMax < 0 || nMin > nMax)
                {
                    throw new FinTransmogrifierException(FinTransmogrifierExceptionCode.BadSyntax);
                }

                // transmogrify the data element
                string sElement;
                if (sFormat == "xml")
                {
                    // The xml format keeps the markup inside the order element, while every other
                    // format reads only its concatenated text.
                    sElement = xmlData.InnerXml;
                }
                else
                {
                    sElement = xmlData.InnerText;
                }
                // Conversion errors raised here carry no position, so their DEG and GD read 0.
                FinDataElement aElement = _TransmogrifyElement(sElement, sFormat);

                // check size
                if (aElement.Length < nMin)
                {
                    // The size check runs after conversion, against the converted element's
                    // Length, and reports the current position.
                    throw new FinTransmogrifierException(FinTransmogrifierExceptionCode.ElementTooShort, nDEG, nGD);
                }

                if (aElement.Length > nMax)
                {
                    throw new FinTransmogrifierException(FinTransmogrifierExceptionCode.ElementTooLong, nDEG, nGD);
                }

                // add it to the segment
                aSegment[nDEG, nGD] = aElement;

                // set the challenge parameter?
                int nChallenge = _GetIntAttr(xmlSyntax, "p", 0);
                // A nonzero p marks this de as the challenge parameter; if several are marked, the
                // last one written wins.
                if (nChallenge != 0)
                {
                    m_sChallengeParameter = aElement.StringData;
                }
            }
            else
            {
                // Reached for any syntax element name other than seg, deg, gdg or de.
                throw new FinTransmogrifierException(FinTransmogrifierExceptionCode.BadSyntax);
            }
        }

        // -------------------------------------------------------------------------
        private void _SegmentToXml(XmlElement xmlSyntax, XmlNode xmlParentNode, FinSegment aSegment, ref int nDEG, ref int nGD)
        {
            // parse common attributes
            string sTag = _GetAttr(xmlSyntax, "t");
            // Every syntax node, de included, must carry t because t names the XML element
            // produced for it.
            if (sTag == null)
            {
                throw new FinTransmogrifierException(FinTransmogrifierExceptionCode.BadSyntax);
            }

            // if it's a seg or deg or gdg
            if (xmlSyntax.Name == "seg" || xmlSyntax.Name == "deg" || xmlSyntax.Name == "gdg")
            {
                // The container element is created detached and attached only once it has content,
                // so a group with nothing present produces no element.
                XmlElement aElement = _CreateElement(xmlParentNode, sTag);

                foreach (XmlElement xmlChildSyntax in xmlSyntax)
                {
                    int nMin = _GetIntAttr(xmlChildSyntax, "m", 1);
                    int nMax = _GetIntAttr(xmlChildSyntax, "n", 1);

                    // Each child is tried up to n times; the first m attempts must find a value.
                    for (int i = 0; i < nMax; i++)
                    {
                        bool bExists;
                        int nTryCount = 0;

                        string sChildTag = xmlChildSyntax.Name;
                        switch (sChildTag)
                        {
                            case "de":
                                // A de exists when the segment holds a value at the current group
                                // and element.
                                bExists = aSegment.ElementExists(nDEG, nGD);
                                break;
                            case "deg":
                                // A deg exists when its current group has at least one element, as
                                // reported by MaxGD.
                                bExists = (aSegment.MaxGD(nDEG) > 0);
                                break;
                            case "gdg":
                                bExists = false;
                                // A gdg is probed across as many positions as its definition has
                                // child nodes: groups from nDEG on under a seg, or elements from
                                // nGD on in the same group under a deg, stopping at the first hit.
                                nTryCount = xmlChildSyntax.ChildNodes.Count;
                                for (int nTry = 0; nTry < nTryCount; nTry++)
                                { 
                                    switch (xmlSyntax.Name)
                                    {
                                        case "seg":
                                            bExists = (aSegment.MaxGD(nDEG + nTry) > 0);
                                            break;
                                        case "deg":
                                            bExists = aSegment.ElementExists(nDEG, nGD + nTry);
                                            break;
                                    }
                                    if (bExists)
                                    {
                                        break;
                                    }
                                }
                                break;
                            default:
                                throw new FinTransmogrifierException(FinTransmogrifierExceptionCode.BadSyntax);
                        }

                        if (bExists)
                        {
                            // A present child recurses with this container as its parent and
                            // advances the shared counters as it writes.
                            _SegmentToXml(xmlChildSyntax, aElement, aSegment, ref nDEG, ref nGD);
                        }
                        else if (i < nMin)
                        {
                            // Missing occurrences below m are an error; those from m up to n are
                            // optional and produce nothing.
                            throw new FinTransmogrifierException(FinTransmogrifierExceptionCode.TooFewElements, nDEG, nGD);
                        }

                        // increment the pointer
                        if (xmlChildSyntax.Name == "gdg")
                        {
                            // A present gdg has already advanced the counters through its
                            // children; an absent one skips its whole span, so three child nodes
                            // under a seg move nDEG from 2 to 5 without touching nGD.
                            if (bExists)
                            {
                            }
                            else if (xmlSyntax.Name == "seg")
                            {
                                nDEG += nTryCount;
                            }
                            else if (xmlSyntax.Name == "deg")
                            {
                                nGD += nTryCount;
                            }
                        }
                        else
                        {
                            // Any other child takes one position per attempt, present or not: a
                            // whole group under a seg, the next element under a deg, and under a
                            // gdg whichever of those the gdg's own parent implies.
                            if (xmlSyntax.Name == "seg")
                            {
                                nDEG++;
                                nGD = 1;
                            }
                            else if (xmlSyntax.Name == "deg")
                            {
                                nGD++;

                            }
                            else if (xmlSyntax.Name == "gdg")
                            {
                                if (xmlSyntax.ParentNode.Name == "seg")
                                {
                                    nDEG++;
                                    nGD = 1;
                                }
                                else
                                {
                                    nGD++;
                                }
                            }
                        }

                        if (!bExists)
                        {
                            // An absent occurrence ends the repetition only for the last child of
                            // a seg or deg; otherwise all n attempts run, so an absent de with n=3
                            // that is not last inside a deg moves nGD on by three.
                            if (xmlSyntax.Name != "gdg" && xmlChildSyntax.NextSibling == null)
                            {
                                break;
                            }
                        }
                    }

                    // The container is attached after the first child that adds content; appending
                    // it again after later children keeps it in place, since nothing else is added
                    // to this parent meanwhile.
                    if (aElement.HasChildNodes)
                    {
                        xmlParentNode.AppendChild(aElement);
                    }
                }
            } // if it's a syntax element
            else if (xmlSyntax.Name == "de")
            {
                // parse attributes
                string sFormat = _GetAttr(xmlSyntax, "f");
                int nMin = _GetIntAttr(xmlSyntax, "a", 1);
                int nMax = _GetIntAttr(xmlSyntax, "b", int.MaxValue);
                // The same a, b and f rules as the XML direction, so a definition fails
                // identically in both directions.
                if (sFormat == null || nMin < 0 || nMax < 0 || nMin > nMax)
                {
                    throw new FinTransmogrifierException(FinTransmogrifierExceptionCode.BadSyntax);
                }

                // transmogrify the data element
                FinDataElement aChildData = aSegment[nDEG, nGD];
                // An empty slot emits nothing and is not an error here; whether a value is
                // required is enforced by the caller's m check.
                if (aChildData != null)
                {
                    // check size
                    if (aChildData.Length < nMin)
                    {
                        throw new FinTransmogrifierException(FinTransmogrifierExceptionCode.ElementTooShort, nDEG, nGD);
                    }

                    if (aChildData.Length > nMax)
                    {
                        throw new FinTransmogrifierException(FinTransmogrifierExceptionCode.ElementTooLong, nDEG, nGD);
                    }

                    // create and populate element
                    XmlElement xmlElement = _CreateElement(xmlParentNode, sTag);

                    // The value is formatted by the de's f; xml content is assigned as markup, so
                    // it appears as child nodes rather than escaped text.
                    string sData = _TransmogrifyElement(aChildData, sFormat);
                    if (sFormat == "xml")
                    {
                        xmlElement.InnerXml = sData;
                    }
                    else
                    {
                        xmlElement.InnerText = sData;
                    }

                    // append to parent
                    xmlParentNode.AppendChild(xmlElement);
                }
            }
            else
            {
                throw new FinTransmogrifierException(FinTransmogrifierExceptionCode.BadSyntax);
            }
        }

        #endregion

        // =========================================================================
        #region Utility Methods

        // -------------------------------------------------------------------------
        private string _GetAttr(XmlElement xmlElement, string sAttrName)
        {
            // Returns null only when the attribute is absent; a present but empty attribute
            // returns an empty string, and only _Init rejects an empty t.
            XmlAttribute xmlAttribute = xmlElement.Attributes[sAttrName];
            if (xmlAttribute != null)
            {
                return xmlAttribute.Value;
            }
            else
            {
                return null;
            }
        }

        // -------------------------------------------------------------------------
        private List<XmlElement> _GetChildElements(XmlElement xmlParent, string sName)
        {
            List<XmlElement> aList = new List<XmlElement>();
            // Only direct element children whose name matches exactly are collected, in document
            // order; text, comments and deeper descendants are ignored.
            foreach (XmlNode xmlNode in xmlParent.ChildNodes)
            {
                if (xmlNode is XmlElement && xmlNode.Name == sName)
                {
                    aList.Add((XmlElement)xmlNode);
                }
            }
            return aList;
        }

        // -------------------------------------------------------------------------
        private int _GetIntAttr(XmlElement xmlElement, string sAttrName, int nDefault)
        {
            XmlAttribute xmlAttribute = xmlElement.Attributes[sAttrName];
            int n;
            if (xmlAttribute != null)
            {
                try
                {
                    // An absent attribute gives the default; a present one must parse as an int,
                    // so an empty, non-numeric or out-of-range value becomes BadSyntax wrapping
                    // the parse exception.
                    n = int.Parse(xmlAttribute.Value);
                }
                catch (FormatException fe)
                {
                    throw new FinTransmogrifierException(FinTransmogrifierExceptionCode.BadSyntax, null, fe);
                }
                catch (OverflowException oe)
                {
                    throw new FinTransmogrifierException(FinTransmogrifierExceptionCode.BadSyntax, null, oe);
                }
            }
            else
            {
                return nDefault;
            }

            return n;
        }

        // -------------------------------------------------------------------------
        private XmlElement _CreateElement(XmlNode xmlRefNode, string sName)
        {
            // A node inside a document has an OwnerDocument; an XmlDocument has none, so the node
            // itself is used as the document, which lets the top-level Transmogrify write straight
            // into a new XmlDocument.
            XmlDocument xmlDoc = xmlRefNode.OwnerDocument;
            if (xmlDoc == null)
            {
                xmlDoc = (XmlDocument)xmlRefNode;
            }
            return xmlDoc.CreateElement(sName);
        }

        // -------------------------------------------------------------------------
        private FinDataElement _TransmogrifyElement(string sElementData, string sFormat)
        {
            FinDataElement aElement;
            try
            {
                // create the data element
                switch (sFormat)
                {
                    // The text-like formats store the string unchanged; the remaining formats
                    // parse it into typed values.
                    case "an":     // alphanumeric
                    case "id":
                    case "txt": // multiLinetext
                    case "dig":
                    case "ctr":
                    case "cur":
                    case "ccy":
                    case "uri":
                    case "code":
                    case "lang":
                    case "email":
                        aElement = new FinDataElement(sElementData);
                        break;

                    case "dta":
                        aElement = new FinDataElement(FinConvert.ToDta(sElementData, true));
                        break;
                    case "num":
                        // num and lnum use int.Parse and long.Parse, so a value beyond the type's
                        // range raises OverflowException, which is reported below as
                        // ElementFormat.
                        aElement = new FinDataElement(int.Parse(sElementData));
                        break;
                    case "lnum":
                        aElement = new FinDataElement(long.Parse(sElementData));
                        break;
                    case "wrt":  // Betrag
                    case "val":
                    case "float":
                        aElement = new FinDataElement(SwiftAmt.Parse(sElementData));
                        break;
                    case "bin":
                        // bin expects base64 text in the order and stores the decoded bytes.
                        aElement = new FinDataElement(Convert.FromBase64String(sElementData));
                        break;
                    case "xml":
                        XmlDocument xmlDoc = new XmlDocument();
                        // External resolution is disabled before parsing; the content must form
                        // one well-formed document with a single root, and it is stored as that
                        // document's serialized bytes.
                        xmlDoc.XmlResolver = null;
                        xmlDoc.LoadXml(sElementData);
                        aElement = new FinDataElement(_XmlDocumentToBytes(xmlDoc));
                        break;
                    case "jn":
                    case "yn":
                        bool bVal;
                        // Only the exact lowercase strings true and false are accepted; anything
                        // else, such as True or 1, is ElementFormat.
                        if (sElementData == "true")
                        {
                            bVal = true;
                        }
                        else if (sElementData == "false")
                        {
                            bVal = false;
                        }
                        else
                        {
                            throw new FinTransmogrifierException(FinTransmogrifierExceptionCode.ElementFormat);
                        }
                        aElement = new FinDataElement(bVal);
                        break;
                    case "dat": // Datum (JJJJMMTT)
                    case "vdat":
                        // Both dat and vdat parse with the YYYYMMDD date format.
                        aElement = new FinDataElement(SwiftDate.Parse(sElementData, SwiftDateFormat.SwiftDateYYYYMMDD));
                        break;
                    case "tim": // HHMM
                        aElement = new FinDataElement(SwiftTime.Parse(sElementData));
                        break;

                    default:
                        // An unknown f is reported as SyntaxElementFormatUnknown, a definition
                        // error rather than a data error, and the catches below do not wrap it.
                        throw new FinTransmogrifierException(FinTransmogrifierExceptionCode.SyntaxElementFormatUnknown);
                }
            }
            catch (FormatException fe)
            {
                // Failures of the three caught types become ElementFormat with the original as the
                // inner exception; other exception types, such as an XmlException from xml
                // content, propagate unchanged.
                throw new FinTransmogrifierException(FinTransmogrifierExceptionCode.ElementFormat, null, fe);
            }
            catch (OverflowException oe)
            {
                throw new FinTransmogrifierException(FinTransmogrifierExceptionCode.ElementFormat, null, oe);
            }
            catch (ArgumentOutOfRangeException aore)
            {
                throw new FinTransmogrifierException(FinTransmogrifierExceptionCode.ElementFormat, null, aore);
            }

            // and return it
            return aElement;
        }

        // -------------------------------------------------------------------------
        private string _TransmogrifyElement(FinDataElement de, string sFormat)
        {
            string sVal;
            try
            {
                // This switch mirrors the string-to-element switch case for case, so a value read
                // from XML under a given f is written back under the same f.
                switch (sFormat)
                {
                    case "an":
                    case "id":
                    case "txt": // multiLinetext
                    case "dig":
                    case "ctr":
                    case "cur":
                    case "ccy":
                    case "uri":
                    case "code":
                    case "lang":
                    case "email":
                        sVal = de.StringData;
                        break;
                    case "dta":
                        sVal = de.DtaData;
                        break;
                    case "num":
                        sVal = de.IntegerData.ToString();
                        break;
                    case "lnum":
                        sVal = de.LongIntegerData.ToString();
                        break;
                    case "wrt":
                    case "val":
                    case "float":
                        // Amounts are formatted with '.' as the decimal separator.
                        sVal = SwiftAmt.Format(de.DecimalData, '.', -1);
                        break;
                    case "bin":
                        // Only the element's slice of the byte array is encoded, starting at
                        // BinaryDataOffset for BinaryDataLength bytes.
                        sVal = Convert.ToBase64String(de.BinaryDataArray, de.BinaryDataOffset, de.BinaryDataLength);
                        break;
                    case "xml":
                        // The stored bytes are reparsed and only the root element's outer markup
                        // is returned, so anything outside the root, such as a declaration written
                        // by Save, is dropped.
                        sVal = _BytesToXmlDocument(de.BinaryDataArray, de.BinaryDataOffset, de.BinaryDataLength).DocumentElement.OuterXml;
                        break;
                    case "jn":
                    case "yn":
                        // Booleans come back as the same lowercase words the parser accepts, so
                        // values round-trip.
                        sVal = de.BoolData ? "true" : "false";
                        break;
                    case "dat":
                    case "vdat":
                        sVal = de.DateData.ToString(SwiftDateFormat.SwiftDateYYYYMMDD);
                        break;
                    case "tim":
                        sVal = de.TimeData.ToString(true);
                        break;

                    default:
                        throw new FinTransmogrifierException(FinTransmogrifierExceptionCode.SyntaxElementFormatUnknown);
                }
            }
            catch (FormatException fe)
            {
                throw new FinTransmogrifierException(FinTransmogrifierExceptionCode.ElementFormat, null, fe);
            }
            catch (OverflowException oe)
            {
                throw new FinTransmogrifierException(FinTransmogrifierExceptionCode.ElementFormat, null, oe);
            }
            catch (ArgumentOutOfRangeException aore)
            {
                throw new FinTransmogrifierException(FinTransmogrifierExceptionCode.ElementFormat, null, aore);
            }

            // and return it
            return sVal;
        }

        // -------------------------------------------------------------------------
        private byte[] _XmlDocumentToBytes(XmlDocument aXmlDocument)
        {
            byte[] aData = null;
            // The 4000-byte capacity is only a starting size; the stream grows as needed, and
            // ToArray returns just the bytes written.
            using (MemoryStream mstream = new MemoryStream(4000))
            {
                aXmlDocument.Save(mstream);
                mstream.Flush();
                aData = mstream.ToArray();
            }
            return aData;
        }

        // -------------------------------------------------------------------------
        private XmlDocument _BytesToXmlDocument(byte[] vb, int nOffset, int nLength)
        {
            XmlDocument aXmlDocument = new XmlDocument();
            aXmlDocument.XmlResolver = null;
            // The stream covers only the given slice of the array, and external resolution is
            // disabled before loading.
            using (MemoryStream mstream = new MemoryStream(vb, nOffset, nLength))
            {
                aXmlDocument.Load(mstream);
            }
            return aXmlDocument;
        }

        #endregion
    }


    // =========================================================================
    public class FinTransmogrifierException : Exception
    {
        #region M

        // -------------------------------------------------------------------------
        FinTransmogrifierExceptionCode m_nCode;
        /// <summary>
        /// DEG and GD stay 0 unless the position constructor is used, so errors raised without a
        /// position print as 0,0.
        /// </summary>
        int m_nDEG;
        int m_nGD;

        #endregion

        // =========================================================================
        #region M.M

        // -------------------------------------------------------------------------
        public FinTransmogrifierException(FinTransmogrifierExceptionCode nCode)
            : base()
        {
            m_nCode = nCode;
        }

        // -------------------------------------------------------------------------
        public FinTransmogrifierException(FinTransmogrifierExceptionCode nCode, int nDEG, int nGD)
            : base()
        {
            m_nCode = nCode;
            m_nDEG = nDEG;
            m_nGD = nGD;
        }

        // -------------------------------------------------------------------------
        public FinTransmogrifierException(FinTransmogrifierExceptionCode nCode, string sMessage)
            : base(sMessage)
        {
            m_nCode = nCode;
        }

        // -------------------------------------------------------------------------
        public FinTransmogrifierException(FinTransmogrifierExceptionCode nCode, string sMessage, Exception aInnerException)
            : base(sMessage, aInnerException)
        {
            // Callers in this file pass a null message, so the base Exception supplies its default
            // message text.
            m_nCode = nCode;
        }

        #endregion

        // =========================================================================
        #region Properties

        // -------------------------------------------------------------------------
        public FinTransmogrifierExceptionCode Code
        {
            get { return m_nCode; }
        }

        // -------------------------------------------------------------------------
        public int DEG
        {
            get { return m_nDEG; }
        }

        // -------------------------------------------------------------------------
        public int GD
        {
            get { return m_nGD; }
        }

        #endregion

        // =========================================================================
        #region Methods

        // -------------------------------------------------------------------------
        public override string ToString()
        {
            // Combines the code, the position and the base exception text, which includes any
            // inner exception; for example, TooFewElements at group 3, element 1 prints DEG,GD:
            // 3,1.
            StringBuilder aBuilder = new StringBuilder(1000);
            aBuilder.Append("FinTransmogrifierException\r\n");

            aBuilder.Append("FinTransmogrifierExceptionCode: ");
            aBuilder.Append(m_nCode.ToString());
            aBuilder.Append("\r\n");

            aBuilder.Append(string.Format("DEG,GD: {0},{1}\r\n", m_nDEG, m_nGD));
            aBuilder.Append("\r\n");

            aBuilder.Append(base.ToString());

            return aBuilder.ToString();
        }

        #endregion
    }


    // =========================================================================
    /// <summary>
    ///   Provides an object for searching for related transmogrifiers. <br />
    /// </summary>
    public class FinTransmogrifierRepository
    {
        #region M

        // -------------------------------------------------------------------------
        private Dictionary<string, FinTransmogrifier> m_aSegmentTagMap = new Dictionary<string, FinTransmogrifier>();
        /// <summary>
        /// Both maps hold the same transmogrifier instances, one keyed by segment tag and one by
        /// type followed by a three-digit version.
        /// </summary>
        private Dictionary<string, FinTransmogrifier> m_aSegmentIDMap = new Dictionary<string, FinTransmogrifier>();

        #endregion

        // =========================================================================
        #region M.M

        // -------------------------------------------------------------------------
        public FinTransmogrifierRepository()
        {
        }

        #endregion

        // =========================================================================
        #region Methods

        // -------------------------------------------------------------------------
        public void Load(string sFilename)
        {
            if (sFilename == null) throw new ArgumentNullException();

            // The file stream is disposed after parsing; the root element is only a container, and
            // each of its element children is one seg definition.
            using (Stream aFS = File.OpenRead(sFilename))
            {
                XmlDocument aXmlDocument = new XmlDocument();
                aXmlDocument.Load(aFS);
                _AddSyntaxFile(aXmlDocument);
            }
        }

        // -------------------------------------------------------------------------
        public void Load(Stream aStream)
        {
            if (aStream == null) throw new ArgumentNullException();

            XmlDocument aXmlDocument = new XmlDocument();
            // The caller keeps ownership of the stream, which is read here but not closed.
            aXmlDocument.Load(aStream);
            _AddSyntaxFile(aXmlDocument);
        }

        // -------------------------------------------------------------------------
        public void Add(XmlElement xmlSyntax)
        {
            // Constructing the transmogrifier validates the definition, so an invalid one throws
            // before either map changes.
            FinTransmogrifier aTransmogrifier = new FinTransmogrifier(xmlSyntax);
            string sSegmentID = _BuildSegmentID(aTransmogrifier.SegmentType, aTransmogrifier.SegmentVersion);

            // Dictionary.Add throws ArgumentException when a tag or a type-plus-version is already
            // registered.
            m_aSegmentTagMap.Add(aTransmogrifier.SegmentTag, aTransmogrifier);
            m_aSegmentIDMap.Add(sSegmentID, aTransmogrifier);
        }

        // -------------------------------------------------------------------------
        public ICollection Transmogrifiers
        {
            // Returns the tag map's live value collection, so definitions added later appear in
            // it.
            get { return m_aSegmentTagMap.Values; }
        }

        // -------------------------------------------------------------------------
        /// <summary>
        ///   Find a transmogrifier by segment type and version.
        /// </summary>
        /// <param name="sSegmentType">The segment type, for example HKTAN.</param>
        /// <param name="nSegmentVersion">The verison number, commonly three digits.</param>
        /// <returns>The transmogrifier, if one is referenced in the list, otherwise null.</returns>
        public FinTransmogrifier FindTransmogrifier(string sSegmentType, int nSegmentVersion)
        {
            // The key is built exactly as Add builds it, so type HKTAN with version 6 looks up
            // HKTAN006.
            string sSegmentID = _BuildSegmentID(sSegmentType, nSegmentVersion);

            FinTransmogrifier aTransmogrifier;
            if (m_aSegmentIDMap.TryGetValue(sSegmentID, out aTransmogrifier))
            {
                return aTransmogrifier;
            }
            else
            {
                return null;
            }
        }

        // -------------------------------------------------------------------------
        /// <summary>
        ///   Find a transmogrifier by segment order tag.
        /// </summary>
        /// <param name="sSegmentTag">An order tag such as HKTAN_2_Req.</param>
        /// <returns>The transmogrifier, if one is referenced in the list, otherwise null.</returns>
        public FinTransmogrifier FindTransmogrifier(string sSegmentTag)
        {
            FinTransmogrifier aTransmogrifier;
            // Tag lookup is exact and case-sensitive; a null tag makes TryGetValue throw
            // ArgumentNullException.
            if (m_aSegmentTagMap.TryGetValue(sSegmentTag, out aTransmogrifier))
            {
                return aTransmogrifier;
            }
            else
            {
                return null;
            }
        }

        // -------------------------------------------------------------------------
        /// <summary>
        ///   Find a segment transmogrifier by segment name, such as HIKOM.
        /// </summary>
        /// <param name="sOrderTag">The segment name, such as HKTAN or HKSAL.</param>
        /// <returns>The segment type, such as HKTAN for HKTAN_Req, or null.</returns>
        public string FindSegmentType(string sOrderTag)
        {
            if (sOrderTag == null) throw new ArgumentNullException();

            // With the underscore appended, HKTAN matches tags like HKTAN_Req or HKTAN_2_Req but
            // not HKTANX_Req; dictionary enumeration order is not defined, so if several request
            // tags match, which type is returned is unspecified.
            sOrderTag += "_";

            foreach (FinTransmogrifier aTransmogrifier in m_aSegmentTagMap.Values)
            {
                string sSegmentTag = aTransmogrifier.SegmentTag;

                if (sSegmentTag.StartsWith(sOrderTag) && sSegmentTag.EndsWith("_Req"))
                {
                    return aTransmogrifier.SegmentType;
                }
            }
            return null;
        }

        // -------------------------------------------------------------------------
        public FinSegment Transmogrify(XmlElement xmlOrder)
        {
            if (xmlOrder == null) throw new ArgumentNullException();

            string sOrderTag = xmlOrder.Name;
            // The order element's name must equal a registered tag exactly; the shorter-name
            // prefix match accepted by FinTransmogrifier.Transmogrify does not help this lookup.
            FinTransmogrifier aTransmogrifier = this.FindTransmogrifier(sOrderTag);
            if (aTransmogrifier == null)
            {
                // An unknown tag, or an unknown type and version in the overloads below, raises
                // InvalidOperationException instead of returning null.
                throw new InvalidOperationException();
            }

            return aTransmogrifier.Transmogrify(xmlOrder);
        }

        // -------------------------------------------------------------------------
        public XmlDocument Transmogrify(FinSegment aSegment)
        {
            if (aSegment == null) throw new ArgumentNullException();

            // The segment's own type and version select the transmogrifier, so that
            // transmogrifier's mismatch check always passes here.
            FinTransmogrifier aTransmogrifier = this.FindTransmogrifier(aSegment.Type, aSegment.Version);
            if (aTransmogrifier == null)
            {
                throw new InvalidOperationException();
            }

            return aTransmogrifier.Transmogrify(aSegment);
        }

        // -------------------------------------------------------------------------
        public void Transmogrify(FinSegment aSegment, XmlNode xmlParentNode)
        {
            if (aSegment == null || xmlParentNode == null) throw new ArgumentNullException();

            FinTransmogrifier aTransmogrifier = this.FindTransmogrifier(aSegment.Type, aSegment.Version);
            if (aTransmogrifier == null)
            {
                throw new InvalidOperationException();
            }

            aTransmogrifier.Transmogrify(aSegment, xmlParentNode);
        }

        #endregion

        // =========================================================================
        #region Private Methods

        // -------------------------------------------------------------------------
        private void _AddSyntaxFile(XmlDocument xmlSyntaxFile)
        {
            // Non-element children such as comments are skipped; each element goes through Add, so
            // one invalid or duplicate definition stops loading and leaves the earlier ones
            // registered.
            foreach (XmlNode xmlNode in xmlSyntaxFile.DocumentElement.ChildNodes)
            {
                if (xmlNode is XmlElement)
                {
                    this.Add((XmlElement)xmlNode);
                }
            }
        }

        // -------------------------------------------------------------------------
        private string _BuildSegmentID(string sSegmentType, int nSegmentVersion)
        {
            // The version is zero-padded to three digits, so type HKSAL with version 7 gives
            // HKSAL007; _Init limits versions to 999, so the suffix never exceeds three digits.
            return string.Format("{0}{1:D3}", sSegmentType, nSegmentVersion);
        }

        #endregion
    }
}
