/*
 * Form panel for a SEPA direct-debit payer: the linked payee with its IBAN and bank name, the
 * mandate data, a category and notes. ShowForm builds the panel and gives it to the host, and the
 * base class hooks build the components, fill them from a Payer, validate, write them back and add
 * a new payer to the model. The selected payee is kept in m_aSelectedPayee: selecting one fills
 * the name, a notes line and the IBAN, and the IBAN change in turn looks up the bank name. On
 * read-out that payee becomes the payer's PartyOID.
 */
using System;


using Galvira.Sepa;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Swift;


namespace Galvira.BankingForms
{
	public sealed class PayerPanel : BankingPanelImpl
	{
		PayeeComponent			m_aPayerSelector;

		FormTextComponent		m_aPayeeNotesTextBox;

		FormTextComponent		m_aIbanTextBox;

		FormTextComponent		m_aBankNameTextBox;

		FormComponent			m_aMandateHelp;

		FormSelectorComponent	m_aLocalInstrumentSelector;

		FormTextComponent		m_aMandateIdTextComp;

		FormDateComponent		m_aMandateDatePicker;

		FormDateComponent		m_aMandateRevocationDatePicker;

		CategoryComponent		m_aCategorySelector;

		FormTextComponent		m_aNotesTextBox;


		Payee					m_aSelectedPayee;


		public static void ShowForm(
				IBankingFormHost	aFormHost,
				Payer				aPayer,
				FormMode			nMode = FormMode.IncomingObject,
				Action				fnFormOK = null)
		{
			// A payer without a Parent is not yet in a collection, so the form always opens in New
			// mode for it, whatever mode was passed.
			if (aPayer.Parent == null)
			{
				nMode = FormMode.New;
			}

			PayerPanel aPanel = new PayerPanel(aPayer.Model, aFormHost);

			if (fnFormOK != null)
			{
				// The callback runs only after the form is submitted, not when it is dismissed.
				aPanel.FormSubmitted += (a, e) => fnFormOK();
			}

			aFormHost.ShowForm(aPanel, aPayer, nMode);
		}


		private PayerPanel(Model aModel, IBankingFormHost aCreatorFormHost) :
			base(aModel)
		{
			FormTitle = Txt.Get("PayerPanel_Caption");
		}


		protected override void OnFormCreate()
		{
			// 'Payer'

			AddHeader(Txt.Get("PayerPanel_PayerHeading"));
			AddSmallText(Txt.Get("PayerPanel_PayerInfoText"));

			m_aPayerSelector = AddPayeeComponent(Txt.Get("PayerPanel_PayerNameLabel"));
			m_aPayerSelector.Mandatory = true;
			m_aPayerSelector.Payees = Model.Payees.GetPayees(PayeeTypes.Payee, null);			// fetch 'personal' only
			// Lets the user create a payee from the selector without leaving this form.
			m_aPayerSelector.Options = PayeeComponentOptions.NoAvatar | PayeeComponentOptions.AllowCreatePayee;
			
			m_aPayerSelector.PayeeSelected += PayerSelector_PayeeSelected;

			m_aPayeeNotesTextBox =
					AddTextComponent(string.Empty, FormTextInputMode.Standard, FormAccessory.Edit);
			// The text itself is read-only; only the edit accessory works, and only while the form
			// is editable, opening the payee's own form.
			m_aPayeeNotesTextBox.Enabled = false;
			m_aPayeeNotesTextBox.AccessoryButtonEnabledWhen = FormComponentEnable.FormEditable;
			m_aPayeeNotesTextBox.AccessoryClick += PayeeNotesTextBox_AccessoryClick;

			// 'Bank'

			m_aIbanTextBox = AddTextComponent(Txt.Get("PayerPanel_IBANLabel"));
			// IBAN is read-only and comes from the payee; its TextChanged handler fills the bank
			// name, so setting the IBAN in _SelectPayee also updates the bank.
			m_aIbanTextBox.Enabled = false;
			m_aIbanTextBox.TextChanged += IbanTextBox_TextChanged;

			m_aBankNameTextBox = AddTextComponent(Txt.Get("PayerPanel_BankNameLabel"));
			m_aBankNameTextBox.Enabled = false;

			// 'SEPA direct debit'

			AddHeader(Txt.Get("PayerPanel_MandateHeading"));
			m_aMandateHelp = AddSmallText(Txt.Get("PayerPanel_MandateHelp"));

			m_aLocalInstrumentSelector = AddSelectorComponent(Txt.Get("PayerPanel_LocalInstrumentLabel"));
			m_aLocalInstrumentSelector.Mandatory = true;
			// Display texts are paired with the stored code strings, so SelectedObject is "CORE"
			// or "B2B".
			m_aLocalInstrumentSelector.SetItems
			(
					SepaLocalInstrumentCodeConverter.GetAllDescriptions(),	// CORE, B2B
					new object[] { "CORE", "B2B" }
			);

			m_aMandateIdTextComp = AddTextComponent(Txt.Get("PayerPanel_MandateIdLabel"), FormTextInputMode.Standard, FormAccessory.Random);
			m_aMandateIdTextComp.Mandatory = true;
			// Caps the mandate ID at 35 characters; the random accessory opens the reference
			// generator.
			m_aMandateIdTextComp.MaxLength = 35;
			m_aMandateIdTextComp.AccessoryClick += MandateIdTextComp_AccessoryClick;

			m_aMandateDatePicker = AddDatePickerComponent(Txt.Get("PayerPanel_MandateDateLabel"));
			// A signature date later than today cannot be picked.
			m_aMandateDatePicker.SetDateRange(DateTime.MinValue, DateTime.Today);
			m_aMandateDatePicker.Mandatory = true;

			m_aMandateRevocationDatePicker = AddDatePickerComponent(Txt.Get("PayerPanel_MandateRevocationDateLabel"));

			// 'Sorting'
			m_aCategorySelector = AddCategorySection();
			// The category section can be absent, so every later use of m_aCategorySelector is
			// null-checked.
			if (m_aCategorySelector == null)
			{
				AddDivider();
			}

			// 'Additional'

			m_aNotesTextBox = AddTextComponent(Txt.Get("PayerPanel_NotesLabel"), FormTextInputMode.MultiLine);
		}

