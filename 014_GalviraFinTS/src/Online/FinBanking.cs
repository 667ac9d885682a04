/*
 * Runs FinTS online-banking work on top of FinDialog. Before it opens a dialog it authenticates
 * the contact, either through a PIN or through security media. Opening a dialog goes through a
 * retry loop that fills in whatever the contact lacks, such as TAN procedures, TAN media or a
 * customer system ID. Orders are then sent and carried through TAN steps and Verification of Payee
 * (VoP). Between public calls, an order waiting for a TAN or a VoP step is held in m_aPendingOrder
 * together with the VoP fields, and WriteXml/ReadXml persist them. The usual order of calls is
 * BeginDialog from Idle, then SendOrder, SendTan, ConfirmOrder, SendDecoupled, SendContinue or
 * SendConfirmationOfPayee, then TermDialog, with the credential manager deciding on retries via
 * ResolveResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using Galvira.Crypto;
using Galvira.Json;
using Galvira.Sepa;
using Galvira.Sepa.VerificationOfPayee;

namespace Galvira.FinTS.Online
{
	/// <summary>
	/// Adds PIN handling, TAN-process negotiation, VoP and RSA key management to the inherited
	/// dialog; the inherited State, Contact, InitDialog and ExecuteOrder do the wire work.
	/// </summary>
	public class FinBanking : FinDialog
	{
		#region PRIVATE FIELDS

		/// <summary>
		/// Receives progress lines, status segments, bank notices and failures; the constructors
		/// never leave it null, but Dispose does, which is why the logging helpers check it.
		/// </summary>
		private IFinDocket						m_aDocket;
		/// <summary>
		/// Supplies PINs and credential prompts, authenticates security media, keeps or clears the
		/// stored PIN, and through ResolveResult decides whether a failed step is retried.
		/// </summary>
		private FinCredentialManager			m_aCredentialManager;
		/// <summary>
		/// Order still waiting for a TAN, a decoupled confirmation or a VoP step; SendTan,
		/// SendDecoupled, SendContinue and SendConfirmationOfPayee all require it, and it is
		/// cleared once a result is no longer pending or the dialog is cancelled.
		/// </summary>
		private FinOrder						m_aPendingOrder;

		/// <summary>
		/// VoP option chosen for the current order by _PrepareVopOrder; m_nVopState starts equal to
		/// it and is then moved by _ExecuteOrder through Pending, CompletedConfirmationRequired,
		/// Completed or Failed.
		/// </summary>
		private FinVopProcessStep				m_nVopProcess;
		private FinVopProcessStep				m_nVopState;
		/// <summary>
		/// The opt-in or opt-out verification order sent alongside the current order, or null when
		/// no VoP applies.
		/// </summary>
		private FinVopVerificationOrder			m_aVopVerificationOrder;

		/// <summary>
		/// Set only when _Authenticate had the credential manager authenticate security media, so
		/// Dispose releases the contact once and only for media it authenticated.
		/// </summary>
		private Boolean							m_fMustReleaseContact = false;

		/// <summary>
		/// Caps the loops that resend a step while ResolveResult keeps Retry set; after five passes
		/// the last result is returned as it is.
		/// </summary>
		const int								MAXTRIES_RESOLVERESULT		= 5;
		/// <summary>
		/// Caps the setup passes in _BeginDialog, where each pass performs one step such as
		/// fetching the TAN procedure list or syncing the customer system ID.
		/// </summary>
		const int								MAXTRIES_BEGINDIALOG		= 10;
		/// <summary>
		/// A TAN media list older than this is fetched again whenever a fresh list is requested.
		/// </summary>
		const int								MAXSECONDS_TANMEDIALISTAGE	= 3600;  // 1 hour

		#endregion

		#region CREATION

		/// <summary>
		/// A null docket is replaced by a new FinDocket, so logging always has a target while the
		/// object is alive.
		/// </summary>
		public
		FinBanking(FinCredentialManager aCredentialManager, IFinDocket aDocket = null)
		{
			// The credential manager is used without null checks in many places (ResolveResult,
			// ClearStoredPin), so it is rejected here.
			if (aCredentialManager == null)
				throw new ArgumentNullException();

			m_aCredentialManager = aCredentialManager;
			m_aDocket = aDocket ?? new FinDocket();
		}

		/// <summary>
		/// Same as the other constructor, but hands the contact to FinDialog.
		/// </summary>
		public
		FinBanking(FinContact aContact, FinCredentialManager aCredentialManager, IFinDocket aDocket = null) : base(aContact)
		{
			if (aCredentialManager == null)
				throw new ArgumentNullException();

			m_aCredentialManager = aCredentialManager;
			m_aDocket = aDocket ?? new FinDocket();
		}

		protected override void
		Dispose(Boolean fDisposing)
		{
			// Releases the contact only when this instance authenticated its security media, then
			// clears the flag so a second Dispose does not release it again.
			if (m_fMustReleaseContact)
			{
				Contact?.Release();
				m_fMustReleaseContact = false;
			}

			// Dropping these references makes later calls that use the docket or credential
			// manager fail instead of acting on a disposed dialog.
			m_aDocket = null;
			m_aCredentialManager = null;
			m_aPendingOrder = null;

			base.Dispose(fDisposing);
		}

		#endregion

		#region PUBLIC METHODS

		public IFinDocket
		Docket
		{
			get { return m_aDocket; }
		}

		public FinDialogResult
		SyncContact()
		{
			//Performs an initial BeginDialog() for the sole purpose of obtaining the minimal data set for this Contact for further dialogs.

			if (State != FinDialogState.Idle)
				throw new InvalidOperationException();

			// Batching the resets between BeginUpdate and EndUpdate clears all cached bank
			// parameters, user parameters, TAN choices and the customer system ID in one update,
			// so BeginDialog must walk every setup step again.
			FinContact contact = Contact;
			contact.BeginUpdate();
			contact.BPD = null;
			contact.UPD = null;
			contact.TanProcedure = null;
			contact.SecurityFunction = 0;
			contact.AllowedSecurityFunctions = null;
			contact.TanMediaName = null;
			contact.TanMedias = null;
			contact.ResetCustSysID();
			contact.EndUpdate();

			// Runs the full BeginDialog, including its ResolveResult loop and SEPA-info fetch; the
			// dialog is then closed at once because only the refreshed contact data is wanted.
			FinDialogResult result = BeginDialog();
			if (result.IsSuccess)
			{
				TermDialog();

				//Cleanup UPD->DefaultCustID
				if (contact.UPD != null && contact.UPD.Usage == FinAcctUsage.DefinedAccounts)
				{
					//Some banks pick a non-user default CustID. Try to be smarter about making a choice here.
					String sCurrCustID = contact.DefaultCustID;
					// Example: the current default is "B" and the accounts carry "A", "B". The
					// first account sets the candidate to "A", the second matches "B" and breaks,
					// so "B" stays. With a current "C", the candidate ends as "A", the first
					// non-empty CustID.
					String sNewCustID = null;
					foreach (FinAcctInfo ai in contact.UPD)
					{
						if (String.IsNullOrEmpty(ai.CustID))
							continue;

						if (sCurrCustID == ai.CustID)
						{
							//Odd. But I guess the Bank knows its business?
							sNewCustID = sCurrCustID;
							break;
						}

						//OK, see if we can do better:
						if (String.IsNullOrEmpty(sNewCustID))
							sNewCustID = ai.CustID; //Is not current CustID, but settle for that anyway.
					}

					//If possible, select a different CustID:
					if (!String.IsNullOrEmpty(sNewCustID))
					{
						// A candidate equal to UserID is stored as null rather than as a copy of
						// the user ID.
						if (sNewCustID == contact.UserID)
						{
							//Use the Contact's design:
							contact.DefaultCustID = null;
						}
						else
						{
							//Select another account:
							contact.DefaultCustID = sNewCustID;
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Requires Idle. It authenticates the contact and, for RSA contacts without a bank
		/// ciphering key, first runs a separate InitBankKey dialog. It then retries _BeginDialog
		/// through ResolveResult up to five times. On success the dialog stays Online, and SEPA
		/// account infos are fetched through it.
		/// </summary>
		public FinDialogResult
		BeginDialog(String sCustID = null)
		{
			if (State == FinDialogState.Disposed)
				throw new ObjectDisposedException("FinBanking");

			if (State != FinDialogState.Idle)
				throw new InvalidOperationException();

			_AppendProgress(Txt.Get("FinBanking_ProgressBeginDialog"));
			FinDialogResult result;
			String sPin;

			result = _Authenticate(out sPin);
			if (result.IsSuccess)
			{
				// Without the bank's ciphering key no encrypted dialog can start, so the keys are
				// fetched in a throwaway dialog and then activated.
				if (Contact.IsRSA && Contact.GetBankKey(FinSecureKeyType.BankCipheringKey) == null)
				{
					//HBCI mode initial keys exchange:
					_AppendProgress(Txt.Get("FinBanking_ProgressInitBankKeys"));
					result = _InitDialog(FinDialogType.InitBankKey, null, null, null);
					TermDialog();

					if (!result.IsSuccess)
					{
						_AppendFailure(result);
						return result;  //Caller must handle this.
					}

					Contact.ActivateBankKeys();
				}

				for (int i = 0; i < MAXTRIES_RESOLVERESULT; ++i)
				{
					// Each attempt reuses the PIN obtained by _Authenticate; ResolveResult may set
					// Retry, for example after the user changed a selection.
					result = _BeginDialog(sPin, sCustID);
					result = m_aCredentialManager.ResolveResult(this, result);

					if (!result.Retry)
						break;
				}
			}

			if (result.IsSuccess)
			{
				// _EnsureSepaInfos sends an order through SendOrder, which needs the Online state
				// that a successful _BeginDialog leaves open.
				_EnsureSepaInfos();
			}

			// Only codes of 10000 and above are written to the docket as failures.
			_AppendFailure(result);
			return result;
		}

		/// <summary>
		/// Requires Online. It does nothing unless the active TAN process demands a TAN media name
		/// the user may change. It fetches the media list only if none is cached, then runs one
		/// selection round whose outcome ResolveResult may still change.
		/// </summary>
		public FinDialogResult
		ChooseTanMedia()
		{
			if (State == FinDialogState.Disposed)
				throw new ObjectDisposedException("FinBanking");

			if (State != FinDialogState.Online)
				throw new InvalidOperationException("FinDialog must be in Online state");

			FinTanProcessParameters tanProc = TanProcess;
			if (tanProc == null)
				return FinDialogResult.Success;

			if (tanProc.TanMediaNameReqd != FinTanMediaNameRequirement.RequiredMutable)
				return FinDialogResult.Success;

			FinDialogResult result = FinDialogResult.Success;

			if (Contact.TanMedias == null)
			{
				//Obtain TAN media from bank:
				result = _GetTanMedias();
			}

			if (result.IsSuccess)
			{
				// _ChooseTanMedia either keeps or auto-selects a medium (Success with Retry set)
				// or asks the caller to pick one (SelectTanMedia with the active media attached).
				result = _ChooseTanMedia(result);
				result = m_aCredentialManager.ResolveResult(this, result);
			}

			_AppendFailure(result);
			return result;
		}

		public FinDialogResult
		SendOrder(FinOrder aOrder)
		{
			// By default, VoP opt-out is preferred when the contact offers a choice.
			return SendOrder(aOrder, true);
		}

		/// <summary>
		/// Requires Online and a non-null order. VoP state from any earlier order is cleared and a
		/// new verification order is prepared before sending. The order stays pending only while
		/// the result says so.
		/// </summary>
		public FinDialogResult
		SendOrder(FinOrder aOrder, Boolean fVopOptOutPreferred)
		{
			if (State == FinDialogState.Disposed)
				throw new ObjectDisposedException("FinBanking");

			if (State != FinDialogState.Online)
				throw new InvalidOperationException();

			if (aOrder == null)
				throw new ArgumentNullException(nameof(aOrder));

			_AppendProgress(Txt.Format("FinBanking_ProgressSendOrder", aOrder.OrderType));
			m_nVopProcess = FinVopProcessStep.None;
			m_nVopState = FinVopProcessStep.None;
			m_aVopVerificationOrder = null;
			_PrepareVopOrder(aOrder, fVopOptOutPreferred);

			// Stored before sending so that _SendOrder and _ExecuteOrder can fall back to it and
			// so that a NeedTan result leaves it ready for SendTan.
			m_aPendingOrder = aOrder;
			FinDialogResult result = _SendOrderAndResolveResult(aOrder, m_aVopVerificationOrder);
			if (!result.IsPending)
			{
				m_aPendingOrder = null;
			}

			_AppendFailure(result);
			return result;
		}

		public FinDialogResult
		SendTan(String sTan, String sOrderRef, FinResponseHHDUC aResponseHHDUC)
		{
			//Can only be called while an order is pending (e.g. SendOrder() returned NeedTan). In that case sOrderRef is obtained from that result.
			//(On return for this method, the caller can check FinDialogResult.Pending to check for further TAN requirements.)
			if (State == FinDialogState.Disposed)
				throw new ObjectDisposedException("FinBanking");

			if (sTan == null)
				throw new ArgumentNullException();

			if (m_aPendingOrder == null)  //OK when sTan is string.empty...
				throw new InvalidOperationException();  //...still need the same PinTanOrder to execute for second step.

			FinDialogResult result;
			// A pending HKVVB order comes from _InitDialog when dialog initialisation itself
			// needed a TAN; completing it finishes the dialog start, so SEPA infos are then
			// fetched as BeginDialog would.
			if (m_aPendingOrder.OrderType == "HKVVB")
			{
				result = _SendTanForInit(sTan, m_aPendingOrder, sOrderRef, aResponseHHDUC);
				if (result.IsSuccess)
				{
					_EnsureSepaInfos();
				}
			}
			else
			{
				// Any other pending order goes through the TAN step matching the contact's TAN
				// process.
				result = _SendTanForOrder(sTan, m_aPendingOrder, sOrderRef, aResponseHHDUC);
			}

			//Keep the Pending result consistent:
			result.PendingOrder = m_aPendingOrder;
			result.OrderRef = sOrderRef;

			// A result that still needs a TAN or a VoP step keeps the order so the next SendTan or
			// SendContinue can use it.
			if (!result.IsPending)
			{
				m_aPendingOrder = null;
			}

			_AppendFailure(result);
			return result;
		}

		/// <summary>
		/// Sends only a TAN confirmation for an earlier order reference, through up to five
		/// ResolveResult rounds. It requires Online, PIN/TAN, TAN process 2 and a security function
		/// other than 999.
		/// </summary>
		public FinDialogResult
		ConfirmOrder(String sOrderRef, Boolean fMoreTansFollow = false)
		{
			//sOrderRef is obtained from the result of a previous order that needed a TAN.
			//(On return for this method, the caller can check FinDialogResult.Pending to check for further TAN requirements.)
			if (State == FinDialogState.Disposed)
				throw new ObjectDisposedException("FinBanking");

			if (State != FinDialogState.Online)
				throw new InvalidOperationException();

			if (!IsPinTan || SecurityFunction == 999 || TanProcess == null || TanProcess.TanProcess != 2)
				throw new InvalidOperationException("Inappropriate TAN process!");

			if (String.IsNullOrEmpty(sOrderRef))
				throw new ArgumentNullException(nameof(sOrderRef));

			_AppendProgress(Txt.Get("FinBanking_ProgressConfirmOrder"));
			FinDialogResult result = null;
			for (int i = 0; i < MAXTRIES_RESOLVERESULT; ++i)
			{
				// _SendConfirmOrder clears m_aPendingOrder first; a new pending order can only
				// come back through the challenge result.
				result = _SendConfirmOrder(sOrderRef, fMoreTansFollow);
				result = m_aCredentialManager.ResolveResult(this, result);

				if (!result.Retry)
					break;
			}

			_AppendFailure(result);
			return result;
		}

		public FinDialogResult
		SendDecoupled(String sOrderRef)
		{
			//Can only be called while an order is pending (e.g. SendOrder() returned NeedTan). In that case sOrderRef is obtained from that result.
			//(On return for this method, the caller can check FinDialogResult.Pending to check for further TAN requirements.)
			if (State == FinDialogState.Disposed)
				throw new ObjectDisposedException("FinBanking");

			// The reference can be empty but not null. An empty TAN makes SendTan take the
			// decoupled Status path.
			if (sOrderRef == null)  //Can't be null, but empty is OK.
				throw new ArgumentNullException();

			// A pending order is required because SendTan builds the status request from it.
			if (m_aPendingOrder == null)
				throw new InvalidOperationException();

			//This call routes back through our own interface, there's no need to duplicate that code...
			return SendTan(String.Empty, sOrderRef, null);
		}

		/// <summary>
		/// Requires Idle and a PIN/TAN contact whose bank supports the PIN-change order. It opens a
		/// dialog with the stored PIN, asks twice for the new PIN, sends the change order and
		/// always clears the stored PIN afterwards.
		/// </summary>
		public FinDialogResult
		ChangePin()
		{
			if (State == FinDialogState.Disposed)
				throw new ObjectDisposedException("FinBanking");

			if (State != FinDialogState.Idle)
				throw new InvalidOperationException();

			if (!Contact.IsPinTan)
				throw new InvalidOperationException();

			FinChangePinBuilder builder = new FinChangePinBuilder(Contact);
			if (!builder.IsSupported)
				return FinDialogResult.NotSupported;

			_AppendProgress(Txt.Get("FinBanking_ProgressChangePin"));

			//Assumes credential manager implements pin parameter store here:
			String sOldPin = m_aCredentialManager?.GetPin(Contact);
			if (sOldPin == null)
				return FinDialogResult.Cancelled;

			// Calls _BeginDialog directly with the HKPAE type parameter, so there is no
			// ResolveResult loop and no SEPA fetch.
			FinDialogResult result = _BeginDialog(sOldPin, null, "HKPAE");
			if (!result.IsSuccess)
				return result;

			FinCredential credential = new FinCredential();
			credential.Heading = Txt.Get("FinBanking_ChangePinHeading");
			credential.Prompt = Txt.Get("FinBanking_ChangePinPrompt");
			credential.InputLabel = Txt.Get("FinBanking_ChangePinLabelNewPin");
			credential.InputMinLength = Contact.PassphraseMinLength;
			credential.InputMaxLength = Contact.PassphraseMaxLength;
			credential.SecretLabel = Txt.Get("FinBanking_ChangePinLabelRepeat");
			credential.SecretMinLength = Contact.PassphraseMinLength;
			credential.SecretMaxLength = Contact.PassphraseMaxLength;
			credential.Options = (FinCredentialFlags.RepeatInput | FinCredentialFlags.Input | FinCredentialFlags.InputMask | FinCredentialFlags.Secret | FinCredentialFlags.SecretMask);
			// Cancelling the prompt closes the dialog just opened, so the object returns to Idle.
			if (!m_aCredentialManager.GetCredential(Contact, credential))
			{
				TermDialog();
				return FinDialogResult.Cancelled;
			}

			// The credential's fields are cleared once the new PIN is copied out, so the
			// credential object no longer holds it.
			String sNewPin = credential.SecretValue;
			credential.SecretValue = null;
			credential.InputValue = null;

			FinOrder aOrder = builder.Build(sNewPin);
			result = SendOrder(aOrder);

			// Success is judged by the order's own outcome, not by the dialog result; only then is
			// the new PIN handed to the ChangePin overload.
			if (aOrder.Success)
			{
				ChangePin(sNewPin);
			}
			else
			{
				m_aDocket.Append(null, 10000, Txt.Get("FinBanking_ChangePinFailed"));
				m_aDocket.Append(null, 10000, Txt.Get("FinBanking_ChangePinFailed2"));
				// Codes below 9000 would not read as a failure, so they are raised to Error;
				// higher codes are kept.
				if ((int)result.Code < 9000)
					result.Code = FinDialogResultCode.Error;
			}

			//NOTE: Either way, the credential's stored Pin is left in an ambiguous state, so discard it:
			m_aCredentialManager.ClearStoredPin(Contact);

			TermDialog();
			_AppendFailure(result);
			return result;
		}

		/// <summary>
		/// Requires Idle and a PIN/TAN contact with a supported builder. It uses the full
		/// BeginDialog, including PIN prompting and retries, sends the revoke order only if that
		/// succeeded, and always closes the dialog.
		/// </summary>
		public FinDialogResult
		RevokePinBlock()
		{
			if (State == FinDialogState.Disposed)
				throw new ObjectDisposedException("FinBanking");

			if (State != FinDialogState.Idle)
				throw new InvalidOperationException();

			if (!Contact.IsPinTan)
				throw new InvalidOperationException();

			FinRevokePinBlockBuilder builder = new FinRevokePinBlockBuilder(Contact);
			if (!builder.IsSupported)
				return FinDialogResult.NotSupported;

			_AppendProgress(Txt.Get("FinBanking_ProgressRevokePinBlock"));

			FinDialogResult result = BeginDialog(null);
			if (result.IsSuccess)
			{
				FinOrder aOrder = builder.Build();
				result = SendOrder(aOrder);
			}

			TermDialog();
			_AppendFailure(result);
			return result;
		}

		/// <summary>
		/// Requires Idle and a PIN/TAN contact with a supported builder. It opens an HKTSY dialog,
		/// prompts for a counter value and a TAN, and sends the sync order built from them. The
		/// dialog is closed on every path after the dialog opened.
		/// </summary>
		public FinDialogResult
		TanGeneratorSync()
		{
			if (State == FinDialogState.Disposed)
				throw new ObjectDisposedException("FinBanking");

			if (State != FinDialogState.Idle)
				throw new InvalidOperationException();

			if (!Contact.IsPinTan)
				throw new InvalidOperationException();

			FinTanGeneratorSyncBuilder builder = new FinTanGeneratorSyncBuilder(Contact);
			if (!builder.IsSupported)
				return FinDialogResult.NotSupported;

			_AppendProgress(Txt.Get("FinBanking_ProgressTanGeneratorSync"));

			//Assumes credential manager implements pin parameter store here:
			String sPin = m_aCredentialManager?.GetPin(Contact);
			if (sPin == null)
				return FinDialogResult.Cancelled;

			FinDialogResult result = _BeginDialog(sPin, null, "HKTSY");
			// NeedTan is accepted here because that result may carry the challenge matrix code
			// shown in the prompt.
			if (result.Code != FinDialogResultCode.NeedTan && !result.IsSuccess)
				return result;  //(NOTE: NeedTan result may have a ChallengeMatrixCode)

			// With a matrix code present the prompt text changes, and the code is passed to the
			// credential for display.
			Boolean fIsMCC = (result.ChallengeInfo?.ChallengeMatrixCode != null);

			FinCredential credential = new FinCredential();
			credential.TanProcessParameters = Contact.TanProcessParameters;
			credential.TanMediaName = Contact.TanMediaName;
			credential.Heading = Txt.Get("FinBanking_TanGeneratorSyncHeading");
			credential.Prompt = fIsMCC ? Txt.Get("FinBanking_TanGeneratorSyncActiveTanPrompt") : Txt.Get("FinBanking_TanGeneratorSyncPrompt");
			credential.InputLabel = Txt.Get("FinBanking_TanGeneratorSyncLabelATC");
			credential.SecretLabel = Txt.Get("FinBanking_TanGeneratorSyncLabelTAN");
			credential.Options = (FinCredentialFlags.Input | FinCredentialFlags.InputNumeric | FinCredentialFlags.Secret);
			credential.ChallengeMatrixCode = result.ChallengeInfo?.ChallengeMatrixCode;

			Boolean fCredOk = m_aCredentialManager.GetCredential(Contact, credential);
			if (!fCredOk)
			{
				TermDialog();
				return FinDialogResult.Cancelled;
			}

			// -1 is the fallback handed to FinUtil.TryParseInt32, and any value below zero ends
			// the attempt with ErrorProtocol before anything is sent.
			Int32 nATC  = FinUtil.TryParseInt32(credential.InputValue, -1);
			String sOTP = credential.SecretValue;
			if (nATC < 0)
			{
				TermDialog();
				return new FinDialogResult(FinDialogResultCode.ErrorProtocol);
			}

			FinOrder aOrder = builder.Build(nATC, sOTP, null, null);
			result = SendOrder(aOrder);

			TermDialog();
			_AppendFailure(result);
			return result;
		}

		#endregion PUBLIC METHODS




		#region PUBLIC METHODS (RSA)

		/// <summary>
		/// Requires Idle and an RSA contact. It authenticates and then runs one InitBankKey dialog,
		/// closing it afterwards.
		/// </summary>
		public FinDialogResult
		InitBankKeys()
		{
			if (State == FinDialogState.Disposed)
				throw new ObjectDisposedException("FinBanking");

			if (State != FinDialogState.Idle)
				throw new InvalidOperationException();

			if (!Contact.IsRSA)
				throw new InvalidOperationException();

			_AppendProgress(Txt.Get("FinBanking_ProgressInitBankKeys"));
			FinDialogResult result = _Authenticate(out _);
			if (result.IsSuccess)
			{
				result = _InitDialog(FinDialogType.InitBankKey, null, null);
				TermDialog();
			}

			_AppendFailure(result);
			return result;
		}

		/// <summary>
		/// Requires Idle and an RSA contact whose security media authenticates. It reuses or
		/// creates the two user keys, records the public key on the contact, and sends the keys to
		/// the bank in an InitUserKey dialog.
		/// </summary>
		public FinDialogResult
		InitUserKeys()
		{
			if (State == FinDialogState.Disposed)
				throw new ObjectDisposedException("FinBanking");

			if (State != FinDialogState.Idle)
				throw new InvalidOperationException();

			if (!Contact.IsRSA)
				throw new InvalidOperationException();

			_AppendProgress(Txt.Get("FinBanking_ProgressInitUserKeys"));
			FinDialogResult result = _Authenticate(out _);
			if (result.IsSuccess)
			{
				IFinSecurityMedia aSecMedia = Contact.SecurityMedia;
				if (aSecMedia.State != FinSecurityMediaState.Authenticated)
					throw new InvalidOperationException("InitUserKeys: SecurityMedia not Authenticated!");

				FinSecurityProfile aSecProf = Contact.SecurityProfile;
				Int32 nKeyVersion = aSecProf.SecurityProcVersion;

				// Example: a profile maximum of 2048, a media maximum of 512 and a bank key length
				// of 300 give 300, which the cap below lowers to 256.
				Int32 nKeyLen = Math.Min(aSecProf.MaxKeyLength, aSecMedia.MaxKeyLength);

				FinSecureKey aBanK = Contact.GetBankKey(FinSecureKeyType.BankCipheringKey);
				if (aBanK != null)
					nKeyLen = Math.Min(nKeyLen, aBanK.KeyLength);

				if (nKeyLen > 256)
					nKeyLen = 256;

				// Existing keys on the media are reused; new ones are generated only when none is
				// found.
				FinSecureKey aPubKey = aSecMedia.ObtainKey(Contact, FinSecureKeyType.UserAuthenticationKey, 999, 999);
				if (aPubKey == null)
				{
					_AppendProgress(Txt.Get("FinBanking_ProgressGenerateAuthKey"));
					aPubKey = aSecMedia.GenerateKey(Contact, FinSecureKeyType.UserAuthenticationKey, nKeyLen, nKeyVersion, 1);
				}

				FinSecureKey aCipKey = aSecMedia.ObtainKey(Contact, FinSecureKeyType.UserCipheringKey, 999, 999);
				if (aCipKey == null)
				{
					_AppendProgress(Txt.Get("FinBanking_ProgressGenerateCipKey"));
					aCipKey = aSecMedia.GenerateKey(Contact, FinSecureKeyType.UserCipheringKey, nKeyLen, nKeyVersion, 1);
				}

				// For procedure versions above 1, both key numbers are forced to the version; for
				// example, version 2 gives key number 2.
				if (nKeyVersion > 1)
				{
					if (aPubKey.KeyNumber != nKeyVersion)
						aPubKey.KeyNumber = nKeyVersion;

					if (aCipKey.KeyNumber != nKeyVersion)
						aCipKey.KeyNumber = nKeyVersion;
				}

				// The contact must hold the public key before the InitUserKey dialog builds its
				// message.
				Contact.UpdatePublicUserKey(aPubKey);

				result = _InitDialog(FinDialogType.InitUserKey, null, null);
				TermDialog();
			}

			_AppendFailure(result);
			return result;
		}




		/// <summary>
		/// Requires Idle and an RSA contact with authenticated media. It opens a KeyBlock dialog,
		/// sends the key-block message, logs the response and closes the dialog.
		/// </summary>
		public FinDialogResult
		KeyBlockDialog()
		{
			if (State == FinDialogState.Disposed)
				throw new ObjectDisposedException("FinBanking");

			if (State != FinDialogState.Idle)
				throw new InvalidOperationException();

			if (!Contact.IsRSA)
				throw new InvalidOperationException();

			_AppendProgress(Txt.Get("FinBanking_ProgressKeyBlock"));

			FinDialogResult result = _Authenticate(out _);
			if (result.IsSuccess == true)
			{
				if (Contact.SecurityMedia.State != FinSecurityMediaState.Authenticated)
					throw new InvalidOperationException("KeyBlock: SecurityMedia not Authenticated!");

				result = _InitDialog(FinDialogType.KeyBlock, null, null);
				if (result.IsSuccess == true)
				{
					FinMessage aMsgOut = KeyBlock();
					_AppendMessageResponse(aMsgOut);
					TermDialog();
				}
			}

			_AppendFailure(result);
			return result;
		}

		/// <summary>
		/// Generates new user keys on the contact's current media under its current profile, and
		/// sends them in a key-change dialog through _KeyChange.
		/// </summary>
		public FinDialogResult
		KeyChangeDialog()
		{
			//WARNING: THIS OPERATION RE-ISSUES KEYS ON THE SAME SecurityMedia.

			if (State == FinDialogState.Disposed)
				throw new ObjectDisposedException("FinBanking");

			if (State != FinDialogState.Idle)
				throw new InvalidOperationException();

			if (!Contact.IsRSA)
				throw new InvalidOperationException();

			_AppendProgress(Txt.Get("FinBanking_ProgressKeyChange"));

			FinDialogResult result = _Authenticate(out _);
			if (result.IsSuccess == true)
			{
				IFinSecurityMedia aNewSecMedia = Contact.SecurityMedia;
				if (aNewSecMedia.State != FinSecurityMediaState.Authenticated)
					throw new InvalidOperationException("KeyChange: SecurityMedia not Authenticated!");
				result = _KeyChange(Contact, Contact, aNewSecMedia, Contact.SecurityProfile);
			}

			_AppendFailure(result);
			return result;
		}

		/// <summary>
		/// Generates keys for aNewContact on its own media and profile while authenticating with
		/// the old contact. On success it moves the old contact's folder slot and name to the new
		/// contact, if the new one has no folder yet.
		/// </summary>
		public FinDialogResult
		KeyUpgradeDialog(FinContact aNewContact)
		{
			//WARNING: THIS OPERATION GENERATES NEW KEYS ON aNewContact.SecurityMedia.

			if (State == FinDialogState.Disposed)
				throw new ObjectDisposedException("FinBanking");

			if (State != FinDialogState.Idle)
				throw new InvalidOperationException();

			if (!Contact.IsRSA)
				throw new InvalidOperationException();

			_AppendProgress(Txt.Get("FinBanking_ProgressProfileChange"));

			FinDialogResult result = _Authenticate(out _);
			if (result.IsSuccess == true)
			{
				result = _KeyChange(Contact, aNewContact, aNewContact.SecurityMedia, aNewContact.SecurityProfile);
				//The change is a success. Replace the contact in its folder with the new one:
				if (result.IsSuccess)
				{
					IFinContactFolder aOldFolder = Contact.ContactFolder;
					if (aOldFolder != null && (aNewContact.ContactFolder == null))
					{
						String sSavedName = Contact.ContactName;
						// The old contact is removed before the new one is added under the saved
						// name.
						aOldFolder.Remove(Contact);
						aNewContact.ContactName = sSavedName;
						aOldFolder.Add(aNewContact);
					}
				}
			}

			_AppendFailure(result);
			return result;
		}
		#endregion PUBLIC METHODS (RSA)

		#region OVERRIDES

		public override FinDialogResult
		TermDialog()
		{
			// The progress line is written only when there is an open dialog to end.
			if (State == FinDialogState.Online)
				_AppendProgress(Txt.Get("FinBanking_ProgressTermDialog"));
			return base.TermDialog();
		}

		public override void
		CancelDialog()
		{
			// Without a pending order, later SendTan and SendDecoupled calls throw.
			m_aPendingOrder = null;
			base.CancelDialog();
		}

		/// <summary>
		/// Writes the pending order with its RootTag so ReadXml can recreate its type. It always
		/// writes both VoP values as integers, then the verification order under its own RootTag.
		/// ReadXml expects exactly this element order.
		/// </summary>
		public override void
		WriteXml(XmlWriter aXmlWriter)
		{
			base.WriteXml(aXmlWriter);

			if (m_aPendingOrder != null)
			{
				aXmlWriter.WriteStartElement("PendingOrder");
				WriteXmlElement(aXmlWriter, "Tag", m_aPendingOrder.RootTag);
				m_aPendingOrder.WriteXml(aXmlWriter);
				aXmlWriter.WriteEndElement();
			}

			aXmlWriter.WriteElementString("VopProcess", ((Int32)m_nVopProcess).ToString());
			aXmlWriter.WriteElementString("VopState", ((Int32)m_nVopState).ToString());
			if (m_aVopVerificationOrder != null)
			{
				aXmlWriter.WriteStartElement(m_aVopVerificationOrder.RootTag);
				m_aVopVerificationOrder.WriteXml(aXmlWriter);
				aXmlWriter.WriteEndElement();
			}
		}

		/// <summary>
		/// Reads in the same order WriteXml wrote: optional PendingOrder, VopProcess, VopState,
		/// then at most one verification order element.
		/// </summary>
		public override void
		ReadXml(XmlReader aXmlReader)
		{
			base.ReadXml(aXmlReader);

			if (aXmlReader.IsStartElement("PendingOrder"))
			{
				aXmlReader.ReadStartElement();
				// The order type is rebuilt from its tag by name, as "Galvira.FinTS." plus the
				// tag. It must match the RootTag written in WriteXml.
				String sOrderTag = ReadXmlElement(aXmlReader, "Tag");
				Assembly aAssembly = typeof(FinDialog).GetTypeInfo().Assembly;
				m_aPendingOrder = (FinOrder)aAssembly.CreateInstance("Galvira.FinTS." + sOrderTag);
				m_aPendingOrder.ReadXml(aXmlReader);
				aXmlReader.ReadEndElement();
			}

			m_nVopProcess = (FinVopProcessStep)ReadXmlElementInt(aXmlReader, "VopProcess");
			m_nVopState = (FinVopProcessStep)ReadXmlElementInt(aXmlReader, "VopState");

			if (aXmlReader.IsStartElement("FinVopVerificationOptInOrder"))
			{
				aXmlReader.ReadStartElement();
				// The opt-in order is rebuilt around the restored pending order cast to
				// FinSepaOrder; a non-SEPA or missing pending order yields null here.
				m_aVopVerificationOrder = new FinVopVerificationOptInOrder(m_aPendingOrder as FinSepaOrder);
				m_aVopVerificationOrder.ReadXml(aXmlReader);
				aXmlReader.ReadEndElement();
			}

			if (aXmlReader.IsStartElement("FinVopVerificationOptOutOrder"))
			{
				aXmlReader.ReadStartElement();
				m_aVopVerificationOrder = new FinVopVerificationOptOutOrder();
				m_aVopVerificationOrder.ReadXml(aXmlReader);
				aXmlReader.ReadEndElement();
			}
		}

		#endregion OVERRIDES

		#region PRIVATE METHODS

		/// <summary>
		/// For security-media contacts it succeeds at once if the media is already authenticated;
		/// otherwise the credential manager authenticates it. For other contacts it asks the
		/// credential manager for the PIN, and null means Cancelled. Any exception releases the
		/// contact and becomes the result.
		/// </summary>
		private FinDialogResult
		_Authenticate(out String sPin)
		{
			//PIN access and SecurityMedia obtainment are performed here.

			//Before deciding to prompt for Passphrase, first check whether SecurityMedia is inserted/authenticated:
			sPin = null;
			FinDialogResult result;

			try
			{
				if (Contact.SecurityMediaType != FinSecurityMediaType.None)
				{
					// Keys are needed when there is no media object yet or it is not in the
					// Authenticated state.
					Boolean fNeedKeys = (Contact.SecurityMedia == null || Contact.SecurityMedia.State != FinSecurityMediaState.Authenticated);
					if (fNeedKeys == false)
					{
						result = FinDialogResult.Success;
					}
					else
					{
						//Either prompt to insert SecurityMedia into reader, or if already inserted, try to ID it based on device constraints:
						if (m_aCredentialManager == null)
						{
							result = FinDialogResult.Cancelled;
						}
						else
						{
							FinAuthenticateResult authRet = m_aCredentialManager.AuthenticateContact(Contact);
							if (authRet == FinAuthenticateResult.Success)
							{
								// Marks that Dispose must release the contact this call
								// authenticated.
								m_fMustReleaseContact = true;
								result = FinDialogResult.Success;
							}
							else if (authRet == FinAuthenticateResult.Cancelled)
							{
								result = FinDialogResult.Cancelled;
							}
							else
							{
								// Any other outcome becomes ErrorSecurityMedia, with a message
								// derived from that outcome and the media type.
								result = new FinDialogResult(FinDialogResultCode.ErrorSecurityMedia, FinUtil.GetAuthenticateResultMessage(authRet, Contact.SecurityMediaType));
							}
						}
					}
				}
				else
				{
					//Not a SecurityMedia-based Contact so this is where Pin Input from the user or a Pin store occurs:
					sPin = m_aCredentialManager?.GetPin(Contact);
					if (sPin == null)
						result = FinDialogResult.Cancelled;
					else
						result = FinDialogResult.Success;
				}
			}
			catch (Exception e)
			{
				// Releasing here undoes any partial media access before the exception is turned
				// into a result.
				Contact.Release();
				result = new FinDialogResult(e);
			}

			return result;
		}

		/// <summary>
		/// Each pass inspects the contact and performs one missing step. The steps are: fetch the
		/// allowed TAN procedures, pick a procedure, sync the customer system ID, fetch or pick TAN
		/// media when SCA is requested, and finally open the real dialog with fresh UPD and BPD. A
		/// step that succeeds sets Retry to move on to the next pass.
		/// </summary>
		private FinDialogResult
		_BeginDialog(String sPin, String sCustID = null, String sDialogTypeParam = null)
		{
			//May be called multiple times to ensure BPD, UPD, etc. Contact state is properly refreshed for the next request.

			FinDialogResult result = new FinDialogResult(FinDialogResultCode.Success) { Retry = true };

			int i = 0;
			// i lives outside the loop because a break leaves it below the limit, so the check
			// after the loop fires only when all ten passes ran.
			for (; i < MAXTRIES_BEGINDIALOG && result.Retry; ++i)
			{
				if (_NeedTanProcList() == true)
				{
					//Cleanup some settings that could be invalid since the last successful dialog:
					Contact.BeginUpdate();
					// A stale customer system ID or security function could make the bank reject
					// the procedure-list request.
					Contact.CustSysID = null;
					Contact.SecurityFunction = 0;
					Contact.TanProcedure = null;
					Contact.EndUpdate();

					//Prepare an appropriate dialog type to get started...
					FinDialogType aDialogType = ((Contact.CustSysStat == FinCustSysStat.SyncRequired) ? FinDialogType.SyncCustSysID : FinDialogType.Standard);

					// This dialog only gathers procedures and BPD, so it is closed straight away.
					result = _InitDialog(aDialogType | FinDialogType.RefreshAllowedTanProcs | FinDialogType.RefreshBPD, sCustID, sPin);
					TermDialog();
					if (result.IsUnrecoverableFailure)
					{
						break;
					}

					// A successful dialog that still leaves no procedure list would make every
					// later pass repeat this step, so it ends as ErrorProtocol.
					if (result.IsSuccess && _NeedTanProcList())
					{
						result.Code = FinDialogResultCode.ErrorProtocol;
						result.ErrorText = Txt.Get("FinBanking_ErrorNoTanProcList");
						result.Retry = false;
						break;
					}

					if (_NeedTanProcList() == false)
					{
						result.Retry = true;  //Proceed to next step.
					}
				}
				else if (_NeedTanProcSelection())
				{
					// Either keeps a valid current choice, auto-selects the only offered procedure
					// (Retry set), or returns SelectTanProc for the caller with Retry cleared,
					// which ends the loop.
					result = _ChooseTanProc(result);
					if (result.IsUnrecoverableFailure)
					{
						break;
					}
				}
				else if (Contact.NeedCustSysID)
				{
					result = _InitDialog(FinDialogType.SyncCustSysID, sCustID, sPin);
					TermDialog();

					// _InitDialog may ask for a retry, for example after resetting the customer
					// system ID; the next pass then re-checks everything.
					if (result.Retry)
						continue;

					if (!result.IsSuccess)
					{
						break;
					}

					if (Contact.NeedCustSysID)  //Shouldn't happen. But in case, do not fall into an endless loop.
					{
						result.Code = FinDialogResultCode.ErrorProtocol;
						result.ErrorText = Txt.Get("FinBanking_ErrorNoCustSysID");
						result.Retry = false;
					}
					else
					{
						result.Retry = true;  //Proceed to next step.
					}
				}
				else
				{
					if (Contact.RequestSCA)
					{
						// Passing true means a list older than an hour counts as missing.
						if (_NeedTanMediaList(true))
						{
							//Get FinTanMediaList...this also may eventually be done via _NeedTanMediaSelection():
							result = _InitDialog(FinDialogType.Standard, sCustID, sPin, "HKTAB");
							if (result.IsSuccess == true)
							{
								result = _GetTanMedias();
								TermDialog();
								if (result.IsSuccess)
								{
									result.Retry = true;  //Proceed to next step.
								}
							}

							if (result.IsUnrecoverableFailure)
							{
								break;
							}

							// Skipping the final init makes the next pass check media selection
							// with the new list.
							continue;
						}
						else if (_NeedTanMediaSelection())
						{
							result = _ChooseTanMedia(result);
							if (result.IsUnrecoverableFailure)
							{
								break;
							}

							continue;
						}
					}

					// On success this dialog stays Online for the caller; its result normally has
					// Retry cleared, which ends the loop.
					result = _InitDialog(FinDialogType.Standard | FinDialogType.RefreshUPD | FinDialogType.RefreshBPD, sCustID, sPin, sDialogTypeParam);
				}
			}

			if (i >= MAXTRIES_BEGINDIALOG)
			{
				result.Code = FinDialogResultCode.ErrorProtocol;
				result.ErrorText = Txt.Get("FinBanking_ErrorToManyRetries");
				result.Retry = false;
			}

			return result;
		}

		/// <summary>
		/// Wraps InitDialog, logs the response and bank notices, and then reacts to the message
		/// result. It can update the user ID, drop to no SCA, keep, clear or dispute the stored
		/// PIN, reset TAN choices, or force a new customer system ID. A pending result is stored
		/// for SendTan, with Retry cleared.
		/// </summary>
		private FinDialogResult
		_InitDialog(FinDialogType nDialogType, String sCustID, String sPin, String sDialogTypeParam = null)
		{
			FinDialogResult result;
			try
			{
				_AppendProgress(Txt.Get("FinBanking_ProgressInitDialog"));
				result = InitDialog(nDialogType, sCustID, sPin, sDialogTypeParam);
				_AppendMessageResponse(result.LastMessage);
				_AppendBankNotices();

				// A changed user ID makes the current PIN useless, so the contact is updated, its
				// PIN cleared, and the attempt fails with ErrorProtocol instead of retrying.
				if (result.LastMessage.NewUserID != null && result.LastMessage.NewUserID != Contact.UserID)
				{
					//Bank is saying login UserID has changed. Update the Contact and discard stored Pin:
					Contact.BeginUpdate();
					Contact.UserID = result.LastMessage.NewUserID;
					Contact.PIN = null;
					m_aCredentialManager.ClearStoredPin(Contact);
					Contact.EndUpdate();

					result = new FinDialogResult(FinDialogResultCode.ErrorProtocol, Txt.Get("FinBanking_ErrorNewUserID"));
					TermDialog();
					return result;
				}

				if (!result.IsSuccess)
				{
					// When SCA is requested but the TAN builder cannot do SCA for the chosen
					// function (other than 999), the contact drops to NoSCA and the step is
					// retried.
					if (IsPinTan && Contact.RequestSCA && Contact.TanBuilder != null && Contact.SecurityFunction != 999 && !(Contact.TanBuilder.SupportsSCA(Contact.SecurityFunction)))
					{
						//Some Banks without SCA support still send result 3920, so don't get stuck in a loop:
						Contact.StrongCustomerAuthentication = FinContactSCA.NoSCA;
						result.Retry = true;
						return result;
					}
				}

				switch (result.LastMessage.MessageResult)
				{
					case FinMessageResult.Success:
						// Anonymous dialogs carry no PIN, so only non-anonymous successes confirm
						// the stored one.
						if ((nDialogType & FinDialogType.AnyAnonymous) == 0) { m_aCredentialManager.ApproveStoredPin(Contact); }
						break;
					case FinMessageResult.ErrorPin:
						m_aCredentialManager.ClearStoredPin(Contact);
						break;
					case FinMessageResult.Error:
						m_aCredentialManager.DisputeStoredPin(Contact);
						break;
					case FinMessageResult.ErrorTanProcess:
						//Invalidate the selection to have chance of choosing another option if available:
						Int32 nOldSecFunction = Contact.SecurityFunction;
						// Example: the bank rejects function F. If F is not in the allowed list
						// and this dialog did not already refresh the allowed procedures, Retry is
						// set and the next pass can pick another procedure. If F was allowed, or
						// the list was just refreshed, no retry follows.
						Boolean fOldSecFunction = Contact.IsAllowedSecurityFunction(nOldSecFunction);

						Contact.BeginUpdate();
						Contact.TanProcedure = null;
						Contact.SecurityFunction = 0;
						Contact.TanMediaName = null;
						Contact.TanMedias = null;
						Contact.EndUpdate();

						result.Retry = (!fOldSecFunction && !((nDialogType & FinDialogType.RefreshAllowedTanProcs) != 0));  //Simply recheck state will allow a new selection.
						break;
					case FinMessageResult.ErrorNeedSCA:
						//Assumes not already in SCA mode, because that state should not ever happen:
						if (Contact.StrongCustomerAuthentication != FinContactSCA.RequestSCA)
						{
							Contact.StrongCustomerAuthentication = FinContactSCA.RequestSCA;
							result.Retry = true;
						}
						break;
					case FinMessageResult.ErrorSignatureID:
					case FinMessageResult.ErrorCustSysID:
						//Invalidate the CustSysID to force a new one to be obtained:
						Contact.ResetCustSysID();
						result.Retry = true;
						break;
				}
			}
			catch (Exception e)
			{
				result = new FinDialogResult(e);
			}

			//Check whether result indicates a PendingOrder (for TAN locations, etc.):
			if (result.IsPending)
			{
				m_aPendingOrder = result.PendingOrder;
				result.Retry = false;
			}

			return result;
		}

		private FinDialogResult
		_SendOrder(FinOrder aOrder, FinVopOrder aVopOrder)
		{
			// A null order means the stored pending order is sent, as when SendConfirmationOfPayee
			// resends it.
			FinOrder aExecuteOrder = aOrder ?? m_aPendingOrder;
			FinDialogResult result = FinDialogResult.Success;

			Int32 nTanRequired = 0;
			// For PIN/TAN the BPD give the TAN requirement per order type; a negative value means
			// the bank does not allow the order, and zero means it is sent without a TAN.
			if (IsPinTan)
			{
				nTanRequired = Contact.BPD.TanRequired(aExecuteOrder.OrderType);
				if (nTanRequired < 0)  //Order is not allowed by the bank.
					return FinDialogResult.NotSupported;
			}

			if (nTanRequired > 0)
			{
				// With security function 999 nothing is sent; the result is NeedTan with the order
				// attached as pending.
				if (SecurityFunction == 999)
				{
					//Return pending signature:
					result = new FinDialogResult(FinDialogResultCode.NeedTan);
					result.PendingOrder = aExecuteOrder;
				}
				else
				{
					// Refetches the list when it is missing or older than an hour, because the
					// bank may expire it.
					if (_NeedTanMediaList(true))  //Query each time needed, since it can expire...could compare against last time stored.
					{
						//Get FinTanMediaList...this also may eventually be done via _NeedTanMediaSelection():
						result = _GetTanMedias();
					}

					if (result.IsSuccess)
					{
						if (_NeedTanMediaSelection())
						{
							// Uses the public ChooseTanMedia, which needs the Online state the
							// caller already checked.
							result = ChooseTanMedia();
						}
					}

					if (result.IsSuccess)
					{
						FinTanProcessParameters aTanProcParams = TanProcess;
						if (aTanProcParams == null)
							return new FinDialogResult(FinDialogResultCode.ErrorProtocol, Txt.Get("FinBanking_ErrorNoTanProcParams"));
						result = _SendOrderForTanProcess(aOrder, aVopOrder, aTanProcParams);
					}
				}
			}
			else
			{
				// Without a TAN requirement the order goes out together with any VoP order in one
				// execution.
				result = _ExecuteOrder(aVopOrder, aOrder, null);
			}

			return result;
		}

		/// <summary>
		/// Repeats _SendOrder up to five times while ResolveResult keeps Retry set, and returns the
		/// last result.
		/// </summary>
		private FinDialogResult
		_SendOrderAndResolveResult(FinOrder aOrder, FinVopOrder aVopOrder)
		{
			FinDialogResult result = null;
			for (int i = 0; i < MAXTRIES_RESOLVERESULT; ++i)
			{
				result = _SendOrder(aOrder, aVopOrder);
				result = m_aCredentialManager.ResolveResult(this, result);

				if (!result.Retry)
					break;
			}

			return result;
		}

		/// <summary>
		/// Sends the VoP order, the order and the TAN segment in one message, then copies VoP data
		/// onto the result and moves m_nVopState. A VoP failure turns success into ErrorProtocol.
		/// On a successful result, a TAN challenge is returned, a Step1 order is sent again, or a
		/// VoP Pending or confirmation state is handled.
		/// </summary>
		private FinDialogResult
		_ExecuteOrder(FinVopOrder aVopOrder, FinOrder aOrder, FinTan aTanOrder)
		{
			var resultMessage = ExecuteOrder(aVopOrder, aOrder, aTanOrder, null, FinSignerRole.SignerIsIssuer);
			_AppendMessageResponse(resultMessage);

			var result = new FinDialogResult(resultMessage);
			result.PendingOrder = aOrder ?? m_aPendingOrder;
			FinVopVerificationOrder aVopVerify = aVopOrder as FinVopVerificationOrder;
			if (aVopOrder != null)
			{
				if (aVopVerify != null)
				{
					result.VopID = aVopVerify.VopID;
					result.VopOption = aVopVerify.VopOption;
					result.VopResult = aVopVerify.GetVopResult();
					result.ContinueWaitSeconds = aVopVerify.GetWaitSeconds();
					// A verification the bank wants repeated leaves the state Pending for
					// SendContinue; otherwise the order reports the next step.
					if (aVopVerify.ExecuteAgain() == false)
					{
						m_nVopState = aVopVerify.GetNextProcessStep();
					}
					else
					{
						m_nVopState = FinVopProcessStep.Pending;
					}
				}
				else
				{
					// A non-verification VoP order is the payee confirmation, so its own success
					// decides Completed or Failed.
					if (aVopOrder.Success)
					{
						m_nVopState = FinVopProcessStep.Completed;
					}
					else
					{
						m_nVopState = FinVopProcessStep.Failed;
					}
				}
			}

			// A failed VoP step must not let an otherwise successful message read as success.
			if (m_nVopState == FinVopProcessStep.Failed)
			{
				if (result.IsSuccess == true)
				{
					result.Code = FinDialogResultCode.ErrorProtocol;
				}
			}

			if (result.IsSuccess == true)
			{
				if (aTanOrder != null)
				{
					// The bank sent a challenge, so the result is set up as NeedTan and returned
					// before any VoP handling.
					if (aTanOrder.StatusNeedTan)
					{
						aTanOrder.SetupChallengeResult(result);
						return result;
					}
					else if (aTanOrder.TanProcessStep == FinTanProcessStep.Step1)
					{
						//In case of following multi-TAN, need the order echo'd back from bank:
						resultMessage = ExecuteOrder(null, aOrder, null, null, FinSignerRole.SignerIsIssuer);
						_AppendMessageResponse(resultMessage);
						result = new FinDialogResult(resultMessage);
						return result;
					}
				}

				switch (m_nVopState)
				{
					case FinVopProcessStep.Pending:
						// NeedContinue tells the caller to poll with SendContinue.
						result.Code = FinDialogResultCode.NeedContinue;
						break;
					case FinVopProcessStep.CompletedConfirmationRequired:
						//Confirmation of Payee automatically?
						if (aVopVerify.IsNotProvidedVopID)
						{
							result = SendConfirmationOfPayee(result.VopID);
						}
						else
						{
							if (result.VopResult == null || result.VopResult.HaveInformation == false)
							{
								result = SendConfirmationOfPayee(result.VopID);
							}
							else
							{
								if (result.VopResult.HaveNarrative || result.VopResult.GroupStatusCode != VopGroupStatusCode.Completed)
								{
									result.Code = FinDialogResultCode.NeedConfirmationOfPayee;
								}
								else
								{
									result = SendConfirmationOfPayee(result.VopID);
								}
							}
						}
						break;
				}
			}
			else
			{
				if (m_nVopState != FinVopProcessStep.None)
				{
					// A failed message ends any VoP process that had started.
					m_nVopState = FinVopProcessStep.Failed;
				}
				
				if (resultMessage.MessageResult == FinMessageResult.ErrorTanProcess)
				{
					// An ErrorTanProcess clears the TAN media, so the next attempt fetches and
					// selects them again.
					Contact.BeginUpdate();
					//This resets the selected TAN media and triggers HKTAB in the next attempt at this entire method:
					Contact.TanMediaName = null;
					Contact.TanMedias    = null;
					Contact.EndUpdate();
				}
			}

			return result;
		}

		/// <summary>
		/// Confirms an earlier order reference with a Step3 TAN segment signed in the confirming
		/// role, after refreshing and selecting TAN media if needed. It returns NeedTan with a
		/// challenge when the bank asks for another TAN.
		/// </summary>
		private FinDialogResult
		_SendConfirmOrder(String sOrderRef, Boolean fMoreTansFollow = false)
		{
			// The confirmation replaces any pending order; a new one can only come back through
			// the challenge result.
			m_aPendingOrder = null;

			FinDialogResult result = FinDialogResult.Success;

			if (_NeedTanMediaList(true))  //Query each time needed, since it can expire...could compare against last time stored.
			{
				//Get FinTanMediaList...this also may eventually be done via _NeedTanMediaSelection():
				result = _GetTanMedias();
			}

			if (result.IsSuccess)
			{
				if (_NeedTanMediaSelection())
				{
					result = ChooseTanMedia();
				}
			}

			if (result.IsSuccess)
			{
				FinTanInfo TanInfo = new FinTanInfo();
				TanInfo.OrderRef = sOrderRef;
				TanInfo.TanMediaName = Contact.TanMediaName;
				FinTan aTanOrder = Contact.TanBuilder.Build(TanProcess, null, FinTanProcessStep.Step3, TanInfo, fMoreTansFollow);

				FinMessage aMessage = CreateMessage();
				aMessage.AddOrder(aTanOrder);
				SignMessage(aMessage, FinSignerRole.SignerConfirms, null);
				// The message is executed directly instead of through ExecuteOrder, because only
				// the TAN segment is sent.
				InternalExecuteMessage(aMessage);
				aTanOrder.SetExecuted(this);

				_AppendMessageResponse(aMessage);

				result = new FinDialogResult(aMessage);
				if (aTanOrder.StatusNeedTan)
				{
					aTanOrder.SetupChallengeResult(result);
				}
			}

			return result;
		}

		/// <summary>
		/// Does nothing when there are no UPD or every account already has SEPA data; the SendOrder
		/// result is not checked, so a failure here does not change the caller's result.
		/// </summary>
		private void _EnsureSepaInfos()
		{
			//Obtain SEPA infos for the UPD accounts, unless all are already known:
			if (Contact.UPD != null && Contact.UPD.HaveAllSepaInfos == false)
			{
				FinSepaAcctInfoBuilder aBuilder = Contact.SepaAcctInfoBuilder;
				if (aBuilder != null && aBuilder.IsSupported)
				{
					FinSepaAcctInfo aOrder = aBuilder.Build(null, 0, null);
					SendOrder(aOrder);
				}
			}
		}

		/// <summary>
		/// TAN process 1 sends only a Step1 TAN segment built from the order, without the VoP
		/// order; process 2 sends the VoP order, the order and a Step4 TAN segment together. Any
		/// other process is NotSupported.
		/// </summary>
		private FinDialogResult
		_SendOrderForTanProcess(FinOrder aOrder, FinVopOrder aVopOrder, FinTanProcessParameters aTanProc)
		{
			//Executes the order within the current TAN process. The result may signal that a TAN is expected, in which case the dialog
			//is still online & active and the caller needs to continue with SendTan().

			FinOrder aExecuteOrder = aOrder ?? m_aPendingOrder;
			FinDialogResult result;
			FinTan aTanOrder;
			FinTanInfo TanInfo = new FinTanInfo();
			TanInfo.TanMediaName = Contact.TanMediaName;
			if (aTanProc.TanProcess == 1)
			{
				aTanOrder = Contact.TanBuilder.Build(aTanProc, aExecuteOrder, FinTanProcessStep.Step1, TanInfo, false);
				result = _ExecuteOrder(null, null, aTanOrder);   //Will eventually restore m_aPendingOrder as result.PendingOrder if needed.
			}
			else if (aTanProc.TanProcess == 2)
			{
				aTanOrder = Contact.TanBuilder.Build(aTanProc, aExecuteOrder, FinTanProcessStep.Step4, TanInfo, false);
				result = _ExecuteOrder(aVopOrder, aOrder, aTanOrder);  //Will eventually restore m_aPendingOrder as result.PendingOrder if needed.
			}
			else
			{
				result = FinDialogResult.NotSupported;
			}

			return result;
		}

		/// <summary>
		/// Completes a dialog start that was waiting for a TAN. The TAN segment refers to the
		/// segment type stored as DialogTypeParam, or HKIDN when none was set. Process 1 uses
		/// Step1, process 2 uses Status or Step2, and any other process throws. The order is marked
		/// executed once no further TAN is needed.
		/// </summary>
		private FinDialogResult
		_SendTanForInit(String sTan, FinOrder aOrder, String sOrderRef, FinResponseHHDUC aResponseHHDUC)
		{
			//Special case for a PendingOrder that is part of the dialog initialization (HKVVB).

			FinTanProcessParameters aTanProc = TanProcess;
			if (aTanProc == null)
				return new FinDialogResult(FinDialogResultCode.ErrorProtocol);

			if (sOrderRef == null)
				throw new ArgumentNullException();

			FinTanInfo TanInfo = new FinTanInfo();
			TanInfo.OrderRef = sOrderRef;
			TanInfo.ResponseHHDUC = aResponseHHDUC;
			TanInfo.OrderSegmentType = DialogTypeParam ?? "HKIDN";
			FinTanProcessStep nStep;

			switch (aTanProc.TanProcess)
			{
				case 1:
					nStep = FinTanProcessStep.Step1;
					break;
				case 2:
					// An empty TAN selects Status, the decoupled path. A non-empty TAN selects
					// Step2.
					nStep = (String.IsNullOrEmpty(sTan)) ? FinTanProcessStep.Status : FinTanProcessStep.Step2;
					break;
				default:
					throw new InvalidOperationException();
			}

			FinTan aTan = Contact.TanBuilder.Build(aTanProc, aOrder, nStep, TanInfo, false);
			var resultMessage = ExecuteOrder(null, null, aTan, sTan, FinSignerRole.SignerIsIssuer);
			_AppendMessageResponse(resultMessage);
			var result = new FinDialogResult(resultMessage);
			if (aTan.StatusNeedTan == true)
			{
				aTan.SetupChallengeResult(result);
			}
			else
			{
				aOrder.SetExecuted(this);
			}

			return result;
		}

		/// <summary>
		/// Process 1 sends the order again together with the TAN. Process 2 builds a Step2 or
		/// Status TAN segment, adds the payee confirmation if one is due, and repeats with Step4
		/// while the order wants more. Without a TAN process, the VoP verification order is sent
		/// with the order instead.
		/// </summary>
		private FinDialogResult
		_SendTanForOrder(String sTan, FinOrder aOrder, String sOrderRef, FinResponseHHDUC aResponseHHDUC)
		{
			FinTanProcessParameters aTanProc = TanProcess;
			FinTan aTanSegment = null;
			FinMessage resultMessage;
			if (aTanProc != null)
			{
				if (aTanProc.TanProcess == 1)
				{
					//The order is re-sent together with the TAN:
					resultMessage = ExecuteOrder(null, aOrder, null, sTan, FinSignerRole.SignerIsIssuer);
				}
				else if (aTanProc.TanProcess == 2)
				{
					if (sOrderRef == null)
						throw new ArgumentNullException();

					Boolean fMoreTanSegments = false;

					//Check whether TAN process allows multiple TAN on same Order, & if Order has the artifacts to motivate that, is multi-TAN:
					if (aTanProc.MultiTanAllowed && aTanProc.PostponedTanAllowed && aOrder.OrderAcct != null)
					{
						FinAcctInfo aai = Contact.UPD?.FindAccount(aOrder.OrderAcct);
						FinAcctOrderInfo aaoi = aai?.GetAllowedSegmentInfo(aOrder.OrderSegment.Type);
						if (aaoi != null && aaoi.SignaturesRequired > 1)
						{
							fMoreTanSegments = true;
						}
					}

					FinTanInfo TanInfo = new FinTanInfo();
					TanInfo.OrderRef = sOrderRef;
					TanInfo.ResponseHHDUC = aResponseHHDUC;
					// An empty TAN selects Status, which is the path SendDecoupled takes. A
					// non-empty TAN selects Step2.
					FinTanProcessStep nStep = (String.IsNullOrEmpty(sTan)) ? FinTanProcessStep.Status : FinTanProcessStep.Step2;
					aTanSegment = Contact.TanBuilder.Build(aTanProc, aOrder, nStep, TanInfo, fMoreTanSegments);

					FinMessage aMsg = CreateMessage();
					//In VOP case:
					if (m_nVopState == FinVopProcessStep.CompletedConfirmationRequired)
					{
						aMsg.AddOrder(Contact.VopConfirmBuilder.Build(m_aVopVerificationOrder.VopID));
						m_nVopState = FinVopProcessStep.Completed;
					}
					aMsg.AddOrder(aTanSegment);
					SignMessage(aMsg, FinSignerRole.SignerIsIssuer, sTan);
					InternalExecuteMessage(aMsg);
					aTanSegment.SetExecuted(this);

					//Hand orphan response segments of the order's response type over to the order:
					String sResponseSegType = aOrder?.ResponseType;
					// Response segments the message could not attach are handed to the order when
					// their type matches the order's response type.
					foreach (FinSegment aResponseSeg in aMsg.OrphanResponseSegments)
					{
						if (aResponseSeg.Type == sResponseSegType)
						{
							aOrder.AddResponseSegment(aResponseSeg);
						}
					}

					// While the message succeeds, no new TAN is demanded and the order asks to run
					// again, the order is resent with a Step4 TAN segment and no TAN.
					while (aMsg.Success && (aTanSegment.StatusNeedTan == false && aOrder.ExecuteAgain()))
					{
						//The bank wants the order to be executed again:
						aTanSegment = Contact.TanBuilder.Build(aTanProc, aOrder, FinTanProcessStep.Step4, TanInfo, false);

						aMsg = CreateMessage();
						aMsg.AddOrder(aOrder);
						aMsg.AddOrder(aTanSegment);
						SignMessage(aMsg, FinSignerRole.SignerIsIssuer, null);
						InternalExecuteMessage(aMsg);
						aTanSegment.SetExecuted(this);
					}

					// The order is marked executed only when the last TAN segment did not ask for
					// another TAN.
					if (aTanSegment.StatusNeedTan == false)
					{
						aOrder.SetExecuted(this);
					}

					resultMessage = aMsg;
				}
				else
				{
					throw new NotSupportedException();
				}
			}
			else
			{
				//If TAN process is null, then m_aVopVerificationOrder is likely the order needing TAN...
				resultMessage = ExecuteOrder(m_aVopVerificationOrder, aOrder, null, sTan, FinSignerRole.SignerIsIssuer);
			}

			_AppendMessageResponse(resultMessage);

			var result = new FinDialogResult(resultMessage);
			result.PendingOrder = aOrder;
			// A pending TAN demand turns the result into a challenge for the caller's next
			// SendTan.
			if (aTanSegment != null && aTanSegment.StatusNeedTan == true)
			{
				aTanSegment.SetupChallengeResult(result);
			}

			return result;
		}

		/// <summary>
		/// Only PIN/TAN contacts need the list; it is missing when no allowed security functions
		/// are known or no TAN builder exists.
		/// </summary>
		private Boolean
		_NeedTanProcList()
		{
			if (IsPinTan == false)
				return false;

			if (Contact.AllowedSecurityFunctions == null || Contact.AllowedSecurityFunctions.Length == 0 || Contact.TanBuilder == null)
				return true;

			return false;
		}

		/// <summary>
		/// A selection is needed when none is set, when the set one is no longer allowed, or when a
		/// function other than 999 has no TAN process parameters.
		/// </summary>
		private Boolean
		_NeedTanProcSelection()
		{
			if (IsPinTan == false)
				return false;

			if (Contact.HaveSecurityFunction == false)
				return true;

			Int32 nSecFunction = Contact.SecurityFunction;
			if (Contact.IsAllowedSecurityFunction(nSecFunction) == false)
				return true;

			//If it's a proper SecurityFunction, need a TanProcedure to work with:
			FinTanProcessParameters aTanProc = Contact.FindTanProcessParameters(nSecFunction);
			if (nSecFunction != 999 && aTanProc == null)
				return true;

			return false;
		}

		/// <summary>
		/// Keeps the current function when the bank still offers it and auto-selects a sole offer,
		/// setting Retry so _BeginDialog continues. With several offers it returns SelectTanProc
		/// with the list and Retry cleared. An empty list is an ErrorProtocol.
		/// </summary>
		private FinDialogResult
		_ChooseTanProc(FinDialogResult aResult)
		{
			FinTanProcInfo[] adridTanProcs = FinTanProcInfo.GetAllowedTanProcs(Contact);
			if (adridTanProcs == null || adridTanProcs.Length == 0)
			{
				aResult.Code = FinDialogResultCode.ErrorProtocol;
				aResult.ErrorText = Txt.Get("FinBanking_ErrorNoTanProcs");
				aResult.Retry = false;
				return aResult;
			}
			else if (Contact.HaveSecurityFunction)
			{
				Int32 nSecurityFunction = Contact.SecurityFunction;
				foreach (FinTanProcInfo i in adridTanProcs)
				{
					if (nSecurityFunction == i.SecurityFunction)
					{
						aResult.Code = FinDialogResultCode.Success;
						aResult.Retry = true;
						return aResult;
					}
				}
			}
			if (adridTanProcs.Length == 1)
			{
				//Only a single procedure is offered, so select it automatically:
				Contact.SecurityFunction = adridTanProcs[0].SecurityFunction;
				aResult.Code = FinDialogResultCode.Success;
				aResult.Retry = true;
			}
			else
			{
				aResult.Code = FinDialogResultCode.SelectTanProc;
				aResult.TanProcs = adridTanProcs;
				aResult.Retry = false;
			}
			return aResult;
		}

		/// <summary>
		/// False for non-PIN/TAN contacts, when no parameters exist for the chosen function, or
		/// when the bank cannot deliver the list. It is also false when no media name applies,
		/// except for procedures named activeTAN. Otherwise true if nothing is cached or, when
		/// freshness is requested, the list is older than 3600 seconds, for example 3601.
		/// </summary>
		private Boolean
		_NeedTanMediaList(Boolean fNeedFreshTanMediaList)
		{
			if (IsPinTan == false)
				return false;

			Int32 nSecFunction = Contact.SecurityFunction;
			FinTanProcessParameters aTanProc = Contact.FindTanProcessParameters(nSecFunction);
			if (aTanProc == null)
				return false;

			if (new FinTanMediaListBuilder(Contact).IsSupported == false)  //Can't get it anyway...?
				return false;

			if (aTanProc.TanMediaNameReqd == FinTanMediaNameRequirement.NotApplicable && !aTanProc.Name.Contains("activeTAN"))
				return false;

			if (Contact.TanMedias == null)
				return true;

			//Regardless of whether something is current in Contact.TanMediaName, some banks expire TanMedias after some time:
			if (fNeedFreshTanMediaList && Contact.TanMediasAgeSeconds > MAXSECONDS_TANMEDIALISTAGE)
				return true;

			return false;
		}

		/// <summary>
		/// True only when the TAN process requires a media name the user may change, the list can
		/// be fetched, and the current name is missing or not in the cached list.
		/// </summary>
		private Boolean
		_NeedTanMediaSelection()
		{
			if (IsPinTan == false)
				return false;

			Int32 nSecFunction = Contact.SecurityFunction;
			FinTanProcessParameters aTanProc = Contact.FindTanProcessParameters(nSecFunction);
			if (aTanProc == null)
				return false;

			if (aTanProc.TanMediaNameReqd != FinTanMediaNameRequirement.RequiredMutable)
				return false;

			if (new FinTanMediaListBuilder(Contact).IsSupported == false)  //Can't get it anyway...?
				return false;

			if (Contact.TanMedias == null || Contact.TanMediaName == null)
				return true;

			//Verify that current TanMediaName is in TanMedias:
			foreach (FinTanMedia aTanMedia in Contact.TanMedias)
			{
				if (aTanMedia.TanMediaName == Contact.TanMediaName)
					return false;
			}

			return true;
		}

		/// <summary>
		/// Returns NotSupported when the bank does not offer the media-list order; otherwise runs
		/// it within the open dialog.
		/// </summary>
		private FinDialogResult
		_GetTanMedias()
		{
			FinDialogResult result = FinDialogResult.NotSupported;

			FinTanMediaListBuilder aBuilder = new FinTanMediaListBuilder(Contact);
			if (aBuilder.IsSupported)
			{
				FinTanMediaList aOrder = aBuilder.Build(FinTanMediaType.All, null);

				//Check this for some banks that can't seem to handle their own lists:
				aOrder.StatusThreshold = 1000;

				var resultMessage = ExecuteOrder(null, aOrder, null, null, FinSignerRole.SignerIsIssuer);
				_AppendMessageResponse(resultMessage);

				result = new FinDialogResult(resultMessage);
			}

			return result;
		}

		/// <summary>
		/// Looks only at active media. A current name that is still active is kept, and a single
		/// active medium is picked automatically; both cases set Retry. With zero or several active
		/// media it returns SelectTanMedia with the active list, empty in the zero case. A name not
		/// found among the active media is cleared.
		/// </summary>
		private FinDialogResult
		_ChooseTanMedia(FinDialogResult aResult)
		{
			aResult.Retry = false;

			FinTanMedia[] aTanMedias = Contact.TanMedias;
			if (aTanMedias == null || aTanMedias.Length == 0)
			{
				aResult.Code = FinDialogResultCode.ErrorProtocol;
				aResult.ErrorText = Txt.Get("FinBanking_ErrorNoTanMedias");
				return aResult;
			}

			//Consider only active TAN media:
			List<FinTanMedia> aActiveTanMediaList = new List<FinTanMedia>(aTanMedias.Length);
			foreach (FinTanMedia aTanMedia in aTanMedias)
			{
				if (aTanMedia.IsActive)
				{
					aActiveTanMediaList.Add(aTanMedia);
				}
			}

			//Check whether TanMedia is already chosen & current:
			if (!String.IsNullOrEmpty(Contact.TanMediaName))
			{
				foreach (FinTanMedia aTanMedia in aActiveTanMediaList)
				{
					if (aTanMedia.TanMediaName == Contact.TanMediaName)
					{
						aResult.Code = FinDialogResultCode.Success;
						aResult.Retry = true;      //Pause to check next...
						return aResult;
					}
				}

				//Not found (in active list, anyway):
				Contact.TanMediaName = null;
			}

			Int32 nCount = aActiveTanMediaList.Count;
			switch (nCount)
			{
				case 0:
					aResult.Code = FinDialogResultCode.SelectTanMedia;
					aResult.TanMedias = aActiveTanMediaList.ToArray();
					break;
				case 1:
					//Automatically choose the only one:
					Contact.TanMediaName = aActiveTanMediaList[0].TanMediaName;
					aResult.Code = FinDialogResultCode.Success;
					aResult.Retry = true;      //Pause to check next...
					break;
				default:
					aResult.Code = FinDialogResultCode.SelectTanMedia;
					aResult.TanMedias = aActiveTanMediaList.ToArray();
					break;
			}

			return aResult;
		}

		/// <summary>
		/// Reads the old user keys from the old contact's media and fails with ErrorProtocol if
		/// either is missing. It generates new keys on the new media and sends them in a KeyChange
		/// dialog. The new keys are raised to Active only if the bank accepted the message.
		/// </summary>
		private FinDialogResult
		_KeyChange(FinContact aOldContact, FinContact aNewContact, IFinSecurityMedia aNewSecMedia, FinSecurityProfile aNewSecProf)
		{
			//This method is designed to upgrade a contact with a new security profile.

			IFinSecurityMedia aOldSecMedia = aOldContact.SecurityMedia;  //The media holding the existing public keys.
			FinSecurityProfile aOldSecProf = aOldContact.SecurityProfile;

			FinSecureKey aOldPubKey = aOldSecMedia.ObtainKey(aOldContact, FinSecureKeyType.UserAuthenticationKey, 999, 999);
			if (aOldPubKey == null)
				return new FinDialogResult(FinDialogResultCode.ErrorProtocol);

			FinSecureKey aOldCipKey = aOldSecMedia.ObtainKey(aOldContact, FinSecureKeyType.UserCipheringKey, 999, 999);
			if (aOldCipKey == null)
				return new FinDialogResult(FinDialogResultCode.ErrorProtocol);

			// The key length is the smaller of the profile's and the media's maximum, lowered
			// further to the bank ciphering key's length when the new media holds one.
			Int32 nKeyLen = Math.Min(aNewSecProf.MaxKeyLength, aNewSecMedia.MaxKeyLength);

			FinSecureKey aNewBanKey = aNewSecMedia.ObtainKey(aOldContact, FinSecureKeyType.BankCipheringKey, 999, 999);
			if (aNewBanKey != null)
				nKeyLen = Math.Min(nKeyLen, aNewBanKey.KeyLength);

			Int32 nPubKeyVer = 1, nCipKeyVer = 1;
			// With the same procedure code and version, each key version goes up by one, for
			// example from 3 to 4; otherwise both new keys start at version 1.
			if (aOldSecProf.SecurityProcCode == aNewSecProf.SecurityProcCode
				 && aOldSecProf.SecurityProcVersion == aNewSecProf.SecurityProcVersion)
			{
				nPubKeyVer = aOldPubKey.KeyVersion + 1;
				nCipKeyVer = aOldCipKey.KeyVersion + 1;
			}

			_AppendProgress(Txt.Get("FinBanking_ProgressGenerateAuthKey"));
			FinSecureKey aNewPubKey = aNewSecMedia.GenerateKey(aNewContact, FinSecureKeyType.UserAuthenticationKey, nKeyLen, aNewSecProf.SecurityProcVersion, nPubKeyVer);
			_AppendProgress(Txt.Get("FinBanking_ProgressGenerateCipKey"));
			FinSecureKey aNewCipKey = aNewSecMedia.GenerateKey(aNewContact, FinSecureKeyType.UserCipheringKey, nKeyLen, aNewSecProf.SecurityProcVersion, nCipKeyVer);

			FinDialogResult result = _InitDialog(FinDialogType.KeyChange, null, null);
			if (result.IsSuccess == true)
			{
				FinMessage aMsgOut = KeyChange(aNewPubKey, aNewCipKey, aNewSecProf);
				_AppendMessageResponse(aMsgOut);
				TermDialog();

				if (aMsgOut.Success == true)
				{
					aNewSecMedia.ElevateKey(aNewContact, aNewPubKey, FinSecureKeyState.Active);
					aNewSecMedia.ElevateKey(aNewContact, aNewCipKey, FinSecureKeyState.Active);
				}

				result = new FinDialogResult(aMsgOut);
			}

			return result;
		}

		#endregion

		#region VERIFICATION OF PAYEE

		/// <summary>
		/// Polls a Pending VoP verification. It needs the Pending state, a verification order and a
		/// pending order. It sends the verification alone, and _ExecuteOrder updates the VoP state.
		/// </summary>
		public FinDialogResult SendContinue()
		{
			if (m_nVopState != FinVopProcessStep.Pending || m_aVopVerificationOrder == null || m_aPendingOrder == null)
				throw new InvalidOperationException("No pending VoP operation to poll!");

			m_aVopVerificationOrder.PrepareNextProcessStep(m_nVopState);
			FinDialogResult result = _ExecuteOrder(m_aVopVerificationOrder, null, null);
			if (!result.IsPending)
			{
				m_aPendingOrder = null;
			}

			return result;
		}

		/// <summary>
		/// Sends the payee confirmation together with the pending order through the ResolveResult
		/// loop. It requires the CompletedConfirmationRequired state. Afterwards the VoP state is
		/// Completed whatever the result, and the pending order is dropped unless the result is
		/// still pending.
		/// </summary>
		public FinDialogResult SendConfirmationOfPayee(FinByteBuffer vbVopID)
		{
			if (vbVopID == null)
				throw new ArgumentNullException();

			if (m_nVopState != FinVopProcessStep.CompletedConfirmationRequired || m_aVopVerificationOrder == null || m_aPendingOrder == null)
				throw new InvalidOperationException("No pending VoP operation for confirmation!");

			FinVopOrder aVopConfirm = Contact.VopConfirmBuilder.Build(vbVopID);
			FinDialogResult result = _SendOrderAndResolveResult(m_aPendingOrder, aVopConfirm);
			m_nVopState = FinVopProcessStep.Completed;
			if (!result.IsPending)
			{
				m_aPendingOrder = null;
			}

			return result;
		}

		#endregion VERIFICATION OF PAYEE

		/// <summary>
		/// The contact picks the VoP option for this order. Opt-in builds a verification around the
		/// order, and opt-out builds one without it. A missing builder or any other option leaves
		/// no verification order.
		/// </summary>
		private void _PrepareVopOrder(FinOrder aOrder, Boolean fOptOutPreferred)
		{
			m_nVopProcess = Contact.GetVopOption(aOrder, fOptOutPreferred);
			m_nVopState = m_nVopProcess;
			switch (m_nVopProcess)
			{
				case FinVopProcessStep.OptIn:
					m_aVopVerificationOrder = Contact.VopOptInBuilder?.Build(aOrder);
					break;
				case FinVopProcessStep.OptOut:
					m_aVopVerificationOrder = Contact.VopOptOutBuilder?.Build();
					break;
				default:
					m_aVopVerificationOrder = null;
					break;
			}
		}

		#region NOTIFICATIONS

		private void
		_AppendProgress(String sProgressMessage)
		{
			// Progress lines use code 0, so they are kept apart from failure codes.
			m_aDocket?.Append(null, 0, sProgressMessage);
		}

		private void
		_AppendFailure(FinDialogResult aResult)
		{
			// Only results coded 10000 or higher count as failures worth a docket entry.
			if ((int)aResult.Code >= 10000)
			{
				m_aDocket?.Append(null, (int)aResult.Code, aResult.ErrorText);
			}
		}

		private void
		_AppendMessageResponse(FinMessage aMessage)
		{
			// Logs the message-level status segment under HIRMG, orphan status segments under
			// IIRMG, both with threshold 3000, and then each order's response.
			if (m_aDocket == null)
				return;

			FinStatusSegment aStatusSeg = aMessage.StatusSegment;
			if (aStatusSeg != null)
			{
				m_aDocket.AppendStatusSegment(aStatusSeg, "HIRMG", 3000);
			}

			foreach (FinStatusSegment aStatusSegment in aMessage.OrphanStatusSegments)
			{
				m_aDocket.AppendStatusSegment(aStatusSegment, "IIRMG", 3000);
			}

			foreach (FinOrder aOrder in aMessage.Orders)
			{
				m_aDocket.AppendOrderResponse(aOrder);
			}
		}

		private void
		_AppendBankNotices()
		{
			// Forwards every bank notice the dialog collected to the docket.
			foreach (FinSegment aBankNotice in BankNotices)
			{
				m_aDocket?.AppendBankNotice(aBankNotice);
			}
		}

		#endregion

	}
}
