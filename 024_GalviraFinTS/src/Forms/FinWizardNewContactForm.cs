using System;
using System.Windows.Forms;

namespace Galvira.FinTS.Forms
{
	/// <summary>
	/// Holds the settings gathered across pages and decides which page follows which.
	/// </summary>
	internal class FinWizardNewContactForm : FinWizardForm
	{
		//Settings from the Startup and SelectSecurityMedia wizard pages

		internal FinSecurityMediaType		SecMediaType;
		internal FinSecurityMediaSmartCardApp CardApp;
		internal string						CardReaderName;
		internal	string					KeyFileName;
		internal	string					UserName;
		internal	bool					EnableSecurePinEntry;
	
		//Internal settings to facilitate page navigation

		internal int						ContactIndex;
		/// <summary>
		/// Set when a page or auto-configuration alters Contact; the SelectVersion transition
		/// writes it back to the media once and clears it.
		/// </summary>
		internal bool						ContactChanged;
		/// <summary>
		/// Set by the user key page when an Ini letter was created for unverified keys.
		/// </summary>
		internal bool						IniWait;
		internal bool						ExpertMode;
		
		//CTOR

		internal FinWizardNewContactForm(FinAdmin aAdmin) 
		  : base(aAdmin,"Neuer HBCI/FinTS Bankzugang...")
		{
		}
		
		/// <summary>
		/// Every field is reset before each showing, so a reused form does not carry choices from
		/// the previous run. CardApp and CardReaderName are not reset.
		/// </summary>
		internal new DialogResult ShowDialog()
		{
			SecMediaType	= FinSecurityMediaType.None;
			KeyFileName		= null;
			UserName		= null;
			EnableSecurePinEntry = false;

			// -1 marks a contact created fresh rather than taken from a media slot.
			ContactIndex	= -1;
			ContactChanged	= false;
			IniWait			= false;
			ExpertMode		= false;

			return base.ShowDialog();
		}

		//IMPLEMENTATION

		protected override FinWizardPanel OnCreateWizardPanel(int nState)
		{
			FinWizardPanel	panel = null;
		
			switch((FinWizardState) nState)
			{
				case FinWizardState.SelectSecurityMedia:
					panel = new FinWizardSelectSecurityMedia();
					break;
				case FinWizardState.SelectSmartCard:
					panel = new FinWizardSelectSmartCard();
					break;
				case FinWizardState.VerifySmartCard:
					panel = new FinWizardVerifySmartCard();
					break;
				case FinWizardState.SelectKeyFile:
					panel = new FinWizardSelectKeyFile();
					break;
				case FinWizardState.Passphrase:
					panel = new FinWizardPassphrase();
					break;
				case FinWizardState.SelectContactIndex:
					panel = new FinWizardSelectContactIndex();
					break;
				case FinWizardState.SelectBankCode:
					panel = new FinWizardSelectBankCode();
					break;
				case FinWizardState.SelectUser:
					panel = new FinWizardSelectUser();
					break;
				case FinWizardState.SelectCommAddress:
					panel = new FinWizardSelectCommAddress();
					break;
				case FinWizardState.SelectVersion:
					panel = new FinWizardSelectVersion();
					break;
				case FinWizardState.InitBankKeys:
					panel = new FinWizardInitBankKeys();
					break;
				case FinWizardState.InitUserKeys:
					panel = new FinWizardInitUserKeys();
					break;
				case FinWizardState.Finish:
					panel = new FinWizardFinish();
					break;
			}

			return panel;
		}
		
