/*
 * Represents one securities position held in an account: the instrument data (ISIN, name,
 * maturity, interest rate, blocking date, extra text lines) plus the quantity, purchase price and
 * current price with their currencies, dates and price types. The item is loaded from and saved to
 * a binary stream in one fixed field order. Each setter marks the object dirty only when the
 * trimmed or compared value actually changes. Derived figures build on one another: ComputeValue
 * turns a price into a position value, ValueInvest and ValueCurrent feed Revenue and
 * RevenuePercent, and each of these is guarded by a CanCalculate check that may also ask the
 * model's exchange rates whether two currencies can be converted. Formatted strings, table cells,
 * cell colors and the monetary amount reported to the base class are all built from these same
 * derived values, and current prices can be pushed into the model's StockInstrument list.
 */
using Galvira.Swift;
using Galvira.World;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;

namespace Galvira.FinModel
{
    // ==============================================================================================
    public class AcctPortfItem : MonetaryObject
    {
        /// <summary>
        /// Fresh items start in the Local state. The account is left unset, and the additional info
        /// lines keep the empty list created by the field initializer.
        /// </summary>
        public AcctPortfItem(Model aModel) : base(aModel)
        {
            m_nState = AcctPortfItemState.Local;
        }

        /// <summary>
        /// Chains to the model constructor, so the state is already Local when the owning account
        /// is attached; the account also supplies the model.
        /// </summary>
        public AcctPortfItem(Acct aAcct) : this(aAcct.Model)
        {
            m_aAcct = aAcct;
        }

        /// <summary>
        /// Copies every persisted field of another item into a new item of the same model, with two
        /// exceptions: the state is forced to Local, and the additional info lines come from
        /// Clone() instead of assigning the same reference. The base constructor receives only the
        /// model.
        /// </summary>
        public AcctPortfItem(AcctPortfItem aItem) : base(aItem.Model)
        {
            m_aAcct = aItem.m_aAcct;
            m_nState = AcctPortfItemState.Local; // make sure new item is deleted if update is aborted!
            m_sISIN = aItem.m_sISIN;
            m_sName = aItem.m_sName;
            m_tMaturityDate = aItem.m_tMaturityDate;
            m_dInterestRate = aItem.m_dInterestRate;
            m_tBlockedUntilDate = aItem.m_tBlockedUntilDate;
            m_aAdditionalInfos = aItem.m_aAdditionalInfos.Clone();
            m_sPortfolioKey = aItem.m_sPortfolioKey;
            m_dQuantity = aItem.m_dQuantity;
            m_nQuantityType = aItem.m_nQuantityType;
            m_sQuantityCurrency = aItem.m_sQuantityCurrency;
            m_nPriceType = aItem.m_nPriceType;
            m_dPriceInvest = aItem.m_dPriceInvest;
            m_sPriceInvestCurrency = aItem.m_sPriceInvestCurrency;
            m_tPriceInvestDate = aItem.m_tPriceInvestDate;
            m_dPriceCurrent = aItem.m_dPriceCurrent;
            m_sPriceCurrentCurrency = aItem.m_sPriceCurrentCurrency;
            m_tPriceCurrentDate = aItem.m_tPriceCurrentDate;
            m_tPriceCurrentTime = aItem.m_tPriceCurrentTime;
            m_nNotifyLowerLimit = aItem.m_nNotifyLowerLimit;
            m_nNotifyUpperLimit = aItem.m_nNotifyUpperLimit;
        }

        /// <summary>
        /// Reads the fields in exactly the order WriteBin writes them, after the base constructor
        /// has handled its own part of the stream. The current price currency comes right after the
        /// price type, not next to the current price. Any new or moved field must change both
        /// methods in step, or every later field is misread.
        /// </summary>
        internal AcctPortfItem(Model aModel, Acct aAcct, PersistBinData aBinData) : base(aModel, aBinData)
        {
            m_aAcct = aAcct;
            m_nState         = (AcctPortfItemState)aBinData.ReadInt32();
            m_sISIN          = aBinData.ReadString();
            // Line breaks in the stored name become spaces, so a stored 'ACME\nHolding' shows as
            // 'ACME Holding'. A null name stays null because of the null-conditional call.
            m_sName          = aBinData.ReadString()?.Replace("\n", " ");
            m_tMaturityDate  = aBinData.ReadSwiftDate();
            // The interest rate, both prices and both notify limits go through _SaveReadDecimal,
            // which turns a negative stored value into 0. The quantity is read as stored.
            m_dInterestRate  = _SaveReadDecimal(aBinData);
            m_sPortfolioKey  = aBinData.ReadString();
            m_dQuantity      = aBinData.ReadDecimal();
            m_nQuantityType  = (SwiftQuantityType)aBinData.ReadInt32();
            // Currency codes are read as three-character codes, matching the WriteCode(..., 3)
            // calls on the write side.
            m_sQuantityCurrency = aBinData.ReadCode(3);
            m_nPriceType     = (SwiftPriceType)aBinData.ReadInt32();
            m_sPriceCurrentCurrency = aBinData.ReadCode(3);
            m_dPriceInvest   = _SaveReadDecimal(aBinData);
            m_tPriceInvestDate = aBinData.ReadSwiftDate();
            m_dPriceCurrent  = _SaveReadDecimal(aBinData);
            m_tPriceCurrentDate = aBinData.ReadSwiftDate();
            m_tPriceCurrentTime = aBinData.ReadSwiftTime();
            m_sPriceInvestCurrency = aBinData.ReadCode(3);
            m_nNotifyLowerLimit   = _SaveReadDecimal(aBinData);
            m_nNotifyUpperLimit   = _SaveReadDecimal(aBinData);
            m_tBlockedUntilDate   = aBinData.ReadSwiftDate();
            m_aAdditionalInfos  = new SwiftTextLines(aBinData.ReadString(), true);

            // Any currency stored with a UNIT quantity is discarded on load; other quantity types
            // keep theirs.
            if ((m_nQuantityType == SwiftQuantityType.UNIT) && !string.IsNullOrEmpty(m_sQuantityCurrency))
            {
                m_sQuantityCurrency = null;
            }
            // An ACTU item with a purchase price but no purchase currency could never pass
            // CanCalculatePriceChange. It therefore borrows the current price currency, or the
            // WorldInfo default when that is null too. Example: an invest price of 42 with a null
            // currency and a current currency of USD ends up as 42 USD.
            if ((m_nPriceType == SwiftPriceType.ACTU) && (m_dPriceInvest > 0) && string.IsNullOrEmpty(m_sPriceInvestCurrency))
            {
                m_sPriceInvestCurrency = m_sPriceCurrentCurrency ?? WorldInfo.DefaultCurrencyCode;
            }
        }

