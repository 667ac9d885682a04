/*
 * Answers whether a FinTS contact can perform a key management action, runs that action online,
 * and turns stored outbox orders into FinTS orders through builders that are created on first use.
 * SupportsKeyManagement only answers yes when the contact is RSA, synchronised and has a security
 * media type; it then checks the medium's capabilities for each action. OnKeyManagement sets
 * Script and creates m_aBanking for the duration of one dialog and releases both in its finally
 * block. Builders are created by _CreateBuilder, and only those whose IsSupported is true are
 * cached in m_vBuilders through _GetBuilder. _BuildOrder sends each order type to a method that
 * reads the order's XML OrderData in a fixed element order and passes the values to the matching
 * builder.
 */
using System;
using Galvira.AppBase;
using Galvira.FinTS;
using Galvira.FinTS.Online;
using Galvira.Swift;
using Galvira.Sepa;

namespace Galvira.FinModel
{
	public partial class OnlineContactFinTS : OnlineContact, IOnlineContactPersist
	{
		/// <summary>
		///	Checks if this external resource supports this key management action.
		/// </summary>
		/// <param name="nAction">The action.</param>
		/// <returns><c>true</c> when this action is supported, <c>false</c> otherwise.</returns>
		public override bool SupportsKeyManagement(OnlineKeyManagementAction nAction)
		{
			// These three conditions gate every action: if any of them fails, the method returns
			// false without looking at nAction.
			bool fSupports = m_aFinContact.IsRSA && m_aFinContact.IsSynchronised
				&& m_aFinContact.SecurityMediaType != FinSecurityMediaType.None;
			IFinSecurityMedia aSecurityMedia = null;
			// Reading SecurityMedia may throw; the exception is swallowed and the medium is
			// treated as absent, so the capability checks below answer false instead of the
			// exception reaching the caller.
			try { aSecurityMedia = m_aFinContact.SecurityMedia; } catch { ; }
			if (fSupports)
			{
				// An action that is not listed in this switch keeps the result of the base
				// conditions, so it is reported as supported whenever those three conditions hold.
				switch (nAction)
				{
					case OnlineKeyManagementAction.KeyBlock:
						// Blocking keys needs a medium to be present, but no particular
						// capability.
						fSupports = aSecurityMedia != null;
						break;
					// A key change needs a medium that reports the CanChangeUserKeys capability, not
					// just any medium.
					case OnlineKeyManagementAction.KeyChange:
						fSupports = aSecurityMedia != null
							&& aSecurityMedia.Capabilities.HasFlag(FinSecurityMediaCaps.CanChangeUserKeys);
						break;
					case OnlineKeyManagementAction.KeyUpgrade:
						fSupports = aSecurityMedia != null
							&& aSecurityMedia.Capabilities.HasFlag(FinSecurityMediaCaps.CanChangeUserKeys);
						// A key upgrade needs both the capability and a security procedure version
						// of 1, 2 or 5. For example, a capable medium with version 3 still returns
						// false.
						if (fSupports)
							fSupports = m_aFinContact.SecurityProcVersion == 1
								|| m_aFinContact.SecurityProcVersion == 2
								|| m_aFinContact.SecurityProcVersion == 5;
						break;
				}
			}
			return fSupports;
		}

		/// <summary>
		///	Invoked to perform a key management action online.
		/// </summary>
		/// <param name="nAction">The action.</param>
		/// <param name="aScript">Script to append success/progress/failure entries to.</param>
		/// <returns>Completes <c>true</c> on success.</returns>
		protected override bool OnKeyManagement(OnlineScript aScript, OnlineKeyManagementAction nAction)
		{
			// Stays false when an exception is thrown and when the action falls into the default
			// case.
			bool fSuccess = false;
			try
			{
				// Script must be set before the banking object is created and before the dialogs
				// run, because the catch block writes to Script rather than to aScript. The
				// finally block clears it again.
				Script = aScript;
				// A fresh m_aBanking is created for each call and disposed in the finally block,
				// so no banking session outlives a single key action.
				_InvokeCreateBanking();
				FinDialogResult aResult;
				switch (nAction)
				{
					case OnlineKeyManagementAction.KeyBlock:
						// The progress entry is appended before the dialog starts, so it appears
						// in the script even if the dialog throws.
						aScript.DocketAppend(OnlineDocketIcon.Progress, Txt.Get("OnlineContactFinTS_KeyBlock"));
						aResult = m_aBanking.KeyBlockDialog();
						break;
					case OnlineKeyManagementAction.KeyChange:
						aScript.DocketAppend(OnlineDocketIcon.Progress, Txt.Get("OnlineContactFinTS_KeyChange"));
						aResult = m_aBanking.KeyChangeDialog();
						break;
					case OnlineKeyManagementAction.KeyUpgrade:
						aScript.DocketAppend(OnlineDocketIcon.Progress, Txt.Get("OnlineContactFinTS_KeyUpgrade"));
						aResult = m_aBanking.KeyUpgradeDialog(null);
						break;
					default:
						// An action without a dialog gets a NotSupported result. That makes
						// fSuccess false, but SetChanged still runs below.
						aResult = new FinDialogResult(FinDialogResultCode.NotSupported, null);
						break;
				}
				fSuccess = aResult.IsSuccess;
				// The contact is marked changed once any dialog returns, whether or not it
				// succeeded, since a failed dialog may still have altered the contact's state.
				SetChanged();
			}
			catch (Exception aException)
			{
				// The exception is logged and shown as a fatal docket entry, and the method
				// returns false instead of rethrowing.
				App.Singleton.Logging.Exception(aException, "KeyManagement");
                Script.DocketAppend(OnlineDocketIcon.Fatal, aException.Message);
			}
			finally
			{
				// Runs on both success and failure, so the banking object and the Script reference
				// are always released.
				_DisposeBanking();
				Script = null;
			}
			return fSuccess;
		}

