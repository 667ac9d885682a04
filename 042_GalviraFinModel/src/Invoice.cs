/*
 * Models one receivable or payable invoice as a persisted model object. One constructor reads the
 * fields from a binary record and WriteBin writes them back in the same order. Each setter
 * normalizes its input, stores it only when it changes and marks the object dirty. Derived values
 * build on one another: DetermineInDefaultDate gives the default date, which InDefault and
 * DunningInterestAmount use, and AmountOpen uses the interest. Match scores a bank statement entry
 * against the invoice, and AddPayment adds to the paid total and switches the state to Paid once
 * nothing is open.
 */
using System;
using System.ComponentModel;

using Galvira.AppBase;
using Galvira.Swift;

namespace Galvira.FinModel
{
    public class Invoice : MonetaryObject, IPaymtTemplate, ICategorizableObject
    {
        /// <summary>
        /// Days added to the due date, or to the invoice date when no due date is set, to get the
        /// in-default date; a due date on day 10 gives day 40, and the invoice counts as in default
        /// from day 41.
        /// </summary>
        public const int DEFAULTAFTERDUEDAYS = 30;

        #region Private data members
        private InvoiceType m_nInvoiceType;
        private InvoiceState m_nInvoiceState;
        /// <summary>
        /// Running total of payments, raised by AddPayment and subtracted from the invoice amount
        /// in AmountOpen.
        /// </summary>
        private decimal m_nAmountPaid;
        private string m_sPayeePayerName;
        private string m_sCustomerNumber;
        private string m_sInvoiceNumber;
        private DateTime m_tInvoiceDate;
        private decimal m_nInvoiceAmount;
        private string m_sInvoiceCurrencyCode;
        /// <summary>
        /// DateTime.MinValue here means no due date, and DetermineInDefaultDate then falls back to
        /// the invoice date.
        /// </summary>
        private DateTime m_tDueDate;
        private string m_sUserCategory;
        private string m_sUserNotes;
        /// <summary>
        /// DateTime.MinValue means no dunning has been sent; ComputeInterestAmount then yields 0
        /// because this date is never after the in-default date.
        /// </summary>
        private DateTime m_tDunningDate;
        private InvoiceDunningLevel m_nDunningLevel;
        private decimal m_nDunningCharge;
        /// <summary>
        /// Yearly rate in percent; ComputeInterestAmount divides the days in default by 365.
        /// </summary>
        private decimal m_nDunningInterestPercent;
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a new invoice dated today in the default currency, numbered by the model's
        /// Invoices collection, so that collection must already exist; the state keeps the enum's
        /// default value and the due date stays unset.
        /// </summary>
        public Invoice(Model aModel, InvoiceType nInvoiceType = InvoiceType.AccountsReceivable)
        : base(aModel)
        {
            m_nInvoiceType = nInvoiceType;
            m_sInvoiceNumber = aModel.Invoices.BuildNextReference().Reference;
            m_tInvoiceDate = DateTime.Today;
            m_sInvoiceCurrencyCode = Galvira.World.WorldInfo.DefaultCurrencyCode;
        }

        /// <summary>
        /// The read order and types must match WriteBin field for field (type as a byte, state as
        /// Int32, currency as a 3-character code); any mismatch shifts every later field and
        /// corrupts the load.
        /// </summary>
        public Invoice(Model aModel, PersistBinData aBinData)
        : base(aModel, aBinData)
        {
            // Invoice data
            m_nInvoiceType = (InvoiceType)aBinData.ReadByte();
            m_nInvoiceState = (InvoiceState)aBinData.ReadInt32();
            m_sPayeePayerName = aBinData.ReadString();
            m_sCustomerNumber = aBinData.ReadString();
            m_sInvoiceNumber = aBinData.ReadString();
            m_tInvoiceDate = aBinData.ReadDateTime();
            m_nInvoiceAmount = aBinData.ReadDecimal();
            m_sInvoiceCurrencyCode = aBinData.ReadCode(3);
            m_tDueDate = aBinData.ReadDateTime();
            m_sUserCategory = aBinData.ReadString();
            m_tDunningDate = aBinData.ReadDateTime();
            m_nDunningLevel = (InvoiceDunningLevel)aBinData.ReadByte();
            m_nDunningCharge = aBinData.ReadDecimal();
            m_nDunningInterestPercent = aBinData.ReadDecimal();
            m_nAmountPaid = aBinData.ReadDecimal();
            m_sUserNotes = aBinData.ReadString();
        }