        /// <summary>
        /// Writes the base part first, then each field in the order the binary constructor reads
        /// them. The additional info lines are flattened into one string joined by newline
        /// characters, which the reader passes back to the SwiftTextLines constructor.
        /// </summary>
        internal override void WriteBin(PersistBinData aBinData)
        {
            base.WriteBin(aBinData);
            aBinData.WriteInt32((Int32)m_nState);
            aBinData.WriteString(m_sISIN);
            aBinData.WriteString(m_sName);
            aBinData.WriteSwiftDate(m_tMaturityDate);
            aBinData.WriteDecimal(m_dInterestRate);
            aBinData.WriteString(m_sPortfolioKey);
            aBinData.WriteDecimal(m_dQuantity);
            aBinData.WriteInt32((Int32)m_nQuantityType);
            aBinData.WriteCode(m_sQuantityCurrency, 3);
            aBinData.WriteInt32((Int32)m_nPriceType);
            aBinData.WriteCode(m_sPriceCurrentCurrency, 3);
            aBinData.WriteDecimal(m_dPriceInvest);
            aBinData.WriteSwiftDate(m_tPriceInvestDate);
            aBinData.WriteDecimal(m_dPriceCurrent);
            aBinData.WriteSwiftDate(m_tPriceCurrentDate);
            aBinData.WriteSwiftTime(m_tPriceCurrentTime);
            aBinData.WriteCode(m_sPriceInvestCurrency, 3);
            aBinData.WriteDecimal(m_nNotifyLowerLimit);
            aBinData.WriteDecimal(m_nNotifyUpperLimit);
            aBinData.WriteSwiftDate(m_tBlockedUntilDate);
            aBinData.WriteString(m_aAdditionalInfos.Join("\n"));
        }

        // Public Properties
        //______________________________________________________________________________________________

        public Acct Acct
        {
            get => m_aAcct;
            set { m_aAcct = value; }
        }

        public AcctPortfItemState State
        {
            get => m_nState;
            // Switching to Local also clears the portfolio key. Any real state change, including
            // that one, marks the item dirty; assigning the current state does nothing.
            set
            {
                if (value != m_nState)
                {
                    m_nState = value;
                    if (m_nState == AcctPortfItemState.Local)
                    {
                        m_sPortfolioKey = null;
                    }
                    SetDirty(false);
                }
            }
        }

        public string SecurityTypeString
            => GetSecurityTypeString(m_nQuantityType);

        /// <summary>
        /// Maps the quantity type to a localized security type label. Any value other than FAMT and
        /// UNIT falls to the 'undefined' text.
        /// </summary>
        public static string GetSecurityTypeString(SwiftQuantityType nQuantityType)
        {
            switch (nQuantityType)
            {
                case SwiftQuantityType.FAMT:
                    return Txt.Get("AcctPortfItem_SecurityTypeFAMT");
                case SwiftQuantityType.UNIT:
                    return Txt.Get("AcctPortfItem_SecurityTypeUNIT");
                default:
                    return Txt.Get("AcctPortfItem_SecurityTypeUndefined");
            }
        }


        public string ISIN
        {
            get => m_sISIN;
            set
            {
                // Model.Trim is applied before comparing, so assigning a value that differs only
                // by trimming leaves the item unchanged and not dirty. Every string setter in this
                // class follows the same trim-then-compare pattern.
                string sTrimmedValue = Model.Trim(value);
                if (sTrimmedValue != m_sISIN)
                {
                    m_sISIN = sTrimmedValue;
                    SetDirty(false);
                }
            }
        }

        public string Name
        {
            get => m_sName;
            set
            {
                string sTrimmedValue = Model.Trim(value);
                if (sTrimmedValue != m_sName)
                {
                    m_sName = sTrimmedValue;
                    // Name is the only setter in this class that passes true to SetDirty; every
                    // other setter passes false.
                    SetDirty(true);
                }
            }
        }

        /// <summary>
        /// Title-cased form of the name from Util.ToTitleCaps. It is used as the primary list text
        /// and for the Name table column.
        /// </summary>
        public string NameInTitleCaps => Util.ToTitleCaps(m_sName);

        public SwiftDate MaturityDate
        {
            get => m_tMaturityDate;
            set
            {
                if (value != m_tMaturityDate)
                {
                    m_tMaturityDate = value;
                    SetDirty(false);
                }
            }
        }

        public string MaturityDateString
        {
            get
            {
                // Returns null rather than an empty string when no maturity date is set. Otherwise
                // it returns the date in the current culture's short date format.
                string sMaturityDate = null;
                if (!m_tMaturityDate.IsNull)
                {
                    sMaturityDate = m_tMaturityDate.ToDateTime().ToShortDateString();
                }
                return sMaturityDate;
            }
        }