		protected override int OnDetermineNextState(int nState, ref bool fNeverComeBack)
		{
			FinWizardState stateNext = FinWizardState.Null;
			
			switch((FinWizardState) nState)
			{
				///////////////////////
				//Setup state engine

				case FinWizardState.Null:
					stateNext = FinWizardState.SelectSecurityMedia;
					break;
				case FinWizardState.SelectSmartCard:
					stateNext = FinWizardState.VerifySmartCard;
					break;
				case FinWizardState.SelectKeyFile:
					stateNext = FinWizardState.Passphrase;
					break;
				
				/////////////////////////
				// Obtain the Contact
				
				case FinWizardState.VerifySmartCard:
				case FinWizardState.Passphrase:
				{
					//Get the index into the SecMedia.Contact array

					int n = SecMedia.ContactCapacity;

					// More than one slot means the user must pick a slot. Exactly one slot is
					// taken directly. Zero slots means the media keeps no contacts, so a new
					// contact is built around the entered user name.
					if(n > 1)
						stateNext = FinWizardState.SelectContactIndex;
					else if(n == 1)
					{
						ContactIndex = 0;
						Contact = SecMedia.ObtainContact(0);
						ContactChanged = false;
						stateNext = FinWizardState.SelectBankCode;
					}
					else
					{
						ContactIndex = -1;
						Contact = SecMedia.CreateContact();
						Contact["UserName"] = UserName;
						ContactChanged = false;
						stateNext = FinWizardState.SelectBankCode;
					}
				}
				break;

				/////////////////////////
				// AutoConfigure the Contact

				case FinWizardState.SelectContactIndex:
					stateNext = FinWizardState.SelectBankCode;
					break;

				case FinWizardState.SelectBankCode:
					stateNext = FinWizardState.SelectUser;
					break;
				
				case FinWizardState.SelectUser:
					// When the address was configured automatically, fall through and immediately
					// decide on the version page as well.
					if(_ShallDoCommAddress())
						stateNext = FinWizardState.SelectCommAddress;
					else
						goto case FinWizardState.SelectCommAddress;
				break;

				case FinWizardState.SelectCommAddress:
					if(_ShallDoVersion())
						stateNext = FinWizardState.SelectVersion;
					else
						goto case FinWizardState.SelectVersion;
				break;
						
				case FinWizardState.SelectVersion:

					//Save any changes to the Contact in the SecMedia

					if(ContactChanged && SecMedia != null
						&& (SecMedia.Capabilities & FinSecurityMediaCaps.CanStoreContact) != 0)
						{
							try
							{
								SecMedia.StoreContact(ContactIndex,Contact);
							}
							catch(FinSecurityException)
							{
								//An error is expected if the wizard had to go back
								//and the user changed the passphrase or key file/path.
							}

							// Cleared even after a failed store, so that moving forward again does
							// not retry.
							ContactChanged = false;
						}

					if(Contact.IsRSA)
					{
						if(_ShallDoBankKeys())
							stateNext = FinWizardState.InitBankKeys;
						else if(_ShallDoUserKeys())
						{
							stateNext = FinWizardState.InitUserKeys;
							// Once user keys are being submitted, the wizard cannot return to
							// earlier pages.
							fNeverComeBack = true;
						}
						else
							stateNext = FinWizardState.Finish;
					}
					else if(Contact.IsPinTan)
					{
						stateNext = FinWizardState.Finish;
					}
					else
					{
						stateNext = FinWizardState.Finish;
					}
					
					break;

				//This state occurs after InitBankKeys.
				case FinWizardState.InitBankKeys:

					if(Contact.IsPinTan)
						stateNext = FinWizardState.Finish;
					else if(_ShallDoUserKeys())
					{
						stateNext = FinWizardState.InitUserKeys;
						fNeverComeBack = true;
					}
					else
						stateNext = FinWizardState.Finish;
					
					break;
				
				case FinWizardState.InitUserKeys:
					stateNext = FinWizardState.Finish;
					break;

				case FinWizardState.Finish:
					break;
			}

			return (int) stateNext;
		}

		//If we know enough about the host and the user to build the CommAddress,
		//autoconfig it now. If the user doesn't want to skip this page, honor that.
		private bool _ShallDoCommAddress()
		{
			// Without server information there is nothing to configure automatically, and expert
			// mode always shows the page.
			if(ExpertMode || ServerInfo == null)
				return true;

			FinCommService	service = Contact.CommService;
			string			address = Contact.CommAddress;
			string			func	= Contact.FilterFunction;
			
			FinCommService serviceNew;
			string addressNew, funcNew;

			// No security media means PIN/TAN over HTTPS with the "MIM" filter; any media uses
			// plain TCP with no filter.
			if(SecMediaType == FinSecurityMediaType.None)
			{
				serviceNew = FinCommService.Https;
				addressNew = ServerInfo.HttpCommAddress;
				funcNew = "MIM";
			}
			else
			{
				serviceNew = FinCommService.TcpIp;
				addressNew = ServerInfo.TcpCommAddress;
				funcNew = null;
			}

			// An empty contact address is filled in from the server information. The page is shown
			// only if the server has no address of that kind either.
			if(service == FinCommService.Null || string.IsNullOrEmpty(address))
			{
				if(string.IsNullOrEmpty(addressNew))
					return true;

				Contact.SetCommService(serviceNew,addressNew);
				Contact.SetFilterFunction(funcNew);
				ContactChanged = true;

				return false;
			}
			else
			{
				if(string.IsNullOrEmpty(addressNew))
					return false;

				// When an existing setting differs from what the server suggests, show the page so
				// the user decides rather than having it overwritten silently.
				if(service != serviceNew ||	address != addressNew || func != funcNew)
					return true;

				return false;
			}
		}


