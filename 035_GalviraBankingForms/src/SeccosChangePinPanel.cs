/*
 * Lets the user change two PINs on a smart card, the CSA PIN and the signature PIN, each through
 * its own group of three password boxes, a "secure" check box and a change button. Every text or
 * check change re-evaluates that group's button from field lengths alone; the click handler then
 * compares the new and repeated PIN and hands off to a change routine. Each change routine opens a
 * PC/SC context, takes the first reader whose card connects and initialises, sends one change
 * command and maps the returned status word to a message. The card is always released in a finally
 * block. When a secure box is checked, the form's PIN boxes are disabled and the secure command
 * variant, which takes no PIN from the form, is used instead.
 */
using System;
using System.Collections;
using Galvira.AppBase;
using Galvira.Forms;
using Galvira.SmartCard;

namespace Galvira.BankingForms
{
	/////////////////////////////////////////////////////////////////////////////

	public class SeccosChangePinPanel : FormPanelImpl
	{
		/// <summary>
		/// Both groups share the minimum lengths (4 for the old PIN, 6 for the new and repeated
		/// one). The maximum depends on the group: 8 for CSA and 12 for signature. The same
		/// maximums also cap the boxes' MaxLength.
		/// </summary>
		private const int MinOldPINLength       = 4;
		private const int MinNewPINLength       = 6;
		private const int MaxCSAPINLength       = 8;
		private const int MaxSignaturePINLength = 12;
		/// <summary>
		/// Status word 0x9000 is the ISO 7816 success response. It is the only card result treated
		/// as success.
		/// </summary>
		private const int SW_OK                 = 0x9000;

		// Constructors

		public SeccosChangePinPanel()
		{
		}

		/// <summary>
		/// Builds the CSA group above the signature group. Handlers are attached only after every
		/// control exists, because each handler reads all controls of its group. The two final
		/// enable calls give the buttons the state their rules yield for the initial field
		/// contents.
		/// </summary>
		protected override void OnFormCreate ()
		{
			FormTitle = Txt.Get("SECCOSChangePinPanel_Heading");

			AddSmallText(Txt.Get("SECCOSChangePinPanel_BodyText"));
			AddHeader(Txt.Get("SECCOSChangePinPanel_CSALabel"));

			m_aOldCSAPINTextBox   = AddPasswordComponent(Txt.Get("SECCOSChangePinPanel_OldCSAPINLabel"));
			m_aOldCSAPINTextBox.MaxLength = MaxCSAPINLength;

			m_aNewCSAPINTextBox   = AddPasswordComponent(Txt.Get("SECCOSChangePinPanel_NewCSAPINLabel"));
			m_aNewCSAPINTextBox.MaxLength = MaxCSAPINLength;

			m_aRepeatCSAPINTextBox   = AddPasswordComponent(Txt.Get("SECCOSChangePinPanel_RepeatCSAPINLabel"));
			m_aRepeatCSAPINTextBox.MaxLength = MaxCSAPINLength;

			m_aSecureCSAPINCheckBox = AddCheckBoxComponent(String.Empty, Txt.Get("SECCOSChangePinPanel_SecureCSAPINCheckBox"));

			m_aChangeCSAPINButton = AddButtonComponent(String.Empty , Txt.Get("SECCOSChangePinPanel_ChangeCSAPINButton"));

			AddHeader(Txt.Get("SECCOSChangePinPanel_SignatureLabel"));

			m_aOldSignaturePINTextBox   = AddPasswordComponent(Txt.Get("SECCOSChangePinPanel_OldSignaturePINLabel"));
			m_aOldSignaturePINTextBox.MaxLength = MaxSignaturePINLength;

			m_aNewSignaturePINTextBox   = AddPasswordComponent(Txt.Get("SECCOSChangePinPanel_NewSignaturePINLabel"));
			m_aNewSignaturePINTextBox.MaxLength = MaxSignaturePINLength;

			m_aRepeatSignaturePINTextBox   = AddPasswordComponent(Txt.Get("SECCOSChangePinPanel_RepeatSignaturePINLabel"));
			m_aRepeatSignaturePINTextBox.MaxLength = MaxSignaturePINLength;

			m_aSecureSignaturePINCheckBox = AddCheckBoxComponent(String.Empty, Txt.Get("SECCOSChangePinPanel_SecureSignaturePINCheckBox"));

			m_aChangeSignaturePINButton = AddButtonComponent(String.Empty , Txt.Get("SECCOSChangePinPanel_ChangeSignaturePINButton"));

			m_aOldCSAPINTextBox.TextChanged += new EventHandler(CSAPINTextBox_TextChanged);
			m_aNewCSAPINTextBox.TextChanged += new EventHandler(CSAPINTextBox_TextChanged);
			m_aRepeatCSAPINTextBox.TextChanged += new EventHandler(CSAPINTextBox_TextChanged);

			m_aSecureCSAPINCheckBox.CheckedChanged += new EventHandler(SecureCSAPINCheckBox_CheckedChanged);

			m_aChangeCSAPINButton.Click += new EventHandler(ChangeCSAPINButton_Click);

			m_aOldSignaturePINTextBox.TextChanged += new EventHandler(SignaturePINTextBox_TextChanged);
			m_aNewSignaturePINTextBox.TextChanged += new EventHandler(SignaturePINTextBox_TextChanged);
			m_aRepeatSignaturePINTextBox.TextChanged += new EventHandler(SignaturePINTextBox_TextChanged);

			m_aSecureSignaturePINCheckBox.CheckedChanged += new EventHandler(SecureSignaturePINCheckBox_CheckedChanged);

			m_aChangeSignaturePINButton.Click += new EventHandler(ChangeSignaturePINButton_Click);

			_EnableChangeCSAPINButton();
			_EnableSignaturePINButton();
		}

