/*
 * Drives a FinTS banking session for one contact: it authenticates, opens a dialog (Synchronize,
 * LogOn), sends orders with or without TAN steps (SendOrder, SendTan), and closes the dialog
 * (LogOff, Dispose). Public calls first check that the contact still exists, since Dispose sets it
 * to null. Most calls also need an open dialog, which LogOn keeps only when it succeeds. Every
 * bank response passes through _AppendMessageResponse, which adds the dialog's trace text to Trace
 * and selected status codes to the Docket as lines of the form source;code;"message". The TAN
 * info, challenge and TAN media list carry state from one call to the next, and WriteXml/ReadXml
 * store either the dialog or the contact, plus the TAN info.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Xml;

using Galvira.Sepa;
using Galvira.Swift;

// ****************************************************************************

namespace Galvira.FinTS
{
// ============================================================================
// FinService
// ============================================================================

public class FinService : FinPersist, IDisposable
{
	/// <summary>
	/// Starts with no open dialog; Synchronize or LogOn creates one later.
	/// </summary>
	public FinService(FinContact aContact)
		: this(aContact /* first */, null /* second */)
		{}

	/// <summary>
	/// Adopts an existing dialog together with its contact, so orders can be sent without logging
	/// on again; aDialog must not be null, because its Contact is read before the body runs.
	/// </summary>
	public FinService(FinDialog aDialog)
		: this(aDialog.Contact /* first */, aDialog /* second */)
		{}

// --------------------------------------

StringBuilder m_sbDocket = new StringBuilder(20000);

/// <summary>
/// Shared by both public constructors: the contact is required, the dialog is optional, and when a
/// dialog is given its IDs are copied at once.
/// </summary>
FinService(FinContact aContact, FinDialog aDialog) 
	{
	if (aContact == null)
		throw new ArgumentNullException("aContact", "FinService.ctor");

	m_aContact = aContact;
	m_aDialog = aDialog;

	if (aDialog != null)
		{
		m_sDialogID = m_aDialog.DialogID;
		m_sCustID = m_aDialog.CustID;
		}
	}

// --------------------------------------

public FinService() : base() 
	{}

/// <summary>
/// m_aContact is cleared only after _DisposeDialog, which still needs it to call Release;
/// afterwards every method that checks the contact throws ObjectDisposedException.
/// </summary>
public void Dispose()
	{
	// Very important to release the FinDialog.

	_DisposeDialog();
	m_aContact = null;
	}

// --------------------------------------

FinContact m_aContact;
/// <summary>
/// Null whenever no session is open; Synchronize and LogOn throw InvalidOperationException if it is
/// already set.
/// </summary>
FinDialog  m_aDialog;

/// <summary>
/// Copies taken from the dialog after each _InitDialog; they are not cleared when the dialog is
/// disposed, so they keep the last session's values.
/// </summary>
string     m_sDialogID     = null;
string     m_sCustID       = null;

/// <summary>
/// TAN info from the most recent TAN step; SendTan reuses it to build the step-2 TAN in process 2,
/// and WriteXml persists it.
/// </summary>
FinTanInfo           m_aTanInfo    = null;
/// <summary>
/// Non-null only after a TAN step in which the bank returned a challenge; this is what turns a
/// result into NeedTan.
/// </summary>
FinChallengeInfo     m_aChallengeInfo  = null;
/// <summary>
/// Fetched at most once by ChooseTanMedia and then reused for later orders; ReadXml resets it to
/// null.
/// </summary>
FinTanMedia [] m_vTanMedias  = null;
FinMessage           m_aLastMessage   = null;

/// <summary>
/// Collects dialog trace text and every docket line; it starts as null, and string concatenation
/// treats null as empty.
/// </summary>
string               m_sTrace = null;

// ----------------------------------------------------------------------------
// Properties:

public FinContact Contact  {get {return m_aContact;}}
public FinDialog  Dialog   {get {return m_aDialog;}}

// ----------------------------------------------------------------------------

public string DialogID  {get {return m_sDialogID;}}
public string CustID    {get {return m_sCustID;}}

// ----------------------------------------------------------------------------
// Miscellaneous Utilitiy Methods:

public FinAcct GetAcct
	(
	string sAcctBankCode, 
	string sAcctNo, 
	string sAcctCurrency)
	{
	// Each argument may be null. When given, the bank code must be exactly 8 digits, the account
	// number 1 to 30 characters, and the currency 3 characters that pass FinUtil.IsUpperAscii.
	if (sAcctBankCode != null)
		{
		if (sAcctBankCode.Length != 8 || ! FinUtil.IsDigits(sAcctBankCode))
			throw new ArgumentException("FinService.GetAcct", "sAcctBankCode");
		}

	if (sAcctNo != null)
		{
		if (sAcctNo == "" || sAcctNo.Length > 30)
			throw new ArgumentException("FinService.GetAcct", "sAcctNo");
		}

	if (sAcctCurrency != null)
		{
		if (sAcctCurrency.Length != 3 || ! FinUtil.IsUpperAscii(sAcctCurrency))
			throw new ArgumentException("FinService.GetAcct", "sAcctCurrency");
		}

	// ------------------------------------

	FinAcctInfo fai = null;
	FinAcct acct = null;

	// The UPD is searched only for Giro accounts and only when an account number is given; a null
	// bank code or currency is passed on to FindAccount as it is.
	if (m_aContact.UPD != null && sAcctNo != null)
		{
		fai = m_aContact.UPD.FindAccount(
			sAcctBankCode, 
			sAcctNo, 
			sAcctCurrency, 
			FinAcctTypeClass.Giro);
		}

	// If the UPD has no match, a new account is built only when all three values are present,
	// using the contact's country code. For example, "1234" with a null bank code and no UPD entry
	// returns null.
	if (fai == null)
		{
		if (sAcctNo != null && sAcctBankCode != null && sAcctCurrency != null)
			{
			acct = new FinAcct(sAcctNo, m_aContact.CountryCode, sAcctBankCode);
			acct.Currency = sAcctCurrency;
			}
		}
	else
		acct = fai.Acct;

	// ------------------------------------

	return acct;
	}

