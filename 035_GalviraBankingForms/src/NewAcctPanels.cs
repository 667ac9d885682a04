using System;
using System.Collections.Generic;
using Galvira.AppBase;
using Galvira.EBICS;
using Galvira.FinBanks;
using Galvira.FinModel;
using Galvira.FinTS;
using Galvira.Forms;
using Galvira.Json;
using Galvira.Scraper;
using Galvira.Sepa;
using Galvira.Swift;
using Galvira.World;

namespace Galvira.BankingForms
{
#if __MACOS__
	/// <summary>
	/// Form panel for "NewAcctWizardBankAcct".
	/// </summary>
	internal sealed class NewAcctBankAcctPanel : NewAcctAcctPanel
	{
		public NewAcctBankAcctPanel(Model aModel)
			: base(aModel, AcctTypes.BankAcct)
		{
		}



		// --- FormPanelBase ---

		public override FormWizardButton FormWizardRightButton
		{
			get
			{
				// No selection or manual bookkeeping needs the following wizard pages; any online
				// method lets the wizard finish on this page.
				var nBankingMethod = _GetBankingMethod();

				if (nBankingMethod == BankingMethods.None || nBankingMethod == BankingMethods.CheckingInfo)
					return FormWizardButton.Next;

				return FormWizardButton.Finish;
			}
		}

		protected override void OnFormCreate()
		{
			base.OnFormCreate();

			m_aIbanComp = AddIbanComponent(Txt.Get("NewAcctBankAcctPanel_IbanLabel"));
			m_aIbanComp.Mandatory = true;
			m_aIbanComp.TextChanged += IbanComp_TextChanged;

			m_aBankCodeTextComp = AddTextComponent(Txt.Get("NewAcctBankAcctPanel_BankCodeLabel"));
			m_aBankCodeTextComp.Enabled = false;
			m_aBankCodeTextComp.Squeeze = true;

			m_aAcctNoTextComp = AddTextComponent(Txt.Get("NewAcctBankAcctPanel_AcctNoLabel"), FormTextInputMode.DecimalNumber);
			m_aAcctNoTextComp.Mandatory = true;
			m_aAcctNoTextComp.Squeeze = true;
			m_aAcctNoTextComp.TextChanged += AcctNoTextComp_TextChanged;

			m_aBankNameStaticComp = AddStaticComponent(string.Empty);

			AddAcctCurrencyComponent();

			AddHeader(Txt.Get("NewAcctBankAcctPanel_OnlineHeading"));

			m_aOnlineInfoComp = AddSmallText(null);

			m_aOnlineBankingMethodSelector = AddSelectorComponent();
			m_aOnlineBankingMethodSelector.Mandatory = true;
			m_aOnlineBankingMethodSelector.Flags = FormSelectorComponentFlags.AllowSelection | FormSelectorComponentFlags.DisplayRadioButtons;

			SetDefaultComponent(m_aIbanComp);
		}

		protected override void OnFormFillIn(object aObject)
		{
			base.OnFormFillIn(aObject);

			var aWizard = (NewAcctWizard)aObject;
			var aAcct = aWizard.NewAcct;

			m_aBankCodeTextComp.Text = aWizard.BankCode;

			if (aAcct != null)
			{
				m_aIbanComp.Text = aAcct.IBAN;

				if (!string.IsNullOrEmpty(aAcct.BankCode))
					m_aBankCodeTextComp.Text = aAcct.BankCode;

				m_aAcctNoTextComp.Text = aAcct.AcctNo;
			}

			// German bank-code entry is used only in the German locale with an OEM bank code that
			// has not been used yet; otherwise the IBAN field is shown and the bank code and
			// account number fields are hidden. The visibility set here decides which fields are
			// validated and read out later.
			if (WorldInfo.DefaultCountryCode == "DE" &&
				!string.IsNullOrEmpty(aWizard.OEMBankCode) &&
				!aWizard.OEMBankCodeUsed)
			{
				m_aIbanComp.Visible = false;
				m_aBankCodeTextComp.Visible = true;
				m_aAcctNoTextComp.Visible = true;
			}
			else
			{
				m_aIbanComp.Visible = true;
				m_aBankCodeTextComp.Visible = false;
				m_aAcctNoTextComp.Visible = false;
			}

			// The bank name and method list are first filled from the cached bank info; the request
			// started next refreshes them if the bank code has changed.
			_UpdateBankName();
			_UpdateOnlineBank(aWizard.BankInfo);
			_StartBanksRequest(aWizard);
		}