		/// <summary>
		/// Ignores its argument; the panel shows no data taken from the passed object.
		/// </summary>
		protected override void OnFormFillIn (object aObject)
		{
		}

		/////////////////////////////////////////////////////////////////////////

		private void CSAPINTextBox_TextChanged (object sender, EventArgs e)
		{
			// Every keystroke in any of the three CSA boxes re-runs the length rules, so the
			// button tracks the current input.
			_EnableChangeCSAPINButton();
		}

		/// <summary>
		/// Toggling the secure mode always wipes all three CSA boxes, so typed PINs never carry
		/// over between modes. The boxes are enabled only when secure mode is off. The button is
		/// then re-evaluated, which always enables it when the box is checked.
		/// </summary>
		private void SecureCSAPINCheckBox_CheckedChanged (object sender, EventArgs e)
		{
			bool bIsEnabled = !m_aSecureCSAPINCheckBox.Checked;

			m_aOldCSAPINTextBox.Text    = null;
			m_aOldCSAPINTextBox.Enabled = bIsEnabled;

			m_aNewCSAPINTextBox.Text    = null;
			m_aNewCSAPINTextBox.Enabled = bIsEnabled;

			m_aRepeatCSAPINTextBox.Text    = null;
			m_aRepeatCSAPINTextBox.Enabled = bIsEnabled;

			_EnableChangeCSAPINButton();
		}

		/// <summary>
		/// In secure mode the text boxes are ignored entirely. Otherwise the new and repeated PIN
		/// are compared as exact, case-sensitive strings before the card is touched, since the
		/// enable rule only checks that their lengths match.
		/// </summary>
		private void ChangeCSAPINButton_Click (object sender, EventArgs e)
		{
			if (m_aSecureCSAPINCheckBox.Checked) {
				_ChangeCSAPINSecure();
				return;
			}

			string sOldCSAPIN    = m_aOldCSAPINTextBox.Text;
			string sNewCSAPIN    = m_aNewCSAPINTextBox.Text;
			string sRepeatCSAPIN = m_aRepeatCSAPINTextBox.Text;

			if (!(sNewCSAPIN == sRepeatCSAPIN))
			{
			    // On a mismatch the old PIN is kept and only the two new fields are cleared, with
			    // focus moved to the new PIN box for re-entry.
			    ShowAlert(String.Empty, Txt.Get("SECCOSChangePinPanel_CSAPINMismatch"), null);
			    m_aNewCSAPINTextBox.Text    = null;
			    m_aRepeatCSAPINTextBox.Text = null;
			    m_aNewCSAPINTextBox.Select();
			    return;
			}

			// Both outcomes clear all three fields and focus the old PIN box, so no PIN stays in
			// the form after an attempt. The result alert has already been shown inside
			// _ChangeCSAPIN.
			if (_ChangeCSAPIN(sOldCSAPIN, sNewCSAPIN)) {
			    m_aOldCSAPINTextBox.Text    = null;
			    m_aNewCSAPINTextBox.Text    = null;
			    m_aRepeatCSAPINTextBox.Text = null;
			    m_aOldCSAPINTextBox.Select();
			} else {
			    m_aOldCSAPINTextBox.Text    = null;
			    m_aNewCSAPINTextBox.Text    = null;
			    m_aRepeatCSAPINTextBox.Text = null;
			    m_aOldCSAPINTextBox.Select();
			}
		}