        public decimal InterestRate
        {
            get => m_dInterestRate;
            set
            {
                if (value != m_dInterestRate)
                {
                    m_dInterestRate = value;
                    SetDirty(false);
                }
            }
        }

        public string InterestRateString
        {
            get
            {
                string sInterestRate = null;
                // A rate of exactly 0 is treated as no rate and yields null, so the table shows an
                // empty cell rather than a formatted zero.
                if (m_dInterestRate != 0)
                {
                    sInterestRate = AcctPortf.FormatPercent(m_dInterestRate, AcctPortfPercentFormat.Plain);
                }
                return sInterestRate;
            }
        }

        public SwiftDate BlockedUntilDate
        {
            get => m_tBlockedUntilDate;
            set
            {
                if (value != m_tBlockedUntilDate)
                {
                    m_tBlockedUntilDate = value;
                    SetDirty(false);
                }
            }
        }

        /// <summary>
        /// Read-only reference to the held line list. There is no setter, so callers work on the
        /// list object directly.
        /// </summary>
        public SwiftTextLines AdditionalInfo => m_aAdditionalInfos;

        public string PortfolioKey
        {
            get => m_sPortfolioKey;
            set
            {
                // The key is also set to null automatically whenever State becomes Local.
                string sTrimmedKey = Model.Trim(value);
                if (sTrimmedKey != m_sPortfolioKey)
                {
                    m_sPortfolioKey = sTrimmedKey;
                    SetDirty(false);
                }
            }
        }


        public decimal Quantity
        {
            get => m_dQuantity;
            set
            {
                if (value != m_dQuantity)
                {
                    m_dQuantity = value;
                    SetDirty(false);
                }
            }
        }

        /// <summary>
        /// The text depends on the quantity, its currency and its quantity type together;
        /// AcctPortf.FormatQuantity does the formatting.
        /// </summary>
        public string QuantityString
            => AcctPortf.FormatQuantity(m_dQuantity, m_sQuantityCurrency, m_nQuantityType);


        public SwiftQuantityType QuantityType
        {
            get => m_nQuantityType;
            set
            {
                if (value != m_nQuantityType)
                {
                    m_nQuantityType = value;
                    SetDirty(false);
                }
            }
        }

        public string QuantityTypeString
            => GetQuantityTypeString(m_nQuantityType);

        /// <summary>
        /// Same mapping as GetSecurityTypeString, but it returns the quantity type labels. Unknown
        /// and Undefined types get the 'undefined' text.
        /// </summary>
        public static string GetQuantityTypeString(SwiftQuantityType nQuantityType)
        {
            switch (nQuantityType)
            {
                case SwiftQuantityType.FAMT:
                    return Txt.Get("AcctPortfItem_QuantityTypeFAMT");
                case SwiftQuantityType.UNIT:
                    return Txt.Get("AcctPortfItem_QuantityTypeUNIT");
                default:
                    return Txt.Get("AcctPortfItem_QuantityTypeUndefined");
            }
        }

        public string QuantityCurrency
        {
            get => m_sQuantityCurrency;
            set
            {
                string sTrimmedValue = Model.Trim(value);
                if (sTrimmedValue != m_sQuantityCurrency)
                {
                    m_sQuantityCurrency = sTrimmedValue;
                    SetDirty(false);
                }
            }
        }


        public SwiftPriceType PriceType
        {
            get => m_nPriceType;
            set
            {
                if (value != m_nPriceType)
                {
                    m_nPriceType = value;
                    SetDirty(false);
                }
            }
        }


        public decimal PriceInvest
        {
            get => m_dPriceInvest;
            set
            {
                if (value != m_dPriceInvest)
                {
                    m_dPriceInvest = value;
                    SetDirty(false);
                }
            }
        }

        public string PriceInvestCurrency
        {
            get => m_sPriceInvestCurrency;
            set
            {
                string sTrimmedValue = Model.Trim(value);
                if (sTrimmedValue != m_sPriceInvestCurrency)
                {
                    m_sPriceInvestCurrency = sTrimmedValue;
                    SetDirty(false);
                }
            }
        }

        public decimal PriceInvestInCurrency(string sCurrency)
        {
            // Returns 0 when the purchase price has no currency, instead of attempting a
            // conversion from an unknown currency.
            if (PriceInvestCurrency == null)
            {
                return 0;
            }
            return Model.ExchangeRates.Convert(PriceInvestCurrency, sCurrency, PriceInvest);
        }

        public string PriceInvestString => _FormatPrice(PriceInvest, PriceInvestCurrency, false);


        public SwiftDate PriceInvestDate
        {
            get => m_tPriceInvestDate;
            set
            {
                if (value != m_tPriceInvestDate)
                {
                    m_tPriceInvestDate = value;
                    SetDirty(false);
                }
            }
        }


        public decimal PriceCurrent
        {
            get => m_dPriceCurrent;
            set
            {
                if (value != m_dPriceCurrent)
                {
                    m_dPriceCurrent = value;
                    SetDirty(false);
                }
            }
        }

        // update the current price of the security (in the resp. currency)
        public void UpdatePriceCurrent(decimal nNewPriceCurrent, string sPriceCurrentCurrency, SwiftDate tPriceCurrentDate, SwiftTime tPriceCurrentTime)
        {
            // BeginUpdate and EndUpdate bracket the property sets so they form one update. A zero
            // price, a null currency or a null date each mean keep the stored value: a call with
            // price 101.3, a null currency and a null date changes only the price. The time is
            // taken only together with a date, so a valid date with a null time does overwrite the
            // stored time.
            BeginUpdate();
            if (nNewPriceCurrent != 0)
            {
                PriceCurrent = nNewPriceCurrent;
            }
            if (sPriceCurrentCurrency != null)
            {
                PriceCurrentCurrency = sPriceCurrentCurrency;
            }
            if (!tPriceCurrentDate.IsNull)
            {
                PriceCurrentDate = tPriceCurrentDate;
                PriceCurrentTime = tPriceCurrentTime;
            }
            EndUpdate();
        }