		protected override void OnFormReadOut(object aObject)
		{
			base.OnFormReadOut(aObject);

			var aWizard = (NewAcctWizard)aObject;

			// Stops a pending request so its completion cannot change the form after the page has
			// been left.
			_DisposeBanksRequest();

			var aAcct = aWizard.NewAcct;

			if (m_aIbanComp.Visible)
			{
				var aIBAN = SepaIBAN.TryCapture(m_aIbanComp.Text);

				// Input that cannot be parsed as an IBAN is still stored as typed; validation
				// rejects it before read-out is reached.
				if (aIBAN.IsNull)
				{
					aAcct.IBAN = m_aIbanComp.Text;
				}
				else
				{
					aAcct.IBAN = aIBAN.IBAN;
					aAcct.CountryCode = aIBAN.CountryCode;
					aAcct.IBAN = aIBAN.IBAN;
					aAcct.BankCode = aIBAN.BankCode;
					aAcct.AcctNo = aIBAN.AcctNo;

					var aBankInfo = Model.BankInfoService.FindBankInfo(aIBAN);

					// When the bank is known, its BIC country replaces the country taken from the
					// IBAN.
					if (aBankInfo != null)
					{
						aAcct.BIC = aBankInfo.BIC.BIC;
						aAcct.CountryCode = aBankInfo.BIC.CountryCode;
					}
				}
			}
			else
			{
				// German mode for one-too-many banks.
				// Assume "DE" for the IBAN.

				var aBankCode = m_aBankCodeTextComp.Text;
				var aAcctNo = m_aAcctNoTextComp.Text;

				aAcct.CountryCode = "DE";
				aAcct.BankCode = aBankCode;
				aAcct.AcctNo = aAcctNo;

				string aBIC;
				string aIBAN;

				// In bank-code mode the IBAN and BIC are derived from the German bank code and
				// account number.
				Model.DetermineIBAN("DE", aBankCode, aAcctNo, out aIBAN, out aBIC);

				aAcct.IBAN = aIBAN;
				aAcct.BIC = aBIC;
			}

			var aOnlineItem = (BankingMethodItem)m_aOnlineBankingMethodSelector.SelectedItem;

			aAcct.Contact = aOnlineItem?.Contact;
			aWizard.ScraperInfo = aOnlineItem?.ScraperInfo;

			// A scraper's product name replaces whatever account name was set before.
			if (aWizard.ScraperInfo?.ProductName != null)
			{
				// Update account name from scraper suggestion.

				aAcct.AcctName = aWizard.ScraperInfo.ProductName;
			}

			aWizard.CountryCode = aAcct.CountryCode;
			aWizard.BankCode = aAcct.BankCode;
			aWizard.BankingMethod = _GetBankingMethod();
			// Security media are chosen on later wizard pages, so they are reset to none here.
			aWizard.FinSecMediaType = FinSecurityMediaType.NoMedium;
			aWizard.EbicsSecMediaType = EbicsSecurityMediumType.NoMedium;
		}

		protected override string OnFormValidate(object aObject)
		{
			string sError = null;

			// Only the visible input is checked, so one of the two fields is always validated and
			// the other is ignored.
			if (m_aIbanComp.Visible && !SepaIBAN.IsValid(SepaIBAN.Capture(m_aIbanComp.Text)))
			{
				sError = Txt.Get("NewAcctBankAcctPanel_ErrorIBAN");
			}
			else if (m_aAcctNoTextComp.Visible && !Model.IsValidGermanAcctNo(m_aAcctNoTextComp.Text))
			{
				// German mode for one-too-many banks.

				sError = Txt.Get("NewAcctBankAcctPanel_ErrorAcctNo");
			}

			return (sError);
		}



