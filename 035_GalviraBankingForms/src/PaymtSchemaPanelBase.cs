/*
 * Builds a payment or order entry form from a PaymtSchema, copies a Paymt or AcctStmtEntry into
 * its components, validates them and writes them back. A subclass lays out the form by calling
 * AddPaymtSchemaFields and then AddPaymtExtraFields. The first creates one component per schema
 * field tag and records it both in a tag-specific field and in m_vComponents; the second appends
 * optional category, save-payee and show-all-fields controls. The base form then drives
 * OnFormFillIn, OnFormValidate and OnFormReadOut, which skip a component the schema did not create
 * by testing its field for null. The shared PaymtLimits in m_aLimits supplies length limits and
 * validation, and it is rebuilt whenever the account or order context changes. Event handlers keep
 * dependent fields in step (BIC and bank name from the IBAN, currency from the country, VAT amount
 * against VAT rate), using FormBeginFillingIn/FormEndFillingIn so that the handlers do not trigger
 * each other.
 */
using System;
using System.Collections.Generic;
using Galvira.AppBase;
using Galvira.Crypto;
using Galvira.Forms;
using Galvira.FinModel;
using Galvira.FinTS;
using Galvira.FinTS.Segments;
using Galvira.Json;
using Galvira.Scraper;
using Galvira.Sepa;
using Galvira.Swift;
using Galvira.World;

namespace Galvira.BankingForms
{
    // ====================================================================

    public abstract class PaymtSchemaPanelBase : BankingPanelImpl
    {
        /// <summary>
        /// Every component created from a schema field, paired with that field, in schema order.
        /// _UpdateAdvancedVisibility walks this list to hide or show advanced fields, read-only
        /// fields and their sub-headers. Tags that the schema loop skips (unknown tags, or tags
        /// suppressed by model options) never enter the list. The controls added by
        /// AddPaymtExtraFields are not in it either.
        /// </summary>
        private List<(FormComponent Comp, PaymtSchemaField Field)> m_vComponents = new List<(FormComponent Comp, PaymtSchemaField Field)>();

        // ====================================================================

        public const string SETTING_SHOWADVANCEDFIELDS = "ShowAdvancedFields";
        /// <summary>
        /// Setting keys read through AppSettingsExtensions. The key above seeds the show-all-fields
        /// check box and is written back on each read-out. This key, when set, stops
        /// AddPaymtExtraFields from adding its own category field.
        /// </summary>
        public const string SETTING_NOCATEGORYFIELD    = "NoCategoryField";

        /// <summary>
        /// Application settings captured at construction; both setting keys above are read from and
        /// written to this object.
        /// </summary>
        private IAppSettings m_aSettings;
        /// <summary>
        /// Schema whose fields drive AddPaymtSchemaFields. Its Class also feeds the payment limits,
        /// and its Debit flag decides whether the save-payee check box can appear.
        /// </summary>
        private PaymtSchema m_aSchema;
        /// <summary>
        /// Set only by the two payment constructors; the order constructor does not assign it.
        /// Field setup, fill-in and the account handler compare it with DebitIncl or test it for
        /// the Coll flag.
        /// </summary>
        private PaymtType m_nPaymtType;
        /// <summary>
        /// Set only by the order constructor; the two payment constructors leave it unassigned.
        /// Throughout the class, OutboxOrderType.Unknown selects payment behaviour and any other
        /// value selects order behaviour (title, default account, limits, balance line).
        /// </summary>
        private OutboxOrderType m_nOrderType;
        /// <summary>
        /// Supplies length limits, purpose line count, supported purpose codes, amount, date and
        /// field validation, and the last error text. It is replaced in OnFormFillIn and, for
        /// orders, on every account change, so code must read this field each time rather than keep
        /// an earlier instance.
        /// </summary>
        private PaymtLimits m_aLimits;
        /// <summary>
        /// Accounts offered in the account selector. If the payment's account is not in this array,
        /// or the array is null, OnFormFillIn narrows the selector to that single account.
        /// </summary>
        private Acct[] m_vOrderAccts;
        /// <summary>
        /// Template whose values _SelectPayee treats as still untouched. It is reset to null on
        /// each fill-in, set to the form object at the first payee selection, and set to the chosen
        /// payee after every selection.
        /// </summary>
        private IPaymtTemplate m_aPayeeSelected;
        /// <summary>
        /// VAT rates whose percent strings become the VAT pad's prefix choices in the same order,
        /// so a prefix choice index is also an index into this array.
        /// </summary>
        private ModelRegionVatRate[] m_vVatRates;
        /// <summary>
        /// Counts created components whose schema field is marked Advanced. A value above zero
        /// makes AddPaymtExtraFields add the show-all-fields check box.
        /// </summary>
        private int m_nAdvancedComponentsCount;

        /// <summary>
        /// Each of the following holds the component created for one schema tag. It is null when
        /// the schema has no such field or the tag was suppressed, which is why fill-in, validation
        /// and read-out test each one for null first.
        /// </summary>
        private AcctSelectorComponent m_aAcctSelectorComp;
        /// <summary>
        /// Sub-header tagged EntryTextSubHeader. It is the only sub-header kept in its own field,
        /// because filling in an AcctStmtEntry replaces its label with the entry text.
        /// </summary>
        private FormComponent m_aEntryTextHeaderComp;
        private PaymtHeaderComponent m_aPaymtHeaderComp;
        private PayeeComponent m_aPayeeComp;
        private PayerComponent m_aPayerComp;
        /// <summary>
        /// Separate text field for the ultimate payee/payer name. Whether this field exists changes
        /// which name the payee component shows on fill-in.
        /// </summary>
        private FormTextComponent m_aUltimatePayeePayerNameTextComp;
        /// <summary>
        /// Shared by the PayeePayerAcctNo and PayeePayerAcctNoESR tags; the ESR variant also hooks
        /// a text-changed handler.
        /// </summary>
        private FormTextComponent m_aPayeeAcctNoTextComp;
        private IbanComponent m_aPayeeIBANTextComp;
        private FormTextComponent m_aPayeeBICTextComp;
        private FormTextComponent m_aPayeeBankCodeTextComp;
        private FormTextComponent m_aPayeeBankNameTextComp;
        /// <summary>
        /// Shared by the Value and Amount tags. Value creates a debit/credit pad and Amount creates
        /// a plain pad, but both are configured the same way.
        /// </summary>
        private FormCalcPadComponent m_aAmountCalcPadComp;
        private FormTextComponent m_aEndToEndTextComp;
        /// <summary>
        /// Shared by the PaymtPurpose and PaymtPurposeESR tags, which differ only in the lost-focus
        /// handler they attach.
        /// </summary>
        private FormTextComponent m_aPaymtPurposeTextComp;
        private FormSelectorComponent m_aPurposeCodeSelectorComp;
        private FormDateComponent m_aDateDateComp;
        private FormTextComponent m_aCreditorIDTextComp;
        private FormTextComponent m_aMandateIDTextComp;
        private FormDateComponent m_aDateOfSignatureDateComp;
        private FormSelectorComponent m_aSequenceTypeSelectorComp;
        private FormSelectorComponent m_aLocalInstrumentSelectorComp;
        private FormTextComponent m_aPayeeStreetNameTextComp;
        private FormTextComponent m_aPayeeTownNameTextComp;
        private CountrySelectorComponent m_aPayeeCountrySelectorComp;
        private FormTextComponent m_aPayeeBankStreetNameTextComp;
        private FormTextComponent m_aPayeeBankTownNameTextComp;
        private CurrencySelectorComponent m_aCurrencySelectorComp;
        private FormSelectorComponent m_aCostBearerSelectorComp;
        private FormSelectorComponent m_aCostBearerAcctSelectorComp;
        private FormSelectorComponent m_aIntRemittMethodSelectorComp;
        private FormSelectorComponent m_aIntRemittInstructionCodeSelectorComp;
        private FormTextComponent m_aIntRemittInstructionTextComp;
        private FormDateComponent m_aEntryDateDateComp;
        private FormDateComponent m_aValueDateDateComp;
        private FormDateComponent m_aTransactionDateDateComp;
        private FormDateComponent m_aAnalysisDateComp;
        private FormTextComponent m_aEntryTextTextComp;
        private FormTextComponent m_aPrimanotaTextComp;
        private FormTextComponent m_aPmtInfIdTextComp;
        private FormTextComponent m_aBankRefTextComp;
        private FlagSelectorComponent m_aFlagSelectorComp;
        private FormTextComponent m_aNotesTextComp;
        /// <summary>
        /// VAT amount pad whose prefix choice is the VAT rate. Its two handlers recompute the
        /// amount from the rate and the rate from the amount.
        /// </summary>
        private FormCalcPadComponent m_aVatAmountCalcPadComp;
        private FormCalcPadComponent m_aInstdAmtCalcPadComp;
        private FormCalcPadComponent m_aChrgsAmtCalcPadComp;
        private CategoryComponent m_aCategoryComp;
        /// <summary>
        /// Created only by AddPaymtExtraFields. When it is checked at read-out, the payment is
        /// saved as a payee.
        /// </summary>
        private FormCheckBoxComponent m_aSavePayeeCheckBox;
        /// <summary>
        /// Created only by AddPaymtExtraFields, and only when there are advanced fields. Its state
        /// controls their visibility and is persisted in the settings.
        /// </summary>
        private FormCheckBoxComponent m_aShowAllFieldsCheckBox;

        // ====================================================================

        protected PaymtSchemaPanelBase(Paymt aPaymt) : base(aPaymt.Model)
        {
            // Payment constructor. It looks up the schema from the payment's class and debit flag,
            // and takes the selectable accounts and the initial limits from the payment type.
            m_aSettings = App.Singleton.Settings;

            m_aSchema = aPaymt.Model.PaymtSchemas.GetPaymtSchema(aPaymt.Class, aPaymt.Debit);
            m_nPaymtType = aPaymt.Type;
            m_aLimits = new PaymtLimits(m_nPaymtType, aPaymt.Class);

            m_vOrderAccts = aPaymt.Model.Accts.GetPaymtAccts(m_nPaymtType);
        }

        /// <summary>
        /// Constructor for a caller that already has the schema and the account list. The limits
        /// come from the given payment type and the schema's class.
        /// </summary>
        protected PaymtSchemaPanelBase(Model aModel, PaymtSchema aSchema, Acct[] vOrderAccts, PaymtType nPaymtType) : base(aModel)
        {
            m_aSettings = App.Singleton.Settings;

            m_aSchema = aSchema;
            m_nPaymtType = nPaymtType;
            m_aLimits = new PaymtLimits(nPaymtType, aSchema.Class);

            m_vOrderAccts = vOrderAccts;
        }

        /// <summary>
        /// Order constructor. Schema, accounts and initial limits all come from the order type. The
        /// limits start without an account (null) and are rebuilt for the real account in
        /// OnFormFillIn.
        /// </summary>
        protected PaymtSchemaPanelBase(Model aModel, OutboxOrderType nOrderType) : base(aModel)
        {
            m_aSettings = App.Singleton.Settings;

            m_aSchema = aModel.PaymtSchemas.GetOrderSchema(nOrderType);
            m_nOrderType = nOrderType;
            m_aLimits = new PaymtLimits((Acct)null, nOrderType);

            m_vOrderAccts = aModel.Accts.GetOrderAccts(nOrderType);
        }

        /// <summary>
        /// Current limits. Because m_aLimits is replaced on fill-in and on account changes, callers
        /// get the instance in force at the time of the call.
        /// </summary>
        internal PaymtLimits Limits
        {
            get { return m_aLimits; }
        }

        protected OutboxOrderType OrderType
        {
            get { return m_nOrderType; }
        }

        // Init

        protected virtual void OnSelectedAcctChanged()
        {
        }

