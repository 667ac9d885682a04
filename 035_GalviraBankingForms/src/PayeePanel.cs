using System;


using Galvira.Forms;
using Galvira.FinModel;
using Galvira.Sepa;
using Galvira.World;
using Galvira.AppBase;

namespace Galvira.BankingForms
{
	/// <summary>
	/// Modal form for creating or editing a saved payee; filled from a Payee, validated for IBAN
	/// and BIC, then written back inside one BeginUpdate/EndUpdate block.
	/// </summary>
	public sealed class PayeePanel : BankingPanelImpl
	{
		FormAvatarComponent m_aAvatar;
		/// <summary>
		/// Image data as loaded at fill-in; compared by reference at read-out, so the avatar is
		/// saved only when the component holds a different array.
		/// </summary>
		byte[] m_vbAvatarImageData;

		PayeeComponent  m_aPayeeNameComp;
		IbanComponent m_aIbanComp;
		FormTextComponent m_aPayeeNotesTextComp;
		FormTextComponent m_aCustomerNumberTextComp;

		FormTextComponent m_aPayeeEMailTextComp;
		FormTextComponent m_aStreetNameTextComp;
		FormTextComponent m_aTownNameTextComp;
		CountrySelectorComponent m_aCountrySelectorComp;

		FormTextComponent m_aPurposeTextComp;
		FormCalcPadComponent m_aAmountCalcPadComp;

		FormTextComponent m_aBicTextComp;
		FormTextComponent m_aAcctNoTextComp;
		FormTextComponent m_aBankCodeTextComp;

		FormTextComponent m_aBankNameTextComp;
		FormTextComponent m_aBankStreetNameTextComp;
		FormTextComponent m_aBankTownNameTextComp;

		CategoryComponent m_aCategoryComp;


		// --- Constructor for showing and running of the modal form dialog ---

		public static void ShowForm(IBankingFormHost aFormHost, Payee aPayee, FormMode nMode = FormMode.Edit, Action fnFormOK = null)
		{
			// A payee without a parent is not yet in the model, so any requested mode is
			// overridden with New, which starts enabled and adds the payee on OK.
			if (aPayee.Parent == null)
			{
				// If this is a new payee (not yet added to a model) we make it visible from the start state right away
				nMode = FormMode.New;
			}

			PayeePanel aPayeePanel = new PayeePanel(aPayee.Model, aFormHost);
			// With no callback, no FormSubmitted handler is attached.
			if (fnFormOK != null)
			{
				aPayeePanel.FormSubmitted += (a, e) =>
				{
					fnFormOK();
				};
			}

			aFormHost.ShowForm(aPayeePanel, aPayee, nMode);
		}

		private PayeePanel(Model aModel, IBankingFormHost aCreatorFormHost) : 
			base(aModel)
		{
			FormTitle = Txt.Get("PayeePanel_Caption");
		}


		// --- Remaining book-keeping ---