		/// <summary>
		/// Returns the cached builder for a type, or creates one when the contact has BPD. If
		/// creation throws, the error is logged and null is returned without caching anything. A
		/// builder that reports IsSupported false is dropped and not cached, so the next call
		/// creates and tests it again. A type that _CreateBuilder does not handle, such as
		/// BuilderType.None, yields null.
		/// </summary>
		private FinOrderBuilder _GetBuilder(BuilderType nBuilderType)
		{
			FinOrderBuilder aBuilder = null;
			// A builder that is already cached is returned even if BPD has since become null. The
			// BPD check only guards the creation of new builders.
			if (!m_vBuilders.TryGetValue(nBuilderType, out aBuilder) && m_aFinContact.BPD != null)
			{
				try { aBuilder = _CreateBuilder(nBuilderType); }
				catch (Exception e) { App.Singleton.Logging.Exception(e, $"{nameof(_GetBuilder)}({nBuilderType})"); return null; }
				if (aBuilder != null)
				{
					// Only supported builders are cached, so every non-null entry in m_vBuilders
					// has IsSupported true at the time it was stored.
					if (aBuilder.IsSupported)
						m_vBuilders[nBuilderType] = aBuilder;
					else
						aBuilder = null;
				}
			}
			return aBuilder;
		}

		/// <summary>
		/// Two steps: first find a builder for the order type, then have _SupportsOrder accept it
		/// for this account. A null at either step gives null.
		/// </summary>
		private FinOrderBuilder _GetSupportedOrderBuilder(Acct aAcct, OutboxOrderType nOrderType)
		{
			FinOrderBuilder aBuilder = _GetOrderBuilder(aAcct, nOrderType);
			return aBuilder != null ? _SupportsOrder(aAcct, aBuilder) ? aBuilder : null : null;
		}