		// --- Local ---

		private void IbanComp_TextChanged(object sender, EventArgs e)
		{
			// Changes made while the form fills itself in are ignored, so the currency is not
			// overwritten and no request starts.
			if (FormFillingIn)
				return;

			string sCountryCode = _GetCountryCode();
			string sBankCode = _GetBankCode();
			string sCurrencyCode = null;

			// Norway with this bank code is the one case where the currency is not the country
			// default; it is forced to EUR. Any other country code falls through to the country's
			// currency, and an unparsable IBAN (no country code) leaves the current currency
			// selection untouched.
			if ("NO" == sCountryCode && "9357" == sBankCode)
			{
				// Use "EUR" for Luminor bankir.

				sCurrencyCode = "EUR";
			}
			else if (!string.IsNullOrEmpty(sCountryCode))
			{
				// Use default currency of country for this IBAN.

				var aCountryInfo = WorldInfo.FindCountry(sCountryCode);

				if (aCountryInfo != null)
					sCurrencyCode = aCountryInfo.CurrencyCode;
			}

			// Set definitive account currency.

			if (sCurrencyCode != null)
			{
				SelectCurrency(sCurrencyCode);
			}

			// Start asynchronous query of bank infos.

			var aWizard = (NewWizard)FormObject;

			_UpdateOnlineBank(aWizard.BankInfo);
			_StartBanksRequest(aWizard);
		}

		private void AcctNoTextComp_TextChanged(object sender, EventArgs e)
		{
			if (FormFillingIn)
				return;

			var aWizard = (NewWizard)FormObject;

			_UpdateOnlineBank(aWizard.BankInfo);
		}

		private void BanksRequest_RequestCompleted(object aSender, BankInfoRequestEventArgs e)
		{
			// The request completes on a background thread, so all UI and wizard updates are
			// marshalled onto the UI thread.
			this.InvokeUI(() => { _BanksRequestCompleted(e); });
		}

		private BankingMethods _GetBankingMethod()
		{
			var aOnlineItem = (BankingMethodItem)m_aOnlineBankingMethodSelector.SelectedItem;

			if (aOnlineItem == null)
				return (BankingMethods.None);

			return (aOnlineItem.BankingMethod);
		}

		private string _GetCountryCode()
		{
			string sCountryCode = null;

			if (m_aIbanComp.Visible)
			{
				// TryCapture does not throw on invalid text, so partial input while typing yields
				// empty parts, not an exception.
				sCountryCode = SepaIBAN.TryCapture(m_aIbanComp.Text).CountryCode;
			}
			else if (m_aBankCodeTextComp.Visible)
			{
				sCountryCode = "DE";
			}

			return (sCountryCode);
		}

		private string _GetBankCode()
		{
			string sBankCode = null;

			if (m_aIbanComp.Visible)
			{
				sBankCode = SepaIBAN.TryCapture(m_aIbanComp.Text).BankCode;
			}
			else if (m_aBankCodeTextComp.Visible)
			{
				sBankCode = m_aBankCodeTextComp.Text;
			}

			return (sBankCode);
		}

		private string _GetAcctNo()
		{
			string sAcctNo = null;

			if (m_aIbanComp.Visible)
			{
				sAcctNo = SepaIBAN.TryCapture(m_aIbanComp.Text).AcctNo;
			}
			else if (m_aAcctNoTextComp.Visible)
			{
				sAcctNo = m_aAcctNoTextComp.Text;
			}

			return (sAcctNo);
		}

