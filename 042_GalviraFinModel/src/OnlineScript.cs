/*
 * Runs one online banking job on a background thread, reports its progress to a docket and
 * collects a text trace. RunScript stores the docket and starts _ScriptThread. That thread calls
 * the derived class's Run, then writes a summary, saves the trace and raises ScriptFinished.
 * Derived scripts build their work from the protected helpers: Connect, Preload, SendOrder and the
 * Download methods each call the contact and apply downloaded results to the model through
 * UpdateModel. Docket output and dialogs go to the model thread through RunOnModelThread, and each
 * dialog blocks the script thread on one shared ManualResetEvent until the matching Finished
 * method sets it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Diagnostics;
using Galvira.AppBase;
using Galvira.AuthUI;
using Galvira.Crypto;
using Galvira.Printing;
using Galvira.Sepa.VerificationOfPayee;
using Galvira.Swift;

namespace Galvira.FinModel
{
	/// <summary>
	/// Derived classes supply Run, and the static factory methods at the end pick the concrete
	/// script; an instance keeps its trace buffer and disclosure list across calls to RunScript.
	/// </summary>
	public abstract class OnlineScript
	{
		/// <summary>
		/// Shared by every script instance; the statement and per-account send/receive steps report
		/// to its AfterDownloadStatement and AfterSendReceiveAcct hooks.
		/// </summary>
		static OnlineScriptCallbacks g_vCallbacks = new OnlineScriptCallbacks();

		/// <summary>
		/// Optional hook that UpdateModel checks before each model change; while it returns true,
		/// changes are skipped and the running script is asked to cancel.
		/// </summary>
		private static Func<bool> g_aAbortThreadInUpdateModel;

		private Model m_aModel;					// model that owns this script

		/// <summary>
		/// Holds the whole run's text: each docket line prefixed with four hashes, lines from
		/// TraceAppendLine, and anything written to System.Diagnostics.Trace while the listener is
		/// registered; _ScriptThread saves it when the run ends.
		/// </summary>
		private StringBuilder m_sTrace;

		/// <summary>
		/// Highest icon value appended so far; RunScript resets it to Success and DocketAppend only
		/// raises it, so the enum order of OnlineDocketIcon is the severity order.
		/// </summary>
		private OnlineDocketIcon m_nWorstDocketIcon;
		/// <summary>
		/// Item exposed as the current step; DocketAppend sets it for headings and CancelScript
		/// sets it to the cancelling notice.
		/// </summary>
		private OnlineDocketItem m_aCurrentDocketItem;
		private List<ModelDisclosure> m_vDisclosures;
		/// <summary>
		/// Result of SaveTrace at the end of the thread; stays null when the trace is empty or the
		/// model update was skipped.
		/// </summary>
		private OnlineTrace m_aSavedTrace;

		// Running script
		private IOnlineDocket m_aDocket;
		/// <summary>
		/// When set, every dialog helper refuses to prompt, appends an error and flags the contact
		/// as needing attention.
		/// </summary>
		private bool m_fUnattended;
		private OnlineDocketState m_nDocketState;
		/// <summary>
		/// A new source is created for each run and disposed and set to null when the thread ends;
		/// IsAborted treats the missing source as aborted.
		/// </summary>
		private CancellationTokenSource m_aCancellationTokenSource;
		/// <summary>
		/// Set only by CancelScript, so it tells a user cancel apart from an abort requested
		/// through AbortScript or UpdateModel.
		/// </summary>
		private bool m_fIsCancelled;
		/// <summary>
		/// Set once Run has returned or thrown; from then on AbortScript leaves the token alone
		/// while the thread writes its summary.
		/// </summary>
		private bool m_fFinishingThread;
		private Thread m_aScriptThread;
		private OnlineScriptTraceListener m_aTraceListener;
		private string m_sTitle;

		// Communication between UI and script thread
		private ManualResetEvent m_aDialogSignal;
		/// <summary>
		/// Result slots filled by the Finished methods on the UI side and read by the blocked
		/// script thread after the shared signal is set; all dialog kinds share one signal, so only
		/// one dialog can be pending at a time.
		/// </summary>
		private bool m_fDialogCancelled;
		private object m_aDialogSelection;
		private OnlineDocketConfirmation m_nDialogConfirmation;

		/// <summary>
		/// Raised on the script thread as the last step of _ScriptThread, after the token source
		/// has been disposed.
		/// </summary>
		public event EventHandler ScriptFinished;

		/// <summary>
		/// Called once on the script thread; an OperationCanceledException marks the run as
		/// aborted, and any other exception is recorded as a Fatal docket item.
		/// </summary>
		protected abstract void Run();

		/// <summary>
		/// The dialog signal starts unsignalled, so the first WaitOne blocks until a Finished
		/// method sets it.
		/// </summary>
		public OnlineScript(Model aModel)
		{
			m_aModel = aModel;
			m_sTrace = new StringBuilder();
			m_vDisclosures = new List<ModelDisclosure>();
			m_aDialogSignal = new ManualResetEvent(false);
		}

		public string Title
		{
			// A null title falls back to the localized default text.
			get { return m_sTitle ?? Txt.Get("OnlineScript_DefaultTitle"); }
			set { m_sTitle = value; }
		}

		public virtual bool Modal
		{
			get { return LocalSettings.DocketModal; }
		}

		public IOnlineDocket Docket
		{
			get { return m_aDocket; }
		}

		public OnlineDocketState DocketState
		{
			get { return m_nDocketState; }
			private set { m_nDocketState = value; }
		}

		public OnlineDocketIcon WorstDocketIcon
		{
			get { return m_nWorstDocketIcon; }
		}

		public OnlineDocketItem WorstDocketItem
		{
			// Builds a fresh item on each read from the worst icon and its summary text.
			get { return new OnlineDocketItem(m_nWorstDocketIcon, GetWorstIconText(m_nWorstDocketIcon)); }
		}

		public OnlineDocketItem CurrentDocketItem
		{
			// Never null: before any heading has been appended an empty item is returned.
			get { return m_aCurrentDocketItem ?? new OnlineDocketItem(); }
		}

		public Model Model
		{
			get { return m_aModel; }
		}

		public static OnlineScriptCallbacks Callbacks
		{
			get { return g_vCallbacks; }
		}

		/// <summary>
		/// Sets every per-run field before the thread starts, because the thread reads them at
		/// once; the trace buffer and disclosures are not cleared here.
		/// </summary>
		public void RunScript(IOnlineDocket aDocket, bool fUnattended)
		{
			m_aDocket = aDocket;
			m_fUnattended = fUnattended;
			m_fIsCancelled = false;
			this.DocketState = OnlineDocketState.Running;
			m_nWorstDocketIcon = OnlineDocketIcon.Success;
			
			// The token source must exist before Start, otherwise IsAborted reports true as soon
			// as the thread begins.
			m_aCancellationTokenSource = new CancellationTokenSource();

			m_aScriptThread = new Thread(_ScriptThread);
			m_aScriptThread.Start();
		}

		/// <summary>
		/// Requests a user cancel. It records a visible notice, sets IsCancelled, trips the token
		/// and asks the docket to cancel on the model thread.
		/// </summary>
		public void CancelScript()
		{
			if (m_aScriptThread == null) return;
			// A second call, or a call after the run has ended (when the token source is null),
			// does nothing.
			if (IsAborted || IsCancelled) return;

			OnlineDocketItem aItem = DocketAppend(OnlineDocketIcon.Info, Txt.Get("OnlineScript_Cancelling"));
			m_aCurrentDocketItem = aItem;
			m_fIsCancelled = true;

			// Helpers that test IsAborted stop at their next check; work already inside a contact
			// call is not interrupted by this line.
			m_aCancellationTokenSource.Cancel();

			if (m_aDocket != null)
			{
				m_aModel.RunOnModelThread((_) =>
					{
						m_aDocket.Cancel();
					},
					null);
			}
		}

		public bool IsCancelled
		{
			get { return m_fIsCancelled; }
		}
		
		public void AbortScript()
		{
			// Only requests cancellation. Nothing happens before RunScript or once the thread is
			// finishing, so the end-of-run summary and trace save still go through.
			if (!m_fFinishingThread && m_aScriptThread != null && m_aCancellationTokenSource != null)
			{
				m_aCancellationTokenSource.Cancel();
			}
		}

		public bool IsAborted
		{
			// True before the first RunScript, after the thread has finished, and whenever
			// cancellation was requested.
			get { return m_aCancellationTokenSource == null || m_aCancellationTokenSource.IsCancellationRequested; }
		}

		public void AwaitScript()
		{
			// Blocks the caller until the script thread ends; returns at once if RunScript was
			// never called.
			if (m_aScriptThread != null) m_aScriptThread.Join();
		}

		/// <summary>
		/// Records a line in the trace, raises the worst icon, and forwards the line to the docket
		/// on the model thread; the returned item lets callers mark it as current.
		/// </summary>
		public OnlineDocketItem DocketAppend(OnlineDocketIcon nIcon, string sText)
		{
			OnlineDocketItem aItem = new OnlineDocketItem(nIcon, sText);
			
			// Only the two heading levels become the current item; progress and result lines leave
			// it unchanged.
			if (nIcon == OnlineDocketIcon.Heading1 || nIcon == OnlineDocketIcon.Heading2) 
				m_aCurrentDocketItem = aItem;

			m_sTrace.Append("#### " + aItem.ToString() + Model.CRLF);

			// Relies on enum order: after Info then Error the worst stays Error, and a later Info
			// does not lower it.
			if (aItem.Icon > m_nWorstDocketIcon) m_nWorstDocketIcon = aItem.Icon;

			if (m_aDocket != null)
			{
				m_aModel.RunOnModelThread((_) =>
					{
						m_aDocket.Append(nIcon, sText);
					},
					null);
			}

			return aItem;
		}

		/// <summary>
		/// Keeps a line only when its level is at or below the configured level, using the
		/// System.Diagnostics.TraceLevel order Off, Error, Warning, Info, Verbose. With the setting
		/// at Info, Verbose lines are dropped and Error lines kept; a null text is ignored.
		/// </summary>
		public void TraceAppendLine(TraceLevel nTraceLevel, string sText)
		{
			if (nTraceLevel <= LocalSettings.TraceLevel)
			{
				if (sText != null) m_sTrace.Append(sText + Model.CRLF);
			}
		}

		/// <summary>
		/// Stores the trace in the model through UpdateModel and returns the new trace, or null
		/// when the text is empty or the update was skipped.
		/// </summary>
		protected virtual OnlineTrace SaveTrace(string sTraceTitle, string sTrace)
		{
			OnlineTrace aTrace = null;
			if (!string.IsNullOrEmpty(sTrace))
			{
				// Titles are cut to their first 40 characters, so a 55-character title is saved as
				// its first 40.
				if (sTraceTitle.Length > 40) sTraceTitle = sTraceTitle.Substring(0, 40);

				UpdateModel(delegate(Model aModel)
				{
					aTrace = m_aModel.Traces.SaveTrace(DateTime.Now, sTraceTitle, sTrace);
				});
			}
			return aTrace;
		}

		/// <summary>
		/// Asks the user for a credential and blocks the script thread until GetCredentialFinished
		/// is called; returns true only if the dialog was confirmed.
		/// </summary>
		public bool GetCredential(AuthCredential aCredential, OnlineContact aContact)
		{
			// No docket, an aborted run or an unattended run means no prompt; unattended runs also
			// leave an error and mark the contact for attention.
			if (IsAborted || m_aDocket == null) return false;

			if (m_fUnattended)
			{
				DocketAppend(OnlineDocketIcon.Error, Txt.Get("OnlineScript_UnattendedCredential"));
				if (aContact != null) aContact.AttentionNeeded = true;
				return false;
			}

			// On the model thread the method returns false instead of blocking, so the model
			// thread never waits on a signal that its own dialog has to set.
			if (m_aModel.IsModelThread) return false;

			this.DocketState = OnlineDocketState.GetCredential;
			m_fDialogCancelled = false;
			// Reset before the dialog is posted, so a leftover signal from an earlier dialog
			// cannot release this wait early.
			m_aDialogSignal.Reset();
			
			m_aModel.RunOnModelThread((_) =>
				{
					_PlaySound(OnlineDocketSound.AttentionNeeded);
					m_aDocket.GetCredential(aCredential);
				},
				null);

			m_aDialogSignal.WaitOne();

			return !m_fDialogCancelled;
		}

		/// <summary>
		/// Called from the UI side; it restores the Running state and stores the outcome before
		/// setting the signal, so the woken script thread reads the new value.
		/// </summary>
		public void GetCredentialFinished(bool fSuccess)
		{
			this.DocketState = OnlineDocketState.Running;
			m_fDialogCancelled = !fSuccess;
			m_aDialogSignal.Set();
		}

		public bool SupportsDecoupledPrompt
		{
			get { return m_aDocket is IOnlineDecoupledPrompt; }
		}

		/// <summary>
		/// Opens a prompt that does not block the script thread; the caller must later call
		/// FinishDecoupledPrompt. Returns false when no prompt could be started, and the state is
		/// then put back to Running.
		/// </summary>
		public bool StartDecoupledPrompt(AuthCredential aCredential, OnlineContact aContact, Action fnOnCancel)
		{
			if (IsAborted || m_aDocket == null) return false;

			if (m_fUnattended)
			{
				DocketAppend(OnlineDocketIcon.Error, Txt.Get("OnlineScript_UnattendedCredential"));
				if (aContact != null) aContact.AttentionNeeded = true;
				return false;
			}

			if (m_aModel.IsModelThread) return false;

			IOnlineDecoupledPrompt aDecoupled = m_aDocket as IOnlineDecoupledPrompt;
			if (aDecoupled == null) return false;

			this.DocketState = OnlineDocketState.GetCredential;
			// Read just after RunOnModelThread, so the result reflects only what the callback had
			// set by the time that call returned.
			bool fStarted = false;

			m_aModel.RunOnModelThread((_) =>
				{
					_PlaySound(OnlineDocketSound.AttentionNeeded);
					fStarted = aDecoupled.StartDecoupledPrompt(aCredential, fnOnCancel);
				},
				null);

			if (!fStarted) this.DocketState = OnlineDocketState.Running;

			return fStarted;
		}

		/// <summary>
		/// Closes a decoupled prompt on the model thread and resets the state to Running; when
		/// called on the model thread it returns before changing the state.
		/// </summary>
		public void FinishDecoupledPrompt()
		{
			if (m_aModel.IsModelThread) return;

			IOnlineDecoupledPrompt aDecoupled = m_aDocket as IOnlineDecoupledPrompt;
			if (aDecoupled != null)
			{
				m_aModel.RunOnModelThread((_) =>
					{
						aDecoupled.FinishDecoupledPrompt();
					},
					null);
			}
			this.DocketState = OnlineDocketState.Running;
		}

		/// <summary>
		/// Shows a selection dialog and blocks until SelectObjectFinished; returns null for refusal
		/// cases and for a cancelled dialog, so a null return cannot be told apart from a null
		/// selection.
		/// </summary>
		public object SelectObject(OnlineContact aContact, string sHeading, string sPrompt, object aDefaultObject, object[] vObjects)
		{
			if (IsAborted || m_aDocket == null) return null;

			if (m_fUnattended)
			{
				DocketAppend(OnlineDocketIcon.Error, Txt.Get("OnlineScript_UnattendedSelection"));
				if (aContact != null) aContact.AttentionNeeded = true;
				return null;
			}

			if (m_aModel.IsModelThread) return null;

			this.DocketState = OnlineDocketState.SelectObject;
			// Cleared before the dialog, so a missing answer reads as null and not as the previous
			// selection.
			m_aDialogSelection = null;
			m_aDialogSignal.Reset();
			
			m_aModel.RunOnModelThread((_) =>
				{
					_PlaySound(OnlineDocketSound.AttentionNeeded);
					m_aDocket.SelectObject(sHeading, sPrompt, aDefaultObject, vObjects);
			},
				null);

			m_aDialogSignal.WaitOne();

			// The slot is cleared after it is read, so the selected object is not kept in this
			// field once it has been returned.
			object aObject = m_aDialogSelection;
			m_aDialogSelection = null;
			return aObject;
		}

		public void SelectObjectFinished(object aObject)
		{
			this.DocketState = OnlineDocketState.Running;
			m_aDialogSelection = aObject;
			m_aDialogSignal.Set();
		}


		/// <summary>
		/// Shows the verification-of-payee result and blocks until
		/// ConfirmVerificationOfPayeeFinished; returns Failed when aborted, without a docket,
		/// unattended or called on the model thread.
		/// </summary>
		public OnlineDocketConfirmation ConfirmVerificationOfPayee(OnlineContact aContact, OutboxOrder aOrder, VopResult aVopResult)
		{
			if (IsAborted || m_aDocket == null || m_fUnattended) return OnlineDocketConfirmation.Failed;
			if (m_aModel.IsModelThread) return OnlineDocketConfirmation.Failed;

			this.DocketState = OnlineDocketState.ConfirmVerificationOfPayee;
			// Zero is the unset value, and it is also what the caller receives if the signal is
			// set without a confirmation being stored.
			m_nDialogConfirmation = 0;
			m_aDialogSignal.Reset();

			m_aModel.RunOnModelThread((_) =>
				{
					// Before the dialog opens, the result is stored on the order and, when it has
					// transaction results, copied to the payees and to the payment found by the
					// order's OID.
					if (aVopResult != null)
					{
						aOrder.VopResult = aVopResult;
						if (aVopResult.HaveTransactionResults)
						{
							m_aModel.Payees?.UpdatePayeesFromVopResult(aVopResult);

							AcctPaymt aPaymt = aOrder.OrderAcct?.Paymts?.FindPaymtByOutboxOID(aOrder.OID);
							if (aPaymt != null) aPaymt.UpdateTransactionResult(aVopResult);
						}
					}

					_PlaySound(OnlineDocketSound.AttentionNeeded);
					m_aDocket.ConfirmVerificationOfPayee(aContact, aOrder, aVopResult);
				},
				null);

			m_aDialogSignal.WaitOne();

			// The confirmation is cleared after it is read so the next dialog starts from zero.
			OnlineDocketConfirmation nConfirmation = m_nDialogConfirmation;
			m_nDialogConfirmation = 0;
			return nConfirmation;
		}

		public void ConfirmVerificationOfPayeeFinished(OnlineDocketConfirmation nConfirmation)
		{
			this.DocketState = OnlineDocketState.Running;
			m_nDialogConfirmation = nConfirmation;
			m_aDialogSignal.Set();
		}

		/// <summary>
		/// Groups accounts by their chosen contact and keeps the order in which each contact first
		/// appears. Accounts whose contact stays null after NaggingContact are left out, and
		/// offline portfolio accounts are skipped without prompting.
		/// </summary>
		internal OnlineScriptContact[] GetScriptContacts(IEnumerable<Acct> vAccts)
		{
			List<OnlineScriptContact> vContacts = new List<OnlineScriptContact>();
			Dictionary<OnlineContact, OnlineScriptContact> vScriptContacts = new Dictionary<OnlineContact, OnlineScriptContact>();

			foreach (Acct aAcct in vAccts)
			{
				if (aAcct.AcctType == AcctTypes.Portfolio && aAcct.IsOfflineAccount) continue;

				OnlineContact aContact = NaggingContact(aAcct, false);
				if (aContact != null)
				{
					OnlineScriptContact aScriptContact;
					// The dictionary gives each contact exactly one group; the list keeps the
					// group order for the returned array.
					vScriptContacts.TryGetValue(aContact, out aScriptContact);
					if (aScriptContact == null)
					{
						aScriptContact = new OnlineScriptContact();
						aScriptContact.Contact = aContact;
						vContacts.Add(aScriptContact);
						vScriptContacts.Add(aContact, aScriptContact);
					}

					aScriptContact.Accts.Add(aAcct);
				}
			}

			return vContacts.ToArray();
		}

		/// <summary>
		/// Picks the contact (or order contact) for an account. It may prompt the user to choose
		/// among contacts that support the account and saves the choice on the account.
		/// </summary>
		public OnlineContact NaggingContact(Acct aAcct, bool fOrderContact)
		{
			OnlineContact aSelectedContact = fOrderContact ? aAcct.OrderContact : aAcct.Contact;
			bool fNagging = fOrderContact ? aAcct.IsNaggingOrderContact : aAcct.IsNaggingContact;

			// Unattended models never prompt and return the stored contact, even if it is null.
			if (m_aModel.Unattended) return aSelectedContact;

			// A prompt is shown only when no contact is set or the account asks to be prompted
			// each time.
			if (aSelectedContact == null || fNagging)
			{
				// Contact is null or nagging enabled, prompt user

				List<OnlineContact> vCandidates = new List<OnlineContact>();
				foreach (OnlineContact aCandidate in m_aModel.Contacts)
				{
					if (aCandidate.SupportsAccount(aAcct)) vCandidates.Add(aCandidate);						
				}

				// With no suitable contact a Fatal line is appended and the stored contact,
				// possibly null, is returned.
				if (vCandidates.Count == 0)
				{
					DocketAppend(OnlineDocketIcon.Fatal, Txt.Get("OnlineScript_SelectContactNoContacts"));
					return aSelectedContact;
				}

				string sHeading = Txt.Get("OnlineScript_SelectContactHeading");
				string sPrompt = Txt.Format("OnlineScript_SelectContactBodyText", aAcct.AcctDisplayName);

				OnlineContact aCandidateDef = aSelectedContact;

				// The stored contact is offered as the default; SelectObject returns null if the
				// dialog was cancelled or refused.
				OnlineContact aSelection = (OnlineContact)SelectObject(null, sHeading, sPrompt, aCandidateDef, vCandidates.ToArray());
				if (aSelection != null)
				{
					// Only a real selection is written back to the account; a null result leaves
					// the account unchanged.
					UpdateModel((_) =>
					{
						if (fOrderContact)
							aAcct.OrderContact = aSelection;
						else
							aAcct.Contact = aSelection;
					});
				}
				// After a prompt the return value is the selection, so a cancelled prompt returns
				// null even when a contact was already set.
				aSelectedContact = aSelection;
			}

			return aSelectedContact;
		}

		/// <summary>
		/// Info, Error and Fatal have their own texts; every other icon, including Success,
		/// Progress and the headings, maps to the success text.
		/// </summary>
		public static string GetWorstIconText(OnlineDocketIcon nIcon)
		{
			switch (nIcon)
			{
			case OnlineDocketIcon.Info: return Txt.Get("OnlineScript_FinishedInfo");
			case OnlineDocketIcon.Error: return Txt.Get("OnlineScript_FinishedError");
			case OnlineDocketIcon.Fatal: return Txt.Get("OnlineScript_FinishedFatal");
			default: return Txt.Get("OnlineScript_FinishedSuccess");
			}
		}

		/// <summary>
		/// Only Error and Fatal lead to the warning sound.
		/// </summary>
		public static OnlineDocketSound GetWorstIconSound(OnlineDocketIcon nIcon)
		{

			if (nIcon == OnlineDocketIcon.Error || nIcon == OnlineDocketIcon.Fatal)
				return OnlineDocketSound.FinishWarning;
			else
				return OnlineDocketSound.FinishSuccess;
		}

		public ModelDisclosure[] GetDisclosures()
		{
			return m_vDisclosures.ToArray();
		}

		public OnlineTrace SavedTrace
		{
			get { return m_aSavedTrace; }
		}

		public static Func<bool> AbortThreadInUpdateModel
		{
			get { return g_aAbortThreadInUpdateModel; }
			set { g_aAbortThreadInUpdateModel = value; }
		}

		public virtual void UpdateModel(UpdateModelCallback fn)
		{
			// For synchronous tasks running on the background thread ("commit prompt") the modal UI
			// can trigger the script to cancel, but it won't interrupt the thread until the callback function returns here.
			// As long as the changes are recorded in a model undo group, and a final tan is not sent to cancel the operation,
			// the user can decide whether to roll back the model afterwards.
			//
			if (g_aAbortThreadInUpdateModel != null)
			{
				if (g_aAbortThreadInUpdateModel())
				{
					// This only requests cancellation, it does not abort the script thread
					App.Singleton.Logging.Message("UpdateModel: Calling AbortScript!");
					AbortScript();
					// The callback is not run at all, so callers reading values assigned inside it
					// keep their defaults, for example a null result from SaveTrace or
					// AutoSetupAccts.
					return;
				}
			}
			m_aModel.UpdateModel(fn);
		}

		/// <summary>
		/// Lets the model create accounts for newly reported ones; returns null when the list is
		/// null or empty, or when the update was skipped.
		/// </summary>
		protected Acct[] AutoSetupAccts(OnlineContact aContact, IList<Acct> vNewAccts, bool fSynchronisation)
		{
			Acct[] vAccts = null;
			if (vNewAccts != null && vNewAccts.Count > 0)
			{
				UpdateModel(delegate(Model aModel)
				{
					vAccts = m_aModel.AutoSetupAccts(this, aContact, vNewAccts, fSynchronisation);
				});
			}
			return vAccts;
		}

		/// <summary>
		/// Prepares and connects a contact. A contact that is not Ready is synchronised first, and
		/// accounts reported along the way are set up. Returns true only when the contact connects.
		/// </summary>
		protected bool Connect(OnlineContact aContact)
		{
			DocketAppend(OnlineDocketIcon.Heading1, aContact.ContactName);

			// An unattended run stops here for contacts already flagged for attention, so it does
			// not try a login that needs the user.
			if (m_fUnattended && aContact.AttentionNeeded)
			{
				DocketAppend(OnlineDocketIcon.Error, Txt.Get("OnlineScript_AttentionNeeded"));
				CancelScript();
				return false;
			}

			List<Acct> vNewAccts = new List<Acct>();

			// initialize unconnected contact
			if (aContact.Status != OnlineContactStatus.Ready)
			{
				DocketAppend(OnlineDocketIcon.Progress, Txt.Get("OnlineScript_Sync"));
					
				// Synchronise fills vNewAccts; a false return or a status other than Ready
				// afterwards ends the connect without trying to log in.
				if (!aContact.Synchronise(this, vNewAccts))
				{
					return false;
				}

				if (aContact.Status != OnlineContactStatus.Ready) return false;

				AutoSetupAccts(aContact, vNewAccts, false);

				// Cleared so that accounts set up after synchronising are not passed to
				// AutoSetupAccts a second time after Connect.
				vNewAccts.Clear();
			}
			
			// check oem bank code lock
			if (m_aModel.IsBankCodeLocked && !ModelOEM.HasOEMBankCode(aContact.BankCode))
			{
				// When the model is locked to OEM bank codes, a contact with any other bank code
				// cancels the whole script and lists the allowed codes, joined with semicolons.
				DocketAppend(OnlineDocketIcon.Fatal, Txt.Format("OnlineScript_NoOEMBankCodeFound", string.Join(";", ModelOEM.OEMBankCodes)));
				CancelScript();
				return false;
			}

			// connect most recently used contact
			bool fSuccess = aContact.Connect(this, vNewAccts);
			// Accounts reported during a successful connect are set up, and the attention flag is
			// cleared only on success.
			if (fSuccess)
			{
				AutoSetupAccts(aContact, vNewAccts, false);
			}

			// clear attention needed
			if (fSuccess) aContact.AttentionNeeded = false;

			return fSuccess;
		}

		/// <summary>
		/// Only a connected contact is disconnected; fAbort is passed through to the contact.
		/// </summary>
		protected void Disconnect(OnlineContact aContact, bool fAbort)
		{
			if (aContact.Connected)
			{
				aContact.Disconnect(fAbort);
			}
		}
		
		/// <summary>
		/// Runs the contact's preload step only when it supports at least one of the requested
		/// flags; otherwise it reports SuccessContinue so callers go on. MinValue dates mean the
		/// bound is open.
		/// </summary>
		protected OnlineContactResult Preload(OnlineContact aContact, OnlineSendReceiveFlags nSendRecvFlags, 
			DateTime tFromDate, DateTime tToDate)
		{
			if ((aContact.SupportsPreload() & nSendRecvFlags) != 0)
			{
				if (tFromDate == DateTime.MinValue && tToDate == DateTime.MinValue)
					DocketAppend(OnlineDocketIcon.Heading2, Txt.Get("OnlineScript_Preload"));
				else if (tToDate == DateTime.MinValue)
					DocketAppend(OnlineDocketIcon.Heading2, Txt.Format("OnlineScript_PreloadFrom", tFromDate));
				else
				{
					// With only an end date, the start is filled from the contact's history limit:
					// a limit of 90 days gives today minus 89 days.
					if (tFromDate == DateTime.MinValue) tFromDate = DateTime.Today.AddDays(1 - aContact.MaxStatementHistory);
					DocketAppend(OnlineDocketIcon.Heading2, Txt.Format("OnlineScript_PreloadRange", 
						tFromDate, tToDate));
				}
				return aContact.Preload(nSendRecvFlags, tFromDate, tToDate);
			}
			return OnlineContactResult.SuccessContinue;
		}

		protected OnlineContactResult SendOrder(OnlineContact aContact, OutboxOrder aOrder)
		{
			if (aOrder.OrderText != null)
			{
				// Only the first line of the order text is shown: for text with a CR LF pair,
				// Split yields the first line, an empty entry, then the rest.
				string[] vsLine = aOrder.OrderText.Split(new char[] {'\r', '\n'});
				DocketAppend(OnlineDocketIcon.Progress, vsLine[0]);
			}

			// Batch and direct-debit order types are refused by OEM restrictions with
			// ErrorContinue, so the run goes on with other orders and nothing is sent.
			switch (aOrder.OrderType)
			{
				case OutboxOrderType.SepaMultRemitt:
				case OutboxOrderType.MultIntRemitt:
				case OutboxOrderType.MultIntRemittIso20022:
				case OutboxOrderType.SepaMultInstPaymt:
					if (ModelOEM.NoBatch)
					{
						DocketAppend(OnlineDocketIcon.Error, Txt.Get("OnlineScript_BatchOrderNotAllowed"));
						return OnlineContactResult.ErrorContinue;
					}
					break;
				case OutboxOrderType.SepaMultDirDeb:
				case OutboxOrderType.SepaMultDirDebB2B:
					if (ModelOEM.NoBatch)
					{
						DocketAppend(OnlineDocketIcon.Error, Txt.Get("OnlineScript_BatchOrderNotAllowed"));
						return OnlineContactResult.ErrorContinue;
					}
					if (ModelOEM.NoDirDeb)
					{
						DocketAppend(OnlineDocketIcon.Error, Txt.Get("OnlineScript_DirDebOrderNotAllowed"));
						return OnlineContactResult.ErrorContinue;
					}
					break;
				case OutboxOrderType.SepaSingDirDeb:
				case OutboxOrderType.SepaCancelPostdatedSingDirDeb:
				case OutboxOrderType.SepaSingDirDebB2B:
				case OutboxOrderType.SepaCancelPostdatedSingDirDebB2B:
					if (ModelOEM.NoDirDeb)
					{
						DocketAppend(OnlineDocketIcon.Error, Txt.Get("OnlineScript_DirDebOrderNotAllowed"));
						return OnlineContactResult.ErrorContinue;
					}
					break;
			}

			// For one fixed OEM name, only contacts using the chip TAN procedure may send orders.
			if (ModelOEM.OEMName == "RSCT" && aContact.TanProcedureType != OnlineContactTanProcType.ChipTan)
			{
				DocketAppend(OnlineDocketIcon.Error, Txt.Get("OnlineScript_ChipTanOnly"));
				return OnlineContactResult.ErrorContinue;
			}

			// The order is marked Sending through UpdateModel before the contact sends it.
			this.UpdateOrderState(aOrder, OutboxOrderState.Sending);

			return aContact.SendOrder(aOrder.OrderAcct, aOrder);
		}

		/// <summary>
		/// Returns false and writes docket messages when the online licence check last failed more
		/// than three days ago, or when banking access is not licensed.
		/// </summary>
		protected bool EnforceLicense()
		{
			if (App.Singleton.License?.OnlineLicenseService != null)
			{
				// A failure date older than now minus three days fails; a failure within the last
				// three days still passes this check.
				if (App.Singleton.License.OnlineLicenseService.GetFailureDate() < DateTime.Now.AddDays(-3))
				{
					DocketAppend(OnlineDocketIcon.Heading1, Txt.Get("OnlineScript_LicenseHeader"));
					DocketAppend(OnlineDocketIcon.Fatal, Txt.Get("OnlineScript_LicenseUnableVerify"));
					return false;
				}
			}

			if (!ModelLicense.Singleton.HasBankingAccess) 
			{ 
				ModelLicense.Singleton.AppendNoBankingDocketMessages(this);
				return false; 
			}

			return true;
		}

		/// <summary>
		/// Downloads entries for an explicit date range to fill gaps. It starts without a download
		/// token and does not change the account's stored token or last download date.
		/// </summary>
		protected OnlineContactResult DownloadStatementReplenish(OnlineContact aContact, Acct aAcct, DateTime tFromDate, DateTime tToDate)
		{
			if (tFromDate == DateTime.MinValue && tToDate == DateTime.MinValue)
				DocketAppend(OnlineDocketIcon.Progress, Txt.Get("OnlineScript_ReplenishAll"));
			else if (tFromDate == DateTime.MinValue)
				DocketAppend(OnlineDocketIcon.Progress, Txt.Format("OnlineScript_ReplenishToDate", tToDate));
			else if (tToDate == DateTime.MinValue)
				DocketAppend(OnlineDocketIcon.Progress, Txt.Format("OnlineScript_ReplenishFromDate", tFromDate));
			else
				DocketAppend(OnlineDocketIcon.Progress, Txt.Format("OnlineScript_ReplenishFromToDate", tFromDate, tToDate));

			List<AcctStmtEntry> vEntries = new List<AcctStmtEntry>();
			SwiftBalance aBookedBalance;
			string sLastDownloadToken = null;
			OnlineContactResult nResult = aContact.DownloadEntries(aAcct, tFromDate, tToDate, vEntries, out aBookedBalance, ref sLastDownloadToken);
			
			// Only a successful download with at least one entry is imported; a booked balance on
			// its own is ignored here.
			if (nResult == OnlineContactResult.SuccessContinue && vEntries.Count > 0)
			{
				UpdateModel(delegate(Model aModel)
				{
					aAcct.Stmt.ImportDownloadNew(vEntries, aBookedBalance, false);
				});
			}

			return nResult;
		}

		/// <summary>
		/// Downloads new statement entries from tFromDate onward, continuing from the account's
		/// stored token, and imports them in one model update.
		/// </summary>
		protected OnlineContactResult DownloadStatement(OnlineContact aContact, Acct aAcct, DateTime tFromDate)
		{
			// Download statement
			if (tFromDate == DateTime.MinValue)
				DocketAppend(OnlineDocketIcon.Progress, Txt.Get("OnlineScript_FirstStmt"));
			else
				DocketAppend(OnlineDocketIcon.Progress, Txt.Format("OnlineScript_NewStmt", tFromDate));

			List<AcctStmtEntry> vEntries = new List<AcctStmtEntry>();
			SwiftBalance aBookedBalance;
			// Passed by reference, so the contact can return the token for the next download; it
			// is stored only under the condition below.
			string sLastDownloadToken = aAcct.LastDownloadToken;
			OnlineContactResult nResult = aContact.DownloadEntries(aAcct, tFromDate, DateTime.MinValue, vEntries, out aBookedBalance, ref sLastDownloadToken);


			if (nResult == OnlineContactResult.SuccessContinue)
			{
				UpdateModel(delegate(Model aModel)
				{
					aAcct.BeginUpdate();

					// A booked balance without entries is still imported, and the third argument
					// tells the import whether a balance is present.
					if (vEntries.Count > 0 || aBookedBalance != null)
					{
						aAcct.Stmt.ImportDownloadNew(vEntries, aBookedBalance, aBookedBalance != null);
					}

					bool fPending = false;
					foreach (AcctStmtEntry aE in vEntries)
					{
						if (aE.BookingStatus == AcctStmtEntryStatus.Pending)
						{
							fPending = true;
							break;
						}
					}

					// If any entry is pending and no booked balance came back, the date and token
					// are left unchanged, so the next download starts from the previous point
					// again.
					if (!fPending || aBookedBalance != null)
					{
						aAcct.LastDownloadDate = DateTime.Now;
						aAcct.LastDownloadToken = sLastDownloadToken;
					}

					aAcct.EndUpdate();
				});

				// The shared callback runs after the model update, and only for a successful
				// download.
				g_vCallbacks.AfterDownloadStatement(this, aAcct, tFromDate);
			}
			return nResult;
		}

		/// <summary>
		/// Downloads the current balance and optional overdraft limit and available funds, and sets
		/// or clears each flag to match what the bank reported.
		/// </summary>
		protected OnlineContactResult DownloadBalance(OnlineContact aContact, Acct aAcct)
		{
			DocketAppend(OnlineDocketIcon.Progress, Txt.Get("OnlineScript_Balance"));
			OnlineContactBalance aBalance;
			OnlineContactResult nResult = aContact.DownloadBalance(aAcct, out aBalance);

			if (nResult == OnlineContactResult.SuccessContinue && aBalance != null)
			{
				UpdateModel(delegate(Model aModel)
				{
					aAcct.BeginUpdate();

					aAcct.OnlineBalanceDate = aBalance.CurrentBalance.Date.ToDateTime();
					aAcct.OnlineBalanceValue = aBalance.CurrentBalance.DecValue;

					// A missing value clears the flag and keeps the old amount, so readers should
					// test the flag before trusting OverdraftLimit or AvailableFunds.
					if (aBalance.OverdraftLimit.IsNull)
						aAcct.BalanceFlags &= ~AcctBalanceFlags.HasBankOverdraftLimit;
					else
					{
						aAcct.OverdraftLimit = aBalance.OverdraftLimit.Value;
						aAcct.BalanceFlags |= AcctBalanceFlags.HasBankOverdraftLimit;
					}

					if (aBalance.AvailableFunds.IsNull)
						aAcct.BalanceFlags &= ~AcctBalanceFlags.HasBankAvailableFunds;
					else
					{
						aAcct.AvailableFunds = aBalance.AvailableFunds.Value;
						aAcct.BalanceFlags |= AcctBalanceFlags.HasBankAvailableFunds;
					}

					aAcct.EndUpdate();
				});
			}

			return nResult;
		}

		/// <summary>
		/// On success with a non-null array, the bank's standing orders on the account are replaced
		/// by the downloaded set.
		/// </summary>
		protected OnlineContactResult DownloadStandingOrders(OnlineContact aContact, Acct aAcct)
		{
			DocketAppend(OnlineDocketIcon.Progress, Txt.Get("OnlineScript_StandingOrders"));
			AcctSto[] vaStos;
			OnlineContactResult nResult = aContact.DownloadStandingOrders(aAcct, out vaStos);

			if (nResult == OnlineContactResult.SuccessContinue && vaStos != null)
			{
				UpdateModel(delegate(Model aModel)
				{
					aAcct.Stos.ReplaceBankStandingOrders(vaStos);
				});
			}

			return nResult;
		}

		/// <summary>
		/// On success, the account's bank postdated remittances are replaced by the downloaded
		/// array.
		/// </summary>
		protected OnlineContactResult DownloadPostdatedRemitts(OnlineContact aContact, Acct aAcct)
		{
			DocketAppend(OnlineDocketIcon.Progress, Txt.Get("OnlineScript_PostdatedRemitts"));
			AcctPaymt[] vaPaymts;
			OnlineContactResult nResult = aContact.DownloadRemitts(aAcct, out vaPaymts);

			if (nResult == OnlineContactResult.SuccessContinue)
			{
				UpdateModel(delegate(Model aModel)
				{
					aAcct.Paymts.ReplaceBankPostdatedRemitts(vaPaymts);
				});
			}

			return nResult;
		}

		protected OnlineContactResult DownloadDirectDebitAdvice(OnlineContact aContact, Acct aAcct)
		{
			DocketAppend(OnlineDocketIcon.Progress, Txt.Get("OnlineScript_DirectDebitAdvice"));
			IEnumerable<AcctStmtEntry> voDirectDebitAdvice;
			OnlineContactResult nResult = aContact.DownloadDirectDebitAdvice(aAcct, out voDirectDebitAdvice);

			if (nResult == OnlineContactResult.SuccessContinue)
			{
				UpdateModel(delegate(Model aModel)
				{
					aAcct.Stmt.ImportDirectDebitAdvice(voDirectDebitAdvice);
				});
			}

			return nResult;
		}

		/// <summary>
		/// Imports portfolio items as bank items and stamps the last download date; the instrument
		/// list update brackets the account update and is closed last.
		/// </summary>
		protected OnlineContactResult DownloadPortfolio(OnlineContact aContact, Acct aAcct)
		{
			DocketAppend(OnlineDocketIcon.Progress, Txt.Get("OnlineScript_Portfolio"));
			AcctPortfItem[] vaItems;
			OnlineContactResult nResult = aContact.DownloadPortfolio(aAcct, out vaItems);
			
			if (nResult == OnlineContactResult.SuccessContinue && vaItems != null)
			{
				UpdateModel(delegate(Model aModel)
				{
					m_aModel.Instruments.BeginUpdate();
					aAcct.BeginUpdate();

					aAcct.Portf.ImportDownload(vaItems, AcctPortfItemState.Bank);
					aAcct.LastDownloadDate = DateTime.Now;
			
					aAcct.EndUpdate();
					m_aModel.Instruments.EndUpdate();
				});
			}

			return nResult;
		}

		/// <summary>
		/// Imports portfolio transactions and stamps the last download date, inside one account
		/// update.
		/// </summary>
		protected OnlineContactResult DownloadPortfolioStatement(OnlineContact aContact, Acct aAcct)
		{
			DocketAppend(OnlineDocketIcon.Progress, Txt.Get("OnlineScript_PortfolioStatement"));
			AcctPortfTxn[] vTxns;
			OnlineContactResult nResult = aContact.DownloadPortfolioStatement(aAcct, out vTxns);
			
			if (nResult == OnlineContactResult.SuccessContinue && vTxns != null)
			{
				UpdateModel(delegate(Model aModel)
				{
					aAcct.BeginUpdate();

					aAcct.PortfTxns.ImportDownload(vTxns, true);
					aAcct.LastDownloadDate = DateTime.Now;
			
					aAcct.EndUpdate();
				});
			}

			return nResult;
		}

		/// <summary>
		/// Replaces the account's assets with the downloaded set and stamps the last download date.
		/// </summary>
		protected OnlineContactResult DownloadAssets(OnlineContact aContact, Acct aAcct)
		{
			DocketAppend(OnlineDocketIcon.Progress, Txt.Get("OnlineScript_Assets"));
			AcctAsset[] vAssets;
			OnlineContactResult nResult = aContact.DownloadAssets(aAcct, out vAssets);
			
			if (nResult == OnlineContactResult.SuccessContinue && vAssets != null)
			{
				UpdateModel(delegate(Model aModel)
				{
					aAcct.BeginUpdate();

					aAcct.Assets.Set(vAssets);
					aAcct.LastDownloadDate = DateTime.Now;
			
					aAcct.EndUpdate();
				});
			}

			return nResult;
		}

		/// <summary>
		/// Imports every listed file entry in one file-list update whenever entries came back,
		/// whatever the result code; the result is returned unchanged.
		/// </summary>
		protected OnlineContactResult DownloadFileDirectory(OnlineContact aContact, Acct aAcct)
		{
			DocketAppend(OnlineDocketIcon.Progress, Txt.Get("OnlineScript_Progress_DownloadFileDirectory"));
			AcctFile[] vFiles;
			OnlineContactResult nResult = aContact.DownloadFileDirectory(aAcct, out vFiles);
			if (vFiles?.Length > 0)
			{
				UpdateModel(delegate(Model aModel)
				{
					aAcct.Files.BeginUpdate();

					foreach (AcctFile aFileDownload in vFiles)
					{
						aAcct.Files.ImportDownload(aFileDownload);
					}

					aAcct.Files.EndUpdate();
				});
			}

			return nResult;
		}

		/// <summary>
		/// Works in three phases: fetch files already marked pending or requested, fetch current
		/// files when due, then acknowledge auto-acknowledge files. The returned result is the one
		/// from the last contact call made, or NotSupportedContinue if none was made.
		/// </summary>
		protected OnlineContactResult DownloadFiles(OnlineContact aContact, Acct aAcct, bool fAlwaysRequestCurrent)
		{
			OnlineContactResult nResult = OnlineContactResult.NotSupportedContinue;

			// Direct file requests

			OnlineContactAcctFileSupport nFileSupport = aContact.SupportsFiles(aAcct);

			// Works on a snapshot array, so files added by imports during this loop are not
			// visited in this phase.
			AcctFile[] vFilesRequest = aAcct.Files.GetFiles();
			for (int i = 0; i < vFilesRequest.Length; i++)
			{
				AcctFile aFileRequest = vFilesRequest[i];
				if (aFileRequest.Status == AcctFileStatus.DownloadPending 
					|| aFileRequest.Status == AcctFileStatus.DownloadRequested)
				{
					if (IsAborted) return OnlineContactResult.CancelScript;

					DocketAppend(OnlineDocketIcon.Progress, Txt.Format("OnlineScript_Progress_DownloadFile", aFileRequest.FileTitle));

					AcctFile aFileDownload;
					nResult = aContact.DownloadFile(aFileRequest, out aFileDownload);

					// A failed download, signalled by a null file, marks the request
					// DownloadFailed so the next run skips it.
					UpdateModel(delegate(Model aModel)
					{
						if (aFileDownload != null)
						{
							aFileRequest.ImportDownload(aFileDownload);
						}
						else
						{
							aFileRequest.Status = AcctFileStatus.DownloadFailed;
						}
					});
				}
			}

			if ((nFileSupport & OnlineContactAcctFileSupport.Current) != 0)
			{
				// Current files are requested when forced, or when _RequestStatement finds the
				// schedule due.
				if (fAlwaysRequestCurrent || _RequestStatement(aAcct))
				{
					DocketAppend(OnlineDocketIcon.Progress, Txt.Get("OnlineScript_Progress_DownloadNewFiles"));

					AcctFile[] vFilesDownload;
					nResult = aContact.DownloadFiles(aAcct, out vFilesDownload);
					if (vFilesDownload?.Length > 0)
					{
						UpdateModel(delegate (Model aModel)
						{
							ModelObjectList.ForEach(
								vFilesDownload,
								(aModelObject) =>
								{
									AcctFile aFileDownload = (AcctFile)aModelObject;
									Acct aOwnerAcct = aFileDownload.Acct;
									// Files belonging to an account of another contact are not
									// imported; an error line names each skipped file.
									if (aOwnerAcct.Contact == aContact)
									{
										aOwnerAcct.Files.ImportDownload(aFileDownload);
									}
									else
									{
										DocketAppend(OnlineDocketIcon.Error, Txt.Format("OnlineScript_Progress_IgnoredFile", aFileDownload.FileName));
									}
								});
						});
					}

					if (IsAborted) return OnlineContactResult.CancelScript;
				}
			}

			// Acknowledge

			if (!aAcct.Flags.HasFlag(AcctFlags.DoNotAcknowledgeStatements))
			{ 
				foreach (AcctFile aFile in aAcct.Files)
				{
					// Each file is acknowledged on its own, and success or failure is recorded on
					// the file.
					if (aFile.AutoAcknowledge)
					{
						DocketAppend(OnlineDocketIcon.Progress, Txt.Format("OnlineScript_Progress_AcknowledgeFile", aFile.FileTitle));
						nResult = aContact.AcknowledgeFile(aAcct, aFile);
						UpdateModel(delegate (Model aModel)
							{
								if (nResult == OnlineContactResult.SuccessContinue)
								{
									aFile.AcknowledgeStatus = AcctFileAcknowledgeStatus.IsAcknowledged;
								}
								else
								{
									aFile.AcknowledgeStatus = AcctFileAcknowledgeStatus.FailedAcknowledge;
								}
							});
					}
					// Checked after every file, acknowledged or not, using the latest result, so a
					// disconnecting result from an earlier phase also ends the loop.
					if (nResult.ShallDisconnect()) return nResult;
					if (IsAborted) return OnlineContactResult.CancelScript;
				}
			}

			return nResult;
		}

		/// <summary>
		/// Downloads account details and tax exemptions and copies only the fields the bank
		/// actually filled.
		/// </summary>
		protected OnlineContactResult DownloadAcctInfo(OnlineContact aContact, Acct aAcct)
		{
			DocketAppend(OnlineDocketIcon.Progress, Txt.Get("OnlineScript_AcctInfo"));
			
			Acct aAcctInfo;
			IEnumerable<AcctTaxExemption> vTaxExemptions;
			OnlineContactResult nResult = aContact.DownloadAcctInfo(aAcct, out aAcctInfo, out vTaxExemptions);

			if (nResult == OnlineContactResult.SuccessContinue)
			{
				if (aAcctInfo != null || vTaxExemptions != null)
				{
					UpdateModel(delegate(Model aModel)
					{
						if (aAcctInfo != null)
						{
							aAcct.BeginUpdate();

							// Empty or zero values are treated as not reported: a zero interest
							// rate or a MinValue opening date never overwrites a stored value.
							if (aAcctInfo.ReclassAcctsIBAN != null && aAcctInfo.ReclassAcctsIBAN.Length > 0) 
							{ 
								aAcct.ReclassAcctsIBAN = aAcctInfo.ReclassAcctsIBAN;
							}

							if (aAcctInfo.OpeningDate != DateTime.MinValue) aAcct.OpeningDate = aAcctInfo.OpeningDate;

							if (aAcctInfo.CreditInterestRate != 0m) aAcct.CreditInterestRate = aAcctInfo.CreditInterestRate;
							if (aAcctInfo.DebitInterestRate != 0m) aAcct.DebitInterestRate = aAcctInfo.DebitInterestRate;
							if (aAcctInfo.OverdraftInterestRate != 0m) aAcct.OverdraftInterestRate = aAcctInfo.OverdraftInterestRate;

							aAcct.EndUpdate();
						}

						if (vTaxExemptions != null)
						{
							aAcct.TaxExemptions.ImportDownload(vTaxExemptions);
						}
					});
				}
			}
			return nResult;
		}

		/// <summary>
		/// Imports the downloaded payees into the model-wide payee list, so they are not kept per
		/// account.
		/// </summary>
		protected OnlineContactResult DownloadPayees(OnlineContact aContact, Acct aAcct)
		{
			DocketAppend(OnlineDocketIcon.Progress, Txt.Get("OnlineScript_Payees"));
			Payee[] vPayees;
			OnlineContactResult nResult = aContact.DownloadPayees(aAcct, out vPayees);

			if (nResult == OnlineContactResult.SuccessContinue && vPayees != null && vPayees.Length > 0)
			{
				UpdateModel(delegate (Model aModel)
				{
					Payees aPayees = aAcct.Model.Payees;
					aPayees.BeginUpdate();
					foreach (Payee aPayee in vPayees)
					{
						aPayees.InternalImportPayee(aPayee);
					}
					aPayees.EndUpdate();
				});
			}
			return nResult;
		}

		/// <summary>
		/// On success the account's pay checks and splits are fully replaced, and an empty download
		/// clears both lists.
		/// </summary>
		protected OnlineContactResult DownloadPayChecks(OnlineContact aContact, Acct aAcct)
		{
			DocketAppend(OnlineDocketIcon.Progress, Txt.Get("OnlineScript_PayChecks"));
			List<AcctPayCheck> vPayChecks = new List<AcctPayCheck>();
			List<AcctPayCheckSplit> vPayCheckSplits = new List<AcctPayCheckSplit>();
			OnlineContactResult nResult = aContact.DownloadPayChecks(aAcct, vPayChecks, vPayCheckSplits);

			if (nResult == OnlineContactResult.SuccessContinue)
			{
				UpdateModel(delegate (Model aModel)
				{
					AcctPayChecks aPayChecks = aAcct.PayChecks;
					AcctPayCheckSplits aPayCheckSplits = aAcct.PayCheckSplits;

					aPayChecks.BeginUpdate();
					aPayCheckSplits.BeginUpdate();

					aPayChecks.Clear();
					foreach (AcctPayCheck aPayCheck in vPayChecks)
					{
						aPayChecks.Add(aPayCheck);
					}

					aPayCheckSplits.Clear();
					foreach (AcctPayCheckSplit aPayCheckSplit in vPayCheckSplits)
					{
						aPayCheckSplits.Add(aPayCheckSplit);
					}

					aPayChecks.EndUpdate();
					aPayCheckSplits.EndUpdate();
				});
			}

			return nResult;
		}

		/// <summary>
		/// Fetches payment status reports either per flagged payment or once for the whole account,
		/// depending on what the contact supports; returns NotSupportedContinue otherwise.
		/// </summary>
		protected OnlineContactResult DownloadPaymentStatusReports(OnlineContact aContact, Acct aAcct)
		{
			OnlineContactResult nResult = OnlineContactResult.NotSupportedContinue;

			OnlineContactSupportsDownload nDownloadSupports = aContact.SupportsDownloadPaymentStatusReport(aAcct, null);
			if (nDownloadSupports == OnlineContactSupportsDownload.ForPayment)
			{
				List<AcctPaymt> vPaymts = new List<AcctPaymt>();
				foreach (AcctPaymt aPaymt in aAcct.Paymts)
				{
					// Only payments flagged for a report that also have an order ID are queried;
					// they are collected first, so the loop below does not iterate the live
					// payment list.
					if (aPaymt.PleaseDownloadPaymentStatusReport && !string.IsNullOrEmpty(aPaymt.OrderID))
						vPaymts.Add(aPaymt);
				}

				foreach (AcctPaymt aPaymt in vPaymts)
				{
					nResult = DownloadPaymentStatusReport(aContact, aAcct, aPaymt);
					// Stops at the first result that does not allow continuing, and that result is
					// returned.
					if (!nResult.ShallContinue()) break;
				}
			}
			else if (nDownloadSupports == OnlineContactSupportsDownload.ForAcct)
				nResult = DownloadPaymentStatusReport(aContact, aAcct, null);

			return nResult;
		}

		/// <summary>
		/// The contact calls the delegate once per downloaded report; each report is processed
		/// inside UpdateModel.
		/// </summary>
		protected OnlineContactResult DownloadPaymentStatusReport(OnlineContact aContact, Acct aAcct, AcctPaymt aPaymt)
		{
			return aContact.DownloadPaymentStatusReport(aAcct, aPaymt,
				delegate(OnlineContactDownload aDownload)
				{

					// Stays ErrorContinue when UpdateModel skips the callback, so the contact sees
					// an error for that report.
					OnlineContactResult nResCallback = OnlineContactResult.ErrorContinue;

					UpdateModel(delegate (Model aModel)
					{
						nResCallback = _ProcessPaymentStatusReport(aDownload);
					});

					return nResCallback;
				}
			);
		}

		/// <summary>
		/// Applies one status report to its payment. The message is cast to a status report with a
		/// single original payment information block, which is used to find the payment.
		/// </summary>
		private OnlineContactResult _ProcessPaymentStatusReport(OnlineContactDownload aDownload)
		{
			AcctPaymt aPaymt = aDownload.Paymt;
			Sepa.SepaDocument aDoc = aDownload.Document;

			Sepa.SepaOriginalPaymentInformation aOrigPmtInf =
				((Sepa.SepaPaymentStatusReport)aDoc.Message).OriginalPaymentInformations.Single;

			// Reports fetched per account or contact carry no payment, so it is looked up by the
			// original payment information identification; if none matches, the report is ignored
			// and success is still returned.
			if (aPaymt == null)
			{
				// find paymt by PmtInfID
				string sSingPmtInf = aOrigPmtInf.OriginalPaymentInformationIdentification;
				aPaymt = Model.FindSinglePaymtByPmtInf(sSingPmtInf);
			}

			if (aPaymt != null)
			{
				aPaymt.ProcessPaymentStatusReport(aDoc, aOrigPmtInf);
			}

			return OnlineContactResult.SuccessContinue;
		}

		/// <summary>
		/// Imports the returned protocol entries whenever there are any, whatever the result, and
		/// returns the contact's result.
		/// </summary>
		protected OnlineContactResult DownloadProtocol(OnlineContact aContact)
		{
			DocketAppend(OnlineDocketIcon.Progress, Txt.Get("OnlineScript_Protocol"));
			OutboxOrderProtocolEntry[] vProtocol = null;
			OnlineContactResult nResult = aContact.DownloadProtocol(out vProtocol);

			if (vProtocol != null && vProtocol.Length > 0)
			{
				UpdateModel(delegate (Model aModel)
				{
					m_aModel.Outbox.ImportProtocol(vProtocol);
				});
			}

			return nResult;
		}

		/// <summary>
		/// Collects rates from every provider in turn and imports them in one model update;
		/// providers that return null add nothing.
		/// </summary>
		protected void DownloadExchangeRates(IExchangeRateProvider[] vProviders)
		{
			DocketAppend(OnlineDocketIcon.Heading1, Txt.Get("OnlineScript_Progress_DownloadExchangeRates"));

			List<ExchangeRate> vNewRates = new List<ExchangeRate>();
			foreach (IExchangeRateProvider aProvider in vProviders)
			{
				DocketAppend(OnlineDocketIcon.Heading2, aProvider.Name);
				ExchangeRate[] vRates = aProvider.Download(this, m_aModel);
				if (vRates != null) vNewRates.AddRange(vRates);
			}

			if (vNewRates.Count > 0)
			{
				UpdateModel(delegate(Model aModel)
				{
					m_aModel.ExchangeRates.ImportDownload(vNewRates.ToArray());
				});
			}
		}

		/// <summary>
		/// False without a stock info service; a null account only checks the service, any other
		/// account must be a portfolio.
		/// </summary>
		protected bool CanDownloadStockInfos(Acct aAcct)
		{
			if (m_aModel.GetStockInfoService() == null) return false;
			if (aAcct != null)
			{
				if (aAcct.AcctType != AcctTypes.Portfolio) return false;
			}
			return true;
		}

		/// <summary>
		/// Stops between accounts once the run is aborted.
		/// </summary>
		protected void DownloadAllStockInfos()
		{
			foreach (Acct aAcct in GetAccts(AcctTypes.Portfolio))
			{
				if (IsAborted) break;
				DownloadStockInfos(aAcct);
			}
		}

		/// <summary>
		/// Queries each portfolio item in turn and stops between items once the run is aborted.
		/// </summary>
		protected void DownloadStockInfos(Acct aAcct)
		{
			if (aAcct.AcctType != AcctTypes.Portfolio) return;

			IStockInfoService aService = m_aModel.GetStockInfoService();
			if (aService == null) return;

			DocketAppend(OnlineDocketIcon.Heading1, Txt.Get("OnlineScript_QueryStockInfos"));

			foreach (AcctPortfItem aPortfItem in aAcct.Portf.GetPortfItems())
			{
				if (IsAborted) break;
				DownloadStockInfo(aPortfItem);
			}
		}

		/// <summary>
		/// Queries the item's stock instrument and, when the query succeeds, copies its latest
		/// price and currency onto the portfolio item.
		/// </summary>
		protected void DownloadStockInfo(AcctPortfItem aPortfItem)
		{
			IStockInfoService aService = m_aModel.GetStockInfoService();
			if (aService == null) return;

			StockInstrument aInstr = aPortfItem.GetStockInstrument(true);
			if (aInstr != null)
			{
				StockPrice aOldPrice = aInstr.Prices.GetLatestPrice();
				decimal mOldPrice = aOldPrice != null ? aOldPrice.Price : 0.0m;

				if (aService.QueryInfo(aInstr))
				{
					UpdateModel(delegate (Model aModel)
					{
						aPortfItem.BeginUpdate();
						StockPrice aPrice = aInstr.Prices.GetLatestPrice();
						if (aPrice != null)
						{
							aPortfItem.UpdatePriceCurrent(aPrice.Price, aInstr.PriceCurrencyCode, 
								aPrice.Date, SwiftTime.NullTime);
						}

						// Only offline accounts take the instrument name, so names on bank-fed
						// items are left as they are.
						if (aPortfItem.Acct.IsOfflineAccount)
						{
							aPortfItem.Name = aInstr.Name;
						}
						aPortfItem.EndUpdate();
					});
				}
			}
		}

		/// <summary>
		/// Runs the send/receive steps for one contact's accounts: connect, preload once for all of
		/// them, process each account, then the contact-wide steps, and disconnect.
		/// </summary>
		public void SendReceiveContact(OnlineContact aContact, Acct[] vAccts, OnlineSendReceiveFlags nSendReceiveFlags)
		{
			DateTime tNow = DateTime.Now;
			// Starts at now and is lowered to the earliest statement start date of any account, so
			// the preload covers every account.
			DateTime tFromDate = tNow;

			OnlineSendReceiveFlags nSendRecvFlags = OnlineSendReceiveFlags.None;

			foreach (Acct aAcct in vAccts)
			{
				// The preload gets the union of all accounts' effective flags, while each account
				// is processed later with its own flags.
				nSendRecvFlags |= _GetAcctSendReceiveFlags(aAcct, nSendReceiveFlags);

				if (aAcct.Stmt != null)
				{
					if (aContact.SupportsStatement(aAcct))
					{
						bool fHistoryLost;
						DateTime tAcctFromDate = aAcct.GetDownloadStmtFromDate(aContact.MaxStatementHistory, out fHistoryLost);
						if (tAcctFromDate < tFromDate) tFromDate = tAcctFromDate;
					}
				}
			}

			try
			{
				// A failed connect returns without calling Disconnect.
				if (!Connect(aContact)) return;

				if (!IsAborted)
				{
					OnlineContactResult nSuccess = Preload(aContact, nSendRecvFlags, tFromDate, DateTime.MinValue);
					if (nSuccess == OnlineContactResult.SuccessContinue)
					{
						foreach (Acct aAcct in vAccts)
						{
							if (IsAborted) break;
							
							// Account and parent updates are opened in a model update and closed
							// in the finally block, so they stay balanced even when an account
							// step throws.
							UpdateModel(delegate (Model aModel)
							{
								aAcct.BeginUpdate();
								aAcct.Parent.BeginUpdate();
							});

							try
							{
								nSuccess = _SendReceiveAcct(aContact, aAcct, nSendReceiveFlags);
							}
							finally
							{
								UpdateModel(delegate (Model aModel)
								{
									aAcct.EndUpdate();
									aAcct.Parent.EndUpdate();
								});
							}

							// A result that asks to disconnect ends the account loop; the
							// remaining accounts are not processed.
							if (nSuccess.ShallDisconnect()) break;
						}

						// Contact-wide downloads run only when the last account result allows
						// continuing and the run is not aborted.
						if (nSuccess.ShallContinue() && !IsAborted)
						{
							AfterSendReceiveContact(aContact);
						}
					}
				}

				Disconnect(aContact, false);
			}
			catch (Exception e)
			{
				// Any exception ends this contact with a Fatal line and a log entry, and the
				// contact is disconnected with fAbort set.
				DocketAppend(OnlineDocketIcon.Fatal, e.Message);
				App.Singleton.Logging.Exception(e, "SendReceiveContact");
				Disconnect(aContact, true);
			}
		}

		/// <summary>
		/// Runs the steps that cover the whole contact: a contact-level status report download if
		/// supported, then the protocol download if the contact supports it and the run may
		/// continue.
		/// </summary>
		public void AfterSendReceiveContact(OnlineContact aContact)
		{
			OnlineContactResult nSuccess = OnlineContactResult.NotSupportedContinue;
			DocketAppend(OnlineDocketIcon.Heading2, Txt.Get("OnlineScript_AfterSendReceiveContact"));

			OnlineContactSupportsDownload nDownload = aContact.SupportsDownloadPaymentStatusReport(null, null);
			if (nDownload == OnlineContactSupportsDownload.ForContact)
			{
				nSuccess = DownloadPaymentStatusReport(aContact, null, null);
			}

			if (nSuccess.ShallContinue() && !IsAborted)
			{
				if (aContact.SupportsProtocol)
				{
					nSuccess = DownloadProtocol(aContact);
				}
			}
		}

		/// <summary>
		/// Works out an account's effective flags: the caller's flags, else the account's own, else
		/// the type default, then intersected with what the OEM and the account type support. For
		/// example, None from the caller with an account set to Statements and Balances, on a type
		/// that supports only Statements, yields Statements.
		/// </summary>
		private OnlineSendReceiveFlags _GetAcctSendReceiveFlags(Acct aAcct, OnlineSendReceiveFlags nSendReceiveFlags)
		{
			if (nSendReceiveFlags == OnlineSendReceiveFlags.None) nSendReceiveFlags = aAcct.SendRecvFlags;
			if (nSendReceiveFlags == OnlineSendReceiveFlags.None) nSendReceiveFlags = AcctType.GetDefaultAcctSendRecvFlags(aAcct.AcctType);

			nSendReceiveFlags &= ModelOEM.SupportedSendReceiveFlags & AcctType.GetSupportedAcctSendRecvFlags(aAcct.AcctType);
			return nSendReceiveFlags;
		}

		/// <summary>
		/// Runs each enabled step in the fixed sequence, then the payment status reports. It stamps
		/// the send/receive time only for default runs where every step returned SuccessContinue,
		/// and reports the flags to the shared callback.
		/// </summary>
		private OnlineContactResult _SendReceiveAcct(OnlineContact aContact, Acct aAcct, OnlineSendReceiveFlags nSendReceiveFlags)
		{
			DocketAppend(OnlineDocketIcon.Heading2, aAcct.AcctName);

			OnlineSendReceiveFlags nSendRecvFlags = _GetAcctSendReceiveFlags(aAcct, nSendReceiveFlags);

			OnlineContactResult nSuccess = OnlineContactResult.SuccessContinue;
			// Starts as an error, so direct debit advice runs only if a statement download in this
			// same call succeeded.
			OnlineContactResult nSuccessStatements = OnlineContactResult.ErrorContinue;
			// Any step ending other than SuccessContinue clears it, including
			// NotSupportedContinue, and so does an abort.
			bool fAnySuccessfulOperation = true;
			foreach (OnlineSendReceiveFlags nFlag in g_vnScriptSequence)
			{
				if (nSendRecvFlags.HasFlag(nFlag))
				{
					if (IsAborted)
					{
						nSuccess = OnlineContactResult.CancelScript;
						fAnySuccessfulOperation = false;
						break;
					}

					switch (nFlag)
					{
					case OnlineSendReceiveFlags.Statements:
						nSuccessStatements = nSuccess = _SendReceiveStatements(aContact, aAcct);
						break;
					case OnlineSendReceiveFlags.DirectDebitAdvice:
						if (nSuccessStatements == OnlineContactResult.SuccessContinue)
						{
							nSuccess = _SendReceiveDirectDebitAdvice(aContact, aAcct);
						}
						break;
					case OnlineSendReceiveFlags.Portfolio:
						nSuccess = _SendReceivePortfolio(aContact, aAcct);
						// A successful portfolio download removes the Portfolio flag, which
						// changes the Files test below and the flags passed to the callback.
						if (nSuccess == OnlineContactResult.SuccessContinue)
						{
							nSendRecvFlags &= ~OnlineSendReceiveFlags.Portfolio;
						}
						break;
					case OnlineSendReceiveFlags.PortfolioStatement:
						nSuccess = _SendReceivePortfolioStatement(aContact, aAcct);
						break;
					case OnlineSendReceiveFlags.Balances:
						nSuccess = _SendReceiveBalances(aContact, aAcct);
						break;
					case OnlineSendReceiveFlags.StandingOrders:
						nSuccess = _SendReceiveStandingOrders(aContact, aAcct);
						break;
					case OnlineSendReceiveFlags.PostdatedRemitts:
						nSuccess = _SendReceivePostdatedRemitts(aContact, aAcct);
						break;
					case OnlineSendReceiveFlags.Assets:
						nSuccess = _SendReceiveAssets(aContact, aAcct);
						break;
					case OnlineSendReceiveFlags.Files:
						// Current files are always requested when Files is the only remaining
						// flag, otherwise only when the schedule says so.
						nSuccess = _SendReceiveFiles(aContact, aAcct, nSendRecvFlags == OnlineSendReceiveFlags.Files);
						break;
					case OnlineSendReceiveFlags.AcctInfo:
						nSuccess = _SendReceiveAcctInfo(aContact, aAcct);
						break;
					case OnlineSendReceiveFlags.Payees:
						nSuccess = _SendReceivePayees(aContact, aAcct);
						break;
					case OnlineSendReceiveFlags.PayChecks:
						nSuccess = _SendReceivePayChecks(aContact, aAcct);
						break;
					}

					fAnySuccessfulOperation = fAnySuccessfulOperation && nSuccess == OnlineContactResult.SuccessContinue;

					if (nSuccess.ShallDisconnect()) break;
				}
			}

			// Status reports are fetched unless a step asked to disconnect or the run was aborted,
			// and their result replaces the step result.
			if (!nSuccess.ShallDisconnect() && !IsAborted)
			{ 
				nSuccess = DownloadPaymentStatusReports(aContact, aAcct);
			}

			// Only runs started without explicit flags count as a full send/receive and update the
			// timestamp.
			if (fAnySuccessfulOperation && nSendReceiveFlags == OnlineSendReceiveFlags.None) UpdateSendRecvDateTime(aAcct);

			// The callback gets the flags left after processing, so it is skipped when none
			// remain.
			if (nSendRecvFlags != OnlineSendReceiveFlags.None)
				g_vCallbacks.AfterSendReceiveAcct(this, aAcct, nSendRecvFlags);

			return nSuccess;
		}

		protected void UpdateSendRecvDateTime(Acct aAcct)
		{ 
			UpdateModel(delegate (Model aModel)
			{
				aAcct.SendRecvDateTime = DateTime.Now;
			});
		}

		/// <summary>
		/// Disclosures are only collected here; GetDisclosures returns a copy of the list.
		/// </summary>
		protected virtual void AddDisclosure(ModelDisclosure aDisclosure)
		{
			m_vDisclosures.Add(aDisclosure);
		}

		/// <summary>
		/// Returns the accounts from GetRundrufAccts whose contact is the given one, in that order.
		/// </summary>
		protected Acct[] GetContactAccts(OnlineContact aContact)
		{
			List<Acct> vAccts = new List<Acct>();

			foreach (Acct aAcct in m_aModel.GetRundrufAccts())
			{
				if (aAcct.Contact == aContact)
					vAccts.Add(aAcct);
			}

			return vAccts.ToArray();
		}

		protected Acct[] GetAccts(AcctTypes nAcctTypes)
		{
			return m_aModel.Accts.GetAccts(nAcctTypes, true, true, AcctFlags.Hide);
		}

		internal void UpdateOrderState(OutboxOrder aOrder, OutboxOrderState nState)
		{
			UpdateModel(delegate (Model aModel)
			{
				aOrder.SetState(nState);
			});
		}

		/// <summary>
		/// Raises the event on the calling thread, which is the script thread when called from
		/// _ScriptThread.
		/// </summary>
		public virtual void OnScriptFinished(EventArgs e)
		{
			if (ScriptFinished != null) ScriptFinished(this, e);
		}

		/// <summary>
		/// Thread body: frames Run with a header and a summary, captures Trace output, saves the
		/// trace and decides between the Finished and Aborted states.
		/// </summary>
		private void _ScriptThread()
		{
			bool fAbort = false;

			Thread.Sleep(100);

			// In modal mode the model update opened here is closed in the finally block, so the
			// two calls stay paired whatever Run does.
			if (Modal)
			{
				m_aModel.RunOnModelThread((_) => 
					{ 
					m_aModel.BeginUpdate(); 
					}, 
					null);
			}

			DateTime tStartAt = DateTime.Now;
			App aApp = App.Singleton;
			DocketAppend(OnlineDocketIcon.Heading1, this.Title);
			DocketAppend(OnlineDocketIcon.None, aApp.AppInfo + ", " + aApp.PlatformName + " " + aApp.PlatformVersion 
				+ ", " + tStartAt.ToShortDateString() + " " + tStartAt.ToLongTimeString());

			try
			{
				// output trace

				m_aTraceListener = new OnlineScriptTraceListener(this);
				// Registered in the global Trace.Listeners collection, so trace output from any
				// thread lands in this script's trace until it is removed below.
				Trace.Listeners.Add(m_aTraceListener);

				// run script
				Run();

				m_fFinishingThread = true;
			}
			catch (OperationCanceledException)
			{
				// A cancellation exception counts as an abort: the docket is not finished and the
				// state becomes Aborted.
				m_fFinishingThread = true;
				fAbort = true;
			}
			catch (ThreadAbortException)
			{
				// A thread abort also trips the token, so IsAborted reads true during the cleanup
				// below.
				m_aCancellationTokenSource.Cancel();
				m_fFinishingThread = true;
				fAbort = true;
			}
			catch (Exception e)
			{
				// Other exceptions are recorded as Fatal and trip the token, but fAbort stays
				// false, so the docket is still finished and shows the fatal result.
				DocketAppend(OnlineDocketIcon.Fatal, e.Message);
				App.Singleton.Logging.Exception(e, "_ScriptThread");

				m_aCancellationTokenSource.Cancel();
				m_fFinishingThread = true;
			}
			finally
			{
				DateTime tFinishAt = DateTime.Now;
				TimeSpan tElapsed = tFinishAt - tStartAt;
				DocketAppend(OnlineDocketIcon.Heading1, Txt.Get("OnlineScript_FinishedHeader"));
				DocketAppend(m_nWorstDocketIcon, GetWorstIconText(m_nWorstDocketIcon));
				// Elapsed time is split into whole minutes and the seconds part: 125 seconds gives
				// 2 and 5.
				DocketAppend(OnlineDocketIcon.None, Txt.Format("OnlineScript_FinishedTime", 
					tFinishAt.ToShortDateString() + " " + tFinishAt.ToLongTimeString(), (int)tElapsed.TotalMinutes, tElapsed.Seconds));
				DocketAppend(OnlineDocketIcon.None, Txt.Get("OnlineScript_Finished"));

				// Flushed and removed before the trace is saved, so trace output after this point
				// is no longer captured.
				if (m_aTraceListener != null)
				{
					m_aTraceListener.Flush();
					Trace.Listeners.Remove(m_aTraceListener);
					m_aTraceListener = null;
				}

				// The trace is saved after the summary lines, so the summary is part of the stored
				// trace.
				m_aSavedTrace = SaveTrace(Title, m_sTrace.ToString());

				if (Modal)
				{
					m_aModel.RunOnModelThread((_) => 
						{ 
						m_aModel.EndUpdate(); 
						}, 
						null);
				}

				if (!fAbort)
				{
					this.DocketState = OnlineDocketState.Finished;
					if (m_aDocket != null)
					{
						// The docket closes by itself only when auto-close is enabled and nothing
						// worse than Info was logged.
						bool fClose = fAbort || (LocalSettings.AutoCloseDocket && m_nWorstDocketIcon <= OnlineDocketIcon.Info);
						m_aModel.RunOnModelThread((_) =>
							{
								_PlaySound(GetWorstIconSound(m_nWorstDocketIcon));
								m_aDocket.Finish(fClose);
							},
							null);
					}
				}
				else
				{
					this.DocketState = OnlineDocketState.Aborted;
				}

				// Disposed and set to null last, so IsAborted reads true and later CancelScript or
				// AbortScript calls do nothing.
				m_aCancellationTokenSource.Dispose();
				m_aCancellationTokenSource = null;

				OnScriptFinished(EventArgs.Empty);
			}
		}

		/// <summary>
		/// No sound for unattended models or when sounds are disabled, and nothing when there is no
		/// docket.
		/// </summary>
		private void _PlaySound(OnlineDocketSound nSound)
		{
			if (m_aModel.Unattended || LocalSettings.SoundDisabled) return;

			m_aDocket?.PlaySound(nSound);
		}

		/// <summary>
		/// Forwards Trace output into the owning script's trace buffer; Write adds no line break
		/// and WriteLine adds CRLF.
		/// </summary>
		private class OnlineScriptTraceListener : TraceListener
		{
			private OnlineScript m_aScript;

			public OnlineScriptTraceListener(OnlineScript aScript)
			{
				m_aScript = aScript;
			}

			public override void Write(string sMessage)
			{
				m_aScript.m_sTrace.Append(sMessage);
			}

			public override void WriteLine(string sMessage)
			{
				m_aScript.m_sTrace.Append(sMessage + Model.CRLF);
			}
		}

		/// <summary>
		/// Decides from the statement schedule whether new statement files are due. It returns true
		/// when there is no schedule or no earlier statement file, and false while today is on or
		/// before the next bill date.
		/// </summary>
		private bool _RequestStatement(Acct aAcct)
		{
			AcctFlags nScheduleFlag = aAcct.Flags & AcctFlags.StatementScheduleMask;
			if (nScheduleFlag != AcctFlags.None)
			{
				AcctFile aFileMostRecent = aAcct.Files.FindMostRecentStmt();
				if (aFileMostRecent != null)
				{
					DateTime tFilePeriodEndDate = aFileMostRecent.SortByDate;
					DateTime tNextBillDate;
					switch (nScheduleFlag)
					{
					case AcctFlags.StatementScheduleWeekly:
						// Moves to the end of the week: a Wednesday period end (DayOfWeek 3) adds
						// 4 days to reach Sunday, and a Sunday end adds 7.
						tNextBillDate = tFilePeriodEndDate.Date.AddDays(7 - (int)tFilePeriodEndDate.DayOfWeek);
						break;
					case AcctFlags.StatementScheduleMonthly:
						tNextBillDate = tFilePeriodEndDate.AddDays(1);
						// Takes the last day of the month after the period end: a period ending on
						// a month's last day gives the last day of the next month.
						tNextBillDate = new DateTime(tNextBillDate.Year, tNextBillDate.Month, DateTime.DaysInMonth(tNextBillDate.Year, tNextBillDate.Month));
						break;
					default:
						// Any other schedule treats the day after the period end as the next bill
						// date.
						tNextBillDate = tFilePeriodEndDate.AddDays(1);
						break;
					}

					if (nScheduleFlag != AcctFlags.None && DateTime.Today <= tNextBillDate)
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Replaces pay checks for every account that owns one of the given checks. Each account's
		/// lists are opened and cleared on first sight, splits are added to the account of their
		/// parent list, and all opened lists are closed at the end.
		/// </summary>
		private void _ImportPayChecks(IList<AcctPayCheck> vPayChecks, IList<AcctPayCheckSplit> vPayCheckSplits)
		{
			HashSet<Acct> vImported = new HashSet<Acct>();
			
			foreach (AcctPayCheck aPaycheck in vPayChecks)
			{
				Acct aAcct = aPaycheck.Acct;
				if (vImported.Add(aAcct))
				{
					aAcct.PayChecks.BeginUpdate();
					aAcct.PayChecks.Clear();

					aAcct.PayCheckSplits.BeginUpdate();
					aAcct.PayCheckSplits.Clear();
				}
				aAcct.PayChecks.Add(aPaycheck);
			}

			foreach (AcctPayCheckSplit aPaycheckSplit in vPayCheckSplits)
			{
				Acct aAcct = ((AcctPayCheckSplits)aPaycheckSplit.Parent).Acct;
				aAcct.PayCheckSplits.Add(aPaycheckSplit);
			}

			foreach (Acct aAcct in vImported)
			{
				aAcct.PayChecks.EndUpdate();
				aAcct.PayCheckSplits.EndUpdate();
			}

		}

		#region OnlineScript Factory Methods

		/// <summary>
		/// Downloads statements from the date the account computes within the contact's history
		/// limit; returns NotSupportedContinue when the account has no statement or the contact
		/// does not support it.
		/// </summary>
		private OnlineContactResult _SendReceiveStatements(OnlineContact aContact, Acct aAcct)
		{
			if (aAcct.Stmt != null && aContact.SupportsStatement(aAcct))
			{ 
				bool fHistoryLost;
				DateTime tFromDate = aAcct.GetDownloadStmtFromDate(
					aContact.MaxStatementHistory, out fHistoryLost);
				// The account reports when the history limit cuts off part of the gap; an Info
				// line tells the user, and the download continues from the reduced date.
				if (fHistoryLost)
				{ 
					DocketAppend(OnlineDocketIcon.Info, Txt.Get("OnlineScript_LostStmt"));
				}
				return DownloadStatement(aContact, aAcct, tFromDate);
			}

			return OnlineContactResult.NotSupportedContinue;
		}

		private OnlineContactResult _SendReceiveDirectDebitAdvice(OnlineContact aContact, Acct aAcct)
		{
			if (aAcct.AcctType == AcctTypes.Bank && aContact.SupportsDirectDebitAdvice(aAcct))
			{
				return DownloadDirectDebitAdvice(aContact, aAcct);
			}
			return OnlineContactResult.NotSupportedContinue;
		}

		private OnlineContactResult _SendReceivePortfolio(OnlineContact aContact, Acct aAcct)
		{
			if (aAcct.Portf != null && aContact.SupportsPortfolio(aAcct))
			{
				return DownloadPortfolio(aContact, aAcct);
			}
			return OnlineContactResult.NotSupportedContinue;
		}

		private OnlineContactResult _SendReceivePortfolioStatement(OnlineContact aContact, Acct aAcct)
		{
			if (aAcct.PortfTxns != null && aContact.SupportsPortfolioStatement(aAcct))
			{
				return DownloadPortfolioStatement(aContact, aAcct);
			}
			return OnlineContactResult.NotSupportedContinue;
		}

		private OnlineContactResult _SendReceiveBalances(OnlineContact aContact, Acct aAcct)
		{
			if (aContact.SupportsBalance(aAcct))
			{
				return DownloadBalance(aContact, aAcct);
			}
			return OnlineContactResult.NotSupportedContinue;
		}

		private OnlineContactResult _SendReceiveStandingOrders(OnlineContact aContact, Acct aAcct)
		{
			if (aAcct.Stos != null && aContact.SupportsStandingOrders(aAcct))
			{
				return DownloadStandingOrders(aContact, aAcct);
			}

			return OnlineContactResult.NotSupportedContinue;
		}

		private OnlineContactResult _SendReceivePostdatedRemitts(OnlineContact aContact, Acct aAcct)
		{
			if (aAcct.Paymts != null && aContact.SupportsPostdatedRemitts(aAcct))
			{
				return DownloadPostdatedRemitts(aContact, aAcct);
			}

			return OnlineContactResult.NotSupportedContinue;
		}

		private OnlineContactResult _SendReceiveAssets(OnlineContact aContact, Acct aAcct)
		{
			if (aAcct.Assets != null && aContact.SupportsAssets(aAcct))
			{
				return DownloadAssets(aContact, aAcct);
			}

			return OnlineContactResult.NotSupportedContinue;
		}

		/// <summary>
		/// Downloads the file directory first if supported, then files if the contact supports any
		/// file feature; an abort after the directory download turns the result into CancelScript.
		/// </summary>
		private OnlineContactResult _SendReceiveFiles(OnlineContact aContact, Acct aAcct, bool fRequestCurrent)
		{
			OnlineContactResult nResult = OnlineContactResult.NotSupportedContinue;
			if (aAcct.Files != null)
			{
				OnlineContactAcctFileSupport nFilesSupport = aContact.SupportsFiles(aAcct);
				if (nFilesSupport.HasFlag(OnlineContactAcctFileSupport.Directory))
				{
					nResult = DownloadFileDirectory(aContact, aAcct);
					if (IsAborted) nResult = OnlineContactResult.CancelScript;
				}

				// Files are skipped when the directory step returned a result that does not allow
				// continuing.
				if (nResult.ShallContinue())
				{
					if (nFilesSupport != OnlineContactAcctFileSupport.None)
					{
						nResult = DownloadFiles(aContact, aAcct, fRequestCurrent);
					}
				}
			}
			return nResult;
		}

		private OnlineContactResult _SendReceiveAcctInfo(OnlineContact aContact, Acct aAcct)
		{
			if (aContact.SupportsAcctInfo(aAcct))
			{
				return DownloadAcctInfo(aContact, aAcct);
			}

			return OnlineContactResult.NotSupportedContinue;
		}

		private OnlineContactResult _SendReceivePayees(OnlineContact aContact, Acct aAcct)
		{
			if (aAcct.Model.Payees != null && aContact.SupportsPayees(aAcct))
			{
				return DownloadPayees(aContact, aAcct);
			}

			return OnlineContactResult.NotSupportedContinue;
		}


		private OnlineContactResult _SendReceivePayChecks(OnlineContact aContact, Acct aAcct)
		{
			if (aAcct.PayChecks != null && aContact.SupportsPayChecks(aAcct))
			{
				return DownloadPayChecks(aContact, aAcct);
			}

			return OnlineContactResult.NotSupportedContinue;
		}

		/// <summary>
		/// Fixed order of the per-account steps; Statements must come before DirectDebitAdvice, and
		/// Portfolio before Files, because later steps depend on what earlier ones left.
		/// </summary>
		static OnlineSendReceiveFlags[] g_vnScriptSequence = {
			OnlineSendReceiveFlags.Statements, 
			OnlineSendReceiveFlags.DirectDebitAdvice,
			OnlineSendReceiveFlags.Portfolio,
			OnlineSendReceiveFlags.PortfolioStatement,
			OnlineSendReceiveFlags.Balances,
			OnlineSendReceiveFlags.StandingOrders,
			OnlineSendReceiveFlags.PostdatedRemitts,
			OnlineSendReceiveFlags.Assets,
			OnlineSendReceiveFlags.Files, 
			OnlineSendReceiveFlags.AcctInfo, 
			OnlineSendReceiveFlags.Payees, 
			OnlineSendReceiveFlags.PayChecks
		};

		/// <summary>
		/// Returns null when GetRundrufAccts yields no accounts, so callers must check before
		/// running.
		/// </summary>
		public static OnlineScript CreateSendReceiveAllScript(Model aModel, OnlineSendReceiveFlags nFlags = OnlineSendReceiveFlags.None)
		{
			Acct[] vAccts;
			vAccts = aModel.GetRundrufAccts();
			if (vAccts == null || vAccts.Length == 0) return null;

			// The last argument is true only when no flags were given.
			return new OnlineSendReceiveScript(aModel, vAccts, nFlags, nFlags == OnlineSendReceiveFlags.None);
		}

		public static OnlineScript CreateSendReceiveAcctScript(Model aModel, Acct aAcct, OnlineSendReceiveFlags nFlags = OnlineSendReceiveFlags.None)
		{
			return new OnlineSendReceiveScript(aModel, aAcct, nFlags);
		}

		public static OnlineScript CreateSendReceiveAcctsScript(Model aModel, Acct[] vAccts, OnlineSendReceiveFlags nFlags = OnlineSendReceiveFlags.None)
		{
			return new OnlineSendReceiveScript(aModel, vAccts, nFlags, false);
		}

		public static OnlineScript CreateReplenishScript(Model aModel, Acct[] vAccts, DateTime tFromDate, DateTime tToDate)
		{
			return new OnlineReplenishScript(aModel, vAccts, tFromDate, tToDate);
		}

		public static OnlineScript CreateSendOrderScript(Model aModel, OutboxOrder aOrder)
		{
			return new OnlineSendOrdersScript(aModel, aOrder);
		}

		public static OnlineScript CreateSendOrdersScript(Model aModel, OutboxOrder[] vOrders)
		{
			return new OnlineSendOrdersScript(aModel, vOrders);
		}

		/// <summary>
		/// Takes a snapshot of the active outbox orders when the script is created, not when it
		/// runs.
		/// </summary>
		public static OnlineScript CreateSendOutboxScript(Model aModel)
		{
			OutboxOrder[] vOrders = aModel.Outbox.GetActiveOrders();
			return new OnlineSendOrdersScript(aModel, vOrders);
		}

		public static OnlineScript CreateExchangeRatesScript(Model aModel)
		{
			return new OnlineExchangeRatesScript(aModel);
		}

		public static OnlineScript CreateStockInfosScript(Model aModel, Acct[] vAccts)
		{
			return new OnlineStockInfosScript(aModel, vAccts);
		}

		public static OnlineScript CreateStockInfosScript(Model aModel, AcctPortfItem aPortfItem)
		{
			return new OnlineStockInfosScript(aModel, aPortfItem);
		}

		public static OnlineScript CreateInitializeScript(Model aModel, OnlineContact aContact)
		{
			return new OnlineInitializeScript(aModel, aContact);
		}

		/// <summary>
		/// Wraps the single contact in an array so both overloads build the same script type.
		/// </summary>
		public static OnlineScript CreateSynchroniseScript(Model aModel, OnlineContact aContact, bool fRefreshAccts, IList<Acct> vAccts = null)
		{
			return new OnlineSynchroniseScript(aModel, new OnlineContact[] {aContact}, vAccts, fRefreshAccts);
		}

		public static OnlineScript CreateSynchroniseScript(Model aModel, OnlineContact[] vContacts, bool fRefreshAccts, IList<Acct> vAccts = null)
		{
			return new OnlineSynchroniseScript(aModel, vContacts, vAccts, fRefreshAccts);
		}

		public static OnlineScript CreateChangePinScript(Model aModel, OnlineContactFinTS aContact)
		{
			return new OnlineChangePinScript(aModel, aContact);
		}

		public static OnlineScript CreateTanGeneratorSyncScript(Model aModel, OnlineContactFinTS aContact)
		{
			return new OnlineTanGeneratorSyncScript(aModel, aContact);
		}

		public static OnlineScript CreateKeyManagementScript(Model aModel, OnlineContact aContact, OnlineKeyManagementAction nAction)
		{
			return new OnlineKeyManagementScript(aModel, aContact, nAction);
		}

		public static OnlineScript CreateTestScript(Model aModel)
		{
			return new OnlineTestScript(aModel);
		}
		#endregion
	}
}
