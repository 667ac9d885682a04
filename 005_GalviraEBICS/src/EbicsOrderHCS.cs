namespace Galvira.EBICS
{
    using System;
    using System.Xml;

    /// <summary>
    /// EBICS V2 H C S Order; choice of authentication, encryption and signature keys
    /// </summary>
    public class EbicsOrderHCS : EbicsOrder
    {
        /// <summary>
        /// Upload order that replaces the authentication, encryption and signature keys together.
        /// </summary>
        public EbicsOrderHCS(EbicsContact aContact, EbicsPubKeyInfo aNewAuthKey, EbicsPubKeyInfo aNewEncKey, EbicsPubKeyInfo aNewSigKey)
        {
            if (aContact == null)
            {
                throw new ArgumentNullException();
            }
            // All three new keys are required. Passing the current key is how one keeps it
            // unchanged.
            if (aNewAuthKey == null || aNewEncKey == null || aNewSigKey == null)
            {
                throw new ArgumentNullException();
            }
            OrderType = "HCS";
            TransferType = EbicsTransferType.Upload;
            OrderParams = new EbicsStandardOrderParams();
            // Order data is fixed at construction time.
            XmlDocument aDoc = BuildOrderData(aContact, aNewAuthKey, aNewEncKey, aNewSigKey);
            OrderData = EbicsUtil.XmlToData(aDoc);
        }

        /// <summary>
        /// Builds the HCS Request OrderData for the EbicsContact with the given keys.
        /// </summary>
        /// <param name="aContact">EbicsContact</param>
        /// <param name="aAuthKey">EbicsPubKeyInfo</param>
        /// <param name="aEncKey">EbicsPubKeyInfo</param>
        /// <param name="aSigKey">EbicsPubKeyInfo</param>
        /// <returns>XmlDocument</returns>
        public static XmlDocument BuildOrderData(EbicsContact aContact, EbicsPubKeyInfo aAuthKey, EbicsPubKeyInfo aEncKey, EbicsPubKeyInfo aSigKey)
        {
            // Unlike the other overloads, a null aContact surfaces as NullReferenceException
            // rather than ArgumentNullException.
            return BuildOrderData(aContact.Version, aContact.PartnerID, aContact.UserID, aAuthKey, aEncKey, aSigKey);
        }

        /// <summary>
        /// Builds the HCS Request OrderData for the give host params and keys.
        /// </summary>
        /// <param name="nVersion">Ebics Version</param>
        /// <param name="sPartnerID">string</param>
        /// <param name="sUserID">string</param>
        /// <param name="aAuthKey">EbicsPubKeyInfo</param>
        /// <param name="aEncKey">EbicsPubKeyInfo</param>
        /// <param name="aSigKey">EbicsPubKeyInfo</param>
        /// <returns>XmlDocument</returns>
        public static XmlDocument BuildOrderData(EbicsVersion nVersion, string sPartnerID, string sUserID, EbicsPubKeyInfo aAuthKey, EbicsPubKeyInfo aEncKey, EbicsPubKeyInfo aSigKey)
        {
            // Partner and user IDs are not checked, so null IDs reach the request builder
            // unchanged.
            if (aAuthKey == null || aEncKey == null || aSigKey == null)
            {
                throw new ArgumentNullException();
            }

            EbicsHCSRequestOrderData aOrderData = new EbicsHCSRequestOrderData();
            aOrderData.AuthenticationPubKeyInfo = aAuthKey;
            aOrderData.EncryptionPubKeyInfo = aEncKey;
            aOrderData.SignaturePubKeyInfo = aSigKey;
            aOrderData.PartnerID = sPartnerID;
            aOrderData.UserID = sUserID;
            return aOrderData.BuildXmlDocument(nVersion);
        }
    }
}
