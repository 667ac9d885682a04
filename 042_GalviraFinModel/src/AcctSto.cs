/*
 * Models a recurring payment: a flag-based lifecycle state, a time pattern (first date, unit,
 * period length, execution day, final date) and a next scheduled date. Local orders keep that next
 * date in a field that _ResetNextScheduledDate recomputes whenever a pattern field or the state
 * changes; other orders compute it from _Schedule on every read. To send an order to the bank,
 * CanSubmitOrder and ValidateOrder gate it, SubmitOrder posts an outbox order built by
 * CreateOrderXml and moves the state to an Outbox state, and OutboxNotify later moves the state
 * back to Local or Bank from the order's outcome. The binary constructor and WriteBin must read
 * and write the same fields in the same order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using System.Xml;
using System.Xml.XPath;

using Galvira.Swift;
using Galvira.Sepa;
using Galvira.FinTS;

namespace Galvira.FinModel
{
	/// <summary>
	/// Standing order according to SEPA. Also can be used for Dir Deb.
	/// </summary>
	public class AcctSto : Paymt, ISubmitOrder
	{
		public const int MATCHSCORE = 10;

    /// <summary>
    /// Bit flags. Switches mask with AcctStoState.All to pick the lifecycle value (Local, Bank, the
    /// three Outbox states, AutoSto), while Warning, Deleted and Local are also tested bit by bit.
    /// </summary>
    private AcctStoState m_nState;
		/// <summary>
		/// Identifier of the associated outbox order; 0 means none, and OutboxOrder then returns
		/// null.
		/// </summary>
		private int m_nOutboxOID;
		private SwiftDate m_tFirstScheduledDate;
		private AcctStoTimeUnit m_nTimeUnit;
		private int m_nPeriodLen;
		/// <summary>
		/// Coded as described on the ExecDay property: a day of the month or 97–99 for monthly
		/// orders, and 0 or 1–7 for weekly ones.
		/// </summary>
		private int m_nExecDay;
		private SwiftDate m_tFinalScheduledDate;
		/// <summary>
		/// Meaningful only while the Local bit is set; otherwise the binary constructor and
		/// _ResetNextScheduledDate keep it at NullDate, and the NextScheduledDate getter computes a
		/// value instead.
		/// </summary>
		private SwiftDate m_tNextScheduledDate;

    #region Construction and initialization

		/// <summary>
		/// Starts local, monthly, every one month. The first date and execution day are not set
		/// here and no next date is computed, so _Schedule gives no date until the pattern is
		/// filled in through the setters.
		/// </summary>
		public AcctSto(Model aModel, PaymtSchemeType nSchemeType)
      :	base(aModel, nSchemeType)
    {
			m_nState = AcctStoState.Local;
			m_nTimeUnit = AcctStoTimeUnit.Month;
			m_nPeriodLen = 1;
		}

		/// <summary>
		/// Use to instantiate directly in local state
		/// </summary>
		public AcctSto(Acct aAcct, PaymtSchemeType nSchemeType)
			: this(aAcct.Model, nSchemeType)
		{
			// Set through the properties, so whatever the Acct and CurrencyCode setters do also
			// runs here.
			this.Acct = aAcct;
			this.CurrencyCode = aAcct.CurrencyCode;
		}

		/// <summary>
		/// Fills the time pattern from the template: a standing order is copied field by field, a
		/// statement entry supplies the first date, and anything else starts today. The new object
		/// is always Local and has no outbox order, whatever the source's state.
		/// </summary>
		public AcctSto(Model aModel, IPaymtTemplate aPaymtTemplate, PaymtSchemeType nSchemeType)
			: base(aModel, aPaymtTemplate, nSchemeType)
		{
			m_nState  = AcctStoState.Local;

			AcctStmtEntry aAcctStmtEntry = aPaymtTemplate as AcctStmtEntry;
			AcctSto      aAcctSto				= aPaymtTemplate as AcctSto;
			if (aAcctSto != null)
			{
				// Clone existing standing order
				m_tFirstScheduledDate = aAcctSto.m_tFirstScheduledDate;
				m_nTimeUnit						= aAcctSto.m_nTimeUnit;
				m_nPeriodLen					= aAcctSto.m_nPeriodLen;
				m_nExecDay						= aAcctSto.m_nExecDay;
				m_tFinalScheduledDate = aAcctSto.m_tFinalScheduledDate;
				// The clone copies a local source's stored next date, and calculates its own next
				// date when the source keeps none.
				if (aAcctSto.IsLocal)
					this.m_tNextScheduledDate = aAcctSto.m_tNextScheduledDate;
				else
					this._ResetNextScheduledDate();
				// Returning here keeps the copied pattern; the defaults below would overwrite
				// unit, period and execution day.
				return;
			}
			else if (aAcctStmtEntry != null)
			{
				// Derive primary AcctSto parameters from account entry
				m_tFirstScheduledDate = new SwiftDate(aAcctStmtEntry.Date);
			}
			else
			{
				// Initial fallback
				m_tFirstScheduledDate = SwiftDate.Now;
			}

			m_nTimeUnit  = AcctStoTimeUnit.Month;
			m_nPeriodLen = 1;
			// The execution day comes from the first date's day. A first date on the 31st gives
			// 31, which _ScheduleForMonth clamps to 30 in a 30-day month.
			m_nExecDay   = m_tFirstScheduledDate.Day;

			// Called last because _Schedule needs every pattern field; since the state is Local,
			// the result is stored.
			this._ResetNextScheduledDate();
    }

    /// <summary>
    /// From binary storage.
    /// </summary>
    internal AcctSto(Model aModel, Acct aAcct, PersistBinData aBinData)
      :	base(aModel, aAcct, aBinData)
    {
			// This class's fields follow the base class's data in their own chunk and are read in
			// exactly the order WriteBin writes them.
			aBinData.NextChunk();
			m_nState                = (AcctStoState)aBinData.ReadInt32();
			m_nOutboxOID            = aBinData.ReadInt32();
			m_tFirstScheduledDate   = aBinData.ReadSwiftDate();
			m_nTimeUnit             = (AcctStoTimeUnit)aBinData.ReadInt32();
			m_nPeriodLen            = aBinData.ReadInt32();
			m_nExecDay              = aBinData.ReadInt32();
			m_tFinalScheduledDate   = aBinData.ReadSwiftDate();
			m_tNextScheduledDate    = aBinData.ReadSwiftDate();
			// These four slots are read and discarded; WriteBin writes fixed values into them so
			// that the layout stays the same.
			_ = aBinData.ReadInt32();
			_ = aBinData.ReadBool();
			_ = aBinData.ReadInt32();
			_ = aBinData.ReadDateTime();

      // A stored next date is used only for local orders, so it is cleared for any other state.
      if (!m_nState.HasFlag(AcctStoState.Local))
          m_tNextScheduledDate = SwiftDate.NullDate;
    }

    #endregion Construction and initialization
    
    #region Internal methods

		/// <summary>
		/// Write this object to binary storage.
		/// </summary>
		internal override void WriteBin(PersistBinData aBinData)
		{
			// The base class data goes first, then NextChunk, then the fields in the order the
			// binary constructor reads them.
			base.WriteBin(aBinData);

			aBinData.NextChunk();
			aBinData.WriteInt32((int)m_nState);
			aBinData.WriteInt32(m_nOutboxOID);
			aBinData.WriteSwiftDate(m_tFirstScheduledDate);
			aBinData.WriteInt32((int)m_nTimeUnit);
			aBinData.WriteInt32(m_nPeriodLen);
			aBinData.WriteInt32(m_nExecDay);
			aBinData.WriteSwiftDate(m_tFinalScheduledDate);
			aBinData.WriteSwiftDate(m_tNextScheduledDate);
			aBinData.WriteInt32(0);
			aBinData.WriteBool(false);
			aBinData.WriteInt32(0);
			aBinData.WriteDateTime(DateTime.MinValue);
		}

		/// <summary>
		/// At HBCI synch, import order data from bank.
		/// </summary>
		internal void ImportFinStoDetails(FinStoDetails aDetails)
		{
			// Replaces the whole time pattern with the bank's values. A unit other than month or
			// week becomes Null, which _ValidateSchedule rejects, so _Schedule then gives no date.
			// The stored next date is not recomputed here.
			m_tFirstScheduledDate = aDetails.ExecuteFirstTimeOn;
			switch (aDetails.TimeUnit)
			{
				case FinStoTimeUnit.Month : m_nTimeUnit = AcctStoTimeUnit.Month; break;
				case FinStoTimeUnit.Week  : m_nTimeUnit = AcctStoTimeUnit.Week; break;
				default : m_nTimeUnit = AcctStoTimeUnit.Null; break;
			}
			m_nPeriodLen = aDetails.PeriodLen;
			m_nExecDay = aDetails.ExecDay;
			m_tFinalScheduledDate = aDetails.LastScheduledDate;

      SetDirty(true);
    }

    #endregion Internal methods

    #region Public properties
    #region Paymt properties

    public override bool IsLocal
    {
			// True whenever the Local bit is set, also in combinations such as Local with Warning.
			get { return (m_nState & AcctStoState.Local) != 0; }
		}

		/// <summary>
		/// This AcctSto was created in this installation of FinTopia and has not yet
		/// been replicated to the bank.
		/// </summary>
    public bool IsEditable
    {
			get { return (m_nState & AcctStoState.Editable) != 0; }
    }

		public bool IsBank
    {
			get { return (m_nState & AcctStoState.Bank) != 0; }
    }

		public override PaymtType Type
		{
      get { return this.Debit ? PaymtType.StandingExpense : PaymtType.StandingIncome; }
		}

    public override bool IsEmphasized
    {
			get { return this.IsNotified; }
    }

		/// <summary>
		/// If account orders doc setting is such that the order should be
		/// notified in the document, this will return true. If true,
		/// NextScheduledDate gives the date to be notified.
		/// </summary>
		public bool IsDue(SwiftDate tDate)
		{
      // Inclusive comparison. A deleted order, or one whose pattern gives no further date, is
      // never due.
      if (this.IsDeleted || this.NextScheduledDate.IsNull)
				return false;
      return NextScheduledDate <= tDate;
    }

		/// <summary>
		/// True if this order should be notified in the acct orders doc
		/// according to settings there.
		/// </summary>
		public bool IsNotified
		{
			get
			{
				// Only local orders are notified, because bank orders run at the bank.
				if (!this.IsLocal)
					return false;
				if (this.IsDeleted || this.NextScheduledDate.IsNull)
					return false;
				SwiftDate tReference;
				// SEPA credit transfers and both direct debit schemes use the reference date from
				// AcctOrdersNotification. All other schemes, including instant credit transfer,
				// compare against the current date.
				switch (this.SchemeType)
				{
					case PaymtSchemeType.SepaCreditTransfer :
					case PaymtSchemeType.SepaDirectDebitCore:
					case PaymtSchemeType.SepaDirectDebitB2B :
						tReference = AcctOrdersNotification.GetNotifyScheduledDate();
						break;
						
					default:
						tReference = SwiftDate.Now;
						break;
				}
				return this.NextScheduledDate <= tReference;
			}
		}

		public override bool IsGhost
    {
			get { return (m_nState & AcctStoState.AutoSto) != 0; }
    }

		public bool IsDeleted
    {
			get { return (m_nState & AcctStoState.Deleted) != 0; }
    }

    public override string Caption
    {
      get 
      {
				// Auto-detected orders come first, then the two user schemes, then the text of the
				// derived order type, marked as prepared while the order is still local.
				if (m_nState.HasFlag(AcctStoState.AutoSto))
					return Txt.Get("AcctSto_AutoSto");
				switch (this.SchemeType)
				{
					case PaymtSchemeType.UserExpense:
						return Txt.Get("AcctSto_StoLocalDebit");
					case PaymtSchemeType.UserIncome:
						return Txt.Get("AcctSto_StoLocalCredit");
				}
				string sCaption = null;
				OutboxOrderType nOrderType = this.DeriveOrderType();
				if (nOrderType != OutboxOrderType.None)
				{
					sCaption = OutboxOrderTypeConverter.GetOrderTypeText(nOrderType);
					if (this.IsLocal)
						sCaption += " (" + Txt.Get("AcctSto_Prepared") + ")";
				}
				else
				{
					sCaption = Txt.Get("AcctSto_StoBank");
        }
				return sCaption;
			}
    }

    public override string IconName
    {
			get
      {
				// The user schemes and auto-detected orders use the plain payment icon. Local
				// orders use the credit or debit standing order icons, and bank orders use
				// DirDebSto when not a debit and RemittSto when a debit.
				if ((this.SchemeType == PaymtSchemeType.UserExpense)
				 || (this.SchemeType == PaymtSchemeType.UserIncome))
					return "Paymt";
				if (m_nState.HasFlag(AcctStoState.AutoSto))
					return "Paymt";
				bool fDebit = this.Debit;
				if (this.IsLocal)
				{
					if (!fDebit)
						return "PaymtCreditSto";
					return "PaymtDebitSto";
				}
				if (!fDebit)
					return "DirDebSto";
				return "RemittSto";
			}
			// The getter ignores the value stored through this setter.
			set { base.IconName = value; }
    }

		public override ModelIconOverlay IconOverlay
    {
			get 
			{
				ModelIconOverlay nOverlay = ModelIconOverlay.None;
				// The Warning bit is read from the unmasked state.
				bool fWarning = (m_nState & AcctStoState.Warning) != 0;

				switch (this.m_nState & AcctStoState.All)
				{
					// A plain local order also shows a warning when it could be submitted but
					// ValidateOrder returns an error.
					case AcctStoState.Local :
						// Test validation, CanSave and CanSubmit
						OutboxOrderType nOrderType = this.DeriveOrderType();
						if ((nOrderType != OutboxOrderType.None)
							&& this.CanSubmitOrder(nOrderType)
							&& (this.ValidateOrder(nOrderType) != null)
						 )
							fWarning = true;
						break;

					case AcctStoState.OutboxSetupSto:
					case AcctStoState.OutboxModifySto:
					case AcctStoState.OutboxCancelSto:
						// In all cases, we can't be sure that this records syncs with the bank's version
						nOverlay = ModelIconOverlay.Sync;
						break;
					
					// This combined state gets no overlay unless the Warning bit is set.
					case AcctStoState.Local | AcctStoState.OutboxSetupSto:
						break;
				}

				if (fWarning)
					nOverlay = ModelIconOverlay.Warning;

				return nOverlay;
			}
		}

		public override string IconText
    {
      get
      {
        string sText = this.Caption;

				OutboxOrder aOrder = this.OutboxOrder;
				OutboxOrderType nOrderType = this.DeriveOrderType();

				// Requires exactly Local plus Warning, the state OutboxNotify sets after a failed
				// setup, and shows the bank's response texts from the order it kept.
				if ((m_nState == (AcctStoState.Local | AcctStoState.Warning)) && (aOrder != null))
					sText = sText + Environment.NewLine + string.Join(Environment.NewLine, aOrder.ResponseTexts);

				// Validation errors are shown only for order types the order can currently be
				// submitted as.
				if (this.CanSubmitOrder(nOrderType))
				{
					string sError = this.ValidateOrder(nOrderType);
					if (sError != null)
						sText = sText + Environment.NewLine + sError;
				}
        
        return sText;
      }
    }
    #endregion Paymt properties

    #region AcctSto properties (high-level state)

		public AcctStoState State
    {
			get { return m_nState; }
			// Every real change recomputes the stored next date, because whether it is stored
			// depends on the Local bit.
			set 
			{
				if (value != m_nState)
				{
					m_nState = value;
					this._ResetNextScheduledDate();
					this.SetDirty(true);
				}
			}
    }

		public string StateIconName
    {
			get
      {
				if ((this.SchemeType == PaymtSchemeType.UserExpense)
				 || (this.SchemeType == PaymtSchemeType.UserIncome))
					return null;
				ModelIconOverlay nOverlay = ModelIconOverlay.Info;
				// States not listed in the switch, such as combined states, keep the Info overlay.
				switch (m_nState & AcctStoState.All)
				{
					case AcctStoState.Local :
						// For a local warning, the overlay of the associated outbox order is used
						// when one is found, and a plain warning otherwise.
						if (m_nState.HasFlag(AcctStoState.Warning))
						{
							OutboxOrder aOrder = this.OutboxOrder;
							if (aOrder != null)
								nOverlay = aOrder.IconOverlay;
							else
								nOverlay = ModelIconOverlay.Warning;
						}
						break;

					case AcctStoState.OutboxSetupSto :
					case AcctStoState.OutboxModifySto :
					case AcctStoState.OutboxCancelSto :
						// In all cases, we can't be sure that this records syncs with the bank's version
						nOverlay = ModelIconOverlay.Sync;
						break;

					case AcctStoState.Bank :
						nOverlay = ModelIconOverlay.Success;
						break;

					case AcctStoState.AutoSto :
						// No icon
						nOverlay = ModelIconOverlay.None;
						break;
				}
				return nOverlay.GetStatusIconName();
			}
		}

		public string StateDescription
    {
      get
      {
				if ((this.SchemeType == PaymtSchemeType.UserExpense)
				 || (this.SchemeType == PaymtSchemeType.UserIncome))
					return null;
				string sDescription = m_nState.GetDescription();

				// Exact match only: local with a warning gets either a generic warning text or the
				// outbox order's response lines.
				if (m_nState == (AcctStoState.Local | AcctStoState.Warning))
				{
					OutboxOrder aOrder = this.OutboxOrder;
					if (aOrder == null)
						sDescription = sDescription + " " + Txt.Get("AcctSto_StateDescriptionWarning");
					else
						sDescription = sDescription + Environment.NewLine + string.Join(Environment.NewLine, aOrder.ResponseTexts);
				}

				return sDescription;
      }
    }

    #region AcctSto support for automatic standing order detection.

		/// <summary>
		/// Only acts on auto-detected orders. The order becomes an ordinary local order, and the
		/// State setter computes its next date.
		/// </summary>
		public void AcceptAutoSto()
		{
			if ((m_nState & AcctStoState.AutoSto) == 0)
				return;
			this.State = AcctStoState.Local;
		}

		public void RejectAutoSto()
		{
			if ((m_nState & AcctStoState.AutoSto) == 0)
				return;
			// AutoSto is kept and Deleted is added. Deleted excludes the order from search,
			// matching, IsDue and IsNotified.
			this.State = AcctStoState.AutoSto | AcctStoState.Deleted;
		}

    #endregion AcctSto support for automatic standing order detection.

		public override bool MatchSearchText(string sSearch)
		{
			if (this.IsDeleted)
				return false;

			return base.MatchSearchText(sSearch);
		}
    #endregion AcctSto properties (high-level state)

    #region AcctPaymt outbox property

		/// <summary>
		/// Returns only setup order types. Auto-detected orders and schemes not listed, such as the
		/// two user schemes, give None.
		/// </summary>
		public override OutboxOrderType DeriveOrderType()
		{
			if ((m_nState & AcctStoState.AutoSto) != 0)
				return OutboxOrderType.None;

			OutboxOrderType nOrderType = OutboxOrderType.None;
			switch (this.SchemeType)
			{
				case PaymtSchemeType.SepaCreditTransfer :
					nOrderType = OutboxOrderType.SepaSetupStandingOrder;
					break;

				case PaymtSchemeType.SepaInstantCreditTransfer :
					nOrderType = OutboxOrderType.SepaSetupStandingInstPaymt;
					break;

				case PaymtSchemeType.SepaDirectDebitCore :
					nOrderType = OutboxOrderType.SepaSetupStandingDirDeb;
					break;

				case PaymtSchemeType.SepaDirectDebitB2B :
					nOrderType = OutboxOrderType.SepaSetupStandingDirDebB2B;
					break;

			}
			return nOrderType;
		}

		/// <summary>
		/// Ordinal of most recent associaed outbox order.
		/// </summary>
		// Backing value would be more appropriately stored in the outbox order itself,
		// but in normal scenarios, there wouldd be very few entries with nonzero values
		// in the outbox. And we want fast Model.FindAcctPaymtByOutboxOID.
		public int OutboxOID
		{
			get { return m_nOutboxOID; }
			set
			{
				if (value != m_nOutboxOID)
				{
					m_nOutboxOID = value;
					// Unlike the schedule setters, this marks the object dirty with false.
					this.SetDirty(false);
				}
			}
		}

		/// <summary>
		/// Zero this out.
		/// Special case for clearing an AcctSto previously assocuated with a
		/// device-local order,  without implying that the order has come up OK.
		/// </summary>
		internal void InternalClearOutboxOID()
		{
			// Assigns the field directly, so SetDirty is not called.
			m_nOutboxOID = 0;
		}

		/// <summary>
		/// Outbox order most recently associated with this object.
		/// </summary>
		public OutboxOrder OutboxOrder
		{
			get
			{
				// Null when no order is associated or the model has no outbox; FindOrder can also
				// miss, which RepairOutboxState handles on load.
				if (m_nOutboxOID == 0)
					return null;
				return this.Model.Outbox?.FindOrder(m_nOutboxOID);
			}
		}
    #endregion AcctSto properties

    #region AcctSto properties (time pattern)

    /// <summary>
    /// Scheduled date for first payment.
    /// </summary>
		public SwiftDate FirstScheduledDate
    {
      get { return m_tFirstScheduledDate; }
			// Like the other pattern setters, this does nothing on an equal value; otherwise it
			// recomputes the next date and marks the object dirty.
			set
      {
        if (value != m_tFirstScheduledDate)
        {
          m_tFirstScheduledDate = value;
					this._ResetNextScheduledDate();
					this.SetDirty(true);
        }
      }
    }

    /// <summary>
    /// Basic time unit for recurring standing order. Month or Week.
    /// </summary>
		public AcctStoTimeUnit TimeUnit
    {
      get { return m_nTimeUnit; }
			set
      {
        if (value != m_nTimeUnit)
        {
          m_nTimeUnit = value;
					this._ResetNextScheduledDate();
					this.SetDirty(true);
        }
      }
    }

    /// <summary>
    /// Length of cycle for standing order in time units.
    /// </summary>
		public int PeriodLen
    {
      get { return m_nPeriodLen; }
			set
      {
        if (value != m_nPeriodLen)
        {
          m_nPeriodLen = value;
					this._ResetNextScheduledDate();
					this.SetDirty(true);
        }
      }
    }

		/// <summary>
		/// Converts the period into months for MonthlyValue. Weekly example: period 2 gives
		/// 2*7*12/365.25 ≈ 0.46 months. Execution day 0 (daily) gives 12/365.25 ≈ 0.033. A Null
		/// unit gives 0.
		/// </summary>
		public double PeriodMonths
    {
			get
			{
				double dResult = 0;
				switch (m_nTimeUnit)
				{
					case AcctStoTimeUnit.Month:		dResult = m_nPeriodLen; break;
					case AcctStoTimeUnit.Week:
						if (m_nExecDay == 0)
							dResult = 12 / 365.25; // Standing order will execute daily
						else
							dResult = (m_nPeriodLen * 7 * 12) / 365.25;
						break;
				}
				return dResult;
			}
		}

		public string FreqString
    {
			// The unit's underlying value is used as a character code, the same one CreateOrderXml
			// writes into TimeUnit.
			get { return Util.GetPeriodDescription((char)m_nTimeUnit, m_nPeriodLen); }
    }

		public string FreqShortString
    {
			get { return Util.GetPeriodShortString((char)m_nTimeUnit, m_nPeriodLen); }
		}
		
		/// <summary>
		/// Example: 300 every 3 months gives 100 a month. A zero period gives 0 instead of a
		/// division by zero.
		/// </summary>
		public decimal MonthlyValue
		{
			get
			{
				double dPeriodMonths = this.PeriodMonths;
				if (dPeriodMonths != 0)
					return this.DecValue / (decimal)dPeriodMonths;
				return 0;
			}
		}

		public decimal MonthlyValueInCurrency(string sCurrencyCode)
		{
			if (sCurrencyCode == this.CurrencyCode)
				return MonthlyValue;
			// Converted with the model's exchange rates only when the currency differs.
			return this.Model.ExchangeRates.Convert(this.CurrencyCode, sCurrencyCode, MonthlyValue);
		}

		/// <summary>
		/// - If SchedulingUnit = month:
		///   - 1 to 31 execute on that day of month,
		///     where if that day does not exist, the last day of month is used.
		///   - 97 "ultimo minus 2" = the scheduled date is 2 days before the last day of the month.
		///   - 98 "ultimo minus 1" = the scheduled date is 1 day before the last day of the month.
		///   - 99 "ultimo" = the scheduled date is the last day of the month.
		/// - If SchedulingUnit = week -> = 0:
		///   - 0 execute daily,
		///   - 1-7 execute on that day of week with monday = 1
		/// </summary>
		/// <remarks>
		/// Actually, in the German banking world, "Ultimo" means "last bank business day of the month."
		/// If ultimo falls on a Saturday, for example, recurring payments will be executed
		/// on the Friday, not on the Monday, and bank batch processing works backwards day by day.
		/// </remarks>
		public int ExecDay
    {
      get { return m_nExecDay; }
			set
      {
        if (value != m_nExecDay)
        {
          m_nExecDay = value;
					this._ResetNextScheduledDate();
					this.SetDirty(true);
        }
      }
    }

		public string ExecDayString
    {
			get { return GetExecDayString(m_nTimeUnit, m_nExecDay); }
    }

		/// <summary>
		/// Returns null for daily weekly orders, for an unknown unit and for values outside the
		/// coded ranges, such as month day 40.
		/// </summary>
		public static string GetExecDayString(AcctStoTimeUnit nTimeUnit, int nExecDay)
		{
			switch (nTimeUnit)
			{
				case AcctStoTimeUnit.Month :
					if ((nExecDay >= 1) && (nExecDay <= 31))
						return Txt.Format("AcctSto_MonthDay", nExecDay);
					if (nExecDay == 97)
						return Txt.Get("AcctSto_UltimoMinus2");
					if (nExecDay == 98)
						return Txt.Get("AcctSto_UltimoMinus1");
					if (nExecDay == 99)
						return Txt.Get("AcctSto_Ultimo");
					break;

				case AcctStoTimeUnit.Week :
					if (nExecDay == 0)
						return null;
					if ((nExecDay >= 1) && (nExecDay <= 7))
						return DateTimeFormatInfo.CurrentInfo.DayNames[nExecDay % 7];
					break;
			}
			return null;
		}

		public string ExecDayShortString
		{
			get { return GetExecDayShortString(m_nTimeUnit, m_nExecDay); }
		}

		/// <summary>
		/// Same ranges and weekday mapping as GetExecDayString, with short forms for the table
		/// column.
		/// </summary>
		public static string GetExecDayShortString(AcctStoTimeUnit nTimeUnit, int nExecDay)
		{
			switch (nTimeUnit)
			{
				case AcctStoTimeUnit.Month :
					if ((nExecDay >= 1) && (nExecDay <= 31))
						return nExecDay.ToString() + ".";
					if (nExecDay == 97)
						return "U.-2";
					if (nExecDay == 98)
						return "U.-1";
					if (nExecDay == 99)
						return "Ult.";
					break;

				case AcctStoTimeUnit.Week :
					if (nExecDay == 0)
						return null;
					if ((nExecDay >= 1) && (nExecDay <= 7))
						return DateTimeFormatInfo.CurrentInfo.AbbreviatedDayNames[nExecDay % 7];
					break;
			}
			return null;
		}

    /// <summary>
    /// If standing order ceases on a date,=nonnull date,
    /// SwiftDate.NullDate if it continues indefinitely.
    /// </summary>
		public SwiftDate FinalScheduledDate
    {
      get { return m_tFinalScheduledDate; }
			set
      {
        if (value != m_tFinalScheduledDate)
        {
          m_tFinalScheduledDate = value;
					this._ResetNextScheduledDate();
					this.SetDirty(true);
        }
      }
    }

		public SwiftDate NextScheduledDate
		{
			// Non-local orders compute the date on each read, starting from the day after Today.
			get
			{
				if ((m_nState & AcctStoState.Local) != 0)
					return m_tNextScheduledDate;
				return new SwiftDate(_Schedule(Today.AddDays(1)));
			}
			// Ignored for non-local orders, so BumpSchedule changes nothing for them.
			private set
			{
				if (((m_nState & AcctStoState.Local) != 0) && (value != m_tNextScheduledDate))
				{
					m_tNextScheduledDate = value;
					this.SetDirty(true);
				}
			}
		}

		public override DateTime SortByDate
		{
			get { return NextScheduledDate.ToDateTime(); }
		}
    #endregion AcctSto properties (time pattern)

		public AcctStmtEntryFlag Flag
		{
			get
			{
				// Combined states, such as Local with OutboxSetupSto or with Warning, match no
				// case and end at the final None.
				switch (m_nState & AcctStoState.All)
				{
					case AcctStoState.Local:
					case AcctStoState.Bank:
						return AcctStmtEntryFlag.OK;
					case AcctStoState.OutboxSetupSto:
					case AcctStoState.OutboxModifySto:
					case AcctStoState.OutboxCancelSto:
					case AcctStoState.AutoSto:
						return AcctStmtEntryFlag.None;
				}
				return AcctStmtEntryFlag.None;
			}
		}
    #endregion Public properties

    #region Public methods

		/// <summary>
		/// True if CreatePaymt can be called on this standing order.
		/// </summary>
		public bool CanCreatePaymt()
		{
			// ValidateSepa is called with null, so only its result is used and no error texts are
			// collected.
			if (!this.IsLocal)
				return false;
			if (!this.ValidateSepa(null))
				return false;
			return true;
		}

		/// <summary>
		/// The new payment refers back to this order through OriginatingSto. With fScheduleNow,
		/// only a non-debit gets the next bank business day; a debit keeps the date set by the
		/// AcctPaymt constructor. Otherwise the order's next scheduled date is used, which may be
		/// NullDate.
		/// </summary>
		public AcctPaymt CreatePaymt(bool fScheduleNow)
		{
			AcctPaymt aAcctPaymt = new AcctPaymt(this.Model, this, this.SchemeType);
			aAcctPaymt.UserCategory = UserCategory;
			aAcctPaymt.OriginatingSto = this;
			if (fScheduleNow)
			{
				if (!this.Debit)
				{
					DateTime tExecutionDay = SepaDateUtil.GetNextBankBusinessDay();
					aAcctPaymt.ScheduledDate = new SwiftDate(tExecutionDay);
				}
			}
			else
			{
				aAcctPaymt.ScheduledDate = this.NextScheduledDate;
			}
			return aAcctPaymt;
		}

		#region Outbox / ISubmitOrder methods

		public override XmlDocument CreateOrderXml(OutboxOrderType nOrderType)
		{
			XmlDocument aXmlDoc = base.CreateOrderXml(nOrderType);

			// Every standing order type adds a StandingOrder_Details element, and each field is
			// left out when it is null or zero. This means a daily weekly order sends no ExecDay.
			switch (nOrderType)
			{
				case OutboxOrderType.SepaSetupStandingOrder :
				case OutboxOrderType.SepaCancelStandingOrder :
				case OutboxOrderType.SepaModifyStandingOrder :
				case OutboxOrderType.SepaSetupStandingInstPaymt :
				case OutboxOrderType.SepaCancelStandingInstPaymt :
				case OutboxOrderType.SepaModifyStandingInstPaymt :
				case OutboxOrderType.SepaSetupStandingDirDeb :
				case OutboxOrderType.SepaCancelStandingDirDeb :
				case OutboxOrderType.SepaModifyStandingDirDeb :
				case OutboxOrderType.SepaSetupStandingDirDebB2B :
				case OutboxOrderType.SepaCancelStandingDirDebB2B :
				case OutboxOrderType.SepaModifyStandingDirDebB2B :
          XmlElement aDocElem = aXmlDoc.DocumentElement;
					XmlElement aStoDetails = aXmlDoc.CreateElement("StandingOrder_Details");
					aDocElem.AppendChild(aStoDetails);
					XmlElement aField;
					if (!m_tFirstScheduledDate.IsNull)
					{
						aField = aXmlDoc.CreateElement("Execute_FirstTimeOn");
						SwiftDate tScheduledDate = this.m_tFirstScheduledDate;
						// For modify orders of the credit transfer and core direct debit kinds,
						// the next scheduled date is sent as the first date, unless the model's
						// bank-code test for the account's bank code returns true. The B2B and
						// instant modify types always send the first date.
						if ((nOrderType == OutboxOrderType.SepaModifyStandingOrder)
						 || (nOrderType == OutboxOrderType.SepaModifyStandingDirDeb))
						{
							if (!Model.IsCommerzbankBankCode(this.Acct.BankCode))
								tScheduledDate = this.NextScheduledDate;
						}
						aField.InnerText = tScheduledDate.ToString(SwiftDateFormat.SwiftDateYYYYMMDD);
						aStoDetails.AppendChild(aField);
					}
					if (m_nTimeUnit != AcctStoTimeUnit.Null)
					{
						aField = aXmlDoc.CreateElement("TimeUnit");
						aField.InnerText = ((char)m_nTimeUnit).ToString();
						aStoDetails.AppendChild(aField);
					}
					if (m_nPeriodLen != 0)
					{
						aField = aXmlDoc.CreateElement("PeriodLen");
						aField.InnerText = XmlConvert.ToString(m_nPeriodLen);
						aStoDetails.AppendChild(aField);
					}
					if (m_nExecDay != 0)
					{
						aField = aXmlDoc.CreateElement("ExecDay");
						aField.InnerText = XmlConvert.ToString(m_nExecDay);
						aStoDetails.AppendChild(aField);
					}
					if (!m_tFinalScheduledDate.IsNull)
					{
						aField = aXmlDoc.CreateElement("LastScheduledDate");
						aField.InnerText = m_tFinalScheduledDate.ToString(SwiftDateFormat.SwiftDateYYYYMMDD);
						aStoDetails.AppendChild(aField);
					}
					break;
			}

      return aXmlDoc;
		}

		public string ValidateOrder(OutboxOrderType nOrderType)
		{
			List<string> liErrors = new List<string>();

			switch (nOrderType)
			{
				case OutboxOrderType.SepaModifyStandingOrder :
				case OutboxOrderType.SepaCancelStandingOrder :
				case OutboxOrderType.SepaModifyStandingDirDeb :
				case OutboxOrderType.SepaCancelStandingDirDeb :
				case OutboxOrderType.SepaModifyStandingDirDebB2B :
				case OutboxOrderType.SepaCancelStandingDirDebB2B :
				case OutboxOrderType.SepaModifyStandingInstPaymt :
				case OutboxOrderType.SepaCancelStandingInstPaymt :
					// Modify and cancel refer to an order held at the bank, so they need the plain
					// Bank state and a non-empty OrderID.
					if ((this.m_nState & AcctStoState.All) != AcctStoState.Bank)
						liErrors.Add(Txt.Get("AcctSto_NeedStandingOrder"));
					else if (string.IsNullOrEmpty(this.OrderID))
						liErrors.Add(Txt.Get("AcctSto_NeedOrderID"));
					break;

				case OutboxOrderType.SepaSetupStandingOrder :
				case OutboxOrderType.SepaSetupStandingDirDeb :
				case OutboxOrderType.SepaSetupStandingDirDebB2B :
				case OutboxOrderType.SepaSetupStandingInstPaymt :
					this.ValidateSepa(liErrors);
					break;

				default:
					liErrors.Add(Txt.Get("AcctSto_InvalidOrderType"));
					break;
			}

			// Returns null when there is no error, otherwise all messages joined by newlines.
			if (liErrors.Count > 0)
				return string.Join(Environment.NewLine, liErrors.ToArray());

			return null;
		}

		/// <summary>
		/// Only setup orders can be saved, and only when the order has an account and
		/// ModelOEM.NoAcctStos is off.
		/// </summary>
		public bool CanSaveOrder(OutboxOrderType nOrderType)
		{
			if (this.Acct == null)
				return false;

			if (ModelOEM.NoAcctStos)
				return false;
			
			switch (nOrderType)
			{
				case OutboxOrderType.SepaSetupStandingOrder :
				case OutboxOrderType.SepaSetupStandingInstPaymt :
				case OutboxOrderType.SepaSetupStandingDirDeb :
				case OutboxOrderType.SepaSetupStandingDirDebB2B :
					break;

				default:
					return false;
			}

			return true;

		}

		public void SaveOrder(OutboxOrderType nOrderType)
		{
			// Adds the order to the account's list only while it has no parent, so saving twice
			// does not add it twice.
			if (this.Parent == null)
				this.Acct.Stos.Add(this);
		}

		public bool CanSubmitOrder(OutboxOrderType nOrderType)
		{
			// The order type's scheme must equal this order's scheme, so a direct debit cannot be
			// sent as a credit transfer order.
			PaymtSchemeType nSchemeType = OutboxOrderTypeConverter.GetPaymtSchemeType(nOrderType);
			if (this.SchemeType != nSchemeType)
				return false;

			if (this.Acct == null)
				return false;

			if (!this.Acct.SupportsOrder(nOrderType))
				return false;

			switch (nOrderType)
			{
				case OutboxOrderType.SepaSetupStandingOrder :
				case OutboxOrderType.SepaSetupStandingDirDeb :
				case OutboxOrderType.SepaSetupStandingDirDebB2B :
				case OutboxOrderType.SepaSetupStandingInstPaymt :
					// Setup needs the Local bit; modify and cancel need exactly the Bank state.
					if (!this.IsLocal)
						return false;
					break;
				
				case OutboxOrderType.SepaModifyStandingOrder :
				case OutboxOrderType.SepaCancelStandingOrder :
				case OutboxOrderType.SepaModifyStandingDirDeb :
				case OutboxOrderType.SepaCancelStandingDirDeb :
				case OutboxOrderType.SepaModifyStandingDirDebB2B :
				case OutboxOrderType.SepaCancelStandingDirDebB2B :
				case OutboxOrderType.SepaModifyStandingInstPaymt :
				case OutboxOrderType.SepaCancelStandingInstPaymt :
          if ((this.m_nState & AcctStoState.All) != AcctStoState.Bank)
						return false;
					break;

				default:
          return false;
			}

      return true;
		}

		/// <summary>
		/// Steps in order: store the order in the account's list, open an update, create and post
		/// the outbox order, then set the matching Outbox state and remember the order's OID.
		/// Setting State also recomputes the stored next date for the new state.
		/// </summary>
		public OutboxOrder SubmitOrder(Outbox aOutbox, OutboxOrderType nOrderType)
		{
			// Insert into the account's standing orders
			if (this.Acct.Stos != null)
				this.SaveOrder(nOrderType);
			
			this.BeginUpdate();

			OutboxOrder aOutboxOrder = this.CreateOrder(nOrderType);
			this.Model.Outbox.PostOrder(aOutboxOrder);

			switch (nOrderType)
			{
				case OutboxOrderType.SepaSetupStandingOrder :
				case OutboxOrderType.SepaSetupStandingDirDeb :
				case OutboxOrderType.SepaSetupStandingDirDebB2B :
				case OutboxOrderType.SepaSetupStandingInstPaymt :
					this.State = AcctStoState.OutboxSetupSto;
					this.OutboxOID = aOutboxOrder.OID;
					break;

				case OutboxOrderType.SepaModifyStandingOrder :
				case OutboxOrderType.SepaModifyStandingDirDeb :
				case OutboxOrderType.SepaModifyStandingDirDebB2B :
				case OutboxOrderType.SepaModifyStandingInstPaymt :
					this.State = AcctStoState.OutboxModifySto;
					this.OutboxOID = aOutboxOrder.OID;
					break;

				case OutboxOrderType.SepaCancelStandingOrder :
				case OutboxOrderType.SepaCancelStandingDirDeb :
				case OutboxOrderType.SepaCancelStandingDirDebB2B :
				case OutboxOrderType.SepaCancelStandingInstPaymt :
					this.State = AcctStoState.OutboxCancelSto;
					this.OutboxOID = aOutboxOrder.OID;
					break;
			}

			this.EndUpdate();

			return aOutboxOrder;
		}

		/// <summary>
		/// This object is associated with the given order, which has changed status.
		/// Notify ourselves of the new status.
		/// </summary>
		public void OutboxNotify(OutboxOrder aOrder)
		{
			this.BeginUpdate();

			// The lifecycle value is captured before any change, so each case below acts on the
			// state held when the notification came.
			AcctStoState nState = this.m_nState & AcctStoState.All;

			switch (aOrder.State)
			{
				case OutboxOrderState.Active :
					this.State &= ~AcctStoState.Warning;
					break;

				// While the order is being sent, a Warning marks that the result is not yet known.
				case OutboxOrderState.Sending :
					switch (nState)
					{
						case AcctStoState.OutboxSetupSto :
						case AcctStoState.OutboxModifySto :
						case AcctStoState.OutboxCancelSto :
							this.State |= AcctStoState.Warning;
							break;
					}
					break;

				// A failed or indeterminate order returns to the state before submission with a
				// Warning. The OID is kept, so the order's response texts can still be shown.
				case OutboxOrderState.Failed :
				case OutboxOrderState.Indeterminate :
					switch (nState)
					{
						case AcctStoState.OutboxSetupSto :
							this.State = AcctStoState.Local | AcctStoState.Warning;
							break;
						case AcctStoState.OutboxModifySto :
							this.State = AcctStoState.Bank | AcctStoState.Warning;
							break;
						case AcctStoState.OutboxCancelSto :
							this.State = AcctStoState.Bank | AcctStoState.Warning;
							break;
					}
					break;

				// A deleted or cancelled order is final: the link is dropped and the previous
				// state returns without a warning.
				case OutboxOrderState.Deleted :
				case OutboxOrderState.Cancelled :
					// Definite
					this.OutboxOID = 0;
					switch (nState)
					{
						case AcctStoState.OutboxSetupSto :
							this.State = AcctStoState.Local;
							break;
						case AcctStoState.OutboxModifySto :
						case AcctStoState.OutboxCancelSto :
							this.State = AcctStoState.Bank;
							break;
					}
					break;

				// On success, a setup takes the bank's order ID and becomes Bank, and a modify
				// takes the new ID. A cancel drops the ID and turns the record back into a local
				// order.
				case OutboxOrderState.Succeeded :
				case OutboxOrderState.SucceededInfo :
				case OutboxOrderState.SucceededWarning :
				case OutboxOrderState.Received :
				case OutboxOrderState.Pending :
					// Definite
					switch (nState)
					{
						case AcctStoState.OutboxSetupSto :
							this.OrderID = aOrder.OrderID;
							this.State = AcctStoState.Bank;
							break;
						case AcctStoState.OutboxModifySto :
							this.OutboxOID = 0;
							this.OrderID = aOrder.OrderID;
							this.State = AcctStoState.Bank;
							break;
						case AcctStoState.OutboxCancelSto :
							this.OutboxOID = 0;
							this.OrderID = null;
							this.State = AcctStoState.Local;
							break;
					}
					break;
			}

			this.EndUpdate();
		}

		/// <summary>
		/// Called on load to fix up outbox state.
		/// </summary>
		internal void RepairOutboxState()
		{
			// Without an outbox, OutboxOrder would always be null and every link would be dropped,
			// so nothing is repaired.
			if (this.Model.Outbox == null)
				return;

			this.BeginUpdate();

			OutboxOrder aOrder = this.OutboxOrder;
			// A link to an order that no longer exists is dropped first, so that the state check
			// below covers it.
			if ((m_nOutboxOID != 0) && (aOrder == null))
			{
				this.OutboxOID = 0;
			}

			if (m_nOutboxOID == 0)
			{
				switch (m_nState & AcctStoState.All)
				{
					case AcctStoState.OutboxSetupSto :
						this.State = AcctStoState.Local;
						break;
					case AcctStoState.OutboxModifySto :
					case AcctStoState.OutboxCancelSto :
						this.State = AcctStoState.Bank;
						break;
				}
			}

			this.EndUpdate();
		}

		#endregion Outbox methods

		/// <summary>
		/// Moves the next date past the current occurrence by scheduling from 15 days ahead for
		/// monthly orders or 3 days ahead for weekly ones. Example: monthly on the 1st, today the
		/// 10th: the earliest date is the 25th, so the next date becomes the 1st of the next month.
		/// </summary>
		public void BumpSchedule()
		{
			if (!this.IsLocal)
				return;
			if (!this._ValidateSchedule())
				return;

			DateTime tBumpDate = DateTime.Today;
			switch (m_nTimeUnit)
			{
				case AcctStoTimeUnit.Month:
					tBumpDate = tBumpDate.AddDays(15);
					break;
				case AcctStoTimeUnit.Week:
					tBumpDate = tBumpDate.AddDays(3);
					break;
			}
			this.NextScheduledDate = new SwiftDate(this._Schedule(tBumpDate));
		}

		public (DateTime Lo, DateTime Hi) GetBookingDateWindow(DateTime tScheduledDate)
		{
			// With no scheduled date, the window is inverted (Lo after Hi), so no booking date can
			// fall inside it.
			if (tScheduledDate == DateTime.MinValue)
				return (DateTime.MaxValue, DateTime.MinValue);
			
			// Half-width in days: 7 for monthly orders, 3 for weekly ones, 1 for anything else,
			// applied on both sides of the scheduled date.
			int nWindowDays = 1;
			switch (m_nTimeUnit)
			{
				case AcctStoTimeUnit.Month : nWindowDays = 7; break;
				case AcctStoTimeUnit.Week  : nWindowDays = 3; break;
			}

			return (tScheduledDate.AddDays(-nWindowDays), tScheduledDate.AddDays(nWindowDays));
		}

		/// <summary>
		/// Compute matching score with arbitrary Paymt object.
		/// Deleted standing orders never match.
		/// </summary>
		public override int Match(Paymt aPaymt)
		{
			if (this.IsDeleted)
				return 0;
			return base.Match(aPaymt);
		}
    #endregion Public methods

    #region AcctSto visualization docs support

    public override object GetTableValue(string sColumnTag)
    {
      object oValue = null;

			switch (sColumnTag)
			{
				case "PaymtScheme":
					oValue = this.Caption;
					break;
				// Falls back to the frequency alone when the execution day has no text, as for
				// daily orders.
				case "ScheduleDetails":
					string sFreq = this.FreqString;
					string sExecDay = this.ExecDayString;
					if (sExecDay == null)
						oValue = sFreq;
					else
						oValue = Txt.Format("AcctSto_Schedule", sFreq, sExecDay);
					break;
				case "ScheduleExecDay":
					oValue = this.ExecDay;
					break;
				case "ScheduleFreq":
					oValue = this.FreqShortString;
					break;
				// A NullDate final or next date becomes null rather than a DateTime.
				case "LastDate":
          oValue = this.FinalScheduledDate.IsNull ? null : (object)this.FinalScheduledDate.ToDateTime();
					break;
        case "ScheduledDate":
          SwiftDate tNextScheduledDate = this.NextScheduledDate;
          oValue = tNextScheduledDate.IsNull ? null : (object)tNextScheduledDate.ToDateTime();
          break;
        case "MonthlyValue":
          oValue = this.MonthlyValue;
          break;
				default:
					oValue = base.GetTableValue(sColumnTag);
					break;
			}

			return oValue;
    }

    public override string FormatTableValue(TableColumnInfo tci, object aValue)
    {
			string sText = String.Empty;

			switch (tci.Tag)
			{
				// The value is the int that GetTableValue returns for this column, formatted with
				// the order's current time unit.
				case "ScheduleExecDay":
					if (aValue != null)
						sText = AcctSto.GetExecDayShortString(m_nTimeUnit, (int)aValue);
					break;
				case "ScheduledDate":
				case "Date":
					// A null value or DateTime.MinValue shows the expired text instead of a date.
					DateTime tDate = (aValue == null) ? DateTime.MinValue : (DateTime)aValue;
					if (tDate == DateTime.MinValue)
					{
						sText = Txt.Get("AcctSto_Expired");
					}
					else
					{
						sText = base.FormatTableValue(tci, aValue);
					}
					break;
				default:
					sText = base.FormatTableValue(tci, aValue);
					break;
			}

			return sText;
    }

    /// <summary>
    /// Produce a human-readable "document" on this AcctSto suitable for printing/emailing
    /// </summary>
    public override ModelDocument CreateReport(string sAspectName = null)
    {
      // The base report is built with a null aspect. The next date line is left out when there is
      // none, and an open-ended order shows an empty last date.
      ModelDocument doc = base.CreateReport(null);
			
			// Schedule section
			doc.AddSubHeader(Txt.Get("AcctSto_ReportScheduleSubHeader"));
			doc.AddDictionaryEntry(Txt.Get("AcctSto_ReportScheduleFreqLabel"), this.FreqString);
      SwiftDate tNextScheduledDate = this.NextScheduledDate;
      if (!tNextScheduledDate.IsNull)
        doc.AddDictionaryEntry(Txt.Get("AcctSto_ReportScheduleNextDateLabel"), tNextScheduledDate.ToDateTime().ToShortDateString());
			doc.AddDictionaryEntry(Txt.Get("AcctSto_ReportScheduleExecDayLabel"), this.ExecDayString);
			string sLastDate = m_tFinalScheduledDate.IsNull ? String.Empty : m_tFinalScheduledDate.ToDateTime().ToShortDateString();
			doc.AddDictionaryEntry(Txt.Get("AcctSto_ReportScheduleLastDateLabel"), sLastDate);

			return doc;
    }

		#endregion AcctSto visualization docs support

		#region Object methods

		/// <summary>
		/// Returns the first occurrence on or after tEarliestDate, or DateTime.MinValue when the
		/// pattern is invalid or has ended. An earliest date up to the first scheduled date returns
		/// the first date itself, even if its day does not match the execution day.
		/// </summary>
		private DateTime _Schedule(DateTime tEarliestDate)
		{
			if (!this._ValidateSchedule())
				return DateTime.MinValue;

			DateTime tDate = DateTime.MinValue;
			DateTime tFirstScheduledDate = m_tFirstScheduledDate.ToDateTime();
			DateTime tFinalScheduledDate = m_tFinalScheduledDate.ToDateTime();

			if (tFirstScheduledDate != DateTime.MinValue)
			{
				if (tEarliestDate <= tFirstScheduledDate)
					return tFirstScheduledDate;
			}

			if (tFinalScheduledDate != DateTime.MinValue)
			{
				if (tEarliestDate > tFinalScheduledDate)
					return DateTime.MinValue;
			}

			switch (m_nTimeUnit)
			{
				case AcctStoTimeUnit.Month :
					int nScheduleYear = tFirstScheduledDate.Year;
					int nScheduleMonth = tFirstScheduledDate.Month;
					// Steps from the first date's month by PeriodLen months. Example: first in
					// month 1, period 3, execution day 99, earliest mid month 5: the 31st of month
					// 1 and the 30th of month 4 are too early, so the 31st of month 7 is returned.
					tDate = _ScheduleForMonth(nScheduleYear, nScheduleMonth, m_nExecDay);
					while (tDate < tEarliestDate)
					{
            nScheduleMonth += m_nPeriodLen;
						// One subtraction is enough because _ValidateSchedule rejects periods
						// above 12.
						if (nScheduleMonth > 12)
						{
							nScheduleYear += 1;
							nScheduleMonth -= 12;
						}
						tDate = _ScheduleForMonth(nScheduleYear, nScheduleMonth, m_nExecDay);
          }
					break;

				case AcctStoTimeUnit.Week :
					if (m_nExecDay == 0)
					{
						// Schedule every day
						tDate = tEarliestDate;
					}
					else
					{
						// Maps 7 to Sunday and 1–6 to Monday–Saturday. PeriodLen and the first
						// date's weekday are not used in this branch; the result is the first day
						// on or after tEarliestDate with that weekday.
						DayOfWeek nDayOfWeek = (DayOfWeek)(m_nExecDay % 7);
						tDate = tEarliestDate;
						while (tDate.DayOfWeek != nDayOfWeek)
							tDate = tDate.AddDays(1);
					}
					break;
			}

			// Checked again after stepping, since the found date can pass the final date even when
			// the earliest date does not.
			if (tFinalScheduledDate != DateTime.MinValue)
			{
				if (tDate > tFinalScheduledDate)
					return DateTime.MinValue;
			}

			return tDate;
		}

		private void _ResetNextScheduledDate()
		{
			if ((m_nState & AcctStoState.Local) != 0)
			{
				// Local orders schedule from today inclusive, while the getter for non-local
				// orders starts from tomorrow.
				m_tNextScheduledDate = new SwiftDate(this._Schedule(DateTime.Today));
			}
			else
			{
				m_tNextScheduledDate = SwiftDate.NullDate;
			}
		}

    /// <summary>
    /// Rejects a missing first date, and a final date before the first date. For monthly orders it
    /// rejects period 0 or above 12 and execution day 0 or 32–96; for weekly orders, period 0 or
    /// above 52 and execution day above 7; any other unit is rejected.
    /// </summary>
    private bool _ValidateSchedule()
    {
			if (m_tFirstScheduledDate.IsNull)
				return false;

			switch (m_nTimeUnit)
			{
				case AcctStoTimeUnit.Month :
					if ((m_nPeriodLen == 0) || (m_nPeriodLen > 12))
						return false;
					if ((m_nExecDay == 0) || ((m_nExecDay > 31) && (m_nExecDay < 97)))
						return false;
					break;

				case AcctStoTimeUnit.Week :
					if ((m_nPeriodLen == 0) || (m_nPeriodLen > 52))
						return false;
					if (m_nExecDay > 7)
						return false;
					break;

				default:
					return false;
			}

			if (!m_tFinalScheduledDate.IsNull)
			{
				if (m_tFinalScheduledDate < m_tFirstScheduledDate)
					return false;
			}

      return true;
		}

		/// <summary>
		/// Codes above 31 count back from the month's end: 97, 98 and 99 give the last day minus 2,
		/// minus 1 and the last day, so 97 in a 28-day month gives the 26th. Days 1–31 past the
		/// month's end are clamped, so 31 in a 30-day month gives the 30th.
		/// </summary>
		private static DateTime _ScheduleForMonth(int nYear, int nMonth, int nExecDay)
		{
			int nDaysInMonth = DateTime.DaysInMonth(nYear, nMonth);
			if (nExecDay > 31)
				nExecDay = nDaysInMonth - (99 - nExecDay);  // Calculate days before end of month
			else if (nExecDay > nDaysInMonth)
				nExecDay = nDaysInMonth;
			return new DateTime(nYear, nMonth, nExecDay);
		}

		#endregion Object methods

	}
}
