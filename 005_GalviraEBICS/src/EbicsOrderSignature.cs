/*
 * Represents one order signature and converts it to and from XML. For A004, the signature is a
 * fixed 512-byte file built by BuildSignatureFile and read by ParseSignatureFile; BuildXml sends
 * it base64-encoded inside an OrderSignature element, with the partner ID as an attribute. For
 * other versions, BuildXml writes an OrderSignatureData element with separate version, value,
 * partner and user children. ParseXml chooses the reader by element name, and the digest buffer is
 * kept for the signature list but is not written to XML.
 */
using System;
using System.Xml;
using System.Text;

namespace Galvira.EBICS
{
    public class EbicsOrderSignature : EbicsElement 
    {
        /// <summary>
        /// A new signature defaults to A004 and the current local time, which BuildSignatureFile
        /// writes as the signing time.
        /// </summary>
        public EbicsOrderSignature()
        {
            // Default selection
            m_nSignatureVersion = EbicsSecurityCode.A004;
            m_tDateTimeSigned = DateTime.Now;
        }

        /// <summary>
        /// Assigns the fields directly, so the checks in the property setters are not applied here.
        /// </summary>
        internal EbicsOrderSignature(
            EbicsSecurityCode nSignatureVersion,
            string sOrderType,
            EbicsDataBuffer dSignatureValue,
            EbicsDataBuffer dDigestDataBuffer,
            string sPartnerID,
            string sUserID)
        {
            m_nSignatureVersion = nSignatureVersion;
            m_sOrderType = sOrderType;
            m_dSignatureValue = dSignatureValue;
            m_dDigestDataBuffer = dDigestDataBuffer;
            m_sPartnerID = sPartnerID;
            m_sUserID = sUserID;
            m_tDateTimeSigned = DateTime.Now;
        }

        public EbicsSecurityCode SignatureVersion
        {
            get
            {
                return m_nSignatureVersion;
            }
            set
            {
                // Accepts only the three signature versions A004, A005 and A006; None or any other
                // code throws.
                if (value != EbicsSecurityCode.A004
                 && value != EbicsSecurityCode.A005
                 && value != EbicsSecurityCode.A006)
                {
                    throw new ArgumentException();                    
                }
                m_nSignatureVersion = value;
            }
        }

        public string OrderType
        {
            get
            {
                return m_sOrderType;
            }
            set 
            {
                // Null is allowed; any other value must be exactly 3 characters, matching the
                // 3-byte order type field of the A004 file.
                if (value != null && value.Length != 3)
                {
                    throw new ArgumentException();
                }
                m_sOrderType = value;
            }
        }

        public EbicsDataBuffer SignatureValue
        {
            get
            {
                return m_dSignatureValue;
            }
            set 
            {
                m_dSignatureValue = value;
            }
        }

        public EbicsDataBuffer DigestDataBuffer
        {
            get
            {
                return m_dDigestDataBuffer;
            }
            set 
            {
                m_dDigestDataBuffer = value;
            }
        }

        public string PartnerID
        {
            get 
            {
                return m_sPartnerID;
            }
            set 
            {
                if (value != null)
                {
                    // Null clears the ID; otherwise 1 to 35 characters are accepted, so an empty
                    // string throws.
                    if ((value == string.Empty) || (value.Length > 35))
                    {
                        throw new ArgumentException();                    
                    }
                }
                m_sPartnerID = value;
            }
        }

        public string UserID
        {
            get 
            {
                return m_sUserID;
            }
            set 
            {
                if (value != null)
                {
                    // Same 1-to-35 rule as PartnerID; BuildSignatureFile further caps the ID at 8
                    // characters for A004 files.
                    if ((value == string.Empty) || (value.Length > 35))
                    {
                        throw new ArgumentException();
                    }
                }
                m_sUserID = value;
            }
        }

        public DateTime DateTimeSigned
        {
            get
            {
                return m_tDateTimeSigned;
            }
            set
            {
                m_tDateTimeSigned = value;
            }
        }

