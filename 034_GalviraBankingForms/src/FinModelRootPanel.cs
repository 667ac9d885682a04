/*
 * Account-settings form panels that load one or more selected accounts into check boxes and
 * selectors, then write the edited choices back into each account's flags, its group and, for a
 * single account, its name, description and icon. Each panel follows the same cycle from its base.
 * OnFormCreate builds the controls. OnFormFillIn merges every account's current value into one
 * state per control, so accounts that disagree leave a three-state box indeterminate.
 * OnFormReadOut applies only determinate states, inside a BeginUpdate/EndUpdate pair on the
 * model's account list. In single-account mode the summary panel edits a clone first, so the
 * account selector can preview changes live, and a small command opens the account sort panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Printing;
using Galvira.AppBase;

namespace Galvira.BankingForms
{
    /// <summary>
    /// Summary settings for the chosen accounts. With fSingleAcct set it also edits the name,
    /// description and icon of exactly one account, previewed on a clone. Otherwise its check boxes
    /// are three-state, so a mixed selection can be left untouched.
    /// </summary>
    public sealed class AcctSettingsSummaryPanel : BankingPanelImpl
    {
        /// <summary>
        /// Account types the panel was opened for. The code tests them against OnlineBanking and
        /// All to decide which controls exist.
        /// </summary>
        AcctTypes m_nAcctTypes;
        /// <summary>
        /// Clone of the single edited account, set in OnFormFillIn. Live edits go here so the
        /// disabled selector can show them before the real account is touched. In OnFormReadOut its
        /// statement-schedule bits are copied into the real flags. It stays null in multi-account
        /// mode.
        /// </summary>
        Acct m_aTempAcct;
        bool m_fSingleAcct;
        /// <summary>
        /// Placeholder group that is not part of Model.Groups. It is listed first in the group
        /// selector and stands for GroupOID 0, so choosing it clears the account's group. A null
        /// selection instead means leave groups as they are.
        /// </summary>
        AcctGroup m_aNoGroup;

        AcctSelectorComponent m_aAcctSelector;
        FormImageSelectorComponent m_aAcctImageSelector;
        FormTextComponent m_aAcctNameTextBox;   
        FormTextComponent m_aAcctDescriptionTextBox;
        
        FormCheckBoxComponent m_aSummaryHideAcctCheckBox;
        FormCheckBoxComponent m_aSummaryIncludeBalCheckBox;
        FormCheckBoxComponent m_aSummaryContentCheckBox;
        FormSelectorComponent m_aSummaryGroupSelector;

        //
        //  CTOR
        //
        public AcctSettingsSummaryPanel(Model aModel, AcctTypes nAcctTypes, bool fSingleAcct)
            : base(aModel)
        {
            base.FormIconName = "PrefsSummary";
            base.FormTitle = Txt.Get("AcctSettingsSummaryPanel_TabTitle");

            m_nAcctTypes = nAcctTypes;
            m_fSingleAcct = fSingleAcct;
            
            m_aNoGroup = new AcctGroup(aModel);
            m_aNoGroup.Name = Txt.Get("AcctSettingsSummaryPanel_GroupNone");
        }
        
        //
        //  OVERRIDES
        //
        protected override void OnFormCreate()
        {
            if (m_fSingleAcct)
            {
                // In single mode the selector only displays the clone, which is assigned in
                // OnFormFillIn. It is disabled so the account cannot be switched from here.
                m_aAcctSelector = AddAcctSelectorComponent(null);
                m_aAcctSelector.Enabled = false;

                AddSmallText(Txt.Get("AcctSettingsSummaryPanel_AcctDescriptionInfo"));
                
                m_aAcctNameTextBox = AddTextComponent(Txt.Get("AcctSettingsSummaryPanel_AcctNameLabel"),
                    FormTextInputMode.Name,
                    FormAccessory.None);
                m_aAcctNameTextBox.Mandatory = true;
                m_aAcctNameTextBox.MaxLength = 140;
                m_aAcctNameTextBox.TextChanged += AcctNameTextComp_TextChanged;
                
                m_aAcctImageSelector = AddImageSelectorComponent(Txt.Get("AcctSettingsSummaryPanel_AcctIconSelector"));
                // The image selector can come back null, so every later use of it checks for null
                // first.
                if (m_aAcctImageSelector != null)
                {
                    m_aAcctImageSelector.ImageHeight = 24;
                    m_aAcctImageSelector.SelectedImageChanged += AcctImageSelector_SelectedImageChanged;
                }

                // The encrypted accessory, which opens the bind-type selection, is offered only
                // when the types include OnlineBanking.
                FormAccessory nDescriptionAccessory = (m_nAcctTypes & AcctTypes.OnlineBanking) != 0 ? FormAccessory.None : FormAccessory.None;
                m_aAcctDescriptionTextBox = AddTextComponent(Txt.Get("AcctSettingsSummaryPanel_AcctDescriptionLabel"), 
                    FormTextInputMode.Description,
                    nDescriptionAccessory);
                m_aAcctDescriptionTextBox.SelectAllWhenFocused = true;
                m_aAcctDescriptionTextBox.MaxLength = 140;
                m_aAcctDescriptionTextBox.AccessoryClick += AcctDescriptionTextComp_AccessoryClick;
                m_aAcctDescriptionTextBox.TextChanged += AcctDescriptionTextComp_TextChanged;
            }

            AddHeader(Txt.Get("AcctSettingsSummaryPanel_Header"));

            AddSmallText(Txt.Get("AcctSettingsSummaryPanel_Info"));

            m_aSummaryHideAcctCheckBox = AddCheckBoxComponent(string.Empty, Txt.Get("AcctSettingsSummaryPanel_HideAcctCheckBox"));
            // Three-state only with several accounts. There the indeterminate state means the
            // accounts disagree, and ReadOut leaves that flag alone.
            m_aSummaryHideAcctCheckBox.ThreeState = !m_fSingleAcct;
            m_aSummaryHideAcctCheckBox.CheckedChanged += SummaryHideAcctCheckBoxComp_CheckedChanged;

            m_aSummaryIncludeBalCheckBox = AddCheckBoxComponent(string.Empty, Txt.Get("AcctSettingsSummaryPanel_IncludeBalanceCheckBox"));
            m_aSummaryIncludeBalCheckBox.ThreeState = !m_fSingleAcct;
            
            // The content box exists only when the panel's types intersect All. Otherwise its
            // field stays null, which FillIn and ReadOut both check.
            if ((m_nAcctTypes & AcctTypes.All) != 0)
            {
                AddSmallText(Txt.Get("AcctSettingsSummaryPanel_ContentInfo"));

                m_aSummaryContentCheckBox = AddCheckBoxComponent(string.Empty, Txt.Get("AcctSettingsSummaryPanel_ContentCheckBox"));
                m_aSummaryContentCheckBox.ThreeState = !m_fSingleAcct;
            }

            // With ModelOEM.NoGroups set, the selector field stays null and no group is read or
            // written anywhere in the panel.
            if (!ModelOEM.NoGroups)
            {
                m_aSummaryGroupSelector = AddSelectorComponent(Txt.Get("AcctSettingsSummaryPanel_GroupSelectorLabel"));
                // Mandatory only for a single account. With several accounts, an empty selection
                // is allowed and leaves each account's group unchanged.
                m_aSummaryGroupSelector.Mandatory = m_fSingleAcct;
                // The none entry is added before the model's groups so it appears first in the
                // list.
                m_aSummaryGroupSelector.AddObject(m_aNoGroup);
                m_aSummaryGroupSelector.AddObjects(Model.Groups.GetGroups());
                m_aSummaryGroupSelector.NullChoiceText = Txt.Get("AcctSettingsSummaryPanel_GroupIndeterminate");
            }
        }

        protected override void OnFormFillIn(object aObject)
        {
            // The object passed in must be an AcctChoice; the cast throws otherwise.
            Acct[] vaAccts = ((AcctChoice)aObject).GetAccts();

            if (m_fSingleAcct)
            {
                // Single mode needs at least one account, and only the first one is edited.
                Acct aAcct = vaAccts[0];
                
                // The clone must exist before the text boxes are filled below. If setting their
                // Text raises TextChanged, those handlers write into m_aTempAcct.
                m_aTempAcct = aAcct.Clone();
                m_aAcctSelector.SelectedAcct = m_aTempAcct;

                if (m_aAcctImageSelector != null)
                {
                    // Builds the icon list as fixed-order sections. Each section is a separator
                    // item followed by that section's icons, sorted by name.
                    List<FormImageSelectorItem> vImages = new List<FormImageSelectorItem>();

                    void __AddIcons(string[] vsIconNames)
                    {
                        vImages.AddRange(_BuildSortedImageList(vsIconNames));
                    }

                    void __AddSeparator(string sName)
                    {
                        FormImageSelectorItem oSep = new FormImageSelectorItem(null, sName, true);
                        vImages.Add(oSep);
                    }

                    __AddSeparator(Txt.Get("AcctSettingsSummaryPanel_AcctIconGroup_Galvira"));
                    __AddIcons(FinBanks.BankIconNames.AllGalviraIconNames);

                    __AddSeparator(Txt.Get("AcctSettingsSummaryPanel_AcctIconGroup_AcctTypes"));
                    __AddIcons(FinBanks.BankIconNames.AllAcctTypeIconNames);

                    __AddSeparator(Txt.Get("AcctSettingsSummaryPanel_AcctIconGroup_CreditCards"));
                    __AddIcons(FinBanks.BankIconNames.AllCreditCardIconNames);

                    __AddSeparator(Txt.Get("AcctSettingsSummaryPanel_AcctIconGroup_Bank"));
                    __AddIcons(FinBanks.BankIconNames.AllBankIconNames);

                    __AddSeparator(Txt.Get("AcctSettingsSummaryPanel_AcctIconGroup_Swiss"));
                    __AddIcons(FinBanks.BankIconNames.AllSwissBankIconNames);

                    __AddSeparator(Txt.Get("AcctSettingsSummaryPanel_AcctIconGroup_Crypto"));
                    __AddIcons(FinBanks.BankIconNames.AllCryptoIconNames);

                    __AddSeparator(Txt.Get("AcctSettingsSummaryPanel_AcctIconGroup_Other"));
                    __AddIcons(FinBanks.BankIconNames.AllOtherIconNames);

                    m_aAcctImageSelector.ImageItems = vImages.ToArray();

                    // The null case shows the icon chosen automatically for the account, offered
                    // when no user icon is picked.
                    m_aAcctImageSelector.NullCaseIconName = ICONNAME_ACCTICONPREFIX + aAcct.GetAutoAcctIconName();
                    m_aAcctImageSelector.NullCaseTitle = Txt.Get("AcctSettingsSummaryPanel_AcctIconSelectorNullCase");
                    m_aAcctImageSelector.Text = ICONNAME_ACCTICONPREFIX + aAcct.UserAcctIconName;
                }

                m_aAcctNameTextBox.Text = aAcct.AcctName;
                m_aAcctDescriptionTextBox.Text = aAcct.AcctDescription;
                // The hint shows the default info string and is visible while the description is
                // empty.
                m_aAcctDescriptionTextBox.Hint = aAcct.DefaultAcctInfoDisplayString;
            }

            // Each UtilValue merges one setting across all accounts. Its Value becomes the check
            // state, and null shows as indeterminate when the accounts disagree. For example, one
            // hidden and one visible account give a null hidden value.
            UtilValue<bool> aHiddenValue = new UtilValue<bool>();
            UtilValue<bool> aIncludeBalVal = new UtilValue<bool>();
            UtilValue<bool> aContentValue = new UtilValue<bool>();
            UtilValue<int> aGroupOIDValue = new UtilValue<int>();

            foreach (Acct aAcct in vaAccts)
            {
                aHiddenValue.CombineWith(aAcct.IsHidden);

                // Include balance is the inverse flag: an account without ExcludeFromTotals counts
                // as checked.
                aIncludeBalVal.CombineWith(!aAcct.Flags.HasFlag(AcctFlags.ExcludeFromTotals));

                // The content flag is only combined for accounts in All. Accounts outside
                // that group do not push the box to indeterminate.
                if ((aAcct.AcctType & AcctTypes.All) != 0)
                {
                    // The box shows ExcludeFromCategoryTotals directly, while the include-balance box shows the
                    // inverse of ExcludeFromTotals.
                    aContentValue.CombineWith(aAcct.Flags.HasFlag(AcctFlags.ExcludeFromCategoryTotals));
                }

                // A GroupOID of 0 means the account has no group.
                aGroupOIDValue.CombineWith(aAcct.GroupOID);
            }

            m_aSummaryHideAcctCheckBox.CheckedState = aHiddenValue.Value;
            m_aSummaryIncludeBalCheckBox.CheckedState = aIncludeBalVal.Value;

            if (m_aSummaryContentCheckBox != null)
            {
                m_aSummaryContentCheckBox.CheckedState = aContentValue.Value;
            }

            if (m_aSummaryGroupSelector != null)
            {
                if (aGroupOIDValue.IsAssigned)
                {
                    // When FindGroup finds nothing for the combined id, the none entry is
                    // selected.
                    AcctGroup aGroup = Model.Groups.FindGroup(aGroupOIDValue.Value ?? 0);
                    m_aSummaryGroupSelector.SelectedObject = aGroup ?? m_aNoGroup;
                }
                else
                {
                    // With no combined group id, the selector shows its null-choice text and
                    // ReadOut does not change any group.
                    m_aSummaryGroupSelector.SelectedObject = null;
                }
            }
        }

        protected override void OnFormReadOut(object aObject)
        {
            Acct[] vaAccts = ((AcctChoice)aObject).GetAccts();

            // All model changes in this method are batched between BeginUpdate and EndUpdate.
            Model.Accts.BeginUpdate();

            if (m_fSingleAcct)
            {
                Acct aAcct = vaAccts[0];

                // Name, description and icon come from the controls, not from the clone. The clone
                // only feeds the preview and the schedule bits.
                aAcct.AcctName = m_aAcctNameTextBox.Text;
                aAcct.AcctDescription = m_aAcctDescriptionTextBox.Text;

                if (m_aAcctImageSelector != null)
                {
                    // The icon name is stored without the selector prefix. A null or empty
                    // selection is stored unchanged.
                    aAcct.UserAcctIconName = _GetSelectedAcctIconName();
                }
            }

            foreach (Acct aAcct in vaAccts)
            {
                AcctFlags nAcctFlags = aAcct.Flags;

                // For each box, a null state leaves that flag as each account already has it. Only
                // a definite state sets or clears the flag on every account.
                if (m_aSummaryHideAcctCheckBox.CheckedState != null)
                {
                    if (m_aSummaryHideAcctCheckBox.Checked)
                    {
                        nAcctFlags |= AcctFlags.Hide;
                    }
                    else
                    {
                        nAcctFlags &= ~AcctFlags.Hide;
                    }
                }

                if (m_aSummaryIncludeBalCheckBox.CheckedState != null)
                {
                    if (m_aSummaryIncludeBalCheckBox.Checked)
                    {
                        nAcctFlags &= ~AcctFlags.ExcludeFromTotals;
                    }
                    else
                    {
                        nAcctFlags |= AcctFlags.ExcludeFromTotals;
                    }
                }

                // Applied to every selected account, including accounts whose type is outside All,
                // although FillIn reads it only from accounts in All.
                if (m_aSummaryContentCheckBox != null)
                {
                    if (m_aSummaryContentCheckBox.CheckedState != null)
                    {
                        if (m_aSummaryContentCheckBox.Checked)
                        {
                            nAcctFlags |= AcctFlags.ExcludeFromCategoryTotals;
                        }
                        else
                        {
                            nAcctFlags &= ~AcctFlags.ExcludeFromCategoryTotals;
                        }
                    }
                }

                if (m_aTempAcct != null)
                {
                    // preserve the bind type
                    nAcctFlags = ((nAcctFlags & ~AcctFlags.StatementScheduleMask) | (m_aTempAcct.Flags & AcctFlags.StatementScheduleMask));
                }

                aAcct.Flags = nAcctFlags;

                if (m_aSummaryGroupSelector != null)
                {
                    // The cast relies on the selector holding only AcctGroup objects, which
                    // OnFormCreate adds.
                    AcctGroup aSelAcctGroup = (AcctGroup)m_aSummaryGroupSelector.SelectedObject;

                    if (aSelAcctGroup != null)
                    {
                        // Compared by reference to the placeholder, which maps to GroupOID 0.
                        if (aSelAcctGroup == m_aNoGroup)
                        {
                            aAcct.GroupOID = 0;
                        }
                        else
                        {
                            aAcct.GroupOID = aSelAcctGroup.OID;
                        }
                    }
                }
            }

            Model.Accts.EndUpdate();
        }

        /// <summary>
        /// Subscribed only in single mode, so m_aTempAcct must already be set by OnFormFillIn.
        /// </summary>
        private void AcctDescriptionTextComp_TextChanged(object sender, EventArgs e)
        {
            // Only a real change updates the clone and refreshes the selector, so repeated
            // identical events do no work.
            if (m_aTempAcct.AcctDescription != m_aAcctDescriptionTextBox.Text)
            {
                m_aTempAcct.AcctDescription = m_aAcctDescriptionTextBox.Text;

                m_aAcctSelector.Refresh();
            }
        }

        private void AcctNameTextComp_TextChanged(object sender, EventArgs e)
        {
            if (m_aTempAcct.AcctName != m_aAcctNameTextBox.Text)
            {
                m_aTempAcct.AcctName = m_aAcctNameTextBox.Text;

                m_aAcctSelector.Refresh();
            }
        }
        
        /// <summary>
        /// Writes the unprefixed icon name to the clone's UserAcctIconName and refreshes the
        /// preview.
        /// </summary>
        private void AcctImageSelector_SelectedImageChanged(object sender, EventArgs e)
        {
            string sIconName = _GetSelectedAcctIconName();
            if (m_aTempAcct.IconName != sIconName)
            {
                m_aTempAcct.UserAcctIconName = sIconName;

                m_aAcctSelector.Refresh();
            }
        }

        /// <summary>
        /// Offers two choices for what the description shows by default. The callback receives the
        /// index of the picked item.
        /// </summary>
        private void AcctDescriptionTextComp_AccessoryClick(object sender, EventArgs e)
        {
            var vItems = new FormSelectorItem[]
            {
                new FormSelectorItem(null, Txt.Get("AcctSettingsSummaryPanel_AcctDescriptionAcctNo"), nFlags: FormSelectorItemFlags.BoldText | FormSelectorItemFlags.ItalicText),
                new FormSelectorItem(null, Txt.Get("AcctSettingsSummaryPanel_AcctDescriptionAcctHolder"), nFlags: FormSelectorItemFlags.BoldText | FormSelectorItemFlags.ItalicText),
            };

            ShowSelection(
                Txt.Get("AcctSettingsSummaryPanel_SelectionTitle"), vItems, m_aAcctDescriptionTextBox,
                nIndex =>
                {
                    // Index 1 is the second item, the account-holder text, and it sets every
                    // schedule bit on the clone. Any other index clears them.
                    if (nIndex == 1)
                    {
                        // The bind-type choice goes only onto the clone. It reaches the real
                        // account through the StatementScheduleMask merge in OnFormReadOut.
                        m_aTempAcct.Flags |= AcctFlags.StatementScheduleMask;
                    }
                    else
                    {
                        m_aTempAcct.Flags &= ~AcctFlags.StatementScheduleMask;
                    }

                    // Clearing the text lets the hint show the new default, recomputed from the
                    // clone's new flags.
                    m_aAcctDescriptionTextBox.Text = null;
                    m_aAcctDescriptionTextBox.Hint = m_aTempAcct.DefaultAcctInfoDisplayString;

                    m_aAcctSelector.Refresh();
                }
                );
        }

        /// <summary>
        /// Hiding an account disables the include-balance box and unchecks it. Unhiding enables it
        /// and checks it. While the form is filling in, only Enabled changes, so the loaded states
        /// are kept. An indeterminate hide box enables the balance box without changing its state.
        /// </summary>
        private void SummaryHideAcctCheckBoxComp_CheckedChanged(object sender, EventArgs e)
        {
            if (m_aSummaryHideAcctCheckBox.CheckedState == true)
            {
                m_aSummaryIncludeBalCheckBox.Enabled = false;

                if (!FormFillingIn)
                {
                    m_aSummaryIncludeBalCheckBox.Checked = false;
                }
            }
            else
            {
                m_aSummaryIncludeBalCheckBox.Enabled = true;

                if (!FormFillingIn)
                {
                    if (m_aSummaryHideAcctCheckBox.CheckedState != null && !m_aSummaryHideAcctCheckBox.Checked)
                    {
                        m_aSummaryIncludeBalCheckBox.Checked = true;
                    }
                }
            }
        }

        /// <summary>
        /// Returns one section's items. Each icon name is prefixed as the selector expects and
        /// labelled with its display name. The list is sorted by PrimaryText using
        /// string.CompareTo, which is culture-sensitive.
        /// </summary>
        IEnumerable<FormImageSelectorItem> _BuildSortedImageList(string[] vsIconNames)
        {
            List<FormImageSelectorItem> vImages = new List<FormImageSelectorItem>();

            foreach (var sIconName in vsIconNames)
            {
                string sDisplayName = FinBanks.BankIconNames.GetIconDisplayName(sIconName);
                var oImage = new FormImageSelectorItem(ICONNAME_ACCTICONPREFIX + sIconName, sDisplayName, false);
                vImages.Add(oImage);
            }

            vImages.Sort((x, y) => x.PrimaryText.CompareTo(y.PrimaryText));
            return vImages;
        }

        /// <summary>
        /// Reverse of the prefixing in _BuildSortedImageList: the prefix is stripped by its length,
        /// so prefix plus "X" gives "X". Returns null if there is no image selector, and returns
        /// null or empty text unchanged.
        /// </summary>
        string _GetSelectedAcctIconName()
        {
            string sIconName = m_aAcctImageSelector?.Text;
            if (!string.IsNullOrEmpty(sIconName))
            {
                sIconName = sIconName.Substring(ICONNAME_ACCTICONPREFIX.Length);
            }
            return sIconName;
        }
    }

    /// <summary>
    /// Single check box that decides whether the chosen accounts count in totals.
    /// </summary>
    public sealed class AcctSettingsTotalsPanel : BankingPanelImpl
    {
        FormCheckBoxComponent m_aIncludeInTotalsCheckBox;

        //
        //  CTOR
        //
        public AcctSettingsTotalsPanel(Model aModel)
            : base(aModel)
        {
            base.FormIconName = "ViewTotals";
            base.FormTitle = ViewName.GetViewDisplayName(ViewID.Totals);
        }

        //
        //  OVERRIDES
        //
        protected override void OnFormCreate()
        {
            AddSmallText(Txt.Get("AcctSettingsTotalsPanel_InfoText"));

            m_aIncludeInTotalsCheckBox = AddCheckBoxComponent(string.Empty, Txt.Get("AcctSettingsTotalsPanel_IncludeInTotalsCheckBox"));
        }

        protected override void OnFormFillIn(object aObject)
        {
            Acct[] vaAccts = ((AcctChoice)aObject).GetAccts();

            UtilValue<bool> aVal = new UtilValue<bool>();

            foreach (Acct aAcct in vaAccts)
            {
                // The box shows the inverse of ExcludeFromTotals, so checked means "include in totals".
                aVal.CombineWith(!aAcct.Flags.HasFlag(AcctFlags.ExcludeFromTotals));
            }

            // Three-state only when several accounts are chosen.
            m_aIncludeInTotalsCheckBox.ThreeState = vaAccts.Length > 1;
            m_aIncludeInTotalsCheckBox.CheckedState = aVal.Value;
        }

        protected override void OnFormReadOut(object aObject)
        {
            // An indeterminate box changes nothing, so the method returns before starting a model
            // update.
            if (m_aIncludeInTotalsCheckBox.CheckedState == null)
            {
                return;
            }

            Acct[] vaAccts = ((AcctChoice)aObject).GetAccts();

            Model.Accts.BeginUpdate();

            foreach (Acct aAcct in vaAccts)
            {
                AcctFlags nAcctFlags = aAcct.Flags;

                if (m_aIncludeInTotalsCheckBox.Checked)
                {
                    nAcctFlags &= ~AcctFlags.ExcludeFromTotals;
                }
                else
                {
                    nAcctFlags |= AcctFlags.ExcludeFromTotals;
                }

                aAcct.Flags = nAcctFlags;
            }

            Model.Accts.EndUpdate();
        }
    }

    /// <summary>
    /// Edits the VopOptInPreferred flag of the chosen accounts with one box, which is three-state
    /// when several accounts are chosen.
    /// </summary>
    public sealed class AcctSettingsVopPanel : BankingPanelImpl
    {
        FormCheckBoxComponent m_aVopOptInPreferredCheckBox;

        //
        //  CTOR
        //
        public AcctSettingsVopPanel(Model aModel)
            : base(aModel)
        {
            base.FormIconName = "Vop";
            base.FormTitle = Txt.Get("AcctSettingsVopPanel_FormTitle");
        }

        //
        //  OVERRIDES
        //
        protected override void OnFormCreate()
        {
            AddHeader(Txt.Get("AcctSettingsVopPanel_Header"));

            AddSmallText(Txt.Get("AcctSettingsVopPanel_Info"));

            AddSmallText(Txt.Format("AcctSettingsVopPanel_OptInInfo", App.Singleton.Manifest.AppFullName));

            m_aVopOptInPreferredCheckBox = AddCheckBoxComponent(string.Empty, Txt.Get("AcctSettingsVopPanel_OptInPreferredCheckBox"));

            AddSmallText(Txt.Get("AcctSettingsVopPanel_OptInEpilog"));

        }

        protected override void OnFormFillIn(object aObject)
        {
            Acct[] vaAccts = ((AcctChoice)aObject).GetAccts();

            UtilValue<bool> aVopOptInPreferredVal = new UtilValue<bool>();

            foreach (Acct aAcct in vaAccts)
            {
                aVopOptInPreferredVal.CombineWith(aAcct.Flags.HasFlag(AcctFlags.VopOptInPreferred));
            }

            m_aVopOptInPreferredCheckBox.ThreeState = vaAccts.Length > 1;
            m_aVopOptInPreferredCheckBox.CheckedState = aVopOptInPreferredVal.Value;
        }

        protected override void OnFormReadOut(object aObject)
        {
            Acct[] vaAccts = ((AcctChoice)aObject).GetAccts();

            Model.Accts.BeginUpdate();

            // Every account's flags are written back, unchanged when the box is indeterminate.
            foreach (Acct aAcct in vaAccts)
            {
                AcctFlags nFlags = aAcct.Flags;

                if (m_aVopOptInPreferredCheckBox.CheckedState != null)
                {
                    if (m_aVopOptInPreferredCheckBox.Checked)
                    {
                        nFlags |= AcctFlags.VopOptInPreferred;
                    }
                    else
                    {
                        nFlags &= ~AcctFlags.VopOptInPreferred;
                    }
                }

                aAcct.Flags = nFlags;
            }

            Model.Accts.EndUpdate();
        }
    }

    /// <summary>
    /// Menu command whose Execute opens the account sort panel.
    /// </summary>
    internal class CommandShowAcctSortPanel : CommandMain
    {
        //
        //  CTOR
        //
        public CommandShowAcctSortPanel(IFormHost aFormHost)
            : base("CommandShowAcctSortPanel", aFormHost)
        {
            Name = Txt.Get("AcctSortPanel_MenuItem_Name");
            Description = Txt.Get("AcctSortPanel_MenuItem_Description");
        }

        public override void Execute()
        {
            // Opens a new AcctSortPanel on the current session's model in form mode, passing null
            // as the form object.
            OwnerFormHost.ShowForm(new AcctSortPanel(Galvira.FinModel.ModelSession.Singleton.Model), null, FormMode.Form);
        }

    }
}