        /// <summary>
        /// Walks the schema in order and appends one form component per field, so the schema's
        /// field order is the on-screen order. A field may first move the layout to the next
        /// column. Sub-headers and plain text fields are added by label, and every other field is
        /// dispatched on its tag; a tag not handled below adds nothing. This must run before
        /// AddPaymtExtraFields, which relies on m_aCategoryComp and m_nAdvancedComponentsCount set
        /// here, and before the form is filled in.
        /// </summary>
        protected void AddPaymtSchemaFields()
        {
            foreach (PaymtSchemaField aField in m_aSchema)
            {
                string sTag = aField.Tag;
                string sLabel = aField.Label;
                FormComponent aComp = null;

                if (aField.NextColumn)
                {
                    NextColumn();
                }

                if (aField.IsSubHeader)
                {
                    aComp = AddHeader(sLabel);
                    // Only this sub-header is remembered, because fill-in relabels it with the
                    // entry text.
                    if (sTag == "EntryTextSubHeader")
                    {
                        m_aEntryTextHeaderComp = aComp;
                    }
                }
                else if (aField.IsText)
                {
                    aComp = AddSmallText(aField.Label);
                }
                else
                {
                    switch (sTag)
                    {
                    case "Acct":
                    {
                        // The account selector is mandatory whatever the schema says. Its change
                        // handler rebuilds limits and updates the fields that depend on the
                        // account.
                        m_aAcctSelectorComp = AddAcctSelectorComponent(aField.Label);
                        m_aAcctSelectorComp.Accts = m_vOrderAccts;
                        m_aAcctSelectorComp.Mandatory = true;
                        m_aAcctSelectorComp.SelectedAcctChanged += AcctSelectorComp_SelectedAcctChanged;
                        aComp = m_aAcctSelectorComp;
                        break;
                    }

                    case "PaymtHeader":
                    {
                        m_aPaymtHeaderComp = AddPaymtHeaderComponent(aField.Label);
                        aComp = m_aPaymtHeaderComp;
                        break;
                    }

                    case "PayeePayerName":
                    {
                        m_aPayeeComp = AddPayeeComponent(aField.Label);
                        // The payee component is allowed to create new payees. Its lengths come
                        // from the schema here, but _UpdateLimits later overwrites MaxLength from
                        // the limits.
                        m_aPayeeComp.Options = PayeeComponentOptions.AllowCreatePayee;
                        _SetupTextBaseComponent(m_aPayeeComp, aField);
                        m_aPayeeComp.PayeeSelected += PayeeComp_PayeeSelected;
                        aComp = m_aPayeeComp;
                        break;
                    }

                    case "PayerName":
                    {
                        m_aPayerComp = AddPayerComponent(aField.Label);
                        _SetupTextBaseComponent(m_aPayerComp, aField);
                        m_aPayerComp.PayerSelected += PayerComp_PayerSelected;
                        aComp = m_aPayerComp;
                        break;
                    }

                    case "PayeePayerInformationalName":
                    {
                        m_aUltimatePayeePayerNameTextComp = _AddTextComponent(aField);
                        aComp = m_aUltimatePayeePayerNameTextComp;
                        break;
                    }

                    case "PayeePayerAcctNo":
                    {
                        m_aPayeeAcctNoTextComp = _AddTextComponent(aField);
                        aComp = m_aPayeeAcctNoTextComp;
                        break;
                    }

                    case "PayeePayerAcctNoESR":
                    {
                        // Assigns the same field as the PayeePayerAcctNo tag. If a schema had both
                        // tags, the component created later would be the one held in
                        // m_aPayeeAcctNoTextComp.
                        m_aPayeeAcctNoTextComp = _AddTextComponent(aField);
                        m_aPayeeAcctNoTextComp.TextChanged += PayeeAcctNoESR_TextChanged;
                        aComp = m_aPayeeAcctNoTextComp;
                        break;
                    }

                    case "PayeePayerIBAN":
                    {
                        m_aPayeeIBANTextComp = AddIbanComponent(aField.Label);
                        // OnlySEPA is set before the schema setup. Two handlers are attached: a
                        // text change forces a new BIC and bank name, and a helper selection
                        // copies its country, bank and account data into the other fields.
                        m_aPayeeIBANTextComp.OnlySEPA = true;
                        _SetupTextBaseComponent(m_aPayeeIBANTextComp, aField);
                        m_aPayeeIBANTextComp.TextChanged += PayeeIBAN_TextChanged;
                        m_aPayeeIBANTextComp.IbanHelperSelection += PayeeIBAN_IbanHelperSelection;
                        aComp = m_aPayeeIBANTextComp;
                        break;
                    }

                    case "PayeePayerBIC":
                    {
                        m_aPayeeBICTextComp= _AddTextComponent(aField);
                        // On losing focus, the BIC is refilled from the IBAN only while the BIC
                        // box is empty.
                        m_aPayeeBICTextComp.LostFocus += PayeeBIC_LostFocus;
                        aComp = m_aPayeeBICTextComp;
                        break;
                    }

                    case "PayeePayerBankCode":
                    {
                        m_aPayeeBankCodeTextComp = _AddTextComponent(aField);
                        aComp = m_aPayeeBankCodeTextComp;
                        break;
                    }

                    case "PayeePayerBankName":
                    {
                        m_aPayeeBankNameTextComp = _AddTextComponent(aField);
                        // On losing focus, the bank name is refilled from the IBAN only while the
                        // box is empty.
                        m_aPayeeBankNameTextComp.LostFocus += PayeeBankNameTextComp_LostFocus;
                        aComp = m_aPayeeBankNameTextComp;
                        break;
                    }

                    case "Value":
                    {
                        // NonZero is true only when the field's trim setting is
                        // PaymtSchemaFieldTrim.NonZero. The same three lines configure the Amount
                        // variant and the other amount pads below.
                        m_aAmountCalcPadComp = AddDebitCreditCalcPadComponent(aField.Label);
                        m_aAmountCalcPadComp.Mandatory = aField.Mandatory;
                        m_aAmountCalcPadComp.Enabled = !aField.ReadOnly;
                        m_aAmountCalcPadComp.NonZero = (aField.FieldTrim == PaymtSchemaFieldTrim.NonZero);
                        aComp = m_aAmountCalcPadComp;
                        break;
                    }

                    case "Amount":
                    {
                        m_aAmountCalcPadComp = AddCalcPadComponent(aField.Label);
                        m_aAmountCalcPadComp.Mandatory = aField.Mandatory;
                        m_aAmountCalcPadComp.Enabled = !aField.ReadOnly;
                        m_aAmountCalcPadComp.NonZero = (aField.FieldTrim == PaymtSchemaFieldTrim.NonZero);
                        aComp = m_aAmountCalcPadComp;
                        break;
                    }

                    case "Date":
                    {
                        m_aDateDateComp = _AddDateComponent(aField);
                        aComp = m_aDateDateComp;
                        break;
                    }

                    case "EndToEndId":
                    {
                        m_aEndToEndTextComp = _AddTextComponent(aField);
                        aComp = m_aEndToEndTextComp;
                        break;
                    }

                    case "PaymtPurpose":
                    {
                        m_aPaymtPurposeTextComp = _AddTextComponent(aField);
                        // On losing focus, the purpose text is reformatted through the current
                        // limits.
                        m_aPaymtPurposeTextComp.LostFocus += Purpose_LostFocus;
                        aComp = m_aPaymtPurposeTextComp;
                        break;
                    }

                    case "PaymtPurposeESR":
                    {
                        m_aPaymtPurposeTextComp = _AddTextComponent(aField);
                        m_aPaymtPurposeTextComp.LostFocus += PaymtPurposeESR_LostFocus;
                        aComp = m_aPaymtPurposeTextComp;
                        break;
                    }

                    case "PurposeCode":
                    {
                        m_aPurposeCodeSelectorComp = _AddSelectorComponent(aField);
                        // Items come from m_aLimits.SupportedPurposeCodes. _UpdateLimits rebuilds
                        // them whenever the limits change.
                        _SetPurpCdItems();
                        aComp = m_aPurposeCodeSelectorComp;
                        break;
                    }

                    case "Category":
                    {
                        // Without categories in the model this tag adds nothing.
                        // AddPaymtExtraFields then skips its own category field too, because it
                        // also checks HaveCategories.
                        if (!Model.HaveCategories)
                        {
                            break;
                        }

                        m_aCategoryComp = AddCategoryComponent(aField.Label);
                        m_aCategoryComp.CategorySelected += CategoryComp_CategorySelected;
                        _SetupTextBaseComponent(m_aCategoryComp, aField);

                        aComp = m_aCategoryComp;
                        break;
                    }

                    case "CreditorId":
                    {
                        m_aCreditorIDTextComp = _AddTextComponent(aField);
                        // On losing focus, the creditor ID is captured again, and a lone asterisk
                        // is expanded first.
                        m_aCreditorIDTextComp.LostFocus += CreditorId_LostFocus;
                        aComp = m_aCreditorIDTextComp;
                        break;
                    }

                    case "MandateId":
                    {
                        m_aMandateIDTextComp = _AddTextComponent(aField);
                        aComp = m_aMandateIDTextComp;
                        break;
                    }

                    case "MandateDateOfSignature":
                    {
                        m_aDateOfSignatureDateComp = _AddDateComponent(aField);
                        aComp = m_aDateOfSignatureDateComp;
                        break;
                    }

                    case "SeqTp":
                    {
                        m_aSequenceTypeSelectorComp = _AddSelectorComponent(aField);
                        // bNoZ is true when the payment type has the Coll flag or the order type
                        // is ccx. The same flag goes to both converter calls, so the descriptions
                        // and codes stay aligned index by index.
                        bool bNoZ = ((m_nPaymtType & PaymtType.Coll) != 0 || m_nOrderType == OutboxOrderType.ccx);
                        m_aSequenceTypeSelectorComp.SetItems(SepaSequenceTypeConverter.GetAllDescriptions(bNoZ),
                            SepaSequenceTypeConverter.GetAllCodes(bNoZ));
                        aComp = m_aSequenceTypeSelectorComp;
                        break;
                    }

                    case "LclInstrmCd":
                    {
                        m_aLocalInstrumentSelectorComp = _AddSelectorComponent(aField);
                        m_aLocalInstrumentSelectorComp.SetItems(SepaLocalInstrumentCodeConverter.GetAllDescriptions(),
                            SepaLocalInstrumentCodeConverter.GetAllCodes());
                        aComp = m_aLocalInstrumentSelectorComp;
                        break;
                    }

                    case "PayeePayerStreetName":
                    {
                        m_aPayeeStreetNameTextComp = _AddTextComponent(aField);
                        aComp = m_aPayeeStreetNameTextComp;
                        break;
                    }

                    case "PayeePayerTownName":
                    {
                        m_aPayeeTownNameTextComp = _AddTextComponent(aField);
                        aComp = m_aPayeeTownNameTextComp;
                        break;
                    }

                    case "PayeePayerCountryCode":
                    {
                        // Country and currency selectors are built directly, not through the text
                        // setup helper, so only Mandatory and Enabled come from the schema.
                        m_aPayeeCountrySelectorComp = AddCountrySelectorComponent(sLabel);
                        m_aPayeeCountrySelectorComp.Mandatory = aField.Mandatory;
                        m_aPayeeCountrySelectorComp.Enabled = !aField.ReadOnly;
                        m_aPayeeCountrySelectorComp.Countries = WorldInfo.GetCountries();
                        // Outside fill-in, changing the country selects that country's currency.
                        m_aPayeeCountrySelectorComp.SelectedCountryChanged += PayeeCountry_SelectedCountryChanged;
                        aComp = m_aPayeeCountrySelectorComp;
                        break;
                    }

                    case "PayeePayerBankStreetName":
                    {
                        m_aPayeeBankStreetNameTextComp = _AddTextComponent(aField);
                        aComp = m_aPayeeBankStreetNameTextComp;
                        break;
                    }

                    case "PayeePayerBankTownName":
                    {
                        m_aPayeeBankTownNameTextComp = _AddTextComponent(aField);
                        aComp = m_aPayeeBankTownNameTextComp;
                        break;
                    }

                    case "CurrencyCode":
                    {
                        m_aCurrencySelectorComp = AddCurrencySelectorComponent(sLabel);
                        m_aCurrencySelectorComp.Mandatory = aField.Mandatory;
                        m_aCurrencySelectorComp.Enabled = !aField.ReadOnly;
                        // Only currencies of type WorldCurrencyTypes.Active are offered.
                        m_aCurrencySelectorComp.Currencies = WorldInfo.GetCurrencies(WorldCurrencyTypes.Active);
                        m_aCurrencySelectorComp.SelectedCurrencyChanged += CurrencySelectorComp_SelectedCurrencyChanged;
                        aComp = m_aCurrencySelectorComp;
                        break;
                    }

                    case "CostBearer":
                    {
                        m_aCostBearerSelectorComp = _AddSelectorComponent(aField);
                        m_aCostBearerSelectorComp.SetItems(IntRemittCostBearerConverter.GetAllDescriptions(),
                            IntRemittCostBearerConverter.GetAllCodes());
                        aComp = m_aCostBearerSelectorComp;
                        break;
                    }

                    case "CostBearerAcct":
                    {
                        m_aCostBearerAcctSelectorComp = _AddSelectorComponent(aField);
                        // Offers own accounts filtered with AcctFlags.SupportPaymtAway. At
                        // read-out the selected object is expected to be an Acct, whose OID is
                        // stored.
                        m_aCostBearerAcctSelectorComp.SetObjects(Model.Accts.GetAccts(
                            AcctTypes.Own, true, true, AcctFlags.SupportPaymtAway));
                        aComp = m_aCostBearerAcctSelectorComp;
                        break;
                    }

                    case "IntRemittMethod":
                    {
                        m_aIntRemittMethodSelectorComp = _AddSelectorComponent(aField);
                        // The null choice text is the converter's description for null, so leaving
                        // the method unset is a visible choice.
                        m_aIntRemittMethodSelectorComp.NullChoiceText = 
                            IntRemittPaymtMethodConverter.GetDescription(null);
                        m_aIntRemittMethodSelectorComp.SetItems(IntRemittPaymtMethodConverter.GetAllDescriptions(),
                            IntRemittPaymtMethodConverter.GetAllCodes());
                        aComp = m_aIntRemittMethodSelectorComp;
                        break;
                    }

                    case "IntRemittInstructionCode":
                    {
                        m_aIntRemittInstructionCodeSelectorComp = _AddSelectorComponent(aField);
                        m_aIntRemittInstructionCodeSelectorComp.SetItems(IntRemittInstructionCodeConverter.GetAllDescriptions(),
                            IntRemittInstructionCodeConverter.GetAllCodes());
                        aComp = m_aIntRemittInstructionCodeSelectorComp;
                        break;
                    }

                    case "IntRemittInstructionText":
                    {
                        m_aIntRemittInstructionTextComp = _AddTextComponent(aField);
                        aComp = m_aIntRemittInstructionTextComp;
                        break;
                    }

                    case "EntryDate":
                    {
                        m_aEntryDateDateComp = _AddDateComponent(aField);
                        aComp = m_aEntryDateDateComp;
                        break;
                    }

                    case "ValueDate":
                    {
                        m_aValueDateDateComp = _AddDateComponent(aField);
                        aComp = m_aValueDateDateComp;
                        break;
                    }

                    case "TransactionDate":
                    {
                        m_aTransactionDateDateComp = _AddDateComponent(aField);
                        aComp = m_aTransactionDateDateComp;
                        break;
                    }

                    case "AnalysisDate":
                    {
                        // Like the category field, the analysis date is added only when the model
                        // has categories.
                        if (!Model.HaveCategories)
                        {
                            break;
                        }

                        m_aAnalysisDateComp = _AddDateComponent(aField);
                        aComp = m_aAnalysisDateComp;
                        break;
                    }

                    case "EntryText":
                    {
                        m_aEntryTextTextComp = _AddTextComponent(aField);
                        aComp = m_aEntryTextTextComp;
                        break;
                    }

                    case "Primanota":
                    {
                        m_aPrimanotaTextComp = _AddTextComponent(aField);
                        aComp = m_aPrimanotaTextComp;
                        break;
                    }

                    case "OriginatorId":
                    {
                        m_aPmtInfIdTextComp = _AddTextComponent(aField);
                        aComp = m_aPmtInfIdTextComp;
                        break;
                    }

                    case "BankRef":
                    {
                        m_aBankRefTextComp = _AddTextComponent(aField);
                        aComp = m_aBankRefTextComp;
                        break;
                    }

                    // The flag selector's tag is the constant ICONNAME_FLAGICONPREFIX. The field
                    // is skipped when ModelOEM.NoAcctFlags is set.
                    case ICONNAME_FLAGICONPREFIX:
                    {
                        if (ModelOEM.NoAcctFlags)
                        {
                            break;
                        }

                        m_aFlagSelectorComp = AddFlagSelectorComponent(aField.Label);
                        m_aFlagSelectorComp.Enabled = !aField.ReadOnly;
                        aComp = m_aFlagSelectorComp;
                        break;
                    }

                    case "Notes":
                    {
                        m_aNotesTextComp = _AddTextComponent(aField);
                        aComp = m_aNotesTextComp;
                        break;
                    }

                    case "VatAmount":
                    {
                        // When ModelOEM.NoVAT is set, no VAT pad is created, so the VAT handlers
                        // and VAT read-out never run.
                        if (ModelOEM.NoVAT)
                        {
                            break;
                        }

                        m_aVatAmountCalcPadComp = AddCalcPadComponent(aField.Label);
                        m_aVatAmountCalcPadComp.Mandatory = aField.Mandatory;
                        m_aVatAmountCalcPadComp.Enabled = !aField.ReadOnly;
                        m_aVatAmountCalcPadComp.NonZero = (aField.FieldTrim == PaymtSchemaFieldTrim.NonZero);
                        // The rate list is kept so that VatAmountCalcPadComp_PrefixChoiceChanged
                        // can map a chosen prefix index back to a percentage; vTexts[j] is the
                        // display string of m_vVatRates[j].
                        m_vVatRates = ModelRegionVatRate.GetDefaultVatRates(false);
                        string[] vTexts = new string[m_vVatRates.Length];
                        for (int j = 0; j < m_vVatRates.Length; j++)
                        {
                            vTexts[j] = m_vVatRates[j].VatPercentString;
                        }
                        m_aVatAmountCalcPadComp.PrefixChoices = vTexts;
                        m_aVatAmountCalcPadComp.PrefixChoiceChanged += VatAmountCalcPadComp_PrefixChoiceChanged;
                        m_aVatAmountCalcPadComp.AmountChanged += VatAmountCalcPadComp_AmountChanged;
                        aComp = m_aVatAmountCalcPadComp;
                        break;
                    }

                    case "InstdAmt":
                    {
                        m_aInstdAmtCalcPadComp = AddCalcPadComponent(aField.Label);
                        m_aInstdAmtCalcPadComp.Mandatory = aField.Mandatory;
                        m_aInstdAmtCalcPadComp.Enabled = !aField.ReadOnly;
                        m_aInstdAmtCalcPadComp.NonZero = (aField.FieldTrim == PaymtSchemaFieldTrim.NonZero);
                        aComp = m_aInstdAmtCalcPadComp;
                        break;
                    }

                    case "ChrgsAmt":
                    {
                        m_aChrgsAmtCalcPadComp = AddCalcPadComponent(aField.Label);
                        m_aChrgsAmtCalcPadComp.Mandatory = aField.Mandatory;
                        m_aChrgsAmtCalcPadComp.Enabled = !aField.ReadOnly;
                        m_aChrgsAmtCalcPadComp.NonZero = (aField.FieldTrim == PaymtSchemaFieldTrim.NonZero);
                        aComp = m_aChrgsAmtCalcPadComp;
                        break;
                    }

                    default:
                    {
                        break;
                    }
                    }
                }
                // Only created components are recorded; suppressed or unknown tags leave aComp
                // null.
                if (aComp != null)
                {
                    // The schema name replaces the component name only when it is non-empty.
                    // _ErrorWithLabel falls back to this name when a component has no label.
                    if (!String.IsNullOrEmpty(aField.Name))
                    {
                        aComp.Name = aField.Name;
                    }
                    m_vComponents.Add((aComp, aField));

                    if (aField.Advanced)
                    {
                        m_nAdvancedComponentsCount++;
                    }
                }
            }

            // Preference order is the amount pad first and the notes field second, each only if it
            // is selectable and enabled. If neither qualifies, the default component is left
            // unchanged.
            if (m_nPaymtType == PaymtType.DebitIncl)
            {
                // Set default component on debit direct debit
                if (m_aAmountCalcPadComp != null && m_aAmountCalcPadComp.Selectable && m_aAmountCalcPadComp.Enabled)
                {
                    SetDefaultComponent(m_aAmountCalcPadComp);
                }
                else 
                if (m_aNotesTextComp != null && m_aNotesTextComp.Selectable && m_aNotesTextComp.Enabled)
                {
                    SetDefaultComponent(m_aNotesTextComp);
                }
            }
        }