// --------

public FinAcct GetAcct(string sIBAN, string sAcctCurrency)
	{
	// Only German IBANs are accepted; the bank code and account number taken from the IBAN go
	// through the same checks and UPD lookup as the overload above.
	if (! SepaGermanIBAN.IsValid(sIBAN))
		throw new ArgumentException("FinService.GetAcct", "sIBAN");

	string sAcctBankCode = SepaGermanIBAN.GetBankCode(sIBAN);
	string sAcctNo = SepaGermanIBAN.GetAcctNo(sIBAN);

	return GetAcct(sAcctBankCode, sAcctNo, sAcctCurrency);
	}

// ----------------------------------------------------------------------------
// Docket is for diasplay in UI, Trace is for logging:

public string Docket 
	{
	get {return m_sbDocket.ToString();}
	}

public void ClearDocket()
	{
	// Setting Length to 0 empties the builder but keeps its capacity.
	m_sbDocket.Length = 0;
	}

public string Trace
	{
	get {return m_sTrace;}
	}

/// <summary>
/// Also clears the dialog's pending trace, so that text is not appended again by the next
/// _AppendMessageResponse.
/// </summary>
public void ClearTrace()
	{
	m_sTrace = null;

	if (m_aDialog != null)
		m_aDialog.ClearTrace();
	}
	
// ----------------------------------------------------------------------------
// Synchronize and LogOn

public bool IsSynchronized {get {return m_aContact.IsSynchronised;}}

// --------------------------------------

public bool Synchronize(string sPIN)
	{
	// Opens a dialog only for the synchronisation steps and then always disposes it, so no dialog
	// stays open afterwards whatever the result.
	if (m_aContact == null)
		throw new ObjectDisposedException("FinService");

	if (sPIN == null)
		throw new ArgumentNullException("FinService.LogOn");

	if (m_aDialog != null)
		throw new InvalidOperationException("FinService.Synchronize");

	// ------------------------------------

	m_aDialog = _CreateDialog(sPIN);

	if (m_aDialog == null)
		return false;

	bool fSuccess = false;

	try
		{
		//--- See if we need a new Id from the bank to use:-

		m_aContact.ResetCustSysID();

		//--- Open Dialog:-

		fSuccess = _BeginDialog(sPIN, null);

		//--- Close Dialog

		_TermDialog();
		}

	catch (Exception ex)
		{
		// Any exception is written to the Docket under IKSYN with its message, and the dialog is
		// still disposed below.
		_AppendDocket("IKSYN", 9000, ex.Message);
		fSuccess = false;
		}

	_DisposeDialog();

	return fSuccess;
	}

// --------------------------------------

public bool LogOn(string sPIN, string sCustID)
	{
	// Unlike Synchronize, a successful LogOn leaves the dialog open so that orders can be sent; a
	// failed one disposes it, which lets LogOn be called again.
	if (m_aContact == null)
		throw new ObjectDisposedException("FinService");

	if (sPIN == null)
		throw new ArgumentNullException("FinService.LogOn");

	if (m_aDialog != null)
		throw new InvalidOperationException("FinService.LogOn");

	// ------------------------------------

	m_aDialog = _CreateDialog(sPIN);

	if (m_aDialog == null)
		return false;

	bool fSuccess = false;

	try
		{
		fSuccess = _BeginDialog(sPIN, sCustID);
		}

	catch (Exception ex)
		{
		// An exception counts as failure, so it also leads to the dialog being disposed.
		_AppendDocket("IKINI", 9000, ex.Message);
		fSuccess = false;
		}

	if (! fSuccess)
		_DisposeDialog();

	return fSuccess;
	}

// --------------------------------------

public void LogOff()
	{
	// Does nothing when no dialog is open. Errors while closing are swallowed so that the dialog
	// is always disposed and the contact released.
	if (m_aContact == null)
		throw new ObjectDisposedException("FinService");

	if (m_aDialog == null)
		return;

	try
		{
		_TermDialog();
		}
		
	catch
		{
		}

	_DisposeDialog();

	return;
	}

// --------------------------------------

public bool Online 
	{
	get
		{
		if (m_aDialog == null)
			return false;

		// True only while a dialog exists and reports the Online state.
		return FinDialogState.Online == m_aDialog.State;
		}
	}

// ----------------------------------------------------------------------------

public FinTanProcessParameters TanProcess  
   {
	get
		{
		// Null when no dialog is open; callers such as SendOrder read this to decide between TAN
		// and plain sending.
		if (m_aDialog == null)
			return null;

		return m_aDialog.TanProcess;
		}
	}