		/// <summary>
		/// Resolves a builder without the final per-account check that _GetSupportedOrderBuilder
		/// adds. The PayCheck cases do call _SupportsOrder to choose between their two builders.
		/// </summary>
		private FinOrderBuilder _GetOrderBuilder(Acct aAcct, OutboxOrderType nOrderType)
		{
			FinOrderBuilder aBuilder = null; // Assume unsupported order as default

			// Primary check: SEPA builder for sure
			if ((aBuilder = _GetSepaPaymtBuilder(nOrderType, false)) != null)
				return aBuilder;

			// Otherwise: Builder per specific order only
			switch (nOrderType)
			{
				case OutboxOrderType.IntRemitt:
					aBuilder = _GetBuilder(BuilderType.FinInternationalRemittBuilder);
					break;
				case OutboxOrderType.PrepaidLoad:
					aBuilder = _GetBuilder(BuilderType.FinPrepaidLoadBuilder);
					break;
				case OutboxOrderType.CustMsg:
					aBuilder = _GetBuilder(BuilderType.FinCustMsgBuilder);
					break;
				case OutboxOrderType.SepaCancelPostdatedSingRemitt:
					aBuilder = _GetBuilder(BuilderType.FinSepaCancelPostdatedSingRemittBuilder);
					break;
				case OutboxOrderType.SepaCancelPostdatedSingDirDeb:
					aBuilder = _GetBuilder(BuilderType.FinSepaCancelPostdatedSingDirDebBuilder);
					break;
				case OutboxOrderType.SepaCancelPostdatedSingDirDebB2B:
					aBuilder = _GetBuilder(BuilderType.FinSepaCancelPostdatedBusinessSingDirDebBuilder);
					break;
				case OutboxOrderType.SepaSetupStandingOrder:
					aBuilder = _GetBuilder(BuilderType.FinSepaSetupStoBuilder);
					break;
				case OutboxOrderType.SepaModifyStandingOrder:
					aBuilder = _GetBuilder(BuilderType.FinSepaModifyStoBuilder);
					break;
				case OutboxOrderType.SepaCancelStandingOrder:
					aBuilder = _GetBuilder(BuilderType.FinSepaCancelStoBuilder);
					break;
				case OutboxOrderType.SepaSetupStandingInstPaymt:
					aBuilder = _GetBuilder(BuilderType.FinSepaSetupInstPaymtStoBuilder);
					break;
				case OutboxOrderType.SepaModifyStandingInstPaymt:
					aBuilder = _GetBuilder(BuilderType.FinSepaModifyInstPaymtStoBuilder);
					break;
				case OutboxOrderType.SepaCancelStandingInstPaymt:
					// Cancelling a standing instant payment uses the same FinSepaCancelStoBuilder
					// as cancelling a standing order.
					aBuilder = _GetBuilder(BuilderType.FinSepaCancelStoBuilder);
					break;
				case OutboxOrderType.PayCheckSign:
					aBuilder = _GetBuilder(BuilderType.FinDistSignatureOrderBuilder);
					// The first signature builder is preferred. If _SupportsOrder rejects it for
					// this account, the Hvb variant is returned instead, without a check at this
					// point.
					if (_SupportsOrder(aAcct, aBuilder))
						return aBuilder;
					aBuilder = _GetBuilder(BuilderType.FinDistHvbSignatureOrderBuilder);
					break;
				case OutboxOrderType.PayCheckCancel:
					aBuilder = _GetBuilder(BuilderType.FinDistCancellationOrderBuilder);
					// Cancellation follows the same pattern: the first builder is returned if
					// supported, otherwise the Hvb variant is returned.
					if (_SupportsOrder(aAcct, aBuilder))
						return aBuilder;
					aBuilder = _GetBuilder(BuilderType.FinDistHvbCancellationOrderBuilder);
					break;
				case OutboxOrderType.SepaRejectDebit:
					aBuilder = _GetBuilder(BuilderType.FinSepaDirectDebitRejectBuilder);
					break;
				case OutboxOrderType.Acknowledge:
					aBuilder = _GetBuilder(BuilderType.FinAcknowledgementBuilder);
					break;

				// No further builder for these order types
				case OutboxOrderType.SepaSingDirDeb:
				case OutboxOrderType.SepaMultRemitt:
				case OutboxOrderType.SepaMultDirDeb:
				case OutboxOrderType._UNSUPPORTED_SepaPostdatedSingRemitt:
				case OutboxOrderType.MultIntRemitt:
				case OutboxOrderType.SepaReclassification:
				case OutboxOrderType.SepaSetupStandingDirDeb:
				case OutboxOrderType.SepaModifyStandingDirDeb:
				case OutboxOrderType.SepaCancelStandingDirDeb:
				case OutboxOrderType.SepaMultInstPaymt:
				case OutboxOrderType.SepaInstPaymtReclassification:
					break;
			}
			return aBuilder;
		}

