/*
 * Represents one EBICS order as a pay check: it holds the order details, a state, a link to an
 * Outbox order and a few extra persisted values, and turns them into display, search, table and
 * report values. SetOrderDetails loads the details and derives amount, currency, date and debit
 * direction from them. SubmitOrder builds an Outbox order from those details, posts it, and moves
 * the pay check into a signing or cancelling state. OutboxNotify then moves that state forward as
 * the Outbox order succeeds, fails or is removed. WriteBin and the internal constructor store and
 * restore the same fields in the same order.
 */
using System;
using System.Xml;

using Galvira.Crypto;
using Galvira.Csv;
using Galvira.EBICS;
using Galvira.Printing;
using Galvira.Sepa;
using Galvira.Swift;

namespace Galvira.FinModel
{
    /// <summary>
    /// Payment check paymt that represents an incoming payment check submission.
    /// </summary>
    /// <since>1.8</since>
    public class AcctPayCheck : Paymt, ISubmitOrder
    {
        /// <summary>
        /// Creates an empty pay check with no account and no order details. PaymtSchemeType.Null is
        /// passed because the scheme comes from the loaded order details and not from a payment
        /// scheme. SetOrderDetails must be called before WriteBin, SubmitOrder or any member that
        /// reads the details without a null check.
        /// </summary>
        public AcctPayCheck(Model aModel)
          : base(aModel, PaymtSchemeType.Null)
        {
        }

        /// <summary>
        /// Chains to the model constructor using the account's model, then binds the account. The
        /// details are still unset, so the same SetOrderDetails precondition holds.
        /// </summary>
        public AcctPayCheck(Acct aAcct)
            : this(aAcct.Model)
        {
            Acct = aAcct;
        }

        /// <summary>
        /// Restores a pay check from binary data after the base class has read its own chunk.
        /// Fields must be read in exactly the order WriteBin writes them: state, Outbox OID,
        /// details XML, flags, order data and the VoP preference.
        /// </summary>
        internal AcctPayCheck(Model aModel, Acct aAcct, PersistBinData aBinData)
            : base(aModel, aAcct, aBinData)
        {
            // Moves to the chunk that WriteBin opened with NextChunk after the base data; without
            // it the reads below would start inside the base chunk.
            aBinData.NextChunk();
            m_nState = (AcctPayCheckState)aBinData.ReadInt32();
            m_nOutboxOID = aBinData.ReadInt32();
            // The details are stored as XML text. If the stored text is empty or not well formed,
            // XmlDocument.LoadXml throws XmlException and the pay check cannot be restored.
            string sDetails = aBinData.ReadString();
            m_aOrderDetails = new EbicsOrderDetails();
            XmlDocument aDoc = new XmlDocument();
            // Parses with the same PERSISTVERSION that WriteBin uses to build the XML, so the
            // element names and namespace line up.
            aDoc.LoadXml(sDetails);
            m_aOrderDetails.ParseXml(aDoc.DocumentElement, PERSISTVERSION);
            // The raw byte is taken as-is, so bits outside FLAGS_HVBDISTORDER are kept rather than
            // dropped.
            m_nFlags = aBinData.ReadByte();
            m_vbOrderData = aBinData.ReadBlob();
            m_fVopOptInPreferred = aBinData.ReadBool();
        }

        /// <summary>
        /// Writes the base data, then one chunk of pay check data in the same order the internal
        /// constructor reads it. A new persisted field has to be appended at the end in both
        /// places.
        /// </summary>
        internal override void WriteBin(PersistBinData aBinData)
        {
            base.WriteBin(aBinData);
            aBinData.NextChunk();
            aBinData.WriteInt32((int)m_nState);
            aBinData.WriteInt32(m_nOutboxOID);
            // m_aOrderDetails is dereferenced without a check, so SetOrderDetails (or the
            // restoring constructor) must have run first or this throws NullReferenceException.
            XmlDocument aDoc = m_aOrderDetails.BuildXmlDocument(PERSISTVERSION);
            string sDetails = aDoc.OuterXml;
            aBinData.WriteString(sDetails);
            aBinData.WriteByte(m_nFlags);
            aBinData.WriteBlob(m_vbOrderData);
            aBinData.WriteBool(m_fVopOptInPreferred);
        }

        /// <summary>
        /// State of the payment check in the order state machine. This data value is persisted.
        /// </summary>
        public AcctPayCheckState State
        {
            // The value returned is derived, not stored: m_nState stays Null and nothing is marked
            // dirty. For example, with m_nState Null, an account whose IsNaggingOrderContact is
            // false, a first signer user ID of "U1" and an order contact whose UserID is "U1", the
            // getter returns SignatureDone. CanSubmitOrder and the icon members read this derived
            // value, while OutboxNotify switches on the raw field.
            get
            {
                // Pay check orders whose first signer is the order contact of the account are regarded as already signed.
                if (m_nState == AcctPayCheckState.Null && Acct != null && Acct.IsNaggingOrderContact == false)
                {
                    // A null or empty user ID never counts as a match, so a pay check with no
                    // signer list keeps its stored state.
                    string sFirstSignerUserID = FirstSignerUserID;
                    if (!string.IsNullOrEmpty(sFirstSignerUserID))
                    {
                        OnlineContact aOrderContact = Acct?.OrderContact;
                        if (aOrderContact != null && aOrderContact.UserID == sFirstSignerUserID)
                            return AcctPayCheckState.SignatureDone;
                    }
                }

                return m_nState;
            }
            // Writes only on change, so setting the same state again neither marks the item dirty
            // nor triggers a save.
            set
            {
                if (value != m_nState)
                {
                    m_nState = value;
                    SetDirty(false);
                }
            }
        }