        public string PriceCurrentCurrency
        {
            get => m_sPriceCurrentCurrency;
            set
            {
                string sTrimmedValue = Model.Trim(value);
                if (sTrimmedValue != m_sPriceCurrentCurrency)
                {
                    m_sPriceCurrentCurrency = sTrimmedValue;
                    SetDirty(false);
                }
            }
        }

        public decimal PriceCurrentInCurrency(string sCurrency)
        {
            if (PriceCurrentCurrency == null)
            {
                return 0;
            }
            return Model.ExchangeRates.Convert(PriceCurrentCurrency, sCurrency, PriceCurrent);
        }

        public string PriceCurrentString => _FormatPrice(PriceCurrent, PriceCurrentCurrency, false);


        public SwiftDate PriceCurrentDate
        {
            get => m_tPriceCurrentDate;
            set
            {
                if (value != m_tPriceCurrentDate)
                {
                    m_tPriceCurrentDate = value;
                    SetDirty(false);
                }
            }
        }

        public SwiftTime PriceCurrentTime
        {
            get => m_tPriceCurrentTime;
            set
            {
                if (value != m_tPriceCurrentTime)
                {
                    m_tPriceCurrentTime = value;
                    SetDirty(false);
                }
            }
        }

        public DateTime PriceCurrentDateTime
        {
            // Merges the separate date and time fields into one DateTime via SwiftDate.ToDateTime.
            get => m_tPriceCurrentDate.ToDateTime(m_tPriceCurrentTime);
            set
            {
                BeginUpdate();
                // DateTime.MinValue acts as the no-value marker and clears both the date and the
                // time. Any other value is split into its date and time parts.
                if (value == DateTime.MinValue)
                {
                    PriceCurrentDate = SwiftDate.NullDate;
                    PriceCurrentTime = SwiftTime.NullTime;
                }
                else
                {
                    PriceCurrentDate = new SwiftDate(value);
                    PriceCurrentTime = new SwiftTime(value);
                }
                EndUpdate();
            }
        }


        public decimal PriceChange
        {
            get
            {
                // Returns 0 rather than a partial figure when the prices or currencies do not
                // allow a comparison.
                if (!CanCalculatePriceChange())
                {
                    return 0;
                }
                decimal nCurrentValue = 0, nInvestValue = 0;
                // ACTU prices are both brought into the purchase currency before subtracting, so
                // in effect only the current price is converted. PRCT prices are percentages and
                // are subtracted directly. Other price types leave both values at 0 and give 0.
                // Example: ACTU with invest 100 EUR and current 112.5 EUR gives 12.5; PRCT with
                // invest 98 and current 101.5 gives 3.5.
                switch (m_nPriceType)
                {
                    case SwiftPriceType.ACTU:
                        nCurrentValue = PriceCurrentInCurrency(PriceChangeCurrency);
                        nInvestValue = PriceInvestInCurrency(PriceChangeCurrency);
                        break;
                    case SwiftPriceType.PRCT:
                        nCurrentValue = PriceCurrent;
                        nInvestValue = PriceInvest;
                        break;
                }
                return nCurrentValue - nInvestValue;
            }
        }

        public string PriceChangeCurrency
        {
            get
            {
                if (!CanCalculatePriceChange())
                {
                    return null;
                }
                // The change is expressed in the purchase currency. For PRCT this may be null,
                // because two null currencies count as equal in CanCalculatePriceChange.
                return PriceInvestCurrency;
            }
        }

        public decimal PriceChangeInCurrency(string sCurrency)
        {
            if (!CanCalculatePriceChange())
            {
                return 0;
            }
            // Converts the change out of the purchase currency, behind the same guard as
            // PriceChange.
            return Model.ExchangeRates.Convert(PriceChangeCurrency, sCurrency, PriceChange);
        }

        public string PriceChangeString
        {
            get
            {
                if (!CanCalculatePriceChange())
                {
                    // Unlike the other string properties here, which return null, this one returns
                    // a localized 'cannot calculate' text when the change is not computable.
                    return Txt.Get("AcctPortfItem_CannotCalculatePriceChange");
                }
                return _FormatPrice(PriceChange, PriceChangeCurrency, true);
            }
        }


        public int PriceTendency
        {
            get
            {
                int nTendency = 0;
                if (CanCalculatePriceChange())
                {
                    decimal nPriceDifference = PriceChange;
                    // Changes within 0.1 either way count as flat: a change of 0.05 gives 0, 0.2
                    // gives 1 and -0.3 gives -1. The threshold is an absolute amount, measured in
                    // the change currency for ACTU and in percentage points for PRCT.
                    if (Math.Abs(nPriceDifference) > 0.1M)
                    {
                        nTendency = (nPriceDifference > 0) ? 1 : -1;
                    }
                }
                return nTendency;
            }
        }

