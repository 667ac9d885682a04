using System;
using System.IO;
using System.Collections.Generic;
using Galvira.Forms;
using Galvira.FinModel;
using Galvira.FinModelClient;
using Galvira.EBICS;

#if FULLPLUS
using Galvira.FinTS.Core;
using Galvira.FinBanks;
#endif

#if EBICS && FULLPLUS
using Galvira.SmartCard;
#endif

namespace Galvira.BankingForms
{
    /// <summary>
	/// A <see cref="BankingPanel"/> to display EBICS online contacts.
	/// </summary>
	internal sealed class ContactEbicsPanel : ContactPanel
	{
        // A panel to display an EBICS online contact.

        private readonly EbicsSecurityMediumType m_nSecMediaType;

        private FormTextComponent m_aUserIDTextComp;
        private FormTextComponent m_aPartnerIDTextComp;
        private FormSelectorComponent m_aAuthorisationSelector;

        private FormSelectorComponent m_aVersionSelector;
        private FormTextComponent m_aHostIDTextBox;
        private FormTextComponent m_aInternetTextBox;

        // security medium location
        private FormFilePickerComponent m_aKeyFileComp;
        private FormTextComponent m_aSmartCardTextBox;

        // Supported Order Types
        private FormSelectorComponent m_aOrderTypeSepaRemittSelector;
        private FormSelectorComponent m_aOrderTypeSepaInstPaymtSelector;
        private FormSelectorComponent m_aOrderTypeStatementSelector;
        private FormSelectorComponent m_aOrderTypeInterimSelector;
        private FormSelectorComponent m_aOrderTypeProtocolSelector;
        private FormCheckBoxComponent m_aImportC53asDocumentsCheckBox;
        private FormCheckBoxComponent m_aPushNotificationCheckBox;

        private FormSelectorComponent m_aContainerTypeComboBox;
        private FormTextComponent m_aContainerSrzIDTextBox;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="aModel">The <see cref="Model"/> that this panel belongs to.</param>
        /// <param name="nSecMediaType">The security medium.</param>
        /// <param name="aParentBankingFormHost">The <see cref="BankingForm"/> object
        /// that this BankingPanel resides in.</param>
        public ContactEbicsPanel(Model aModel, EbicsSecurityMediumType nSecMediaType, IBankingFormHost aParentBankingFormHost) :
                                base(aModel, aParentBankingFormHost)
        {
            m_nSecMediaType = nSecMediaType;
        }

