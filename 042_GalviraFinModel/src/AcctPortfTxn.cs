/*
 * Models one securities transaction on a portfolio account, storing its identity, state, quantity,
 * trade, settlement and accrued-interest data, with persistence, change tracking, matching and
 * table display built on top. The loading constructor reads fields in exactly the order WriteBin
 * writes them. Every setter changes state and calls SetDirty only when the new value differs from
 * the stored one. Match scores how alike two transactions are, FindBestMatch uses that score to
 * pick a candidate from a sequence, and UpdateFrom copies non-empty values from that candidate
 * inside one BeginUpdate/EndUpdate bracket. Throughout, DateTime.MinValue and a zero amount mean
 * "no value".
 */
using System;
using System.Collections.Generic;

using Galvira.Swift;
using Galvira.Swift.SecuritiesMarkets;

namespace Galvira.FinModel
{
    public class AcctPortfTxn : MonetaryObject, IReadableObject
    {
        public AcctPortfTxn(Model aModel)
            : base(aModel)
        {
        }

        /// <summary>
        /// Takes the model from the account, so the account must not be null; the Model-only
        /// constructor leaves the account unset.
        /// </summary>
        public AcctPortfTxn(Acct aAcct)
            : this(aAcct.Model)
        {
            m_aAcct = aAcct;
        }

        /// <summary>
        /// Rebuilds a stored transaction. After the base fields, each read must mirror the matching
        /// write in WriteBin in type, width and position. Quantity currency, trading date, price
        /// and currency come after ReadStatus in both methods, and any reordering would misread
        /// every later field of stored data.
        /// </summary>
        internal AcctPortfTxn(Model aModel, Acct aAcct, PersistBinData aBinData)
            : base(aModel, aBinData)
        {
            m_aAcct = aAcct;

            m_sTxnID = aBinData.ReadString();
            // Enums are stored as their Int32 values, except the quantity type, which is stored in
            // a single byte.
            m_nTxnState = (AcctPortfTxnState)aBinData.ReadInt32();
            m_nTxnDirection = (SecuritiesReceiveDeliverIndicator)aBinData.ReadInt32();
            m_nTxnActivity = (SecuritiesTransactionIndicator)aBinData.ReadInt32();

            m_sISIN = aBinData.ReadString();
            m_sName = aBinData.ReadString();
            m_nQuantity = aBinData.ReadDecimal();
            m_nQuantityType = (SwiftQuantityType)aBinData.ReadByte();

            m_tSettlementDate = aBinData.ReadDateTime();
            m_nSettlementAmount = aBinData.ReadDecimal();
            // Currency codes are read with a fixed width of 3, matching WriteCode(..., 3).
            m_sSettlementCurrency = aBinData.ReadCode(3);

            m_fIsInterestAccrued = aBinData.ReadBool();
            // Interest days are stored in 16 bits and widened back to int here.
            m_nInterestDays = aBinData.ReadInt16();
            m_nInterestAmount = aBinData.ReadDecimal();
            m_sInterestCurrency = aBinData.ReadCode(3);

            m_fReadStatus = aBinData.ReadBool();

            m_sQuantityCurrency = aBinData.ReadCode(3);
            m_tTradingDate = aBinData.ReadDateTime();
            m_nTradingPrice = aBinData.ReadDecimal();
            m_sTradingCurrency = aBinData.ReadCode(3);
        }

        internal override void WriteBin(PersistBinData aBinData)
        {
            // Base fields go first because the loading constructor lets the base constructor
            // consume them before reading the fields of this class.
            base.WriteBin(aBinData);

            aBinData.WriteString(m_sTxnID);
            aBinData.WriteInt32((int)m_nTxnState);
            aBinData.WriteInt32((int)m_nTxnDirection);
            aBinData.WriteInt32((int)m_nTxnActivity);

            aBinData.WriteString(m_sISIN);
            aBinData.WriteString(m_sName);
            aBinData.WriteDecimal(m_nQuantity);
            aBinData.WriteByte((byte)m_nQuantityType);

            aBinData.WriteDateTime(m_tSettlementDate);
            aBinData.WriteDecimal(m_nSettlementAmount);
            aBinData.WriteCode(m_sSettlementCurrency, 3);

            aBinData.WriteBool(m_fIsInterestAccrued);
            // The cast keeps only the short range, so only day counts from -32768 to 32767 survive
            // a save and load unchanged.
            aBinData.WriteInt16((short)m_nInterestDays);
            aBinData.WriteDecimal(m_nInterestAmount);
            aBinData.WriteCode(m_sInterestCurrency, 3);

            aBinData.WriteBool(m_fReadStatus);

            aBinData.WriteCode(m_sQuantityCurrency, 3);
            aBinData.WriteDateTime(m_tTradingDate);
            aBinData.WriteDecimal(m_nTradingPrice);
            aBinData.WriteCode(m_sTradingCurrency, 3);
        }

