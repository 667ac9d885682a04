/*
 * Builds an account-settings form for one or several accounts, covering visibility, balance
 * inclusion, a giro-check flag and group membership, plus name and description when only one
 * account is edited. OnFormCreate adds controls depending on single mode, the account type mask
 * and whether groups exist. OnFormFillIn merges each account's values through UtilValue, whose
 * nullable Value drives the checkboxes; these are three-state only in multi-account mode.
 * OnFormReadOut writes back only the settled values, between Model.Accts.BeginUpdate and
 * EndUpdate. In single mode a cloned account feeds the account selector preview, so edits show
 * live and the real account changes only at readout.
 */
using System;
using System.Collections.Generic;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Swift;

namespace Galvira.BankingForms
{
	public sealed class AcctSettingsSummaryPanel : BankingPanelImpl
	{
		/// <summary>
		/// nAcctTypes is a flag mask of the account types being edited; fSingleAcct switches on the
		/// name, description and preview controls. m_aNoGroup is built here as a stand-alone group
		/// object and is matched by reference in OnFormReadOut to mean group OID 0.
		/// </summary>
		public AcctSettingsSummaryPanel(Model aModel, AcctTypes nAcctTypes, bool fSingleAcct)
			: base(aModel)
		{
			FormIconName = "PrefsSummary";
			FormTitle = Txt.Get("AcctSettingsSummaryPanel_TabTitle");
			m_nAcctTypes = nAcctTypes;
			m_fSingleAcct = fSingleAcct;
			m_aNoGroup = new AcctGroup(aModel);
			m_aNoGroup.Name = Txt.Get("AcctSettingsSummaryPanel_GroupNone");
		}

		protected override void OnFormCreate()
		{
			if (m_fSingleAcct)
			{
				// The selector is disabled because it only displays m_aTempAcct as a preview.
				m_aAcctSelector = AddAcctSelectorComponent(null);
				m_aAcctSelector.Enabled = false;

				// ----------------------------------------------------------------------

				AddSmallText(Txt.Get("AcctSettingsSummaryPanel_AcctDescriptionInfo"));

				m_aAcctNameTextBox = AddTextComponent(Txt.Get("AcctSettingsSummaryPanel_AcctNameLabel"), FormTextInputMode.Name, FormAccessory.None);
				m_aAcctNameTextBox.Mandatory = true;
				m_aAcctNameTextBox.MaxLength = 140;
				m_aAcctNameTextBox.TextChanged += AcctNameTextComp_TextChanged;

				// The info accessory appears only when the mask includes Bank or CashBoxes.
				// Clicking it opens the choice of default description source.
				var nAccessory = ((m_nAcctTypes & (AcctTypes.Bank | AcctTypes.CashBoxes)) != 0) ? FormAccessory.Info : FormAccessory.None;
				m_aAcctDescriptionTextBox = AddTextComponent(Txt.Get("AcctSettingsSummaryPanel_AcctDescriptionLabel"), FormTextInputMode.NameOrText, nAccessory);
				m_aAcctDescriptionTextBox.SelectAllWhenFocused = true;
				m_aAcctDescriptionTextBox.MaxLength = 140;
				m_aAcctDescriptionTextBox.AccessoryClick += AcctDescriptionTextComp_AccessoryClick;
				m_aAcctDescriptionTextBox.TextChanged += AcctDescriptionTextComp_TextChanged;
			}

			// ----------------------------------------------------------------------

			AddHeader(Txt.Get("AcctSettingsSummaryPanel_Header"));
			AddSmallText(Txt.Get("AcctSettingsSummaryPanel_Info"));

			m_aSummaryHideAcctCheckBox = AddCheckBoxComponent(String.Empty, Txt.Get("AcctSettingsSummaryPanel_HideAcctCheckBox"));
			// Three-state is allowed only for several accounts, so that a mixed value can be shown
			// and left untouched on readout.
			m_aSummaryHideAcctCheckBox.ThreeState = !m_fSingleAcct;
			m_aSummaryHideAcctCheckBox.CheckedChanged += SummaryHideAcctCheckBoxComp_CheckedChanged;

			m_aSummaryIncludeBalCheckBox = AddCheckBoxComponent(String.Empty, Txt.Get("AcctSettingsSummaryPanel_IncludeBalanceCheckBox"));
			m_aSummaryIncludeBalCheckBox.ThreeState = !m_fSingleAcct;

			// The content checkbox exists only when the mask holds a giro-check type. Otherwise it
			// stays null, and fill-in and readout test for that.
			if ((m_nAcctTypes & AcctSummaryPanel.GiroCheckAccts) != 0)
			{
				AddSmallText(Txt.Get("AcctSettingsSummaryPanel_ContentInfo"));

				m_aSummaryContentCheckBox = AddCheckBoxComponent(String.Empty, Txt.Get("AcctSettingsSummaryPanel_ContentCheckBox"));
				m_aSummaryContentCheckBox.ThreeState = !m_fSingleAcct;
			}

			if (!ModelOEM.NoGroups)
			{
				m_aSummaryGroupSelector = AddSelectorComponent(Txt.Get("AcctSettingsSummaryPanel_GroupSelectorLabel"));
				// The selector is mandatory only in single mode. With several accounts, a null
				// choice shows NullChoiceText and leaves every account's group unchanged.
				m_aSummaryGroupSelector.Mandatory = m_fSingleAcct;
				// The no-group entry is added before the real groups.
				m_aSummaryGroupSelector.AddObject(m_aNoGroup);
				m_aSummaryGroupSelector.AddObjects(Model.Groups.GetGroups());
				m_aSummaryGroupSelector.NullChoiceText = Txt.Get("AcctSettingsSummaryPanel_GroupIndeterminate");
			}
		}