		protected override void OnFormCreate()
		{
			// Avatar/logo or name section
			if (!ModelOEM.NoAvatar)
			{
				// Avatar and its image buffer stay null when the OEM disables avatars; every later
				// avatar access checks for that.
				m_aAvatar = AddAvatarComponent();

				// Display name as labeled field on desktop devices, otherwise only with a hint
				if (App.Singleton.DeviceType == AppDeviceType.Desktop)
				{
					m_aPayeeNameComp = AddPayeeComponent(Txt.Get("PayeePanel_NameLabel"));
				}
				else
				{
					m_aPayeeNameComp = AddPayeeComponent(null);
					m_aPayeeNameComp.Hint = Txt.Get("PayeePanel_NameLabel");
				}
			}
			else
			{
				m_aPayeeNameComp = AddPayeeComponent(Txt.Get("PayeePanel_NameLabel"));
			}

			// Offer the most recently used payees for selection
			m_aPayeeNameComp.Payees = Model.Payees.GetPayees(PayeeTypes.Auto, null);
			m_aPayeeNameComp.PayeeType = PayeeTypes.Payee;
			m_aPayeeNameComp.Options = PayeeComponentOptions.NoAvatar;
			m_aPayeeNameComp.Mandatory = true;
			m_aPayeeNameComp.MaxLength = 70; // Because we only support 70 chars for the payee in Sepa
			m_aPayeeNameComp.TextChanged += PayeeNameTextComp_TextChanged;
			m_aPayeeNameComp.PayeeSelected += PayeeNameTextComp_PayeeSelected;

			// IBAN text component with scanner button
			m_aIbanComp = base.AddIbanComponent(Txt.Get("PayeePanel_IBANLabel"));
			m_aIbanComp.TextChanged += IbanComp_TextChanged;
			m_aIbanComp.IbanHelperSelection += IbanComp_IbanHelperSelection;

			m_aPayeeNotesTextComp = base.AddTextComponent(Txt.Get("PayeePanel_NotesLabel"), FormTextInputMode.Sentences);
			m_aPayeeNotesTextComp.MaxLength = 70;  // Because we only support 70 chars for the text in Sepa
			m_aCustomerNumberTextComp = base.AddTextComponent(Txt.Get("PayeePanel_CustomerNumberLabel"), FormTextInputMode.Default, FormAccessory.Info);
			m_aCustomerNumberTextComp.MaxLength = 35; // Because we only support 35 chars for the number in Sepa
			m_aCustomerNumberTextComp.AccessoryClick += CustomerNumberTextComp_AccessoryClick;

			// Address section
			AddHeader(Txt.Get("PayeePanel_AddressHeading"));
			m_aPayeeEMailTextComp = base.AddTextComponent(Txt.Get("PayeePanel_EMailLabel"), FormTextInputMode.EMail);
			m_aStreetNameTextComp = base.AddTextComponent(Txt.Get("PayeePanel_StreetNameLabel"), FormTextInputMode.Sentences);
			m_aStreetNameTextComp.MaxLength = 35; // Because it's illegal in Sepa otherwise
			m_aTownNameTextComp = base.AddTextComponent(Txt.Get("PayeePanel_TownNameLabel"), FormTextInputMode.Sentences);
			m_aTownNameTextComp.MaxLength = 35; // Because it's illegal in Sepa otherwise
			m_aCountrySelectorComp = AddCountrySelectorComponent(Txt.Get("PayeePanel_CountryLabel"));
			m_aCountrySelectorComp.Countries = WorldInfo.GetCountries(); // Full set as we don't know where he lives

			// Order section
			AddHeader(Txt.Get("PayeePanel_OrderHeading"));
			m_aPurposeTextComp = base.AddTextComponent(Txt.Get("PayeePanel_PurposeLabel"));
			m_aPurposeTextComp.MaxLength  = 140; // Because we only support 140 chars for the text in Sepa
			m_aAmountCalcPadComp = AddCalcPadComponent(Txt.Get("PayeePanel_AmountLabel"));
			m_aAmountCalcPadComp.NonZero = true;
			m_aAmountCalcPadComp.PrefixChoices = WorldInfo.GetCurrencyCodes(WorldCurrencyTypes.Active);

			// BIC and bank identifier section
			AddHeader(Txt.Get("PayeePanel_BankDetailsHeading"));

		   // Lost focus rewrites the field with its captured form, so the user sees the same
		   // normalized BIC that read-out stores.
		   m_aBicTextComp = base.AddTextComponent(Txt.Get("PayeePanel_BICLabel"), FormTextInputMode.Alphabetic);

			m_aBicTextComp.LostFocus += (a, e) =>
			{
			    m_aBicTextComp.Text = SepaBIC.Capture(m_aBicTextComp.Text);
			};


			m_aAcctNoTextComp = base.AddTextComponent(Txt.Get("PayeePanel_AcctNoLabel"), FormTextInputMode.Alphabetic);
			m_aAcctNoTextComp.MaxLength = 34;

			// Squeeze is set on account number and bank code, both filled from the IBAN split on
			// autofill.
			m_aAcctNoTextComp.Squeeze = true;

			m_aBankCodeTextComp = base.AddTextComponent(Txt.Get("PayeePanel_BankCodeLabel"), FormTextInputMode.Alphabetic);
			m_aBankCodeTextComp.MaxLength = 30;
			m_aBankCodeTextComp.Squeeze = true;

			m_aBankNameTextComp = base.AddTextComponent(Txt.Get("PayeePanel_BankNameLabel"));
			m_aBankNameTextComp.MaxLength =  70; // Because we only support 70 chars for the bank name in Sepa
			m_aBankStreetNameTextComp = base.AddTextComponent(Txt.Get("PayeePanel_BankStreetNameLabel"), FormTextInputMode.Sentences);
			m_aBankStreetNameTextComp.MaxLength = 35; // Because we only support 35 chars for the texts in Sepa
			m_aBankTownNameTextComp = base.AddTextComponent(Txt.Get("PayeePanel_BankTownNameLabel"), FormTextInputMode.Sentences);
			m_aBankTownNameTextComp.MaxLength = 35; // Because we only support 35 chars for the texts in Sepa

			m_aCategoryComp = AddCategorySection();
		}


