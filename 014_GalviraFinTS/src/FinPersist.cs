using System;
using System.IO;
using System.Xml;

using Galvira.Swift;

namespace Galvira.FinTS
{
    /// <summary>
    /// Provides common methods for (de)serializing an object into/from XML.
    /// This contains all the common code for generating and parsing XML documents.
    /// If you need to define your own XML persistence, derive from this class and
    /// add them to your child class.
    /// </summary>
    public abstract class FinPersist
    {
    // Members:
        private string   m_sXmlRootTag;

    // Abstract methods:

        /// <summary>
        /// Serializes an object.
        /// </summary>
        /// <param name="aXmlWriter">The XML stream represented as an XmlWriter.</param>
        public abstract void WriteXml(XmlWriter aXmlWriter);

        /// <summary>
        /// Deserializes an object.
        /// </summary>
        /// <param name="aXmlReader">The XML stream represented as an XmlReader.</param>
        public abstract void ReadXml(XmlReader aXmlReader);

    // Constructor:

        protected FinPersist()
        {
            // GetType gives the runtime subclass, so the default root tag is the derived class
            // name, not FinPersist.
            m_sXmlRootTag = this.GetType().Name;
        }

        protected FinPersist(string sXmlRootTag)
        {
            m_sXmlRootTag = sXmlRootTag;
        }

    // Properties:

        /// <summary>
        /// The root tag name of the generated XML document. Default is the class name.
        /// </summary>
        public string RootTag
        {
            get
            {
                return m_sXmlRootTag;
            }
        }

    // Methods:

        /// <summary>
        /// Saves the serialized object to the specified file.
        /// </summary>
        public void SaveAs(string sFilename)
        {
            if (sFilename == null)
            {
                throw new ArgumentNullException();
            }

            // An empty file name is rejected here as out of range, ahead of the FileStream
            // constructor.
            if (sFilename == "")
            {
                throw new ArgumentOutOfRangeException();
            }

            // FileMode.Create truncates an existing file, and FileShare.None blocks other readers
            // while writing.
            using (FileStream aStream = new FileStream(sFilename,FileMode.Create,FileAccess.Write,FileShare.None))
            {
                Write(aStream);
            }
        }

        /// <summary>
        /// Loads the serialized object from the specified file.
        /// </summary>
        public void Load(string sFilename)
        {
            if (sFilename == null)
            {
                throw new ArgumentNullException();
            }

            if (sFilename == "")
            {
                throw new ArgumentOutOfRangeException();
            }

            using (FileStream aStream = new FileStream(sFilename,FileMode.Open,FileAccess.Read,FileShare.Read))
            {
                Read(aStream);
            }
        }

        /// <summary>
        /// Saves the serialized object to the specified stream.
        /// </summary>
        public void Write(Stream aStream)
        {
            if (aStream == null)
            {
                throw new ArgumentNullException();
            }

            // Checked up front so an unwritable stream fails before any XML writer is created.
            if (!aStream.CanWrite)
            {
                throw new NotSupportedException();
            }

            // The writer is flushed but not disposed, so the caller's stream stays open.
            XmlWriter aXmlWriter = XmlWriter.Create(aStream);
            WriteXmlDocument(aXmlWriter);
        }

        /// <summary>
        /// Loads the serialized object from the specified stream.
        /// </summary>
        public void Read(Stream aStream)
        {
            if (aStream == null)
            {
                throw new ArgumentNullException();
            }

            if (!aStream.CanRead)
            {
                throw new NotSupportedException();
            }

            // Comments, processing instructions and whitespace are skipped, because the ReadXml
            // implementations expect elements in exact order without other nodes between them.
            XmlReaderSettings aXmlSettings = new XmlReaderSettings();
            aXmlSettings.IgnoreComments = true;
            aXmlSettings.IgnoreProcessingInstructions = true;
            aXmlSettings.IgnoreWhitespace = true;
            XmlReader aXmlReader = XmlReader.Create(aStream, aXmlSettings);
            ReadXmlDocument(aXmlReader);
        }

