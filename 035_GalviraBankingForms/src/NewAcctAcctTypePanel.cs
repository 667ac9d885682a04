/*
 * Shows the account types a NewAcctWizard allows as a vertical, mandatory list and stores the
 * chosen one back in the wizard; picking an item submits the panel at once.
 */
using Galvira.Forms;
using Galvira.FinModel;
using Galvira.ES;

namespace Galvira.BankingForms
{
	/// <summary>
	/// Form panel for selecting the type of a new account
	/// </summary>
	internal sealed class NewAcctAcctTypePanel : BankingPanelImpl
	{
		// Private member variables

		private FormListBoxComponent m_aAcctTypeListBox;

		#region Public Construction

		public NewAcctAcctTypePanel(Model aModel) : base(aModel)
		{
		}

		#endregion

		#region Overrides

		public override FormWizardButton FormWizardRightButton
		{
			get { return FormWizardButton.Visible; }
		}

		protected override void OnFormCreate()
		{
			AddHeader(Txt.Get("NewAcctAcctTypePanel_Header"));

			AddSmallText(Txt.Get("NewAcctAcctTypePanel_Intro"));

			m_aAcctTypeListBox = AddListBoxComponent(null);
			m_aAcctTypeListBox.Flags = FormSelectorComponentFlags.VerticalLayout;
			m_aAcctTypeListBox.Mandatory = true;
			m_aAcctTypeListBox.ItemSelected += AcctTypeListBox_ItemSelected;
		}

		protected override void OnFormFillIn(object aObject)
		{
			NewAcctWizard aSecret = (NewAcctWizard)aObject;

			var vItems = new System.Collections.Generic.List<FormSelectorItem>();
			// Stays 0 when the wizard's current type is not offered, so the first listed type is
			// preselected.
			int nSelectedIndex = 0;

			// Walks the single-bit values 1, 2, 4 up to 64 and offers each one set in
			// AllowedAcctTypes, in bit order.
			for (int nAcctType = 1; nAcctType < 128; nAcctType <<= 1) {
				AcctTypes eAcctType = (AcctTypes)(byte)nAcctType;
				if (aSecret.AllowedAcctTypes.HasFlag(eAcctType)) {
					// The item carries the type as a string, which OnFormReadOut parses back with
					// AcctTypeFromString.
					FormSelectorItem aItem = new FormSelectorItem(AcctType.AcctTypeToString(eAcctType),
					                                              NewAcctWizard.GetAcctTypeName(eAcctType), null,
					                                              ICONNAME_ACCTICONPREFIX + AcctIcon.GetAcctTypeIconName(eAcctType), null, FormSelectorItemFlags.Enabled | FormSelectorItemFlags.Selectable);
					if (eAcctType == aSecret.AcctType) {
						nSelectedIndex = vItems.Count;
					}
					vItems.Add(aItem);
				}
			}

			m_aAcctTypeListBox.Items = vItems.ToArray();
			m_aAcctTypeListBox.SelectedIndex = nSelectedIndex;
		}

		protected override void OnFormReadOut(object aObject)
		{
			NewAcctWizard aSecret = (NewAcctWizard)aObject;
			FormSelectorItem aItem = m_aAcctTypeListBox.SelectedItem as FormSelectorItem;
			// With no selected item, the wizard keeps its previous AcctType.
			if (aItem != null) {
				AcctTypes eAcctType = AcctType.AcctTypeFromString((string)aItem.Object);
				aSecret.AcctType = eAcctType;
			}
		}

		#endregion

		#region Event Handling

		private void AcctTypeListBox_ItemSelected(object sender, FormSelectorIndexEventArgs e)
		{
			// Selecting a type submits the form without waiting for a button press.
			FormSubmit();
		}

		#endregion
	}
}