        /// <summary>
        /// OID of Outbox order associated with the pay check. This data value is persisted.
        /// </summary>
        public int OutboxOID
        {
            get
            {
                return m_nOutboxOID;
            }
            // As with State, only a real change calls SetDirty; zero means no linked Outbox order,
            // as GetOutboxOrder relies on.
            set
            {
                if (value != m_nOutboxOID)
                {
                    m_nOutboxOID = value;
                    SetDirty(false);
                }
            }
        }

        /// <summary>
        /// Clears the OutboxOID property directly, without marking the item as dirty.
        /// </summary>
        /// <since>1.16</since>
        internal void InternalClearOutboxOID()
        {
            // Because SetDirty is skipped, this change is not flagged for saving by itself and
            // stays in memory unless something else dirties the item.
            m_nOutboxOID = 0;
        }

        /// <summary>
        /// Finds the Outbox order specified by the OutboxOID property.
        /// </summary>
        public OutboxOrder GetOutboxOrder()
        {
            // Zero is the "no linked order" value, so no lookup is tried.
            if (m_nOutboxOID == 0)
                return null;

            Outbox aOutbox = Model.Outbox;
            OutboxOrder aOrder = aOutbox?.FindOrder(m_nOutboxOID);
            // A stale link is cleared through the OutboxOID property, so this lookup marks the
            // item dirty as a side effect. The next call then returns null at once without
            // searching again.
            if (aOrder == null)
                OutboxOID = 0;
            return aOrder;
        }

        /// <summary>
        /// Bitmask of flags. This data value is persisted.
        /// </summary>
        public byte Flags
        {
            get
            {
                return m_nFlags;
            }
            set
            {
                if (value != m_nFlags)
                {
                    m_nFlags = value;
                    SetDirty(false);
                }
            }
        }

        /// <summary>
        /// The order data received from the EBICS API. May be null. This data value is persisted.
        /// </summary>
        public byte[] OrderData
        {
            get
            {
                return m_vbOrderData;
            }
            set
            {
                // Compares the array contents with CryUtil.CompareBytes instead of references, so
                // assigning an equal copy does not mark the item dirty. When the contents differ,
                // the passed array itself is stored, not a copy, so later changes by the caller
                // show up here.
                if (CryUtil.CompareBytes(value, m_vbOrderData) == false)
                {
                    m_vbOrderData = value;
                    SetDirty(false);
                }
            }
        }

        /// <summary>
        /// Indicates whether this user prefers to opt-in for VoP. This data value is persisted.
        /// </summary>
        public bool VopOptInPreferred
        {
            get
            {
                return m_fVopOptInPreferred;
            }
            set
            {
                if (value != m_fVopOptInPreferred)
                {
                    m_fVopOptInPreferred = value;
                    // Unlike the other setters, this passes the property name to SetDirty along
                    // with the flag.
                    SetDirty(nameof(VopOptInPreferred), false);
                }
            }
        }

        /// <summary>
        /// The order type of the order details, or the order type derived from its service.
        /// </summary>
        public string OrderType
        {
            get
            {
                // An explicit order type in the details wins; only when it is null is a type
                // looked up from the service through EbicsServiceMap.Default. Null is returned
                // when no details are loaded.
                string sOrderType = null;
                if (m_aOrderDetails != null)
                    sOrderType = m_aOrderDetails.OrderType ?? EbicsServiceMap.Default.GetOrderType(m_aOrderDetails.Service);
                return sOrderType;
            }
        }

        /// <summary>
        /// The CSV column content string of the order type value.
        /// </summary>
        public string OrderTypeText
        {
            get
            {
                string sOrderType = OrderType;
                // A null or empty order type falls back to a fixed localized default text instead
                // of a looked-up description.
                return !string.IsNullOrEmpty(sOrderType) ? EbicsUtil.GetOrderTypeDescription(sOrderType) : Txt.Get("AcctPayCheck_OrderTypeDefaultText");
            }
        }

        /// <summary>
        /// The title of the order.
        /// </summary>
        public string OrderTitle
        {
            get
            {
                // Falls back through OrderTypeText when there are no details or the title is null,
                // so the result is never null.
                return m_aOrderDetails?.Title ?? OrderTypeText;
            }
        }

        /// <summary>
        /// Order text summary string.
        /// </summary>
        public string OrderText
        {
            get
            {
                // Builds up to three lines: title, then the order count when it is above zero,
                // then the batch reference when present. For example, a title "T" with 3 orders
                // and no reference gives "T", a newline, and the formatted count text.
                string s = OrderTitle;
                if (OrderCount > 0)
                    s += Environment.NewLine + Txt.Format("AcctPayCheck_OrderCount", OrderCount);
                if (OrderBatchReference != null)
                    s += Environment.NewLine + Txt.Format("AcctPayCheck_OrderBatchReference", OrderBatchReference);
                return s;
            }
        }

