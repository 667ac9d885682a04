/*
 * Upload order whose data is a serialized SEPA document. The constructors differ only in how the
 * order type is fixed: derived from the document (with an optional VOP opt-in flag), given as a
 * string, or taken from an EbicsService. Every constructor serializes the document through
 * CreateSepaOrderData, which SRZ orders also use.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;

using Galvira.Sepa;

namespace Galvira.EBICS
{
    public class EbicsOrderSepa : EbicsOrder
    {
        // Use use this constructor specifying an upload order with a SepaDocument
        public EbicsOrderSepa(SepaDocument aSepaDoc) : this (aSepaDoc, false)
        {
        }

        // Use use this constructor specifying an upload order with a SepaDocument
        public EbicsOrderSepa(SepaDocument aSepaDoc, bool fVopOptIn)
        {
            if (aSepaDoc == null)
            {
                throw new ArgumentNullException("aSepaDoc");
            }
        
            // A document from which no order type can be derived yields null and is rejected.
            string sOrderType = aSepaDoc.GetEbicsOrderType(fVopOptIn);
            if (sOrderType == null)
            {
                throw new ArgumentException("Failed to derive EBICS order type from document.", "aSepaDoc");
            }
 
            OrderType = sOrderType;
            TransferType = EbicsTransferType.Upload;
 
            OrderParams = new EbicsStandardOrderParams();
            
            OrderData = CreateSepaOrderData(aSepaDoc);
        }

        // Use use this constructor specifying OrderType and a SepaDocument
        public EbicsOrderSepa(string sOrderType, SepaDocument aSepaDoc) : base(sOrderType, EbicsTransferType.Upload)
        {
            if (aSepaDoc == null)
            {
                throw new ArgumentNullException("aSepaDoc");
            }

            OrderData = CreateSepaOrderData(aSepaDoc);
        }

        /// <summary>
        /// The null is cast to EbicsStandardOrderParams to select that particular base constructor
        /// overload.
        /// </summary>
        public EbicsOrderSepa(EbicsService aService, SepaDocument aSepaDoc) : base(aService, EbicsTransferType.Upload, (EbicsStandardOrderParams)null)
        {
            if (aSepaDoc == null)
            {
                throw new ArgumentNullException("aSepaDoc");
            }

            OrderData = CreateSepaOrderData(aSepaDoc);
        }

        /// <summary>
        /// Each call writes the document's XML through WriteDocumentXml into a fresh memory stream
        /// and returns a new buffer of those bytes.
        /// </summary>
        public static EbicsDataBuffer CreateSepaOrderData(SepaDocument aSepaDoc)
        {
            if (aSepaDoc == null)
            {
                throw new ArgumentNullException();
            }

            XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
            // UTF8Encoding(false) keeps the byte order mark out of the data.
            xmlWriterSettings.Encoding = new UTF8Encoding(false);
            using (MemoryStream oMemoryStream =
                new MemoryStream())
            {
                using (XmlWriter xmlWriter =
                    XmlWriter.Create(oMemoryStream, xmlWriterSettings))
                {
                    aSepaDoc.WriteDocumentXml(xmlWriter);

                    return new EbicsDataBuffer(oMemoryStream.ToArray());
                }
            }
        }
    }
}