        public Acct Acct
        {
            get { return m_aAcct; }
        }

        public string TransactionID
        {
            get { return m_sTxnID; }
            set
            {
                if (value != m_sTxnID)
                {
                    m_sTxnID = value;
                    SetDirty("TransactionID");
                }
            }
        }
        public AcctPortfTxnState TransactionState
        {
            get { return m_nTxnState; }
            set
            {
                if (value != m_nTxnState)
                {
                    m_nTxnState = value;
                    SetDirty("TransactionState");
                }
            }
        }
        public SecuritiesReceiveDeliverIndicator TransactionDirection
        {
            get { return m_nTxnDirection; }
            set
            {
                if (value != m_nTxnDirection)
                {
                    m_nTxnDirection = value;
                    SetDirty("TransactionDirection");
                }
            }
        }
        public SecuritiesTransactionIndicator TransactionActivity
        {
            get { return m_nTxnActivity; }
            set
            {
                if (value != m_nTxnActivity)
                {
                    m_nTxnActivity = value;
                    SetDirty("TransactionActivity");
                }
            }
        }

        public string ISIN
        {
            get { return m_sISIN; }
            set
            {
                // The incoming value is normalised with Model.Trim before comparing, so a value
                // that only differs in what Trim removes does not mark the object dirty.
                string sNew = Model.Trim(value);

                if (sNew != m_sISIN)
                {
                    m_sISIN = sNew;
                    SetDirty("ISIN");
                }
            }
        }

        public string Name
        {
            get { return m_sName; }
            set
            {
                string sNew = Model.Trim(value);

                if (sNew != m_sName)
                {
                    m_sName = sNew;
                    SetDirty("Name");
                }
            }
        }

        /// <summary>
        /// Computed on every read from the stored name; the title-cased form is never stored.
        /// </summary>
        public string NameInTitleCaps
        {
            get { return Util.ToTitleCaps(m_sName); }
        }

        public decimal Quantity
        {
            get { return m_nQuantity; }
            set
            {
                if (value != m_nQuantity)
                {
                    m_nQuantity = value;
                    SetDirty("Quantity");
                }
            }
        }
        public string QuantityCurrency
        {
            get { return m_sQuantityCurrency; }
            set
            {
                if (value != m_sQuantityCurrency)
                {
                    m_sQuantityCurrency = value;
                    SetDirty("QuantityCurrency");
                }
            }
        }
        public SwiftQuantityType QuantityType
        {
            get { return m_nQuantityType; }
            set
            {
                if (value != m_nQuantityType)
                {
                    m_nQuantityType = value;
                    SetDirty("QuantityType");
                }
            }
        }
        public string QuantityString
        {
            // Formatting depends on all three quantity fields together, so a change to the
            // currency or type alters this text even when the number stays the same.
            get { return AcctPortf.FormatQuantity(m_nQuantity, m_sQuantityCurrency, m_nQuantityType); }
        }

        public DateTime TradingDate
        {
            get { return m_tTradingDate; }
            set
            {
                if (value != m_tTradingDate)
                {
                    m_tTradingDate = value;
                    // Both date setters pass true as the extra SetDirty argument, unlike the other
                    // setters; these two dates are also the inputs of SortByDate.
                    SetDirty("TradingDate", true);
                }
            }
        }