        /// <summary>
        /// Returns the serialized object as a well-formed XML document string using the default root element.
        /// </summary>
        /// <returns>The object data in XML format.</returns>
        public string SaveXml()
        {
            return SaveXml(m_sXmlRootTag);
        }

        /// <summary>
        /// Returns the serialized object as a well-formed XML document string using the specified root element.
        /// </summary>
        /// <param name="sRootTag">The tag name of the root element.</param>
        /// <returns>The object data in XML format.</returns>
        public string SaveXml(string sRootTag)
        {
            StringWriter aStringWriter = new StringWriter();

            XmlWriter aXmlWriter = XmlWriter.Create(aStringWriter);
            WriteXmlDocument(aXmlWriter,sRootTag);
            // Both flushes are needed before ToString, or buffered output may be missing from the
            // result.
            aXmlWriter.Flush();
            aStringWriter.Flush();

            return aStringWriter.ToString();
        }

        /// <summary>
        /// Initializes the serialized object with a well-formed XML document string.
        /// </summary>
        /// <param name="sXml">The object data in XML format obtained from SaveXml.</param>
        public void LoadXml(string sXml)
        {
            if (sXml == null)
            {
                throw new ArgumentNullException();
            }

            StringReader aStringReader = new StringReader(sXml);

            XmlReaderSettings aXmlSettings = new XmlReaderSettings();
            aXmlSettings.IgnoreComments = true;
            aXmlSettings.IgnoreProcessingInstructions = true;
            aXmlSettings.IgnoreWhitespace = true;
            // Settings must match Read(Stream) so both paths parse the same documents.
            XmlReader aXmlReader = XmlReader.Create(aStringReader, aXmlSettings);
            ReadXmlDocument(aXmlReader);
        }

        /// <summary>
        /// Creates and returns an serialized object as an XmlDocument.
        /// </summary>
        /// <param name="sRootTag">The tag name of the root element.</param>
        /// <returns>A complete new XmlDocument.</returns>
        public XmlDocument ToXml(string sRootTag)
        {
            // Goes through a string so the document is built the same way as SaveXml.
            string     sXml = SaveXml(sRootTag);

            XmlDocument aXmlDocument = new XmlDocument();
            aXmlDocument.LoadXml(sXml);

            return aXmlDocument;
        }

    // Default XML DOM (de)serialization:

        /// <summary>
        /// Writes the object into the specified XmlWriter as a complete XML document. Default root name is the child class name.
        /// </summary>
        public void WriteXmlDocument(XmlWriter aXmlWriter)
        {
            WriteXmlDocument(aXmlWriter,m_sXmlRootTag);
        }

        /// <summary>
        /// Writes the object into the specified XmlWriter as a complete XML document, optionally specifying the root element tag name.
        /// </summary>
        public void WriteXmlDocument(XmlWriter aXmlWriter,string sRootTag)
        {
            aXmlWriter.WriteStartDocument();
            aXmlWriter.WriteStartElement(sRootTag);
            WriteXml(aXmlWriter);
            aXmlWriter.WriteEndElement();
            aXmlWriter.WriteEndDocument();
            aXmlWriter.Flush();
        }

        /// <summary>
        /// Reads the object from the specified XmlReader as a complete XML document, and returns the root tag name found.
        /// </summary>
        public string ReadXmlDocument(XmlReader aXmlReader)
        {
            // MoveToContent skips the XML declaration so LocalName is the root element's name; the
            // root name is returned and not checked against RootTag.
            aXmlReader.MoveToContent();
            string sRootTag = aXmlReader.LocalName;
            bool fEmptyRoot = aXmlReader.IsEmptyElement;
            aXmlReader.ReadStartElement();
            ReadXml(aXmlReader);
            if (!fEmptyRoot) aXmlReader.ReadEndElement();
            return sRootTag;
        }