		protected override void OnFormFillIn(object aObject)
		{
			Payer	aPayer = (Payer) aObject;

			// The payee is applied first so that a stored payer name then overrides the payee's
			// name.
			_SelectPayee(aPayer.Party);
			if (!string.IsNullOrEmpty(aPayer.Name))
			{
				m_aPayerSelector.Text = aPayer.Name;
			}

			if (!string.IsNullOrEmpty(aPayer.IBAN))
			{
				m_aIbanTextBox.Text = SepaIBAN.Format(aPayer.IBAN);
			}

			// A payer without a code is shown as CORE.
			m_aLocalInstrumentSelector.SelectedObject = aPayer.LocalInstrumentCode ?? "CORE";

			m_aMandateIdTextComp.Text = aPayer.MandateId;
			m_aMandateDatePicker.Date = aPayer.MandateDateOfSignature.ToDateTime();

			// A new payer shows the mandate help and hides the revocation date; an existing one
			// can set a revocation date on or after the signature date.
			if (aPayer.Parent == null)
			{
				m_aMandateHelp.Visible = true;
				m_aMandateRevocationDatePicker.Visible = false;
			}
			else
			{
				m_aMandateHelp.Visible = false;
				m_aMandateRevocationDatePicker.Visible = true;
				m_aMandateRevocationDatePicker.SetDateRange(aPayer.MandateDateOfSignature.ToDateTime(), DateTime.MaxValue);
				m_aMandateRevocationDatePicker.Date = aPayer.MandateDateOfRevocation.ToDateTime();
			}

			// Category
			if (m_aCategorySelector != null)
			{
				m_aCategorySelector.Text = aPayer.UserCategory;
			}

			m_aNotesTextBox.Text = aPayer.Notes;
		}

		protected override void OnFormReadOut(object aObject)
		{
			Payer	aPayer = (Payer) aObject;

			// All field writes are bracketed by BeginUpdate and EndUpdate.
			aPayer.BeginUpdate();

			if (m_aSelectedPayee != null)
			{
				aPayer.PartyOID = m_aSelectedPayee.OID;
			}
			else
			{
				// Zero marks a payer with no linked payee.
				aPayer.PartyOID = 0;
			}
			aPayer.Name = m_aPayerSelector.Text;

			aPayer.LocalInstrumentCode = ((string) m_aLocalInstrumentSelector.SelectedObject);
			aPayer.MandateId = FinModel.Model.Trim(m_aMandateIdTextComp.Text);
			aPayer.MandateDateOfSignature = new SwiftDate(m_aMandateDatePicker.Date);

			// The revocation date is written only for an existing payer, as only then is the
			// picker visible.
			if (m_aMandateRevocationDatePicker.Visible)
			{
				aPayer.MandateDateOfRevocation = new SwiftDate(m_aMandateRevocationDatePicker.Date);
			}

			// Category
			if (m_aCategorySelector != null)
			{
				aPayer.UserCategory = m_aCategorySelector.Text;
			}

			aPayer.Notes = m_aNotesTextBox.Text;

			aPayer.EndUpdate();
		}