        /// <summary>
        /// The checks run in this order: both prices are nonzero, then both currencies are present
        /// for ACTU, then the currencies are equal (two nulls also count as equal), and finally the
        /// model's exchange rates can convert from the current into the invest currency. PRCT items
        /// with differing currencies also go through the exchange-rate check.
        /// </summary>
        public bool CanCalculatePriceChange()
        {
            // PriceInvest and PriceCurrent must not be 0 for conversion to work
            if ((m_dPriceInvest == 0) || (m_dPriceCurrent == 0))
            {
                return false;
            }

            if (m_nPriceType == SwiftPriceType.ACTU)
            {
                // if a price has no currency we cannot convert
                if ((PriceInvestCurrency == null) || (PriceCurrentCurrency == null))
                {
                    return false;
                }
            }

            // if same unit but different currencies, use exchange rate
            if (PriceInvestCurrency == PriceCurrentCurrency)
            {
                return true;
            }

            return Model.ExchangeRates.CanConvert(PriceCurrentCurrency, PriceInvestCurrency);
        }


        public decimal ValueInvest
        {
            get
            {
                decimal nPriceInvest = PriceInvest;
                // The purchase price goes through the instrument's GetSplitAdjustedPrice for the
                // purchase date. This happens only when a purchase date is known and an instrument
                // with this ISIN already exists, because GetStockInstrument(false) never creates
                // one. Otherwise the raw PriceInvest is used.
                if (!PriceInvestDate.IsNull)
                {
                    StockInstrument aInstr = GetStockInstrument(false);
                    if (aInstr != null)
                    {
                        nPriceInvest = aInstr.GetSplitAdjustedPrice(PriceInvestDate.ToDateTime(), nPriceInvest);
                    }
                }
                return ComputeValue(nPriceInvest);
            }
        }

        public string ValueInvestCurrency
        {
            get
            {
                string sCurrency = null;
                // ACTU uses the purchase price currency, and PRCT uses the quantity currency
                // because ComputeValue applies the percentage to the quantity. Any other type
                // falls back to the current price currency.
                switch (m_nPriceType)
                {
                    case SwiftPriceType.ACTU:
                        sCurrency = PriceInvestCurrency;
                        break;
                    case SwiftPriceType.PRCT:
                        sCurrency = QuantityCurrency;
                        break;
                    default:
                        sCurrency = PriceCurrentCurrency; // not quite matching...
                        break;
                }
                return sCurrency;
            }
        }

        public decimal ValueInvestInCurrency(string sCurrency)
        {
            // Returns 0 when the invested value cannot be computed; otherwise converts ValueInvest
            // out of ValueInvestCurrency.
            if (!CanCalculateValueInvest())
            {
                return 0;
            }
            return Model.ExchangeRates.Convert(ValueInvestCurrency, sCurrency, ValueInvest);
        }

        public string ValueInvestString
        {
            get
            {
                string sValueInvest = null;
                if (CanCalculateValueInvest())
                {
                    sValueInvest = AcctPortf.FormatCurrency(ValueInvest, ValueInvestCurrency);
                }
                return sValueInvest;
            }
        }


        public bool CanCalculateValueInvest()
        {
            // ACTU and PRCT values multiply the price by the quantity, so both the purchase price
            // and the quantity must be nonzero. Other types use the price alone as the value, so
            // only the price is checked.
            switch (m_nPriceType)
            {
                case SwiftPriceType.ACTU:
                case SwiftPriceType.PRCT:
                    return ((m_dPriceInvest != 0) && (m_dQuantity != 0));
                default:
                    return m_dPriceInvest != 0;
            }
        }


        public decimal ValueCurrent
        {
            // Unlike ValueInvest, the current price is used without any split adjustment.
            get => ComputeValue(PriceCurrent);
        }

        public string ValueCurrentCurrency
        {
            get
            {
                string sCurrency = null;
                // Same choice as ValueInvestCurrency, except that ACTU uses the current price
                // currency.
                switch (m_nPriceType)
                {
                    case SwiftPriceType.ACTU:
                        sCurrency = PriceCurrentCurrency;
                        break;
                    case SwiftPriceType.PRCT:
                        sCurrency = QuantityCurrency;
                        break;
                    default:
                        sCurrency = PriceCurrentCurrency;
                        break;
                }
                return sCurrency;
            }
        }

        public decimal ValueCurrentInCurrency(string sCurrency)
        {
            // ValueCurrentInCurrencyString checks CanCalculateValueCurrent and Revenue checks
            // CanCalculateRevenue before calling this conversion.
            return Model.ExchangeRates.Convert(ValueCurrentCurrency, sCurrency, ValueCurrent);
        }

        public string ValueCurrentString
        {
            get
            {
                string sValueCurrent = null;
                if (CanCalculateValueCurrent())
                {
                    sValueCurrent = AcctPortf.FormatCurrency(ValueCurrent, ValueCurrentCurrency);
                }
                return sValueCurrent;
            }
        }

        public string ValueCurrentInCurrencyString(string sCurrency)
        {
            string sValueCurrent = null;
            // The converted value is labeled with the requested currency, not the item's own;
            // FormatTableValue calls this with EUR for the ValueEuroCurrent column.
            if (CanCalculateValueCurrent())
            {
                sValueCurrent = AcctPortf.FormatCurrency(ValueCurrentInCurrency(sCurrency), sCurrency);
            }
            return sValueCurrent;
        }

        public bool CanCalculateValueCurrent()
        {
            switch (m_nPriceType)
            {
                case SwiftPriceType.ACTU:
                case SwiftPriceType.PRCT:
                    return ((m_dPriceCurrent != 0) && (m_dQuantity != 0));
                default:
                    return m_dPriceCurrent != 0;
            }
        }

        public decimal Revenue
        {
            get
            {
                if (!CanCalculateRevenue())
                {
                    return 0;
                }
                // Both values are converted into RevenueCurrency, which is the invested-value
                // currency. Example: ACTU with quantity 10, invest 100 EUR and current 112.5 EUR
                // gives values of 1000 and 1125 and a revenue of 125.
                decimal nCurrentValue = ValueCurrentInCurrency(RevenueCurrency);
                decimal nInvestValue = ValueInvestInCurrency(RevenueCurrency);
                return nCurrentValue - nInvestValue;
            }
        }

