/*
 * Lets the user change two PINs on a smart card, a CSA PIN and a signature PIN, each either by
 * typing the old and new PIN into the panel or through a secure variant that takes no PIN text
 * from the panel. OnFormCreate lays out two parallel groups, each made of a checkbox, three
 * password fields and a button, then wires their events and sets the first button state. Text
 * edits and checkbox toggles recompute whether a change button may be pressed. A click runs one
 * card command through a ZkaSigApi obtained by _FindCard and _ConnectCard, turns the returned
 * status word into an alert through _GetSmartCardError, and releases the card in a finally block.
 */
using System;
using System.Collections;
using Galvira.AppBase;
using Galvira.Forms;
using Galvira.SmartCard;

namespace Galvira.BankingForms
{
    /// --------------------------------------------------------------------------------
    /// <summary>
    /// Panel for changing the PINs for a SECCOS smart card.
    /// </summary>
    /// --------------------------------------------------------------------------------
    public class SeccosChangePinPanel : FormPanelImpl
    {
        //==========================================================================================
        // PRIVATE FIELDS
        //==========================================================================================

        private FormButtonComponent    m_aChangeCSAPINButton;
        /// <summary>
        /// CSA group: when the secure checkbox is checked, these three fields stay disabled and
        /// empty and the button runs the secure command; otherwise the fields supply the old and
        /// new PIN, up to 8 characters each.
        /// </summary>
        private FormPasswordComponent  m_aOldCSAPINTextBox;
        private FormPasswordComponent  m_aNewCSAPINTextBox;
        private FormPasswordComponent  m_aRepeatCSAPINTextBox;
        private FormCheckBoxComponent  m_aSecureCSAPINCheckBox;

        private FormButtonComponent    m_aChangeSignaturePINButton;
        /// <summary>
        /// Signature group mirrors the CSA group, with the same checkbox behaviour but a 12
        /// character limit per field.
        /// </summary>
        private FormPasswordComponent  m_aOldSignaturePINTextBox;
        private FormPasswordComponent  m_aNewSignaturePINTextBox;
        private FormPasswordComponent  m_aRepeatSignaturePINTextBox;
        private FormCheckBoxComponent  m_aSecureSignaturePINCheckBox;

        //==========================================================================================
        // CONSTRUCTION
        //==========================================================================================

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// Constructor.
        /// </summary>
        /// --------------------------------------------------------------------------------
        public SeccosChangePinPanel()
        {
        }

        //==========================================================================================
        // EVENT HANDLERS
        //==========================================================================================