// ----------------------------------------------------------------------------

public FinChallengeInfo ChallengeInfo {get {return m_aChallengeInfo;}}
public FinTanMedia [] TanMedias {get {return m_vTanMedias;}}
public FinMessage LastMessage {get {return m_aLastMessage;}}

// --------------------------------------

public bool IsSupported(FinOrderBuilder aBuilder, FinAcct aOrderAcct)
	{
	// The builder must have been made for this same contact. If the account came from the UPD, the
	// per-account permission for the builder's segment type decides; otherwise the builder's own
	// support flag is enough.
	if (aBuilder == null) throw new ArgumentNullException();

	if (m_aContact == null)
		throw new ObjectDisposedException("FinService");

	if (m_aContact != aBuilder.Contact)
		throw new InvalidOperationException("FinService.IsSupported");

	// --------

	if (! aBuilder.IsSupported)
		return false;

	// --------

	if (aOrderAcct != null)
		{
		FinAcctInfo aAcctInfo = aOrderAcct.FromUPD;

		if (aAcctInfo != null)
			return aAcctInfo.IsAllowed(aBuilder.OrderSegmentType);
		}

	return true;
	}

// --------------------------------------

public FinServiceResult ChooseTanMedia()
	{
	// Ensures that m_aContact.TanMediaName names a usable TAN medium whenever the TAN process
	// requires a medium name; it returns Success at once when no TAN process exists or no name is
	// required.
	if (m_aContact == null)
		throw new ObjectDisposedException("FinService");

	if (m_aDialog == null)
		throw new InvalidOperationException("FinService.ChooseTanMedia");

	// --------------------------------------

	FinTanProcessParameters aTanProcess = m_aDialog.TanProcess;

	if (aTanProcess == null)
		return FinServiceResult.Success;

	if (aTanProcess.TanMediaNameReqd <= 0)
		return FinServiceResult.Success;

	// The media list order is sent only once per service. If the bank does not support it, the
	// list stays null and the ActiveTanMediaCount check at the end decides. A failed list order
	// returns its result unchanged.
	if (m_vTanMedias == null)
		{
		FinTanMediaListBuilder aTanMediaListOrderBuilder =
			new FinTanMediaListBuilder(m_aContact);

		if (aTanMediaListOrderBuilder.IsSupported)
			{
			FinTanMediaList aTanMediaList = 
				aTanMediaListOrderBuilder.Build(
					FinTanMediaType.All, 
					aTanProcess.GetTanMediaClass());

			FinServiceResult sr = _SendOrder(aTanMediaList);

			if (sr != FinServiceResult.Success)
				return sr;

			m_vTanMedias = aTanMediaList.TanMedias;
			}
		}
		
	// An existing choice is kept only if it matches an active medium; otherwise it is cleared. If
	// the list is empty or unavailable, the final check returns Success when the TAN process
	// reports at most one active medium or a name is already set, and NeedTanMediaName otherwise.
	if (m_vTanMedias != null && m_vTanMedias.Length > 0)
		{
		//--------
		// Use the current choice:-

		if (! string.IsNullOrEmpty(m_aContact.TanMediaName))
			{
			foreach (FinTanMedia aTanMedia in m_vTanMedias)
				{
				if (aTanMedia.IsActive)
					{
					if (aTanMedia.TanMediaName == m_aContact.TanMediaName)
						return FinServiceResult.Success;
					}
				}

			m_aContact.TanMediaName = null;
			}

		//--------
		// Only choose automatically if exactly one is active:-

		string sAutoChoiceTanMediaName = null;

		// For example, with A active, B inactive and C active, reaching C returns
		// NeedTanMediaName; with only A active, A is chosen automatically.
		foreach (FinTanMedia aTanMedia in m_vTanMedias)
			{
			if (aTanMedia.IsActive)
				{
				if (sAutoChoiceTanMediaName != null)
					return FinServiceResult.NeedTanMediaName;

				sAutoChoiceTanMediaName = aTanMedia.TanMediaName;
				}
			}

		//--------
		// Auto choice:-
		
		if (sAutoChoiceTanMediaName != null)
			{
			m_aContact.TanMediaName = sAutoChoiceTanMediaName;
			return FinServiceResult.Success;
			}
		}

	// --------------------------------------

	if (aTanProcess.ActiveTanMediaCount <= 1
		|| ! string.IsNullOrEmpty(m_aContact.TanMediaName))
		return FinServiceResult.Success;

	// --------------------------------------

	return FinServiceResult.NeedTanMediaName;
	}

// ----------------------------------------------------------------------------
// Balance and Statement Download:-

public FinAcctBal GetBalance(FinAcct aOrderAcct, bool fAllAcct)
	{
	// Builds the order through CreateBalance and sends it with _SendOrder, which skips SendOrder's
	// TAN handling; any non-success gives null, and the details appear in the Docket and
	// LastMessage.
	if (m_aContact == null)
		throw new ObjectDisposedException("FinService");

	if (m_aDialog == null)
		throw new InvalidOperationException("FinService.GetBalance");

	FinAcctBal aAcctBal = CreateBalance(aOrderAcct, fAllAcct);

	return (_SendOrder(aAcctBal) != FinServiceResult.Success)
		? null : aAcctBal;
	}

// --------------------------------------