		private void _StartBanksRequest(NewWizard aWizard)
		{
			var sCountryCode = _GetCountryCode();
			var sBankCode = _GetBankCode();

			// Skips the lookup and the network request when the cached BankInfo already matches
			// the current country and bank code, so typing that does not change the bank code does
			// not restart the request.
			if (aWizard.BankInfo != null &&
				aWizard.BankInfo.CountryCode == sCountryCode &&
				aWizard.BankInfo.BankCode == sBankCode)
			{
				// Already done.

				return;
			}

			// Any earlier request is cancelled before a new one starts, so a late completion for
			// an old bank code cannot overwrite newer results.
			_DisposeBanksRequest();

			// Without a bank code there is nothing to look up, so the bank name, method list and
			// cached info are all cleared.
			if (sBankCode == null)
			{
				_UpdateBankName();
				_UpdateOnlineBank(null);
				aWizard.BankInfo = null;
				return;
			}

			// The local lookup is shown at once; the network request below only refines it, and
			// may never run outside the German FinTS case.
			aWizard.BankInfo = Model.BankInfoService.FindBankInfo(sCountryCode, sBankCode);

			_UpdateBankName();
			_UpdateOnlineBank(aWizard.BankInfo);

			// The remote query runs only for German bank codes that pass validation, and only when
			// the producer variant allows both the bank query and FinTS.
			if (!ModelOEM.NoFinBanksQuery &&
				!ModelOEM.NoFinTS &&
				sCountryCode == "DE" &&
				Model.IsValidGermanBankCode(sBankCode))
			{
				m_aFinBanksRequest = new BankInfoRequest();
				m_aFinBanksRequest.RequestCompleted += BanksRequest_RequestCompleted;
				m_aFinBanksRequest.BeginRequest(sBankCode, App.Singleton.Manifest.AppProductID);
			}
		}

		private void _CancelBanksRequest(NewWizard aWizard)
		{
			_DisposeBanksRequest();
			aWizard.BankInfo = null;
		}

		private void _BanksRequestCompleted(BankInfoRequestEventArgs e)
		{
			var aWizard = (NewWizard)FormObject;

			// The user may have edited the IBAN while the request ran; a result whose bank code no
			// longer matches the current input is discarded. Merging with Adopt keeps details
			// already found by the local lookup.
			if (e.BankInfo != null &&
				_GetBankCode() == e.BankCode)
			{
				if (aWizard.BankInfo == null)
				{
					aWizard.BankInfo = e.BankInfo;
				}
				else
				{
					aWizard.BankInfo.Adopt(e.BankInfo);
				}

				_UpdateBankName();
				_UpdateOnlineBank(aWizard.BankInfo);
			}

			// The request is finished, so it is only unhooked here, not cancelled.
			if (m_aFinBanksRequest != null)
			{
				m_aFinBanksRequest.RequestCompleted -= BanksRequest_RequestCompleted;
				m_aFinBanksRequest = null;
			}
		}

		private void _DisposeBanksRequest()
		{
			// Guards the field against a concurrent cancel from another caller; the completion
			// path sets it to null without this lock.
			lock (this)
			{
				if (m_aFinBanksRequest != null)
				{
					m_aFinBanksRequest.RequestCompleted -= BanksRequest_RequestCompleted;
					m_aFinBanksRequest.CancelRequest();
					m_aFinBanksRequest = null;
				}
			}
		}

		private void _UpdateBankName()
		{
			var sAcctIconName = AcctIcon.GetAcctTypeIconName(AcctTypes.BankAcct);
			string sBankName = null;

			var sCountryCode = _GetCountryCode();
			var sBankCode = _GetBankCode();

			var aBankInfo = Model.BankInfoService.FindBankInfo(sCountryCode, sBankCode);

			if (aBankInfo != null)
			{
				// A bank without its own icon falls back to the generic bank-account icon. A bank
				// code with no match shows "unknown", and an empty code shows no name at all.
				sAcctIconName = aBankInfo.GetAttribute("IconName") ?? AcctIcon.GetAcctTypeIconName(AcctTypes.BankAcct);
				sBankName = aBankInfo.BankName;
			}
			else if (!string.IsNullOrEmpty(sBankCode))
			{
				sAcctIconName = AcctIcon.GetAcctTypeIconName(AcctTypes.BankAcct);
				sBankName = Txt.Get("NewAcctBankAcctPanel_BankUnknown");
			}

			m_aBankNameStaticComp.IconName = ICONNAME_ACCTICONPREFIX + sAcctIconName;
			m_aBankNameStaticComp.Text = sBankName;
		}