        /// <summary>
        /// Callback method for <see cref="FormObject"/> initialisation.
        /// </summary>
        protected override void OnFormCreate()
        {
            AddContactNameComponent();

            AddHeader(Txt.Get("ContactEbicsPanel_UserSubHeader"));

            m_aUserIDTextComp = AddTextComponent(Txt.Get("ContactEbicsPanel_UserIDLabel"), 
                                                 FormTextInputMode.Plain, 
                                                 FormAccessory.None);
            m_aUserIDTextComp.MaxLength = 35;
            m_aUserIDTextComp.Mandatory = true;

            m_aPartnerIDTextComp = AddTextComponent(Txt.Get("ContactEbicsPanel_PartnerIDLabel"),
                                                 FormTextInputMode.Plain,
                                                 FormAccessory.None);
            m_aPartnerIDTextComp.MaxLength = 35;
            m_aPartnerIDTextComp.Mandatory = true;

            if (!ModelOEM.PayCheck)
            {
                m_aAuthorisationSelector = AddSelectorComponent(Txt.Get("ContactEbicsPanel_AuthorisationSelector"));
                m_aAuthorisationSelector.Mandatory = true;
                m_aAuthorisationSelector.SetObjects(EbicsAuthorisationLevelInfo.GetAll());
                m_aAuthorisationSelector.SelectedIndexChanged += AuthorisationSelector_SelectedIndexChanged;
            }

            if (m_nSecMediaType != EbicsSecurityMediumType.Bank)
            {
                AddContactPasswordComponent();
            }

            AddHeader(Txt.Get("ContactEbicsPanel_OnlineSubHeader"));
            
            m_aVersionSelector = AddSelectorComponent(Txt.Get("ContactEbicsPanel_VersionLabel"));
            m_aVersionSelector.Mandatory = true;
            _UpdateVersionSelector();

            m_aHostIDTextBox = AddTextComponent(Txt.Get("ContactEbicsPanel_HostLabel"), 
                                                FormTextInputMode.Plain, 
                                                FormAccessory.None);
            m_aHostIDTextBox.MaxLength = 35;
            m_aHostIDTextBox.Mandatory = true;
            m_aHostIDTextBox.TextChanged += HostIDTextBox_TextChanged;

            m_aInternetTextBox = AddTextComponent(Txt.Get("ContactEbicsPanel_InternetLabel"), 
                                                  FormTextInputMode.Plain, 
                                                  FormAccessory.None);
            
            m_aKeyFileComp = AddFilePickerComponent(Txt.Get("ContactEbicsPanel_KeyFileLabel"));

            m_aSmartCardTextBox = AddTextComponent(Txt.Get("ContactEbicsPanel_SmartCardLabel"),
                                                   FormTextInputMode.Plain, 
                                                   FormAccessory.None);
            m_aSmartCardTextBox.Enabled = false;

            AddHeader(Txt.Get("ContactEbicsPanel_OrderTypesHeader"));

            if (!ModelOEM.PayCheck && !ModelOEM.NoOrders)
            {
                m_aOrderTypeSepaRemittSelector = AddSelectorComponent(Txt.Get("ContactEbicsPanel_OrderTypeSepaRemittLabel"));
                m_aOrderTypeSepaRemittSelector.Mandatory = true;
                m_aOrderTypeSepaRemittSelector.SetItems(new string[] { Txt.Get("ContactEbicsPanel_CCT"),
                                                                       Txt.Get("ContactEbicsPanel_XE2") },
                                                        new string[] { "CCT", "XE2" });

                m_aOrderTypeSepaInstPaymtSelector = AddSelectorComponent(Txt.Get("ContactEbicsPanel_OrderTypeSepaInstPaymtLabel"));
                m_aOrderTypeSepaInstPaymtSelector.Mandatory = true;
                m_aOrderTypeSepaInstPaymtSelector.SetItems(new string[] { Txt.Get("ContactEbicsPanel_CIP"),
                                                                          Txt.Get("ContactEbicsPanel_XIP") },
                                                           new string[] { "CIP", "XIP" });
            }

            m_aOrderTypeStatementSelector = AddSelectorComponent(Txt.Get("ContactEbicsPanel_OrderTypeStatementLabel"));
            m_aOrderTypeStatementSelector.Mandatory = true;
            m_aOrderTypeStatementSelector.SetItems(new string[] { Txt.Get("ContactEbicsPanel_C53"),
                                                                  Txt.Get("ContactEbicsPanel_STA"),
                                                                  Txt.Get("ContactEbicsPanel_Z53"),
                                                                  Txt.Get("ContactEbicsPanel_ZK3") },
                                                   new string[] { "C53", "STA", "Z53", "ZK3" });
            m_aOrderTypeStatementSelector.SelectedIndexChanged += OrderTypeStatementSelector_SelectedIndexChanged;

            m_aOrderTypeInterimSelector = AddSelectorComponent(Txt.Get("ContactEbicsPanel_OrderTypeInterimLabel"));
            m_aOrderTypeInterimSelector.Mandatory = false;
            m_aOrderTypeInterimSelector.NullChoiceText = Txt.Get("ContactEbicsPanel_OrderTypeInterimNullChoice");
            m_aOrderTypeInterimSelector.SetItems(new string[] { Txt.Get("ContactEbicsPanel_C52"),
                                                                Txt.Get("ContactEbicsPanel_VMK"),
                                                                Txt.Get("ContactEbicsPanel_Z52"),
                                                                Txt.Get("ContactEbicsPanel_ZK4") },
                                                 new string[] { "C52", "VMK", "Z52", "ZK4" });

            m_aOrderTypeProtocolSelector = AddSelectorComponent(Txt.Get("ContactEbicsPanel_OrderTypeProtocolLabel"));
            m_aOrderTypeProtocolSelector.Mandatory = false;
            m_aOrderTypeProtocolSelector.NullChoiceText = Txt.Get("ContactEbicsPanel_OrderTypeProtocolNullChoice");
            m_aOrderTypeProtocolSelector.SetItems(new string[] { Txt.Get("ContactEbicsPanel_HAC"), 
                                                                 Txt.Get("ContactEbicsPanel_PTK") },
                                                  new string[] { "HAC", "PTK" });

            if (!ModelOEM.NoAcctFiles)
            {
                AddHeader(Txt.Get("ContactEbicsPanel_ImportC53asDocumentsHeader"));

                AddSmallText(Txt.Get("ContactEbicsPanel_ImportC53asDocumentsInfo"));

                m_aImportC53asDocumentsCheckBox = AddCheckBoxComponent(null, Txt.Get("ContactEbicsPanel_ImportC53asDocumentsCheckBox"));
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
                m_aContainerTypeComboBox.SetItems(OnlineContactEbicsContainerTypeConverter.GetAllDescriptions(),
                                                  OnlineContactEbicsContainerTypeConverter.GetAllObjects());
                m_aContainerTypeComboBox.ItemSelected += ContainerTypeComboBox_SelectedIndexChanged;

                m_aContainerSrzIDTextBox = AddTextComponent(Txt.Get("ContactEbicsPanel_ContainerSrzIDLabel"),
                                                            FormTextInputMode.Plain,
                                                            FormAccessory.None);
                m_aContainerSrzIDTextBox.Mandatory = true;
            }

            AddSyncTool();

            if (m_nSecMediaType == EbicsSecurityMediumType.File ||
                m_nSecMediaType == EbicsSecurityMediumType.Keychain)
            {
                AddChangePasswordTool();
            }

            AddInitTool();
            AddIniLetterTool();

            if (m_nSecMediaType == EbicsSecurityMediumType.Bank ||
                m_nSecMediaType == EbicsSecurityMediumType.Keychain)
            {
                AddExportKeysTool();
            }
        }