        /// <summary>
        /// Appends optional controls after the schema fields. A single divider precedes them, and
        /// only when at least one control is added. Call this after AddPaymtSchemaFields so that a
        /// schema-supplied category component and the advanced field count are already known.
        /// </summary>
        protected void AddPaymtExtraFields()
        {
            // A category field is added only if the setting does not turn it off, the model has
            // categories, and the schema has not already created one.
            bool bAddCategoryField = 
                !AppSettingsExtensions.GetBoolValue(m_aSettings, SETTING_NOCATEGORYFIELD) && 
                Model.HaveCategories && m_aCategoryComp == null;
            // The save-payee check box appears only on order panels (order type not Unknown) whose
            // schema is debit, and only when payees are not disabled.
            bool bAddAssignCategoryControls =
                (m_nOrderType != OutboxOrderType.Unknown) && m_aSchema.Debit && !ModelOEM.NoPayees;
            bool bAddAdvancedFieldsControls = 
                m_nAdvancedComponentsCount > 0;
            if (bAddCategoryField || bAddAssignCategoryControls || bAddAdvancedFieldsControls)
            {
                AddDivider();

                if (bAddCategoryField)
                {
                    m_aCategoryComp = AddCategoryComponent(Txt.Get("PaymtSchemaPanelBase_CategoryLabel"));
                }
                if (bAddAssignCategoryControls)
                {
                    m_aSavePayeeCheckBox = AddCheckBoxComponent(String.Empty,
                        Txt.Get("PaymtSchemaPanelBase_SavePayeeCheckbox"));
                }
                if (bAddAdvancedFieldsControls)
                {
                    m_aShowAllFieldsCheckBox = AddCheckBoxComponent(String.Empty, 
                        Txt.Get("PaymtSchemaPanelBase_ShowAllFieldsCheckBox"));
                    m_aShowAllFieldsCheckBox.EnabledWhen = FormComponentEnable.Always;
                    // The initial state comes from the persisted setting, and OnFormReadOut writes
                    // the current state back.
                    m_aShowAllFieldsCheckBox.Checked = 
                        AppSettingsExtensions.GetBoolValue(m_aSettings, SETTING_SHOWADVANCEDFIELDS);
                    // Toggling re-runs _UpdateAdvancedVisibility at once.
                    m_aShowAllFieldsCheckBox.CheckedChanged += ShowAllFieldsCheckBox_CheckedChanged;
                }
            }
        }

        /// <summary>
        /// Relabels the payee component if the schema created one; otherwise it does nothing.
        /// </summary>
        protected void SetPayeePayerNameLabel(string sLabel)
        {
            if (m_aPayeeComp != null)
            {
                m_aPayeeComp.Label = sLabel;
            }
        }

        protected CategoryComponent CategoryComponent
        {
            get { return m_aCategoryComp; }
        }

        protected FlagSelectorComponent FlagSelectorComponent
        {
            get { return m_aFlagSelectorComp; }
        }

        // ReadIn and Update