        public string RevenueCurrency
        {
            get
            {
                if (!CanCalculateRevenue())
                {
                    return null;
                }
                return ValueInvestCurrency;
            }
        }

        public decimal RevenueInCurrency(string sCurrency)
        {
            if (!CanCalculateRevenue())
            {
                return 0;
            }
            return Model.ExchangeRates.Convert(RevenueCurrency, sCurrency, Revenue);
        }

        public string RevenueString
        {
            get
            {
                string sRevenue = null;
                if (CanCalculateRevenue())
                {
                    sRevenue = AcctPortf.FormatCurrency(Revenue, RevenueCurrency, true);
                }
                return sRevenue;
            }
        }

        public decimal RevenuePercent
        {
            get
            {
                if (!CanCalculateRevenue())
                {
                    return 0;
                }
                // Revenue is divided by ValueInvest. Both are in the invested-value currency, so
                // no conversion is needed here. Continuing the example, 125 / 1000 * 100 = 12.5. A
                // zero invested value returns 0 instead of dividing by zero.
                decimal nValueInvest = ValueInvest;
                if (nValueInvest == 0)
                {
                    return 0;
                }
                return (Revenue / nValueInvest) * 100;
            }
        }

        public string RevenuePercentString
        {
            get
            {
                string sPercent = null;
                if (CanCalculateRevenue())
                {
                    sPercent = AcctPortf.FormatPercent(RevenuePercent, AcctPortfPercentFormat.PercentChange);
                }
                return sPercent;
            }
        }

        /// <summary>
        /// Both values must be computable, and their currencies must be either equal or convertible
        /// from the current into the invest currency. Revenue, RevenueCurrency, RevenuePercent and
        /// the related strings all depend on this check.
        /// </summary>
        public bool CanCalculateRevenue()
        {

            // check if valueInvest can be computed
            if (!CanCalculateValueInvest())
            {
                return false;
            }

            // check if valueCurrent can be computed
            if (!CanCalculateValueCurrent())
            {
                return false;
            }

            // use same currency if possible
            if (ValueCurrentCurrency == ValueInvestCurrency)
            {
                return true;
            }

            // use funcs of model to check if we can change the currency
            return Model.ExchangeRates.CanConvert(ValueCurrentCurrency, ValueInvestCurrency);
        }


        public string TotalSuccessString
        {
            get
            {
                if (!CanCalculateRevenue())
                {
                    return null;
                }
                // Joins the percent text and the amount text with ' | '. It returns null as a
                // whole when revenue is not computable, rather than a half-filled string.
                return RevenuePercentString + " | " + RevenueString;
            }
        }


        public decimal ComputeValue(decimal nPrice)
        {
            decimal nResult = 0;

            // Prices of zero or below give 0. ACTU multiplies by the quantity, PRCT treats the
            // price as a percentage of the quantity, and other types take the price itself. The
            // result is rounded to two places with midpoints away from zero. Example: PRCT with
            // quantity 10000 and price 98.755 gives 987.55; ACTU with quantity 3 and price 10.005
            // gives 30.015, which rounds to 30.02.
            if (nPrice > 0)
            {
                switch (m_nPriceType)
                {
                    case SwiftPriceType.ACTU:
                        nResult = nPrice * m_dQuantity;
                        break;
                    case SwiftPriceType.PRCT:
                        nResult = nPrice * m_dQuantity / 100;
                        break;
                    default:
                        nResult = nPrice;
                        break;
                }
            }
            return Decimal.Round(nResult, 2, MidpointRounding.AwayFromZero);
        }

        public StockInstrument GetStockInstrument(bool fCreate)
        {
            StockInstrument aInstr = null;
            // Items without a parsable ISIN never get an instrument, and the lookup uses the
            // parsed ISIN value. A new instrument is created only when fCreate is set and, for
            // ACTU items, a current price currency is known, because the new instrument is given
            // that currency. It takes this item's name and is added to the model's instrument
            // list.
            SwiftISIN aISIN = SwiftISIN.Parse(m_sISIN);
            if (!aISIN.IsNull)
            {
                aInstr = Model.Instruments.FindByISIN(aISIN.ISIN);
                if ((aInstr == null) && fCreate)
                {
                    if ((m_nPriceType == SwiftPriceType.ACTU) && string.IsNullOrEmpty(m_sPriceCurrentCurrency))
                    {
                        return null;
                    }
                    aInstr = new StockInstrument(Model);
                    aInstr.ISIN = aISIN.ISIN;
                    aInstr.Name = this.Name;
                    aInstr.PriceCurrencyCode = m_sPriceCurrentCurrency;
                    Model.Instruments.Add(aInstr);
                }
            }
            return aInstr;
        }


        internal void UpdateStockInstrument()
        {
            // Nothing is recorded without a nonzero current price, a current price date and a
            // defined price type.
            if ((m_dPriceCurrent == 0) || m_tPriceCurrentDate.IsNull || (m_nPriceType == SwiftPriceType.Undefined))
            {
                return;
            }
            // May create the instrument. It gets null when the ISIN is missing or an ACTU item has
            // no current currency, and then nothing is updated.
            StockInstrument aInstr = GetStockInstrument(true);
            if (aInstr != null)
            {
                aInstr.Name = this.Name;
                // A change of price currency clears the instrument's whole price history before
                // switching, so the list never holds prices in two currencies.
                if (m_sPriceCurrentCurrency != aInstr.PriceCurrencyCode)
                {
                    aInstr.Prices.Clear();
                    aInstr.PriceCurrencyCode = m_sPriceCurrentCurrency;
                }

                // Records one price per call, keyed by the current price date. The time of day is
                // not stored in the StockPrice.
                StockPrice aPrice = new StockPrice(Model);
                aPrice.Date = m_tPriceCurrentDate;
                aPrice.Price = m_dPriceCurrent;
                aInstr.Prices.InsertOrUpdatePrice(aPrice);
            }
        }


