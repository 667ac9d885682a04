/*
 * Turns queued outbox orders into FinTS orders: customer messages, cancellations of postdated SEPA
 * single orders, SEPA standing orders, direct debit rejections, and pay-check sign or cancel
 * requests. Each build method reads the order's XML payload in a fixed element order and passes
 * the values to a builder fetched by type, returning null when the order type has no case.
 * GetOrderParameter answers capability queries by tag, trying SEPA payment builders first and then
 * per-order-type helpers that format builder data as strings. Pay checks are downloaded through
 * one or two order-list builders and converted into EBICS-style order details, and
 * _ConvertOrderDetails maps those details back when a pay check is signed or cancelled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Linq;
using Galvira.EBICS;
using Galvira.FinTS;
using Galvira.Sepa;
using Galvira.Swift;

namespace Galvira.FinModel
{
    /////////////////////////////////////////////////////////////////////////////
    // public class OnlineContactFinTS
    /////////////////////////////////////////////////////////////////////////////
    public partial class OnlineContactFinTS : OnlineContact, IOnlineContactPersist
    {
        /// <summary>
        /// Reads the customer message payload in strict document order: an optional
        /// OrderingCustAcct element, which is skipped, then the required PlainTextMsg, then
        /// optional Subject and PayeeAddr. Subject and PayeeAddr stay null when absent, and that
        /// null goes to the builder.
        /// </summary>
        private FinOrder _BuildCustMsgOrder(Acct aAcct, OutboxOrder aOrder)
        {
            FinAcct aFinAcct = _GetFinAcct(aAcct);
            string sPlainTextMsg = null;
            string sSubject = null;
            string sPayeeAddr = null;
            // The reader walks the order's XML node, so the root element must carry the name in
            // aOrder.OrderTag, or ReadStartElement throws an XmlException.
            XmlReader xReader = new XmlNodeReader(aOrder.OrderData);
            xReader.ReadStartElement(aOrder.OrderTag);
            // The ordering account is not taken from the payload; the FinTS account comes from
            // aAcct instead.
            if(xReader.IsStartElement("OrderingCustAcct"))
            {
                xReader.Skip();
            }
            // ReadElementString with a name throws an XmlException if the next element is not
            // PlainTextMsg, so the message text is mandatory.
            sPlainTextMsg = xReader.ReadElementString("PlainTextMsg");
            if (xReader.IsStartElement("Subject"))
            {
                sSubject = xReader.ReadElementString();
            }
            if (xReader.IsStartElement("PayeeAddr"))
            {
                sPayeeAddr = xReader.ReadElementString();
            }
            // Closing the root element after the optional children means any other unread child
            // element makes this call throw.
            xReader.ReadEndElement();
            xReader.Close();
            FinCustMsgBuilder aCustMsgBuilder = (FinCustMsgBuilder)_GetBuilder(BuilderType.FinCustMsgBuilder);
            return aCustMsgBuilder.Build(aFinAcct, sPlainTextMsg, sSubject, sPayeeAddr);
        }

        /// <summary>
        /// Builds a cancellation of a postdated SEPA single order. The payload must hold a SEPA
        /// document followed by a required OrderID, and the builder is picked from three order
        /// types: remittance, direct debit and B2B direct debit.
        /// </summary>
        private FinOrder _BuildSepaCancelPostdatedSingOrder(Acct aAcct, OutboxOrder aOrder)
        {
            XmlReader xReader = new XmlNodeReader(aOrder.OrderData);
            xReader.ReadStartElement(aOrder.OrderTag);
            // SepaDocument.NewDocumentXml consumes the document from the current reader position,
            // so OrderID must come directly after it.
            SepaDocument aSepaDoc = SepaDocument.NewDocumentXml(xReader);
            string sOrderID = xReader.ReadElementString("OrderID");
            xReader.ReadEndElement();
            xReader.Close();
            FinAcct aFinAcct = _GetFinAcct(aAcct);
            FinSepaCancelPostdatedOrderBuilder aBuilder = null;
            switch (aOrder.OrderType)
            {
            case OutboxOrderType.SepaCancelPostdatedSingRemitt:
                aBuilder = (FinSepaCancelPostdatedOrderBuilder)_GetBuilder(BuilderType.FinSepaCancelPostdatedSingRemittBuilder);
                break;
            case OutboxOrderType.SepaCancelPostdatedSingDirDeb:
                aBuilder = (FinSepaCancelPostdatedOrderBuilder)_GetBuilder(BuilderType.FinSepaCancelPostdatedSingDirDebBuilder);
                break;
            case OutboxOrderType.SepaCancelPostdatedSingDirDebB2B:
                aBuilder = (FinSepaCancelPostdatedOrderBuilder)_GetBuilder(BuilderType.FinSepaCancelPostdatedBusinessSingDirDebBuilder);
                break;
            }
            // Any other order type leaves aBuilder null, and the caller then gets null instead of
            // an order.
            if (null == aBuilder)
            {
                return null;
            }
            return aBuilder.Build(aFinAcct, aSepaDoc, sOrderID);
        }

        /// <summary>
        /// Builds a setup, modify or cancel request for a SEPA standing order or standing instant
        /// payment. OrderID and the StandingOrder_Details block are optional, and both stay null
        /// when missing.
        /// </summary>
        private FinOrder _BuildSepaStoOrder(Acct aAcct, OutboxOrder aOrder)
        {
            string sOrderID = null;
            FinStoDetails aStoDetails = null;
            XmlReader xReader = new XmlNodeReader(aOrder.OrderData);
            xReader.ReadStartElement(aOrder.OrderTag);
            SepaDocument aSepaDoc = SepaDocument.NewDocumentXml(xReader);
            if (xReader.IsStartElement("OrderID"))
            {
                sOrderID = xReader.ReadElementString();
            }
            // The details element is entered first, so FinStoDetails.ReadXml sees only its
            // children, and the wrapper's end tag is consumed afterwards.
            if (xReader.IsStartElement("StandingOrder_Details"))
            {
                xReader.ReadStartElement();
                aStoDetails = new FinStoDetails();
                aStoDetails.ReadXml(xReader);
                xReader.ReadEndElement();
            }
            xReader.ReadEndElement();
            xReader.Close();
            FinAcct aFinAcct = _GetFinAcct(aAcct);
            FinSepaSto aSto = new FinSepaSto(aFinAcct, aSepaDoc);
            // Standing orders carry no one-off execution date, so the schedule date is set to the
            // null date and scheduling comes from Details.
            aSto.ScheduleDate = SwiftDate.NullDate;
            aSto.OrderID = sOrderID;
            aSto.Details = aStoDetails;
            FinSepaStoBuilder aBuilder;
            // Each of the six order types selects its own builder, except that both cancel cases
            // share FinSepaCancelStoBuilder; any other type returns null before Build is reached.
            switch (aOrder.OrderType)
            {
            case OutboxOrderType.SepaSetupStandingOrder:
                aBuilder = (FinSepaStoBuilder)_GetBuilder(BuilderType.FinSepaSetupStoBuilder);
                break;
            case OutboxOrderType.SepaModifyStandingOrder:
                aBuilder = (FinSepaStoBuilder)_GetBuilder(BuilderType.FinSepaModifyStoBuilder);
                break;
            case OutboxOrderType.SepaCancelStandingOrder:
                aBuilder = (FinSepaStoBuilder)_GetBuilder(BuilderType.FinSepaCancelStoBuilder);
                break;
            case OutboxOrderType.SepaSetupStandingInstPaymt:
                aBuilder = (FinSepaStoBuilder)_GetBuilder(BuilderType.FinSepaSetupInstPaymtStoBuilder);
                break;
            case OutboxOrderType.SepaModifyStandingInstPaymt:
                aBuilder = (FinSepaStoBuilder)_GetBuilder(BuilderType.FinSepaModifyInstPaymtStoBuilder);
                break;
            case OutboxOrderType.SepaCancelStandingInstPaymt:
                aBuilder = (FinSepaStoBuilder)_GetBuilder(BuilderType.FinSepaCancelStoBuilder);
                break;
            default:
                return null;
            }
            return aBuilder.Build(aSto);
        }

        /// <summary>
        /// Builds a rejection of an incoming SEPA direct debit. The payload holds the debit
        /// indication inside an element named by the indication's RootTag, followed by a required
        /// Reason element.
        /// </summary>
        private FinOrder _BuildSepaRejectDebitOrder(Acct aAcct, OutboxOrder aOrder)
        {
            FinAcct aFinAcct = _GetFinAcct(aAcct);
            FinSepaDirectDebitIndication aIndication = new FinSepaDirectDebitIndication();
            XmlReader xReader = new XmlNodeReader(aOrder.OrderData);
            xReader.ReadStartElement(aOrder.OrderTag);
            // The indication's wrapper is opened here and closed after ReadXml, so ReadXml reads
            // only the wrapper's children.
            xReader.ReadStartElement(aIndication.RootTag);
            aIndication.ReadXml(xReader);
            xReader.ReadEndElement();
            string sReason = xReader.ReadElementString("Reason");
            xReader.ReadEndElement();
            xReader.Close();
            FinOrder aFinOrder = null;
            FinSepaDirectDebitRejectBuilder aBuilder = (FinSepaDirectDebitRejectBuilder)_GetBuilder(BuilderType.FinSepaDirectDebitRejectBuilder);
            if (null != aBuilder)
            {
                // The customer account is assigned only after parsing, so the value set by
                // _GetFinAcct is what the builder sees, whatever ReadXml filled in.
                aIndication.CustAcct = aFinAcct;
                aFinOrder = aBuilder.Build(aIndication, sReason);
            }
            return aFinOrder;
        }
        
        /// <summary>
        /// For two fixed server addresses, copies each transaction's EndToEndId to the front of its
        /// remittance text. For example, id "ABC" and text "Rent" become "ABC Rent".
        /// </summary>
        private void _HackEndToEndId(SepaPaymentInformation aPmtInf)
        {
            string sAddress = m_aFinContact.CommAddress;
            if (sAddress == "https://fints.bankingonline.de/fints/FinTs30PinTanHttpGate" || sAddress == "https://fints.comdirect.de/fints")
            {
                foreach (SepaTransactionInformation aTrnInf in aPmtInf.TransactionInformations)
                {
                    // Empty ids and ids starting with "SUB-" are left alone, and so is the
                    // remittance text of those transactions.
                    if (!string.IsNullOrEmpty(aTrnInf.EndToEndId) && !aTrnInf.EndToEndId.StartsWith("SUB-"))
                    {
                        string sRmtTrc = aTrnInf.EndToEndId + " " + aTrnInf.RemittanceInformation;
                        // Cuts the result to 140 characters, the same limit reported for
                        // MaxNo_PaymtPurposeChars, so a long remittance text loses its tail rather
                        // than the id.
                        if (sRmtTrc.Length > 140)
                        {
                            sRmtTrc = sRmtTrc.Substring(0, 140);
                        }
                        aTrnInf.RemittanceInformation = sRmtTrc;
                    }
                }
            }
        }

        /// <summary>
        /// Returns a string value for a parameter tag, or null when neither the order type nor the
        /// tag is known. The two SEPA payment builders are fetched with true and with false as the
        /// second argument; only the first one supplies a lead time.
        /// </summary>
        public override string GetOrderParameter(OutboxOrderType nOrderType, string sParameterTag)
        {
            FinSepaOrderBuilder aOrderBuilder1 = _GetSepaPaymtBuilder(nOrderType, true);
            FinSepaOrderBuilder aOrderBuilder2 = _GetSepaPaymtBuilder(nOrderType, false);
            // Max_ScheduleDays reports the first builder's MaxLeadTime when it is supported. If
            // only the second builder is supported the answer is "0", and if neither is supported
            // it is null.
            if ("Max_ScheduleDays" == sParameterTag)
            {
                if (null != aOrderBuilder1 && aOrderBuilder1.IsSupported)
                {
                    return aOrderBuilder1.MaxLeadTime.ToString();
                }
                else if (null != aOrderBuilder2 && aOrderBuilder2.IsSupported)
                {
                    return (0).ToString();
                }
                return null;
            }
            // Any order type with a payment builder for the false variant is answered from that
            // builder, so the switch below is reached only for order types without one.
            if (null != aOrderBuilder2)
            {
                return _GetSepaPaymtParam(sParameterTag, aOrderBuilder2);
            }
            // Order types outside these cases, and tags the helpers don't recognise, fall through
            // to null.
            switch (nOrderType)
            {
                case OutboxOrderType.PrepaidLoad:
                    return _GetPrepaidLoadOrderParam(sParameterTag);
                case OutboxOrderType.CustMsg:
                    return _GetCustMsgOrderParam(sParameterTag);
                case OutboxOrderType.SepaSetupStandingOrder:
                case OutboxOrderType.SepaModifyStandingOrder:
                case OutboxOrderType.SepaCancelStandingOrder:
                case OutboxOrderType.SepaSetupStandingInstPaymt:
                case OutboxOrderType.SepaModifyStandingInstPaymt:
                case OutboxOrderType.SepaCancelStandingInstPaymt:
                    return _GetSepaStandingOrderParam(nOrderType, sParameterTag);
                case OutboxOrderType.PayCheckSign:
                    return _GetPayCheckSignParam(sParameterTag);
            }
            return null;
        }

        /// <summary>
        /// Answers the tags shared by all SEPA payment builders; the purpose limits are fixed at
        /// one line of 140 characters and do not depend on the builder.
        /// </summary>
        private string _GetSepaPaymtParam(string sParameterTag, FinSepaOrderBuilder aBuilder)
        {
            switch (sParameterTag)
            {
                case "MaxNo_PaymtPurposeChars":
                    return (140).ToString();
                case "MaxNo_PaymtPurposeLines":
                    return "1";
                case "Supported_PainFormats":
                    // Format lists are colon-joined by _Join, which can drop some pain formats
                    // depending on the server address.
                    return _Join(aBuilder.SupportedPainFormats);
                case "Supported_PurposeCodes":
                    return _Join(aBuilder.SupportedPurposeCodes);
            }
            return null;
        }

        /// <summary>
        /// Returns one parameter string per prepaid provider, separated by newlines. For example,
        /// two providers give "P1" + "\n" + "P2", with no trailing newline. Returns null if the
        /// builder or its provider list is missing, and an empty string if the list is empty.
        /// </summary>
        private string _GetPrepaidLoadOrderParam(string sParameterTag)
        {
            FinPrepaidLoadBuilder aBuilder = (FinPrepaidLoadBuilder)_GetBuilder(BuilderType.FinPrepaidLoadBuilder);
            if (null == aBuilder)
            {
                return null;
            }
            FinPrepaidProvider[] vProviders = aBuilder.PrepaidProviders;
            if (null == vProviders)
            {
                return null;
            }
            StringBuilder sBuilder = new StringBuilder();
            for (int i = 0; i < vProviders.Length; ++i)
            {
                FinPrepaidProvider aProvider = vProviders[i];
                PrepaidProvider xPrepaidProvider = new PrepaidProvider();
                xPrepaidProvider.ProviderID = aProvider.ProviderNum;
                xPrepaidProvider.ProviderName = aProvider.ProviderName;
                xPrepaidProvider.ProductName = aProvider.ProductName;
                xPrepaidProvider.ArbitraryAmountAllowed = aProvider.ArbitraryAmountAllowed;
                xPrepaidProvider.MinLoadAmount = aProvider.MinLoadAmount;
                xPrepaidProvider.MaxLoadAmount = aProvider.MaxLoadAmount;
                // The fixed load amounts arrive as integers and are copied one by one into a
                // decimal array of the same length. When the source is null the target property is
                // left unset.
                int[] vFixedLoadAmounts = aProvider.FixedLoadAmounts;
                if (null != vFixedLoadAmounts)
                {
                    decimal[] vxFixedLoadAmounts = new decimal[vFixedLoadAmounts.Length];
                    xPrepaidProvider.FixedLoadAmounts = vxFixedLoadAmounts;
                    for (int j = 0; j < vFixedLoadAmounts.Length; ++j)
                    {
                        vxFixedLoadAmounts[j] = vFixedLoadAmounts[j];
                    }
                }
                // The separator goes before every entry except the first, so n providers produce n
                // - 1 newlines.
                if (i > 0)
                {
                    sBuilder.Append('\n');
                }
                sBuilder.Append(xPrepaidProvider.ToParams());
            }
            return sBuilder.ToString();
        }

        /// <summary>
        /// Standing orders add Month_Days_Available to the common SEPA payment tags, and every
        /// other tag is handled by _GetSepaPaymtParam with the same builder.
        /// </summary>
        private string _GetSepaStandingOrderParam(OutboxOrderType nOrderType, string sParameterTag)
        {
            FinSepaStoBuilder aBuilder = (FinSepaStoBuilder)_GetOrderBuilder(null, nOrderType);
            if (null == aBuilder)
            {
                return null;
            }
            if ("Month_Days_Available" == sParameterTag)
            {
                return aBuilder.MonthDaysAvailable;
            }
            return _GetSepaPaymtParam(sParameterTag, aBuilder);
        }

        /// <summary>
        /// Only Max_Len is supported for customer messages; it reports the builder's MaxLen as a
        /// decimal string.
        /// </summary>
        private string _GetCustMsgOrderParam(string sParameterTag)
        {
            FinCustMsgBuilder aBuilder = (FinCustMsgBuilder)_GetBuilder(BuilderType.FinCustMsgBuilder);
            if (null == aBuilder)
            {
                return null;
            }
            if ("Max_Len" == sParameterTag)
            {
                return aBuilder.MaxLen.ToString();
            }
            return null;
        }

        /// <summary>
        /// Only Supported_VopOptions is answered for pay-check signing, based on the segment type
        /// of the signature order builder.
        /// </summary>
        private string _GetPayCheckSignParam(string sParameterTag)
        {
            FinDistSignatureOrderBuilder aBuilder = (FinDistSignatureOrderBuilder)_GetBuilder(BuilderType.FinDistSignatureOrderBuilder);
            if (null == aBuilder)
            {
                return null;
            }
            if ("Supported_VopOptions" == sParameterTag)
            {
                return _GetSupportedVopOptions(aBuilder.OrderSegmentType);
            }
            return null;
        }

        /// <summary>
        /// Combines the opt-in and opt-out flags, adding each one only when its builder exists, is
        /// supported and accepts the given segment type. If both apply the result holds OptIn |
        /// OptOut, and if neither applies it stays None.
        /// </summary>
        private string _GetSupportedVopOptions(string sSegmentType)
        {
            PaymtLimitsVopOptions aVopOptions = PaymtLimitsVopOptions.None;
            if (null != m_aFinContact.VopOptInBuilder &&
                m_aFinContact.VopOptInBuilder.IsSupported &&
                m_aFinContact.VopOptInBuilder.IsSupportedSegmentType(sSegmentType))
            {
                aVopOptions |= PaymtLimitsVopOptions.OptIn;
            }
            if (null != m_aFinContact.VopOptOutBuilder &&
                m_aFinContact.VopOptOutBuilder.IsSupported &&
                m_aFinContact.VopOptOutBuilder.IsSupportedSegmentType(sSegmentType))
            {
                aVopOptions |= PaymtLimitsVopOptions.OptOut;
            }
            return PaymtLimitsVopOptionsConverter.ToString(aVopOptions);
        }
        
        /// <summary>
        /// Joins the values with ':' and returns null for a null or empty array. For example, {"a",
        /// "b"} gives "a:b".
        /// </summary>
        private string _Join(string[] vs)
        {
            if (null == vs || vs.Length == 0)
            {
                return null;
            }
            // For servers matched by _IsBankverlag, two pain format versions are removed. For
            // example, {"pain.001.001.09", "pain.001.001.03"} gives "pain.001.001.03".
            if (_IsBankverlag)
            {
                var vxs = new List<string>();
                foreach (string sPainFormat in vs)
                {
                    if (sPainFormat == "pain.001.001.09" || sPainFormat == "pain.008.001.08")
                    {
                        continue;
                    }
                    vxs.Add(sPainFormat);
                }
                // If filtering would leave nothing, the unfiltered list is kept, so a server
                // offering only the removed versions still reports them.
                if (vxs.Count > 0)
                {
                    vs = vxs.ToArray();
                }
            }
            return string.Join(":", vs);
        }

        /// <summary>
        /// True when the contact's communication address contains one of three fixed domain
        /// fragments. A missing contact or an empty address gives false.
        /// </summary>
        private bool _IsBankverlag
        {
            get
            {
                string sAddress = m_aFinContact?.CommAddress;
                if (string.IsNullOrEmpty(sAddress))
                {
                    return false;
                }
                // The match is a substring test, so a fragment anywhere in the address counts,
                // including in the path.
                return sAddress.Contains(".bv-activebanking.de") || sAddress.Contains(".bankverlag.de") || sAddress.Contains(".hbciservice.de");
            }
        }

        /// <summary>
        /// Until the contact has been synchronised, pay checks are assumed to be supported. After
        /// that, either of the two order-list builders supporting the account is enough.
        /// </summary>
        public override bool SupportsPayChecks(Acct aAcct)
        {
            if (!m_aFinContact.IsSynchronised)
            {
                return true;
            }
            return _SupportsOrder(aAcct, BuilderType.FinDistOrderListBuilder) || _SupportsOrder(aAcct, BuilderType.FinDistHvbOrderListBuilder);
        }

        /// <summary>
        /// Runs up to two downloads, the plain distributed order list and the HVB variant, and
        /// appends the converted results to vPayChecks. The returned result is that of the last
        /// download that ran, so a failed first download is masked when the HVB download runs after
        /// it.
        /// </summary>
        protected override OnlineContactResult OnDownloadPayChecks(Acct aAcct, IList<AcctPayCheck> vPayChecks, IList<AcctPayCheckSplit> vPayCheckSplits)
        {
            // If neither builder supports the account, the method returns NotSupportedContinue and
            // adds nothing.
            OnlineContactResult nResult = OnlineContactResult.NotSupportedContinue;
            var aFinAcct = _GetFinAcct(aAcct);
            var aOrderListBuilder = (FinDistOrderListBuilder)_GetBuilder(BuilderType.FinDistOrderListBuilder);
            // The list is requested with default dates and 0 as the last argument to Build.
            if (_SupportsOrder(aAcct, aOrderListBuilder))
            {
                var aOrderList = aOrderListBuilder.Build(aFinAcct, false, default(SwiftDate), default(SwiftDate), 0);
                nResult = _ExecuteDownloadOrder(aOrderList, DOWNLOADSTATUSTHRESHOLD);
                if (OnlineContactResult.SuccessContinue == nResult)
                {
                    foreach (var aOrderInfo in aOrderList.OrderInfos)
                    {
                        AcctPayCheck aPayCheck = _ConvertOrderInfo(aAcct, aOrderInfo);
                        if (null != aPayCheck)
                        {
                            vPayChecks.Add(aPayCheck);
                        }
                    }
                }
            }
            // The HVB list is requested and processed on its own, whatever the outcome of the
            // first download.
            var aOrderListBuilderHvb = (FinDistHvbOrderListBuilder)_GetBuilder(BuilderType.FinDistHvbOrderListBuilder);
            if (_SupportsOrder(aAcct, aOrderListBuilderHvb))
            {
                var aOrderListHvb = aOrderListBuilderHvb.Build(aFinAcct);
                nResult = _ExecuteDownloadOrder(aOrderListHvb, DOWNLOADSTATUSTHRESHOLD);
                if (OnlineContactResult.SuccessContinue == nResult)
                {
                    foreach (var aOrderInfo in aOrderListHvb.OrderInfos)
                    {
                        // Only HVB orders that still need a signature become pay checks, and this
                        // overload also receives the split list.
                        if (aOrderInfo.SignatureNeeded)
                        {
                            AcctPayCheck aPayCheck = _ConvertOrderInfo(aAcct, aOrderInfo, vPayCheckSplits);
                            vPayChecks.Add(aPayCheck);
                        }
                    }
                }
            }
            return nResult;
        }

        /// <summary>
        /// Builds a sign or cancel order for a pay check from its stored EBICS H005 order details.
        /// The AcctPayCheck_Flags element picks between the HVB path (value 1) and the file-info
        /// path (any other value, including absent). Order types other than PayCheckSign and
        /// PayCheckCancel yield null.
        /// </summary>
        private FinOrder _BuildPayCheckOrder(Acct aAcct, OutboxOrder aOrder)
        {
            FinOrder aFinOrder = null;
            FinAcct aFinAcct = _GetFinAcct(aAcct);
            string s36OrderID = null;
            int nFlagsSPC = 0;
            EbicsOrderDetails aOrderDetails = new EbicsOrderDetails();
            XmlElement xElement = aOrder.OrderData.DocumentElement;
            aOrderDetails.ParseXml(xElement, EbicsVersion.H005);
            string sNamespace = EbicsVersionConverter.GetEbicsNamespace(EbicsVersion.H005);
            // A missing or empty flags element leaves nFlagsSPC at 0, which selects the file-info
            // path. A non-numeric value makes int.Parse throw.
            string sFlagsSPC = EbicsUtil.GetElement(xElement, "AcctPayCheck_Flags", sNamespace, false);
            if (!string.IsNullOrEmpty(sFlagsSPC))
            {
                nFlagsSPC = int.Parse(sFlagsSPC);
            }
            s36OrderID = aOrderDetails.OrderID;
            if (nFlagsSPC == 1)
            {
                switch (aOrder.OrderType)
                {
                case OutboxOrderType.PayCheckSign:
                    string sOrderData = EbicsUtil.GetElement(xElement, "AcctPayCheck_OrderData", sNamespace, false);
                    // On the HVB path the stored order data is Base64-decoded, signed locally for
                    // this contact, and the signature is sent together with the order ID.
                    byte[] vbyOrderData = Convert.FromBase64String(sOrderData);
                    var aSignature = FinDistHvbSignatureOrderBuilder.SignOrder(m_aFinContact, new FinByteBuffer(vbyOrderData));
                    aFinOrder = ((FinDistHvbSignatureOrderBuilder)_GetBuilder(BuilderType.FinDistHvbSignatureOrderBuilder)).Build(aFinAcct, s36OrderID, aSignature);
                    break;
                case OutboxOrderType.PayCheckCancel:
                    aFinOrder = ((FinDistHvbCancellationOrderBuilder)_GetBuilder(BuilderType.FinDistHvbCancellationOrderBuilder)).Build(aFinAcct, s36OrderID);
                    break;
                }
            }
            else
            {
                // On the other path the details are turned back into file info, and an order type
                // that _ConvertOrderDetails cannot map ends the build with null.
                FinDistFileInfo aFileInfo = _ConvertOrderDetails(aOrderDetails);
                if (null == aFileInfo)
                {
                    return null;
                }
                switch (aOrder.OrderType)
                {
                case OutboxOrderType.PayCheckSign:
                    aFinOrder = ((FinDistSignatureOrderBuilder)_GetBuilder(BuilderType.FinDistSignatureOrderBuilder)).Build(aFinAcct, s36OrderID, aFileInfo);
                    break;
                case OutboxOrderType.PayCheckCancel:
                    aFinOrder = ((FinDistCancellationOrderBuilder)_GetBuilder(BuilderType.FinDistCancellationOrderBuilder)).Build(aFinAcct, s36OrderID, aFileInfo);
                    break;
                }
            }
            return aFinOrder;
        }

        /// <summary>
        /// Converts a downloaded order into EBICS-style order details for a pay check. File data
        /// fills the order type, totals, originator, batch reference, schedule, digest and extra
        /// info when present. Signer entries set the signature counts, and an order with any
        /// rejection returns null.
        /// </summary>
        private AcctPayCheck _ConvertOrderInfo(Acct aAcct, FinDistOrderInfo aOrderInfo)
        {
            EbicsOrderDetails xOrderDetails = new EbicsOrderDetails();
            xOrderDetails.OrderID = aOrderInfo.OrderID;
            FinDistFileInfo aFileInfo = aOrderInfo.FileInfo;
            if (null != aFileInfo)
            {
                xOrderDetails.OrderType = _GetEbicsOrderType(aFileInfo.FileFormat, aFileInfo.CreditDebitMark);
                // A null control sum leaves amount and currency unset, so TotalAmount and Currency
                // keep the EbicsOrderDetails defaults.
                if (!aFileInfo.ControlSum.IsNull)
                {
                    xOrderDetails.TotalAmount = aFileInfo.ControlSum.Value;
                    xOrderDetails.Currency = aFileInfo.ControlSum.Currency;
                }
                xOrderDetails.TotalOrders = aFileInfo.NumberOfTransactions;
                string sOriginatorName = aFileInfo.OriginatorName;
                // For one fixed server address the originator name goes into FirstOrderPartyInfo
                // instead, and no OriginatorInfo is built from it.
                if (Internet == "https://hbci-pintan.gad.de/cgi-bin/hbciservlet")
                {
                    xOrderDetails.FirstOrderPartyInfo = sOriginatorName;
                    sOriginatorName = null;
                }
                // OriginatorInfo is created when there is a name or a real creation time;
                // DateTime.MinValue counts as no time.
                if (!string.IsNullOrEmpty(sOriginatorName) || aFileInfo.CreationTimestamp != DateTime.MinValue)
                {
                    EbicsHVSignerInfo xOriginatorInfo = new EbicsHVSignerInfo("OriginatorInfo");
                    xOriginatorInfo.Name = sOriginatorName;
                    xOriginatorInfo.Timestamp = aFileInfo.CreationTimestamp;
                    xOrderDetails.OriginatorInfo = xOriginatorInfo;
                }
                if (!string.IsNullOrEmpty(aFileInfo.FileID))
                {
                    xOrderDetails.BatchReference = aFileInfo.FileID;
                }
                if (!aFileInfo.ScheduledDate.IsNull)
                {
                    xOrderDetails.ScheduledDate = aFileInfo.ScheduledDate.ToDateTime();
                }
                if (null != aFileInfo.HashValue)
                {
                    xOrderDetails.DataDigest = new EbicsDataBuffer(aFileInfo.HashValue.ToArray());
                }
                if (!string.IsNullOrEmpty(aFileInfo.AdditionalInformation))
                {
                    xOrderDetails.AdditionalOrderInfo = aFileInfo.AdditionalInformation;
                }
            }
            // With no signer entries the signature counts are not set at all.
            FinDistSignerInfo[] vSignerInfos = aOrderInfo.SignerInfos;
            if (null != vSignerInfos && vSignerInfos.Length > 0)
            {
                int nNumSigDone = 0;
                int nNumSigRequired = 0;
                foreach (FinDistSignerInfo aSignerInfo in vSignerInfos)
                {
                    // Signature kind 1 counts toward both done and required, and kind 3 only
                    // toward required. For example, kinds {1, 3, 3} give NumSigDone 1 and
                    // NumSigRequired 3. Other kinds are ignored.
                    switch (aSignerInfo.SignatureKind)
                    {
                    case 1: // signature
                        ++nNumSigDone;
                        ++nNumSigRequired;
                        EbicsHVSignerInfo xSignerInfo = new EbicsHVSignerInfo("SignerInfo");
                        xSignerInfo.UserID = aSignerInfo.UserID;
                        xSignerInfo.Name = aSignerInfo.UserName;
                        xSignerInfo.Timestamp = aSignerInfo.Timestamp;
                        xOrderDetails.SignerInfos.Add(xSignerInfo);
                        break;
                    case 2: // rejection
                        // An order with any rejection is dropped entirely. The caller skips the
                        // returned null.
                        return null;
                    case 3: // signature required
                        ++nNumSigRequired;
                        break;
                    }
                }
                xOrderDetails.NumSigDone = nNumSigDone;
                xOrderDetails.NumSigRequired = nNumSigRequired;
            }
            AcctPayCheck aPayCheck = new AcctPayCheck(aAcct);
            aPayCheck.SetOrderDetails(xOrderDetails);
            return aPayCheck;
        }

        /// <summary>
        /// Reverses the mapping in _ConvertOrderInfo, rebuilding file info from stored order
        /// details. Only the order types AZV, CCT and CDD are accepted, and null is returned for
        /// any other type.
        /// </summary>
        private FinDistFileInfo _ConvertOrderDetails(EbicsOrderDetails aEbicsOrderDetails)
        {
            FinDistFileInfo aFinDistFileInfo = new FinDistFileInfo();
            // AZV maps to DTAZV with mark "G", CCT to SEPA with "G", and CDD to SEPA with "L";
            // _GetEbicsOrderType maps back the same way.
            switch (aEbicsOrderDetails.OrderType)
            {
            case "AZV":
                aFinDistFileInfo.FileFormat = FinDistFileFormat.DTAZV;
                aFinDistFileInfo.CreditDebitMark = "G";
                break;
            case "CCT":
                aFinDistFileInfo.FileFormat = FinDistFileFormat.SEPA;
                aFinDistFileInfo.CreditDebitMark = "G";
                break;
            case "CDD":
                aFinDistFileInfo.FileFormat = FinDistFileFormat.SEPA;
                aFinDistFileInfo.CreditDebitMark = "L";
                break;
            default:
                return null;
            }
            // A zero or negative total, or a missing currency, leaves the control sum unset, and a
            // count of zero or less leaves NumberOfTransactions unset.
            if (aEbicsOrderDetails.TotalAmount > 0 && !string.IsNullOrEmpty(aEbicsOrderDetails.Currency))
            {
                aFinDistFileInfo.ControlSum = new SwiftAmt(aEbicsOrderDetails.TotalAmount, aEbicsOrderDetails.Currency);
            }
            if (aEbicsOrderDetails.TotalOrders > 0)
            {
                aFinDistFileInfo.NumberOfTransactions = aEbicsOrderDetails.TotalOrders;
            }
            // DateTime.MinValue stands for no date, matching how _ConvertOrderInfo treats a null
            // SwiftDate and a missing creation time.
            if (aEbicsOrderDetails.ScheduledDate != DateTime.MinValue)
            {
                aFinDistFileInfo.ScheduledDate = new SwiftDate(aEbicsOrderDetails.ScheduledDate);
            }
            if (!string.IsNullOrEmpty(aEbicsOrderDetails.BatchReference))
            {
                aFinDistFileInfo.FileID = aEbicsOrderDetails.BatchReference;
            }
            if (null != aEbicsOrderDetails.OriginatorInfo)
            {
                if (!string.IsNullOrEmpty(aEbicsOrderDetails.OriginatorInfo.Name))
                {
                    aFinDistFileInfo.OriginatorName = aEbicsOrderDetails.OriginatorInfo.Name;
                }
                if (aEbicsOrderDetails.OriginatorInfo.Timestamp != DateTime.MinValue)
                {
                    aFinDistFileInfo.CreationTimestamp = aEbicsOrderDetails.OriginatorInfo.Timestamp;
                }
            }
            if (null != aEbicsOrderDetails.DataDigest)
            {
                aFinDistFileInfo.HashValue = new FinByteBuffer(aEbicsOrderDetails.DataDigest.ToArray());
            }
            if (!string.IsNullOrEmpty(aEbicsOrderDetails.AdditionalOrderInfo))
            {
                aFinDistFileInfo.AdditionalInformation = aEbicsOrderDetails.AdditionalOrderInfo;
            }
            return aFinDistFileInfo;
        }

        /// <summary>
        /// Maps a file format and debit/credit mark to an EBICS order type. SEPA with a mark other
        /// than "G" or "L", or any other format, returns null.
        /// </summary>
        private static string _GetEbicsOrderType(FinDistFileFormat nFileFormat, string sCreditDebitMark)
        {
            string sOrderType = null;
            switch (nFileFormat)
            {
            case FinDistFileFormat.DTAZV:
                sOrderType = "AZV";
                break;
            case FinDistFileFormat.SEPA:
                if (sCreditDebitMark == "G")
                {
                    sOrderType = "CCT";
                }
                else if (sCreditDebitMark == "L")
                {
                    sOrderType = "CDD";
                }
                break;
            }
            return sOrderType;
        }
    }
}