        protected override void OnFormFillIn(object aObject)
        {
            // Copies the payment into every created component in a fixed sequence. Title, account
            // and limits come first, because later steps depend on the selected account and on
            // m_aLimits (purpose line count, creditor ID fallback). Statement-only fields are
            // filled only when the object is an AcctStmtEntry. The object itself may change: a
            // missing account is replaced by a default one, and an entry's ReadStatus is set. The
            // method ends by filling BIC and bank name where empty, setting advanced visibility
            // and applying length limits.
            Paymt aPaymt = (Paymt)aObject;
            AcctStmtEntry aEntry = aPaymt as AcctStmtEntry;
            AcctPaymt aAcctPaymt = aPaymt as AcctPaymt;

            // Clears any payee remembered from an earlier fill-in, so that _SelectPayee compares
            // against this payment's own values.
            m_aPayeeSelected = null;

            // Set Title

            if (m_nOrderType != OutboxOrderType.Unknown)   // Order
            {
                FormTitle = OutboxOrderTypeConverter.GetOrderTypeText(m_nOrderType);

                if (aPaymt.Acct == null)
                {
                    // Assigns a default order account when the payment has none, so the limits
                    // below can be built for an account.
                    aPaymt.Acct = Model.Accts.ChooseDefaultOrderAcct(m_nOrderType, null);
                }

                // Rebuilds the limits with the now-known account, replacing the account-less
                // instance from the order constructor.
                m_aLimits = new PaymtLimits(aPaymt.Acct, m_nOrderType);
            }
            else                                           // Paymt
            {
                FormTitle = aPaymt.Caption;

                if (aPaymt.Acct == null)
                {
                    aPaymt.Acct = Model.Accts.ChooseDefaultPaymtAcct(m_nPaymtType, null);
                }

                // Payment panels rebuild limits from type and schema class, independent of the
                // account.
                m_aLimits = new PaymtLimits(m_nPaymtType, m_aSchema.Class);
            }

            // Acct

            if (m_aAcctSelectorComp != null)
            {
                // Acct could have been deleted meanwhile

                if (m_vOrderAccts == null || Array.IndexOf(m_vOrderAccts, aPaymt.Acct) < 0)
                {
                    // Shows only the payment's own account when it is missing from the offered
                    // list, so the selection below can match it.
                    m_aAcctSelectorComp.Accts = new Acct[] { aPaymt.Acct };
                }

                m_aAcctSelectorComp.SelectedAcct = aPaymt.Acct;

                switch (m_nOrderType)
                {
                // For payment postings, the account stays changeable only while the payment is
                // local.
                case OutboxOrderType.Unknown:
                {
                    // Payment posting: Only own accts allowed

                    m_aAcctSelectorComp.Enabled = aPaymt.IsLocal;
                    break;
                }

                // These four order types lock the account; every other order type leaves it
                // selectable.
                case OutboxOrderType.msp:
                case OutboxOrderType.cst:
                case OutboxOrderType.mcz:
                case OutboxOrderType.pei:
                {
                    m_aAcctSelectorComp.Enabled = false;
                    break;
                }

                default:
                {
                    m_aAcctSelectorComp.Enabled = true;
                    break;
                }
                }
            }

            // PayeePayerName

            if (m_aPayeeComp != null)
            {
                // Offers payees of both kinds, but marks the component as payee type.
                m_aPayeeComp.Payees = aPaymt.Model.Payees.GetPayees(PayeeTypes.Both, null);
                m_aPayeeComp.PayeeType = PayeeTypes.Payee;

                // Without a separate ultimate-name field, the payee box shows the ultimate name
                // when present and the plain name otherwise. With that field, the two names go to
                // separate boxes.
                if (m_aUltimatePayeePayerNameTextComp == null)
                {
                    m_aPayeeComp.Text = aPaymt.UltimatePayeePayerName ?? aPaymt.PayeePayerName;
                }
                else
                {
                    m_aPayeeComp.Text = aPaymt.PayeePayerName;
                }
            }

            // PayeePayerName

            if (m_aPayerComp != null)
            {
                m_aPayerComp.Payers = aPaymt.Model.Payers.GetPayers(false);
                m_aPayerComp.Text = aPaymt.PayeePayerName;
            }

            // PayeePayerInformationalName

            if (m_aUltimatePayeePayerNameTextComp != null)
            {
                m_aUltimatePayeePayerNameTextComp.Text = aPaymt.UltimatePayeePayerName;
            }

            // PaymtHeader

            if (m_aPaymtHeaderComp != null)
            {
                // The header name prefers the ultimate name. When both names exist, the plain name
                // appears as the first text line further below.
                m_aPaymtHeaderComp.PayeeName = aPaymt.UltimatePayeePayerName ?? aPaymt.PayeePayerName;
            }

            // PayeePayerAcctNo

            if (m_aPayeeAcctNoTextComp != null)
            {
                string sAcctNo = aPaymt.PayeePayerAcctNo;
                // A valid IBAN stored as the account number is shown formatted; any other account
                // number is shown as stored.
                if (SepaIBAN.IsValid(sAcctNo))
                {
                    sAcctNo = SepaIBAN.Format(sAcctNo);
                }
                m_aPayeeAcctNoTextComp.Text = sAcctNo;
            }

            // PayeePayerIBAN

            if (m_aPayeeIBANTextComp != null)
            {
                // If the stored account number is not a valid IBAN, an IBAN is derived with
                // country code DE from the stored bank code and account number, and shown as
                // returned.
                if (SepaIBAN.IsValid(aPaymt.PayeePayerAcctNo))
                {
                    m_aPayeeIBANTextComp.Text = aPaymt.PayeePayerAcctNo;
                }
                else
                {
                    // Create IBAN from bank code and acct no

                    Model.DetermineIBAN("DE", aPaymt.PayeePayerBankCode, aPaymt.PayeePayerAcctNo,
                        out string sIBAN, out string sErrorText);
                    m_aPayeeIBANTextComp.Text = sIBAN;
                }
            }

            // PayeePayerBIC

            if (m_aPayeeBICTextComp != null)
            {
                // BIC sources in order: the stored bank code if it is itself a valid BIC, else a
                // BIC determined from a valid IBAN in the account number, else an empty box.
                if (SepaBIC.IsValid(aPaymt.PayeePayerBankCode))
                {
                    m_aPayeeBICTextComp.Text = aPaymt.PayeePayerBankCode;
                }
                else if (SepaIBAN.IsValid(aPaymt.PayeePayerAcctNo))
                {
                    m_aPayeeBICTextComp.Text = Model.DetermineBIC(aPaymt.PayeePayerAcctNo);
                }
                else
                {
                    m_aPayeeBICTextComp.Text = null;
                }
            }

            // PayeePayerBankCode

            if (m_aPayeeBankCodeTextComp != null)
            {
                m_aPayeeBankCodeTextComp.Text = aPaymt.PayeePayerBankCode;
            }

            // PayeePayerBankName

            if (m_aPayeeBankNameTextComp != null)
            {
                m_aPayeeBankNameTextComp.Text = aPaymt.PayeePayerBankName;
            }

            // Value, Amount

            if (m_aAmountCalcPadComp != null)
            {
                // Sign, amount, decimals and currency symbol all come from the payment. The
                // balance line is then set for the order types that _SetBalanceText covers.
                m_aAmountCalcPadComp.Debit = aPaymt.Debit;
                m_aAmountCalcPadComp.Amount = aPaymt.Amount;
                m_aAmountCalcPadComp.Decimals = aPaymt.CurrencyDecimals;
                m_aAmountCalcPadComp.CurrencySymbol = WorldInfo.GetCurrencySymbol(aPaymt.CurrencyCode);

                _SetBalanceText();
            }

            // PaymtHeader

            if (m_aPaymtHeaderComp != null)
            {
                m_aPaymtHeaderComp.Value = aPaymt.DecValue;
                m_aPaymtHeaderComp.Currency = aPaymt.CurrencyCode;
            }

            // Date

            if (m_aDateDateComp != null)
            {
                m_aDateDateComp.Date = aPaymt.ScheduledDate.ToDateTime();

                // in receipts disable this field

                if (aAcctPaymt != null)
                {
                    // For an AcctPaymt, the date stays editable only when its BatchPaymtType is
                    // Unknown; other payment kinds keep the schema's setting.
                    m_aDateDateComp.Enabled = (aAcctPaymt.BatchPaymtType == BatchPaymtTypes.Unknown);
                }
            }

            // PaymtHeader

            if (m_aPaymtHeaderComp != null)
            {
                m_aPaymtHeaderComp.Date = aPaymt.Date;
            }

            // PaymtHeader

            if (m_aPaymtHeaderComp != null)
            {
                var vLines = new List<string>();

                // When both names are present, the plain name becomes an informational line above
                // the purpose lines, since the header name already shows the ultimate one.
                if (aPaymt.UltimatePayeePayerName != null && aPaymt.PayeePayerName != null)
                {
                    vLines.Add(aPaymt.PayeePayerName); // Informational part of PayeePayer field
                }
                vLines.AddRange(aPaymt.PaymtPurpose.ToArray());

                m_aPaymtHeaderComp.TextLines = vLines.ToArray();
            }

            // EndToEndId

            if (m_aEndToEndTextComp != null)
            {
                m_aEndToEndTextComp.Text = aPaymt.EndToEndId;
            }

            // PaymtPurpose

            if (m_aPaymtPurposeTextComp != null)
            {
                // With a one-line limit, the purpose lines are joined by spaces: for example,
                // lines 'Invoice 12' and 'Customer 7' become 'Invoice 12 Customer 7'. Otherwise
                // the text is the purpose object's own string form.
                if (m_aLimits.MaxPurposeLines == 1)
                {
                    m_aPaymtPurposeTextComp.Text = aPaymt.PaymtPurpose.Join(" ");
                }
                else
                {
                    m_aPaymtPurposeTextComp.Text = aPaymt.PaymtPurpose.ToString();
                }
            }

            // PurposeCode

            if (m_aPurposeCodeSelectorComp != null)
            {
                string sPurpCd = aPaymt.PurposeCode;
                // A stored purpose code that is not in the supported list is added with the code
                // as its own description, so the selection below does not lose it.
                if (!String.IsNullOrEmpty(sPurpCd) && m_aPurposeCodeSelectorComp.FindObject(sPurpCd) < 0)
                {
                    m_aPurposeCodeSelectorComp.AddItem(sPurpCd, sPurpCd);
                }
                m_aPurposeCodeSelectorComp.SelectedObject = sPurpCd;
            }

            // Category

            if (m_aCategoryComp != null)
            {
                // Categories for this payment are offered when the model has a category
                // collection; otherwise null is passed.
                m_aCategoryComp.Categories = Model.Categories?.GetCategories(aPaymt);
                m_aCategoryComp.Text = aPaymt.UserCategory;
            }

            // CreditorId

            if (m_aCreditorIDTextComp != null)
            {
                if (aPaymt.CreditorId != null)
                {
                    m_aCreditorIDTextComp.Text = aPaymt.CreditorId;
                }
                else
                {
                    // may be not set for receiving direct debit orders in pain.008.001.02

                    if (m_aCreditorIDTextComp.Enabled && (aPaymt.Type != PaymtType.DebitIncl) && aPaymt.Acct != null)
                    {
                        // The fallback uses the selector's account, which is null when the schema
                        // has no account field; in that case the creditor ID box stays as it was.
                        Acct aAcct = m_aAcctSelectorComp?.SelectedAcct;
                        if (aAcct != null)
                        {
                            m_aCreditorIDTextComp.Text = aAcct.CreditorID;   // May be null
                        }
                    }
                }
            }

            // MandateId

            if (m_aMandateIDTextComp != null)
            {
                m_aMandateIDTextComp.Text = aPaymt.MandateId;
            }

            // MandateDateOfSignature

            if (m_aDateOfSignatureDateComp != null)
            {
                m_aDateOfSignatureDateComp.Date = aPaymt.MandateDateOfSignature.ToDateTime();
            }

            // SeqTp

            if (m_aSequenceTypeSelectorComp != null)
            {
                m_aSequenceTypeSelectorComp.SelectedIndex = 0; // SelectedObject = null not allowed, so select first item...
                if (aPaymt.SequenceType != null)
                {
                    m_aSequenceTypeSelectorComp.SelectedObject = aPaymt.SequenceType;
                }
            }

            // LclInstrmCd

            if (m_aLocalInstrumentSelectorComp != null)
            {
                // Without a stored local instrument code, the selector falls back to CORE;
                // _SelectPayer applies the same default.
                m_aLocalInstrumentSelectorComp.SelectedObject = aPaymt.LocalInstrumentCode ?? "CORE";
            }

            // PayeePayerStreetName

            if (m_aPayeeStreetNameTextComp != null)
            {
                m_aPayeeStreetNameTextComp.Text = aPaymt.PayeePayerStreetName;
            }

            // PayeePayerTownName

            if (m_aPayeeTownNameTextComp != null)
            {
                m_aPayeeTownNameTextComp.Text = aPaymt.PayeePayerTownName;
            }

            // PayeePayerCountryCode

            if (m_aPayeeCountrySelectorComp != null)
            {
                m_aPayeeCountrySelectorComp.SelectedCountryCode = aPaymt.PayeePayerCountryCode;
            }

            // PayeePayerBankStreetName

            if (m_aPayeeBankStreetNameTextComp != null)
            {
                m_aPayeeBankStreetNameTextComp.Text = aPaymt.PayeePayerBankAddressStreet;
            }

            // PayeePayerBankTownName

            if (m_aPayeeBankTownNameTextComp != null)
            {
                m_aPayeeBankTownNameTextComp.Text = aPaymt.PayeePayerBankAddressCity;
            }

            // CurrencyCode

            if (m_aCurrencySelectorComp != null)
            {
                m_aCurrencySelectorComp.SelectedCurrencyCode = aPaymt.CurrencyCode;
            }

            // CostBearer

            if (m_aCostBearerSelectorComp != null)
            {
                m_aCostBearerSelectorComp.SelectedObject = aPaymt.CostBearerCode;
            }

            // CostBearerAcct

            if (m_aCostBearerAcctSelectorComp != null)
            {
                m_aCostBearerAcctSelectorComp.SelectedObject = aPaymt.CostBearerAcct;
            }

            // IntRemittMethod

            if (m_aIntRemittMethodSelectorComp != null)
            {
                m_aIntRemittMethodSelectorComp.SelectedObject = aPaymt.IntRemittMethod;
            }

            // IntRemittInstructionCode
            
            if (m_aIntRemittInstructionCodeSelectorComp != null)
            {
                m_aIntRemittInstructionCodeSelectorComp.SelectedObject = aPaymt.CategoryPurposeCode;
            }

            // IntRemittInstructionText

            if (m_aIntRemittInstructionTextComp != null)
            {
                m_aIntRemittInstructionTextComp.Text = aPaymt.IntRemittInstruction;
            }

            // PmtInfId

            if (m_aPmtInfIdTextComp != null)
            {
                m_aPmtInfIdTextComp.Text = aPaymt.PmtInfId;
            }

            // AcctStmtEntry

            if (aEntry != null)
            {
                // EntryDate

                if (m_aEntryDateDateComp != null)
                {
                    m_aEntryDateDateComp.Date = aEntry.EntryDate.ToDateTime();
                }

                // ValueDate

                if (m_aValueDateDateComp != null)
                {
                    m_aValueDateDateComp.Date = aEntry.ValueDate.ToDateTime();
                }

                // TransactionDate

                if (m_aTransactionDateDateComp != null)
                {
                    m_aTransactionDateDateComp.Date = aEntry.TransactionDate;
                }

                // AnalysisDate

                if (m_aAnalysisDateComp != null)
                {
                    m_aAnalysisDateComp.Date = aEntry.AnalysisDate;
                }

                // EntryText

                string sEntryText = aEntry.EntryText;
                // Falls back to the transaction text when the entry text is null or empty. The
                // chosen text both labels the entry-text sub-header and fills the entry-text
                // field.
                if (String.IsNullOrEmpty(sEntryText))
                {
                    sEntryText = aEntry.TransactionText;
                }

                if (m_aEntryTextHeaderComp != null)
                {
                    m_aEntryTextHeaderComp.Label = sEntryText;
                }
                if (m_aEntryTextTextComp != null)
                {
                    m_aEntryTextTextComp.Text = sEntryText;
                }

                // Primanota

                if (m_aPrimanotaTextComp != null)
                {
                    m_aPrimanotaTextComp.Text = aEntry.Primanota;
                }

                // BankRef

                if (m_aBankRefTextComp != null)
                {
                    m_aBankRefTextComp.Text = aEntry.BankRef;
                }

                // Flag

                if (m_aFlagSelectorComp != null)
                {
                    m_aFlagSelectorComp.SelectedFlag = aEntry.Flag;
                }

                // Notes

                if (m_aNotesTextComp != null)
                {
                    m_aNotesTextComp.Text = aEntry.Notes;
                }

                // VatAmount

                if (m_aVatAmountCalcPadComp != null)
                {
                    m_aVatAmountCalcPadComp.Amount = aEntry.VatAmount;
                    m_aVatAmountCalcPadComp.Decimals = aEntry.CurrencyDecimals;
                    m_aVatAmountCalcPadComp.CurrencySymbol = WorldInfo.GetCurrencySymbol(aEntry.CurrencyCode);
                    // The prefix choice is set from the entry's VAT percent string, the same kind
                    // of string the prefix list was built from.
                    m_aVatAmountCalcPadComp.PrefixChoice = aEntry.VatPercentString;
                }

                // InstdAmt

                if (m_aInstdAmtCalcPadComp != null)
                {
                    // A nonzero instructed amount is shown with the decimals and symbol of its own
                    // currency; zero is shown in the entry's currency. The charges pad below
                    // follows the same rule.
                    if (aEntry.InstructedAmount != decimal.Zero)
                    {
                        m_aInstdAmtCalcPadComp.Amount = aEntry.InstructedAmount;
                        m_aInstdAmtCalcPadComp.Decimals = WorldInfo.GetCurrencyDecimals(aEntry.InstructedAmountCurrencyCode);
                        m_aInstdAmtCalcPadComp.CurrencySymbol = WorldInfo.GetCurrencySymbol(aEntry.InstructedAmountCurrencyCode);
                    }
                    else
                    {
                        m_aInstdAmtCalcPadComp.Amount = decimal.Zero;
                        m_aInstdAmtCalcPadComp.Decimals = aEntry.CurrencyDecimals;
                        m_aInstdAmtCalcPadComp.CurrencySymbol = WorldInfo.GetCurrencySymbol(aEntry.CurrencyCode);
                    }
                }

                // Chrgs

                if (m_aChrgsAmtCalcPadComp != null)
                {
                    if (aEntry.ChargesAmount != decimal.Zero)
                    {
                        m_aChrgsAmtCalcPadComp.Amount = aEntry.ChargesAmount;
                        m_aChrgsAmtCalcPadComp.Decimals = WorldInfo.GetCurrencyDecimals(aEntry.ChargesAmountCurrencyCode);
                        m_aChrgsAmtCalcPadComp.CurrencySymbol = WorldInfo.GetCurrencySymbol(aEntry.ChargesAmountCurrencyCode);
                    }
                    else
                    {
                        m_aChrgsAmtCalcPadComp.Amount = decimal.Zero;
                        m_aChrgsAmtCalcPadComp.Decimals = aEntry.CurrencyDecimals;
                        m_aChrgsAmtCalcPadComp.CurrencySymbol = WorldInfo.GetCurrencySymbol(aEntry.CurrencyCode);
                    }
                }

                // Opening an entry in this form marks it as read, even if the form is later
                // cancelled.
                aEntry.ReadStatus = true;
            }

            // The Auto flags fill BIC and bank name from the IBAN only where those boxes are still
            // empty, so stored values survive.
            _AutoBankInfo(AutoBankInfoFlags.AutoBIC | AutoBankInfoFlags.AutoBankName);

            // Visibility is set after all values, because it depends on whether each component is
            // empty. Limits are applied last.
            _UpdateAdvancedVisibility();
            _UpdateLimits();
        }