public FinAcctMvmtsSpecifiedPeriod DownloadStatement
	(
	FinAcct aOrderAcct,
	SwiftDate tFromDate // NullDate for all that's available from the bank
	)
	{
	if (m_aContact == null)
		throw new ObjectDisposedException("FinService");

	if (m_aDialog == null)
		throw new InvalidOperationException("FinService.DownloadStatement");

	// Follows the same pattern as GetBalance: build, send without TAN handling, and return null
	// unless the send succeeds.
	FinAcctMvmtsSpecifiedPeriod aMt940Stmt = CreateDownloadStatement(
		aOrderAcct, tFromDate);

	return (_SendOrder(aMt940Stmt) != FinServiceResult.Success)
		? null : aMt940Stmt;
	}

// --------------------------------------

public FinAcctBal CreateBalance(FinAcct aOrderAcct, bool fAllAcct)
	{
	// Builds the order without sending it, so a caller can pass it to SendOrder instead, where the
	// TAN requirement is checked.
	if (m_aContact == null)
		throw new ObjectDisposedException("FinService");

	if (m_aDialog == null)
		throw new InvalidOperationException("FinService.GetBalance");

	FinAcctBalBuilder aAcctBalBuilder = new FinAcctBalBuilder(m_aContact);

	FinAcctBal aAcctBal = aAcctBalBuilder.Build(
		aOrderAcct, fAllAcct);

	return aAcctBal;
	}

// --------------------------------------

public FinAcctMvmtsSpecifiedPeriod CreateDownloadStatement(
	FinAcct aOrderAcct,
	SwiftDate tFromDate // NullDate for all that's available from the bank
	)
	{
	if (m_aContact == null)
		throw new ObjectDisposedException("FinService");

	if (m_aDialog == null)
		throw new InvalidOperationException("FinService.DownloadStatement");

	FinAcctMvmtsSpecifiedPeriodBuilder aMt940StmtBuilder = 
		new FinAcctMvmtsSpecifiedPeriodBuilder(m_aContact);

	// Only the start date is supplied; the end date stays NullDate.
	FinAcctMvmtsSpecifiedPeriod aMt940Stmt = aMt940StmtBuilder.Build(
		aOrderAcct, 
		false,
		tFromDate, 
		SwiftDate.NullDate, 
		0, 
		null);

	return aMt940Stmt;
	}

// --------------------------------------

public FinCamtStatement DownloadCamtStatement(
	FinAcct aOrderAcct,
	SwiftDate tFromDate // NullDate for all that's available from the bank
	)
	{
	if (m_aContact == null)
		throw new ObjectDisposedException("FinService");

	if (m_aDialog == null)
		throw new InvalidOperationException("FinService.DownloadCamtStatement");

	// The result starts as Fatal, so when camt statements are unsupported (a null order) nothing
	// is sent and null is returned.
	FinServiceResult aResult = FinServiceResult.Fatal;

	FinCamtStatement aCamtStmt = CreateDownloadCamtStatement(
		aOrderAcct, tFromDate);

	if (aCamtStmt != null)
		aResult = _SendOrder(aCamtStmt);

	return (aResult == FinServiceResult.Success)
		? aCamtStmt : null;
	}

// --------------------------------------

public FinCamtStatement CreateDownloadCamtStatement(
	FinAcct aOrderAcct,
	SwiftDate tFromDate // NullDate for all that's available from the bank
	)
	{
	if (m_aContact == null)
		throw new ObjectDisposedException("FinService");

	if (m_aDialog == null)
		throw new InvalidOperationException(
			"FinService.CreateDownloadCamtStatement");

	FinCamtStatement aCamtStmt = null;

	FinCamtStatementBuilder aCamtStmtBuilder = new FinCamtStatementBuilder(
		m_aContact);

	// Returns null without building anything when the bank does not offer the camt order.
	if (aCamtStmtBuilder.IsSupported)
		aCamtStmt = aCamtStmtBuilder.Build(
			aOrderAcct, tFromDate, SwiftDate.NullDate);

	return aCamtStmt;
	}

// ----------------------------------------------------------------------------
// Tan's:-

public FinTan CreateConsumeTanOrder()
	{
	// Applies only to PIN/TAN contacts and returns null unless TAN process 2 is active. It builds
	// a step-4 TAN with no order reference and includes the medium name only when the process
	// requires one.
	if (m_aContact == null)
		throw new ObjectDisposedException("FinService");

	if (! m_aContact.IsPinTan)
		throw new InvalidOperationException();

	if (m_aDialog == null)
		throw new InvalidOperationException(
			"FinService.CreateConsumeTanOrder");

	FinTanProcessParameters aTanProcess = m_aDialog.TanProcess;

	if (aTanProcess == null || aTanProcess.TanProcess != 2)
		return null;

	FinTanInfo aTanInfo = new FinTanInfo();

	aTanInfo.TanMediaName = aTanProcess.TanMediaNameReqd > 0
		? m_aContact.TanMediaName : null;

	return m_aContact.TanBuilder.Build(
		aTanProcess,
		null,						// No order being referenced
		FinTanProcessStep.Step4,	// Consume
		aTanInfo,
		false);						// Bankrupt is off
	}

// --------------------------------------