		protected override void OnFormFillIn(Object aObject)
		{
			Acct[] aaAccts = ((AcctChoice)aObject).GetAccts();

			if (m_fSingleAcct)
			{
				// Single mode assumes GetAccts returned at least one account.
				Acct aAcct = aaAccts[0];

				// The clone takes the live name, description and flag edits, so the real account
				// is touched only in OnFormReadOut.
				m_aTempAcct = aAcct.Clone();
				m_aAcctSelector.SelectedAcct = m_aTempAcct;

				m_aAcctNameTextBox.Text = aAcct.AcctName;
				m_aAcctDescriptionTextBox.Text = aAcct.AcctDescription;
				// The hint shows the account's default description when the text box is empty.
				m_aAcctDescriptionTextBox.Hint = aAcct.DefaultAcctInfoDisplayString;
			}

			UtilValue<bool> aUvHideAcct = new UtilValue<bool>();
			UtilValue<bool> aUvIncludeBalance = new UtilValue<bool>();
			UtilValue<bool> aUcGiroCheckActive = new UtilValue<bool>();
			UtilValue<Int32> aUvGroupOID = new UtilValue<Int32>();
			foreach (Acct aAcct in aaAccts)
			{
				aUvHideAcct.CombineWith(aAcct.IsHidden);
				// The checkbox means "include", so it is the inverse of the ExcludeBalance flag.
				aUvIncludeBalance.CombineWith(!aAcct.Flags.HasFlag(AcctFlags.ExcludeBalance));

				// Only giro-check accounts contribute. If none do, the merged value is never
				// combined.
				if ((aAcct.AcctType & AcctSummaryPanel.GiroCheckAccts) != 0)
				{
					aUcGiroCheckActive.CombineWith(aAcct.Flags.HasFlag(AcctFlags.GiroCheckActive));
				}

				aUvGroupOID.CombineWith(aAcct.GroupOID);
			}

			// ------------------------------------------------------------------

			m_aSummaryHideAcctCheckBox.CheckedState = aUvHideAcct.Value;
			m_aSummaryIncludeBalCheckBox.CheckedState = aUvIncludeBalance.Value;
			if (m_aSummaryContentCheckBox != null)
			{
				m_aSummaryContentCheckBox.CheckedState = aUcGiroCheckActive.Value;
			}

			if (m_aSummaryGroupSelector != null)
			{
				// An assigned OID with no matching group, such as 0, falls back to the no-group
				// entry. Otherwise the selection is null and shows the indeterminate text.
				if (aUvGroupOID.IsAssigned)
				{
					AcctGroup aGroup = Model.Groups.FindGroup(aUvGroupOID.Value.GetValueOrDefault());
					m_aSummaryGroupSelector.SelectedObject = (aGroup != null) ? aGroup : m_aNoGroup;
				}
				else
				{
					m_aSummaryGroupSelector.SelectedObject = null;
				}
			}
		}

