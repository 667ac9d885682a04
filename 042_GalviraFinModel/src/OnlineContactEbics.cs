using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

using Galvira.AppBase;
using Galvira.AuthUI;
using Galvira.EBICS;
using Galvira.Printing;
using Galvira.Sepa;
using Galvira.Sepa.VerificationOfPayee;
using Galvira.Swift;
using Galvira.World;

using static Galvira.FinModel.Model;

namespace Galvira.FinModel
{
	/// <summary>
	/// OnlineContact for e-banking through the EBICS protocol.
	/// </summary>
	public class OnlineContactEbics : OnlineContact, IOnlineContactExternal, IOnlineContactPersist
	{
		//=========================================================================================
		//= Constants and fields
		//=========================================================================================

		private const string EXTERNAL = "(extern)";
		/// <summary>
		/// Private error class outside the library's named values. _SendOrder produces it when an
		/// order broke off in its initialisation phase. OnSendOrder maps it to the Active state.
		/// </summary>
		private const EbicsErrorClass EBICSERRORCLASS_INITIALISATIONERROR = (EbicsErrorClass)101;

		/// <summary>
		/// Protocol download window in days.
		/// </summary>
		private const int MAXPROTOCOLHISTORY = 7;
		private const int MAXFILESHISTORY = 90;
		private const int MAXSTATEMENTHISTORY = 90;

		public const string PARAM_BANKCODE = "BankCode";
		public const string PARAM_BIC = "BIC";
		private const string PARAM_BATCHEXECUTIONREPORTS = "_OnlineContactEbics_BatchExecutionReports";
		private const string PARAM_CONTAINERTYPE = "_OnlineContactEbics_BatchType";
		private const string PARAM_HTDRESPONSEORDERDATA = "_OnlineContactEbics_HTDResponseOrderData";
		private const string PARAM_IMPORTC53ASDOCUMENTS = "_OnlineContactEbics_ImportC53asDocuments";
		private const string PARAM_INTERIMTRANSACTIONREPORTS = "_OnlineContactEbics_InterimTransactionReports";
		private const string PARAM_LASTPTKDATE = "_OnlineContactEbics_LastPTKDate";
		private const string PARAM_OUTOFBANDAUTHORISATION = "_OnlineContactEbics_OutOfBandAuthorisation";
		private const string PARAM_PROTOCOLDOWNLOADS = "_OnlineContactEbics_ProtocolDownloads";
		private const string PARAM_PROTOCOLORDERTYPE = "_OnlineContactEbics_ProtocolOrderType";
		private const string PARAM_PUSHNOTIFICATIONS = "_OnlineContactEbics_PushNotifications";
		private const string PARAM_REPORTORDERTYPE = "_OnlineContactEbics_ReportOrderType";
		private const string PARAM_SERVICECENTERID = "_OnlineContactEbics_ServiceCenterId";
		private const string PARAM_STATEMENTORDERTYPE = "_OnlineContactEbics_StatementOrderType";
		private const string PARAM_VOPSUPPORTED = "_OnlineContactEbics_VopSupported";

		private IEbicsContactFolder m_aEbicsContactFolder;
		private EbicsContact m_aEbicsContact;
		private IEbicsSecurityMedium m_aSecMedium;
		private EbicsAddressInfo m_aAddressInfo;
		private bool m_fExternal;

		private List<EbicsOrderCamtDocument> m_vCamt052Documents;
		private List<EbicsOrderCamtDocument> m_vCamt053Documents;
		private List<AcctFile> m_vCacheAcctFiles;
		private OnlineContactResult m_nResultDownloadBKA;
		private List<OnlineContactEbicsPayCheck> m_vCachePayChecks;
		private OnlineContactResult m_nResultDownloadPayChecks;

		private HashSet<string> m_vsSupportedOrderTypes;
		private HashSet<string> m_vsSupportedAcctIBANs;
		private HashSet<string> m_vsSupportedAcctNos;

		//=========================================================================================
		//= Constructor
		//=========================================================================================

		static OnlineContactEbics()
		{
			// Set once per process by the static constructor, before any EBICS object is created.
			const string LICENSE = "<EBICS-LICENSE-TOKEN>";
			EbicsLicense.SetLicenseToken(LICENSE);
		}

		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="T:Galvira.FinModel.OnlineContactEbics"/> class.
		/// </summary>
		/// <param name="aModel">The <see cref="Model"/> in which the OnlineContact resides.</param>
		/// <param name="aEbicsContactFolder">The
		/// <see cref="IEbicsContactFolder"/> that represents the OnlineContact.</param>
		/// <param name="fExternal">If set to <c>true</c>, the EBICS contact is considered external.</param>
		internal OnlineContactEbics(
			Model aModel, IEbicsContactFolder aEbicsContactFolder, EbicsContact aEbicsContact, bool fExternal = false
			)
			: base(aModel)
		{
			m_aEbicsContactFolder = aEbicsContactFolder;
			m_aEbicsContact = aEbicsContact;
			m_fExternal = fExternal;

			// Migration must come before LoadHTD and before any use of the security medium, so
			// that every later step sees the void keystore.
			_MigrateKeystoreToVoid();

			m_vCacheAcctFiles = null;
			// Restores supported order types and accounts from the last synchronisation, so that
			// Status and Supports* work offline.
			LoadHTD();
		}

		//= Caption ===============================================================================

		public override string Caption
		{
			get
			{
				string sCaption = Txt.Get("OnlineContactEbics_Caption");
				if (m_fExternal)
					sCaption += " " + Txt.Get("OnlineContactEbics_External");
				return sCaption;
			}
		}

		//=========================================================================================
		//= Save
		//=========================================================================================

		/// <summary>
		/// Saves the model to its file, if any.
		/// </summary>
		public override void Save()
		{
			// A contact that already has a folder was saved into it on Add. Only a contact without
			// a folder is added here, into the folder given at construction.
			if (m_aEbicsContact.ContactFolder != null)
				return;

			IEbicsContactFolder aFolder = m_aEbicsContactFolder;
			if (aFolder == null)
				return;

			try
			{
				aFolder.Add(m_aEbicsContact);
			}
			catch (Exception aException)
			{
				App.Singleton.Logging.Exception(aException, "OnlineContactEbics.Save");
			}
		}

		//=========================================================================================
		//= Properties
		//=========================================================================================

		//= EbicsContact ==========================================================================

		/// <summary>
		/// Gets the EbicsContact.
		/// </summary>
		public EbicsContact EbicsContact
		{
			get
			{
				return m_aEbicsContact;
			}
		}

		//= ContactGuid ===========================================================================

		/// <summary>
		/// Gets the guid.
		/// </summary>
		public override Guid ContactGuid
		{
			get
			{
				return m_aEbicsContact.ContactGuid;
			}
		}

		//= Protocol ==============================================================================

		/// <summary>
		/// Gets the OnlineContactProtocol for this contact.
		/// </summary>
		/// <value>The protocol - EBICS.</value>
		public override OnlineContactProtocol Protocol
		{
			get
			{
				return OnlineContactProtocol.EBICS;
			}
		}

		//= SecurityMediaType =====================================================================

		/// <summary>
		/// Gets the type of security media we use.
		/// </summary>
		/// <value>The security media type.</value>
		public override OnlineContactSecurityMediaType SecurityMediaType
		{
			get
			{
				switch (m_aEbicsContact.SecurityMediumType)
				{
				case EbicsSecurityMediumType.File:
					return OnlineContactSecurityMediaType.KeyFile;

				case EbicsSecurityMediumType.SmartCard:
					return OnlineContactSecurityMediaType.SmartCard;

				case EbicsSecurityMediumType.KeyStore:
					return OnlineContactSecurityMediaType.KeyData;
				}

				return OnlineContactSecurityMediaType.None;
			}
		}

		//= SupportsStatement =====================================================================

		/// <summary>
		/// Determines whether we support online download of account statements
		/// (map entries) from the bank for the specified account.
		/// </summary>
		/// <param name="aAcct">The account.</param>
		/// <returns>
		/// 	<c>true</c> if online download of account statements is
		/// supported; otherwise, <c>false</c>.
		/// </returns>
		public override bool SupportsStatement(Acct aAcct)
        {
            return true;
        }

		//= MaxStatementHistory ===================================================================

		/// <summary>
		/// Gets the maximum number of days back that statements can be downloaded.
		/// </summary>
		public override int MaxStatementHistory
		{
			get
			{
				return MAXSTATEMENTHISTORY;
			}
		}

		//= GetOrderParameter =====================================================================

		/// <summary>
		/// Gets an order parameter value.  Returns <c>null</c> if the
		/// specified parameter is not known to the EBICS contact.
		/// </summary>
		/// <param name="nOrderType">The type of the order.</param>
		/// <param name="sParameterTag">The parameter tag.</param>
		/// <returns>The parameter value.</returns>
		public override string GetOrderParameter(OutboxOrderType nOrderType, string sParameterTag)
		{
			switch (nOrderType)
			{
			case OutboxOrderType.SepaSingRemitt:
			case OutboxOrderType.SepaMultRemitt:
				return _GetSepaRemittParam(sParameterTag);

			case OutboxOrderType.SepaSingDirDeb:
			case OutboxOrderType.SepaMultDirDeb:
			case OutboxOrderType.SepaSingDirDebB2B:
			case OutboxOrderType.SepaMultDirDebB2B:
				return _GetSepaDirDebParam(sParameterTag);

			case OutboxOrderType.IntRemitt:
			case OutboxOrderType.MultIntRemitt:
			case OutboxOrderType.PayCheckSign:
			case OutboxOrderType.PayCheckCancel:
			case OutboxOrderType.IntRemittIso20022:
			case OutboxOrderType.MultIntRemittIso20022:
				return null;

			case OutboxOrderType.SepaInstPaymt:
			case OutboxOrderType.SepaMultInstPaymt:
				return _GetSepaInstPaymtParam(sParameterTag);

			case OutboxOrderType.SepaUrgntPaymt:
				return _GetSepaUrgntPaymtParam(sParameterTag);

			default:
				return null;
			}
		}

		//=========================================================================================
		//= Internal methods
		//=========================================================================================

		/// <summary>
		/// Deletes this instance and frees all resources.
		/// </summary>
		protected override void OnDelete()
		{
			// Removing from the folder and clearing the reference makes a later Save add the
			// contact again only when a folder was given to the constructor.
			IEbicsContactFolder aFolder = m_aEbicsContact.ContactFolder;
			if (aFolder != null)
			{
				aFolder.Remove(m_aEbicsContact);
				m_aEbicsContact.ContactFolder = null;
			}
		}

		//= CanInitialize =========================================================================

		/// <summary>
		/// Determines whether we can initialize a new keyset.
		/// </summary>
		/// <value><c>true</c> if we can initialize; o<c>false</c>.</value>
		public override bool CanInitialize
		{
			get
			{
				return true;
			}
		}

		//= OnInitialize ==========================================================================

		/// <summary>
		/// Initializes a new keyset with the server, using a user initialization letter (INI).
		/// </summary>
		/// <returns><c>true</c> if completely successful; <c>false</c> otherwise.</returns>
		protected override bool OnInitialize()
		{
			bool fSuccess = false;

			// Authenticate ourselves.
			IEbicsSecurityMedium aSecMedium = _Authenticate();
			if (aSecMedium == null)
				return false;

			try
				{
				// Send user key (INI order).
				Script.DocketAppend(OnlineDocketIcon.Progress, Txt.Get("OnlineContactEbics_SendUserKey"));
				// INI must come before HIA. A null order ends the step at once, and the medium is
				// still released in finally.
				EbicsOrderINI aOrderINI = m_aEbicsContact.SendUserKey(aSecMedium);
				if (aOrderINI == null)
					return false;
				_AppendEbicsOrderResult(aOrderINI);

				// Send system keys (HIA order).
				Script.DocketAppend(OnlineDocketIcon.Progress, Txt.Get("OnlineContactEbics_SendSystemKeys"));
				EbicsOrderHIA aOrderHIA = m_aEbicsContact.SendSystemKeys(aSecMedium);
				if (aOrderHIA == null)
					return false;
				_AppendEbicsOrderResult(aOrderHIA);

				// Success?
				fSuccess = aOrderINI.Success && aOrderHIA.Success;
				}
			finally
				{
				aSecMedium.Release();
				}

			return fSuccess;
		}

		//= Status ================================================================================

		/// <summary>
		/// Gets the <see cref="OnlineContactStatus"/>.
		/// </summary>
		/// <value>The status.</value>
		public override OnlineContactStatus Status
		{
			get
			{
				// Do we have any user keys?
				if (!m_aEbicsContact.HaveUserKeys)
					return OnlineContactStatus.New;

				// Do we have bank keys?
				if (!m_aEbicsContact.HaveBankKeys)
					return OnlineContactStatus.WaitForActivation;

				// Is our HTD data available offline?
				if (!HaveHTD)
					return OnlineContactStatus.NeedSynchronization;

				return OnlineContactStatus.Ready;
			}
		}

		//= OnSynchronise =========================================================================

		/// <summary>
		/// Called when synchronizing with the bank server.
		/// </summary>
		/// <returns><c>true</c> if the operation completed successfully;
		/// <c>false</c> otherwise.</returns>
		protected override bool OnSynchronise(IList<Acct> vAcctList)
		{
			// Authenticate ourselves.
			IEbicsSecurityMedium aSecMedium = _Authenticate();
			if (aSecMedium == null)
				return false;

			try
				{
				// Download the bank keys.
				EbicsOrderHPB aOrderHPB;
				if (!_DownloadBankKeys(aSecMedium, out aOrderHPB))
					return false;
				// Both bank keys must be present after HPB. Otherwise no later order could be
				// encrypted or verified, and synchronisation stops here.
				if ((m_aEbicsContact.BankAuthenticationPubKey == null) ||
					(m_aEbicsContact.BankEncryptionPubKey == null))
					return false;

				//-----------------------------------------------------------------------------
				// Normal synchronization
				//-----------------------------------------------------------------------------

				// Download the HTD file, which will give us the details of what variant
				// of EBICS orders this host supports and what accounts are available to us.
				Script.DocketAppend(OnlineDocketIcon.Progress, Txt.Get("OnlineContactEbics_DownloadHTD"));
				// The old HTD is cleared first, so that a failed download leaves the contact
				// without HTD (NeedSynchronization), not with outdated order types.
				ClearHTD();

				EbicsOrderHTD aOrderHTD = new EbicsOrderHTD();
				EbicsErrorClass nErrorClass = m_aEbicsContact.Send(aOrderHTD, aSecMedium);
				_AppendEbicsOrderResult(aOrderHTD);
				EbicsHTDResponseOrderData aResponseOrderData = aOrderHTD.ResponseOrderData;

				// Save the HTD data for offline use.
				if (nErrorClass < EbicsErrorClass.RecoverableError)
					SaveHTD(aResponseOrderData);

				// Update the account info for the OnlineContact.
				if (nErrorClass < EbicsErrorClass.RecoverableError && aResponseOrderData != null)
					{
					// Save the address info for the contact.
					m_aAddressInfo = aResponseOrderData.AddressInfo;

					// Save all the account infos.
					foreach (EbicsAccountInfo aAccountInfo in aResponseOrderData.AccountInfos)
						{
						// Determine the country code of this contact, if not known yet.
						if (CountryCode == null)
							{
							SepaBIC aBIC = SepaBIC.TryCapture(aAccountInfo.BIC);
							CountryCode = aBIC.CountryCode;
							}
						if (CountryCode == null)
							{
							SepaIBAN aIBAN = SepaIBAN.TryCapture(aAccountInfo.IBAN);
							CountryCode = aIBAN.CountryCode;
							}

						// Save the bank code and BIC for the OnlineContact, if not set already.
						if (BankCode == null)
							BankCode = aAccountInfo.BankCode;
						if (BIC == null)
							BIC = aAccountInfo.BIC;

						// Generate an account for this account info, if requested
						if (vAcctList != null)
							{
							Acct aAcct = _MakeAcct(m_aAddressInfo, aAccountInfo);
							if (aAcct != null)
								vAcctList.Add(aAcct);
							}
						}

					if (aResponseOrderData != null)
						{
						// Protocol, report and statement order types are chosen again only when
						// none is stored or the stored one is no longer in the HTD, so a type the
						// user chose and the bank still supports is kept.
						ProtocolDownloads =
							EbicsSupportsOrder("PTK", "HAC");

						if (!_HaveParameter(PARAM_PROTOCOLORDERTYPE) ||
							!EbicsSupportsOrder(ProtocolOrderType))
							{
							// Determine the order type to use for PTK/HAC request, if not set already.
							if (EbicsSupportsOrder("HAC"))
								ProtocolOrderType = "HAC";
							else if (EbicsSupportsOrder("PTK"))
								ProtocolOrderType = "PTK";
							}

						InterimTransactionReports =
							EbicsSupportsOrder("VMK", "C52", "Z52", "ZK4");

						if (!_HaveParameter(PARAM_REPORTORDERTYPE) ||
							!EbicsSupportsOrder(ReportOrderType))
							{
							// Determine the order type to use for camt.052.001.02 requests, if not set already.
							if (EbicsSupportsOrder("C52"))
								ReportOrderType = "C52";
							else if (EbicsSupportsOrder("Z52"))
								ReportOrderType = "Z52";
							else if (EbicsSupportsOrder("VMK"))
								ReportOrderType = "VMK";
							else if (EbicsSupportsOrder("ZK4"))
								ReportOrderType = "ZK4";
							}


						if (!_HaveParameter(PARAM_STATEMENTORDERTYPE) ||
							!EbicsSupportsOrder(StatementOrderType))
							{
							// Determine the order type to use for camt.053.001.02 requests, if not set already.
							if (EbicsSupportsOrder("C53"))
								StatementOrderType = "C53";
							else if (EbicsSupportsOrder("Z53"))
								StatementOrderType = "Z53";
							else if (EbicsSupportsOrder("STA"))
								StatementOrderType = "STA";
							else if (EbicsSupportsOrder("ZK3"))
								StatementOrderType = "ZK3";
							}

						// The container type is changed only when plain CCT is missing. Then a
						// service center is preferred over a container. With CCT offered, the
						// stored container type is kept.
						if (!EbicsSupportsOrder("CCT"))
							{
							if (EbicsSupportsOrder("CCS"))
								ContainerType = OnlineContactEbicsContainerType.ServiceCenter;
							else if (EbicsSupportsOrder("CCC"))
								ContainerType = OnlineContactEbicsContainerType.Container;
							}
						}
					}
				}
			finally
				{
				aSecMedium.Release();
				}

			return true;
		}

		//= OnConnect =============================================================================

		/// <summary>
		/// Called when connecting to the bank server.
		/// </summary>
		/// <param name="vAcctList">Optional list to add discovered accounts to.</param>
		/// <returns><c>true</c> if the operation completed successfully;
		/// <c>false</c> otherwise.</returns>
		protected override bool OnConnect(IList<Acct> vAcctList)
		{
			// Keep the security medium alive for a bit, so we can avoid entering the PIN repeatedly.
			m_aSecMedium = _Authenticate();
			if (m_aSecMedium == null)
				return false;

			return true;
		}

		//= OnSendOrder ===========================================================================

