/*
 * Drives a Windows Forms wizard that sets up one EBICS contact: it picks a security medium (void,
 * key file or smart card), asks the host which protocol versions it supports, sends the user keys,
 * and then downloads and accepts the bank keys. EbicsWizard holds all state shared between panels.
 * EbicsWizardForm gets that wizard as its Context, builds the panels and decides which panel
 * follows which. EbicsWizardFinish names the new contact. The wizard owns the security medium it
 * opens and releases it once the modal form returns, whatever the dialog result was.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Galvira.Win32;



namespace Galvira.EBICS.Admin
{
	/// <summary>
	/// Shared context for every panel of one wizard run; trace text from the pings and orders it
	/// sends is collected through the inherited TraceAppend.
	/// </summary>
	public sealed class EbicsWizard : EbicsTrace
	{
		private readonly IEbicsContactFolder m_aContactFolder;
		private readonly EbicsContact[] m_vContacts;
		private readonly EbicsContact m_aContact;
		private readonly EbicsSecurityMediumType[] m_vSupportedSecurityMediumTypes;
		/// <summary>
		/// Medium currently in use; replaced by the Select/Open/Import methods and released by
		/// ResetContext and ShowWizardForm.
		/// </summary>
		private IEbicsSecurityMedium m_aSecurityMedium;
		/// <summary>
		/// True when the chosen key file did not exist, so OpenKeyFile creates it with the password
		/// instead of authenticating.
		/// </summary>
		private bool m_fCreateKeyFile;
		/// <summary>
		/// Set once an INI or HIA order succeeds; it is never set back by a later failure and is
		/// cleared only by ResetContext.
		/// </summary>
		private bool m_fDidSendUserKeys;
		private EbicsVersionInfo[] m_vVersionInfos;
		/// <summary>
		/// Bank keys pending acceptance: filled by DownloadBankKeys or lazily from the contact, and
		/// written to the contact only by AcceptBankKeys.
		/// </summary>
		private EbicsPubKeyInfo m_aBankAutKey;
		private EbicsPubKeyInfo m_aBankEncKey;


		/// <summary>
		/// A null contact list becomes an empty array so the name checks in EbicsWizardFinish can
		/// enumerate it; a null contact becomes a fresh one that the wizard fills in. A remote
		/// folder allows only Void media.
		/// </summary>
		public EbicsWizard( IEbicsContactFolder aContactFolder, EbicsContact[] vContacts, EbicsContact aContact = null )
		{
			m_aContactFolder = aContactFolder ?? throw new ArgumentNullException( "aContactFolder" );
			m_vContacts = vContacts ?? new EbicsContact[0];
			m_aContact = aContact ?? new EbicsContact();

			if( IsRemoteContactFolder ) {
				m_vSupportedSecurityMediumTypes = new EbicsSecurityMediumType[] {
					EbicsSecurityMediumType.Void,
				};
			}
			else {
				m_vSupportedSecurityMediumTypes = new EbicsSecurityMediumType[] {
					EbicsSecurityMediumType.Void,
					EbicsSecurityMediumType.File,
					EbicsSecurityMediumType.SmartCard,
				};
			}
		}


		public bool IsRemoteContactFolder
		{
			// A folder that does not implement IEbicsRemoteContactFolder counts as local.
			get { return (m_aContactFolder as IEbicsRemoteContactFolder)?.IsRemote ?? false; }
		}


		public EbicsContact[] Contacts
		{
			get { return m_vContacts; }
		}


		public EbicsContact NewContact( IWin32Window aOwner, Icon aCaptionIcon, string sCaptionText )
		{
			// Starts on the Start panel, or goes straight to the medium panel when only one medium
			// type is supported.
			return ShowWizardForm( aOwner, aCaptionIcon, sCaptionText, _GetStartPanelNumber() );
		}


		public EbicsContact ImportKeyFile( IWin32Window aOwner, Icon aCaptionIcon, string sCaptionText )
		{
			return ShowWizardForm( aOwner, aCaptionIcon, sCaptionText, (int)EbicsWizardForm.EbicsWizardPanelNumbers.ImportKeyFile );
		}


		/// <summary>
		/// Returns the filled-in contact only when the form ends with OK; on cancel it returns
		/// null, and the contact object may still hold whatever the panels set.
		/// </summary>
		private EbicsContact ShowWizardForm( IWin32Window aOwner, Icon aCaptionIcon, string sCaptionText, int nStartPanelNumber )
		{
			if( sCaptionText == null ) throw new ArgumentNullException( "sCaptionText" );
			if( sCaptionText == string.Empty ) throw new ArgumentException();

			DialogResult eResult = _ShowWizardForm( aOwner, aCaptionIcon, sCaptionText, nStartPanelNumber );

			// Released on every dialog result, so a medium never outlives the form.
			if( m_aSecurityMedium != null ) {
				m_aSecurityMedium.Release();
				m_aSecurityMedium = null;
			}

			return eResult == DialogResult.OK ? m_aContact : null;
		}


		internal EbicsSecurityMediumType[] SupportedSecurityMediumTypes
		{
			get { return m_vSupportedSecurityMediumTypes; }
		}


		internal bool IsSupportedSecurityMediumType( EbicsSecurityMediumType nType )
		{
			return Array.IndexOf( m_vSupportedSecurityMediumTypes, nType ) >= 0;
		}


		internal IEbicsSecurityMedium SecurityMedium
		{
			get { return m_aSecurityMedium; }
		}


		internal EbicsContact Contact
		{
			get { return m_aContact; }
		}


		internal bool CreateKeyFile
		{
			get { return m_fCreateKeyFile; }
		}


		internal bool DidSendUserKeys
		{
			get { return m_fDidSendUserKeys; }
		}


		internal EbicsVersionInfo[] VersionInfos
		{
			get { return m_vVersionInfos; }
		}


		/// <summary>
		/// Undoes medium selection and key transfer state so the medium panels can be run again:
		/// the medium is released, flags and cached bank keys are cleared, and the contact expels
		/// its medium.
		/// </summary>
		internal void ResetContext()
		{
			if( m_aSecurityMedium != null ) {
				m_aSecurityMedium.Release();
				m_aSecurityMedium = null;
			}

			m_fCreateKeyFile = false;
			m_fDidSendUserKeys = false;
			m_aBankAutKey = null;
			m_aBankEncKey = null;

			if( m_aContact != null ) m_aContact.ExpulseSecurityMedium();
			m_fDidSendUserKeys = false;
		}


		/// <summary>
		/// On a failed Create nothing is adopted and the wizard state is unchanged.
		/// </summary>
		internal bool SelectVoidSecMedia( string sPassword )
		{
			const string sSecMediaID = null;  // Void media have no ID.

			EbicsSecurityMediumVoid aSecMedia = new EbicsSecurityMediumVoid( m_aContact );
			if( !aSecMedia.Create( sSecMediaID, sPassword ) ) return false;

			m_aContact.AdoptSecurityMedium( aSecMedia );
			m_aSecurityMedium = aSecMedia;
			m_aContact.SecurityMediumID = sSecMediaID;

			return true;
		}


		/// <summary>
		/// For an existing file it tries EbicsSecurityMediumFileSMB first and falls back to
		/// EbicsSecurityMediumFile, keeping the first one whose Select succeeds. For a missing file
		/// it only prepares a medium and records the file name as the medium ID; the file itself is
		/// created later by OpenKeyFile.
		/// </summary>
		internal bool SelectKeyFile( string sFileName, bool fAllowExisting = true )
		{
			if( System.IO.File.Exists(sFileName) ) {
				// The caller can forbid existing files, in which case the user is told and nothing
				// is selected.
				if( fAllowExisting == false ) {
					_ShowMessage( string.Empty, Txt.Format("EbicsWizard_SelectKeyFileAlreadyExists", sFileName), MessageBoxIcon.Information );
					return false;
				}

				m_fCreateKeyFile = false;

				EbicsSecurityMediumFileSMB aSecMedia = new EbicsSecurityMediumFileSMB();
				bool fOk = aSecMedia.Select( sFileName );
				if( fOk ) {
					m_aContact.AdoptSecurityMedium( aSecMedia );
					m_aSecurityMedium = aSecMedia;
					return true;
				}
	
				EbicsSecurityMediumFile aSftKeyFile = new EbicsSecurityMediumFile();
				fOk = aSftKeyFile.Select( sFileName );
				if( fOk ) {
					m_aContact.AdoptSecurityMedium( aSftKeyFile );
					m_aSecurityMedium = aSftKeyFile;
					return true;
				}
				else {
					_ShowMessage( string.Empty, Txt.Format("EbicsWizard_SelectKeyFileFailed", sFileName), MessageBoxIcon.Information );
					return false;
				}
			}

			// Creation is deferred because the password is not known yet.
			m_fCreateKeyFile = true;
			m_aSecurityMedium = new EbicsSecurityMediumFileSMB();
			m_aContact.AdoptSecurityMedium( m_aSecurityMedium );
			m_aContact.SecurityMediumID = sFileName;

			return true;
		}


		/// <summary>
		/// Needs a medium selected by SelectKeyFile first, since it reads m_aSecurityMedium and
		/// m_fCreateKeyFile. A new file is created under the stored medium ID; an existing one is
		/// authenticated, and on failure the error text is built from the medium's LastError.
		/// </summary>
		internal bool OpenKeyFile( string sPassword )
		{
			bool fOk = false;
			if( m_fCreateKeyFile ) {
				fOk = m_aSecurityMedium.Create( m_aContact.SecurityMediumID, sPassword );
				if( !fOk ) {
					_ShowMessage( string.Empty, Txt.Format("EbicsWizard_CreateKeyFileFailed", m_aContact.SecurityMediumID) );
				}
			}
			else {
				fOk = m_aSecurityMedium.Authenticate( sPassword );
				if( !fOk ) {
					string sMessage = EbicsSecurityMediumError.GetErrorText( m_aContact.SecurityMediumType,
					                                                         m_aContact.SecurityMediumID,
					                                                         m_aSecurityMedium.LastError );
					_ShowMessage( string.Empty, sMessage );
				}

				m_aContact.AdoptSecurityMedium( m_aSecurityMedium );
			}
			return fOk;
		}


		/// <summary>
		/// The contact takes over the key file, with expulsion of a current medium and ambiguity
		/// allowed; the medium is then rebuilt from the contact and authenticated with the same
		/// password. The result is that of the authentication.
		/// </summary>
		internal bool ImportKeyFile( string sFileName, string sPassword, out string sErrorMessage )
		{
			bool fOk = m_aContact.AdoptSecurityKeyFile( sFileName, sPassword, fAllowExpulsion: true, fAllowAmbiguity: true, out sErrorMessage );
			if( !fOk ) return false;

			m_aSecurityMedium = m_aContact.CreateSecurityMedium();
			fOk = m_aSecurityMedium.Authenticate( sPassword );
			return fOk;
		}


		/// <summary>
		/// Selects the card by ID, then authenticates it. A null PIN means AuthenticateSecure is
		/// called while a prompt window is shown, and the window is disposed afterwards. On failure
		/// the card is released; on success the contact's medium type and ID are set and the card
		/// becomes the wizard's medium.
		/// </summary>
		internal bool OpenSmartCard( Form aOwnerForm, string sSecMediaID, string sPin ) 
		{
			EbicsSecurityMediumSeccos aSecMedia = new EbicsSecurityMediumSeccos();
			bool fOk = aSecMedia.Select( sSecMediaID );
			if( !fOk ) {
				string sMessage = EbicsSecurityMediumError.GetErrorText( EbicsSecurityMediumType.SmartCard, sSecMediaID,
																	     aSecMedia.LastError );
				_ShowMessage( aOwnerForm.Text, sMessage );
				return false;
			}

			if( sPin == null ) {
				Form aPromptForm = EbicsMessageBox.ShowPrompt( aOwnerForm, Txt.Get("EbicsWizard_PinPromptClass2") );
				fOk = aSecMedia.AuthenticateSecure();
				aPromptForm.Hide();
				aPromptForm.Dispose();
			}
			else {
				fOk = aSecMedia.Authenticate( sPin );
			}

			if( !fOk ) {
				aSecMedia.Release();

				string sMessage = EbicsSecurityMediumError.GetErrorText( EbicsSecurityMediumType.SmartCard, sSecMediaID,
																	     aSecMedia.LastError );
				_ShowMessage( aOwnerForm.Text, sMessage );
				return false;
			}

			m_aContact.SecurityMediumType = EbicsSecurityMediumType.SmartCard;
			m_aContact.SecurityMediumID = sSecMediaID;
			m_aSecurityMedium = aSecMedia;

			return true;
		}


		internal EbicsVersion RequestHostInfos( Form aOwnerForm, string sHostID, string sHostURL )
		{
			// H000 is the failure result callers receive when the ping throws.
			EbicsVersion eOffer = EbicsVersion.H000;
			m_vVersionInfos = null;

			Form aProgressForm = EbicsAdmin.ShowProgressForm( aOwnerForm, Txt.Get("EbicsWizard_RequestHostInfo") );
			try {
				EbicsPing aPing = new EbicsPing();
				aPing.HostID = sHostID;
				aPing.HostURL = sHostURL;

				aPing.Send( new EbicsTransportWin32() );
				TraceAppend( aPing.TraceText );

				// H004 is offered when the host lists it or returns no version list at all.
				eOffer = EbicsVersion.H004;
				m_vVersionInfos = aPing.Versions;
				// Otherwise the infos are sorted, and the loop scans from the end for the first
				// version not above H005. For example, if the sorted array ends with H006 and then
				// H005, the loop skips H006 and offers H005. If none qualifies, H004 stays the
				// offer.
				if( m_vVersionInfos != null && !m_vVersionInfos.Any(v => v.ProtocolVersion == eOffer) ) {
					Array.Sort( m_vVersionInfos );

					for( int i = m_vVersionInfos.Length - 1;  i >= 0;  --i ) {
						EbicsVersion eVersion = m_vVersionInfos[i].ProtocolVersion;
						if( eVersion <= EbicsVersion.H005 ) {
							eOffer = eVersion;
							break;
						}
					}
				}
			}
			catch( Exception x ) {

				// The progress form is closed on both the error path and the normal path.
				aProgressForm.Close();
				_ShowException( aOwnerForm.Text, x );
				return EbicsVersion.H000;

			}

			aProgressForm.Close();
			return eOffer;
		}


		/// <summary>
		/// Checks run in order: any of the three user keys missing, then any key failing
		/// ValidateKeys, then whether an INI letter is still needed.
		/// </summary>
		internal EbicsUserKeysStatus GetUserKeysStatus()
		{
			if( m_aContact == null ) return EbicsUserKeysStatus.KeysMissing;

			EbicsPubKeyInfo aUserSigKey = m_aContact.UserSignaturePubKey;
			EbicsPubKeyInfo aUserEncKey = m_aContact.UserEncryptionPubKey;
			EbicsPubKeyInfo aUserAutKey = m_aContact.UserAuthenticationPubKey;
			if( aUserSigKey == null || aUserEncKey == null || aUserAutKey == null ) {
				return EbicsUserKeysStatus.KeysMissing;
			}

			if( aUserSigKey.ValidateKeys() == false || aUserEncKey.ValidateKeys() == false || aUserAutKey.ValidateKeys() == false ) {
				return EbicsUserKeysStatus.KeysInvalid;
			}

			return m_aContact.IniLetterNeeded ? EbicsUserKeysStatus.KeysIniLetterNeeded : EbicsUserKeysStatus.KeysReady;
		}


		/// <summary>
		/// Sends the INI order and then the HIA order on separate transports. Either call may
		/// return null, and that order is then skipped. Results are shown together in one box, and
		/// the return value is null when no order failed.
		/// </summary>
		internal string SendUserKeys( Form aOwnerForm )
		{
			EbicsOrderINI aOrderINI = null;
			EbicsOrderHIA aOrderHIA = null;

			string sMessageINI = null;
			string sMessageHIA = null;

			Form aProgressForm = EbicsAdmin.ShowProgressForm( aOwnerForm, Txt.Get("EbicsWizard_SendUserKeys") );
			try {
				aOrderINI = m_aContact.SendUserKey( m_aSecurityMedium, new EbicsTransportWin32() );
				if( aOrderINI != null ) {
					TraceAppend( aOrderINI.TransactionTraceText );

					sMessageINI = EbicsUtil.EvaluateOrderResult( aOrderINI );
					// The flag is ORed, so a success of either order is enough to skip the bank
					// key panel later.
					m_fDidSendUserKeys |= aOrderINI.Success;
				}

				aOrderHIA = m_aContact.SendSystemKeys( m_aSecurityMedium, new EbicsTransportWin32() );
				if( aOrderHIA != null ) {
					TraceAppend( aOrderHIA.TransactionTraceText );

					sMessageHIA = EbicsUtil.EvaluateOrderResult( aOrderHIA );
					m_fDidSendUserKeys |= aOrderHIA.Success;
				}
			}
			catch( Exception x ) {

				aProgressForm.Close();
				_ShowException( aOwnerForm.Text, x );
				// On an exception the message is both shown and returned, and the flag keeps
				// whatever the INI step may already have set.
				return x.Message;

			}

			aProgressForm.Close();

			StringBuilder sbMessage = new StringBuilder();
			if( sMessageINI != null ) sbMessage.Append( sMessageINI );

			if( sMessageHIA != null ) {
				// Two line breaks leave a blank line between the INI and HIA texts.
				if( sbMessage.Length > 0 ) { sbMessage.AppendLine(); sbMessage.AppendLine(); }
				sbMessage.Append( sMessageHIA );
			}

			if( sbMessage.Length > 0 ) {
				_ShowMessage( aOwnerForm.Text, sbMessage.ToString() );
			}

			string sError = null;
			if( aOrderINI != null && !aOrderINI.Success ) sError = EbicsUtil.EvaluateOrderResult( aOrderINI );
			// If both orders failed, the HIA text overwrites the INI text, so only the last
			// failure is returned.
			if( aOrderHIA != null && !aOrderHIA.Success ) sError = EbicsUtil.EvaluateOrderResult( aOrderHIA );
			return sError;
		}


		/// <summary>
		/// The nullable result of EbicsBackupKeysForm.BackupKeys is passed through unchanged.
		/// </summary>
		internal bool? BackupUserKeys( Form aOwnerForm )
		{
			return EbicsBackupKeysForm.BackupKeys( m_aContact, aOwnerForm );
		}


		/// <summary>
		/// Errors are shown with the contact name as caption and are not rethrown.
		/// </summary>
		internal void PrintUserKeysIniLetter()
		{
			try {
				EbicsAdmin.GenerateUserKeysIniLetter( m_aContact );
			}
			catch( Exception x ) {
				_ShowException( m_aContact.ContactName, x );
			}
		}


		internal string GetBankAutKeyFingerprint()
		{
			// Falls back to the key already stored on the contact when nothing was downloaded;
			// null means no key is available.
			if( m_aBankAutKey == null ) m_aBankAutKey = m_aContact.BankAuthenticationPubKey;
			return m_aBankAutKey != null ? EbicsUtil.FormatFingerprint( m_aContact, m_aBankAutKey ) : null;
		}


		internal string GetBankEncKeyFingerprint()
		{
			if( m_aBankEncKey == null ) m_aBankEncKey = m_aContact.BankEncryptionPubKey;
			return m_aBankEncKey != null ? EbicsUtil.FormatFingerprint( m_aContact, m_aBankEncKey ) : null;
		}


		/// <summary>
		/// The downloaded keys are kept only in the wizard fields, and the contact is not changed
		/// until AcceptBankKeys. On an exception the fields keep their previous values.
		/// </summary>
		internal void DownloadBankKeys( Form aOwnerForm )
		{
			EbicsOrderHPB aOrderHPB = null;

			Form aProgressForm = EbicsAdmin.ShowProgressForm( aOwnerForm, Txt.Get("EbicsWizard_DownloadBankKeys") );
			try {
				aOrderHPB = m_aContact.DownloadBankKeys( m_aSecurityMedium, new EbicsTransportWin32() );
				if( aOrderHPB != null ) {
					TraceAppend( aOrderHPB.TransactionTraceText );
					EbicsMessageBox.ShowOrderResult( aOwnerForm, aOwnerForm.Text, aOrderHPB );

					m_aBankAutKey = aOrderHPB.AuthenticationPubKeyInfo;
					m_aBankEncKey = aOrderHPB.EncryptionPubKeyInfo;
				}
			}
			catch( Exception x ) {

				aProgressForm.Close();
				_ShowException( aOwnerForm.Text, x );
				return;

			}

			aProgressForm.Close();
		}


		/// <summary>
		/// Both keys are assigned between BeginUpdate and EndUpdate. Null fields overwrite the
		/// contact's keys with null.
		/// </summary>
		internal void AcceptBankKeys()
		{
			m_aContact.BeginUpdate();

			m_aContact.BankAuthenticationPubKey = m_aBankAutKey;
			m_aContact.BankEncryptionPubKey = m_aBankEncKey;

			m_aContact.EndUpdate();
		}


		/// <summary>
		/// A remote folder supports only Void, so it goes straight to VoidPassword. Any list with
		/// more than one type starts at Start.
		/// </summary>
		private int _GetStartPanelNumber()
		{
			if( m_vSupportedSecurityMediumTypes.Length == 1 ) switch( m_vSupportedSecurityMediumTypes[0] ) {
				case EbicsSecurityMediumType.Void: return (int)EbicsWizardForm.EbicsWizardPanelNumbers.VoidPassword;
				case EbicsSecurityMediumType.File: return (int)EbicsWizardForm.EbicsWizardPanelNumbers.KeyFilePassword;
				case EbicsSecurityMediumType.SmartCard: return (int)EbicsWizardForm.EbicsWizardPanelNumbers.SmartCard;
			}
			return (int)EbicsWizardForm.EbicsWizardPanelNumbers.Start;
		}


		/// <summary>
		/// The form is disposed by the using block as soon as the modal ShowWizard returns.
		/// </summary>
		private DialogResult _ShowWizardForm( IWin32Window aOwner, Icon aCaptionIcon, string sCaptionText, int nStartPanelNumber )
		{
			using( EbicsWizardForm aForm = new EbicsWizardForm() ) {

				aForm.Text = sCaptionText;
				aForm.Icon = aCaptionIcon;
				return aForm.ShowWizard( aOwner, this, nStartPanelNumber );

			}
		}


		/// <summary>
		/// ToString includes the exception type and stack trace, not only the message.
		/// </summary>
		private static void _ShowException( string sCaption, Exception x )
		{
			_ShowMessage( sCaption, x.ToString() );
		}


		/// <summary>
		/// Exclamation is the default icon; callers pass Information for notices.
		/// </summary>
		private static void _ShowMessage( string sCaption, string sMessage, MessageBoxIcon nIcon = MessageBoxIcon.Exclamation )
		{
			MessageBox.Show( sMessage, sCaption, MessageBoxButtons.OK, nIcon, MessageBoxDefaultButton.Button1 );
		}
	}





	/// <summary>
	/// Last wizard panel: it proposes a unique contact name and writes the confirmed name to the
	/// contact.
	/// </summary>
	internal class EbicsWizardFinish : EbicsWizardPanel
	{
		private ThemeTextBox m_aContactNameTextBox = null;



		public EbicsWizardFinish()
		{
			PanelFinish = true;

			// Panel layout:
			AddHeading( Txt.Get("EbicsWizardFinish_Heading") );
			AddBodyText( Txt.Get("EbicsWizardFinish_Info") );
			AddSubHeading( Txt.Get("EbicsWizardFinish_ContactNameHeading") );
			AddBodyText( Txt.Get("EbicsWizardFinish_ContactNameBodyText") );
			m_aContactNameTextBox = AddTextBox(null);
			m_aContactNameTextBox.TextChanged += new EventHandler( ContactNameTextBox_TextChanged );
			m_aContactNameTextBox.KeyPress += new KeyPressEventHandler( ContactNameTextBox_KeyPress );
			AddBodyText( Txt.Get("EbicsWizardFinish_FinishBodyText") );
		}



		/// <summary>
		/// Runs on each entry to the panel, replacing whatever the box held with a fresh
		/// suggestion.
		/// </summary>
		protected override void OnPanelEnter( EbicsWizard aWizard )
		{
			m_aContactNameTextBox.Text = _SuggestContactName( aWizard );
		}



		/// <summary>
		/// Selecting all the text lets typing replace the suggestion directly.
		/// </summary>
		protected override void OnPanelActivate( EbicsWizard aWizard )
		{
			m_aContactNameTextBox.SelectAll();
			m_aContactNameTextBox.Select();

			_UpdateNextButton();
		}



		/// <summary>
		/// The Next button only checks for a non-zero length, so a name of only spaces reaches this
		/// method and is rejected here after trimming. Names that are duplicates of existing
		/// contacts are rejected too.
		/// </summary>
		protected override bool OnPanelNext( EbicsWizard aWizard )
		{
			string sContactName = m_aContactNameTextBox.Text.Trim();
			if( sContactName == string.Empty ) {
				MsgBox.ShowInfo( "EbicsWizardFinish_ContactNameRequired" );
				m_aContactNameTextBox.Select();
				return false;
			}

			if( _IsUniqueContactName(aWizard.Contacts, sContactName) == false ) {
				MsgBox.ShowInfo( "EbicsWizardFinish_ContactNameDuplicate" );
				m_aContactNameTextBox.SelectAll();
				m_aContactNameTextBox.Select();
				return false;
			}

			aWizard.Contact.ContactName = sContactName;
			return true;
		}



		private void ContactNameTextBox_TextChanged( object sender, EventArgs e )
		{
			_UpdateNextButton();
		}



		private void ContactNameTextBox_KeyPress( object sender, KeyPressEventArgs e )
		{
			// Enter advances the wizard, and Handled stops the key from reaching the text box.
			if( e.KeyChar == '\r' ) {
				Wizard.Next();
				e.Handled = true;
			}
		}



		private void _UpdateNextButton()
		{
			// Next is enabled only while the box holds at least one character.
			Wizard.NextEnabled = m_aContactNameTextBox.TextLength > 0;
		}



		/// <summary>
		/// Uses the contact's existing name first, then the file name of a key file's medium ID,
		/// then the localized default name, and makes the result unique among the folder's
		/// contacts.
		/// </summary>
		private static string _SuggestContactName( EbicsWizard aWizard )
		{
			string sContactName = aWizard.Contact.ContactName;
			if( sContactName == null && aWizard.Contact.SecurityMediumType == EbicsSecurityMediumType.File ) {
				sContactName = System.IO.Path.GetFileName( aWizard.Contact.SecurityMediumID );
			}
			if( sContactName == null ) {
				sContactName = Txt.Get("EbicsWizardFinish_DefaultContactName");
			}

			return _CreateUniqueContactName( aWizard.Contacts, sContactName );
		}



		/// <summary>
		/// Appends " 2", " 3" and so on to the base name until no contact has that name. For
		/// example, with "Bank" and "Bank 2" taken, it returns "Bank 3".
		/// </summary>
		private static string _CreateUniqueContactName( IEnumerable<EbicsContact> vContacts, string sBaseName )
		{
			string sContactName = sBaseName;

			int nCount = 2;
			while( _IsUniqueContactName(vContacts, sContactName) == false ) {
				sContactName = sBaseName + " " + nCount;
				++nCount;
			}

			return sContactName;
		}



		/// <summary>
		/// Uses default string equality, so the match is case-sensitive: "Bank" and "bank" count as
		/// different names.
		/// </summary>
		private static bool _IsUniqueContactName( IEnumerable<EbicsContact> vContacts, string sContactName )
		{
			return vContacts.Select(c => c.ContactName).Contains(sContactName) == false;
		}
	}





	/// <summary>
	/// Maps panel numbers to panel instances and to the panel that follows each one, with the
	/// EbicsWizard passed as Context.
	/// </summary>
	internal class EbicsWizardForm : WizardForm
	{
		protected override int OnGetNextPanelNumber( int nPanelNumber )
		{
			EbicsWizard aWizard = (EbicsWizard)Context;

			EbicsWizardPanelNumbers eNextPanelNumber;
			switch( (EbicsWizardPanelNumbers)nPanelNumber ) {
				// In this table, Start has no successor panel.
				case EbicsWizardPanelNumbers.Start:
					eNextPanelNumber = EbicsWizardPanelNumbers.None;
					break;
				case EbicsWizardPanelNumbers.KeyFile:
					eNextPanelNumber = EbicsWizardPanelNumbers.KeyFilePassword;
					break;
				case EbicsWizardPanelNumbers.KeyFilePassword:
				case EbicsWizardPanelNumbers.VoidPassword:
					eNextPanelNumber = EbicsWizardPanelNumbers.HostInfo;
					break;
				case EbicsWizardPanelNumbers.SmartCard:
					eNextPanelNumber = EbicsWizardPanelNumbers.HostInfo;
					break;
				case EbicsWizardPanelNumbers.ImportKeyFile:
					eNextPanelNumber = EbicsWizardPanelNumbers.HostInfo;
					break;
				case EbicsWizardPanelNumbers.HostInfo:
					eNextPanelNumber = EbicsWizardPanelNumbers.UserInfo;
					break;
				case EbicsWizardPanelNumbers.UserInfo:
					eNextPanelNumber = EbicsWizardPanelNumbers.VersionInfo;
					break;
				case EbicsWizardPanelNumbers.VersionInfo:
					eNextPanelNumber = EbicsWizardPanelNumbers.InitUserKeys;
					break;
				case EbicsWizardPanelNumbers.InitUserKeys:
					// If the user keys were sent, the bank key panel is skipped.
					eNextPanelNumber = aWizard.DidSendUserKeys ? EbicsWizardPanelNumbers.Finish : EbicsWizardPanelNumbers.InitBankKeys;
					break;
				case EbicsWizardPanelNumbers.InitBankKeys:
					eNextPanelNumber = EbicsWizardPanelNumbers.Finish;
					break;
				case EbicsWizardPanelNumbers.Finish:
				default:
					eNextPanelNumber = EbicsWizardPanelNumbers.None;
					break;
			}

			return (int)eNextPanelNumber;
		}



		/// <summary>
		/// A number without a case yields a null panel.
		/// </summary>
		protected override WizardPanel OnCreateWizardPanel( int nPanelNumber )
		{
			WizardPanel aPanel = null;

			switch( (EbicsWizardPanelNumbers)nPanelNumber ) {
				case EbicsWizardPanelNumbers.Start:             aPanel = new EbicsWizardStart();            break;
				case EbicsWizardPanelNumbers.KeyFile:           aPanel = new EbicsWizardKeyFile();          break;
				case EbicsWizardPanelNumbers.VoidPassword:      aPanel = new EbicsWizardVoidPassword();     break;
				case EbicsWizardPanelNumbers.KeyFilePassword:   aPanel = new EbicsWizardKeyFilePassword();  break;
				case EbicsWizardPanelNumbers.SmartCard:         aPanel = new EbicsWizardSmartCard();        break;
				case EbicsWizardPanelNumbers.ImportKeyFile:     aPanel = new EbicsWizardImportKeyFile();    break;
				case EbicsWizardPanelNumbers.HostInfo:          aPanel = new EbicsWizardHostInfo();         break;
				case EbicsWizardPanelNumbers.UserInfo:          aPanel = new EbicsWizardUserInfo();         break;
				case EbicsWizardPanelNumbers.VersionInfo:       aPanel = new EbicsWizardVersionInfo();      break;
				case EbicsWizardPanelNumbers.InitUserKeys:      aPanel = new EbicsWizardInitUserKeys();     break;
				case EbicsWizardPanelNumbers.InitBankKeys:      aPanel = new EbicsWizardInitBankKeys();     break;
				case EbicsWizardPanelNumbers.Finish:            aPanel = new EbicsWizardFinish();           break;
			}

			return aPanel;
		}



		/// <summary>
		/// Panel numbers travel as ints through the form; None (0) means there is no next panel.
		/// </summary>
		internal enum EbicsWizardPanelNumbers : int
		{
			None                = 0,
			Start               = 1,
			KeyFile             = 2,
			VoidPassword        = 3,
			KeyFilePassword     = 4,
			SmartCard           = 5,
			ImportKeyFile       = 6,
			HostInfo            = 7,
			UserInfo            = 8,
			VersionInfo         = 9,
			InitUserKeys        = 10,
			InitBankKeys        = 11,
			Finish              = 12,
		}
	}
}