		/// <summary>
		/// Maps an order type and the flag for a future requested date to a builder type. With the
		/// flag set, single and multiple remittances and instant payments pick their postdated
		/// builders. For example, SepaSingRemitt with true gives
		/// FinSepaSubmitPostdatedSingRemittBuilder. Direct debits always use their postdated
		/// builders, whatever the flag. Unmapped types stay None, which produces null.
		/// </summary>
		private FinSepaOrderBuilder _GetSepaPaymtBuilder(OutboxOrderType nOrderType, bool fFutureRequestedDate)
		{
			BuilderType nBuilderType = BuilderType.None;
			switch (nOrderType)
			{
				case OutboxOrderType.SepaSingRemitt:
					nBuilderType = fFutureRequestedDate ? BuilderType.FinSepaSubmitPostdatedSingRemittBuilder : BuilderType.FinSepaSingRemittBuilder;
					break;
				case OutboxOrderType.SepaReclassification:
					nBuilderType = BuilderType.FinSepaReclassBuilder;
					break;
				case OutboxOrderType.SepaInstPaymtReclassification:
					nBuilderType = BuilderType.FinSepaInstPaymtReclassBuilder;
					break;
				case OutboxOrderType.SepaInstPaymt:
					nBuilderType = fFutureRequestedDate ? BuilderType.FinSepaSubmitPostdatedInstPaymtBuilder : BuilderType.FinSepaInstPaymtBuilder;
					break;
				case OutboxOrderType.SepaUrgntPaymt:
					nBuilderType = BuilderType.FinSepaUrgntPaymtBuilder;
					break;
				case OutboxOrderType.SepaSingDirDeb:
					nBuilderType = BuilderType.FinSepaSubmitPostdatedSingDirDebBuilder;
					break;
				case OutboxOrderType.SepaSingDirDebB2B:
					nBuilderType = BuilderType.FinSepaSubmitPostdatedBusinessSingDirDebBuilder;
					break;
				case OutboxOrderType.SepaMultRemitt:
					nBuilderType = fFutureRequestedDate ? BuilderType.FinSepaSubmitPostdatedMultRemittBuilder : BuilderType.FinSepaMultRemittBuilder;
					break;
				case OutboxOrderType.SepaMultInstPaymt:
					nBuilderType = fFutureRequestedDate ? BuilderType.FinSepaSubmitPostdatedMultInstPaymtBuilder : BuilderType.FinSepaMultInstPaymtBuilder;
					break;
				case OutboxOrderType.SepaMultDirDeb:
					nBuilderType = BuilderType.FinSepaSubmitPostdatedMultDirDebBuilder;
					break;
				case OutboxOrderType.SepaMultDirDebB2B:
					nBuilderType = BuilderType.FinSepaSubmitPostdatedBusinessMultDirDebBuilder;
					break;
				case OutboxOrderType.IntRemittIso20022:
				case OutboxOrderType.MultIntRemittIso20022:
					nBuilderType = BuilderType.FinSepaIntRemittBuilder;
					break;
			}
			// The cast requires every builder type mapped above to derive from
			// FinSepaOrderBuilder. A null result passes through the cast unchanged.
			return (FinSepaOrderBuilder)_GetBuilder(nBuilderType);
		}