		/// <summary>
		/// Same role as CSAPINTextBox_TextChanged, for the signature group.
		/// </summary>
		private void SignaturePINTextBox_TextChanged (object sender, EventArgs e)
		{
			_EnableSignaturePINButton();
		}

		/// <summary>
		/// Mirrors the CSA check box handler: it clears and disables or re-enables the three
		/// signature boxes, then re-evaluates the signature button.
		/// </summary>
		private void SecureSignaturePINCheckBox_CheckedChanged (object sender, EventArgs e)
		{
			bool bIsEnabled = !m_aSecureSignaturePINCheckBox.Checked;

			m_aOldSignaturePINTextBox.Text    = null;
			m_aOldSignaturePINTextBox.Enabled = bIsEnabled;

			m_aNewSignaturePINTextBox.Text    = null;
			m_aNewSignaturePINTextBox.Enabled = bIsEnabled;

			m_aRepeatSignaturePINTextBox.Text    = null;
			m_aRepeatSignaturePINTextBox.Enabled = bIsEnabled;

			_EnableSignaturePINButton();
		}

		/// <summary>
		/// Same flow as the CSA click handler, using the signature boxes, the signature mismatch
		/// text and _ChangeSignaturePIN.
		/// </summary>
		private void ChangeSignaturePINButton_Click (object sender, EventArgs e)
		{
			if (m_aSecureSignaturePINCheckBox.Checked) {
				_ChangeSignaturePINSecure();
				return;
			}

			string sOldSignaturePIN    = m_aOldSignaturePINTextBox.Text;
			string sNewSignaturePIN    = m_aNewSignaturePINTextBox.Text;
			string sRepeatSignaturePIN = m_aRepeatSignaturePINTextBox.Text;

			if (!(sNewSignaturePIN == sRepeatSignaturePIN))
			{
			    ShowAlert(String.Empty, Txt.Get("SECCOSChangePinPanel_SignaturePINMismatch"), null);
			    m_aNewSignaturePINTextBox.Text    = null;
			    m_aRepeatSignaturePINTextBox.Text = null;
			    m_aNewSignaturePINTextBox.Select();
			    return;
			}

			if (_ChangeSignaturePIN(sOldSignaturePIN, sNewSignaturePIN)) {
			    m_aOldSignaturePINTextBox.Text    = null;
			    m_aNewSignaturePINTextBox.Text    = null;
			    m_aRepeatSignaturePINTextBox.Text = null;
			    m_aOldSignaturePINTextBox.Select();
			} else {
			    m_aOldSignaturePINTextBox.Text    = null;
			    m_aNewSignaturePINTextBox.Text    = null;
			    m_aRepeatSignaturePINTextBox.Text = null;
			    m_aOldSignaturePINTextBox.Select();
			}
		}

		/////////////////////////////////////////////////////////////////////////

		private void _EnableChangeCSAPINButton()
		{
			// Secure mode needs no typed input, so the button is enabled unconditionally.
			if (m_aSecureCSAPINCheckBox.Checked) {
				m_aChangeCSAPINButton.Enabled = true;
				return;
			}

			// All seven conditions must hold. Example: old 4, new 6, repeat 6 enables the button;
			// old 3 fails the old-PIN minimum; new 6 with repeat 7 fails the equal-length check.
			// Equal lengths do not mean equal text, which the click handler checks separately.
			m_aChangeCSAPINButton.Enabled = (m_aOldCSAPINTextBox.TextLength    >= MinOldPINLength   &&
			                                 m_aOldCSAPINTextBox.TextLength    <= MaxCSAPINLength   &&
			                                 m_aNewCSAPINTextBox.TextLength    >= MinNewPINLength   &&
			                                 m_aNewCSAPINTextBox.TextLength    <= MaxCSAPINLength   &&
			                                 m_aRepeatCSAPINTextBox.TextLength >= MinNewPINLength   &&
			                                 m_aRepeatCSAPINTextBox.TextLength <= MaxCSAPINLength   &&
			                                 m_aNewCSAPINTextBox.TextLength    == m_aRepeatCSAPINTextBox.TextLength);
		}