		private void _UpdateOnlineBank(SepaBankInfo aBanksInfo)
		{
			var sCountryCode = _GetCountryCode();
			var sAcctNo = _GetAcctNo();

			var nSupportedBankingMethods = BankingMethods.CheckingInfo;

			// Scrapers.

			ScraperProductInfo[] vScrapers = null;

			// Scrapers are matched only once an account number exists; the purpose object sends
			// just the fields that are not empty.
			if (!string.IsNullOrEmpty(sAcctNo))
			{
				var aPurpose = new JsonObject();

				aPurpose["AcctTpCd"] = "CACC";

				aPurpose.SetIfNotEmpty("AcctCcy", GetSelectedCurrency());
				aPurpose.SetIfNotEmpty("AcctIBAN", m_aIbanComp.Text);
				aPurpose.SetIfNotEmpty("AcctCtry", sCountryCode);
				aPurpose.SetIfNotEmpty("AcctNo", sAcctNo);
				aPurpose.SetIfNotEmpty("AcctBankCode", _GetBankCode());

				vScrapers = ScraperService.FindScrapers(aPurpose);

				if (vScrapers != null && vScrapers.Length > 0)
					nSupportedBankingMethods |= BankingMethods.Scraper;
			}

			// Secure PIN/TAN.

			if (!string.IsNullOrEmpty(aBanksInfo?.GetAttribute("FinCommAddressHTTP")))
				nSupportedBankingMethods |= BankingMethods.FinTS_PINTAN;

			// Honor prescribed access methods for producer variant.

			var aWizard = (NewAcctWizard)FormObject;

			// Methods the wizard does not allow are masked out, including CheckingInfo, so the
			// selector can end up empty and no method is selected.
			nSupportedBankingMethods &= aWizard.AllowedBankingMethods;

			// select accepted banking methods
			_RefillBankingMethodSelector(nSupportedBankingMethods, vScrapers, sAcctNo);

			// The account number 9999999999 makes the Dummy scraper both listed and preselected;
			// any other number hides it in the selector.
			if ((nSupportedBankingMethods & BankingMethods.Scraper) != 0 && sAcctNo == "9999999999")
			{
				// Select dummy scraper.

				_SelectDummyScraper();
			}

			// select banking method
			if (aWizard.BankingMethod != BankingMethods.None)
			{
				_SelectBankingMethod(aWizard.BankingMethod);
			}

			// features bank does not provide?
			if (!string.IsNullOrEmpty(sAcctNo) &&
				(nSupportedBankingMethods & ~BankingMethods.CheckingInfo) == 0)
			{
				m_aOnlineInfoComp.Visible = true;
				// explain alternative solutions
				m_aOnlineInfoComp.Label = Txt.Get("NewAcctBankAcctPanel_OnlineNotAvailable");
			}
			else
			{
				m_aOnlineInfoComp.Visible = false;
				m_aOnlineInfoComp.Label = null;
			}
		}