		/// <summary>
		/// Constructs a builder bound to m_aFinContact. Any type without a case here, including
		/// None, returns null. Exceptions from constructors are caught and logged by _GetBuilder.
		/// </summary>
		private FinOrderBuilder _CreateBuilder(BuilderType nBuilderType)
		{
			FinOrderBuilder aBuilder = null;
			switch (nBuilderType)
			{
				case BuilderType.FinAcctBalBuilder:
					aBuilder = new FinAcctBalBuilder(m_aFinContact);
					break;
				case BuilderType.FinAcctDetailsBuilder:
					aBuilder = new FinAcctDetailsBuilder(m_aFinContact);
					break;
				case BuilderType.FinAcctMvmtsSpecifiedPeriodBuilder:
					aBuilder = new FinAcctMvmtsSpecifiedPeriodBuilder(m_aFinContact);
					break;
				case BuilderType.FinAcctStmtBuilder:
					aBuilder = new FinAcctStmtBuilder(m_aFinContact);
					break;
				case BuilderType.FinAcctStmtCamtBuilder:
					aBuilder = new FinAcctStmtCamtBuilder(m_aFinContact);
					break;
				case BuilderType.FinAcctStmtListBuilder:
					aBuilder = new FinAcctStmtListBuilder(m_aFinContact);
					break;
				case BuilderType.FinAcctStmtPdfBuilder:
					aBuilder = new FinAcctStmtPdfBuilder(m_aFinContact);
					break;
				case BuilderType.FinAcknowledgementBuilder:
					aBuilder = new FinAcknowledgementBuilder(m_aFinContact);
					break;
				case BuilderType.FinBuildingSavingsInfosBuilder:
					aBuilder = new FinBuildingSavingsInfosBuilder(m_aFinContact);
					break;
				case BuilderType.FinBuildingSavingsMvmtsBuilder:
					aBuilder = new FinBuildingSavingsMvmtsBuilder(m_aFinContact);
					break;
				case BuilderType.FinCamtStatementBuilder:
					aBuilder = new FinCamtStatementBuilder(m_aFinContact);
					break;
				case BuilderType.FinChangePinBuilder:
					aBuilder = new FinChangePinBuilder(m_aFinContact);
					break;
				case BuilderType.FinConsentDeclarationBuilder:
					aBuilder = new FinConsentDeclarationBuilder(m_aFinContact);
					break;
				case BuilderType.FinCreditCardBalBuilder:
					aBuilder = new FinCreditCardBalBuilder(m_aFinContact);
					break;
				case BuilderType.FinCreditCardMvmtsBuilder:
					aBuilder = new FinCreditCardMvmtsBuilder(m_aFinContact);
					break;
				case BuilderType.FinCreditCardStmtBuilder:
					aBuilder = new FinCreditCardStmtBuilder(m_aFinContact);
					break;
				case BuilderType.FinCreditCardStmtListBuilder:
					aBuilder = new FinCreditCardStmtListBuilder(m_aFinContact);
					break;
				case BuilderType.FinCustMsgBuilder:
					aBuilder = new FinCustMsgBuilder(m_aFinContact);
					break;
				case BuilderType.FinDekaFondsListBuilder:
					aBuilder = new FinDekaFondsListBuilder(m_aFinContact);
					break;
				case BuilderType.FinDistCancellationOrderBuilder:
					aBuilder = new FinDistCancellationOrderBuilder(m_aFinContact);
					break;
				case BuilderType.FinDistHvbCancellationOrderBuilder:
					aBuilder = new FinDistHvbCancellationOrderBuilder(m_aFinContact);
					break;
				case BuilderType.FinDistHvbOrderListBuilder:
					aBuilder = new FinDistHvbOrderListBuilder(m_aFinContact);
					break;
				case BuilderType.FinDistHvbSignatureOrderBuilder:
					aBuilder = new FinDistHvbSignatureOrderBuilder(m_aFinContact);
					break;
				case BuilderType.FinDistOrderListBuilder:
					aBuilder = new FinDistOrderListBuilder(m_aFinContact);
					break;
				case BuilderType.FinDistSignatureOrderBuilder:
					aBuilder = new FinDistSignatureOrderBuilder(m_aFinContact);
					break;
				case BuilderType.FinDocListBuilder:
					aBuilder = new FinDocListBuilder(m_aFinContact);
					break;
				case BuilderType.FinDocReqBuilder:
					aBuilder = new FinDocReqBuilder(m_aFinContact);
					break;
				case BuilderType.FinFixedtermDepositInventoryBuilder:
					aBuilder = new FinFixedtermDepositInventoryBuilder(m_aFinContact);
					break;
				case BuilderType.FinInternationalRemittBuilder:
					aBuilder = new FinInternationalRemittBuilder(m_aFinContact);
					break;
				case BuilderType.FinMailDownloadBuilder:
					aBuilder = new FinMailDownloadBuilder(m_aFinContact);
					break;
				case BuilderType.FinMailListBuilder:
					aBuilder = new FinMailListBuilder(m_aFinContact);
					break;
				case BuilderType.FinPortfAcctStatementReqBuilder:
					aBuilder = new FinPortfAcctStatementReqBuilder(m_aFinContact);
					break;
				case BuilderType.FinPortfListBuilder:
					aBuilder = new FinPortfListBuilder(m_aFinContact);
					break;
				case BuilderType.FinPortfOrderStatReqBuilder:
					aBuilder = new FinPortfOrderStatReqBuilder(m_aFinContact);
					break;
				case BuilderType.FinPrepaidLoadBuilder:
					aBuilder = new FinPrepaidLoadBuilder(m_aFinContact);
					break;
				case BuilderType.FinSepaAllStoBuilder:
					aBuilder = new FinSepaAllStoBuilder(m_aFinContact);
					break;
				case BuilderType.FinSepaCancelPostdatedBusinessSingDirDebBuilder:
					aBuilder = new FinSepaCancelPostdatedBusinessSingDirDebBuilder(m_aFinContact);
					break;
				case BuilderType.FinSepaCancelPostdatedSingDirDebBuilder:
					aBuilder = new FinSepaCancelPostdatedSingDirDebBuilder(m_aFinContact);
					break;
				case BuilderType.FinSepaCancelPostdatedSingRemittBuilder:
					aBuilder = new FinSepaCancelPostdatedSingRemittBuilder(m_aFinContact);
					break;
				case BuilderType.FinSepaCancelStoBuilder:
					aBuilder = new FinSepaCancelStoBuilder(m_aFinContact);
					break;
				case BuilderType.FinSepaDirectDebitIndicationListBuilder:
					aBuilder = new FinSepaDirectDebitIndicationListBuilder(m_aFinContact);
					break;
				case BuilderType.FinSepaDirectDebitRejectBuilder:
					aBuilder = new FinSepaDirectDebitRejectBuilder(m_aFinContact);
					break;
				case BuilderType.FinSepaDraftOrderBuilder:
					aBuilder = new FinSepaDraftOrderBuilder(m_aFinContact);
					break;
				case BuilderType.FinSepaInstPaymtBuilder:
					aBuilder = new FinSepaInstPaymtBuilder(m_aFinContact);
					break;
				case BuilderType.FinSepaInstPaymtReclassBuilder:
					aBuilder = new FinSepaInstPaymtReclassBuilder(m_aFinContact);
					break;
				case BuilderType.FinSepaIntRemittBuilder:
					aBuilder = new FinSepaIntRemittBuilder(m_aFinContact);
					break;
				case BuilderType.FinSepaModifyInstPaymtStoBuilder:
					aBuilder = new FinSepaModifyInstPaymtStoBuilder(m_aFinContact);
					break;
				case BuilderType.FinSepaModifyStoBuilder:
					aBuilder = new FinSepaModifyStoBuilder(m_aFinContact);
					break;
				case BuilderType.FinSepaMultInstPaymtBuilder:
					aBuilder = new FinSepaMultInstPaymtBuilder(m_aFinContact);
					break;
				case BuilderType.FinSepaMultInstPaymtStatusBuilder:
					aBuilder = new FinSepaMultInstPaymtStatusBuilder(m_aFinContact);
					break;
				case BuilderType.FinSepaMultRemittBuilder:
					aBuilder = new FinSepaMultRemittBuilder(m_aFinContact);
					break;
				case BuilderType.FinSepaOutstandingPostdatedBusinessSingDirDebBuilder:
					aBuilder = new FinSepaOutstandingPostdatedBusinessSingDirDebBuilder(m_aFinContact);
					break;
				case BuilderType.FinSepaOutstandingPostdatedSingDirDebBuilder:
					aBuilder = new FinSepaOutstandingPostdatedSingDirDebBuilder(m_aFinContact);
					break;
				case BuilderType.FinSepaOutstandingPostdatedSingRemittBuilder:
					aBuilder = new FinSepaOutstandingPostdatedSingRemittBuilder(m_aFinContact);
					break;
				case BuilderType.FinSepaReclassAcctListBuilder:
					aBuilder = new FinSepaReclassAcctListBuilder(m_aFinContact);
					break;
				case BuilderType.FinSepaReclassBuilder:
					aBuilder = new FinSepaReclassBuilder(m_aFinContact);
					break;
				case BuilderType.FinSepaSetupInstPaymtStoBuilder:
					aBuilder = new FinSepaSetupInstPaymtStoBuilder(m_aFinContact);
					break;
				case BuilderType.FinSepaSetupStoBuilder:
					aBuilder = new FinSepaSetupStoBuilder(m_aFinContact);
					break;
				case BuilderType.FinSepaSingInstPaymtStatusBuilder:
					aBuilder = new FinSepaSingInstPaymtStatusBuilder(m_aFinContact);
					break;
				case BuilderType.FinSepaSingRemittBuilder:
					aBuilder = new FinSepaSingRemittBuilder(m_aFinContact);
					break;
				case BuilderType.FinSepaSubmitPostdatedBusinessMultDirDebBuilder:
					aBuilder = new FinSepaSubmitPostdatedBusinessMultDirDebBuilder(m_aFinContact);
					break;
				case BuilderType.FinSepaSubmitPostdatedBusinessSingDirDebBuilder:
					aBuilder = new FinSepaSubmitPostdatedBusinessSingDirDebBuilder(m_aFinContact);
					break;
				case BuilderType.FinSepaSubmitPostdatedInstPaymtBuilder:
					aBuilder = new FinSepaSubmitPostdatedInstPaymtBuilder(m_aFinContact);
					break;
				case BuilderType.FinSepaSubmitPostdatedMultDirDebBuilder:
					aBuilder = new FinSepaSubmitPostdatedMultDirDebBuilder(m_aFinContact);
					break;
				case BuilderType.FinSepaSubmitPostdatedMultInstPaymtBuilder:
					aBuilder = new FinSepaSubmitPostdatedMultInstPaymtBuilder(m_aFinContact);
					break;
				case BuilderType.FinSepaSubmitPostdatedMultRemittBuilder:
					aBuilder = new FinSepaSubmitPostdatedMultRemittBuilder(m_aFinContact);
					break;
				case BuilderType.FinSepaSubmitPostdatedSingDirDebBuilder:
					aBuilder = new FinSepaSubmitPostdatedSingDirDebBuilder(m_aFinContact);
					break;
				case BuilderType.FinSepaSubmitPostdatedSingRemittBuilder:
					aBuilder = new FinSepaSubmitPostdatedSingRemittBuilder(m_aFinContact);
					break;
				case BuilderType.FinSepaUrgntPaymtBuilder:
					aBuilder = new FinSepaUrgntPaymtBuilder(m_aFinContact);
					break;
				case BuilderType.FinTanGeneratorSyncBuilder:
					aBuilder = new FinTanGeneratorSyncBuilder(m_aFinContact);
					break;
				case BuilderType.FinTaxExemptionListBuilder:
					aBuilder = new FinTaxExemptionListBuilder(m_aFinContact);
					break;
				case BuilderType.FinWhitelistListBuilder:
					aBuilder = new FinWhitelistListBuilder(m_aFinContact);
					break;
			}
			return aBuilder;
		}

