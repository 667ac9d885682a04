/*
 * Edits the global SOCKS proxy settings held by OnlineContactFinTSProxySettings.Singleton: an
 * enable switch, server address, port, user name and password. Fill-in copies the singleton into
 * the fields. Validation checks address and port only while their fields are enabled. Read-out
 * writes every field back and then applies the proxy through EstablishProxy. The enable check box
 * decides whether the four input fields can be edited.
 */
using System;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.AppBase;
using System.Net;

namespace Galvira.BankingForms
{
    public class SettingsSocksProxyPanel : BankingPanelImpl
    {
        FormCheckBoxComponent       m_aSocksEnableCheckBox;
        FormTextComponent           m_aSocksAddressTextBox;
        FormTextComponent           m_aSocksPortTextBox;
        FormTextComponent           m_aSocksUserTextBox;
        FormPasswordComponent       m_aSocksPasswordTextBox;

        #region Create/Destroy

        public SettingsSocksProxyPanel(Model aModel)
         : base(aModel)
        {
            FormIconName = "PrefsProxy";
            FormTitle = Txt.Get("SettingsSocksProxyPanel_Title");
        }

        #endregion //Create/Destroy

        #region Implementation

        protected override void OnFormCreate()
        {
            // Header
            AddHeader(Txt.Get("SettingsSocksProxyPanel_SocksHeader"));

            // Description
            AddSmallText(Txt.Get("SettingsSocksProxyPanel_SocksInfoText"));

            // Enable Check Box
            m_aSocksEnableCheckBox = AddCheckBoxComponent(string.Empty, Txt.Get("SettingsSocksProxyPanel_SocksEnable"));
            m_aSocksEnableCheckBox.CheckedChanged += new EventHandler(SocksEnableCheckBox_CheckedChanged);

            // Server Adress Text Box
            m_aSocksAddressTextBox = AddTextComponent(Txt.Get("SettingsSocksProxyPanel_SocksAddressLabel"), FormTextInputMode.Normal, FormAccessory.None);
            m_aSocksAddressTextBox.Mandatory = true;
            // All inputs start disabled; SocksEnableCheckBox_CheckedChanged turns them on together
            // with the check box.
            m_aSocksAddressTextBox.Enabled = false;

            // Port Text Box
            m_aSocksPortTextBox = AddTextComponent(Txt.Get("SettingsSocksProxyPanel_SocksPortLabel"), FormTextInputMode.Numeric, FormAccessory.None);
            // Restricts typing to ASCII digits, so signs and separators never reach the port
            // parsers.
            m_aSocksPortTextBox.Charset = "0123456789";
            m_aSocksPortTextBox.Mandatory = true;
            m_aSocksPortTextBox.Enabled = false;

            // User Text Box
            m_aSocksUserTextBox = AddTextComponent(Txt.Get("SettingsSocksProxyPanel_SocksUserLabel"), FormTextInputMode.Normal, FormAccessory.None);
            m_aSocksUserTextBox.Enabled = false;

            // Password Text Box
            m_aSocksPasswordTextBox = AddPasswordComponent(Txt.Get("SettingsSocksProxyPanel_SocksPasswordLabel"));
            m_aSocksPasswordTextBox.Enabled = false;
        }

        protected override void OnFormFillIn(object aObject)
        {
            OnlineContactFinTSProxySettings aSettings = OnlineContactFinTSProxySettings.Singleton;

            m_aSocksEnableCheckBox.Checked = aSettings.UseSocksProxy;
            m_aSocksAddressTextBox.Text = aSettings.SocksProxyServerAddress;
            // A stored port that is out of range shows as an empty field rather than a number.
            _SetPort(m_aSocksPortTextBox, aSettings.SocksProxyServerPort);
            m_aSocksUserTextBox.Text = aSettings.SocksProxyUserName;
            m_aSocksPasswordTextBox.Text = aSettings.SocksProxyPassword;
        }

        /// <summary>
        /// Address and port are checked only while their fields are enabled, so a bad value left
        /// behind an unchecked box does not block saving. The first failure's message is returned,
        /// and base validation runs only when both checks pass.
        /// </summary>
        protected override string OnFormValidate(object aObject)
        {
            // Check for correct host/ip-address
            if(m_aSocksAddressTextBox.Enabled &&
                !_ValidateProxyServerAddress(m_aSocksAddressTextBox.Text))
            {
                return Txt.Get("SettingsSocksProxyPanel_BadSocksAddress");
            }
            // Check port range
            if(m_aSocksPortTextBox.Enabled &&
                !_ValidateProxyServerPort(m_aSocksPortTextBox.Text))
            {
                return Txt.Get("SettingsSocksProxyPanel_BadSocksPort");
            }

            return base.OnFormValidate(aObject);
        }