        protected override string OnFormValidate(object aObject)
        {
            // Returns the first error message, prefixed by the component's label or name, or null
            // when all checks pass. The payee and bank checks form one else-if chain, so at most
            // one of them reports. Each later check runs only while no error has been found.
            // Disabled components are never validated.
            string sErr = null;

            // PayeePayerName

            if (m_aPayeeComp != null && m_aPayeeComp.Enabled &&
                !m_aLimits.ValidatePayeeName(m_aPayeeComp.Text, m_aPayeeComp.Mandatory))
            {
                // m_aLimits.ErrorText holds the message of the validation call that just failed,
                // so it is read immediately after that call.
                sErr = _ErrorWithLabel(m_aPayeeComp, m_aLimits.ErrorText);
            }

            // PayeePayerAcctNo

            else if (m_aPayeeAcctNoTextComp != null && m_aPayeeAcctNoTextComp.Enabled &&
                !m_aLimits.ValidateAcctNo(m_aPayeeAcctNoTextComp.Text, m_aPayeeAcctNoTextComp.Mandatory))
            {
                sErr = _ErrorWithLabel(m_aPayeeAcctNoTextComp, m_aLimits.ErrorText);
            }

            // PayeePayerIBAN

            else if (m_aPayeeIBANTextComp != null && m_aPayeeIBANTextComp.Enabled &&
                !m_aLimits.ValidateIBAN(m_aPayeeIBANTextComp.Text, m_aPayeeIBANTextComp.Mandatory))
            {
                sErr = _ErrorWithLabel(m_aPayeeIBANTextComp, m_aLimits.ErrorText);
            }

            // PayeePayerBIC

            else if (m_aPayeeBICTextComp != null && m_aPayeeBICTextComp.Enabled &&
                !m_aLimits.ValidateBIC(m_aPayeeBICTextComp.Text, m_aPayeeBICTextComp.Mandatory))
            {
                sErr = _ErrorWithLabel(m_aPayeeBICTextComp, m_aLimits.ErrorText);
            }

            // PayeePayerBankCode

            else if (m_aPayeeBankCodeTextComp != null && m_aPayeeBankCodeTextComp.Enabled &&
                !m_aLimits.ValidateBankCode(m_aPayeeBankCodeTextComp.Text, m_aPayeeBankCodeTextComp.Mandatory))
            {
                sErr = _ErrorWithLabel(m_aPayeeBankCodeTextComp, m_aLimits.ErrorText);
            }

            // PayeePayerStreetName

            else if (m_aPayeeStreetNameTextComp != null && m_aPayeeStreetNameTextComp.Enabled &&
                m_aPayeeTownNameTextComp != null && m_aPayeeTownNameTextComp.Enabled && 
                m_aPayeeTownNameTextComp.IsEmpty && !m_aPayeeStreetNameTextComp.IsEmpty)
            {
                // A street without a town is rejected; a town without a street, or both empty,
                // passes. The bank address below follows the same rule and reuses the same
                // message.
                sErr = _ErrorWithLabel(m_aPayeeTownNameTextComp, Txt.Get("PaymtSchemaPanelBase_PayeeTownNameRequired"));
            }

            // PayeePayerBankStreetName

            else if (m_aPayeeBankStreetNameTextComp != null && m_aPayeeBankStreetNameTextComp.Enabled &&
                m_aPayeeBankTownNameTextComp != null && m_aPayeeBankTownNameTextComp.Enabled &&
                m_aPayeeBankTownNameTextComp.IsEmpty && !m_aPayeeBankStreetNameTextComp.IsEmpty)
            {
                sErr = _ErrorWithLabel(m_aPayeeBankTownNameTextComp, Txt.Get("PaymtSchemaPanelBase_PayeeTownNameRequired"));
            }

            // Value, Amount

            if (sErr == null && m_aAmountCalcPadComp != null && m_aAmountCalcPadComp.Enabled)
            {
                decimal nAmount = m_aAmountCalcPadComp.Amount;
                // Decimal places come from _GetCurrencyCode, so a currency selector choice takes
                // precedence over the account currency.
                string sCurrencyCode = _GetCurrencyCode();

                if (!m_aLimits.ValidateAmount(nAmount, WorldInfo.GetCurrencyDecimals(sCurrencyCode)))
                {
                    sErr = _ErrorWithLabel(m_aAmountCalcPadComp, m_aLimits.ErrorText);
                }
            }

            // PaymtPurpose

            if (sErr == null && m_aPaymtPurposeTextComp != null && m_aPaymtPurposeTextComp.Enabled &&
                !m_aLimits.ValidatePurpose(m_aPaymtPurposeTextComp.Text))
            {
                sErr = _ErrorWithLabel(m_aPaymtPurposeTextComp, m_aLimits.ErrorText);
            }

            // CreditorId

            if (sErr == null && m_aCreditorIDTextComp != null && m_aCreditorIDTextComp.Enabled)     // only for receipts
            {
                // Only a non-null captured creditor ID is checked for validity; a null capture
                // passes.
                string sCreditorID = SepaCreditorID.Capture(m_aCreditorIDTextComp.Text);
                if (sCreditorID != null && !SepaCreditorID.IsValid(sCreditorID))
                {
                    sErr = _ErrorWithLabel(
                        m_aCreditorIDTextComp, Txt.Get("PaymtSchemaPanelBase_BadCreditorID"));
                }
            }

            // MandateId

            if (sErr == null && m_aMandateIDTextComp != null && m_aMandateIDTextComp.Enabled)
            {
                // Only a non-null trimmed mandate ID is checked against the SEPA character set.
                string sMandateId = Model.Trim(m_aMandateIDTextComp.Text);
                if (sMandateId != null && !SepaUtil.CheckCharset(sMandateId))
                {
                    sErr = _ErrorWithLabel(
                        m_aMandateIDTextComp, Txt.Get("PaymtSchemaPanelBase_BadMandateIDCharset"));
                }
            }

            // Date

            if (sErr == null && m_aDateDateComp != null && m_aDateDateComp.Enabled)
            {
                DateTime aDate = m_aDateDateComp.Date;

                // An unset date (DateTime.MinValue) skips the schedule date check entirely.
                if (aDate > DateTime.MinValue)
                {
                    sErr = m_aLimits.ValidateSepaScheduleDate(aDate);

                    if (sErr != null)
                    {
                        sErr = _ErrorWithLabel(m_aDateDateComp, sErr);
                    }
                }
            }

            if (sErr == null && m_aVatAmountCalcPadComp != null && m_aVatAmountCalcPadComp.Enabled)
            {
                // The VAT amount may not exceed the gross amount, which comes from the amount pad
                // or, without one, from the payment; an equal amount passes.
                decimal nGrossAmount = _GetAmount(aObject);
                if (m_aVatAmountCalcPadComp.Amount > nGrossAmount)
                {
                    sErr = _ErrorWithLabel(
                        m_aVatAmountCalcPadComp, Txt.Get("PaymtSchemaPanelBase_VatAmountLargerGrossAmount"));
                }
            }

            return sErr;
        }

