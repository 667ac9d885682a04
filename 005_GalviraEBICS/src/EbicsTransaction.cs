/*
 * Runs one EBICS client transaction as a state machine driven by a transport the caller supplies.
 * The constructor reads the order's five-character attribute to decide whether order data is
 * present, zipped and encrypted. It prepares upload payloads once, zipping first and then
 * encrypting under a fresh transaction key that is wrapped with the bank's public encryption key,
 * and picks the starting state from the order type. Execute then repeats BuildRequest,
 * IEbicsTransport.SendRequest and ProcessResponse; each response handler returns the next state,
 * and the state None ends the loop. Downloaded segments are collected, joined, decrypted and
 * unzipped before being handed to the order. Two small static classes map the phase and
 * transfer-type enums to and from fixed strings.
 */
using System;
using System.Diagnostics;
using Galvira.Crypto;


namespace Galvira.EBICS
{
//  <summary>
//  The EBICS client transaction.
//  </summary>
//  
//  <remarks>
//  This class implements the EBICS transaction protocol
//  of an EBICS client. This is a low-level API; the application
//  implementation is responsible for choosing the right
//  order type and for providing the right order data.
//  </remarks>

    public class EbicsTransaction 
        : EbicsTrace
    {
//  <summary>
//  The constructor.
//  </summary>
//  
//  <param name="aContact">EBICS contact information. May not be null.</param>
//  <param name="aOrder">EBICS order descriptor. May not be null.</param>
//  <param name="aDecryptOperation">optional private key operation object</param>
//  <param name="aAuthSignOperation">optional private key operation object</param>

        public EbicsTransaction(
                EbicsContact aContact,
                EbicsOrder aOrder,
                IEbicsSecurityOperations aDecryptOperation,
                IEbicsSecurityOperations aAuthSignOperation)
        {
            // Contact and order are required, but the security operation objects may be null. A
            // null decrypt object makes encrypted downloads, and encrypted key-management
            // responses, throw EbicsException later.
            if (aContact == null)
            {
                throw new ArgumentNullException(nameof(aContact));
            }
            if (aOrder == null)
            {
                throw new ArgumentNullException(nameof(aOrder));
            }
            m_aContact = aContact;
            m_aOrder = aOrder;
            m_aDecryptOperation = aDecryptOperation;
            m_aAuthSignOperation = aAuthSignOperation;
            // Gives the order a reference back to this transaction; this happens before the
            // attribute and order data checks below.
            m_aOrder.SetTransaction(this);

            // Product name and language come from the contact folder when it implements
            // IEbicsProductInfo, otherwise from defaults. Both pass through the validating
            // setters, so a supplied language that is not two characters long after trimming makes
            // the constructor throw ArgumentException.
            var (product, culture) = _GetProductInformation(m_aContact);
            Product = product;
            ProductLanguage = culture;
            // The institute ID starts as a fixed value; callers may overwrite it through the
            // property before Execute.
            ProductInstituteID = "Galvira GmbH";

            string sOrderAttribute = aOrder.OrderAttribute;

            // The attribute must be exactly five characters, but only positions 0 to 2 are read:
            // 'O' or 'D' at 0 means order data is present, 'Z' at 1 means zipped, 'H' at 2 means
            // encrypted. Example: an attribute starting 'DZH' sets all three flags, while one
            // starting 'UZH' has no order data, so only signatures can be sent.
            if (sOrderAttribute == null || sOrderAttribute.Length != 5)
            {
                throw new ArgumentException("OrderAttribute");
            }

            m_fUpload = aOrder.Upload;
            m_fOrderData = (sOrderAttribute[0] == 'O') || (sOrderAttribute[0] == 'D');
            // Signature data counts as present whenever the order carries at least one signature,
            // independent of the attribute.
            m_fSignatureData = aOrder.OrderSignatures.Count > 0;
            m_fZipped = (sOrderAttribute[1] == 'Z');
            m_fEncrypted = (sOrderAttribute[2] == 'H');

            // An upload whose attribute announces order data must actually carry it; for
            // downloads, OrderData is filled in later by the response handlers.
            if (m_fUpload && m_fOrderData && aOrder.OrderData == null)
            {
                throw new ArgumentException("OrderData");
            }

            // The order type selects the first request. INI and HIA go out unsecured, HPB without
            // public key digests, and H3K and HSA unsigned. Every other type starts with an
            // initialisation request and continues through the segmented phases.
            switch (aOrder.OrderType)
            {
            case "INI":
            case "HIA":
                m_nTransactionState = EbicsTransactionState.UnsecuredRequest;
                break;

            case "HPB":
                m_nTransactionState =
                        EbicsTransactionState.NoPubKeyDigestsRequest;
                break;

            case "H3K":
                m_nTransactionState = EbicsTransactionState.UnsignedRequest;
                break;

            case "HSA":
                m_nTransactionState = EbicsTransactionState.UnsignedRequest;
                break;

            default:
                m_nTransactionState = EbicsTransactionState.InitialisationRequest;
                break;
            }

            // Upload payloads are prepared once here, so every later request reads the finished
            // buffers; nothing is prepared for downloads.
            if (m_fUpload)
            {
                if (m_fSignatureData || m_fOrderData)
                {
                    if (m_fOrderData)
                    {
                        // The transfer buffer starts as the order's own data object; zipping below
                        // replaces the field with the zipped result.
                        m_aDataTransferBuffer = m_aOrder.OrderData;
                        TraceData(TraceLevel.Verbose,
                                "---- " + m_aOrder.OrderType + " request OrderData",
                                m_aDataTransferBuffer);
                    }
                    if (m_fSignatureData)
                    {
                        // Signatures are serialised to a UserSignatureData XML document for the
                        // contact's EBICS version and kept as bytes. The first data digest from
                        // the signatures goes out alongside them in the initialisation or unsigned
                        // request.
                        EbicsOrderSignatures aSignatures = m_aOrder.OrderSignatures;
                        System.Xml.XmlDocument xmlSignatureData = 
                                aSignatures.BuildSignatureDataXml("UserSignatureData", m_aContact.Version);
                        m_aSignatureDataBuffer = EbicsUtil.XmlToData(xmlSignatureData);
                        TraceXml(TraceLevel.Verbose,
                                "---- UserSignatureData",
                                xmlSignatureData);
                        m_aDataDigest = aSignatures.GetDataDigest()[0];
                    }

                    // Compression happens before encryption; the download path reverses this order
                    // by decrypting before unzipping.
                    if (m_fZipped)
                    {
                        if (m_aDataTransferBuffer != null)
                        {
                            m_aDataTransferBuffer = EbicsZipper.Zip(m_aDataTransferBuffer);
                        }
                        if (m_aSignatureDataBuffer != null)
                        {
                            m_aSignatureDataBuffer = EbicsZipper.Zip(m_aSignatureDataBuffer);
                        }
                    }

                    if (m_fEncrypted)
                    {
                        // Encryption needs the bank's encryption key, and that key's version
                        // selects the cipher. A version the factory returns no cipher for throws
                        // InvalidOperationException.
                        EbicsPubKeyInfo aBankEncryptionPubKey =
                                m_aContact.BankEncryptionPubKey;
                        if (aBankEncryptionPubKey == null)
                        {
                            throw new InvalidOperationException(
                                    "No BankEncryptionPubKey");
                        }
                        IEbicsCipher aCipher = EbicsCipherFactory.CreateCipher(
                                aBankEncryptionPubKey.Version);

                        if (aCipher == null)
                        {
                            throw new InvalidOperationException(
                                    "EncryptionPubKey.Version");
                        }
                        // One transaction key serves both the order data and the signature buffer.
                        // Nothing is reassigned here, so the buffers held in the fields are what
                        // the requests later send.
                        byte[] vbTransactionKey = aCipher.GenerateTransactionKey();
                        if (m_aDataTransferBuffer != null)
                        {
                            aCipher.Encrypt(vbTransactionKey, m_aDataTransferBuffer);
                        }
                        if (m_aSignatureDataBuffer != null)
                        {
                            aCipher.Encrypt(vbTransactionKey, m_aSignatureDataBuffer);
                        }
                        // Only the wrapped form of the transaction key, encrypted with the bank's
                        // public key, is kept; the initialisation request sends it in its data
                        // transfer element.
                        m_vbTransactionKey = aBankEncryptionPubKey.Encrypt(vbTransactionKey);
                    }
                }
            }
        }


        //  <summary>
        //  The product.
        //  </summary>

        public string Product
        {
            get
            {
                return m_sProduct;
            }
            set
            {
                // The value is trimmed first, and a null result is accepted. Otherwise more than
                // MAXPRODUCTLENGTH (64) characters throws ArgumentException. Example: a
                // 70-character name fails, while a 64-character one is stored.
                string sProduct = EbicsUtil.Trim(value);
                if (sProduct != null && sProduct.Length > MAXPRODUCTLENGTH)
                {
                    throw new ArgumentException("Product");
                }
                m_sProduct = sProduct;
            }
        }


        //  <summary>
        //  The product language.
        //  </summary>
        //  
        //  <remarks>
        //  Language codes are described in ISO 639-1.
        //  </remarks>

        public string ProductLanguage
        {
            get
            {
                return m_sProductLanguage;
            }
            set
            {
                // After trimming, the language must be null or exactly two characters, so 'de' is
                // stored and 'deu' throws ArgumentException.
                string sProductLanguage = EbicsUtil.Trim(value);
                if (sProductLanguage != null && sProductLanguage.Length != 2)
                {
                    throw new ArgumentException("ProductLanguage");
                }
                m_sProductLanguage = sProductLanguage;
            }
        }


        //  <summary>
        //  The product institute ID.
        //  </summary>

        public string ProductInstituteID
        {
            get
            {
                return m_sProductInstituteID;
            }
            set
            {
                // Same trimming rule as Product with a 64-character limit. The value is copied
                // into initialisation, unsecured, unsigned and no-digest requests.
                string sProductInstituteID = EbicsUtil.Trim(value);
                if (sProductInstituteID != null
                        && sProductInstituteID.Length > MAXPRODUCTINSTITUTEIDLENGTH)
                {
                    throw new ArgumentException("ProductInstituteID");
                }
                m_sProductInstituteID = sProductInstituteID;
            }
        }


        //  <summary>
        //  The timestamp of the most recent BankParameter check.
        //  </summary>
        //  
        //  <returns>
        //  The timestamp of the most recent BankParameter check.
        //  </returns>
        //  
        //  <remarks>
        //  The value is only valid after successfully completing the
        //  transaction.
        //  </remarks>

        public DateTime TimestampBankParameter
        {
            get
            {
                // Overwritten by every response that gets past the return-code and signature
                // checks, so after the transaction it holds the value from the last such response.
                return m_tTimestampBankParameter;
            }
        }


        //  <summary>
        //  The EBICS transaction ID that was used.
        //  </summary>
        //  
        //  <returns>
        //  The transaction ID.
        //  </returns>
        //  
        //  <remarks>
        //  The value is only valid after successfully completing the
        //  transaction.
        //  </remarks>

        public string TransactionID
        {
            get
            {
                // Null until the first response that carries a transaction ID; ProcessResponse
                // then fixes it and rejects any later response with a different ID.
                return m_sTransactionID;
            }
        }


        //  <summary>
        //  Returns the transaction state.
        //  </summary>
        //  
        //  <returns>
        //  The transaction state.
        //  </returns>

        public EbicsTransactionState TransactionState
        {
            get
            {
                // In state None, BuildRequest returns null and ProcessResponse throws.
                return m_nTransactionState;
            }
        }


        //  <summary>
        //  Executes the transaction.
        //  </summary>
        //  
        //  <param name="aTransport">Transportation layer instance.</param>
        //  
        //  <returns>
        //  The transaction error class.
        //  </returns>
        //  
        //  <remarks>
        //  The <paramref name="aTransport"/> parameter specifies the
        //  transportation layer. This is the hook for the actual
        //  data transmission via HTTP.
        //  </remarks>

        public EbicsErrorClass Execute(IEbicsTransport aTransport)
        {
            // The contact must have a host URL, and the license check must pass, before any
            // request is built.
            if (aTransport == null)
            {
                throw new ArgumentNullException();
            }
            if (m_aContact.HostURL == null)
            {
                throw new InvalidOperationException();
            }
            if (!EbicsLicense.HaveValidLicense)
            {
                throw new ApplicationException(
                        "No valid Galvira EBICS API license token found!");
            }

            TraceLine(TraceLevel.Info,
                    "---- Transaction " + m_aOrder.OrderType);

            // Each pass builds the request for the current state, sends it and lets
            // ProcessResponse move to the next state. Example for a three-segment upload:
            // initialisation, then transfers for segments 1, 2 and 3, after which the state
            // becomes None and the loop ends after four round trips.
            do
            {
                System.Xml.XmlDocument xmlRequest = BuildRequest();
                // A null request means the state was already None, so calling Execute again on a
                // finished transaction throws here.
                if (xmlRequest == null)
                {
                    throw new EbicsException("EbicsTransaction: No Request?");
                }

                System.Xml.XmlDocument xmlResponse;
                try
                {
                    // Transport exceptions are traced at Error level and rethrown unchanged,
                    // leaving the transaction state as it was.
                    xmlResponse = aTransport.SendRequest(this,
                            xmlRequest, m_aContact.HostURL);
                }
                catch (Exception ex)
                {
                    TraceLine(TraceLevel.Error,
                            "---- IEbicsTransport.SendRequest() Exception");
                    TraceLine(TraceLevel.Error,
                            ex.ToString());
                    throw;
                }
                if (xmlResponse == null)
                {
                    throw new EbicsException("EbicsTransaction: No Response!");
                }
                // False means the state reached None, whether by normal completion or because a
                // response ended the transaction.
                if (!ProcessResponse(xmlResponse))
                {
                    break;
                }

                EbicsReturnCode aTechnicalReturnCode =
                        m_aOrder.TechnicalReturnCode;
                EbicsReturnCode aBusinessReturnCode =
                        m_aOrder.BusinessReturnCode;
                // Return codes are read from the order, where ProcessResponse stored them. A
                // technical error stops the loop, except 061101, which the upload transfer handler
                // answers by resuming after the segment the server reports. A business error
                // always stops it.
                if (aTechnicalReturnCode != null
                        && aTechnicalReturnCode.Error
                        // recovery transaction
                        && aTechnicalReturnCode.ReturnCode != "061101")
                {
                    break;
                }
                if (aBusinessReturnCode != null
                        && aBusinessReturnCode.Error)
                {
                    break;
                }
            } while (true);

            // Both codes are traced after the loop, and the order's error class is the result, so
            // callers read the details from the order.
            TraceReturnCode(m_aOrder.TechnicalReturnCode);
            TraceReturnCode(m_aOrder.BusinessReturnCode);

            return m_aOrder.ErrorClass;
        }


        //  <summary>
        //  Builds the current transaction request.
        //  </summary>
        //  
        //  <remarks>
        //  Return null if there are no further requests.
        //  </remarks>

        public System.Xml.XmlDocument BuildRequest()
        {
            EbicsRequest aRequest;

            // Every state except None maps to one builder. The request is then serialised for the
            // contact's EBICS version together with the authentication operation, which may be
            // null.
            switch (m_nTransactionState)
            {
            case EbicsTransactionState.InitialisationRequest:
                aRequest = _BuildInitialisationRequest();
                break;

            case EbicsTransactionState.TransferRequest:
                aRequest = _BuildTransferRequest();
                break;

            case EbicsTransactionState.ReceiptRequest:
                aRequest = _BuildReceiptRequest();
                break;

            case EbicsTransactionState.UnsecuredRequest:
                aRequest = _BuildUnsecuredRequest();
                break;

            case EbicsTransactionState.UnsignedRequest:
                aRequest = _BuildUnsignedRequest();
                break;

            case EbicsTransactionState.NoPubKeyDigestsRequest:
                aRequest = _BuildNoPubKeyDigestsRequest();
                break;

            default:
                return null;
            }

            return aRequest.BuildMessage(
                    m_aContact.Version, m_aAuthSignOperation );
        }


        private EbicsRequest _BuildInitialisationRequest()
        {
            // The initialisation request carries the full identity, order details filled in by the
            // order itself and digests of both bank keys. Both BankAuthenticationPubKey and
            // BankEncryptionPubKey must therefore be set on the contact for any order that starts
            // here.
            EbicsRequest aRequest =
                    new EbicsRequest(EbicsRequestType.Request);

            aRequest.HostID = m_aContact.HostID;
            aRequest.TransactionPhase = EbicsTransactionPhase.Initialisation;
            aRequest.PartnerID = m_aContact.PartnerID;
            aRequest.UserID = m_aContact.UserID;
            aRequest.SystemID = m_aContact.SystemID;
            aRequest.ProductInstituteID = m_sProductInstituteID;
            aRequest.ProductLanguage = m_sProductLanguage;
            aRequest.Product = m_sProduct;

            m_aOrder.SetRequestOrderDetails(m_aContact, aRequest);

            aRequest.BankAuthenticationPubKeyDigest =
                        m_aContact.BankAuthenticationPubKey
                                .BuildPubKeyDigest("Authentication",
                                m_aContact.UsesCertificates);
            aRequest.BankEncryptionPubKeyDigest =
                        m_aContact.BankEncryptionPubKey
                                .BuildPubKeyDigest("Encryption",
                                m_aContact.UsesCertificates);
            aRequest.SecurityMedium = m_aContact.SecurityMedium;

            // Uploads reset the segment counter to 1 and announce the segment count of the
            // prepared buffer, or 0 when only signatures are sent. The wrapped transaction key and
            // encryption-key digest are added only for encrypted orders, and the signature buffer
            // with its digest only when signatures exist.
            if (m_fUpload)
            {
                m_nSegmentNumber = 1;
                m_nSegmentCount = (m_aDataTransferBuffer != null
                        ? m_aDataTransferBuffer.SegmentCount : 0);

                aRequest.NumSegments = m_nSegmentCount;
                EbicsDataTransfer aDataTransfer = new EbicsDataTransfer();
                if (m_fEncrypted)
                {
                    aDataTransfer.EncryptionPubKeyDigest =
                        m_aContact.BankEncryptionPubKey.BuildPubKeyDigest(
                                 "EncryptionPubKeyDigest", 
                                 m_aContact.UsesCertificates);
                    aDataTransfer.TransactionKey = m_vbTransactionKey;
                }
                if (m_fSignatureData)
                {
                    aDataTransfer.SignatureDataBuffer = m_aSignatureDataBuffer;
                    aDataTransfer.DataDigest = m_aDataDigest;
                }
                aRequest.DataTransfer = aDataTransfer;
            }

            return aRequest;
        }


        private EbicsRequest _BuildTransferRequest()
        {
            EbicsRequest aRequest =
                    new EbicsRequest(EbicsRequestType.Request);

            aRequest.HostID = m_aContact.HostID;
            // Transfer requests identify the transaction only by host and by the ID received at
            // initialisation.
            aRequest.TransactionID = m_sTransactionID;
            aRequest.TransactionPhase = EbicsTransactionPhase.Transfer;

            if (m_fUpload)
            {
                // Uploads send the segment that m_nSegmentNumber points at and flag it as last
                // when it equals the buffer's segment count; with three segments, segment 3 goes
                // out with LastSegment true.
                aRequest.SegmentNumber = m_nSegmentNumber;
                aRequest.LastSegment =
                        (m_aDataTransferBuffer.SegmentCount == m_nSegmentNumber);

                EbicsDataTransfer aDataTransfer = new EbicsDataTransfer();
                aDataTransfer.OrderDataBuffer =
                        m_aDataTransferBuffer.GetSegment(m_nSegmentNumber);
                aRequest.DataTransfer = aDataTransfer;
            }
            else
            {
                // Downloads only name the segment they expect next; the data comes back in the
                // response.
                aRequest.SegmentNumber = m_nSegmentNumber;
            }

            return aRequest;
        }


        /// <summary>
        /// The receipt request closes a download and carries nothing beyond host and transaction
        /// ID.
        /// </summary>
        private EbicsRequest _BuildReceiptRequest()
        {
            EbicsRequest aRequest =
                    new EbicsRequest(EbicsRequestType.Request);

            aRequest.HostID = m_aContact.HostID;
            aRequest.TransactionID = m_sTransactionID;
            aRequest.TransactionPhase = EbicsTransactionPhase.Receipt;

            return aRequest;
        }


        private EbicsRequest _BuildUnsecuredRequest()
        {
            EbicsRequest aRequest =
                    new EbicsRequest( EbicsRequestType.UnsecuredRequest );

            aRequest.HostID = m_aContact.HostID;
            aRequest.PartnerID = m_aContact.PartnerID;
            aRequest.UserID = m_aContact.UserID;
            aRequest.SystemID = m_aContact.SystemID;
            aRequest.ProductInstituteID = m_sProductInstituteID;
            aRequest.ProductLanguage = m_sProductLanguage;
            aRequest.Product = m_sProduct;

            m_aOrder.SetRequestOrderDetails(m_aContact, aRequest);

            // The security medium is the contact's own, except for an order whose AdminOrderType
            // is HIA, which sends the fixed value 0000.
            aRequest.SecurityMedium = (
                    m_aOrder.AdminOrderType == "HIA" ? "0000"
                            : m_aContact.SecurityMedium);

            // The whole order data goes out in this one request, without segments or a transaction
            // ID.
            EbicsDataTransfer aDataTransfer = new EbicsDataTransfer();
            aDataTransfer.OrderDataBuffer = m_aDataTransferBuffer;
            aRequest.DataTransfer = aDataTransfer;

            return aRequest;
        }


        /// <summary>
        /// Used for HPB. No data transfer element is attached, because the order data arrives in
        /// the response.
        /// </summary>
        private EbicsRequest _BuildNoPubKeyDigestsRequest()
        {
            EbicsRequest aRequest =
                    new EbicsRequest(EbicsRequestType.NoPubKeyDigestsRequest);

            aRequest.HostID = m_aContact.HostID;
            aRequest.PartnerID = m_aContact.PartnerID;
            aRequest.UserID = m_aContact.UserID;
            aRequest.SystemID = m_aContact.SystemID;
            aRequest.ProductInstituteID = m_sProductInstituteID;
            aRequest.ProductLanguage = m_sProductLanguage;
            aRequest.Product = m_sProduct;

            m_aOrder.SetRequestOrderDetails(m_aContact, aRequest);

            // This request type sends the fixed security medium 0000 regardless of the contact's
            // setting.
            aRequest.SecurityMedium = "0000";

            return aRequest;
        }


        private EbicsRequest _BuildUnsignedRequest()
        {
            EbicsRequest aRequest =
                    new EbicsRequest(EbicsRequestType.UnsignedRequest);

            aRequest.HostID = m_aContact.HostID;
            aRequest.PartnerID = m_aContact.PartnerID;
            aRequest.UserID = m_aContact.UserID;
            aRequest.SystemID = m_aContact.SystemID;
            aRequest.ProductInstituteID = m_sProductInstituteID;
            aRequest.ProductLanguage = m_sProductLanguage;
            aRequest.Product = m_sProduct;

            m_aOrder.SetRequestOrderDetails(m_aContact, aRequest);

            aRequest.SecurityMedium = m_aContact.SecurityMedium;

            // Signature data, digest and order data travel together in one message; any of them
            // may be null when the constructor prepared nothing for it.
            EbicsDataTransfer aDataTransfer = new EbicsDataTransfer();
            aDataTransfer.SignatureDataBuffer = m_aSignatureDataBuffer;
            aDataTransfer.DataDigest = m_aDataDigest;
            aDataTransfer.OrderDataBuffer = m_aDataTransferBuffer;
            aRequest.DataTransfer = aDataTransfer;

            return aRequest;
        }


        //  <summary>
        //  Processes the response XML document from the server.
        //  </summary>
        //  
        //  <param name="xmlDocument">
        //  Response XML document from the server. May not be null.
        //  </param>
        //  
        //  <returns>
        //  True if the transaction can and has to continue, false otherwise.
        //  </returns>

        public bool ProcessResponse(System.Xml.XmlDocument xmlDocument)
        {
            // A response can only be processed while a request is outstanding, so state None
            // throws.
            if (xmlDocument == null)
            {
                throw new ArgumentNullException();
            }
            if (m_nTransactionState == EbicsTransactionState.None)
            {
                throw new InvalidOperationException();
            }

            // The parsed message must be a response, or the cast fails with InvalidCastException.
            // Return codes go to the order first, so they are available even when a later check
            // ends the transaction.
            EbicsResponse aResponse =
                    (EbicsResponse) EbicsMessage.CreateMessage(xmlDocument);
            aResponse.ParseMessage(xmlDocument);
            m_aOrder.SetReturnCodes(aResponse.TechnicalReturnCode,
                    aResponse.BusinessReturnCode);

            // Appending an empty string turns a null return code into an empty string, so this
            // comparison cannot throw. Return code 091008 ends the transaction at once, before the
            // signature and ID checks.
            if (aResponse.TechnicalReturnCode.ReturnCode + "" == "091008")
            {
                m_nTransactionState = EbicsTransactionState.None;
                return false;
            }

            // A present authentication signature must verify against the bank's authentication
            // key, or the state is cleared and EbicsException thrown. A missing signature is
            // tolerated only in the key-management states; in the initialisation, transfer and
            // receipt states it ends the transaction with false.
            if (aResponse.AuthSignature)
            {
                if (!aResponse.VerifyAuthSignature(m_aContact.BankAuthenticationPubKey))
                {
                    m_nTransactionState = EbicsTransactionState.None;
                    throw new EbicsException(
                            "AuthSignature of response could not be verified.");
                }
            }
            else if (m_nTransactionState == EbicsTransactionState.InitialisationRequest
                    || m_nTransactionState == EbicsTransactionState.TransferRequest
                    || m_nTransactionState == EbicsTransactionState.ReceiptRequest)
            {
                TraceLine(TraceLevel.Error,
                        "Response without AuthSignature.");
                m_nTransactionState = EbicsTransactionState.None;
                return false;
            }

            m_tTimestampBankParameter = aResponse.TimestampBankParameter;

            // The first response with an ID fixes m_sTransactionID. Responses without an ID are
            // accepted, but a different ID throws.
            if (aResponse.TransactionID != null)
            {
                if (m_sTransactionID == null)
                {
                    m_sTransactionID = aResponse.TransactionID;
                }
                else if (m_sTransactionID != aResponse.TransactionID)
                {
                    throw new EbicsException(
                            "TransactionID in response does not match" +
                            " our TransactionID.");
                }
            }

            // Each handler returns the next state; receipt and key-management responses always end
            // the transaction after one response.
            switch (m_nTransactionState)
            {
            case EbicsTransactionState.InitialisationRequest:
                if (m_fUpload)
                {
                    m_nTransactionState =
                            _ProcessUploadInitialisationResponse(aResponse);
                }
                else
                {
                    m_nTransactionState =
                            _ProcessDownloadInitialisationResponse(aResponse);
                }
                break;

            case EbicsTransactionState.TransferRequest:
                if (m_fUpload)
                {
                    m_nTransactionState =
                            _ProcessUploadTransferResponse(aResponse);
                }
                else
                {
                    m_nTransactionState =
                            _ProcessDownloadTransferResponse(aResponse);
                }
                break;

            case EbicsTransactionState.ReceiptRequest:
                m_nTransactionState = EbicsTransactionState.None;
                break;

            case EbicsTransactionState.UnsecuredRequest:
            case EbicsTransactionState.UnsignedRequest:
            case EbicsTransactionState.NoPubKeyDigestsRequest:
                _ProcessKeyManagementResponse( aResponse );
                m_nTransactionState = EbicsTransactionState.None;
                break;
            }

            return (m_nTransactionState != EbicsTransactionState.None);
        }


        private EbicsTransactionState _ProcessUploadInitialisationResponse(
                EbicsResponse aResponse)
        {
            // From H003 on, the order ID from the server is copied to the order, even when the
            // return code below reports failure.
            if( m_aContact.Version >= EbicsVersion.H003 )
                m_aOrder.OrderID = aResponse.OrderID;

            if (!aResponse.TechnicalReturnCode.Success)
            {
                return EbicsTransactionState.None;
            }

            // A signature-only upload has no transfer buffer and therefore finishes after
            // initialisation. Otherwise transfers start at segment 1, as set when the
            // initialisation request was built.
            if ((m_aDataTransferBuffer != null))
            {
                return EbicsTransactionState.TransferRequest;
            }

            return EbicsTransactionState.None;
        }


        private EbicsTransactionState _ProcessUploadTransferResponse(
                EbicsResponse aResponse)
        {
            EbicsDataTransfer aDataTransfer = aResponse.DataTransfer;
            EbicsReturnCode aTechnicalReturnCode = aResponse.TechnicalReturnCode;
            // On success the server must confirm the segment just sent; the counter then advances,
            // and once it passes the segment count the upload is complete.
            if (aTechnicalReturnCode.Success)
            {
                if (aResponse.SegmentNumber < 0)
                {
                    // Note - some implementations do not confirm last segment.
                    return EbicsTransactionState.None;
                }

                // A confirmation for any other segment throws rather than resending.
                if (aResponse.SegmentNumber != m_nSegmentNumber)
                {
                    throw new EbicsException("Unexpected SegmentNumber" +
                            " with upload response.");
                }
                // Example with two segments: confirming 1 sets the counter to 2 and another
                // transfer follows; confirming 2 sets it to 3, which exceeds the count, so the
                // state becomes None.
                m_nSegmentNumber = aResponse.SegmentNumber + 1;

                if (m_nSegmentNumber <= m_aDataTransferBuffer.SegmentCount)
                {
                    return EbicsTransactionState.TransferRequest;
                }

                return EbicsTransactionState.None;
            }

            // Return code 061101 carries the server's last received segment, which must lie
            // between 1 and the announced count, and sending resumes with the following segment.
            // Example: with four segments and a reported 2, segments 3 and 4 are sent next.
            if (aTechnicalReturnCode.ReturnCode == "061101")
            {
                if ((aResponse.SegmentNumber == 0)
                        || (aResponse.SegmentNumber > m_nSegmentCount))
                {
                    throw new EbicsException("Invalid SegmentNumber" +
                            " with EBICS_TX_RECOVERY_SYNC.");
                }
                m_nSegmentNumber = aResponse.SegmentNumber + 1;

                if (m_nSegmentNumber <= m_aDataTransferBuffer.SegmentCount)
                {
                    return EbicsTransactionState.TransferRequest;
                }

                return EbicsTransactionState.None;
            }

            // Any other technical error ends the upload, and Execute then stops on the error code
            // as well.
            return EbicsTransactionState.None;
        }


        private EbicsTransactionState
                _ProcessDownloadInitialisationResponse(
                EbicsResponse aResponse)
        {
            if (!aResponse.TechnicalReturnCode.Success)
            {
                return EbicsTransactionState.None;
            }

            // A response without a data transfer element means there is nothing to download; the
            // transaction ends without a receipt.
            if (aResponse.DataTransfer != null)
            {
                // At most MAXSEGMENTCOUNT (5000) segments are accepted, and the segment array is
                // always allocated at that size regardless of NumSegments.
                if (aResponse.NumSegments > MAXSEGMENTCOUNT)
                {
                    throw new EbicsException(string.Format(
                            "NumSegments {0} > {1} not supported!",
                            aResponse.NumSegments, MAXSEGMENTCOUNT));
                }

                m_nSegmentCount = aResponse.NumSegments;
                m_nSegmentNumber = 1;
                m_vDownloadDataBuffers = new EbicsDataBuffer[MAXSEGMENTCOUNT];

                // For encrypted orders, the transaction key from the response is unwrapped with
                // the private-key operation passed to the constructor.
                if (m_fEncrypted)
                {
                    if (m_aDecryptOperation == null)
                    {
                        throw new EbicsException(
                                "Decrypt: Key not found.");
                    }
                    m_vbTransactionKey = m_aDecryptOperation.Decrypt(
                            aResponse.DataTransfer.TransactionKey);
                }
                // The initialisation response already carries segment 1, so it goes straight to
                // the transfer handler, which stores it and decides whether more transfers or the
                // receipt follow.
                return _ProcessDownloadTransferResponse(aResponse);
            }

            return EbicsTransactionState.None;
        }


        private EbicsTransactionState _ProcessDownloadTransferResponse(
                EbicsResponse aResponse)
        {
            EbicsDataTransfer aDataTransfer = aResponse.DataTransfer;
            if (!aResponse.TechnicalReturnCode.Success)
            {
                return EbicsTransactionState.None;
            }

            // Segment numbers above 5000 throw, because the array has only that many slots. A
            // mismatch with the expected number, or a missing data buffer, is only traced, and the
            // segment is stored at its reported position anyway.
            int nSegmentNumber = aResponse.SegmentNumber;
            if (nSegmentNumber > MAXSEGMENTCOUNT)
            {
                throw new EbicsException(string.Format(
                        "SegmentNumber {0} > {1}!", nSegmentNumber,
                        MAXSEGMENTCOUNT));

            }
            if (nSegmentNumber != m_nSegmentNumber)
            {
                TraceLine(TraceLevel.Error,
                        "Unexpected segment number. " +
                        string.Format( "Expected {0}/{1} got {2}",
                        m_nSegmentNumber, m_nSegmentCount, nSegmentNumber));
            }
            if( aDataTransfer.OrderDataBuffer == null )
            {
                TraceLine(TraceLevel.Error,
                        "Missing order data buffer!");
            }
            // The slot index is the segment number minus one, so segment 1 goes to index 0.
            m_vDownloadDataBuffers[ nSegmentNumber-1 ] =
                    aDataTransfer.OrderDataBuffer;

            // The LastSegment flag, not the announced count, decides when to assemble; a
            // disagreement between the two is only traced.
            if (aResponse.LastSegment)
            {
                if (nSegmentNumber != m_nSegmentCount)
                {
                    TraceLine(TraceLevel.Error,
                            "LastSegment set, but NumSegments not reached " +
                            string.Format("({0}/{1}!",
                            nSegmentNumber, m_nSegmentCount));
                }

                // Buffers are joined in order from index 0 up to the last segment's index, each
                // slot is cleared after use, and the array is dropped afterwards. Example: last
                // segment 3 appends indexes 1 and 2 to the buffer from index 0. Without a first
                // buffer, an empty buffer is the starting point.
                m_aDataTransferBuffer =
                        m_vDownloadDataBuffers[0] ?? new EbicsDataBuffer();
                m_vDownloadDataBuffers[0] = null;
                for (int nIndex = 1; nIndex < nSegmentNumber; nIndex++)
                {
                    EbicsDataBuffer aDataBuffer =
                            m_vDownloadDataBuffers[nIndex];
                    m_vDownloadDataBuffers[nIndex] = null;
                    m_aDataTransferBuffer.AppendDataBuffer(aDataBuffer);
                }
                m_vDownloadDataBuffers = null;

                // Decryption uses a cipher chosen by the contact's EncryptionVersion and the
                // unwrapped key. It runs before unzipping, the reverse of the upload preparation.
                if (m_fEncrypted)
                {
                    IEbicsCipher aCipher = EbicsCipherFactory.CreateCipher(
                           m_aContact.EncryptionVersion);
                    aCipher.Decrypt(m_vbTransactionKey, m_aDataTransferBuffer);
                }

                if (m_fZipped)
                {
                    m_aDataTransferBuffer = EbicsZipper.Unzip(
                            m_aDataTransferBuffer);
                }

                TraceData(TraceLevel.Verbose,
                        "---- " + m_aOrder.OrderType + " response OrderData",
                        m_aDataTransferBuffer);

                // The order receives the plain data and parses it for the contact's version, and a
                // receipt request follows.
                m_aOrder.OrderData = m_aDataTransferBuffer;
                m_aOrder.ProcessResponseOrderData(m_aContact.Version);

                return EbicsTransactionState.ReceiptRequest;
            }

            // Reaching the announced count without LastSegment is traced, and another transfer
            // request is still built.
            if (nSegmentNumber >= m_nSegmentCount)
            {
                TraceLine(TraceLevel.Error,
                        "NumSegments reached, but LastSegment not set " +
                        string.Format("({0}/{1}!",
                        nSegmentNumber, m_nSegmentCount));
            }

            m_nSegmentNumber = nSegmentNumber + 1;

            return EbicsTransactionState.TransferRequest;
        }


        private void _ProcessKeyManagementResponse(EbicsResponse aResponse)
        {
            // Key-management responses are only read when the attribute announced order data and
            // the response carries a data transfer element; otherwise the order receives no
            // response data.
            if (!m_fOrderData)
            {
                return;
            }

            EbicsDataTransfer aDataTransfer = aResponse.DataTransfer;
            if (aDataTransfer == null)
            {
                return;
            }

            m_aDataTransferBuffer = aDataTransfer.OrderDataBuffer;

            // Decryption happens only when the response carries a transaction key; without one,
            // the buffer is unzipped as received.
            if (m_fEncrypted && aDataTransfer.TransactionKey != null)
            {
                if (m_aDecryptOperation == null)
                {
                    throw new EbicsException("Decrypt: Key not found.");
                }
                m_vbTransactionKey = m_aDecryptOperation.Decrypt(
                        aDataTransfer.TransactionKey);
                IEbicsCipher aCipher = EbicsCipherFactory.CreateCipher(
                        m_aContact.EncryptionVersion);
                aCipher.Decrypt(m_vbTransactionKey, m_aDataTransferBuffer);
            }

            if (m_fZipped)
            {
                m_aDataTransferBuffer = EbicsZipper.Unzip(
                        m_aDataTransferBuffer);
            }

            TraceData(TraceLevel.Verbose,
                    "---- " + m_aOrder.OrderType + " response OrderData",
                    m_aDataTransferBuffer);

            m_aOrder.OrderData = m_aDataTransferBuffer;
            m_aOrder.ProcessResponseOrderData(m_aContact.Version);
        }


        private static (string product, string culture) 
                _GetProductInformation(EbicsContact aContact)
        {
            return _GetProductInformation(aContact.ContactFolder);
        }


        /// <summary>
        /// The contact folder may supply name and language through IEbicsProductInfo. Null or empty
        /// values fall back to a name built from a fixed prefix and the API version, and to the
        /// language de.
        /// </summary>
        private static (string product, string culture)
                _GetProductInformation(IEbicsContactFolder aContactFolder)
        {
            string product = null;
            string culture = null;

            if (aContactFolder is
                    IEbicsProductInfo aProductInfo)
            {
                product = aProductInfo.ProductName;
                culture = aProductInfo.ProductLanguage;
            }

            if (string.IsNullOrEmpty(product))
            {
                string version = EbicsUtil.ApiVersion.ToString();
                product = "Galvira EBICS " + version;
            }
            if (string.IsNullOrEmpty(culture))
            {
                culture = "de";
            }

            return (product, culture);
        }


        private EbicsContact                    m_aContact;
        private EbicsOrder                      m_aOrder;
        /// <summary>
        /// For uploads, this holds the outgoing order data after zipping and encryption; after a
        /// download, it holds the assembled, decrypted and unzipped data. For key-management orders
        /// it is replaced by the response data.
        /// </summary>
        private EbicsDataBuffer                 m_aDataTransferBuffer;
        private EbicsDataBuffer                 m_aSignatureDataBuffer;
        private EbicsDataDigest                 m_aDataDigest;
        private IEbicsSecurityOperations        m_aDecryptOperation;
        private IEbicsSecurityOperations        m_aAuthSignOperation;

        private string                          m_sProduct;
        private string                          m_sProductLanguage;
        private string                          m_sProductInstituteID;
        private DateTime                        m_tTimestampBankParameter;

        private bool                            m_fUpload;
        private bool                            m_fOrderData;
        private bool                            m_fSignatureData;
        private bool                            m_fZipped;
        private bool                            m_fEncrypted;

        private string                          m_sTransactionID;
        /// <summary>
        /// Drives BuildRequest and ProcessResponse; None ends the transaction.
        /// </summary>
        private EbicsTransactionState           m_nTransactionState;
        /// <summary>
        /// For uploads this is the key wrapped with the bank's public key; for downloads it is the
        /// key unwrapped by the decrypt operation.
        /// </summary>
        private byte[]                          m_vbTransactionKey;
        /// <summary>
        /// The 1-based number of the next segment to send or to expect.
        /// </summary>
        private int                             m_nSegmentNumber;
        private int                             m_nSegmentCount;
        /// <summary>
        /// One slot per download segment, indexed by segment number minus one. It exists only
        /// between the download initialisation and the last segment.
        /// </summary>
        private EbicsDataBuffer[]               m_vDownloadDataBuffers;

        public const int                        MAXPRODUCTLENGTH            = 64;
        public const int                        MAXPRODUCTINSTITUTEIDLENGTH = 64;
        /// <summary>
        /// Limits both the announced segment count and each individual download segment number.
        /// </summary>
        private const int                       MAXSEGMENTCOUNT             = 5000;
    }