		/// <summary>
		/// Called when sending an order to the bank server.
		/// </summary>
		/// <param name="aAcct">The account to which the order applies.</param>
		/// <param name="aOrder">The order to send.</param>
		/// <returns>The <see cref="OnlineContactResult"/> of the operation.</returns>
		protected override OnlineContactResult OnSendOrder(Acct aAcct, OutboxOrder aOrder)
		{
			//------------------------------------------------------
			// Build the EbicsOrder object for the request.
			//------------------------------------------------------

			EbicsErrorClass nError;
			EbicsOrder aEbicsOrder = null;
			switch (aOrder.OrderType)
				{
				case OutboxOrderType.SepaSingRemitt:
				case OutboxOrderType.SepaSingDirDeb:
				case OutboxOrderType.SepaMultRemitt:
				case OutboxOrderType.SepaMultDirDeb:
				case OutboxOrderType.SepaInstPaymt:
				case OutboxOrderType.SepaMultInstPaymt:
				case OutboxOrderType.SepaUrgntPaymt:
				case OutboxOrderType.SepaSingDirDebB2B:
				case OutboxOrderType.SepaMultDirDebB2B:
				case OutboxOrderType.IntRemittIso20022:
				case OutboxOrderType.MultIntRemittIso20022:
					aEbicsOrder = _BuildOrderSEPA(aAcct, aOrder);
					break;

				case OutboxOrderType.IntRemitt:
				case OutboxOrderType.MultIntRemitt:
					aEbicsOrder = _BuildOrderAZV(aAcct, aOrder);
					break;

				case OutboxOrderType.PayCheckSign:
					aEbicsOrder = _BuildPayCheckOrder(aAcct, aOrder, "HVE");
					break;

				case OutboxOrderType.PayCheckCancel:
					aEbicsOrder = _BuildPayCheckOrder(aAcct, aOrder, "HVS");
					break;
				}
			if (aEbicsOrder == null)
				{
				Script.DocketAppend(OnlineDocketIcon.Fatal, Txt.Get("OnlineContactEbics_OrderNotSupported"));
				// An order this contact cannot build is put back to Active and not marked failed,
				// so that it stays in the outbox for another contact or a later attempt.
				Script.UpdateOrderState(aOrder, OutboxOrderState.Active);
				return OnlineContactResult.ErrorContinue;
				}

			//------------------------------------------------------

			OnlineContactResult nPinResult = _AuthenticateSignaturePIN();
			// Only SuccessContinue and NotSupportedContinue from the signature PIN step lead to a
			// send. Any other result puts the order back to Active and is passed on as it is, for
			// example CancelDisconnect when the PIN prompt was cancelled.
			switch (nPinResult)
				{
				case OnlineContactResult.SuccessContinue:
				case OnlineContactResult.NotSupportedContinue:
					// Send the order to the bank in the background.
					nError = _SendOrder(aEbicsOrder);
					// State changes go through UpdateModel, and not straight onto aOrder, because
					// the send runs in the background. BeginUpdate/EndUpdate group the response
					// texts, the reference and the state into one change.
					Script.UpdateModel(
						delegate (Model aModel)
						{
							aOrder.BeginUpdate();
							aOrder.SetExecutedBy(this);

							if (aEbicsOrder.TechnicalReturnCode != null)
							{
							// Same rule as in _AppendEbicsOrderResult: the technical code is kept
							// in the response text only when it is not "000000" or when no
							// business code exists.
							if (aEbicsOrder.TechnicalReturnCode.ReturnCode != "000000" || aEbicsOrder.BusinessReturnCode == null)
								aOrder.AddResponseText(aEbicsOrder.TechnicalReturnCode.ToString());
							}
							if (aEbicsOrder.BusinessReturnCode != null)
								aOrder.AddResponseText(aEbicsOrder.BusinessReturnCode.ToString());

							// Translate the Ebics error class to an AcctFormRequest status.
							aOrder.OrderReference = aEbicsOrder.OrderID;
							// How the error class maps to the order state: success classes mean
							// the bank took the order (Received). Technical and Authentication
							// errors mean it was rejected (Failed). Security-medium and
							// initialisation errors leave it Active so that it is offered again.
							// Every other class, including the -1 "no return code" value, leaves
							// the outcome open (Indeterminate).
							switch (nError)
								{
								case EbicsErrorClass.Information:
								case EbicsErrorClass.Warning:
								case EbicsErrorClass.Note:
									aOrder.SetState(OutboxOrderState.Received);
									break;

								case EbicsErrorClass.RecoverableError:
								case EbicsErrorClass.NonRecoverableError:
									aOrder.SetState(OutboxOrderState.Failed);
									break;

								default:
									aOrder.SetState(OutboxOrderState.Indeterminate);
									break;

								case EbicsErrorClass.SecurityMediumError:
								case EBICSERRORCLASS_INITIALISATIONERROR:
									aOrder.SetState(OutboxOrderState.Active);
									break;
								}
							aOrder.EndUpdate();
						});
					break;

				default:
					Script.UpdateOrderState(aOrder, OutboxOrderState.Active);
					break;
				}
			return nPinResult;
		}

		//= OnDownloadProtocol ====================================================================

		/// <summary>
		/// Gets a value indicating whether this contact supports protocol download.
		/// </summary>
		/// <value><c>true</c> if protocol download is supported; <c>false</c> otherwise.</value>
		public override bool SupportsProtocol
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Called when downloading the protocol from the bank server.
		/// </summary>
		/// <param name="vProtocol">The downloaded protocol information.  Optional.  Will be null if nothing was downloaded this time.</param>
		/// <returns>The <see cref="OnlineContactResult"/> of the operation.</returns>
		protected override OnlineContactResult OnDownloadProtocol(out OutboxOrderProtocolEntry[] vProtocol)
		{
			vProtocol = null;
			if (!ProtocolDownloads)
				return OnlineContactResult.NotSupportedContinue;

			// Determine a start date for our protocol request.
			DateTime tFromDate;
			// "Today" is taken before the request and stored only after success. Entries that
			// arrive during the download are therefore asked for again next time and not lost.
			DateTime tNowDate = DateTime.Today;
			// The date of the last successful protocol download, stored as text in the contact
			// parameters. Without it, the request goes back 7 days, so today 10 March asks from 3
			// March.
			string sLastPTKDate = (string)m_aEbicsContact.Parameters[PARAM_LASTPTKDATE];
			if (sLastPTKDate != null)
			{
				tFromDate = EbicsUtil.ParseDate(sLastPTKDate);
			}
			else
			{
				tFromDate = DateTime.Today.AddDays(-MAXPROTOCOLHISTORY);
			}

			// Create the PTK/HAC order.
			EbicsOrderProtocol aOrderProtocol;
			switch (ProtocolOrderType)
				{
				case "HAC":
					Script.DocketAppend(OnlineDocketIcon.Progress, Txt.Format("OnlineContactEbics_DownloadHAC", tFromDate));
					aOrderProtocol = new EbicsOrderHAC(tFromDate);
					break;

				case "PTK":
					Script.DocketAppend(OnlineDocketIcon.Progress, Txt.Format("OnlineContactEbics_DownloadPTK", tFromDate));
					aOrderProtocol = new EbicsOrderPTK(tFromDate);
					break;

				// Any stored order type other than HAC or PTK cannot be requested, and the
				// download is reported as an error that does not disconnect.
				default:
					return OnlineContactResult.ErrorContinue;
				}

			// Send the order to the bank.
			OnlineContactResult nResult = _GetResult(_SendOrder(aOrderProtocol));

			// Update results.
			EbicsProtocolEntries aProtocolEntries = aOrderProtocol.ProtocolEntries;
			// Entries are read even when the send reported an error, because a partly failed order
			// can still carry protocol entries.
			if (aProtocolEntries != null)
				{
				List<OutboxOrderProtocolEntry> vProtocolUpdate =
					new List<OutboxOrderProtocolEntry>(aProtocolEntries.Count);

				foreach (EbicsProtocolEntry aProtocolEntry in aProtocolEntries)
					{
					OutboxOrderProtocolEntry aProtocolUpdate =
						ConvertProtocolEntry(aProtocolEntry, aProtocolEntry.OrderID);
					if (aProtocolUpdate != null)
						vProtocolUpdate.Add(aProtocolUpdate);
					}

				// vProtocol stays null when no entry had an OrderID, which callers read as
				// "nothing downloaded".
				if (vProtocolUpdate.Count > 0)
					vProtocol = vProtocolUpdate.ToArray();
				}

			// The date moves forward only on full success. After an error the next run repeats the
			// same window, and protocol entries that were already applied come in again.
			if (nResult == OnlineContactResult.SuccessContinue)
				m_aEbicsContact.Parameters[PARAM_LASTPTKDATE] = EbicsUtil.FormatDate(tNowDate);

			return nResult;
		}

		//= OnDisconnect ==========================================================================

		/// <summary>
		/// Called when disconnecting from the bank server.
		/// </summary>
		/// <param name="fAbort">
		/// When <c>true</c>, the connection was closed unilaterally by our client,
		/// e.g. due to a fatal connection error.
		/// </param>
		protected override void OnDisconnect(bool fAbort)
		{
			try
			{
				// Release the security medium.
				if (m_aSecMedium != null)
					m_aSecMedium.Release();
			}
			finally
			{
				// The medium reference is cleared and the preloaded data discarded even when
				// Release throws, so that no later session reuses either.
				m_aSecMedium = null;
				_DiscardPreload();
			}
		}

		//= CanPrint ==============================================================================

		/// <summary>
		/// Gets a value indicating whether we are able to print this
		/// object's model (from the IPrintable interface).
		/// </summary>
		public override bool CanCreateReport
		{
			get
			{
				return true;
			}
		}

		//= CreateReport ==========================================================================

		/// <summary>
		/// Creates a ModelDocument report for email, printing, or display.
		/// </summary>
		/// <param name="sAspectName">
		/// The aspect name to use for culture-specific formatting (e.g. fonts or boilerplate text),
		/// or <c>null</c> to use the current UI aspect.
		/// </param>
		/// <returns>
		/// The ModelDocument report, or <c>null</c> if unsupported.
		/// </returns>
		public override ModelDocument CreateReport(string sAspectName = null)
		{
			// Create a document.
			string sCaption = Caption;
			ModelDocument aModelDocument = new ModelDocument(Model, sCaption)
				{
				HeaderText = sCaption
				};

			// Get the name of the ebanking profile.
			aModelDocument.AddDictionaryEntry(
				Txt.Get("OnlineContactEbics_ReportContactName"),
				ContactName);

			// Describe the user login information.
			aModelDocument.AddSubHeader(
				Txt.Get("OnlineContactEbics_ReportUserSubHeader"));
			aModelDocument.AddDictionaryEntry(
				Txt.Get("OnlineContactEbics_ReportUserID"),
				UserID);
			aModelDocument.AddDictionaryEntry(
				Txt.Get("OnlineContactEbics_ReportCustID"),
				CustomerID);
			if (!ModelOEM.PayCheck)
				{
				EbicsAuthorisationLevelInfo aAuth = new EbicsAuthorisationLevelInfo(AuthorisationLevel);
				aModelDocument.AddDictionaryEntry(
					Txt.Get("OnlineContactEbics_ReportAuthorisation"),
					aAuth.Description);
				}

			// Describe the backend host and online security details.
			aModelDocument.AddSubHeader(
				Txt.Get("OnlineContactEbics_ReportOnlineSubHeader"));
			aModelDocument.AddDictionaryEntry(
				Txt.Get("OnlineContactEbics_ReportVersion"),
				EbicsVersionConverter.GetDescription((EbicsVersion)Version));
			aModelDocument.AddDictionaryEntry(
				Txt.Get("OnlineContactEbics_ReportHostID"),
				m_aEbicsContact.HostID);
			aModelDocument.AddDictionaryEntry(
				Txt.Get("OnlineContactEbics_ReportHostURL"),
				m_aEbicsContact.HostURL);

			// Describe the type of security media we use.
			switch (SecurityMediaType)
				{
				case OnlineContactSecurityMediaType.KeyFile:
					aModelDocument.AddDictionaryEntry(
						Txt.Get("OnlineContactEbics_ReportKeyFile"),
						SecurityMediaID);
					break;

				case OnlineContactSecurityMediaType.SmartCard:
					aModelDocument.AddDictionaryEntry(
						Txt.Get("OnlineContactEbics_ReportSmartCard"),
						SecurityMediaID);
					break;
				}
				
			// Describe the order types that are supported.
			aModelDocument.AddSubHeader(
				Txt.Get("OnlineContactEbics_ReportOrderTypesSubHeader"));
			aModelDocument.AddDictionaryEntry(
				Txt.Get("OnlineContactEbics_ReportStatement"),
				StatementOrderType);
			aModelDocument.AddDictionaryEntry(
				Txt.Get("OnlineContactEbics_ReportInterim"),
				InterimTransactionReports ? ReportOrderType : Txt.Get("No"));
			aModelDocument.AddDictionaryEntry(
				Txt.Get("OnlineContactEbics_ReportProtocol"),
				ProtocolDownloads ? ProtocolOrderType : Txt.Get("No"));

			// Describe the container policy configured.
			aModelDocument.AddSubHeader(
				Txt.Get("OnlineContactEbics_ReportContainerSubHeader"));
			aModelDocument.AddDictionaryEntry(
				Txt.Get("OnlineContactEbics_ReportContainerType"),
				OnlineContactEbicsContainerTypeConverter.GetDescription(ContainerType));
			aModelDocument.AddDictionaryEntry(
				Txt.Get("OnlineContactEbics_ReportSrzID"),
				ServiceCenterId);

			// Add print descriptions for associated accounts.
			CreateReportAddAccts(aModelDocument);

			return aModelDocument;
		}

		//= GetTableValue =========================================================================

		/// <summary>
		/// Gets a TableModel column value for the specified columnTag.
		/// </summary>
		/// <returns>The column value.</returns>
		/// <param name="sColumnTag">The tag to identify the column.</param>
		public override object GetTableValue(string sColumnTag)
		{
			object oValue = null;
			switch (sColumnTag)
			{
			case "BankingHostID":
				oValue = HostID;
				break;

			case "BankingProtocolVersion":
				oValue = EbicsVersionConverter.GetVersionNumber((EbicsVersion)Version);
				break;

			default:
				oValue = base.GetTableValue(sColumnTag);
				break;
			}

			return oValue;
		}

		//=========================================================================================
		//= EBICS-specific methods
		//=========================================================================================

		/// <summary>
		/// Converts an EBICS protocol entry to an OutboxOrder protocol entry.
		/// </summary>
		internal static OutboxOrderProtocolEntry ConvertProtocolEntry(EbicsProtocolEntry aEbicsProtocolEntry, string sOrderReference)
		{
			//----------------------------------------------------
			// Skip protocol entries that don't have an OrderID
			//----------------------------------------------------

			if (string.IsNullOrEmpty(sOrderReference))
				return null;

			//-----------------------------------------------------------------
			// Generate an OutboxOrderState and text for the protocol entry.
			//-----------------------------------------------------------------

			OutboxOrderState nOrderState;
			bool fUpdateStatus;
			// A result code of 0 or more is read as a PTK/HAC numeric result. A negative code
			// means the entry has none, and the HAC action text and reason code decide the state.
			if (aEbicsProtocolEntry.ResultCode >= 0)
				nOrderState = _GetOrderStateFromResultCode(aEbicsProtocolEntry.ResultCode, out fUpdateStatus);
			else
				nOrderState = _GetOrderStateFromActionTextHAC(aEbicsProtocolEntry.ActionText, aEbicsProtocolEntry.ExternalReasonCode, out fUpdateStatus);

			// When the bank sent no text, the action, the reason code and the display file are
			// combined on separate lines. If all three are empty, the text stays empty.
			string sOrderReferenceText = aEbicsProtocolEntry.Text;
			if (string.IsNullOrEmpty(sOrderReferenceText))
			{
				StringBuilder aOrderReferenceText = new StringBuilder();

				if (!string.IsNullOrEmpty(aEbicsProtocolEntry.ActionText))
					aOrderReferenceText.AppendLine(aEbicsProtocolEntry.ActionText);
				if (!string.IsNullOrEmpty(aEbicsProtocolEntry.ExternalReasonCode))
					aOrderReferenceText.AppendLine(aEbicsProtocolEntry.ExternalReasonCode);
				if (!string.IsNullOrEmpty(aEbicsProtocolEntry.DisplayFile))
					aOrderReferenceText.AppendLine(aEbicsProtocolEntry.DisplayFile);

				sOrderReferenceText = aOrderReferenceText.ToString();
			}

			DateTime tUpdateDateTime = aEbicsProtocolEntry.TimeStamp;
			// Protocol time stamps with a known Kind are converted to local time and then marked
			// Unspecified, so that they compare with the Unspecified local times used in the
			// outbox. Unspecified stamps are taken as already local.
			if (tUpdateDateTime.Kind != DateTimeKind.Unspecified)
			{
				tUpdateDateTime = tUpdateDateTime.ToLocalTime();
				tUpdateDateTime = DateTime.SpecifyKind(tUpdateDateTime, DateTimeKind.Unspecified);
			}

			return new OutboxOrderProtocolEntry(
				tUpdateDateTime, sOrderReference, nOrderState, sOrderReferenceText, fUpdateStatus);
		}

		/// <summary>
		/// Authenticates with the EBICS security medium.
		/// </summary>
		/// <returns>The selected security medium, or <c>null</c> on failure.</returns>
		private IEbicsSecurityMedium _Authenticate()
		{
			IEbicsSecurityMedium aSecMedium = m_aEbicsContact.CreateSecurityMedium();
			if (aSecMedium == null)
			{
				Script.DocketAppend(OnlineDocketIcon.Error, Txt.Get("OnlineContactEbics_CannotCreateSecurityMedium"));
				return null;
			}

			// The loop keeps prompting until the medium can be selected. Each pass asks the user
			// to insert or name the medium again. A cancelled prompt, a mobile app or an
			// unattended model ends the loop with null. This means a medium that never becomes
			// available keeps an interactive user in the loop until they cancel.
			while (aSecMedium.State == EbicsSecurityMediumState.Null)
				{
				bool fSuccess = aSecMedium.Select(m_aEbicsContact.SecurityMediumID);
				if (fSuccess)
					break;

				// If we're running Unattended, treat the missing security medium as a fatal error.
				if (App.Singleton.IsMobile || this.Model.Unattended)
					{
					Script.DocketAppend(OnlineDocketIcon.Error, Txt.Get("OnlineContactEbics_SecurityMediumMissing"));
					return null;
					}

			// Prompt for the security ID.
			AuthCredential aAuthCredential = new AuthCredential()
				{
				Caption = Txt.Get("OnlineContactEbics_SecurityMediumRequired"),
				Prompt = Txt.Get("OnlineContactEbics_SecurityMediumPrompt"),
				Flags = AuthCredentialFlags.Visible | AuthCredentialFlags.Editable
				};

				if (!Script.GetCredential(aAuthCredential, this))
					return null;
				}

				// State Selected means the medium is already usable without a PIN, so the PIN
				// handling below is skipped.
				if (aSecMedium.State != EbicsSecurityMediumState.Selected)
				{
					bool fAuthenticated;
					string sPin = GetStoredPin();
					// With no stored PIN, a class 2 reader authenticates on its own keypad. Any
					// other medium asks for the PIN through GetPinForContact. The 99 passed there
					// is handed on unchanged.
					if (string.IsNullOrEmpty(sPin))
					{
						IEbicsSecurityMediumClass2 aClass2 = aSecMedium as IEbicsSecurityMediumClass2;
						if ((aClass2 != null) && aClass2.IsClass2)
						{
								Script.DocketAppend(OnlineDocketIcon.Info, Txt.Get("OnlineContactEbics_Class2Prompt"));
								fAuthenticated = aClass2.AuthenticateSecure();
								// Only a cancel by the user stops here. Any other class 2 failure
								// falls through to the common failure handling below, which also
								// disputes the stored PIN.
								if (!fAuthenticated && (aSecMedium.LastError == EbicsSecurityMediumErrorCode.Cancelled))
								{
									// Each early return after a successful Select releases the
									// medium. Callers own the medium only when a non-null value is
									// returned, and must release it then.
									aSecMedium.Release();
									return null;
								}
						}
						else
						{
							sPin = GetPinForContact(null, 99);
							if (sPin == null)
							{
								aSecMedium.Release();
								return null;
							}

							// Use the users entered contact pin to load the card
							fAuthenticated = aSecMedium.Authenticate(sPin);
						}
					}
					else
					{
						// Use our saved contact pin to load the card
						fAuthenticated = aSecMedium.Authenticate(sPin);
					}

				if (!fAuthenticated)
					{
					// DisputePin is called whenever authentication fails, and ApprovePin whenever
					// it succeeds. The base class uses these calls to treat a PIN as good or bad.
					DisputePin();
					string sErrorText = EbicsSecurityMediumError.GetLastErrorText(aSecMedium);
					Script.DocketAppend(OnlineDocketIcon.Error, sErrorText);
					aSecMedium.Release();
					return null;
					}
				ApprovePin();	// Approve the PIN
				}
			return aSecMedium;
		}

