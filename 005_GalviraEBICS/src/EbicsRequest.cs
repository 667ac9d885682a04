using System;
using System.Xml;
using Galvira.Crypto;
using Galvira.Printing;

namespace Galvira.EBICS {
    /// <summary>
    ///  Represents an EBICS request message containing corresponding request data.
    /// </summary>
    public class EbicsRequest : EbicsMessage {
#region Fields

        /// <summary>
        /// Fixed at construction; the base class also receives its string name and whether the
        /// request is authenticated or signed, both derived from this value.
        /// </summary>
        private EbicsRequestType m_nRequestType;

        string m_sHostID;               // Element
        string m_sNonce;                // Element
        DateTime m_tTimestamp;            // Element

        string m_sPartnerID;            // Element
        string m_sUserID;               // Element
        string m_sSystemID;             // Element

        string m_sProduct;              // Element
        string m_sProductLanguage;      // Element
        string m_sProductInstituteID;   // Element

        string m_sOrderType;          // Element
        string m_sAdminOrderType;     // Element
        string m_sOrderID;            // Element
        string m_sOrderAttribute;     // Element

        EbicsOrderParams m_aOrderParams;// Element
        string m_sAdditionalOrderInfo;  // Element

        EbicsPubKeyDigest m_aBankAuthenticationPubKeyDigest;
        EbicsPubKeyDigest m_aBankEncryptionPubKeyDigest;

        string m_sSecurityMedium;       // Element
        string m_sTransactionID;        // Element
        string m_sReceiptCode;          // Element

#endregion

        /// <summary>
        ///  Constructs an <see cref="EbicsRequest"/> object.
        /// </summary>
        /// <param name="nRequestType">The type of request.</param>
        public EbicsRequest(EbicsRequestType nRequestType)
            : base(EbicsRequestTypeConverter.ToString(nRequestType),
                (nRequestType & EbicsRequestType.AuthSignatureMask) != 0) {
            // The base call above has already passed the type's text name and a flag that is true
            // when any bit of AuthSignatureMask is set in the type.
            m_nRequestType = nRequestType;
        }

        /// <summary>
        ///  Gets the type of request.
        /// </summary>
        public EbicsRequestType RequestType {
            get { return m_nRequestType; }
        }


        /// <summary>
        ///  Gets or sets the EBICS HostID of the bank.
        /// </summary>
        public string HostID {
            get { return m_sHostID; }
            set { m_sHostID = value; }
        }

        /// <summary>
        ///  Gets or sets the EBICS PartnerID of the contracting partner (Kontonummer)
        /// </summary>
        public string PartnerID {
            get { return m_sPartnerID; }
            set { m_sPartnerID = value; }
        }

        /// <summary>
        ///  Gets or sets the EBICS UserID of the EBICS user.
        /// </summary>
        public string UserID {
            get { return m_sUserID; }
            set { m_sUserID = value; }
        }

        /// <summary>
        ///  Gets or sets the EBICS SystemID of the EBICS user.
        /// </summary>
        public string SystemID {
            get { return m_sSystemID; }
            set { m_sSystemID = value; }
        }

        /// <summary>
        ///  Gets or sets the vendor product name.
        /// </summary>
        public string Product {
            get { return m_sProduct; }
            set {
                // Values are trimmed before the length check, so surrounding whitespace does not
                // count toward the 64 character limit.
                string sProduct = EbicsUtil.Trim(value);
                if (sProduct != null && sProduct.Length > 64)
                    throw new ArgumentException("Product");
                m_sProduct = sProduct;
            }
        }

        /// <summary>
        ///  Gets or sets the language of the vendor product (ISO 639-1).
        ///  Valid values are: de, fr, en, it, es, nl, pt, pl, sv, tr.
        ///  Null allowed.
        /// </summary>
        public string ProductLanguage {
            get { return m_sProductLanguage; }
            set {
                string sProductLanguage = EbicsUtil.Trim(value);
                // Null is accepted and means "no language"; any other value must be exactly two
                // characters after trimming, otherwise an ArgumentException is thrown.
                if (sProductLanguage != null && sProductLanguage.Length != 2)
                    throw new ArgumentException("ProductLanguage");
                m_sProductLanguage = sProductLanguage;
            }
        }

