/*
 * Turns a German bank code and account number into an IBAN, a BIC and a bank name, and shows the
 * results in read-only fields. IbanHelperObject carries these values into and out of the panel.
 * OnFormFillIn loads the bank code and account number, and edits to either field recompute the
 * results through _UpdateIban. OnFormReadOut writes the normalized inputs and the computed values
 * back to the object. A search accessory on the bank-code field opens a bank search panel, and the
 * bank code it finds is copied into the field.
 */
using System;
using CoreGraphics;
using AppKit;

namespace Galvira.BankingForms
{
    using Galvira.Forms;
    using Galvira.FinModel;
    using Galvira.Sepa;
    
    //=====================================================================================
    
    public class IbanHelperObject
    {
    	/// <summary> The account number. </summary>
    	public string AcctNo;
    	/// <summary> The bank code or sort code. </summary>
    	public string BankCode;
    	/// <summary> The IBAN. </summary>
    	public string IBAN;
    	/// <summary> The BIC or SWIFT code (of the bank). </summary>
    	public string BIC;
    	/// <summary> The name of the bank. </summary>
        public string BankName;

        public IbanHelperObject()
        {
        }

        /// <summary>
        /// The captured IBAN is stored even when it is invalid. The account number and bank code
        /// are filled in only for a valid IBAN with country code "DE", and stay null otherwise.
        /// </summary>
        public IbanHelperObject(string sIBAN)
        {
        	sIBAN = SepaIBAN.Capture(sIBAN);
        	IBAN = sIBAN;
        	if (SepaIBAN.IsValid(sIBAN) && SepaIBAN.GetCountryCode(sIBAN) == "DE")
        	{
        		AcctNo = SepaGermanIBAN.GetAcctNo(sIBAN);
        		BankCode = SepaGermanIBAN.GetBankCode(sIBAN);
        	}
        }
        
        public IbanHelperObject(string sAcctNo, string sBankCode)
        {
        	AcctNo = Model.Squeeze(sAcctNo);
        	BankCode = Model.Squeeze(sBankCode);
        }
        
        /// <summary>
        /// The country is taken from the BIC when that yields a value. Otherwise it falls back to
        /// the IBAN's country code.
        /// </summary>
        public string CountryCode
        {
        	get
        	{
        		return SepaBIC.GetCountryCode(BIC) ?? SepaIBAN.GetCountryCode(IBAN);
        	}
        }
    }

    //=====================================================================================
    
    public class IbanHelperPanel : BankingPanelImpl
    {
        private FormTextComponent m_aBankCodeTextComp;
        private FormTextComponent m_aAcctNoTextComp;
        private FormTextComponent m_aIbanTextComp;
        private FormTextComponent m_aBicTextComp;
        private FormStaticComponent m_aBankNameStaticComp;
        
        public IbanHelperPanel(Model aModel) : base(aModel)
        {
        }
        
        protected override void OnFormCreate()
        {
            FormTitle = Txt.Get("IbanHelperPanel_FormTitle");
            m_aBankCodeTextComp = AddTextComponent(Txt.Get("IbanHelperPanel_BankCodeLabel"), FormTextInputMode.Integer, FormAccessory.Search);
            m_aBankCodeTextComp.TextChanged += BankCodeTextCtrl_TextChanged;
            m_aBankCodeTextComp.AccessoryClick += BankCodeTextComp_AccessoryClick;
            m_aAcctNoTextComp = AddTextComponent(Txt.Get("IbanHelperPanel_AcctNoLabel"), FormTextInputMode.Integer);
            m_aAcctNoTextComp.TextChanged += AcctNoTextCtrl_TextChanged;
            m_aIbanTextComp = AddTextComponent(Txt.Get("IbanHelperPanel_IbanLabel"), FormTextInputMode.Normal);
            // The IBAN and BIC fields are disabled because _UpdateIban fills them in.
            m_aIbanTextComp.Enabled = false;
            m_aBicTextComp = AddTextComponent(Txt.Get("IbanHelperPanel_BicLabel"), FormTextInputMode.Normal);
            m_aBicTextComp.Enabled = false;
            m_aBankNameStaticComp = AddStaticComponent(String.Empty);
        }