        protected override void OnFormFillIn(object aObject)
        {
            base.OnFormFillIn(aObject);

            OnlineContactEbics aOnlineContactEbics = (OnlineContactEbics)aObject;

            m_aUserIDTextComp.Text = aOnlineContactEbics.UserID;
            m_aPartnerIDTextComp.Text = aOnlineContactEbics.CustomerID;

            if (m_aAuthorisationSelector != null)
            {
                _SelectAuthorisationLevel(aOnlineContactEbics.AuthorisationLevel);
            }

            m_aVersionSelector.SelectedObject = EbicsVersionConverter.ToString((EbicsVersion)aOnlineContactEbics.Version);

            m_aHostIDTextBox.Text = aOnlineContactEbics.HostID;
            m_aInternetTextBox.Text = aOnlineContactEbics.Internet;

            switch (m_nSecMediaType)
            {
                case EbicsSecurityMediumType.File:
                    m_aKeyFileComp.FilePath = aOnlineContactEbics.SecurityMediaID;

                    m_aKeyFileComp.Visible = true;
                    m_aSmartCardTextBox.Visible = false;
                    break;

                case EbicsSecurityMediumType.SmartCard:
                    m_aKeyFileComp.Visible = false;

                    m_aSmartCardTextBox.Text = aOnlineContactEbics.SecurityMediaID;
                    m_aSmartCardTextBox.Visible = true;
                    break;

                default:
                    m_aKeyFileComp.Visible = false;
                    m_aSmartCardTextBox.Visible = false;
                    break;
            }

            if (m_aOrderTypeSepaRemittSelector != null)
            {
                m_aOrderTypeSepaRemittSelector.SelectedObject = aOnlineContactEbics.SepaRemittOrderType;
            }

            if (m_aOrderTypeSepaInstPaymtSelector != null)
            {
                m_aOrderTypeSepaInstPaymtSelector.SelectedObject = aOnlineContactEbics.SepaInstPaymtOrderType;
            }

            m_aOrderTypeStatementSelector.SelectedObject = aOnlineContactEbics.StatementOrderType;

            if (aOnlineContactEbics.InterimTransactionReports == true)
            {
                m_aOrderTypeInterimSelector.SelectedObject = aOnlineContactEbics.ReportOrderType;
            }
            else
            {
                m_aOrderTypeInterimSelector.SelectedIndex = -1;
            }

            if (aOnlineContactEbics.ProtocolDownloads == true)
            {
                m_aOrderTypeProtocolSelector.SelectedObject = aOnlineContactEbics.ProtocolOrderType;
            }
            else
            {
                m_aOrderTypeProtocolSelector.SelectedIndex = -1;
            }

            if (m_aImportC53asDocumentsCheckBox != null)
            {
                m_aImportC53asDocumentsCheckBox.Checked = aOnlineContactEbics.ImportC53asDocuments;
            }

            if (m_aPushNotificationCheckBox != null)
            {
                m_aPushNotificationCheckBox.Checked = aOnlineContactEbics.PushNotifications;
            }

            if (m_aContainerTypeComboBox != null)
            {
                m_aContainerTypeComboBox.SelectedObject = aOnlineContactEbics.ContainerType;
            }

            if (m_aContainerSrzIDTextBox != null)
            {
                m_aContainerSrzIDTextBox.Text = aOnlineContactEbics.ServiceCenterId;
            }

            _EnableServiceCenter(false);
        }