		//If we know enough about the host server, default the FinTS version. 
		//Auto-detect the RDH version. If the user doesn't want to skip this page, 
		//honor that.
		private bool _ShallDoVersion()
		{
			if(ExpertMode || ServerInfo == null)
				return true;

			if(!Contact.HaveFinTSVersion)
			{
				Contact.FinTSVersion = ServerInfo.Version;
				ContactChanged = true;
			}
			
			// Once both procedure code and version are known, the version page is skipped.
			if(Contact.HaveSecurityProcCode && Contact.HaveSecurityProcVersion)
				return false;
			
			if(SecMediaType != FinSecurityMediaType.None)
			{
				// Versions below 300 only get RDH version 1 here, so it is set without asking.
				if(Contact.FinTSVersion < 300)
				{
					Contact.SecurityProcCode = "RDH";
					Contact.SecurityProcVersion = 1;
					Contact.CustSysStat = 1;
					ContactChanged = true;
					return false;
				}
				
				FinBanksRdhVersionSet v = FinBanksRdhVersionSet.All;

				if(ServerInfo != null && ServerInfo.RdhVersionSet != FinBanksRdhVersionSet.None)
					v	= ServerInfo.RdhVersionSet;
	
				FinSecurityProfile[] profiles 
					=  FinAdminUtil.GetProfiles(SecMedia,Contact,v);
		
				// Only a single matching profile can be chosen automatically; zero or several
				// profiles need the page.
				if(profiles != null && profiles.Length == 1)
				{
					Contact.SecurityProcCode = profiles[0].SecurityProcCode;
					Contact.SecurityProcVersion = profiles[0].SecurityProcVersion;
					Contact.CustSysStat = 1;
					ContactChanged = true;
					return false;
				}

				//If we got here we can't auto-detect yet so do the page
				return true;
			}
			
			// Without security media (PIN/TAN) there is no RDH procedure to choose.
			return false;
		}

		//Assume that we need to do bank keys 
		//unless the server responded with the public key material.
		private bool _ShallDoBankKeys()
		{
			FinSecureKey k = Contact.GetBankKey(FinSecureKeyType.BankAuthenticationKey);
			FinSecureKey k2 = Contact.GetBankKey(FinSecureKeyType.BankCipheringKey);

			// The bank sign key has to be active and numbered like the procedure version. The
			// hash-node key is optional, but if present it must be active too.
			if(k == null
			|| k.KeyState != FinSecureKeyState.Active || k.KeyNumber != Contact.SecurityProcVersion
			|| (k2 != null && k2.KeyState != FinSecureKeyState.Active))
				return true;

			return false;
		}

		//Assume that we need to do user keys if the keys are not yet in active use.
		private bool _ShallDoUserKeys()
		{
			// Without media, or with media lacking RSA support, there are no user keys to submit.
			if(SecMedia == null)
				return false;

			//If the security media doesn't support RSA
			if((SecMedia.Capabilities & FinSecurityMediaCaps.CanGenerateUserKeys) == 0)
				return false;

			FinSecureKey k = SecMedia.ObtainKey(Contact,FinSecureKeyType.UserCipheringKey,
				999,999);

			FinSecureKey k2 = SecMedia.ObtainKey(Contact,FinSecureKeyType.UserSignatureKey,
				999,999);

			//If we didn't used existing keys, or they weren't verified yet,
			//elevate into usable state and prompt for ini-letter.
			if(k == null || k.KeyState != FinSecureKeyState.Active
			|| k2 == null || k2.KeyState != FinSecureKeyState.Active)
			{
				return true;
			}

			//Always offer to print ini-letter on smart cards since the new cards ship
			//with unverified keys
			if(SecMediaType == FinSecurityMediaType.SmartCard
				&& SecMedia is FinSecurityMediaZKA)
			{
				return true;
			}

			return false;
		}

		internal int SuggestFinTSVersion()
		{
			if(SecMedia != null)
			{
				FinSecureKey k = SecMedia.ObtainKey(Contact,FinSecureKeyType.UserCipheringKey,
					999,999);
				
				//If using a long RSA key, suggest FinTS 3.0
				if(k != null && k.KeyLength >= 128)
					return 300;
			}

			//Suggest our mirror of the server's preferred version, or worst case, the newest
			if(ServerInfo != null)
				return ServerInfo.Version;

			// 300 is also the fallback when there is neither a key nor server information.
			return 300;
		}
	}
}
