/*
 * Represents one order waiting in or sent from a payment outbox, tracking its state, the accounts
 * involved, its timestamps, the bank's responses and a protocol of status entries. A new order
 * copies the ordering account's OID and IBAN and hands its XML payload to the parent Outbox for
 * storage. A stored order is rebuilt by the binary constructor, which reads fields in exactly the
 * order WriteBin writes them. The payload stays reachable only while the state carries data
 * (Active, Sending, Indeterminate or an unlisted value); OrderData loads it lazily and
 * DeleteOrderData drops it afterwards. AddProtocolEntry moves the state forward, and SetState
 * reports each change to the Outbox and the linked accounts.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Galvira.Sepa;
using Galvira.Sepa.VerificationOfPayee;
using Galvira.Swift;
using Galvira.Json;

namespace Galvira.FinModel
{
	public class OutboxOrder : MonetaryObject, IReadableObject
	{
		/// <summary>
		/// Copies the account's IBAN as well as its OID, so OrderAcctIBAN can still show an IBAN
		/// after the account itself stops resolving.
		/// </summary>
		public OutboxOrder(Model aModel, Acct aAcct, XmlDocument xmlOrderData) : base(aModel)
		{
			if (aAcct != null)
			{
				m_nOrderAcctOID = aAcct.OID;
				m_sOrderAcctIBAN = aAcct.IBAN;
			}
			if (xmlOrderData != null)
			{
				m_xmlOrderData = xmlOrderData;
				// The payload goes to Outbox storage rather than m_sOrderData, so WriteBin later
				// writes a null string for it and a reloaded order fetches it back through
				// Outbox.LoadOrderData in OrderData.
				Outbox.SaveOrderData(this, xmlOrderData);
			}
		}

		/// <summary>
		/// Reads every field in the same sequence WriteBin writes it; a field added, removed or
		/// moved in one place must be changed identically in the other, or every field after it is
		/// misread.
		/// </summary>
		internal OutboxOrder(Model aModel, PersistBinData aBinData) : base(aModel, aBinData)
		{
			m_nState = (OutboxOrderState)aBinData.ReadInt32();
			m_nType = (OutboxOrderType)aBinData.ReadInt32();
			m_nOrderAcctOID = aBinData.ReadInt32();
			m_tEntryDate = aBinData.ReadSwiftDate();
			m_tEntryTime = aBinData.ReadSwiftTime();
			m_sOrderText = aBinData.ReadString();
			m_dOrderAmount = aBinData.ReadDecimal();
			string sOrderData = aBinData.ReadString();
			// The payload string is always consumed from the stream to keep the read position
			// right, but it is kept only for states that carry data; for a Succeeded order it is
			// dropped and OrderData returns null.
			if (_StateWithData(m_nState) && !string.IsNullOrEmpty(sOrderData))
			{
				m_sOrderData = sOrderData;
			}
			m_tTransmittedDate = aBinData.ReadSwiftDate();
			m_tTransmittedTime = aBinData.ReadSwiftTime();
			m_sOrderReference = aBinData.ReadString();
			int nResponses = aBinData.ReadInt32();
			for (int i = 0; i < nResponses; i++)
			{
				m_vsResponseTexts.Add(aBinData.ReadString());
			}
			// Read as a fixed-width three-character code, matching WriteCode with width 3.
			m_sOrderCurrency = aBinData.ReadCode(3);
			m_sOrderID = aBinData.ReadString();
			m_fNewProtocolEntries = aBinData.ReadBool();
			int nProtocol = aBinData.ReadInt32();
			for (int i = 0; i < nProtocol; i++)
			{
				DateTime tTimeStamp = aBinData.ReadDateTime();
				// Protocol statuses are stored as a single byte, unlike the Int32 order state, so
				// every state value used in a protocol entry must fit in a byte.
				OutboxOrderState nState = (OutboxOrderState)aBinData.ReadByte();
				string sText = aBinData.ReadString();
				// The entry's order reference is not stored per entry but taken from
				// m_sOrderReference, which is read earlier in the stream; ForceStatusUpdate is not
				// stored and comes back as false.
				OutboxOrderProtocolEntry aProtocolEntry = new OutboxOrderProtocolEntry(tTimeStamp, m_sOrderReference, nState, sText);
				m_vProtocol.Add(aProtocolEntry);
			}
			m_sUsedTAN = aBinData.ReadString();
			m_sOrderAcctIBAN = aBinData.ReadString();
			m_sContactName = aBinData.ReadString();
			m_sContactUserID = aBinData.ReadString();
			m_nRmtdAcctOID = aBinData.ReadInt32();
			m_sRmtdAcctIBAN = aBinData.ReadString();
			m_sOrderReferenceTAN = aBinData.ReadString();
			m_fAdditionalAuthorizationRequired = aBinData.ReadBool();
			m_fPriorityOrder = aBinData.ReadBool();
			string sVopResultJson = aBinData.ReadString();
			// Round-trips with WriteBin, which writes the result's JSON text or a null string when
			// the order has no result.
			m_aVopResult = VopResult.FromJson(JsonObject.Parse(sVopResultJson));
			m_fVopOptInPreferred = aBinData.ReadBool();
		}

		/// <summary>
		/// Appends this class's fields after the base fields; the field order is the persisted
		/// format and must match the binary constructor exactly.
		/// </summary>
		internal override void WriteBin(PersistBinData aBinData)
		{
			base.WriteBin(aBinData);
			aBinData.WriteInt32((int)m_nState);
			aBinData.WriteInt32((int)m_nType);
			aBinData.WriteInt32(m_nOrderAcctOID);
			aBinData.WriteSwiftDate(m_tEntryDate);
			aBinData.WriteSwiftTime(m_tEntryTime);
			aBinData.WriteString(m_sOrderText);
			aBinData.WriteDecimal(m_dOrderAmount);
			// Written regardless of state; orders created with XML in the public constructor write
			// null here because their payload lives in Outbox storage.
			aBinData.WriteString(m_sOrderData);
			aBinData.WriteSwiftDate(m_tTransmittedDate);
			aBinData.WriteSwiftTime(m_tTransmittedTime);
			aBinData.WriteString(m_sOrderReference);
			int nResponses = m_vsResponseTexts.Count;
			aBinData.WriteInt32(nResponses);
			for (int i = 0; i < nResponses; i++)
			{
				aBinData.WriteString(m_vsResponseTexts[i]);
			}
			aBinData.WriteCode(m_sOrderCurrency, 3);
			aBinData.WriteString(m_sOrderID);
			aBinData.WriteBool(m_fNewProtocolEntries);
			int nProtocol = m_vProtocol.Count;
			aBinData.WriteInt32(nProtocol);
			for (int i = 0; i < nProtocol; i++)
			{
				OutboxOrderProtocolEntry aProtocolEntry = m_vProtocol[i];
				aBinData.WriteDateTime(aProtocolEntry.TimeStamp);
				// Narrowed to a byte to match ReadByte in the binary constructor.
				aBinData.WriteByte((byte)aProtocolEntry.Status);
				aBinData.WriteString(aProtocolEntry.Text);
			}
			aBinData.WriteString(m_sUsedTAN);
			aBinData.WriteString(m_sOrderAcctIBAN);
			aBinData.WriteString(m_sContactName);
			aBinData.WriteString(m_sContactUserID);
			aBinData.WriteInt32(m_nRmtdAcctOID);
			aBinData.WriteString(m_sRmtdAcctIBAN);
			aBinData.WriteString(m_sOrderReferenceTAN);
			aBinData.WriteBool(m_fAdditionalAuthorizationRequired);
			aBinData.WriteBool(m_fPriorityOrder);
			// The null-conditional writes a null string when no result is set.
			aBinData.WriteString(m_aVopResult?.ToJson().ToString());
			aBinData.WriteBool(m_fVopOptInPreferred);
		}

		public override string Caption
		{
			get
			{
				return Txt.Get("OutboxOrder_Caption");
			}
		}

		public override string ListPrimaryText
		{
			get
			{
				// Adds the type prefix only when the order text does not already begin with it,
				// e.g. type text Transfer with order text Rent gives "Transfer: Rent", while
				// "Transfer: Rent" stays unchanged.
				string sOrderPrefix = OrderTypeText + ": ";
				string sText = m_sOrderText ?? string.Empty;
				if (!sText.StartsWith(sOrderPrefix))
				{
					sText = sOrderPrefix + sText;
				}
				return sText;
			}
		}

		public override string ListSecondaryText
		{
			get
			{
				// Falls back to the localized no-account text when there is neither a stored IBAN
				// nor a resolvable account.
				return OrderAcctIBAN ?? Txt.Get("OutboxOrder_NoAcct");
			}
		}

		public Outbox Outbox
		{
			get
			{
				// Parent is cast directly, so a non-Outbox parent throws InvalidCastException and
				// a missing parent yields null.
				return (Outbox)Parent;
			}
		}

		public override string IconName
		{
			get
			{
				return "PaymtOutbox";
			}
			set
			{
				base.IconName = value;
			}
		}

		public override ModelIconOverlay IconOverlay
		{
			get
			{
				// States not listed here, such as None, Failed and Deleted, fall through to the
				// Fail overlay.
				switch (m_nState)
				{
					case OutboxOrderState.Active:
						return ModelIconOverlay.Sync;
					case OutboxOrderState.Received:
						return ModelIconOverlay.Progress;
					case OutboxOrderState.Pending:
						return ModelIconOverlay.Wait;
					case OutboxOrderState.Succeeded:
						return ModelIconOverlay.Success;
					case OutboxOrderState.SucceededInfo:
						return ModelIconOverlay.Info;
					case OutboxOrderState.SucceededWarning:
						return ModelIconOverlay.Warning;
					case OutboxOrderState.Sending:
					case OutboxOrderState.Indeterminate:
						return ModelIconOverlay.Question;
					case OutboxOrderState.Cancelled:
						return ModelIconOverlay.Cancel;
					default:
						return ModelIconOverlay.Fail;
				}
			}
		}

		public override string IconText
		{
			get
			{
				return Caption + ": " + StateText;
			}
		}

		public OutboxOrderState State
		{
			get
			{
				return m_nState;
			}
		}

		public string StateText
		{
			get
			{
				return OutboxOrderStateConverter.GetOrderStateText(m_nState);
			}
		}

		public bool StateWithData
		{
			get
			{
				return _StateWithData(m_nState);
			}
		}

		public override bool IsEmphasized
		{
			get
			{
				// Stays highlighted while the order is still active or while it has unread
				// protocol entries.
				return (m_nState == OutboxOrderState.Active) || m_fNewProtocolEntries;
			}
		}

		public OutboxOrderType OrderType
		{
			get
			{
				return m_nType;
			}
			set
			{
				// Marks the object dirty only on a real change; the same compare-then-SetDirty
				// pattern is used by every setter below.
				if (value != m_nType)
				{
					m_nType = value;
					SetDirty(false);
				}
			}
		}

		public string OrderTypeText
		{
			get
			{
				return OutboxOrderTypeConverter.GetOrderTypeText(m_nType);
			}
		}

		public string OrderTypeAbbr
		{
			get
			{
				return OutboxOrderTypeConverter.GetOrderTypeAbbr(m_nType);
			}
		}

		public int OrderAcctOID
		{
			get
			{
				return m_nOrderAcctOID;
			}
			private set
			{
				if (value != m_nOrderAcctOID)
				{
					m_nOrderAcctOID = value;
					SetDirty("OrderAcctOID", false);
				}
			}
		}
		
		public Acct OrderAcct
		{
			get
			{
				// OID 0 means no account, so the lookup is skipped and null returned.
				if (m_nOrderAcctOID != 0)
				{
					return Model.Accts.GetAcct(m_nOrderAcctOID);
				}
				return null;
			}
		}

		public string OrderAcctIBAN
		{
			get
			{
				// The stored IBAN wins; only when none was stored is the live account asked, and
				// null results when neither exists.
				string sOrderAcctIBAN = m_sOrderAcctIBAN;
				if (sOrderAcctIBAN == null)
				{
					Acct aAcct = OrderAcct;
					if (aAcct == null)
					{
						return null;
					}
					sOrderAcctIBAN = aAcct.IBAN;
				}
				return sOrderAcctIBAN;
			}
			private set
			{
				if (value != m_sOrderAcctIBAN)
				{
					m_sOrderAcctIBAN = value;
					SetDirty("OrderAcctIBAN", false);
				}
			}
		}

		public string OrderAcctText
		{
			get
			{
				// Builds up to three lines: holder name, then the formatted IBAN or, if that
				// formats to empty, the account number and bank code text; without an account, the
				// stored IBAN or the no-account text.
				StringBuilder sOrderAcctText = new StringBuilder(140);
				// Appends only non-empty text, puts a line break before every part except the
				// first, and returns whether it appended, which drives the fallbacks below.
				bool __AppendAcctText(string sText)
				{
					if (!string.IsNullOrEmpty(sText))
					{
						if (sOrderAcctText.Length > 0)
						{
							sOrderAcctText.AppendLine();
						}
						sOrderAcctText.Append(sText);
						return true;
					}
					return false;
				}
				Acct aAcct = OrderAcct;
				if (aAcct != null)
				{
					__AppendAcctText(aAcct.AcctHolderName);
					if (!__AppendAcctText(SepaIBAN.Format(aAcct.IBAN)))
					{
						__AppendAcctText(Txt.Format("OutboxOrder_OrderingAcct", aAcct.AcctNo, aAcct.BankCode));
					}
				}
				else if (!__AppendAcctText(SepaIBAN.Format(OrderAcctIBAN)))
				{
					__AppendAcctText(Txt.Get("OutboxOrder_NoAcct"));
				}
				return sOrderAcctText.ToString();
			}
		}

		/// <summary>
		/// Brings the stored account link in line with the account list: a reference that no longer
		/// resolves is cleared to 0, while the stored IBAN is kept so lists can still show it.
		/// </summary>
		internal void RepairOrderAcct()
		{
			Acct aAcct = OrderAcct;
			if (aAcct == null)
			{
				OrderAcctOID = 0;
			}
			else if (!string.IsNullOrEmpty(aAcct.IBAN))
			{
				// Refreshes the stored IBAN from the account, but only when the account has one,
				// so an existing value is not overwritten with empty.
				OrderAcctIBAN = aAcct.IBAN;
			}
		}

		public SwiftDate EntryDate
		{
			get
			{
				return m_tEntryDate;
			}
		}

		public SwiftTime EntryTime
		{
			get
			{
				return m_tEntryTime;
			}
		}

		public DateTime EntryDateTime
		{
			get
			{
				return m_tEntryDate.ToDateTime(m_tEntryTime);
			}
		}

		public override DateTime SortByDate
		{
			get
			{
				return m_tEntryDate.ToDateTime(m_tEntryTime);
			}
		}

		public string OrderText
		{
			get
			{
				return m_sOrderText;
			}
			set
			{
				// The comparison uses the trimmed value, so assigning text that differs only in
				// what Model.Trim removes leaves the object clean.
				string sTrimmedValue = Model.Trim(value);
				if (sTrimmedValue != m_sOrderText)
				{
					m_sOrderText = sTrimmedValue;
					SetDirty(false);
				}
			}
		}

		public decimal OrderAmount
		{
			get
			{
				return m_dOrderAmount;
			}
			set
			{
				if (value != m_dOrderAmount)
				{
					m_dOrderAmount = value;
					SetDirty(false);
				}
			}
		}

		public override decimal Amount
		{
			get
			{
				// Routes the base Amount through OrderAmount so both share the same field and
				// dirty tracking.
				return OrderAmount;
			}
			set
			{
				OrderAmount = value;
			}
		}
		public override string CurrencyCode
		{
			get
			{
				return m_sOrderCurrency;
			}
			set
			{
				// Stored as given after trimming; WriteBin persists it as a three-character code.
				string sTrimmedValue = Model.Trim(value);
				if (sTrimmedValue != m_sOrderCurrency)
				{
					m_sOrderCurrency = sTrimmedValue;
					SetDirty(false);
				}
			}
		}

		public string OrderTag
		{
			get
			{
				return OutboxOrderTypeConverter.GetOrderTag(m_nType);
			}
		}

		public XmlDocument OrderData
		{
			get
			{
				// Loads lazily, only when nothing is cached and the state still carries data; once
				// cached, the document is returned even after a state change until DeleteOrderData
				// clears it.
				if (m_xmlOrderData == null && _StateWithData(m_nState))
				{
					// An inline string from a stored order takes priority; otherwise the Outbox
					// storage written by the public constructor is read.
					if (!string.IsNullOrEmpty(m_sOrderData))
					{
						m_xmlOrderData = new XmlDocument();
						m_xmlOrderData.LoadXml(m_sOrderData);
					}
					else
					{
						m_xmlOrderData = Outbox.LoadOrderData(this);
					}
				}
				return m_xmlOrderData;
			}
		}

		public int RemittedAcctOID
		{
			get
			{
				return m_nRmtdAcctOID;
			}
			internal set
			{
				if (value != m_nRmtdAcctOID)
				{
					m_nRmtdAcctOID = value;
					SetDirty("RemittedAcctOID", false);
				}
			}
		}

		public Acct RemittedAcct
		{
			get
			{
				if (m_nRmtdAcctOID != 0)
				{
					return Model.Accts.GetAcct(m_nRmtdAcctOID);
				}
				return null;
			}
		}

		public string RemittedAcctIBAN
		{
			get
			{
				return m_sRmtdAcctIBAN;
			}
			set
			{
				string sTrimmedValue = Model.Trim(value);
				if (sTrimmedValue != m_sRmtdAcctIBAN)
				{
					m_sRmtdAcctIBAN = sTrimmedValue;
					SetDirty("RemittedAcctIBAN", false);
				}
			}
		}

		internal void RepairRemittedAcct()
		{
			// Same repair as RepairOrderAcct, applied to the remitted account's OID and IBAN.
			Acct aAcct = RemittedAcct;
			if (aAcct == null)
			{
				RemittedAcctOID = 0;
			}
			else if (!string.IsNullOrEmpty(aAcct.IBAN))
			{
				RemittedAcctIBAN = aAcct.IBAN;
			}
		}

		public SwiftDate TransmittedDate
		{
			get
			{
				return m_tTransmittedDate;
			}
		}

		public SwiftTime TransmittedTime
		{
			get
			{
				return m_tTransmittedTime;
			}
		}

		public DateTime TransmittedDateTime
		{
			get
			{
				return m_tTransmittedDate.ToDateTime(m_tTransmittedTime);
			}
		}

		public string OrderReference
		{
			get
			{
				return m_sOrderReference;
			}
			set
			{
				string sTrimmedValue = Model.Trim(value);
				if (sTrimmedValue != m_sOrderReference)
				{
					m_sOrderReference = sTrimmedValue;
					SetDirty(false);
				}
			}
		}

		public string OrderID
		{
			get
			{
				return m_sOrderID;
			}
			set
			{
				string sTrimmedValue = Model.Trim(value);
				if (sTrimmedValue != m_sOrderID)
				{
					m_sOrderID = sTrimmedValue;
					SetDirty(false);
				}
			}
		}

		public string OrderReferenceTAN
		{
			get
			{
				return m_sOrderReferenceTAN;
			}
			set
			{
				string sTrimmedValue = Model.Trim(value);
				if (sTrimmedValue != m_sOrderReferenceTAN)
				{
					m_sOrderReferenceTAN = sTrimmedValue;
					SetDirty(false);
				}
			}
		}

		public bool AdditionalAuthorizationRequired
		{
			get
			{
				return m_fAdditionalAuthorizationRequired;
			}
			set
			{
				if (value != m_fAdditionalAuthorizationRequired)
				{
					m_fAdditionalAuthorizationRequired = value;
					SetDirty(false);
				}
			}
		}

		public bool PriorityOrder
		{
			get
			{
				return m_fPriorityOrder;
			}
			set
			{
				if (value != m_fPriorityOrder)
				{
					m_fPriorityOrder = value;
					SetDirty(false);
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
				if (value != m_fVopOptInPreferred)
				{
					m_fVopOptInPreferred = value;
					SetDirty("VopOptInPreferred", false);
				}
			}
		}

		public string UsedTAN
		{
			get
			{
				return m_sUsedTAN;
			}
			set
			{
				string sTrimmedValue = Model.Trim(value);
				if (sTrimmedValue != m_sUsedTAN)
				{
					m_sUsedTAN = sTrimmedValue;
					SetDirty(false);
				}
			}
		}

		public string[] ResponseTexts
		{
			get
			{
				// Returns a copy, so callers cannot change the stored responses; it is never null.
				return m_vsResponseTexts.ToArray();
			}
		}

		/// <summary>
		/// Responses are appended without any duplicate check, unlike protocol entries.
		/// </summary>
		internal void AddResponseText(string sResponseText)
		{
			m_vsResponseTexts.Add(sResponseText);
			SetDirty(false);
		}

		public string ContactName
		{
			get
			{
				return m_sContactName;
			}
		}

		public string ContactUserID
		{
			get
			{
				return m_sContactUserID;
			}
		}

		public bool NewProtocolEntries
		{
			get
			{
				return m_fNewProtocolEntries;
			}
			set
			{
				if (value != m_fNewProtocolEntries)
				{
					m_fNewProtocolEntries = value;
					SetDirty(false);
					// Tells the parent that read status changed, so totals of unread items above
					// this order can update.
					Parent?.SetReadStatusChanged();
				}
			}
		}

		public bool ReadStatus
		{
			get
			{
				// ReadStatus is simply the inverse of NewProtocolEntries; setting it goes through
				// that setter, dirty marking and parent notification included.
				return !NewProtocolEntries;
			}
			set
			{
				NewProtocolEntries = !value;
			}
		}

		public VopResult VopResult
		{
			get
			{
				return m_aVopResult;
			}
			set
			{
				// Compared by reference, so assigning an equal but distinct VopResult instance
				// still marks the object dirty.
				if (!object.ReferenceEquals(m_aVopResult, value))
				{
					m_aVopResult = value;
					SetDirty(false);
				}
			}
		}

		public OutboxOrderProtocolEntry[] Protocol
		{
			get
			{
				return m_vProtocol.ToArray();
			}
		}

		/// <summary>
		/// Groups the state change and the new entry into one update between BeginUpdate and
		/// EndUpdate.
		/// </summary>
		internal void AddProtocolEntry(OutboxOrderProtocolEntry aProtocolEntry)
		{
			BeginUpdate();
			// The state only moves to a higher enum value unless the entry forces it; an entry
			// whose status is lower than the current state is recorded but leaves the state alone.
			if ((aProtocolEntry.ForceStatusUpdate) || (aProtocolEntry.Status > m_nState))
			{
				SetState(aProtocolEntry.Status);
			}
			// The state check above runs even when this entry turns out to be a duplicate; only
			// the append is skipped.
			if (_FindProtocolEntry(aProtocolEntry) == null)
			{
				m_vProtocol.Add(aProtocolEntry);
				NewProtocolEntries = true;
				SetDirty(false);
			}
			EndUpdate();
		}

		/// <summary>
		/// Does nothing when the state is unchanged; otherwise the Outbox is told the previous
		/// state so it can react to the transition.
		/// </summary>
		internal void SetState(OutboxOrderState nState)
		{
			if (nState != m_nState)
			{
				OutboxOrderState nOldState = m_nState;
				m_nState = nState;
				SetDirty(false);
				Outbox?.NotifyChangeState(this, nOldState);
				// Deleted orders no longer notify their accounts; every other new state is passed
				// to both the ordering and the remitted account where they resolve.
				if (m_nState != OutboxOrderState.Deleted)
				{
					OrderAcct?.OutboxNotify(this);
					RemittedAcct?.OutboxNotify(this);
				}
			}
		}

		/// <summary>
		/// Acts only once the state no longer carries data; while the order is Active, Sending or
		/// Indeterminate the call does nothing, which keeps the payload for sending.
		/// </summary>
		internal void DeleteOrderData()
		{
			if (!_StateWithData(m_nState))
			{
				m_sOrderData = null;
				m_xmlOrderData = null;
				Outbox.DeleteOrderData(this);
			}
		}

		internal void SetSubmittedDateTime(DateTime dtSubmitted)
		{
			m_tEntryDate = new SwiftDate(dtSubmitted);
			m_tEntryTime = new SwiftTime(dtSubmitted);
			SetDirty(true);
		}

		internal void SetExecutedBy(OnlineContact aContact)
		{
			// Uses the local clock at the moment of the call as the transmission time.
			DateTime dtTransmitted = DateTime.Now;
			m_tTransmittedDate = new SwiftDate(dtTransmitted);
			m_tTransmittedTime = new SwiftTime(dtTransmitted);
			m_sContactName = aContact.ContactName;
			m_sContactUserID = aContact.UserID;
			SetDirty(false);
		}

		public override bool MatchSearchText(string sSearchText)
		{
			// Only the field is lowercased, not the search text, so a search only matches when the
			// caller passes lowercase text; e.g. "DE12" never matches.
			bool __MatchFilter(string sText)
			{
				return ((sText != null) && (sText.ToLowerInvariant().Contains(sSearchText)));
			}
			// Null or empty search text matches every order.
			if (string.IsNullOrEmpty(sSearchText))
			{
				return true;
			}
			return (
				__MatchFilter(OrderAcctIBAN) ||
				__MatchFilter(OrderText) ||
				__MatchFilter(RemittedAcctIBAN) ||
				__MatchFilter(OrderReference) ||
				__MatchFilter(OrderID) ||
				__MatchFilter(OrderReferenceTAN) ||
				__MatchFilter(UsedTAN) ||
				__MatchFilter(ContactName) ||
				__MatchFilter(ContactUserID)
				);
		}

		public override object GetTableValue(string sColumnTag)
		{
			object aValue = null;
			switch (sColumnTag)
			{
				case "OwnrAcct":
					aValue = OrderAcct;
					break;
				case "OwnrAcctIBAN":
					aValue = OrderAcct?.IBAN;
					break;
				case "OwnrAcctName":
					aValue = OrderAcct?.AcctName;
					break;
				case "OrderEntryDate":
				case "OrderEntryDateTime":
					{
						SwiftDate tEntryDate = EntryDate;
						// A null entry date gives null, so the cell stays empty instead of showing
						// a default DateTime.
						aValue = tEntryDate.IsNull ? null : (object)EntryDateTime;
					}
					break;
				case "OrderTransmittedDate":
				case "OrderTransmittedDateTime":
					{
						SwiftDate tTransmittedDate = TransmittedDate;
						aValue = tTransmittedDate.IsNull ? null : (object)TransmittedDateTime;
					}
					break;
				case "OrderTag":
					aValue = OrderTag;
					break;
				case "OrderTypeText":
					aValue = OrderTypeText;
					break;
				case "OrderText":
					aValue = OrderText;
					break;
				case "OrderState":
					aValue = StateText;
					break;
				case "OrderReference":
					aValue = OrderReference;
					break;
				case "Value":
				case "Amount":
					// A zero amount leaves the cell empty here, while the OrderAmount column below
					// always formats a value.
					aValue = (OrderAmount == decimal.Zero) ? null : (object)OrderAmount;
					break;
				case "OrderSubHeader":
					aValue = OrderTypeText;
					break;
				case "OrderAcct":
					aValue = OrderAcctText;
					break;
				case "OrderAmount":
					aValue = ModelAmount.FormatCurrency(OrderAmount, CurrencyCode);
					break;
				case "OrderResponse":
					{
						string[] vsResponseTexts = ResponseTexts;
						// ResponseTexts is never null, so this joins the responses with line
						// breaks and gives an empty string when there are none.
						aValue = (vsResponseTexts == null) ? null : (object)string.Join(Environment.NewLine, vsResponseTexts);
					}
					break;
				case "Protocol":
					{
						StringBuilder aProtocolBuilder = new StringBuilder();
						OutboxOrderProtocolEntry[] vProtocol = Protocol;
						// Protocol texts are concatenated with no separator, skipping null or
						// empty texts.
						for (int i = 0; (vProtocol != null) && (i < vProtocol.Length); i++)
						{
							if (!string.IsNullOrEmpty(vProtocol[i].Text))
							{
								aProtocolBuilder.Append(vProtocol[i].Text);
							}
						}
						aValue = aProtocolBuilder.ToString();
					}
					break;
				case "OrderUsedTan":
					aValue = UsedTAN;
					break;
				case "ContactName":
					aValue = ContactName;
					break;
				case "BankingUserID":
					aValue = ContactUserID;
					break;
				default:
					aValue = base.GetTableValue(sColumnTag);
					break;
			}
			return aValue;
		}

		public override string FormatTableValue(TableColumnInfo tci, object aValue)
		{
			string sFormattedValue = string.Empty;
			string sPropertyTag = tci.Tag;
			switch (sPropertyTag)
			{
				case "OrderEntryDateTime":
				case "OrderTransmittedDateTime":
					if (aValue != null)
					{
						// "G" is the short date and long time pattern of the current culture.
						sFormattedValue = ((DateTime)aValue).ToString("G");
					}
					break;
				default:
					sFormattedValue = base.FormatTableValue(tci, aValue);
					break;
			}
			return sFormattedValue;
		}

		protected override string GetReportCaption(string sAspectName = null)
		{
			// Any state other than Active uses the caption for sent orders.
			if (m_nState != OutboxOrderState.Active)
			{
				return Txt.Get("OutboxOrder_CaptionWhenSent");
			}
			return Caption;
		}

		protected override PaymtSchema GetReportSchema(string sAspectName = null)
		{
			return Model.PaymtSchemas.GetObjectSchema("OutboxOrder");
		}

		/// <summary>
		/// Entries count as equal when timestamp, status and text match; the order reference and
		/// the force flag are ignored.
		/// </summary>
		private OutboxOrderProtocolEntry _FindProtocolEntry(OutboxOrderProtocolEntry aProtocolEntry)
		{
			foreach (OutboxOrderProtocolEntry aEntry in m_vProtocol)
			{
				if ((aEntry.TimeStamp == aProtocolEntry.TimeStamp) && (aEntry.Status == aProtocolEntry.Status) && (aEntry.Text == aProtocolEntry.Text))
				{
					return aEntry;
				}
			}
			return null;
		}

		/// <summary>
		/// Active, Sending and Indeterminate keep their payload; the listed terminal and waiting
		/// states do not.
		/// </summary>
		private static bool _StateWithData(OutboxOrderState nState)
		{
			switch (nState)
			{
				case OutboxOrderState.Active:
				case OutboxOrderState.Sending:
				case OutboxOrderState.Indeterminate:
					return true;
				case OutboxOrderState.None:
				case OutboxOrderState.Succeeded:
				case OutboxOrderState.SucceededInfo:
				case OutboxOrderState.SucceededWarning:
				case OutboxOrderState.Failed:
				case OutboxOrderState.Received:
				case OutboxOrderState.Pending:
				case OutboxOrderState.Cancelled:
				case OutboxOrderState.Deleted:
					return false;
			}
			// Any value not listed above is treated as carrying data, so the payload is kept
			// rather than lost.
			return true;
		}

		private OutboxOrderState m_nState = OutboxOrderState.None;
		private OutboxOrderType m_nType = OutboxOrderType.None;
		private int m_nOrderAcctOID = 0;
		private SwiftDate m_tEntryDate = new SwiftDate();
		private SwiftTime m_tEntryTime = new SwiftTime();
		private string m_sOrderText = null;
		private string m_sOrderCurrency = null;
		private decimal m_dOrderAmount = decimal.Zero;
		private string m_sOrderAcctIBAN = null;
		private bool m_fPriorityOrder = false;
		private bool m_fVopOptInPreferred = false;
		private int m_nRmtdAcctOID = 0;
		private string m_sRmtdAcctIBAN = null;
		private string m_sOrderData = null;
		private XmlDocument m_xmlOrderData = null;
		private SwiftDate m_tTransmittedDate = new SwiftDate();
		private SwiftTime m_tTransmittedTime = new SwiftTime();
		private string m_sOrderReference = null;
		private string m_sOrderID = null;
		private string m_sOrderReferenceTAN = null;
		private bool m_fAdditionalAuthorizationRequired = false;
		private string m_sUsedTAN = null;
		private string m_sContactName = null;
		private string m_sContactUserID = null;
		private bool m_fNewProtocolEntries = false;
		private VopResult m_aVopResult = null;
		private List<string> m_vsResponseTexts = new List<string>();
		private List<OutboxOrderProtocolEntry> m_vProtocol = new List<OutboxOrderProtocolEntry>();
	}

	/// <summary>
	/// Carries the affected order for events raised about outbox orders.
	/// </summary>
	public class OutboxOrderEventArgs : EventArgs
	{
		internal OutboxOrderEventArgs(OutboxOrder aOrder)
		{
			m_aOrder = aOrder;
		}

		public OutboxOrder Order
		{
			get
			{
				return m_aOrder;
			}
		}

		private OutboxOrder m_aOrder;
	}

	/// <summary>
	/// Immutable record of one status report for an order; ForceStatusUpdate only affects
	/// AddProtocolEntry and is not persisted.
	/// </summary>
	public class OutboxOrderProtocolEntry
	{
		internal OutboxOrderProtocolEntry(DateTime tTimeStamp, string sOrderReference, OutboxOrderState nStatus, string sText, bool fForceStatusUpdate = false)
		{
			m_tTimeStamp = tTimeStamp;
			m_sOrderReference = sOrderReference;
			m_nStatus = nStatus;
			m_sText = sText;
			m_fForceStatusUpdate = fForceStatusUpdate;
		}

		public DateTime TimeStamp
		{
			get
			{
				return m_tTimeStamp;
			}
		}

		public string OrderReference
		{
			get
			{
				return m_sOrderReference;
			}
		}

		public OutboxOrderState Status
		{
			get
			{
				return m_nStatus;
			}
		}

		public string Text
		{
			get
			{
				return m_sText;
			}
		}

		public bool ForceStatusUpdate
		{
			get
			{
				return m_fForceStatusUpdate;
			}
		}

		private DateTime m_tTimeStamp;
		private string m_sOrderReference;
		private OutboxOrderState m_nStatus;
		private string m_sText;
		private bool m_fForceStatusUpdate;
	}

	/// <summary>
	/// Maps each state to its localized display text.
	/// </summary>
	public static class OutboxOrderStateConverter
	{
		public static string GetOrderStateText(OutboxOrderState nState)
		{
			switch (nState)
			{
				// None and every unlisted value, such as Deleted, return null instead of text.
				case OutboxOrderState.None:
					{
						return null;
					}
				case OutboxOrderState.Active:
					{
						return Txt.Get("OutboxOrderState_Active");
					}
				case OutboxOrderState.Succeeded:
					{
						return Txt.Get("OutboxOrderState_Succeeded");
					}
				case OutboxOrderState.SucceededInfo:
					{
						return Txt.Get("OutboxOrderState_SucceededInfo");
					}
				case OutboxOrderState.SucceededWarning:
					{
						return Txt.Get("OutboxOrderState_SucceededWarning");
					}
				case OutboxOrderState.Failed:
					{
						return Txt.Get("OutboxOrderState_Failed");
					}
				case OutboxOrderState.Sending:
					{
						return Txt.Get("OutboxOrderState_Sending");
					}
				case OutboxOrderState.Indeterminate:
					{
						return Txt.Get("OutboxOrderState_Indeterminate");
					}
				case OutboxOrderState.Received:
					{
						return Txt.Get("OutboxOrderState_Received");
					}
				case OutboxOrderState.Pending:
					{
						return Txt.Get("OutboxOrderState_Pending");
					}
				case OutboxOrderState.Cancelled:
					{
						return Txt.Get("OutboxOrderState_Cancelled");
					}
				default:
					{
						return null;
					}
			}
		}
	}
}