		/// <summary>
		/// Returns true only when the card answers 0x9000. It returns false when no card is
		/// available (_FindCard has already alerted), when the status word differs (the mapped
		/// error is shown), or when an exception is thrown (it is shown and logged). The finally
		/// block releases the card on every path where one was found, including the early
		/// successful return.
		/// </summary>
		private bool _ChangeCSAPIN (string sOldPin, string sNewPin)
		{
			ZkaSigApi aZkaSigApi = _FindCard();

			if (aZkaSigApi != null) {
				try {
					int nSW = aZkaSigApi.ZkaChangeCsaPassword(sOldPin, sNewPin);

					if (nSW == SW_OK) {
						ShowAlert(String.Empty, Txt.Get("SECCOSChangePinPanel_ChangeCsaPasswordOK"), null);
						return true;
					} else {
						ShowAlert(String.Empty, _GetSmartCardError(nSW), null);
					}
				} catch (Exception aException) {
					ShowAlert(Txt.Get("SECCOSChangePinPanel_Exception"), aException.Message, null);
					App.Singleton.Logging.Exception(aException, "SECCOSChangePinPanel _ChangeCSAPIN");
				} finally {
					_ReleaseCard(aZkaSigApi, SCardDisposition.SCARD_UNPOWER_CARD);
				}
			}
			return false;
		}

		/// <summary>
		/// Same structure as _ChangeCSAPIN, but the command takes no PIN arguments from the form.
		/// The caller discards the returned flag.
		/// </summary>
		private bool _ChangeCSAPINSecure()
		{
			ZkaSigApi aZkaSigApi = _FindCard();

			if (aZkaSigApi != null) {
				try {
					int nSW = aZkaSigApi.ZkaChangeCsaPasswordSecure();

					if (nSW == SW_OK) {
						ShowAlert(String.Empty, Txt.Get("SECCOSChangePinPanel_ChangeCsaPasswordOK"), null);
						return true;
					} else {
						ShowAlert(String.Empty, _GetSmartCardError(nSW), null);
					}
				} catch (Exception aException) {
					ShowAlert(Txt.Get("SECCOSChangePinPanel_Exception"), aException.Message, null);
					App.Singleton.Logging.Exception(aException, "SECCOSChangePinPanel _ChangeCSAPINSecure");
				} finally {
					_ReleaseCard(aZkaSigApi, SCardDisposition.SCARD_UNPOWER_CARD);
				}
			}
			return false;
		}

		/// <summary>
		/// Same rules as _EnableChangeCSAPINButton, with the signature maximum of 12. For example,
		/// old 12, new 12 and repeat 12 enable the button, while 13 cannot be typed because of
		/// MaxLength.
		/// </summary>
		private void _EnableSignaturePINButton()
		{
			if (m_aSecureSignaturePINCheckBox.Checked) {
				m_aChangeSignaturePINButton.Enabled = true;
				return;
			}

			m_aChangeSignaturePINButton.Enabled = (m_aOldSignaturePINTextBox.TextLength    >= MinOldPINLength         &&
			                                       m_aOldSignaturePINTextBox.TextLength    <= MaxSignaturePINLength   &&
			                                       m_aNewSignaturePINTextBox.TextLength    >= MinNewPINLength         &&
			                                       m_aNewSignaturePINTextBox.TextLength    <= MaxSignaturePINLength   &&
			                                       m_aRepeatSignaturePINTextBox.TextLength >= MinNewPINLength         &&
			                                       m_aRepeatSignaturePINTextBox.TextLength <= MaxSignaturePINLength   &&
			                                       m_aNewSignaturePINTextBox.TextLength    == m_aRepeatSignaturePINTextBox.TextLength);
		}