        public EbicsDataBuffer BuildSignatureFile()
        {
            if (m_nSignatureVersion  != EbicsSecurityCode.A004)
            {
                throw new InvalidOperationException("EbicsOrderSignature.BuildSignatureFile");
            }

            // The file is 512 bytes in all: 4 version, 4 fixed "1024", 3 order type, 128 signature
            // value, 8 user ID, 128 spaces, 16 creation time, 16 signing time, then 8 + 197 zero
            // bytes.
            EbicsDataBuffer dBuff = new EbicsDataBuffer(512);

            dBuff.AppendString("A004");
            dBuff.AppendString("1024");
            dBuff.AppendString(m_sOrderType);
            // The signature value is left-padded with zeros to 128 bytes; a 127-byte value gets
            // one leading 0x00.
            dBuff.AppendBytes(0, 128 - m_dSignatureValue.Length);
            dBuff.AppendDataBuffer(m_dSignatureValue);
            // This check runs after the first fields are appended, but the buffer is local, so the
            // throw leaves the object unchanged.
            if (m_sUserID.Length > 8)
            {
                throw new EbicsException("User ID too long for A004");
            }
            dBuff.AppendString(m_sUserID);
            dBuff.AppendBytes(0x20, 8 - m_sUserID.Length);
            dBuff.AppendBytes(0x20, 128);
            // Each timestamp is 16 characters, "yyyyMMdd HHmmss " with a trailing space (8 + 1 + 6
            // + 1). This first one is always the time the file is built, not the signing time.
            string sSigned = DateTime.Now.ToString("yyyyMMdd HHmmss ", System.Globalization.CultureInfo.InvariantCulture);
            dBuff.AppendString(sSigned);

            // An unset signing time (MinValue) becomes 16 spaces; ParseSignatureFile throws
            // FormatException on such a file, because it reads this field with ParseExact.
            if (m_tDateTimeSigned != DateTime.MinValue)
            {
                string sSigDate = m_tDateTimeSigned.ToString("yyyyMMdd HHmmss ", System.Globalization.CultureInfo.InvariantCulture);
                dBuff.AppendString(sSigDate);
            }
            else
            {
                dBuff.AppendBytes(0x20, 16);
            }
            dBuff.AppendBytes(0x00, 8);
            dBuff.AppendBytes(0x00, 197);

            return dBuff;
        }
    
        public void ParseSignatureFile(EbicsDataBuffer dSignatureFile)
        {
            if (dSignatureFile == null)
            {
                throw new ArgumentNullException();
            }
            // Accepts only a buffer of exactly 512 bytes, the size BuildSignatureFile produces.
            if (dSignatureFile.Length != 512)
            {
                throw new ArgumentException();
            }

            Encoding enc = Encoding.ASCII;
            // Reading starts at the buffer's Offset, so a buffer that is a slice of a larger array
            // is read at the right place.
            int nOff = dSignatureFile.Offset;

            if (enc.GetString(dSignatureFile.Bytes, nOff, 4) != "A004")
            {
                throw new FormatException("SignatureFile:Version");
            }
            nOff += 4;

            if (enc.GetString(dSignatureFile.Bytes, nOff, 4) != "1024")
            {
                throw new FormatException("SignatureFile:ModulusLength");
            }
            nOff += 4;

            string sOrderType = enc.GetString(dSignatureFile.Bytes, nOff, 3);
            nOff += 3;

            // The 128-byte signature value, leading zero padding included, is taken from this
            // offset.
            EbicsDataBuffer dSigValue = new EbicsDataBuffer(dSignatureFile.Bytes, nOff, 128);
            nOff += 128;

            // The 8-byte user ID field is trimmed to drop its space padding.
            string sSigUserID = EbicsUtil.Trim(enc.GetString(dSignatureFile.Bytes, nOff, 8));
            nOff += 8;

            nOff += 128; // space filler

            // The creation time written by BuildSignatureFile is skipped; only the signing time
            // that follows it is read back.
            nOff += 16;  // Sig timestamp
            string sSigDate = enc.GetString(dSignatureFile.Bytes, nOff, 16);
            nOff += 16;

            // The fields are assigned only after the version and length checks have passed.
            // Partner ID and digest are not part of the file and keep their values.
            m_nSignatureVersion = EbicsSecurityCode.A004;
            m_sOrderType = sOrderType;
            m_dSignatureValue = dSigValue;
            m_sUserID = sSigUserID;
            m_tDateTimeSigned = DateTime.ParseExact(sSigDate, "yyyyMMdd HHmmss ", System.Globalization.CultureInfo.InvariantCulture);
        }