		protected override void OnFormFillIn(object aObject)
		{
			// The cast throws if the form object is not a Payee.
			Payee aPayee = (Payee)aObject;

			// Optional avatar section
			if (m_aAvatar != null)
			{
				m_vbAvatarImageData = this.Model.Avatars.LoadImageData(aPayee);

				m_aAvatar.ImageData = m_vbAvatarImageData; // Avatar data and no-avatar placeholder
				m_aAvatar.PlaceholderText = aPayee.Initials; // Initials text if no avatar
			}

			m_aPayeeNameComp.Text = aPayee.Name;
			m_aIbanComp.Text = aPayee.IBAN;
			m_aPayeeNotesTextComp.Text = aPayee.NameSupplemental;
			m_aCustomerNumberTextComp.Text = aPayee.CustomerNumber;
			m_aPayeeEMailTextComp.Text = aPayee.EMail;
			m_aStreetNameTextComp.Text =  aPayee.StreetName;
			m_aTownNameTextComp.Text = aPayee.TownName;
			_SetCountry(aPayee.CountryCode);
			m_aPurposeTextComp.Text = aPayee.PurposeText;
			m_aAmountCalcPadComp.Amount = aPayee.Amount;
			// A payee without a currency falls back to the default currency, so the prefix is
			// never left empty.
			m_aAmountCalcPadComp.PrefixChoice = aPayee.CurrencyCode ?? WorldInfo.DefaultCurrencyCode;
			m_aBicTextComp.Text = aPayee.BIC;
			m_aAcctNoTextComp.Text = aPayee.AcctNo;
			m_aBankCodeTextComp.Text = aPayee.BankCode;
			m_aBankNameTextComp.Text =aPayee.BankName;
			m_aBankStreetNameTextComp.Text = aPayee.BankStreetName;
			m_aBankTownNameTextComp.Text = aPayee.BankTownName;

			if (m_aCategoryComp != null)
			{
				m_aCategoryComp.Text = aPayee.UserCategory;
			}
		}