		/// <summary>
		/// Authenticates (unblocks) the signature key of our EBICS security medium, if applicable.
		/// </summary>
		/// <returns>The <see cref="OnlineContactResult"/> of the operation.</returns>
		private OnlineContactResult _AuthenticateSignaturePIN()
		{
		// With the NoCards OEM flag set, no signature PIN is ever requested, and orders go out as
		// if the medium had no separate signature PIN.
		if (ModelOEM.NoCards)
			return OnlineContactResult.NotSupportedContinue;
			IEbicsSecurityMediumSignaturePin aSignaturePin = m_aSecMedium as IEbicsSecurityMediumSignaturePin;
			if (aSignaturePin == null)
				return OnlineContactResult.NotSupportedContinue;

			// A signature PIN that was already set on the medium is reused for every further order
			// in the same connection, so the user is asked only once.
			if (aSignaturePin.HaveSignaturePIN)
				return OnlineContactResult.SuccessContinue;

			// An unattended run cannot prompt. CancelDisconnect ends the whole session, because
			// every further order would need the same PIN.
			if (this.Model.Unattended)
				{
				Script.DocketAppend(OnlineDocketIcon.Error, Txt.Get("OnlineContactEbics_SignaturePinRequired"));
				return OnlineContactResult.CancelDisconnect;
				}

			IEbicsSecurityMediumClass2 aClass2 = m_aSecMedium as IEbicsSecurityMediumClass2;
			// Class 2 readers take the PIN on their own keypad, so only a hint goes to the docket
			// and no value is passed to SetSignaturePIN.
			if ((aClass2 != null) && aClass2.IsClass2)
				Script.DocketAppend(OnlineDocketIcon.Info, Txt.Get("OnlineContactEbics_SignaturePinClass2Prompt"));
			else
				{
				AuthCredential aSignaturePinCredential = new AuthCredential()
					{
					Caption = ContactName,
					Prompt = Txt.Get("OnlineContactEbics_SignaturePinPrompt"),
					SecretLabel = Txt.Get("OnlineContactEbics_SignaturePinLabel"),
					SecretMaxLength = 12,
					Flags = AuthCredentialFlags.Secret
					};
				if (!Script.GetCredential(aSignaturePinCredential, this))
					return OnlineContactResult.CancelDisconnect;

				aSignaturePin.SetSignaturePIN(aSignaturePinCredential.SecretValue);
				}
			return OnlineContactResult.SuccessContinue;
		}

		private EbicsErrorClass _AppendEbicsOrderResult(EbicsOrder aOrder)
		{
			// A security-medium failure has no meaningful EBICS return codes, so the medium's own
			// last error text is shown and the return codes are not examined.
			if (aOrder.ErrorClass == EbicsErrorClass.SecurityMediumError)
				{
				Script.DocketAppend(OnlineDocketIcon.Error, EbicsSecurityMediumError.GetLastErrorText(m_aSecMedium));
				return EbicsErrorClass.SecurityMediumError;
				}

			// Append any return code(s) received.
			EbicsErrorClass nTechnicalErrorClass = (EbicsErrorClass)(-1);
			EbicsErrorClass nBusinessErrorClass = (EbicsErrorClass)(-1);
			if (aOrder.TechnicalReturnCode != null)
				{
				// A technical code of "000000" is only worth showing when no business code
				// follows. Otherwise the business code alone tells the user the outcome, and the
				// docket does not show two lines for one order.
				if (aOrder.TechnicalReturnCode.ReturnCode != "000000" || aOrder.BusinessReturnCode == null)
					_AppendReturnCode(aOrder.TechnicalReturnCode, aOrder.OrderType);

				nTechnicalErrorClass = aOrder.TechnicalReturnCode.ErrorClass;
				}
			if (aOrder.BusinessReturnCode != null)
				{
				_AppendReturnCode(aOrder.BusinessReturnCode, aOrder.OrderType);

				// Business code "090005" is treated as Ok here, so an empty download counts as
				// success and not as a business error. That keeps the "worst of both" result below
				// Technical, so a day without new data does not turn into ErrorContinue in
				// _GetResult.
				nBusinessErrorClass =
					(aOrder.BusinessReturnCode.ReturnCode == "090005")	// No data avaliable
						? EbicsErrorClass.Information
						: aOrder.BusinessReturnCode.ErrorClass;
				}

			// Return the 'worst' of both error classes.
			return (nBusinessErrorClass > nTechnicalErrorClass)
				? nBusinessErrorClass
				: nTechnicalErrorClass;
		}

		private void _AppendReturnCode(EbicsReturnCode aReturnCode, string sOrderType)
		{
			OnlineDocketIcon nIcon = _GetDocketIcon(aReturnCode, sOrderType);
			Script.DocketAppend(nIcon, aReturnCode.ToString());
		}

		private OnlineDocketIcon _GetDocketIcon(EbicsReturnCode aReturnCode, string sOrderType)
		{
			// For VMK only, some return codes that signal no data are shown as info, not as
			// errors.
			if (sOrderType == "VMK")
			{
				if (aReturnCode.BusinessReturnCode)
				{
					if (aReturnCode.ReturnCode == "090003")
						return OnlineDocketIcon.Info;
				}
				else
				{
					if (aReturnCode.ReturnCode == "091005" || aReturnCode.ReturnCode == "091006")
						return OnlineDocketIcon.Info;
				}
			}
		
			// "No data" business code 090005 is shown as success for every order type.
			if (aReturnCode.BusinessReturnCode && aReturnCode.ReturnCode == "090005")
				return OnlineDocketIcon.Success;

			OnlineDocketIcon nIcon = OnlineDocketIcon.None;
			switch (aReturnCode.ErrorClass)
				{
				case EbicsErrorClass.Information:
				case EbicsErrorClass.Warning:
					nIcon = OnlineDocketIcon.Success;
					break;

				case EbicsErrorClass.RecoverableError:
				case EbicsErrorClass.NonRecoverableError:
					nIcon = OnlineDocketIcon.Error;
					break;

				case EbicsErrorClass.Note:
					nIcon = OnlineDocketIcon.Info;
					break;
				}
			return nIcon;

		}

		private Acct _MakeAcct(EbicsAddressInfo aAddressInfo, EbicsAccountInfo aAcctInfo)
			{
			// Account info with neither an account number nor an IBAN cannot identify an account.
			if ((aAcctInfo == null) || ((aAcctInfo.AcctNo == null) && (aAcctInfo.IBAN == null)))
				return null;
			Acct aAcct = new Acct(Model, AcctTypes.Bank)
				{
				CountryCode = WorldInfo.DefaultCountryCode,
				BankCode = aAcctInfo.BankCode,
				AcctNo = aAcctInfo.AcctNo,
				CurrencyCode = (aAcctInfo.Currency != null) ? aAcctInfo.Currency : WorldInfo.DefaultCurrencyCode,
				AcctName = ContactName + " " + aAcctInfo.AcctNo,
				Contact = this,
				OpeningDate = OpeningDate,
				AcctHolderName = Model.Trim(aAcctInfo.AccountHolder)
				};

				if (aAddressInfo != null)
				{
				if (string.IsNullOrEmpty(aAcct.AcctHolderName))
					aAcct.AcctHolderName = aAddressInfo.Name;
				aAcct.AcctHolderStreetName = aAddressInfo.Street;
				aAcct.AcctHolderTownName = Model.Trim(aAddressInfo.PostCode + " " + aAddressInfo.City);
				}
			// A valid BIC overrides the country from the IBAN. Invalid values are not stored.
			if (SepaIBAN.IsValid(aAcctInfo.IBAN))
				{
				aAcct.CountryCode = SepaIBAN.GetCountryCode(aAcctInfo.IBAN);
				aAcct.IBAN = aAcctInfo.IBAN;
				}
			if (SepaBIC.IsValid(aAcctInfo.BIC))
				{
				aAcct.CountryCode = SepaBIC.GetCountryCode(aAcctInfo.BIC);
				aAcct.BIC = aAcctInfo.BIC;
				}
				return aAcct;
			}

		private string _GetSepaRemittParam(string sParameterTag)
		{
			switch (sParameterTag)
			{
			case "MaxNo_PaymtPurposeChars":
				// Purpose text limit for SEPA orders: one line of 140 characters.
				return 140.ToString();

			case "MaxNo_PaymtPurposeLines":
				return "1";

			case "Supported_PainFormats":
				return "pain.001.001.03";

			case "Supported_PurposeCodes":
				// All known purpose codes, separated by colons.
				return string.Join(":", SepaPurposeCodeConverter.GetAllCodes());

			default:
				return null;
			}
		}
		private string _GetSepaDirDebParam(string sParameterTag)
		{
			switch (sParameterTag)
			{
			case "MaxNo_PaymtPurposeChars":
				return 140.ToString();

			case "MaxNo_PaymtPurposeLines":
				return "1";

			case "Supported_PainFormats":
				return "pain.008.001.02";

			default:
				return null;
			}
		}

		private string _GetSepaInstPaymtParam(string sParameterTag)
		{
			if (sParameterTag == "Supported_PainFormats")
			{
				return "pain.001.001.03";
			}
			return _GetSepaRemittParam(sParameterTag);
		}
		private string _GetSepaUrgntPaymtParam(string sParameterTag)
		{
			if (sParameterTag == "Supported_PainFormats")
			{
				return "pain.001.001.03";
			}
			return _GetSepaRemittParam(sParameterTag);
		}

		private EbicsOrder _BuildOrderSEPA(Acct aAcct, OutboxOrder aOrder)
		{
			// Extract the inner SEPA message from the AcctFormRequest XML.
			XmlNodeReader aNodeReader = new XmlNodeReader(aOrder.OrderData);
			// The order XML wraps the SEPA document in an element named after OrderTag. The reader
			// must be placed on the inner document before it is parsed.
			aNodeReader.ReadStartElement(aOrder.OrderTag);
			SepaDocument aSepaDocument = SepaDocument.NewDocumentXml(aNodeReader);
			aNodeReader.ReadEndElement();
			aNodeReader.Close();

			// Count the number of SEPA transactions so we can decide whether to use a container or not.
			SepaPaymentInitiation aPain = (SepaPaymentInitiation)aSepaDocument.Message;
			int nSepaTransactions = aPain.NumberOfTransactions;

			// For a service center, the initiating party is given the service center ID under
			// scheme "SRZ", issuer "DK". This is done before serialising so that it ends up in the
			// uploaded data.
			if (ContainerType == OnlineContactEbicsContainerType.ServiceCenter)
			{
				SepaOtherId aOtherId = aPain.InitiatingParty.OtherIdentification;
				aOtherId.Identification = ServiceCenterId;
				aOtherId.SchemeNameProprietary = "SRZ";
				aOtherId.Issuer = "DK";
			}

			// Convert the SEPA order into an EBICS data buffer.
			EbicsDataBuffer aOrderData = EbicsOrderSepa.CreateSepaOrderData(aSepaDocument);

			// Wrap the order data in an EBICS XML container, if requested.
			if (ContainerType == OnlineContactEbicsContainerType.Container || ContainerType == OnlineContactEbicsContainerType.ServiceCenter)
				{
				EbicsXmlContainer aContainer = new EbicsXmlContainer(null, null);
				aContainer.AddMessage(aOrderData);
				aContainer.SenderId = m_aEbicsContact.UserID;
				aOrderData = aContainer.ToBuffer(EbicsVersion.H004);
				}

			//------------------------------------------------------
			// Determine the correct EBICS order type to use.
			//------------------------------------------------------

			string sOrderType = null;

			// Determine whether we need to request a 'verification of payee'
			// (VoP) on this order and whether we're allowed to do so.
			bool fVopOptIn =
				VopSupported &&
				((nSepaTransactions == 1) || aOrder.VopOptInPreferred);

			switch (aOrder.OrderType)
				{
				case OutboxOrderType.SepaSingRemitt:
				case OutboxOrderType.SepaMultRemitt:
					sOrderType = _GetCreditTransferOrderType(fVopOptIn);
					break;

				case OutboxOrderType.SepaInstPaymt:
				case OutboxOrderType.SepaMultInstPaymt:
					sOrderType = _GetInstPaymtOrderType(fVopOptIn);
					break;

				case OutboxOrderType.SepaSingDirDeb:
				case OutboxOrderType.SepaMultDirDeb:
					sOrderType = _GetDirectDebitOrderType();
					break;

				case OutboxOrderType.SepaSingDirDebB2B:
				case OutboxOrderType.SepaMultDirDebB2B:
					sOrderType = _GetBusinessDebitOrderType();
					break;

				case OutboxOrderType.SepaUrgntPaymt:
					sOrderType = "CCU";		// Credit transfer, urgent (Eilüberweisung)
					break;

				case OutboxOrderType.IntRemittIso20022:
				case OutboxOrderType.MultIntRemittIso20022:
					sOrderType = "AXZ";      // Credit transfer, non-SEPA (ZZ01)
					break;
				}
			// Combinations with no EBICS order type, such as VoP or instant payments in plain
			// container mode, return null. OnSendOrder then reports the order as unsupported and
			// puts it back to Active.
			if (sOrderType == null)
				return null;

			//------------------------------------------------------

			// Generate an EBICS order for the request.
			return _BuildUploadOrder(sOrderType, aOrderData);
		}

		private string _GetCreditTransferOrderType(bool fOptIn)
		{
			string sOrderType = null;

			// Order types by container mode and VoP: Plain gives CTV or CCT, Container gives none
			// or CCC, ServiceCenter gives VCS or CCS.
			if (fOptIn)
			{
				switch (ContainerType)
				{
				case OnlineContactEbicsContainerType.Plain:
					sOrderType = "CTV";
					break;

				case OnlineContactEbicsContainerType.Container:
					sOrderType = null;                  // We don't have a BVC
					break;

				case OnlineContactEbicsContainerType.ServiceCenter:
					sOrderType = "VCS";
					break;
				}
			}
			else
			{
				switch (ContainerType)
				{
				case OnlineContactEbicsContainerType.Plain:
					sOrderType = "CCT";
					break;

				case OnlineContactEbicsContainerType.Container:
					sOrderType = "CCC";
					break;

				case OnlineContactEbicsContainerType.ServiceCenter:
					sOrderType = "CCS";
					break;
				}
			}

			return sOrderType;
		}

		private string _GetInstPaymtOrderType(bool fOptIn)
		{
			string sOrderType = null;

			// Instant payments: Plain gives CIV or CIP, ServiceCenter gives VIS or CIS. Container
			// mode has no order type either way.
			if (fOptIn)
			{
				switch (ContainerType)
				{
				case OnlineContactEbicsContainerType.Plain:
					sOrderType = "CIV";
					break;

				case OnlineContactEbicsContainerType.Container:
					sOrderType = null;                  // We don't have a BVC
					break;

				case OnlineContactEbicsContainerType.ServiceCenter:
					sOrderType = "VIS";
					break;
				}
			}
			else
			{
				switch (ContainerType)
				{
				case OnlineContactEbicsContainerType.Plain:
					sOrderType = "CIP";
					break;

				case OnlineContactEbicsContainerType.Container:
					sOrderType = null;
					break;

				case OnlineContactEbicsContainerType.ServiceCenter:
					sOrderType = "CIS";
					break;
				}
			}

			return sOrderType;
		}

		private string _GetDirectDebitOrderType()
		{
			// Direct debit order types: Plain gives CDD, Container gives CDC, ServiceCenter gives
			// CDS.
			switch (ContainerType)
			{
			case OnlineContactEbicsContainerType.Plain:
				return "CDD";

			case OnlineContactEbicsContainerType.Container:
				return "CDC";

			case OnlineContactEbicsContainerType.ServiceCenter:
				return "CDS";
			}

			return null;
		}

		private string _GetBusinessDebitOrderType()
		{
			// B2B direct debit order types: Plain gives CDB, Container gives C2C, ServiceCenter
			// gives C2S.
			switch (ContainerType)
			{
			case OnlineContactEbicsContainerType.Plain:
				return "CDB";

			case OnlineContactEbicsContainerType.Container:
				return "C2C";

			case OnlineContactEbicsContainerType.ServiceCenter:
				return "C2S";
			}

			return null;
		}

		private EbicsOrder _BuildOrderAZV(Acct aAcct, OutboxOrder aOrder)
		{
			XmlNodeReader aNodeReader = new XmlNodeReader(aOrder.OrderData);
			aNodeReader.ReadStartElement(aOrder.OrderTag);

			// Leading account elements are skipped in this order. Only the Base64 DTAZV data
			// record is uploaded.
			if (aNodeReader.IsStartElement("OrderingCustAcct"))
				aNodeReader.Skip();

			if (aNodeReader.IsStartElement("PayeeAcctID"))
				aNodeReader.Skip();

			byte[] vOrderData = Convert.FromBase64String(aNodeReader.ReadElementString("DTAZV_DataRec"));
			aNodeReader.ReadEndElement();
			aNodeReader.Close();

			// Generate an EBICS order for the request.
			return _BuildUploadOrder("AZV", new EbicsDataBuffer(vOrderData));
		}

		private EbicsOrder _BuildUploadOrder(string sOrderType, EbicsDataBuffer aOrderData)
		{
			EbicsOrder aEbicsOrder = new EbicsOrder(sOrderType, EbicsTransferType.Upload)
			{
				AuthorisationLevel = AuthorisationLevel,
				OrderData = aOrderData,
				OrderParams = new EbicsStandardOrderParams()
			};

			return aEbicsOrder;
		}