        /// <summary>
        /// Base data is written first because the loading constructor lets the base consume its
        /// part before it reads the invoice fields.
        /// </summary>
        internal override void WriteBin(PersistBinData aBinData)
        {
            base.WriteBin(aBinData);

            // Invoice data
            aBinData.WriteByte((byte)m_nInvoiceType);
            aBinData.WriteInt32((int)m_nInvoiceState);
            aBinData.WriteString(m_sPayeePayerName);
            aBinData.WriteString(m_sCustomerNumber);
            aBinData.WriteString(m_sInvoiceNumber);
            aBinData.WriteDateTime(m_tInvoiceDate);
            aBinData.WriteDecimal(m_nInvoiceAmount);
            aBinData.WriteCode(m_sInvoiceCurrencyCode, 3);
            aBinData.WriteDateTime(m_tDueDate);
            aBinData.WriteString(m_sUserCategory);
            aBinData.WriteDateTime(m_tDunningDate);
            aBinData.WriteByte((byte)m_nDunningLevel);
            aBinData.WriteDecimal(m_nDunningCharge);
            aBinData.WriteDecimal(m_nDunningInterestPercent);
            aBinData.WriteDecimal(m_nAmountPaid);
            aBinData.WriteString(m_sUserNotes);
        }
        #endregion

        /// <summary>
        /// Casts the parent, so this throws if the invoice sits in any container other than an
        /// Invoices collection.
        /// </summary>
        public Invoices Invoices { get { return (Invoices)Parent; } }

        #region Public properties
        public InvoiceType InvoiceType
        {
            get { return m_nInvoiceType; }
            set
            {
                if (value != m_nInvoiceType)
                {
                    m_nInvoiceType = value;
                    SetDirty(false);
                }
            }
        }

        /// <summary>
        /// Goes through the InvoiceType setter so that dirty tracking applies; an unknown code
        /// becomes AccountsReceivable.
        /// </summary>
        public string InvoiceTypeCode
        {
            get { return InvoiceTypeConverter.ToCode(InvoiceType); }
            set { InvoiceType = InvoiceTypeConverter.FromCode(value); }
        }

        public string InvoiceTypeDisplayString
        { get { return InvoiceTypeConverter.ToDisplayString(InvoiceType); } }

        public InvoiceState InvoiceState
        {
            get { return m_nInvoiceState; }
            set
            {
                if (value != m_nInvoiceState)
                {
                    m_nInvoiceState = value;
                    SetDirty(false);
                }
            }
        }

        /// <summary>
        /// An unknown or null code becomes Open, as InvoiceStateConverter.FromCode decides.
        /// </summary>
        public string InvoiceStateCode
        {
            get { return InvoiceStateConverter.ToCode(InvoiceState); }
            set { InvoiceState = InvoiceStateConverter.FromCode(value); }
        }

        public string InvoiceStateDisplayString
        { get { return InvoiceStateConverter.ToDisplayString(InvoiceState); } }

        public string Name
        {
            get { return m_sPayeePayerName; }
            set
            {
                // The result of Model.Trim is what gets compared, so input that differs only by
                // what Trim removes leaves the object clean.
                string sValue = Model.Trim(value);
                if (sValue != m_sPayeePayerName)
                {
                    m_sPayeePayerName = sValue;
                    SetDirty(false);
                }
            }
        }

        public string CustomerNumber
        {
            get { return m_sCustomerNumber; }
            set
            {
                string sValue = Model.Trim(value);
                if (sValue != m_sCustomerNumber)
                {
                    m_sCustomerNumber = sValue;
                    SetDirty(false);
                }
            }
        }

        public string InvoiceNumber
        {
            get { return m_sInvoiceNumber; }
            set
            {
                string sValue = Model.Trim(value);
                if (sValue != m_sInvoiceNumber)
                {
                    m_sInvoiceNumber = sValue;
                    SetDirty(false);
                }
            }
        }

        /// <summary>
        /// Exposes the invoice number as the end-to-end id; Match looks for the digested invoice
        /// number inside the statement entry's end-to-end id.
        /// </summary>
        public string EndToEndId
        { get { return m_sInvoiceNumber; } }