		/// <summary>
		/// Same contract as _ChangeCSAPIN: true only on 0x9000, with the alert shown and the card
		/// released inside.
		/// </summary>
		private bool _ChangeSignaturePIN (string sOldPin, string sNewPin)
		{
			ZkaSigApi aZkaSigApi = _FindCard();

			if (aZkaSigApi != null) {
				try {
					int nSW = aZkaSigApi.ZkaChangeSignaturePin(sOldPin, sNewPin);

					if (nSW == SW_OK) {
						ShowAlert(String.Empty, Txt.Get("SECCOSChangePinPanel_ChangeSignaturePinOK"), null);
						return true;
					} else {
						ShowAlert(String.Empty, _GetSmartCardError(nSW), null);
					}
				} catch (Exception aException) {
					ShowAlert(Txt.Get("SECCOSChangePinPanel_Exception"), aException.Message, null);
					App.Singleton.Logging.Exception(aException, "SECCOSChangePinPanel _ChangeSignaturePIN");
				} finally {
					_ReleaseCard(aZkaSigApi, SCardDisposition.SCARD_UNPOWER_CARD);
				}
			}
			return false;
		}

		/// <summary>
		/// Signature counterpart of _ChangeCSAPINSecure; it uses the secure command that takes no
		/// form PIN.
		/// </summary>
		private bool _ChangeSignaturePINSecure()
		{
			ZkaSigApi aZkaSigApi = _FindCard();

			if (aZkaSigApi != null) {
				try {
					int nSW = aZkaSigApi.ZkaChangeSignaturePinSecure();

					if (nSW == SW_OK) {
						ShowAlert(String.Empty, Txt.Get("SECCOSChangePinPanel_ChangeSignaturePinOK"), null);
						return true;
					} else {
						ShowAlert(String.Empty, _GetSmartCardError(nSW), null);
					}
				} catch (Exception aException) {
					ShowAlert(Txt.Get("SECCOSChangePinPanel_Exception"), aException.Message, null);
					App.Singleton.Logging.Exception(aException, "SECCOSChangePinPanel _ChangeSignaturePINSecure");
				} finally {
					_ReleaseCard(aZkaSigApi, SCardDisposition.SCARD_UNPOWER_CARD);
				}
			}
			return false;
		}

		private ZkaSigApi _FindCard ()
		{
			// A null manager means no context could be established. The user is told so here, and
			// callers then see null without needing their own message.
			SCardResourceManager aCardResourceManager = _GetCardResourceManager();

			if (aCardResourceManager == null) {
				ShowAlert(String.Empty, Txt.Get("SECCOSChangePinPanel_NoCardResourceManager"), null);
				return null;
			}

			// Readers are tried in the order ListReaders returns them, and the first one yielding
			// an initialised card wins. Any exception while listing or connecting silently ends
			// the search and falls through to the "no card" path.
			try {
				ArrayList aReaderList = new ArrayList();
				aCardResourceManager.ListReaders(aReaderList);
				foreach (string sReaderName in aReaderList) {
					ZkaSigApi aZkaSigApi = _ConnectCard(aCardResourceManager, sReaderName);
					if (aZkaSigApi != null)
						return aZkaSigApi;
				}
			} catch { }

			// This point is reached only when no reader produced a usable card. The context is
			// released and disposed before the alert.
			aCardResourceManager.ReleaseContext();
			aCardResourceManager.Dispose();
			aCardResourceManager = null;

			ShowAlert(String.Empty, Txt.Get("SECCOSChangePinPanel_NoCardFound"), null);
			return null;
		}

		/// <summary>
		/// The two flags record which setup steps succeeded, so the cleanup after the try undoes
		/// only those steps. Failures and exceptions both yield null, and the caller then moves on
		/// to the next reader.
		/// </summary>
		private static ZkaSigApi _ConnectCard (SCardResourceManager aCardResourceManager, string sReaderName)
		{
			CardExpress aCardExpress = new CardExpress(aCardResourceManager);
			ZkaSigApi   aZkaSigApi   = new ZkaSigApi();

			bool bIsConnected     = false;
			bool bZkaApiInitiated = false;

			try {
				// Exclusive sharing keeps other PC/SC clients off the card while connected. Either
				// T=0 or T=1 is accepted, whichever the card negotiates.
				bIsConnected = aCardExpress.Connect(sReaderName, SCardAccessMode.SCARD_SHARE_EXCLUSIVE, SCardProtocolIdentifiers.SCARD_PROTOCOL_T0 | SCardProtocolIdentifiers.SCARD_PROTOCOL_T1);

				if (bIsConnected) {
					bZkaApiInitiated = aZkaSigApi.ZkaInitSignatureApplication(aCardExpress);
					if (bZkaApiInitiated)
						return aZkaSigApi;
				}
			} catch { }

			if (bZkaApiInitiated) {
				aZkaSigApi.ZkaFiniSignatureApplication();
				aZkaSigApi = null;
			}

			if (bIsConnected) {
				aCardExpress.Dispose();
				aCardExpress = null;
			}

			return null;
		}