        //------------------------------------------------------------------------------------------
        // FormPanel interface
        //------------------------------------------------------------------------------------------

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// Form creation.
        /// </summary>
        /// --------------------------------------------------------------------------------
        protected override void OnFormCreate()
        {
            // Components are created and configured before any handler is subscribed, so setting
            // Checked, MaxLength and Enabled here fires none of this panel's handlers; subscribing
            // earlier would let a handler touch fields that are still null.
            this.FormTitle = Txt.Get("SECCOSChangePinPanel_Heading");

            //----- CSA PIN

            this.AddSmallText(Txt.Get("SECCOSChangePinPanel_BodyText"));

            this.AddHeader(Txt.Get("SECCOSChangePinPanel_CSALabel"));

            // Starts checked, which matches the disabled fields below; because no handler runs
            // during creation, starting it unchecked would also need the three fields to be
            // enabled by hand.
            m_aSecureCSAPINCheckBox = this.AddCheckBoxComponent(string.Empty, Txt.Get("SECCOSChangePinPanel_SecureCSAPINCheckBox"));
            m_aSecureCSAPINCheckBox.Checked = true;

            m_aOldCSAPINTextBox = this.AddPasswordComponent(Txt.Get("SECCOSChangePinPanel_OldCSAPINLabel"));
            // The limit of 8 is the same as the upper bound checked in _EnableChangeCSAPINButton,
            // so a value typed here can never exceed what the button check accepts.
            m_aOldCSAPINTextBox.MaxLength = 8;
            m_aOldCSAPINTextBox.Enabled = false;

            m_aNewCSAPINTextBox = this.AddPasswordComponent(Txt.Get("SECCOSChangePinPanel_NewCSAPINLabel"));
            m_aNewCSAPINTextBox.MaxLength = 8;
            m_aNewCSAPINTextBox.Enabled = false;

            m_aRepeatCSAPINTextBox = this.AddPasswordComponent(Txt.Get("SECCOSChangePinPanel_RepeatCSAPINLabel"));
            m_aRepeatCSAPINTextBox.MaxLength = 8;
            m_aRepeatCSAPINTextBox.Enabled = false;

            m_aChangeCSAPINButton = this.AddButtonComponent(string.Empty, Txt.Get("SECCOSChangePinPanel_ChangeCSAPINButton"));

            //----- Signature PIN

            this.AddHeader(Txt.Get("SECCOSChangePinPanel_SignatureLabel"));

            m_aSecureSignaturePINCheckBox = this.AddCheckBoxComponent(string.Empty, Txt.Get("SECCOSChangePinPanel_SecureSignaturePINCheckBox"));
            m_aSecureSignaturePINCheckBox.Checked = true;

            m_aOldSignaturePINTextBox = this.AddPasswordComponent(Txt.Get("SECCOSChangePinPanel_OldSignaturePINLabel"));
            // The limit of 12 is the same as the upper bound checked in _EnableSignaturePINButton.
            m_aOldSignaturePINTextBox.MaxLength = 12;
            m_aOldSignaturePINTextBox.Enabled = false;

            m_aNewSignaturePINTextBox = this.AddPasswordComponent(Txt.Get("SECCOSChangePinPanel_NewSignaturePINLabel"));
            m_aNewSignaturePINTextBox.MaxLength = 12;
            m_aNewSignaturePINTextBox.Enabled = false;

            m_aRepeatSignaturePINTextBox = this.AddPasswordComponent(Txt.Get("SECCOSChangePinPanel_RepeatSignaturePINLabel"));
            m_aRepeatSignaturePINTextBox.MaxLength = 12;
            m_aRepeatSignaturePINTextBox.Enabled = false;

            m_aChangeSignaturePINButton = this.AddButtonComponent(string.Empty, Txt.Get("SECCOSChangePinPanel_ChangeSignaturePINButton"));

            //----- CSA PIN events

            m_aOldCSAPINTextBox.TextChanged += new EventHandler(this.CSAPINTextBox_TextChanged);
            // All three fields share one handler, because the button state depends on the lengths
            // of all three taken together.
            m_aNewCSAPINTextBox.TextChanged += new EventHandler(this.CSAPINTextBox_TextChanged);
            m_aRepeatCSAPINTextBox.TextChanged += new EventHandler(this.CSAPINTextBox_TextChanged);
            m_aSecureCSAPINCheckBox.CheckedChanged += new EventHandler(this.SecureCSAPINCheckBox_CheckedChanged);
            m_aChangeCSAPINButton.Click += new EventHandler(this.ChangeCSAPINButton_Click);

            //----- Signature PIN events

            m_aOldSignaturePINTextBox.TextChanged += new EventHandler(this.SignaturePINTextBox_TextChanged);
            m_aNewSignaturePINTextBox.TextChanged += new EventHandler(this.SignaturePINTextBox_TextChanged);
            m_aRepeatSignaturePINTextBox.TextChanged += new EventHandler(this.SignaturePINTextBox_TextChanged);
            m_aSecureSignaturePINCheckBox.CheckedChanged += new EventHandler(this.SecureSignaturePINCheckBox_CheckedChanged);
            m_aChangeSignaturePINButton.Click += new EventHandler(this.ChangeSignaturePINButton_Click);

            //----- Update UI

            this._EnableChangeCSAPINButton();
            this._EnableSignaturePINButton();
        }

        //------------------------------------------------------------------------------------------
        //------------------------------------------------------------------------------------------