        // List Editing / Table Columns
        //______________________________________________________________________________________________

        public override string Caption => Txt.Get("AcctPortfItem_Caption");

        public override string IconName => "StockItem";

        public override string ListPrimaryText => this.NameInTitleCaps;

        public override string ListSecondaryText => this.QuantityString;

        public override int CompareTo(object aObject)
        {
            // Sorts by name using an ordinal, case-sensitive comparison, so 'Zeta' comes before
            // 'alpha', and breaks ties by OID. The argument must be an AcctPortfItem, or the cast
            // throws.
            AcctPortfItem aItem = (AcctPortfItem)aObject;
            int nResult = string.CompareOrdinal(m_sName, aItem.m_sName);
            if (nResult == 0)
            {
                nResult = OID.CompareTo(aItem.OID);
            }
            return nResult;
        }


        public override object GetTableValue(string sColumnTag)
        {
            object aValue = null;
            // Returns raw values for sorting and display. Several tags share a source: ValueInvest
            // and Invest; ValueCurrent, Current, Amount and Value; Change and ValueChange.
            // PriceChangePercent returns RevenuePercent. Unknown tags are passed to the base
            // class.
            switch (sColumnTag)
            {
                case "OwnrAcct":
                    aValue = m_aAcct;
                    break;
                case "OwnrAcctIBAN":
                    aValue = m_aAcct?.IBAN;
                    break;
                case "OwnrAcctName":
                    aValue = m_aAcct?.AcctName;
                    break;
                case "Quantity":
                    aValue = this.Quantity;
                    break;
                case "QuantityCurrencyCode":
                    aValue = this.QuantityCurrency;
                    break;
                case "Name":
                    aValue = this.NameInTitleCaps;
                    break;
                case "ISIN":
                    aValue = this.ISIN;
                    break;
                case "MaturityDate":
                    SwiftDate tMaturityDate = this.MaturityDate;
                    // Null dates become a null DateTime?, so empty dates stay empty instead of
                    // being converted.
                    aValue = tMaturityDate.IsNull ? null : (DateTime?)tMaturityDate.ToDateTime();
                    break;
                case "InterestRate":
                    aValue = this.InterestRate;
                    break;
                case "BlockedUntilDate":
                    SwiftDate tBlockedUntilDate = this.BlockedUntilDate;
                    aValue = tBlockedUntilDate.IsNull ? null : (DateTime?)tBlockedUntilDate.ToDateTime();
                    break;
                case "AdditionalInfo":
                    aValue = this.AdditionalInfo.Join(Environment.NewLine);
                    break;
                case "InvestDate":
                    SwiftDate tPriceInvestDate = this.PriceInvestDate;
                    aValue = tPriceInvestDate.IsNull ? null : (DateTime?)tPriceInvestDate.ToDateTime();
                    break;
                case "PriceInvest":
                    aValue = this.PriceInvest;
                    break;
                case "PriceInvestCurrency":
                    aValue = this.PriceInvestCurrency;
                    break;
                case "ValueInvest":
                    aValue = this.ValueInvest;
                    break;
                case "Invest":
                    aValue = this.ValueInvest;
                    break;
                case "CurrentDate":
                    SwiftDate tPriceCurrentDate = this.PriceCurrentDate;
                    aValue = tPriceCurrentDate.IsNull ? null : (DateTime?)tPriceCurrentDate.ToDateTime();
                    break;
                case "PriceCurrent":
                    aValue = this.PriceCurrent;
                    break;
                case "PriceCurrentCurrency":
                    aValue = this.PriceCurrentCurrency;
                    break;
                case "ValueCurrent":
                    aValue = this.ValueCurrent;
                    break;
                case "ValueEuroCurrent":
                    // Converted into EUR regardless of the item's own currency.
                    aValue = this.ValueCurrentInCurrency("EUR");
                    break;
                case "Current":
                    aValue = this.ValueCurrent;
                    break;
                case "Change":
                    aValue = this.Revenue;
                    break;
                case "PriceChange":
                    aValue = this.PriceChange;
                    break;
                case "PriceChangePercent":
                    aValue = this.RevenuePercent;
                    break;
                case "ValueChange":
                    aValue = this.Revenue;
                    break;
                case "Amount":
                case "Value":
                    aValue = this.ValueCurrent;
                    break;
                case "QuantityType":
                    aValue = this.QuantityTypeString;
                    break;
                default:
                    aValue = base.GetTableValue(sColumnTag);
                    break;
            }
            return aValue;
        }

        public override TableTextColor GetTableValueColor(TableColumnInfo tci, object aValue)
        {
            TableTextColor nColor = TableTextColor.Plain;
            // The color follows the sign of the overall Revenue, even in price columns such as
            // PriceCurrent and PriceChange, so all listed columns of a row share one color.
            switch (tci.Tag)
            {
                case "Change":
                case "PriceChange":
                case "ValueChange":
                case "PriceChangePercent":
                case "Current":
                case "PriceCurrent":
                case "ValueCurrent":
                case "ValueEuroCurrent":
                    // Colored only when the gain can be computed. A gain of zero or more shows
                    // green, and a loss red.
                    if (CanCalculateRevenue())
                    {
                        nColor = (Revenue >= 0 ) ? TableTextColor.PositiveGreen : TableTextColor.NegativeRed;
                    }
                    break;
                default:
                    nColor = base.GetTableValueColor(tci, aValue);
                    break;
            }
            return nColor;
        }