		/// <summary>
		/// Sends each outbox order type to its build method. A type without a case here returns
		/// null.
		/// </summary>
		private FinOrder _BuildOrder(Acct aAcct, OutboxOrder aOrder)
		{
			FinOrder aFinOrder = null;
			switch (aOrder.OrderType)
			{
				case OutboxOrderType.SepaSingRemitt:
				case OutboxOrderType.SepaSingDirDeb:
				case OutboxOrderType.SepaMultRemitt:
				case OutboxOrderType.SepaMultDirDeb:
				case OutboxOrderType.SepaReclassification:
				case OutboxOrderType.SepaInstPaymt:
				case OutboxOrderType.SepaUrgntPaymt:
				case OutboxOrderType.SepaSingDirDebB2B:
				case OutboxOrderType.SepaMultDirDebB2B:
				case OutboxOrderType.IntRemittIso20022:
				case OutboxOrderType.MultIntRemittIso20022:
				case OutboxOrderType.SepaMultInstPaymt:
				case OutboxOrderType.SepaInstPaymtReclassification:
					// All of these orders store a SEPA document, so they share one build method
					// that chooses the builder type from the order type.
					aFinOrder = _BuildSepaPaymtOrder(aAcct, aOrder);
					break;
				case OutboxOrderType.IntRemitt:
					aFinOrder = _BuildIntRemittOrder(aAcct, aOrder);
					break;
				case OutboxOrderType.PrepaidLoad:
					aFinOrder = _BuildPrepaidLoadOrder(aAcct, aOrder);
					break;
				case OutboxOrderType.CustMsg:
					aFinOrder = _BuildCustMsgOrder(aAcct, aOrder);
					break;
				case OutboxOrderType.SepaCancelPostdatedSingRemitt:
				case OutboxOrderType.SepaCancelPostdatedSingDirDeb:
				case OutboxOrderType.SepaCancelPostdatedSingDirDebB2B:
					aFinOrder = _BuildSepaCancelPostdatedSingOrder(aAcct, aOrder);
					break;
				case OutboxOrderType.SepaSetupStandingOrder:
				case OutboxOrderType.SepaModifyStandingOrder:
				case OutboxOrderType.SepaCancelStandingOrder:
				case OutboxOrderType.SepaSetupStandingInstPaymt:
				case OutboxOrderType.SepaModifyStandingInstPaymt:
				case OutboxOrderType.SepaCancelStandingInstPaymt:
					aFinOrder = _BuildSepaStoOrder(aAcct, aOrder);
					break;
				case OutboxOrderType.PayCheckSign:
				case OutboxOrderType.PayCheckCancel:
					aFinOrder = _BuildPayCheckOrder(aAcct, aOrder);
					break;
				case OutboxOrderType.SepaRejectDebit:
					aFinOrder = _BuildSepaRejectDebitOrder(aAcct, aOrder);
					break;
				case OutboxOrderType.Acknowledge:
					aFinOrder = _BuildAcknowledgeOrder(aAcct, aOrder);
					break;
			}
			return aFinOrder;
		}