        /// <summary>
        /// Writes a string element if it isn't null.
        /// </summary>
        protected void WriteXmlElement(XmlWriter aXmlWriter, string sTag, string sValue)
        {
            if (sValue != null)
            {
                aXmlWriter.WriteElementString(sTag, sValue);
            }
        }

        /// <summary>
        /// Writes an integer element if there is a non-zero value.
        /// </summary>
        protected void WriteXmlElementInt(XmlWriter aXmlWriter, string sTag, int nValue)
        {
            // Zero is not written, and ReadXmlElementInt returns zero for a missing element, so
            // zero survives a round trip.
            if (nValue != 0)
            {
                WriteXmlElement(aXmlWriter,sTag,nValue.ToString());
            }
        }

        /// <summary>
        /// Writes a boolean element.
        /// </summary>
        protected void WriteXmlElementBool(XmlWriter aXmlWriter, string sTag, bool fValue)
        {
            // Always written, even when false.
            WriteXmlElement(aXmlWriter,sTag,XmlConvert.ToString(fValue));    // "true" or "false"
        }

        /// <summary>
        /// Writes a SWIFT date element if it isn't null.
        /// </summary>
        protected void WriteXmlElementDate(XmlWriter aXmlWriter, string sTag, SwiftDate tDate)
        {
            if (!tDate.IsNull)
            {
                WriteXmlElement(aXmlWriter,sTag,tDate.ToString());
            }
        }

        /// <summary>
        /// Writes a SWIFT time element if it isn't null.
        /// </summary>
        protected void WriteXmlElementTime(XmlWriter aXmlWriter, string sTag, SwiftTime tTime)
        {
            if (!tTime.IsNull)
            {
                WriteXmlElement(aXmlWriter,sTag,tTime.ToString());
            }
        }