public FinServiceResult SendOrder(FinOrder aOrder)
	{
	if (m_aContact == null)
		throw new ObjectDisposedException("FinService");

	if (aOrder == null)
		throw new ArgumentNullException("aOrder", "SendOrder");

	if (m_aDialog == null)
		throw new InvalidOperationException("FinService.SendOrder");

	FinServiceResult fsr = FinServiceResult.Fatal;

	bool fNeedTan = false;

	// Clears the TAN state of any earlier order so that a later SendTan cannot pick up an old
	// challenge.
	m_aTanInfo = null;
	m_aChallengeInfo = null;
		
	if (m_aContact.IsPinTan)
		{
		// The BPD says how many TANs this order type needs. A negative value throws here, outside
		// the try block, so the exception reaches the caller instead of becoming Fatal.
		int nTanReqd = m_aContact.BPD.TanRequired(aOrder.OrderType);

		if (nTanReqd < 0) // not allowed - no connection for this type
			throw new NotSupportedException(
				"PIN/TAN-Verfahren für Auftragstyp nicht unterstützt!");

		fNeedTan = nTanReqd > 0;
		}

	try
		{
		// FinTan orders, such as those from CreateConsumeTanOrder, go straight to _SendTanOrder.
		// Orders that need a TAN first resolve the TAN medium and then start the TAN steps;
		// without a TAN process they return NeedTan and nothing is sent. All other orders are sent
		// as they are.
		if (aOrder is FinTan)
			fsr = _SendTanOrder((FinTan) aOrder);
		else if (fNeedTan)
			{
			if (m_aDialog.TanProcess != null)
				{
				fsr = ChooseTanMedia();

				if (fsr == FinServiceResult.Success)
					fsr = _SendOrderForIndexedTan(aOrder);
				}
			else
				{
				fsr = FinServiceResult.NeedTan;
				}
			}
		else
			fsr = _SendOrder(aOrder);
		}

	catch
		{
		// Exceptions thrown during sending become Fatal; this catch adds nothing to the Docket.
		fsr = FinServiceResult.Fatal;
		}

	return fsr;
	}

// --------------------------------------

public FinServiceResult SendTan(FinOrder aOrder, string sTan)
	{
	// Second half of a NeedTan result, and it needs an open dialog. Process 1 sends the order
	// again together with the TAN. Process 2 sends a step-2 TAN that refers to the order and
	// reuses the TAN info saved by the previous step. Without a TAN process, the order is sent
	// with the TAN. Exceptions are not caught here.
	if (sTan == null) throw new ArgumentNullException();
	if (sTan == "") throw new ArgumentException();

	FinMessage aMessage = null;
	
	if (m_aDialog.TanProcess != null)
		{
		if (m_aDialog.TanProcess.TanProcess == 1) //in case of HHD
			{
			aMessage = m_aDialog.ExecuteOrder(aOrder, sTan);
			}
		else if (m_aDialog.TanProcess.TanProcess == 2) //in case of NON HHD
			{
			FinTan aTan = m_aContact.TanBuilder.Build(
				m_aDialog.TanProcess,
				aOrder,						// Order reference
				FinTanProcessStep.Step2,	// Submit
				m_aTanInfo,
				false);

			aMessage = m_aDialog.ExecuteOrder(aTan, sTan);
			}
		else
			throw new NotSupportedException(
				"TAN-Prozessvariante nicht unterstützt!");
		}
	else // no TAN process used
		{
		aMessage = m_aDialog.ExecuteOrder(aOrder, sTan);
		}

	_AppendMessageResponse(aMessage);

	return aMessage.Success
		? FinServiceResult.Success
		: FinServiceResult.Error;
	}

// ----------------------------------------------------------------------------
// Internal helpers:

FinDialog _CreateDialog(string sPIN)
	{
	FinDialog aDialog = null;

	try
		{
		// Contacts with a security medium are authenticated here, and only when the medium is
		// missing or not yet authenticated. For the None type, any PIN check happens later, when
		// _BeginDialog sends the PIN online. Every failure returns null and leaves a Docket line.
		if (m_aContact.SecurityMediaType != FinSecurityMediaType.None)
			{
			if (m_aContact.SecurityMedia == null || 
				m_aContact.SecurityMedia.State != FinSecurityMediaState.Authenticated)
				{
				if (sPIN == null)
					{
					//--------------

					// Might be more appropriate to raise an exception, but keep it downstream compatibility.
					_AppendDocket("IKINI", 9401, "TODO");

					return null;
					}

				FinAuthenticateResult ar = m_aContact.Authenticate(sPIN);

				if (ar != FinAuthenticateResult.Success)
					{
					_AppendDocket(
						"IKINI", 
						9400,
						FinUtil.GetAuthenticateResultMessage(
							ar, 
							m_aContact.SecurityMediaType));

					return null;
					}
				}
			}

		aDialog = new FinDialog(m_aContact);
		}

	catch (Exception ex)
		{
		_AppendDocket("IKINI", 9000, ex.Message);
		}

	return aDialog;
	}

// --------------------------------------