        /// <summary>
        ///  Gets or sets the optional vendor product institute id.
        /// </summary>
        public string ProductInstituteID {
            get { return m_sProductInstituteID; }
            set {
                string sProductInstituteID = EbicsUtil.Trim(value);
                // Same rule as Product: null is allowed, and longer than 64 characters after
                // trimming is rejected.
                if (sProductInstituteID != null && sProductInstituteID.Length > 64)
                    throw new ArgumentException("ProductInstituteID");
                m_sProductInstituteID = sProductInstituteID;
            }
        }

        /// <summary>
        ///  Gets or sets the transaction type (usually 3 chars).
        /// </summary>
        public string OrderType {
            get { return m_sOrderType; }
            set { m_sOrderType = value; }
        }

        /// <summary>
        ///  Gets or sets the administrative transaction type (usually 12 chars).
        /// </summary>
        public string AdminOrderType {
            get { return m_sAdminOrderType; }
            set { m_sAdminOrderType = value; }
        }

        /// <summary>
        ///  Gets or sets the transaction id.
        /// </summary>
        public string OrderID {
            get { return m_sOrderID; }
            set { m_sOrderID = value; }
        }

        /// <summary>
        ///  Gets or sets the order attribute.
        /// </summary>
        public string OrderAttribute {
            get { return m_sOrderAttribute; }
            set { m_sOrderAttribute = value; }
        }

        /// <summary>
        ///  Gets or sets the order type dependend order parameters (see subclasses of <see cref="EbicsOrderParams"/>).
        /// </summary>
        public EbicsOrderParams OrderParams {
            get { return m_aOrderParams; }
            set { m_aOrderParams = value; }
        }

        /// <summary>
        ///  Gets or sets the additional order information (blob).
        /// </summary>
        public string AdditionalOrderInfo {
            get { return m_sAdditionalOrderInfo; }
            set { m_sAdditionalOrderInfo = value; }
        }

        /// <summary>
        ///  Gets or sets the bank provided authentication pub key details.
        /// </summary>
        public EbicsPubKeyDigest BankAuthenticationPubKeyDigest {
            get { return m_aBankAuthenticationPubKeyDigest; }
            set { m_aBankAuthenticationPubKeyDigest = value; }
        }

        /// <summary>
        ///  Gets or sets the bank provided encryption pub key details.
        /// </summary>
        public EbicsPubKeyDigest BankEncryptionPubKeyDigest {
            get { return m_aBankEncryptionPubKeyDigest; }
            set { m_aBankEncryptionPubKeyDigest = value; }
        }

        /// <summary>
        ///  Gets or sets the security medium (e.g. "0000" for the "ZKA" medium, which is most often used in Germany).
        ///  Must be set to null for "UnsignedRequests".
        /// </summary>
        public string SecurityMedium {
            get { return m_sSecurityMedium; }
            set { m_sSecurityMedium = value; }
        }

        /// <summary>
        ///  Gets or sets the transaction id returned from the server.
        /// </summary>
        public string TransactionID {
            get { return m_sTransactionID; }
            set { m_sTransactionID = value; }
        }

        /// <summary>
        ///  Gets or sets the value "0" or "1", when sending receipts.
        /// </summary>
        public string ReceiptCode {
            get { return m_sReceiptCode; }
            set { m_sReceiptCode = value; }
        }

        /// <summary>
        ///  Gets the timestamp this request.
        /// </summary>
        public DateTime Timestamp {
            get { return m_tTimestamp; }
        }

        /// <summary>
        ///  Gets the nonce of this request (for authentication and encryption).
        /// </summary>
        public string Nonce {
            get { return m_sNonce; }
        }


        /**
         *  Xml Builder Methods.
         */