        protected override void OnFormReadOut(object aObject)
        {
            OnlineContactEbics aOnlineContactEbics = (OnlineContactEbics)aObject;
            EbicsContact aEbicsContact = aOnlineContactEbics.EbicsContact;

            // update the "in-memory" copy of the online contact
            aEbicsContact.BeginUpdate();

            aOnlineContactEbics.UserID = m_aUserIDTextComp.Text;
            aOnlineContactEbics.CustomerID = m_aPartnerIDTextComp.Text;

            if (m_aAuthorisationSelector != null)
            {
                EbicsAuthorisationLevelInfo aAuthorisationInfo = (EbicsAuthorisationLevelInfo) m_aAuthorisationSelector.SelectedObject;
                if (aAuthorisationInfo != null)
                {
                    aOnlineContactEbics.AuthorisationLevel = aAuthorisationInfo.AuthorisationLevel;
                }
            }

            if (m_aVersionSelector.Enabled == true)
            {
                aOnlineContactEbics.Version = (int)EbicsVersionConverter.FromString((string)m_aVersionSelector.SelectedObject);
            }
            aOnlineContactEbics.HostID = m_aHostIDTextBox.Text;
            aOnlineContactEbics.Internet = m_aInternetTextBox.Text;

            if (m_nSecMediaType == EbicsSecurityMediumType.File)
            {
                aOnlineContactEbics.SecurityMediaID = m_aKeyFileComp.FilePath;
            }

            if (m_aOrderTypeSepaRemittSelector != null)
            {
                aOnlineContactEbics.SepaRemittOrderType = (string)m_aOrderTypeSepaRemittSelector.SelectedObject;
            }

            if (m_aOrderTypeSepaInstPaymtSelector != null)
            {
                aOnlineContactEbics.SepaInstPaymtOrderType = (string)m_aOrderTypeSepaInstPaymtSelector.SelectedObject;
            }

            aOnlineContactEbics.StatementOrderType = (string) m_aOrderTypeStatementSelector.SelectedObject;

            if (m_aOrderTypeInterimSelector.SelectedIndex >= 0)
            {
                aOnlineContactEbics.InterimTransactionReports = true;
                aOnlineContactEbics.ReportOrderType = (string)m_aOrderTypeInterimSelector.SelectedObject;
            }
            else
            {
                aOnlineContactEbics.InterimTransactionReports = false;
            }

            if (m_aOrderTypeProtocolSelector.SelectedIndex >= 0)
            {
                aOnlineContactEbics.ProtocolDownloads = true;
                aOnlineContactEbics.ProtocolOrderType = (string)m_aOrderTypeProtocolSelector.SelectedObject;
            }
            else
            {
                aOnlineContactEbics.ProtocolDownloads = false;
            }

            if (m_aImportC53asDocumentsCheckBox != null)
            {
                aOnlineContactEbics.ImportC53asDocuments = m_aImportC53asDocumentsCheckBox.Enabled && m_aImportC53asDocumentsCheckBox.Checked;
            }
            else
            {
                aOnlineContactEbics.ImportC53asDocuments = false;
            }

            aOnlineContactEbics.PushNotifications =
                (m_aPushNotificationCheckBox != null) ? m_aPushNotificationCheckBox.Checked : false;

            OnlineContactEbicsContainerType nConainerType = _GetContainerType();
            aOnlineContactEbics.ContainerType = nConainerType;
            aOnlineContactEbics.ServiceCenterId = (nConainerType == OnlineContactEbicsContainerType.HybridContainer) ? m_aContainerSrzIDTextBox?.Text : null;

            base.OnFormReadOut(aObject);

            // flush out the changes
            aEbicsContact.EndUpdate();
		}

