/*
 * Holds the details of one EBICS order: its identity, data digest, display file, payment totals,
 * signing state, signers and originator. ParseXml first resets every field, then reads an
 * OrderDetails element, and, if a display file was present, ends by scanning its text through
 * ParseDisplayFile and _ParseNameValue. The scan mostly fills values that are still empty, though
 * some labels overwrite. BuildXml writes the full element, and BuildHVUOrderDetails,
 * BuildHVZOrderDetails and BuildHVDResponseOrderData write narrower shapes from the same fields.
 * AugmentOrderDetails merges another instance by copying only the values that are unset here.
 * OrderType and Service share one backing object, m_aServiceOrOrderType.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;

using Galvira.Sepa;

namespace Galvira.EBICS
{
    /// <summary>
    /// EBICS order details.
    /// </summary>
    public class EbicsOrderDetails : EbicsElement
    {
        // local fields

        private EbicsServiceOrderType m_aServiceOrOrderType = new EbicsServiceOrderType();
        private string m_sLocalName;
        private string m_sOrderID;
        /// <summary>
        /// Digest of the order data. AugmentOrderDetails copies it together with
        /// m_nSignatureVersion. _AppendDataDigest writes it as base64 text with an optional
        /// SignatureVersion attribute.
        /// </summary>
        private EbicsDataBuffer m_aDataDigest;
        /// <summary>
        /// EbicsSecurityCode.None means no SignatureVersion attribute is written, and it is what
        /// ParseXml leaves when the attribute is missing or empty.
        /// </summary>
        private EbicsSecurityCode m_nSignatureVersion;
        /// <summary>
        /// Kept as decoded text. It is converted to and from base64 with EbicsUtil.LatinEncoding by
        /// _AppendDisplayFile and ParseXml.
        /// </summary>
        private string m_sDisplayFile;
        /// <summary>
        /// Set by ParseDisplayFile from the first plain line after the "====" rule. BuildXml and
        /// ParseXml carry it in an element named "m_sTitle".
        /// </summary>
        private string m_sTitle;
        /// <summary>
        /// Filled only from the display-file label "Summe der Kontonummern". Like the bank-code sum
        /// below, it goes to XML only through BuildXml under its field name.
        /// </summary>
        private string m_sAcctNoCheckSum;
        private string m_sBankCodeCheckSum;
        /// <summary>
        /// DateTime.MinValue means no date: BuildXml then omits the element, and
        /// AugmentOrderDetails treats it as empty.
        /// </summary>
        private DateTime m_tScheduledDate;
        private string m_sBatchReference;
        private bool m_fOrderDataAvailable;
        private int m_nOrderDataSize;
        private bool m_fOrderDetailsAvailable;
        private int m_nTotalOrders;
        /// <summary>
        /// Zero counts as not set, both when merging and when the display file is scanned, so a
        /// real total of zero cannot be told apart from a missing one.
        /// </summary>
        private decimal m_nTotalAmount;
        /// <summary>
        /// Can be replaced, even with null, whenever _ParseTotalAmount succeeds, because that
        /// method sets amount and currency together.
        /// </summary>
        private string m_sCurrency;
        private string m_sFirstOrderPartyInfo;
        private EbicsAccountInfo m_aFirstOrderAccountInfo;
        /// <summary>
        /// Decides whether a SigningInfo element is written. The setters of ReadyToBeSigned,
        /// NumSigRequired and NumSigDone all switch it on.
        /// </summary>
        private bool m_fSigningInfo;
        private bool m_fReadyToBeSigned;
        private int m_nNumSigRequired;
        private int m_nNumSigDone;
        /// <summary>
        /// Created once in the constructor and never replaced. ParseXml empties it with Clear, and
        /// SignerInfos hands out this same list.
        /// </summary>
        private EbicsHVSignerInfos m_vSignerInfos;
        private EbicsHVSignerInfo m_aOriginatorInfo;
        /// <summary>
        /// Written only for EBICS version H005 and later; see _AppendAdditionalOrderInfo.
        /// </summary>
        string m_sAdditionalOrderInfo;


        /// <summary>
        /// Constructor.
        /// </summary>
        public EbicsOrderDetails()
        {
            // Only the signer list and the service/order type holder are allocated up front. Every
            // other reference field starts null, and the code below uses null to mean unset.
            m_vSignerInfos = new EbicsHVSignerInfos();
        }
        /// <summary>
        /// OrderType and Service both read and write m_aServiceOrOrderType, the holder for the
        /// schema's choice between an order type and a service. Setting one does not clear the
        /// other here.
        /// </summary>
        public string OrderType
        {
            get
            {
                return m_aServiceOrOrderType.OrderType;
            }
            set
            {
                m_aServiceOrOrderType.OrderType = value;
            }
        }

        public EbicsService Service
        {
            get
            {
                return m_aServiceOrOrderType.Service;
            }
            set
            {
                m_aServiceOrOrderType.Service = value;
            }
        }

        /// <summary>
        /// Classifies the order as credit transfer (true), direct debit (false) or unknown (null).
        /// The service name is checked first, and the order type is consulted only when there is no
        /// service or its name is not listed. For example, a service named "SDD" yields false
        /// whatever the order type. With no service, order type "CCT" yields true, and an unlisted
        /// type such as "XYZ" yields null.
        /// </summary>
        public bool? IsCreditTransfer()
        {
            EbicsService aService = m_aServiceOrOrderType.Service;
            // A null service gives a null name. A C# string switch on null matches no case label,
            // so control goes to the default branch.
            string sServiceName = (aService == null) ? null : aService.ServiceName;

            switch (sServiceName)
            {
                case "DCT":
                case "MCT":
                case "SCI":
                case "SCT":
                case "XCT":
                    return true;
                case "DDD":
                case "SDD":
                case "XDD":
                    return false;
                default:
                    // Fallback when the service did not decide: the order type code alone chooses
                    // the result.
                    string sOrderType = m_aServiceOrOrderType.OrderType;
                    switch (sOrderType)
                    {
                        // upload credit transfer
                        case "AZV":
                        case "CCC":
                        case "CCM":
                        case "CCS":
                        case "CCT":
                        case "CCU":
                        case "CCX":
                        case "CIP":
                        case "CIS":
                        case "CIV":
                        case "CIX":
                        case "CTV":
                        case "VCS":
                        case "VCX":
                        case "VIS":
                        case "VIX":
                        case "XE2":
                        case "XET":
                        case "XG1":
                        case "YE1":
                        case "YE4":
                        case "YE5":
                        case "YE6":
                        case "YE7":
                        case "YE8":
                            return true;

                        // upload direct debit
                        case "C1C":
                        case "C1S":
                        case "C1X":
                        case "C2C":
                        case "C2S":
                        case "C2X":
                        case "CD1":
                        case "CDB":
                        case "CDC":
                        case "CDD":
                        case "CDS":
                        case "CDX":
                        case "SDD":
                        case "XE3":
                        case "XE4":
                        case "XL1":
                        case "XL2":
                        case "XL3":
                        case "XL4":
                        case "XL5":
                        case "XL6":
                            return false;
                    }
                    // An order type that matches neither list leaves the outer switch here, and
                    // the method returns null.
                    break;
            }
            return null;
        }

        public string OrderID
        {
            get
            {
                return m_sOrderID;
            }
            set
            {
                m_sOrderID = value;
            }
        }

        /// <summary>
        /// Rejects negative sizes; zero is allowed. ParseXml and AugmentOrderDetails assign the
        /// field directly, so this check applies only to callers of the property.
        /// </summary>
        public int OrderDataSize
        {
            get
            {
                return m_nOrderDataSize;
            }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentException("OrderDataSize");
                }

                m_nOrderDataSize = value;
            }
        }

        /// <summary>
        /// Setting the text does not parse it. Title, totals and account data come from it only
        /// when ParseDisplayFile is called, which ParseXml does at its end.
        /// </summary>
        public string DisplayFile
        {
            get
            {
                return m_sDisplayFile;
            }
            set
            {
                m_sDisplayFile = value;
            }
        }

        /// <summary>
        /// Set independently of SignatureVersion here, whereas AugmentOrderDetails takes both from
        /// the same source as a pair.
        /// </summary>
        public EbicsDataBuffer DataDigest
        {
            get
            {
                return m_aDataDigest;
            }
            set
            {
                m_aDataDigest = value;
            }
        }

        public EbicsSecurityCode SignatureVersion
        {
            get
            {
                return m_nSignatureVersion;
            }
            set
            {
                m_nSignatureVersion = value;
            }
        }

        /// <summary>
        /// _AppendOrderDataInfo writes this flag whether it is true or false, because the schemas
        /// list it as required.
        /// </summary>
        public bool OrderDataAvailable
        {
            get
            {
                return m_fOrderDataAvailable;
            }
            set
            {
                m_fOrderDataAvailable = value;
            }
        }

        public bool OrderDetailsAvailable
        {
            get
            {
                return m_fOrderDetailsAvailable;
            }
            set
            {
                m_fOrderDetailsAvailable = value;
            }
        }

        /// <summary>
        /// Zero is treated as unset: the display-file scan and AugmentOrderDetails fill it only
        /// while it is zero.
        /// </summary>
        public int TotalOrders
        {
            get
            {
                return m_nTotalOrders;
            }
            set
            {
                m_nTotalOrders = value;
            }
        }

        /// <summary>
        /// _AppendPaymentOrderDetails always writes this value, so a zero amount produces an
        /// element holding 0.
        /// </summary>
        public decimal TotalAmount
        {
            get
            {
                return m_nTotalAmount;
            }
            set
            {
                m_nTotalAmount = value;
            }
        }

        public string Currency
        {
            get
            {
                return m_sCurrency;
            }
            set
            {
                m_sCurrency = value;
            }
        }

        public string FirstOrderPartyInfo
        {
            get
            {
                return m_sFirstOrderPartyInfo;
            }
            set
            {
                m_sFirstOrderPartyInfo = value;
            }
        }

        public EbicsAccountInfo FirstOrderAccountInfo
        {
            get
            {
                return m_aFirstOrderAccountInfo;
            }
            set
            {
                m_aFirstOrderAccountInfo = value;
            }
        }

        /// <summary>
        /// Setting this to false suppresses the SigningInfo element even when signature counts were
        /// set before.
        /// </summary>
        public bool SigningInfo
        {
            get
            {
                return m_fSigningInfo;
            }
            set
            {
                m_fSigningInfo = value;
            }
        }

        /// <summary>
        /// Any assignment, false included, switches SigningInfo on, so the SigningInfo element is
        /// then written with all three attributes.
        /// </summary>
        public bool ReadyToBeSigned
        {
            get
            {
                return m_fReadyToBeSigned;
            }
            set
            {
                m_fReadyToBeSigned = value;
                m_fSigningInfo = true;
            }
        }

        /// <summary>
        /// Negative counts are rejected. A valid value also switches SigningInfo on.
        /// </summary>
        public int NumSigRequired
        {
            get
            {
                return m_nNumSigRequired;
            }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentException("NumSigRequired");
                }

                m_nNumSigRequired = value;
                m_fSigningInfo = true;
            }
        }

        /// <summary>
        /// Same rule as NumSigRequired: negative values throw, and any valid value enables
        /// SigningInfo.
        /// </summary>
        public int NumSigDone
        {
            get
            {
                return m_nNumSigDone;
            }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentException("NumSigRequired");
                }

                m_nNumSigDone = value;
                m_fSigningInfo = true;
            }
        }

        /// <summary>
        /// No setter. Callers change signers through the returned list, which is the one the
        /// builders iterate.
        /// </summary>
        public EbicsHVSignerInfos SignerInfos
        {
            get
            {
                return m_vSignerInfos;
            }
        }

        /// <summary>
        /// Parsed and written with the same type as the signer entries.
        /// </summary>
        public EbicsHVSignerInfo OriginatorInfo
        {
            get
            {
                return m_aOriginatorInfo;
            }
            set
            {
                m_aOriginatorInfo = value;
            }
        }

        /// <summary>
        /// Kept at any version, but written only when the target version is H005 or later.
        /// </summary>
        public string AdditionalOrderInfo
        {
            get
            {
                return m_sAdditionalOrderInfo;
            }
            set
            {
                m_sAdditionalOrderInfo = value;
            }
        }

        /// <summary>
        /// ParseDisplayFile overwrites this whenever the display file has a title line, even if a
        /// value was set before.
        /// </summary>
        public string Title
        {
            get
            {
                return m_sTitle;
            }
            set
            {
                m_sTitle = value;
            }
        }

        /// <summary>
        /// Set from the display file without an empty check, so a later scan replaces the value.
        /// </summary>
        public string AcctNoCheckSum
        {
            get
            {
                return m_sAcctNoCheckSum;
            }
            set
            {
                m_sAcctNoCheckSum = value;
            }
        }

        public string BankCodeCheckSum
        {
            get
            {
                return m_sBankCodeCheckSum;
            }
            set
            {
                m_sBankCodeCheckSum = value;
            }
        }

        /// <summary>
        /// Use DateTime.MinValue to mean no date. A display-file date that cannot be parsed also
        /// ends up as MinValue.
        /// </summary>
        public DateTime ScheduledDate
        {
            get
            {
                return m_tScheduledDate;
            }
            set
            {
                m_tScheduledDate = value;
            }
        }

        /// <summary>
        /// Replaced on every display-file scan that contains the "Sammlerreferenz" label.
        /// </summary>
        public string BatchReference
        {
            get
            {
                return m_sBatchReference;
            }
            set
            {
                m_sBatchReference = value;
            }
        }

        /// <summary>
        /// Small state machine over the trimmed, non-empty lines of the text. Start skips lines
        /// until one begins with "====". Title takes the next line: without a colon it becomes the
        /// title, with a colon it is parsed as a name/value pair. Values sends every later line to
        /// _ParseNameValue. If the text has no such rule line, nothing is read. Example: "Header",
        /// "====", "Order summary", "Sammlerreferenz: R1" gives title "Order summary" and batch
        /// reference "R1". Fields are only added or overwritten here, never reset.
        /// </summary>
        public void ParseDisplayFile(string sDisplayFile)
        {
            // StringReader throws ArgumentNullException for a null string, so callers pass text
            // only after checking it; ParseXml does.
            StringReader aReader = new StringReader(sDisplayFile);
            EbicsParseDisplayFileState nState = EbicsParseDisplayFileState.Start;

            for (; ; )
            {
                string sLine = aReader.ReadLine();
                if (sLine == null)
                {
                    break; /*loop*/
                }

                // Trimming first makes indented rule lines still match "====" and keeps padding
                // out of names and values.
                sLine = sLine.Trim();

                if (!string.IsNullOrEmpty(sLine))
                {
                    // The colon position is needed only in the Title state below, to tell a title
                    // line from a name/value line.
                    int n = sLine.IndexOf(':');
                    // The rule test matters only in the Start state. In the Values state a "===="
                    // line has no colon, so _ParseNameValue ignores it.
                    bool fRule = sLine.StartsWith("====");

                    switch (nState)
                    {
                        case EbicsParseDisplayFileState.Start:
                            if (fRule)
                            {
                                nState = EbicsParseDisplayFileState.Title;
                                continue;  /*loop*/
                            }
                            continue;  /*loop*/

                        // Leaves the switch so the title handling below the switch runs on this
                        // line.
                        case EbicsParseDisplayFileState.Title:
                            break;

                        case EbicsParseDisplayFileState.Values:
                            _ParseNameValue(sLine);
                            continue;  /*loop*/

                        default:
                            continue;  /*loop*/
                    }

                    // A first line without a colon is the title. It is stored through
                    // EbicsUtil.Squeeze, and all later lines are treated as values.
                    if (n < 0)
                    {
                        m_sTitle = EbicsUtil.Squeeze(sLine);
                        nState = EbicsParseDisplayFileState.Values;
                        continue;  /*loop*/
                    }

                    // When the first line after the rule already has a colon, no title is set, and
                    // the line is still parsed as data.
                    nState = EbicsParseDisplayFileState.Values;
                    _ParseNameValue(sLine);
                }
            }
        }

        /// <summary>
        /// Fills gaps in this instance from another one. A field here takes the other's value only
        /// while it is unset, meaning null, zero, false, DateTime.MinValue or an empty list. Values
        /// already set win. For example, TotalOrders 0 here and 5 there gives 5, while TotalAmount
        /// 10 here and 20 there stays 10. Conflicting order IDs throw ArgumentException.
        /// </summary>
        public void AugmentOrderDetails(
                    EbicsOrderDetails aOrderDetails
                    )
        {
            if (aOrderDetails == null)
            {
                throw new System.ArgumentNullException("aOrderDetails");
            }

            // Throws only when both IDs are present and differ. A missing ID on either side
            // passes, and a missing one here is filled below.
            if (aOrderDetails.OrderID != null &&
                m_sOrderID != null &&
                m_sOrderID != aOrderDetails.OrderID)
            {
                throw new ArgumentException("OrderID", "aOrderDetails");
            }

            if (m_sOrderID == null)
            {
                m_sOrderID = aOrderDetails.OrderID;
            }

            // Digest and signature version are taken as a pair, so a version is never combined
            // with a digest from another instance.
            if (m_aDataDigest == null)
            {
                m_aDataDigest = aOrderDetails.m_aDataDigest;
                m_nSignatureVersion = aOrderDetails.m_nSignatureVersion;
            }

            if (this.OrderType == null)
            {
                this.OrderType = aOrderDetails.OrderType;
            }

            if (this.Service == null)
            {
                this.Service = aOrderDetails.Service;
            }

            if (m_sDisplayFile == null)
            {
                m_sDisplayFile = aOrderDetails.m_sDisplayFile;
            }

            if (m_sTitle == null)
            {
                m_sTitle = aOrderDetails.m_sTitle;
            }

            if (m_sAcctNoCheckSum == null)
            {
                m_sAcctNoCheckSum = aOrderDetails.m_sAcctNoCheckSum;
            }

            if (m_sBankCodeCheckSum == null)
            {
                m_sBankCodeCheckSum = aOrderDetails.m_sBankCodeCheckSum;
            }

            // DateTime.MinValue is the unset marker, matching what ParseXml leaves when no date
            // was found.
            if (m_tScheduledDate == DateTime.MinValue)
            {
                m_tScheduledDate = aOrderDetails.m_tScheduledDate;
            }

            if (m_sBatchReference == null)
            {
                m_sBatchReference = aOrderDetails.m_sBatchReference;
            }

            // The flags only go from false to true: an existing true is kept, and a false here
            // takes the other side's value.
            if (!m_fOrderDataAvailable)
            {
                m_fOrderDataAvailable = aOrderDetails.m_fOrderDataAvailable;
            }

            // Zero counts as unset, so a real zero size here is replaced by the other side's size.
            if (m_nOrderDataSize == 0)
            {
                m_nOrderDataSize = aOrderDetails.m_nOrderDataSize;
            }

            if (!m_fOrderDetailsAvailable)
            {
                m_fOrderDetailsAvailable = aOrderDetails.m_fOrderDetailsAvailable;
            }

            if (m_nTotalOrders == 0)
            {
                m_nTotalOrders = aOrderDetails.m_nTotalOrders;
            }

            // Currency is merged separately below, not together with the amount.
            if (m_nTotalAmount == 0M)
            {
                m_nTotalAmount = aOrderDetails.m_nTotalAmount;
            }

            if (m_sCurrency == null)
            {
                m_sCurrency = aOrderDetails.m_sCurrency;
            }

            if (m_sFirstOrderPartyInfo == null)
            {
                m_sFirstOrderPartyInfo = aOrderDetails.m_sFirstOrderPartyInfo;
            }

            // If this instance already has account info, the merge goes field by field through
            // EbicsAccountInfo.AugmentAccountInfo.
            if (m_aFirstOrderAccountInfo == null)
            {
                m_aFirstOrderAccountInfo = aOrderDetails.m_aFirstOrderAccountInfo;
            }
            else
            {
                m_aFirstOrderAccountInfo.AugmentAccountInfo(
                                            aOrderDetails.m_aFirstOrderAccountInfo);
            }

            // The four signing values are copied as one block and only when this side has no
            // signing info at all, so they never mix between the two instances.
            if (!m_fSigningInfo)
            {
                m_fSigningInfo = aOrderDetails.m_fSigningInfo;
                m_fReadyToBeSigned = aOrderDetails.m_fReadyToBeSigned;
                m_nNumSigRequired = aOrderDetails.m_nNumSigRequired;
                m_nNumSigDone = aOrderDetails.m_nNumSigDone;
            }

            if (m_sAdditionalOrderInfo == null)
            {
                m_sAdditionalOrderInfo = aOrderDetails.m_sAdditionalOrderInfo;
            }

            // Signer lists are not merged entry by entry: the other side's signers are copied only
            // when this list is empty.
            if (m_vSignerInfos.Count == 0)
            {
                foreach (EbicsHVSignerInfo aSignerInfo in aOrderDetails.SignerInfos)
                {
                    m_vSignerInfos.Add(aSignerInfo);
                }
            }

            if (m_aOriginatorInfo == null)
            {
                m_aOriginatorInfo = aOrderDetails.m_aOriginatorInfo;
            }
        }

        /// <summary>
        /// Builds a standalone XML document whose root is HVDResponseOrderData. It holds only the
        /// digest, display file, the three order-data values and the signers, in the schema order
        /// above, so the order of the append calls must stay as it is. Unlike the HVU and HVZ
        /// builders, it returns a whole document rather than an element.
        /// </summary>
        public XmlDocument BuildHVDResponseOrderData(EbicsVersion nVersion)
        {
            /*
            Schema:
                HVDResponseOrderData complexType
                    group:   EbicsRequest.OrderData
                        DataDigest               EbicsType.Digest                (0..1)
                        DisplayFile              EbicsType.DisplayFile           (0..1)
                        OrderDataAvailable       xsd:boolean                     (1)
                        OrderDataSize            EbicsType.OrderDataSize         (1)
                        OrderDetailsAvailable    xsd:boolean                     (1)
                    seq:    xsd:sequence          (1..unbounded)
                        SignerInfo               EbicsTypes.HVSignerInfo         (1..unbounded)   
             */

            XmlDocument xmlDocument = new XmlDocument();

            // The namespace depends on the EBICS version, so elements built for one version do not
            // match another version's namespace.
            string sEbicsNamespace = EbicsVersionConverter.GetEbicsNamespace(nVersion);
            XmlElement xmlOrderDetails = xmlDocument.CreateElement(
                "HVDResponseOrderData",
                sEbicsNamespace);

            // The digest and display file are skipped when null, while the order-data values are
            // always written.
            _AppendDataDigest(xmlOrderDetails, sEbicsNamespace);
            _AppendDisplayFile(xmlOrderDetails, sEbicsNamespace);
            _AppendOrderDataInfo(xmlOrderDetails, sEbicsNamespace);
            _AppendSignerInfos(xmlOrderDetails, nVersion);

            // The root element is attached only after all its children have been appended.
            xmlDocument.AppendChild(xmlOrderDetails);

            return xmlDocument;
        }

        /// <summary>
        /// Creates an OrderDetails element in the caller's document but does not attach it; the
        /// caller must append the returned element. It writes order type or service through Write,
        /// whereas BuildXml uses WriteAll. Only OrderDataSize is written, without the two
        /// availability flags and without digest, display file or payment totals.
        /// </summary>
        public XmlElement BuildHVUOrderDetails(XmlDocument xmlDocument, EbicsVersion nVersion)
        {
            /*
            Schema:
                HVUOrderDetails complexType
                    choice: EbicsTypes.OrderType (EbicsTypes.OrderOption?) |   
                            EbicsTypes.Service
                    OrderID                  EbicsType.OrdID                 (1)
                    OrderDataSize            EbicsType.OrderDataSize         (1)
                    SigningInfo              HVTypes.SigningInfo             (1)
                    OriginatorInfo           EbicsTypes.HVXOriginatorInfo    (1)
                                             HVUTypes.OrderAdditionalData
                                                 AdditionalOrderInfo         (0..1)
             */

            string sEbicsNamespace = EbicsVersionConverter.GetEbicsNamespace(nVersion);
            XmlElement xmlOrderDetails = xmlDocument.CreateElement(
                "OrderDetails",
                sEbicsNamespace);

            m_aServiceOrOrderType.Write(xmlOrderDetails, nVersion);
            _AppendOrderID(xmlOrderDetails, sEbicsNamespace);
            _AppendOrderDataSize(xmlOrderDetails, sEbicsNamespace);
            _AppendSigningInfo(xmlOrderDetails, sEbicsNamespace);
            _AppendSignerInfos(xmlOrderDetails, nVersion);
            _AppendOriginatorInfo(xmlOrderDetails, nVersion);
            _AppendAdditionalOrderInfo(xmlOrderDetails, nVersion);

            return xmlOrderDetails;
        }

        /// <summary>
        /// Same shape as the HVU builder plus the digest, the three order-data values and the
        /// payment totals, placed between OrderID and SigningInfo as the schema above orders them.
        /// The display file is not written.
        /// </summary>
        public XmlElement BuildHVZOrderDetails(XmlDocument xmlDocument, EbicsVersion nVersion)
        {
            /*
            Schema:
                HVZOrderDetails complexType
                    choice: EbicsTypes.OrderType (EbicsTypes.OrderOption?) |   
                            EbicsTypes.Service
                    OrderID                  EbicsType.OrdID                 (1)
                    group: EbicsTypes.OrderInfo
                        DataDigest               EbicsType.Digest                (0..1)
                        OrderDataAvailable       xsd:boolean                     (1)
                        OrderDataSize            EbicsType.OrderDataSize         (1)
                        OrderDetailsAvailable    xsd:boolean                     (1)
                    group: HVZTypes.PaymentOrderDetails
                        TotalOrders              EbicsType.OrderNb               (0..1)
                        TotalAmount              EbicsType.Amount                (0..1)
                        Currency                 EbicsType.CurrencyCode          (0..1)
                        FirstOrderInfo           HVZTypes.OrderInfoDOM           (0..1)
                    SigningInfo              HVTypes.SigningInfo             (1)
                    OriginatorInfo           EbicsTypes.HVXOriginatorInfo    (1)
                                             HVUTypes.OrderAdditionalData
                                                 AdditionalOrderInfo         (0..1)
             */

            string sEbicsNamespace = EbicsVersionConverter.GetEbicsNamespace(nVersion);
            XmlElement xmlOrderDetails = xmlDocument.CreateElement(
                "OrderDetails",
                sEbicsNamespace);

            m_aServiceOrOrderType.Write(xmlOrderDetails, nVersion);
            _AppendOrderID(xmlOrderDetails, sEbicsNamespace);
            _AppendDataDigest(xmlOrderDetails, sEbicsNamespace);
            _AppendOrderDataInfo(xmlOrderDetails, sEbicsNamespace);
            // TotalOrders and TotalAmount are always emitted here, even when zero, although the
            // schema marks them optional.
            _AppendPaymentOrderDetails(xmlOrderDetails, nVersion);
            _AppendSigningInfo(xmlOrderDetails, sEbicsNamespace);
            _AppendSignerInfos(xmlOrderDetails, nVersion);
            _AppendOriginatorInfo(xmlOrderDetails, nVersion);
            _AppendAdditionalOrderInfo(xmlOrderDetails, nVersion);

            return xmlOrderDetails;
        }

        /// <summary>
        /// Writes the full OrderDetails element in schema order, then appends five extra elements
        /// named after the fields that hold title, checksums, scheduled date and batch reference.
        /// ParseXml reads these same names back, so those values survive a BuildXml/ParseXml round
        /// trip. The element is returned unattached.
        /// </summary>
        public override XmlElement BuildXml(XmlDocument xmlDocument, EbicsVersion nVersion)
        {
            /*
            Schema:
                OrderDetails complexType
                    choice: EbicsTypes.OrderType (EbicsTypes.OrderOption?) |   
                            EbicsTypes.Service
                    OrderID                  EbicsType.OrdID                 (0..1)
                    group: EbicsRequest.OrderData
                        DataDigest               EbicsType.Digest                (0..1)
                        DisplayFile              EbicsType.DisplayFile           (0..1)
                        OrderDataAvailable       xsd:boolean                     (1)
                        OrderDataSize            EbicsType.OrderDataSize         (1)
                        OrderDetailsAvailable    xsd:boolean                     (1)
                    group: HVZTypes.PaymentOrderDetails
                        TotalOrders              EbicsType.OrderNb               (0..1)
                        TotalAmount              EbicsType.Amount                (0..1)
                        Currency                 EbicsType.CurrencyCode          (0..1)
                        FirstOrderInfo           HVZTypes.OrderInfoDOM           (0..1)
                    SigningInfo              HVTypes.SigningInfo             (0..1)
                    seq:    xsd:sequence          (0..unbounded)
                        SignerInfo               EbicsTypes.HVSignerInfo         (0..unbounded)   
                    OriginatorInfo           EbicsTypes.HVXOriginatorInfo    (0..1)
                                             HVUTypes.OrderAdditionalData
                                                 AdditionalOrderInfo         (0..1)
             */

            string sEbicsNamespace = EbicsVersionConverter.GetEbicsNamespace(nVersion);
            XmlElement xmlOrderDetails = xmlDocument.CreateElement(
                "OrderDetails",
                sEbicsNamespace);

            // WriteAll is used here, whereas the HVU and HVZ builders call Write.
            m_aServiceOrOrderType.WriteAll(xmlOrderDetails, nVersion);
            _AppendOrderID(xmlOrderDetails, sEbicsNamespace);
            _AppendDataDigest(xmlOrderDetails, sEbicsNamespace);
            _AppendDisplayFile(xmlOrderDetails, sEbicsNamespace);
            _AppendOrderDataInfo(xmlOrderDetails, sEbicsNamespace);
            _AppendPaymentOrderDetails(xmlOrderDetails, nVersion);
            _AppendSigningInfo(xmlOrderDetails, sEbicsNamespace);
            _AppendSignerInfos(xmlOrderDetails, nVersion);
            _AppendOriginatorInfo(xmlOrderDetails, nVersion);
            _AppendAdditionalOrderInfo(xmlOrderDetails, nVersion);

            EbicsUtil.AppendElement(xmlOrderDetails,
                "m_sTitle",
                sEbicsNamespace,
                m_sTitle);
            EbicsUtil.AppendElement(xmlOrderDetails,
                "m_sAcctNoCheckSum",
                sEbicsNamespace,
                m_sAcctNoCheckSum);
            EbicsUtil.AppendElement(xmlOrderDetails,
                "m_sBankCodeCheckSum",
                sEbicsNamespace,
                m_sBankCodeCheckSum);
            // The date element is written only when a date is set. Otherwise ParseXml finds no
            // element and leaves MinValue.
            if (m_tScheduledDate != DateTime.MinValue)
            {
                EbicsUtil.AppendElement(xmlOrderDetails,
                    "m_tScheduledDate",
                    sEbicsNamespace,
                    EbicsUtil.FormatDate(m_tScheduledDate));
            }
            EbicsUtil.AppendElement(xmlOrderDetails,
                "m_sBatchReference",
                sEbicsNamespace,
                m_sBatchReference);

            return xmlOrderDetails;
        }

        /// <summary>
        /// Resets every field first, so values from an earlier parse or assignment do not survive
        /// into this one. It then reads the elements listed above and the field-named extras from
        /// BuildXml. Finally it scans the display file if one was present. Because that scan runs
        /// last, title, checksums, batch reference and scheduled date from the display file
        /// overwrite the XML values, while most other labels fill only fields still empty.
        /// </summary>
        public override void ParseXml(XmlElement xmlElement, EbicsVersion nVersion)
        {
            /*
            Schema:
                OrderDetails complexType
                    choice: EbicsTypes.OrderType (EbicsTypes.OrderOption?) |   
                            EbicsTypes.Service
                    OrderID                  EbicsType.OrdID                 (0..1)
                    group: EbicsRequest.OrderData
                        DataDigest               EbicsType.Digest                (0..1)
                        DisplayFile              EbicsType.DisplayFile           (0..1)
                        OrderDataAvailable       xsd:boolean                     (1)
                        OrderDataSize            EbicsType.OrderDataSize         (1)
                        OrderDetailsAvailable    xsd:boolean                     (1)
                    group: HVZTypes.PaymentOrderDetails
                        TotalOrders              EbicsType.OrderNb               (0..1)
                        TotalAmount              EbicsType.Amount                (0..1)
                        Currency                 EbicsType.CurrencyCode          (0..1)
                        FirstOrderInfo           HVZTypes.OrderInfoDOM           (0..1)
                    SigningInfo              HVTypes.SigningInfo             (0..1)
                    seq:    xsd:sequence          (0..unbounded)
                        SignerInfo               EbicsTypes.HVSignerInfo         (0..unbounded)   
                    OriginatorInfo           EbicsTypes.HVXOriginatorInfo    (0..1)
                                             HVUTypes.OrderAdditionalData
                                                 AdditionalOrderInfo         (0..1)
             */

            this.OrderType = null;
            // Both sides of the order type/service choice are cleared before Read fills whichever
            // one the element contains.
            this.Service = null;
            m_sOrderID = null;
            m_aDataDigest = null;
            m_nSignatureVersion = EbicsSecurityCode.None;
            m_sDisplayFile = null;
            m_fOrderDataAvailable = false;
            m_nOrderDataSize = 0;
            m_fOrderDetailsAvailable = false;
            m_nTotalOrders = 0;
            m_nTotalAmount = 0M;
            m_sCurrency = null;
            m_sFirstOrderPartyInfo = null;
            m_aFirstOrderAccountInfo = null;
            m_fSigningInfo = false;
            m_fReadyToBeSigned = false;
            m_nNumSigRequired = 0;
            m_nNumSigDone = 0;
            // Clear keeps the same list object, so a list obtained earlier through SignerInfos
            // sees the newly parsed signers.
            m_vSignerInfos.Clear();
            m_aOriginatorInfo = null;
            m_sAdditionalOrderInfo = null;
            m_sTitle = null;
            m_sAcctNoCheckSum = null;
            m_sBankCodeCheckSum = null;
            m_tScheduledDate = DateTime.MinValue;
            m_sBatchReference = null;

            m_sLocalName = xmlElement.LocalName;
            string sEbicsNamespace = EbicsVersionConverter.GetEbicsNamespace(nVersion);

            m_aServiceOrOrderType.Read(xmlElement, nVersion);
            // EbicsUtil.GetElement is called with false throughout, and the code treats a null
            // result as an absent element.
            m_sOrderID = EbicsUtil.GetElement(xmlElement, "OrderID", sEbicsNamespace, false);

            // The XmlNode indexer returns the first child element with this local name and
            // namespace, or null.
            XmlElement xmlDataDigest = xmlElement["DataDigest", sEbicsNamespace];
            if (xmlDataDigest != null)
            {
                // The text is the one _AppendDataDigest writes with ToBase64.
                m_aDataDigest = new EbicsDataBuffer(xmlDataDigest.InnerText);
                string sAttr = xmlDataDigest.GetAttribute("SignatureVersion");
                if (!string.IsNullOrEmpty(sAttr))
                {
                    // The attribute is optional. When it is missing or empty, the version stays
                    // None.
                    m_nSignatureVersion = EbicsSecurity.CodeFromString(sAttr);
                }
            }

            // Note: 
            // A display file is an encoded buffer containing the raw data
            //
            string sDisplayFile = EbicsUtil.GetElement(xmlElement, "DisplayFile", sEbicsNamespace, false);
            if (sDisplayFile != null)
            {
                // Decoded with the same LatinEncoding that _AppendDisplayFile uses to encode, so
                // text round-trips through base64.
                EbicsDataBuffer aDataBuffer = new EbicsDataBuffer(sDisplayFile);
                m_sDisplayFile = aDataBuffer.ToString(EbicsUtil.LatinEncoding);
            }

            string sOrderDataAvailable = EbicsUtil.GetElement(xmlElement, "OrderDataAvailable", sEbicsNamespace, false);
            if (sOrderDataAvailable != null)
            {
                // XmlConvert.ToBoolean accepts "true", "false", "1" and "0" and throws
                // FormatException for anything else.
                m_fOrderDataAvailable = XmlConvert.ToBoolean(sOrderDataAvailable);
            }

            string sOrderDataSize = EbicsUtil.GetElement(xmlElement, "OrderDataSize", sEbicsNamespace, false);
            if (sOrderDataSize != null)
            {
                // A malformed size is swallowed and leaves zero. The other numeric fields below
                // are not guarded this way, so XmlConvert's FormatException reaches the caller.
                try
                {
                    m_nOrderDataSize = XmlConvert.ToInt32(sOrderDataSize);
                }
                catch
                {
                }
            }

            string sOrderDetailsAvailable = EbicsUtil.GetElement(xmlElement, "OrderDetailsAvailable", sEbicsNamespace, false);
            if (sOrderDetailsAvailable != null)
            {
                m_fOrderDetailsAvailable = XmlConvert.ToBoolean(sOrderDetailsAvailable);
            }

            string sTotalOrders = EbicsUtil.GetElement(xmlElement, "TotalOrders", sEbicsNamespace, false);
            if (sTotalOrders != null)
            {
                m_nTotalOrders = XmlConvert.ToInt32(sTotalOrders);
            }

            string sTotalAmount = EbicsUtil.GetElement(xmlElement, "TotalAmount", sEbicsNamespace, false);
            if (sTotalAmount != null)
            {
                m_nTotalAmount = XmlConvert.ToDecimal(sTotalAmount);
            }

            // Stays null when the Currency element is absent.
            m_sCurrency = EbicsUtil.GetElement(xmlElement, "Currency", sEbicsNamespace, false);

            XmlElement xmlFirstOrderInfo = xmlElement["FirstOrderInfo", sEbicsNamespace];
            if (xmlFirstOrderInfo != null)
            {
                // Party info and account info are both optional inside FirstOrderInfo; each stays
                // null when its child is missing.
                m_sFirstOrderPartyInfo = EbicsUtil.GetElement(xmlFirstOrderInfo, "OrderPartyInfo", sEbicsNamespace, false);

                XmlElement xmlAccountInfo = xmlFirstOrderInfo["AccountInfo", sEbicsNamespace];
                if (xmlAccountInfo != null)
                {
                    EbicsAccountInfo aAccountInfo = new EbicsAccountInfo();
                    aAccountInfo.ParseXml(xmlAccountInfo, nVersion);
                    m_aFirstOrderAccountInfo = aAccountInfo;
                }
            }

            // Finding the SigningInfo element turns the flag on even when none of its attributes
            // are present. Missing attributes leave false and 0.
            XmlElement xmlSigningInfo = xmlElement["SigningInfo", sEbicsNamespace];
            if (xmlSigningInfo != null)
            {
                m_fSigningInfo = true;

                string sReadyToBeSigned = xmlSigningInfo.GetAttribute("readyToBeSigned");
                if (!string.IsNullOrEmpty(sReadyToBeSigned))
                {
                    m_fReadyToBeSigned = XmlConvert.ToBoolean(sReadyToBeSigned);
                }

                string sNumSigRequired = xmlSigningInfo.GetAttribute("NumSigRequired");
                if (!string.IsNullOrEmpty(sNumSigRequired))
                {
                    m_nNumSigRequired = XmlConvert.ToInt32(sNumSigRequired);
                }

                string sNumSigDone = xmlSigningInfo.GetAttribute("NumSigDone");
                if (!string.IsNullOrEmpty(sNumSigDone))
                {
                    m_nNumSigDone = XmlConvert.ToInt32(sNumSigDone);
                }
            }

            // Starts at the first SignerInfo child and walks forward with EbicsUtil.NextSibling
            // until that returns null. Each visited element becomes an EbicsHVSignerInfo named
            // after its local name.
            for (XmlElement xmlSignerInfo = xmlElement["SignerInfo", sEbicsNamespace];
                xmlSignerInfo != null;
                xmlSignerInfo = EbicsUtil.NextSibling(xmlSignerInfo))
            {
                EbicsHVSignerInfo aSignerInfo = new EbicsHVSignerInfo(xmlSignerInfo.LocalName);
                aSignerInfo.ParseXml(xmlSignerInfo, nVersion);
                m_vSignerInfos.Add(aSignerInfo);
            }

            XmlElement xmlOriginatorInfo = xmlElement["OriginatorInfo", sEbicsNamespace];
            if (xmlOriginatorInfo != null)
            {
                // The originator is parsed with the same type as a signer, under its own element
                // name.
                m_aOriginatorInfo = new EbicsHVSignerInfo(xmlOriginatorInfo.LocalName);
                m_aOriginatorInfo.ParseXml(xmlOriginatorInfo, nVersion);
            }

            m_sAdditionalOrderInfo = EbicsUtil.GetElement(xmlElement, "AdditionalOrderInfo", sEbicsNamespace, false);

            // These names are the field-named elements BuildXml appends. They are read before the
            // display file is scanned, which may replace them.
            m_sTitle = EbicsUtil.GetElement(xmlElement, "m_sTitle", sEbicsNamespace, false);
            m_sAcctNoCheckSum = EbicsUtil.GetElement(xmlElement, "m_sAcctNoCheckSum", sEbicsNamespace, false);
            m_sBankCodeCheckSum = EbicsUtil.GetElement(xmlElement, "m_sBankCodeCheckSum", sEbicsNamespace, false);
            string sScheduledDate = EbicsUtil.GetElement(xmlElement, "m_tScheduledDate", sEbicsNamespace, false);
            // An absent or empty date element leaves DateTime.MinValue.
            if (!string.IsNullOrEmpty(sScheduledDate))
            {
                m_tScheduledDate = EbicsUtil.ParseDate(sScheduledDate);
            }
            m_sBatchReference = EbicsUtil.GetElement(xmlElement, "m_sBatchReference", sEbicsNamespace, false);

            // Runs last so the scan sees the values already read from XML. Most label handlers
            // then fill only what is still empty.
            if (m_sDisplayFile != null)
            {
                ParseDisplayFile(m_sDisplayFile);
            }
        }

        /// <summary>
        /// All three OrderDetails builders share this helper, so the OrderID element is written the
        /// same way in each.
        /// </summary>
        private void _AppendOrderID(
                        XmlElement xmlOrderDetails,
                        string sEbicsNamespace
                        )
        {
            EbicsUtil.AppendElement(xmlOrderDetails,
                "OrderID",
                sEbicsNamespace,
                m_sOrderID);
        }

        /// <summary>
        /// Writes nothing when there is no digest. The SignatureVersion attribute appears only when
        /// the version is not None.
        /// </summary>
        private void _AppendDataDigest(
                        XmlElement xmlOrderDetails,
                        string sEbicsNamespace
                        )
        {
            if (m_aDataDigest != null)
            {
                // The element is created by the target's own document, as the DOM requires before
                // it can be appended there.
                XmlElement xmlDataDigest = xmlOrderDetails.OwnerDocument.CreateElement(
                    "DataDigest",
                    sEbicsNamespace);

                xmlDataDigest.InnerText = m_aDataDigest.ToBase64();
                if (m_nSignatureVersion != EbicsSecurityCode.None)
                {
                    xmlDataDigest.SetAttribute(
                        "SignatureVersion",
                        EbicsSecurity.CodeToString(m_nSignatureVersion));
                }

                xmlOrderDetails.AppendChild(xmlDataDigest);
            }
        }

        /// <summary>
        /// Turns the text into bytes with LatinEncoding and writes them as base64, the reverse of
        /// the decoding in ParseXml.
        /// </summary>
        private void _AppendDisplayFile(
                        XmlElement xmlOrderDetails,
                        string sEbicsNamespace
                        )
        {
            if (m_sDisplayFile != null)
            {
                EbicsDataBuffer aDataBuffer = new EbicsDataBuffer();
                aDataBuffer.AppendString(m_sDisplayFile, EbicsUtil.LatinEncoding);

                EbicsUtil.AppendElement(xmlOrderDetails,
                    "DisplayFile",
                    sEbicsNamespace,
                    aDataBuffer.ToBase64());
            }
        }

        /// <summary>
        /// Writes OrderDataAvailable, OrderDataSize and OrderDetailsAvailable in that schema order.
        /// The size goes through _AppendOrderDataSize, which the HVU builder also calls on its own.
        /// </summary>
        private void _AppendOrderDataInfo(
                        XmlElement xmlOrderDetails,
                        string sEbicsNamespace
                        )
        {
            EbicsUtil.AppendElement(xmlOrderDetails,
                "OrderDataAvailable",
                sEbicsNamespace,
                XmlConvert.ToString(m_fOrderDataAvailable));

            _AppendOrderDataSize(xmlOrderDetails, sEbicsNamespace);

            EbicsUtil.AppendElement(xmlOrderDetails,
                "OrderDetailsAvailable",
                sEbicsNamespace,
                XmlConvert.ToString(m_fOrderDetailsAvailable));
        }

        private void _AppendOrderDataSize(
                        XmlElement xmlOrderDetails,
                        string sEbicsNamespace
                        )
        {
            // XmlConvert.ToString writes the integer in invariant format, for example 2048 as
            // "2048".
            EbicsUtil.AppendElement(xmlOrderDetails,
            "OrderDataSize",
            sEbicsNamespace,
            XmlConvert.ToString(m_nOrderDataSize));
        }

        /// <summary>
        /// Writes nothing unless the flag is on. When on, all three attributes are written,
        /// including false and 0 values.
        /// </summary>
        private void _AppendSigningInfo(
                        XmlElement xmlOrderDetails,
                        string sEbicsNamespace
                        )
        {
            if (m_fSigningInfo)
            {
                XmlElement xmlSigningInfo = xmlOrderDetails.OwnerDocument.CreateElement(
                    "SigningInfo",
                    sEbicsNamespace);

                xmlSigningInfo.SetAttribute(
                    "readyToBeSigned",
                    XmlConvert.ToString(m_fReadyToBeSigned));
                xmlSigningInfo.SetAttribute(
                    "NumSigRequired",
                    XmlConvert.ToString(m_nNumSigRequired));
                xmlSigningInfo.SetAttribute(
                    "NumSigDone",
                    XmlConvert.ToString(m_nNumSigDone));

                xmlOrderDetails.AppendChild(xmlSigningInfo);
            }
        }

        private void _AppendSignerInfos(
                        XmlElement xmlOrderDetails,
                        EbicsVersion nVersion
                        )
        {
            // Note:
            //   The sequence of SignerInfo is actually 1..unbounded,
            //   however, we allow zero iterations for the inner schema.
            //   The outer schema needs to enforce the rule that there
            //   is at least one SignerInfo element before actually using
            //   this object in a transaction.
            //
            foreach (EbicsHVSignerInfo aSignerInfo in m_vSignerInfos)
            {
                // Each signer is built in the owner document of the target element, so the new
                // node can be appended without a cross-document error.
                xmlOrderDetails.AppendChild(
                    aSignerInfo.BuildXml(
                        xmlOrderDetails.OwnerDocument,
                        nVersion
                        )
                    );
            }
        }

        /// <summary>
        /// The originator is optional here and written only when set.
        /// </summary>
        private void _AppendOriginatorInfo(
                        XmlElement xmlOrderDetails,
                        EbicsVersion nVersion
                        )
        {
            if (m_aOriginatorInfo != null)
            {
                xmlOrderDetails.AppendChild(
                    m_aOriginatorInfo.BuildXml(
                        xmlOrderDetails.OwnerDocument,
                        nVersion
                        )
                    );
            }
        }

        /// <summary>
        /// Writes the payment totals group. TotalOrders and TotalAmount are written
        /// unconditionally, and the amount uses invariant format, so 1234.5M becomes "1234.5".
        /// FirstOrderInfo is created only when party info or account info exists. Its AccountInfo
        /// child is added only when account info is present.
        /// </summary>
        private void _AppendPaymentOrderDetails(
                        XmlElement xmlOrderDetails,
                        EbicsVersion nVersion
                        )
        {
            string sEbicsNamespace = EbicsVersionConverter.GetEbicsNamespace(nVersion);

            EbicsUtil.AppendElement(xmlOrderDetails,
                "TotalOrders",
                sEbicsNamespace,
                XmlConvert.ToString(m_nTotalOrders));
            EbicsUtil.AppendElement(xmlOrderDetails,
                "TotalAmount",
                sEbicsNamespace,
                XmlConvert.ToString(m_nTotalAmount));
            EbicsUtil.AppendElement(xmlOrderDetails,
                "Currency",
                sEbicsNamespace,
                m_sCurrency);

            if (m_sFirstOrderPartyInfo != null ||
                m_aFirstOrderAccountInfo != null)
            {
                XmlElement xmlFirstOrderInfo = xmlOrderDetails.OwnerDocument.CreateElement(
                    "FirstOrderInfo",
                    sEbicsNamespace);

                EbicsUtil.AppendElement(xmlFirstOrderInfo,
                    "OrderPartyInfo",
                    sEbicsNamespace,
                    m_sFirstOrderPartyInfo);

                if (m_aFirstOrderAccountInfo != null)
                {
                    XmlElement xmlAccountInfo =
                        m_aFirstOrderAccountInfo.BuildXml(
                            xmlOrderDetails.OwnerDocument,
                            nVersion);

                    xmlFirstOrderInfo.AppendChild(xmlAccountInfo);
                }

                xmlOrderDetails.AppendChild(xmlFirstOrderInfo);
            }
        }

        /// <summary>
        /// Additional order info exists only from H005 on. The test compares EbicsVersion values,
        /// so it relies on later versions having larger enum values.
        /// </summary>
        private void _AppendAdditionalOrderInfo(XmlElement xmlOrderDetails, EbicsVersion nVersion)
        {
            if (nVersion >= EbicsVersion.H005 &&
                m_sAdditionalOrderInfo != null)
            {
                string sEbicsNamespace = EbicsVersionConverter.GetEbicsNamespace(nVersion);
                EbicsUtil.AppendElement(xmlOrderDetails,
                    "AdditionalOrderInfo",
                    sEbicsNamespace,
                    m_sAdditionalOrderInfo);
            }
        }

        /// <summary>
        /// Splits a display-file line at its first colon into a trimmed name and value, then stores
        /// the value in the field its label names. Lines without a colon, with an empty name or
        /// value, or with the value "NOTPROVIDED" are ignored. Later colons stay in the value, so
        /// "Zeit: 12:30" gives name "Zeit" and value "12:30".
        /// </summary>
        private void _ParseNameValue(string sLine)
        {
            if (string.IsNullOrEmpty(sLine))
            {
                return;
            }

            int n = sLine.IndexOf(':');
            if (n < 0)
            {
                return;
            }

            // The post-increment takes the name before the colon and then moves n past it. For
            // "A:B", n is 1, the name is "A", n becomes 2, and the value is "B".
            string sName = sLine.Substring(0, n++).Trim();
            string sValue = sLine.Substring(n).Trim();

            if (string.IsNullOrEmpty(sName) ||
                string.IsNullOrEmpty(sValue) ||
                sValue == "NOTPROVIDED")
            {
                return;
            }

            switch (sName)
            {
                // A value that passes SepaBIC.IsValid goes to BIC, and anything else goes to
                // BankCode. Either is set only while still empty.
                case "Bankleitzahl":
                case "Bank-Code":
                    if (m_aFirstOrderAccountInfo == null)
                    {
                        m_aFirstOrderAccountInfo = new EbicsAccountInfo();
                    }
                    if (SepaBIC.IsValid(sValue))
                    {
                        if (m_aFirstOrderAccountInfo.BIC == null)
                        {
                            m_aFirstOrderAccountInfo.BIC = sValue;
                        }
                    }
                    else
                    {
                        if (m_aFirstOrderAccountInfo.BankCode == null)
                        {
                            m_aFirstOrderAccountInfo.BankCode = sValue;
                        }
                    }
                    break;

                // Each account label creates the account info on first use and fills a field only
                // while it is empty, so the first occurrence wins.
                case "Kontonummer national":
                    if (m_aFirstOrderAccountInfo == null)
                    {
                        m_aFirstOrderAccountInfo = new EbicsAccountInfo();
                    }
                    if (m_aFirstOrderAccountInfo.AcctNo == null)
                    {
                        m_aFirstOrderAccountInfo.AcctNo = sValue;
                    }
                    break;

                case "Kontonummer IBAN":
                    if (m_aFirstOrderAccountInfo == null)
                    {
                        m_aFirstOrderAccountInfo = new EbicsAccountInfo();
                    }
                    if (m_aFirstOrderAccountInfo.IBAN == null)
                    {
                        m_aFirstOrderAccountInfo.IBAN = sValue;
                    }
                    break;

                // The generic account label is routed by SepaIBAN.IsValid: a valid IBAN fills
                // IBAN, and anything else fills the national account number.
                case "Kontonummer":
                    if (m_aFirstOrderAccountInfo == null)
                    {
                        m_aFirstOrderAccountInfo = new EbicsAccountInfo();
                    }
                    if (SepaIBAN.IsValid(sValue))
                    {
                        if (m_aFirstOrderAccountInfo.IBAN == null)
                        {
                            m_aFirstOrderAccountInfo.IBAN = sValue;
                        }
                    }
                    else
                    {
                        if (m_aFirstOrderAccountInfo.AcctNo == null)
                        {
                            m_aFirstOrderAccountInfo.AcctNo = sValue;
                        }
                    }
                    break;

                case "Kontowährung":
                case "Kontowaehrung":
                    if (m_aFirstOrderAccountInfo == null)
                    {
                        m_aFirstOrderAccountInfo = new EbicsAccountInfo();
                    }
                    if (m_aFirstOrderAccountInfo.Currency == null)
                    {
                        m_aFirstOrderAccountInfo.Currency = sValue;
                    }
                    break;

                // Both label spellings set the party info, and only the first one seen is kept.
                case "Auftraggeber":
                case "Auftraggeberdaten":
                    if (m_sFirstOrderPartyInfo == null)
                    {
                        m_sFirstOrderPartyInfo = sValue;
                    }
                    break;

                // Labels are listed with both the umlaut and the "ae" spelling, so either form of
                // the text is recognised.
                case "Anzahl der Zahlungssaetze":
                case "Anzahl der Datensaetze T":
                case "Anzahl der Zahlungssätze":
                case "Anzahl der Datensätze T":
                    if (m_nTotalOrders == 0)
                    {
                        _ParseTotalOrders(sValue);
                    }
                    break;

                // These labels fix the currency to "EUR" when the amount parses.
                case "Summe der Betraege (EUR)":
                case "Summe der Betraege EURO":
                case "Summe der Beträge (EUR)":
                case "Summe der Beträge EURO":
                    if (m_nTotalAmount == 0M)
                    {
                        _ParseTotalAmount(sValue, "EUR");
                    }
                    break;

                // Labels with no currency pass null, so a successful parse here also clears any
                // currency read earlier. For example, XML with currency CHF and amount 0, plus
                // "Kontrollsumme: 100,00", ends with amount 100 and currency null.
                case "Summe aller Betraege":
                case "Kontrollsumme":
                case "Summe aller Beträge":
                case "Summe der Betraege":
                    if (m_nTotalAmount == 0M)
                    {
                        _ParseTotalAmount(sValue, null);
                    }
                    break;

                // Checksums and batch reference are assigned without an empty check, so the last
                // matching line wins.
                case "Summe der Kontonummern":
                    m_sAcctNoCheckSum = sValue;
                    break;

                case "Summe der Bank-Codes":
                case "Summe der Bankleitzahlen":
                    m_sBankCodeCheckSum = sValue;
                    break;

                case "Sammlerreferenz":
                    m_sBatchReference = sValue;
                    break;

                // Assigned unconditionally: a date that _ParseDate cannot read replaces any
                // earlier date with DateTime.MinValue.
                case "Ausführungstermin":
                case "Ausfuehrungstermin":
                    m_tScheduledDate = _ParseDate(sValue);
                    break;

                // Catches label variants not listed above. Any other name starting with "Anzahl"
                // is read as the order count, and any name matching "Summe", some text, then "EUR"
                // is read as a euro amount. For example, "Summe der Betraege in EUR" is read as a
                // euro amount. The explicit cases above always take precedence.
                default:
                    if (sName.StartsWith("Anzahl"))
                    {
                        if (m_nTotalOrders == 0)
                        {
                            _ParseTotalOrders(sValue);
                        }
                    }
                    else
                    {
                        Regex aRegex = new Regex(@"^Summe.+EUR.*");
                        if (aRegex.IsMatch(sName))
                        {
                            if (m_nTotalAmount == 0M)
                            {
                                _ParseTotalAmount(sValue, "EUR");
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Reads an order count written with "." as thousands separator, so "3.000" becomes 3000.
        /// No decimal separator is allowed, so "3,5" fails. On failure or overflow, TryParse
        /// returns false and the count stays unchanged.
        /// </summary>
        private void _ParseTotalOrders(string sValue)
        {
            // 3.000
            NumberFormatInfo aInfo = new NumberFormatInfo();
            aInfo.NumberDecimalSeparator = ",";
            aInfo.NumberGroupSeparator = ".";
            aInfo.NumberGroupSizes = new int[] { 3 };
            aInfo.NegativeSign = "-";
            aInfo.PositiveSign = "+";

            // Only a leading sign and thousands separators are accepted. Surrounding spaces were
            // already trimmed by _ParseNameValue.
            if (int.TryParse(
                    sValue,
                    NumberStyles.AllowLeadingSign | NumberStyles.AllowThousands,
                    aInfo,
                    out int nOut
                    ))
            {
                m_nTotalOrders = nOut;
            }
        }

        /// <summary>
        /// Picks the decimal convention from the shape of the value, then parses it. Comma-decimal
        /// patterns are tried first, so the ambiguous "3.000" is read as 3000. "1.234,56" gives
        /// 1234.56, "3,000.50" gives 3000.50, and "3.00" gives 3.00. A value matching no pattern
        /// leaves amount and currency unchanged.
        /// </summary>
        private void _ParseTotalAmount(string sValue, string sCurrency)
        {
            /*
             * There are several syntactic problems:
             *      - There is ambiguity in the decimal places notation:
             *              Is 3.000 = 3.0 or 3000.0 ?
             *      - For countries that use "," as the decimal separator:
             *              3.000,00 = 3000.00
             *      - For countries that use "." as the decimal separator:
             *              3,000.00 = 3000.00
             */

            /*
            Regular expressions for matching decimal currency amounts
            by examining the characteristic syntax of the number.
            */
            NumberFormatInfo aInfo = new NumberFormatInfo();
            aInfo.NumberGroupSizes = new int[] { 3 };
            aInfo.NegativeSign = "-";
            aInfo.PositiveSign = "+";

            // Plain form: up to 15 digits with an optional comma and one or two decimals.
            Regex aCommaPlain = new Regex(@"^\d{1,15}(?:\,\d{1,2})?$");
            // Grouped form: one to three leading digits and up to four "."-separated groups of
            // three, at most 15 integer digits, then an optional ",dd" fraction.
            Regex aCommaGrouped = new Regex(@"^\d{1,3}(?:\.\d{3}){0,4}(?:\,\d{1,2})?$");
            Regex aPointPlain = new Regex(@"^\d{1,15}(?:\.\d{1,2})?$");
            // The point-decimal patterns mirror the comma ones with separators swapped. For
            // example, "12,345" fails both comma patterns and matches this one, giving 12345.
            Regex aPointGrouped = new Regex(@"^\d{1,3}(?:\,\d{3}){0,4}(?:\.\d{1,2})?$");

            // No pattern allows a sign, spaces or more than two decimals, so such values return
            // below without changing any field.
            if (aCommaPlain.IsMatch(sValue) || aCommaGrouped.IsMatch(sValue))
            {
                aInfo.NumberDecimalSeparator = ",";
                aInfo.NumberGroupSeparator = ".";
            }
            else if (aPointPlain.IsMatch(sValue) || aPointGrouped.IsMatch(sValue))
            {
                aInfo.NumberDecimalSeparator = ".";
                aInfo.NumberGroupSeparator = ",";
            }
            else
            {
                return;
            }

            /*
            Parse the value by taking the most likely decimal syntax 
            from the actual arrangement of the decimal point and the
            thousands separator.
            */
            m_nTotalAmount = decimal.Parse(
                sValue,
                NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands,
                aInfo);
            // Currency is replaced only after a successful parse, so amount and currency always
            // come from the same display-file line.
            m_sCurrency = sCurrency;
        }

        /// <summary>
        /// Reads a day.month.year date with one or two digit day and month and a two to four digit
        /// year. Years below 100 get 2000 added, so "08.08.08" becomes 8 August 2008, while a
        /// three-digit year such as 123 is kept as is. Anything that does not match, or names an
        /// impossible date like 31.02.2020, returns DateTime.MinValue.
        /// </summary>
        private static DateTime _ParseDate(string sValue)
        {
            // 08.08.08
            DateTime tDate = DateTime.MinValue;
            if (!string.IsNullOrEmpty(sValue))
            {
                Regex aRegex = new Regex(@"^(\d{1,2})\.(\d{1,2})\.(\d{2,4})$");
                Match aMatch = aRegex.Match(sValue);
                if (aMatch != null && aMatch.Success)
                {
                    string sDay = aMatch.Groups[1].Value;
                    string sMonth = aMatch.Groups[2].Value;
                    string sYear = aMatch.Groups[3].Value;

                    // The groups hold at most four digits, so these parses cannot overflow.
                    int nDay = int.Parse(sDay);
                    int nMonth = int.Parse(sMonth);
                    int nYear = int.Parse(sYear);
                    if (nYear < 100)
                    {
                        nYear += 2000;
                    }

                    // The DateTime constructor throws for an out-of-range day or month. The
                    // exception is swallowed so the result stays DateTime.MinValue.
                    try
                    {
                        tDate = new DateTime(nYear, nMonth, nDay);
                    }
                    catch
                    {
                    }
                }
            }
            return tDate;
        }
    }
}