        /// <inheritdoc/>
        protected override void BuildHeaderStatic(XmlElement xmlStatic, EbicsVersion nVersion) {
            // All elements are created in the namespace of the requested version, so a message
            // built for one version cannot be read with another version's namespace.
            String sNsEbics = EbicsVersionConverter.GetEbicsNamespace(nVersion);
            XmlDocument xmlDoc = xmlStatic.OwnerDocument;

            // "HostID"
            {
                XmlElement xmlHostID = xmlDoc.CreateElement("HostID", sNsEbics);
                xmlHostID.InnerText = m_sHostID;
                xmlStatic.AppendChild(xmlHostID);
            }

            // Only needed for initialisation!
            if (TransactionPhase == EbicsTransactionPhase.Initialisation || m_nRequestType != EbicsRequestType.Request) {
                // "Nonce", "Timestamp"
                if (TransactionPhase == EbicsTransactionPhase.Initialisation || m_nRequestType == EbicsRequestType.NoPubKeyDigestsRequest) {
                    // A fresh nonce and the current time are generated on every build, so building
                    // the same request twice yields different headers and overwrites the values
                    // exposed by Nonce and Timestamp.
                    m_sNonce = _CreateNonce();
                    m_tTimestamp = DateTime.Now;
                    EbicsUtil.AppendElement(xmlStatic, "Nonce", sNsEbics, m_sNonce);
                    // DateTime.Now is never MinValue, so in practice this check always passes and
                    // the timestamp is always written here.
                    if (m_tTimestamp != DateTime.MinValue) {
                        EbicsUtil.AppendElement(xmlStatic, "Timestamp", sNsEbics,
                            XmlConvert.ToString(m_tTimestamp, XmlDateTimeSerializationMode.Utc));
                    }
                }
                // "PartnerID", "UserID"
                EbicsUtil.AppendElement(xmlStatic, "PartnerID", sNsEbics, m_sPartnerID);
                EbicsUtil.AppendElement(xmlStatic, "UserID", sNsEbics, m_sUserID);

                // "SystemID"
                EbicsUtil.AppendElement(xmlStatic, "SystemID", sNsEbics, m_sSystemID);
                // "Product"
                if (m_sProduct != null) {
                    XmlElement xmlProduct = xmlDoc.CreateElement("Product", sNsEbics);
                    if (m_sProductInstituteID != null)
                        xmlProduct.SetAttribute("InstituteID", m_sProductInstituteID);
                    // Language is written even when null; the caller should set ProductLanguage
                    // whenever Product is set.
                    xmlProduct.SetAttribute("Language", m_sProductLanguage);
                    xmlProduct.InnerText = m_sProduct;
                    xmlStatic.AppendChild(xmlProduct);
                }

                // "OrderDetails" - Element is missing for e.g. EBICS "HEV" (Host Encryption Verification)
                if (m_sOrderType != null || m_sAdminOrderType != null || m_sOrderID != null
                    || m_sOrderAttribute != null || m_aOrderParams != null || m_sAdditionalOrderInfo != null) {
                    XmlElement xmlOrderDetails = xmlDoc.CreateElement("OrderDetails", sNsEbics);
                    xmlStatic.AppendChild(xmlOrderDetails);

                    // From H005 onward only AdminOrderType is written and OrderType is ignored;
                    // before H005 it is the other way round, so set the field that matches the
                    // target version.
                    if (nVersion >= EbicsVersion.H005)
                        EbicsUtil.AppendElement(xmlOrderDetails, "AdminOrderType", sNsEbics, m_sAdminOrderType);
                    else
                        EbicsUtil.AppendElement(xmlOrderDetails, "OrderType", sNsEbics, m_sOrderType);
                    EbicsUtil.AppendElement(xmlOrderDetails, "OrderID", sNsEbics, m_sOrderID);

                    // "OrderAttribute" is outdated
                    if (nVersion < EbicsVersion.H005)
                        EbicsUtil.AppendElement(xmlOrderDetails, "OrderAttribute", sNsEbics, m_sOrderAttribute);

                    // Special order parameters like "StandardOrderParams"
                    if (m_aOrderParams != null) {
                        XmlElement xmlOrderParams = m_aOrderParams.BuildXml(xmlDoc, nVersion);
                        xmlOrderDetails.AppendChild(xmlOrderParams);
                    }

                    // "AdditionalOrderInfo" is new
                    if (nVersion >= EbicsVersion.H005)
                        EbicsUtil.AppendElement(xmlOrderDetails, "AdditionalOrderInfo", sNsEbics, m_sAdditionalOrderInfo);
                }

                // "BankPubKeyDigests" - Element is only used, when the public keys of the bank are unknown
                if (m_nRequestType == EbicsRequestType.Request && TransactionPhase == EbicsTransactionPhase.Initialisation) {
                    if (m_aBankAuthenticationPubKeyDigest != null || m_aBankEncryptionPubKeyDigest != null) {
                        XmlElement xmlBankPubKeyDigest = xmlDoc.CreateElement("BankPubKeyDigests", sNsEbics);
                        xmlStatic.AppendChild(xmlBankPubKeyDigest);
                        if (m_aBankAuthenticationPubKeyDigest != null) {
                            XmlElement xmlAuthPubKeyDigest = m_aBankAuthenticationPubKeyDigest.BuildXml(xmlDoc, nVersion);
                            xmlBankPubKeyDigest.AppendChild(xmlAuthPubKeyDigest);
                        }
                        if (m_aBankEncryptionPubKeyDigest != null) {
                            XmlElement xmlEncPubKeyDigest = m_aBankEncryptionPubKeyDigest.BuildXml(xmlDoc, nVersion);
                            xmlBankPubKeyDigest.AppendChild(xmlEncPubKeyDigest);
                        }
                    }
                }

                // "SecurityMedium"
                EbicsUtil.AppendElement(xmlStatic, "SecurityMedium", sNsEbics, m_sSecurityMedium);
            }
            else {
                // Not initialisation phase, only TransactionID is needed in static header
                EbicsUtil.AppendElement(xmlStatic, "TransactionID", sNsEbics, m_sTransactionID);
            }
        }