		private void _RefillBankingMethodSelector(BankingMethods nSupportedBankingMethods,
			ScraperProductInfo[] vScrapers, string sAcctNo)
		{
			var vItems = new List<IFormSelectorItem>();

			void __AddBankingMethod(BankingMethods nBankingMethod)
			{
				if ((nSupportedBankingMethods & nBankingMethod) != 0)
					vItems.Add(new BankingMethodItem(nBankingMethod));
			}


			// The order of these calls is the display order, and the first item becomes the
			// default selection: PIN/TAN, then scrapers, then EBICS variants, then manual
			// bookkeeping, then contacts.
			__AddBankingMethod(BankingMethods.FinTS_PINTAN);

			// vScrapers is non-null here because the Scraper flag is set only when FindScrapers
			// returned a non-empty array.
			if ((nSupportedBankingMethods & BankingMethods.Scraper) != 0)
			{
				foreach (var aScraper in vScrapers)
				{
					if (aScraper.ScraperClassName == "Dummy")
					{
						if (sAcctNo == "9999999999")
							vItems.Add(new BankingMethodItem(aScraper));
					}
					else
					{
						vItems.Add(new BankingMethodItem(aScraper));
					}
				}
			}

			__AddBankingMethod(BankingMethods.EBICS_T);
			__AddBankingMethod(BankingMethods.EBICS_TS);
			__AddBankingMethod(BankingMethods.EBICS_TWO);
			__AddBankingMethod(BankingMethods.EBICS_H);
			__AddBankingMethod(BankingMethods.CheckingInfo);

			foreach (var aContact in Model.Contacts)
			{
				vItems.Add(new BankingMethodItem(aContact));
			}

			m_aOnlineBankingMethodSelector.SetItems(vItems);

			if (m_aOnlineBankingMethodSelector.ItemCount > 0)
			{
				m_aOnlineBankingMethodSelector.SelectedIndex = 0;
			}
		}

		private void _SelectDummyScraper()
		{
			for (int i = 0; i < m_aOnlineBankingMethodSelector.ItemCount; i++)
			{
				var mBankingMethod = (BankingMethodItem)m_aOnlineBankingMethodSelector.Items[i];

				if ((mBankingMethod.BankingMethod == BankingMethods.Scraper) &&
					(mBankingMethod.ScraperInfo.ScraperClassName == "Dummy"))
				{
					m_aOnlineBankingMethodSelector.SelectedIndex = i;

					return;
				}
			}
		}

		private void _SelectBankingMethod(BankingMethods nBankingMethod)
		{
			for (int i = 0; i < m_aOnlineBankingMethodSelector.ItemCount; i++)
			{
				if (((BankingMethodItem)m_aOnlineBankingMethodSelector.Items[i]).BankingMethod == nBankingMethod)
				{
					m_aOnlineBankingMethodSelector.SelectedIndex = i;

					return;
				}
			}
		}



		// --- Fields ---

		private BankInfoRequest m_aFinBanksRequest;
		private IbanComponent m_aIbanComp;
		private FormTextComponent m_aBankCodeTextComp;
		private FormTextComponent m_aAcctNoTextComp;
		private FormStaticComponent m_aBankNameStaticComp;
		private FormComponent m_aOnlineInfoComp;
		private FormSelectorComponent m_aOnlineBankingMethodSelector;
	}
#endif

	/// <summary>
	/// Form panel for "NewAcctWizardCashAcct".
	/// </summary>
	sealed class NewAcctCashAcctPanel : NewAcctAcctPanel
	{
		public NewAcctCashAcctPanel(Model aModel)
			: base(aModel, AcctTypes.Cash)
		{
		}


		// --- FormPanelBase ---

		protected override void OnFormCreate()
		{
			base.OnFormCreate();

			AddSmallText(Txt.Get("NewAcctCashAcctPanel_InfoText"));

			AddAcctNameComponent();
			AddAcctCurrencyComponent();
		}
	}

	/// <summary>
	/// Form panel for "NewAcctWizardCreditCardAcct".
	/// </summary>
	internal sealed class NewAcctCreditCardAcctPanel : NewAcctAcctPanel
	{
		public NewAcctCreditCardAcctPanel(Model aModel)
			: base(aModel, AcctTypes.CreditCard)
		{
		}



		// --- FormPanelBase ---

		protected override void OnFormCreate()
		{
			base.OnFormCreate();

			m_aCreditCardNoComp = AddCreditCardNoComponent(Txt.Get("NewAcctCreditCardAcctPanel_CreditCardNoLabel"));
			m_aCreditCardNoComp.Mandatory = true;
			m_aCreditCardNoComp.TextChanged += CreditCardNoTextComp_TextChanged;

			m_aCreditCardInfoComp = AddStaticComponent(string.Empty, string.Empty);

			AddAcctNameComponent();
			AddAcctCurrencyComponent();

			AddHeader(Txt.Get("NewAcctCreditCardAcctPanel_OnlineHeading"));

			m_aOnlineInfoComp = AddSmallText(Txt.Get("NewAcctCreditCardAcctPanel_OnlineCreditCardInfo"));

			m_aOnlineBankingMethodSelector = AddSelectorComponent();
			m_aOnlineBankingMethodSelector.Mandatory = true;
			m_aOnlineBankingMethodSelector.Flags = FormSelectorComponentFlags.AllowSelection | FormSelectorComponentFlags.DisplayRadioButtons;
		}

