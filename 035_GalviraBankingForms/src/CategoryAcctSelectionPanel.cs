/*
 * Builds a checklist of bank and credit-card accounts, with each group headed by its own check
 * box, and maps the checks to each account's Hide flag. OnFormCreate fills m_vAcctCheckBoxes in
 * display order from _GetAccountChoices. OnFormFillIn checks every account that is not hidden, and
 * OnFormReadOut writes the checks back as Hide flags. Group and account boxes keep each other in
 * step through the two CheckedChanged handlers. These handlers rely on the list order: a group box
 * is followed by the accounts that belong to it.
 */
using System;
using System.Collections.Generic;
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
	/// <summary>
	/// Form panel for selecting/unselecting accounts, grouped by account categories
	/// </summary>
	public class CategoryAcctSelectionPanel : BankingPanelImpl
	{
		// Private member variables

		private Model m_aModel;
		/// <summary>
		/// Account and group boxes in display order, with each Tag holding the Acct or AcctGroup;
		/// the refresh methods find group membership only from this order.
		/// </summary>
		private List<FormCheckBoxComponent> m_vAcctCheckBoxes;
		/// <summary>
		/// Set while a handler updates boxes, so the CheckedChanged events raised by those updates
		/// return at once instead of recursing.
		/// </summary>
		private bool m_fDenyEvents;

		#region Public Construction

		public CategoryAcctSelectionPanel(Model aModel) : base(aModel)
		{
			m_aModel = aModel;
		}

		#endregion

		#region Overrides

		protected override void OnFormCreate()
		{
			AddHeader(Txt.Get("CategoryAcctSelectionPanel_Header"));

			AddSmallText(Txt.Get("CategoryAcctSelectionPanel_Description"));

			m_vAcctCheckBoxes = new List<FormCheckBoxComponent>();

			List<AcctChoice> vAcctChoices = _GetAccountChoices();
			AcctGroup aCurrentAcctGroup = null;

			foreach (AcctChoice aChoice in vAcctChoices) {
				if (aChoice.ChoiceType == AcctChoiceType.Acct) {
					Acct aAcct = (Acct)aChoice;
					FormCheckBoxComponent aCheckBox = AddCheckBoxComponent(null, aAcct.AcctDisplayName);
					aCheckBox.Tag = aAcct;
					aCheckBox.CheckedChanged += AcctCheckBox_CheckedChanged;
					m_vAcctCheckBoxes.Add(aCheckBox);
				}
				else if (aChoice.ChoiceType == AcctChoiceType.AcctGroup) {
					AcctGroup aAcctGroup = (AcctGroup)aChoice;
					// A previous named group opened a check-box group that must be closed first;
					// anonymous groups never opened one, so Begin and End calls stay paired.
					if (aCurrentAcctGroup != null && !aCurrentAcctGroup.AnonymousGroup) {
						EndCheckBoxGroup();
					}
					AddDivider();
					bool fAnonymousGroup = aAcctGroup.AnonymousGroup;
					FormCheckBoxComponent aCheckBox = AddCheckBoxComponent(null, aAcctGroup.Name);
					aCheckBox.HeaderStyle = true;
					aCheckBox.Tag = aAcctGroup;
					// An anonymous group still gets a hidden header box, so the list keeps a group
					// boundary for the refresh methods.
					aCheckBox.Visible = !fAnonymousGroup;
					aCheckBox.CheckedChanged += GroupCheckBox_CheckedChanged;
					m_vAcctCheckBoxes.Add(aCheckBox);
					if (!fAnonymousGroup) {
						BeginCheckBoxGroup();
					}
					aCurrentAcctGroup = aAcctGroup;
				}
			}

			// Closes the last named group, since no following group header closed it.
			if (aCurrentAcctGroup != null) {
				if (!aCurrentAcctGroup.AnonymousGroup) {
					EndCheckBoxGroup();
				}
				aCurrentAcctGroup = null;
			}
		}

		protected override void OnFormDestroy()
		{
			// Guarded because the list is only assigned in OnFormCreate; clearing the Tags drops
			// the boxes' references to model accounts and groups.
			if (m_vAcctCheckBoxes != null) {
				foreach (FormCheckBoxComponent aCheckBox in m_vAcctCheckBoxes) {
					aCheckBox.Tag = null;
				}
				m_vAcctCheckBoxes.Clear();
				m_vAcctCheckBoxes = null;
			}
			m_aModel = null;
			base.OnFormDestroy();
		}

		protected override void OnFormFillIn(object aObject)
		{
			foreach (FormCheckBoxComponent aCheckBox in m_vAcctCheckBoxes) {
				Acct aAcct = aCheckBox.Tag as Acct;
				if (aAcct != null) {
					// A box is checked exactly when the account's Hide flag is clear.
					aCheckBox.Checked = (aAcct.Flags & AcctFlags.Hide) == 0;
				}
			}
			// Group boxes are derived from the account boxes just set.
			_RefreshGroupSelection();
		}

		protected override void OnFormReadOut(object aObject)
		{
			// All Hide-flag changes are made between one BeginUpdate and EndUpdate on the model's
			// account list.
			m_aModel.Accts.BeginUpdate();

			foreach (FormCheckBoxComponent aCheckBox in m_vAcctCheckBoxes) {
				Acct aAcct = aCheckBox.Tag as Acct;
				if (aAcct != null) {
					if (aCheckBox.Checked) {
						aAcct.Flags &= ~AcctFlags.Hide;
					} else {
						aAcct.Flags |= AcctFlags.Hide;
					}
				}
			}

			m_aModel.Accts.EndUpdate();
		}

		#endregion

		#region Event Handling

		private void AcctCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			if (m_fDenyEvents || FormFillingIn) return;
			m_fDenyEvents = true;
			_RefreshGroupSelection();
			m_fDenyEvents = false;
		}

		private void GroupCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			if (m_fDenyEvents || FormFillingIn) return;
			m_fDenyEvents = true;
			_RefreshAcctsFromGroupsSelection((FormCheckBoxComponent)sender);
			m_fDenyEvents = false;
		}

		#endregion

		#region Private Methods

		private List<AcctChoice> _GetAccountChoices()
		{
			List<AcctChoice> vAcctChoices = new List<AcctChoice>();

			// Get all grouped accounts, with groups expanded
			ModelSession.Singleton.Model.Groups.AddGroupedAcctChoices(vAcctChoices, true, true, true);

			// Get rid of groups and accounts of other account types
			List<AcctChoice> vAcctChoicesToBeRemoved = new List<AcctChoice>();
			// Removal is done in a second pass because removing from a List while a foreach runs
			// over it throws.
			foreach (AcctChoice aChoice in vAcctChoices) {
				if (aChoice.ChoiceType == AcctChoiceType.AcctGroup) {
					Acct[] vGroupAccts = aChoice.GetAccts();
					bool fHasAccts = false;
					foreach (Acct aAcct in vGroupAccts) {
						// A group stays when at least one of its accounts has the Bank or
						// CreditCard type flag.
						if ((aAcct.AcctType & (AcctTypes.Bank | AcctTypes.CreditCard | AcctTypes.Bank)) != 0) {
							fHasAccts = true;
							break;
						}
					}
					if (!fHasAccts) {
						vAcctChoicesToBeRemoved.Add(aChoice);
					}
				} else if (aChoice.ChoiceType == AcctChoiceType.Acct) {
					if ((((Acct)aChoice).AcctType & (AcctTypes.Bank | AcctTypes.CreditCard | AcctTypes.Bank)) == 0) {
						vAcctChoicesToBeRemoved.Add(aChoice);
					}
				}
			}
			foreach (AcctChoice aChoice in vAcctChoicesToBeRemoved) {
				vAcctChoices.Remove(aChoice);
			}

			// Return the choice list
			return vAcctChoices;
		}

		private void _RefreshGroupSelection()
		{
			AcctGroup aCurrentGroup = null;
			FormCheckBoxComponent aCurrentGroupCheckBox = null;
			bool fCurrentGroupAllSelected = false;
			int nCurrentGroupAccounts = 0;

			void _BeginGroup(FormCheckBoxComponent aCheckBox)
			{
				aCurrentGroupCheckBox = aCheckBox;
				aCurrentGroup = (AcctGroup)aCheckBox.Tag;
				fCurrentGroupAllSelected = true;
				nCurrentGroupAccounts = 0;
			}

			void _EndGroup()
			{
				// A group with no accounts after it keeps its current state. Example: G1, A
				// checked, B unchecked, G2, C checked leaves G1 unchecked and G2 checked.
				if (aCurrentGroupCheckBox != null && nCurrentGroupAccounts > 0) {
					AcctGroup aGroup = (AcctGroup)aCurrentGroupCheckBox.Tag;
					aCurrentGroupCheckBox.Checked = fCurrentGroupAllSelected;
				}
				aCurrentGroup = null;
				aCurrentGroupCheckBox = null;
				nCurrentGroupAccounts = 0;
			}

			foreach (FormCheckBoxComponent aCheckBox in m_vAcctCheckBoxes) {
				AcctChoice aChoice = (AcctChoice)aCheckBox.Tag;
				if (aChoice.ChoiceType == AcctChoiceType.Acct) {
					// Accounts before the first group are counted too, but no group box is set yet
					// and _BeginGroup resets the count, so they change nothing.
					nCurrentGroupAccounts++;
					if (aCurrentGroupCheckBox != null) {
						if (!aCheckBox.Checked) {
							fCurrentGroupAllSelected = false;
						}
					}
				} else if (aChoice.ChoiceType == AcctChoiceType.AcctGroup) {
					_EndGroup();
					_BeginGroup(aCheckBox);
				}
			}

			_EndGroup();
		}

		/// <summary>
		/// Copies the toggled group box's state onto the accounts following it. Accounts of the
		/// other groups and before the first group stay unchanged.
		/// </summary>
		private void _RefreshAcctsFromGroupsSelection(FormCheckBoxComponent aGroupCheckBox)
		{
			FormCheckBoxComponent aCurrentGroupCheckBox = null;
			foreach (FormCheckBoxComponent aCheckBox in m_vAcctCheckBoxes) {
				AcctChoice aChoice = (AcctChoice)aCheckBox.Tag;
				if (aChoice.ChoiceType == AcctChoiceType.Acct) {
					if (aCurrentGroupCheckBox != null) {
						aCheckBox.Checked = aCurrentGroupCheckBox.Checked;
					}
				} else if (aChoice.ChoiceType == AcctChoiceType.AcctGroup) {
					aCurrentGroupCheckBox = (aCheckBox == aGroupCheckBox) ? aCheckBox : null;
				}
			}
		}

		#endregion
	}
}