        protected override void OnFormReadOut(object aObject)
        {
            OnlineContactFinTSProxySettings aSettings = OnlineContactFinTSProxySettings.Singleton;

            // Values to proxy settings
            aSettings.UseSocksProxy = m_aSocksEnableCheckBox.Checked;
            // All values are written even when the proxy is off, so the address, port and
            // credentials survive toggling the switch.
            aSettings.SocksProxyServerAddress = m_aSocksAddressTextBox.Text;
            aSettings.SocksProxyServerPort = _GetPort(m_aSocksPortTextBox);
            aSettings.SocksProxyUserName = m_aSocksUserTextBox.Text;
            aSettings.SocksProxyPassword = m_aSocksPasswordTextBox.Text;
            
            // A failure while applying the proxy is logged, not rethrown, so the settings stay
            // written and read-out still completes.
            try
            {
                // Update proxy in app
                aSettings.EstablishProxy();
            }
            catch (Exception aException)
            {
                App.Singleton.Logging.Exception(aException, "OnlineContactFinTSProxySettings.EstablishProxy");
            }
        }       

        /// <summary>
        /// Enables or disables address, port, user and password as a group to follow the check box.
        /// </summary>
        void SocksEnableCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            bool bUseProxy = m_aSocksEnableCheckBox.Checked;
            m_aSocksAddressTextBox.Enabled = bUseProxy;
            m_aSocksPortTextBox.Enabled = bUseProxy;
            m_aSocksUserTextBox.Enabled = bUseProxy;
            m_aSocksPasswordTextBox.Enabled = bUseProxy;
        }

        #endregion //Implementation

        #region Helpers

        /// <summary>
        /// Empty, unparseable or out-of-range text gives 0. "8080" yields 8080, while "70000", "0"
        /// and "99999999999" (too big for Int32) all yield 0.
        /// </summary>
        int _GetPort(FormTextComponent aPortTextBox)
        {
            int nPort = 0;
            if(!string.IsNullOrEmpty(aPortTextBox.Text))
            {
                if(Int32.TryParse(aPortTextBox.Text, out nPort))
                {
                    if(nPort <= 0 || nPort >= 65536)
                    {
                        // Number not in valid range
                        nPort = 0;
                    }
                }
            }
            return nPort;
        }

        /// <summary>
        /// Accepts ports from 1 to 65535; anything else, including the 0 that _GetPort returns for
        /// bad input, clears the field.
        /// </summary>
        void _SetPort(FormTextComponent aPortTextBox, int nPort)
        {
            if(nPort <= 0 || nPort >= 65536)
            {
                // Invalid port
                aPortTextBox.Text = null;
            }
            else
            {
                aPortTextBox.Text = nPort.ToString();
            }
        }

        bool _ValidateProxyServerAddress(string sAddress)
        {
            bool bResult = true;

            if(!string.IsNullOrEmpty(sAddress))
            {
                if(!Uri.IsWellFormedUriString(sAddress, UriKind.Absolute))
                {
                    // No host name (URI)
                    // validate ip-address and host name
                    UriHostNameType hostnameType = Uri.CheckHostName(sAddress);
                    if(hostnameType != UriHostNameType.Dns
                        && hostnameType != UriHostNameType.IPv4
                        && hostnameType != UriHostNameType.IPv6)
                    {
                        bResult = false;
                    }
                }
            }
            return bResult;
        }

        /// <summary>
        /// Empty text passes. Text that does not parse as Int32 fails, as does a number outside 0
        /// to 65535, so "65535" passes and "65536" fails.
        /// </summary>
        bool _ValidateProxyServerPort(string sPort)
        {
            bool bResult = true;
            if(!string.IsNullOrEmpty(sPort))
            {
                int nPort;
                if(!Int32.TryParse(sPort, out nPort))
                {
                    bResult = false;
                }
                else if(nPort < 0 || nPort > 65535)
                {
                    bResult = false;
                }
            }
            return bResult;
        }

        #endregion //Helpers
    }
}