bool _BeginDialog(string sPIN, string sCustID)
	{
	// The PIN travels in the dialog only when no security medium is used; otherwise null is passed
	// on.
	string sOnlinePIN = null;

	// --------

	if (m_aContact.SecurityMediaType == FinSecurityMediaType.None)
		{
		if (sPIN == null)
			throw new ArgumentNullException("sPIN", "FinService._BeginDialog");

		sOnlinePIN = sPIN;
		}

	// --------

	FinDialogType nDialogType = FinDialogType.None;

	// At most five dialog inits are made. Each failure case in the switch below either changes the
	// contact and lets the loop retry, or sets nAttempts to 0 to stop.
	int nAttempts = 5;
	bool fSuccess = false;

	while (nAttempts > 0)
		{
		nAttempts--;

		// --------
		// If we don't have our own CustSysID, then request it from the FI:

		nDialogType = FinDialogType.Standard;

		// A synchronisation dialog is never counted as success. Even when the bank accepts it, the
		// loop closes it; if the contact then no longer needs an ID, the next attempt opens a
		// standard dialog, and if it still does, the Success case stops.
		if (m_aContact.NeedCustSysID)
			nDialogType = FinDialogType.SyncCustSysID;

		// --------

		FinMessage aLastMessage = _InitDialog(
			nDialogType | FinDialogType.RefreshBPD | FinDialogType.RefreshUPD,
			sCustID,
			sOnlinePIN);

		// A missing response ends the loop with failure, and the dialog is not terminated here.
		if (aLastMessage == null)
			break;

		// --------

		if (m_aContact.IsPinTan && aLastMessage.MessageResult == FinMessageResult.Success)
			{
			// When the bank's dialog used a security function the contact does not allow, or one
			// different from the contact's, the dialog is closed, a TAN procedure is chosen, and
			// the loop retries; that retry uses up one attempt.
			if (! m_aContact.IsAllowedSecurityFunction(
					m_aDialog.SecurityFunction)
				|| m_aContact.SecurityFunction != m_aDialog.SecurityFunction)
				{
				_TermDialog();

				if (! _ChooseTanProc())
					break;

				continue;
				}
			}

		// --------

		if (nDialogType == FinDialogType.Standard
			&& aLastMessage.MessageResult == FinMessageResult.Success)
			{
			fSuccess = true;
			break;
			}

		_TermDialog();

		// --------

		if (aLastMessage.NewUserID != null 
			|| aLastMessage.NewDefaultCustID != null)
			{
			m_aContact.UserID = aLastMessage.NewUserID;
			m_aContact.DefaultCustID = aLastMessage.NewDefaultCustID;
			}
		else if (aLastMessage.MustChangePin)
			break;
		else switch (aLastMessage.MessageResult)
			{
			case FinMessageResult.Success:
				{
				if (m_aContact.NeedCustSysID)
					nAttempts = 0;
				break;
				}

			case FinMessageResult.ErrorPin:
				{
				// A wrong PIN stops at once, so a bad PIN is never retried.
				nAttempts = 0;
				break;
				}

			case FinMessageResult.ErrorTanProcess:
				{
				// If a TAN procedure can be chosen the loop retries, which uses up an attempt;
				// otherwise it stops.
				if (_ChooseTanProc())
					continue;

				nAttempts = 0;
				break;
				}

			case FinMessageResult.ErrorSignatureID:
			case FinMessageResult.ErrorCustSysID:
				{
				// Resets the customer system ID, and the loop retries with nAttempts unchanged.
				m_aContact.ResetCustSysID();
				break;
				}

			case FinMessageResult.Error:
				{
				// A generic error on a standard dialog retries after an ID reset, unless the
				// contact's status says synchronisation is unsupported; in every other case the
				// loop stops.
				if (nDialogType == FinDialogType.Standard
					&& m_aContact.CustSysStat != FinCustSysStat.SyncNotSupported)
					m_aContact.ResetCustSysID();
				else
					nAttempts = 0;
				break;
				}
			}
		}

	// --------
	// Process Bank Notice segments:

	if (fSuccess)
		{
		// For each bank notice, elements 2 and 3 are added to the Docket under HIKIM with codes
		// 1000 and 1001 when they are non-empty.
		foreach (FinSegment aSegment in m_aDialog.BankNotices)
			{
			string sNews = aSegment.GetStringElement(2, 1);
			string sDonate = aSegment.GetStringElement(3, 1);

			if (sNews != null && sNews.Length > 0)
				_AppendDocket("HIKIM", 1000, sNews);

			if (sDonate != null && sDonate.Length > 0)
				_AppendDocket("HIKIM", 1001, sDonate);
			}
		}

	// --------

	if (fSuccess)
		{
		// SEPA information only needs to be updated when any Upd Information is less than version 8.
		// So we cache the account execution services.
		// Otherwise we can save some effort:-

		if (m_aContact.UPD != null && ! m_aContact.UPD.HaveAllSepaInfos)
			{
			var aOrderBuilder = m_aContact.SepaAcctInfoBuilder;

			if (aOrderBuilder != null && aOrderBuilder.IsSupported)
				{
				// The result is ignored, so a failed SEPA account info order does not change
				// fSuccess.
				FinSepaAcctInfo aOrder = aOrderBuilder.Build(null, 0, null);
				_SendOrder(aOrder);
				}
			}
		}

	// --------

	return fSuccess;
	}

// --------------------------------------

FinMessage _InitDialog(
	FinDialogType nDialogType,
	string sCustID,
	string sOnlinePIN)
	{
	// The dialog ID and customer ID are copied back even when init fails, so the properties always
	// show the latest attempt.
	FinDialogResult aExecuteResult = m_aDialog.InitDialog(
		nDialogType,
		sCustID,
		sOnlinePIN,
		null); // Online Password

	FinMessage aLastMessage = aExecuteResult.LastMessage;

	if (aLastMessage != null)
		_AppendMessageResponse(aLastMessage);

	m_sDialogID = m_aDialog.DialogID;
	m_sCustID = m_aDialog.CustID;

	return aLastMessage;
	}