        /// <summary>
        /// A null object clears both input fields. _UpdateIban is called explicitly because the
        /// change handlers skip recomputation while FormFillingIn is set.
        /// </summary>
        protected override void OnFormFillIn(object aObject)
        {
            IbanHelperObject aHelper = (IbanHelperObject)aObject;
            m_aBankCodeTextComp.Text = aHelper != null ? aHelper.BankCode : null;
            m_aAcctNoTextComp.Text = aHelper != null ? aHelper.AcctNo : null;
            _UpdateIban();
        }

        /// <summary>
        /// The IBAN and BIC are read back from their display fields through Capture, which
        /// normalizes the formatted IBAN text produced by _UpdateIban.
        /// </summary>
        protected override void OnFormReadOut(object aObject)
        {
            IbanHelperObject aHelper = (IbanHelperObject)aObject;
            aHelper.AcctNo = Model.Squeeze(m_aAcctNoTextComp.Text);
            aHelper.BankCode = Model.Squeeze(m_aBankCodeTextComp.Text);
            aHelper.IBAN = SepaIBAN.Capture(m_aIbanTextComp.Text);
            aHelper.BIC = SepaBIC.Capture(m_aBicTextComp.Text);
            aHelper.BankName = m_aBankNameStaticComp.Text;
        }
        
        private void AcctNoTextCtrl_TextChanged(object sender, EventArgs e)
        {
            // Recomputation is skipped during fill-in so that it runs once, after both fields are
            // loaded.
            if (!FormFillingIn)
            {
                _UpdateIban();
            }
        }

        private void BankCodeTextCtrl_TextChanged(object sender, EventArgs e)
        {
            if (!FormFillingIn)
            {
                _UpdateIban();
            }
        }
        
        private void BankCodeTextComp_AccessoryClick(object sender, EventArgs e)
        {
            BankSearchObject aSearch = new BankSearchObject();
            // The handler copies the bank code only when the search has produced bank info.
            aSearch.BankInfoChanged += (object aSender, EventArgs aArgs) =>
            {
                if (aSearch.BankInfo != null)
                    m_aBankCodeTextComp.Text = aSearch.BankInfo.BankCode;
            };
            BankSearchPanel aForm = new BankSearchPanel(Model, BankSearchMode.BLZ);
            ShowForm(aForm, aSearch);
        }

        /// <summary>
        /// Results are computed only when both squeezed inputs pass the German validity checks.
        /// Otherwise the IBAN, BIC, icon and bank name are all cleared.
        /// </summary>
        private void _UpdateIban()
        {
            string sBankCode = Model.Squeeze(m_aBankCodeTextComp.Text);
            string sAcctNo = Model.Squeeze(m_aAcctNoTextComp.Text);
            if (Model.IsValidGermanAcctNo(sAcctNo) && Model.IsValidGermanBankCode(sBankCode))
            {
                Model.DetermineIBAN("DE", sBankCode, sAcctNo, out string sIBAN, out string sBIC);
                // Formatting is applied only to a non-empty IBAN. A null or empty result is shown
                // as is.
                if (!String.IsNullOrEmpty(sIBAN))
                {
                    SepaIBAN aIban = new SepaIBAN(sIBAN);
                    sIBAN = aIban.Format();
                }
                m_aIbanTextComp.Text = sIBAN;

                m_aBicTextComp.Text = sBIC;
                // When the bank code has no icon of its own, the cash account-type icon is used
                // instead.
                string sBankIconName = AcctIcon.GetBankIconName("DE", sBankCode) ?? AcctIcon.GetAcctTypeIconName(AcctTypes.Cash);
                m_aBankNameStaticComp.IconName = ICONNAME_ACCTICONPREFIX + sBankIconName;
                m_aBankNameStaticComp.Text = Model.BankInfoService.FindBankName("DE", sBankCode);		
            }
            else
            {
                m_aIbanTextComp.Text = null;
                m_aBicTextComp.Text = null;
                m_aBankNameStaticComp.IconName = null;
                m_aBankNameStaticComp.Text = null;
            }
        }
    }
}