        protected override void OnFormReadOut(object aObject)
        {
            // Writes enabled components back into the payment between BeginUpdate and EndUpdate;
            // disabled or absent components leave their properties untouched. Several properties
            // are written by more than one block and the later block wins, so the order of the
            // blocks below matters. Settings and the optional payee save happen after EndUpdate.
            Paymt aPaymt = (Paymt)aObject;
            AcctStmtEntry aEntry = aPaymt as AcctStmtEntry;

            aPaymt.BeginUpdate();

            // Acct

            if (m_aAcctSelectorComp != null)
            {
                Acct aAcct = m_aAcctSelectorComp.SelectedAcct;

                // If the account changed for a payment that already has a parent, the payment is
                // moved. An entry goes from its old statement to the new account's statement; any
                // other payment goes from its current collection to the new account's collection
                // for its type. A payment without a parent simply gets the account.
                if (aPaymt.Acct != aAcct)
                {
                    if (aPaymt.Parent != null)      // This can only happen for a Paymt which is not a newly
                    {                               // created Paymt. In this case, Paymt is moved to its new Acct.

                        if (aEntry != null)
                        {
                            // Removal happens before Acct changes, so the entry is taken out of
                            // the old account's statement.
                            aEntry.Stmt.RemoveStmtEntry(aEntry);
                            aEntry.Acct = aAcct;
                            aAcct.Stmt.AddStmtEntry(aEntry);
                        }
                        else
                        {
                            aPaymt.Remove();
                            aPaymt.Acct = aAcct;
                            aAcct.GetPaymtsCollection(aPaymt.Type).Add(aPaymt);
                        }
                    }
                    else
                    {
                        aPaymt.Acct = aAcct;
                    }
                }
            }

            // PayeePayerName

            if (m_aPayeeComp != null && m_aPayeeComp.Enabled)
            {
                aPaymt.PayeePayerName = m_aPayeeComp.Text;
            }

            // PayeePayerName

            if (m_aPayerComp != null && m_aPayerComp.Enabled)
            {
                // When both payee and payer components exist, the payer text is written last and
                // wins.
                aPaymt.PayeePayerName = m_aPayerComp.Text;
            }

            // PayeePayerStreetName

            if (m_aPayeeStreetNameTextComp != null && m_aPayeeStreetNameTextComp.Enabled)
            {
                aPaymt.PayeePayerStreetName = m_aPayeeStreetNameTextComp.Text;
            }

            // PayeePayerTownName

            if (m_aPayeeTownNameTextComp != null && m_aPayeeTownNameTextComp.Enabled)
            {
                aPaymt.PayeePayerTownName = m_aPayeeTownNameTextComp.Text;
            }

            // PayeePayerInformationalName

            if (m_aUltimatePayeePayerNameTextComp != null && m_aUltimatePayeePayerNameTextComp.Enabled)
            {
                aPaymt.UltimatePayeePayerName = m_aUltimatePayeePayerNameTextComp.Text;
            }

            // PayeePayerAcctNo

            if (m_aPayeeAcctNoTextComp != null && m_aPayeeAcctNoTextComp.Enabled)
            {
                aPaymt.PayeePayerAcctNo = m_aPayeeAcctNoTextComp.Text;
                // Country code precedence after all blocks: the country selector if enabled, else
                // a valid BIC's country, else DE when a bank-code field is enabled, else a valid
                // IBAN's country, else DE from this account-number field. For example, an IBAN
                // field plus an enabled BIC field holding a valid BIC yields the BIC's country.
                aPaymt.PayeePayerCountryCode = "DE";
            }

            // PayeePayerIBAN

            if (m_aPayeeIBANTextComp != null && m_aPayeeIBANTextComp.Enabled)
            {
                string sIBAN = SepaIBAN.Capture(m_aPayeeIBANTextComp.Text);

                // The captured IBAN replaces any account number written above, even when it is
                // invalid; the country code changes only for a valid IBAN.
                aPaymt.PayeePayerAcctNo = sIBAN;

                if (SepaIBAN.IsValid(sIBAN))
                {
                    aPaymt.PayeePayerCountryCode = SepaIBAN.GetCountryCode(sIBAN);
                }
            }

            // PayeePayerBankCode

            if (m_aPayeeBankCodeTextComp != null && m_aPayeeBankCodeTextComp.Enabled)
            {
                aPaymt.PayeePayerBankCode = m_aPayeeBankCodeTextComp.Text;
                aPaymt.PayeePayerCountryCode = "DE";
            }

            // PayeePayerBIC

            if (m_aPayeeBICTextComp != null && m_aPayeeBICTextComp.Enabled)
            {
                string sBIC = SepaBIC.Capture(m_aPayeeBICTextComp.Text);

                // The captured BIC likewise overwrites the bank code written from the bank-code
                // field.
                aPaymt.PayeePayerBankCode = sBIC;

                if (SepaBIC.IsValid(sBIC))
                {
                    aPaymt.PayeePayerCountryCode = SepaBIC.GetCountryCode(sBIC);
                }
            }

            // PayeePayerBankName

            if (m_aPayeeBankNameTextComp != null && m_aPayeeBankNameTextComp.Enabled)
            {
                aPaymt.PayeePayerBankName = m_aPayeeBankNameTextComp.Text;
            }

            // Value, Amount

            if (m_aAmountCalcPadComp != null && m_aAmountCalcPadComp.Enabled)
            {
                aPaymt.Debit = m_aAmountCalcPadComp.Debit;
                aPaymt.Amount = m_aAmountCalcPadComp.Amount;

                // Payment panels without a currency selector take the currency from the selected
                // account; with a selector, the currency block below sets it.
                if (m_aCurrencySelectorComp == null && m_nOrderType == OutboxOrderType.Unknown &&
                    m_aAcctSelectorComp != null && m_aAcctSelectorComp.SelectedAcct != null)
                {
                    aPaymt.CurrencyCode = m_aAcctSelectorComp.SelectedAcct.CurrencyCode;
                }
            }

            // Date

            if (m_aDateDateComp != null && m_aDateDateComp.Enabled)
            {
                aPaymt.ScheduledDate = new SwiftDate(m_aDateDateComp.Date);
            }

            // EndToEndId

            if (m_aEndToEndTextComp != null && m_aEndToEndTextComp.Enabled)
            {
                aPaymt.EndToEndId = m_aEndToEndTextComp.Text;
            }

            // PaymtPurpose

            if (m_aPaymtPurposeTextComp != null && m_aPaymtPurposeTextComp.Enabled)
            {
                // The purpose text is split into lines by the current limits, the same formatting
                // that Purpose_LostFocus shows.
                aPaymt.PaymtPurpose = m_aLimits.FormatPurpose(m_aPaymtPurposeTextComp.Text);
            }

            // PurposeCode

            if (m_aPurposeCodeSelectorComp != null && m_aPurposeCodeSelectorComp.Enabled)
            {
                aPaymt.PurposeCode = (string)m_aPurposeCodeSelectorComp.SelectedObject;
            }

            // Category

            if (m_aCategoryComp != null && m_aCategoryComp.Enabled)
            {
                aPaymt.UserCategory = m_aCategoryComp.Text;
            }

            // CreditorId

            if (m_aCreditorIDTextComp != null && m_aCreditorIDTextComp.Enabled)      // only for receipts
            {
                string sCreditorID = SepaCreditorID.Capture(m_aCreditorIDTextComp.Text);
                aPaymt.CreditorId = sCreditorID;

                // A non-empty creditor ID is also stored on the selected account, inside that
                // account's own update bracket. Fill-in and the account handler read it back as
                // the fallback for later payments.
                if (!String.IsNullOrEmpty(sCreditorID) && m_aAcctSelectorComp != null &&
                    m_aAcctSelectorComp.SelectedAcct != null)
                {
                    m_aAcctSelectorComp.SelectedAcct.BeginUpdate();
                    m_aAcctSelectorComp.SelectedAcct.CreditorID = sCreditorID;
                    m_aAcctSelectorComp.SelectedAcct.EndUpdate();
                }
            }

            // MandateId

            if (m_aMandateIDTextComp != null && m_aMandateIDTextComp.Enabled)
            {
                aPaymt.MandateId = m_aMandateIDTextComp.Text;
            }

            // MandateDateOfSignature

            if (m_aDateOfSignatureDateComp != null && m_aDateOfSignatureDateComp.Enabled)
            {
                aPaymt.MandateDateOfSignature = new SwiftDate(m_aDateOfSignatureDateComp.Date);
            }

            // SeqTp

            if (m_aSequenceTypeSelectorComp != null && m_aSequenceTypeSelectorComp.Enabled)
            {
                aPaymt.SequenceType = (string)m_aSequenceTypeSelectorComp.SelectedObject;
            }

            // LclInstrmCd

            if (m_aLocalInstrumentSelectorComp != null && m_aLocalInstrumentSelectorComp.Enabled)
            {
                aPaymt.LocalInstrumentCode = (string)m_aLocalInstrumentSelectorComp.SelectedObject;
            }

            // PayeePayerCountryCode

            if (m_aPayeeCountrySelectorComp != null && m_aPayeeCountrySelectorComp.Enabled)
            {
                aPaymt.PayeePayerCountryCode = m_aPayeeCountrySelectorComp.SelectedCountryCode;
            }

            // PayeePayerBankStreetName

            if (m_aPayeeBankStreetNameTextComp != null && m_aPayeeBankStreetNameTextComp.Enabled)
            {
                aPaymt.PayeePayerBankAddressStreet = m_aPayeeBankStreetNameTextComp.Text;
            }

            // PayeePayerBankTownName

            if (m_aPayeeBankTownNameTextComp != null && m_aPayeeBankTownNameTextComp.Enabled)
            {
                aPaymt.PayeePayerBankAddressCity = m_aPayeeBankTownNameTextComp.Text;
            }

            // CurrencyCode

            if (m_aCurrencySelectorComp != null && m_aCurrencySelectorComp.Enabled)
            {
                aPaymt.CurrencyCode = m_aCurrencySelectorComp.SelectedCurrencyCode;
            }

            // CostBearer

            if (m_aCostBearerSelectorComp != null && m_aCostBearerSelectorComp.Enabled)
            {
                string sCostBearerCode = (string)m_aCostBearerSelectorComp.SelectedObject;
                aPaymt.CostBearerCode = sCostBearerCode;
            }

            // CostBearerAcct

            if (m_aCostBearerAcctSelectorComp != null && m_aCostBearerAcctSelectorComp.Enabled)
            {
                // Only an Acct selection is stored, as its OID; any other selection leaves the
                // previous value in place.
                Acct aCostBearerAcct = m_aCostBearerAcctSelectorComp.SelectedObject as Acct;
                if (aCostBearerAcct != null)
                {
                    aPaymt.CostBearerAcctOID = aCostBearerAcct.OID;
                }
            }

            // IntRemittMethod

            if (m_aIntRemittMethodSelectorComp != null && m_aIntRemittMethodSelectorComp.Enabled)
            {
                aPaymt.IntRemittMethod = (string)m_aIntRemittMethodSelectorComp.SelectedObject;
            }

            // IntRemittInstructionCode
            
            if (m_aIntRemittInstructionCodeSelectorComp != null && m_aIntRemittInstructionCodeSelectorComp.Enabled)
            {
                aPaymt.CategoryPurposeCode = 
                    (string)m_aIntRemittInstructionCodeSelectorComp.SelectedObject;
            }

            // IntRemittInstructionText

            if (m_aIntRemittInstructionTextComp != null && m_aIntRemittInstructionTextComp.Enabled)
            {
                aPaymt.IntRemittInstruction = m_aIntRemittInstructionTextComp.Text;
            }

            // PmtInfId

            if (m_aPmtInfIdTextComp != null && m_aPmtInfIdTextComp.Enabled)
            {
                aPaymt.PmtInfId = m_aPmtInfIdTextComp.Text;
            }

            // AcctStmtEntry

            if (aEntry != null)
            {
                // EntryDate

                if (m_aEntryDateDateComp != null && m_aEntryDateDateComp.Enabled)
                {
                    aEntry.EntryDate = new SwiftDate(m_aEntryDateDateComp.Date);
                }

                // ValueDate

                if (m_aValueDateDateComp != null && m_aValueDateDateComp.Enabled)
                {
                    aEntry.ValueDate = new SwiftDate(m_aValueDateDateComp.Date);
                }

                // TransactionDate

                if (m_aTransactionDateDateComp != null && m_aTransactionDateDateComp.Enabled)
                {
                    aEntry.TransactionDate = (DateTime)m_aTransactionDateDateComp.Date;
                }

                // AnalysisDate

                if (m_aAnalysisDateComp != null && m_aAnalysisDateComp.Enabled)
                {
                    aEntry.AnalysisDate = (DateTime) m_aAnalysisDateComp.Date;
                }

                // EntryText

                if (m_aEntryTextTextComp != null && m_aEntryTextTextComp.Enabled)
                {
                    aEntry.EntryText = m_aEntryTextTextComp.Text;
                }

                // Primanota

                if (m_aPrimanotaTextComp != null && m_aPrimanotaTextComp.Enabled)
                {
                    aEntry.Primanota = m_aPrimanotaTextComp.Text;
                }

                // BankRef

                if (m_aBankRefTextComp != null && m_aBankRefTextComp.Enabled)
                {
                    aEntry.BankRef = m_aBankRefTextComp.Text;
                }

                // Flag

                if (m_aFlagSelectorComp != null && m_aFlagSelectorComp.Enabled)
                {
                    aEntry.Flag = m_aFlagSelectorComp.SelectedFlag;
                }

                // Notes

                if (m_aNotesTextComp != null && m_aNotesTextComp.Enabled)
                {
                    aEntry.Notes = m_aNotesTextComp.Text;
                }

                // VatAmount

                if (m_aVatAmountCalcPadComp != null && m_aVatAmountCalcPadComp.Enabled)
                {
                    aEntry.VatAmount = m_aVatAmountCalcPadComp.Amount;
                }

                // InstdAmt

                if (m_aInstdAmtCalcPadComp != null && m_aInstdAmtCalcPadComp.Enabled)
                {
                    decimal nAmount = m_aInstdAmtCalcPadComp.Amount;

                    // A positive amount is stored and keeps an existing currency, or takes the
                    // entry's currency if none is set. Zero or a negative amount clears both the
                    // amount and its currency. Charges below follow the same rule.
                    if (nAmount > decimal.Zero)
                    {
                        aEntry.InstructedAmount = nAmount;

                        if (String.IsNullOrEmpty(aEntry.InstructedAmountCurrencyCode))
                        {
                            aEntry.InstructedAmountCurrencyCode = aEntry.CurrencyCode;
                        }
                    }
                    else
                    {
                        aEntry.InstructedAmount = decimal.Zero;
                        aEntry.InstructedAmountCurrencyCode = null;
                    }
                }

                // Chrgs

                if (m_aChrgsAmtCalcPadComp != null && m_aChrgsAmtCalcPadComp.Enabled)
                {
                    decimal nAmount = m_aChrgsAmtCalcPadComp.Amount;

                    if (nAmount > decimal.Zero)
                    {
                        aEntry.ChargesAmount = nAmount;

                        if (String.IsNullOrEmpty(aEntry.ChargesAmountCurrencyCode))
                        {
                            aEntry.ChargesAmountCurrencyCode = aEntry.CurrencyCode;
                        }
                    }
                    else
                    {
                        aEntry.ChargesAmount = decimal.Zero;
                        aEntry.ChargesAmountCurrencyCode = null;
                    }
                }
            }

            aPaymt.EndUpdate();

            if (m_aShowAllFieldsCheckBox != null)
            {
                // Persists the show-all-fields state on every read-out.
                AppSettingsExtensions.SetBoolValue(m_aSettings, SETTING_SHOWADVANCEDFIELDS, m_aShowAllFieldsCheckBox.Checked);
            }

            if (m_aSavePayeeCheckBox != null && m_aSavePayeeCheckBox.Checked)
            {
                // Saves the payee only when the box is checked and the model has a payee
                // collection. _SelectPayee unchecks the box after a stored payee is picked.
                Model.Payees?.AddPayeeFromPaymt(aPaymt, PayeeTypes.Payee, true);
            }
        }

        protected override void OnFormDestroy()
        {
            // Drops the component list and the component references before the base class tears
            // down the form.
            m_vComponents.Clear();

            m_aEntryTextHeaderComp = null;

            m_aAcctSelectorComp = null;
            m_aPayeeComp = null;
            m_aPayerComp = null;
            m_aUltimatePayeePayerNameTextComp = null;
            m_aPayeeAcctNoTextComp = null;
            m_aPayeeIBANTextComp = null;
            m_aPayeeBICTextComp = null;
            m_aPayeeBankCodeTextComp = null;
            m_aPayeeBankNameTextComp = null;
            m_aAmountCalcPadComp = null;
            m_aEndToEndTextComp = null;
            m_aPaymtPurposeTextComp = null;
            m_aPurposeCodeSelectorComp = null;
            m_aDateDateComp = null;
            m_aCreditorIDTextComp = null;
            m_aMandateIDTextComp = null;
            m_aDateOfSignatureDateComp = null;
            m_aSequenceTypeSelectorComp = null;
            m_aLocalInstrumentSelectorComp = null;
            m_aPayeeStreetNameTextComp = null;
            m_aPayeeTownNameTextComp = null;
            m_aPayeeCountrySelectorComp = null;
            m_aPayeeBankStreetNameTextComp = null;
            m_aPayeeBankTownNameTextComp = null;
            m_aCurrencySelectorComp = null;
            m_aCostBearerSelectorComp = null;
            m_aCostBearerAcctSelectorComp = null;
            m_aIntRemittMethodSelectorComp = null;
            m_aIntRemittInstructionCodeSelectorComp = null;
            m_aIntRemittInstructionTextComp = null;
            m_aEntryDateDateComp = null;
            m_aValueDateDateComp = null;
            m_aTransactionDateDateComp = null;
            m_aAnalysisDateComp = null;
            m_aEntryTextTextComp = null;
            m_aPrimanotaTextComp = null;
            m_aPmtInfIdTextComp = null;
            m_aBankRefTextComp = null;
            m_aFlagSelectorComp = null;
            m_aNotesTextComp = null;
            m_aVatAmountCalcPadComp = null;
            m_aInstdAmtCalcPadComp = null;
            m_aChrgsAmtCalcPadComp = null;
            m_aSavePayeeCheckBox = null;

            m_aCategoryComp = null;
            m_aShowAllFieldsCheckBox = null;

            base.OnFormDestroy();
        }

        // Events

        private void AcctSelectorComp_SelectedAcctChanged(object sender, EventArgs e)
        {
            // On an account change, order panels rebuild limits for the new account and reapply
            // them. Payment panels instead update the amount pad's decimals and currency symbol
            // (set to the account's currency code) and the VAT pad's decimals. Both then refresh
            // the balance, refill the creditor ID from the account unless the type is DebitIncl,
            // and call the OnSelectedAcctChanged hook last.
            Acct aAcct = m_aAcctSelectorComp.SelectedAcct;

            if (m_nOrderType != OutboxOrderType.Unknown)   // Order
            {
                m_aLimits = new PaymtLimits(aAcct, m_nOrderType);
                _UpdateLimits();
            }
            else
            {
                if (aAcct != null)
                {
                    if (m_aAmountCalcPadComp != null)
                    {
                        m_aAmountCalcPadComp.Decimals = aAcct.CurrencyDecimals;
                        m_aAmountCalcPadComp.CurrencySymbol = aAcct.CurrencyCode;
                    }

                    if (m_aVatAmountCalcPadComp != null)
                    {
                        m_aVatAmountCalcPadComp.Decimals = aAcct.CurrencyDecimals;
                    }
                }
            }

            _SetBalanceText();

            if (aAcct != null && m_aCreditorIDTextComp != null && m_aCreditorIDTextComp.Enabled && 
                m_nPaymtType != PaymtType.DebitIncl)
            {
                m_aCreditorIDTextComp.Text = aAcct.CreditorID;   // May be null
            }

            // The hook runs after all base updates, so an override sees the new limits and field
            // values.
            OnSelectedAcctChanged();
        }

        private void CategoryComp_CategorySelected(object sender, CategoryEventArgs e)
        {
            // Update VAT amount

            if (m_aVatAmountCalcPadComp != null)
            {
                // A tax category sets the VAT to the whole gross amount. A category with a
                // positive VAT percent deducts the VAT share from the gross, using the pad's
                // decimals. Any other category, or none, leaves the VAT amount unchanged.
                decimal nGrossAmount = _GetAmount(FormObject);
                Category aCategory = e.Category;

                if (aCategory != null)
                {
                    if (aCategory.StockCategory == StockCategory.Tax)
                    {
                        m_aVatAmountCalcPadComp.Amount = nGrossAmount;
                    }
                    else if (aCategory.VatPercent > decimal.Zero)
                    {
                        m_aVatAmountCalcPadComp.Amount = 
                            ModelRegionVatRate.DeductVatAmount(
                                nGrossAmount, aCategory.VatPercent, m_aVatAmountCalcPadComp.Decimals);
                    }
                }
            }
        }