        /// <summary>
        /// Callback method for content validation before a dialog's changes are applied.
        /// </summary>
        /// <param name="aObject">The <see cref="object"/> that was passed into <see cref="BaseForm{T}.FillIn"/>.</param>
        /// <returns>If the content is valid, null or empty string, if the content is
        /// invalid a string which contains the error description.</returns>
        protected override string OnFormValidate(object aObject)
        {
            string sValidateResult = base.OnFormValidate(aObject);

            if (!String.IsNullOrEmpty(sValidateResult))
            {
                return sValidateResult;
            }

            if (EbicsUtil.IsValidHostURL(m_aInternetTextBox.Text) == false)
            {
                return Txt.Get("ContactEbicsPanel_InvalidHostURL");
            }

            // this constraint we can enforce here because the key file is
            // always in a writable folder, while the privatekeys.file ist not!
            if ((m_nSecMediaType == EbicsSecurityMediumType.File) &&
                (_ValidateKeyFileName(m_aKeyFileComp.FilePath) == false))
            {
                return Txt.Get("ContactEbicsPanel_InvalidKeyFileName");
            }

            if (m_aContainerSrzIDTextBox != null)
            {
                string sSrzID = Model.Trim(m_aContainerSrzIDTextBox.Text);

                if (_GetContainerType() == OnlineContactEbicsContainerType.HybridContainer &&                    
                    (sSrzID == null || sSrzID.Length > 35))

                {
                    return Txt.Get("ContactEbicsPanel_InvalidSrzID");
                }
            }

            // if no error description, the validation was successful
            return sValidateResult;
        }

        private void HostIDTextBox_TextChanged(object sender, EventArgs eventArgs)
        {
            if (FormFillingIn == false)
            {
                string sHostID = m_aHostIDTextBox.Text;

                if (string.IsNullOrEmpty(sHostID) == false)
                {
                    string sInternet = EbicsUtil.GetKnownHostURL(sHostID);

                    if (!string.IsNullOrEmpty(sInternet))
                    {
                        m_aInternetTextBox.Text = sInternet;
                    }
                }
            }
        }

        private void AuthorisationSelector_SelectedIndexChanged(object sender, EventArgs eventArgs)
        {
            if (FormFillingIn == false && m_aPushNotificationCheckBox != null)
            {
                // signing levels A, B and T switch push notifications on,
                // level E switches them off

                EbicsAuthorisationLevelInfo aAuthorisationInfo = (EbicsAuthorisationLevelInfo)m_aAuthorisationSelector.SelectedObject;
                if (aAuthorisationInfo != null)
                {
                    EbicsAuthorisationLevel nAuthLevel = aAuthorisationInfo.AuthorisationLevel;
                    if (nAuthLevel == EbicsAuthorisationLevel.Level_A ||
                        nAuthLevel == EbicsAuthorisationLevel.Level_B ||
                        nAuthLevel == EbicsAuthorisationLevel.Level_T)
                    {
                        m_aPushNotificationCheckBox.Checked = true;
                    }
                    else if (nAuthLevel == EbicsAuthorisationLevel.Level_E)
                    {
                        m_aPushNotificationCheckBox.Checked = false;
                    }
                }
            }
        }