        public decimal TradingPrice
        {
            get { return m_nTradingPrice; }
            set
            {
                if (value != m_nTradingPrice)
                {
                    m_nTradingPrice = value;
                    SetDirty("TradingPrice");
                }
            }
        }
        public string TradingCurrency
        {
            get { return m_sTradingCurrency; }
            set
            {
                if (value != m_sTradingCurrency)
                {
                    m_sTradingCurrency = value;
                    SetDirty("TradingCurrency");
                }
            }
        }
        public SwiftPriceType TradingPriceType
        {
            get
            {
                // The price type is derived, not stored: a non-empty trading currency selects
                // ACTU, while a null or empty one selects PRCT.
                return !String.IsNullOrEmpty(m_sTradingCurrency)
                    ? SwiftPriceType.ACTU
                    : SwiftPriceType.PRCT;
            }
        }
        public string TradingPriceString
        {
            get { return AcctPortf.FormatPrice(TradingPriceType, TradingPrice, TradingCurrency, false); }
        }

        public DateTime SettlementDate
        {
            get { return m_tSettlementDate; }
            set
            {
                if (value != m_tSettlementDate)
                {
                    m_tSettlementDate = value;
                    SetDirty("SettlementDate", true);
                }
            }
        }

        public decimal SettlementAmount
        {
            get { return m_nSettlementAmount; }
            set
            {
                if (value != m_nSettlementAmount)
                {
                    m_nSettlementAmount = value;
                    SetDirty("SettlementAmount");
                }
            }
        }

        public decimal SettlementValue
        {
            // Signs the unsigned stored amount by direction: an amount of 1500 on a DELI
            // transaction gives -1500, and on any other direction it gives 1500.
            get { return Debit ? -SettlementAmount : SettlementAmount; }
        }
        public string SettlementCurrency
        {
            get { return m_sSettlementCurrency; }
            set
            {
                if (value != m_sSettlementCurrency)
                {
                    m_sSettlementCurrency = value;
                    SetDirty("SettlementCurrency");
                }
            }
        }

        public bool IsInterestAccrued
        {
            get { return m_fIsInterestAccrued; }
            set
            {
                if (value != m_fIsInterestAccrued)
                {
                    m_fIsInterestAccrued = value;
                    SetDirty("IsInterestAccrued");
                }
            }
        }
        public int InterestDays
        {
            get { return m_nInterestDays; }
            set
            {
                if (value != m_nInterestDays)
                {
                    m_nInterestDays = value;
                    SetDirty("InterestDays");
                }
            }
        }
        public decimal InterestAmount
        {
            get { return m_nInterestAmount; }
            set
            {
                if (value != m_nInterestAmount)
                {
                    m_nInterestAmount = value;
                    SetDirty("InterestAmount");
                }
            }
        }
        public decimal InterestValue
        {
            // Same sign rule as SettlementValue, applied to the interest amount.
            get { return Debit ? -InterestAmount : InterestAmount; }
        }
        public string InterestCurrency
        {
            get { return m_sInterestCurrency; }
            set
            {
                if (value != m_sInterestCurrency)
                {
                    m_sInterestCurrency = value;
                    SetDirty("InterestCurrency");
                }
            }
        }

        public bool ReadStatus
        {
            get { return m_fReadStatus; }
            set
            {
                if (value != m_fReadStatus)
                {
                    m_fReadStatus = value;
                    SetDirty("ReadStatus");
                    // The parent is notified only after a real change, and the null-conditional
                    // call makes a transaction without a parent valid.
                    Parent?.SetReadStatusChanged();
                }
            }
        }

        /// <summary>
        /// Scores likeness on a scale from 0 to 30, or 100. A null argument scores 0. Equal
        /// non-null transaction IDs score 100 even if every other field differs. Otherwise
        /// direction, activity, ISIN and quantity must all be equal or the score stays 0. The
        /// settlement dates then decide: both missing gives 1, exactly one missing gives 0, and
        /// both present gives 30 minus the day gap when the gap is under 30.
        /// </summary>
        public int Match(AcctPortfTxn aOtherTxn)
        {
            if (aOtherTxn == null)
                return 0;

            if (m_sTxnID != null &&
                aOtherTxn.m_sTxnID != null &&
                m_sTxnID == aOtherTxn.m_sTxnID)
            {
                return 100;
            }

            int nScore = 0;

            if (m_nTxnDirection == aOtherTxn.m_nTxnDirection &&
                m_nTxnActivity == aOtherTxn.m_nTxnActivity &&
                m_sISIN == aOtherTxn.m_sISIN &&
                m_nQuantity == aOtherTxn.m_nQuantity)
            {
                // The case where this date is missing and the other is present has no branch and
                // keeps 0, so one-sided dates score 0 in either direction.
                if ((m_tSettlementDate != DateTime.MinValue) &&
                    (aOtherTxn.m_tSettlementDate == DateTime.MinValue))
                {
                    nScore = 0;
                }
                else if ((m_tSettlementDate == DateTime.MinValue) &&
                         (aOtherTxn.m_tSettlementDate == DateTime.MinValue))
                {
                    nScore = 1;
                }
                else if ((m_tSettlementDate != DateTime.MinValue) &&
                         (aOtherTxn.m_tSettlementDate != DateTime.MinValue))
                {
                    TimeSpan tsDelta = m_tSettlementDate.Subtract(aOtherTxn.m_tSettlementDate);
                    // The cast truncates toward zero before Abs, so a gap of 2.9 days counts as 2
                    // and scores 28, and a gap of 30 days or more scores 0.
                    int nDays = Math.Abs((int)tsDelta.TotalDays);
                    if (nDays < 30)
                        nScore = 30 - nDays;
                }
            }

            return nScore;
        }