        public override XmlElement BuildXml(XmlDocument xmlDocument, EbicsVersion nVersion)
        {
            // The signature namespace, not the EBICS one, is used for both element kinds.
            string sNamespace = EbicsVersionConverter.GetSignatureNamespace(nVersion);
 
            // A004 is sent as the base64 of the whole 512-byte file; the user ID travels inside
            // the file, so only PartnerID becomes an attribute.
            if (m_nSignatureVersion == EbicsSecurityCode.A004)
            {
                XmlElement xmlOrderSignature = xmlDocument.CreateElement("OrderSignature", sNamespace);
                if (m_sPartnerID != null)
                {
                    xmlOrderSignature.SetAttribute("PartnerID", m_sPartnerID);
                }

                EbicsDataBuffer dSig = BuildSignatureFile();
                xmlOrderSignature.InnerText = dSig.ToBase64();
                return xmlOrderSignature;
            }
            else
            {
                // Other versions send their fields as child elements, and SignatureValue is left
                // out when it is unset.
                XmlElement xmlOrderSignatureData =
                    xmlDocument.CreateElement("OrderSignatureData", sNamespace);

                EbicsUtil.AppendElement(xmlOrderSignatureData,
                    "SignatureVersion", sNamespace,
                    EbicsSecurity.CodeToString(m_nSignatureVersion));

                if (m_dSignatureValue != null)
                {
                    EbicsUtil.AppendElement(xmlOrderSignatureData,
                        "SignatureValue", sNamespace, m_dSignatureValue.ToBase64());
                }

                EbicsUtil.AppendElement(xmlOrderSignatureData,
                    "PartnerID", sNamespace, m_sPartnerID);

                EbicsUtil.AppendElement(xmlOrderSignatureData,
                    "UserID", sNamespace, m_sUserID);

                return xmlOrderSignatureData;
            }
        }

        public override void ParseXml(XmlElement xmlElement, EbicsVersion nVersion)
        {
            string sEbicsNamespace = EbicsVersionConverter.GetSignatureNamespace(nVersion);

            // Version, value, partner and user are reset first, so a value missing from the
            // element does not survive from an earlier parse. Order type, digest and signing time
            // are not reset here.
            m_nSignatureVersion = EbicsSecurityCode.None;
            m_dSignatureValue = null;
            m_sPartnerID = null;
            m_sUserID = null;

            if (xmlElement.LocalName == "OrderSignature")
            {
                m_sPartnerID = xmlElement.GetAttribute("PartnerID");
                // GetAttribute returns an empty string for a missing attribute, which is mapped
                // back to null, the value for which BuildXml omits the attribute.
                if (m_sPartnerID == string.Empty)
                {
                    m_sPartnerID = null;
                }

                // The element text is the base64 form of the file that BuildXml writes; once
                // turned into a buffer it must come to exactly 512 bytes.
                EbicsDataBuffer dSignatureFile = new EbicsDataBuffer(xmlElement.InnerText);
                ParseSignatureFile(dSignatureFile);
            }
            else if (xmlElement.LocalName == "OrderSignatureData")
            {
                string sVersion = EbicsUtil.GetElement(
                    xmlElement, "SignatureVersion", sEbicsNamespace, false);
                // A missing SignatureVersion leaves the version at None.
                if (sVersion != null)
                {
                    m_nSignatureVersion = EbicsSecurity.CodeFromString(sVersion);
                }

                string sB64SigValue = EbicsUtil.GetElement(
                    xmlElement, "SignatureValue", sEbicsNamespace, false);
                if (sB64SigValue != null)
                {
                    m_dSignatureValue = new EbicsDataBuffer(sB64SigValue);
                }

                m_sPartnerID = EbicsUtil.GetElement(
                    xmlElement, "PartnerID", sEbicsNamespace, false);

                m_sUserID = EbicsUtil.GetElement(
                    xmlElement, "UserID", sEbicsNamespace, false);
            }
            else
            {
                // Any other element name is rejected, after the four fields have already been
                // reset.
                throw new EbicsException("EbicsOrderSignature: Unknown signature element!");
            }
        }

        private EbicsSecurityCode m_nSignatureVersion;
        private string m_sOrderType;
        private EbicsDataBuffer m_dSignatureValue;
        private EbicsDataBuffer m_dDigestDataBuffer;
        private string m_sPartnerID;
        private string m_sUserID;
        private DateTime m_tDateTimeSigned;
    }
}