        /// <summary>
        /// Order party info string.
        /// </summary>
        public string OrderPartyInfo
        {
            get
            {
                return m_aOrderDetails?.FirstOrderPartyInfo;
            }
        }

        /// <summary>
        /// The number of orders in the batch.
        /// </summary>
        public int OrderCount
        {
            get
            {
                // Zero stands for both "no details" and "no total", and OrderText,
                // ListSecondaryText and GetTableValue all treat it as nothing to show.
                if (m_aOrderDetails == null)
                    return 0;
                return m_aOrderDetails.TotalOrders;
            }
        }

        /// <summary>
        /// The batch reference.
        /// </summary>
        public string OrderBatchReference
        {
            get
            {
                return m_aOrderDetails?.BatchReference;
            }
        }

        /// <summary>
        /// Additional order information. May be null.
        /// </summary>
        public string OrderAdditionalInfo
        {
            get
            {
                return m_aOrderDetails?.AdditionalOrderInfo;
            }
        }

        /// <summary>
        /// The current number of signatures, if multiple signatures are required.
        /// </summary>
        public int NumSigDone
        {
            get
            {
                if (m_aOrderDetails == null)
                    return 0;
                return m_aOrderDetails.NumSigDone;
            }
        }

        /// <summary>
        /// The required number of signatures, if multiple signatures are required.
        /// </summary>
        public int NumSigRequired
        {
            get
            {
                if (m_aOrderDetails == null)
                    return 0;
                return m_aOrderDetails.NumSigRequired;
            }
        }

        /// <summary>
        /// The first signer's partner ID. May be null.
        /// </summary>
        public string FirstSignerPartnerID
        {
            get
            {
                // The signer members below all read the first entry of the details' signer list
                // through _FirstSignerInfo, so they are null or MinValue together when the list is
                // empty.
                if (_FirstSignerInfo == null)
                    return null;
                return _FirstSignerInfo.PartnerID;
            }
        }

        /// <summary>
        /// The first signer's user ID. May be null.
        /// </summary>
        public string FirstSignerUserID
        {
            get
            {
                if (_FirstSignerInfo == null)
                    return null;
                return _FirstSignerInfo.UserID;
            }
        }

        /// <summary>
        /// The first signer's name. May be null.
        /// </summary>
        public string FirstSignerName
        {
            get
            {
                if (_FirstSignerInfo == null)
                    return null;
                return _FirstSignerInfo.Name;
            }
        }

        /// <summary>
        /// The first signer's timestamp. If not available this will return DateTime.MinValue.
        /// </summary>
        public DateTime FirstSignerTimestamp
        {
            get
            {
                // DateTime.MinValue is the "not available" marker here; FirstSignerTimestampString
                // and FormatReportValue both test for it.
                if (_FirstSignerInfo == null)
                    return DateTime.MinValue;
                return _FirstSignerInfo.Timestamp;
            }
        }

        /// <summary>
        /// Local time string value of the first signer timestamp.
        /// </summary>
        public string FirstSignerTimestampString
        {
            get
            {
                string sValue = null;

                // The timestamp is converted to local time and formatted with the general short
                // "g" pattern; MinValue yields null rather than a date text.
                DateTime dt = FirstSignerTimestamp;
                if (dt != DateTime.MinValue)
                    sValue = SepaDateUtil.ConvertToLocal(dt).ToString("g");

                return sValue;
            }
        }

        /// <summary>
        /// The originator's partner ID. May be null.
        /// </summary>
        public string OriginatorPartnerID
        {
            get
            {
                if (_OriginatorInfo == null)
                    return null;
                return _OriginatorInfo.PartnerID;
            }
        }

        /// <summary>
        /// The originator's user ID. May be null.
        /// </summary>
        public string OriginatorUserID
        {
            get
            {
                if (_OriginatorInfo == null)
                    return null;
                return _OriginatorInfo.UserID;
            }
        }

        /// <summary>
        /// The originator signer's name. May be null.
        /// </summary>
        public string OriginatorName
        {
            get
            {
                if (_OriginatorInfo == null)
                    return null;
                return _OriginatorInfo.Name;
            }
        }

        /// <summary>
        /// The originator signer's timestamp. If not available this will return DateTime.MinValue.
        /// </summary>
        public DateTime OriginatorTimestamp
        {
            get
            {
                if (_OriginatorInfo == null)
                    return DateTime.MinValue;
                return _OriginatorInfo.Timestamp;
            }
        }

        /// <summary>
        /// Local time string value of the originator timestamp.
        /// </summary>
        public string OriginatorTimestampString
        {
            get
            {
                string sValue = null;
                // Reads the originator info directly rather than through OriginatorTimestamp, with
                // the same result: null unless a timestamp other than MinValue exists.
                if (_OriginatorInfo != null)
                {
                    DateTime dt = _OriginatorInfo.Timestamp;
                    if (dt != DateTime.MinValue)
                        sValue = SepaDateUtil.ConvertToLocal(dt).ToString("g");
                }

                return sValue;
            }
        }

        /// <summary>
        /// The display file associated with the orders.
        /// </summary>
        public string DisplayFile
        {
            get
            {
                if (m_aOrderDetails == null)
                    return null;
                return m_aOrderDetails.DisplayFile;
            }
        }