		/// <summary>
		/// OrderData holds a wrapper element named by OrderTag around a SEPA document; the reader
		/// must consume the start tag, the document and the end tag in that order. Only the first
		/// PaymentInformation decides whether the order is postdated. For example, a requested date
		/// after FinUtil.Now selects the postdated builder, while a date at or before now selects
		/// the immediate one.
		/// </summary>
		private FinSepaOrder _BuildSepaPaymtOrder(Acct aAcct, OutboxOrder aOrder)
		{
			FinAcct aFinAcct = _GetFinAcct(aAcct);
			SepaDocument aSepaDocument;
			// The using block disposes the reader as soon as the document has been read.
			using (var rd = new System.Xml.XmlNodeReader(aOrder.OrderData))
			{
				rd.ReadStartElement(aOrder.OrderTag);
				aSepaDocument = SepaDocument.NewDocumentXml(rd);
				rd.ReadEndElement();
			}
			// This expects the message to be a SepaPaymentInitiation with at least one
			// PaymentInformation. Otherwise the cast or the index throws.
			SepaPaymentInformation aSepaPaymtInfo = ((SepaPaymentInitiation)aSepaDocument.Message)
				.PaymentInformations[0];
			bool fFutureRequestedDate = aSepaPaymtInfo.RequestedDate > FinUtil.Now;

			// Called before the builder runs, so Build receives the payment information after
			// _HackEndToEndId has processed it.
			_HackEndToEndId(aSepaPaymtInfo);

			// Create order builder for order
			FinSepaOrderBuilder aBuilder = _GetSepaPaymtBuilder(aOrder.OrderType, fFutureRequestedDate);
			// No builder can be found when the contact has no BPD, when creating it failed, or
			// when it reports itself as unsupported. The order then builds to null.
			if (aBuilder == null)
				return null;

			FinSepaOrder aFinOrder = aBuilder.Build(aFinAcct, aSepaDocument);
			return aFinOrder;
		}