        private void CSAPINTextBox_TextChanged(object sender, EventArgs e)
        {
            // Recomputes whether the CSA button is enabled after any edit in one of the three CSA
            // fields.
            this._EnableChangeCSAPINButton();
        }
        
        //------------------------------------------------------------------------------------------
        //------------------------------------------------------------------------------------------

        private void SecureCSAPINCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Checked means secure mode, so the fields are disabled; they are cleared in both
            // directions so that no typed PIN survives a mode switch, and the final call
            // recomputes the button for the new mode.
            bool bEnabled = ! m_aSecureCSAPINCheckBox.Checked;

            m_aOldCSAPINTextBox.Text = null;
            m_aOldCSAPINTextBox.Enabled = bEnabled;

            m_aNewCSAPINTextBox.Text = null;
            m_aNewCSAPINTextBox.Enabled = bEnabled;

            m_aRepeatCSAPINTextBox.Text = null;
            m_aRepeatCSAPINTextBox.Enabled = bEnabled;

            this._EnableChangeCSAPINButton();
        }

        //------------------------------------------------------------------------------------------
        //------------------------------------------------------------------------------------------

        private void ChangeCSAPINButton_Click(object sender, EventArgs e)
        {
            // In secure mode the field contents are ignored entirely and the secure command runs
            // with no PIN text.
            if (m_aSecureCSAPINCheckBox.Checked)
            {
                this._ChangeCSAPINSecure();
                return;
            }

            string sOldPin = m_aOldCSAPINTextBox.Text;
            string sNewPin = m_aNewCSAPINTextBox.Text;
            string sRepeatPin = m_aRepeatCSAPINTextBox.Text;

            // The enable check compares only lengths, so for example "123456" and "123457" (both 6
            // long) enable the button; this string comparison catches such a pair, clears only the
            // new and repeat fields, and puts focus back on the new PIN field.
            if (sNewPin != sRepeatPin)
            {
                this.ShowAlert(string.Empty, Txt.Get("SECCOSChangePinPanel_CSAPINMismatch"), null);
                m_aNewCSAPINTextBox.Text = null;
                m_aRepeatCSAPINTextBox.Text = null;
                m_aNewCSAPINTextBox.Select();
                return;
            }

            // Whatever the result, all three fields are cleared and focus returns to the old PIN
            // field, so no PIN text stays on screen; the alert telling success from failure has
            // already been shown inside _ChangeCSAPIN.
            bool bSuccess = this._ChangeCSAPIN(sOldPin, sNewPin);
            if (bSuccess)
            {
                m_aOldCSAPINTextBox.Text = null;
                m_aNewCSAPINTextBox.Text = null;
                m_aRepeatCSAPINTextBox.Text = null;

                m_aOldCSAPINTextBox.Select();
            }
            else
            {
                m_aOldCSAPINTextBox.Text = null;
                m_aNewCSAPINTextBox.Text = null;
                m_aRepeatCSAPINTextBox.Text = null;

                m_aOldCSAPINTextBox.Select();
            }
        }
        //------------------------------------------------------------------------------------------
        //------------------------------------------------------------------------------------------

        private void SignaturePINTextBox_TextChanged(object sender, EventArgs e)
        {
            // Recomputes whether the signature button is enabled after any edit in one of the
            // three signature fields.
            this._EnableSignaturePINButton();
        }

        //------------------------------------------------------------------------------------------
        //------------------------------------------------------------------------------------------

        private void SecureSignaturePINCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Same rule as the CSA checkbox: checked disables and clears the signature fields,
            // unchecked enables them empty, then the button state is recomputed.
            bool bEnabled = ! m_aSecureSignaturePINCheckBox.Checked;

            m_aOldSignaturePINTextBox.Text = null;
            m_aOldSignaturePINTextBox.Enabled = bEnabled;

            m_aNewSignaturePINTextBox.Text = null;
            m_aNewSignaturePINTextBox.Enabled = bEnabled;