        /// <summary>
        /// Text string of the data digest attached to the order. May be null.
        /// </summary>
        public string HashText
        {
            get
            {
                string sValue = null;
                // The digest is copied into an array only when both the details and their digest
                // exist; otherwise the result stays null.
                byte[] vbHashValue = m_aOrderDetails?.DataDigest?.ToArray();
                if (vbHashValue != null)
                {
                    // Chooses the format from the digest bytes themselves. Bytes that are all hex
                    // digit characters or spaces are shown as text lines; any other byte, such as
                    // 0x00, sends the value to hex formatting.
                    if (_IsHexOrBlank(vbHashValue))
                    {
                        // Uses the digest's own string form and passes 19 and two true flags to
                        // SwiftTextLines for layout.
                        sValue = new SwiftTextLines(m_aOrderDetails.DataDigest.ToString(), 19, true, true).ToString();
                    }
                    else
                    {
                        // Raw binary bytes are written out as hex with a grouping argument of 8.
                        sValue = EbicsUtil.FormatHex(vbHashValue, 8);
                    }
                }

                return sValue;
            }
        }

        /// <summary>
        /// Gets the associated pay check splits, which may or may not exist.
        /// </summary>
        public AcctPayCheckSplit[] GetPayCheckSplits()
        {
            // Splits are looked up in the account's collection by this pay check's OID; without an
            // account there is nothing to search and null is returned.
            Acct aAcct = Acct;
            if (aAcct != null)
                return aAcct.PayCheckSplits.GetPayCheckSplits(OID);
            else
                return null;
        }

        // From DataItem
        /// <since>1.8</since>
        public override DateTime SortByDate
        {
            get
            {
                // ScheduledDate is set by SetOrderDetails from the details' scheduled date, so
                // sorting reflects the order's execution date.
                return ScheduledDate.ToDateTime();
            }
        }

        // From Paymt
        /// <since>1.8</since>
        public override PaymtType Type
        {
            get
            {
                return PaymtType.PayCheck;
            }
        }

        /// <since>1.16</since>
        public override string IconName
        {
            get
            {
                // Any count other than one, including zero when no details are loaded, selects the
                // multi-order icons. Debit false selects the direct debit icons, so one order with
                // Debit true gives "Remitt".
                if (OrderCount != 1)
                {
                    if (Debit == false)
                        return "MultDirDeb";
                    return "MultRemitt";
                }

                if (Debit == false)
                    return "DirDeb";
                return "Remitt";
            }
            set
            {
                base.IconName = value;
            }
        }

        /// <since>1.8</since>
        public override ModelIconOverlay IconOverlay
        {
            get
            {
                // Reads the derived State, so a pay check counted as signed by the order contact
                // shows the success overlay even though nothing was sent.
                switch (State)
                {
                    case AcctPayCheckState.OutboxSignature:
                    case AcctPayCheckState.OutboxCancellation:
                        return ModelIconOverlay.Sync;
                    case AcctPayCheckState.OutboxSignatureSent:
                    case AcctPayCheckState.SignatureDone:
                        return ModelIconOverlay.Success;
                    case AcctPayCheckState.OutboxCancellationSent:
                        return ModelIconOverlay.Cancel;
                    case AcctPayCheckState.OutboxSignatureError:
                    case AcctPayCheckState.OutboxCancellationError:
                        return ModelIconOverlay.Warning;
                }
                return ModelIconOverlay.None;
            }
        }

        /// <since>1.8</since>
        public override string IconText
        {
            get
            {
                // Each state has its own text key; Null and any state not listed fall to the Null
                // text.
                switch (State)
                {
                    case AcctPayCheckState.OutboxCancellation:
                        return Txt.Get("AcctPayCheckState_OutboxCancellation");
                    case AcctPayCheckState.OutboxCancellationError:
                        return Txt.Get("AcctPayCheckState_OutboxCancellationError");
                    case AcctPayCheckState.OutboxCancellationSent:
                        return Txt.Get("AcctPayCheckState_OutboxCancellationSent");
                    case AcctPayCheckState.OutboxSignature:
                        return Txt.Get("AcctPayCheckState_OutboxSignature");
                    case AcctPayCheckState.OutboxSignatureError:
                        return Txt.Get("AcctPayCheckState_OutboxSignatureError");
                    case AcctPayCheckState.OutboxSignatureSent:
                        return Txt.Get("AcctPayCheckState_OutboxSignatureSent");
                    case AcctPayCheckState.SignatureDone:
                        return Txt.Get("AcctPayCheckState_SignatureDone");
                }
                return Txt.Get("AcctPayCheckState_Null");
            }
        }

        /// <since>1.8</since>
        public override string Caption
        {
            get
            {
                return Txt.Get("AcctPayCheck_Caption");
            }
        }

        /// <since>1.8</since>
        public override string ListPrimaryText
        {
            get
            {
                return OrderTitle;
            }
        }

        /// <since>1.8</since>
        public override string ListSecondaryText
        {
            get
            {
                // Shows only one detail: the order count if above zero, otherwise the batch
                // reference, otherwise nothing.
                if (OrderCount > 0)
                    return Txt.Format("AcctPayCheck_OrderCount", OrderCount);
                if (OrderBatchReference != null)
                    return Txt.Format("AcctPayCheck_OrderBatchReference", OrderBatchReference);
                return null;
            }
        }