		protected override void OnFormFillIn(object aObject)
		{
			base.OnFormFillIn(aObject);

			_UpdateCreditCardInfo();
		}

		protected override void OnFormReadOut(object aObject)
		{
			base.OnFormReadOut(aObject);

			var aWizard = (NewAcctWizard)aObject;
			var aAcct = aWizard.NewAcct;

			aAcct.AcctNo = m_aCreditCardNoComp.Text;

			var aOnlineItem = (BankingMethodItem)m_aOnlineBankingMethodSelector.SelectedItem;

			if (aOnlineItem != null)
			{
				aWizard.ScraperInfo = aOnlineItem.ScraperInfo;
				aAcct.Contact = aOnlineItem.Contact;
				aWizard.BankingMethod = aOnlineItem.BankingMethod;
			}
			else
			{
				aWizard.BankingMethod = BankingMethods.None;
			}
		}

		public override FormWizardButton FormWizardRightButton
		{
			get
			{
				var nBankingMethod = _GetBankingMethod();

				if (nBankingMethod == BankingMethods.None || nBankingMethod == BankingMethods.Offline)
					return FormWizardButton.Next;

				return FormWizardButton.Finish;
			}
		}



		// --- Local ---

		private void CreditCardNoTextComp_TextChanged(object sender, EventArgs e)
		{
			if (FormFillingIn)
				return;

			_UpdateCreditCardInfo();
			_UpdateOnlineCreditCard();
		}

		private void _UpdateCreditCardInfo()
		{
			string sCreditCardNo = m_aCreditCardNoComp.Text;
			string sAcctName = null;
			string sAcctIconName = null;

			// A scraper is asked for the product only when the card number is valid. Without a
			// result, the name and icon fall back to derivation from the card number and finally
			// to the generic credit-card icon.
			if (SwiftUtil.IsValidCreditCardNo(sCreditCardNo))
			{
				var aPurpose = new JsonObject();

				aPurpose["AcctTpCd"] = "CRDC";
				aPurpose["AcctNo"] = sCreditCardNo;

				var aScraper = ScraperService.GetProductInfo(aPurpose);

				if (aScraper != null)
				{
					sAcctName = aScraper.ProductName;
					sAcctIconName = aScraper.IconName;
				}
			}

			// Fallbacks.

			if (sAcctName == null)
				sAcctName = NewAcctWizard.GetCreditCardName(sCreditCardNo);

			if (sAcctIconName == null)
				sAcctIconName = AcctIcon.GetCreditCardIconName(sCreditCardNo, sAcctName);

			if (sAcctIconName == null)
				sAcctIconName = AcctIcon.GetAcctTypeIconName(AcctTypes.CreditCard);

			// Apply to UI.

			SelectAcctName(sAcctName);

			m_aCreditCardInfoComp.Text = sAcctName;
			m_aCreditCardInfoComp.IconName = ICONNAME_ACCTICONPREFIX + sAcctIconName;
		}