// --------------------------------------

FinServiceResult _SendOrder(FinOrder aOrder)
	{
	// Sends without any TAN; the result depends only on the message's Success flag.
	FinMessage aMessage = m_aDialog.ExecuteOrder(aOrder, null);

	_AppendMessageResponse(aMessage);

	return aMessage.Success
		? FinServiceResult.Success
		: FinServiceResult.Error;
	}

// --------------------------------------

FinServiceResult _SendTanOrder(FinTan aTanOrder)
	{
	// Returns NeedTan only when the TAN order succeeded and the bank returned a challenge.
	m_aTanInfo = null;
	m_aChallengeInfo = null;

	FinMessage aMessage = m_aDialog.ExecuteOrder(aTanOrder, null);

	_AppendMessageResponse(aMessage);

	m_aTanInfo = aTanOrder.TanInfo;
	m_aChallengeInfo = aTanOrder.ChallengeInfo;

	return !aTanOrder.Success
		? FinServiceResult.Error
		: (m_aChallengeInfo != null)
		? FinServiceResult.NeedTan
		: FinServiceResult.Success;
	}

// --------------------------------------

FinServiceResult _SendOrderForIndexedTan(FinOrder aOrder)
	{
	FinMessage aMessage = null;

	// Starts each indexed-TAN order with fresh TAN info; the medium name is included only when the
	// process requires one.
	m_aTanInfo = new FinTanInfo();
	m_aChallengeInfo = null;

	FinTanProcessParameters aTanProcess = m_aDialog.TanProcess;

	m_aTanInfo.TanMediaName = aTanProcess.TanMediaNameReqd > 0
		? m_aContact.TanMediaName : null;

	if (aTanProcess.TanProcess == 1) // in case of HHD 
		{
		FinTan aTan = m_aContact.TanBuilder.Build(
			aTanProcess,
			aOrder,						// Order reference
			FinTanProcessStep.Step1,	// Start
			m_aTanInfo,
			false);

		aMessage = m_aDialog.ExecuteOrder(aTan, null);
		_AppendMessageResponse(aMessage);

		m_aChallengeInfo = aTan.ChallengeInfo;

		// Step 1 sends only the HKTAN with the order hash, not the order itself, so only a
		// successful step that yields a challenge returns NeedTan; every other outcome returns Error.
		if (aTan.Success && m_aChallengeInfo != null)
			return FinServiceResult.NeedTan;
		}
	else if (aTanProcess.TanProcess == 2) // in case of NON HHD
		{

		FinTan aTan;

		aMessage = m_aDialog.ExecuteOrderWithTanInfo(
			aOrder,
			m_aTanInfo,
			out aTan);

		// The bank's TAN info replaces the locally built one, and SendTan then uses it for step 2.
		m_aTanInfo = aTan.TanInfo;
		m_aChallengeInfo = aTan.ChallengeInfo;

		_AppendMessageResponse(aMessage);

		// The order goes out with the HKTAN here, so a success without a challenge means the
		// bank has executed it.
		if (aMessage.Success)
			return (m_aChallengeInfo != null)
				? FinServiceResult.NeedTan : FinServiceResult.Success;
		}
	else
		{
		throw new NotSupportedException(
			"TAN-Prozessvariante nicht unterstützt!");
		}

	return FinServiceResult.Error;
	}

// --------------------------------------

void _TermDialog()
	{
	// Expects an open dialog; callers check for one or hold one at this point.
	m_aDialog.TermDialog();
	}

void _DisposeDialog()
	{
	// Can be called repeatedly: the dialog part is skipped once the dialog is null, but Release
	// runs on every call while the contact exists.
	if (m_aDialog != null)
		{
		m_aDialog.Dispose();
		m_aDialog = null;
		}

	// Note: As we have disposed FinDialog, which also disposes FinSecurityMedium,
	// thus we now need to release the FinSecurityMedium from its mutex to allow further FinDialogs,
	// otherwise FinSecurityMedium.Release throws an exception when trying to release a missing mutex:-

	if (m_aContact != null)
		m_aContact.Release();
	}

/// <summary>
/// Normally takes the first allowed TAN procedure. When the contact's security function differs
/// from the dialog's, it prefers the allowed procedure that matches the contact. For example, with
/// allowed A (x) and B (y), contact y and dialog x, it picks B; with contact x and dialog x, it
/// picks A. Returns false when no procedure is allowed.
/// </summary>
bool _ChooseTanProc()
	{
	FinTanProcInfo [] tpis = FinTanProcInfo.GetAllowedTanProcs(m_aContact);

	if (tpis == null || tpis.Length == 0)
		return false;

	FinTanProcInfo theTpi = tpis[0];

	int theSF = m_aContact.SecurityFunction;

	if (theSF != m_aDialog.SecurityFunction)
		{
		foreach (FinTanProcInfo tpi_ in tpis)
			{
			if (tpi_.SecurityFunction == theSF)
				{
				theTpi = tpi_;
				break;
				}
			}
		}

	m_aContact.SecurityFunction = theTpi.SecurityFunction;
	return true;
	}