		protected override void OnFormReadOut(Object aObject)
		{
			Acct[] aaAccts = ((AcctChoice)aObject).GetAccts();

			// ------------------------------------------------------------------

			Model.Accts.BeginUpdate();

			// Name and description are written only in single mode, from the text boxes rather
			// than from the clone.
			if (m_fSingleAcct)
			{
				Acct aAcct = aaAccts[0];

				aAcct.AcctName = m_aAcctNameTextBox.Text;
				aAcct.AcctDescription = m_aAcctDescriptionTextBox.Text;
			}

			foreach (Acct aAcct in aaAccts)
			{
				AcctFlags nFlags = aAcct.Flags;

				// A null state leaves each account's Hide flag as it was. The same rule applies to
				// the next two checkboxes.
				if (m_aSummaryHideAcctCheckBox.CheckedState != null)
				{
					if (m_aSummaryHideAcctCheckBox.Checked)
					{
						nFlags |= AcctFlags.Hide;
					}
					else
					{
						nFlags &= ~AcctFlags.Hide;
					}
				}

				if (m_aSummaryIncludeBalCheckBox.CheckedState != null)
				{
					if (m_aSummaryIncludeBalCheckBox.Checked)
					{
						nFlags &= ~AcctFlags.ExcludeBalance;
					}
					else
					{
						nFlags |= AcctFlags.ExcludeBalance;
					}
				}

				if (m_aSummaryContentCheckBox != null)
				{
					if (m_aSummaryContentCheckBox.CheckedState != null)
					{
						if (m_aSummaryContentCheckBox.Checked)
						{
							nFlags |= AcctFlags.GiroCheckActive;
						}
						else
						{
							nFlags &= ~AcctFlags.GiroCheckActive;
						}
					}
				}

				// m_aTempAcct is set only by single-mode fill-in. The bit is cleared and then ORed
				// from the clone, so the account ends with exactly the clone's
				// AcctHolderInDescription value; every other bit comes from nFlags.
				if (m_aTempAcct != null)
				{
					nFlags &= ~AcctFlags.AcctHolderInDescription;
					nFlags |= m_aTempAcct.Flags & AcctFlags.AcctHolderInDescription;
				}

				aAcct.Flags = nFlags;

				if (m_aSummaryGroupSelector != null)
				{
					AcctGroup aGroup = (AcctGroup)m_aSummaryGroupSelector.SelectedObject;

					// A null selection keeps the group. The no-group sentinel writes OID 0, and
					// any other group writes its own OID.
					if (aGroup != null)
					{
						if (aGroup == m_aNoGroup)
						{
							aAcct.GroupOID = 0;
						}
						else
						{
							aAcct.GroupOID = aGroup.OID;
						}
					}
				}
			}

			Model.Accts.EndUpdate();
		}