        public DateTime InvoiceDate
        {
            get { return m_tInvoiceDate; }
            set
            {
                if (value != m_tInvoiceDate)
                {
                    m_tInvoiceDate = value;
                    // Unlike the other setters, this one passes true to SetDirty; the invoice date
                    // is also SortByDate and the first key in CompareTo.
                    SetDirty(true);
                }
            }
        }

        public override decimal Amount
        {
            get { return m_nInvoiceAmount; }
            set
            {
                if (value != m_nInvoiceAmount)
                {
                    m_nInvoiceAmount = value;
                    SetDirty(false);
                }
            }
        }

        /// <summary>
        /// Only payable invoices are debits, and Match skips any statement entry whose debit flag
        /// differs from this one.
        /// </summary>
        public override bool Debit
        { get { return (m_nInvoiceType == InvoiceType.AccountsPayable); } }

        public override string CurrencyCode
        {
            get { return m_sInvoiceCurrencyCode; }
            set
            {
                if (value != m_sInvoiceCurrencyCode)
                {
                    m_sInvoiceCurrencyCode = value;
                    SetDirty(false);
                }
            }
        }

        public DateTime DueDate
        {
            get { return m_tDueDate; }
            set
            {
                if (value != m_tDueDate)
                {
                    m_tDueDate = value;
                    SetDirty(false);
                }
            }
        }

        public string UserCategory
        {
            get { return m_sUserCategory; }
            set
            {
                // The name is normalized and then resolved against the model's categories; when
                // ResolveCategory finds nothing, the null-conditional yields null and the category
                // is cleared.
                string sValue = Category.NormalizeFullName(value);
                if ((sValue != null) && (Model.Categories != null)) sValue = Model.Categories.ResolveCategory(sValue)?.FullName;
                if (sValue != m_sUserCategory)
                {
                    m_sUserCategory = sValue;
                    SetDirty(false);
                }
            }
        }

        /// <summary>
        /// A null category clears UserCategory.
        /// </summary>
        public void SelectCategory(Category aCat)
        { UserCategory = aCat?.FullName; }

        public string Notes
        {
            get { return m_sUserNotes; }
            set
            {
                string sValue = Model.Trim(value);
                if (sValue != m_sUserNotes)
                {
                    m_sUserNotes = sValue;
                    SetDirty(false);
                }
            }
        }

        public DateTime DunningDate
        {
            get { return m_tDunningDate; }
            set
            {
                if (value != m_tDunningDate)
                {
                    m_tDunningDate = value;
                    SetDirty(false);
                }
            }
        }

        public InvoiceDunningLevel DunningLevel
        {
            get { return m_nDunningLevel; }
            set
            {
                if (value != m_nDunningLevel)
                {
                    m_nDunningLevel = value;
                    SetDirty(false);
                }
            }
        }

        public string DunningLevelCode
        {
            get { return InvoiceDunningLevelConverter.ToCode(DunningLevel); }
            set { DunningLevel = InvoiceDunningLevelConverter.FromCode(value); }
        }

        public string DunningLevelDisplayString
        { get { return InvoiceDunningLevelConverter.ToDisplayString(DunningLevel); } }

        public decimal DunningCharge
        {
            get { return m_nDunningCharge; }
            set
            {
                if (value != m_nDunningCharge)
                {
                    m_nDunningCharge = value;
                    SetDirty(false);
                }
            }
        }

        public decimal DunningInterestPercent
        {
            get { return m_nDunningInterestPercent; }
            set
            {
                if (value != m_nDunningInterestPercent)
                {
                    m_nDunningInterestPercent = value;
                    SetDirty(false);
                }
            }
        }

        /// <summary>
        /// Interest accrued from the in-default date up to the dunning date at the yearly percent,
        /// rounded to the currency's decimals; it is 0 while no dunning date lies after the default
        /// date.
        /// </summary>
        public decimal DunningInterestAmount
        { get { return ComputeInterestAmount(InDefaultDate, DunningDate, Amount, DunningInterestPercent, CurrencyDecimals); } }

        public decimal AmountPaid
        {
            get { return m_nAmountPaid; }
            set
            {
                if (value != m_nAmountPaid)
                {
                    m_nAmountPaid = value;
                    SetDirty(false);
                }
            }
        }