        private void CreditorId_LostFocus(object sender, EventArgs e)
        {
            // A lone asterisk is replaced by a fixed creditor ID string before capture.
            if (m_aCreditorIDTextComp.Text == "*")
            {
                m_aCreditorIDTextComp.Text = "DE98ZZZ09999999999";
            }

            // A successful capture replaces the text with the captured form; otherwise the text
            // stays as typed.
            string sCreditorID = SepaCreditorID.Capture(m_aCreditorIDTextComp.Text);
            if (sCreditorID != null)
            {
                m_aCreditorIDTextComp.Text = sCreditorID;
            }
        }

        private void PayeeComp_PayeeSelected(object sender, PayeeEventArgs e)
        {
            Payee aPayee = e.Payee;

            if (aPayee != null)
            {
                _SelectPayee(aPayee);
            }
        }

        private void PayerComp_PayerSelected(object sender, PayerEventArgs e)
        {
            Payer aPayer = e.Payer;
            
            if (aPayer != null)
            {
                _SelectPayer(aPayer);
            }
        }

        private void PayeeAcctNoESR_TextChanged(object sender, EventArgs e)
        {
            string sAcctNo = m_aPayeeAcctNoTextComp.Text;
            // An account number beginning with 03 relabels the amount pad EUR; every other value,
            // including an empty one, relabels it CHF.
            if (!String.IsNullOrEmpty(sAcctNo) && sAcctNo.StartsWith("03"))
            {
                m_aAmountCalcPadComp.Label = "EUR";
            }
            else
            {
                m_aAmountCalcPadComp.Label = "CHF";
            }
        }

        private void PayeeIBAN_TextChanged(object sender, EventArgs e)
        {
            // Editing the IBAN forces a new BIC and bank name, even over user input. When no bank
            // data is found for the IBAN, both boxes are set to null.
            _AutoBankInfo(AutoBankInfoFlags.ForceBIC | AutoBankInfoFlags.ForceBankName);
        }

        private void PayeeIBAN_IbanHelperSelection(object sender, IbanHelperEventArgs e)
        {
            // Each helper value is copied into its component when that component exists, as given,
            // including null values.
            IbanHelperObject aObj = e.IbanHelperObject;

            if (aObj != null)
            {
                if (m_aPayeeCountrySelectorComp != null)
                {
                    m_aPayeeCountrySelectorComp.SelectedCountryCode = aObj.CountryCode;
                }
                if (m_aPayeeBankNameTextComp != null)
                {
                    m_aPayeeBankNameTextComp.Text = aObj.BankName;
                }
                if (m_aPayeeBICTextComp != null)
                {
                    m_aPayeeBICTextComp.Text = aObj.BIC;
                }
                if (m_aPayeeAcctNoTextComp != null)
                {
                    m_aPayeeAcctNoTextComp.Text = aObj.AcctNo;
                }
                if (m_aPayeeBankCodeTextComp != null)
                {
                    m_aPayeeBankCodeTextComp.Text = aObj.BankCode;
                }
            }
        }

        private void PayeeBankNameTextComp_LostFocus(object sender, EventArgs e)
        {
            _AutoBankInfo(AutoBankInfoFlags.AutoBankName);
        }

        private void PayeeBIC_LostFocus(object sender, EventArgs e)
        {
            _AutoBankInfo(AutoBankInfoFlags.AutoBIC);
        }

        private void Purpose_LostFocus(object sender, EventArgs e)
        {
            // Reformats the purpose through the current limits and shows the result, so the user
            // sees the same line split that read-out stores.
            SwiftTextLines aNarrative = m_aLimits.FormatPurpose(m_aPaymtPurposeTextComp.Text);
            m_aPaymtPurposeTextComp.Text = aNarrative.ToString();
        }

        private void PaymtPurposeESR_LostFocus(object sender, EventArgs e)
        {
        }

        private void PayeeCountry_SelectedCountryChanged(object sender, EventArgs e)
        {
            // Ignored during fill-in, so a stored currency is not replaced by the country's
            // currency.
            if (!FormFillingIn)
            {
                WorldCountryInfo aCntryInfo = m_aPayeeCountrySelectorComp.SelectedCountry;

                if (aCntryInfo != null && m_aCurrencySelectorComp != null)
                {
                    m_aCurrencySelectorComp.SelectedCurrencyCode = aCntryInfo?.CurrencyCode;
                }
            }
        }

        private void CurrencySelectorComp_SelectedCurrencyChanged(object sender, EventArgs e)
        {
            // A selected currency carries its decimals and symbol to the amount pad; a null
            // selection changes nothing.
            WorldCurrencyInfo aCurrInfo = m_aCurrencySelectorComp.SelectedCurrency;

            if (aCurrInfo != null)
            {
                m_aAmountCalcPadComp.Decimals = aCurrInfo.Decimals;
                m_aAmountCalcPadComp.CurrencySymbol = aCurrInfo.SymbolOrCode;
            }
        }

        private void VatAmountCalcPadComp_PrefixChoiceChanged(object sender, EventArgs e)
        {
            if (!FormFillingIn)
            {
                // Turns the chosen rate into the VAT contained in the gross amount: net = gross /
                // (1 + rate/100), and VAT = gross − net, rounded away from zero to the currency's
                // decimals. For example, gross 119.00 at 19 % gives net 100.00 and VAT 19.00. A
                // rate of 0, or an index outside m_vVatRates, leaves the result at 0 or skips the
                // update respectively.
                int nChoice = m_aVatAmountCalcPadComp.PrefixChoiceIndex;

                if (nChoice >= 0 && nChoice < m_vVatRates.Length)
                {
                    decimal nVatPercent = m_vVatRates[nChoice].VatPercent;
                    decimal nAmount = _GetAmount(FormObject);

                    decimal nVatAmount = 0;

                    if (nVatPercent > decimal.Zero)
                    {
                        decimal nAmt = (nAmount / (1 + nVatPercent / 100));
                        int nDecim = WorldInfo.GetCurrencyDecimals(_GetCurrencyCode());
                        nVatAmount = Math.Round(
                            nAmount - nAmt, nDecim, MidpointRounding.AwayFromZero);
                    }

                    // The VAT amount is set inside a filling-in bracket, so
                    // VatAmountCalcPadComp_AmountChanged does not recompute the rate from it.
                    FormBeginFillingIn();
                    m_aVatAmountCalcPadComp.Amount = nVatAmount;
                    FormEndFillingIn();
                }
            }
        }

        private void VatAmountCalcPadComp_AmountChanged(object sender, EventArgs e)
        {
            if (!FormFillingIn)
            {
                // Derives the rate from the VAT amount as VAT / (gross − VAT) × 100, rounded to
                // one decimal. For example, VAT 19.00 of gross 119.00 gives 19 / 100 × 100 = 19.0.
                // A VAT of zero or below, or one not below the gross, yields a rate of 0.
                decimal nVatPercent = 0;
                decimal nAmount = _GetAmount(FormObject);
                decimal nVatAmt = m_aVatAmountCalcPadComp.Amount;

                if (nVatAmt > decimal.Zero && nVatAmt < nAmount)
                {
                    nVatPercent = Math.Round(
                        nVatAmt / (nAmount - nVatAmt) * 100, 1, MidpointRounding.AwayFromZero);
                }

                // The prefix is set inside the bracket, which keeps the prefix-change handler from
                // recalculating the amount.
                FormBeginFillingIn();
                m_aVatAmountCalcPadComp.PrefixChoice = 
                    ModelRegionVatRate.FormatVatPercent(nVatPercent);
                FormEndFillingIn();
            }
        }

        private void ShowAllFieldsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            _UpdateAdvancedVisibility();
        }

        // UI Helpers

        private FormTextComponent _AddTextComponent(PaymtSchemaField aField, 
            FormAccessory nAccessory = FormAccessory.None)
        {
            // Multiline fields get a multiline component with the field label. Single-line fields
            // get an input mode derived from the schema, an empty label in place of a null one,
            // and the given accessory. Both kinds then receive the shared text setup.
            FormTextComponent aTextComp;

            if (aField.MultilineHeight > 0)
            {
                aTextComp = AddMultilineTextComponent(aField.Label);
            }
            else
            {
                aTextComp = AddTextComponent(aField.Label ?? String.Empty, _DeriveInputMode(aField), nAccessory);
            }

            _SetupTextComponent(aTextComp, aField);

            return aTextComp;
        }

        private static FormTextInputMode _DeriveInputMode(PaymtSchemaField aField)
        {
            var nInputMode = FormTextInputMode.Regular;

            // Only the exact charset '0123456789' maps to numeric input. Any other charset, even
            // digits plus a space, falls through to the case rule, and a field with no case rule
            // stays Regular.
            if (aField.Charset == "0123456789")
            {
                nInputMode = FormTextInputMode.Number;
            }
            else
            {
                switch (aField.Case)
                {
                case PaymtSchemaFieldCase.UpperOnly:
                {
                    nInputMode = FormTextInputMode.TextUpperCase;
                    break;
                }
                case PaymtSchemaFieldCase.LowerOnly:
                {
                    nInputMode = FormTextInputMode.TextLowerCase;
                    break;
                }
                case PaymtSchemaFieldCase.Title:
                {
                    nInputMode = FormTextInputMode.TextBeginWordsUpperCase;
                    break;
                }
                }
            }

            return nInputMode;
        }

        private static void _SetupTextBaseComponent(FormTextBaseComponent aTextComp, PaymtSchemaField aField)
        {
            // The schema field is kept in the component's Tag. Read-only fields become disabled,
            // which also excludes them from validation and read-out.
            aTextComp.Tag = aField;
            aTextComp.Enabled = !aField.ReadOnly;
            aTextComp.MinLength = aField.MinLength;
            aTextComp.MaxLength = aField.MaxLength;
            aTextComp.Mandatory = aField.Mandatory;
        }

        private static void _SetupTextComponent(FormTextComponent aTextComp, PaymtSchemaField aField)
        {
            _SetupTextBaseComponent(aTextComp, aField);
            aTextComp.Charset = aField.Charset;
            // Squeezing is on for every trim setting except DoNotSqueeze.
            aTextComp.Squeeze = aField.FieldTrim != PaymtSchemaFieldTrim.DoNotSqueeze;
        }

        private FormDateComponent _AddDateComponent(PaymtSchemaField aField)
        {
            // Date components take only Mandatory and Enabled from the schema; length and charset
            // do not apply.
            FormDateComponent aDateComp = AddDatePickerComponent(aField.Label);
            aDateComp.Mandatory = aField.Mandatory;
            aDateComp.Enabled = !aField.ReadOnly;

            return aDateComp;
        }

        private FormSelectorComponent _AddSelectorComponent(PaymtSchemaField aField)
        {
            // Selector components likewise take only Mandatory and Enabled from the schema;
            // callers fill in the items.
            FormSelectorComponent aSelectorComp = AddSelectorComponent(aField.Label);
            aSelectorComp.Mandatory = aField.Mandatory;
            aSelectorComp.Enabled = !aField.ReadOnly;

            return aSelectorComp;
        }

        private void _SetPurpCdItems()
        {
            var vDescriptions = new List<string>();
            var vCodes = new List<string>();

            // Rebuilds the items from the current limits and then restores the selection held
            // before SetItems.
            foreach (string sPurpCd in m_aLimits.SupportedPurposeCodes)
            {
                vDescriptions.Add(SepaPurposeCodeConverter.GetDescription(sPurpCd));
                vCodes.Add(sPurpCd);
            }

            object aObj = m_aPurposeCodeSelectorComp.SelectedObject;
            m_aPurposeCodeSelectorComp.SetItems(vDescriptions.ToArray(), vCodes.ToArray());
            m_aPurposeCodeSelectorComp.SelectedObject = aObj;
        }

        private void _SetBalanceText()
        {
            if (m_aAmountCalcPadComp != null)
            {
                // Only these order types show an available-balance line, and only for a new
                // payment (no parent) with a selected account; otherwise their balance is cleared.
                // Other order types and payment panels leave the balance untouched.
                if (m_nOrderType == OutboxOrderType.cdb ||
                    m_nOrderType == OutboxOrderType.cu1 ||
                    m_nOrderType == OutboxOrderType.vmk ||
                    m_nOrderType == OutboxOrderType.vmk_pain001 ||
                    m_nOrderType == OutboxOrderType.vmk_pain008 ||
                    m_nOrderType == OutboxOrderType.du2)
                {
                    Paymt aPaymt = (Paymt)FormObject;
                    if (aPaymt.Parent == null && m_aAcctSelectorComp != null && m_aAcctSelectorComp.SelectedAcct != null)
                    {
                        m_aAmountCalcPadComp.Balance =
                            Txt.Get("PaymtSchemaPanelBase_Balance") + " " +
                            ModelAmount.FormatCurrency(
                                m_aAcctSelectorComp.SelectedAcct.AvailableBalance(),
                                m_aAcctSelectorComp.SelectedAcct.CurrencyCode);
                    }
                    else
                    {
                        m_aAmountCalcPadComp.Balance = null;
                    }
                }
            }
        }

        private void _UpdateLimits()
        {
            // Applies length limits from m_aLimits to enabled components and refreshes the purpose
            // code items; disabled components keep their schema values.
            if (m_aPurposeCodeSelectorComp != null && m_aPurposeCodeSelectorComp.Enabled)
            {
                _SetPurpCdItems();
            }

            if (m_aPayeeComp != null && m_aPayeeComp.Enabled)
            {
                m_aPayeeComp.MaxLength = m_aLimits.MaxPayeeNameLength;
            }

            if (m_aPayerComp != null && m_aPayerComp.Enabled)
            {
                m_aPayerComp.MaxLength = m_aLimits.MaxPayeeNameLength;
            }

            if (m_aPayeeStreetNameTextComp != null && m_aPayeeStreetNameTextComp.Enabled)
            {
                m_aPayeeStreetNameTextComp.MaxLength = m_aLimits.MaxAddressLineLength;
            }

            if (m_aPayeeTownNameTextComp != null && m_aPayeeTownNameTextComp.Enabled)
            {
                m_aPayeeTownNameTextComp.MaxLength = m_aLimits.MaxAddressLineLength;
            }

            if (m_aPayeeBankStreetNameTextComp != null && m_aPayeeBankStreetNameTextComp.Enabled)
            {
                m_aPayeeBankStreetNameTextComp.MaxLength = m_aLimits.MaxAddressLineLength;
            }

            if (m_aPayeeBankTownNameTextComp != null && m_aPayeeBankTownNameTextComp.Enabled)
            {
                m_aPayeeBankTownNameTextComp.MaxLength = m_aLimits.MaxAddressLineLength;
            }
        }