		private EbicsErrorClass _SendOrder(EbicsOrder aOrder)
		{
			EbicsErrorClass nError;

			try
			{
				// The class returned by Send is replaced by the class derived from the order's
				// return codes, so that "no data" (090005) counts as Ok here too.
				nError = m_aEbicsContact.Send(aOrder, m_aSecMedium);
				nError = _AppendEbicsOrderResult(aOrder);
			}
			catch (Exception ex)
			{
				App.Singleton.Logging.Exception(ex, "_SendOrder");
				Script.TraceAppendLine(TraceLevel.Error, "---- Exception");
				Script.TraceAppendLine(TraceLevel.Error, ex.ToString());

				Script.DocketAppend(OnlineDocketIcon.Fatal, Txt.GetExceptionText(ex));

				// If the exception came in the initialisation phase, no order data has been
				// transferred yet. The order is then reported with the private error class 101,
				// which OnSendOrder maps back to Active so that it can be sent again. Any other
				// failure, after a segment was transferred or with no transaction state, may have
				// left the order on the bank side and leaves it Indeterminate.
				if (aOrder.TransactionState == EbicsTransactionState.InitialisationRequest)
					nError = EBICSERRORCLASS_INITIALISATIONERROR;
				else
					nError = EbicsErrorClass.Undefined;
			}

			return nError;
		}

		private static OnlineContactResult _GetResult(EbicsErrorClass nErrorClass)
		{
			switch (nErrorClass)
			{
			case EbicsErrorClass.Information:
			case EbicsErrorClass.Warning:
			case EbicsErrorClass.Note:
				return OnlineContactResult.SuccessContinue;

			case EbicsErrorClass.RecoverableError:
			case EbicsErrorClass.NonRecoverableError:
				return OnlineContactResult.ErrorContinue;
			}

			return OnlineContactResult.ErrorDisconnect;
		}

		#region >>> EBICS -> OutboxOrderState <<<

		private static OutboxOrderState _GetOrderStateFromResultCode(int nResultCode, out bool fForceStatusUpdate)
		{
			OutboxOrderState nState;
			switch (nResultCode)
			{
			case -1:
			case 1:
			case 4:
			case 5:
			case 21:
			case 24:
			case 39:
			case 40:
			case 47:
				nState = OutboxOrderState.Succeeded;
				break;

			case  33:
			case 38:
				nState = OutboxOrderState.SucceededInfo;
				break;

			case 42:
			case 43:
			case 45:
			case 46:
			case 57:
				nState = OutboxOrderState.SucceededInfo;
				break;

			case  7:
			case 22:
			case 23:
			case 26:
			case 29:
				nState = OutboxOrderState.SucceededWarning;
				break;

			case  2:
			case 25:
			case 27:
			case 28:
			case 30:
			case 31:
			case 32:
			case 34:
			case 35:
			case 36:
			case 37:
			case 44:
			case 51:
			case 52:
			case 53:
			case 54:
			case 55:
			case 56:
			case 58:
			case 71:
			case 72:
				nState = OutboxOrderState.Failed;
				break;

			// Result codes not listed, including 0 and anything above 72, give Indeterminate.
			default:
				nState = OutboxOrderState.Indeterminate;
				break;
			}

			// Numeric PTK result codes never force a status update. Only the HAC final actions do.
			fForceStatusUpdate = false;
			return nState;
		}

		private static OutboxOrderState _GetOrderStateFromActionTextHAC(string sActionText, string sExternalReasonCode, out bool fForceStatusUpdate)
		{
			OutboxOrderState nState = OutboxOrderState.None;
			fForceStatusUpdate = false;

			switch (sActionText)
			{
			case "FILE_UPLOAD":
			case "ES_DOWNLOAD":
			case "FILE_DOWNLOAD":
			case "ES_UPLOAD":
			case "ES_VERIFICATION":
			case "VEU_FORWARDING":
			case "VEU_VERIFICATION":
			case "VEU_CANCEL_ORDER":
			case "VEU_VERIFICATION_END":
				nState = _GetOrderStateFromExternalReasonCode(sExternalReasonCode);
				break;

			case "ORDER_HAC_FINAL_POS":
				nState = OutboxOrderState.Succeeded;
				// Final HAC actions force a status update, so the order state is overwritten even
				// if an earlier entry had already set it. Intermediate actions never force it.
				fForceStatusUpdate = true;
				break;

			case "ORDER_HAC_FINAL_NEG":
				nState = OutboxOrderState.Failed;
				fForceStatusUpdate = true;
				break;

			// ADDITIONAL entries, and every action text not listed, give state None, so they carry
			// text but no state change.
			case "ADDITIONAL":
				break;
			}

			return nState;
		}

		private static OutboxOrderState _GetOrderStateFromExternalReasonCode(string sExternalReasonCode)
		{
			// A missing reason code gives None, so the entry does not change the order state. An
			// unknown code gives Indeterminate.
			if (sExternalReasonCode == null)
				return OutboxOrderState.None;

			switch (sExternalReasonCode)
			{
			case "DS01":
			case "TS01":
			case "DS07":
			case "TS04":
				return OutboxOrderState.Succeeded;

			case "DS05":
			case "DS06":
			case "TD01":
			case "DS02":
				return OutboxOrderState.SucceededInfo;

			case "DS0A":
			case "DS15":
			case "DS26":
			case "ID01":
				return OutboxOrderState.SucceededWarning;

			case "DS03":
			case "DS04":
			case "DS08":
			case "DS09":
			case "DS10":
			case "DS11":
			case "DS12":
			case "DS13":
			case "DS14":
			case "DS16":
			case "DS17":
			case "DS18":
			case "DS19":
			case "DS20":
			case "DS21":
			case "DS22":
			case "DS23":
			case "DS24":
			case "DS25":
			case "DS27":
			case "AM21":
			case "DS0B":
			case "DS0C":
			case "DS0D":
			case "DS0E":
			case "DS0F":
			case "DS0G":
			case "DS0H":
			case "TA01":
			case "TD02":
			case "TD03":
				return OutboxOrderState.Failed;
			}

			return OutboxOrderState.Indeterminate;
		}

		#endregion -- EBICS -> OutboxOrderState -------------

		/// <summary>
		/// Gets or sets the contact's descriptive name.
		/// </summary>
		/// <value>The contact's descriptive name.</value>
		public override string ContactName
			{
			get
				{
				string sName = m_aEbicsContact.ContactName;
				if (m_fExternal)
					sName += " " + EXTERNAL;
				return sName;
				}
			set
				{
				string sNewName = Trim(value);
				// The display name has " (extern)" appended for external contacts. The suffix is
				// removed on setting so that it is never stored in the contact name.
				if (sNewName.EndsWith(EXTERNAL))
					{
					sNewName = sNewName.Substring(0, sNewName.Length - EXTERNAL.Length);
					sNewName = Trim(sNewName);
					}
				if (sNewName != m_aEbicsContact.ContactName)
					m_aEbicsContact.ContactName = sNewName;
				}
			}

		/// <summary>
		/// Gets or sets the default authorization level to use when sending orders
		/// (relevant for corporate EBICS users).
		/// </summary>
		/// <value>The authorization level.</value>
		public EbicsAuthorisationLevel AuthorisationLevel
			{
			get
				{
				EbicsAuthorisationLevel nAuthLevel = m_aEbicsContact.DefaultAuthorisationLevel;
				// The out-of-band flag only applies when the bank level is Transport. Setting
				// a level removes the flag, so a user's explicit choice wins.
				if (nAuthLevel == EbicsAuthorisationLevel.Transport)
				{
					object oParam = m_aEbicsContact.Parameters[PARAM_OUTOFBANDAUTHORISATION];
					if (oParam != null && (bool)oParam)
						nAuthLevel = EbicsAuthorisationLevel.Unsigned;
				}
				return nAuthLevel;
				}
			set
				{
				m_aEbicsContact.DefaultAuthorisationLevel = value;
				m_aEbicsContact.Parameters.Remove(PARAM_OUTOFBANDAUTHORISATION);
				}
			}

		/// <summary>
		/// Gets or sets a value indicating whether interim transaction reports
		/// are downloaded.
		/// </summary>
		/// <value><c>true</c> if interim transaction reports are needed; <c>false</c> otherwise.</value>
		public bool InterimTransactionReports
			{
			get
				{
				object oParam = m_aEbicsContact.Parameters[PARAM_INTERIMTRANSACTIONREPORTS];
				return (oParam != null) ? (bool)oParam : true;
				}
			set
				{
				m_aEbicsContact.Parameters[PARAM_INTERIMTRANSACTIONREPORTS] = value;
				}
			}

		/// <summary>
		/// Gets or sets a value indicating whether the bank performs batch execution
		/// reports using statement of account messages (BES messages).
		/// </summary>
		/// <value><c>true</c> if batch execution reports are needed; <c>false</c> otherwise.</value>
		public bool BatchExecutionReports
			{
			get
				{
				object oParam = m_aEbicsContact.Parameters[PARAM_BATCHEXECUTIONREPORTS];
				return (oParam != null) ? (bool)oParam : false;
				}
			set
				{
				m_aEbicsContact.Parameters[PARAM_BATCHEXECUTIONREPORTS] = value;
				}
			}

		/// <summary>
		/// Gets or sets a value indicating whether we should download the protocol.
		/// </summary>
		/// <value><c>true</c> if we should download the protocol; <c>false</c> otherwise.</value>
		public bool ProtocolDownloads
			{
			get
				{
				object oParam = m_aEbicsContact.Parameters[PARAM_PROTOCOLDOWNLOADS];
				return (oParam != null) ? (bool)oParam : true;
				}
			set
				{
				m_aEbicsContact.Parameters[PARAM_PROTOCOLDOWNLOADS] = value;
				}
			}

		/// <summary>
		/// Gets or sets the type of orders to use for requesting account statements.
		/// </summary>
		/// <value>A valid EBICS order type describing the format of the
		/// requested statement of account.  For example, C53 for camt.053
		/// or STA for MT940.</value>
		public string StatementOrderType
			{
			get
				{
				// Order of precedence: the spooler's value, then the stored attribute, then the
				// built-in default. The setter writes both places so that they stay in step.
				return m_aEbicsContact.SpoolerOrderTypeC53 ?? GetAttribute(PARAM_STATEMENTORDERTYPE) ?? "C53";
				}
			set
				{
				SetAttribute(PARAM_STATEMENTORDERTYPE, value);
				m_aEbicsContact.SpoolerOrderTypeC53 = value;
				}
			}

		/// <summary>
		/// Gets or sets the type of orders to use for requesting account reports.
		/// </summary>
		/// <value>A valid EBICS order type describing the format of the
		/// interim account report.  For example, C52 for camt.052</value>
		public string ReportOrderType
			{
			get
				{
				return m_aEbicsContact.SpoolerOrderTypeC52 ?? GetAttribute(PARAM_REPORTORDERTYPE) ?? "C52";
				}
			set
				{
				SetAttribute(PARAM_REPORTORDERTYPE, value);
				m_aEbicsContact.SpoolerOrderTypeC52 = value;
				}
			}

		/// <summary>
		/// Gets or sets the type of orders to use for requesting transaction protocols.
		/// </summary>
		/// <value>A valid EBICS order type describing the format of the
		/// transaction protocols.  For example, PTK or HAC.</value>
		public string ProtocolOrderType
			{
			get
				{
				return m_aEbicsContact.SpoolerOrderTypeHAC ?? GetAttribute(PARAM_PROTOCOLORDERTYPE) ?? "HAC";
				}
			set
				{
				SetAttribute(PARAM_PROTOCOLORDERTYPE, value);
				m_aEbicsContact.SpoolerOrderTypeHAC = value;
				}
			}