        /// <summary>
        /// Calls Match on each candidate with aTxn as the argument. Because nBestScore starts at 0
        /// and must be strictly exceeded, a score of 0 never wins even when nMinScore is 0 or
        /// negative. On equal scores the earliest candidate is kept. An empty sequence returns
        /// null.
        /// </summary>
        public static AcctPortfTxn FindBestMatch(IEnumerable<AcctPortfTxn> vTxns, AcctPortfTxn aTxn, int nMinScore)
        {
            int nBestScore = 0;
            AcctPortfTxn aBestTxn = null;

            foreach (AcctPortfTxn aScanPortfTxn in vTxns)
            {
                int nScore = aScanPortfTxn.Match(aTxn);
                if (nScore >= nMinScore &&
                        nScore > nBestScore)
                {
                    nBestScore = nScore;
                    aBestTxn = aScanPortfTxn;
                }
            }

            return aBestTxn;
        }

        /// <summary>
        /// Updates the fields of this object with the field values of another objects
        /// that are taken from the same bank statements.
        /// </summary>
        public void UpdateFrom(AcctPortfTxn aOtherTxn)
        {
            // Bracketing the copies lets the several setters below run as one update.
            BeginUpdate();

            // The state is always copied. ID, ISIN, name, quantity, quantity type, direction and
            // activity are never touched here.
            TransactionState = aOtherTxn.TransactionState;

            // A quantity currency is only adopted while the stored quantity type is UNIT, and
            // never replaced with an empty one.
            if (QuantityType == SwiftQuantityType.UNIT &&
                    !String.IsNullOrEmpty(aOtherTxn.QuantityCurrency))
            {
                QuantityCurrency = aOtherTxn.QuantityCurrency;
            }

            // A zero amount counts as "not provided" and leaves the stored amount and currency
            // alone; the currency is only taken together with a non-zero amount.
            if (aOtherTxn.SettlementAmount != 0)
            {
                SettlementAmount = aOtherTxn.SettlementAmount;
                SettlementCurrency = aOtherTxn.SettlementCurrency;
            }
            // MinValue dates count as missing, so a known date is never cleared by an undated
            // copy.
            if (aOtherTxn.SettlementDate != DateTime.MinValue)
                SettlementDate = aOtherTxn.SettlementDate;

            if (aOtherTxn.TradingDate != DateTime.MinValue)
                TradingDate = aOtherTxn.TradingDate;
            if (aOtherTxn.TradingPrice != 0)
            {
                TradingPrice = aOtherTxn.TradingPrice;
                TradingCurrency = aOtherTxn.TradingCurrency;
            }

            // Interest data is only taken when the other side reports it as accrued, so a stored
            // true flag is never reset to false. Days and amount are each kept when the other side
            // has zero.
            if (aOtherTxn.IsInterestAccrued)
            {
                IsInterestAccrued = aOtherTxn.IsInterestAccrued;

                if (aOtherTxn.InterestDays != 0)
                    InterestDays = aOtherTxn.InterestDays;

                if (aOtherTxn.InterestAmount != 0)
                {
                    InterestAmount = aOtherTxn.InterestAmount;
                    InterestCurrency = aOtherTxn.InterestCurrency;
                }
            }

            EndUpdate();
        }