    /// <summary>
    /// Maps the three real transaction phases to their names and back. ToString throws
    /// InvalidOperationException for the Null phase or any other value.
    /// </summary>
    public static class EbicsTransactionPhaseConverter
    {
        public static string ToString(EbicsTransactionPhase nTransactionPhase)
        {
            string sTransactionPhase = null;

            switch (nTransactionPhase)
            {
            case EbicsTransactionPhase.Initialisation:
                sTransactionPhase = "Initialisation";
                break;

            case EbicsTransactionPhase.Transfer:
                sTransactionPhase = "Transfer";
                break;

            case EbicsTransactionPhase.Receipt:
                sTransactionPhase = "Receipt";
                break;

            default:
                throw new InvalidOperationException();
            }

            return sTransactionPhase;
        }


        public static EbicsTransactionPhase FromString(
                string sTransactionPhase)
        {
            EbicsTransactionPhase nTransactionPhase =
                EbicsTransactionPhase.Null;

            // Matching is exact and case-sensitive, so 'transfer' or a null string throws, and the
            // Null default is never returned.
            switch (sTransactionPhase)
            {
            case "Initialisation":
                nTransactionPhase = EbicsTransactionPhase.Initialisation;
                break;

            case "Transfer":
                nTransactionPhase = EbicsTransactionPhase.Transfer;
                break;

            case "Receipt":
                nTransactionPhase = EbicsTransactionPhase.Receipt;
                break;

            default:
                throw new InvalidOperationException();
            }

            return nTransactionPhase;
        }
    }


    /// <summary>
    /// Unknown corresponds to null in both directions, so a missing transfer type round-trips; any
    /// other string or enum value throws InvalidOperationException.
    /// </summary>
    public static class EbicsTransferTypeConverter
    {
        public static string ToString(EbicsTransferType nTransferType)
        {
            string sTransferType;

            switch (nTransferType)
            {
            case EbicsTransferType.Unknown:
                sTransferType = null;
                break;

            case EbicsTransferType.Upload:
                sTransferType = "Upload";
                break;

            case EbicsTransferType.Download:
                sTransferType = "Download";
                break;

            default:
                throw new InvalidOperationException();
            }

            return sTransferType;
        }


        public static EbicsTransferType FromString( string sTransferType )
        {
            EbicsTransferType nTransferType;

            switch (sTransferType)
            {
            case null:
                nTransferType = EbicsTransferType.Unknown;
                break;

            case "Upload":
                nTransferType = EbicsTransferType.Upload;
                break;

            case "Download":
                nTransferType = EbicsTransferType.Download;
                break;

            default:
                throw new InvalidOperationException();
            }

            return nTransferType;
        }
    }
}