		protected override void OnFormReadOut(object aObject)
		{
			Payee aPayee = (Payee)aObject;

			// All property writes are batched between BeginUpdate and EndUpdate.
			aPayee.BeginUpdate();
			{
				// Acct and Auto types are only given to payees not yet saved as normal ones;
				// read-out always leaves the payee as Normal.
				if (aPayee.PayeeType == PayeeTypes.Acct || aPayee.PayeeType == PayeeTypes.Auto)
				{
					// If payee is newly created, it will be "own" or "topRecent" - just set to normal in this case
					aPayee.PayeeType = PayeeTypes.Payee;
				}

				if (m_aAvatar != null && m_vbAvatarImageData != m_aAvatar.ImageData)
				{
					this.Model.Avatars.SaveImageData(aPayee, m_aAvatar.ImageData);
				}

				aPayee.Name = m_aPayeeNameComp.Text;
				aPayee.NameSupplemental = m_aPayeeNotesTextComp.Text;
				// IBAN and BIC are stored in captured form, not as typed, matching the check in
				// OnFormValidate.
				aPayee.IBAN = SepaIBAN.Capture(m_aIbanComp.Text);
				aPayee.BIC = SepaBIC.Capture(m_aBicTextComp.Text);

				aPayee.EMail = m_aPayeeEMailTextComp.Text;
				aPayee.StreetName = m_aStreetNameTextComp.Text;
				aPayee.TownName = m_aTownNameTextComp.Text;
				aPayee.CountryCode = m_aCountrySelectorComp.SelectedCountryCode;
				aPayee.CustomerNumber = m_aCustomerNumberTextComp.Text;

				aPayee.PurposeText = m_aPurposeTextComp.Text;
				aPayee.CurrencyCode = m_aAmountCalcPadComp.PrefixChoice;
				aPayee.Amount = m_aAmountCalcPadComp.Amount;

				aPayee.AcctNo = m_aAcctNoTextComp.Text;
				aPayee.BankCode = m_aBankCodeTextComp.Text;
				aPayee.BankName = m_aBankNameTextComp.Text;
				aPayee.BankStreetName = m_aBankStreetNameTextComp.Text;
				aPayee.BankTownName = m_aBankTownNameTextComp.Text;

				if (m_aCategoryComp != null)
				{
					aPayee.UserCategory = m_aCategoryComp.Text;
				}
			}
			aPayee.EndUpdate();
		}


		/// <summary>
		/// Returns null when valid, else the first error text; the BIC is checked only once the
		/// IBAN has passed.
		/// </summary>
		protected override string OnFormValidate(object aObject)
		{
			// Validate IBAN and BIC and give error message back if not valid

			string sError = null;

			{
				string sCheckIBAN = SepaIBAN.Capture(m_aIbanComp.Text);
				// An empty or null IBAN counts as valid; only a present, malformed one is an
				// error.
				if (sCheckIBAN != null && sCheckIBAN != "" && !SepaIBAN.IsValid(sCheckIBAN))
				{
					sError = Txt.Get("PayeePanel_InvalidIBAN");
				}
				else
				{
					string sCheckBIC = SepaBIC.Capture(m_aBicTextComp.Text);
					// Unlike the IBAN, an empty captured BIC is passed to IsValid; only null skips
					// the check.
					if (sCheckBIC != null && !SepaBIC.IsValid(sCheckBIC))
					{
						sError = Txt.Get("PayeePanel_InvalidBIC");
					}
				}
			}

			return sError;
		}


		protected override void OnFormAddObject(object aObject)
		{
			// The null-conditional makes the add a no-op when the model has no payee list.
			Model.Payees?.AddPayeeFromForm(aObject as Payee);
		}


		void IbanComp_TextChanged(object sender, System.EventArgs e)
		{
            // Assigning the IBAN during fill-in raises this event; returning here keeps stored
            // bank fields from being overwritten by lookup results.
            if (FormFillingIn)
            {
                // Avoid wiping fields data while filling in payee data
                return;
            }

			SepaIBAN aSepaIBAN = SepaIBAN.TryCapture(m_aIbanComp.Text);
			if (aSepaIBAN.IsNull)
			{
				// Only do any autofill while IBAN is valid
				return;
			}

			// The lookup may return null; bank name and BIC are then cleared, while country,
			// account number and bank code still come from the IBAN itself.
			SepaBankInfo aBankInfo = GetBankInfo(m_aIbanComp.Text);

			if (m_aCountrySelectorComp != null)
			{
				// The BIC's country is preferred over the IBAN's when bank info exists.
				_SetCountry(aBankInfo?.BIC.CountryCode ?? aSepaIBAN.CountryCode);
			}

			if (m_aBankNameTextComp != null)
			{
				m_aBankNameTextComp.Text = aBankInfo?.BankName;
			}

			if (m_aBicTextComp != null)
			{
				m_aBicTextComp.Text = aBankInfo?.BIC.BIC;
			}

			if (m_aAcctNoTextComp != null)
			{
				m_aAcctNoTextComp.Text = aSepaIBAN.AcctNo;
			}

			if (m_aBankCodeTextComp != null)
			{
				m_aBankCodeTextComp.Text = aSepaIBAN.BankCode;
			}
		}