            m_aRepeatSignaturePINTextBox.Text = null;
            m_aRepeatSignaturePINTextBox.Enabled = bEnabled;

            this._EnableSignaturePINButton();
        }

        //------------------------------------------------------------------------------------------
        //------------------------------------------------------------------------------------------

        private void ChangeSignaturePINButton_Click(object sender, EventArgs e)
        {
            // Secure mode skips the fields and runs the secure signature command.
            if (m_aSecureSignaturePINCheckBox.Checked)
            {
                this._ChangeSignaturePINSecure();
                return;
            }

            string sOldPin = m_aOldSignaturePINTextBox.Text;
            string sNewPin = m_aNewSignaturePINTextBox.Text;
            string sRepeatPin = m_aRepeatSignaturePINTextBox.Text;

            // Catches new and repeat values of equal length but different content, which the
            // enable check lets through; only the new and repeat fields are cleared.
            if (sNewPin != sRepeatPin)
            {
                this.ShowAlert(string.Empty, Txt.Get("SECCOSChangePinPanel_SignaturePINMismatch"), null);
                m_aNewSignaturePINTextBox.Text = null;
                m_aRepeatSignaturePINTextBox.Text = null;
                m_aNewSignaturePINTextBox.Select();
                return;
            }

            // Both outcomes clear every signature field and focus the old PIN field;
            // _ChangeSignaturePIN has already shown the alert for the result.
            bool bSuccess = this._ChangeSignaturePIN(sOldPin, sNewPin);
            if (bSuccess)
            {
                m_aOldSignaturePINTextBox.Text = null;
                m_aNewSignaturePINTextBox.Text = null;
                m_aRepeatSignaturePINTextBox.Text = null;

                m_aOldSignaturePINTextBox.Select();
            }
            else
            {
                m_aOldSignaturePINTextBox.Text = null;
                m_aNewSignaturePINTextBox.Text = null;
                m_aRepeatSignaturePINTextBox.Text = null;

                m_aOldSignaturePINTextBox.Select();
            }
        }

        //------------------------------------------------------------------------------------------
        // Implementation
        //------------------------------------------------------------------------------------------

        private void _EnableChangeCSAPINButton()
        {
            // In secure mode the button is always enabled, because the panel supplies no PIN text
            // that could be checked.
            if (m_aSecureCSAPINCheckBox.Checked)
            {
                m_aChangeCSAPINButton.Enabled = true;
                return;
            }

            // Manual mode requires an old PIN of 4 to 8 characters, new and repeat PINs of 6 to 8,
            // and new and repeat of equal length; for example old "1234", new "123456" and repeat
            // "12345" gives lengths 6 and 5, so the button stays disabled.
            m_aChangeCSAPINButton.Enabled = ((m_aOldCSAPINTextBox.TextLength >= 4) &&
                                             (m_aOldCSAPINTextBox.TextLength <= 8) &&
                                             (m_aNewCSAPINTextBox.TextLength >= 6) &&
                                             (m_aNewCSAPINTextBox.TextLength <= 8) &&
                                             (m_aRepeatCSAPINTextBox.TextLength >= 6) &&
                                             (m_aRepeatCSAPINTextBox.TextLength <= 8) &&
                                             (m_aNewCSAPINTextBox.TextLength == m_aRepeatCSAPINTextBox.TextLength));
        }

        //------------------------------------------------------------------------------------------
        //------------------------------------------------------------------------------------------

        private bool _ChangeCSAPIN(string sOldPin, string sNewPin)
        {
            // A null result means _FindCard has already shown an alert, so the method just returns
            // false. Otherwise it returns true only when the command returns 0x9000; any other
            // status word or any exception shows an alert and returns false.
            ZkaSigApi aSigApi = this._FindCard();
            if (aSigApi != null)
            {
                try
                {
                    // Returns a status word; every value other than 0x9000 is passed to
                    // _GetSmartCardError for the message text.
                    int nSW = aSigApi.ZkaChangeCsaPassword(sOldPin, sNewPin);
                    if (nSW == 0x9000)
                    {
                        this.ShowAlert(string.Empty, Txt.Get("SECCOSChangePinPanel_ChangeCsaPasswordOK"), null);
                        return true;
                    }
                    else
                    {
                        this.ShowAlert(string.Empty, _GetSmartCardError(nSW), null);
                    }
                }
                catch (Exception e)
                {
                    this.ShowAlert(Txt.Get("SECCOSChangePinPanel_Exception"), e.Message, null);
                    // The exception is both shown to the user and logged with a tag naming this
                    // method, so the log tells the four card operations apart.
                    App.Singleton.Logging.Exception(e, "SECCOSChangePinPanel _ChangeCSAPIN");
                }
                finally
                {
                    // Runs on the success return too, so the card is finalized, disconnected with
                    // UnpowerCard and disposed after every attempt that got a card.
                    _ReleaseCard(aSigApi, SCardDisposition.UnpowerCard);
                }
            }

            return false;
        }

        //------------------------------------------------------------------------------------------
        //------------------------------------------------------------------------------------------

        private bool _ChangeCSAPINSecure()
        {
            // Same flow as _ChangeCSAPIN, except that the card command takes no PIN arguments from
            // the panel.
            ZkaSigApi aSigApi = this._FindCard();
            if (aSigApi != null)
            {
                try
                {
                    int nSW = aSigApi.ZkaChangeCsaPasswordSecure();
                    if (nSW == 0x9000)
                    {
                        this.ShowAlert(string.Empty, Txt.Get("SECCOSChangePinPanel_ChangeCsaPasswordOK"), null);
                        return true;
                    }
                    else
                    {
                        this.ShowAlert(string.Empty, _GetSmartCardError(nSW), null);
                    }
                }
                catch (Exception e)
                {
                    this.ShowAlert(Txt.Get("SECCOSChangePinPanel_Exception"), e.Message, null);
                    App.Singleton.Logging.Exception(e, "SECCOSChangePinPanel _ChangeCSAPINSecure");
                }
                finally
                {
                    _ReleaseCard(aSigApi, SCardDisposition.UnpowerCard);
                }
            }

            return false;
        }

        //------------------------------------------------------------------------------------------
        //------------------------------------------------------------------------------------------

        private void _EnableSignaturePINButton()
        {
            // Secure mode always enables the signature button, in the same way as the CSA rule.
            if (m_aSecureSignaturePINCheckBox.Checked)
            {
                m_aChangeSignaturePINButton.Enabled = true;
                return;
            }

            // Same shape as the CSA rule with a wider upper bound: old PIN 4 to 12, new and repeat
            // 6 to 12, equal lengths; for example old "1234", new and repeat each 10 characters
            // long enables the button.
            m_aChangeSignaturePINButton.Enabled = ((m_aOldSignaturePINTextBox.TextLength >= 4) &&
                                                   (m_aOldSignaturePINTextBox.TextLength <= 12) &&
                                                   (m_aNewSignaturePINTextBox.TextLength >= 6) &&
                                                   (m_aNewSignaturePINTextBox.TextLength <= 12) &&
                                                   (m_aRepeatSignaturePINTextBox.TextLength >= 6) &&
                                                   (m_aRepeatSignaturePINTextBox.TextLength <= 12) &&
                                                   (m_aNewSignaturePINTextBox.TextLength == m_aRepeatSignaturePINTextBox.TextLength));
        }

        //------------------------------------------------------------------------------------------
        //------------------------------------------------------------------------------------------

        private bool _ChangeSignaturePIN(string sOldPin, string sNewPin)
        {
            // Signature counterpart of _ChangeCSAPIN: true only for status 0x9000, alert and false
            // otherwise, card released in the finally block.
            ZkaSigApi aSigApi = this._FindCard();
            if (aSigApi != null)
            {
                try
                {
                    int nSW = aSigApi.ZkaChangeSignaturePin(sOldPin, sNewPin);
                    if (nSW == 0x9000)
                    {
                        this.ShowAlert(string.Empty, Txt.Get("SECCOSChangePinPanel_ChangeSignaturePinOK"), null);
                        return true;
                    }
                    else
                    {
                        this.ShowAlert(string.Empty, _GetSmartCardError(nSW), null);
                    }
                }
                catch (Exception e)
                {
                    this.ShowAlert(Txt.Get("SECCOSChangePinPanel_Exception"), e.Message, null);
                    App.Singleton.Logging.Exception(e, "SECCOSChangePinPanel _ChangeSignaturePIN");
                }
                finally
                {
                    _ReleaseCard(aSigApi, SCardDisposition.UnpowerCard);
                }
            }

            return false;
        }

        //------------------------------------------------------------------------------------------
        //------------------------------------------------------------------------------------------

        private bool _ChangeSignaturePINSecure()
        {
            // Secure signature change; it follows the same find, command, alert and release
            // sequence with no PIN arguments.
            ZkaSigApi aSigApi = this._FindCard();
            if (aSigApi != null)
            {
                try
                {
                    int nSW = aSigApi.ZkaChangeSignaturePinSecure();
                    if (nSW == 0x9000)
                    {
                        this.ShowAlert(string.Empty, Txt.Get("SECCOSChangePinPanel_ChangeSignaturePinOK"), null);
                        return true;
                    }
                    else
                    {
                        this.ShowAlert(string.Empty, _GetSmartCardError(nSW), null);
                    }
                }
                catch (Exception e)
                {
                    this.ShowAlert(Txt.Get("SECCOSChangePinPanel_Exception"), e.Message, null);
                    App.Singleton.Logging.Exception(e, "SECCOSChangePinPanel _ChangeSignaturePINSecure");
                }
                finally
                {
                    _ReleaseCard(aSigApi, SCardDisposition.UnpowerCard);
                }
            }

            return false;
        }

        //------------------------------------------------------------------------------------------
        //------------------------------------------------------------------------------------------

        private ZkaSigApi _FindCard()
        {
            // Opens a resource manager, then returns a ZkaSigApi for the first reader whose card
            // both connects and initializes. A null manager means no context could be established,
            // and the user is told so.
            SCardResourceManager aCardResourceManager = _GetCardResourceManager();
            if (aCardResourceManager == null)
            {
                this.ShowAlert(string.Empty, Txt.Get("SECCOSChangePinPanel_NoCardResourceManager"), null);
                return null;
            }

            try
            {
                // Retrieve the list of available card readers...

                ArrayList aReaderList = new ArrayList();
                // ListReaders fills the list in place; any exception while listing or connecting
                // is swallowed and leads to the "no card found" path below.
                aCardResourceManager.ListReaders(aReaderList);
                foreach (string sReaderName in aReaderList)
                {
                    ZkaSigApi aSigApi = _ConnectCard(aCardResourceManager, sReaderName);
                    if (aSigApi != null)
                    {
                        // On success the resource manager is left open, because the card handle
                        // inside the returned ZkaSigApi was built from it.
                        return aSigApi;
                    }
                }
            }
            catch
            {
            }

            // Reached only when no reader produced an initialized card, so the context is released
            // and the manager disposed before the alert is shown.
            aCardResourceManager.ReleaseContext();
            aCardResourceManager.Dispose();
            aCardResourceManager = null;

            this.ShowAlert(string.Empty, Txt.Get("SECCOSChangePinPanel_NoCardFound"), null);

            return null;
        }

        //------------------------------------------------------------------------------------------
        //------------------------------------------------------------------------------------------

        private static ZkaSigApi _ConnectCard(SCardResourceManager aCardResourceManager, string sReaderName)
        {
            // A new card handle and a new ZkaSigApi are created for each reader tried, so a failed
            // reader leaves no state behind for the next one.
            CardExpress aCardHandle = new CardExpress(aCardResourceManager);

            ZkaSigApi aSigApi = new ZkaSigApi();

            bool bConnected = false;
            bool bInitialized = false;
            try
            {
                // Connect the smartcard...

                bConnected = aCardHandle.Connect(sReaderName, SCardAccessMode.Exclusive, SCardProtocolIdentifiers.T0 | SCardProtocolIdentifiers.T1);

                // Initialize the application...

                if (bConnected)
                {
                    bInitialized = aSigApi.ZkaInitSignatureApplication(aCardHandle);
                    if (bInitialized)
                    {
                        // The only success path: the card is connected and the signature
                        // application is initialized. Any other outcome falls through to cleanup
                        // and returns null.
                        return aSigApi;
                    }
                }
            }
            catch
            {
            }

            // Cleanup undoes only the steps that succeeded, finalizing the application before
            // disposing the connected handle.
            if (bInitialized)
            {
                aSigApi.ZkaFiniSignatureApplication();
                aSigApi = null;
            }

            if (bConnected)
            {
                aCardHandle.Dispose();
                aCardHandle = null;
            }

            return null;
        }

        //------------------------------------------------------------------------------------------
        //------------------------------------------------------------------------------------------

        private static void _ReleaseCard(ZkaSigApi aSigApi, SCardDisposition nDisposition)
        {
            // Captures the handle before finalizing the application, then disconnects with the
            // given disposition and disposes it. All exceptions are swallowed, because this runs
            // inside finally blocks, where a throw would replace the caller's return value or
            // exception.
            try
            {
                CardExpress aCardHandle = aSigApi.CardHandle;

                aSigApi.ZkaFiniSignatureApplication();

                if (aCardHandle != null)
                {
                    aCardHandle.Disconnect(nDisposition);
                    aCardHandle.Dispose();
                }
            }
            catch
            {
            }
        }

        //==========================================================================================
        // PRIVATE METHODS
        //==========================================================================================

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// Get the smart card resource manager.
        /// </summary>
        ///
        /// <returns>
        /// Smart card resource manager or null.
        /// </returns>
        /// --------------------------------------------------------------------------------
        private static SCardResourceManager _GetCardResourceManager()
        {
            // Establishes a user-scoped context; when that returns false or throws, the manager is
            // disposed and null is returned, and _FindCard reports that to the user.
            SCardResourceManager aCardResourceManager = new SCardResourceManager();

            try
            {
                if (! aCardResourceManager.EstablishContext(SCardContextScope.User))
                {
                    aCardResourceManager.Dispose();
                    aCardResourceManager = null;
                }
            }
            catch
            {
                aCardResourceManager.Dispose();
                aCardResourceManager = null;
            }

            return aCardResourceManager;
        }

        //------------------------------------------------------------------------------------------
        //------------------------------------------------------------------------------------------

        private static string _GetSmartCardError(int nSW)
        {
            // Status words 0x63C2 to 0x63CF are formatted with their low four bits; for example
            // 0x63C3 & 0x000F gives 3. The values 0x63C0 and 0x63C1 lie outside this range and get
            // their own messages in the switch below.
            if ((nSW >= 0x63C2) && (nSW <= 0x63CF))
            {
                return Txt.Format("SECCOSChangePinPanel_ErrorWrongPIN", (nSW & 0x000F));
            }

            switch (nSW)
            {
                // A status of 0 maps to the "aborted" text instead of being reported as a generic
                // error code.
                case 0:
                    return Txt.Get("SECCOSChangePinPanel_Aborted");
                case 0x6983:
                    return Txt.Get("SECCOSChangePinPanel_ErrorBlocked");
                case 0x63C0:
                    return Txt.Get("SECCOSChangePinPanel_ErrorFatalWrongPIN");
                case 0x63C1:
                    return Txt.Get("SECCOSChangePinPanel_ErrorFinalWrongPIN");
                default:
                    // Any other status word falls back to a generic message formatted with the
                    // numeric value.
                    return Txt.Format("SECCOSChangePinPanel_ErrorGeneric", nSW);
            }
        }
    }
}