        /// <inheritdoc/>
        protected override void BuildHeaderMutable(XmlElement xmlMutable, EbicsVersion nVersion) {
            // Every request type currently leaves the mutable header empty.
            switch (m_nRequestType) {
            case EbicsRequestType.Request:
            case EbicsRequestType.UnsecuredRequest:
            case EbicsRequestType.UnsignedRequest:
            case EbicsRequestType.NoPubKeyDigestsRequest:
            case EbicsRequestType.HEVRequest:
                break;
            default:
                break;
            }

        }

        /// <inheritdoc/>
        protected override void BuildBody(XmlElement xmlBody, EbicsVersion nVersion) {
            String sNsEbics = EbicsVersionConverter.GetEbicsNamespace(nVersion);
            XmlDocument xmlDoc = xmlBody.OwnerDocument;

            // Special element "TransferReceipt" for sending receipts
            switch (m_nRequestType) {
            case EbicsRequestType.Request:
                // In the receipt phase the body holds only the receipt, and the base body is
                // skipped; a missing receipt code defaults to "0" and is stored back into the
                // field.
                if (TransactionPhase == EbicsTransactionPhase.Receipt) {
                    if (m_sReceiptCode == null)
                        m_sReceiptCode = "0";
                    XmlElement xmlTransferReceipt = xmlDoc.CreateElement("TransferReceipt", sNsEbics);
                    xmlTransferReceipt.SetAttribute("authenticate", "true");
                    xmlBody.AppendChild(xmlTransferReceipt);
                    EbicsUtil.AppendElement(xmlTransferReceipt, "ReceiptCode", sNsEbics, m_sReceiptCode);
                }
                else {
                    // Not receipt -> Do default body
                    base.BuildBody(xmlBody, nVersion);
                }
                break;
            case EbicsRequestType.UnsecuredRequest:
                // This request type is unsigned, but NOT to be confused with "UnsignedRequest"
                base.BuildBody(xmlBody, nVersion);
                break;
            case EbicsRequestType.UnsignedRequest:
                // All good, here the body can be built without extra checks
                base.BuildBody(xmlBody, nVersion);
                break;
            // NoPubKeyDigestsRequest and HEVRequest get an empty body, and the base body is not
            // built for them.
            default:
                break;
            }
        }


        /**
         *  Xml Parser Methods.
         */