		/// <summary>
		/// Applies a chosen IBAN helper entry to country and bank fields; a null entry changes
		/// nothing.
		/// </summary>
		private void IbanComp_IbanHelperSelection(object sender, IbanHelperEventArgs e)
		{
			IbanHelperObject aObject = e.IbanHelperObject;
			if (aObject != null)
			{
				if (m_aCountrySelectorComp != null)
				{
					_SetCountry(aObject.CountryCode);
				}

				if (m_aBankNameTextComp != null)
				{
					m_aBankNameTextComp.Text = aObject.BankName;
				}

				if (m_aBicTextComp != null)
				{
					m_aBicTextComp.Text = aObject.BIC;
				}

				if (m_aAcctNoTextComp != null)
				{
					m_aAcctNoTextComp.Text = aObject.AcctNo;
				}

				if (m_aBankCodeTextComp != null)
				{
					m_aBankCodeTextComp.Text = aObject.BankCode;
				}
			}
		}


		private void PayeeNameTextComp_TextChanged(object sender, EventArgs e)
		{
			// Keeps the stored initials during fill-in instead of recomputing them from the name.
			if (FormFillingIn)
			{
				return;
			}

			if (m_aAvatar != null)
			{
				m_aAvatar.PlaceholderText = Payee.GetInitals(m_aPayeeNameComp.Text);
			}
		}


		/// <summary>
		/// Copies only name, IBAN, BIC, customer number, purpose, amount and category from the
		/// chosen payee; address and bank name come via the IBAN change handler.
		/// </summary>
		private void PayeeNameTextComp_PayeeSelected(object sender, PayeeEventArgs e)
		{
			Payee aPayee = e.Payee;
			if (aPayee != null)
			{
				m_aPayeeNameComp.Text = aPayee.Name;

				m_aIbanComp.Text = aPayee.IBAN;
				m_aBicTextComp.Text = aPayee.BIC;

				m_aCustomerNumberTextComp.Text = aPayee.CustomerNumber;
				m_aPurposeTextComp.Text =  aPayee.PurposeText;
				m_aAmountCalcPadComp.Amount = aPayee.Amount;

				if (m_aCategoryComp != null)
				{
					// Pass on known category to the category component for restore if known
					m_aCategoryComp.Text = aPayee.UserCategory;
				}
			}
		}


		void CustomerNumberTextComp_AccessoryClick(object sender, EventArgs e)
		{
			// The reference object gets the payee list and the current number as its starting
			// value.
			ReferenceObject aReferences = new ReferenceObject(this.Model.Payees, m_aCustomerNumberTextComp.Text);

			ReferenceGeneratorPanel aPanel = new ReferenceGeneratorPanel(Txt.Get("PayeePanel_ReferenceGeneratorHeading"), Txt.Get("PayeePanel_ReferenceGeneratorBodyText"));
			aPanel.FormSubmitted += ReferenceGeneratorPanel_FormSubmitted;

			// The generator runs as a modal child of this form; its result is written back in
			// ReferenceGeneratorPanel_FormSubmitted.
			this.ShowForm(aPanel, aReferences, FormMode.Modal);
		}


		void ReferenceGeneratorPanel_FormSubmitted(object sender, FormPanelEventArgs e)
		{
			ReferenceObject aReferences = (ReferenceObject)e.FormObject;

			// Fill in result text and approve it to stay on the local form, do not bubble up.
			m_aCustomerNumberTextComp.Text = aReferences.Reference.Reference;
		}


		/// <summary>
		/// Assumes the country selector exists; it is created unconditionally in OnFormCreate.
		/// </summary>
		private void _SetCountry(string sCountryCode)
		{
			m_aCountrySelectorComp.SelectedCountryCode = sCountryCode;
		}
	}
}