		public bool PushNotifications
		{
			get
			{
				object oParam = m_aEbicsContact.Parameters[PARAM_PUSHNOTIFICATIONS];
				return (oParam != null) ? (bool)oParam : false;
			}
			set
			{
				m_aEbicsContact.Parameters[PARAM_PUSHNOTIFICATIONS] = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether to handle CAMT.053 orders as if they were AcctFile documents.
		/// </summary>
		/// <value><c>true</c> if orders of StatementOrderType CAMT.053 will be handled as AcctFile documents; otherwise, <c>false</c>.</value>
		public bool ImportC53asDocuments
			{
			get
				{
				// The NoAcctFiles OEM flag turns the import off whatever the stored setting says.
				if (ModelOEM.NoAcctFiles)
					return false;
				object oParam = m_aEbicsContact.Parameters[PARAM_IMPORTC53ASDOCUMENTS];
				return (oParam != null) ? (bool)oParam : true;
				}
			set
				{
				m_aEbicsContact.Parameters[PARAM_IMPORTC53ASDOCUMENTS] = value;
				}
			}

		/// <summary>
		/// Gets or sets the type of container to use for sending orders to the bank.
		/// </summary>
		/// <value>A <see cref="OnlineContactEbicsContainerType"/> value
		/// specifying the container policy.</value>
		public OnlineContactEbicsContainerType ContainerType
			{
			get
				{
				object oParam = m_aEbicsContact.Parameters[PARAM_CONTAINERTYPE];
				// The container type is stored as an int. A missing value means Plain.
				return (oParam != null) ? (OnlineContactEbicsContainerType)(int)oParam : OnlineContactEbicsContainerType.Plain;
				}
			set
				{
				m_aEbicsContact.Parameters[PARAM_CONTAINERTYPE] = (int)value;
				}
			}

		/// <summary>
		/// Gets or sets the Initiating Party ID to divert payments to and from the service center.
		/// </summary>
		/// <value>Service center ID</value>
		public string ServiceCenterId
			{
			get
				{
				object oParam = m_aEbicsContact.Parameters[PARAM_SERVICECENTERID];
				return (oParam != null) ? (string)oParam : null;
				}
			set
				{
				m_aEbicsContact.Parameters[PARAM_SERVICECENTERID] = value;
				}
			}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="T:Galvira.FinModel.OnlineContactEbics"/> is using verification of payee (VoP).
		/// </summary>
		/// <value><c>true</c> if using verification of payee; otherwise, <c>false</c>.</value>
		public bool VopSupported
			{
			get
				{
				object oParam = m_aEbicsContact.Parameters[PARAM_VOPSUPPORTED];
				if (oParam != null)
					return (bool)oParam;

				// VOP becomes mandatory in Oct 2025.
				return DateTime.Today >= new DateTime(2025, 10, 9); // VoP obligatory from 9 Oct 2025 (EU 2024/886)
				}
			set
				{
				m_aEbicsContact.Parameters[PARAM_VOPSUPPORTED] = value;
				}
			}

		/// <summary>
		/// Gets a value indicating whether the Vop Supported parameter is available.
		/// </summary>
		/// <value><c>true</c> if the Vop Supported parameter is available; otherwise, <c>false</c>.</value>
		public bool HaveVopSupportedParameter
			{
			get
				{
				return _HaveParameter(PARAM_VOPSUPPORTED);
				}
			}

		/// <summary>
		/// Clears any saved Vop Supported parameter.
		/// </summary>
		public void ClearVopSupportedParameter()
			{
			m_aEbicsContact.Parameters.Remove(PARAM_VOPSUPPORTED);
			}

		/// <summary>
		/// Gets or sets the BIC.
		/// </summary>
		/// <value>The bic.</value>
		public string BIC
			{
			get
				{
				return (string)m_aEbicsContact.Parameters[PARAM_BIC];
				}
			set
				{
				m_aEbicsContact.Parameters[PARAM_BIC] = value;
				}
			}

		/// <summary>
		/// Gets or sets the country code.
		/// </summary>
		/// <value>The country code e.g. DE</value>
		public override string CountryCode
			{
			get
				{
				return m_aEbicsContact.CountryCode;
				}
			set
				{
				m_aEbicsContact.CountryCode = value;
				}
			}

		/// <summary>
		/// Gets or sets the bank code.
		/// </summary>
		/// <value>The bank's national code (BLZ), e.g. 50010517</value>
		public override string BankCode
			{
			get
				{
				return (string)m_aEbicsContact.Parameters[PARAM_BANKCODE];
				}
			set
				{
				m_aEbicsContact.Parameters[PARAM_BANKCODE] = value;
				}
			}

		/// <summary>
		/// Gets or sets the user ID.
		/// </summary>
		/// <value>The user ID.</value>
		public override string UserID
			{
			get
				{
				return m_aEbicsContact.UserID;
				}
			set
				{
				string sNewValue = Trim(value);
				if (sNewValue != m_aEbicsContact.UserID)
					{
					try
						{
						m_aEbicsContact.UserID = sNewValue;
						// Changing the user, partner, host or URL makes the stored PIN and the HTD
						// invalid, so both are cleared. Both are cleared only when the value
						// really changed.
						ClearPin();
						ClearHTD();
						}
					catch (Exception ex)
						{
						App.Singleton.Logging.Exception(ex, "UserID");
						}
					}
				}
			}

		/// <summary>
		/// Gets or sets the partner ID.
		/// </summary>
		/// <value>The partner ID.</value>
		public override string CustomerID
			{
			get
				{
				return m_aEbicsContact.PartnerID;
				}
			set
				{
				string sNewValue = Trim(value);
				if (sNewValue != m_aEbicsContact.PartnerID)
					{
					try
						{
						m_aEbicsContact.PartnerID = sNewValue;
						ClearPin();
						ClearHTD();
						}
					catch (Exception ex)
						{
						App.Singleton.Logging.Exception(ex, "CustomerID");
						}
					}
				}
			}

		/// <summary>
		/// Gets or sets the host ID (i.e. the type of bank).
		/// </summary>
		/// <value>The host ID.</value>
		public string HostID
			{
			get
				{
				return m_aEbicsContact.HostID;
				}
			set
				{
				string sNewValue = Trim(value);
				if (sNewValue != m_aEbicsContact.HostID)
					{
					try
						{
						m_aEbicsContact.HostID = sNewValue;
						ClearPin();
						ClearHTD();
						}
					catch (Exception ex)
						{
						App.Singleton.Logging.Exception(ex, "HostID");
						}
					}
				}
			}

		/// <summary>
		/// Gets or sets the host's URI (i.e. its HTTPS endpoint.
		/// </summary>
		/// <value>The host URI.</value>
		public override string Internet
			{
			get
				{
				return m_aEbicsContact.HostURL;
				}
			set
				{
				string sNewValue = Trim(value);
				if (sNewValue != m_aEbicsContact.HostURL)
					{
					try
						{
						m_aEbicsContact.HostURL = sNewValue;
						ClearPin();
						ClearHTD();
						}
					catch
						{
						// Might not be a valid URI, just ignore this error.
						}
					}
				}
			}

		/// <summary>
		/// Gets or sets the EBICS version number.
		/// </summary>
		/// <value>The EBICS version number.</value>
		public int Version
			{
			get
				{
				return (int)m_aEbicsContact.Version;
				}
			set
				{
				EbicsVersion nNewValue = (EbicsVersion)value;
				if (m_aEbicsContact.Version != nNewValue)
					{
					// The HTD is encoded for one EBICS version, so a version change clears it. See
					// LoadHTD.
					m_aEbicsContact.Version = nNewValue;
					ClearHTD();
					}
				}
			}

		/// <summary>
		/// Gets or sets the name of the e-banking TAN procedure selected.
		/// Only relevant for certain TAN types.
		/// </summary>
		/// <value>The name of the TAN proccedure.</value>
		public override string TanProcedure
			{
			get
				{
				return null;
				}
			set
				{
				}
			}

		/// <summary>
		/// Gets the identification of our online security media.
		/// </summary>
		/// <value>The ID of the smart card, diskette, or HBCI external device.</value>
		public override string SecurityMediaID
			{
			get
				{
				return m_aEbicsContact.SecurityMediumID;
				}
			set
				{
				m_aEbicsContact.SecurityMediumID = Trim(value);
				}
			}

		/// <summary>
		/// Stores the PIN securely on the device and the OS.
		/// </summary>
		/// <param name="sPin">The PIN.</param>
		protected internal override void OnStorePin(string sPin)
			{
			if (m_fExternal)
				{
				// Save the PIN with the EBICS file spooler.
				EbicsFileSpooler.StorePassword(m_aEbicsContact, sPin);

				// Delete a PIN stored in AttrParam.
				SetAttribute("_PIN", null);
				}
			else
				{
				base.OnStorePin(sPin);
				}
			}

		/// <summary>
		/// Gets the PIN, after having been stored securely using <see cref="OnStorePin"/>.
		/// </summary>
		/// <returns>
		/// The PIN, or <c>null</c> if it hasn't been saved yet.
		/// </returns>
		protected internal override string OnGetStoredPin()
			{
			if (m_fExternal)
				{
				// Move a PIN stored the common way over to the EBICS file spooler,
				// otherwise read it from the EBICS file spooler.
				string sPin = base.OnGetStoredPin();
				if (sPin != null)
					OnStorePin(sPin);
				else
					sPin = EbicsFileSpooler.GetPassword(m_aEbicsContact);
				return sPin;
				}
			else
				{
				return base.OnGetStoredPin();
				}
			}

		/// <summary>
		/// Clears out the saved PIN any any caches.
		/// </summary>
		protected internal override void OnClearPin()
			{
			// The spooler secret is cleared too, so that an external contact does not keep
			// authenticating with the old PIN.
			m_aEbicsContact.SpoolerSecret = null;
			base.OnClearPin();
			}

		/// <summary>
		/// Sets an Ebics contact specific attribute value.
		/// </summary>
		/// <param name="sAttrName">An attribute name.</param>
		/// <param name="sAttrValue">An attribute value.</param>
		public override void SetAttribute(string sAttrName, string sAttrValue)
		{
			// Values are trimmed before being stored. Reading casts to string, so parameters
			// stored as bool or int must not be read through GetAttribute.
			m_aEbicsContact.Parameters[sAttrName] = Trim(sAttrValue);
		}
		/// <summary>
		/// Returns an Ebics contact specific attribute value.
		/// </summary>
		/// <param name="sAttrName">An attribute name.</param>
		/// <returns>An attribute value.</returns>
		public override string GetAttribute(string sAttrName)
		{
			return (string)m_aEbicsContact.Parameters[sAttrName];
		}

		private bool _HaveParameter(string sParameterName)
			{
			return m_aEbicsContact.Parameters[sParameterName] != null;
			}

		//=========================================================================================
		// External methods
		//=========================================================================================

		/// <summary>
		/// Determines whether this contact is external to the master database file.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is external; otherwise, <c>false</c>.
		/// </value>
		public bool IsExternal
		{
			get
			{
				return m_fExternal;
			}
		}

		/// <summary>
		/// Determines whether this contact is externalizable, i.e. it is internal.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is externalizable; otherwise, <c>false</c>.
		/// </value>
		public bool IsExternalizable
		{
			get
			{
				// Are we already external?
				if (m_fExternal)
					return false;

				// Is our keystore directly exportable?
				if (m_aEbicsContact.SecurityMediumType == EbicsSecurityMediumType.KeyStore)
					return false;

				// OK.
				if (!(m_aEbicsContact.ContactFolder is OnlineContactFolderEbics))
					return false;

				return true;
			}
		}

		/// <summary>
		/// Externalizes this instance, i.e. moves it out of the master database file and simplifies its keystore.
		/// </summary>
		/// <returns>
		/// 	<c>true</c> if the EBICS contact was successfully externalized;
		/// 	<c>false</c> otherwise.	
		/// </returns>
		public bool Externalize()
		{
			// Are we externalizable?
			if (!IsExternalizable)
				return false;

			//-------------------------------------------
			// Move the contact from one folder to another.
			//-------------------------------------------

			// Remove from the current folder.
			IEbicsContactFolder aFromFolder = m_aEbicsContact.ContactFolder;
			IEbicsContactFolder aToFolder = EbicsContactFolder.Default;

			// Removal comes before m_fExternal is changed and the contact is added to the new
			// folder, so the contact is never in two folders at once. A failure between the two
			// steps leaves it in neither.
			aFromFolder.Remove(m_aEbicsContact);

			// Change the folder.
			m_aEbicsContactFolder = aToFolder;
			m_fExternal = true;

			// Add to the new folder.
			aToFolder.Add(m_aEbicsContact);

			// Send notification.
			Model.Contacts.FireChanged();
			return true;
		}

		/// <summary>
		/// Internalizes this instance, i.e. moves it into the master database file.
		/// </summary>
		/// <returns>
		/// 	<c>true</c> if the EBICS contact was successfully externalized;
		/// 	<c>false</c> otherwise.	
		/// </returns>
		public bool Internalize()
		{
			// Are we already internal?
			if (!m_fExternal)
				return false;

			//-------------------------------------------
			// Move the contact from one folder to another.
			//-------------------------------------------

			// Remove from the current folder.
			IEbicsContactFolder aToFolder = Model.Contacts.FactoryEBICS.ContactFolder;
			IEbicsContactFolder aFromFolder = m_aEbicsContact.ContactFolder;

			// Same order as in Externalize: remove, switch the flag, then add.
			aFromFolder.Remove(m_aEbicsContact);

			// Change the folder.
			m_aEbicsContactFolder = aToFolder;
			m_fExternal = false;

			// Add to the new folder.
			aToFolder.Add(m_aEbicsContact);

			// Send notification.
			Model.Contacts.FireChanged();
			return true;
		}

		/// <summary>
		/// Saves the EBICS contact to a stream.
		/// </summary>
		/// <param name="aStream">The stream to save the data to.</param>
		/// <returns>
		/// 	<c>true</c> if the contact was successfully saved to the stream;
		/// 	<c>false</c> otherwise.	
		/// </returns>
		public bool SaveToStream(Stream aStream)
		{
			try
			{
				// Save the contact to the specified stream.
				m_aEbicsContact.Save(aStream, EbicsVersion.H004);
				return true;
			}
			catch (Exception ex)
			{
				App.Singleton.Logging.Exception(ex, "SaveToStream");
				return false;
			}
		}

		/// <summary>
		/// Loads the EBICS contact from a stream.
		/// </summary>
		/// <param name="aStream">The stream to load the data from.</param>
		/// <returns>
		/// 	<c>true</c> if the contact was successfully loaded from the stream;
		/// 	<c>false</c> otherwise.	
		/// </returns>
		public bool LoadFromStream(Stream aStream)
		{
			try
			{
				// Load the contact from the specified stream.
				m_aEbicsContact.Load(aStream, EbicsVersion.H004);
				return true;
			}
			catch (Exception ex)
			{
				App.Singleton.Logging.Exception(ex, "LoadFromStream");
				return false;
			}
		}

		//=========================================================================================
		//= Account statement file support
		//=========================================================================================

		/// <summary>
		/// Determines whether account statement files are
		/// supported by this instance for the specified account.
		/// </summary>
		/// <param name="aAcct">The account.</param>
		/// <returns>
		/// The kind of account statement file support.
		/// </returns>
		public override OnlineContactAcctFileSupport SupportsFiles(Acct aAcct)
			{
			// Does this EBICS contract offer to download PDF documents?
			if (EbicsSupportsOrder("BKA", "BKI"))
				return OnlineContactAcctFileSupport.Current;

			// Should we import CAMT.053 documents as AcctFiles?
			if (ImportC53asDocuments)
				{
				// Support CAMT.053 document import.
				return OnlineContactAcctFileSupport.Current;
				}

			return OnlineContactAcctFileSupport.None;
			}

		/// <summary>
		/// Called when downloading account statement files from the bank server.
		/// </summary>
		/// <param name="aAcct">The account to download files for.</param>
		/// <param name="vFiles">The out list of files downloaded.</param>
		/// <returns>
		/// The <see cref="OnlineContactResult"/> of the operation.
		/// </returns>
		protected override OnlineContactResult OnDownloadFiles(Acct aAcct, out AcctFile[] vFiles)
		{
			OnlineContactResult nResult = OnlineContactResult.SuccessContinue;
			List<AcctFile> vAcctFiles = new List<AcctFile>();

			if (ImportC53asDocuments)
				_GetCamt053Files(vAcctFiles);

			// Cached BKA/BKI files are returned with the BKA result. Without a preload, the
			// camt.053 files alone are returned with SuccessContinue.
			if (m_vCacheAcctFiles != null)
				{
				vAcctFiles.AddRange(m_vCacheAcctFiles);
				nResult = m_nResultDownloadBKA;
				}

			vFiles = vAcctFiles.ToArray();
			return nResult;
		}

		internal static AcctFile CreateAcctFile(Model aModel, EbicsFileName aFileName)
			{
			// Extract file attributes from parsed file name.
			DateTime tFileDate = aFileName.Date;
			string sOrderType = aFileName.OrderType;
			AcctFileType nType = AcctFileType.Unknown;
			switch (sOrderType)
				{
				case "BKA":
					nType = AcctFileType.StmtPDF;
					break;

				case "C53":
					nType = AcctFileType.StmtCAMT053;
					break;

				case "STA":
					nType = AcctFileType.StmtMT940;
					break;

				case "BKI":
					nType = AcctFileType.BankPDF;
					break;

				default:
					// An order type that is not listed is still accepted as a bank PDF when the
					// suffix is exactly ".pdf". The comparison is ordinal, so ".PDF" does not
					// match.
					if (string.CompareOrdinal(aFileName.Suffix, ".pdf") == 0)
						nType = AcctFileType.BankPDF;
					break;
				}

			string sSequenceId = aFileName.SequenceID;
			// Without a sequence ID, the first additional-info field of the file name is used.
			// With neither, an empty string, so the parsing below yields statement number 0.
			if (string.IsNullOrEmpty(sSequenceId))
				{
				string[] vsAdditionalInfo = aFileName.AdditionalInfo;
				if (vsAdditionalInfo?.Length > 0)
					sSequenceId = vsAdditionalInfo[0];
				}
			if (sSequenceId == null)
				sSequenceId = string.Empty;

			AcctFile aAcctFile = null;
			switch (nType)
				{
				case AcctFileType.StmtMT940:
				case AcctFileType.StmtPDF:
				case AcctFileType.StmtCAMT053:
					//-----------------------------------------------------------------
					// Determine the sequence (index) number and year to which this belongs.
					// Two different variants are supported: -1234 and -2020-1234
					//-----------------------------------------------------------------
					int nStmtYear = tFileDate.Year;
					int nStmtNumber = 0;
					// Two sequence formats: exactly six digits means the statement number within
					// the file's year. Otherwise "number-yyyy" gives both the number and the year.
					// For example "000042" gives number 42 in the year of tFileDate, and "42-2021"
					// gives number 42 in year 2021. Anything else leaves number 0 and the file's
					// year.
					if ((sSequenceId.Length == 6) && EbicsUtil.IsDigits(sSequenceId))
						nStmtNumber = int.Parse(sSequenceId);
					else
						{
						Regex aPattern = new Regex(@"(\d+)-(\d\d\d\d)");
						Match aMatch = aPattern.Match(sSequenceId);
						if (aMatch.Success)
							{
							nStmtNumber = int.Parse(aMatch.Groups[1].Value);
							nStmtYear = int.Parse(aMatch.Groups[2].Value);
							}
						}

					aAcctFile = new AcctFile(aModel, nType)
						{
						StmtYear = nStmtYear,
						StmtNumber = nStmtNumber,
						};
						break;

				case AcctFileType.BankPDF:
					aAcctFile = new AcctFile(aModel, AcctFileType.BankPDF)
						{
						FileTitle = Txt.Format("OnlineContactEbics_TitleBKI", sSequenceId)
						};
						break;

				default:
				// Skipping non statement files here, so that they don't get cached.
				return null;
			}

			aAcctFile.FileDate = tFileDate;
			aAcctFile.FileName = aFileName.FileName;
			// The document ID is the file name without its extension, for example "ABC.pdf" gives
			// "ABC".
			aAcctFile.DocumentID = Path.GetFileNameWithoutExtension(aFileName.FileName);

			return aAcctFile;
			}

		//=========================================================================================

		/// <summary>
		/// Gets a value indicating whether this instance can create an Initialisation Letter.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance can create an Initialisation Letter; otherwise, <c>false</c>.
		/// </value>
		public override bool CanCreateIniLetter
			{
			get
				{
				return m_aEbicsContact.CanCreateIniLetter;
				}
			}

		/// <summary>
		/// Gets a value indicating whether the SecurityMedium password can be changed for the device.
		/// </summary>
		/// <value><c>true</c> if the software password can be changed; otherwise, <c>false</c>.</value>
		public override bool CanChangePassword
			{
			get
				{
				return (m_aEbicsContact.SecurityMediumType == EbicsSecurityMediumType.File);
				}
			}

		/// <summary>
		/// Changes the SecurityMedium password.
		/// </summary>
		/// <param name="sOldPassword">The current password.</param>
		/// <param name="sNewPassword">The new password.</param>
		/// <param name="sMessage">An optional message to display when the the password cannot be changed.</param>
		/// <returns>
		///   <c>true</c> if the password was successfully changed; <c>false</c> otherwise.
		/// </returns>
		protected override bool OnChangePassword(string sOldPassword, string sNewPassword, out string sMessage)
			{
			sMessage = null;

			IEbicsSecurityMedium aSecMedium = m_aEbicsContact.CreateSecurityMedium();
			if (aSecMedium == null)
				return false;
			EbicsSecurityMediumType nSecurityMediDumType = m_aEbicsContact.SecurityMediumType;
			string sSecurityMediumID = m_aEbicsContact.SecurityMediumID;
			try
				{
				if (!aSecMedium.Select(sSecurityMediumID))
					{
					sMessage = EbicsSecurityMediumError.GetErrorText(
						nSecurityMediDumType, sSecurityMediumID, aSecMedium.LastError);
					return false;
					}
				if (!aSecMedium.ChangePIN(sOldPassword, sNewPassword))
					{
					sMessage = EbicsSecurityMediumError.GetErrorText(
						nSecurityMediDumType, sSecurityMediumID, aSecMedium.LastError);
					return false;
					}
				}
			finally
				{
				aSecMedium.Release();
				}

			return true;
			}

		/// <summary>
		/// Creates an Initialisation Letter report describing the user's current keyset.
		/// </summary>
		/// <returns>
		/// A <see cref="ReportDocument"/> report for the letter or <c>null</c> if unsupported.
		/// </returns>
		protected override ReportDocument OnCreateIniLetter()
			{
			string sRecipientAddress = null;
			// The bank's postal address for INI letters comes from the bank directory. Without an
			// entry, null is passed.
			SepaBankInfo aBankInfo = Model.BankInfoService.FindBankInfo(CountryCode, BankCode);
			if (aBankInfo != null)
				sRecipientAddress = aBankInfo.GetAttribute("EbicsIniPstlAdr");

			// The payment reference combines the app name, the build and the current time,
			// separated by two tabs.
			string sPaymentReference = App.Singleton.Manifest.AppFullName + " " + App.Singleton.AppBuild + "\t\t" + DateTime.Now;

			return m_aEbicsContact.CreateIniLetter(sRecipientAddress, sPaymentReference);
			}

		/// <summary>
		/// Exports this contact's keystore to the specified file.
		/// </summary>
		/// <param name="sFilename">Name of the file to export to.</param>
		/// <param name="sContactPassword">The contact password (the PIN).</param>
		/// <param name="sKeyFilePassword">The key-file password (for .ekt to be entered).</param>
		/// <param name="fAdoptKeyFile">if set to <c>true</c> switches the keystore to use the external keystore file.</param>
		/// <returns>
		/// The error text of any fatal error or <c>null</c> on success.
		/// </returns>
		protected override string OnExternalizeKeyFile(string sFilename, string sContactPassword, string sKeyFilePassword, bool fAdoptKeyFile)
			{
			EbicsSecurityMediumErrorCode nError = m_aEbicsContact.ExportKeys(sFilename, sContactPassword, sKeyFilePassword, fAdoptKeyFile);
			return _GetErrorText(nError);
			}

		/// <summary>
		/// Internalizes the contact's keystore from the specified file.
		/// </summary>
		/// <param name="sPassword">The key-file password (for .ekt to be entered).</param>
		/// <returns>
		/// The error text of any fatal error or <c>null</c> on success.
		/// </returns>
		protected override string OnInternalizeKeyFile(string sPassword)
			{
			EbicsSecurityMediumErrorCode nError = m_aEbicsContact.ImportKeys(sPassword);
			return _GetErrorText(nError);
			}

		private string _GetErrorText(EbicsSecurityMediumErrorCode nError)
			{
			switch (nError)
				{
				// A cancel gives an empty string, success gives null, and anything else gives an
				// error text. Callers must tell "cancelled" (empty) apart from "succeeded" (null).
				case EbicsSecurityMediumErrorCode.Cancelled:
					return string.Empty;

				case EbicsSecurityMediumErrorCode.Success:
					return null;

				default:
					return EbicsSecurityMediumError.GetErrorText(
						m_aEbicsContact.SecurityMediumType, m_aEbicsContact.SecurityMediumID, nError);
				}
			}

		/// <summary>
		/// Migrates keystores from the old KeyRing format to the new
		/// void medium format.
		/// </summary>
		private void _MigrateKeystoreToVoid()
			{
			// Only relevant for KeyRing files.
			if (m_aEbicsContact.SecurityMediumType != EbicsSecurityMediumType.KeyStore)
				return;

			// Read all the private keys and passwords from the old keystore.
			OnlineContactEbicsSecurity aOldKeystore =
				m_aEbicsContact.CreateSecurityMedium() as OnlineContactEbicsSecurity;
			if (aOldKeystore != null)
				{
				// Select the root keystore.
				aOldKeystore.Select(null);

				// Create a new void keystore object.
				EbicsSecurityMediumVoid aNewKeystore = new EbicsSecurityMediumVoid(m_aEbicsContact);
				// The new void keystore is created with an empty password.
				aNewKeystore.Create(null, string.Empty);

				// Transfer all the data from the old keystore format
				// to the new keystore format.
				EbicsPrivKey.CopyPrivKeys(m_aEbicsContact, aOldKeystore, aNewKeystore);

				// Release the old keystore object.
				aOldKeystore.Release();

				// Our contact now uses the new keystore.
				m_aEbicsContact.AdoptSecurityMedium(aNewKeystore);
				aNewKeystore.Release();
				}
			}

		//= IOnlineContactPersist interface =======================================================

		/// <summary>
		/// Determines whether the specified key management action is supported.
		/// </summary>
		/// <returns>
		/// 	<c>true</c> if the specified action is supported; otherwise, <c>false</c>.
		/// </returns>
		public override bool SupportsKeyManagement(OnlineKeyManagementAction nAction)
			{
			// Consistency check.
			if ((m_aEbicsContact.UserAuthenticationPubKey == null) ||
				(m_aEbicsContact.UserEncryptionPubKey == null) ||
				(m_aEbicsContact.UserSignaturePubKey == null) ||
				(m_aEbicsContact.BankAuthenticationPubKey == null) ||
				(m_aEbicsContact.BankEncryptionPubKey == null))
				return false;

			// Determine whether the action is supported.
			bool fSupported = false;

			bool fClass2ExternalEnabled =
				(m_aEbicsContact.SecurityMediumType == EbicsSecurityMediumType.File) ||
				(m_aEbicsContact.SecurityMediumType == EbicsSecurityMediumType.KeyStore);

			switch (nAction)
				{
				case OnlineKeyManagementAction.KeyBlock:
					fSupported = EbicsSupportsOrder("SPR");
					break;

				case OnlineKeyManagementAction.KeyChange:
					fSupported =
						fClass2ExternalEnabled &&
						EbicsSupportsOrder("HCS", "HCA");
					break;

				case OnlineKeyManagementAction.KeyUpgrade:
					// An upgrade is offered when any user key is older than X002/E002/A006 or
					// shorter than 2048 bits, only for software keystores, and only when the bank
					// offers HCS or HCA.
					fSupported =
						fClass2ExternalEnabled &&
						(
						(m_aEbicsContact.AuthenticationVersion < EbicsSecurityCode.X002) ||
						(m_aEbicsContact.UserAuthenticationPubKey.ModulusBitLength < 2048) ||
						(m_aEbicsContact.EncryptionVersion < EbicsSecurityCode.E002) ||
						(m_aEbicsContact.UserEncryptionPubKey.ModulusBitLength < 2048) ||
						(m_aEbicsContact.SignatureVersion < EbicsSecurityCode.A006) ||
						(m_aEbicsContact.UserSignaturePubKey.ModulusBitLength < 2048)
						) &&
						EbicsSupportsOrder("HCS", "HCA");
					break;
				}

			return fSupported;
			}

		/// <summary>
		/// Called when initiating a key-persistence activity, e.g. key block, key change, or
		/// key upgrade.
		/// </summary>
		/// <param name="aScript">The online script that the action is part of.</param>
		/// <param name="nAction">The action being performed.</param>
		/// <returns>
		/// <c>true</c> if the operation completed successfully; <c>false</c> on
		/// error or timeout.
		/// </returns>
		protected override bool OnKeyManagement(OnlineScript aScript, OnlineKeyManagementAction nAction)
			{
			bool fSuccess = false;
			if (Connect(aScript, new List<Acct>()))
				{
				// NOTE: OnlineActionKeyMgmt unfortunately only asks for the contact's
				//       security ID and PIN before trying to connect, so we still need
				//       to ask for a potential signature PIN here.
				OnlineContactResult nPinResult = _AuthenticateSignaturePIN();
				// As in OnSendOrder, NotSupportedContinue (no separate signature PIN) goes on too.
				if ((nPinResult != OnlineContactResult.SuccessContinue) && (nPinResult != OnlineContactResult.NotSupportedContinue))
					return false;

				switch (nAction)
					{
					case OnlineKeyManagementAction.KeyBlock:
						fSuccess = _EbicsKeyBlock().Success;
						SetChanged();
						break;

					case OnlineKeyManagementAction.KeyChange:
						fSuccess = _EbicsKeyChange().Success;
						SetChanged();
						break;

					case OnlineKeyManagementAction.KeyUpgrade:
						fSuccess = _EbicsKeyUpgrade().Success;
						SetChanged();
						break;

					default:
						return false;
					}
				Disconnect(false);
				}
			return fSuccess;
			}

		//= _EbicsKeyBlock ========================================================================

		/// <summary>
		/// Perform an EBICS key block operation (SPR).
		/// </summary>
		private EbicsOrderSPR _EbicsKeyBlock()
			{
			Script.DocketAppend(OnlineDocketIcon.Progress, Txt.Get("OnlineContactEbics_KeyManagement_SPR"));
			EbicsOrderSPR aOrderSPR = m_aEbicsContact.BlockKeys(m_aSecMedium);
			_AppendEbicsOrderResult(aOrderSPR);
			return aOrderSPR;
			}

		//= _EbicsKeyChange =======================================================================

		/// <summary>
		/// Perform an EBICS key change operation (HCS or HCA, PUB).
		/// </summary>
		private EbicsOrder _EbicsKeyChange()
			{
			EbicsSecurityCode nAuthVer = m_aEbicsContact.AuthenticationVersion;
			EbicsSecurityCode nEncVer = m_aEbicsContact.EncryptionVersion;
			EbicsSecurityCode nSigVer = m_aEbicsContact.SignatureVersion;

			return _EbicsKeyChange(nAuthVer, nEncVer, nSigVer);
			}

		/// <summary>
		/// Perform an EBICS key change operation (HCS or HCA, PUB).
		/// </summary>
		private EbicsOrder _EbicsKeyChange(EbicsSecurityCode nAuthVer, EbicsSecurityCode nEncVer, EbicsSecurityCode nSigVer)
			{
			EbicsOrder aOrder;
			// Up to EBICS 2.4, system keys (HCA) and the signature key (PUB) are changed in two
			// orders, and PUB is sent only when HCA succeeded. From later versions on, one HCS
			// changes all three.
			if (m_aEbicsContact.Version <= EbicsVersion.H003)
			{
				Script.DocketAppend(OnlineDocketIcon.Progress, Txt.Format("OnlineContactEbics_KeyManagement_HCA", EbicsSecurity.CodeToString(nAuthVer), EbicsSecurity.CodeToString(nEncVer)));
				aOrder = m_aEbicsContact.ChangeSystemKeys(m_aSecMedium, nAuthVer, nEncVer);
				_AppendEbicsOrderResult(aOrder);
				if (aOrder.Success)
				{
					Script.DocketAppend(OnlineDocketIcon.Progress, Txt.Format("OnlineContactEbics_KeyManagement_PUB", EbicsSecurity.CodeToString(nSigVer)));
					aOrder = m_aEbicsContact.ChangeUserKey(m_aSecMedium, nSigVer);
					_AppendEbicsOrderResult(aOrder);
				}
			}
			else
			{
				Script.DocketAppend(OnlineDocketIcon.Progress, Txt.Format("OnlineContactEbics_KeyManagement_HCS", EbicsSecurity.CodeToString(nAuthVer), EbicsSecurity.CodeToString(nEncVer), EbicsSecurity.CodeToString(nSigVer)));
				aOrder = m_aEbicsContact.ChangeKeys(m_aSecMedium, nSigVer, nAuthVer, nEncVer);
				_AppendEbicsOrderResult(aOrder);
			}
			return aOrder;
			}

		//= _EbicsKeyUpgrade ======================================================================

		/// <summary>
		/// Perform an EBICS key upgrade operation (HCS).
		/// </summary>
		private EbicsOrder _EbicsKeyUpgrade()
			{
			// Upgrade to version 5.0, requires EBICS version H005.
			EbicsVersion nNewEbicsVersion = EbicsVersion.H005;

			// Determine the recommended key pair algorithm combination.
			EbicsSecurityCode nNewCodes;
			nNewCodes = EbicsVersionConverter.GetDefaultSecurityCodes(nNewEbicsVersion, m_aEbicsContact.CountryCode);

			// Send the HCS request message.
			EbicsSecurityCode nNewAuthVer = nNewCodes & EbicsSecurityCode.AuthenticationMask;
			EbicsSecurityCode nNewEncVer = nNewCodes & EbicsSecurityCode.EncryptionMask;
			EbicsSecurityCode nNewSigVer = nNewCodes & EbicsSecurityCode.SignatureMask;

			EbicsOrder aOrder = _EbicsKeyChange(nNewAuthVer, nNewEncVer, nNewSigVer);
			if (aOrder.Success)
				{
				// The contact's EBICS version is raised only after the key change succeeded. Then
				// the bank keys are downloaded again for the new version. Their result is not
				// checked here.
				m_aEbicsContact.Version = nNewEbicsVersion;
				EbicsOrderHPB aOrderHPB;
				_DownloadBankKeys(m_aSecMedium, out aOrderHPB);
				}
			return aOrder;
			}

		/// <summary>
		/// Downloads the bank keys.
		/// </summary>
		/// <returns><c>true</c> if the bank keys were downloaded and accepted; <c>false</c> otherwise.</returns>
		private bool _DownloadBankKeys(IEbicsSecurityMedium aSecMedium, out EbicsOrderHPB aOrderHPB)
			{
			Script.DocketAppend(OnlineDocketIcon.Progress, Txt.Get("OnlineContactEbics_DownloadHPB"));

			// Remember the bank's public keys known so far.
			EbicsPubKeyInfo aOldAuthPubKeyInfo = m_aEbicsContact.BankAuthenticationPubKey;
			EbicsPubKeyInfo aOldEncPubKeyInfo = m_aEbicsContact.BankEncryptionPubKey;

			// Download the HPB file, which will give us the bank's public keys.
			aOrderHPB = m_aEbicsContact.DownloadBankKeys(aSecMedium);
			_AppendEbicsOrderResult(aOrderHPB);
			// On a failed HPB the bank keys known so far stay unchanged.
			if (!aOrderHPB.Success)
				return false;

			// Read the appropriate hash from the bank info.
			bool fHashesMissing = false;
			string sAuthHash = null;
			string sEncHash = null;
			SepaBankInfo aBankInfo = Model.BankInfoService.FindBankInfo(CountryCode, BankCode);
			if (aBankInfo != null)
				{
				sAuthHash = aBankInfo.GetAttribute(Galvira.FinBanks.BankInfoService.CSVHEADER_EBICSHASHX002);
				sEncHash = aBankInfo.GetAttribute(Galvira.FinBanks.BankInfoService.CSVHEADER_EBICSHASHE002);
				}

			EbicsPubKeyInfo aNewAuthPubKeyInfo = aOrderHPB.AuthenticationPubKeyInfo;
			bool fAuthPubKeyOK = false;
			// A bank key is accepted without asking when it is an X002/E002 key whose fingerprint
			// matches the hash from the bank directory, or when its certificate is signed by the
			// bank key known so far. A key change is accepted on the old key's signature.
			if ((aNewAuthPubKeyInfo.Version == EbicsSecurityCode.X002) && EbicsUtil.CheckFingerprint(false, aNewAuthPubKeyInfo, sAuthHash))
				fAuthPubKeyOK = true;
			else if ((aOldAuthPubKeyInfo != null) && (aNewAuthPubKeyInfo.X509Certificate != null) && aNewAuthPubKeyInfo.CheckCertificateSignature(aOldAuthPubKeyInfo))
				fAuthPubKeyOK = true;
			if (fAuthPubKeyOK)
				Script.DocketAppend(OnlineDocketIcon.Info, Txt.Get("OnlineContactEbics_BankKeysAuthOK"));
			else
				{
				// The key couldn't be verified.
				// Display the fingerprint for the user, and have them confirm correctness.
				string sAuthSha256 = EbicsUtil.FormatFingerprint(m_aEbicsContact, aNewAuthPubKeyInfo, EbicsFingerprintPart.FirstHalf);
				string sAuthMd5 = EbicsUtil.FormatFingerprint(m_aEbicsContact, aNewAuthPubKeyInfo, EbicsFingerprintPart.SecondHalf);
				Script.DocketAppend(OnlineDocketIcon.Info, Txt.Get("OnlineContactEbics_BankKeysAuthHash"));
				Script.DocketAppend(OnlineDocketIcon.Info, sAuthSha256);
				Script.DocketAppend(OnlineDocketIcon.Info, sAuthMd5);
				fHashesMissing = true;
				}

			EbicsPubKeyInfo aNewEncPubKeyInfo = aOrderHPB.EncryptionPubKeyInfo;
			bool fEncPubKeyOK = false;
			if ((aNewEncPubKeyInfo.Version == EbicsSecurityCode.E002) && EbicsUtil.CheckFingerprint(false, aNewEncPubKeyInfo, sEncHash))
				fEncPubKeyOK = true;
			else if ((aOldEncPubKeyInfo != null) && (aNewEncPubKeyInfo.X509Certificate != null) && aNewEncPubKeyInfo.CheckCertificateSignature(aOldEncPubKeyInfo))
				fEncPubKeyOK = true;
			if (fEncPubKeyOK)
				Script.DocketAppend(OnlineDocketIcon.Info, Txt.Get("OnlineContactEbics_BankKeysEncOK"));
			else
				{
				// The key couldn't be verified.
				// Display the fingerprint for the user, and have them confirm correctness.
				string sEncSha256 = EbicsUtil.FormatFingerprint(m_aEbicsContact, aNewEncPubKeyInfo, EbicsFingerprintPart.FirstHalf);
				string sEncMd5 = EbicsUtil.FormatFingerprint(m_aEbicsContact, aNewEncPubKeyInfo, EbicsFingerprintPart.SecondHalf);
				Script.DocketAppend(OnlineDocketIcon.Info, Txt.Get("OnlineContactEbics_BankKeysEncHash"));
				Script.DocketAppend(OnlineDocketIcon.Info, sEncSha256);
				Script.DocketAppend(OnlineDocketIcon.Info, sEncMd5);
				fHashesMissing = true;
				}

			// Any key that could not be verified makes the user confirm both fingerprints. A
			// cancel rejects both keys, and the old keys stay in place.
			if (fHashesMissing)
				{
				string sNewAuthHash = EbicsUtil.FormatFingerprint(m_aEbicsContact, aNewAuthPubKeyInfo);
				string sNewEncHash = EbicsUtil.FormatFingerprint(m_aEbicsContact, aNewEncPubKeyInfo);
				string sConfirmHashesPrompt = Txt.Format("OnlineContactEbics_ConfirmHashes", sNewAuthHash, sNewEncHash);
				AuthCredential aRequestHashes = new AuthCredential()
					{
					Caption = Txt.Get("OnlineContactEbics_PleaseCheckHash"),
					Prompt = sConfirmHashesPrompt,
					Flags = AuthCredentialFlags.Visible | AuthCredentialFlags.Editable
					};
				if (!Script.GetCredential(aRequestHashes, this))
					{
					Script.DocketAppend(OnlineDocketIcon.Error, Txt.Get("OnlineContactEbics_BankKeysRejected"));
					return false;
					}
				}
			// Both keys are set inside one update so that the contact never holds one new key and
			// one old key.
			m_aEbicsContact.BeginUpdate();
			m_aEbicsContact.BankAuthenticationPubKey = aNewAuthPubKeyInfo;
			m_aEbicsContact.BankEncryptionPubKey = aNewEncPubKeyInfo;
			m_aEbicsContact.EndUpdate();

			return true;
			}

		//=========================================================================================
		//= Pay check support
		//=========================================================================================

		/// <summary>
		/// Determines whether pay check download and processing is supported.
		/// </summary>
		/// <param name="aAcct">The account for which to download pay checks.</param>
		/// <returns>
		/// 	<c>true</c> if pay check download and processing is supported;
		/// 	<c>false</c> if unsupported.	
		/// </returns>
		public override bool SupportsPayChecks(Acct aAcct)
			{
			// Does this EBICS contract offer to download the list of pay checks?
			return EbicsSupportsOrder("HVZ");
			}

		/// <summary>
		/// Called when downloading pay checks from the bank server.
		/// </summary>
		/// <param name="aAcct">The account.</param>
		/// <param name="vPayChecks">The out list of pay checks downloaded, if any.</param>
		/// <param name="vPayCheckSplits">The out list of pay check splits downloaded, if any.</param>
		/// <returns>
		/// The <see cref="OnlineContactResult"/> of the operation.
		/// </returns>
		protected override OnlineContactResult OnDownloadPayChecks(Acct aAcct, IList<AcctPayCheck> vPayChecks, IList<AcctPayCheckSplit> vPayCheckSplits)
			{
			// Pay checks can only be served from a preload. Without one this is an error that does
			// not disconnect.
			if (m_vCachePayChecks == null)
				return OnlineContactResult.ErrorContinue;

			bool fPrimaryAcct = IsPrimaryContactAcct(aAcct);
			foreach (OnlineContactEbicsPayCheck aCachePayCheck in m_vCachePayChecks)
				{
				// Is this pay check responds to the selected account?
				bool fSelect = false;
				// A pay check that names an account goes only to the matching account. A pay check
				// without an account goes to the primary account of the contact, so every pay
				// check is given to at most that one fallback.
				if (aCachePayCheck.Account != null)
					fSelect = _MatchEbicsAcctInfo(aAcct, aCachePayCheck.Account);
				else if (fPrimaryAcct)
					fSelect = true;

				if (fSelect)
					{
					aCachePayCheck.PayCheck.Acct = aAcct;
					vPayChecks.Add(aCachePayCheck.PayCheck);
					foreach (AcctPayCheckSplit aPayCheckSplit in aCachePayCheck.PayCheckSplits)
						{
						vPayCheckSplits.Add(aPayCheckSplit);
						}
					}
				}

			return m_nResultDownloadPayChecks;
			}

		internal OnlineContactResult InternalDownloadPayChecks(IList<OnlineContactEbicsPayCheck> vPayChecks)
			{
			Script.DocketAppend(OnlineDocketIcon.Progress, Txt.Get("OnlineContactEbics_DownloadHVZ"));
			OnlineContactResult nResult;

			// Download the list of pay checks from the bank, and also download the
			// more detailed sub-list of transactions belonging to each pay check.

			EbicsOrderHVZ aOrderHVZ = new EbicsOrderHVZ();

			nResult = _GetResult(_SendOrder(aOrderHVZ));
			// A failed HVZ with only a "no data" business code goes on and is treated as an empty
			// list. Any other business failure returns at once with the error result.
			if (!aOrderHVZ.Success)
				{
				EbicsReturnCode aBusinessReturnCode = aOrderHVZ.BusinessReturnCode;
				if ((aBusinessReturnCode != null) && !aBusinessReturnCode.SuccessOrNoData)
					return nResult;
				}

			EbicsOrderDetails[] vOrderDetails = aOrderHVZ.ResponseOrderDetails;
			if (vOrderDetails == null)
				return OnlineContactResult.SuccessContinue;
			foreach (EbicsOrderDetails aOrderDetails in vOrderDetails)
				{
				// Determine the customer ID to use for this request.
				string sCustomerID = aOrderDetails.OriginatorInfo?.PartnerID ?? m_aEbicsContact.PartnerID;

				// Download details for each order.
				Script.DocketAppend(OnlineDocketIcon.Progress, Txt.Get("OnlineContactEbics_DownloadHVD"));
				EbicsOrderHVD aOrderHVD = new EbicsOrderHVD();
				aOrderHVD.SetOrderParams(sCustomerID, aOrderDetails);
				_SendOrder(aOrderHVD);
				// A failed HVD does not skip the order. It is still cached, just without the extra
				// details.
				if (aOrderHVD.Success)
					{
					// Augment aOrderDetails with information received from the HVD call.
					EbicsOrderDetails aOrderDetailsAugmentation = aOrderHVD.ResponseOrderDetails;
					if (aOrderDetailsAugmentation != null)
						{
						aOrderDetails.AugmentOrderDetails(aOrderDetailsAugmentation);
						}
					}

				// Prime the result contact structure.
				OnlineContactEbicsPayCheck aCachePayCheck = new OnlineContactEbicsPayCheck();
				aCachePayCheck.PayCheck = new AcctPayCheck(Model);
				aCachePayCheck.PayCheckSplits = new List<AcctPayCheckSplit>();

				// If the bank supports it, download the order details via HVT.
				EbicsHVTResponseOrderData aResponseHVT = null;
				SepaPaymentInitiation aPaymentInitiation = null;
				int nNumTransactions = 0;
				if (EbicsSupportsOrder("HVT"))
					{
					// Details per transaction are preferred. Only when the bank has none, but
					// offers the complete order data, is the whole pain.001 downloaded and split
					// into transactions.
					if (aOrderDetails.OrderDetailsAvailable)
						{
						Script.DocketAppend(OnlineDocketIcon.Progress, Txt.Get("OnlineContactEbics_DownloadHVT"));
						EbicsOrderHVT aOrderHVT = new EbicsOrderHVT();

						aOrderHVT.SetOrderParams(sCustomerID, aOrderDetails, false, 0, 0);
						_SendOrder(aOrderHVT);
						aResponseHVT = aOrderHVT.ResponseOrderData;

						if (aResponseHVT != null)
							nNumTransactions = _SplitResponseHVT(aCachePayCheck.PayCheck, aCachePayCheck.PayCheckSplits, aResponseHVT);
						}
					else if (aOrderDetails.OrderDataAvailable)
						{
						// No order details are available, so download "HVT" with the complete
						// order data and split the individual transactions from the
						// "pain.001" data that comes back.
						Script.DocketAppend(OnlineDocketIcon.Progress, Txt.Get("OnlineContactEbics_DownloadCompleteOrderDataHVT"));
						EbicsOrderHVT aOrderHVT = new EbicsOrderHVT();

						aOrderHVT.SetOrderParams(sCustomerID, aOrderDetails, true, 0, 0);
						_SendOrder(aOrderHVT);

						if (aOrderHVT.OrderData != null)
							{
							SepaDocument aSepaDocument = aOrderDetails.AugmentOrderDetails(aOrderHVT.OrderData);
							if (aSepaDocument != null)
								{
								aPaymentInitiation = aSepaDocument.Message as SepaPaymentInitiation;
								nNumTransactions = _SplitPaymentInitiationHVT(aCachePayCheck.PayCheck, aCachePayCheck.PayCheckSplits, aPaymentInitiation);
								}
							else
								Script.DocketAppend(OnlineDocketIcon.Error, Txt.Get("OnlineContactEbics_DownloadUnknownOrderDataHVT"));
							}
						}
					}

				// Convert the EbicsOrderDetail structure into an AcctPayCheck structure.
				aCachePayCheck.PayCheck.SetOrderDetails(aOrderDetails);
				aCachePayCheck.Account = aOrderDetails?.FirstOrderAccountInfo;

				// If we only have a single transaction in the HVT response, set a few extra
				// fields on the AcctPayCheck object so that we can make the pay checks even if
				// we can't see the pay check splits for some reason.
				if (nNumTransactions == 1)
					{
					AcctPayCheckSplit aFirstSplit = aCachePayCheck.PayCheckSplits[0];

					// Copy the split details to the pay check, too (just in case the
					// server side doesn't do it for us).
					aCachePayCheck.PayCheck.PayeePayerName = aFirstSplit.PayeePayerName;
					aCachePayCheck.PayCheck.PayeePayerAcctNo = aFirstSplit.PayeePayerAcctNo;
					aCachePayCheck.PayCheck.PayeePayerBankCode = aFirstSplit.PayeePayerBankCode;
					aCachePayCheck.PayCheck.PaymtPurpose = new SwiftTextLines(aFirstSplit.Purpose);
					}
				vPayChecks.Add(aCachePayCheck);
				}
			return nResult;
			}

		private static bool _MatchEbicsAcctInfo(Acct aAcct, EbicsAccountInfo aAcctInfo)
			{
			if (aAcctInfo == null)
				return false;

			string sCurr1 = Model.Trim(aAcctInfo.Currency);
			string sCurr2 = Model.Trim(aAcct.CurrencyCode);
			// Currencies must agree only when both sides give one. A missing currency matches
			// anything.
			if ((sCurr1 != null) && (sCurr2 != null) &&
				(sCurr1 != sCurr2))
				return false;

			string sIBAN1 = Model.Trim(aAcctInfo.IBAN);
			string sIBAN2 = Model.Trim(aAcct.IBAN);
			// When both sides have an IBAN, the IBAN alone decides and the account number is never
			// looked at.
			if ((sIBAN1 != null) && (sIBAN2 != null))
				return sIBAN1 == sIBAN2;

			string sAcctNo1 = Model.Trim(aAcctInfo.AcctNo);
			string sAcctNo2 = Model.Trim(aAcct.AcctNo);
			if ((sAcctNo1 == null) || (sAcctNo2 == null) ||
				!Model.SameAcctNo(sAcctNo1, sAcctNo2))
				return false;

			// Bank codes are compared without leading zeros, so "0050010517" and "50010517" match.
			// A missing bank code on either side matches.
			string sBankCode1 = Model.Trim(aAcctInfo.BankCode?.TrimStart(new char[]{'0'}));
			string sBankCode2 = Model.Trim(aAcct.BankCode?.TrimStart(new char[]{'0'}));
			if ((sBankCode1 != null) && (sBankCode2 != null) &&
				(sBankCode1 != sBankCode2))
				return false;

			return true;
			}

		private static int _SplitResponseHVT(AcctPayCheck aPayCheck, IList<AcctPayCheckSplit> vPayCheckSplits, EbicsHVTResponseOrderData aResponseHVT)
			{
			int nNumTransactions = 0;
			if (aResponseHVT.OrderInfos != null)
				{
				foreach (EbicsOrderInfo aOrderInfo in aResponseHVT.OrderInfos)
					{
					// Create one split at a time.
					AcctPayCheckSplit aSplit = new AcctPayCheckSplit(aPayCheck.Model, aPayCheck.OID);
					// Positions count from 1 in the order the transactions arrive.
					aSplit.Position = nNumTransactions + 1;
					// A missing credit flag counts as false.
					aSplit.Debit = aOrderInfo.IsCredit.GetValueOrDefault();
					aSplit.Amount = aOrderInfo.Amount;
					aSplit.CurrencyCode = aOrderInfo.Currency;

					// Extract the name and account info of the other side from the data structure.
					foreach (EbicsAccountInfo aAccountInfo in aOrderInfo.AccountInfos)
						{
						// Only the entries whose role is "Recipient" fill the counterparty fields.
						// IBAN is preferred over the account number, and BIC over the bank code.
						if (aAccountInfo.AccountHolderRole == "Recipient")
							aSplit.PayeePayerName = aAccountInfo.AccountHolder;
						if (aAccountInfo.AcctNoRole == "Recipient")
							aSplit.PayeePayerAcctNo = aAccountInfo.IBAN ?? aAccountInfo.AcctNo;
						if (aAccountInfo.BankCodeRole == "Recipient")
							aSplit.PayeePayerBankCode = aAccountInfo.BIC ?? aAccountInfo.BankCode;
						}

					// Set the reference text, exactly as specified by the payor.
					string[] vsPurpose = aOrderInfo.GetDescriptions("Purpose");
					aSplit.SetPurposeLines(vsPurpose);

					// Set the VOP status information.
					VopStatusCode nVopStatusCode = EbicsVopOrderInfo.GetVopStatusCode(aOrderInfo);
					string sVopCloseMatchName = EbicsVopOrderInfo.GetVopCloseMatchName(aOrderInfo);
					aSplit.SetVopStatus(nVopStatusCode, sVopCloseMatchName);

					vPayCheckSplits.Add(aSplit);
					nNumTransactions++;
					}
				}

			return nNumTransactions;
			}

		private static int _SplitPaymentInitiationHVT(AcctPayCheck aPayCheck, IList<AcctPayCheckSplit> vPayCheckSplits, SepaPaymentInitiation aPain)
			{
			int nNumTransactions = 0;
			foreach (SepaPaymentInformation aPaymentInfo in aPain.PaymentInformations)
				{
				// Build a split representing this transaction.
				bool fCredit = (aPaymentInfo.MessageType == SepaMessageType.CreditTransferPaymentInitiation);
					foreach (SepaTransactionInformation aTransactionInfo in aPaymentInfo.TransactionInformations)
					{
					AcctPayCheckSplit aSplit = new AcctPayCheckSplit(aPayCheck.Model, aPayCheck.OID);
					aSplit.Position = nNumTransactions + 1;
					aSplit.Debit = fCredit;
					aSplit.Amount = aTransactionInfo.Amount;
					aSplit.CurrencyCode = aTransactionInfo.AmountCurrency;
					aSplit.PayeePayerName = aTransactionInfo.CounterParty.Name;
					aSplit.PayeePayerAcctNo = aTransactionInfo.CounterPartyAccount.IBAN.IBAN;
					aSplit.PayeePayerBankCode = aTransactionInfo.CounterPartyAgent.FinancialInstitutionIdentification.BIC.BIC ;
					aSplit.SetPurposeLines(aTransactionInfo.RemittanceInformationObject.UnstructuredLines);
				
					vPayCheckSplits.Add(aSplit);
					nNumTransactions++;
					}
				}
			return nNumTransactions;
			}

		private EbicsOrder _BuildPayCheckOrder(Acct aAcct, OutboxOrder aOrder, string sOrderType)
			{
			EbicsOrderDetails aOrderDetails = new EbicsOrderDetails();
			aOrderDetails.ParseXml(aOrder.OrderData.DocumentElement, EbicsVersion.H005);

			EbicsOrderHVPick aEbicsOrder = new EbicsOrderHVPick(sOrderType);
			aEbicsOrder.SetOrderParams(m_aEbicsContact, aOrderDetails);
			return aEbicsOrder;
			}

		// ----------------------------------------------------------
		// ProcessPreload().
		// ----------------------------------------------------------

		/// <summary>
		/// Gets the types of data this contact can preload.
		/// </summary>
		/// <returns>
		/// A description of which data can be preloaded. Cannot be <c>null</c>.
		/// </returns>
		public override OnlineSendReceiveFlags SupportsPreload()
			{
			OnlineSendReceiveFlags nSupported = OnlineSendReceiveFlags.Statements;
			if (EbicsSupportsOrder("HVZ"))
				nSupported |= OnlineSendReceiveFlags.PayChecks;
			// Files can be preloaded either as BKA/BKI PDFs or as camt.053 documents.
			if (EbicsSupportsOrder("BKA", "BKI") || ImportC53asDocuments)
				nSupported |= OnlineSendReceiveFlags.Files;
			return nSupported;
			}

		/// <summary>
		/// Called from OnlineScript to perform preloading of the specified type of data
		/// for all associated accounts.  The preloaded data will be cached within the
		/// OnlineContact, so that no further online access is needed when subsequent
		/// current statements are retrieved.
		/// </summary>
		/// <param name="nSendRecvFlags">The type of data preload, or <c>None</c> for all types.</param>
		/// <param name="tFromDate">Download transactions starting with this date.</param>
		/// <param name="tToDate">Download transactions before this date.</param>
		/// <returns>
		/// The <see cref="OnlineContactResult"/> of the operation.
		/// </returns>
		protected override OnlineContactResult OnPreload(OnlineSendReceiveFlags nSendRecvFlags, DateTime tFromDate, DateTime tToDate)
			{
			return _PreloadLocalCache(nSendRecvFlags, tFromDate, tToDate);
			}

		// ----------------------------------------------------------
		// ProcessDownloadEntries().
		// ----------------------------------------------------------

		/// <summary>
		/// Called when downloading account statements from the bank server.
		/// </summary>
		/// <param name="aAcct">The account.</param>
		/// <param name="tFromDate">Download transactions starting with this date.</param>
		/// <param name="tToDate">Download transactions before this date.</param>
		/// <param name="vEntries">The out list of entries downloaded, if any.</param>
		/// <param name="aBookedBalance">Out parameter for the booked (official) closing
		/// balance as of the <see cref="AcctStmt.ToDate"/> (or balance of latest entry if the day is unknown).</param>
		/// <returns>
		/// The <see cref="OnlineContactResult"/> of the operation.
		/// </returns>
		protected override OnlineContactResult OnDownloadEntries(Acct aAcct, DateTime tFromDate, DateTime tToDate,
			List<AcctStmtEntry> vEntries, out SwiftBalance aBookedBalance, ref string sLastDownloadToken)
			{
			// Take the transactions from the preloaded cache.
			aBookedBalance = _GetLocalCacheEntries(aAcct, tFromDate, tToDate, vEntries);
			
			return OnlineContactResult.SuccessContinue;
			}

		private OnlineContactResult _PreloadLocalCache(OnlineSendReceiveFlags nSendRecvFlags, DateTime tFromDate, DateTime tToDate)
			{
			OnlineContactResult nResult = OnlineContactResult.SuccessContinue;

			// ------------------------------------------------
			// Download Camt.053 statement entries, if requested.
			// ------------------------------------------------

			EbicsOrderCamt aEbicsOrder;
			// camt.053 is also fetched when only Files are requested and camt.053 files are
			// imported as documents, because _GetCamt053Files builds those files from the same
			// cached documents.
			if (nSendRecvFlags.HasFlag(OnlineSendReceiveFlags.Statements) ||
				nSendRecvFlags.HasFlag(OnlineSendReceiveFlags.Files) && ImportC53asDocuments)
				{
				// Create an OrderCamt object for the download.
				aEbicsOrder = EbicsOrderCamt.CreateOrderC53(StatementOrderType, tFromDate, tToDate);
				if (aEbicsOrder == null)
					{
					Script.TraceAppendLine(TraceLevel.Error, "Unsupported StatementOrderType " + StatementOrderType);
					nResult = OnlineContactResult.ErrorDisconnect;
					}
				else
					{
					// Send the camt.053 download request and append the results to
					// the Camt053Documents field.
					if (m_vCamt053Documents == null)
						m_vCamt053Documents = new List<EbicsOrderCamtDocument>();

					// A camt.053 error ends the preload with a disconnect, even a continuable one,
					// because statements are the main purpose of the session and the later
					// downloads would rely on the same connection.
					nResult = _DownloadCamt(aEbicsOrder, m_vCamt053Documents);
					if (nResult == OnlineContactResult.ErrorContinue)
						nResult = OnlineContactResult.ErrorDisconnect;
					if (nResult != OnlineContactResult.SuccessContinue)
						return nResult;
					}
			}

			// ------------------------------------------------
			// Download Camt.052 interim report, if requested.
			// ------------------------------------------------

			if (nSendRecvFlags.HasFlag(OnlineSendReceiveFlags.Statements) && InterimTransactionReports)
				{
				aEbicsOrder = EbicsOrderCamt.CreateOrderC52(ReportOrderType, tFromDate);
				if (aEbicsOrder == null)
					{
					Script.TraceAppendLine(TraceLevel.Error, "Unsupported ReportOrderType " + ReportOrderType);
					}
				else
					{
					// Send the camt.052 download request and append the results to
					// the Camt052Documents field.
					if (m_vCamt052Documents == null)
						m_vCamt052Documents = new List<EbicsOrderCamtDocument>();

					// Camt.052 download failures will not abort the synchronization.
					_DownloadCamt(aEbicsOrder, m_vCamt052Documents);
					}
				}

			// ------------------------------------------------
			// Download bank statement PDFs and other files.
			// ------------------------------------------------

			if (nSendRecvFlags.HasFlag(OnlineSendReceiveFlags.Files))
				{
				if (m_vCacheAcctFiles == null)
					m_vCacheAcctFiles = new List<AcctFile>();

				if (EbicsSupportsOrder("BKA"))
					m_nResultDownloadBKA = _DownloadBKx("BKA");
				if (EbicsSupportsOrder("BKI"))
					_DownloadBKx("BKI");
				}

			//--------------------------------------------------------
			// Download and cache a list of pay checks, if supported.
			//--------------------------------------------------------

			if (nSendRecvFlags.HasFlag(OnlineSendReceiveFlags.PayChecks))
				{
				if (m_vCachePayChecks == null)
					m_vCachePayChecks = new List<OnlineContactEbicsPayCheck>();

				m_nResultDownloadPayChecks = InternalDownloadPayChecks(m_vCachePayChecks);
				}

			return nResult;
			}

		private void _DiscardPreload()
			{
			// The caches are cleared, not set to null, so that the lists and the presence of
			// m_vCacheAcctFiles survive for the next connection. OnDownloadFiles only checks
			// m_vCacheAcctFiles for null.
			if (m_vCamt052Documents != null)
				m_vCamt052Documents.Clear();

			if (m_vCamt053Documents != null)
				m_vCamt053Documents.Clear();

			if (m_vCacheAcctFiles != null)
				m_vCacheAcctFiles.Clear();

			if (m_vCachePayChecks != null)
				m_vCachePayChecks.Clear();
			}

		private OnlineContactResult _DownloadCamt(EbicsOrderCamt aOrder, ICollection<EbicsOrderCamtDocument> vCamtDocuments)
			{
			Script.DocketAppend(OnlineDocketIcon.Progress, Txt.Format("OnlineContactEbics_DownloadCamt", aOrder.OrderType));
			OnlineContactResult nResult = _GetResult(_SendOrder(aOrder));
			if (nResult == OnlineContactResult.SuccessContinue)
				{
				foreach (EbicsOrderCamtDocument aCamtDoc in aOrder.CamtDocuments)
					{
					// Deal with duplicates.
					nResult = _AddCamtDocument(aCamtDoc, vCamtDocuments);
					if (nResult != OnlineContactResult.SuccessContinue)
						break;
					}
				}
			return nResult;
			}

		private OnlineContactResult _AddCamtDocument(EbicsOrderCamtDocument aCamtDoc, ICollection<EbicsOrderCamtDocument> vCamtDocuments)
			{
			Script.DocketAppend(OnlineDocketIcon.Progress, aCamtDoc.FileName);

			// A document may already have appeared in an earlier response.
			// Discard documents with the same file name.
			foreach (EbicsOrderCamtDocument aExistingCamtDoc in vCamtDocuments)
				{
				// Duplicates are recognised by file name only. The same document received in a
				// later response, for example from an overlapping date range, is dropped and
				// reported as info.
				if (aExistingCamtDoc.FileName == aCamtDoc.FileName)
					{
					Script.DocketAppend(OnlineDocketIcon.Info, Txt.Get("OnlineContactEbics_DuplicateCamtDocument"));
					return OnlineContactResult.SuccessContinue;
					}
				}

			vCamtDocuments.Add(aCamtDoc);
			return OnlineContactResult.SuccessContinue;
			}

		private SwiftBalance _GetLocalCacheEntries(Acct aAcct, DateTime tFromDate, DateTime tToDate, List<AcctStmtEntry> vEntries)
			{
			SwiftBalance aBookedBalance = null;

			// Without camt.053 documents no entries are added, not even from camt.052, and the
			// booked balance is null.
			if (m_vCamt053Documents == null)
				return null;

			foreach (EbicsOrderCamtDocument aCamtDoc in m_vCamt053Documents)
				{
				SepaDocument aCamtDocument = _TryGetCamt(aCamtDoc);
				if (aCamtDocument != null)
					{
					SwiftBalance aStmtBalance = _GetEntriesFromCamt053Document(aCamtDocument, vEntries, aAcct, tFromDate, tToDate);
					if (aStmtBalance != null)
						{
						// The closing balance with the latest date wins. On equal dates the later
						// document wins, so the order of m_vCamt053Documents matters.
						if (aBookedBalance == null || aStmtBalance.Date >= aBookedBalance.Date)
							aBookedBalance = aStmtBalance;
						}
					}
				}

			// Interim entries are added after the booked entries. The booked balance still comes
			// from camt.053 only.
			if (InterimTransactionReports && m_vCamt052Documents != null)
				{
				foreach (EbicsOrderCamtDocument aCamtDoc in m_vCamt052Documents)
					{
					SepaDocument aCamtDocument = _TryGetCamt(aCamtDoc);
					if (aCamtDocument != null)
						_GetEntriesFromCamt052Document(aCamtDocument, vEntries, aAcct);
					}
				}

			return aBookedBalance;
			}

		private SwiftBalance _GetEntriesFromCamt053Document(SepaDocument aCamtDocument,
			List<AcctStmtEntry> vAcctStmtEntries, Acct aAcct, DateTime tFromDate, DateTime tToDate)
			{
			// Parse out the individual transactions from the camt message.
			SepaBankToCustomerStatement aBankToCustomerStatement = (SepaBankToCustomerStatement)aCamtDocument.Message;
			return Model.ConvertCamt053(aBankToCustomerStatement, vAcctStmtEntries, aAcct, tFromDate, tToDate);
			}

		private void _GetEntriesFromCamt052Document(SepaDocument aCamtDocument, List<AcctStmtEntry> vAcctStmtEntries, Acct aAcct)
			{
			// Parse out the individual transactions from the camt message.
			SepaBankToCustomerAccountReport aBankToCustomerReport = (SepaBankToCustomerAccountReport)aCamtDocument.Message;
			Model.ConvertCamt052(aBankToCustomerReport, vAcctStmtEntries, aAcct);
			}

		private void _GetCamt053Files(List<AcctFile> vFiles)
			{
			if (m_vCamt053Documents == null)
				return;

			foreach (EbicsOrderCamtDocument aCamtDoc in m_vCamt053Documents)
				{
				// Documents without a name or data are skipped, because an AcctFile needs both.
				if (!string.IsNullOrEmpty(aCamtDoc.FileName) && (aCamtDoc.FileData != null) && (aCamtDoc.FileData.Length > 0))
					{
					try
						{
						//-----------------------------------------------------------------
						// Convert the camt.053 entry into an AcctFile object.
						//-----------------------------------------------------------------

						// Look up the EBICS account that matches this statement.
						SepaDocument aCamtDocument = _TryGetCamt(aCamtDoc) ?? throw new ArgumentException("CAMT document not available!");
						SepaBankToCustomerMessage aSepaMessage = aCamtDocument.Message as SepaBankToCustomerMessage;
						// Only a camt.053 file holding exactly one statement can become an
						// AcctFile. Otherwise the exception below is logged and the file is
						// skipped.
						if (aSepaMessage.Statements.Count != 1)
							throw new ArgumentException("CAMT document must contain a single Stmt!");
						SepaStatement aSepaStatement = aSepaMessage.Statement;
						EbicsAccountInfo aAcctInfo = EbicsAccountInfo.FromSepaStatement(aSepaStatement);
						Acct aAcct = _FindEbicsAcct(aAcctInfo);
						// Statements whose account is not found among the bank accounts are
						// dropped silently, without a docket entry.
						if (aAcct != null)
							{
							AcctFile aAcctFile = new AcctFile(Model, AcctFileType.StmtCAMT053)
							{
							Acct = aAcct,
							FileDate = aSepaMessage.CreationDateTime,
							};
							// The statement year comes from the end of the period when this is
							// statement number 1, and from the start otherwise. A number-1
							// statement covering late December to early January therefore belongs
							// to the new year. When the date is missing (MinValue), the message
							// creation year is used.
							int nStmtNumber = (int)aSepaStatement.ElectronicSequenceNumber;
							int nStmtYear = (nStmtNumber == 1) ? aSepaStatement.ToDateTime.Year : aSepaStatement.FromDateTime.Year;
							if (nStmtYear == DateTime.MinValue.Year)
								nStmtYear = aSepaMessage.CreationDateTime.Year;
							aAcctFile.StmtYear = nStmtYear;
							aAcctFile.StmtNumber = nStmtNumber;
							EbicsFileName aFileName = EbicsFileName.BuildFileName(aCamtDocument);
							aAcctFile.FileName = aFileName.FileName;
							aAcctFile.DocumentID = aFileName.FileNameWithoutSuffix;
							aAcctFile.PrimeData(aCamtDoc.FileData);
							vFiles.Add(aAcctFile);
							}
						}
					catch (Exception ex)
						{
						App.Singleton.Logging.Exception(ex, "_GetCamt053Files");
						}
					}
				}
			}

		/// <summary>
		/// A camt document that cannot be parsed is reported and skipped. Null tells callers to
		/// leave it out.
		/// </summary>
		private SepaDocument _TryGetCamt(EbicsOrderCamtDocument aCamtDoc)
			{
			SepaDocument aCamtDocument = null;
			try
				{
				aCamtDocument = aCamtDoc.CamtDocument;
				}
			catch (Exception ex)
				{
				// This happens every once in a while, when a camt052/053 document
				// has a slightly misinterpreted field (example: missing BIC, even
				// though camt053 spec says it's 'R').
				Script.DocketAppend(OnlineDocketIcon.Error, Txt.Get("OnlineContactEbics_ErrorInCamt"));
				Script.DocketAppend(OnlineDocketIcon.Error, ex.Message);
				Script.DocketAppend(OnlineDocketIcon.Error, Txt.Get("OnlineContactEbics_ErrorInCamt2"));
				Script.DocketAppend(OnlineDocketIcon.Error, aCamtDoc.FileName);
				Script.TraceAppendLine(TraceLevel.Error, ex.ToString());
				}
			return aCamtDocument;
			}

		private Acct _FindEbicsAcct(EbicsAccountInfo aEbicsAcct)
			{
			if (aEbicsAcct != null)
				{
				foreach (Acct aAcct in Model.Accts.GetAccts(AcctTypes.Bank, true, false, AcctFlags.None))
					{
					if (_MatchEbicsAcctInfo(aAcct, aEbicsAcct))
						return aAcct;
					}
				}

			return null;
			}

		private OnlineContactResult _DownloadBKx(string sOrderType)
			{
			Script.DocketAppend(OnlineDocketIcon.Progress, Txt.Format("OnlineContactEbics_DownloadBKx", sOrderType));
			EbicsOrderDownloadZip aOrderDownloadZip = new EbicsOrderDownloadZip(sOrderType);
			EbicsErrorClass nError = _SendOrder(aOrderDownloadZip);

			// When the plain BKA/BKI request reports no data, the download is repeated with a date
			// range starting 89 days back, so files that were already fetched earlier can be
			// picked up again. The second result then replaces the first.
			if ((aOrderDownloadZip.BusinessReturnCode != null) && aOrderDownloadZip.BusinessReturnCode.NoData)
				{
				// Repeat download with date range.
				DateTime tFromDate = DateTime.Today.AddDays(-89);
				aOrderDownloadZip = new EbicsOrderDownloadZip(sOrderType, tFromDate, default(DateTime));
				nError = _SendOrder(aOrderDownloadZip);
				}

			OnlineContactResult nResult = _GetResult(nError);

			// Extract documents from the ZIP and cache them here.
			EbicsDataBuffer eZip = aOrderDownloadZip.OrderData;
			if ((eZip != null) && (eZip.Length > 0))
				{
				foreach (EbicsOrderZipEntry aZipEntry in aOrderDownloadZip.ZipEntries)
					{
					string sFilename = aZipEntry.FileName;
					Script.DocketAppend(OnlineDocketIcon.Progress, aZipEntry.FileName);
					try
						{
						// Parse the PDF file name and determine its attributes.
						EbicsFileName aEbicsFileName = EbicsFileName.ParseFileName(sFilename);

						// Determine which account this {BKA,BKI,...} belongs to.
						EbicsAccountInfo aAcctInfo = aEbicsFileName.Account;
						if (aAcctInfo == null)
							{
							Script.DocketAppend(OnlineDocketIcon.Error, Txt.Format("OnlineContactEbics_IgnoredFile", sFilename) + " (1)");
							continue;
							}

						// Determine the account ID of the account to add this file to.
						string sAcctIBAN = aAcctInfo.IBAN;
						string sAcctNo = aAcctInfo.AcctNo;
						string sBankCode = aAcctInfo.BankCode;
						string sCurrencyCode = aAcctInfo.Currency;

						// Determine which account this {BKA,BKI,...} belongs to.
						Acct aAcct;
						// An IBAN wins over account number plus bank code. Each rejected file gets
						// a docket line with a suffix from (1) to (6), which tells which check
						// failed.
						if (!string.IsNullOrEmpty(sAcctIBAN))	// Prefer IBAN over BLZ,Acct
							aAcct = Model.Accts.FindAcct(sAcctIBAN, sCurrencyCode, null, AcctTypes.Bank);
						else if (!string.IsNullOrEmpty(sAcctNo) && !string.IsNullOrEmpty(sBankCode))
							aAcct = Model.Accts.FindAcct(null, sAcctNo, sBankCode, sCurrencyCode, null, AcctTypes.None);
						else
							{
							Script.DocketAppend(OnlineDocketIcon.Error, Txt.Format("OnlineContactEbics_IgnoredFile", sFilename) + " (2)");
							continue;
							}
						if (aAcct == null)
							{
							Script.DocketAppend(OnlineDocketIcon.Error, Txt.Format("OnlineContactEbics_IgnoredFile", sFilename) + " (3)");
							continue;
							}
						// Files for accounts that belong to another online contact are ignored, so
						// that one contact does not attach documents to another contact's account.
						if (aAcct.Contact != this)
							{
							Script.DocketAppend(OnlineDocketIcon.Error, Txt.Format("OnlineContactEbics_IgnoredFile", sFilename) + " (4)");
							continue;
							}

						AcctFile aAcctFile = CreateAcctFile(Model, aEbicsFileName);
						if (aAcctFile == null)
							{
							Script.DocketAppend(OnlineDocketIcon.Error, Txt.Format("OnlineContactEbics_IgnoredFile", sFilename) + " (5)");
							continue;
							}
						aAcctFile.Acct = aAcct;
						aAcctFile.PrimeData(aZipEntry.FileData);
						m_vCacheAcctFiles.Add(aAcctFile);
						}
					catch
						{
						// In case the file name cannot be parsed.
						Script.DocketAppend(OnlineDocketIcon.Error, Txt.Format("OnlineContactEbics_IgnoredFile", sFilename) + " (6)");
						}
					}
				}

			return nResult;
			}

		// ----------------------------------------------------------
		// EBICS protocol helpers.
		// ----------------------------------------------------------

		/// <summary>
		/// Determines whether the specified account is supported by the OnlineContact.
		/// </summary>
		/// <param name="aAcct">The account.</param>
		/// <returns>
		/// 	<c>true</c> if the account is supported; otherwise, <c>false</c>.
		/// </returns>
		public override bool SupportsAccount(Acct aAcct)
			{
			// Must be a bank account for us to support it.
			if (aAcct.AcctType != AcctTypes.Bank)
				return false;

			// Pre-loaded HTD entries weren't loaded.  We'll simply attempt to download the account anyway.
			if (m_vsSupportedAcctIBANs == null)
				return true;
			else
				{
				// Does this account also appear in the HTD file as an account we're authorised to manage?
				if (!string.IsNullOrEmpty(aAcct.IBAN) && m_vsSupportedAcctIBANs.Contains(aAcct.IBAN))
					return true;
				if (!string.IsNullOrEmpty(aAcct.AcctNo) && m_vsSupportedAcctNos.Contains(aAcct.AcctNo))
					return true;

				// Bank account wasn't available in the HTD file.  Don't support it here.
				return false;
				}
			}

		/// <summary>
		/// Determines whether the specified order type is supported by the OnlineContact for the selected account.
		/// </summary>
		/// <param name="aAcct">The account.</param>
		/// <param name="nOrderType">Type of the order.</param>
		/// <returns>
		/// 	<c>true</c> if the order type is supported; otherwise, <c>false</c>.
		/// </returns>
		public override bool SupportsOrder(Acct aAcct, OutboxOrderType nOrderType)
			{
			switch (nOrderType)
				{
				case OutboxOrderType.SepaSingRemitt:
				case OutboxOrderType.SepaMultRemitt:
					// A credit transfer counts as supported when either the plain or the VoP order
					// type is in the HTD, because the choice is only made when sending.
					return EbicsSupportsOrder(_GetCreditTransferOrderType(false), _GetCreditTransferOrderType(true));

				case OutboxOrderType.SepaSingDirDeb:
				case OutboxOrderType.SepaMultDirDeb:
					return EbicsSupportsOrder(_GetDirectDebitOrderType());

				case OutboxOrderType.SepaSingDirDebB2B:
				case OutboxOrderType.SepaMultDirDebB2B:
					return EbicsSupportsOrder(_GetBusinessDebitOrderType());

				case OutboxOrderType.IntRemitt:
				case OutboxOrderType.MultIntRemitt:
					return EbicsSupportsOrder("AZV");

				case OutboxOrderType.IntRemittIso20022:
				case OutboxOrderType.MultIntRemittIso20022:
					return EbicsSupportsOrder("AXZ");

				case OutboxOrderType.PayCheckSign:
					return EbicsSupportsOrder("HVE");

				case OutboxOrderType.PayCheckCancel:
					return EbicsSupportsOrder("HVS");

				case OutboxOrderType.SepaInstPaymt:
				case OutboxOrderType.SepaMultInstPaymt:
					return EbicsSupportsOrder(_GetInstPaymtOrderType(false), _GetInstPaymtOrderType(true));

				case OutboxOrderType.SepaUrgntPaymt:
					return EbicsSupportsOrder("CCU");
				}
			return false;
			}

		/// <summary>
		/// Called to determine whether an EBICS order type is supported,
		/// based on the parsed HTD response file.
		/// </summary>
		/// <param name="vsOrderTypes">An array of EBICS order types to test against the HTD.</param>
		/// <returns>
		/// <c>true</c> if any one of the specified EBICS order types is supported,
		/// or if we don't know because the HTD isn't available.
		/// </returns>
		private bool EbicsSupportsOrder(params string[] vsOrderTypes)
			{
			// HTD file missing - don't know.  Assume it's supported.
			if (m_vsSupportedOrderTypes == null)
				return true;

			// Is any one of the order types supported?
			foreach (string sOrderType in vsOrderTypes)
				{
				if (!string.IsNullOrEmpty(sOrderType) && m_vsSupportedOrderTypes.Contains(sOrderType))
					return true;
				}

			// HTD file is available but doesn't claim to support the order.
			return false;
			}

		/// <summary>
		/// Gets a value indicating whether we have previously saved HTD data.
		/// </summary>
		/// <value><c>true</c> if a previous HTD download yielded the HTD data;
		/// <c>false</c> otherwise.</value>
		private bool HaveHTD
			{
			get
				{
				return m_vsSupportedOrderTypes != null;
				}
			}

		/// <summary>
		/// Clears the HTD settings.
		/// </summary>
		private void ClearHTD()
			{
			m_vsSupportedOrderTypes = null;
			m_vsSupportedAcctIBANs = null;
			m_vsSupportedAcctNos = null;

			m_aEbicsContact.Parameters.Remove(PARAM_HTDRESPONSEORDERDATA);
			}

		/// <summary>
		/// Saves the HTD to stable storage.
		/// </summary>
		private void SaveHTD(EbicsHTDResponseOrderData aHTDResponseOrderData)
			{
			// Update local state first.
			_ProcessHTDResponseOrderData(aHTDResponseOrderData);

			// Store the HTD data as Base64 in the contact parameters.
			string sHTDResponseOrderDataBase64 = null;
			if (aHTDResponseOrderData != null)
				{
				EbicsVersion nEbicsVersion = (EbicsVersion)Version;
				sHTDResponseOrderDataBase64 = aHTDResponseOrderData.ToBuffer(nEbicsVersion).ToBase64();
				}

			// When the HTD is missing, null is stored, so the parameter counts as absent and
			// Status asks for synchronisation again.
			m_aEbicsContact.Parameters[PARAM_HTDRESPONSEORDERDATA] = sHTDResponseOrderDataBase64;
			}

		/// <summary>
		/// Loads the HTD from stable storage.
		/// </summary>
		private void LoadHTD()
			{
			EbicsHTDResponseOrderData aHTDResponseOrderData = null;
			object oBase64ValueObject = m_aEbicsContact.Parameters[PARAM_HTDRESPONSEORDERDATA];
			if (oBase64ValueObject != null)
				{
				EbicsDataBuffer eBase64EncodedValue = new EbicsDataBuffer((string)oBase64ValueObject);
				aHTDResponseOrderData = new EbicsHTDResponseOrderData();
				EbicsVersion nEbicsVersion = (EbicsVersion)Version;
				// The stored HTD is read back with the contact's current version. This is why
				// Version's setter clears the HTD: data saved under one version is not re-read
				// under another.
				aHTDResponseOrderData.FromBuffer(eBase64EncodedValue, nEbicsVersion);
				}
			_ProcessHTDResponseOrderData(aHTDResponseOrderData);
			}

		/// <summary>
		/// Processes the HTD data and sets the member variables based on what
		/// was passed in.
		/// </summary>
		private void _ProcessHTDResponseOrderData(EbicsHTDResponseOrderData aHTDResponseOrderData)
			{
			// Clear out existing entries.
			m_vsSupportedOrderTypes = null;
			m_vsSupportedAcctIBANs = null;
			m_vsSupportedAcctNos = null;

			// Save the retrieved data, if any.
			if (aHTDResponseOrderData != null)
				{
				// Order types.  A list of strings of EBICS order types (e.g. "STA" or "FUL" or "ZKA").
				m_vsSupportedOrderTypes = new HashSet<string>();
				m_vsSupportedOrderTypes.UnionWith(aHTDResponseOrderData.GetOrderTypes(m_aEbicsContact));
				// For these two host IDs, the HVZ/HVD/HVE/HVS order types are added even when the
				// HTD does not list them.
				if (HostID == "PFEBICS" || HostID == "PFEBICST1")
					m_vsSupportedOrderTypes.UnionWith(new string[] { "HVZ", "HVD", "HVE", "HVS" });

				// Accounts.
				EbicsAccountInfos aAccountInfos = aHTDResponseOrderData.AccountInfos;
				// With an HTD that lists no accounts, the account sets stay null, which
				// SupportsAccount reads as "accept any account".
				if (aAccountInfos.Count > 0)
					{
					m_vsSupportedAcctIBANs = new HashSet<string>();
					m_vsSupportedAcctNos = new HashSet<string>();
					foreach (EbicsAccountInfo aAccountInfo in aAccountInfos)
						{
						if (!string.IsNullOrEmpty(aAccountInfo.IBAN))
							m_vsSupportedAcctIBANs.Add(aAccountInfo.IBAN);
						if (!string.IsNullOrEmpty(aAccountInfo.AcctNo))
							m_vsSupportedAcctNos.Add(aAccountInfo.AcctNo);
						}
					}
				}
			}
		}
	}