        /// <since>1.8</since>
        public override bool MatchSearchText(string sSearch)
        {
            // An empty search never matches, even though every text would contain it.
            if (String.IsNullOrEmpty(sSearch))
                return false;

            if (base.MatchSearchText(sSearch))
                return true;

            // The base payment fields are tried first; then the order text, party info, originator
            // name and first signer name are each checked, and null values are skipped.
            return __Match(OrderText) || __Match(OrderPartyInfo) || __Match(OriginatorName) || __Match(FirstSignerName);

            bool __Match(string s)
            {
                if (s != null)
                {
                    // Only the candidate text is lowercased with the invariant culture, so a match
                    // needs sSearch to be lowercase already.
                    s = s.ToLowerInvariant();
                    if (s.IndexOf(sSearch) >= 0)
                        return true;
                }
                return false;
            }
        }

        /// <since>1.8</since>
        public override object GetTableValue(string sColumnTag)
        {
            switch (sColumnTag)
            {
                // Info
                case "OrderTypeText":
                    return OrderTypeText;
                case "PaymtSchemeAbbr":
                    return OrderType;
                case "OrderText":
                    return OrderText;
                case "OrderTitle":
                    return OrderTitle;
                case "OrderCount":
                    // A zero count is returned as null so the table cell stays empty instead of
                    // showing 0; the signature counts below follow the same rule.
                    return (OrderCount > 0) ? (int?)OrderCount : null;
                case "OrderBatchReference":
                    return OrderBatchReference;
                case "OrderAdditionalInfo":
                    return OrderAdditionalInfo;

                // Originator
                case "Originator":
                    // Combines name, user ID and local timestamp into one cell through
                    // _GetSignerInfoText, or null when there is no originator.
                    return _OriginatorInfo != null ? _GetSignerInfoText(_OriginatorInfo) : null;
                case "OriginatorPartnerID":
                    return OriginatorPartnerID;
                case "OriginatorUserID":
                    return OriginatorUserID;
                case "OriginatorName":
                    return OriginatorName;
                case "OriginatorTimestamp":
                    // Returns MinValue when unknown; FormatReportValue turns that into an empty
                    // string for reports.
                    return OriginatorTimestamp;

                // Signers
                case "NumSigDone":
                    return (NumSigDone > 0) ? (int?)NumSigDone : null;
                case "NumSigRequired":
                    return (NumSigRequired > 0) ? (int?)NumSigRequired : null;
                case "FirstSigner":
                    return _FirstSignerInfo != null ? _GetSignerInfoText(_FirstSignerInfo) : null;
                case "FirstSignerPartnerID":
                    return FirstSignerPartnerID;
                case "FirstSignerUserID":
                    return FirstSignerUserID;
                case "FirstSignerName":
                    return FirstSignerName;
                case "FirstSignerTimestamp":
                    return FirstSignerTimestamp;

                default:
                    return base.GetTableValue(sColumnTag);
            }
        }

        /// <since>1.9</since>
        public override string FormatReportValue(string sColumnTag, object aValue)
        {
            // Null values, such as the nullable counts above, become empty report text before any
            // column logic runs.
            if (aValue == null)
                return string.Empty;

            string sValue;
            // Only these two columns hold a DateTime here, and the cast requires aValue to be one.
            // MinValue gives an empty string; any other value is shown in local time with the "g"
            // pattern.
            if (sColumnTag == "OriginatorTimestamp" || sColumnTag == "FirstSignerTimestamp")
            {
                DateTime dt = (DateTime)aValue;
                sValue = (dt == DateTime.MinValue) ? string.Empty : SepaDateUtil.ConvertToLocal(dt).ToString("g");
            }
            else
            {
                sValue = base.FormatReportValue(sColumnTag, aValue);
            }
            return sValue;
        }

        /// <since>2.1</since>
        protected override PaymtSchema GetReportSchema(string sAspectName = null)
        {
            // The aspect name is not used; every pay check report uses the "AcctPayCheck" object
            // schema.
            return Model.PaymtSchemas.GetObjectSchema("AcctPayCheck");
        }

