/*
 * Builds the INI upload order, which carries a user's public signature key as its order data. Both
 * constructors check their input, store the key in m_aSigKey and only then call _InitOrder.
 * _InitOrder sets the order type, transfer type and attribute, and picks the data format from the
 * key's version: A004 gets a fixed 512-byte binary record from BuildOrderDataA004, and any other
 * version gets an XML document from BuildOrderData, turned into a buffer. Both static builders are
 * public, and EbicsOrderPUB reuses them.
 */
using System;
using System.Xml;

namespace Galvira.EBICS
{
    public class EbicsOrderINI : EbicsOrder
    {
        /// <summary>
        /// Must be set before _InitOrder runs, because _InitOrder reads its Version;
        /// UserSignaturePubKey returns it unchanged.
        /// </summary>
        private EbicsPubKeyInfo m_aSigKey;

        public EbicsOrderINI(EbicsContact aContact, EbicsPubKeyInfo aSignaturePubKey)
        {
            if (aContact == null)
            {
                throw new ArgumentNullException("aContact");
            }
            if (aSignaturePubKey == null)
            {
                throw new ArgumentNullException("aSignaturePubKey");                
            }

            m_aSigKey = aSignaturePubKey;
            _InitOrder(aContact);
        }

        public EbicsOrderINI(EbicsContact aContact, IEbicsSecurityMedium aSecurityMedium)
        {
            if (aContact == null)
            {
                throw new ArgumentNullException("aContact");
            }
            if (aSecurityMedium == null)
            {
                throw new ArgumentNullException("aSecurityMedium");            
            }
            // A contact with SignatureVersion None is rejected before any key lookup on the
            // medium.
            if (aContact.SignatureVersion == EbicsSecurityCode.None)
            {
                throw new ArgumentException();
            }
            
            // The key is looked up on the medium for the contact's signature version; a null
            // result means the medium holds no such key.
            m_aSigKey = EbicsSecurityMedium.ProduceKey(aContact, aSecurityMedium, aContact.SignatureVersion);
            if (m_aSigKey == null)
            {
                throw new EbicsException("Security medium does not contain signature key");
            }

            _InitOrder(aContact);
        }

        private void _InitOrder(EbicsContact aContact)
        {
            OrderType = "INI";
            TransferType = EbicsTransferType.Upload;
            OrderAttribute = "DZNNN";

            // The key's version, not the contact's, decides the format, and only A004 gets the
            // binary record.
            if (m_aSigKey.Version == EbicsSecurityCode.A004)
            {
                OrderData = BuildOrderDataA004(aContact, m_aSigKey);
            }
            else
            {
                XmlDocument xmlOrderData = BuildOrderData(aContact, m_aSigKey);
                OrderData = EbicsUtil.XmlToData(xmlOrderData);
            }
        }

        public EbicsPubKeyInfo UserSignaturePubKey
        {
            get
            {
                return m_aSigKey;
            }
        }

        public static XmlDocument BuildOrderData
            (EbicsContact aContact, EbicsPubKeyInfo aSigKey)
        {
            if (aContact == null || aSigKey == null)
            {
                throw new ArgumentNullException();
            }
                        
            EbicsSignaturePubKeyOrderData aPubKeyOrderData = new EbicsSignaturePubKeyOrderData();
            aPubKeyOrderData.SignaturePubKeyInfo = aSigKey;
            aPubKeyOrderData.PartnerID = aContact.PartnerID;
            aPubKeyOrderData.UserID = aContact.UserID;

            return aPubKeyOrderData.BuildXmlDocument(aContact.Version);
        }
        
        public static EbicsDataBuffer BuildOrderDataA004
            (EbicsContact aContact, EbicsPubKeyInfo aSigKey)
        {
            if (aContact == null || aSigKey == null)
            {
                throw new ArgumentNullException();
            }
            // Only A004 keys fit the fixed binary layout built below.
            if (aSigKey.Version != EbicsSecurityCode.A004)
            {
                throw new ArgumentException();
            }

            EbicsDataBuffer dExp = aSigKey.Exponent;
            EbicsDataBuffer dMod = aSigKey.Modulus;

            // The record adds up to 512 bytes: 4 version + 8 user ID + 4 + 128 exponent + 4 + 128
            // modulus + 236 spaces.
            EbicsDataBuffer dBuff = new EbicsDataBuffer(512);

            dBuff.AppendString("A004");
            string sUserID = aContact.UserID;
            // The user ID field is 8 bytes wide and is right-padded with spaces; a 6-character ID
            // is followed by two 0x20 bytes.
            if (sUserID.Length > 8)
            {
                throw new EbicsException("User ID too long for A004");
            }
            dBuff.AppendString(sUserID);
            dBuff.AppendBytes(0x20, 8 - sUserID.Length);
 
            dBuff.AppendString("1024");
            // Exponent and modulus are each left-padded with zero bytes to 128; a 3-byte exponent
            // gets 125 zeros in front of it.
            dBuff.AppendBytes(0, 128 - dExp.Length);
            dBuff.AppendDataBuffer(dExp);

            dBuff.AppendString("1024");
            dBuff.AppendBytes(0, 128 - dMod.Length);
            dBuff.AppendDataBuffer(dMod);
            dBuff.AppendBytes(0x20, 236);

            return dBuff;
        }
    }
}