        private static string _ErrorWithLabel(FormComponent aComponent, string sErrorText)
        {
            // Prefixes the label, or the name when there is no label. For example, label 'IBAN'
            // and message 'invalid' give 'IBAN: invalid'; with neither, the message is returned
            // unchanged.
            if (!String.IsNullOrEmpty(aComponent.Label))
            {
                sErrorText = aComponent.Label + ": " + sErrorText;
            }
            else if (!String.IsNullOrEmpty(aComponent.Name))
            {
                sErrorText = aComponent.Name + ": " + sErrorText;
            }

            return sErrorText;
        }

        private void _AutoBankInfo(AutoBankInfoFlags nFlags)
        {
            // Looks up bank data from the IBAN text, which is null when there is no IBAN
            // component. Force flags always overwrite; Auto flags write only into an empty box.
            // Without bank data, an overwritten box receives null.
            SepaBankInfo aBankInfo = GetBankInfo(m_aPayeeIBANTextComp?.Text);

            if (m_aPayeeBICTextComp != null)
            {
                if (nFlags.HasFlag(AutoBankInfoFlags.ForceBIC) ||
                    (nFlags.HasFlag(AutoBankInfoFlags.AutoBIC) && m_aPayeeBICTextComp.TextLength == 0))
                {
                    m_aPayeeBICTextComp.Text = aBankInfo?.BIC.BIC;
                }
            }
            if (m_aPayeeBankNameTextComp != null)
            {
                if (nFlags.HasFlag(AutoBankInfoFlags.ForceBankName) ||
                    (nFlags.HasFlag(AutoBankInfoFlags.AutoBankName) && m_aPayeeBankNameTextComp.TextLength == 0))
                {
                    m_aPayeeBankNameTextComp.Text = aBankInfo?.BankName; 
                }
            }
        }

        private string _GetCurrencyCode()
        {
            // Currency precedence: the currency selector's choice, then the selected account's
            // currency, then WorldInfo.DefaultCurrencyCode.
            string sCurrencyCode = WorldInfo.DefaultCurrencyCode;
            if (m_aAcctSelectorComp != null && m_aAcctSelectorComp.SelectedAcct != null)
            {
                sCurrencyCode = m_aAcctSelectorComp.SelectedAcct.CurrencyCode;
            }
            if (m_aCurrencySelectorComp != null)
            {
                WorldCurrencyInfo aCurrLogInfo = m_aCurrencySelectorComp.SelectedCurrency;

                if (aCurrLogInfo != null)
                {
                    sCurrencyCode = aCurrLogInfo.Code;
                }
            }

            return sCurrencyCode;
        }

        private decimal _GetAmount(object aFormObject)
        {
            // The gross amount comes from the amount pad when present, otherwise from the form
            // object, which must then be a Paymt.
            if (m_aAmountCalcPadComp != null)
            {
                return m_aAmountCalcPadComp.Amount;
            }
            else
            {
                var aObj = (Paymt)aFormObject;
                return aObj.Amount;
            }
        }

        // ==========================================================

        private void _SelectPayee(Payee aPayee)
        {
            // Fills fields from a chosen payee inside a filling-in bracket, so handlers that check
            // FormFillingIn stay quiet. Name, account and bank fields are always replaced (BIC and
            // bank name only when the payee has them). Other fields are replaced only when empty
            // or still equal to the previous template's value, so user edits survive switching
            // payees. For example, a purpose box still showing the last payee's text receives the
            // new payee's text, while typed text stays.
            FormBeginFillingIn();

            // PayeePayerName

            m_aPayeeComp.Text = aPayee.Name;

            // PayeePayerAcctNo

            if (m_aPayeeAcctNoTextComp != null)
            {
                // The account-number field gets the payee's account number or, if that is null,
                // the IBAN. The bank-code field below falls back to the BIC in the same way.
                m_aPayeeAcctNoTextComp.Text = aPayee.AcctNo ?? aPayee.IBAN;
            }

            // PayeePayerIBAN

            if (m_aPayeeIBANTextComp != null)
            {
                m_aPayeeIBANTextComp.Text = aPayee.IBAN;
            }

            // PayeePayerBankCode

            if (m_aPayeeBankCodeTextComp != null)
            {
                m_aPayeeBankCodeTextComp.Text = aPayee.BankCode ?? aPayee.BIC;
            }

            // PayeePayerBIC

            if (m_aPayeeBICTextComp != null && !String.IsNullOrEmpty(aPayee.BIC))
            {
                m_aPayeeBICTextComp.Text = aPayee.BIC;
            }

            // PayeePayerBankName

            if (m_aPayeeBankNameTextComp != null && !String.IsNullOrEmpty(aPayee.BankName))
            {
                m_aPayeeBankNameTextComp.Text = aPayee.BankName;
            }

            // Lookup

            if (m_aPayeeSelected == null)
            {
                // On the first selection, the payment itself serves as the comparison template.
                m_aPayeeSelected = (IPaymtTemplate)FormObject;
            }

            if (m_aCategoryComp != null && m_aCategoryComp.Enabled)
            {
                m_aCategoryComp.Text = aPayee.UserCategory;
            }

            // EndToEndId

            if (m_aEndToEndTextComp != null && m_aEndToEndTextComp.Enabled)
            {
                if (String.IsNullOrEmpty(m_aEndToEndTextComp.Text) || 
                    m_aEndToEndTextComp.Text == m_aPayeeSelected.EndToEndId)
                {
                    m_aEndToEndTextComp.Text = aPayee.CustomerNumber;
                }
            }

            // PaymtPurpose

            if (m_aPaymtPurposeTextComp != null && m_aPaymtPurposeTextComp.Enabled)
            {
                // Both the old template's purpose and the new payee's text pass through
                // Util.ReplacePlaceholders, so the comparison is made on replaced text.
                string sPurpose = Util.ReplacePlaceholders(m_aPayeeSelected.PaymtPurpose.ToString());
                string sPayeeBuyReference = Util.ReplacePlaceholders(aPayee.PurposeText);

                if (String.IsNullOrEmpty(m_aPaymtPurposeTextComp.Text) || m_aPaymtPurposeTextComp.Text == sPurpose)
                {
                    m_aPaymtPurposeTextComp.Text = sPayeeBuyReference;
                }
            }

            // Value, Amount

            if (m_aAmountCalcPadComp != null && m_aAmountCalcPadComp.Enabled)
            {
                // A zero amount, or one equal to the previous template's amount, is replaced by
                // the payee's amount.
                if (m_aAmountCalcPadComp.Amount == decimal.Zero || 
                    m_aAmountCalcPadComp.Amount == m_aPayeeSelected.Amount)
                {
                    m_aAmountCalcPadComp.Amount = aPayee.Amount;
                }
            }

            // PayeePayerStreetName

            if (m_aPayeeStreetNameTextComp != null && m_aPayeeStreetNameTextComp.Enabled)
            {
                if (String.IsNullOrEmpty(m_aPayeeStreetNameTextComp.Text) ||
                    m_aPayeeStreetNameTextComp.Text == m_aPayeeSelected.StreetName)
                {
                    m_aPayeeStreetNameTextComp.Text = aPayee.StreetName;
                }
            }

            // PayeePayerTownName

            if (m_aPayeeTownNameTextComp != null && m_aPayeeTownNameTextComp.Enabled)
            {
                if (String.IsNullOrEmpty(m_aPayeeTownNameTextComp.Text) ||
                    m_aPayeeTownNameTextComp.Text == m_aPayeeSelected.TownName)
                {
                    m_aPayeeTownNameTextComp.Text = aPayee.TownName;
                }
            }

            // PayeePayerCountryCode

            if (m_aPayeeCountrySelectorComp != null && m_aPayeeCountrySelectorComp.Enabled)
            {
                if (m_aPayeeCountrySelectorComp.SelectedCountry == null ||
                    m_aPayeeCountrySelectorComp.SelectedCountryCode == m_aPayeeSelected.CountryCode)
                {
                    m_aPayeeCountrySelectorComp.SelectedCountryCode = aPayee.CountryCode;
                }
            }

            // PayeePayerBankStreetName

            if (m_aPayeeBankStreetNameTextComp != null && m_aPayeeBankStreetNameTextComp.Enabled)
            {
                if (String.IsNullOrEmpty(m_aPayeeBankStreetNameTextComp.Text) ||
                    m_aPayeeBankStreetNameTextComp.Text == m_aPayeeSelected.BankStreetName)
                {
                    m_aPayeeBankStreetNameTextComp.Text = aPayee.BankStreetName;
                }
            }

            // PayeePayerBankTownName

            if (m_aPayeeBankTownNameTextComp != null && m_aPayeeBankTownNameTextComp.Enabled)
            {
                if (String.IsNullOrEmpty(m_aPayeeBankTownNameTextComp.Text) ||
                    m_aPayeeBankTownNameTextComp.Text == m_aPayeeSelected.BankTownName)
                {
                    m_aPayeeBankTownNameTextComp.Text = aPayee.BankTownName;
                }
            }

            // CurrencyCode

            if (m_aCurrencySelectorComp != null && m_aCurrencySelectorComp.Enabled)
            {
                // Currencies are compared as WorldCurrencyInfo objects found by code, not as code
                // strings.
                WorldCurrencyInfo aChkCurr = WorldInfo.FindCurrency(m_aPayeeSelected.CurrencyCode);
                WorldCurrencyInfo aNewCurr = WorldInfo.FindCurrency(aPayee.CurrencyCode);

                if (m_aCurrencySelectorComp.SelectedCurrency == null ||
                    m_aCurrencySelectorComp.SelectedCurrency == aChkCurr)
                {
                    m_aCurrencySelectorComp.SelectedCurrency = aNewCurr;
                }
            }
            
            if (m_aSavePayeeCheckBox != null)
            {
                // A stored payee was picked, so the save-payee box is cleared.
                m_aSavePayeeCheckBox.Checked = false;
            }

            // Remembers this payee so the next selection can tell untouched fields from edited
            // ones.
            m_aPayeeSelected = aPayee;

            FormEndFillingIn();
        }

        private void _SelectPayer(Payer aPayer)
        {
            // Fills mandate-related fields from a chosen payer inside a filling-in bracket. Unlike
            // _SelectPayee, it overwrites enabled fields without comparing them with earlier
            // values, and it always sets the sequence type to RCUR.
            FormBeginFillingIn();

            // PayeePayerName

            m_aPayerComp.Text = aPayer.Name;

            // PayeePayerIBAN

            if (m_aPayeeIBANTextComp != null)
            {
                m_aPayeeIBANTextComp.Text = aPayer.IBAN;
            }

            // PayeePayerBIC

            if (m_aPayeeBICTextComp != null && !String.IsNullOrEmpty(aPayer.BIC))
            {
                m_aPayeeBICTextComp.Text = aPayer.BIC;
            }

            // PayeePayerBankName

            if (m_aPayeeBankNameTextComp != null && !String.IsNullOrEmpty(aPayer.BankName))
            {
                m_aPayeeBankNameTextComp.Text = aPayer.BankName;
            }

            // Category

            if (m_aCategoryComp != null && m_aCategoryComp.Enabled)
            {
                m_aCategoryComp.Text = aPayer.UserCategory;
            }

            // MandateId

            if (m_aMandateIDTextComp != null && m_aMandateIDTextComp.Enabled)
            {
                m_aMandateIDTextComp.Text = aPayer.MandateId;
            }

            // MandateDateOfSignature

            if (m_aDateOfSignatureDateComp != null && m_aDateOfSignatureDateComp.Enabled)
            {
                m_aDateOfSignatureDateComp.Date = aPayer.MandateDateOfSignature.ToDateTime();
            }

            // SeqTp

            if (m_aSequenceTypeSelectorComp != null && m_aSequenceTypeSelectorComp.Enabled)
            {
                m_aSequenceTypeSelectorComp.SelectedObject = "RCUR";
            }

            // LclInstrmCd

            if (m_aLocalInstrumentSelectorComp != null && m_aLocalInstrumentSelectorComp.Enabled)
            {
                m_aLocalInstrumentSelectorComp.SelectedObject = aPayer.LocalInstrumentCode ?? "CORE";
            }

            FormEndFillingIn();
        }

        private void _UpdateAdvancedVisibility()
        {
            // Sub-headers are hidden first and shown again only once a later component before the
            // next sub-header turns out visible. Advanced fields show when non-empty or when
            // show-all is checked; read-only fields show only when non-empty; other fields keep
            // their current visibility. For example, with show-all off, a header followed only by
            // empty advanced fields stays hidden.
            bool bShowAdvanced = m_aShowAllFieldsCheckBox != null && m_aShowAllFieldsCheckBox.Checked;
            FormComponent aLastSubHeader = null;

            void __ShowLastSubHeader()
            {
                if (aLastSubHeader != null)
                {
                    aLastSubHeader.Visible = true;
                    aLastSubHeader = null;
                }
            }

            foreach (var tpl in m_vComponents)
            {
                FormComponent aComp = tpl.Comp;
                PaymtSchemaField aField = tpl.Field;

                if (aField.IsSubHeader)
                {
                    // A new sub-header replaces the pending one, so a header with no visible
                    // component under it stays hidden.
                    aLastSubHeader = aComp;
                    aComp.Visible = false;
                }
                else
                {
                    if (aField.Advanced)
                    {
                        aComp.Visible = !aComp.IsEmpty || bShowAdvanced;
                    }
                    else if (aField.ReadOnly)
                    {
                        aComp.Visible = !aComp.IsEmpty;
                    }
                    if (aComp.Visible)
                    {
                        __ShowLastSubHeader();
                    }
                }
            }
        }
    }
}