        /// <since>1.9</since>
        public override ModelDocument CreateReport(string sAspectName = null)
        {
            {
                // Starts from the base report and adds a splits section only when the account
                // holds splits for this pay check.
                ModelDocument aDoc = base.CreateReport();

                AcctPayCheckSplit[] aPaymtSplits = GetPayCheckSplits();
                if (aPaymtSplits != null && aPaymtSplits.Length > 0)
                {
                    aDoc.AddSubHeader(Txt.Get("AcctPayCheck_ReportSplitHeader"));

                    ReportTable aReportTable = new ReportTable();
                    // The table has three columns with width values 30, 30 and 10; the amount
                    // column is right aligned.
                    aReportTable.TopMargin = 20f;

                    ReportTableColumn aColumn;

                    aColumn = new ReportTableColumn();
                    aColumn.HeaderText = Txt.Get("AcctPayCheck_ReportDescription");
                    aColumn.Width = 30;
                    aReportTable.Columns.Add(aColumn);

                    aColumn = new ReportTableColumn();
                    aColumn.HeaderText = Txt.Get("AcctPayCheck_ReportAccount");
                    aColumn.Width = 30;
                    aReportTable.Columns.Add(aColumn);

                    aColumn = new ReportTableColumn();
                    aColumn.HeaderText = Txt.Get("AcctPayCheck_ReportAmount");
                    aColumn.Width = 10;
                    aColumn.Alignment = ReportTextAlignment.Right;
                    aReportTable.Columns.Add(aColumn);

                    int nRow = 0;
                    foreach (AcctPayCheckSplit aSplit in aPaymtSplits)
                    {
                        // The description cell joins payee/payer name and purpose with a newline,
                        // leaving out whichever is empty. For example, a name with no purpose
                        // gives just the name, and neither gives an empty cell.
                        string sText = string.Empty;
                        if (string.IsNullOrEmpty(aSplit.PayeePayerName) == false)
                            sText = aSplit.PayeePayerName;
                        if (string.IsNullOrEmpty(aSplit.Purpose) == false)
                        {
                            if (string.IsNullOrEmpty(sText) == false)
                                sText += Environment.NewLine;
                            sText += aSplit.Purpose;
                        }

                        ReportTableRow aReportRow = new ReportTableRow(aReportTable);
                        // Trim removes leading or trailing whitespace from the joined text.
                        aReportRow.AddCell(sText.Trim());
                        aReportRow.AddCell(aSplit.PayeePayerAcctNo);
                        aReportRow.AddCell(aSplit.AmountDisplayString);
                        // Rows alternate shading by index: rows 1, 3, 5 (the second, fourth,
                        // sixth) get a light gray background.
                        if ((nRow & 0x01) != 0)
                            aReportRow.BackColor = ReportColor.LightGray;
                        aReportTable.Rows.Add(aReportRow);

                        nRow++;
                    }

                    aDoc.AddSnippet(aReportTable);
                }

                return aDoc;
            }
        }