		/// <summary>
		/// This handler relies on OnFormFillIn assigning m_aTempAcct before it sets the text. It
		/// refreshes the preview only on a real change.
		/// </summary>
		private void AcctDescriptionTextComp_TextChanged(Object sender, EventArgs e)
		{
			if (m_aTempAcct.AcctDescription != m_aAcctDescriptionTextBox.Text)
			{
				m_aTempAcct.AcctDescription = m_aAcctDescriptionTextBox.Text;
				m_aAcctSelector.Refresh();
			}
		}

		private void AcctNameTextComp_TextChanged(Object sender, EventArgs e)
		{
			if (m_aTempAcct.AcctName != m_aAcctNameTextBox.Text)
			{
				m_aTempAcct.AcctName = m_aAcctNameTextBox.Text;
				m_aAcctSelector.Refresh();
			}
		}

		private void AcctDescriptionTextComp_AccessoryClick(Object sender, EventArgs e)
		{
			FormSelectorItem[] aItems = new FormSelectorItem[2];
			aItems[0] = new FormSelectorItem(Txt.Get("AcctSettingsSummaryPanel_AcctDescriptionAcctNo"));
			aItems[1] = new FormSelectorItem(Txt.Get("AcctSettingsSummaryPanel_AcctDescriptionAcctHolder"));
			// Index 1 sets the account-holder bit on the clone, and any other index clears it. The
			// description text is then cleared so the new default shows as hint.
			ShowSelection(Txt.Get("AcctSettingsSummaryPanel_SelectionTitle"), aItems, m_aAcctDescriptionTextBox, (nIndex) =>
			{
				if (nIndex == 1)
				{
					m_aTempAcct.Flags |= AcctFlags.AcctHolderInDescription;
				}
				else
				{
					m_aTempAcct.Flags &= ~AcctFlags.AcctHolderInDescription;
				}

				m_aAcctDescriptionTextBox.Text = null;
				m_aAcctDescriptionTextBox.Hint = m_aTempAcct.DefaultAcctInfoDisplayString;
				m_aAcctSelector.Refresh();
			});
		}

		private void SummaryHideAcctCheckBoxComp_CheckedChanged(Object sender, EventArgs e)
		{
			// Hiding an account disables and clears "include balance". The FormFillingIn guard
			// keeps fill-in from overwriting the loaded value.
			if (m_aSummaryHideAcctCheckBox.CheckedState == true)
			{
				m_aSummaryIncludeBalCheckBox.Enabled = false;

				if (FormFillingIn == false)
				{
					m_aSummaryIncludeBalCheckBox.Checked = false;
				}
			}
			else
			{
				m_aSummaryIncludeBalCheckBox.Enabled = true;

				if (FormFillingIn == false)
				{
					// "Include" is re-checked only when Hide is explicitly unchecked, not when it
					// is indeterminate.
					if (m_aSummaryHideAcctCheckBox.CheckedState != null && m_aSummaryHideAcctCheckBox.Checked == false)
					{
						m_aSummaryIncludeBalCheckBox.Checked = true;
					}
				}
			}
		}

		private AcctTypes m_nAcctTypes;
		/// <summary>
		/// Clone of the single edited account, used for the preview. It stays null in multi-account
		/// mode.
		/// </summary>
		private Acct m_aTempAcct;
		private Boolean m_fSingleAcct;
		/// <summary>
		/// Sentinel shown as "none" in the group selector, standing for group OID 0.
		/// </summary>
		private AcctGroup m_aNoGroup;

		private AcctSelectorComponent m_aAcctSelector;
		private FormTextComponent m_aAcctNameTextBox;
		private FormTextComponent m_aAcctDescriptionTextBox;

		private FormCheckBoxComponent m_aSummaryHideAcctCheckBox;
		private FormCheckBoxComponent m_aSummaryIncludeBalCheckBox;
		/// <summary>
		/// Null unless the account type mask holds a giro-check type.
		/// </summary>
		private FormCheckBoxComponent m_aSummaryContentCheckBox;
		private FormSelectorComponent m_aSummaryGroupSelector;
	}
}