		private void _UpdateOnlineCreditCard()
		{
			var vItems = new List<IFormSelectorItem>();

			var sCurrencyCode = GetSelectedCurrency();
			var sCreditCardNo = m_aCreditCardNoComp.Text;
			var bIsValidCreditCardNo = SwiftUtil.IsValidCreditCardNo(sCreditCardNo);

			bool bEntryFound = false;

			if (bIsValidCreditCardNo)
			{
				var aPurpose = new JsonObject();

				aPurpose["AcctTpCd"] = "CRDC";
				aPurpose.SetIfNotEmpty("AcctNo", sCreditCardNo);
				aPurpose.SetIfNotEmpty("AcctCcy", sCurrencyCode);

				var vScrapers = ScraperService.FindScrapers(aPurpose);

				if (vScrapers != null && vScrapers.Length > 0)
				{
					bEntryFound = true;

					foreach (var aScraper in vScrapers)
					{
						vItems.Add(new BankingMethodItem(aScraper));
					}
				}
			}

			// Manual bookkeeping is always listed, so the selector never ends up empty and a valid
			// card with no scraper still has a default.
			vItems.Add(new BankingMethodItem(BankingMethods.Offline));

			foreach (var aContact in Model.Contacts)
			{
				vItems.Add(new BankingMethodItem(aContact));
			}

			m_aOnlineBankingMethodSelector.SetItems(vItems);

			if (m_aOnlineBankingMethodSelector.ItemCount > 0)
			{
				m_aOnlineBankingMethodSelector.SelectedIndex = 0;
			}

			if (bEntryFound)
			{
				m_aOnlineInfoComp.Label = Txt.Get("NewAcctCreditCardAcctPanel_OnlineCreditCardGood");
			}
			else
			{
				// Three states are shown: a scraper found, a valid number with no scraper, or no
				// valid number yet, which keeps the initial hint.
				m_aOnlineInfoComp.Label = bIsValidCreditCardNo ? Txt.Get("NewAcctCreditCardAcctPanel_OnlineCreditCardBad") : Txt.Get("NewAcctCreditCardAcctPanel_OnlineCreditCardInfo");
			}
		}

		private BankingMethods _GetBankingMethod()
		{
			var aOnlineItem = (BankingMethodItem)m_aOnlineBankingMethodSelector.SelectedItem;

			if (aOnlineItem == null)
				return (BankingMethods.None);

			return (aOnlineItem.BankingMethod);
		}



		// --- Fields ---

		private CreditCardNoComponent m_aCreditCardNoComp;
		private FormStaticComponent m_aCreditCardInfoComp;
		private FormComponent m_aOnlineInfoComp;
		private FormSelectorComponent m_aOnlineBankingMethodSelector;
	}

	/// <summary>
	/// Form panel for "NewAcctWizardPayPalAcct".
	/// </summary>
	sealed class NewAcctPayPalAcctPanel : NewAcctAcctPanel
	{
		public NewAcctPayPalAcctPanel(Model aModel)
			: base(aModel, AcctTypes.PayPal)
		{
		}


		// --- FormPanelBase ---

		protected override void OnFormCreate()
		{
			base.OnFormCreate();

			AddAcctNameComponent();
			AddAcctCurrencyComponent();

			AddHeader(Txt.Get("NewAcctPayPalAcctPanel_OnlineHeading"));

			AddSmallText(Txt.Get("NewAcctPayPalAcctPanel_OnlineBodyText"));

			m_aOnlineCheckBox = AddCheckBoxComponent(null, Txt.Get("NewAcctPayPalAcctPanel_OnlineCheckBox"));
		}

		protected override void OnFormFillIn(object aObject)
		{
			base.OnFormFillIn(aObject);

			m_aOnlineCheckBox.Checked = true;
		}

		protected override void OnFormReadOut(object aObject)
		{
			base.OnFormReadOut(aObject);

			var aWizard = (NewAcctWizard)aObject;

			// An unchecked box means manual bookkeeping, not None.
			aWizard.BankingMethod = (m_aOnlineCheckBox.Checked ? BankingMethods.PayPalNVP : BankingMethods.Offline);
		}

		public override FormWizardButton FormWizardRightButton
		{
			get
			{
				// A null check box means the form has not been created yet; Next is shown until
				// online access is checked.
				if ((m_aOnlineCheckBox == null) || (!m_aOnlineCheckBox.Checked))
					return (FormWizardButton.Next);

				return (FormWizardButton.Finish);
			}
		}


		// --- Fields ---

		private FormCheckBoxComponent m_aOnlineCheckBox;
	}
}