        /// <summary>
        /// Writes a SWIFT amount element if it isn't null.
        /// </summary>
        protected void WriteXmlElementAmt(XmlWriter aXmlWriter, string sTag, SwiftAmt tAmt)
        {
            if (!tAmt.IsNull)
            {
                aXmlWriter.WriteStartElement(sTag);
                    WriteXmlElement(aXmlWriter, "Currency", tAmt.Currency);
                    // SwiftAmt.Format is used for the value, so ReadXmlElementAmt can read it back
                    // through the SwiftAmt constructor.
                    WriteXmlElement(aXmlWriter, "Value", SwiftAmt.Format(tAmt.Value));
                aXmlWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes an account element if it isn't null.
        /// </summary>
        protected void WriteXmlElementAcct(XmlWriter aXmlWriter, string sTag, FinAcct aAcct)
        {
            if (aAcct != null)
            {
                aXmlWriter.WriteStartElement(sTag);
                aAcct.WriteXml(aXmlWriter);
                aXmlWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes a segment element if it isn't null.
        /// </summary>
        protected void WriteXmlElementSegment(XmlWriter aXmlWriter, string sTag, FinSegment aSegment)
        {
            if (aSegment != null)
            {
                // The segment is stored as Base64 of its protocol bytes because that encoding may
                // contain bytes not allowed in XML text.
                FinSegmentBuffer aSegmentBuffer = aSegment.GenerateBytes();
                string sBase64 = Convert.ToBase64String(aSegmentBuffer.Bytes, aSegmentBuffer.Offset, aSegmentBuffer.Length);
                WriteXmlElement(aXmlWriter,sTag,sBase64);
            }
        }

        /// <summary>
        /// Reads a string element if it exactly matches sTag.
        /// </summary>
        protected string ReadXmlElement(XmlReader aXmlReader, string sTag)
        {
            string sData = null;

            // Elements are optional and positional: if the next element has another name, nothing
            // is consumed and null is returned.
            if (aXmlReader.IsStartElement(sTag))
            {
                sData = aXmlReader.ReadElementContentAsString();
            }

            return sData;
        }

        /// <summary>
        /// Reads an integer element if it exactly matches sTag.
        /// </summary>
        protected int ReadXmlElementInt(XmlReader aXmlReader, string sTag)
        {
            // A missing or unparsable value reads as 0.
            return FinUtil.TryParseInt32(ReadXmlElement(aXmlReader, sTag),0);
        }

        /// <summary>
        /// Reads a boolean element if it exactly matches sTag.
        /// </summary>
        protected bool ReadXmlElementBool(XmlReader aXmlReader, string sTag)
        {
            string sData = ReadXmlElement(aXmlReader, sTag);

            bool fData = false;
            if (!string.IsNullOrEmpty(sData))
            {
                // XmlConvert accepts only XML boolean forms; other text throws rather than reading
                // as false.
                fData = XmlConvert.ToBoolean(sData);
            }

            return fData;
        }

        /// <summary>
        /// Reads a SWIFT date element if it exactly matches sTag.
        /// </summary>
        protected SwiftDate ReadXmlElementDate(XmlReader aXmlReader, string sTag)
        {
            string sData = ReadXmlElement(aXmlReader, sTag);

            SwiftDate tData = SwiftDate.NullDate;

            if (!string.IsNullOrEmpty(sData))
            {
                tData = SwiftDate.TryParse(sData);
            }

            return tData;
        }

        /// <summary>
        /// Reads a SWIFT time element if it exactly matches sTag.
        /// </summary>
        protected SwiftTime ReadXmlElementTime(XmlReader aXmlReader, string sTag)
        {
            string sData = ReadXmlElement(aXmlReader, sTag);

            SwiftTime tData = SwiftTime.NullTime;

            if (!string.IsNullOrEmpty(sData))
            {
                tData = SwiftTime.TryParse(sData);
            }

            return tData;
        }

        /// <summary>
        /// Reads a SWIFT amount element if it exactly matches sTag.
        /// </summary>
        protected SwiftAmt ReadXmlElementAmt(XmlReader aXmlReader, string sTag)
        {
            SwiftAmt tData = SwiftAmt.NullAmt;

            if (aXmlReader.IsStartElement(sTag))
            {
                // An empty element has no end tag, so ReadStartElement/ReadEndElement would fail;
                // Skip consumes it and the null amount stays.
                if (aXmlReader.IsEmptyElement)
                {
                    aXmlReader.Skip();
                }
                else
                {
                    aXmlReader.ReadStartElement();
                    // Currency has to come before Value, as written by WriteXmlElementAmt.
                    string sCurrency = ReadXmlElement(aXmlReader, "Currency");
                    string sValue = ReadXmlElement(aXmlReader, "Value");
                    aXmlReader.ReadEndElement();

                    tData = new SwiftAmt(sValue, sCurrency);
                }
            }

            return tData;
        }

        /// <summary>
        /// Reads a FinAcct element if it exactly matches sTag.
        /// </summary>
        protected FinAcct ReadXmlElementAcct(XmlReader aXmlReader, string sTag)
        {
            FinAcct aAcct = null;

            if (aXmlReader.IsStartElement(sTag))
            {
                if (aXmlReader.IsEmptyElement)
                {
                    aXmlReader.Skip();
                }
                else
                {
                    aXmlReader.ReadStartElement();
                    aAcct = new FinAcct();
                    aAcct.ReadXml(aXmlReader);
                    aXmlReader.ReadEndElement();
                }
            }

            return aAcct;
        }

        /// <summary>
        /// Reads a FinSegment element if it exactly matches sTag.
        /// </summary>
        protected FinSegment ReadXmlElementSegment(XmlReader aXmlReader, string sTag)
        {
            FinSegment aSegment = null;

            string sBase64 = ReadXmlElement(aXmlReader, sTag);
            // An empty or missing element gives null, not an empty segment.
            if (!string.IsNullOrEmpty(sBase64))
            {
                byte[] vBytes = Convert.FromBase64String(sBase64);

                aSegment = new FinSegment();
                aSegment.ParseBytes(vBytes, 0, vBytes.Length);
            }

            return aSegment;
        }
    }
}
