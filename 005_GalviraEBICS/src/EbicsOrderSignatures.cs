/*
 * A list of order signatures that can be written as, and read from, a UserSignatureData or
 * BankSignatureData document in the signature namespace of the chosen version. Each signature
 * builds and parses its own element, so A004 and A005 entries produce different element kinds
 * under the same root.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml;

namespace Galvira.EBICS
{
    public class EbicsOrderSignatures : Collection<EbicsOrderSignature>
    {
        public XmlDocument BuildSignatureDataXml(string sRootTag, EbicsVersion nVersion)
        {
            if (sRootTag == null)
            {
                throw new ArgumentNullException();
            }
            // Only these two root names are accepted, the same pair that ParseSignatureDataXml
            // checks when reading.
            if (sRootTag != "UserSignatureData" 
                && sRootTag != "BankSignatureData")
            {
                throw new ArgumentException();
            }

            string sNamespace = EbicsVersionConverter.GetSignatureNamespace(nVersion);

            XmlDocument xmlDocument = new XmlDocument();
            XmlElement xmlRoot = xmlDocument.CreateElement(sRootTag, sNamespace);
            xmlDocument.AppendChild(xmlRoot);
            
            foreach (EbicsOrderSignature aOrderSignature in this)
            {
                XmlElement xmlOrderSignature = aOrderSignature.BuildXml(xmlDocument, nVersion);
                xmlRoot.AppendChild(xmlOrderSignature);
            }
            return xmlDocument;
        }

        /// <summary>
        /// Only the first signature is read; an empty list makes the indexer throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public EbicsDataDigest[] GetDataDigest()
        {
            // We assume exactly one signer of the transaction
            return new EbicsDataDigest[] {
                new EbicsDataDigest()
                {
                    DataDigestBuffer = this[0].DigestDataBuffer,
                    SignatureVersion = this[0].SignatureVersion
                }
            };
        }

        public static EbicsOrderSignatures ParseSignatureDataXml(XmlDocument xmlSignatureData,
            EbicsVersion nVersion)
        {
            XmlElement xmlRoot = xmlSignatureData.DocumentElement;
            if (xmlRoot.LocalName != "UserSignatureData" 
                && xmlRoot.LocalName != "BankSignatureData")
            {
                throw new EbicsException();
            }

            EbicsOrderSignatures vSignatures = new EbicsOrderSignatures();

            // Each element child is parsed as one signature, in document order. Text, whitespace
            // and comment nodes are skipped, and an unknown element name makes
            // EbicsOrderSignature.ParseXml throw.
            for (XmlNode xmlChild = xmlRoot.FirstChild; xmlChild != null; xmlChild = xmlChild.NextSibling)
            {
                if (xmlChild.NodeType == XmlNodeType.Element)
                {
                    EbicsOrderSignature aOrderSignature = new EbicsOrderSignature();
                    aOrderSignature.ParseXml((XmlElement)xmlChild, nVersion);
                    vSignatures.Add(aOrderSignature);
                }
            }
            return vSignatures;
        }
    }
}