        public override string FormatTableValue(TableColumnInfo tci, object aValue)
        {
            // Combined columns put two lines into one cell joined by Environment.NewLine. A null
            // part concatenates as empty text.
            string sNewLine = Environment.NewLine;
            string sText = null;
            switch (tci.Tag)
            {
                case "Quantity":
                    sText = this.QuantityString;
                    break;
                case "InterestRate":
                    sText = this.InterestRateString;
                    break;
                case "PriceInvest":
                    sText = this.PriceInvestString;
                    break;
                case "ValueInvest":
                    sText = this.ValueInvestString;
                    break;
                case "Invest":
                    sText = this.PriceInvestString + sNewLine + this.ValueInvestString;
                    break;
                case "PriceCurrent":
                    sText = this.PriceCurrentString;
                    break;
                case "ValueCurrent":
                    sText = this.ValueCurrentString;
                    break;
                case "ValueEuroCurrent":
                    sText = this.ValueCurrentInCurrencyString("EUR");
                    break;
                case "Current":
                    // For Undefined price types ComputeValue uses the price itself as the value,
                    // so only the value line is shown.
                    if (m_nPriceType == SwiftPriceType.Undefined)
                    {
                        sText = this.ValueCurrentString;
                    }
                    else
                    {
                        sText = this.PriceCurrentString + sNewLine + this.ValueCurrentString;
                    }
                    break;
                case "Change":
                    sText = PriceChangeString + sNewLine + RevenueString;
                    break;
                case "PriceChange":
                    sText = this.PriceChangeString;
                    break;
                case "PriceChangePercent":
                    sText = this.RevenuePercentString;
                    break;
                case "ValueChange":
                    sText = this.RevenueString;
                    break;
                default:
                    sText = base.FormatTableValue(tci, aValue);
                    break;
            }
            return sText;
        }


        // MonetaryObject
        public override decimal Amount
        {
            get
            {
                // Amount is the magnitude of the current value and Debit carries its sign. The
                // setters are empty because both are derived from the position's prices and
                // quantity.
                decimal nValue = ValueCurrent;
                return (nValue >= 0) ? nValue : -nValue;
            }
            set { }
        }

        public override bool Debit
        {
            get => ValueCurrent < 0;
            set { }
        }

        public override string CurrencyCode
        {
            // The currency reported to the base class follows the current-value currency, which
            // for PRCT is the quantity currency.
            get => ValueCurrentCurrency;
            set { }
        }

        public override int CurrencyDecimals
        {
            // Decimal places follow the current-value currency, the same code CurrencyCode
            // returns.
            get => WorldInfo.GetCurrencyDecimals(ValueCurrentCurrency);
        }


        // Internal Methods
        //______________________________________________________________________________________________
        protected override PaymtSchema GetReportSchema(string sAspectName = null)
        {
            // The aspect name is ignored; every call returns the 'AcctPortfItem' schema.
            return Model.PaymtSchemas.GetObjectSchema("AcctPortfItem");
        }


        // private static methods
        //______________________________________________________________________________________________

        private static decimal _SaveReadDecimal(PersistBinData aBinData)
        {
            // Negative stored decimals are clamped to 0, so -1.5 reads as 0, while 0 and positive
            // values pass through unchanged.
            decimal nValue = aBinData.ReadDecimal();
            return (nValue >= 0) ? nValue : 0;
        }

        private string _FormatPrice(decimal nPrice, string sPriceCurrency, bool fAsPriceChange)
        {
            // The layout depends on the item's price type. fAsPriceChange selects the change
            // format used by PriceChangeString.
            return AcctPortf.FormatPrice(m_nPriceType, nPrice, sPriceCurrency, fAsPriceChange);
        }



        // instance members
        //______________________________________________________________________________________________

        // underlying instrument

        Acct m_aAcct;
        /// <summary>
        /// Setting this to Local through State clears m_sPortfolioKey, and copies always start as
        /// Local.
        /// </summary>
        AcctPortfItemState m_nState;
        string m_sISIN;
        string m_sName;
        SwiftDate m_tMaturityDate;
        decimal m_dInterestRate;
        SwiftDate m_tBlockedUntilDate;
        /// <summary>
        /// Initialized empty so that items built by the model or account constructors have a list.
        /// The binary and copy constructors replace it.
        /// </summary>
        SwiftTextLines  m_aAdditionalInfos = new SwiftTextLines();

        // position specifics

        string m_sPortfolioKey;
        /// <summary>
        /// Read from the stream without the negative clamp applied to the prices. ComputeValue
        /// multiplies it for ACTU and PRCT.
        /// </summary>
        decimal m_dQuantity;
        SwiftQuantityType  m_nQuantityType;
        string m_sQuantityCurrency;
        /// <summary>
        /// Drives ComputeValue, both value currencies, the price formatting and every CanCalculate
        /// check.
        /// </summary>
        SwiftPriceType m_nPriceType;
        decimal m_dPriceInvest;   // price when bought
        string m_sPriceInvestCurrency;
        SwiftDate m_tPriceInvestDate;
        decimal m_dPriceCurrent;  // current price
        string m_sPriceCurrentCurrency;
        SwiftDate m_tPriceCurrentDate;
        SwiftTime m_tPriceCurrentTime;

        /// <summary>
        /// Stored, copied and persisted alongside the prices, with the same clamp to 0 on reading.
        /// </summary>
        decimal m_nNotifyLowerLimit;
        decimal m_nNotifyUpperLimit;
    }
}