        private void OrderTypeStatementSelector_SelectedIndexChanged(object sender, EventArgs eventArgs)
        {
            _EnableImportC53asDocuments();
        }

        private void ContainerTypeComboBox_SelectedIndexChanged(object sender, EventArgs eventArgs)
        {
            _EnableServiceCenter(FormFillingIn == false);
        }

        /// <summary>
        /// Check for a valid EBICS client key file name.
        /// </summary>
        /// <param name="sKeyFileName">Name of new EBICS client key file.</param>
        /// <returns>False, if the name contains an invalid path character, true otherwise.</returns>
        private static bool _ValidateKeyFileName(string sKeyFileName)
        {
            Char[] anInvalidPathChars = Path.GetInvalidPathChars();

            if (sKeyFileName.IndexOfAny(anInvalidPathChars) != -1)
            {
                // invalid path character found
                return false;
            }

            // no invalid path character found
            return true;
        }

        private OnlineContactEbicsContainerType _GetContainerType()
        {
            if (m_aContainerTypeComboBox == null)
            {
                // because the container attributes are invisible to the user unter certain circumstances
                return OnlineContactEbicsContainerType.None; 
            }

            return (OnlineContactEbicsContainerType)m_aContainerTypeComboBox.SelectedObject;
        }

        private void _EnableServiceCenter(bool fUpdateAuthorisationSelector)
        {
            if (m_aContainerSrzIDTextBox != null)
            {
                if (_GetContainerType() == OnlineContactEbicsContainerType.HybridContainer)
                {
                    m_aContainerSrzIDTextBox.Enabled = true;

                    if (fUpdateAuthorisationSelector && m_aAuthorisationSelector != null)
                    {
                        m_aAuthorisationSelector.Enabled = false;
                        _SelectAuthorisationLevel(EbicsAuthorisationLevel.Level_T);
                    }
                }

                else
                {
                    m_aContainerSrzIDTextBox.Enabled = false;

                    if (fUpdateAuthorisationSelector && m_aAuthorisationSelector != null)
                    {
                        m_aAuthorisationSelector.Enabled = true;
                        _SelectAuthorisationLevel(EbicsAuthorisationLevel.None);

                    }
                }
            }
        }

        private void _SelectAuthorisationLevel(EbicsAuthorisationLevel nAuthorisationLevel)
        {
            foreach (IFormSelectorItem aFormSelectorItem in m_aAuthorisationSelector.Items)
            {
                EbicsAuthorisationLevelInfo aAuthorisationInfo = (EbicsAuthorisationLevelInfo)aFormSelectorItem.Object;
                if (aAuthorisationInfo.AuthorisationLevel == nAuthorisationLevel)
                {
                    m_aAuthorisationSelector.SelectedItem = aFormSelectorItem;
                    break;
                }
            }
        }

        private void _UpdateVersionSelector()
        {
            List<IFormSelectorItem> aObjectList = new List<IFormSelectorItem>();

            foreach (EbicsVersion nVersion in EbicsVersionConverter.GetAllVersions())
            {
                aObjectList.Add(_CreateVersionItem(nVersion));
            }

            m_aVersionSelector.SetItems(aObjectList);
        }

        private static FormSelectorItem _CreateVersionItem(EbicsVersion nVersion)
        {
            // Create selector item for version
            return new FormSelectorItem(EbicsVersionConverter.ToString(nVersion),
                                        EbicsVersionConverter.GetDescription(nVersion),
                                        null, null, null,
                                        FormSelectorItemFlags.Default | FormSelectorItemFlags.ShowObject);
        }

        private void _EnableImportC53asDocuments()
        {
            if (m_aImportC53asDocumentsCheckBox == null)
            {
                return;
            }

            string sOrderType = (string)m_aOrderTypeStatementSelector.SelectedObject;
            if (sOrderType == "C53" || sOrderType == "Z53")
            {
                m_aImportC53asDocumentsCheckBox.Enabled = true;
            }
            else
            {
                m_aImportC53asDocumentsCheckBox.Checked = false;
                m_aImportC53asDocumentsCheckBox.Enabled = false;
            }
        }

    } // class ContactEbicsPanel

} //namespace
