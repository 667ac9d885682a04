/*
 * Builds and runs an edit form for an EBICS online contact. Which controls it holds depends on the
 * security medium given to the constructor and on ModelOEM build flags. OnFormCreate adds the
 * controls and wires their change handlers. OnFormFillIn copies an OnlineContactEbics into them,
 * OnFormValidate checks the host URL, the key file path and the container ID, and OnFormReadOut
 * writes the values back between BeginUpdate and EndUpdate on the underlying EbicsContact.
 * Controls that a medium or flag leaves out stay null, so later steps test for null or for the
 * same medium before using them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Galvira.EBICS;
using Galvira.Forms;
using Galvira.FinModel;
using Galvira.World;
using Galvira.FinModelClient;

namespace Galvira.BankingForms
{
	/// <summary>
	/// Form panel bound to an OnlineContactEbics, built on ContactPanel, whose fill-in, read-out
	/// and validate steps are called from the overrides below.
	/// </summary>
	internal sealed class ContactEbicsPanel : ContactPanel
    {
        /// <summary>
        /// Fixed for the panel's lifetime. In OnFormCreate it decides which password and medium
        /// controls and which tools are added, and in OnFormValidate whether the key file path is
        /// checked.
        /// </summary>
        private readonly EbicsSecurityMediumType m_nSecMediaType;

        private FormTextComponent m_aUserIDTextComp;
        private FormTextComponent m_aPartnerIDTextComp;
        /// <summary>
        /// Created only when ModelOEM.PayCheck is false, so null otherwise. Its item objects are
        /// EbicsAuthorisationLevelInfo instances, which the casts below rely on.
        /// </summary>
        private FormSelectorComponent m_aAuthorisationSelector;
        /// <summary>
        /// Created only for the File medium. Its path is read from and written to SecurityMediaID.
        /// </summary>
        private FormFilePickerComponent m_aKeyFileComp;
        /// <summary>
        /// Created only for the SmartCard medium and kept disabled, so it only displays
        /// SecurityMediaID and is never read back.
        /// </summary>
        private FormTextComponent m_aSmartCardTextBox;

        private FormTextComponent m_aHostIDTextBox;
        private FormTextComponent m_aHostURLTextBox;
        private FormSelectorComponent m_aVersionSelector;
        private CountrySelectorComponent m_aCountrySelector;
        /// <summary>
        /// Three-state: a null state means the contact has no VopSupported parameter, and read-out
        /// then clears the parameter.
        /// </summary>
        private FormCheckBoxComponent m_aVopSupportedCheckBox;
        private FormSelectorComponent m_aOrderTypeStatementSelector;
        /// <summary>
        /// Optional: no selection (SelectedIndex -1) means interim transaction reports are off.
        /// </summary>
        private FormSelectorComponent m_aOrderTypeInterimSelector;
        /// <summary>
        /// Optional: no selection means protocol downloads are off.
        /// </summary>
        private FormSelectorComponent m_aOrderTypeProtocolSelector;
        /// <summary>
        /// Null when ModelOEM.NoAcctFiles is set. It can only be used while the statement order
        /// type is C53 or Z53.
        /// </summary>
        private FormCheckBoxComponent m_aImportC53asDocumentsCheckBox;
        /// <summary>
        /// Null in PayCheck builds or when FimPingAcctsService is not available.
        /// </summary>
        private FormCheckBoxComponent m_aPushNotificationCheckBox;
        /// <summary>
        /// Null in PayCheck builds, which _GetContainerType then treats as Plain.
        /// </summary>
        private FormSelectorComponent m_aContainerTypeComboBox;
        /// <summary>
        /// Enabled, validated and stored only while the ServiceCenter container type is selected.
        /// </summary>
        private FormTextComponent m_aContainerSrzIDTextBox;

        public ContactEbicsPanel(Model aModel, EbicsSecurityMediumType nSecMediaType, IBankingFormHost aParentBankingFormHost)
            : base(aModel, aParentBankingFormHost)
        {
            m_nSecMediaType = nSecMediaType;
        }

        /// <summary>
        /// Adds controls top to bottom. The version selector must exist before
        /// _UpdateVersionSelector fills it, and the statement selector before
        /// _EnableImportC53asDocuments reads it.
        /// </summary>
        protected override void OnFormCreate()
        {
            AddContactNameComponent();

            AddHeader(Txt.Get("ContactEbicsPanel_UserSubHeader"));
            m_aUserIDTextComp = AddTextComponent(Txt.Get("ContactEbicsPanel_UserIDLabel"));
            // The same 35-character limit is applied to the partner and host IDs and checked for
            // the Srz ID in OnFormValidate.
            m_aUserIDTextComp.MaxLength = 35;
            m_aUserIDTextComp.Mandatory = true;

            m_aPartnerIDTextComp = AddTextComponent(Txt.Get("ContactEbicsPanel_PartnerIDLabel"));
            m_aPartnerIDTextComp.MaxLength = 35;
            m_aPartnerIDTextComp.Mandatory = true;

            if (!ModelOEM.PayCheck)
            {
                m_aAuthorisationSelector = AddSelectorComponent(Txt.Get("ContactEbicsPanel_AuthorisationSelector"));
                m_aAuthorisationSelector.Mandatory = true;
                m_aAuthorisationSelector.SetObjects(EbicsAuthorisationLevelInfo.GetAll());
                // Picking a level can tick or untick the push notification checkbox, see
                // AuthorisationSelector_SelectedIndexChanged.
                m_aAuthorisationSelector.SelectedIndexChanged += new EventHandler(AuthorisationSelector_SelectedIndexChanged);
            }

            switch (m_nSecMediaType)
            {
                // The File, smart card and memory stick media ask for a password. A wrapped key
                // needs neither a password nor a medium field.
                case EbicsSecurityMediumType.File:
                    AddContactPasswordComponent();
                    m_aKeyFileComp = AddFilePickerComponent(Txt.Get("ContactEbicsPanel_KeyFileLabel"));
                    break;

                case EbicsSecurityMediumType.SmartCard:
                    AddContactPasswordComponent();
                    m_aSmartCardTextBox = AddTextComponent(Txt.Get("ContactEbicsPanel_SmartCardLabel"));
                    // Disabled, so the user cannot edit the card identifier shown here.
                    m_aSmartCardTextBox.Enabled = false;
                    break;

                    AddContactPasswordComponent();
                    break;

                case EbicsSecurityMediumType.KeyStore:
                    break;
            }

            AddHeader(Txt.Get("ContactEbicsPanel_OnlineSubHeader"));
            m_aHostIDTextBox = AddTextComponent(Txt.Get("ContactEbicsPanel_HostLabel"));
            m_aHostIDTextBox.MaxLength = 35;
            m_aHostIDTextBox.Mandatory = true;
            // A typed host ID can fill the URL box from EbicsUtil.GetKnownHostURL, but not while
            // the form is being filled in.
            m_aHostIDTextBox.TextChanged += new EventHandler(HostIDTextBox_TextChanged);

            m_aHostURLTextBox = AddTextComponent(Txt.Get("ContactEbicsPanel_InternetLabel"));

            m_aVersionSelector = AddSelectorComponent(Txt.Get("ContactEbicsPanel_VersionLabel"));
            m_aVersionSelector.Mandatory = true;
            // Fills the items. OnFormFillIn selects by the string from
            // EbicsVersionConverter.ToString, and OnFormReadOut converts the selected string back.
            _UpdateVersionSelector();

            m_aCountrySelector = AddCountrySelectorComponent(Txt.Get("ContactEbicsPanel_CountryLabel"));
            m_aCountrySelector.Mandatory = true;
            // Only these four country codes are offered.
            m_aCountrySelector.Countries = WorldInfo.GetCountries(new string[] { "DE", "CH", "AT", "FR" });

            AddHeader(Txt.Get("ContactEbicsPanel_VopHeader"));
            AddSmallText(Txt.Get("ContactEbicsPanel_VopSupportedInfo"));
            m_aVopSupportedCheckBox = AddCheckBoxComponent(null, Txt.Get("ContactEbicsPanel_VopSupportedCheckBox"));
            // The third (null) state stands for an unknown setting, see OnFormFillIn and
            // OnFormReadOut.
            m_aVopSupportedCheckBox.ThreeState = true;

            AddHeader(Txt.Get("ContactEbicsPanel_OrderTypesHeader"));

            m_aOrderTypeStatementSelector = AddSelectorComponent(Txt.Get("ContactEbicsPanel_OrderTypeStatementLabel"));
            m_aOrderTypeStatementSelector.Mandatory = true;
            // Display texts and codes are parallel arrays. The code string is the SelectedObject
            // that read-out stores in StatementOrderType.
            m_aOrderTypeStatementSelector.SetItems(new string[] { Txt.Get("ContactEbicsPanel_C53"), Txt.Get("ContactEbicsPanel_STA"), Txt.Get("ContactEbicsPanel_Z53"), Txt.Get("ContactEbicsPanel_ZK3") },
                new string[] { "C53", "STA", "Z53", "ZK3" });
            // Each change of statement type re-evaluates whether the import checkbox may be used.
            m_aOrderTypeStatementSelector.SelectedIndexChanged += new EventHandler(OrderTypeStatementSelector_SelectedIndexChanged);

            m_aOrderTypeInterimSelector = AddSelectorComponent(Txt.Get("ContactEbicsPanel_OrderTypeInterimLabel"));
            m_aOrderTypeInterimSelector.Mandatory = false;
            // Not mandatory, so an empty choice is allowed. Read-out treats SelectedIndex -1 as
            // turning interim reports off.
            m_aOrderTypeInterimSelector.NullChoiceText = Txt.Get("ContactEbicsPanel_OrderTypeInterimNullChoice");
            m_aOrderTypeInterimSelector.SetItems(new string[] { Txt.Get("ContactEbicsPanel_C52"), Txt.Get("ContactEbicsPanel_VMK"), Txt.Get("ContactEbicsPanel_Z52"), Txt.Get("ContactEbicsPanel_ZK4") },
                new string[] { "C52", "VMK", "Z52", "ZK4" });

            m_aOrderTypeProtocolSelector = AddSelectorComponent(Txt.Get("ContactEbicsPanel_OrderTypeProtocolLabel"));
            m_aOrderTypeProtocolSelector.Mandatory = false;
            m_aOrderTypeProtocolSelector.NullChoiceText = Txt.Get("ContactEbicsPanel_OrderTypeProtocolNullChoice");
            m_aOrderTypeProtocolSelector.SetItems(new string[] { Txt.Get("ContactEbicsPanel_HAC"), Txt.Get("ContactEbicsPanel_PTK") },
                new string[] { "HAC", "PTK" });

            if (!ModelOEM.NoAcctFiles)
            {
                AddHeader(Txt.Get("ContactEbicsPanel_ImportC53asDocumentsHeader"));
                AddSmallText(Txt.Get("ContactEbicsPanel_ImportC53asDocumentsInfo"));
                m_aImportC53asDocumentsCheckBox = AddCheckBoxComponent(null, Txt.Get("ContactEbicsPanel_ImportC53asDocumentsCheckBox"));
                // Nothing is selected yet, so the object is neither "C53" nor "Z53" and the
                // checkbox starts out unchecked and disabled.
                _EnableImportC53asDocuments();
            }

            if (!ModelOEM.PayCheck && FimPingAcctsService.IsAvailable)
            {
                AddHeader(Txt.Get("ContactEbicsPanel_PushNotificationHeader"));
                AddSmallText(Txt.Get("ContactEbicsPanel_PushNotificationInfo"));
                m_aPushNotificationCheckBox = AddCheckBoxComponent(string.Empty, Txt.Get("ContactEbicsPanel_PushNotificationCheckBox"));
            }

            if (!ModelOEM.PayCheck)
            {
                AddHeader(Txt.Get("ContactEbicsPanel_ContainerSubHeader"));

                m_aContainerTypeComboBox = AddSelectorComponent(Txt.Get("ContactEbicsPanel_ContainerTypeLabel"));
                m_aContainerTypeComboBox.Mandatory = true;
                m_aContainerTypeComboBox.SetItems(OnlineContactEbicsContainerTypeConverter.GetAllDescriptions(), OnlineContactEbicsContainerTypeConverter.GetAllObjects());
                // Wired to ItemSelected rather than SelectedIndexChanged. It keeps the Srz ID box
                // and the authorisation selector in step with the container type.
                m_aContainerTypeComboBox.ItemSelected += new EventHandler(ContainerTypeComboBox_SelectedIndexChanged);

                m_aContainerSrzIDTextBox = AddTextComponent(Txt.Get("ContactEbicsPanel_ContainerSrzIDLabel"));
                m_aContainerSrzIDTextBox.Mandatory = true;
            }

            AddSyncTool();

            // Only File and memory stick media hold a password that can be changed.
            if (m_nSecMediaType == EbicsSecurityMediumType.File || m_nSecMediaType == EbicsSecurityMediumType.File)
            {
                AddChangePasswordTool();
            }

            AddInitTool();
            AddIniLetterTool();

            // Key export is offered for the KeyStore and File media.
            if (m_nSecMediaType == EbicsSecurityMediumType.KeyStore || m_nSecMediaType == EbicsSecurityMediumType.File)
            {
                AddExportKeysTool();
            }
        }

        /// <summary>
        /// Runs base.OnFormFillIn first. The cast throws InvalidCastException if aObject is not an
        /// OnlineContactEbics.
        /// </summary>
        protected override void OnFormFillIn(object aObject)
        {
            base.OnFormFillIn(aObject);
            OnlineContactEbics aContact = (OnlineContactEbics)aObject;

            m_aUserIDTextComp.Text = aContact.UserID;
            m_aPartnerIDTextComp.Text = aContact.CustomerID;

            if (m_aAuthorisationSelector != null)
            {
                _SelectAuthorisationLevel(aContact.AuthorisationLevel);
            }

            if (m_aKeyFileComp != null)
            {
                // The File and SmartCard media share SecurityMediaID, and only one of these two
                // controls exists at a time.
                m_aKeyFileComp.FilePath = aContact.SecurityMediaID;
            }

            if (m_aSmartCardTextBox != null)
            {
                m_aSmartCardTextBox.Text = aContact.SecurityMediaID;
            }

            // Version is stored as an int. It is cast to EbicsVersion and then turned into a
            // string, matching how the version items are looked up.
            m_aVersionSelector.SelectedObject = EbicsVersionConverter.ToString((EbicsVersion)aContact.Version);
            m_aCountrySelector.SelectedCountryCode = aContact.CountryCode;

            m_aHostIDTextBox.Text = aContact.HostID;
            m_aHostURLTextBox.Text = aContact.Internet;

            if (m_aVopSupportedCheckBox != null)
            {
                // Without a stored parameter the checkbox shows its indeterminate state instead of
                // false.
                if (aContact.HaveVopSupportedParameter)
                {
                    m_aVopSupportedCheckBox.Checked = aContact.VopSupported;
                }
                else
                {
                    m_aVopSupportedCheckBox.CheckedState = null;
                }
            }

            m_aOrderTypeStatementSelector.SelectedObject = aContact.StatementOrderType;

            if (aContact.InterimTransactionReports)
            {
                m_aOrderTypeInterimSelector.SelectedObject = aContact.ReportOrderType;
            }
            else
            {
                // With the flag off, index -1 clears the selector, so read-out keeps the flag off
                // unless the user picks a type.
                m_aOrderTypeInterimSelector.SelectedIndex = -1;
            }

            if (aContact.ProtocolDownloads)
            {
                m_aOrderTypeProtocolSelector.SelectedObject = aContact.ProtocolOrderType;
            }
            else
            {
                m_aOrderTypeProtocolSelector.SelectedIndex = -1;
            }

            if (m_aImportC53asDocumentsCheckBox != null)
            {
                m_aImportC53asDocumentsCheckBox.Checked = aContact.ImportC53asDocuments;
            }

            if (m_aPushNotificationCheckBox != null)
            {
                m_aPushNotificationCheckBox.Checked = aContact.PushNotifications;
            }

            if (m_aContainerTypeComboBox != null)
            {
                m_aContainerTypeComboBox.SelectedObject = aContact.ContainerType;
            }

            if (m_aContainerSrzIDTextBox != null)
            {
                m_aContainerSrzIDTextBox.Text = aContact.ServiceCenterId;
            }

            // Passing false only sets whether the Srz ID box is enabled. The level just filled
            // into the authorisation selector is not replaced with Transport or Null.
            _EnableServiceCenter(false);
        }

        /// <summary>
        /// Writes controls back to the contact between BeginUpdate and EndUpdate on its
        /// EbicsContact, with base.OnFormReadOut inside that bracket.
        /// </summary>
        protected override void OnFormReadOut(object aObject)
        {
            OnlineContactEbics aContact = (OnlineContactEbics)aObject;
            EbicsContact aEbicsContact = aContact.EbicsContact;
            aEbicsContact.BeginUpdate();

            aContact.UserID = m_aUserIDTextComp.Text;
            aContact.CustomerID = m_aPartnerIDTextComp.Text;

            if (m_aAuthorisationSelector != null)
            {
                EbicsAuthorisationLevelInfo aAuthLevel = (EbicsAuthorisationLevelInfo)m_aAuthorisationSelector.SelectedObject;
                // With no level selected, the stored authorisation level stays unchanged.
                if (aAuthLevel != null)
                {
                    aContact.AuthorisationLevel = aAuthLevel.AuthorisationLevel;
                }
            }

            if (m_aKeyFileComp != null)
            {
                // Only an enabled picker is read; otherwise SecurityMediaID keeps its stored
                // value.
                if (m_aKeyFileComp.Enabled)
                {
                    aContact.SecurityMediaID = m_aKeyFileComp.FilePath;
                }
            }

            aContact.HostID = m_aHostIDTextBox.Text;
            aContact.Internet = m_aHostURLTextBox.Text;

            // Only an enabled selector is read; otherwise the stored Version stays as it is.
            if (m_aVersionSelector.Enabled)
            {
                aContact.Version = (int)EbicsVersionConverter.FromString((string)m_aVersionSelector.SelectedObject);
            }

            aContact.CountryCode = m_aCountrySelector.SelectedCountryCode;

            if (m_aVopSupportedCheckBox != null)
            {
                // A null state clears the stored parameter, so a contact without one still has
                // none after fill-in and read-out.
                if (m_aVopSupportedCheckBox.CheckedState != null)
                {
                    aContact.VopSupported = m_aVopSupportedCheckBox.CheckedState.Value;
                }
                else
                {
                    aContact.ClearVopSupportedParameter();
                }
            }

            aContact.StatementOrderType = (string)m_aOrderTypeStatementSelector.SelectedObject;

            // A selection sets the flag and the order type. No selection sets the flag to false
            // and leaves the stored ReportOrderType as it was.
            if (m_aOrderTypeInterimSelector.SelectedIndex >= 0)
            {
                aContact.InterimTransactionReports = true;
                aContact.ReportOrderType = (string)m_aOrderTypeInterimSelector.SelectedObject;
            }
            else
            {
                aContact.InterimTransactionReports = false;
            }

            if (m_aOrderTypeProtocolSelector.SelectedIndex >= 0)
            {
                aContact.ProtocolDownloads = true;
                aContact.ProtocolOrderType = (string)m_aOrderTypeProtocolSelector.SelectedObject;
            }
            else
            {
                aContact.ProtocolDownloads = false;
            }

            if (m_aImportC53asDocumentsCheckBox != null)
            {
                // A disabled checkbox writes false even when it is ticked. For example, with
                // statement type STA the result is false.
                aContact.ImportC53asDocuments = m_aImportC53asDocumentsCheckBox.Enabled && m_aImportC53asDocumentsCheckBox.Checked;
            }
            else
            {
                aContact.ImportC53asDocuments = false;
            }

            // Without a push checkbox the setting is always stored as false.
            aContact.PushNotifications = m_aPushNotificationCheckBox != null ? m_aPushNotificationCheckBox.Checked : false;

            OnlineContactEbicsContainerType nCntType = _GetContainerType();
            aContact.ContainerType = nCntType;
            // The Srz ID is stored only for ServiceCenter. For example, with Plain selected and
            // text left in the disabled box, null is stored.
            aContact.ServiceCenterId = nCntType == OnlineContactEbicsContainerType.ServiceCenter ? m_aContainerSrzIDTextBox?.Text : null;
            base.OnFormReadOut(aObject);
            aEbicsContact.EndUpdate();
        }

        /// <summary>
        /// Returns the first error message found, in the order base, host URL, key file, Srz ID.
        /// When every check passes it returns the base result unchanged.
        /// </summary>
        protected override string OnFormValidate(object aObject)
        {
            string sError = base.OnFormValidate(aObject);
            if (!String.IsNullOrEmpty(sError))
            {
                return sError;
            }

            if (!EbicsUtil.IsValidHostURL(m_aHostURLTextBox.Text))
            {
                return Txt.Get("ContactEbicsPanel_InvalidHostURL");
            }

            // Only the File medium creates the key-file picker, so the check is limited to it.
            if (m_nSecMediaType == EbicsSecurityMediumType.File)
            {
                // Requires a non-null FilePath, because IndexOfAny is called on it directly.
                if (!_ValidateKeyFileName(m_aKeyFileComp.FilePath))
                {
                    return Txt.Get("ContactEbicsPanel_InvalidKeyFileName");
                }
            }

            if (m_aContainerSrzIDTextBox != null)
            {
                // The trimmed value must be non-null and at most 35 characters, but only with
                // ServiceCenter selected. For example, a 36-character ID fails, while any ID
                // passes with Plain.
                string sSrzID = Model.Trim(m_aContainerSrzIDTextBox.Text);
                if (_GetContainerType() == OnlineContactEbicsContainerType.ServiceCenter)
                {
                    if (sSrzID == null || sSrzID.Length > 35)
                    {
                        return Txt.Get("ContactEbicsPanel_InvalidSrzID");
                    }
                }
            }

            return sError;
        }

        /// <summary>
        /// Does nothing while filling in, so a loaded contact keeps its stored URL. An unknown host
        /// (empty result) leaves the URL box alone, while a known host overwrites whatever the user
        /// typed.
        /// </summary>
        private void HostIDTextBox_TextChanged(object sender, EventArgs e)
        {
            if (!FormFillingIn)
            {
                string sHostID = m_aHostIDTextBox.Text;
                if (!String.IsNullOrEmpty(sHostID))
                {
                    string sHostURL = EbicsUtil.GetKnownHostURL(sHostID);
                    if (!String.IsNullOrEmpty(sHostURL))
                    {
                        m_aHostURLTextBox.Text = sHostURL;
                    }
                }
            }
        }

        /// <summary>
        /// Acts only when the push checkbox exists and a level is selected. PartialSignerA,
        /// PartialSignerB and Transport tick it, SingleSigner unticks it, and any other level
        /// leaves it as it is.
        /// </summary>
        private void AuthorisationSelector_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!FormFillingIn)
            {
                if (m_aPushNotificationCheckBox != null)
                {
                    EbicsAuthorisationLevelInfo aAuthLevel = (EbicsAuthorisationLevelInfo)m_aAuthorisationSelector.SelectedObject;
                    if (aAuthLevel != null)
                    {
                        switch (aAuthLevel.AuthorisationLevel)
                        {
                            case EbicsAuthorisationLevel.PartialSignerA:
                            case EbicsAuthorisationLevel.PartialSignerB:
                            case EbicsAuthorisationLevel.Transport:
                                m_aPushNotificationCheckBox.Checked = true;
                                break;

                            case EbicsAuthorisationLevel.SingleSigner:
                                m_aPushNotificationCheckBox.Checked = false;
                                break;
                        }
                    }
                }
            }
        }

        private void OrderTypeStatementSelector_SelectedIndexChanged(object sender, EventArgs e)
        {
            _EnableImportC53asDocuments();
        }

        /// <summary>
        /// During fill-in only the Srz ID box's enabled state changes. A user change also locks or
        /// releases the authorisation selector.
        /// </summary>
        private void ContainerTypeComboBox_SelectedIndexChanged(object sender, EventArgs e) 
        {
            _EnableServiceCenter(!FormFillingIn);
        }

        /// <summary>
        /// Fails only when the path contains a character from Path.GetInvalidPathChars. It does not
        /// check whether the file exists.
        /// </summary>
        private static bool _ValidateKeyFileName(string sKeyFileName)
        {
            char[] rgInvalidFileNameChars = Path.GetInvalidPathChars();
            if (sKeyFileName.IndexOfAny(rgInvalidFileNameChars) >= 0)
            {
                return false;
            }

            return true;
        }

        private OnlineContactEbicsContainerType _GetContainerType() 
        {
            // PayCheck builds have no container controls, which counts as Plain.
            if (m_aContainerTypeComboBox == null) 
            {
                return OnlineContactEbicsContainerType.Plain;
            }

            // Requires a selected item, because unboxing a null SelectedObject to the enum throws
            // NullReferenceException.
            return (OnlineContactEbicsContainerType)m_aContainerTypeComboBox.SelectedObject;
        }

        /// <summary>
        /// ServiceCenter enables the Srz ID box; with the flag set it also disables the
        /// authorisation selector and forces Transport. Any other type disables the box; with the
        /// flag it re-enables the selector and selects the Null level. Without the box, as in
        /// PayCheck builds, nothing happens.
        /// </summary>
        private void _EnableServiceCenter(bool fUpdateAuthorisationSelector) 
        {
            if (m_aContainerSrzIDTextBox != null) 
            {
                if (_GetContainerType() == OnlineContactEbicsContainerType.ServiceCenter) 
                {
                    m_aContainerSrzIDTextBox.Enabled = true;
                    if (fUpdateAuthorisationSelector && m_aAuthorisationSelector != null) 
                    {
                        m_aAuthorisationSelector.Enabled = false;
                        _SelectAuthorisationLevel(EbicsAuthorisationLevel.Transport);
                    }
                } 
                else 
                {
                    m_aContainerSrzIDTextBox.Enabled = false;
                    if (fUpdateAuthorisationSelector && m_aAuthorisationSelector != null) 
                    {
                        m_aAuthorisationSelector.Enabled = true;
                        _SelectAuthorisationLevel(EbicsAuthorisationLevel.Null);
                    }
                }
            }
        }

        /// <summary>
        /// Linear search through the selector items by AuthorisationLevel, selecting the first
        /// match. With no match the current selection stays. The caller must make sure
        /// m_aAuthorisationSelector is not null.
        /// </summary>
        private void _SelectAuthorisationLevel(EbicsAuthorisationLevel nAuthorisationLevel)
        {
            foreach (IFormSelectorItem aItem in m_aAuthorisationSelector.Items)
            {
                if (((EbicsAuthorisationLevelInfo)aItem.Object).AuthorisationLevel == nAuthorisationLevel)
                {
                    m_aAuthorisationSelector.SelectedItem = aItem;
                    return;
                }
            }
        }

        /// <summary>
        /// Builds one item per version in the order GetAllVersions returns them, then replaces the
        /// selector's items in one call.
        /// </summary>
        private void _UpdateVersionSelector()
        {
            List<IFormSelectorItem> aSelectorItems = new List<IFormSelectorItem>();

            foreach (EbicsVersion nEbicsVersion in EbicsVersionConverter.GetAllVersions())
            {
                aSelectorItems.Add(_CreateVersionItem(nEbicsVersion));
            }

            m_aVersionSelector.SetItems(aSelectorItems);
        }

        /// <summary>
        /// Each item carries the version's converter string and its description, aligned left and
        /// vertically centred.
        /// </summary>
        private static FormSelectorItem _CreateVersionItem(EbicsVersion nVersion)
        {
            return new FormSelectorItem(
                EbicsVersionConverter.ToString(nVersion),
                EbicsVersionConverter.GetDescription(nVersion),
                null,
                null,
                null,
                FormSelectorItemFlags.AlignLeft | FormSelectorItemFlags.VAlignMiddle);
        }

        /// <summary>
        /// Does nothing when the checkbox is absent. C53 or Z53 enables it; anything else,
        /// including no selection, unchecks it before disabling it, so read-out stores false.
        /// </summary>
        private void _EnableImportC53asDocuments()
        {
            if (m_aImportC53asDocumentsCheckBox == null)
            {
                return;
            }

            string sOrderTypeC5x = (string)m_aOrderTypeStatementSelector.SelectedObject;
            if (sOrderTypeC5x == "C53" || sOrderTypeC5x == "Z53")
            {
                m_aImportC53asDocumentsCheckBox.Enabled = true;
            }
            else
            {
                m_aImportC53asDocumentsCheckBox.Checked = false;
                m_aImportC53asDocumentsCheckBox.Enabled = false;
            }
        }
    }
}