		/// <summary>
		/// Reads the legacy international remittance XML in this order: an optional
		/// OrderingCustAcct, which is skipped; an optional PayeeAcctID; and a required
		/// DTAZV_DataRec element holding Base64 text. Elements in any other order make the reader
		/// throw.
		/// </summary>
		private FinOrder _BuildIntRemittOrder(Acct aAcct, OutboxOrder aOrder)
		{
			FinAcct aFinAcct = _GetFinAcct(aAcct);

			// Unpack the legacy order data
            System.Xml.XmlNodeReader rd = new System.Xml.XmlNodeReader(aOrder.OrderData);
			rd.ReadStartElement(aOrder.OrderTag);
			if (rd.IsStartElement("OrderingCustAcct"))
			{
				rd.Skip();
			}
			string sPayeeAcct = null;
			if (rd.IsStartElement("PayeeAcctID"))
			{
				// sPayeeAcct stays null when the element is absent, and that null is passed to
				// Build.
				sPayeeAcct = rd.ReadElementString();
			}
			string sDtaszv = rd.ReadElementString("DTAZV_DataRec");
			rd.ReadEndElement();
			rd.Close();

			// The record is decoded from Base64 into a FinByteBuffer. Text that is not valid
			// Base64 throws a FormatException from Convert.FromBase64String.
			FinByteBuffer aDtaszv = new FinByteBuffer(Convert.FromBase64String(sDtaszv));
			FinOrder aFinOrder = null;
			FinInternationalRemittBuilder aBuilder = (FinInternationalRemittBuilder)_GetBuilder(BuilderType.FinInternationalRemittBuilder);
			// When the builder is null or _SupportsOrder rejects it, no order is built and the
			// method returns null.
			if (_SupportsOrder(aAcct, aBuilder))
				aFinOrder = aBuilder.Build(aFinAcct, aDtaszv, sPayeeAcct);
			return aFinOrder;
		}

		/// <summary>
		/// Reads the prepaid load XML in this order: an optional OrderingCustAcct, which is
		/// skipped; ProviderID; PhoneNumber; and an Amount element containing Value and Currency.
		/// The values are then passed straight to the FinPrepaidLoadBuilder.
		/// </summary>
		private FinOrder _BuildPrepaidLoadOrder(Acct aAcct, OutboxOrder aOrder)
		{
			FinAcct aFinAcct = _GetFinAcct(aAcct);

			// Unpack the legacy order data
			System.Xml.XmlNodeReader rd = new System.Xml.XmlNodeReader(aOrder.OrderData);
			rd.ReadStartElement(aOrder.OrderTag);
			if (rd.IsStartElement("OrderingCustAcct"))
			{
				// skip over any embedded <OrderingCustAcct>, it's already supplied by our FinAcct
				rd.Skip();
			}
			// Int32.Parse throws if ProviderID is not an integer, and that stops the whole build.
			int nCompanyId = Int32.Parse(rd.ReadElementString("ProviderID"));
			string sPhoneNumber = rd.ReadElementString("PhoneNumber");
			rd.ReadStartElement("Amount");
			string sValue = rd.ReadElementString("Value");
			string sCurrency = rd.ReadElementString("Currency");
			// Both the amount and the currency are passed to SwiftAmt as the strings read from the
			// XML.
			SwiftAmt aAmount = new SwiftAmt(sValue, sCurrency);
			// The first call closes the Amount element and the second closes the outer OrderTag
			// wrapper.
			rd.ReadEndElement();
			rd.ReadEndElement();
			rd.Close();

			// Unlike _BuildIntRemittOrder, no _SupportsOrder check is made here. The builder
			// returned by _GetBuilder is cast and used directly.
			return ((FinPrepaidLoadBuilder)_GetBuilder(BuilderType.FinPrepaidLoadBuilder))
				.Build(aFinAcct, nCompanyId, sPhoneNumber, aAmount);
		}
	}
}