		protected override string OnFormValidate(object aObject)
		{
			string	aErrorText = null;

			string	aMandateId = FinModel.Model.Trim(m_aMandateIdTextComp.Text);

			// The charset check runs only on a non-null trimmed ID; a null ID goes straight to the
			// uniqueness search.
			if (aMandateId != null && !SepaUtil.CheckCharset(aMandateId))
			{
				aErrorText = Txt.Get("PayerPanel_InvalidMandateID");			// "Invalid character in Mandate identification."
			}
			else
			{
				Payer aFoundPayer = Model.Payers.SearchPayer(aMandateId);

				// Finding the payer being edited is not a duplicate; only a different payer with
				// the same ID fails.
				if (aFoundPayer != null && (aFoundPayer != aObject))
				{
					aErrorText = Txt.Get("PayerPanel_DuplicateMandateID");		// "Mandate ID is not unique."
				}
			}

			return aErrorText;
		}


		protected override void OnFormAddObject(object aObject)
		{
			Payer aPayer = (aObject as Payer);

			if (aPayer == null)
			{
				return;
			}

			// Existing payers already belong to a collection, so only a payer without a Parent is
			// added.
			if (aPayer.Parent == null)
			{
				Model.Payers.Add(aPayer);
			}
		}


		private void PayerSelector_PayeeSelected(object sender, PayeeEventArgs e)
		{
			_SelectPayee(e.Payee);
		}


		private void PayeeNotesTextBox_AccessoryClick(object sender, EventArgs e)
		{
			if (m_aSelectedPayee != null)
			{
				// After the payee form is submitted the same payee is selected again to refresh
				// name, notes line and IBAN.
				PayeePanel.ShowForm(this, m_aSelectedPayee,
						fnFormOK:		() => _SelectPayee(m_aSelectedPayee));
			}
		}


		private void IbanTextBox_TextChanged(object sender, EventArgs e)
		{
			_AutoBankName();
		}


		private void MandateIdTextComp_AccessoryClick(object sender, EventArgs e)
		{
			// The generator works on the payer collection and starts from the ID currently typed.
			ReferenceObject aRefObj = new ReferenceObject(Model.Payers, m_aMandateIdTextComp.Text);

			ReferenceGeneratorPanel	aRefGenPanel =
					new ReferenceGeneratorPanel(Txt.Get("PayerPanel_ReferenceGeneratorHeading"),
												Txt.Get("PayerPanel_ReferenceGeneratorBodyText"));

			aRefGenPanel.FormSubmitted += ReferenceGeneratorPanel_FormSubmitted;

			ShowForm(aRefGenPanel, aRefObj, FormMode.EditObject);
		}


		private void ReferenceGeneratorPanel_FormSubmitted(object sender, FormPanelEventArgs e)
		{
			ReferenceObject aRefObj = (ReferenceObject) e.FormObject;

			// Overwrites the mandate ID with the generated reference.
			m_aMandateIdTextComp.Text = aRefObj.Reference.Reference;
		}


		private void _SelectPayee(Payee aPayee)
		{
			m_aSelectedPayee = aPayee;

			if (m_aSelectedPayee != null)
			{
				m_aPayerSelector.Text = m_aSelectedPayee.Name;
				// The line shows the first non-null of supplemental name, customer number and
				// town.
				m_aPayeeNotesTextBox.Text = (m_aSelectedPayee.NameSupplemental ?? m_aSelectedPayee.CustomerNumber ?? m_aSelectedPayee.TownName);
				m_aIbanTextBox.Text = SepaIBAN.Format(m_aSelectedPayee.IBAN);
			}
			else
			{
				// Clearing the payee empties name, IBAN and bank name; the notes line keeps its
				// text.
				m_aPayerSelector.Text = null;
				m_aIbanTextBox.Text = null;
				m_aBankNameTextBox.Text = null;
			}
		}


		private void _AutoBankName()
		{
			string		aIBAN = m_aIbanTextBox.Text;
			SepaBankInfo	aBankInfo = GetBankInfo(aIBAN);

			// An IBAN with no known bank, including an empty one, clears the bank name.
			m_aBankNameTextBox.Text = (aBankInfo != null) ? aBankInfo.BankName : null;
		}
	}
}