		/// <summary>
		/// The card handle is read before the application is finished, then disconnected with the
		/// given disposition and disposed. Every caller passes SCARD_UNPOWER_CARD, which powers the
		/// card down. All exceptions are swallowed, so calling this from a finally block cannot
		/// replace the original outcome.
		/// </summary>
		private static void _ReleaseCard (ZkaSigApi aZkaSigApi, SCardDisposition nDisposition)
		{
			try {
				CardExpress aCardExpress = aZkaSigApi.CardHandle;
				aZkaSigApi.ZkaFiniSignatureApplication();
				if (aCardExpress != null) {
					aCardExpress.Disconnect(nDisposition);
					aCardExpress.Dispose();
				}
			} catch { }
		}

		/// <summary>
		/// Opens a user-scope context. If EstablishContext returns false or throws, the manager is
		/// disposed and null is returned, so callers only ever receive an established context or
		/// null.
		/// </summary>
		private static SCardResourceManager _GetCardResourceManager ()
		{
			SCardResourceManager aCardResourceManager = new SCardResourceManager();

			try {
				if (!aCardResourceManager.EstablishContext(SCardContextScope.SCARD_SCOPE_USER)) {
					aCardResourceManager.Dispose();
					aCardResourceManager = null;
				}
			} catch {
				aCardResourceManager.Dispose();
				aCardResourceManager = null;
			}
			return aCardResourceManager;
		}

		private static string _GetSmartCardError (int nSW)
		{
			// Status words 0x63C2 through 0x63CF pass their low four bits to the wrong-PIN
			// message. For example, 0x63C3 & 0x0F gives 3. 0x63C0 and 0x63C1 fall outside this
			// range and get their own texts below.
			if (nSW >= 0x63C2 && nSW <= 0x63CF) {
				return Txt.Format("SECCOSChangePinPanel_ErrorWrongPIN", nSW & 0x0F);
			}
			switch (nSW) {
				// A zero status word gets the "aborted" text, distinct from every card error.
				case (0):      return Txt.Get("SECCOSChangePinPanel_Aborted");
				case (0x6983): return Txt.Get("SECCOSChangePinPanel_ErrorBlocked");
				case (0x63C0): return Txt.Get("SECCOSChangePinPanel_ErrorFatalWrongPIN");
				case (0x63C1): return Txt.Get("SECCOSChangePinPanel_ErrorFinalWrongPIN");
			}
			// Any other status word goes into the generic message as its raw value.
			return Txt.Format("SECCOSChangePinPanel_ErrorGeneric", nSW);
		}

		//////////////////////////////////////////////////////////////////////

		private FormPasswordComponent           m_aOldCSAPINTextBox;
		private FormPasswordComponent           m_aNewCSAPINTextBox;
		private FormPasswordComponent           m_aRepeatCSAPINTextBox;
		private FormCheckBoxComponent           m_aSecureCSAPINCheckBox;
		private FormButtonComponent             m_aChangeCSAPINButton;

		/// <summary>
		/// These fields mirror the CSA fields above, with lengths capped at MaxSignaturePINLength
		/// in OnFormCreate.
		/// </summary>
		private FormPasswordComponent           m_aOldSignaturePINTextBox;
		private FormPasswordComponent           m_aNewSignaturePINTextBox;
		private FormPasswordComponent           m_aRepeatSignaturePINTextBox;
		private FormCheckBoxComponent           m_aSecureSignaturePINCheckBox;
		private FormButtonComponent             m_aChangeSignaturePINButton;
	}

	//////////////////////////////////////////////////////////////////////////
} // Galvira.BankingForms