        /// <inheritdoc/>
        protected override void ParseHeaderStatic(XmlElement xmlStatic, EbicsVersion nVersion) {
            String sNsEbics = EbicsVersionConverter.GetEbicsNamespace(nVersion);

            // HostID is the only static header element read with the flag true; every other
            // element here is read with false.
            m_sHostID = EbicsUtil.GetElement(xmlStatic, "HostID", sNsEbics, true);

            m_sNonce = EbicsUtil.GetElement(xmlStatic, "Nonce", sNsEbics, false);
            string sTimestamp = EbicsUtil.GetElement(xmlStatic, "Timestamp", sNsEbics, false);
            if (sTimestamp != null) {
                // Timestamp stays DateTime.MinValue when the element is absent.
                m_tTimestamp = EbicsUtil.ParseDateTime(sTimestamp);
            }

            m_sPartnerID = EbicsUtil.GetElement(xmlStatic, "PartnerID", sNsEbics, false);
            m_sUserID = EbicsUtil.GetElement(xmlStatic, "UserID", sNsEbics, false);
            m_sSystemID = EbicsUtil.GetElement(xmlStatic, "SystemID", sNsEbics, false);

            XmlElement xmlProduct = xmlStatic["Product", sNsEbics];
            if (xmlProduct != null) {
                m_sProduct = xmlProduct.InnerText;
                // GetAttribute returns an empty string, not null, when an attribute is missing, so
                // parsed values can differ from values that were never set.
                m_sProductInstituteID = xmlProduct.GetAttribute("InstituteID");
                m_sProductLanguage = xmlProduct.GetAttribute("Language");
            }

            XmlElement xmlOrderDetails = xmlStatic["OrderDetails", sNsEbics];
            if (xmlOrderDetails != null) {
                m_sAdminOrderType = EbicsUtil.GetElement(xmlOrderDetails, "AdminOrderType", sNsEbics, false);
                // Both order type forms are read regardless of version, so whichever one is
                // present gets filled in.
                m_sOrderType = EbicsUtil.GetElement(xmlOrderDetails, "OrderType", sNsEbics, false);
                m_sOrderID = EbicsUtil.GetElement(xmlOrderDetails, "OrderID", sNsEbics, false);
                m_sOrderAttribute = EbicsUtil.GetElement(xmlOrderDetails, "OrderAttribute", sNsEbics, false);

                m_aOrderParams = EbicsOrderParamsFactory.CreateFromOrderDetails(xmlOrderDetails, nVersion);

                m_sAdditionalOrderInfo = EbicsUtil.GetElement(xmlOrderDetails, "AdditionalOrderInfo", sNsEbics, false);
            }

            XmlElement xmlBankPubKeyDigest = xmlStatic["BankPubKeyDigests", sNsEbics];
            if (xmlBankPubKeyDigest != null) {
                XmlElement xmlAuthPubKeyDigest = xmlBankPubKeyDigest["Authentication", sNsEbics];
                if (xmlAuthPubKeyDigest != null) {
                    m_aBankAuthenticationPubKeyDigest = new EbicsPubKeyDigest("Authentication");
                    m_aBankAuthenticationPubKeyDigest.ParseXml(xmlAuthPubKeyDigest, nVersion);
                }
                XmlElement xmlEncPubKeyDigest = xmlBankPubKeyDigest["Encryption", sNsEbics];
                if (xmlEncPubKeyDigest != null) {
                    m_aBankEncryptionPubKeyDigest = new EbicsPubKeyDigest("Encryption");
                    m_aBankEncryptionPubKeyDigest.ParseXml(xmlEncPubKeyDigest, nVersion);
                }
            }

            m_sSecurityMedium = EbicsUtil.GetElement(xmlStatic, "SecurityMedium", sNsEbics, false);
            m_sTransactionID = EbicsUtil.GetElement(xmlStatic, "TransactionID", sNsEbics, false);
        }

        /// <inheritdoc/>
        protected override void ParseHeaderMutable(XmlElement xmlMutable, EbicsVersion nVersion) {
        }

        /// <inheritdoc/>
        protected override void ParseBody(XmlElement xmlBody, EbicsVersion nVersion) {
            String sNsEbics = EbicsVersionConverter.GetEbicsNamespace(nVersion);

            // Optional "TransferReceipt"
            XmlElement xmlTransferReceipt = xmlBody["TransferReceipt", sNsEbics];
            if (xmlTransferReceipt != null) {
                m_sReceiptCode = EbicsUtil.GetElement(xmlTransferReceipt, "ReceiptCode", sNsEbics, false);
            }

            // Receipt parsing runs first, then the base body is parsed in every case.
            base.ParseBody(xmlBody, nVersion);
        }





        /// <summary>
        ///  Creates a random nonce (sufficient size, e.g. 16 bytes) for authentication and encryption.
        /// </summary>
        /// <returns>The random nonce</returns>
        private static String _CreateNonce() {
            // 16 random bytes produce a 32-character hex string.
            return CryUtil.HexFromByteArray(CryRandom.GetRandomBytes(16));
        }

    }

}