        /// <summary>
        /// Chooses a caption text by activity; for SETT the direction decides through
        /// _GetSettlementCaption. Any other activity, or a settlement with an unrecognised
        /// direction, leaves null and falls back to the generic caption.
        /// </summary>
        public override string Caption
        {
            get
            {
                string sCaption = null;

                switch (m_nTxnActivity)
                {
                    case SecuritiesTransactionIndicator.BOLE:
                        sCaption = Txt.Get("AcctPortfTxn_CaptionBorrowingLending");
                        break;

                    case SecuritiesTransactionIndicator.COLL:
                        sCaption = Txt.Get("AcctPortfTxn_CaptionCollateral");
                        break;

                    case SecuritiesTransactionIndicator.CORP:
                        sCaption = Txt.Get("AcctPortfTxn_CaptionCorporateAction");
                        break;

                    case SecuritiesTransactionIndicator.SETT:
                        sCaption = _GetSettlementCaption();
                        break;
                }

                return sCaption ?? Txt.Get("AcctPortfTxn_Caption");
            }
        }

        /// <summary>
        /// Prefers the settlement date, then the trading date. With neither, MaxValue is returned,
        /// so undated transactions sort after all dated ones in ascending order.
        /// </summary>
        public override DateTime SortByDate
        {
            get
            {
                DateTime tSortByDate = m_tSettlementDate;
                if (tSortByDate == DateTime.MinValue)
                    tSortByDate = m_tTradingDate;
                if (tSortByDate == DateTime.MinValue)
                    tSortByDate = DateTime.MaxValue;

                return tSortByDate;
            }
        }

        public override string ListPrimaryText
        {
            get { return NameInTitleCaps; }
        }
        public override string ListSecondaryText
        {
            get { return QuantityString; }
        }

        public override decimal Amount
        {
            get { return SettlementAmount; }
            set { SettlementAmount = value; }
        }
        public override bool Debit
        {
            // Portfolio transactions are wider than just buying and selling shares as
            // their quantity is unsigned. Stock market transactions other than security
            // sales and purchases are mostly sent as a MT567 without monetary amounts.
            get { return m_nTxnDirection == SecuritiesReceiveDeliverIndicator.DELI; }
            // Assignments are ignored, because Debit is derived from the direction alone.
            set { }
        }

        public override string CurrencyCode
        {
            get { return SettlementCurrency; }
            set { SettlementCurrency = value; }
        }

        public override bool IsEmphasized
        {
            // Unread transactions are shown emphasised, and marking them read through ReadStatus
            // removes the emphasis.
            get { return !m_fReadStatus; }
        }

        public override bool IsGhost
        {
            // A transaction counts as ghost until it has a settlement date and is in the Settled
            // state; failing either condition is enough.
            get { return m_tSettlementDate == DateTime.MinValue || m_nTxnState != AcctPortfTxnState.Settled; }
        }

        /// <summary>
        /// Empty values come back as null so the cells stay blank: MinValue dates, zero trading
        /// price and settlement amounts, and all accrued-interest columns while IsInterestAccrued
        /// is false. Value types are boxed explicitly so the conditional expressions can mix them
        /// with null. Unknown tags go to the base class.
        /// </summary>
        public override object GetTableValue(string sColumnTag)
        {
            object aValue = null;

            switch (sColumnTag)
            {
                case "OwnrAcct": aValue = m_aAcct; break;
                // The null-conditional access is needed because a transaction built from only a
                // Model has no account.
                case "OwnrAcctIBAN": aValue = m_aAcct?.IBAN; break;
                case "OwnrAcctName": aValue = m_aAcct?.AcctName; break;

                case "Quantity": aValue = Quantity; break;
                case "Name": aValue = NameInTitleCaps; break;
                case "ISIN": aValue = ISIN; break;

                case "TradingDate": aValue = (TradingDate == DateTime.MinValue) ? null : (object)TradingDate; break;
                case "TradingPrice": aValue = (TradingPrice == 0) ? null : (object)TradingPrice; break;
                case "TradingCurrency": aValue = TradingCurrency; break;

                case "SettlementDate": aValue = (SettlementDate == DateTime.MinValue) ? null : (object)SettlementDate; break;
                case "SettlementAmount": aValue = (SettlementAmount == 0) ? null : (object)SettlementAmount; break;
                case "SettlementValue": aValue = (SettlementValue == 0) ? null : (object)SettlementValue; break;
                case "SettlementCurrency": aValue = SettlementCurrency; break;

                case "AccruedInterestDays": aValue = IsInterestAccrued ? (object)InterestDays : null; break;
                case "AccruedInterestAmount": aValue = IsInterestAccrued ? (object)InterestAmount : null; break;
                case "AccruedInterestValue": aValue = IsInterestAccrued ? (object)InterestValue : null; break;
                case "AccruedInterestCurrency": aValue = IsInterestAccrued ? InterestCurrency : null; break;

                default: aValue = base.GetTableValue(sColumnTag); break;
            }

            return aValue;
        }

