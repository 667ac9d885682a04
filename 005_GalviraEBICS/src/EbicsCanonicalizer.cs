using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Galvira.EBICS
{
    // https://files.developer-europe.com/dokumente/Standards_EBICS/2019-01-15-EBICS_V3.0_ProtocolSpecification_V23_final.pdf - page 107

    // Additional discussion on canonicalization #2 (page 168).

    /// <summary>
    /// <p>Canonicalizer class for XML.</p>
    /// <p>Note: The canonicalization is a simplified form. Processing instructions and comments are not processed. Parts outside an enveloped node are not considered. CR/LF pairs and single CR characters within text are converted to LF. <code>CDATA</code> sections are not written.</p>
    /// <p>The purpose of this class is:</p>
    /// <ul>
    /// <li>to simplify the usage away from the <code>System.Xml.XmlDsigC14NTransform</code> and <code>System.Security.Cryptography.Xml.CryptoConfig</code> classes.</li>
    /// <li>to not depend on a certain operating system.</li>
    /// </ul>
    /// </summary>
    public static class EbicsCanonicalizer
    {
        /// <summary>
        /// Canonicalize the given XML node list and return the result as object.
        /// </summary>
        /// <param name="aNodeList">Node list.</param>
        /// <returns>Resulting canonicalized XML in object.</returns>
        public static EbicsDataBuffer CanonicalXml(XmlNodeList aNodeList)
        {
            if (aNodeList == null)
            {
                throw new ArgumentNullException();
            }
            EbicsDataBuffer dBuffer = new EbicsDataBuffer();

            foreach (XmlNode xmlNode in aNodeList)
            {
                // Every node must be an element; another node type makes the cast throw.
                _WriteXmlElement(dBuffer, (XmlElement)xmlNode);
            }

            return dBuffer;
        }

        /// <summary>
        /// Canonicalize the given XML node and return the result as object.
        /// </summary>
        /// <param name="xmlNode">XML node.</param>
        /// <returns>Resulting canonicalized XML in object.</returns>
        public static EbicsDataBuffer CanonicalXml(XmlNode xmlNode)
        {
            if (xmlNode == null)
            {
                throw new ArgumentNullException();
            }
            EbicsDataBuffer dBuffer = new EbicsDataBuffer();
            _WriteXmlElement(dBuffer, (XmlElement)xmlNode);
            return dBuffer;
        }

        private static void _WriteXmlElement(EbicsDataBuffer dBuffer, XmlElement xmlElement)
        {
            // The capacity is only an initial size; the stream grows for larger elements.
            MemoryStream aMemoryStream = new MemoryStream(10000);
            StreamWriter aStreamWriter = new StreamWriter(aMemoryStream);
            _WriteCanonicalXml(aStreamWriter, xmlElement, true);
            // Flush before ToArray, otherwise buffered characters would be missing from the bytes.
            aStreamWriter.Flush();

            byte[] vBytes = aMemoryStream.ToArray();
            dBuffer.AppendByteArray(vBytes);

            aStreamWriter.Dispose();
        }

        private static void _WriteCanonicalXml(TextWriter aWriter, XmlElement xmlElement, bool fRoot)
        {
            // Separate out namespace and attribute collections.
            List<XmlAttribute> vNamespaces = new List<XmlAttribute>();
            List<XmlAttribute> vAttributes = new List<XmlAttribute>();

            foreach (XmlAttribute xmlAttribute in xmlElement.Attributes)
            {
                if (_IsNamespaceAttribute(xmlAttribute))
                {
                    // Namespace declarations and plain attributes are kept apart because all
                    // namespaces are written before any attribute.
                    vNamespaces.Add((XmlAttribute)xmlAttribute.CloneNode(true));
                }
                else
                {
                    vAttributes.Add((XmlAttribute)xmlAttribute.CloneNode(true));
                }
            }

            // Special processing for root element.
            if (fRoot)
            {
                // Gather namespace attributes from all ancestor elements.
                for (XmlNode parent = xmlElement.ParentNode; parent != null && parent.NodeType == XmlNodeType.Element; parent = parent.ParentNode)
                {
                    foreach (XmlAttribute xmlAttribute in parent.Attributes)
                    {
                        // Nearer declarations win: an ancestor's prefix is skipped once the
                        // element or a closer ancestor declared it.
                        if (_IsNamespaceAttribute(xmlAttribute) && !_ContainsNamespaceAttribute(vNamespaces, xmlAttribute))
                        {
                            vNamespaces.Add((XmlAttribute)xmlAttribute.CloneNode(true));
                        }
                    }
                }

                // Add default namespace to root element if there is one.
                {
                    // Writes the default namespace in scope even when no element declares it as an
                    // attribute, so the subtree keeps its namespace.
                    string sNamespace = xmlElement.GetNamespaceOfPrefix(string.Empty);
                    if (!string.IsNullOrEmpty(sNamespace))
                    {
                        XmlAttribute xmlAttribute = xmlElement.OwnerDocument.CreateAttribute("xmlns");
                        xmlAttribute.Value = sNamespace;
                        if (!_ContainsNamespaceAttribute(vNamespaces, xmlAttribute))
                        {
                            vNamespaces.Add(xmlAttribute);
                        }
                    }
                }
            }

            // Both collections need to be sorted.
            vNamespaces.Sort(0, vNamespaces.Count, new NamespaceComparer());
            vAttributes.Sort(0, vAttributes.Count, new AttributeComparer());

            // Write element start tag, namespaces and attributes.
            aWriter.Write('<');
            aWriter.Write(xmlElement.Name);

            if (vNamespaces.Count > 0 || vAttributes.Count > 0)
            {
                // Namespaces come first.
                foreach (XmlAttribute xmlNamespace in vNamespaces)
                {
                    _WriteXmlAttribute(aWriter, xmlNamespace);
                }
                // Normal attributes come second.
                foreach (XmlAttribute xmlAttribute in vAttributes)
                {
                    _WriteXmlAttribute(aWriter, xmlAttribute);
                }
            }

            aWriter.Write('>');

            foreach (XmlNode xmlNode in xmlElement.ChildNodes)
            {
                switch (xmlNode.NodeType)
                {
                    case XmlNodeType.Element:
                        _WriteCanonicalXml(aWriter, (XmlElement)xmlNode, false);
                        break;

                    // Comments, processing instructions and CDATA fall through and are not
                    // written.
                    case XmlNodeType.Text:
                    case XmlNodeType.Whitespace:
                    case XmlNodeType.SignificantWhitespace:
                        _WriteXmlText(aWriter, xmlNode.Value);
                        break;
                }
            }

            // Write end tag.
            aWriter.Write('<');
            aWriter.Write('/');
            aWriter.Write(xmlElement.Name);
            aWriter.Write('>');
        }

        private static bool _IsNamespaceAttribute(XmlAttribute xmlAttribute)
        {
            // Decided by qualified name, so only xmlns and xmlns: prefixes count as namespace
            // declarations.
            string sAttrName = xmlAttribute.Name;
            return sAttrName.StartsWith("xmlns:") || sAttrName == "xmlns";
        }

        private static bool _ContainsNamespaceAttribute(List<XmlAttribute> vAttributes, XmlAttribute xmlAttribute)
        {
            foreach (XmlAttribute xmlNamespace in vAttributes)
            {
                // Compared by the full name, e.g. xmlns:ds, so the same prefix bound to another
                // URI still counts as present.
                if (xmlNamespace.Name == xmlAttribute.Name)
                {
                    return true;
                }
            }
            return false;
        }

        private static void _WriteXmlAttribute(TextWriter aWriter, XmlAttribute xmlAttr)
        {
            aWriter.Write(' ');
            aWriter.Write(xmlAttr.Name);
            aWriter.Write('=');
            aWriter.Write('"');
            _WriteXmlText(aWriter, xmlAttr.Value);
            aWriter.Write('"');
        }

        // Called for data that shall be encoded to canonical XML string.
        // http://www.w3.org/TR/2001/REC-xml-c14n-20010315#ParamCanonicalization
        // & -> &amp;
        // < -> &lt;
        // " -> &quot;
        // > -> &gt;
        // \r\n -> \n
        private static void _WriteXmlText(TextWriter aWriter, string sText)
        {
            if (sText == null)
            {
                return;
            }
            int nSize = sText.Length;
            for (int i = 0; i < nSize; i++)
            {
                char ch = sText[i];
                switch (ch)
                {
                    case '&':
                        aWriter.Write("&amp;");
                        break;

                    case '<':
                        aWriter.Write("&lt;");
                        break;

                    case '"':
                        aWriter.Write("&quot;");
                        break;

                    case '>':
                        aWriter.Write("&gt;");
                        break;

                    case '\r':
                        // For \r\n the \r is dropped and the \n that follows is written by the
                        // default case; a lone \r becomes \n.
                        if (i + 1 != nSize && sText[i + 1] == '\n')
                        {
                            // Ignore.
                            continue;
                        }
                        aWriter.Write('\n');
                        break;

                    default:
                        aWriter.Write(ch);
                        break;
                }
            }//for i
        }

        private class NamespaceComparer : IComparer<XmlAttribute>
        {
            int IComparer<XmlAttribute>.Compare(XmlAttribute xmlAttrX, XmlAttribute xmlAttrY)
            {
                if (xmlAttrX == null || xmlAttrY == null)
                {
                    throw new ArgumentException();
                }
                // The default namespace declaration sorts first; prefixed ones follow ordinally by
                // prefix.
                bool fXmlns_X = (xmlAttrX.Name == "xmlns");
                bool fXmlns_Y = (xmlAttrY.Name == "xmlns");
                // xmlns always comes before other namespaces, even if one has no name.
                if (fXmlns_X && fXmlns_Y)
                {
                    return 0;
                }
                if (fXmlns_X)
                {
                    return -1;
                }
                if (fXmlns_Y)
                {
                    return 1;
                }
                return string.CompareOrdinal(xmlAttrX.LocalName, xmlAttrY.LocalName);
            }
        }

        private class AttributeComparer : IComparer<XmlAttribute>
        {
            int IComparer<XmlAttribute>.Compare(XmlAttribute xmlAttrX, XmlAttribute xmlAttrY)
            {
                if (xmlAttrX == null || xmlAttrY == null)
                {
                    throw new ArgumentException();
                }
                // Attributes sort by namespace URI first, then by local name, so unqualified
                // attributes with an empty URI come first.
                int nResult = string.CompareOrdinal(xmlAttrX.NamespaceURI, xmlAttrY.NamespaceURI);
                if (nResult != 0)
                {
                    return nResult;
                }
                return string.CompareOrdinal(xmlAttrX.LocalName, xmlAttrY.LocalName);
            }
        }
    }
}