// --------------------------------------

void _AppendMessageResponse(FinMessage aMessage)
	{
	// The dialog trace is moved into Trace and cleared, so each piece of trace text is added only
	// once; null dialogs and null text add nothing.
	m_sTrace = m_sTrace + m_aDialog?.TraceText;

	m_aDialog?.ClearTrace();

	m_aLastMessage = aMessage;

	// --------

	FinStatusSegment aStatusSegment = aMessage.StatusSegment;

	if (aStatusSegment != null)
		{
		// Every message-level status except the three partial-execution codes goes to the Docket
		// under HIRMG.
		foreach (FinStatus aStatus in aStatusSegment)
			{
			switch (aStatus.Code)
				{
				case 1060: // Partial execution
					break;

				case 3060: // Partially executed
					break;

				case 9050: // Instructions were partially performed
					break;

				default:
					_AppendDocket("HIRMG", aStatus);
					break;
				}
			}
		}

	// Orphan status segments use threshold 0, so every code in them is recorded; order segments
	// are filtered by each order's own threshold.
	foreach (FinStatusSegment aOrphanSegment in aMessage.OrphanStatusSegments)
		_AppendStatusSegment(aOrphanSegment, "IIRMG", 0);

	foreach (FinOrder aOrder in aMessage.Orders)
		{
		if (aOrder.StatusSegment != null)
			{
			_AppendStatusSegment(
				aOrder.StatusSegment, 
				aOrder.OrderType, 
				aOrder.StatusThreshold);
			}
		}
	}

// --------------------------------------

void _AppendStatusSegment(
	FinStatusSegment aStatusSegment, 
	string sOrderType, 
	int nThreshold)
	{
	foreach (FinStatus aStatus in aStatusSegment)
		{
		int iCode = aStatus.Code;

		if (sOrderType == "HKVVB" && iCode == 3050)	// "Global Error"
			continue;

		// For example, with threshold 3000, code 0020 is skipped and code 3010 is recorded.
		if (iCode >= nThreshold)
			_AppendDocket(sOrderType, aStatus);
		}
	}

void _AppendDocket(string sSource, FinStatus aStatus)
	{
	_AppendDocket(sSource, aStatus.Code, aStatus.ToString(FinStatusParts.NoCode));
	}

void _AppendDocket(string sSource, int nCode, string sMessage)
	{
	// The code is padded to four digits, so ("IKINI", 400, "x") becomes IKINI;0400;"x"; the Docket
	// adds a line break after each entry, while Trace gets the text with no separator.
	string s = string.Format("{0};{1:D4};\"{2}\"", sSource, nCode, sMessage);

	//--- Append to the tokenized Docket:-
	
	m_sbDocket.Append(s);
	m_sbDocket.Append(Environment.NewLine);

	//--- Append to the Trace as well:-
	
	m_sTrace = m_sTrace + s;
	}

// ------------------------------------
// XML Serialization:

public override void WriteXml(XmlWriter aXmlWriter)
	{
	// An open dialog is written in place of the contact, and ReadXml then takes the contact from
	// the dialog; TAN info follows only when present.
	if (m_aDialog != null)
		{
		aXmlWriter.WriteStartElement("FinDialog");
		m_aDialog.WriteXml(aXmlWriter);
		aXmlWriter.WriteEndElement();
		}
	else
		{
		aXmlWriter.WriteStartElement("FinContact");
		m_aContact.WriteXml(aXmlWriter);
		aXmlWriter.WriteEndElement();
		}

	// --------

	if (m_aTanInfo != null)
		{
		aXmlWriter.WriteStartElement("FinTanInfo");
		m_aTanInfo.WriteXml(aXmlWriter);
		aXmlWriter.WriteEndElement();
		}

	// --------
	}

// ------------------------------------

public override void ReadXml(XmlReader aXmlReader)
	{
	// Reads back the layout WriteXml produces: a dialog restores its contact and IDs, while a bare
	// contact leaves no dialog and null IDs. Challenge, media list and last message are always
	// reset, and Docket and Trace are left untouched.
	if (aXmlReader.IsStartElement("FinDialog"))
		{
		m_aDialog = new FinDialog();

		aXmlReader.ReadStartElement();
		m_aDialog.ReadXml(aXmlReader);
		aXmlReader.ReadEndElement();

		m_aContact = m_aDialog.Contact;

		m_sDialogID = m_aDialog.DialogID;
		m_sCustID = m_aDialog.CustID;
		}
	else
		{
		m_aContact = new FinContact();

		aXmlReader.ReadStartElement("FinContact");
		m_aContact.ReadXml(aXmlReader);
		aXmlReader.ReadEndElement();

		m_aDialog = null;

		m_sDialogID = null;
		m_sCustID = null;
		}

	// --------

	if (aXmlReader.IsStartElement("FinTanInfo"))
		{
		m_aTanInfo = new FinTanInfo();

		aXmlReader.ReadStartElement();
		m_aTanInfo.ReadXml(aXmlReader);
		aXmlReader.ReadEndElement();
		}
	else
		m_aTanInfo = null;

	// --------

	m_aChallengeInfo = null;
	m_vTanMedias = null;
	m_aLastMessage = null;
	}

// ------------------------------------

} // FinService

// ****************************************************************************

} // Galvira.FinTS