        /// <summary>
        /// The colour of the two signed columns follows Debit rather than the sign of the cell
        /// value, so a DELI row is red even when its amount is zero.
        /// </summary>
        public override TableTextColor GetTableValueColor(TableColumnInfo tci, object aValue)
        {
            TableTextColor nTextColor;

            switch (tci.Tag)
            {
                case "SettlementValue":
                case "AccruedInterestValue":
                    nTextColor = Debit
                        ? TableTextColor.NegativeRed
                        : TableTextColor.PositiveGreen;
                    break;

                default:
                    nTextColor = base.GetTableValueColor(tci, aValue);
                    break;
            }

            return nTextColor;
        }

        public override string FormatTableValue(TableColumnInfo tci, object aValue)
        {
            // Returns null for a null value, which GetTableValue produces for zero or non-accrued
            // amounts, and otherwise casts to decimal, so the value passed in must be a boxed
            // decimal.
            string FormatCurrency(object aCurrencyValue, string sCurrency)
            {
                return aCurrencyValue != null
                    ? AcctPortf.FormatCurrency((decimal)aCurrencyValue, sCurrency, false)
                    : null;
            }

            string sValue = null;

            switch (tci.Tag)
            {
                // Quantity and trading price ignore aValue and format from the fields, so they use
                // the quantity type, currency and price type as well.
                case "Quantity": sValue = QuantityString; break;
                case "TradingPrice": sValue = TradingPriceString; break;

                case "SettlementAmount":
                case "SettlementValue":
                    sValue = FormatCurrency(aValue, SettlementCurrency);
                    break;

                case "AccruedInterestAmount":
                case "AccruedInterestValue":
                    sValue = FormatCurrency(aValue, InterestCurrency);
                    break;

                default: sValue = base.FormatTableValue(tci, aValue); break;
            }

            return sValue;
        }

        private string _GetSettlementCaption()
        {
            switch (m_nTxnDirection)
            {
                case SecuritiesReceiveDeliverIndicator.DELI:
                    return Txt.Get("AcctPortfTxn_CaptionSecuritiesSale");
                case SecuritiesReceiveDeliverIndicator.RECE:
                    return Txt.Get("AcctPortfTxn_CaptionSecuritiesPurchase");
            }

            // Null lets Caption fall back to its generic text instead of failing.
            return null;        // unknown settlement direction
        }


        /// <summary>
        /// Stays null when the object is built from only a Model.
        /// </summary>
        private Acct m_aAcct;
        private string m_sTxnID;
        private AcctPortfTxnState m_nTxnState;
        private SecuritiesReceiveDeliverIndicator m_nTxnDirection;
        private SecuritiesTransactionIndicator m_nTxnActivity;
        private string m_sISIN;
        private string m_sName;
        private decimal m_nQuantity;
        private SwiftQuantityType m_nQuantityType;
        private string m_sQuantityCurrency;
        private DateTime m_tTradingDate;
        private decimal m_nTradingPrice;
        private string m_sTradingCurrency;
        /// <summary>
        /// As with the trading date, DateTime.MinValue means no settlement date; Match, SortByDate,
        /// IsGhost, UpdateFrom and GetTableValue all test for it.
        /// </summary>
        private DateTime m_tSettlementDate;
        private decimal m_nSettlementAmount;
        private string m_sSettlementCurrency;
        private bool m_fIsInterestAccrued;
        private int m_nInterestDays;
        private decimal m_nInterestAmount;
        private string m_sInterestCurrency;
        private bool m_fReadStatus;
    }
}