        /// <summary>
        /// Zero unless the invoice is Open; otherwise the amount minus payments, plus the charge
        /// and interest at SecondDunning or a later level. For example, 1000 with 400 paid, a
        /// charge of 5 and interest of 1.37 at SecondDunning gives 606.37.
        /// </summary>
        public decimal AmountOpen
        {
            get
            {
                decimal nAmount = 0;
                if (m_nInvoiceState == InvoiceState.Open)
                {
                    nAmount = m_nInvoiceAmount - m_nAmountPaid;
                    if (m_nDunningLevel >= InvoiceDunningLevel.SecondDunning) nAmount += m_nDunningCharge + DunningInterestAmount;
                }
                return nAmount;
            }
        }

        public DateTime InDefaultDate
        { get { return DetermineInDefaultDate(m_tInvoiceDate, m_tDueDate); } }

        /// <summary>
        /// True only for an Open invoice whose in-default date lies strictly before Today.
        /// </summary>
        public bool InDefault
        {
            get
            {
                if (m_nInvoiceState != InvoiceState.Open) return false;
                else return (Today > InDefaultDate);
            }
        }
        #endregion

        /// <summary>
        /// Requires a payee/payer name, an invoice number, an invoice date and a currency; the
        /// amount is not checked.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return !string.IsNullOrEmpty(m_sPayeePayerName)
                    && !string.IsNullOrEmpty(m_sInvoiceNumber)
                    && (m_tInvoiceDate != DateTime.MinValue)
                    && !string.IsNullOrEmpty(m_sInvoiceCurrencyCode)
                    ;
            }
        }

        /// <summary>
        /// Computes simple interest on a 365-day year over whole calendar days, with times of day
        /// dropped. For example, a default on day 0 and a dunning on day 9 gives 10 days, and 1000
        /// × 5 / 100 × 10 / 365 = 1.3698…, which rounds to 1.37 at 2 decimals. It returns 0 when
        /// there is no default date, the dunning is not later, or the percent is not positive.
        /// </summary>
        public static decimal ComputeInterestAmount(DateTime tInDefaultDate, DateTime tDunningDate, decimal nInvoiceAmount, decimal nPercent, int nDecimals)
        {
            tInDefaultDate = tInDefaultDate.Date;
            tDunningDate = tDunningDate.Date;
            decimal nInterestAmount = 0;
            if ((tInDefaultDate != DateTime.MinValue) && (tDunningDate > tInDefaultDate) && (nPercent > 0))
            {
                // The +1 counts both the default day and the dunning day.
                int nWholeDays = (int)(tDunningDate - tInDefaultDate).TotalDays + 1;
                nInterestAmount = nInvoiceAmount * nPercent / 100 * nWholeDays / 365;
                nInterestAmount = Math.Round(nInterestAmount, nDecimals, MidpointRounding.AwayFromZero);
            }
            return nInterestAmount;
        }

        /// <summary>
        /// With no due date, the invoice date takes its place: an invoice from day 10 with no due
        /// date is in default after day 40.
        /// </summary>
        public static DateTime DetermineInDefaultDate(DateTime tInvoiceDate, DateTime tDueDate)
        {
            if (tDueDate == DateTime.MinValue) tDueDate = tInvoiceDate;
            return tDueDate.AddDays(DEFAULTAFTERDUEDAYS);
        }

        #region Associate

        /// <summary>
        /// Returns 0 when the debit flag, the currency or the amount rules the entry out; otherwise
        /// it adds one point for each clue, up to 5. FindMatch accepts only scores of 2 or more.
        /// </summary>
        internal int Match(AcctStmtEntry aEntry)
        {
            // Skip if debit/credit don't match
            if (aEntry.Debit != Debit) return 0;

            // Skip if acct-stmt entry amount exceeds invoice amount open
            if (aEntry.Amount > AmountOpen) return 0;

            // Skip if invoice currency doesn't match entry currency
            if (aEntry.CurrencyCode != CurrencyCode) return 0;

            // Initialize match value
            int nMatch = 0;

            // Exact match if acct-stmt entry amount is exactly invoice amount open 
            if (aEntry.Amount == AmountOpen) nMatch++;

            // Statement texts are digested with argument 3 and invoice fields with 4, and
            // containment is tested only between digests, so both sides must go through
            // TextDigest.
            string sEntryRef = Ai.TextDigest(aEntry.EndToEndId, 3);
            string sEntryPurpose = Ai.TextDigest(aEntry.PaymtPurpose.Join(""), 3);

            // Exact match if invoice number is mentioned in SEPA end-to-end id or in free-text purpose
            string sInvoiceNumber = Ai.TextDigest(InvoiceNumber, 4);
            // A null digest, for example from an empty invoice number, skips the test instead of
            // matching.
            if (sInvoiceNumber != null)
            {
                // The invoice number scores at most once: the purpose text is checked only if the
                // end-to-end id gave no hit.
                if ((sEntryRef != null) && (sEntryRef.Contains(sInvoiceNumber))) nMatch++;
                else if ((sEntryPurpose != null) && (sEntryPurpose.Contains(sInvoiceNumber))) nMatch++;
            }

            // Indirect 2-point match if customer number is mentioned in SEPA end-to-end id or in free-text purpose
            string sCustomerNumber = Ai.TextDigest(CustomerNumber, 4);
            if (sCustomerNumber != null)
            {
                // The customer number can score in both the end-to-end id and the purpose, so it
                // alone can reach the 2 points that FindMatch requires.
                if ((sEntryRef != null) && (sEntryRef.Contains(sCustomerNumber))) nMatch++;
                if ((sEntryPurpose != null) && (sEntryPurpose.Contains(sCustomerNumber))) nMatch++;
            }

            // Indirect 1-point match if payee/payer name resembles partner in acct-stmt entry
            string sPayeePayerName = Ai.TextDigest(Name, 4);
            // The name must equal the entry's precomputed partner digest exactly; containment does
            // not count.
            if ((sPayeePayerName != null) && (aEntry.PayeePayerNameDigest == sPayeePayerName)) nMatch++;

            return nMatch;
        }

        /// <summary>
        /// BeginUpdate and EndUpdate bracket both setters so that the paid amount and the state
        /// change as one update. The state switches to Paid only when AmountOpen comes out exactly
        /// 0, which at SecondDunning or later also requires covering the charge and the interest.
        /// </summary>
        internal void AddPayment(decimal nAmount)
        {
            this.BeginUpdate();
            AmountPaid = m_nAmountPaid + nAmount;
            if (this.AmountOpen == 0) InvoiceState = InvoiceState.Paid;
            this.EndUpdate();
        }

        #endregion

        #region ModelObject
        public override string IconName
        {
            get { return "Invoice"; }
            set { base.IconName = value; }
        }

        /// <summary>
        /// Paid shows success, Reversed and Uncollectable show cancel, and Open shows a warning
        /// only while in default; any other state gets no overlay.
        /// </summary>
        public override ModelIconOverlay IconOverlay
        {
            get
            {
                ModelIconOverlay nIconOverlay = ModelIconOverlay.None;

                switch (m_nInvoiceState)
                {
                    case InvoiceState.Paid:
                        nIconOverlay = ModelIconOverlay.Success;
                        break;

                    case InvoiceState.Reversed:
                    case InvoiceState.Uncollectable:
                        nIconOverlay = ModelIconOverlay.Cancel;
                        break;

                    case InvoiceState.Open:
                        if (InDefault) nIconOverlay = ModelIconOverlay.Warning;
                        break;
                }

                return nIconOverlay;
            }
        }

        public override string IconText
        { get { return InvoiceTypeConverter.ToDisplayString(m_nInvoiceType); } }

        public override string Caption
        { get { return Txt.Get("Invoice_Caption"); } }

        public override DateTime SortByDate
        { get { return InvoiceDate; } }

        public override string Reference
        { get { return InvoiceNumber; } }

        public override string ListPrimaryText
        { get { return m_sPayeePayerName; } }

        /// <summary>
        /// Joins "#" plus the invoice number and the customer number with " | ", leaving out any
        /// part that is empty, e.g. "#RF7 | C12".
        /// </summary>
        public override string ListSecondaryText
        {
            get
            {
                string sText = string.Empty;

                if (!string.IsNullOrEmpty(m_sInvoiceNumber)) sText = sText + "#" + m_sInvoiceNumber;

                if (!string.IsNullOrEmpty(m_sCustomerNumber))
                {
                    if (!string.IsNullOrEmpty(sText)) sText += " | ";
                    sText += m_sCustomerNumber;
                }

                return sText;
            }
        }

        public override bool IsEmphasized
        { get { return InDefault; } }

        /// <summary>
        /// Every state other than Open renders as a ghost.
        /// </summary>
        public override bool IsGhost
        { get { return (InvoiceState != InvoiceState.Open); } }


        /// <summary>
        /// Orders by invoice date, then by ordinal invoice number, then by OID; the cast throws
        /// when the object is not an Invoice.
        /// </summary>
        public override int CompareTo(object aObject)
        {
            Invoice iOther = (Invoice)aObject;

            int iCompare = InvoiceDate.CompareTo(iOther.InvoiceDate);

            if (iCompare == 0)
                iCompare = string.CompareOrdinal(InvoiceNumber, iOther.InvoiceNumber);

            if (iCompare == 0) 
                iCompare = OID - iOther.OID;

            return iCompare;
        }

        /// <summary>
        /// Lowercases only the invoice fields and uses the filter as given, so a filter containing
        /// uppercase letters never matches.
        /// </summary>
        public override bool MatchSearchText(string sTextFilter)
        {
            bool __MatchFilter(string sInvoiceText)
            { return ((sInvoiceText != null) && (sInvoiceText.ToLowerInvariant().Contains(sTextFilter))); }


            // A null or empty filter matches every invoice.
            if (string.IsNullOrEmpty(sTextFilter)) return true;

            return (
                __MatchFilter(InvoiceNumber) ||
                __MatchFilter(CustomerNumber) ||
                __MatchFilter(Name));
        }

        /// <summary>
        /// Returns raw values for table cells; the dunning and paid columns return null when they
        /// don't apply, which leaves those cells blank. Unknown tags go to the base class.
        /// </summary>
        public override object GetTableValue(string sColumnTag)
        {
            object aValue = null;

            switch (sColumnTag)
            {
                case "InvoiceType":
                    aValue = m_nInvoiceType;
                    break;

                case "InvoiceState":
                    aValue = m_nInvoiceState;
                    break;

                case "PayeePayerName":
                    aValue = m_sPayeePayerName;
                    break;

                // Puts the invoice number and the customer number on two lines of one cell.
                case "InvoiceAndCustomerNumber":
                    aValue = m_sInvoiceNumber + Environment.NewLine + m_sCustomerNumber;
                    break;

                case "CustomerNumber":
                    aValue = m_sCustomerNumber;
                    break;

                case "InvoiceNumber":
                    aValue = m_sInvoiceNumber;
                    break;

                case "InvoiceDate":
                case "Date":
                    aValue = m_tInvoiceDate;
                    break;

                case "DueDate":
                    aValue = m_tDueDate;
                    break;

                case "Category":
                    aValue = m_sUserCategory;
                    break;

                case "CategoryIcon":
                    aValue = CategorizableObjectExtensions.GetUserCategoryIconName(this);
                    break;

                case "DunningInfo":
                    {
                        // The level text gets a second line with the dunning date only when a date
                        // is set.
                        string sValue = InvoiceDunningLevelConverter.ToDisplayString(m_nDunningLevel);
                        if (m_tDunningDate != DateTime.MinValue) 
                            sValue = sValue + Environment.NewLine + m_tDunningDate.ToShortDateString();
                        aValue = sValue;
                    }
                    break;

                case "DunningDate":
                    aValue = m_tDunningDate;
                    break;

                case "DunningLevel":
                    aValue = m_nDunningLevel;
                    break;

                case "DunningCharge":
                    // Shown only from SecondDunning on and when positive, the same level that
                    // AmountOpen uses to add the charge.
                    aValue = (m_nDunningLevel >= InvoiceDunningLevel.SecondDunning) && (m_nDunningCharge > 0) ? m_nDunningCharge : (object)null;
                    break;

                case "DunningInterestPercent":
                    aValue = (m_nDunningLevel >= InvoiceDunningLevel.SecondDunning) && (m_nDunningInterestPercent > 0) ? m_nDunningInterestPercent : (object)null;
                    break;

                case "DunningInterestAmount":
                    aValue = (m_nDunningLevel >= InvoiceDunningLevel.SecondDunning) && (m_nDunningInterestPercent > 0) ? DunningInterestAmount : (object)null;
                    break;

                case "AmountPaid":
                    // Zero or negative paid amounts leave the cell blank.
                    aValue = (m_nAmountPaid > 0) ? m_nAmountPaid : (object)null;
                    break;

                case "AmountOpen":
                    aValue = AmountOpen;
                    break;

                case "Notes":
                    aValue = m_sUserNotes;
                    break;

                default:
                    aValue = base.GetTableValue(sColumnTag);
                    break;
            }

            return aValue;
        }

        /// <summary>
        /// The enum columns cast aValue, so it must be the boxed enum that GetTableValue returns
        /// for the same tag; other tags go to the base class.
        /// </summary>
        public override string FormatTableValue(TableColumnInfo tci, object aValue)
        {
            string sText;

            switch (tci.Tag)
            {
                case "InvoiceType":
                    sText = InvoiceTypeConverter.ToDisplayString((InvoiceType)aValue);
                    break;

                case "InvoiceState":
                    sText = InvoiceStateConverter.ToDisplayString((InvoiceState)aValue);
                    break;

                case "DunningLevel":
                    sText = InvoiceDunningLevelConverter.ToDisplayString((InvoiceDunningLevel)aValue);
                    break;

                default:
                    sText = base.FormatTableValue(tci, aValue);
                    break;
            }

            return sText;
        }

        /// <summary>
        /// Ignores the aspect name and always uses the "Invoice" schema.
        /// </summary>
        protected override PaymtSchema GetReportSchema(string sAspectName = null)
        { return Model.PaymtSchemas.GetObjectSchema("Invoice"); }

        /// <summary>
        /// Formats values for reports, turning enum columns into display text; all other tags go to
        /// the base formatter.
        /// </summary>
        public override string FormatReportValue(string sColumnTag, object aValue)
        {
            // null values are emitted as the empty string
            if (aValue == null) return string.Empty;

            string sValue;

            switch (sColumnTag)
            {
                case "InvoiceType":
                    sValue = InvoiceTypeConverter.ToDisplayString((InvoiceType)aValue);
                    break;

                case "InvoiceState":
                    sValue = InvoiceStateConverter.ToDisplayString((InvoiceState)aValue);
                    break;

                case "DunningLevel":
                    sValue = InvoiceDunningLevelConverter.ToDisplayString((InvoiceDunningLevel)aValue);
                    break;

                case "DunningInterestPercent":
                    // Builds on the base text, appends a percent sign and, when interest is
                    // positive, adds the currency-formatted DunningInterestAmount in parentheses;
                    // an empty base text stays empty.
                    sValue = base.FormatReportValue(sColumnTag, aValue);
                    if (string.IsNullOrEmpty(sValue)) break;
                    sValue = sValue + " %";
                    if (DunningInterestAmount > 0) sValue = sValue + " (" + ModelAmount.FormatCurrency(DunningInterestAmount, CurrencyCode) + ")";
                    break;

                default:
                    sValue = base.FormatReportValue(sColumnTag, aValue);
                    break;
            }

            return sValue;
        }
        #endregion

        #region IPaymt
        /// <summary>
        /// An invoice has no account, bank, address, purpose or mandate data, so every
        /// IPaymtTemplate member returns null, and the mandate date returns SwiftDate.NullDate.
        /// </summary>
        Acct IPaymtTemplate.Acct
        { get { return null; } }

        string IPaymtTemplate.DomesticAcctNo
        { get { return null; } }

        string IPaymtTemplate.IBAN
        { get { return null; } }

        string IPaymtTemplate.DomesticBankCode
        { get { return null; } }

        string IPaymtTemplate.BIC
        { get { return null; } }

        SwiftTextLines IPaymtTemplate.PaymtPurpose
        { get { return null; } }

        string IPaymtTemplate.CountryCode
        { get { return null; } }

        string IPaymtTemplate.StreetName
        { get { return null; } }

        string IPaymtTemplate.TownName
        { get { return null; } }

        string IPaymtTemplate.BankName
        { get { return null; } }

        string IPaymtTemplate.BankStreetName
        { get { return null; } }

        string IPaymtTemplate.BankTownName
        { get { return null; } }

        string IPaymtTemplate.MandateId
        { get { return null; } }

        SwiftDate IPaymtTemplate.MandateDateOfSignature
        { get { return SwiftDate.NullDate; } }

        #endregion
    }
}