        /// <summary>
        /// Update the underlying data members with data from the specified order details.
        /// </summary>
        /// <param name="aOrderDetails">Order details extracted from the raw XML.</param>
        internal void SetOrderDetails(EbicsOrderDetails aOrderDetails)
        {
            // The details are stored by reference, and the core payment fields are copied out of
            // them. The details are then read again later for display, persistence and order
            // building.
            m_aOrderDetails = aOrderDetails;
            OrderID = aOrderDetails.OrderID;
            PmtInfId = aOrderDetails.BatchReference;
            Amount = aOrderDetails.TotalAmount;
            CurrencyCode = aOrderDetails.Currency;
            ScheduledDate = new SwiftDate(aOrderDetails.ScheduledDate);

            // The service name decides the debit direction first: the credit-transfer services
            // listed set Debit true, and the direct-debit services set it false.
            string sService = aOrderDetails.Service?.ServiceName;
            switch (sService)
            {
                case "DCT":
                case "MCT":
                case "SCI":
                case "SCT":
                case "XCT":
                    Debit = true;
                    break;
                case "DDD":
                case "SDD":
                case "XDD":
                    Debit = false;
                    break;
                // With no service name, or one not listed, the order type decides instead. If
                // neither matches, Debit keeps whatever value it already had.
                default:
                    switch (aOrderDetails.OrderType)
                    {
                        case "AZV":
                        case "CCC":
                        case "CCM":
                        case "CCS":
                        case "CCT":
                        case "CCU":
                        case "CCX":
                        case "XE2":
                        case "XG1":
                        case "YE1":
                        case "YE4":
                        case "YE5":
                        case "YE6":
                        case "YE7":
                        case "YE8":
                        case "XET":
                            Debit = true;
                            break;
                        case "C1C":
                        case "C2C":
                        case "CDC":
                        case "C1S":
                        case "C2S":
                        case "CDS":
                        case "C1X":
                        case "C2X":
                        case "CDX":
                        case "XL2":
                        case "XL1":
                        case "XL4":
                        case "XL5":
                        case "XL6":
                        case "SDD":
                        case "XE3":
                        case "CD1":
                        case "CDB":
                        case "CDD":
                        case "XE4":
                        case "XL3":
                            Debit = false;
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Provides a summary string representation of all of the banking account information in the EBICS order.
        /// </summary>
        internal string GetOrderAcctInfo()
        {
            // Only the first account entry of the order is summarized; no details or no entry
            // gives null.
            EbicsAccountInfo aOrderAcctInfo = m_aOrderDetails?.FirstOrderAccountInfo;
            if (aOrderAcctInfo == null)
                return null;

            string sIBAN = Model.Trim(aOrderAcctInfo.IBAN);
            string sBIC = Model.Trim(aOrderAcctInfo.BIC);
            string sBankAcct = Model.Trim(aOrderAcctInfo.AcctNo);
            string sBankCode = Model.Trim(aOrderAcctInfo.BankCode);
            string sCurrency = Model.Trim(aOrderAcctInfo.Currency);
            // Each value is trimmed through Model.Trim, and null is replaced by the literal
            // "(null)" so every placeholder in the localized format gets text.
            string sAcctInfo = Txt.Format("AcctPayCheck_AcctInfos",
                sIBAN ?? "(null)",
                sBIC ?? "(null)",
                sBankAcct ?? "(null)",
                sBankCode ?? "(null)",
                sCurrency ?? "(null)");
            return sAcctInfo;
        }

        /// <summary>
        /// Outbox posts relevant order state changes back to the client via this method. Here the order state changes are
        /// used to update the pay check state.
        /// </summary>
        internal void OutboxNotify(OutboxOrder aOrder)
        {
            // Maps Outbox order states onto pay check states. Each branch switches on the stored
            // field, not the derived State, so only states this class set itself move.
            OutboxOrderState nOrderState = aOrder.State;
            switch (nOrderState)
            {
                // An active order means a retry is running, so an error state goes back to its
                // in-progress state: signature error to signature, cancellation error to
                // cancellation.
                case OutboxOrderState.Active:
                    switch (m_nState)
                    {
                        case AcctPayCheckState.OutboxSignatureError:
                            State = AcctPayCheckState.OutboxSignature;
                            break;
                        case AcctPayCheckState.OutboxCancellationError:
                            State = AcctPayCheckState.OutboxCancellation;
                            break;
                    }
                    break;
                // Indeterminate and failed orders turn an in-progress state into its error state;
                // a state already sent, signed or Null is left alone.
                case OutboxOrderState.Indeterminate:
                case OutboxOrderState.Failed:
                    switch (m_nState)
                    {
                        case AcctPayCheckState.OutboxSignature:
                            State = AcctPayCheckState.OutboxSignatureError;
                            break;
                        case AcctPayCheckState.OutboxCancellation:
                            State = AcctPayCheckState.OutboxCancellationError;
                            break;
                    }
                    break;
                // Pending changes nothing.
                case OutboxOrderState.Pending:
                    break;
                // Every success variant and Received count as sent. For example,
                // OutboxCancellation becomes OutboxCancellationSent.
                case OutboxOrderState.SucceededInfo:
                case OutboxOrderState.SucceededWarning:
                case OutboxOrderState.Succeeded:
                case OutboxOrderState.Received:
                    switch (m_nState)
                    {
                        case AcctPayCheckState.OutboxSignature:
                            State = AcctPayCheckState.OutboxSignatureSent;
                            break;
                        case AcctPayCheckState.OutboxCancellation:
                            State = AcctPayCheckState.OutboxCancellationSent;
                            break;
                    }
                    break;
                // A cancelled or deleted Outbox order unlinks the pay check and resets it to Null
                // so it can be submitted again.
                case OutboxOrderState.Cancelled:
                case OutboxOrderState.Deleted:
                    {
                        // The two property changes are made between BeginUpdate and EndUpdate so
                        // they are handled as one update.
                        BeginUpdate();
                        OutboxOID = 0;
                        State = AcctPayCheckState.Null;
                        EndUpdate();
                    }
                    break;
            }
        }

        // From ISubmitOrder
        /// <since>1.8</since>
        public string ValidateOrder(OutboxOrderType nOrderType)
        {
            return null;
        }

        // From ISubmitOrder
        /// <since>1.8</since>
        public bool CanSaveOrder(OutboxOrderType nOrderType)
        {
            // Always false, so saving without submitting is never offered for a pay check.
            return false;
        }

        // From ISubmitOrder
        /// <since>1.8</since>
        public void SaveOrder(OutboxOrderType nOrderType)
        {
        }

        public bool CanSubmitOrder(OutboxOrderType nOrderType)
        {
            // Without an account, neither support for the order type nor the order itself can be
            // checked.
            if (Acct == null)
                return false;
            
            switch (nOrderType)
            {
                case OutboxOrderType.PayCheckCancel:
                case OutboxOrderType.PayCheckSign:
                    // Only a pay check in the Null state can be signed or cancelled. This uses the
                    // derived State, so one counted as signed by the order contact is refused.
                    if (State != AcctPayCheckState.Null)
                        return false;
                    // _CreateOrder needs the details to build the order XML.
                    if (m_aOrderDetails == null)
                        return false;
                    if (!Acct.SupportsOrder(nOrderType))
                        return false;
                    break;
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Submits the order which queues it in the Outbox of the model.
        /// </summary>
        public OutboxOrder SubmitOrder(Outbox aOutbox, OutboxOrderType nOrderType)
        {
            // The order is built from the current details, flags and order data, and the VoP
            // preference is copied onto it before posting. Callers are expected to check
            // CanSubmitOrder first, because _CreateOrder throws when no details are loaded.
            OutboxOrder aOrder = _CreateOrder(nOrderType);
            aOrder.VopOptInPreferred = m_fVopOptInPreferred;
            Model.Outbox.PostOrder(aOrder);
            // The Outbox order's OID is recorded after PostOrder, so the pay check links to the
            // posted order. GetOutboxOrder and OutboxNotify rely on this link.
            OutboxOID = aOrder.OID;

            // Sets the in-progress state that OutboxNotify later moves to sent, error or Null.
            // Other order types leave the state as it is.
            switch (nOrderType)
            {
                case OutboxOrderType.PayCheckSign:
                    State = AcctPayCheckState.OutboxSignature;
                    break;
                case OutboxOrderType.PayCheckCancel:
                    State = AcctPayCheckState.OutboxCancellation;
                    break;
            }

            return aOrder;
        }

        /// <summary>
        /// The first signer is the first entry of the signer list; an empty list or missing details
        /// gives null, which every FirstSigner member checks for.
        /// </summary>
        private EbicsHVSignerInfo _FirstSignerInfo
        {
            get
            {
                if (m_aOrderDetails != null && m_aOrderDetails.SignerInfos.Count > 0)
                    return m_aOrderDetails.SignerInfos[0];
                return null;
            }
        }

        /// <summary>
        /// The originator info is read from the details, or null when no details are loaded.
        /// </summary>
        private EbicsHVSignerInfo _OriginatorInfo
        {
            get
            {
                if (m_aOrderDetails == null)
                    return null;
                return m_aOrderDetails.OriginatorInfo;
            }
        }


        /// <summary>
        /// Uses the name when there is one and adds the user ID in parentheses; with no name only
        /// the user ID is used. For example, name "N", user ID "U1" and a known timestamp gives "N
        /// (U1)", a newline, then the local time in "g" format.
        /// </summary>
        private string _GetSignerInfoText(EbicsHVSignerInfo aSignerInfo)
        {
            string sSignerInfo = aSignerInfo.Name;
            if (string.IsNullOrEmpty(sSignerInfo))
                sSignerInfo = aSignerInfo.UserID;
            else if (string.IsNullOrEmpty(aSignerInfo.UserID) == false)
                sSignerInfo = sSignerInfo + " (" + aSignerInfo.UserID + ")";

            // A MinValue timestamp adds no second line.
            if (aSignerInfo.Timestamp != DateTime.MinValue)
            {
                string sTimestamp = SepaDateUtil.ConvertToLocal(aSignerInfo.Timestamp).ToString("g");
                sSignerInfo = sSignerInfo + Environment.NewLine + sTimestamp;
            }

            return sSignerInfo;
        }

        private OutboxOrder _CreateOrder(OutboxOrderType nOrderType)
        {
            XmlDocument aXmlDoc = new XmlDocument();
            // Builds the details XML with the persistence version, then appends pay check values
            // under the EBICS namespace of that version.
            XmlElement aTopElem = m_aOrderDetails.BuildXml(aXmlDoc, PERSISTVERSION);

            // Add additional elements not present in the common type
            string sNamespace = EbicsVersionConverter.GetEbicsNamespace(PERSISTVERSION);
            // Zero flags add no element, so an absent element means zero. Otherwise the byte is
            // written as decimal text; for example, 0x01 is written as "1".
            if (m_nFlags != 0)
            {
                EbicsUtil.AppendElement(aTopElem, "AcctPayCheck_Flags", sNamespace, ((uint)m_nFlags).ToString());
            }
            // Null order data adds no element; any other value is Base64 encoded. An empty array
            // still produces an element.
            if (m_vbOrderData != null)
            {
                EbicsUtil.AppendElement(aTopElem, "AcctPayCheck_OrderData", sNamespace, Convert.ToBase64String(m_vbOrderData));
            }

            // The top element is attached only after the extra elements are appended, so the
            // document is complete before the Outbox order receives it.
            aXmlDoc.AppendChild(aTopElem);

            // The order text has three lines: the order type text, the list title, and the list
            // detail, joined with Model.CRLF. A null detail appends nothing after the last
            // separator.
            System.Text.StringBuilder aSb = new System.Text.StringBuilder(80);
            aSb.Append(OutboxOrderTypeConverter.GetOrderTypeText(nOrderType));
            aSb.Append(Model.CRLF);
            aSb.Append(ListPrimaryText);
            aSb.Append(Model.CRLF);
            aSb.Append(ListSecondaryText);

            // The amount, currency and order type are copied onto the Outbox order after it is
            // created.
            OutboxOrder aOrder = new OutboxOrder(Model, Acct, aXmlDoc);

            aOrder.CurrencyCode = CurrencyCode;
            aOrder.OrderAmount = Amount;
            aOrder.OrderType = nOrderType;
            aOrder.OrderText = aSb.ToString();

            return aOrder;
        }

        private static bool _IsHexOrBlank(byte[] vbHashValue)
        {
            // Null is treated as not textual, although HashText only calls this with a non-null
            // array.
            if (vbHashValue == null)
                return false;

            for (int i = 0; i < vbHashValue.Length; i++)
            {
                // Each byte is read as a character code, so the check assumes a single-byte text
                // encoding. For example, the bytes of "3A 7F" pass, while a byte 0x00 fails.
                char c = (char)vbHashValue[i];
                if (c != ' ' && !CryUtil.IsHexDigit(c))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// The fields marked as data fields are written by WriteBin and read back by the internal
        /// constructor in this same set.
        /// </summary>
        private AcctPayCheckState m_nState;     // data field
        private int m_nOutboxOID;               // data field
        /// <summary>
        /// Also persisted, as XML text, by WriteBin. It stays null until SetOrderDetails runs or
        /// data is restored.
        /// </summary>
        private EbicsOrderDetails m_aOrderDetails;
        private bool m_fVopOptInPreferred;      // data field
        private byte m_nFlags;                  // data field
        /// <summary>
        /// Null and empty are different: null adds no XML element in _CreateOrder, while an empty
        /// array adds an empty one.
        /// </summary>
        private byte[] m_vbOrderData;           // data field

        /// <summary>
        /// A bit value for m_nFlags; the flags byte is stored and sent as a whole, so setting this
        /// bit means combining it with the other bits.
        /// </summary>
        internal const byte FLAGS_HVBDISTORDER = 0x01;
        /// <summary>
        /// Used both for the persisted details XML and for the XML posted to the Outbox. The
        /// internal constructor parses stored details with this same value, so changing it affects
        /// data written before the change.
        /// </summary>
        internal const EbicsVersion PERSISTVERSION = EbicsVersion.H005;
    }
}
