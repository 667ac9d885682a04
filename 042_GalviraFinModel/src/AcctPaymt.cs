/*
 * Models an account holder's payment order from local draft through outbox submission and bank
 * acceptance to reconciliation with a statement entry. The loading constructor and WriteBin store
 * this class's fields in their own versioned chunk after the base class data, and both must keep
 * the same field order. SubmitOrder adjusts the scheduled date, builds an outbox order and moves
 * the payment into an outbox state; OutboxNotify then changes state and the warning flag as that
 * order's state changes, and RepairOutboxState realigns stored state with the outbox. A batch
 * master passes dates, status reports and SEPA generation on to its batch, while a batch slave
 * takes locality and reconciliation from its master. Verification of Payee results and SEPA status
 * report data are kept alongside, and the VOP result is cleared when the payee name or account
 * number changes.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Globalization;

using Galvira.Sepa;
using Galvira.Sepa.VerificationOfPayee;
using Galvira.Swift;


using Galvira.Json;
using Galvira.AppBase;
using Galvira.Crypto;


namespace Galvira.FinModel
{
    /// <summary>
    /// Represents a payment of an account holder, based on the SEPA Pain.001 specification.
    /// </summary>
    public class AcctPaymt : Paymt, ISubmitOrder
    {
        /// <summary>
        /// Creates a new unbatched payment: batch OID 0, state Local and a fresh payment reference.
        /// _GeneratePaymtRef reads ObjectCreateDate, so it runs after the base constructor has
        /// completed.
        /// </summary>
        public AcctPaymt(
            Model aModel,
            PaymtSchemeType nSchemeType
            )
            : base(aModel, nSchemeType)
        {
            InitBatchOID(0);
            m_nState = AcctPaymtState.Local;
            m_sPaymtRef = _GeneratePaymtRef();
        }

        /// <summary>
        /// Chains to the model constructor, then binds the account and copies its currency code, so
        /// a new payment starts in the account's currency.
        /// </summary>
        public AcctPaymt(Acct aAcct, PaymtSchemeType nSchemeType)
            : this(aAcct.Model, nSchemeType)
        {
            this.Acct = aAcct;
            this.CurrencyCode = aAcct.CurrencyCode;
        }

        /// <summary>
        /// Same initialisation as the model-only constructor; the base constructor takes its
        /// initial values from the template.
        /// </summary>
        public AcctPaymt(
            Model aModel,
            IPaymtTemplate aPaymtTemplate,
            PaymtSchemeType nSchemeType)
            : base(aModel, aPaymtTemplate, nSchemeType)
        {
            InitBatchOID(0);
            m_nState = AcctPaymtState.Local;
            m_sPaymtRef = _GeneratePaymtRef();
        }

        /// <summary>
        /// Loading constructor. The base constructor consumes its own chunk first, and NextChunk
        /// then moves to this class's chunk. Fields must be read in exactly the order WriteBin
        /// writes them; a mismatch shifts every later value. Unlike the other constructors, this
        /// one generates no payment reference, so data older than the first version gate leaves
        /// m_sPaymtRef null.
        /// </summary>
        internal AcctPaymt(Model aModel, Acct aAcct, PersistBinData aBinData)
            : base(aModel, aAcct, aBinData)
        {
            aBinData.NextChunk();
            int nVersion = aBinData.ReadVersionChunk();

            // State and flags are stored as 16-bit values and cast back to their enums, so neither
            // enum may use values outside the Int16 range.
            m_nState = (AcctPaymtState)aBinData.ReadInt16();
            m_nFlags = (AcctPaymtFlags)aBinData.ReadInt16();
            m_nOutboxOID = aBinData.ReadInt32();
            // This value is read and discarded to keep later fields aligned; WriteBin writes a 0
            // into this slot.
            aBinData.ReadInt32(); // was: m_nStatOID
            // The batch OID is held in a local because a stored -1 must be normalised before
            // InitBatchOID is called at the end.
            int nBatchOid = aBinData.ReadInt32();
            m_nColorFlag = (AcctStmtEntryFlag)aBinData.ReadInt32();
            m_sInitiatorName = aBinData.ReadString();
            m_nBtchBookg = (SepaTriState)aBinData.ReadByte();
            m_sUsedTAN = aBinData.ReadString();
            m_sImportID = aBinData.ReadString();
            // Discarded to keep the layout aligned; WriteBin writes DateTime.MinValue into this
            // slot.
            aBinData.ReadDateTime(); // was: m_tSplit
            m_nReconciledStmtEntryOID = aBinData.ReadInt32();
            m_sOrderReferenceTAN = aBinData.ReadString();

            // The version check compares the number read from the version chunk, so a record from
            // before this version simply stops reading here and keeps the defaults.
            if (nVersion >= 0x00010008)
            {
                m_sPaymtRef = aBinData.ReadString(); // 1.8
            }

            if (nVersion >= 0x00010023)
            {
                // 1.35 - VOP info and schedule date type
                JsonObject aJsonVopTransactionResult = JsonObject.Parse(aBinData.ReadString());
                // The VOP result is stored as JSON text and rebuilt through
                // VopTransactionResult.FromJson; WriteBin produces that text with ToJson.
                m_aVopTransactionResult = VopTransactionResult.FromJson(aJsonVopTransactionResult);

                string sSepaStatusCode = aBinData.ReadString();
                // The status code is stored as text and mapped back through the same extension
                // class that WriteBin uses to produce it.
                m_nSepaStatusCode = SepaStatusCodeExtensions.FromString(sSepaStatusCode);
                m_sSepaReasonCode = aBinData.ReadString();

                SwiftTextLines aSepaAdditionalInfo = new SwiftTextLines(aBinData.ReadString(), true);
                // Additional info is stored as one string joined with "\n". An empty result is
                // normalised to null, so SepaReasonNarrative falls through to the reason code
                // description instead of returning an empty join.
                m_aSepaAdditionalInfo = (aSepaAdditionalInfo.IsEmpty()) ? null : aSepaAdditionalInfo;

                m_fPleaseDownloadPaymentStatusReport = aBinData.ReadBool();
                m_fVopOptInPreferred = aBinData.ReadBool();
            }
            
            // bump last OID for this object type if we encounter an OID not issued by this process
            if (m_nOutboxOID != 0 && m_nOutboxOID != -1)
            {
                // OIDs 0 and -1 both mean no outbox order, so only a real OID is handed to
                // BumpLastOID.
                aModel.BumpLastOID(m_nOutboxOID);
            }

            // special handling for batch master - use it's own OID
            if (nBatchOid == -1)
            {
                // A stored -1 becomes 0, the same value the public constructors pass to
                // InitBatchOID.
                nBatchOid = 0;
            }
            InitBatchOID(nBatchOid);
        }

        /// <summary>
        /// Writes the base data first, then opens this class's chunk with a version marker. The
        /// order here must match the loading constructor field by field. Every version-gated field
        /// is always written, so the loader's version checks are the only place where older layouts
        /// are handled.
        /// </summary>
        internal override void WriteBin(PersistBinData aBinData)
        {
            base.WriteBin(aBinData);

            aBinData.NextChunk();
            aBinData.WriteVersionChunk();

            aBinData.WriteInt16((short)m_nState);
            aBinData.WriteInt16((short)m_nFlags);
            aBinData.WriteInt32(m_nOutboxOID);
            // Placeholder that keeps the slot the loading constructor reads and discards.
            aBinData.WriteInt32(0); // was: m_nStatOID);
            // Writes the BatchOID property, which holds the value InitBatchOID set, not a separate
            // field.
            aBinData.WriteInt32(BatchOID);
            aBinData.WriteInt32((int)m_nColorFlag);
            aBinData.WriteString(m_sInitiatorName);
            aBinData.WriteByte((Byte)m_nBtchBookg);
            aBinData.WriteString(m_sUsedTAN);
            aBinData.WriteString(m_sImportID);
            // Placeholder for the DateTime slot the loading constructor reads and discards.
            aBinData.WriteDateTime(DateTime.MinValue); // was: m_tSplit);
            aBinData.WriteInt32(m_nReconciledStmtEntryOID);
            aBinData.WriteString(m_sOrderReferenceTAN);

            aBinData.WriteString(m_sPaymtRef); // 1.8

            // 1.35 - VOP info and schedule date type
            aBinData.WriteString(m_aVopTransactionResult?.ToJson().ToString());
            // With no VOP result, the previous write stores a null string. The status code goes
            // through the same text mapping the loader reverses with FromString.
            string sSepaStatusCode = SepaStatusCodeExtensions.ToString(m_nSepaStatusCode);
            aBinData.WriteString(sSepaStatusCode);
            aBinData.WriteString(m_sSepaReasonCode);
            aBinData.WriteString(m_aSepaAdditionalInfo?.Join("\n")); // NOTE: Preferring \n over Environment.NewLine for more platform independant roundtrip storing and reading.
            aBinData.WriteBool(m_fPleaseDownloadPaymentStatusReport);
            aBinData.WriteBool(m_fVopOptInPreferred);
        }

        /// <summary>
        /// A batch slave whose master can be resolved reports the master's locality, so a whole
        /// batch counts as local or not together. Without a master, the slave falls back to its own
        /// state bits.
        /// </summary>
        public override bool IsLocal
        {
            get
            {
                if (this.IsBatchSlave)
                {
                    AcctPaymt aBatchMaster = (AcctPaymt)this.BatchMaster;
                    if (aBatchMaster != null)
                    {
                        return aBatchMaster.IsLocal;
                    }
                }

                return m_nState.HasFlag(AcctPaymtState.Local);
            }
        }

        /// <summary>
        /// The payment direction comes only from Debit: Debit gives Expense, anything else Income.
        /// </summary>
        public override PaymtType Type
        {
            get
            {
                if (Debit)
                {
                    return PaymtType.Expense;
                }
                else
                {
                    return PaymtType.Income;
                }
            }
        }

        public override bool IsEmphasized
        {
            get
            {
                // Only notify about local non-ghost (see IsGhost) orders.
                if (this.IsBatchSlave)
                {
                    // Batch slaves are never emphasised, even if they would count as due on their
                    // own.
                    return false;
                }

                return this.IsNotified;
            }
        }

        public override bool IsGhost
        {
            // Paymts are hidden, when they are reconciled, but not part of a batch.
            get
            {
                // Either condition alone hides the payment: being a batch slave is enough,
                // whatever the state.
                return (m_nState.HasFlag(AcctPaymtState.ReconciledRemitt)
                    || this.IsBatchSlave);
            }
        }

        /// <summary>
        /// A payment without a scheduled date sorts as if it were due today.
        /// </summary>
        public override DateTime SortByDate
        {
            get
            {
                return (ScheduledDate.IsNull) ? Today : ScheduledDate.ToDateTime();
            }
        }

        /// <summary>
        /// Due when it is not a batch slave, not reconciled (for batched payments this is the
        /// master's state), and scheduled on or before tDate. Example: scheduled for the 10th and
        /// checked with the 10th gives true; checked with the 9th gives false.
        /// </summary>
        public bool IsDue(SwiftDate tDate)
        {
            return (!this.IsBatchSlave) && (!this.IsReconciled) && (this.ScheduledDate <= tDate);
        }

        /// <summary>
        /// Only local payments that are not batch slaves can be notified. When an order type can be
        /// derived, the cut-off is the notification date from AcctOrdersNotification; otherwise it
        /// is now. The payment is notified when its scheduled date is not after that cut-off.
        /// </summary>
        public bool IsNotified
        {
            get
            {
                if (!this.IsLocal)
                {
                    return false;
                }

                if (this.IsBatchSlave)
                {
                    return false;
                }

                SwiftDate tNotifyDate = (this.DeriveOrderType() != OutboxOrderType.None)
                    ? AcctOrdersNotification.GetNotifyScheduledDate()
                    : SwiftDate.Now;

                return (this.ScheduledDate <= tNotifyDate);
            }
        }

        /// <summary>
        /// A batch master is labelled with the text of its multi-order type, or a generic batch
        /// label when no multi order type exists. Other payments use the scheme's display name. A
        /// null result falls back to the generic payment text.
        /// </summary>
        public override string Caption
        {
            get
            {
                string sPaymtText;
                if (this.IsBatchMaster)
                {
                    OutboxOrderType nOrderType = this.SchemeType.DeriveMultOrderType();
                    sPaymtText = (nOrderType != OutboxOrderType.None)
                        ? OutboxOrderTypeConverter.GetOrderTypeText(nOrderType)
                        : Txt.Get("AcctPaymt_BatchMaster");
                }
                else
                {
                    sPaymtText = this.SchemeType.GetDisplayName();
                }

                return sPaymtText ?? Txt.Get("AcctPaymt_Paymt");
            }
        }

        /// <summary>
        /// User-defined schemes get a plain icon and batch slaves a split-item icon. All others are
        /// chosen from locality, batch-master role and direction; for example, a non-local batch
        /// master that is not a debit returns "MultDirDeb". The getter never reads the base value
        /// that the setter stores.
        /// </summary>
        public override string IconName
        {
            get
            {
                if ((SchemeType == PaymtSchemeType.UserExpense)
                    || (SchemeType == PaymtSchemeType.UserIncome))
                {
                    return "Paymt";
                }

                if (this.IsBatchSlave)
                {
                    return "SplitItem";
                }

                bool fDebit = this.Debit;
                if (this.IsLocal)
                {
                    if (this.IsBatchMaster)
                    {
                        return (fDebit) ? "MultPaymtDebit" : "MultPaymtCredit";
                    }
                    else
                    {
                        return (fDebit) ? "PaymtDebit" : "PaymtCredit";
                    }
                }
                else
                {
                    if (this.IsBatchMaster)
                    {
                        return (fDebit) ? "MultRemitt" : "MultDirDeb";
                    }
                    else
                    {
                        return (fDebit) ? "Remitt" : "DirDeb";
                    }
                }
            }

            set
            {
                base.IconName = value;
            }
        }

        /// <summary>
        /// Batch slaves get no overlay. In the Local state, a warning flag together with an
        /// existing order shows that order's overlay; otherwise a warning appears only when the
        /// derived order type could be submitted but fails validation. The other listed states map
        /// to fixed overlays, and any unlisted state keeps None.
        /// </summary>
        public override ModelIconOverlay IconOverlay
        {
            get
            {
                if (this.IsBatchSlave)
                {
                    return ModelIconOverlay.None;
                }

                ModelIconOverlay nStatusIconOverlay = ModelIconOverlay.None;
                OutboxOrder aOrder = this.OutboxOrder;
                switch (m_nState)
                {
                    case AcctPaymtState.Local:
                        if ((m_nFlags.HasFlag(AcctPaymtFlags.Warning))
                            && (aOrder != null))
                        {
                            nStatusIconOverlay = aOrder.IconOverlay;
                        }
                        else
                        {
                            OutboxOrderType nOrderType = this.DeriveOrderType();
                            if ((nOrderType != OutboxOrderType.None) &&
                                this.CanSubmitOrder(nOrderType) &&
                                (this.ValidateOrder(nOrderType) != null))
                            {
                                nStatusIconOverlay = ModelIconOverlay.Warning;
                            }
                        }
                        break;
                    case AcctPaymtState.OutboxRemitt:
                    case AcctPaymtState.OutboxCancelPostdatedRemitt:
                        nStatusIconOverlay = ModelIconOverlay.Sync;
                        break;
                    case AcctPaymtState.PostdatedRemitt:
                        nStatusIconOverlay = ModelIconOverlay.Time;
                        break;
                    case AcctPaymtState.OutboxRemittSent:
                        if (aOrder != null)
                        {
                            nStatusIconOverlay = aOrder.IconOverlay;
                        }
                        else
                        {
                            nStatusIconOverlay = ModelIconOverlay.Info;
                        }
                        break;
                    case AcctPaymtState.ReconciledRemitt:
                        nStatusIconOverlay = ModelIconOverlay.Success;
                        break;
                    case AcctPaymtState.OrphanedPostdatedRemitt:
                        nStatusIconOverlay = ModelIconOverlay.Warning;
                        break;
                }

                return nStatusIconOverlay;
            }
        }

        /// <summary>
        /// Batch slaves get a fixed text. All others get the caption followed by optional "prefix:
        /// description" lines for the payment state and the outbox state, each on its own line.
        /// </summary>
        public override string IconText
        {
            get
            {
                string sHelpText;

                if (this.IsBatchSlave)
                {
                    sHelpText = Txt.Get("AcctPaymt_IconTextBatchSlave");
                }
                else
                {
                    sHelpText = Caption;
                    __Append(Txt.Get("AcctPaymt_IconTextPaymtState"), this.StateDescription);
                    __Append(Txt.Get("AcctPaymt_IconTextOutboxState"), this.OutboxStateDescription);
                }

                return sHelpText;

                void __Append(string sPrefix, string sDescription)
                {
                    // Skips null or empty descriptions, so a payment without an outbox state shows
                    // only the caption and the state line.
                    if (!string.IsNullOrEmpty(sDescription))
                    {
                        sHelpText = sHelpText + Environment.NewLine + sPrefix + ": " + sDescription;
                    }
                }
            }
        }

        /// <summary>
        /// Batch masters get a report built by the multi-order helper for SEPA or DTAZV classes, or
        /// the base report otherwise. Single payments get the base report, a schedule date section
        /// for instant credit transfers, and outbox details when an order is linked.
        /// </summary>
        public override ModelDocument CreateReport(string sAspectName = null)
        {
            ModelDocument aDoc;
            if (this.IsBatchMaster)
            {
                switch (this.PaymtSchemeClass)
                {
                    case PaymtClass.SEPA:
                        aDoc = OrderSepaMultRemitt.CreateReport(this);
                        break;
                    case PaymtClass.DTAZV:
                        aDoc = OrderMultIntRemitt.CreateReport(this);
                        break;
                    default:
                        aDoc = base.CreateReport();
                        break;
                }
            }
            else
            {
                aDoc = base.CreateReport();
                
                switch (this.SchemeType)
                {
                    case PaymtSchemeType.SepaInstantCreditTransfer:
                        aDoc.AddSubHeader(Txt.Get("AcctPaymt_ReportScheduleDateSubHeader"));
                        aDoc.AddDictionaryEntry(Txt.Get("AcctPaymt_ReportScheduleDateLabel"), this.ScheduledDateString);
                        break;
                }

                OutboxOrder aOrder = this.OutboxOrder;
                if (aOrder != null)
                {
                    Paymt.AddReportOutboxInfo(aDoc, aOrder);
                }
            }

            return aDoc;
        }

        public AcctPaymts Paymts
        {
            get
            {
                // Parent cast to the payment collection; this is null while the payment has not
                // been added, which SaveOrder and the change notifications check for.
                return (AcctPaymts)this.Parent;
            }
        }

        public AcctPaymtState State
        {
            get
            {
                return m_nState;
            }
            // Marks the object dirty only on an actual change, so assigning the same state twice
            // does not cause a second save.
            set
            {
                if (value != m_nState)
                {
                    m_nState = value;
                    SetDirty();
                }
            }
        }

        public string StateIconName
        {
            get
            {
                // User-defined schemes have no state icon. All others show the warning status icon
                // only while the Warning flag is set.
                if ((SchemeType == PaymtSchemeType.UserExpense)
                    || (SchemeType == PaymtSchemeType.UserIncome))
                { 
                    return null;
                }

                return (m_nFlags.HasFlag(AcctPaymtFlags.Warning))
                    ? ModelIconOverlay.Warning.GetStatusIconName()
                    : ModelIconOverlay.None.GetStatusIconName();
            }
        }

        public string StateDescription
        {
            get
            {
                // User-defined schemes have no state text and batch slaves a fixed text. Otherwise
                // the description of the state enum is used, with the validation messages appended
                // on a new line when the derived order type could be submitted but fails
                // ValidateOrder.
                if ((SchemeType == PaymtSchemeType.UserExpense)
                    || (SchemeType == PaymtSchemeType.UserIncome))
                {
                    return null;
                }

                if (this.IsBatchSlave)
                {
                    return Txt.Get("AcctPaymt_StateDescriptionIsBatchSlave");

                }
                else
                {
                    string sStateText = m_nState.GetDescription();

                    OutboxOrderType nOrderType = this.DeriveOrderType();
                    if (this.CanSubmitOrder(nOrderType))
                    {
                        string sOrderMessage = this.ValidateOrder(nOrderType);
                        if (sOrderMessage != null)
                        {
                            sStateText += Environment.NewLine + sOrderMessage;
                        }
                    }

                    return sStateText;
                }
            }
        }

        public string OutboxIconName
        {
            get
            {
                // Resolves the status icon name from OutboxIconOverlay, so it is None's icon when
                // no order is linked.
                return this.OutboxIconOverlay.GetStatusIconName();
            }
        }

        public ModelIconOverlay OutboxIconOverlay
        {
            get
            {
                // The overlay is taken from the linked outbox order, or None when no order can be
                // found for m_nOutboxOID.
                ModelIconOverlay nOutboxIconOverlay = ModelIconOverlay.None;
                OutboxOrder aOrder = this.OutboxOrder;
                if (aOrder != null)
                {
                    nOutboxIconOverlay = aOrder.IconOverlay;
                }

                return nOutboxIconOverlay;
            }
        }

        public string OutboxStateDescription
        {
            get
            {
                // Text comes only from two cases: a Local payment with a warning and a linked
                // order, or a sent payment. Anything else returns null, which IconText then leaves
                // out.
                string sOutboxStateDescription = null;
                OutboxOrder aOrder = this.OutboxOrder;
                if ((m_nState == AcctPaymtState.Local)
                    && m_nFlags.HasFlag(AcctPaymtFlags.Warning)
                    && (aOrder != null))
                {
                    sOutboxStateDescription = aOrder.StateText;
                }
                else if (m_nState == AcctPaymtState.OutboxRemittSent)
                {
                    if (aOrder == null)
                    {
                        sOutboxStateDescription = Txt.Get("AcctPaymt_StateDescriptionOutboxRemittSentNoStatus");
                    }
                    else
                    {
                        // Show the current order state, since the current payment state will always be "waiting" for the bank.
                        sOutboxStateDescription = aOrder.StateText;
                    }
                }

                return sOutboxStateDescription;
            }
        }

        public AcctPaymtFlags Flags
        {
            get
            {
                return m_nFlags;
            }
            set
            {
                // Like State, changes to the flags are marked dirty only when the value differs.
                if (value != m_nFlags)
                {
                    m_nFlags = value;
                    SetDirty();
                }
            }
        }

        public void SetFlag(AcctPaymtFlags nFlag, bool fSet)
        {
            if (fSet)
            {
                // The flags are changed through the Flags property, so setting an already set flag
                // changes nothing and marks nothing dirty.
                this.Flags |= nFlag;
            }
            else
            {
                this.Flags &= ~nFlag;
            }
        }

        // for import purposes
        internal void InternalSetState(AcctPaymtState nState, AcctPaymtFlags nFlags)
        {
            // Writes the fields directly, bypassing the property setters, so no dirty marking or
            // change notification happens here.
            m_nState = nState;
            m_nFlags = nFlags;
        }


        /// <summary>
        /// Determines if this payment was a local remittance, that failed to post to the outbox.
        /// </summary>
        public bool IsFailedOutboxRemitt
        {
            get
            {
                // True only for the combination of OutboxRemitt state and Warning flag.
                // OutboxNotify sets the flag in this state when the order starts sending.
                return (m_nState == AcctPaymtState.OutboxRemitt)
                        && m_nFlags.HasFlag(AcctPaymtFlags.Warning);
            }
        }

        /// <summary>
        /// Unbatched payments map to the scheme's single order type and batch masters to its multi
        /// order type. Batch slaves get None, which CanSubmitOrder rejects, so a slave is never
        /// submitted on its own.
        /// </summary>
        public override OutboxOrderType DeriveOrderType()
        {
            if (this.BatchPaymtType == BatchPaymtTypes.Null)
            {
                return this.SchemeType.DeriveSingleOrderType();
            }
            else if (this.BatchPaymtType == BatchPaymtTypes.BatchMaster)
            {
                return this.SchemeType.DeriveMultOrderType();
            }

            return OutboxOrderType.None;
        }

        /// <summary>
        /// Returns the derived order type only if it can be submitted and validates without
        /// messages; otherwise it returns None, so callers can test a single value.
        /// </summary>
        public OutboxOrderType GetValidatedOrderType()
        {
            OutboxOrderType nOrderType = this.DeriveOrderType();
            if (nOrderType != OutboxOrderType.None)
            {
                if (!this.CanSubmitOrder(nOrderType))
                {
                    nOrderType = OutboxOrderType.None;
                }
                else if (this.ValidateOrder(nOrderType) != null)
                {
                    nOrderType = OutboxOrderType.None;
                }
            }

            return nOrderType;
        }

        public Int32 OutboxOID
        {
            get
            {
                return m_nOutboxOID;
            }
            set
            {
                // The collection is told the old OID, so it can update whatever it keeps per
                // outbox OID before the object is marked dirty.
                if (value != m_nOutboxOID)
                {
                    int nOldOutboxOID = m_nOutboxOID;
                    m_nOutboxOID = value;
                    this.Paymts?.NotifyChangeOutboxOID(this, nOldOutboxOID);
                    SetDirty();
                }
            }
        }

        public OutboxOrder OutboxOrder
        {
            get 
            {
                // OID 0 means no linked order. A missing outbox or an OID it does not know also
                // gives null.
                if (m_nOutboxOID == 0)
                {
                    return null;
                }

                return this.Model.Outbox?.FindOrder(m_nOutboxOID);
            }
        }

        /// <summary>
        /// Applies VOP results. The collection is bracketed by BeginUpdate and EndUpdate, so this
        /// method assumes the payment is in a collection. A batch master matches each result to a
        /// batch member by OriginalEndToEndId and applies it only when exactly one member matches;
        /// for example, two members sharing an id both stay unchanged. A single payment takes a
        /// result only when exactly one is returned.
        /// </summary>
        internal void UpdateTransactionResult(VopResult aVopResult)
        {
            if (!aVopResult.HaveTransactionResults)
            {
                return;
            }

            this.Paymts.BeginUpdate();

            if (this.IsBatchMaster)
            {
                PaymtBatch<AcctPaymt> batch = this.GetBatch<AcctPaymt>();
                foreach (VopTransactionResult vopTransactionResult in aVopResult.TransactionResults)
                {
                    if (!String.IsNullOrEmpty(vopTransactionResult.OriginalEndToEndId))
                    {
                        var paymts = batch.SelectByEndToEndId(vopTransactionResult.OriginalEndToEndId);
                        if (paymts != null
                            && paymts.Length == 1)
                        {
                            paymts[0].VopTransactionResult = vopTransactionResult;
                        }
                    }
                }
            }
            else
            {
                if (aVopResult.TransactionResults.Count == 1)
                {
                    this.VopTransactionResult = aVopResult.TransactionResults[0];
                }
            }

            this.Paymts.EndUpdate();
        }

        public VopTransactionResult VopTransactionResult
        {
            get
            {
                return m_aVopTransactionResult;
            }
            set
            {
                // Compared by reference, so assigning a new but equal result still counts as a
                // change.
                if (value != m_aVopTransactionResult)
                {
                    m_aVopTransactionResult = value;
                    SetDirty();
                }
            }
        }

        /// <summary>
        /// The VerificationOfPayee check status of this payment.
        /// </summary>
        public VopStatusCode VopStatusCode
        {
            // Undefined stands for "no VOP check stored", as distinct from any status the bank
            // returned.
            get
            {
                if (m_aVopTransactionResult == null)
                {
                    return VopStatusCode.Undefined;
                }
                else
                {
                    return m_aVopTransactionResult.StatusCode;
                }
            }
        }

        public void VopApplyCreditorName()
        {
            // Only local payments are changed, and only when the bank supplied a corrected
            // creditor name. The name is replaced and the stored result becomes a plain Match
            // result inside one update bracket.
            if (this.IsLocal
                && (m_aVopTransactionResult != null)
                && !String.IsNullOrEmpty(m_aVopTransactionResult.CorrectCreditorName))
            {
                this.BeginUpdate();
                this.PayeePayerName = m_aVopTransactionResult.CorrectCreditorName;
                this.VopTransactionResult = new VopTransactionResult(VopStatusCode.Match);
                this.EndUpdate();
            }
        }

        public ModelIcon VopIcon
        {
            get
            {
                // Without a stored VOP result this returns the default icon value, which
                // GetTableValue passes on unchanged.
                if (m_aVopTransactionResult != null)
                {
                    return PaymtVop.GetIcon(m_aVopTransactionResult);
                }

                return default(ModelIcon);
            }
        }

        public bool PleaseDownloadPaymentStatusReport
        {
            get
            {
                return m_fPleaseDownloadPaymentStatusReport;
            }

            internal set
            {
                // The setter is internal, so only this assembly can raise or clear this flag, and
                // a change marks the property dirty by name.
                if (value != m_fPleaseDownloadPaymentStatusReport)
                {
                    m_fPleaseDownloadPaymentStatusReport = value;
                    SetDirty(nameof(AcctPaymt.PleaseDownloadPaymentStatusReport));
                }
            }
        }

        public bool VopOptInPreferred
        {
            get
            {
                return m_fVopOptInPreferred;
            }
            set
            {
                // The value is copied onto the outbox order in SubmitOrder and persisted as the
                // last field of the chunk.
                if (value != m_fVopOptInPreferred)
                {
                    m_fVopOptInPreferred = value;
                    SetDirty(nameof(AcctPaymt.VopOptInPreferred));
                }
            }
        }

        public SepaStatusCode SepaStatusCode
        {
            get
            {
                return m_nSepaStatusCode;
            }
            set
            {
                // Normally raised only through _ProcessStatusAndReasonInformation, which never
                // lowers it; RepairOutboxState can also set it to Pending.
                if (value != m_nSepaStatusCode)
                {
                    m_nSepaStatusCode = value;
                    SetDirty(nameof(AcctPaymt.SepaStatusCode));
                }
            }
        }

        public string SepaReasonCode
        {
            get
            {
                return m_sSepaReasonCode;
            }
            set
            {
                // Plain string comparison, so a change in case alone counts as a change.
                if (value != m_sSepaReasonCode)
                {
                    m_sSepaReasonCode = value;
                    SetDirty(nameof(AcctPaymt.SepaReasonCode));
                }
            }
        }

        public string SepaReasonNarrative
        {
            get
            {
                // Bank-supplied additional lines win and are joined with the platform newline.
                // Otherwise a reason code that SepaReasonCode.IsValid accepts is turned into its
                // description. Without either, null.
                if (m_aSepaAdditionalInfo != null && !m_aSepaAdditionalInfo.IsEmpty())
                {
                    return m_aSepaAdditionalInfo.Join(Environment.NewLine);
                }

                if (Galvira.Sepa.SepaReasonCode.IsValid(m_sSepaReasonCode))
                {
                    return Galvira.Sepa.SepaReasonCode.GetDescription(m_sSepaReasonCode);
                }

                return null;
            }
        }

        public SwiftTextLines SepaAdditionalInfo
        {
            get
            {
                return m_aSepaAdditionalInfo;
            }
            set
            {
                // Compared by reference, so new lines with the same content still mark the
                // property dirty.
                if (value != m_aSepaAdditionalInfo)
                {
                    m_aSepaAdditionalInfo = value;
                    SetDirty(nameof(AcctPaymt.SepaAdditionalInfo));
                }
            }
        }
        
        /// <summary>
        /// The name of the initiator of this payment, who might be a third party.
        /// </summary>
        public String InitiatorName
        {
            // The setter trims the value with Model.Trim before comparing, so assigning text that
            // differs only in surrounding whitespace changes nothing. The value is passed to
            // CreateSepaPaymentInitiation.
            get
            {
                return m_sInitiatorName;
            }
            set
            {
                String sOldValue = Model.Trim(value);
                if (m_sInitiatorName != sOldValue)
                {
                    m_sInitiatorName = sOldValue;
                    SetDirty();
                }
            }
        }

        public SepaTriState BatchBooking
        {
            get
            {
                return m_nBtchBookg;
            }
            set
            {
                // CreateSepa uses this value only for batch masters; other payments always request
                // the default.
                if (value != m_nBtchBookg)
                {
                    m_nBtchBookg = value;
                    SetDirty();
                }
            }
        }

        public String UsedTAN
        {
            get
            {
                return m_sUsedTAN;
            }
            set
            {
                // Trimmed before comparing. Match looks for this text in a statement entry's
                // purpose text, so a stray space would prevent that bonus.
                String sNewValue = Model.Trim(value);
                if (sNewValue != m_sUsedTAN)
                {
                    m_sUsedTAN = sNewValue;
                    SetDirty();
                }
            }
        }

        public String OrderReferenceTAN
        {
            get
            {
                return m_sOrderReferenceTAN;
            }
            set
            {
                // Set from the outbox order when it succeeds, trimmed before comparison.
                String sNewValue = Model.Trim(value);
                if (sNewValue != m_sOrderReferenceTAN)
                {
                    m_sOrderReferenceTAN = sNewValue;
                    SetDirty();
                }
            }
        }

        /// <summary>
        /// For matching payments, that have been sent to the bank, to (bank-side 
        /// assigned) (reconciled) transactions later on. The matching needs to be 
        /// done via <see cref="PmtInfId"/>, because the bank rejects a second 
        /// order with the same <see cref="PmtInfId"/>, but another 
        /// <see cref="EndToEndId"/>.
        /// </summary>
        public String PaymentReference
        {
            // Read-only; generated by the public constructors and otherwise taken from persisted
            // data, so it stays the same across saves.
            get
            {
                return m_sPaymtRef;
            }
        }

        public String ImportID
        {
            get
            {
                return m_sImportID;
            }
            set
            {
                // The value is trimmed first, and the collection receives the old value on a
                // change, so it can update any lookup by import ID.
                String sNewValue = Model.Trim(value);
                if (sNewValue != m_sImportID)
                {
                    String sOldValue = m_sImportID;
                    m_sImportID = sNewValue;

                    var paymts = this.Paymts;
                    paymts?.NotifyChangeImportID(this, sOldValue);

                    SetDirty();
                }
            }
        }

        public override String PmtInfId
        {
            get
            {
                return base.PmtInfId;
            }
            set
            {
                // The old value is captured before assignment, and the comparison uses the base
                // value afterwards, so any normalisation in the base setter is taken into account.
                // The collection is notified only when it exists and the value really changed.
                String sOldPmtInfId = base.PmtInfId;
                base.PmtInfId = value;

                var paymts = this.Paymts;
                if (paymts != null && sOldPmtInfId != base.PmtInfId)
                {
                    paymts.NotifyChangePmtInfId(this, sOldPmtInfId);
                }
            }
        }

        public AcctStmtEntryFlag Flag
        {
            get
            {
                // Local, pending, sent, orphaned and reconciled payments count as OK; the two
                // in-flight outbox states and any other value give None.
                switch (m_nState)
                {
                    case AcctPaymtState.Local:
                    case AcctPaymtState.PostdatedRemitt:
                    case AcctPaymtState.OutboxRemittSent:
                    case AcctPaymtState.OrphanedPostdatedRemitt:
                    case AcctPaymtState.ReconciledRemitt:
                        return AcctStmtEntryFlag.OK;

                    case AcctPaymtState.OutboxRemitt:
                    case AcctPaymtState.OutboxCancelPostdatedRemitt:
                        return AcctStmtEntryFlag.None;

                    default:
                        return AcctStmtEntryFlag.None;
                }
            }
        }

        internal AcctSto OriginatingSto
        {
            get
            {
                // Not persisted and not marked dirty; it only links a payment to its standing
                // order while statements are processed.
                return m_aOriginatingSto;
            }
            set
            {
                m_aOriginatingSto = value;
            }
        }

        internal Int32 ReconciledStmtEntryOID
        {
            get
            {
                return m_nReconciledStmtEntryOID;
            }
            set
            {
                // Changing the entry OID marks the payment dirty, so the link is saved with it.
                if (value != m_nReconciledStmtEntryOID)
                {
                    m_nReconciledStmtEntryOID = value;
                    SetDirty();
                }
            }
        }

        internal AcctStmtEntry ReconciledStmtEntry
        {
            get
            {
                // OID 0 means not reconciled. Otherwise the entry is looked up in the account's
                // statement; a missing account, statement or entry gives null.
                AcctStmtEntry aStmtEntry = null;
                if (m_nReconciledStmtEntryOID != 0)
                {
                    aStmtEntry = (AcctStmtEntry)this.Acct?.Stmt?.FindObject(m_nReconciledStmtEntryOID);
                }

                return aStmtEntry;
            }
        }

        /// <summary>
        /// Records the entry OID and switches to ReconciledRemitt inside one update bracket.
        /// aStmtEntry must not be null, because its OID is read directly.
        /// </summary>
        internal void Reconcile(AcctStmtEntry aStmtEntry)
        {
            this.BeginUpdate();
            this.ReconciledStmtEntryOID = aStmtEntry.OID;
            this.State = AcctPaymtState.ReconciledRemitt;
            this.EndUpdate();
        }

        public bool IsReconciled
        {
            get
            {
                // A batched payment reports its master's state, so reconciling the master
                // reconciles every slave at once; other payments use their own state.
                return ((AcctPaymt)this.BatchMaster ?? this).State == AcctPaymtState.ReconciledRemitt;
            }
        }

        /// <summary>
        /// Applies a status report in order of detail: the message-level status, then the
        /// payment-information status, then for batches the per-transaction status. Since each step
        /// can only raise the status code, a more specific later entry wins only when it is further
        /// along. A batch master applies the first two levels to itself and to every member, then
        /// matches transactions by OriginalEndToEndId. A single payment uses the one transaction
        /// entry in the report.
        /// </summary>
        public void ProcessPaymentStatusReport(SepaDocument aPaymentStatusReport, SepaOriginalPaymentInformation aOrgnlPmtInfAndSts)
        {
            SepaPaymentStatusReport aPaymentStatusReportMessage = (SepaPaymentStatusReport)aPaymentStatusReport.Message;

            this.Parent?.BeginUpdate();
            
            _ProcessStatusAndReasonInformation(aPaymentStatusReportMessage);
            if (aOrgnlPmtInfAndSts != null)
            {
                _ProcessStatusAndReasonInformation(aOrgnlPmtInfAndSts);
            }

            if (this.IsBatchMaster)
            {
                PaymtBatch<AcctPaymt> aBatch = this.GetBatch<AcctPaymt>();
                foreach(AcctPaymt aBatchedPaymt in aBatch)
                {
                    aBatchedPaymt._ProcessStatusAndReasonInformation(aPaymentStatusReportMessage);
                    if (aOrgnlPmtInfAndSts != null)
                    {
                        aBatchedPaymt._ProcessStatusAndReasonInformation(aOrgnlPmtInfAndSts);
                    }
                }

                // SEPA payment status reports have some gory details in terms of OriginalEndToEndId, that need to be matched
                if (aOrgnlPmtInfAndSts != null)
                {
                    foreach (SepaOriginalTransactionInformation aOriginalTransactionInformation in aOrgnlPmtInfAndSts.OriginalTransactionInformations)
                    {
                        if (!String.IsNullOrEmpty(aOriginalTransactionInformation.OriginalEndToEndId))
                        {
                            // A null result from GetSingleByEndToEndId skips the entry, so unknown
                            // ids are ignored.
                            aBatch.GetSingleByEndToEndId(aOriginalTransactionInformation.OriginalEndToEndId)?._ProcessStatusAndReasonInformation(aOriginalTransactionInformation);
                        }
                    }
                }
            }
            else
            {
                if (aOrgnlPmtInfAndSts != null)
                {
                    _ProcessStatusAndReasonInformation(aOrgnlPmtInfAndSts.OriginalTransactionInformations.Single);
                }
            }
            
            this.Parent?.EndUpdate();
        }

        /// <summary>
        /// Raises the status only. Entries with no status text are ignored, and the new code must
        /// compare greater than the stored one; otherwise the reason code and additional info are
        /// left alone as well. When it applies, the reason and lines from the same entry replace
        /// the old ones, and a missing reason clears both.
        /// </summary>
        void _ProcessStatusAndReasonInformation(ISepaStatusAndReasonInformation aStsRsnInf)
        {
            if (aStsRsnInf != null && !String.IsNullOrEmpty(aStsRsnInf.Status))
            {
                SepaStatusCode nSepaStatusCode = SepaStatusCodeExtensions.FromString(aStsRsnInf.Status);
                if (nSepaStatusCode > this.m_nSepaStatusCode)
                {
                    this.BeginUpdate();
                    this.SepaStatusCode = nSepaStatusCode;
                    SepaStatusReasonInformation aReason = aStsRsnInf.GetReasonInformation();
                    this.SepaReasonCode = aReason?.StatusReasonCode;
                    this.SepaAdditionalInfo = (aReason?.AdditionalInformationLines != null) ? new SwiftTextLines(aReason.AdditionalInformationLines) : null;
                    this.EndUpdate();
                }
            }
        }

        /// <summary>
        /// A batch master hands the date to its batch, which updates master and slaves together. A
        /// batch slave ignores the call, so its date stays tied to the master's.
        /// </summary>
        public void SetScheduledDate(SwiftDate tScheduledDate)
        {
            if (this.IsBatchMaster)
            {
                this.GetBatch<AcctPaymt>().SetScheduledDate(tScheduledDate);
            }
            else if (!this.IsBatchSlave)
            {
                this.ScheduledDate = tScheduledDate;
            }
        }

        public void UpdateBatchPaymtPurpose(Int32 nCount)
        {
            // The purpose text is built from nCount by CreateBatchPaymtPurpose.
            this.PaymtPurpose = this.CreateBatchPaymtPurpose(nCount);
        }

        public void UpdateBatchMaster()
        {
            // Does nothing when no batch exists.
            this.GetBatch<AcctPaymt>()?.UpdateBatchMaster();
        }

        /// <summary>
        /// Gives the batch slaves the master's scheduled date; returns how many slaves the batch holds.
        /// </summary>
        public int UpdateBatchSlaves()
        {
            // With no batch, this returns 0 and changes nothing.
            return this.GetBatch<AcctPaymt>()?.UpdateBatchSlaves(this.ScheduledDate) ?? 0;
        }

        /// <summary>
        /// Collects messages from the validator for the order type's family and returns them joined
        /// by newlines, or null when there are none. Reclassification order types and any unknown
        /// type always produce the invalid-order-type message.
        /// </summary>
        public string ValidateOrder(OutboxOrderType nOrderType)
        {
            List<string> aMessages = new List<string>();
            switch (nOrderType)
            {
                // ---------------------------
                // validations by single order
                // ---------------------------
                case OutboxOrderType.SepaSingRemitt:
                case OutboxOrderType.SepaSingDirDeb:
                case OutboxOrderType.SepaInstPaymt:
                case OutboxOrderType.SepaUrgntPaymt:
                case OutboxOrderType.SepaSingDirDebB2B:
                    this.ValidateSepa(aMessages);
                    break;
                case OutboxOrderType.IntRemitt:
                    this.ValidateDTAZV(aMessages);
                    break;
                case OutboxOrderType.IntRemittIso20022:
                    this.ValidateIntRemittIso20022(aMessages);
                    break;

                // ------------------------
                // validations by sequence
                // ------------------------
                case OutboxOrderType.SepaCancelPostdatedSingRemitt:
                case OutboxOrderType.SepaCancelPostdatedSingDirDeb:
                case OutboxOrderType.SepaCancelPostdatedSingDirDebB2B:
                    // A cancellation is only valid for a postdated payment that already has a bank
                    // order ID; the state check comes first, so only one of the two messages
                    // appears.
                    if (this.m_nState != AcctPaymtState.PostdatedRemitt)
                    {
                        aMessages.Add(Txt.Get("AcctPaymt_NeedPostdatedRemitt"));
                    }
                    else if (String.IsNullOrEmpty(this.OrderID))
                    {
                        aMessages.Add(Txt.Get("AcctPaymt_NeedOrderID"));
                    }
                    break;

                // --------------------------
                // validations by multi order
                // --------------------------
                case OutboxOrderType.SepaMultRemitt:
                case OutboxOrderType.SepaMultDirDeb:
                case OutboxOrderType.SepaMultDirDebB2B:
                case OutboxOrderType.MultIntRemittIso20022:
                case OutboxOrderType.SepaMultInstPaymt:
                    OrderSepaMultRemitt.ValidateOrder(this, nOrderType, aMessages);
                    break;
                case OutboxOrderType.MultIntRemitt:
                    OrderMultIntRemitt.ValidateOrder(this, nOrderType, aMessages);
                    break;

                // --------------------------
                // validations by other type
                // --------------------------
                case OutboxOrderType.SepaReclassification:
                case OutboxOrderType.SepaInstPaymtReclassification:
                default:
                    aMessages.Add(Txt.Get("AcctPaymt_InvalidOrderType"));
                    break;
            }

            if (aMessages.Count > 0)
            {
                return String.Join(Environment.NewLine, aMessages.ToArray());
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Saving needs an account, no product-wide ban on account payments, and a scheme that
        /// matches the order type's scheme.
        /// </summary>
        public bool CanSaveOrder(OutboxOrderType nOrderType)
        {
            if (this.Acct == null)
            {
                return false;
            }

            if (ModelOEM.NoAcctPaymts)
            {
                return false;
            }

            return (this.SchemeType == OutboxOrderTypeConverter.GetPaymtSchemeType(nOrderType));
        }

        public void SaveOrder(OutboxOrderType nOrderType)
        {
            // Adds the payment to its account's collection only if it is not in one yet, so
            // repeated saves do not add it twice.
            if (this.Parent == null)
            {
                Acct.Paymts.Add(this);
            }
        }

        /// <summary>
        /// Checks in turn: the order type's scheme must equal this payment's scheme, an account
        /// must exist and support that order type, and the order type must suit the payment's
        /// state. Types that create orders need a local payment, cancellations need
        /// PostdatedRemitt, and any other type, including None, is refused.
        /// </summary>
        public bool CanSubmitOrder(OutboxOrderType nOrderType)
        {
            PaymtSchemeType nSchemeType = OutboxOrderTypeConverter.GetPaymtSchemeType(nOrderType);
            if (this.SchemeType != nSchemeType)
            {
                return false;
            }

            if (this.Acct == null)
            {
                return false;
            }

            if (!this.Acct.SupportsOrder(nOrderType))
            {
                return false;
            }

            switch (nOrderType)
            {
                // -------------
                // order types that create new orders
                // -------------
                case OutboxOrderType.SepaSingRemitt:
                case OutboxOrderType.IntRemitt:
                case OutboxOrderType.SepaSingDirDeb:
                case OutboxOrderType.SepaMultRemitt:
                case OutboxOrderType.SepaMultDirDeb:
                case OutboxOrderType.MultIntRemitt:
                case OutboxOrderType.SepaReclassification:
                case OutboxOrderType.SepaInstPaymt:
                case OutboxOrderType.SepaUrgntPaymt:
                case OutboxOrderType.SepaSingDirDebB2B:
                case OutboxOrderType.SepaMultDirDebB2B:
                case OutboxOrderType.IntRemittIso20022:
                case OutboxOrderType.MultIntRemittIso20022:
                case OutboxOrderType.SepaMultInstPaymt:
                case OutboxOrderType.SepaInstPaymtReclassification:
                    if (!this.IsLocal)
                    {
                        return false;
                    }
                    break;

                // -------------
                // order types that cancel existing orders
                // -------------
                case OutboxOrderType.SepaCancelPostdatedSingRemitt:
                case OutboxOrderType.SepaCancelPostdatedSingDirDeb:
                case OutboxOrderType.SepaCancelPostdatedSingDirDebB2B:
                    if (this.m_nState != AcctPaymtState.PostdatedRemitt)
                    {
                        return false;
                    }
                    break;
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// The payment is saved into its account first, so it has a parent and change notifications
        /// reach the collection. An empty PmtInfId gets a default built from the OID, for example
        /// "OID42". The scheduled date is then moved forward as the order type needs, the order is
        /// built, and on success it is posted, linked and the state moved on. If CreateOrder
        /// throws, the exception is logged, null is returned and the state stays as it was, but the
        /// PmtInfId and date changes remain.
        /// </summary>
        public OutboxOrder SubmitOrder(Outbox aOutbox, OutboxOrderType nOrderType)
        {
            if (this.Acct.Paymts != null)
            {
                this.SaveOrder(nOrderType);
            }

            this.BeginUpdate();

            if (String.IsNullOrEmpty(PmtInfId))
            {
                this.PmtInfId = "OID" + this.OID.ToString();
            }

            // Computed for every order type, although only the direct debit cases use it.
            SwiftDate tTomorrow = new SwiftDate(SepaDateUtil.GetNextBankBusinessDay());

            // Adapt the ScheduledDate if required (move it into the current timeframe when the order type changes)
            switch (nOrderType)
            {
                // order types for single non-periodic orders
                case OutboxOrderType.SepaReclassification:
                // Urgent and reclassification orders always run for today, even if a later date
                // was set.
                case OutboxOrderType.SepaUrgntPaymt:
                case OutboxOrderType.SepaInstPaymtReclassification:
                    this.ScheduledDate = SwiftDate.Now;
                    break;
                case OutboxOrderType.SepaSingRemitt:
                case OutboxOrderType.IntRemitt:
                case OutboxOrderType.SepaInstPaymt:
                case OutboxOrderType.IntRemittIso20022:
                    if (this.ScheduledDate < SwiftDate.Now)
                    {
                        // Single credit transfers keep a future date and only a past one is raised
                        // to today.
                        this.ScheduledDate = SwiftDate.Now;
                    }
                    break;
                case OutboxOrderType.SepaMultRemitt:
                case OutboxOrderType.MultIntRemitt:
                case OutboxOrderType.MultIntRemittIso20022:
                case OutboxOrderType.SepaMultInstPaymt:
                    if (this.ScheduledDate < SwiftDate.Now)
                    {
                        // Multi orders go through SetScheduledDate, so the batch members get the
                        // new date as well.
                        this.SetScheduledDate(SwiftDate.Now);
                    }
                    break;

                // order types for single non-periodic orders
                case OutboxOrderType.SepaSingDirDeb:
                case OutboxOrderType.SepaSingDirDebB2B:
                    if (this.ScheduledDate < tTomorrow)
                    {
                        // Direct debits need at least the next bank business day; an earlier date,
                        // including today, is pushed to that day.
                        this.ScheduledDate = tTomorrow;
                    }
                    break;
                case OutboxOrderType.SepaMultDirDeb:
                case OutboxOrderType.SepaMultDirDebB2B:
                    if (this.ScheduledDate < tTomorrow)
                    {
                        this.SetScheduledDate(tTomorrow);
                    }
                    break;
            }

            OutboxOrder aOrder = null;
            try
            {
                aOrder = this.CreateOrder(nOrderType);
                // The VOP opt-in preference is carried over to the new order before it is posted.
                aOrder.VopOptInPreferred = m_fVopOptInPreferred;
            }
            catch (Exception aExc)
            {
                App.Singleton.Logging.Exception(aExc, nameof(AcctPaymt) + "." + nameof(SubmitOrder));
                aOrder = null;
            }

            if (aOrder != null)
            {
                this.Model.Outbox.PostOrder(aOrder);
                this.OutboxOID = aOrder.OID;
                // Any earlier VOP result is dropped, because the submitted order will get its own
                // check.
                this.VopTransactionResult = null;

                switch (nOrderType)
                {
                    case OutboxOrderType.SepaSingRemitt:
                    case OutboxOrderType.IntRemitt:
                    case OutboxOrderType.SepaSingDirDeb:
                    case OutboxOrderType.SepaReclassification:
                    case OutboxOrderType.SepaInstPaymt:
                    case OutboxOrderType.SepaUrgntPaymt:
                    case OutboxOrderType.SepaSingDirDebB2B:
                    case OutboxOrderType.IntRemittIso20022:
                    case OutboxOrderType.SepaInstPaymtReclassification:
                        // Every order type that creates an order ends in OutboxRemitt; only
                        // cancellations use the separate state that OutboxNotify and
                        // RepairOutboxState can roll back to PostdatedRemitt.
                        this.State = AcctPaymtState.OutboxRemitt;
                        break;
                    case OutboxOrderType.SepaMultRemitt:
                    case OutboxOrderType.SepaMultDirDeb:
                    case OutboxOrderType.MultIntRemitt:
                    case OutboxOrderType.SepaMultDirDebB2B:
                    case OutboxOrderType.MultIntRemittIso20022:
                    case OutboxOrderType.SepaMultInstPaymt:
                        this.State = AcctPaymtState.OutboxRemitt;
                        break;
                    case OutboxOrderType.SepaCancelPostdatedSingRemitt:
                    case OutboxOrderType.SepaCancelPostdatedSingDirDeb:
                    case OutboxOrderType.SepaCancelPostdatedSingDirDebB2B:
                        this.State = AcctPaymtState.OutboxCancelPostdatedRemitt;
                        break;
                    default:
                        this.State = AcctPaymtState.OutboxRemitt;
                        break;
                }
            }

            this.EndUpdate();

            return aOrder;
        }

        public override SepaPaymentInitiation CreateSepa(SepaMessageInfo aMessageInfo)
        {
            SepaPaymentInitiation aPaymentInitiation = null;
            try
            {
                aPaymentInitiation = this.CreateSepaPaymentInitiation(aMessageInfo, m_sInitiatorName);

                // Payment information

                SepaTriState nBatchBookRequested = (this.IsBatchMaster) ? m_nBtchBookg : SepaTriState.Default;
                // Only a batch master passes its batch booking choice on; single payments request
                // the default.
                SepaPaymentInformation aPaymentInformation = this.CreateSepaPaymentInformation(aPaymentInitiation, aMessageInfo, nBatchBookRequested);
                aPaymentInitiation.PaymentInformations.Add(aPaymentInformation);

                // Transaction Information
                if (this.IsBatchMaster)
                {
                    // One payment information block holds either one transaction per batch member
                    // or the payment's own single transaction.
                    SepaTransactionInformation aTransactionInformation;
                    foreach (AcctPaymt aBatchSlave in this.GetBatch<AcctPaymt>())
                    {
                        aTransactionInformation = aBatchSlave.CreateSepaTransactionInformation(aPaymentInformation, aMessageInfo);
                        aPaymentInformation.TransactionInformations.Add(aTransactionInformation);
                    }
                }
                else
                {
                    SepaTransactionInformation aTransactionInformation = this.CreateSepaTransactionInformation(aPaymentInformation, aMessageInfo);
                    aPaymentInformation.TransactionInformations.Add(aTransactionInformation);
                }
            }
            catch (Exception aExc)
            {
                // Any failure while building is logged and turned into a null result, so callers
                // test for null rather than catching exceptions.
                App.Singleton.Logging.Exception(aExc, nameof(AcctPaymt) + "." + nameof(AcctPaymt.CreateSepa));
                aPaymentInitiation = null;
            }

            return aPaymentInitiation;
        }

        public override byte[] CreateDtazv()
        {
            byte[] aDtausBin = null;

            try
            {
                // Batch masters write the whole batch with the master's scheduled date, and others
                // use the base encoding. An exception is logged and leaves the result null.
                if (this.IsBatchMaster)
                {
                    aDtausBin = ImportExportDTAZV.CreateDtazv(this.GetBatch<AcctPaymt>(), this.ScheduledDate.ToDateTime());
                }
                else
                {
                    aDtausBin = base.CreateDtazv();
                }
            }
            catch (Exception aExc)
            {
                App.Singleton.Logging.Exception(aExc, nameof(AcctPaymt) + "." + nameof(AcctPaymt.CreateDtazv));
            }

            return aDtausBin;
        }

        public override String CreateOrderText(OutboxOrderType nOrderType)
        {
            // SEPA and international multi orders get batch-level text from their order helpers;
            // every other type uses the base text.
            switch (nOrderType)
            {
                case OutboxOrderType.SepaMultRemitt:
                case OutboxOrderType.SepaMultDirDeb:
                case OutboxOrderType.SepaMultDirDebB2B:
                case OutboxOrderType.SepaMultInstPaymt:
                    return OrderSepaMultRemitt.CreateOrderText(this);

                case OutboxOrderType.MultIntRemitt:
                case OutboxOrderType.MultIntRemittIso20022:
                    return OrderMultIntRemitt.CreateOrderText(this);
                default:
                    {
                        return base.CreateOrderText(nOrderType);
                    }
            }
        }

        protected override void OnDecValueChanged(decimal dOldDecValue)
        {
            // A change of a batch slave's amount makes the master recompute its values before the
            // base class raises its notification.
            if (this.IsBatchSlave)
            {
                this.UpdateBatchMaster();
            }
            base.OnDecValueChanged(dOldDecValue);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // A slave's currency change updates the master. A change of payee name or account
            // number drops the VOP result, because it no longer matches the changed data.
            if (this.IsBatchSlave)
            {
                if (e.PropertyName == nameof(AcctPaymt.CurrencyCode))
                {
                    this.UpdateBatchMaster();
                }
            }
            if (e.PropertyName == nameof(AcctPaymt.PayeePayerName)
                || e.PropertyName == nameof(AcctPaymt.PayeePayerAcctNo))
            {
                this.VopTransactionResult = null; // The cutesy old "Reset the Green Light on a changed value" functionality
            }
            base.OnPropertyChanged(e);
        }

        /// <summary>
        /// Moves the payment through its state machine whenever its outbox order changes state, all
        /// inside one update bracket. Active only clears the warning and TAN; failures roll a
        /// pending submission back to Local with a warning, or a cancellation back to
        /// PostdatedRemitt; deletion or cancellation unlinks the order and rolls back without a
        /// warning. Pending and the succeeded states move a submitted payment to OutboxRemittSent.
        /// Order states not handled leave the payment unchanged.
        /// </summary>
        public void OutboxNotify(OutboxOrder aOrder)
        {
            this.BeginUpdate();

            OutboxOrderState nOutboxOrderState = aOrder.State;

            switch (nOutboxOrderState)
            {
                case OutboxOrderState.Active:
                    // don't touch the state here - the local remittance remains local, the cancelled postdated remittance remains postdated, the postdated remittance remains postdated
                    this.SetFlag(AcctPaymtFlags.Warning, false);
                    this.UsedTAN = null;
                    break;
                
                case OutboxOrderState.Failed:
                case OutboxOrderState.Indeterminate:
                    switch (m_nState)
                    {
                        case AcctPaymtState.OutboxRemitt:
                            // The TAN from the failed attempt is kept alongside the warning, as in
                            // the later success branch.
                            this.UsedTAN = aOrder.UsedTAN;
                            this.State = AcctPaymtState.Local;
                            this.SetFlag(AcctPaymtFlags.Warning, true);
                            break;

                        // Cancellation of postdated remittance failed
                        case AcctPaymtState.OutboxCancelPostdatedRemitt:
                            this.State = AcctPaymtState.PostdatedRemitt;
                            this.SetFlag(AcctPaymtFlags.Warning, false);
                            break;

                        // order failed, even after remote receipt
                        case AcctPaymtState.OutboxRemittSent:
                            this.SetFlag(AcctPaymtFlags.Warning, true);
                            this.SetChanged(); // so that the account is updated
                            break;

                        // order failed, before remote receipt
                        case AcctPaymtState.Local:
                            // A Local payment that still reports a failure is unlinked, and
                            // removed when it does not belong to a batch; batched ones stay so the
                            // batch remains complete.
                            this.OutboxOID = 0;
                            if (this.IsNotInBatch)
                            {
                                this.Remove();
                            }
                            break;
                    }
                    break;

                case OutboxOrderState.Sending:
                    switch (m_nState)
                    {
                        case AcctPaymtState.OutboxRemitt:
                        case AcctPaymtState.OutboxCancelPostdatedRemitt:
                            // A warning set while sending marks an in-flight submission as
                            // unresolved; IsFailedOutboxRemitt reports exactly this combination.
                            this.SetFlag(AcctPaymtFlags.Warning, true);
                            break;
                    }
                    break;

                case OutboxOrderState.Deleted:
                case OutboxOrderState.Cancelled:
                    this.OutboxOID = 0;
                    switch (m_nState)
                    {
                        case AcctPaymtState.OutboxRemitt:
                            this.State = AcctPaymtState.Local;
                            this.SetFlag(AcctPaymtFlags.Warning, false);
                            break;

                        case AcctPaymtState.OutboxCancelPostdatedRemitt:
                            this.State = AcctPaymtState.PostdatedRemitt;
                            this.SetFlag(AcctPaymtFlags.Warning, false);
                            break;

                        case AcctPaymtState.Local:
                            if (this.IsNotInBatch)
                            {
                                this.Remove();
                            }
                            break;
                    }
                    break;

                
                // -------
                // Orders that passed the syntactic local check.
                // -------
                // Still subject to acceptance by the bank (and processing)
                case OutboxOrderState.Pending:
                    // Only a payment still waiting in OutboxRemitt moves on; in any other state a
                    // pending notice is ignored.
                    if (m_nState == AcctPaymtState.OutboxRemitt)
                    {
                        this.OrderID = aOrder.OrderID;
                        this.UsedTAN = aOrder.UsedTAN;
                        this.State = AcctPaymtState.OutboxRemittSent;
                        this.SetFlag(AcctPaymtFlags.Warning, false);
                    }
                    break;

                case OutboxOrderState.Succeeded:
                case OutboxOrderState.SucceededInfo:
                case OutboxOrderState.SucceededWarning:
                case OutboxOrderState.Received:
                    switch (m_nState)
                    {
                        // order accepted, before remote receipt
                        case AcctPaymtState.OutboxRemitt:
                            // The order ID is only replaced when the order actually has one, so an
                            // ID recorded from a pending notice is not cleared.
                            this.UsedTAN = aOrder.UsedTAN;
                            if (!String.IsNullOrEmpty(aOrder.OrderID))
                            {
                                this.OrderID = aOrder.OrderID;
                            }
                            this.State = AcctPaymtState.OutboxRemittSent;
                            this.SetFlag(AcctPaymtFlags.Warning, false);
                            
                            this.OrderReferenceTAN = aOrder.OrderReferenceTAN;
                            this.SetFlag(AcctPaymtFlags.AdditionalAuthorizationRequired, aOrder.AdditionalAuthorizationRequired);
                            break;

                        case AcctPaymtState.OutboxCancelPostdatedRemitt:
                            // the cancellation was successful
                            this.OutboxOID = 0;
                            // After a successful cancellation the payment is unlinked and returns
                            // to Local with no bank order ID, so it can be edited and submitted
                            // again.
                            this.OrderID = null;
                            this.State = AcctPaymtState.Local;
                            this.SetFlag(AcctPaymtFlags.Warning, false);
                            break;

                        case AcctPaymtState.OutboxRemittSent:
                            this.SetFlag(AcctPaymtFlags.Warning, false);
                            this.SetChanged(); // so that the account is updated
                            break;
                    }
                    break;
            }

            this.EndUpdate();
        }

        /// <summary>
        /// Realigns state with the outbox and does nothing when the model has no outbox. A linked
        /// order is rejected when its non-zero amount differs from this payment's, when it names
        /// another account, or when its Active state does not fit the payment state. Example: an
        /// order amount of 100 against a payment of 90 counts one error and drops the link.
        /// </summary>
        internal void RepairOutboxState()
        {
            if (this.Model.Outbox == null)
            {
                return;
            }

            this.BeginUpdate();

            // verify any outboxes
            OutboxOrder aOrder = this.OutboxOrder;
            if (aOrder != null)
            {
                int nVerifyErrors = 0;
                if ((this.Amount != decimal.Zero)
                    && (aOrder.Amount != decimal.Zero)
                    && (this.Amount != aOrder.Amount))
                {
                    nVerifyErrors++;
                }
                if (aOrder.OrderAcctOID != 0 && aOrder.OrderAcctOID != -1
                    && (this.Acct.OID != aOrder.OrderAcctOID))
                {
                    nVerifyErrors++;
                }

                switch (m_nState)
                {
                    case AcctPaymtState.OutboxRemitt:
                    case AcctPaymtState.OutboxCancelPostdatedRemitt:
                        if (aOrder.State != OutboxOrderState.Active)
                        {
                            nVerifyErrors++;
                        }
                        break;
                    case AcctPaymtState.OutboxRemittSent:
                        if (aOrder.State == OutboxOrderState.Active)
                        {
                            nVerifyErrors++;
                        }
                        break;
                }

                if (nVerifyErrors > 0)
                {
                    aOrder = null;
                }
            }

            // clear invalid orders
            if (aOrder == null)
            {
                // Without a usable order, in-flight states roll back: OutboxRemitt to Local and
                // OutboxCancelPostdatedRemitt to PostdatedRemitt.
                this.OutboxOID = 0;

                switch (m_nState)
                {
                    case AcctPaymtState.OutboxRemitt:
                        this.State = AcctPaymtState.Local;
                        break;
                    case AcctPaymtState.OutboxCancelPostdatedRemitt:
                        this.State = AcctPaymtState.PostdatedRemitt;
                        break;
                }
            }

            // clean up dormant states from previous sessions
            if (m_nState == AcctPaymtState.OutboxRemitt)
            {
                // aOrder cannot be null here, because the block above moves OutboxRemitt to Local
                // whenever no order remains. The order's final state decides whether the payment
                // counts as sent or goes back to Local, with a warning for failures.
                switch (aOrder.State)
                {
                    // possible transition when user has requeued Local Remittance in the outbox, but submitted it from the account
                    case OutboxOrderState.Succeeded:
                    case OutboxOrderState.SucceededInfo:
                    case OutboxOrderState.SucceededWarning:
                        this.State = AcctPaymtState.OutboxRemittSent;
                        this.SetFlag(AcctPaymtFlags.Warning, false);
                        break;
                    case OutboxOrderState.Received:
                        this.State = AcctPaymtState.OutboxRemittSent;
                        this.SetFlag(AcctPaymtFlags.Warning, false);
                        break;
                    case OutboxOrderState.Pending:
                        this.State = AcctPaymtState.OutboxRemittSent;
                        this.SetFlag(AcctPaymtFlags.Warning, false);
                        this.SepaStatusCode = SepaStatusCode.Pending;
                        break;
                    case OutboxOrderState.Sending: // obsolete (for now).
                    case OutboxOrderState.Failed:
                    case OutboxOrderState.Indeterminate:
                        this.State = AcctPaymtState.Local;
                        this.SetFlag(AcctPaymtFlags.Warning, true);
                        break;
                    case OutboxOrderState.Deleted:
                        this.State = AcctPaymtState.Local;
                        this.SetFlag(AcctPaymtFlags.Warning, false);
                        break;
                    default:
                        // do not clean up
                        break;
                }
            }
            
            this.EndUpdate();
        }

        public override int Match(Paymt aPaymt)
        {
            // The base score is the starting point, and zero means no match, which is returned
            // without bonuses. Equal PmtInfIds, ignoring leading zeros, add 100; the UsedTAN found
            // in the other payment's purpose text adds 100; and the PmtInfId found there adds 100.
            // Example: a base of 50 with equal ids and the TAN in the purpose gives 250.
            int nValue = base.Match(aPaymt);
            if (nValue == 0)
            {
                return nValue;
            }

            String sMyPmtInfId = _TrimPmtInfId(this.PmtInfId);
            String sAcctPmtInfId = _TrimPmtInfId(aPaymt.PmtInfId);
            if (!String.IsNullOrEmpty(sMyPmtInfId) 
                && !String.IsNullOrEmpty(sAcctPmtInfId) 
                && (sMyPmtInfId == sAcctPmtInfId))
            {
                nValue += 100;
                // Clearing the ids after an exact match stops the same id from scoring again
                // through the purpose text check.
                sMyPmtInfId = null;
                sAcctPmtInfId = null;
            }

            String sAcctPaymtPurpose = aPaymt.PaymtPurposeText;
            if (!String.IsNullOrEmpty(sAcctPaymtPurpose))
            {
                if (!String.IsNullOrEmpty(m_sUsedTAN) && sAcctPaymtPurpose.Contains(m_sUsedTAN))
                {
                    nValue += 100;
                }
                if (!String.IsNullOrEmpty(sMyPmtInfId) && sAcctPaymtPurpose.Contains(sMyPmtInfId))
                {
                    nValue += 100;
                }
            }

            return nValue;
        }

        public override object GetTableValue(String sColumnTag)
        {
            object aValue;

            // Three column tags are resolved here, and all others go to the base class. The outbox
            // icon is null when no order is linked.
            switch (sColumnTag)
            {
                case "PaymtScheme":
                    aValue = this.Caption;
                    break;
                case "OutboxIcon":
                    OutboxOrder aOrder = this.OutboxOrder;
                    aValue = (aOrder != null) ? aOrder.Icon : default(ModelIcon?);
                    break;
                case "VopIcon":
                    aValue = this.VopIcon;
                    break;
                default:
                    aValue = base.GetTableValue(sColumnTag);
                    break;
            }

            return aValue;
        }

        #region Private methods
        /// <summary>
        /// Leading zeros are removed before trimming, so "000123" and "123" compare equal in Match.
        /// </summary>
        static String _TrimPmtInfId(String sPmtInfId)
        {
            return Model.Trim(sPmtInfId?.TrimStart(new char[] { '0' }));
        }

        /// <summary>
        /// Builds "SUB-", a 14-digit invariant-culture timestamp of the creation time and 11 random
        /// digits, 30 characters in all; the random part keeps references distinct within the same
        /// second.
        /// </summary>
        string _GeneratePaymtRef()
        {
            string sTimeStamp = ObjectCreateDate.ToString("yyyyMMddHHmmss", DateTimeFormatInfo.InvariantInfo);
            string sRandomSerial = CryRandom.GetRandomDigits(11);
            return "SUB-" + sTimeStamp + "-" + sRandomSerial;
        }
        #endregion // Private methods

        # region Private fields

        /// <summary>
        /// Lifecycle state; the setter, OutboxNotify and RepairOutboxState move it, and
        /// InternalSetState writes it directly.
        /// </summary>
        private AcctPaymtState m_nState;
        private AcctPaymtFlags m_nFlags;
        private string m_sPaymtRef;

        // secondary information
        private Int32 m_nOutboxOID;
        /// <summary>
        /// The remaining secondary fields are persisted in WriteBin and trimmed by their setters
        /// where they hold text.
        /// </summary>
        private string m_sInitiatorName;
        private SepaTriState m_nBtchBookg;
        private String m_sUsedTAN;
        private AcctStmtEntryFlag m_nColorFlag;
        private String m_sImportID;
        private Int32 m_nReconciledStmtEntryOID;
        private String m_sOrderReferenceTAN;

        // SEPA status and further information
        private VopTransactionResult m_aVopTransactionResult;
        /// <summary>
        /// Only raised by status report processing, apart from RepairOutboxState setting Pending.
        /// </summary>
        private SepaStatusCode m_nSepaStatusCode;
        private String m_sSepaReasonCode; // SEPA Reason Code
        private SwiftTextLines m_aSepaAdditionalInfo; // SEPA Usage and Purpose
        private bool m_fPleaseDownloadPaymentStatusReport;

        private bool m_fVopOptInPreferred;

        private AcctSto m_aOriginatingSto; // not persisted, because it can only exist and be relevant in situ, during account statement processing.
        #endregion Private fields
    }
}
